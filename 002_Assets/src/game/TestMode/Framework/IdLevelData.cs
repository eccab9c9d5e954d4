// One owned character, skateboard, treasure or item as the server lists it.
public class IdLevelData
{
	public byte Id;
	public byte Level;
	public int UseCount;
}
