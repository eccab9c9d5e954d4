// The three treasure slots.
public enum TreasureSlotIndex
{
	Tease_1 = 0,
	Tease_2 = 1,
	Tease_3 = 2,
}
