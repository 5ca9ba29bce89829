/*
 * Runs debug commands that are read from a text file in the BepInEx root folder, which is checked
 * at most once per second while the DebugCmds setting is on. Poll moves the file's trimmed,
 * non-empty lines into a queue and runs at most one line per call through Exec. Commands that span
 * several frames, "startrun" and "perf", set the shared pending step, and Step advances that step
 * on each later call until it clears. No queued line runs while a step is pending. The "wait"
 * command blocks the queue until a given time. The dump commands write their output into the
 * omnimap_dump folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace OmniMap
{
    public static class DebugCmd
    {
        /// <summary>
        /// Lines waiting to run, in file order, already trimmed. Only one is removed per Poll call.
        /// </summary>
        static readonly Queue<string> queue = new Queue<string>();

        /// <summary>
        /// waitUntil is set by "wait" and is checked only when no step is pending. nextPoll limits
        /// file checks to one per second of unscaled time.
        /// </summary>
        static float waitUntil, nextPoll;

        /// <summary>
        /// Name of the current multi-call step: "startrun1", "startrun2", "perf1" or "perf2", or
        /// null when idle. While it is non-null, Poll only calls Step.
        /// </summary>
        static string pending;
        /// <summary>
        /// pendingSince is when the current step began. perfSum and perfN add up frame times and
        /// count frames. perfOn keeps the map-on average so the map-off pass can report the
        /// difference.
        /// </summary>
        static float pendingSince, perfSum, perfOn;
        /// <summary>
        /// Frame settings saved by "perf" and restored when "perf2" ends.
        /// </summary>
        static int perfVsync, perfFps, perfN;
        static bool perfEnabled;

        /// <summary>
        /// Output folder for screenshots and dumps. Each writer creates it first, so it need not
        /// exist beforehand.
        /// </summary>
        static string Dir {
            get {
                return System.IO.Path.Combine(BepInEx.Paths.BepInExRootPath, "omnimap_dump");
            }
        }

        public static void Poll()
        {
            if (!ModConfig.DebugCmds.Value) return;
            // Unscaled time keeps polling, waits and step timers running when the game's time
            // scale is changed or paused.
            float t = Time.unscaledTime;
            if (t >= nextPoll) {
                nextPoll = t + 1f;
                try {
                    var f = System.IO.Path.Combine(BepInEx.Paths.BepInExRootPath, "omnimap_cmd.txt");
                    if (System.IO.File.Exists(f)) {
                        var ls = System.IO.File.ReadAllLines(f);
                        // The file is deleted before its lines are queued, so the same commands
                        // are queued once. Any IO error, such as the file still being written or
                        // held open, is swallowed and the whole file retried a second later.
                        System.IO.File.Delete(f);
                        foreach (var l in ls) if (l.Trim().Length > 0) queue.Enqueue(l.Trim());
                    }
                } catch {}
            }
            // A pending step takes priority over the queue, so a "wait" placed after "startrun"
            // only starts counting once the run has been started.
            if (pending != null) {
                Step(t);
                return;
            }
            if (t < waitUntil) return;
            if (queue.Count == 0) return;
            var line = queue.Dequeue();
            // A missing token, a number that fails to parse, or a failing game call throws here.
            // The exception is logged, and that line is dropped rather than retried.
            try {
                Exec(line, t);
            } catch (Exception e) {
                Plugin.Log.LogError("cmd: " + e);
            }
        }

        /// <summary>
        /// Splitting on single spaces with StringSplitOptions.None turns a double space into an
        /// empty token. For example, "wait  2" gives toks[1] = "", float.Parse throws, and Poll
        /// logs the error. Only the command word is lower-cased; arguments keep their case.
        /// </summary>
        static void Exec(string line, float now)
        {
            var toks = line.Split(new[] { ' ' }, StringSplitOptions.None);
            var cmd = toks[0].ToLowerInvariant();
            Plugin.Log.LogInfo("[cmd] " + line);
            switch (cmd) {
                case "wait":
                    // The argument is in seconds. Example: at t = 10, "wait 2.5" sets waitUntil =
                    // 12.5, so the next line is taken on the first call where t >= 12.5.
                    waitUntil = now + float.Parse(toks[1]);
                    break;
                case "startrun":
                    // Sets the game mode and opens a host lobby, then leaves the rest to Step,
                    // which waits for the pregame lobby before starting the run.
                    RoR2.Console.instance.SubmitCmd(null, "gamemode ClassicRun", false);
                    RoR2.Console.instance.SubmitCmd(null, "host 0", false);
                    pending = "startrun1"; pendingSince = now;
                    break;
                case "console":
                    // Substring(8) drops the 7 letters of "console" and the space after them,
                    // keeping the rest as typed. "console give_item X" sends "give_item X". A bare
                    // "console" throws and is logged.
                    RoR2.Console.instance.SubmitCmd(null, line.Substring(8), false);
                    break;
                case "shot":
                    Directory.CreateDirectory(Dir);
                    // The file is named after the second token, or "shot" if there is none, so
                    // repeating a name writes to the same path.
                    ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(Dir, (toks.Length > 1 ? toks[1] : "shot") + ".png"));
                    break;
                case "dumpicons":
                    DumpIcons();
                    break;
                case "dumpmap":
                    DumpMap();
                    break;
                case "tune":
                    Tune(toks.Length > 1 ? toks[1] : "t");
                    break;
                case "probe":
                    Probe();
                    break;
                case "expand":
                    // Enum.Parse matches Kind names case-sensitively. An unknown name throws and
                    // is logged.
                    Plugin.Instance.Settings.Expand((Kind)Enum.Parse(typeof(Kind), toks[1]));
                    break;
                case "lang": {
                    // An unknown language code is ignored without a warning.
                    int i = Array.IndexOf(Localizer.Codes, toks[1]);
                    if (i >= 0) Localizer.Set(i);
                    break;
                }
                case "rclick":
                    // Screen position given as "rclick x y".
                    Plugin.Instance.Hud.DebugClick(true, new Vector2(float.Parse(toks[1]), float.Parse(toks[2])), false);
                    break;
                case "lclicktele":
                    Plugin.Instance.Hud.DebugClick(false, Vector2.zero, true);
                    break;
                case "rclicktele":
                    Plugin.Instance.Hud.DebugClick(true, Vector2.zero, true);
                    break;
                case "names":
                    DumpNames();
                    break;
                case "full":
                    Plugin.Instance.Hud.ToggleFull();
                    break;
                case "settings":
                    Plugin.Instance.Settings.Toggle();
                    break;
                case "tab":
                    SettingsTab(int.Parse(toks[1]));
                    break;
                case "info":
                    Info();
                    break;
                case "markerahead": {
                    var hud = Plugin.Instance.Hud;
                    // Defaults are a distance of 40 and a yaw offset of 0, and the offset is added
                    // to the camera yaw. Example: with CamYaw = 90, "markerahead 20" gives dir =
                    // (1,0,0), so the point is 20 units along +x from the player. GroundAt is also
                    // given a height 30 above the player.
                    float fwd = toks.Length > 1 ? float.Parse(toks[1]) : 40f;
                    float yaw = (toks.Length > 2 ? float.Parse(toks[2]) : 0f) + hud.CamYaw;
                    var dir = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
                    Routes.AddMarker(Routes.GroundAt(hud.MePos + dir * fwd, hud.MePos.y + 30f));
                    break;
                }
                case "stage": {
                    var sd = RoR2.SceneCatalog.GetSceneDefFromSceneName(toks[1]);
                    // Advances only when the scene name is known to SceneCatalog and a run exists.
                    // Otherwise it logs a warning.
                    if (sd != null && RoR2.Run.instance != null) RoR2.Run.instance.AdvanceStage(sd);
                    else Plugin.Log.LogWarning("stage: not found " + toks[1]);
                    break;
                }
                case "auto":
                    ModConfig.PathAuto.Value = int.Parse(toks[1]);
                    break;
                case "selecttele":
                    Routes.Selected = Scan.Tele;
                    break;
                case "range":
                    ModConfig.MiniRange.Value = float.Parse(toks[1]);
                    break;
                case "tpmark":
                    TeleportToMarker();
                    break;
                case "clearmarks":
                    Routes.ClearAll();
                    break;
                case "cfg":
                    // Sets a BepInEx entry by section and key from its serialized text. Only
                    // toks[3] is used, so the value cannot contain spaces.
                    ModConfig.File[new BepInEx.Configuration.ConfigDefinition(toks[1], toks[2])].SetSerializedValue(toks[3]);
                    break;
                case "perf":
                    // Turning off vsync and allowing up to 1000 fps makes frame time reflect
                    // rendering work instead of the display cap. The old values are saved so Step
                    // can restore them.
                    perfVsync = QualitySettings.vSyncCount;
                    perfFps = Application.targetFrameRate;
                    // The map's own setting is saved too, and the map is on for the ON pass.
                    perfEnabled = ModConfig.Enabled.Value;
                    ModConfig.Enabled.Value = true;
                    QualitySettings.vSyncCount = 0;
                    Application.targetFrameRate = 1000;
                    perfSum = 0;
                    perfN = 0;
                    pending = "perf1";
                    pendingSince = now;
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Plugin.Log.LogWarning("unknown cmd " + cmd);
                    break;
            }
        }

        /// <summary>
        /// Places the player 1.5 units above the active marker. It does nothing if there is no
        /// marker, no player, or no character motor.
        /// </summary>
        static void TeleportToMarker()
        {
            var m = Routes.ActiveMarker;
            var me = Plugin.Instance.Hud.Me;
            if (m == null || me == null) return;
            var motor = me.characterMotor;
            if (motor != null) motor.Motor.SetPosition(m.pos + Vector3.up * 1.5f, true);
        }

        static void SettingsTab(int t)
        {
            // "tab" is a private instance field of SettingsUI and is set by reflection. If the
            // field were not found, f would be null, the call would throw, and Poll would log the
            // error.
            var f = typeof(SettingsUI).GetField("tab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            f.SetValue(Plugin.Instance.Settings, t);
        }

        /// <summary>
        /// Called once per Poll while pending is set, so each call samples exactly one frame.
        /// </summary>
        static void Step(float now)
        {
            if (pending == "perf1" || pending == "perf2") {
                // The first second of each perf pass is skipped so the frame rate can settle after
                // the settings change.
                if (now - pendingSince < 1f) return;
                perfSum += Time.unscaledDeltaTime;
                perfN++;
                // Samples cover roughly seconds 1 to 7. Example: perfSum = 6.0 s over perfN = 600
                // frames gives avg = 10 ms, reported as 100 fps. Mathf.Max keeps the division
                // defined if no frames were counted.
                if (now - pendingSince > 7f) {
                    float avg = perfSum / Mathf.Max(1, perfN) * 1000f;
                    if (pending == "perf1") {
                        perfOn = avg;
                        Plugin.Log.LogInfo("[perf] map ON: " + avg.ToString("0.00") + " ms/frame (" + (1000f / avg).ToString("0") + " fps)");
                        // The map-on result is kept in perfOn. The map is then switched off, and
                        // the counters and timer restart for the map-off pass.
                        ModConfig.Enabled.Value = false;
                        perfSum = 0; perfN = 0; pending = "perf2"; pendingSince = now;
                    } else {
                        // Cost is the on average minus the off average. For example, 10.00 ms on
                        // and 9.20 ms off reports a cost of 0.80 ms.
                        Plugin.Log.LogInfo("[perf] map OFF: " + avg.ToString("0.00") + " ms/frame (" + (1000f / avg).ToString("0") + " fps); cost = " + (perfOn - avg).ToString("0.00") + " ms");
                        ModConfig.Enabled.Value = perfEnabled;
                        QualitySettings.vSyncCount = perfVsync;
                        Application.targetFrameRate = perfFps;
                        pending = null;
                    }
                }
                return;
            }
            if (pending == "startrun1") {
                // Both the lobby controller must exist and 3 s must have passed. If the lobby
                // never appears, the 60 s limit drops the command and logs a warning.
                if (RoR2.PreGameController.instance != null && now - pendingSince > 3f) {
                    pending = "startrun2"; pendingSince = now;
                } else if (now - pendingSince > 60f) {
                    pending = null;
                    Plugin.Log.LogWarning("startrun: lobby timeout");
                }
                return;
            }
            // After a further 2 s in the lobby, the run is started and the step clears.
            if (pending == "startrun2" && now - pendingSince > 2f) {
                RoR2.Console.instance.SubmitCmd(null, "pregame_start_run", false);
                pending = null;
            }
        }

        static void Info()
        {
            var sb = new System.Text.StringBuilder();
            var hud = Plugin.Instance.Hud;
            // "?" stands in when no scene has been recorded yet.
            sb.AppendLine("scene=" + (RoR2.SceneCatalog.mostRecentSceneDef != null ? RoR2.SceneCatalog.mostRecentSceneDef.cachedName : "?"));
            sb.AppendLine("have=" + hud.HaveMe + " pos=" + hud.MePos + " camYaw=" + hud.CamYaw);
            sb.AppendLine("chars=" + Scan.Chars.Count + " objs=" + Scan.Objs.Count + " tele=" + (Scan.Tele != null));
            sb.AppendLine("camErr=" + hud.Cam.LastError);
            sb.AppendLine("routes=" + Routes.Active.Count);
            foreach (var kv in Routes.Active) sb.AppendLine("  " + kv.Key + " pts=" + kv.Value.pts.Count + " graph=" + kv.Value.graphPath + " len=" + kv.Value.length);
            Directory.CreateDirectory(Dir);
            // The file name uses the scene name, or "x" when there is none, so a repeat on the
            // same scene overwrites the earlier file.
            File.WriteAllText(Path.Combine(Dir, "info_" + (RoR2.SceneCatalog.mostRecentSceneDef != null ? RoR2.SceneCatalog.mostRecentSceneDef.cachedName : "x") + ".txt"), sb.ToString());
        }

        static void DumpNames()
        {
            Directory.CreateDirectory(Dir);
            // The names are copied into a new list before sorting, so Scan.SeenNames itself is not
            // reordered.
            var l = new List<string>(Scan.SeenNames);
            l.Sort();
            File.WriteAllLines(Path.Combine(Dir, "names.txt"), l.ToArray());
        }

        static void DumpIcons()
        {
            Directory.CreateDirectory(Dir);
            foreach (var k in Icons.GameKeys) {
                var t = Icons.Get(k.Key);
                Icons.SavePng(t, Path.Combine(Dir, "icon_" + k.Key + ".png"));
                // The texture format is known only when the icon is a Texture2D; otherwise "?" is
                // logged.
                Plugin.Log.LogInfo("icon " + k.Key + " game=" + Icons.IsGame(k.Key) + " " + t.width + "x" + t.height + " fmt=" + (t is Texture2D t2d ? t2d.format.ToString() : "?"));
            }
            Plugin.Log.LogInfo("shaders: " + GraphicsHelper.ShaderReport);
        }

        /// <summary>
        /// Writes probe.txt with the terrains, the enabled world-layer renderers, what lies below
        /// the player, a count of nearby renderers per layer, and the camera masks. It does nothing
        /// without a player.
        /// </summary>
        static void Probe()
        {
            var hud = Plugin.Instance.Hud;
            if (!hud.HaveMe) return;
            Directory.CreateDirectory(Dir);
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("player " + hud.MePos);

            var terrains = Terrain.activeTerrains;
            sb.AppendLine("terrains=" + terrains.Length);
            foreach (var t in terrains)
                sb.AppendLine("   terrain " + t.name + " layer=" + LayerMask.LayerToName(t.gameObject.layer) + " draw=" + t.drawHeightmap + " enabled=" + t.enabled + " pos=" + t.transform.position + " size=" + t.terrainData.size + " mat=" + (t.materialTemplate != null ? t.materialTemplate.shader.name : "default"));

            foreach (var r in UnityEngine.Object.FindObjectsOfType<Renderer>()) {
                // Only enabled renderers on the world layer are listed as WORLD.
                if (r.gameObject.layer != RoR2.LayerIndex.world.intVal || !r.enabled) continue;
                string sh = "";
                foreach (var m in r.sharedMaterials) if (m != null && m.shader != null) sh += m.shader.name + "; ";
                sb.AppendLine("   WORLD " + Hier(r.gameObject) + " b=" + r.bounds.center + " sz=" + r.bounds.size + " cast=" + r.shadowCastingMode + " sh=" + sh);
            }

            // Raycast straight down and record exactly what is there
            Vector3 o = hud.MePos + Vector3.up * 2f;
            if (Physics.Raycast(o, Vector3.down, out var hit, 50f, RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) {
                var hc = hit.collider.gameObject;
                sb.AppendLine("ground hit: " + Hier(hc) + " layer=" + LayerMask.LayerToName(hc.layer) + "(" + hc.layer + ") at y=" + hit.point.y);
                foreach (var r in hc.GetComponentsInChildren<Renderer>()) {
                    string sh = "";
                    foreach (var m in r.sharedMaterials) if (m != null && m.shader != null) sh += m.shader.name + "; ";
                    sb.AppendLine("   renderer " + r.name + " layer=" + LayerMask.LayerToName(r.gameObject.layer) + " shaders=" + sh);
                }
            } else sb.AppendLine("no ground hit");

            // Count renderers in the world within 60 m by layer
            var byLayer = new Dictionary<string, int>();
            foreach (var r in UnityEngine.Object.FindObjectsOfType<Renderer>()) {
                if (!r.enabled || !r.gameObject.activeInHierarchy) continue;
                // Compares squared distance with 60² = 3600. Only the bounds center is tested, so
                // a large renderer whose center is farther than 60 units is left out even if it
                // reaches the player.
                if ((r.bounds.center - hud.MePos).sqrMagnitude > 60f * 60f) continue;
                string key = LayerMask.LayerToName(r.gameObject.layer) + "(" + r.gameObject.layer + ")";
                int n;
                // When the key is new, TryGetValue leaves n at 0, so the first hit stores 1.
                byLayer.TryGetValue(key, out n);
                byLayer[key] = n + 1;
            }
            sb.AppendLine("renderers within 60m by layer:");
            foreach (var kv in byLayer) sb.AppendLine("   " + kv.Key + " = " + kv.Value);

            sb.AppendLine("mask mode1=" + MapCam.ComputeMask(1) + " mode2=" + MapCam.ComputeMask(2));
            // Lists each of Unity's 32 layers that has a name. Unnamed layers return an empty
            // string and are skipped.
            for (int i = 0; i < 32; i++) {
                string n = LayerMask.LayerToName(i);
                if (n.Length > 0) sb.AppendLine("   layer " + i + " = " + n);
            }

            File.WriteAllText(Path.Combine(Dir, "probe.txt"), sb.ToString());
        }

        /// <summary>
        /// Builds a path from the object name plus up to 6 ancestors. For example, Rock under A/B
        /// gives "A/B/Rock". A deeper object loses its topmost ancestors.
        /// </summary>
        static string Hier(GameObject go)
        {
            string s = go.name;
            var p = go.transform.parent;
            int d = 0;
            while (p != null && d++ < 6) { s = p.name + "/" + s; p = p.parent; }
            return s;
        }

        /// <summary>
        /// Renders the minimap eight times using the mask for mode 1, north-up (yaw 0) with range
        /// 70. Each render uses one row of ambient, light and lift overrides and is saved as
        /// tune_&lt;tag&gt;_&lt;i&gt;.png. After the loop all three overrides are set back to -1;
        /// the mask keeps the mode 1 value.
        /// </summary>
        static void Tune(string tag)
        {
            var hud = Plugin.Instance.Hud;
            if (!hud.HaveMe) return;
            Directory.CreateDirectory(Dir);
            var props = new[] { new Vector4(0.5f, 0.6f, 0f, 0f), new Vector4(0.6f, 0.9f, 0f, 0f), new Vector4(0.8f, 0.8f, 0f, 0f), new Vector4(0.6f, 1.2f, 0f, 0f),
                new Vector4(1f, 0.6f, 0f, 0f), new Vector4(0.4f, 1f, 0.03f, 0f), new Vector4(0.8f, 1.2f, 0f, 0f), new Vector4(1.2f, 1.0f, 0f, 0f) };
            hud.Cam.Mask = MapCam.ComputeMask(1);
            for (int i = 0; i < props.Length; i++) {
                hud.Cam.OvAmb = props[i].x; hud.Cam.OvLight = props[i].y; hud.Cam.OvLift = props[i].z;
                var shot = hud.Cam.GetMini();
                // The last argument passes CutDown and CutUp added together.
                hud.Cam.Render(shot, hud.MePos, 0f, 70f, ModConfig.CutUp.Value, ModConfig.CutDown.Value + ModConfig.CutUp.Value);
                Icons.SavePng(shot, Path.Combine(Dir, "tune_" + tag + "_" + i + ".png"));
            }
            hud.Cam.OvAmb = hud.Cam.OvLight = hud.Cam.OvLift = -1f;
        }

        /// <summary>
        /// Saves the minimap for masks 0, 1 and 2 at the current yaw and range, then a wider
        /// north-up render using the configured terrain-layer mask. It logs the camera's last error
        /// at the end. The mask is left at the terrain-layer value.
        /// </summary>
        static void DumpMap()
        {
            var hud = Plugin.Instance.Hud;
            if (!hud.HaveMe) {
                Plugin.Log.LogWarning("dumpmap: no player");
                return;
            }
            Directory.CreateDirectory(Dir);
            // The loop is inclusive, so it writes exactly three files, map_mode0 to map_mode2.
            for (int m = 0; m <= 2; m++) {
                hud.Cam.Mask = MapCam.ComputeMask(m);
                var shot = hud.Cam.GetMini();
                hud.Cam.Render(shot, hud.MePos, hud.CamYaw, ModConfig.MiniRange.Value, ModConfig.CutUp.Value, ModConfig.CutDown.Value + ModConfig.CutUp.Value);
                Icons.SavePng(shot, Path.Combine(Dir, "map_mode" + m + ".png"));
            }
            hud.Cam.Mask = MapCam.ComputeMask(ModConfig.TerrainLayers.Value);
            var wide = hud.Cam.GetMini();
            // The wide view uses fixed values (range 140, then 200 and 400) instead of the
            // configured range and cut settings.
            hud.Cam.Render(wide, hud.MePos, 0f, 140f, 200f, 400f);
            Icons.SavePng(wide, Path.Combine(Dir, "map_wide.png"));
            Plugin.Log.LogInfo("dumpmap done, err=" + hud.Cam.LastError);
        }
    }
}
