/// <summary>
/// An element orb: charges a pet skill, or (special) calls the big character's attack.
/// </summary>
public class Orb : Collectable
{
    public enum OrbType
    {
        Water,
        Fire,
        Wind,
        WaterSpecial,
        FireSpecial,
        WindSpecial,
    }

    public OrbType OrbKind;

    protected override void Gain(LevelControl level, PlayerControl player)
    {
        level.GainOrb(player, OrbKind);
    }
}
