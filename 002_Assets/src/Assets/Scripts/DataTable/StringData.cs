// A row of the String table: the text of one string id.
public class StringData
{
	public static int LanguageSettingIndex = 0;

	public ushort ID;
	public string Text;
}
