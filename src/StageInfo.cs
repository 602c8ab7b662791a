/*
 * Stores each chapter's star counts as one digit string, where character n-1 holds stage n: "302"
 * means 3, 0 and 2 stars for stages 1 to 3. Strings are read from Net_ST storage on first use and
 * cached by key, and writes go to both. ToJsonString and Parse move the strings to and from a JSON
 * payload.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;

public static class StageInfo
{
    // CHAPTER STAR COUNT.
    private static Dictionary<string, string> m_StarCountDic = new Dictionary<string, string>();

    public static int GetStarCount(int chapterId, int stageNum)
    {
        string key = "ClearStarCount_" + chapterId;
        string datas = string.Empty;

        if (m_StarCountDic.ContainsKey(key))
        {
            datas = m_StarCountDic[key];
        }
        else
        {
            datas = Net_ST.I.LOADTEXT(key, string.Empty);
            m_StarCountDic.Add(key, datas);
        }

        // A stage past the string's end counts as 0, and any exception from indexing or parsing
        // below also leaves 0.
        if (datas.Length < stageNum)
            return 0;

        int result = 0;

        try
        {
            result = int.Parse(datas[stageNum - 1].ToString());
        }
        catch (Exception)
        {            
        }

        return result;
    }

    public static string GetStarCountFullData(int chapterId)
    {
        string key = "ClearStarCount_" + chapterId;
        string datas = string.Empty;

        if (m_StarCountDic.ContainsKey(key))
        {
            datas = m_StarCountDic[key];
        }
        else
        {
            datas = Net_ST.I.LOADTEXT(key, string.Empty);
            m_StarCountDic.Add(key, datas);
        }

        return datas;
    }

    /// <summary>
    /// Pads the string with '0' up to stageNum, then replaces character stageNum-1 with the text of
    /// val. With "3", setting stage 3 to 2 pads to "300" and yields "302".
    /// </summary>
    public static void SetStarCount(int chapterId, int stageNum, int val)
    {
        string key = "ClearStarCount_" + chapterId;
        string datas = string.Empty;

        if (m_StarCountDic.ContainsKey(key))
        {
            datas = m_StarCountDic[key];
        }
        else
        {
            datas = Net_ST.I.LOADTEXT(key, string.Empty);
            // This placeholder entry is replaced with the final string at the end of the method.
            m_StarCountDic.Add(key, string.Empty);
        }

        StringBuilder builder = new StringBuilder(datas);

        if (datas.Length < stageNum)
        {
            for (int i = datas.Length; i < stageNum; ++i)
            {
                builder.Append('0');
            }
        }

        builder.Remove(stageNum - 1, 1);
        builder.Insert(stageNum -1, val);
        datas = builder.ToString();

        Net_ST.I.SAVETEXT(key, datas);

        m_StarCountDic[key] = datas;
    }

    /// <summary>
    /// Updates the cache only when the key is already cached; otherwise the next read loads the
    /// saved string from storage.
    /// </summary>
    public static void SetStarCountFullData(int chapterId, string data)
    {
        string key = "ClearStarCount_" + chapterId;
        
        if (m_StarCountDic.ContainsKey(key))
            m_StarCountDic[key] = data;

        Net_ST.I.SAVETEXT(key, data);
    }

    /// <summary>
    /// Chapters with no stored string are left out, and index keeps the StarCount array free of
    /// gaps.
    /// </summary>
    public static string ToJsonString()
    {
        SimpleJSON.JSONNode mainNode = SimpleJSON.JSONNode.Parse("{}");
        mainNode["version"] = GlobalDefine.StageInfoDataVer;

        List<int> chapterIds = ChapterList.GetChapterIdList();

        int index = 0;
        foreach (int id in chapterIds)
        {
            string data = GetStarCountFullData(id);

            if (!string.IsNullOrEmpty(data))
            {
                mainNode["StarCount"][index]["ChapterId"] = id.ToString();
                mainNode["StarCount"][index]["Data"] = data;
                index++;
            }
        }

        return mainNode.ToString();
    }

public static void Parse(SimpleJSON.JSONNode node)
{
    // A payload without "version" lists stages as Num/Val pairs applied one by one through
    // SetStarCount; a versioned payload carries each chapter's whole string in Data.
    if (node["version"] == null)
    {
        int len = node["StarCount"].Count;

        for (int i = 0; i < len; i++)
        {
            int id = node["StarCount"][i]["ChapterId"].AsInt;

            int priorLen = node["StarCount"][i]["CountList"].Count;

            for (int j = 0; j < priorLen; j++)
            {
                SimpleJSON.JSONNode subNode = node["StarCount"][i]["CountList"][j];

                int num = subNode["Num"].AsInt;
                int val = subNode["Val"].AsInt;

                SetStarCount(id, num, val);
            }
        }
    }
    else
    {
        int len = node["StarCount"].Count;
        for (int i = 0; i < len; i++)
        {
            int id = node["StarCount"][i]["ChapterId"].AsInt;

            SimpleJSON.JSONNode subNode = node["StarCount"][i]["Data"];

            SetStarCountFullData(id, subNode);            
        }
    }
}
}
