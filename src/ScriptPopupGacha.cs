using UnityEngine;

/// <summary>
/// A draw paid with a rewarded video: once the video was watched to the end, the draw of its type is
/// used, then the popup closes.
/// </summary>
public class ScriptPopupGacha : ScriptPopupOk
{
    private string m_type;

    public void Init(string _title, string _type)
    {
        base.init_ok(null, null, null, _title, null);
        this.m_type = _type;
    }

    public override void Button_OK()
    {
        if (this.m_UI_SATATE != ScriptPopupOk.UI_STATE.READY_TOUCH)
        {
            return;
        }

        StartCoroutine(G.Ads.RewardAd.ProcessShow((result) =>
        {
            if (result.IsSuccess)
            {
                Net_ST.I.Call_GachaUse(new ScriptNet(), this.m_type);
            }
            base.Button_OK();
        }, "동영상 광고 - 뽑기"));
    }
}
