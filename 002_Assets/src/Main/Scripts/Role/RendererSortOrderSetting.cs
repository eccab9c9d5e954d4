/*
 * Moves every renderer under this object onto one sorting layer, offset by its own sortingOrder as
 * first captured: with base 10 and captured orders 0 and 2, the results are 10 and 12.
 */
using UnityEngine;

/// <summary>
/// 設定子物件Renderer的排序圖層, 排序值為 order + 各Renderer原本的相對排序.
/// </summary>
public class RendererSortOrderSetting : MonoBehaviour
{
    public Renderer[] Renderers;
    public int[] RelativeOrders;

    public void SetSortOrder(string sortingLayerName, int order)
    {
        if (Renderers == null || Renderers.Length == 0)
        {
            // When the list is empty or unset, it is filled from the children, including inactive
            // ones.
            Renderers = GetComponentsInChildren<Renderer>(true);
        }
        // The offsets are captured once and then reused, so repeated calls don't pile up. They are
        // captured again only when the array length no longer matches.
        if (RelativeOrders == null || RelativeOrders.Length != Renderers.Length)
        {
            RelativeOrders = new int[Renderers.Length];
            for (int i = 0; i < Renderers.Length; i++)
            {
                RelativeOrders[i] = Renderers[i].sortingOrder;
            }
        }
        for (int i = 0; i < Renderers.Length; i++)
        {
            Renderers[i].sortingLayerName = sortingLayerName;
            Renderers[i].sortingOrder = order + RelativeOrders[i];
        }
    }
}
