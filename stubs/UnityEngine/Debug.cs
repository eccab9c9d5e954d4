// Stand-in for the Unity engine (UnityEngine): Debug, the log written to the console.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly object s_Lock = new object();

		/// <summary>
		/// All levels go to standard output; Unity's log keeps their type.
		/// </summary>
		static void Write(string level, object message)
		{
			lock (s_Lock)
			{
				string text = message == null ? "Null" : message.ToString();
				if (level == null) Console.Out.WriteLine(text);
				else Console.Out.WriteLine(level + ": " + text);
			}
		}

		public static void Log(object message) { Write(null, message); }
		public static void LogWarning(object message) { Write("Warning", message); }
		public static void LogError(object message) { Write("Error", message); }
		public static void LogException(Exception exception) { Write("Exception", exception); }
	}
}
