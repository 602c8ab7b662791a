/*
 * The text argument fills the input field, while the body label keeps the prefab's text; _order
 * fills its own label. On OK, the stored return is joined with the typed text into m_Ok_return
 * before the base class sends it.
 */
using UnityEngine;

/// <summary>
/// Question with an input field; OK returns "return|typed text".
/// </summary>
public class ScriptPopupText : ScriptPopupOk
{
    public UIInput m_Input;
    public UILabel m_orderLabel;

    private string m_Input_return;
    private bool m_isMultiLine;

    public void init_ok(MonoBehaviour _sender, string _Ok_method, string _Ok_return, string _title, string _text, string _order, bool _isMultiLine)
    {
        base.init_yes_no(_sender, _Ok_method, _Ok_return, null, null, _title, null);
        // The plain return is kept apart because Button_OK overwrites m_Ok_return.
        this.m_Input_return = _Ok_return;
        this.m_Input.value = _text;
        this.m_orderLabel.text = _order;
        this.m_isMultiLine = _isMultiLine;
    }

    public override void Button_OK()
    {
        // A single-line field keeps no line breaks.
        string text = this.m_isMultiLine ? this.m_Input.value : this.m_Input.value.Replace("\r", string.Empty).Replace("\n", string.Empty);
        // For example, a return of "name" and a typed "Bob" give "name|Bob".
        this.m_Ok_return = this.m_Input_return + "|" + text;
        base.Button_OK();
    }
}
