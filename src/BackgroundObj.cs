using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The four coloured backgrounds behind every screen; one shows, or two blend while changing.
/// </summary>
public class BackgroundObj : MonoBehaviour
{
    [SerializeField]
    private List<UIWidget> m_BackgroundList;

    public void InitializeBackground(int _index)
    {
        SetBackground(_index);
    }

    /// <summary>
    /// The main menu keeps the background it was cycling through.
    /// </summary>
    public void InitializeBackground(SceneController.SceneList _scene)
    {
        SetBackground(_scene == SceneController.SceneList.MainMenu ? SceneMain.m_BackgroundIndex : 0);
    }

    public void SetBackground(int _index)
    {
        ChangeValueBackground(_index, _index, 1f);
    }

    /// <summary>
    /// Shows _from fading into _to; a rate of 0 shows only _from and 1 only _to.
    /// </summary>
    public void ChangeValueBackground(int _from, int _to, float _rate)
    {
        _rate = Mathf.Clamp01(_rate);
        for (int i = 0; i < m_BackgroundList.Count; i++)
        {
            float alpha = (i == _to ? _rate : 0f) + (i == _from ? 1f - _rate : 0f);
            m_BackgroundList[i].alpha = alpha;
            m_BackgroundList[i].gameObject.SetActive(alpha > 0f);
        }
    }
}
