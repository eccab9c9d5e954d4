using System;
using UnityEngine;

// The reward notice: title, icon, rarity and item text; closing it calls back and shows the next one.
public class RewardNotifyUI : MonoBehaviour
{
	public enum IconType
	{
		Gift,
		Treasure,
	}

	public string Title;
	public IconType Icon;
	public int Rare;
	public string IconName;
	public string Item;
	public Action OnClose;

	public void Close()
	{
		Action onClose = OnClose;
		// Cleared before the call, so a callback that sets a new OnClose keeps it.
		OnClose = null;
		gameObject.SetActive(false);
		if (onClose != null)
			onClose();
		// The callback may reactivate this notice. In that case the next notice is not shown.
		if (!gameObject.activeSelf)
			RewardNotifyManager.Instance.ShowNext();
	}
}
