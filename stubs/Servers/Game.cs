// Stand-in for the game's game server (one for every game-server type): one small handler per
// request that the answer needs, built from the request and the account kept in Store; any other
// request gets its answer type with errorCode OK (TcpServer). Rooms keep their players; matches and raids
// run on plain timed rules; no combat is computed but one plain rule for a hit (Hit): it wears down a daily
// dungeon's, labyrinth's or crack's floor's mobs, a boss raid's boss and the other side's players of a PvP room
// (a player at 0 HP the hitter's kill, back after its resurrect countdown).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using obritia.Common;
using obritia.Game;
using obritia.Login;
using obritia.MessageId;
using obritia.Shop;

namespace Servers
{
    public static class Game
    {
        static uint _roomNo = 100;
        const uint RuneRefreshGem = 10, CraftRefreshGem = 10;   // a new rune shop or workshop list before its time
        const int RuneSlots = 6, CraftSlots = 4;   // the recipes a list holds (the rune shop's panels, the workshop's entries)
        const uint ChangeStones = 1, ChangeGold = 1000;   // a material change (Stones): the stones of a grade it takes for one of the next, its gold a grade of the one made
        // A stage's entry in energy (campaign normal and hard, crack, daily dungeon, labyrinth) and a daily dungeon's rerun in gems, as
        // EnterRoomAns.PriceContext gives them; a pass ticket sweeps a cleared stage for its entry's energy.
        const uint NormalEnergy = 5, HardEnergy = 8, CrackEnergy = 5, DailyEnergy = 5, LabyrinthEnergy = 5, RerunGem = 10, PassTicket = 3800001;
        const uint RaidEnergy = 5, RaidGold = 1000;   // a boss raid's entry in energy and its clear's gold, as its boss list shows them
        const uint TowerFree = 5, TowerGem = 10;   // a guild tower's free entries a day, and an entry's gems past them (GuildTowerInfoAns)
        const uint RouletteGem = 5;   // a spin of the roulette past the day's free one (PriceTable.Roulette_Gem)
        const uint ResurrectGem = 10;   // a resurrection for gems, in any mode (EnterRoomAns.PriceContext's resurrect prices)
        const uint PotionGold = 50;   // a health or mana potion bought in a stage's dialog (EnterRoomAns.PriceContext)
        const uint IdentifyGem = 5, IdentifyScroll = 900010;   // identifying an item: its gems (EnterRoomAns.PriceContext), else one scroll
        const uint EnchantGemExp = 200, FusionExpGem = 200;   // an enchant's exp a gem; a fusion's gems for its whole gauge (magic grade: a hundredth a percent)
        static readonly double[] StoneGem = { 0.1, 1, 20, 100, 1000 };   // a stone's gems by its grade, bought by an instant fusion
        const double GoldGem = 0.001f;   // a gold's gems, bought by an instant evolve or fusion: the client's float ratio (InstantEvolveMaterialCashPrice)
        static Session _soloWaiting;   // the player waiting for a solo match (SoloMatchReq), in its room _soloWaitingRoom
        static uint _soloWaitingRoom;
        static readonly Dictionary<uint, Session> SoloHosts = new Dictionary<uint, Session>();   // started one-on-ones: room -> its host (blue)
        const uint OptionTicket = 900035;   // an item's new options for a ticket instead of gems
        const uint SetUpgradeGem = 20, SetUpgradeTicket = 4400101;   // a set item's upgrade: its gems a sub grade, else its tickets
        const uint RuneBag = 5300000, RuneDust = 4010000;   // the rune bag's size (its count, JDGameData.MaxRuneInvenSize); the rune material
        // By a rune's grade: the rune material a broken rune gives, the gold a rune taken off its slot costs (EnterRoomAns.villageContext, RuneTable).
        static readonly uint[] RuneBreakMats = { 1, 2, 3, 4, 5 }, RuneUnequipGold = { 100, 200, 300, 400, 500 };
        static readonly List<Session> Sessions = new List<Session>();
        // Classes a character can be made of only once unlocked (BuyClassReq): class -> unlock item, as ClassUnlockManager reads it.
        static readonly Dictionary<uint, uint> Unlocks = new Dictionary<uint, uint> { { 5, 5100002 } };
        const uint UnlockGold = 5000, UnlockGem = 50;   // a class's unlock, with gold (once a character is level 20) or gems
        // A match request names its kind; the room answered is the mode's own: an AI match, a team death match, the one-on-one menu.
        static readonly Dictionary<RoomType, RoomType> MatchRooms = new Dictionary<RoomType, RoomType>
        {
            { RoomType.DEATH_AI, RoomType.PVP_Avatar }, { RoomType.GUILD, RoomType.PVP_Old }, { RoomType.ONE_TO_ONE_ENTER, RoomType.PVP_Solo_Menu },
        };

