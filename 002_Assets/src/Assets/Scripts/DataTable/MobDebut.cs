// A row of the MobDebut table.
public class MobDebut
{
	public ushort ID;
	public string MobObject;
	public int MobElement;
	public int MobLV;
	public int Atk;
	public uint Def;
	public int HP;
	public float HPBehavior;
	public int HPAction;
	public float TimeBehavior;
	public int TimeAction;
}
