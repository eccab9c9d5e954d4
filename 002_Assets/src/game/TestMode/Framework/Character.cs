// A character the player owns (or may own): its Character row at a level. ID stays 0 when the row is missing.
public class Character : CharacterData
{
	public byte Level;
	public int UsedCount;

	public Character(ushort id, int level)
	{
		Level = (byte)level;
		DataTableManager.CopyRow(DataTableManager.GetData(EnumDataTables.Character, id), this);
	}

	public void RefreshData()
	{
		DataTableManager.CopyRow(DataTableManager.GetData(EnumDataTables.Character, ID), this);
	}
}
