using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// The game's client: the key-value store on this device, the player's offline data, the currency
/// counters, and the calls to the game server. Each Call_* sends one request; its reply reaches
/// the sender's Event and a Receive_Coroutine waiting for it, on the main thread.
/// </summary>
public class Net_ST
{
	private static Net_ST instance;
	public static Net_ST I
	{
		get
		{
			if (instance == null) instance = new Net_ST();
			return instance;
		}
	}

	public string m_LANG = "en";
	public int INVEN_GEM = 0;
	public int INVEN_HINT = 0;

	private Net_ST()
	{
		switch (Application.systemLanguage)
		{
			case SystemLanguage.Korean:		m_LANG = "ko"; break;
			case SystemLanguage.Japanese:	m_LANG = "ja"; break;
			case SystemLanguage.Chinese:	m_LANG = "zh"; break;
			default:						m_LANG = "en"; break;
		}
	}

	//============================================================
	// 로컬 저장소
	//============================================================
	public string LOADTEXT(string _key, string _default)
	{
		return PlayerPrefs.HasKey(_key) ? PlayerPrefs.GetString(_key) : _default;
	}

	public void SAVETEXT(string _key, string _value)
	{
		PlayerPrefs.SetString(_key, _value);
	}

	//============================================================
	// OFF 데이터 : 이 기기에 남기는 플레이어 정보
	//============================================================
	/// <summary>
	/// Keeps each value under "OFF_" + its name, then runs the callback. Saving "gem" or "hint" also
	/// sets INVEN_GEM or INVEN_HINT, since callers save a new total without always setting the counter;
	/// while connected, a "gem" total is also the server's "gem": the server and the device count one
	/// number of stars.
	/// </summary>
	public IEnumerator OFF_Save(Dictionary<string, string> _data, Action _callback = null, bool _flag = true)
	{
		if (_data != null)
		{
			foreach (var _pair in _data)
			{
				SAVETEXT("OFF_" + _pair.Key, _pair.Value);
				switch (_pair.Key)
				{
					case "gem":
						INVEN_GEM = int.Parse(_pair.Value);
						if (IsConnect() == true)
						{
							Send(null, MSG_TYPE.VALUE_SET, "gem", _pair.Value);		// 서버의 별도 같은 수로
						}
						break;
					case "hint": INVEN_HINT = int.Parse(_pair.Value); break;
				}
			}
		}
		if (_callback != null)
		{
			_callback();
		}
		yield break;
	}

	/// <summary>
	/// Fills each name of the dictionary with its saved value; a name never saved keeps the value the
	/// caller gave, then the callback runs.
	/// </summary>
	public IEnumerator OFF_Load(Dictionary<string, string> _data, Action _callback = null, bool _flag = true)
	{
		if (_data != null)
		{
			foreach (string _key in _data.Keys.ToList())
			{
				_data[_key] = LOADTEXT("OFF_" + _key, _data[_key]);
			}
		}
		if (_callback != null)
		{
			_callback();
		}
		yield break;
	}

	/// <summary>
	/// A fixed string hash (FNV-1a over UTF-8): the same text gives the same value on every device and
	/// run, so it can seed the map generator.
	/// </summary>
	public int GetHash(string _text)
	{
		uint _hash = 2166136261;
		foreach (byte _b in Encoding.UTF8.GetBytes(_text))
		{
			_hash = (_hash ^ _b) * 16777619;
		}
		return (int)_hash;
	}

	//============================================================
	// 서버 연결
	//============================================================
	/// <summary>
	/// Why a call got no reply to read: NONE when it did.
	/// </summary>
	public enum ERROR_TYPE
	{
		NONE,
		OFFLINE,		// no connection: not sent, or the connection ended before the reply
		TIMEOUT,		// no reply in time
		SERVER,			// the server answered with a SERVER_MSG_* code (m_netType)
	}

	/// <summary>
	/// What Receive_Coroutine fills: the reply's type and tokens, the request sent, the error.
	/// </summary>
	public class QueueObj
	{
		public ERROR_TYPE IsError = ERROR_TYPE.NONE;
		public MSG_TYPE m_netType = MSG_TYPE.NONE;
		public string m_msg_sand = string.Empty;
		public MSG_paser m_msg_receive = new MSG_paser(string.Empty, 0);
	}

