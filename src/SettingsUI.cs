/*
 * Draws the mod's settings window with Unity IMGUI and writes every change straight into the
 * BepInEx config entries. OnGUI scales the whole window by UiScale. DrawWindow then keeps the
 * window rect on screen, handles dragging and resizing, and draws the title bar, the language
 * chips and the tab column. After that it calls one Tab* method inside a scroll view that keeps
 * its own position for each tab. Controls call ModConfig.MarkDirty when they change a value. While
 * Binds.Pending is set, the window's controls are disabled and a confirmation dialog is drawn on
 * top.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace OmniMap
{
    public class SettingsUI
    {
        /// <summary>
        /// Window rect in matrix space, so real pixels are these values times the UI scale.
        /// DrawWindow clamps it on every event to at least 760x520 and to the scaled screen size.
        /// </summary>
        private Rect win = new Rect(70f, 50f, 880f, 640f);
        /// <summary>
        /// Current tab index. It picks the Tab* method in the switch and also indexes scrolls, so
        /// it must stay below 8.
        /// </summary>
        private int tab;
        /// <summary>
        /// One scroll position per tab. There are eight slots for seven tabs, so every tab constant
        /// fits.
        /// </summary>
        private readonly Vector2[] scrolls = new Vector2[8];
        /// <summary>
        /// Kinds whose edit panel is open on the Objects tab. KindRow toggles membership and Expand
        /// adds to it from outside; the HashSet ignores duplicates.
        /// </summary>
        private readonly HashSet<Kind> expanded = new HashSet<Kind>();
        /// <summary>
        /// Set by a MouseDown on the resize grip or the title bar, and cleared by any MouseUp.
        /// </summary>
        private bool dragging, resizing;
        /// <summary>
        /// Mouse offset from the window's top-left at drag start, so the window moves with the
        /// cursor instead of jumping its corner to it.
        /// </summary>
        private Vector2 dragOff;
        /// <summary>
        /// Footer text set by Say. It is shown only while Time.unscaledTime is below statusUntil.
        /// </summary>
        private string status = "";
        private float statusUntil;

        /// <summary>
        /// Tab indices in the same order as the names returned by TabNames and the buttons drawn in
        /// DrawWindow.
        /// </summary>
        private const int TMini = 0, TLoc = 1, TTerrain = 2, TObjects = 3, TRoute = 4, TFull = 5, TSettings = 6;

        // ----------------------------------------------------------------- state

        public void Toggle()
        {
            // Flipping Open also sets Binds.WaitAction to -1, so a key box that was waiting for a
            // key stops waiting whether the window opens or closes.
            Open = !Open;
            // Without this reset, a capture started before closing would still be active when the
            // window is hidden.
            Binds.WaitAction = -1;
            // Only closing calls ModConfig.FlushIfDue(true); opening the window does not.
            if (!Open) ModConfig.FlushIfDue(true);
        }

        /// <summary>
        /// Lets other code open a kind's edit panel, which is then shown the next time the Objects
        /// tab draws.
        /// </summary>
        public void Expand(Kind k) { expanded.Add(k); }
        /// <summary>
        /// There is no range check. Values 0 to 6 select a tab, 7 shows an empty panel, and 8 or
        /// more would overflow the scrolls array.
        /// </summary>
        public void SetTab(int t) { tab = t; }

        /// <summary>
        /// The message stays for four seconds of unscaled time. For example, Say at 10.0 shows
        /// until 14.0, even when the game's time scale is zero.
        /// </summary>
        private void Say(string s) { status = s; statusUntil = Time.unscaledTime + 4f; }

        /// <summary>
        /// Read fresh on each use, so moving the Scale slider takes effect on the next GUI event.
        /// </summary>
        private float Sc { get { return ModConfig.UiScale.Value; } }

        public bool MouseOver()
        {
            // A closed window never claims the mouse.
            if (!Open) return false;
            // Input.mousePosition counts y from the bottom of the screen, while GUI rects count
            // from the top, so y is flipped.
            var m = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            float s = Sc;
            // win is in matrix units, so it is scaled to real pixels before the test. At scale
            // 1.5, the default x of 70 becomes 105 pixels.
            return new Rect(win.x * s, win.y * s, win.width * s, win.height * s).Contains(m);
        }

        // The whole window is drawn inside one matrix, so it works at any resolution.
        public void OnGUI()
        {
            if (!Open) return;

            // The previous matrix is saved and restored so that other OnGUI drawing after this is
            // not scaled.
            Matrix4x4 old = GUI.matrix;
            float s = Sc;
            // Only x and y are scaled; z stays 1 because IMGUI is flat.
            GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1));

            DrawWindow(s);

            GUI.matrix = old;
        }

        public bool Open;

        /// <summary>
        /// Built on every call, so switching language relabels the tabs immediately. The order must
        /// match the T* constants.
        /// </summary>
        private string[] TabNames()
        {
            return new[]
            {
                Localizer.Get("Minimap", "Миникарта"), Localizer.Get("Location name", "Название локации"),
                Localizer.Get("Terrain", "Рельеф"), Localizer.Get("Objects & icons", "Объекты и значки"),
                Localizer.Get("Route & markers", "Маршрут и метки"), Localizer.Get("Full map", "Полная карта"),
                Localizer.Get("Settings", "Настройки"),
            };
        }

        private void DrawWindow(float sc)
        {
            // Runs first on every GUI event, before any control of this window reads the event.
            Binds.HandleCapture();

            // Clamp using the matrix-space screen size (i.e. real pixels / scale).
            float vw = Screen.width / sc, vh = Screen.height / sc;
            win.width = Mathf.Clamp(win.width, 760f, vw);
            win.height = Mathf.Clamp(win.height, 520f, vh);
            // Mathf.Max keeps the upper bound at zero or more, so a window as wide as the screen
            // is pinned at x = 0.
            win.x = Mathf.Clamp(win.x, 0, Mathf.Max(0, vw - win.width));
            win.y = Mathf.Clamp(win.y, 0, Mathf.Max(0, vh - win.height));

            var oldCol = GUI.color;
            // The opacity setting tints only the background box; the colour is restored before any
            // text is drawn.
            GUI.color = new Color(1f, 1f, 1f, ModConfig.UiOpacity.Value);
            GUI.Box(win, GUIContent.none, OverlayUi.sWin);
            GUI.color = oldCol;

            Event e = Event.current;
            // The drag bar is the top 42 units minus the right 250 units. That strip is left for
            // the language chips, which start at xMax-196, and the close button at xMax-40.
            Rect dragBar = new Rect(win.x, win.y, win.width - 250f, 42f);
            // A 22x22 resize grip in the bottom-right corner, marked by the small box drawn near
            // the end.
            Rect grip = new Rect(win.xMax - 22f, win.yMax - 22f, 22f, 22f);

            // Moving and resizing are ignored while the duplicate-key dialog is up.
            if (Binds.Pending == null)
            {
                // The grip is tested before the drag bar, so a press there always starts a resize.
                if (e.type == EventType.MouseDown && grip.Contains(e.mousePosition)) { resizing = true; e.Use(); }
                else if (e.type == EventType.MouseDown && dragBar.Contains(e.mousePosition))
                {
                    dragging = true;
                    dragOff = e.mousePosition - new Vector2(win.x, win.y);
                    e.Use();
                }
                else if (e.type == EventType.MouseDrag && dragging) { win.x = e.mousePosition.x - dragOff.x; win.y = e.mousePosition.y - dragOff.y; e.Use(); }
                else if (e.type == EventType.MouseDrag && resizing)
                { win.width = e.mousePosition.x - win.x + 10f; win.height = e.mousePosition.y - win.y + 10f; e.Use(); }
            }
            // Both flags are cleared on any MouseUp, even while a dialog is pending, so a drag
            // cannot stay stuck.
            if (e.type == EventType.MouseUp) { dragging = false; resizing = false; }

            // Greys out and blocks every window control while Binds.Pending is set. It is turned
            // back on at the end and before the early return.
            GUI.enabled = Binds.Pending == null;

            // title bar
            GUI.Label(new Rect(win.x + 18, win.y + 8, 400, 28), "Omni Map", OverlayUi.sTitle);
            // Shows the primary key of the first entry in Binds.All as the hide key, so Binds.All
            // must hold at least one action.
            GUI.Label(new Rect(win.x + 110, win.y + 11, 200, 24),
                Binds.KeyText(Binds.All[0].PrimaryKey.Value) + " - " + Localizer.Get("hide", "скрыть"), OverlayUi.sDim);

            // Three language chips 50 units apart. Index 1 is labelled UA; the others show the
            // upper-cased code from Localizer.Codes.
            for (int i = 0; i < 3; i++)
            {
                bool on = Localizer.Lang == i;
                // The active chip's toggle keeps returning true, so the inner test calls
                // Localizer.Set only when a different chip is clicked.
                if (GUI.Toggle(new Rect(win.xMax - 196 + i * 50, win.y + 8, 46, 26), on,
                    i == 1 ? "UA" : Localizer.Codes[i].ToUpperInvariant(), OverlayUi.sChip))
                    if (Localizer.Lang != i) Localizer.Set(i);
            }
            // Closing returns at once, skipping the tabs and footer for this event. GUI.enabled is
            // restored first because the normal reset at the end is skipped.
            if (GUI.Button(new Rect(win.xMax - 40, win.y + 7, 30, 28), "x", OverlayUi.sSmallBtn)) { Toggle(); GUI.enabled = true; return; }

            // accent gradient strip under the title bar
            if (e.type == EventType.Repaint)
            {
                Color c = GUI.color; GUI.color = Color.white;
                GUI.DrawTexture(new Rect(win.x + 14, win.y + 41, win.width - 28f, 3f), OverlayUi.tGrad);
                GUI.color = c;
            }

            // tabs
            var names = TabNames();
            // Tab buttons are stacked 36 units apart in the left column, and the current tab uses
            // the highlighted style.
            for (int i = 0; i < names.Length; i++)
                if (GUI.Button(new Rect(win.x + 12, win.y + 54 + i * 36, 170, 32), names[i], i == tab ? OverlayUi.sTabOn : OverlayUi.sTab)) tab = i;

            // panel
            Rect panel = new Rect(win.x + 194, win.y + 52, win.width - 206, win.height - 52 - 36);
            GUI.Box(panel, GUIContent.none, OverlayUi.sPanel);

            GUILayout.BeginArea(new Rect(panel.x + 12, panel.y + 12, panel.width - 24, panel.height - 24));
            // Scroll position is read and stored per tab, so each tab keeps its own position.
            scrolls[tab] = GUILayout.BeginScrollView(scrolls[tab]);
            // A tab index with no case, such as 7, draws an empty scroll view.
            switch (tab)
            {
                case TMini: TabMinimap(); break;
                case TLoc: TabLocation(); break;
                case TTerrain: TabTerrain(); break;
                case TObjects: TabObjects(); break;
                case TRoute: TabRoute(); break;
                case TFull: TabFull(); break;
                case TSettings: TabSettings(); break;
            }
            // These End calls must pair with the Begin calls above on every event. Tab methods
            // that return early, such as TabLocation, still leave the pairing intact.
            GUILayout.EndScrollView();
            GUILayout.EndArea();

            // footer
            string msg = Time.unscaledTime < statusUntil ? status : "";
            // While a key box waits for input, the capture prompt replaces any status message.
            if (Binds.WaitAction >= 0) msg = Localizer.Get("Press a key to bind (Esc - cancel)...", "Нажмите клавишу для привязки (Esc - отмена)...");
            GUI.Label(new Rect(win.x + 200, win.yMax - 30, win.width - 240, 24), msg, OverlayUi.sLabel);

            var oldc = GUI.color;
            GUI.color = OverlayUi.cDim;
            // Small dim box that marks the resize grip.
            GUI.Box(new Rect(win.xMax - 16, win.yMax - 16, 10, 10), GUIContent.none, OverlayUi.sFlatSm);
            GUI.color = oldc;

            GUI.enabled = true;

            // Drawn after GUI.enabled is restored so its buttons work, and last so it sits on top
            // of the window.
            if (Binds.Pending != null) DrawPendingDialog();
        }

        /// <summary>
        /// Dims the whole window and asks whether to take a key that is already bound. The text
        /// depends on whether the other holder is a game action (gameConflict) or another binding.
        /// Confirming calls Binds.ConfirmPending; cancelling drops the request by setting Pending
        /// to null.
        /// </summary>
        private void DrawPendingDialog()
        {
            var p = Binds.Pending;

            var old = GUI.color;
            // A black overlay at 60% alpha stretched over the window rect.
            GUI.color = new Color(0, 0, 0, 0.6f);
            GUI.DrawTexture(win, GraphicsHelper.White);
            GUI.color = old;

            // A 540x200 box centred in the window. For example, an 880-wide window at x 70 gives
            // box.x = 70 + 440 - 270 = 240.
            Rect box = new Rect(win.x + win.width / 2 - 270, win.y + win.height / 2 - 100, 540, 200);
            GUI.Box(box, GUIContent.none, OverlayUi.sPanel);
            GUI.Label(new Rect(box.x + 20, box.y + 12, box.width - 40, 26), Localizer.Get("This key is already in use", "Эта клавиша уже занята"), OverlayUi.sTitle);
            GUI.Label(new Rect(box.x + 20, box.y + 44, box.width - 40, 70),
                Binds.KeyText(p.key) + " - " + p.holders, OverlayUi.sWrap);
            GUI.Label(new Rect(box.x + 20, box.y + 112, box.width - 40, 40),
                p.gameConflict ? Localizer.Get("The game action keeps its binding, both will fire.", "Действие игры сохранит привязку, сработают оба.")
                              : Localizer.Get("The other binding will be cleared.", "Другая привязка будет сброшена."), OverlayUi.sDim);

            if (GUI.Button(new Rect(box.x + 20, box.yMax - 48, 240, 34), Localizer.Get("Yes, replace", "Да, заменить"), OverlayUi.sBtnAccent)) Binds.ConfirmPending();
            if (GUI.Button(new Rect(box.xMax - 260, box.yMax - 48, 240, 34), Localizer.Get("Cancel", "Отмена"), OverlayUi.sBtn)) Binds.Pending = null;
        }

        // ============================================================ controls

        private void Section(string text)
        {
            // Six units of space separate each section from the one before it.
            GUILayout.Space(6);
            GUILayout.Label(text, OverlayUi.sTitle);
        }

        private void Dim(string text) { GUILayout.Label(text, OverlayUi.sDim); }

        /// <summary>
        /// Switch row that is at least 260 wide, or the text width plus 30 units for the switch
        /// graphic. It returns the new state and writes nothing.
        /// </summary>
        private bool Sw(bool v, string text)
        {
            float w = Mathf.Max(260, OverlayUi.sSwitch.CalcSize(new GUIContent(text)).x + 30f);
            return GUILayout.Toggle(v, text, OverlayUi.sSwitch, GUILayout.Height(28f), GUILayout.Width(w));
        }

        private void Sw(ConfigEntry<bool> e, string text)
        {
            // The entry is written and marked dirty only when the click changed the value.
            bool v = Sw(e.Value, text);
            if (v != e.Value) { e.Value = v; ModConfig.MarkDirty(); }
        }

        // Label ........... [ slider ] value [Reset]
        private float SliderRowReset(string label, float v, float min, float max, string fmt, float def)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, OverlayUi.sLabel, GUILayout.Width(190));
            v = GUILayout.HorizontalSlider(v, min, max, GUILayout.MinWidth(120));
            GUILayout.Label(v.ToString(fmt), OverlayUi.sLabel, GUILayout.Width(60));
            if (GUILayout.Button(Localizer.Get("Reset", "Сброс"), OverlayUi.sChip, GUILayout.Width(90), GUILayout.Height(28f))) v = def;
            GUILayout.EndHorizontal();
            return v;
        }

        private void Slider(string label, ConfigEntry<float> e, float min, float max, string fmt = "0")
        {
            // DefaultValue is boxed and is unboxed as float, so the entry must be a float entry.
            float def = (float)e.DefaultValue;
            float v = SliderRowReset(label, e.Value, min, max, fmt, def);
            // The 0.0001 tolerance stops tiny float differences from counting as a change.
            if (Math.Abs(v - e.Value) > 0.0001f) { e.Value = v; ModConfig.MarkDirty(); }
        }

        private void SliderI(string label, ConfigEntry<int> e, int min, int max)
        {
            int def = (int)e.DefaultValue;
            // The shared float slider is rounded to an int; for example, a slider position of
            // 511.6 stores 512.
            int v = Mathf.RoundToInt(SliderRowReset(label, e.Value, min, max, "0", def));
            if (v != e.Value) { e.Value = v; ModConfig.MarkDirty(); }
        }

        private void ChipGrid(string[] names, int selected, int perRow, Action<int> pick)
        {
            // Splits the names into rows of perRow; for example, seven names at four per row give
            // rows of 4 and 3.
            for (int row = 0; row < names.Length; row += perRow)
            {
                GUILayout.BeginHorizontal();
                for (int i = row; i < row + perRow && i < names.Length; i++)
                    if (GUILayout.Toggle(selected == i, names[i], OverlayUi.sChip, GUILayout.Height(28f), GUILayout.MinWidth(110)))
                        if (selected != i) pick(i);
                GUILayout.EndHorizontal();
            }
        }

        // A segmented control (radio row) bound to an int config.
        private void Chips(string label, ConfigEntry<int> e, int perRow, params string[] names)
        {
            // An empty or null label draws no header line.
            if (!string.IsNullOrEmpty(label)) GUILayout.Label(label, OverlayUi.sDim);
            ChipGrid(names, e.Value, perRow, i => { e.Value = i; ModConfig.MarkDirty(); });
        }

        /// <summary>
        /// Alpha is passed through unchanged; only R, G and B get sliders, each from 0 to 1.
        /// </summary>
        private Color ColorSliders(Color c)
        {
            c.r = SliderSimple("R", c.r);
            c.g = SliderSimple("G", c.g);
            c.b = SliderSimple("B", c.b);
            return c;
        }

        // A hex colour setting edited with RGB sliders. Like every other control, it marks the
        // config dirty only on a change.
        private void HexSliders(ConfigEntry<string> e, Color fallback)
        {
            // Parses the stored hex, or the fallback if it cannot be parsed, then runs it through
            // the sliders and formats it back.
            string now = ModConfig.ToHex(ColorSliders(ModConfig.Hex(e.Value, fallback)));
            // The stored string is upper-cased before comparing, so a stored value that differs
            // only in letter case does not count as a change.
            if (now != e.Value.ToUpperInvariant()) { e.Value = now; ModConfig.MarkDirty(); }
        }

        private float SliderSimple(string label, float v)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, OverlayUi.sLabel, GUILayout.Width(190));
            v = GUILayout.HorizontalSlider(v, 0f, 1f, GUILayout.MinWidth(120));
            GUILayout.Label(v.ToString("0.00"), OverlayUi.sLabel, GUILayout.Width(60));
            GUILayout.EndHorizontal();
            return v;
        }

        // One row of colour swatches. "Auto" (empty value) sits at the front.
        // Returns the chosen hex, or null.
        private string Swatches(string current, bool allowAuto, out bool autoPressed)
        {
            autoPressed = false;
            string chosen = null;

            GUILayout.BeginHorizontal();

            // The Auto chip is on while the value is empty. Clicking it when a colour is set
            // reports autoPressed; clicking it when already on does nothing.
            if (allowAuto && GUILayout.Toggle(string.IsNullOrEmpty(current), Localizer.Get("Auto", "Авто"), OverlayUi.sChip,
                GUILayout.Height(28f), GUILayout.Width(70)))
                if (!string.IsNullOrEmpty(current)) autoPressed = true;

            // An empty or unparsable value parses to Color.clear, and no swatch counts as selected
            // when the value is empty.
            Color cur = ModConfig.Hex(current, Color.clear);

            for (int i = 0; i < swatches.Length; i++)
            {
                // The rect is reserved in the layout on every event. Drawing happens only on
                // Repaint, but the button below must see every event to catch clicks.
                Rect r = GUILayoutUtility.GetRect(28f, 28f, GUILayout.Width(28f), GUILayout.Height(28f));
                if (Event.current.type == EventType.Repaint)
                {
                    // A swatch counts as selected when the summed R, G and B difference is under
                    // 0.03. This lets a hex value that lost a little precision still match its
                    // swatch.
                    bool sel = !string.IsNullOrEmpty(current)
                             && Mathf.Abs(swatches[i].r - cur.r) + Mathf.Abs(swatches[i].g - cur.g) + Mathf.Abs(swatches[i].b - cur.b) < 0.03f;
                    var old = GUI.color;
                    // The selected swatch gets a white frame and the others a dark one; the colour
                    // itself fills a box inset by 3 units.
                    GUI.color = sel ? Color.white : new Color(0, 0, 0, 0.7f);
                    GUI.Box(r, GUIContent.none, OverlayUi.sFlat);
                    GUI.color = swatches[i];
                    GUI.Box(new Rect(r.x + 3, r.y + 3, r.width - 6, r.height - 6), GUIContent.none, OverlayUi.sFlatSm);
                    GUI.color = old;
                }
                // An invisible button over the swatch turns a click into that swatch's hex string.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) chosen = ModConfig.ToHex(swatches[i]);
            }

            GUILayout.EndHorizontal();
            return chosen;
        }

        private void ColorEntry(string label, ConfigEntry<string> e, Color fallback)
        {
            GUILayout.Label(label, OverlayUi.sDim);
            bool auto;
            // Auto is not offered here, so a colour entry can only be set to a swatch.
            string pick = Swatches(e.Value, false, out auto);
            if (pick != null) { e.Value = pick; ModConfig.MarkDirty(); }
        }

        // ============================================================ tabs

        private void TabMinimap()
        {
            Section(Localizer.Get("Minimap", "Миникарта"));
            Sw(ModConfig.MiniVisible, Localizer.Get("Show minimap", "Показывать миникарту"));
            Chips(Localizer.Get("Shape", "Форма"), ModConfig.MiniShape, 2, Localizer.Get("Square", "Квадрат"), Localizer.Get("Round", "Круг"));
            Chips(Localizer.Get("Corner", "Угол экрана"), ModConfig.MiniCorner, 4,
                Localizer.Get("Top-right", "Сверху справа"), Localizer.Get("Top-left", "Сверху слева"),
                Localizer.Get("Bottom-right", "Снизу справа"), Localizer.Get("Bottom-left", "Снизу слева"));
            Slider(Localizer.Get("Size", "Размер"), ModConfig.MiniSize, 120f, 700f, "0");
            Slider(Localizer.Get("Opacity", "Прозрачность"), ModConfig.MiniOpacity, 0.2f, 1f, "0.00");
            Slider(Localizer.Get("Zoom: radius, m", "Масштаб: радиус, м"), ModConfig.MiniRange, 15f, 250f, "0");
            Slider(Localizer.Get("Offset X", "Отступ по X"), ModConfig.MiniOffX, 0, 600f, "0");
            Slider(Localizer.Get("Offset Y", "Отступ по Y"), ModConfig.MiniOffY, 0, 600f, "0");
            Dim(Localizer.Get("Tip: with this window open drag the minimap with the mouse, wheel changes the zoom.",
                "Подсказка: пока окно открыто, миникарту можно двигать мышью, а колесом менять масштаб."));
            // Writes fixed values for corner, offsets, size and range. They are literals here, not
            // the entries' DefaultValue.
            if (GUILayout.Button(Localizer.Get("Reset position and size", "Сбросить положение и размер"), OverlayUi.sBtn, GUILayout.Width(280), GUILayout.Height(28f)))
            { ModConfig.MiniCorner.Value = 0; ModConfig.MiniOffX.Value = 18f; ModConfig.MiniOffY.Value = 340f; ModConfig.MiniSize.Value = 260f; ModConfig.MiniRange.Value = 60f; ModConfig.MarkDirty(); }

            Section(Localizer.Get("Behaviour", "Поведение"));
            Sw(ModConfig.MiniRotate, Localizer.Get("Rotate with camera", "Вращать вместе с камерой"));
            Sw(ModConfig.MiniCompass, Localizer.Get("North marker", "Метка севера"));
            Sw(ModConfig.MiniEdge, Localizer.Get("Pin important icons to the edge", "Прижимать важные значки к краю"));
            Sw(ModConfig.MiniElevation, Localizer.Get("Arrows for objects far above / below", "Стрелки для объектов выше / ниже"));
            Sw(ModConfig.MiniCone, Localizer.Get("Camera view cone", "Конус обзора камеры"));
            Sw(ModConfig.MiniRings, Localizer.Get("Distance rings", "Кольца расстояния"));
            Sw(ModConfig.MiniOutline, Localizer.Get("Dark outline around icons", "Тёмный контур вокруг значков"));

            Section(Localizer.Get("Border", "Рамка"));
            Sw(ModConfig.MiniBorder, Localizer.Get("Draw a border", "Рисовать рамку"));
            // Border options are shown only when the border is on. The custom hex sliders appear
            // only for mode 3, the fourth chip.
            if (ModConfig.MiniBorder.Value)
            {
                Chips(Localizer.Get("Colour", "Цвет"), ModConfig.MiniBorderMode, 4,
                    Localizer.Get("Accent", "Акцент"), Localizer.Get("White", "Белый"), Localizer.Get("Dark", "Тёмный"), Localizer.Get("Custom", "Свой"));
                if (ModConfig.MiniBorderMode.Value == 3)
                    HexSliders(ModConfig.MiniBorderHex, Color.white);
                Slider(Localizer.Get("Width", "Толщина"), ModConfig.MiniBorderW, 1f, 8f, "0.0");
            }
        }

        private void TabLocation()
        {
            Section(Localizer.Get("Location name", "Название локации"));
            Dim(Localizer.Get("Shows the name of the stage you are on next to the minimap.",
                "Показывает название локации, в которой вы находитесь, рядом с миникартой."));
            Sw(ModConfig.LocShow, Localizer.Get("Show location name", "Показывать название локации"));
            // With the location name off, the rest of the tab is not drawn.
            if (!ModConfig.LocShow.Value) return;

            Chips(Localizer.Get("Position", "Расположение"), ModConfig.LocPos, 2,
                Localizer.Get("Below the minimap", "Под миникартой"), Localizer.Get("Above the minimap", "Над миникартой"));
            Chips(Localizer.Get("Text colour", "Цвет текста"), ModConfig.LocColor, 2, Localizer.Get("White", "Белый"), Localizer.Get("Accent", "Акцент"));
            Slider(Localizer.Get("Font size", "Размер шрифта"), ModConfig.LocSize, 10f, 40f, "0");
            Sw(ModConfig.LocStage, Localizer.Get("Stage number before the name", "Номер этапа перед названием"));
            Sw(ModConfig.LocBg, Localizer.Get("Dark plate behind the text", "Тёмная подложка под текстом"));

            Section(Localizer.Get("Second line", "Вторая строка"));
            Sw(ModConfig.LocCoords, Localizer.Get("My coordinates", "Мои координаты"));
            Sw(ModConfig.LocTele, Localizer.Get("Distance to the teleporter", "Расстояние до телепортера"));
        }

        private void TabTerrain()
        {
            Section(Localizer.Get("Level image", "Изображение уровня"));
            Sw(ModConfig.MiniTerrain, Localizer.Get("Render real level geometry", "Рисовать настоящую геометрию уровня"));
            Chips(Localizer.Get("Layers", "Слои"), ModConfig.TerrainLayers, 3,
                Localizer.Get("Ground", "Земля"), Localizer.Get("Ground + props", "Земля + объекты"), Localizer.Get("Everything", "Всё"));
            Slider(Localizer.Get("Hide roofs above, m", "Срез крыш выше, м"), ModConfig.CutUp, 3f, 120f, "0");
            Slider(Localizer.Get("Depth below, m", "Глубина вниз, м"), ModConfig.CutDown, 10f, 300f, "0");
            Slider(Localizer.Get("Brightness", "Яркость"), ModConfig.TerrainLight, 0.1f, 1.5f, "0.00");
            Slider(Localizer.Get("Shadow lift (dark stages)", "Подъём теней (тёмные локации)"), ModConfig.TerrainLift, 0f, 0.5f, "0.00");
            Slider(Localizer.Get("Updates per second", "Обновлений в секунду"), ModConfig.TerrainFps, 2f, 60f, "0");
            // Integer slider for texture size, from 128 to 1024.
            SliderI(Localizer.Get("Texture size", "Размер текстуры"), ModConfig.TerrainRes, 128, 1024);
            Dim(Localizer.Get("Lower update rate / texture size = more FPS.", "Меньше частота и размер текстуры — больше FPS."));
        }

        private string GroupName(string g)
        {
            // Any group name other than the three listed is shown as Navigation.
            switch (g)
            {
                case "Characters": return Localizer.Get("Characters", "Персонажи");
                case "Chests": return Localizer.Get("Chests", "Сундуки");
                case "Objects": return Localizer.Get("Objects", "Объекты");
                default: return Localizer.Get("Navigation", "Навигация");
            }
        }

        private void SetGroup(string g, bool on)
        {
            // Sets show for every kind in the group. The config is marked dirty even if no kind
            // changed.
            foreach (var k in ModConfig.Kinds) if (k.group == g) k.show.Value = on;
            ModConfig.MarkDirty();
        }

        private void TabObjects()
        {
            Section(Localizer.Get("Icons", "Значки"));
            Slider(Localizer.Get("Icon size", "Размер значков"), ModConfig.IconScale, 0.5f, 2.5f, "0.00");
            Slider(Localizer.Get("Enemy marker size", "Размер маркеров врагов"), ModConfig.EnemyScale, 0.5f, 3f, "0.00");
            Sw(ModConfig.HideUsed, Localizer.Get("Hide opened chests / used shrines", "Скрывать открытые сундуки и использованные святыни"));
            Sw(ModConfig.PickupIcons, Localizer.Get("Real item icons for dropped items", "Настоящие иконки выпавших предметов"));
            Sw(ModConfig.TeleRadius, Localizer.Get("Teleporter charge radius", "Радиус зарядки телепортера"));
            Sw(ModConfig.ShowLabels, Localizer.Get("Names on the full map", "Названия на полной карте"));

            Dim(Localizer.Get("Click the icon or the pencil next to a row to change its icon, colour and size. " +
                              "Arrow icons point where the character is looking.",
                "Нажмите на значок или карандаш рядом со строкой, чтобы изменить значок, цвет и размер. " +
                "Значки-стрелки показывают, куда смотрит персонаж."));

            // A header is drawn each time the group differs from the previous kind's group, so
            // each group's kinds must be adjacent in ModConfig.Kinds or its header repeats.
            string lastGroup = null;
            foreach (var k in ModConfig.Kinds)
            {
                if (k.group != lastGroup)
                {
                    lastGroup = k.group;
                    GUILayout.Space(6);
                    GUILayout.BeginHorizontal();
                    GUILayout.Label(GroupName(lastGroup), OverlayUi.sTitle);
                    if (GUILayout.Button(Localizer.Get("all", "все"), OverlayUi.sChip, GUILayout.Width(70), GUILayout.Height(26f))) SetGroup(lastGroup, true);
                    if (GUILayout.Button(Localizer.Get("none", "ни одного"), OverlayUi.sChip, GUILayout.Width(100), GUILayout.Height(26f))) SetGroup(lastGroup, false);
                    GUILayout.EndHorizontal();
                }

                KindRow(k);
            }
        }

        private void KindRow(KindInfo k)
        {
            bool open = expanded.Contains(k.kind);

            GUILayout.BeginHorizontal();
            Rect iconRect = GUILayoutUtility.GetRect(34f, 30f, GUILayout.Width(34), GUILayout.Height(30f));
            // The icon chip works as a button: a click returns the flipped state, which is then
            // used to open or close the edit panel.
            if (GUI.Toggle(iconRect, open, GUIContent.none, OverlayUi.sChip) != open)
            {
                if (open) expanded.Remove(k.kind); else expanded.Add(k.kind);
            }
            // The kind's current icon is drawn over the chip at 22 units, tinted by k.Tint.
            if (Event.current.type == EventType.Repaint)
                Icons.Draw(Icons.Get(k.IconId), iconRect.center, 22f, k.Tint(k.color), 0f, false);

            Sw(k.show, Localizer.TranslateKind(k));
            // The asterisk marks a kind whose look is no longer the default.
            if (!k.IsDefault)
                GUILayout.Label("*", OverlayUi.sTitle, GUILayout.Width(14));
            // The pencil button toggles the same panel as the icon chip.
            if (GUILayout.Button(open ? "^" : "...", OverlayUi.sSmallBtn, GUILayout.Width(30), GUILayout.Height(28f)))
            {
                if (open) expanded.Remove(k.kind); else expanded.Add(k.kind);
            }
            GUILayout.EndHorizontal();

            if (!open) return;

            GUILayout.BeginVertical(OverlayUi.sPanel);

            GUILayout.Label(Localizer.Get("Icon", "Значок"), OverlayUi.sDim);
            // An empty iconCfg means the default icon is used.
            string cur = k.iconCfg.Value;
            if (GUILayout.Toggle(string.IsNullOrEmpty(cur), Localizer.Get("Default icon", "Значок по умолчанию"), OverlayUi.sChip,
                GUILayout.Height(28f), GUILayout.Width(140)))
                if (!string.IsNullOrEmpty(cur)) { k.iconCfg.Value = ""; ModConfig.MarkDirty(); }

            // The shape grid has 11 icons per row; for example, 25 shapes give rows of 11, 11 and
            // 3.
            for (int i = 0; i < Icons.ShapeIds.Length; i += 11)
            {
                GUILayout.BeginHorizontal();
                for (int j = i; j < i + 11 && j < Icons.ShapeIds.Length; j++)
                {
                    string id = Icons.ShapeIds[j];
                    Rect r = GUILayoutUtility.GetRect(38f, 34f, GUILayout.Width(38), GUILayout.Height(34f));
                    bool sel = cur == id;
                    // Clicking an unselected shape stores its id; clicking the selected shape
                    // changes nothing.
                    if (GUI.Toggle(r, sel, GUIContent.none, OverlayUi.sChip))
                        if (!sel) { k.iconCfg.Value = id; ModConfig.MarkDirty(); }
                    if (Event.current.type == EventType.Repaint)
                        Icons.Draw(Icons.Get(id), r.center, 24f, k.Tint(k.color), 0f, false);
                }
                GUILayout.EndHorizontal();
            }

            // The hint appears only when the icon in use is a directional one.
            if (Icons.IsDirectional(k.IconId))
                Dim(Localizer.Get("This icon rotates to match where the character is looking.", "Этот значок поворачивается в сторону взгляда персонажа."));

            GUILayout.Label(Localizer.Get("Colour", "Цвет"), OverlayUi.sDim);
            bool auto;
            string pick = Swatches(k.colorCfg.Value, true, out auto);
            // The Auto chip clears the colour, and the hex picked from a swatch is stored; one
            // click can trigger only one of the two.
            if (auto) { k.colorCfg.Value = ""; ModConfig.MarkDirty(); }
            if (pick != null) { k.colorCfg.Value = pick; ModConfig.MarkDirty(); }

            // Custom colours get RGB sliders that fall back to the kind's own colour; auto colours
            // get an explanation instead.
            if (k.HasCustomColor)
                HexSliders(k.colorCfg, k.color);
            else
                Dim(Localizer.Get("Auto: chests and shrines use the colour of their tier / type.",
                    "Авто: сундуки и святыни берут цвет своего уровня / вида."));

            // Size slider from 0.4 to 3. Its Reset sets 1, not the entry's DefaultValue.
            float size = SliderRowReset(Localizer.Get("Size", "Размер"), k.sizeCfg.Value, 0.4f, 3f, "0.00", 1f);
            if (Math.Abs(size - k.sizeCfg.Value) > 0.0001f) { k.sizeCfg.Value = size; ModConfig.MarkDirty(); }

            if (GUILayout.Button(Localizer.Get("Reset this icon", "Сбросить этот значок"), OverlayUi.sBtn, GUILayout.Width(240), GUILayout.Height(28f)))
            { k.ResetLook(); }

            GUILayout.EndVertical();
            GUILayout.Space(4);
        }

        private void TabRoute()
        {
            Section(Localizer.Get("Markers", "Метки"));
            Dim(Localizer.Get("Place a marker with the key (default N) at the crosshair, or with right click on the full map. " +
                              "Left click on an icon on the full map selects it as a route target.",
                "Метку можно поставить клавишей (по умолчанию N) по прицелу или правой кнопкой на полной карте. " +
                "Левый клик по значку на полной карте выбирает его целью маршрута."));
            // Allows between 1 and 12 markers.
            SliderI(Localizer.Get("Max markers", "Максимум меток"), ModConfig.MaxMarkers, 1, 12);
            ColorEntry(Localizer.Get("Marker colour", "Цвет метки"), ModConfig.MarkerColor, Color.white);
            Sw(ModConfig.MarkerWorld, Localizer.Get("Show markers on the game screen", "Показывать метки на экране игры"));
            Sw(ModConfig.PingToMarker, Localizer.Get("Game ping also creates a marker", "Игровой пинг ставит метку"));
            if (GUILayout.Button(Localizer.Get("Clear all markers and routes", "Убрать все метки и маршруты"), OverlayUi.sBtn, GUILayout.Width(300), GUILayout.Height(28f)))
                Routes.ClearAll();

            Section(Localizer.Get("Routes", "Маршруты"));
            Sw(ModConfig.PathMarker, Localizer.Get("Route to the active marker", "Маршрут до активной метки"));
            Sw(ModConfig.PathSelected, Localizer.Get("Route to the object selected on the map", "Маршрут до выбранного на карте объекта"));
            Sw(ModConfig.PathWorld, Localizer.Get("Also draw the route in the 3D world", "Рисовать маршрут и в игровом мире"));
            Slider(Localizer.Get("Line width", "Толщина линии"), ModConfig.PathWidth, 1f, 8f, "0.0");
            ColorEntry(Localizer.Get("Route colour", "Цвет маршрута"), ModConfig.PathColor, Color.white);

            Section(Localizer.Get("Automatic route", "Автоматический маршрут"));
            string[] autoNames = {
                Localizer.Get("Off", "Выкл"), Localizer.Get("Teleporter", "Телепортер"), Localizer.Get("Nearest chest", "Ближайший сундук"),
                Localizer.Get("Nearest shrine", "Ближайшая святыня"), Localizer.Get("Nearest dropped item", "Ближайший предмет"),
                Localizer.Get("Nearest portal", "Ближайший портал"), Localizer.Get("Nearest interactable", "Ближайший объект")
            };
            // PathAuto indexes autoNames, where 0 is Off and 1 to 6 choose the target type.
            ChipGrid(autoNames, ModConfig.PathAuto.Value, 4, i => { ModConfig.PathAuto.Value = i; ModConfig.MarkDirty(); });
            Dim(Localizer.Get("Dashed line = no walkable path was found, straight line is shown.", "Пунктир — проходимый путь не найден, показана прямая."));
        }

        private void TabFull()
        {
            Section(Localizer.Get("Full map", "Полная карта"));
            Dim(Localizer.Get("Open it with the Full map key (see Settings > Hotkeys).", "Открывается клавишей полной карты (см. Настройки > Горячие клавиши)."));
            Slider(Localizer.Get("Window size", "Размер окна"), ModConfig.FullSize, 0.4f, 1f, "0.00");
            Slider(Localizer.Get("Initial zoom: half-height, m", "Начальный масштаб, м"), ModConfig.FullRange, 30f, 600f, "0");
            Slider(Localizer.Get("Hide roofs above, m", "Срез крыш выше, м"), ModConfig.FullCutUp, 3f, 200f, "0");
            Sw(ModConfig.ShowLabels, Localizer.Get("Names on the full map", "Названия на полной карте"));

            if (GUILayout.Button(Localizer.Get("Open full map", "Открыть полную карту"), OverlayUi.sBtnAccent, GUILayout.Width(260), GUILayout.Height(30f)))
            {
                // The full map opens only when Plugin.Instance.Active is true; otherwise the
                // footer shows a hint for four seconds.
                if (Plugin.Instance.Active) Plugin.Instance.Hud.ToggleFull();
                else Say(Localizer.Get("Start a run first.", "Сначала зайдите в забег."));
            }
        }

        private void TabSettings()
        {
            Section(Localizer.Get("Language", "Язык"));
            // Localizer.Set is used directly as the pick callback, so clicking a language applies
            // it at once.
            ChipGrid(Localizer.Names, Localizer.Lang, 4, Localizer.Set);
            Dim(Localizer.Get("Object and stage names follow the game's own language.", "Названия объектов и локаций берутся из языка самой игры."));
            if (Localizer.IsAuto)
                Dim(Localizer.Get("Following the game's language until you pick one here.",
                    "Сейчас язык мода совпадает с языком игры, пока вы не выберете свой."));
            else if (GUILayout.Button(Localizer.Get("Follow the game language", "Как в игре"), OverlayUi.sBtn, GUILayout.Width(240), GUILayout.Height(28f)))
            { ModConfig.Lang.Value = "auto"; ModConfig.MarkDirty(); }
            Dim(Localizer.Get("More languages: put a <code>.json file into the plugin's lang folder (key = English text).",
                "Другие языки: положите файл <код>.json в папку lang рядом с плагином (ключ — английский текст)."));

            Section(Localizer.Get("Interface", "Интерфейс"));
            Slider(Localizer.Get("Scale", "Масштаб"), ModConfig.UiScale, 0.7f, 1.8f, "0.00");
            Slider(Localizer.Get("Opacity", "Прозрачность фона"), ModConfig.UiOpacity, 0.5f, 1f, "0.00");
            Dim(Localizer.Get("Drag the title bar to move the window, the corner to resize it.",
                "Тяните заголовок, чтобы двигать окно, и угол, чтобы менять размер."));

            Section(Localizer.Get("Colors", "Цвета"));
            GUILayout.Label(Localizer.Get("Accent", "Акцент"), OverlayUi.sDim);
            ChipGrid(OverlayUi.ThemeNames(), ModConfig.ThemeAccent.Value, 4, i => { ModConfig.ThemeAccent.Value = i; ModConfig.MarkDirty(); });
            // Accent 11 is a custom colour and 12 is a two-colour gradient; other indices use a
            // preset with no extra controls.
            if (ModConfig.ThemeAccent.Value == 11)
                HexSliders(ModConfig.AccentHex, OverlayUi.presetAccent[0]);
            else if (ModConfig.ThemeAccent.Value == 12)
            {
                Dim(Localizer.Get("Gradient: color A", "Градиент: цвет A"));
                HexSliders(ModConfig.GradAHex, OverlayUi.gradA[0]);
                Dim(Localizer.Get("Gradient: color B", "Градиент: цвет B"));
                HexSliders(ModConfig.GradBHex, OverlayUi.gradB[0]);
            }

            GUILayout.Space(4);
            GUILayout.Label(Localizer.Get("Background", "Фон"), OverlayUi.sDim);
            ChipGrid(OverlayUi.BgNames(), ModConfig.ThemeBg.Value, 4, i => { ModConfig.ThemeBg.Value = i; ModConfig.MarkDirty(); });
            // Background 6 is a custom hex colour.
            if (ModConfig.ThemeBg.Value == 6)
                HexSliders(ModConfig.BgHex, OverlayUi.bgPreset[0]);

            Section(Localizer.Get("Hotkeys", "Горячие клавиши"));
            Dim(Localizer.Get("Click a key box, then press the new key (Esc - cancel, right click - clear). " +
                              "Each action has a main and an extra key.",
                "Нажмите на поле клавиши и затем на новую клавишу (Esc - отмена, правая кнопка - очистить). " +
                "У каждого действия есть основная и дополнительная клавиша."));

            GUILayout.BeginHorizontal();
            GUILayout.Label("", OverlayUi.sDim, GUILayout.Width(230));
            GUILayout.Label(Localizer.Get("Main", "Основная"), OverlayUi.sDim, GUILayout.Width(120));
            GUILayout.Label(Localizer.Get("Extra", "Дополнительная"), OverlayUi.sDim, GUILayout.Width(120));
            GUILayout.EndHorizontal();

            // One row per action, with slot 0 as the main key and slot 1 as the extra key.
            for (int i = 0; i < Binds.All.Count; i++)
            {
                var a = Binds.All[i];
                GUILayout.BeginHorizontal();
                GUILayout.Label(a.Name, OverlayUi.sLabel, GUILayout.Width(230), GUILayout.Height(28f));

                for (int slot = 0; slot < 2; slot++)
                {
                    // The box for the action and slot now waiting for a key shows "..." with the
                    // accent style.
                    bool waiting = Binds.WaitAction == i && Binds.WaitSlot == slot;
                    if (GUILayout.Button(waiting ? "..." : Binds.KeyText(a.Get(slot)),
                        waiting ? OverlayUi.sBtnAccent : OverlayUi.sBtn, GUILayout.Width(114), GUILayout.Height(28f)))
                    { Binds.WaitAction = i; Binds.WaitSlot = slot; }

                    // right click on a key box clears it (the GUILayout has no
                    // built-in secondary click, so read the last rect directly)
                    Rect last = GUILayoutUtility.GetLastRect();
                    Event ev = Event.current;
                    if (ev.type == EventType.MouseDown && ev.button == 1 && last.Contains(ev.mousePosition))
                    { a.Set(slot, KeyCode.None); ev.Use(); }
                }
                if (GUILayout.Button(Localizer.Get("Reset", "Сброс"), OverlayUi.sChip, GUILayout.Width(90), GUILayout.Height(28f))) Binds.Reset(i);
                GUILayout.EndHorizontal();
            }
            if (GUILayout.Button(Localizer.Get("Reset all hotkeys", "Сбросить все клавиши"), OverlayUi.sBtn, GUILayout.Width(240), GUILayout.Height(28f))) Binds.ResetAll();

            Section(Localizer.Get("Reset", "Сброс"));
            if (GUILayout.Button(Localizer.Get("Reset ALL Omni Map settings", "Сбросить ВСЕ настройки Omni Map"), OverlayUi.sBtn,
                GUILayout.Width(320), GUILayout.Height(28f)))
            { ResetAll(); Say(Localizer.Get("All settings were reset.", "Все настройки сброшены.")); }

            GUILayout.Space(16);
            GUILayout.Label("Omni Map  -  " + Localizer.Get("Version", "Версия") + " 1.0.2", OverlayUi.sDim);
        }

        private void ResetAll()
        {
            // The keys are copied into a list before the loop so the collection is not enumerated
            // while its entries are written.
            foreach (var d in new List<ConfigDefinition>(ModConfig.File.Keys))
            {
                // Entries in the Debug section keep their values; every other entry is set back to
                // its DefaultValue, including UiScale, which changes the window scale on the next
                // event.
                if (d.Section == "Debug") continue;
                var e = ModConfig.File[d];
                e.BoxedValue = e.DefaultValue;
            }
            ModConfig.MarkDirty();
        }

        // --------------------------------------------------------------- data

        // Picker palette (shared with icon colour).
        private static readonly Color[] swatches = new[]
        {
            new Color(1f, 0.82f, 0.12f), new Color(1f, 0.24f, 0.55f), new Color(0.30f, 0.90f, 1f),
            new Color(0.45f, 1f, 0.40f), new Color(1f, 0.50f, 0.10f), new Color(0.75f, 0.40f, 1f),
            new Color(1f, 1f, 1f), new Color(1f, 0.25f, 0.25f), new Color(0.20f, 0.45f, 1f),
            new Color(0.60f, 0.60f, 0.65f)
        };
    }
}
