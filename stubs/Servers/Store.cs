// Stand-in for the game's servers: the accounts, kept in memory while the program runs
// (characters, items and currencies, skills, stages, mail, friends, guild, tutorial progress),
// and the server data read from 002_Tutorial/Data/*.json (products, starting items).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using obritia.Common;

namespace Servers
{
    public class Character
    {
        public Account Owner;
        public uint Csn, ClassType, Level = 1, Exp, SlotNo, InvenSize = 30, RuneSetNo = 1;
        public uint Given;   // what it gave to its guild's tower (UpgradeGuildTowerReq), its contribution's rank
        public string Name;
        public List<ItemInfo> Items = new List<ItemInfo>();
        public List<SkillInfo> Skills = new List<SkillInfo>();
        public List<StageInfo> Stages = new List<StageInfo>();
        public List<ulong> Equipped = new List<ulong>();
        public List<RuneInfo> Runes = new List<RuneInfo>();   // two sets of four slots
        public bool Blessed;   // the level-up blessing's package bought
        public HashSet<uint> BlessTaken = new HashSet<uint>();   // the blessing's levels whose reward was taken
        public uint DailyFloor = 1, DailyReruns, DailyPoint, LabyrinthFloor = 1, TowerEntries, TowerRepairs;   // the daily dungeon's and the labyrinth's next floor, the daily retries, today's daily points, guild tower entries and free tower repairs
        public uint HeldFloor, DustStock;   // the labyrinth's held floor (its highest cleared) and the fairy dust it gathered (Game.Gather)
        public DateTime DustSince;   // when the held floor's hour of fairy dust began
        public Dictionary<uint, uint> RankPoints = new Dictionary<uint, uint>();   // the points played, by RankType
        public Dictionary<uint, (uint Kills, uint Deaths, uint Wins, uint Losses)> Ladder = new Dictionary<uint, (uint Kills, uint Deaths, uint Wins, uint Losses)>();   // by a ladder's RankType: its matches' kills and deaths (Game.LadderRecord), wins and losses
        public List<uint> CraftList = new List<uint>(), RuneList = new List<uint>();   // the workshop's and the rune shop's recipes, a slot each
        public DateTime CraftMade, RuneMade;   // when each list was drawn
        public DateTime DailyDungeonDay;   // the day (UTC) of DailyFloor, DailyReruns, DailyPoint, TowerEntries and TowerRepairs (Game.DailyDungeonDay)
        public HashSet<(uint, DateTime)> Crafted = new HashSet<(uint, DateTime)>();   // the workshop's slots crafted, each with its list's CraftMade
    }

    public class Mail
    {
        public uint MailNo, ItemType, Count;
        public MailInfo.MailType Type = MailInfo.MailType.MT_LOGINBONUS;
        public string Target = "";   // the name its message shows (a guild's, a friend's)
        public DateTime Sent = DateTime.UtcNow;   // a mail is kept MailDays days from it
        public const int MailDays = 7;
    }

    public class Guild
    {
        public uint Gsn, MarkType, MarkColor, MarkBGColor;
        public uint TowerJoin;   // the master's tower entry setting (SetGuildTowerJoinFlagReq): 1 joining, 0 not
        public string Name, Notice = "";
        public List<Account> Members = new List<Account>();
        public List<Account> Vices = new List<Account>();   // the vice masters
        public List<uint> Invited = new List<uint>();   // csn of each character invited
        // The guild's tower: one floor, at level 1 when the guild is made, undamaged (hp 0 on a floor that stands: the client
        // shows it full, at the max HP it works out from the defender).
        public List<GuildTowerInfo> Towers = new List<GuildTowerInfo> { new GuildTowerInfo { floor = 1, level = 1 } };
    }

