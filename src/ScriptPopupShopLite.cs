/*
 * Runs a shop popup that lists server-priced items and limited-time packages, and sells hints,
 * gems and ad rewards. Start requests the package list, and the PAKAGE_DB reply builds package
 * rows and then requests the inventory. The first successful INVEN_NOW reply asks for the packages
 * once more, and only the second one builds the item rows. Purchases go down three paths: a server
 * buy confirmed through CallBack, local hint trades saved with OFF_Save, and store payments
 * credited in InAppResultFunc. m_UI_SATATE gates every touch handler. Close starts the exit tween,
 * and Closed destroys the popup once the shadow has faded.
 */
using UnityEngine;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System;

public class ScriptPopupShopLite : MonoBehaviour, MonoBehaviour_Event {
	/// <summary>
	/// CREATED lasts until the shadow fade-in ends, and input is accepted only in READY_TOUCH.
	/// Close sets CLOSE_ANI, and Closed sets CLOSED just before destroying the object.
	/// </summary>
	public enum UI_STATE { CREATED, READY_TOUCH, CLOSE_ANI, CLOSED };
	/// <summary>
	/// ShopDetail, ShopDetail_Pakage, Close and the back key in Update all do nothing unless this
	/// is READY_TOUCH.
	/// </summary>
	public UI_STATE m_UI_SATATE;

	public GameObject m_sprite_shadow;
	public GameObject m_shop_0_item_panel;
	public GameObject m_shop_0_item_table;
	public GameObject m_RowBase_item;
	public GameObject m_RowBase_event;
	public GameObject m_ShopDetail;
	public GameObject m_ShopDetail_Pakage;
	public GameObject m_Restore_button;
	public UILabel m_Label_Gem;
	public UILabel m_Label_Hint_Count;
	/// <summary>
	/// Maps each instantiated item row to its price-DB JSON entry. CallBack and the INVEN_BUY reply
	/// read "uid" through m_Buy_Target. SetLayout destroys and refills it.
	/// </summary>
	private Dictionary<GameObject, LitJson.JsonData> m_dic_Items = new Dictionary<GameObject, LitJson.JsonData>();
	/// <summary>
	/// Maps each package row to its package JSON, which ShopDetail_Pakage passes to the detail
	/// popup for the clicked row.
	/// </summary>
	private Dictionary<GameObject, LitJson.JsonData> m_dic_Package = new Dictionary<GameObject, LitJson.JsonData>();
	/// <summary>
	/// World position set by Link_Label, used as the destination of the flying item icon after a
	/// successful buy.
	/// </summary>
	private Vector3 m_Fly_item_target;
	/// <summary>
	/// Row picked in ShopDetail. It must still be a key of m_dic_Items when the confirm answer and
	/// the INVEN_BUY reply arrive, or the dictionary lookup throws.
	/// </summary>
	private GameObject m_Buy_Target;

	[SerializeField]
	protected GameObject m_TapjoyButton = null;

	[SerializeField]
	protected GameObject m_RewardAdButton = null;

	/// <summary>
	/// Raised whenever rows are rebuilt or a package image arrives. Update then repositions the
	/// table once on the next frame.
	/// </summary>
	private bool m_tableRepaint = false;


	// Use this for initialization
	void Start() {
		// Kept false while the shop is open. Closed, InAppResultFunc and the ad callback set it
		// back to true.
		GlobalInputManager.AppPauseCheck = false;

		// Removed in Closed by UnregisterListenerAll.
		G.EventSystem.RegisterListener<OnSpendTapjoyCurrency>(OnSpendTapjoyCurrency);

		m_UI_SATATE = UI_STATE.CREATED;

		if (m_RowBase_item != null) {
			m_RowBase_item.SetActive(false);
		}
		if (m_RowBase_event != null) {
			m_RowBase_event.SetActive(false);
		}

		// Created before the request so the PAKAGE_DB reply can Clear and Add into it. Because it
		// is no longer null, ToggleChange will not request again.
		DIC_JSON_PAKAGE_DB = new Dictionary<string, JsonData>();
		Net_ST.I.Call_PakageDB(this);
		// These two publisher types hide the Tapjoy button and stretch the ad button to width 530
		// at x 0. Otherwise the ad button is narrowed to 248 and moved to x 139, beside the Tapjoy
		// button.
		if (G.BuildSettings.PublisherType == PublisherType.Linevungle || G.BuildSettings.PublisherType == PublisherType.Norlavik)
		{
			m_TapjoyButton.SetActive(false);
			Vector3 temp = m_RewardAdButton.transform.localPosition;
			temp.x = 0;
			m_RewardAdButton.transform.localPosition = temp;
			m_RewardAdButton.GetComponent<UISprite>().width = 530;
		}
		else
		{
			m_TapjoyButton.SetActive(true);
			Vector3 temp = m_RewardAdButton.transform.localPosition;
			temp.x = 139;
			m_RewardAdButton.transform.localPosition = temp;
			m_RewardAdButton.GetComponent<UISprite>().width = 248;
		}
	}


