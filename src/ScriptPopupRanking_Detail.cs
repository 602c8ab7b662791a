/*
 * Shows a detail popup that lists the ranking reward tiers. Init sets the title and builds one row
 * per tier from a text message laid out like the one ScriptPopupRanking reads for rewards. Update
 * lays out the table once after parsing and moves the state from CREATED to READY_TOUCH once the
 * shadow's alpha tween is no longer active. After that, a back press calls Close, which plays the
 * closing tween. Closed destroys the popup only when the shadow has faded below 0.1 alpha.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

// 랭킹팝업 관련 파일
//  - ScriptPopupRanking.cs     
//  - ScriptPopupRanking_Detail.cs 
//  - comp_ranking_ingame.prefab (FOR 너무_낮으면)

public class ScriptPopupRanking_Detail : MonoBehaviour
{
    public enum UI_STATE
    {
        CREATED,         // 만들어 짐
        READY_TOUCH,      // 터치하기 전, 닫기 시작        
        CLOSE_ANI,       // 닫는 모션중
        CLOSED,          // 닫힌 후        
    }
    public UI_STATE m_UI_SATATE;     // Ui 상태값 정보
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

#pragma warning disable 0649
    public UILabel m_titleLabel;
    public GameObject m_sprite_shadow;
    public GameObject m_info_panel;
    public GameObject m_info_table;
    public GameObject m_row_info;
#pragma warning restore 0649
    /// <summary>
    /// Raised by Parsing_Info; Update repositions the table and resets the scroll view once on the
    /// next frame.
    /// </summary>
    bool m_tableinfoRepaint = false;

    void Start()
    {
        this.m_UI_SATATE = UI_STATE.CREATED; // 만들어진 후 대기 상태일때 강제 종료 가능하도록
        this.m_row_info.SetActive(false);
    }

    public void Init(string _title, string _info)
    {
        this.m_titleLabel.GetComponent<UILabel>().text = _title;
        Parsing_Info(_info);
    }

    void Update()
    {
        if (m_tableinfoRepaint)
        {
            m_tableinfoRepaint = false;
            m_info_table.GetComponent<UITable>().Reposition();
            m_info_panel.GetComponent<UIScrollView>().ResetPosition();
        }
        switch (this.m_UI_SATATE)
        {
            case UI_STATE.CREATED:           // Ui 컴포넌트 준비 되었는지 체크
                // Touch and back input are ignored while the opening fade is still running.
                if (!this.m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled)
                {
                    this.m_UI_SATATE = UI_STATE.READY_TOUCH;
                }
                break;
            case UI_STATE.READY_TOUCH:
                break;
        }

        // The state check keeps a back press during the opening or closing animation from starting
        // a second close.
        if (m_UI_SATATE == UI_STATE.READY_TOUCH && IXVIRO.I.Is_PRESS_BACK(this))
        {
            Close();
        }
    }

    void Parsing_Info(string _text)
    {
        var msg = new MSG_paser(_text, 0);
        m_tableinfoRepaint = true;

        var count = Int32.Parse(msg.NextToken());
        for (int i = 0; i < count; i++)
        {
            try
            {
                var type = msg.NextToken();
                var interval = msg.NextToken();
                var sub_data = msg.NextToken().Split(',');
                // Each tier gets a fresh copy of the template; rows already in the table are not
                // cleared.
                var item = GameObject.Instantiate(m_row_info);
                // Only the first pair that resolves to an item row is shown. If none resolves, the
                // row is still added with the template's text.
                foreach (var sub_pair in sub_data)
                {
                    var id_str = sub_pair.Split(':')[0];
                    var item_count = sub_pair.Split(':')[1];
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
                            if (!Int32.TryParse(id_str, out id))
                                continue;
                            row = IXVIRO.I.Table_FindRow("item", 0, id.ToString());
                            break;
                    }
                    if (row == -1)
                    {
                        Debug.LogError("Design_AttachSlot 에러 {서버와 클라간 아이템 테이블 불일치 [id:" + id_str + "]}");
                        continue;
                    }

                    switch (type)
                    {
                        case "A% 이내":
                        default:
                            // Example: type "A위 이내" with interval "10" gives "10 Rank Higher";
                            // unknown types use the percent wording.
                            item.transform.Find("Label_순위").GetComponent<UILabel>().text = "In the " + interval + "% Rank";
                            break;
                        case "A점 이상":
                            item.transform.Find("Label_순위").GetComponent<UILabel>().text = interval + " Score Higher";
                            break;
                        case "A위 이내":
                            item.transform.Find("Label_순위").GetComponent<UILabel>().text = interval + " Rank Higher";
                            break;
                        case "A위 이외":
                            item.transform.Find("Label_순위").GetComponent<UILabel>().text = interval + " Rank Lower";
                            break;
                    }
                    // Column 4 of the item row gives the name, column 2 the atlas folder and
                    // column 3 the sprite name.
                    item.transform.Find("Label_아이템명").GetComponent<UILabel>().text = IXVIRO.I.Table_Text("item", 4, row);
                    item.transform.Find("Label_갯수").GetComponent<UILabel>().text = "x" + item_count;
                    var atlasPath = "NguiAtlas/" + IXVIRO.I.Table_Text("item", 2, row);
                    item.transform.Find("Sprite_아이콘").GetComponent<UISprite>().atlas = Resources.Load(atlasPath, typeof(UIAtlas)) as UIAtlas;
                    item.transform.Find("Sprite_아이콘").GetComponent<UISprite>().spriteName = IXVIRO.I.Table_Text("item", 3, row);
                    break;
                }
                item.transform.parent = m_info_table.transform;
                item.transform.localScale = m_info_table.transform.localScale;
                item.SetActive(true);
            }
            catch (Exception e)
            {
                Debug.Log("ScriptPopupMail.파싱 [" + i + "]열 에러:" + e.Message);
                // Rethrowing stops the parse; rows already added stay in the table.
                throw;
            }
        }
        // 초기화 까지 종료시간 설정
        try
        {
            var life_time = msg.NextToken();
            if (!string.IsNullOrEmpty(life_time))
            {
                var time_span = DateTime.ParseExact(life_time, "yyyy-MM-dd-HH", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal) - DateTime.Now;
                life_time = string.Empty;
                if (time_span.Days > 0) life_time += time_span.Days + "d ";
                if (time_span.Hours > 0) life_time += time_span.Hours + "h ";
                life_time += time_span.Minutes + "m ";
            }
        }
        catch (Exception e)
        {
            Debug.Log("랭킹 초기화가 없는 영구테이블:" + e.Message);
        }
    }

    // 종료 요청 -> 애니메이션 시작
    public void Close()
    {
        // Close only acts from READY_TOUCH, so repeated calls during the animation do nothing.
        if (this.m_UI_SATATE != UI_STATE.READY_TOUCH)
        {
            return;
        }
        this.m_UI_SATATE = UI_STATE.CLOSE_ANI;
        this.GetComponent<UIPlayTween>().Play(true);
        Debug.Log("랭킹 닫기 요청");
    }
    // 종료 완료 -> 오브젝트 삭제
    public void Closed()
    {
        // Calls made before the shadow has faded below 0.1 alpha do nothing, so the object stays
        // until the fade-out is nearly done.
        if (this.m_sprite_shadow.GetComponent<UISprite>().alpha < 0.1f)
        {
            this.m_UI_SATATE = UI_STATE.CLOSED;
            Destroy(this.gameObject);
        }
    }
}
