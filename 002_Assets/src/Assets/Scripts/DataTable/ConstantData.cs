// A row of the Constant table.
public class ConstantData
{
	public ushort ID;
	public int Numerical;
}
