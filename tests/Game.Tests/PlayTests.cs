/*
 * Plays the first stage of chapter 1 from the main menu. The test checks the stage counter, the
 * map name and one enabled bottom-list block per piece. It then solves the stage, expects three
 * stars and one stored clear, and uses Next to reach stage 2.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlayTests : GameTest
    {
        [Fact]
        public void A_first_stage_is_played_from_the_main_menu_to_the_next_stage()
        {
            Boot();
            Assert.Equal("0/8000", Label("m_stage_now"));

            StartStage(0, 0);
            Assert.Equal("Chapter 1 - 1", Label("m_MapNameObject"));
            Assert.Equal(GameInfo.CurrentMapData.GetPieceIdList().Count, UnityEngine.Object.FindObjectsOfType<BlockController>().Count(c => c.CurrentType == BlockController.ControllerType.BottomListBlock_Enable));

            SolveStage();
            Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == "Star"));
            Assert.Equal(1, PlayerInfo.GetClearCount(1));

            Tap<GameClearPopup>(p => p.OnNextButton());
            StepUntil(() => Label("m_MapNameObject") == "Chapter 1 - 2");
        }
    }
}
