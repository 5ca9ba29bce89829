/*
 * Keeps player markers and up to three routes, keyed "marker", "selected" and "auto", in static
 * state that lives until Reset on a scene change. Each active frame the plugin calls PollPing,
 * which may add a marker, then UpdateTargets, which creates, retargets or drops routes through
 * Want. Compute follows: it fully recomputes at most one already-valid route per frame with
 * ComputeOne over the scene's ground node graph, and otherwise only slides each route's first
 * point to the player. A computed route's points always start at the player and end at the
 * destination, with graph nodes in between when a path was found.
 */
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Navigation;
using UnityEngine;

namespace OmniMap
{
    /// Маршрут к цели: точки пути по ground-графу сцены (или прямая, если
    /// путь не найден) и его длина.
    public class Route
    {
        /// <summary>
        /// This is the key in Routes.Active: "marker", "selected" or "auto".
        /// </summary>
        public string id;
        public Vector3 dest;
        public Color color;
        public bool graphPath;           // true — нашли вершинный путь
        /// <summary>
        /// After ComputeOne, the first point is the player position and the last is dest.
        /// RefreshHead later moves only the first point.
        /// </summary>
        public readonly List<Vector3> pts = new List<Vector3>();
        /// <summary>
        /// This is set only by ComputeOne, so it reflects the player position at the last
        /// computation, not after RefreshHead.
        /// </summary>
        public float length;
        public float nextAt;             // следующий перерасчёт, сек.
        /// <summary>
        /// These are the player and destination used in the last computation. Compute compares
        /// against them to decide whether a recompute is due.
        /// </summary>
        public Vector3 computedFrom, computedDest;
        /// <summary>
        /// This stays false until the first ComputeOne. Compute treats an invalid route as due
        /// regardless of nextAt and the per-frame limit.
        /// </summary>
        public bool valid;
        public string label = "";
    }

    /// Метка, поставленная игроком.
    public class Marker
    {
        public Vector3 pos;
        public Color color;
        /// <summary>
        /// Taken from markerCounter, so numbers keep rising and are not reused after removal. They
        /// restart at 1 only after Reset.
        /// </summary>
        public int number;
    }

    /// Метки на земле и маршруты к ним: к активной метке, к выделенному
    /// объекту и к автоматически выбранной цели.
    public static class Routes
    {
        /// <summary>
        /// Kept oldest first, and trimming removes from the front.
        /// </summary>
        public static readonly List<Marker> Markers = new List<Marker>();
        public static Marker ActiveMarker;
        public static MapEntity Selected;
        public static readonly Dictionary<string, Route> Active = new Dictionary<string, Route>();
        /// <summary>
        /// Together with computedThisFrame, this limits Compute to one recomputation of an
        /// already-valid route per frame.
        /// </summary>
        static int frame = -1;               // перерасчёт — один за кадр
        static int markerCounter;
        /// <summary>
        /// Compared by value against the current ping, so a ping that persists over several frames
        /// adds only one marker.
        /// </summary>
        static PingerController.PingInfo lastPing;     // последний увиденный пинг
        public static string Toast = "";                      // короткое подтверждение действия
        /// <summary>
        /// Uses unscaled time, so the toast still expires while time is scaled down.
        /// </summary>
        public static float ToastUntil;
        static int computedThisFrame;

        public static void Say(string s) { Toast = s; ToastUntil = Time.unscaledTime + 2.5f; }
        public static Color MarkerCol { get { return ModConfig.Hex(ModConfig.MarkerColor.Value, new Color(1f, 0.24f, 0.55f)); } }
        public static Color PathCol { get { return ModConfig.Hex(ModConfig.PathColor.Value, new Color(1f, 0.82f, 0.12f)); } }

        // ---- Метки -------------------------------------------------

        public static void Reset()
        {
            // Unlike ClearAll, this also restarts marker numbering and shows no toast.
            Markers.Clear(); ActiveMarker = null; Selected = null; Active.Clear(); markerCounter = 0;
        }

        public static Marker AddMarker(Vector3 pos)
        {
            // Почти на ту же точку — новая не умножает список
            for (int i = 0; i < Markers.Count; i++)
            {
                // A squared distance under 9 means within 3 units. For example, a marker at
                // (0,0,0) and a new point at (2,0,2) (squared distance 8) reactivates the existing
                // marker with no toast.
                if ((Markers[i].pos - pos).sqrMagnitude < 9f)
                { ActiveMarker = Markers[i]; return Markers[i]; }
            }
            Marker m = new Marker { pos = pos, color = MarkerCol, number = ++markerCounter };
            Markers.Add(m);
            while (Markers.Count > ModConfig.MaxMarkers.Value) Markers.RemoveAt(0);
            ActiveMarker = m;
            Say(Localizer.Get("Marker placed", "Метка поставлена") + ": #" + m.number);
            return m;
        }

