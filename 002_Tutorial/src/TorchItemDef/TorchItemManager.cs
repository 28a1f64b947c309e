/*
 * Defines serializable item data shapes and a persistent singleton that turns item data into icon
 * objects, resource paths and dropped item objects. Icon creation builds a material path from
 * class, category and name, loads the material from an asset bundle or from Resources, and clones
 * a prefab chosen by icon type. Random drops filter a drop group into a weighted scratch table and
 * roll a 0 to 9999 roulette until the group's counts are met. Campaign and server drops spawn
 * listed items directly and are tracked for nearest-item queries, removal and clearing. Both drop
 * paths spawn through SpawnItemToGround, which prefers an object pool over loading a prefab.
 */
using UnityEngine;
using System.Collections;
using TorchItemDef;
using System;
using System.Collections.Generic;

#region TorchItemDef
namespace TorchItemDef
{
    [Serializable]
    public class ItemCompositionData
    {
        public uint         _srcItemType;
        public uint         _srcCount;
        public uint         _dstItemType;
        public uint         _dstCount;
        public uint         _stone;
        public uint         _gold;
        public uint         _gem;
        public uint         _successProb100;
    }


    [Serializable]
    public class ShopItemData
    {
        public uint                     _itemType;
        public int                      _stackCount;
        public int                      _price;
        public bool                     _isGem;
    }


    [Serializable]
    public class ItemQuestData
    {
        public int                      _id;
        public string                   _key;
        public int                      _type;
        public List<TorchRaceContext.eRaceID>                    _mobTypeList;           
        public int                      _count;
        public int                      _gem;
        public string                   _desc;
    }
    public class UnlockedItemOption
    {
        public ItemData itemData;
        public ItemQuestData questData;
        public obritia.Common.ItemOption option; 
    }
    /// <summary>
    /// Entries of this type fill the array searched by GetItemIconPrefab, where the first entry
    /// with a matching icon type wins.
    /// </summary>
    [Serializable]
    public class ItemIconTemplate
    {
        public ItemIconType     iconType;
        public Transform        iconPrefab;
        public IconTemplate     iconTemplate;
    }
}
#endregion
/// <summary>
/// 아이템 매니저
/// 아이템의 속성에 대한 데이터를 모두 취급.
/// 월드에 아이템 생성 매니징
/// 
/// Create Date : 2013.11.06
/// </summary>
public class TorchItemManager : MonoBehaviour {
    #region 변수
    #region 멤버 변수
    /// <summary>
    /// Must be assigned, since GetItemIconPrefab reads its Length without a null check.
    /// </summary>
    public ItemIconTemplate[] _itemIconTemplates;
    /// <summary>
    /// Scratch map from each drop context to its adjusted weight. setupDroppableItems rebuilds it
    /// for each group and the roulette loop drains it, so only one group is processed at a time.
    /// </summary>
    private Dictionary<ItemDropContext, float>      _tempDroppableItems = new Dictionary<ItemDropContext, float>();
    /// <summary>
    /// Drop lists are keyed "trigger/spawner/seq". Dictionary.Add throws on a repeated key, so each
    /// combination can be registered only once.
    /// </summary>
    private Dictionary<string, List<obritia.Common.ItemInfo>>  _dropLists = new Dictionary<string,List<obritia.Common.ItemInfo>>();
	#endregion

	#region 스태틱 멤버 변수
	/// <summary>
	/// Only items spawned through DropItemToGroundByServer are tracked here. Randomly dropped items
	/// are not, so the proximity queries and Clear ignore them.
	/// </summary>
	private List<TorchItemBehaviour> _dropedServerItems = new List<TorchItemBehaviour>();
	private static TorchItemManager _instance = null;
    public static TorchItemManager Instance
    {
        get
        {
            // Falls back to instantiating the "ItemManager" prefab from Resources, which must
            // carry this component. Its Awake sets the instance, and the second search finds it.
            if (_instance == null)
            {
                    _instance = FindObjectOfType(typeof(TorchItemManager)) as TorchItemManager;
                    if (_instance == null)
                    {
                        GameObject go = Resources.Load("ItemManager") as GameObject;
                        GameObject newGo = GameObject.Instantiate(go) as GameObject;

                        _instance = FindObjectOfType(typeof(TorchItemManager)) as TorchItemManager;
                        go = null;
                    }
            }
		    return _instance;
        }
    }
    #endregion
    #endregion
    #region 멤버 함수

