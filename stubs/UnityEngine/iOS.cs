// Stand-in for the Unity engine (UnityEngine): the UnityEngine.iOS namespace; this host is not an iOS device.
namespace UnityEngine.iOS
{
	public static class Device
	{
	}
}
