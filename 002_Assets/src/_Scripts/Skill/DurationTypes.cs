/// <summary>
/// Projectile的移動時間計算方式. SpeedAdd: 以施放者速度加成的速度飛行; Hit: 以速度飛行直到命中.
/// </summary>
public enum DurationTypes
{
    SpeedAdd,
    Speed,
    Time,
    SpeedSynced,
    Hit,
}