	#region 함수
    public void AddDropList(string trigger, string spawner, uint seq, List<obritia.Common.ItemInfo> dropList)
    {
        // For trigger "t", spawner "s" and seq 3, the key is "t/s/3".
        string key = MakeDropListKey(trigger, spawner, seq);
        _dropLists.Add(key, dropList);
    }
    private string MakeDropListKey(string trigger, string spawner, uint seq)
    {
        return trigger + "/" + spawner + "/" + seq.ToString();
    }
    void Awake()
    {
        // The last object to wake becomes the instance, and it keeps its tracked items across
        // scene loads.
        _instance = this;
        DontDestroyOnLoad(transform.gameObject);
    }

    public ItemData GetItemData(uint itemType)
    {
        return PridaRix.JDItemTable.GetItemData(itemType);
    }
    #region IconPrefab 관련
    public GameObject GetItemIconPrefab(ItemIconType iconType)
    {
        // Returns the first template of the requested type, or null so callers can stop creating
        // the icon.
        for (int i = 0; i < _itemIconTemplates.Length; i++)
        {
            if (_itemIconTemplates[i].iconType == iconType)
            {
                return _itemIconTemplates[i].iconPrefab.gameObject;
            }
        }
        return null;
    }
    public static GameObject CreateItemIconObject(string pathIconMat, ItemIconType iconType)
    {
        // The bundle key is the last path segment, so "_Common/_Product/Icon_Product_A" looks up
        // "Icon_Product_A". Only on a miss is the full path loaded from Resources, and the result
        // is null when both fail.
        string[] splitString = pathIconMat.Split('/');
        string key = splitString[splitString.Length - 1];

        Material iconMat = AssetBundleManager.Instance.getMaterial(key);
        if (null == iconMat)
        {
            iconMat = Resources.Load(pathIconMat, typeof(Material)) as Material;
            if (null == iconMat)
            {
                return null;
            }
        }

        GameObject itemObj = TorchItemManager.Instance.GetItemIconPrefab(iconType);
        if (null == itemObj) { return null; }

        // The clone keeps the template prefab's own position and rotation. The material is applied
        // only when the clone has a UIButton; otherwise the object is returned without it.
        GameObject ret = GameObject.Instantiate(itemObj, itemObj.transform.position, itemObj.transform.rotation) as GameObject;
                                                
        if (null != ret)
        {
            UIButton iconButton = ret.GetComponent<UIButton>();
            if (null != iconButton)
            {                
                iconButton.SetMaterial(iconMat);
            }
        }
        return ret;
    }
    public static GameObject CreateProductIconObject(string productName, ItemIconType iconType)
    {
        string pathIconMat = TorchItemManager.GetProductIconMaterialPath(productName);
        return CreateItemIconObject(pathIconMat, iconType);
    }
    public static GameObject CreateLevelupBlessObject(string blessInfo, ItemIconType iconType)
    {
        string pathIconMat = GetLevelupBlessIconMaterialPath(blessInfo);
        return CreateItemIconObject(pathIconMat, iconType);
    }
    public static GameObject CreateItemIconObject(ItemData itemData, ItemIconType iconType)
    {        

        string pathIconMat = string.Empty;
        // A discount ticket shows the icon of the product it discounts. If the ticket or its
        // product info is missing, the ticket's own class and category are used with the name
        // "ErrorProduct".
        if (ItemData.IsDiscountTicket(itemData.category))
        {
            DiscountTicketTable.DiscountTicketInfo ticketInfo = DiscountTicketTable.Instance.GetDiscountTicketInfo(itemData.id);
            if (ticketInfo == null || ticketInfo.productInfo == null)
            {
                pathIconMat = GetIconMaterialPath(itemData.req.classReq, itemData.category, "ErrorProduct");
            }
            else
            {
                ItemData productItemData = PridaRix.JDItemTable.GetItemData(ticketInfo.productInfo.itemType);
                pathIconMat = GetIconMaterialPath(productItemData.req.classReq, productItemData.category, productItemData.name);
            }            
        }
        else
        {
            pathIconMat = GetIconMaterialPath(itemData.req.classReq, itemData.category, itemData.name);
        }
        GameObject ret = CreateItemIconObject(pathIconMat, iconType);
        if (null == ret)
        {
            return null;
        }

        IconTemplate it = ret.GetComponent<IconTemplate>();
        if (null == it)
        {
            return ret;
        }

        // Each path that finds an IconTemplate sets a discount value. Ordinary items and tickets
        // without info get 0; other tickets get the record's sale percent cast to int.
        if (!itemData.IsDiscountTicket())
        {
            it.SetDiscountValue(0);
            return ret;
        }

        // 할인권인 경우 할인률 세팅
        DiscountTicketTable.DiscountTicketInfo discountTicketBuyInfo = DiscountTicketTable.Instance.GetDiscountTicketInfo(itemData.id);
        if (discountTicketBuyInfo == null)
        {
            it.SetDiscountValue(0);
            return ret;
        }

        it.SetDiscountValue((int)discountTicketBuyInfo.record.salePercent);

        return ret;
    }

