/*
 * Plays stages through StageTest to check what a clear pays and records. That includes stars from
 * the time left, bonus stars only for improvement, and a clear counted once. It also covers the
 * final stage's chapter reward and platform achievement, interstitials paced by the server's
 * banner_time, the roulette spin, and a map-loading exception that ends in a quit. Each test seeds
 * progress with Saved, boots offline or online, and reads results from labels, Net_ST and the
 * server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class GameClearTests : StageTest
    {
        [Fact]
        public void Stars_follow_the_time_left_better_ones_pay_once_a_clear_counts_once_and_a_timeout_leaves_one_star()
        {
            Boot();
            StartStage(0, 0);
            var gauge = Object.FindObjectsOfType<UISprite>().Single(s => s.name == "m_GaugeObj");
            // The time gauge starts near full width and shrinks with the time left, to about 150
            // after 29 s.
            Assert.InRange(gauge.width, 240, 246);
            Run(29f);
            Assert.InRange(gauge.width, 145, 155);
            SolveAndWait();
            // Solved after 29 s, the first clear earns 2 stars and pays all 2 as bonus.
            Assert.Equal(2, Stars());
            Assert.Equal(2, StageInfo.GetStarCount(1, 1));
            Assert.Equal("2", Label("m_BonusStarCountText"));
            Assert.Equal("1 / 100", Label("m_StageCount"));
            Assert.Equal(1, PlayerInfo.AllClearCount);

            Tap<GameClearPopup>(p => p.OnRetryButton());
            SolveAndWait();
            Assert.Equal(3, Stars());
            // A faster retry reaches 3 stars but pays only the 1 star above the stored 2, and the
            // clear is not counted again.
            Assert.Equal("1", Label("m_BonusStarCountText"));
            Assert.Equal("1 / 100", Label("m_StageCount"));
            Assert.Equal(1, PlayerInfo.AllClearCount);
            // Saved gems and the roulette value both add up to 2 + 1 = 3.
            Assert.Equal("3", Net_ST.I.LOADTEXT("OFF_gem", ""));
            Assert.Equal("3", Net_ST.I.LOADTEXT("OFF_roulette_value", ""));
            Assert.Equal("3 / 30", Label("m_RouletteGaugeText"));
            Assert.False(PlayerPrefs.HasKey("LastAdShowTime"));

            Tap<GameClearPopup>(p => p.OnRetryButton());
            Run(61f);
            Assert.True(GameManager.NowTime <= 0f);
            // With the time run out, the gauge stays at its smallest width of 55 and the clear
            // earns 1 star.
            Assert.Equal(55, gauge.width);
            SolveAndWait();
            Assert.Equal(1, Stars());
            Assert.Equal("0", Label("m_BonusStarCountText"));
            Assert.Equal(3, StageInfo.GetStarCount(1, 1));
            Assert.Equal(1, PlayerInfo.AllClearCount);
        }

        [Fact]
        public void The_final_stage_pays_the_chapter_reward_once_and_records_the_platform_achievement()
        {
            // 99 cleared stages make stage index 99 the chapter's last.
            Saved(99);
            Boot();
            StartStage(0, 99);
            SolveAndWait();

            // The last stage shows its own result panel instead of the normal one.
            Assert.Null(GameObject.Find("m_NormalClearObj"));
            Assert.Equal(3, Stars());
            Assert.Equal("13", Label("m_RewardValueText"));
            Assert.Equal("13", Net_ST.I.LOADTEXT("OFF_gem", ""));
            Assert.Equal(100, PlayerInfo.AllClearCount);
            Assert.Contains("achievement_stage_cleared__100", G.Platform.AchievementsCompleted);

            Tap<GameClearPopup>(p => p.OnRetryButton());
            SolveAndWait();
            // A second clear of the last stage pays no chapter reward, and gems stay at 13.
            Assert.Equal("0", Label("m_RewardValueText"));
            Assert.Equal(13, Net_ST.I.INVEN_GEM);

            // Stars earned offline are the server's count after the next online start.
            Restart(online: true);
            // The offline gems reach the newest server account within 5 s of play.
            StepUntil(() => GameServer.Inspect(s => s.JoinOrder.Last().GetInt("gem")) == 13, 5f);
        }

        [Fact]
        public void Next_retry_and_list_show_interstitials_at_the_servers_pace()
        {
            GameServer = new Server(1);
            GameServer.Start(0);
            // Later the test moves the last ad 121 s back to make the next one due, so 120 here
            // acts as the gap between ads.
            GameServer.SetPublic("banner_time", "1:120");
            Boot(true);
            var shown = new List<string>();
            // Counts interstitials by their log line.
            Application.LogCallback log = (text, trace, type) => { if (text.StartsWith("InterstitialAd shown")) shown.Add(text); };
            Application.logMessageReceived += log;
            try
            {
                StartStage(0, 0);
                SolveAndWait();
                Tap<GameClearPopup>(p => p.OnNextButton());
                StepUntil(() => Label("m_MapNameObject") == "Chapter 1 - 2");
                Assert.Empty(shown);

                SolveAndWait();
                Tap<GameClearPopup>(p => p.OnRetryButton());
                // The first retry after that shows one, and the stage stays the same.
                Assert.Single(shown);
                Assert.Equal("Chapter 1 - 2", Label("m_MapNameObject"));
                SolveAndWait();
                Tap<GameClearPopup>(p => p.OnRetryButton());
                SolveAndWait();
                Tap<GameClearPopup>(p => p.OnRetryButton());
                // Later retries within the gap show none.
                Assert.Single(shown);

                // The list button waits for the result to be shown; the back key is the list button.
                PlayerPrefs.SetString("LastAdShowTime", DateTime.Now.AddSeconds(-121).Ticks.ToString());
                SolveStage();
                StepUntil(() => The<GameClearPopup>() != null);
                The<GameClearPopup>().OnGoToListButton();
                Run(0.5f);
                Assert.Equal(SceneController.SceneList.InGame, SceneController.GetInstance().CurrentScene);
                // Three more seconds let the result finish before the back key acts as the list
                // button.
                Run(3f);
                Back();
                Assert.Equal(2, shown.Count);
                Assert.Equal(SceneController.SceneList.Selection, SceneController.GetInstance().CurrentScene);
            }
            finally
            {
                // Removed in finally, so a failed assertion leaves no handler counting later
                // tests' logs.
                Application.logMessageReceived -= log;
            }
        }

        [Fact]
        public void A_full_roulette_gauge_spins_online_through_a_rewarded_ad_for_a_weighted_hint_prize()
        {
            Saved(0, roulette: 30);
            Boot();
            StartStage(0, 0);
            SolveAndWait();
            Assert.Equal("30 / 30", Label("m_RouletteGaugeText"));
            // The full gauge's button stays disabled offline, and a tap opens no roulette.
            Assert.False(Object.FindObjectsOfType<UIButton>().Single(b => b.name == "m_RouletteButton").enabled);
            Tap<RouletteButton>(b => b.OnButtonClicked());
            Assert.Null(The<ScriptPopupRoulette>());

            // Online, on the final stage, the all-clear panel's button spins.
            StartAgain(() => Saved(99, roulette: 27), online: true);
            StartStage(0, 99);
            SolveAndWait();
            Run(2f);
            Assert.Equal("30 / 30", Label("m_RouletteGaugeText"));
            Assert.True(Object.FindObjectsOfType<UIButton>().Single(b => b.name == "m_RouletteButton").enabled);
            Assert.NotNull(GameObject.Find("m_RouletteButtonClickFinger_AllClear"));

            Tap<RouletteButton>(b => b.OnButtonClicked());
            int[] prizes = { 1, 2, 3, 5, 7, 10 };
            Assert.Equal(prizes.Select(p => p.ToString()), Enumerable.Range(0, 6).Select(i => Label("m_RewardList" + i)));
            UnityEngine.Random.InitState(7);
            int draw = UnityEngine.Random.Range(0, 100);
            // The limits are cumulative percent weights, and the slice is how many limits are at
            // or below the draw. For example, a draw of 40 passes only 35 and picks slice 1, which
            // is prize 2.
            int slice = new[] { 35, 60, 78, 90, 97, 100 }.Count(limit => limit <= draw);
            // Reseeding makes StartRoulette draw the same number the test just computed.
            UnityEngine.Random.InitState(7);
            Tap<ScriptPopupRoulette>(r => r.StartRoulette());
            Assert.Equal(prizes[slice], Net_ST.I.INVEN_HINT);
            // Each slice turns the wheel 60 degrees, so slice 1 ends at -7170.
            Assert.Equal(-7230 + 60 * slice, The<ScriptPopupRoulette>().GetComponentsInChildren<TweenRotation>()[0].to.z);
            // The spin empties the roulette value and saves the prize as hints.
            Assert.Equal("0", Net_ST.I.LOADTEXT("OFF_roulette_value", ""));
            Assert.Equal(prizes[slice].ToString(), Net_ST.I.LOADTEXT("OFF_hint", ""));

            StepUntil(() => The<ScriptPopupReward>() != null);
            Assert.Equal("Hint " + prizes[slice], Label("m_rewardHintText"));
            Tap<ScriptPopupReward>(r => r.Close());
            Tap<ScriptPopupRoulette>(r => r.Close());
            Assert.Null(The<ScriptPopupRoulette>());
            Assert.Equal("0 / 30", Label("m_RouletteGaugeText"));
            Assert.Null(GameObject.Find("m_RouletteButtonClickFinger_AllClear"));
        }

        [Fact]
        public void An_exception_while_a_map_loads_is_reported_and_the_game_offers_to_quit()
        {
            // The timer table kept on the device has no Class_Difficult row.
            Directory.CreateDirectory(Path.Combine(PersistentPath, "GameData"));
            File.WriteAllText(Path.Combine(PersistentPath, "GameData", "StageTimer.json"), "[{\"QuestClass\":\"Class_Basic\",\"MaxTime\":60,\"TimeCount\":[20,40]}]");
            // These clear counts open the chapter behind the 21st ChapterButton, which the error
            // popup names as Chapter 21.
            PlayerInfo.SetClearCount(2, 100);
            PlayerInfo.SetClearCount(3, 100);
            Saved(100);
            PlayerInfo.AllClearCount = 300;
            Boot();
            StartStage(0, 0);
            // Going to stage select and then back leads to the chapter list, where the chapter
            // buttons are built.
            Tap<GameManager>(g => g.GoToStageSelectScene());
            Back();
            Object.FindObjectsOfType<ChapterButton>()[20].ChapterButtonClick();
            Run(1f);
            Object.FindObjectsOfType<StageButton>().First(b => b.GetComponentsInChildren<UILabel>().Any(l => l.text == "1")).OnClicked();
            StepUntil(() => The<ScriptPopupOk>() != null);
            Assert.Null(The<ScriptPopupEyeCatch>());
            Assert.Equal("Chapter 21 - 1", Label("m_MapNameObject"));
            Assert.Equal("An error occurred. Game will quit.", Label("m_textLabel"));
            // The exception is saved under OFF_cs_msg with an "ER:" prefix.
            Assert.StartsWith("ER: NullReferenceException", Net_ST.I.LOADTEXT("OFF_cs_msg", ""));
            Run(1f);
            Tap<ScriptPopupOk>(p => p.Button_OK());
            Assert.True(Application.quitRequested);
            // Reset so later tests do not see a quit request.
            Application.quitRequested = false;
        }
    }
}
