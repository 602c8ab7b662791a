using UnityEngine;

/// <summary>
/// Options: music, effects and notifications, each a toggle bound to its STD setting. The close
/// button and the back key close the popup.
/// </summary>
public class ScriptPopupOption : ScriptPopupOk
{
    public UIToggle m_Toggle_BGM;
    public UIToggle m_Toggle_FX;
    public UIToggle m_Toggle_NOTI;

    private void Awake()
    {
        this.Show_Toggles();
    }

    public void Toggle_BGM()
    {
        STD.I.OPTION_BGM = !STD.I.OPTION_BGM;
        this.Show_Toggles();
    }

    public void Toggle_FX()
    {
        STD.I.OPTION_FX = !STD.I.OPTION_FX;
        this.Show_Toggles();
    }

    public void Toggle_NOTI()
    {
        STD.I.OPTION_NOTI = !STD.I.OPTION_NOTI;
        this.Show_Toggles();
    }

    private void Show_Toggles()
    {
        this.m_Toggle_BGM.value = STD.I.OPTION_BGM;
        this.m_Toggle_FX.value = STD.I.OPTION_FX;
        this.m_Toggle_NOTI.value = STD.I.OPTION_NOTI;
    }
}
