using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// The game's client: the key-value store on this device, the player's offline data and the
/// currency counters.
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

	public bool IsConnect()
	{
		return false;
	}

	//============================================================
	// OFF 데이터 : 이 기기에 남기는 플레이어 정보
	//============================================================
	/// <summary>
	/// Keeps each value under "OFF_" + its name, then runs the callback. Saving "gem" or "hint" also
	/// sets INVEN_GEM or INVEN_HINT, since callers save a new total without always setting the counter.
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
					case "gem": INVEN_GEM = int.Parse(_pair.Value); break;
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
}