	/// <summary>
	/// Makes the first successful INVEN_NOW reply re-request packages instead of building items.
	/// Start → PAKAGE_DB → LoadInven → INVEN_NOW (false, set true, request packages) → PAKAGE_DB →
	/// LoadInven → INVEN_NOW (true) → SetLayout.
	/// </summary>
	bool m_tempVal_Package = false;
	/// <summary>
	/// Set by each store buy button before BuyItem and read in InAppResultFunc. -1 is the initial
	/// value and -2 marks the test product.
	/// </summary>
	private int InAppPurchaseItemId = -1;
	/// <summary>
	/// Set to 1, 2 or 3 by Shop_BuyHint_n and read when the hint confirm answer comes back to
	/// CallBack.
	/// </summary>
	private int BuyItemId = -1;

	/// <summary>
	/// Receives the answer string from confirm popups. Only the two purchase answers act; other
	/// answers, such as the failure acknowledgements, are only logged.
	/// </summary>
	public void CallBack(string _type) {
		Debug.Log("CallBack: " + _type);

		switch (_type) {
			case "ok_아이템구입": {		// 아이템 구매
					// The request is the row's uid with ":1" appended, for example uid 105 becomes
					// "105:1". The result comes back as MSG_TYPE.INVEN_BUY.
					Net_ST.I.Call_InvenBuy(this, m_dic_Items[m_Buy_Target]["uid"] + ":1");
				}
				break;

			case "ok_아이템구입_힌트":
				{
					// Gems and hints change only locally here, and SuccCall persists them. The
					// balance was checked when the button was pressed. For example, with BuyItemId
					// 2 and 800 gems, gems drop to 300 and hints rise by 55. Any other id changes
					// nothing, but SuccCall still runs.
					switch(BuyItemId)
                    {
						case 1:
							Net_ST.I.INVEN_GEM -= 1000;
							Net_ST.I.INVEN_HINT += 120;
							break;

						case 2:
							Net_ST.I.INVEN_GEM -= 500;
							Net_ST.I.INVEN_HINT += 55;
							break;

						case 3:
							Net_ST.I.INVEN_GEM -= 100;
							Net_ST.I.INVEN_HINT += 10;
							break;
					}

					SuccCall();
				}
				break;
		}
	}

	// Update is called once per frame
	void Update() {
		// The flag is cleared first, so a burst of layout changes causes one reposition and scroll
		// reset.
		if (m_tableRepaint) {
			m_tableRepaint = false;
			m_shop_0_item_table.GetComponent<UITable>().Reposition();
			m_shop_0_item_panel.GetComponent<UIScrollView>().ResetPosition();
		}

		switch (m_UI_SATATE) {
			case UI_STATE.CREATED: {
					// The intro is treated as finished once the shadow's TweenAlpha component is
					// no longer active and enabled.
					if (m_sprite_shadow.GetComponent<TweenAlpha>().isActiveAndEnabled == false) {
						m_UI_SATATE = UI_STATE.READY_TOUCH;
					}
				}
				break;

			case UI_STATE.READY_TOUCH: {

				}
				break;
		}

		// Both labels are rewritten every frame, so counter changes made anywhere show up on the
		// next frame.
		m_Label_Gem.text = Net_ST.I.INVEN_GEM.ToString();
		m_Label_Hint_Count.text = Net_ST.I.INVEN_HINT.ToString();

		if (m_UI_SATATE == UI_STATE.READY_TOUCH) {
			if (IXVIRO.I.Is_PRESS_BACK(this)) {
				Close();
			}
		}
	}

