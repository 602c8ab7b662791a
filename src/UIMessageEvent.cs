/*
 * Holds an int value and a callback set by SetFunc. OnClickedCallback passes that value to the
 * callback and does nothing until one is set.
 */
using UnityEngine;
using System;

public class UIMessageEvent : MonoBehaviour {

    public int      m_Value = -1;

    private Action<int> m_callbackFunc;

    public void SetFunc(int value, Action<int> callback) 
    {
        m_Value = value;
        m_callbackFunc = callback;
    }

    public void OnClickedCallback()
    {
        if (m_callbackFunc != null)
        {
            m_callbackFunc(m_Value);
        }
    }
}
