using UnityEngine;

namespace OmniMap
{
    /// <summary>
    /// Theme colours, the shared IMGUI styles of every window, and the software cursor. Styles
    /// need GUI.skin, so they are built on the first Begin inside OnGUI; their textures follow the
    /// theme and are rebuilt only when it changes.
    /// </summary>
    public static class OverlayUi
    {
        // [0] of each table is the default of its hex setting, and the fallback for a bad hex.
        public static readonly Color[] presetAccent =
        {
            C("389EF2"), C("DC2D46"), C("2ECC71"), C("9B59F5"), C("FFB81F"), C("FF6FA8"), C("C8CCD2"),
        };
        public static readonly Color[] gradA = { C("FF8C33"), C("1FB5D6"), C("39FF88") };
        public static readonly Color[] gradB = { C("F2408C"), C("3A4FE0"), C("D13BFF") };
        public static readonly Color[] bgPreset = { C("13161D"), C("080808"), C("2A2C30"), C("0F1A33"), C("10231A"), C("2A1018") };

        public static Color cAccent = presetAccent[0], cAccentHover, cDim = new Color(0.62f, 0.66f, 0.72f);
        public static Texture2D tGrad;
        public static GUIStyle sWin, sPanel, sTitle, sLabel, sDim, sWrap, sBtn, sBtnAccent, sSmallBtn, sChip, sTab, sTabOn, sSwitch, sFlat, sFlatSm, sPlate;

        static Color cGradB, cBg;
        static bool rainbow;
        static string themeKey;
        static Texture2D tBg, tPanel, tBtn, tBtnHover, tAccent, tPlate;

        static Color C(string hex) { return ModConfig.Hex(hex, Color.black); }

        public static string[] ThemeNames()
        {
            return new[]
            {
                Localizer.Get("Default", "По умолчанию"), Localizer.Get("Crimson", "Багровый"), Localizer.Get("Emerald", "Изумрудный"),
                Localizer.Get("Violet", "Фиолетовый"), Localizer.Get("Amber", "Янтарный"), Localizer.Get("Rose", "Розовый"),
                Localizer.Get("Mono", "Моно"), Localizer.Get("Rainbow", "Радуга"), Localizer.Get("Sunset", "Закат"),
                Localizer.Get("Ocean", "Океан"), Localizer.Get("Neon", "Неон"), Localizer.Get("Custom color", "Свой цвет"),
                Localizer.Get("Custom gradient", "Свой градиент"),
            };
        }

        public static string[] BgNames()
        {
            return new[]
            {
                Localizer.Get("Midnight", "Полночь"), Localizer.Get("Black", "Чёрный"), Localizer.Get("Graphite", "Графит"),
                Localizer.Get("Navy", "Тёмно-синий"), Localizer.Get("Forest", "Лесной"), Localizer.Get("Wine", "Винный"),
                Localizer.Get("Custom", "Свой"),
            };
        }

        public static void UpdateTheme()
        {
            // The ints have no range check, so anything out of range counts as preset 0.
            int a = ModConfig.ThemeAccent.Value, b = ModConfig.ThemeBg.Value;
            if (a < 0 || a > 12) a = 0;
            if (b < 0 || b > 6) b = 0;
            rainbow = a == 7;
            Color ca, cb;
            if (a <= 6) ca = cb = presetAccent[a];
            else if (rainbow)
            {
                // The hue moves with unscaled time in 1/64 steps, so textures change a few times a
                // second rather than on every pass.
                float hue = Mathf.Floor(Time.unscaledTime * 0.1f * 64f) / 64f;
                ca = Color.HSVToRGB(hue, 0.65f, 1f); cb = Color.HSVToRGB(hue + 0.5f, 0.65f, 1f);
            }
            else if (a <= 10) { ca = gradA[a - 8]; cb = gradB[a - 8]; }
            else if (a == 11) ca = cb = ModConfig.Hex(ModConfig.AccentHex.Value, presetAccent[0]);
            else { ca = ModConfig.Hex(ModConfig.GradAHex.Value, gradA[0]); cb = ModConfig.Hex(ModConfig.GradBHex.Value, gradB[0]); }
            Color bg = b == 6 ? ModConfig.Hex(ModConfig.BgHex.Value, bgPreset[0]) : bgPreset[b];

            string key = a + ModConfig.ToHex(ca) + ModConfig.ToHex(cb) + ModConfig.ToHex(bg);
            if (key == themeKey) return;
            themeKey = key;
            cAccent = ca; cGradB = cb; cBg = bg;
            cAccentHover = Color.Lerp(ca, Color.white, 0.35f);
            BuildTextures();
            if (sWin != null) Apply();
        }