	/// <summary>
	/// Handles network replies. Each case reads its status tokens in order with NextToken, and
	/// unknown types go to Default_Event.
	/// </summary>
	public void Event(MSG_TYPE _msg_type, MSG_paser _msg) {
		switch (_msg_type) {

			case MSG_TYPE.PAKAGE_DB: {
					switch (_msg.NextToken()) {
						case "db": {
								// The second token is a JSON array, and each entry is keyed by its
								// "pid". A duplicate pid makes Dictionary.Add throw.
								JsonData JSON_PAKAGE = JsonMapper.ToObject(_msg.NextToken());
								DIC_JSON_PAKAGE_DB.Clear();
								for (int i = 0, imax = JSON_PAKAGE.Count; i < imax; ++i) {
									DIC_JSON_PAKAGE_DB.Add((string)JSON_PAKAGE[i]["pid"], JSON_PAKAGE[i]);
								}
								SetLayout_pakage();
							}
							break;

						default:
							IXVIRO.I.PopupOk(this, transform, "패키지상품 정보 오류", "패키지 정보 수신을 \r\n 실패했습니다.", "CallBack", "ok_패키지실패");
							break;
					}

					// Runs after both success and failure, so the inventory is always requested
					// after a package reply.
					LoadInven();
				}
				break;
			case MSG_TYPE.PAKAGE_BUY: {
					m_UI_SATATE = UI_STATE.READY_TOUCH;
					break;
				}

			case MSG_TYPE.INVEN_DB: {
					if (_msg.NextToken() != "ok") {
						IXVIRO.I.PopupOk(this, transform, "인벤 정보 오류", "인벤토리 정보 수신을 \r\n 실패했습니다.", "CallBack", "ok_인벤실패");
					}
					// Touch is re-enabled even after a failure, so the popup can still be closed.
					m_UI_SATATE = UI_STATE.READY_TOUCH;
				}
				break;

			case MSG_TYPE.INVEN_NOW: {
					if (_msg.NextToken() == "ok") {
						if (!m_tempVal_Package) {
							m_tempVal_Package = true;
							Net_ST.I.Call_PakageDB(this);
						}
						else {
							SetLayout();
						}
					}
					else {
						IXVIRO.I.PopupOk(this, transform, "인벤 정보 오류", "인벤토리 정보 수신을 \r\n 실패했습니다.", "CallBack", "ok_인벤실패");
					}

					m_UI_SATATE = UI_STATE.READY_TOUCH;
				}
				break;

			case MSG_TYPE.INVEN_BUY: {
					string RET = _msg.NextToken();
					switch (RET) {
						case "ok": {
								// The icon flies from the bought row to m_Fly_item_target, then
								// the item rows are rebuilt.
								IXVIRO.I.FlyItem(this,
											m_Buy_Target.transform.position,
											m_Fly_item_target,
											m_dic_Items[m_Buy_Target]["uid"].ToString(), null);

								SetLayout();
							}
							break;

						default: {
								// The raw status token is shown in the failure message.
								IXVIRO.I.PopupOk(this, transform, "아이템 구입 실패", RET + "로 아이템 구입을 \r\n 실패했습니다.", "CallBack", "ok_구입실패");
								break;
							}
					}

					m_UI_SATATE = UI_STATE.READY_TOUCH;
				}
				break;

			default: {
					IXVIRO.I.Default_Event(this, transform, _msg_type, _msg);
				}
				break;
		}
	}

	public void ToggleChange(GameObject _go) {
		// Requests packages only when "Tab 2" is switched on and the package dictionary is still
		// null.
		if (_go.name == "Tab 2" && DIC_JSON_PAKAGE_DB == null && _go.GetComponent<UIToggle>().value) {
			DIC_JSON_PAKAGE_DB = new Dictionary<string, JsonData>();
			Net_ST.I.Call_PakageDB(this);
		}
	}

	void LoadInven() {
		// The replies arrive as INVEN_DB and INVEN_NOW and are handled in Event.
		Net_ST.I.Call_InvenDB(this);
		Net_ST.I.Call_InvenNow(this);
	}