	/// <summary>
	/// A request sent whose reply has not come yet.
	/// </summary>
	private class Request
	{
		public int m_seq;
		public MonoBehaviour_Event m_sender;
		public MSG_TYPE m_type;
		public string m_text;
		public double m_deadline;
		public bool m_taken;			// a Receive_Coroutine waits for it, or Clear_Coroutine gave it up
	}

	/// <summary>
	/// A Receive_Coroutine waiting.
	/// </summary>
	private class Waiter
	{
		public MonoBehaviour_Event m_sender;
		public MSG_TYPE m_type;
		public QueueObj m_result;
		public Request m_request;
		public double m_deadline;
		public bool m_done;
	}

	private const string DEFAULT_HOST = "127.0.0.1";
	private const int DEFAULT_PORT = 7780;
	private const int CONNECT_TIMEOUT_MS = 3000;
	private const int FRAME_WAIT_MS = 15;
	private const double RECEIVE_TIMEOUT = 5;			// 답을 기다리는 시간 (초, 실제 시간)
	private const double RETRY_SECONDS = 3;				// 다시 연결을 시도하는 간격 (초, 실제 시간)

	/// <summary>The login request kept to be sent again when the connection comes back; empty when none.</summary>
	public string m_Q_LoginMsg = string.Empty;
	public LitJson.JsonData JSON_INVEN_NOW = LitJson.JsonMapper.ToObject("{\"item_list\":[]}");
	public Dictionary<int, LitJson.JsonData> DIC_JSON_PRICE_DB = new Dictionary<int, LitJson.JsonData>();
	public Dictionary<string, Texture2D> eventImage = new Dictionary<string, Texture2D>();

	private NetSocket m_socket;
	private string m_host = DEFAULT_HOST;
	private int m_port = DEFAULT_PORT;
	private bool m_keep;
	private double m_nextRetry;
	private MonoBehaviour_Event m_alertForm;
	private int m_seq;
	private readonly List<Request> m_requests = new List<Request>();
	private readonly List<Waiter> m_waiters = new List<Waiter>();
	private bool m_pumping;
	private int m_waitFrame = -1;
	private static readonly System.Diagnostics.Stopwatch m_clock = System.Diagnostics.Stopwatch.StartNew();

	private static double Now
	{
		get { return m_clock.Elapsed.TotalSeconds; }
	}

	/// <summary>
	/// Connects to the server that GAME_SERVER_HOST and GAME_SERVER_PORT name (read again on every
	/// call; 127.0.0.1 and 7780 when unset), on the NetSocket of "GUI_Mgr" (made when the scene has
	/// none). Already connected there, it keeps the connection; else a new session starts, with no
	/// login kept. _reconnect: connect again by itself whenever the connection is lost. _sender hears
	/// what the server pushes until Regist_AlertForm names another form.
	/// </summary>
	public void Connect(bool _reconnect, MonoBehaviour_Event _sender)
	{
		string _host = Environment.GetEnvironmentVariable("GAME_SERVER_HOST");
		if (string.IsNullOrEmpty(_host) == true)
		{
			_host = DEFAULT_HOST;
		}
		int _port;
		if (int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out _port) == false)
		{
			_port = DEFAULT_PORT;
		}

		m_keep = _reconnect;
		if (_sender != null)
		{
			m_alertForm = _sender;
		}
		if (IsConnect() == true && _host == m_host && _port == m_port)
		{
			return;
		}

