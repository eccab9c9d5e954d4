/// <summary>
/// Projectile碰到非玩家物件時的處理.
/// </summary>
public enum HitTypes
{
    None,
    Attack,
}