	/// <summary>
	/// Destroys the old item rows, then builds one row per buyable price-DB entry that also exists
	/// in the local item table and has a positive price. Any exception aborts the loop and is
	/// logged, leaving only the rows built so far.
	/// </summary>
	public void SetLayout() {
		m_tableRepaint = true;
		foreach (var temp_item in m_dic_Items) {
			temp_item.Key.SetActive(false);
			Destroy(temp_item.Key);
		}
		m_dic_Items.Clear();

		List<string> table_Type = new List<string>();
		table_Type.AddRange(new string[] { "normal" });
		try {
			Dictionary<int, LitJson.JsonData> _DIC_JSON_PRICE_DB = Net_ST.I.DIC_JSON_PRICE_DB;
			foreach (var value in _DIC_JSON_PRICE_DB.Keys) {
				// Returns -1 when the id is not found in column 0 of the "item" table.
				int Row = IXVIRO.I.Table_FindRow("item", 0, value.ToString());

				if (!(bool)(_DIC_JSON_PRICE_DB[value]["is_buy"])) { continue; }		// 구매아이템인지 여부
				if (Row == -1) { Debug.LogError("Design_AttachSlot 에러 {서버와 클라간 아이템 테이블 불일치 [id:" + value + "]}"); continue; }	// 데이터가 존재하는지 여부

				int costType = 0;
				int costValue = 0;

				// Gem takes priority, then gold, then heart, and an entry with all three at zero
				// is skipped. For example, buy_gem 0 and buy_gold 300 give costType 0 and
				// costValue 300. costType is later used as the row index for the currency icon
				// sprite.
				if ((int)_DIC_JSON_PRICE_DB[value]["buy_gem"] > 0) {
					costValue = (int)_DIC_JSON_PRICE_DB[value]["buy_gem"];
					costType = 1;
				}
				else if ((int)_DIC_JSON_PRICE_DB[value]["buy_gold"] > 0) {
					costValue = (int)_DIC_JSON_PRICE_DB[value]["buy_gold"];
					costType = 0;
				}
				else if ((int)_DIC_JSON_PRICE_DB[value]["buy_heart"] > 0) {
					costValue = (int)_DIC_JSON_PRICE_DB[value]["buy_heart"];
					costType = 2;
				}
				else {
					continue;
				}

				GameObject temp = null;
				if (table_Type.Contains(IXVIRO.I.Table_Text("item", 1, Row))) {
					temp = Instantiate(m_RowBase_item);
					temp.transform.parent = m_shop_0_item_table.transform;
					temp.transform.localScale = m_shop_0_item_table.transform.localScale;
				}
				else {
					temp = Instantiate(m_RowBase_item);
					temp.transform.parent = m_shop_0_item_table.transform;
					temp.transform.localScale = m_shop_0_item_table.transform.localScale;
				}
				string frameName = IXVIRO.I.Table_Text("item", 4, Row);
				string AtlasName = "NguiAtlas/" + IXVIRO.I.Table_Text("item", 2, Row);

				temp.name = "Item_" + frameName;

				int InvenHaveCount = 0;
				// Adds up the counts of every inventory entry with this id, so stacks of 3 and 2
				// show 5. The badge is shown only when the total is above 0.
				for (int i = 0, imax = Net_ST.I.JSON_INVEN_NOW["item_list"].Count; i < imax; ++i) {
					if ((int)Net_ST.I.JSON_INVEN_NOW["item_list"][i]["id"] == value) {
						InvenHaveCount += (int)Net_ST.I.JSON_INVEN_NOW["item_list"][i]["count"];
					}
				}

				temp.transform.Find("Sprite_보유백판").gameObject.SetActive(InvenHaveCount > 0);
				temp.transform.Find("Sprite_보유백판").Find("Label_개수").GetComponent<UILabel>().text = InvenHaveCount.ToString();
				// The atlas is loaded from Resources under "NguiAtlas/" plus the name in column 2.
				temp.transform.Find("Sprite_아이콘").GetComponent<UISprite>().atlas = Resources.Load(AtlasName, typeof(UIAtlas)) as UIAtlas;
				temp.transform.Find("Sprite_아이콘").GetComponent<UISprite>().spriteName = IXVIRO.I.Table_Text("item", 3, Row);
				temp.transform.Find("Sprite_정보백판").Find("Label_아이템이름").GetComponent<UILabel>().text = IXVIRO.I.Table_Text("item", 4, Row);
				temp.transform.Find("Sprite_금액백판").Find("Sprite_아이콘").GetComponent<UISprite>().spriteName = IXVIRO.I.Table_Text("item", 3, costType);
				temp.transform.Find("Sprite_금액백판").Find("Label_금액").GetComponent<UILabel>().text = costValue.ToString();
				// Registered only after every field is filled, and activated last.
				m_dic_Items.Add(temp, _DIC_JSON_PRICE_DB[value]);


				temp.SetActive(true);
			}
		}
		catch (Exception e) {
			Debug.LogError("SetLayout 에러:" + e.Message);
		}
	}

