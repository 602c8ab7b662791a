/*
 * Holds a grid coordinate plus an optional offset that GetNormalizedX and GetNormalizedY subtract
 * once SetNormalizeValue has run; before that they return the raw values. It also tracks whether
 * the raw column is odd.
 */
using UnityEngine;

public class PositionData
{
    int m_x;
    int m_y;

    bool m_isNormalized = false;
    int m_normalizeXValue = 0;
    int m_normalizeYValue = 0;

    bool m_xIsSingle = false;
    bool m_normalizedXIsSingle = false;

    public PositionData(int x, int y)
    {
        m_x = x;
        m_y = y;
        m_isNormalized = false;

        m_xIsSingle = (Mathf.Abs(m_x) % 2) == 1;
    }

    public bool IsXSingle
    {
        get { return m_xIsSingle; }
    }

    public bool IsNormalizedXSingle
    {
        get { return m_normalizedXIsSingle; }
    }

    public int x {
        get { return m_x; }
        set
        { 
            m_x = value; 
            m_xIsSingle = (Mathf.Abs(m_x) % 2) == 1;
        }
    }

    public int y
    {
        get { return m_y; }
        set { m_y = value; }
    }

    public int GetNormalizedX()
    {
        if (m_isNormalized)
        {
            return m_x - m_normalizeXValue;
        }
        else
        {
            return m_x;
        }
    }

    public int GetNormalizedY()
    {
        if (m_isNormalized)
        {
            return m_y - m_normalizeYValue;
        }
        else
        {
            return m_y;
        }
    }

    /// <summary>
    /// Turns normalization on for good. m_normalizedXIsSingle records the parity of the offset
    /// valueX itself: with x = 5 and valueX = 2, GetNormalizedX returns 3 while IsNormalizedXSingle
    /// is false.
    /// </summary>
    public void SetNormalizeValue(int valueX, int valueY)
    {
        m_isNormalized = true;
        m_normalizeXValue = valueX;
        m_normalizeYValue = valueY;

        m_normalizedXIsSingle = (Mathf.Abs(valueX) % 2) == 1;
    }

    public int GetNormalizeValueX()
    {
        return m_normalizeXValue;
    }

    public int GetNormalizeValueY()
    {
        return m_normalizeYValue;
    }

    /// <summary>
    /// Compares only the raw x and y; offsets are ignored.
    /// </summary>
    public bool Equals(PositionData target)
    {
        if (target == null)
            return false;

        return (((this.m_x == target.m_x) &&
                (this.m_y == target.m_y)));
    }
}
