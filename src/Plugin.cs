/*
 * Runs the map each frame as a BepInEx plugin. Awake sets up config, icons and graphics helpers.
 * Update first works out whether the map should be active, then handles hotkeys and cursor/input
 * locking, and only when active runs Scan.Tick and the route steps in a fixed order. LateUpdate
 * moves the map camera, and OnGUI draws the world overlay, the map, the settings window and a
 * cursor. Cursor and controller-map locks are recorded so that exactly what was taken is given
 * back, including on destroy, and a scene change resets the static scan and route state along with
 * the HUD.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using RoR2;
using RoR2.UI;
using Rewired;
using UnityEngine;

namespace OmniMap
{
    [BepInPlugin("user.omni.map", "Omni Map", "1.0.2")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Both are assigned in Awake, and Routes logs its warnings through Plugin.Log, so that
        /// only works after Awake has run.
        /// </summary>
        public static Plugin Instance;
        public static BepInEx.Logging.ManualLogSource Log;

        private LocalUser lu;
        private CameraRigController crc;
        private CharacterBody me;
        private bool active;
        /// <summary>
        /// This is the last known map centre. When havePos is false there is nothing to centre on,
        /// so ResolveState returns before setting HaveMe.
        /// </summary>
        private Vector3 lastPos;
        private bool havePos;

        public Hud Hud = new Hud();
        public SettingsUI Settings = new SettingsUI();
        private string lastScene = "";
        private bool inputBlocked;
        // Системы событий, у которых мы взяли курсор: возвращаем ровно им.
        private readonly HashSet<MPEventSystem> cursorHeld = new HashSet<MPEventSystem>();
        // Карты Rewired, которые мы реально выключили: включаем обратно только их.
        private readonly List<ControllerMap> blockedMaps = new List<ControllerMap>();

        void Awake()
        {
            Instance = this; Log = Logger;
            ModConfig.Init(Config);
            Icons.Init();
            GraphicsHelper.Init();
            Logger.LogInfo("Omni Map loaded. F7 = settings. Shaders: " + GraphicsHelper.ShaderReport);
        }

        void OnApplicationQuit() { ModConfig.FlushIfDue(true); }
        /// <summary>
        /// Restores the disabled controller maps and the cursor counts before the map camera is
        /// destroyed, so the game keeps its input when the plugin goes away.
        /// </summary>
        void OnDestroy()
        {
            ModConfig.FlushIfDue(true);
            SetInputBlocked(false);
            ReleaseCursor();
            Hud.Cam.Destroy();
        }

        /// <summary>
        /// The order matters. ResolveState sets active, Hud.FullOpen context and Hud.MePos, which
        /// the later steps read. UpdateTargets must run before Compute so Compute works on this
        /// frame's set of routes.
        /// </summary>
        void Update()
        {
            ModConfig.FlushIfDue(false);
            Localizer.Update();
            DebugCmd.Poll();
            ResolveState();
            Hotkeys();
            UpdateCursorAndInput();
            // Cursor and input are updated even while inactive. This releases them when the map
            // turns off, unless the settings window still needs them.
            if (!active) return;

            Scan.Tick(me);
            Routes.PollPing(me != null ? me.master : null);
            Routes.UpdateTargets(Hud.MePos);
            Routes.Compute(me, Hud.MePos);
        }

        void LateUpdate()
        {
            if (!active) return;
            Hud.TickRender();   // Камера карты двигается только во время кадра.
        }

        void ResolveState()
        {
            lu = LocalUserManager.GetFirstLocalUser();
            Run run = Run.instance;

            // Мир карты — только в игровых сценах (этапы и интерлюдии),
            // не в меню и не в заставках.
            bool inStage = false;
            string sceneName = "";
            SceneDef sd = SceneCatalog.mostRecentSceneDef;
            if (sd != null)
            {
                sceneName = sd.cachedName;
                inStage = sd.sceneType == SceneType.Stage
                       || sd.sceneType == SceneType.TimedIntermission
                       || sd.sceneType == SceneType.Intermission
                       || sd.sceneType == SceneType.UntimedStage;
            }

            // Список объектов живёт в статике: при смене сцены его надо сбросить,
            // иначе объекты прошлой сцены продолжают стоять на карте.
            if (sceneName != lastScene)
            {
                lastScene = sceneName;
                Scan.Clear();
                Routes.Reset();
                Hud.ResetState();
                havePos = false;    // следующая сцена может грузиться далеко
            }

            // The game counts as paused while any pause screen instance exists.
            bool paused = PauseScreenController.instancesList.Count > 0;
            bool hudOn = HUD.cvHudEnable.value;
            // Every condition must hold. The map is also off when the HUD cvar is disabled or the
            // run is over on the server.
            active = ModConfig.Enabled.Value && run != null && lu != null && inStage && !paused && hudOn && !run.isGameOverServer;

            crc = lu != null ? lu.cameraRigController : null;
            me = lu != null ? lu.cachedBody : null;

            // HaveMe is cleared every frame before any early return. As a result, OnGUI draws no
            // map when inactive or when no position is known yet.
            Hud.HaveMe = false;
            if (!active) return;

            Hud.Me = me;
            Hud.MainCam = crc != null ? crc.sceneCam : null;

            // Позиция карты: тело игрока, а без него — цель камеры. Если нет
            // ни того, ни другого, карта остаётся в последней известной точке.
            Vector3 mp = lastPos; bool posOk = havePos;
            if (me != null)
            { mp = me.transform.position; posOk = true; }
            else if (crc != null && crc.target != null) { mp = crc.target.transform.position; posOk = true; }
            if (!posOk) return;
            lastPos = mp; havePos = true;

            // Поворот камеры и горизонтальное направление прицела персонажа.
            float camYaw = 0f;
            if (Hud.MainCam != null) camYaw = Hud.MainCam.transform.eulerAngles.y;
            float aimYaw = camYaw;
            if (me != null && me.inputBank != null)
            {
                Vector3 aim = me.inputBank.aimDirection;
                // If the squared horizontal length is 0.0001 or less (horizontal length 0.01 or
                // less, as when aiming almost straight up or down), the camera yaw is kept.
                // Atan2(x, z) measures from +Z toward +X like eulerAngles.y, so aim (1,0,0) gives
                // 90.
                if (aim.x * aim.x + aim.z * aim.z > 0.0001f)
                    aimYaw = Mathf.Atan2(aim.x, aim.z) * Mathf.Rad2Deg;
            }
            Hud.MePos = mp;
            Hud.CamYaw = camYaw;
            Hud.AimYaw = aimYaw;
            Hud.HaveMe = true;
            Hud.EditingLayout = Settings.Open;
        }

        void Hotkeys()
        {
            // The argument is true while an input field has focus or the pointer is over the open
            // settings window.
            Binds.Process(TypingInChat() || (Settings.Open && Settings.MouseOver()));
            // Escape only closes the full map view, and only while the map is active.
            if (active && Hud.FullOpen && Input.GetKeyDown(KeyCode.Escape)) Hud.FullOpen = false;
        }

        /// <summary>
        /// Looks at the selected object of every event system for either a Unity UI or a
        /// TextMeshPro input field.
        /// </summary>
        bool TypingInChat()
        {
            foreach (MPEventSystem es in MPEventSystem.readOnlyInstancesList)
            {
                if (es == null) continue;
                GameObject sel = es.currentSelectedGameObject;
                if (sel == null) continue;
                if (sel.GetComponent<UnityEngine.UI.InputField>() != null ||
                    sel.GetComponent<TMPro.TMP_InputField>() != null) return true;
            }
            return false;
        }

        public bool Active { get { return active; } }

        /// <summary>
        /// cursorOpenerCount is shared with the game. Each event system is raised once and
        /// remembered in cursorHeld, so repeated frames do not keep adding to the count. An event
        /// system that appears later gets its own increment on the next frame.
        /// </summary>
        void UpdateCursorAndInput()
        {
            // Курсор нужен и для полного вида карты, и для любого открытого
            // меню настроек.
            bool showCursor = Settings.Open || (Hud.FullOpen && active);
            if (showCursor)
            {
                foreach (MPEventSystem es in MPEventSystem.readOnlyInstancesList)
                {
                    if (es == null) continue;
                    if (cursorHeld.Contains(es)) continue;   // открыватель уже учтён
                    es.cursorOpenerCount++;
                    cursorHeld.Add(es);
                }
            }
            else ReleaseCursor();

            // The settings window blocks game input only while it is hovered, and the full map
            // blocks it only while the map is active. SetInputBlocked runs only when the wanted
            // state changes.
            bool wantBlock = (Hud.FullOpen && active) || (Settings.Open && Settings.MouseOver());
            if (wantBlock != inputBlocked) SetInputBlocked(wantBlock);
        }

        void ReleaseCursor()
        {
            // The count is decremented only while it is positive, so the game's count never goes
            // below zero even if something else already lowered it.
            if (cursorHeld.Count == 0) return;
            foreach (MPEventSystem es in cursorHeld)
                if (es != null && es.cursorOpenerCount > 0) es.cursorOpenerCount--;
            cursorHeld.Clear();
        }

        // Выключаем только включённые карты игрока и запоминаем их — при снятии
        // блокировки включаются ровно они.
        void SetInputBlocked(bool on)
        {
            try
            {
                LocalUser user = LocalUserManager.GetFirstLocalUser();
                Player p = user != null ? user.inputPlayer : null;
                if (on && p != null)
                {
                    blockedMaps.Clear();
                    foreach (ControllerMap cm in p.controllers.maps.GetAllMaps())
                    {
                        if (!cm.enabled) continue;
                        cm.enabled = false;
                        blockedMaps.Add(cm);
                    }
                    inputBlocked = true;
                }
                else
                {
                    // The recorded maps are re-enabled directly, without looking up the current
                    // local user again.
                    foreach (ControllerMap cm in blockedMaps) cm.enabled = true;
                    blockedMaps.Clear();
                    inputBlocked = false;
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("input block: " + e.Message);
                blockedMaps.Clear();
                inputBlocked = false;   // при сбое не оставляем управление залоченным
            }
        }

        /// <summary>
        /// OnGUI runs several times per frame, once per event, so the theme is refreshed only on
        /// the Layout pass. End is given the skin that Begin returned.
        /// </summary>
        void OnGUI()
        {
            if (Event.current == null) return;
            if (Event.current.type == EventType.Layout) OverlayUi.UpdateTheme();
            GUISkin sk = OverlayUi.Begin();
            GUI.depth = 0;

            // Оверлей в мире рисуется, только пока карта свёрнута.
            if (active && Hud.HaveMe)
            {
                if (!Hud.FullOpen) Hud.DrawWorldOverlay();
                // The map panel is drawn in both the collapsed and full views.
                Hud.OnGUI(true);
            }
            Settings.OnGUI();

            // The cursor is drawn last so it sits on top. Its condition matches showCursor in
            // UpdateCursorAndInput.
            if (Settings.Open || (Hud.FullOpen && active)) OverlayUi.DrawCursor();
            OverlayUi.End(sk);
        }
    }
}
