// Fixed gameplay settings.
public static class GameSetting
{
	/// <summary>
	/// These are static fields, not constants, so they can be changed at run time.
	/// </summary>
	public static float HPBonusItemValue = 20f;
	public static float TimeBonusItemValue = 3f;
	public static float EXPBonusItemValue = 0.5f;
	public static float RelayEnergyRate = 0.5f;
	public static int EnemyGroup = 3;
	public static float BackGroundMoveSpeedRate = 0.1f;
}
