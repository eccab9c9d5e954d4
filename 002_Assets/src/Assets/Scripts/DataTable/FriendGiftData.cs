// A row of the FriendGift table.
public class FriendGiftData
{
	public ushort ID;
	public int FriendGifttype;
	public ushort FriendGiftID;
	public uint FriendGiftNumber;
	public string IconID;
}
