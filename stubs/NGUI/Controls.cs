// Stand-in for NGUI (Tasharen Entertainment's UI library): the controls. They answer the messages
// UICamera sends to the object under a touch (OnPress, OnClick) by running their EventDelegate
// lists; a popup list runs its change callbacks when its value changes; UIPlayTween plays the
// tweens of an object and its children and calls back when all have ended.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Base of UIButton.</summary>
public class UIButtonColor : UIWidgetContainer
{
}

/// <summary>A button: a click runs onClick while it is enabled.</summary>
public class UIButton : UIButtonColor
{
    /// <summary>The button whose onClick list is running.</summary>
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>Whether the button takes clicks. With a collider on its object that is the
    /// collider's state (a disabled collider is not hit by touches), else the component's.</summary>
    public virtual bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider c = GetComponent<Collider>();
            return c == null || c.enabled;
        }
        set
        {
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            else enabled = value;
        }
    }

    void OnClick()
    {
        if (!isEnabled) return;
        UIButton previous = current;
        current = this;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            current = previous;
        }
    }
}

/// <summary>A checkbox or tab state.</summary>
public class UIToggle : UIWidgetContainer
{
    [SerializeField] bool mValue;

    public bool value
    {
        get { return mValue; }
        set { mValue = value; }
    }
}

/// <summary>A drop-down list of strings.</summary>
public class UIPopupList : UIWidgetContainer
{
    /// <summary>The list whose change callbacks are running.</summary>
    public static UIPopupList current;

    public List<string> items = new List<string>();

    /// <summary>Run when the value changes.</summary>
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mSelectedItem = "";

    /// <summary>The chosen item; a new value runs onChange with current set to this list.</summary>
    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            UIPopupList previous = current;
            current = this;
            try
            {
                EventDelegate.Execute(onChange);
            }
            finally
            {
                current = previous;
            }
        }
    }

    public void AddItem(string text)
    {
        items.Add(text);
    }
}

/// <summary>A text input field.</summary>
public class UIInput : MonoBehaviour
{
    [SerializeField] string mValue = "";

    public string value
    {
        get { return mValue; }
        set { mValue = value ?? ""; }
    }
}

/// <summary>Runs its lists when its object is pressed, released or clicked.</summary>
public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onPress = new List<EventDelegate>();
    public List<EventDelegate> onRelease = new List<EventDelegate>();
    public List<EventDelegate> onClick = new List<EventDelegate>();

    void OnPress(bool pressed)
    {
        if (!enabled) return;
        EventDelegate.Execute(pressed ? onPress : onRelease);
    }

    void OnClick()
    {
        if (!enabled) return;
        EventDelegate.Execute(onClick);
    }
}

/// <summary>Plays the tweens of its own object and of that object's active children, then runs
/// onFinished once all of them have ended.</summary>
public class UIPlayTween : MonoBehaviour
{
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    readonly List<UITweener> mPlaying = new List<UITweener>();
    int mPlayCount;

    /// <summary>Plays every tween of its group forward or in reverse; with no tween, onFinished runs
    /// at once.</summary>
    public void Play(bool forward)
    {
        var tweens = new List<UITweener>();
        Collect(transform, tweens);
        tweens.RemoveAll(t => t.tweenGroup != tweenGroup);

        int play = ++mPlayCount;
        mPlaying.Clear();
        mPlaying.AddRange(tweens);
        if (tweens.Count == 0)
        {
            EventDelegate.Execute(onFinished);
            return;
        }
        foreach (var t in tweens)
        {
            t.m_onEnd = () => Ended(t, play);
            t.Play(forward);
        }
    }

    void Ended(UITweener tween, int play)
    {
        if (play != mPlayCount || !mPlaying.Remove(tween) || mPlaying.Count > 0) return;
        EventDelegate.Execute(onFinished);
    }

    static void Collect(Transform t, List<UITweener> tweens)
    {
        if (!t.gameObject.activeInHierarchy) return;
        tweens.AddRange(t.gameObject.GetComponents<UITweener>());
        for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), tweens);
    }
}
