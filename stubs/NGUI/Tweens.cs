// Stand-in for NGUI (Tasharen Entertainment's UI library): the tweens. An enabled tween moves its
// factor by Time.deltaTime / duration each frame and applies the value between
// from and to (linearly) to its object: alpha, colour, width, rotation, scale or position. A Once
// tween disables itself at the end and runs onFinished; PingPong turns back.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of the tweens: timing, direction and the finished callbacks.</summary>
public abstract class UITweener : MonoBehaviour
{
    public enum Style
    {
        Once,
        PingPong,
    }

    public Style style = Style.Once;
    public float duration = 1f;
    /// <summary>A UIPlayTween plays only the tweens of its own group.</summary>
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    [SerializeField] float mFactor;
    float mDirection = 1f;

    /// <summary>Called once when the tween next ends (set by UIPlayTween).</summary>
    internal Action m_onEnd;

    /// <summary>Where the tween is, 0 (from) to 1 (to); setting it applies the value.</summary>
    public float tweenFactor
    {
        get { return mFactor; }
        set
        {
            mFactor = Mathf.Clamp01(value);
            Apply(mFactor);
        }
    }

    /// <summary>Plays towards to (forward) or towards from.</summary>
    public void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        enabled = true;
    }

    public void PlayForward()
    {
        Play(true);
    }

    /// <summary>Goes back to the start of the current direction and applies it.</summary>
    public void ResetToBeginning()
    {
        mFactor = mDirection < 0f ? 1f : 0f;
        Apply(mFactor);
    }

    /// <summary>Applies the value at the given factor to the object.</summary>
    protected abstract void Apply(float factor);

    void Update()
    {
        float dt = Time.deltaTime;
        mFactor += (duration > 0f ? dt / duration : 1f) * mDirection;
        bool finished = false;
        switch (style)
        {
            case Style.Once:
                finished = mDirection > 0f ? mFactor >= 1f - 1e-5f : mFactor <= 1e-5f;
                break;
            case Style.PingPong:
                if (mFactor > 1f)
                {
                    mFactor = 2f - mFactor;
                    mDirection = -mDirection;
                }
                else if (mFactor < 0f)
                {
                    mFactor = -mFactor;
                    mDirection = -mDirection;
                }
                break;
        }
        if (finished) mFactor = mDirection > 0f ? 1f : 0f;
        mFactor = Mathf.Clamp01(mFactor);
        Apply(mFactor);

        if (finished)
        {
            enabled = false;
            EventDelegate.Execute(onFinished);
            Action end = m_onEnd;
            m_onEnd = null;
            if (end != null) end();
        }
    }
}

/// <summary>Tweens the alpha of the widget or panel on the same object.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void Apply(float factor)
    {
        UIRect rect = GetComponent<UIRect>();
        if (rect != null) rect.alpha = Mathf.Lerp(from, to, factor);
    }
}

/// <summary>Tweens the colour of the widget on the same object.</summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    protected override void Apply(float factor)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null) widget.color = Color.Lerp(from, to, factor);
    }
}

/// <summary>Tweens the width of the widget on the same object.</summary>
public class TweenWidth : UITweener
{
    public int from = 100;
    public int to = 100;

    protected override void Apply(float factor)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null) widget.width = Mathf.RoundToInt(Mathf.Lerp(from, to, factor));
    }
}

/// <summary>Tweens the local rotation, as Euler angles.</summary>
public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Apply(float factor)
    {
        transform.localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor));
    }
}

/// <summary>Tweens the local scale.</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void Apply(float factor)
    {
        transform.localScale = Vector3.Lerp(from, to, factor);
    }
}

/// <summary>Tweens the local position.</summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Apply(float factor)
    {
        transform.localPosition = Vector3.Lerp(from, to, factor);
    }
}
