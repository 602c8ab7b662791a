/*
 * One tick mark on a clock face, shown either as a text label or as a star. Init places the mark
 * and resets its look with the tweens stopped. SetEnable then plays a tween toward the lit or
 * unlit look.
 */
using UnityEngine;

public class ClockTickObj : MonoBehaviour
{
    [SerializeField]
    protected GameObject m_TextObj;
    [SerializeField]
    protected GameObject m_StarObj;

    [SerializeField]
    protected UILabel m_Text;
    [SerializeField]
    protected TweenColor m_TextTweenColor;

    [SerializeField]
    protected UISprite m_LightStar;
    [SerializeField]
    protected TweenAlpha m_StarTweenAlpha;

    protected bool m_isTextType;

    public void Init(bool isTextType, Vector3 position, bool isEnableFirst)
    {
        m_isTextType = isTextType;

        transform.localPosition = position;
        
        m_TextObj.SetActive(isTextType);
        m_StarObj.SetActive(!isTextType);

        if (isTextType == true)
        {
            m_Text.color = Color.white;
            // The tween is disabled so it cannot overwrite the starting colour, which is yellow
            // when enabled first and white otherwise.
            m_TextTweenColor.enabled = false;
            m_Text.color = isEnableFirst ? Color.yellow : Color.white;
        }
        else
        {
            m_StarTweenAlpha.enabled = false;
            m_LightStar.color = Color.white;
        }

        gameObject.SetActive(true);
    }

    public void SetText(string text)
    {
        m_Text.text = text;
    }

    public void SetEnable(bool enable)
    {
        if (m_isTextType == true)
        {
            m_TextTweenColor.enabled = true;
            // Enabling fades white to yellow, and disabling fades yellow to gray. Each call
            // restarts the tween from its start.
            m_TextTweenColor.from = enable ? Color.white : Color.yellow;
            m_TextTweenColor.to = enable ? Color.yellow : Color.gray;
            m_TextTweenColor.tweenFactor = 0f;
            m_TextTweenColor.ResetToBeginning();
            m_TextTweenColor.PlayForward();
        }
        else
        {
            // Enabling stops the alpha tween and shows the star in plain white. Disabling restarts
            // the alpha tween from its beginning.
            m_StarTweenAlpha.enabled = !enable;

            if(enable == true)
            {
                m_LightStar.color = Color.white;
            }
            else
            {
                m_StarTweenAlpha.tweenFactor = 0f;
                m_StarTweenAlpha.ResetToBeginning();
                m_StarTweenAlpha.PlayForward();
            }
        }
    }
}
