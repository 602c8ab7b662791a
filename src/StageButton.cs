/*
 * Drives one NGUI stage button. InitializeStageButton stores the chapter, the stage and a callback
 * index, then SetState records the open state and stage type. UpdateItem redraws everything from
 * those values: it toggles the lock, gift, final-info and crown objects, shows the stage number
 * only for normal open stages or cleared ones, picks the background sprite, and lights stars from
 * StageInfo.GetStarCount. A click passes the stored index to the callback.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class StageButton : MonoBehaviour
{
    [SerializeField]
    private UISprite m_BackgroundImg;
    [SerializeField]
    private UILabel m_StageNumberText;

    [SerializeField]
    private GameObject m_LockImgObj;
    [SerializeField]
    private GameObject m_GiftImgObj;
    [SerializeField]
    private GameObject m_LastStageInfoObj;
    [SerializeField]
    private GameObject m_LastStageCrownObj;
    [SerializeField]
    private UILabel m_StageFinalRewardText;

    [SerializeField]
    private GameObject m_StarBox;
    [SerializeField]
    private List<UISprite> m_StarList;

    /// <summary>
    /// This stays Locked until SetState or SetStageOpenState changes it.
    /// </summary>
    private StageOpenState m_currentOpenState = StageOpenState.Locked;
    private StageType m_currentStageType;

    private Action<int> m_callback;
    private int m_index = -1;

    /// <summary>
    /// -1 marks the chapter and stage as unset; UpdateItem then shows zero stars instead of
    /// querying StageInfo.
    /// </summary>
    private int m_currentChapterId = -1;
    private int m_currentStageNum = -1;

    public enum StageOpenState
    {
        Normal,
        Locked,
        Cleard
    }

    public enum StageType
    {
        Normal,
        Gift,
        Final
    }

    public void InitializeStageButton(int chapterId, int stageNumber, StageOpenState openState, StageType type, Action<int> callback, int callbackIndexParam)
    {
        m_callback = callback;
        m_index = callbackIndexParam;

        m_StageNumberText.text = stageNumber.ToString();

        m_currentChapterId = chapterId;
        m_currentStageNum = stageNumber;

        SetState(openState, type);
        // Clearing onClick first means a second initialization does not add a second OnClicked
        // handler, so each click fires the callback once.
        GetComponent<UIButton>().onClick.Clear();
        EventDelegate.Add(GetComponent<UIButton>().onClick, new EventDelegate(this, "OnClicked"));
    }

    public void OnClicked()
    {
        if (m_callback != null)
        {
            m_callback(m_index);
        }
    }

    /// <summary>
    /// Both fields are set without redrawing, then UpdateItem runs once instead of twice through
    /// the single setters.
    /// </summary>
    public void SetState(StageOpenState openState, StageType type)
    {
        SetStageOpenState(openState, false);
        SetStageType(type, false);
        UpdateItem();
    }

    /// <summary>
    /// Pass update as false to batch several changes before one UpdateItem call.
    /// </summary>
    public void SetStageOpenState(StageOpenState state, bool update = true)
    {
        m_currentOpenState = state;
        if (update)
        {
            UpdateItem();
        }
    }

    public void SetStageType(StageType type, bool update = true)
    {
        m_currentStageType = type;
        if (update)
        {
            UpdateItem();
        }
    }

    public void SetStageRewardText(int reward)
    {
        m_StageFinalRewardText.text = reward.ToString();
    }

    public void UpdateItem()
    {
        #region ================================== TITLE PART

        // Status and unique Object ON-OFF
        m_LockImgObj.SetActive(m_currentOpenState == StageOpenState.Locked && m_currentStageType == StageType.Normal);
        // For example, a Gift stage shows the gift icon while Locked or Normal and hides it once
        // Cleard. The lock shows only for Locked Normal stages, and the crown only for Locked
        // Final ones.
        m_GiftImgObj.SetActive(m_currentOpenState != StageOpenState.Cleard && m_currentStageType == StageType.Gift);
        m_LastStageInfoObj.SetActive(m_currentOpenState != StageOpenState.Cleard && m_currentStageType == StageType.Final);
        m_LastStageCrownObj.SetActive(m_currentOpenState == StageOpenState.Locked && m_currentStageType == StageType.Final);

        // Hiding StageNumber text
        m_StageNumberText.gameObject.SetActive(
            (m_currentOpenState    == StageOpenState.Normal &&
             m_currentStageType    == StageType     .Normal   ) ||
             m_currentOpenState    == StageOpenState.Cleard);

        // Set StageBackground sprite by current openState
        switch (m_currentOpenState)
        {
            case StageOpenState.Locked:
                m_BackgroundImg.spriteName = "btn_stage_3";
                break;
            case StageOpenState.Normal:
                m_BackgroundImg.spriteName = "btn_stage_2";
                break;
            case StageOpenState.Cleard:
                m_BackgroundImg.spriteName = "btn_stage_1";
                break;
        }

        #endregion

        #region ================================= STAR PART

        // Locked stages hide the whole star box, while Normal and Cleard stages show it and set
        // every star sprite.
        if (m_currentOpenState != StageOpenState.Locked)
        {
            m_StarBox.SetActive(true);

            // No need to show state when ChapterID or StageNum is not initialized yet.
            if (m_currentChapterId == -1 || m_currentStageNum == -1)
            {
                // The early return skips nothing else, because star handling is the last step of
                // UpdateItem.
                SetStarOnCount(0);
                return;
            }

            SetStarOnCount(StageInfo.GetStarCount(m_currentChapterId, m_currentStageNum));
        }
        else
        {
            m_StarBox.SetActive(false);
        }

        #endregion
    }

    public void SetStarOnCount(int OnCount)
    {
        for (int index = 0; index < m_StarList.Count; index++)
        {
            // With three stars and OnCount 2, indexes 0 and 1 get the filled sprite and index 2 is
            // blank. A count of zero or less blanks them all.
            m_StarList[index].spriteName = index < OnCount ? "icon_star_m" : "blank_star";
        }
    }
}
