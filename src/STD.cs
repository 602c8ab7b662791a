/*
 * A lazily created singleton holds the player's options (music, effects, notifications) and the
 * last played stage, rank and point. These values are read once from Net_ST text storage in the
 * constructor, and each setter writes its new value straight back. MAINMENU_POLICY is not cached:
 * every get and set goes to storage. Changing OPTION_NOTI calls Local_Push, which cancels every
 * scheduled local notification and then, if notifications are on, schedules four weeks of
 * Wednesday and Saturday 12:30 pushes.
 */
using UnityEngine;
using System;

public class STD
{
	public VIEW_STATE m_isView_MainPolicy;
	public VIEW_STATE m_isView_MainNotice;
	public VIEW_STATE m_isView_MainAttendance;
	public VIEW_STATE m_isView_MainOthergame;
	public string m_myNick = string.Empty;
	public string m_myNewMail = "0";
	public int m_attendanceCount = 0;
	public int m_server_app_ver;
	public string m_skeleton_json = string.Empty;
	
	private bool m_isBGM = true;
	private bool m_isFX = true;
	private bool m_isNOTI = true;
	private string m_textSTAGE = string.Empty;
	private int m_textRANK, m_textPOINT;
	
	private STD()
	{
		// Booleans are stored as the text "true" or "false". A missing key reads as true, and any
		// stored text other than "true" reads as false.
		m_isBGM = Net_ST.I.LOADTEXT("OPTION_BGM", "true") == "true";
		m_isFX = Net_ST.I.LOADTEXT("OPTION_FX", "true") == "true";
		m_isNOTI = Net_ST.I.LOADTEXT("OPTION_NOTI", "true") == "true";
		m_textSTAGE = Net_ST.I.LOADTEXT("PLAYING_STAGE", "- / -");
		// int.Parse throws if the stored text is not an integer. Missing keys give 0 for rank and
		// 100 for point.
		m_textRANK = int.Parse(Net_ST.I.LOADTEXT("PLAYING_RANK", "0"));
		m_textPOINT = int.Parse(Net_ST.I.LOADTEXT("PLAYING_POINT", "100"));
	}
	private static STD instance;
	public static STD I
	{
		get
		{
			// The instance is built on first access, so Net_ST.I must already be able to load text
			// at that moment.
			if(instance == null) instance = new STD();
			return instance;
		}
	}
	
	public bool MAINMENU_POLICY 
	{ 
		get
		{
			return Net_ST.I.LOADTEXT("MAINMENU_POLICY", "false") == "true";
		}
		set
		{
			Net_ST.I.SAVETEXT("MAINMENU_POLICY", value ? "true" : "false");
		}
	}
	
	public bool OPTION_BGM { get { return m_isBGM; } 		
		set 
		{ 
			m_isBGM = value;
			Net_ST.I.SAVETEXT("OPTION_BGM", value?"true" : "false");
		} 
	}
	public bool OPTION_FX { get { return m_isFX; } 		
		set 
		{ 
			m_isFX = value;
			Net_ST.I.SAVETEXT("OPTION_FX", value?"true" : "false");
		} 
	}
	public bool OPTION_NOTI { get { return m_isNOTI; } 		
		set 
		{ 
			m_isNOTI = value;
			Net_ST.I.SAVETEXT("OPTION_NOTI", value?"true" : "false");
			// The schedule is rebuilt at once, so switching notifications off removes pending
			// pushes.
			Local_Push();
		} 
	}
	public string PLAYING_STAGE { get { return m_textSTAGE; } set { m_textSTAGE = value; Net_ST.I.SAVETEXT("PLAYING_STAGE", value); } }
	public int PLAYING_RANK { get { return m_textRANK; } set { m_textRANK = value; Net_ST.I.SAVETEXT("PLAYING_RANK", value.ToString()); } }
	public int PLAYING_POINT { get { return m_textPOINT; } set { m_textPOINT = value; Net_ST.I.SAVETEXT("PLAYING_POINT", value.ToString()); } }
	
	
	
	
	public void Local_Push()
	{
		// Cancelling first keeps repeated calls from stacking duplicate schedules.
		IXVIRO.I.Local_PUSH_CancelAll(); //전부 취소.
		
		if (OPTION_NOTI)
		{
			FourWeekPush(DayOfWeek.Wednesday);
			FourWeekPush(DayOfWeek.Saturday);
		}
	}
	
	private void FourWeekPush(DayOfWeek dayofWeek)
	{
		DateTime t = DateTime.Now;
		// On the target day at 13:00 the push moves to next week, while at 12:00 the same day it
		// is kept. On other days the loop below walks forward to the next matching weekday.
		if ((t.DayOfWeek == dayofWeek) && (t.Hour > 12 || (t.Hour == 12 && t.Minute >= 30))) t = t.AddDays(7); //당일 지나면 다음주로
		while (t.DayOfWeek != dayofWeek) t = t.AddDays(1);
		DateTime pushTime = new DateTime(t.Year, t.Month, t.Day, 12, 30, 0);
		
		string _title = "100 " + IXVIRO.I.Trans("별");
		string _content = IXVIRO.I.Trans("(Push) '환경설정'에서 ON/OFF 가능");
		if (Application.platform == RuntimePlatform.IPhonePlayer) _content = _title + "\r\n" + _content;
		
		// Ids combine the week number and the weekday, for example "weekPush0Wednesday". The delay
		// is the number of seconds from now until pushTime.
		IXVIRO.I.Local_PUSH("weekPush0" + dayofWeek, _title, _content, (int)((pushTime - DateTime.Now).TotalSeconds));
		
		// 604800 seconds, one week. Weeks 1 to 3 add one, two and three of these to the first
		// delay.
		int _week_seconds = 60 * 60 * 24 * 7;
		
		IXVIRO.I.Local_PUSH("weekPush1" + dayofWeek, _title, _content, (int)((pushTime - DateTime.Now).TotalSeconds) + _week_seconds);
		IXVIRO.I.Local_PUSH("weekPush2" + dayofWeek, _title, _content, (int)((pushTime - DateTime.Now).TotalSeconds) + (_week_seconds * 2));
		IXVIRO.I.Local_PUSH("weekPush3" + dayofWeek, _title, _content, (int)((pushTime - DateTime.Now).TotalSeconds) + (_week_seconds * 3));
	}
}
