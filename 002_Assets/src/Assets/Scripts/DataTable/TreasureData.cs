// A row of the Treasure table.
public class TreasureData
{
	public ushort ID;
	public ushort TreasureNAME;
	public string Icon;
	public int TreasureRare;
	public ushort SkillID;
}
