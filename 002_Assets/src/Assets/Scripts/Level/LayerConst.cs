using UnityEngine;

/// <summary>
/// Physics layers used by code.
/// </summary>
public static class LayerConst
{
    public static readonly int FLOOR_LAYER = LayerMask.NameToLayer("Floor");
}