    public class Account
    {
        public string Id;
        public uint Usn;
        public ulong Key;
        public bool NewUser = true;
        public List<Character> Chars = new List<Character>();
        public List<ItemInfo> Wallet = new List<ItemInfo>();   // currencies and class unlock items, shared by the characters
        public Character Selected;
        public List<Mail> Mails = new List<Mail>();
        public List<uint> Friends = new List<uint>();   // csn of each friend
        public List<uint> FriendRequests = new List<uint>();
        public uint FriendPoint;
        public Dictionary<uint, uint> HeartSent = new Dictionary<uint, uint>();   // by a friend's csn: when this account last sent it a heart
        public Guild Guild;
        public uint GuildAttendTime, GuildRewardTime;   // when this account last came to its guild, and last took the guild's reward
        public List<TutorialInfo> Tutorials = new List<TutorialInfo>();
        public HashSet<string> Rewarded = new HashSet<string>();   // achievements and missions rewarded
        public DateTime DailyDate;   // the day the daily reward was last given
        public uint DailyDay;        // which day of the week's rewards that was (1 to 7)
        public DateTime RouletteDate;   // the day of the last free roulette spin
        public DateTime[] AIWins = new DateTime[3];   // the day (UTC) each AI match difficulty (easy, normal, hard) last paid its gems
        public Dictionary<uint, DateTime> Due = new Dictionary<uint, DateTime>();   // by wallet counter below its max: when its next point comes (Game.Recharge)
    }

    public static class Store
    {
        public const string GameVersion = "1.4.6";   // JDConfig.GameVersion
        public const uint Gold = 900005, Gem = 900006, Energy = 900007, PvpTicket = 900008;   // PridaRix.JDItemID
        public static readonly object Lock = new object();
        public static int GamePort, CommPort;
        public static uint DustHour = 3600;   // the seconds a held labyrinth floor takes to gather its rate of fairy dust
        public static readonly List<Account> Accounts = new List<Account>();
        public static readonly List<Guild> Guilds = new List<Guild>();
        static uint _next = 1000;
        static ulong _iid = 1;

        /// <summary>Products the shop lists: Data/products.json, each {productCode, itemType, stackCount, priceItemType, price, flags, iapId, sale?}.</summary>
        public static List<Dictionary<string, JsonElement>> Products = new List<Dictionary<string, JsonElement>>();
        /// <summary>
        /// Data/start.json: what an account starts with ("wallet", "mails"), a new character ("items", "weapons": [class, itemType, durability],
        /// "level": [level, exp], the experience the client counts that level from; "levelExp": the exp each level starts at, from 1, as the
        /// client's JDLevelUpTable counts them), a death match's seconds ("deathMatch"), the week's daily rewards ("daily") and the roulette's prizes by slot ("roulette"),
        /// each [itemType, count] (a wallet counter may add its maximum); "recharge": [itemType, seconds], the seconds a wallet counter below its maximum takes to gain one.
        /// </summary>
        public static Dictionary<string, uint[][]> Start = new Dictionary<string, uint[][]>();

        public static void Load(string dataDir)
        {
            Products = JsonSerializer.Deserialize<List<Dictionary<string, JsonElement>>>(File.ReadAllText(Path.Combine(dataDir, "products.json")));
            Start = JsonSerializer.Deserialize<Dictionary<string, uint[][]>>(File.ReadAllText(Path.Combine(dataDir, "start.json")));
            // SERVERS_START_LEVEL ("level,exp") starts new characters at another level than start.json's.
            string level = Environment.GetEnvironmentVariable("SERVERS_START_LEVEL");
            if (!string.IsNullOrEmpty(level)) Start["level"] = new[] { level.Split(',').Select(uint.Parse).ToArray() };
            // SERVERS_PVP_TICKETS: the PvP tickets a new account starts with, of as many, instead of start.json's wallet's.
            string tickets = Environment.GetEnvironmentVariable("SERVERS_PVP_TICKETS");
            if (!string.IsNullOrEmpty(tickets)) Start["wallet"] = Start["wallet"].Select(w => w[0] == PvpTicket ? new[] { w[0], uint.Parse(tickets), uint.Parse(tickets) } : w).ToArray();
            // SERVERS_DEATHMATCH_SEC: a death match's length in seconds instead of start.json's "deathMatch".
            string match = Environment.GetEnvironmentVariable("SERVERS_DEATHMATCH_SEC");
            if (!string.IsNullOrEmpty(match)) Start["deathMatch"] = new[] { new[] { uint.Parse(match) } };
            // SERVERS_BOSSRAID_SEC: a boss raid's time limit in seconds instead of start.json's "bossRaid".
            string raid = Environment.GetEnvironmentVariable("SERVERS_BOSSRAID_SEC");
            if (!string.IsNullOrEmpty(raid)) Start["bossRaid"] = new[] { new[] { uint.Parse(raid) } };
            // SERVERS_RECHARGE_SEC: the seconds each counter of start.json's "recharge" takes to gain one, instead of its own.
            string recharge = Environment.GetEnvironmentVariable("SERVERS_RECHARGE_SEC");
            if (!string.IsNullOrEmpty(recharge)) Start["recharge"] = Start["recharge"].Select(r => new[] { r[0], uint.Parse(recharge) }).ToArray();
            // SERVERS_FAIRYDUST_SEC: the seconds of a held labyrinth floor's hour of fairy dust, instead of 3600.
            string dust = Environment.GetEnvironmentVariable("SERVERS_FAIRYDUST_SEC");
            if (!string.IsNullOrEmpty(dust)) DustHour = uint.Parse(dust);
        }

