using UnityEngine;

/// <summary>
/// Quit question, or the recommended-games list (OTHERS) with the cross-promotion widget.
/// </summary>
public class ScriptPopupExit : ScriptPopupOk
{
    public enum POPUP_TYPE
    {
        EXIT,
        OTHERS
    }

    public GameObject m_MoreGame;

    public void init_yes_no(MonoBehaviour _sender, string _Ok_method, string _Ok_return, string _Cancel_method, string _Cancel_return, string _title, string _text, ScriptPopupExit.POPUP_TYPE _view_type)
    {
        base.init_yes_no(_sender, _Ok_method, _Ok_return, _Cancel_method, _Cancel_return, _title, _text);
        this.m_MoreGame.SetActive(_view_type == ScriptPopupExit.POPUP_TYPE.OTHERS);
    }
}
