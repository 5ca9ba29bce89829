/*
 * Draws the local player's minimap and full-screen map and handles mouse input on both. TickRender
 * renders terrain textures at a rate capped by ModConfig.TerrainFps and caches one View per map.
 * OnGUI then draws from the cached view, or from a fallback view built from current state,
 * layering terrain or a plain backplate, rings, the view cone, entities, markers, routes and text.
 * Input handlers clear miniValid or fullValid so the next tick re-renders. While the full map is
 * drawn, DrawContent rebuilds the hit list that later clicks are tested against. Both passes do
 * nothing until HaveMe is true.
 */
using System.Collections.Generic;
using UnityEngine;
using RoR2;

namespace OmniMap {
public class Hud {
    /// <summary>
    /// Player state set from outside: HaveMe gates rendering and drawing, MePos is the world point
    /// both maps follow, and CamYaw turns the rotating minimap, the view cone and the player arrow.
    /// </summary>
    public bool FullOpen, HaveMe; public Vector3 MePos; public float CamYaw, AimYaw;
    public CharacterBody Me;
    public Camera MainCam;
    /// <summary>
    /// Terrain cameras and their render textures; the layer mask is reassigned on every TickRender
    /// so a changed TerrainLayers setting takes effect on the next render.
    /// </summary>
    public MapCam Cam = new MapCam();
    /// <summary>
    /// Last minimap rect used in drawing, kept so DrawToast can place its text under the minimap.
    /// </summary>
    public Rect MiniRect;
    public bool EditingLayout;
    /// <summary>
    /// fullCenter and fullHalfH are the full map's world center and half-height in meters. While
    /// fullFollow is true, the center snaps to MePos each tick; panning or zooming clears it.
    /// dragging, moved and downPos tell a click apart from a pan.
    /// </summary>
    Vector3 fullCenter; float fullHalfH = 130f; Rect fullRect; bool dragging, fullFollow = true, moved;
    Vector2 downPos;
    /// <summary>
    /// Screen-space click targets, filled only while the full map is drawn and cleared at the start
    /// of each such DrawContent, so clicks hit icons where they were last painted.
    /// </summary>
    readonly List<Hit> hits = new List<Hit>();
    /// <summary>
    /// Scratch list of segment endpoint pairs shared by the rings, grid, teleporter circle and
    /// routes; every user clears it before filling it.
    /// </summary>
    readonly List<Vector2> segs = new List<Vector2>();
    MapEntity hoverEnt; Marker hoverMarker;
    /// <summary>
    /// Cached views from the last terrain render. A false valid flag makes TickRender render again
    /// at once, whatever the timer says.
    /// </summary>
    View miniView, fullView; bool miniValid, fullValid;
    /// <summary>
    /// Unscaled times at which each map may next be re-rendered.
    /// </summary>
    float nextMini, nextFull;
    /// <summary>
    /// Height of the location block when it sits below the minimap this frame; DrawToast adds it so
    /// the toast moves down out of its way.
    /// </summary>
    float labelBlockH;
    /// <summary>
    /// UI scale relative to a 1080-pixel-tall screen; a 1440-pixel screen gives 1.333.
    /// </summary>
    float UiS => Screen.height / 1080f;

    /// <summary>
    /// Clearing both valid flags forces a fresh render on the next tick. The full map is also
    /// closed and set back to following the player.
    /// </summary>
    public void ResetState() { miniValid = fullValid = false; FullOpen = false; fullFollow = true; }

    /// <summary>
    /// Opening resets follow mode, zoom (FullRange) and center, and invalidates the cached view so
    /// the first frame is rendered at once.
    /// </summary>
    public void ToggleFull() {
        FullOpen = !FullOpen;
        if (FullOpen) { fullFollow = true; fullHalfH = ModConfig.FullRange.Value; fullCenter = MePos; fullValid = false; }
    }

    /// <summary>
    /// Square of side MiniSize*UiS, with offsets measured inward from the chosen corner in GUI
    /// coordinates (y grows downward): 1 top-left, 2 bottom-right, 3 bottom-left, any other value
    /// top-right. Example: 1920x1080, size 200, offsets 10 and 10, corner 0 gives x = 1920-200-10 =
    /// 1710 and y = 10.
    /// </summary>
    public Rect ComputeMiniRect() {
        float s = ModConfig.MiniSize.Value * UiS, ox = ModConfig.MiniOffX.Value * UiS, oy = ModConfig.MiniOffY.Value * UiS;
        float sw = Screen.width, sh = Screen.height;
        float x, y;
        switch (ModConfig.MiniCorner.Value) {
            case 1:  x = ox; y = oy; break;
            case 2:  x = sw - s - ox; y = sh - s - oy; break;
            case 3:  x = ox; y = sh - s - oy; break;
            default: x = sw - s - ox; y = oy; break;
        }
        return new Rect(x, y, s, s);
    }

    /// <summary>
    /// Centered rect scaled by the FullSize fraction; 0.8 on 1920x1080 gives 1536x864 at (192,108).
    /// </summary>
    Rect ComputeFullRect() {
        float f = ModConfig.FullSize.Value; float w = Screen.width * f, h = Screen.height * f;
        return new Rect((Screen.width - w) * 0.5f, (Screen.height - h) * 0.5f, w, h);
    }

