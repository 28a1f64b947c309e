// The start: does the host's part and no more. Unity would load the first scene of the build,
// DA2_logo, and run frames; scenes are not written, so each scene the code loads by name is
// registered here with its root scripts, as the scene would hold them.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Engine.RealTime = Array.IndexOf(args, "--fast") < 0;
            RegisterScenes();
            Engine.Boot(UIConst.Scene.LOGO);
            Engine.RunSeconds(1f);
            // The commands are read on a thread of their own: frames keep running while the next is awaited, as a
            // device's do (with --fast, a frame for each frame's time that passes without one).
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string read;
                while ((read = Console.ReadLine()) != null) lines.Add(read);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            while (!Engine.HasQuit && !lines.IsCompleted)
            {
                string line;
                if (!lines.TryTake(out line, Engine.RealTime ? 0 : (int)(Engine.FrameTime * 1000))) { Engine.Step(); continue; }
                if (!Engine.Command(line)) break;
                Engine.RunFrames(1);
            }
            return 0;
        }

        /// <summary>The scenes the code loads by name, with their root scripts.</summary>
        public static void RegisterScenes()
        {
            Engine.SceneFallback = name => () => Level(JDConfig.Instance._levelIndex, typeof(ProtoLevelSceneHandler));
            Engine.RegisterScene(UIConst.Scene.LOGO, () =>
            {
                UIStackManager.StackInfo logo = Content(UIConst.Menu.STACK_TAG_LOGO, typeof(LogoController));
                // The music player is an object of its own in the scene, kept for the scenes that follow.
                logo.Obj.GetComponent<LogoController>()._bgmPlayer = Engine.CreateObject("BgmPlayer", typeof(AudioSource)).transform;
                // The warning a guest sign-in asks to confirm: its texts and its buttons.
                DialogBackgroundHelper guest = logo.Obj.GetComponent<LogoController>()._guestWarningContent;
                guest._titleKey = "notice";
                guest._contentKey = "logo_guest_warning";
                guest._buttons = new[]
                {
                    new DialogBackgroundHelper.ButtonInfo { TextKey = "cancel", Result = DialogBackgroundHelper.ResultType.TYPE_BACK },
                    new DialogBackgroundHelper.ButtonInfo { TextKey = "ok", Result = DialogBackgroundHelper.ResultType.TYPE_YES },
                };
                // The region picker, shown when the address look-up fails: its texts, and a button a region that calls the
                // title's onServerButtonN.
                DialogBackgroundHelper regions = logo.Obj.GetComponent<LogoController>()._serverSelectContent;
                regions._titleKey = "logo_region_title";
                regions._contentKey = "logo_region_desc";
                string[] names = { "Korea", "Taiwan", "Japan", "Vietnam", "Global", "China" };
                for (int i = 0; i < names.Length; i++)
                {
                    UIButton region = Engine.CreateObject("Region" + (i + 1), typeof(UIButton)).GetComponent<UIButton>();
                    region.transform.parent = regions.transform;
                    region.Text = names[i];
                    region.scriptWithMethodToInvoke = logo.Obj.GetComponent<LogoController>();
                    region.methodToInvoke = "onServerButton" + (i + 1);
                }
                // A dialog's content waits hidden in the scene until its dialog shows it.
                guest.gameObject.SetActive(false);
                regions.gameObject.SetActive(false);
                UIRoot(false, logo);
            });
            Engine.RegisterScene(UIConst.Scene.INTRO, () =>
            {
                // Its level (the boss, the trigger of the cutscene that ends it) is the scene the bundle holds.
                MainCamera();
                UIStackManager.StackInfo intro = Content("UISTACK_INTRO", typeof(IntroSceneHandler));
                IntroSceneHandler introHandler = intro.Obj.GetComponent<IntroSceneHandler>();
                introHandler._introScenarioPrefab = ((GameObject)Resources.Load("UI_IntroScenario")).transform;
                introHandler._debrisEffect.gameObject.AddComponent<FollowParent>();   // the debris follows the PC
                UIRoot(true, intro, Content("UISTACK_GCOMMON", typeof(GameSingleController)));
            });
            Engine.RegisterScene(UIConst.Scene.CHAR, () => { UIRoot(false); Engine.CreateObject("CharSceneHandler", typeof(CharSceneHandler)); });
            Engine.RegisterScene(UIConst.Scene.VILLAGE, () =>
            {
                MainCamera();
                Level(9, typeof(ProtoLevelSceneHandler), typeof(VillageScene));
                // The NPCs, seen from where the player comes in: the campaign portal to the left, the versus one below,
                // the boss raid's up to the right, the roulette up, the recruit NPC to the right.
                Portal("CampaignPortal", VillagePortalController.PortalType.TYPE_CAMPAIGN, new Vector3(7, 0, -7));
                Portal("VersusPortal", VillagePortalController.PortalType.TYPE_VERSUS, new Vector3(7, 0, 7));
                Portal("BossRaidPortal", VillagePortalController.PortalType.TYPE_BOSSRAID, new Vector3(-14, 0, 0));
                // The roulette: its spins to a slot are its animations; its panel holds its buttons and its luck gauge (a sprite).
                TownRouletteHandler roulette = Npc("TownRoulette", new Vector3(-7, 0, -7), typeof(TownRouletteHandler), typeof(Animation)).GetComponent<TownRouletteHandler>();
                roulette._rouletteGaugeBar = Engine.CreateObject("_rouletteGaugeBar", typeof(SimpleSprite)).GetComponent<SimpleSprite>();
                foreach (Component c in new Component[] { roulette._rouletteSpinButton, roulette._rouletteSpinPrice, roulette._rouletteOutButton, roulette._rouletteGaugeBar })
                    c.transform.parent = roulette._roulettePanel.transform;
                // The recruit NPC: its mesh plays its clips; its dialog's content holds the heroes' buttons and closes with its
                // own button, its panel the NPC's name and words.
                NPCController recruit = Npc("RecruitNPC", new Vector3(-7, 0, 7), typeof(NPCController)).GetComponent<NPCController>();
                recruit._npcMesh.gameObject.AddComponent<Animation>();
                recruit._recruitContent._buttons = new[] { new DialogBackgroundHelper.ButtonInfo { TextKey = "close", Result = DialogBackgroundHelper.ResultType.TYPE_BACK } };
                foreach (Component c in new Component[] { recruit._recruitContentList, recruit._recruitDHButton, recruit._recruitSHButton, recruit._recruitSAButton })
                    c.transform.parent = recruit._recruitContent.transform;
                recruit._rdName.transform.parent = recruit._rdDesc.transform.parent = recruit._recruitDescPanel.transform;
                Engine.CreateObject("TutorialSkipController", typeof(TutorialSkipController));
                // The village's HUD holds what its player reads there (the pause and auto buttons, the hurt overlay, the joystick):
                // no combat stat panel or potion buttons, whose values only a stage writes (TorchPCLocalController.Init).
                UIRootController hud = UIRoot(true, Prefab("UISTACK_GVILLAGE", "Game_Village"), Prefab("UISTACK_TOP", "Menu_Top")).GetComponentInParent<UIRootController>();
                UnityEngine.Object.DestroyImmediate(hud._charStatController.gameObject);
                UnityEngine.Object.DestroyImmediate(hud.transform.Find("AnchorRT").gameObject);
            });
            Engine.RegisterScene(UIConst.Scene.DEATHMATCH, () => UIRoot(false, Prefab("UISTACK_TOP", "Menu_Top")));
            Engine.RegisterScene(UIConst.Scene.BOSSRAID, () => UIRoot(false, Prefab("UISTACK_TOP", "Menu_Top")));
            // The game scenes: the common one holds the camera and the HUD; each stage scene, named by the
            // stage table and loaded on top of it, holds its level.
            Engine.RegisterScene(UIConst.Scene.GAMECOMMON, () =>
            {
                MainCamera();
                Engine.CreateObject("TutorialSkipController", typeof(TutorialSkipController));
                UIRoot(true, Content("UISTACK_GCOMMON", typeof(GameSingleController)));
            });
        }

        /// <summary>The level: LevelRoot with the level's config on a child named by its index, its ground (the floor
        /// layer, 10, that a walking character keeps to), and the scene's handlers. The config's default target for the
        /// mobs is one the scene would set; it sets none, so the field stays null (its placeholder goes before it wakes).</summary>
        static void Level(uint index, params Type[] handlers)
        {
            GameObject root = Engine.CreateObject("LevelRoot", typeof(TorchLightSetting));
            TorchLevelConfig config = Engine.CreateObject(index.ToString(), typeof(TorchLevelConfig)).GetComponent<TorchLevelConfig>();
            config.transform.parent = root.transform;
            UnityEngine.Object.DestroyImmediate(config._defaultTarget.gameObject);
            config._defaultTarget = null;
            GameObject ground = Engine.CreateObject("Ground", typeof(BoxCollider));
            ground.layer = TorchCharacterController.bgLayer;
            ground.GetComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            Engine.CreateObject("SceneHandler", handlers);
        }

        /// <summary>A village portal (its NPC's enter button calls MakeEnter).</summary>
        static void Portal(string name, VillagePortalController.PortalType type, Vector3 at)
        {
            Npc(name, at, typeof(VillagePortalController)).GetComponent<VillagePortalController>()._portalType = type;
        }

        /// <summary>A village NPC where the player can walk to it: walking into its trigger shows the village's enter button.</summary>
        static GameObject Npc(string name, Vector3 at, params Type[] scripts)
        {
            GameObject npc = Engine.CreateObject(name, scripts);
            npc.AddComponent<TriggerDetector>();
            SphereCollider trigger = npc.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.radius = 2;
            npc.transform.position = at;
            npc.GetComponent<VillageNPCBase>().EnterTextKey = "village_npc_enter";
            return npc;
        }

        /// <summary>The main camera, with its screen overlay; its path objects play its animations (shakes, cinematics).</summary>
        static void MainCamera()
        {
            GameObject cam = Engine.CreateObject("Main Camera", typeof(Camera), typeof(AudioListener), typeof(IsometricCameraController), typeof(ScreenOverlay));
            cam.tag = "MainCamera";
            IsometricCameraController iso = cam.GetComponent<IsometricCameraController>();
            foreach (Transform path in new[] { iso._camPathObj_MaxCamera, iso._camPathObj_MaxAdditiveCamera }) path.gameObject.AddComponent<Animation>();
        }

        /// <summary>The scene's interface: the UI manager, its camera (with the game's HUD root and pause
        /// menu in game scenes) and the camera's UI stack, which pushes the scene's own contents when it wakes.</summary>
        static UIStackManager UIRoot(bool hud, params UIStackManager.StackInfo[] contents)
        {
            GameObject root = Engine.CreateObject("UIManager", typeof(UIManager));
            GameObject cam = Engine.CreateObject("UICamera", hud ? new[] { typeof(Camera), typeof(UIRootController) } : new[] { typeof(Camera) });
            cam.transform.parent = root.transform;
            if (hud) Engine.CreateObject("UI_PauseMenu", typeof(PauseMenuController)).transform.parent = cam.transform;
            if (hud) Joystick(cam.transform);
            if (hud) Potions(cam.transform);
            root.GetComponent<UIManager>().uiCameras = new[] { new EZCameraSettings { camera = cam.GetComponent<Camera>() } };
            GameObject stack = Engine.CreateObject("UIStack", typeof(UIStackManager));
            stack.transform.parent = cam.transform;
            var manager = stack.GetComponent<UIStackManager>();
            manager.StaticStackInfo = contents;
            foreach (UIStackManager.StackInfo info in contents)
                if (info.Obj != null) info.Obj.transform.parent = stack.transform;
            if (hud) HudPrefabs(cam.GetComponent<UIRootController>());
            return manager;
        }

        /// <summary>The parts of the HUD's prefabs and art (blank) that it reads: a mob's HP bar has its background
        /// as first child; an indicator is a sprite, the map's holds its arrow sprite as first child; a hit's damage
        /// number holds its animation (moving a node) and its damage type sprite; a party member's and a drop's name are text meshes; the
        /// local player's hurt overlay is a mesh (its material flickers).</summary>
        static void HudPrefabs(UIRootController ui)
        {
            Engine.CreateObject("Bg").transform.parent = ui._mobHPPrefab;
            GameObject damageAnim = Engine.CreateObject("Anim", typeof(Animation));
            damageAnim.transform.parent = ui._hitDamagePrefab;
            Engine.CreateObject("Node").transform.parent = damageAnim.transform;
            Engine.CreateObject("DamageType", typeof(AutoSimpleSprite)).transform.parent = ui._hitDamagePrefab;
            foreach (Transform t in new[] { ui._enemyIndicatorPrefab, ui._friendIndicatorPrefab, ui._juggernautIndicatorPrefab })
                t.gameObject.AddComponent<SimpleSprite>();
            Engine.CreateObject("Arrow", typeof(SimpleSprite)).transform.parent = ui._mapIndicatorPrefab;
            ui._partyPCNamePrefab.gameObject.AddComponent<SpriteText>().gameObject.AddComponent<MeshRenderer>();
            ui._itemDisplayNamePrefab.gameObject.AddComponent<SpriteText>().gameObject.AddComponent<MeshRenderer>();
            ui._netStatPrefab.gameObject.AddComponent<AutoSimpleSprite>();
            ui._btnAuto.TilesX = 3;   // the auto button's tiles: normal, active, disabled
            ui._localPCHurtUI.gameObject.AddComponent<MeshRenderer>();
            // A tile animation of the HUD or of its stack's contents (the rage gauge's flush) plays on its object's sprite.
            foreach (TileAnimationHandler h in ui.GetComponentsInChildren<TileAnimationHandler>(true))
                if (h.GetComponent<TileContent>() == null) h.gameObject.AddComponent<AutoSimpleSprite>();
        }

        /// <summary>The on-screen joystick the local player's controller finds by name: its art (blank) two units
        /// across, and its knob.</summary>
        static void Joystick(Transform cam)
        {
            GameObject joystick = Engine.CreateObject("UI_JoyStick", typeof(SimpleSprite), typeof(JoystickController));
            joystick.transform.parent = cam;
            SimpleSprite art = joystick.GetComponent<SimpleSprite>();
            art.width = art.height = 2f;
            joystick.GetComponent<JoystickController>()._joystickDir.gameObject.AddComponent<SimpleSprite>();
        }

        /// <summary>The HUD's potion buttons, which the local player binds to its potions: AnchorRT/UI_Potion_HP and _MP (the item
        /// each uses), each with its cool-down text.</summary>
        static void Potions(Transform hud)
        {
            GameObject anchor = Engine.CreateObject("AnchorRT");
            anchor.transform.parent = hud;
            foreach (string kind in new[] { "HP", "MP" })
            {
                GameObject potion = Engine.CreateObject("UI_Potion_" + kind, typeof(AutoSimpleSprite), typeof(TileButtonHandler), typeof(TorchItemBehaviour_Potion));
                potion.transform.parent = anchor.transform;
                potion.GetComponent<TorchItemBehaviour_Potion>()._clientContext.itemId = (int)(kind == "HP" ? TorchItemDef.ItemID.Common_HP_Potion : TorchItemDef.ItemID.Common_MP_Potion);
                Engine.CreateObject(kind + "Potion_Cool", typeof(SpriteText)).transform.parent = potion.transform;
            }
        }

        /// <summary>A content the scene holds on its UI stack under the tag.</summary>
        static UIStackManager.StackInfo Content(string tag, Type script)
        {
            return new UIStackManager.StackInfo { Tag = tag, Obj = Engine.CreateObject(script.Name, script), PrefabName = "" };
        }

        /// <summary>A content the UI stack makes from a prefab when it wakes.</summary>
        static UIStackManager.StackInfo Prefab(string tag, string prefab)
        {
            return new UIStackManager.StackInfo { Tag = tag, PrefabName = prefab };
        }
    }
}
