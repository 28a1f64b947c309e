/*
 * Fills one row of a mail list from a MailInfo. Apply picks a localized message and a sender icon
 * tile by mail type, and adds an account prefix when csn is 0. It then formats the remaining time
 * and shows either the gift item's icon and count or the delete face. Apply keeps the mail and a
 * callback, and the row's action handler later hands that same mail back through the callback.
 * Clear drops both references and removes placed icons so the row can be reused for another mail.
 */
using UnityEngine;
using obritia.Common;

public class MailboxListItem : UIListItemContainer
{
    #region Inspector Variables
    /// <summary>
    /// Apply sets this sprite's tile by mail type. Tile 0 is used for daily, return and unlisted
    /// types, 2 for shop, 3 for roulette, 4 for friendship and 5 for level-up bless; every other
    /// listed type uses 1.
    /// </summary>
    public AutoSimpleSprite _senderIcon;
    /// <summary>
    /// Receives the remaining-time string built from _info.restTime in Apply.
    /// </summary>
    public SpriteText _timerText;
    public TileButtonHandler _actionButton;
    /// <summary>
    /// Shows giftCount; it is hidden when the mail carries no gift item.
    /// </summary>
    public SpriteText _stackCount;
    /// <summary>
    /// Parent for the gift icon placed by Apply; Clear removes whatever children it holds.
    /// </summary>
    public Transform _iconPlaceholder;
    /// <summary>
    /// Shown in place of the gift count when giftType is 0.
    /// </summary>
    public GameObject _deleteFace;
    #endregion
    #region Member Variables
    /// <summary>
    /// Mail currently shown by this row; it is null before the first Apply and after Clear.
    /// </summary>
    private MailInfo _info = null;
    /// <summary>
    /// Invoked by onActionButton with _info; while null, the action does nothing.
    /// </summary>
    private ActionCallback _callback = null;
    #endregion
    #region Accessors
    public MailInfo Info
    {
        get { return _info; }
    }
    #endregion
    #region Interfaces
    /// <summary>
    /// Overwrites the row's text, icon tile, timer and gift display for the given mail. It does not
    /// depend on the row's previous contents except for the children already under the icon
    /// placeholder.
    /// </summary>
    public void Apply(MailInfo info, ActionCallback callback)
    {
        TorchStringTable stringTable = TorchStringTable.Instance;

        _info = info;
        _callback = callback;

        // Each case sets Text and the icon tile. Cases that pass targetName or an item name to
        // string.Format rely on a {0} slot in the looked-up string; without one, the value is
        // dropped.
        switch(_info.mailType)
        {
        case MailInfo.MailType.MT_GUILD_CHECK:
            {
                Text = stringTable.GetString("mail_message_guild_check", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_DAILY:
            {
                Text = stringTable.GetString("mail_message_daily", true);
                _senderIcon.TileIndex = 0;
            }
            break;
        case MailInfo.MailType.MT_RETURN:
            {
                Text = stringTable.GetString("mail_message_return", true);
                _senderIcon.TileIndex = 0;
            }
            break;
        case MailInfo.MailType.MT_ROULETTE:
            {
                Text = stringTable.GetString("mail_message_roulette", true);
                _senderIcon.TileIndex = 3;
            }
            break;
        case MailInfo.MailType.MT_SHOP:
            {
                // The product name is itself a string-table lookup keyed by targetName, so
                // targetName 12 gives key product_12, and that result fills the shop message.
                Text = string.Format(stringTable.GetString("mail_message_shop", true), 
                    stringTable.GetString(string.Format("product_{0}", _info.targetName), true));
                _senderIcon.TileIndex = 2;
            }
            break;
        case MailInfo.MailType.MT_FRIENDSHIP:
            {
                Text = string.Format(stringTable.GetString("mail_message_friendship", true), _info.targetName);
                _senderIcon.TileIndex = 4;
            }
            break;
        case MailInfo.MailType.MT_BANGUILD:
            {
                Text = string.Format(stringTable.GetString("mail_message_banguild", true), _info.targetName);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_LOGINBONUS:
            {
                Text = stringTable.GetString("mail_message_loginbonus", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_VIP_LEVEL_BONUS:
            {
                //[레벨별 VIP 레벨 달성 보상]
                Text = string.Format(stringTable.GetString("mail_message_viplevelbonus", true), _info.targetName);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_VIP_WEEKLY_BONUS:
            {
                // VIP 혜택 시스템(주간 골드)
                Text = string.Format(stringTable.GetString("mail_message_vipweeklybonus", true), _info.targetName); 
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_DEATH_USER_RANKREWARD:
            {
                Text = stringTable.GetString("mail_message_death_user_rankreward", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_DEATH_GUILD_RANKREWARD:
            {
                Text = stringTable.GetString("mail_message_death_guild_rankreward", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_DEATH_SEASON_RANKREWARD:
            {
                Text = stringTable.GetString("mail_message_death_season_rankreward", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_1ON1_USER_RANKREWARD:
            {
                Text = stringTable.GetString("mail_message_1on1_user_rankreward", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_1ON1_SEASON_RANKREWARD:
            {
                Text = stringTable.GetString("mail_message_1on1_season_rankreward", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_BOSS_USER_RANKREWARD:
            {
                Text = stringTable.GetString("mail_message_boss_user_rankreward", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_BOSS_GUILD_RANKREWARD:
            {
                Text = stringTable.GetString("mail_message_boss_guild_rankreward", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_MAINTENANCE_BONUS:
            {
                Text = stringTable.GetString("mail_message_maintenance_bonus", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        // Both coupon types share one message and one tile.
        case MailInfo.MailType.MT_GMS_COUPON_GOODS: 
        case MailInfo.MailType.MT_GMS_COUPON_CASH:
            {
                Text = stringTable.GetString("mail_message_gms_coupon", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_GMS_OFFERWALL:
            {
                Text = stringTable.GetString("mail_message_gms_offerwall", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_EVENT_REWARD:
            {
                //이벤트 보상
                string itemName = string.Empty;
                // An item name is built only when giftType exists in the item table. Otherwise the
                // message is formatted with an empty name.
                TorchItemDef.ItemData dupItem = PridaRix.JDItemTable.GetItemData(_info.giftType);
                if (dupItem != null)
                {
                    ItemInfo newItem = new ItemInfo();
                    newItem.itemType = _info.giftType;
                    newItem.stackCount = _info.giftCount;
                    // This case uses the name-only color formatter, unlike the other gift cases.
                    itemName = TorchColorTag.PrefixedColorItemNameOnly(dupItem, newItem);
                }

                Text = string.Format(stringTable.GetString("mail_message_event_reward", true), itemName);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_MONTHSOL:
            {
                //월령
                string itemName = string.Empty;
                TorchItemDef.ItemData dupItem = PridaRix.JDItemTable.GetItemData(_info.giftType);
                if (dupItem != null)
                {
                    ItemInfo newItem = new ItemInfo();
                    newItem.itemType = _info.giftType;
                    newItem.stackCount = _info.giftCount;
                    // Here the colored name is formatted from newItem, which carries the mail's
                    // gift count as its stack count.
                    itemName = TorchColorTag.PrefixedColoredItemName(dupItem, newItem, true);
                }

                Text = string.Format(stringTable.GetString("mail_message_monthsol", true), itemName);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_MONTHSOL_PLUS:
            {
                //월광석 플러스
                string itemName = string.Empty;
                TorchItemDef.ItemData dupItem = PridaRix.JDItemTable.GetItemData(_info.giftType);
                if (dupItem != null)
                {
                    ItemInfo newItem = new ItemInfo();
                    newItem.itemType = _info.giftType;
                    newItem.stackCount = _info.giftCount;
                    itemName = TorchColorTag.PrefixedColoredItemName(dupItem, newItem, true);
                }

                Text = string.Format(stringTable.GetString("mail_message_monthsol_Plus", true), itemName);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_DUNGEON_USER_RANKREWARD:
            {
                Text = stringTable.GetString("mail_message_dungeon_user_rankreward", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_FRIEND_INVITE:
            {
                string itemName = string.Empty;
                TorchItemDef.ItemData dupItem = PridaRix.JDItemTable.GetItemData(_info.giftType);
                if (dupItem != null)
                {
                    ItemInfo newItem = new ItemInfo();
                    newItem.itemType = _info.giftType;
                    newItem.stackCount = _info.giftCount;
                    itemName = TorchColorTag.PrefixedColoredItemName(dupItem, newItem, true);
                }

                Text = string.Format(stringTable.GetString("mail_message_sns_invite", true), itemName);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_LABYRINTH_USER_RANKREWARD:
            {
                Text = stringTable.GetString("labyrinth_rank_reward", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_LEVELUP_BLESS:
            {
                string itemName = string.Empty;
                TorchItemDef.ItemData dupItem = PridaRix.JDItemTable.GetItemData(_info.giftType);
                if (dupItem != null)
                {
                    ItemInfo newItem = new ItemInfo();
                    newItem.itemType = _info.giftType;
                    newItem.stackCount = _info.giftCount;
                    itemName = TorchColorTag.PrefixedColoredItemName(dupItem, newItem, true);
                }

                Text = string.Format(stringTable.GetString("mail_message_levelup_bless", true), itemName);
                _senderIcon.TileIndex = 5;
            }
            break;
        case MailInfo.MailType.MT_TOWERWAR_RANK_REWARD:
            {
                Text = stringTable.GetString("victory_tower_rank_reward_to_mail", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        case MailInfo.MailType.MT_TOWERWAR_PARTCIPATION_REWARD:
            {
                Text = stringTable.GetString("victory_tower_join_reward_to_mail", true);
                _senderIcon.TileIndex = 1;
            }
            break;
        default:
            {
                // Unlisted types fall back to the mail's own postMsg text with tile 0.
                Text = _info.postMsg;
                _senderIcon.TileIndex = 0;
            }
            break;
        }

        //내부계정 우편인가
        if (_info.csn == 0)
        {
            // This runs after the switch so the bracketed account label wraps whatever text the
            // chosen case produced.
            Text = string.Format("[{0}] {1}", stringTable.GetString("mail_type_account", true), Text);
        }

        #region 시간표시
        //남은기간
        if (_info.restTime > 24 * 60 * 60) // day to sec
        {
            // restTime is in seconds. Above one day, it shows whole days and leftover hours,
            // truncated: 90000 gives 1 day, and 90000 % 86400 = 3600, which is 1 hour.
            _timerText.Text = string.Format(
                stringTable.GetString("mail_remaining_days_f", true),
                _info.restTime / (24 * 60 * 60),
                _info.restTime % (24 * 60 * 60) / (60 * 60));
        }
        else
        {
            // One day or less, including exactly 86400, which reads 24 hours 0 minutes. It shows
            // whole hours and leftover minutes: 7500 gives 2 hours, and 7500 % 3600 = 300, which
            // is 5 minutes.
            _timerText.Text = string.Format(
                stringTable.GetString("mail_remaining_hours_f", true),
                _info.restTime / (60 * 60),
                _info.restTime % (60 * 60) / (60));
        }
        #endregion

        // giftType 0 means there is no attached item, so the delete face replaces the count.
        if (_info.giftType == 0)
        {
            _deleteFace.SetActive(true);
            _stackCount.gameObject.SetActive(false);
        }
        else
        {
            TorchItemDef.ItemData itemData = (_info.giftType == 0) ? null : PridaRix.JDItemTable.GetItemData(_info.giftType);
            _deleteFace.SetActive(false);
            _stackCount.gameObject.SetActive(true);
            // The count is shown even when the item table has no entry for giftType; only the icon
            // depends on the lookup.
            _stackCount.Text = _info.giftCount.ToString();
            if (itemData != null)
            {
                InventoryController.CreateAndPlaceInvenIcon(_iconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
            }
        }

        // Rescans the children so the container picks up the icon and text changes made above.
        this.ScanChildren();
    }

    /// <summary>
    /// Resets the row for reuse. Afterwards, Info is null and the action button has no effect.
    /// </summary>
    public void Clear()
    {
        _info = null;
        _callback = null;

        // Icon removal and the rescan run only when the placeholder has children.
        if (_iconPlaceholder.childCount > 0)
        {
            InventoryController.ClearPrevIcon(_iconPlaceholder);
            ScanChildren();
        }
    }
    #endregion
    #region Event callbacks
    /// <summary>
    /// Forwards the stored mail to the callback passed to Apply, and is skipped when none is set.
    /// </summary>
    private void onActionButton()
    {
        if (_callback != null)
            _callback(_info);
    }
    #endregion
    /// <summary>
    /// Row action callback; it receives the MailInfo the row was last applied with.
    /// </summary>
    public delegate void ActionCallback(MailInfo info);
}
