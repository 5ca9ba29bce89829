/*
 * Builds per-frame snapshots of map markers from the live game world: Tick reruns the character
 * scan at most every 0.15 seconds and the object scan at most every 0.6 seconds, and each run
 * empties and refills the shared static lists Chars and Objs. Other code reads those lists, and
 * Tele, which refers to the teleporter entry inside Objs. Each scan checks the per-kind show
 * settings in ModConfig before building an entry. Purchasable objects are sorted into kinds and
 * colors by substring tests on their cleaned, lowercased object names. Clear resets the lists and
 * timers between runs, but SeenNames keeps its contents.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace OmniMap
{
    public static class Scan
    {
        /// <summary>
        /// Living enemies and allies from the last character scan, rebuilt from scratch each time
        /// rather than updated in place.
        /// </summary>
        public static readonly List<MapEntity> Chars = new List<MapEntity>();
        /// <summary>
        /// Teleporter, purchasables, barrels, exits and pickups from the last object scan, rebuilt
        /// from scratch each time.
        /// </summary>
        public static readonly List<MapEntity> Objs = new List<MapEntity>();
        /// <summary>
        /// Refers to the same entry that was added to Objs, so changes to it show in both; it is
        /// null when there is no teleporter or teleporters are hidden.
        /// </summary>
        public static MapEntity Tele;
        /// <summary>
        /// Raw object names met while scanning, with exits prefixed "[exit]". Additions stop once
        /// it holds 400 names, and Clear leaves it untouched.
        /// </summary>
        public static readonly HashSet<string> SeenNames = new HashSet<string>();

        // ------------------------------------------------------------- throttle

        static float nextChars, nextObjs;

        /// <summary>
        /// Throttles the two scans separately using unscaled time, so slow motion or pause does not
        /// change the rate. Example: a first call at now=10.0 scans both, then characters are next
        /// due at 10.15 and objects at 10.6.
        /// </summary>
        public static void Tick(CharacterBody me)
        {
            float now = Time.unscaledTime;
            if (now >= nextChars)
            {
                nextChars = now + 0.15f;
                ScanChars(me);
            }
            if (now >= nextObjs)
            {
                nextObjs = now + 0.6f;
                ScanObjs();
            }
        }

        /// <summary>
        /// Resetting both due times to 0 makes the next Tick rescan everything at once instead of
        /// waiting out the old intervals.
        /// </summary>
        public static void Clear()
        {
            Chars.Clear();
            Objs.Clear();
            Tele = null;
            nextChars = nextObjs = 0;
        }

        /// <summary>
        /// Strips every "(Clone)" from a name, so "Chest1(Clone)" becomes "Chest1", and turns null
        /// into an empty string so callers can lowercase the result without a null check.
        /// </summary>
        static string Clean(string n) { if (n == null) return ""; return n.Replace("(Clone)", "").Trim(); }

        // -------------------------------------------------- living characters

        static readonly TeamIndex[] hostile = {TeamIndex.Monster, TeamIndex.Lunar, TeamIndex.Void, TeamIndex.Count};

        /// <summary>
        /// Rebuilds Chars from the team registries. Team lists are only queried when at least one
        /// kind in the group is shown.
        /// </summary>
        static void ScanChars(CharacterBody me)
        {
            Chars.Clear();

            // Each enemy is still checked against its own kind's setting further down; this only
            // skips the team loop when every enemy kind is hidden.
            bool wantEnemy = ModConfig.Info(Kind.EnemyNormal).show.Value || ModConfig.Info(Kind.EnemyElite).show.Value || ModConfig.Info(Kind.EnemyBoss).show.Value;
            if (wantEnemy)
            {
                for (int ti = 0; ti < hostile.Length; ti++)
                {
                    var list = TeamComponent.GetTeamMembers(hostile[ti]);
                    if (list == null) continue;
                    for (int i = 0; i < list.Count; i++)
                    {
                        var tc = list[i];
                        if (tc == null) continue;
                        var b = tc.body;
                        // Inactive bodies are skipped so that pooled or disabled characters do not
                        // leave markers behind.
                        if (b == null || !b.gameObject.activeInHierarchy) continue;
                        var hc = b.healthComponent;
                        // A body with no health component is kept; only one that has a component
                        // and reports not alive is dropped.
                        if (hc && !hc.alive) continue;
                        var k = Kind.EnemyNormal;
                        // Champion or boss takes priority, so an elite boss is classed as
                        // EnemyBoss, not EnemyElite.
                        if (b.isChampion || b.isBoss) k = Kind.EnemyBoss;
                        else if (b.isElite) k = Kind.EnemyElite;
                        if (!ModConfig.Info(k).show.Value) continue;
                        var e = new MapEntity { kind = k, anchor = b.transform, body = b, sourceObject = b.gameObject };
                        e.name = b.GetDisplayName();
                        // Only bosses carry the portrait as their marker texture; other enemies
                        // leave tex unset.
                        if (k == Kind.EnemyBoss && b.portraitIcon) e.tex = b.portraitIcon;
                        Chars.Add(e);
                    }
                }
            }

            // Allies all come from the Player team, whether player-controlled or not.
            bool wantAlly = ModConfig.Info(Kind.AllyPlayer).show.Value || ModConfig.Info(Kind.AllyMinion).show.Value;
            if (wantAlly)
            {
                var list = TeamComponent.GetTeamMembers(TeamIndex.Player);
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var tc = list[i];
                        if (tc == null) continue;
                        var b = tc.body;
                        // The local body is excluded, so the caller's own character never appears
                        // among the allies.
                        if (b == null || b == me || !b.gameObject.activeInHierarchy) continue;
                        var hc = b.healthComponent;
                        if (hc && !hc.alive) continue;
                        // A player-controlled body counts as AllyPlayer and any other Player-team
                        // body counts as AllyMinion.
                        var k = b.isPlayerControlled ? Kind.AllyPlayer : Kind.AllyMinion;
                        if (!ModConfig.Info(k).show.Value) continue;
                        var e = new MapEntity { kind = k, anchor = b.transform, body = b, sourceObject = b.gameObject };
                        e.name = b.GetDisplayName();
                        if (k == Kind.AllyPlayer)
                        {
                            // GetDisplayName is the *character*; the player's chosen
                            // nickname lives on the master's PlayerCharacterMasterController.
                            var m = b.master;
                            // If the body has no master, or the master has no player controller,
                            // the character name from GetDisplayName is kept.
                            var p = m ? m.playerCharacterMasterController : null;
                            var dn = p ? p.GetDisplayName() : null;
                            if (!string.IsNullOrEmpty(dn)) e.name = dn;
                        }
                        Chars.Add(e);
                    }
                }
            }
        }

        // ------------------------------------------------------------ objects

        static void ScanObjs()
        {
            // Tele is reset together with Objs so that it never points at an entry from an earlier
            // scan.
            Objs.Clear();
            Tele = null;
            bool hideUsed = ModConfig.HideUsed.Value;

            var t = TeleporterInteraction.instance;
            if (t && ModConfig.Info(Kind.Teleporter).show.Value)
            {
                var e = new MapEntity { kind = Kind.Teleporter, anchor = t.transform, sourceObject = t.gameObject, color = ModConfig.Info(Kind.Teleporter).color };
                e.name = Localizer.Get("Teleporter", "Телепортер");
                var hz = t.holdoutZoneController;
                if (hz)
                {
                    e.charge = hz.charge;
                    // Before charging starts it shows the base radius, and once charging has begun
                    // or any charge exists it shows the live current radius.
                    e.radius = (t.isCharging || t.isCharged || hz.charge > 0) ? hz.currentRadius : hz.baseRadius;
                }
                // A fully charged teleporter turns light green, replacing the configured color
                // given above.
                if (t.isCharged) e.color = new Color(0.6f, 1f, 0.4f);
                Objs.Add(e);
                Tele = e;
            }

            // Purchasables go through Classify; the teleporter's own purchase object is skipped
            // below because the teleporter entry above already covers it.
            foreach (var p in InstanceTracker.GetInstancesList<PurchaseInteraction>())
            {
                if (!p || !p.gameObject.activeInHierarchy) continue;
                // With HideUsed on, interactables that are no longer available are left off the
                // map.
                if (hideUsed && !p.available) continue;
                string raw = Clean(p.gameObject.name);
                if (SeenNames.Count < 400) SeenNames.Add(raw);
                Kind k; Color col;
                Classify(raw, p, out k, out col);
                if (k == Kind.Teleporter) continue;
                if (!ModConfig.Info(k).show.Value) continue;
                var e = new MapEntity { kind = k, anchor = p.transform, sourceObject = p.gameObject, color = col };
                string dn = p.GetDisplayName();
                // Falls back to the cleaned object name when the display name is empty, starts
                // with "PURCHASE", or equals the token itself.
                e.name = (string.IsNullOrEmpty(dn) || dn.StartsWith("PURCHASE") || dn == p.displayNameToken) ? raw : dn;
                // Zero cost shows no subtitle. Money shows as "$25", and any other cost type shows
                // as the number followed by CostName, for example "1" plus the red-items label.
                if (p.cost > 0)
                {
                    if (p.costType == CostTypeIndex.Money) e.sub = "$" + p.cost;
                    else e.sub = p.cost + " " + CostName(p.costType);
                }
                Objs.Add(e);
            }

            if (ModConfig.Info(Kind.Barrel).show.Value)
            {
                foreach (var b in InstanceTracker.GetInstancesList<BarrelInteraction>())
                {
                    if (!b || !b.gameObject.activeInHierarchy) continue;
                    // With HideUsed on, barrels that are already opened are left off the map.
                    if (hideUsed && b.Networkopened) continue;
                    var i = ModConfig.Info(Kind.Barrel);
                    Objs.Add(new MapEntity { kind = Kind.Barrel, anchor = b.transform, sourceObject = b.gameObject, color = i.color, name = Localizer.Get("Barrel", "Бочка") });
                }
            }

            if (ModConfig.Info(Kind.Portal).show.Value)
            {
                foreach (var s in InstanceTracker.GetInstancesList<SceneExitController>())
                {
                    if (!s || !s.gameObject.activeInHierarchy) continue;
                    // Exits attached to the teleporter are skipped, because the teleporter entry
                    // already marks that spot.
                    if (s.GetComponent<TeleporterInteraction>()) continue;
                    string raw = Clean(s.gameObject.name);
                    if (SeenNames.Count < 400) SeenNames.Add("[exit]" + raw);
                    var e = new MapEntity { kind = Kind.Portal, anchor = s.transform, sourceObject = s.gameObject, color = PortalColor(raw), name = PortalName(raw) };
                    Objs.Add(e);
                }
            }

            if (ModConfig.Info(Kind.Pickup).show.Value)
            {
                foreach (var g in InstanceTracker.GetInstancesList<GenericPickupController>())
                {
                    if (!g || !g.gameObject.activeInHierarchy) continue;
                    // Pickups with an invalid index or no catalog definition are skipped so that
                    // the name and color lookups below never run on missing data.
                    if (!g.pickupIndex.isValid) continue;
                    var def = PickupCatalog.GetPickupDef(g.pickupIndex);
                    if (def == null) continue;
                    var e = new MapEntity { kind = Kind.Pickup, anchor = g.transform, sourceObject = g.gameObject, color = def.baseColor };
                    e.name = Language.GetString(def.nameToken);
                    if (ModConfig.PickupIcons.Value)
                    {
                        // iconTexture is null for most pickups - the sprite holds the atlas
                        // image and textureRect, which has to be applied as a UV sub-rect.
                        if (def.iconTexture) e.tex = def.iconTexture;
                        else if (def.iconSprite && def.iconSprite.texture)
                        {
                            var sp = def.iconSprite; var tx = sp.texture; var r = sp.textureRect;
                            e.tex = tx;
                            // Converts the sprite's pixel rectangle into 0–1 UV space. Example: a
                            // 64x64 rectangle at x=64, y=0 in a 256x256 atlas gives (0.25, 0,
                            // 0.25, 0.25).
                            e.uv = new Rect(r.x / tx.width, r.y / tx.height, r.width / tx.width, r.height / tx.height);
                        }
                    }
                    Objs.Add(e);
                }
            }
        }

        /// <summary>
        /// Unknown cost types fall back to the enum's own name; None gives an empty string.
        /// </summary>
        static string CostName(CostTypeIndex c)
        {
            switch (c)
            {
                case CostTypeIndex.WhiteItem: return Localizer.Get("white items", "белых предм.");
                case CostTypeIndex.GreenItem: return Localizer.Get("green items", "зелёных предм.");
                case CostTypeIndex.RedItem: return Localizer.Get("red items", "красных предм.");
                case CostTypeIndex.LunarCoin: return Localizer.Get("lunar coins", "лунных монет");
                case CostTypeIndex.PercentHealth: return "% HP";
                case CostTypeIndex.None: return "";
                default: return c.ToString();
            }
        }

        // ------------------------------------------------------ classification

        static bool Has(string lower, string s) { return lower.IndexOf(s, StringComparison.Ordinal) >= 0; }

        /// <summary>
        /// Checks are tried in order and the first match wins, so order decides overlaps: "void" is
        /// tested before the chest checks, and "chest2" before the plain "chest". Every needle must
        /// be lowercase, because Has compares ordinally against the lowercased name. Example:
        /// "DuplicatorLarge" becomes "duplicatorlarge" and is classed as a green Printer.
        /// </summary>
        public static void Classify(string raw, PurchaseInteraction pi, out Kind kind, out Color col)
        {
            string s = raw.ToLowerInvariant();
            col = Color.white;

            // Returns with the color still white; ScanObjs discards Teleporter results anyway.
            if (Has(s, "teleporter")) { kind = Kind.Teleporter; return; }
            if (Has(s, "duplicator") || Has(s, "cauldron") || Has(s, "printer"))
            {
                kind = Kind.Printer;
                col = Has(s, "large") || Has(s, "greentored") || Has(s, "whitetogreen") ? ModConfig.Green
                    : Has(s, "military") || Has(s, "redtowhite") ? ModConfig.Red
                    : Has(s, "wild") ? ModConfig.Yellow : ModConfig.White;
                // The cauldron color overrides whatever tier color the line above picked.
                if (Has(s, "cauldron")) col = ModConfig.Lunar;   // cauldrons convert, they do not print
                return;
            }
            if (Has(s, "scrapper")) { kind = Kind.Scrapper; col = ModConfig.Info(Kind.Scrapper).color; return; }
            // Any name containing "terminal" counts as a multishop. Within that group, "large"
            // outranks "equipment", which outranks "lunar", when choosing the color.
            if (Has(s, "tripleshop") || Has(s, "multishop") || Has(s, "lunarshopterminal") || Has(s, "terminal")) { kind = Kind.Multishop; col = Has(s, "large") ? ModConfig.Green : Has(s, "equipment") ? ModConfig.Orange : Has(s, "lunar") ? ModConfig.Lunar : ModConfig.White; return; }
            if (Has(s, "shrine"))
            {
                kind = Kind.Shrine;
                col = Has(s, "chance") ? new Color(1f, .9f, .3f)
                    : Has(s, "blood") ? new Color(.9f, .2f, .2f)
                    : Has(s, "combat") ? new Color(1f, .5f, .15f)
                    : Has(s, "boss") ? new Color(.75f, .35f, 1f)
                    : Has(s, "healing") ? new Color(.45f, 1f, .45f)
                    : Has(s, "restack") ? new Color(.4f, .95f, 1f)
                    : Has(s, "cleanse") ? new Color(.35f, .65f, 1f)
                    : Has(s, "goldshores") ? ModConfig.Yellow : ModConfig.Info(Kind.Shrine).color;
                return;
            }
            // Any name containing "broken" is classed as a Drone, even when it contains neither
            // "drone" nor "turret".
            if (Has(s, "drone") || Has(s, "turret") || Has(s, "broken")) { kind = Kind.Drone; col = ModConfig.Info(Kind.Drone).color; return; }
            if (Has(s, "equipmentbarrel")) { kind = Kind.ChestEquip; col = ModConfig.Orange; return; }
            if (Has(s, "lunarchest") || Has(s, "lunarpod")) { kind = Kind.ChestLunar; col = ModConfig.Lunar; return; }
            if (Has(s, "void")) { kind = Kind.ChestVoid; col = ModConfig.VoidColor; return; }
            if (Has(s, "categorychest"))
            {
                kind = Kind.ChestCategory;
                col = Has(s, "damage") ? ModConfig.Red : Has(s, "healing") ? ModConfig.Green : Has(s, "utility") ? ModConfig.Yellow : ModConfig.Info(Kind.ChestCategory).color;
                return;
            }
            if (Has(s, "goldchest")) { kind = Kind.ChestRed; col = ModConfig.Red; return; }
            if (Has(s, "chest2")) { kind = Kind.ChestGreen; col = ModConfig.Green; return; }
            if (Has(s, "chest1")) { kind = Kind.ChestWhite; col = ModConfig.White; return; }
            if (Has(s, "casino") || Has(s, "lockbox") || Has(s, "freechest") || Has(s, "timedchest") || Has(s, "backpack") || Has(s, "cache"))
            { kind = Kind.ChestSpecial; col = ModConfig.Yellow; return; }
            if (Has(s, "chest")) { kind = Kind.ChestSpecial; col = ModConfig.Yellow; return; }
            // Names that match no rule fall through to Other with its configured color.
            kind = Kind.Other; col = ModConfig.Info(Kind.Other).color;
        }

        /// <summary>
        /// Uses the same match order as PortalName, so a portal's color and label always come from
        /// the same rule.
        /// </summary>
        static Color PortalColor(string raw)
        {
            string s = raw.ToLowerInvariant();
            if (Has(s, "shop")) return new Color(.35f, .6f, 1f);
            if (Has(s, "goldshores")) return ModConfig.Yellow;
            // This is a plain substring test, so any lowercased exit name containing "ms" that was
            // not caught by the two checks above gets this color.
            if (Has(s, "ms")) return new Color(.7f, .9f, 1f);
            if (Has(s, "arena")) return ModConfig.Orange;
            if (Has(s, "artifact")) return new Color(.35f, 1f, .8f);
            if (Has(s, "void")) return ModConfig.VoidColor;
            return ModConfig.Info(Kind.Portal).color;
        }

        /// <summary>
        /// Unmatched exits get the generic "Portal" label. Each label passes an English and a
        /// Russian form to Localizer.Get.
        /// </summary>
        static string PortalName(string raw)
        {
            string s = raw.ToLowerInvariant();
            if (Has(s, "shop")) return Localizer.Get("Bazaar portal", "Портал в Базар");
            if (Has(s, "goldshores")) return Localizer.Get("Gold portal", "Золотой портал");
            if (Has(s, "ms")) return Localizer.Get("Celestial portal", "Небесный портал");
            if (Has(s, "arena")) return Localizer.Get("Void Fields portal", "Портал на Арену");
            if (Has(s, "artifact")) return Localizer.Get("Artifact portal", "Портал артефактов");
            if (Has(s, "void")) return Localizer.Get("Void portal", "Портал Бездны");
            return Localizer.Get("Portal", "Портал");
        }
    }
}
