// Stands in for the game's server: listens on loopback and answers every request of the game's
// Net_ST from the in-memory State (see Wire for the format). A host (the console program or a
// test) can also push an alert or a SERVER_MSG_* code to the connected clients, send a mail,
// close the week's ranking, block an account or put the server under maintenance.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;

namespace GameServer
{
    public sealed class Server
    {
        sealed class Client
        {
            public TcpClient Tcp;
            public Stream Stream;
            public readonly object WriteLock = new object();
            public Account Account;
            public string Name;

            public void Send(string line)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
                lock (WriteLock)
                {
                    try { Stream.Write(bytes, 0, bytes.Length); Stream.Flush(); }
                    catch (Exception) { }
                }
            }
        }

        sealed class Reply
        {
            public string Type;
            public readonly List<string> Tokens = new List<string>();
        }

        readonly object m_lock = new object();
        readonly State m_state;
        readonly Random m_random;
        readonly List<Client> m_clients = new List<Client>();
        TcpListener m_listener;
        Thread m_acceptThread;
        string m_maintenance;

        /// <summary>Where the server tells what it does (null: silent).</summary>
        public TextWriter Log;

        /// <summary>The server's clock (UTC), for the week's end and the packages' dates.</summary>
        public Func<DateTime> Clock = () => DateTime.UtcNow;

        /// <summary>The port listened on, once started.</summary>
        public int Port { get; private set; }

        public Server() : this(Environment.TickCount) { }

        /// <summary>A server whose draws (gacha) follow the given seed.</summary>
        public Server(int seed)
        {
            m_random = new Random(seed);
            m_state = State.Seed(DateTime.UtcNow);
        }

        /// <summary>Listens on 127.0.0.1 at the port (0: any free one, then see Port).</summary>
        public void Start(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            m_acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer accept" };
            m_acceptThread.Start();
            Write("listening on 127.0.0.1:" + Port);
        }

        /// <summary>Stops listening and ends every connection; the state is kept.</summary>
        public void Stop()
        {
            if (m_listener == null) return;
            m_listener.Stop();
            m_listener = null;
            Client[] clients;
            lock (m_lock) { clients = m_clients.ToArray(); m_clients.Clear(); }
            foreach (var c in clients) c.Tcp.Dispose();
            m_acceptThread.Join(2000);
            Write("stopped");
        }

        //============================================================
        // What a host can do
        //============================================================
        /// <summary>Pushes SERVER_ALERT with the text to every connected client.</summary>
        public void Alert(string text)
        {
            Push("SERVER_ALERT", text);
        }

        /// <summary>Pushes a message (a SERVER_MSG_* code or SERVER_ALERT) to every connected client.</summary>
        public void Push(string type, params string[] tokens)
        {
            string line = Line(0, type, tokens);
            Client[] clients;
            lock (m_lock) clients = m_clients.ToArray();
            foreach (var c in clients) c.Send(line);
            Write("push " + type + " to " + clients.Length + " client(s)");
        }

        /// <summary>Puts a mail in an account's box; false when there is no such account.</summary>
        public bool SendMail(string uid, string from, string title, string content)
        {
            lock (m_lock)
            {
                if (!m_state.Accounts.TryGetValue(uid, out var acc)) return false;
                AddMail(acc, from, "normal", title, content);
                return true;
            }
        }

        /// <summary>Ends the week now: each ranked player of a weekly ranking gets the reward mail of
        /// their tier, the weekly scores start again and the next end is set.</summary>
        public void CloseWeek()
        {
            lock (m_lock) CloseWeekLocked();
        }

        /// <summary>Sets a public value (banner_time is "round:seconds").</summary>
        public void SetPublic(string key, string value)
        {
            lock (m_lock) m_state.Public[key] = value;
        }

        /// <summary>Bars an account from logging in until the given time (UTC).</summary>
        public bool Block(string uid, DateTime until, string reason)
        {
            lock (m_lock)
            {
                if (!m_state.Accounts.TryGetValue(uid, out var acc)) return false;
                acc.BlockedUntil = until;
                acc.BlockReason = reason ?? string.Empty;
                return true;
            }
        }

