/*
 * Plays the game through the GameTest harness to check achievements: the main menu's badge counts
 * the rows ready to claim, the popup shows each row's gauge, marks and reward, and a claim pays
 * stars into INVEN_GEM and moves the row to its next level. The helpers reach row parts by child
 * paths and the badge through a private field. Each test seeds or earns progress, restarts, and
 * checks what the next start shows.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The achievements popup and the progress that feeds it.</summary>
    public class AchievementTests : GameTest
    {
        /// <summary>The main menu's badge: its count, or null while it is hidden.</summary>
        static string Badge(SceneMain main)
        {
            // GetField returns null if the field is renamed, and every Badge call then throws
            // here.
            var badge = (GameObject)typeof(SceneMain).GetField("m_achiCounter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
            // Null for a hidden badge keeps "nothing to claim" apart from a shown count.
            return badge.activeSelf ? badge.transform.GetChild(0).GetComponent<UILabel>().text : null;
        }

        /// <summary>The popup's rows, row i for the achievement of Id i + 1.</summary>
        static UIMessageEvent[] Rows()
        {
            // The tests rely on hierarchy order matching achievement Id: row 0 is Id 1 and row 7
            // is Id 8.
            return The<ScriptPopupAchievement>().GetComponentsInChildren<UIMessageEvent>();
        }

        static string Gauge(int row)
        {
            return Rows()[row].transform.Find("Normal/GaugeBack/GaugeValue").GetComponent<UILabel>().text;
        }

        static string Mark(int row, int step)
        {
            // One mark per level step; below, a reached level shows mark_achivement_2 and turns to
            // mark_achivement_1 once it is claimed.
            return Rows()[row].transform.Find("Normal/Count").GetChild(step).GetComponent<UISprite>().spriteName;
        }

        static void Claim(int row)
        {
            Rows()[row].OnClickedCallback();
            // One second lets a reward popup open before the caller checks for it.
            Run(1f);
        }

        [Fact]
        public void A_reached_achievement_is_claimed_for_stars_and_moves_to_its_next_level()
        {
            var main = Boot();
            Assert.Null(Badge(main));
            // One rewarded video from the shop completes row 7's one-step level, and the badge
            // shows it after the restart.
            Tap<SceneMain>(m => m.Show_Shop());
            Tap<ScriptPopupShopLite>(s => s.Show_VideoAd());
            Back();
            Back();

            main = Restart();
            Assert.Equal("1", Badge(main));
            Tap<SceneMain>(m => m.Show_AchiPopup());
            Assert.Equal(10, Rows().Length);
            Assert.Equal("스테이지 클리어", Rows()[0].transform.Find("Title").GetComponent<UILabel>().text);
            Assert.Equal("0 / 10", Gauge(0));
            Assert.Equal("5", Rows()[0].transform.Find("Normal/Reward/Label").GetComponent<UILabel>().text);
            Assert.Equal("1 / 1", Gauge(7));
            Assert.True(Rows()[7].transform.Find("Normal/GetReward").gameObject.activeSelf);
            Assert.Equal("mark_achivement_2", Mark(7, 0));

            // Row 0 is at 0 / 10, so its claim opens no reward popup.
            Claim(0);
            Assert.Null(The<ScriptPopupReward>());
            Claim(7);
            Assert.Equal("5", Label("m_rewardStarText"));
            Assert.Equal(5, Net_ST.I.INVEN_GEM);
            // The next level has a target of 10 and keeps the one ad already counted.
            Assert.Equal("1 / 10", Gauge(7));
            Assert.Equal("mark_achivement_1", Mark(7, 0));
            Back();
            Back();
            Assert.Null(The<ScriptPopupAchievement>());
            Assert.Null(Badge(main));

            Restart();
            Assert.Equal(5, Net_ST.I.INVEN_GEM);
            Tap<SceneMain>(m => m.Show_AchiPopup());
            Assert.Equal("1 / 10", Gauge(7));
        }

        [Fact]
        public void Saved_progress_comes_back_at_start_and_a_row_pays_once_a_level()
        {
            // As the assertions read them, entries pack Id#level#progress. Id 8 at level 1 with 12
            // shows capped as 10 / 10 and becomes 12 / 50 once claimed. Id 9's level 2 is its
            // last, and Id 10 is past its last.
            Net_ST.I.SAVETEXT("OFF_achiev_info", "{\"version\":\"1\",\"AchiInfo\":[{\"Data\":\"1#0#99\"},{\"Data\":\"8#1#12\"},{\"Data\":\"9#2#10\"},{\"Data\":\"10#3#60\"}]}");
            var main = Boot();

            // 스테이지 클리어는 저장값이 아니라 클리어 수에서 다시 센다
            Assert.Equal("2", Badge(main));
            Tap<SceneMain>(m => m.Show_AchiPopup());
            Assert.Equal("0 / 10", Gauge(0));
            Assert.Equal("10 / 10", Gauge(7));
            Assert.Equal(new[] { "mark_achivement_1", "mark_achivement_2" }, new[] { Mark(7, 0), Mark(7, 1) });
            Assert.True(Rows()[9].transform.Find("AllCleared").gameObject.activeSelf);
            Assert.False(Rows()[9].transform.Find("Normal").gameObject.activeSelf);

            Claim(7);
            Assert.Equal("10", Label("m_rewardStarText"));
            Back();
            Assert.Equal("12 / 50", Gauge(7));
            // 12 is short of 50, so this tap pays nothing and gems stay at 10.
            Claim(7);
            Assert.Null(The<ScriptPopupReward>());
            Assert.Equal(10, Net_ST.I.INVEN_GEM);

            // The last level pays once; the row then shows all cleared and a tap pays nothing.
            Claim(8);
            Back();
            Assert.True(Rows()[8].transform.Find("AllCleared").gameObject.activeSelf);
            Claim(8);
            Assert.Null(The<ScriptPopupReward>());
            // 10 from Id 8 plus 50 from Id 9.
            Assert.Equal(60, Net_ST.I.INVEN_GEM);
            Back();
            Assert.Null(Badge(main));
        }

        [Fact]
        public void Hints_used_and_stages_cleared_count_toward_achievements_and_are_kept_across_starts()
        {
            // Two saved hints let GetHint spend one in the second stage.
            Net_ST.I.SAVETEXT("OFF_hint", "2");
            Boot();
            StartStage(0, 0);
            SolveStage();
            StepUntil(() => The<GameClearPopup>() != null);
            Run(5f);
            Tap<GameClearPopup>(p => p.OnNextButton());
            StepUntil(() => Label("m_MapNameObject") == "Chapter 1 - 2");
            Tap<GameManager>(g => g.GetHint());
            Assert.Equal("1", Label("m_HintLabel"));

            var main = Restart();
            Assert.Equal("1", Badge(main));
            Tap<SceneMain>(m => m.Show_AchiPopup());
            // One stage cleared and one hint used, both recounted after the restart.
            Assert.Equal("1 / 10", Gauge(0));
            Assert.Equal("1 / 1", Gauge(6));
        }
    }
}
