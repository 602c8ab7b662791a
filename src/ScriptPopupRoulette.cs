/*
 * Runs the hint roulette popup. After a rewarded ad succeeds it picks a weighted slot, takes one
 * full gauge off RouletteValue, adds the slot's hints, saves, and spins a wheel tween;
 * RouletteSpinEnd then shows the reward popup. The slot table and its total weight are read once
 * from Roulette.json into static fields that every instance shares. On close the popup refreshes
 * any RouletteButton and GameClearPopup in the scene with the new value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class ScriptPopupRoulette : MonoBehaviour, MonoBehaviour_Event
{
    public enum UI_STATE
    {
        CREATED,
        READY_TOUCH,
        CLOSE_ANI,
        CLOSED
    }

    public ScriptPopupRoulette.UI_STATE m_UI_SATATE;

    private bool m_is_popup;

    public UnityEngine.GameObject m_sprite_shadow;
    
    [SerializeField]
    protected TweenRotation m_Spiner;

    [SerializeField] 
    protected UnityEngine.GameObject m_CloseButton;

    [SerializeField]
    protected UnityEngine.GameObject m_StartButton;
    
    [SerializeField]
    protected UISprite m_ClickAni;

    /// <summary>
    /// Label i shows slot i's reward, so this list must not be longer than the loaded table.
    /// </summary>
    [SerializeField]
    protected List<UILabel> m_RewardList;

    protected class RoulettePercent
    {
        public int Id = 0;
        public int Reward = 0;
        public int Probability = 0;
    }

    protected static List<RoulettePercent> m_percentList = null;
    /// <summary>
    /// Sum of all Probability weights, added up once by LoadJson; EndRewardAd draws a number below
    /// it.
    /// </summary>
    protected static int m_percentFullValue;
    
    /// <summary>
    /// True from the start of the spin until RouletteSpinEnd; a back press cannot close the popup
    /// while it is set.
    /// </summary>
    protected bool m_isRunning = false;
    protected RoulettePercent m_targetPercent;

    private void Start()
    {
        this.m_UI_SATATE = ScriptPopupRoulette.UI_STATE.CREATED;
    }

    /// <summary>
    /// Shows the buttons again and stops any coroutine, so a reused popup starts idle.
    /// </summary>
    public void Init(bool isPopup = true)
    { 
        this.m_is_popup = isPopup;
        LoadJson();

        for (int i = 0; i < m_RewardList.Count; ++i)
        {
            m_RewardList[i].text = m_percentList[i].Reward.ToString();
        }

        this.m_StartButton.SetActive(true);
        this.m_CloseButton.SetActive(true);
        this.m_isRunning = false;
        StopAllCoroutines();
    }
    
    protected static void LoadJson()
    {
        if (m_percentList != null)
        {
            return;
        }
        
        string rouletteJson = FileIOManager.ReadTextFile("Roulette", ".json");
        JSONNode container = JSON.Parse(rouletteJson);
        int count = container.Count;
        m_percentList = new List<RoulettePercent>(count);
        for (int index = 0; index < count; index++)
        {
            RoulettePercent item = new RoulettePercent();
            
            item.Id = container[index]["Id"].AsInt;
            item.Reward = container[index]["Reward"].AsInt;
            item.Probability = container[index]["Probability"].AsInt;
            m_percentFullValue += item.Probability;

            m_percentList.Add(item);
        }
    }

    public void StartRoulette()
    {
        StartCoroutine(StartRouletteCoroutine());
    }
    
    /// <summary>
    /// The achievement update runs inside try/catch so that a failure there still leads to
    /// EndRewardAd; an ad result that is not a success does nothing.
    /// </summary>
    private IEnumerator StartRouletteCoroutine()
    {
        yield return StartCoroutine(
            G.Ads.RewardAd.ProcessShow(result =>
            {
                if (result.IsSuccess)
                {
                    try
                    {
                        ScriptPopupAchievement.AddValue_NoSendServer(ScriptPopupAchievement.AchievementType.SeeAds, 1);
                        Dictionary<string, string> doc = new Dictionary<string, string>();
                        doc.Add("achiev_info", ScriptPopupAchievement.ToJsonString());
                        StartCoroutine(Net_ST.I.OFF_Save(doc));
                    }
                    catch (Exception)
                    {
                    }
                    EndRewardAd();
                }
            }, "룰렛 돌리기 광고")
        );
    }
    
    /// <summary>
    /// Walks the table, subtracting each weight until the draw falls inside one. E.g. weights 50,
    /// 30 and 20 (total 100) with a draw of 65: 65 is not below 50, which leaves 15; 15 is below
    /// 30, so index 1 wins and the wheel's target z is -7230 + 60 = -7170. The charge, the hint
    /// grant and the save all happen before the wheel moves.
    /// </summary>
    public void EndRewardAd()
    {
        int randValue = UnityEngine.Random.Range(0, m_percentFullValue);
        
        for (int index = 0; index < m_percentList.Count; index++)
        {
            if (randValue < m_percentList[index].Probability)
            {
                m_targetPercent = m_percentList[index];
                this.m_Spiner.to = new Vector3(0, 0, -7230 + index * 60);

                // Subtracts one full gauge rather than setting the value to zero.
                PlayerInfo.RouletteValue -= GlobalDefine.RouletteMaxValue;
                Net_ST.I.INVEN_HINT += m_percentList[index].Reward;
                
                Dictionary<string, string> doc = new Dictionary<string, string>();
                doc.Add("hint", Net_ST.I.INVEN_HINT.ToString());
                doc.Add("roulette_value", PlayerInfo.RouletteValue.ToString());
                StartCoroutine(Net_ST.I.OFF_Save(doc));
                
                break;
            }
            
            randValue -= m_percentList[index].Probability;
        }

        // Both buttons stay hidden during the spin; RouletteSpinEnd brings back only the close
        // button, and the start button returns on the next Init.
        this.m_StartButton.SetActive(false);
        this.m_CloseButton.SetActive(false);
        this.m_Spiner.enabled = true;
        this.m_Spiner.PlayForward();
        this.m_isRunning = true;
    }

    /// <summary>
    /// Opens the reward popup with the hint flag set and the chosen slot's reward.
    /// </summary>
    public void RouletteSpinEnd()
    {
        IXVIRO.I.PopupReward(this, this.transform, IXVIRO.I.Trans("보상 받기"), true, m_targetPercent.Reward, null, null);
        this.m_isRunning = false;
        this.m_CloseButton.SetActive(true);
    }

    public void CallBack(string _type)
    {
        Debug.Log("CallBack: " + _type);
        switch (_type)
        {
            case "ok_방문":
                break;
        }
    }

    private void Update()
    {
        switch (this.m_UI_SATATE)
        {
            case ScriptPopupRoulette.UI_STATE.CREATED:
                if (this.m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled == false)
                {
                    this.m_UI_SATATE = ScriptPopupRoulette.UI_STATE.READY_TOUCH;
                }
                break;
        }

        // A back press closes the popup only in popup mode, in READY_TOUCH, and while no spin is
        // running.
        if (this.m_is_popup)
        {
            if (this.m_UI_SATATE == ScriptPopupRoulette.UI_STATE.READY_TOUCH && IXVIRO.I.Is_PRESS_BACK(this))
            {
                if (!this.m_isRunning)
                {
                    this.Close();
                }
            }
        }
    }

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
        switch (_msg_type)
        {
            default:
                IXVIRO.I.Default_Event(this, this.transform, _msg_type, _msg);
                this.m_UI_SATATE = ScriptPopupRoulette.UI_STATE.READY_TOUCH;
                break;
        }
    }

    /// <summary>
    /// Refreshes the scene objects before the closing tween so they show the reduced RouletteValue.
    /// </summary>
    public void Close()
    {
        if (this.m_UI_SATATE != ScriptPopupRoulette.UI_STATE.READY_TOUCH)
        {
            return;
        }
        
        var button = FindObjectOfType<RouletteButton>();
        if (button != null)
        {
            button.ReloadButtonInfo(PlayerInfo.RouletteValue, false);
        }
        
        var gameClearPopup = FindObjectOfType<GameClearPopup>();
        if (gameClearPopup != null)
        {
            gameClearPopup.CheckAndPlayRouletteFingerAnimation();
        }
        
        this.m_UI_SATATE = ScriptPopupRoulette.UI_STATE.CLOSE_ANI;
        base.GetComponent<UIPlayTween>().Play(true);
    }

    /// <summary>
    /// Destroys the popup only once the shadow's alpha is below 0.1.
    /// </summary>
    public void Closed()
    {
        if (this.m_sprite_shadow.GetComponent<UISprite>().alpha < 0.1f)
        {
            this.m_UI_SATATE = ScriptPopupRoulette.UI_STATE.CLOSED;
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }
}
