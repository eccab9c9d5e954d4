// Stand-in for the game server: the commands of ServerRequest and GoldenFinger, answered from the player's record
// in the keys each client handler reads. Prices and rewards are this stand-in's own plain rules (below).
// Real-money validation ("iap", "upointiapvalidate") always refuses; balances change only here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dict = System.Collections.Generic.Dictionary<string, object>;

namespace GameServerStandIn
{
    public partial class GameServer
    {
        /// <summary>
        /// Codes sent in the "st" field of Notice frames.
        /// </summary>
        const int AppVerTooOld = 1, FileVerTooOld = 2, TokenExpired = 3;                    // SysType
        /// <summary>
        /// Codes sent in "errid" by LoginError.
        /// </summary>
        const int GuidInvalid = 5, FbTokenInvalid = 6;                                      // LoginError
        /// <summary>
        /// Buys walk through these eggs in order, using BuyCount modulo 6.
        /// </summary>
        static readonly string[] Eggs = { "skateboard", "treasure", "char", "jewel", "goldcoin", "ap" };
        // store id -> (jewels, gold coins) for "coin"; (jewels, ap) for "ap"; UPoint jewel packs store id -> price
        static readonly Dictionary<int, int[]> CoinPacks = new Dictionary<int, int[]> { { 1, new[] { 10, 1000 } }, { 2, new[] { 50, 5500 } }, { 3, new[] { 100, 12000 } } };
        /// <summary>
        /// Five jewels raise Ap to Player.MaxAp; they do not add to it.
        /// </summary>
        static readonly Dictionary<int, int[]> ApPacks = new Dictionary<int, int[]> { { 1, new[] { 5, Player.MaxAp } } };
        /// <summary>
        /// These prices are only reported by upointqueryprice; nothing here charges them.
        /// </summary>
        static readonly Dictionary<string, int> UPointPacks = new Dictionary<string, int> { { "101", 30 }, { "102", 150 }, { "103", 300 } };

