// Fixed messages of the server's system replies (index st + 1) and login errors (index errid), per language.
public static class StringIdConst
{
	public static readonly string[][] PreDefinedMsgs = new string[][]
	{
		new string[]
		{
			string.Empty,
			"The app signature is invalid.",
			"A new version of the app is available. Please update.",
			"New game data is available. Press OK to download it.",
			"Your session has expired. Please log in again.",
			"This guest account is no longer valid. A new one will be created.",
			"Facebook login has expired. Please log in again.",
		},
	};
}
