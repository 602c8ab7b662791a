/*
 * Runs the ranking sub-screen: two tabs, weekly and best, switch the leaderboard shown by a
 * ScriptPopupRanking, and a separate reward panel presents a pending ranking-reward mail. Offline,
 * initialization shows the offline ranking at once. Online with no nickname, it returns to the
 * main page. Otherwise CheckReward scans the mailbox and ends either on the reward panel or in
 * LoadRankingScore. Claiming the reward in GetReward_Coroutine adds the gems, deletes the mail,
 * rereads the weekly score and saves, then returns to the ranking view. m_rewardMailId and
 * m_rewardValue carry the reward from the scan to the claim, and tempLoadingObj covers each
 * network wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RankingManager : MainSceneManager.SubSceneManagerBase, MonoBehaviour_Event {

    /// <summary>
    /// The numeric values equal the tab indices that CreateTab registers and OnTabClicked casts
    /// back: Week is 0, Sum is 1.
    /// </summary>
    public enum RankingType {
        Week, Sum
    }

    [SerializeField]
    protected GameObject m_RankingPanel;

    [SerializeField]
    protected GameObject m_RewardPanel;

    [SerializeField]
    protected UILabel m_RankingRewardText;
    [SerializeField]
    protected UILabel m_RankingRewardVal;

    [SerializeField]
    GameObject m_chapterTabPrefab;
    [SerializeField]
    GameObject m_chapterTabLinePrefab;
    [SerializeField]
    Transform m_chapterTabTable;

    [SerializeField]
    protected Transform m_PopupParent;

    /// <summary>
    /// SetRankingPanel shows these when connected and the offline list when not, rechecking the
    /// connection on each call.
    /// </summary>
    [SerializeField]
    protected List<GameObject> m_OnlineObjects = new List<GameObject>();
    [SerializeField]
    protected List<GameObject> m_OfflineObjects = new List<GameObject>();

    [SerializeField]
    GameObject tempLoadingObj;

    string m_rewardMailId = string.Empty;

    RankingType m_currentShowType;
    /// <summary>
    /// -1 means no reward is pending. It is set from the rank mail, then reset after the gems are
    /// granted or when no reward mail is found.
    /// </summary>
    int m_rewardValue = -1;

    MainSceneManager m_mainSceneManager;

    private void Start() {
        CreateTab();
    }

    protected void CreateTab() {
        // The table children end up ordered tab, separator, tab, and OnTabClicked relies on tabs
        // sitting at even child indices. Weekly starts active, matching the default value of
        // m_currentShowType (Week).
        var tabObj = Instantiate(m_chapterTabPrefab, m_chapterTabTable, false);
        var tabScr = tabObj.GetComponent<ChapterTab>();
        tabScr.SetText("Weekly");
        tabScr.ChangeText = false;
        tabScr.SetActive(true);
        tabScr.GetComponent<UIMessageEvent>().SetFunc(0, OnTabClicked);

        Instantiate(m_chapterTabLinePrefab, m_chapterTabTable, false);

        tabObj = Instantiate(m_chapterTabPrefab, m_chapterTabTable, false);
        tabScr = tabObj.GetComponent<ChapterTab>();
        tabScr.SetText("Best");
        tabScr.ChangeText = false;
        tabScr.SetActive(false);
        tabScr.GetComponent<UIMessageEvent>().SetFunc(1, OnTabClicked);

        m_chapterTabTable.GetComponent<UITable>().Reposition();
    }

    public void OnTabClicked(int idx) {
        m_currentShowType = (RankingType)idx;

        int childCount = m_chapterTabTable.childCount;
        // i steps over the even children, the tabs, while j counts the tabs. For example, idx 1
        // deactivates child 0 and activates child 2.
        for (int i = 0, j = 0; i < childCount; i += 2, j++) {
            m_chapterTabTable.GetChild(i).GetComponent<ChapterTab>().ChangeActive((int)m_currentShowType == j, (int)m_currentShowType == j);
        }
        SetRankingPanel(true);
    }

    public override void InitializeManager(MainSceneManager mainScene, Action initCallback) {
        m_mainSceneManager = mainScene;

        // Every branch invokes initCallback: directly here and in the no-nickname case, and from
        // the end of CheckReward otherwise.
        if (!Net_ST.I.IsConnect()) {
            SetRankingPanel(true);
            tempLoadingObj.SetActive(false);
            if (initCallback != null) {
                initCallback();
            }
        }
        else {
            if (string.IsNullOrEmpty(STD.I.m_myNick)) {
                if (initCallback != null) {
                    initCallback();
                }
                mainScene.GotoMainPage();
                return;
            }

            StartCoroutine(CheckReward(initCallback));
        }
    }

    /// <summary>
    /// Passing true shows the ranking list and loads it for the current tab; passing false shows
    /// the reward panel instead.
    /// </summary>
    protected void SetRankingPanel(bool isShowRankingPanel) {
        m_RankingPanel.SetActive(isShowRankingPanel);
        m_RewardPanel.SetActive(!isShowRankingPanel);

        var isConnect = Net_ST.I.IsConnect();
        for (int i = 0; i < m_OnlineObjects.Count; i++) {
            m_OnlineObjects[i].SetActive(isConnect);
        }
        for (int i = 0; i < m_OfflineObjects.Count; i++) {
            m_OfflineObjects[i].SetActive(!isConnect);
        }

        if (isShowRankingPanel) {
            ShowRankingPanel(m_currentShowType);
        }
    }

    protected void ShowRankingPanel(RankingType type) {
        // Offline, the tab type is ignored and the offline list is shown. Online, weekly mode
        // passes true to SetMode and the sum ranking passes false.
        if (!Net_ST.I.IsConnect()) {
            m_RankingPanel.GetComponent<ScriptPopupRanking>().InitOffline();
            m_RankingPanel.GetComponent<ScriptPopupRanking>().SetMode(false);
            return;
        }

        switch (type) {
            case RankingType.Week:
                m_RankingPanel.GetComponent<ScriptPopupRanking>().Init("score_week");
                m_RankingPanel.GetComponent<ScriptPopupRanking>().SetMode(true);
                break;
            case RankingType.Sum:
                m_RankingPanel.GetComponent<ScriptPopupRanking>().Init("ranking_sumScore");
                m_RankingPanel.GetComponent<ScriptPopupRanking>().SetMode(false);
                break;
        }
    }

    #region mail

    /// <summary>
    /// Each pass requests the mail list and reads the total count, the first mail id, four skipped
    /// tokens and the title. A title equal to the rank-mail marker is parsed into the reward panel.
    /// Any other mail is fetched and deleted, and the loop repeats, so non-ranking mails ahead of
    /// the reward are used up. Every other outcome breaks out to the normal ranking view.
    /// </summary>
    IEnumerator CheckReward(Action initCallback) {
        tempLoadingObj.SetActive(true);

        while (true) {
            Net_ST.QueueObj _result = new Net_ST.QueueObj();
            Net_ST.I.Call_MailList(this, 0, 1);
            yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result, MSG_TYPE.MAIL_LIST));

            if (_result.IsError == Net_ST.ERROR_TYPE.NONE) {
                int mail_allCount = int.Parse(_result.m_msg_receive.NextToken());

                if (mail_allCount > 0) {
                    m_rewardMailId = _result.m_msg_receive.NextToken();
                    if (!string.IsNullOrEmpty(m_rewardMailId)) {
                        _result.m_msg_receive.Skip(4);

                        string title = _result.m_msg_receive.NextToken();
                        if (title == "$@#__Rank~Mail__!%&") {

                            try {
                                string userIdx = string.Empty;
                                // The body is a comma list of "user:value" entries. After trimming
                                // the outer commas and reversing, the first non-empty entry is
                                // used, which is the last one in the list. For example,
                                // "7:500,12:300," gives "12:300", so m_rewardValue becomes 300.
                                var list = _result.m_msg_receive.NextToken().Trim().Trim(',').Split(',');
                                foreach (var rank in list.Reverse()) {
                                    if (string.IsNullOrEmpty(rank)) continue;
                                    Debug.Log(rank.Trim());
                                    userIdx = rank.Trim().Split(':')[0];
                                    m_rewardValue = int.Parse(rank.Trim().Split(':')[1]);
                                    Debug.Log("ser : " + userIdx + "|" + m_rewardValue);
                                    break;
                                }

                                string rankDesc = string.Empty;
                                // Maps the reward amount to a rank label. Amounts not listed leave
                                // rankDesc empty.
                                switch (m_rewardValue) {
                                    case 500:
                                        rankDesc = "No.1";
                                        break;
                                    case 400:
                                        rankDesc = "No.2";
                                        break;
                                    case 300:
                                        rankDesc = "No.3";
                                        break;
                                    case 200:
                                        rankDesc = "No.4";
                                        break;
                                    case 100:
                                        rankDesc = "No.5";
                                        break;
                                    case 50:
                                        rankDesc = "No.6";
                                        break;
                                    case 45:
                                        rankDesc = "No.7";
                                        break;
                                    case 40:
                                        rankDesc = "No.8";
                                        break;
                                    case 35:
                                        rankDesc = "No.9";
                                        break;
                                    case 30:
                                        rankDesc = "No.10";
                                        break;
                                    case 25:
                                        rankDesc = "In 11nd~10%";
                                        break;
                                    case 20:
                                        rankDesc = "In 11~30%";
                                        break;
                                    case 15:
                                        rankDesc = "In 31~50%";
                                        break;
                                    case 10:
                                        rankDesc = "In 51~70%";
                                        break;
                                    case 5:
                                        rankDesc = "In 70~100%";
                                        break;
                                }

                                m_RankingRewardText.text = IXVIRO.I.Trans("지난 랭킹 게임") + "\n\nScore : "
                                    + PlayerInfo.RankingScore + "\n" + "Rank : " + rankDesc;
                                m_RankingRewardVal.text = m_rewardValue.ToString();

                                SetRankingPanel(false);
                                tempLoadingObj.SetActive(false);
                                if (initCallback != null) {
                                    initCallback();
                                }
                                // Ends the coroutine with the reward panel showing and skips the
                                // fallback after the loop. Claiming then happens through
                                // GetRewardButtonClicked.
                                yield break;
                            }
                            catch (Exception E) {
                                // A parse failure is logged, then the break below falls through to
                                // the normal ranking view with m_rewardValue reset, while
                                // m_rewardMailId still holds the mail id.
                                Debug.LogError(E.Message);
                            }
                            break;
                        }
                        else {
                            // Only the delete result is checked. On success the loop continues and
                            // reads what is now the first mail.
                            _result = new Net_ST.QueueObj();
                            Net_ST.I.Call_MailGet(this, m_rewardMailId);
                            yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result));

                            _result = new Net_ST.QueueObj();
                            Net_ST.I.Call_MailDel(this, m_rewardMailId);
                            yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result));

                            if (_result.IsError != Net_ST.ERROR_TYPE.NONE) {
                                Debug.LogError("네트워크 에러 mList : " + _result.m_netType + "[" + _result.m_msg_sand + "]");
                                break;
                            }
                            else {
                                continue;
                            }
                        }
                    }
                    else {
                        break;
                    }
                }
                else {
                    break;
                }
            }
            else {
                Debug.LogError("네트워크 에러 mList : " + _result.m_netType + "[" + _result.m_msg_sand + "]");
                break;
            }
        }

        // Reached whenever no reward mail ended the coroutine early.
        m_rewardValue = -1;
        GotoRankingPopup();
        tempLoadingObj.SetActive(false);
        if (initCallback != null) {
            initCallback();
        }
    }

    public void GetRewardButtonClicked() {
        tempLoadingObj.SetActive(true);
        StartCoroutine(GetReward_Coroutine());
    }

    /// <summary>
    /// With no mail id, nothing is claimed and the view is just refreshed. Otherwise the steps run
    /// in order: adding the gems (only when m_rewardValue is above 0), deleting the mail, then
    /// rereading the weekly score. Each step is retried until it succeeds. An 11th failure hides
    /// the loading overlay and abandons the claim without refreshing the panel. Because
    /// m_rewardValue drops to -1 once the gems succeed, a repeated claim does not add them again.
    /// </summary>
    IEnumerator GetReward_Coroutine() {
        if (string.IsNullOrEmpty(m_rewardMailId)) {

        }
        else {
            {
                bool isBreakLoop = false;
                int breakCount = 0;
                Net_ST.QueueObj _result = new Net_ST.QueueObj();
                if (m_rewardValue > 0) {
                    _result = new Net_ST.QueueObj();
                    while (!isBreakLoop) {
                        Net_ST.I.Call_PrivateValAdd(this, "gem", m_rewardValue);
                        yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result));

                        if (_result.IsError != Net_ST.ERROR_TYPE.NONE) {
                            Debug.LogError("네트워크 에러 pvAdd : " + _result.m_netType + "[" + _result.m_msg_sand + "]");
                            breakCount++;
                            if (breakCount > 10) {
                                tempLoadingObj.SetActive(false);
                                yield break;
                            }
                        }
                        else {
                            // The local gem count changes only after the server accepted the add.
                            // The save at the end sends this updated value.
                            Net_ST.I.INVEN_GEM += m_rewardValue;
                            isBreakLoop = true;

                            m_rewardValue = -1;
                        }
                    }
                    // Resets the loop flag and failure count so each following step gets its own
                    // ten retries.
                    isBreakLoop = false;
                    breakCount = 0;
                }


                _result = new Net_ST.QueueObj();
                while (!isBreakLoop) {
                    Net_ST.I.Call_MailDel(this, m_rewardMailId);
                    yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result));

                    if (_result.IsError != Net_ST.ERROR_TYPE.NONE) {
                        Debug.LogError("네트워크 에러 mGet : " + _result.m_netType + "[" + _result.m_msg_sand + "]");
                        breakCount++;
                        if (breakCount > 10) {
                            tempLoadingObj.SetActive(false);
                            yield break;
                        }
                    }
                    else {
                        isBreakLoop = true;
                    }
                }

                isBreakLoop = false;
                breakCount = 0;
                _result = new Net_ST.QueueObj();
                while (!isBreakLoop) {
                    Net_ST.I.Call_PrivateValGet(this, "score_week");
                    yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result));

                    if (_result.IsError != Net_ST.ERROR_TYPE.NONE) {
                        Debug.LogError("네트워크 에러 mGet : " + _result.m_netType + "[" + _result.m_msg_sand + "]");
                        breakCount++;
                        if (breakCount > 10) {
                            tempLoadingObj.SetActive(false);
                            yield break;
                        }
                    }
                    else {
                        // An empty score token sets the score to 0.
                        var scoreVal = _result.m_msg_receive.NextToken();
                        if (!string.IsNullOrEmpty(scoreVal)) {
                            PlayerInfo.RankingScore = int.Parse(scoreVal);
                        }
                        else {
                            PlayerInfo.RankingScore = 0;
                        }
                        isBreakLoop = true;
                    }
                }

                // The achievement increment is not sent on its own. It goes out with the gem count
                // in the single OFF_Save call below.
                ScriptPopupAchievement.AddValue_NoSendServer(ScriptPopupAchievement.AchievementType.GetRankReward, 1);
                var _data = new Dictionary<string, string>();
                _data.Add("gem", Net_ST.I.INVEN_GEM.ToString());
                _data.Add("achiev_info", ScriptPopupAchievement.ToJsonString());
                StartCoroutine(Net_ST.I.OFF_Save(_data, null, false));
            }
        }

        GotoRankingPopup();
        tempLoadingObj.SetActive(false);

        yield break;
    }
    #endregion

    public void GotoRankingPopup() {
        StartCoroutine(LoadRankingScore());
    }

    IEnumerator LoadRankingScore() {
        tempLoadingObj.SetActive(true);

        // A positive offline score is first added to the server's weekly score and cleared locally
        // only on success, so a failed upload is retried on the next load. The cs_msg value is
        // sent without waiting for its own reply.
        if (PlayerInfo.OfflineRankScore > 0) {
            Net_ST.I.Call_PrivateValSet(this, "cs_msg", "sAD_Of : " + PlayerInfo.OfflineRankScore);
            Net_ST.QueueObj resQue = new Net_ST.QueueObj();
            Net_ST.I.Call_PrivateValAdd(this, "score_week", PlayerInfo.OfflineRankScore);
            yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, resQue, MSG_TYPE.VALUE_ADD));

            if (resQue.IsError != Net_ST.ERROR_TYPE.NONE) {
                Debug.LogError("네트워크 에러 sAD : " + resQue.m_netType + "[" + resQue.m_msg_sand + "]");
            }
            else {
                PlayerInfo.OfflineRankScore = 0;
            }
        }

        Net_ST.QueueObj _result = new Net_ST.QueueObj();
        Net_ST.I.Call_PrivateValGet(this, "score_week");
        yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result, MSG_TYPE.VALUE_GET));

        // A read error is only logged, and the token is still read. An empty token leaves
        // RankingScore unchanged, unlike GetReward_Coroutine, which sets it to 0.
        if (_result.IsError != Net_ST.ERROR_TYPE.NONE) {
            Debug.LogError("네트워크 에러 sG : " + _result.m_netType + "[" + _result.m_msg_sand + "]");
        }

        var scoreVal = _result.m_msg_receive.NextToken();
        if (!string.IsNullOrEmpty(scoreVal)) {
            PlayerInfo.RankingScore = int.Parse(scoreVal);
        }

        SetRankingPanel(true);
        tempLoadingObj.SetActive(false);

        yield break;
    }

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg) {
        Debug.Log("CallBack: " + _msg_type);
    }

    public void StartGameButtonClicked() {
        StartCoroutine(StartRankGame());
    }

    IEnumerator StartRankGame() {
        // LoadStage runs before the transition, so GameInfo already holds the ranking stage when
        // the InGame scene initializes.
        LoadStage();
        SceneController.GetInstance().SwitchSceneWithEyeCatch(m_PopupParent, SceneController.SceneList.InGame);
        yield break;
    }

    public static void LoadStage() {
        // Uses the server score when connected and the offline score otherwise. The loop subtracts
        // each entry's ScorePoint while the remaining score covers it, wrapping to index 0 past
        // the end. With points [100, 200, 300], a score of 350 stops at index 2 with 50 left, and
        // a score of 650 wraps round and stops at index 0 with 50 left.
        int scoreVal = Net_ST.I.IsConnect() ? PlayerInfo.RankingScore : PlayerInfo.OfflineRankScore;
        int mapIdx = 0;
        while (true) {
            if (scoreVal >= RankGameStageSelectInfoList.InfoList[mapIdx].ScorePoint) {
                scoreVal -= RankGameStageSelectInfoList.InfoList[mapIdx].ScorePoint;
                mapIdx++;
                if (mapIdx >= RankGameStageSelectInfoList.InfoList.Count) {
                    mapIdx = 0;
                }
            }
            else {
                break;
            }
        }

        GameInfo.CurrentPlayGameType = GameInfo.GamePlayType.Ranking;
        GameInfo.RankingStageClass = RankGameStageSelectInfoList.InfoList[mapIdx].QuestClass;
        GameInfo.RankMapIndex = mapIdx;
        // Picks a random map of that class and writes the map data and stage number into GameInfo.
        ChapterList.GetRandomMapDataByClassType(ChapterList.StringToChapterClass(GameInfo.RankingStageClass), out GameInfo.CurrentBaseData, out GameInfo.CurrentStageNum);
    }

    public override void GoBackButtonClicked() {
        m_mainSceneManager.GotoMainPage();
    }

    public void OpenLeaderBoardButtonClicked() {
		G.Platform.Game.ShowLeaderboardUi ("LeaderboardId");
    }

    public override void OpenStarShop() {
        m_mainSceneManager.OpenShopPopup();
    }

    /// <summary>
    /// Always reports the key as handled, after returning to the main page.
    /// </summary>
    public override bool OnBackKey() {
        GoBackButtonClicked();
        return true;
    }
}
