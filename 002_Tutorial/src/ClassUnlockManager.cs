/*
 * Keeps a static copy of the user's item list and class-unlock list, taken from a CharListAns
 * reply, and answers queries against them. Init assigns both lists from the reply, so later edits
 * through Gem, Gold or UpdateUnlockItem change the lists held by that reply object. Gem and Gold
 * read and write the stack count of a fixed item type through GetItemInfo. IsUnlockedClass maps a
 * class to an unlock item type and checks the local list first, then PridaRix.JDGameData.
 * UpdateUnlockItem marks an unlock item as owned.
 */
using System.Collections.Generic;
using obritia.Game;
using TorchItemDef;
using obritia.Common;

public class ClassUnlockManager 
{
	public ClassUnlockManager ()
	{
	}
    /// <summary>
    /// These start empty, so lookups made before Init find nothing rather than failing.
    /// </summary>
    static List<ItemInfo> _userItems = new List<ItemInfo>();
    static List<CharListAns.ClassUnlockInfo> _classUnlockInfos = new List<CharListAns.ClassUnlockInfo>();

    /// <summary>
    /// Getter returns 0 when no entry of this type exists; the setter creates the entry on first
    /// write, so setting 0 still adds an entry with count 0.
    /// </summary>
    public static uint Gem
    {
        get
        {
            var itemInfo = GetItemInfo(900006u);
            return (null == itemInfo) ? 0 : itemInfo.stackCount;
        }
        set
        {
            var itemInfo = GetItemInfo(900006u);
            if (null == itemInfo)
            {
                itemInfo = new ItemInfo();
                itemInfo.itemType = 900006u;
                _userItems.Add(itemInfo);
            }
            itemInfo.stackCount = value;
        }
    }

    public static uint Gold
    {
        get
        {
            var itemInfo = GetItemInfo(900005u);
            return (null == itemInfo) ? 0 : itemInfo.stackCount;
        }
        set
        {
            var itemInfo = GetItemInfo(900005u);
            if (null == itemInfo)
            {
                itemInfo = new ItemInfo();
                itemInfo.itemType = 900005u;
                _userItems.Add(itemInfo);
            }
            itemInfo.stackCount = value;
        }
    }

    public static void Init(CharListAns ans)
    {
        _userItems = ans.userItems;
        _classUnlockInfos = ans.unlockInfos;
    }

    /// <summary>
    /// Linear search for the first entry whose classType equals the enum cast to uint; returns null
    /// if the list is null or nothing matches.
    /// </summary>
    public static CharListAns.ClassUnlockInfo GetClassUnlockInfo(CharClass classType)
    {
        if (null == _classUnlockInfos)
        {
            return null;
        }
        foreach (var info in _classUnlockInfos)
        {
            if (info.classType == (uint)classType)
            {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// Only Savage has an unlock item type here; any other class leaves it at 0 and returns false
    /// before any lookup.
    /// </summary>
    public static bool IsUnlockedClass(CharClass classType)
    {
        uint unlockItemType = 0;
        switch (classType)
        {
            case CharClass.Savage: 
                unlockItemType = 5100002; 
                break;
        }
        if (0 == unlockItemType)
        {
            return false;
        }

        // Any local entry of the unlock type with a count above 0 counts as unlocked, even if an
        // earlier duplicate has count 0.
        foreach (var info in _userItems)
        {
            if (info.itemType == unlockItemType && 0 < info.stackCount)
            {
                return true;
            }
        }

        // Consulted only when no local entry has a positive count.
        if (PridaRix.JDGameData.GetItemCount(unlockItemType) > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets an existing entry's count to 1 whatever it was before, and leaves its status unchanged;
    /// only a newly appended entry gets status IS_USE.
    /// </summary>
    public static void UpdateUnlockItem(uint unlockItemType)
    {
        foreach (var info in _userItems)
        {
            if (info.itemType == unlockItemType)
            {
                info.stackCount = 1;
                return;
            }
        }
        ItemInfo newInfo = new ItemInfo();
        newInfo.itemType = unlockItemType;
        newInfo.stackCount = 1;
        newInfo.status = ItemStatus.IS_USE;
        _userItems.Add(newInfo);
    }

    /// <summary>
    /// Returns the first match, so with duplicate item types Gem and Gold only ever see and change
    /// the earliest entry.
    /// </summary>
    public static ItemInfo GetItemInfo(uint itemType)
    {
        foreach (var info in _userItems)
        {
            if (info.itemType == itemType)
            {
                return info;
            }
        }
        return null;
    }
}
