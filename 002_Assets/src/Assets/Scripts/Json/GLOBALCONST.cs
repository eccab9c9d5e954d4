// Build constants sent with every login.
public static class GLOBALCONST
{
    public const string APP_VERSION = "1.0.0";
    // The shared test account replaces the player's guid; never on in a shipped build.
    public const bool IsTestAccount = false;
}
