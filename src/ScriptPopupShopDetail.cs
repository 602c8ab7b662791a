using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// A limited package: its name, price and contents. Buying sends the package for the shop that
/// opened this popup, whose Event takes the reply.
/// </summary>
public class ScriptPopupShopDetail : ScriptPopupOk
{
    private GameObject m_shop;
    private string m_pid;

    public void InvenDetail_Init(GameObject _sender, JsonData _info, Dictionary<int, JsonData> _priceDb)
    {
        this.m_shop = _sender;
        this.m_pid = (string)_info["pid"];

        // 구성품 : 아이템 이름 x 갯수
        string contents = string.Empty;
        JsonData items = _info["item_list"];
        for (int i = 0; i < items.Count; i++)
        {
            int row = IXVIRO.I.Table_FindRow("item", 0, items[i]["id"].ToString());
            string name = row >= 0 ? IXVIRO.I.Table_Text("item", 4, row) : items[i]["id"].ToString();
            contents += (i > 0 ? "\r\n" : string.Empty) + name + " x" + items[i]["count"];
        }
        base.init_yes_no(null, null, null, null, null, (string)_info["name"], contents);

        int costType = (int)_info["buy_gem"] > 0 ? 1 : (int)_info["buy_gold"] > 0 ? 0 : 2;
        int cost = (int)_info[costType == 1 ? "buy_gem" : costType == 0 ? "buy_gold" : "buy_heart"];
        base.transform.Find("Label_금액").GetComponent<UILabel>().text = IXVIRO.I.Table_Text("item", 4, costType) + " " + cost;
    }

    public override void Button_OK()
    {
        if (this.m_UI_SATATE != ScriptPopupOk.UI_STATE.READY_TOUCH)
        {
            return;
        }
        Net_ST.I.Call_PakageBuy(this.m_shop.GetComponent<ScriptPopupShopLite>(), this.m_pid);
        base.Button_OK();
    }
}
