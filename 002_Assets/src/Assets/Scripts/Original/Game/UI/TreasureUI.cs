using UnityEngine;

// The three treasure slots: which are unlocked and what each holds.
public class TreasureUI : MonoBehaviour
{
	public bool[] SlotUnlocked = new bool[3];
	public Treasure[] Equipped = new Treasure[3];

	public void LeftPanelUnlock() { SlotUnlocked[0] = true; }
	public void CenterPanelUnlock() { SlotUnlocked[1] = true; }
	public void RightPanelUnlock() { SlotUnlocked[2] = true; }

	public void RefreshAllPanels()
	{
		Equipped = UnitySingleton<GameManager>.Instance.GetCurrentEquipedTreasures();
	}
}
