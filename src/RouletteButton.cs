/*
 * Draws the roulette gauge, its label and the start button's enabled state from a roulette value.
 * InitRouletteButton stores the click callback and draws once; each later ReloadButtonInfo call
 * animates the gauge from its current width to the new one.
 */
using UnityEngine;

public class RouletteButton : MonoBehaviour
{
    [SerializeField] 
    protected UIButton m_RouletteButton;

    [SerializeField] 
    protected TweenWidth m_RouletteGauge;

    [SerializeField]
    protected TweenAlpha m_GaugeEffect;

    [SerializeField] 
    protected UILabel m_RouletteGaugeText;

    [SerializeField] 
    protected UITable m_TextTable;

    private System.Action m_clickCallbackFunc;

    public readonly int RouletteGaugeWidth = 400;
    
    public void InitRouletteButton(int value, System.Action ClickCallbackFunc)
    {
        this.m_clickCallbackFunc = ClickCallbackFunc;
        ReloadButtonInfo(value, false);
    }
    
    public void ReloadButtonInfo(int rouletteValue, bool showGaugeEffect)
    {
        // Values above the maximum are clamped, so the label never reads more than max / max.
        if (rouletteValue > GlobalDefine.RouletteMaxValue)
        {
            rouletteValue = GlobalDefine.RouletteMaxValue;
        }
        
        // Clickable only while connected and with a full gauge.
        this.m_RouletteButton.enabled = (Net_ST.I.IsConnect()) ? (rouletteValue >= GlobalDefine.RouletteMaxValue) : false;
        bool setIsShow = rouletteValue > 0;
        this.m_RouletteGauge.gameObject.SetActive(setIsShow);
        if (setIsShow)
        {
            // The tween runs from the sprite's current width; it is started and then rewound so
            // each reload replays it from that start.
            this.m_RouletteGauge.from = m_RouletteGauge.GetComponent<UISprite>().width;
            // Width is proportional to fill, e.g. 15 of 30 gives 200 of the 400 px.
            this.m_RouletteGauge.to = (int)(RouletteGaugeWidth * ((float)rouletteValue / GlobalDefine.RouletteMaxValue));
            this.m_RouletteGauge.PlayForward();
            this.m_RouletteGauge.ResetToBeginning();
            
            if (showGaugeEffect)
            {
                this.m_GaugeEffect.PlayForward();
                this.m_GaugeEffect.ResetToBeginning();
            }
        }
        else
        {
            // A value of 0 hides the gauge and sets its width to 44 directly, so the next tween
            // starts from that width.
            this.m_RouletteGauge.GetComponent<UISprite>().width = 44;
        }
        
        this.m_RouletteGaugeText.text = $"{rouletteValue} / {GlobalDefine.RouletteMaxValue}";
        this.m_TextTable.Reposition();
    }

    /// <summary>
    /// The connection is checked again here because it can drop after the button was enabled.
    /// </summary>
    public void OnButtonClicked()
    {
        if (Net_ST.I.IsConnect() && this.m_clickCallbackFunc != null)
        {
            this.m_clickCallbackFunc();
        }
    }
}
