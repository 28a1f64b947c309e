/*
 * Encodes objects as protobuf through protobuf-net's TypeModel, with every supported message or
 * enum type known by an integer key from 0 to 517. The static constructor builds the type-to-key
 * map by asking Deserialize for a blank value under each key, so the key numbers there and in
 * Serialize must agree. Serialize casts by key and calls Write, which walks the type's
 * [ProtoMember] fields (found by reflection and cached in members) and has WriteField emit each
 * non-null value. Keyed message fields recurse through ProtoWriter.WriteObject back into Serialize
 * as length-prefixed sub-messages, and reading mirrors this through Read, ReadField and
 * ProtoReader.ReadObject.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using ProtoBuf;
using ProtoBuf.Meta;

using obritia.MessageId;
using obritia.Login;
using obritia.Game;
using obritia.Shop;
using obritia.Common;
using obritia.Client;
using obritia.Comm;


public sealed partial class MessageSerializer : TypeModel
{
    /// <summary>
    /// protobuf-net calls this with the key GetKeyImpl gave for the value's type, both for a
    /// top-level object and, through ProtoWriter.WriteObject in WriteField, for every keyed
    /// sub-message, where the writer is already inside the sub-item. WriteField also calls it for
    /// keyed enums, right after writing a Variant header. The switch only routes: the cast fixes
    /// the type for the call and Write does the encoding. For example, if keys maps LoginReq to 1,
    /// a LoginReq arrives with modelKey 1 and reaches the LoginReq call below.
    /// </summary>
    protected override void Serialize(int modelKey, object value, ProtoWriter dest)
    {
        // There is no default case, so a key outside 0 to 517 leaves dest untouched and returns
        // without error. Keys are consecutive, one case each, in the same order the static
        // constructor probes them.
        switch (modelKey)
        {
            // Key 0 starts the run. The numbers are positions in this list, not protobuf field
            // tags, and never appear on the wire. Changing a number here means changing it in
            // Deserialize too; otherwise the keys map sends a type to the wrong case and the cast
            // throws.
            case 0:
                // The cast unboxes or downcasts value to the key's type. If keys and this switch
                // disagree, it throws InvalidCastException here before anything is written for the
                // value. Write decides from the runtime value, not from this case, whether the key
                // is written as an enum or as a message.
                Write((obritia.MessageId.MessageId)value, dest);
                break;
            case 1:
                Write((obritia.Login.LoginReq)value, dest);
                break;
            case 2:
                Write((obritia.Login.LogoutReq)value, dest);
                break;
            case 3:
                Write((obritia.Login.LogoutAns)value, dest);
                break;
            case 4:
                Write((obritia.Login.ServerListReq)value, dest);
                break;
            case 5:
                Write((obritia.Login.ServerListAns)value, dest);
                break;
            case 6:
                Write((obritia.Login.LoginByKeyReq)value, dest);
                break;
            case 7:
                Write((obritia.Login.LoginAns)value, dest);
                break;
            case 8:
                Write((obritia.Game.CharacterSimpleInfo)value, dest);
                break;
            case 9:
                Write((obritia.Game.MoveReq)value, dest);
                break;
            case 10:
                Write((obritia.Game.MoveNoti)value, dest);
                break;
            case 11:
                Write((obritia.Game.LeaveRoomReq)value, dest);
                break;
            case 12:
                Write((obritia.Game.LeaveRoomNoti)value, dest);
                break;
            case 13:
                Write((obritia.Game.DropItemNoti)value, dest);
                break;
            case 14:
                Write((obritia.Game.PickUpItemReq)value, dest);
                break;
            case 15:
                Write((obritia.Game.PickUpItemAns)value, dest);
                break;
            case 16:
                Write((obritia.Game.EnterRoomReq)value, dest);
                break;
            case 17:
                Write((obritia.Game.EnterRoomAns)value, dest);
                break;
            case 18:
                Write((obritia.Game.EnterRoomNoti)value, dest);
                break;
            case 19:
                Write((obritia.Game.SkillReq)value, dest);
                break;
            case 20:
                Write((obritia.Game.SpawnObjectInfo)value, dest);
                break;
            case 21:
                Write((obritia.Game.SpawnObjectNoti)value, dest);
                break;
            case 22:
                Write((obritia.Game.DestroyObjectNoti)value, dest);
                break;
            case 23:
                Write((obritia.Game.UseObjectReq)value, dest);
                break;
            case 24:
                Write((obritia.Game.UseObjectAns)value, dest);
                break;
            case 25:
                Write((obritia.Game.RegenObjectNoti)value, dest);
                break;
            case 26:
                Write((obritia.Game.TriggerNoti)value, dest);
                break;
            case 27:
                Write((obritia.Game.HpChangeNoti)value, dest);
                break;
            case 28:
                Write((obritia.Game.MpChangeNoti)value, dest);
                break;
            case 29:
                Write((obritia.Game.ChaseTargetNoti)value, dest);
                break;
            case 30:
                Write((obritia.Game.AttackTargetNoti)value, dest);
                break;
            case 31:
                Write((obritia.Game.HitReq)value, dest);
                break;
            case 32:
                Write((obritia.Game.DamageNoti)value, dest);
                break;
            case 33:
                Write((obritia.Game.SyncPosNoti)value, dest);
                break;
            case 34:
                Write((obritia.Game.SyncPosRotReq)value, dest);
                break;
            case 35:
                Write((obritia.Game.SyncRotSpeedReq)value, dest);
                break;
            case 36:
                Write((obritia.Game.SyncRotSpeedNoti)value, dest);
                break;
            case 37:
                Write((obritia.Game.UseItemReq)value, dest);
                break;
            case 38:
                Write((obritia.Game.UseItemAns)value, dest);
                break;
            case 39:
                Write((obritia.Game.RoomListReq)value, dest);
                break;
            case 40:
                Write((obritia.Game.RoomListAns)value, dest);
                break;
            case 41:
                Write((obritia.Game.ExceptionReq)value, dest);
                break;
            case 42:
                Write((obritia.Game.SkillEndReq)value, dest);
                break;
            case 43:
                Write((obritia.Game.ResurrectReq)value, dest);
                break;
            case 44:
                Write((obritia.Game.ResurrectAns)value, dest);
                break;
            case 45:
                Write((obritia.Game.ResurrectNoti)value, dest);
                break;
            case 46:
                // Keys 46 to 66 are a run of Shop types. Namespaces are not kept in blocks: Shop
                // types turn up again at 195, 230 and 329. A type's key can therefore only be
                // found by reading the cases, not worked out from its namespace.
                Write((obritia.Shop.SavedTransactions)value, dest);
                break;
            case 47:
                Write((obritia.Shop.ProductBuyReq)value, dest);
                break;
            case 48:
                Write((obritia.Shop.ProductBuyAns)value, dest);
                break;
            case 49:
                Write((obritia.Shop.ProductListReq)value, dest);
                break;
            case 50:
                Write((obritia.Shop.ProductListAns)value, dest);
                break;
            case 51:
                Write((obritia.Shop.EnchantItemReq)value, dest);
                break;
            case 52:
                Write((obritia.Shop.EnchantItemAns)value, dest);
                break;
            case 53:
                Write((obritia.Shop.ShopLoginReq)value, dest);
                break;
            case 54:
                Write((obritia.Shop.ShopLoginAns)value, dest);
                break;
            case 55:
                Write((obritia.Shop.LogReq)value, dest);
                break;
            case 56:
                Write((obritia.Shop.RemoveItemReq)value, dest);
                break;
            case 57:
                Write((obritia.Shop.RemoveItemAns)value, dest);
                break;
            case 58:
                Write((obritia.Shop.CheckGiftReq)value, dest);
                break;
            case 59:
                Write((obritia.Shop.CheckGiftAns)value, dest);
                break;
            case 60:
                Write((obritia.Shop.PurchaseVerificationReq)value, dest);
                break;
            case 61:
                Write((obritia.Shop.PurchaseVerificationAns)value, dest);
                break;
            case 62:
                Write((obritia.Shop.BuySkillReq)value, dest);
                break;
            case 63:
                Write((obritia.Shop.BuySkillAns)value, dest);
                break;
            case 64:
                Write((obritia.Shop.GetNoticeReq)value, dest);
                break;
            case 65:
                Write((obritia.Shop.GetNoticeAns)value, dest);
                break;
            case 66:
                Write((obritia.Shop.InGameSalesNoti)value, dest);
                break;
            case 67:
                // Game types resume at 67. Inserting a case before 517 would shift every later
                // key, both here and in Deserialize. Appending after the last case avoids that
                // renumbering, as long as the probe loop's upper bound is raised to match.
                Write((obritia.Game.RegisterUDPReq)value, dest);
                break;
            case 68:
                Write((obritia.Game.CheckUDPReq)value, dest);
                break;
            case 69:
                Write((obritia.Game.KeepAliveReq)value, dest);
                break;
            case 70:
                Write((obritia.Game.TestAllKillReq)value, dest);
                break;
            case 71:
                Write((obritia.Game.ReadyGameReq)value, dest);
                break;
            case 72:
                Write((obritia.Game.ReadyGameAns)value, dest);
                break;
            case 73:
                Write((obritia.Game.ReadyGameNoti)value, dest);
                break;
            case 74:
                Write((obritia.Game.StartGameReq)value, dest);
                break;
            case 75:
                Write((obritia.Game.StartGameAns)value, dest);
                break;
            case 76:
                Write((obritia.Game.StartGameNoti)value, dest);
                break;
            case 77:
                Write((obritia.Game.EndGameNoti)value, dest);
                break;
            case 78:
                Write((obritia.Game.ChangeOptionReq)value, dest);
                break;
            case 79:
                Write((obritia.Game.ChangeOptionAns)value, dest);
                break;
            case 80:
                Write((obritia.Game.LoadSceneCompleteReq)value, dest);
                break;
            case 81:
                Write((obritia.Game.LoadSceneCompleteAns)value, dest);
                break;
            case 82:
                Write((obritia.Game.LoadSceneCompleteNoti)value, dest);
                break;
            case 83:
                Write((obritia.Game.RageReq)value, dest);
                break;
            case 84:
                Write((obritia.Game.DeathMatchInfoNoti)value, dest);
                break;
            case 85:
                Write((obritia.Game.DeathMatchKillNoti)value, dest);
                break;
            case 86:
                Write((obritia.Game.DeathMatchEndNoti)value, dest);
                break;
            case 87:
                Write((obritia.Game.ResetRoomNoti)value, dest);
                break;
            case 88:
                Write((obritia.Game.TimeSyncNoti)value, dest);
                break;
            case 89:
                Write((obritia.Game.RankRangeReq)value, dest);
                break;
            case 90:
                Write((obritia.Game.RankRangeAns)value, dest);
                break;
            case 91:
                Write((obritia.Game.RankListReq)value, dest);
                break;
            case 92:
                Write((obritia.Game.RankListAns)value, dest);
                break;
            case 93:
                Write((obritia.Game.BossRaidPhaseNoti)value, dest);
                break;
            case 94:
                Write((obritia.Game.BossRaidEndNoti)value, dest);
                break;
            case 95:
                Write((obritia.Game.BossRaidPhaseChangeEndNoti)value, dest);
                break;
            case 96:
                Write((obritia.Game.ObjectStateChangeNoti)value, dest);
                break;
            case 97:
                Write((obritia.Game.SyncCharStateNoti)value, dest);
                break;
            case 98:
                Write((obritia.Game.RechargeItemReq)value, dest);
                break;
            case 99:
                Write((obritia.Game.RechargeItemAns)value, dest);
                break;
            case 100:
                Write((obritia.Game.RechargeItemNoti)value, dest);
                break;
            case 101:
                Write((obritia.Game.MobWarpNoti)value, dest);
                break;
            case 102:
                Write((obritia.Game.MobWarpSyncReq)value, dest);
                break;
            case 103:
                Write((obritia.Game.SyncServerTimeNoti)value, dest);
                break;
            case 104:
                Write((obritia.Game.ChangeRoomReq)value, dest);
                break;
            case 105:
                Write((obritia.Game.ChangeRoomAns)value, dest);
                break;
            case 106:
                Write((obritia.Game.GuildMatchReq)value, dest);
                break;
            case 107:
                Write((obritia.Game.GuildMatchNoti)value, dest);
                break;
            case 108:
                Write((obritia.Game.CountDownNoti)value, dest);
                break;
            case 109:
                Write((obritia.Game.KeepStreakReq)value, dest);
                break;
            case 110:
                Write((obritia.Game.KeepStreakAns)value, dest);
                break;
            case 111:
                Write((obritia.Game.SoloMatchReq)value, dest);
                break;
            case 112:
                Write((obritia.Game.SoloMatchAns)value, dest);
                break;
            case 113:
                Write((obritia.Game.SoloMatchNoti)value, dest);
                break;
            case 114:
                Write((obritia.Game.LoadSceneCompleteAllNoti)value, dest);
                break;
            case 115:
                Write((obritia.Game.MailListReq)value, dest);
                break;
            case 116:
                Write((obritia.Game.MailListAns)value, dest);
                break;
            case 117:
                Write((obritia.Game.RecvMailReq)value, dest);
                break;
            case 118:
                Write((obritia.Game.RecvMailAns)value, dest);
                break;
            case 119:
                Write((obritia.Game.MailCountNoti)value, dest);
                break;
            case 120:
                Write((obritia.Game.CreateCharReq)value, dest);
                break;
            case 121:
                Write((obritia.Game.CreateCharAns)value, dest);
                break;
            case 122:
                Write((obritia.Game.DeleteCharReq)value, dest);
                break;
            case 123:
                Write((obritia.Game.DeleteCharAns)value, dest);
                break;
            case 124:
                Write((obritia.Game.RecvRankRewardReq)value, dest);
                break;
            case 125:
                Write((obritia.Game.RecvRankRewardAns)value, dest);
                break;
            case 126:
                Write((obritia.Login.BanNoti)value, dest);
                break;
            case 127:
                Write((obritia.Game.JuggernautChangeNoti)value, dest);
                break;
            case 128:
                Write((obritia.Game.BanPlayerNoti)value, dest);
                break;
            case 129:
                Write((obritia.Game.RTTCheckReq)value, dest);
                break;
            case 130:
                Write((obritia.Game.RTTCheckAns)value, dest);
                break;
            case 131:
                Write((obritia.Game.CharListReq)value, dest);
                break;
            case 132:
                Write((obritia.Game.CharListAns)value, dest);
                break;
            case 133:
                Write((obritia.Game.CharSelectReq)value, dest);
                break;
            case 134:
                Write((obritia.Game.CharSelectAns)value, dest);
                break;
            case 135:
                Write((obritia.Game.StageStartReq)value, dest);
                break;
            case 136:
                Write((obritia.Game.StageStartAns)value, dest);
                break;
            case 137:
                Write((obritia.Game.EquipItemReq)value, dest);
                break;
            case 138:
                Write((obritia.Game.EquipItemAns)value, dest);
                break;
            case 139:
                Write((obritia.Game.EquipItemNoti)value, dest);
                break;
            case 140:
                Write((obritia.Game.UnequipItemNoti)value, dest);
                break;
            case 141:
                Write((obritia.Game.UnequipItemReq)value, dest);
                break;
            case 142:
                Write((obritia.Game.UnequipItemAns)value, dest);
                break;
            case 143:
                Write((obritia.Game.IdentifyItemReq)value, dest);
                break;
            case 144:
                Write((obritia.Game.IdentifyItemAns)value, dest);
                break;
            case 145:
                Write((obritia.Game.RepairItemReq)value, dest);
                break;
            case 146:
                Write((obritia.Game.RepairItemAns)value, dest);
                break;
            case 147:
                Write((obritia.Game.InvenExpandReq)value, dest);
                break;
            case 148:
                Write((obritia.Game.InvenExpandAns)value, dest);
                break;
            case 149:
                Write((obritia.Game.EquipSkillReq)value, dest);
                break;
            case 150:
                Write((obritia.Game.EquipSkillAns)value, dest);
                break;
            case 151:
                Write((obritia.Game.EndStageReq)value, dest);
                break;
            case 152:
                Write((obritia.Game.EndStageAns)value, dest);
                break;
            case 153:
                Write((obritia.Game.EquipJewelReq)value, dest);
                break;
            case 154:
                Write((obritia.Game.EquipJewelAns)value, dest);
                break;
            case 155:
                Write((obritia.Game.UnequipJewelReq)value, dest);
                break;
            case 156:
                Write((obritia.Game.UnequipJewelAns)value, dest);
                break;
            case 157:
                Write((obritia.Game.RankRewardListReq)value, dest);
                break;
            case 158:
                Write((obritia.Game.RankRewardListAns)value, dest);
                break;
            case 159:
                Write((obritia.Game.AchivListReq)value, dest);
                break;
            case 160:
                Write((obritia.Game.AchivListAns)value, dest);
                break;
            case 161:
                Write((obritia.Game.AchivNoti)value, dest);
                break;
            case 162:
                Write((obritia.Game.AchivRewardReq)value, dest);
                break;
            case 163:
                Write((obritia.Game.AchivRewardAns)value, dest);
                break;
            case 164:
                Write((obritia.Game.MissionRewardReq)value, dest);
                break;
            case 165:
                Write((obritia.Game.MissionRewardAns)value, dest);
                break;
            case 166:
                Write((obritia.Game.BuyItemReq)value, dest);
                break;
            case 167:
                Write((obritia.Game.BuyItemAns)value, dest);
                break;
            case 168:
                Write((obritia.Game.CraftListReq)value, dest);
                break;
            case 169:
                Write((obritia.Game.CraftListAns)value, dest);
                break;
            case 170:
                Write((obritia.Game.CraftReq)value, dest);
                break;
            case 171:
                Write((obritia.Game.CraftAns)value, dest);
                break;
            case 172:
                Write((obritia.Game.RouletteReq)value, dest);
                break;
            case 173:
                Write((obritia.Game.RouletteAns)value, dest);
                break;
            case 174:
                Write((obritia.Game.RouletteNoti)value, dest);
                break;
            case 175:
                Write((obritia.Game.RouletteBookReq)value, dest);
                break;
            case 176:
                Write((obritia.Game.RouletteBookAns)value, dest);
                break;
            case 177:
                Write((obritia.Game.TutorialInfoReq)value, dest);
                break;
            case 178:
                Write((obritia.Game.TutorialInfoAns)value, dest);
                break;
            case 179:
                Write((obritia.Game.TutorialReq)value, dest);
                break;
            case 180:
                Write((obritia.Game.TutorialAns)value, dest);
                break;
            case 181:
                Write((obritia.Game.DeathMatchTimeReq)value, dest);
                break;
            case 182:
                Write((obritia.Game.DeathMatchTimeAns)value, dest);
                break;
            case 183:
                Write((obritia.Game.HiveSelectedCharInfoReq)value, dest);
                break;
            case 184:
                Write((obritia.Game.HiveSelectedCharInfoAns)value, dest);
                break;
            case 185:
                Write((obritia.Game.HiveGuestToIdReq)value, dest);
                break;
            case 186:
                Write((obritia.Game.HiveGuestToIdAns)value, dest);
                break;
            case 187:
                Write((obritia.Game.BuyClassReq)value, dest);
                break;
            case 188:
                Write((obritia.Game.BuyClassAns)value, dest);
                break;
            case 189:
                Write((obritia.Game.EvolveItemInfoReq)value, dest);
                break;
            case 190:
                Write((obritia.Game.EvolveItemInfoAns)value, dest);
                break;
            case 191:
                Write((obritia.Game.EvolveItemReq)value, dest);
                break;
            case 192:
                Write((obritia.Game.EvolveItemAns)value, dest);
                break;
            case 193:
                Write((obritia.Game.ItemInfoReq)value, dest);
                break;
            case 194:
                Write((obritia.Game.ItemInfoAns)value, dest);
                break;
            case 195:
                Write((obritia.Shop.ProductBuyCheckReq)value, dest);
                break;
            case 196:
                Write((obritia.Shop.ProductBuyCheckAns)value, dest);
                break;
            case 197:
                Write((obritia.Game.BreakItemInfoReq)value, dest);
                break;
            case 198:
                Write((obritia.Game.BreakItemInfoAns)value, dest);
                break;
            case 199:
                Write((obritia.Game.BreakItemReq)value, dest);
                break;
            case 200:
                Write((obritia.Game.BreakItemAns)value, dest);
                break;
            case 201:
                Write((obritia.Game.DailyDungeonInfoReq)value, dest);
                break;
            case 202:
                Write((obritia.Game.DailyDungeonInfoAns)value, dest);
                break;
            case 203:
                Write((obritia.Game.LabyrinthInfoReq)value, dest);
                break;
            case 204:
                Write((obritia.Game.LabyrinthInfoAns)value, dest);
                break;
            case 205:
                Write((obritia.Game.LabyrinthBattleLogReq)value, dest);
                break;
            case 206:
                Write((obritia.Game.LabyrinthBattleLogAns)value, dest);
                break;
            case 207:
                Write((obritia.Game.MobPhaseChangeNoti)value, dest);
                break;
            case 208:
                Write((obritia.Game.CancelSkillNoti)value, dest);
                break;
            case 209:
                Write((obritia.Game.BlockNoti)value, dest);
                break;
            case 210:
                Write((obritia.Game.ChangeItemOptionInfoReq)value, dest);
                break;
            case 211:
                Write((obritia.Game.ChangeItemOptionInfoAns)value, dest);
                break;
            case 212:
                Write((obritia.Game.ChangeItemOptionReq)value, dest);
                break;
            case 213:
                Write((obritia.Game.ChangeItemOptionAns)value, dest);
                break;
            case 214:
                Write((obritia.Game.BloodSuckReq)value, dest);
                break;
            case 215:
                Write((obritia.Game.BloodSuckNoti)value, dest);
                break;
            case 216:
                Write((obritia.Game.BloodSuckChangeHpReq)value, dest);
                break;
            case 217:
                Write((obritia.Game.PingNoti)value, dest);
                break;
            case 218:
                Write((obritia.Game.LoadingProgressReq)value, dest);
                break;
            case 219:
                Write((obritia.Game.LoadingProgressNoti)value, dest);
                break;
            case 220:
                Write((obritia.Game.FusionItemInfoReq)value, dest);
                break;
            case 221:
                Write((obritia.Game.FusionItemInfoAns)value, dest);
                break;
            case 222:
                Write((obritia.Game.FusionItemReq)value, dest);
                break;
            case 223:
                Write((obritia.Game.FusionItemAns)value, dest);
                break;
            case 224:
                Write((obritia.Game.WearItemReq)value, dest);
                break;
            case 225:
                Write((obritia.Game.WearItemAns)value, dest);
                break;
            case 226:
                Write((obritia.Game.UnwearItemReq)value, dest);
                break;
            case 227:
                Write((obritia.Game.UnwearItemAns)value, dest);
                break;
            case 228:
                Write((obritia.Game.WearItemNoti)value, dest);
                break;
            case 229:
                Write((obritia.Game.UnwearItemNoti)value, dest);
                break;
            case 230:
                Write((obritia.Shop.EnchantAvatarReq)value, dest);
                break;
            case 231:
                Write((obritia.Shop.EnchantAvatarAns)value, dest);
                break;
            case 232:
                Write((obritia.Game.EquipRuneReq)value, dest);
                break;
            case 233:
                Write((obritia.Game.EquipRuneAns)value, dest);
                break;
            case 234:
                Write((obritia.Game.UnequipRuneReq)value, dest);
                break;
            case 235:
                Write((obritia.Game.UnequipRuneAns)value, dest);
                break;
            case 236:
                Write((obritia.Game.BreakRuneReq)value, dest);
                break;
            case 237:
                Write((obritia.Game.BreakRuneAns)value, dest);
                break;
            case 238:
                Write((obritia.Game.FusionRuneReq)value, dest);
                break;
            case 239:
                Write((obritia.Game.FusionRuneAns)value, dest);
                break;
            case 240:
                Write((obritia.Game.RuneCraftListReq)value, dest);
                break;
            case 241:
                Write((obritia.Game.RuneCraftListAns)value, dest);
                break;
            case 242:
                Write((obritia.Game.FusionRuneInfoReq)value, dest);
                break;
            case 243:
                Write((obritia.Game.FusionRuneInfoAns)value, dest);
                break;
            case 244:
                Write((obritia.Game.RuneCraftReq)value, dest);
                break;
            case 245:
                Write((obritia.Game.RuneCraftAns)value, dest);
                break;
            case 246:
                Write((obritia.Game.UnlockRuneSlotReq)value, dest);
                break;
            case 247:
                Write((obritia.Game.UnlockRuneSlotAns)value, dest);
                break;
            case 248:
                Write((obritia.Game.ChangeRuneSetReq)value, dest);
                break;
            case 249:
                Write((obritia.Game.ChangeRuneSetAns)value, dest);
                break;
            case 250:
                Write((obritia.Game.RuneInvenExpandReq)value, dest);
                break;
            case 251:
                Write((obritia.Game.RuneInvenExpandAns)value, dest);
                break;
            case 252:
                Write((obritia.Game.LevelupBlessRewardListReq)value, dest);
                break;
            case 253:
                Write((obritia.Game.LevelupBlessRewardListAns)value, dest);
                break;
            case 254:
                Write((obritia.Game.LevelupBlessRewardReq)value, dest);
                break;
            case 255:
                Write((obritia.Game.LevelupBlessRewardAns)value, dest);
                break;
            case 256:
                Write((obritia.Game.EndStageByPassTicketReq)value, dest);
                break;
            case 257:
                Write((obritia.Game.EndStageByPassTicketAns)value, dest);
                break;
            case 258:
                Write((obritia.Game.SetUpgradeInfoReq)value, dest);
                break;
            case 259:
                Write((obritia.Game.SetUpgradeInfoAns)value, dest);
                break;
            case 260:
                Write((obritia.Game.SetUpgradeReq)value, dest);
                break;
            case 261:
                Write((obritia.Game.SetUpgradeAns)value, dest);
                break;
            case 262:
                Write((obritia.Game.GuildTowerInfoReq)value, dest);
                break;
            case 263:
                Write((obritia.Game.GuildTowerInfoAns)value, dest);
                break;
            case 264:
                Write((obritia.Game.UpgradeGuildTowerReq)value, dest);
                break;
            case 265:
                Write((obritia.Game.UpgradeGuildTowerAns)value, dest);
                break;
            case 266:
                Write((obritia.Game.RepairGuildTowerReq)value, dest);
                break;
            case 267:
                Write((obritia.Game.RepairGuildTowerAns)value, dest);
                break;
            case 268:
                Write((obritia.Game.GuildTowerEndNoti)value, dest);
                break;
            case 269:
                // Keys 269 to 328 are Comm types. Keys are looked up by exact Type, so similar
                // types such as ChatReq and ChatReq2 (283 and 284) each need a separate key of
                // their own.
                Write((obritia.Comm.CreateGuildReq)value, dest);
                break;
            case 270:
                Write((obritia.Comm.CreateGuildAns)value, dest);
                break;
            case 271:
                Write((obritia.Comm.CreateFriendReq)value, dest);
                break;
            case 272:
                Write((obritia.Comm.CreateFriendAns)value, dest);
                break;
            case 273:
                Write((obritia.Comm.AcceptFriendReq)value, dest);
                break;
            case 274:
                Write((obritia.Comm.AcceptFriendAns)value, dest);
                break;
            case 275:
                Write((obritia.Comm.GetFriendsListReq)value, dest);
                break;
            case 276:
                Write((obritia.Comm.GetFriendsListAns)value, dest);
                break;
            case 277:
                Write((obritia.Comm.SwitchChatReq)value, dest);
                break;
            case 278:
                Write((obritia.Comm.SwitchChatAns)value, dest);
                break;
            case 279:
                Write((obritia.Comm.ChangeChatChannelReq)value, dest);
                break;
            case 280:
                Write((obritia.Comm.ChangeChatChannelAns)value, dest);
                break;
            case 281:
                Write((obritia.Comm.CommLoginReq)value, dest);
                break;
            case 282:
                Write((obritia.Comm.CommLoginAns)value, dest);
                break;
            case 283:
                Write((obritia.Comm.ChatReq)value, dest);
                break;
            case 284:
                Write((obritia.Comm.ChatReq2)value, dest);
                break;
            case 285:
                Write((obritia.Comm.ChatAns)value, dest);
                break;
            case 286:
                Write((obritia.Comm.ChatNoti)value, dest);
                break;
            case 287:
                Write((obritia.Comm.ChatNewsNoti)value, dest);
                break;
            case 288:
                Write((obritia.Comm.DeleteFriendReq)value, dest);
                break;
            case 289:
                Write((obritia.Comm.DeleteFriendAns)value, dest);
                break;
            case 290:
                Write((obritia.Comm.DeleteGuildMemberReq)value, dest);
                break;
            case 291:
                Write((obritia.Comm.DeleteGuildMemberAns)value, dest);
                break;
            case 292:
                Write((obritia.Comm.GetGuildMemberListReq)value, dest);
                break;
            case 293:
                Write((obritia.Comm.GetGuildMemberListAns)value, dest);
                break;
            case 294:
                Write((obritia.Comm.InviteGuildMemberReq)value, dest);
                break;
            case 295:
                Write((obritia.Comm.InviteGuildMemberAns)value, dest);
                break;
            case 296:
                Write((obritia.Comm.AcceptInviteGuildReq)value, dest);
                break;
            case 297:
                Write((obritia.Comm.AcceptInviteGuildAns)value, dest);
                break;
            case 298:
                Write((obritia.Comm.CharDetailReq)value, dest);
                break;
            case 299:
                Write((obritia.Comm.CharDetailAns)value, dest);
                break;
            case 300:
                Write((obritia.Comm.CommChangeCharReq)value, dest);
                break;
            case 301:
                Write((obritia.Comm.CommChangeCharAns)value, dest);
                break;
            case 302:
                Write((obritia.Comm.SetOnlineStateReq)value, dest);
                break;
            case 303:
                Write((obritia.Comm.InviteCharReq)value, dest);
                break;
            case 304:
                Write((obritia.Comm.InviteCharNoti)value, dest);
                break;
            case 305:
                Write((obritia.Comm.InviteCharAns)value, dest);
                break;
            case 306:
                Write((obritia.Comm.FriendPointReq)value, dest);
                break;
            case 307:
                Write((obritia.Comm.FriendPointAns)value, dest);
                break;
            case 308:
                Write((obritia.Comm.FriendRecommendReq)value, dest);
                break;
            case 309:
                Write((obritia.Comm.FriendRecommendAns)value, dest);
                break;
            case 310:
                Write((obritia.Comm.FBFriendListReq)value, dest);
                break;
            case 311:
                Write((obritia.Comm.FBFriendListAns)value, dest);
                break;
            case 312:
                Write((obritia.Comm.FBSendFriendReq)value, dest);
                break;
            case 313:
                Write((obritia.Comm.FBSendFriendAns)value, dest);
                break;
            case 314:
                Write((obritia.Comm.FBUserLoginReq)value, dest);
                break;
            case 315:
                Write((obritia.Comm.ChangeGuildMemberAuthLevelReq)value, dest);
                break;
            case 316:
                Write((obritia.Comm.ChangeGuildMemberAuthLevelAns)value, dest);
                break;
            case 317:
                Write((obritia.Comm.AttendanceGuildReq)value, dest);
                break;
            case 318:
                Write((obritia.Comm.AttendanceGuildAns)value, dest);
                break;
            case 319:
                Write((obritia.Comm.AttendanceGuildRewardReq)value, dest);
                break;
            case 320:
                Write((obritia.Comm.AttendanceGuildRewardAns)value, dest);
                break;
            case 321:
                Write((obritia.Comm.ChangeGuildMarkReq)value, dest);
                break;
            case 322:
                Write((obritia.Comm.ChangeGuildMarkAns)value, dest);
                break;
            case 323:
                Write((obritia.Comm.NoticeGuildReq)value, dest);
                break;
            case 324:
                Write((obritia.Comm.NoticeGuildAns)value, dest);
                break;
            case 325:
                Write((obritia.Comm.GuildAttendanceRewardListReq)value, dest);
                break;
            case 326:
                Write((obritia.Comm.GuildAttendanceRewardListAns)value, dest);
                break;
            case 327:
                Write((obritia.Comm.SetGuildTowerJoinFlagReq)value, dest);
                break;
            case 328:
                Write((obritia.Comm.SetGuildTowerJoinFlagAns)value, dest);
                break;
            case 329:
                // Keys 329 to 335 are Test request and answer types from Shop and Game. They are
                // encoded exactly like every other message.
                Write((obritia.Shop.TestGetItemReq)value, dest);
                break;
            case 330:
                Write((obritia.Shop.TestGetItemAns)value, dest);
                break;
            case 331:
                Write((obritia.Game.TestDropBoxReq)value, dest);
                break;
            case 332:
                Write((obritia.Game.TestGetMobDataReq)value, dest);
                break;
            case 333:
                Write((obritia.Game.TestGetMobDataAns)value, dest);
                break;
            case 334:
                Write((obritia.Game.TestPcStatsReq)value, dest);
                break;
            case 335:
                Write((obritia.Game.TestPcStatsAns)value, dest);
                break;
            case 336:
                // Keys 336 to 360 are the Client table types. Each table's nested record type sits
                // 132 keys later, for example TableItemPrefix at 336 and TableItemPrefix.Record at
                // 468, or TablePatch at 354 and TablePatch.AssetData at 486. The outer and inner
                // types each need a key for WriteField to write them as sub-messages when they
                // appear as field values.
                Write((obritia.Client.TableItemPrefix)value, dest);
                break;
            case 337:
                Write((obritia.Client.TableItemLevelStep)value, dest);
                break;
            case 338:
                Write((obritia.Client.TableItemLevelStats)value, dest);
                break;
            case 339:
                Write((obritia.Client.TableItemRepairCost)value, dest);
                break;
            case 340:
                Write((obritia.Client.TableItemSellCost)value, dest);
                break;
            case 341:
                Write((obritia.Client.TableItemEnchantLevelExp)value, dest);
                break;
            case 342:
                Write((obritia.Client.TableItemEnchantCost)value, dest);
                break;
            case 343:
                Write((obritia.Client.TableItemEnchantMaterial)value, dest);
                break;
            case 344:
                Write((obritia.Client.TableSkillData_Active)value, dest);
                break;
            case 345:
                Write((obritia.Client.TableSkillData_Passive)value, dest);
                break;
            case 346:
                Write((obritia.Client.TableSkillData_MobDebuff)value, dest);
                break;
            case 347:
                Write((obritia.Client.TableJewelEquipCost)value, dest);
                break;
            case 348:
                Write((obritia.Client.TableString)value, dest);
                break;
            case 349:
                Write((obritia.Client.TableYok)value, dest);
                break;
            case 350:
                Write((obritia.Client.TableItemData)value, dest);
                break;
            case 351:
                Write((obritia.Client.TableStageData)value, dest);
                break;
            case 352:
                Write((obritia.Client.TableInvenExpandCost)value, dest);
                break;
            case 353:
                Write((obritia.Client.TableVIP)value, dest);
                break;
            case 354:
                Write((obritia.Client.TablePatch)value, dest);
                break;
            case 355:
                Write((obritia.Client.TableStageBonus)value, dest);
                break;
            case 356:
                Write((obritia.Client.TableItemBible)value, dest);
                break;
            case 357:
                Write((obritia.Client.TableDiscountTicket)value, dest);
                break;
            case 358:
                Write((obritia.Client.TableAvatarEnchant)value, dest);
                break;
            case 359:
                Write((obritia.Client.TableGuildTowerStats)value, dest);
                break;
            case 360:
                Write((obritia.Client.TableGuildTowerUpgradeCost)value, dest);
                break;
            case 361:
                // From 361 on come shared Common types and nested types. Any class used as a field
                // value needs a key. Without one, WriteField falls to its TypeCode switch and
                // throws for any non-primitive object.
                Write((obritia.Common.Platform)value, dest);
                break;
            case 362:
                Write((obritia.Common.Lang)value, dest);
                break;
            case 363:
                Write((obritia.Common.GameServerType)value, dest);
                break;
            case 364:
                Write((obritia.Common.ErrorCode)value, dest);
                break;
            case 365:
                Write((obritia.Common.ServerItem)value, dest);
                break;
            case 366:
                Write((obritia.Common.ItemInfo)value, dest);
                break;
            case 367:
                // Nested types such as LoginAns.BlockInfo get keys of their own. Being nested
                // changes nothing in the encoding, which runs through Members and Write exactly as
                // for a top-level type.
                Write((obritia.Login.LoginAns.BlockInfo)value, dest);
                break;
            case 368:
                Write((obritia.Login.LoginAns.AvatarEffect)value, dest);
                break;
            case 369:
                Write((obritia.Login.LoginAns.SelectServer)value, dest);
                break;
            case 370:
                Write((obritia.Game.Vector)value, dest);
                break;
            case 371:
                Write((obritia.Game.DropItemNoti.DropItemInfo)value, dest);
                break;
            case 372:
                Write((obritia.Game.EnterRoomReq.DeathMatchContext)value, dest);
                break;
            case 373:
                Write((obritia.Game.EnterRoomReq.StageContext)value, dest);
                break;
            case 374:
                Write((obritia.Game.RoomType)value, dest);
                break;
            case 375:
                Write((obritia.Game.CharacterTotalInfo)value, dest);
                break;
            case 376:
                Write((obritia.Game.RoomState)value, dest);
                break;
            case 377:
                Write((obritia.Game.DeathMatchRecord)value, dest);
                break;
            case 378:
                Write((obritia.Game.BossRaidInfo)value, dest);
                break;
            case 379:
                Write((obritia.Common.MobInfo)value, dest);
                break;
            case 380:
                Write((obritia.Game.RankReward)value, dest);
                break;
            case 381:
                Write((obritia.Game.EnterRoomAns.StageContext)value, dest);
                break;
            case 382:
                Write((obritia.Game.EnterRoomAns.DailyContext)value, dest);
                break;
            case 383:
                Write((obritia.Game.EnterRoomAns.PriceContext)value, dest);
                break;
            case 384:
                Write((obritia.Game.EnterRoomAns.VillageContext)value, dest);
                break;
            case 385:
                Write((obritia.Game.DeathMatchSeasonInfo)value, dest);
                break;
            case 386:
                Write((obritia.Game.DeathMatchLadderRecord)value, dest);
                break;
            case 387:
                Write((obritia.Game.ChangeOptionReq.OptionInfo)value, dest);
                break;
            case 388:
                Write((obritia.Game.EnterRoomAns.DeathMatchContext)value, dest);
                break;
            case 389:
                Write((obritia.Game.AIState)value, dest);
                break;
            case 390:
                Write((obritia.Game.SpawnObjectInfo.DefenceModeContext)value, dest);
                break;
            case 391:
                Write((obritia.Game.HpChangeNoti.TargetInfo)value, dest);
                break;
            case 392:
                Write((obritia.Game.MpChangeNoti.TargetInfo)value, dest);
                break;
            case 393:
                Write((obritia.Game.HitReq.TargetInfo)value, dest);
                break;
            case 394:
                Write((obritia.Game.DamageNoti.TargetInfo)value, dest);
                break;
            case 395:
                Write((obritia.Common.DebuffInfo)value, dest);
                break;
            case 396:
                Write((obritia.Game.CalculatedPcStats)value, dest);
                break;
            case 397:
                Write((obritia.Game.RoomItem)value, dest);
                break;
            case 398:
                Write((obritia.Game.SkillCoolTimeInfo)value, dest);
                break;
            case 399:
                Write((obritia.Shop.Transaction)value, dest);
                break;
            case 400:
                Write((obritia.Shop.ProductBuyAns.VIPBonus)value, dest);
                break;
            case 401:
                Write((obritia.Common.SetItemInfo)value, dest);
                break;
            case 402:
                Write((obritia.Shop.ProductInfo)value, dest);
                break;
            case 403:
                Write((obritia.Common.SkillInfo)value, dest);
                break;
            case 404:
                Write((obritia.Shop.EnchantItemAns.EnchantFactor)value, dest);
                break;
            case 405:
                Write((obritia.Shop.RemoveItemReq.Type)value, dest);
                break;
            case 406:
                Write((obritia.Common.NoticeType)value, dest);
                break;
            case 407:
                Write((obritia.Game.BossRaidBossInfo)value, dest);
                break;
            case 408:
                Write((obritia.Game.StartGameNoti.RestItem)value, dest);
                break;
            case 409:
                Write((obritia.Game.EndGameNoti.EndType)value, dest);
                break;
            case 410:
                Write((obritia.Game.EndGameNoti.DailyDungeonContext)value, dest);
                break;
            case 411:
                Write((obritia.Game.CharacterInstanceInfo)value, dest);
                break;
            case 412:
                Write((obritia.Game.LoadSceneCompleteAns.UsingItemInfo)value, dest);
                break;
            case 413:
                Write((obritia.Game.DeathMatchInfoNoti.PerTeamInfo)value, dest);
                break;
            case 414:
                Write((obritia.Game.DeathMatchInfoNoti.PerUserInfo)value, dest);
                break;
            case 415:
                Write((obritia.Game.ActionFeedback)value, dest);
                break;
            case 416:
                Write((obritia.Game.DeathMatchEndNoti.EndType)value, dest);
                break;
            case 417:
                Write((obritia.Game.DeathMatchEndNoti.Winner)value, dest);
                break;
            case 418:
                Write((obritia.Game.DeathMatchEndNoti.PointInfo)value, dest);
                break;
            case 419:
                Write((obritia.Game.RankInfo)value, dest);
                break;
            case 420:
                Write((obritia.Game.EnemyGuildRankInfo)value, dest);
                break;
            case 421:
                Write((obritia.Game.RankListReq.Item)value, dest);
                break;
            case 422:
                Write((obritia.Game.BossRaidPhaseNoti.Position)value, dest);
                break;
            case 423:
                Write((obritia.Game.BossRaidRecord)value, dest);
                break;
            case 424:
                Write((obritia.Game.BossRaidEndNoti.RewardInfo)value, dest);
                break;
            case 425:
                Write((obritia.Game.PolarVector)value, dest);
                break;
            case 426:
                Write((obritia.Common.MailInfo)value, dest);
                break;
            case 427:
                Write((obritia.Common.CharBriefInfo)value, dest);
                break;
            case 428:
                Write((obritia.Login.BanNoti.Reason)value, dest);
                break;
            case 429:
                Write((obritia.Game.BanPlayerReason)value, dest);
                break;
            case 430:
                Write((obritia.Game.CharListAns.ClassUnlockInfo)value, dest);
                break;
            case 431:
                Write((obritia.Game.UserTotalInfo)value, dest);
                break;
            case 432:
                Write((obritia.Game.StageStartAns.DropInfo)value, dest);
                break;
            case 433:
                Write((obritia.Game.EndStageReq.EndType)value, dest);
                break;
            case 434:
                Write((obritia.Game.EndStageReq.LootItem)value, dest);
                break;
            case 435:
                Write((obritia.Game.EndStageReq.KillMob)value, dest);
                break;
            case 436:
                Write((obritia.Common.StageInfo)value, dest);
                break;
            case 437:
                Write((obritia.Game.RankRewardList)value, dest);
                break;
            case 438:
                Write((obritia.Common.AchivInfo)value, dest);
                break;
            case 439:
                Write((obritia.Common.MissionInfo)value, dest);
                break;
            case 440:
                Write((obritia.Common.RecipeInfo)value, dest);
                break;
            case 441:
                Write((obritia.Common.TutorialInfo)value, dest);
                break;
            case 442:
                Write((obritia.Game.DailyDungeonInfoAns.FloorInfo)value, dest);
                break;
            case 443:
                Write((obritia.Game.LabyrinthInfoAns.FloorInfo)value, dest);
                break;
            case 444:
                Write((obritia.Game.LabyrinthBattleLogAns.BattleLog)value, dest);
                break;
            case 445:
                Write((obritia.Game.BlockNoti.Reason)value, dest);
                break;
            case 446:
                Write((obritia.Common.ItemOption)value, dest);
                break;
            case 447:
                Write((obritia.Game.BloodSuckNoti.TargetInfo)value, dest);
                break;
            case 448:
                Write((obritia.Game.PingNoti.PingInfo)value, dest);
                break;
            case 449:
                Write((obritia.Game.LoadingProgressNoti.ProgressInfo)value, dest);
                break;
            case 450:
                Write((obritia.Common.RuneRecipeInfo)value, dest);
                break;
            case 451:
                Write((obritia.Game.LevelupBlessRewardInfo)value, dest);
                break;
            case 452:
                Write((obritia.Game.EndStageByPassTicketAns.EndStageContext)value, dest);
                break;
            case 453:
                Write((obritia.Game.GuildTowerInfoReq.GuildTowerInfoType)value, dest);
                break;
            case 454:
                Write((obritia.Common.GuildTowerInfo)value, dest);
                break;
            case 455:
                Write((obritia.Game.GuildTowerEndNoti.EndType)value, dest);
                break;
            case 456:
                Write((obritia.Common.GuildInfo)value, dest);
                break;
            case 457:
                Write((obritia.Common.GuildMemberInfo)value, dest);
                break;
            case 458:
                Write((obritia.Common.FriendInfo)value, dest);
                break;
            case 459:
                Write((obritia.Comm.CommLoginAns.PriceContext)value, dest);
                break;
            case 460:
                Write((obritia.Comm.ChatType)value, dest);
                break;
            case 461:
                Write((obritia.Comm.ChatNewsNoti.NewsType)value, dest);
                break;
            case 462:
                Write((obritia.Comm.InviteCharReq.InviteType)value, dest);
                break;
            case 463:
                Write((obritia.Comm.FBFriendListAns.RewardInfo)value, dest);
                break;
            case 464:
                Write((obritia.Comm.FBFriendInfo)value, dest);
                break;
            case 465:
                Write((obritia.Comm.ChangeGuildMemberAuthLevelAns.GuildMemberAuthLevel)value, dest);
                break;
            case 466:
                Write((obritia.Comm.GuildAttendanceRewardListAns.AttendanceReward)value, dest);
                break;
            case 467:
                Write((obritia.Game.TestGetMobDataReq.MobData)value, dest);
                break;
            case 468:
                // Record types nested in different tables are distinct Types even though they
                // share the name Record, so each one needs its own key.
                Write((obritia.Client.TableItemPrefix.Record)value, dest);
                break;
            case 469:
                Write((obritia.Client.TableItemLevelStep.Record)value, dest);
                break;
            case 470:
                Write((obritia.Client.TableItemLevelStats.Record)value, dest);
                break;
            case 471:
                Write((obritia.Client.TableItemRepairCost.Record)value, dest);
                break;
            case 472:
                Write((obritia.Client.TableItemSellCost.Record)value, dest);
                break;
            case 473:
                Write((obritia.Client.TableItemEnchantLevelExp.Record)value, dest);
                break;
            case 474:
                Write((obritia.Client.TableItemEnchantCost.Record)value, dest);
                break;
            case 475:
                Write((obritia.Client.TableItemEnchantMaterial.Record)value, dest);
                break;
            case 476:
                Write((obritia.Client.TableSkillData_Active.Record)value, dest);
                break;
            case 477:
                Write((obritia.Client.TableSkillData_Passive.Record)value, dest);
                break;
            case 478:
                Write((obritia.Client.TableSkillData_MobDebuff.Record)value, dest);
                break;
            case 479:
                Write((obritia.Client.TableJewelEquipCost.Record)value, dest);
                break;
            case 480:
                Write((obritia.Client.TableString.Record)value, dest);
                break;
            case 481:
                Write((obritia.Client.TableYok.Record)value, dest);
                break;
            case 482:
                Write((obritia.Client.TableItemData.Record)value, dest);
                break;
            case 483:
                Write((obritia.Client.TableStageData.Record)value, dest);
                break;
            case 484:
                Write((obritia.Client.TableInvenExpandCost.Record)value, dest);
                break;
            case 485:
                Write((obritia.Client.TableVIP.Record)value, dest);
                break;
            case 486:
                Write((obritia.Client.TablePatch.AssetData)value, dest);
                break;
            case 487:
                Write((obritia.Client.TableStageBonus.Record)value, dest);
                break;
            case 488:
                Write((obritia.Client.TableItemBible.Record)value, dest);
                break;
            case 489:
                Write((obritia.Client.TableDiscountTicket.Record)value, dest);
                break;
            case 490:
                Write((obritia.Client.TableAvatarEnchant.Record)value, dest);
                break;
            case 491:
                Write((obritia.Client.TableGuildTowerStats.Record)value, dest);
                break;
            case 492:
                Write((obritia.Client.TableGuildTowerUpgradeCost.Record)value, dest);
                break;
            case 493:
                // Keys 493 to 517 add more nested and shared types, for example ServerItem.State
                // at 493 alongside ServerItem at 365. An inner type is found by its own key, never
                // through its outer type's key.
                Write((obritia.Common.ServerItem.State)value, dest);
                break;
            case 494:
                Write((obritia.Common.ItemStatus)value, dest);
                break;
            case 495:
                Write((obritia.Game.MatchType)value, dest);
                break;
            case 496:
                Write((obritia.Common.RuneInfo)value, dest);
                break;
            case 497:
                Write((obritia.Game.StageDropData)value, dest);
                break;
            case 498:
                Write((obritia.Common.OpEvent)value, dest);
                break;
            case 499:
                Write((obritia.Shop.Transaction.State)value, dest);
                break;
            case 500:
                Write((obritia.Shop.ProductInfo.PriceInfo)value, dest);
                break;
            case 501:
                Write((obritia.Shop.ProductInfo.IAPPriceInfo)value, dest);
                break;
            case 502:
                Write((obritia.Common.SkillStatus)value, dest);
                break;
            case 503:
                Write((obritia.Shop.EnchantItemAns.LuckyState)value, dest);
                break;
            case 504:
                Write((obritia.Game.BossRaidBossInfo.BossType)value, dest);
                break;
            case 505:
                Write((obritia.Game.MoveCommand)value, dest);
                break;
            case 506:
                Write((obritia.Game.DeathMatchEndNoti.StarPointType)value, dest);
                break;
            case 507:
                Write((obritia.Common.MailInfo.MailType)value, dest);
                break;
            case 508:
                Write((obritia.Common.RankType)value, dest);
                break;
            case 509:
                Write((obritia.Game.RankRewardList.RewardPerRank)value, dest);
                break;
            case 510:
                Write((obritia.Common.MissionInfo.MissionType)value, dest);
                break;
            case 511:
                Write((obritia.Game.LevelupBlessReceipt)value, dest);
                break;
            case 512:
                Write((obritia.Comm.GuildAttendanceRewardListAns.RewardInfo)value, dest);
                break;
            case 513:
                Write((obritia.Client.TableSkillData_Active.Debuff)value, dest);
                break;
            case 514:
                Write((obritia.Client.TableSkillData_Passive.SkillOption)value, dest);
                break;
            case 515:
                Write((obritia.Client.TableStageData.ChallengeInfo)value, dest);
                break;
            case 516:
                Write((obritia.Common.RuneInfo.SlotStatus)value, dest);
                break;
            case 517:
                Write((obritia.Game.StageDropData.DropBoxInfo)value, dest);
                // 517 is the last key, and the static constructor's loop runs from 0 to 517
                // inclusive. A case added after it needs that bound raised. Otherwise its type
                // never enters keys, and GetKeyImpl returns -1 for it.
                break;
        }
    }

    // Each type's key is the one the Deserialize switch reads it under: read with no source, a key
    // gives a blank value of its type.
    static readonly Dictionary<Type, int> keys = new Dictionary<Type, int>();
    /// <summary>
    /// Per-type cache from [ProtoMember] tag to the public field that carries it, filled lazily by
    /// Members the first time a type is written or read. It is a ConcurrentDictionary because,
    /// unlike keys, it is written after construction and may be reached from several threads. The
    /// shown code only reads the inner dictionaries once they are built.
    /// </summary>
    static readonly ConcurrentDictionary<Type, Dictionary<int, FieldInfo>> members = new ConcurrentDictionary<Type, Dictionary<int, FieldInfo>>();

    /// <summary>
    /// Runs once, before the class is first used, to build keys. With no source, Read returns a new
    /// T and ReadEnum returns the number 0 of its enum type. Either kind of key therefore yields a
    /// value whose GetType() names the type the key stands for.
    /// </summary>
    static MessageSerializer()
    {
        // A separate instance is needed because Deserialize is an instance method. Probing never
        // reaches GetKey, since with no source no fields are read, so the empty keys map is never
        // consulted during the loop.
        var probe = new MessageSerializer();
        // If two keys yield the same type, the indexer overwrites and the later key wins.
        // Serialize still has a case under the earlier number, but GetKeyImpl never returns it.
        // For example, if key 1 yields a blank LoginReq, keys[typeof(LoginReq)] becomes 1.
        for (int key = 0; key <= 517; key++) keys[probe.Deserialize(key, null, null).GetType()] = key;
    }

    /// <summary>
    /// protobuf-net's lookup from a type to its key, reached through TypeModel.GetKey from
    /// WriteField, ReadField and the library itself. Only types the probe saw are found. Anything
    /// else, including string, int and the other primitives, gets -1, which tells WriteField and
    /// ReadField to use their TypeCode switch instead.
    /// </summary>
    protected override int GetKeyImpl(Type type)
    {
        int key;
        // keys is read without a lock. It is only written in the static constructor, and a
        // Dictionary that is no longer modified can be read from many threads at once.
        return keys.TryGetValue(type, out key) ? key : -1;
    }

    /// <summary>
    /// Returns the tag-to-field map for a type, building it on first use. Only public fields marked
    /// with ProtoMemberAttribute count. Type.GetFields() also returns static and inherited public
    /// fields, so those count too if marked. Properties are never included, even when they carry
    /// the attribute.
    /// </summary>
    static Dictionary<int, FieldInfo> Members(Type type)
    {
        // ToDictionary throws ArgumentException if two fields share a tag, so tags must be unique
        // within a type. Under a race, GetOrAdd may run the factory twice, and both runs build the
        // same map. The map is not sorted by tag, so fields go out in reflection order; protobuf
        // readers accept fields in any order.
        return members.GetOrAdd(type, t => t.GetFields().Where(f => f.IsDefined(typeof(ProtoMemberAttribute), false))
            .ToDictionary(f => f.GetCustomAttribute<ProtoMemberAttribute>().Tag));
    }

    // An enum key writes the value alone (its field header is the caller's); a message key writes
    // each [ProtoMember] field, a list as one field per item.
    void Write<T>(T value, ProtoWriter dest)
    {
        // An enum is written as its Int32 value, with no header of its own, because WriteField
        // wrote the Variant header before calling Serialize. For example, an enum field with tag 4
        // holding the value 3 becomes the header (4, Variant) from WriteField, then the varint 3
        // from here. Convert.ToInt32 throws OverflowException for an underlying value outside the
        // int range.
        if (value is Enum) { ProtoWriter.WriteInt32(Convert.ToInt32(value), dest); return; }
        // The map comes from the runtime type rather than T. value must not be null here;
        // WriteField drops null values before they can recurse into Serialize.
        foreach (var member in Members(value.GetType()))
        {
            object field = member.Value.GetValue(value);
            // A value implementing IList is written as one field per element, all with the same
            // tag: the unpacked repeated encoding. An empty list writes nothing, and a null list
            // is not an IList, so it reaches WriteField, which writes nothing either. For example,
            // tag 2 holding ["a", "b"] gives (2, String) "a", then (2, String) "b".
            if (field is IList) foreach (object item in (IList)field) WriteField(member.Key, item, dest);
            else WriteField(member.Key, field, dest);
        }
    }

    /// <summary>
    /// Writes one field: the header for tag, then the value, with the wire type chosen from the
    /// value's runtime type. Keyed types are checked first, then primitives by TypeCode. Only null
    /// is skipped, so zero, false and empty strings are still written, and a message whose fields
    /// are all set to defaults is not zero bytes.
    /// </summary>
    void WriteField(int tag, object value, ProtoWriter dest)
    {
        // Null fields and null list items are dropped entirely. On reading, such a field keeps
        // whatever the target object already held.
        if (value == null) return;
        // The runtime type decides the encoding, so a field declared as a base type or object is
        // written as whatever it actually holds.
        Type type = value.GetType();
        // GetKey consults GetKeyImpl. The ref lets protobuf-net replace type with the type it
        // resolved to, and the checks below use that result.
        int key = GetKey(ref type);
        // A keyed enum goes out as a Variant field with no length prefix. Serialize routes it to
        // Write's enum branch, which writes the number. For example, a keyed enum at tag 5 holding
        // 2 becomes the header (5, Variant) followed by the varint 2.
        if (key >= 0 && type.IsEnum) { ProtoWriter.WriteFieldHeader(tag, WireType.Variant, dest); Serialize(key, value, dest); return; }
        // A keyed message goes out as a length-delimited field. ProtoWriter.WriteObject opens a
        // sub-item, calls back into Serialize with the key, then closes the sub-item and records
        // its length. Nested messages therefore recurse once per level through Serialize, Write
        // and WriteField.
        if (key >= 0) { ProtoWriter.WriteFieldHeader(tag, WireType.String, dest); ProtoWriter.WriteObject(value, key, dest); return; }
        // Unkeyed values are matched by TypeCode. Each case pairs the wire type protobuf uses for
        // that scalar with the matching ProtoWriter call. On the reading side, ReadField chooses
        // the decoder from the field's declared type, so the two must describe the same kind of
        // value.
        switch (Type.GetTypeCode(type))
        {
            // Strings are length-delimited UTF-8. An empty string is still written, as a header
            // plus a zero length.
            case TypeCode.String: ProtoWriter.WriteFieldHeader(tag, WireType.String, dest); ProtoWriter.WriteString((string)value, dest); break;
            case TypeCode.Boolean: ProtoWriter.WriteFieldHeader(tag, WireType.Variant, dest); ProtoWriter.WriteBoolean((bool)value, dest); break;
            // Int32 is written as a plain varint, not zigzag, so a negative value such as -1 takes
            // ten bytes on the wire. UInt32, Int64 and UInt64 below are plain varints as well.
            case TypeCode.Int32: ProtoWriter.WriteFieldHeader(tag, WireType.Variant, dest); ProtoWriter.WriteInt32((int)value, dest); break;
            case TypeCode.UInt32: ProtoWriter.WriteFieldHeader(tag, WireType.Variant, dest); ProtoWriter.WriteUInt32((uint)value, dest); break;
            case TypeCode.Int64: ProtoWriter.WriteFieldHeader(tag, WireType.Variant, dest); ProtoWriter.WriteInt64((long)value, dest); break;
            case TypeCode.UInt64: ProtoWriter.WriteFieldHeader(tag, WireType.Variant, dest); ProtoWriter.WriteUInt64((ulong)value, dest); break;
            // Single and Double use the fixed 4-byte and 8-byte wire types, so their size never
            // depends on the value.
            case TypeCode.Single: ProtoWriter.WriteFieldHeader(tag, WireType.Fixed32, dest); ProtoWriter.WriteSingle((float)value, dest); break;
            case TypeCode.Double: ProtoWriter.WriteFieldHeader(tag, WireType.Fixed64, dest); ProtoWriter.WriteDouble((double)value, dest); break;
            // Any other unkeyed type ends here and throws, for example a byte, char, decimal or
            // DateTime field, or a class with no key. The exception propagates out of Serialize,
            // and earlier fields have already been written to dest.
            default: TypeModel.ThrowUnexpectedType(type); break;
        }
    }

    // Reads the fields of a message into `value` (a new one when null), adding list items; unknown
    // fields are skipped. With no source it returns the blank value (the key probe above).
    T Read<T>(T value, ProtoReader source) where T : class, new()
    {
        // A caller may pass an existing object to merge into. With null, a fresh one is made,
        // which is why T needs a parameterless constructor.
        if (value == null) value = new T();
        // No source is the static constructor's probe. The blank object is returned before Members
        // is reached, so building keys never fills the members cache.
        if (source == null) return value;
        // The map comes from the declared T, unlike Write, which uses the runtime type. For an
        // object passed in, fields that only a subclass declares are not in the map, so their tags
        // are skipped.
        var fields = Members(typeof(T));
        int tag;
        FieldInfo field;
        // ReadFieldHeader returns 0 at the end of the message or current sub-item, which ends the
        // loop. Each positive result is a field's tag, and the reader keeps its wire type for the
        // read that follows.
        while ((tag = source.ReadFieldHeader()) > 0)
        {
            // Tags with no [ProtoMember] field are skipped according to their wire type, so data
            // carrying extra fields still reads.
            if (!fields.TryGetValue(tag, out field)) { source.SkipField(); continue; }
            // A field counts as a list only if it currently holds an IList instance. Items are
            // appended, so existing items stay and repeated tags accumulate. A non-list field is
            // overwritten, so if its tag appears twice the last value wins.
            var list = field.GetValue(value) as IList;
            // For a list, the element type is the first generic argument; for example, List<int>
            // reads each item as an Int32. This requires list fields to be generic types such as
            // List<T>.
            object item = ReadField(list == null ? field.FieldType : field.FieldType.GetGenericArguments()[0], source);
            // The item is stored only after ReadField has fully returned it, so an exception while
            // decoding leaves this field as it was.
            if (list == null) field.SetValue(value, item); else list.Add(item);
        }
        // Returns the same instance that was passed in or created here, now holding every field
        // read from the message.
        return value;
    }

    /// <summary>
    /// Decodes one value for a field's declared type, mirroring WriteField: keyed types first, then
    /// scalars by TypeCode. It goes by the declared type because nothing has been read yet that
    /// could give a runtime type.
    /// </summary>
    object ReadField(Type type, ProtoReader source)
    {
        // GetKey may rewrite its argument, so a copy is passed. That keeps type as declared for
        // the IsEnum test and the TypeCode switch.
        Type keyed = type;
        int key = GetKey(ref keyed);
        // A keyed enum is read from the current Variant field by Deserialize, using the same
        // reader. A keyed message is length-delimited, so ProtoReader.ReadObject enters the
        // sub-item, has Deserialize build a value under the key, and leaves once the sub-item's
        // fields end. Passing null means each nested message is a new object, not merged into one
        // the field already held.
        if (key >= 0) return type.IsEnum ? Deserialize(key, null, source) : ProtoReader.ReadObject(null, key, source);
        // Scalars are decoded according to the wire type in the header just read, so the field's
        // declared type must match what WriteField wrote for it.
        switch (Type.GetTypeCode(type))
        {
            // ReadString decodes the length-delimited UTF-8 bytes. An empty string on the wire
            // becomes "", not null.
            case TypeCode.String: return source.ReadString();
            case TypeCode.Boolean: return source.ReadBoolean();
            // Accepts the plain varint that WriteField writes for Int32, including the ten-byte
            // form of negative values.
            case TypeCode.Int32: return source.ReadInt32();
            case TypeCode.UInt32: return source.ReadUInt32();
            case TypeCode.Int64: return source.ReadInt64();
            case TypeCode.UInt64: return source.ReadUInt64();
            case TypeCode.Single: return source.ReadSingle();
            default: return source.ReadDouble();
        }
    }

    /// <summary>
    /// Reads an enum of the given type as an Int32 and converts it with Enum.ToObject. That call
    /// accepts numbers matching no defined member, so unknown values from the wire survive as raw
    /// numbers. With no source it yields the number 0 of the type, which has the right GetType()
    /// for the static constructor's probe.
    /// </summary>
    static object ReadEnum(Type type, ProtoReader source)
    {
        // For example, a null source gives Enum.ToObject(type, 0), a value of type even when no
        // member is 0. A varint 7 gives the member whose value is 7, or a bare 7 typed as the
        // enum.
        return Enum.ToObject(type, source == null ? 0 : source.ReadInt32());
    }
}
