using UnityEngine;

// The treasure box: how many treasures the player holds of the box capacity.
public class TreasureBoxUI : MonoBehaviour
{
	public int Count;
	public int Capacity;

	public void RefreshTreasureBox()
	{
		Count = UnitySingleton<GameManager>.Instance.TreasureCount;
		Capacity = UnitySingleton<GameManager>.Instance.TreasureBoxCapacity;
	}
}