        public static void RemoveMarker(Marker m)
        {
            Markers.Remove(m);
            // When the active marker is removed, the newest remaining marker takes over.
            if (ActiveMarker == m) ActiveMarker = Markers.Count > 0 ? Markers[Markers.Count - 1] : null;
        }

        public static void ClearAll()
        {
            // markerCounter is kept, so numbering continues after clearing.
            Markers.Clear(); ActiveMarker = null; Selected = null; Active.Clear();
            Say(Localizer.Get("Markers and routes cleared", "Метки и маршруты убраны"));
        }

        /// Метка в точке мира под центром камеры.
        public static void MarkerAtCrosshair(Camera cam)
        {
            if (cam == null) return;
            Ray r = new Ray(cam.transform.position, cam.transform.forward);
            const float reach = 2000f;
            RaycastHit hit;
            // Only world-layer colliders within 2000 units count, and triggers are ignored.
            if (Physics.Raycast(r, out hit, reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            { AddMarker(hit.point); return; }
            Say(Localizer.Get("Nothing under the crosshair", "Под прицелом ничего нет"));
        }

        /// Точка на земле под p: луч вниз с высоты fromY; без попадания —
        /// точка на 10 ниже fromY.
        public static Vector3 GroundAt(Vector3 p, float fromY)
        {
            Vector3 o = new Vector3(p.x, fromY, p.z);
            RaycastHit hit;
            // Casts down at most 800 units from fromY.
            if (Physics.Raycast(o, Vector3.down, out hit, 800f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return hit.point;
            return new Vector3(p.x, fromY - 10f, p.z);
        }

        /// Пинг игрока ставит метку: в точке пинга или на пингнутом объекте.
        /// Событий у PingerController нет, поэтому ловим смену текущего пинга.
        public static void PollPing(CharacterMaster master)
        {
            if (!ModConfig.PingToMarker.Value || master == null) return;
            PingerController pc = master.GetComponent<PingerController>();
            if (pc == null) return;
            PingerController.PingInfo now = pc.currentPing;
            // lastPing is updated on every poll, including while the ping is inactive.
            if (now.active && !now.Equals(lastPing))
            {
                Vector3 origin = now.origin;
                // The pinged object's position is preferred, so the marker sits on the object
                // rather than where the ping ray hit.
                if (now.targetGameObject != null) origin = now.targetGameObject.transform.position;
                // Because of AddMarker's 3-unit merge, pinging near an existing marker only
                // reactivates it.
                AddMarker(origin);
            }
            lastPing = now;
        }

        // ---- Маршруты ----------------------------------------------

        public static void UpdateTargets(Vector3 me)
        {
            // Цвет меток — из настроек.
            Color mc = MarkerCol;
            // Existing markers are recoloured every frame so a config change applies to them too.
            for (int i = 0; i < Markers.Count; i++) Markers[i].color = mc;

            // 1. Активная метка
            if (ModConfig.PathMarker.Value && ActiveMarker != null)
                Want("marker", ActiveMarker.pos,
                    Localizer.Get("Marker", "Метка") + " #" + ActiveMarker.number, PathCol);
            else Active.Remove("marker");

            // 2. Выделенный объект из списка
            if (ModConfig.PathSelected.Value && Selected != null && Selected.Alive)
                Want("selected", Selected.Pos, Selected.name, PathCol);
            else
            {
                // Once the selected entity's anchor is gone the selection is dropped, so it is not
                // retried.
                if (Selected != null && !Selected.Alive) Selected = null;
                Active.Remove("selected");
            }

            // 3. Автоматическая цель
            int mode = ModConfig.PathAuto.Value;
            MapEntity pick = null;
            // Mode 1 targets Scan.Tele. Mode 0 or below gives no auto target, and modes above 6
            // match nothing in AutoMatch.
            if (mode == 1) pick = Scan.Tele;
            else if (mode >= 2)
            {
                float best = float.MaxValue;
                List<MapEntity> objs = Scan.Objs;
                for (int i = 0; i < objs.Count; i++)
                {
                    MapEntity e = objs[i];
                    if (!e.Alive) continue;
                    if (!AutoMatch(mode, e.kind)) continue;
                    // Comparing squared distances picks the same nearest entity without taking a
                    // square root.
                    float d = (e.Pos - me).sqrMagnitude;
                    if (d < best) { best = d; pick = e; }
                }
            }
            if (pick != null && pick.Alive)
                Want("auto", pick.Pos, pick.name, PathCol);
            else Active.Remove("auto");
        }

        static bool AutoMatch(int mode, Kind k)
        {
            switch (mode)
            {
                // Mode 2 covers every chest kind plus multishops.
                case 2: return k == Kind.ChestWhite || k == Kind.ChestGreen || k == Kind.ChestRed
                               || k == Kind.ChestLunar || k == Kind.ChestVoid || k == Kind.ChestEquip
                               || k == Kind.ChestCategory || k == Kind.ChestSpecial || k == Kind.Multishop;
                case 3: return k == Kind.Shrine;
                case 4: return k == Kind.Pickup;
                case 5: return k == Kind.Portal;
                // Mode 6 takes any kind except pickups, portals and the teleporter.
                case 6: return k != Kind.Pickup && k != Kind.Portal && k != Kind.Teleporter;
            }
            return false;
        }

        static void Want(string id, Vector3 dest, string label, Color col)
        {
            Route r;
            // A new route starts with valid false and nextAt 0, so Compute calculates it on its
            // next call.
            if (!Active.TryGetValue(id, out r)) { r = new Route { id = id }; Active[id] = r; }
            r.label = label;
            r.color = col;
            // A move of more than 0.5 units (squared 0.25) clears nextAt, so the 0.9 s wait does
            // not delay retargeting.
            if ((r.dest - dest).sqrMagnitude > 0.25f) r.nextAt = 0f;   // цель сдвинулась — пересчитать сразу
            r.dest = dest;
        }

        // ---- Расчёт пути -------------------------------------------
        // Путь ищется не чаще раза в 0.9 с и только если игрок заметно сдвинулся,
        // цель переехала или маршрут ещё не посчитан. За кадр считается не больше
        // одного маршрута; у остальных лишь начальная точка следует за игроком.
        static void RefreshHead(Route r, Vector3 me)
        {
            // Only the start point follows the player; the other points and length stay from the
            // last computation.
            if (r.pts.Count > 0) r.pts[0] = me;
        }

        public static void Compute(CharacterBody body, Vector3 me)
        {
            // The per-frame counter is reset only when the frame number changes.
            if (Time.frameCount != frame)
                { frame = Time.frameCount; computedThisFrame = 0; }
            foreach (KeyValuePair<string, Route> kv in Active)
            {
                Route r = kv.Value;
                // Counts as far only above 4 units (squared 16).
                bool farMoved = (r.computedFrom - me).sqrMagnitude > 16f;
                // A recompute needs both the 0.9 s wait to have passed and a reason. For example,
                // a player who moved 5 units, 1 s after the last compute, triggers one; a 3-unit
                // move with an unchanged dest only moves the head.
                bool expired = Time.unscaledTime >= r.nextAt
                            && (farMoved || !r.valid || (r.computedDest - r.dest).sqrMagnitude > 0.25f);
                if (!r.valid || expired)
                {
                    // Один расчёт за кадр; остальные посчитанные ждут следующего.
                    if (computedThisFrame >= 1 && r.valid)
                    { RefreshHead(r, me); continue; }
                    computedThisFrame++;
                    ComputeOne(r, body, me);
                    r.nextAt = Time.unscaledTime + 0.9f;
                }
                else RefreshHead(r, me);   // между перерасчётами ведём стартовой точкой
            }
        }

        static void ComputeOne(Route r, CharacterBody body, Vector3 me)
        {
            r.pts.Clear();
            r.pts.Add(me);
            r.graphPath = false;
            r.computedFrom = me;
            r.computedDest = r.dest;
            // valid is set before the search. If the search throws, the route remains a straight
            // line and waits for the normal recompute conditions.
            r.valid = true;

            // Путь — по пешему графу сцены (groundNodes), граф только читается.
            // Если путь не найден, остаётся прямая от игрока к цели.
            try
            {
                SceneInfo si = SceneInfo.instance;
                NodeGraph g = si != null ? si.groundNodes : null;
                if (g != null)
                {
                    Path path = new Path(g);
                    NodeGraph.PathRequest req = new NodeGraph.PathRequest();
                    req.path = path;
                    req.startPos = me;
                    req.endPos = r.dest;
                    req.hullClassification = HullClassification.Human;   // человеческие узкие — на дорогу проходят все
                    // Falls back to at least 6 jump height and 7 speed with a body, and 8 and 7
                    // without one.
                    req.maxJumpHeight = body != null ? Mathf.Max(body.maxJumpHeight, 6f) : 8f;
                    req.maxSpeed = body != null ? Mathf.Max(body.moveSpeed, 7f) : 7f;
                    req.maxSlope = 60f;
                    PathTask pt = g.ComputePath(req);
                    // The path is read right after ComputePath returns, and a path with one
                    // waypoint or fewer adds no nodes.
                    if (pt != null && pt.wasReachable && path.waypointsCount > 1)
                    {
                        for (int i = 0; i < path.waypointsCount; i++)
                        {
                            Vector3 p;
                            // Nodes whose position cannot be read are skipped.
                            if (g.GetNodePosition(path[i].nodeIndex, out p)) r.pts.Add(p);
                        }
                        r.graphPath = true;
                    }
                    path.Dispose();
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("path: " + e.Message); }

            // dest is always the last point, so the line ends at the target itself rather than at
            // the nearest graph node.
            r.pts.Add(r.dest);

            float len = 0f;
            // Length is the sum of the segments. For example, (0,0,0), (3,0,4), (3,0,10) gives 5 +
            // 6 = 11.
            for (int i = 1; i < r.pts.Count; i++) len += Vector3.Distance(r.pts[i - 1], r.pts[i]);
            r.length = len;
        }
    }
}