        public static uint NextId() { return ++_next; }

        public static Account Login(string id)
        {
            Account a = Accounts.FirstOrDefault(x => x.Id == id);
            if (a == null)
            {
                a = new Account { Id = id, Usn = NextId() };
                foreach (uint[] it in Start["wallet"]) a.Wallet.Add(Answers.Set(NewItem(it[0], it[1]), new { maxCount = it.Length > 2 ? it[2] : 0 }) as ItemInfo);
                foreach (uint[] m in Start["mails"]) a.Mails.Add(new Mail { MailNo = NextId(), ItemType = m[0], Count = m[1] });
                Accounts.Add(a);
            }
            a.Key = (ulong)new Random().Next(1, int.MaxValue);
            return a;
        }

        public static Account ByKey(string id, ulong key)
        {
            return Accounts.FirstOrDefault(x => x.Id == id && x.Key == key);
        }

        public static Character ByCsn(uint csn)
        {
            return Accounts.SelectMany(a => a.Chars).FirstOrDefault(c => c.Csn == csn);
        }

        public static Account OwnerOf(uint csn)
        {
            return Accounts.FirstOrDefault(a => a.Chars.Any(c => c.Csn == csn));
        }

        public static bool NameTaken(string name)
        {
            return Accounts.SelectMany(a => a.Chars).Any(c => c.Name == name);
        }

        public static ItemInfo NewItem(uint itemType, uint count)
        {
            // Equipment enchants up to +10. An item is of its ItemDataTable level, with the stats of that level (Stats).
            TableRow row = Data.Rows("ItemDataTable").FirstOrDefault(r => r.U("itemType") == itemType);
            var item = Answers.Msg<ItemInfo>(new { iid = _iid++, itemType, stackCount = count, itemLevel = Math.Max(1, row?.U("itemLevel") ?? 1), durability = 100, maxDurability = 100,
                maxEnchantLevel = Data.Equipment(itemType) ? 10 : 0 });
            Stats(item);
            // Its maxExp, the exp of its top enchant level (the client's ItemEnchantTable.GetMinExp of maxEnchantLevel).
            if (item.maxEnchantLevel > 0) item.maxExp = Game.EnchantExps()[Math.Min((int)item.maxEnchantLevel, Game.EnchantExps().Count) - 1];
            // A jewel or a rune (item categories 14 to 25) carries one option, as the client shows it: attack by its grade.
            if (row != null && row.U("category") >= 14 && row.U("category") <= 25) item.options.Add(Answers.Msg<ItemOption>(new { index = 1, val = 10 * (row.U("grade") + 1) }));
            // An unidentified item (category 26) is known only once identified.
            if (row != null && row.U("category") == 26) item.status = ItemStatus.ITEM_STATUS_UNIDENTIFIED;
            // Equipment of magic grade and above has an empty jewel socket (option 34).
            if (row != null && Data.Equipment(itemType) && row.U("grade") >= 1) item.options.Add(Answers.Msg<ItemOption>(new { index = 34, optionNo = 1 }));
            return item;
        }

