/*
 * Plays tools and side screens from a booted game and checks what they show: the map creation tool
 * against the stage the game loads, the more-games widget fed from the test server's offer wall
 * and poster files on disk, the back key and app pause during a stage, sound and the menu
 * background, and the chapter tabs. The static helpers find objects by name, walk children, pick
 * popup list values, type into the stage input and write small PNG headers to serve as posters.
 * Several tests call Restart to show that state saved on the device, such as the offer wall list
 * and its posters, survives a new start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The map-creation tool, the "more games" widget, the back key and pause events, the
    /// sound service and the chapter tabs, run from the game's start.</summary>
    public class ToolsTests : GameTest
    {
        /// <summary>The head of a PNG of the given size: all the stand-in reads of an image.</summary>
        protected static void WritePng(string file, int width, int height)
        {
            var png = new byte[24];
            new byte[] { 0x89, 80, 78, 71 }.CopyTo(png, 0);
            // After the four given bytes, only the width and height are written, each big-endian
            // with its low byte last, in bytes 16-19 and 20-23. For a width of 640, i = 0 writes
            // 0x80 to byte 19 and i = 1 writes 2 to byte 18. The shift count is 8 * i because
            // multiplication binds tighter than the shift.
            for (int i = 0; i < 4; i++)
            {
                png[19 - i] = (byte)(width >> 8 * i);
                png[23 - i] = (byte)(height >> 8 * i);
            }
            // The folder is created first because WriteAllBytes does not create missing
            // directories.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, png);
        }

        static Transform Named(string name)
        {
            return Object.FindObjectsOfType<Transform>().Last(t => t.name == name);
        }

        static IEnumerable<Transform> Children(Transform parent)
        {
            // GetChild is passed as a method group, so children come back in sibling index order.
            return Enumerable.Range(0, parent.childCount).Select(parent.GetChild);
        }

        //============================================================
        // 맵 생성 도구
        //============================================================
        static void Choose(int list, string item)
        {
            // The tests use index 0 for the class list and 1 for the chapter list. Setting value
            // fires the list's change handlers, and the short Run gives the tool time to react.
            Object.FindObjectsOfType<UIPopupList>()[list].value = item;
            Run(0.2f);
        }

        static void Stage(string typed)
        {
            // The text is set first, then ChangedStage is called the way the input's change
            // handler would call it.
            Object.FindObjectOfType<UIInput>().value = typed;
            Tap<TestMapCreate>(t => t.ChangedStage());
        }

        static List<HexaBlock> ToolCells()
        {
            // Only cells active in the hierarchy count, so hidden cells left under the parent are
            // ignored.
            return Named("m_ControllerParent").GetComponentsInChildren<HexaBlock>().Where(b => b.gameObject.activeInHierarchy).ToList();
        }

        [Fact]
        public void The_map_tool_draws_the_stage_map_the_game_plays()
        {
            Boot();
            StartStage(0, 0);
            // The game's own map for the first chapter's first stage is the reference the tool
            // must match.
            MapData game = GameInfo.CurrentMapData;
            // A value above zero is a piece and is mapped to that piece's color; any other cell
            // counts as blocked. Sorting turns the list into a multiset that ignores layout order.
            var gameColors = game.GetPosListWithOutTarget(0).Select(p => game.GetAt(p.x, p.y))
                .Select(v => v > 0 ? game.GetPieceInfo(v).PieceColor : GlobalDefine.BlockColor.Blocked_Block).OrderBy(c => c).ToList();

            Restart();
            Tap<SceneMain>(m => m.Show_Test());
            // The map tool replaces the main menu scene.
            Assert.Null(The<SceneMain>());
            Assert.Equal(new[] { "Class_Basic", "Class_Difficult", "Class_Expert", "Class_Challenge" }, Object.FindObjectsOfType<UIPopupList>()[0].items);

            // A stage asked for before a chapter, or a chapter name the class has not, draws nothing.
            Stage("1");
            Choose(0, "Class_Basic");
            // The basic class offers 20 chapters.
            Assert.Equal(20, Object.FindObjectsOfType<UIPopupList>()[1].items.Count);
            Choose(1, "챕터 99");
            Tap<TestMapCreate>(t => t.StagePlus());
            Assert.Empty(ToolCells());

            Choose(1, "챕터 1");
            Stage("1");
            string info = Label("m_InfoText");
            // The info text must report the same create type, block count and piece count as the
            // game's map.
            Assert.Contains("CreateType : " + game.MapCreateType, info);
            Assert.Contains("AllBlockCount : " + gameColors.Count, info);
            Assert.Contains("AllPieceCount : " + game.GetPieceIdList().Count, info);
            Assert.Equal(gameColors, ToolCells().Select(b => b.CurrentColor).OrderBy(c => c));
            int plate = Named("m_BottomPiecePlateController").GetComponentsInChildren<HexaBlock>().Count(b => b.gameObject.activeInHierarchy);
            // Bottom plate cells are counted wherever the plate info value is above zero.
            Assert.Equal(game.MapBottomPiecePlateInfo.Cast<int>().Count(v => v > 0), plate);

            Tap<TestMapCreate>(t => t.StagePlus());
            // StagePlus increments the typed stage number.
            Assert.Equal("2", Object.FindObjectOfType<UIInput>().value);
            Assert.NotEqual(info, Label("m_InfoText"));
            Tap<TestMapCreate>(t => t.StageMinus());
            // Going back with StageMinus gives the same info text, so the drawing can be repeated.
            Assert.Equal(info, Label("m_InfoText"));
            Assert.Equal(gameColors.Count, ToolCells().Count);

            // Zoom and move change the view only, until the next map puts it back.
            Transform map = Named("m_ControllerParent");
            Tap<TestMapCreate>(t => t.ZoomPlus());
            // One zoom step scales the map by 1.1.
            Assert.Equal(1.1f, map.localScale.x, 3);
            UICamera.Press(new Vector3(600, 1000, 0));
            Tap<TestMapCreate>(t => t.MoveMapStart());
            UICamera.Drag(new Vector3(650, 950, 0));
            Run(0.2f);
            Tap<TestMapCreate>(t => t.MoveMapEnd());
            // The press at (600,1000) and the drag to (650,950) while moving give an offset of
            // (50,-50). This drag comes after MoveMapEnd and is ignored, so the position stays
            // (50,-50,0).
            UICamera.Drag(new Vector3(700, 700, 0));
            Run(0.2f);
            Assert.Equal(new Vector3(50, -50, 0), map.localPosition);
            Tap<TestMapCreate>(t => t.StagePlus());
            Assert.Equal(Vector2.one, (Vector2)map.localScale);
            Assert.Equal(Vector3.zero, map.localPosition);
        }

        //============================================================
        // 다른 게임 추천
        //============================================================
        static Dictionary<string, Vector3> Rows()
        {
            // Maps each row name to its position, so before and after can be compared row by row.
            return Children(Named("m_item_table")).ToDictionary(t => t.name, t => t.localPosition);
        }

        [Fact]
        public void More_games_lists_the_servers_games_scrolls_them_and_opens_the_store()
        {
            // The server's games have posters in the test's folder, but for one; one is a placeholder.
            Boot(true);
            // Posters are written under the persistent path so the file URLs below can load them;
            // no file is written for "gone".
            string images = Path.Combine(PersistentPath, "posters") + "/";
            WritePng(images + "tiles_a.png", 640, 64);
            WritePng(images + "gems_a.png", 64, 64);
            WritePng(images + "soon_a.png", 64, 64);
            // Existing entries for that store are cleared, so only the four added below are
            // served.
            GameServer.Inspect(s => s.OfferWall.RemoveAll(e => e.Store == "google"));
            foreach (string app in new[] { "tiles", "gems", "soon", "gone" })
            {
                // The "soon" entry gets the comingsoon app id, which makes it the placeholder; the
                // others get ordinary package ids.
                var entry = new OfferWallEntry { Store = "google", AppId = app == "soon" ? "comingsoon" : "com.example." + app, Title = app, ImageUrl = "file://" + images + app + ".png", Kind = app };
                // The lambda returns 0 only so that Inspect has a value to return.
                GameServer.Inspect(s => { s.OfferWall.Add(entry); return 0; });
            }
            Tap<SceneMain>(m => m.Show_Othergame_Must());

            // Every entry gets a row (the template stays shown); a poster that cannot be loaded hides
            // its row; a strip of frames shows its first frame.
            var widget = The<WidgetMoreGameAd_Custom>();
            var rows = Children(Named("m_item_table")).Where(t => t.name.StartsWith("Item_")).ToList();
            Assert.Equal(4, rows.Count);
            // Four item rows exist, and four children are active in all: the template plus three
            // rows. The row whose poster file was never written is the one hidden.
            Assert.Equal(4, Children(Named("m_item_table")).Count(t => t.gameObject.activeSelf));
            var strip = rows.Select(r => r.Find("poster").GetComponent<UITexture>()).Single(t => t.mainTexture != null && t.mainTexture.width == 640);
            // The 640 by 64 poster is a strip of ten 64-wide frames, so showing the first frame
            // gives a uv width of 64 / 640 = 0.1.
            Assert.Equal(0.1f, strip.uvRect.width, 3);

            // The rows take each other's places in turn.
            var before = Rows();
            Run(6f);
            var after = Rows();
            // The set of positions stays the same while the names have moved to different
            // positions.
            Assert.Equal(before.Values.OrderBy(v => v.x), after.Values.OrderBy(v => v.x));
            Assert.NotEqual(before, after);

            // A tap opens the game's store page and tells the server; a placeholder opens nothing.
            var opened = new List<string>();
            foreach (Transform row in rows.Where(r => r.gameObject.activeSelf))
            {
                // Cleared before each tap, so a tap that opens nothing records null.
                Application.openedURL = null;
                widget.Click_URL(row.gameObject);
                Run(0.5f);
                opened.Add(Application.openedURL);
            }
            string store = "market://details?id=com.example.{0}&referrer=ow_" + G.BuildSettings.UrlEncodedProductName;
            // Sorted, the placeholder's null comes first, then gems and tiles; the referrer
            // carries the URL-encoded product name.
            Assert.Equal(new[] { null, string.Format(store, "gems"), string.Format(store, "tiles") }, opened.OrderBy(u => u));
            // The two store openings leave two matching server log lines.
            Assert.Equal(2, GameServer.Inspect(s => s.Logs.Count(l => l.Contains("크로스마케팅-배너(ICON_ANI)\t1"))));
            // The offer wall version received is saved on the device.
            Assert.Equal("1", Net_ST.I.LOADTEXT("OFFERWALL_VER", ""));

            // Offline the saved list is shown again, with the posters kept from the first time.
            Back();
            Directory.Delete(Path.Combine(PersistentPath, "posters"), true);
            Restart();
            Tap<SceneMain>(m => m.Show_Othergame_Must());
            Run(1f);
            // Three rows are shown again even though the posters folder was deleted.
            Assert.Equal(3, Children(Named("m_item_table")).Count(t => t.name.StartsWith("Item_") && t.gameObject.activeSelf));
        }

        //============================================================
        // 뒤로 가기, 앱 일시 정지
        //============================================================
        [Fact]
        public void Back_and_resume_pause_the_stage_until_the_popup_closes_and_its_ok_goes_to_the_main_menu()
        {
            Boot();
            StartStage(0, 0);

            Back();
            Assert.Equal("Pause", Label("m_titleLabel"));
            // While the pause popup is open, the stage timer does not change over 5 seconds; once
            // the popup closes it runs again and counts down.
            float time = GameManager.NowTime;
            Run(5f);
            Assert.Equal(time, GameManager.NowTime);
            Back();
            Assert.Null(The<ScriptPopupExit>());
            Run(1f);
            Assert.True(GameManager.NowTime < time);

            // The setup popup freezes the timer too, and Back closes it without opening the exit
            // popup.
            Tap<GameManager>(g => g.OpenSetupPopup());
            time = GameManager.NowTime;
            Run(2f);
            Assert.Equal(time, GameManager.NowTime);
            Back();
            Assert.Null(The<ScriptPopupOption>());
            Assert.Null(The<ScriptPopupExit>());
            Assert.True(GameManager.NowTime < time);

            // While the clear popup is up, coming back from a pause opens nothing.
            SolveStage();
            StepUntil(() => The<GameClearPopup>() != null);
            // Pause(true) then Pause(false) plays the app leaving and returning.
            Engine.Pause(true);
            Engine.Pause(false);
            Run(1f);
            Assert.Null(The<ScriptPopupExit>());

            Tap<GameClearPopup>(p => p.OnRetryButton());
            Engine.Pause(true);
            Engine.Pause(false);
            Run(1f);
            // After a retry, resuming opens the pause popup, and its OK returns to the main menu.
            Assert.Equal("Pause", The<ScriptPopupExit>().m_titleLabel.text);
            Tap<ScriptPopupExit>(p => p.Button_OK());
            Assert.Equal(SceneController.SceneList.MainMenu, SceneController.GetInstance().CurrentScene);

            // In the map tool, the managers of the scene gone hear neither back nor resume.
            var errors = new List<string>();
            // Only exceptions are collected, and the handler is removed before asserting so it
            // does not outlive the test.
            Application.LogCallback log = (text, trace, type) => { if (type == LogType.Exception) errors.Add(text); };
            Application.logMessageReceived += log;
            Tap<SceneMain>(m => m.Show_Test());
            Back();
            Engine.Pause(true);
            Engine.Pause(false);
            Run(1f);
            Application.logMessageReceived -= log;
            Assert.Empty(errors);
        }

        //============================================================
        // 배경 음악과 배경, 소리
        //============================================================
        static int Effects()
        {
            // The exact type match counts plain effect speakers and leaves out any subclass of
            // Speaker.
            return Object.FindObjectsOfType<SoundManager.Speaker>().Count(s => s.GetType() == typeof(SoundManager.Speaker));
        }

        [Fact]
        public void Music_and_effects_follow_their_options_and_the_main_menu_background_cycles()
        {
            Boot();
            var music = Object.FindObjectOfType<SoundManager.SoundLoopSpeaker>().GetComponent<AudioSource>();
            Assert.True(music.isPlaying);
            var backgrounds = The<SceneMain>().GetComponentsInChildren<UISprite>().Where(s => s.name.StartsWith("m_BackgroundList")).ToList();
            // The background shown is the one with alpha above 0.5; five seconds later a different
            // one is.
            int shown = backgrounds.FindIndex(b => b.alpha > 0.5f);
            Run(5f);
            Assert.NotEqual(shown, backgrounds.FindIndex(b => b.alpha > 0.5f));
            Tap<SceneMain>(m => m.Show_Option());
            string track = music.clip.name;
            Tap<ScriptPopupOption>(p => p.Toggle_BGM());
            // Turning music off stops it; turning it back on and running briefly plays a different
            // clip.
            Assert.False(music.isPlaying);
            The<ScriptPopupOption>().Toggle_BGM();
            Run(0.1f);
            Assert.True(music.isPlaying);
            Assert.NotEqual(track, music.clip.name);
            Back();

            StartStage(0, 0);
            DragPiece(GameInfo.CurrentMapData.GetPieceIdList()[0]);
            // One drag plays one effect, which is gone a second later.
            Assert.Equal(1, Effects());
            Run(1f);
            Assert.Equal(0, Effects());

            Tap<GameManager>(g => g.OpenSetupPopup());
            // With effects turned off, a drag plays nothing.
            Tap<ScriptPopupOption>(p => p.Toggle_FX());
            Back();
            DragPiece(GameInfo.CurrentMapData.GetPieceIdList()[1]);
            Assert.Equal(0, Effects());
        }

        //============================================================
        // 작은 UI 도우미
        //============================================================
        static ChapterTab[] Tabs()
        {
            // Only tabs under the table count, so any other ChapterTab objects are left out.
            return Object.FindObjectsOfType<ChapterTab>().Where(t => t.transform.parent.name == "m_chapterTabTable").ToArray();
        }

        static string TabText(ChapterTab tab)
        {
            return tab.transform.Find("m_Text").GetComponent<UILabel>().text;
        }

        [Fact]
        public void Chapter_tabs_show_the_chosen_class_in_full_and_the_others_shortened()
        {
            Boot();
            Tap<SceneMain>(m => m.Show_Tutorial());
            // Calls the third tab's click callback the way a tap would.
            Tabs()[2].GetComponent<UIMessageEvent>().OnClickedCallback();
            Run(1f);
            // The chosen class is written in full, and the others are cut to two letters.
            Assert.Equal(new[] { "Ba", "Di", "Expert", "Ch" }, Tabs().Select(TabText));
            Assert.Equal(GlobalDefine.ChapterTab_EnableTextSize, Tabs()[2].transform.Find("m_Text").GetComponent<UILabel>().fontSize);

            // Set directly, then read by the game on Restart; the finally restores English even if
            // an assertion fails.
            Application.systemLanguage = SystemLanguage.Japanese;
            try
            {
                Restart();
                Tap<SceneMain>(m => m.Show_Tutorial());
                // In Japanese the four tab texts are these, none cut to two characters.
                Assert.Equal(new[] { "ベーシック", "中級", "高級", "最上" }, Tabs().Select(TabText));
            }
            finally
            {
                Application.systemLanguage = SystemLanguage.English;
            }
        }
    }
}
