/*
 * Keeps the player's progress as text values through Net_ST.I.LOADTEXT and SAVETEXT, with chapter
 * clear counts also cached in a dictionary. A clear count of -1 marks a locked chapter; 0 or more
 * marks an open one with that many clears. ToJsonString and Parse move this data to and from a
 * JSON payload, and Parse rebuilds AllClearCount as the sum of the non-negative chapter counts.
 * The integer properties parse their stored text on each read, so each stored value must be an
 * integer string.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public static class PlayerInfo
{
    // CHAPTER CLEAR COUNT.
    private static Dictionary<int, int> ChapterClearCount = new Dictionary<int, int>();

    /// <summary>
    /// On a cache miss, loads the stored count, with missing or unparsable text read as -1. A -1
    /// chapter opens with 0 when its OpenType is 0, or when OpenType is 1 and AllClearCount has
    /// reached OpenPrice: OpenPrice 30 with 35 total clears gives 0, with 20 it stays -1. The
    /// result is cached and saved back, so the first read persists an unlock.
    /// </summary>
    public static int GetClearCount(int id)
    {
        if (!ChapterClearCount.ContainsKey(id))
        {
            int value = -1;

            try
            {
                value = int.Parse(Net_ST.I.LOADTEXT("Player_ClearCount_" + id, "-1"));
            }
            catch (Exception)
            {
                value = -1;
            }

            if (value < 0)
            {
                ChapterList.Chapter chapter = ChapterList.GetChapter(id);

                if (chapter.OpenType == 0)
                {
                    value = 0;
                }
                else if (chapter.OpenType == 1 && PlayerInfo.AllClearCount >= chapter.OpenPrice)
                {
                    value = 0;
                }
            }

            SetClearCount(id, value);
        }
        
        return ChapterClearCount[id];
    }

    /// <summary>
    /// Writes through, updating the cache and storage together.
    /// </summary>
    public static void SetClearCount(int id, int value)
    {
        if (!ChapterClearCount.ContainsKey(id))
        {
            ChapterClearCount.Add(id, value);
        }
        else
        {
            ChapterClearCount[id] = value;
        }

        Net_ST.I.SAVETEXT("Player_ClearCount_" + id, value.ToString());
    }

    // ALL ARCHIVE SCORE.
    public static int AllClearCount
    {
        get
        {
            return int.Parse(Net_ST.I.LOADTEXT("Player_AllClearCount", "0"));
        }

        set
        {
            Net_ST.I.SAVETEXT("Player_AllClearCount", value.ToString());
        }
    }


    // RANK SCORE.
    public static int RankingScore
    {
        get
        {
            return int.Parse(Net_ST.I.LOADTEXT("Player_RankingScore", "0"));
        }

        set
        {
            Net_ST.I.SAVETEXT("Player_RankingScore", value.ToString());
        }
    }

    public static int RankingSumScore
    {
        get
        {
            return int.Parse(Net_ST.I.LOADTEXT("Player_RankingSumScore", "0"));
        }

        set
        {
            Net_ST.I.SAVETEXT("Player_RankingSumScore", value.ToString());
        }
    }

    public static int RankPlayCount
    {
        get
        {
            return int.Parse(Net_ST.I.LOADTEXT("Player_RankPlayCount", "0"));
        }
        set
        {
            Net_ST.I.SAVETEXT("Player_RankPlayCount", value.ToString());
        }
    }
    
    /// <summary>
    /// Reading chapters through GetClearCount can open and save them as a side effect. Locked
    /// chapters are left out, and index counts only written entries so the ChapterInfo array has no
    /// gaps.
    /// </summary>
    public static string ToJsonString()
    {
        SimpleJSON.JSONNode mainNode = SimpleJSON.JSONNode.Parse("{}");
        mainNode["version"] = GlobalDefine.PlayerInfoDataVer;

        List<int> chapterIds = ChapterList.GetChapterIdList();
        int count = chapterIds.Count;
        int index = 0;

        for(int i = 0; i < count; i++)
        {
            int clearCount = GetClearCount(chapterIds[i]);

            if (clearCount >= 0)
            {
                mainNode["ChapterInfo"][index]["Id"] = chapterIds[i].ToString();
                mainNode["ChapterInfo"][index]["Count"].AsInt = clearCount;
                index++;
            }
        }

        return mainNode.ToString();
    }

    /// <summary>
    /// Clearing the cache first makes later reads of any chapter absent from the payload fall back
    /// to its stored value.
    /// </summary>
    public static void Parse(SimpleJSON.JSONNode node)
    {
        ChapterClearCount.Clear();
        int allClearCount = 0;

        // A payload without "version" uses a positional layout. Entry i-1 belongs to chapter id i,
        // and the values sit under "ClearCount"; a chapter past its entries stays locked (-1).
        if (node["version"] == null)
        {
            int chapterCount = ChapterList.GetChapterCount();

            if (node["ChapterInfo"].Count < chapterCount)
            {
                Debug.LogError("Client have more chapter!! It'll use defalt value.");
            }
            else if (node["ChapterInfo"].Count > chapterCount)
            {
                Debug.LogError("Server have more chapter!!!! Something is wrong!?");
            }

            Debug.Log("chapterCount : " + chapterCount);

            //0번째는 튜토리얼 스테이지.
            for (int i = 1; i < chapterCount + 1; ++i)
            {
                // Chapters past the payload's entries get -1, which SetClearCount stores, locking
                // them.
                int count = i - 1 < node["ChapterInfo"].Count ? node["ChapterInfo"][i - 1]["ClearCount"].AsInt : -1;
                PlayerInfo.SetClearCount(i, count);

                if (count >= 0)
                    allClearCount += count;
            }

            // 최초 구조로 인해 한번이 꼬여있음...
            PlayerInfo.AllClearCount = node["AllClearCount"].AsInt;

            if (PlayerInfo.AllClearCount != allClearCount)
            {
                PlayerInfo.AllClearCount = allClearCount;
            }
        }
        else
        {
            int len = node["ChapterInfo"].Count;

            // Entries name their chapter by Id, so their order doesn't matter; AllClearCount
            // becomes the sum of the non-negative counts read.
            for (int i = 0; i < len; i++)
            {
                int id = node["ChapterInfo"][i]["Id"].AsInt;
                int count = node["ChapterInfo"][i]["Count"].AsInt;

                SetClearCount(id, count);

                if (count >= 0)
                    allClearCount += count;
            }

            PlayerInfo.AllClearCount = allClearCount;
        }
    }

    public static int OfflineRankScore
    {
        get
        {
            return int.Parse(Net_ST.I.LOADTEXT("OfflineRankScore", "0"));
        }

        set
        {
            Net_ST.I.SAVETEXT("OfflineRankScore", value.ToString());
        }
    }

    public static int RouletteValue
    {
        get
        {
            return int.Parse(Net_ST.I.LOADTEXT("RouletteValue", "0"));
        }

        set
        {
            // Values below 0 are stored as 0 and values above GlobalDefine.RouletteMaxValue as
            // that maximum; reads are not clamped.
            if (value < 0)
                value = 0;
            else if (value > GlobalDefine.RouletteMaxValue)
                value = GlobalDefine.RouletteMaxValue;

            Net_ST.I.SAVETEXT("RouletteValue", value.ToString());
        }
    }
}