    // ---------- rendering ----------
    public void TickRender() {
        if (!HaveMe) return;
        Cam.Mask = MapCam.ComputeMask(ModConfig.TerrainLayers.Value);
        // Max(1) keeps the interval finite and positive even for zero or negative settings;
        // TerrainFps 10 gives 0.1 s. Unscaled time keeps the timer independent of the game's time
        // scale.
        float interval = 1f / Mathf.Max(1f, ModConfig.TerrainFps.Value);
        float now = Time.unscaledTime;
        if (FullOpen) {
            fullRect = ComputeFullRect();
            if (fullFollow) fullCenter = MePos;
            // Re-renders when the interval has passed or when an input handler invalidated the
            // view.
            if (now >= nextFull || !fullValid) {
                nextFull = now + interval;
                // The full map is always north-up (yaw 0) and rectangular.
                var v = new View { center = fullCenter, yaw = 0f, halfH = fullHalfH, rect = fullRect, circle = false };
                // Terrain on the full map is gated by the same MiniTerrain setting. Without it the
                // view is still cached, with no camera depth, and DrawFull falls back to the
                // backplate.
                if (ModConfig.MiniTerrain.Value) {
                    // Texture width is capped at 1600 px and height keeps the rect's aspect: a
                    // 2400x1350 rect renders at 1600x900, a 1536x864 rect at its own size.
                    int w = Mathf.RoundToInt(Mathf.Min(1600, fullRect.width));
                    int h = Mathf.RoundToInt(w * fullRect.height / fullRect.width);
                    var rt = Cam.GetFull(w, h);
                    // The full map uses its own FullCutUp but shares CutDown with the minimap; the
                    // second cut argument is the sum of both.
                    v.camDepth = Cam.Render(rt, v.center, 0f, fullHalfH, ModConfig.FullCutUp.Value, ModConfig.CutDown.Value + ModConfig.FullCutUp.Value);
                }
                fullView = v; fullValid = true;
            }
        } else {
            // The minimap renders only while the full map is closed, the minimap is visible and
            // terrain is on.
            if (ModConfig.MiniVisible.Value && ModConfig.MiniTerrain.Value) {
                if (now >= nextMini || !miniValid) {
                    nextMini = now + interval;
                    Rect r = ComputeMiniRect();
                    // The minimap turns with the camera only when MiniRotate is set; MiniShape 1
                    // means circular.
                    var v = new View {
                        center = MePos, yaw = ModConfig.MiniRotate.Value ? CamYaw : 0f,
                        halfH = ModConfig.MiniRange.Value, rect = r, circle = ModConfig.MiniShape.Value == 1
                    };
                    RenderTexture rt = Cam.GetMini();
                    v.camDepth = Cam.Render(rt, v.center, v.yaw, v.halfH, ModConfig.CutUp.Value, ModConfig.CutDown.Value + ModConfig.CutUp.Value);
                    // The circular cut is applied to the texture itself; DrawMini has a separate
                    // path for when that masking is unavailable.
                    if (v.circle) GraphicsHelper.MaskCircle(rt);
                    miniView = v; miniValid = true;
                }
            }
        }
    }

    /// <summary>
    /// With a valid terrain render, the cached center, yaw and depth are reused so icons line up
    /// with the terrain picture, which can lag by up to one render interval. Rect and shape are
    /// read from config on every call, so layout edits show at once. Without terrain, a view is
    /// built from the current state.
    /// </summary>
    View CurrentMiniView() {
        Rect r = ComputeMiniRect();
        bool circle = ModConfig.MiniShape.Value == 1;
        if (ModConfig.MiniTerrain.Value && miniValid) {
            var v = miniView; v.rect = r; v.circle = circle; return v;
        }
        return new View { center = MePos, yaw = ModConfig.MiniRotate.Value ? CamYaw : 0f,
                          halfH = ModConfig.MiniRange.Value, rect = r, circle = circle };
    }

    // ---------- GUI ----------
    public void OnGUI(bool active) {
        // Runs once per IMGUI event. Drawing happens only on Repaint, and the other event types
        // carry input.
        if (!active || !HaveMe) return;
        GraphicsHelper.Init(); Icons.Init();
        Event ev = Event.current;
        // The full map replaces the minimap while it is open.
        if (FullOpen) DrawFull(ev);
        else if (ModConfig.MiniVisible.Value) DrawMini(ev);
        // The toast is drawn last so it sits above the map.
        if (ev.type == EventType.Repaint) DrawToast();
    }

    public void DrawWorldOverlay() {
        // Only drawn on Repaint and only when a main camera is set.
        if (!HaveMe || MainCam == null || Event.current.type != EventType.Repaint) return;
        WorldOverlay.Draw(this);
    }

    void DrawMini(Event ev) {
        View v = CurrentMiniView();
        MiniRect = v.rect;
        // Layout editing runs before the Repaint-only return so it receives mouse events.
        HandleLayoutEdit(ev, v.rect);
        if (ev.type != EventType.Repaint) return;

        float op = ModConfig.MiniOpacity.Value;
        if (ModConfig.MiniTerrain.Value && miniValid && Cam.Mini != null) {
            // Three paths. For a circle without texture masking but with GL ready, CircleTex draws
            // a 96-segment textured disc. Any other circle draws with alpha blending and relies on
            // the mask in the texture. A square draws without alpha blending.
            if (v.circle && !GraphicsHelper.CanMask && GraphicsHelper.GLReady) GraphicsHelper.CircleTex(v.rect.center, v.rect.width * 0.5f, Cam.Mini, new Color(1, 1, 1, op), 96);
            else if (v.circle) GUI.DrawTexture(v.rect, Cam.Mini, ScaleMode.StretchToFill, true, 0f, new Color(1, 1, 1, op), 0, 0);
            else GUI.DrawTexture(v.rect, Cam.Mini, ScaleMode.StretchToFill, false, 0f, new Color(1, 1, 1, op), 0, 0);
        } else BackPlate(v, op);

        // Draw order matters: rings and cone go under the icons, and the border goes over
        // everything drawn so far.
        if (ModConfig.MiniRings.Value) DrawRings(v);
        if (ModConfig.MiniCone.Value) DrawCone(v);
        DrawContent(v, false);
        if (ModConfig.MiniBorder.Value) {
            // A dark backing stroke 3 px wider than the border is drawn first, then the colored
            // border on top, so the border reads on light terrain.
            Color backing = new Color(0.05f, 0.05f, 0.06f, 0.95f);
            Color border = BorderColor();
            float bw = ModConfig.MiniBorderW.Value;
            if (v.circle) {
                float rad = v.rect.width * 0.5f;
                // The backing ring is centered half a border width further out.
                GraphicsHelper.Ring(v.rect.center, rad + bw * 0.5f, rad + bw * 0.5f, bw + 3f, backing, 72);
                GraphicsHelper.Ring(v.rect.center, rad, rad, bw, border, 72);
            } else {
                // The rect grows by half the border width plus 1.5 px on each side, so bw+3 in
                // total.
                GraphicsHelper.Frame(new Rect(v.rect.x - bw * 0.5f - 1.5f, v.rect.y - bw * 0.5f - 1.5f,
                                   v.rect.width + bw + 3, v.rect.height + bw + 3), bw + 3f, backing);
                GraphicsHelper.Frame(v.rect, bw, border);
            }
        }
        // Reset each frame before DrawLocation, which sets it again only when its block ends up
        // below the map.
        labelBlockH = 0f;
        if (ModConfig.LocShow.Value) DrawLocation(v);
        if (ModConfig.MiniCompass.Value) {
            // Finds the screen direction of world north by projecting a point 1 m along +Z from
            // the view center; with rotation off, it points straight up.
            Vector2 fwd = v.ToScreen(v.center + new Vector3(0, 0, 1)) - v.rect.center;
            // Skips the letter when the projected direction has no length.
            if (fwd.sqrMagnitude > 0.0001f) {
                fwd.Normalize();
                float rad = v.rect.width * 0.5f - 11f * UiS;
                // A circle puts the letter on a circle inset by 11*UiS. A square pushes a point a
                // full width out and clamps it back to the edge with that margin.
                Vector2 p = v.circle ? v.rect.center + fwd * rad
                    : v.ClampToEdge(v.rect.center + fwd * v.rect.width, 11f * UiS);
                GraphicsHelper.Text(new Rect(p.x - 12, p.y - 10, 24, 20), Localizer.Get("N", "С"), Mathf.RoundToInt(15 * UiS),
                         new Color(1f, 0.45f, 0.35f), TextAnchor.MiddleCenter, true);
            }
        }
        // While editing, a cyan outline and a hint about drag and wheel are drawn around the
        // minimap.
        if (EditingLayout) {
            GraphicsHelper.Frame(new Rect(v.rect.x - 4, v.rect.y - 4, v.rect.width + 8, v.rect.height + 8), 2f,
                      new Color(0.3f, 0.9f, 1f, 0.9f));
            GraphicsHelper.Text(new Rect(v.rect.x - 40, v.rect.y + 4, v.rect.width + 80, 20),
                     Localizer.Get("drag to move · wheel = zoom", "тяните — перемещение · колесо — масштаб"),
                     Mathf.RoundToInt(12 * UiS), new Color(0.6f, 0.95f, 1f), TextAnchor.MiddleCenter, false);
        }
    }

