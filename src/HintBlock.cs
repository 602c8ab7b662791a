/*
 * Makes a hint cell flicker by restarting its image's TweenAlpha from the beginning, or stops the
 * tween where it stands.
 */
using UnityEngine;

public class HintBlock : HexaBlock
{
    public void SetBlockFlicker(bool enable)
    {
        TweenAlpha alpha = m_blockImage.GetComponent<TweenAlpha>();

        alpha.enabled = enable;

        if (enable)
        {
            alpha.ResetToBeginning();
            alpha.tweenFactor = 0f;
            alpha.PlayForward();
        }
    }
}
