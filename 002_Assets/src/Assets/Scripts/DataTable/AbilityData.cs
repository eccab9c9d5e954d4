// A row of the Ability table: one bonus level of HP (ids 1-30), balloon score (501-530) or coins (1001-1030).
public class AbilityData
{
	public ushort ID;
	public uint Goldcast;
	public float AbilityValue01;
}
