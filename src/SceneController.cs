/*
 * Switches one Unity scene among three UI states (main menu, selection and in-game) by toggling
 * root objects and calling the matching SceneInit. SwitchSceneWithEyeCatch wraps the switch in an
 * eye-catch popup, performs it from the popup's callback, and holds a static loading flag until
 * that popup object is destroyed. Other classes reach the single instance through GetInstance.
 */
using System;
using System.Collections;
using UnityEngine;

public sealed class SceneController : MonoBehaviour {
    public interface ISceneHandler {
        void SceneInit();
    }

    public enum SceneList {
        MainMenu,
        Selection,
        InGame
    }

    public SceneController() {
        m_instance = this;
    }
    [SerializeField]
    private GameObject m_MainSceneUIRoot;
    [SerializeField]
    private GameObject m_SelectionSceneUIRoot;
    [SerializeField]
    private GameObject m_InGameSceneUIRoot;

    [SerializeField]
    private SceneMain m_MainMenuScene;
    [SerializeField]
    private GameObject m_SelectionSceneManagerParentObject;
    [SerializeField]
    private MainSceneManager m_SelectionSceneMainManager;
    [SerializeField]
    private GameManager m_GameManager;
    [SerializeField]
    private MapCreator m_MapCreator;


    // members
    private SceneList m_currentScene;


    /// <summary>
    /// While this is true, further SwitchSceneWithEyeCatch calls are ignored.
    /// </summary>
    static bool m_isLoading = false;


    private static SceneController m_instance;


    public SceneList CurrentScene { get { return m_currentScene; } }
    public static bool IsLoading { get { return m_isLoading; } }

    public static SceneController GetInstance() {
        // Falls back to searching the loaded scene when no instance has been recorded yet.
        if (m_instance == null) {
            m_instance = FindObjectOfType<SceneController>();
        }
        return m_instance;
    }


    /// <summary>
    /// Scene Switch
    /// </summary>
    public void SwitchScene(SceneList to) {
        // Recording the scene and activating the objects first means each SceneInit sees the new
        // CurrentScene and active roots; MainSceneManager's back-key handler checks CurrentScene.
        m_currentScene = to;

        m_MainSceneUIRoot.SetActive(to == SceneList.MainMenu);
        m_SelectionSceneUIRoot.SetActive(to == SceneList.Selection);
        m_InGameSceneUIRoot.SetActive(to == SceneList.InGame);

        m_SelectionSceneManagerParentObject.SetActive(to == SceneList.Selection);
        m_MapCreator.gameObject.SetActive(to == SceneList.InGame);
        m_GameManager.gameObject.SetActive(to == SceneList.InGame);

        switch (to) {
            case SceneList.MainMenu:
                m_MainMenuScene.SceneInit();
                break;
            case SceneList.Selection:
                m_SelectionSceneMainManager.SceneInit();
                break;
            case SceneList.InGame:
                m_GameManager.SceneInit();
                break;
            default:
                break;
        }
    }

    public MapCreator GetMapCreator() {
        return m_MapCreator;
    }

    public void SwitchSceneWithEyeCatch(Transform popupParent, SceneList to, Action endEyeCatchCallback = null) {
        if (m_isLoading) {
            return;
        }
        m_isLoading = true;

        // The actual switch happens inside the popup's callback, partway through the transition
        // rather than immediately.
        var eyeCatchObjClone = IXVIRO.I.PopupEyecatch(popupParent, true, () => { SwitchScene(to); });

        StartCoroutine(WaitEyeCatch(eyeCatchObjClone, endEyeCatchCallback));
    }

    IEnumerator WaitEyeCatch(GameObject obj, Action endEyeCatchCallback) {
        // A destroyed Unity object compares equal to null, so this waits until the eye-catch
        // object is destroyed, then runs the end callback before clearing the loading flag.
        while (obj != null) {
            yield return null;
        }

        if (endEyeCatchCallback != null) {
            endEyeCatchCallback();
        }
        m_isLoading = false;
    }

}
