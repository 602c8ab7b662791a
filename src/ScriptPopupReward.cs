/*
 * Shows a reward popup with either a star count or a hint count and sends its OK action back to
 * the caller. init_reward binds one EventDelegate on the caller to both the OK button and the
 * shadow. Update allows input once the shadow's tween stops and turns a back press into an OK
 * click. Close plays the closing tween, and Closed destroys the popup once the shadow has faded.
 */
using System;

public class ScriptPopupReward : UnityEngine.MonoBehaviour
{
    public enum UI_STATE
    {
        CREATED,
        READY_TOUCH,
        CLOSE_ANI,
        CLOSED
    }

    public ScriptPopupReward.UI_STATE m_UI_SATATE;
    public UnityEngine.GameObject m_titleLabel;

    public UnityEngine.GameObject m_starImgObj;
    public UILabel m_rewardStarText;

    public UnityEngine.GameObject m_textLabelObj;
    public UILabel m_rewardHintText;
    
    public UnityEngine.GameObject m_sprite_shadow;
    public UnityEngine.GameObject m_BtnOk;
    public string m_Ok_return;
    public UnityEngine.GameObject m_BtnClose;

    /// <summary>
    /// Without a sender and a method name no OK handler is added, but the labels are still set.
    /// With _isHint true the star image is hidden and the text reads "Hint " plus the value;
    /// otherwise the number goes on the star label.
    /// </summary>
    public void init_reward(UnityEngine.MonoBehaviour _sender, string _Ok_method, string _Ok_return, string _title, bool _isHint, int _rewardValue)
    {
        if (_sender != null && _Ok_method != null)
        {
            this.m_Ok_return = _Ok_return;
            EventDelegate eventDelegate = new EventDelegate(_sender, _Ok_method);
            // Binds the OK delegate's first parameter to this popup's m_Ok_return field. The same
            // delegate is also fired by tapping the shadow.
            eventDelegate.parameters[0].obj = this;
            eventDelegate.parameters[0].field = "m_Ok_return";
            EventDelegate.Add(this.m_BtnOk.GetComponent<UIButton>().onClick, eventDelegate);
            EventDelegate.Add(this.m_sprite_shadow.GetComponent<UIEventTrigger>().onClick, eventDelegate);
        }

        this.m_titleLabel.GetComponent<UILabel>().text = _title;

        this.m_starImgObj.SetActive(!_isHint);
        this.m_textLabelObj.SetActive(_isHint);

        if (!_isHint)
        {
            this.m_rewardStarText.text = _rewardValue.ToString();
        }
        else
        {
            this.m_rewardHintText.text = "Hint " + _rewardValue;
        }
    }

    private void Start()
    {
        this.m_UI_SATATE = ScriptPopupReward.UI_STATE.CREATED;
    }

    private void Update()
    {
        switch (this.m_UI_SATATE)
        {
            case ScriptPopupReward.UI_STATE.CREATED:
                if (this.m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled == false)
                {
                    this.m_UI_SATATE = ScriptPopupReward.UI_STATE.READY_TOUCH;
                }
                break;
        }

        if (this.m_UI_SATATE == ScriptPopupReward.UI_STATE.READY_TOUCH && IXVIRO.I.Is_PRESS_BACK(this))
        {
            // SendMessage reaches the button's GameObject, so a back press runs the same OnClick
            // delegates as a tap.
            this.m_BtnOk.GetComponent<UIButton>().SendMessage("OnClick");
        }
    }

    public void Button_OK()
    {
    }

    public void Button_CANCEL()
    {
    }

    /// <summary>
    /// Acts only in READY_TOUCH, so a second request during the closing tween is ignored.
    /// </summary>
    public void Close()
    {
        if (this.m_UI_SATATE != ScriptPopupReward.UI_STATE.READY_TOUCH)
        {
            return;
        }
        this.m_UI_SATATE = ScriptPopupReward.UI_STATE.CLOSE_ANI;
        base.GetComponent<UIPlayTween>().Play(true);
        UnityEngine.Debug.Log("확인팝업 닫기 요청");
    }

    /// <summary>
    /// Destroys the popup only once the shadow's alpha is below 0.1.
    /// </summary>
    public void Closed()
    {
        if (this.m_sprite_shadow.GetComponent<UISprite>().alpha < 0.1f)
        {
            this.m_UI_SATATE = ScriptPopupReward.UI_STATE.CLOSED;
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }
}
