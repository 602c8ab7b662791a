/*
 * Yes/no popup for buying a chapter. OpenChapterBuyPopup instantiates the prefab under the given
 * parent and fills it. The state then moves from READY_TOUCH to CLOSE_ANI and finally to CLOSED.
 * The callback is nulled after use, so it fires at most once: true for buy, false for cancel.
 */
using UnityEngine;
using System;

public class ChapterBuyPopup : MonoBehaviour
{

    public enum UI_STATE
    {
        CREATED,
        READY_TOUCH,
        CLOSE_ANI,
        CLOSED
    }

    [SerializeField]
    UILabel m_titleName;

    [SerializeField]
    UILabel m_starCount;

    public UI_STATE m_UI_SATATE;

    Action<bool> m_callback;

    public static ChapterBuyPopup OpenChapterBuyPopup(Transform parent, string chapterName, int needStar, Action<bool> callback)
    {
        var popup = (Instantiate(Resources.Load<GameObject>("Prefabs/UI/Popup_BuyChapter"), parent, false)).GetComponent<ChapterBuyPopup>();

        popup.InitializePopup(chapterName, needStar, callback);

        return popup;
    }

    public void InitializePopup(string chapterName, int needStar, Action<bool> callback)
    {
        m_titleName.text = chapterName;
        m_starCount.text = needStar.ToString();
        m_callback = callback;

        m_UI_SATATE = UI_STATE.READY_TOUCH;
    }

    // Update is called once per frame
    void Update()
    {
        // The back key cancels only while the popup waits for input, not during its closing
        // animation.
        if(m_UI_SATATE == UI_STATE.READY_TOUCH && IXVIRO.I.Is_PRESS_BACK(this))
        {
            OnCloseButtonClicked();
        }
    }

    public void OnBuyClicked()
    {
        // After an answer the callback is null, so a second buy click neither calls back nor
        // closes the popup.
        if(m_callback != null)
        {
            m_callback(true);
            m_callback = null;
            OnClose();
        }
    }

    public void OnCancel()
    {
        if (m_callback != null)
        {
            m_callback(false);
            m_callback = null;
        }

        OnClose();
    }

    public void OnCloseButtonClicked()
    {
        OnCancel();
    }

    public void OnClose()
    {
        // Closing starts only from READY_TOUCH, so repeated close calls play the tween once.
        if(m_UI_SATATE != UI_STATE.READY_TOUCH)
        {
            return;
        }

        m_UI_SATATE = UI_STATE.CLOSE_ANI;
        GetComponent<UIPlayTween>().Play(true);
    }

    public void OnClosed()
    {
        m_UI_SATATE = UI_STATE.CLOSED;
        // OnClosed is the only place the popup is destroyed.
        Destroy(gameObject);
    }
}
