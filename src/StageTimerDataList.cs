using System;
using System.Collections.Generic;
using System.Linq;

using SimpleJSON;

/// <summary>
/// 스테이지별 타이머 설정 정보.
/// </summary>
public static class StageTimerDataList
{
    /// <summary>
    /// 퀘스트별 설정 정보.
    /// </summary>
    public class StageTimerData
    {
        /// <summary>
        /// 퀘스트 클래스.
        /// QC100 등등.
        /// </summary>
        public string QuestClass = string.Empty;

        /// <summary>
        /// 시간 값.
        /// </summary>
        public List<int> TimeCount = new List<int>(3);

        /// <summary>
        /// 시간 제한 값.
        /// </summary>
        public int MaxTime;
    }

    /// <summary>
    /// 타이머 설정 정보 리스트.
    /// </summary>
    static List<StageTimerData> m_infoList = null;

    /// <summary>
    /// Returns the first entry whose QuestClass matches exactly and case-sensitively, or null when
    /// none matches.
    /// </summary>
    public static StageTimerData GetTimerData(string chapterClass)
    {
        if (m_infoList == null)
            LoadInfos();

        StageTimerData data = null;

        try
        {
            // First throws when nothing matches. The catch turns that into a null result.
            data = m_infoList.First(
                delegate(StageTimerData data_)
                {
                    return (string.Compare(data_.QuestClass, chapterClass) == 0);
                });
        }
        catch (Exception)
        {            
        }

        return data;
    }

    /// <summary>
    /// 타이머 설정 정보 리스트 초기화 함수.
    /// </summary>
    static void LoadInfos()
    {
        // Loaded lazily on first lookup from StageTimer.json, which holds an array of objects, one
        // per quest class.
        JSONNode timerInfos = JSONNode.Parse(FileIOManager.ReadTextFile("StageTimer", ".json"));

        m_infoList = new List<StageTimerData>(timerInfos.Count);

        for (int i = 0; i < timerInfos.Count; ++i)
        {
            JSONNode jsonNode = timerInfos[i];

            StageTimerData timerData = new StageTimerData();

            timerData.QuestClass = jsonNode["QuestClass"].Value;

            timerData.MaxTime = jsonNode["MaxTime"].AsInt;
            int tc = jsonNode["TimeCount"].Count;
            for (int j = 0; j < tc; ++j)
            {
                timerData.TimeCount.Add(jsonNode["TimeCount"][j].AsInt);
            }

            m_infoList.Add(timerData);
        }
    }
}
