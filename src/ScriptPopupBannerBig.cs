using UnityEngine;

/// <summary>
/// Full-screen notice; closing it returns its value to the sender's method.
/// </summary>
public class ScriptPopupBannerBig : ScriptPopupOk
{
    public void Init_Callback(MonoBehaviour _sender, string _method, string _return)
    {
        base.init_ok(_sender, _method, _return, null, null);
    }
}
