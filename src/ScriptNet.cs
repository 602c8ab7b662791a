using UnityEngine;

/// <summary>
/// A sender that is no scene object: a coroutine passes a new one with a call and waits for the
/// reply in Net_ST.Receive_Coroutine, so no form's Event sees it.
/// </summary>
public class ScriptNet : MonoBehaviour_Event
{
	public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
	{
		Debug.Log("ScriptNet.Event: " + _msg_type);
	}
}