	/// <summary>
	/// Rebuilds the package rows into the same table as the items, using the same cost priority as
	/// SetLayout. The try wraps the whole loop, so one bad entry stops all the packages after it.
	/// </summary>
	public void SetLayout_pakage() {
		m_tableRepaint = true;
		foreach (var temp_item in m_dic_Package) {
			temp_item.Key.SetActive(false);
			Destroy(temp_item.Key);
		}

		m_dic_Package.Clear();

		try {
			foreach (var value in DIC_JSON_PAKAGE_DB.Keys) {
				int costType = 0;
				int costValue = 0;

				if ((int)DIC_JSON_PAKAGE_DB[value]["buy_gem"] > 0) {
					costValue = (int)DIC_JSON_PAKAGE_DB[value]["buy_gem"];
					costType = 1;
				}
				else if ((int)DIC_JSON_PAKAGE_DB[value]["buy_gold"] > 0) {
					costValue = (int)DIC_JSON_PAKAGE_DB[value]["buy_gold"];
					costType = 0;
				}
				else if ((int)DIC_JSON_PAKAGE_DB[value]["buy_heart"] > 0) {
					costValue = (int)DIC_JSON_PAKAGE_DB[value]["buy_heart"];
					costType = 2;
				}
				else {
					continue;
				}

				GameObject temp = Instantiate(m_RowBase_event);
				temp.transform.parent = m_shop_0_item_table.transform;
				temp.transform.localScale = m_shop_0_item_table.transform.localScale;

				temp.name = "Item_" + value;

				// Parsed with invariant culture, and the brackets around HH are matched as literal
				// characters. A value in any other shape throws FormatException, which the catch
				// below logs.
				DateTime finishDate = System.DateTime.ParseExact((string)DIC_JSON_PAKAGE_DB[value]["date_limite"], "yyyy-MM-dd[HH]", System.Globalization.CultureInfo.InvariantCulture);
				temp.transform.Find("Sprite_정보백판").Find("Label_상품이름").GetComponent<UILabel>().text = (string)DIC_JSON_PAKAGE_DB[value]["name"];
				temp.transform.Find("Sprite_정보백판").Find("Label_마감날짜").GetComponent<UILabel>().text = finishDate.ToString("MM월 dd일 ") + "까지\r\n한정 판매 !!";
				temp.transform.Find("Sprite_할인률").Find("Label_퍼센트").GetComponent<UILabel>().text = ((int)DIC_JSON_PAKAGE_DB[value]["cost_per"]).ToString() + "%";
				temp.transform.Find("Sprite_정보백판").Find("Label_상품이름").GetComponent<UILabel>().text = (string)DIC_JSON_PAKAGE_DB[value]["name"];
				temp.transform.Find("Sprite_금액백판").Find("Sprite_아이콘").GetComponent<UISprite>().spriteName = IXVIRO.I.Table_Text("item", 3, costType);
				temp.transform.Find("Sprite_금액백판").Find("Label_금액").GetComponent<UILabel>().text = costValue.ToString();
				// The banner loads asynchronously, and ImageLoad raises m_tableRepaint when the
				// texture arrives.
				StartCoroutine(TextureLoad(temp.GetComponent<UITexture>(), (string)DIC_JSON_PAKAGE_DB[value]["img_url"]));

				m_dic_Package.Add(temp, DIC_JSON_PAKAGE_DB[value]);
				temp.SetActive(true);
			}
		}
		catch (Exception e) {
			Debug.LogError("SetLayout 에러:" + e.Message);
		}
	}

	public void Link_Label(GameObject _target) {
		m_Fly_item_target = _target.gameObject.transform.position;
	}

	/// <summary>
	/// Remembers the row and asks for confirmation. A "ok_아이템구입" answer leads CallBack to send the
	/// buy request.
	/// </summary>
	public void ShopDetail(GameObject _obj) {
		if (m_UI_SATATE != UI_STATE.READY_TOUCH) {
			return;
		}
		m_Buy_Target = _obj;
		IXVIRO.I.PopupYesNo(this,
						transform,
						"상품 구매",
						_obj.transform.Find("Sprite_정보백판").Find("Label_아이템이름").GetComponent<UILabel>().text + " 상품을\n구매 하시겠습니까?",
						"CallBack",
						"ok_아이템구입");
	}

