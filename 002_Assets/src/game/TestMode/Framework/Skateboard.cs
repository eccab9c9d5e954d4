// A skateboard (pet) the player owns: its Skateboard row at a level. ID stays 0 when the row is missing.
public class Skateboard : SkateboardData
{
	public byte Level;
	public int UsedCount;

	public Skateboard(ushort id, int level)
	{
		Level = (byte)level;
		DataTableManager.CopyRow(DataTableManager.GetData(EnumDataTables.Skateboard, id), this);
	}

	public new string SkateboardNAME { get { return DataTableManager.GetString(base.SkateboardNAME); } }
	public string RareSprite { get { return "Rare_" + SkateboardRare; } }
	public int NextRewardLevel { get { return RewardLevel; } }
	public TreasureData NextLevelReward { get { return DataTableManager.GetData(EnumDataTables.Treasure, RewardTreasureID) as TreasureData; } }
	public Skill Skill { get { return new Skill(SkillID); } }

	public void RefreshData()
	{
		DataTableManager.CopyRow(DataTableManager.GetData(EnumDataTables.Skateboard, ID), this);
	}
}
