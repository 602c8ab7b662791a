/*
 * Shows the stage-clear popup for normal, daily-quest and ranking games, records the result, and
 * then hands control back to GameManager. PopupInitialize picks the panel from
 * GameInfo.CurrentPlayGameType and starts one Clear_ coroutine. That coroutine updates player
 * state, saves it through Net_ST.OFF_Save, plays the panel animation and finally sets m_status_ok.
 * In normal games the gain over the best star count adds gems and roulette value, and drives
 * flying-star and finger animations on the roulette button chosen for the stage. The button
 * handlers may show an interstitial ad, gated by CheckAdShow, before calling
 * GameManager.GameEndPopupCallback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class GameClearPopup : PopupBase, MonoBehaviour_Event
{
    [SerializeField] protected GameObject m_NormalClearObj;
    [SerializeField] protected MeshRenderer m_NormalBgEffect;
    [SerializeField] protected List<Transform> m_StarList;
    [SerializeField] protected UILabel m_StageClearCelebrationText;
    [SerializeField] protected UITable m_StageClearTextTable;
    [SerializeField] protected UITable m_BonusTextTable;
    [SerializeField] protected UILabel m_BonusStarCountText;
    [SerializeField] protected UILabel m_StageCount;
    [SerializeField] protected GameObject m_NextButton;
    [SerializeField] protected GameObject m_GiftRoundObj;
    [SerializeField] protected RouletteButton m_RouletteButton_Normal;
    [SerializeField] protected UISprite m_RouletteButtonClickFinger_Normal;

    [SerializeField] protected GameObject m_AllClearObj;
    [SerializeField] protected List<Transform> m_AllClearStarList;
    [SerializeField] protected UITable m_ClearRewardTable;
    [SerializeField] protected UILabel m_RewardValueText;
    [SerializeField] protected RouletteButton m_RouletteButton_AllClear;
    [SerializeField] protected UISprite m_RouletteButtonClickFinger_AllClear;

    /// <summary>
    /// Holds either the normal or the all-clear roulette button. It is assigned only in
    /// Clear_NormalGame, and FlyingStar reads it afterwards.
    /// </summary>
    protected RouletteButton m_RouletteButton;
    /// <summary>
    /// Finger sprite paired with m_RouletteButton and chosen at the same point.
    /// CheckAndPlayRouletteFingerAnimation reads it, so that method needs Clear_NormalGame to have
    /// run first.
    /// </summary>
    protected UISprite m_RouletteButtonClickFinger;

    [SerializeField] protected GameObject m_DailyQuestClearObj;
    [SerializeField] protected UILabel m_DailyQuestRewardCounterText;
    [SerializeField] protected UILabel m_RewardItemText;

    [SerializeField] protected GameObject m_RankingClearObj;
    [SerializeField] protected UILabel m_RankStageClearCelebrationText;
    [SerializeField] protected UILabel m_RankingScoreText;
    [SerializeField] protected UITable m_myRankTable;
    [SerializeField] protected UILabel m_MyRankText;
    [SerializeField] protected UISprite m_ArrowObj;
    [SerializeField] protected string m_ArrowUpName;
    [SerializeField] protected string m_ArrowDownName;

    [SerializeField] protected Transform m_PopupManager;

    [SerializeField] protected GameObject LoadingObjTemp;

    /// <summary>
    /// Static, so every popup instance shares it for the whole app session. -1 means it has not yet
    /// been loaded from GlobalDefine.Public_Ad_Round.
    /// </summary>
    private static int blockAdCount = -1;

    /// <summary>
    /// Stays false until the running Clear_ coroutine reaches its end, and OnGoToListButton ignores
    /// clicks until then. On the ranking NetError path it stays false.
    /// </summary>
    private bool m_status_ok = false;
    /// <summary>
    /// Static toggle used by CheckAdShow. It is set when that method returns true, and the next
    /// gated call clears it and returns false.
    /// </summary>
    private static bool isChecked;

    /// <summary>
    /// Filled in Clear_NormalGame with child 3 of each star slot, so index i is the flying star for
    /// star position i.
    /// </summary>
    protected List<GameObject> m_FlyingStarList = new List<GameObject>(3);

    /// <summary>
    /// Returns true at once without waiting for the coroutine it starts. A play type outside the
    /// three cases starts nothing, which leaves m_status_ok false, so the list button never
    /// responds.
    /// </summary>
    public override bool PopupInitialize(object data)
    {
        GlobalInputManager.AppPauseCheck = false;
        m_status_ok = false;
        //버그 방지용 데이터 서버저장
        Dictionary<string, string> _data = new Dictionary<string, string>();
        _data.Add("cs_msg", "Etd");
        StartCoroutine(Net_ST.I.OFF_Save(_data));

        // The normal and all-clear panels split on IsFinalStage, so in a normal game exactly one
        // of the two is active. The ranking panel stays hidden until Clear_RankGame finishes its
        // server work.
        m_NormalClearObj.SetActive(GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.NormalGame && !GameInfo.IsFinalStage);
        m_AllClearObj.SetActive(GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.NormalGame && GameInfo.IsFinalStage);
        m_DailyQuestClearObj.SetActive(GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.DailyQuest);
        m_RankingClearObj.SetActive(false);

        SoundManager.PlayEffectSound(SoundList.Sound_Effect_Finish, false);
        switch (GameInfo.CurrentPlayGameType)
        {
            case GameInfo.GamePlayType.NormalGame:
                StartCoroutine(Clear_NormalGame());
                break;
            case GameInfo.GamePlayType.DailyQuest:
                StartCoroutine(Clear_DailyQuest());
                break;
            case GameInfo.GamePlayType.Ranking:
                StartCoroutine(Clear_RankGame());
                break;
            default:
                break;
        }
        return true;
    }

    /// <summary>
    /// Each threshold is tested on its own, so a count of 2500 completes the 100, 1000 and 2000
    /// achievements in the same call.
    /// </summary>
    void SetAchievNormal()
    {
        if (PlayerInfo.AllClearCount >= 100)
            G.Platform.Game.SetAchievementComplete(GlobalDefine.Achi_StageClear_100);

        if (PlayerInfo.AllClearCount >= 1000)
            G.Platform.Game.SetAchievementComplete(GlobalDefine.Achi_StageClear_1000);

        if (PlayerInfo.AllClearCount >= 2000)
            G.Platform.Game.SetAchievementComplete(GlobalDefine.Achi_StageClear_2000);

        if (PlayerInfo.AllClearCount >= 3000)
            G.Platform.Game.SetAchievementComplete(GlobalDefine.Achi_StageClear_3000);

        if (PlayerInfo.AllClearCount >= 5000)
            G.Platform.Game.SetAchievementComplete(GlobalDefine.Achi_StageClear_5000);

        ScriptPopupAchievement.SetValue_NoSendServer(ScriptPopupAchievement.AchievementType.StageClear, PlayerInfo.AllClearCount);

        // Counts the chapters in the current chapter's class whose clear count has reached their
        // stage count. For example, three fully cleared chapters out of five gives 3, which goes
        // to that class's package achievement; a class outside the four cases updates none.
        int clearedChapterCount = 0;
        foreach(ChapterList.Chapter chapter in ChapterList.GetChapterByClassType(GameInfo.CurrentBaseData.ParentChapter.ChapterClass))
        {
            if(PlayerInfo.GetClearCount(chapter.Id) >= chapter.AllStageCount)
            {
                ++clearedChapterCount;
            }
        }

        switch(GameInfo.CurrentBaseData.ParentChapter.ChapterClass)
        {
            case ChapterClassType.Basic:
            ScriptPopupAchievement.SetValue_NoSendServer(ScriptPopupAchievement.AchievementType.PackageClear_Basic, clearedChapterCount);
            break;
            case ChapterClassType.Difficult:
            ScriptPopupAchievement.SetValue_NoSendServer(ScriptPopupAchievement.AchievementType.PackageClear_Difficult, clearedChapterCount);
            break;
            case ChapterClassType.Expert:
            ScriptPopupAchievement.SetValue_NoSendServer(ScriptPopupAchievement.AchievementType.PackageClear_Expert, clearedChapterCount);
            break;
            case ChapterClassType.Challenge:
            ScriptPopupAchievement.SetValue_NoSendServer(ScriptPopupAchievement.AchievementType.PackageClear_Challenge, clearedChapterCount);
            break;
        }

        // The values above were set without sending, so the whole achievement JSON is saved here
        // in one request.
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("achiev_info", ScriptPopupAchievement.ToJsonString());
        StartCoroutine(Net_ST.I.OFF_Save(data));
    }

    void SetAchievDailyQuest()
    {
        ScriptPopupAchievement.AddValue_NoSendServer(ScriptPopupAchievement.AchievementType.DailyQuestClear, 1);
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("achiev_info", ScriptPopupAchievement.ToJsonString());
        StartCoroutine(Net_ST.I.OFF_Save(data));
    }

    /// <summary>
    /// Counts one more ranked play and saves the achievements. It reports RankingSumScore to the
    /// leaderboard only when connected, and on iPhone and Android only after the matching platform
    /// sign-in. Other platforms report without any sign-in check.
    /// </summary>
    void SetAchievRankGame()
    {
        ScriptPopupAchievement.AddValue_NoSendServer(ScriptPopupAchievement.AchievementType.PlayRankGame, 1);
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("achiev_info", ScriptPopupAchievement.ToJsonString());
        StartCoroutine(Net_ST.I.OFF_Save(data));

        if (Net_ST.I.IsConnect())
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    if (!G.Platform.IsAuth(ServiceType.GameCenter))
                    {
                        return;
                    }
                    break;
                case RuntimePlatform.Android:
                    if (!G.Platform.IsAuth(ServiceType.Google))
                    {
                        return;
                    }
                    break;
            }

            G.Platform.Game.ReportLeaderboardScore("LeaderboardId", PlayerInfo.RankingSumScore);
        }
    }

    /// <summary>
    /// First records the clear and any star gain, saving each before the next step. It then sets up
    /// the roulette button, plays the panel animation with table repositioning, and launches the
    /// flying stars.
    /// </summary>
    IEnumerator Clear_NormalGame()
    {
        // The stage counts as already cleared when the chapter's clear count is at or above its
        // number. For example, a clear count of 12 with stage 10 gives true.
        bool isAlreadyCleard = PlayerInfo.GetClearCount(GameInfo.CurrentBaseData.ParentChapter.Id) >= GameInfo.CurrentStageNum;
        int chapterClearCount = PlayerInfo.GetClearCount(GameInfo.CurrentBaseData.ParentChapter.Id);

        StageTimerDataList.StageTimerData timerInfo = StageTimerDataList.GetTimerData(ChapterList.ChapterClassToString(GameInfo.CurrentBaseData.ParentChapter.ChapterClass));

        //해당 스테이지의 점수값
        D_Int32 lastStarCount = StageInfo.GetStarCount(GameInfo.CurrentBaseData.ParentChapter.Id, GameInfo.CurrentStageNum);
        // Three stars remain when the play time is above every threshold.
        D_Int32 nowStarCount = 3;

        // The first index whose threshold is at least NowTime gives index + 1 stars. With
        // thresholds {30, 60} and NowTime 45, index 0 fails and index 1 matches, giving 2.
        for (int i = 0; i < timerInfo.TimeCount.Count; i++)
        {
            if (GameManager.NowTime <= timerInfo.TimeCount[i])
            {
                nowStarCount = i + 1;
                break;
            }
        }

        //점수 증가량
        D_Int32 starDiffValue = nowStarCount - lastStarCount;

        // The background effect plays only for two or more stars.
        m_NormalBgEffect.enabled = nowStarCount > 1;

        List<Transform> starTSList = GameInfo.IsFinalStage == true ? m_AllClearStarList : m_StarList;
        m_FlyingStarList.Clear();
        for (int i = 0; i < m_StarList.Count; i++)
        {
            // Children 0 and 2 show for earned stars and child 1 for unearned ones. Child 3 is the
            // flying star, collected below and hidden until it flies.
            starTSList[i].GetChild(0).gameObject.SetActive(i < nowStarCount);
            starTSList[i].GetChild(2).gameObject.SetActive(i < nowStarCount);
            starTSList[i].GetChild(1).gameObject.SetActive(i >= nowStarCount);

            m_FlyingStarList.Add(starTSList[i].GetChild(3).gameObject);
        }

        // A worse result gives a negative difference, for example a best of 3 and now 2 gives -1.
        // It is shown as "0" and pays nothing below.
        m_BonusStarCountText.text = starDiffValue < 0 ? "0" : starDiffValue.ToString();

        //모든 날아가는 별 비활성화
        for (int i = 0; i < m_FlyingStarList.Count; i++)
        {
            m_FlyingStarList[i].SetActive(false);
        }

        // The final stage uses the all-clear panel's button and finger, and other stages use the
        // normal panel's.
        m_RouletteButton = GameInfo.IsFinalStage == true ? m_RouletteButton_AllClear : m_RouletteButton_Normal;
        m_RouletteButtonClickFinger = GameInfo.IsFinalStage == true ? m_RouletteButtonClickFinger_AllClear : m_RouletteButtonClickFinger_Normal;

        // The celebration text is skipped only on the first clear of a final stage, where the
        // all-clear panel is shown instead.
        if (!GameInfo.IsFinalStage || isAlreadyCleard)
        {
        
            if (nowStarCount == 1)
            {
                m_StageClearCelebrationText.text = GlobalDefine.StageClearTexts_Star1[UnityEngine.Random.Range(0, GlobalDefine.StageClearTexts_Star1.Length)];
            }
            else
            {
                m_StageClearCelebrationText.text = GlobalDefine.StageClearTexts_StarOther[UnityEngine.Random.Range(0, GlobalDefine.StageClearTexts_StarOther.Length)];
            }
        }

        //스테이지 기록 갱신
        if (!isAlreadyCleard)
        {
            // Adds the stages between the old clear count and this one, for example cleared 10 and
            // stage 12 adds 2. chapterClearCount is updated so the stage label below shows the new
            // count.
            PlayerInfo.AllClearCount += (GameInfo.CurrentStageNum - chapterClearCount);
            PlayerInfo.SetClearCount(GameInfo.CurrentBaseData.ParentChapter.Id, GameInfo.CurrentStageNum);
            chapterClearCount = GameInfo.CurrentStageNum;

            // The chapter reward in gems is paid only on the first clear of the final stage.
            if (GameInfo.IsFinalStage)
            {
				Net_ST.I.INVEN_GEM += GameInfo.CurrentBaseData.ParentChapter.ChapterClearReward;
            }

            Dictionary<string, string> _data = new Dictionary<string, string>();
            _data.Add("gem", Net_ST.I.INVEN_GEM.ToString());
            _data.Add("chapter_info", PlayerInfo.ToJsonString());
			// The save finishes before achievements are computed from the new counts. The try
			// below keeps an achievement failure from stopping the popup.
			yield return StartCoroutine(Net_ST.I.OFF_Save(_data));
            try
            {
                SetAchievNormal();
            }
            catch(Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        //돌림판
        int beforeRouletteValue = PlayerInfo.RouletteValue;
        // Only a better result pays: each new star adds one gem and one roulette point and stores
        // the new best, so going from 1 to 3 stars adds 2 of each. beforeRouletteValue was read
        // before this step.
        if (starDiffValue > 0)
        {
			Net_ST.I.INVEN_GEM += starDiffValue;
            StageInfo.SetStarCount(GameInfo.CurrentBaseData.ParentChapter.Id, GameInfo.CurrentStageNum, nowStarCount);
            PlayerInfo.RouletteValue += starDiffValue;
            Dictionary<string, string> _data = new Dictionary<string, string>();
            _data.Add("gem", Net_ST.I.INVEN_GEM.ToString());
            _data.Add("stage_info", StageInfo.ToJsonString());
            _data.Add("roulette_value", PlayerInfo.RouletteValue.ToString());
            yield return StartCoroutine(Net_ST.I.OFF_Save(_data));
        }

        // The button starts from the value before the bonus, and FlyingStar raises it as each star
        // lands. Clicking it opens the roulette popup.
        m_RouletteButton.InitRouletteButton(beforeRouletteValue, () =>
        {
            IXVIRO.I.PopupRoulette(this, m_PopupManager);
        });


        //UI 연출
        if (GameInfo.IsFinalStage)
        {
            // Sums the first-clear chapter reward and the positive star gain. For example, a
            // reward of 10 plus 2 new stars shows 12; a repeat clear with no gain shows 0.
            D_Int32 rewardValue = (isAlreadyCleard == true ? 0 : GameInfo.CurrentBaseData.ParentChapter.ChapterClearReward) + (starDiffValue < 0 ? 0 : starDiffValue);
            m_RewardValueText.text = rewardValue.ToString();

            m_ClearRewardTable.gameObject.SetActive(starDiffValue > 0);
            m_GiftRoundObj.SetActive(false);

            // Repositions the table every frame while the panel animation plays, then stops after
            // the wait.
            Coroutine reposCoroutine = StartCoroutine(Reposition_Coroutine(m_ClearRewardTable));

            m_AllClearObj.GetComponent<Animation>().Play();

            yield return new WaitForUnscaledSeconds(1.0f);

            StopCoroutine(reposCoroutine);
        }
        else
        {
            // chapterClearCount already includes this clear if it was new, for example "12 / 50".
            m_StageCount.text = chapterClearCount + " / " + GameInfo.CurrentBaseData.ParentChapter.AllStageCount;
            m_NextButton.SetActive(!GameInfo.IsFinalStage);
            // Shows the gift marker when the next stage is a multiple of 25 and not yet cleared.
            // For example, finishing stage 24 shows it while the clear count is below 25.
            m_GiftRoundObj.SetActive((GameInfo.CurrentStageNum + 1) % 25 == 0 && PlayerInfo.GetClearCount(GameInfo.CurrentBaseData.ParentChapter.Id) < (GameInfo.CurrentStageNum + 1));


            m_BonusTextTable.gameObject.SetActive(starDiffValue > 0);

            // The bonus table is repositioned only when it is visible, that is when stars were
            // gained.
            if (starDiffValue <= 0)
            {
                Coroutine reposCoroutine = StartCoroutine(Reposition_Coroutine(m_StageClearTextTable));

                m_NormalClearObj.GetComponent<Animation>().Play();
                yield return new WaitForUnscaledSeconds(1.3f);
                StopCoroutine(reposCoroutine);
            }
            else
            {
                Coroutine reposCoroutine1 = StartCoroutine(Reposition_Coroutine(m_StageClearTextTable));
                Coroutine reposCoroutine2 = StartCoroutine(Reposition_Coroutine(m_BonusTextTable));

                m_NormalClearObj.GetComponent<Animation>().Play();
                yield return new WaitForUnscaledSeconds(1.3f);
                StopCoroutine(reposCoroutine1);
                StopCoroutine(reposCoroutine2);
            }
        }

        //별 날아가는 연출
        if (starDiffValue > 0)
        {
            // Not waited on, so m_status_ok is set while the stars are still flying.
            StartCoroutine(FlyingStarStart(lastStarCount, nowStarCount, beforeRouletteValue));
        }

        m_status_ok = true;
    }

    /// <summary>
    /// Flies one star per newly earned position, 0.1 s apart, each carrying the next roulette
    /// value. For example, going from 1 to 3 stars with a roulette value of 5 flies stars 1 and 2
    /// with values 6 and 7.
    /// </summary>
    IEnumerator FlyingStarStart(int beforeCount, int nowCount, int rouletteValue)
    {
        if (beforeCount < nowCount)
        {
            for (int i = beforeCount; i < nowCount; i++)
            {
                rouletteValue++;
                StartCoroutine(FlyingStar(m_FlyingStarList[i], rouletteValue));
                yield return new WaitForUnscaledSeconds(0.1f);
            }
        }
    }

    /// <summary>
    /// Plays the star's animation, waits until it ends, then hides the star. It then updates the
    /// roulette button to this star's value and rechecks the finger hint.
    /// </summary>
    IEnumerator FlyingStar(GameObject star, int rouletteValue)
    {
        star.SetActive(true);

        Animation ani = star.GetComponent<Animation>();
        ani.Play();

        while (ani.isPlaying)
        {
            yield return null;
        }

        star.SetActive(false);
        m_RouletteButton.ReloadButtonInfo(rouletteValue, true);
        CheckAndPlayRouletteFingerAnimation();
    }

	/// <summary>
	/// The finger appears only when online and the roulette value has reached
	/// GlobalDefine.RouletteMaxValue; otherwise it is hidden. Each call that shows it starts its
	/// own blink loop.
	/// </summary>
	public void CheckAndPlayRouletteFingerAnimation()
	{
        if (Net_ST.I.IsConnect() && PlayerInfo.RouletteValue >= GlobalDefine.RouletteMaxValue)
        {
            m_RouletteButtonClickFinger.gameObject.SetActive(true);
            StartCoroutine(ClickAnimationPlay());
        }
        else
        {
            m_RouletteButtonClickFinger.gameObject.SetActive(false);
        }
	}

	/// <summary>
	/// Swaps the finger sprite every 0.5 s. The loop has no exit of its own.
	/// </summary>
	IEnumerator ClickAnimationPlay()
    {
        WaitForSeconds waitTime = new WaitForSeconds(0.5f);
        while (true)
        {
            m_RouletteButtonClickFinger.spriteName = "finger_2";

            yield return waitTime;

            m_RouletteButtonClickFinger.spriteName = "finger_1";
            yield return waitTime;
        }
    }

    /// <summary>
    /// Calls Reposition once per frame with no exit of its own, so callers start it and stop it
    /// with StopCoroutine after a fixed wait.
    /// </summary>
    IEnumerator Reposition_Coroutine(UITable table)
    {
        bool loopBreak = false;
        while (!loopBreak)
        {
            table.Reposition();
            yield return null;
        }
    }

    /// <summary>
    /// Pays the day's hint reward, bumps the quest's clear count and last play time, and saves the
    /// achievements and then the hints with the quest info. The animation plays only after that
    /// save returns.
    /// </summary>
    IEnumerator Clear_DailyQuest()
    {
        m_DailyQuestRewardCounterText.text = GameInfo.DailyRewardCount.ToString();
        m_RewardItemText.text = "Bonus  " + GameInfo.DailyRewardCount + " Hint!";

        DailyQuestInfoList.GetInfo(GameInfo.DailyQuestId).ClearCount++;
        DailyQuestInfoList.GetInfo(GameInfo.DailyQuestId).LastPlayTime = DateTime.Now;

        Net_ST.I.INVEN_HINT += GameInfo.DailyRewardCount;

        SetAchievDailyQuest();
        Dictionary<string, string> _data = new Dictionary<string, string>();
        _data.Add("hint", Net_ST.I.INVEN_HINT.ToString());
        _data.Add("dailyQuest_info", DailyQuestInfoList.ToJsonString());
        yield return StartCoroutine(Net_ST.I.OFF_Save(_data));

        m_DailyQuestClearObj.GetComponent<Animation>().Play();
        m_status_ok = true;
    }

    /// <summary>
    /// Turns play time into a score from RankGameStageSelectInfo. Online, it adds the score on the
    /// server and reads back the totals and rank, and any failure ends in the error popup. Offline,
    /// it banks the score in PlayerInfo.OfflineRankScore.
    /// </summary>
    IEnumerator Clear_RankGame()
    {
        LoadingObjTemp.SetActive(true);
        m_RankingClearObj.GetComponent<Animation>().Stop();
        m_RankStageClearCelebrationText.text = GlobalDefine.StageClearTexts_StarOther[UnityEngine.Random.Range(0, GlobalDefine.StageClearTexts_StarOther.Length)];

        //서버 갱신
        RankGameStageSelectInfoList.RankGameStageSelectInfo timerInfo = RankGameStageSelectInfoList.InfoList[GameInfo.RankMapIndex];
        List<int> timeList = timerInfo.TimeCount;

        //현재 결과 점수 구하기
        D_Int32 scoreIndex = -1;

        // scoreIndex becomes the first index whose time limit is at least NowTime, or
        // timeList.Count when none is. For example, limits {30, 60} with NowTime 70 give 2.
        scoreIndex = 0;
        while (scoreIndex < timeList.Count)
        {
            if (GameManager.NowTime <= timeList[scoreIndex])
            {
                break;
            }

            scoreIndex++;
        }

        if (scoreIndex < 0)
        {
            scoreIndex = 0;
        }
        else if (scoreIndex >= timerInfo.TimeReward.Count)
        {
            // Clamps to the last reward. With two rewards, index 2 becomes 1.
            scoreIndex = timerInfo.TimeReward.Count - 1;
        }

        //최종 결과 점수
        D_Int32 finalCalcScore = timerInfo.TimeReward[scoreIndex];

        //UI 연출
        if (Net_ST.I.IsConnect())
        {
            #region 연결 되있을 때

            //최대 랭킹 점수 갱신
            int lastRank = -1;
      
            // Order of the online steps: read the rank, add score_week, read it back, add and read
            // ranking_sumScore, add one play, then read the rank again. Only the reads are
            // awaited.
            Net_ST.QueueObj _result = new Net_ST.QueueObj();
            // This first rank query runs before the new score is added, so it gives the earlier
            // standing used for the arrow.
            Net_ST.I.Call_RankMy(this, "score_week", 0, 1, null);
            yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result, MSG_TYPE.RANK_MY));
            if (_result.IsError != 0)
            {
                Debug.LogError("네트워크 에러 GetRank : " + _result.m_netType
                    + "[" + _result.m_msg_sand + "]");

                // Nothing was sent yet, so this run's score is banked as an offline clear's is.
                PlayerInfo.OfflineRankScore += finalCalcScore;
                goto NetError;
            }

            try
            {
                // Takes the number before ':' in the first token and raises it by one when it
                // exceeds the second token. Any parse failure leaves -1, which hides the arrow
                // later.
                lastRank = int.Parse(_result.m_msg_receive.NextToken().Split(':')[0]);

                if (lastRank > int.Parse(_result.m_msg_receive.NextToken()))
                {
                    ++lastRank;
                }
            }
            catch(Exception e)
            {
                Debug.LogError(e.Message);
                lastRank = -1;
            }

            Net_ST.I.Call_PrivateValSet(this, "cs_msg", "a_S : " + timerInfo.TimeReward[scoreIndex]
                    + " + " + PlayerInfo.OfflineRankScore + " / N : " + PlayerInfo.RankingScore);
            // The banked offline score joins this run's score, for example 10 + 25 sends 35. It is
            // then reset so it is counted only once.
            finalCalcScore += PlayerInfo.OfflineRankScore;
            Net_ST.I.Call_PrivateValAdd(this, "score_week", finalCalcScore);
            PlayerInfo.OfflineRankScore = 0;

            _result = new Net_ST.QueueObj();
            Net_ST.I.Call_PrivateValGet(this, "score_week");
            yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result, MSG_TYPE.VALUE_GET));
            if (_result.IsError != 0)
            {
                Debug.LogError("네트워크 에러 GetScore : " + _result.m_netType
                    + "[" + _result.m_msg_sand + "]");

                goto NetError;
            }

            // The previous score is kept so a reply that fails to parse leaves the old value
            // shown.
            int tempValue = PlayerInfo.RankingScore;
            try
            {
                PlayerInfo.RankingScore = int.Parse(_result.m_msg_receive.NextToken());
                m_RankingScoreText.text = "Score : " + PlayerInfo.RankingScore;
            }
            catch(Exception e)
            {
                Debug.LogError(e.Message);
                PlayerInfo.RankingScore = tempValue;
                m_RankingScoreText.text = "Score : " + tempValue;
            }
            

            // The same combined score is added to the running sum that SetAchievRankGame later
            // reports to the leaderboard.
            Net_ST.I.Call_PrivateValAdd(this, "ranking_sumScore", finalCalcScore);

            _result = new Net_ST.QueueObj();
            Net_ST.I.Call_PrivateValGet(this, "ranking_sumScore");
            yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result, MSG_TYPE.VALUE_GET));
            if (_result.IsError != 0)
            {
                Debug.LogError("네트워크 에러 GetSumScore : " + _result.m_netType
                    + "[" + _result.m_msg_sand + "]");

                goto NetError;
            }

            tempValue = PlayerInfo.RankingSumScore;
            try
            {
                PlayerInfo.RankingSumScore = int.Parse(_result.m_msg_receive.NextToken());
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                PlayerInfo.RankingSumScore = tempValue;
            }

            Net_ST.I.Call_PrivateValAdd(this, "ranking_playCount", 1);

            _result = new Net_ST.QueueObj();
            // Queried after the score update to compare with lastRank.
            Net_ST.I.Call_RankMy(this, "score_week", 0, 1, null);
            yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result, MSG_TYPE.RANK_MY));
            if (_result.IsError != 0)
            {
                Debug.LogError("네트워크 에러 GetRank : " + _result.m_netType
                    + "[" + _result.m_msg_sand + "]");

                goto NetError;
            }

            try
            {
                int myRank = int.Parse(_result.m_msg_receive.NextToken().Split(':')[0]);

                m_MyRankText.text = "My Rank : " + myRank;

                if (lastRank != -1)
                {
                    if(lastRank == myRank)
                    {
                        m_ArrowObj.gameObject.SetActive(false);
                    }
                    else
                    {
                        m_ArrowObj.gameObject.SetActive(true);
                        // A smaller rank number means a climb, for example 12 to 8 shows the up
                        // arrow.
                        m_ArrowObj.spriteName = myRank < lastRank ? m_ArrowUpName : m_ArrowDownName;
                    }
                }
                else
                {
                    m_ArrowObj.gameObject.SetActive(false);
                }
            }
            catch(Exception e)
            {
                Debug.LogError(e.Message);
                // A rank reply that fails to parse is treated like a network failure.
                goto NetError;
            }
            #endregion
        }
        else
        {
            #region 연결 안되었을 때
            // Banked offline scores are added to the server on the next connected ranked clear.
            PlayerInfo.OfflineRankScore += finalCalcScore;
            m_RankingScoreText.text = "Offline Score : " + PlayerInfo.OfflineRankScore;
            m_MyRankText.text = "My Rank : -";
            m_ArrowObj.gameObject.SetActive(false);
            #endregion
        }

        // Runs on both the online and offline paths, after the server sum is refreshed. A failure
        // here is only logged.
        try
        {
            SetAchievRankGame();
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }


        LoadingObjTemp.SetActive(false);
        m_RankingClearObj.SetActive(true);
        m_RankingClearObj.GetComponent<Animation>().Play();

        Coroutine reposCoroutine = StartCoroutine(Reposition_Coroutine(m_myRankTable));
        yield return new WaitForSeconds(0.5f);
        StopCoroutine(reposCoroutine);

        // Ends the successful paths here so they never reach the NetError popup.
        m_status_ok = true;
        yield break;

        NetError:
        IXVIRO.I.PopupOk(this, m_PopupManager, IXVIRO.I.Trans("서버 연결 실패"), IXVIRO.I.Trans("연결 실패"), new EventDelegate(() =>
        {
            // After OK, the eyecatch plays, then loading is hidden and the scene switches to the
            // main menu.
            IXVIRO.I.PopupEyecatch(m_PopupManager.transform, true, () => 
            {
                LoadingObjTemp.SetActive(false);
                SceneController.GetInstance().SwitchScene(SceneController.SceneList.MainMenu);
            });
        }));
        yield break;
    }
    
    public void OnNextButton()
    {
        StartCoroutine(OnNextButton_Coroutine());
    }

    /// <summary>
    /// Shows the loading object and possibly an ad first. A normal game then moves to the next
    /// stage and a ranking game loads another rank stage; other play types leave loading shown and
    /// call nothing.
    /// </summary>
    IEnumerator OnNextButton_Coroutine()
    {
        LoadingObjTemp.SetActive(true);

        if (CheckAdShow())
        {
            yield return ShowAd(true);
        }

        if (GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.NormalGame)
        {
            // The map is looked up with the stage number before it is incremented, so swapping
            // these two lines changes which map loads.
            GameInfo.CurrentBaseData = GameInfo.CurrentChapter.GetMapData(GameInfo.CurrentStageNum);
            GameInfo.CurrentStageNum++;
			FindObjectOfType<GameManager>().GameEndPopupCallback((int)GameEndEventType.NextStage);
        }
        else if (GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.Ranking)
        {
            RankingManager.LoadStage();
            FindObjectOfType<GameManager>().GameEndPopupCallback((int)GameEndEventType.NextRankStage);
        }
    }

    public void OnRetryButton()
    {
        StartCoroutine(OnRetryButton_Coroutine());
    }

    /// <summary>
    /// Shows loading, possibly an ad, then asks GameManager to retry.
    /// </summary>
    IEnumerator OnRetryButton_Coroutine()
    {
        LoadingObjTemp.SetActive(true);

        if (CheckAdShow())
        {
            yield return ShowAd(true);
        }

        FindObjectOfType<GameManager>().GameEndPopupCallback((int)GameEndEventType.Retry);
    }

    /// <summary>
    /// Clicks are ignored until m_status_ok is set by the Clear_ coroutine.
    /// </summary>
    public void OnGoToListButton()
    {
        if (!m_status_ok)
        {
            return;
        }
        StartCoroutine(OnGoToListButton_Coroutine());
    }

    IEnumerator OnGoToListButton_Coroutine()
    {
        LoadingObjTemp.SetActive(true);

        if (CheckAdShow())
        {
            yield return ShowAd(true);
        }

        FindObjectOfType<GameManager>().GameEndPopupCallback((int)GameEndEventType.StageSelect);
    }

    /// <summary>
    /// Returns to stage select without the ad check.
    /// </summary>
    public void DailyRewardOkButtonClicked()
    {
        LoadingObjTemp.SetActive(true);
        FindObjectOfType<GameManager>().GameEndPopupCallback((int)GameEndEventType.StageSelect);
    }

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
        switch (_msg_type)
        {
            case MSG_TYPE.VALUE_GET:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Offline it returns false without using up a count. Online, the first Public_Ad_Round calls
    /// return false, then a timed gate applies. For example, with a round of 2, calls one and two
    /// skip and call three checks the time. A true result makes the next call return false.
    /// </summary>
    bool CheckAdShow()
    {
        if (!Net_ST.I.IsConnect())
        {
            return false;
        }
        
        if(blockAdCount == -1)
        {
            blockAdCount = GlobalDefine.Public_Ad_Round;
        }

        if (blockAdCount > 0)
        {
            blockAdCount--;
            return false;
        }

        if (!isChecked)
        {
            if (!PlayerPrefs.HasKey("LastAdShowTime"))
            {
                isChecked = true;
                return true;
            }

            // The stored value is DateTime ticks written by ShowAd.
            long lastLong = long.Parse(PlayerPrefs.GetString("LastAdShowTime", "0"));
            DateTime lastDate = new DateTime(lastLong);

            // Shows an ad once more than Public_Ad_Second seconds have passed since the last one;
            // otherwise it returns false and leaves isChecked unchanged.
            if (lastDate.AddSeconds(GlobalDefine.Public_Ad_Second) < DateTime.Now)
            {
                isChecked = true;
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            isChecked = false;
            return false;
        }
    }

    /// <summary>
    /// Stores the current time before showing the interstitial, so CheckAdShow measures from when
    /// the ad started. It waits for the ad's show process to end.
    /// </summary>
    IEnumerator ShowAd(bool logPerfs)
    {
        if (logPerfs)
        {
            PlayerPrefs.SetString("LastAdShowTime", DateTime.Now.Ticks.ToString());
        }
        yield return StartCoroutine(G.Ads.InterstitialAd.ProcessShow("게임 클리어 이후 광고 (일반)"));
    
        Debug.Log("광고Showed");
    }
}
