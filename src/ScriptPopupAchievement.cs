/*
 * Keeps achievement progress and draws the achievement list. LoadJson fills a static dictionary
 * from Achievement.json once, and the instance and the static helpers all share it; each entry's
 * level and value are read and written through Net_ST.I.LOADTEXT and SAVETEXT on every property
 * access. Static helpers let other code add or set values and turn them into or back from
 * "Id#Level#Value" strings. The popup (Init, then ResetItem) fills reused child rows and lets
 * ready rows claim a reward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;

public class ScriptPopupAchievement : MonoBehaviour, MonoBehaviour_Event
{
    public enum UI_STATE
    {
        CREATED,
        READY_TOUCH,
        CLOSE_ANI,
        CLOSED
    }

    /// <summary>
    /// Leaves CREATED in Update once the shadow's TweenAlpha stops; Close acts only in READY_TOUCH.
    /// </summary>
    public ScriptPopupAchievement.UI_STATE m_UI_SATATE;

    /// <summary>
    /// Set by Init; the back press in Update closes the popup only when this is true.
    /// </summary>
    private bool m_is_popup;

    public GameObject m_sprite_shadow;
    
    [SerializeField]
    protected Transform itemContainerTS;

    [SerializeField]
    protected GameObject itemObject;

    [SerializeField]
    protected UITable itemTable;

    [SerializeField]
    protected UIScrollView itemScrollView;

    /// <summary>
    /// Values start at 1 and count up (PackageClear_Basic is 2, PlayRankGame is 10); the helpers
    /// cast them to int as dictionary keys, so a type with no matching Id in the JSON throws
    /// KeyNotFoundException.
    /// </summary>
    public enum AchievementType
    {
        StageClear = 1,
        
        PackageClear_Basic,
        PackageClear_Difficult,
        PackageClear_Expert,
        PackageClear_Challenge,

        DailyQuestClear,

        UseHintItem,
        SeeAds,
        
        GetRankReward,
        PlayRankGame,
    }

    /// <summary>
    /// AchiCounts[level] is the value needed to finish that level and AchiRewards[level] is its
    /// reward, both indexed by the current level.
    /// </summary>
    protected class AchiItemValue
    {
        public int Id = 0;
        public int MaxLevel = 0;
        public string AchiName_kr;
        public int[] AchiCounts;
        public int[] AchiRewards;

        /// <summary>
        /// Every read parses the stored text (default "0") and every write stores it back, so no
        /// copy is kept in memory; stored text that is not an integer makes int.Parse throw.
        /// </summary>
        public int NowLevel
        {
            get => int.Parse(Net_ST.I.LOADTEXT("Achi_NowLevel_" + Id, "0"));
            set => Net_ST.I.SAVETEXT("Achi_NowLevel_" + Id, value.ToString());
        }

        public int NowValue
        {
            get => int.Parse(Net_ST.I.LOADTEXT("Achi_NowValue_" + Id, "0"));
            set => Net_ST.I.SAVETEXT("Achi_NowValue_" + Id, value.ToString());
        }
    }

    /// <summary>
    /// Null until the first LoadJson and never rebuilt after that.
    /// </summary>
    protected static Dictionary<int, AchiItemValue> AchiItemValueDic = null;

    private void Start()
    {
        this.m_UI_SATATE = ScriptPopupAchievement.UI_STATE.CREATED;
    }

    public void Init(bool isPopup = true)
    {
        this.m_is_popup = isPopup;

        LoadJson();
        ResetItem();
    }

    /// <summary>
    /// Returns at once after the first load, which is why each static helper can call it first. A
    /// duplicate Id makes Dictionary.Add throw.
    /// </summary>
    protected static void LoadJson()
    {
        if (AchiItemValueDic != null)
        {
            return;
        }
        
        string achiJson = FileIOManager.ReadTextFile("Achievement", ".json");
        JSONNode container = JSON.Parse(achiJson);

        int count = container.Count;
        AchiItemValueDic = new Dictionary<int, AchiItemValue>(count);
        for (int index = 0; index < count; index++)
        {
            AchiItemValue item = new AchiItemValue();
            item.Id = container[index]["Id"].AsInt;
            item.MaxLevel = container[index]["MaxLevel"].AsInt;
            item.AchiName_kr = container[index]["AchEx_kr"].Value;
            var achiCountsJson = container[index]["AchCount"];
            int achiCountsCount = achiCountsJson.Count;
            List<int> achiCounts = new List<int>(achiCountsCount);
            for (int loopCount = 0; loopCount < achiCountsCount; loopCount++)
            {
                achiCounts.Add(achiCountsJson[loopCount].AsInt);
            }
            item.AchiCounts = achiCounts.ToArray();
            
            var achiRewardsJson = container[index]["AchReward"];
            int achiRewardsCount = achiRewardsJson.Count;
            List<int> achiRewards = new List<int>(achiRewardsCount);
            for (int loopCount = 0; loopCount < achiRewardsCount; loopCount++)
            {
                achiRewards.Add(achiRewardsJson[loopCount].AsInt);
            }
            item.AchiRewards = achiRewards.ToArray();
            
            AchiItemValueDic.Add(item.Id, item);
        }
    }

    /// <summary>
    /// Makes the child count cover the dictionary, then fills child i from the i-th key. E.g. 8
    /// children and 10 entries give deltaCount -2, so 2 clones are added and all children are
    /// activated; 12 children give 2, so the last 2 are hidden; equal counts change nothing.
    /// </summary>
    public void ResetItem()
    {
        // 목록 수를 조정
        var deltaCount = this.itemContainerTS.childCount - AchiItemValueDic.Count;
        if (deltaCount < 0)
        {
            for (int restoreCount = deltaCount; restoreCount < 0; restoreCount++)
            {
                GameObject newCloneItem = Instantiate(this.itemObject, this.itemContainerTS, false);
                newCloneItem.transform.localScale = Vector3.one;
            }

            for (int restoreActivatedCount = 0; restoreActivatedCount < this.itemContainerTS.childCount; restoreActivatedCount++)
            {
                this.itemContainerTS.GetChild(restoreActivatedCount).gameObject.SetActive(true);
            }
            
            this.itemTable.Reposition();
        }
        else if (deltaCount > 0)
        {
            for (var i = deltaCount; i > 0; i--)
            {
                this.itemContainerTS.GetChild(this.itemContainerTS.childCount - i).gameObject.SetActive(false);
            }
            
            this.itemTable.Reposition();
        }
        
        var keyList = AchiItemValueDic.Keys.ToList();
        int index = -1;
        
        foreach (var key in keyList)
        {
            index++;

            var childTS = this.itemContainerTS.GetChild(index);
            var achiItem = AchiItemValueDic[key];
            
            string title = achiItem.AchiName_kr;
            // Only the part before the bracket goes through Trans, and the bracketed suffix is
            // kept. E.g. "Clear stages (100)" has bracketIndex 13, Substring(0, 12) gives "Clear
            // stages", and " (100)" is appended.
            int bracketIndex = achiItem.AchiName_kr.IndexOf('(');
            if (bracketIndex != -1)
            {
                title = IXVIRO.I.Trans(achiItem.AchiName_kr.Substring(0, bracketIndex - 1).Trim())
                        + " " + achiItem.AchiName_kr.Substring(bracketIndex);
            }
            
            childTS.Find("Title").GetComponent<UILabel>().text = title;

            var normal = childTS.Find("Normal");
            var allCleared = childTS.Find("AllCleared");
            int nowLevel = achiItem.NowLevel;
            // Rows are reused, so the reward handler is cleared first and bound again below only
            // when the reward can be claimed.
            childTS.GetComponent<UIMessageEvent>().SetFunc(key, null);

            // Reaching MaxLevel shows the all-cleared view and skips the gauge and reward, which
            // index AchiCounts and AchiRewards by level.
            if (nowLevel >= achiItem.MaxLevel)
            {
                normal.gameObject.SetActive(false);
                allCleared.gameObject.SetActive(true);
                childTS.GetComponent<UISprite>().spriteName = "box_quest_complete";
            }
            else
            {
                normal.gameObject.SetActive(true);
                allCleared.gameObject.SetActive(false);
                childTS.GetComponent<UISprite>().spriteName = "box_quest_notyet";
                
                //맥스값 갯수만큼 X 아이콘 표시
                var markParent = normal.Find("Count");
                // Needs at least MaxLevel children under Count; e.g. MaxLevel 3 and nowLevel 1
                // give the suffixes 1, 2, 2.
                for (int step = 0; step < achiItem.MaxLevel; step++)
                {
                    markParent.GetChild(step).GetComponent<UISprite>().spriteName = "mark_achivement_" + ((step < nowLevel) ? "1" : "2");
                }
                
                // 업적 상태값 표시
                var gaugeBack = normal.Find("GaugeBack");
                var gauge = gaugeBack.Find("Gauge").GetComponent<UISprite>();
                int nowValue = achiItem.NowValue;
                int reqValue = achiItem.AchiCounts[nowLevel];
                // Clamped so the gauge never passes full: with an atlas sprite 300 wide, 5 of 20
                // gives width 75, and 25 of 20 shows 20 / 20 at width 300.
                if (nowValue >= reqValue)
                {
                    nowValue = reqValue;
                }
                gauge.width = (int)(gauge.GetAtlasSprite().width * ((float)nowValue / (float)reqValue));
                gaugeBack.Find("GaugeValue").GetComponent<UILabel>().text = nowValue + " / " + reqValue;

                // Once the requirement is met, the reward label gives way to the claim marker and
                // a tap on the row calls OnGetRewardButton with this key.
                if (nowValue >= reqValue)
                {
                    normal.Find("Reward").gameObject.SetActive(false);
                    var effect = normal.Find("GetReward");
                    effect.gameObject.SetActive(true);
                    
                    childTS.GetComponent<UIMessageEvent>().SetFunc(key, OnGetRewardButton);
                }
                else
                {
                    normal.Find("GetReward").gameObject.SetActive(false);
                    var reward = normal.Find("Reward");
                    reward.gameObject.SetActive(true);
                    reward.Find("Label").GetComponent<UILabel>().text = achiItem.AchiRewards[nowLevel].ToString();
                }
            }
        }

        this.itemScrollView.ResetPosition();
    }

    /// <summary>
    /// Pays out only if the stored value still meets the current level's requirement. The level is
    /// raised before ToJsonString runs, so the saved string already holds the new level. The gem
    /// field sends INVEN_GEM plus the reward, and the reward popup opens in the OFF_Save callback.
    /// ResetItem redraws the rows in either case.
    /// </summary>
    public void OnGetRewardButton(int itemId)
    {
        var achiItem = AchiItemValueDic[itemId];
        int nowLevel = achiItem.NowLevel;
        
        if (achiItem.NowValue >= achiItem.AchiCounts[nowLevel])
        {
            int reward = achiItem.AchiRewards[nowLevel];
            
            achiItem.NowLevel = nowLevel + 1; // 다음 레벨로 조정
            
            Dictionary<string, string> doc = new Dictionary<string, string>();
            doc.Add("cs_msg", $"achi_r = {itemId}, l = {nowLevel} $ {reward}");
            doc.Add("gem", (Net_ST.I.INVEN_GEM + reward).ToString());
            doc.Add("achiev_info", ToJsonString());
            StartCoroutine(
                Net_ST.I.OFF_Save(
                doc,
                () =>
                {
                    IXVIRO.I.PopupReward(this, this.transform, IXVIRO.I.Trans("보상 받기"), false, reward, null, null);
                })
            );
        }

        ResetItem();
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

    /// <summary>
    /// Leaves CREATED once the shadow's TweenAlpha is no longer active and enabled; in popup mode a
    /// back press closes the popup while it is READY_TOUCH.
    /// </summary>
    private void Update()
    {
        switch (this.m_UI_SATATE)
        {
            case ScriptPopupAchievement.UI_STATE.CREATED:
                if (!this.m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled)
                {
                    this.m_UI_SATATE = ScriptPopupAchievement.UI_STATE.READY_TOUCH;
                }
                break;
        }

        if (this.m_is_popup)
        {
            if (this.m_UI_SATATE == ScriptPopupAchievement.UI_STATE.READY_TOUCH && IXVIRO.I.Is_PRESS_BACK(this))
            {
                this.Close();
            }
        }
    }

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
        switch (_msg_type)
        {
            default:
                IXVIRO.I.Default_Event(this, this.transform, _msg_type, _msg);
                this.m_UI_SATATE = ScriptPopupAchievement.UI_STATE.READY_TOUCH;
                break;
        }
    }

    /// <summary>
    /// Ignored outside READY_TOUCH, so a repeated request during the closing tween does not replay
    /// it.
    /// </summary>
    public void Close()
    {
        if (this.m_UI_SATATE != ScriptPopupAchievement.UI_STATE.READY_TOUCH)
        {
            return;
        }

        this.m_UI_SATATE = ScriptPopupAchievement.UI_STATE.CLOSE_ANI;
        base.GetComponent<UIPlayTween>().Play(true);
    }

    public void Closed()
    {
        if (this.m_sprite_shadow.GetComponent<UISprite>().alpha < 0.1f)
        {
            this.m_UI_SATATE = ScriptPopupAchievement.UI_STATE.CLOSED;
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }

    /// <summary>
    /// Recomputes StageClear and the four package achievements from player progress, overwriting
    /// their values rather than adding to them. Only the achiev_info string is then sent, through a
    /// coroutine on the given MonoBehaviour, because a static method cannot start one itself.
    /// </summary>
    public static void ReloadCheckAchievements(MonoBehaviour coroutineParent)
    {
        LoadJson();
        
        SetValue_NoSendServer(AchievementType.StageClear, PlayerInfo.AllClearCount);

        // A chapter counts once its clear count reaches its stage count; e.g. Basic chapters at
        // 20, 20 and 12 of 20 give 2.
        int clearedCount = 0;
        foreach (var chapter in ChapterList.GetChapterByClassType(ChapterClassType.Basic))
        { 
            if (PlayerInfo.GetClearCount(chapter.Id) >= chapter.AllStageCount)
            {
                clearedCount++;
            }
        }
        SetValue_NoSendServer(AchievementType.PackageClear_Basic, clearedCount);
        
        clearedCount = 0;
        foreach (var chapter in ChapterList.GetChapterByClassType(ChapterClassType.Difficult))
        { 
            if (PlayerInfo.GetClearCount(chapter.Id) >= chapter.AllStageCount)
            {
                clearedCount++;
            }
        }
        SetValue_NoSendServer(AchievementType.PackageClear_Difficult, clearedCount);
        
        clearedCount = 0;
        foreach (var chapter in ChapterList.GetChapterByClassType(ChapterClassType.Expert))
        { 
            if (PlayerInfo.GetClearCount(chapter.Id) >= chapter.AllStageCount)
            {
                clearedCount++;
            }
        }
        SetValue_NoSendServer(AchievementType.PackageClear_Expert, clearedCount);
        
        clearedCount = 0;
        foreach (var chapter in ChapterList.GetChapterByClassType(ChapterClassType.Challenge))
        { 
            if (PlayerInfo.GetClearCount(chapter.Id) >= chapter.AllStageCount)
            {
                clearedCount++;
            }
        }
        SetValue_NoSendServer(AchievementType.PackageClear_Challenge, clearedCount);

        Dictionary<string, string> doc = new Dictionary<string, string>();
        doc.Add("achiev_info", ToJsonString());
        coroutineParent.StartCoroutine(Net_ST.I.OFF_Save(doc));
    }

    /// <summary>
    /// Writes only through SAVETEXT and calls no OFF_Save, so callers send ToJsonString themselves,
    /// as StartRouletteCoroutine does.
    /// </summary>
    public static void AddValue_NoSendServer(AchievementType type, int val)
    {
        LoadJson();
        
        AchiItemValueDic[(int)type].NowValue += val;
    }
    
    public static void SetValue_NoSendServer(AchievementType type, int val)
    {
        LoadJson();
        
        AchiItemValueDic[(int)type].NowValue = val;
    }

    /// <summary>
    /// Counts rows whose reward is ready to claim; the level check skips fully cleared rows before
    /// AchiCounts is indexed. E.g. a row at level 1 of 3 with value 12 and AchiCounts[1] of 10
    /// counts.
    /// </summary>
    public static int GetClearCount()
    {
        LoadJson();
        
        var achieveItemValueList = AchiItemValueDic.Values.ToList();
        int achieveItemValueCount = achieveItemValueList.Count;
        
        int result = 0;
        
        for (int i = 0; i < achieveItemValueCount; i++)
        {
            int nowLevel = achieveItemValueList[i].NowLevel;
            
            if (nowLevel < achieveItemValueList[i].MaxLevel && achieveItemValueList[i].NowValue >= achieveItemValueList[i].AchiCounts[nowLevel])
            {
                result++;
            }
        }
        
        return result;
    }

    /// <summary>
    /// Builds {"version", "AchiInfo": [{"Data"}...]}; e.g. key 3 at level 2 with value 15 gives
    /// "3#2#15".
    /// </summary>
    public static string ToJsonString()
    {
        LoadJson();
        
        JSONNode node = JSON.Parse("{}");

        node["version"] = GlobalDefine.AchiDataVer;
        
        var keyList = AchiItemValueDic.Keys.ToList();
        int index = -1;
        foreach (var key in keyList)
        {
            index++;
            
            var item = AchiItemValueDic[key];
            node["AchiInfo"][index]["Data"] = key.ToString() + "#" + item.NowLevel + "#" + item.NowValue;
        }

        return node.ToString();
    }

    /// <summary>
    /// Reverses ToJsonString. The empty catch skips an entry with an unknown Id, fewer than three
    /// parts or a non-integer field; if the level parses but the value does not, the new level
    /// stays. The version field is not read.
    /// </summary>
    public static void Parse(JSONNode node)
    {
        LoadJson();
        
        int achiDataCount = node["AchiInfo"].Count;

        for (int i = 0; i < achiDataCount; i++)
        {
            string dataRaw = node["AchiInfo"][i]["Data"].Value;

            try
            {
                string[] parseData = dataRaw.Split('#');

                var achiItem = AchiItemValueDic[int.Parse(parseData[0])];
                achiItem.NowLevel = int.Parse(parseData[1]);
                achiItem.NowValue = int.Parse(parseData[2]);
            }
            catch (Exception)
            {
            }
        }
    }
}
