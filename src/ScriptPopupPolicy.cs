using UnityEngine;

/// <summary>
/// Terms of service; agreeing and refusing each return their value to the sender's method.
/// </summary>
public class ScriptPopupPolicy : ScriptPopupOk
{
    public void Init_Callback(MonoBehaviour _sender, string _method, string _okReturn, string _cancelReturn)
    {
        base.init_yes_no(_sender, _method, _okReturn, _method, _cancelReturn, null, null);
    }
}
