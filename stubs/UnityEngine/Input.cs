// Stand-in for the Unity engine (UnityEngine): Input; keys pressed through EngineLoop.PressKey are down for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		Menu = 319, Mouse0 = 323, Mouse1, Mouse2
	}

	public static class Input
	{
		static HashSet<KeyCode> s_Pending = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_Up = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; internal set; }
		public static bool anyKey { get { return s_Held.Count > 0; } }
		public static bool anyKeyDown { get { return s_Held.Count > 0; } }
		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		internal static void Press(KeyCode key) { lock (s_Pending) s_Pending.Add(key); }

		internal static void BeginFrame()
		{
			s_Up = s_Held;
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
			s_Up.Clear();
		}
	}
}
