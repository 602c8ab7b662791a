using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Screen cover between scenes: it fades in or out over time, then runs its callback or loads its
/// scene and destroys itself. While paused it holds where it is.
/// </summary>
public class ScriptPopupEyeCatch : MonoBehaviour
{
    public UIWidget m_Cover;
    public float m_Duration = 0.5f;

    private bool m_isFadeOut;
    private bool m_isPause;
    private float m_time;
    private string m_moveScene;
    private Action m_completeCallback;

    public void Init(bool _IsFadeOut, string _moveScene)
    {
        this.m_isFadeOut = _IsFadeOut;
        this.m_moveScene = _moveScene;
        this.SetCover();
    }

    public void Init(bool _IsFadeOut, Action _completeCallback)
    {
        this.m_isFadeOut = _IsFadeOut;
        this.m_completeCallback = _completeCallback;
        this.SetCover();
    }

    public void SetPause(bool _pause)
    {
        this.m_isPause = _pause;
    }

    private void Update()
    {
        if (this.m_isPause)
        {
            return;
        }

        this.m_time += Time.deltaTime;
        this.SetCover();
        if (this.m_time < this.m_Duration)
        {
            return;
        }

        this.enabled = false;
        if (this.m_completeCallback != null)
        {
            this.m_completeCallback();
        }
        else if (string.IsNullOrEmpty(this.m_moveScene) == false)
        {
            SceneManager.LoadScene(this.m_moveScene);
        }
        UnityEngine.Object.Destroy(base.gameObject);
    }

    // Fading out covers the screen; fading in uncovers it.
    private void SetCover()
    {
        float rate = Mathf.Clamp01(this.m_time / this.m_Duration);
        this.m_Cover.alpha = this.m_isFadeOut ? rate : 1f - rate;
    }
}
