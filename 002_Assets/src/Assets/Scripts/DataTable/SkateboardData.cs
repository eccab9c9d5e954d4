// A row of the Skateboard table.
public class SkateboardData
{
	/// <summary>
	/// Key under which DataTableManager.GetData finds this row; a later row with the same ID
	/// replaces the earlier one.
	/// </summary>
	public ushort ID;
	public ushort SkateboardNAME;
	public string SkateboardTextureName;
	public byte SkateboardRare;
	public ushort SkillID;
	public ushort SkillID_Red;
	public ushort SkillID_Green;
	public ushort SkillID_Blue;
	public float SkateboardSpeed;
	public int SkateboardAtk;
	public int SkillChargeOrbs;
	public byte RewardLevel;
	public ushort RewardTreasureID;
}