    /// <summary>
    /// Mode 1 is white, mode 2 near-black, mode 3 a custom hex color with the accent as fallback,
    /// and any other value the accent.
    /// </summary>
    Color BorderColor() {
        switch (ModConfig.MiniBorderMode.Value) {
            case 1: return new Color(1f, 1f, 1f, 0.95f);
            case 2: return new Color(0.1f, 0.1f, 0.12f, 0.95f);
            case 3: return ModConfig.Hex(ModConfig.MiniBorderHex.Value, OverlayUi.cAccent);
            default: return OverlayUi.cAccent;
        }
    }

    /// <summary>
    /// Localized stage name. It falls back to the internal cachedName when the lookup is empty or
    /// returns the token unchanged, which is treated as a missing translation.
    /// </summary>
    static string StageName() {
        SceneDef sd = SceneCatalog.mostRecentSceneDef;
        if (sd == null) return "";
        string n = Language.GetString(sd.nameToken);
        if (string.IsNullOrEmpty(n) || n == sd.nameToken) n = sd.cachedName;
        return n;
    }

    /// <summary>
    /// Cache key and cached text for the location line.
    /// </summary>
    string locKey = "", locName = "";
    string LocationLine1() {
        SceneDef sd = SceneCatalog.mostRecentSceneDef;
        // The key covers scene, game language, mod language, the stage-number toggle and the
        // cleared-stage count. The text is rebuilt only when one of them changes, not every frame.
        string key = (sd != null ? sd.cachedName : "") + "|" + Language.currentLanguageName + "|"
            + Localizer.Lang + "|" + ModConfig.LocStage.Value + "|" + (Run.instance != null ? Run.instance.stageClearCount : 0);
        if (key != locKey) {
            locKey = key;
            string n = StageName();
            // Only real stages get a number: after 2 cleared stages the line reads "3. " plus the
            // name.
            if (ModConfig.LocStage.Value && Run.instance != null && sd != null && sd.sceneType == SceneType.Stage)
                n = (Run.instance.stageClearCount + 1) + ". " + n;
            locName = n;
        }
        return locName;
    }

    void DrawLocation(View v) {
        string l1 = LocationLine1();
        // Nothing is drawn when no scene name is available.
        if (string.IsNullOrEmpty(l1)) return;
        string l2 = "";
        if (ModConfig.LocCoords.Value) l2 = "X " + Mathf.RoundToInt(MePos.x) + "   Y " + Mathf.RoundToInt(MePos.y)
                                     + "   Z " + Mathf.RoundToInt(MePos.z);
        if (ModConfig.LocTele.Value && Scan.Tele != null && Scan.Tele.Alive) {
            string td = Localizer.Get("Teleporter", "Телепортер") + ": " + Mathf.RoundToInt(Vector3.Distance(MePos, Scan.Tele.Pos))
                        + " " + Localizer.Get("m", "м");
            // Coordinates and teleporter distance share the second line, joined by a separator
            // when both are present.
            l2 = l2.Length > 0 ? l2 + "   |   " + td : td;
        }
        // The second line is 3 points smaller but never below 9: size 14 gives 11, and size 10
        // gives 9.
        int fs = Mathf.RoundToInt(ModConfig.LocSize.Value * UiS), fs2 = Mathf.Max(9, fs - 3);
        Vector2 s1 = GraphicsHelper.Measure(l1, fs, true), s2 = l2.Length > 0 ? GraphicsHelper.Measure(l2, fs2, false) : Vector2.zero;
        // Width is the wider line plus padding; height stacks both lines.
        float w = Mathf.Max(s1.x, s2.x) + 18 * UiS, h = s1.y + (l2.Length > 0 ? s2.y : 0) + 8 * UiS;
        bool abv = ModConfig.LocPos.Value == 1;
        // Placed below the map by default or above it when LocPos is 1. It flips side if it would
        // run off the bottom or top of the screen.
        float ty = abv ? v.rect.y - h - 6 * UiS : v.rect.yMax + 6 * UiS;
        if (ty + h > Screen.height - 2) ty = v.rect.y - h - 6 * UiS;
        else if (ty < 2) ty = v.rect.yMax + 6 * UiS;
        // Centered on the map and clamped to keep a 2 px margin from both screen edges.
        float x = Mathf.Clamp(v.rect.center.x - w * 0.5f, 2f, Screen.width - w - 2f);
        var r = new Rect(x, ty, w, h);
        if (ModConfig.LocBg.Value) {
            Color oldc = GUI.color;
            // The background follows the minimap opacity. GUI.color is restored afterwards so
            // later drawing is not tinted.
            GUI.color = new Color(1, 1, 1, Mathf.Clamp01(ModConfig.MiniOpacity.Value));
            GUI.Box(r, GUIContent.none, OverlayUi.sPlate);
            GUI.color = oldc;
        }
        Color c1 = ModConfig.LocColor.Value == 1 ? OverlayUi.cAccentHover : Color.white;
        GraphicsHelper.Text(new Rect(r.x, r.y + 2 * UiS, r.width, s1.y), l1, fs, c1, TextAnchor.MiddleCenter, true);
        if (l2.Length > 0)
            GraphicsHelper.Text(new Rect(r.x, r.y + 2 * UiS + s1.y, r.width, s2.y), l2, fs2, new Color(0.82f, 0.86f, 0.92f), TextAnchor.MiddleCenter, false);
        // ty is past the map's bottom only when the block ended up below it.
        if (ty > v.rect.yMax) labelBlockH = h + 6 * UiS;  // beacon toast below must not overlap
    }