    /// <summary>
    /// Builds "Icon_&lt;display name&gt;" under a folder. Weapons and avatar weapons go under
    /// "&lt;class&gt;/Weapon/", clothes and avatar costumes other than wings and seals go under
    /// "&lt;class&gt;/Clothes/", and all else goes under "_Common/&lt;category&gt;/". For example,
    /// an equipable weapon named "sword_a_b01" gets "&lt;class&gt;/Weapon/Icon_sword_a".
    /// </summary>
    public static string GetIconMaterialPath(CharClass classType, ItemCategory category, string itemName)
   {
       string pathIconMat = "Icon_";
       string displayItemName = itemName;
              

        // 이름 수정
       if (ItemData.IsEquipable(category) || ItemData.IsJewel(category) || ItemData.IsRune(category))
       {
           // Only equipable, jewel and rune items drop their last underscore segment; other
           // categories keep the full item name.
           displayItemName = TorchItemManager.ExtractDisplayItemName(itemName);
       }
       
       // 각 items에 대한 각각의 Bundle로 묶인 아이콘 Materials을 참조하도록 하기 위해
       // 각각의 하나의 번들 키를 만들어냄.       
       // ex> 아이템 이름  'battle_sword_1_col_b01' diplay 아이콘 낼때는 'battle_sword_1' 으로 대변.
       if (ItemData.IsWeapon(category) || category == ItemCategory.AvatarWeapon)
       {
           return classType.ToString() + "/Weapon/" + pathIconMat + displayItemName;
       }        
       else if ((ItemData.IsCloth(category) || category == ItemCategory.AvatarCostume)
           && ItemData.IsWing(category) == false && ItemData.IsSeal(category) == false)
       {
           return classType.ToString() + "/Clothes/" + pathIconMat + displayItemName;
       }       
       else        
           return "_Common/" + category.ToString() + "/" + pathIconMat + displayItemName;       
   }

