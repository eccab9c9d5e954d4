/*
 * While scrolling is on, Update moves each child layer left at a speed scaled by its child index
 * and the rate multiplier, and shifts it right by LayerWidth once it passes -LayerWidth.
 */
using UnityEngine;

/// <summary>
/// The background layers: each child layer scrolls left, the farther ones slower, and wraps after LayerWidth.
/// </summary>
public class ParallaxScrollingControl : MonoBehaviour
{
    public float ScrollSpeed = 1f;
    public float LayerWidth = 40f;

    private bool m_isScrolling;
    private float m_speedRate = 1f;

    public void StartScroll()
    {
        m_isScrolling = true;
    }

    public void StopScroll()
    {
        m_isScrolling = false;
    }

    public void ScrollSpeedRateChange(float rate)
    {
        m_speedRate = rate;
    }

    void Update()
    {
        if (!m_isScrolling)
            return;
        int count = transform.childCount;
        for (int i = 0; i < count; i++)
        {
            Transform layer = transform.GetChild(i);
            Vector3 pos = layer.localPosition;
            // Child i of count moves at (i+1)/count of the speed: with 4 layers and speed 1, child
            // 0 moves 0.25 and the last 1 unit per second.
            pos.x -= ScrollSpeed * m_speedRate * (i + 1) / count * Time.deltaTime;
            if (pos.x < -LayerWidth)
                pos.x += LayerWidth;
            layer.localPosition = pos;
        }
    }
}
