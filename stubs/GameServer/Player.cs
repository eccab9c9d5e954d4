// Stand-in for the game server: one player's record, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
    public class Mail
    {
        public string MailGuid;
        public string SenderFbId;
    }

    public class Player
    {
        public const int MaxAp = 5;
        public static readonly TimeSpan ApRecoverTime = TimeSpan.FromMinutes(10);

        public string Guid = System.Guid.NewGuid().ToString("N");
        public string AccessToken;
        public string FbId = string.Empty;
        public string LJUid;
        public string QuickId;
        public string Name;
        public uint GoldCoin = 2000, Jewel = 100, GiftPoint, Exp, Score;
        public int Ap = MaxAp, Level = 1, HpBonusLevel, BallonBonusLevel, CoinBonusLevel, InviteReward, ADRewardCount;
        public int TreasureBoxCapacity = 20;
        public int[] TreasureSlots = { 1, 0, 0 };
        public uint[] RankCounts = new uint[4];
        public uint HistoryHighRank;
        public int LastPlayCharacter = 1, BuyCount;
        public SortedDictionary<int, int> Characters = new SortedDictionary<int, int> { { 1, 1 } };
        public SortedDictionary<int, int> SkateBoards = new SortedDictionary<int, int> { { 1, 1 } };
        public SortedDictionary<int, int> Treasures = new SortedDictionary<int, int>();
        public SortedDictionary<int, int> Items = new SortedDictionary<int, int> { { 0, 0 }, { 1, 0 }, { 2, 0 }, { 3, 0 }, { 4, 0 }, { 5, 0 } };
        public Dictionary<string, int> UseCounts = new Dictionary<string, int>();
        public List<string> InvitedFriends = new List<string>();
        public List<Mail> MailBox = new List<Mail>();
        public Dictionary<string, DateTime> SendMarks = new Dictionary<string, DateTime>();
        public DateTime LastLoginDay;

        public DateTime ApFullTime
        {
            get { return DateTime.UtcNow + TimeSpan.FromTicks(ApRecoverTime.Ticks * Math.Max(0, MaxAp - Ap)); }
        }

        public static string Time(DateTime t)
        {
            return t.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string IdLevels(SortedDictionary<int, int> idLevels)
        {
            return MiniJSON.Json.Serialize(IdLevelList(idLevels));
        }

        // Each owned entry with its use count, the kind told by which of this player's lists it is.
        List<object> IdLevelList(SortedDictionary<int, int> idLevels)
        {
            string kind = idLevels == Characters ? "c" : idLevels == SkateBoards ? "s" : idLevels == Treasures ? "t" : "i";
            return idLevels.Select(p => (object)new Dictionary<string, object> { { "Id", p.Key }, { "Level", p.Value }, { "UseCount", UsedCount(kind, p.Key) } }).ToList();
        }

        public List<object> MailList()
        {
            return MailBox.Select(m => (object)new Dictionary<string, object> {
                { "mailguid", m.MailGuid }, { "sender_fbid", m.SenderFbId }, { "NewMail", true } }).ToList();
        }

        public Dictionary<string, object> SendMarkDict()
        {
            return SendMarks.ToDictionary(p => p.Key, p => (object)Time(p.Value));
        }

        // The player's record under PlayerData's key names (login "user").
        public Dictionary<string, object> ToUser()
        {
            return new Dictionary<string, object>
            {
                { "Guid", Guid }, { "FbId", FbId }, { "AccessToken", AccessToken }, { "QuickId", QuickId }, { "PlayerName", Name },
                { "GoldCoin", GoldCoin }, { "Jewel", Jewel }, { "GiftPoint", GiftPoint }, { "Ap", Ap }, { "ApFullTime", Time(ApFullTime) },
                { "Exp", Exp }, { "Level", Level }, { "Score", Score },
                { "HpBonusLevel", HpBonusLevel }, { "BallonBonusLevel", BallonBonusLevel }, { "CoinBonusLevel", CoinBonusLevel },
                { "Characters", IdLevelList(Characters) }, { "SkateBoards", IdLevelList(SkateBoards) },
                { "Treasures", IdLevelList(Treasures) }, { "Items", IdLevelList(Items) },
                { "InvitedFriends", InvitedFriends.Cast<object>().ToList() }, { "InviteReward", InviteReward },
                { "MailBox", MailList() }, { "MailSendMark", SendMarkDict() },
                { "TreasureBoxCapacity", TreasureBoxCapacity },
                { "TreasureUseSlot1", TreasureSlots[0] }, { "TreasureUseSlot2", TreasureSlots[1] }, { "TreasureUseSlot3", TreasureSlots[2] },
                { "FirstRank", RankCounts[0] }, { "SecondRank", RankCounts[1] }, { "ThirdRank", RankCounts[2] }, { "FourthRank", RankCounts[3] },
                { "HistoryHighRank", HistoryHighRank }, { "LastPlayCharacter", LastPlayCharacter }, { "ADRewardCount", ADRewardCount },
            };
        }

        public void Use(string kind, int id)
        {
            UseCounts[kind + id] = UsedCount(kind, id) + 1;
        }

        int UsedCount(string kind, int id)
        {
            return UseCounts.TryGetValue(kind + id, out int n) ? n : 0;
        }

        List<int> MostUsed(string kind, IEnumerable<int> ids)
        {
            return ids.OrderByDescending(id => UsedCount(kind, id)).ToList();
        }

        // The profile another player sees, under UserInfoData's member names.
        public Dictionary<string, object> ToUserInfo(uint rank)
        {
            List<int> treasures = MostUsed("t", Treasures.Keys);
            return new Dictionary<string, object>
            {
                { "GUID", Guid }, { "FBID", FbId }, { "FBName", Name }, { "AccountLevel", Level }, { "QuickID", QuickId }, { "Rank", rank },
                { "FirstRankCount", RankCounts[0] }, { "SecondRankCount", RankCounts[1] }, { "ThirdRankCount", RankCounts[2] }, { "FourthRankCount", RankCounts[3] },
                { "HistoryHighRank", HistoryHighRank == 0 ? rank : Math.Min(rank, HistoryHighRank) },
                { "MostCommonUsed_CharacterID", MostUsed("c", Characters.Keys)[0] }, { "MostCommonUsed_SkateBoardID", MostUsed("s", SkateBoards.Keys)[0] },
                { "MostCommonUsed_TreasureID_1", treasures.Count > 0 ? treasures[0] : 0 },
                { "MostCommonUsed_TreasureID_2", treasures.Count > 1 ? treasures[1] : 0 },
                { "MostCommonUsed_TreasureID_3", treasures.Count > 2 ? treasures[2] : 0 },
            };
        }
    }
}
