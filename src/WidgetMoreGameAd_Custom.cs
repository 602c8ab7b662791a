/*
 * Shows a strip of cross-promotion rows that scrolls by itself. Start switches animated icons to
 * plain icons on devices with less than 800 MB of memory (except in the Windows editor), registers
 * the template row, and runs Check_List. Check_List compares the server's offer-wall version with
 * the saved one, downloads and saves the list only when the version differs, then rebuilds the
 * rows in shuffled order and loads their images one at a time. Update waits m_stopTime seconds,
 * eases the table one row to the left, and calls Swipe on arrival to rotate the rows and reset the
 * table. It also steps the front icon's sprite strip at 10 frames per second. Press_URL pauses all
 * of this for 4 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class WidgetMoreGameAd_Custom : MonoBehaviour, MonoBehaviour_Event
{
	public enum AD_TYPE
	{
		LONG,
		ICON,
		ICON_ANI,
	}
	public AD_TYPE m_AD_TYPE = AD_TYPE.ICON_ANI;
	public UISprite m_frame;
	public GameObject m_item_panel, m_item_table, m_item_rowObj;
	bool m_tableRepaint;
	public enum POPUP_TYPE
	{
		EXIT,
		OTHERS,
	}
	public float m_stopTime = 4f;
	/// <summary>
	/// m_pressStopTime counts down the pause after a press. m_dtNext counts unscaled seconds since
	/// the last swipe and drives both the scroll start and the frame animation.
	/// </summary>
	private float m_pressStopTime = -10f, m_dtNext = -5f;
	bool m_isScroll;
	int m_moveTarget, m_moveOrigin;
	bool m_doScroll = false;
	GameObject m_item_Fst;
	Dictionary<string, string> m_dicProduct = new Dictionary<string, string>();
	Dictionary<string, GameObject> m_dicRow = new Dictionary<string, GameObject>();
	
	void Start()
	{
		int ssm = SystemInfo.systemMemorySize;
		if (Application.platform != RuntimePlatform.WindowsEditor && ssm < 800)
		{
			if (m_AD_TYPE == AD_TYPE.ICON_ANI)
			{
				m_AD_TYPE = AD_TYPE.ICON;
			}
		}
		// The template row is kept in m_dicRow under its own name. It has no product entry, so
		// clicking it opens nothing.
		m_dicRow.Add(m_item_rowObj.name, m_item_rowObj);
		m_item_rowObj.SetActive(false);
		StartCoroutine(Check_List());
	}
	
	public void Event(MSG_TYPE _msg_type, MSG_paser _msg)
	{
	}
	UITexture _texture;
	void Swipe(bool _onlyFind = false)
	{
		m_doScroll = false;
		m_dtNext = 0f;
		m_item_table.transform.localPosition = new Vector3(m_moveOrigin, 0, 0);
		
		Vector3 _v3 = new Vector3();
		List<string> _list = m_dicRow.Keys.ToList();
		
		if (!_onlyFind)
		{
			// Each row takes the position of the row before it, and the first row takes the saved
			// position of the last. For example, rows A, B, C at x 0, 120, 240 end at 240, 0, 120.
			// When _onlyFind is true, only the front-row search below runs.
			for (int i = _list.Count - 1; i >= 0; i--)
			{
				if (i == _list.Count - 1) _v3 = m_dicRow[_list[i]].transform.localPosition;
				m_dicRow[_list[i]].transform.localPosition = i == 0 ? _v3 : m_dicRow[_list[i - 1]].transform.localPosition;
			}
			// Resets the outgoing front icon to its first frame before a new front row is chosen.
			if (m_item_Fst != null && m_AD_TYPE == AD_TYPE.ICON_ANI)
			{
				_texture = m_item_Fst.transform.Find("poster").gameObject.GetComponent<UITexture>();
				if (_texture.mainTexture != null)
				{
					// Height/width is the fraction of the strip one square frame covers, e.g. a
					// 640 wide, 64 high strip gives 0.1; resetting the rect shows frame 0 again.
					_f_w = 1f * _texture.mainTexture.height / _texture.mainTexture.width;
					_texture.uvRect = new Rect(0f, 0f, _f_w, 1f);
				}
			}
		}
		
		m_item_Fst = null;
		// The new front row is the one nearest the panel origin, measured as the smallest squared
		// distance in table space. Its strip fraction goes into _f_w.
		for (int i = _list.Count - 1; i >= 0; i--)
		{
			if (m_item_Fst == null ||
				(m_item_Fst.transform.localPosition + m_item_table.transform.localPosition).sqrMagnitude > (m_dicRow[_list[i]].transform.localPosition + m_item_table.transform.localPosition).sqrMagnitude)
			{
				m_item_Fst = m_dicRow[_list[i]];
				_texture = m_item_Fst.transform.Find("poster").gameObject.GetComponent<UITexture>();
				// A row without a texture becomes the front row but keeps the previous _f_w.
				if (_texture.mainTexture == null) continue;
				_f_w = 1f * _texture.mainTexture.height / _texture.mainTexture.width;
			}
		}
	}
	float _f_w = 1f;
	void Update()
	{
		if (m_pressStopTime > 0)
		{
			m_pressStopTime -= Time.unscaledDeltaTime;
			// While paused, scrolling, animation and table repaint are all skipped.
			return;
		}
		
		if (!m_doScroll && m_dicRow.Count > 0 && m_dtNext > m_stopTime)
		{
			m_doScroll = true;
			// For example, with a row width of 116, padding of 10, a panel width of 600 and scale
			// 1: origin = -(300 + 10) = -310, and target = -310 - 136 = -446.
			int rowWidth = m_item_rowObj.GetComponent<UISprite>().width;
			int padding = (int)m_item_table.GetComponent<UITable>().padding.x;
			m_moveOrigin = -(int)(m_item_panel.GetComponent<UIPanel>().width / 2f + padding);
			m_moveTarget = (int)(m_moveOrigin - (rowWidth + padding * 2) * m_item_table.transform.localScale.x);
		}
		else
		{
			if (m_doScroll)
			{
				// Moves a tenth of the remaining distance each frame, so the motion slows as it
				// nears the target.
				m_item_table.transform.localPosition += (new Vector3(m_moveTarget, 0, 0) - m_item_table.transform.localPosition) / 10;
				Vector3 _v3 = m_item_panel.transform.localPosition;
				// The panel offset shrinks by 10% each frame and is never set below x = 7.
				_v3 *= 0.9f;
				if (_v3.x < 7) _v3.x = 7;
				m_item_panel.transform.localPosition = _v3;
				
				m_item_table.GetComponent<UICenterOnChild>().enabled = false;
				
				// A squared gap under 0.1 means the table is within about 0.32 units of the
				// target.
				if ((m_item_table.transform.localPosition.x - m_moveTarget) * (m_item_table.transform.localPosition.x - m_moveTarget) < 0.1f)
				{
					Swipe();
				}
			}
			m_dtNext += Time.unscaledDeltaTime;
			if (m_item_Fst != null && m_AD_TYPE == AD_TYPE.ICON_ANI)
			{
				// A ratio of 1 means a single square frame. Clearing m_item_Fst stops animating
				// until the next Swipe.
				if (_f_w == 1f) //사각 비율 형태는 움직일 필요없으므로.
				{
					m_item_Fst = null;
				}
				else
				{
					// The frame index is floor(m_dtNext / 0.1), and the offset wraps modulo 1.
					// With _f_w = 0.1, m_dtNext = 0.35 gives frame 3 and x = 0.3, while 1.05 gives
					// frame 10 and x of about 0.
					_texture.uvRect = new Rect(_f_w * (int)(m_dtNext / 0.1f) % 1f, 0f, _f_w, 1f);
				}
			}
		}
		// Image callbacks set this flag, so the table is laid out only once per frame, however
		// many images finished.
		if (m_tableRepaint)
		{
			m_tableRepaint = false;
			m_item_table.GetComponent<UITable>().Reposition();
			m_item_panel.GetComponent<UIScrollView>().ResetPosition();
		}
	}
	
	
	IEnumerator Check_List()
	{
		bool _is_new = false;
		// When offline, the previously saved list is used.
		if (!Net_ST.I.IsConnect())
		{
			if (Debug.isDebugBuild) IXVIRO.I.ShowToast("[오프라인] 기존의 리스트 불러오기", string.Empty);
			// 오프라인 일 경우 기존 로컬리스트 도로 불러오기
		}
		else
		{
			var _result = new Net_ST.QueueObj();
			ScriptNet _sander = new ScriptNet();
			Net_ST.I.OfferWall_ver(_sander);
			yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result, MSG_TYPE.NONE));
			// The first token is skipped, and the second is the server's list version.
			_result.m_msg_receive.NextToken();
			string _ver_new = _result.m_msg_receive.NextToken();
			string _ver_old = Net_ST.I.LOADTEXT("OFFERWALL_VER", string.Empty);
			// The full list is fetched only when the server answered with a version other than the
			// saved one; a failed request keeps the cached list.
			_is_new = _result.IsError == Net_ST.ERROR_TYPE.NONE && _ver_old != _ver_new;
			
			if (_is_new)
			{
				string _storeType = string.Empty;
				switch (Application.platform)
				{
					// The store name depends on the platform and publisher. Other platforms send
					// an empty store type.
					case RuntimePlatform.Android: 	_storeType = G.BuildSettings.PublisherType == PublisherType.Gamegate ? "google_gate" : "google"; 	break;
					case RuntimePlatform.IPhonePlayer: 	_storeType = G.BuildSettings.PublisherType == PublisherType.Gamegate ? "apple_gate" : "apple"; 		break;
					default: _storeType = string.Empty; break;
				}
				Net_ST.I.OfferWall_list(_sander, _storeType);
				yield return StartCoroutine(Net_ST.I.Receive_Coroutine(_sander, _result, MSG_TYPE.NONE));
				
				if (_result.IsError != Net_ST.ERROR_TYPE.NONE)
				{
					Debug.LogError("네트워크 에러 Check_List_0: " + _result.m_netType + "[" + _result.m_msg_sand + "]");
					IXVIRO.I.Default_Event(this, transform, _result.m_netType, _result.m_msg_receive);
					// An error here ends the coroutine and leaves the current rows untouched.
					yield break;
				}
				else
				{
					_result.m_msg_receive.NextToken();
					
					// The version is saved only together with a list that downloaded successfully,
					// so a failure is retried on the next run.
					Net_ST.I.SAVETEXT("OFFERWALL_VER", _ver_new);
					Net_ST.I.SAVETEXT("OFFERWALL_LIST", _result.m_msg_receive.GetText());
				}
			}
		}
		// The saved list starts with an entry count, followed by five tokens per entry. The second
		// token is the id, and the fourth is the picture path.
		MSG_paser _msg = new MSG_paser(Net_ST.I.LOADTEXT("OFFERWALL_LIST", string.Empty), 0);
		int _max = 0;
		// An empty or unreadable count gives 0, which hides the template and builds no rows.
		try { _max = int.Parse(_msg.NextToken()); } catch { }
		
		m_dicProduct.Clear();
		foreach (GameObject _o in m_dicRow.Values)
		{
			// Rows created by an earlier run are destroyed. The template is kept and registered
			// again.
			if (_o != m_item_rowObj) Destroy(_o);
		}
		m_dicRow.Clear();
		m_dicRow.Add(m_item_rowObj.name, m_item_rowObj);
		m_item_rowObj.SetActive(_max > 0);
		List<int> m_shuffleIndex = new List<int>(_max);
		for (int i = 0; i < _max; i++) m_shuffleIndex.Add(i);
		Dictionary<int, string> m_dicShuffle = new Dictionary<int, string>();
		for (int i = 0; i < _max; i++)
		{
			_msg.NextToken();
			string _gs = _msg.NextToken();
			_msg.NextToken();
			string _pic = _msg.NextToken();
			_msg.NextToken();
			// Each entry takes a distinct random slot from the indices still free, so the keys 0
			// to _max-1 form a random order.
			int _r = m_shuffleIndex[UnityEngine.Random.Range(0, m_shuffleIndex.Count)];
			m_shuffleIndex.Remove(_r);
			m_dicShuffle.Add(_r, _gs + "`" + _pic);
		}
		
		for (int i = 0; i < _max; i++)
		{
			string _id = m_dicShuffle[i].Split('`')[0];
			string _icon = m_dicShuffle[i].Split('`')[1];
			// Row names follow the form "Item_i", which Click_URL uses to look up the product id.
			string _key = "Item_" + i;
			if (!m_dicRow.ContainsKey(_key))
			{
				GameObject _item = Instantiate(m_item_rowObj, m_item_table.transform);
				_item.name = _key;
				m_dicRow.Add(_key, _item);
			}
			if (!m_dicProduct.ContainsKey(_key)) m_dicProduct.Add(_key, _id);
			
			m_dicRow[_key].SetActive(false);
			
			switch (m_AD_TYPE)
			{
				case AD_TYPE.LONG:
					// The suffix goes in before the last dot. For example, "a/b.png" becomes
					// "a/b_l.png", and the icon types use "_i" or "_a".
					yield return StartCoroutine(ImageLoad(m_dicRow[_key], _icon.Insert(_icon.LastIndexOf('.'), "_l")));
					break;
				case AD_TYPE.ICON:
					yield return StartCoroutine(ImageLoad_ani_icon(m_dicRow[_key], _icon.Insert(_icon.LastIndexOf('.'), "_i")));
					break;
				case AD_TYPE.ICON_ANI:
					yield return StartCoroutine(ImageLoad_ani_icon(m_dicRow[_key], _icon.Insert(_icon.LastIndexOf('.'), "_a")));
					break;
				default:
					break;
			}
		}
		// Scrolling starts once m_dtNext exceeds m_stopTime, so the first scroll begins on the
		// next frame with nonzero time.
		m_dtNext = m_stopTime;
		// The panel's offset is folded into the table, so Update's easing of the panel starts from
		// zero.
		m_item_table.transform.localPosition += m_item_panel.transform.localPosition;
		m_item_panel.transform.localPosition = Vector3.zero;
	}
	
	IEnumerator ImageLoad(GameObject target, string url)
	{
		if (url != null)
		{
			target.SetActive(true);
			// The wide layout uses 716 units per row, while icon rows use 116.
			target.GetComponent<UISprite>().width = 716;
			// The row stays hidden if the texture fails to load. Either way, a table repaint is
			// requested.
			yield return IXVIRO.I.Load_Texture(url, (IXVIRO.Texture2DResult result) =>
				                                {
				if (result.m_texture != null)
				{
					target.transform.Find("poster").gameObject.GetComponent<UITexture>().mainTexture = result.m_texture;
				}
				else
				{
					target.SetActive(false);
				}
				m_tableRepaint = true;
			});
			yield return new WaitForEndOfFrame();
		}
	}
	
	
	IEnumerator ImageLoad_ani_icon(GameObject target, string url)
	{
		if (url != null)
		{
			target.SetActive(true);
			target.GetComponent<UISprite>().width = 116;
			yield return IXVIRO.I.Load_Texture(url, (IXVIRO.Texture2DResult result) =>
				                                {
				if (result.m_texture != null)
				{
					UITexture _texture = target.transform.Find("poster").gameObject.GetComponent<UITexture>();
					_texture.mainTexture = result.m_texture;
					// Shows only the first square frame of a horizontal strip, using a width
					// fraction of height/width.
					_texture.uvRect = new Rect(0f, 0f, 1f * _texture.mainTexture.height / _texture.mainTexture.width, 1f);
				}
				else
				{
					target.SetActive(false);
				}
				m_tableRepaint = true;
			});
			yield return new WaitForEndOfFrame();
		}
	}
	
	public void Click_URL(GameObject _row)
	{
		// The template row has no entry in m_dicProduct and opens nothing.
		m_dicProduct.TryGetValue(_row.name, out string url);
		
		// Entries whose id contains "comingsoon" (in any letter case) are not clickable.
		if (string.IsNullOrEmpty(url) || url.ToLower().Contains("comingsoon")) return;
		
		switch (Application.platform)
		{
			// On iOS the id is appended to an App Store link. On other platforms it becomes a Play
			// Store market link with a referrer built from the product name.
			case RuntimePlatform.IPhonePlayer: url = "https://itunes.apple.com/app/id" + url; break;
			default: url = "market://details?id=" + url + "&referrer=ow_" + G.BuildSettings.UrlEncodedProductName; break;
		}
		
		if (string.IsNullOrEmpty(url)) return;
		Net_ST.I.Call_LogAdd(this, "크로스마케팅-배너(" + m_AD_TYPE.ToString() + ")", 1);
		Application.OpenURL(url);
		if (Debug.isDebugBuild) Debug.Log("클릭 URL : " + url);
	}
	
	public void Press_URL()
	{
		// Pauses auto-scroll and animation for 4 unscaled seconds and turns center-on-child back
		// on, so a drag snaps to a row. Update turns it off again when the next scroll starts.
		m_pressStopTime = 4f;
		m_item_table.GetComponent<UICenterOnChild>().enabled = true;
	}
}