		Fail_All(ERROR_TYPE.OFFLINE);
		m_Q_LoginMsg = string.Empty;
		m_host = _host;
		m_port = _port;
		m_socket = Find_Socket();
		if (m_socket.Open(m_host, m_port, CONNECT_TIMEOUT_MS) == false)
		{
			Debug.LogWarning("Net_ST.Connect: no server at " + m_host + ":" + m_port);
			m_nextRetry = Now + RETRY_SECONDS;
		}
	}

	public bool IsConnect()
	{
		return m_socket != null && m_socket.IsOpen;
	}

	/// <summary>
	/// The form whose Event hears what the server pushes (SERVER_ALERT, SERVER_MSG_* codes).
	/// </summary>
	public void Regist_AlertForm(MonoBehaviour_Event _form)
	{
		m_alertForm = _form;
	}

	/// <summary>
	/// Ends the connection for good; every reply still awaited ends with OFFLINE.
	/// </summary>
	public void Exit()
	{
		m_keep = false;
		m_Q_LoginMsg = string.Empty;
		if (m_socket != null)
		{
			m_socket.Close();
		}
		Fail_All(ERROR_TYPE.OFFLINE);
	}

	/// <summary>
	/// Forgets this device's account: the next QUICK_LOGIN fails until a QUICK_JOIN.
	/// </summary>
	public void ACCOUNT_Init()
	{
		SAVETEXT("LOGIN_UID", string.Empty);
		m_Q_LoginMsg = string.Empty;
	}

	/// <summary>
	/// Makes an account for this device and keeps its id under "LOGIN_UID".
	/// </summary>
	public IEnumerator QUICK_JOIN(Action<Net_Result> _callback)
	{
		Net_Result _res = new Net_Result();
		if (IsConnect() == true)
		{
			QueueObj _result = new QueueObj();
			ScriptNet _sender = new ScriptNet();
			Send(_sender, MSG_TYPE.JOIN, Apk_Type(), m_LANG);
			yield return Receive_Coroutine(_sender, _result, MSG_TYPE.JOIN);
			_res.IsSuccess = _result.IsError == ERROR_TYPE.NONE;
		}
		if (_callback != null)
		{
			_callback(_res);
		}
	}

	/// <summary>
	/// Logs in with the account kept under "LOGIN_UID"; the login is kept in m_Q_LoginMsg.
	/// </summary>
	public IEnumerator QUICK_LOGIN(Action<Net_Result> _callback)
	{
		Net_Result _res = new Net_Result();
		string _uid = LOADTEXT("LOGIN_UID", string.Empty);
		if (IsConnect() == true && string.IsNullOrEmpty(_uid) == false)
		{
			QueueObj _result = new QueueObj();
			ScriptNet _sender = new ScriptNet();
			Send(_sender, MSG_TYPE.LOGIN, _uid, Apk_Type());
			yield return Receive_Coroutine(_sender, _result, MSG_TYPE.LOGIN);
			_res.IsSuccess = _result.IsError == ERROR_TYPE.NONE;
		}
		if (_callback != null)
		{
			_callback(_res);
		}
	}

	//============================================================
	// 요청
	//============================================================
	public void Call_SocialLogin(MonoBehaviour_Event _sender, string _socialType, string _socialId, string _token, string _apkType)
	{
		Send(_sender, MSG_TYPE.SOCIAL_LOGIN, _socialType, _socialId, _token, _apkType);
	}

	/// <summary>
	/// Links a social id to the account logged in; _takeOver takes it over from another account.
	/// </summary>
	public void Call_SocialLink(MonoBehaviour_Event _sender, string _socialType, string _socialId, bool _takeOver)
	{
		Send(_sender, MSG_TYPE.SOCIAL_LINK, _socialType, _socialId, _takeOver ? "1" : "0");
	}

	public void Call_Logout(MonoBehaviour_Event _sender)
	{
		m_Q_LoginMsg = string.Empty;
		Send(_sender, MSG_TYPE.LOGOUT);
	}

	public void Call_PrivateValGet(MonoBehaviour_Event _sender, string _key)
	{
		Send(_sender, MSG_TYPE.VALUE_GET, _key);
	}

	public void Call_PrivateValSet(MonoBehaviour_Event _sender, string _key, string _value)
	{
		Send(_sender, MSG_TYPE.VALUE_SET, _key, _value);
	}

	public void Call_PrivateValAdd(MonoBehaviour_Event _sender, string _key, int _value)
	{
		Send(_sender, MSG_TYPE.VALUE_ADD, _key, _value.ToString());
	}

	public void Call_PublicValue(MonoBehaviour_Event _sender, string _key)
	{
		Send(_sender, MSG_TYPE.PUBLIC_VALUE, _key);
	}

	public void Call_RankInfo(MonoBehaviour_Event _sender, string _rankType)
	{
		Send(_sender, MSG_TYPE.RANK_INFO, _rankType);
	}

	/// <summary>
	/// The rows from _start of the ranking _rankType; _nick names a nick whose place is told
	/// instead of the player's own.
	/// </summary>
	public void Call_RankMy(MonoBehaviour_Event _sender, string _rankType, int _start, int _length, string _nick = null)
	{
		Send(_sender, MSG_TYPE.RANK_MY, _rankType, _start.ToString(), _length.ToString(), _nick ?? string.Empty);
	}

	public void Call_MailList(MonoBehaviour_Event _sender, int _start, int _length)
	{
		Send(_sender, MSG_TYPE.MAIL_LIST, _start.ToString(), _length.ToString());
	}

	public void Call_MailGet(MonoBehaviour_Event _sender, string _mailId)
	{
		Send(_sender, MSG_TYPE.MAIL_GET, _mailId);
	}

	public void Call_MailDel(MonoBehaviour_Event _sender, string _mailId)
	{
		Send(_sender, MSG_TYPE.MAIL_DEL, _mailId);
	}

	public void Call_MailAdmin(MonoBehaviour_Event _sender, string _title, string _content, string _type)
	{
		Send(_sender, MSG_TYPE.MAIL_ADMIN, _title, _content, _type);
	}

	/// <summary>
	/// The item price list; the reply fills DIC_JSON_PRICE_DB.
	/// </summary>
	public void Call_InvenDB(MonoBehaviour_Event _sender)
	{
		Send(_sender, MSG_TYPE.INVEN_DB);
	}

	/// <summary>
	/// The items held; the reply fills JSON_INVEN_NOW.
	/// </summary>
	public void Call_InvenNow(MonoBehaviour_Event _sender)
	{
		Send(_sender, MSG_TYPE.INVEN_NOW);
	}

	/// <summary>
	/// Buys "uid:count"; an "ok" reply fills JSON_INVEN_NOW.
	/// </summary>
	public void Call_InvenBuy(MonoBehaviour_Event _sender, string _item)
	{
		Send(_sender, MSG_TYPE.INVEN_BUY, _item);
	}

	public void Call_InvenMoney(MonoBehaviour_Event _sender)
	{
		Send(_sender, MSG_TYPE.INVEN_MONEY);
	}

	public void Call_PakageDB(MonoBehaviour_Event _sender)
	{
		Send(_sender, MSG_TYPE.PAKAGE_DB);
	}

	/// <summary>
	/// Buys the package _pid; an "ok" reply fills JSON_INVEN_NOW.
	/// </summary>
	public void Call_PakageBuy(MonoBehaviour_Event _sender, string _pid)
	{
		Send(_sender, MSG_TYPE.PAKAGE_BUY, _pid);
	}

	public void Call_GachaUse(MonoBehaviour_Event _sender, string _type)
	{
		Send(_sender, MSG_TYPE.GACHA_USE, _type);
	}

	public void Call_LogAdd(MonoBehaviour_Event _sender, string _log, int _count)
	{
		Send(_sender, MSG_TYPE.LOG_ADD, _log, _count.ToString());
	}

	public void OfferWall_ver(MonoBehaviour_Event _sender)
	{
		Send(_sender, MSG_TYPE.OFFERWALL_VER);
	}

	public void OfferWall_list(MonoBehaviour_Event _sender, string _storeType)
	{
		Send(_sender, MSG_TYPE.OFFERWALL_LIST, _storeType);
	}

	//============================================================
	// 응답 대기
	//============================================================
	/// <summary>
	/// Waits for _sender's next reply (of _type, or any when NONE) and fills _result: the reply to
	/// the oldest request of that sender no one waits for yet, else the next one to come. Without
	/// a connection it ends at once with OFFLINE; after RECEIVE_TIMEOUT seconds with TIMEOUT.
	/// </summary>
	public IEnumerator Receive_Coroutine(MonoBehaviour_Event _sender, QueueObj _result, MSG_TYPE _type = MSG_TYPE.NONE)
	{
		_result.IsError = ERROR_TYPE.NONE;
		_result.m_netType = _type;
		_result.m_msg_sand = string.Empty;
		_result.m_msg_receive = new MSG_paser(string.Empty, 0);

		Waiter _waiter = new Waiter();
		_waiter.m_sender = _sender;
		_waiter.m_type = _type;
		_waiter.m_result = _result;
		_waiter.m_deadline = Now + RECEIVE_TIMEOUT;
		foreach (Request _req in m_requests)
		{
			if (_req.m_taken == false && _req.m_sender == _sender && (_type == MSG_TYPE.NONE || _req.m_type == _type))
			{
				_req.m_taken = true;
				_waiter.m_request = _req;
				_result.m_netType = _req.m_type;
				_result.m_msg_sand = _req.m_text;
				break;
			}
		}
		m_waiters.Add(_waiter);

		while (true)
		{
			Pump();
			if (_waiter.m_done == false && IsConnect() == false)
			{
				Finish(_waiter, ERROR_TYPE.OFFLINE, _result.m_netType, string.Empty, 0);
			}
			if (_waiter.m_done == false && Now >= _waiter.m_deadline)
			{
				Finish(_waiter, ERROR_TYPE.TIMEOUT, _result.m_netType, string.Empty, 0);
			}
			if (_waiter.m_done == true)
			{
				yield break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Gives up _sender's requests no one waits for yet: their replies still reach its Event, but no
	/// later Receive_Coroutine takes them.
	/// </summary>
	public void Clear_Coroutine(MonoBehaviour _sender)
	{
		foreach (Request _req in m_requests)
		{
			if ((object)_req.m_sender == (object)_sender)
			{
				_req.m_taken = true;
			}
		}
	}

	/// <summary>
	/// Hands on what has arrived; NetSocket.Update and every waiting Receive_Coroutine call it each
	/// frame. While replies are due it waits a few milliseconds once a frame, so a near server's
	/// reply comes in the frame it is sent or the next.
	/// </summary>
	public void Pump()
	{
		if (m_pumping == true)
		{
			return;
		}
		m_pumping = true;
		try
		{
			Keep_Connection();
			bool _open = IsConnect();
			if (_open == true && m_requests.Count > 0 && m_waitFrame != Time.frameCount)
			{
				m_waitFrame = Time.frameCount;
				m_socket.WaitReceive(FRAME_WAIT_MS);
			}
			string _line;
			while (m_socket != null && m_socket.TryReceive(out _line))
			{
				Take_Line(_line);
			}
			if (_open == false || IsConnect() == false)
			{
				Fail_All(ERROR_TYPE.OFFLINE);
			}
			Expire();
		}
		finally
		{
			m_pumping = false;
		}
	}

	//============================================================
	// 내부
	//============================================================
	private void Send(MonoBehaviour_Event _sender, MSG_TYPE _type, params string[] _args)
	{
		Send_Text(_sender, _type, _args.Length == 0 ? _type.ToString() : _type + "\t" + MSG_paser.Join(_args));
	}

	/// <summary>
	/// Sends a request as it travels: "seq \t TYPE \t tokens..." (_text is all but the seq). A login is
	/// followed by the stars saved on this device, so the server counts the stars earned offline.
	/// </summary>
	private void Send_Text(MonoBehaviour_Event _sender, MSG_TYPE _type, string _text)
	{
		Request _req = new Request();
		_req.m_seq = ++m_seq;
		_req.m_sender = _sender;
		_req.m_type = _type;
		_req.m_text = _text;
		_req.m_deadline = Now + RECEIVE_TIMEOUT;
		m_requests.Add(_req);
		if (IsConnect() == true)
		{
			m_socket.Send(_req.m_seq + "\t" + _req.m_text);
			if ((_type == MSG_TYPE.LOGIN || _type == MSG_TYPE.SOCIAL_LOGIN) && PlayerPrefs.HasKey("OFF_gem"))
			{
				Send(null, MSG_TYPE.VALUE_SET, "gem", LOADTEXT("OFF_gem", "0"));	// 오프라인에서 모은 별을 서버에
			}
		}
	}

	private NetSocket Find_Socket()
	{
		if (m_socket != null)
		{
			return m_socket;
		}
		GameObject _go = GameObject.Find("GUI_Mgr");
		if (_go == null)
		{
			_go = new GameObject("GUI_Mgr");
			GameObject.DontDestroyOnLoad(_go);
		}
		NetSocket _socket = _go.GetComponent<NetSocket>();
		if (_socket == null)
		{
			_socket = _go.AddComponent<NetSocket>();
		}
		return _socket;
	}

	/// <summary>
	/// Connects again when asked to; once back, sends the kept login first.
	/// </summary>
	private void Keep_Connection()
	{
		if (m_socket == null)
		{
			return;
		}
		if (m_socket.Poll_Opened() == true)
		{
			Debug.Log("Net_ST: connected again to " + m_host + ":" + m_port);
			if (string.IsNullOrEmpty(m_Q_LoginMsg) == false)
			{
				Send_Text(null, Parse_Type(new MSG_paser(m_Q_LoginMsg, 0).NextToken()), m_Q_LoginMsg);
			}
		}
		else if (m_keep == true && m_socket.IsOpen == false && m_socket.IsOpening == false && Now >= m_nextRetry)
		{
			m_nextRetry = Now + RETRY_SECONDS;
			m_socket.Open_Async(m_host, m_port, CONNECT_TIMEOUT_MS);
		}
	}

	/// <summary>
	/// One line from the server: "seq \t TYPE \t tokens..."; seq 0 is a message the server pushes.
	/// </summary>
	private void Take_Line(string _line)
	{
		int _tab1 = _line.IndexOf('\t');
		int _seq;
		if (_tab1 < 0 || int.TryParse(_line.Substring(0, _tab1), out _seq) == false)
		{
			Debug.LogWarning("Net_ST: bad line from the server [" + _line + "]");
			return;
		}
		int _tab2 = _line.IndexOf('\t', _tab1 + 1);
		string _name = _tab2 < 0 ? _line.Substring(_tab1 + 1) : _line.Substring(_tab1 + 1, _tab2 - _tab1 - 1);
		int _start = _tab2 < 0 ? _line.Length + 1 : _tab2 + 1;
		MSG_TYPE _type = Parse_Type(_name);
		bool _isError = _name.StartsWith("SERVER_MSG_");

		if (_seq == 0)
		{
			if (_type == MSG_TYPE.SERVER_MSG_DUPLICATE_LOGIN)
			{
				m_Q_LoginMsg = string.Empty;					// 다른 기기에서 로그인 : 다시 로그인하지 않는다
			}
			Call_Event(m_alertForm, _type, new MSG_paser(_line, _start));
			return;
		}

		Request _req = m_requests.Find(r => r.m_seq == _seq);
		if (_req == null)
		{
			return;												// 이미 포기한 요청의 답
		}
		m_requests.Remove(_req);
		Take_Reply(_req, _type, _isError, new MSG_paser(_line, _start));
		Call_Event(_req.m_sender, _type, new MSG_paser(_line, _start));

		Waiter _waiter = m_waiters.Find(w => w.m_request == _req);
		if (_waiter == null && _req.m_taken == false)
		{
			_waiter = m_waiters.Find(w => w.m_request == null && w.m_sender == _req.m_sender
				&& (w.m_type == MSG_TYPE.NONE || w.m_type == _req.m_type));
		}
		if (_waiter != null)
		{
			_waiter.m_result.m_msg_sand = _req.m_text;
			Finish(_waiter, _isError ? ERROR_TYPE.SERVER : ERROR_TYPE.NONE, _type, _line, _start);
		}
	}

	/// <summary>
	/// What Net_ST keeps from a reply before the game reads it.
	/// </summary>
	private void Take_Reply(Request _req, MSG_TYPE _type, bool _isError, MSG_paser _msg)
	{
		if (_isError == true)
		{
			if (_req.m_type == MSG_TYPE.LOGIN || _req.m_type == MSG_TYPE.SOCIAL_LOGIN)
			{
				m_Q_LoginMsg = string.Empty;
			}
			return;
		}
		try
		{
			switch (_type)
			{
				case MSG_TYPE.JOIN:
					SAVETEXT("LOGIN_UID", _msg.NextToken());
					break;
				case MSG_TYPE.LOGIN:
				case MSG_TYPE.SOCIAL_LOGIN:
					SAVETEXT("LOGIN_UID", _msg.NextToken());
					m_Q_LoginMsg = _req.m_text;
					break;
				case MSG_TYPE.INVEN_DB:
					if (_msg.NextToken() == "ok")
					{
						LitJson.JsonData _list = LitJson.JsonMapper.ToObject(_msg.NextToken());
						DIC_JSON_PRICE_DB = new Dictionary<int, LitJson.JsonData>();
						for (int i = 0; i < _list.Count; i++)
						{
							DIC_JSON_PRICE_DB[(int)_list[i]["uid"]] = _list[i];
						}
					}
					break;
				case MSG_TYPE.INVEN_NOW:
				case MSG_TYPE.INVEN_BUY:
				case MSG_TYPE.PAKAGE_BUY:
					if (_msg.NextToken() == "ok")
					{
						JSON_INVEN_NOW = LitJson.JsonMapper.ToObject(_msg.NextToken());
						if (_type != MSG_TYPE.INVEN_NOW)
						{
							Call_InvenMoney(null);								// 값을 치른 뒤의 보유 재화
						}
					}
					break;
				case MSG_TYPE.INVEN_MONEY:
					INVEN_GEM = int.Parse(_msg.NextToken());				// 서버의 별이 이 기기의 별
					SAVETEXT("OFF_gem", INVEN_GEM.ToString());
					break;
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Net_ST: reply " + _type + " not understood: " + e.Message);
		}
	}

	private void Call_Event(MonoBehaviour_Event _form, MSG_TYPE _type, MSG_paser _msg)
	{
		if (_form == null || (_form is UnityEngine.Object && (UnityEngine.Object)_form == null))
		{
			return;
		}
		try
		{
			_form.Event(_type, _msg);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	private void Finish(Waiter _waiter, ERROR_TYPE _error, MSG_TYPE _type, string _text, int _start)
	{
		_waiter.m_done = true;
		_waiter.m_result.IsError = _error;
		_waiter.m_result.m_netType = _type;
		_waiter.m_result.m_msg_receive = new MSG_paser(_text, _start);
		m_waiters.Remove(_waiter);
	}

	/// <summary>
	/// Ends every reply still awaited: the requests are dropped and their waiters get _error.
	/// </summary>
	private void Fail_All(ERROR_TYPE _error)
	{
		m_requests.Clear();
		foreach (Waiter _waiter in m_waiters.ToArray())
		{
			Finish(_waiter, _error, _waiter.m_result.m_netType, string.Empty, 0);
		}
	}

	private void Expire()
	{
		double _now = Now;
		foreach (Request _req in m_requests.ToArray())
		{
			if (_req.m_deadline <= _now && m_waiters.Exists(w => w.m_request == _req) == false)
			{
				m_requests.Remove(_req);
			}
		}
		foreach (Waiter _waiter in m_waiters.ToArray())
		{
			if (_waiter.m_deadline <= _now)
			{
				if (_waiter.m_request != null)
				{
					m_requests.Remove(_waiter.m_request);
				}
				Finish(_waiter, ERROR_TYPE.TIMEOUT, _waiter.m_result.m_netType, string.Empty, 0);
			}
		}
	}

	private static MSG_TYPE Parse_Type(string _name)
	{
		MSG_TYPE _type;
		if (_name.Length > 0 && char.IsLetter(_name[0]) && Enum.TryParse(_name, out _type))
		{
			return _type;
		}
		return _name.StartsWith("SERVER_MSG_") ? MSG_TYPE.SERVER_MSG_FAIL : MSG_TYPE.NONE;
	}

	private static string Apk_Type()
	{
		switch (Application.platform)
		{
			case RuntimePlatform.Android:		return "android_free";
			case RuntimePlatform.IPhonePlayer:	return "ios_free";
			default:							return "pc_web";
		}
	}
}
