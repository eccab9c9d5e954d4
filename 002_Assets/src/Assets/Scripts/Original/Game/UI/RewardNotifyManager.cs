/*
 * Queues reward notices as setup actions and plays them one at a time on the RewardNotifyUI panel.
 * Show enqueues a notice and starts it only when the panel is inactive; ShowNext dequeues the next
 * setup, fills the panel with it and activates the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Queues reward notices and shows them one at a time in the RewardNotifyUI panel.
public class RewardNotifyManager : MonoBehaviour
{
	private Queue<Action<RewardNotifyUI>> m_queue = new Queue<Action<RewardNotifyUI>>();

	public static RewardNotifyManager Instance
	{
		get { return UnitySingleton<UIManager>.Instance.Panel("RewardNotifyManager", typeof(RewardNotifyManager), true).GetComponent<RewardNotifyManager>(); }
	}

	public RewardNotifyUI UI
	{
		get { return UnitySingleton<UIManager>.Instance.Panel("RewardNotifyUI", typeof(RewardNotifyUI)).GetComponent<RewardNotifyUI>(); }
	}

	public void Show(string title, RewardNotifyUI.IconType icon, int rare, string iconName, string item, Action onClose)
	{
		m_queue.Enqueue(ui =>
		{
			ui.Title = title;
			ui.Icon = icon;
			ui.Rare = rare;
			ui.IconName = iconName;
			ui.Item = item;
			ui.OnClose = onClose;
		});
		// While the panel is active, the notice waits in the queue for a later ShowNext call.
		if (!UI.gameObject.activeSelf)
			ShowNext();
	}

	public void ShowNext()
	{
		if (m_queue.Count == 0)
			return;
		m_queue.Dequeue()(UI);
		UI.gameObject.SetActive(true);
	}
}