	/// <summary>
	/// Works only for the Beltenexmolpay publisher. On success the received amount is added to the
	/// gems and only the gem count is saved. The popup shows the amount or the failure text in
	/// either case.
	/// </summary>
	public void Shop_Mol_PinPay() {
		if (G.BuildSettings.PublisherType != PublisherType.Beltenexmolpay ) {
			return;
		}

		MolPayStoreManager store = G.Store.GetMolPayStore();
		store.BuyMolPinPay(100.0f, "Star", result => {
			if (result.IsSuccess) {
				Net_ST.I.INVEN_GEM += result.VirtualCurrencyAmount;
				Dictionary<string, string> _data = new Dictionary<string, string>();
				_data.Add("gem", Net_ST.I.INVEN_GEM.ToString());
				StartCoroutine(Net_ST.I.OFF_Save(_data, null, false));
			}

			IXVIRO.I.PopupOk(this, transform, "별 구매", result.IsSuccess ? result.VirtualCurrencyAmount.ToString() : "실패");
		});
	}

	public void ShopDetail_Cash_Remove_AD() {
		// No result callback is passed, so nothing changes locally when this purchase completes.
		G.Store.BuyItem("InAppProductNonConsumableTest", transform, null);
	}

	public void ShopDetail_Cash_Buy_Gem_Test() {
		// Id -2 credits no gems in InAppResultFunc, but the gem count is still saved and the
		// completion popup shown.
		InAppPurchaseItemId = -2;
		G.Store.BuyItem("InAppProductConsumableTest", transform, InAppResultFunc);
	}

	/// <summary>
	/// Ids map to credits in InAppResultFunc: 0 with Sku_2 gives 1200, 1 with Sku_1 gives 550, and
	/// 2 with Sku_0 gives 100.
	/// </summary>
	public void ShopDetail_BuyStar_0() {
		InAppPurchaseItemId = 0;
		GlobalInputManager.AppPauseCheck = false;
		G.Store.BuyItem(GlobalDefine.InApp_Item_Sku_2, transform, InAppResultFunc);
	}

	public void ShopDetail_BuyStar_1() {
		InAppPurchaseItemId = 1;
		GlobalInputManager.AppPauseCheck = false;
		G.Store.BuyItem(GlobalDefine.InApp_Item_Sku_1, transform, InAppResultFunc);
	}

	public void ShopDetail_BuyStar_2() {
		InAppPurchaseItemId = 2;
		GlobalInputManager.AppPauseCheck = false;
		G.Store.BuyItem(GlobalDefine.InApp_Item_Sku_0, transform, InAppResultFunc);
	}
	
	/// <summary>
	/// The threshold equals the deduction made in CallBack for id 1, so the balance cannot go
	/// negative from this trade alone. When it is too low, FailCall runs and no confirm popup
	/// appears.
	/// </summary>
	public void Shop_BuyHint_1 ()
    {
		if (Net_ST.I.INVEN_GEM >= 1000)
        {
			BuyItemId = 1;
			IXVIRO.I.PopupYesNo(this, transform, IXVIRO.I.Trans("상품 구매"), IXVIRO.I.Trans("구매 하시겠습니까?"), "CallBack", "ok_아이템구입_힌트");
        }
		else
        {
			FailCall();
        }
	}

	public void Shop_BuyHint_2()
	{
		if (Net_ST.I.INVEN_GEM >= 500)
		{
			BuyItemId = 2;
			IXVIRO.I.PopupYesNo(this, transform, IXVIRO.I.Trans("상품 구매"), IXVIRO.I.Trans("구매 하시겠습니까?"), "CallBack", "ok_아이템구입_힌트");
		}
		else
		{
			FailCall();
		}
	}

	public void Shop_BuyHint_3()
	{
		if (Net_ST.I.INVEN_GEM >= 100)
		{
			BuyItemId = 3;
			IXVIRO.I.PopupYesNo(this, transform, IXVIRO.I.Trans("상품 구매"), IXVIRO.I.Trans("구매 하시겠습니까?"), "CallBack", "ok_아이템구입_힌트");
		}
		else
		{
			FailCall();
		}
	}

	/// <summary>
	/// Saves both counters offline, and the completion popup appears only after the save finishes.
	/// </summary>
	protected void SuccCall()
    {
		Dictionary<string, string> _data = new Dictionary<string, string>();
		_data.Add("gem", Net_ST.I.INVEN_GEM.ToString());
		_data.Add("hint", Net_ST.I.INVEN_HINT.ToString());

		StartCoroutine(Net_ST.I.OFF_Save(_data, () =>
		{
			IXVIRO.I.PopupOk(this, transform, IXVIRO.I.Trans("상품 구매"), IXVIRO.I.Trans("아이템 구매 완료"));
		}, false));
	}

