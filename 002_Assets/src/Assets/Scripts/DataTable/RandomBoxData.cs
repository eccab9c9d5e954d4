// A row of the RandomBox table: one skill a box id can give, with its weight.
public class RandomBoxData
{
	public ushort ID;
	public ushort RandomSkillName;
	public float SkillProbability;
}
