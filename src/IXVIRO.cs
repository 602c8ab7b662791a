/*
 * A single shared helper object for the game's UI scenes. It builds popups from prefabs under
 * Resources and stacks them above a parent panel, and it turns server error codes into error
 * popups. It also reads UTF-8 CSV tables from streaming assets into a per-name cache, and Trans,
 * Table_FindRow and Table_Text all read from that cache. Lang_X picks the column that Trans uses.
 * The rest wraps local notifications, toasts, PlayerPrefs, cached texture downloads and angle
 * conversions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
public class IXVIRO
{
    /// <summary>
    /// Created eagerly when the IXVIRO type is first touched, so the constructor runs once. A
    /// "GUI_Mgr" object must already be in the loaded scene at that moment; if it is missing, the
    /// exception is swallowed and NET_SOCKET stays null for the rest of the session.
    /// </summary>
    private static IXVIRO instance = new IXVIRO();
    /// <summary>
    /// Screen.sleepTimeout is set here once for the whole process, because the constructor runs
    /// only when the static instance is built.
    /// </summary>
    private IXVIRO()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        try
        {
            NET_SOCKET = GameObject.Find("GUI_Mgr").GetComponent<NetSocket>();
        }
        catch { }
    }
    /// <summary>
    /// Hands back the instance that was built eagerly. There is no lazy creation or locking, so
    /// every caller shares the same fields, including the table cache and the back-press state.
    /// </summary>
    public static IXVIRO I
    {
        get
        {
            return instance;
        }
    }
    /// <summary>
    /// Assigned only in the constructor and returned as-is by GetSOCKET, so it may be null if the
    /// lookup failed at startup.
    /// </summary>
    private NetSocket NET_SOCKET;
    //안드로이드 BACK 버튼 2회 눌러야 팝업 완전히 꺼지게 할때 이 함수를 사용 합니다.
    private bool m_pre_press_back = false;
    private object m_last_press_popup = null;
    /// <summary>
    /// Detection happens in two phases. In the frame where Escape is released, the method records
    /// _obj and returns false. A later call with the same object, compared by reference, returns
    /// true once and clears both fields. Example: popup A calls this every frame, so it gets false
    /// in the key-up frame and true in the next frame. If popup B calls in between, B gets false
    /// and A's pending press stays.
    /// </summary>
    public bool Is_PRESS_BACK(object _obj)
    {
        // GetKeyUp is true only in the frame of release, so the true result can only come from a
        // later call, never from this one.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            m_pre_press_back = true;
            m_last_press_popup = _obj;
            return false;
        }

        if (m_pre_press_back && m_last_press_popup == _obj)
        {
            m_last_press_popup = null;
            m_pre_press_back = false;
            return true;
        }
        return false;
    }
    //============================================================
    // TABLE Load --[s:CSV u8 format]|[d:Dictionary 컨테이너]
    //============================================================
    Dictionary<string, string[][]> Dic_DataTable = new Dictionary<string, string[][]>();
    /// <summary>
    /// -1 means the column has not been worked out yet. The Lang_X setter can store -1 again to
    /// force a fresh lookup.
    /// </summary>
    int m_lang_x = -1;
    /// <summary>
    /// The getter starts at 0, then takes the enum member named EN, then the member whose name
    /// matches Net_ST.I.m_LANG (case-insensitive), with later matches winning. Example: if m_LANG
    /// is "ko" and TABLE_LANG_X has KO = 3, the result is 3. With no match, the EN value is used.
    /// The result is cached, so later changes to m_LANG take effect only after the setter resets
    /// it.
    /// </summary>
    public int Lang_X
    {
        get
        {
            if (m_lang_x != -1)
            {
                return m_lang_x;
            }

            m_lang_x = 0;
            foreach (int i in Enum.GetValues(typeof(TABLE_LANG_X)))
            {
                if (Enum.GetName(typeof(TABLE_LANG_X), i).ToUpper().Equals("EN"))
                {
                    m_lang_x = i;
                }
            }

            foreach (int i in Enum.GetValues(typeof(TABLE_LANG_X)))
            {
                if (Enum.GetName(typeof(TABLE_LANG_X), i).ToUpper().Equals(Net_ST.I.m_LANG.ToUpper()))
                {
                    m_lang_x = i;
                }
            }

            return m_lang_x;
        }
        set
        {
            m_lang_x = value;
        }
    }
    //팝업 : 로딩
    public GameObject PopupLoading(Transform _parent)
    {
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupLoading"));
        obj.SetActive(true);

        // Assigning transform.parent keeps the world transform, so the local scale is overwritten
        // right after with the parent's own local scale. No depth or z offset is applied to the
        // loading popup.
        obj.transform.parent = _parent;
        obj.transform.localScale = _parent.localScale;
        return obj;
    }
    //팝업 : 노트 획득
    public GameObject FlyItem(MonoBehaviour _sender, Vector3 _pos_start, Vector3 _pos_end
                    , string _item_id, EventDelegate _end_ED)
    {

        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/FlyItem"));
        obj.SetActive(true);

        // The fly item becomes a child of the sender itself. Its localPosition is the sender's own
        // localPosition plus -1 on z, read in the sender's space. Its panel depth is the sender's
        // UIPanel depth + 10, so the sender must carry a UIPanel.
        obj.transform.parent = _sender.transform;
        obj.transform.localScale = _sender.transform.localScale;
        obj.transform.localPosition = _sender.transform.localPosition + new Vector3(0, 0, -1);
        obj.GetComponent<UIPanel>().depth = _sender.GetComponent<UIPanel>().depth + 10;
        // When _end_ED fires and how the item travels from _pos_start to _pos_end are both decided
        // by ScriptFlyItem.init_fly.
        obj.GetComponent<ScriptFlyItem>().init_fly(_sender, _pos_start, _pos_end
                                , _item_id, _end_ED);

        return obj;
    }
    //팝업 : 게임종료/뒤로가기/게임시작 팝업창
    public GameObject PopupExit(MonoBehaviour _sender, Transform _parent
        , string _title, string _text, string _Ok_method, string _Ok_return
        , string _Cancel_method = null, string _Cancel_return = null, ScriptPopupExit.POPUP_TYPE _view_type = ScriptPopupExit.POPUP_TYPE.EXIT)
    {
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupExit"));
        // The popup script is initialised before SetActive and before parenting, so it already
        // holds the sender, the callback names and the text when the object is placed.
        obj.GetComponent<ScriptPopupExit>().init_yes_no(_sender, _Ok_method, _Ok_return, _Cancel_method, _Cancel_return
            , _title, _text, _view_type);
        obj.SetActive(true);

        // This placement is shared by most popups here. It parents the popup, matches the scale,
        // puts it 1 unit toward the camera on z and raises its panel depth by 10. Example: a
        // parent panel at depth 5 gives a popup at depth 15. A nested popup on top of that one
        // gets 25.
        obj.transform.parent = _parent;
        obj.transform.localScale = _parent.localScale;
        obj.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1);
        obj.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10;

        return obj;
    }
    //팝업 : 확인창 (확인 버튼만 있는 경우)
    public GameObject PopupOk(MonoBehaviour _sender, Transform _parent
                             , string _title, string _text, string _Ok_method = null, string _Ok_return = null)
    {
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupOk"));
        obj.GetComponent<ScriptPopupOk>().init_ok(_sender, _Ok_method, _Ok_return
                                                        , _title, _text);
        obj.SetActive(true);

        obj.transform.parent = _parent;
        obj.transform.localScale = _parent.localScale;
        obj.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1);
        obj.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10;

        return obj;
    }

    public GameObject PopupGotoMain( MonoBehaviour _sender, Transform _parent , string _title , string _text, string _Ok_method , string _Ok_return)
    {
        // Unlike the Ui_Popup prefabs, this one loads from Prefabs/Popup. It reuses
        // ScriptPopupExit with no cancel callback, and its depth is fixed at 100 whatever the
        // parent's depth is.
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Popup/PopupGotoMain"));
        obj.GetComponent<ScriptPopupExit>().init_yes_no(_sender, _Ok_method, _Ok_return, null, null
            , _title, _text, ScriptPopupExit.POPUP_TYPE.EXIT);
        obj.SetActive(true);

        obj.transform.parent = _parent;
        obj.transform.localScale = _parent.localScale;
        obj.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1);
        obj.GetComponent<UIPanel>().depth = 100;

        return obj;

    }

    //팝업 : 확인창 (확인 버튼만 있는 경우)
    public GameObject PopupOk(MonoBehaviour _sender, Transform _parent
                             , string _title, string _text, EventDelegate _ok_ED)
    {
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupOk"));
        // This overload takes an EventDelegate instead of a method name and return string.
        // Default_Event uses it to run MoveCi when OK is pressed.
        obj.GetComponent<ScriptPopupOk>().init_ok(_sender, _ok_ED
                                                , _title, _text);
        obj.SetActive(true);

        obj.transform.parent = _parent;
        obj.transform.localScale = _parent.localScale;
        obj.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1);
        obj.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10;

        return obj;
    }

    //팝업 : 확인창 (예/아니오) 버튼 있는 경우)
    public GameObject PopupYesNo(MonoBehaviour _sender, Transform _parent
                            , string _title, string _text, string _Ok_method, string _Ok_return
                            , string _Cancel_method = null, string _Cancel_return = null)
    {
        // Yes/no popups share the PopupOk prefab. Only the ScriptPopupOk initialiser (init_yes_no
        // instead of init_ok) sets up the second button.
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupOk"));
        obj.GetComponent<ScriptPopupOk>().init_yes_no(_sender, _Ok_method, _Ok_return, _Cancel_method, _Cancel_return
                                                    , _title, _text);
        obj.SetActive(true);

        obj.transform.parent = _parent;
        obj.transform.localScale = _parent.localScale;
        obj.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1);
        obj.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10;

        return obj;
    }

    //팝업 : 확인창 + INPUT창
    public GameObject PopupText(MonoBehaviour _sender, Transform _parent
                            , string _Ok_method, string _Ok_return , string _title, string _text = "" , string _order="", bool _isMultiLine = true)
    {
        // The input popup's prefill text, _order and multi-line flag go straight to
        // ScriptPopupText. _text and _order default to empty strings.
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupText"));
        obj.GetComponent<ScriptPopupText>().init_ok(_sender, _Ok_method, _Ok_return
                                                , _title, _text, _order, _isMultiLine);
        obj.SetActive(true);

        obj.transform.parent = _parent;
        obj.transform.localScale = _parent.localScale;
        obj.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1);
        obj.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10;


        return obj;
    }

    //팝업 : 보상
    public GameObject PopupReward(MonoBehaviour _sender, Transform _parent
                            , string _title, bool _isHint , int rewardValue , string _Ok_method = null, string _Ok_return = null)
    {
        // Loads from Prefabs/Popup, and the reward text, the hint flag and the amount are handled
        // by ScriptPopupReward.
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Popup/PopupReward"));
        obj.GetComponent<ScriptPopupReward>().init_reward(_sender,_Ok_method, _Ok_return, _title, _isHint, rewardValue);
        obj.SetActive(true);

        obj.transform.parent = _parent;
        obj.transform.localScale = _parent.localScale;
        obj.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1);
        obj.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10;

        return obj;
    }

    //팝업 : 내업적
    public GameObject PopupAchievement(MonoBehaviour _sender, Transform _parent)
    {
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Popup/PopupAchievement"));
        obj.GetComponent<ScriptPopupAchievement>().Init(true);
        obj.SetActive(true);

        obj.transform.parent = _parent;
        obj.transform.localScale = _parent.localScale;
        obj.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1);
        obj.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10;

        return obj;
    }

    //팝업 : 룰렛
    public GameObject PopupRoulette(MonoBehaviour _sender, Transform _parent)
    {
        GameObject obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Popup/PopupRoulette"));
        obj.GetComponent<ScriptPopupRoulette>().Init(true);
        obj.SetActive(true);

        obj.transform.parent = _parent;
        obj.transform.localScale = _parent.localScale;
        obj.transform.localPosition = _parent.localPosition + new Vector3(0, 0, -1);
        obj.GetComponent<UIPanel>().depth = _parent.GetComponent<UIPanel>().depth + 10;

        return obj;
    }

    //팝업 : IXVIRO.I.Default_Event - 서버로부터 받는 공통 메세지에 대한 처리
    public void Default_Event(MonoBehaviour _sender, Transform _parent
        , MSG_TYPE _msg_type, MSG_paser _msg)
    {
        // A null sender or parent drops the message silently, because every popup placement below
        // needs both.
        if (_sender == null)
            return;

        if (_parent == null)
            return;

        string showMsg = string.Empty;
        bool is_ok_ci = false;
        // Message types that are not listed return without a popup, so callers can pass any
        // message here and only known server codes are shown.
        switch (_msg_type)
        {
            case MSG_TYPE.SERVER_MSG_BAD_CHUNK:
                showMsg = "청크값이 틀렸음";
                // Three codes set is_ok_ci: BAD_CHUNK, DUPLICATE_LOGIN and LOG_OUT_FIRST. For
                // these, pressing OK leaves the current scene for CiScene.
                is_ok_ci = true;
                break;
            case MSG_TYPE.SERVER_MSG_TYPE_NOT_FOUND:
                showMsg = "없는 형식을 요청";
                break;
            case MSG_TYPE.SERVER_MSG_EMPTY_PACKET:
                showMsg = "빈 메세지를 보냈음";
                break;
            case MSG_TYPE.SERVER_MSG_SERVER_BUSY:
                showMsg = "서버 혼잡, 20초 뒤에 재시도 바람";
                break;
            case MSG_TYPE.SERVER_MSG_DUPLICATE_LOGIN:
                showMsg = "다른 기기에서 해당 계정으로 접속을 하였습니다.\n게임을 종료 합니다.";
                is_ok_ci = true;
                break;
            case MSG_TYPE.SERVER_MSG_BLOCK_USER:
                {
                    // BLOCK_USER reads two tokens in order: an end time in yyyy-MM-dd-HH-mm
                    // layout, parsed with the invariant culture, then the reason. A token in any
                    // other layout makes ParseExact throw, and the exception is not caught here.
                    DateTime until_date = DateTime.ParseExact(_msg.NextToken()
                                                            , "yyyy-MM-dd-HH-mm", CultureInfo.InvariantCulture);
                    showMsg = "시스템에 의해 " + until_date.ToString("[yyyy년 MM월 dd일 HH시]") + " 까지\n 게임 접속을 제한 합니다." + "\n사유 : " + _msg.NextToken();
                }
                break;
            case MSG_TYPE.SERVER_MSG_FAIL:
                showMsg = "실패";
                break;
            case MSG_TYPE.SERVER_MSG_LOGIN_FIRST:
                showMsg = "로그인 먼저 해야함";
                break;
            case MSG_TYPE.SERVER_MSG_REQ_INVALID_VAL:
                showMsg = "잘못된 값을 요청하였음";
                break;
            case MSG_TYPE.SERVER_MSG_NOT_FOUND_ID:
                showMsg = "아이디를 찾을 수 없습니다.";
                break;
            case MSG_TYPE.SERVER_MSG_LOG_OUT_FIRST:
                showMsg = "로그아웃을 먼저 해야함";
                is_ok_ci = true;
                break;
            case MSG_TYPE.SERVER_MSG_ALREADY_USE_VAL:
                showMsg = "이미 등록된 값 [유니크 Value]";
                break;
            case MSG_TYPE.SERVER_MSG_NO_PUSH_ID:
                showMsg = "Push 값 미등록";
                break;
            case MSG_TYPE.SERVER_MSG_NO_OS_TYPE:
                showMsg = "OS 타입(1:and,2:ios) 값 미등록";
                break;
            case MSG_TYPE.SERVER_MSG_PASSWORD_WRONG:
                showMsg = "패스워드 틀렸음";
                break;
            case MSG_TYPE.SERVER_MSG_NO_TASK_PERMISSION:
                showMsg = "작업 권한이 없음";
                break;
            case MSG_TYPE.SERVER_MSG_SOCIAL_TOKENS_EXPIRE:
                showMsg = "Social 엑세스토큰 이 유효하지않음";
                break;
            case MSG_TYPE.SERVER_MSG_DB_MAINTENANCE:
                // Maintenance messages append the next token from the packet to the text.
                showMsg = "서버 점검중\n" + _msg.NextToken();
                break;
            default:
                return;
        }

        if (is_ok_ci)
        {
            // The OK callback is wrapped in an EventDelegate pointing at MoveCi, so the scene
            // change happens only after the user closes the popup.
            IXVIRO.I.PopupOk(_sender, _parent, "오류", showMsg, new EventDelegate(MoveCi));
        }
        else
        {
            IXVIRO.I.PopupOk(_sender, _parent, "오류", showMsg);
        }
    }
    public void MoveCi()
    {
        // SceneManager.LoadScene by name requires CiScene to be in the build's scene list.
        SceneManager.LoadScene("CiScene");
    }
    //-------------------------------
    //경로 설정용 > streamingAssetsPath
    //-------------------------------
    public string PATH_SA(string _filePath)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return Application.streamingAssetsPath + "/" + _filePath;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return "file://" + Application.streamingAssetsPath + "/" + _filePath;
        }
        else
        {
            return "file://" + Application.streamingAssetsPath + "/" + _filePath;
        }
    }
    public void RequestLocalNotificationPermissions()
    {
        NotificationManager.RequestPermissions();// Requests notification permissions required for ios
    }
    //-------------------------------
    //로컬 푸시 예약
    //-------------------------------
    public void Local_PUSH(string _id , string _title , string _msg , int _sec)
    {

        // Each call schedules one notification with no repeat interval. Cancelling goes through
        // Local_PUSH_CancelAll, which clears all scheduled notifications.
        NotificationManager.ScheduleLocalNotification(_id,
                                                       _title,
                                                       _msg,
                                                       _sec,
                                                       null,
                                                       eNotificationRepeatInterval.NONE);
    }
    public void Local_PUSH_CancelAll()
    {
        NotificationManager.CancelAllLocalNotifications(); // Cancels all scheduled notifications
    }
    //-------------------------------
    // read to table base
    //-------------------------------
    public int Table_Num(string _u8csv_fileName , int _x , int _y)
    {
        // Tables are indexed [row y][column x]. Example: Table_Num("stage", 2, 0) parses the third
        // cell of the first row. A non-numeric cell makes int.Parse throw, and a failed load (null
        // table) throws on indexing.
        string[][] table = Table_Load(_u8csv_fileName);
        return int.Parse(table[_y][_x]);
    }
    public string Table_Text(string _u8csv_fileName, int _x, int _y)
    {
        string[][] table = Table_Load(_u8csv_fileName);
        return (table[_y][_x]);
    }

    /// <summary>
    /// 테이블에서 row 스캔해 그 row index을 반환함.
    /// </summary>
    /// <param name="_u8csv_fileName"></param>
    /// <param name="_targetX">검색할 row의 x index</param>
    /// <param name="_findVal">검색할 대상</param>
    /// <returns></returns>
    public int Table_FindRow(string _u8csv_fileName, int _targetX, string _findVal)
    {
        string[][] table = Table_Load(_u8csv_fileName);

        // The search value's line endings are normalised to CRLF. The CRs are removed first, then
        // each LF becomes CRLF, so "a\nb" and "a\r\nb" both become "a\r\nb". This lets multi-line
        // text match cells stored with CRLF. The first matching row wins, and -1 means no row
        // matched.
        _findVal = _findVal.Replace("\r", string.Empty).Replace("\n", "\r\n");

        for (int y = 0; y < table.Length; y++)
        {
            if (_findVal.Equals(table[y][_targetX]))
            {
                return y;
            }
        }

        return -1;
    }

    /// <summary>
    /// Row 참조 검색을 위해 Row에 대한 Map생성
    /// </summary>
    /// <param name="_keyColumn">Row의 고유값 컬럼 Index</param>
    /// <returns></returns>
    public Dictionary<string, int> Table_Make_RowKey(string _u8csv_fileName, int _keyColumn)
    {
        Dictionary<string, int> dics = new Dictionary<string, int>();

        string[][] table = Table_Load(_u8csv_fileName);

        for (int y = 0; y < table.Length; y++)
        {
            // Row 0 is included like every other row. Dictionary.Add throws on a repeated key, so
            // the key column must be unique across the whole file.
            dics.Add(table[y][_keyColumn], y);
        }

        return dics;
    }

    //-------------------------------
    // table to csv load
    //-------------------------------
    private string[][] Table_Load(string _u8csv_fileName)
    {
        try
        {
            // An entry holding null is removed so the file is read again. A non-null entry is
            // returned as the same array each time, so callers that change cells change them for
            // every later reader.
            if (Dic_DataTable.ContainsKey(_u8csv_fileName))
            {
                if (Dic_DataTable[_u8csv_fileName] == null)
                {
                    Dic_DataTable.Remove(_u8csv_fileName);
                }
                else
                {
                    return Dic_DataTable[_u8csv_fileName];
                }
            }

            // Files are looked up as table/<name>.u8csv under streaming assets, using PATH_SA's
            // platform prefix.
            WWW _www = new WWW(I.PATH_SA("table/" + _u8csv_fileName + ".u8csv"));
            // The loop spins on the calling thread until the request finishes, so the method
            // returns its result synchronously instead of through a coroutine.
            while (!_www.isDone) { }

            CsvParser parser = new CsvParser();
            using (StringReader sr = new StringReader(_www.text))
            {
                string[][] table = parser.Parse(sr);
                // The table is cached only after a successful parse. Any exception is logged and
                // gives null with nothing stored, so the next call tries the load again.
                Dic_DataTable.Add(_u8csv_fileName, table);
                return Dic_DataTable[_u8csv_fileName];
            }
        }
        catch (Exception e)
        {
            Debug.LogError("TableLoad 에러 : " + e.ToString());
        }
        return null;
    }
    //-----------
    //Web Load
    //-----------
    public string GetResource_String(string _filePath)
    {
        // Waits synchronously, the same way Table_Load does. _filePath must already be a URL, for
        // example one built by PATH_SA.
        WWW _www = new WWW(_filePath);
        while (!_www.isDone) { }
        return _www.text;
    }
    public AudioClip GetResource_Sound(string _filePath)
    {
        WWW _www = new WWW(_filePath);
        while (!_www.isDone) { }
        return _www.GetAudioClip();
    }
    /// <summary>
    /// 간단한 저장에 사용 합니다.
    /// </summary>
    public void SaveString(string _key, string _val)
    {
        PlayerPrefs.SetString(_key, _val);
    }
    /// <summary>
    /// 간단한 저장에 사용 합니다.
    /// </summary>
    public string LoadString(string _key)
    {
        return PlayerPrefs.GetString(_key);
    }
    public NetSocket GetSOCKET()
    {
        return NET_SOCKET;
    }
    public string ReplaceHtmlTag(string orgText, string replaceStr)
    {
        // Every <...> tag is replaced by replaceStr. Runs of CRLF are then shortened by three
        // single passes (4→1, 3→1, 2→1). Example: five CRLFs become two after the first pass, then
        // one. A very long run can still leave more than one.
        string pattern = @"<[^>]+>";
        Regex rex = new Regex(pattern);
        string strip = rex.Replace(orgText, replaceStr);

        strip = strip.Replace("\r\n\r\n\r\n\r\n", "\r\n");
        strip = strip.Replace("\r\n\r\n\r\n", "\r\n");
        strip = strip.Replace("\r\n\r\n", "\r\n");
        // Only the &nbsp; entity is decoded; other HTML entities stay as they are.
        strip = strip.Replace("&nbsp;", " ");

        return strip;
    }
    /// <summary>
    /// 네이티브 팝업을 사용해서 Toast 메시지를 출력 합니다.
    /// </summary>
    /// <param name="messgae">메시지</param>
    /// <param name="title">제목</param> 
    public void ShowToast(string messgae, string title = "")
    {
        Debug.Log("SHOW TOAST : " + messgae + " - " + title);

        // The title is only written to the log. On platforms other than Android and iPhone, the
        // message is only logged and no toast is shown.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                {
                    NPBinding.UI.ShowToast(messgae, eToastMessageLength.SHORT);
                }
                break;
            case RuntimePlatform.IPhonePlayer:
                {
                    NPBinding.UI.ShowToast(messgae, eToastMessageLength.SHORT);
                }
                break;
        }
    }

    /// <summary>
    /// 주어진 문,단어 에 따라 CSV_lang 테이블에서 TargetLang 열에 있는 문,단어 로 반환 한다.
    /// 만약 CSV_lang 테이블에서 찾을수 없는 문,단어 는 주어진 원본 문,단어 그 자체로 반환된다.
    /// </summary>
    /// <param name="_origin_text"> CSV_lang 테이블에서 찾을 문,단어 </param>
    /// <returns> 주어진 _origin_text 와 일치하는 문,단어 가 CSV_lang 테이블에서 발견되었다면, TargetLang 열로 새로 셋팅된 문,단어 </returns>
    /// <returns> 주어진 _origin_text 와 일치하는 문,단어 가 CSV_lang 테이블에서 발견되지 않았다면, _origin_text 그 자체를 반환 </returns>
    public string Trans(string _origin_text)
    {
        try
        {
            // The text is looked up in column 0 of the lang table, and the cell in column Lang_X
            // of that row is taken. Any exception, such as a missing table or a short row, is
            // logged, and the caller gets back the untranslated input.
            int find_y = I.Table_FindRow("lang", 0, _origin_text);
            if (find_y >= 0)
            {
                _origin_text = I.Table_Text("lang", I.Lang_X, find_y);
                // Runs of Arabic characters in the translated cell are reversed before the text is
                // returned.
                _origin_text = Invert_ArabicText(_origin_text);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Localization 에러:" + e.Message);
        }
        return _origin_text;
    }

    /// <summary>
    /// 아랍어 문장의 반전 방향을 고려한 정방향 string 형태로 변환
    /// </summary>
    /// <param name="s">reverse된 아랍어</param>
    /// <returns></returns>
    static string Invert_ArabicText(string s)
    {
        //arabic unicode values lie in the range [0x0600 - 0x06FF]
        var p = System.Text.Encoding.Unicode.GetBytes(s);

        // start from 1 to check the high byte of each UTF-16 character
        for (int i = 1; i < p.Length; i += 2)
            if (p[i] == 0x06) //start of a block of arabic characters
            {
                // Encoding.Unicode is UTF-16 little-endian, so odd byte i is the high byte of char
                // i/2. A high byte of 0x06 marks U+0600–U+06FF. The array is copied from the
                // current s, so runs reversed earlier are kept.
                var a = s.ToCharArray();
                int j = i;
                // Extends j while the next char's high byte is also 0x06, so j ends on the high
                // byte of the run's last char. Spaces and digits end a run, so each word is
                // reversed on its own.
                while ((j + 2) < p.Length)
                {
                    if (p[j + 2] != 0x06)
                        break;
                    j += 2;
                }

                //invert
                for (int k = 0; k < (((j - i) / 2 + 1) / 2); k++)
                {
                    // The swap loop runs len/2 times, where len = (j-i)/2+1. Example: a run
                    // covering chars 2..4 has i=5, j=9 and len 3, so chars 2 and 4 swap once. A
                    // single char swaps zero times.
                    char t = a[i / 2 + k];
                    a[i / 2 + k] = a[j / 2 - k];
                    a[j / 2 - k] = t;
                }
                s = new string(a);
                // After i = j, the loop's i += 2 moves to the char after the run. p is never
                // rebuilt, but reversal only moves chars inside a run whose high bytes are all
                // 0x06, so p still matches s.
                i = j; //increment character main cursor
            }
        return s;
    }

    /// <summary>
    /// This is a coroutine that calls completeAction exactly once on the paths shown. It uses the
    /// cached file if one exists; otherwise it downloads, saves a PNG copy and calls back. On a
    /// download error, m_texture is null.
    /// </summary>
    public IEnumerator Load_Texture(string _textureUrl, Action<Texture2DResult> completeAction=null)
    {
        Debug.Log("[Load_Texture - 인터넷 경로] : " + _textureUrl);

        // The cache file is named after the URL's fixed hash (the same on every run), so any URLs
        // that share a hash also share the same cached file.
        string _findPath = System.IO.Path.Combine(PathHelper.persistentDataPath, "Banner/" + Net_ST.I.GetHash(_textureUrl));
        Texture2DResult _textureResult = new Texture2DResult();

        Debug.Log("[Load_Texture - 저장 경로] : " + _findPath);

        try
        {
            if (System.IO.File.Exists(_findPath))
            {
                byte[] _bytes = System.IO.File.ReadAllBytes(_findPath);

                // LoadImage resizes the 1x1 placeholder to the image's real size, so the starting
                // dimensions do not matter.
                _textureResult.m_texture = new Texture2D(1, 1, TextureFormat.RGB24, false);
                _textureResult.m_texture.LoadImage(_bytes);

                if(completeAction != null)
                {
                    completeAction(_textureResult);
                }
                yield break;

            }
        }
        catch { }

        // Reached when there is no cache file, or when reading it threw and the empty catch fell
        // through.
        if (_textureResult.m_texture == null)
        {
            using (WWW www = new WWW(_textureUrl))
            {
                // Yields the WWW each frame until the request is done, without blocking, unlike
                // the table loaders.
                while (!www.isDone)
                {
                    yield return www;
                }

                // A failed download is not cached, so the next call with the same URL tries the
                // network again.
                if (www.error != null)
                {
                    if (completeAction != null)
                    {
                        completeAction(_textureResult);
                    }
                    yield break;
                }

                _textureResult.m_texture = www.texture;
            }

            System.IO.FileInfo file = new System.IO.FileInfo(_findPath);
            file.Directory.Create();
            // The texture is re-encoded as PNG whatever the source format was. The Banner
            // directory is created first because WriteAllBytes does not create folders.
            System.IO.File.WriteAllBytes(_findPath, _textureResult.m_texture.EncodeToPNG());

            if (completeAction != null)
            {
                completeAction(_textureResult);
            }
        }
    }

    public float VecToDeg(Vector3 _vec)
    {
        // Atan2(y, x) measures the angle from +x, counterclockwise, in degrees within -180..180,
        // and z is ignored. Example: (0, 1, 0) gives 90 and (-1, 0, 0) gives 180.
        float radian = Mathf.Atan2(_vec.y, _vec.x);
        return radian * Mathf.Rad2Deg;
    }
    
        //각도에서 벡터로 변환
    public Vector3 DegToVec(float _deg)
    {
        // Gives the unit vector in the XY plane. Example: 90 gives about (0, 1, 0), so
        // DegToVec(VecToDeg(v)) is v normalised with z dropped.
        float radian = _deg * Mathf.Deg2Rad;

        return new Vector3((float)Math.Cos(radian), (float)System.Math.Sin(radian), 0);
    }
    
    /// <summary>
    /// Load_Texture 로 요청후 불러오는 Texture2D 를 담기위한 결과 자료형
    /// </summary>
    public class Texture2DResult
    {
        /// <summary>
        /// Stays null when the download failed, so callbacks must check it.
        /// </summary>
        public Texture2D m_texture;
    }
    /// <summary>
    /// Unlike the other popups, neither eyecatch overload sets a position or panel depth. This
    /// overload moves to _moveScene, while the callback overload reports completion instead.
    /// </summary>
    public GameObject PopupEyecatch(Transform _parent, bool _IsFadeOut, string _moveScene)
    {
        GameObject _obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupEyeCatch"));
        ScriptPopupEyeCatch _eyeCatch = _obj.GetComponent<ScriptPopupEyeCatch>();
        _eyeCatch.Init(_IsFadeOut, _moveScene);
        _obj.SetActive(true);

        _obj.transform.parent = _parent;
        _obj.transform.localScale = _parent.localScale;

        return _obj;
    }
    /// <summary>
    /// A two-argument call PopupEyecatch(t, true) binds here, because the scene overload has no
    /// default. A literal null as the third argument is ambiguous between the two overloads and
    /// will not compile.
    /// </summary>
    public GameObject PopupEyecatch(Transform _parent,bool _IsFadeOut,System.Action _completeCallback=null)
    {
        GameObject _obj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Ui_Popup/PopupEyeCatch"));
        ScriptPopupEyeCatch _eyeCatch = _obj.GetComponent<ScriptPopupEyeCatch>();
        _eyeCatch.Init(_IsFadeOut, _completeCallback);
        _obj.SetActive(true);

        _obj.transform.parent = _parent;
        _obj.transform.localScale = _parent.localScale;

        return _obj;
    }
}
