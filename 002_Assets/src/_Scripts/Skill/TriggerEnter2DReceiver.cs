/*
 * Forwards each 2D trigger entry on this object to the callBack currently set, passing the
 * receiver itself along with the other collider. Nothing happens while callBack is null.
 */
using System;
using UnityEngine;

/// <summary>
/// 把子物件的OnTriggerEnter2D轉給callBack.
/// </summary>
public class TriggerEnter2DReceiver : MonoBehaviour
{
    public Action<TriggerEnter2DReceiver, Collider2D> callBack;
    public GameObject CallBackTarget;
    public int Tag;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (callBack != null)
        {
            callBack(this, other);
        }
    }

    /// <summary>
    /// 重新啟用碰撞器, 讓已經接觸中的物件再觸發一次.
    /// </summary>
    public void FlashCollider()
    {
        Collider2D col = GetComponent<Collider2D>();
        // Only an enabled collider is cycled; a disabled one stays disabled.
        if (col && col.enabled)
        {
            col.enabled = false;
            col.enabled = true;
        }
    }
}
