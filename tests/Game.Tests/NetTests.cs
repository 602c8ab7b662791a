using System;
using System.Collections;
using System.Collections.Generic;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The game's Net_ST against the server stand-in, started on a free loopback port.</summary>
    public class NetTests : Harness
    {
        sealed class Runner : MonoBehaviour { }

        /// <summary>A form that keeps every message its Event hears.</summary>
        sealed class Form : MonoBehaviour_Event
        {
            public readonly List<KeyValuePair<MSG_TYPE, string>> Heard = new List<KeyValuePair<MSG_TYPE, string>>();

            public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
            {
                Heard.Add(new KeyValuePair<MSG_TYPE, string>(_msg_type, _msg.NextToken()));
            }
        }

        readonly Server m_server = new Server(1);
        readonly Runner m_runner;

        public NetTests()
        {
            m_server.Start(0);
            Environment.SetEnvironmentVariable("GAME_SERVER_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", m_server.Port.ToString());
            m_runner = new GameObject("Runner").AddComponent<Runner>();
            Net_ST.I.Connect(false, null);
        }

        public override void Dispose()
        {
            Net_ST.I.Exit();
            m_server.Stop();
            Environment.SetEnvironmentVariable("GAME_SERVER_HOST", null);
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", null);
            base.Dispose();
        }

        /// <summary>Runs a coroutine on the runner, stepping frames until it ends.</summary>
        void Run(IEnumerator routine)
        {
            bool done = false;
            m_runner.StartCoroutine(Then(routine, () => done = true));
            StepUntil(() => done, 10f);
        }

        static IEnumerator Then(IEnumerator routine, Action end)
        {
            yield return routine;
            end();
        }

        /// <summary>Makes one call with a new sender and waits for its reply, as the game does.</summary>
        Net_ST.QueueObj Call(Action<MonoBehaviour_Event> call, MSG_TYPE type = MSG_TYPE.NONE)
        {
            var sender = new ScriptNet();
            var result = new Net_ST.QueueObj();
            call(sender);
            Run(Net_ST.I.Receive_Coroutine(sender, result, type));
            return result;
        }

        /// <summary>A new account for this device, logged in; its id.</summary>
        string JoinAndLogin(string nick = null)
        {
            Net_Result joined = null, logged = null;
            Run(Net_ST.I.QUICK_JOIN(r => joined = r));
            Run(Net_ST.I.QUICK_LOGIN(r => logged = r));
            Assert.True(joined.IsSuccess);
            Assert.True(logged.IsSuccess);
            if (nick != null)
            {
                Assert.Equal(Net_ST.ERROR_TYPE.NONE, Call(s => Net_ST.I.Call_PrivateValSet(s, "nick", nick)).IsError);
            }
            return Net_ST.I.LOADTEXT("LOGIN_UID", string.Empty);
        }

        /// <summary>Logs out and forgets this device's account, as the game does before another login.</summary>
        void LeaveAccount()
        {
            Assert.Equal("ok", Call(s => Net_ST.I.Call_Logout(s)).m_msg_receive.NextToken());
            Net_ST.I.ACCOUNT_Init();
        }

        [Fact]
        public void QuickJoinThenLoginKeepsTheAccountAndTheLogin()
        {
            Net_Result joined = null, logged = null;
            Run(Net_ST.I.QUICK_JOIN(r => joined = r));
            string uid = Net_ST.I.LOADTEXT("LOGIN_UID", string.Empty);
            Run(Net_ST.I.QUICK_LOGIN(r => logged = r));

            Assert.True(joined.IsSuccess);
            Assert.True(m_server.Inspect(s => s.Accounts.ContainsKey(uid)));
            Assert.True(logged.IsSuccess);
            Assert.StartsWith("LOGIN\t" + uid, Net_ST.I.m_Q_LoginMsg);
        }

        [Fact]
        public void ANicknameTakenIsRefusedToTheSecondAccount()
        {
            JoinAndLogin("Hexa");
            LeaveAccount();
            JoinAndLogin();

            var second = Call(s => Net_ST.I.Call_PrivateValSet(s, "nick", "Hexa"));

            Assert.Equal(Net_ST.ERROR_TYPE.SERVER, second.IsError);
            Assert.Equal(MSG_TYPE.SERVER_MSG_ALREADY_USE_VAL, second.m_netType);
        }

        [Fact]
        public void PrivateValuesAreSetAddedAndReadBack()
        {
            JoinAndLogin();
            var sender = new ScriptNet();
            var result = new Net_ST.QueueObj();
            Net_ST.I.Call_PrivateValSet(sender, "cs_msg", "a_S : 5\tline\n2");
            Net_ST.I.Call_PrivateValAdd(sender, "score_week", 5);
            Net_ST.I.Call_PrivateValAdd(sender, "score_week", 7);
            Net_ST.I.Call_PrivateValGet(sender, "score_week");
            Run(Net_ST.I.Receive_Coroutine(sender, result, MSG_TYPE.VALUE_GET));

            Assert.Equal(Net_ST.ERROR_TYPE.NONE, result.IsError);
            Assert.Equal("12", result.m_msg_receive.NextToken());
            Assert.Equal("a_S : 5\tline\n2", Call(s => Net_ST.I.Call_PrivateValGet(s, "cs_msg")).m_msg_receive.NextToken());
        }

        [Fact]
        public void RankMyRanksTwoAccountsByScore()
        {
            JoinAndLogin("Alpha");
            Call(s => Net_ST.I.Call_PrivateValAdd(s, "score_week", 30));
            LeaveAccount();
            JoinAndLogin("Beta");
            Call(s => Net_ST.I.Call_PrivateValAdd(s, "score_week", 50));

            var form = new Form();
            var result = new Net_ST.QueueObj();
            Net_ST.I.Call_RankMy(form, "score_week", 0, 10);
            Run(Net_ST.I.Receive_Coroutine(form, result, MSG_TYPE.RANK_MY));

            var msg = result.m_msg_receive;
            Assert.Equal(new[] { "1:50", "2", "2", "Beta", "50", "Alpha", "30" },
                new[] { msg.NextToken(), msg.NextToken(), msg.NextToken(), msg.NextToken(), msg.NextToken(), msg.NextToken(), msg.NextToken() });
            Assert.Equal(new KeyValuePair<MSG_TYPE, string>(MSG_TYPE.RANK_MY, "1:50"), Assert.Single(form.Heard));
        }

        [Fact]
        public void AMailIsListedReadAndDeleted()
        {
            string uid = JoinAndLogin();
            Assert.True(m_server.SendMail(uid, "admin", "Hello", "Welcome back"));

            var list = Call(s => Net_ST.I.Call_MailList(s, 0, 1), MSG_TYPE.MAIL_LIST).m_msg_receive;
            Assert.Equal("1", list.NextToken());
            string id = list.NextToken();
            list.Skip(4);
            Assert.Equal("Hello", list.NextToken());
            Assert.Equal("Welcome back", list.NextToken());

            Assert.Equal(Net_ST.ERROR_TYPE.NONE, Call(s => Net_ST.I.Call_MailGet(s, id)).IsError);
            Assert.Equal("ok", Call(s => Net_ST.I.Call_MailDel(s, id)).m_msg_receive.NextToken());
            Assert.Equal("0", Call(s => Net_ST.I.Call_MailList(s, 0, 1)).m_msg_receive.NextToken());
        }

        [Fact]
        public void TheShopListsPricesAndSellsForServerStars()
        {
            JoinAndLogin();
            Call(s => Net_ST.I.Call_PrivateValAdd(s, "gem", 60));

            Assert.Equal("ok", Call(s => Net_ST.I.Call_InvenDB(s)).m_msg_receive.NextToken());
            Assert.True((bool)Net_ST.I.DIC_JSON_PRICE_DB[101]["is_buy"]);
            Assert.Equal(50, (int)Net_ST.I.DIC_JSON_PRICE_DB[101]["buy_gem"]);
            Assert.Equal("ok", Call(s => Net_ST.I.Call_InvenBuy(s, "101:1")).m_msg_receive.NextToken());
            Assert.Equal("not_enough_gem", Call(s => Net_ST.I.Call_InvenBuy(s, "101:1")).m_msg_receive.NextToken());
            Assert.Equal(101, (int)Net_ST.I.JSON_INVEN_NOW["item_list"][0]["id"]);
            Assert.Equal(1, (int)Net_ST.I.JSON_INVEN_NOW["item_list"][0]["count"]);
        }

        [Fact]
        public void APushedAlertReachesTheAlertForm()
        {
            var form = new Form();
            Net_ST.I.Regist_AlertForm(form);
            m_server.Alert("Maintenance at 10:00");
            Call(s => Net_ST.I.Call_PublicValue(s, "banner_time"));

            Assert.Contains(new KeyValuePair<MSG_TYPE, string>(MSG_TYPE.SERVER_ALERT, "Maintenance at 10:00"), form.Heard);
        }

        [Fact]
        public void WithTheServerStoppedACallEndsAtOnceWithAnError()
        {
            Net_ST.I.Exit();
            m_server.Stop();
            Net_ST.I.Connect(false, null);

            var sender = new ScriptNet();
            var result = new Net_ST.QueueObj();
            Net_ST.I.Call_PrivateValGet(sender, "gem");

            Assert.False(Net_ST.I.Receive_Coroutine(sender, result).MoveNext());
            Assert.False(Net_ST.I.IsConnect());
            Assert.Equal(Net_ST.ERROR_TYPE.OFFLINE, result.IsError);
            Assert.Equal("VALUE_GET\tgem", result.m_msg_sand);
        }
    }
}
