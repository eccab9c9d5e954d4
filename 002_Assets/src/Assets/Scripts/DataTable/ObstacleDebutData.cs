// A row of the ObstacleDebut table: a race background.
public class ObstacleDebutData
{
	public ushort ID;
	public string backgroundID;
}