    public static string GetGachaBoxPrefabPath(ItemData itemData, ItemCategory gachaSelectParts = ItemCategory.None)
    {
        ItemCategory category = itemData.category;

        string boxPrefabName = "Effect_Gacha_Box0";

        // 박스의 등급을 추출
        int gachaPriceGradeNum = -1;
        // The grade is a digit 1 to 4 after a final underscore, so "box_3" gives 3. A name without
        // such a suffix returns an empty path.
        for (int ignore = 1; ignore <= 4; ++ignore)
        {
            if (itemData.name.EndsWith(string.Format("_{0}", ignore)))
                gachaPriceGradeNum = ignore;
        }

        if (gachaPriceGradeNum < 0)
            return string.Empty;

        if (category == ItemCategory.GachaTicket_Select)
        {
            // Select boxes add the part category as a number after "_0". Grade 2 with a part value
            // of 5 gives "Effect_GachaSelect_Box02_05".
            boxPrefabName = "Effect_GachaSelect_Box0" + gachaPriceGradeNum;
            boxPrefabName += "_0" + (int)gachaSelectParts;
            return "_Common/" + category.ToString() + "/" + boxPrefabName;
        }

        // Other boxes get "_Common/<category>/Effect_Gacha_Box0<grade>", such as
        // "Effect_Gacha_Box03" for grade 3.
        boxPrefabName = boxPrefabName + gachaPriceGradeNum.ToString();
        return "_Common/" + category.ToString() + "/" + boxPrefabName;
    }

    public static string GetProductIconMaterialPath(string productName)
    {
        // CreateItemIconObject uses only the last segment of this path, "Icon_Product_<name>", as
        // its bundle key.
        string pathIconMat = "_Common/_Product/Icon_Product_" + productName;
        return pathIconMat;
    }

    public static string GetLevelupBlessIconMaterialPath(string levelupBlessInfo)
    {
        string pathIconMat = "_Common/_LevelupBless/Icon_" + levelupBlessInfo;
        return pathIconMat;
    }

    #endregion
    public static string ExtractDisplayItemName(string itemFullName)
    {
        // Cuts at the last underscore only, so "bow_3_b01" becomes "bow_3", while "bow" is
        // returned unchanged.
        int idxSubString = itemFullName.LastIndexOf("_");

        // '_'가 없다면 FullName 반환
        if (idxSubString == -1)
        {
            return itemFullName;
        }
        return itemFullName.Substring(0, idxSubString);
    }
    public static string GetItemPrefabName_FromDisplayName(string displayItemName)
    {
        // 색상 정보 짤라냄
        int idxSubString = displayItemName.IndexOf("_Col", System.StringComparison.OrdinalIgnoreCase);
        // '_Col'이 없다면 
        if (idxSubString == -1)
        {
            return displayItemName;
        }
        return displayItemName.Substring(0, idxSubString);
    }
    /// <summary>
    /// 세트 아이템에 대한 Renderer에 대해서 선택된 itemDisplayName의 아이템의 Material정보로 남겨두고 
    /// 나머지 정보는 삭제한다.
    /// [Public function]
    /// </summary>
    /// <param name="itemDisplayName">Full Name을 제외한 무기의 그룹 이름</param>
    /// <param name="itemRenderer">Renderer.</param>
    public static void ReplaceItemMaterial_ForColorMasking(string itemDisplayName, Renderer itemRenderer)
    {
        if (null == itemRenderer)
            return;

        // A renderer with a single material has nothing to strip and is left alone.
        if (itemRenderer.materials.Length <= 1)
            return;

        int idxMatControlled = -1;
        for (int j = 0; j < itemRenderer.materials.Length; j++)
        {
            // Compares only the first itemDisplayName.Length characters of each material name,
            // ignoring case, so a material "Bow_3_red" matches "bow_3". The first match becomes
            // the only material; with no match the array stays as it was.
            if (string.Compare(itemDisplayName, 0, itemRenderer.materials[j].name, 0, itemDisplayName.Length, true) == 0)
            {
                idxMatControlled = j;
                break;
            }
        }

        if (idxMatControlled != -1)
        {
            Material[] mats = new Material[] {  itemRenderer.materials[idxMatControlled] };
            itemRenderer.materials = mats;
        }
    }
    public string LoadPath_ItemDropPrefab(ItemCategory itemCategory, uint itemType)
    {
        // Returns null for unknown item types, and SpawnItemToGround treats that as a failed
        // spawn. Otherwise the first matching check wins: weapons share one mesh per class,
        // clothes one per class and category, and jewels and accessories one per category. Any
        // other item loads a mesh named after the item.
        ItemData data = GetItemData(itemType);

        if (data == null)
        {
            return null;
        }

        // 무기
        if (data.IsWeapon())
        {
            return data.req.classReq.ToString() + "/Weapon/Weapon_DropMesh";
        }
            // 세트 의상
        else if (data.IsCloth())
        {
            return data.req.classReq.ToString() + "/Clothes/" + itemCategory.ToString() + "_DropMesh";
        }
            // 보석
        else if (data.IsJewel())
        {
            return "_Common/" + itemCategory.ToString() + "/" + itemCategory.ToString() + "_DropMesh";
        }
            // 액세서리
        else if (data.IsAccessory())
        {
            return "_Common/" + itemCategory.ToString() + "/" + itemCategory.ToString() + "_DropMesh";
        }
            // 기본
        else
        {
            return "_Common/" + itemCategory.ToString() + "/" + data.name + "_DropMesh";
        }
    }

