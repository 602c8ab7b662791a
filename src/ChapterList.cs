/*
 * Loads chapter definitions from the Chapter JSON file once, in the static constructor, and serves
 * them by id or by difficulty class. Each JSON row describes one map segment, and rows sharing an
 * Id are folded into a single Chapter whose MapData list holds the segments in file order. A
 * chapter's stage numbers run across its segments back to back, so GetMapData and AllStageCount
 * both walk that list. GetRandomMapDataByClassType combines class filtering with that lookup. The
 * two string converters map class names to and from the enum used during loading.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public static class ChapterList
{
    /// <summary>
    /// Keyed by chapter Id; filled once by the static constructor and only read afterwards.
    /// </summary>
    private static Dictionary<int, Chapter> m_chapterList;

    static ChapterList()
    {
        if (null == m_chapterList)
        {
            // The root is read by index, one row per map segment.
            JSONNode json = JSON.Parse(FileIOManager.ReadTextFile("Chapter", ".json"));
            int count = json.Count;
            m_chapterList = new Dictionary<int, Chapter>(count);

            for (int i = 0; i < count; i++)
            {
                JSONNode node = json[i];
                Chapter chapter = new Chapter();
                chapter.Deserialize(node);

                // A repeated Id adds this row's segment to the chapter already stored and drops
                // the Chapter just built, so name, class, reward and price come from the first row
                // with that Id.
                if (m_chapterList.ContainsKey(chapter.Id))
                {
                    Chapter parentChapter = m_chapterList[chapter.Id];

                    ChapterMapData mapChapter = new ChapterMapData();
                    mapChapter.Deserialize(node);
                    mapChapter.ParentChapter = parentChapter;
                    parentChapter.MapData.Add(mapChapter);
                }
                else
                {
                    // First row for an Id: its segment becomes the chapter's first MapData entry,
                    // so every stored chapter has at least one segment.
                    ChapterMapData mapChapter = new ChapterMapData();
                    mapChapter.Deserialize(node);
                    mapChapter.ParentChapter = chapter;
                    chapter.MapData.Add(mapChapter);

                    m_chapterList.Add(chapter.Id, chapter);
                }
            }
        }
    }

    /// <summary>
    /// Inverse of StringToChapterClass; values outside the four named classes, including None, give
    /// an empty string.
    /// </summary>
    public static string ChapterClassToString(ChapterClassType _class)
    {
        switch (_class)
        {
            case ChapterClassType.Basic: return "Class_Basic";
            case ChapterClassType.Expert: return "Class_Expert";
            case ChapterClassType.Difficult: return "Class_Difficult";
            case ChapterClassType.Challenge: return "Class_Challenge";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Unknown or empty text gives None, so such rows still load and are found only by
    /// GetChapterByClassType(None).
    /// </summary>
    public static ChapterClassType StringToChapterClass(string _class)
    {
        switch (_class)
        {
            case "Class_Basic": return ChapterClassType.Basic;
            case "Class_Expert": return ChapterClassType.Expert;
            case "Class_Difficult": return ChapterClassType.Difficult;
            case "Class_Challenge": return ChapterClassType.Challenge;
            default: return ChapterClassType.None;
        }
    }

    /// <summary>
    /// Returns null rather than throwing for an unknown id.
    /// </summary>
    public static Chapter GetChapter(int id)
    {
        if (m_chapterList.ContainsKey(id))
        {
            return m_chapterList[id];
        }
        else
        {
            return null;
        }
    }

    public static List<int> GetChapterIdList()
    {
        return m_chapterList.Keys.ToList();
    }

    public static int GetChapterCount()
    {
        return m_chapterList.Count;
    }

    /// <summary>
    /// Picks a chapter of the class uniformly, then a stage from 0 to AllStageCount - 1, because
    /// Random.Range with ints excludes the upper bound. At least one chapter must have the class,
    /// or indexing the empty list throws. Example: segments with MaxStage 5 and 10 give stageNum 0
    /// to 14, and stageNum 7 resolves to the second segment.
    /// </summary>
    public static void GetRandomMapDataByClassType(ChapterClassType _class, out ChapterMapData mapData, out int stageNum)
    {
        List<Chapter> chapters = GetChapterByClassType(_class);
        Chapter target = chapters[Random.Range(0, chapters.Count)];
        stageNum = Random.Range(0, target.AllStageCount);
        mapData = target.GetMapData(stageNum);
    }

    public static List<Chapter> GetChapterByClassType(ChapterClassType _class)
    {
        return m_chapterList.Values.Where(data => data.ChapterClass == _class).ToList();
    }


    public class Chapter
    {
        public int Id = -1;
        public ChapterClassType ChapterClass = ChapterClassType.None;
        public string ChapterName = string.Empty;
        public int ChapterClearReward;

        public int OpenType;
        public int OpenPrice;

        public List<ChapterMapData> MapData = new List<ChapterMapData>();

        public Chapter() { }


        /// <summary>
        /// Total stages of the chapter: the sum of MaxStage over every segment.
        /// </summary>
        public int AllStageCount
        {
            get { return MapData.Select(x => x.MaxStage).Sum(); }
        }

        /// <summary>
        /// Smallest MinBlock among the segments; Min needs MapData to be non-empty, which loading
        /// guarantees.
        /// </summary>
        public int MinMapSize
        {
            get { return MapData.Select(x => x.MinBlock).Min(); }
        }

        /// <summary>
        /// Largest MaxBlock among the segments, under the same non-empty requirement.
        /// </summary>
        public int MaxMapSize
        {
            get { return MapData.Select(x => x.MaxBlock).Max(); }
        }

        /// <summary>
        /// Treats segments as consecutive stage ranges, subtracting each MaxStage until the
        /// remaining index falls inside one. With MaxStage 5 then 10, index 3 gives the first
        /// segment and index 7 becomes 2 in the second. An index past the total returns the last
        /// segment.
        /// </summary>
        public ChapterMapData GetMapData(int index)
        {
            int count = MapData.Count;
            if (0 < count)
            {
                for (int i = 0; i < count; i++)
                {
                    if (index < MapData[i].MaxStage)
                    {
                        return MapData[i];
                    }
                    else
                    {
                        index -= MapData[i].MaxStage;
                    }
                }

                return MapData.Last();
            }

            // Reached only when the chapter has no segments; logs and returns null.
            Debug.LogError("??? 맵데이터가 음슴");
            return null;
        }

        /// <summary>
        /// Reads only chapter-level fields; the same row is deserialized again as a ChapterMapData
        /// for the segment data.
        /// </summary>
        public void Deserialize(JSONNode node)
        {
            Id = node["Id"].AsInt;
            ChapterClass = ChapterList.StringToChapterClass(node["ChapterClass"].Value);
            ChapterName = node["ChapterName"].Value;

            ChapterClearReward = node["ChapterClearReward"].AsInt;
            OpenType = node["OpenType"].AsInt;
            OpenPrice = node["OpenPrice"].AsInt;
        }
    }

    public class ChapterMapData
    {
        public ChapterList.Chapter ParentChapter;
        public int MaxStage;
        public int MinBlock;
        public int MaxBlock;
        public int MinCenterSize;

        public int MapMaxWidth;
        public int MapMaxHeight;

        public int MinPiece;
        public int MaxPiece;

        /// <summary>
        /// The -1 and NaN values are defaults only until Deserialize runs and overwrites them with
        /// what the row yields.
        /// </summary>
        public int FakePieceStage = -1;
        public int FakePieceMaxBlock;
        public float FakePiecePercent = float.NaN;

        public int BlankBlockStage = -1;
        public int BlankBlockMaxCount;
        public float BlankBlockPercent = float.NaN;

        public void Deserialize(JSONNode node)
        {
            MaxStage = node["MaxStage"].AsInt;
            MinBlock = node["MinBlock"].AsInt;
            MaxBlock = node["MaxBlock"].AsInt;
            MinCenterSize = node["MinCenterSize"].AsInt;

            // SizeRow feeds the width and SizeColumn the height.
            MapMaxWidth = node["SizeRow"].AsInt;
            MapMaxHeight = node["SizeColumn"].AsInt;

            MinPiece = node["MinPiece"].AsInt;
            MaxPiece = node["MaxPiece"].AsInt;

            FakePieceStage = node["FakePieceStage"].AsInt;
            FakePieceMaxBlock = node["FakePieceMaxBlock"].AsInt;
            FakePiecePercent = node["FakePiecePercent"].AsFloat;

            BlankBlockStage = node["BlankBlockStage"].AsInt;
            BlankBlockMaxCount = node["BlankBlockMaxNumber"].AsInt;
            BlankBlockPercent = node["BlankBlockPercent"].AsFloat;
        }
    }
}
