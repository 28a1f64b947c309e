/*
 * Reads one protobuf-encoded value from a ProtoReader and returns it as an object, with the
 * concrete type chosen by an integer key, as the TypeModel override that protobuf-net's base model
 * calls for types it knows by key. Deserialize is one switch: most keys cast the passed-in
 * instance to their fixed type and hand it with the reader to a typed Read overload, while enum
 * keys call small static helpers that give ReadEnum the enum's Type. The reader passes straight
 * through and the result comes straight back. No field is declared, so nothing carries over
 * between calls.
 */
using ProtoBuf; using ProtoBuf.Meta;
#pragma warning disable 1591

public sealed partial class MessageSerializer : TypeModel {
  /// <summary>
  /// Reads one object whose type is chosen by the numeric key. "value" is either null or an
  /// existing instance of that same type to read into. Each case casts "value" to the type fixed
  /// for its key. A non-null instance of another type throws InvalidCastException, while null
  /// passes the cast and goes on to the matching Read overload. The keys run without gaps from 0 to
  /// 517, so each number names exactly one type. Inserting, removing or reordering a case changes
  /// which type every later number reads, and anything that stores or sends those keys would then
  /// decode the wrong type.
  /// </summary>
  protected override object Deserialize(int key, object value, ProtoReader source) {
    // A switch on dense integer keys lets the compiler use a jump table, so lookup cost does not
    // grow with the number of types. Every case returns, so no case falls through into the next.
    switch (key) {
      // Key 0 goes to a separately named method rather than a typed Read overload, and its result
      // is returned as is.
      case 0: return _0(value, source);
      // Keys 1 to 7 are login messages. Request and answer types are mixed in one range, so the
      // key alone does not say which way a message travels.
      case 1: return Read((obritia.Login.LoginReq)value, source);
      // Adjacent keys are not always the two halves of one exchange. Key 2 is LogoutReq and 3 is
      // LogoutAns, but LoginReq at 1 is followed by LogoutReq, and the type named LoginAns sits at
      // 7. Finding a related type by adding 1 to a key gives 1 + 1 = 2, which reads LogoutReq.
      case 2: return Read((obritia.Login.LogoutReq)value, source);
      case 3: return Read((obritia.Login.LogoutAns)value, source);
      // Parity does not mark direction either. ServerListReq is even at 4 and its Ans is odd at 5,
      // while MoveReq at 9 is odd. Code that guesses request or answer from a key's last bit would
      // misread one of these.
      case 4: return Read((obritia.Login.ServerListReq)value, source);
      case 5: return Read((obritia.Login.ServerListAns)value, source);
      case 6: return Read((obritia.Login.LoginByKeyReq)value, source);
      // LoginAns is read whole by its own Read overload. The types declared inside it, BlockInfo,
      // AvatarEffect and SelectServer, have keys 367 to 369, which is 360 above 7, so a nested key
      // cannot be worked out from its outer type's key.
      case 7: return Read((obritia.Login.LoginAns)value, source);
      // From key 8 the Game namespace begins. Later keys move between the Game, Shop, Login and
      // Comm namespaces, so the namespace cannot be inferred from where a key falls in a range.
      case 8: return Read((obritia.Game.CharacterSimpleInfo)value, source);
      // MoveReq at 9 is followed by MoveNoti at 10, not by an Ans type. Types ending in Noti break
      // up any Req-then-Ans rhythm, so each key has to be looked up here rather than computed.
      case 9: return Read((obritia.Game.MoveReq)value, source);
      case 10: return Read((obritia.Game.MoveNoti)value, source);
      case 11: return Read((obritia.Game.LeaveRoomReq)value, source);
      case 12: return Read((obritia.Game.LeaveRoomNoti)value, source);
      // DropItemNoti is 13, and its nested DropItemInfo is 371, an offset of 358. Only the table
      // records keep a fixed offset. Every other nested type has its own unrelated number.
      case 13: return Read((obritia.Game.DropItemNoti)value, source);
      case 14: return Read((obritia.Game.PickUpItemReq)value, source);
      case 15: return Read((obritia.Game.PickUpItemAns)value, source);
      // Keys 16 to 18 hold a full Req, Ans and Noti triple for EnterRoom. Their nested context
      // types come much later, at 372, 373, 381 to 384 and 388, and are read by separate cases.
      case 16: return Read((obritia.Game.EnterRoomReq)value, source);
      case 17: return Read((obritia.Game.EnterRoomAns)value, source);
      case 18: return Read((obritia.Game.EnterRoomNoti)value, source);
      case 19: return Read((obritia.Game.SkillReq)value, source);
      // SpawnObjectInfo at 20 is a data type mixed into the message range, not a Req, Ans or Noti.
      // Its nested DefenceModeContext is key 390, and SpawnObjectNoti is the next key, 21.
      case 20: return Read((obritia.Game.SpawnObjectInfo)value, source);
      case 21: return Read((obritia.Game.SpawnObjectNoti)value, source);
      case 22: return Read((obritia.Game.DestroyObjectNoti)value, source);
      case 23: return Read((obritia.Game.UseObjectReq)value, source);
      case 24: return Read((obritia.Game.UseObjectAns)value, source);
      case 25: return Read((obritia.Game.RegenObjectNoti)value, source);
      case 26: return Read((obritia.Game.TriggerNoti)value, source);
      // HpChangeNoti at 27 and MpChangeNoti at 28 each declare a TargetInfo, read at 391 and 392.
      // The cast there names the outer type, so a HpChangeNoti.TargetInfo passed under key 392
      // throws InvalidCastException.
      case 27: return Read((obritia.Game.HpChangeNoti)value, source);
      case 28: return Read((obritia.Game.MpChangeNoti)value, source);
      case 29: return Read((obritia.Game.ChaseTargetNoti)value, source);
      case 30: return Read((obritia.Game.AttackTargetNoti)value, source);
      // HitReq at 31 and DamageNoti at 32 also each carry a TargetInfo, at 393 and 394. That makes
      // four TargetInfo types in a row there, plus BloodSuckNoti's at 447.
      case 31: return Read((obritia.Game.HitReq)value, source);
      case 32: return Read((obritia.Game.DamageNoti)value, source);
      case 33: return Read((obritia.Game.SyncPosNoti)value, source);
      case 34: return Read((obritia.Game.SyncPosRotReq)value, source);
      case 35: return Read((obritia.Game.SyncRotSpeedReq)value, source);
      case 36: return Read((obritia.Game.SyncRotSpeedNoti)value, source);
      case 37: return Read((obritia.Game.UseItemReq)value, source);
      case 38: return Read((obritia.Game.UseItemAns)value, source);
      case 39: return Read((obritia.Game.RoomListReq)value, source);
      case 40: return Read((obritia.Game.RoomListAns)value, source);
      // A request key does not promise an answer key. In this switch neither ExceptionReq at 41
      // nor SkillEndReq at 42 has an Ans type, while ResurrectReq at 43 has both an Ans at 44 and
      // a Noti at 45.
      case 41: return Read((obritia.Game.ExceptionReq)value, source);
      case 42: return Read((obritia.Game.SkillEndReq)value, source);
      case 43: return Read((obritia.Game.ResurrectReq)value, source);
      case 44: return Read((obritia.Game.ResurrectAns)value, source);
      // 45 is the last key of the first Game run. For example, if a new case were inserted as 46,
      // SavedTransactions would move to 47, and a stored 47 that meant ProductBuyReq would then be
      // read as SavedTransactions.
      case 45: return Read((obritia.Game.ResurrectNoti)value, source);
      // Keys 46 to 66 are Shop types. Key 67 goes back to Game, and Shop types appear again later
      // at 195, 196, 230, 231, 329 and 330.
      case 46: return Read((obritia.Shop.SavedTransactions)value, source);
      // ProductBuyReq and ProductBuyAns are 47 and 48. Their ProductBuyCheck types sit far away at
      // 195 and 196, and ProductBuyAns.VIPBonus at 400, so related Shop types are not grouped by
      // key.
      case 47: return Read((obritia.Shop.ProductBuyReq)value, source);
      case 48: return Read((obritia.Shop.ProductBuyAns)value, source);
      case 49: return Read((obritia.Shop.ProductListReq)value, source);
      case 50: return Read((obritia.Shop.ProductListAns)value, source);
      // EnchantItemAns at 52 has two nested types read in different ways. EnchantFactor at 404
      // goes through a typed Read with a cast, while the LuckyState enum at 503 goes through the
      // _503 helper with no cast.
      case 51: return Read((obritia.Shop.EnchantItemReq)value, source);
      case 52: return Read((obritia.Shop.EnchantItemAns)value, source);
      // ShopLoginReq at 53, LoginReq at 1 and CommLoginReq at 281 are three separate types with
      // three separate keys. The switch never maps one namespace's login type onto another's.
      case 53: return Read((obritia.Shop.ShopLoginReq)value, source);
      case 54: return Read((obritia.Shop.ShopLoginAns)value, source);
      case 55: return Read((obritia.Shop.LogReq)value, source);
      // RemoveItemReq at 56 declares an enum named Type, read under key 405 by _405. Keys 55 and
      // 56 also show an unpaired request, LogReq, directly before a Req and Ans pair.
      case 56: return Read((obritia.Shop.RemoveItemReq)value, source);
      case 57: return Read((obritia.Shop.RemoveItemAns)value, source);
      case 58: return Read((obritia.Shop.CheckGiftReq)value, source);
      case 59: return Read((obritia.Shop.CheckGiftAns)value, source);
      case 60: return Read((obritia.Shop.PurchaseVerificationReq)value, source);
      case 61: return Read((obritia.Shop.PurchaseVerificationAns)value, source);
      case 62: return Read((obritia.Shop.BuySkillReq)value, source);
      case 63: return Read((obritia.Shop.BuySkillAns)value, source);
      case 64: return Read((obritia.Shop.GetNoticeReq)value, source);
      case 65: return Read((obritia.Shop.GetNoticeAns)value, source);
      case 66: return Read((obritia.Shop.InGameSalesNoti)value, source);
      // The switch has no namespace boundaries of its own, only keys. 66 is the last Shop key and
      // 67 goes straight back to Game, so the key alone decides that 67 is RegisterUDPReq.
      case 67: return Read((obritia.Game.RegisterUDPReq)value, source);
      case 68: return Read((obritia.Game.CheckUDPReq)value, source);
      case 69: return Read((obritia.Game.KeepAliveReq)value, source);
      // TestAllKillReq is a Game type at 70, outside the Test range 329 to 335. Test types
      // therefore cannot be found or removed as a single key block.
      case 70: return Read((obritia.Game.TestAllKillReq)value, source);
      // ReadyGame at 71 to 73 and StartGame at 74 to 76 are both Req, Ans, Noti triples.
      // StartGameNoti's nested RestItem is read at 408.
      case 71: return Read((obritia.Game.ReadyGameReq)value, source);
      case 72: return Read((obritia.Game.ReadyGameAns)value, source);
      case 73: return Read((obritia.Game.ReadyGameNoti)value, source);
      case 74: return Read((obritia.Game.StartGameReq)value, source);
      case 75: return Read((obritia.Game.StartGameAns)value, source);
      case 76: return Read((obritia.Game.StartGameNoti)value, source);
      // EndGameNoti at 77 declares both an EndType enum and a DailyDungeonContext. They are read
      // at 409 through _409 and at 410 through a typed Read.
      case 77: return Read((obritia.Game.EndGameNoti)value, source);
      case 78: return Read((obritia.Game.ChangeOptionReq)value, source);
      case 79: return Read((obritia.Game.ChangeOptionAns)value, source);
      // LoadSceneComplete has a triple at 80 to 82, but LoadSceneCompleteAllNoti is at 114.
      // LoadSceneCompleteAns.UsingItemInfo is at 412.
      case 80: return Read((obritia.Game.LoadSceneCompleteReq)value, source);
      case 81: return Read((obritia.Game.LoadSceneCompleteAns)value, source);
      case 82: return Read((obritia.Game.LoadSceneCompleteNoti)value, source);
      case 83: return Read((obritia.Game.RageReq)value, source);
      // The DeathMatch messages at 84 to 86 have nested types scattered far later.
      // DeathMatchInfoNoti's PerTeamInfo and PerUserInfo are at 413 and 414. DeathMatchEndNoti's
      // EndType, Winner, PointInfo and StarPointType are at 416, 417, 418 and 506.
      case 84: return Read((obritia.Game.DeathMatchInfoNoti)value, source);
      case 85: return Read((obritia.Game.DeathMatchKillNoti)value, source);
      case 86: return Read((obritia.Game.DeathMatchEndNoti)value, source);
      case 87: return Read((obritia.Game.ResetRoomNoti)value, source);
      case 88: return Read((obritia.Game.TimeSyncNoti)value, source);
      case 89: return Read((obritia.Game.RankRangeReq)value, source);
      case 90: return Read((obritia.Game.RankRangeAns)value, source);
      // RankListReq is 91 and its nested Item is 421. The two keys read different types, so a
      // RankListReq instance passed with key 421 fails the cast.
      case 91: return Read((obritia.Game.RankListReq)value, source);
      case 92: return Read((obritia.Game.RankListAns)value, source);
      // The BossRaid messages at 93 to 95 have nested types in the later range.
      // BossRaidPhaseNoti.Position is 422 and BossRaidEndNoti.RewardInfo is 424.
      case 93: return Read((obritia.Game.BossRaidPhaseNoti)value, source);
      case 94: return Read((obritia.Game.BossRaidEndNoti)value, source);
      case 95: return Read((obritia.Game.BossRaidPhaseChangeEndNoti)value, source);
      case 96: return Read((obritia.Game.ObjectStateChangeNoti)value, source);
      case 97: return Read((obritia.Game.SyncCharStateNoti)value, source);
      case 98: return Read((obritia.Game.RechargeItemReq)value, source);
      case 99: return Read((obritia.Game.RechargeItemAns)value, source);
      case 100: return Read((obritia.Game.RechargeItemNoti)value, source);
      case 101: return Read((obritia.Game.MobWarpNoti)value, source);
      case 102: return Read((obritia.Game.MobWarpSyncReq)value, source);
      // SyncServerTimeNoti at 103 and TimeSyncNoti at 88 are different types with different keys.
      // Neither key reads the other's type.
      case 103: return Read((obritia.Game.SyncServerTimeNoti)value, source);
      case 104: return Read((obritia.Game.ChangeRoomReq)value, source);
      case 105: return Read((obritia.Game.ChangeRoomAns)value, source);
      case 106: return Read((obritia.Game.GuildMatchReq)value, source);
      case 107: return Read((obritia.Game.GuildMatchNoti)value, source);
      case 108: return Read((obritia.Game.CountDownNoti)value, source);
      case 109: return Read((obritia.Game.KeepStreakReq)value, source);
      case 110: return Read((obritia.Game.KeepStreakAns)value, source);
      case 111: return Read((obritia.Game.SoloMatchReq)value, source);
      case 112: return Read((obritia.Game.SoloMatchAns)value, source);
      case 113: return Read((obritia.Game.SoloMatchNoti)value, source);
      case 114: return Read((obritia.Game.LoadSceneCompleteAllNoti)value, source);
      // MailListReq and MailListAns are 115 and 116. MailInfo.MailType is an enum read by _507 at
      // key 507, while MailInfo itself is a typed case at 426.
      case 115: return Read((obritia.Game.MailListReq)value, source);
      case 116: return Read((obritia.Game.MailListAns)value, source);
      case 117: return Read((obritia.Game.RecvMailReq)value, source);
      case 118: return Read((obritia.Game.RecvMailAns)value, source);
      case 119: return Read((obritia.Game.MailCountNoti)value, source);
      case 120: return Read((obritia.Game.CreateCharReq)value, source);
      case 121: return Read((obritia.Game.CreateCharAns)value, source);
      case 122: return Read((obritia.Game.DeleteCharReq)value, source);
      case 123: return Read((obritia.Game.DeleteCharAns)value, source);
      case 124: return Read((obritia.Game.RecvRankRewardReq)value, source);
      case 125: return Read((obritia.Game.RecvRankRewardAns)value, source);
      // Key 126 belongs to the Login namespace even though it sits between Game keys 125 and 127.
      case 126: return Read((obritia.Login.BanNoti)value, source);
      case 127: return Read((obritia.Game.JuggernautChangeNoti)value, source);
      // BanPlayerNoti at 128 is a Game type, unlike BanNoti at 126 in Login. Their reason enums
      // are also separate: BanNoti.Reason at 428 and BanPlayerReason at 429.
      case 128: return Read((obritia.Game.BanPlayerNoti)value, source);
      case 129: return Read((obritia.Game.RTTCheckReq)value, source);
      case 130: return Read((obritia.Game.RTTCheckAns)value, source);
      // CharListAns at 132 declares ClassUnlockInfo, which is read under key 430 rather than near
      // 132.
      case 131: return Read((obritia.Game.CharListReq)value, source);
      case 132: return Read((obritia.Game.CharListAns)value, source);
      case 133: return Read((obritia.Game.CharSelectReq)value, source);
      case 134: return Read((obritia.Game.CharSelectAns)value, source);
      case 135: return Read((obritia.Game.StageStartReq)value, source);
      case 136: return Read((obritia.Game.StageStartAns)value, source);
      case 137: return Read((obritia.Game.EquipItemReq)value, source);
      case 138: return Read((obritia.Game.EquipItemAns)value, source);
      // EquipItem runs Req, Ans, Noti at 137 to 139, but UnequipItemNoti at 140 comes before
      // UnequipItemReq and UnequipItemAns at 141 and 142. No fixed step leads from one related
      // message to another.
      case 139: return Read((obritia.Game.EquipItemNoti)value, source);
      case 140: return Read((obritia.Game.UnequipItemNoti)value, source);
      case 141: return Read((obritia.Game.UnequipItemReq)value, source);
      case 142: return Read((obritia.Game.UnequipItemAns)value, source);
      case 143: return Read((obritia.Game.IdentifyItemReq)value, source);
      case 144: return Read((obritia.Game.IdentifyItemAns)value, source);
      case 145: return Read((obritia.Game.RepairItemReq)value, source);
      case 146: return Read((obritia.Game.RepairItemAns)value, source);
      case 147: return Read((obritia.Game.InvenExpandReq)value, source);
      case 148: return Read((obritia.Game.InvenExpandAns)value, source);
      case 149: return Read((obritia.Game.EquipSkillReq)value, source);
      case 150: return Read((obritia.Game.EquipSkillAns)value, source);
      // EndStageReq at 151 declares LootItem, KillMob and an EndType enum. They are read at 434,
      // 435 and 433, so the enum comes before the two typed nested cases.
      case 151: return Read((obritia.Game.EndStageReq)value, source);
      case 152: return Read((obritia.Game.EndStageAns)value, source);
      case 153: return Read((obritia.Game.EquipJewelReq)value, source);
      case 154: return Read((obritia.Game.EquipJewelAns)value, source);
      case 155: return Read((obritia.Game.UnequipJewelReq)value, source);
      case 156: return Read((obritia.Game.UnequipJewelAns)value, source);
      case 157: return Read((obritia.Game.RankRewardListReq)value, source);
      case 158: return Read((obritia.Game.RankRewardListAns)value, source);
      case 159: return Read((obritia.Game.AchivListReq)value, source);
      case 160: return Read((obritia.Game.AchivListAns)value, source);
      case 161: return Read((obritia.Game.AchivNoti)value, source);
      case 162: return Read((obritia.Game.AchivRewardReq)value, source);
      case 163: return Read((obritia.Game.AchivRewardAns)value, source);
      case 164: return Read((obritia.Game.MissionRewardReq)value, source);
      case 165: return Read((obritia.Game.MissionRewardAns)value, source);
      case 166: return Read((obritia.Game.BuyItemReq)value, source);
      case 167: return Read((obritia.Game.BuyItemAns)value, source);
      case 168: return Read((obritia.Game.CraftListReq)value, source);
      case 169: return Read((obritia.Game.CraftListAns)value, source);
      case 170: return Read((obritia.Game.CraftReq)value, source);
      case 171: return Read((obritia.Game.CraftAns)value, source);
      case 172: return Read((obritia.Game.RouletteReq)value, source);
      case 173: return Read((obritia.Game.RouletteAns)value, source);
      // RouletteReq, RouletteAns and RouletteNoti take 172 to 174, and the RouletteBook pair
      // follows at 175 and 176.
      case 174: return Read((obritia.Game.RouletteNoti)value, source);
      case 175: return Read((obritia.Game.RouletteBookReq)value, source);
      case 176: return Read((obritia.Game.RouletteBookAns)value, source);
      case 177: return Read((obritia.Game.TutorialInfoReq)value, source);
      case 178: return Read((obritia.Game.TutorialInfoAns)value, source);
      case 179: return Read((obritia.Game.TutorialReq)value, source);
      case 180: return Read((obritia.Game.TutorialAns)value, source);
      case 181: return Read((obritia.Game.DeathMatchTimeReq)value, source);
      case 182: return Read((obritia.Game.DeathMatchTimeAns)value, source);
      case 183: return Read((obritia.Game.HiveSelectedCharInfoReq)value, source);
      case 184: return Read((obritia.Game.HiveSelectedCharInfoAns)value, source);
      case 185: return Read((obritia.Game.HiveGuestToIdReq)value, source);
      case 186: return Read((obritia.Game.HiveGuestToIdAns)value, source);
      case 187: return Read((obritia.Game.BuyClassReq)value, source);
      case 188: return Read((obritia.Game.BuyClassAns)value, source);
      case 189: return Read((obritia.Game.EvolveItemInfoReq)value, source);
      case 190: return Read((obritia.Game.EvolveItemInfoAns)value, source);
      case 191: return Read((obritia.Game.EvolveItemReq)value, source);
      case 192: return Read((obritia.Game.EvolveItemAns)value, source);
      case 193: return Read((obritia.Game.ItemInfoReq)value, source);
      case 194: return Read((obritia.Game.ItemInfoAns)value, source);
      // Keys 195 and 196 drop back into the Shop namespace in the middle of Game keys. The cast
      // alone decides the namespace, so these two read Shop types even though both neighbours are
      // Game.
      case 195: return Read((obritia.Shop.ProductBuyCheckReq)value, source);
      case 196: return Read((obritia.Shop.ProductBuyCheckAns)value, source);
      case 197: return Read((obritia.Game.BreakItemInfoReq)value, source);
      case 198: return Read((obritia.Game.BreakItemInfoAns)value, source);
      case 199: return Read((obritia.Game.BreakItemReq)value, source);
      case 200: return Read((obritia.Game.BreakItemAns)value, source);
      case 201: return Read((obritia.Game.DailyDungeonInfoReq)value, source);
      case 202: return Read((obritia.Game.DailyDungeonInfoAns)value, source);
      // DailyDungeonInfoAns and LabyrinthInfoAns each declare a FloorInfo, read at 442 and 443.
      // The outer type in each cast keeps them apart.
      case 203: return Read((obritia.Game.LabyrinthInfoReq)value, source);
      case 204: return Read((obritia.Game.LabyrinthInfoAns)value, source);
      case 205: return Read((obritia.Game.LabyrinthBattleLogReq)value, source);
      case 206: return Read((obritia.Game.LabyrinthBattleLogAns)value, source);
      case 207: return Read((obritia.Game.MobPhaseChangeNoti)value, source);
      case 208: return Read((obritia.Game.CancelSkillNoti)value, source);
      // BlockNoti at 209 declares Reason, read at 445 by _445. It is separate from BanNoti.Reason
      // at 428.
      case 209: return Read((obritia.Game.BlockNoti)value, source);
      case 210: return Read((obritia.Game.ChangeItemOptionInfoReq)value, source);
      case 211: return Read((obritia.Game.ChangeItemOptionInfoAns)value, source);
      case 212: return Read((obritia.Game.ChangeItemOptionReq)value, source);
      case 213: return Read((obritia.Game.ChangeItemOptionAns)value, source);
      // BloodSuck uses 214 to 216 as Req, Noti and then a second Req. BloodSuckNoti.TargetInfo is
      // at 447, the only TargetInfo key outside 391 to 394.
      case 214: return Read((obritia.Game.BloodSuckReq)value, source);
      case 215: return Read((obritia.Game.BloodSuckNoti)value, source);
      case 216: return Read((obritia.Game.BloodSuckChangeHpReq)value, source);
      // PingNoti at 217 and LoadingProgressNoti at 219 each have one nested type, PingInfo at 448
      // and ProgressInfo at 449.
      case 217: return Read((obritia.Game.PingNoti)value, source);
      case 218: return Read((obritia.Game.LoadingProgressReq)value, source);
      case 219: return Read((obritia.Game.LoadingProgressNoti)value, source);
      case 220: return Read((obritia.Game.FusionItemInfoReq)value, source);
      case 221: return Read((obritia.Game.FusionItemInfoAns)value, source);
      case 222: return Read((obritia.Game.FusionItemReq)value, source);
      case 223: return Read((obritia.Game.FusionItemAns)value, source);
      // WearItem lays its keys out differently from EquipItem: Req and Ans for wear, Req and Ans
      // for unwear, then both Noti types at 228 and 229.
      case 224: return Read((obritia.Game.WearItemReq)value, source);
      case 225: return Read((obritia.Game.WearItemAns)value, source);
      case 226: return Read((obritia.Game.UnwearItemReq)value, source);
      case 227: return Read((obritia.Game.UnwearItemAns)value, source);
      case 228: return Read((obritia.Game.WearItemNoti)value, source);
      case 229: return Read((obritia.Game.UnwearItemNoti)value, source);
      // Keys 230 and 231 are another Shop pair inside the Game run, after 195 and 196.
      case 230: return Read((obritia.Shop.EnchantAvatarReq)value, source);
      case 231: return Read((obritia.Shop.EnchantAvatarAns)value, source);
      // The rune messages take 232 to 251 in Req, Ans pairs. RuneRecipeInfo at 450 and RuneInfo at
      // 496 are separate typed cases, and RuneInfo.SlotStatus is the enum at 516.
      case 232: return Read((obritia.Game.EquipRuneReq)value, source);
      case 233: return Read((obritia.Game.EquipRuneAns)value, source);
      case 234: return Read((obritia.Game.UnequipRuneReq)value, source);
      case 235: return Read((obritia.Game.UnequipRuneAns)value, source);
      case 236: return Read((obritia.Game.BreakRuneReq)value, source);
      case 237: return Read((obritia.Game.BreakRuneAns)value, source);
      case 238: return Read((obritia.Game.FusionRuneReq)value, source);
      case 239: return Read((obritia.Game.FusionRuneAns)value, source);
      case 240: return Read((obritia.Game.RuneCraftListReq)value, source);
      case 241: return Read((obritia.Game.RuneCraftListAns)value, source);
      case 242: return Read((obritia.Game.FusionRuneInfoReq)value, source);
      case 243: return Read((obritia.Game.FusionRuneInfoAns)value, source);
      case 244: return Read((obritia.Game.RuneCraftReq)value, source);
      case 245: return Read((obritia.Game.RuneCraftAns)value, source);
      case 246: return Read((obritia.Game.UnlockRuneSlotReq)value, source);
      case 247: return Read((obritia.Game.UnlockRuneSlotAns)value, source);
      case 248: return Read((obritia.Game.ChangeRuneSetReq)value, source);
      case 249: return Read((obritia.Game.ChangeRuneSetAns)value, source);
      case 250: return Read((obritia.Game.RuneInvenExpandReq)value, source);
      case 251: return Read((obritia.Game.RuneInvenExpandAns)value, source);
      case 252: return Read((obritia.Game.LevelupBlessRewardListReq)value, source);
      case 253: return Read((obritia.Game.LevelupBlessRewardListAns)value, source);
      case 254: return Read((obritia.Game.LevelupBlessRewardReq)value, source);
      case 255: return Read((obritia.Game.LevelupBlessRewardAns)value, source);
      // EndStageByPassTicketAns at 257 declares EndStageContext, read at 452.
      case 256: return Read((obritia.Game.EndStageByPassTicketReq)value, source);
      case 257: return Read((obritia.Game.EndStageByPassTicketAns)value, source);
      case 258: return Read((obritia.Game.SetUpgradeInfoReq)value, source);
      case 259: return Read((obritia.Game.SetUpgradeInfoAns)value, source);
      case 260: return Read((obritia.Game.SetUpgradeReq)value, source);
      case 261: return Read((obritia.Game.SetUpgradeAns)value, source);
      // GuildTowerInfoReq at 262 declares the enum GuildTowerInfoType, read at 453, and
      // GuildTowerInfo itself is the Common type at 454.
      case 262: return Read((obritia.Game.GuildTowerInfoReq)value, source);
      case 263: return Read((obritia.Game.GuildTowerInfoAns)value, source);
      case 264: return Read((obritia.Game.UpgradeGuildTowerReq)value, source);
      case 265: return Read((obritia.Game.UpgradeGuildTowerAns)value, source);
      case 266: return Read((obritia.Game.RepairGuildTowerReq)value, source);
      case 267: return Read((obritia.Game.RepairGuildTowerAns)value, source);
      // GuildTowerEndNoti at 268 is the last Game message before Comm begins at 269. Its nested
      // EndType enum is read at 455.
      case 268: return Read((obritia.Game.GuildTowerEndNoti)value, source);
      // Keys 269 to 328 are the Comm types.
      case 269: return Read((obritia.Comm.CreateGuildReq)value, source);
      case 270: return Read((obritia.Comm.CreateGuildAns)value, source);
      case 271: return Read((obritia.Comm.CreateFriendReq)value, source);
      case 272: return Read((obritia.Comm.CreateFriendAns)value, source);
      case 273: return Read((obritia.Comm.AcceptFriendReq)value, source);
      case 274: return Read((obritia.Comm.AcceptFriendAns)value, source);
      case 275: return Read((obritia.Comm.GetFriendsListReq)value, source);
      case 276: return Read((obritia.Comm.GetFriendsListAns)value, source);
      case 277: return Read((obritia.Comm.SwitchChatReq)value, source);
      case 278: return Read((obritia.Comm.SwitchChatAns)value, source);
      case 279: return Read((obritia.Comm.ChangeChatChannelReq)value, source);
      case 280: return Read((obritia.Comm.ChangeChatChannelAns)value, source);
      // CommLoginAns at 282 declares its own PriceContext at 459, which is a different type from
      // EnterRoomAns.PriceContext at 383.
      case 281: return Read((obritia.Comm.CommLoginReq)value, source);
      case 282: return Read((obritia.Comm.CommLoginAns)value, source);
      case 283: return Read((obritia.Comm.ChatReq)value, source);
      // ChatReq and ChatReq2 are separate types with separate keys, 283 and 284. Merging them
      // would shift every key after 283.
      case 284: return Read((obritia.Comm.ChatReq2)value, source);
      case 285: return Read((obritia.Comm.ChatAns)value, source);
      // ChatNoti is 286 and ChatNewsNoti is 287. ChatNewsNoti.NewsType is read as an enum at 461,
      // next to the Comm ChatType enum at 460.
      case 286: return Read((obritia.Comm.ChatNoti)value, source);
      case 287: return Read((obritia.Comm.ChatNewsNoti)value, source);
      case 288: return Read((obritia.Comm.DeleteFriendReq)value, source);
      case 289: return Read((obritia.Comm.DeleteFriendAns)value, source);
      case 290: return Read((obritia.Comm.DeleteGuildMemberReq)value, source);
      case 291: return Read((obritia.Comm.DeleteGuildMemberAns)value, source);
      case 292: return Read((obritia.Comm.GetGuildMemberListReq)value, source);
      case 293: return Read((obritia.Comm.GetGuildMemberListAns)value, source);
      case 294: return Read((obritia.Comm.InviteGuildMemberReq)value, source);
      case 295: return Read((obritia.Comm.InviteGuildMemberAns)value, source);
      case 296: return Read((obritia.Comm.AcceptInviteGuildReq)value, source);
      case 297: return Read((obritia.Comm.AcceptInviteGuildAns)value, source);
      case 298: return Read((obritia.Comm.CharDetailReq)value, source);
      case 299: return Read((obritia.Comm.CharDetailAns)value, source);
      case 300: return Read((obritia.Comm.CommChangeCharReq)value, source);
      case 301: return Read((obritia.Comm.CommChangeCharAns)value, source);
      case 302: return Read((obritia.Comm.SetOnlineStateReq)value, source);
      // InviteChar is ordered Req, Noti, Ans at 303 to 305, unlike the Req, Ans, Noti triples in
      // Game. InviteCharReq.InviteType is the enum at 462.
      case 303: return Read((obritia.Comm.InviteCharReq)value, source);
      case 304: return Read((obritia.Comm.InviteCharNoti)value, source);
      case 305: return Read((obritia.Comm.InviteCharAns)value, source);
      case 306: return Read((obritia.Comm.FriendPointReq)value, source);
      case 307: return Read((obritia.Comm.FriendPointAns)value, source);
      case 308: return Read((obritia.Comm.FriendRecommendReq)value, source);
      case 309: return Read((obritia.Comm.FriendRecommendAns)value, source);
      case 310: return Read((obritia.Comm.FBFriendListReq)value, source);
      // FBFriendListAns at 311 declares a RewardInfo, read at 463. That is one of three RewardInfo
      // types, with BossRaidEndNoti's at 424 and GuildAttendanceRewardListAns's at 512.
      case 311: return Read((obritia.Comm.FBFriendListAns)value, source);
      case 312: return Read((obritia.Comm.FBSendFriendReq)value, source);
      case 313: return Read((obritia.Comm.FBSendFriendAns)value, source);
      // FBUserLoginReq at 314 has no Ans type in this switch, and the next key starts a different
      // pair.
      case 314: return Read((obritia.Comm.FBUserLoginReq)value, source);
      // ChangeGuildMemberAuthLevelAns at 316 declares GuildMemberAuthLevel, read at 465.
      case 315: return Read((obritia.Comm.ChangeGuildMemberAuthLevelReq)value, source);
      case 316: return Read((obritia.Comm.ChangeGuildMemberAuthLevelAns)value, source);
      case 317: return Read((obritia.Comm.AttendanceGuildReq)value, source);
      case 318: return Read((obritia.Comm.AttendanceGuildAns)value, source);
      case 319: return Read((obritia.Comm.AttendanceGuildRewardReq)value, source);
      case 320: return Read((obritia.Comm.AttendanceGuildRewardAns)value, source);
      case 321: return Read((obritia.Comm.ChangeGuildMarkReq)value, source);
      case 322: return Read((obritia.Comm.ChangeGuildMarkAns)value, source);
      case 323: return Read((obritia.Comm.NoticeGuildReq)value, source);
      case 324: return Read((obritia.Comm.NoticeGuildAns)value, source);
      // GuildAttendanceRewardListAns at 326 declares two nested types with keys 46 apart,
      // AttendanceReward at 466 and RewardInfo at 512.
      case 325: return Read((obritia.Comm.GuildAttendanceRewardListReq)value, source);
      case 326: return Read((obritia.Comm.GuildAttendanceRewardListAns)value, source);
      case 327: return Read((obritia.Comm.SetGuildTowerJoinFlagReq)value, source);
      case 328: return Read((obritia.Comm.SetGuildTowerJoinFlagAns)value, source);
      // Keys 329 to 335 are Test types, split between the Shop and Game namespaces.
      case 329: return Read((obritia.Shop.TestGetItemReq)value, source);
      case 330: return Read((obritia.Shop.TestGetItemAns)value, source);
      case 331: return Read((obritia.Game.TestDropBoxReq)value, source);
      // TestGetMobDataReq at 332 declares MobData, read at 467, the last key before the table
      // records.
      case 332: return Read((obritia.Game.TestGetMobDataReq)value, source);
      case 333: return Read((obritia.Game.TestGetMobDataAns)value, source);
      case 334: return Read((obritia.Game.TestPcStatsReq)value, source);
      case 335: return Read((obritia.Game.TestPcStatsAns)value, source);
      // Keys 336 to 360 are the client table types. Each table's nested record type sits exactly
      // 132 keys later. For example, TableItemPrefix is 336 and its Record is 336 + 132 = 468, and
      // TableGuildTowerUpgradeCost is 360 and its Record is 492. Adding a table here without
      // adding its record at the matching offset breaks this pairing.
      case 336: return Read((obritia.Client.TableItemPrefix)value, source);
      // The offset works the same way on every table. TableItemLevelStep is 337, so its Record is
      // 337 + 132 = 469.
      case 337: return Read((obritia.Client.TableItemLevelStep)value, source);
      case 338: return Read((obritia.Client.TableItemLevelStats)value, source);
      case 339: return Read((obritia.Client.TableItemRepairCost)value, source);
      case 340: return Read((obritia.Client.TableItemSellCost)value, source);
      case 341: return Read((obritia.Client.TableItemEnchantLevelExp)value, source);
      case 342: return Read((obritia.Client.TableItemEnchantCost)value, source);
      case 343: return Read((obritia.Client.TableItemEnchantMaterial)value, source);
      // TableSkillData_Active at 344 has Record at 476 and also Debuff at 513. Debuff is 513 - 344
      // = 169 away, so the 132 offset finds only the Record.
      case 344: return Read((obritia.Client.TableSkillData_Active)value, source);
      case 345: return Read((obritia.Client.TableSkillData_Passive)value, source);
      case 346: return Read((obritia.Client.TableSkillData_MobDebuff)value, source);
      case 347: return Read((obritia.Client.TableJewelEquipCost)value, source);
      case 348: return Read((obritia.Client.TableString)value, source);
      case 349: return Read((obritia.Client.TableYok)value, source);
      case 350: return Read((obritia.Client.TableItemData)value, source);
      // TableStageData at 351 has Record at 483 and ChallengeInfo at 515. The second nested type
      // is 164 away, a different gap from Debuff's 169.
      case 351: return Read((obritia.Client.TableStageData)value, source);
      case 352: return Read((obritia.Client.TableInvenExpandCost)value, source);
      case 353: return Read((obritia.Client.TableVIP)value, source);
      // TablePatch at 354 pairs with TablePatch.AssetData at 354 + 132 = 486, not with a type
      // named Record.
      case 354: return Read((obritia.Client.TablePatch)value, source);
      case 355: return Read((obritia.Client.TableStageBonus)value, source);
      case 356: return Read((obritia.Client.TableItemBible)value, source);
      case 357: return Read((obritia.Client.TableDiscountTicket)value, source);
      case 358: return Read((obritia.Client.TableAvatarEnchant)value, source);
      case 359: return Read((obritia.Client.TableGuildTowerStats)value, source);
      case 360: return Read((obritia.Client.TableGuildTowerUpgradeCost)value, source);
      // Keys 361 to 364 go to separately named methods instead of typed Read overloads, like keys
      // 0 and the other underscore cases further down. These methods take the uncast "value", so
      // this switch makes no type check for them.
      case 361: return _361(value, source);
      case 362: return _362(value, source);
      case 363: return _363(value, source);
      // Keys 361 to 364 read the Common enums Platform, Lang, GameServerType and ErrorCode. Other
      // Common enums come at 406, 494, 502 and 508, so Common enums do not share one range.
      case 364: return _364(value, source);
      // From key 365 onward come the nested and shared types: Common types and types declared
      // inside messages, such as LoginAns.BlockInfo. A message that carries one of these as a
      // field relies on its key being readable too.
      case 365: return Read((obritia.Common.ServerItem)value, source);
      // ServerItem at 365 is read with a typed Read, while its nested State enum is read at 493 by
      // _493. The outer type and its enum therefore go through different kinds of case.
      case 366: return Read((obritia.Common.ItemInfo)value, source);
      // Nested types with the same short name in different outer types get distinct keys. LoginAns
      // nested types use 367 to 369, and the several TargetInfo types use 391 to 394 and 447. Each
      // cast names the full outer type, so two cases with matching short names are never
      // interchangeable.
      case 367: return Read((obritia.Login.LoginAns.BlockInfo)value, source);
      case 368: return Read((obritia.Login.LoginAns.AvatarEffect)value, source);
      case 369: return Read((obritia.Login.LoginAns.SelectServer)value, source);
      // Vector at 370 and PolarVector at 425 are separate Game types. MoveCommand at 505 is
      // another separate typed case.
      case 370: return Read((obritia.Game.Vector)value, source);
      case 371: return Read((obritia.Game.DropItemNoti.DropItemInfo)value, source);
      // EnterRoomReq and EnterRoomAns each declare their own StageContext and DeathMatchContext,
      // with keys 372/381 and 373/388 respectively. The request and answer versions are different
      // types.
      case 372: return Read((obritia.Game.EnterRoomReq.DeathMatchContext)value, source);
      case 373: return Read((obritia.Game.EnterRoomReq.StageContext)value, source);
      // An enum key can sit between typed keys. 373 and 375 are typed Reads, and 374 calls _374
      // for RoomType, so a value passed with 374 is never cast.
      case 374: return _374(value, source);
      // CharacterTotalInfo at 375, CharacterSimpleInfo at 8 and CharacterInstanceInfo at 411 are
      // three distinct types. Each one throws on the others' keys if passed as value.
      case 375: return Read((obritia.Game.CharacterTotalInfo)value, source);
      case 376: return _376(value, source);
      case 377: return Read((obritia.Game.DeathMatchRecord)value, source);
      case 378: return Read((obritia.Game.BossRaidInfo)value, source);
      case 379: return Read((obritia.Common.MobInfo)value, source);
      case 380: return Read((obritia.Game.RankReward)value, source);
      case 381: return Read((obritia.Game.EnterRoomAns.StageContext)value, source);
      case 382: return Read((obritia.Game.EnterRoomAns.DailyContext)value, source);
      case 383: return Read((obritia.Game.EnterRoomAns.PriceContext)value, source);
      case 384: return Read((obritia.Game.EnterRoomAns.VillageContext)value, source);
      case 385: return Read((obritia.Game.DeathMatchSeasonInfo)value, source);
      case 386: return Read((obritia.Game.DeathMatchLadderRecord)value, source);
      case 387: return Read((obritia.Game.ChangeOptionReq.OptionInfo)value, source);
      case 388: return Read((obritia.Game.EnterRoomAns.DeathMatchContext)value, source);
      case 389: return _389(value, source);
      // DefenceModeContext is nested in SpawnObjectInfo, so its cast names SpawnObjectInfo (key
      // 20) as the outer type.
      case 390: return Read((obritia.Game.SpawnObjectInfo.DefenceModeContext)value, source);
      case 391: return Read((obritia.Game.HpChangeNoti.TargetInfo)value, source);
      case 392: return Read((obritia.Game.MpChangeNoti.TargetInfo)value, source);
      case 393: return Read((obritia.Game.HitReq.TargetInfo)value, source);
      case 394: return Read((obritia.Game.DamageNoti.TargetInfo)value, source);
      // Common.DebuffInfo at 395 is a different type from TableSkillData_Active.Debuff at 513. The
      // names are similar, but the keys and types are separate.
      case 395: return Read((obritia.Common.DebuffInfo)value, source);
      case 396: return Read((obritia.Game.CalculatedPcStats)value, source);
      case 397: return Read((obritia.Game.RoomItem)value, source);
      case 398: return Read((obritia.Game.SkillCoolTimeInfo)value, source);
      // Transaction is 399, SavedTransactions is 46, and Transaction.State is the enum at 499.
      case 399: return Read((obritia.Shop.Transaction)value, source);
      case 400: return Read((obritia.Shop.ProductBuyAns.VIPBonus)value, source);
      case 401: return Read((obritia.Common.SetItemInfo)value, source);
      // ProductInfo at 402 declares PriceInfo at 500 and IAPPriceInfo at 501, 98 and 99 keys
      // later.
      case 402: return Read((obritia.Shop.ProductInfo)value, source);
      case 403: return Read((obritia.Common.SkillInfo)value, source);
      case 404: return Read((obritia.Shop.EnchantItemAns.EnchantFactor)value, source);
      case 405: return _405(value, source);
      case 406: return _406(value, source);
      // BossRaidBossInfo is a typed case at 407, while its nested BossType enum is read at 504 by
      // _504.
      case 407: return Read((obritia.Game.BossRaidBossInfo)value, source);
      case 408: return Read((obritia.Game.StartGameNoti.RestItem)value, source);
      case 409: return _409(value, source);
      case 410: return Read((obritia.Game.EndGameNoti.DailyDungeonContext)value, source);
      case 411: return Read((obritia.Game.CharacterInstanceInfo)value, source);
      case 412: return Read((obritia.Game.LoadSceneCompleteAns.UsingItemInfo)value, source);
      case 413: return Read((obritia.Game.DeathMatchInfoNoti.PerTeamInfo)value, source);
      case 414: return Read((obritia.Game.DeathMatchInfoNoti.PerUserInfo)value, source);
      // Keys 415 to 417 are three enum helpers in a row: ActionFeedback, then DeathMatchEndNoti's
      // EndType and Winner. 418 goes back to a typed Read for PointInfo.
      case 415: return _415(value, source);
      case 416: return _416(value, source);
      case 417: return _417(value, source);
      case 418: return Read((obritia.Game.DeathMatchEndNoti.PointInfo)value, source);
      case 419: return Read((obritia.Game.RankInfo)value, source);
      case 420: return Read((obritia.Game.EnemyGuildRankInfo)value, source);
      // RankListReq.Item at key 421 is a nested type of a request, not the RankListReq message
      // itself, which is key 91.
      case 421: return Read((obritia.Game.RankListReq.Item)value, source);
      case 422: return Read((obritia.Game.BossRaidPhaseNoti.Position)value, source);
      case 423: return Read((obritia.Game.BossRaidRecord)value, source);
      case 424: return Read((obritia.Game.BossRaidEndNoti.RewardInfo)value, source);
      case 425: return Read((obritia.Game.PolarVector)value, source);
      // MailInfo at 426 is read with a cast, and its MailType enum at 507 is read with none.
      case 426: return Read((obritia.Common.MailInfo)value, source);
      case 427: return Read((obritia.Common.CharBriefInfo)value, source);
      case 428: return _428(value, source);
      case 429: return _429(value, source);
      case 430: return Read((obritia.Game.CharListAns.ClassUnlockInfo)value, source);
      case 431: return Read((obritia.Game.UserTotalInfo)value, source);
      case 432: return Read((obritia.Game.StageStartAns.DropInfo)value, source);
      case 433: return _433(value, source);
      case 434: return Read((obritia.Game.EndStageReq.LootItem)value, source);
      case 435: return Read((obritia.Game.EndStageReq.KillMob)value, source);
      case 436: return Read((obritia.Common.StageInfo)value, source);
      case 437: return Read((obritia.Game.RankRewardList)value, source);
      case 438: return Read((obritia.Common.AchivInfo)value, source);
      // MissionInfo at 439 has its MissionType enum at 510. AchivInfo at 438 and RecipeInfo at 440
      // are plain typed cases.
      case 439: return Read((obritia.Common.MissionInfo)value, source);
      case 440: return Read((obritia.Common.RecipeInfo)value, source);
      case 441: return Read((obritia.Common.TutorialInfo)value, source);
      case 442: return Read((obritia.Game.DailyDungeonInfoAns.FloorInfo)value, source);
      case 443: return Read((obritia.Game.LabyrinthInfoAns.FloorInfo)value, source);
      case 444: return Read((obritia.Game.LabyrinthBattleLogAns.BattleLog)value, source);
      case 445: return _445(value, source);
      case 446: return Read((obritia.Common.ItemOption)value, source);
      case 447: return Read((obritia.Game.BloodSuckNoti.TargetInfo)value, source);
      case 448: return Read((obritia.Game.PingNoti.PingInfo)value, source);
      case 449: return Read((obritia.Game.LoadingProgressNoti.ProgressInfo)value, source);
      // RuneRecipeInfo at 450 is separate from Common.RuneRecipeInfo's neighbour types, the Rune
      // messages at 232 to 251, which keep their own keys.
      case 450: return Read((obritia.Common.RuneRecipeInfo)value, source);
      case 451: return Read((obritia.Game.LevelupBlessRewardInfo)value, source);
      case 452: return Read((obritia.Game.EndStageByPassTicketAns.EndStageContext)value, source);
      case 453: return _453(value, source);
      case 454: return Read((obritia.Common.GuildTowerInfo)value, source);
      case 455: return _455(value, source);
      case 456: return Read((obritia.Common.GuildInfo)value, source);
      case 457: return Read((obritia.Common.GuildMemberInfo)value, source);
      case 458: return Read((obritia.Common.FriendInfo)value, source);
      case 459: return Read((obritia.Comm.CommLoginAns.PriceContext)value, source);
      // Keys 460 to 462 are three Comm enums together: ChatType, ChatNewsNoti.NewsType and
      // InviteCharReq.InviteType.
      case 460: return _460(value, source);
      case 461: return _461(value, source);
      case 462: return _462(value, source);
      case 463: return Read((obritia.Comm.FBFriendListAns.RewardInfo)value, source);
      case 464: return Read((obritia.Comm.FBFriendInfo)value, source);
      case 465: return Read((obritia.Comm.ChangeGuildMemberAuthLevelAns.GuildMemberAuthLevel)value, source);
      case 466: return Read((obritia.Comm.GuildAttendanceRewardListAns.AttendanceReward)value, source);
      // MobData at 467 is the last key before the record block. Adding a case here would push
      // every record from 468 on out of step with its table's key + 132.
      case 467: return Read((obritia.Game.TestGetMobDataReq.MobData)value, source);
      // Keys 468 to 492 are the table record types, matching tables 336 to 360 with an offset of
      // 132.
      case 468: return Read((obritia.Client.TableItemPrefix.Record)value, source);
      // The first record, TableItemPrefix.Record, is 468. That is 336 + 132, the first table's key
      // plus the offset.
      case 469: return Read((obritia.Client.TableItemLevelStep.Record)value, source);
      case 470: return Read((obritia.Client.TableItemLevelStats.Record)value, source);
      case 471: return Read((obritia.Client.TableItemRepairCost.Record)value, source);
      case 472: return Read((obritia.Client.TableItemSellCost.Record)value, source);
      case 473: return Read((obritia.Client.TableItemEnchantLevelExp.Record)value, source);
      case 474: return Read((obritia.Client.TableItemEnchantCost.Record)value, source);
      case 475: return Read((obritia.Client.TableItemEnchantMaterial.Record)value, source);
      case 476: return Read((obritia.Client.TableSkillData_Active.Record)value, source);
      case 477: return Read((obritia.Client.TableSkillData_Passive.Record)value, source);
      case 478: return Read((obritia.Client.TableSkillData_MobDebuff.Record)value, source);
      case 479: return Read((obritia.Client.TableJewelEquipCost.Record)value, source);
      case 480: return Read((obritia.Client.TableString.Record)value, source);
      case 481: return Read((obritia.Client.TableYok.Record)value, source);
      case 482: return Read((obritia.Client.TableItemData.Record)value, source);
      case 483: return Read((obritia.Client.TableStageData.Record)value, source);
      case 484: return Read((obritia.Client.TableInvenExpandCost.Record)value, source);
      case 485: return Read((obritia.Client.TableVIP.Record)value, source);
      // 486 pairs with TablePatch at 354 and reads AssetData, so code that builds the nested type
      // name as Record would miss this one table.
      case 486: return Read((obritia.Client.TablePatch.AssetData)value, source);
      case 487: return Read((obritia.Client.TableStageBonus.Record)value, source);
      case 488: return Read((obritia.Client.TableItemBible.Record)value, source);
      case 489: return Read((obritia.Client.TableDiscountTicket.Record)value, source);
      case 490: return Read((obritia.Client.TableAvatarEnchant.Record)value, source);
      case 491: return Read((obritia.Client.TableGuildTowerStats.Record)value, source);
      // 492 is the last record, 360 + 132. The keys that follow return to unrelated shared and
      // nested types.
      case 492: return Read((obritia.Client.TableGuildTowerUpgradeCost.Record)value, source);
      // Keys 493 to 495, like the other underscore cases, go to their own methods with the uncast
      // value.
      case 493: return _493(value, source);
      case 494: return _494(value, source);
      case 495: return _495(value, source);
      // RuneInfo is a typed case at 496, and its nested SlotStatus enum is read at 516 by _516.
      case 496: return Read((obritia.Common.RuneInfo)value, source);
      // StageDropData at 497 declares DropBoxInfo, read at the highest key, 517.
      case 497: return Read((obritia.Game.StageDropData)value, source);
      case 498: return Read((obritia.Common.OpEvent)value, source);
      case 499: return _499(value, source);
      // PriceInfo at 500 is nested in ProductInfo at 402, an offset of 98, unlike the 132 that
      // applies to table records only.
      case 500: return Read((obritia.Shop.ProductInfo.PriceInfo)value, source);
      case 501: return Read((obritia.Shop.ProductInfo.IAPPriceInfo)value, source);
      case 502: return _502(value, source);
      case 503: return _503(value, source);
      case 504: return _504(value, source);
      case 505: return Read((obritia.Game.MoveCommand)value, source);
      case 506: return _506(value, source);
      case 507: return _507(value, source);
      case 508: return _508(value, source);
      // RewardPerRank at 509 is nested in RankRewardList at 437, 72 keys earlier.
      case 509: return Read((obritia.Game.RankRewardList.RewardPerRank)value, source);
      case 510: return _510(value, source);
      case 511: return _511(value, source);
      case 512: return Read((obritia.Comm.GuildAttendanceRewardListAns.RewardInfo)value, source);
      // Keys 513 to 515 are second-level types nested in table types, separate from the Record
      // types at 468 to 492.
      case 513: return Read((obritia.Client.TableSkillData_Active.Debuff)value, source);
      // TableSkillData_Passive is 345 and SkillOption is 514, 169 keys apart, the same gap as
      // Active's Debuff (344 to 513). TableStageData's ChallengeInfo breaks that gap at 164, so no
      // rule covers these second-level types.
      case 514: return Read((obritia.Client.TableSkillData_Passive.SkillOption)value, source);
      case 515: return Read((obritia.Client.TableStageData.ChallengeInfo)value, source);
      // _516 is the last enum helper the switch calls. After it comes only the typed case for 517.
      case 516: return _516(value, source);
      // Key 517 is the highest key handled. Any larger key, or any negative key, matches no case.
      case 517: return Read((obritia.Game.StageDropData.DropBoxInfo)value, source);
    }
    // Any key outside 0 to 517 falls through to here and returns null without reading from
    // "source". A caller cannot tell an unknown key from a case whose reader returned null, so it
    // has to treat null as "nothing read".
    return null;
  }

