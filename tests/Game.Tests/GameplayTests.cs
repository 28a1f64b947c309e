using System;
using System.IO;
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
        // The program's own prefabs, and a mob's that a stage's bundle would bring.
        string repo = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(repo, "002_Tutorial", "Resources"))) repo = Path.GetDirectoryName(repo);
        File.WriteAllLines(Path.Combine(dir, "prefabs.txt"), File.ReadAllLines(Path.Combine(repo, "002_Tutorial", "Resources", "prefabs.txt")));
        File.AppendAllLines(Path.Combine(dir, "prefabs.txt"), new[] {
            "Orc_Sword: TorchMobAIController, TorchAIStrategy_Grunt, Animation, CharacterController, AudioSource, Seeker, RootMotionComputer",
        });
        Engine.ResourcesPath = dir;
        Engine.RegisterScene("stage", () => { });
        Engine.Boot("stage");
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
        // A fire resist buff adds to the fire resist, not to the others.
        TorchPCLocalController pcController = pc.GetComponent<TorchPCLocalController>();
        pcController.ApplySkillBuffState(new TorchCharacterController.SkillBuffContext { _buffType = TorchCharacterController.SkillBuffType.Buff_AddFireResist, _buffDuration = 10f, _buffValue = 0.5f, _hideEffect = true });
        Assert.Equal(0.5f, pcController.AddFireResistPer);
        Assert.Equal(0f, pcController.AddIceResistPer);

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

        // The mob that is always destroyed outright, never pooled, leaves the mob count as it came.
        int mobs = ObjectManager.Instance.GetMobCount();
        TorchRaceContext.Instance.SetMobPrefab(eRaceID.e_Ruin_Hall_Thanatus_2, (Resources.Load("Orc_Sword") as GameObject).transform);
        Transform thanatus = ObjectManager.Instance.SpawnObject((uint)eRaceID.e_Ruin_Hall_Thanatus_2, Vector3.zero, Quaternion.identity);
        Assert.True(ObjectManager.Instance.DestroyObject(thanatus.GetComponent<TorchMobAIController>().GetObjectId()));
        Assert.Equal(mobs, ObjectManager.Instance.GetMobCount());

        // A pooled effect recycled during its slow-motion gives the game its normal speed back.
        TorchTimeEvents effect = new GameObject("effect").AddComponent<TorchTimeEvents>();
        effect.StartCoroutine("Process_AdjustTime", new TorchBaseEvents.TimeAdjustContext { _blendInDuration = 0.1f, _stayDuration = 5f, _timeScale = 0.2f });
        Engine.RunFrames(10);
        Assert.Equal(0.2f, Time.timeScale);
        effect.Recycle();
        Assert.Equal(1f, Time.timeScale);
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

// The first campaign stage, entered from the village: the stage's leopard (its AI and strategy) and the
// warrior hurt each other, the warrior's melee skill pressed on its button until the leopard dies; its
// gold drops, the warrior picks it up, the stage ends and the server's answer pays the gold.
[Collection("Engine")]
public class StageFightTests : IDisposable
{
    readonly Playthrough _play = new Playthrough();
    public void Dispose() { _play.Dispose(); }

    [Fact]
    public void WarriorKillsTheStageMobPicksUpItsGoldAndTheStageEnds()
    {
        Playthrough.IntoVillage("Fighter");
        uint gold = PridaRix.JDGameData.Gold;
        Playthrough.Command("send CampaignPortal MakeEnter");
        Playthrough.Until(() => GameObject.Find("Menu_Stage(Clone)/_stages[0].Points[0].PointButton") != null && !UIManager.instance.blockInput, "the stage menu");
        Playthrough.Command("tap Menu_Stage(Clone)/_stages[0].Points[0].PointButton");
        Playthrough.Until(() => Playthrough.Shown("Dialog_Background_Classic(Clone)/_buttons[1].Button"), "the stage dialog");
        Playthrough.Command("tap Dialog_Background_Classic(Clone)/_buttons[1].Button");
        Playthrough.Until(() => GameObject.FindObjectOfType<TorchMobAIController>() != null, "the stage's mob");
        TorchMobAIController mob = GameObject.FindObjectOfType<TorchMobAIController>();
        // A trigger looked up by name (as the server's trigger notice does) keeps its spawner and its fired state.
        TorchLevelConfig.TorchLevelTrigger active = ProtoLevelSceneHandler.Instance._levelConfig._triggerQueueList[0]._triggers[0];
        Assert.Same(active._triggerObjs[0], ProtoLevelSceneHandler.Instance._levelConfig.FindTrigger(active._triggerObjs[0].name));
        Assert.NotEmpty(active._mobSpawnList);
        Assert.True(active._triggerObjs[0].GetComponent<TorchTrigger>().IsTriggered());
        Playthrough.Until(() => CampaignManager.Instance.TotalDamageFrom > 0, "the mob's hit on the warrior");

        // A shot's splash waits its hit-detect delay: a mob beside the one it hits is hit only after the delay.
        Transform me = ObjectManager.Instance.GetLocalPC();
        Vector3 toMob = mob.transform.position - me.position;
        toMob.y = 0;
        TorchRaceContext.Instance.SetMobPrefab(mob.GetObjectType(), mob.transform);
        TorchMobAIController beside = ObjectManager.Instance.SpawnObject((uint)mob.GetObjectType(), mob.transform.position + Vector3.Cross(Vector3.up, toMob.normalized) * 2, Quaternion.identity).GetComponent<TorchMobAIController>();
        ProjectileUpdater shot = (UnityEngine.Object.Instantiate(Resources.Load("PCProjectile_DevilHunter"), me.position + Vector3.up, Quaternion.LookRotation(toMob)) as GameObject).GetComponent<ProjectileUpdater>();
        shot._splashHitContext = new ProjectileUpdater.SplashAttackContext { _splashDamageRadii = 3, _splashDamageHitDetectDelay = 0.5f, _splashDamageHitDetectTime = 1 };
        shot.Initialize(TorchCharacterController.DamageType.Damage_Physical, 10, me, mob.transform, 0, 0, new TorchCharacterController.HitStatusAttr(), null, false, false, 1, 1, false);
        var hits = new System.Collections.Generic.List<TorchCharacterController>();
        shot._callBack_PreHitTarget = (target, skillIndex, combo) => hits.Add(target);
        Playthrough.Until(() => hits.Count > 0, "the shot's hit");
        Engine.RunFrames(3);
        Assert.Equal(new TorchCharacterController[] { mob }, hits);
        Playthrough.Until(() => hits.Count > 1, "the splash's hit after its delay");
        Assert.Equal(new TorchCharacterController[] { mob, beside }, hits);
        Assert.True(ObjectManager.Instance.DestroyObject(beside.GetObjectId()));

        string skill = Engine.PathOf(GameObject.FindObjectOfType<InGameInputController>().Skills[0].SkillButton.gameObject);
        int frame = 0;
        Playthrough.Until(() => (frame++ % 10 != 0 || Engine.Command("tap " + skill)) && mob._charState == TorchCharacterController.eCharState.e_Dead, "the mob's death");
        Playthrough.Until(() => CampaignManager.Instance.LootedGold == 25, "its gold picked up");
        Playthrough.Until(() => PridaRix.JDGameData.Gold == gold + 25, "the stage's end answered");
    }
}
