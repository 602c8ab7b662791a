/// <summary>
/// What the clear popup asks GameManager.GameLoadingCoroutine to do: 0 and 2 load a map, 3 goes
/// back to the stage list. A next ranking stage loads its new map like a next stage.
/// </summary>
public enum GameEndEventType
{
    NextStage = 0,
    NextRankStage = 0,
    Retry = 2,
    StageSelect = 3,
}
