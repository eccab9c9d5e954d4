// Stand-in for the Unity engine (UnityEngine): the UnityEngine.UI namespace; the game draws its UI with NGUI, so only a text holder is here.
namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
	}
}
