/*
 * Holds a generated map as a grid of ints, where 0 is empty, -1 and -2 mark base and blocked
 * cells, and positive values are piece ids, along with a dictionary of pieces by id. InitData must
 * run first to size the grid. Cell queries take an optional direction, which
 * GlobalDefine.MakePosToDirection applies to shift the position before the check.
 * MakeBottomPiecePlate is a coroutine that packs every registered piece onto a separate plate,
 * growing and finally trimming that plate, and uses PieceData.IsCanPieceInsertHere to find free
 * spots.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapData
{
    /// <summary>
    /// Empty is 0. AnyPieceBlocks is never stored in the grid; passed as a type, it matches every
    /// positive cell.
    /// </summary>
    public enum MapBlockType { Empty, Base = -1, Blocked = -2, AnyPieceBlocks = -3, }
    /// <summary>
    /// Limit means out of bounds, Checked a match, and Empty a mismatch.
    /// </summary>
    public enum CheckReturnType { Limit, Checked, Empty, }

    private int[,] m_mapArray;
    private int m_width = -1, m_height = -1;

    private float m_centerX, m_centerY;

    private Dictionary<int, PieceData> m_pieceDic;
    /// <summary>
    /// Starts as 20 columns by 9 rows in InitData; MakeBottomPiecePlate replaces it with grown and
    /// then trimmed copies.
    /// </summary>
    private int[,] m_bottomPiecePlate;

    public MapData()
    {
        MapCenterSize = 0;
        FakePieceId = -1;
        MapCreateType = MapCreator.MapCreateType_Base.Max;
    }


    public int MapWidth { get { return m_width; } }
    public int MapHeight { get { return m_height; } }

    public float MapCenterX { get { return m_centerX; } }
    public float MapCenterY { get { return m_centerY; } }

    public int MapCenterSize { get; set; }

    /// <summary>
    /// -1 means no fake piece, and the constructor sets that.
    /// </summary>
    public bool HasFakePiece { get { return FakePieceId != -1; } }
    public int FakePieceId { get; set; }

    public MapCreator.MapCreateType_Base MapCreateType { get; set; }

    public int[,] MapBottomPiecePlateInfo { get { return m_bottomPiecePlate; } }



    /// <summary>
    /// Allocates a fresh zeroed grid and a fresh piece dictionary, so earlier map content and
    /// pieces are dropped.
    /// </summary>
    public void InitData(int mapWidth, int mapHeight)
    {
        m_mapArray = new int[mapWidth, mapHeight];
        for (int i = 0; i < m_width; i++)
        {
            for (int j = 0; j < m_height; j++)
            {
                m_mapArray[i, j] = 0;
            }
        }

        m_width = mapWidth;
        m_height = mapHeight;

        m_pieceDic = new Dictionary<int, PieceData>();

        m_bottomPiecePlate = new int[20, 9];
    }

    /// <summary>
    /// Has no bounds check, so the shifted position must lie inside the grid.
    /// </summary>
    public int GetAt(int x, int y, GlobalDefine.Direction direct = GlobalDefine.Direction.This)
    {
        if (GlobalDefine.Direction.This != direct)
            GlobalDefine.MakePosToDirection(ref x, ref y, direct);

        return m_mapArray[x, y];
    }

    public bool SetAt(int xPos, int yPos, int to = (int)MapBlockType.Empty, GlobalDefine.Direction direct = GlobalDefine.Direction.This)
    {
        if (GlobalDefine.Direction.This != direct)
            GlobalDefine.MakePosToDirection(ref xPos, ref yPos, direct);

        // Out-of-range writes are refused and reported by returning false.
        if (CheckReturnType.Limit == CheckDirectionIsType(xPos, yPos))
            return false;

        m_mapArray[xPos, yPos] = to;
        return true;
    }

    public List<int> GetPieceIdList()
    {
        return m_pieceDic.Keys.ToList();
    }

    public PieceData GetPieceInfo(int id)
    {
        if (!m_pieceDic.ContainsKey(id))
        {
            Debug.LogError("Nowhere ID!!");
            return null;
        }
        return m_pieceDic[id];
    }

    /// <summary>
    /// A duplicate id is ignored, and the first piece stays registered.
    /// </summary>
    public void AddPieceInfo(int id, PieceData info)
    {
        if (!m_pieceDic.ContainsKey(id))
            m_pieceDic.Add(id, info);
    }

    /// <summary>
    /// Serves both as a bounds test (Limit) and a content test; with the default type it checks for
    /// an empty cell.
    /// </summary>
    public CheckReturnType CheckDirectionIsType(int xPos, int yPos, GlobalDefine.Direction direct = GlobalDefine.Direction.This, int type = (int)MapBlockType.Empty)
    {
        if (GlobalDefine.Direction.This != direct)
            GlobalDefine.MakePosToDirection(ref xPos, ref yPos, direct);

        if (0 > xPos || xPos >= m_width || 0 > yPos || yPos >= m_height)
            return CheckReturnType.Limit;

        if ((int)MapBlockType.AnyPieceBlocks == type)
        {
            return (m_mapArray[xPos, yPos] > 0) ? CheckReturnType.Checked : CheckReturnType.Empty;
        }
        return (m_mapArray[xPos, yPos] == type) ? CheckReturnType.Checked : CheckReturnType.Empty;
    }

    /// <summary>
    /// Scans column by column; AnyPieceBlocks collects every cell holding a piece.
    /// </summary>
    public List<PositionData> GetPosListWithTarget(int targetBlockType)
    {
        var posList = new List<PositionData>();
        for (int i = 0; i < m_width; i++)
        {
            for (int j = 0; j < m_height; j++)
            {
                if ((int)MapBlockType.AnyPieceBlocks == targetBlockType)
                {
                    if (m_mapArray[i, j] > 0)
                        posList.Add(new PositionData(i, j));
                }
                else
                {
                    if (m_mapArray[i, j] == targetBlockType)
                        posList.Add(new PositionData(i, j));
                }
            }
        }
        return posList;
    }

    /// <summary>
    /// Complement of GetPosListWithTarget: the default returns all non-empty cells, and
    /// AnyPieceBlocks returns every cell without a piece.
    /// </summary>
    public List<PositionData> GetPosListWithOutTarget(int targetBlockType = (int)MapBlockType.Empty)
    {
        var posList = new List<PositionData>();
        for (int i = 0; i < m_width; i++)
        {
            for (int j = 0; j < m_height; j++)
            {
                if ((int)MapBlockType.AnyPieceBlocks == targetBlockType)
                {
                    if (m_mapArray[i, j] <= 0)
                        posList.Add(new PositionData(i, j));
                }
                else
                {
                    if (m_mapArray[i, j] != targetBlockType)
                        posList.Add(new PositionData(i, j));
                }
            }
        }
        return posList;
    }

    /// <summary>
    /// Neighbours out of range come back as Limit and are left out.
    /// </summary>
    public List<GlobalDefine.Direction> GetAllDirectionWithType(int xPos, int yPos, GlobalDefine.Direction[] targetDirect, int type)
    {
        List<GlobalDefine.Direction> directs = new List<GlobalDefine.Direction>();

        foreach (GlobalDefine.Direction i in targetDirect)
        {
            if (CheckDirectionIsType(xPos, yPos, i, type) == CheckReturnType.Checked)
                directs.Add(i);
        }

        return directs;
    }

    /// <summary>
    /// Centre of the bounding box of all non-empty cells. Cells filled in columns 2 to 6 and rows 1
    /// to 3 give (4, 2). An all-empty grid leaves min at (width, height) and max at (0, 0), giving
    /// the grid's own midpoint.
    /// </summary>
    public void CalcMapCenterPos()
    {
        // Anonymous types are read-only, so each bound is updated by building a new instance.
        var min = new { x = m_width, y = m_height };
        var max = new { x = 0, y = 0 };

        for (int i = 0; i < m_width; i++)
        {
            for (int j = 0; j < m_height; j++)
            {
                if (CheckReturnType.Checked == CheckDirectionIsType(i, j))
                    continue;

                if (i < min.x)
                    min = new { x = i, y = min.y };
                if (max.x < i)
                    max = new { x = i, y = max.y };
                if (j < min.y)
                    min = new { x = min.x, y = j };
                if (max.y < j)
                    max = new { x = max.x, y = j };
            }
        }

        m_centerX = (min.x + max.x) * 0.5f;
        m_centerY = (min.y + max.y) * 0.5f;
    }

    /// <summary>
    /// Takes pieces in random order and puts each at the first spot IsCanPieceInsertHere allows,
    /// scanning row by row and then by column. If nothing fits, the plate grows by one column and
    /// one row and the scan repeats. Only the plate changes; the map grid is untouched.
    /// </summary>
    public IEnumerator MakeBottomPiecePlate()
    {
        int loopWait = 0;

        int listWidth = m_bottomPiecePlate.GetLength(0), listHeight = m_bottomPiecePlate.GetLength(1);

        for (int i = 0; i < listWidth; i++)
            for (int j = 0; j < listHeight; j++)
                m_bottomPiecePlate[i, j] = 0;

        var pieceIdList = m_pieceDic.Keys.ToList();
        while (pieceIdList.Count > 0)
        {
            // Random.Range with ints excludes the upper bound, so any remaining id can be chosen.
            int targetPieceId = pieceIdList[Random.Range(0, pieceIdList.Count)];
            pieceIdList.Remove(targetPieceId);

            PieceData targetPiece = m_pieceDic[targetPieceId];

            while (true)
            {
                bool isInserted = false;

                // Re-read on every pass because a failed pass replaces the plate with a larger
                // one.
                listWidth = m_bottomPiecePlate.GetLength(0); listHeight = m_bottomPiecePlate.GetLength(1);
                for (int yPos = 0; yPos < listHeight && !isInserted; yPos++)
                {
                    for (int xPos = 0; xPos < listWidth && !isInserted; xPos++)
                    {
                        if (targetPiece.IsCanPieceInsertHere(this, xPos, yPos))
                        {
                            foreach (var pos in targetPiece.PositionList)
                            {
                                int posX = pos.GetNormalizedX() + xPos;
                                int posY = pos.GetNormalizedY() + yPos;
                                // Cells an odd number of columns from the piece origin shift one
                                // row, depending on IsXSingle and the destination column's parity,
                                // and this must match IsCanPieceInsertHere. Example: normalized x
                                // 1 with IsXSingle true, placed at xPos 1, lands in column 2,
                                // which is even, so the row index goes up by one.
                                if (0 != pos.GetNormalizedX() % 2)
                                {
                                    if (pos.IsXSingle && 0 == Mathf.Abs(posX) % 2)
                                        posY += 1;
                                    else if (!pos.IsXSingle && 1 == Mathf.Abs(posX) % 2)
                                        posY -= 1;
                                }
                                m_bottomPiecePlate[posX, posY] = targetPieceId;
                            }

                            isInserted = true;
                        }
                    }
                }

                if (isInserted)
                    break;
                else
                {
                    // Copies the old contents into the low-index corner; new cells stay 0.
                    var newPlateArray = new int[listWidth + 1, listHeight + 1];
                    for (int i = 0; i < listWidth + 1; i++)
                    {
                        for (int j = 0; j < listHeight + 1; j++)
                        {
                            if (i < listWidth && j < listHeight)
                                newPlateArray[i, j] = m_bottomPiecePlate[i, j];
                            else
                                newPlateArray[i, j] = 0;
                        }
                    }
                    m_bottomPiecePlate = newPlateArray;

                    // Yields one frame after every 16 growths, so a long search spreads over
                    // several frames.
                    if (loopWait < 15)
                        ++loopWait;
                    else
                    {
                        loopWait = 0;
                        yield return null;
                    }
                }
            }
        }

        // Finds the largest occupied column and row; listWidth and listHeight hold the final plate
        // size here. With no pieces, the 20 by 9 zero plate trims to 1 by 1.
        int xMax = 0, yMax = 0;
        for (int i = 0; i < listWidth; i++)
        {
            for (int j = 0; j < listHeight; j++)
            {
                if (m_bottomPiecePlate[i, j] != 0)
                {
                    if (xMax < i)
                        xMax = i;
                    if (yMax < j)
                        yMax = j;
                }
            }
        }

        // Trims only the far edges; empty rows or columns before the first piece remain.
        var trimmedPlateArray = new int[xMax + 1, yMax + 1];
        for (int i = 0; i < xMax + 1; i++)
        {
            for (int j = 0; j < yMax + 1; j++)
            {
                trimmedPlateArray[i, j] = m_bottomPiecePlate[i, j];
            }
        }
        m_bottomPiecePlate = trimmedPlateArray;
    }
}
