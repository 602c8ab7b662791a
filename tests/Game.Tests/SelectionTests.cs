/*
 * Exercises the chapter and stage selection screens reached from the main menu through
 * Show_Tutorial. The helpers find a chapter button by m_Index, read a child label or whether a
 * child is shown, list stage buttons, and summarise a stage button's sprites. Most tests set
 * progress before or just after Boot through saved text, PlayerInfo, StageInfo or INVEN_GEM, then
 * assert on what the screens show and on the page indexes kept in SelectSceneInfo.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SelectionTests : GameTest
    {
        /// <summary>
        /// Single throws when no button or several buttons match, so a missing chapter fails the
        /// test right here.
        /// </summary>
        static ChapterButton Chapter(int id)
        {
            return UnityEngine.Object.FindObjectsOfType<ChapterButton>().Single(b => b.m_Index == id);
        }

        static string Text(Component owner, string child)
        {
            // Inactive labels are included, so text on hidden parts can still be read.
            return owner.GetComponentsInChildren<UILabel>(true).Single(l => l.name == child).text;
        }

        static bool Shown(Component owner, string child)
        {
            return owner.transform.Find(child).gameObject.activeInHierarchy;
        }

        static StageButton[] Stages()
        {
            return UnityEngine.Object.FindObjectsOfType<StageButton>();
        }

        static string Look(StageButton stage)
        {
            // A three-star stage reads "btn_stage_1 icon_star_m,icon_star_m,icon_star_m". With no
            // m_StarList sprites, nothing follows the space.
            return stage.transform.Find("m_BackgroundImg").GetComponent<UISprite>().spriteName + " "
                + string.Join(",", stage.transform.GetComponentsInChildren<UISprite>().Where(s => s.name.StartsWith("m_StarList")).Select(s => s.spriteName));
        }

        [Fact]
        public void The_shell_counts_stars_opens_the_shop_and_goes_home_with_the_back_key_or_the_button()
        {
            Boot();
            Tap<SceneMain>(m => m.Show_Tutorial());
            // The gem count is set after entering the screen, and a tenth of a second of frames
            // must be enough to update the star label.
            Net_ST.I.INVEN_GEM = 42;
            Run(0.1f);
            Assert.Equal("42", Label("m_starCountText"));

            Tap<MainSceneManager>(m => m.OpenShopClicked());
            Assert.NotNull(The<ScriptPopupShopLite>());
            Back();
            Assert.Null(The<ScriptPopupShopLite>());

            // With no popup open, the back key leaves through the eye-catch popup, and the
            // on-screen back button must also return to the main menu.
            Back();
            Assert.NotNull(The<ScriptPopupEyeCatch>());
            WaitMainMenu();
            Tap<SceneMain>(m => m.Show_Tutorial());
            Tap<MainSceneManager>(m => m.DoBackButton());
            WaitMainMenu();
            Assert.Equal(SceneController.SceneList.MainMenu, SceneController.GetInstance().CurrentScene);
        }

        [Fact]
        public void Chapters_are_paged_by_class_with_their_tabs_arrows_and_clear_counts()
        {
            Boot();
            StartStage(0, 0);
            SolveStage();
            Tap<GameClearPopup>(p => p.OnGoToListButton());
            Tap<SelectSceneManager>(s => s.GoBackButtonClicked());

            Assert.Equal("Chapter 1", Text(Chapter(1), "m_ChapterName"));
            Assert.Equal("Size 6 ∼ 11", Text(Chapter(1), "m_ChapterExplain"));
            // One clear in chapter 1 counts as 1 of its 100 stages and 1 of the 2000 on the Basic
            // page.
            Assert.Equal("1/100", Text(Chapter(1), "m_ChapterClearCount"));
            Assert.Equal("1/2000", Label("m_ClearCountText"));
            Assert.Equal(new[] { "Basic", "Di", "Ex", "Ch" }, Labels("m_Text"));
            var page = Enumerable.Range(1, 20).Select(id => Chapter(id).transform.localPosition).ToList();
            Assert.Equal(4, page.Select(p => p.x).Distinct().Count());
            Assert.Equal(6, page.Select(p => p.y).Distinct().Count());  // 20 buttons and the banner, 4 a row

            // The right arrow moves to page 1, whose class starts at chapter 21, with no clears
            // yet.
            Tap<SelectSceneManager>(s => s.RightArrowClicked());
            Assert.Equal(1, SelectSceneInfo.CurrentChapterPageIndex);
            Assert.Equal("0/2000", Label("m_ClearCountText"));
            Assert.Equal("Difficult", Labels("m_Text")[1]);
            Assert.Equal(ChapterClassType.Difficult, ChapterList.GetChapter(21).ChapterClass);

            // Tab 3 is the last page, so the right arrow must leave the index at 3.
            Tap<SelectSceneManager>(s => s.ChapterTabClicked(3));
            Assert.Equal(3, SelectSceneInfo.CurrentChapterPageIndex);
            Tap<SelectSceneManager>(s => s.RightArrowClicked());
            Assert.Equal(3, SelectSceneInfo.CurrentChapterPageIndex);
        }

        [Fact]
        public void A_chapter_opened_by_clears_stays_locked_below_its_price_and_opens_at_it()
        {
            // Chapter 2 opens at 15 total clears. With 14 it stays locked, shows price 15, and
            // clicking it opens no stage list.
            Net_ST.I.SAVETEXT("Player_AllClearCount", "14");
            Boot();
            Tap<SceneMain>(m => m.Show_Tutorial());
            Assert.True(Shown(Chapter(2), "m_LockObject"));
            Assert.Equal("15", Text(Chapter(2), "m_OpenPriceText"));
            Chapter(2).ChapterButtonClick();
            Run(1f);
            Assert.Empty(Stages());

            // After the restart with 15 clears it shows open, and its clear count is saved as "0".
            // The "-1" default catches a missing key.
            Net_ST.I.SAVETEXT("Player_AllClearCount", "15");
            Restart();
            Tap<SceneMain>(m => m.Show_Tutorial());
            Assert.True(Shown(Chapter(2), "m_NormalObject"));
            Assert.Equal("0", Net_ST.I.LOADTEXT("Player_ClearCount_2", "-1"));
        }

        [Fact]
        public void A_chapter_bought_with_enough_stars_opens_and_too_few_offers_the_shop()
        {
            Boot();
            // The price works out to 200 stars: 100 is too few and leads to the shop, while 250
            // leaves 50, both in memory and in the saved OFF_gem.
            Net_ST.I.INVEN_GEM = 100;
            Tap<SceneMain>(m => m.Show_Tutorial());
            Chapter(5).ChapterButtonClick();
            Tap<ChapterBuyPopup>(p => p.OnBuyClicked());
            Assert.Equal("Not enough stars", Label("m_titleLabel"));
            Tap<ScriptPopupOk>(p => p.Button_OK());
            Assert.NotNull(The<ScriptPopupShopLite>());
            Back();

            Net_ST.I.INVEN_GEM = 250;
            Chapter(5).ChapterButtonClick();
            Tap<ChapterBuyPopup>(p => p.OnBuyClicked());
            Assert.Equal(50, Net_ST.I.INVEN_GEM);
            Assert.Equal("50", Net_ST.I.LOADTEXT("OFF_gem", ""));
            Assert.True(Shown(Chapter(5), "m_NormalObject"));
            Assert.Equal(0, PlayerInfo.GetClearCount(5));
        }

        [Fact]
        public void Stage_pages_show_cleared_open_and_locked_stages_and_the_page_is_kept_after_a_game()
        {
            // Thirty clears with star data "3" followed by twenty-nine "1"s. stages[0], stages[30]
            // and stages[31] are expected to be stages 1, 31 and 32: three stars, open with blank
            // stars, and locked without stars.
            PlayerInfo.SetClearCount(1, 30);
            StageInfo.SetStarCountFullData(1, "3" + new string('1', 29));
            Boot();
            Tap<SceneMain>(m => m.Show_Tutorial());
            Chapter(1).ChapterButtonClick();
            Run(1f);
            var stages = Stages();
            Assert.Equal(100, stages.Length);
            Assert.Equal(1, SelectSceneInfo.CurrentStagePageIndex);
            Assert.Equal("btn_stage_1 icon_star_m,icon_star_m,icon_star_m", Look(stages[0]));
            Assert.Equal("btn_stage_2 blank_star,blank_star,blank_star", Look(stages[30]));
            Assert.Equal("btn_stage_3 ", Look(stages[31]));
            // Stage 50 must carry a gift image, and stage 100 a final reward of 10.
            Assert.True(Shown(stages[49], "m_GiftImgObj"));
            Assert.Equal("10", Text(stages[99], "m_StageFinalRewardText"));

            // Clicking locked stage 32 must leave the scene at Selection, while open stage 31
            // starts the game.
            stages[31].OnClicked();
            Run(1f);
            Assert.Equal(SceneController.SceneList.Selection, SceneController.GetInstance().CurrentScene);
            stages[30].OnClicked();
            StepUntil(() => Label("m_MapNameObject") == "Chapter 1 - 31");

            // Quitting the game through the exit popup and coming back must reopen chapter 1 on
            // the same stage page.
            Back();
            Tap<ScriptPopupExit>(p => p.Button_OK());
            WaitMainMenu();
            Tap<SceneMain>(m => m.Show_Tutorial());
            Assert.Equal(1, SelectSceneInfo.CurrentChapterId);
            Assert.Equal(1, SelectSceneInfo.CurrentStagePageIndex);
            Assert.Equal(100, Stages().Length);
        }

        [Fact]
        public void A_second_scene_switch_while_one_is_loading_is_ignored()
        {
            Boot();
            var controller = SceneController.GetInstance();
            // The second switch arrives while IsLoading is set and must be dropped, so the scene
            // ends at Selection with a single eye-catch popup.
            controller.SwitchSceneWithEyeCatch(The<SceneMain>().m_PopupParent.transform, SceneController.SceneList.Selection);
            controller.SwitchSceneWithEyeCatch(The<SceneMain>().m_PopupParent.transform, SceneController.SceneList.InGame);
            Assert.True(SceneController.IsLoading);
            StepUntil(() => !SceneController.IsLoading);
            Assert.Equal(SceneController.SceneList.Selection, controller.CurrentScene);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ScriptPopupEyeCatch>());
        }
    }
}
