/*
 * Geometry helpers: a point on a Bezier curve with any number of control points, and the world
 * bounds that cover every renderer under an object.
 */
using UnityEngine;

/// <summary>
/// 數學輔助.
/// </summary>
public static class HelpMathTool
{
    /// <summary>
    /// 任意階Bezier曲線上t (0~1) 的點 (De Casteljau).
    /// </summary>
    public static Vector3 GetBezierPoint(Vector3[] points, float t)
    {
        // Works on a copy, so the caller's points stay unchanged. Each pass lerps neighbours, and
        // Length-1 passes leave one point; three points take two passes, which gives a quadratic
        // curve.
        Vector3[] p = (Vector3[])points.Clone();
        for (int n = p.Length - 1; n > 0; n--)
        {
            for (int i = 0; i < n; i++)
            {
                p[i] = Vector3.Lerp(p[i], p[i + 1], t);
            }
        }
        return p[0];
    }

    /// <summary>
    /// 物件所有Renderer的世界範圍.
    /// </summary>
    public static Bounds GetWorldRenderBound(GameObject go)
    {
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
        {
            // With no renderers, the result is a zero-size bounds at the object's position.
            return new Bounds(go.transform.position, Vector3.zero);
        }
        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }
        return bounds;
    }
}
