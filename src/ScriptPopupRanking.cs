/*
 * Builds a ranking popup from two server messages. Init requests the reward tiers and the first
 * 100 ranks, and Event sends each message to its parser. RANK_INFO fills m_listReward and the
 * reset countdown label. RANK_MY fills the player's own line and one table row per ranked user,
 * reusing rows that already exist. Set_ICON shows the first reward tier that matches each rank, so
 * icons can only appear if RANK_INFO was handled before RANK_MY. Table layout waits for Update
 * through m_tableRepaint, and the mode flag set by SetMode takes effect in ChangeMode at the end
 * of each rank parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

// 랭킹팝업 관련 파일
//  - ScriptPopupRanking.cs     
//  - ScriptPopupRanking_Detail.cs 
//  - comp_ranking_ingame.prefab (FOR 너무_낮으면)

public class ScriptPopupRanking : MonoBehaviour, MonoBehaviour_Event
{
    /// <summary>
    /// In this class the state starts as CREATED in Start and becomes READY_TOUCH when a RANK_MY or
    /// an unhandled message is processed; the other values are not assigned here.
    /// </summary>
    public enum UI_STATE
    {
        CREATED,         // 만들어 짐
        READY_TOUCH,      // 터치하기 전, 닫기 시작        
        CLOSE_ANI,       // 닫는 모션중
        CLOSED,          // 닫힌 후        
    }
    public enum ROW_TYPE
    {
        ITEM,
        MSG,
        VISIT,
    }
    public struct item_obj
    {
        public ROW_TYPE type; // 0.item, 1.text, 2. visit
        public string mail_id;
        public DateTime date;
        public bool is_new;
        public string sander_id;
        public string sander_nick;
        public string title;
        public string text;
        public string attach;
    }
    public enum REWARD_TYPE
    {
        PER_UP, POINT_UP, RANK_UP, RANK_DOWN
    }
    /// <summary>
    /// One reward tier. a_val is the threshold, read as a percent, a score or a rank depending on
    /// type. item_row is the row in the "item" table; gold, gem and heart are fixed to rows 0, 1
    /// and 2.
    /// </summary>
    public struct reward_obj
    {
        public REWARD_TYPE type;
        public int a_val;
        public int item_row;
        public int item_count;
    }

    public UILabel m_finishDayLabel;
#pragma warning disable 0649
    public UI_STATE m_UI_SATATE;     // Ui 상태값 정보
    public GameObject m_item_panel;
    public GameObject m_item_table;
    public GameObject m_row_rank;
    public UILabel m_info_full_user;
    public UILabel m_my_rank;
    public UILabel m_my_nick;
    public UILabel m_my_point;
    public GameObject m_my_reward;
    public GameObject m_ui_right_line;
    public GameObject m_ui_bottom_right_line;
#pragma warning restore 0649
    /// <summary>
    /// Offset of the first row in the loaded page; rows are numbered from it.
    /// </summary>
    int m_rank_startPos = 0;
    int m_rank_length = 0;    
    bool m_tableRepaint = false;
    List<reward_obj> m_listReward = new List<reward_obj>();
    /// <summary>
    /// Defaults to week mode; SetMode changes it, and ChangeMode applies it after each rank parse.
    /// </summary>
    private bool m_isCurrentModeWeek = true;
    /// <summary>
    /// Set by Init and reused by LoadRank, so Init must run before any page is loaded.
    /// </summary>
    string m_click_rank_type = string.Empty;
    string m_reward_info = string.Empty;

    void Start()
    {
        this.m_UI_SATATE = UI_STATE.CREATED; // 만들어진 후 대기 상태일때 강제 종료 가능하도록
        // The row template stays hidden; Parsing_Rank clones it and activates each copy.
        this.m_row_rank.SetActive(false);
    }

    public void Init(string _type)
    {
        m_click_rank_type = _type;
        // Both requests go out together. Icons are only filled when the RANK_INFO reply is parsed
        // before the RANK_MY reply, because Set_ICON reads m_listReward.
        Net_ST.I.Call_RankInfo(this, m_click_rank_type);
        this.LoadRank(0, 100);
    }

    public void InitOffline()
    {
        // The offline path sends no request and fills only the player's own line, with no rank
        // number.
        m_my_nick.text = "My";
        m_my_rank.text ="-";
        m_my_point.text = "＋" + PlayerInfo.OfflineRankScore;
    }

    // UI Button 에 대한 명령
    public void CallBack(string _type)
    {
        Debug.Log("CallBack: " + _type);
        switch (_type)
        {
            case "ok_방문":
                break;
        }
    }

    void Update()
    {
        // Parsing only raises the flag. The table is repositioned and the scroll view reset once,
        // on the next frame, after every row has been filled.
        if (m_tableRepaint)
        {
            m_tableRepaint = false;
            m_item_table.GetComponent<UITable>().Reposition();
            m_item_panel.GetComponent<UIScrollView>().ResetPosition();
        }
    }

    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
        switch (_msg_type)
        {
            case MSG_TYPE.RANK_INFO:
                Parsing_Reward( _msg);
                break;
            // Only the ranks reply marks the popup ready; the reward reply leaves the state
            // unchanged.
            case MSG_TYPE.RANK_MY:
                Parsing_Rank( _msg);
                this.m_UI_SATATE = UI_STATE.READY_TOUCH;
                break;
            default:
                IXVIRO.I.Default_Event(this, this.transform, _msg_type, _msg);
                this.m_UI_SATATE = UI_STATE.READY_TOUCH;
                break;
        }

    }

    /// <summary>
    /// The start position is kept because Parsing_Rank numbers each row as m_rank_startPos + 1 + i.
    /// </summary>
    void LoadRank(int _startPos, int _length)
    {
        m_rank_startPos = _startPos;
        m_rank_length = _length;
        Net_ST.I.Call_RankMy(this, m_click_rank_type, m_rank_startPos, m_rank_length, null);
    }

    /// <summary>
    /// Message layout: tier count, then per tier a type token, a threshold and an
    /// "id:count,id:count" list, and finally an optional "yyyy-MM-dd-HH" reset time. The whole
    /// unread text is kept first in m_reward_info.
    /// </summary>
    void Parsing_Reward(MSG_paser msg)
    {
        m_reward_info = msg.GetText();
        // A missing or non-numeric count throws here, outside the per-tier try, and ends the
        // parse.
        var count = Int32.Parse(msg.NextToken());
        // Tiers are replaced rather than merged, so a second RANK_INFO message drops the old list.
        m_listReward.Clear();
        for (int i = 0; i < count; i++)
        {
            try
            {
                var reward = new reward_obj();
                var type = msg.NextToken();
                reward.a_val = Int32.Parse(msg.NextToken());
                // Example: "gold:500,1234:2" uses gold, row 0, with count 500. The inner loop
                // stops at the first pair that resolves to a row, so later pairs are ignored. A
                // pair with no ':' throws and goes to the catch below.
                var sub_data = msg.NextToken().Split(',');
                foreach (var sub_pair in sub_data)
                {
                    var id_str = sub_pair.Split(':')[0];
                    reward.item_count = Int32.Parse(sub_pair.Split(':')[1]);
                    var row = -1;
                    switch (id_str)
                    {
                        case "gold":
                            row = 0;
                            break;
                        case "gem":
                            row = 1;
                            break;
                        case "heart":
                            row = 2;
                            break;
                        default:
                            int id = 0;
                            // Ids that are neither currency names nor numbers skip to the next
                            // pair.
                            if (!Int32.TryParse(id_str, out id))
                                continue;
                            // A result of -1 is treated below as a mismatch with the item table.
                            row = IXVIRO.I.Table_FindRow("item",0, id.ToString());
                            break;
                    }
                    if (row == -1)
                    {
                        Debug.LogWarning("Design_AttachSlot 에러 {서버와 클라간 아이템 테이블 불일치 [id:" + id_str + "]}");
                        continue;
                    }
                    reward.item_row = row;

                    switch (type)
                    {
                        // Unknown type tokens fall through the shared default to PER_UP.
                        case "A% 이내":
                        default:
                            reward.type = REWARD_TYPE.PER_UP;
                            break;
                        case "A점 이상":
                            reward.type = REWARD_TYPE.POINT_UP;
                            break;
                        case "A위 이내":
                            reward.type = REWARD_TYPE.RANK_UP;
                            break;
                        case "A위 이외":
                            reward.type = REWARD_TYPE.RANK_DOWN;
                            break;
                    }
                    break;
                }
                m_listReward.Add(reward);
            }
            catch (Exception e)
            {
                Debug.Log("ScriptPopupMail.파싱 [" + i + "]열 에러:" + e.Message);
                // Rethrowing stops the whole parse, including the countdown. Tiers parsed before
                // the bad one stay in m_listReward.
                throw;
            }
        }
        // 초기화 까지 종료시간 설정
        try
        {
            var life_time = msg.NextToken();
            if (!string.IsNullOrEmpty(life_time))
            {
                // AssumeUniversal reads the text as UTC and converts it to local time, so
                // subtracting DateTime.Now gives the time left.
                var time_span = DateTime.ParseExact(life_time, "yyyy-MM-dd-HH", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal) - DateTime.Now;
                life_time = string.Empty;
                // Example: 2 days, 5 hours and 30 minutes left gives "2d 5h 30m ". Zero days or
                // hours are left out, and minutes always appear.
                if (time_span.Days > 0) life_time += time_span.Days + "d ";
                if (time_span.Hours > 0) life_time += time_span.Hours + "h ";
                life_time += time_span.Minutes + "m ";
            }
            m_finishDayLabel.text = life_time;
        }
        catch (Exception e)
        {
            // Only an unparsable time ends up here, and the label keeps its old text; a missing or
            // empty token (a permanent table) clears the label above.
            Debug.Log("랭킹 초기화가 없는 영구테이블:" + e.Message);
        }

    }

    void Parsing_Rank(MSG_paser msg)
    {
        m_tableRepaint = true;

        // Message layout: own "rank:point" token, total user count, row count, then a nickname and
        // a point for each row.
        var my = msg.NextToken();
        var userCount = int.Parse(msg.NextToken());
        var count = Int32.Parse(msg.NextToken());
        try
        {
            m_info_full_user.text = userCount.ToString();
            m_my_nick.text = STD.I.m_myNick;
            // Example: "12:3400" shows rank 12 and point 3400. Any failure in this block is
            // swallowed, so the row loop below still runs.
            var rank = Int32.Parse((my.Split(':'))[0]);
            var point = Int32.Parse(my.Split(':')[1]);
            m_my_rank.text = rank.ToString();
            m_my_point.text = point.ToString();
            Set_ICON(userCount, rank, point, m_my_reward.transform);
        }
        catch { }

        var rows = m_item_table.transform.childCount;
        for (int i = 0; i < count; i++)
        {
            try
            {
                GameObject item = null;
                // Existing children are reused in order, and clones are made only for rows past
                // the current child count.
                if (i < rows)
                {
                    item = m_item_table.transform.GetChild(i).gameObject;
                    item.SetActive(true);
                }
                else
                {
                    // The clone is parented without keeping its world position, and its scale is
                    // copied from the table.
                    item = Instantiate(m_row_rank, m_item_table.transform, false);
                    item.transform.localScale = m_item_table.transform.localScale;
                    item.SetActive(true);
                }

                var nick = msg.NextToken();
                // Ranks are not sent per row; they come from the page offset. With a start of 0,
                // row i is rank i + 1.
                var rank = m_rank_startPos + 1 + i;
                var point = Int32.Parse(msg.NextToken());

                // The player's own row shows "my" instead of a number and uses the Ranking_Me
                // color on every label.
                item.transform.Find("Label_순위").GetComponent<UILabel>().text = nick == STD.I.m_myNick ? "my" : rank.ToString();
                item.transform.Find("Label_순위").GetComponent<UILabel>().color = nick == STD.I.m_myNick ? GlobalDefine.Ranking_Me : GlobalDefine.Ranking_Other;
                if (string.IsNullOrEmpty(nick))
                {
                    item.transform.Find("Label_닉네임").GetComponent<UILabel>().text = "NoName";
                    item.transform.Find("Label_닉네임").GetComponent<UILabel>().color = Color.gray;
                }
                else
                {
                    item.transform.Find("Label_닉네임").GetComponent<UILabel>().text = nick;
                    item.transform.Find("Label_닉네임").GetComponent<UILabel>().color = nick == STD.I.m_myNick ? GlobalDefine.Ranking_Me : GlobalDefine.Ranking_Other;
                }
                item.transform.Find("Label_점수").GetComponent<UILabel>().text = point.ToString();
                item.transform.Find("Label_점수").GetComponent<UILabel>().color = nick == STD.I.m_myNick ? GlobalDefine.Ranking_Me : GlobalDefine.Ranking_Other;
                // Each row gets its own reward icon, chosen from its rank and point against the
                // same user count.
                Set_ICON(userCount, rank, point, item.transform.Find("Sprite_보상박스"));
                item.transform.parent = m_item_table.transform;
                item.transform.localScale = m_item_table.transform.localScale;
                item.SetActive(true);
            }
            catch (Exception e)
            {
                Debug.Log("ScriptPopupMail.파싱 [" + i + "]열 에러:" + e.Message);
                // A bad row stops the parse, and the hiding and mode steps below are skipped.
                throw;
            }
        }
        // Rows left from a longer earlier page are hidden. For example, 100 children and 40 new
        // rows hide children 40 to 99.
        rows = m_item_table.transform.childCount;
        for (int i = count; i < rows; i++)
        {
            m_item_table.transform.GetChild(i).gameObject.SetActive(false);
        }
        // Runs again here because newly shown or cloned rows need the current anchor inset.
        ChangeMode(m_isCurrentModeWeek);
    }

    public void Set_ICON(int _userCount, int _rank, int _point, Transform _icon)
    {
        try
        {
            var index = 0;
            // An empty tier list throws here, and the catch hides the icon.
            var reward = m_listReward[index];
            var not_match = true;
            // Tiers are tested in list order and the first match wins, so the server's tier order
            // decides which reward is shown.
            while (not_match)
            {
                switch (reward.type)
                {
                    case REWARD_TYPE.PER_UP:
                        // Integer percentage of the rank within all users. Rank 5 of 200 gives 500
                        // / 200 = 2, which matches a tier of 10. A user count of 0 throws, and the
                        // icon is hidden.
                        if ((100 * _rank / _userCount) <= reward.a_val)
                            not_match = false;
                        break;
                    case REWARD_TYPE.POINT_UP:
                        if (_point >= reward.a_val)
                            not_match = false;
                        break;
                    case REWARD_TYPE.RANK_UP:
                        if (_rank <= reward.a_val)
                            not_match = false;
                        break;
                    case REWARD_TYPE.RANK_DOWN:
                        if (_rank > reward.a_val)
                            not_match = false;
                        break;
                }

                if (!not_match)
                {
                    _icon.gameObject.SetActive(true);
                    _icon.Find("Label_갯수").GetComponent<UILabel>().text = reward.item_count.ToString();
                    // The atlas path comes from column 2 of the item row and the sprite name from
                    // column 3.
                    var atlasPath = "NguiAtlas/" + IXVIRO.I.Table_Text("item", 2, reward.item_row);
                    _icon.Find("Sprite_아이콘").GetComponent<UISprite>().atlas = Resources.Load(atlasPath, typeof(UIAtlas)) as UIAtlas;
                    _icon.Find("Sprite_아이콘").GetComponent<UISprite>().spriteName = IXVIRO.I.Table_Text("item", 3, reward.item_row);
                    return;
                }

                // When no tier matches, the icon is hidden and the out-of-range lookup that
                // follows ends the loop through the catch.
                index++;
                if (m_listReward.Count <= index)
                {
                    _icon.gameObject.SetActive(false);
                }
                reward = m_listReward[index];
            }
        }
        catch
        {
            _icon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only stores the flag; it shows up the next time rank data is parsed.
    /// </summary>
    public void SetMode(bool isWeekRankMode)
    {
        m_isCurrentModeWeek = isWeekRankMode;
    }

    private void ChangeMode(bool isWeekRankMode)
    {
        var mytrans = m_item_table.transform;
        var array_count = mytrans.childCount;
        // Week mode sets the score label's right anchor 90 units in from the edge and shows the
        // two right-side line objects; the other mode uses 25 and hides them.
        var inset = isWeekRankMode ? -90 : -25;
        for (int i = 0; i < array_count; i++)
        {
            var obj = mytrans.GetChild(i);
            // Stops at the first inactive row. Parsing_Rank keeps the active rows first, so later
            // rows are hidden ones.
            if (!obj.gameObject.activeInHierarchy)
                break;
            obj.Find("Label_점수").GetComponent<UILabel>().rightAnchor.absolute = inset;
        }
        m_my_point.rightAnchor.absolute = inset;
        m_ui_right_line.SetActive(isWeekRankMode);
        m_ui_bottom_right_line.SetActive(isWeekRankMode);
    }
}