  // The enum keys: each reads its enum's value.
  static object _0(object value, ProtoReader source) { return ReadEnum(typeof(obritia.MessageId.MessageId), source); }
  /// <summary>
  /// Every helper builds its result from source alone. value is neither cast nor read, so a
  /// non-null value of any type passed with an enum key still returns what ReadEnum produces for
  /// that enum's Type, with no InvalidCastException.
  /// </summary>
  static object _361(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Common.Platform), source); }
  /// <summary>
  /// The helper's name repeats the key that calls it, for example case 362 calls _362 for Lang. The
  /// switch, not the name, binds key to enum, so renaming a helper only has to keep its case in
  /// step.
  /// </summary>
  static object _362(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Common.Lang), source); }
  static object _363(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Common.GameServerType), source); }
  static object _364(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Common.ErrorCode), source); }
  static object _374(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.RoomType), source); }
  static object _376(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.RoomState), source); }
  static object _389(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.AIState), source); }
  /// <summary>
  /// typeof names the outer type RemoveItemReq, so the nested enum called Type is resolved as that
  /// enum and not as System.Type.
  /// </summary>
  static object _405(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Shop.RemoveItemReq.Type), source); }
  static object _406(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Common.NoticeType), source); }
  /// <summary>
  /// Four enums here share the short name EndType, at 409, 416, 433 and 455. Each helper's typeof
  /// names its own outer type, so ReadEnum receives four different Types.
  /// </summary>
  static object _409(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.EndGameNoti.EndType), source); }
  static object _415(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.ActionFeedback), source); }
  static object _416(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.DeathMatchEndNoti.EndType), source); }
  static object _417(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.DeathMatchEndNoti.Winner), source); }
  /// <summary>
  /// BanNoti.Reason at 428 and BlockNoti.Reason at 445 share a short name, but the two helpers pass
  /// different types to ReadEnum.
  /// </summary>
  static object _428(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Login.BanNoti.Reason), source); }
  static object _429(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.BanPlayerReason), source); }
  static object _433(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.EndStageReq.EndType), source); }
  static object _445(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.BlockNoti.Reason), source); }
  static object _453(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.GuildTowerInfoReq.GuildTowerInfoType), source); }
  static object _455(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.GuildTowerEndNoti.EndType), source); }
  static object _460(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Comm.ChatType), source); }
  static object _461(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Comm.ChatNewsNoti.NewsType), source); }
  static object _462(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Comm.InviteCharReq.InviteType), source); }
  /// <summary>
  /// ServerItem.State here and Transaction.State at _499 are two different enums that share the
  /// name State.
  /// </summary>
  static object _493(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Common.ServerItem.State), source); }
  static object _494(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Common.ItemStatus), source); }
  static object _495(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.MatchType), source); }
  /// <summary>
  /// Transaction.State belongs to the Shop type Transaction, whose instance is read at 399. Only
  /// this helper reads the enum itself.
  /// </summary>
  static object _499(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Shop.Transaction.State), source); }
  static object _502(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Common.SkillStatus), source); }
  static object _503(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Shop.EnchantItemAns.LuckyState), source); }
  static object _504(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.BossRaidBossInfo.BossType), source); }
  static object _506(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.DeathMatchEndNoti.StarPointType), source); }
  static object _507(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Common.MailInfo.MailType), source); }
  static object _508(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Common.RankType), source); }
  static object _510(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Common.MissionInfo.MissionType), source); }
  /// <summary>
  /// LevelupBlessReceipt is read as an enum, although the related LevelupBlessRewardInfo at 451 is
  /// a typed case.
  /// </summary>
  static object _511(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Game.LevelupBlessReceipt), source); }
  /// <summary>
  /// RuneInfo.SlotStatus is the last helper. Like the others, it is static and relies only on the
  /// source it is given.
  /// </summary>
  static object _516(object value, ProtoReader source) { return ReadEnum(typeof(obritia.Common.RuneInfo.SlotStatus), source); }
}
