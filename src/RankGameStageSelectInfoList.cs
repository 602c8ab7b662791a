using System;
using System.Collections.Generic;
using System.Linq;

using SimpleJSON;

/// <summary>
/// Rank용 5단계 게임의 레벨별 설정 값.
/// </summary>
public static class RankGameStageSelectInfoList
{
    /// <summary>
    /// 퀘스트별 설정 정보.
    /// </summary>
    public class RankGameStageSelectInfo
    {
        /// <summary>
        /// 1개 블럭 사라질때마다 상승할 점수.
        /// </summary>
        public int ScorePoint;

        /// <summary>
        /// 퀘스트 클래스.
        /// QC100 등등.
        /// </summary>
        public string QuestClass = string.Empty;

        /// <summary>
        /// 시간 제한 값.
        /// </summary>
        public int MaxTime;

        /// <summary>
        /// 시간 증가 값.
        /// </summary>
        public List<int> TimeCount = new List<int>(3);

        /// <summary>
        /// 시간 보상 값.
        /// </summary>
        public List<int> TimeReward = new List<int>(3);
    }

    /// <summary>
    /// Rank용 5단계 게임의 레벨별 설정 값 리스트.
    /// </summary>
    static List<RankGameStageSelectInfo> m_infoList = null;

    /// <summary>
    /// Loaded lazily on first access from RankGame.json, and the load is never repeated.
    /// </summary>
    public static List<RankGameStageSelectInfo> InfoList
    {
        get
        {
            if (m_infoList == null)
                LoadInfos();

            return m_infoList;
        }
    }

    /// <summary>
    /// Rank용 5단계 게임의 레벨별 설정 값 리스트 초기화 함수.
    /// </summary>
    static void LoadInfos()
    {
        // The file is expected to be a JSON array with one object per level, in list order.
        JSONNode rankGameInfos = JSONNode.Parse(FileIOManager.ReadTextFile("RankGame", ".json"));

        m_infoList = new List<RankGameStageSelectInfo>(rankGameInfos.Count);

        for (int i = 0; i < rankGameInfos.Count; ++i)
        {
            JSONNode jsonNode = rankGameInfos[i];

            RankGameStageSelectInfo rgssInfo = new RankGameStageSelectInfo();

            rgssInfo.ScorePoint = jsonNode["ScorePoint"].AsInt;
            rgssInfo.QuestClass = jsonNode["QuestClass"].Value;

            rgssInfo.MaxTime = jsonNode["MaxTime"].AsInt;
            // The TimeCount and TimeReward arrays can hold any number of entries. The capacity of
            // 3 is only an initial size.
            int tc = jsonNode["TimeCount"].Count;
            for (int j = 0; j < tc; ++j)
            {
                rgssInfo.TimeCount.Add(jsonNode["TimeCount"][j].AsInt);
            }

            tc = jsonNode["TimeReward"].Count;
            for (int j = 0; j < tc; ++j)
            {
                rgssInfo.TimeReward.Add(jsonNode["TimeReward"][j].AsInt);
            }

            m_infoList.Add(rgssInfo);
        }
    }
}
