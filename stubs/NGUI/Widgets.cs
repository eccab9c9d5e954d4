// Replacement for NGUI widgets (UILabel, UISprite, UI2DSprite, UIAtlas, UISpriteData): they keep the state the code sets; no drawing.
using System.Collections.Generic;
using UnityEngine;

public class UILabel : MonoBehaviour
{
	[SerializeField] string mText = string.Empty;
	[SerializeField] Color mColor = Color.white;

	public string text
	{
		get { return mText; }
		set { mText = value ?? string.Empty; }
	}

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}
}

public class UISpriteData
{
	public string name = "Sprite";
}

public class UIAtlas : MonoBehaviour
{
	public List<UISpriteData> spriteList = new List<UISpriteData>();
}

public class UISprite : MonoBehaviour
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName = string.Empty;
	[SerializeField] float mFillAmount = 1f;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value ?? string.Empty; }
	}

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

public class UI2DSprite : MonoBehaviour
{
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D
	{
		get { return mSprite; }
		set { mSprite = value; }
	}
}