    private bool IsSharingDroppedMesh(ItemCategory itemCatetory)
    {
        // True for the body, boots, gloves and hair cloth categories; false for all others.
        if (itemCatetory == ItemCategory.Cloth_Body
            || itemCatetory == ItemCategory.Cloth_Boots
            || itemCatetory == ItemCategory.Cloth_Gloves
            || itemCatetory == ItemCategory.Cloth_Hair)
        {
            return true;
        }
        return false;
    }

    #region 드랍 함수
    public void DropItemToGround(ItemDropGroup[] dropList, Vector3 spawnPos, float radii, Quaternion spawnRot, float spawnAngle)
    {
        if (dropList == null)
        {
            return;
        }


        // One spawn index runs across all groups. Later groups continue the offset cycle, and
        // their minimum counts are checked against this running total.
        int spawnindex = 0;
        foreach (ItemDropGroup group in dropList)
        {
            DropItemToGround(group, spawnPos, radii, spawnRot, spawnAngle, ref spawnindex);
        }
    }

    #region 서버를 통한 드랍 아이템 생성
    public void DropItemToStage(int dropBoxId, Vector3 pos)
    {
        // 싱글처리
        if (JDConfig.Instance.IsSingleNormal() == false)
        {
            return;
        }
        int seq = 0;
        List<obritia.Common.ItemInfo> dropItems = CampaignManager.Instance.Drop(dropBoxId, out seq);

        // Horizontal direction from the drop point to the local player; the drops fan out around
        // the facing built from it.
        Vector3 enemyToPlayer = (ObjectManager.Instance.GetLocalPC().position - pos);
        enemyToPlayer.y = 0.0f;

        if (dropItems == null)
        {
            return;
        }

        // Each server item id is seq times 100 plus the item's index, so the third item of
        // sequence 4 gets 402.
        int dropStep = seq * 100;
        int index = 0;
        foreach (obritia.Common.ItemInfo dropItem in dropItems)
        {
            int serverItemId = dropStep + index;

            Instance.DropItemToGroundByServer(serverItemId, dropItem, false, index, pos, 2.0f, Quaternion.LookRotation(enemyToPlayer), 45);
            
            index++;
        }
    }
    #endregion

