/*
 * Tab header whose label shows a full title when active and a short one when inactive, with
 * matching font size, colour, offset and underline. SetText prepares both strings. SetActive
 * applies a state at once, while ChangeActive animates to it over TabChangeTime with MakeChange;
 * both first stop any running animation. The tab's width follows its label, so the parent UITable,
 * if any, is repositioned afterwards. With ChangeText false the label text is never swapped.
 */
using UnityEngine;
using System.Collections;
public class ChapterTab : MonoBehaviour
{
    [SerializeField]
    protected UIWidget m_TabWidget;
    [SerializeField]
    protected UILabel m_Text;
    [SerializeField]
    protected UISprite m_Line;
    
    protected bool m_isActive = false;
    public readonly float TabChangeTime = 0.25f;
    protected Coroutine m_aniCoroutine = null;

    [SerializeField]
    protected string m_orignalStr = string.Empty;
    [SerializeField]
    protected string m_abbreviation = string.Empty;
    public bool ChangeText = true;

    public void SetText(string text)
    {
        m_orignalStr = text;

        // In Japanese the full title is the translation and the abbreviation comes from a fixed
        // table. In other languages the title stays as given and the abbreviation is its first two
        // characters ("Expert" gives "Ex"), so the text needs at least two characters.
        var isJa = (Net_ST.I.m_LANG == "ja");

        m_orignalStr = isJa ? IXVIRO.I.Trans(text) : m_orignalStr;
        m_abbreviation = isJa ? Get_JP_Abbreviation(text) : text.Substring(0, 2);

        // The raw text shows until SetActive or ChangeActive picks the full or short form.
        m_Text.text = text;
    }

    private string Get_JP_Abbreviation(string text)
    {
        var rslt = string.Empty;

        switch (text)
        {
            case "Basic": return "初級";
            case "Difficult": return "中級";
            case "Expert": return "高級";
            case "Challenge": return "最上";
            default :
                break;
        }

        // A name not in the table gives an empty abbreviation.
        return rslt;
    }

    // 탭 활성화 여부를 바로 전환함
    public void SetActive(bool isActive, bool refresh = true)
    {
        if(m_aniCoroutine != null)
        { 
            StopCoroutine(m_aniCoroutine);
        }

        m_isActive = isActive;
        if (ChangeText == true)
        {
            m_Text.text = isActive ? m_orignalStr : m_abbreviation;
        }

        m_Text.fontSize = isActive ? GlobalDefine.ChapterTab_EnableTextSize : GlobalDefine.ChapterTab_DisableTextSize;
        m_Text.color = isActive ? GlobalDefine.ChapterTab_EnableColor : GlobalDefine.ChapterTab_DisableColor;
        m_Text.transform.localPosition = isActive ? new Vector3(0f, 10.0f, 0f) : Vector3.zero;
        m_Text.MarkAsChanged();
        // The width is read from the label's size after the font change, so the table spacing
        // matches the new text.
        m_TabWidget.width = (int)m_Text.localSize.x;
        m_TabWidget.MarkAsChanged();

        m_Line.color = m_Text.color;
        m_Line.gameObject.SetActive(isActive);

        if (refresh == true)
        {
            // With refresh on, the tab needs a parent transform.
            var parentTable = transform.parent.GetComponent<UITable>();
            if (parentTable != null)
            {
                parentTable.Reposition();
            }
        }
    }

    public void ChangeActive(bool isActive, bool refresh = true)
    {
        if (m_aniCoroutine != null)
        {
            StopCoroutine(m_aniCoroutine);
        }

        m_isActive = isActive;

        // Coroutines cannot start on an inactive object. In that case only m_isActive changes and
        // the visuals stay as they were.
        if (gameObject.activeInHierarchy == true)
        {
            m_aniCoroutine = StartCoroutine(MakeChange(isActive, refresh));
        }
    }

    private IEnumerator MakeChange(bool toChange, bool refresh)
    {
        float nowTime = 0f;

        //==라벨 초기 세팅==//
        if (ChangeText == true)
        {
            // Text, offset and underline switch at once; only colour, font size and width are
            // interpolated.
            m_Text.text = toChange ? m_orignalStr : m_abbreviation;
        }
        m_Text.transform.localPosition = toChange ? new Vector3(0f, 10.0f, 0f) : Vector3.zero;
        m_Text.MarkAsChanged();
        m_Line.gameObject.SetActive(toChange);
        UITable parentTable = refresh ? this.transform.parent.GetComponent<UITable>() : null;

        //==색 보간용==//
        Color startColor = m_Text.color;
        Color targetColor = toChange ? GlobalDefine.ChapterTab_EnableColor : GlobalDefine.ChapterTab_DisableColor;
        int startTextSize = m_Text.fontSize;
        int targetTextSize = toChange ? GlobalDefine.ChapterTab_EnableTextSize : GlobalDefine.ChapterTab_DisableTextSize;

        while (nowTime < TabChangeTime)
        {
            nowTime += Time.deltaTime;
            // The loop exits on the step that reaches TabChangeTime, so the exact target values
            // set after the loop take over on that frame.
            if(nowTime >= TabChangeTime)
            {
                break;
            }

            Color changeColor = m_Text.color;
            // Only red, green and blue are interpolated. Alpha keeps the label's current value
            // until targetColor is assigned after the loop.
            changeColor.r = GlobalDefine.LerpValue(nowTime, 0f, TabChangeTime, startColor.r, targetColor.r);
            changeColor.g = GlobalDefine.LerpValue(nowTime, 0f, TabChangeTime, startColor.g, targetColor.g);
            changeColor.b = GlobalDefine.LerpValue(nowTime, 0f, TabChangeTime, startColor.b, targetColor.b);
            m_Text.color = changeColor;
            m_Line.color = changeColor;
            
            m_Text.fontSize = (int)GlobalDefine.LerpValue(nowTime, 0f, TabChangeTime, startTextSize, targetTextSize);
            m_Text.MarkAsChanged();
            // The width's start value is the current width on each frame, not a value saved before
            // the loop.
            m_TabWidget.width = (int)GlobalDefine.LerpValue(nowTime, 0f, TabChangeTime, m_TabWidget.width, m_Text.localSize.x);
            m_TabWidget.MarkAsChanged();

            if (refresh == true && parentTable != null)
            {
                parentTable.Reposition();
            }

            yield return null;
        }

        if (ChangeText == true)
        {
            m_Text.text = toChange ? m_orignalStr : m_abbreviation;
        }
        m_Text.fontSize = targetTextSize;
        m_Text.transform.localPosition = toChange ? new Vector3(0f, 10.0f, 0f) : Vector3.zero;
        m_Text.color = targetColor;
        m_Text.MarkAsChanged();
        m_TabWidget.width = (int)m_Text.localSize.x;
        m_TabWidget.MarkAsChanged();

        m_Line.color = targetColor;
        m_Line.gameObject.SetActive(toChange);

        if (refresh == true && parentTable != null)
        {
            parentTable.Reposition();
        }

        // Clearing the handle marks the animation as finished.
        m_aniCoroutine = null;
    }
}
