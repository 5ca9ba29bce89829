/*
 * Registers the mod's hotkeys as BindAction entries in the shared config file and runs their
 * callbacks when a bound key goes down. Process polls every action on each call, unless a rebind
 * capture or a pending conflict confirmation is under way. Rebinding works in two steps: a caller
 * sets WaitAction and WaitSlot, and HandleCapture takes the next IMGUI key press. If the game or
 * another mod slot already uses that key, the key waits in Pending until ConfirmPending accepts
 * it; otherwise it is assigned at once. WaitAction, PendingBind.action and the Reset index all
 * refer to positions in All, which follow registration order in Init.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using RoR2;
using Rewired;
using UnityEngine;

namespace OmniMap
{
    /// <summary>A captured key that is already used elsewhere, waiting for confirmation.</summary>
    public class PendingBind
    {
        /// <summary>
        /// Index into Binds.All and slot (0 primary, anything else secondary) that the captured key
        /// is meant for.
        /// </summary>
        public int action, slot;
        public KeyCode key;
        public string holders;           // what else uses the key, empty if confirming is safe
        /// <summary>
        /// True when the key appears in the game's own keyboard map; ConfirmPending leaves game
        /// bindings as they are.
        /// </summary>
        public bool gameConflict;
    }

    public static class Binds
    {
        public static readonly List<BindAction> All = new List<BindAction>();
        /// <summary>
        /// Index of the action whose slot is being captured, or -1 when no capture is running.
        /// </summary>
        public static int WaitAction = -1;
        public static int WaitSlot;
        public static PendingBind Pending;

        private static ConfigFile cfg;

        /// <summary>
        /// Each action gets two entries in the Keys section, named id_primary and id_secondary,
        /// with d1 and d2 as defaults; its position in All becomes its index.
        /// </summary>
        private static void Add(string id, string en, string ru, KeyCode d1, KeyCode d2, Action run)
        {
            var a = new BindAction { id = id, NameEn = en, NameRu = ru, DefaultPrimary = d1, DefaultSecondary = d2, run = run };
            a.PrimaryKey = cfg.Bind("Keys", id + "_primary", d1, "Primary key: " + en);
            a.SecondaryKey = cfg.Bind("Keys", id + "_secondary", d2, "Secondary key: " + en);
            All.Add(a);
        }

        public static void Init(ConfigFile f)
        {
            // cfg must be set before any Add, because Add binds its entries through it.
            cfg = f;
            Add("settings", "Open / close settings", "Открыть / закрыть настройки", KeyCode.F7, KeyCode.None, () => Plugin.Instance.Settings.Toggle());
            Add("full", "Full map", "Полная карта", KeyCode.M, KeyCode.None, () => { if (Plugin.Instance.Active) Plugin.Instance.Hud.ToggleFull(); });
            Add("marker", "Place marker at crosshair", "Метка по прицелу", KeyCode.N, KeyCode.None, () =>
            {
                Plugin p = Plugin.Instance;
                if (p.Active && !p.Hud.FullOpen) Routes.MarkerAtCrosshair(p.Hud.MainCam);
            });
            Add("clear", "Clear markers and routes", "Убрать метки и маршруты", KeyCode.B, KeyCode.None, () => { if (Plugin.Instance.Active) Routes.ClearAll(); });
            Add("mini", "Show / hide minimap", "Показать / скрыть миникарту", KeyCode.None, KeyCode.None, () => { ModConfig.MiniVisible.Value = !ModConfig.MiniVisible.Value; ModConfig.MarkDirty(); });
            Add("zoomin", "Minimap zoom in", "Миникарта: приблизить", KeyCode.KeypadPlus, KeyCode.None, () => Zoom(0.8f));
            Add("zoomout", "Minimap zoom out", "Миникарта: отдалить", KeyCode.KeypadMinus, KeyCode.None, () => Zoom(1.25f));
            Add("rotate", "Toggle map rotation", "Вращение карты вкл / выкл", KeyCode.None, KeyCode.None, () => { ModConfig.MiniRotate.Value = !ModConfig.MiniRotate.Value; ModConfig.MarkDirty(); });
            // Steps through the seven auto-route modes and wraps around, e.g. 6 becomes 0.
            Add("auto", "Cycle automatic route", "Переключить автомаршрут", KeyCode.None, KeyCode.None, () => { ModConfig.PathAuto.Value = (ModConfig.PathAuto.Value + 1) % 7; ModConfig.MarkDirty(); });
        }

        private static void Zoom(float k)
        {
            // Clamps to the same 15–250 m range the Range entry declares; 0.8 and 1.25 cancel out,
            // so 60 goes to 48 and back to 60 unless a clamp intervenes.
            ModConfig.MiniRange.Value = Mathf.Clamp(ModConfig.MiniRange.Value * k, 15f, 250f);
            ModConfig.MarkDirty();
        }

        public static string KeyText(KeyCode k) { return k == KeyCode.None ? "-" : k.ToString(); }

        /// <summary>
        /// Unbound slots are skipped.
        /// </summary>
        private static bool Down(KeyCode k) { return k != KeyCode.None && Input.GetKeyDown(k); }

        /// <summary>The settings key always works. While typing, other keys are ignored entirely so the game chat is unaffected.</summary>
        public static void Process(bool typing)
        {
            // Nothing fires during a capture or confirmation, so the key being assigned does not
            // also trigger an action.
            if (WaitAction >= 0 || Pending != null) return;
            for (int i = 0; i < All.Count; i++)
            {
                BindAction a = All[i];
                if (typing && a.id != "settings") continue;
                // The || runs the action once even if both of its keys go down in the same frame.
                if (Down(a.PrimaryKey.Value) || Down(a.SecondaryKey.Value)) a.run();
            }
        }

        // ------------------ duplicate detection ------------------

        private static Dictionary<KeyCode, List<string>> gameKeys = new Dictionary<KeyCode, List<string>>();
        /// <summary>
        /// Starts far in the past so the first RefreshGameKeys call reads the bindings instead of
        /// returning early.
        /// </summary>
        private static float gameKeysAt = -100f;

        /// <summary>Reads what every game bind is currently set to so we can warn about shared keys.</summary>
        private static void RefreshGameKeys()
        {
            // Re-reads at most once every 3 s of unscaled time; repeated conflict checks in
            // between reuse the cached map.
            if (Time.unscaledTime < gameKeysAt + 3f) return;
            // The timestamp is taken before reading, so a failed read is not retried until those 3
            // s pass.
            gameKeysAt = Time.unscaledTime;
            // The map is built separately and swapped in at the end; after an exception, whatever
            // was collected before the failure becomes the new map.
            var map = new Dictionary<KeyCode, List<string>>();
            try
            {
                LocalUser u = LocalUserManager.GetFirstLocalUser();
                if (u != null && u.inputPlayer != null)
                {
                    foreach (ControllerMap m in u.inputPlayer.controllers.maps.GetMaps(ControllerType.Keyboard, 0))
                        foreach (ActionElementMap em in m.AllMaps)
                        {
                            if (em.keyCode == KeyCode.None) continue;
                            InputAction act = ReInput.mapping.GetAction(em.actionId);
                            // Prefers the descriptive name, falls back to the internal name, and
                            // uses ? for an unknown action id; each label is kept once per key.
                            string label = act == null ? "?" : (string.IsNullOrEmpty(act.descriptiveName) ? act.name : act.descriptiveName);
                            List<string> list;
                            if (!map.TryGetValue(em.keyCode, out list)) { list = new List<string>(); map[em.keyCode] = list; }
                            if (!list.Contains(label)) list.Add(label);
                        }
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Reading game key bindings failed: " + e.Message); }
            gameKeys = map;
        }

        /// <summary>
        /// Builds the conflict text, e.g. "Game: &lt;labels&gt;; Mod: &lt;action name&gt;", or an
        /// empty string when nothing else holds the key. The slot being rebound is skipped, so
        /// keeping its own key is no conflict.
        /// </summary>
        private static string Holders(KeyCode key, int skipAction, int skipSlot, out bool game)
        {
            RefreshGameKeys();
            var parts = new List<string>();
            List<string> g;
            game = gameKeys.TryGetValue(key, out g);
            if (game) parts.Add(Localizer.Get("Game", "Игра") + ": " + string.Join(", ", g.ToArray()));

            for (int i = 0; i < All.Count; i++)
                for (int s = 0; s < 2; s++)
                {
                    if (i == skipAction && s == skipSlot) continue;
                    if (All[i].Get(s) == key) parts.Add(Localizer.Get("Mod", "Мод") + ": " + All[i].Name);
                }
            return string.Join("; ", parts.ToArray());
        }

        /// <summary>Captures the next keypress for whichever slot is being rebound.</summary>
        public static void HandleCapture()
        {
            // Reads Event.current, so this only sees keys when called during an IMGUI event.
            Event e = Event.current;
            if (WaitAction < 0) return;
            if (e.type != EventType.KeyDown || e.keyCode == KeyCode.None) return;
            // Consumes the event so other GUI controls do not also react to the key.
            e.Use();

            int act = WaitAction, slot = WaitSlot;
            // Capture ends on the first key-down. Escape therefore cancels, leaving the slot
            // unchanged, and can never itself be bound.
            WaitAction = -1;
            if (e.keyCode == KeyCode.Escape) return;                 // cancelled

            bool game;
            string h = Holders(e.keyCode, act, slot, out game);
            if (h.Length == 0) { All[act].Set(slot, e.keyCode); return; }

            // The slot keeps its old key until ConfirmPending runs; meanwhile Process stays
            // blocked.
            Pending = new PendingBind { action = act, slot = slot, key = e.keyCode, holders = h, gameConflict = game };
        }

        /// <summary>Take the key anyway - other mod slots using the same key are cleared.</summary>
        public static void ConfirmPending()
        {
            if (Pending == null) return;
            // Clears every other mod slot holding the key, including the other slot of the same
            // action.
            for (int i = 0; i < All.Count; i++)
                for (int s = 0; s < 2; s++)
                    if (!(i == Pending.action && s == Pending.slot) && All[i].Get(s) == Pending.key)
                        All[i].Set(s, KeyCode.None);
            All[Pending.action].Set(Pending.slot, Pending.key);
            Pending = null;
        }

        /// <summary>
        /// Writes the defaults directly instead of through Set, then schedules one save.
        /// </summary>
        public static void Reset(int i) { All[i].PrimaryKey.Value = All[i].DefaultPrimary; All[i].SecondaryKey.Value = All[i].DefaultSecondary; ModConfig.MarkDirty(); }

        public static void ResetAll() { for (int i = 0; i < All.Count; i++) Reset(i); }
    }
}
