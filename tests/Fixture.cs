using System;
using System.IO;
using System.Linq;
using Example;
using OmniMap;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OmniMap.Tests
{
    /// <summary>
    /// One stand-in game with one plugin for all tests: a second Awake would register every
    /// setting and hotkey twice.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public readonly Game Game;
        public readonly StringWriter Log = new StringWriter();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "omnimap-tests-" + Guid.NewGuid().ToString("N"));

        public GameFixture()
        {
            System.Console.SetOut(Log);
            Game = new Game(Folder);
            Game.LoadPlugins(typeof(Plugin).Assembly);
            Game.Frame();
        }

        public void Dispose()
        {
            Game.Quit();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>Puts the game and the plugin back to their start before and after each test.</summary>
    [Collection("game")]
    public abstract class GameTest : IDisposable
    {
        protected readonly GameFixture F;
        protected Game G => F.Game;
        protected static Plugin P => Plugin.Instance;
        protected string CfgPath => Path.Combine(F.Folder, "BepInEx", "config", "user.omni.map.cfg");

        protected GameTest(GameFixture f) { F = f; Reset(); }
        public void Dispose() { Reset(); }

        void Reset()
        {
            foreach (var d in ModConfig.File.Keys.ToList()) ModConfig.File[d].BoxedValue = ModConfig.File[d].DefaultValue;
            Binds.WaitAction = -1; Binds.Pending = null;
            P.Hud.FullOpen = false; P.Settings.Open = false; P.Settings.SetTab(0);
            SceneCatalog.mostRecentSceneDef = G.Stage;
            Language.currentLanguageName = "en";
            G.EventSystem.currentSelectedGameObject = null;
            G.Player.transform.position = Vector3.zero;
            G.MoveMouse(1900, 1060);
            G.Turn(0);
            Routes.ClearAll();
            Routes.Toast = "";
            G.Wait(0.7f);
        }

        protected static bool Shows(string text) { return ScreenTrace.Items.Any(i => i.text == text); }

        /// <summary>The centre of the last draw of this texture on the screen.</summary>
        protected static Vector2 Drawn(Texture t) { return ScreenTrace.Items.Last(i => i.texture == t).rect.center; }
    }
}
