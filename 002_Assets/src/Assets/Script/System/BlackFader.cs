using UnityEngine;

/// <summary>
/// Full-screen black overlay used while changing scenes: alpha 0 is clear, 1 is black.
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class BlackFader : MonoBehaviour
{
    public void SetAlpha(float alpha)
    {
        SpriteRenderer overlay = GetComponent<SpriteRenderer>();
        overlay.color = new Color(0f, 0f, 0f, Mathf.Clamp01(alpha));
        overlay.enabled = alpha > 0f;
    }
}