    #region 기본 랜덤 드랍
    float getScaleRateOfDroppableItems()
    {        
        float totalProb = 0.0f;
        foreach (KeyValuePair<ItemDropContext, float> pair in _tempDroppableItems)
        {
            totalProb += pair.Value;
        }

        // Scales the weights down only when they sum to more than 1. Weights 0.8 and 0.4 sum to
        // 1.2 and give a scale of 0.833, so their slices become about 6666 and 3333. With a sum of
        // 1 or less the scale stays 1, and the rest of the 10000 range is the chance of no drop.
        return Math.Min(1.0f / totalProb, 1.0f);
    }
    int setupDroppableItems(ItemDropGroup dropGroup)
    {
        // A group without a list returns 0 before clearing, and the caller stops on 0.
        if (dropGroup._listItemDrops == null)
            return 0;

        _tempDroppableItems.Clear();
        foreach (ItemDropContext dropContext in dropGroup._listItemDrops)
        {
            if (dropContext == null)
            {
                continue;
            }

            // Contexts flagged serverDrop are never rolled here.
            if (dropContext.serverDrop)
            {
                continue;
            }

            // A positive level cap excludes the item once the player's level exceeds it; a cap of
            // 0 or less means no cap.
            if (dropContext.levelCap > 0.0f
                && dropContext.levelCap < PridaRix.JDGameData.Level)
            {
                continue;
            }

            // Weights below 0.00001 are skipped outright.
            if (dropContext.dropProb < 0.00001f)
            {
                continue;
            }

            ItemData data = GetItemData(dropContext.itemType);
            if (data == null)
            {
                continue;
            }

            //클래스별 아이템 관리용코드
            if (data.req.classReq != CharClass.NB &&
                (uint)data.req.classReq != PridaRix.JDGameData.GetSelCharClassType()
                    )
            {
                continue;
            }

            //아이템 포션/유니크 아이템 드랍 확률
            float probability = dropContext.dropProb;
            // Items above normal grade get the character's magic drop bonus added to their weight
            // before scaling.
            if (data.grade > ItemData.Grade.NORMAL)
            {
                probability += PridaRix.JDGameData.CharStat.DropMagicItemPer;
            }

            _tempDroppableItems.Add(dropContext, probability);
        }

        return _tempDroppableItems.Count;
    }
    public void DropItemToGround(ItemDropGroup dropGroup, Vector3 spawnPos, float radii, Quaternion spawnRot, float spawnAngle, ref int spawnindex)
    {
        if (setupDroppableItems(dropGroup) == 0)
            return;

        // Reseeds Unity's random generator from the clock for every group, with Ticks truncated to
        // int.
        UnityEngine.Random.seed = (int)System.DateTime.Now.Ticks;
        int ignoreCount = 0;
        do
        {
            float scaleRate = getScaleRateOfDroppableItems();
            List<ItemDropContext> failedContexts = new List<ItemDropContext>();
            // Each pass rolls 0 to 9999 and walks the table, subtracting slice sizes. With slices
            // 3000 and 5000, a roll of 6500 leaves 3500 after the first and lands in the second. A
            // roll of 9000 passes both and drops nothing that pass. Dictionary order decides which
            // item owns which slice.
            uint roulletValue = (uint)UnityEngine.Random.Range(0, 10000);
            foreach (KeyValuePair<ItemDropContext, float> pair in _tempDroppableItems)
            {
                ItemDropContext context = pair.Key;
                ItemData itemData = PridaRix.JDItemTable.GetItemData(context.itemType);

                uint prob = (uint)(pair.Value * scaleRate * 10000);
                if (roulletValue > prob)
                {
                    roulletValue = roulletValue - prob;                    
                }
                else
                {
                    // The offset cycles with the spawn index: with radii 2, the distances ahead
                    // are 1, 2, 3 and then 1 again.
                    float randomOffset = 0.5f * (spawnindex % 3 + 1) * radii;

                    // 최초 스폰 시 필드에 드랍되는 형식이 기본
                    TorchItemBehaviour itemOnGround
                       = SpawnItemToGround(itemData.category, itemData.id, 1, spawnPos + randomOffset * (spawnRot * Vector3.forward),
                        Quaternion.Euler(0, UnityEngine.Random.Range(-90f, 90f), 0) * spawnRot, spawnindex, false);
                    
                    if(null == itemOnGround)
                    {
                        // Failed contexts are removed after the walk, because removing from a
                        // dictionary while enumerating it throws.
                        failedContexts.Add(context);
                        continue;
                    }

                    itemOnGround.SetDropFailSafePos(spawnPos + 1.5f * (spawnRot * Vector3.forward));
                    itemOnGround.SetRandomOption();

                    spawnindex++;
                    // The winner leaves the table, so each context drops at most once per call,
                    // and the break ends the enumeration right after this removal.
                    _tempDroppableItems.Remove(context);
                    break;
                }
            }

            foreach (ItemDropContext failedContext in failedContexts)
            {
                _tempDroppableItems.Remove(failedContext);
            }

            ignoreCount++;
            // 드롭할 확률이되는 아이템이 풀로 남아있지 않을 시
            if (_tempDroppableItems.Count == 0)
            {
                break;
            }
        }
        // Passes go on while the running spawn index is below minDropCount or fewer than
        // maxDropCount passes have run. They stop early once the table is empty. Empty passes
        // count toward maxDropCount but not toward the minimum.
        while (spawnindex < dropGroup.minDropCount
            || ignoreCount < dropGroup.maxDropCount);
    }
    #endregion

