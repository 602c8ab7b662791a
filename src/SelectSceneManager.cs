/*
 * Runs the chapter and stage selection screen inside the main scene. It builds paged chapter grids
 * (ChapterCount per page, with one difficulty tab per page) or paged stage grids (PageStageCount
 * per page) in coroutines behind a loading overlay, and reuses objects made in earlier builds. The
 * static SelectSceneInfo holds the current chapter id and page indices, and a chapter id of -1
 * means chapter pages are shown. UICenterOnChild callbacks parse page object names into those
 * indices and refresh arrows, dots, tabs, the clear count text and the background. Clicking an
 * open chapter builds its stages, a purchasable chapter offers a buy popup, and a playable stage
 * switches to the game scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelectSceneManager : MainSceneManager.SubSceneManagerBase, MonoBehaviour_Event
{
    /// <summary>
    /// The mode that Update and GoBackButtonClicked branch on; ArrowClicked instead tests whether
    /// SelectSceneInfo.CurrentChapterId is -1.
    /// </summary>
    public enum SelectStatusType
    {
        ChapterSelect = 0,
        StageSelect = 1
    };

    /// <summary>
    /// Stages per stage page; Gift stages, page dots and the filler slot math derive from it, and
    /// PageStageCount / 5 gives the five filler slots per page.
    /// </summary>
    public static readonly int PageStageCount = 25;
    /// <summary>
    /// Chapters per chapter page; Update also uses it to map a chapter id to a background index,
    /// e.g. id 21 gives (21 - 1) / 20 = 1.
    /// </summary>
    static readonly int ChapterCount = 20;

    #region Unity_Connect
    [SerializeField] UITable m_ClearCountTextTable = null;
    [SerializeField] UILabel m_ClearCountText = null;

    [SerializeField] GameObject m_GridBannerPrefab = null;

    [SerializeField] GameObject m_chapterGridPrefab = null;
    [SerializeField] GameObject m_chapterGridItemPrefab = null;

    [SerializeField] GameObject m_stageGridPrefab = null;
    [SerializeField] GameObject m_stageGridItemPrefab = null;

    [SerializeField] Transform m_chapterGridTF = null;
    [SerializeField] Transform m_stageGridTF = null;

    [SerializeField] GameObject m_chapterListObj = null;
    [SerializeField] GameObject m_stageListObj = null;

    [SerializeField] GameObject m_chapterLeftArrowBtn = null;
    [SerializeField] GameObject m_chapterRightArrowBtn = null;

    [SerializeField] GameObject m_stageLeftArrowBtn = null;
    [SerializeField] GameObject m_stageRightArrowBtn = null;

    [SerializeField] UITable m_chapterTabTable = null;

    [SerializeField] UIGrid m_stagePageDotGrid = null;
    [SerializeField] GameObject m_chapterTabPrefab = null;
    [SerializeField] GameObject m_chapterTabLinePrefab = null;

    [SerializeField] UILabel m_selectedChapterText = null;

    [SerializeField] GameObject m_pageDotObjPrefab;
    [SerializeField] GameObject m_fakeStageBtnPrefab;

    [SerializeField] GameObject m_loadingObj = null;

    //Popup
    [SerializeField] Transform m_popupParent = null;
    [SerializeField] GameObject m_shopPopup = null;

    [SerializeField] GameObject m_gotoRankButton;
    #endregion

    SelectStatusType m_nowSelectType;

    MainSceneManager m_mainSceneManager;

    /// <summary>
    /// Chapter buttons keyed by chapter page index, kept across rebuilds so InitChapterButtonList
    /// reinitializes existing buttons instead of instantiating new ones.
    /// </summary>
    Dictionary<int, List<ChapterButton>> m_chapterButtonList = new Dictionary<int, List<ChapterButton>>();
    /// <summary>
    /// One banner per full chapter page, indexed by page and reused when the list is rebuilt.
    /// </summary>
    List<Transform> m_chapterBannerList = new List<Transform>();

    /// <summary>
    /// For each stage page, the five filler transforms made from m_fakeStageBtnPrefab; the third
    /// one holds the banner as its child. They are detached before each rebuild and reinserted into
    /// the pages that fill up.
    /// </summary>
    List<List<Transform>> m_stageBannerObjList = new List<List<Transform>>();
    /// <summary>
    /// Last object reported by the chapter centering callback, so repeated notifications for the
    /// same page are ignored.
    /// </summary>
    GameObject m_lastCenteredChapterObj = null;

    public static SelectSceneManager Instance = null;

    /// <summary>
    /// MainScen 배경 임시 처리 변수
    /// </summary>
    Coroutine m_changeBGCoroutine = null;

    #region Initialize
    /// <summary>
    /// Picks the starting mode from SelectSceneInfo: the stage list is built only when both a
    /// chapter id and a stage page index are set, otherwise the chapter list. initCallback runs
    /// only after the build coroutine finishes and centering has been started.
    /// </summary>
    public override void InitializeManager(MainSceneManager mainScene, Action initCallback)
    {
        Instance = this;

        m_mainSceneManager = mainScene;

        SetClearCountText();

        m_gotoRankButton.SetActive(true);

        // 서버 접속은 되었으나 닉네임 설정 안한 경우는 제외하기 위함
        if (Net_ST.I.IsConnect() && string.IsNullOrEmpty(STD.I.m_myNick))
        {
            m_gotoRankButton.SetActive(false);
        }

        if (SelectSceneInfo.CurrentChapterId != -1 && SelectSceneInfo.CurrentStagePageIndex != -1) //Stage
        {
            m_nowSelectType = SelectStatusType.StageSelect;
            StartCoroutine(InitStageButtonList(() =>
            {
                SetChapter_StageSelectScreen(false);
                // Centering goes through WaitInitAndSetCenter because the UICenterOnChild may not
                // have its scroll view yet right after the grid is built.
                StartCoroutine(WaitInitAndSetCenter(m_stageGridTF.GetComponent<UICenterOnChild>(), m_stageGridTF.GetChild(SelectSceneInfo.CurrentStagePageIndex)));
                ActiveStageSideArrowButtons();

                if (initCallback != null)
                    initCallback();
            }));
        }
        else
        {
            m_nowSelectType = SelectStatusType.ChapterSelect;
            StartCoroutine(InitChapterButtonList(() =>
            {
                SetChapter_StageSelectScreen(true);
                StartCoroutine(WaitInitAndSetCenter(m_chapterGridTF.GetComponent<UICenterOnChild>(), m_chapterGridTF.GetChild(SelectSceneInfo.CurrentChapterPageIndex)));
                ActiveChapterSideArrowButtons();

                if (initCallback != null)
                    initCallback();
            }));
        }
    }

    /// <summary>
    /// 챕터 선택 이니셜라이징
    /// </summary>
    /// <returns></returns>
    IEnumerator InitChapterButtonList(Action callback)
    {
        // Places chapters in sorted id order, filling page firstGridIndex slot by slot
        // (secondGridIndex) and moving to a new page after ChapterCount chapters.
        m_loadingObj.SetActive(true);
        
        List<int> chapterIdList = ChapterList.GetChapterIdList();
        chapterIdList.Sort();

        int chapterCount = chapterIdList.Count;

        // Yields one frame after the loading object is turned on, before the build loop starts.
        yield return null;

        int firstGridIndex = 0;
        int secondGridIndex = 0;

        int lastUncleardChapterIndex = -1;

        for (int i = 0; i < chapterCount; ++i)
        {
            // A page and its tab are created only when no page exists at this index yet. Lines go
            // between tabs, so the tab table's children alternate tab, line, tab, which
            // ActiveChapterSideArrowButtons relies on by stepping two at a time.
            if (m_chapterGridTF.childCount <= firstGridIndex)
            {
                GameObject newGrid = Instantiate(m_chapterGridPrefab, m_chapterGridTF, false);
                // The page is named by its index; the onCenter callback parses this name back into
                // CurrentChapterPageIndex.
                newGrid.name = firstGridIndex.ToString();

                //Tab Init
                if (firstGridIndex > 0)
                    Instantiate(m_chapterTabLinePrefab, m_chapterTabTable.transform, false);

                ChapterTab newTabBtn = Instantiate(m_chapterTabPrefab, m_chapterTabTable.transform, false).GetComponent<ChapterTab>();
                // The tab label comes from the class name of the chapter that starts the page,
                // with its first six characters removed.
                newTabBtn.SetText(ChapterList.ChapterClassToString(ChapterList.GetChapter(chapterIdList[i]).ChapterClass).Remove(0, 6));
                newTabBtn.SetActive(firstGridIndex == 0, true);
                // Clicking the tab passes its page index to ChapterTabClicked.
                newTabBtn.GetComponent<UIMessageEvent>().SetFunc(firstGridIndex, ChapterTabClicked);
            }

            Transform targetList = m_chapterGridTF.GetChild(firstGridIndex);
            ChapterButton chapterButton = null;

            // Reuses the button already at this slot of this page if there is one; otherwise makes
            // sure the page's list exists so a new button can be added.
            if (m_chapterButtonList.ContainsKey(firstGridIndex))
            {
                if (secondGridIndex < m_chapterButtonList[firstGridIndex].Count)
                    chapterButton = m_chapterButtonList[firstGridIndex][secondGridIndex];
            }
            else
            {
                m_chapterButtonList.Add(firstGridIndex, new List<ChapterButton>());
            }

            if (chapterButton == null)
            {
                chapterButton = Instantiate(m_chapterGridItemPrefab, targetList.GetChild(0).GetChild(0), false).GetComponent<ChapterButton>();
                m_chapterButtonList[firstGridIndex].Add(chapterButton);
            }
            chapterButton.InitializeChapterButton(chapterIdList[i], OnChapterClicked, chapterIdList[i]);
            UIDragScrollView tempObj = chapterButton.GetComponent<UIDragScrollView>();
            tempObj.scrollBoth = true;
            tempObj.scrollView = targetList.GetChild(0).GetComponent<UIScrollView>();
            tempObj.subScrollView = m_chapterGridTF.parent.GetComponent<UIScrollView>();
            // Records the slot of the first chapter on this page whose clear count is below its
            // stage total. For example, if slots 0 to 6 are fully cleared and slot 7 is not, the
            // banner later becomes sibling 7.
            if (lastUncleardChapterIndex == -1)
            {
                int clearCount = PlayerInfo.GetClearCount(chapterIdList[i]);

                if (clearCount < ChapterList.GetChapter(chapterIdList[i]).AllStageCount)
                    lastUncleardChapterIndex = secondGridIndex;
            }

            ++secondGridIndex;
            // When a page reaches ChapterCount chapters, its banner is created or reused and moved
            // to the recorded slot, or to slot 0 when every chapter on the page is cleared; the
            // counters then reset for the next page.
            if (secondGridIndex >= ChapterCount)
            {
                if (lastUncleardChapterIndex == -1)
                    lastUncleardChapterIndex = 0;

                Transform bannerRootObj = null;
                if (m_chapterBannerList.Count <= firstGridIndex)
                {
                    bannerRootObj = Instantiate(m_GridBannerPrefab, targetList.GetChild(0).GetChild(0), false).transform;
                    m_chapterBannerList.Add(bannerRootObj);
                }
                else
                {
                    bannerRootObj = m_chapterBannerList[firstGridIndex];
                }
                
                if (bannerRootObj != null)
                    bannerRootObj.SetSiblingIndex(lastUncleardChapterIndex);

                lastUncleardChapterIndex = -1;
                secondGridIndex = 0;

                ++firstGridIndex;
            }

            // The page's second child is wired to scroll both the page's inner list and the outer
            // page scroll view; this runs for each chapter, on the page that chapter went into.
            tempObj = targetList.GetChild(1).GetComponent<UIDragScrollView>();
            tempObj.scrollBoth = true;
            tempObj.scrollView = targetList.GetChild(0).GetComponent<UIScrollView>();
            tempObj.subScrollView = m_chapterGridTF.parent.GetComponent<UIScrollView>();

            targetList.GetChild(0).GetChild(0).GetComponent<UITable>().Reposition();
        }

        // Reposition After Init Grid
        yield return null;

        // Grid and tab repositioning happen one frame after the children are created.
        m_chapterGridTF.GetComponent<UIGrid>().Reposition();
        m_chapterTabTable.Reposition();

        m_ClearCountTextTable.gameObject.SetActive(true);

        // Falls back to the first page when no chapter page was remembered.
        if (SelectSceneInfo.CurrentChapterPageIndex == -1)
            SelectSceneInfo.CurrentChapterPageIndex = 0;

        ActiveChapterSideArrowButtons();

        // Assigning onCenter replaces any earlier handler, so rebuilding does not stack callbacks;
        // TryParse writes the page index straight into SelectSceneInfo.
        m_chapterGridTF.GetComponent<UICenterOnChild>().onCenter = (GameObject centeredObject) =>
        {
            if (m_lastCenteredChapterObj == centeredObject)
                return;
            m_lastCenteredChapterObj = centeredObject;
            if (int.TryParse(centeredObject.name, out SelectSceneInfo.CurrentChapterPageIndex))
                ActiveChapterSideArrowButtons();
            else
                Debug.LogError("currentPageError!");
        };

        yield return null;

        // Forces a garbage collection before the loading overlay is hidden and the callback runs.
        GC.Collect();
        
        m_loadingObj.SetActive(false);

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Polls once per frame until the UICenterOnChild reports a scroll view, then centers on the
    /// target page.
    /// </summary>
    IEnumerator WaitInitAndSetCenter(UICenterOnChild targetScript, Transform targetObj)
    {
        while (targetScript.HasScrollView == false)
            yield return null;

        targetScript.CenterOn(targetObj);
    }

    /// <summary>
    /// 챕터 선택에서 좌우 화살표 키 활성화 여부
    /// </summary>
    public void ActiveChapterSideArrowButtons()
    {
        // Arrow visibility depends only on the page index against the page count, e.g. with 4
        // pages and index 3 only the left arrow shows; the page's button texts, the clear count
        // text, the background and the tabs are refreshed as well.
        m_chapterLeftArrowBtn.SetActive(SelectSceneInfo.CurrentChapterPageIndex > 0);
        m_chapterRightArrowBtn.SetActive(SelectSceneInfo.CurrentChapterPageIndex < m_chapterGridTF.childCount - 1);

        if (m_chapterButtonList.ContainsKey(SelectSceneInfo.CurrentChapterPageIndex))
        {
            m_chapterButtonList[SelectSceneInfo.CurrentChapterPageIndex].ForEach((ChapterButton button) =>
            {
                button.RefreshString();
            });
        }

        // The page index is passed as the class number, so the text shows one class's totals when
        // the index equals a ChapterClassType value.
        SetClearCountText(SelectSceneInfo.CurrentChapterPageIndex);

        // Only one background blend runs at a time; a page change stops the running one before
        // starting the next.
        if (m_changeBGCoroutine != null)
            StopCoroutine(m_changeBGCoroutine);
        m_changeBGCoroutine = StartCoroutine(ChangeBackGround(SelectSceneInfo.CurrentChapterPageIndex));

        // Chapter Tab Active (난이도별 접기 펼치기) 탭 라벨 사이에 line이 있기에 하나 건너뛰어 탭 라벨 찾도록 처리
        Transform tabRoot = m_chapterTabTable.transform;

        int tabCount = tabRoot.childCount;
        for (int i = 0, tabIndex = 0; i < tabCount; i += 2, ++tabIndex)
        {
            // tabIndex counts tabs only, skipping the lines; the second argument is true only for
            // the last child.
            tabRoot.GetChild(i).GetComponent<ChapterTab>().ChangeActive(tabIndex == SelectSceneInfo.CurrentChapterPageIndex, i + 1 == tabCount);
        }
    }
    
    /// <summary>
    /// Shows "cleared/total" either for all chapters (-1, with a fixed total) or for one
    /// ChapterClassType, summing over its chapters. Negative clear counts add 0 while their stage
    /// totals still count, and a value matching no case leaves "0/0".
    /// </summary>
    public void SetClearCountText(int classNum = -1)
    {
        int totalClearCount = 0;
        int clearCount = 0;

        switch (classNum)
        {
            case -1:
                clearCount = PlayerInfo.AllClearCount;
                totalClearCount = 8000;
                break;

            case (int)ChapterClassType.Basic:
                {
                    var chapterList = ChapterList.GetChapterByClassType(ChapterClassType.Basic);
                    foreach (var chapterInfo in chapterList)
                    {
                        int tempClearCount = PlayerInfo.GetClearCount(chapterInfo.Id);
                        clearCount += tempClearCount >= 0 ? tempClearCount : 0;
                        totalClearCount += chapterInfo.AllStageCount;
                    }
                }
                break;

            case (int)ChapterClassType.Difficult:
                {
                    var chapterList = ChapterList.GetChapterByClassType(ChapterClassType.Difficult);
                    foreach (var chapterInfo in chapterList)
                    {
                        int tempClearCount = PlayerInfo.GetClearCount(chapterInfo.Id);
                        clearCount += tempClearCount >= 0 ? tempClearCount : 0;
                        totalClearCount += chapterInfo.AllStageCount;
                    }
                }
                break;

            case (int)ChapterClassType.Expert:
                {
                    var chapterList = ChapterList.GetChapterByClassType(ChapterClassType.Expert);
                    foreach (var chapterInfo in chapterList)
                    {
                        int tempClearCount = PlayerInfo.GetClearCount(chapterInfo.Id);
                        clearCount += tempClearCount >= 0 ? tempClearCount : 0;
                        totalClearCount += chapterInfo.AllStageCount;
                    }
                }
                break;

            case (int)ChapterClassType.Challenge:
                {
                    var chapterList = ChapterList.GetChapterByClassType(ChapterClassType.Challenge);
                    foreach (var chapterInfo in chapterList)
                    {
                        int tempClearCount = PlayerInfo.GetClearCount(chapterInfo.Id);
                        clearCount += tempClearCount >= 0 ? tempClearCount : 0;
                        totalClearCount += chapterInfo.AllStageCount;
                    }
                }
                break;
        }

        m_ClearCountText.text = clearCount + "/" + totalClearCount;
    }
    #endregion

    #region StageSelect
    /// <summary>
    /// 스테이지 선택화면 초기화
    /// </summary>
    /// <returns></returns>
    IEnumerator InitStageButtonList(Action callback)
    {
        // Builds the stage pages for SelectSceneInfo.CurrentChapterId: PageStageCount buttons per
        // page plus five filler slots with a banner on each full page, reusing objects from
        // earlier builds and adding only what is missing.
        m_loadingObj.SetActive(true);

        // Chapter Data Load
        ChapterList.Chapter chapterInfo = ChapterList.GetChapter(SelectSceneInfo.CurrentChapterId);
        int clearCount = PlayerInfo.GetClearCount(SelectSceneInfo.CurrentChapterId);

        int firstGridIndex = 0;
        int secondGridIndex = 0;

        // Row of five at which the fillers are inserted on every full page. For example,
        // clearCount 12 gives (13 % 25) / 5 = 2, so the fillers start at sibling index 10.
        int bannerInsertItemIndex = ((clearCount + 1) % PageStageCount) / 5;

        // BannerPool 정리
        for (int rootGridIndex = 0; rootGridIndex < m_stageBannerObjList.Count; ++rootGridIndex)
        {
            // Before rebuilding, every banner is hidden and all fillers are detached from their
            // pages, so stage button sibling indices start from 0 again.
            m_stageBannerObjList[rootGridIndex][2].GetChild(0).gameObject.SetActive(false);

            for (int bannerCount = 0; bannerCount < 5; ++bannerCount)
                m_stageBannerObjList[rootGridIndex][bannerCount].SetParent(null, true);
        }

        for (int i = 0; i < chapterInfo.AllStageCount; ++i)
        {
            if (m_stageGridTF.childCount <= firstGridIndex)
            {
                GameObject newGrid = Instantiate(m_stageGridPrefab, m_stageGridTF, false);
                newGrid.name = firstGridIndex.ToString();

                // Page Dot Init
                Instantiate(m_pageDotObjPrefab, m_stagePageDotGrid.transform, false);
            }

            Transform targetList = m_stageGridTF.GetChild(firstGridIndex);

            // Stage Button Init
            if (targetList.GetChild(1).childCount <= secondGridIndex)
                Instantiate(m_stageGridItemPrefab, targetList.GetChild(1), false);

            StageButton stageButton = targetList.GetChild(1).GetChild(secondGridIndex).GetComponent<StageButton>();

            // Stage Init
            StageButton.StageOpenState stageOpenType = StageButton.StageOpenState.Locked;
            // The zero-based index is compared to the clear count. With clearCount 3, indices 0 to
            // 2 are cleared, 3 is the next playable stage and 4 onward stay locked.
            if (i < clearCount)
                stageOpenType = StageButton.StageOpenState.Cleard;
            else if (i == clearCount)
                stageOpenType = StageButton.StageOpenState.Normal;

            StageButton.StageType stageType = StageButton.StageType.Normal;
            // The chapter's last stage is Final even when it ends a page; every other 25th stage
            // is Gift.
            if (i + 1 >= chapterInfo.AllStageCount)
                stageType = StageButton.StageType.Final;
            else if ((i + 1) % PageStageCount == 0)
                stageType = StageButton.StageType.Gift;

            stageButton.InitializeStageButton(SelectSceneInfo.CurrentChapterId, i + 1, stageOpenType, stageType, OnStageClicked, i);
            if (stageType == StageButton.StageType.Final)
                stageButton.SetStageRewardText(chapterInfo.ChapterClearReward);

            ++secondGridIndex;
            // A full page gets its filler group, created once per page index, reinserted; each
            // filler goes to the same sibling index, so the five end up as one consecutive run
            // there.
            if (secondGridIndex >= PageStageCount)
            {
                if (m_stageBannerObjList.Count <= firstGridIndex)
                {
                    List<Transform> bannerList = new List<Transform>();
                    for (int fake = 0; fake < PageStageCount / 5; ++fake)
                        bannerList.Add(Instantiate(m_fakeStageBtnPrefab, targetList.GetChild(1), false).transform);

                    GameObject bannerObj = Instantiate(m_GridBannerPrefab, bannerList[2], false);
                    bannerObj.SetActive(false);

                    m_stageBannerObjList.Add(bannerList);
                }

                for (int i2 = 0; i2 < (PageStageCount / 5); ++i2)
                {
                    Transform localTransform = m_stageBannerObjList[firstGridIndex][i2];
                    localTransform.SetParent(targetList.GetChild(1), true);
                    localTransform.SetSiblingIndex(bannerInsertItemIndex * 5);
                }

                secondGridIndex = 0;
                ++firstGridIndex;
            }
        }

        // Reposition After Init Grid
        yield return null;

        m_stageGridTF.GetComponent<UIGrid>().Reposition();
        m_stagePageDotGrid.Reposition();

        m_ClearCountTextTable.gameObject.SetActive(false);

        // The starting page holds the next playable stage; when all stages are cleared the
        // division lands one past the last page and is stepped back. For example, with 50 stages,
        // clearCount 30 gives page 1 and clearCount 50 gives 2, then 1.
        SelectSceneInfo.CurrentStagePageIndex = clearCount / PageStageCount;
        if (clearCount >= chapterInfo.AllStageCount)
            --SelectSceneInfo.CurrentStagePageIndex;

        ActiveStageSideArrowButtons();

        UICenterOnChild centerOnChild = m_stageGridTF.GetComponent<UICenterOnChild>();
        centerOnChild.BlockStartReposition();
        // Parses the centered page's name into CurrentStagePageIndex and refreshes arrows and
        // dots.
        centerOnChild.onCenter = (GameObject centeredObject) =>
        {
            if (int.TryParse(centeredObject.name, out SelectSceneInfo.CurrentStagePageIndex))
                ActiveStageSideArrowButtons();
            else
                Debug.LogError("currentPageError!");
        };

        yield return null;

        GC.Collect();

        m_loadingObj.SetActive(false);

        if (callback != null)
            callback();

        // After the callback shows the stage list, one more frame passes before each filled page's
        // table is repositioned with its fillers and its banner is shown again.
        yield return null;

        for (int rootGridIndex = 0; rootGridIndex < m_stageBannerObjList.Count; ++rootGridIndex)
        {
            m_stageGridTF.GetChild(rootGridIndex).GetChild(1).GetComponent<UITable>().Reposition();
            m_stageBannerObjList[rootGridIndex][2].GetChild(0).gameObject.SetActive(true);
        }
    }

    public void ActiveStageSideArrowButtons()
    {
        // Arrows and page dot colors follow CurrentStagePageIndex; only the dot at that index gets
        // the active color.
        m_stageLeftArrowBtn.SetActive(SelectSceneInfo.CurrentStagePageIndex > 0);
        m_stageRightArrowBtn.SetActive(SelectSceneInfo.CurrentStagePageIndex < m_stageGridTF.childCount - 1);

        Transform pageDotRoot = m_stagePageDotGrid.transform;
        int pageCount = pageDotRoot.childCount;
        for (int i = 0; i < pageCount; ++i)
            pageDotRoot.GetChild(i).GetComponent<UISprite>().color = (i == SelectSceneInfo.CurrentStagePageIndex) ? GlobalDefine.PageDot_Active : GlobalDefine.PageDot_Deactive;
    }
    #endregion

    /// <summary>
    /// Shows exactly one of the two lists.
    /// </summary>
    public void SetChapter_StageSelectScreen(bool isSelectingChapter)
    {
        m_chapterListObj.SetActive(isSelectingChapter);
        m_stageListObj.SetActive(!isSelectingChapter);
    }

    public void OnChapterClicked(ChapterButton btn)
    {
        // A clear count of 0 or more marks the chapter as open: it becomes the current chapter,
        // the title is set, and the stage list is built and then centered. Otherwise, a chapter
        // with OpenType 2 offers the buy popup.
        ChapterList.Chapter currentinfo = ChapterList.GetChapter(btn.m_Index);
        if (PlayerInfo.GetClearCount(btn.m_Index) >= 0)
        {
            SelectSceneInfo.CurrentChapterId = btn.m_Index;

            GameInfo.CurrentChapter = currentinfo;

            m_nowSelectType = SelectStatusType.StageSelect;

            string tempString = currentinfo.ChapterName;
            // The part of the name before the first space is translated and the rest is appended
            // unchanged.
            string tempString_first = tempString.Substring(0, tempString.IndexOf(" "));
            m_selectedChapterText.text = IXVIRO.I.Trans(tempString_first);

            if (tempString.Length >= (tempString.IndexOf(" ") + 1))
            {
                string tempString_second = tempString.Substring(tempString.IndexOf(" ") + 1);

                m_selectedChapterText.text += (" " + tempString_second);
            }

            StartCoroutine(InitStageButtonList(() =>
            {
                SetChapter_StageSelectScreen(false);
                StartCoroutine(WaitInitAndSetCenter(m_stageGridTF.GetComponent<UICenterOnChild>(), m_stageGridTF.GetChild(SelectSceneInfo.CurrentStagePageIndex)));
            }));
        }
        else if (currentinfo.OpenType == 2)
        {
            ChapterBuyPopup.OpenChapterBuyPopup(m_popupParent, currentinfo.ChapterName, currentinfo.OpenPrice, (bool res) =>
            {
                if (res)
                {
                    // On purchase, the local clear count is set to 0, then the gem total minus the
                    // price and the serialized chapter info go out in one save; the button
                    // refreshes right away, without waiting for the save callback.
                    if (Net_ST.I.INVEN_GEM >= currentinfo.OpenPrice)
                    {
                        m_loadingObj.SetActive(true);

                        PlayerInfo.SetClearCount(btn.m_Index, 0);

                        // 스토리 정보 서버 revision
                        Dictionary<string, string> dicPush = new Dictionary<string, string>();
                        dicPush.Add("gem", ((int)Net_ST.I.INVEN_GEM - currentinfo.OpenPrice).ToString());
                        dicPush.Add("chapter_info", PlayerInfo.ToJsonString());
                        StartCoroutine(Net_ST.I.OFF_Save(dicPush, () =>
                        {
                            IXVIRO.I.PopupOk(this, m_popupParent.transform, IXVIRO.I.Trans("패키지 구매"), IXVIRO.I.Trans("성공"), null, null);
                        }, false));

                        btn.UpdateButton(btn.m_Index);

                        m_loadingObj.SetActive(false);
                    }
                    else
                    {
                        // When gems are short, the popup reports back to CallBack with this key,
                        // which opens the shop popup.
                        IXVIRO.I.PopupYesNo(this, m_popupParent.transform, IXVIRO.I.Trans("별 부족"), IXVIRO.I.Trans("상점으로 이동하시겠습니까?"), "CallBack", "ok_상점이동");
                    }
                }
            });
        }
    }

    public void OnStageClicked(int param)
    {
        // param is the zero-based stage index, so only cleared stages and the next one pass; the
        // stage number is stored one-based.
        if (param <= PlayerInfo.GetClearCount(GameInfo.CurrentChapter.Id))
        {
            m_loadingObj.SetActive(true);
            GameInfo.CurrentPlayGameType = GameInfo.GamePlayType.NormalGame;
            GameInfo.CurrentStageNum = param + 1;
            GameInfo.CurrentBaseData = GameInfo.CurrentChapter.GetMapData(param);
            SceneController.GetInstance().SwitchSceneWithEyeCatch(m_popupParent, SceneController.SceneList.InGame);
        }
    }

    public void LeftArrowClicked()
    {
        ArrowClicked(true);
    }

    public void RightArrowClicked()
    {
        ArrowClicked(false);
    }

    /// <summary>
    /// The mode is inferred from CurrentChapterId, where -1 means chapter pages; the index is
    /// clamped to existing pages and then centered.
    /// </summary>
    public void ArrowClicked(bool isLeft)
    {
        if (SelectSceneInfo.CurrentChapterId == -1)
        {
            if (isLeft && SelectSceneInfo.CurrentChapterPageIndex > 0)
                --SelectSceneInfo.CurrentChapterPageIndex;
            else if (!isLeft && SelectSceneInfo.CurrentChapterPageIndex < m_chapterGridTF.childCount - 1)
                ++SelectSceneInfo.CurrentChapterPageIndex;

        }
        else
        {
            if (isLeft && SelectSceneInfo.CurrentStagePageIndex > 0)
                --SelectSceneInfo.CurrentStagePageIndex;
            else if (!isLeft && SelectSceneInfo.CurrentStagePageIndex < m_stageGridTF.childCount - 1)
                ++SelectSceneInfo.CurrentStagePageIndex;
        }

        SetCenterOn(SelectSceneInfo.CurrentChapterId == -1);
    }

    /// <summary>
    /// An index of -1 keeps the stored page index; otherwise the index is stored first, then the
    /// grid centers on that page.
    /// </summary>
    protected void SetCenterOn(bool isSetChapter, int index = -1)
    {
        if (isSetChapter)
        {
            if (index != -1)
                SelectSceneInfo.CurrentChapterPageIndex = index;

            m_chapterGridTF.GetComponent<UICenterOnChild>().CenterOn(m_chapterGridTF.GetChild(SelectSceneInfo.CurrentChapterPageIndex));
        }
        else
        {
            if (index != -1)
                SelectSceneInfo.CurrentStagePageIndex = index;

            m_stageGridTF.GetComponent<UICenterOnChild>().CenterOn(m_stageGridTF.GetChild(SelectSceneInfo.CurrentStagePageIndex));
        }
    }

    public void ChapterTabClicked(int index)
    {
        SetCenterOn(true, index);
    }

    /// <summary>
    /// From stages, the chapter id is cleared and the chapter list rebuilt, with the mode switched
    /// in the callback; from chapters, it returns to the main page.
    /// </summary>
    public override void GoBackButtonClicked()
    {
        switch (m_nowSelectType)
        {
            case SelectStatusType.StageSelect:
                {
                    SelectSceneInfo.CurrentChapterId = -1;

                    StartCoroutine(InitChapterButtonList(() =>
                    {
                        m_nowSelectType = SelectStatusType.ChapterSelect;
                        SetChapter_StageSelectScreen(true);
                    }));
                }
                break;
            default: // Chapter
                {
                    m_mainSceneManager.GotoMainPage();
                }
                break;
        }
    }

    public void StopLoading()
    {
        m_loadingObj.SetActive(false);
    }

    /// <summary>
    /// Acts only while the select type is chapter and stage selection. Chapter mode repositions the
    /// clear count table every frame; stage mode pins the background to the chapter's page index,
    /// (id - 1) / ChapterCount.
    /// </summary>
    void Update()
    {
        if (SelectSceneInfo.CurrentSelectType != SelectSceneInfo.SelectType.SelectChapterStage)
            return;

        switch (m_nowSelectType)
        {
            case SelectStatusType.ChapterSelect:
                {
                    m_ClearCountTextTable.Reposition();
                }
                break;
            case SelectStatusType.StageSelect:
                {
                    m_mainSceneManager.m_BackGroundObject.SetBackground((SelectSceneInfo.CurrentChapterId - 1) / ChapterCount);
                }
                break;
        }
    }

    // 연출 없이 카메라 이동 사용할 때만 사용할 수 있는 함수
    /// <summary>
    /// MainScene 배경 치우는 임시 코드 추 후 연출 없는 코드를 사용할 때는 반복문 제거 필요
    /// </summary>
    /// <param name="idx"> 바뀔 배경 인덱스 </param>
    /// <returns></returns>
    IEnumerator ChangeBackGround(int idx)
    {
        // The static background index is updated at once, then the old and new backgrounds blend
        // over 0.33 seconds using elapsed / target as the ratio; the loop exits before the ratio
        // reaches 1, and the final SetBackground applies the new index fully.
        int lastBGIdx = SceneMain.m_BackgroundIndex;
        SceneMain.m_BackgroundIndex = idx;

        float nowTime = 0;
        float targetTime = 0.33f;
        while (nowTime < targetTime)
        {
            nowTime += Time.deltaTime;
            if (nowTime >= targetTime) break;

            m_mainSceneManager.m_BackGroundObject.ChangeValueBackground(lastBGIdx, idx, nowTime / targetTime);

            yield return null;
        }

        m_mainSceneManager.m_BackGroundObject.SetBackground(SceneMain.m_BackgroundIndex);

        // Clearing the handle lets ActiveChapterSideArrowButtons tell that no blend is running.
        m_changeBGCoroutine = null;
    }

    /// <summary>
    /// Resets every remembered chapter and stage position to -1 so a later return starts from
    /// chapter selection, then switches to the Selection scene in ranking mode.
    /// </summary>
    public void GoToRankGame()
    {
        SelectSceneInfo.CurrentChapterPageIndex = -1;
        SelectSceneInfo.CurrentChapterId = -1;
        SelectSceneInfo.CurrentStagePageIndex = -1;
        SelectSceneInfo.CurrentSelectType = SelectSceneInfo.SelectType.Ranking;
        SceneController.GetInstance().SwitchSceneWithEyeCatch(m_popupParent, SceneController.SceneList.Selection);
    }

    public override void OpenStarShop()
    {
        m_mainSceneManager.OpenShopPopup();
    }

    /// <summary>
    /// Navigates back only when no popup is open under the popup parent, and returns true either
    /// way.
    /// </summary>
    public override bool OnBackKey()
    {
        if (m_popupParent.childCount <= 0)
        {
            GoBackButtonClicked();
        }

        return true;
    }

    public void CallBack(string _type)
    {
        // The callback string is split on '|' and only its first part is matched.
        string[] Temp_Str = _type.Split('|');
        Debug.Log("CallBack: " + _type);
        switch (Temp_Str[0])
        {
            case "ok_상점이동":
                Make_Popup(m_shopPopup, false);
                break;
        }

    }
    public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
    {
    }

    /// <summary>
    /// Instantiates and activates the prefab, parents it under the popup parent and copies that
    /// parent's local scale.
    /// </summary>
    GameObject Make_Popup(GameObject _Prefab, bool _isMust = false)
    {
        GameObject temp = GameObject.Instantiate(_Prefab);
        temp.SetActive(true);
        temp.transform.parent = m_popupParent.transform;
        temp.transform.localScale = m_popupParent.transform.localScale;
        return temp;
    }
}
