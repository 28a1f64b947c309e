/*
 * Keeps this slot marker visible only while the shop product in the linked list item refers to an
 * equippable item, and re-checks this from Update every frame. Awake routes the slot's button
 * clicks to OnDetail.
 */
using UnityEngine;
using obritia.Shop;
using obritia.Client;

//SLOT 오브젝트에 부착시켜킨다.
public class ShopItemShowLensMark : MonoBehaviour
{
    public UIListItemContainer _item;

    void Awake()
    {
        UIButton btn = GetComponent<UIButton>();
        btn.scriptWithMethodToInvoke = this;
        btn.methodToInvoke = "OnDetail";
    }

    public void ShowLensMark()
    {
        if (null == this.gameObject)
        {
            return;
        }
		bool showLensMark=false;

        // Assumes _item.Data holds a ProductInfo. A missing product, or an item type the item
        // table does not know, hides the object.
        ProductInfo info = (ProductInfo)_item.Data;
        
        if(null == info)
        {
            if (gameObject.activeSelf) gameObject.SetActive(false);
            return;
        }

        TorchItemDef.ItemData data = PridaRix.JDItemTable.GetItemData(info.itemType);
        if(null == data)
        {
            if (gameObject.activeSelf) gameObject.SetActive(false);
            return;
        }

        showLensMark = TorchItemDef.ItemData.IsEquipable(data.category);

        // SetActive is called only when the wanted state differs from the current one.
        if (showLensMark != this.gameObject.activeSelf) this.gameObject.SetActive(showLensMark);
    }

    void Start()
    {
    }

    void Update()
    {
        ShowLensMark();
    }    

    void OnDetail()
    {        
    }
}
