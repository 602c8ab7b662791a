/*
 * Shows one chapter entry. InitializeChapterButton fills the name and map-size labels, routes
 * clicks to the caller's callback, and calls UpdateButton to choose between the open and locked
 * look. A chapter counts as open when its clear count is zero or more. Opening a chapter writes a
 * count of 0 and saves the player's chapter info as JSON through a coroutine started on the
 * scene's SceneController.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ChapterButton : MonoBehaviour
{
    [SerializeField]
    GameObject m_NormalObject;

    [SerializeField]
    GameObject m_LockObject;

    [SerializeField]
    UISprite m_Background;

    [SerializeField]
    UILabel m_ChapterName;

    [SerializeField]
    UILabel m_ChapterExplain;

    [SerializeField]
    UILabel m_ChapterClearCount;

    [SerializeField]
    UITable m_PriceTable;

    [SerializeField]
    GameObject m_CrownImg;

    [SerializeField]
    GameObject m_StarImg;

    [SerializeField]
    UILabel m_OpenPriceText;

    [SerializeField]
    List<NGUILabelAutoReseter> m_LabelRefreshList;

    /// <summary>
    /// Caller-chosen index exposed through m_Index. It stays -1 until InitializeChapterButton runs.
    /// </summary>
    private int m_index = -1;
    public int m_Index { get { return m_index; } }

    private Action<ChapterButton> m_callback;

    public void InitializeChapterButton(int chapterId, Action<ChapterButton> callback, int callbackIndexParam)
    {
        var chapter = ChapterList.GetChapter(chapterId);

        // The chapter name must contain a space. The part before the first space is translated and
        // the rest is kept, so "Chapter 3" shows as the translation of "Chapter" followed by " 3".
        var name = chapter.ChapterName.Substring(0, chapter.ChapterName.IndexOf(" "));
        var number = chapter.ChapterName.Substring(chapter.ChapterName.IndexOf(" ") + 1);
        m_ChapterName.text = IXVIRO.I.Trans(name) + " " + number;
        m_ChapterExplain.text = IXVIRO.I.Trans("Size") + " " + chapter.MinMapSize + " ∼ " + chapter.MaxMapSize;

        UpdateButton(chapterId);

        m_callback = callback;
        m_index = callbackIndexParam;
        // Clearing first stops repeated initialisation from stacking handlers. The handler is
        // found by its method name string, so renaming ChapterButtonClick breaks the click.
        GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(GetComponent<UIButton>().onClick, new EventDelegate(this, "ChapterButtonClick"));
    }

    public void UpdateButton(int chapterId)
    {
        var isOpen = PlayerInfo.GetClearCount(chapterId) >= 0;
        var chapter = ChapterList.GetChapter(chapterId);

        // An OpenType 1 chapter unlocks itself once the total clear count reaches OpenPrice; for
        // example, 30 clears against a price of 30 opens it.
        if (!isOpen && chapter.OpenType == 1 && PlayerInfo.AllClearCount >= chapter.OpenPrice)
        {
            PlayerInfo.SetClearCount(chapterId, 0);
            isOpen = true;
            Dictionary<string, string> dics = new Dictionary<string, string>();
            dics.Add("chapter_info", PlayerInfo.ToJsonString()); // 클리어 정보를 서버에 저장하자
            GameObject.FindObjectOfType<SceneController>().StartCoroutine(Net_ST.I.OFF_Save(dics, null, false));
        }

        // OpenType 0 chapters are always open, so the inner branch below runs only for them.
        if (isOpen || chapter.OpenType == 0)
        {
            // 최초 챕터 로딩
            if (!isOpen)
            {
                PlayerInfo.SetClearCount(chapterId, 0);
                isOpen = true;
                Dictionary<string, string> dics = new Dictionary<string, string>();
                dics.Add("chapter_info", PlayerInfo.ToJsonString()); // 클리어 정보를 서버에 저장하자
                GameObject.FindObjectOfType<SceneController>().StartCoroutine(Net_ST.I.OFF_Save(dics, null, false));
            }

            m_ChapterClearCount.text = PlayerInfo.GetClearCount(chapterId) + "/" + chapter.AllStageCount;
            // A fully cleared chapter gets its own background: 12/12 uses "btn_chapter_1" and
            // 11/12 uses "btn_chapter_2".
            if (PlayerInfo.GetClearCount(chapterId) >= chapter.AllStageCount)
            {
                m_Background.spriteName = "btn_chapter_1";
            }
            else
            {
                m_Background.spriteName = "btn_chapter_2";
            }
        }
        else
        {
            // A crown marks an OpenType 1 price and a star an OpenType 2 price. The table is
            // repositioned so the icon and price text line up after the text changes.
            m_CrownImg.SetActive(chapter.OpenType == 1);
            m_StarImg.SetActive(chapter.OpenType == 2);

            m_OpenPriceText.text = chapter.OpenPrice.ToString();

            m_PriceTable.Reposition();
        }


        m_NormalObject.SetActive(isOpen);
        m_LockObject.SetActive(!isOpen);
    }

    public void ChapterButtonClick()
    {
        if (m_callback != null)
        {
            m_callback(this);
        }
    }

    /// <summary>
    /// Calling OnEnable restarts each resetter's timed redraw of its label.
    /// </summary>
    public void RefreshString()
    {
        m_LabelRefreshList.ForEach
        (
            reseter => 
            {
                reseter.OnEnable();    
            }
            );
    }
}
