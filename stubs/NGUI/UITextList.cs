// Replacement for NGUI's UITextList: keeps the last paragraphs and shows them on its label, one per line.
using System.Collections.Generic;
using UnityEngine;

public class UITextList : MonoBehaviour
{
	public UILabel textLabel;
	public int paragraphHistory = 100;

	List<string> mParagraphs = new List<string>();

	public void Add(string text)
	{
		mParagraphs.Add(text);
		while (mParagraphs.Count > paragraphHistory) mParagraphs.RemoveAt(0);
		UpdateLabel();
	}

	public void Clear()
	{
		mParagraphs.Clear();
		UpdateLabel();
	}

	void UpdateLabel()
	{
		if (textLabel != null) textLabel.text = string.Join("\n", mParagraphs);
	}
}
