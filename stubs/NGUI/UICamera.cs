// Replacement for NGUI's UICamera: raises onScreenResize when the screen size it last saw changes.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public delegate void OnScreenResize();

	public static OnScreenResize onScreenResize;

	int mWidth = -1;
	int mHeight = -1;

	void Update()
	{
		if (mWidth == Screen.width && mHeight == Screen.height) return;
		bool changed = mWidth != -1;
		mWidth = Screen.width;
		mHeight = Screen.height;
		if (changed && onScreenResize != null) onScreenResize();
	}
}
