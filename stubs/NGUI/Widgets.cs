// Stand-in for NGUI (Tasharen Entertainment's UI library): the drawable rectangles. Nothing is
// drawn here; a widget keeps its colour and size, a sprite its sprite name and atlas, a
// texture its texture and UV rectangle, a label its text and font size (sized to its text as a
// freely resizing label), a panel its depth and alpha. NGUIMath measures the widgets under a
// transform.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of widgets and panels: an alpha and a right anchor.</summary>
public abstract class UIRect : MonoBehaviour
{
    /// <summary>One side's anchor: an offset in pixels from the anchored edge.</summary>
    [Serializable]
    public class AnchorPoint
    {
        public int absolute;
    }

    public AnchorPoint rightAnchor = new AnchorPoint();

    [SerializeField] protected float mAlpha = 1f;

    /// <summary>Opacity, 0 to 1.</summary>
    public virtual float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    /// <summary>Tells the rect that its parent has changed. The stand-in keeps no reference to a
    /// drawing panel, so there is nothing to find again.</summary>
    public virtual void ParentHasChanged()
    {
    }
}

/// <summary>A rectangle of a given size and colour, centred on its transform.</summary>
public class UIWidget : UIRect
{
    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;

    /// <summary>Tint colour; its alpha is the widget's alpha.</summary>
    public Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public override float alpha
    {
        get { return mColor.a; }
        set { mColor.a = Mathf.Clamp01(value); }
    }

    public int width
    {
        get { return mWidth; }
        set { mWidth = value; }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = value; }
    }

    /// <summary>Width and height in local units.</summary>
    public Vector2 localSize
    {
        get { return new Vector2(mWidth, mHeight); }
    }

    /// <summary>Snaps the widget to whole pixels.</summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 pos = transform.localPosition;
        pos.x = Mathf.RoundToInt(pos.x);
        pos.y = Mathf.RoundToInt(pos.y);
        transform.localPosition = pos;
    }

    /// <summary>Tells the widget that what it shows has changed.</summary>
    public virtual void MarkAsChanged()
    {
    }

    public override void ParentHasChanged()
    {
        MarkAsChanged();
    }
}

/// <summary>Common base of sprites and textures.</summary>
public abstract class UIBasicSprite : UIWidget
{
}

/// <summary>What an atlas knows of one sprite.</summary>
[Serializable]
public class UISpriteData
{
    public int width;
    public int height;
}

/// <summary>A sprite from an atlas, chosen by name.</summary>
public class UISprite : UIBasicSprite
{
    [SerializeField] string mSpriteName = "";
    [SerializeField] UIAtlas mAtlas;

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; }
    }

    /// <summary>The sprite's data in the atlas. Atlases are blank here: a sprite is as large as
    /// the widget showing it.</summary>
    public UISpriteData GetAtlasSprite()
    {
        return new UISpriteData { width = mWidth, height = mHeight };
    }
}

/// <summary>A widget showing a texture, or the part of it that uvRect selects.</summary>
public class UITexture : UIBasicSprite
{
    [SerializeField] Texture mTexture;
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public Texture mainTexture
    {
        get { return mTexture; }
        set { mTexture = value; }
    }

    public Rect uvRect
    {
        get { return mRect; }
        set { mRect = value; }
    }

    /// <summary>Also sizes the widget to the shown part of its texture.</summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        if (mTexture == null) return;
        mWidth = Mathf.RoundToInt(mTexture.width * mRect.width);
        mHeight = Mathf.RoundToInt(mTexture.height * mRect.height);
    }
}

/// <summary>A text. Its size follows the text: a character is half the font size wide (a wide
/// character such as Hangul or a CJK ideograph a whole size), a line one font size high.</summary>
public class UILabel : UIWidget
{
    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;

    public string text
    {
        get { return mText; }
        set
        {
            mText = value ?? "";
            MarkAsChanged();
        }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set
        {
            mFontSize = value;
            MarkAsChanged();
        }
    }

    /// <summary>Lays the text out again: the label takes the size of its text.</summary>
    public override void MarkAsChanged()
    {
        float widest = 0f, line = 0f;
        int lines = 1;
        foreach (char c in mText)
        {
            if (c == '\n')
            {
                lines++;
                line = 0f;
                continue;
            }
            line += IsWide(c) ? 1f : 0.5f;
            if (line > widest) widest = line;
        }
        mWidth = (int)Math.Ceiling(widest * mFontSize);
        mHeight = lines * mFontSize;
    }

    static bool IsWide(char c)
    {
        return c >= '\u1100' && !(c >= '\u2000' && c < '\u2E80') && !(c >= '\uFF61' && c <= '\uFFDC');
    }
}

/// <summary>A sprite atlas. Art is blank here, so an atlas holds nothing.</summary>
public class UIAtlas : MonoBehaviour
{
}

/// <summary>A group of widgets drawn together, above panels of a lower depth.</summary>
public class UIPanel : UIRect
{
    [SerializeField] int mDepth;

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; }
    }

    /// <summary>Width of the visible area; panels here do not clip, so it is the screen's.</summary>
    public float width
    {
        get { return Screen.width; }
    }
}

/// <summary>NGUI's math helpers.</summary>
public static class NGUIMath
{
    /// <summary>Bounds of the enabled widgets on content and its active children, in the local
    /// space of relativeTo. A widget spans its width and height around its position, scaled as
    /// its transform is. Empty bounds at the origin when there is none.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        var widgets = new List<UIWidget>();
        Collect(content, widgets);
        if (widgets.Count == 0) return new Bounds(Vector3.zero, Vector3.zero);

        Vector3 origin = relativeTo.position, scale = relativeTo.lossyScale;
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        foreach (var w in widgets)
        {
            Vector3 center = w.transform.position, ws = w.transform.lossyScale;
            float hx = Math.Abs(w.width * 0.5f * ws.x), hy = Math.Abs(w.height * 0.5f * ws.y);
            foreach (var corner in new[] { new Vector3(center.x - hx, center.y - hy, center.z), new Vector3(center.x + hx, center.y + hy, center.z) })
            {
                Vector3 local = ToLocal(corner, origin, scale);
                min = new Vector3(Math.Min(min.x, local.x), Math.Min(min.y, local.y), Math.Min(min.z, local.z));
                max = new Vector3(Math.Max(max.x, local.x), Math.Max(max.y, local.y), Math.Max(max.z, local.z));
            }
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }

    static void Collect(Transform t, List<UIWidget> widgets)
    {
        if (!t.gameObject.activeSelf) return;
        foreach (var w in t.gameObject.GetComponents<UIWidget>())
        {
            if (w.enabled) widgets.Add(w);
        }
        for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), widgets);
    }

    static Vector3 ToLocal(Vector3 world, Vector3 origin, Vector3 scale)
    {
        Vector3 d = world - origin;
        return new Vector3(scale.x == 0 ? 0 : d.x / scale.x, scale.y == 0 ? 0 : d.y / scale.y, scale.z == 0 ? 0 : d.z / scale.z);
    }
}
