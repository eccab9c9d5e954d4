// A mail: a friend's gift from the server mailbox (public fields, filled by DataUtility.CreateObject) or a local activity news.
public class MailData
{
	public enum MailTypes
	{
		Gift,
		News,
	}

	public string sender_fbid;
	public string mailguid;
	public bool delete;

	public MailTypes MailType { get; set; }
	public ushort dataID { get; set; }
	public bool NewMail { get; set; }

	public bool IsDelete()
	{
		return delete;
	}
}
