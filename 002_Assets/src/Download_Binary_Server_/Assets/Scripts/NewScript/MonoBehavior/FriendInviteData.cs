// One friend of the invite-friends list (FBManager builds it from Facebook's invitable friends).
public class FriendInviteData
{
    public string ID;
    public string Name;
    public string PictureUrl;
    public uint Num;

    public FriendInviteData(string id, string name, string pictureUrl)
    {
        ID = id;
        Name = name;
        PictureUrl = pictureUrl;
    }
}
