/*
 * ShowValue builds a throwaway object with an NGUI label of the number at the given position and
 * schedules its destruction after ShowTime seconds.
 */
using UnityEngine;

/// <summary>
/// Floating damage numbers on the screen, coloured by the element advantage.
/// </summary>
public class HUDManager : MonoBehaviour
{
    public enum HUDValueType
    {
        NEGATIVE,
        NONE,
        POSITIVE,
    }

    public const float ShowTime = 1f;

    public static void ShowValue(HUDValueType type, int value, Vector3 screenPos)
    {
        GameObject go = new GameObject("HUDValue");
        go.transform.position = screenPos;
        UILabel label = go.AddComponent<UILabel>();
        label.text = value.ToString();
        // POSITIVE is red, NEGATIVE gray, and NONE or any other value white.
        label.color = type == HUDValueType.POSITIVE ? Color.red : (type == HUDValueType.NEGATIVE ? Color.gray : Color.white);
        Destroy(go, ShowTime);
    }
}
