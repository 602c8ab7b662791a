/*
 * Plays chapter 1 stages through the real game by touch. StageTest adds helpers that write stored
 * progress with the game's own save code before a boot, find map cells and pieces as screen
 * points, and move pieces with press, drag and release gestures separated by stepped game time.
 * InGameTests uses them to check a stage's layout, snapping and fly-back, unloading, hints, the
 * rewarded ad and the clear bonuses. Every helper that reads GameInfo.CurrentMapData works only
 * after StartStage has loaded a stage. Positions are compared as screen pixels, rounded wherever
 * float noise could differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Type = BlockController.ControllerType;

namespace Game.Tests
{
    /// <summary>Playing a stage of chapter 1, whose maps the seed makes the same on every run: stage 1
    /// has pieces 1 to 3 and no blocked cell; stage 41 has a blocked cell and a fake piece 4.</summary>
    public abstract class StageTest : GameTest
    {
        /// <summary>Ends this run of the game, changes what is stored and starts the game again.</summary>
        protected void StartAgain(Action store, bool online = false)
        {
            // The store step runs between the reset and the boot. It writes into the same fresh
            // state that the boot then reads back from storage, as a new process would.
            NewProcess();
            store();
            Boot(online);
        }

        /// <summary>Stored progress of chapter 1, hints and roulette points, saved through the game's
        /// own code before the game starts.</summary>
        protected static void Saved(int cleared, int hints = 0, int roulette = 0)
        {
            // Only chapter 1 is written, so the total clear count is set to the same number.
            PlayerInfo.SetClearCount(1, cleared);
            PlayerInfo.AllClearCount = cleared;
            // OFF_Save returns an enumerator rather than saving at once. It is drained in place so
            // that everything is stored before Boot runs. Each value is passed as a string, and
            // the chapter info is the JSON of PlayerInfo just set.
            var save = Net_ST.I.OFF_Save(new Dictionary<string, string> { { "hint", hints.ToString() }, { "roulette_value", roulette.ToString() }, { "chapter_info", PlayerInfo.ToJsonString() } });
            while (save.MoveNext()) { }
        }

        /// <summary>The map cell at a grid place.</summary>
        protected static int Cell(int x, int y)
        {
            // Gives the index of the grid place in the map's position list, or -1 if no cell has
            // that place. This index is the BlockId that MapBlock carries, which is how At and
            // DragPiece find the cell.
            return GameInfo.CurrentMapData.GetPosListWithOutTarget(0).FindIndex(p => p.x == x && p.y == y);
        }

        /// <summary>
        /// First throws if no MapBlock has that id, so a wrong cell fails the test at once instead
        /// of aiming at a default point.
        /// </summary>
        protected static Vector3 At(int cell)
        {
            return ScreenPoint(Object.FindObjectsOfType<MapBlock>().First(b => b.BlockId == cell).transform.position);
        }

        /// <summary>
        /// Uses the first HexaBlock child, the same cell that DragPiece lines up with a map cell.
        /// </summary>
        protected static Vector3 FirstCell(BlockController piece)
        {
            return ScreenPoint(piece.GetComponentsInChildren<HexaBlock>()[0].transform.position);
        }

        /// <summary>A finger down at a point; the piece it lifts is moved so that its first cell is
        /// over the point "to", and let go there.</summary>
        protected static void Move(Vector3 from, int id, Vector3 to)
        {
            // The target is read after the press and a short run, because the lifted NormalBlock
            // copy of the piece only exists then. Worked example: a press at (100,200) lifts the
            // piece with its first cell at (90,210). With "to" at (300,400), the end is (310,390),
            // so the finger keeps its offset from the piece.
            UICamera.Press(from);
            Run(0.1f);
            Vector3 end = from + to - FirstCell(Piece(id, Type.NormalBlock));
            UICamera.Drag(end);
            Run(0.1f);
            UICamera.Release(end);
            Run(0.5f);
        }

        /// <summary>
        /// A piece counts as placed only when its NormalBlock copy hangs under
        /// m_MovedPieceControllParent.
        /// </summary>
        protected static bool Placed(int id)
        {
            var piece = Piece(id, Type.NormalBlock);
            return piece != null && piece.transform.parent.name == "m_MovedPieceControllParent";
        }

        /// <summary>
        /// In the tray means there is no NormalBlock copy but there is an enabled tray copy.
        /// </summary>
        protected static bool InTray(int id)
        {
            return Piece(id, Type.NormalBlock) == null && Piece(id, Type.BottomListBlock_Enable) != null;
        }

        protected static void SolveAndWait(float seconds = 0f)
        {
            // The optional wait lets a caller hold the game before every real piece is dragged in.
            Run(seconds);
            SolveStage();
        }

        /// <summary>The piece whose place a hint shows.</summary>
        protected static int Hinted(BlockController hint)
        {
            // Each hint cell is turned into a rounded screen point, in child order.
            MapData map = GameInfo.CurrentMapData;
            var cells = hint.GetComponentsInChildren<HexaBlock>().Select(b => Round(ScreenPoint(b.transform.position)));
            // Each piece's grid places go through Cell and At to screen points, in the same order
            // as the hint cells. Single throws unless exactly one piece matches the hint.
            return map.GetPieceIdList().Single(id => map.GetPieceInfo(id).PositionList.Select(q => Round(At(Cell(q.x, q.y)))).SequenceEqual(cells));
        }

        /// <summary>
        /// Rounding to whole pixels absorbs float noise between two ways of reaching the same
        /// point.
        /// </summary>
        protected static Vector2 Round(Vector3 p)
        {
            return new Vector2((float)Math.Round(p.x), (float)Math.Round(p.y));
        }

        protected static int Stars()
        {
            return Object.FindObjectsOfType<Transform>().Count(t => t.name == "Star");
        }
    }

    public class InGameTests : StageTest
    {
        [Fact]
        public void A_later_stage_shows_its_blocked_cell_fake_piece_hints_and_full_timer()
        {
            // Stored progress of 40 cleared stages opens stage index 40, which is shown as stage
            // 41.
            Saved(40, hints: 2);
            Boot();
            StartStage(0, 40);

            Assert.Equal("Chapter 1 - 41", Label("m_MapNameObject"));
            Assert.Equal("2", Label("m_HintLabel"));
            MapData map = GameInfo.CurrentMapData;
            var cells = Object.FindObjectsOfType<MapBlock>();
            // Every place in the map's list draws exactly one MapBlock.
            Assert.Equal(map.GetPosListWithOutTarget(0).Count, cells.Length);
            Assert.Single(cells, c => c.CurrentColor == GlobalDefine.BlockColor.Blocked_Block);
            Assert.True(map.HasFakePiece);
            // The four tray pieces are the three real pieces and the fake piece 4.
            Assert.Equal(4, Object.FindObjectsOfType<BlockController>().Count(c => c.CurrentType == Type.BottomListBlock_Enable));
            Assert.Equal(2, Object.FindObjectsOfType<ClockTickObj>().Length);
            // The range allows for the game time already used by StartStage's waits.
            Assert.InRange(GameManager.NowTime, 55f, 60f);

            // A piece does not go over the blocked cell, and the fake piece is left over.
            int blocked = cells.Single(c => c.CurrentColor == GlobalDefine.BlockColor.Blocked_Block).BlockId;
            // The fake piece is aimed with its first cell on the blocked cell.
            Move(FirstCell(Piece(4, Type.BottomListBlock_Enable)), 4, At(blocked));
            Assert.True(InTray(4));
            // SolveStage skips the fake piece id, so piece 4 must still be in the tray after the
            // clear.
            SolveAndWait();
            Assert.True(InTray(4));
        }

        [Fact]
        public void Pieces_snap_where_they_fit_fly_back_elsewhere_and_are_picked_up_again()
        {
            Boot();
            StartStage(0, 0);

            // With no cell given, DragPiece aims piece 1 at its own place, whose first cell is
            // grid place (1,3). Its tray copy then switches to the disabled type.
            DragPiece(1);
            Assert.True(Placed(1));
            Assert.Equal(At(Cell(1, 3)), FirstCell(Piece(1, Type.NormalBlock)));
            Assert.NotNull(Piece(1, Type.BottomListBlock_Disable));

            // Over a filled cell it flies back.
            DragPiece(3, Cell(0, 2));
            Assert.True(InTray(3));

            // A placed piece is picked up again, moved to another place it fits, then dropped off the map.
            Move(At(Cell(2, 3)), 1, At(Cell(0, 2)));
            Assert.True(Placed(1));
            Assert.Equal(At(Cell(0, 2)), FirstCell(Piece(1, Type.NormalBlock)));
            // (360,1250) is a screen point off the map, so dropping there sends the piece home.
            Move(At(Cell(0, 2)), 1, new Vector3(360, 1250, 0));
            Assert.True(InTray(1));

            // A press on the tray's background picks the nearest piece.
            UICamera.Press(new Vector3(360, 100, 0));
            Run(0.1f);
            // While the finger is down, the nearest piece has a lifted NormalBlock copy.
            Assert.NotNull(Piece(1, Type.NormalBlock));
            UICamera.Release(new Vector3(360, 100, 0));
            Run(0.5f);
            // A release without a move returns the piece to the tray and does not clear the stage.
            Assert.True(InTray(1));
            Assert.Null(The<GameClearPopup>());
        }

        [Fact]
        public void Unload_all_returns_the_placed_pieces_and_does_nothing_after_the_clear()
        {
            Boot();
            StartStage(0, 0);
            DragPiece(1);
            DragPiece(2);
            Assert.True(Placed(1) && Placed(2));

            // Tap waits for the GameManager, calls UnloadAll and runs one second.
            Tap<GameManager>(g => g.UnloadAll());
            Assert.True(InTray(1) && InTray(2) && InTray(3));

            SolveAndWait();
            // After the clear the board stays full: UnloadAll moves no piece.
            Tap<GameManager>(g => g.UnloadAll());
            Assert.True(Placed(1) && Placed(2) && Placed(3));
        }

        [Fact]
        public void Hints_flicker_real_pieces_only_and_without_hints_the_shop_opens()
        {
            Saved(40, hints: 4);
            Boot();
            StartStage(0, 40);

            // One of the four stored hints is used. The count left shows on the label and is saved
            // under OFF_hint.
            Tap<GameManager>(g => g.GetHint());
            Assert.Equal("3", Label("m_HintLabel"));
            Assert.Equal("3", Net_ST.I.LOADTEXT("OFF_hint", ""));
            var hint = The<HintBlock>();
            // The enabled alpha tween on the hint's first child is the flicker.
            Assert.True(hint.transform.GetChild(0).GetComponent<TweenAlpha>().enabled);

            // The hinted place still takes its piece.
            int id = Hinted(Object.FindObjectsOfType<BlockController>().Single(c => c.CurrentType == Type.HintBlock));
            DragPiece(id);
            Assert.True(Placed(id));

            Tap<GameManager>(g => g.GetHint());
            Tap<GameManager>(g => g.GetHint());
            // Three hints cover pieces 1 to 3, each once, and the fake piece 4 is never shown.
            Assert.Equal(new[] { 1, 2, 3 }, Object.FindObjectsOfType<BlockController>().Where(c => c.CurrentType == Type.HintBlock).Select(Hinted).OrderBy(i => i));
            // GameObject.Find only finds active objects, so the hint button is gone or hidden once
            // every real piece has been hinted.
            Assert.Null(GameObject.Find("m_HintButton"));
            // A further tap spends nothing: the count stays at 1 and no shop opens.
            Tap<GameManager>(g => g.GetHint());
            Assert.Equal("1", Label("m_HintLabel"));
            Assert.Null(The<ScriptPopupShopLite>());

            // With no hints the shop opens, and the clock waits for it.
            StartAgain(() => Saved(0));
            StartStage(0, 0);
            Tap<GameManager>(g => g.GetHint());
            Assert.NotNull(The<ScriptPopupShopLite>());
            float time = GameManager.NowTime;
            Run(3f);
            // Three seconds pass, yet the clock reads the same while the shop is open.
            Assert.Equal(time, GameManager.NowTime);
            Assert.Equal("0", Label("m_HintLabel"));
        }

        [Fact]
        public void A_free_hint_comes_from_a_rewarded_ad_while_the_clock_waits()
        {
            Boot();
            StartStage(0, 0);

            // The ad reward raises the hint count from 0 to 1, both on screen and in storage. It
            // also stores an achievement record containing "8#0#1".
            Tap<GameManager>(g => g.FreeItemButtonClick());
            Assert.Equal("AD Bonus!", Label("m_BonusText"));
            Assert.Equal("1", Label("m_HintLabel"));
            Assert.Equal("1", Net_ST.I.LOADTEXT("OFF_hint", ""));
            Assert.Contains("\"8#0#1\"", Net_ST.I.LOADTEXT("OFF_achiev_info", ""));
            float time = GameManager.NowTime;
            Run(2f);
            Assert.Equal(time, GameManager.NowTime);

            Back();
            Assert.Null(The<StageBonusPopup>());
            // Once the popup is closed the clock runs again, counting down below the captured
            // time.
            Assert.True(GameManager.NowTime < time);
        }

        [Fact]
        public void The_last_piece_clears_the_board_and_gift_and_fake_stages_give_a_bonus_hint()
        {
            // 24 cleared stages open stage index 24, the gift stage of this chapter.
            Saved(24);
            Boot();
            StartStage(0, 24);
            MapData map = GameInfo.CurrentMapData;
            // Every piece but the first is placed, so the board is still open and no bonus may
            // appear.
            foreach (int id in map.GetPieceIdList().Skip(1))
            {
                DragPiece(id);
            }
            Run(3f);
            Assert.Null(The<StageBonusPopup>());
            DragPiece(map.GetPieceIdList()[0]);
            StepUntil(() => The<StageBonusPopup>() != null);
            // After the last piece is placed, every placed cell has a Rigidbody added.
            Assert.All(Object.FindObjectsOfType<HexaBlock>().Where(b => b.GetControllerType() == Type.NormalBlock), b => Assert.NotNull(b.GetComponent<Rigidbody>()));
            foreach (int id in map.GetPieceIdList())
            {
                PositionData first = map.GetPieceInfo(id).PositionList[0];
                // Every piece, including the last, sits with its first cell on its own place.
                Assert.Equal(Round(At(Cell(first.x, first.y))), Round(FirstCell(Piece(id, Type.NormalBlock))));
            }
            Assert.Equal("Gift Stage Bonus!", Label("m_BonusText"));
            Assert.Null(The<GameClearPopup>());
            // Closing the bonus popup grants the hint, stored as "1", and only then does the clear
            // popup show.
            Back();
            Assert.Equal("1", Net_ST.I.LOADTEXT("OFF_hint", ""));
            Assert.NotNull(The<GameClearPopup>());

            // A gift stage cleared before gives nothing again.
            Run(3f);
            // A retry replays the same gift stage, already cleared, so no bonus appears and the
            // hint count stays at 1.
            Tap<GameClearPopup>(p => p.OnRetryButton());
            SolveAndWait();
            Assert.Null(The<StageBonusPopup>());
            Assert.Equal("1", Label("m_HintLabel"));

            // Stage index 40 has the fake piece. Its bonus raises the stored single hint to 2 once
            // the popup is closed.
            StartAgain(() => Saved(40, hints: 1));
            StartStage(0, 40);
            SolveAndWait();
            Assert.Equal("Fake Block Bonus!", Label("m_BonusText"));
            Tap<StageBonusPopup>(p => p.OnClose());
            Assert.Equal("2", Label("m_HintLabel"));
        }
    }
}
