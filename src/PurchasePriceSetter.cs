/*
 * Puts an in-app price on the attached UILabel. The price table is loaded from InAppPrice.json on
 * the first Start of any instance into a static list that every instance shares, and Id picks a
 * row by its position in that list.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class PurchasePriceSetter : MonoBehaviour
{
    public int Id = -1;
    
    protected class PriceBox
    {
        public string KRW = string.Empty;
        public string USD = string.Empty;
        public string TAX = string.Empty;
    }

    protected static List<PriceBox> PriceList = null;
    
    protected static void LoadPriceInfo()
    {
        string priceJson = FileIOManager.ReadTextFile("InAppPrice", ".json");
        JSONNode container = JSON.Parse(priceJson);
        int count = container.Count;
        PriceList = new List<PriceBox>(count);
        for (int index = 0; index < count; index++)
        {
            PriceList.Add(new PriceBox()
            {
                KRW = container[index]["Price_KRW"].Value,
                USD = container[index]["Price_USD"].Value,
                TAX = container[index]["Price_TAX"].Value,
            });
        }
    }
    
    private void Start()
    {
        if (PriceList == null)
        {
            LoadPriceInfo();
        }
        
        // Korean language shows the KRW string followed by 원, and any other language shows "$ "
        // before the USD string.
        GetComponent<UILabel>().text = (IXVIRO.I.Lang_X == (int)TABLE_LANG_X.KO) ? (PriceList[Id].KRW + "원") : ("$ " + PriceList[Id].USD);
    }
}