        public static TcpServer Server(int port)
        {
            var server = new TcpServer("game", port);
            // The players of a room see each other come, move, talk and go.
            server.Closed = Leave;
            server.On<LeaveRoomReq>((s, req) =>
            {
                Leave(s);
                return null;
            });
            server.On<MoveReq>((s, req) =>
            {
                ToRoom(s, "MOVE_NOTI", Answers.Msg<MoveNoti>(new { req.destPos, req.objectId }));
                return null;
            });
            // A player's rage goes on to the room as it came (Network.OnMessage_RageReq shows it); a PvP room's rage gauge starts again (Hit).
            server.On<RageReq>((s, req) =>
            {
                if (Fights.TryGetValue(s.Room, out Fight fight)) fight.Rages.Remove(req.objectId);
                ToRoom(s, "RAGE_REQ", req);
                return null;
            });
            server.On<obritia.Comm.ChatReq>((s, req) =>
            {
                Character me = s.Account.Selected;
                // A line said here is the room's (its party tab); the sender shows its own line itself.
                var noti = Answers.Msg<obritia.Comm.ChatNoti>(new { category = obritia.Comm.ChatType.CHAT_ROOM, req.message, charName = me.Name, csn = me.Csn });
                ToRoom(s, "CHAT_NOTI", noti);
                return Answers.Msg<obritia.Comm.ChatAns>();
            });
            server.On<LoginByKeyReq>((s, req) =>
            {
                s.Account = Store.ByKey(req.id, req.key) ?? Store.Login(req.id);
                return Login.Answer(s.Account);
            });
            server.On<ServerListReq>((s, req) => Answers.Msg<ServerListAns>(new { Login.Answer(s.Account).serverList.servers }));
            server.On<CharListReq>((s, req) => CharList(s.Account));
            server.On<CreateCharReq>((s, req) => CreateChar(s.Account, req));
            server.On<DeleteCharReq>((s, req) =>
            {
                s.Account.Chars.RemoveAll(c => c.Csn == req.charNo);
                return Answers.Msg<DeleteCharAns>();
            });
            server.On<CharSelectReq>((s, req) =>
            {
                s.Account.Selected = s.Account.Chars.FirstOrDefault(c => c.Csn == req.csn);
                if (s.Account.Selected == null) return Answers.Msg<CharSelectAns>(new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
                return Answers.Msg<CharSelectAns>(new { charData = Total(s.Account, s.Account.Selected) });
            });
            server.On<TutorialInfoReq>((s, req) => Answers.Msg<TutorialInfoAns>(new { tutorialInfos = s.Account.Tutorials }));
            server.On<TutorialReq>((s, req) =>
            {
                s.Account.Tutorials.RemoveAll(t => t.seq == req.seq);
                s.Account.Tutorials.Add(Answers.Msg<TutorialInfo>(new { csn = s.Account.Selected.Csn, req.seq, trigger_num = req.triggerNum }));
                // A tutorial's reward box holds the first of Data/start.json's items.
                var items = req.dropBox == 0 ? new List<ItemInfo>() : new List<ItemInfo> { Store.Gain(s.Account.Selected, Store.Start["items"][0][0], 1) };
                return Answers.Msg<TutorialAns>(new { items });
            });
            server.On<obritia.Comm.CreateGuildReq>((s, req) => Comm.CreateGuild(s.Account, req));
            server.On<EnterRoomReq>((s, req) => EnterRoom(s, req));
            // The app's resume in the village (RechargeItemReq) is told the account's wallet counters as they are.
            server.On<RechargeItemReq>((s, req) =>
            {
                Recharges(s);
                return Answers.Msg<RechargeItemAns>();
            });
            // The village's sales but its popups come once its scene is loaded (the entry's answer clears those behind a button).
            server.On<LoadSceneCompleteReq>((s, req) =>
            {
                // The village's players see each other: the others who have loaded it are told of this one (one still loading
                // has it in its own answer), and it is answered with them.
                if (s.RoomType == RoomType.VILLAGE)
                {
                    Sales(s, true);
                    Character me = s.Account.Selected;
                    var others = InRoom(s.Room).Where(o => o != s).ToList();
                    var told = Answers.Msg<LoadSceneCompleteNoti>(new { info = Total(s.Account, me).instanceInfo, objectId = me.Csn, teamId = 1u });
                    foreach (Session o in others.Where(o => o.Loaded)) o.Send(MessageId.LOAD_SCENE_COMPLETE_NOTI, told);
                    s.Loaded = true;
                    return Answers.Echo(Answers.Msg<LoadSceneCompleteAns>(new
                    {
                        infos = others.Select(o => Total(o.Account, o.Account.Selected).instanceInfo).ToList(), teamIds = others.Select(o => 1u).ToList(),
                    }), req, s.Account);
                }
                // A player who has loaded a playing match's scene is told its clock's time left (the clock's last tell came before it could show it).
                if (Fights.TryGetValue(s.Room, out Fight match) && match.End > DateTime.UtcNow)
                    s.SendAfter("TIME_SYNC_NOTI", Answers.Msg<TimeSyncNoti>(new { restTime = (uint)Math.Ceiling((match.End - DateTime.UtcNow).TotalSeconds) }));
                // An AI match's scene shows its player (blue) and the avatars (red) its start made.
                if (s.RoomType == RoomType.PVP_Avatar) return Answers.Msg<LoadSceneCompleteAns>(new
                {
                    infos = s.Avatars.Prepend(Total(s.Account, s.Account.Selected)).Select(x => x.instanceInfo).ToList(), teamIds = s.Avatars.Select(x => 2u).Prepend(3u).ToList(),
                });
                // A one-on-one's scene shows the players in its room: who was there first (its host) blue, the other red; the
                // match's info (its teams) follows.
                if (s.RoomType == RoomType.ONE_TO_ONE)
                {
                    var inRoom = InRoom(s.Room);
                    Func<IEnumerable<Session>, object> team = t => new { userInfos = t.Select(o => new { objectId = o.Account.Selected.Csn }).ToList() };
                    s.SendAfter("DEATH_MATCH_INFO_NOTI", Answers.Msg<DeathMatchInfoNoti>(new { blueTeam = team(inRoom.Take(1)), redTeam = team(inRoom.Skip(1)) }));
                    return Answers.Msg<LoadSceneCompleteAns>(new
                    {
                        infos = inRoom.Select(o => Total(o.Account, o.Account.Selected).instanceInfo).ToList(), teamIds = inRoom.Select((o, i) => i == 0 ? 3u : 2u).ToList(),
                    });
                }
                // A death match's scene shows the room's players on their sides (DeathMatch): blue, or red.
                if (s.RoomType == RoomType.DEATHMATCH && Fights.TryGetValue(s.Room, out Fight fight))
                {
                    var inRoom = InRoom(s.Room);
                    return Answers.Msg<LoadSceneCompleteAns>(new
                    {
                        infos = inRoom.Select(o => Total(o.Account, o.Account.Selected).instanceInfo).ToList(), teamIds = inRoom.Select(o => fight.Red.Contains(o.Account.Selected.Csn) ? 2u : 3u).ToList(),
                    });
                }
                // A daily dungeon's, labyrinth's, tower's or crack's floor: its mobs appear (Floor).
                if (s.RoomType == RoomType.DAILY || s.RoomType == RoomType.LABYRINTH || s.RoomType == RoomType.GUILD_TOWER || s.RoomType == RoomType.Crack) Floor(s);
                // A boss raid's scene shows the room's players, one team, and the raid's boss (BossRaid).
                if (s.RoomType == RoomType.BOSSRAID)
                {
                    BossRaid(s);
                    var inRoom = InRoom(s.Room);
                    return Answers.Msg<LoadSceneCompleteAns>(new
                    {
                        infos = inRoom.Select(o => Total(o.Account, o.Account.Selected).instanceInfo).ToList(), teamIds = inRoom.Select(o => 1u).ToList(),
                    });
                }
                return Answers.Echo(Answers.Msg<LoadSceneCompleteAns>(), req, s.Account);
            });
            server.On<EndStageReq>((s, req) => EndRoom(s, req) ?? EndStage(s, req));
            server.On<HitReq>((s, req) =>
            {
                Hit(s, req);
                return null;
            });
            server.On<EndStageByPassTicketReq>((s, req) => Sweep(s.Account.Selected, req));
            server.On<ProductListReq>((s, req) => Answers.Msg<ProductListAns>(new
            {
                // The avatar menu's list holds the avatar products (flag "A"), the shop's the others.
                products = Store.Products.Where(p => (!p.ContainsKey("classType") || p["classType"].GetUInt32() == req.classType)
                    && p["flags"].GetString().Contains("A") == req.reqAvatar).Select(Product).ToList(),
                friendPoint = s.Account.FriendPoint,
            }));
            server.On<ProductBuyCheckReq>((s, req) => Answers.Msg<ProductBuyCheckAns>(new
            {
                errorCode = Store.Products.Any(p => p["productCode"].GetString() == req.productCode) ? ErrorCode.OK : ErrorCode.ProductNoExsit,
            }));
            server.On<ProductBuyReq>((s, req) => Buy(s.Account.Selected, req));
            server.On<BuySkillReq>((s, req) => BuySkill(s.Account.Selected, req));
            server.On<EquipItemReq>((s, req) => Equip(s.Account.Selected, req.iid, true, Answers.Msg<EquipItemAns>()));
            server.On<UnequipItemReq>((s, req) => Equip(s.Account.Selected, req.iid, false, Answers.Msg<UnequipItemAns>()));
            server.On<RemoveItemReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo item = c.Items.FirstOrDefault(i => i.iid == req.iid);
                if (item == null) return Answers.Msg<RemoveItemAns>(new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
                c.Items.Remove(item);
                Store.Give(c, Store.Gold, SellPrice(item));
                return Answers.Msg<RemoveItemAns>(new { restGold = Store.Rest(c.Owner, Store.Gold) });
            });
            // A broken item gives 100 gold a level.
            server.On<BreakItemInfoReq>((s, req) =>
            {
                ItemInfo item = s.Account.Selected.Items.FirstOrDefault(i => i.iid == req.iid);
                if (item == null) return Answers.Msg<BreakItemInfoAns>(new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
                return Answers.Msg<BreakItemInfoAns>(new { resultItems = new[] { Store.NewItem(Store.Gold, 100 * Math.Max(1, item.itemLevel)) } });
            });
            server.On<BreakItemReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo item = c.Items.FirstOrDefault(i => i.iid == req.iid);
                if (item == null) return Answers.Msg<BreakItemAns>(new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
                c.Items.Remove(item);
                return Answers.Msg<BreakItemAns>(new { resultItems = new[] { Store.Gain(c, Store.Gold, 100 * Math.Max(1, item.itemLevel)) } });
            });
            server.On<MailListReq>((s, req) => Answers.Msg<MailListAns>(new
            {
                mails = s.Account.Mails.Select(m => Answers.Msg<MailInfo>(new
                {
                    mailNo = m.MailNo, csn = s.Account.Selected?.Csn ?? 0, giftType = m.ItemType, giftCount = m.Count, mailType = m.Type, targetName = m.Target,
                    restTime = (int)(m.Sent.AddDays(Mail.MailDays) - DateTime.UtcNow).TotalSeconds,
                })).ToList(),
            }));
            server.On<RecvMailReq>((s, req) =>
            {
                Mail m = s.Account.Mails.FirstOrDefault(x => x.MailNo == req.mailNo);
                if (m == null) return Answers.Msg<RecvMailAns>(new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
                s.Account.Mails.Remove(m);
                ItemInfo item = m.ItemType == 0 ? new ItemInfo() : Store.Gain(s.Account.Selected, m.ItemType, m.Count);   // a mail without a gift is only deleted
                return Answers.Msg<RecvMailAns>(new { itemInfo = item, mailCount = s.Account.Mails.Count });
            });
            server.On<BuyClassReq>((s, req) =>
            {
                Account a = s.Account;
                uint currency = req.useGem ? Store.Gem : Store.Gold;
                if (!Unlocks.ContainsKey(req.classType)) return Answers.Msg<BuyClassAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                if (!Store.Pay(a, currency, req.useGem ? UnlockGem : UnlockGold)) return Answers.Msg<BuyClassAns>(new { errorCode = NotEnough(currency) });
                a.Wallet.Add(Store.NewItem(Unlocks[req.classType], 1));
                return Answers.Msg<BuyClassAns>(new { rest = Store.Rest(a, currency), unlockItemType = Unlocks[req.classType], baseSlotCount = 5 });
            });
            // A stage dialog's potion (BuyItemReq: health or mana), each for the gold EnterRoomAns.PriceContext shows (PotionGold).
            server.On<BuyItemReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                if (req.itemType != 1700000 && req.itemType != 1800000) return Answers.Msg<BuyItemAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                if (!Store.Pay(c.Owner, Store.Gold, PotionGold * req.stackCount)) return Answers.Msg<BuyItemAns>(new { errorCode = NotEnough(Store.Gold) });
                return Answers.Msg<BuyItemAns>(new { isGem = false, rest = Store.Rest(c.Owner, Store.Gold), itemInfo = Store.Gain(c, req.itemType, req.stackCount) });
            });
            server.On<InvenExpandReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                TableRow row = Data.Rows("InvenExpandCostTable").FirstOrDefault(r => c.InvenSize < r.U("curSize"));
                uint currency = req.useGem ? Store.Gem : Store.Gold;
                if (row == null) return Answers.Msg<InvenExpandAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                if (!Store.Pay(c.Owner, currency, row.U(req.useGem ? "costGem" : "costGold"))) return Answers.Msg<InvenExpandAns>(new { errorCode = NotEnough(currency) });
                c.InvenSize = row.U("curSize");
                return Answers.Msg<InvenExpandAns>(new { expandSize = c.InvenSize, rest = Store.Rest(c.Owner, currency), req.useGem });
            });
            // The rune bag grows as the bag does, by InvenExpandCostTable; its size is the count of RuneBag.
            server.On<RuneInvenExpandReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo bag = Store.Item(c, RuneBag);
                TableRow row = Data.Rows("InvenExpandCostTable").FirstOrDefault(r => bag != null && bag.stackCount < r.U("curSize"));
                uint currency = req.useGem ? Store.Gem : Store.Gold;
                if (row == null) return Answers.Msg<RuneInvenExpandAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                if (!Store.Pay(c.Owner, currency, row.U(req.useGem ? "costGem" : "costGold"))) return Answers.Msg<RuneInvenExpandAns>(new { errorCode = NotEnough(currency) });
                bag.stackCount = row.U("curSize");
                return Answers.Msg<RuneInvenExpandAns>(new { expandSize = bag.stackCount, rest = Store.Rest(c.Owner, currency), req.useGem });
            });
            server.On<ResurrectReq>((s, req) =>
            {
                Account a = s.Account;
                if (req.useGem && !Store.Pay(a, Store.Gem, ResurrectGem)) return Answers.Msg<ResurrectAns>(new { errorCode = NotEnough(Store.Gem) });
                if (Fights.ContainsKey(s.Room))   // back in a PvP match at full HP, the room told (RESURRECT_NOTI)
                {
                    FloorMobs[s.Room][a.Selected.Csn] = PlayerHp;
                    ToRoom(s, "RESURRECT_NOTI", Revived(a.Selected.Csn));
                }
                return Answers.Msg<ResurrectAns>(new { rest = Store.Rest(a, req.useGem ? Store.Gem : Store.Gold), resultHp = PlayerHp, resultMp = 100 });
            });
            // Identifying takes an identify scroll (900010), or gems, and makes the item what it is (Identified).
            server.On<IdentifyItemReq>((s, req) => Improve(s.Account.Selected, req.iid, req.useGem ? Store.Gem : IdentifyScroll, req.useGem ? IdentifyGem : 1u,
                i => Identify(s.Account.Selected, i), Answers.Msg<IdentifyItemAns>(new { req.useGem })));
            // An enchant costs the materials' gold (ItemEnchantCostTable), or for gems one a 300 of it (the "double" enchant: twice the
            // materials' exp); each sol (enchantGem) a gem more. A max enchant fills the item to its maxExp for a gem each 200 exp
            // (PriceTable.enchantGemExp); the client asks it as a gold one whose cost, its gems, is not the materials' gold.
            server.On<EnchantItemReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo item = c.Items.FirstOrDefault(i => i.iid == req.iid);
                if (item == null) return Answers.Msg<EnchantItemAns>(new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
                uint gold = (uint)c.Items.Where(i => req.materials.Contains(i.iid)).Sum(i => EnchantGold(i.itemType));
                uint per = req.useGem ? 200u : 100u;
                bool max = !req.useGem && req.cost != gold;
                uint gems = max ? (uint)Math.Ceiling(Math.Max(0, item.maxExp - item.exp) / EnchantGemExp) : req.useGem ? (gold + 299) / 300 + req.enchantGem : req.enchantGem;
                if (req.useGem || max) gold = 0;
                if (Store.Rest(c.Owner, Store.Gold) < gold || Store.Rest(c.Owner, Store.Gem) < gems)
                    return Answers.Msg<EnchantItemAns>(new { errorCode = NotEnough(gems > Store.Rest(c.Owner, Store.Gem) ? Store.Gem : Store.Gold) });
                Store.Pay(c.Owner, Store.Gold, gold);
                Store.Pay(c.Owner, Store.Gem, gems);
                if (max) Answers.Set(item, new { exp = (uint)item.maxExp, enchantLevel = Math.Min(item.maxEnchantLevel, (uint)EnchantExps().Count(e => e <= item.maxExp)) });
                else Enchant(c, item, req.materials, req.enchantGem, per);
                item.evolvable = item.enchantLevel == item.maxEnchantLevel && EvolvesTo(item.itemType) != null;
                Store.Stats(item);
                return Answers.Msg<EnchantItemAns>(new
                {
                    item.enchantLevel, item.exp, item.evolvable, item.minVal, item.maxVal, cost = gold, costGem = gems, rest = Store.Rest(c.Owner, Store.Gold), restGem = Store.Rest(c.Owner, Store.Gem),
                    factor = new { baseExpPer = per },   // the normal state's 100%, a gem enchant's 200%
                });
            });
            // An avatar's enchant raises it a level (its exp at least the level's levelUpPoint, the exp the client's gauge counts up to)
            // for the gold or gems of AvatarEnchantTable's row for its level; a row priced 0 (the table's last) is its top level.
            server.On<EnchantAvatarReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo avatar = c.Items.FirstOrDefault(i => i.iid == req.iid);
                TableRow row = Data.Rows("AvatarEnchantTable").ElementAtOrDefault((int)(avatar?.enchantLevel ?? 0));
                uint price = row?.U(req.useGem ? "levelUpGem" : "levelUpGold") ?? 0;
                if (price == 0) return Answers.Msg<EnchantAvatarAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                return Answers.Set(Improve(c, req.iid, req.useGem ? Store.Gem : Store.Gold, price,
                    i => { i.enchantLevel++; i.exp = Math.Max(i.exp, row.U("levelUpPoint")); }, Answers.Msg<EnchantAvatarAns>(new { req.useGem })), new { avatar.exp });
            });
            server.On<RepairItemReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                var items = c.Items.Where(i => req.repairAll ? i.durability < i.maxDurability : req.iids.Select(x => (ulong)x).Contains(i.iid)).ToList();
                if (!Store.Pay(c.Owner, Store.Gold, (uint)items.Sum(i => RepairPrice(i)))) return Answers.Msg<RepairItemAns>(new { errorCode = NotEnough(Store.Gold) });
                items.ForEach(i => i.durability = i.maxDurability);
                return Answers.Msg<RepairItemAns>(new { rest = Store.Rest(c.Owner, Store.Gold) });
            });
            // A jewel goes into an empty socket (option 34) and gives it its option; out again, it comes back but for
            // JewelEquipCostTable's chance of failing (a gem removal never fails). Both by the jewel's level, the end of its name.
            server.On<EquipJewelReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo jewel = c.Items.FirstOrDefault(i => i.iid == req.iidJewel && i.options.Count > 0);
                ItemOption socket = c.Items.FirstOrDefault(i => i.iid == req.iidItem)?.options.FirstOrDefault(o => o.optionNo == req.optionNo && o.index == 34);
                if (jewel == null || socket == null) return Answers.Msg<EquipJewelAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                if (!Store.Pay(c.Owner, Store.Gold, JewelCost(jewel.itemType).U("goldEquip"))) return Answers.Msg<EquipJewelAns>(new { errorCode = NotEnough(Store.Gold) });
                c.Items.Remove(jewel);
                Answers.Set(socket, new { jewel.options[0].index, jewel.options[0].val, jewelItemType = jewel.itemType });
                return Answers.Msg<EquipJewelAns>(new { itemInfo = c.Items.First(i => i.iid == req.iidItem), rest = Store.Rest(c.Owner, Store.Gold) });
            });
            server.On<UnequipJewelReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo item = c.Items.FirstOrDefault(i => i.iid == req.iid);
                ItemOption socket = item?.options.FirstOrDefault(o => o.optionNo == req.optionNo && o.jewelItemType == req.jewelItemType && o.jewelItemType != 0);
                uint currency = req.useGem ? Store.Gem : Store.Gold;
                if (socket == null) return Answers.Msg<UnequipJewelAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                TableRow cost = JewelCost(socket.jewelItemType);
                if (!Store.Pay(c.Owner, currency, cost.U(req.useGem ? "gemUnequip" : "goldUnequip"))) return Answers.Msg<UnequipJewelAns>(new { errorCode = NotEnough(currency) });
                bool success = req.useGem || new Random().NextDouble() >= cost.Json.GetProperty("failProb").GetDouble();
                ItemInfo jewel = success ? Store.Gain(c, socket.jewelItemType, 1) : null;
                Answers.Set(socket, new { index = 34, val = 0, jewelItemType = 0 });
                return Answers.Msg<UnequipJewelAns>(new { itemInfo = item, jewelItemInfo = jewel, rest = Store.Rest(c.Owner, currency), success, req.useGem });
            });
            // New options for an item of epic grade or above: its attack (option 1) rolls anew between 1 and 10 a grade, for 10 gems
            // a grade or an option ticket; sockets and jewels stay.
            server.On<ChangeItemOptionInfoReq>((s, req) =>
            {
                ItemInfo item = s.Account.Selected.Items.FirstOrDefault(i => i.iid == req.iid);
                if (item == null || Grade(item.itemType) < 3) return Answers.Msg<ChangeItemOptionInfoAns>(new { errorCode = (uint)ErrorCode.INVALID_REQUEST });
                var options = item.options.Where(o => o.index == 34 || o.jewelItemType != 0).ToList();
                options.Insert(0, Answers.Msg<ItemOption>(new { index = 1, minVal = 1, maxVal = 10 * (Grade(item.itemType) + 1) }));
                return Answers.Msg<ChangeItemOptionInfoAns>(new { options, priceGem = 10 * Grade(item.itemType), priceTicke = 1 });
            });
            server.On<ChangeItemOptionReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo item = c.Items.FirstOrDefault(i => i.iid == req.iid), ticket = Store.Item(c, OptionTicket);
                if (item == null || Grade(item.itemType) < 3) return Answers.Msg<ChangeItemOptionAns>(new { errorCode = (uint)ErrorCode.INVALID_REQUEST });
                if (req.useGem ? !Store.Pay(c.Owner, Store.Gem, 10 * Grade(item.itemType)) : (ticket?.stackCount ?? 0) == 0)
                    return Answers.Msg<ChangeItemOptionAns>(new { errorCode = (uint)NotEnough(Store.Gem) });
                if (!req.useGem) ticket.stackCount--;
                item.options.RemoveAll(o => o.index != 34 && o.jewelItemType == 0);
                item.options.Insert(0, Answers.Msg<ItemOption>(new { index = 1, val = new Random().Next(1, 10 * (int)Grade(item.itemType) + 11) }));
                return Answers.Msg<ChangeItemOptionAns>(new { itemInfo = item, restGem = Store.Rest(c.Owner, Store.Gem), restTicket = ticket?.stackCount ?? 0, req.useGem });
            });
            // A set item below sub grade 3 is upgraded into its set's item of the same category of the next sub grade, for
            // SetUpgradeGem gems or a set upgrade ticket (SetUpgradeTicket) a sub grade; it always succeeds.
            server.On<SetUpgradeInfoReq>((s, req) =>
            {
                ItemInfo item = s.Account.Selected.Items.FirstOrDefault(i => i.iid == req.iid);
                TableRow to = item == null ? null : SetUpgradesTo(item.itemType);
                if (to == null) return Answers.Msg<SetUpgradeInfoAns>(new { errorCode = (uint)ErrorCode.INVALID_REQUEST });
                return Answers.Msg<SetUpgradeInfoAns>(new
                {
                    itemInfo = Store.NewItem(to.U("itemType"), 1), needGem = SetUpgradeGem * to.U("subGrade"), needTicket = to.U("subGrade"),
                    setItemInfo = SetInfo(s.Account.Selected, to.U("setId"), to.U("subGrade")), successRate = 100,
                });
            });
            server.On<SetUpgradeReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo item = c.Items.FirstOrDefault(i => i.iid == req.iid), ticket = Store.Item(c, SetUpgradeTicket);
                TableRow to = item == null ? null : SetUpgradesTo(item.itemType);
                if (to == null) return Answers.Msg<SetUpgradeAns>(new { errorCode = (uint)ErrorCode.INVALID_REQUEST });
                uint need = to.U("subGrade");
                if (req.useGem ? !Store.Pay(c.Owner, Store.Gem, SetUpgradeGem * need) : (ticket?.stackCount ?? 0) < need)
                    return Answers.Msg<SetUpgradeAns>(new { errorCode = (uint)NotEnough(Store.Gem) });
                if (!req.useGem) ticket.stackCount -= need;
                item.itemType = to.U("itemType");
                return Answers.Msg<SetUpgradeAns>(new
                {
                    itemInfo = item, success = true, restGem = Store.Rest(c.Owner, Store.Gem), restTicket = ticket?.stackCount ?? 0,
                    setItemInfos = new[] { SetInfo(c, to.U("setId"), need) },
                });
            });
            // Evolving: an item becomes (marked evolved) the item of the same category and class of the next grade above in ItemDataTable,
            // for a stone of its grade (ItemDataTable's category 31) and 1000 gold a grade (an item at its top enchant level
            // that has one is evolvable). An instant evolve pays gems for what is short, as the client prices it
            // (InstantEvolveMaterialCashPrice): the stone (StoneGem), the gold (GoldGem, a gem a 1000 as the client rounds it).
            server.On<EvolveItemInfoReq>((s, req) =>
            {
                ItemInfo item = s.Account.Selected.Items.FirstOrDefault(i => i.iid == req.iid);
                TableRow to = item == null ? null : EvolvesTo(item.itemType);
                if (to == null) return Answers.Msg<EvolveItemInfoAns>(new { errorCode = (uint)ErrorCode.INVALID_REQUEST });
                return Answers.Msg<EvolveItemInfoAns>(new
                {
                    itemInfo = Store.NewItem(to.U("itemType"), 1), reqItemInfos = new[] { Store.NewItem(Stone(item.itemType), 1) },
                    needGold = 1000 * Grade(item.itemType), successRate100 = 100, maxSuccessRate100 = 100,
                });
            });
            server.On<EvolveItemReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo item = c.Items.FirstOrDefault(i => i.iid == req.iid);
                TableRow to = item == null ? null : EvolvesTo(item.itemType);
                ItemInfo stone = to == null ? null : Store.Item(c, Stone(item.itemType));
                uint grade = item == null ? 0 : Grade(item.itemType), stones = Math.Min(1, stone?.stackCount ?? 0), gold = 1000 * grade, golds = Math.Min(gold, Store.Rest(c.Owner, Store.Gold));
                if (to == null || !req.instantEvolve && stones == 0) return Answers.Msg<EvolveItemAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                if (!req.instantEvolve && golds < gold) return Answers.Msg<EvolveItemAns>(new { errorCode = NotEnough(Store.Gold) });
                uint gems = !req.instantEvolve ? 0 : (uint)Math.Ceiling(StoneGem[Math.Min(grade, 4)] * (1 - stones)) + (uint)Math.Ceiling(GoldGem * (gold - golds));
                if (!Store.Pay(c.Owner, Store.Gem, gems)) return Answers.Msg<EvolveItemAns>(new { errorCode = NotEnough(Store.Gem) });
                Store.Pay(c.Owner, Store.Gold, golds);
                // A used-up stack leaves the bag.
                if (stone != null && (stone.stackCount -= stones) == 0) c.Items.Remove(stone);
                ItemInfo made = Store.NewItem(to.U("itemType"), 1);
                Answers.Set(item, new { made.itemType, made.itemLevel, made.maxEnchantLevel, made.maxExp, enchantLevel = 0, exp = 0, evolvable = false, evolveItem = true, made.minVal, made.maxVal });
                return Answers.Msg<EvolveItemAns>(new
                {
                    itemInfo = item, success = true, restGold = Store.Rest(c.Owner, Store.Gold), restGem = Store.Rest(c.Owner, Store.Gem), restItemInfos = new[] { stone }.Where(x => x != null).ToList(),
                });
            });
            // Fusing items: one item of the same category and grade fills the fusion (one a level below half, two below a quarter)
            // and makes the item the next grade's of its category a level higher, its enchant from 0 (as the preview shows it), for a stone of its grade and 100 gold a level. An instant fusion pays gems for what is
            // short, as the client prices it: the gauge's missing percent by the grade's share of FusionExpGem, the stone
            // (StoneGem), the gold (GoldGem).
            server.On<FusionItemInfoReq>((s, req) =>
            {
                ItemInfo item = s.Account.Selected.Items.FirstOrDefault(i => i.iid == req.iid);
                if (item == null) return Answers.Msg<FusionItemInfoAns>(new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
                return Answers.Msg<FusionItemInfoAns>(new
                {
                    itemInfo = Answers.Set(Store.NewItem(FusedTo(item.itemType), 1), new { itemLevel = item.itemLevel + 1 }), needGold = 100 * item.itemLevel, needPieceFactor = 1,
                    reqItemInfos = new[] { Store.NewItem(Stone(item.itemType), 1) },
                });
            });
            server.On<FusionItemReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo item = c.Items.FirstOrDefault(i => i.iid == req.iid);
                var mats = c.Items.Where(i => req.matiids.Contains(i.iid) && i != item).ToList();
                ItemInfo stone = item == null ? null : Store.Item(c, Stone(item.itemType));
                uint percent = (uint)mats.Sum(m => m.itemLevel + 1 == item.itemLevel ? 50 : m.itemLevel + 2 == item.itemLevel ? 25 : 100);
                uint stones = Math.Min(1, stone?.stackCount ?? 0), gold = 100 * (item?.itemLevel ?? 0), golds = Math.Min(gold, Store.Rest(c.Owner, Store.Gold));
                if (item == null || !req.instantFusion && (percent < 100 || stones == 0)) return Answers.Msg<FusionItemAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                if (golds < gold && !req.instantFusion) return Answers.Msg<FusionItemAns>(new { errorCode = NotEnough(Store.Gold) });
                uint grade = Grade(item.itemType), gems = !req.instantFusion ? 0 : FusionGems(grade, 100 - Math.Min(percent, 100), item.itemLevel)
                    + (uint)Math.Ceiling(StoneGem[Math.Min(grade, 4)] * (1 - stones)) + (uint)Math.Ceiling(GoldGem * (gold - golds));
                if (!Store.Pay(c.Owner, Store.Gem, gems)) return Answers.Msg<FusionItemAns>(new { errorCode = NotEnough(Store.Gem) });
                Store.Pay(c.Owner, Store.Gold, golds);
                mats.ForEach(m => c.Items.Remove(m));
                if (stone != null && (stone.stackCount -= stones) == 0) c.Items.Remove(stone);
                ItemInfo made = Store.NewItem(FusedTo(item.itemType), 1);
                Answers.Set(item, new { made.itemType, itemLevel = item.itemLevel + 1, made.maxEnchantLevel, made.maxExp, enchantLevel = 0, exp = 0, evolvable = false });
                Store.Stats(item);
                return Answers.Msg<FusionItemAns>(new
                {
                    itemInfo = item, restGold = Store.Rest(c.Owner, Store.Gold), restGem = Store.Rest(c.Owner, Store.Gem), restReqItemInfos = new[] { stone }.Where(x => x != null).ToList(),
                });
            });
            // An item put on or taken off shows on the room's other players.
            server.On<WearItemReq>((s, req) => Status(s, req.iid, ItemStatus.WEARING, Answers.Msg<WearItemAns>(), "WEAR_ITEM_NOTI", Answers.Msg<WearItemNoti>()));
            server.On<UnwearItemReq>((s, req) => Status(s, req.iid, ItemStatus.ITEM_STATUS_NORMAL, Answers.Msg<UnwearItemAns>(), "UNWEAR_ITEM_NOTI", Answers.Msg<UnwearItemNoti>()));
            server.On<EquipSkillReq>((s, req) =>
            {
                foreach (SkillInfo k in s.Account.Selected.Skills.Where(k => k.skillIndex == req.skillIndex))
                    k.status = SkillStatus.SKILL_STATUS_EQUIPPED;
                return Answers.Msg<EquipSkillAns>();
            });
            // Putting a rune on or off answers its set as it then stands (the client keeps the set bonus).
            server.On<EquipRuneReq>((s, req) => Answers.Set(Rune(s.Account.Selected, req.setNo, req.slotNo, r => r.runeIid = req.iidItem, Answers.Msg<EquipRuneAns>()),
                new { setItemInfo = RuneSet(s.Account.Selected, req.iidItem) }));
            server.On<UnequipRuneReq>((s, req) =>
            {
                ulong iid = s.Account.Selected.Runes.FirstOrDefault(r => r.setNo == req.setNo && r.slotNo == req.slotNo)?.runeIid ?? 0;
                ItemInfo rune = s.Account.Selected.Items.FirstOrDefault(i => i.iid == iid);
                if (rune != null && !Store.Pay(s.Account, Store.Gold, RuneUnequipGold[Math.Min(Grade(rune.itemType), 4)]))
                    return Answers.Msg<UnequipRuneAns>(new { errorCode = NotEnough(Store.Gold) });
                return Answers.Set(Rune(s.Account.Selected, req.setNo, req.slotNo, r => r.runeIid = 0, Answers.Msg<UnequipRuneAns>()),
                    new { restGold = Store.Rest(s.Account, Store.Gold), setItemInfo = RuneSet(s.Account.Selected, iid) });
            });
            // A rune of the bag (not in a slot) broken gives the rune material of its grade.
            server.On<BreakRuneReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo rune = c.Items.FirstOrDefault(i => i.iid == req.iid && c.Runes.All(r => r.runeIid != i.iid));
                if (rune == null) return Answers.Msg<BreakRuneAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                c.Items.Remove(rune);
                return Answers.Msg<BreakRuneAns>(new { resultItem = Store.Gain(c, RuneDust, RuneBreakMats[Math.Min(Grade(rune.itemType), 4)]) });
            });
            server.On<UnlockRuneSlotReq>((s, req) =>
            {
                Account a = s.Account;
                RuneInfo slot = a.Selected.Runes.FirstOrDefault(r => r.setNo == req.setNo && r.slotNo == req.slotNo);
                uint currency = req.useGem ? Store.Gem : Store.Gold;
                if (slot != null && !Store.Pay(a, currency, req.useGem ? slot.unlockGemCost : slot.unlockGoldCost))
                    return Answers.Msg<UnlockRuneSlotAns>(new { errorCode = NotEnough(currency) });
                return Rune(a.Selected, req.setNo, req.slotNo, r => r.slotStatus = RuneInfo.SlotStatus.SLOT_STATUS_OPENED,
                    Answers.Msg<UnlockRuneSlotAns>(new { restGold = Store.Rest(a, Store.Gold), restGem = Store.Rest(a, Store.Gem), req.useGem }));
            });
            // A change of the rune set in use answers the sets of the slots' runes as the set now in use has them on (the client
            // recounts its stats from them).
            server.On<ChangeRuneSetReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                c.RuneSetNo = req.setNo;
                return Answers.Msg<ChangeRuneSetAns>(new { setItemInfos = c.Runes.Where(r => r.runeIid != 0).Select(r => RuneSet(c, r.runeIid)).GroupBy(i => i.setId).Select(g => g.First()).ToList() });
            });
            // The workshop makes the equipment of ItemDataTable (categories 1 to 10) for 100 gold a level: its list, CraftSlots of them
            // drawn (ShopList), lasts an hour; a refresh for gems draws it anew. A slot crafted is crafted (recipeNo 0, CraftController's
            // Completed) until its list is drawn anew. The slots after its entries are its material changes, each a stone into the next
            // grade's (Stones, ChangeStones, ChangeGold), never crafted.
            server.On<CraftListReq>((s, req) => req.gemRefresh && !Store.Pay(s.Account, Store.Gem, CraftRefreshGem)
                ? Answers.Msg<CraftListAns>(new { errorCode = NotEnough(Store.Gem) }) : Answers.Msg<CraftListAns>(new
            {
                restTime = (float)ShopList(s.Account.Selected.CraftList, ref s.Account.Selected.CraftMade, Recipes(), CraftSlots, req.gemRefresh),
                recipes = s.Account.Selected.CraftList.Select(t => Recipes().First(r => r.U("itemType") == t)).Select((r, i) => new
                {
                    slotNo = i + 1, recipeNo = s.Account.Selected.Crafted.Contains(((uint)i + 1, s.Account.Selected.CraftMade)) ? 0 : r.U("itemType"), goldCost = 100 * Math.Max(1, r.U("itemLevel")), itemInfo = Store.NewItem(r.U("itemType"), 1), maxOptionCount = 2,
                }).Cast<object>().Concat(Stones().Skip(1).Select((t, i) => new
                {
                    slotNo = CraftSlots + i + 1, recipeNo = t, goldCost = ChangeGold * Grade(t), itemInfo = Store.NewItem(t, 1), materials = new[] { Store.NewItem(Stones()[i], ChangeStones) },
                })).ToList(),
                restGem = Store.Rest(s.Account, Store.Gem),
            }));
            server.On<CraftReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                if (req.slotNo > CraftSlots)
                {
                    // A change: its stones checked before its gold is paid (a refusal changes nothing); the made stone as Gain gives it (the client adds it to its stack).
                    uint from = Stones().ElementAtOrDefault((int)req.slotNo - CraftSlots - 1), to = Stones().ElementAtOrDefault((int)req.slotNo - CraftSlots);
                    ItemInfo stone = Store.Item(c, from);
                    if (to == 0) return Answers.Msg<CraftAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                    if ((stone?.stackCount ?? 0) < ChangeStones) return Answers.Msg<CraftAns>(new { errorCode = ErrorCode.LHS_ERR_ITEM_NOT_ENOUGH });
                    if (!Store.Pay(c.Owner, Store.Gold, ChangeGold * Grade(to))) return Answers.Msg<CraftAns>(new { errorCode = NotEnough(Store.Gold) });
                    if ((stone.stackCount -= ChangeStones) == 0) c.Items.Remove(stone);
                    return Answers.Msg<CraftAns>(new { changedItems = new[] { stone }, itemInfo = Store.Gain(c, to, 1), rest = Store.Rest(c.Owner, Store.Gold) });
                }
                TableRow r = Recipes().FirstOrDefault(x => x.U("itemType") == req.itemType);
                if (r == null || c.Crafted.Contains((req.slotNo, c.CraftMade))) return Answers.Msg<CraftAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                if (!Store.Pay(c.Owner, Store.Gold, 100 * Math.Max(1, r.U("itemLevel")))) return Answers.Msg<CraftAns>(new { errorCode = NotEnough(Store.Gold) });
                c.Crafted.Add((req.slotNo, c.CraftMade));
                return Answers.Msg<CraftAns>(new { itemInfo = Store.Gain(c, req.itemType, 1), rest = Store.Rest(c.Owner, Store.Gold) });
            });
            // The rune shop sells the runes of ItemDataTable (category 25) for 10 gems a grade above common: its list, RuneSlots of them
            // drawn (ShopList), lasts an hour; a refresh for gems draws it anew.
            server.On<RuneCraftListReq>((s, req) => req.gemRefresh && !Store.Pay(s.Account, Store.Gem, RuneRefreshGem)
                ? Answers.Msg<RuneCraftListAns>(new { errorCode = NotEnough(Store.Gem) }) : Answers.Msg<RuneCraftListAns>(new
            {
                restTime = ShopList(s.Account.Selected.RuneList, ref s.Account.Selected.RuneMade, RuneRecipes(), RuneSlots, req.gemRefresh),
                recipes = s.Account.Selected.RuneList.Select(t => RuneRecipes().First(r => r.U("itemType") == t)).Select((r, i) => new
                {
                    craftSlotNo = i + 1, recipeNo = r.U("itemType"), itemInfo = Store.NewItem(r.U("itemType"), 1), materials = new[] { Store.NewItem(Store.Gem, 10 * (r.U("grade") + 1)) },
                }).ToList(),
                restGem = Store.Rest(s.Account, Store.Gem), openTime = (uint)new DateTimeOffset(s.Account.Selected.RuneMade).ToUnixTimeSeconds(),
            }));
            server.On<RuneCraftReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                TableRow r = RuneRecipes().FirstOrDefault(x => x.U("itemType") == c.RuneList.ElementAtOrDefault((int)req.slotNo - 1));
                if (r == null) return Answers.Msg<RuneCraftAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                // A full rune bag (its runes not in a slot) takes no more: the client offers to expand it.
                if (c.Items.Count(i => RuneRecipes().Any(x => x.U("itemType") == i.itemType) && c.Runes.All(x => x.runeIid != i.iid)) >= (Store.Item(c, RuneBag)?.stackCount ?? 0))
                    return Answers.Msg<RuneCraftAns>(new { errorCode = ErrorCode.INVEN_EXPAND_WARN_EMBLEM_MAIN_ITEM });
                if (!Store.Pay(c.Owner, Store.Gem, 10 * (r.U("grade") + 1))) return Answers.Msg<RuneCraftAns>(new { errorCode = NotEnough(Store.Gem) });
                ItemInfo rune = Store.Gain(c, r.U("itemType"), 1);
                return Answers.Msg<RuneCraftAns>(new { itemInfo = rune, setItemInfo = RuneSet(c, rune.iid), changedItems = new[] { Store.Item(c, Store.Gem) } });
            });
            // Fusing runes: each rune of at least its level fills a quarter of the next level (exp in percent), for 100 gold a level.
            server.On<FusionRuneInfoReq>((s, req) =>
            {
                ItemInfo rune = s.Account.Selected.Items.FirstOrDefault(i => i.iid == req.iid);
                if (rune == null) return Answers.Msg<FusionRuneInfoAns>(new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
                return Answers.Msg<FusionRuneInfoAns>(new { itemInfo = rune, needGold = 100 * rune.itemLevel, needPieceFactor = 4 });
            });
            server.On<FusionRuneReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo rune = c.Items.FirstOrDefault(i => i.iid == req.iid);
                var mats = c.Items.Where(i => req.matiids.Contains(i.iid) && i != rune).ToList();
                if (rune == null || mats.Count == 0) return Answers.Msg<FusionRuneAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                if (!Store.Pay(c.Owner, Store.Gold, 100 * rune.itemLevel)) return Answers.Msg<FusionRuneAns>(new { errorCode = NotEnough(Store.Gold) });
                mats.ForEach(m => c.Items.Remove(m));
                rune.exp += (uint)mats.Sum(m => m.itemLevel >= rune.itemLevel ? 25 : 12);
                for (; rune.exp >= 100; rune.exp -= 100) rune.itemLevel++;
                return Answers.Msg<FusionRuneAns>(new { resultItem = rune, setItemInfo = RuneSet(c, rune.iid), restGold = Store.Rest(c.Owner, Store.Gold) });
            });
            // The roulette gives one of its prizes (Data/start.json's roulette, [itemType, count] a slot), the slot drawn, for
            // RouletteGem gems (a day's first spin is free); the room sees it spin. Coming to it (book) tells whether the next spin costs gems.
            server.On<RouletteBookReq>((s, req) => Answers.Msg<RouletteBookAns>(new { useGem = s.Account.RouletteDate == DateTime.UtcNow.Date }));
            server.On<RouletteReq>((s, req) =>
            {
                Account a = s.Account;
                if (!req.useGem && a.RouletteDate == DateTime.UtcNow.Date) return Answers.Msg<RouletteAns>(new { errorCode = NotEnough(Store.Gem) });
                if (!req.useGem) a.RouletteDate = DateTime.UtcNow.Date;
                if (req.useGem && !Store.Pay(a, Store.Gem, RouletteGem)) return Answers.Msg<RouletteAns>(new { errorCode = NotEnough(Store.Gem) });
                uint slot = (uint)Random.Shared.Next(Store.Start["roulette"].Length);
                ItemInfo item = Store.Gain(a.Selected, Store.Start["roulette"][slot][0], Store.Start["roulette"][slot][1]);
                ToRoom(s, "ROULETTE_NOTI", Answers.Msg<RouletteNoti>(new { itemInfo = item, objectId = a.Selected.Csn, posIndex = slot }));
                return Answers.Msg<RouletteAns>(new { itemInfo = item, posIndex = slot, rest = Store.Rest(a, Store.Gem) });
            });
            // The daily dungeon and the labyrinth: a floor for each of their stages in StageTable, the player on the floor
            // after the last it cleared (EndFloor; the labyrinth's floors open up to it), with its points; a daily dungeon's retry (gems, three a character a day) plays
            // the last cleared floor again.
            server.On<DailyDungeonInfoReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                DailyDungeonDay(c);
                if (req.rerun && c.DailyReruns >= 3) return Answers.Msg<DailyDungeonInfoAns>(new { errorCode = ErrorCode.ERROR_DAILY_DUNGEON_RETRY_COUNT_EXPIRED });
                if (req.rerun && !Store.Pay(s.Account, Store.Gem, RerunGem)) return Answers.Msg<DailyDungeonInfoAns>(new { errorCode = NotEnough(Store.Gem) });
                if (req.rerun) { c.DailyReruns++; c.DailyFloor = Math.Max(1, c.DailyFloor - 1); }
                return Answers.Msg<DailyDungeonInfoAns>(new
                {
                    floorInfos = Data.Rows("StageTable").Where(r => r.Type == 11).Select(r => new { stageIndex = r.U("stageIndex"), infoRewards = new[] { Store.Gold } }).ToList(),
                    nextFloor = c.DailyFloor, isRerun = req.rerun, rerunCount = c.DailyReruns, rerunMax = 3, restGem = Store.Rest(s.Account, Store.Gem), seasonId = 1, seasonRemainSec = UntilReset(true),
                    nextSeasonRestTime = UntilReset(true), typeRemainSec = UntilReset(false), todayMaxPoint = DailyMaxPoint, todayPoint = c.DailyPoint, dungeonType = DungeonType,
                });
            });
            // Its held floor's fairy dust gathered (Gather); a reap moves the stock into the rune material and answers its count.
            server.On<LabyrinthInfoReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                Gather(c);
                uint rest = req.reap ? Store.Give(c, RuneDust, c.DustStock).stackCount : 0;
                if (req.reap) c.DustStock = 0;
                return Answers.Msg<LabyrinthInfoAns>(new
                {
                    attackableFloorInfos = Data.Rows("StageTable").Where(r => r.Type == 12).Select((r, i) => new
                    {
                        floor = i + 1, stageIndex = r.U("stageIndex"), isOccupyable = true, firstClearRewardType = Store.Gold, firstClearRewardCount = 1000,
                        secondClearRewardType = Store.Gold, secondClearRewardCount = 500, fairyDustGenRate = DustRate,
                    }).Where(f => f.floor <= c.LabyrinthFloor).ToList(),
                    curFloor = c.LabyrinthFloor, occupyFloor = c.HeldFloor, fairyDustGenRate = c.HeldFloor == 0 ? 0 : DustRate, fairyDustStock = c.DustStock,
                    fairyDustStorageCapacity = DustCapacity, restFairyDust = rest, seasonId = 1, seasonRemainSec = UntilReset(true), nextSeasonRestTime = UntilReset(true),
                });
            });
            // A guild's tower: its floors shown to its members, who give the items of a level's cost
            // (GuildTowerUpgradeCost) until it is paid and the floor goes a level up, and who mend a broken floor (for gems, or free: each character's
            // free repairs counted a day, as its entries are, and answered in the info).
            server.On<GuildTowerInfoReq>((s, req) =>
            {
                if (s.Account.Guild == null) return Answers.Msg<GuildTowerInfoAns>(new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
                uint rest = TowerRest(s.Account.Selected);   // the day's entries and free repairs (DailyDungeonDay) first
                return Answers.Msg<GuildTowerInfoAns>(new { guildTowerInfos = s.Account.Guild.Towers, seasonId = 1, towerRestPlayCount = rest, towerPlayGemCost = rest > 0 ? 0 : TowerGem, towerRecoverCount = s.Account.Selected.TowerRepairs });
            });
            server.On<UpgradeGuildTowerReq>((s, req) =>
            {
                GuildTowerInfo t = s.Account.Guild?.Towers.FirstOrDefault(x => x.floor == req.floor);
                TableRow cost = Data.Rows("GuildTowerUpgradeCost").FirstOrDefault(r => t != null && r.U("level") == t.level);
                var mats = new[] { (req.mat1, req.mat1Count), (req.mat2, req.mat2Count), (req.mat3, req.mat3Count) };
                if (cost == null || t.level != req.level || mats.Any(m => m.Item2 != 0 && (Store.Item(s.Account.Selected, m.Item1)?.stackCount ?? 0) < m.Item2))
                    return Answers.Msg<UpgradeGuildTowerAns>(new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
                foreach (var m in mats.Where(m => m.Item2 != 0)) Store.Item(s.Account.Selected, m.Item1).stackCount -= m.Item2;
                t.mat1Cnt += req.mat1Count; t.mat2Cnt += req.mat2Count; t.mat3Cnt += req.mat3Count;
                s.Account.Selected.Given += req.mat1Count + req.mat2Count + req.mat3Count;
                if (t.mat1Cnt >= cost.U("itemType1_Count") && t.mat2Cnt >= cost.U("itemType2_Count") && t.mat3Cnt >= cost.U("itemType3_Count"))
                {
                    t.level++;
                    t.mat1Cnt = t.mat2Cnt = t.mat3Cnt = 0;
                }
                return Answers.Msg<UpgradeGuildTowerAns>(new
                {
                    t.level, restItemInfos = mats.Where(m => m.Item2 != 0).Select(m => Store.Item(s.Account.Selected, m.Item1)).ToList(),
                });
            });
            server.On<RepairGuildTowerReq>((s, req) =>
            {
                GuildTowerInfo t = s.Account.Guild?.Towers.FirstOrDefault(x => x.floor == req.floor);
                TableRow cost = Data.Rows("GuildTowerUpgradeCost").FirstOrDefault(r => t != null && r.U("level") == t.level);
                if (cost == null || t.status != 2 || (req.useGem && !Store.Pay(s.Account, Store.Gem, cost.U("repair_sol"))))
                    return Answers.Msg<RepairGuildTowerAns>(new { errorCode = req.useGem ? ErrorCode.COMMON_NOT_ENOUGH_GEM : ErrorCode.COMMON_NOT_EXISTED_IN_DB });
                if (req.useGem) t.gemRecoverCount++;
                else { t.towerRecoverCount++; DailyDungeonDay(s.Account.Selected); s.Account.Selected.TowerRepairs++; }
                t.status = 0;
                t.hp = 0;   // undamaged again, as a new floor
                return Answers.Msg<RepairGuildTowerAns>(new
                {
                    t.gemRecoverCount, t.towerRecoverCount, t.status, resultLevel = t.level, restGem = Store.Rest(s.Account, Store.Gem),
                });
            });
            // The same reward tiers for every ranking: the first, the top ten, everyone.
            server.On<RankRewardListReq>((s, req) =>
            {
                var ans = Answers.Msg<RankRewardListAns>();
                Answers.Set(ans.rewards, new
                {
                    rewards = new[]
                    {
                        new { percent = false, rankMax = 1u, rewardItem = new[] { Store.NewItem(Store.Gem, 100) } },
                        new { percent = false, rankMax = 10u, rewardItem = new[] { Store.NewItem(Store.Gem, 50) } },
                        new { percent = true, rankMax = 100u, rewardItem = new[] { Store.NewItem(Store.Gold, 1000) } },
                    },
                });
                return ans;
            });
            // Level-up blessings open with the blessing package (a store purchase, paid only as the store's receipt says): each
            // reward is taken once, at its level or above, and comes by mail.
            server.On<LevelupBlessRewardListReq>((s, req) => Answers.Msg<LevelupBlessRewardListAns>(new { buyItem = s.Account.Selected.Blessed, rewards = Blessings(s.Account.Selected) }));
            server.On<LevelupBlessRewardReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                if (!c.Blessed || !BlessLevels.Contains(req.level) || req.level > c.Level || !c.BlessTaken.Add(req.level))
                    return Answers.Msg<LevelupBlessRewardAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                Post(s.Account, new Mail { MailNo = Store.NextId(), ItemType = Store.Gem, Count = BlessGems, Type = MailInfo.MailType.MT_LEVELUP_BLESS });
                return Answers.Msg<LevelupBlessRewardAns>(new { buyItem = true, rewards = Blessings(c) });
            });
            // A started game is playing at once; the players are this player alone, and in an AI match an avatar of
            // the player's character at the difficulty asked, on the red team (whose match has no one else to notify).
            server.On<StartGameReq>((s, req) =>
            {
                Account a = s.Account;
                var avatars = new List<CharacterTotalInfo>();
                if (s.RoomType == RoomType.PVP_Avatar) avatars.Add(Total(a, a.Selected));
                avatars.ForEach(x => x.instanceInfo.objectId = Store.NextId());
                s.Avatars = avatars;
                if (s.RoomType == RoomType.DEATHMATCH || avatars.Count > 0) DeathMatch(s, req.timer);   // an AI match plays as a death match
                // A boss raid's start goes to the room's other players (its host has the answer), with each one's energy.
                var room = InRoom(s.Room).Select(o => o.Account).ToList();
                // A crack's entry is taken at its start too, from each player; with one short of it the crack starts not.
                if (s.RoomType == RoomType.Crack && room.Any(x => Store.Rest(x, Store.Energy) < CrackEnergy)) return Answers.Msg<StartGameAns>(new { errorCode = ErrorCode.COMMON_NOT_ENOUGH_ENERGY });
                OpenRaids.Remove(s.Room);
                OpenLadders.Remove(s.Room);
                if (s.RoomType == RoomType.BOSSRAID) room.ForEach(x => Store.Pay(x, Store.Energy, RaidEnergy));   // each player's entry
                if (s.RoomType == RoomType.Crack) room.ForEach(x => Store.Pay(x, Store.Energy, CrackEnergy));
                if (s.RoomType == RoomType.BOSSRAID) ToRoom(s, "START_GAME_NOTI", Answers.Msg<StartGameNoti>(new
                {
                    success = true, req.timer, objectIds = room.Select(x => x.Selected.Csn).ToList(), isRedTeam = room.Select(x => false).ToList(), options = s.Options,
                    restItems = room.Select(x => new { csn = x.Selected.Csn, restEnergy = Store.Rest(x, Store.Energy) }).ToList(),
                }));
                var started = Answers.Msg<StartGameNoti>(new
                {
                    success = true, req.timer, objectIds = new[] { a.Selected.Csn }, isRedTeam = new[] { false },
                    restItems = room.Select(x => new { csn = x.Selected.Csn, restEnergy = Store.Rest(x, Store.Energy) }).ToList(),   // (a crack's players read theirs)
                });
                if (s.RoomType == RoomType.ONE_TO_ONE)
                {
                    SoloHosts[s.Room] = s;
                    SoloMatch(s);
                }
                if (avatars.Count == 0 && s.RoomType != RoomType.BOSSRAID)
                {
                    // (a one-on-one's or a death match's host has its answer, or DeathMatch's notice: the notice is its guest's start, and
                    // a friendly room's client, or a death match's host after its countdown, starts again on it)
                    if (s.RoomType != RoomType.ONE_TO_ONE && s.RoomType != RoomType.DEATHMATCH) s.SendAfter("START_GAME_NOTI", started);
                    if (s.RoomType != RoomType.DEATHMATCH) ToRoom(s, "START_GAME_NOTI", started);   // and the room's other players (a death match's, by DeathMatch)
                }
                return Answers.Msg<StartGameAns>(new
                {
                    req.timer, objectIds = new[] { a.Selected.Csn }, avatars, avatarGrades = avatars.Select(x => s.AvatarGrade).ToList(),
                    isRedTeam = new[] { avatars.Count > 0 },   // by player, and in an AI match by avatar too: its one avatar
                    restEnergy = Store.Rest(a, Store.Energy),
                });
            });
            // A player's readiness is kept (EnterRoomAns.ready for who joins later) and told to the room's others (a one-on-one's host starts the match on it).
            server.On<ReadyGameReq>((s, req) =>
            {
                s.Ready = req.ready;
                ToRoom(s, "READY_GAME_NOTI", Answers.Msg<ReadyGameNoti>(new { objectId = s.Account.Selected.Csn, req.ready }));
                return Answers.Msg<ReadyGameAns>(new { req.ready });
            });
            // The host's room options (a boss raid's skip_intro) are told to the room's others and sent again with the start.
            server.On<ChangeOptionReq>((s, req) =>
            {
                s.Options = req.options;
                ToRoom(s, "GAME_CHANGE_OPTION_NOTI", req);
                return Answers.Msg<ChangeOptionAns>();
            });
            // A result's close that stays (ChangeRoomReq, e.g. the guild ladder's) goes back to the room: the player's room again,
            // waiting, with its players (this player first) and their records, a guild ladder room's by guild (GuildTeam); its host
            // stays the first of the room.
            server.On<ChangeRoomReq>((s, req) =>
            {
                var room = InRoom(s.Room).OrderBy(o => o != s).ToList();
                var players = room.Select(o => Total(o.Account, o.Account.Selected)).ToList();
                return Answers.Msg<ChangeRoomAns>(new
                {
                    ans = Answers.Msg<EnterRoomAns>(new
                    {
                        type = s.RoomType, roomNo = s.RoomNo, roomState = RoomState.WAITING, hostObjectId = InRoom(s.Room)[0].Account.Selected.Csn, players, teamId = room.Select(o => GuildRooms.Contains(s.Room) ? GuildTeam(s.Room, o) : 1u).ToList(),
                        ready = room.Select(o => o.Ready).ToList(), deathMatchRecs = room.Select(o => RoomRecord(s.Room, s.RoomType, o.Account.Selected)).ToList(),
                    }),
                });
            });
            // The AI matches (easy, normal, hard) pay more gems the harder they are, each once a day: one the account has won today shows
            // the time to the daily reset (midnight UTC) instead (AIRest); the guild ladder is open until its daily reset.
            server.On<DeathMatchTimeReq>((s, req) => Answers.Msg<DeathMatchTimeAns>(new
            {
                dmAvatarRestTime = AIGems.Select((g, d) => AIRest(s.Account, (uint)d)).ToList(), dmAvatarGemReward = AIGems, dmGuildLadderOpen = true, dmGuildLadderPointMultiplier = 1f, dmGuildLadderRestTime = UntilReset(false),
            }));
            // Solo match requests are paired: the first waits in its room; the next is matched with it, and both are told
            // the waiting player's room, the match's (its player the host, the other joins it). A wait ends when its player
            // leaves that room.
            server.On<SoloMatchReq>((s, req) =>
            {
                Session host = _soloWaiting;
                if (host == null || host == s || host.Closed || host.Room != _soloWaitingRoom)
                {
                    _soloWaiting = s;
                    _soloWaitingRoom = s.Room;
                    return Answers.Msg<SoloMatchAns>();
                }
                _soloWaiting = null;
                var noti = Answers.Msg<SoloMatchNoti>(new { roomNo = host.Room });
                host.Send(MessageId.SOLO_MATCH_NOTI, noti);
                s.SendAfter("SOLO_MATCH_NOTI", noti);
                return Answers.Msg<SoloMatchAns>();
            });
            // A win streak a one-on-one ended (SoloRecord) is kept for its price: the gems are paid and the streak is
            // the player's again, once; a price other than the streak's is refused.
            server.On<KeepStreakReq>((s, req) =>
            {
                uint csn = s.Account.Selected.Csn;
                if (!BrokenStreaks.TryGetValue(csn, out uint streak) || req.gemPrice != streak * KeepStreakGem)
                    return Answers.Msg<KeepStreakAns>(new { errorCode = ErrorCode.INVALID_REQUEST });
                if (!Store.Pay(s.Account, Store.Gem, req.gemPrice)) return Answers.Msg<KeepStreakAns>(new { errorCode = ErrorCode.Game__LADDER_HAS_NOT_ENOUGH_GEM });
                BrokenStreaks.Remove(csn);
                SoloStreaks[csn] = streak;
                return Answers.Msg<KeepStreakAns>(new { streak });
            });
            // A guild ladder room's host's guild match request searches for another guild's guild ladder room whose host searches too,
            // not started: both rooms' players are told that room's number; the asker's room's players move into it (the red side there).
            // With none, this room waits for one (GuildSearches) until the request's waitSec ends.
            server.On<GuildMatchReq>((s, req) =>
            {
                uint match = GuildSearches.FirstOrDefault(x => x.Value > DateTime.UtcNow && RoomGuilds[x.Key] != s.Account.Guild && !DeathMatches.Contains(x.Key) && InRoom(x.Key).Count > 0).Key;
                if (match == 0) GuildSearches[s.Room] = DateTime.UtcNow.AddSeconds(req.waitSec);
                else
                {
                    GuildSearches.Remove(match);
                    foreach (Session o in InRoom(s.Room).Concat(InRoom(match))) o.Send(MessageId.GUILD_MATCH_NOTI, Answers.Msg<GuildMatchNoti>(new { roomNo = match }));
                }
                return null;
            });
            server.On<HiveSelectedCharInfoReq>((s, req) =>
            {
                Account a = Store.Accounts.FirstOrDefault(x => x.Id == req.id);
                Character c = a?.Selected ?? a?.Chars.FirstOrDefault();
                return Answers.Msg<HiveSelectedCharInfoAns>(new
                {
                    charCount = a?.Chars.Count ?? 0, charName = c?.Name, classType = c?.ClassType, level = c?.Level,
                    gold = a == null ? 0 : Store.Rest(a, Store.Gold), gem = a == null ? 0 : Store.Rest(a, Store.Gem),
                });
            });
            server.On<AchivListReq>((s, req) => Answers.Msg<AchivListAns>(new
            {
                achivInfos = Data.Rows("achievements").Select(x => Goal(s.Account, x, AchivKey(x))).ToList(),
                missionInfos = Data.Rows("missions").Select(x => Goal(s.Account, x, MissionKey(x))).ToList(),
            }));
            server.On<AchivRewardReq>((s, req) => Reward(s, Data.Rows("achievements")
                .FirstOrDefault(x => x.U("type") == req.achivType && x.U("level") == req.achivLevel), "a" + req.achivType + "." + req.achivLevel, Answers.Msg<AchivRewardAns>()));
            server.On<MissionRewardReq>((s, req) => Reward(s, Data.Rows("missions")
                .FirstOrDefault(x => x.U("missionId") == req.missionId), "m" + req.missionId, Answers.Msg<MissionRewardAns>()));
            return server;
        }

        /// <summary>How far the account is towards an achievement or mission: "what" names the count (level, stages, friends).</summary>
        static uint Progress(Account a, TableRow goal)
        {
            Character c = a.Selected;
            switch (goal.Json.GetProperty("what").GetString())
            {
                case "level": return c?.Level ?? 0;
                case "stages": return (uint)(c?.Stages.Count ?? 0);
                default: return (uint)a.Friends.Count;
            }
        }

        /// <summary>An achievement's or a mission's key in the account's rewards taken (Account.Rewarded).</summary>
        static string AchivKey(TableRow x) { return "a" + x.U("type") + "." + x.U("level"); }
        static string MissionKey(TableRow x) { return "m" + x.U("missionId"); }

        /// <summary>The achievements and missions reached and not yet rewarded, as AchivListReq lists them.</summary>
        static object RewardCounts(Account a)
        {
            return new
            {
                achivRewardCount = Data.Rows("achievements").Count(x => Progress(a, x) >= x.U("goalPoint") && !a.Rewarded.Contains(AchivKey(x))),
                missionRewardCount = Data.Rows("missions").Count(x => Progress(a, x) >= x.U("goalPoint") && !a.Rewarded.Contains(MissionKey(x))),
            };
        }

        static object Goal(Account a, TableRow x, string key)
        {
            return new
            {
                type = x.U("type"), level = x.U("level"), missionId = x.U("missionId"), achivType = x.U("achivType"),
                curPoint = Math.Min(Progress(a, x), x.U("goalPoint")), goalPoint = x.U("goalPoint"), rewarded = a.Rewarded.Contains(key),
                rewardItemInfo = Store.NewItem(x.U("rewardItemType"), x.U("rewardCount")),
            };
        }

        static object Reward(Session s, TableRow x, string key, object ans)
        {
            Account a = s.Account;
            if (x == null || a.Rewarded.Contains(key) || Progress(a, x) < x.U("goalPoint"))
                return Answers.Set(ans, new { errorCode = ErrorCode.INVALID_REQUEST });
            a.Rewarded.Add(key);
            ItemInfo item = Store.Gain(a.Selected, x.U("rewardItemType"), x.U("rewardCount"));
            s.SendAfter("ACHIV_NOTI", Answers.Msg<AchivNoti>(RewardCounts(a)));   // the badge and the tabs drop at once
            return Answers.Set(ans, new { itemInfo = item, rewardItemInfo = item, items = new[] { item } });
        }

        /// <summary>
        /// A shop's list kept for the character: drawn anew from the recipes (in a random order, each once, up to slots of them) when
        /// asked, when it has none, or an hour after it was drawn. Answers the seconds it has left.
        /// </summary>
        static uint ShopList(List<uint> list, ref DateTime made, IEnumerable<TableRow> recipes, int slots, bool anew)
        {
            if (anew || list.Count == 0 || DateTime.UtcNow - made >= TimeSpan.FromHours(1))
            {
                list.Clear();
                list.AddRange(recipes.Select(r => r.U("itemType")).OrderBy(t => Random.Shared.Next()).Take(slots));
                made = DateTime.UtcNow;
            }
            return (uint)Math.Max(0, 3600 - (DateTime.UtcNow - made).TotalSeconds);
        }

        static IEnumerable<TableRow> Recipes()
        {
            return Data.Rows("ItemDataTable").Where(r => Data.Equipment(r.U("itemType")));
        }

        static readonly HashSet<uint> GuildRooms = new HashSet<uint>();   // the guild ladder's rooms (EnterRoom)
        static readonly Dictionary<uint, Guild> RoomGuilds = new Dictionary<uint, Guild>();   // a guild ladder room -> the guild that made it (EnterRoom)
        static readonly Dictionary<uint, DateTime> GuildSearches = new Dictionary<uint, DateTime>();   // a guild ladder room whose host searches for a match -> its search's end (GuildMatchReq)
        static readonly HashSet<uint> OpenLadders = new HashSet<uint>();   // the rooms a ladder's "Find a match" made, not yet started (EnterRoom, StartGameReq)
        static readonly HashSet<uint> FriendlyRooms = new HashSet<uint>();   // the rooms a friendly match's request made (EnterRoom): no tickets, ladder points or streaks
        static readonly HashSet<uint> OpenRaids = new HashSet<uint>();   // the public boss raid rooms not yet started (EnterRoom, StartGameReq)
        static readonly HashSet<uint> DeathMatches = new HashSet<uint>();   // the rooms whose death match has begun (under Store.Lock, as the handlers)
        static readonly uint[] AIGems = { 1, 2, 3 };   // an AI match's gems for a win, by its difficulty (easy, normal, hard)

        /// <summary>A guild ladder room's team of one of its players: the guild that made the room blue (3), another guild red (2).</summary>
        static uint GuildTeam(uint room, Session o) { return o.Account.Guild == RoomGuilds[room] ? 3u : 2u; }

        /// <summary>The seconds until an AI match difficulty pays its gems again: none if the account has not won it today, else to the daily reset.</summary>
        static uint AIRest(Account a, uint difficulty)
        {
            return a.AIWins[difficulty] == DateTime.UtcNow.Date ? UntilReset(false) : 0;
        }

        /// <summary>
        /// A character's record in a ladder (the personal ladder's or the one-on-one's lobby, EnterRoom): its points in the ladder's ranking, its ladder
        /// matches' kills and deaths (DeathMatch, SoloRecord; the season's are the accumulated: the ladder's season, counted down by the week, never
        /// ends here), its grade as their results give it (1; none before one) and its rank by those points (LadderRank).
        /// </summary>
        static object LadderRecord(Character c, uint kind)
        {
            uint grade = LadderGrade(c, kind);
            var kd = c.Ladder.GetValueOrDefault(kind);
            return new
            {
                seasonPoint = c.RankPoints.GetValueOrDefault(kind), seasonKill = kd.Kills, seasonDeath = kd.Deaths, accumKill = kd.Kills, accumDeath = kd.Deaths,
                seasonGrade = grade, accumMaxGrade = grade, seasonRank = LadderRank(c, kind),
            };
        }

        /// <summary>A character's record in a room (EnterRoom, ChangeRoomReq): its points in the room's ladder (a one-on-one's RT_1ON1; a guild ladder
        /// room's RT_GUILD_DEATH, any other's RT_DEATH, as DeathMatch counts them) and its grade there as LadderRecord gives it.</summary>
        static object RoomRecord(uint room, RoomType type, Character c)
        {
            uint kind = (uint)(type == RoomType.ONE_TO_ONE ? RankType.RT_1ON1 : GuildRooms.Contains(room) ? RankType.RT_GUILD_DEATH : RankType.RT_DEATH);
            return new { objectId = c.Csn, ladderGrade = LadderGrade(c, kind), ladderPoint = c.RankPoints.GetValueOrDefault(kind) };
        }

        /// <summary>A character's grade in a ladder, as its matches' results give it: 1 after one, none before.</summary>
        public static uint LadderGrade(Character c, uint kind) { return c.Ladder.ContainsKey(kind) ? 1u : 0u; }

        /// <summary>A character's place in a ladder's ranking, from 1: every character by its points there, then by csn (as RankRangeReq ranks them).</summary>
        static uint LadderRank(Character c, uint kind)
        {
            return (uint)Store.Accounts.SelectMany(a => a.Chars).OrderByDescending(x => x.RankPoints.GetValueOrDefault(kind)).ThenBy(x => x.Csn).ToList().IndexOf(c) + 1;
        }

        /// <summary>
        /// A death-match room's start: the host's timed start begins the client's countdown (the room's startCountDownSec, EnterRoom's
        /// deathMatchContext), after which a host whose room has both sides starts without a timer, which begins the match at once;
        /// else the timed start begins it when the room's wait for it ends (the countdown and 2.5 s, DeathMatchRoomController.processCountDown).
        /// The room's players get the start (START_GAME_NOTI; an untimed start's host has its answer) and the teams
        /// (DEATH_MATCH_INFO_NOTI, each side's players); the match lasts start.json's "deathMatch" seconds
        /// (SERVERS_DEATHMATCH_SEC), the time left told each second (TIME_SYNC_NOTI), and ends with DEATH_MATCH_END_NOTI to
        /// those still in the room. A guild ladder room's players are by guild (GuildTeam); any other's take sides in turn,
        /// blue first (START_GAME_NOTI's isRedTeam). The scores are each side's kills (Hit): the side with more wins, 20 ladder
        /// points each, a draw 10 (kept in the character's ranking of its ladder, RT_DEATH or RT_GUILD_DEATH, with its kills and deaths: LadderRecord, its win or loss;
        /// the end's records give each player's rank there, LadderRank). An AI match plays as one, its player's avatars (StartGameReq) the red side, for no ladder points (as a friendly room's);
        /// its player's win pays the gems of the difficulty asked (EnterRoom's avatarDifficulty) as its winRewards, once a day (AIRest).
        /// </summary>
        static async void DeathMatch(Session host, bool timer)
        {
            uint room = host.Room;
            await System.Threading.Tasks.Task.Delay(timer ? 12500 : 0);   // EnterRoom's startCountDownSec and the 2.5 s
            List<Session> players;
            Fight fight;
            lock (Store.Lock)
            {
                if (host.Room != room || !DeathMatches.Add(room)) return;
                players = InRoom(room);
                fight = StartFight(room, players, i => GuildRooms.Contains(room) ? GuildTeam(room, players[i]) == 2 : i % 2 == 1);
                foreach (uint avatar in host.Avatars.Select(x => x.instanceInfo.objectId))   // an AI match's avatars: the red side, at full HP
                {
                    fight.Red.Add(avatar);
                    FloorMobs[room][avatar] = PlayerHp;
                }
            }
            uint[] ids = players.Select(o => o.Account.Selected.Csn).Concat(host.Avatars.Select(x => x.instanceInfo.objectId)).ToArray();
            Func<bool, object> side = red => new { userInfos = ids.Where(id => fight.Red.Contains(id) == red).Select(id => new { objectId = id }).ToList() };
            foreach (Session o in players)
            {
                if (timer || o != host) o.Send(MessageId.START_GAME_NOTI, Answers.Msg<StartGameNoti>(new { success = true, objectIds = ids, isRedTeam = ids.Select(id => fight.Red.Contains(id)).ToList() }));
                o.Send(MessageId.DEATH_MATCH_INFO_NOTI, Answers.Msg<DeathMatchInfoNoti>(new { blueTeam = side(false), redTeam = side(true) }));
            }
            await Clock(room, () => true);
            DeathMatchEndNoti.Winner winner;
            Func<uint, uint> points = null;
            uint kind = (uint)(GuildRooms.Contains(room) ? RankType.RT_GUILD_DEATH : RankType.RT_DEATH);   // the ladder's ranking the points go to
            var gems = new List<ItemInfo>();
            var ranks = new Dictionary<uint, uint>();   // each player's rank in the ladder's ranking after the match (LadderRank)
            lock (Store.Lock)
            {
                DeathMatches.Remove(room);
                EndFight(room, fight);
                uint blue = fight.Side(false), red = fight.Side(true);
                winner = blue > red ? DeathMatchEndNoti.Winner.WIN_BLUE : red > blue ? DeathMatchEndNoti.Winner.WIN_RED : DeathMatchEndNoti.Winner.Draw;
                points = id => host.Avatars.Count > 0 || FriendlyRooms.Contains(room) ? 0u : winner == DeathMatchEndNoti.Winner.Draw ? 10u : winner == (fight.Red.Contains(id) ? DeathMatchEndNoti.Winner.WIN_RED : DeathMatchEndNoti.Winner.WIN_BLUE) ? 20u : 0u;
                foreach (Character c in players.Select(o => o.Account.Selected)) c.RankPoints[kind] = c.RankPoints.GetValueOrDefault(kind) + points(c.Csn);
                foreach (Character c in players.Select(o => o.Account.Selected))
                {
                    ranks[c.Csn] = LadderRank(c, kind);
                    if (host.Avatars.Count > 0 || FriendlyRooms.Contains(room)) continue;   // a ladder's match keeps its kills and deaths, an AI match or a friendly room's not
                    var had = c.Ladder.GetValueOrDefault(kind);
                    bool won = winner == (fight.Red.Contains(c.Csn) ? DeathMatchEndNoti.Winner.WIN_RED : DeathMatchEndNoti.Winner.WIN_BLUE);
                    c.Ladder[kind] = (had.Kills + Fight.Of(fight.Kills, c.Csn), had.Deaths + Fight.Of(fight.Deaths, c.Csn), had.Wins + (won ? 1u : 0), had.Losses + (won || winner == DeathMatchEndNoti.Winner.Draw ? 0u : 1));
                }
                Account a = host.Account;
                uint grade = host.AvatarGrade;
                if (host.Avatars.Count > 0 && grade < AIGems.Length && AIRest(a, grade) == 0 && InRoom(room).Contains(host)   // its player still in it
                    && winner == (fight.Red.Contains(a.Selected.Csn) ? DeathMatchEndNoti.Winner.WIN_RED : DeathMatchEndNoti.Winner.WIN_BLUE))
                {
                    a.AIWins[grade] = DateTime.UtcNow.Date;
                    gems.Add(Store.Gain(a.Selected, Store.Gem, AIGems[grade]));
                }
            }
            var end = Answers.Msg<DeathMatchEndNoti>(new
            {
                winner, winRewards = gems,
                pointInfos = ids.Select(id => new { objectId = id, winLosePoint = points(id), totalPoint = points(id) }).ToList(),
                deathMatchRecs = ids.Select(id => new
                {
                    objectId = id, kill = Fight.Of(fight.Kills, id), death = Fight.Of(fight.Deaths, id), ladderGrade = 1, ladderPoint = players.FirstOrDefault(o => o.Account.Selected.Csn == id)?.Account.Selected.RankPoints.GetValueOrDefault(kind) ?? 0, nextLadderGradePoint = 1000,
                    ladderRank = ranks.GetValueOrDefault(id),
                }).ToList(),
            });
            foreach (Session o in players.Where(o => o.Room == room && !o.Closed)) o.Send(MessageId.DEATH_MATCH_END_NOTI, end);
        }

        static readonly Dictionary<uint, Dictionary<uint, uint>> FloorMobs = new Dictionary<uint, Dictionary<uint, uint>>();   // a floor's room -> its mobs' HP left

        /// <summary>
        /// A daily dungeon's, labyrinth's, tower's or crack's floor: the mobs of its stage (Data/mobs.json) appear in front of the player once its scene
        /// has loaded (SPAWN_OBJECT_NOTI, their HP from the data).
        /// </summary>
        static void Floor(Session s)
        {
            var mobs = Data.Mobs(s.StageIndex).Select(m => new { objectType = m.mobIndex, objectId = Store.NextId(), m.level, m.hp, maxHp = m.hp, pos = new { x = 0, z = 30 } }).ToList();
            FloorMobs[s.Room] = mobs.ToDictionary(m => m.objectId, m => m.hp);
            s.SendAfter("SPAWN_OBJECT_NOTI", Answers.Msg<SpawnObjectNoti>(new { objects = mobs }));
        }

        /// <summary>
        /// A hit on a floor's mobs, a raid's boss or a PvP room's players of the other side, by a plain rule (no stats computed): each target
        /// hit loses ten HP a level of the player (DAMAGE_NOTI, dead at none left; a raid's or PvP room's to all its players, a raid's
        /// with the hitter's points, the damage it has done, a PvP room's with its rage gauge; an AI match's avatar's hits, which its player's client sends, its own). A player's death is the hitter's kill (Kill); when none of the floor's
        /// mobs is left, the floor is cleared (EndFloor), or the raid (RaidCleared).
        /// </summary>
        static void Hit(Session s, HitReq req)
        {
            if (!FloorMobs.TryGetValue(s.Room, out Dictionary<uint, uint> mobs)) return;
            uint me = s.Avatars.Any(x => x.instanceInfo.objectId == req.objectId) ? req.objectId : s.Account.Selected.Csn, damage = 10 * s.Account.Selected.Level, point = 0;   // an AI match's avatar hits as its player does
            Fights.TryGetValue(s.Room, out Fight fight);
            bool raid = RaidPoints.TryGetValue(s.Room, out Dictionary<uint, uint> points);
            var targets = req.targets.Where(t => t.objectId != me && mobs.TryGetValue(t.objectId, out uint hp) && hp > 0
                && (fight == null || fight.Red.Contains(t.objectId) != fight.Red.Contains(me))).Select(t =>
            {
                uint hp = mobs[t.objectId] -= Math.Min(mobs[t.objectId], damage);
                return new { t.objectId, hpDelta = -(int)damage, resultHp = hp, dead = hp == 0, t.attackRotation, t.critical, t.pos };
            }).ToList();
            if (targets.Count == 0) return;
            if (raid) point = points[me] = (points.TryGetValue(me, out uint had) ? had : 0) + damage * (uint)targets.Count;
            float rage = fight == null ? 0 : Math.Min(fight.Rages[me] = Fight.Of(fight.Rages, me) + 1, RageHits) / (float)RageHits;
            var noti = Answers.Msg<DamageNoti>(new { req.objectId, req.skillIndex, req.comboIndex, req.hitDetectIndex, attackPos = req.attackerPos, bossRaidPoint = point, rageGauge = rage, targets });
            s.SendAfter("DAMAGE_NOTI", noti);
            if (raid || fight != null) ToRoom(s, "DAMAGE_NOTI", noti);
            if (fight != null)
            {
                foreach (var t in targets.Where(t => t.dead)) Kill(s, fight, me, t.objectId);
                return;
            }
            if (mobs.Values.Any(hp => hp > 0)) return;
            FloorMobs.Remove(s.Room);
            if (raid) RaidCleared(s);
            else EndFloor(s, true);
        }

        /// <summary>A PvP room's match: its red side, and each player's kills, deaths and hits landed since its last rage (their HP in FloorMobs while it plays).</summary>
        class Fight
        {
            public HashSet<uint> Red = new HashSet<uint>();
            public Dictionary<uint, uint> Kills = new Dictionary<uint, uint>(), Deaths = new Dictionary<uint, uint>(), Rages = new Dictionary<uint, uint>();
            public DateTime End;   // its clock's end (Clock)
            public static uint Of(Dictionary<uint, uint> counts, uint id) { return counts.TryGetValue(id, out uint n) ? n : 0; }
            /// <summary>A side's kills.</summary>
            public uint Side(bool red) { return (uint)Kills.Where(k => Red.Contains(k.Key) == red).Sum(k => k.Value); }
        }

        static readonly Dictionary<uint, Fight> Fights = new Dictionary<uint, Fight>();   // a PvP room -> its match, while it plays
        const uint PlayerHp = 1000;   // a player's HP in a room (CharacterInstanceInfo), and again at a resurrection
        const uint RageHits = 24;   // the hits landed that fill a PvP player's rage gauge (the client's _rageModeEnterReqComboCnt)
        const int ResurrectSec = 5;   // a death match's resurrect countdown (EnterRoom's resurrectTimeSec)

        /// <summary>A PvP match begins: its players at full HP, those the red side names on it.</summary>
        static Fight StartFight(uint room, List<Session> players, Func<int, bool> red)
        {
            var fight = new Fight();
            for (int i = 0; i < players.Count; i++) if (red(i)) fight.Red.Add(players[i].Account.Selected.Csn);
            FloorMobs[room] = players.ToDictionary(o => o.Account.Selected.Csn, o => PlayerHp);
            return Fights[room] = fight;
        }

        /// <summary>A PvP match's end: its fight and HP let go; false if it had already ended.</summary>
        static bool EndFight(uint room, Fight fight)
        {
            if (!Fights.TryGetValue(room, out Fight f) || f != fight) return false;
            Fights.Remove(room);
            FloorMobs.Remove(room);
            return true;
        }

        /// <summary>A player at 0 HP died: the hitter's kill, the room told each side's kills (DEATH_MATCH_KILL_NOTI) and each player's
        /// (DEATH_MATCH_INFO_NOTI); the dead comes back (Revive).</summary>
        static void Kill(Session s, Fight fight, uint killer, uint victim)
        {
            fight.Kills[killer] = Fight.Of(fight.Kills, killer) + 1;
            fight.Deaths[victim] = Fight.Of(fight.Deaths, victim) + 1;
            Revive(s.Room, fight, victim, fight.Deaths[victim]);
            var noti = Answers.Msg<DeathMatchKillNoti>(new { blueTeamPoint = fight.Side(false), redTeamPoint = fight.Side(true) });
            s.SendAfter("DEATH_MATCH_KILL_NOTI", noti);
            ToRoom(s, "DEATH_MATCH_KILL_NOTI", noti);
            // Each player's kills and deaths (their HUD's own score, the result's rows) in the match's info again, with each side's kills.
            Func<bool, object> side = red => new
            {
                point = fight.Side(red),
                userInfos = FloorMobs[s.Room].Keys.Where(id => fight.Red.Contains(id) == red).Select(id => new
                {
                    objectId = id, killCount = Fight.Of(fight.Kills, id), deathCount = Fight.Of(fight.Deaths, id), point = Fight.Of(fight.Kills, id),
                }).ToList(),
            };
            var info = Answers.Msg<DeathMatchInfoNoti>(new { blueTeam = side(false), redTeam = side(true) });
            s.SendAfter("DEATH_MATCH_INFO_NOTI", info);
            ToRoom(s, "DEATH_MATCH_INFO_NOTI", info);
        }

        /// <summary>
        /// A PvP player's death lasts the client's 3 seconds down (TorchPCLocalController's PvP wait) and its resurrect dialog's
        /// countdown (ResurrectSec): then it comes back at full HP (RESURRECT_NOTI to the room), unless the match has ended or
        /// it has bought its way back before (ResurrectReq).
        /// </summary>
        static async void Revive(uint room, Fight fight, uint victim, uint death)
        {
            await System.Threading.Tasks.Task.Delay((3 + ResurrectSec) * 1000);
            List<Session> players;
            lock (Store.Lock)
            {
                if (!Fights.TryGetValue(room, out Fight f) || f != fight || fight.Deaths[victim] != death || FloorMobs[room][victim] > 0) return;
                FloorMobs[room][victim] = PlayerHp;
                players = InRoom(room);
            }
            ResurrectNoti noti = Revived(victim);
            players.ForEach(o => o.Send(MessageId.RESURRECT_NOTI, noti));
        }

        /// <summary>A player back in a PvP match, at full HP where the room's players begin.</summary>
        static ResurrectNoti Revived(uint csn)
        {
            var noti = Answers.Msg<ResurrectNoti>(new { objectId = csn, targetObjectId = csn, resultHp = PlayerHp, resultMp = 100 });
            noti.skillCoolTimeInfo = null;   // no skill's cooldown changes
            return noti;
        }

        /// <summary>A raid's boss has fallen: the raid is cleared (BOSS_RAID_END_NOTI), each player's points the damage it did, highest first,
        /// and kept for its ranking.</summary>
        static void RaidCleared(Session s)
        {
            Dictionary<uint, uint> points = RaidPoints[s.Room];
            RaidBosses.Remove(s.Room);
            RaidPoints.Remove(s.Room);
            var records = InRoom(s.Room).Select(o => new { objectId = o.Account.Selected.Csn, point = Fight.Of(points, o.Account.Selected.Csn) }).OrderByDescending(r => r.point).ToList();
            foreach (Session o in InRoom(s.Room))   // the raid ranking's points (RT_BOSS_RAID_POINT)
                o.Account.Selected.RankPoints[(uint)RankType.RT_BOSS_RAID_POINT] = o.Account.Selected.RankPoints.GetValueOrDefault((uint)RankType.RT_BOSS_RAID_POINT) + Fight.Of(points, o.Account.Selected.Csn);
            // each player's reward, as the boss list shows it, and its points
            var rewards = records.Select(r => new
            {
                baseRewardItems = new[] { Store.Gain(Store.ByCsn(r.objectId), Store.Gold, RaidGold) }, clearPoint = r.point, rankPoint = r.point,
            }).ToList();
            foreach (Session o in InRoom(s.Room))   // each player's own avatarItems
            {
                var end = Answers.Msg<BossRaidEndNoti>(new { records, rewards, avatarItems = AvatarExp(o.Account.Selected, 1) });
                if (o == s) s.SendAfter("BOSS_RAID_END_NOTI", end);
                else o.Send(MessageId.BOSS_RAID_END_NOTI, end);
            }
        }

        static readonly Dictionary<uint, uint> RaidBosses = new Dictionary<uint, uint>();   // a started raid's room -> its boss's object id
        static readonly Dictionary<uint, Dictionary<uint, uint>> RaidPoints = new Dictionary<uint, Dictionary<uint, uint>>();   // a started raid's room -> each player's points

        /// <summary>
        /// A boss raid's boss, the first mob of the room's stage (Data/mobs.json), appears to each player whose scene has
        /// loaded (SPAWN_OBJECT_NOTI, the same object for the room, its HP from the data). The first load starts the raid's
        /// time limit, start.json's "bossRaid" seconds (SERVERS_BOSSRAID_SEC; EnterRoom's killTimeInSec): when it has run,
        /// the raid ends failed (BOSS_RAID_END_NOTI with timeout, the boss flees) for those still in the room, unless its boss
        /// has fallen to the players' hits before (Hit, its HP kept as a floor's mobs').
        /// </summary>
        static async void BossRaid(Session s)
        {
            uint room = s.Room;
            MobInfo mob = Data.Mobs(s.StageIndex).First();
            bool first = !RaidBosses.ContainsKey(room);
            if (first)
            {
                RaidBosses[room] = Store.NextId();
                RaidPoints[room] = new Dictionary<uint, uint>();
                FloorMobs[room] = new Dictionary<uint, uint> { { RaidBosses[room], mob.hp } };
            }
            uint boss = RaidBosses[room];
            s.SendAfter("SPAWN_OBJECT_NOTI", Answers.Msg<SpawnObjectNoti>(new
            {
                objects = new[] { new { objectType = mob.mobIndex, objectId = RaidBosses[room], mob.level, mob.hp, maxHp = mob.hp } },
            }));
            if (!first) return;
            await System.Threading.Tasks.Task.Delay((int)Store.Start["bossRaid"][0][0] * 1000);
            List<Session> players;
            lock (Store.Lock)
            {
                if (!RaidBosses.TryGetValue(room, out uint left) || left != boss) return;   // cleared before its time
                RaidBosses.Remove(room);
                RaidPoints.Remove(room);
                FloorMobs.Remove(room);
                players = InRoom(room);
            }
            var end = Answers.Msg<BossRaidEndNoti>(new { timeout = true, records = players.Select(o => new { objectId = o.Account.Selected.Csn, point = 0 }).ToList() });
            players.ForEach(o => o.Send(MessageId.BOSS_RAID_END_NOTI, end));
        }

        /// <summary>A mail arrives: the account's game connections are told its new mail count.</summary>
        public static void Post(Account a, Mail m)
        {
            a.Mails.Add(m);
            foreach (Session o in Sessions.Where(o => o.Account == a && !o.Closed).ToList())
                o.Send(MessageId.MAIL_COUNT_NOTI, Answers.Msg<MailCountNoti>(new { mailCount = a.Mails.Count }));
        }

        /// <summary>
        /// A wallet counter fallen below its maximum (energy, PvP tickets) gains one each of its start.json "recharge" seconds
        /// (SERVERS_RECHARGE_SEC) until full; the account's game connections are told its count and the seconds to its next
        /// (RECHARGE_ITEM_NOTI) as its countdown starts and at each one gained.
        /// </summary>
        public static async void Recharge(Account a, ItemInfo item)
        {
            uint[] every = Store.Start["recharge"].FirstOrDefault(r => r[0] == item.itemType);
            for (bool first = true; every != null; first = false)
            {
                lock (Store.Lock)
                {
                    if (!first && item.stackCount < item.maxCount) item.stackCount++;
                    if (item.stackCount < item.maxCount) a.Due[item.itemType] = DateTime.UtcNow.AddSeconds(every[1]);
                    else a.Due.Remove(item.itemType);
                    foreach (Session o in Sessions.Where(o => o.Account == a && !o.Closed).ToList()) o.Send(MessageId.RECHARGE_ITEM_NOTI, Recharged(a, item));
                    if (!a.Due.ContainsKey(item.itemType)) return;
                }
                await System.Threading.Tasks.Task.Delay((int)every[1] * 1000);
            }
        }

        /// <summary>A wallet counter's count and the seconds to its next one gained (none when full).</summary>
        static RechargeItemNoti Recharged(Account a, ItemInfo item)
        {
            float rest = a.Due.TryGetValue(item.itemType, out DateTime due) ? (float)(due - DateTime.UtcNow).TotalSeconds : 0;
            return Answers.Msg<RechargeItemNoti>(new { item.itemType, item.stackCount, restTime = Math.Max(rest, 0) });
        }

        /// <summary>The account's wallet counters with a maximum, each told as it is (the village's entry, the app's resume).</summary>
        static void Recharges(Session s)
        {
            foreach (ItemInfo i in s.Account.Wallet.Where(i => i.maxCount > 0)) s.SendAfter("RECHARGE_ITEM_NOTI", Recharged(s.Account, i));
        }

        /// <summary>The room an account's player is in on the game server, 0 if none.</summary>
        public static uint RoomOf(Account a) { return Sessions.FirstOrDefault(o => o.Account == a && !o.Closed)?.Room ?? 0; }

        /// <summary>The players in a room.</summary>
        static List<Session> InRoom(uint room) { return Sessions.Where(o => o.Room == room && !o.Closed && o.Account?.Selected != null).ToList(); }

        /// <summary>
        /// A match's clock: its length is start.json's "deathMatch" seconds (SERVERS_DEATHMATCH_SEC), the time left told to the
        /// room's players each second (TIME_SYNC_NOTI), and to one who loads its scene (its Fight's End). False if the match stopped playing
        /// before its time ran out.
        /// </summary>
        static async System.Threading.Tasks.Task<bool> Clock(uint room, Func<bool> playing)
        {
            for (uint rest = Store.Start["deathMatch"][0][0]; rest > 0; rest--)
            {
                List<Session> players;
                lock (Store.Lock)
                {
                    if (!playing()) return false;
                    players = InRoom(room);
                    if (Fights.TryGetValue(room, out Fight fight)) fight.End = DateTime.UtcNow.AddSeconds(rest);
                }
                players.ForEach(o => o.Send(MessageId.TIME_SYNC_NOTI, Answers.Msg<TimeSyncNoti>(new { restTime = rest })));
                await System.Threading.Tasks.Task.Delay(1000);
            }
            return true;
        }

        static void ToRoom(Session s, string id, object noti)
        {
            MessageId? known = Wire.IdOf(id);
            if (known.HasValue)
                foreach (Session o in Sessions.Where(o => o != s && o.Room == s.Room && !o.Closed).ToList()) o.Send(known.Value, noti);
        }

        static void Leave(Session s)
        {
            if (!Sessions.Remove(s) || s.Account?.Selected == null) return;
            // the room's host after the leave: who entered it first of those who stay
            uint host = InRoom(s.Room).FirstOrDefault()?.Account.Selected.Csn ?? 0;
            ToRoom(s, "LEAVE_ROOM_NOTI", Answers.Msg<LeaveRoomNoti>(new { hostObjectId = host, objectId = s.Account.Selected.Csn, usn = s.Account.Usn }));
            Forfeit(s);
        }

        /// <summary>
        /// A started one-on-one ends when one of its players leaves it: the one who stays wins, the one who left loses
        /// (SoloRecord). The end's winner is told from the red team's side (the host is blue).
        /// </summary>
        static void Forfeit(Session s)
        {
            if (!SoloHosts.TryGetValue(s.Room, out Session host)) return;
            SoloHosts.Remove(s.Room);
            if (Fights.TryGetValue(s.Room, out Fight fight)) EndFight(s.Room, fight);
            SoloRecord(s.Room, s.Account.Selected.Csn, false, false, fight);
            Session stays = InRoom(s.Room).FirstOrDefault();
            if (stays == null) return;
            stays.Send(MessageId.DEATH_MATCH_END_NOTI, Answers.Msg<DeathMatchEndNoti>(new
            {
                winner = s == host ? DeathMatchEndNoti.Winner.e_Winner : DeathMatchEndNoti.Winner.e_Loser,
                pointInfos = new[] { SoloPoints(s.Room, stays.Account.Selected.Csn, true, false) },
                deathMatchRecs = new[] { SoloRecord(s.Room, stays.Account.Selected.Csn, true, false, fight) },
            }));
        }

        static readonly Dictionary<uint, uint> SoloStreaks = new Dictionary<uint, uint>();   // a character's one-on-one wins in a row
        static readonly Dictionary<uint, uint> BrokenStreaks = new Dictionary<uint, uint>();   // the streak a character's last match ended, to keep
        const uint KeepStreakGem = 10;   // keeping an ended streak: its gems a win of the streak

        /// <summary>
        /// A one-on-one's end in a character's record: a win adds to its streak; anything else (a loss, a draw) ends it,
        /// and the streak ended may be kept until the next match for KeepStreakGem gems a win (KeepStreakReq). A friendly room's
        /// match leaves the record as it was. The record's ladder points are the character's one-on-one ranking's (RT_1ON1, SoloPoints),
        /// kept with the match's kills and deaths for the one-on-one lobby's record (LadderRecord), and its win or loss.
        /// </summary>
        static object SoloRecord(uint room, uint csn, bool won, bool draw, Fight fight)
        {
            uint streak = SoloStreaks.TryGetValue(csn, out uint had) ? had : 0;
            Character c = Store.ByCsn(csn);
            Dictionary<uint, uint> ladder = c.RankPoints;
            uint kind = (uint)RankType.RT_1ON1;
            if (FriendlyRooms.Contains(room)) return new { objectId = csn, ladderGrade = 1, ladderStreak = streak, ladderPoint = ladder.GetValueOrDefault(kind), nextLadderGradePoint = 1000 };
            ladder[kind] = ladder.GetValueOrDefault(kind) + SoloPoints(room, csn, won, draw).totalPoint;
            var kd = c.Ladder.GetValueOrDefault(kind);
            c.Ladder[kind] = (kd.Kills + (fight == null ? 0 : Fight.Of(fight.Kills, csn)), kd.Deaths + (fight == null ? 0 : Fight.Of(fight.Deaths, csn)), kd.Wins + (won ? 1u : 0), kd.Losses + (won || draw ? 0u : 1));
            BrokenStreaks.Remove(csn);
            SoloStreaks.Remove(csn);
            if (won) SoloStreaks[csn] = ++streak;
            else if (streak > 0) BrokenStreaks[csn] = streak;
            return new { objectId = csn, ladderGrade = 1, ladderStreak = won ? streak : 0, keepStreakGem = won ? 0 : streak * KeepStreakGem, ladderPoint = ladder[kind], nextLadderGradePoint = 1000 };
        }

        /// <summary>A one-on-one's ladder points for a character, by the death match's rule (a win 20, a draw 10, a loss none; a friendly room's none).</summary>
        static DeathMatchEndNoti.PointInfo SoloPoints(uint room, uint csn, bool won, bool draw)
        {
            uint points = FriendlyRooms.Contains(room) ? 0u : won ? 20u : draw ? 10u : 0u;
            return Answers.Msg<DeathMatchEndNoti.PointInfo>(new { objectId = csn, oneVsOneWinPoint = points, totalPoint = points });
        }

        /// <summary>
        /// A started one-on-one lasts as a death match (start.json's "deathMatch", SERVERS_DEATHMATCH_SEC), the time left
        /// told each second. If neither player has left by then (Forfeit), the one with more kills (Hit) wins, else a draw.
        /// Its host is blue, the other red.
        /// </summary>
        static async void SoloMatch(Session host)
        {
            uint room = host.Room;
            Fight fight = StartFight(room, InRoom(room).OrderBy(o => o != host).ToList(), i => i == 1);
            Func<bool> playing = () => SoloHosts.TryGetValue(room, out Session h) && h == host;
            if (!await Clock(room, playing)) return;
            List<Session> players;
            DeathMatchEndNoti end;
            lock (Store.Lock)
            {
                if (!playing()) return;
                SoloHosts.Remove(room);
                EndFight(room, fight);
                players = InRoom(room);
                uint blue = fight.Side(false), red = fight.Side(true);
                Func<Session, bool> won = o => fight.Red.Contains(o.Account.Selected.Csn) ? red > blue : blue > red;
                // the winner is told from the red side's view (Forfeit)
                end = Answers.Msg<DeathMatchEndNoti>(new
                {
                    winner = red > blue ? DeathMatchEndNoti.Winner.e_Winner : blue > red ? DeathMatchEndNoti.Winner.e_Loser : DeathMatchEndNoti.Winner.e_Draw,
                    pointInfos = players.Select(o => SoloPoints(room, o.Account.Selected.Csn, won(o), red == blue)).ToList(),
                    deathMatchRecs = players.Select(o => SoloRecord(room, o.Account.Selected.Csn, won(o), red == blue, fight)).ToList(),
                });
            }
            players.ForEach(o => o.Send(MessageId.DEATH_MATCH_END_NOTI, end));
        }

        static ErrorCode NotEnough(uint currency)
        {
            return currency == Store.Gold ? ErrorCode.COMMON_NOT_ENOUGH_GOLD : ErrorCode.COMMON_NOT_ENOUGH_GEM;
        }

        /// <summary>Pays for a change to one of the character's items, makes it, and answers the item and the rest of the currency.</summary>
        static object Improve(Character c, ulong iid, uint currency, uint cost, Action<ItemInfo> change, object ans)
        {
            ItemInfo item = c.Items.FirstOrDefault(i => i.iid == iid);
            if (item == null) return Answers.Set(ans, new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
            if (!Store.Pay(c.Owner, currency, cost)) return Answers.Set(ans, new { errorCode = NotEnough(currency) });
            change(item);
            return Answers.Set(ans, new { itemInfo = item, item.enchantLevel, item.exp, rest = Store.Rest(c.Owner, currency), cost });
        }

        /// <summary>Enchanting uses up the materials: their exp (by per %) and the sols' (EnchantGemExp each) fill the item up to its maxExp, and its
        /// level is the levels of ItemEnchantLevelExpTable that exp reaches, up to its maxEnchantLevel (as ModifyController previews it).</summary>
        static void Enchant(Character c, ItemInfo item, List<ulong> materials, uint sols, uint per)
        {
            uint exp = item.exp + sols * EnchantGemExp + (uint)c.Items.Where(i => materials.Contains(i.iid)).Sum(i => MaterialExp(i)) * per / 100;
            c.Items.RemoveAll(i => materials.Contains(i.iid));
            item.exp = Math.Min(exp, (uint)item.maxExp);
            item.enchantLevel = Math.Min(item.maxEnchantLevel, (uint)EnchantExps().Count(e => e <= item.exp));
        }

        /// <summary>The exp an item gives as an enchant's material (ItemEnchantTable.GetMaterialExp): ItemEnchantMaterialTable's base by
        /// its grade's factor (a jewel's by the jewel factor), and of an enchanted one 15% of its exp, 2% more a level above the first, up to 45%.</summary>
        static uint MaterialExp(ItemInfo item)
        {
            JsonElement mat = Data.Rows("ItemEnchantMaterialTable").First().Json;
            TableRow row = Data.Rows("ItemDataTable").FirstOrDefault(r => r.U("itemType") == item.itemType);
            bool jewel = row != null && row.U("category") >= 14 && row.U("category") <= 24;
            uint exp = mat.GetProperty("baseFactor").GetUInt32() * (jewel ? mat.GetProperty("jewelFactor").GetUInt32() : mat.GetProperty("gradeFactors")[(int)Grade(item.itemType)].GetUInt32());
            return item.enchantLevel == 0 ? exp : exp + (uint)(item.exp * Math.Min(0.15f + (item.enchantLevel - 1f) * 0.02f, 0.45f));
        }

        /// <summary>The exp of each enchant level (ItemEnchantLevelExpTable).</summary>
        public static List<uint> EnchantExps()
        {
            return Data.Rows("ItemEnchantLevelExpTable").First().Json.GetProperty("exps").EnumerateArray().Select(e => e.GetUInt32()).ToList();
        }

        /// <summary>
        /// What an item sells for, as the client prices it (ItemSellCostTable.GetCost): an unidentified one 100; else the sell cost
        /// table's row for its level's step (ItemLevelStepTable), its cost by the factors of its category and grade, each of the stack.
        /// </summary>
        static uint SellPrice(ItemInfo item)
        {
            uint category = Data.Rows("ItemDataTable").FirstOrDefault(r => r.U("itemType") == item.itemType)?.U("category") ?? 0;
            if (category == 26) return 100 * item.stackCount;
            uint step = Data.Rows("ItemLevelStepTable").FirstOrDefault(r => r.U("minLevel") <= item.itemLevel && item.itemLevel <= r.U("maxLevel"))?.U("itemLevelStep") ?? 0;
            List<TableRow> rows = Data.Rows("ItemSellCostTable").ToList();
            JsonElement rec = rows[(int)Math.Min(step, rows.Count - 1)].Json;
            string kind = category >= 2 && category <= 5 || category == 9 || category == 10 ? "Cloth" : category >= 6 && category <= 8 ? "Accessary"
                : category == 27 || category == 28 ? "Potion" : category >= 14 && category <= 24 ? "Jewel" : "Weapon";
            string grade = new[] { "Normal", "Magic", "Rare", "Epic", "Legend", "Ancient" }[Math.Min(Grade(item.itemType), 5)];
            float price = rec.GetProperty("factor" + kind).GetSingle() * rec.GetProperty("factor" + grade).GetSingle() * rec.GetProperty("factorCost").GetSingle();
            return (uint)(price + 0.5f) * item.stackCount;
        }

        /// <summary>What mending an item costs, as the client prices it (ItemRepairCostTable.GetCost): its missing points by its grade's factor
        /// and the cost factor of the table's row for its level's step (the last row past the table).</summary>
        static uint RepairPrice(ItemInfo item)
        {
            uint step = Data.Rows("ItemLevelStepTable").FirstOrDefault(r => r.U("minLevel") <= item.itemLevel && item.itemLevel <= r.U("maxLevel"))?.U("itemLevelStep") ?? 0;
            List<TableRow> rows = Data.Rows("ItemRepairCostTable").ToList();
            JsonElement rec = rows[(int)Math.Min(step, rows.Count - 1)].Json;
            string grade = new[] { "Normal", "Magic", "Rare", "Epic", "Legend", "Ancient" }[Math.Min(Grade(item.itemType), 5)];
            return (uint)((item.maxDurability - item.durability) * rec.GetProperty("factor" + grade).GetSingle() * rec.GetProperty("factorCost").GetSingle() + 0.5f);
        }

        /// <summary>The gold an item used up by an enchant costs: ItemEnchantCostTable's base by its grade's factor, a jewel's by the jewel factor.</summary>
        static uint EnchantGold(uint itemType)
        {
            JsonElement cost = Data.Rows("ItemEnchantCostTable").First().Json;
            TableRow row = Data.Rows("ItemDataTable").FirstOrDefault(r => r.U("itemType") == itemType);
            bool jewel = row != null && row.U("category") >= 14 && row.U("category") <= 24;
            return cost.GetProperty("baseFactor").GetUInt32() * (jewel ? cost.GetProperty("jewelFactor").GetUInt32() : cost.GetProperty("gradeFactors")[(int)Grade(itemType)].GetUInt32());
        }

        /// <summary>
        /// An unidentified weapon (1900001, ItemData.IsUnidentifiedWeapon) becomes a weapon of the character's class, other
        /// unidentified items clothes (categories 2 to 5, of no class or its class): one drawn of those the character may wear, with a
        /// prefix drawn of ItemPrefixTable's.
        /// </summary>
        static void Identify(Character c, ItemInfo item)
        {
            bool weapon = item.itemType == 1900001;
            List<TableRow> rows = Data.Rows("ItemDataTable").Where(r => (weapon ? r.U("category") == 1 && r.U("classType") == c.ClassType
                : r.U("category") >= 2 && r.U("category") <= 5 && (r.U("classType") == 0 || r.U("classType") == c.ClassType)) && r.U("itemLevelReq") <= c.Level).ToList();
            List<TableRow> prefixes = Data.Rows("ItemPrefixTable").ToList();
            ItemInfo real = Store.NewItem(rows[Random.Shared.Next(rows.Count)].U("itemType"), 1);
            Answers.Set(item, new { real.itemType, real.itemLevel, real.maxEnchantLevel, real.maxExp, real.minVal, real.maxVal, status = ItemStatus.ITEM_STATUS_NORMAL,
                prefixType = prefixes.Count == 0 ? 0 : prefixes[Random.Shared.Next(prefixes.Count)].U("prefixType") });
            item.options = real.options;
        }

        /// <summary>An item's grade in ItemDataTable (0 normal to 5 ancient).</summary>
        static uint Grade(uint itemType)
        {
            return Data.Rows("ItemDataTable").FirstOrDefault(r => r.U("itemType") == itemType)?.U("grade") ?? 0;
        }

        /// <summary>The item an item evolves into: of its category and class, the lowest grade above its own.</summary>
        static TableRow EvolvesTo(uint itemType)
        {
            TableRow from = Data.Rows("ItemDataTable").First(r => r.U("itemType") == itemType);
            return Data.Rows("ItemDataTable").Where(r => r.U("category") == from.U("category") && r.U("classType") == from.U("classType") && r.U("grade") > from.U("grade"))
                .OrderBy(r => r.U("grade")).FirstOrDefault();
        }

        /// <summary>What a fusion makes of an item, as its preview shows it (CombineController's ShowTo): of its category and class, the next grade.</summary>
        static uint FusedTo(uint itemType)
        {
            TableRow from = Data.Rows("ItemDataTable").First(r => r.U("itemType") == itemType);
            return Data.Rows("ItemDataTable").FirstOrDefault(r => r.U("category") == from.U("category") && r.U("classType") == from.U("classType")
                && r.U("grade") == from.U("grade") + 1)?.U("itemType") ?? itemType;
        }

        /// <summary>
        /// The gems of a fusion gauge's missing percent (CombineController.InstantCombineExpPrice): a percent of magic grade a
        /// hundredth of FusionExpGem, rare a twentieth, epic a fifth, legend all of it, others 1; above level 65 30% more a level.
        /// </summary>
        static uint FusionGems(uint grade, uint missing, uint level)
        {
            uint gems = missing * (grade == 1 ? FusionExpGem / 100 : grade == 2 ? FusionExpGem / 20 : grade == 3 ? FusionExpGem / 5 : grade == 4 ? FusionExpGem : 1);
            return level > 65 ? gems + (uint)Math.Ceiling(gems * (level - 65) * 0.3) : gems;
        }

        /// <summary>The stone (ItemDataTable's category 31) of an item's grade.</summary>
        static uint Stone(uint itemType)
        {
            return Data.Rows("ItemDataTable").FirstOrDefault(r => r.U("category") == 31 && r.U("grade") == Grade(itemType))?.U("itemType") ?? 0;
        }

        /// <summary>The stones (ItemDataTable's category 31 but the rune material) by their grade, lowest first.</summary>
        static List<uint> Stones()
        {
            return Data.Rows("ItemDataTable").Where(r => r.U("category") == 31 && r.U("itemType") != RuneDust).OrderBy(r => r.U("grade")).Select(r => r.U("itemType")).ToList();
        }

        /// <summary>JewelEquipCostTable's row for a jewel's level: the number at the end of its itemName, 1 to the last row.</summary>
        static TableRow JewelCost(uint jewelType)
        {
            string name = Data.Rows("ItemDataTable").First(r => r.U("itemType") == jewelType).Json.GetProperty("itemName").GetString();
            uint.TryParse(name.Substring(name.LastIndexOf('_') + 1), out uint level);
            List<TableRow> rows = Data.Rows("JewelEquipCostTable").ToList();
            return rows[(int)Math.Min(Math.Max(level, 1), rows.Count) - 1];
        }

        static object Status(Session s, ulong iid, ItemStatus status, object ans, string notiId, object noti)
        {
            ItemInfo item = s.Account.Selected.Items.FirstOrDefault(i => i.iid == iid);
            if (item == null) return Answers.Set(ans, new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
            item.status = status;
            ToRoom(s, notiId, Answers.Set(noti, new { itemInfo = item, objectId = s.Account.Selected.Csn }));
            return ans;
        }

        static object Rune(Character c, uint setNo, uint slotNo, Action<RuneInfo> change, object ans)
        {
            RuneInfo slot = c.Runes.FirstOrDefault(r => r.setNo == setNo && r.slotNo == slotNo);
            if (slot == null) return Answers.Set(ans, new { errorCode = ErrorCode.INVALID_REQUEST });
            change(slot);
            return ans;
        }

        static IEnumerable<TableRow> RuneRecipes()
        {
            return Data.Rows("ItemDataTable").Where(r => r.U("category") == 25);
        }

        /// <summary>A set item's upgrade: the item of its set and category of the next sub grade, below 3; or null.</summary>
        static TableRow SetUpgradesTo(uint itemType)
        {
            TableRow from = Data.Rows("ItemDataTable").FirstOrDefault(r => r.U("itemType") == itemType);
            return from == null || from.U("setId") == 0 || from.U("subGrade") >= 3 ? null : Data.Rows("ItemDataTable")
                .FirstOrDefault(r => r.U("setId") == from.U("setId") && r.U("category") == from.U("category") && r.U("subGrade") == from.U("subGrade") + 1);
        }

        /// <summary>
        /// A set of ItemDataTable's setId at a sub grade: its pieces the categories of its items, those the character wears
        /// counted; with all of them on, its attack (option 1) 10 a sub grade from the first (disabled with fewer on).
        /// </summary>
        static SetItemInfo SetInfo(Character c, uint setId, uint subGrade)
        {
            var rows = Data.Rows("ItemDataTable").Where(r => r.U("setId") == setId).ToList();
            uint pieces = (uint)rows.Select(r => r.U("category")).Distinct().Count(), on = (uint)c.Items.Count(i => c.Equipped.Contains(i.iid) && rows.Any(r => r.U("itemType") == i.itemType));
            return Answers.Msg<SetItemInfo>(new
            {
                setId, maxPieceCount = pieces, pieceCount = on,
                options = new[] { new { index = 1, val = 10 * (subGrade + 1), disable = on < pieces } }, optionsPiece = new[] { pieces },
            });
        }

        /// <summary>The set (ItemDataTable's setId) of the rune iid and how many of its pieces the character has on (in the rune set in use).</summary>
        static SetItemInfo RuneSet(Character c, ulong iid)
        {
            Func<ulong, uint> setOf = id => Data.Rows("ItemDataTable").FirstOrDefault(r => r.U("itemType") == c.Items.FirstOrDefault(i => i.iid == id)?.itemType)?.U("setId") ?? 0;
            uint setId = setOf(iid);
            return Answers.Msg<SetItemInfo>(new { setId, pieceCount = (uint)c.Runes.Count(r => r.setNo == c.RuneSetNo && r.runeIid != 0 && setOf(r.runeIid) == setId) });
        }

        static CharBriefInfo Brief(Character c)
        {
            return Answers.Msg<CharBriefInfo>(new
            {
                csn = c.Csn, name = c.Name, classType = c.ClassType, level = c.Level, slotNo = c.SlotNo, langId = Lang.e_En,
                euipqedItems = c.Items.Where(i => c.Equipped.Contains(i.iid)).ToList(),
            });
        }

        static CharListAns CharList(Account a)
        {
            var locked = Unlocks.Keys.Where(t => a.Wallet.All(i => i.itemType != Unlocks[t]));
            return Answers.Msg<CharListAns>(new
            {
                chars = a.Chars.Select(Brief).ToList(),
                userItems = a.Wallet,
                unlockInfos = locked.Select(t => Answers.Msg<CharListAns.ClassUnlockInfo>(new { classType = t, goldPrice = UnlockGold, gemPrice = UnlockGem, levelByGoldUnlock = 20 })).ToList(),
            });
        }

        static CreateCharAns CreateChar(Account a, CreateCharReq req)
        {
            string name = (req.charName ?? "").Trim();
            if (name.Length < 2 || name.Length > 12 || !name.All(char.IsLetterOrDigit))
                return Answers.Msg<CreateCharAns>(new { errorCode = ErrorCode.E_INVALID_NAME });
            if (Store.NameTaken(name))
                return Answers.Msg<CreateCharAns>(new { errorCode = ErrorCode.E_CHAR_NAME_DUPLICATED });
            if (req.dupCheckOnly)
                return Answers.Msg<CreateCharAns>();
            uint[] start = Store.Start["level"][0];
            var c = new Character
            {
                Owner = a, Csn = Store.NextId(), Name = name, ClassType = req.classType, SlotNo = req.slotNo,
                Level = Math.Max(start[0], req.level), Exp = Math.Max(start[1], req.exp),
            };
            // The start weapon first: the client's stats (CharStatBuilder.Recalculate) set a weapon's attack over the options of the items before it.
            foreach (uint[] w in Store.Start["weapons"].Where(w => w[0] == c.ClassType))
                Equip(c, ((ItemInfo)Answers.Set(Store.Give(c, w[1], 1), new { durability = w[2] })).iid, true, Answers.Msg<EquipItemAns>());
            foreach (uint[] it in Store.Start["items"]) Store.Give(c, it[0], it[1]);
            c.Skills.AddRange(Data.AutoLearnSkills(c.ClassType));
            for (uint set = 1; set <= 2; set++)
                for (uint slot = 1; slot <= 4; slot++)
                    c.Runes.Add(Answers.Msg<RuneInfo>(new
                    {
                        setNo = set, slotNo = slot, minLevel = slot * 5, unlockGoldCost = slot * 5000, unlockGemCost = slot * 20,
                        slotStatus = slot <= 2 ? RuneInfo.SlotStatus.SLOT_STATUS_OPENED : RuneInfo.SlotStatus.SLOT_STATUS_LOCKED,
                    }));
            a.Chars.Add(c);
            a.NewUser = false;
            return Answers.Msg<CreateCharAns>(new { info = Brief(c), exp = c.Exp, invenSize = c.InvenSize });
        }

        /// <summary>The sets of the character's set items, each at the best sub grade of its pieces the character holds.</summary>
        public static List<SetItemInfo> Sets(Character c)
        {
            return c.Items.Select(i => Data.Rows("ItemDataTable").FirstOrDefault(r => r.U("itemType") == i.itemType)).Where(r => r != null && r.U("setId") != 0)
                .GroupBy(r => r.U("setId")).Select(g => SetInfo(c, g.Key, g.Max(r => r.U("subGrade")))).ToList();
        }

        static CharacterTotalInfo Total(Account a, Character c)
        {
            // The crack stages of StageTable are open: a stage info with only their index and end time.
            var stages = c.Stages.Concat(Data.Rows("StageTable").Where(r => r.Type == 3).Select(r => Answers.Msg<StageInfo>(new { stageIndex = r.U("stageIndex"), endTime = CrackEnd() }))).ToList();
            var total = Answers.Msg<CharacterTotalInfo>(new { items = a.Wallet.Concat(c.Items).ToList(), runeInfos = c.Runes, skills = c.Skills, stages, runeSetNo = c.RuneSetNo, setItemInfos = Sets(c) });
            Answers.Set(total.simpleInfo, new
            {
                usn = a.Usn, charNo = c.Csn, name = c.Name, objectType = c.ClassType, level = c.Level, exp = c.Exp,
                slotNo = c.SlotNo, invenSize = c.InvenSize, langId = Lang.e_En, guildName = a.Guild?.Name ?? "",
            });
            Answers.Set(total.instanceInfo, new { objectId = c.Csn, curHp = PlayerHp, curMp = 100, maxHp = PlayerHp });
            return total;
        }

        /// <summary>A stage's entry in energy: by its type (campaign by its section), none for the other modes.</summary>
        static uint EnergyCost(TableRow stage)
        {
            switch (stage?.Type)
            {
                case 2: return stage.U("section") >= 2 ? HardEnergy : NormalEnergy;   // SectionType: Normal 1, Hard 2
                case 3: return CrackEnergy;
                case 11: return DailyEnergy;
                case 12: return LabyrinthEnergy;
                case 4: return RaidEnergy;
                default: return 0;
            }
        }

        /// <summary>A crack stays open until the day's reset.</summary>
        static uint CrackEnd() { return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + UntilReset(false); }

        /// <summary>The seconds to a mode's reset: the day's at midnight UTC, or the week's (a season's) at Monday's midnight UTC.</summary>
        static uint UntilReset(bool week)
        {
            DateTime now = DateTime.UtcNow;
            return (uint)(now.Date.AddDays(week ? 7 - ((int)now.DayOfWeek + 6) % 7 : 1) - now).TotalSeconds;
        }

        /// <summary>The daily dungeon's next floor, retries and today's points, and the guild tower's entries and free repairs, are the day's: on another day (past its reset, UntilReset(false))
        /// they start again, from the first floor; its ranking's points (RankPoints) keep the week's.</summary>
        static void DailyDungeonDay(Character c)
        {
            if (c.DailyDungeonDay == DateTime.UtcNow.Date) return;
            c.DailyDungeonDay = DateTime.UtcNow.Date;
            c.DailyFloor = 1;
            c.DailyReruns = 0;
            c.DailyPoint = 0;
            c.TowerEntries = 0;
            c.TowerRepairs = 0;
        }

        /// <summary>The guild tower's free entries left today (TowerFree a day, as the daily dungeon's retries).</summary>
        static uint TowerRest(Character c)
        {
            DailyDungeonDay(c);
            return TowerFree - Math.Min(TowerFree, c.TowerEntries);
        }

        static EnterRoomAns EnterRoom(Session s, EnterRoomReq req)
        {
            Account a = s.Account;
            Character c = a.Selected;
            bool village = req.type == RoomType.VILLAGE;
            // A ladder's "Find a match" (the versus dialog's personal or guild ladder, no number) joins a room of that ladder that
            // waits for its match, not this player's own, where one is; with none, it makes one that waits (OpenLadders).
            bool finding = req.type == RoomType.GUILD && req.fastEnter && req.roomNo == 0;
            if (finding) req.roomNo = Sessions.FirstOrDefault(o => OpenLadders.Contains(o.Room) && GuildRooms.Contains(o.Room) == (req.deathMatchContext?.matchType == MatchType.GUILD) && o.Room != s.Room)?.Room ?? 0;
            // A room joined by its number (an invitation) is of the stage and the kind it was made for.
            Session made = village || req.roomNo == 0 ? null : Sessions.FirstOrDefault(o => o.Room == req.roomNo);
            if (made != null) req.levelIndex = made.StageIndex;
            RoomType type = made != null ? made.RoomType : MatchRooms.ContainsKey(req.type) ? MatchRooms[req.type] : req.type;
            // A boss raid's quick enter (no number) joins an open public room of that boss where one waits; with none, the
            // client's message for a room that isn't there (it offers to make one).
            if (type == RoomType.BOSSRAID && req.fastEnter && req.isPublic && req.roomNo == 0)
            {
                req.roomNo = Sessions.FirstOrDefault(o => OpenRaids.Contains(o.Room) && o.StageIndex == req.levelIndex && o != s)?.Room ?? 0;
                if (req.roomNo == 0) return Answers.Msg<EnterRoomAns>(new { errorCode = ErrorCode.ROOM_NOT_FOUND });
            }
            // A number that no room has: the client's message for a room that isn't there.
            if (!village && req.roomNo != 0 && InRoom(req.roomNo).Count == 0) return Answers.Msg<EnterRoomAns>(new { errorCode = ErrorCode.ROOM_NOT_FOUND });
            TableRow stage = village ? null : Data.Stage(req.levelIndex);
            // A room of the ladders, the one-on-one or the AI match costs who enters it a PvP ticket (costPvpTicket); a friendly room none,
            // one a friendly match's request made (an AI match's is its own) and joined by its number. Who joins a one-on-one's match
            // from its own one-on-one room (the pairing, SOLO_MATCH_NOTI), or a guild ladder room's from its own (the guild match, GUILD_MATCH_NOTI), paid for that one.
            bool friendly = req.roomNo == 0 ? req.deathMatchContext?.matchType == MatchType.MATCH_FRIEND && type != RoomType.PVP_Avatar : FriendlyRooms.Contains(req.roomNo);
            uint tickets = (type == RoomType.PVP_Avatar || type == RoomType.DEATHMATCH || type == RoomType.ONE_TO_ONE) && !friendly ? 1u : 0u;
            uint paying = req.roomNo != 0 && (type == RoomType.ONE_TO_ONE ? s.RoomType == RoomType.ONE_TO_ONE : GuildRooms.Contains(s.Room) && GuildRooms.Contains(req.roomNo)) ? 0 : tickets;
            if (Store.Rest(a, Store.PvpTicket) < paying) return Answers.Msg<EnterRoomAns>(new { errorCode = ErrorCode.PVP_NOMORE_TICKET });
            // The guild ladder (a death match of MatchType GUILD) is for a guild's members.
            bool guildSide = req.deathMatchContext?.matchType == MatchType.GUILD;
            if (guildSide && a.Guild == null) return Answers.Msg<EnterRoomAns>(new { errorCode = ErrorCode.NO_GUILD });
            // A campaign, daily dungeon or labyrinth stage costs energy; a boss raid's and a crack's are taken at their start (StartGameReq).
            uint cost = EnergyCost(stage);
            if (Store.Rest(a, Store.Energy) < cost || !Store.Pay(a, Store.Energy, type == RoomType.BOSSRAID || type == RoomType.Crack ? 0 : cost)) return Answers.Msg<EnterRoomAns>(new { errorCode = ErrorCode.COMMON_NOT_ENOUGH_ENERGY });
            // A guild tower's floor takes one of the day's free entries; past them it costs TowerGem gems.
            if (type == RoomType.GUILD_TOWER && TowerRest(c) == 0 && !Store.Pay(a, Store.Gem, TowerGem)) return Answers.Msg<EnterRoomAns>(new { errorCode = NotEnough(Store.Gem) });
            if (type == RoomType.GUILD_TOWER) c.TowerEntries++;
            Store.Pay(a, Store.PvpTicket, paying);   // as the energy, before the leave: its countdown's notice (RECHARGE_ITEM_NOTI) reaches the player
            // The village is one room; a room named in the request (an invitation) is joined; any other is new.
            uint roomNo = village ? 1 : req.roomNo != 0 ? req.roomNo : ++_roomNo;
            Leave(s);
            s.Room = roomNo;
            s.Loaded = false;
            if (guildSide && GuildRooms.Add(roomNo)) RoomGuilds[roomNo] = a.Guild;
            if (finding && req.roomNo == 0) OpenLadders.Add(roomNo);
            if (friendly) FriendlyRooms.Add(roomNo);
            if (type == RoomType.BOSSRAID && req.isPublic && req.levelIndex != 0) OpenRaids.Add(roomNo);
            var others = InRoom(roomNo);
            var players = others.Select(o => Total(o.Account, o.Account.Selected)).ToList();
            players.Insert(0, Total(a, c));
            // Who makes a room hosts it, ready; who joins one with players in it (not the village) enters not ready.
            s.Ready = village || others.Count == 0;
            uint host = s.Ready ? c.Csn : others[0].Account.Selected.Csn;
            // A one-on-one room has its host (who waits in it for a match) on the blue team, who joins it on the red; a guild
            // ladder room the guild that made it on the blue, another guild on the red; another death match room takes sides in
            // the turn its players came, blue first, as its match does (DeathMatch).
            var teams = others.Prepend(s).Select((o, i) => GuildRooms.Contains(roomNo) ? GuildTeam(roomNo, o) : type == RoomType.DEATHMATCH ? ((i == 0 ? others.Count : i - 1) % 2 == 1 ? 2u : 3u)
                : type != RoomType.ONE_TO_ONE ? 1u : i == 0 && players.Count > 1 ? 2u : 3u).ToList();
            ToRoom(s, "ENTER_ROOM_NOTI", Answers.Msg<EnterRoomNoti>(new { player = players[0], teamId = teams[0], deathMatchRec = RoomRecord(roomNo, type, c) }));
            Sessions.Add(s);
            var ans = Answers.Msg<EnterRoomAns>(new
            {
                type, roomNo, roomState = RoomState.WAITING, stageIndex = req.levelIndex, sectionType = stage?.U("section") ?? 0, req.isPublic, hostObjectId = host, resurrectLimit = 3,
                players, teamId = teams, ready = others.Select(o => o.Ready).Prepend(s.Ready).ToList(),
                deathMatchRecs = others.Prepend(s).Select(o => RoomRecord(roomNo, type, o.Account.Selected)).ToList(),
                costPvpTicket = tickets,
                restEnergy = Store.Rest(a, Store.Energy), restGem = Store.Rest(a, Store.Gem), costEnergy = cost,
                mobInfos = Data.Mobs(req.levelIndex), endTime = stage?.Type == 3 ? CrackEnd() : 0,
                roomLevel = stage?.Type == 3 ? stage.U("recommendLevel") : 0,   // a crack's level, its stage's
                deathMatchSeasonInfo = new { restTime = UntilReset(true) },   // the ladder's week
                deathMatchLadderRec = type == RoomType.RTYPE_DEATHMATCH_MENU ? LadderRecord(c, (uint)RankType.RT_DEATH) : type == RoomType.RTYPE_ONEONONE_MENU ? LadderRecord(c, (uint)RankType.RT_1ON1) : null,   // the lobby's own record: the personal ladder's, or the one-on-one's
            });
            Answers.Set(ans.villageContext, new
            {
                mailCount = a.Mails.Count, craftOpenLevel = 5, dailyDungeonOpenLevel = 8, bossRaidOpenLevel = 20, guildCreateLevel = 10,
                dmAiOpenLevel = 5, dmPersonalOpenLevel = 10, dmGuildOpenLevel = 15, heroSkillOpenLevel = 15, labyrinthOpenLevel = 12,
                runeBreakMatCounts = RuneBreakMats, runeUnequipGold = RuneUnequipGold,
            });
            Answers.Set(ans.villageContext, RewardCounts(a));
            Answers.Set(ans.priceContext, new
            {
                campaignNormalEnergy = NormalEnergy, campaignHardEnergy = HardEnergy, campaignCrackEnergy = CrackEnergy, dailyDungeonEnergy = DailyEnergy,
                labyrinthEnergy = LabyrinthEnergy, dailyDungeonRerunGem = RerunGem, campaignResurrectGem = ResurrectGem, deathMatchResurrectGem = ResurrectGem, deathMatchSoloResurrectGem = ResurrectGem, labyrinthResurrectGem = ResurrectGem, bossRaidResurrectGem = ResurrectGem, hpPotionGold = PotionGold, mpPotionGold = PotionGold, identifyGem = IdentifyGem, rouletteGem = RouletteGem, enchantGemExp = EnchantGemExp, fusionExpGem = FusionExpGem, runeCraftRefreshGem = RuneRefreshGem, craftListRefreshGem = CraftRefreshGem,
            });
            if (village) Sales(s, false);
            if (stage == null) ans.stageContext = null;
            else ans.stageContext.dropData = Data.Drops(req.levelIndex);
            // The stand-in calculates no character stats: the client keeps those it calculates itself.
            if (stage != null) ans.stageContext.pcStats = null;
            // The first entry of a day into the village gives that day's reward of the week.
            if (village && a.DailyDate != DateTime.Today)
            {
                a.DailyDate = DateTime.Today;
                a.DailyDay = a.DailyDay % 7 + 1;
                uint[] gift = Store.Start["daily"][a.DailyDay - 1];
                Store.Give(c, gift[0], gift[1]);
                ans.dailyContext = Answers.Msg<EnterRoomAns.DailyContext>(new
                {
                    dailyRewards = Store.Start["daily"].Select(d => Store.NewItem(d[0], d[1])).ToList(), dayCount = a.DailyDay, restDayCount = 7 - a.DailyDay,
                });
            }
            if (village) Recharges(s);   // its counters as the day's reward leaves them
            // The boss raid's bosses: one for each boss-raid stage of StageTable, its first mob (Data/mobs.json), each out to raid
            // (isExposed), its reward the clear's gold (RaidCleared).
            Answers.Set(ans.bossRaidInfo, new
            {
                restTime = UntilReset(true), seasonNo = 1,
                bossInfos = Data.Rows("StageTable").Where(r => r.Type == 4).Select(r => new { r, m = Data.Mobs(r.U("stageIndex")).First() }).Select(x => new
                {
                    stageIndex = x.r.U("stageIndex"), mobType = x.m.mobIndex, bossLevel = x.m.level, bossHp = x.m.hp, reqLevel = 20, recommendLevel = x.m.level,
                    bossType = BossRaidBossInfo.BossType.BOSS_TYPE_NORMALBOSS, isExposed = true, energyCost = RaidEnergy, killTimeInSec = Store.Start["bossRaid"][0][0], rewards = new[] { Store.NewItem(Store.Gold, RaidGold) },
                }).ToList(),
            });
            // A match needs a player on each side; an AI match's player starts alone (its avatar the other side).
            if (req.deathMatchContext != null)
                ans.deathMatchContext = Answers.Msg<EnterRoomAns.DeathMatchContext>(new { minStartPlayer = type == RoomType.PVP_Avatar ? 1 : 2, resurrectTimeSec = ResurrectSec, startCountDownSec = 10, unstableNetworkCheckTick = 1000 });
            s.RoomNo = (ushort)roomNo;
            s.RoomType = type;
            s.AvatarGrade = req.deathMatchContext?.avatarDifficulty ?? 0;
            s.StageIndex = stage == null ? 0 : req.levelIndex;
            return ans;
        }

        /// <summary>The village shows the sales of products.json: "sale" is the appearType (0 a package that pops up, 7 one behind
        /// a village button, 10 an event, 11 the level-up blessing); the popups on entry, the others once the scene is loaded.
        /// Products with the same "bundle" are one sale's bundle.</summary>
        static void Sales(Session s, bool loaded)
        {
            var sales = Store.Products.Where(p => p.ContainsKey("sale") && (p["sale"].GetInt32() >= 7) == loaded)
                .GroupBy(p => (p.ContainsKey("bundle") ? p["bundle"] : p["sortOrder"]).GetUInt32()).ToList();
            // The first of them starts the list anew (the client then drops the event sales it had).
            foreach (var g in sales)
                s.SendAfter("IN_GAME_SALES_NOTI", Answers.Msg<obritia.Shop.InGameSalesNoti>(new
                {
                    appearType = g.First()["sale"].GetInt32(), start = g == sales[0], salesIndex = g.Key, sort = g.Key,
                    cooltimeHours = 24, durationInSec = 86400f, products = g.Select(Product).ToList(),
                }));
        }

        static EndStageAns EndStage(Session s, EndStageReq req)
        {
            Character c = s.Account.Selected;
            uint stageIndex = s.StageIndex;
            var loot = ((System.Collections.IEnumerable)req.lootItems).Cast<object>().Select(l => Answers.Get(l, "itemInfo") as ItemInfo).Where(i => i != null)
                .Select(i => Store.Gain(c, i.itemType, Math.Max(1, i.stackCount))).ToList();
            c.Exp = Math.Max(c.Exp, req.exp);
            // The potions used in the stage come off the character's stacks.
            foreach (var used in new[] { (type: 1700000u, count: req.hpPotion), (type: 1800000u, count: req.mpPotion) })
            {
                ItemInfo potion = Store.Item(c, used.type);
                if (potion != null) potion.stackCount -= Math.Min(potion.stackCount, used.count);
            }
            TableRow stage = Data.Stage(stageIndex);
            StageInfo info = c.Stages.FirstOrDefault(x => x.stageIndex == stageIndex);
            if (info == null && stage != null)
            {
                info = Answers.Msg<StageInfo>(new { stageIndex, stageNo = stage.U("stageNo"), section = stage.U("section") });
                if (req.endType == EndStageReq.EndType.Clear) c.Stages.Add(info);   // one given up (the pause's exit) or lost is not cleared
            }
            if (info != null) info.grade = Math.Max(info.grade, req.rank);
            // A stage's challenge met the first time gives its reward: a hp potion (Data/start.json's first item).
            var ans = Answers.Msg<EndStageAns>(new
            {
                lootItems = loot, stageInfo = info, updatedItems = new[] { Store.Item(c, Store.Gold) }, avatarItems = req.endType == EndStageReq.EndType.Clear ? AvatarExp(c, 1) : null,
            });
            ans.challengeRewardItem = req.challengeClear && info != null && !info.challengeCleared ? Store.Gain(c, Store.Start["items"][0][0], 1) : null;
            if (ans.challengeRewardItem != null) info.challengeCleared = true;
            return ans;
        }

        /// <summary>
        /// A stage cleared before, swept with pass tickets: each ticket costs its entry's energy and brings its drops, as a win's loot,
        /// and its mobs' exp (Data/mobs.json), the character's exp and level (start.json's "levelExp") after it its curExp and curLevel;
        /// the tickets and energy left are the answer's updated items.
        /// </summary>
        static EndStageByPassTicketAns Sweep(Character c, EndStageByPassTicketReq req)
        {
            ItemInfo tickets = Store.Item(c, PassTicket);
            if (!c.Stages.Any(x => x.stageIndex == req.levelIndex && x.grade > 0)) return Answers.Msg<EndStageByPassTicketAns>(new { errorCode = ErrorCode.FAILED_GENERIC });
            if (req.usePassticketCount == 0 || (tickets?.stackCount ?? 0) < req.usePassticketCount) return Answers.Msg<EndStageByPassTicketAns>(new { errorCode = ErrorCode.STORY_NOMORE_PASSTICKET });
            if (!Store.Pay(c.Owner, Store.Energy, EnergyCost(Data.Stage(req.levelIndex)) * req.usePassticketCount))
                return Answers.Msg<EndStageByPassTicketAns>(new { errorCode = ErrorCode.COMMON_NOT_ENOUGH_ENERGY });
            tickets.stackCount -= req.usePassticketCount;
            uint exp = (uint)Data.Mobs(req.levelIndex).Sum(m => m.exp);
            var won = Enumerable.Range(0, (int)req.usePassticketCount).Select(_ => new
            {
                curExp = c.Exp += exp, curLevel = c.Level = (uint)Store.Start["levelExp"][0].Count(e => e <= c.Exp),
                lootItems = Data.Drops(req.levelIndex).dropBoxInfos.SelectMany(b => b.items).Select(i => Store.Gain(c, i.itemType, i.stackCount)).ToList(),
            });
            return Answers.Msg<EndStageByPassTicketAns>(new
            {
                endStageContexts = won.ToList(), updatedItems = new[] { tickets, Store.Item(c, Store.Energy) }, avatarItems = AvatarExp(c, req.usePassticketCount),
            });
        }

        /// <summary>
        /// A clear's exp for the character's worn avatar items (a costume): start.json's "avatarExp" each clear, up to the
        /// levelUpPoint of AvatarEnchantTable's row for its level, the exp its gold enchant needs. The items, for a result's avatarItems.
        /// </summary>
        static List<ItemInfo> AvatarExp(Character c, uint clears)
        {
            List<TableRow> rows = Data.Rows("AvatarEnchantTable").ToList();
            List<ItemInfo> worn = c.Items.Where(i => i.status == ItemStatus.WEARING).ToList();
            foreach (ItemInfo i in worn)
                i.exp = Math.Min(i.exp + clears * Store.Start["avatarExp"][0][0], rows[(int)Math.Min(i.enchantLevel, rows.Count - 1)].U("levelUpPoint"));
            return worn;
        }

        /// <summary>
        /// A daily dungeon, labyrinth, crack or tower floor ends with the room's end noti: cleared, with the floor's round and
        /// 100 gold; given up, round 0 (back to the mode's menu). Other rooms: null.
        /// </summary>
        static EndStageAns EndRoom(Session s, EndStageReq req)
        {
            if (s.RoomType != RoomType.GUILD_TOWER && s.RoomType != RoomType.DAILY && s.RoomType != RoomType.LABYRINTH && s.RoomType != RoomType.Crack) return null;
            EndFloor(s, req.endType == EndStageReq.EndType.Clear);
            return Answers.Msg<EndStageAns>();
        }

        /// <summary>A labyrinth floor's gold, as its menu shows it (LabyrinthInfoAns): its first clear's on the player's floor (curFloor), a repeat's below it.</summary>
        static uint LabyrinthGold(int floor, uint curFloor) { return floor < curFloor ? 500u : 1000u; }
        const uint DustRate = 10, DustCapacity = 1000;   // a labyrinth floor's fairy dust an hour (Store.DustHour), and the stock's capacity

        /// <summary>The held labyrinth floor's fairy dust: its rate for each whole hour since DustSince, into the stock up to its capacity.</summary>
        static void Gather(Character c)
        {
            uint hours = c.HeldFloor == 0 ? 0 : (uint)((DateTime.UtcNow - c.DustSince).TotalSeconds / Store.DustHour);
            c.DustStock = Math.Min(DustCapacity, c.DustStock + hours * DustRate);
            c.DustSince = c.DustSince.AddSeconds(hours * Store.DustHour);
        }
        const uint DailyMaxPoint = 1000;
        const uint DungeonType = 1;   // the daily dungeon's type (its name, dungeon_name_1) in its menu and its floors' ends

        /// <summary>A floor's end noti: cleared (its round, 100 gold; a labyrinth floor the gold its menu shows; a daily or
        /// labyrinth floor its points, the player on to the next) or given up (round 0); a tower floor's score (its mobs' HP lost) in the tower's attacks, RT_Tower_Attack, either way.</summary>
        static void EndFloor(Session s, bool clear)
        {
            Character c = s.Account.Selected;
            var floors = Data.Rows("StageTable").Where(r => r.Type == (uint)s.RoomType).ToList();
            uint floor = (uint)floors.FindIndex(r => r.U("stageIndex") == s.StageIndex) + 1, point = clear ? 100u : 0;
            uint gold = s.RoomType == RoomType.LABYRINTH ? LabyrinthGold((int)floor, c.LabyrinthFloor) : 100;
            if (clear && s.RoomType == RoomType.LABYRINTH && floor == c.LabyrinthFloor) c.LabyrinthFloor++;
            // A labyrinth floor cleared above the held one is held from now (the old one's dust gathered first).
            if (clear && s.RoomType == RoomType.LABYRINTH && floor > c.HeldFloor) { Gather(c); c.HeldFloor = floor; c.DustSince = DateTime.UtcNow; }
            if (clear && s.RoomType == RoomType.LABYRINTH) c.RankPoints[(uint)RankType.LABYRINTH] = c.RankPoints.GetValueOrDefault((uint)RankType.LABYRINTH) + point;
            if (clear && s.RoomType == RoomType.DAILY)
            {
                DailyDungeonDay(c);
                c.DailyFloor = Math.Max(c.DailyFloor, floor + 1);
                uint today = Math.Min(DailyMaxPoint, c.DailyPoint + point);   // today's points capped, the ranking's adding what they gained
                c.RankPoints[(uint)RankType.DAILY_DUNGEON] = c.RankPoints.GetValueOrDefault((uint)RankType.DAILY_DUNGEON) + today - c.DailyPoint;
                c.DailyPoint = today;
            }
            var rewards = clear ? new[] { Store.Gain(c, Store.Gold, gold) } : null;
            // A tower floor given up falls (status 2, no hp) until a member repairs it.
            GuildTowerInfo fallen = clear ? null : s.Account.Guild?.Towers.FirstOrDefault(t => s.RoomType == RoomType.GUILD_TOWER && t.stageIndex == s.StageIndex);
            if (fallen != null) { fallen.status = 2; fallen.hp = 0; }
            // A tower floor's result scores the HP its mobs lost: what they had when they appeared (Floor), what they have left (none on a clear).
            uint startHp = (uint)Data.Mobs(s.StageIndex).Sum(m => m.hp);
            uint endHp = clear ? 0 : FloorMobs.TryGetValue(s.Room, out Dictionary<uint, uint> left) ? (uint)left.Values.Sum(hp => hp) : startHp;
            if (s.RoomType == RoomType.GUILD_TOWER)
            {
                c.RankPoints[(uint)RankType.RT_Tower_Attack] = c.RankPoints.GetValueOrDefault((uint)RankType.RT_Tower_Attack) + startHp - endHp;
                s.SendAfter("GUILD_TOWER_END_NOTI", Answers.Msg<GuildTowerEndNoti>(new { clearRewards = rewards, startHp, endHp, maxHp = startHp }));
            }
            else
            {
                s.SendAfter("END_GAME_NOTI", Answers.Msg<EndGameNoti>(new
                {
                    endType = clear ? EndGameNoti.EndType.ENDTYPE_KILLGUEST : 0, roundNo = clear ? floor : 0, rewards, avatarItems = clear ? AvatarExp(c, 1) : null,
                    dailyDungeonCtx = new { dungeonType = DungeonType, floor, point, nextFloor = floor + 1, nextFloorStageIndex = floor < floors.Count ? floors[(int)floor].U("stageIndex") : 0 },
                }));
            }
        }

        static readonly uint[] BlessLevels = { 10, 20, 30 };   // the level-up blessing's rewards, BlessGems each
        const uint BlessGems = 100;

        /// <summary>The blessing's rewards as they stand: received, to take (bought and the level reached), or not yet.</summary>
        static List<LevelupBlessRewardInfo> Blessings(Character c)
        {
            return BlessLevels.Select(level => Answers.Msg<LevelupBlessRewardInfo>(new { level, value = BlessGems.ToString(), receipt = c.BlessTaken.Contains(level)
                ? LevelupBlessReceipt.Received : c.Blessed && level <= c.Level ? LevelupBlessReceipt.LEVELUP_BLESS_AVAILABLE : LevelupBlessReceipt.PURCHASE_COMPLETED })).ToList();
        }

        static ProductInfo Product(Dictionary<string, JsonElement> p)
        {
            var info = Answers.Msg<ProductInfo>(new
            {
                productCode = p["productCode"].GetString(), productCategory = p["productCategory"].GetUInt32(), itemType = p["itemType"].GetUInt32(),
                stackCount = p["stackCount"].GetUInt32(), flags = p["flags"].GetString(), sortOrder = p["sortOrder"].GetUInt32(),
                classType = p.ContainsKey("classType") ? p["classType"].GetUInt32() : 0, limitCount = p.ContainsKey("limitCount") ? p["limitCount"].GetUInt32() : 0,
                gachaRewardItems = Gacha(p),
            });
            Answers.Set(info.priceInfo, new { priceItemType = p["priceItemType"].GetUInt32(), priceOri = p["price"].GetUInt32(), priceSale = p["price"].GetUInt32() });
            // A store price only for a product sold in the store (an iapId): one priced in the game's currency has none.
            if (p["iapId"].GetString().Length == 0) info.iapPriceInfo = null;
            else Answers.Set(info.iapPriceInfo, new { iapId = p["iapId"].GetString(), dollarPrice = p.ContainsKey("dollarPrice") ? p["dollarPrice"].GetSingle() : 0 });
            return info;
        }

        /// <summary>A gacha product's possible items (products.json's "gacha"), else none.</summary>
        static List<uint> Gacha(Dictionary<string, JsonElement> p)
        {
            return p.ContainsKey("gacha") ? p["gacha"].EnumerateArray().Select(e => e.GetUInt32()).ToList() : null;
        }

        /// <summary>A product sold for the game's currency is paid with it; one sold in the store (an iapId) only with the store's receipt
        /// of its order (what the platform SDK answers a paid purchase, which only a test's own call makes), else it answers unpaid.
        /// The level-up blessing's package (sale 11) opens the blessing.</summary>
        static ProductBuyAns Buy(Character c, ProductBuyReq req)
        {
            Dictionary<string, JsonElement> p = Store.Products.FirstOrDefault(x => x["productCode"].GetString() == req.productCode || (req.iapId.Length > 0 && x["iapId"].GetString() == req.iapId));
            if (p == null) return Answers.Msg<ProductBuyAns>(new { errorCode = ErrorCode.ProductNoExsit });
            uint priceType = p["priceItemType"].GetUInt32(), price = p["price"].GetUInt32();
            bool store = req.iapId.Length > 0 || p["flags"].GetString().Contains("C");
            if (store && !Receipt(req, p["iapId"].GetString()))
                return Answers.Msg<ProductBuyAns>(new { errorCode = ErrorCode.FailedBuyProduct, req.orderId });
            if (store) priceType = price = 0;
            if (p.ContainsKey("sale") && p["sale"].GetInt32() == 11) c.Blessed = true;
            if (!Store.Pay(c.Owner, priceType, price))
                return Answers.Msg<ProductBuyAns>(new { errorCode = NotEnough(priceType) });
            // A gacha product gives one of its items, drawn at random, instead of its box.
            List<uint> gacha = Gacha(p);
            ItemInfo bought = gacha == null ? Store.Gain(c, p["itemType"].GetUInt32(), p["stackCount"].GetUInt32()) : Store.Gain(c, gacha[Random.Shared.Next(gacha.Count)], 1);
            return Answers.Msg<ProductBuyAns>(new
            {
                items = new[] { bought }, priceItemType = priceType, rest = Store.Rest(c.Owner, priceType), productInfo = Product(p),
            });
        }

        /// <summary>Whether the request carries the store's receipt of its order for that store product.</summary>
        static bool Receipt(ProductBuyReq req, string iapId)
        {
            try
            {
                JsonElement r = JsonDocument.Parse(req.originalData).RootElement;
                return iapId.Length > 0 && req.orderId.Length > 0 && r.GetProperty("orderId").GetString() == req.orderId && r.GetProperty("productId").GetString() == iapId;
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException) { return false; }
        }

        static BuySkillAns BuySkill(Character c, BuySkillReq req)
        {
            SkillInfo have = c.Skills.FirstOrDefault(x => x.skillIndex == req.skillIndex);
            uint level = (have?.skillLevel ?? 0) + 1;
            TableRow row = Data.Skill(c.ClassType, req.skillIndex, level);
            uint currency = req.useGem ? Store.Gem : Store.Gold;
            if (row == null) return Answers.Msg<BuySkillAns>(new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
            if (!Store.Pay(c.Owner, currency, row.U(req.useGem ? "priceGem" : "priceGold")))
                return Answers.Msg<BuySkillAns>(new { errorCode = NotEnough(currency) });
            if (have == null) c.Skills.Add(Answers.Msg<SkillInfo>(new { req.skillIndex, skillLevel = level }));
            else have.skillLevel = level;
            return Answers.Msg<BuySkillAns>(new { rest = Store.Rest(c.Owner, currency) });
        }

        static object Equip(Character c, ulong iid, bool on, object ans)
        {
            ItemInfo item = c.Items.FirstOrDefault(i => i.iid == iid);
            if (item == null) return Answers.Set(ans, new { errorCode = ErrorCode.COMMON_NOT_EXISTED_IN_DB });
            // One item a slot (JDGameData.Equip): what the slot held comes off.
            Func<ItemInfo, uint> slot = i => Data.Rows("ItemDataTable").FirstOrDefault(r => r.U("itemType") == i.itemType)?.U("category") ?? 0;
            foreach (ItemInfo old in c.Items.Where(i => on && i != item && c.Equipped.Contains(i.iid) && slot(i) == slot(item)).ToList())
                Equip(c, old.iid, false, ans);
            if (on) c.Equipped.Add(iid);
            else c.Equipped.Remove(iid);
            item.status = on ? ItemStatus.ITEM_STATUS_EQUIPPED : ItemStatus.ITEM_STATUS_NORMAL;
            // The equip's answer carries the sets' counts, the client applying them (InventoryController.ItemActions.cs).
            return Answers.Set(ans, new { iid, itemInfo = item, setItemInfos = Sets(c) });
        }
    }
}