        /// <summary>
        /// Sets an item's stat values at its level and enchant level, as the client reckons them (ItemData.GetMinVal/GetMaxVal by
        /// ItemLevelStatsTable's row of its level, the last past the table, then 3% more an enchant level, ItemData.CloneWithEnchant):
        /// a weapon's attack by its grade's low and high factor, armour's by the low factor and its slot's share, an ancient amulet's
        /// HP, ring's PvP attack, talisman's element attack; other items none.
        /// </summary>
        public static void Stats(ItemInfo item)
        {
            TableRow row = Data.Rows("ItemDataTable").FirstOrDefault(r => r.U("itemType") == item.itemType);
            List<TableRow> levels = Data.Rows("ItemLevelStatsTable").ToList();
            if (row == null || levels.Count == 0) return;
            TableRow stats = levels[Math.Min((int)Math.Max(1, item.itemLevel), levels.Count) - 1];
            uint category = row.U("category"), grade = Math.Min(row.U("grade"), 5), min = 0, max = 0;
            float[] low = { 0.7f, 0.82f, 0.94f, 1.06f, 1.18f, 1.3f }, high = { 1f, 1.12f, 1.24f, 1.36f, 1.48f, 1.6f };
            float share = category == 3 ? 0.4f : category == 2 ? 0.25f : category == 4 || category == 5 ? 0.175f : 1f;
            if (category == 1)
            {
                min = (uint)Math.Round(stats.U("attack") * low[grade], 0, MidpointRounding.AwayFromZero);
                max = (uint)Math.Round(stats.U("attack") * high[grade], 0, MidpointRounding.AwayFromZero);
            }
            else if (category >= 2 && category <= 5 || category == 9 || category == 10)
                min = max = (uint)Math.Round(stats.U("armor") * low[grade] * share, 0, MidpointRounding.AwayFromZero);
            else if (grade == 5 && category >= 6 && category <= 8)
                min = max = stats.U(category == 6 ? "hp" : category == 7 ? "pvp_attack" : "elem_attack");
            item.minVal = (uint)(min * (1f + item.enchantLevel * 0.03f) + 0.5f);
            item.maxVal = (uint)(max * (1f + item.enchantLevel * 0.03f) + 0.5f);
        }

        static bool InWallet(uint itemType)
        {
            return itemType / 100 == 9000 || itemType / 100000 == 51;   // the account's counters (gold, gem, energy, tickets) and class unlocks
        }

        /// <summary>The character's item of that type (a currency: the account's).</summary>
        public static ItemInfo Item(Character c, uint itemType)
        {
            return (InWallet(itemType) ? c.Owner.Wallet : c.Items).FirstOrDefault(i => i.itemType == itemType);
        }

        /// <summary>Adds count of itemType: a currency or other stackable item adds to its stack. Returns the item as it now is.</summary>
        public static ItemInfo Give(Character c, uint itemType, uint count)
        {
            ItemInfo have = InWallet(itemType) || Data.Stackable(itemType) ? Item(c, itemType) : null;
            if (have != null)
            {
                have.stackCount += count;
                return have;
            }
            ItemInfo item = NewItem(itemType, count);
            (InWallet(itemType) ? c.Owner.Wallet : c.Items).Add(item);
            return item;
        }

        /// <summary>
        /// Gives as Give does, and answers what was gained: for a stack, the item with the count given
        /// (the client adds it to its stack, JDGameData.AddSelCharItem).
        /// </summary>
        public static ItemInfo Gain(Character c, uint itemType, uint count)
        {
            ItemInfo item = Give(c, itemType, count);
            if (item.stackCount == count) return item;
            return Answers.Msg<ItemInfo>(new { item.iid, item.itemType, stackCount = count, item.itemLevel, item.durability, item.maxDurability });
        }

        /// <summary>Takes count of an account's currency; false (and nothing taken) when there is too little.</summary>
        public static bool Pay(Account a, uint itemType, uint count)
        {
            ItemInfo have = a.Wallet.FirstOrDefault(i => i.itemType == itemType);
            if (count == 0) return true;
            if (have == null || have.stackCount < count) return false;
            have.stackCount -= count;
            if (have.stackCount < have.maxCount && !a.Due.ContainsKey(itemType)) Game.Recharge(a, have);   // below its maximum: it recharges
            return true;
        }

        public static uint Rest(Account a, uint itemType)
        {
            return a.Wallet.FirstOrDefault(i => i.itemType == itemType)?.stackCount ?? 0;
        }
    }
}
