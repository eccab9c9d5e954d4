// A treasure the player owns: its Treasure row at a level. ID stays 0 when the row is missing.
public class Treasure : TreasureData
{
	public byte Level;
	public int UsedCount;

	public Treasure(ushort id, int level)
	{
		Level = (byte)level;
		DataTableManager.CopyRow(DataTableManager.GetData(EnumDataTables.Treasure, id), this);
	}

	public int Rare { get { return TreasureRare; } }

	public void RefreshData()
	{
		DataTableManager.CopyRow(DataTableManager.GetData(EnumDataTables.Treasure, ID), this);
	}
}
