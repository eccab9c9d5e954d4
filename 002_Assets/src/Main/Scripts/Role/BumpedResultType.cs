/// <summary>
/// 撞到障礙物的結果.
/// </summary>
public enum BumpedResultType
{
    /// <summary>
    /// Declaration order fixes the values at 0, 1 and 2.
    /// </summary>
    Damage,
    Destroy,
    BumpAway,
}