        public string MinAppVersion = "1.0.0";
        // The game-file version of the file server that goes with this stand-in (stubs/FileServer/www): its highest file version.
        public int FileVersion = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "update_info.xml")).Descendants("Version").Max(v => (int)v);
        /// <summary>
        /// Guids allowed to use goldenfinger.
        /// </summary>
        public readonly HashSet<string> TestAccounts = new HashSet<string>();
        private readonly List<Player> m_players = new List<Player>();
        /// <summary>
        /// Quick ids count up from 100001; m_orders numbers both UPoint transactions and LJ payment
        /// URLs.
        /// </summary>
        private int m_nextQuickId = 100001, m_orders;

        /// <summary>
        /// Answers with a list of frames: notices and pushes come first and the reply frame comes
        /// last. Unreadable JSON becomes an empty request with cmd "", which gets a token-expired
        /// notice.
        /// </summary>
        private List<Dict> Handle(string json)
        {
            Dict request = MiniJSON.Json.Deserialize(json) as Dict ?? new Dict();
            string cmd = Convert.ToString(Get(request, "cmd"));
            Dict pl = Get(request, "pl") as Dict ?? new Dict();
            List<Dict> frames = new List<Dict>();
            Dict reply;
            // Only login and iap work without an access token.
            if (cmd == "login")
                reply = Login(pl, frames);
            else if (cmd == "iap")
                reply = Error(new Dict { { "platform", S(pl, "platform") }, { "errorid", "receipt not accepted" } });
            else
            {
                // Each login issues a new token, so a player's earlier token stops matching.
                Player p = m_players.FirstOrDefault(x => x.AccessToken != null && x.AccessToken == S(pl, "access"));
                if (p == null)
                    frames.Add(Notice(TokenExpired, "access token expired"));
                // With no player, the answer is just the notice frame.
                reply = p == null ? null : Run(cmd, p, pl, frames);
            }
            if (reply != null)
                frames.Add(new Dict { { "cmd", cmd }, { "pl", reply } });
            return frames;
        }

        private Dict Run(string cmd, Player p, Dict pl, List<Dict> frames)
        {
            switch (cmd)
            {
                case "playgame": return PlayGame(p, pl);
                case "updateplayerdata": return UpdatePlayerData(p, pl);
                case "buy": return Buy(p, pl);
                case "strengthenattributes": return Strengthen(p, I(pl, "kind"));
                case "buyrandomeffectitem": return BuyRandomEffectItem(p);
                case "treasureslotunlock": return UnlockSlot(p, I(pl, "unlocktype"), I(pl, "unlockslot"));
                case "upointqueryprice":
                    // The price list is sent as a JSON string inside the payload.
                    return new Dict { { "productprice", MiniJSON.Json.Serialize(UPointPacks.Select(k => (object)new Dict { { "store_id", k.Key }, { "price_ind", k.Value } }).ToList()) } };
                case "upointiapvalidate":
                    // An empty transaction id opens one ("up1", "up2", …) through a push frame;
                    // either way the reply is an error.
                    if (S(pl, "transactionid") == "") // no transaction yet: open one for the UPoint payment page
                        frames.Add(new Dict { { "push", "upointstartpurchase" }, { "pl", new Dict { { "transactionid", "up" + (++m_orders) },
                            { "amount", S(pl, "amount") }, { "storeid", S(pl, "storeid") }, { "callbackurl", "http://127.0.0.1:" + Port + "/upoint/" + m_orders } } } });
                    return Error(new Dict { { "platform", "upoint" }, { "errorid", "transaction not paid" } });
                case "upointcanceltransaction": return new Dict { { "transactionid", S(pl, "transactionid") }, { "result", true } };
                case "ljiapvalidate":
                    // Returns only a callback URL; no balance changes here.
                    return new Dict { { "storeid", I(pl, "storeid") }, { "cburl", "http://127.0.0.1:" + Port + "/ljpay/" + (++m_orders) } };
                case "invitefriend": return InviteFriend(p, S(pl, "friendfbid"));
                case "playerquery": return PlayerQuery(p);
                case "sendmail": return SendMail(p, S(pl, "receiver"));
                // Only a real boolean true counts; the text "true" does not.
                case "receivemail": return ReceiveMail(p, S(pl, "senderfbid"), Get(pl, "sendback") as bool? == true);
                case "receiveallmail":
                    // One ap per mail with no upper limit, and the mailbox is then emptied.
                    p.Ap += p.MailBox.Count;
                    p.MailBox.Clear();
                    return new Dict { { "GiftPoint", p.GiftPoint }, { "Ap", p.Ap }, { "fulltime", Player.Time(p.ApFullTime) },
                        { "mailbox", MiniJSON.Json.Serialize(p.MailList()) }, { "sendmark", MiniJSON.Json.Serialize(p.SendMarkDict()) } };
                case "requestuserinfo":
                    Player target = m_players.FirstOrDefault(x => x.Guid == S(pl, "targetguid"));
                    return target == null ? Error("no such player") : target.ToUserInfo(RankOf(target));
                case "adreward":
                    // No daily limit; each call adds 100 coins.
                    p.ADRewardCount++;
                    p.GoldCoin += 100;
                    return new Dict { { "ADRewardCount", p.ADRewardCount }, { "GoldCoin", p.GoldCoin } };
                case "goldenfinger": return GoldenFinger(p, S(pl, "type"), I(pl, "value"));
                // Answers with the length of the "data" text.
                case "large": return new Dict { { "size", S(pl, "data").Length } };
                default: return Error("unknown command " + cmd);
            }
        }

        private Dict Login(Dict pl, List<Dict> frames)
        {
            Version aver;
            // "1.0.0" passes; "1" fails to parse as a Version, so it also gets AppVerTooOld.
            if (!Version.TryParse(S(pl, "aver"), out aver) || aver < Version.Parse(MinAppVersion))
            {
                frames.Add(Notice(AppVerTooOld, "app version too old"));
                return null;
            }
            // A missing "fver" reads as 0, so it gets the notice, which carries the current
            // version in "fv".
            if (I(pl, "fver") < FileVersion)
            {
                Dict notice = Notice(FileVerTooOld, "file version too old");
                notice["fv"] = FileVersion;
                frames.Add(notice);
                return null;
            }
            string guid = S(pl, "guid"), token = S(pl, "token"), ljuid = S(pl, "ljuid");
            Player p = null;
            Dict fbUser = null;
            // The login routes are tried in this order: Facebook token, LJ uid, known guid; a
            // request with none of them makes a new guest.
            if (token != "")
            {
                fbUser = FacebookUser(token);
                if (fbUser == null)
                    return LoginError(FbTokenInvalid);
                string fbid = S(fbUser, "id");
                p = m_players.FirstOrDefault(x => x.FbId == fbid);
                if (p == null && guid != "")
                    p = m_players.FirstOrDefault(x => x.Guid == guid && x.FbId == ""); // binds the guest account
                if (p == null)
                    p = NewPlayer();
                p.FbId = fbid;
                p.Name = S(fbUser, "name");
            }
            else if (ljuid != "")
            {
                // The key joins the channel id and the uid as "cid:uid", so the same uid on two
                // channels gives two players.
                string key = S(pl, "ljuidcid") + ":" + ljuid;
                p = m_players.FirstOrDefault(x => x.LJUid == key) ?? NewPlayer();
                p.LJUid = key;
            }
            else if (guid == "")
                p = NewPlayer();
            else
            {
                p = m_players.FirstOrDefault(x => x.Guid == guid);
                // An unknown guid is refused rather than turned into a new account.
                if (p == null)
                    return LoginError(GuidInvalid);
            }
            // Players live only in memory, so newUser is true on a player's first login since the
            // server started.
            bool newUser = p.AccessToken == null;
            p.AccessToken = Guid.NewGuid().ToString("N");
            // Once per UTC day, worth 100 coins.
            bool dailyReward = p.LastLoginDay != DateTime.UtcNow.Date;
            if (dailyReward)
            {
                p.LastLoginDay = DateTime.UtcNow.Date;
                p.GoldCoin += 100;
            }
            if (fbUser != null)
                frames.Add(new Dict { { "push", "friendscore" }, { "pl", new Dict { { "friends", MiniJSON.Json.Serialize(FriendScores(p, fbUser)) } } } });
            return new Dict
            {
                { "time", Player.Time(DateTime.Now) }, { "dailyreward", dailyReward }, { "newuser", newUser },
                { "user", MiniJSON.Json.Serialize(p.ToUser()) }, { "myrank", MyRank(p) },
            };
        }

        private Player NewPlayer()
        {
            Player p = new Player { QuickId = (m_nextQuickId++).ToString() };
            p.Name = "Runner" + p.QuickId;
            m_players.Add(p);
            return p;
        }

        // The Facebook token check, against the Facebook stand-in's test users (fb-testusers.json).
        private static Dict FacebookUser(string token)
        {
            // FB_TESTUSERS_FILE overrides the default path; a missing file gives null, which
            // becomes FbTokenInvalid.
            string path = Environment.GetEnvironmentVariable("FB_TESTUSERS_FILE");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppContext.BaseDirectory, "fb-testusers.json");
            Dict settings = File.Exists(path) ? MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dict : null;
            Dict user = settings == null ? null : Get(settings, "user") as Dict;
            // The file holds one user, and the token must match its access_token exactly.
            if (user == null || S(user, "access_token") != token)
                return null;
            // The friends list is copied into the user so FriendScores can read it.
            user["friends"] = Get(settings, "friends");
            return user;
        }

        private Dict FriendScores(Player me, Dict fbUser)
        {
            List<string> ids = ((Get(fbUser, "friends") as List<object>) ?? new List<object>()).Select(f => S(f as Dict, "id")).ToList();
            // The player's own id is added so their own score comes back too.
            ids.Add(me.FbId);
            Dict friends = new Dict();
            // Only friends who have played on this server appear.
            foreach (Player x in m_players.Where(x => ids.Contains(x.FbId)))
                friends[x.FbId] = new Dict { { "score", x.Score }, { "lastusecharacter", x.LastPlayCharacter }, { "fguid", x.Guid } };
            return friends;
        }

        private Dict PlayGame(Player p, Dict pl)
        {
            List<int> items = Ints(pl, "useitems").Where(id => id != 0).ToList();
            int character = I(pl, "usecharacter"), skateboard = I(pl, "useskateboard");
            // Zero ids are removed first; each remaining item costs 100, so three items cost 300.
            uint cost = (uint)(100 * items.Count);
            // Ap, ownership and coins are all checked before anything is charged.
            if (p.Ap < 1)
                return Error("not enough ap");
            if (!p.Characters.ContainsKey(character) || !p.SkateBoards.ContainsKey(skateboard))
                return Error("character or pet not owned");
            if (p.GoldCoin < cost)
                return Error("not enough gold coin");
            p.GoldCoin -= cost;
            p.Ap--;
            p.LastPlayCharacter = character;
            p.Use("c", character);
            p.Use("s", skateboard);
            // Treasure ids the player does not own are skipped without an error.
            foreach (int t in Ints(pl, "usetreasure").Where(t => p.Treasures.ContainsKey(t)))
                p.Use("t", t);
            return new Dict { { "GoldCoin", p.GoldCoin }, { "Jewel", p.Jewel }, { "Ap", p.Ap }, { "ApFullTime", Player.Time(p.ApFullTime) } };
        }

        private Dict UpdatePlayerData(Player p, Dict pl)
        {
            string type = S(pl, "type");
            Dict r = new Dict { { "type", type }, { "result", true } };
            switch (type)
            {
                case "levelcompleteupdate":
                    int rank = I(pl, "rank");
                    // Only the best score is kept.
                    p.Score = Math.Max(p.Score, (uint)I(pl, "score"));
                    p.GoldCoin += (uint)I(pl, "goldcoin");
                    p.Exp += (uint)I(pl, "exp");
                    // Example: 2500 exp gives level 1 + 2 = 3; the level is capped at 99.
                    p.Level = Math.Min(99, 1 + (int)(p.Exp / 1000));
                    // Ranks 1 to 4 are counted; any other rank is ignored.
                    if (rank >= 1 && rank <= 4)
                        p.RankCounts[rank - 1]++;
                    r["Items"] = p.IdLevels(p.Items);
                    r["score"] = p.Score;
                    r["exp"] = p.Exp;
                    r["level"] = p.Level;
                    r["firstrank"] = p.RankCounts[0];
                    r["secondrank"] = p.RankCounts[1];
                    r["thirdrank"] = p.RankCounts[2];
                    r["fourthrank"] = p.RankCounts[3];
                    break;
                case "levelupchar":
                    if (!LevelUp(p.Characters, I(pl, "charid"), ref p.GoldCoin, 500))
                        return Error("cannot level up character");
                    r["Characters"] = p.IdLevels(p.Characters);
                    r["levelupcharid"] = I(pl, "charid");
                    break;
                case "levelupskateboard":
                    if (!LevelUp(p.SkateBoards, I(pl, "skateid"), ref p.GoldCoin, 500))
                        return Error("cannot level up pet");
                    r["SkateBoards"] = p.IdLevels(p.SkateBoards);
                    r["levelupskateboardid"] = I(pl, "skateid");
                    break;
                case "leveluptreasure":
                    int treasure = I(pl, "treasureid");
                    // Type 0 costs 1000 coins per current level, any other type 10 jewels per
                    // level; a failure comes back as result false, not as an error.
                    r["result"] = I(pl, "treasureupgradetype") == 0 ? LevelUp(p.Treasures, treasure, ref p.GoldCoin, 1000) : LevelUp(p.Treasures, treasure, ref p.Jewel, 10);
                    r["upgradetreasureid"] = treasure;
                    break;
                case "expandtreasurebox":
                    if (p.Jewel < 10)
                        return Error("not enough jewel");
                    p.Jewel -= 10;
                    p.TreasureBoxCapacity += 5;
                    r["TreasureBoxCapacity"] = p.TreasureBoxCapacity;
                    break;
                case "selltreasure":
                    int sold = I(pl, "treasureid");
                    if (!p.Treasures.ContainsKey(sold))
                        return Error("treasure not owned");
                    // Pays 200 coins per level of the sold treasure.
                    p.GoldCoin += (uint)(200 * p.Treasures[sold]);
                    p.Treasures.Remove(sold);
                    break;
                default:
                    return Error("unknown type " + type);
            }
            // Every successful type also returns these three fields.
            r["Treasures"] = p.IdLevels(p.Treasures);
            r["GoldCoin"] = p.GoldCoin;
            r["Jewel"] = p.Jewel;
            return r;
        }

        // One level more (up to 30) for price * level of the given currency.
        private static bool LevelUp(SortedDictionary<int, int> owned, int id, ref uint currency, uint price)
        {
            int level;
            // Level 3 at price 500 costs 1500; level 30 and treasures not owned are refused.
            if (!owned.TryGetValue(id, out level) || level >= 30 || currency < price * (uint)level)
                return false;
            currency -= price * (uint)level;
            owned[id] = level + 1;
            return true;
        }

        private Dict Buy(Player p, Dict pl)
        {
            string type = S(pl, "type");
            int[] pack;
            switch (type)
            {
                case "character":
                    int id = I(pl, "character");
                    // A character costs 30 jewels and starts at level 1.
                    if (p.Characters.ContainsKey(id) || p.Jewel < 30)
                        return Error("cannot buy character");
                    p.Jewel -= 30;
                    p.Characters[id] = 1;
                    return new Dict { { "type", type }, { "Characters", p.IdLevels(p.Characters) }, { "Jewel", p.Jewel }, { "GoldCoin", p.GoldCoin }, { "GiftPoint", p.GiftPoint } };
                case "skateboard":
                case "treasure":
                    if (p.Jewel < 10)
                        return Error("not enough jewel");
                    p.Jewel -= 10;
                    // A skateboard buy gives whichever egg is next in the cycle; a treasure buy
                    // always gives a treasure but still moves BuyCount on.
                    string egg = Eggs[p.BuyCount++ % Eggs.Length];
                    return Egg(p, type == "treasure" ? "treasure" : egg);
                case "gift":
                    if (p.GiftPoint < 100)
                        return Error("not enough gift point");
                    p.GiftPoint -= 100;
                    return Egg(p, Eggs[p.BuyCount++ % Eggs.Length]);
                case "coin":
                    // Each pack is [jewels, coins]; store id 2 trades 50 jewels for 5500 coins.
                    if (!CoinPacks.TryGetValue(I(pl, "storeid"), out pack) || p.Jewel < pack[0])
                        return Error("cannot buy coins");
                    p.Jewel -= (uint)pack[0];
                    p.GoldCoin += (uint)pack[1];
                    return new Dict { { "type", type }, { "Jewel", p.Jewel }, { "GoldCoin", p.GoldCoin }, { "GiftPoint", p.GiftPoint } };
                case "ap":
                    if (!ApPacks.TryGetValue(I(pl, "storeid"), out pack) || p.Jewel < pack[0])
                        return Error("cannot buy ap");
                    p.Jewel -= (uint)pack[0];
                    p.Ap = Math.Max(p.Ap, pack[1]);
                    return new Dict { { "type", type }, { "Jewel", p.Jewel }, { "Ap", p.Ap }, { "ApFullTime", Player.Time(p.ApFullTime) }, { "GiftPoint", p.GiftPoint } };
                default:
                    return Error("unknown type " + type);
            }
        }

        // What a gacha egg gives, answered as BuyResult's "skateboard" case reads it; "new" is always text.
        private Dict Egg(Player p, string egg)
        {
            // Egg runs after BuyCount has been increased: BuyCount 4 gives id 2. Ids are always 1
            // to 3.
            int id = 1 + p.BuyCount % 3;
            string got = id.ToString();
            switch (egg)
            {
                // An item the player already owns goes up one level.
                case "skateboard": p.SkateBoards[id] = p.SkateBoards.ContainsKey(id) ? p.SkateBoards[id] + 1 : 1; break;
                case "treasure": p.Treasures[id] = p.Treasures.ContainsKey(id) ? p.Treasures[id] + 1 : 1; break;
                case "char": p.Characters[id] = p.Characters.ContainsKey(id) ? p.Characters[id] + 1 : 1; break;
                // Currency eggs report the amount as text in "new".
                case "jewel": p.Jewel += 10; got = "10"; break;
                case "goldcoin": p.GoldCoin += 500; got = "500"; break;
                case "ap": p.Ap += 1; got = "1"; break;
            }
            return new Dict
            {
                { "type", "skateboard" }, { "egg", egg }, { "new", got }, { "Jewel", p.Jewel }, { "GoldCoin", p.GoldCoin }, { "GiftPoint", p.GiftPoint },
                { "Ap", p.Ap }, { "ApFullTime", Player.Time(p.ApFullTime) }, { "Characters", p.IdLevels(p.Characters) },
                { "SkateBoards", p.IdLevels(p.SkateBoards) }, { "Treasures", p.IdLevels(p.Treasures) },
            };
        }

        private Dict Strengthen(Player p, int kind)
        {
            if (kind < 0 || kind > 2)
                return Error("kind error");
            int level = kind == 0 ? p.HpBonusLevel : kind == 1 ? p.BallonBonusLevel : p.CoinBonusLevel;
            // The cost is 200 × (level + 2): level 0 costs 400 and level 5 costs 1400.
            uint cost = (uint)(200 * (level + 2));
            if (level >= 30 || p.GoldCoin < cost)
                return Error("cannot strengthen");
            p.GoldCoin -= cost;
            level++;
            if (kind == 0) p.HpBonusLevel = level;
            else if (kind == 1) p.BallonBonusLevel = level;
            else p.CoinBonusLevel = level;
            return new Dict { { "kind", kind }, { "level", level }, { "GoldCoin", p.GoldCoin } };
        }

        private Dict BuyRandomEffectItem(Player p)
        {
            int owned;
            // Costs 600 when the player already has a positive count under item key 5, otherwise
            // 1200; the new value is random from 1 to 4.
            uint cost = p.Items.TryGetValue(5, out owned) && owned > 0 ? 600u : 1200u;
            if (p.GoldCoin < cost)
                return Error("not enough gold coin");
            p.GoldCoin -= cost;
            p.Items[5] = new Random().Next(1, 5);
            return new Dict { { "GoldCoin", p.GoldCoin }, { "newEffect", p.Items[5] } };
        }

        private Dict UnlockSlot(Player p, int unlockType, int slot)
        {
            Dict r = new Dict { { "unlockslot", slot }, { "result", false } };
            // Slots are numbered 1 to 3; an invalid or already unlocked slot returns result false
            // and costs nothing.
            if (slot < 1 || slot > 3 || p.TreasureSlots[slot - 1] == 1)
                return r;
            // Type 0 pays 1000 coins; any other type pays 10 jewels.
            if (unlockType == 0 ? p.GoldCoin < 1000 : p.Jewel < 10)
                return r;
            if (unlockType == 0) p.GoldCoin -= 1000;
            else p.Jewel -= 10;
            p.TreasureSlots[slot - 1] = 1;
            r["result"] = true;
            r["GoldCoin"] = p.GoldCoin;
            r["Jewel"] = p.Jewel;
            return r;
        }

        // Each new invite gives 500 gold coins (friend-gift row 4).
        private Dict InviteFriend(Player p, string fbid)
        {
            // Empty ids and friends already invited get result false.
            if (fbid == "" || p.InvitedFriends.Contains(fbid))
                return new Dict { { "result", false } };
            p.InvitedFriends.Add(fbid);
            p.InviteReward++;
            p.GoldCoin += 500;
            return new Dict
            {
                { "result", true }, { "invitedfriendslist", MiniJSON.Json.Serialize(p.InvitedFriends) },
                { "rewardlist", MiniJSON.Json.Serialize(new Dict { { "key_goldcoin", p.GoldCoin } }) },
                { "rewardid", 4 }, { "rewardgot", p.InviteReward },
            };
        }

        private List<Player> Ranking()
        {
            // OrderByDescending is stable, so players with equal scores keep their registration
            // order.
            return m_players.OrderByDescending(x => x.Score).ToList();
        }

        private uint RankOf(Player p)
        {
            // Ranks start at 1.
            return (uint)Ranking().IndexOf(p) + 1;
        }

        private static Dict RankEntry(Player x, uint rank)
        {
            return new Dict { { "rank", rank }, { "guid", x.Guid }, { "fbid", x.FbId }, { "name", x.Name }, { "score", x.Score }, { "lastusecharacter", x.LastPlayCharacter } };
        }

        private string MyRank(Player p)
        {
            return MiniJSON.Json.Serialize(new List<object> { RankEntry(p, RankOf(p)) });
        }

        private Dict PlayerQuery(Player p)
        {
            List<Player> ranking = Ranking();
            // The top 100, ranked from 1.
            List<object> top = ranking.Take(100).Select((x, i) => (object)RankEntry(x, (uint)i + 1)).ToList();
            return new Dict { { "playerscores", MiniJSON.Json.Serialize(top) }, { "myrank", MyRank(p) } };
        }

        // A gift mail to a friend, once a day per friend; the sender earns 10 gift points.
        private Dict SendMail(Player p, string receiver)
        {
            DateTime mark;
            // A mark holds the time when the next send to that friend is allowed.
            if (receiver == "" || (p.SendMarks.TryGetValue(receiver, out mark) && DateTime.UtcNow < mark))
                return Error("mail already sent");
            Player to = m_players.FirstOrDefault(x => x.FbId == receiver);
            // A receiver not registered here gets no mail, but the sender still earns points and a
            // mark.
            if (to != null)
                to.MailBox.Add(new Mail { MailGuid = Guid.NewGuid().ToString("N"), SenderFbId = p.FbId });
            p.GiftPoint += 10;
            p.SendMarks[receiver] = DateTime.UtcNow.AddDays(1);
            return new Dict { { "GiftPoint", p.GiftPoint }, { "receiver", receiver }, { "sendmark", Player.Time(p.SendMarks[receiver]) } };
        }

        // Takes the oldest mail from that sender (one ap), and sends one back if asked.
        private Dict ReceiveMail(Player p, string sender, bool sendBack)
        {
            // Takes the first matching mail in box order.
            Mail mail = p.MailBox.FirstOrDefault(m => m.SenderFbId == sender);
            if (mail == null)
                return Error("no mail from " + sender);
            p.MailBox.Remove(mail);
            p.Ap++;
            // The send-back goes through SendMail, so within a day's mark it is refused quietly
            // and no gift points are added.
            if (sendBack)
                SendMail(p, sender);
            DateTime mark;
            // With no mark, the current time is reported.
            if (!p.SendMarks.TryGetValue(sender, out mark))
                mark = DateTime.UtcNow;
            return new Dict { { "GiftPoint", p.GiftPoint }, { "Ap", p.Ap }, { "fulltime", Player.Time(p.ApFullTime) }, { "mailguid", mail.MailGuid }, { "sendmark", Player.Time(mark) } };
        }

        // The debug cheat: only for the server's test accounts.
        private Dict GoldenFinger(Player p, string type, int value)
        {
            // The check is by guid against TestAccounts.
            if (!TestAccounts.Contains(p.Guid))
                return Error("not a test account");
            switch (type)
            {
                case "level": p.Level = value; break;
                case "goldcoin": p.GoldCoin = (uint)value; break;
                case "jewel": p.Jewel = (uint)value; break;
                case "ap": p.Ap = value; break;
                case "gp": p.GiftPoint = (uint)value; break;
                default: return Error("unknown type " + type);
            }
            return new Dict { { "level", p.Level }, { "goldcoin", p.GoldCoin }, { "jewel", p.Jewel }, { "ap", p.Ap }, { "gp", p.GiftPoint }, { "apfulltime", Player.Time(p.ApFullTime) } };
        }

        private static Dict Notice(int st, string message)
        {
            return new Dict { { "st", st }, { "pl", new Dict { { "message", message } } } };
        }

        private static Dict LoginError(int errid)
        {
            return Error(new Dict { { "errid", errid } });
        }

        private static Dict Error(object error)
        {
            return new Dict { { "error", error } };
        }

        private static object Get(Dict d, string key)
        {
            object v;
            return d != null && d.TryGetValue(key, out v) ? v : null;
        }

        private static string S(Dict d, string key)
        {
            // A missing key gives an empty string.
            return Convert.ToString(Get(d, key)) ?? string.Empty;
        }

        private static int I(Dict d, string key)
        {
            object v = Get(d, key);
            int i;
            // The string "12" gives 12, text that is not a number gives 0, and a missing key gives
            // 0.
            return v is string ? (int.TryParse((string)v, out i) ? i : 0) : Convert.ToInt32(v ?? 0);
        }

        private static IEnumerable<int> Ints(Dict d, string key)
        {
            // A missing key or a value that is not a list gives no numbers.
            return ((Get(d, key) as List<object>) ?? new List<object>()).Select(v => Convert.ToInt32(v));
        }
    }
}
