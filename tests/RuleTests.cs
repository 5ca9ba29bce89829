/*
 * Tests the map plugin's core rules through a shared game fixture: how object names become kinds
 * and colours, how portals are named, how a View projects and clips, how markers are numbered and
 * capped, how routes are chosen and recomputed, how key binds act, how language packs are read and
 * fall back, how kind settings and delayed saving behave, and when the map is active. Each test
 * drives the game by setting config values or scene state and then stepping frames or waiting
 * through G. It then reads the plugin's static state, such as Scan.Objs, Routes and ModConfig.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace OmniMap.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests : GameTest
    {
        public RuleTests(GameFixture f) : base(f) { }

        /// <summary>
        /// Calls Scan.Classify with null as its second argument and returns the kind, handing the
        /// colour back through c.
        /// </summary>
        static Kind Classify(string name, out Color c) { Scan.Classify(name, null, out Kind k, out c); return k; }
        static Kind Classify(string name) { return Classify(name, out _); }

        [Fact]
        public void ClassifyTakesTheFirstRuleThatMatches()
        {
            // Each name holds text that could fit more than one kind, such as "Chest" inside
            // "LunarTeleporterChest" or "Chest1" inside "Chest2Chest1". The assertions therefore
            // fix which rule wins.
            Assert.Equal(Kind.Teleporter, Classify("LunarTeleporterChest"));
            Assert.Equal(Kind.Drone, Classify("Chest1Drone"));
            Assert.Equal(Kind.ChestVoid, Classify("VoidCategoryChest"));
            // A category chest also reports a colour, and the healing one gets ModConfig.Green.
            Assert.Equal(Kind.ChestCategory, Classify("CategoryChestHealing", out Color cat));
            Assert.Equal(ModConfig.Green, cat);
            Assert.Equal(Kind.ChestRed, Classify("GoldChest1"));
            Assert.Equal(Kind.ChestGreen, Classify("Chest2Chest1"));
            Assert.Equal(Kind.ChestWhite, Classify("Chest1"));
            Assert.Equal(Kind.ChestSpecial, Classify("CasinoChest"));
            Assert.Equal(Kind.ChestSpecial, Classify("StrangeChest"));
            // A name that no rule matches falls to Kind.Other and takes that kind's configured
            // colour.
            Assert.Equal(Kind.Other, Classify("Statue", out Color other));
            Assert.Equal(ModConfig.Info(Kind.Other).color, other);
        }

        [Fact]
        public void PrintersAndShrinesTakeTheirColours()
        {
            // "DuplicatorLargeMilitary" contains "Military" yet expects green, while plain
            // "DuplicatorMilitary" expects red, so the large check must come before the military
            // one.
            Classify("DuplicatorLargeMilitary", out Color large);
            Classify("DuplicatorMilitary", out Color military);
            Classify("DuplicatorWild", out Color wild);
            Classify("LunarCauldron", out Color cauldron);
            Assert.Equal(new[] { ModConfig.Green, ModConfig.Red, ModConfig.Yellow, ModConfig.Lunar }, new[] { large, military, wild, cauldron });
            Classify("ShrineBlood", out Color blood);
            Classify("ShrineCleanse", out Color cleanse);
            Classify("ShrineSomething", out Color plain);
            // Blood and cleanse shrines use fixed colours written inline. Any other shrine name
            // takes the Shrine kind's colour.
            Assert.Equal(new Color(.9f, .2f, .2f), blood);
            Assert.Equal(new Color(.35f, .65f, 1f), cleanse);
            Assert.Equal(ModConfig.Info(Kind.Shrine).color, plain);
        }

        [Fact]
        public void PortalsAreNamedByTheirObject()
        {
            // Each object is named with "(Clone)", the suffix Unity gives instantiated objects.
            // "PortalOdd" matches no known portal and should get the generic name "Portal".
            var added = new[] { "PortalGoldshores", "PortalMS", "PortalArena", "PortalArtifactworld", "PortalVoid", "PortalOdd" }
                .Select(n => new GameObject(n + "(Clone)").AddComponent<SceneExitController>()).ToList();
            // The 0.7 s wait lets Scan pick up the new objects before Scan.Objs is read.
            G.Wait(0.7f);
            var names = Scan.Objs.Where(e => e.kind == Kind.Portal).Select(e => e.name).ToList();
            foreach (var n in new[] { "Bazaar portal", "Gold portal", "Celestial portal", "Void Fields portal", "Artifact portal", "Void portal", "Portal" })
                Assert.Contains(n, names);
            Assert.Equal(ModConfig.Yellow, Scan.Objs.Single(e => e.name == "Gold portal").color);
            // Destroys the added portals so that later tests in the fixture do not see them.
            added.ForEach(c => Object.Destroy(c.gameObject));
        }

        [Fact]
        public void ViewProjectsBothWaysAndClips()
        {
            // The yaw and the offset rect make the round trip check a rotation and a translation.
            // The 9 passed to ToWorld equals w.y, and the result must land within 1e-3 of w.
            var v = new View { center = new Vector3(3, 2, 1), yaw = 37f, halfH = 40f, rect = new Rect(100, 50, 400, 200), camDepth = 50f };
            var w = new Vector3(12, 9, -7);
            Vector3 back = v.ToWorld(v.ToScreen(w), 9f);
            Assert.True((back - w).magnitude < 1e-3f);

            var box = new View { rect = new Rect(0, 0, 100, 100) };
            var circle = new View { rect = new Rect(0, 0, 100, 100), circle = true };
            // For the circle inside the 100x100 rect, a horizontal line at y=50 is cut at its left
            // and right edges, x=0 and x=100.
            Assert.True(circle.ClipSegment(new Vector2(-50, 50), new Vector2(150, 50), out var a, out var b));
            Assert.Equal(new Vector2(0, 50), a); Assert.Equal(new Vector2(100, 50), b);
            Assert.True(box.ClipSegment(new Vector2(50, -50), new Vector2(50, 150), out a, out b));
            Assert.Equal(new Vector2(50, 0), a); Assert.Equal(new Vector2(50, 100), b);
            // The line at x=-10 lies wholly outside the box. The segment from (0,0) to (10,0) lies
            // in the box's corner but outside the circle, so both calls return false.
            Assert.False(box.ClipSegment(new Vector2(-10, -10), new Vector2(-10, 120), out a, out b));
            Assert.False(circle.ClipSegment(new Vector2(0, 0), new Vector2(10, 0), out a, out b));

            // (150,50) is pulled to the circle edge at x=100 and then 10 further in, giving 90.
            // For the box, (150,75) is 100 right and 25 down from the centre (50,50). Halving that
            // offset reaches x=100, which gives (100,62.5).
            Assert.Equal(new Vector2(90, 50), circle.ClampToEdge(new Vector2(150, 50), 10));
            Assert.Equal(new Vector2(100, 62.5f), box.ClampToEdge(new Vector2(150, 75), 0));
            // (5,5) is about 63.6 from the centre (50,50), inside the box but beyond the circle's
            // radius of 50.
            Assert.True(box.Contains(new Vector2(5, 5)));
            Assert.False(circle.Contains(new Vector2(5, 5)));
        }

        [Fact]
        public void MarkersMergeAreCappedKeepNumberingAndFallBack()
        {
            // A point 2 units from an existing marker merges into it and returns the same
            // instance, so the list still holds one marker.
            Marker first = Routes.AddMarker(new Vector3(50, 0, 50));
            Assert.Same(first, Routes.AddMarker(new Vector3(52, 0, 50)));
            Assert.Single(Routes.Markers);

            // With a cap of 2, adding two more markers evicts the oldest. Numbers keep counting,
            // so last is first+2.
            ModConfig.MaxMarkers.Value = 2;
            Routes.AddMarker(new Vector3(60, 0, 50));
            Marker last = Routes.AddMarker(new Vector3(70, 0, 50));
            Assert.DoesNotContain(first, Routes.Markers);
            Assert.Equal(first.number + 2, last.number);

            // ClearAll does not reset numbering, so the next marker continues at last+1.
            Routes.ClearAll();
            Assert.Equal(last.number + 1, Routes.AddMarker(Vector3.zero).number);

            ModConfig.MaxMarkers.Value = 5;
            Marker b = Routes.AddMarker(new Vector3(10, 0, 0)), c = Routes.AddMarker(new Vector3(20, 0, 0));
            // Removing the active marker c makes b active again. Removing Markers[0] afterwards
            // leaves b active.
            Routes.RemoveMarker(c);
            Assert.Same(b, Routes.ActiveMarker);
            Routes.RemoveMarker(Routes.Markers[0]);
            Assert.Same(b, Routes.ActiveMarker);
        }

        [Fact]
        public void AutoRoutePicksTheNearestOfItsMode()
        {
            // Sets the auto mode, steps one frame so the routes update, and returns the label of
            // the route stored under "auto". The expected labels depend on the objects in the
            // fixture's scene.
            string Pick(int mode)
            {
                ModConfig.PathAuto.Value = mode;
                G.Frame();
                return Routes.Active["auto"].label;
            }
            Assert.Equal("Chest", Pick(2));
            Assert.Equal("Shrine of Luck", Pick(3));
            Assert.Equal("Spring Boots", Pick(4));
            Assert.Equal("Bazaar portal", Pick(5));
            // Moving the player changes which object is nearest before mode 6 is picked.
            G.Player.transform.position = new Vector3(8, 0, -9);
            Assert.Equal("Broken Drone", Pick(6));
            // Mode 0 removes the "auto" route entirely.
            ModConfig.PathAuto.Value = 0;
            G.Frame();
            Assert.False(Routes.Active.ContainsKey("auto"));
        }

        [Fact]
        public void OnlyOneRouteIsRecomputedAFrame()
        {
            // The marker and auto mode 1 give more than one route. The 1 s wait lets every route
            // be computed from the starting position.
            Routes.AddMarker(new Vector3(0, 0, 20));
            ModConfig.PathAuto.Value = 1;
            G.Wait(1f);
            var moved = new Vector3(5, 0, 5);
            G.Player.transform.position = moved;
            G.Frame();
            // After one frame only one route was recomputed from the new position. Still, every
            // route's first point already follows the player. The second frame brings the
            // remaining route up to date.
            Assert.Single(Routes.Active.Values, r => r.computedFrom == moved);
            Assert.All(Routes.Active.Values, r => Assert.Equal(moved, r.pts[0]));
            G.Frame();
            Assert.All(Routes.Active.Values, r => Assert.Equal(moved, r.computedFrom));
        }

        [Fact]
        public void BindsIgnoreUnboundKeysClampZoomAndWrapTheCycle()
        {
            // Pressing KeyCode.None must trigger none of the binds, so the minimap stays visible
            // and settings stay closed.
            G.Key(KeyCode.None);
            Assert.True(ModConfig.MiniVisible.Value);
            Assert.False(P.Settings.Open);

            // Zooming in from 16 stops at 15, and zooming out from 240 stops at 250, so the range
            // is clamped at both ends.
            ModConfig.MiniRange.Value = 16f;
            G.Key(KeyCode.KeypadPlus);
            Assert.Equal(15f, ModConfig.MiniRange.Value);
            ModConfig.MiniRange.Value = 240f;
            G.Key(KeyCode.KeypadMinus);
            Assert.Equal(250f, ModConfig.MiniRange.Value);

            // Binds.All[8] cycles the auto-route mode, and from 6 it wraps back to 0.
            Binds.All[8].PrimaryKey.Value = KeyCode.F9;
            ModConfig.PathAuto.Value = 6;
            G.Key(KeyCode.F9);
            Assert.Equal(0, ModConfig.PathAuto.Value);
        }

        static System.Collections.Generic.Dictionary<string, string> Parse(string json)
        {
            // ParseFlatJson is private and static, so it is reached through reflection.
            var m = typeof(Localizer).GetMethod("ParseFlatJson", BindingFlags.NonPublic | BindingFlags.Static);
            return (System.Collections.Generic.Dictionary<string, string>)m.Invoke(null, new object[] { json });
        }

        [Fact]
        public void LanguagePacksParseEscapesDuplicatesAndRawValues()
        {
            var d = Parse("{\n \"a\\\"b\": \"x\\ny\\u00e9\",\n \"n\": 12 ,\n \"a\\\"b\": \"z\\\\\" }");
            Assert.Equal("z\\", d["a\"b"]);
            Assert.Equal("12", d["n"]);
            Assert.Equal("x\ny\u00e9", Parse("{\"k\": \"x\\ny\\u00e9\"}")["k"]);
        }

        [Fact]
        public void EveryPackParsesWithEveryKey()
        {
            string dir = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "lang");
            // The first three language codes are skipped. Every other pack must have exactly the
            // key set of Strings.UkrainianTranslations and no blank values.
            foreach (string code in Localizer.Codes.Skip(3))
            {
                var d = Parse(File.ReadAllText(Path.Combine(dir, code + ".json")));
                Assert.Equal(Strings.UkrainianTranslations.Keys.OrderBy(k => k), d.Keys.OrderBy(k => k));
                Assert.All(d.Values, v => Assert.False(string.IsNullOrWhiteSpace(v)));
            }
        }

        [Fact]
        public void AMissingOrBrokenPackFallsBackToEnglish()
        {
            string dir = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "lang");
            string ko = Path.Combine(dir, "ko.json"), ja = Path.Combine(dir, "ja.json");
            string jaText = File.ReadAllText(ja);
            File.Move(ko, ko + ".away");
            File.WriteAllText(ja, "{\"Settings\": \"\\uZZZZ\"}");
            try
            {
                Localizer.Set(10);
                Assert.Equal("Settings", Localizer.Get("Settings", "Настройки"));
                Localizer.Set(9);
                Assert.Equal("Settings", Localizer.Get("Settings", "Настройки"));
            }
            finally
            {
                File.Move(ko + ".away", ko);
                File.WriteAllText(ja, jaText);
            }
            Assert.Contains("Language pack not found: " + ko, F.Log.ToString());
            Assert.Contains("Language pack ja:", F.Log.ToString());
        }

        [Fact]
        public void ColoursIconsAndDefaultsOfAKind()
        {
            // Hex accepts colours with or without '#' and returns the given fallback for text it
            // cannot parse.
            Assert.Equal(new Color(1, 0, 0), ModConfig.Hex("#FF0000", Color.clear));
            Assert.Equal(new Color(0, 1, 0), ModConfig.Hex("00FF00", Color.clear));
            Assert.Equal(Color.clear, ModConfig.Hex("nope", Color.clear));

            KindInfo k = ModConfig.Info(Kind.Shrine);
            // A valid hex value overrides the tint. An invalid one like "blue" falls back to the
            // colour passed in, yet the kind still counts as not default.
            Assert.Equal(Color.white, k.Tint(Color.white));
            k.colorCfg.Value = "0000FF";
            Assert.Equal(new Color(0, 0, 1), k.Tint(Color.white));
            k.colorCfg.Value = "blue";
            Assert.Equal(Color.white, k.Tint(Color.white));
            Assert.False(k.IsDefault);

            k.colorCfg.Value = "";
            // A size of 1.0004 still counts as default, so IsDefault allows a small tolerance.
            k.sizeCfg.Value = 1.0004f;
            Assert.True(k.IsDefault);
            k.iconCfg.Value = "star";
            Assert.Equal("star", k.IconId);
            // "star" is used as given, while "disc" yields the kind's own icon id "shrine".
            k.iconCfg.Value = "disc";
            Assert.Equal("shrine", k.IconId);
        }

        [Fact]
        public void ChangesAreSavedOnlyAfterTheQuietTime()
        {
            // After MarkDirty the file still holds the old 16 at 1.4 s and holds 22 by 1.6 s, so
            // the save delay falls between the two.
            ModConfig.LocSize.Value = 22f;
            ModConfig.MarkDirty();
            G.Wait(1.4f);
            Assert.Contains("FontSize = 16", File.ReadAllText(CfgPath));
            G.Wait(0.2f);
            Assert.Contains("FontSize = 22", File.ReadAllText(CfgPath));
        }

        [Fact]
        public void UnknownIconsFallBackToTheDiamond()
        {
            // An unknown id returns the Diamond instance itself.
            Assert.Same(Icons.Diamond, Icons.Get("nothing"));
            Assert.Same(Icons.Triangle, Icons.Get("triangle"));
        }

        [Fact]
        public void MapIsInactiveInMenusPausedWithoutHudAndAfterGameOver()
        {
            // Steps a frame, then checks that the map is inactive and that the stage name is not
            // shown.
            void Inactive()
            {
                G.Frame();
                Assert.False(P.Active);
                Assert.False(Shows("1. Windswept Meadow"));
            }
            // Each blocking state is set in turn and undone before the next one: the menu scene,
            // an open pause screen, a disabled HUD and game over. The final frame shows the map
            // becomes active again.
            SceneCatalog.mostRecentSceneDef = G.Menu;
            Inactive();
            SceneCatalog.mostRecentSceneDef = G.Stage;
            var pause = new GameObject("Pause").AddComponent<PauseScreenController>();
            PauseScreenController.instancesList.Add(pause);
            Inactive();
            PauseScreenController.instancesList.Clear();
            HUD.cvHudEnable.value = false;
            Inactive();
            HUD.cvHudEnable.value = true;
            Run.instance.isGameOverServer = true;
            Inactive();
            Run.instance.isGameOverServer = false;
            G.Frame();
            Assert.True(P.Active);
        }
    }
}
