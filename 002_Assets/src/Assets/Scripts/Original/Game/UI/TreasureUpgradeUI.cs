using UnityEngine;

// The treasure upgrade panel: shows the upgraded treasure.
public class TreasureUpgradeUI : MonoBehaviour
{
	public Treasure Treasure;

	public void RefreshIconUI(Treasure treasure)
	{
		// Only stores the treasure. Nothing here redraws the panel.
		Treasure = treasure;
	}
}
