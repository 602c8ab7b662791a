/*
 * Sets up app-wide back-key and resume events. The static constructor runs on first use of
 * GlobalInputManager and creates a persistent IOSlave object. Its Update raises BackKeyEvent when
 * IXVIRO reports a back press, and its pause callback raises AppResumeEvent on leaving pause while
 * AppPauseCheck is set.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public static class GlobalInputManager
{
    public static UnityEvent BackKeyEvent;
    public static UnityEvent AppResumeEvent;

    public static bool IsAppPaused = false;
    public static bool AppPauseCheck = true;

    static GlobalInputManager()
    {
        BackKeyEvent = new UnityEvent();
        AppResumeEvent = new UnityEvent();

        GameObject slave = new GameObject("GlobalInputManagerSlave");
        UnityEngine.Object.DontDestroyOnLoad(slave);
        slave.AddComponent<IOSlave>();
    }
}

public class IOSlave : MonoBehaviour
{
    void Update()
    {
        if (IXVIRO.I.Is_PRESS_BACK(this))
        {
            if (null != GlobalInputManager.BackKeyEvent)
            {
                GlobalInputManager.BackKeyEvent.Invoke();
            }
        }
    }

    void OnApplicationPause(bool isPaused)
    {
        if (GlobalInputManager.AppPauseCheck)
        {
            if (GlobalInputManager.IsAppPaused == true && isPaused == false)
            {
                // 게임 재시작시 호출
                GlobalInputManager.AppResumeEvent.Invoke();
            }
        }

        // This is updated even when AppPauseCheck is false, so turning the check back on never
        // fires a resume for an earlier pause.
        GlobalInputManager.IsAppPaused = isPaused;
    }
}
