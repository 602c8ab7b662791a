/// <summary>
/// Holds shared constants, colours, hex-grid helpers and settings that are read and written through
/// Net_ST.I.LOADTEXT and SAVETEXT on every access, with no caching. Direction and BlockColor define
/// the grid vocabulary. MakePosToDirection moves a coordinate one cell on a column-staggered hex
/// grid, and GetNearDirectionValue gives the directions flanking a given one. The two LerpValue
/// overloads remap a value from one range onto another.
/// </summary>
public static class GlobalDefine
{
    public static readonly string ContentsPath = "GameData/";

    public static readonly int ScreenWidth = 720;
    public static readonly int ScreenHeight = 1280;
    public static readonly float InchToCm = 2.54f;

    public static readonly float DragThresholdCM = 0.5f;

	public static readonly string PlayerInfoDataVer = "1";
	public static readonly string StageInfoDataVer = "1";
	public static readonly string AchiDataVer = "1";

    public static readonly UnityEngine.Color PageDot_Active = UnityEngine.Color.yellow;
    public static readonly UnityEngine.Color PageDot_Deactive = UnityEngine.Color.white;
    public static readonly UnityEngine.Color Ranking_Me = new UnityEngine.Color(210.0f / 255.0f, 130.0f / 255.0f, 9.0f / 255.0f);
    public static readonly UnityEngine.Color Ranking_Other = new UnityEngine.Color(104.0f / 255.0f, 65.0f / 255.0f, 6.0f / 255.0f);
    public static readonly int ChapterTab_EnableTextSize = 54;
    public static readonly UnityEngine.Color ChapterTab_EnableColor = new UnityEngine.Color(1.0f, 207.0f/255.0f, 10.0f/255.0f);
    public static readonly int ChapterTab_DisableTextSize = 40;
    public static readonly UnityEngine.Color ChapterTab_DisableColor = new UnityEngine.Color(160.0f / 255.0f, 160.0f / 255.0f, 160.0f / 255.0f);

    /// <summary>
    /// Each read parses the string that LOADTEXT returns for the key, with "3" as the second
    /// argument, and int.Parse throws a FormatException if that string is not an integer. The
    /// setter stores the decimal text, so a value written here reads back unchanged through the
    /// getter.
    /// </summary>
    public static int Public_Ad_Round
    {
        get { return int.Parse(Net_ST.I.LOADTEXT("Public_Ad_Round", "3")); }
        set { Net_ST.I.SAVETEXT("Public_Ad_Round", value.ToString()); }
    }

    public static int Public_Ad_Second
    {
        get { return int.Parse(Net_ST.I.LOADTEXT("Public_Ad_Second", "120")); }
        set { Net_ST.I.SAVETEXT("Public_Ad_Second", value.ToString()); }
    }

    public static int Public_Push_Reward
    {
        get { return int.Parse(Net_ST.I.LOADTEXT("Public_Push_Reward", "100")); }
        set { Net_ST.I.SAVETEXT("Public_Push_Reward", value.ToString()); }
    }

    /// <summary>
    /// The value is stored as the text "on" or "off", and the getter treats any string other than
    /// exactly "on" as false.
    /// </summary>
    public static bool Public_Is_Daily_Push_Send
    {
        get { return Net_ST.I.LOADTEXT("Public_Is_Daily_Push_Send", "off") == "on"; }
        set { Net_ST.I.SAVETEXT("Public_Is_Daily_Push_Send", value ? "on" : "off"); }
    }

    public static readonly int RouletteMaxValue = 30;

    public enum Direction
    {
        This = 0,
        Up = 1,
        Down = 2,
        RightUp = 3,
        RightDown = 4,
        LeftUp = 5,
        LeftDown = 6
    }

    /// <summary>
    /// Colorable_Start and Color_0 share 0, and Empty shares 12 with Useable_Color_Max, so a switch
    /// cannot tell the paired names apart. The entries after Empty count on from it, giving
    /// Blocked_Block 13, Mini_Back 14 and Color_Max 15. DontSet and None sit below zero, outside
    /// the colour range.
    /// </summary>
    public enum BlockColor
    {
        DontSet = -2,
        None = -1,
        Colorable_Start = 0,
        Color_0 = 0,
        Color_1 = 1,
        Color_2 = 2,
        Color_3 = 3,
        Color_4 = 4,
        Color_5 = 5,
        Color_6 = 6,
        Color_7 = 7,
        Color_8 = 8,
        Color_9 = 9,
        Color_10 = 10,
        Color_11 = 11,
        Useable_Color_Max = 12,
        Empty = Useable_Color_Max,
        Blocked_Block,
        Mini_Back,
        Color_Max,
    }

