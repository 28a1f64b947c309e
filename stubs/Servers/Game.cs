// Stand-in for the game's game server (one for every game-server type): one small handler per
// request that the answer needs, built from the request and the account kept in Store; any other
// request gets its answer type with errorCode OK (TcpServer). No game logic beyond the answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using obritia.Common;
using obritia.Game;
using obritia.Login;
using obritia.Shop;

namespace Servers
{
    public static class Game
    {
        static uint _roomNo = 100;

        public static TcpServer Server(int port)
        {
            var server = new TcpServer("game", port);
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
                if (s.Account.Selected == null) return Answers.Msg<CharSelectAns>(new { errorCode = Answers.Error("NOT_EXIST_CHAR") });
                return Answers.Msg<CharSelectAns>(new { charData = Total(s.Account, s.Account.Selected) });
            });
            server.On<TutorialInfoReq>((s, req) => Answers.Msg<TutorialInfoAns>(new { tutorialInfos = s.Account.Tutorials }));
            server.On<TutorialReq>((s, req) =>
            {
                s.Account.Tutorials.RemoveAll(t => t.seq == req.seq);
                s.Account.Tutorials.Add(Answers.Msg<TutorialInfo>(new { csn = s.Account.Selected.Csn, req.seq, trigger_num = req.triggerNum }));
                return Answers.Msg<TutorialAns>();
            });
            server.On<obritia.Comm.CreateGuildReq>((s, req) => Comm.CreateGuild(s.Account, req));
            server.On<EnterRoomReq>((s, req) => EnterRoom(s, req));
            server.On<EndStageReq>((s, req) => EndStage(s, req));
            server.On<ProductListReq>((s, req) => Answers.Msg<ProductListAns>(new
            {
                products = Store.Products.Where(p => !p.ContainsKey("classType") || p["classType"].GetUInt32() == req.classType).Select(Product).ToList(),
                friendPoint = s.Account.FriendPoint,
            }));
            server.On<ProductBuyCheckReq>((s, req) => Answers.Msg<ProductBuyCheckAns>(new
            {
                errorCode = Store.Products.Any(p => p["productCode"].GetString() == req.productCode) ? ErrorCode.OK : Answers.Error("NOT_EXIST_PRODUCT"),
            }));
            server.On<ProductBuyReq>((s, req) => Buy(s.Account.Selected, req));
            server.On<BuySkillReq>((s, req) => BuySkill(s.Account.Selected, req));
            server.On<EquipItemReq>((s, req) => Equip(s.Account.Selected, req.iid, true, Answers.Msg<EquipItemAns>()));
            server.On<UnequipItemReq>((s, req) => Equip(s.Account.Selected, req.iid, false, Answers.Msg<UnequipItemAns>()));
            server.On<RemoveItemReq>((s, req) =>
            {
                Character c = s.Account.Selected;
                ItemInfo item = c.Items.FirstOrDefault(i => i.iid == req.iid);
                if (item == null) return Answers.Msg<RemoveItemAns>(new { errorCode = Answers.Error("NOT_EXIST_ITEM") });
                c.Items.Remove(item);
                Store.Give(c, Store.Gold, 100 * Math.Max(1, item.itemLevel));
                return Answers.Msg<RemoveItemAns>(new { restGold = Store.Item(c, Store.Gold).stackCount });
            });
            server.On<MailListReq>((s, req) => Answers.Msg<MailListAns>(new
            {
                mails = s.Account.Mails.Select(m => Answers.Msg<MailInfo>(new { mailNo = m.MailNo, csn = s.Account.Selected?.Csn ?? 0, giftType = m.ItemType, giftCount = m.Count })).ToList(),
            }));
            server.On<RecvMailReq>((s, req) =>
            {
                Mail m = s.Account.Mails.FirstOrDefault(x => x.MailNo == req.mailNo);
                if (m == null) return Answers.Msg<RecvMailAns>(new { errorCode = Answers.Error("NOT_EXIST_MAIL") });
                s.Account.Mails.Remove(m);
                ItemInfo item = Store.Give(s.Account.Selected, m.ItemType, m.Count);
                return Answers.Msg<RecvMailAns>(new { itemInfo = item, mailCount = s.Account.Mails.Count });
            });
            return server;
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
            var locked = new uint[] { 3, 4, 5 }.Where(t => a.Chars.All(c => c.ClassType != t));
            return Answers.Msg<CharListAns>(new
            {
                chars = a.Chars.Select(Brief).ToList(),
                unlockInfos = locked.Select(t => Answers.Msg<CharListAns.ClassUnlockInfo>(new { classType = t, goldPrice = 50000, gemPrice = 300, levelByGoldUnlock = 20 })).ToList(),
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
            var c = new Character { Csn = Store.NextId(), Name = name, ClassType = req.classType, SlotNo = req.slotNo, Level = Math.Max(1, req.level), Exp = req.exp };
            foreach (uint[] it in Store.Start["items"]) Store.Give(c, it[0], it[1]);
            foreach (uint[] w in Store.Start["weapons"].Where(w => w[0] == c.ClassType))
                c.Equipped.Add(Store.Give(c, w[1], 1).iid);
            c.Skills.AddRange(Data.AutoLearnSkills(c.ClassType));
            a.Chars.Add(c);
            a.NewUser = false;
            return Answers.Msg<CreateCharAns>(new { info = Brief(c), exp = c.Exp, invenSize = c.InvenSize });
        }

        static CharacterTotalInfo Total(Account a, Character c)
        {
            var total = Answers.Msg<CharacterTotalInfo>(new { items = c.Items, skills = c.Skills, stages = c.Stages, runeSetNo = c.RuneSetNo });
            Answers.Set(total.simpleInfo, new
            {
                usn = a.Usn, charNo = c.Csn, name = c.Name, objectType = c.ClassType, level = c.Level, exp = c.Exp,
                slotNo = c.SlotNo, invenSize = c.InvenSize, langId = Lang.e_En, guildName = a.GuildName ?? "",
            });
            Answers.Set(total.instanceInfo, new { objectId = c.Csn, curHp = 1000, curMp = 100, maxHp = 1000 });
            return total;
        }

        static EnterRoomAns EnterRoom(Session s, EnterRoomReq req)
        {
            Account a = s.Account;
            Character c = a.Selected;
            bool village = (int)req.type == 0;
            uint roomNo = village ? 1 : ++_roomNo;
            TableRow stage = village ? null : Data.Stage(req.levelIndex);
            var ans = Answers.Msg<EnterRoomAns>(new
            {
                req.type, roomNo, stageIndex = req.levelIndex, req.isPublic, hostObjectId = c.Csn, resurrectLimit = 3,
                players = new List<CharacterTotalInfo> { Total(a, c) }, teamId = new List<uint> { 1 }, ready = new List<bool> { true },
                restEnergy = Store.Item(c, Store.Energy)?.stackCount ?? 0, restGem = Store.Item(c, Store.Gem)?.stackCount ?? 0,
                mobInfos = Data.Mobs(req.levelIndex),
            });
            Answers.Set(ans.villageContext, new
            {
                mailCount = a.Mails.Count, craftOpenLevel = 5, dailyDungeonOpenLevel = 8, bossRaidOpenLevel = 20, guildCreateLevel = 10,
                dmAiOpenLevel = 5, dmPersonalOpenLevel = 10, dmGuildOpenLevel = 15, heroSkillOpenLevel = 15, labyrinthOpenLevel = 12,
                runeBreakMatCounts = new uint[] { 1, 2, 3, 4, 5 }, runeUnequipGold = new uint[] { 100, 200, 300, 400, 500 },
            });
            Answers.Set(ans.priceContext, new { campaignNormalEnergy = 5, campaignHardEnergy = 8, campaignResurrectGem = 10, hpPotionGold = 50, mpPotionGold = 50 });
            if (!village && stage != null)
            {
                uint cost = ans.priceContext.campaignNormalEnergy;
                if (!Store.Pay(c, Store.Energy, cost)) return Answers.Msg<EnterRoomAns>(new { errorCode = Answers.Error("COMMON_NOT_ENOUGH_ENERGY") });
                ans.costEnergy = cost;
                ans.restEnergy = Store.Item(c, Store.Energy).stackCount;
            }
            s.RoomNo = (ushort)roomNo;
            s.StageIndex = stage == null ? 0 : req.levelIndex;
            return ans;
        }

        static EndStageAns EndStage(Session s, EndStageReq req)
        {
            Character c = s.Account.Selected;
            uint stageIndex = s.StageIndex;
            var loot = ((System.Collections.IEnumerable)req.lootItems).Cast<object>().Select(l => Answers.Get(l, "itemInfo") as ItemInfo).Where(i => i != null)
                .Select(i => Store.Give(c, i.itemType, Math.Max(1, i.stackCount))).ToList();
            c.Exp = Math.Max(c.Exp, req.exp);
            TableRow stage = Data.Stage(stageIndex);
            StageInfo info = c.Stages.FirstOrDefault(x => x.stageIndex == stageIndex);
            if (info == null && stage != null)
            {
                info = Answers.Msg<StageInfo>(new { stageIndex, stageNo = stage.U("stageNo"), section = stage.U("section") });
                c.Stages.Add(info);
            }
            if (info != null) info.grade = Math.Max(info.grade, req.rank);
            var ans = Answers.Msg<EndStageAns>(new { lootItems = loot, stageInfo = info, updatedItems = new[] { Store.Item(c, Store.Gold) } });
            ans.challengeRewardItem = null;
            return ans;
        }

        static ProductInfo Product(Dictionary<string, JsonElement> p)
        {
            var info = Answers.Msg<ProductInfo>(new
            {
                productCode = p["productCode"].GetString(), productCategory = p["productCategory"].GetUInt32(), itemType = p["itemType"].GetUInt32(),
                stackCount = p["stackCount"].GetUInt32(), flags = p["flags"].GetString(), sortOrder = p["sortOrder"].GetUInt32(),
                classType = p.ContainsKey("classType") ? p["classType"].GetUInt32() : 0,
            });
            Answers.Set(info.priceInfo, new { priceItemType = p["priceItemType"].GetUInt32(), priceOri = p["price"].GetUInt32(), priceSale = p["price"].GetUInt32() });
            Answers.Set(info.iapPriceInfo, new { iapId = p["iapId"].GetString() });
            return info;
        }

        /// <summary>In-game currency only: a store purchase (a receipt, or a product sold for money) answers unpaid.</summary>
        static ProductBuyAns Buy(Character c, ProductBuyReq req)
        {
            Dictionary<string, JsonElement> p = Store.Products.FirstOrDefault(x => x["productCode"].GetString() == req.productCode || (req.iapId.Length > 0 && x["iapId"].GetString() == req.iapId));
            if (p == null) return Answers.Msg<ProductBuyAns>(new { errorCode = Answers.Error("NOT_EXIST_PRODUCT") });
            uint priceType = p["priceItemType"].GetUInt32(), price = p["price"].GetUInt32();
            if (req.iapId.Length > 0 || p["flags"].GetString().Contains("C"))
                return Answers.Msg<ProductBuyAns>(new { errorCode = Answers.Error("INVALID_RECEIPT"), req.orderId });
            if (!Store.Pay(c, priceType, price))
                return Answers.Msg<ProductBuyAns>(new { errorCode = priceType == Store.Gold ? ErrorCode.COMMON_NOT_ENOUGH_GOLD : ErrorCode.COMMON_NOT_ENOUGH_GEM });
            ItemInfo bought = Store.Give(c, p["itemType"].GetUInt32(), p["stackCount"].GetUInt32());
            return Answers.Msg<ProductBuyAns>(new
            {
                items = new[] { bought, Store.Item(c, priceType) }, priceItemType = priceType, rest = Store.Item(c, priceType).stackCount, productInfo = Product(p),
            });
        }

        static BuySkillAns BuySkill(Character c, BuySkillReq req)
        {
            SkillInfo have = c.Skills.FirstOrDefault(x => x.skillIndex == req.skillIndex);
            uint level = (have?.skillLevel ?? 0) + 1;
            TableRow row = Data.Skill(req.skillIndex, level);
            uint currency = req.useGem ? Store.Gem : Store.Gold;
            if (row == null) return Answers.Msg<BuySkillAns>(new { errorCode = Answers.Error("NOT_EXIST_SKILL") });
            if (!Store.Pay(c, currency, row.U(req.useGem ? "priceGem" : "priceGold")))
                return Answers.Msg<BuySkillAns>(new { errorCode = req.useGem ? ErrorCode.COMMON_NOT_ENOUGH_GEM : ErrorCode.COMMON_NOT_ENOUGH_GOLD });
            if (have == null) c.Skills.Add(Answers.Msg<SkillInfo>(new { req.skillIndex, skillLevel = level }));
            else have.skillLevel = level;
            return Answers.Msg<BuySkillAns>(new { rest = Store.Item(c, currency).stackCount });
        }

        static object Equip(Character c, ulong iid, bool on, object ans)
        {
            ItemInfo item = c.Items.FirstOrDefault(i => i.iid == iid);
            if (item == null) return Answers.Set(ans, new { errorCode = Answers.Error("NOT_EXIST_ITEM") });
            if (on) c.Equipped.Add(iid);
            else c.Equipped.Remove(iid);
            return Answers.Set(ans, new { iid, itemInfo = item });
        }
    }
}
