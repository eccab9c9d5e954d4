/// <summary>
/// Projectile的移動方式.
/// </summary>
public enum MoveTypes
{
    Fixed,
    Linear,
    Bezier,
    Parabola,
}
