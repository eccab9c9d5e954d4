// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI and Gizmos; nothing is drawn; a button is clicked only by EngineLoop.ClickGUIButton.
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { }
		internal static string s_Pending, s_Clicked;
		// True in the OnGUI pass of the frame in which the host or a test clicked it (EngineLoop.ClickGUIButton).
		public static bool Button(string text, params GUILayoutOption[] options) { return text == s_Clicked; }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}

	public static class GUI
	{
		public static void DrawTexture(Rect position, Texture image) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}
}
