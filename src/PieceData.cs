/*
 * Describes one piece as an id, a colour and a list of cell positions. After
 * MakeAllPositionNormalize gives the positions an origin, IsCanPieceInsertHere tests whether the
 * piece fits at a target cell of a map's bottom plate, which MapData.MakeBottomPiecePlate relies
 * on while packing.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class PieceData
{
    private int m_id = -1;
    private List<PositionData> m_positionList = new List<PositionData>();

    private GlobalDefine.BlockColor m_color = GlobalDefine.BlockColor.None;

    private bool m_isStartedDownSide = false;

    public PieceData() { }

    public PieceData(int id, GlobalDefine.BlockColor color = GlobalDefine.BlockColor.None)
    {
        m_id = id;
        m_color = color;
    }


    public int Id { get { return m_id; } set { m_id = value; } }

    public List<PositionData> PositionList { get { return m_positionList; } }

    public GlobalDefine.BlockColor PieceColor { get { return m_color; } set { m_color = value; } }



    /// <summary>
    /// Positions already present by List.Contains are skipped; the leftmost cell's IsXSingle is
    /// recorded after each change.
    /// </summary>
    public void AddPosition(PositionData pos)
    {
        if (!m_positionList.Contains(pos))
            m_positionList.Add(pos);

        m_isStartedDownSide = m_positionList.OrderBy(data => data.x).FirstOrDefault().IsXSingle;
    }

    public void AddPosition(List<PositionData> posList)
    {
        foreach (PositionData pos in posList)
        {
            if (!m_positionList.Contains(pos))
                m_positionList.Add(pos);
        }

        m_isStartedDownSide = m_positionList.OrderBy(data => data.x).FirstOrDefault().IsXSingle;
    }

    /// <summary>
    /// Clearing first also empties any list obtained earlier from PositionList; the piece then
    /// keeps its own copy, unaffected by later changes to posList.
    /// </summary>
    public void SetPosition(List<PositionData> posList)
    {
        m_positionList.Clear();
        m_positionList = new List<PositionData>(posList);

        m_isStartedDownSide = m_positionList.OrderBy(data => data.x).FirstOrDefault().IsXSingle;
    }

    /// <summary>
    /// The origin is the bounding-box midpoint under integer division: x from 1 to 4 gives 1 + 3 /
    /// 2 = 2. Needs at least one position, since Min and Max throw on an empty sequence.
    /// </summary>
    public void MakeAllPositionNormalize()
    {
        int xMin = m_positionList.Select(data => data.x).Min(), xMax = m_positionList.Select(data => data.x).Max();
        int yMin = m_positionList.Select(data => data.y).Min(), yMax = m_positionList.Select(data => data.y).Max();

        //원점
        int posX = xMin + (xMax - xMin) / 2;
        int posY = yMin + (yMax - yMin) / 2;

        foreach (var pos in m_positionList)
        {
            pos.SetNormalizeValue(posX, posY);
        }
    }

    /// <summary>
    /// Fits only if every cell lands inside the plate on 0 and every in-bounds neighbour in the six
    /// listed directions is 0, so pieces never touch through those directions. Neighbours outside
    /// the plate are ignored.
    /// </summary>
    public bool IsCanPieceInsertHere(MapData map, int xTarget, int yTarget)
    {
        int mapWidth = map.MapBottomPiecePlateInfo.GetLength(0), mapHeight = map.MapBottomPiecePlateInfo.GetLength(1);

        foreach (PositionData pos in m_positionList)
        {
            int xPos = pos.GetNormalizedX() + xTarget;
            int yPos = pos.GetNormalizedY() + yTarget;
            // Same column-parity row shift as in MakeBottomPiecePlate; the two must stay
            // identical, or a piece is checked at one spot and written at another.
            if (0 != pos.GetNormalizedX() % 2)
            {
                if (pos.IsXSingle && 0 == Mathf.Abs(xPos) % 2)
                    yPos += 1;
                else if (!pos.IsXSingle && 1 == Mathf.Abs(xPos) % 2)
                    yPos -= 1;
            }

            GlobalDefine.Direction[] directions = new GlobalDefine.Direction[]
            {
                GlobalDefine.Direction.This,
                    GlobalDefine.Direction.Up, GlobalDefine.Direction.Down,
                    GlobalDefine.Direction.LeftUp, GlobalDefine.Direction.LeftDown,
                    GlobalDefine.Direction.RightUp, GlobalDefine.Direction.RightDown,
            };
            foreach (var dir in directions)
            {
                int xD = xPos, yD = yPos;
                GlobalDefine.MakePosToDirection(ref xD, ref yD, dir);

                if (0 > xD || xD >= mapWidth || 0 > yD || yD >= mapHeight)
                {
                    if (GlobalDefine.Direction.This == dir)
                        return false;
                    else
                        continue;
                }

                if (0 != map.MapBottomPiecePlateInfo[xD, yD])
                {
                    return false;
                }
            }
        }

        return true;
    }
}
