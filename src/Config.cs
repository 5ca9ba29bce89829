/*
 * Defines every BepInEx setting of the map mod and a catalogue of the object kinds it can show.
 * ModConfig.Init must run once before any entry is read. It turns off save-on-set, binds the
 * general, theme, minimap, location, terrain, icon, full-map and route entries, and registers each
 * Kind through Add. It then lets Binds add its key entries to the same file and saves once. Each
 * KindInfo pairs built-in defaults for colour, icon, size and highlighting with config overrides,
 * and resolves which value is drawn. UI changes are not written at once: MarkDirty schedules a
 * save, and FlushIfDue performs it after a quiet period or when forced.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace OmniMap
{
    /// <summary>
    /// Per-kind display settings: fixed defaults set in ModConfig.Add, plus four config entries
    /// (show, icon, colour, size) that can override them.
    /// </summary>
    public class KindInfo
    {
        public Kind kind;
        public string en, ru;
        public string group;
        public Color color;             // automatic colour
        public string icon;
        public bool defShow;
        public ConfigEntry<bool> show;
        public ConfigEntry<string> iconCfg;     // "" = follow the preset
        public ConfigEntry<string> colorCfg;    // "" = automatic, #RRGGBB otherwise
        public ConfigEntry<float> sizeCfg;      // own size multiplier
        /// <summary>
        /// Built-in size factor for the kind; the user's sizeCfg multiplies it.
        /// </summary>
        public float size = 1f;
        public bool key = false;                // highlighted on the full map
        /// <summary>
        /// Last parsed override string and its colour, so Tint parses again only when the stored
        /// string changes.
        /// </summary>
        private string cachedHex = "#";
        private Color cachedColor;

        /// <summary>The icon actually drawn: own choice, otherwise the default for the kind.</summary>
        public string IconId
        {
            get
            {
                string v = iconCfg.Value;
                // An override naming an icon that Icons does not know falls back to the kind's
                // default, so a mistyped id still draws something.
                return (string.IsNullOrEmpty(v) || !Icons.Has(v)) ? icon : v;
            }
        }

        public bool HasCustomColor { get { return !string.IsNullOrEmpty(colorCfg.Value); } }

        /// <summary>The recolour actually drawn: own colour, otherwise the automatic one.</summary>
        public Color Tint(Color auto)
        {
            string v = colorCfg.Value;
            if (string.IsNullOrEmpty(v)) return auto;
            // ModConfig.Hex returns the auto colour of this call when the string does not parse.
            if (v != cachedHex) { cachedHex = v; cachedColor = ModConfig.Hex(v, auto); }
            return cachedColor;
        }

        /// <summary>
        /// Built-in and user sizes multiply, e.g. bosses at 1.9 with a user size of 1.5 draw at
        /// 2.85.
        /// </summary>
        public float Scale { get { return size * sizeCfg.Value; } }

        public bool IsDefault
        {
            // Size counts as unchanged within 0.001 of 1 to absorb float rounding; the show toggle
            // is not part of this check.
            get { return string.IsNullOrEmpty(iconCfg.Value) && !HasCustomColor && Mathf.Abs(sizeCfg.Value - 1f) < 0.001f; }
        }

        public void ResetLook()
        {
            // Clears only the three look overrides; the show toggle keeps its value.
            iconCfg.Value = ""; colorCfg.Value = ""; sizeCfg.Value = 1f;
            ModConfig.MarkDirty();
        }
    }

    public static class ModConfig
    {
        /// <summary>
        /// Set by Init; every Bind in this class and every later save go through it.
        /// </summary>
        public static ConfigFile File;

        // General
        public static ConfigEntry<bool> Enabled;
        public static ConfigEntry<string> Lang;                // "auto" follows the game language
        public static ConfigEntry<bool> PingToMarker;
        public static ConfigEntry<float> UiScale, UiOpacity;
        public static ConfigEntry<bool> DebugCmds;             // developer only
        public static ConfigEntry<int> ThemeAccent;            // index into Theme.Accents
        public static ConfigEntry<int> ThemeBg;
        public static ConfigEntry<string> AccentHex, GradAHex, GradBHex, BgHex;

        // Minimap
        public static ConfigEntry<bool> MiniVisible, MiniRotate, MiniBorder, MiniTerrain, MiniCompass, MiniEdge, MiniElevation, MiniCone, MiniRings;
        public static ConfigEntry<bool> MiniOutline;           // dark rim around drawn icons
        public static ConfigEntry<int> MiniShape, MiniCorner, MiniBorderMode;
        public static ConfigEntry<float> MiniSize, MiniOpacity, MiniOffX, MiniOffY, MiniRange, MiniBorderW;
        public static ConfigEntry<string> MiniBorderHex;

        // Location name under the minimap
        public static ConfigEntry<bool> LocShow, LocStage, LocBg, LocCoords, LocTele;
        public static ConfigEntry<int> LocPos, LocColor;       // 0 below/above
        public static ConfigEntry<float> LocSize;

        // Terrain and icons
        public static ConfigEntry<float> CutUp, CutDown, TerrainFps, TerrainLight, TerrainLift, FullCutUp;
        public static ConfigEntry<int> TerrainRes, TerrainLayers;
        public static ConfigEntry<float> IconScale, EnemyScale;
        public static ConfigEntry<bool> HideUsed, PickupIcons, TeleRadius, ShowLabels;

        // Full map
        public static ConfigEntry<float> FullSize, FullRange;  // range = half height in metres at open

        // Routes
        public static ConfigEntry<bool> PathMarker, PathSelected, PathWorld, MarkerWorld;
        public static ConfigEntry<int> PathAuto;               // 0 off, 1 teleporter, 2 chest, 3 shrine, 4 item, 5 portal, 6 interactable
        public static ConfigEntry<int> MaxMarkers;
        public static ConfigEntry<float> PathWidth;
        public static ConfigEntry<string> PathColor, MarkerColor;

        /// <summary>
        /// Kinds keeps registration order, which is the catalogue order; byKind gives direct lookup
        /// by Kind.
        /// </summary>
        public static readonly List<KindInfo> Kinds = new List<KindInfo>();
        private static readonly Dictionary<Kind, KindInfo> byKind = new Dictionary<Kind, KindInfo>();

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a kind that was never registered,
        /// including any call before Init.
        /// </summary>
        public static KindInfo Info(Kind k) { return byKind[k]; }

        /// <summary>
        /// Binds Show/&lt;Kind&gt; with default def, and Icons/&lt;Kind&gt;_Icon and _Color with
        /// empty defaults, which mean the default icon and the automatic colour. It also binds
        /// Icons/&lt;Kind&gt;_Size, limited to 0.4–3. Keys come from the enum name, so renaming a
        /// Kind member leaves its saved settings behind.
        /// </summary>
        private static void Add(Kind k, string en, string ru, string group, Color col, string icon, bool def = true, float size = 1f, bool key = false)
        {
            var ki = new KindInfo { kind = k, en = en, ru = ru, group = group, color = col, icon = icon, defShow = def, size = size, key = key };
            ki.show = File.Bind("Show", k.ToString(), def, en);
            ki.iconCfg = File.Bind("Icons", k.ToString() + "_Icon", "", "Icon override for " + en + " (empty = default)");
            ki.colorCfg = File.Bind("Icons", k.ToString() + "_Color", "", "Colour override for " + en + " as HEX (empty = automatic)");
            ki.sizeCfg = File.Bind("Icons", k.ToString() + "_Size", 1f, new ConfigDescription("Size multiplier for " + en, new AcceptableValueRange<float>(0.4f, 3f)));
            // Registering the same kind twice would add a second list entry, while the dictionary
            // keeps the later one.
            Kinds.Add(ki); byKind[k] = ki;
        }

        private static ConfigEntry<float> Fl(string sec, string key, float def, float min, float max, string desc = "")
        {
            // The AcceptableValueRange makes BepInEx clamp set and loaded values into [min, max].
            return File.Bind(sec, key, def, new ConfigDescription(desc, new AcceptableValueRange<float>(min, max)));
        }

        /// <summary>
        /// Shared tier colours used by several catalogue entries, e.g. White for both small chests
        /// and dropped items.
        /// </summary>
        public static readonly Color White = new Color(0.9f, 0.9f, 0.9f);
        public static readonly Color Green = new Color(0.47f, 1f, 0.09f);
        public static readonly Color Red = new Color(0.91f, 0.31f, 0.23f);
        public static readonly Color Lunar = new Color(0.3f, 0.55f, 1f);
        public static readonly Color Yellow = new Color(1f, 0.92f, 0.1f);
        public static readonly Color VoidColor = new Color(0.93f, 0.5f, 0.8f);
        public static readonly Color Orange = new Color(1f, 0.55f, 0.05f);

        public static void Init(ConfigFile f)
        {
            // Must be assigned first, because Add and Fl bind through File.
            File = f;
            f.SaveOnConfigSet = false;      // slider dragging would otherwise rewrite the file on every change

            Enabled = f.Bind("General", "Enabled", true, "Enable Omni Map");
            Lang = f.Bind("General", "Language", "auto", "auto = follow the game language until you pick one; en, uk, ru, de, es, fr, it, pt, tr, ja, ko, zh");
            PingToMarker = f.Bind("General", "PingToMarker", false, "Every game ping also creates a marker");
            UiScale = Fl("General", "UiScale", 1f, 0.7f, 1.8f, "Settings window scale");
            UiOpacity = Fl("General", "UiOpacity", 0.96f, 0.5f, 1f, "Settings window background opacity");
            DebugCmds = f.Bind("Debug", "CommandFile", false, "Developer: execute commands from BepInEx/omnimap_cmd.txt (leave off)");

            ThemeAccent = f.Bind("Theme", "Accent", 0, "0-6 presets, 7 rainbow, 8-10 gradients, 11 custom colour, 12 custom gradient");
            // Hex defaults are stored without a leading #; Hex adds it when parsing.
            AccentHex = f.Bind("Theme", "AccentHex", "389EF2", "Custom accent colour");
            GradAHex = f.Bind("Theme", "GradientA", "FF8C33", "Custom gradient colour A");
            GradBHex = f.Bind("Theme", "GradientB", "F2408C", "Custom gradient colour B");
            ThemeBg = f.Bind("Theme", "Background", 0, "0-5 presets, 6 custom");
            BgHex = f.Bind("Theme", "BackgroundHex", "13161D", "Custom background colour");

            MiniVisible = f.Bind("Minimap", "Visible", true, "Show the minimap");
            MiniShape = f.Bind("Minimap", "Shape", 1, "0 = square, 1 = round");
            MiniCorner = f.Bind("Minimap", "Corner", 0, "0 = top-right, 1 = top-left, 2 = bottom-right, 3 = bottom-left");
            MiniSize = Fl("Minimap", "Size", 260f, 120f, 700f, "Size in pixels at 1080p");
            MiniOpacity = Fl("Minimap", "Opacity", 1f, 0.2f, 1f);
            MiniOffX = Fl("Minimap", "OffsetX", 18f, 0f, 1200f);
            MiniOffY = Fl("Minimap", "OffsetY", 340f, 0f, 1200f);
            // Same 15–250 range as the clamp in Binds.Zoom, so keyboard zoom never leaves the
            // entry's bounds.
            MiniRange = Fl("Minimap", "Range", 60f, 15f, 250f, "Visible radius in metres");
            MiniRotate = f.Bind("Minimap", "RotateWithCamera", true, "Rotate the map with the camera");
            MiniBorder = f.Bind("Minimap", "Border", true, "Draw a border");
            MiniBorderMode = f.Bind("Minimap", "BorderColorMode", 0, "0 accent, 1 white, 2 dark, 3 custom");
            MiniBorderHex = f.Bind("Minimap", "BorderHex", "FFB81F", "Custom border colour");
            MiniBorderW = Fl("Minimap", "BorderWidth", 2f, 1f, 8f);
            MiniTerrain = f.Bind("Minimap", "Terrain", true, "Render the real level geometry");
            MiniCompass = f.Bind("Minimap", "Compass", true, "Show the north marker");
            MiniEdge = f.Bind("Minimap", "EdgeArrows", true, "Pin important icons (teleporter, portal, markers) to the edge");
            MiniElevation = f.Bind("Minimap", "ElevationHints", true, "Show arrows for objects far above / below you");
            MiniCone = f.Bind("Minimap", "ViewCone", true, "Show where the camera is looking");
            MiniRings = f.Bind("Minimap", "RangeRings", false, "Draw distance rings");
            MiniOutline = f.Bind("Minimap", "IconOutline", true, "Dark outline around procedural icons");

            LocShow = f.Bind("Location", "Show", true, "Show the stage name next to the minimap");
            LocPos = f.Bind("Location", "Position", 0, "0 = below the minimap, 1 = above");
            LocSize = Fl("Location", "FontSize", 16f, 10f, 40f);
            LocStage = f.Bind("Location", "StageNumber", true, "Prefix the name with the stage number");
            LocBg = f.Bind("Location", "Background", true, "Dark plate behind the text");
            LocColor = f.Bind("Location", "Colour", 0, "0 white, 1 accent");
            LocCoords = f.Bind("Location", "Coordinates", false, "Second line with your coordinates");
            LocTele = f.Bind("Location", "TeleporterDistance", false, "Second line with the distance to the teleporter");

            CutUp = Fl("Terrain", "CutawayAbove", 14f, 3f, 120f, "Hide geometry above this height over the player (roofs)");
            CutDown = Fl("Terrain", "DepthBelow", 70f, 10f, 300f, "How far below the player geometry is drawn");
            FullCutUp = Fl("Terrain", "FullMapCutawayAbove", 45f, 3f, 200f, "Same for the full map");
            TerrainFps = Fl("Terrain", "UpdatesPerSecond", 20f, 2f, 60f, "How often the map image is redrawn");
            TerrainLight = Fl("Terrain", "Brightness", 1.2f, 0.1f, 1.5f, "Light used for the map render");
            TerrainLift = Fl("Terrain", "ShadowLift", 0f, 0f, 0.5f, "Extra brightness added to the map image");
            TerrainLayers = f.Bind("Terrain", "Layers", 1, new ConfigDescription("0 = ground only, 1 = ground + props, 2 = everything", new AcceptableValueRange<int>(0, 2)));
            TerrainRes = f.Bind("Terrain", "Resolution", 512, new ConfigDescription("Minimap texture size", new AcceptableValueRange<int>(128, 1024)));

            IconScale = Fl("Icons", "Scale", 1f, 0.5f, 2.5f, "Object icon size");
            EnemyScale = Fl("Icons", "EnemyScale", 1f, 0.5f, 3f, "Enemy marker size");
            HideUsed = f.Bind("Icons", "HideUsed", true, "Hide opened chests and used shrines");
            PickupIcons = f.Bind("Icons", "ItemIcons", true, "Show the actual item icon for dropped items");
            TeleRadius = f.Bind("Icons", "TeleporterRadius", true, "Draw the teleporter charge radius");
            ShowLabels = f.Bind("Icons", "FullMapLabels", true, "Draw names of objects on the full map");

            FullSize = Fl("FullMap", "Size", 0.82f, 0.4f, 1f, "Window size relative to the screen");
            FullRange = Fl("FullMap", "Range", 130f, 30f, 600f, "Initial half-height of the area in metres");

            PathMarker = f.Bind("Route", "RouteToMarker", true, "Draw a route to the active marker");
            PathSelected = f.Bind("Route", "RouteToSelected", true, "Draw a route to the object selected on the full map");
            // The auto-route hotkey cycles this value modulo 7 across these seven modes.
            PathAuto = f.Bind("Route", "AutoRoute", 0, "0 off, 1 teleporter, 2 nearest chest, 3 nearest shrine, 4 nearest dropped item, 5 nearest portal, 6 nearest interactable");
            PathWorld = f.Bind("Route", "DrawInWorld", true, "Also draw the route in the 3D world");
            MarkerWorld = f.Bind("Route", "MarkerInWorld", true, "Show markers on the game screen");
            PathWidth = Fl("Route", "Width", 3f, 1f, 8f);
            PathColor = f.Bind("Route", "Color", "FFD21F", "Route colour (hex)");
            MarkerColor = f.Bind("Route", "MarkerColor", "FF3D8B", "Marker colour (hex)");
            MaxMarkers = f.Bind("Route", "MaxMarkers", 5, new ConfigDescription("", new AcceptableValueRange<int>(1, 12)));

            // ---------------------- object catalogue ----------------------
            Add(Kind.AllyPlayer, "Other players", "Другие игроки", "Characters", new Color(0.35f, 0.85f, 1f), "arrow", true, 1.3f, true);
            Add(Kind.AllyMinion, "Allied drones / minions", "Союзные дроны и миньоны", "Characters", new Color(0.35f, 0.75f, 0.45f), "dot", true, 0.8f);
            Add(Kind.EnemyNormal, "Enemies", "Обычные враги", "Characters", new Color(0.95f, 0.22f, 0.22f), "dot", true, 0.85f);
            Add(Kind.EnemyElite, "Elites", "Элитные враги", "Characters", new Color(1f, 0.45f, 0.1f), "diamond", true, 1.2f);
            Add(Kind.EnemyBoss, "Bosses / champions", "Боссы и чемпионы", "Characters", new Color(0.8f, 0.15f, 0.95f), "star", true, 1.9f, true);

            Add(Kind.ChestWhite, "Small chests", "Малые сундуки", "Chests", White, "chest");
            Add(Kind.ChestGreen, "Large chests", "Большие сундуки", "Chests", Green, "chest", true, 1.1f);
            Add(Kind.ChestRed, "Legendary chests", "Легендарные сундуки", "Chests", Red, "chest", true, 1.25f, true);
            Add(Kind.ChestLunar, "Lunar pods", "Лунные коконы", "Chests", Lunar, "lunar");
            Add(Kind.ChestVoid, "Void chests / cradles", "Сундуки Бездны", "Chests", VoidColor, "void", true, 1.1f);
            Add(Kind.ChestEquip, "Equipment barrels", "Бочки со снаряжением", "Chests", Orange, "pillar");
            Add(Kind.ChestCategory, "Category chests", "Тематические сундуки", "Chests", new Color(0.55f, 0.85f, 1f), "chest");
            Add(Kind.ChestSpecial, "Special chests (adaptive, lockbox, cache)", "Особые сундуки", "Chests", Yellow, "chest", true, 1.1f);
            Add(Kind.Multishop, "Multishop terminals", "Мультимагазины", "Chests", new Color(0.7f, 1f, 0.75f), "loot");

            Add(Kind.Shrine, "Shrines", "Святыни", "Objects", new Color(0.95f, 0.85f, 0.35f), "shrine", true, 1.05f);
            Add(Kind.Printer, "Printers / cauldrons", "Принтеры и котлы", "Objects", new Color(0.85f, 0.85f, 0.85f), "printer", true, 1.05f);
            Add(Kind.Scrapper, "Scrappers", "Переработчики", "Objects", new Color(0.75f, 0.75f, 0.8f), "scrapper");
            Add(Kind.Drone, "Broken drones / turrets", "Сломанные дроны и турели", "Objects", new Color(0.55f, 0.95f, 0.85f), "drone");
            // Barrels are the only kind hidden by default.
            Add(Kind.Barrel, "Barrels", "Бочки", "Objects", new Color(0.8f, 0.65f, 0.35f), "pillar", false, 0.8f);
            Add(Kind.Other, "Other interactables", "Прочие объекты", "Objects", new Color(0.8f, 0.8f, 1f), "diamond", true, 0.9f);

            Add(Kind.Teleporter, "Teleporter", "Телепортер", "Navigation", new Color(0.35f, 1f, 0.6f), "teleporter", true, 1.5f, true);
            Add(Kind.Portal, "Portals", "Порталы", "Navigation", new Color(0.45f, 0.7f, 1f), "portal", true, 1.4f, true);
            Add(Kind.Pickup, "Dropped items", "Выпавшие предметы", "Navigation", White, "loot");

            // Key entries join the same file after the kind entries; with SaveOnConfigSet off,
            // this single Save writes every newly bound entry.
            Binds.Init(f);
            f.Save();
        }

        public static Color Hex(string hex, Color fallback)
        {
            if (!string.IsNullOrEmpty(hex))
            {
                Color c;
                // Accepts hex with or without a leading #, e.g. 389EF2 is parsed as #389EF2; empty
                // or unparsable input returns the fallback.
                if (ColorUtility.TryParseHtmlString(hex.StartsWith("#") ? hex : "#" + hex, out c)) return c;
            }
            return fallback;
        }

        /// <summary>
        /// Returns RRGGBB without # or alpha, the same form the hex entries store.
        /// </summary>
        public static string ToHex(Color c) { return ColorUtility.ToHtmlStringRGB(c); }

        // ------------------------ one save per burst ------------------------
        // Every UI change marks the config dirty. It is written once 1.5s after the last change,
        // which keeps slider dragging snappy.

        private static bool dirty;
        /// <summary>
        /// Unscaled time after which a pending save may run.
        /// </summary>
        private static float saveAt;

        /// <summary>
        /// Each call pushes the deadline back: changes at 10.0 s and 10.8 s give one save at 12.3
        /// s.
        /// </summary>
        public static void MarkDirty() { dirty = true; saveAt = Time.unscaledTime + 1.5f; }

        public static void FlushIfDue(bool force = false)
        {
            // force skips the wait but still does nothing when no change is pending.
            if (!dirty || (!force && Time.unscaledTime < saveAt)) return;
            // The flag is cleared before saving, so a save that throws is dropped silently and not
            // retried until the next MarkDirty.
            dirty = false;
            try { File.Save(); } catch { }
        }
    }
}