        static Texture2D Tex(Texture2D old, Color c)
        {
            if (old != null) Object.Destroy(old);
            var t = new Texture2D(1, 1, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            t.SetPixel(0, 0, c);
            t.Apply();
            return t;
        }

        static void BuildTextures()
        {
            tBg = Tex(tBg, new Color(cBg.r, cBg.g, cBg.b, 1f));
            tPanel = Tex(tPanel, Color.Lerp(cBg, Color.white, 0.04f));
            tBtn = Tex(tBtn, Color.Lerp(cBg, Color.white, 0.12f));
            tBtnHover = Tex(tBtnHover, Color.Lerp(cBg, cAccent, 0.35f));
            tAccent = Tex(tAccent, cAccent);
            if (tGrad != null) Object.Destroy(tGrad);
            tGrad = new Texture2D(64, 1, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave };
            for (int x = 0; x < 64; x++)
            {
                float t = x / 63f;
                tGrad.SetPixel(x, 0, rainbow ? Color.HSVToRGB(Time.unscaledTime * 0.1f + t, 0.65f, 1f) : Color.Lerp(cAccent, cGradB, t));
            }
            tGrad.Apply();
        }

        static GUIStyle Style(GUIStyle from, int size, Color text, Texture2D bg, TextAnchor align = TextAnchor.MiddleLeft)
        {
            var s = new GUIStyle(from) { fontSize = size, alignment = align };
            s.normal.textColor = s.hover.textColor = s.onNormal.textColor = s.onHover.textColor = text;
            s.normal.background = s.hover.background = bg;
            return s;
        }

        static void Build()
        {
            if (themeKey == null) UpdateTheme();
            tPlate = Tex(null, new Color(0f, 0f, 0f, 0.55f));
            Color text = new Color(0.9f, 0.92f, 0.95f);
            GUISkin sk = GUI.skin;
            sWin = Style(sk.box, 13, text, null);
            sPanel = Style(sk.box, 13, text, null);
            sTitle = Style(sk.label, 16, Color.white, null);
            sTitle.fontStyle = FontStyle.Bold;
            sLabel = Style(sk.label, 13, text, null);
            sDim = Style(sk.label, 12, cDim, null);
            sDim.wordWrap = true;
            sWrap = Style(sk.label, 13, text, null);
            sWrap.wordWrap = true;
            sBtn = Style(sk.button, 13, Color.white, null, TextAnchor.MiddleCenter);
            sBtnAccent = Style(sk.button, 13, Color.white, null, TextAnchor.MiddleCenter);
            sBtnAccent.fontStyle = FontStyle.Bold;
            sSmallBtn = Style(sk.button, 12, Color.white, null, TextAnchor.MiddleCenter);
            sSmallBtn.padding = new RectOffset(2, 2, 2, 2);
            sChip = Style(sk.button, 12, text, null, TextAnchor.MiddleCenter);
            sTab = Style(sk.button, 13, text, null);
            sTab.padding = new RectOffset(12, 6, 4, 4);
            sTabOn = new GUIStyle(sTab) { fontStyle = FontStyle.Bold };
            // The switch's text sits right of the 30 units that Sw keeps for its knob.
            sSwitch = Style(sk.toggle, 13, text, null);
            sSwitch.padding = new RectOffset(34, 4, 4, 4);
            // Flat white boxes that the caller tints with GUI.color.
            sFlat = Style(GUIStyle.none, 0, Color.white, GraphicsHelper.White);
            sFlatSm = Style(GUIStyle.none, 0, Color.white, GraphicsHelper.White);
            sPlate = Style(sk.box, 13, Color.white, tPlate);
            Apply();
        }

        /// <summary>Points the themed styles at the current textures.</summary>
        static void Apply()
        {
            sWin.normal.background = tBg;
            sPanel.normal.background = tPanel;
            foreach (var s in new[] { sBtn, sSmallBtn, sChip, sTab, sSwitch })
            {
                s.normal.background = tBtn; s.hover.background = tBtnHover;
                // The on state (a picked chip, a switch that is on) shows the accent.
                s.onNormal.background = s.onHover.background = tAccent;
            }
            sBtnAccent.normal.background = sBtnAccent.hover.background = tAccent;
            sTabOn.normal.background = sTabOn.hover.background = tAccent;
        }

        /// <summary>Builds the styles on the first call and returns the skin in force.</summary>
        public static GUISkin Begin()
        {
            if (sWin == null) Build();
            return GUI.skin;
        }

        public static void End(GUISkin sk) { GUI.skin = sk; }

        /// <summary>A pointer at the mouse, drawn last so it covers everything.</summary>
        public static void DrawCursor()
        {
            if (Event.current.type != EventType.Repaint) return;
            Vector2 m = Event.current.mousePosition;
            // The arrow tilted left puts its tip near the mouse point, like a system pointer.
            Icons.Draw(Icons.Arrow, new Vector2(m.x + 5f, m.y + 8f), 20f, Color.white, -25f, true);
        }
    }
}