        /// <summary>While a detail is set, every request is answered SERVER_MSG_DB_MAINTENANCE with
        /// it; null ends the maintenance.</summary>
        public void Maintenance(string detail)
        {
            lock (m_lock) m_maintenance = detail;
        }

        /// <summary>Reads the state under the server's lock.</summary>
        public T Inspect<T>(Func<State, T> read)
        {
            lock (m_lock) return read(m_state);
        }

        //============================================================
        // Connections
        //============================================================
        void AcceptLoop()
        {
            var listener = m_listener;
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                tcp.NoDelay = true;
                var c = new Client { Tcp = tcp, Stream = tcp.GetStream(), Name = tcp.Client.RemoteEndPoint.ToString() };
                lock (m_lock) m_clients.Add(c);
                Write("connected " + c.Name);
                new Thread(() => ClientLoop(c)) { IsBackground = true, Name = "GameServer client" }.Start();
            }
        }

        void ClientLoop(Client c)
        {
            try
            {
                var reader = new StreamReader(c.Stream, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null) Handle(c, line);
            }
            catch (Exception) { }
            lock (m_lock) { m_clients.Remove(c); c.Account = null; }
            c.Tcp.Dispose();
            Write("closed " + c.Name);
        }

        void Handle(Client c, string line)
        {
            if (line.Length == 0)
            {
                c.Send(Line(0, "SERVER_MSG_EMPTY_PACKET"));
                return;
            }
            string[] t = Wire.Split(line);
            if (!int.TryParse(t[0], NumberStyles.None, CultureInfo.InvariantCulture, out int seq) || seq <= 0)
            {
                c.Send(Line(0, "SERVER_MSG_BAD_CHUNK"));
                return;
            }
            if (t.Length < 2 || t[1].Length == 0)
            {
                c.Send(Line(seq, "SERVER_MSG_EMPTY_PACKET"));
                return;
            }
            string[] a = t.Skip(2).ToArray();
            Reply r;
            lock (m_lock)
            {
                if (Clock() >= m_state.WeekEnd) CloseWeekLocked();
                r = m_maintenance != null ? Error("SERVER_MSG_DB_MAINTENANCE", m_maintenance) : Answer(c, t[1], a);
            }
            Write((c.Account != null ? c.Account.Uid : c.Name) + " " + t[1] + " -> " + r.Type);
            c.Send(Line(seq, r.Type, r.Tokens));
        }

        //============================================================
        // Requests
        //============================================================
        Reply Answer(Client c, string type, string[] a)
        {
            switch (type)
            {
                case "JOIN": return Join(c, Arg(a, 0), Arg(a, 1));
                case "LOGIN": return Login(c, Arg(a, 0), Arg(a, 1));
                case "SOCIAL_LOGIN": return SocialLogin(c, Arg(a, 0), Arg(a, 1), Arg(a, 3));
                case "SOCIAL_LINK": return SocialLink(c, Arg(a, 0), Arg(a, 1), Arg(a, 2) == "1");
                case "LOGOUT":
                    c.Account = null;
                    return Ok(type, "ok");
                case "PUBLIC_VALUE":
                    return Ok(type, Arg(a, 0), m_state.Public.TryGetValue(Arg(a, 0), out var pv) ? pv : string.Empty);
                case "RANK_INFO": return RankInfo(Arg(a, 0));
                case "MAIL_ADMIN":
                    m_state.AdminMails.Add(new Mail
                    {
                        Id = (m_state.NextMailId++).ToString(CultureInfo.InvariantCulture),
                        From = c.Account != null ? c.Account.Uid : string.Empty,
                        Kind = Arg(a, 2), Sent = Clock(), Title = Arg(a, 0), Content = Arg(a, 1),
                    });
                    return Ok(type, "ok");
                case "INVEN_DB": return Ok(type, "ok", PriceJson());
                case "PAKAGE_DB": return Ok(type, "db", PackageJson());
                case "LOG_ADD":
                    m_state.Logs.Add((c.Account != null ? c.Account.Uid : "-") + "\t" + Arg(a, 0) + "\t" + Arg(a, 1));
                    return Ok(type, "ok");
                case "OFFERWALL_VER": return Ok(type, "ver", m_state.OfferWallVersion);
                case "OFFERWALL_LIST": return OfferWallList(Arg(a, 0));
                case "VALUE_GET": case "VALUE_SET": case "VALUE_ADD": case "RANK_MY":
                case "MAIL_LIST": case "MAIL_GET": case "MAIL_DEL":
                case "INVEN_NOW": case "INVEN_BUY": case "INVEN_MONEY": case "PAKAGE_BUY": case "GACHA_USE":
                    return c.Account == null ? Error("SERVER_MSG_LOGIN_FIRST") : AnswerAccount(c.Account, type, a);
                default:
                    return Error("SERVER_MSG_TYPE_NOT_FOUND", type);
            }
        }

        /// <summary>Requests that need a login.</summary>
        Reply AnswerAccount(Account acc, string type, string[] a)
        {
            switch (type)
            {
                case "VALUE_GET": return Ok(type, acc.Get(Arg(a, 0)), Arg(a, 0));
                case "VALUE_SET": return SetValue(acc, Arg(a, 0), Arg(a, 1));
                case "VALUE_ADD": return AddValue(acc, Arg(a, 0), Arg(a, 1));
                case "RANK_MY": return RankMy(acc, Arg(a, 0), Int(Arg(a, 1), 0), Int(Arg(a, 2), 100), Arg(a, 3));
                case "MAIL_LIST":
                {
                    var r = Ok(type, acc.Mails.Count.ToString(CultureInfo.InvariantCulture));
                    foreach (var m in Newest(acc).Skip(Math.Max(0, Int(Arg(a, 0), 0))).Take(Math.Max(0, Int(Arg(a, 1), 10)))) r.Tokens.AddRange(m.Tokens());
                    return r;
                }
                case "MAIL_GET":
                {
                    var m = acc.Mails.Find(x => x.Id == Arg(a, 0));
                    if (m == null) return Error("SERVER_MSG_NOT_FOUND_ID", Arg(a, 0));
                    m.Read = true;
                    var r = Ok(type);
                    r.Tokens.AddRange(m.Tokens());
                    return r;
                }
                case "MAIL_DEL":
                {
                    var m = acc.Mails.Find(x => x.Id == Arg(a, 0));
                    if (m == null) return Error("SERVER_MSG_NOT_FOUND_ID", Arg(a, 0));
                    acc.Mails.Remove(m);
                    return Ok(type, "ok", m.Id);
                }
                case "INVEN_NOW": return Ok(type, "ok", InventoryJson(acc));
                case "INVEN_MONEY": return Ok(type, acc.GetInt("gem").ToString(), acc.GetInt("gold").ToString(), acc.GetInt("heart").ToString());
                case "INVEN_BUY": return InvenBuy(acc, Arg(a, 0));
                case "PAKAGE_BUY": return PakageBuy(acc, Arg(a, 0));
                default: return Gacha(acc, Arg(a, 0));
            }
        }

        Reply Join(Client c, string os, string lang)
        {
            if (c.Account != null) return Error("SERVER_MSG_LOG_OUT_FIRST");
            if (os.Length == 0) return Error("SERVER_MSG_NO_OS_TYPE");
            var acc = new Account { Uid = (m_state.NextUid++).ToString(CultureInfo.InvariantCulture), OsType = os, Lang = lang };
            foreach (string key in State.MoneyKeys) acc.Values[key] = "0";
            m_state.Accounts[acc.Uid] = acc;
            m_state.JoinOrder.Add(acc);
            return Ok("JOIN", acc.Uid);
        }

        Reply Login(Client c, string uid, string os)
        {
            if (!m_state.Accounts.TryGetValue(uid, out var acc)) return Error("SERVER_MSG_NOT_FOUND_ID", uid);
            return LoginAs(c, acc, os, "LOGIN");
        }

        Reply SocialLogin(Client c, string socialType, string socialId, string os)
        {
            var acc = FindSocial(socialType, socialId);
            if (acc == null) return Error("SERVER_MSG_NOT_FOUND_ID", socialId);
            return LoginAs(c, acc, os, "SOCIAL_LOGIN");
        }

        /// <summary>Logs the connection in; another connection of the same account is told
        /// SERVER_MSG_DUPLICATE_LOGIN and logged out. The reply: uid, social type, social id, os,
        /// nick, gem, gold, heart, heart2, score_week, ranking_sumScore, unread mails.</summary>
        Reply LoginAs(Client c, Account acc, string os, string type)
        {
            if (os.Length == 0) return Error("SERVER_MSG_NO_OS_TYPE");
            DateTime now = Clock();
            if (acc.BlockedUntil > now)
            {
                return Error("SERVER_MSG_BLOCK_USER", acc.BlockedUntil.ToString("yyyy-MM-dd-HH-mm", CultureInfo.InvariantCulture), acc.BlockReason);
            }
            foreach (var other in m_clients)
            {
                if (other != c && other.Account == acc)
                {
                    other.Account = null;
                    other.Send(Line(0, "SERVER_MSG_DUPLICATE_LOGIN"));
                }
            }
            if (acc.LastRefill.Date < now.Date)
            {
                acc.LastRefill = now;
                if (acc.GetInt("heart2") < m_state.DailyHeart2) acc.Values["heart2"] = m_state.DailyHeart2.ToString(CultureInfo.InvariantCulture);
            }
            acc.OsType = os;
            c.Account = acc;
            return Ok(type, acc.Uid, acc.SocialType, acc.SocialId, acc.OsType, acc.Get("nick"),
                acc.GetInt("gem").ToString(), acc.GetInt("gold").ToString(), acc.GetInt("heart").ToString(), acc.GetInt("heart2").ToString(),
                acc.Get("score_week"), acc.Get("ranking_sumScore"), acc.Mails.Count(m => !m.Read).ToString());
        }

        Reply SocialLink(Client c, string socialType, string socialId, bool takeOver)
        {
            if (c.Account == null) return Error("SERVER_MSG_LOGIN_FIRST");
            if (socialType.Length == 0 || socialId.Length == 0) return Error("SERVER_MSG_REQ_INVALID_VAL");
            var owner = FindSocial(socialType, socialId);
            if (owner != null && owner != c.Account)
            {
                if (!takeOver) return Error("SERVER_MSG_ALREADY_USE_VAL", socialType);
                owner.SocialType = owner.SocialId = string.Empty;
            }
            c.Account.SocialType = socialType;
            c.Account.SocialId = socialId;
            return Ok("SOCIAL_LINK", "ok");
        }

        Reply SetValue(Account acc, string key, string value)
        {
            if (key.Length == 0) return Error("SERVER_MSG_REQ_INVALID_VAL");
            if (key == "nick" && value.Length > 0 && m_state.JoinOrder.Any(o => o != acc && o.Get("nick") == value))
            {
                return Error("SERVER_MSG_ALREADY_USE_VAL", key);
            }
            if (Array.IndexOf(State.MoneyKeys, key) >= 0 && !(int.TryParse(value, out int n) && n >= 0))
            {
                return Error("SERVER_MSG_REQ_INVALID_VAL", key);
            }
            acc.Values[key] = value;
            return Ok("VALUE_SET", value, key);
        }

        Reply AddValue(Account acc, string key, string add)
        {
            string now = acc.Get(key);
            if (key.Length == 0 || !int.TryParse(add, out int n)) return Error("SERVER_MSG_REQ_INVALID_VAL", key);
            int old = 0;
            if (now.Length > 0 && !int.TryParse(now, out old)) return Error("SERVER_MSG_REQ_INVALID_VAL", key);
            long sum = (long)old + n;
            if (sum > int.MaxValue || sum < int.MinValue) return Error("SERVER_MSG_REQ_INVALID_VAL", key);
            if (sum < 0 && Array.IndexOf(State.MoneyKeys, key) >= 0) return Error("SERVER_MSG_REQ_INVALID_VAL", key);
            acc.Values[key] = sum.ToString(CultureInfo.InvariantCulture);
            return Ok("VALUE_ADD", acc.Values[key], key);
        }

        //============================================================
        // Rankings
        //============================================================
        /// <summary>The accounts with a score of the ranking, best first (ties: who joined first).</summary>
        List<KeyValuePair<Account, int>> Ranked(string rankType)
        {
            var list = new List<KeyValuePair<Account, int>>();
            foreach (var acc in m_state.JoinOrder)
            {
                if (int.TryParse(acc.Get(rankType), out int point)) list.Add(new KeyValuePair<Account, int>(acc, point));
            }
            return list.OrderByDescending(p => p.Value).ToList();
        }

        /// <summary>"rank:point" of the player (one past the last when unranked), the ranked count,
        /// the row count, then nick and point per row.</summary>
        Reply RankMy(Account acc, string rankType, int start, int length, string nick)
        {
            if (rankType.Length == 0) return Error("SERVER_MSG_REQ_INVALID_VAL");
            var ranked = Ranked(rankType);
            Account me = acc;
            if (nick.Length > 0)
            {
                me = m_state.JoinOrder.Find(o => o.Get("nick") == nick);
                if (me == null) return Error("SERVER_MSG_NOT_FOUND_ID", nick);
            }
            int index = ranked.FindIndex(p => p.Key == me);
            string mine = index >= 0 ? (index + 1) + ":" + ranked[index].Value : (ranked.Count + 1) + ":0";
            var rows = ranked.Skip(Math.Max(0, start)).Take(Math.Max(0, length)).ToList();
            var r = Ok("RANK_MY", mine, ranked.Count.ToString(), rows.Count.ToString());
            foreach (var p in rows)
            {
                r.Tokens.Add(p.Key.Get("nick"));
                r.Tokens.Add(p.Value.ToString(CultureInfo.InvariantCulture));
            }
            return r;
        }

        /// <summary>The tier count, type, threshold and rewards per tier, then the time the ranking
        /// starts again ("yyyy-MM-dd-HH", UTC; empty for a ranking that never does).</summary>
        Reply RankInfo(string rankType)
        {
            m_state.Tiers.TryGetValue(rankType, out var tiers);
            tiers = tiers ?? new List<RankTier>();
            var r = Ok("RANK_INFO", tiers.Count.ToString());
            foreach (var t in tiers)
            {
                r.Tokens.Add(t.Type);
                r.Tokens.Add(t.Threshold.ToString(CultureInfo.InvariantCulture));
                r.Tokens.Add(t.Rewards);
            }
            r.Tokens.Add(Array.IndexOf(State.WeeklyRanks, rankType) >= 0 ? m_state.WeekEnd.ToString("yyyy-MM-dd-HH", CultureInfo.InvariantCulture) : string.Empty);
            return r;
        }

        void CloseWeekLocked()
        {
            foreach (string rankType in State.WeeklyRanks)
            {
                m_state.Tiers.TryGetValue(rankType, out var tiers);
                var ranked = Ranked(rankType);
                for (int i = 0; i < ranked.Count; i++)
                {
                    var tier = tiers == null ? null : tiers.Find(t => t.Holds(i + 1, ranked.Count, ranked[i].Value));
                    int gem = tier == null ? 0 : tier.Reward("gem");
                    if (gem > 0) AddMail(ranked[i].Key, "admin", "rank", State.RankMailTitle, ranked[i].Key.Uid + ":" + gem + ",");
                }
                foreach (var acc in m_state.JoinOrder) acc.Values.Remove(rankType);
            }
            m_state.WeekEnd = State.NextWeekStart(Clock());
            Write("week closed; next end " + m_state.WeekEnd.ToString("yyyy-MM-dd-HH", CultureInfo.InvariantCulture));
        }

        //============================================================
        // Mails
        //============================================================
        void AddMail(Account acc, string from, string kind, string title, string content)
        {
            acc.Mails.Add(new Mail
            {
                Id = (m_state.NextMailId++).ToString(CultureInfo.InvariantCulture),
                From = from, Kind = kind, Sent = Clock(), Title = title, Content = content,
            });
        }

        static IEnumerable<Mail> Newest(Account acc)
        {
            for (int i = acc.Mails.Count - 1; i >= 0; i--) yield return acc.Mails[i];
        }

        //============================================================
        // Shop and inventory
        //============================================================
        /// <summary>The money a price is paid in and how much: the first price above 0.</summary>
        static bool Cost(int gem, int gold, int heart, out string money, out int amount)
        {
            money = gem > 0 ? "gem" : gold > 0 ? "gold" : heart > 0 ? "heart" : null;
            amount = gem > 0 ? gem : gold > 0 ? gold : heart;
            return money != null;
        }

        /// <summary>Takes the money and gives the items; the reply is "ok" and the inventory, or the
        /// reason the purchase failed ("not_for_sale", "not_enough_gem", ...).</summary>
        Reply Pay(Account acc, string type, string money, long amount, IEnumerable<KeyValuePair<int, int>> items)
        {
            int have = acc.GetInt(money);
            if (amount > have) return Ok(type, "not_enough_" + money);
            acc.Values[money] = (have - amount).ToString(CultureInfo.InvariantCulture);
            foreach (var it in items)
            {
                acc.Items.TryGetValue(it.Key, out int n);
                acc.Items[it.Key] = n + it.Value;
            }
            return Ok(type, "ok", InventoryJson(acc));
        }

        Reply InvenBuy(Account acc, string item)
        {
            string[] kv = item.Split(':');
            if (kv.Length != 2 || !int.TryParse(kv[0], out int uid) || !int.TryParse(kv[1], out int count) || count <= 0)
            {
                return Error("SERVER_MSG_REQ_INVALID_VAL", item);
            }
            var price = m_state.Prices.Find(p => p.Uid == uid);
            if (price == null || !price.IsBuy || !Cost(price.BuyGem, price.BuyGold, price.BuyHeart, out string money, out int amount))
            {
                return Ok("INVEN_BUY", "not_for_sale");
            }
            return Pay(acc, "INVEN_BUY", money, (long)amount * count, new[] { new KeyValuePair<int, int>(uid, count) });
        }

        Reply PakageBuy(Account acc, string pid)
        {
            var pak = m_state.Packages.Find(p => p.Pid == pid);
            if (pak == null || pak.Until <= Clock() || !Cost(pak.BuyGem, pak.BuyGold, pak.BuyHeart, out string money, out int amount))
            {
                return Ok("PAKAGE_BUY", "not_for_sale");
            }
            return Pay(acc, "PAKAGE_BUY", money, amount, pak.Items);
        }

        /// <summary>Draws from the gacha table of the type and gives the item: "ok", item id, count.</summary>
        Reply Gacha(Account acc, string gachaType)
        {
            if (!m_state.Gacha.TryGetValue(gachaType, out var table) || table.Count == 0) return Error("SERVER_MSG_REQ_INVALID_VAL", gachaType);
            int roll = m_random.Next(table.Sum(e => e.Weight));
            var pick = table[table.Count - 1];
            foreach (var e in table)
            {
                if (roll < e.Weight) { pick = e; break; }
                roll -= e.Weight;
            }
            acc.Items.TryGetValue(pick.ItemId, out int n);
            acc.Items[pick.ItemId] = n + pick.Count;
            return Ok("GACHA_USE", "ok", pick.ItemId.ToString(CultureInfo.InvariantCulture), pick.Count.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>[{uid, is_buy, buy_gem, buy_gold, buy_heart}]</summary>
        string PriceJson()
        {
            var list = JsonArray();
            foreach (var p in m_state.Prices)
            {
                var o = new JsonData();
                o["uid"] = p.Uid;
                o["is_buy"] = p.IsBuy;
                o["buy_gem"] = p.BuyGem;
                o["buy_gold"] = p.BuyGold;
                o["buy_heart"] = p.BuyHeart;
                list.Add(o);
            }
            return list.ToJson();
        }

        /// <summary>[{pid, name, buy_gem, buy_gold, buy_heart, cost_per, date_limite "yyyy-MM-dd[HH]",
        /// img_url, item_list [{id, count}]}] of the packages still on sale.</summary>
        string PackageJson()
        {
            var list = JsonArray();
            DateTime now = Clock();
            foreach (var p in m_state.Packages)
            {
                if (p.Until <= now) continue;
                var o = new JsonData();
                o["pid"] = p.Pid;
                o["name"] = p.Name;
                o["buy_gem"] = p.BuyGem;
                o["buy_gold"] = p.BuyGold;
                o["buy_heart"] = p.BuyHeart;
                o["cost_per"] = p.CostPer;
                o["date_limite"] = p.Until.ToString("yyyy-MM-dd[HH]", CultureInfo.InvariantCulture);
                o["img_url"] = p.ImgUrl;
                o["item_list"] = ItemList(p.Items);
                list.Add(o);
            }
            return list.ToJson();
        }

        /// <summary>{"item_list":[{id, count}]}</summary>
        static string InventoryJson(Account acc)
        {
            var o = new JsonData();
            o["item_list"] = ItemList(acc.Items);
            return o.ToJson();
        }

        static JsonData ItemList(IEnumerable<KeyValuePair<int, int>> items)
        {
            var list = JsonArray();
            foreach (var it in items)
            {
                var o = new JsonData();
                o["id"] = it.Key;
                o["count"] = it.Value;
                list.Add(o);
            }
            return list;
        }

        static JsonData JsonArray()
        {
            var list = new JsonData();
            list.SetJsonType(JsonType.Array);
            return list;
        }

        /// <summary>The store type, the count, then per entry: index, app id, title, image url, kind.</summary>
        Reply OfferWallList(string store)
        {
            var entries = m_state.OfferWall.Where(e => e.Store == store).ToList();
            var r = Ok("OFFERWALL_LIST", store, entries.Count.ToString());
            for (int i = 0; i < entries.Count; i++)
            {
                r.Tokens.AddRange(new[] { i.ToString(), entries[i].AppId, entries[i].Title, entries[i].ImageUrl, entries[i].Kind });
            }
            return r;
        }

        //============================================================
        // Helpers
        //============================================================
        Account FindSocial(string socialType, string socialId)
        {
            if (socialType.Length == 0 || socialId.Length == 0) return null;
            return m_state.JoinOrder.Find(o => o.SocialType == socialType && o.SocialId == socialId);
        }

        static Reply Ok(string type, params string[] tokens)
        {
            var r = new Reply { Type = type };
            r.Tokens.AddRange(tokens);
            return r;
        }

        static Reply Error(string code, params string[] tokens)
        {
            return Ok(code, tokens);
        }

        static string Arg(string[] a, int i)
        {
            return i < a.Length ? a[i] : string.Empty;
        }

        static int Int(string s, int fallback)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : fallback;
        }

        static string Line(int seq, string type, IEnumerable<string> tokens = null)
        {
            var all = new List<string> { seq.ToString(CultureInfo.InvariantCulture), type };
            if (tokens != null) all.AddRange(tokens);
            return Wire.Join(all);
        }

        void Write(string text)
        {
            var log = Log;
            if (log != null) lock (log) log.WriteLine("[server] " + text);
        }
    }
}
