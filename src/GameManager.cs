/*
 * Runs one puzzle round in a Unity scene: it loads map data, builds the map grid, the draggable
 * pieces, the bottom field of piece outlines and the hint pieces from pooled controllers, then
 * tracks pointer drags until every map cell is filled. A piece id is mapped once to a pool index,
 * and that same index selects the dragged controller, its field outline and its original parent,
 * so the three always stay paired. A drag starts in OnFieldBlockDown or OnPieceMoveStart, is
 * followed each frame by MoveChecker, and ends in OnPieceMoveEnd, which may trigger the clear
 * check. Clearing stops the countdown timer, plays a shake, grants stage bonuses and opens the
 * clear popup. The shared m_isStopped flag pauses the timer while any popup or ad is open.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GameManager : MonoBehaviour, SceneController.ISceneHandler, MonoBehaviour_Event
{
    [SerializeField]
    private Camera m_MainCamera;
    [SerializeField]
    private BackgroundObj m_Background;
    [SerializeField]
    private Transform m_MapControllerParent;
    [SerializeField]
    private Transform m_PieceListParent;
    [SerializeField]
    private Transform m_PieceFieldParent;
    [SerializeField]
    private Transform m_MovingPieceControllParent;
    [SerializeField]
    private Transform m_MovedPieceControllParent;
    [SerializeField]
    private Transform m_HintControllParent;
    [SerializeField]
    private GameObject m_PieceBlockPrefab;
    [SerializeField]
    private GameObject m_MapBlockPrefab;
    [SerializeField]
    private GameObject m_FieldBlockPrefab;
    [SerializeField]
    private GameObject m_HintBlockPrefab;
    [SerializeField]
    private GameObject m_BlockControllerPrefab;
    [SerializeField]
    private UILabel m_MapNameObject;
    [SerializeField]
    private GameObject m_HintButton;
    [SerializeField]
    private GameObject m_StarObject;
    [SerializeField]
    private UILabel m_StarLabel;
    [SerializeField]
    private UILabel m_HintLabel;
    [SerializeField]
    private GameObject m_TimerObject;
    [SerializeField]
    private Transform m_TimerTickParent;
    [SerializeField]
    private GameObject m_TimerTickObj;
    [SerializeField]
    private GameObject m_GaugeObj;

    [SerializeField]
    private Transform m_PopupParent;
    [SerializeField]
    private GameObject m_SettingPopupPrefab;
    public GameObject LoadingObjectTemp;
    public GameObject GameClearPopupTempObject;
    public GameObject StageBonusPopupObject;

    public GameObject m_PopupShop;

    [SerializeField]
    private GameObject m_ItemFlyDest;

    //GameObject Pools
    private BlockController m_mapController;        //맵 블록 컨트롤러. 1개를 돌려쓴다.

    private GameObjectPool m_hintControllerPool;    //힌트 조각 컨트롤러의 Pool.
    private GameObjectPool m_pieceControllerPool;         //하단부 조각 컨트롤러, 연결된 날아가는 조각 컨트롤러의 Pool.

    /// <summary>
    /// Indexed by pool index, not by piece id; dropped or unloaded pieces are re-parented to the
    /// entry at their index.
    /// </summary>
    List<Transform> m_pieceOrignalParent = new List<Transform>();

    private GameObjectPool m_fieldPieceControllerPool;    //필드에 보이는 조각 컨트롤러.

    //Ingame vars
    float m_mapScale = 1;
    Vector2 m_lastMousePosition = Vector2.zero;
    int m_movePieceId = -1;
    /// <summary>
    /// Vertical offset, in local units, that lifts a picked-up piece above the touch point so the
    /// finger does not cover it.
    /// </summary>
    static readonly Vector2 m_correctionValue = new Vector2(0, 100);

    /// <summary>
    /// Map blocks currently highlighted under the dragged piece; non-null at drop time means the
    /// piece lands on the map.
    /// </summary>
    List<MapBlock> m_lastTargetMapBlockList = null;

    /// <summary>
    /// Piece ids still available as hints; each hint removes one id, so no piece is hinted twice.
    /// </summary>
    List<int> m_hintList = new List<int>();

    /// <summary>
    /// Maps a piece id to the index it uses in both m_pieceControllerPool and
    /// m_fieldPieceControllerPool.
    /// </summary>
    Dictionary<int, int> m_pieceIdControllerMappingDic = null;

    /// <summary>
    /// True only while LoadMap runs; the log handler in Start reacts to exceptions only during this
    /// window.
    /// </summary>
    bool m_isMapLoading = false;
    /// <summary>
    /// Set once the clear sequence starts; it blocks a second clear sequence, further hints and the
    /// pause popup.
    /// </summary>
    bool m_alreadyShownGameEndCheck = false;
    /// <summary>
    /// Cleared when the map is solved so field touches and UnloadAll do nothing during the clear
    /// animation.
    /// </summary>
    bool m_canTouchBlock = true;

    /// <summary>
    /// While true the countdown in SetTimer stops subtracting time; popups set it and their close
    /// callbacks clear it.
    /// </summary>
    bool m_isStopped = false;
    /// <summary>
    /// Static so NowTime can be read without an instance; SetTimer sets it to the start time and
    /// counts it down.
    /// </summary>
    static float m_nowTime = 0.0f;

    Coroutine m_TimerCoroutine = null;

    /// <summary>
    /// Guards GetHint against re-entry while a hint is being spent.
    /// </summary>
    bool checkUseHinting = false;

    Application.LogCallback m_logCallback = null;

    public static float NowTime { get { return m_nowTime; } }

    public static GameManager GetInstance
    {
        get
        {
            return m_GameManager;
        }
    }
    /// <summary>
    /// Assigned in Start, so GetInstance returns null until this component has started.
    /// </summary>
    protected static GameManager m_GameManager = null;

    //초기화 과정
    void Start()
    {
        m_GameManager = this;

        // Exceptions raised while a map is loading close the loading screen, send the message to
        // the server and quit the game after an OK popup. The handler is removed when this manager
        // is destroyed.
        Application.logMessageReceived += m_logCallback = (condition, trace, type) =>
        {
            if (m_isMapLoading == true && type == LogType.Exception)
            {
                var eyecatch = FindObjectOfType<ScriptPopupEyeCatch>();
                if (eyecatch != null)
                {
                    Destroy(eyecatch.gameObject);
                }

                Dictionary<string, string> _data = new Dictionary<string, string>();
                _data.Add("cs_msg", "ER: " + condition + " / " + trace);
                StartCoroutine(Net_ST.I.OFF_Save(_data));
                IXVIRO.I.PopupOk(this, m_PopupParent, IXVIRO.I.Trans("오류"), IXVIRO.I.Trans("An error occurred. Game will quit."), new EventDelegate(delegate {
                    Application.Quit();
                }));
            }
        };
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= m_logCallback;
    }

    /// <summary>
    /// Entry point called by the scene controller: hides any leftover clear popup, records the play
    /// count for normal games, then starts loading the map.
    /// </summary>
    public void SceneInit()
    {
        GameClearPopupTempObject.SetActive(false);

        if (GameInfo.CurrentBaseData == null)
        {
            Debug.LogError("GameInfo is Null.");
            return;
        }

        try
        {
            if (GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.NormalGame)
            {
                // The play count is stored as text; for example a stored "4" becomes stage 5,
                // which is reported as death_stage and saved back. A parse failure is swallowed by
                // the empty catch so the map still loads.
                int _currentStage = int.Parse(Net_ST.I.LOADTEXT("PLAYCOUNT", "0")) + 1;

                Dictionary<string, string> _data = new Dictionary<string, string>();
                _data.Add("death_stage", _currentStage.ToString());
                StartCoroutine(Net_ST.I.OFF_Save(_data));

                Net_ST.I.SAVETEXT("PLAYCOUNT", _currentStage.ToString());
            }
        }
        catch (Exception) { }

        StartCoroutine(LoadMap(true));
    }

    /// <summary>
    /// Coroutine that builds the current map. The eyecatch stays paused while map data is created,
    /// and InitializeGameManager must run before InitializeUI because the UI reads m_hintList,
    /// which InitializeGameManager fills.
    /// </summary>
    public IEnumerator LoadMap(bool showEyecatch)
    {
        // Raising this flag arms the exception handler registered in Start for the duration of the
        // load.
        m_isMapLoading = true;

        ScriptPopupEyeCatch popeyeCatch = null;
        if (showEyecatch)
        {
            popeyeCatch = IXVIRO.I.PopupEyecatch(m_PopupParent.transform, false).GetComponent<ScriptPopupEyeCatch>();
            popeyeCatch.SetPause(true);
        }

        Dictionary<string, string> _data = new Dictionary<string, string>();
        _data.Add("cs_msg", "mp:" + GameInfo.CurrentBaseData.ParentChapter.Id + "/" + GameInfo.CurrentBaseData.ParentChapter.ChapterClass + "/" + GameInfo.CurrentStageNum);
        StartCoroutine(Net_ST.I.OFF_Save(_data));

        //여기서 맵 데이터를 읽어서 GameInfo 에 설정해준다.
        var mapCreator = SceneController.GetInstance().GetMapCreator();

        // CreateMapByData delivers the map through the callback; GameInfo.CurrentMapData must be
        // set before InitializeGameManager reads it.
        yield return StartCoroutine(mapCreator.CreateMapByData(
            GameInfo.CurrentBaseData, 
            GameInfo.CurrentStageNum, 
            delegate(MapData mapData)
            {
                GameInfo.CurrentMapData = mapData;            
            }));

        if (showEyecatch == true && popeyeCatch != null)
        {
            popeyeCatch.SetPause(false);
        }


        InitializeGameManager();
        InitializeUI();

        // Removing all listeners first keeps exactly one back-key and resume handler, even when
        // LoadMap runs again for a retry or next stage.
        GlobalInputManager.BackKeyEvent.RemoveAllListeners();
        GlobalInputManager.BackKeyEvent.AddListener(OnBackKeyClicked);
        GlobalInputManager.AppResumeEvent.RemoveAllListeners();
        GlobalInputManager.AppResumeEvent.AddListener(OnAppPause);

        m_isMapLoading = false;
    }

    /// <summary>
    /// Handles the back key and app resume in priority order: an open bonus popup is closed first,
    /// then an open clear popup goes to the list, otherwise a pause popup is shown if the round has
    /// not ended.
    /// </summary>
    protected void OnBackKeyClicked()
    {
        // Does nothing once the popup parent has more than two children, so a back press while
        // another popup is open is ignored here.
        if (m_PopupParent.transform.childCount <= 2)
        {
            if (StageBonusPopupObject.activeInHierarchy)
            {
                StageBonusPopupObject.GetComponent<StageBonusPopup>().OnClose();
                return;
            }

            if (GameClearPopupTempObject.activeInHierarchy)
            {
                GameClearPopupTempObject.GetComponent<GameClearPopup>().OnGoToListButton();
                return;
            }

            if (m_alreadyShownGameEndCheck == false)
            {
                // The pause popup is skipped during scene loading or outside the InGame scene.
                if (SceneController.IsLoading == true) return;
                if (SceneController.GetInstance().CurrentScene != SceneController.SceneList.InGame) return;
                // Pausing the timer here; CheckPopup clears the flag again once the popup object
                // is destroyed.
                m_isStopped = true;

                var popup = IXVIRO.I.PopupGotoMain(this, m_PopupParent.transform, IXVIRO.I.Trans("일시 정지"), IXVIRO.I.Trans("게임 초기화면으로 이동합니다."), "CallBack", "ok_메인화면");
                popup.transform.parent = m_PopupParent.transform;
                popup.GetComponent<UIPanel>().depth = 20;
                StartCoroutine(CheckPopup(popup, delegate
                {
                    m_isStopped = false;
                }));
            }
        }
    }

    /// <summary>
    /// Polls every frame until the target is destroyed; Unity's overloaded null comparison makes a
    /// destroyed object compare equal to null, which ends the loop and runs the callback.
    /// </summary>
    private IEnumerator CheckPopup(GameObject target, Action callback)
    {
        while (target != null)
        {
            yield return null;
        }
        callback();
    }

    protected void OnAppPause()
    {
        OnBackKeyClicked();
    }

    /// <summary>
    /// Popup button callback; only the part of the type string before the first '|' selects the
    /// action, so "ok_메인화면|x" also returns to the main menu.
    /// </summary>
    public void CallBack(string _type)
    {
        Debug.Log("CallBack: " + _type);
        switch (_type.Split('|')[0])
        {
            case "ok_메인화면":
                SceneController.GetInstance().SwitchSceneWithEyeCatch(m_PopupParent.transform, SceneController.SceneList.MainMenu);
                break;
        }
    }

    /// <summary>
    /// The gem and hint labels are refreshed every frame so changes made anywhere, such as shop
    /// purchases, show at once.
    /// </summary>
    void Update()
    {
        if (m_movePieceId != -1) MoveChecker();

        m_StarLabel.text = Net_ST.I.INVEN_GEM.ToString();
        m_HintLabel.text = Net_ST.I.INVEN_HINT.ToString();
    }

    /// <summary>
    /// Moves the dragged piece by the pointer delta and highlights the map blocks it would cover.
    /// </summary>
    private void MoveChecker()
    {
        Vector2 nowMousePosition = Input.mousePosition;
        Vector2 deltaMousePos = nowMousePosition - m_lastMousePosition;

        //위치 갱신        
        var targetController = m_pieceControllerPool.GetDirectComponent<BlockController>(m_pieceIdControllerMappingDic[m_movePieceId]);
        Vector3 pos = targetController.transform.localPosition;
        // Converts the screen-pixel delta to the UI's virtual resolution; for example with a
        // virtual width of 720 on a 1440-pixel screen a 10-pixel move shifts the piece 5 units.
        pos.x += deltaMousePos.x * GlobalDefine.ScreenWidth / Screen.width;
        pos.y += deltaMousePos.y * GlobalDefine.ScreenHeight / Screen.height;
        targetController.transform.localPosition = pos;

        //광선 쏘기.
        bool isPlateRaycastEnabled = false;
        List<MapBlock> hitBlocks = targetController.GetRaycastToMap(out isPlateRaycastEnabled);
        if (hitBlocks != null && hitBlocks.Count > 0)
        {
            // The old highlight is cleared before the new one is painted so only the current
            // target set keeps the piece colour.
            if (m_lastTargetMapBlockList != null)
            {
                m_mapController.Map_SetToColor(m_lastTargetMapBlockList, GlobalDefine.BlockColor.DontSet);
            }
            m_lastTargetMapBlockList = hitBlocks;
            m_mapController.Map_SetToColor(m_lastTargetMapBlockList, GameInfo.CurrentMapData.GetPieceInfo(m_movePieceId).PieceColor);
        }
        else if (isPlateRaycastEnabled == false && m_lastTargetMapBlockList != null)
        {
            m_mapController.Map_SetToColor(m_lastTargetMapBlockList, GlobalDefine.BlockColor.DontSet);
            m_lastTargetMapBlockList = null;
        }
        // Stored after the move so the next frame's delta is measured from here.
        m_lastMousePosition = Input.mousePosition;
    }

    //게임 매니저 초기화
    public void InitializeGameManager()
    {
        GlobalInputManager.AppPauseCheck = true;

        //처음 생성이라면
        if (m_mapController == null)
        {
            m_mapController = Instantiate(m_BlockControllerPrefab, m_MapControllerParent, false).GetComponent<BlockController>();
        }
        m_mapController.MakeAllBlocksInactive();
        m_mapController.InitializeController(m_MapBlockPrefab, BlockController.ControllerType.Map, GlobalDefine.BlockColor.None);

        // Every cell except Empty becomes a map block; BlockId follows the order of this list,
        // starting at 0.
        List<PositionData> mapBlockPosList = GameInfo.CurrentMapData.GetPosListWithOutTarget((int)MapData.MapBlockType.Empty);
        int blockCount = 0;
        foreach (var posData in mapBlockPosList)
        {
            int valueOfBlock = GameInfo.CurrentMapData.GetAt(posData.x, posData.y, GlobalDefine.Direction.This);

            // A map cell holding -2 is drawn as a blocked cell; every other cell starts
            // uncoloured.
            var blockState = m_mapController.CreateBlockAt(posData.x, posData.y, GameInfo.CurrentMapData.MapCenterX, GameInfo.CurrentMapData.MapCenterY, (valueOfBlock != (int)MapData.MapBlockType.Blocked) ? GlobalDefine.BlockColor.None : GlobalDefine.BlockColor.Blocked_Block);
            (blockState as MapBlock).BlockId = blockCount;
            ++blockCount;
        }

        //처음 생성이라면
        if (m_pieceControllerPool == null)
        {
            m_pieceControllerPool = new GameObjectPool();
            m_pieceControllerPool.Initialize(m_BlockControllerPrefab, m_PieceListParent);
        }
        else
        {
            m_pieceControllerPool.DisableAllObjects();
        }

        // The order of this list fixes the pool index of each piece: the n-th id gets index n in
        // both pools and in the mapping dictionary.
        var pieceIdList = GameInfo.CurrentMapData.GetPieceIdList();
        if (m_pieceIdControllerMappingDic == null)
        {
            m_pieceIdControllerMappingDic = new Dictionary<int, int>(pieceIdList.Count);
        }
        else
        {
            m_pieceIdControllerMappingDic.Clear();
        }

        blockCount = 0;
        foreach (int id in pieceIdList)
        {
            PieceData piece = GameInfo.CurrentMapData.GetPieceInfo(id);

            //활성화 된 컨트롤러를 가져옴
            BlockController pieceController = m_pieceControllerPool.GetDirectComponent<BlockController>(blockCount);
            pieceController.InitializeController(m_PieceBlockPrefab, BlockController.ControllerType.NormalBlock, piece.PieceColor);
            pieceController.Id = id;
            pieceController.transform.SetParent(m_PieceListParent);
            m_pieceOrignalParent.Add(pieceController.transform.parent);
            m_pieceIdControllerMappingDic.Add(id, blockCount);
            ++blockCount;

            List<PositionData> posList = piece.PositionList;
            foreach (var posData in posList)
            {
                pieceController.CreateBlockAt(posData.x, posData.y, posData.GetNormalizeValueX(), posData.GetNormalizeValueY(), GlobalDefine.BlockColor.None);
            }
            // Pieces are built then hidden; OnFieldBlockDown activates a piece when its outline in
            // the field is pressed.
            pieceController.Normal_StopBlockPop();
        }
        m_pieceControllerPool.DisableAllObjects();


        //아래 필드의 모양을 잡아줌
        if (m_fieldPieceControllerPool == null)
        {
            m_fieldPieceControllerPool = new GameObjectPool();
            m_fieldPieceControllerPool.Initialize(m_BlockControllerPrefab, m_PieceFieldParent);
        }
        else
        {
            m_fieldPieceControllerPool.DisableAllObjects();
        }

        // Field outlines use the same pool index as the draggable piece, taken from the mapping
        // dictionary.
        foreach (int id in pieceIdList)
        {
            BlockController FieldPieceController = m_fieldPieceControllerPool.GetDirectComponent<BlockController>(m_pieceIdControllerMappingDic[id]);
            FieldPieceController.InitializeController(m_FieldBlockPrefab, BlockController.ControllerType.BottomListBlock_Enable, GameInfo.CurrentMapData.GetPieceInfo(id).PieceColor);
            FieldPieceController.gameObject.SetActive(true);
            FieldPieceController.Id = id;
        }

        // The bottom plate is a grid whose positive values are piece ids; each such cell adds a
        // block to that piece's field outline.
        int xMax = GameInfo.CurrentMapData.MapBottomPiecePlateInfo.GetLength(0);
        int yMax = GameInfo.CurrentMapData.MapBottomPiecePlateInfo.GetLength(1);

        for (int x = 0; x < xMax; x++)
        {
            for (int y = 0; y < yMax; y++)
            {
                int value = GameInfo.CurrentMapData.MapBottomPiecePlateInfo[x, y];
                if (value > 0)
                {
                    var targetController = m_fieldPieceControllerPool.GetDirectComponent<BlockController>(m_pieceIdControllerMappingDic[value]);
                    // Blocks are centred on the plate middle; for a 6 by 4 plate the centre is (3,
                    // 2).
                    targetController.CreateBlockAt(x, y, xMax * 0.5f, yMax * 0.5f, GlobalDefine.BlockColor.None);
                }
            }
        }


        //힌트 블록을 만들어줌
        if (m_hintControllerPool == null)
        {
            m_hintControllerPool = new GameObjectPool();
            m_hintControllerPool.Initialize(m_BlockControllerPrefab, m_HintControllParent);
        }
        m_hintControllerPool.DisableAllObjects();

        m_hintList.Clear();
        foreach (int id in pieceIdList)
        {
            m_hintList.Add(id);
        }
        // The fake piece is not part of the solution, so it is never offered as a hint.
        if (GameInfo.CurrentMapData.HasFakePiece == true)
        {
            m_hintList.Remove(GameInfo.CurrentMapData.FakePieceId);
        }

        // Enables movement on every pooled controller, including ones left over from a larger
        // earlier map.
        for (int i = 0, ie = m_pieceControllerPool.Count(); i < ie; ++i)
        {
            m_pieceControllerPool.GetDirectComponent<BlockController>(i).IsCanMove = true;
        }


        // The smaller map dimension minus 7 sets the scale input; for a 9 by 10 map that is 2,
        // which GlobalDefine.LerpValue then maps to the final scale.
        m_mapScale = Mathf.Min(GameInfo.CurrentMapData.MapWidth - 7, GameInfo.CurrentMapData.MapHeight - 7);
        m_mapScale = GlobalDefine.LerpValue(m_mapScale, 0, 2, 1, 0.85f);

        Vector3 scalePosTemp = m_MapControllerParent.localScale;
        scalePosTemp.x = m_mapScale;
        scalePosTemp.y = m_mapScale;
        scalePosTemp.z = 1f;

        // The hint parent gets the same scale as the map so hint pieces line up with map cells.
        m_MapControllerParent.localScale = scalePosTemp;
        m_HintControllParent.localScale = scalePosTemp;

        m_mapController.SetColliderScale(m_mapScale);
        for (int i = 0; i < pieceIdList.Count; ++i)
        {
            m_pieceControllerPool.GetDirectComponent<BlockController>(i).SetColliderScale(m_mapScale);
        }

        GC.Collect();
        m_canTouchBlock = true;
        m_alreadyShownGameEndCheck = false;
    }

    /// <summary>
    /// Sets the title, hint button, background and either the star counter or the timer for the
    /// current play type.
    /// </summary>
    public void InitializeUI()
    {
        if (GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.NormalGame)
        {
            string temp_string = GameInfo.CurrentBaseData.ParentChapter.ChapterName;
            // The chapter name must contain a space: only the first word is translated and the
            // rest is kept, so "Alpha Beta Gamma" shows as the translation of "Alpha" followed by
            // " Beta Gamma".
            SetTitle(IXVIRO.I.Trans(temp_string.Substring(0, temp_string.IndexOf(" "))) + " " + temp_string.Substring(temp_string.IndexOf(" ") + 1), GameInfo.CurrentStageNum.ToString());
        }
        else if (GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.DailyQuest)
        {
            SetTitle("Daily Quest", null);
        }
        else if (GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.Ranking)
        {
            if (Net_ST.I.IsConnect() == true)
            {
                SetTitle("Score - " + PlayerInfo.RankingScore);
            }
            else
            {
                SetTitle("Offline Score : +" + PlayerInfo.OfflineRankScore);
            }
        }


        // The hint button is shown only while an unused hint piece remains.
        m_HintButton.SetActive(m_hintList.Count > 0);

        int bgIdx = 0;
        if (GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.DailyQuest)
        {
            // Daily quest ids start at 1, so the background index is the id minus one.
            bgIdx = GameInfo.DailyQuestId - 1;
        }
        else if (GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.NormalGame)
        {
            bgIdx = (int)GameInfo.CurrentBaseData.ParentChapter.ChapterClass;
        }
        else if (GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.Ranking)
        {
            bgIdx = (int)ChapterList.StringToChapterClass(GameInfo.RankingStageClass);
        }

        m_Background.InitializeBackground(bgIdx);

        var isRankOrStage = (GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.Ranking
            || GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.NormalGame);

        m_StarObject.SetActive(!isRankOrStage);
        m_TimerObject.SetActive(isRankOrStage);

        if(isRankOrStage == true)
        {
            // Any running countdown from the previous round is stopped first so only one timer
            // changes m_nowTime.
            if(m_TimerCoroutine != null)
            {
                StopCoroutine(m_TimerCoroutine);
            }

            if(GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.Ranking)
            {
                var timeAttackData = RankGameStageSelectInfoList.InfoList[GameInfo.RankMapIndex];
                m_TimerCoroutine = StartCoroutine(SetTimer(timeAttackData.MaxTime, timeAttackData.TimeCount, timeAttackData.TimeReward, true));
            }
            else if(GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.NormalGame)
            {
                var timeAttackData = StageTimerDataList.GetTimerData(ChapterList.ChapterClassToString(GameInfo.CurrentBaseData.ParentChapter.ChapterClass));
                m_TimerCoroutine = StartCoroutine(SetTimer(timeAttackData.MaxTime, timeAttackData.TimeCount, null, false));
            }
        }

        LoadingObjectTemp.SetActive(false);
    }

    /// <summary>
    /// Lays out tick marks for each time point along the timer bar, then counts m_nowTime down from
    /// startTime each unpaused frame, moving the active tick and shrinking the gauge.
    /// </summary>
    private IEnumerator SetTimer(float startTime, List<int> points, List<int> scores, bool isTextType)
    {
        float left = -82.5f;
        float width = 197.5f;
        float yPos = -45.0f;

        List<float> positions = new List<float>(points.Count);
        Vector2 tempVector2 = Vector2.zero;

        int tempCount = m_TimerTickParent.childCount;
        for (int i = 0; i < tempCount; ++i)
        {
            m_TimerTickParent.GetChild(i).gameObject.SetActive(false);
        }

        for (int i = 0; i < points.Count; ++i)
        {
            // A tick's x position is its share of the start time; for example a point of 30 with a
            // start time of 60 gives 0.5, so x = 0.5 * 197.5 - 82.5 = 16.25.
            positions.Add(points[i] / startTime);

            tempVector2.x = positions[i] * width + left;
            tempVector2.y = yPos;
            ClockTickObj tempTickObj = null;

            // Existing tick children are reused and new ones are created only when there are more
            // points than children, so child i always belongs to point i.
            if (m_TimerTickParent.childCount <= i)
            {
                tempTickObj = Instantiate(m_TimerTickObj, m_TimerTickParent, false).GetComponent<ClockTickObj>();
            }
            else
            {
                tempTickObj = m_TimerTickParent.GetChild(i).GetComponent<ClockTickObj>();
            }

            // The last argument marks the final tick. scores is read only when isTextType is true,
            // which is why normal stages pass null.
            tempTickObj.Init(isTextType, tempVector2, i + 1 >= points.Count);
            if(isTextType == true)
            {
                tempTickObj.SetText("+" + scores[i]);
            }
        }

        m_nowTime = startTime;
        m_isStopped = false;
        yield return null;

        float gaugeStart = 55.0f;
        float gaugeWidth = 191.0f;
        var gaugeObj = m_GaugeObj.GetComponent<UIWidget>();
        gaugeObj.width = (int)(gaugeStart + gaugeWidth);

        // The active tick starts at the last point; when time falls to the previous point's value,
        // that tick is enabled and the current one disabled.
        int gagueIdx = points.Count - 1;
        while (m_nowTime > 0.0f)
        {
            if(m_isStopped == false)
            {
                m_nowTime -= Time.deltaTime;
                if(gagueIdx > 0 && m_nowTime <= points[gagueIdx - 1])
                {
                    var thumbTickObj = m_TimerTickParent.GetChild(gagueIdx).GetComponent<ClockTickObj>();
                    thumbTickObj.SetEnable(false);
                    --gagueIdx;

                    thumbTickObj = m_TimerTickParent.GetChild(gagueIdx).GetComponent<ClockTickObj>();
                    thumbTickObj.SetEnable(true);
                }

                if(m_nowTime < 0)
                {
                    break;
                }

                // The gauge spans 55 to 246 units; for example with 30 of 60 seconds left it is 55
                // + 191 * 0.5 = 150.5, cast to 150.
                gaugeObj.width = (int)(gaugeStart + gaugeWidth * (m_nowTime / startTime));
            }

            yield return null;
        }
    }

    //대형 필드 조각에서 누르고 있는 조각을 없애고, 조각 매니저의 뒤에 숨은 조각을 보이게 한다.
    public void OnFieldBlockDown(int pieceId)
    {
        if (m_canTouchBlock == false)
        {
            return;
        }

        var controller = m_pieceControllerPool.GetDirectComponent<BlockController>(m_pieceIdControllerMappingDic[pieceId]);
        controller.gameObject.SetActive(true);

        Transform selectedPiece = controller.transform;
        selectedPiece.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // The current position is stored as the piece's origin before the press is forwarded to
        // it.
        controller.SetOrgPositionNow();
        controller.OnBlockPointerDown();
        BlockController fieldController = m_fieldPieceControllerPool.GetDirectComponent<BlockController>(m_pieceIdControllerMappingDic[pieceId]);
        fieldController.CurrentType = BlockController.ControllerType.BottomListBlock_Disable;
        fieldController.ChangeColor(GlobalDefine.BlockColor.DontSet);
    }

    //조각 매니저에 있는 조각을 클릭하지 않고 뗐다면, 숨긴것을 다시 풀어준다.
    public void OnFieldBlockUp(int pieceId)
    {
        if (m_canTouchBlock == false)
        {
            return;
        }

        var controller = m_pieceControllerPool.GetDirectComponent<BlockController>(m_pieceIdControllerMappingDic[pieceId]);
        controller.OnBlockPointerUp();
    }

    //날아가는 조각이 생성될 때 실행된다. 부모를 바꾸면서 팝업 효과를 준 다음, 마우스 옆에 위치하게 한다.
    public void OnPieceMoveStart(int pieceId)
    {
        m_movePieceId = pieceId;
        m_lastMousePosition = Input.mousePosition;

        BlockController targetController = m_pieceControllerPool.GetDirectComponent<BlockController>(m_pieceIdControllerMappingDic[pieceId]);

        Transform movePieceTransform = targetController.transform;
        Bounds widgetBounds = NGUIMath.CalculateRelativeWidgetBounds(movePieceTransform.parent, movePieceTransform);

        movePieceTransform.SetParent(m_MovingPieceControllParent);

        movePieceTransform.position = m_MainCamera.ScreenToWorldPoint(Input.mousePosition);
        Vector3 pos = movePieceTransform.localPosition;
        // The piece rises by the 100-unit correction plus half its height; for an 80-unit-tall
        // piece that is 140 units above the pointer. A z of -200 puts it in front of the other
        // pieces.
        pos += (Vector3)m_correctionValue;
        pos.y += widgetBounds.size.y * 0.5f;
        pos.z = -200f;
        movePieceTransform.localPosition = pos;

        targetController.SetScale(m_mapScale);
        targetController.SetBlocksScale(0.72f);

        targetController.Normal_ShowOutLine(true);

        // Re-parenting changes the NGUI panel, so every widget under the piece is told its parent
        // changed.
        ForceRefreshPanels(targetController.transform);
    }

    //날아가는 조각이 떨어지는 명령을 받으면, 해당 위치와 조각이 판정을 한 뒤 맞으면 떨어지고, 맞지 않으면 원래 위치로 돌아간다.
    public void OnPieceMoveEnd(int pieceId)
    {
        m_movePieceId = -1;

        BlockController tempMovePieceController = m_pieceControllerPool.GetDirectComponent<BlockController>(m_pieceIdControllerMappingDic[pieceId]);

        Transform movePieceTransform = tempMovePieceController.transform;
        // The highlight is removed in both cases because the piece either covers those cells or
        // leaves them.
        if(m_lastTargetMapBlockList != null) m_mapController.Map_SetToColor(m_lastTargetMapBlockList, GlobalDefine.BlockColor.DontSet);
        tempMovePieceController.CurrentType = BlockController.ControllerType.NormalBlock;

        if (m_lastTargetMapBlockList != null)
        {
            SoundManager.PlayEffectSound(SoundList.Sound_Effect_BlockOn);
            movePieceTransform.SetParent(m_MovedPieceControllParent);

            tempMovePieceController.MoveToLastTarget();

            tempMovePieceController.SetBlocksScale(0.72f);
            tempMovePieceController.Normal_PlayParticle();
            tempMovePieceController.Normal_ShowOutLine(false);

            // Cleared before CheckGameClear so the next drag starts with no target.
            m_lastTargetMapBlockList = null;

            CheckGameClear();
        }
        else
        {
            SoundManager.PlayEffectSound(SoundList.Sound_Effect_BlockOff);
            // The original parent is looked up by pool index, matching how it was stored in
            // InitializeGameManager.
            movePieceTransform.SetParent(m_pieceOrignalParent[m_pieceIdControllerMappingDic[pieceId]]);
            tempMovePieceController.MoveToZeroPosition(
                delegate
                {                    
                    BlockController FieldPieceController = m_fieldPieceControllerPool.GetDirectComponent<BlockController>(m_pieceIdControllerMappingDic[pieceId]);
                    FieldPieceController.ChangeColor(GameInfo.CurrentMapData.GetPieceInfo(pieceId).PieceColor);
                    FieldPieceController.CurrentType = BlockController.ControllerType.BottomListBlock_Enable;
                    tempMovePieceController.gameObject.SetActive(false);
                });
        }

        // Dropped and returned pieces both go to z = 200, behind pieces being dragged at -200.
        Vector3 pos = movePieceTransform.localPosition;
        pos.z = 200f;
        movePieceTransform.localPosition = pos;

        ForceRefreshPanels(tempMovePieceController.transform);
    }

    /// <summary>
    /// Treats a tap anywhere on the field as a press on the nearest enabled outline, then fakes an
    /// NGUI touch on it so the normal drag path starts.
    /// </summary>
    public void OnBlockFieldClicked()
    {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        int count = GameInfo.CurrentMapData.GetPieceIdList().Count;
        Dictionary<int, float> blockValues = new Dictionary<int, float>(count);
        for (int i = 0; i < count; ++i)
        {
            BlockController controller = m_fieldPieceControllerPool.GetDirectComponent<BlockController>(i);
            if (controller.CurrentType == BlockController.ControllerType.BottomListBlock_Disable)
            {
                continue;
            }
            blockValues.Add(controller.Id, controller.GetNearValueOfPointer(mousePos));
        }

        if (blockValues.Count <= 0)
        {
            return;
        }

        // Aggregate keeps the entry with the smallest value; on a tie the earlier one wins.
        KeyValuePair <int, float>  nearest = blockValues.Aggregate((l, r) => (l.Value < r.Value ? l : r));
        GameObject target = m_fieldPieceControllerPool.Get(m_pieceIdControllerMappingDic[nearest.Key]);

        // Depends on the outline prefab layout: the touch target is the third child of the first
        // child.
        var hexaObj = target.transform.GetChild(0).GetChild(2).gameObject;
        UICamera.currentTouch.current = hexaObj;
        UICamera.currentTouch.dragged = hexaObj;
        UICamera.currentTouch.pressed = hexaObj;
        hexaObj.transform.parent.GetComponent<HexaBlock>().OnPointerDown();
    }

    //맵 조각이 움직일 때마다 변하여 클리어 여부를 확인하고, 성공하면 모션을 실행한다.
    void CheckGameClear()
    {
        // Touch is blocked immediately, before the clear animation coroutine starts, so no piece
        // can be moved during it.
        if (m_mapController.Map_CheckGameEndRaycast() == true)
        {
            m_canTouchBlock = false;
            StartCoroutine(GameClearAniPlay());
        }
    }

    //게임 클리어시의 애니메이션들을 실행한다.
    IEnumerator GameClearAniPlay()
    {
        if (m_alreadyShownGameEndCheck == true)
        {
            yield break;
        }
        m_alreadyShownGameEndCheck = true;

        if(m_TimerCoroutine != null)
        {
            StopCoroutine(m_TimerCoroutine);
        }
        m_TimerCoroutine = null;

        SoundManager.PlayEffectSound(SoundList.Sound_Effect_Clear);

        int count = GameInfo.CurrentMapData.GetPieceIdList().Count;
        for (int i = 0; i < count; ++i)
        {
            BlockController tempMovePieceController = m_pieceControllerPool.GetDirectComponent<BlockController>(i);
            tempMovePieceController.IsCanMove = false;
        }

        m_hintControllerPool.DisableAllObjects();

        yield return null;

        // Four shakes of 0.125 seconds give half a second; the sine completes one full cycle per
        // shake with a 5-unit horizontal swing.
        int shakeCount = 4;
        float shakeTime = 0.125f;

        float nowTime = 0.0f;
        Vector2 moveVal = new Vector2(5, 0.0f);
        Vector2 OrgVal = m_MovedPieceControllParent.localPosition;
        while (nowTime < shakeTime * shakeCount)
        {
            nowTime += Time.deltaTime;

            // On the last frame both parents are set back to the moved-pieces parent's starting
            // position before the loop exits.
            if (nowTime >= shakeTime * shakeCount)
            {
                m_MovedPieceControllParent.localPosition = OrgVal;
                m_MapControllerParent.localPosition = OrgVal;

                yield return null;
                break;
            }

            m_MovedPieceControllParent.localPosition = OrgVal + moveVal * Mathf.Sin((2 * Mathf.PI * nowTime) / shakeTime);
            m_MapControllerParent.localPosition = m_MovedPieceControllParent.localPosition;
            yield return null;
        }

        for (int i = 0; i < count; ++i)
        {
            BlockController tempMovePieceController = m_pieceControllerPool.GetDirectComponent<BlockController>(i);
            tempMovePieceController.Normal_StartBlockPop();
        }

        yield return new WaitForSeconds(1.5f);

        StartCoroutine(GoGameClear());
    }

    //아이템 지급 등등
    IEnumerator GoGameClear()
    {
        bool breakLoop = false;

        if (GameInfo.CurrentPlayGameType == GameInfo.GamePlayType.NormalGame && GameInfo.CurrentStageNum > PlayerInfo.GetClearCount(GameInfo.CurrentBaseData.ParentChapter.Id))
        {
            //25스테이지 마다 아이템 하나 지급.
            if (GameInfo.CurrentStageNum % 25 == 0 && GameInfo.IsFinalStage == false)
            {
                SoundManager.PlayEffectSound(SoundList.Sound_Effect_Bonus);
                yield return null;

                StageBonusPopupObject.SetActive(true);
                StageBonusPopup tempBonus = StageBonusPopupObject.GetComponent<StageBonusPopup>();
                tempBonus.PopupInitialize("Gift Stage Bonus!");
                tempBonus.SetBonusCountText(1);
                tempBonus.Callback_OnClose = delegate ()
                {
                    Dictionary<string, string> _data = new Dictionary<string, string>();
                    _data.Add("hint", (Net_ST.I.INVEN_HINT + 1).ToString());
                    _data.Add("cs_msg", "c_g : " + GameInfo.CurrentBaseData.ParentChapter.ChapterName + " - " + GameInfo.CurrentStageNum + " / " + Net_ST.I.INVEN_HINT + " -> " + (Net_ST.I.INVEN_HINT + 1));
                    // breakLoop turns true only when the save completes, which happens after the
                    // popup is closed, so the wait below covers both steps.
                    StartCoroutine(Net_ST.I.OFF_Save(_data, delegate ()
                    {
                        breakLoop = true;
                    }));
                };

                while (breakLoop == false)
                {
                    yield return null;
                }
            }

            if (GameInfo.CurrentMapData.HasFakePiece == true)
            {
                // Reset so the second wait does not pass straight through after the gift bonus set
                // it.
                breakLoop = false;

                SoundManager.PlayEffectSound(SoundList.Sound_Effect_Bonus);
                yield return null;

                StageBonusPopupObject.SetActive(true);
                StageBonusPopup tempBonus = StageBonusPopupObject.GetComponent<StageBonusPopup>();
                tempBonus.PopupInitialize("Fake Block Bonus!");
                tempBonus.SetBonusCountText(1);
                tempBonus.Callback_OnClose = delegate ()
                {
                    Dictionary<string, string> _data = new Dictionary<string, string>();
                    _data.Add("hint", (Net_ST.I.INVEN_HINT + 1).ToString());
                    _data.Add("cs_msg", "c_f : " + GameInfo.CurrentBaseData.ParentChapter.ChapterName + " - " + GameInfo.CurrentStageNum + " / " + Net_ST.I.INVEN_HINT + " -> " + (Net_ST.I.INVEN_HINT + 1));
                    StartCoroutine(Net_ST.I.OFF_Save(_data, delegate ()
                    {
                        breakLoop = true;
                    }));
                };

                while (breakLoop == false)
                {
                    yield return null;
                }

            }
        }

        GameClearPopupTempObject.SetActive(true);
        GameClearPopupTempObject.GetComponent<GameClearPopup>().PopupInitialize(null);
    }

    private void SetTitle(string name, string id = null)
    {
        m_MapNameObject.text = name;
        if (id != null)
        {
            m_MapNameObject.text += " - " + id;
        }
    }

    /// <summary>
    /// Only shows the loading object; this method does not change scenes.
    /// </summary>
    public void MoveToMapCreateScene()
    {
        LoadingObjectTemp.SetActive(true);
    }

    public void GoToStageSelectScene()
    {
        SceneController.GetInstance().SwitchSceneWithEyeCatch(m_PopupParent.transform, SceneController.SceneList.Selection);
    }

    /// <summary>
    /// The timer pauses while the settings popup exists and resumes once the popup has been
    /// destroyed.
    /// </summary>
    public void OpenSetupPopup()
    {
        m_isStopped = true;
        StartCoroutine(WaitObjectDoSomething(Make_Popup(m_SettingPopupPrefab), delegate (GameObject o) { return o == null; }, delegate ()
        {
            m_isStopped = false;
        }));
    }

    /// <summary>
    /// Shows a rewarded ad; on success grants one hint, records the ad achievement and saves both,
    /// resuming the timer when the bonus popup closes; on failure shows a message and resumes
    /// immediately.
    /// </summary>
    public void FreeItemButtonClick()
    {
        // AppPauseCheck is cleared while the ad plays and set back to true in the callback for
        // both results.
        GlobalInputManager.AppPauseCheck = false;
        m_isStopped = true;

        var loadingObject = IXVIRO.I.PopupLoading(m_PopupParent.transform);
        StartCoroutine(G.Ads.RewardAd.ProcessShow(delegate (RewardAdResult result)
        {
            Destroy(loadingObject);

            if (result.IsSuccess == true)
            {
                StageBonusPopupObject.SetActive(true);
                var tempScript = StageBonusPopupObject.GetComponent<StageBonusPopup>();
                tempScript.PopupInitialize("AD Bonus!");
                tempScript.SetBonusCountText(1);
                tempScript.Callback_OnClose = delegate ()
                {
                    m_isStopped = false;
                };
                SoundManager.PlayEffectSound(SoundList.Sound_Effect_Finish);

                ++Net_ST.I.INVEN_HINT;

                ScriptPopupAchievement.AddValue_NoSendServer(ScriptPopupAchievement.AchievementType.SeeAds, 1);

                Dictionary<string, string> _data = new Dictionary<string, string>();
                _data.Add("achiev_info", ScriptPopupAchievement.ToJsonString());
                _data.Add("hint", Net_ST.I.INVEN_HINT.ToString());
                StartCoroutine(Net_ST.I.OFF_Save(_data));
            }
            else
            {
                IXVIRO.I.PopupOk(this, m_PopupParent, IXVIRO.I.Trans("광고 보상"), IXVIRO.I.Trans("리워드 동영상 광고") + "\r\n" + IXVIRO.I.Trans("실패"));
                m_isStopped = false;
            }

            GlobalInputManager.AppPauseCheck = true;
        }, "인게임 무료 아이템 버튼 광고"));
    }

    /// <summary>
    /// Sends every active placed or dragged piece back to the bottom field, re-enabling each
    /// outline once its return motion ends.
    /// </summary>
    public void UnloadAll()
    {
        if (m_canTouchBlock == false)
        {
            return;
        }

        for (int i = 0, ie = m_pieceControllerPool.Count(); i < ie; ++i)
        {
            BlockController tempMovePieceController = m_pieceControllerPool.GetDirectComponent<BlockController>(i);

            if (tempMovePieceController.gameObject.activeSelf == false) continue;

            Transform movePieceTransform = tempMovePieceController.transform;
            // Uses the loop index for both the original parent and the field pool, relying on pool
            // index matching the mapping set up in InitializeGameManager.
            movePieceTransform.SetParent(m_pieceOrignalParent[i]);
            tempMovePieceController.CurrentType = BlockController.ControllerType.NormalBlock;

            // Copied so each callback keeps its own index instead of the loop variable.
            int temp = i;
            tempMovePieceController.MoveToZeroPosition(
                delegate
                {
                    BlockController FieldPieceController = m_fieldPieceControllerPool.GetDirectComponent<BlockController>(temp);
                    FieldPieceController.ChangeColor(tempMovePieceController.CurrentColor);
                    FieldPieceController.CurrentType = BlockController.ControllerType.BottomListBlock_Enable;
                    tempMovePieceController.gameObject.SetActive(false);
                });

            Vector3 pos = movePieceTransform.localPosition;
            pos.z = 0f;
            movePieceTransform.localPosition = pos;
        }
    }

    //정답 조각 하나를 무작위로 보여준다.
    public void GetHint()
    {
        if (m_alreadyShownGameEndCheck == true)
        {
            return;
        }

        if (Net_ST.I.INVEN_HINT > 0 && m_hintList.Count > 0)
        {
            if (checkUseHinting == true)
            {
                return;
            }
            checkUseHinting = true;

            // The count is lowered locally before the save is sent, so the save carries the new
            // value.
            --Net_ST.I.INVEN_HINT;
            LoadingObjectTemp.SetActive(true);

            ScriptPopupAchievement.AddValue_NoSendServer(ScriptPopupAchievement.AchievementType.UseHintItem, 1);

            Dictionary<string, string> _data = new Dictionary<string, string>();
            _data.Add("achiev_info", ScriptPopupAchievement.ToJsonString());
            _data.Add("hint", Net_ST.I.INVEN_HINT.ToString());
            StartCoroutine(Net_ST.I.OFF_Save(_data));

            ShowHint();

            if (m_hintList.Count <= 0)
            {
                m_HintButton.SetActive(false);
            }

            LoadingObjectTemp.SetActive(false);
            checkUseHinting = false;
        }
        else if (m_hintList.Count > 0)
        {
            Show_ShopPopup();
        }
        else
        {
            m_HintButton.SetActive(false);
        }
    }

    public void Show_ShopPopup()
    {
        m_isStopped = true;
        var tempObj = Make_Popup(m_PopupShop);
        tempObj.GetComponent<ScriptPopupShopLite>().Link_Label(m_ItemFlyDest);

        StartCoroutine(CheckPopup(tempObj, delegate
        {
            m_isStopped = false;
        }));
    }

    public void ForceRefreshPanels(Transform target)
    {
        UIWidget tempPanel = target.GetComponent<UIWidget>();

        if (tempPanel != null)
        {
            tempPanel.ParentHasChanged();
        }

        for (int i = 0, ie = target.childCount; i < ie; ++i)
        {
            ForceRefreshPanels(target.GetChild(i));
        }
    }

    /// <summary>
    /// Picks a random unused hint id, removes it from the list and builds it as a flickering piece
    /// at its solution cells.
    /// </summary>
    protected void ShowHint()
    {
        SoundManager.PlayEffectSound(SoundList.Sound_Effect_Item);

        int randomNum = m_hintList[UnityEngine.Random.Range(0, m_hintList.Count)];
        m_hintList.Remove(randomNum);

        PieceData pieceData = GameInfo.CurrentMapData.GetPieceInfo(randomNum);
        // Taking the slot at the current active count keeps earlier hints shown and uses the next
        // free controller.
        BlockController controller = m_hintControllerPool.Get(m_hintControllerPool.ActiveCount()).GetComponent<BlockController>();
        controller.InitializeController(m_HintBlockPrefab, BlockController.ControllerType.HintBlock, pieceData.PieceColor);
        var hintPosList = pieceData.PositionList;

        foreach (var posData in hintPosList)
        {
            controller.CreateBlockAt(posData.x, posData.y, GameInfo.CurrentMapData.MapCenterX, GameInfo.CurrentMapData.MapCenterY, GlobalDefine.BlockColor.None);
        }

        controller.Hint_ScaleTween();
        controller.Hint_SetFlicker(true);
        controller.SetScale(m_mapScale);
        controller.SetBlocksScale(0.72f);
        controller.gameObject.SetActive(true);
    }

    public void GameEndPopupCallback(int i)
    {
        StartCoroutine(GameLoadingCoroutine(i));
    }

    /// <summary>
    /// Reacts to the clear popup's choice, then hides the clear popup and the loading object in
    /// every case.
    /// </summary>
    IEnumerator GameLoadingCoroutine(int i)
    { 
        switch(i)
        {
            // Next stage and retry both reload through LoadMap without an eyecatch.
            case (int)GameEndEventType.NextStage:
            case (int)GameEndEventType.Retry:
                yield return StartCoroutine(LoadMap(false));
                break;

            // Value 1 rebuilds the round from the map data already loaded, without reloading it.
            case 1: //Save
                InitializeGameManager();
                InitializeUI();
                break;

            case (int)GameEndEventType.StageSelect:
                GoToStageSelectScene();
                break;
        }

        GameClearPopupTempObject.SetActive(false);
        LoadingObjectTemp.SetActive(false);
    }

    /// <summary>
    /// Instantiates a popup, activates it and re-parents it under the popup parent, copying that
    /// parent's scale onto it.
    /// </summary>
    private GameObject Make_Popup(GameObject _Prefab, bool _isMust = false)
    {
        GameObject temp;
        temp = Instantiate(_Prefab);
        temp.SetActive(true);
        temp.transform.parent = m_PopupParent;
        temp.transform.localScale = m_PopupParent.localScale;
        return temp;
    }

    /// <summary>
    /// Checks the condition once per frame and runs the action on the first frame it holds; if it
    /// already holds, the action runs before the first yield.
    /// </summary>
    public IEnumerator WaitObjectDoSomething(GameObject target, Func<GameObject, bool> checkFunc, Action doSome)
    {
        while (checkFunc(target) == false)
        {
            yield return null;
        }
        doSome();
    }

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {

    }

    //Editor 에서의 테스트를 위해 만듬.
    public void __TEST_FUNC_GAME_FORCE_CLEAR__()
    {
    }
}
