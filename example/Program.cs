// The host's part: loads the plugin as BepInEx does, runs one stage of the stand-in game frame by
// frame as Unity does, and takes the player's keys and mouse from standard input.
using System;
using System.Globalization;
using System.Linq;
using BepInEx;
using RoR2;
using RoR2.Navigation;
using RoR2.UI;
using UnityEngine;
using Input = UnityEngine.Input;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Takes the game folder from the first argument ("game" if there is none) and an optional
        /// language name from the second. It loads every plugin type from the OmniMap.Plugin
        /// assembly, then runs one frame before reading any command, so the plugins have already
        /// updated and drawn once. Lines are read until input ends or the game asks to quit. Blank
        /// lines are skipped, and a line that Command rejects is echoed after "? ".
        /// </summary>
        public static void Main(string[] args)
        {
            var game = new Game(args.Length > 0 ? args[0] : "game");
            if (args.Length > 1) Language.currentLanguageName = args[1];
            game.LoadPlugins(typeof(OmniMap.Plugin).Assembly);
            game.Frame();
            string line;
            while (!Application.quitRequested && (line = System.Console.ReadLine()) != null)
                if (line.Trim().Length > 0 && !game.Command(line.Trim())) System.Console.WriteLine("? " + line);
            // Quit runs once the loop ends, so the plugins get their shutdown messages when input
            // simply runs out, too.
            game.Quit();
        }
    }

    /// <summary>The stand-in game: one stage around the player, and the frame loop.</summary>
    public class Game
    {
        /// <summary>
        /// The fixed frame step. Frame advances unscaled time by exactly this much, so Wait(1) runs
        /// 60 frames.
        /// </summary>
        public const float Dt = 1f / 60f;
        public GameObject Plugins;
        public CharacterBody Player;
        public Camera Cam;
        public PingerController Pinger;
        public Rewired.Player InputPlayer;
        public MPEventSystem EventSystem;
        public SceneDef Stage, NextStage, Menu;
        public NodeGraph Graph;
        /// <summary>
        /// The mouse in GUI coordinates, with y counted down from the top. MoveMouse keeps
        /// Input.mousePosition in the flipped, y-up form.
        /// </summary>
        public Vector2 Mouse;
        /// <summary>The camera's and the player's aim's turn about the vertical, in degrees.</summary>
        public float Yaw;
        /// <summary>
        /// The camera's place relative to the player before it is turned by Yaw. At Yaw 90 it
        /// becomes (-10, 6, 0), behind a player who faces +x.
        /// </summary>
        public static readonly Vector3 CamOffset = new Vector3(0, 6, -10);

        public Game(string folder)
        {
            // This is set before LoadPlugins, since the plugin base constructor builds its config
            // file path from Paths.ConfigPath.
            Paths.BepInExRootPath = System.IO.Path.Combine(System.IO.Path.GetFullPath(folder), "BepInEx");
            // The screen size comes first because MoveMouse flips y against Screen.height. With
            // 1080 rows, (960, 540) stays (960, 540).
            Screen.width = 1920; Screen.height = 1080;
            MoveMouse(960, 540);
            BuildStage();
        }

        static GameObject Obj(string name, Vector3 pos, int layer = 0)
        {
            var go = new GameObject(name) { layer = layer };
            go.transform.position = pos;
            return go;
        }

        static T Add<T>(string name, Vector3 pos) where T : Component { return Obj(name, pos).AddComponent<T>(); }

        CharacterBody Body(string name, string token, Vector3 pos, TeamIndex team)
        {
            var b = Add<CharacterBody>(name, pos);
            b.baseNameToken = token;
            b.healthComponent = b.gameObject.AddComponent<HealthComponent>();
            b.inputBank = b.gameObject.AddComponent<InputBankTest>();
            var tc = b.gameObject.AddComponent<TeamComponent>();
            tc.body = b; tc.teamIndex = team;
            return b;
        }

        void Buy(string name, string token, Vector3 pos, int cost, CostTypeIndex type = CostTypeIndex.Money)
        {
            var p = Add<PurchaseInteraction>(name, pos);
            p.displayNameToken = token; p.cost = cost; p.costType = type;
        }

        /// <summary>
        /// Fills the language table, the scene catalog and the static instances the plugin reads.
        /// It then lays out the player, camera, input maps, interactables, bodies and the ground
        /// node graph around the origin.
        /// </summary>
        void BuildStage()
        {
            var lang = Language.tokens;
            lang["STAGE_MEADOW_NAME"] = "Windswept Meadow"; lang["STAGE_DUNES_NAME"] = "Glass Dunes";
            lang["CHEST_SMALL"] = "Chest"; lang["CHEST_LARGE"] = "Large Chest"; lang["CHEST_LEGEND"] = "Legendary Chest";
            lang["SHRINE_LUCK"] = "Shrine of Luck"; lang["PRINTER"] = "3D Printer"; lang["SHOP"] = "Multishop Terminal";
            lang["DRONE"] = "Broken Drone"; lang["ITEM_SPRING"] = "Spring Boots";
            lang["BODY_PLAYER"] = "Ranger"; lang["BODY_CRAWLER"] = "Crawler"; lang["BODY_TITAN"] = "Stone Titan";
            Stage = new SceneDef { cachedName = "meadow", nameToken = "STAGE_MEADOW_NAME", sceneType = SceneType.Stage };
            NextStage = new SceneDef { cachedName = "dunes", nameToken = "STAGE_DUNES_NAME", sceneType = SceneType.Stage };
            Menu = new SceneDef { cachedName = "title", nameToken = "TITLE", sceneType = SceneType.Menu };
            SceneCatalog.allSceneDefs.AddRange(new[] { Stage, NextStage, Menu });
            SceneCatalog.mostRecentSceneDef = Stage;
            Run.instance = Add<Run>("Run", Vector3.zero);
            RoR2.Console.instance = Add<RoR2.Console>("Console", Vector3.zero);

            // Ground with its top at y = 0, and a wall at z = 30 that the graph walks around.
            Obj("Ground", new Vector3(0, -1, 0), LayerIndex.world.intVal).AddComponent<BoxCollider>().size = new Vector3(400, 2, 400);
            Obj("Wall", new Vector3(0, 5, 30), LayerIndex.world.intVal).AddComponent<BoxCollider>().size = new Vector3(20, 10, 2);

            Player = Body("Player", "BODY_PLAYER", Vector3.zero, TeamIndex.Player);
            Player.isPlayerControlled = true;
            // Only the player gets a motor; the other bodies have none.
            Player.characterMotor = Player.gameObject.AddComponent<CharacterMotor>();
            Player.characterMotor.Motor = Player.gameObject.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            // The master carries the PingerController that the ping command sets.
            Player.master = Add<CharacterMaster>("PlayerMaster", Vector3.zero);
            Pinger = Player.master.gameObject.AddComponent<PingerController>();
            // The camera looks ahead from behind and above, pitched 15 degrees down.
            Cam = Add<Camera>("Main Camera", CamOffset);
            Cam.transform.rotation = Quaternion.Euler(15f, 0f, 0f);
            var rig = Add<CameraRigController>("CameraRig", Vector3.zero);
            rig.sceneCam = Cam; rig.target = Player.gameObject;
            // Aim starts along the camera's forward direction, and Turn keeps the two in step.
            Player.inputBank.aimDirection = Cam.transform.forward;

            // Space, E and Q map to action ids 0, 1 and 2, which the InputActions below name by
            // the same ids. The Equipment action has an empty descriptive name.
            var keyboard = new Rewired.ControllerMap { controllerType = Rewired.ControllerType.Keyboard };
            keyboard.AllMaps.Add(new Rewired.ActionElementMap { keyCode = KeyCode.Space, actionId = 0 });
            keyboard.AllMaps.Add(new Rewired.ActionElementMap { keyCode = KeyCode.E, actionId = 1 });
            keyboard.AllMaps.Add(new Rewired.ActionElementMap { keyCode = KeyCode.Q, actionId = 2 });
            Rewired.ReInput.mapping.actions.AddRange(new[] {
                new Rewired.InputAction { id = 0, name = "Jump", descriptiveName = "Jump" },
                new Rewired.InputAction { id = 1, name = "Interact", descriptiveName = "Interact" },
                new Rewired.InputAction { id = 2, name = "Equipment", descriptiveName = "" } });
            InputPlayer = new Rewired.Player();
            InputPlayer.controllers.maps.maps.Add(keyboard);
            // A mouse map is present but disabled.
            InputPlayer.controllers.maps.maps.Add(new Rewired.ControllerMap { controllerType = Rewired.ControllerType.Mouse, enabled = false });
            // The single local user ties the body, the camera rig and the input player together.
            LocalUserManager.readOnlyLocalUsersList.Add(new LocalUser { cachedBody = Player, cameraRigController = rig, inputPlayer = InputPlayer });
            EventSystem = Add<MPEventSystem>("EventSystem", Vector3.zero);
            MPEventSystem.readOnlyInstancesList.Add(EventSystem);

            // The teleporter stands at z = 60, where the last linked graph node lies.
            var tele = Add<TeleporterInteraction>("Teleporter1(Clone)", new Vector3(0, 0, 60));
            tele.holdoutZoneController = tele.gameObject.AddComponent<HoldoutZoneController>();
            tele.gameObject.AddComponent<PurchaseInteraction>().displayNameToken = "TELEPORTER";
            TeleporterInteraction.instance = tele;
            Buy("Chest1(Clone)", "CHEST_SMALL", new Vector3(10, 0, 5), 25);
            Buy("Chest2(Clone)", "CHEST_LARGE", new Vector3(-12, 0, 8), 50);
            Buy("GoldChest(Clone)", "CHEST_LEGEND", new Vector3(25, 0, -20), 400);
            Buy("ShrineChance(Clone)", "SHRINE_LUCK", new Vector3(-20, 0, 20), 17);
            // The printer costs one white item rather than money.
            Buy("Duplicator(Clone)", "PRINTER", new Vector3(20, 0, 25), 1, CostTypeIndex.WhiteItem);
            Buy("TripleShopTerminal(Clone)", "SHOP", new Vector3(-5, 0, -15), 20);
            Buy("Drone1Broken(Clone)", "DRONE", new Vector3(8, 0, -8), 35);
            Add<BarrelInteraction>("Barrel1(Clone)", new Vector3(3, 0, -5));
            // The portal stands on a ledge that the ground graph does not reach.
            Add<SceneExitController>("PortalShop(Clone)", new Vector3(-40, 0, -20));
            PickupCatalog.entries.Add(new PickupDef { nameToken = "ITEM_SPRING", baseColor = Color.white });
            // Index 0 refers to the pickup entry added just above.
            Add<GenericPickupController>("GenericPickup(Clone)", new Vector3(4, 0, 10)).pickupIndex = new PickupIndex(0);

            Body("CrawlerBody", "BODY_CRAWLER", new Vector3(15, 0, 20), TeamIndex.Monster);
            Body("CrawlerBody", "BODY_CRAWLER", new Vector3(-15, 0, 25), TeamIndex.Monster).isElite = true;
            // The titan stands far away at z = 200, and is a champion with a portrait icon.
            var titan = Body("TitanBody", "BODY_TITAN", new Vector3(0, 0, 200), TeamIndex.Monster);
            titan.isChampion = true; titan.portraitIcon = new Texture2D(32, 32);
            // Unlike the monsters, the ally counts as player controlled and gets a nickname
            // through its master's controller.
            var ally = Body("AllyBody", "BODY_PLAYER", new Vector3(-6, 0, -3), TeamIndex.Player);
            ally.isPlayerControlled = true;
            ally.master = Add<CharacterMaster>("AllyMaster", Vector3.zero);
            ally.master.playerCharacterMasterController = ally.master.gameObject.AddComponent<PlayerCharacterMasterController>();
            ally.master.playerCharacterMasterController.nickname = "Wren";

            Graph = new NodeGraph();
            // Nodes take indices 0 to 4 in this order; the last one lies at the portal.
            foreach (var p in new[] { new Vector3(0, 0, 0), new Vector3(15, 0, 15), new Vector3(15, 0, 45), new Vector3(0, 0, 60), new Vector3(-40, 0, -20) })
                Graph.AddNode(p);
            // The chain 0-1-2-3 runs from the origin out to x = 15, past the wall's end at x = 10,
            // and back in to the teleporter. Node 4, at the portal, has no links.
            Graph.Link(0, 1); Graph.Link(1, 2); Graph.Link(2, 3);
            SceneInfo.instance = Add<SceneInfo>("SceneInfo", Vector3.zero);
            SceneInfo.instance.groundNodes = Graph;
        }

        /// <summary>Each type with [BepInPlugin] is added to one object, and its Awake runs.</summary>
        public void LoadPlugins(System.Reflection.Assembly asm)
        {
            Plugins = new GameObject("BepInEx_Manager");
            // Only an attribute on the type itself counts, because inherited attributes are not
            // searched.
            foreach (var t in asm.GetTypes().Where(t => t.GetCustomAttributes(typeof(BepInPlugin), false).Length > 0))
                Plugins.AddComponent(t);
        }

        /// <summary>
        /// Takes GUI coordinates and stores Input.mousePosition with y measured up from the bottom.
        /// For example, (100, 200) on a 1080-high screen gives (100, 880, 0).
        /// </summary>
        public void MoveMouse(float x, float y)
        {
            Mouse = new Vector2(x, y);
            Input.mousePosition = new Vector3(x, Screen.height - y, 0);
        }

        /// <summary>
        /// Each event built here carries the current Mouse position.
        /// </summary>
        Event Ev(EventType t, int button = 0) { return new Event { type = t, mousePosition = Mouse, button = button }; }

        /// <summary>One frame: Update, LateUpdate, then OnGUI for each input event, Layout and Repaint.</summary>
        public void Frame(params Event[] input)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = Dt;
            Time.unscaledTime += Dt;
            // The camera rig follows the body from behind, whichever way it is turned.
            Cam.transform.position = Player.transform.position + Quaternion.Euler(0f, Yaw, 0f) * CamOffset;
            // Update and LateUpdate each run once on the plugin object before any OnGUI pass.
            Plugins.SendMessage("Update");
            Plugins.SendMessage("LateUpdate");
            // The given events are delivered first, then a Layout and a Repaint, each as its own
            // OnGUI call.
            foreach (var e in input.Concat(new[] { Ev(EventType.Layout), Ev(EventType.Repaint) }))
            {
                // The trace is emptied just before the Repaint, so after the frame it holds only
                // what that last pass drew. This is what the screen command prints.
                if (e.type == EventType.Repaint) ScreenTrace.Items.Clear();
                Event.current = e;
                // The matrix is reset for each event, so a scale set during one pass does not
                // carry into the next.
                GUI.matrix = Matrix4x4.identity;
                Plugins.SendMessage("OnGUI");
            }
            // Keys pressed in this frame are cleared, so a key counts as down for one frame only.
            Input.keysDown.Clear();
        }

        /// <summary>
        /// Rounds to whole frames, with at least one. For example, 0.5 seconds runs 30 frames and
        /// 0.001 seconds runs one.
        /// </summary>
        public void Wait(float seconds) { for (int i = 0; i < Math.Max(1, (int)Math.Round(seconds / Dt)); i++) Frame(); }

        /// <summary>
        /// The key goes into Input.keysDown for the frame's Update and is also sent as a KeyDown
        /// event to OnGUI.
        /// </summary>
        public void Key(KeyCode k)
        {
            Input.keysDown.Add(k);
            Frame(new Event { type = EventType.KeyDown, keyCode = k, mousePosition = Mouse });
        }

        /// <summary>
        /// Down and up land on two separate frames, at the same point.
        /// </summary>
        public void Click(float x, float y, int button = 0)
        {
            MoveMouse(x, y);
            Frame(Ev(EventType.MouseDown, button));
            Frame(Ev(EventType.MouseUp, button));
        }

        /// <summary>
        /// Presses at the start point, moves in five equal steps, and releases at the end. Each
        /// step is sent as a MouseDrag whose delta is that step. Dragging from (0, 0) to (100, 50)
        /// sends five deltas of (20, 10).
        /// </summary>
        public void Drag(float x1, float y1, float x2, float y2)
        {
            MoveMouse(x1, y1);
            Frame(Ev(EventType.MouseDown));
            for (int i = 1; i <= 5; i++)
            {
                Vector2 was = Mouse;
                MoveMouse(x1 + (x2 - x1) * i / 5f, y1 + (y2 - y1) * i / 5f);
                var e = Ev(EventType.MouseDrag); e.delta = Mouse - was;
                Frame(e);
            }
            Frame(Ev(EventType.MouseUp));
        }

        /// <summary>
        /// The wheel amount goes in the event's y delta.
        /// </summary>
        public void Wheel(float x, float y, float delta)
        {
            MoveMouse(x, y);
            var e = Ev(EventType.ScrollWheel); e.delta = new Vector2(0, delta);
            Frame(e);
        }

        /// <summary>Presses the GUI control with this text; false when no such control was there.</summary>
        public bool Press(string text)
        {
            // The press is armed before the frame and cleared after it. A press that no control
            // took therefore does not carry into later frames.
            GUI.Press(text);
            Frame();
            bool done = !GUI.PressPending;
            GUI.Press(null);
            return done;
        }

        /// <summary>
        /// Keeps the 15 degree pitch. The camera's position follows the new Yaw in the Frame that
        /// this call runs.
        /// </summary>
        public void Turn(float yaw)
        {
            Yaw = yaw;
            Cam.transform.rotation = Quaternion.Euler(15f, yaw, 0f);
            Player.inputBank.aimDirection = Cam.transform.forward;
            Frame();
        }

        /// <summary>
        /// OnApplicationQuit is sent before OnDestroy, and the plugin object is destroyed after
        /// both.
        /// </summary>
        public void Quit()
        {
            Plugins.SendMessage("OnApplicationQuit");
            Plugins.SendMessage("OnDestroy");
            UnityEngine.Object.Destroy(Plugins);
        }

        /// <summary>One line of the player's input; false when it is not understood.</summary>
        public bool Command(string line)
        {
            // Repeated spaces produce no empty words.
            var t = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Every argument but press's text is a number; a line with one that is not is not understood.
            var n = new float[t.Length - 1];
            for (int i = 1; i < t.Length; i++)
                if (t[0] != "press" && !float.TryParse(t[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i - 1])) return false;
            switch (t[0])
            {
                // The third number, if given, picks the mouse button; a fractional value is
                // truncated.
                case "click" when n.Length == 2 || n.Length == 3: Click(n[0], n[1], n.Length > 2 ? (int)n[2] : 0); break;
                case "drag" when n.Length == 4: Drag(n[0], n[1], n[2], n[3]); break;
                case "wheel" when n.Length == 3: Wheel(n[0], n[1], n[2]); break;
                // The text is everything after "press ", with inner spaces kept. For example,
                // "press Show map" presses "Show map".
                case "press" when n.Length > 0: if (!Press(line.Substring(6))) System.Console.WriteLine("no control \"" + line.Substring(6) + "\""); break;
                // Moves the player directly, without the motor, then runs a frame.
                case "move" when n.Length == 3: Player.transform.position = new Vector3(n[0], n[1], n[2]); Frame(); break;
                // Replaces the current ping with an active one at that point.
                case "ping" when n.Length == 3: Pinger.currentPing = new PingerController.PingInfo { active = true, origin = new Vector3(n[0], n[1], n[2]) }; Frame(); break;
                case "turn" when n.Length == 1: Turn(n[0]); break;
                case "wait" when n.Length == 1: Wait(n[0]); break;
                // Prints what the last Repaint traced, without running a new frame.
                case "screen" when n.Length == 0: foreach (var i in ScreenTrace.Items) System.Console.WriteLine("  " + i); break;
                default:
                    // A key is named; Enum.TryParse would also take a bare number.
                    if (t.Length != 1 || !char.IsLetter(t[0][0]) || !Enum.TryParse(t[0], out KeyCode k)) return false;
                    Key(k);
                    break;
            }
            return true;
        }
    }
}
