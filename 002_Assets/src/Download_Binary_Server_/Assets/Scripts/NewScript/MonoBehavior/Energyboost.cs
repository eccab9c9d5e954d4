/// <summary>
/// A battery: gives back HP, a fixed value or a share of MaxHP.
/// </summary>
public class Energyboost : Collectable
{
    public enum ValueTypes
    {
        Value,
        Percentage,
    }

    public ValueTypes ValueType;

    protected override void Gain(LevelControl level, PlayerControl player)
    {
        level.GainENBoost(Value, ValueType);
    }
}
