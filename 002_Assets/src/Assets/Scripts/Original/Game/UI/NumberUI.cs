/*
 * Stores an integer and writes it into a UILabel through a format string each time Value is set;
 * reading Value never touches the label.
 */
using UnityEngine;

/// <summary>
/// Shows a number on a label.
/// </summary>
public class NumberUI : MonoBehaviour
{
    [SerializeField]
    private UILabel label;
    [SerializeField]
    private string format = "{0}";

    private int value;

    public int Value
    {
        get { return value; }
        set
        {
            this.value = value;
            if (label == null)
            {
                // The label is looked up on this object only when needed, so a missing label still
                // keeps the value, just without display.
                label = GetComponent<UILabel>();
            }
            if (label != null)
            {
                label.text = string.Format(format, value);
            }
        }
    }
}
