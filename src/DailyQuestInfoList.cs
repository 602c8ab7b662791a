/*
 * Loads daily quest definitions from the QuestGame JSON file once and keeps each quest's clear
 * count and last play time in text storage reached through Net_ST.I. ToJsonString and Parse move
 * that progress in and out of a QuestInfos array. Parse writes each entry straight back to storage
 * through the property setters.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public static class DailyQuestInfoList
{
    private static Dictionary<int, DailyQuestInfo> _dailyQuestInfoDic;

    static DailyQuestInfoList()
    {
        if (null == _dailyQuestInfoDic)
        {
            LoadInfos();
        }
    }



    public static DailyQuestInfo GetInfo(int infoId)
    {
        if (!_dailyQuestInfoDic.ContainsKey(infoId))
        {
            return null;
        }

        return _dailyQuestInfoDic[infoId];
    }


    /// <summary>
    /// Each row becomes one quest keyed by its Id; a repeated Id makes Dictionary.Add throw, ending
    /// the load.
    /// </summary>
    private static void LoadInfos()
    {
        JSONNode node = JSON.Parse(FileIOManager.ReadTextFile("QuestGame", ".json"));
        _dailyQuestInfoDic = new Dictionary<int, DailyQuestInfo>(node.Count);
        for (int i = 0; i < node.Count; i++)
        {
            DailyQuestInfo questInfo = new DailyQuestInfo();
            questInfo.Id = node[i]["Id"].AsInt;
            questInfo.QuestName = node[i]["QuestName"].Value;
            questInfo.QuestClass = node[i]["QuestClass"].Value;
            questInfo.OpenPrice = node[i]["OpenPrice"].AsInt;
            questInfo.MinBlock = node[i]["MinBlock"].AsInt;
            questInfo.MaxBlock = node[i]["MaxBlock"].AsInt;
            questInfo.CountTime = node[i]["CountTime"].AsInt;

            _dailyQuestInfoDic.Add(node[i]["Id"].AsInt, questInfo);
        }
    }

    public static string ToJsonString()
    {
        JSONNode node = JSONNode.Parse("{}");

        List<int> keys = _dailyQuestInfoDic.Keys.ToList();
        for (int i = 0; i < keys.Count; i++)
        {
            // Builds QuestInfos by indexing into it, one entry per loaded quest, with times in the
            // same fixed format Parse expects.
            node["QuestInfos"][i]["Key"].AsInt = keys[i];
            node["QuestInfos"][i]["ClearCount"].AsInt = _dailyQuestInfoDic[keys[i]].ClearCount;
            node["QuestInfos"][i]["LastTime"] = _dailyQuestInfoDic[keys[i]].LastPlayTime.ToString("yyyy-MM-dd HH:mm:ss");
        }

        return node.ToString();
    }

    /// <summary>
    /// Entries whose Key is not a loaded quest are logged and skipped; a LastTime not in
    /// "yyyy-MM-dd HH:mm:ss" form makes ParseExact throw.
    /// </summary>
    public static void Parse(JSONNode node)
    {
        int count = node["QuestInfos"].Count;
        for (int i = 0; i < count; i++)
        {
            int key = node["QuestInfos"][i]["Key"].AsInt;
            if (!_dailyQuestInfoDic.ContainsKey(key))
            {
                Debug.LogError("Has No Key!! Ingored.");
                continue;
            }

            _dailyQuestInfoDic[key].ClearCount = node["QuestInfos"][i]["ClearCount"].AsInt;
            _dailyQuestInfoDic[key].LastPlayTime = DateTime.ParseExact(node["QuestInfos"][i]["LastTime"].Value, "yyyy-MM-dd HH:mm:ss", null);
        }
    }


    public class DailyQuestInfo
    {
        public int Id = -1;
        public string QuestName = string.Empty;
        public string QuestClass = string.Empty;
        public int OpenPrice;

        public int MinBlock;
        public int MaxBlock;

        public int CountTime;

        public DailyQuestInfo() { }


        /// <summary>
        /// Stored under a key built from QuestClass, not Id, so quests sharing a class share one
        /// count; a missing value reads as 0.
        /// </summary>
        public int ClearCount
        {
            get { return int.Parse(Net_ST.I.LOADTEXT("DailyQuest_" + QuestClass + "_ClearCount", "0")); }
            set { Net_ST.I.SAVETEXT("DailyQuest_" + QuestClass + "_ClearCount", value.ToString()); }
        }

        public DateTime LastPlayTime
        {
            // A quest never played reads as DateTime.MinValue, which puts CanPlayTime in the past.
            get { return DateTime.ParseExact(Net_ST.I.LOADTEXT("DailyQuest_" + Id + "_LastTime", DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss")), "yyyy-MM-dd HH:mm:ss", null); }
            set { Net_ST.I.SAVETEXT("DailyQuest_" + Id + "_LastTime", value.ToString("yyyy-MM-dd HH:mm:ss")); }
        }

        /// <summary>
        /// Midnight at the start of the day after the last play: a play at 23:30 allows the next
        /// one 30 minutes later, a play at 00:10 almost 24 hours later.
        /// </summary>
        public DateTime CanPlayTime
        {
            get
            {
                DateTime lastPlayTime = LastPlayTime.AddDays(1);
                return new DateTime(lastPlayTime.Year, lastPlayTime.Month, lastPlayTime.Day);
            }
        }
    }
}
