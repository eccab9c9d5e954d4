// A player's profile card; property names are the keys of the server's "requestuserinfo" reply.
public class UserInfoData
{
	public string GUID { get; set; }
	public string FBID { get; set; }
	public string FBName { get; set; }
	/// <summary>
	/// Stored as a byte, so the level ranges from 0 to 255.
	/// </summary>
	public byte AccountLevel { get; set; }
	public string QuickID { get; set; }
	/// <summary>
	/// The rank and the four placing counters are unsigned and cannot go below 0.
	/// </summary>
	public uint Rank { get; set; }
	public uint FirstRankCount { get; set; }
	public uint SecondRankCount { get; set; }
	public uint ThirdRankCount { get; set; }
	public uint FourthRankCount { get; set; }
	public uint HistoryHighRank { get; set; }
	/// <summary>
	/// The most-used ids are ushort, the same id type that the Character, Skateboard and Treasure
	/// constructors take.
	/// </summary>
	public ushort MostCommonUsed_CharacterID { get; set; }
	public ushort MostCommonUsed_SkateBoardID { get; set; }
	public ushort MostCommonUsed_TreasureID_1 { get; set; }
	public ushort MostCommonUsed_TreasureID_2 { get; set; }
	public ushort MostCommonUsed_TreasureID_3 { get; set; }
}