    #region 서버 지정 드랍
    public void DropItemToGroundByServer(int serverItemId, obritia.Common.ItemInfo info, bool publicItem, int dropIndex, Vector3 spawnPos, float radii, Quaternion spawnRot, int spawnAngle)
    {
        float randomOffset = 0.0f;

        ItemData itemData = GetItemData(info.itemType);
        if (itemData == null)
        {
            return;
        }
        
        // Public items sit exactly at spawnPos with a fixed yaw of spawnAngle. Private ones use
        // the cycling offset ahead and a random yaw from the integer Range, from -spawnAngle up to
        // spawnAngle - 1.
        if (publicItem == false)
        {
            randomOffset = 0.5f * (dropIndex % 3 + 1) * radii;
        }

        //랜덤 위치로 이동
        Quaternion rotation = publicItem ? Quaternion.Euler(0, spawnAngle, 0) :
          Quaternion.Euler(0, UnityEngine.Random.Range(-spawnAngle, spawnAngle), 0);

        // 스폰된 몬스터 기준으로 스폰
        TorchItemBehaviour newItemOnGround =
            SpawnItemToGround(itemData.category, info.itemType, (int)info.stackCount,
            spawnPos + randomOffset * (spawnRot * Vector3.forward),
            rotation * spawnRot, dropIndex, publicItem);

        if (null == newItemOnGround)
        {
            return;
        }

        // For server drops, the fail-safe position is the spawn point itself.
        newItemOnGround.SetDropFailSafePos(spawnPos);
        newItemOnGround.SetServerItemId(serverItemId, publicItem);
        newItemOnGround.SetRandomOption();
        
        // Only items that spawned successfully are tracked for later lookup by server id.
        _dropedServerItems.Add(newItemOnGround);
    }
    #endregion

    #region 드랍된 아이템 오브젝트 취급
    public TorchItemBehaviour GetNearByItemObj(float dist_check = float.MaxValue/* 최대거리 pow2취하지 않은값*/)
    {
        float minDistance = float.MaxValue;
        // Squares the limit once so it can be compared with squared distances, so a limit of 5
        // becomes 25. float.MaxValue means no limit and is not squared.
        if (dist_check != float.MaxValue)
        {
            dist_check *= dist_check;
        }

        TorchItemBehaviour nearItem = null;
        foreach (TorchItemBehaviour item in _dropedServerItems)
        {
            // Destroyed Unity objects compare equal to null; they are skipped here but stay in the
            // list.
            if (null == item) continue;
            float dist = (ObjectManager.Instance.GetLocalPCController().transform.position - item.transform.position).sqrMagnitude;
            if (dist_check != float.MaxValue)
            {                
                if (dist > dist_check) continue;
            }
            if (dist < minDistance)
            {
                minDistance = dist;
                nearItem = item;
            }
        }
        return nearItem;
    }
    /// <summary>
    /// Lazily yields the tracked items within range, in list order, reading the player position
    /// again at each step. The list must not change during enumeration, or List's enumerator
    /// throws.
    /// </summary>
    public IEnumerable<TorchItemBehaviour> DropItemObjEnumate(float dist_check = float.MaxValue/* 최대거리 pow2취하지 않은값*/)
    {
        float dist_pow = dist_check;
        if (dist_check != float.MaxValue)
        {
            dist_pow = dist_check * dist_check;
        }

        foreach (TorchItemBehaviour item in _dropedServerItems)
        {
            if (null == item) continue;
            float dist = (ObjectManager.Instance.GetLocalPCController().transform.position - item.transform.position).sqrMagnitude;

            if (dist_check != float.MaxValue)
            {
                if (dist > dist_pow) continue;
            }

            yield return item;
        }
        yield break;
    }