    /// <summary>
    /// A 68° wedge (±34°) around CamYaw, reaching 92% of the view half-height. Sin feeds x and cos
    /// feeds z, so yaw 0 points along +Z.
    /// </summary>
    void DrawCone(View v) {
        const float half = 34f; float reach = v.halfH * 0.92f;
        Vector2 o = v.ToScreen(MePos);
        var pts = new List<Vector2>();
        // Eleven points from CamYaw-34° to CamYaw+34° in 6.8° steps form the arc of the fan.
        for (int i = 0; i <= 10; i++) {
            float a = (CamYaw - half + 2f * half * i / 10f) * Mathf.Deg2Rad;
            Vector3 w = MePos + new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a)) * reach;
            pts.Add(v.ToScreen(w));
        }
        Color c = OverlayUi.cAccent; c.a = 0.20f;
        GraphicsHelper.Fan(o, pts, c);
    }

    /// <summary>
    /// Picks the smallest step giving at most 6 rings within the half-height. For halfH 60, 5 m
    /// gives 12 and 10 m gives 6, so 10 m is used; for halfH 700 no step fits and 100 m stays.
    /// Rings extend to 1.45×halfH so the corners of a square view (about 1.414×) are covered.
    /// </summary>
    void DrawRings(View v) {
        float[] step = { 5f, 10f, 25f, 50f, 100f };
        float chosen = step[step.Length - 1];
        for (int i = 0; i < step.Length; i++)
            if (v.halfH / step[i] <= 6f) { chosen = step[i]; break; }
        Vector2 o = v.ToScreen(MePos);
        Color c = new Color(1, 1, 1, 0.22f);
        for (float d = chosen; d < v.halfH * 1.45f; d += chosen) {
            segs.Clear();
            Vector2 prev = Vector2.zero; bool first = true;
            // 65 points close the circle, since the last equals the first. Each chord is clipped
            // to the view, so partly visible rings still draw.
            for (int i = 0; i <= 64; i++) {
                float a = i / 64f * Mathf.PI * 2f;
                Vector3 w = MePos + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * d;
                Vector2 s = v.ToScreen(w);
                if (!first && v.ClipSegment(prev, s, out Vector2 a2, out Vector2 b2)) { segs.Add(a2); segs.Add(b2); }
                prev = s; first = false;
            }
            GraphicsHelper.Segments(segs, 1f, c, true);
            // distance label on the top spoke
            float ly = o.y - d * v.pxPerMeter;
            // The label is shown only when it fits inside the view with a 14 px margin.
            if (v.Contains(new Vector2(o.x, ly), 14f))
                GraphicsHelper.Text(new Rect(o.x - 20, ly - 8, 40, 16), Mathf.RoundToInt(d) + Localizer.Get("m", "м"),
                         Mathf.RoundToInt(10 * UiS), new Color(1, 1, 1, 0.6f), TextAnchor.MiddleCenter, false);
        }
    }

    /// <summary>
    /// Used when there is no terrain texture: a dark plate plus a world-aligned grid.
    /// </summary>
    void BackPlate(View v, float op) {
        Color back = new Color(0.05f, 0.07f, 0.09f, 0.85f * op);
        if (v.circle) GraphicsHelper.Disc(v.rect.center, v.rect.width * 0.5f, back, 48);
        else GraphicsHelper.Rect(v.rect, back);
        // coarse grid
        float step = 20f; if (v.pxPerMeter * step < 12f) step *= 5f;
        Color gc = new Color(1, 1, 1, 0.05f * op);
        // Lines start on a multiple of the step so the grid stays fixed to the world. They span
        // 1.5× the half extents so a rotated view is still covered.
        float x0 = Mathf.Floor((v.center.x - v.halfW * 1.5f) / step) * step;
        float z0 = Mathf.Floor((v.center.z - v.halfH * 1.5f) / step) * step;
        segs.Clear();
        for (float x = x0; x < v.center.x + v.halfW * 1.5f; x += step) AddClipped(v, new Vector3(x, v.center.y, v.center.z - v.halfH * 1.5f), new Vector3(x, v.center.y, v.center.z + v.halfH * 1.5f));
        for (float z = z0; z < v.center.z + v.halfH * 1.5f; z += step) AddClipped(v, new Vector3(v.center.x - v.halfW * 1.5f, v.center.y, z), new Vector3(v.center.x + v.halfW * 1.5f, v.center.y, z));
        GraphicsHelper.Segments(segs, 1f, gc, false);
    }

    void AddClipped(View v, Vector3 a, Vector3 b) {
        if (v.ClipSegment(v.ToScreen(a), v.ToScreen(b), out Vector2 pa, out Vector2 pb)) { segs.Add(pa); segs.Add(pb); }
    }

    // layout editing of the mini-map placement
    bool layoutDrag; Vector2 layoutDragStart; float lx0, ly0;
    /// <summary>
    /// A press inside the map starts a drag and stores the starting offsets. Each drag event
    /// recomputes the offsets from that start rather than adding up deltas. The pixel delta is
    /// divided by UiS because offsets are stored in 1080-reference units. For right- or
    /// bottom-anchored corners the sign flips, so dragging right by 50 px at UiS 1 lowers OffX by
    /// 50. Offsets are clamped at 0.
    /// </summary>
    void HandleLayoutEdit(Event ev, Rect r) {
        if (!EditingLayout) { layoutDrag = false; return; }
        if (ev.type == EventType.MouseDown && ev.button == 0 && r.Contains(ev.mousePosition)) {
            layoutDrag = true; layoutDragStart = ev.mousePosition; lx0 = ModConfig.MiniOffX.Value; ly0 = ModConfig.MiniOffY.Value;
            ev.Use();
        } else if (layoutDrag && ev.type == EventType.MouseDrag) {
            Vector2 d = (ev.mousePosition - layoutDragStart) / UiS;
            bool fromRight = ModConfig.MiniCorner.Value == 0 || ModConfig.MiniCorner.Value == 2;
            bool fromBottom = ModConfig.MiniCorner.Value == 2 || ModConfig.MiniCorner.Value == 3;
            ModConfig.MiniOffX.Value = Mathf.Max(0f, lx0 + (fromRight ? -d.x : d.x));
            ModConfig.MiniOffY.Value = Mathf.Max(0f, ly0 + (fromBottom ? -d.y : d.y));
            ModConfig.MarkDirty();
            ev.Use();
        } else if (ev.type == EventType.MouseUp && layoutDrag) { layoutDrag = false; ev.Use(); }
        else if (ev.type == EventType.ScrollWheel && r.Contains(ev.mousePosition)) {
            // Each wheel step scales the range by 1+0.08×delta.y, clamped to 15–250 m; a delta of
            // 3 multiplies it by 1.24.
            ModConfig.MiniRange.Value = Mathf.Clamp(ModConfig.MiniRange.Value * (1f + ev.delta.y * 0.08f), 15f, 250f);
            ModConfig.MarkDirty(); ev.Use();
        }
    }

    // ---------- full map ----------
    void DrawFull(Event ev) {
        fullRect = ComputeFullRect();
        View v;
        // Uses the cached view when valid, otherwise a fresh one from the full-map state without
        // camera depth.
        if (fullValid) { v = fullView; v.rect = fullRect; }
        else v = new View { center = fullCenter, yaw = 0, halfH = fullHalfH, rect = fullRect };
        // Toolbar strip at the top-left of the map; clicks there are kept out of map handling.
        Rect bar = new Rect(fullRect.x + 8, fullRect.y + 8, 560 * Mathf.Max(1f, UiS * 0.9f), 30 * UiS);
        bool barHit = bar.Contains(ev.mousePosition);
        // The settings window is drawn over the map, so the mouse over it is left to the window.
        bool mapHit = fullRect.Contains(ev.mousePosition) && !barHit && !Plugin.Instance.Settings.MouseOver();

        // Zooms about the cursor. The world point under the cursor is found before and after
        // changing halfH, and the center moves by the difference so that point stays under the
        // cursor. The range is clamped to 12–700 m.
        if (ev.type == EventType.ScrollWheel && mapHit) {
            Vector3 before = v.ToWorld(ev.mousePosition, MePos.y);
            fullHalfH = Mathf.Clamp(fullHalfH * (1f + ev.delta.y * 0.12f), 12f, 700f);
            View v2 = v; v2.halfH = fullHalfH;
            Vector3 after = v2.ToWorld(ev.mousePosition, MePos.y);
            fullCenter += before - after;
            fullFollow = false; fullValid = false;
            ev.Use();
        } else if (ev.type == EventType.MouseDown && mapHit) {
            // A left press only arms a possible drag or click; a right press places or removes a
            // marker at once.
            if (ev.button == 0) { dragging = true; moved = false; downPos = ev.mousePosition; ev.Use(); }
            else if (ev.button == 1) { RightClick(v, ev.mousePosition); ev.Use(); }
        } else if (ev.type == EventType.MouseDrag && dragging && ev.button == 0) {
            // Panning starts only after the mouse moves more than 4 px from the press, and that
            // cancels the click on release.
            if ((ev.mousePosition - downPos).magnitude > 4f) moved = true;
            if (moved) {
                float ppm = v.pxPerMeter;
                // Screen y grows downward while world z grows upward on this north-up map, so x
                // moves against the mouse and z with it, scaled by pixels per meter.
                fullCenter.x -= ev.delta.x / ppm;
                fullCenter.z += ev.delta.y / ppm;
                fullFollow = false; fullValid = false;
            }
            ev.Use();
        } else if (ev.type == EventType.MouseUp && ev.button == 0 && dragging) {
            dragging = false;
            // A release without movement counts as a left click.
            if (!moved) LeftClick(ev.mousePosition);
            ev.Use();
        }

        if (ev.type == EventType.Repaint) {
            GraphicsHelper.Rect(new Rect(0, 0, Screen.width, Screen.height), new Color(0, 0, 0, 0.45f));
            // Terrain is shown only while the render is valid. After a pan or zoom the backplate
            // shows until TickRender renders again.
            if (ModConfig.MiniTerrain.Value && Cam.Full != null && fullValid)
                GUI.DrawTexture(fullRect, Cam.Full, ScaleMode.StretchToFill, false);
            else BackPlate(v, 1f);
            DrawContent(v, true);
            GraphicsHelper.Frame(new Rect(fullRect.x - 2, fullRect.y - 2, fullRect.width + 4, fullRect.height + 4),
                      3f, new Color(0.05f, 0.05f, 0.06f, 0.95f));
            GraphicsHelper.Frame(fullRect, 2f, OverlayUi.cAccent);
            DrawFullInfo(v);
        }

        // The toolbar is built on every event type because GUILayout needs the same controls in
        // its layout and repaint passes.
        GUILayout.BeginArea(bar);
        GUILayout.BeginHorizontal();
        // Center turns follow back on, resets zoom to FullRange and invalidates the view.
        if (GUILayout.Button(Localizer.Get("Center", "К игроку"), OverlayUi.sBtn)) { fullFollow = true; fullHalfH = ModConfig.FullRange.Value; fullValid = false; }
        if (GUILayout.Button(Localizer.Get("Clear marks", "Убрать метки"), OverlayUi.sBtn)) Routes.ClearAll();
        if (GUILayout.Button(Localizer.Get("Terrain", "Рельеф") + (ModConfig.MiniTerrain.Value ? " ✓" : ""), OverlayUi.sBtn)) {
            // Toggling terrain is saved and invalidates the full view so it re-renders.
            ModConfig.MiniTerrain.Value = !ModConfig.MiniTerrain.Value; ModConfig.MarkDirty(); fullValid = false;
        }
        if (GUILayout.Button(Localizer.Get("Settings", "Настройки"), OverlayUi.sBtn)) Plugin.Instance.Settings.Toggle();
        if (GUILayout.Button(Localizer.Get("Close", "Закрыть"), OverlayUi.sBtn)) FullOpen = false;
        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }

    void DrawFullInfo(View v) {
        string stage = "";
        // Any exception during the lookup is swallowed and leaves the title empty.
        try { SceneDef sd = SceneCatalog.mostRecentSceneDef; if (sd != null) stage = Language.GetString(sd.nameToken); } catch { }
        int fs = Mathf.RoundToInt(15 * UiS);
        GraphicsHelper.Text(new Rect(fullRect.x, fullRect.y + 40 * UiS, fullRect.width, 22 * UiS), stage,
                 Mathf.RoundToInt(18 * UiS), Color.white, TextAnchor.MiddleCenter, true);
        string help = Localizer.Get("LMB drag - pan · wheel - zoom · LMB on icon - route · RMB - marker (RMB on marker removes it) · M / Esc - close",
                            "ЛКМ-перетаскивание — сдвиг · колесо — масштаб · ЛКМ по значку — маршрут · ПКМ — метка (ПКМ по метке — удалить) · M / Esc — закрыть");
        GraphicsHelper.Text(new Rect(fullRect.x + 10, fullRect.yMax - 26 * UiS, fullRect.width - 20, 22 * UiS), help,
                 Mathf.RoundToInt(13 * UiS), new Color(0.85f, 0.88f, 0.92f, 0.95f), TextAnchor.MiddleCenter, false);

        // Tooltip for the hovered entity or marker; an entity takes priority over a marker.
        if (hoverEnt != null || hoverMarker != null) {
            string name, sub;
            Vector3 hp;
            if (hoverEnt != null) {
                name = hoverEnt.name;
                hp = hoverEnt.Pos;
                sub = (hoverEnt.sub.Length > 0 ? hoverEnt.sub + " · " : "") +
                      Mathf.RoundToInt(Vector3.Distance(MePos, hp)) + " " + Localizer.Get("m", "м");
            } else {
                name = Localizer.Get("Marker", "Метка") + " #" + hoverMarker.number;
                hp = hoverMarker.pos;
                sub = Mathf.RoundToInt(Vector3.Distance(MePos, hp)) + " " + Localizer.Get("m", "м");
            }
            var mp = Event.current.mousePosition;
            Vector2 s1 = GraphicsHelper.Measure(name, fs, true), s2 = GraphicsHelper.Measure(sub, fs - 2, false);
            float w = Mathf.Max(s1.x, s2.x) + 16f, h = s1.y + s2.y + 8f;
            // The tooltip sits 16 px below-right of the cursor, clamped to stay 4 px inside the
            // right and bottom screen edges.
            var box = new Rect(Mathf.Min(mp.x + 16f, Screen.width - w - 4f), Mathf.Min(mp.y + 16f, Screen.height - h - 4f), w, h);
            GraphicsHelper.Rect(box, new Color(0.05f, 0.06f, 0.08f, 0.92f));
            GraphicsHelper.Frame(box, 1f, OverlayUi.cAccent);
            GraphicsHelper.Text(new Rect(box.x + 8, box.y + 2, w, s1.y), name, fs, Color.white, TextAnchor.UpperLeft, true);
            GraphicsHelper.Text(new Rect(box.x + 8, box.y + 4 + s1.y, w, s2.y), sub, fs - 2, new Color(0.8f, 0.85f, 0.9f), TextAnchor.UpperLeft, false);
        }
    }

    // ---------- clicks ----------
    // debug-only entry point: the same hit testing a real left/right click performs
    public void DebugClick(bool right, Vector2 mouse, bool onTele) {
        // Falls back to a view built from the full-map state when no render exists yet. The rect
        // is computed as DrawFull does, since it stays empty until the full map is first drawn.
        fullRect = ComputeFullRect();
        // Hits come from the last full-map DrawContent, so the click is tested against icons as
        // last drawn.
        View v = fullValid ? fullView
            : new View { center = fullCenter, halfH = fullHalfH, rect = fullRect };
        v.rect = fullRect;
        // With onTele, the click position is moved onto the teleporter's screen position in this
        // view.
        if (onTele && Scan.Tele != null) mouse = v.ToScreen(Scan.Tele.Pos);
        if (right) RightClick(v, mouse); else LeftClick(mouse);
    }

    /// <summary>
    /// Picks the nearest hit whose radius plus 4 px contains the mouse. A marker starts a route to
    /// it; an entity toggles its route.
    /// </summary>
    void LeftClick(Vector2 mouse) {
        Hit best = default; float bd = float.MaxValue; bool found = false;
        for (int i = 0; i < hits.Count; i++) {
            float d = (hits[i].p - mouse).magnitude;
            if (d <= hits[i].r + 4f && d < bd) { bd = d; best = hits[i]; found = true; }
        }
        if (!found) return;
        if (best.marker != null) { Routes.ActiveMarker = best.marker; Routes.Say(Localizer.Get("Route to marker #","Маршрут к метке №") + best.marker.number); return; }
        if (best.ent != null) {
            // Clicking the entity that is already routed clears its route instead of setting it
            // again. Scan rebuilds its entries every pass, so the anchors are compared.
            if (Routes.Selected != null && Routes.Selected.anchor == best.ent.anchor) { Routes.Selected = null; Routes.Say(Localizer.Get("Route cleared", "Маршрут убран")); }
            else { Routes.Selected = best.ent; Routes.Say(Localizer.Get("Route to: ", "Маршрут: ") + best.ent.name); }
        }
    }

    /// <summary>
    /// Right-clicking within a marker's radius plus 4 px removes the first such marker. Otherwise a
    /// marker is added at the ground point under the cursor, searched from the player's height
    /// raised by FullCutUp.
    /// </summary>
    void RightClick(View v, Vector2 mouse) {
        for (int i = 0; i < hits.Count; i++) {
            if (hits[i].marker != null && (hits[i].p - mouse).magnitude <= hits[i].r + 4f) {
                Routes.RemoveMarker(hits[i].marker); return;
            }
        }
        Vector3 w = v.ToWorld(mouse, MePos.y);
        Routes.AddMarker(Routes.GroundAt(w, MePos.y + ModConfig.FullCutUp.Value));
    }

    // ---------- entities ----------
    void DrawContent(View v, bool full) {
        // Base icon size is 20 px scaled by UI scale and IconScale, 15% larger on the full map;
        // icons pinned to the edge use 12*UiS for their margin.
        float baseSz = 20f * UiS * ModConfig.IconScale.Value * (full ? 1.15f : 1f);
        float edgeSz = 12f * UiS;
        // Hits and hover are rebuilt only for the full map; the minimap never adds hits.
        if (full) { hits.Clear(); hoverEnt = null; hoverMarker = null; }
        Vector2 mouse = Event.current.mousePosition;
        // Height difference in meters below which no elevation arrow is drawn.
        float eThr = 8f;

        MapEntity tele = Scan.Tele;
        // The teleporter radius is drawn as a clipped 73-point circle when the radius exceeds 0.1
        // m.
        if (tele != null && tele.Alive && tele.radius > 0.1f && ModConfig.TeleRadius.Value) {
            segs.Clear();
            Vector3 wc = tele.Pos;
            Vector2 prev = Vector2.zero; bool first = true;
            for (int i = 0; i <= 72; i++) {
                float a = i / 72f * Mathf.PI * 2f;
                Vector3 w = wc + new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * tele.radius;
                Vector2 s = v.ToScreen(w);
                if (!first && v.ClipSegment(prev, s, out Vector2 a2, out Vector2 b2)) { segs.Add(a2); segs.Add(b2); }
                prev = s; first = false;
            }
            Color rc = tele.color; rc.a = 0.75f;
            GraphicsHelper.Segments(segs, 2.5f, rc, false);
        }

        // Routes are drawn before the icons so icons sit on top.
        DrawRoutes(v);

        List<MapEntity> objs = Scan.Objs;
        for (int i = 0; i < objs.Count; i++) {
            MapEntity e = objs[i]; if (!e.Alive) continue;
            KindInfo info = ModConfig.Info(e.kind);
            Vector3 wp = e.Pos;
            Vector2 p = v.ToScreen(wp);
            bool edge = false;
            float sz = baseSz * info.Scale;
            // Off-view objects are skipped on the full map. On the minimap, key kinds are pinned
            // to the edge at 80% size when MiniEdge is on.
            if (!v.Contains(p, sz * 0.5f)) {
                if (full || !ModConfig.MiniEdge.Value || !info.key) continue;
                p = v.ClampToEdge(p, edgeSz); edge = true; sz *= 0.8f;
            }
            // Selection is matched by anchor, as in LeftClick, since entries are rebuilt between
            // scans.
            bool selected = Routes.Selected != null && Routes.Selected.anchor == e.anchor;
            DrawObj(e, info, p, sz, edge, selected);

            if (ModConfig.MiniElevation.Value && !edge) ElevationMark(p, sz, wp.y - MePos.y, eThr);

            // Hit radius is 0.6×size, and hover allows 2 px more. Labels always show for
            // teleporters, portals and the selection; other non-pickup labels show only when
            // zoomed in below a 90 m half-height.
            if (full) {
                hits.Add(new Hit { ent = e, p = p, r = sz * 0.6f });
                if ((p - mouse).magnitude <= sz * 0.6f + 2f) hoverEnt = e;
                if (ModConfig.ShowLabels.Value && (e.kind == Kind.Teleporter || e.kind == Kind.Portal || selected ||
                    (v.halfH < 90f && e.kind != Kind.Pickup)))
                    GraphicsHelper.Text(new Rect(p.x - 100, p.y + sz * 0.5f, 200, 16 * UiS), e.name,
                             Mathf.RoundToInt(12 * UiS), new Color(1, 1, 1, 0.9f), TextAnchor.MiddleCenter, false);
            }
        }

        List<MapEntity> chars = Scan.Chars;
        for (int i = 0; i < chars.Count; i++) {
            MapEntity e = chars[i]; if (!e.Alive) continue;
            KindInfo info = ModConfig.Info(e.kind);
            bool isEn = e.kind == Kind.EnemyNormal || e.kind == Kind.EnemyElite || e.kind == Kind.EnemyBoss;
            // Characters draw at 70% size, and enemies are scaled further by EnemyScale.
            float sz = baseSz * info.Scale * 0.7f * (isEn ? ModConfig.EnemyScale.Value : 1f);
            Vector3 wp = e.Pos;
            Vector2 p = v.ToScreen(wp);
            bool edge = false;
            if (!v.Contains(p, sz * 0.5f)) {
                if (full || !ModConfig.MiniEdge.Value || !info.key) continue;
                p = v.ClampToEdge(p, edgeSz); edge = true;
            }
            string iconId = info.IconId;
            Texture tex = Icons.Get(iconId);
            Color c = info.Tint(info.color);
            // Bosses with a portrait get a black rim, a tinted disc and the portrait at 84% of the
            // enlarged size.
            if (e.kind == Kind.EnemyBoss && e.tex != null && !edge) {
                float bs = sz * 1.25f;
                GraphicsHelper.Disc(p, bs * 0.64f, new Color(0, 0, 0, 0.8f), 24);
                GraphicsHelper.Disc(p, bs * 0.58f, new Color(c.r, c.g, c.b, 1f), 24);
                GUI.DrawTexture(new Rect(p.x - bs * 0.42f, p.y - bs * 0.42f, bs * 0.84f, bs * 0.84f), e.tex, ScaleMode.ScaleToFit, true);
            } else {
                // Directional icons turn by facing minus view yaw, so they stay correct on the
                // rotating minimap.
                float ang = Icons.IsDirectional(iconId) ? FacingYaw(e) - v.yaw : 0f;
                Icons.Draw(tex, p, sz, c, ang, true);
            }
            // Elevation arrows for characters are shown only for enemies.
            if (ModConfig.MiniElevation.Value && !edge && isEn)
                ElevationMark(p, sz, wp.y - MePos.y, eThr);
            if (full) {
                hits.Add(new Hit { ent = e, p = p, r = sz * 0.7f });
                if ((p - mouse).magnitude <= sz * 0.7f + 2f) { hoverEnt = e; }
            }
        }

        List<Marker> ms = Routes.Markers;
        for (int i = 0; i < ms.Count; i++) {
            Marker m = ms[i];
            Vector2 p = v.ToScreen(m.pos);
            // Pin size is 26 px scaled, with IconScale no lower than 0.8. The pin is raised by 30%
            // of its size, and the number and hit point use that raised center.
            float s = 26f * UiS * Mathf.Max(0.8f, ModConfig.IconScale.Value);
            bool edge = false;
            if (!v.Contains(p, s * 0.5f)) {
                if (full) continue;
                p = v.ClampToEdge(p, edgeSz); edge = true;
            }
            Icons.Draw(Icons.Pin, new Vector2(p.x, p.y - s * 0.30f), edge ? s * 0.8f : s, m.color, 0f, true);
            if (!edge)
                GraphicsHelper.Text(new Rect(p.x - 12, p.y - s * 0.65f, 24, 18), m.number.ToString(),
                         Mathf.RoundToInt(11 * UiS), Color.black, TextAnchor.MiddleCenter, false);
            if (full) {
                Vector2 pos = new Vector2(p.x, p.y - s * 0.30f);
                hits.Add(new Hit { marker = m, p = pos, r = s * 0.55f });
                if ((pos - mouse).magnitude <= s * 0.55f) hoverMarker = m;
            }
        }

        // The player arrow is drawn last so it sits above every other icon.
        DrawSelf(v, baseSz);
    }

    /// <summary>
    /// Yaw in degrees with 0 along +Z and 90 along +X, from atan2(x, z); a forward of (1,0,0) gives
    /// 90.
    /// </summary>
    static float FacingYaw(MapEntity e) {
        Vector3 fwd = e.anchor.forward;
        CharacterBody b = e.body;
        // prefer the aim direction over the body's facing
        if (b != null && b.inputBank != null && b.inputBank.aimDirection.sqrMagnitude > 0.01f) fwd = b.inputBank.aimDirection;
        return Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Skipped when the player is outside the view, such as after panning the full map away. On the
    /// rotating minimap the view yaw equals CamYaw, so the arrow points straight up.
    /// </summary>
    void DrawSelf(View v, float baseSz) {
        Vector2 p = v.ToScreen(MePos);
        if (!v.Contains(p, 4f)) return;
        float ang = CamYaw - v.yaw;
        float s = baseSz * 1.35f;
        Icons.Draw(Icons.Arrow, p, s, new Color(0.35f, 1f, 0.45f), ang, true);
    }

    /// <summary>
    /// A small triangle at the icon's top-right: green and upright when the target is higher by at
    /// least thr, orange and turned 180° when lower. dy -10 with thr 8 draws the downward one.
    /// </summary>
    void ElevationMark(Vector2 p, float sz, float dy, float thr) {
        if (Mathf.Abs(dy) < thr) return;
        float ms = sz * 0.38f;
        var mp = new Vector2(p.x + sz * 0.5f, p.y - sz * 0.45f);
        Icons.Draw(Icons.Triangle, mp, ms, dy > 0 ? new Color(0.5f, 1f, 0.6f) : new Color(1f, 0.6f, 0.45f), dy > 0 ? 0f : 180f, true);
    }

    /// <summary>
    /// Selected objects get a gold ring. Pickups with a texture draw their UV sub-rect over a disc
    /// in their own color and skip the generic icon.
    /// </summary>
    void DrawObj(MapEntity e, KindInfo info, Vector2 p, float sz, bool edge, bool selected) {
        if (selected) GraphicsHelper.Ring(p, sz * 0.75f, sz * 0.75f, 2.5f, new Color(1f, 0.85f, 0.2f, 0.95f), 32);
        if (e.kind == Kind.Pickup && e.tex != null && !edge) {
            float psz = sz * 0.9f;
            GraphicsHelper.Disc(p, psz * 0.62f, new Color(e.color.r, e.color.g, e.color.b, 0.9f), 24);
            GUI.DrawTextureWithTexCoords(new Rect(p.x - psz * 0.5f, p.y - psz * 0.5f, psz, psz), e.tex, e.uv);
            return;
        }
        string iconId = info.IconId;
        Texture tex = Icons.Get(iconId);
        Color c = info.Tint(e.color);
        // Game icons are drawn with the last argument false, unlike the mod's own icons.
        if (Icons.IsGame(iconId)) {
            // game pictures keep their own colors; a dark disc keeps them readable on any terrain
            GraphicsHelper.Disc(p, sz * 0.58f, new Color(0, 0, 0, 0.6f), 24);
            Icons.Draw(tex, p, sz, c, 0f, false);
        } else Icons.Draw(tex, p, sz, c, 0f, true);
        // Charge shows as a percentage only while strictly between 0 and 1; 0.456 shows as "46%".
        if (e.kind == Kind.Teleporter && e.charge > 0.001f && e.charge < 0.999f && !edge)
            GraphicsHelper.Text(new Rect(p.x - 30, p.y + sz * 0.5f, 60, 16), Mathf.RoundToInt(e.charge * 100f) + "%",
                     Mathf.RoundToInt(12 * UiS), Color.white, TextAnchor.MiddleCenter, false);
    }

    /// <summary>
    /// Each valid route with at least 2 points becomes a clipped polyline: a black outline 2.5 px
    /// wider first, then the colored line. Width is at least 1.5 px and 20% wider while the full
    /// map is open. A ring marks the destination when it is inside the view.
    /// </summary>
    void DrawRoutes(View v) {
        foreach (var kv in Routes.Active) {
            Route r = kv.Value;
            if (!r.valid || r.pts.Count < 2) continue;
            segs.Clear();
            Vector2 prev = v.ToScreen(r.pts[0]);
            for (int i = 1; i < r.pts.Count; i++) {
                Vector2 s = v.ToScreen(r.pts[i]);
                if (v.ClipSegment(prev, s, out Vector2 a, out Vector2 b)) { segs.Add(a); segs.Add(b); }
                prev = s;
            }
            float w = Mathf.Max(1.5f, ModConfig.PathWidth.Value * UiS * (FullOpen ? 1.2f : 1f));
            Color c = r.color; c.a = 0.95f;
            Color outline = new Color(0, 0, 0, 0.55f);
            GraphicsHelper.Segments(segs, w + 2.5f, outline, !r.graphPath);
            GraphicsHelper.Segments(segs, w, c, !r.graphPath);

            Vector2 end = v.ToScreen(r.dest);
            if (v.Contains(end, 4f)) GraphicsHelper.Ring(end, 9f * UiS, 9f * UiS, 2.5f, c, 24);
        }
    }
    // wall-clock timer: Update() isn't called while the game is paused (Time.scale = 0)
    void DrawToast() {
        // Shown until Routes.ToastUntil in unscaled time. On the full map it sits 60*UiS above the
        // bottom; on the minimap it goes under the map and location block, kept at least 24 px
        // above the screen bottom.
        if (Time.unscaledTime > Routes.ToastUntil || string.IsNullOrEmpty(Routes.Toast)) return;
        Rect plate = FullOpen ? fullRect : MiniRect;
        float ty = FullOpen ? fullRect.yMax - 60 * UiS : Mathf.Min(plate.yMax + 6 + labelBlockH, Screen.height - 24f);
        GraphicsHelper.Text(new Rect(plate.x - 40, ty, plate.width + 80, 22 * UiS), Routes.Toast,
                 Mathf.RoundToInt(14 * UiS), new Color(1f, 0.9f, 0.4f), TextAnchor.MiddleCenter, true);
    }
}
}
