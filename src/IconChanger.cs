using UnityEngine;

public class IconChanger : MonoBehaviour
{
    [SerializeField]
    private UISprite m_UISprite;

    [SerializeField]
    private string m_SpriteName;

    [SerializeField]
    private Vector3 m_AndroidPosition = Vector3.zero;

    [SerializeField]
    private Vector3 m_IPhonePosition = Vector3.zero;

    /// <summary>
    /// Uses the "_a" variant of the sprite and the Android position each time the object is
    /// enabled.
    /// </summary>
    void OnEnable()
    {
        // A name left blank in the inspector is an empty string and takes the sprite's name too.
        if (string.IsNullOrEmpty(m_SpriteName))
        {
            m_SpriteName = m_UISprite.spriteName;
        }

        m_UISprite.spriteName = m_SpriteName + "_a";
        m_UISprite.transform.localPosition = m_AndroidPosition;
        m_UISprite.MakePixelPerfect();
    }
}
