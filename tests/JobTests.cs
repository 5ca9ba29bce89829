using System.IO;
using System.Linq;
using BepInEx.Configuration;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace OmniMap.Tests
{
    /// <summary>One test a job, driven as the player drives the plugin.</summary>
    public class JobTests : GameTest
    {
        public JobTests(GameFixture f) : base(f) { }

        [Fact]
        public void StartWritesEverySettingAndLogsTheLoad()
        {
            // The fixture sends Console output to F.Log before loading the plugin, so the load
            // message and any later log lines can be searched here.
            Assert.Contains("Omni Map loaded", F.Log.ToString());
            string cfg = File.ReadAllText(CfgPath);
            foreach (var s in new[] { "General", "Debug", "Theme", "Minimap", "Location", "Terrain", "Icons", "FullMap", "Route", "Show", "Keys" })
                Assert.Contains("[" + s + "]", cfg);
            // Besides each section header, the file must hold the default full-map key as written
            // by the config library.
            Assert.Contains("full_primary = M", cfg);
        }

        [Fact]
        public void MinimapShowsTheStageAndTheObjectIcons()
        {
            Assert.True(Shows("1. Windswept Meadow"));
            Assert.Contains(ScreenTrace.Items, i => i.texture == Icons.Get("chest"));
            Assert.Contains(ScreenTrace.Items, i => i.texture == Icons.Get("teleporter"));

            // The minimap turns with the camera: turned to the right, the teleporter ahead is on the left.
            Vector2 tele = Drawn(Icons.Get("teleporter")) - Drawn(Icons.Arrow);
            G.Command("turn 90");
            Vector2 turned = Drawn(Icons.Get("teleporter")) - Drawn(Icons.Arrow);
            // Turning 90 degrees must rotate the offset from the arrow a quarter turn: a
            // teleporter at (0,-40), 40 px above the arrow, must end at (-40,0), 40 px to its
            // left, within 1 px.
            Assert.True((turned - new Vector2(tele.y, -tele.x)).magnitude < 1f);
        }

        [Fact]
        public void ScanFindsTheKindsWithTheirCostsAndSkipsHiddenAndUsed()
        {
            // Single throws unless exactly one entry has the kind, so each Sub call also checks
            // that the kind is found only once.
            string Sub(Kind k) => Scan.Objs.Single(e => e.kind == k).sub;
            Assert.Equal("$25", Sub(Kind.ChestWhite));
            Assert.Equal("$400", Sub(Kind.ChestRed));
            Assert.Equal("1 white items", Sub(Kind.Printer));
            foreach (var k in new[] { Kind.ChestGreen, Kind.Shrine, Kind.Multishop, Kind.Drone, Kind.Teleporter, Kind.Portal, Kind.Pickup })
                Assert.Contains(Scan.Objs, e => e.kind == k);
            Assert.DoesNotContain(Scan.Objs, e => e.kind == Kind.Barrel);
            Assert.Equal("Chest", Scan.Objs.Single(e => e.kind == Kind.ChestWhite).name);
            Assert.Equal("Wren", Scan.Chars.Single(e => e.kind == Kind.AllyPlayer).name);
            Assert.Single(Scan.Chars, e => e.kind == Kind.EnemyBoss);

            // This chest is a shared fixture object that Reset does not restore, so the fact sets
            // available back to true at its end.
            var chest = InstanceTracker.GetInstancesList<PurchaseInteraction>().Single(p => p.name.StartsWith("Chest1"));
            chest.available = false;
            // 0.7 s matches the reset's wait, enough for a new scan to drop the used chest.
            G.Wait(0.7f);
            Assert.DoesNotContain(Scan.Objs, e => e.kind == Kind.ChestWhite);
            chest.available = true;
        }

        [Fact]
        public void FullMapOpensZoomsPansAndCloses()
        {
            G.Key(KeyCode.M);
            Assert.True(P.Hud.FullOpen);
            Assert.True(Shows("Center"));
            Vector2 tele = Drawn(Icons.Get("teleporter")), portal = Drawn(Icons.Portal);

            // Zooming out about the cursor keeps the point under it still.
            G.Wheel(tele.x, tele.y, 3);
            G.Frame();
            Assert.True((Drawn(Icons.Get("teleporter")) - tele).magnitude < 1.5f);
            // Three wheel notches must shrink every distance by 1.36, compared at 0 decimal
            // places: a teleporter and portal 272 px apart must end 200 px apart.
            Assert.Equal((portal - tele).magnitude / 1.36f, (Drawn(Icons.Portal) - Drawn(Icons.Get("teleporter"))).magnitude, 0);

            G.Press("Center");
            G.Drag(800, 600, 900, 600);
            G.Frame();
            // A drag of 100 px to the right must move the teleporter exactly 100 px right; the
            // second Center press must bring it back within 1.5 px.
            Assert.Equal(tele.x + 100, Drawn(Icons.Get("teleporter")).x, 0);
            G.Press("Center");
            G.Frame();
            Assert.True((Drawn(Icons.Get("teleporter")) - tele).magnitude < 1.5f);

            // The settings window opened over the map keeps the wheel and the drag of its grip.
            G.Press("Settings");
            G.Wheel(500, 400, 3);
            G.Drag(939, 679, 1039, 779);
            G.Frame();
            Assert.True((Drawn(Icons.Get("teleporter")) - tele).magnitude < 1.5f);
            // The window box with its grip dragged 100 px right and down must be recorded at this
            // rect, proving the drag went to the window and not to the map.
            Assert.Contains(ScreenTrace.Items, i => i.kind == "box" && i.rect.ToString() == "(70,50 979x739)");
            G.Drag(1038, 778, 940, 680);

            G.Key(KeyCode.Escape);
            Assert.False(P.Hud.FullOpen);
        }

        [Fact]
        public void MarkersComeFromTheCrosshairTheFullMapAndPings()
        {
            G.Key(KeyCode.N);
            // The camera is 6 m up and 10 m back, pitched 15 degrees down.
            Vector3 m = Routes.Markers.Single().pos;
            Assert.Equal(0f, m.y, 3);
            // With the player at the origin, the crosshair ray meets the ground 6 / tan 15° ≈
            // 22.39 m ahead of the camera, so the marker's z is -10 + 22.39 ≈ 12.39, checked to 2
            // decimals.
            Assert.Equal(-10f + 6f / Mathf.Tan(15f * Mathf.Deg2Rad), m.z, 2);

            G.Key(KeyCode.M);
            // A click with 1 as its last argument on the open map adds a second marker on the
            // ground; the same click on its drawn pin removes it again.
            G.Click(700, 750, 1);
            Assert.Equal(2, Routes.Markers.Count);
            Assert.Equal(0f, Routes.Markers[1].pos.y, 3);
            G.Frame();
            Vector2 pin = Drawn(Icons.Pin);
            G.Click(pin.x, pin.y, 1);
            Assert.Single(Routes.Markers);
            G.Key(KeyCode.Escape);

            G.Command("ping 5 0 5");
            // A ping adds no marker while PingToMarker is off; once it is on, the ping point
            // becomes the newest marker.
            Assert.Single(Routes.Markers);
            ModConfig.PingToMarker.Value = true;
            G.Command("ping 5 0 -5");
            Assert.Equal(new Vector3(5, 0, -5), Routes.Markers.Last().pos);

            G.Key(KeyCode.B);
            Assert.Empty(Routes.Markers);
            Assert.Equal("Markers and routes cleared", Routes.Toast);
        }

        [Fact]
        public void ClickingAnObjectRoutesToItAndAgainClearsIt()
        {
            G.Key(KeyCode.M);
            Vector2 tele = Drawn(Icons.Get("teleporter"));
            G.Click(tele.x, tele.y);
            // Same checks identity: the selected route must hold the very anchor object the scan
            // found for the teleporter.
            Assert.Same(Scan.Tele.anchor, Routes.Selected.anchor);
            G.Wait(0.7f);
            // After 0.7 s the route to the selection must be built and valid; a second click on
            // the same icon clears it.
            Assert.True(Routes.Active["selected"].valid);
            G.Click(tele.x, tele.y);
            Assert.Null(Routes.Selected);
            Assert.Equal("Route cleared", Routes.Toast);
        }

        [Fact]
        public void AutoRouteFollowsTheGroundGraphOrFallsBackToAStraightLine()
        {
            ModConfig.PathAuto.Value = 1;
            G.Frame();
            Route r = Routes.Active["auto"];
            Assert.True(r.graphPath);
            // Auto target 1 must be reached over the ground graph, so the route passes the graph
            // point (15,0,45).
            Assert.Contains(new Vector3(15, 0, 45), r.pts);

            // The portal's ledge is not linked into the graph.
            ModConfig.PathAuto.Value = 5;
            G.Frame();
            r = Routes.Active["auto"];
            Assert.False(r.graphPath);
            // With no graph link the route is only the player at the origin and the target point,
            // two points long.
            Assert.Equal(new[] { Vector3.zero, new Vector3(-40, 0, -20) }, r.pts);
        }

        [Fact]
        public void WorldOverlayDrawsMarkersInFrontOfTheCamera()
        {
            Routes.AddMarker(new Vector3(0, 0, 20));
            G.Frame();
            Assert.True(Shows("20 m"));
            // A gl item in this gold with alpha 0.9 stands for the drawn marker line; the next
            // block checks that no such item is left once both world overlays are off.
            Assert.Contains(ScreenTrace.Items, i => i.kind == "gl" && i.color == new Color(1f, 0.8235294f, 0.1215686f, 0.9f));
            Route r = Routes.Active["marker"];
            // The route label must show its length rounded to whole metres after two spaces.
            Assert.True(Shows(r.label + "  " + Mathf.RoundToInt(r.length) + " m"));

            ModConfig.MarkerWorld.Value = false; ModConfig.PathWorld.Value = false;
            G.Frame();
            Assert.False(Shows("20 m"));
            Assert.DoesNotContain(ScreenTrace.Items, i => i.kind == "gl" && i.color.a == 0.9f);

            ModConfig.MarkerWorld.Value = true;
            Routes.ClearAll();
            Routes.AddMarker(new Vector3(0, 0, -30));
            G.Frame();
            // Reset turns the camera to 0, facing +z, so a marker 30 m behind the player must get
            // no distance label.
            Assert.False(Shows("30 m"));
        }

        [Fact]
        public void SettingsWindowChangesAndSavesSettingsAndResetsAll()
        {
            G.Key(KeyCode.F7);
            Assert.True(P.Settings.Open);
            Assert.True(Shows("Route & markers"));
            G.Press("Show minimap");
            G.Press("Square");
            Assert.False(ModConfig.MiniVisible.Value);
            Assert.Equal(0, ModConfig.MiniShape.Value);
            G.Wait(1f);
            // One second after the changes the file still holds the old shape; after 1.6 s in all
            // it holds the new one, so saving waits for a quiet time.
            Assert.Contains("Shape = 1", File.ReadAllText(CfgPath));
            G.Wait(0.6f);
            Assert.Contains("Shape = 0", File.ReadAllText(CfgPath));

            // A custom colour moved with its slider is saved after the quiet time too.
            G.Press("Settings");
            G.Press("Custom color");
            G.Wait(1.6f);
            // The draw right after the "R" label is the red slider; clicking its left edge sets
            // red to zero, which the saved hex must show as 00.
            Rect red = ScreenTrace.Items[ScreenTrace.Items.FindIndex(i => i.text == "R") + 1].rect;
            G.Click(red.x, red.center.y);
            G.Wait(1.6f);
            Assert.Contains("AccentHex = 009EF2", File.ReadAllText(CfgPath));

            ModConfig.DebugCmds.Value = true;
            G.Press("Settings");
            Assert.True(G.Press("Reset ALL Omni Map settings"));
            Assert.True(ModConfig.MiniVisible.Value);
            Assert.Equal(1, ModConfig.MiniShape.Value);
            // Reset ALL must return MiniVisible and MiniShape to their defaults yet leave
            // DebugCmds on.
            Assert.True(ModConfig.DebugCmds.Value);
            Assert.True(Shows("All settings were reset."));
        }

        [Fact]
        public void HotkeysAreRecapturedWithConflictsConfirmedOrCancelled()
        {
            G.Key(KeyCode.F7);
            G.Press("Settings");
            G.Press("M");
            G.Key(KeyCode.K);
            // Pressing the button showing M waits for a key; K then becomes the primary key of
            // action 1 and opens and closes the full map.
            Assert.Equal(KeyCode.K, Binds.All[1].Get(0));
            G.Key(KeyCode.K);
            Assert.True(P.Hud.FullOpen);
            G.Key(KeyCode.K);

            // B already clears the markers: replacing takes it from there.
            G.Press("N");
            G.Key(KeyCode.B);
            Assert.Contains("Mod: Clear markers and routes", Binds.Pending.holders);
            G.Press("Yes, replace");
            Assert.Equal(KeyCode.B, Binds.All[2].Get(0));
            // Confirming the replace must take B from action 3, leaving it no key.
            Assert.Equal(KeyCode.None, Binds.All[3].Get(0));

            // E is the game's Interact: Cancel keeps everything.
            G.Press("-");
            G.Key(KeyCode.E);
            Assert.True(Binds.Pending.gameConflict);
            Assert.Contains("Game: Interact", Binds.Pending.holders);
            G.Press("Cancel");
            Assert.Null(Binds.Pending);
            // Cancel must clear the pending conflict and leave action 0's second slot empty.
            Assert.Equal(KeyCode.None, Binds.All[0].Get(1));

            G.Press("B");
            G.Key(KeyCode.Escape);
            Assert.Equal(-1, Binds.WaitAction);
            // Escape while a key is awaited ends the capture without binding Escape, and action 2
            // keeps B.
            Assert.Equal(KeyCode.B, Binds.All[2].Get(0));

            // While a chat field has focus only the settings key works.
            G.EventSystem.currentSelectedGameObject = new GameObject("Chat");
            // The focused object carries an InputField, which is what counts as a chat field here.
            G.EventSystem.currentSelectedGameObject.AddComponent<UnityEngine.UI.InputField>();
            G.Key(KeyCode.K);
            Assert.False(P.Hud.FullOpen);
            G.Key(KeyCode.F7);
            // F7 still works while the field has focus: it closes the settings window opened at
            // the start of the fact.
            Assert.False(P.Settings.Open);
        }

        [Fact]
        public void LanguagesSwitchTheTexts()
        {
            G.Key(KeyCode.F7);
            G.Press("UA");
            Assert.True(Shows("Налаштування"));
            G.Press("RU");
            Assert.True(Shows("Настройки"));
            G.Press("EN");
            G.Press("Settings");
            G.Press("Deutsch");
            G.Frame();
            Assert.True(Shows("Einstellungen"));
            Assert.DoesNotContain(Path.Combine("lang", "de.json"), F.Log.ToString());

            G.Press("Sprache des Spiels verwenden");
            Language.currentLanguageName = "klingon";
            G.Frame();
            Assert.Equal(0, Localizer.Lang);
            // A game language the plugin does not know must fall back to index 0 and English
            // texts.
            Assert.True(Shows("Settings"));
        }

        [Fact]
        public void ThemeSetsTheAccent()
        {
            G.Key(KeyCode.F7);
            G.Press("Settings");
            G.Press("Emerald");
            Assert.Equal(2, ModConfig.ThemeAccent.Value);
            G.Frame();
            Assert.Equal(OverlayUi.presetAccent[2], OverlayUi.cAccent);

            ModConfig.ThemeAccent.Value = 7;
            G.Frame();
            Color was = OverlayUi.cAccent;
            G.Wait(1f);
            // Accent 7 must change the colour over time, so the accent one second later differs.
            Assert.NotEqual(was, OverlayUi.cAccent);

            ModConfig.ThemeAccent.Value = 8;
            G.Frame();
            Assert.Equal(OverlayUi.gradA[0], OverlayUi.cAccent);
            // Pixel column 63 of the gradient texture must hold the second gradient colour;
            // comparing as Color32 ignores rounding below one byte.
            Assert.Equal((Color32)OverlayUi.gradB[0], (Color32)OverlayUi.tGrad.GetPixel(63, 0));

            ModConfig.ThemeAccent.Value = 11;
            ModConfig.AccentHex.Value = "112233";
            G.Frame();
            Assert.Equal("112233", ModConfig.ToHex(OverlayUi.cAccent));

            ModConfig.ThemeAccent.Value = 99;
            G.Frame();
            // An accent number out of range must give the first preset.
            Assert.Equal(OverlayUi.presetAccent[0], OverlayUi.cAccent);
        }

        [Fact]
        public void SettingsPersistAcrossARestart()
        {
            ModConfig.MiniRange.Value = 99f;
            ModConfig.MarkDirty();
            // MarkDirty starts the quiet time; after 1.6 s the file is saved, and a fresh
            // ConfigFile must return 99 instead of its default 60.
            G.Wait(1.6f);
            var again = new ConfigFile(CfgPath, false);
            Assert.Equal(99f, again.Bind("Minimap", "Range", 60f, "").Value);
            Assert.Equal(KeyCode.F7, again.Bind("Keys", "settings_primary", KeyCode.None, "").Value);
        }

        [Fact]
        public void FullMapTakesTheCursorOnceAndBlocksOnlyEnabledMaps()
        {
            var maps = G.InputPlayer.controllers.maps.maps;
            int count = G.EventSystem.cursorOpenerCount;
            G.Key(KeyCode.M);
            G.Frame();
            Assert.Equal(count + 1, G.EventSystem.cursorOpenerCount);
            Assert.All(maps, m => Assert.False(m.enabled));
            G.Key(KeyCode.Escape);
            Assert.Equal(count, G.EventSystem.cursorOpenerCount);
            Assert.True(maps[0].enabled);
            // After closing, map 1 must still be disabled: closing does not switch back on a map
            // the full map did not switch off.
            Assert.False(maps[1].enabled);
        }

        [Fact]
        public void CommandFileRunsItsCommands()
        {
            ModConfig.DebugCmds.Value = true;
            string dir = BepInEx.Paths.BepInExRootPath;
            File.WriteAllLines(Path.Combine(dir, "omnimap_cmd.txt"), new[] { "markerahead 20", "cfg Minimap Range 80", "wait 2", "info" });
            G.Wait(1.1f);
            // After 1.1 s the file must be consumed and its first two commands run; "wait 2" holds
            // back "info", so its dump appears only once 2 more seconds have passed, 3.1 s in all.
            Assert.False(File.Exists(Path.Combine(dir, "omnimap_cmd.txt")));
            Assert.Equal(new Vector3(0, 0, 20), Routes.Markers.Single().pos);
            Assert.Equal(80f, ModConfig.MiniRange.Value);
            string info = Path.Combine(dir, "omnimap_dump", "info_meadow.txt");
            Assert.False(File.Exists(info));
            G.Wait(2f);
            Assert.Contains("scene=meadow", File.ReadAllText(info));
        }
    }
}
