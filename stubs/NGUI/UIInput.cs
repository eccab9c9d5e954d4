// Replacement for NGUI's UIInput: holds the typed value, mirrors it on its label, runs onSubmit on Submit().
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public static UIInput selection;

	public UILabel label;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	[SerializeField] string mValue = string.Empty;

	public string value
	{
		get { return mValue; }
		set
		{
			mValue = value ?? string.Empty;
			if (label != null) label.text = mValue;
		}
	}

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (value) selection = this;
			else if (selection == this) selection = null;
		}
	}

	public void Submit()
	{
		EventDelegate.Execute(onSubmit);
	}
}
