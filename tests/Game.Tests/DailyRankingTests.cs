/*
 * Plays daily quests and the ranking game from the main menu against the in-process GameServer. A
 * daily card shows one of three modes: open with a level range, locked by total clears, or waiting
 * with a countdown to midnight. Cards pay hints by their class. The ranking screen lists weekly
 * and all-time boards and pays last week's rank reward; a ranking game is scored online, or banked
 * offline until the next online visit. Helpers at the bottom read a card's mode from its active
 * label, seed saved data, enter the ranking screen with a nickname and add server accounts through
 * Inspect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Daily quests and the ranking game, from the main menu as a player goes.</summary>
    public class DailyRankingTests : GameTest
    {
        // ---------------------------------------------------------------- daily quests

        [Fact]
        public void A_daily_quest_is_played_from_its_card_to_its_cooldown_and_kept()
        {
            Boot();
            Tap<SceneMain>(m => m.GotoDailyQuest());
            Assert.Equal(new[] { "Daily Basic", "Daily Difficult", "Daily Expert", "Daily Challenge" }, Labels("m_StageName"));
            // With no clears only the Basic card is open; the others need 30, 100 and 200 cleared
            // stages.
            Assert.Equal(new[] { "open 6~12", "lock Clear Stage : 0/30", "lock Clear Stage : 0/100", "lock Clear Stage : 0/200" }, Enumerable.Range(0, 4).Select(Card));

            // A locked card's tap stays on the Selection scene.
            TapCard(1);
            Assert.Equal(SceneController.SceneList.Selection, SceneController.GetInstance().CurrentScene);
            TapCard(0);
            WaitGame();
            Assert.Equal("Daily Quest", Label("m_MapNameObject"));
            Assert.Equal(ChapterClassType.Basic, GameInfo.CurrentBaseData.ParentChapter.ChapterClass);

            SolveStage();
            // The Basic card pays one hint, added to INVEN_HINT at once.
            Assert.Equal("Bonus  1 Hint!", Label("m_RewardItemText"));
            Assert.Equal(1, Net_ST.I.INVEN_HINT);
            Tap<GameClearPopup>(p => p.DailyRewardOkButtonClicked());
            StepUntil(() => SceneController.GetInstance().CurrentScene == SceneController.SceneList.Selection && !SceneController.IsLoading);
            // After the clear the card counts down to the next midnight.
            AssertWaitsUntilMidnight(Card(0));
            TapCard(0);
            Assert.Equal(SceneController.SceneList.Selection, SceneController.GetInstance().CurrentScene);

            // The cooldown, the hint and Key 1's ClearCount all survive the restart.
            Restart();
            Tap<SceneMain>(m => m.GotoDailyQuest());
            AssertWaitsUntilMidnight(Card(0));
            Assert.Equal(1, Net_ST.I.INVEN_HINT);
            Assert.Equal(1, DailyQuestInfoList.GetInfo(1).ClearCount);
        }

        [Fact]
        public void Daily_cards_lock_by_clear_count_before_any_cooldown_and_open_after_the_midnight_of_their_clear()
        {
            // today is this midnight and lastNight one second before it: quest 1, played at today,
            // waits, while quest 2, played last night, is open again.
            string today = DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss"), lastNight = DateTime.Today.AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss");
            // 30 clears in chapter 1 open the Difficult card, which needs exactly 30.
            Save("chapter_info", "{\"version\":\"1\",\"ChapterInfo\":[{\"Id\":\"1\",\"Count\":30}]}");
            // Quest 3 is dated today with no clears, yet its card shows lock: the clear-count lock
            // is checked before any cooldown, and 30 falls short of 100.
            Save("dailyQuest_info", "{\"QuestInfos\":[{\"Key\":1,\"ClearCount\":1,\"LastTime\":\"" + today + "\"},{\"Key\":2,\"ClearCount\":1,\"LastTime\":\"" + lastNight
                + "\"},{\"Key\":3,\"ClearCount\":0,\"LastTime\":\"" + today + "\"}]}");
            Boot();
            Tap<SceneMain>(m => m.GotoDailyQuest());
            Assert.StartsWith("wait ", Card(0));
            Assert.Equal(new[] { "open 10~18", "lock Clear Stage : 30/100", "lock Clear Stage : 30/200" }, Enumerable.Range(1, 3).Select(Card));

            // The second card plays its own class and rewards its slot.
            TapCard(1);
            WaitGame();
            Assert.Equal(ChapterClassType.Difficult, GameInfo.CurrentBaseData.ParentChapter.ChapterClass);
            SolveStage();
            // The Difficult card pays two hints.
            Assert.Equal("Bonus  2 Hint!", Label("m_RewardItemText"));
            Assert.Equal(2, Net_ST.I.INVEN_HINT);
        }

        // ---------------------------------------------------------------- ranking boards

        [Fact]
        public void Ranking_boards_show_the_weekly_rows_with_reward_tiers_and_the_best_scores_online()
        {
            Boot(online: true);
            AddPlayer("ann", "300", "900");
            AddPlayer("bob", "100", "50");
            EnterRanking("me");
            // Rows come from the server after some frames, so the test steps until both other
            // players are listed.
            StepUntil(() => Labels("Label_닉네임").Length == 2);
            Assert.Equal(new[] { "1", "2" }, Labels("Label_순위"));
            Assert.Equal(new[] { "ann", "bob" }, Labels("Label_닉네임"));
            Assert.Equal(new[] { "300", "100" }, Labels("Label_점수"));
            // Mine (third, unranked) first, then the rows: top 1, 2 and 3 earn 500, 400 and 300 stars.
            Assert.Equal(new[] { "300", "500", "400" }, Labels("Label_갯수"));
            Assert.Equal("3", Label("m_my_rank"));
            Assert.Equal("2", Label("m_info_full_user"));
            // Time left in the week, with the day and hour parts optional, e.g. "2d 5h 30m " or
            // "12m ".
            Assert.Matches(@"^(\d+d )?(\d+h )?\d+m $", Label("m_finishDayLabel"));

            // The tab whose m_Value is 1 switches to the all-time board, ordered by
            // ranking_sumScore, which shows no reward tiers and no week countdown.
            UnityEngine.Object.FindObjectsOfType<UIMessageEvent>().Single(e => e.GetComponent<ChapterTab>() != null && e.m_Value == 1).OnClickedCallback();
            StepUntil(() => Labels("Label_점수").SequenceEqual(new[] { "900", "50" }));
            Assert.Equal(new[] { "ann", "bob" }, Labels("Label_닉네임"));
            Assert.Empty(Labels("Label_갯수"));
            Assert.Equal("", Label("m_finishDayLabel"));
        }

        [Fact]
        public void Last_weeks_rank_reward_is_found_behind_other_mails_claimed_and_kept()
        {
            // Starting with 90 gems makes the reward's addition visible: 90 + 400 = 490.
            Net_ST.I.SAVETEXT("OFF_gem", "90");
            Boot(online: true);
            EnterRanking("me");
            AddPlayer("ann", "300");
            // A score of 50 against 300 makes the player second last week, worth 400 stars.
            GameServer.Inspect(s => s.JoinOrder.Find(a => a.Get("nick") == "me").Values["score_week"] = "50");
            GameServer.CloseWeek();
            GameServer.SendMail(Uid("me"), "admin", "Hello", "welcome");
            Back();
            WaitMainMenu();

            Tap<SceneMain>(m => m.Show_Ranking());
            StepUntil(() => Label("m_RankingRewardVal") == "400");
            Assert.EndsWith("Rank : No.2", Label("m_RankingRewardText"));
            // One mail remains on the server until the reward is claimed.
            Assert.Equal(1, GameServer.Inspect(s => s.Accounts[Uid("me")].Mails.Count));

            // A claim the server keeps refusing gives up and takes the loading cover away.
            GameServer.Maintenance("check");
            Tap<RankingManager>(r => r.GetRewardButtonClicked());
            // The loading cover hides once the client stops retrying.
            StepUntil(() => !The<RankingManager>().transform.Find("tempLoadingObj").gameObject.activeSelf);
            GameServer.Maintenance(null);

            Tap<RankingManager>(r => r.GetRewardButtonClicked());
            StepUntil(() => Label("m_my_nick") == "me");
            // The reward label is gone once the reward is claimed.
            Assert.Null(Label("m_RankingRewardVal"));
            Assert.Equal(490, Net_ST.I.INVEN_GEM);
            // Client and server agree on the new total.
            Assert.Equal(490, GameServer.Inspect(s => s.Accounts[Uid("me")].GetInt("gem")));
            Assert.Equal(0, GameServer.Inspect(s => s.Accounts[Uid("me")].Mails.Count));

            Restart(online: true);
            Assert.Equal(490, Net_ST.I.INVEN_GEM);
        }

        // ---------------------------------------------------------------- ranking game

        [Fact]
        public void A_ranking_game_online_adds_its_time_score_to_both_rankings_and_shows_the_rank_move()
        {
            Boot(online: true);
            AddPlayer("ann", "100");
            EnterRanking("me");
            Tap<RankingManager>(r => r.StartGameButtonClicked());
            WaitGame();
            Assert.Equal("Score - 0", Label("m_MapNameObject"));
            Assert.Equal(ChapterClassType.Basic, GameInfo.CurrentBaseData.ParentChapter.ChapterClass);

            // A fast clear earns the level's best reward and ranks the player: the arrow points up.
            SolveStage();
            // A clear this fast scores 30 on both the weekly and all-time keys, plus one play.
            Assert.Equal("Score : 30", Label("m_RankingScoreText"));
            Assert.Equal("My Rank : 2", Label("m_MyRankText"));
            // The player moves from unranked to second, below the other player's 100.
            Assert.Equal("arrow_up", Arrow().spriteName);
            Assert.Equal(new[] { "30", "30", "1" }, new[] { "score_week", "ranking_sumScore", "ranking_playCount" }.Select(k => GameServer.Inspect(s => s.Accounts[Uid("me")].Get(k))));

            // The next game keeps the second place: no arrow.
            Tap<GameClearPopup>(p => p.OnNextButton());
            // The next game's title carries the running weekly score.
            StepUntil(() => Label("m_MapNameObject") == "Score - 30");
            SolveStage();
            Assert.Equal("Score : 60", Label("m_RankingScoreText"));
            // 60 is still under 100, so the rank does not move and no arrow sprite is found.
            Assert.Null(Arrow());

            Tap<GameClearPopup>(p => p.OnGoToListButton());
            StepUntil(() => Label("m_my_point") == "60");
            // The list shows the other player first and the player's own row marked "my".
            Assert.Equal(new[] { "1", "my" }, Labels("Label_순위"));
        }

        [Fact]
        public void An_offline_ranking_game_picks_its_level_by_the_offline_score_and_banks_a_slow_clear_for_the_next_online_visit()
        {
            PlayerInfo.OfflineRankScore = 1000;
            Boot();
            EnterRanking(null);
            // Offline, the board shows the default nick, no rank, and the banked score with a
            // full-width plus.
            Assert.Equal(new[] { "My", "-", "＋1000" }, new[] { Label("m_my_nick"), Label("m_my_rank"), Label("m_my_point") });
            Tap<RankingManager>(r => r.StartGameButtonClicked());
            WaitGame();
            // 100 + 200 + 300 + 400 points pass four levels: the fifth gives 50, 100 or 150.
            Assert.Equal(4, GameInfo.RankMapIndex);
            Assert.Equal(new[] { "+50", "+100" }, Labels("m_Text"));

            // 125 seconds makes this a slow clear, which earns the lowest reward of 50.
            Run(125f);
            SolveStage();
            Assert.Equal("Offline Score : 1050", Label("m_RankingScoreText"));
            Assert.Equal("My Rank : -", Label("m_MyRankText"));

            // Entering the ranking screen online uploads the banked 1050 as the weekly score and
            // zeroes the offline one.
            Restart(online: true);
            EnterRanking("me");
            Assert.Equal("1050", GameServer.Inspect(s => s.Accounts[Uid("me")].Get("score_week")));
            Assert.Equal(0, PlayerInfo.OfflineRankScore);
        }

        [Fact]
        public void A_network_error_during_the_ranking_clear_shows_its_popup_and_returns_to_the_main_menu()
        {
            Boot(online: true);
            EnterRanking("me");
            Tap<RankingManager>(r => r.StartGameButtonClicked());
            WaitGame();
            // The server refuses from here on, so the clear's score upload fails.
            GameServer.Maintenance("check");
            SolveStage();
            StepUntil(() => Label("m_titleLabel") == "Could not reach the server");
            Assert.Null(Label("m_RankingScoreText"));
            Tap<ScriptPopupOk>(p => p.Button_OK());
            StepUntil(() => SceneController.GetInstance().CurrentScene == SceneController.SceneList.MainMenu && !SceneController.IsLoading);
            GameServer.Maintenance(null);
            // The unsent 30 is banked offline, and the server's weekly score stays empty.
            Assert.Equal(30, PlayerInfo.OfflineRankScore);
            Assert.Equal("", GameServer.Inspect(s => s.Accounts[Uid("me")].Get("score_week")));
        }

        // ---------------------------------------------------------------- helpers

        /// <summary>A daily card's mode and the text it shows in it.</summary>
        static string Card(int slot)
        {
            // The slot follows FindObjectsOfType order, which the tests take as card order.
            Transform card = UnityEngine.Object.FindObjectsOfType<DailyQuestItem>()[slot].transform;
            // Modes are tried in order; the first whose label is active in the hierarchy wins, and
            // null means none is active.
            foreach (var mode in new[] { new[] { "open", "m_NormalObj/m_Explain" }, new[] { "lock", "m_LockObj/m_UnlockText" }, new[] { "wait", "m_WaitObj/m_Counter" } })
            {
                Transform label = card.Find(mode[1]);
                if (label.gameObject.activeInHierarchy) return mode[0] + " " + label.GetComponent<UILabel>().text;
            }
            return null;
        }

        /// <summary>A tap on a daily card's button, as the host's tap calls its OnClick.</summary>
        static void TapCard(int slot)
        {
            // SendMessage reaches OnClick the way a tap would, and a second of play lets any scene
            // change start.
            UnityEngine.Object.FindObjectsOfType<DailyQuestItem>()[slot].transform.Find("m_ButtonObj").SendMessage("OnClick");
            Run(1f);
        }

        static void AssertWaitsUntilMidnight(string card)
        {
            // The text after "wait " is hours : minutes : seconds. For example, "05 : 30 : 00" is
            // 19800 s, which must be within 10 s of the time left until tomorrow's midnight.
            int[] hms = card.Substring(5).Split(new[] { " : " }, StringSplitOptions.None).Select(int.Parse).ToArray();
            Assert.InRange(hms[0] * 3600 + hms[1] * 60 + hms[2] - (DateTime.Today.AddDays(1) - DateTime.Now).TotalSeconds, -10, 10);
        }

        /// <summary>Stores a value of the player's saved data, as an earlier run of the game would have.</summary>
        static void Save(string key, string value)
        {
            // OFF_Save is an enumerator; draining it with MoveNext runs the save to its end
            // without a coroutine host.
            var save = Net_ST.I.OFF_Save(new Dictionary<string, string> { { key, value } });
            while (save.MoveNext()) { }
        }

        /// <summary>From the main menu to the ranking screen, giving the nickname when asked.</summary>
        static void EnterRanking(string nick)
        {
            Tap<SceneMain>(m => m.Show_Ranking());
            // A null nick is the offline path: no name prompt appears, and the screen shows "My".
            if (nick != null)
            {
                The<UIInput>().value = nick;
                Tap<ScriptPopupText>(p => p.Button_OK());
            }
            StepUntil(() => Label("m_my_nick") == (nick ?? "My"));
        }

        static void WaitGame()
        {
            // A game is ready when GameManager exists, no scene is loading and the eye-catch popup
            // is gone; the half second lets the stage settle.
            StepUntil(() => GameManager.GetInstance != null && !SceneController.IsLoading && The<ScriptPopupEyeCatch>() == null);
            Run(0.5f);
        }

        static UISprite Arrow()
        {
            // Null when no sprite of that name is found, which the tests read as no rank arrow.
            return UnityEngine.Object.FindObjectsOfType<UISprite>().LastOrDefault(s => s.name == "m_ArrowObj");
        }

        /// <summary>Another player of the server with this week's (and the all-time) score.</summary>
        void AddPlayer(string nick, string week, string sum = null)
        {
            GameServer.Inspect(s =>
            {
                // The Uid is "p" plus the nick; the all-time score is set only when it is given.
                var player = new Account { Uid = "p" + nick };
                player.Values["nick"] = nick;
                player.Values["score_week"] = week;
                if (sum != null) player.Values["ranking_sumScore"] = sum;
                s.Accounts[player.Uid] = player;
                // JoinOrder must hold the account too, since Uid searches it by nick.
                s.JoinOrder.Add(player);
                return player;
            });
        }

        string Uid(string nick)
        {
            // Find returns null for an unknown nick, and reading Uid then throws.
            return GameServer.Inspect(s => s.JoinOrder.Find(a => a.Get("nick") == nick).Uid);
        }
    }
}
