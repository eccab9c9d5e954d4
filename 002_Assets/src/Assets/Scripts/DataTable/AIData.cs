// A row of the AISettingData table: a kind of computer player that fills a room.
public class AIData
{
	public ushort ID;
	public int AI_maximum;
	public float AI_Chances;
	public ushort Human_ID_1;
	public ushort Human_ID_2;
	public ushort Human_ID_3;
	public ushort Human_ID_4;
	public ushort Human_ID_5;
	public ushort Skateboard_ID_1;
	public ushort Skateboard_ID_2;
	public ushort Skateboard_ID_3;
	public ushort Skateboard_ID_4;
	public ushort Skateboard_ID_5;
	public byte Human_lv;
	public byte Skateboard_LV;
	public ushort Treasure_ID_1;
	public ushort Treasure_ID_2;
	public ushort Treasure_ID_3;
	public byte Treasure_LV;
}
