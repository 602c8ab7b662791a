/*
 * Shows bonus text from the popup data and a bonus hint count set separately; closing calls
 * Callback_OnClose and then only deactivates the object.
 */
using UnityEngine;

public class StageBonusPopup : PopupBase
{
    [SerializeField]
    protected UILabel m_BonusText;

    [SerializeField] 
    protected UILabel m_RewardCounterText;

    [SerializeField] 
    protected UILabel m_RewardItemText;
    
    public override bool PopupInitialize(object data)
    {
        m_BonusText.text = System.Convert.ToString(data);

        return true;
    }

    public void SetBonusCountText(int count)
    {
        m_RewardCounterText.text = count.ToString();
        m_RewardItemText.text = "Bonus " + count + " Hint!";
    }

    public void OnClose()
    {
        Callback_OnClose();
        gameObject.SetActive(false);
    }
}
