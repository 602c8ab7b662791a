// Stand-in for NGUI (Tasharen Entertainment's UI library): layout. UITable and UIGrid place their
// active children when Reposition is called; UIScrollView is the moving content of a view whose
// centre is where the scroll view started; UICenterOnChild moves that content so a child sits at
// the centre; UIDragScrollView only holds which scroll views a drag would move.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of NGUI's containers and controls.</summary>
public class UIWidgetContainer : MonoBehaviour
{
}

/// <summary>Lays its active children out in rows, left to right and downward from its origin.
/// Each child's cell is its size plus padding on every side; a column is as wide as its widest
/// cell and a row as high as its highest.</summary>
public class UITable : UIWidgetContainer
{
    /// <summary>Children per row; 0 puts all of them in one row.</summary>
    public int columns;
    public Vector2 padding = Vector2.zero;

    /// <summary>Places the active children in sibling order.</summary>
    public void Reposition()
    {
        var items = new List<Transform>();
        var centers = new List<Vector3>();
        var sizes = new List<Vector3>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf) continue;
            Vector3 center, size;
            UIWidget widget = child.GetComponent<UIWidget>();
            if (widget != null)
            {
                center = Vector3.zero;
                size = new Vector3(widget.width, widget.height, 0f);
            }
            else
            {
                Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child, child);
                center = b.center;
                size = b.size;
            }
            Vector3 scale = child.localScale;
            items.Add(child);
            centers.Add(Vector3.Scale(center, scale));
            sizes.Add(new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), 0f));
        }
        if (items.Count == 0) return;

        int cols = columns > 0 ? columns : items.Count;
        int rows = (items.Count + cols - 1) / cols;
        var colWidth = new float[cols];
        var rowHeight = new float[rows];
        for (int i = 0; i < items.Count; i++)
        {
            colWidth[i % cols] = Math.Max(colWidth[i % cols], sizes[i].x);
            rowHeight[i / cols] = Math.Max(rowHeight[i / cols], sizes[i].y);
        }

        for (int i = 0; i < items.Count; i++)
        {
            int col = i % cols, row = i / cols;
            float left = padding.x, top = -padding.y;
            for (int c = 0; c < col; c++) left += colWidth[c] + 2f * padding.x;
            for (int r = 0; r < row; r++) top -= rowHeight[r] + 2f * padding.y;
            Vector3 pos = items[i].localPosition;
            pos.x = left + sizes[i].x * 0.5f - centers[i].x;
            pos.y = top - sizes[i].y * 0.5f - centers[i].y;
            items[i].localPosition = pos;
        }
    }
}

/// <summary>Places its active children on one row of fixed cells from its origin.</summary>
public class UIGrid : UIWidgetContainer
{
    public float cellWidth = 200f;

    /// <summary>Places the active children in sibling order along x, one cell apart, on the
    /// origin's line.</summary>
    public void Reposition()
    {
        int index = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf) continue;
            Vector3 pos = child.localPosition;
            pos.x = index * cellWidth;
            pos.y = 0f;
            child.localPosition = pos;
            index++;
        }
    }
}

/// <summary>Scrolled content. The view's centre is where the scroll view's object started: moving
/// the content moves the object, and the distance moved is kept.</summary>
public class UIScrollView : MonoBehaviour
{
    /// <summary>How far the content has been moved from its start, in the parent's space.</summary>
    [SerializeField] internal Vector3 mScrolled = Vector3.zero;

    /// <summary>Puts the content back where it started.</summary>
    public void ResetPosition()
    {
        transform.localPosition = transform.localPosition - mScrolled;
        mScrolled = Vector3.zero;
    }

    /// <summary>World position of the view's centre.</summary>
    internal Vector3 ViewCenter()
    {
        Vector3 home = transform.localPosition - mScrolled;
        Transform p = transform.parent;
        return p == null ? home : p.position + Vector3.Scale(p.lossyScale, home);
    }

    /// <summary>Moves the content by a world offset in x and y.</summary>
    internal void MoveBy(Vector3 worldDelta)
    {
        Vector3 before = transform.localPosition;
        Vector3 pos = transform.position;
        transform.position = new Vector3(pos.x + worldDelta.x, pos.y + worldDelta.y, pos.z);
        Vector3 after = transform.localPosition;
        after.z = before.z;
        transform.localPosition = after;
        mScrolled += after - before;
    }
}

/// <summary>Makes a drag on its object scroll a scroll view. scrollBoth and subScrollView are this
/// project's additions (a drag that also moves a second view).</summary>
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
    public bool scrollBoth;
    public UIScrollView subScrollView;
}

/// <summary>Centres a child of its object in the scroll view above it. When it starts it centres
/// the child nearest the view's centre, unless BlockStartReposition (this project's addition) was
/// called.</summary>
public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    /// <summary>Called with the child each time one is centred.</summary>
    public OnCenterCallback onCenter;

    /// <summary>Drag distance in pixels that moves to the next page.</summary>
    public float nextPageThreshold;

    [SerializeField] bool mBlockStartReposition;

    /// <summary>True when a UIScrollView is found on this object or a parent (this project's
    /// addition).</summary>
    public bool HasScrollView
    {
        get { return FindScrollView() != null; }
    }

    /// <summary>Keeps the centring that would happen when the component starts from happening
    /// (this project's addition).</summary>
    public void BlockStartReposition()
    {
        mBlockStartReposition = true;
    }

    /// <summary>Moves the scroll view's content so the target sits at the view's centre, then
    /// calls onCenter with it. Nothing happens without a scroll view.</summary>
    public void CenterOn(Transform target)
    {
        UIScrollView scrollView = FindScrollView();
        if (target == null || scrollView == null) return;
        scrollView.MoveBy(scrollView.ViewCenter() - target.position);
        if (onCenter != null) onCenter(target.gameObject);
    }

    void Start()
    {
        if (mBlockStartReposition) return;
        UIScrollView scrollView = FindScrollView();
        if (scrollView == null) return;
        Vector3 center = scrollView.ViewCenter();
        Transform nearest = null;
        float best = float.MaxValue;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf) continue;
            Vector3 d = child.position - center;
            float dist = d.x * d.x + d.y * d.y;
            if (dist < best)
            {
                best = dist;
                nearest = child;
            }
        }
        if (nearest != null) CenterOn(nearest);
    }

    UIScrollView FindScrollView()
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            UIScrollView sv = t.GetComponent<UIScrollView>();
            if (sv != null) return sv;
        }
        return null;
    }
}