	/// <summary>
	/// After OFF_Load completes, the callback reads _data again and replaces each counter only when
	/// its entry is non-empty. The failure popup is shown at once, without waiting for the load.
	/// </summary>
	protected void FailCall()
    {
		Dictionary<string, string> _data = new Dictionary<string, string>();
		_data.Add("gem", Net_ST.I.INVEN_GEM.ToString());
		_data.Add("hint", Net_ST.I.INVEN_HINT.ToString());

		StartCoroutine(Net_ST.I.OFF_Load(_data, () =>
		{
			if (!string.IsNullOrEmpty(_data["gem"]))
			{
				Net_ST.I.INVEN_GEM = int.Parse(_data["gem"]);
			}
			if (!string.IsNullOrEmpty(_data["hint"]))
			{
				Net_ST.I.INVEN_HINT = int.Parse(_data["hint"]);
			}
		}, false));

		IXVIRO.I.PopupOk(this, transform, IXVIRO.I.Trans("실패"), IXVIRO.I.Trans("별 부족"));
	}

	/// <summary>
	/// Runs after a store payment. On success it adds the gems for InAppPurchaseItemId, where -1
	/// and -2 add nothing, saves the gem count and confirms after the save. On failure only a popup
	/// is shown.
	/// </summary>
	protected void InAppResultFunc(PaymentResult result) {
		GlobalInputManager.AppPauseCheck = true;

		if (result.IsSuccess)
		{
			switch (InAppPurchaseItemId) {
				case -2: {
						
						break;
					}

				case -1: {
								
					}
					break;

				case 0: {		// 별 1200개
						Net_ST.I.INVEN_GEM += 1200;
					}
					break;

				case 1: {		// 별 550개
						Net_ST.I.INVEN_GEM += 550;
					}
					break;

				case 2: {		// 별 100개
						Net_ST.I.INVEN_GEM += 100;
					}
					break;
			}

			Dictionary<string, string> _data = new Dictionary<string, string>();
			_data.Add("gem", Net_ST.I.INVEN_GEM.ToString());

			StartCoroutine(Net_ST.I.OFF_Save(_data, () => {
				IXVIRO.I.PopupOk(this, transform, IXVIRO.I.Trans("상품 구매"), IXVIRO.I.Trans("아이템 구매 완료"));
			}, false));
		}
		else {
			IXVIRO.I.PopupOk(this, transform, IXVIRO.I.Trans("상품 구매"), IXVIRO.I.Trans("실패"));
		}
	}

	/// <summary>
	/// Shows one popup per restored product and a final popup for the overall result.
	/// </summary>
	public void Cash_RESTORE() {
		G.Store.Restore(
			(StoreRestoreResult restoreResult) => {
				// Handle when the restore process has completed.
				IXVIRO.I.PopupOk(this, transform, "결제 복구", restoreResult.IsSuccess ? "성공" : "실패");
			},
			(RestoreProductParam restoreProductResult) => {
				// Handle each restore product.
				IXVIRO.I.PopupOk(this, transform, restoreProductResult.InAppProductKey + " 결제 복구", restoreProductResult.IsSuccess ? "성공" : "실패");
			}
		);
	}

	/// <summary>
	/// Ignored until touch is ready and the price DB exists. _obj must be a key of m_dic_Package.
	/// The detail popup is parented under this shop and receives it, the package JSON and the price
	/// DB.
	/// </summary>
	public void ShopDetail_Pakage(GameObject _obj) {
		if (m_UI_SATATE != UI_STATE.READY_TOUCH) {
			return;
		}

		if (Net_ST.I.DIC_JSON_PRICE_DB == null) {
			return;
		}

		GameObject new_info = Instantiate(m_ShopDetail_Pakage);
		new_info.SetActive(true);
		new_info.transform.parent = this.transform;
		new_info.transform.localScale = this.transform.localScale;
		new_info.GetComponent<ScriptPopupShopDetail>().InvenDetail_Init(this.gameObject, m_dic_Package[_obj], Net_ST.I.DIC_JSON_PRICE_DB);
	}

	public IEnumerator TextureLoad(UITexture target, string url) {
		yield return StartCoroutine(ImageLoad(target, url));
	}

