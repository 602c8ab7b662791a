/*
 * Builds a random puzzle map, seeded from the chapter and stage, as a chain of Unity coroutines.
 * CreateMapByData derives the seed and draws every count from the chapter data. It then runs four
 * steps in a fixed order: base-shape growth, carving of blocked cells, piece placement and growth,
 * and final setup. Only after all four does it hand the MapData to the callback. Every step reads
 * and writes the same MapData grid, so each one works on the cells the previous step left. The two
 * colour lists are instance state: they are refilled at the start of each map and drawn down as
 * pieces are recorded. The long loops yield one frame every sixteen passes, so the outer call has
 * to be driven as a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Because the generators call StartCoroutine, this has to live as a component on a GameObject. The
/// colour lists below carry over between maps made by the same instance until InitPieceColorList
/// resets them.
/// </summary>
public class MapCreator : MonoBehaviour {
    /// <summary>
    /// Max is the exclusive upper bound for the random type draw in CreateMapByData, so any new
    /// shape must go before it. A value with no case in the switch of CreateMapBaseByType grows
    /// nothing and leaves the grid as InitData made it.
    /// </summary>
    public enum MapCreateType_Base {
        LeftStart = 0,
        RightStart,
        CenterStart,
        Decalcomanie_CenterLine,
        Max
    }
    
    /// <summary>
    /// Drawn from by AddPieceInData only after pieceMustFrontColorList is empty. A drawn colour is
    /// removed, so no colour repeats until both lists run dry and InitPieceColorList refills them.
    /// </summary>
    List<int> pieceColorList = new List<int>();    // 중복 x
    /// <summary>
    /// Holds colours 1, 2, 6 and 8 after each reset, so these go to the first four pieces recorded,
    /// in random order. The fake piece, when there is one, is recorded first and takes one of them.
    /// </summary>
    List<int> pieceMustFrontColorList = new List<int>(); // 중복O , 우선 사용!


    public MapCreator() {
    }

    /// <summary>
    /// Runs the whole generation and hands the finished map to the callback. Each step is awaited
    /// in turn with yield return StartCoroutine, so later steps always see the completed grid of
    /// earlier ones.
    /// </summary>
    public IEnumerator CreateMapByData(ChapterList.ChapterMapData data, int stageIndex, Action<MapData> callback) {
        // The seed text has the form Id:Class_Name+stage. For example, chapter 3 with class text
        // "A", name "Forest" and stageIndex 2 gives "3:A_Forest+2". The same chapter and stage
        // give the same text, and so the same seed whenever GetHash returns the same value for it.
        string hashString = data.ParentChapter.Id.ToString();
        hashString += ":";
        hashString += ChapterList.ChapterClassToString(data.ParentChapter.ChapterClass);
        hashString += "_";
        hashString += data.ParentChapter.ChapterName;
        hashString += "+";
        hashString += stageIndex.ToString();
        int seedValue = Net_ST.I.GetHash(hashString);
        // Seeding the global Unity generator makes every Range call below part of one fixed
        // sequence. Adding, removing or reordering a draw changes the maps for existing stages.
        // Generation yields across frames, so any other use of UnityEngine.Random in those frames
        // also advances this same state.
        UnityEngine.Random.InitState(seedValue);
        
        // The integer Range excludes its maximum, hence the +1. MinBlock 5 and MaxBlock 8 give a
        // count from 5 to 8.
        int createNormalBlockCount = UnityEngine.Random.Range(data.MinBlock,data.MaxBlock+1);
        int createBlockedBlockCount = 0;
        // With BlankBlockStage 3, the roll is made from stageIndex 2 onward.
        if(stageIndex >= data.BlankBlockStage - 1) { // BlankBlock은 특정이벤트 스테이지에 생성되며 1개~ BlankBlockMaxCount까지 생성
            // The float Range includes both ends, so a percent of 100 always passes. The draw is
            // still made when the stage is too early, but only in this branch, which keeps later
            // draws tied to the stage.
            if(UnityEngine.Random.Range(0.0f,100f) <= data.BlankBlockPercent) {
                createBlockedBlockCount += UnityEngine.Random.Range(1, data.BlankBlockMaxCount+1);
            }
        }
        
        // The seed column takes a height from MinCenterSize up to MapMaxHeight inclusive. The same
        // value is stored on the map and passed to the base generator.
        int centerBlockCount = UnityEngine.Random.Range(data.MinCenterSize, data.MapMaxHeight + 1);

        MapData map = new MapData();
        map.InitData(data.MapMaxWidth, data.MapMaxHeight);
        map.MapCenterSize = centerBlockCount;

        // The colours must be reset before CreatePieceInMap runs, because AddPieceInData draws
        // from these lists as it records each piece.
        InitPieceColorList();

        // 생성타입을 정한다.
        MapCreateType_Base type = (MapCreateType_Base)UnityEngine.Random.Range(0, (int)MapCreateType_Base.Max);
        
        // Normal + Blanked Block 을 생성한다
        yield return StartCoroutine(CreateMapBaseByType(map, type, createNormalBlockCount + createBlockedBlockCount, centerBlockCount));
        
        // BlankBlock 을 생성한다
        yield return StartCoroutine(CreateBlockedBlockInMap(map, createBlockedBlockCount));

        // Piece counts follow the same inclusive pattern. MinPiece 3 and MaxPiece 5 give 3, 4 or 5
        // real pieces.
        int normalPieceCount = UnityEngine.Random.Range(data.MinPiece, data.MaxPiece + 1);
        int fakePieceBlockCount = 0;
        // This gate matches the blank-block one: it needs stageIndex at least FakePieceStage - 1
        // and a roll at or under FakePiecePercent. The size is 1 to FakePieceMaxBlock extra cells
        // grown from the fake piece's seed cell.
        if(stageIndex >= data.FakePieceStage - 1) {
            if(UnityEngine.Random.Range(0.0f, 100f) <= data.FakePiecePercent) {// 가짜 피스 생성 조건 성공한 경우
                fakePieceBlockCount = UnityEngine.Random.Range(1, data.FakePieceMaxBlock + 1);
            }
        }

        // The fake size is passed separately because the fake region is grown first and then
        // turned back into Base, so the real pieces still cover it.
        yield return StartCoroutine(CreatePieceInMap(map, normalPieceCount, fakePieceBlockCount));

        // This runs after all pieces are recorded, since it walks the piece list that
        // AddPieceInData fills.
        yield return StartCoroutine(AfterMapSetting(map));

        // The callback is the only way the map is returned. With a null callback, the built map is
        // dropped.
        if(callback != null) {
            callback(map);
        }
    }

    ////////////////////////////////////////////////
    ////////////// Private Methods /////////////////
    ////////////////////////////////////////////////
    IEnumerator CreateMapBaseByType(MapData mapData, MapCreateType_Base type, int createBlockCount, int centerBlockCount) {
        // Stored on the map, so later code can tell which shape was used.
        mapData.MapCreateType = type;
        // The seed column counts toward the total. With 20 blocks and a column of 5, 15 are left
        // to grow. A total at or below the column size leaves this at zero or less, and no growth
        // loop runs.
        int lastBlocksCount = createBlockCount - centerBlockCount;
        List<GlobalDefine.Direction> nextDirectionList = null;
        // Declared outside the switch, so in CenterStart the left and right loops share one frame
        // counter.
        int loopWait = 0;
        switch(type) {
            case MapCreateType_Base.LeftStart:
            {
                // Centres the seed column vertically. A height of 7 and a column of 4 start at row
                // 1 and fill rows 1 to 4. An odd leftover puts the extra row below.
                int tStartIdx = (mapData.MapHeight - centerBlockCount) / 2;
                for(int i = 0; i < centerBlockCount; i++) {
                    mapData.SetAt(0, tStartIdx + i, (int)MapData.MapBlockType.Base, GlobalDefine.Direction.This);
                }

                // True when the previous pass placed nothing. It turns off the random skip, and a
                // second empty pass in a row ends growth.
                bool createCheck = false;
                while(lastBlocksCount > 0) {
                    int lastCount = lastBlocksCount;
                    // Cells placed during a pass are also Base, so the scan can grow from them
                    // later in the same pass if it reaches them.
                    for(int x = 0; x < mapData.MapWidth; x++) {
                        for(int y = 0; y < mapData.MapHeight; y++) {
                            if(mapData.CheckDirectionIsType(x, y, GlobalDefine.Direction.This, (int)MapData.MapBlockType.Base) == MapData.CheckReturnType.Checked) {
                                // Beyond the first column each normal cell only grows on about
                                // half the passes, which keeps the spread uneven; after a pass
                                // that placed nothing every cell gets a chance, and a second such
                                // pass ends the loop with the count unmet.
                                if(x > 0 && createCheck == false && UnityEngine.Random.Range(0,2) == 0) {
                                    continue;
                                }
                                // Rows below MapHeight / 2 list RightDown five times against one
                                // RightUp, and the other rows do the reverse. Wherever repeats
                                // survive into the returned list, the random pick below leans that
                                // way.
                                if(y < mapData.MapHeight / 2) {
                                    nextDirectionList = mapData.GetAllDirectionWithType(x, y, new GlobalDefine.Direction[] { GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightDown,
                                        GlobalDefine.Direction.RightDown, GlobalDefine.Direction.RightDown,
                                        GlobalDefine.Direction.RightDown, GlobalDefine.Direction.RightDown },
                                        (int)MapData.MapBlockType.Empty);
                                } else {
                                    nextDirectionList = mapData.GetAllDirectionWithType(x, y, new GlobalDefine.Direction[] { GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightUp,
                                        GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightUp,
                                        GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightDown },
                                        (int)MapData.MapBlockType.Empty);
                                }

                                // Only Empty neighbours are listed, and the counter drops only
                                // when SetAt reports true. A cell whose listed neighbours are all
                                // taken places nothing on this pass.
                                if(nextDirectionList.Count > 0 &&
                                   mapData.SetAt(x, y, (int)MapData.MapBlockType.Base, nextDirectionList[UnityEngine.Random.Range(0, nextDirectionList.Count)]) == true) {
                                    lastBlocksCount--;
                                }
                            }
                        }
                    }

                    if(createCheck == true && lastCount == lastBlocksCount) { // 더 이상 생성 불가 , 무한루프 방지
                        lastBlocksCount = 0;
                    }
                    // Recording whether this pass placed nothing sets up the stall check above for
                    // the next pass.
                    createCheck = (lastCount == lastBlocksCount);

                    // loopWait counts up to 15 and then resets with a one-frame yield, so every
                    // sixteenth pass gives up a frame. Growth itself is unaffected by this.
                    if(loopWait < 15) {
                        loopWait++;
                    } else {
                        loopWait = 0;
                        yield return null;
                    }
                }
            } break;
            // This mirrors LeftStart: it seeds the rightmost column and scans from right to left,
            // and only that column is spared the random skip. It uses the Left directions with the
            // same weighting and the same two-empty-pass stop.
            case MapCreateType_Base.RightStart:
            {
                int tStartIdx = (mapData.MapHeight - centerBlockCount) / 2;
                for(int i = 0; i < centerBlockCount; i++) {
                    mapData.SetAt(mapData.MapWidth - 1, tStartIdx + i, (int)MapData.MapBlockType.Base, GlobalDefine.Direction.This);
                }

                bool createCheck = false;
                while(lastBlocksCount > 0) {
                    int lastCount = lastBlocksCount;
                    for(int x = mapData.MapWidth - 1; x >= 0; x--) {
                        for(int y = 0; y < mapData.MapHeight; y++) {
                            if(mapData.CheckDirectionIsType(x, y, GlobalDefine.Direction.This, (int)MapData.MapBlockType.Base) == MapData.CheckReturnType.Checked) {
                                // Here the column spared the skip is MapWidth - 1, the seed
                                // column, not column 0.
                                if(x < mapData.MapWidth - 1 && createCheck == false && UnityEngine.Random.Range(0,2) == 0) {
                                    continue;
                                }

                                if(y < mapData.MapHeight / 2) {
                                    nextDirectionList = mapData.GetAllDirectionWithType(x, y, new GlobalDefine.Direction[] { GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftDown,
                                        GlobalDefine.Direction.LeftDown, GlobalDefine.Direction.LeftDown,
                                        GlobalDefine.Direction.LeftDown, GlobalDefine.Direction.LeftDown },
                                        (int)MapData.MapBlockType.Empty);
                                } else {
                                    nextDirectionList = mapData.GetAllDirectionWithType(x, y, new GlobalDefine.Direction[] { GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftUp,
                                        GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftUp,
                                        GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftDown },
                                        (int)MapData.MapBlockType.Empty);
                                }

                                if(nextDirectionList.Count > 0 &&
                                   mapData.SetAt(x, y, (int)MapData.MapBlockType.Base, nextDirectionList[UnityEngine.Random.Range(0, nextDirectionList.Count)]) == true) {
                                    lastBlocksCount--;
                                }
                            }
                        }
                    }

                    if(createCheck == true && lastCount == lastBlocksCount) { // 더 이상 생성 불가 , 무한루프 방지
                        lastBlocksCount = 0;
                    }
                    createCheck = (lastCount == lastBlocksCount);

                    if(loopWait < 15) {
                        loopWait++;
                    } else {
                        loopWait = 0;
                        yield return null;
                    }
                }
            } break;
            case MapCreateType_Base.CenterStart:
            {
                // The seed column sits at (MapWidth - 1) / 2, which is column 4 for a width of 9
                // or 3 for a width of 8.
                int checkX = (mapData.MapWidth - 1) / 2;
                int checkY = (mapData.MapHeight - centerBlockCount) / 2;
                for(int i = 0; i < centerBlockCount; i++) {
                    mapData.SetAt(checkX, checkY + i, (int)MapData.MapBlockType.Base, GlobalDefine.Direction.This);
                }
                // Each side gets half of the remaining blocks, and an odd remainder is dropped. 15
                // to grow gives 7 left and 7 right, so the map ends one block short.
                int leftBlockCount = lastBlocksCount / 2;
                int rightBlockCount = lastBlocksCount / 2;
                bool createCheck = false;

                // Left Create
                while(leftBlockCount > 0) {
                    int lastCount = leftBlockCount;
                    // The scan starts at the seed column, so those cells grow leftward as well.
                    for(int x = checkX; x >= 0; x--) {
                        for(int y = 0; y < mapData.MapHeight; y++) {
                            if(mapData.CheckDirectionIsType(x, y, GlobalDefine.Direction.This, (int)MapData.MapBlockType.Base) == MapData.CheckReturnType.Checked) {
                                // Unlike LeftStart and RightStart, no column is spared the random
                                // skip until a pass places nothing.
                                if(createCheck == false && UnityEngine.Random.Range(0, 2) == 0) {
                                    continue;
                                }
                                if(y < mapData.MapHeight / 2) {
                                    nextDirectionList = mapData.GetAllDirectionWithType(x, y, new GlobalDefine.Direction[] { GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftDown,
                                        GlobalDefine.Direction.LeftDown, GlobalDefine.Direction.LeftDown,
                                        GlobalDefine.Direction.LeftDown, GlobalDefine.Direction.LeftDown },
                                        (int)MapData.MapBlockType.Empty);
                                } else {
                                    nextDirectionList = mapData.GetAllDirectionWithType(x, y, new GlobalDefine.Direction[] { GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftUp,
                                        GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftUp,
                                        GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftDown },
                                        (int)MapData.MapBlockType.Empty);
                                }

                                // When a cell off the seed column has no open left diagonal, it
                                // may grow straight up or down instead. Up is offered only if its
                                // RightUp neighbour is Base, and Down only if RightDown is. This
                                // fills in beside existing blocks rather than starting loose arms.
                                if(nextDirectionList.Count <= 0 && x != checkX) {
                                    GlobalDefine.Direction[] extendDirections = null;
                                    bool upCheck = (mapData.CheckDirectionIsType(x, y, GlobalDefine.Direction.RightUp, (int)MapData.MapBlockType.Base) == MapData.CheckReturnType.Checked);
                                    bool downCheck = (mapData.CheckDirectionIsType(x, y, GlobalDefine.Direction.RightDown, (int)MapData.MapBlockType.Base) == MapData.CheckReturnType.Checked);
                                    if(upCheck && downCheck) {
                                        extendDirections = new GlobalDefine.Direction[] { GlobalDefine.Direction.Up, GlobalDefine.Direction.Down };
                                    }else if(upCheck) {
                                        extendDirections = new GlobalDefine.Direction[] { GlobalDefine.Direction.Up };
                                    }else if(downCheck) {
                                        extendDirections = new GlobalDefine.Direction[] { GlobalDefine.Direction.Down };
                                    }
                                    if(extendDirections != null) { // 확장 생성
                                        nextDirectionList = mapData.GetAllDirectionWithType(x, y, extendDirections, (int)MapData.MapBlockType.Empty);
                                    }
                                }
                                if(nextDirectionList.Count > 0 &&
                                   mapData.SetAt(x, y, (int)MapData.MapBlockType.Base, nextDirectionList[UnityEngine.Random.Range(0, nextDirectionList.Count)]) == true) {
                                    leftBlockCount--;
                                }
                            }
                        }
                    }

                    if(createCheck == true && lastCount == leftBlockCount) { // 더 이상 생성 불가 , 무한루프 방지
                        leftBlockCount = 0;
                    }
                    createCheck = (lastCount == leftBlockCount);

                    if(loopWait < 15) {
                        loopWait++;
                    } else {
                        loopWait = 0;
                        yield return null;
                    }
                }

                // Right Create
                createCheck = false;
                // createCheck was cleared just before this loop, so an empty last pass on the left
                // does not cut the right side short. The seed column is scanned again here as the
                // start of the right side.
                while(rightBlockCount > 0) {
                    int lastCount = rightBlockCount;
                    for(int x = checkX; x < mapData.MapWidth; x++) {
                        for(int y = 0; y < mapData.MapHeight; y++) {
                            if(mapData.CheckDirectionIsType(x, y, GlobalDefine.Direction.This, (int)MapData.MapBlockType.Base) == MapData.CheckReturnType.Checked) {
                                if(createCheck == false && UnityEngine.Random.Range(0, 2) == 0) {
                                    continue;
                                }
                                if(y < mapData.MapHeight / 2) {
                                    nextDirectionList = mapData.GetAllDirectionWithType(x, y, new GlobalDefine.Direction[] { GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightDown,
                                        GlobalDefine.Direction.RightDown, GlobalDefine.Direction.RightDown,
                                        GlobalDefine.Direction.RightDown, GlobalDefine.Direction.RightDown },
                                        (int)MapData.MapBlockType.Empty);
                                } else {
                                    nextDirectionList = mapData.GetAllDirectionWithType(x, y, new GlobalDefine.Direction[] { GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightUp,
                                        GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightUp,
                                        GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightDown },
                                        (int)MapData.MapBlockType.Empty);
                                }

                                // This mirrors the left side's fallback: Up needs a Base LeftUp
                                // neighbour and Down needs a Base LeftDown neighbour.
                                if(nextDirectionList.Count <= 0 && x != checkX) {
                                    GlobalDefine.Direction[] extendDirections = null;
                                    bool upCheck = (mapData.CheckDirectionIsType(x, y, GlobalDefine.Direction.LeftUp, (int)MapData.MapBlockType.Base) == MapData.CheckReturnType.Checked);
                                    bool downCheck = (mapData.CheckDirectionIsType(x, y, GlobalDefine.Direction.LeftDown, (int)MapData.MapBlockType.Base) == MapData.CheckReturnType.Checked);
                                    if(upCheck && downCheck) {
                                        extendDirections = new GlobalDefine.Direction[] { GlobalDefine.Direction.Up, GlobalDefine.Direction.Down };
                                    } else if(upCheck) {
                                        extendDirections = new GlobalDefine.Direction[] { GlobalDefine.Direction.Up };
                                    } else if(downCheck) {
                                        extendDirections = new GlobalDefine.Direction[] { GlobalDefine.Direction.Down };
                                    }
                                    if(extendDirections != null) { // 확장 생성
                                        nextDirectionList = mapData.GetAllDirectionWithType(x, y, extendDirections, (int)MapData.MapBlockType.Empty);
                                    }
                                }
                                if(nextDirectionList.Count > 0 &&
                                   mapData.SetAt(x, y, (int)MapData.MapBlockType.Base, nextDirectionList[UnityEngine.Random.Range(0, nextDirectionList.Count)]) == true) {
                                    rightBlockCount--;
                                }
                            }
                        }
                    }

                    if(createCheck == true && lastCount == rightBlockCount) { // 더 이상 생성 불가 , 무한루프 방지
                        rightBlockCount = 0;
                    }
                    createCheck = (lastCount == rightBlockCount);

                    if(loopWait < 15) {
                        loopWait++;
                    } else {
                        loopWait = 0;
                        yield return null;
                    }
                }
            } break;
            case MapCreateType_Base.Decalcomanie_CenterLine:
            {
                // The seed column is placed as in CenterStart, and this column is the mirror line
                // for the copy at the end.
                int checkX = (mapData.MapWidth - 1) / 2;
                int checkY = (mapData.MapHeight - centerBlockCount) / 2;
                for(int i = 0; i < centerBlockCount; i++) {
                    mapData.SetAt(checkX, checkY + i, (int)MapData.MapBlockType.Base, GlobalDefine.Direction.This);
                }
                // Only half the remaining blocks are grown here, because the mirror copy below
                // roughly doubles them. 15 to grow gives 7 on the right.
                int halfOfCreateCount = lastBlocksCount / 2;

                bool createCheck = false;
                while(halfOfCreateCount > 0) {
                    int lastCount = halfOfCreateCount;
                    // The scan covers columns checkX up to 2 * checkX - 1. A width of 9 gives
                    // columns 4 to 7 with seed column 4.
                    for(int x = checkX; x - checkX < checkX; x++) {
                        for(int y = 0; y < mapData.MapHeight; y++) {
                            if(mapData.CheckDirectionIsType(x, y, GlobalDefine.Direction.This, (int)MapData.MapBlockType.Base) == MapData.CheckReturnType.Checked) {
                                if(createCheck == false && UnityEngine.Random.Range(0, 2) == 0) {
                                    continue;
                                }

                                // Growth goes only rightward, with no row weighting. Off the seed
                                // column, it falls back to Up or Down with no neighbour condition.
                                nextDirectionList = mapData.GetAllDirectionWithType(x, y, new GlobalDefine.Direction[] { GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightDown }, (int)MapData.MapBlockType.Empty);
                                    
                                if(nextDirectionList.Count <= 0 && x != checkX) {
                                    nextDirectionList = mapData.GetAllDirectionWithType(x, y, new GlobalDefine.Direction[] { GlobalDefine.Direction.Up, GlobalDefine.Direction.Down },
                                        (int)MapData.MapBlockType.Empty);
                                }

                                if(nextDirectionList.Count > 0 &&
                                   mapData.SetAt(x, y, (int)MapData.MapBlockType.Base, nextDirectionList[UnityEngine.Random.Range(0, nextDirectionList.Count)]) == true) {
                                    halfOfCreateCount--;
                                }
                            }
                        }
                    }

                    if(createCheck == true && lastCount == halfOfCreateCount) { // 더 이상 생성 불가 , 무한루프 방지
                        halfOfCreateCount = 0;
                    }
                    createCheck = (lastCount == halfOfCreateCount);

                    if(loopWait < 15) {
                        loopWait++;
                    } else {
                        loopWait = 0;
                        yield return null;
                    }
                }
              
                // Each column left of the line is overwritten, Empty cells included, with its
                // mirror image at checkX + (checkX - x). With checkX 4, column 0 copies column 8
                // and column 3 copies column 5.
                for(int x = 0; x < checkX; x++) {
                    for(int y = 0; y < mapData.MapHeight; y++) {
                        // The cell's value is written with direction This, so the copy sets that
                        // cell itself and not a neighbour.
                        mapData.SetAt(x, y, mapData.GetAt(checkX + (checkX - x), y, GlobalDefine.Direction.This), GlobalDefine.Direction.This);
                    }
                }
            } break;
        }
    }

    /// <summary>
    /// Carves blockCount Blocked cells out of the grown base. It then seals any Empty cell that is
    /// fully enclosed. The base was grown with these cells included, so carving brings the Base
    /// count back toward the normal block count.
    /// </summary>
    IEnumerator CreateBlockedBlockInMap(MapData mapData, int blockCount) {
        // This is a snapshot of Base cells taken once. Each pick removes its cell, so no cell is
        // tried twice. When the list runs out, the remaining count is logged and dropped.
        List<PositionData> blockList = mapData.GetPosListWithTarget((int)MapData.MapBlockType.Base);

        int loopWait = 0;
        while(blockCount > 0) {
            if(blockList.Count <= 0) {
                Debug.LogError("All Blocks Cant Make any Blocked Block!!");
                break;
            }
            // The map itself is read live, so cells already turned Blocked lower the neighbour
            // counts seen by later candidates.
            int targetIdx = UnityEngine.Random.Range(0, blockList.Count);
            PositionData targetPos = blockList[targetIdx];
            blockList.RemoveAt(targetIdx);

            List<GlobalDefine.Direction> directionList = mapData.GetAllDirectionWithType(targetPos.x, targetPos.y,
                new GlobalDefine.Direction[] { GlobalDefine.Direction.Up, GlobalDefine.Direction.Down,
                GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftDown,
                GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightDown }, (int)MapData.MapBlockType.Base);
            // The frame yield comes before the checks, so attempts that are rejected also count
            // toward it.
            if(loopWait < 15) {
                loopWait++;
            } else {
                loopWait = 0;
                yield return null;
            }
            // A cell needs at least three Base neighbours out of six, so edge and tip cells are
            // never carved.
            if(directionList.Count <= 2) { // 부분적으로 blank가 있으면 안되므로 주변방향을 체크한다.
                continue;
            }
            // Turning the cell Blocked would leave each Base neighbour one neighbour fewer. If any
            // neighbour already has fewer than three, the cell is skipped. This stops a neighbour
            // from dropping to two or fewer.
            bool allCheckResult = false;
            foreach(GlobalDefine.Direction direct in directionList) {
                int targetPosX = targetPos.x;
                int targetPosY = targetPos.y;
                GlobalDefine.MakePosToDirection(ref targetPosX, ref targetPosY, direct);
                List<GlobalDefine.Direction> checkDirect = mapData.GetAllDirectionWithType(targetPosX, targetPosY, GlobalDefine.GetNearDirectionValue(GlobalDefine.Direction.This), (int)MapData.MapBlockType.Base);
                if(checkDirect.Count < 3) { // 2개 이하로 blank로 인해 이미 설치되있는 경우
                    allCheckResult = true;
                    break;
                }
            }
            if(allCheckResult) {
                continue;
            }
            // Only a successful carve uses up the count. Rejected candidates just shrink the list.
            mapData.SetAt(targetPos.x, targetPos.y, (int)MapData.MapBlockType.Blocked, GlobalDefine.Direction.This);
            blockCount--;
        }
        //특정 노말 블럭의 주변방향이 모두 블럭으로 막혔으면 BlindedBlock 으로 변경
        blockList = mapData.GetPosListWithTarget((int)MapData.MapBlockType.Empty);
        // Empty cells outside the shape are checked too, but only one whose near neighbours are
        // all Base is sealed.
        foreach(PositionData pos in blockList) {
            List<GlobalDefine.Direction> directionList = mapData.GetAllDirectionWithType(pos.x, pos.y, GlobalDefine.GetNearDirectionValue(GlobalDefine.Direction.This), (int)MapData.MapBlockType.Base);
            if(directionList.Count >= 6) { // 6개의 주변방향 모두 blank인 경우
                mapData.SetAt(pos.x, pos.y, (int)MapData.MapBlockType.Blocked, GlobalDefine.Direction.This);
            }
        }
    }

    /// <summary>
    /// Picks a fake-piece region first if asked, then seeds each real piece apart from the others.
    /// It grows all real pieces together until every reachable Base cell belongs to one, and
    /// records each piece with a colour.
    /// </summary>
    IEnumerator CreatePieceInMap(MapData mapData, int pieceCreateCount, int createFakePieceSize) {
        List<PositionData> blockList = null;
        int loopWait = 0;
        List<GlobalDefine.Direction> randomDirectList = null;

        // Real piece ids run from 1 to the count, so 4 pieces give ids 1, 2, 3 and 4.
        List<int> pieceIdList = Enumerable.Range(1, pieceCreateCount).ToList();
        // 가짜 피스부터 생성
        if(createFakePieceSize > 0) {
            blockList = mapData.GetPosListWithTarget((int)MapData.MapBlockType.Base);
            // An extra id is added and one id is drawn at random for the fake piece. With 4 pieces
            // the list becomes 1 to 5, and drawing 2 leaves the real ids as 1, 3, 4 and 5, so the
            // fake id can be any position in the range.
            pieceIdList.Add(pieceCreateCount+1);
            int fakePieceId = pieceIdList[UnityEngine.Random.Range(0, pieceIdList.Count)];
            pieceIdList.Remove(fakePieceId);

            // The fake piece starts from one random Base cell and then spreads outward into
            // neighbouring Base cells.
            PositionData targetPos = blockList[UnityEngine.Random.Range(0, blockList.Count)];
            mapData.SetAt(targetPos.x, targetPos.y, fakePieceId, GlobalDefine.Direction.This);

            // There are no real pieces yet, so the piece cells found here are all the fake one.
            // Each pass lets every fake cell try to grow with a coin flip. The count is checked
            // only between passes, so one pass can add more cells than requested.
            while(createFakePieceSize > 0) {
                for(int x = 0; x < mapData.MapWidth; x++) {
                    for(int y = 0; y < mapData.MapHeight; y++) {
                        if((UnityEngine.Random.Range(0,2) == 1) &&
                            mapData.CheckDirectionIsType(x,y, GlobalDefine.Direction.This, (int)MapData.MapBlockType.AnyPieceBlocks) == MapData.CheckReturnType.Checked) {
                            randomDirectList = mapData.GetAllDirectionWithType(x, y, new GlobalDefine.Direction[] { GlobalDefine.Direction.Up, GlobalDefine.Direction.Down,
                                GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftDown,
                                GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightDown }, (int)MapData.MapBlockType.Base);
                            if(randomDirectList.Count <= 0) {
                                continue;
                            }
                            // SetAt writes the fake id into the chosen neighbour. That neighbour
                            // is then a piece cell that later cells in the same scan can grow
                            // from.
                            if(mapData.SetAt(x, y, fakePieceId, randomDirectList[UnityEngine.Random.Range(0, randomDirectList.Count)]) == true) {
                                createFakePieceSize--;
                            }
                        }

                    }
                }
                if(loopWait < 15) {
                    loopWait++;
                } else {
                    loopWait = 0;
                    yield return null;
                }
            }

            // The fake piece is recorded with its cells and a colour before those cells are
            // cleared, so its shape stays in the piece data.
            AddPieceInData(mapData, fakePieceId);

            // Its cells go back to Base so the real pieces grow over that area. The map keeps only
            // the id, in FakePieceId.
            blockList = mapData.GetPosListWithTarget(fakePieceId);
            foreach(PositionData pos in blockList) {
                mapData.SetAt(pos.x, pos.y, (int)MapData.MapBlockType.Base, GlobalDefine.Direction.This);
            }
            mapData.FakePieceId = fakePieceId;
        }else {
            // -1 marks a map without a fake piece.
            mapData.FakePieceId = -1;
        }

        // 생성 시작점을 찾는다....
        blockList = mapData.GetPosListWithTarget((int)MapData.MapBlockType.Base);
        List<GlobalDefine.Direction> pieceStartCheckList = null;
        loopWait = 0;
        // Once the candidate list has run out, this switches off both placement checks for all
        // remaining pieces.
        bool cannotCreateMorePieceStartPoint = false;
        // The candidate list is shared by all pieces, so a cell rejected for one piece is not
        // tried again for the next until the list is refilled.
        foreach(int pieceId in pieceIdList) {
            while(true) {
                // Running out refills the list with every Base cell and sets the flag, so the next
                // pick is always accepted even if it touches another piece.
                if(blockList.Count <= 0) {
                    Debug.LogError("Cannot Create More Piece!!!!");
                    blockList = mapData.GetPosListWithTarget((int)MapData.MapBlockType.Base);
                    cannotCreateMorePieceStartPoint = true;
                }
                int targetIdx = UnityEngine.Random.Range(0, blockList.Count);
                PositionData targetPos = blockList[targetIdx];
                blockList.RemoveAt(targetIdx);

                if(loopWait < 15) {
                    loopWait++;
                } else {
                    loopWait = 0;
                    yield return null;
                }

                if(cannotCreateMorePieceStartPoint == false) { // 생성가능한 공간을 찾는경우
                    pieceStartCheckList = mapData.GetAllDirectionWithType(targetPos.x, targetPos.y,
                        new GlobalDefine.Direction[] { GlobalDefine.Direction.Up, GlobalDefine.Direction.Down,
                        GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftDown,
                        GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightDown }, (int)MapData.MapBlockType.AnyPieceBlocks);
                    if(pieceStartCheckList.Count >= 1) { // 다른 피스와 붙어있으면 안됨
                        continue;
                    }
                    pieceStartCheckList = mapData.GetAllDirectionWithType(targetPos.x, targetPos.y,
                        new GlobalDefine.Direction[] { GlobalDefine.Direction.Up, GlobalDefine.Direction.Down,
                        GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftDown,
                        GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightDown }, (int)MapData.MapBlockType.Base);
                    // A start cell with one or no Base neighbours is rejected, so each piece
                    // begins where it has room to grow.
                    if(pieceStartCheckList.Count <= 1) { // 공간폭
                        continue;
                    }
                }
                mapData.SetAt(targetPos.x, targetPos.y, pieceId, GlobalDefine.Direction.This);

                break;
            }
        }

        loopWait = 0;
        List<PositionData> nextLoopList = new List<PositionData>();
        // The frontier starts as every piece cell, one per real piece, since the fake cells were
        // cleared back to Base.
        blockList = mapData.GetPosListWithTarget((int)MapData.MapBlockType.AnyPieceBlocks); // this : pieceData
        while(blockList.Count > 0) {
            

            foreach(PositionData pos in blockList) {
                // This re-checks the cell, because a frontier entry is only ever added as a piece
                // cell.
                if(mapData.CheckDirectionIsType(pos.x, pos.y, GlobalDefine.Direction.This, (int)MapData.MapBlockType.AnyPieceBlocks) == MapData.CheckReturnType.Checked) {
                    randomDirectList = mapData.GetAllDirectionWithType(pos.x, pos.y, new GlobalDefine.Direction[] { GlobalDefine.Direction.Up, GlobalDefine.Direction.Down,
                        GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftDown,
                        GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightDown }, (int)MapData.MapBlockType.Base);
                    if(randomDirectList.Count >= 1) {
                        GlobalDefine.Direction direct = randomDirectList[UnityEngine.Random.Range(0, randomDirectList.Count)];
                        // The cell's own id is written into the chosen Base neighbour, so that
                        // neighbour joins the same piece.
                        if(mapData.SetAt(pos.x, pos.y, mapData.GetAt(pos.x, pos.y, GlobalDefine.Direction.This), direct) == true) {
                            int x = pos.x;
                            int y = pos.y;
                            GlobalDefine.MakePosToDirection(ref x, ref y, direct);
                            nextLoopList.Add(new PositionData(x, y));

                            // A cell that saw two or more Base neighbours stays on the frontier
                            // and keeps claiming until at most one was open. The growth ends once
                            // a round adds nothing to the next frontier.
                            if(randomDirectList.Count >= 2) { // 아직 생성이 끝나지 않았으면 다시한번 생성시켜준다.
                                nextLoopList.Add(pos);
                            }
                        }
                    }
                }
            }
            // The next round uses only the cells gained or kept in this round, so pieces grow one
            // cell layer per round and take turns.
            blockList.Clear();
            foreach(PositionData pos in nextLoopList) {
                blockList.Add(pos);
            }
            nextLoopList.Clear();
            if(loopWait < 15) {
                loopWait++;
            } else {
                loopWait = 0;
                yield return null;
            }
        }

        // pieceData를 mapData에 입력
        foreach(int pieceId in pieceIdList) {
            // Real pieces are recorded only after growth ends, so each one gets its full cell
            // list. Colours are drawn in pieceIdList order.
            AddPieceInData(mapData, pieceId);
        }
    }

    /// <summary>
    /// Gives a piece one colour and attaches the cells that currently hold its id. This means it
    /// must be called while those cells still carry the id.
    /// </summary>
    void AddPieceInData(MapData mapData, int pieceId) {
        // When there are more pieces than colours, both lists are refilled after the error, so
        // colours start repeating from there.
        if(pieceMustFrontColorList.Count <= 0 && pieceColorList.Count <= 0) {
            Debug.LogError("Piece Count >> Color Count !! Check Colors");
            InitPieceColorList();
        }

        int blockColor = -1;
        // Priority colours are used up first, and only then does the general pool supply colours.
        if(pieceMustFrontColorList.Count > 0) {
            blockColor = pieceMustFrontColorList[UnityEngine.Random.Range(0, pieceMustFrontColorList.Count)];
            pieceMustFrontColorList.Remove(blockColor);
        } else {
            blockColor = pieceColorList[UnityEngine.Random.Range(0, pieceColorList.Count)];
            pieceColorList.Remove(blockColor);
        }
        // The colour int is cast straight to BlockColor, so list values must stay valid enum
        // values.
        PieceData pieceData = new PieceData(pieceId, (GlobalDefine.BlockColor)blockColor);
        // These are the cells that hold pieceId at this moment. For the fake piece, that is before
        // they are reset to Base.
        pieceData.AddPosition(mapData.GetPosListWithTarget(pieceId));
        mapData.AddPieceInfo(pieceId, pieceData);
    }

    /// <summary>
    /// Splits the usable colours into the priority four and the rest. For example, if
    /// Useable_Color_Max were 10, the pool would be 0, 3, 4, 5, 7 and 9.
    /// </summary>
    void InitPieceColorList() {
        pieceColorList = Enumerable.Range(0, (int)GlobalDefine.BlockColor.Useable_Color_Max).ToList<int>();
        pieceColorList.Remove(1);
        pieceColorList.Remove(2);
        pieceColorList.Remove(6);
        pieceColorList.Remove(8);

        // The priority list is cleared and refilled here, which also covers a reset after a
        // shortage in AddPieceInData.
        pieceMustFrontColorList.Clear();
        pieceMustFrontColorList.Add(1);
        pieceMustFrontColorList.Add(2);
        pieceMustFrontColorList.Add(6);
        pieceMustFrontColorList.Add(8);
    }

    /// <summary>
    /// Runs the finishing calls in order: the map centre first, then each recorded piece's
    /// positions, then the bottom plate coroutine, which is awaited.
    /// </summary>
    IEnumerator AfterMapSetting(MapData mapData) {
        // This runs before the pieces are normalised, in case the later steps read the centre.
        mapData.CalcMapCenterPos();
        foreach(int pieceId in mapData.GetPieceIdList()) {
            mapData.GetPieceInfo(pieceId).MakeAllPositionNormalize();
        }

        // Waiting here keeps the callback in CreateMapByData from firing until the plate step has
        // finished.
        yield return StartCoroutine(mapData.MakeBottomPiecePlate());
    }
}
