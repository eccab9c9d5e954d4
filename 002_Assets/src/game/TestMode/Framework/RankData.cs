// One row of the friend leaderboard.
public class RankData
{
	public string Guid;
	public string Name;
	public uint Score { get; set; }
	/// <summary>
	/// Rank is not set by the constructor, so it stays 0 until assigned.
	/// </summary>
	public uint Rank { get; set; }
	public string ImgUrl;
	public string Fbid;
	public ushort CharacterId;
	public bool IsFriend;

	/// <summary>
	/// Score goes through the property setter; the other values are stored as given.
	/// </summary>
	public RankData(string guid, string name, uint score, string imgUrl, string fbid, ushort characterId, bool isFriend)
	{
		Guid = guid;
		Name = name;
		Score = score;
		ImgUrl = imgUrl;
		Fbid = fbid;
		CharacterId = characterId;
		IsFriend = isFriend;
	}
}
