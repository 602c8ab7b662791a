/*
 * Drives the main menu end to end through the GameTest helpers. Each test boots or restarts the
 * game, taps popup and scene methods, and then asserts on labels, saved text values and the
 * server's account state read through Inspect. Three private helpers are shared: Popups lists open
 * cloned panels, Account reads one field of the most recently joined account, and Arrive lets real
 * time pass while frames step. Several checks depend on state surviving a Restart, so the order of
 * Boot, the actions and Restart inside a test matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MainMenuTests : GameTest
    {
        /// <summary>
        /// Treats every UIPanel whose name ends in "(Clone)" as an open popup, since Unity gives
        /// instantiated objects that suffix and panels placed in the scene lack it. A panel named
        /// "PopupOk(Clone)" comes back as "PopupOk". The order follows FindObjectsOfType, so
        /// callers compare the result only with Empty, Single or a one-element array.
        /// </summary>
        static string[] Popups()
        {
            return UnityEngine.Object.FindObjectsOfType<UIPanel>().Select(p => p.name).Where(n => n.EndsWith("(Clone)")).Select(n => n.Replace("(Clone)", "")).ToArray();
        }

        /// <summary>
        /// Reads a value from the last entry of JoinOrder inside server.Inspect. LINQ's Last throws
        /// on an empty sequence, so this is meaningful only after an online Boot has joined an
        /// account.
        /// </summary>
        static string Account(GameServer.Server server, Func<GameServer.Account, string> read)
        {
            return server.Inspect(s => read(s.JoinOrder.Last()));
        }

        /// <summary>Lets what the server pushed arrive: frames pass while real time does.</summary>
        static void Arrive()
        {
            // Twenty 10 ms sleeps, each followed by one Engine.Step, give about 200 ms of
            // wall-clock time. Stepping frames alone would not wait for messages the server sends
            // on its own schedule.
            for (int i = 0; i < 20; i++)
            {
                System.Threading.Thread.Sleep(10);
                Engine.Step();
            }
        }

        [Fact]
        public void A_first_start_joins_and_a_second_logs_in_with_the_same_account_or_plays_offline()
        {
            // An online first start must store a non-empty LOGIN_UID and end up connected.
            var main = Boot(online: true);
            string uid = Net_ST.I.LOADTEXT("LOGIN_UID", "");
            Assert.NotEqual("", uid);
            Assert.True(Net_ST.I.IsConnect());

            // A second online start keeps the saved uid, and the server still holds one account,
            // so the restart logs in instead of joining again.
            Restart(online: true);
            Assert.Equal(uid, Net_ST.I.LOADTEXT("LOGIN_UID", ""));
            Assert.Equal(1, GameServer.Inspect(s => s.Accounts.Count));

            // With the server stopped, the start must fall back to offline play and still reach
            // READY_TOUCH.
            GameServer.Stop();
            main = Restart();
            Assert.False(Net_ST.I.IsConnect());
            Assert.Equal(SceneMain.UI_STATE.READY_TOUCH, main.m_UI_SATATE);
        }

        [Fact]
        public void Terms_are_asked_once_in_korean_and_refusing_them_goes_back_to_the_first_scene()
        {
            // The terms popup is expected under the Korean system language. The finally block
            // resets the language so later tests run in English.
            Application.systemLanguage = SystemLanguage.Korean;
            try
            {
                GameStart.Load("CiScene");
                // Two seconds of frames let CiScene advance until the policy popup is up.
                Run(2f);
                Tap<ScriptPopupPolicy>(p => p.Button_CANCEL());
                Assert.Equal("약관 동의가 필요합니다.\r\n게임을 종료합니다.", Label("m_textLabel"));
                // The SceneMain reference is taken before OK. Unity's overloaded == reports a
                // destroyed object as null, so first == null shows that the scene was unloaded and
                // loaded again.
                var first = The<SceneMain>();
                Tap<ScriptPopupOk>(p => p.Button_OK());
                Assert.True(first == null, "the first scene was loaded again");

                // The reloaded scene asks again, and accepting lets the menu reach READY_TOUCH.
                // After a restart the popup must not come back.
                Tap<ScriptPopupPolicy>(p => p.Button_OK());
                StepUntil(() => The<SceneMain>().m_UI_SATATE == SceneMain.UI_STATE.READY_TOUCH);
                Restart();
                Assert.Null(The<ScriptPopupPolicy>());
            }
            finally
            {
                Application.systemLanguage = SystemLanguage.English;
            }
        }

        [Fact]
        public void The_next_start_shows_the_saved_clears_and_badges()
        {
            // One offline stage clear and one collected time-gacha reward come before the final
            // restart. Afterwards the menu must read 1 of 8000 stages, one on each of the
            // daily-quest and achievement counters, and "-" for rank because nothing was ranked
            // online.
            Boot();
            StartStage(0, 0);
            SolveStage();
            Restart();
            Tap<SceneMain>(m => m.Show_Gacha_Time());
            Tap<ScriptPopupReward>(p => p.Close());

            Restart();
            Assert.Equal("1/8000", Label("m_stage_now"));
            Assert.Equal("1", The<SceneMain>().transform.Find("m_dailyQuestCounter/Label").GetComponent<UILabel>().text);
            Assert.Equal("1", The<SceneMain>().transform.Find("m_achiCounter/Label").GetComponent<UILabel>().text);
            Assert.Equal("-", Label("m_rank_now"));
        }

        [Fact]
        public void Online_the_rank_label_shows_the_server_rank()
        {
            Boot(online: true);
            Tap<SceneMain>(m => m.Show_Ranking());
            // Submitting a nickname in the text popup enters the ranking. The online restart then
            // shows the server's rank, expected as "1st" for the only ranked account.
            The<UIInput>().value = "하늘별";
            Tap<ScriptPopupText>(p => p.Button_OK());
            Restart(online: true);
            Assert.Equal("1st", Label("m_rank_now"));
        }

        [Fact]
        public void The_rate_prompt_comes_once_after_ten_clears()
        {
            // Ten saved clears before boot bring up the rate prompt. OK must open the store URL
            // from the build settings, and a restart must show no popup at all.
            Net_ST.I.SAVETEXT("Player_AllClearCount", "10");
            Boot();
            Tap<ScriptPopupOk>(p => p.Button_OK());
            Assert.Equal(G.BuildSettings.PatchUrl_GOOGLE, Application.openedURL);
            Restart();
            Assert.Empty(Popups());
        }

        [Fact]
        public void The_weekly_gift_is_booked_on_a_first_start_and_paid_on_a_start_after_it()
        {
            Boot();
            // OFF_Load is given last_week = 0 and must write back a tick count later than now,
            // booking the next gift without a popup on this start.
            var booked = new Dictionary<string, string> { { "last_week", "0" } };
            The<SceneMain>().StartCoroutine(Net_ST.I.OFF_Load(booked));
            Assert.True(new DateTime(long.Parse(booked["last_week"])) > DateTime.Now);
            Assert.Empty(Popups());

            // A last_week one day in the past plus 5 saved gems makes the next start pay the gift:
            // 5 + 100 = 105 gems, with the popup text "100 Stars".
            The<SceneMain>().StartCoroutine(Net_ST.I.OFF_Save(new Dictionary<string, string> { { "last_week", DateTime.Now.AddDays(-1).Ticks.ToString() }, { "gem", "5" } }));
            Restart();
            Assert.Equal(105, Net_ST.I.INVEN_GEM);
            Assert.Equal("100 Stars", Label("m_textLabel"));
        }

        [Fact]
        public void Play_daily_quests_and_ranking_open_their_screens()
        {
            // Each menu button must switch scenes through SceneController. GotoMainPage followed
            // by WaitMainMenu returns to the menu between the checks.
            Boot();
            Tap<SceneMain>(m => m.Show_Tutorial());
            Assert.Equal(SceneController.SceneList.Selection, SceneController.GetInstance().CurrentScene);
            Assert.NotNull(The<SelectSceneManager>());
            Tap<MainSceneManager>(m => m.GotoMainPage());
            WaitMainMenu();

            Tap<SceneMain>(m => m.GotoDailyQuest());
            Assert.NotNull(The<DailyQuestManager>());
            // The selection manager from the first visit must be gone, so scenes replace one
            // another instead of stacking.
            Assert.Null(The<SelectSceneManager>());
            Tap<MainSceneManager>(m => m.GotoMainPage());
            WaitMainMenu();

            Tap<SceneMain>(m => m.Show_Ranking());
            Assert.NotNull(The<RankingManager>());
            // Offline, the ranking screen has no rank and shows "-".
            Assert.Equal("-", Label("m_my_rank"));
        }

        [Fact]
        public void A_nickname_too_short_banned_or_taken_is_refused_and_a_good_one_opens_the_ranking()
        {
            Boot(online: true);
            Tap<SceneMain>(m => m.Show_Ranking());
            // The first device registers "taken". Pointing UNITY_PERSISTENT_DATA_PATH at a second
            // directory makes the restart act as a new device with its own account.
            The<UIInput>().value = "taken";
            Tap<ScriptPopupText>(p => p.Button_OK());
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", PersistentPath + "-second-device");
            Restart(online: true);
            // Each refused nickname shows its message in an OK popup: "a" is too short, "myadmin"
            // holds a banned word, and "taken" belongs to the first device's account.
            foreach (var nick in new Dictionary<string, string> { { "a", "Invalid nickname. (2-8 letters)" }, { "myadmin", "The nickname holds a banned word." }, { "taken", "That nickname is taken." } })
            {
                // The text popup is reopened from the menu only when dismissing the error closed
                // it.
                if (The<ScriptPopupText>() == null) Tap<SceneMain>(m => m.Show_Ranking());
                The<UIInput>().value = nick.Key;
                Tap<ScriptPopupText>(p => p.Button_OK());
                Assert.Equal(nick.Value, Label("m_textLabel"));
                Tap<ScriptPopupOk>(p => p.Button_OK());
            }

            // An accepted nickname is stored locally, opens the ranking screen and is saved on the
            // newest server account, which is the second device's.
            The<UIInput>().value = "별빛";
            Tap<ScriptPopupText>(p => p.Button_OK());
            Assert.Equal("별빛", STD.I.m_myNick);
            Assert.NotNull(The<RankingManager>());
            Assert.Equal("별빛", Account(GameServer, a => a.Get("nick")));
        }

        [Fact]
        public void Options_and_the_popups_without_scripts_close_and_the_menu_opens_the_next()
        {
            Boot();
            // While each of these four popups is open it must be the only cloned panel, and the
            // back key must close it.
            foreach (var open in new Action<SceneMain>[] { m => m.Show_Option(), m => m.Show_Mail(), m => m.Show_Inven(), m => m.Show_Coupon() })
            {
                Tap(open);
                Assert.Single(Popups());
                Back();
                Assert.Empty(Popups());
            }
            // Leaving the account asks for confirmation first. Its OK must leave exactly
            // PopupLeaveAccount open, and that popup's own OK closes everything.
            Tap<SceneMain>(m => m.Show_LeaveAccount());
            Tap<ScriptPopupOk>(p => p.Button_OK());
            Assert.Equal(new[] { "PopupLeaveAccount" }, Popups());
            Tap<ScriptPopupOk>(p => p.Button_OK());
            Assert.Empty(Popups());
        }

        [Fact]
        public void The_notifications_toggle_cancels_the_weekly_reminders_and_schedules_them_again()
        {
            Boot();
            Tap<SceneMain>(m => m.Show_Option());
            // Turning notifications off clears every scheduled reminder and saves OPTION_NOTI as
            // "false". The default "true" passed to LOADTEXT makes a missing key fail the check.
            Tap<ScriptPopupOption>(p => p.Toggle_NOTI());
            Assert.Empty(NotificationManager.Scheduled);
            Assert.Equal("false", Net_ST.I.LOADTEXT("OPTION_NOTI", "true"));
            Tap<ScriptPopupOption>(p => p.Toggle_NOTI());
            // Turning them on again schedules eight reminders, each due within 28 days, which is 0
            // to 2,419,200 seconds.
            Assert.Equal(8, NotificationManager.Scheduled.Count);
            Assert.All(NotificationManager.Scheduled, n => Assert.InRange(n.Seconds, 0, 28 * 24 * 3600));
        }

        [Fact]
        public void A_suggestion_reaches_the_server_and_a_refused_sign_in_shows_its_failure()
        {
            Boot(online: true);
            // The suggestion text must arrive as the server's single admin mail, and the success
            // title must show.
            Tap<SceneMain>(m => m.Show_SandMail());
            The<UIInput>().value = "힌트 버튼이 작아요";
            Tap<ScriptPopupText>(p => p.Button_OK());
            Assert.Equal("문의메일 발송성공", Label("m_titleLabel"));
            Assert.Equal("힌트 버튼이 작아요", GameServer.Inspect(s => s.AdminMails.Single().Content));
            Tap<ScriptPopupOk>(p => p.Button_OK());

            // The social sign-in is expected to be refused here and to show its failure text.
            Tap<SceneMain>(m => m.Show_Social());
            Assert.Equal("소셜 연동에 실패했습니다.", Label("m_textLabel"));
        }

        [Fact]
        public void Reward_boxes_and_the_gacha_go_through_the_rewarded_ad_and_the_menu_answers_after()
        {
            Boot(online: true);
            // The time gacha grants 30 stars. The popup label, the server account and the local
            // gem count must all agree.
            Tap<SceneMain>(m => m.Show_Gacha_Time());
            Assert.Equal("30", Label("m_rewardStarText"));
            Assert.Equal("30", Account(GameServer, a => a.Get("gem")));
            Assert.Equal(30, Net_ST.I.INVEN_GEM);
            Tap<ScriptPopupReward>(p => p.Close());

            // The percentage popup comes first, then the gacha itself. After one second of frames
            // the newest account must hold 2 to 6 items in total, with heart2 at 3.
            Tap<SceneMain>(m => m.Show_Gacha_Per());
            Tap<ScriptPopupGacha>(p => p.Button_OK());
            Tap<SceneMain>(m => m.Show_Gacha());
            Run(1f);
            Assert.InRange(GameServer.Inspect(s => s.JoinOrder.Last().Items.Values.Sum()), 2, 6);
            Assert.Equal("3", Account(GameServer, a => a.Get("heart2")));

            // The menu must still respond afterwards: opening options gives exactly one popup.
            Tap<SceneMain>(m => m.Show_Option());
            Assert.Single(Popups());
        }

        [Fact]
        public void The_banner_starts_and_the_back_key_asks_to_quit()
        {
            var logs = new List<string>();
            // Log text is collected from before Boot, so messages written during boot are caught
            // as well.
            Application.logMessageReceived += (text, trace, type) => logs.Add(text);
            Boot();
            Assert.Contains("BannerAd started", logs);

            // The back key opens the exit popup. Cancel must not request a quit, and OK must.
            Back();
            Tap<ScriptPopupExit>(p => p.Button_CANCEL());
            Assert.False(Application.quitRequested);
            Back();
            Tap<ScriptPopupExit>(p => p.Button_OK());
            Assert.True(Application.quitRequested);
            // The flag is reset so the quit request does not carry into later tests.
            Application.quitRequested = false;
        }

        [Fact]
        public void A_pushed_alert_slides_in_and_server_codes_show_their_popups()
        {
            Boot(online: true);
            // Alert sends text from the server, and Arrive gives the client real time to receive
            // it before the top message label is read.
            GameServer.Alert("점검 예정");
            Arrive();
            Assert.Equal("점검 예정", The<SceneMain>().m_top_message.transform.Find("Label").GetComponent<UILabel>().text);

            // A server-busy code must show its own message in an OK popup.
            GameServer.Push("SERVER_MSG_SERVER_BUSY");
            Arrive();
            Assert.Equal("서버 혼잡, 20초 뒤에 재시도 바람", Label("m_textLabel"));
            Tap<ScriptPopupOk>(p => p.Button_OK());

            GameServer.Push("SERVER_MSG_DUPLICATE_LOGIN");
            Arrive();
            // As in the terms test, a destroyed SceneMain compares equal to null, showing that a
            // duplicate login reloads the first scene.
            var first = The<SceneMain>();
            Tap<ScriptPopupOk>(p => p.Button_OK());
            Assert.True(first == null, "the first scene was loaded again");
        }

        [Fact]
        public void The_server_paces_the_ads()
        {
            Boot(online: true);
            // The public value "2:45" must come out as ad round 2 and 45 seconds on the next
            // online start.
            GameServer.SetPublic("banner_time", "2:45");
            Restart(online: true);
            Assert.Equal(2, GlobalDefine.Public_Ad_Round);
            Assert.Equal(45, GlobalDefine.Public_Ad_Second);
        }
    }
}
