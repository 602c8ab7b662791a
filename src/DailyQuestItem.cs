/*
 * One row of the daily quest list in one of three modes. Normal mode is playable with the button
 * on, wait mode shows a countdown, and locked mode shows unlock text; both of the latter turn the
 * button off. Each mode shows exactly one of the three child objects. SetWaitMode runs
 * RefreshTimer, which returns the row to normal mode once the quest's CanPlayTime has passed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class DailyQuestItem : MonoBehaviour
{
    [SerializeField]
    GameObject m_NormalObj;
    
    [SerializeField]
    UILabel m_StageName;
    
    [SerializeField]
    UILabel m_Explain;

    [SerializeField]
    UILabel m_Count;

    [SerializeField]
    GameObject m_LockObj;

    [SerializeField]
    UIButton m_ButtonObj;

    [SerializeField]
    UILabel m_UnlockText;

    [SerializeField]
    GameObject m_WaitObj;

    [SerializeField]
    UILabel m_Counter;

    private Coroutine m_timer;

    /// <summary>
    /// Zero-based row index. Quest info is looked up with m_idx + 1.
    /// </summary>
    int m_idx = -1;

    public void SetInitializeItem(int index, string name, int rewardCount)
    {
        m_idx = index;

        m_StageName.text = name;
        SetCountText(rewardCount);
    }

    public void SetNormalMode(string explain = null)
    {
        m_NormalObj.SetActive(true);
        m_LockObj.SetActive(false);
        m_WaitObj.SetActive(false);

        // Without an explain text the block range is shown; for example, a minimum of 3 and a
        // maximum of 8 give "3~8".
        if(explain == null)
        {
            var infoData = DailyQuestInfoList.GetInfo(m_idx + 1);

            explain = infoData.MinBlock + "~" + infoData.MaxBlock;
        }

        m_Explain.text = explain;

        SetButtonEnable(true);

        // Normal mode ends any countdown still running.
        if(m_timer != null)
        {
            StopCoroutine(m_timer);
            m_timer = null;
        }
    }

    public void SetWaitMode()
    {
        m_NormalObj.SetActive(false);
        m_LockObj.SetActive(false);
        m_WaitObj.SetActive(true);
        
        if(m_timer != null)
        {
            StopCoroutine(m_timer);
        }
        m_timer = StartCoroutine(RefreshTimer());

        SetButtonEnable(false);
    }

    IEnumerator RefreshTimer()
    {
        bool forceBreak = false;

        // The open time is read once, so later changes to it do not move this countdown.
        var openTime = DailyQuestInfoList.GetInfo(m_idx + 1).CanPlayTime;

        while (forceBreak == false)
        {
            if(DateTime.Now > openTime)
            {
                break;
            }

            var lastTime = openTime - DateTime.Now;

            Debug.LogWarning("ttt4 : " + lastTime + " | " + DateTime.Now);
            // Each part is padded to two digits, so 3723 seconds left shows "01 : 02 : 03". The
            // text refreshes once a second.
            m_Counter.text = lastTime.Hours.ToString("D2") + " : " + lastTime.Minutes.ToString("D2") + " : " + lastTime.Seconds.ToString("D2");

            yield return new WaitForSeconds(1f);
        }

        SetNormalMode();
    }

    public void SetUnlockMode(string explain)
    {
        m_NormalObj.SetActive(false);
        m_LockObj.SetActive(true);
        m_WaitObj.SetActive(false);

        SetButtonEnable(false);

        m_UnlockText.text = explain;
    }

    public void SetButtonEnable(bool enable)
    {
        m_ButtonObj.GetComponent<UIButton>().isEnabled = enable;
    }

    public void SetCountText(int rewardCount)
    {
        m_Count.text = rewardCount.ToString();
    }
}
