/*
 * Runs the selection screen, which shows one of three sub-screens (chapter/stage selection, daily
 * quests or ranking) picked by SelectSceneInfo.CurrentSelectType. SceneController calls SceneInit
 * when it switches to the Selection scene. InitScreen then toggles the panels and hands
 * initialization to the matching SubSceneManagerBase, passing this manager in so the sub-screen
 * can call GotoMainPage or OpenShopPopup back. The back key, back button and shop button are all
 * routed by the same select type to the active sub-manager. Popups and the eye-catch transition
 * are parented under m_PopupParent, and its child count decides whether the back key may open the
 * return-to-main popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static G.Ads;

public class MainSceneManager : MonoBehaviour, SceneController.ISceneHandler {
    
    /// <summary>
    /// Contract for each sub-screen manager, so this class can dispatch to it without knowing its
    /// concrete type. InitializeManager is expected to invoke initCallback once it is ready.
    /// OnBackKey returns true when it handled the key itself, which suppresses the default pause
    /// popup here.
    /// </summary>
    public abstract class SubSceneManagerBase : MonoBehaviour { 
        public abstract void InitializeManager(MainSceneManager mainScene, Action initCallback);
        public abstract void GoBackButtonClicked();
        public abstract void OpenStarShop();
        public abstract bool OnBackKey();
    }

    #region Object

    // BackGround
    public BackgroundObj m_BackGroundObject;

    // Panels.
    [SerializeField]
    GameObject m_SelectPanel;
    [SerializeField]
    SelectSceneManager m_SelectSceneManager;


    [SerializeField]
    GameObject m_DailyQuestPanel;
    [SerializeField]
    DailyQuestManager m_DailyQuestManager;

    [SerializeField]
    GameObject m_RankingPanel;
    [SerializeField]
    RankingManager m_RankingManager;

    // Popups.
    [SerializeField]
    GameObject m_PopupParent;
    [SerializeField]
    GameObject m_ShopPopupPrefab;

    [SerializeField]
    UILabel m_starCountText;
    [SerializeField]
    GameObject m_ClearCountObj;

    [SerializeField]
    GameObject m_StarCounter;

    #endregion

    /// <summary>
    /// Set by GotoMainPage and cleared only when the eye-catch transition ends, so DoBackButton
    /// ignores presses while the scene is being left.
    /// </summary>
    bool blockButton = false;
    /// <summary>
    /// Non-null while an interstitial ad coroutine is running, so OnAppPause never starts a second
    /// one on top of it.
    /// </summary>
    protected Coroutine m_pauseAdShowCoroutine = null;

    private void Start() {

        m_BackGroundObject.InitializeBackground(SceneController.SceneList.MainMenu);
    }

    #region SceneHandler

    public void SceneInit() {

        InitScreen(() => {
            Debug.Log ("SceneInitEnd");
        });


        // Removing every listener first leaves only this scene's handler on the global back-key
        // event, so handlers registered by a previously active scene no longer fire.
        GlobalInputManager.BackKeyEvent.RemoveAllListeners();
        GlobalInputManager.BackKeyEvent.AddListener(OnBackKeyClicked);

        IXVIRO.I.PopupEyecatch(m_PopupParent.transform, false);
    }

    protected void OnBackKeyClicked() {
        bool isPossibleBack = false;

        // The back key does nothing unless the Selection scene is the current one.
        if (SceneController.GetInstance().CurrentScene != SceneController.SceneList.Selection) {
            return;
        }

        switch (SelectSceneInfo.CurrentSelectType) {
            case SelectSceneInfo.SelectType.SelectChapterStage:
                isPossibleBack = m_SelectSceneManager.OnBackKey();
                break;
            case SelectSceneInfo.SelectType.DailyQuest:
                isPossibleBack = m_DailyQuestManager.OnBackKey();
                break;
            case SelectSceneInfo.SelectType.Ranking:
                isPossibleBack = m_RankingManager.OnBackKey();
                break;
            default:
                break;
        }
        // A sub-manager that consumed the key ends handling here. The ranking sub-manager always
        // returns true, so from the ranking screen the pause popup is never reached.
        if (isPossibleBack) {
            return;
        }

        // The confirmation popup opens only when nothing is already parented under m_PopupParent,
        // so repeated presses do not stack popups. The "CallBack" argument and the last token
        // match the method and case handled in CallBack below.
        if (m_PopupParent.transform.childCount == 0)
        {
            GameObject popupCustom = IXVIRO.I.PopupGotoMain(this, m_PopupParent.transform, IXVIRO.I.Trans("일시 정지"), IXVIRO.I.Trans("게임 초기화면으로 이동합니다."), "CallBack", "ok_메인화면");
            popupCustom.transform.parent = m_PopupParent.transform;
            return;
        }
        
    }

    protected void OnAppPause()
    {
        if (m_pauseAdShowCoroutine == null)
        {
            m_pauseAdShowCoroutine = StartCoroutine(ShowAd());
        }
    }

    protected IEnumerator ShowAd()
    {
        // Waits for the interstitial coroutine to finish, then clears the handle so a later pause
        // can show another ad.
        yield return StartCoroutine(InterstitialAd.ProcessShow("전면광고"));
        Debug.Log("광고Showed");
        m_pauseAdShowCoroutine = null;
    }

    /// <summary>
    /// 刷新屏幕
    /// </summary>
    private void Update() {
        // Runs every frame, so the label also picks up gem changes made elsewhere, such as the
        // ranking reward adding to INVEN_GEM.
        m_starCountText.text = Net_ST.I.INVEN_GEM.ToString();
        if (SelectSceneInfo.CurrentSelectType != SelectSceneInfo.SelectType.SelectChapterStage) {
            SceneMain.MakeBackGroundColorLoop(m_BackGroundObject);
        }
    }

    public void CallBack(string _type)
    {
        Debug.Log("CallBack: " + _type);
        // Only the first '|'-separated part is matched, so a token with an extra "|suffix" still
        // leads to the main menu.
        string[] _split = _type.Split('|');

        switch (_split[0])
        {
            case "ok_메인화면":
                SceneController.GetInstance().SwitchSceneWithEyeCatch(m_PopupParent.transform, SceneController.SceneList.MainMenu);
                break;
        }
    }

    /// <summary>
    /// 初始化Screen
    /// </summary>
    public void InitScreen(Action initCallback)
    {
        // Each panel is active only for its own select type, and the star counter is hidden only
        // for Ranking. An unlisted type shows no panel and falls through the switch below, so
        // initCallback is never invoked.
        m_ClearCountObj.SetActive(SelectSceneInfo.CurrentSelectType == SelectSceneInfo.SelectType.SelectChapterStage);

        m_SelectPanel.SetActive(SelectSceneInfo.CurrentSelectType == SelectSceneInfo.SelectType.SelectChapterStage);
        m_DailyQuestPanel.SetActive(SelectSceneInfo.CurrentSelectType == SelectSceneInfo.SelectType.DailyQuest);
        m_RankingPanel.SetActive(SelectSceneInfo.CurrentSelectType == SelectSceneInfo.SelectType.Ranking);
        m_StarCounter.SetActive(SelectSceneInfo.CurrentSelectType != SelectSceneInfo.SelectType.Ranking);

        switch (SelectSceneInfo.CurrentSelectType) {
            case SelectSceneInfo.SelectType.SelectChapterStage:
                m_SelectSceneManager.InitializeManager(this, initCallback);
                break;
            case SelectSceneInfo.SelectType.DailyQuest:
                m_DailyQuestManager.InitializeManager(this, initCallback);
                break;
            case SelectSceneInfo.SelectType.Ranking:
                m_RankingManager.InitializeManager(this, initCallback);
                break;
            default:
                break;
        }
    }

    #endregion

    #region ButtonEventFunc

    public void DoBackButton() { 
        if (blockButton) {
            return;
        }

        switch (SelectSceneInfo.CurrentSelectType) {
            case SelectSceneInfo.SelectType.SelectChapterStage:
                m_SelectSceneManager.GoBackButtonClicked();
                break;
            case SelectSceneInfo.SelectType.DailyQuest:
                m_DailyQuestManager.GoBackButtonClicked();
                break;
            case SelectSceneInfo.SelectType.Ranking:
                m_RankingManager.GoBackButtonClicked();
                break;
            default:
                break;
        }
    }

    public void GotoMainPage() {
        // Blocks DoBackButton until the transition's end callback runs. If a transition is already
        // loading, SwitchSceneWithEyeCatch returns early and that callback never fires.
        blockButton = true;
        SceneController.GetInstance().SwitchSceneWithEyeCatch(m_PopupParent.transform, SceneController.SceneList.MainMenu, () => {
            blockButton = false;
        });
    }

    public void OpenShopClicked()
    {
        // The shop request goes through the sub-manager rather than straight to OpenShopPopup; the
        // ranking sub-manager simply calls OpenShopPopup back on this class.
        switch (SelectSceneInfo.CurrentSelectType) {
            case SelectSceneInfo.SelectType.SelectChapterStage:
                m_SelectSceneManager.OpenStarShop();
                break;
            case SelectSceneInfo.SelectType.DailyQuest:
                m_DailyQuestManager.OpenStarShop();
                break;
            case SelectSceneInfo.SelectType.Ranking:
                m_RankingManager.OpenStarShop();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Starショップ表示
    /// </summary>
    public void OpenShopPopup()
    {
        Make_Popup(m_ShopPopupPrefab);
    }

    #endregion


    private GameObject Make_Popup(GameObject _Prefab)
    {
        // The clone is parented without keeping its world position, forced active whatever the
        // prefab's own state is, and given the parent's local scale.
        GameObject OBJ = Instantiate(_Prefab, m_PopupParent.transform, false);
        OBJ.SetActive(true);
        OBJ.transform.localScale = m_PopupParent.transform.localScale;
        return OBJ;
    }
}
