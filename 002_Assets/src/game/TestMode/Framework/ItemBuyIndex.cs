// The pre-run items a player can choose to buy on entering a run (indices into GameConfig.ItemPrice).
public enum ItemBuyIndex
{
	HpBonus = 0,
	TimeBonus = 1,
	ExpBonus = 2,
	HighSprint = 3,
	Relay = 4,
	ItemCount = 5,
}
