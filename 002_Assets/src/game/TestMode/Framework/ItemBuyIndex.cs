// The pre-run items a player can choose to buy on entering a run (indices into GameConfig.ItemPrice).
public enum ItemBuyIndex
{
	ItemCount = 5,
}
