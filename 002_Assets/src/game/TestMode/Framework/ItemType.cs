// The player's item counts ("Items" from the server, by index).
public enum ItemType
{
	BonusChange = 5,
	Max = 6,
}
