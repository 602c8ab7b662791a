/*
 * Each popup moves through UI_STATE. Start sets CREATED, and Update moves to READY_TOUCH once the
 * shadow's TweenAlpha stops. Buttons, the back key and Close act only in READY_TOUCH. A button
 * stores its method, the name of its return field and its delegate, then Close plays the close
 * tween and enters CLOSE_ANI. Closed finishes the answer once the shadow has faded. Subclasses
 * override Button_OK, checking the state themselves before calling the base.
 */
using System;
using UnityEngine;

/// <summary>
/// Notice with an OK button, or a question with OK and Cancel. A button closes the popup, then calls
/// the sender's method by name with its return value: the popup has left its parent by then, so the
/// sender may open its next popup there.
/// </summary>
public class ScriptPopupOk : MonoBehaviour
{
    public enum UI_STATE
    {
        CREATED,
        READY_TOUCH,
        CLOSE_ANI,
        CLOSED
    }

    /// <summary>
    /// Overrides of Button_OK read this to ignore touches while the popup is opening or closing.
    /// </summary>
    public ScriptPopupOk.UI_STATE m_UI_SATATE;
    public UILabel m_titleLabel;
    public UILabel m_textLabel;

    public GameObject m_sprite_shadow;
    public GameObject m_BtnCancel;

    /// <summary>
    /// These two are public and named exactly as the strings that Button_OK and Button_CANCEL pass
    /// to Send, because EventDelegate reads them by name; renaming either field breaks the answer.
    /// </summary>
    public string m_Ok_return;
    public string m_Cancel_return;

    protected MonoBehaviour m_sender;
    protected string m_Ok_method;
    protected string m_Cancel_method;
    protected EventDelegate m_Ok_ED;

    private string m_answer_method;
    private string m_answer_field;
    private EventDelegate m_answer_ED;

    public void init_ok(MonoBehaviour _sender, string _Ok_method, string _Ok_return, string _title, string _text)
    {
        this.init_yes_no(_sender, _Ok_method, _Ok_return, null, null, _title, _text);
        // This must follow init_yes_no, which always shows Cancel; with Cancel hidden, the back
        // key answers OK.
        this.m_BtnCancel.SetActive(false);
    }

    public void init_ok(MonoBehaviour _sender, EventDelegate _ok_ED, string _title, string _text)
    {
        this.init_ok(_sender, null, null, _title, _text);
        // This is set after the string overload, which leaves the method null, so Send does
        // nothing and only this delegate runs on OK.
        this.m_Ok_ED = _ok_ED;
    }

    public void init_yes_no(MonoBehaviour _sender, string _Ok_method, string _Ok_return, string _Cancel_method, string _Cancel_return, string _title, string _text)
    {
        this.m_sender = _sender;
        this.m_Ok_method = _Ok_method;
        this.m_Ok_return = _Ok_return;
        this.m_Cancel_method = _Cancel_method;
        this.m_Cancel_return = _Cancel_return;
        this.m_BtnCancel.SetActive(true);

        // A null text keeps what the prefab shows.
        if (_title != null)
        {
            this.m_titleLabel.text = _title;
        }
        if (_text != null)
        {
            this.m_textLabel.text = _text;
        }
    }

    private void Start()
    {
        this.m_UI_SATATE = ScriptPopupOk.UI_STATE.CREATED;
    }

    private void Update()
    {
        switch (this.m_UI_SATATE)
        {
            case ScriptPopupOk.UI_STATE.CREATED:
                // Input waits until the shadow's fade-in tween is no longer active.
                if (this.m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled == false)
                {
                    this.m_UI_SATATE = ScriptPopupOk.UI_STATE.READY_TOUCH;
                }
                break;
        }

        // The back key answers Cancel when there is one, else OK.
        if (this.m_UI_SATATE == ScriptPopupOk.UI_STATE.READY_TOUCH && IXVIRO.I.Is_PRESS_BACK(this))
        {
            if (this.m_BtnCancel.activeSelf)
            {
                this.Button_CANCEL();
            }
            else
            {
                this.Button_OK();
            }
        }
    }

    public virtual void Button_OK()
    {
        this.Answer(this.m_Ok_method, "m_Ok_return", this.m_Ok_ED);
    }

    public void Button_CANCEL()
    {
        this.Answer(this.m_Cancel_method, "m_Cancel_return", null);
    }

    private void Answer(string _method, string _returnField, EventDelegate _ed)
    {
        // A second press during the close animation is dropped, so the first answer is the one
        // sent.
        if (this.m_UI_SATATE != ScriptPopupOk.UI_STATE.READY_TOUCH)
        {
            return;
        }
        this.m_answer_method = _method;
        this.m_answer_field = _returnField;
        this.m_answer_ED = _ed;
        this.Close();
    }

    /// <summary>
    /// Calls the sender's method by name; its parameter reads the named return field of this popup.
    /// </summary>
    protected void Send(string _method, string _returnField)
    {
        if (this.m_sender == null || string.IsNullOrEmpty(_method))
        {
            return;
        }
        EventDelegate eventDelegate = new EventDelegate(this.m_sender, _method);
        // A sender method with no parameters is called bare; otherwise its first parameter is
        // bound to this popup's named field, read when Execute runs.
        if (eventDelegate.parameters.Length > 0)
        {
            eventDelegate.parameters[0].obj = this;
            eventDelegate.parameters[0].field = _returnField;
        }
        eventDelegate.Execute();
    }

    public void Close()
    {
        if (this.m_UI_SATATE != ScriptPopupOk.UI_STATE.READY_TOUCH)
        {
            return;
        }
        this.m_UI_SATATE = ScriptPopupOk.UI_STATE.CLOSE_ANI;
        base.GetComponent<UIPlayTween>().Play(true);
    }

    public void Closed()
    {
        // Closed does nothing until the shadow has nearly faded; for example, an alpha of 0.05
        // passes and 0.1 does not.
        if (this.m_sprite_shadow.GetComponent<UISprite>().alpha < 0.1f)
        {
            this.m_UI_SATATE = ScriptPopupOk.UI_STATE.CLOSED;
            // The popup is detached before Send, so the sender sees a parent without it. Destroy
            // is deferred to the end of the frame, so Send can still read this popup's fields.
            base.transform.parent = null;
            UnityEngine.Object.Destroy(base.gameObject);

            this.Send(this.m_answer_method, this.m_answer_field);
            if (this.m_answer_ED != null)
            {
                this.m_answer_ED.Execute();
            }
        }
    }
}
