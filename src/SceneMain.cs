/*
 * Runs the main lobby scene as a state machine. SetState enters a UI_STATE and starts whatever
 * coroutine or popup that state needs, while Update re-polls the states that wait on a popup and
 * halts all progress whenever m_PopupParent has any child. From CREATED the flow goes through
 * policy consent, social or quick login, join and account linking, then GET_DATA, which loads the
 * locally saved player data, starts the counter coroutines and ends in READY_TOUCH. Button
 * handlers act only in READY_TOUCH and switch to WAIT_BUTTON before leaving the scene, and popups
 * report their results as tag strings to CallBack. Network replies are read as token streams from
 * Net_ST queues.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;

public class SceneMain : MonoBehaviour, MonoBehaviour_Event
{
	#region Public var
	/// <summary>
	/// Order matters: Check_Online and Update test CHECK_POLICY &lt; state &lt; GET_DATA. The
	/// states from CHECK_NOTICE through CHECK_ATTENDANCE therefore form the online login range, and
	/// inserting or moving members changes which states fall back to GET_DATA when offline.
	/// </summary>
	public enum UI_STATE
	{
		CREATED,
		CHECK_POLICY,
		CHECK_NOTICE,					// 공지사항 팝업
		CHECK_LOGIN_SOCIAL,
		CHECK_JOIN,
		CHECK_LOGIN,
		CHECK_SOCIAL,
		CHECK_OTHRTGAME,					// 타사게임 광고
		CHECK_ATTENDANCE,				// 출석부
		GET_DATA,						// 오프데이터 정보 갱신
		CALL_GACHA_DETAIL,				// 뽑기로 가기위한
		WAIT_BUTTON,					// 버튼을 누르면 해당 겍체의 팝업으로 가기위한
		READY_TOUCH,					// 버튼을 누를수 있는 상태	
	}
	/// <summary>
	/// Current lobby state; write it through SetState so the offline check and the entry action
	/// run. SceneInit is the exception: it resets the state to CREATED directly so the next Update
	/// restarts the chain.
	/// </summary>
	public UI_STATE m_UI_SATATE = UI_STATE.CREATED;

	public enum TYPE_MEDIA
	{
		NONE,
		FACEBOOK,
		YOUTUBE,
	}
	/// <summary>
	/// Which media link icon is showing; it is NONE only until the first Click_Media call picks one
	/// at random.
	/// </summary>
	public TYPE_MEDIA m_MEDIA = TYPE_MEDIA.NONE;

	/// <summary>
	/// Every popup is instantiated under this object. Its child count is the lobby's 'a popup is
	/// open' test, used by Update, Make_Popup and the back-button handling.
	/// </summary>
	public GameObject m_PopupParent;
	public GameObject m_PopupAttendance;					// 출석부
	public GameObject m_PopupInven;							// 인벤토리
	public GameObject m_PopupShop;							// 상점
	public GameObject m_PopupCoupon;						// 쿠폰
	public GameObject m_PopupGacha;							// 가챠
	public GameObject m_PopupRanking;						// 순위
	public GameObject m_PopupLeaveAccount;					// 계정탈퇴
	public GameObject m_PopupMail;							// 메일
	public GameObject m_PopupBigBanner;						// 대형공지
	public GameObject m_PopupOption;						// 옵션
	public GameObject m_PopupPolicy;						// 약관 관련
	public GameObject m_PopupTutorial;                      // 튜토리얼
	public GameObject m_PopupFiveStar;						// 별점평가
	public GameObject m_PopupSocial;						// 소셜
	public GameObject m_Eyecatch;							// 눈가림
	public GameObject m_MoneyPanel;
	public GameObject m_top_message;						// 메뉴 알림

	public GUITexture m_flag;
	public UILabel m_nickname;
	public UILabel m_MailCount;
	public UILabel m_stage_now;
	public UILabel m_rank_now;
	public GameObject m_Gem;
	public FbNativeAdCoverNgui FbNativeAdCover;
	#endregion

	#region private var
	/// <summary>
	/// Connection state seen in the previous Update. Starting at false makes an already-online
	/// first frame count as a reconnect, which has an effect only in READY_TOUCH.
	/// </summary>
	private bool m_lastConnectState = false;
	[SerializeField] private BackgroundObj m_backgroundObj;
	[SerializeField] private GameObject m_dailyQuestCounter;
	[SerializeField] private GameObject m_achiCounter;
	[SerializeField] private UITable m_StageClearCountTable;
	[SerializeField] private UITable m_RankTextTable;

	public  GameObject m_Media_FB;
	public  GameObject m_Media_YT;

	public AF_SPRITE_ANI m_RewardBox_Time;
	public AF_SPRITE_ANI m_RewardBox_Per;

	private UISprite m_mainTitleObj;
	/// <summary>
	/// Static, so the background cycle position and elapsed time carry over when the scene is
	/// loaded again; Start re-randomizes only the index.
	/// </summary>
	public static int m_BackgroundIndex = 0;
	public static float m_BackgroundCountTime = 0;

	/// <summary>
	/// Static guard so the lobby music is started only once per run of the app, not on every load
	/// of this scene.
	/// </summary>
	private static bool playBGM = false;

	/// <summary>
	/// Last rank written to m_rank_now. The -1 start makes the first Update write the label, unless
	/// the rank is also -1.
	/// </summary>
	private int m_rank = -1;

	/// <summary>
	/// Handles of running counter coroutines, kept so a new start can stop the previous run instead
	/// of running two at once.
	/// </summary>
	private Coroutine m_setClearCountCoroutine = null;
	private Coroutine m_dailyQuestCounterCoroutine = null;
	#endregion

	#region Init
	/// <summary>
	/// Connects, registers this scene for server alerts and clears the policy view state so
	/// Show_Policy decides again. It then caches scene objects found by name and hands off to
	/// SceneInit; the state machine itself starts from the next Update.
	/// </summary>
	void Start()
	{
		G.Init();
		Net_ST.I.Connect(true, this);                           // 네트워크 연결하고	
		Net_ST.I.Regist_AlertForm(this);						// 서버로부터 오는 편지를 받을 클래스 이벤트 등록
		STD.I.m_isView_MainPolicy = VIEW_STATE.NONE;			// 로비에선 약관 공지 팝업을 보여주고

		// These objects are found by their exact scene names, so renaming them makes these lookups
		// fail.
		m_mainTitleObj = GameObject.Find("Ani_타이틀").GetComponent<UISprite>();
		m_RewardBox_Time = GameObject.Find("Button_무료상자_시간제").GetComponent<AF_SPRITE_ANI>();
		
		m_stage_now.text = STD.I.PLAYING_STAGE;

		// Random.Range with int bounds excludes the maximum, so the starting index is 0 to 3,
		// matching the four-step cycle in MakeBackGroundColorLoop.
		m_BackgroundIndex = UnityEngine.Random.Range(0, 4);
		m_backgroundObj.InitializeBackground(0);

		// With m_MEDIA still NONE, this first Click_Media call only picks a random icon and opens
		// no link.
		if(G.BuildSettings.PublisherType != PublisherType.Norlavik)
			Click_Media();

		if (!playBGM)
		{
			playBGM = true;
			PlayBGM();
		}

		G.Ads.BannerAd.Start();

		SceneInit();
	}


	public void SceneInit()
	{
		// The IndexOf test keeps the suffix from being appended again when SceneInit runs more
		// than once; a sprite name X becomes X_jp once and then stays that way.
		if(Net_ST.I.m_LANG == "ja" && m_mainTitleObj.spriteName.IndexOf("_jp") == -1)
		{
			m_mainTitleObj.spriteName += "_jp";
			m_mainTitleObj.MakePixelPerfect();
		}

		m_UI_SATATE		= UI_STATE.CREATED;														// 씬 기본 상태로 초기화

		IXVIRO.I.PopupEyecatch				(m_PopupParent.transform, false);						// 눈가림 제거
	}


    protected void PlayBGM()
    {
        List<SoundList> playBGMs = new List<SoundList>
        {
            SoundList.Sound_BGM_MainScene_01,
            SoundList.Sound_BGM_MainScene_02
        };
        // Range(0, 2) yields 0 or 1, so the two lobby tracks play in either order with even odds.
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            playBGMs.Reverse();
        }
        SoundManager.PlayBGMs(playBGMs);
    }

	#endregion


	#region Counter
	/// <summary>
	/// Restarting stops any earlier run first, so only one coroutine repositions the table at a
	/// time.
	/// </summary>
	public void SetClearCount(int count)
	{
		if (m_setClearCountCoroutine != null)	StopCoroutine(m_setClearCountCoroutine);

		m_setClearCountCoroutine = StartCoroutine(SetClearCountCoroutine(count));
	}

	IEnumerator SetClearCountCoroutine(int count)
	{
		// The label shows progress out of a fixed 8000; for example, 125 gives '125/8000'.
		m_stage_now.text = count+"/8000";

		const float CountTime	= 0.5f;

		float now				= 0;

		// The table is laid out again on every frame for roughly 0.5 s after the text changes.
		while (now <= CountTime)
		{
			now += Time.deltaTime;																// 시간을 누적 시키고

			m_StageClearCountTable.Reposition();												// 테이블 오브젝트 재정립

			yield return null;
		}

		m_setClearCountCoroutine = null;
	}
	#endregion


	#region Event - MONOBEHAVIOUR_EVENT
	// OXO : MONOBEHAVIOUR_EVENT
	public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
	{
		// Server messages arrive here. Admin-mail replies show a result popup, and SERVER_ALERT
		// replays the top banner with the alert text and returns. The three login-flow codes are
		// ignored here; Check_Login_Social, Check_Social and SetNickName_Coroutine check them in
		// their own reply queues. Every other message goes to the shared default handler.
		switch (_msg_type)
		{
			case MSG_TYPE.MAIL_ADMIN:
			{
										switch (_msg.NextToken())
										{
											case "ok":			IXVIRO.I.PopupOk(this, m_PopupParent.transform, "문의메일 발송성공", "빠른시일내 답변 드리겠습니다.");		break;
											default:			IXVIRO.I.PopupOk(this, m_PopupParent.transform, "메일발송 실패", "서버에 문의 메일이 설정되어있지 않습니다.");	break;
										}
			}break;
			case MSG_TYPE.SERVER_ALERT:
			{
										  // Calling PlayForward, then ResetToBeginning, then
										  // Play(true) restarts the slide-in from its start even
										  // if a previous alert is still moving.
										  m_top_message.GetComponent<TweenPosition>().PlayForward();
										  m_top_message.GetComponent<TweenPosition>().ResetToBeginning();
										  m_top_message.GetComponent<TweenPosition>().Play(true);
										  m_top_message.transform.Find("Label").GetComponent<UILabel>().text = _msg.NextToken();

			}return;



			case MSG_TYPE.SERVER_MSG_NOT_FOUND_ID:
			case MSG_TYPE.SERVER_MSG_LOG_OUT_FIRST:
			case MSG_TYPE.SERVER_MSG_ALREADY_USE_VAL:
				break;

			default:
			{
					   IXVIRO.I.Default_Event(this, m_PopupParent.transform, _msg_type, _msg);
			}break;
		}
	}

	// OXO : CallBack_ON
	public void CallBack(string _type)
	{
		// Popup buttons report back with a tag string, and only the part before the first '|'
		// picks the action. The suggestion and nickname cases take everything after that first '|'
		// as their payload, so a payload may itself contain '|'. Unknown tags do nothing.
		Debug.Log("CallBack: " + _type);

		if (string.IsNullOrEmpty(_type) == true)		return;
		string[] _result = _type.Split('|');
		switch (_result[0])
		{
			case "ok_별점평가":
				
				Application.OpenURL(G.BuildSettings.PatchUrl_GOOGLE);

				break;
			case "ok_추천게임창닫음":
			{
										STD.I.m_isView_MainOthergame	= VIEW_STATE.OPENED;
			}break;
			case "ok_튜토리얼종료":
			{
									  SelectSceneInfo.CurrentSelectType = SelectSceneInfo.SelectType.SelectChapterStage;
									  // Switches to the selection scene on the chapter/stage tab;
									  // the completion lambda puts this scene back into
									  // READY_TOUCH.
									  SceneController.GetInstance().SwitchSceneWithEyeCatch(m_PopupParent.transform, SceneController.SceneList.Selection, () => SetState(UI_STATE.READY_TOUCH));
			}break;
			case "ok_게임종료":
			{
									// Ends the network session before quitting the application.
									Net_ST.I.Exit();
									Application.Quit();
			}break;
			case "ok_게임종료취소":
			{
			}break;
			case "ok_로고로이동":
			{
									SceneManager.LoadScene("CiScene");
			}break;
			case "ok_탈퇴한다":
			{
									Make_Popup(m_PopupLeaveAccount);
			}break;
			case "ok_문의한다":
			{
			}break;
			case "ok_건의한다":
			{
										 // For example, 'ok_건의한다|too hard|help' gives the content
										 // 'too hard|help'.
										 var fisrt		= _type.IndexOf('|');								// 첫번째 '|' 을 찾고
										 var _content	= _type.Substring(fisrt + 1);						// 앞서 찾은 인덱스 부터 끝까지 잘라온다 (내용만 추출됨)
										 Debug.Log("내용전달 : " + _content);
										 Net_ST.I.Call_MailAdmin(this, "건의합니다", _content, "신고");

			}break;
			case "ok_닉네임변경":
			{
										 var fisrt		= _type.IndexOf('|');								// 첫번째 '|' 을 찾고
										 var _nick		= _type.Substring(fisrt + 1);						// 앞서 찾은 인덱스 부터 끝까지 잘라온다 (내용만 추출됨)

										 // SetNickName_Coroutine validates and sends the new
										 // nickname, and it calls GotoRankingScene only when the
										 // server accepts it.
										 StartCoroutine(SetNickName_Coroutine(_nick, GotoRankingScene));

			}break;
			// Reopens the nickname prompt, whose confirm tag 'ok_닉네임변경' leads to the case above.
			// Every rejection in SetNickName_Coroutine comes back here, so the prompt repeats
			// until a name is accepted.
			case "ok_닉네임입력":
			{
										// 순위전 입장시 검색되는 닉이 없을경우 다시 창을 띄우는 일.
										IXVIRO.I.PopupText(this,
												   m_PopupParent.transform,
												   "CallBack",
												   "ok_닉네임변경",
												   IXVIRO.I.Trans("닉네임 설정"),
												   string.Empty,
												   IXVIRO.I.Trans("닉네임 설정") + IXVIRO.I.Trans("(2~8 글자)"),
												   false);

			}break;
			case "ok_약관동의":
			{
									  // Recording both the view state and MAINMENU_POLICY lets
									  // Show_Policy move on without the popup on its next poll.
									  STD.I.m_isView_MainPolicy = VIEW_STATE.OPENED;
									  STD.I.MAINMENU_POLICY = true;

			}break;
			case "ok_약관거부":
			{
									  // A refusal leads through a notice to 'ok_로고로이동', which
									  // loads CiScene.
									  IXVIRO.I.PopupOk(this,
												  m_PopupParent.transform,
												  "게임진행 안내",
												  "약관 동의가 필요합니다.\r\n게임을 종료합니다.",
												  "CallBack",
												  "ok_로고로이동");
									  STD.I.m_isView_MainPolicy = VIEW_STATE.NONE;

			}break;
			case "ok_전면팝업종료":
			{
									  // Setting a popup's view state to OPENED is what lets
									  // Update's polling in Show_BigBanner, Show_Othergame and
									  // Show_Attendence move to the next state once the popup is
									  // gone.
									  STD.I.m_isView_MainNotice = VIEW_STATE.OPENED;
			}break;
			case "ok_출석보상팝업종료":
			{
										  // Stores today's date as text under ATTENDANCE_DATE
										  // before marking attendance as seen.
										  Net_ST.I.SAVETEXT("ATTENDANCE_DATE", DateTime.Now.Date.ToString());
										  STD.I.m_isView_MainAttendance = VIEW_STATE.OPENED;
			}break;
			case "ok_내부오퍼월팝업종료":
			{
											STD.I.m_isView_MainOthergame = VIEW_STATE.OPENED;
			}break;
			case "ok_소셜로그인시도":
			{
										// Restarts the login chain after Check_Social has saved
										// the newly linked social pair, so Check_Login_Social logs
										// in with it.
										SetState(UI_STATE.CHECK_LOGIN_SOCIAL);
			}break;
		}
	}
	#endregion




	#region STATE


	// OXO : State
	void SetState(UI_STATE _satate)
	{
		// Sets the state, lets Check_Online redirect to GET_DATA when offline in the login range,
		// then runs the entry action. Several states chain straight on by calling SetState again.
		// CHECK_NOTICE goes to CHECK_LOGIN_SOCIAL, and CHECK_OTHRTGAME goes through
		// CHECK_ATTENDANCE to GET_DATA, all within one call.
		m_UI_SATATE = _satate;
		Check_Online();

		if (Debug.isDebugBuild == true)
		{
			IXVIRO.I.ShowToast(m_UI_SATATE.ToString(), string.Empty);
		}


		switch (m_UI_SATATE)
		{
			// <-------------------------- 기본......................................
			case UI_STATE.CREATED:
			{
			}break;
			case UI_STATE.CHECK_POLICY:
			{
			}break;
			case UI_STATE.CHECK_NOTICE:
			{
										  SetState(UI_STATE.CHECK_LOGIN_SOCIAL);
			}break;
			case UI_STATE.CHECK_LOGIN_SOCIAL:
			{
												// The login states start coroutines that call
												// SetState themselves when they finish, so their
												// entries return at once and Update has nothing to
												// poll for them.
												StartCoroutine(Check_Login_Social());
			}break;
			case UI_STATE.CHECK_JOIN:
			{
										StartCoroutine(Login_Fix_SeverChanger());
			}break;
			case UI_STATE.CHECK_LOGIN:
			{
										 StartCoroutine(Check_Login());
			}break;
			case UI_STATE.CHECK_SOCIAL:
			{
										  StartCoroutine(Check_Social());
			}break;
            case UI_STATE.CHECK_OTHRTGAME:
            {
                SetState(UI_STATE.CHECK_ATTENDANCE);
            }
            break;
			case UI_STATE.CHECK_ATTENDANCE:
			{
											  SetState(UI_STATE.GET_DATA);
			}break;
			case UI_STATE.READY_TOUCH:
			{
			}break;
			case UI_STATE.GET_DATA:
			{
									  // GET_DATA reloads the locally saved data first. Only in the
									  // load callback are the counters refreshed and READY_TOUCH
									  // entered, so the buttons stay locked until the data is in.
									  Show_OffLine_GET(() =>
									  {
														// 모든 정보는 읽어왔을때

														//RefreshClearStage
														SetClearCount(PlayerInfo.AllClearCount);

														// 일일퀘스트 카운터
														if (m_dailyQuestCounterCoroutine != null)	StopCoroutine(m_dailyQuestCounterCoroutine);
														// Stopped and restarted so that re-entering GET_DATA
														// never leaves two endless once-a-second counters
														// running.
														m_dailyQuestCounterCoroutine = StartCoroutine(DailyQuestCounterSet());

														// 일주일마다 별주기 계산
														StartCoroutine(WeekAttendCheck());

														// 랭크 표시
														StartCoroutine(RankCounterSet());

														SetState(UI_STATE.READY_TOUCH);			// < ==================== 터치 시작
									  });


									// 백그라운드로 최신화는 미리 해두면된다(즉, 실패해도 된다)
									StartCoroutine(Get_AdShow_Value());							// 광고표시 정보 받아오기


									// After ten cleared stages the rating prompt is shown once.
									// The GIVE_ME_FIVE_STAR flag is saved as 'true' as soon as the
									// prompt appears, whatever the player answers.
									if (PlayerInfo.AllClearCount >= 10)
									{
										if (Net_ST.I.LOADTEXT("GIVE_ME_FIVE_STAR", "false") == "false")
										{
											IXVIRO.I.PopupYesNo(this, m_PopupParent.transform, "별점 평가", "고객님의 따듯한 평가는\n저희에게 큰 응원이됩니다.", "CallBack", "ok_별점평가");
											Net_ST.I.SAVETEXT("GIVE_ME_FIVE_STAR", "true");
										}
									}




			}break;
			default:
			{
			}break;
		}
	}

#region 기본 연결 관련 루틴
	/// <summary>
	/// Join path: waits for the local data load, quick-joins, then uploads the local gem, hint and
	/// progress through OFF_Save. It moves on only after that save finishes: to CHECK_LOGIN if the
	/// join succeeded, or straight to GET_DATA if it did not.
	/// </summary>
	IEnumerator Login_Fix_SeverChanger()
	{
		bool wait					= false;
		Show_OffLine_GET(()=>
		{
							wait	= true;					// 게임정보 다 읽어올때까지 대기
		});
		while (wait == false)		yield return null;
		//--------------------------------------------------------------------------------



		Net_Result result			= null;
		// The join result is kept so the branch after the save can read it.
		yield return StartCoroutine(Net_ST.I.QUICK_JOIN((res) => result = res));						// 빠른가입후
		



		Dictionary<string, string> _data = new Dictionary<string, string>();
		_data.Add("gem",				Net_ST.I.INVEN_GEM.ToString());
		_data.Add("hint",				Net_ST.I.INVEN_HINT.ToString());
		_data.Add("chapter_info",	PlayerInfo.ToJsonString());
		_data.Add("dailyQuest_info",	DailyQuestInfoList.ToJsonString());
		_data.Add("stage_info",		StageInfo.ToJsonString());					// 서버정보로 오프정보도 고쳐준다.
		
		
		// The next state is entered only from the save callback, after the upload has completed.
		StartCoroutine(Net_ST.I.OFF_Save(_data, () =>											// 유저 정보를 저장시도
		{
			// OXO : 유저 생성 후 데이터 동기화
			SetState(result.IsSuccess? UI_STATE.CHECK_LOGIN : UI_STATE.GET_DATA);
		}));
	}




	// OXO : 네트워크 연결 관련
	void Check_Online()
	{
		// Only the login range, CHECK_NOTICE to CHECK_ATTENDANCE in enum order, is checked. There
		// a lost connection abandons the login flow and falls back to the locally saved data.
		if (UI_STATE.CHECK_POLICY < m_UI_SATATE && m_UI_SATATE < UI_STATE.GET_DATA)
		{
			if (Net_ST.I.IsConnect() == false)
			{
				if (UnityEngine.Debug.isDebugBuild == true)
				{
					IXVIRO.I.ShowToast("[오프라인 감지] GET_DATA 상태로 변환", string.Empty);
				}
				SetState(UI_STATE.GET_DATA);
			}
		}
	}

	void Update()
	{
		// Detects an offline-to-online edge. In READY_TOUCH with no queued login message, it
		// reruns the login chain and returns; the new connection state is recorded first so the
		// same edge is not handled again next frame. With a queued login message, it only
		// refreshes the money.
		bool _connect = Net_ST.I.IsConnect();
		if (_connect == true && m_lastConnectState == false)
		{
			if (m_UI_SATATE == UI_STATE.READY_TOUCH)
			{
				if (string.IsNullOrEmpty(Net_ST.I.m_Q_LoginMsg) == true)			// 접속중, 예약된 로그인이 없을때
				{
					m_lastConnectState = _connect;
					SetState(UI_STATE.CHECK_LOGIN_SOCIAL);
					return;
				}
				else 
				{
					Net_ST.I.Call_InvenMoney(null);									// 보유 재화 갱신
				}
			}
		}
		m_lastConnectState = _connect;


		// 배경 이펙트
		MakeBackGroundColorLoop(m_backgroundObj);

		

		#region 순위 표시기
		// Ordinal suffix: a last digit of 1, 2 or 3 gives st, nd or rd, but 11 to 13 in the last
		// two digits stay th. For example, 22 gives '22nd', 112 gives '112th' and 101 gives
		// '101st'.
		if (m_rank != STD.I.PLAYING_RANK)
		{
			string _rank_suffix = "th";
			m_rank = STD.I.PLAYING_RANK;

			if (m_rank % 10 == 1) _rank_suffix = "st";
			if (m_rank % 10 == 2) _rank_suffix = "nd";
			if (m_rank % 10 == 3) _rank_suffix = "rd";

			if (m_rank % 100 == 11 || m_rank % 100 == 12 || m_rank % 100 == 13) _rank_suffix = "th";

			m_rank_now.text = m_rank + _rank_suffix;
		}
		#endregion


		// While any popup is open the state machine pauses. Popups that advance the flow do so by
		// setting a view state, which the polling below reads once they close.
		if (m_PopupParent.transform.childCount != 0) return;										// 팝업창이 열린 상태에선	일단 정지



		// Polls the same offline fallback every frame, so a connection lost while a login
		// coroutine is waiting on a reply still moves the lobby to GET_DATA.
		if (UI_STATE.CHECK_POLICY < m_UI_SATATE && m_UI_SATATE < UI_STATE.GET_DATA)
		{
			if (Net_ST.I.IsConnect() == false)
			{
				if (UnityEngine.Debug.isDebugBuild == true)
				{
					IXVIRO.I.ShowToast("[오프라인 감지] GET_DATA 상태로 변환", string.Empty);
				}
				SetState(UI_STATE.GET_DATA);
			}
		}




		// OXO : State Update
		switch (m_UI_SATATE)
		{
			// Update's part of the machine: CREATED advances on the first frame with no popup
			// open. The popup-driven states call their Show_ method every frame until it changes
			// the state. CALL_GACHA_DETAIL returns to READY_TOUCH on the next free frame.
			case UI_STATE.CREATED:
			{
				SetState(UI_STATE.CHECK_POLICY);
			}break;
			case UI_STATE.CHECK_POLICY:
			{
				Show_Policy();
			}break;
			case UI_STATE.CHECK_NOTICE:
			{
				Show_BigBanner();
			}break;
			case UI_STATE.CHECK_LOGIN_SOCIAL:
			{
            }
            break;
			case UI_STATE.CHECK_JOIN:
			{
			}break;
			case UI_STATE.CHECK_LOGIN:
			{
			}break;
			case UI_STATE.CHECK_SOCIAL:
			{
			}break;
			case UI_STATE.CHECK_OTHRTGAME:
			{
				Show_Othergame();
			}break;
			case UI_STATE.CHECK_ATTENDANCE:
			{
				Show_Attendence();
			}break;
			case UI_STATE.CALL_GACHA_DETAIL:
			{
				SetState(UI_STATE.READY_TOUCH);
			}break;
			case UI_STATE.READY_TOUCH:
			{
			}break;
			default:
			{
			}break;
		}




		// The back button asks to quit only while the lobby is idle in READY_TOUCH.
		if (m_UI_SATATE == UI_STATE.READY_TOUCH)											// << TOUCH  READY  상태에서만...
		{
			if (IXVIRO.I.Is_PRESS_BACK(this) == true)															// 백버튼 눌렀을때
			{
				if (UnityEngine.Debug.isDebugBuild == true)
				{
					for (int i = 0; i < m_PopupParent.transform.childCount; i++)
					{
						IXVIRO.I.ShowToast(i + " : " + m_PopupParent.transform.GetChild(i).name, string.Empty);
					}
				}

				if (m_PopupParent.transform.childCount == 0)
				{
					IXVIRO.I.PopupExit(this, m_PopupParent.transform, "게임 종료", "게임을 종료 하시겠습니까?", "CallBack", "ok_게임종료", "CallBack", "ok_게임종료취소");
				}
			}
		}






		// 닉네임 갱신
		if (STD.I.m_myNick != m_nickname.text)
		{
			m_nickname.enabled	= false;
			m_nickname.text = STD.I.m_myNick;
			m_nickname.enabled	= true;
		}
		
	}

	/// <summary>
	/// Cycles four backgrounds, five seconds each, blending from the current index to the next with
	/// weight time*0.2, which runs from 0 to 1. For example, index 3 at 4.9 s blends 3 into 0 at
	/// 0.98. After 0.2 s more the time is 5.1, so 5 is subtracted and the index wraps to 0, giving
	/// a blend of 0 into 1 at 0.02.
	/// </summary>
	public static void MakeBackGroundColorLoop(BackgroundObj obj)
	{
		m_BackgroundCountTime += Time.deltaTime;
		if (m_BackgroundCountTime >= 5f)
		{
			m_BackgroundCountTime -= 5f;
			m_BackgroundIndex++;
			if (m_BackgroundIndex >= 4) m_BackgroundIndex -= 4;
		}
		obj.ChangeValueBackground(m_BackgroundIndex, m_BackgroundIndex + 1 < 4 ? m_BackgroundIndex + 1 : 0, m_BackgroundCountTime * 0.2f);
	}

	/// <summary>
	/// Asks for the public value 'banner_time' and expects the key echoed back, followed by
	/// 'round:second'; for example, '3:60' sets Public_Ad_Round to 3 and Public_Ad_Second to 60. A
	/// network error leaves the globals as they were, and a malformed value is caught and only
	/// logged.
	/// </summary>
	IEnumerator Get_AdShow_Value()
	{
		Net_ST.QueueObj _result = new Net_ST.QueueObj();
		Net_ST.I.Call_PublicValue(this, "banner_time");
		yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result, MSG_TYPE.PUBLIC_VALUE));
		try
		{
			if (_result.IsError == Net_ST.ERROR_TYPE.NONE)			// 네트워크 에러가 아니라면
			{
				if (_result.m_msg_receive.NextToken().Equals("banner_time"))
				{
					string[] prop = _result.m_msg_receive.NextToken().Split(':');
					GlobalDefine.Public_Ad_Round = int.Parse(prop[0]);
					GlobalDefine.Public_Ad_Second = int.Parse(prop[1]);
				}
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Ad : " + e.Message);
		}
	}
	#endregion



	// OXO : Check_Login
	IEnumerator Check_Login_Social()
	{
		#region Check_Login_Social
		// Reads the saved social account. If none is saved but a guest LOGIN_UID is, it goes
		// straight to CHECK_LOGIN. Otherwise it signs in to Google on Android or Game Center on
		// iOS and saves the platform id. With still no social type the flow goes to CHECK_LOGIN;
		// with one, it logs in to the server socially.
		string _s_type = Net_ST.I.LOADTEXT("SOCIAL_TYPE", string.Empty);
		string _s_id = Net_ST.I.LOADTEXT("SOCIAL_ID", string.Empty);


		if (string.IsNullOrEmpty(_s_type) == true)
		{
			{
				string _uid = Net_ST.I.LOADTEXT("LOGIN_UID", string.Empty);
				if(string.IsNullOrEmpty(_uid) == false)
				{
					//소셜로컬과비교하여 계정 변경체크 - 이콜루틴은 자동 동기화하는것이 아니라, 단순히 로그인 할때 다른 계정이 연결되어있을때 경고만 날려준다
					//여기에 소셜로컬이 비어있다는 것은 이 경고를 우회하기위해
					//의도적으로 로컬을 비우고 조인시도 하여 제한을 우회 시도하는 경우일수 있다
					//지금 이 루프는
					//로그인 넘어가서 게스트계정으로 로그인. 하지만 소셜을 계속 검색함.
					Debug.LogWarning("Check_Login_Social 진행중에 소셜이 빈값이라 조인하려했지만 게스트계정이발견되어 로그인으로 이동");
					SetState(UI_STATE.CHECK_LOGIN);
					yield break;
				}
			}

			switch (Application.platform)
			{

				case RuntimePlatform.Android:
					{
						if (G.Platform.IsAuth(ServiceType.Google) == false)
						{
							yield return StartCoroutine(ProcessStartAuth(ServiceType.Google, (result) =>
							{
								Debug.Log("구글 로그인:" + result.IsSuccess);
							}));
						}

						if (G.Platform.IsAuth(ServiceType.Google))
						{
							SocialInfo info = new SocialInfo();
							yield return StartCoroutine(G.Platform.ProcessGetSocialInfo(ServiceType.Google, info));

							// The pair is saved only when the id is non-empty, so a lookup that
							// returns no id never writes an empty pair.
							if (_s_id != info.Id)
							{
								_s_type = "google";
								_s_id = info.Id;

								if (string.IsNullOrEmpty(_s_type) == false && string.IsNullOrEmpty(_s_id) == false)
								{
									Net_ST.I.SAVETEXT("SOCIAL_TYPE", _s_type);
									Net_ST.I.SAVETEXT("SOCIAL_ID", _s_id);
								}
							}
						}
					}
					break;

				case RuntimePlatform.IPhonePlayer:
					{
						if (G.Platform.IsAuth(ServiceType.GameCenter) == false)
						{
							yield return StartCoroutine(ProcessStartAuth(ServiceType.GameCenter, (result) =>
							{
								Debug.Log("게임센터 로그인:" + result.IsSuccess);
							}));
						}

						if (G.Platform.IsAuth(ServiceType.GameCenter))
						{
							SocialInfo info = new SocialInfo();
							yield return StartCoroutine(G.Platform.ProcessGetSocialInfo(ServiceType.GameCenter, info));

							if (_s_id != info.Id)
							{
								_s_type = "gamecenter";
								_s_id = info.Id;

								if (string.IsNullOrEmpty(_s_type) == false && string.IsNullOrEmpty(_s_id) == false)
								{
									Net_ST.I.SAVETEXT("SOCIAL_TYPE", _s_type);
									Net_ST.I.SAVETEXT("SOCIAL_ID", _s_id);
								}
							}
						}
					}
					break;
			}
		}
		

		if (string.IsNullOrEmpty(_s_type) == true)
		{
			SetState(UI_STATE.CHECK_LOGIN);
			yield break;
		}



			// The build kind sent with the login depends only on the runtime platform; the editor
			// and all other platforms report 'pc_web'.
			string _apkType = string.Empty;
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					_apkType = "android_free";
					break;
				case RuntimePlatform.IPhonePlayer:
					_apkType = "ios_free";
					break;
				default:
					_apkType = "pc_web";
					break;
			}

			Net_ST.QueueObj _result = new Net_ST.QueueObj();
			ScriptNet _sender = new ScriptNet();
			Net_ST.I.Call_SocialLogin(_sender, _s_type, _s_id, string.Empty, _apkType);
			yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sender, _result, MSG_TYPE.NONE));

			if (_result.IsError != Net_ST.ERROR_TYPE.NONE)
			{
				// An account unknown to the server clears the saved social pair and falls back to
				// Check_Login, which quick-logs in or joins. Any other error restarts the game
				// through 'ok_로고로이동'.
				if (_result.m_netType == MSG_TYPE.SERVER_MSG_NOT_FOUND_ID)
				{
					if (UnityEngine.Debug.isDebugBuild == true)
					{
						IXVIRO.I.ShowToast("네트워크 에러 Check_Login  - 소셜정보가 있지만 서버에는 없으므로 소셜정보를지운다", string.Empty);
					}
					Net_ST.I.SAVETEXT("SOCIAL_TYPE", string.Empty);
					Net_ST.I.SAVETEXT("SOCIAL_ID", string.Empty);
					StartCoroutine(Check_Login());
					yield break;
				}
				Debug.LogError("네트워크 에러 Check_Login_2: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
				IXVIRO.I.Default_Event(this, m_PopupParent.transform, _result.m_netType, _result.m_msg_receive);
				IXVIRO.I.PopupOk(this, m_PopupParent.transform, "소셜 로그인 실패", "게임을 재시작 합니다.", "CallBack", "ok_로고로이동");
				yield break;
			}

			Debug.Log("로그인 - " + _result.m_msg_receive.GetText());


			// The reply is a token list. Four tokens are skipped to reach the nickname and six
			// more to reach the new-mail count, so any change to the reply layout must change
			// these counts.
			_result.m_msg_receive.Skip(4);							    // 닉 id (or)없음 위치로 
			STD.I.m_myNick = _result.m_msg_receive.NextToken();			// 유저 id (or)없음 가져오기
			

			_result.m_msg_receive.Skip(6);
			STD.I.m_myNewMail = _result.m_msg_receive.NextToken();		// 새우편알림 개수 가져오기


			// A non-empty nickname is also saved locally, and the flow waits for that save before
			// entering CHECK_OTHRTGAME.
			if(string.IsNullOrEmpty(STD.I.m_myNick) == false)
			{
				Dictionary<string, string> _data = new Dictionary<string, string>();
				_data.Add("nick", STD.I.m_myNick);
				yield return StartCoroutine(Net_ST.I.OFF_Save(_data));
			}



			SetState(UI_STATE.CHECK_OTHRTGAME);
		#endregion
	}
	IEnumerator Check_Login()
	{
		// Quick login. On failure, the callback switches to CHECK_JOIN and sets _skip so this
		// coroutine ends instead of also continuing. On success, it runs OFF_Load with no key list
		// and moves to CHECK_SOCIAL when that finishes.
		bool _skip		= false;
		yield return StartCoroutine(Net_ST.I.QUICK_LOGIN((result) =>			// 빠른 로그인 시도후
		{
			if(result.IsSuccess == false)
			{
				SetState(UI_STATE.CHECK_JOIN);
				_skip	= true;
			}
		}));
		if(_skip == true)
		{
			yield break;
		}


		StartCoroutine(Net_ST.I.OFF_Load(null, () =>							// OFF정보 저장을 시도하고
		{
			SetState(UI_STATE.CHECK_SOCIAL);
		}));

		yield break;
	}

	IEnumerator Check_Social()
	{
		// OXO : Social_연결
		//스마트폰 소셜접근 액세스
		{
			// Links a platform account to the logged-in server account when the platform id
			// differs from the saved one. If the server reports that social account as already in
			// use, it logs out, resets the local account, saves the new pair and shows a sync
			// popup. That popup's 'ok_소셜로그인시도' answer restarts from CHECK_LOGIN_SOCIAL. Other
			// failures only report the error, and every path except the sync popup ends in
			// CHECK_OTHRTGAME.
			string _s_type = Net_ST.I.LOADTEXT("SOCIAL_TYPE", string.Empty);
			string _s_id = Net_ST.I.LOADTEXT("SOCIAL_ID", string.Empty);
			SocialInfo	_info	= new SocialInfo();
			bool _is_LinkNow	= false;

			switch (Application.platform)
			{

				case RuntimePlatform.Android:
					{
						if (G.Platform.IsAuth(ServiceType.Google) == false)
						{
							yield return StartCoroutine(ProcessStartAuth(ServiceType.Google, (result) =>
							{
								Debug.Log("구글 로그인:" + result.IsSuccess);
							}));
						}

						if (G.Platform.IsAuth(ServiceType.Google))
						{
							yield return StartCoroutine(G.Platform.ProcessGetSocialInfo(ServiceType.Google, _info));
							if (_s_id != _info.Id)
							{
								_is_LinkNow = true;
								_s_type = "google";
								_s_id = _info.Id;
							}
						}
					}
					break;

				case RuntimePlatform.IPhonePlayer:
					{
						if (G.Platform.IsAuth(ServiceType.GameCenter) == false)
						{
							yield return StartCoroutine(ProcessStartAuth(ServiceType.GameCenter, (result) =>
							{
								Debug.Log("구글 로그인:" + result.IsSuccess);
							}));
						}

						if (G.Platform.IsAuth(ServiceType.GameCenter))
						{
							yield return StartCoroutine(G.Platform.ProcessGetSocialInfo(ServiceType.GameCenter, _info));

							if (_s_id != _info.Id)
							{
								_is_LinkNow = true;
								_s_type = "gamecenter";
								_s_id = _info.Id;
							}
						}
					}
					break;
			}


			if (_is_LinkNow == true)
			{
				Net_ST.QueueObj _result = new Net_ST.QueueObj();
				ScriptNet _sender = new ScriptNet();
				Net_ST.I.Call_SocialLink(_sender, _s_type, _s_id, false);
				yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sender, _result, MSG_TYPE.NONE));


				if (_result.IsError != Net_ST.ERROR_TYPE.NONE)
				{

					if (_result.m_netType == MSG_TYPE.SERVER_MSG_ALREADY_USE_VAL)			// 이미 사용중인 계정일 경우
					{
						Net_ST.I.Call_Logout(_sender);
						yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sender, _result, MSG_TYPE.NONE));
						if (_result.IsError == Net_ST.ERROR_TYPE.NONE)							// 로그아웃을 먼저 호출하고 오면
						{
							Net_ST.I.ACCOUNT_Init();
							Net_ST.I.Call_Logout(this);

							if (string.IsNullOrEmpty(_s_type) == false && string.IsNullOrEmpty(_s_id) == false)		// 소셜 연결 성공
							{
								Net_ST.I.SAVETEXT("SOCIAL_TYPE", _s_type);
								Net_ST.I.SAVETEXT("SOCIAL_ID", _s_id);
							}

							IXVIRO.I.PopupOk(this, m_PopupParent.transform, "데이터 동기화", "[" + _s_type + "]\r\n" + _info.Name, "CallBack", "ok_소셜로그인시도");
							yield break;
						}

					}
					else
					{
						Debug.LogError("네트워크 에러 Check_Social: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
						IXVIRO.I.Default_Event(this, m_PopupParent.transform, _result.m_netType, _result.m_msg_receive);
					}
				}
				else
				{
					string _RESULT = _result.m_msg_receive.NextToken();
					if (_RESULT == "ok")
					{
						if (string.IsNullOrEmpty(_s_type) == false && string.IsNullOrEmpty(_s_id) == false)		// 소셜 연결 성공
						{
							Net_ST.I.SAVETEXT("SOCIAL_TYPE", _s_type);
							Net_ST.I.SAVETEXT("SOCIAL_ID", _s_id);
						}
					}
					else
					{
						Debug.Log("소셜 연결 실패:" + _RESULT);
					}
				}
			}
		}

		SetState(UI_STATE.CHECK_OTHRTGAME);
	}

	/// <summary>
	/// Runs the platform auth and hands the filled AuthResult to the optional callback; callers
	/// that yield on this continue only after the callback has run.
	/// </summary>
	IEnumerator ProcessStartAuth(ServiceType serviceType, Action<AuthResult> completeAction = null)
	{
		AuthResult authResult = new AuthResult();
		yield return StartCoroutine(G.Platform.ProcessAuth(serviceType, authResult));

		if (completeAction != null)
			completeAction(authResult);
	}


	// OXO : 닉변경 관련
	IEnumerator Call_NickFind()
	{
		// Does nothing while offline. Online, it reads the server's 'nick' value and asks whether
		// to change it.
		if (Net_ST.I.IsConnect() == false)
		{
			yield break;
		}

		Net_ST.QueueObj _result = new Net_ST.QueueObj();
		ScriptNet _sender = new ScriptNet();
		Net_ST.I.Call_PrivateValGet(_sender, "nick");
		yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sender, _result, MSG_TYPE.NONE));



		if (_result.IsError != Net_ST.ERROR_TYPE.NONE)
		{
			Debug.LogError("네트워크 에러 Check_PrivateVal_FOR_TEST: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
			IXVIRO.I.Default_Event(this, m_PopupParent.transform, _result.m_netType, _result.m_msg_receive);
			yield break;
		}
		
		string _nick = _result.m_msg_receive.NextToken();
		IXVIRO.I.PopupYesNo(this, m_PopupParent.transform, "개인변수[닉] 작업 요령", "현재 닉네임 : [" + _nick + "]?\n닉네임을 변경할까요?", "CallBack", "ok_닉네임변경_입력");
	}

	IEnumerator Call_NickChange(string _nick)
	{
		// Sets the server-side nickname, then updates the local copy, confirms it to the player
		// and saves it offline; the save callback logs the saved keys and values. On a server
		// error, nothing local changes.
		Debug.Log("변경할 닉네임 : " + _nick);

		Net_ST.QueueObj _result = new Net_ST.QueueObj();
		ScriptNet _sender = new ScriptNet();
		Net_ST.I.Call_PrivateValSet(_sender, "nick", _nick);
		yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sender, _result, MSG_TYPE.NONE));
		if (_result.IsError != Net_ST.ERROR_TYPE.NONE)
		{
			Debug.LogError("네트워크 에러 Check_PrivateVal_FOR_TEST: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
			IXVIRO.I.Default_Event(this, m_PopupParent.transform, _result.m_netType, _result.m_msg_receive);
			yield break;
		}


		STD.I.m_myNick = _nick;
		Debug.Log("변경한 닉네임 : " + _nick);
		IXVIRO.I.PopupOk(this, m_PopupParent.transform, "닉네임 변경 완료", "[" + _nick + "]");
		
		Dictionary<string, string> _data = new Dictionary<string, string>();
		_data.Add("nick", STD.I.m_myNick);
		StartCoroutine(Net_ST.I.OFF_Save(_data, () =>
		{
			// OXO : 닉네임 저장함수
			string _str = "[닉네임이 제대로 저장되었나, 확인해보세요]";
			foreach (string _key in _data.Keys)
			{
				_str += "  [" + _key + ":" + _data[_key] + "]";
			}
			Debug.LogWarning(_str);
		}));
	}
	#endregion



	#region Othergame
	// OXO : 정책동의관련 팝업
	public void Show_Policy()
	{
		// Polled from Update in CHECK_POLICY. Outside a Korean system language, or once the policy
		// is accepted, it moves on at once. Otherwise it opens the policy popup and marks it
		// SHOWING, so later polls do nothing until a consent callback sets OPENED.
		switch (STD.I.m_isView_MainPolicy)
		{
			case VIEW_STATE.NONE:
				{
				if (Application.systemLanguage != SystemLanguage.Korean || STD.I.MAINMENU_POLICY == true)
                    {
						SetState(UI_STATE.CHECK_NOTICE);
					}
                    else
                    {
                        Make_Popup(m_PopupPolicy).GetComponent<ScriptPopupPolicy>().Init_Callback(this, "CallBack", "ok_약관동의", "ok_약관거부");

                        STD.I.m_isView_MainPolicy = VIEW_STATE.SHOWING;
                    }
				}
				break;
			case VIEW_STATE.OPENED:
			{
				SetState(UI_STATE.CHECK_NOTICE);
			}break;
		}
	}
	// OXO : 전체 국가 공지
	public void Show_BigBanner()
	{
		// Same polling pattern: NONE opens the notice popup and marks it SHOWING, SHOWING waits,
		// and OPENED moves on to CHECK_LOGIN_SOCIAL.
		switch (STD.I.m_isView_MainNotice)
		{
			case VIEW_STATE.NONE:
			{
										Make_Popup(m_PopupBigBanner).GetComponent<ScriptPopupBannerBig>().Init_Callback(this, "CallBack", "ok_전면팝업종료");

										STD.I.m_isView_MainNotice = VIEW_STATE.SHOWING;
			}break;
			case VIEW_STATE.OPENED:
			{
									  SetState(UI_STATE.CHECK_LOGIN_SOCIAL);
			}break;
		}
	}
	// OXO : 튜토리얼 화면
	public void Show_Tutorial()
	{
		// Locks input with WAIT_BUTTON, then runs the tutorial-end action directly, which leaves
		// for the selection scene, and records TUTORIAL_VIEW.
		if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

			SetState(UI_STATE.WAIT_BUTTON);
			CallBack("ok_튜토리얼종료");
			Net_ST.I.SAVETEXT("TUTORIAL_VIEW", "true");
	}
	// OXO : 별점평가 화면
	public void Show_FiveStar()
	{
		// A saved counter text, defaulting to '5', counts calls and opens the rating popup when it
		// reaches 5. With no saved value, '5' is read, becomes 6, exceeds 5 and is reset to '0';
		// the next five calls save 1 to 5, and the fifth shows the popup. The call after that
		// saves 6 and resets the counter again. The value 'end', or any non-numeric text (which is
		// then saved as 'end'), stops the popup for good.
		var info = Net_ST.I.LOADTEXT("FIVE_STAR_VIEW", "5");

		if(info == "end")
        {
			// 더이상 보여주지 않음
			CallBack("ok_별점평가종료");
			return;
        }

		int count = 0;
		if(int.TryParse(info, out count))
        {
			Net_ST.I.SAVETEXT("FIVE_STAR_VIEW", (++count).ToString());

			if (count == 5)
            {
				// 팝업창 띄우기
				Make_Popup(m_PopupFiveStar).GetComponent<ScriptPopupFiveStar>().Init_Callback(this, "CallBack", "ok_별점평가종료");
				return;
            }

			// count조건 초과시
			if (count > 5)
            {
				Net_ST.I.SAVETEXT("FIVE_STAR_VIEW", "0");
			}
		}
        else
        {
			// 기기에 데이터가 없을 때
			Net_ST.I.SAVETEXT("FIVE_STAR_VIEW", "end");
        }

		CallBack("ok_별점평가종료");
		
	}

	public void GotoDailyQuest()
    {
		// Locks input with WAIT_BUTTON, selects the daily quest tab and switches scenes; the
		// switch callback restores READY_TOUCH.
		if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

		SetState(UI_STATE.WAIT_BUTTON);

		SelectSceneInfo.CurrentSelectType = SelectSceneInfo.SelectType.DailyQuest;
		SceneController.GetInstance().SwitchSceneWithEyeCatch(m_PopupParent.transform, SceneController.SceneList.Selection, () => SetState(UI_STATE.READY_TOUCH));
	}
	// OXO : 타게임 모아주는 팝업
	public void Show_Othergame()
	{
		// For the one publisher type checked here, the recommendation popup is skipped and the
		// flow moves to CHECK_ATTENDANCE; otherwise the popup opens. Either way the view state
		// becomes SHOWING, so the popup is shown at most once until 'ok_추천게임창닫음' marks it OPENED.
		switch (STD.I.m_isView_MainOthergame)
		{
			case VIEW_STATE.NONE:
			{
				if (G.BuildSettings.PublisherType == PublisherType.Norlavik)
				{
					Debug.Log("퍼블리셔버전에선전면팝업이스킵된다");
					SetState(UI_STATE.CHECK_ATTENDANCE);
				}
				else
				{
					Show_Othergame_Must();
				}
				STD.I.m_isView_MainOthergame = VIEW_STATE.SHOWING;
			} break;
			case VIEW_STATE.OPENED:
			{
									  SetState(UI_STATE.CHECK_ATTENDANCE);
			} break;
		}
	}
	// OXO : 타게임 모아주는 팝업 - 필수로
	public void Show_Othergame_Must()
	{
		// Both buttons report the same tag, so closing the popup either way marks it as seen.
		IXVIRO.I.PopupExit(this,
							m_PopupParent.transform,
							"추천 게임",
							"---",
							"CallBack", "ok_추천게임창닫음",
							"CallBack", "ok_추천게임창닫음",
							ScriptPopupExit.POPUP_TYPE.OTHERS);

	}
	// OXO : 출석부
	public void Show_Attendence()
	{
		// No attendance popup is opened here. NONE is marked OPENED at once, and the next poll
		// moves on to GET_DATA.
		switch (STD.I.m_isView_MainAttendance)
		{
			case VIEW_STATE.NONE:
			{
				STD.I.m_isView_MainAttendance = VIEW_STATE.OPENED;
			}
			break;
			case VIEW_STATE.OPENED:
			{
									  SetState(UI_STATE.GET_DATA);
			}
			break;
		}
	}
	#endregion
	
	#region UI BTN Press
	public void Show_Mail()
	{
		// Like the other buttons, ignored unless the lobby is idle in READY_TOUCH; Make_Popup also
		// refuses while another popup is open.
		if (m_UI_SATATE != UI_STATE.READY_TOUCH)
		{
			return;
		}

		Make_Popup(m_PopupMail);
	}

	public void Show_Inven()
	{
		if (m_UI_SATATE != UI_STATE.READY_TOUCH)
		{
			return;
		}


		Make_Popup(m_PopupInven);
	}

	public void Show_Coupon()
	{
		if (m_UI_SATATE != UI_STATE.READY_TOUCH)
		{
			return;
		}


		Make_Popup(m_PopupCoupon);
	}
	public void Show_Shop()
	{
		if (m_UI_SATATE != UI_STATE.READY_TOUCH)
		{
			return;
		}

		// Make_Popup returns null when a popup is already open, so the gem label is linked only
		// when the shop actually opened.
		GameObject _popup = Make_Popup(m_PopupShop);
		if (_popup != null) _popup.GetComponent<ScriptPopupShopLite>().Link_Label(m_Gem);
	}

	public void Show_Option()
	{
		if (m_UI_SATATE != UI_STATE.READY_TOUCH)
		{
			return;
		}

		Make_Popup(m_PopupOption);
	}

	public void Show_Message()
	{
		{
			Debug.Log("메세지보내기 팝업");
			// Shares the product name, two translated lines and the share link through
			// Device.ShareText; unlike the other buttons, it works in any state.
			Device.ShareText(G.BuildSettings.ProductName, IXVIRO.I.Trans("남녀노소 누구나 즐거운 게임!") + "\r\n" + IXVIRO.I.Trans("8,000개의 무료 퍼즐이 당신의 두뇌를 아름답게합니다!") +"\r\n"+ G.BuildSettings.ShareLink);
		}
	}

	public void Show_Gacha_Per()
	{
		if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

		// The box buttons react only while the animation ID is 40009; in any other animation the
		// tap is ignored.
		if (m_RewardBox_Time == null || m_RewardBox_Per.GetAnimationID() != 40009) return;

		GameObject _popup = Make_Popup(m_PopupGacha);
		if (_popup != null) _popup.GetComponent<ScriptPopupGacha>().Init("동영상 뽑기 (바꿔줄것)", "normal");
	}


	public void Show_Gacha_Time()
	{
		if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;									// 시간 뽑기에서만 팝업 가능

		if (m_RewardBox_Time == null || m_RewardBox_Time.GetAnimationID() != 40009) return;

		GameObject _loading = IXVIRO.I.PopupLoading		(transform);
		// In the Windows editor the ad is skipped and the heart-for-gem exchange runs directly.
		if(UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
		{
			StartCoroutine(Dec_Heart2_AD());
			return;
		}

		Debug.Log("OnRewardVideoAdButtonClicked");
		// After a completed ad, the player sees a reward of 30, and the SeeAds achievement is
		// counted locally and saved offline. Dec_Heart2_AD then spends one heart2 and adds 30 gem
		// on the server.
		StartCoroutine(G.Ads.RewardAd.ProcessShow((result) =>
		{
			Destroy(_loading);

			if (result.IsSuccess)
			{
				IXVIRO.I.PopupReward(this, m_PopupParent.transform, IXVIRO.I.Trans("광고 보상"), false, 30);

				ScriptPopupAchievement.AddValue_NoSendServer(ScriptPopupAchievement.AchievementType.SeeAds, 1);
				Dictionary<string, string> _data = new Dictionary<string, string>();
				_data.Add("achiev_info", ScriptPopupAchievement.ToJsonString());
				StartCoroutine(Net_ST.I.OFF_Save(_data));
				StartCoroutine(Dec_Heart2_AD());
			}
			else
			{
				IXVIRO.I.PopupOk(this, m_PopupParent.transform, IXVIRO.I.Trans("광고 보상"), IXVIRO.I.Trans("리워드 동영상 광고") + "\r\n" + IXVIRO.I.Trans("실패"));
			}
		}, "동영상 광고 - 무료상자 Time"));
	}


	IEnumerator Dec_Heart2_AD()
	{
		// Spends one 'heart2' and waits for the reply. Only if that succeeds are 30 gem added and
		// the money refreshed, so a failed decrement grants nothing.
		Net_ST.QueueObj _result = new Net_ST.QueueObj();
		ScriptNet _sender = new ScriptNet();

		Net_ST.I.Clear_Coroutine(this);

		Net_ST.I.Call_PrivateValAdd(_sender, "heart2", -1);
		yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sender, _result, MSG_TYPE.NONE));

		if (_result.IsError != Net_ST.ERROR_TYPE.NONE)
		{
			Debug.LogError("네트워크 에러 Dec_Heart2: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
			IXVIRO.I.Default_Event(this, transform, _result.m_netType, _result.m_msg_receive);
			yield break;
		}

		// 젬 추가 해줌
		Net_ST.I.Call_PrivateValAdd(this, "gem", 30);
		Net_ST.I.Call_InvenMoney(this);
	}

	public void Show_Gacha()
	{
		if (m_UI_SATATE != UI_STATE.READY_TOUCH)
		{
			return;
		}

		OpenGacha();
	}

	//====================================랭킹관련
	public void Show_Ranking()
	{
		// Online players without a nickname are asked for one first and reach the ranking only
		// after SetNickName_Coroutine accepts it. Offline players go straight to the ranking
		// scene.
		if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

		if (Net_ST.I.IsConnect())															// 온라인 상태집계
		{
			if (string.IsNullOrEmpty(STD.I.m_myNick) == true)									// 닉을 물어보고
			{
				CallBack("ok_닉네임입력");
				return;
			}

		}

		GotoRankingScene();
	}

	public void Show_AchiPopup()
	{
		if (m_UI_SATATE != UI_STATE.READY_TOUCH) return;

		// The badge count is refreshed once the achievement popup has closed.
		var popup = IXVIRO.I.PopupAchievement(this, m_PopupParent.transform);
		StartCoroutine(WaitCloseAchiPopup(popup));
	}

	/// <summary>
	/// Unity's overloaded null check turns true once the popup object is destroyed, which ends this
	/// wait.
	/// </summary>
	IEnumerator WaitCloseAchiPopup(GameObject popup)
    {
		while (popup != null) yield return null;
		AchiCounterSet();
    }

	IEnumerator SetNickName_Coroutine(string nick, Action callback)
	{	
		Debug.Log("변경할 닉네임 : " + nick);

		// Accepts only 2 to 8 characters, so 'A' or a nine-character name is rejected; it then
		// checks the bad-word list before asking the server. Each rejection, including a duplicate
		// reported by the server, reopens the input prompt through 'ok_닉네임입력'. Other server errors
		// return to READY_TOUCH. Only success stores the nickname locally and offline and runs the
		// callback.
		if (nick.Length < 2 || nick.Length > 8)
		{
			IXVIRO.I.PopupOk(this, m_PopupParent.transform, IXVIRO.I.Trans("닉네임 설정"), IXVIRO.I.Trans("잘못된 닉네임입니다. (2~8 글자)"), "CallBack", "ok_닉네임입력");
			yield break;
		}

		if(NickNameChecker.badNameCheck(nick))
        {
			IXVIRO.I.PopupOk(this, m_PopupParent.transform, IXVIRO.I.Trans("닉네임 설정"), IXVIRO.I.Trans("금지된 단어를 사용한 닉네임입니다."), "CallBack", "ok_닉네임입력");
			yield break;
		}

		Net_ST.QueueObj _result = new Net_ST.QueueObj();
		ScriptNet _sender = new ScriptNet();
		Net_ST.I.Call_PrivateValSet(_sender, "nick", nick);
		yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sender, _result, MSG_TYPE.NONE));
		
		if (_result.IsError != Net_ST.ERROR_TYPE.NONE)
		{
			if (_result.m_netType == MSG_TYPE.SERVER_MSG_ALREADY_USE_VAL)
			{
				IXVIRO.I.PopupOk(this, m_PopupParent.transform, IXVIRO.I.Trans("닉네임 설정"), IXVIRO.I.Trans("중복된 닉네임입니다."), "CallBack", "ok_닉네임입력");
				yield break;
			}

			Debug.LogWarning("네트워크 에러 Check_PrivateVal_SetNick: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
			SetState(UI_STATE.READY_TOUCH);
			yield break;
		}


		STD.I.m_myNick = nick;
		StartCoroutine(Net_ST.I.OFF_Save(new Dictionary<string, string> { { "nick", nick } }));
		Debug.Log("변경한 닉네임 : " + nick);

		if (callback != null)
		{
			callback();
		}
	}



	protected void GotoRankingScene()
	{
		// WAIT_BUTTON blocks other buttons during the eyecatch transition, and the switch callback
		// restores READY_TOUCH.
		SetState(UI_STATE.WAIT_BUTTON);

		SelectSceneInfo.CurrentSelectType = SelectSceneInfo.SelectType.Ranking;
		SceneController.GetInstance().SwitchSceneWithEyeCatch(m_PopupParent.transform, SceneController.SceneList.Selection, () => SetState(UI_STATE.READY_TOUCH));
	}

	public void Show_Social()
	{
		Debug.Log("소셜 팝업창 호출");

		GameObject _loading = IXVIRO.I.PopupLoading(transform);

		// If the platform game service is signed in, the one publisher type checked here gets the
		// native leaderboard and the others get the social popup. If not, it signs in first and
		// does the same on success, with a Game Center-specific message for that failure. The
		// loading popup is destroyed on every path.
		if (G.Platform.IsAuth(G.Platform.GameType) == true)
		{
			Destroy(_loading);
			if (G.BuildSettings.PublisherType == PublisherType.Norlavik)
			{
				G.Platform.Game.ShowLeaderboardUi("LeaderboardId");
				return;
			}
            else
            {
				Make_Popup(m_PopupSocial);
			}
		}
		else
		{
			StartCoroutine(ProcessStartAuth(G.Platform.GameType, (result) =>
			{
				Debug.Log(G.Platform.GameType + " 로그인:" + result.IsSuccess);
				Destroy(_loading);
				if (result.IsSuccess)
				{
					if (G.BuildSettings.PublisherType == PublisherType.Norlavik)
					{
						G.Platform.Game.ShowLeaderboardUi("LeaderboardId");
						return;
					}
					else
					{
						Make_Popup(m_PopupSocial);
					}
				}
				else if (result.IsGameCenterFail)
				{
					IXVIRO.I.PopupOk(this, m_PopupParent.transform, "연결 실패", "Game Center 로그인을 해주세요.");
				}
				else
				{
					IXVIRO.I.PopupOk(this, m_PopupParent.transform, "연결 실패", "소셜 연동에 실패했습니다.");
				}
			}));
		}
	}
	#endregion

	#region OnClickEvent

	public void Show_Back()
	{
		// Shows the same quit prompt as the back button, and only when no popup is open.
		if (m_PopupParent.transform.childCount == 0)
		{
			IXVIRO.I.PopupExit(this, m_PopupParent.transform, "게임 종료", "게임을 종료 하시겠습니까?", "CallBack", "ok_게임종료", "CallBack", "ok_게임종료취소");
		}
	}

	public void Show_Test()
	{
		SceneManager.LoadScene("MainTestScene");
	}
	#endregion

	#region OFF - DATA
	// OXO : 오프라인데이터
	public void Show_OffLine_GET(Action callback = null)
	{
		// The dictionary lists the keys to load, each with a fallback value (null for the JSON
		// blobs), and the callback reads them back from it. The nickname is always copied; each
		// other value is applied only when non-empty, so missing data keeps the current in-memory
		// values. Achievements are rechecked and the badge updated before the caller's callback
		// runs, which is why GET_DATA and Login_Fix_SeverChanger wait for it.
		Dictionary<string, string> _data	= new Dictionary<string, string>();
		_data.Add("nick",					string.Empty);
		_data.Add("gem",					"0");
		_data.Add("hint",					"0");
		_data.Add("roulette_value",			"0");
		_data.Add("chapter_info",			null);
		_data.Add("dailyQuest_info",		null);
		_data.Add("stage_info",			null);
		_data.Add("achiev_info",			null);

		StartCoroutine(Net_ST.I.OFF_Load(_data, () =>
		{
			// OXO : OFF_GET
			STD.I.m_myNick						= _data["nick"];

			string _str							= _data["gem"];
			if (string.IsNullOrEmpty(_str) == false)
			{
				Net_ST.I.INVEN_GEM				= int.Parse(_str);
			}

			_str								= _data["hint"];
			if (string.IsNullOrEmpty(_str) == false)
			{
				Net_ST.I.INVEN_HINT				= int.Parse(_str);
			}

			_str								= _data["roulette_value"];
			if (string.IsNullOrEmpty(_str) == false)
			{
				PlayerInfo.RouletteValue		= int.Parse(_str);
			}

			_str = _data["chapter_info"];
			if (string.IsNullOrEmpty(_str) == false)
			{
				PlayerInfo.Parse(SimpleJSON.JSONNode.Parse(_str));
			}

			_str = _data["dailyQuest_info"];
			if (string.IsNullOrEmpty(_str) == false)
			{
				DailyQuestInfoList.Parse(SimpleJSON.JSONNode.Parse(_str));
			}

			_str = _data["stage_info"];
			if (string.IsNullOrEmpty(_str) == false)
			{
				StageInfo.Parse(SimpleJSON.JSONNode.Parse(_str));
			}

			_str = _data["achiev_info"];
			if(string.IsNullOrEmpty(_str) == false)
            {
				ScriptPopupAchievement.Parse(SimpleJSON.JSONNode.Parse(_str));
			}
			ScriptPopupAchievement.ReloadCheckAchievements(this);
			AchiCounterSet();

			if (callback != null)
			{
				callback();
			}
		}));
	}

	public void Show_OffLine_SET()
	{
		// Saves gem, hint, chapter and daily quest data; unlike the upload in
		// Login_Fix_SeverChanger, it leaves stage_info out.
		Dictionary<string, string> _data = new Dictionary<string, string>();
		_data.Add("gem",					Net_ST.I.INVEN_GEM.ToString());
		_data.Add("hint",					Net_ST.I.INVEN_HINT.ToString());
		_data.Add("chapter_info",			PlayerInfo.ToJsonString());
		_data.Add("dailyQuest_info",		DailyQuestInfoList.ToJsonString());

		StartCoroutine(Net_ST.I.OFF_Save(_data));
	}

	public void Show_BigBanner_reset()
	{
		// Clears the saved banner time by storing an empty string under its key.
		Net_ST.I.SAVETEXT("BIG_BANNER_OFFTIME", string.Empty);
	}
	#endregion

	#region 계정탈퇴
	public void Show_LeaveAccount()
	{
		// Confirming sends 'ok_탈퇴한다', which opens the account deletion popup.
		IXVIRO.I.PopupYesNo(this, m_PopupParent.transform, "안내", "계정 탈퇴를 진행하시겠습니까?\n탈퇴를 결정하신 이후 철회는 불가능합니다.", "CallBack", "ok_탈퇴한다");
	}
	#endregion

	#region Mail SandMail
	public void Show_SandMail()
	{
		// The entered text comes back after the first '|' of 'ok_건의한다' and is mailed as a
		// suggestion.
		IXVIRO.I.PopupText(this, m_PopupParent.transform, "CallBack", "ok_건의한다", "신고및 건의", "이런점이 불만 입니다.", "신고및 건의사항을 적어주세요", true);
	}
	#endregion

	#region UI BTN Press
	public void Click_Media()
	{
		// Opens the link of the icon currently shown and swaps to the other icon, so taps
		// alternate between the two links; the NONE case only picks the first icon at random. Only
		// the icon matching m_MEDIA stays active.
		switch (m_MEDIA)
		{
			case TYPE_MEDIA.NONE:
			{
					   m_MEDIA	= (UnityEngine.Random.Range(0, 2) == 0) ? TYPE_MEDIA.FACEBOOK : TYPE_MEDIA.YOUTUBE;
			}break;

			case TYPE_MEDIA.FACEBOOK:
			{
										Application.OpenURL(G.BuildSettings.LinkUrl_Media_FACEBOOK);
										m_MEDIA	= TYPE_MEDIA.YOUTUBE;
			}break;

			case TYPE_MEDIA.YOUTUBE:
			{
									   Application.OpenURL(G.BuildSettings.LinkUrl_Media_YOUTUBE);
									   m_MEDIA=TYPE_MEDIA.FACEBOOK;
			}break;
		}

		m_Media_FB.SetActive(m_MEDIA == TYPE_MEDIA.FACEBOOK	? true : false);
		m_Media_YT.SetActive(m_MEDIA == TYPE_MEDIA.YOUTUBE	? true : false);
	}
	#endregion

	#region Popup
	GameObject Make_Popup(GameObject _Prefab, bool _isMust = false)
	{
		// Returns null while any popup is open unless _isMust is set, so ordinary calls never
		// stack popups. A new popup is parented under m_PopupParent and takes its local scale.
		if ((_isMust == false) && (m_PopupParent.transform.childCount != 0))
		{
			if (Debug.isDebugBuild == true)
			{
				for (int i = 0; i < m_PopupParent.transform.childCount; i++)
				{
					IXVIRO.I.ShowToast(i + " : " + m_PopupParent.transform.GetChild(i).name, string.Empty);
				}
			}
			return null;
		}

		GameObject _popup = GameObject.Instantiate(_Prefab);
		_popup.SetActive(true);
		_popup.transform.parent			= m_PopupParent.transform;
		_popup.transform.localScale		= m_PopupParent.transform.localScale;
		return _popup;
	}
	#endregion

	#region OnDestory
	void OnDestroy()
	{
		AF_IXVIRO.I.Resource_Clear();
	}
	#endregion

	#region CounterSetter
	IEnumerator DailyQuestCounterSet()
	{
		// Once a second, counts the daily quests 1 to 4 that AllClearCount has unlocked and whose
		// CanPlayTime has passed; the badge shows that number and hides at zero. It loops until
		// stopped, which GET_DATA does before starting a new run.
		WaitForSeconds wait = new WaitForSeconds(1.0f);
		
		while(true)
        {
			int canCount = 0;
			int dateCount = 0;

			int clearCount = PlayerInfo.AllClearCount;
			DateTime now = DateTime.Now;
			
			TimeSpan minTime = TimeSpan.MaxValue;

			for (int i = 1; i <= 4; i++)
			{
				DailyQuestInfoList.DailyQuestInfo info = DailyQuestInfoList.GetInfo(i);
				if(clearCount >= info.OpenPrice && now > info.CanPlayTime)
                {
					// 열림
					canCount++;
				}
				else if(clearCount >= info.OpenPrice && now <= info.CanPlayTime)
                {
					// 한정열림
					TimeSpan span = info.CanPlayTime - now;
					if(span < minTime)
                    {
						minTime = span;
						dateCount++;
                    }
                }
			}

			m_dailyQuestCounter.transform.GetChild(0).GetComponent<UILabel>().text = canCount.ToString();
			m_dailyQuestCounter.SetActive(canCount > 0);

			yield return wait;
        }
	}

	void AchiCounterSet()
	{
		// The badge shows the count from GetClearCount and is hidden unless that count is above
		// zero.
		var info = ScriptPopupAchievement.GetClearCount();
		m_achiCounter.transform.GetChild(0).GetComponent<UILabel>().text = info.ToString();
		m_achiCounter.SetActive(info > 0);
	}

	/// <summary>
	/// Static, so the weekly check runs once per app run even when the lobby is loaded again.
	/// </summary>
	static bool checkedOnce = false;
	IEnumerator WeekAttendCheck()
	{
		if(checkedOnce)
        {
			yield break;
        }
		else
        {
			checkedOnce = true;
        }

		// 'last_week' holds the tick count of the next reward time. Once that time has passed, the
		// nearer of next Wednesday or Saturday at 12:30 is stored. The first run, with no value or
		// an unparsable one read as 0, only stores it; later runs also save gem raised by
		// Public_Push_Reward and show a popup. For example, with Wednesday 12:30 stored and the
		// game opened on Thursday, Saturday 12:30 is stored and a single reward is given, however
		// many slots were missed.
		Dictionary<string, string> data = new Dictionary<string, string>();
		data.Add("last_week", "0");
		StartCoroutine(Net_ST.I.OFF_Load(data, () =>
		{
			long lastWeekTicks = 0;
			try
			{
				lastWeekTicks = long.Parse(data["last_week"]);
			}
			catch (Exception)
			{

			}
			DateTime lastWeekTime = new DateTime(lastWeekTicks);
			DateTime now = DateTime.Now;

			DateTime wed = GetNearDayOfWeek(DayOfWeek.Wednesday, 12, 30);
			DateTime sat = GetNearDayOfWeek(DayOfWeek.Saturday, 12, 30);

			if (lastWeekTime <= now)              // 지난 날짜
			{
				// GetNearDayOfWeek keeps the current clock time, so the earlier of the two dates
				// is rebuilt at exactly 12:30.
				now = (wed < sat ? wed : sat);              // 보상시간
				DateTime rew = new DateTime(now.Year, now.Month, now.Day, 12, 30, 0);

				if (lastWeekTicks <= 0)
				{
					Dictionary<string, string> first = new Dictionary<string, string>();
					first.Add("last_week", rew.Ticks.ToString());
					StartCoroutine(Net_ST.I.OFF_Save(first));
				}
                else
                {
					Dictionary<string, string> addGem = new Dictionary<string, string>();
					addGem.Add("last_week", rew.Ticks.ToString());
					addGem.Add("gem", (Net_ST.I.INVEN_GEM + GlobalDefine.Public_Push_Reward).ToString());
					StartCoroutine(Net_ST.I.OFF_Save(addGem, () =>
					{
						IXVIRO.I.PopupOk(this, m_PopupParent.transform, IXVIRO.I.Trans("보상 받기"), GlobalDefine.Public_Push_Reward + IXVIRO.I.Trans(" Stars"));
					}));
				}

			}
		}));
	}

	DateTime GetNearDayOfWeek(DayOfWeek target, int hour, int minute)
    {
		// Returns the next date that falls on the target weekday at or after hour:minute, keeping
		// the current time of day. If today is the target and hour:minute has passed, it jumps a
		// full week. Otherwise it steps forward a day at a time, returning today when today is the
		// target and the time is still ahead. With 12:30, Wednesday 11:00 gives today and
		// Wednesday 12:30 gives next Wednesday.
		DateTime now = DateTime.Now;

		if (now.DayOfWeek == target && (now.Hour > hour || (now.Hour == hour && now.Minute >= minute)))
        {
			now = now.AddDays(7d);
		}
        else
        {
			while (now.DayOfWeek != target) now = now.AddDays(1d);
		}
		return now;
    }

	IEnumerator RankCounterSet()
    {
		// Without a connection or a nickname the label shows '-'. Otherwise it asks for this
		// player's 'score_week' rank, reads the number before the first ':' of the reply token and
		// applies the same st/nd/rd/th rule as Update. A network error or a parse failure shows
		// '-'. Each path waits one frame before repositioning the table.
		if (!Net_ST.I.IsConnect())
		{
			m_rank_now.text = "-";
			yield return null;
			m_RankTextTable.Reposition();
			yield break;
		}
		else if (string.IsNullOrEmpty(STD.I.m_myNick))
        {
			m_rank_now.text = "-";
			yield return null;
			m_RankTextTable.Reposition();
			yield break;
		}

		Net_ST.QueueObj _result = new Net_ST.QueueObj();

		Net_ST.I.Call_RankMy(this, "score_week", 0, 1);
		yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result, MSG_TYPE.RANK_MY));
		if (_result.IsError != Net_ST.ERROR_TYPE.NONE)
		{
			m_rank_now.text = "-";
			yield return null;
			m_RankTextTable.Reposition();
			yield break;
		}
		
		var rankStr = _result.m_msg_receive.NextToken();
        try
        {
			var rank = int.Parse(rankStr.Split(':')[0]);
			if (rank % 10 == 1 && rank % 100 != 11) m_rank_now.text = rank + "st";
			else if (rank % 10 == 2 && rank % 100 != 12) m_rank_now.text = rank + "nd";
			else if (rank % 10 == 3 && rank % 100 != 13) m_rank_now.text = rank + "rd";
			else m_rank_now.text = rank + "th";
        }
        catch (Exception)
        {
			m_rank_now.text = "-";
        }
		yield return null;
		m_RankTextTable.Reposition();
	}
	#endregion

	#region OpenGacha
	// OXO : OpenGacha
	public void OpenGacha()
	{
		// 동영상 끝까지 본 경우에만 계속 진행
		if (m_UI_SATATE != UI_STATE.READY_TOUCH)
		{
			return;
		}

		// In the Windows editor the rewarded ad is skipped. Elsewhere, the gacha runs only when
		// the ad reports success, and the loading popup is destroyed after either outcome.
		if (Application.platform == RuntimePlatform.WindowsEditor)
		{
			StartCoroutine(Dec_Heart2());
			return;
		}

		GameObject _loading = IXVIRO.I.PopupLoading(m_PopupParent.transform);
		StartCoroutine(G.Ads.RewardAd.ProcessShow((result) =>
		{
			if (result.IsSuccess)
			{
				StartCoroutine(Dec_Heart2());
			}
			else
			{
				IXVIRO.I.PopupOk(this, m_PopupParent.transform, IXVIRO.I.Trans("광고 보상"), IXVIRO.I.Trans("리워드 동영상 광고") + "\r\n" + IXVIRO.I.Trans("실패"));
			}

			Destroy(_loading);
		}, "동영상 광고 - 무료상자")); 
	}

	IEnumerator Dec_Heart2()
	{
		// Spends one 'heart2' on the server. On success, it refreshes the money, sends a 'normal'
		// gacha use and enters CALL_GACHA_DETAIL, which Update turns back into READY_TOUCH on the
		// next frame with no popup open.
		Net_ST.QueueObj _result = new Net_ST.QueueObj();
		Net_ST.I.Clear_Coroutine(this);
		Net_ST.I.Call_PrivateValAdd(this, "heart2", -1);
		yield return StartCoroutine(Net_ST.I.Receive_Coroutine(this, _result, MSG_TYPE.NONE));
		if (_result.IsError != Net_ST.ERROR_TYPE.NONE)
		{
			Debug.LogWarning("네트워크 에러 Dec_Heart2: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
			IXVIRO.I.Default_Event(this, m_PopupParent.transform, _result.m_netType, _result.m_msg_receive);
			yield break;
		}

		Net_ST.I.Call_InvenMoney(null);
		Net_ST.I.Call_GachaUse(this, "normal");
		SetState(UI_STATE.CALL_GACHA_DETAIL);
	}
	#endregion

	#region TEST_AD
	public void TEST_OGURI_AD()
    {
		// Plays a test interstitial ad and reports success or failure in a popup.
		StartCoroutine(G.Ads.OguryAd.ProcessPlay("Ogury 전면광고 테스트", (isSuccess) =>
		{
			IXVIRO.I.PopupOk(this, m_PopupParent.transform, "Ogury 전면광고 테스트", isSuccess ? "성공" : "실패");
		}));
	}
	#endregion
}
