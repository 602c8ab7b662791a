/*
 * Shared state of the selection screens; -1 marks a page index or chapter id not yet chosen.
 */
using UnityEngine;

public static class SelectSceneInfo
{
    public enum SelectType
    {
        SelectChapterStage,
        DailyQuest,
        Ranking
    }

    public static SelectType CurrentSelectType;
    public static int CurrentChapterPageIndex = -1;
    public static int CurrentChapterId = -1;
    public static int CurrentStagePageIndex = -1;
}
