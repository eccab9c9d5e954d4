// A row of the Character table.
public class CharacterData
{
	/// <summary>
	/// DataTableManager reads this public field by name through reflection and uses it as the
	/// lookup key, so renaming it breaks loading.
	/// </summary>
	public ushort ID;
	public ushort HumanNAME;
	public ushort HumanSkateboard;
	public string HumanTextureName;
	public HumanConditionType HumanCondition;
	public uint HumanConditionsValue;
	public int CoinChargeRequirement;
	public float HumanSpeed;
	public float HumanHP;
	public int HumanAtk;
	public int HumanDef;
	public ushort HumanSkill;
}
