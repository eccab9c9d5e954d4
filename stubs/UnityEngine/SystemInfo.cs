// Stand-in for the Unity engine (UnityEngine): SystemInfo, describing the machine the game runs on.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get { return RuntimeInformation.OSArchitecture + " " + Environment.MachineName; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
	}
}
