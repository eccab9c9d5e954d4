// Stand-in for the Unity engine (UnityEngine): Input; keys pressed through EngineLoop.PressKey are down for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27, Space = 32,
		Mouse0 = 323
	}

	public static class Input
	{
		static HashSet<KeyCode> s_Pending = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_Held = new HashSet<KeyCode>();

		public static bool anyKeyDown { get { return s_Held.Count > 0; } }
		public static bool GetKeyDown(KeyCode key) { return s_Held.Contains(key); }
		/// <summary>
		/// Unity reports a mouse button for as long as it is held; here a press lasts one frame, so
		/// this equals GetMouseButtonDown.
		/// </summary>
		public static bool GetMouseButton(int button) { return s_Held.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

		internal static void Press(KeyCode key) { lock (s_Pending) s_Pending.Add(key); }

		internal static void BeginFrame()
		{
			lock (s_Pending)
			{
				s_Held = new HashSet<KeyCode>(s_Pending);
				s_Pending.Clear();
			}
		}

		internal static void Reset()
		{
			lock (s_Pending) s_Pending.Clear();
			s_Held.Clear();
		}
	}
}
