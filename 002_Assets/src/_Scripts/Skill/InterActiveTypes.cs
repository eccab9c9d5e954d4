/// <summary>
/// Projectile會與哪些物件互動.
/// </summary>
public enum InterActiveTypes
{
    Player,
    EveryThing,
}