    public TorchItemBehaviour RemoveServerItem(int serverItemId)
    {
        foreach (TorchItemBehaviour item in _dropedServerItems)
        {
            // Returning right after Remove avoids continuing an enumeration that the removal
            // invalidated. The item is only untracked, not destroyed.
            if (item.GetServerItemId() == serverItemId)
            {
                _dropedServerItems.Remove(item);
                return item;
            }
        }

        return null;
    }

    public void Clear()
    {
        // Destroys each live tracked item, then empties the list; randomly dropped items are not
        // affected.
        foreach (TorchItemBehaviour item in _dropedServerItems)
        {
            if (null != item)
            {
                item.DestroyItem();                
            }            
        }
        _dropedServerItems.Clear();
    }

    #endregion
    #endregion
    #region Pool 관련
    public GameObjectPool GetItemPool(uint itemType)
    {
        // Pools are looked up per item type. Without a pool manager this returns null, and
        // spawning falls back to loading a prefab.
        if (null == GameObjectPoolManager.Instance)
        {
            return null;
        }
        return GameObjectPoolManager.Instance.GetItemPool(itemType);
    }
    #endregion
    #region Spawn 시키는 함수
    TorchItemBehaviour SpawnItemToGround(ItemCategory itemCategory, uint itemType, int stackCount, Vector3 spawnPos, Quaternion spawnRot, int spawnIndex, bool publicItem = false)
    {
        Transform newObj;
        // Passed to SetDroppedItemMesh. It stays identity for pooled objects and public items;
        // otherwise it takes the prefab's local rotation.
        Quaternion spawnRotation =  Quaternion.identity ;
        

        GameObjectPool pool = GetItemPool(itemType);
        if (pool != null)
        {
            newObj = pool.Spawn(spawnPos, spawnRot).transform;
        }
        else
        {
            string pathItemDrop = LoadPath_ItemDropPrefab(itemCategory, itemType);

            if (pathItemDrop == null)
            {
                return null;
            }
            
            GameObject itemDropPrefab = Resources.Load(pathItemDrop) as GameObject;
            if(null == itemDropPrefab) {
                return null;
            }
            spawnRotation = publicItem ? Quaternion.identity : itemDropPrefab.transform.localRotation;
            newObj = Instantiate(itemDropPrefab.transform, spawnPos, spawnRot) as Transform;
            itemDropPrefab = null;
        }

		// A spawn needs a TorchItemBehaviour on the object and known item data. If either is
		// missing the result is null, which callers treat as a failed spawn.
		if (null == newObj.GetComponent<TorchItemBehaviour>()) 
        {
			DebugConsole.LogWarning("There is no TorchItemBehaviour handler in item object." );
            return null;
		}

        TorchItemBehaviour itemComponent = newObj.GetComponent<TorchItemBehaviour>();
        itemComponent._itemData = GetItemData(itemType);
        if (itemComponent._itemData == null)
        {
            return null;
        }

        // The item type is stored as the client item id. The stack count is stored as given: 1 for
        // random drops, or the info's count for server drops.
        itemComponent._clientContext.itemId = (int)itemType;
        itemComponent._stackCount = stackCount;
        itemComponent.SetDroppedItemMesh(spawnRotation, spawnIndex);
        return itemComponent;
    }

    #endregion
    #endregion
    #endregion
}
