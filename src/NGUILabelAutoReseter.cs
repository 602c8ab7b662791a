/*
 * Marks its UILabel as changed on every frame for 1.5 seconds after each OnEnable, so the label
 * keeps being rebuilt. ChapterButton.RefreshString calls OnEnable directly to rerun this.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UILabel))]
public class NGUILabelAutoReseter : MonoBehaviour
{
    Coroutine m_updateCoroutine;
    UILabel m_thisLabel;

    public void OnEnable()
    {
        m_thisLabel = GetComponent<UILabel>();

        if(m_thisLabel == null)
        {
            Debug.LogWarning("UILabel is NULL");
        }

        if(m_updateCoroutine != null)
        {
            StopCoroutine(m_updateCoroutine);
        }

        // Coroutines cannot start on an inactive object. An inactive label waits until Unity
        // enables it and calls OnEnable again.
        if(gameObject.activeInHierarchy == true)
        {
            m_updateCoroutine = StartCoroutine(UpdateLabel());
        }
    }

    private IEnumerator UpdateLabel()
    {
        float targetTime = 1.5f;
        float nowTime = 0f;
        while (nowTime < targetTime)
        {
            nowTime += Time.deltaTime;

            m_thisLabel.MarkAsChanged();
            yield return null;
        }

        m_updateCoroutine = null;
    }

}
