using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using obritia.Common;
using TorchItemDef;
using UnityEngine;
using Xunit;
using eRaceID = TorchRaceContext.eRaceID;

[Collection("Engine")]
public class GameplayTests : IDisposable
{
    // The program's own Resources come back for the tests that follow.
    readonly string _resources = Engine.ResourcesPath;
    public void Dispose() { Engine.ResourcesPath = _resources; }

    public GameplayTests()
    {
        Engine.Reset();
        string dir = Path.Combine(Path.GetTempPath(), "gameplay-tests-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // The program's own prefabs, and those the stage's data would bring.
        string repo = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(repo, "002_Tutorial", "Resources"))) repo = Path.GetDirectoryName(repo);
        File.WriteAllLines(Path.Combine(dir, "prefabs.txt"), File.ReadAllLines(Path.Combine(repo, "002_Tutorial", "Resources", "prefabs.txt")));
        File.AppendAllLines(Path.Combine(dir, "prefabs.txt"), new[] {
            "PC_Warrior: TorchPCLocalController, Animation, CharacterController, AudioListener, AudioSource",
            "Orc_Sword: TorchMobAIController, TorchAIStrategy_Grunt, Animation, CharacterController, AudioSource, Seeker, RootMotionComputer",
            "PCSkill_Warrior: TorchPCActiveSkill",
            "Game_Input_Warrior: InGameInputController",
            "_Common/Gold/gold_DropMesh: TorchItemBehaviour_Gold, SphereCollider",
        });
        Engine.ResourcesPath = dir;
        Engine.RegisterScene("stage", () => { });
        Engine.Boot("stage");
    }

    // The fight: in a stage started offline, the orc in front of the local warrior strikes him;
    // his melee skill, pressed on its button, hits the orc until it dies; its drop box falls to
    // the ground and the warrior picks its gold up.
    [Fact]
    public void OrcAndWarriorFightUntilTheOrcDiesAndItsGoldIsPickedUp()
    {
        PridaRix.JDGameData.IntroPlayed = true;
        JDConfig.Instance._levelIndex = 2;
        JDConfig.Instance._roomType = obritia.Game.RoomType.Single_Normal;
        PridaRix.JDGameData.Clear();
        PridaRix.JDGameData.CreateChar(1, CharClass.Warrior, "hero", Lang.e_Ko, 1, 30);
        PridaRix.JDGameData.SelectChar(1);
        PridaRix.JDGameData.GetSelectedCharData().skills.Add(new SkillInfo { skillIndex = 1, skillLevel = 1, status = SkillStatus.E_EQUIPPED });
        // The prefabs' layers, which the hit and floor queries mask by.
        (Resources.Load("PC_Warrior") as GameObject).layer = TorchCharacterController.charPCLayer;
        GameObject orcPrefab = Resources.Load("Orc_Sword") as GameObject;
        orcPrefab.layer = TorchCharacterController.charMobLayer;
        (Resources.Load("PC_Warrior") as GameObject).GetComponent<TorchPCLocalController>()._damageSounds = new[] { new AudioClip() };
        // The orc's one attack: a swing that hits within 3 units 0.2 s into its clip.
        var swing = Fill(new TorchMobAIController.HitDetectContext { detectTime = 0.2f, hitDamage = 100, hitRadii = 3f, hitDetectorOffset = Vector3.forward });
        orcPrefab.GetComponent<TorchMobAIController>().aiContext.normalAttacks = new[] { Fill(new TorchMobAIController.AttackContext {
            attackAnim = new AnimationClip { name = "orc_attack" }, attackAnimPlayRate = 1f, attackType = TorchMobAIController.AIAttackType.Melee, maxDist = 3f, attackDelay = 0.5f, hitDetects = new[] { swing } }) };
        Engine.RegisterScene("stage", BuildStage);
        Engine.Boot("stage");

        // What the tables and prefabs would hold: the warrior's attack (group 1) and rage skill
        // (group 6), a one-combo melee skill hitting 3 units ahead, one skill button, a gold drop.
        var rows = new Dictionary<uint, ActiveSkillLevelData>();
        rows[101] = new ActiveSkillLevelData { SkillIndex = 1, SkillLevel = 1, SkillGroup = 1, DamageRate100 = 100, Cooltime = 0f, ManaCost = 0f, BuffValue = 0f, BuffDuration = 0f };
        rows[201] = new ActiveSkillLevelData { SkillIndex = 2, SkillLevel = 1, SkillGroup = 6, DamageRate100 = 100, Cooltime = 0f, ManaCost = 0f, BuffValue = 0f, BuffDuration = 0f };
        ((IDictionary)Field(typeof(SkillTable), "_activeSkillLists").GetValue(SkillTable.Instance))[1u] = rows;
        var hit = Fill(new TorchPCSkillMgr.HitDetectContext { _hitDetectRadii = 3f, _hitFrameEnd = 0.5f, _hitDetectOffset = Vector3.forward });
        var combo = Fill(new TorchPCSkillMgr.ComboData { _anim = new AnimationClip { name = "attack1" }, _hitDetects = new[] { hit } });
        var skill = Fill(new TorchPCSkillMgr.Skill { _skillIndex = 1, _skillCategory = TorchPCSkillMgr.SkillCategory.e_Melee });
        skill._meleeContext._combos = new[] { combo };
        skill._meleeContext._isReqTarget = false;
        var rage = skill.Clone();
        rage._skillIndex = 2;
        (Resources.Load("PCSkill_Warrior") as GameObject).GetComponent<TorchPCActiveSkill>()._pcSkill = new TorchPCSkillMgr.PCSkill { _raceID = eRaceID.e_Warrior, _skillList = new[] { skill, rage } };
        GameObject button = Engine.CreateObject("SkillButton1", typeof(InGameSkillButtonController));
        GiveSpritesTheirParts(button);
        (Resources.Load("Game_Input_Warrior") as GameObject).GetComponent<InGameInputController>().Skills = new[] { button.GetComponent<InGameSkillButtonController>() };
        var gold = new ItemData { id = 900005, name = "gold", category = ItemCategory.Gold, req = new ItemReqs() };
        Type itemTable = typeof(SkillTable).Assembly.GetType("PridaRix.JDItemTable");
        itemTable.GetField("_items").SetValue(null, new Hashtable { { 900005u, gold } });
        var drops = new obritia.Game.StageDropData();
        var box = new obritia.Game.StageDropData.DropBoxInfo { dropBoxId = 7, index = 1 };
        box.items.Add(new ItemInfo { itemType = 900005, stackCount = 25 });
        drops.dropBoxInfos.Add(box);
        CampaignManager.Instance.Init(0, drops);
        try
        {
            Engine.RunFrames(30);
            TorchPCLocalController warrior = ObjectManager.Instance.GetLocalPCController();
            Assert.NotNull(warrior);
            Assert.True(warrior.IsInited());

            MobTable.Instance.AddMobInfo(new MobInfo { mobIndex = (uint)eRaceID.e_Orc_Sword, level = 1, hp = 20, att = 10, armor = 10, baseArmor = 90 });
            typeof(MobTable).GetField("_tableMobDebuff", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(MobTable.Instance, new Dictionary<string, obritia.Client.TableSkillData_MobDebuff.Record>());
            GameObjectPoolManager.Instance.CreateMobPool(eRaceID.e_Orc_Sword, Resources.Load("Orc_Sword") as GameObject, 1);
            Transform mob = ObjectManager.Instance.SpawnObject((uint)eRaceID.e_Orc_Sword, warrior.transform.position + warrior.transform.forward * 1.5f, Quaternion.identity);
            TorchMobAIController orc = mob.GetComponent<TorchMobAIController>();
            orc.Level = 1;
            orc.AddItemDropList(7);
            float fullHp = warrior._currHP;
            Engine.RunSeconds(2f);
            Assert.True(warrior._currHP < fullHp);

            UIManager.Tap(button.GetComponent<InGameSkillButtonController>().SkillButton.gameObject);
            Engine.RunFrames(5);
            Assert.Equal(TorchCharacterController.eCharState.e_SkillAttack_Melee, warrior._charState);
            Engine.RunFrames(15);
            Assert.InRange((float)orc._currHP, 1f, 19f);
            for (int i = 0; i < 10 && orc._charState != TorchCharacterController.eCharState.e_Dead; i++)
            {
                Engine.RunFrames(20);
                UIManager.Tap(button.GetComponent<InGameSkillButtonController>().SkillButton.gameObject);
            }
            Assert.Equal(TorchCharacterController.eCharState.e_Dead, orc._charState);
            Engine.RunFrames(30);

            TorchItemBehaviour dropped = GameObject.FindObjectOfType<TorchItemBehaviour>();
            Assert.NotNull(dropped);
            dropped.ForcelyTriggerEnter(warrior.transform);
            Assert.Equal(25, CampaignManager.Instance.LootedGold);
        }
        finally
        {
            itemTable.GetField("_items").SetValue(null, null);
        }
    }

    // The scene as the stage and the game-common scene hold it: the cameras, the HUD (its prefabs
    // with the children it reads), the level with one trigger queue, the start point, the ground.
    static void BuildStage()
    {
        GameObject cam = Engine.CreateObject("Main Camera", typeof(Camera), typeof(IsometricCameraController));
        cam.tag = "MainCamera";
        GameObject root = Engine.CreateObject("UIManager", typeof(UIManager));
        GameObject ui = Engine.CreateObject("UICamera", typeof(Camera), typeof(UIRootController));
        ui.transform.parent = root.transform;
        root.GetComponent<UIManager>().uiCameras = new[] { new EZCameraSettings { camera = ui.GetComponent<Camera>() } };
        UIRootController hud = ui.GetComponent<UIRootController>();
        hud._hitDamagePrefab = HudPrefab(typeof(Animation), typeof(AutoSimpleSprite));
        hud._mobHPPrefab = HudPrefab(typeof(Transform));
        hud._enchantMobHPPrefab = HudPrefab(typeof(Transform));
        hud._enemyIndicatorPrefab = HudPrefab();
        hud._friendIndicatorPrefab = HudPrefab();
        hud._juggernautIndicatorPrefab = HudPrefab(typeof(SimpleSprite));
        hud._mapIndicatorPrefab = HudPrefab(typeof(SimpleSprite));
        hud._localPCHurtUI.gameObject.AddComponent<MeshRenderer>();
        GiveSpritesTheirParts(ui);
        GameObject levels = Engine.CreateObject("LevelRoot", typeof(TorchLightSetting));
        GameObject level = Engine.CreateObject("2", typeof(TorchLevelConfig));
        level.transform.parent = levels.transform;
        var queue = Fill(new TorchLevelConfig.TorchLevelTriggerQueue());
        queue._endResult = Engine.CreateObject("Result", typeof(TorchGameResult)).GetComponent<TorchGameResult>();
        level.GetComponent<TorchLevelConfig>()._triggerQueueList = new[] { queue };
        Engine.CreateObject("starting_point");
        GameObject ground = Engine.CreateObject("Ground", typeof(BoxCollider));
        ground.layer = TorchCharacterController.bgLayer;
        ground.GetComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
        ground.GetComponent<BoxCollider>().center = new Vector3(0f, -0.5f, 0f);
        Engine.CreateObject("ProtoLevelSceneHandler", typeof(ProtoLevelSceneHandler));
    }

    static Transform HudPrefab(params Type[] children)
    {
        GameObject prefab = new GameObject("HudPrefab");
        prefab.AddComponent<SimpleSprite>();
        foreach (Type t in children)
        {
            GameObject child = new GameObject(t.Name);
            if (t != typeof(Transform)) child.AddComponent(t);
            child.transform.parent = prefab.transform;
            if (t == typeof(Animation)) new GameObject("Node").transform.parent = child.transform;
        }
        GiveSpritesTheirParts(prefab);
        return prefab.transform;
    }

    // An EZ GUI sprite is a mesh with a renderer; a tile animation plays on a sprite.
    static void GiveSpritesTheirParts(GameObject root)
    {
        foreach (TileAnimationHandler h in root.GetComponentsInChildren<TileAnimationHandler>(true))
            if (h.GetComponent<AutoSimpleSprite>() == null && h.GetComponent<MultiSimpleSprite>() == null) h.gameObject.AddComponent<AutoSimpleSprite>();
        foreach (SpriteRoot s in root.GetComponentsInChildren<SpriteRoot>(true))
            if (s.GetComponent<Renderer>() == null) s.gameObject.AddComponent<MeshRenderer>();
    }

    static FieldInfo Field(Type type, string name)
    {
        return type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
    }

    // What Unity's serializer gives a script's data: "" for strings, every nested [Serializable]
    // object and array made.
    static T Fill<T>(T o, int depth = 0)
    {
        foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            object v = f.GetValue(o);
            if (t == typeof(string) && v == null) f.SetValue(o, "");
            if (t.IsValueType || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t)) continue;
            if (v == null && t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
            else if (v == null && t.IsGenericType) v = Activator.CreateInstance(t);
            else if (v == null && depth < 6 && t.Assembly == typeof(SkillTable).Assembly)
                v = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
            if (v != null && !t.IsArray && t.Assembly == typeof(SkillTable).Assembly) Fill(v, depth + 1);
            if (v != null) f.SetValue(o, v);
        }
        return o;
    }

    // A stage's characters: the local player comes from its class's prefab, and the pool built from
    // a mob race's prefab spawns each mob with the stats of the mob table for its level; a destroyed mob goes back to the pool and the next spawn reuses it.
    [Fact]
    public void MobSpawnsFromItsRacePoolWithTableStatsAndGoesBackToThePool()
    {
        MobInfo info = new MobInfo();
        info.mobIndex = (uint)eRaceID.e_Orc_Sword;
        info.level = 3;
        info.hp = 250;
        info.att = 40;
        info.armor = 5;
        MobTable.Instance.AddMobInfo(info);
        GameObjectPoolManager.Instance.CreateMobPool(eRaceID.e_Orc_Sword, Resources.Load("Orc_Sword") as GameObject, 1);
        Transform pc = ObjectManager.Instance.SpawnLocalPC((uint)eRaceID.e_Warrior, 0, Vector3.zero, Quaternion.identity);
        Assert.Equal(eRaceID.e_Warrior, pc.GetComponent<TorchPCLocalController>().GetObjectType());

        Transform mob = ObjectManager.Instance.SpawnObject((uint)eRaceID.e_Orc_Sword, new Vector3(0, 0, 2), Quaternion.identity);
        TorchMobAIController ai = mob.GetComponent<TorchMobAIController>();
        ai.Level = 3;
        Engine.RunFrames(2);

        Assert.Equal(eRaceID.e_Orc_Sword, ai.GetObjectType());
        Assert.Equal(250f, (float)ai._currHP);
        Assert.Same(mob, ObjectManager.Instance.FindObject(ai.GetObjectId()));

        Assert.True(ObjectManager.Instance.DestroyObject(ai.GetObjectId()));
        Assert.Null(ObjectManager.Instance.FindObject(ai.GetObjectId()));
        Transform again = ObjectManager.Instance.SpawnObject((uint)eRaceID.e_Orc_Sword, Vector3.zero, Quaternion.identity);
        Assert.Same(mob, again);
    }

    // A race that no pool or class prefab stands for spawns nothing; a new stage forgets the last
    // stage's mob prefabs.
    [Fact]
    public void UnknownOrUnloadedRaceSpawnsNothing()
    {
        Assert.Null(ObjectManager.Instance.SpawnObject((uint)eRaceID.e_Krogoth, Vector3.zero, Quaternion.identity));

        TorchRaceContext.Instance.SetMobPrefab(eRaceID.e_Krogoth, new GameObject("Krogoth").transform);
        Assert.NotNull(TorchRaceContext.Instance.GetRacePrefab((uint)eRaceID.e_Krogoth));
        TorchRaceContext.Instance.UnloadAllPrefab(true);
        Assert.Null(TorchRaceContext.Instance.GetRacePrefab((uint)eRaceID.e_Krogoth));
    }

    // A character's stats come from its class's level-up row: class 1 (Warrior) at level 10 has
    // 300 + 9 * 90 HP and 80 + 9 * 5 MP, its mana stops at the class's cap, and class 2 (Kunoichi)
    // is the frailer melee class.
    [Fact]
    public void CharacterStatsFollowTheClassLevelUpRow()
    {
        CharStatBuilder stat = new CharStatBuilder();
        stat.SetChar((uint)eRaceID.e_Warrior, 10);
        stat.Recalculate();
        Assert.Equal(1110f, stat.MaxHP);
        Assert.Equal(125f, stat.MaxMP);

        stat.SetChar((uint)eRaceID.e_Warrior, 20);
        stat.Recalculate();
        Assert.Equal(150f, stat.MaxMP);

        stat.SetChar((uint)eRaceID.e_Kunoichi, 10);
        stat.Recalculate();
        Assert.True(stat.MaxHP < 1110f);
        Assert.True(TorchRaceContext.IsUserMeeleRace(eRaceID.e_Kunoichi));
        Assert.False(TorchRaceContext.IsUserMeeleRace(eRaceID.e_Shaman));
    }

    // The inventory's equipment slots (Weapon to Seal) hold the clothes, the accessories and the
    // wing; jewels and runes are not worn there.
    [Fact]
    public void EquipmentSlotsHoldClothesAndAccessoriesButNotJewels()
    {
        foreach (ItemCategory c in new[] { ItemCategory.Cloth_Hair, ItemCategory.Cloth_Body, ItemCategory.Cloth_Gloves, ItemCategory.Cloth_Boots })
        {
            Assert.True(ItemData.IsCloth(c));
            Assert.InRange(c, ItemCategory.Weapon, ItemCategory.Seal);
        }
        foreach (ItemCategory c in new[] { ItemCategory.Amulet, ItemCategory.Ring, ItemCategory.Talisman, ItemCategory.Wing, ItemCategory.Seal })
        {
            Assert.True(ItemData.IsAccessory(c));
            Assert.InRange(c, ItemCategory.Weapon, ItemCategory.Seal);
        }
        Assert.True(ItemData.IsJewel(ItemCategory.Jewel_Diamond));
        Assert.False(ItemData.IsJewel(ItemCategory.Rune));
        Assert.False(ItemData.IsCloth(ItemCategory.Weapon));
        Assert.True(ItemCategory.Jewel_Garnet > ItemCategory.Seal);
    }
}