	/// <summary>
	/// Null URLs do nothing. A URL cached in Net_ST.I.eventImage is applied at once. Otherwise the
	/// download is applied and cached on success, and a download error leaves the texture unchanged
	/// and uncached.
	/// </summary>
	private IEnumerator ImageLoad(UITexture texture, string url) {
		if (url != null) {
			if (Net_ST.I.eventImage.ContainsKey(url)) {
				texture.mainTexture = Net_ST.I.eventImage[url];
				m_tableRepaint = true;
				yield break;
			}

			using (WWW www = new WWW(url)) {
				// Yields the WWW object until the request reports it is done.
				while (!www.isDone) {
					yield return www;
				}
				if (www.error != null) {
					yield break;
				}

				texture.mainTexture = www.texture;
				m_tableRepaint = true;
				Net_ST.I.eventImage.Add(url, www.texture);
			}

			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Shows a loading popup during the ad. On success it shows a 10-gem reward, adds 10 gems on
	/// the server, refreshes the balance, bumps the SeeAds achievement locally and saves it
	/// offline. In both cases it removes the loading popup and sets the pause check back to true.
	/// </summary>
	public void Show_VideoAd()
    {
		GlobalInputManager.AppPauseCheck = false;

		GameObject _loading = IXVIRO.I.PopupLoading(transform);
		Debug.Log("OnRewardVideoAdButtonClicked");
		StartCoroutine(G.Ads.RewardAd.ProcessShow((RewardAdResult result) =>
		{
			if (result.IsSuccess)
			{
				IXVIRO.I.PopupReward(this, transform, IXVIRO.I.Trans("광고 보상"), false, 10);
				Net_ST.I.Call_PrivateValAdd(this, "gem", 10);
				Net_ST.I.Call_InvenMoney(this);

				Dictionary<string, string> _data = new Dictionary<string, string>();
				ScriptPopupAchievement.AddValue_NoSendServer(ScriptPopupAchievement.AchievementType.SeeAds, 1);

				_data.Add("achiev_info", ScriptPopupAchievement.ToJsonString());

				StartCoroutine(Net_ST.I.OFF_Save(_data, null, false));
			}
			else
			{
				IXVIRO.I.PopupOk(this, transform, IXVIRO.I.Trans("광고 보상"), IXVIRO.I.Trans("리워드 동영상 광고") + "\r\n" + IXVIRO.I.Trans("실패"));
			}
			Destroy(_loading);
			GlobalInputManager.AppPauseCheck = true;
		}, "동영상 광고 - 상점"));
	}

	/// <summary>
	/// Any currency earned here comes back later through OnSpendTapjoyCurrency.
	/// </summary>
	public void Show_Tapjoy() {
		Debug.Log("탭조이 오퍼월 호출");

		StartCoroutine(G.TapjoyManager.ProcessShowPlacement(transform));
	}

	public void Show_Restore() {
		Cash_RESTORE();
	}

	/// <summary>
	/// WaitForUnscaledSeconds is used, so the 2 seconds pass even when time scale is zero.
	/// </summary>
	public IEnumerator ProcessShowLoading(Transform _parent) {
		GameObject _loading = IXVIRO.I.PopupLoading(_parent);

		yield return new WaitForUnscaledSeconds(2.0f);

		Destroy(_loading);
	}

	/// <summary>
	/// Credits the reported balance as gems on the server, refreshes the balance, and shows it in
	/// the reward popup.
	/// </summary>
	private void OnSpendTapjoyCurrency(OnSpendTapjoyCurrency e) {
		Net_ST.I.Call_PrivateValAdd(this, "gem", e.Balance);
		Net_ST.I.Call_InvenMoney(this);
		IXVIRO.I.PopupReward(this, transform, IXVIRO.I.Trans("광고 보상"), false, e.Balance);
	}

	/// <summary>
	/// Switching to CLOSE_ANI blocks further touches and the back key while the tween plays
	/// forward.
	/// </summary>
	public void Close() {
		if (m_UI_SATATE != UI_STATE.READY_TOUCH) {
			return;
		}

		m_UI_SATATE = UI_STATE.CLOSE_ANI;
		GetComponent<UIPlayTween>().Play(true);
		Debug.Log("상점라이트 닫기 요청");
	}

	public void Closed() {
		// Acts only once the shadow alpha is below 0.1. It then removes the listeners, sets the
		// pause check back to true and destroys the popup.
		if (m_sprite_shadow.GetComponent<UISprite>().alpha < 0.1f) {
			G.EventSystem.UnregisterListenerAll(this);
			GlobalInputManager.AppPauseCheck = true;

			m_UI_SATATE = UI_STATE.CLOSED;
			Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Null until Start, and filled from the PAKAGE_DB reply keyed by "pid".
	/// </summary>
	public Dictionary<string, JsonData> DIC_JSON_PAKAGE_DB = null;
}
