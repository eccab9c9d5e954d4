// Replacement for NGUI's EventDelegate: a list entry that runs a callback (one-shot entries remove themselves).
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	/// <summary>
	/// Only a callback is held; NGUI's EventDelegate can also call a target's method by name.
	/// </summary>
	Callback mCallback;
	public bool oneShot;

	public EventDelegate(Callback call) { mCallback = call; }

	public bool Execute()
	{
		if (mCallback == null) return false;
		mCallback();
		return true;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del == null) { ++i; continue; }
			del.Execute();
			if (i >= list.Count) break;
			if (list[i] != del) continue;
			if (del.oneShot) { list.RemoveAt(i); continue; }
			++i;
		}
	}

	public static void Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return;
		list.Clear();
		if (callback != null) list.Add(new EventDelegate(callback));
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null || callback == null) return null;
		foreach (EventDelegate d in list)
			if (d != null && d.mCallback == callback) { d.oneShot = oneShot; return d; }
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}
}