    /// <summary>
    /// 진행 방향에 따라 다음 위치 값을 재생산해서 넘겨준다.
    /// </summary>    
    public static void MakePosToDirection(ref int xPos, ref int yPos, Direction direct)
    {
        // Columns are staggered by parity. On an even column the two upward diagonals also step y
        // down and the downward ones keep y; on an odd column the upward diagonals keep y and the
        // downward ones step y up. Up and Down change only y, and This leaves the position alone.
        // Example: from (2,5) RightUp gives (3,4), and from (3,4) RightDown gives (4,5).
        switch (direct)
        {
            case Direction.This:
                break;
            case Direction.Up:
                yPos--;
                break;
            case Direction.Down:
                yPos++;
                break;
            case Direction.LeftUp:
                // Mathf.Abs keeps negative columns on the right parity: -1 % 2 is -1 in C#, and
                // its absolute value 1 marks the column as odd.
                if (UnityEngine.Mathf.Abs(xPos % 2) == 0)
                {
                    xPos--;
                    yPos--;
                }
                else
                {
                    xPos--;
                }
                break;
            case Direction.LeftDown:
                if (UnityEngine.Mathf.Abs(xPos % 2) == 0)
                {
                    xPos--;
                }
                else
                {
                    xPos--;
                    yPos++;
                }
                break;            
            case Direction.RightUp:
                if (UnityEngine.Mathf.Abs(xPos % 2) == 0)
                {
                    xPos++;
                    yPos--;
                }
                else
                {
                    xPos++;
                }
                break;            
            case Direction.RightDown:
                if (UnityEngine.Mathf.Abs(xPos % 2) == 0)
                {
                    xPos++;
                }
                else
                {
                    xPos++;
                    yPos++;
                }
                break;
        }
    }

    /// <summary>
    /// 지정된 위치의 근처방향을 판단해서 그 지정방향의 인접한 위치를 리턴
    /// </summary>
    public static Direction[] GetNearDirectionValue(Direction target)
    {
        // Returns the two directions that border the given one around the hexagon, in a new array
        // on each call. This yields all six, and a value outside the enum yields an empty array.
        switch (target)
        {
            case Direction.This:
                return new Direction[]{ Direction.Up, Direction.Down, Direction.LeftUp, Direction.LeftDown, Direction.RightUp, Direction.RightDown };
            case Direction.Up:
                return new Direction[]{ Direction.LeftUp, Direction.RightUp };
            case Direction.Down:
                return new Direction[]{ Direction.LeftDown, Direction.RightDown };
            case Direction.LeftUp:
                return new Direction[]{ Direction.Up, Direction.LeftDown};
            case Direction.LeftDown:
                return new Direction[]{ Direction.LeftUp, Direction.Down };
            case Direction.RightUp:
                return new Direction[]{ Direction.Up, Direction.RightDown };                            
            case Direction.RightDown:
                return new Direction[]{ Direction.RightUp, Direction.Down };
            default:
                return new Direction[0];
        }
    }

    public static int LerpValue(int targetValue, int valueMin, int valueMax, int targetMin, int targetMax)
    {
        // The ratio is where targetValue sits between valueMin and valueMax. It is not clamped, so
        // inputs outside that range extrapolate, and valueMax must differ from valueMin. Example:
        // 5 in 0..10 mapped onto 100..200 gives a ratio of 0.5, and 100 * 0.5 + 100 = 150.
        float ratio = (float)(targetValue - valueMin) / (float)(valueMax - valueMin);

        // The scaled offset is truncated toward zero before targetMin is added, so 3 in 0..10
        // mapped onto 0..5 gives (int)1.5 = 1.
        return (int)((targetMax - targetMin) * ratio) + targetMin;
    }

    public static float LerpValue(float targetValue, float valueMin, float valueMax, float targetMin, float targetMax)
    {
        float ratio = (targetValue - valueMin) / (valueMax - valueMin);

        return (targetMax - targetMin) * ratio + targetMin;
    }

	// 스테이지 완료문장.
	public static readonly string[] StageClearTexts_Star1 = new string[2]{ "NOT BAD", "CLEAR..." };
	public static readonly string[] StageClearTexts_StarOther = new string[9]{ "COOL", "GREAT", "PERFECT", "GOOD", "NICE", "TERRIFIC", "WONDERFUL", "EXCELLENT", "AWESOME" };
	public static readonly string StageAllClearText = "CONGRATULATION";

	//업적들의 이름~
	public static readonly string Achi_StageClear_100 = "achievement_stage_cleared__100";
	public static readonly string Achi_StageClear_1000 = "achievement_stage_cleared__1000";
	public static readonly string Achi_StageClear_2000 = "achievement_stage_cleared__2000";
	public static readonly string Achi_StageClear_3000 = "achievement_stage_cleared__3000";
	public static readonly string Achi_StageClear_5000 = "achievement_stage_cleared__5000";

	public static readonly string InApp_Item_Sku_0 = "blockhexa_item_100";
	public static readonly string InApp_Item_Sku_1 = "blockhexa_item_550";
	public static readonly string InApp_Item_Sku_2 = "blockhexa_item_1200";
}
