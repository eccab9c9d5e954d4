// The player's item counts ("Items" from the server, by index).
public enum ItemType
{
	HpBonus = 0,
	TimeBonus = 1,
	ExpBonus = 2,
	HighSprint = 3,
	Relay = 4,
	BonusChange = 5,
	Max = 6,
}
