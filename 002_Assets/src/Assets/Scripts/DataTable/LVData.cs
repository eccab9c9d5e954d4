// A row of the LV table: the bonuses of one account level.
public class LVData
{
	public ushort ID;
	public float PlayerLvHp;
	public float PlayerLvValue;
	public uint PlayerLvMoney;
}
