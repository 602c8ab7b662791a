using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Runs the game from its start as a player would: taps call what the buttons call,
    /// touches go through the stand-in UICamera, and frames are stepped between them.</summary>
    public abstract class GameTest : Harness
    {
        protected Server GameServer;

        /// <summary>Starts the game from its first scene, online against a new game server or
        /// offline, and waits until the main menu takes touches.</summary>
        protected SceneMain Boot(bool online = false)
        {
            if (online && GameServer == null)
            {
                GameServer = new Server(1);
                GameServer.Start(0);
            }
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", online ? GameServer.Port.ToString() : "1");
            GameStart.Load("CiScene");
            WaitMainMenu();
            return The<SceneMain>();
        }

        /// <summary>Waits until the main menu takes touches again.</summary>
        protected static void WaitMainMenu()
        {
            StepUntil(() => The<SceneMain>() != null && The<SceneMain>().m_UI_SATATE == SceneMain.UI_STATE.READY_TOUCH && !SceneController.IsLoading);
            Run(0.5f);
        }

        /// <summary>Ends this run of the game and starts it again, as a player does.</summary>
        protected SceneMain Restart(bool online = false)
        {
            NewProcess();
            return Boot(online);
        }

        /// <summary>The newest active script of the type.</summary>
        protected static T The<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault();
        }

        /// <summary>Calls what a button calls on the newest active script of the type (once it is
        /// there and, for a popup, has opened), then lets a second pass.</summary>
        protected static void Tap<T>(Action<T> button) where T : Component
        {
            StepUntil(() => The<T>() != null && (!(The<T>() is ScriptPopupOk popup) || popup.m_UI_SATATE == ScriptPopupOk.UI_STATE.READY_TOUCH), 5f);
            button(The<T>());
            Run(1f);
        }

        protected static void Run(float seconds)
        {
            Engine.Run(seconds);
        }

        protected static void Back()
        {
            Input.ReleaseKey(KeyCode.Escape);
            Run(1f);
        }

        /// <summary>The texts of the active labels with that name, oldest first.</summary>
        protected static string[] Labels(string name)
        {
            return UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.name == name).Select(l => l.text).ToArray();
        }

        protected static string Label(string name)
        {
            return Labels(name).LastOrDefault();
        }

        /// <summary>Plays the main menu's Play button, then the chapter and stage buttons (counted
        /// from 0 in the order they are shown).</summary>
        protected static void StartStage(int chapter, int stage)
        {
            Tap<SceneMain>(m => m.Show_Tutorial());
            UnityEngine.Object.FindObjectsOfType<ChapterButton>()[chapter].ChapterButtonClick();
            Run(1f);
            UnityEngine.Object.FindObjectsOfType<StageButton>()[stage].OnClicked();
            StepUntil(() => GameManager.GetInstance != null && !SceneController.IsLoading && The<ScriptPopupEyeCatch>() == null);
            Run(0.5f);
        }

        protected static Vector3 ScreenPoint(Vector3 world)
        {
            Vector3 p = world * (GlobalDefine.ScreenHeight / 2f);
            return new Vector3(p.x + GlobalDefine.ScreenWidth / 2f, p.y + GlobalDefine.ScreenHeight / 2f, 0);
        }

        protected static BlockController Piece(int id, BlockController.ControllerType type)
        {
            return UnityEngine.Object.FindObjectsOfType<BlockController>().FirstOrDefault(c => c.Id == id && c.CurrentType == type);
        }

        /// <summary>Drags a piece from the tray so that its first cell lands on the given map cell
        /// (by default the piece's own place), and drops it there.</summary>
        protected static void DragPiece(int id, int mapCell = -1)
        {
            MapData map = GameInfo.CurrentMapData;
            if (mapCell < 0)
            {
                PositionData first = map.GetPieceInfo(id).PositionList[0];
                mapCell = map.GetPosListWithOutTarget(0).FindIndex(p => p.x == first.x && p.y == first.y);
            }
            Vector3 start = ScreenPoint(Piece(id, BlockController.ControllerType.BottomListBlock_Enable).GetComponentsInChildren<HexaBlock>()[0].transform.position);
            UICamera.Press(start);
            Run(0.1f);
            Vector3 cell = ScreenPoint(Piece(id, BlockController.ControllerType.NormalBlock).GetComponentsInChildren<HexaBlock>()[0].transform.position);
            Vector3 target = start + ScreenPoint(UnityEngine.Object.FindObjectsOfType<MapBlock>().First(b => b.BlockId == mapCell).transform.position) - cell;
            UICamera.Drag(target);
            Run(0.1f);
            UICamera.Release(target);
            Run(0.5f);
        }

        /// <summary>Puts every real piece of the stage on its place, and waits for the clear popup (or
        /// the bonus popup before it).</summary>
        protected static void SolveStage()
        {
            MapData map = GameInfo.CurrentMapData;
            foreach (int id in map.GetPieceIdList().Where(id => id != map.FakePieceId))
            {
                DragPiece(id);
            }
            StepUntil(() => The<GameClearPopup>() != null || The<StageBonusPopup>() != null);
            Run(5f);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (GameServer != null) GameServer.Stop();
            Environment.SetEnvironmentVariable("GAME_SERVER_PORT", null);
        }
    }
}
