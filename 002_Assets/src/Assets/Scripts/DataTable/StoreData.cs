// A row of the Store table.
public class StoreData
{
	public ushort ID;
	public float CNYPrice;
	public uint Goods;
	public ushort GiftitemID;
	public uint GiftitemNumber;
	public int SkillCategory;
	public int RandomSkill_ID;
	public ushort StoreSkill;
}
