/// <summary>
/// Shared static state for the game in progress: play mode, chapter, segment, stage, generated map,
/// and daily quest and ranking choices. IsFinalStage needs CurrentBaseData set and compares the
/// stage number with its chapter's total.
/// </summary>
public static class GameInfo
{
    public enum GamePlayType { None, NormalGame, DailyQuest, Ranking }
    public static GamePlayType CurrentPlayGameType = GamePlayType.None;
    public static bool IsFinalStage { get { return CurrentStageNum >= CurrentBaseData.ParentChapter.AllStageCount; } }

    public static ChapterList.Chapter CurrentChapter = null;
    public static ChapterList.ChapterMapData CurrentBaseData = null;
    public static int CurrentStageNum = 0;

    public static MapData CurrentMapData = null;

    public static int DailyRewardCount = 0;

    public static int DailyQuestId = -1;

    public static string RankingStageClass = string.Empty;
    public static int RankMapIndex = -1;
}
