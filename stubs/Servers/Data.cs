// Stand-in for the game's servers: what the server side reads of 002_Tutorial/Data (the game
// tables' rows, as JSON, mobs.json: the mobs of each stage, drops.json: the drop boxes of each stage).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using obritia.Common;

namespace Servers
{
    /// <summary>One row of a game table, read by member name.</summary>
    public class TableRow
    {
        public JsonElement Json;
        public uint U(string name) { return Json.TryGetProperty(name, out JsonElement v) ? v.GetUInt32() : 0; }
        /// <summary>A stage's room type: the first of its stageTypes.</summary>
        public uint Type { get { return Json.TryGetProperty("stageTypes", out JsonElement v) && v.GetArrayLength() > 0 ? v[0].GetUInt32() : 0; } }
    }

    public static class Data
    {
        static readonly Dictionary<string, List<TableRow>> Tables = new Dictionary<string, List<TableRow>>();
        static List<JsonElement> _mobs = new List<JsonElement>(), _drops = new List<JsonElement>();
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static void Load(string dataDir)
        {
            foreach (string file in Directory.GetFiles(Path.Combine(dataDir, "tables"), "*.json"))
                Tables[Path.GetFileNameWithoutExtension(file)] = JsonDocument.Parse(File.ReadAllText(file)).RootElement
                    .GetProperty("records").EnumerateArray().Select(r => new TableRow { Json = r }).ToList();
            // Data/achievements.json: the achievements and the missions, read as the tables "achievements" and "missions".
            Tables["achievements"] = Rows(dataDir, "achievements");
            Tables["missions"] = Rows(dataDir, "missions");
            _mobs = JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, "mobs.json"))).RootElement.EnumerateArray().ToList();
            _drops = JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, "drops.json"))).RootElement.EnumerateArray().ToList();
        }

        static List<TableRow> Rows(string dataDir, string list)
        {
            return JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, "achievements.json"))).RootElement
                .GetProperty(list).EnumerateArray().Select(r => new TableRow { Json = r }).ToList();
        }

        public static IEnumerable<TableRow> Rows(string table)
        {
            return Tables.TryGetValue(table, out List<TableRow> rows) ? rows : Enumerable.Empty<TableRow>();
        }

        public static TableRow Stage(uint stageIndex)
        {
            return Rows("StageTable").FirstOrDefault(r => r.U("stageIndex") == stageIndex);
        }

        public static List<MobInfo> Mobs(uint stageIndex)
        {
            return _mobs.Where(m => m.GetProperty("stageIndex").GetUInt32() == stageIndex)
                .Select(m => m.Deserialize<MobInfo>(Options)).ToList();
        }

        /// <summary>Data/drops.json: a stage's drop boxes (a box id, its items as [itemType, count]), numbered from 1.</summary>
        public static obritia.Game.StageDropData Drops(uint stageIndex)
        {
            var data = new obritia.Game.StageDropData();
            foreach (JsonElement d in _drops.Where(d => d.GetProperty("stageIndex").GetUInt32() == stageIndex))
            {
                var box = new obritia.Game.StageDropData.DropBoxInfo { index = data.dropBoxInfos.Count + 1, dropBoxId = d.GetProperty("dropBoxId").GetInt32() };
                foreach (JsonElement it in d.GetProperty("items").EnumerateArray()) box.items.Add(Store.NewItem(it[0].GetUInt32(), it[1].GetUInt32()));
                data.dropBoxInfos.Add(box);
            }
            return data;
        }

        /// <summary>A class's skill row (the active table's indices are each class's own; passives have no class).</summary>
        public static TableRow Skill(uint classType, uint skillIndex, uint level)
        {
            return Rows("SkillDataTable_Active").Where(r => r.U("classType") == classType).Concat(Rows("SkillDataTable_Passive"))
                .FirstOrDefault(r => r.U("skillIndex") == skillIndex && r.U("skillLevel") == level);
        }

        /// <summary>An item of which one holds a stack (ItemDataTable's maxStackSize over 1).</summary>
        public static bool Stackable(uint itemType)
        {
            return Rows("ItemDataTable").Any(r => r.U("itemType") == itemType && r.U("maxStackSize") > 1);
        }

        /// <summary>Weapons, armour and accessories (ItemDataTable's categories 1 to 10).</summary>
        public static bool Equipment(uint itemType)
        {
            return Rows("ItemDataTable").Any(r => r.U("itemType") == itemType && r.U("category") >= 1 && r.U("category") <= 10);
        }

        public static List<SkillInfo> AutoLearnSkills(uint classType)
        {
            return Rows("SkillDataTable_Active").Where(r => r.U("classType") == classType && r.U("autoLearn") > 0)
                .Select(r => Answers.Msg<SkillInfo>(new { skillIndex = r.U("skillIndex"), skillLevel = r.U("skillLevel"),
                    // on the skill buttons (groups 1 to 4)
                    status = r.U("skillGroup") <= 4 ? SkillStatus.SKILL_STATUS_EQUIPPED : SkillStatus.SKILL_STATUS_NONE })).ToList();
        }
    }
}
