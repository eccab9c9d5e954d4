/*
 * Holds the state of a shared dialog and a loading flag. All ShowMsg overloads funnel into the
 * six-argument form, which stores texts and callbacks and sets IsShowing; Confirm and Cancel clear
 * that state before invoking the stored callback. Other threads post work to a locked list that
 * Update drains each frame, and Update also closes timed notices once their real-time deadline
 * passes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The shared message box (ok or yes/no dialog, timed notice) and loading indicator; the *ToMainThread forms
// may be called from network threads and run on the next frame.
public class SharedMsgUI : MonoBehaviour
{
	public const ushort NotEnoughCoinStringId = 5227;

	public string Title;
	public string Message;
	public string ConfirmLabel;
	public string CancelLabel;
	public bool IsShowing;
	public bool IsLoading;

	private EventDelegate.Callback m_onConfirm;
	private EventDelegate.Callback m_onCancel;
	/// <summary>
	/// -1 means no auto-close deadline; any non-negative value is a realtimeSinceStartup time.
	/// </summary>
	private float m_closeTime = -1f;
	private List<Action> m_mainThreadQueue = new List<Action>();

	public static SharedMsgUI Instance
	{
		get { return UnitySingleton<UIManager>.Instance.Panel("SharedMsgUI", typeof(SharedMsgUI), true).GetComponent<SharedMsgUI>(); }
	}

	public void ShowMsg(string title, string msg, string confirmLabel, string cancelLabel, EventDelegate.Callback onConfirm, EventDelegate.Callback onCancel)
	{
		Title = title;
		Message = msg;
		ConfirmLabel = confirmLabel;
		CancelLabel = cancelLabel;
		m_onConfirm = onConfirm;
		m_onCancel = onCancel;
		// Resetting here keeps the deadline of an earlier timed notice from closing this new
		// dialog.
		m_closeTime = -1f;
		IsShowing = true;
	}

	public void ShowMsg(string msg, string confirmLabel, string cancelLabel, EventDelegate.Callback onConfirm, EventDelegate.Callback onCancel)
	{
		ShowMsg(string.Empty, msg, confirmLabel, cancelLabel, onConfirm, onCancel);
	}

	public void ShowMsg(string msg, string confirmLabel, string cancelLabel, EventDelegate.Callback onConfirm)
	{
		ShowMsg(string.Empty, msg, confirmLabel, cancelLabel, onConfirm, null);
	}

	public void ShowMsg(string msg, string confirmLabel, EventDelegate.Callback onConfirm)
	{
		ShowMsg(string.Empty, msg, confirmLabel, null, onConfirm, null);
	}

	// A notice that closes itself after the given seconds.
	public void ShowMsg(string msg, float seconds, bool closeLoading)
	{
		ShowMsg(string.Empty, msg, null, null, null, null);
		// Real time keeps the notice closing even when Time.timeScale is zero; shown at 12.0 for 3
		// seconds, Update closes it from 15.0 on.
		m_closeTime = Time.realtimeSinceStartup + seconds;
		if (closeLoading)
			IsLoading = false;
	}

	public void ShowMsg(string msg, float seconds)
	{
		ShowMsg(msg, seconds, false);
	}

	public void ShowNotEnoughCoin()
	{
		ShowMsg(DataTableManager.GetString(NotEnoughCoinStringId), DataTableManager.GetString(5068), null);
	}

	public void ShowLoading(bool show)
	{
		IsLoading = show;
	}

	public void ShowLoadingToMainThread(bool show)
	{
		AddToMainThread(() => ShowLoading(show));
	}

	public void AddMsgToMainThread(string msg, string confirmLabel, EventDelegate.Callback onConfirm)
	{
		AddToMainThread(() => ShowMsg(msg, confirmLabel, onConfirm));
	}

	void AddToMainThread(Action action)
	{
		// The list itself is the lock shared with Update, so adds from other threads don't race
		// the drain.
		lock (m_mainThreadQueue)
			m_mainThreadQueue.Add(action);
	}

	// The dialog's buttons.
	public void Confirm()
	{
		// Copied first because Closed nulls the field, so the callback can open a new dialog
		// without it being wiped.
		EventDelegate.Callback callback = m_onConfirm;
		Closed();
		if (callback != null)
			callback();
	}

	public void Cancel()
	{
		EventDelegate.Callback callback = m_onCancel;
		Closed();
		if (callback != null)
			callback();
	}

	public void Closed()
	{
		IsShowing = false;
		m_onConfirm = null;
		m_onCancel = null;
		m_closeTime = -1f;
	}

	void Update()
	{
		Action[] actions;
		lock (m_mainThreadQueue)
		{
			// Copying and clearing under the lock, then running outside it, keeps the lock short;
			// anything the actions enqueue waits for the next frame.
			actions = m_mainThreadQueue.ToArray();
			m_mainThreadQueue.Clear();
		}
		foreach (Action action in actions)
			action();
		if (IsShowing && m_closeTime >= 0f && Time.realtimeSinceStartup >= m_closeTime)
			Closed();
	}
}
