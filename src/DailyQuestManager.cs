/*
 * Fills four daily quest items at initialization and starts the chosen quest. Each item's mode
 * comes from the player's clear count and the quest's CanPlayTime. Its click leads to DoQuest,
 * which writes the quest setup into GameInfo and switches to the in-game scene. Back and shop
 * actions go to the MainSceneManager stored by InitializeManager, so that method must run first.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class DailyQuestManager : MainSceneManager.SubSceneManagerBase
{
    [SerializeField]
    private Transform m_PopupParent;

    [SerializeField]
    private List<GameObject> m_DailyQuestObjList = new List<GameObject>() { };

    [SerializeField]
    private GameObject tempLoadingObj;

    private MainSceneManager m_mainSceneManager;

    public override void InitializeManager(MainSceneManager mainScene, Action initCallback)
    {
        tempLoadingObj.SetActive(false);
        m_mainSceneManager = mainScene;

        // The slot count is fixed at four, so m_DailyQuestObjList needs at least four entries;
        // slot i shows quest info id i+1.
        for (int i = 0; i < 4; ++i)
        {
            var questItem = m_DailyQuestObjList[i].GetComponent<DailyQuestItem>();
            var daiilyQuestData = DailyQuestInfoList.GetInfo(i + 1);
            questItem.SetInitializeItem(i, daiilyQuestData.QuestName, i+1);
            // The lock check comes before the time check: with AllClearCount 3 and OpenPrice 10
            // the item shows "Clear Stage : 3/10" even if CanPlayTime has already passed.
            if (PlayerInfo.AllClearCount < daiilyQuestData.OpenPrice)
            {
                questItem.SetUnlockMode("Clear Stage : " + PlayerInfo.AllClearCount + "/" + daiilyQuestData.OpenPrice);
            }
            else if (daiilyQuestData.CanPlayTime > DateTime.Now)
            {
                questItem.SetWaitMode();
            }
            else
            {
                questItem.SetNormalMode(null);
            }

            // The click passes the zero-based slot index, and DoQuest adds one to turn it back
            // into the quest info id.
            questItem.GetComponent<UIMessageEvent>().SetFunc(i, DailyQuestClicked);
        }

        if (initCallback != null)
        {
            initCallback();
        }
    }

    public void DailyQuestClicked(int index)
    {
        StartCoroutine(DoQuest(index));
    }

    IEnumerator DoQuest(int index)
    {
        tempLoadingObj.SetActive(true);

        // Waiting one frame lets the loading object appear before the scene setup work runs.
        yield return null;

        var questInfo = DailyQuestInfoList.GetInfo(index + 1);

        GameInfo.CurrentPlayGameType = GameInfo.GamePlayType.DailyQuest;
        GameInfo.DailyRewardCount = index + 1;
        // The out arguments write the chosen map data and stage number straight into the GameInfo
        // static fields.
        ChapterList.GetRandomMapDataByClassType(ChapterList.StringToChapterClass(questInfo.QuestClass), out GameInfo.CurrentBaseData, out GameInfo.CurrentStageNum);
        GameInfo.DailyQuestId = index + 1;

        SceneController.GetInstance().SwitchSceneWithEyeCatch(m_PopupParent.transform, SceneController.SceneList.InGame, null);
    }



    public override void GoBackButtonClicked()
    {
        m_mainSceneManager.GotoMainPage();
    }

    public override void OpenStarShop()
    {
        m_mainSceneManager.OpenShopPopup();
    }

    public override bool OnBackKey()
    {
        GoBackButtonClicked();
        return true;
    }
}
