// Stands in for the game's server: what it keeps in memory (accounts, values, rankings' reward
// tiers, mails, the shop, the offer wall, logs) and the defaults it starts with.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GameServer
{
    public sealed class Account
    {
        public string Uid;
        public string SocialType = string.Empty;
        public string SocialId = string.Empty;
        public string OsType = string.Empty;
        public string Lang = string.Empty;
        /// <summary>Private values by name (nick, gem, gold, heart, heart2, score_week, ...).</summary>
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        /// <summary>Items held: item id → count.</summary>
        public readonly SortedDictionary<int, int> Items = new SortedDictionary<int, int>();
        public readonly List<Mail> Mails = new List<Mail>();
        public DateTime BlockedUntil = DateTime.MinValue;
        public string BlockReason = string.Empty;
        public DateTime LastRefill = DateTime.MinValue;

        public string Get(string key)
        {
            return Values.TryGetValue(key, out var v) ? v : string.Empty;
        }

        public int GetInt(string key)
        {
            return int.TryParse(Get(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0;
        }
    }

    public sealed class Mail
    {
        public string Id;
        public string From;
        public string Kind;
        public DateTime Sent;
        public bool Read;
        public string Title;
        public string Content;

        /// <summary>id, from, kind, sent "yyyy-MM-dd-HH-mm" (UTC), read 0/1, title, content.</summary>
        public IEnumerable<string> Tokens()
        {
            yield return Id;
            yield return From;
            yield return Kind;
            yield return Sent.ToString("yyyy-MM-dd-HH-mm", CultureInfo.InvariantCulture);
            yield return Read ? "1" : "0";
            yield return Title;
            yield return Content;
        }
    }

    /// <summary>A row of the item price list; the cost is the first price above 0.</summary>
    public sealed class PriceItem
    {
        public int Uid;
        public bool IsBuy;
        public int BuyGem, BuyGold, BuyHeart;
    }

    /// <summary>A limited package: a price and the items it gives.</summary>
    public sealed class Package
    {
        public string Pid;
        public string Name;
        public int BuyGem, BuyGold, BuyHeart;
        public int CostPer;
        public DateTime Until;
        public string ImgUrl;
        public readonly List<KeyValuePair<int, int>> Items = new List<KeyValuePair<int, int>>();
    }

    /// <summary>A reward tier of a ranking: type text ("A위 이내", "A% 이내", "A점 이상", "A위 이외"),
    /// threshold and "id:count,..." rewards.</summary>
    public sealed class RankTier
    {
        public string Type;
        public int Threshold;
        public string Rewards;

        public bool Holds(int rank, int userCount, int point)
        {
            switch (Type)
            {
                case "A위 이내": return rank <= Threshold;
                case "A위 이외": return rank > Threshold;
                case "A점 이상": return point >= Threshold;
                default: return rank * 100 <= Threshold * userCount;
            }
        }

        /// <summary>The count of the given reward id in this tier (0 when it has none).</summary>
        public int Reward(string id)
        {
            foreach (string pair in Rewards.Split(','))
            {
                string[] kv = pair.Split(':');
                if (kv.Length == 2 && kv[0] == id && int.TryParse(kv[1], out int n)) return n;
            }
            return 0;
        }
    }

    public sealed class OfferWallEntry
    {
        public string Store;
        public string AppId;
        public string Title;
        public string ImageUrl;
        public string Kind;
    }

    public sealed class GachaEntry
    {
        public int ItemId;
        public int Count;
        public int Weight;
    }

    public sealed class State
    {
        /// <summary>Money values: they cannot go below 0.</summary>
        public static readonly string[] MoneyKeys = { "gem", "gold", "heart", "heart2" };
        /// <summary>Rankings that start again every week.</summary>
        public static readonly string[] WeeklyRanks = { "score_week" };
        public const string RankMailTitle = "$@#__Rank~Mail__!%&";
        /// <summary>Free boxes (heart2) an account has again each day.</summary>
        public int DailyHeart2 = 5;

        public readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        public readonly List<Account> JoinOrder = new List<Account>();
        public readonly Dictionary<string, string> Public = new Dictionary<string, string>();
        public readonly Dictionary<string, List<RankTier>> Tiers = new Dictionary<string, List<RankTier>>();
        public readonly List<PriceItem> Prices = new List<PriceItem>();
        public readonly List<Package> Packages = new List<Package>();
        public readonly Dictionary<string, List<GachaEntry>> Gacha = new Dictionary<string, List<GachaEntry>>();
        public readonly List<OfferWallEntry> OfferWall = new List<OfferWallEntry>();
        public string OfferWallVersion = "1";
        public readonly List<Mail> AdminMails = new List<Mail>();
        public readonly List<string> Logs = new List<string>();
        public DateTime WeekEnd;
        public int NextUid = 1001;
        public int NextMailId = 1;

        /// <summary>The defaults the server starts with.</summary>
        public static State Seed(DateTime now)
        {
            var s = new State();
            s.Public["banner_time"] = "3:120";

            var week = new List<RankTier>();
            int[] top = { 500, 400, 300, 200, 100, 50, 45, 40, 35, 30 };
            for (int i = 0; i < top.Length; i++) week.Add(new RankTier { Type = "A위 이내", Threshold = i + 1, Rewards = "gem:" + top[i] });
            int[,] per = { { 10, 25 }, { 30, 20 }, { 50, 15 }, { 70, 10 }, { 100, 5 } };
            for (int i = 0; i < per.GetLength(0); i++) week.Add(new RankTier { Type = "A% 이내", Threshold = per[i, 0], Rewards = "gem:" + per[i, 1] });
            s.Tiers["score_week"] = week;

            s.Prices.Add(new PriceItem { Uid = 101, IsBuy = true, BuyGem = 50 });
            s.Prices.Add(new PriceItem { Uid = 102, IsBuy = true, BuyGem = 120 });

            var starter = new Package { Pid = "pak_1", Name = "Starter Pack", BuyGem = 300, CostPer = 30, Until = now.Date.AddDays(30), ImgUrl = Image("pak_1.png") };
            starter.Items.Add(new KeyValuePair<int, int>(101, 10));
            starter.Items.Add(new KeyValuePair<int, int>(102, 1));
            s.Packages.Add(starter);
            var weekly = new Package { Pid = "pak_2", Name = "Hint Bundle", BuyGem = 180, CostPer = 20, Until = now.Date.AddDays(7), ImgUrl = Image("pak_2.png") };
            weekly.Items.Add(new KeyValuePair<int, int>(101, 5));
            s.Packages.Add(weekly);

            s.Gacha["normal"] = new List<GachaEntry>
            {
                new GachaEntry { ItemId = 101, Count = 1, Weight = 50 },
                new GachaEntry { ItemId = 101, Count = 3, Weight = 30 },
                new GachaEntry { ItemId = 102, Count = 1, Weight = 20 },
            };

            s.OfferWall.Add(new OfferWallEntry { Store = "google", AppId = "com.example.samplegame1", Title = "Sample Game 1", ImageUrl = Image("more_1.png"), Kind = "puzzle" });
            s.OfferWall.Add(new OfferWallEntry { Store = "google", AppId = "com.example.samplegame2", Title = "Sample Game 2", ImageUrl = Image("more_2.png"), Kind = "puzzle" });
            s.OfferWall.Add(new OfferWallEntry { Store = "apple", AppId = "100000001", Title = "Sample Game 1", ImageUrl = Image("more_1.png"), Kind = "puzzle" });

            s.WeekEnd = NextWeekStart(now);
            return s;
        }

        /// <summary>A blank placeholder image shipped beside the server, as a file:// address: the
        /// game and its server stand-in run on the same machine.</summary>
        static string Image(string name)
        {
            return "file://" + System.IO.Path.Combine(AppContext.BaseDirectory, "images", name);
        }

        /// <summary>The next Monday 00:00 (UTC) after the given time.</summary>
        public static DateTime NextWeekStart(DateTime now)
        {
            int days = ((int)DayOfWeek.Monday - (int)now.DayOfWeek + 7) % 7;
            if (days == 0) days = 7;
            return now.Date.AddDays(days);
        }
    }
}
