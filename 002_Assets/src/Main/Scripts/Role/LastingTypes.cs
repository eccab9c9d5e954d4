/// <summary>
/// Buff持續方式.
/// </summary>
public enum LastingTypes
{
    Forever,
    Time,
}
