/*
 * Checks map generation by running MapCreator.CreateMapByData as a coroutine on a fresh GameObject
 * and stepping frames until its callback hands over a MapData. Maps are compared as grids read
 * through GetAt. This lets the tests check that a chapter and stage always give the same layout
 * and that piece cells and plate cells match the piece info. They also check that blank blocks and
 * fake pieces start at the stages the chapter data names.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MapCreatorTests : Harness
    {
        /// <summary>
        /// Stages are counted from 1, while GetMapData takes a 0-based index, hence stage - 1.
        /// </summary>
        static MapData Generate(ChapterList.Chapter chapter, int stage)
        {
            return Generate(chapter.GetMapData(stage - 1), stage);
        }

        static MapData Generate(ChapterList.ChapterMapData data, int stage)
        {
            // Each call makes a new MapCreator, so nothing carries over between generations. The
            // callback sets map, and StepUntil runs frames until it is non-null.
            var creator = new GameObject("MapCreator").AddComponent<MapCreator>();
            MapData map = null;
            creator.StartCoroutine(creator.CreateMapByData(data, stage, result => map = result));
            StepUntil(() => map != null);
            return map;
        }

        /// <summary>
        /// Copies the map into a plain 2D array so xUnit can compare two maps cell by cell.
        /// </summary>
        static int[,] Cells(MapData map)
        {
            var cells = new int[map.MapWidth, map.MapHeight];
            for (int x = 0; x < map.MapWidth; x++)
                for (int y = 0; y < map.MapHeight; y++)
                    cells[x, y] = map.GetAt(x, y);
            return cells;
        }

        [Fact]
        public void A_stage_map_repeats_and_fills_every_cell_with_a_piece_or_a_hole()
        {
            var chapter = ChapterList.GetChapter(41);
            MapData map = Generate(chapter, 3), again = Generate(chapter, 3);

            // Stage 3 generated twice must give identical cells and piece colours, while stage 4
            // must differ, so the stage number decides the layout.
            Assert.Equal(Cells(map), Cells(again));
            Assert.Equal(map.GetPieceIdList().Select(id => map.GetPieceInfo(id).PieceColor),
                again.GetPieceIdList().Select(id => again.GetPieceInfo(id).PieceColor));
            Assert.NotEqual(Cells(map), Cells(Generate(chapter, 4)));

            // Index 2 is the data that Generate used for stage 3.
            var data = chapter.GetMapData(2);
            Assert.InRange(map.GetPieceIdList().Count, data.MinPiece, data.MaxPiece);
            // No cell may be left at -1, and each piece's position count must equal the number of
            // cells marked with its id.
            Assert.Empty(map.GetPosListWithTarget(-1));
            foreach (int id in map.GetPieceIdList())
            {
                Assert.Equal(map.GetPieceInfo(id).PositionList.Count, map.GetPosListWithTarget(id).Count);
            }
            // Stage 3 is before the chapter's blank-block stage: the only blocked cells are holes
            // closed in on all six sides.
            foreach (var pos in map.GetPosListWithTarget(-2))
            {
                var around = GlobalDefine.GetNearDirectionValue(GlobalDefine.Direction.This);
                Assert.All(around, d => Assert.Equal(MapData.CheckReturnType.Empty, map.CheckDirectionIsType(pos.x, pos.y, d, 0)));
            }

            // The bottom plate marks each piece's cells with its id, so counting that id in the
            // flattened plate must give the piece's size.
            int[,] plate = map.MapBottomPiecePlateInfo;
            foreach (int id in map.GetPieceIdList())
            {
                Assert.Equal(map.GetPieceInfo(id).PositionList.Count, plate.Cast<int>().Count(v => v == id));
            }
        }

        [Fact]
        public void Blank_blocks_and_the_fake_piece_appear_only_from_their_stages()
        {
            var chapter = ChapterList.GetChapter(61);
            var data = chapter.GetMapData(0);
            // early covers stages 1 to BlankBlockStage - 2; for example, BlankBlockStage 12 gives
            // stages 1 to 10. late covers ten stages starting at FakePieceStage.
            var early = Enumerable.Range(1, data.BlankBlockStage - 2).Select(s => Generate(chapter, s)).ToList();
            var late = Enumerable.Range(data.FakePieceStage, 10).Select(s => Generate(chapter, s)).ToList();

            Assert.All(early, m => Assert.False(m.HasFakePiece));
            Assert.Contains(late, m => m.HasFakePiece);
            // At least one late map must have more -2 cells than the most any early map has.
            Assert.Contains(late, m => m.GetPosListWithTarget(-2).Count > early.Max(e => e.GetPosListWithTarget(-2).Count));
        }

        [Fact]
        public void A_map_asking_for_more_cells_than_its_start_side_can_reach_still_finishes()
        {
            // Twenty-five blocks are demanded within a 5 by 5 limit, with stage 99 keeping fake
            // pieces and blank blocks out. All twelve stages must still finish, and both start
            // sides must occur among them.
            var data = new ChapterList.ChapterMapData { ParentChapter = ChapterList.GetChapter(1), MinBlock = 25, MaxBlock = 25, MinCenterSize = 1, MapMaxWidth = 5, MapMaxHeight = 5, MinPiece = 2, MaxPiece = 2, FakePieceStage = 99, BlankBlockStage = 99 };
            var types = Enumerable.Range(1, 12).Select(s => Generate(data, s).MapCreateType).ToList();

            Assert.Contains(MapCreator.MapCreateType_Base.LeftStart, types);
            Assert.Contains(MapCreator.MapCreateType_Base.RightStart, types);
        }
    }
}
