// Stand-in for the game's own assemblies (RoR2, RoR2.UI, RoR2.Navigation, RoR2.ConVar): plain
// data holders that the host fills, a token table, team lists, and a ground node graph that
// really searches its links.
using System;
using System.Collections.Generic;
using System.Linq;
using KinematicCharacterController;
using UnityEngine;

namespace RoR2
{
    public enum SceneType { Invalid = -1, Menu, Stage, Cutscene, Intermission, TimedIntermission, UntimedStage }
    public enum TeamIndex { None = -1, Neutral, Player, Monster, Lunar, Void, Count }
    public enum HullClassification { Human, Golem, BeetleQueen, Count }
    public enum CostTypeIndex { None, Money, PercentHealth, LunarCoin, WhiteItem, GreenItem, RedItem, Equipment, BossItem, LunarItemOrEquipment }

    public struct LayerIndex
    {
        public int intVal;
        public int mask => 1 << intVal;
        public static readonly LayerIndex defaultLayer = new LayerIndex { intVal = 0 };
        public static readonly LayerIndex transparentFX = new LayerIndex { intVal = 1 };
        public static readonly LayerIndex water = new LayerIndex { intVal = 4 };
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex debris = new LayerIndex { intVal = 13 };
    }

    public static class Language
    {
        /// <summary>Token to text; the host fills it.</summary>
        public static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        public static string currentLanguageName = "en";
        /// <summary>An unknown token comes back as itself.</summary>
        public static string GetString(string token) { return token != null && tokens.TryGetValue(token, out var s) ? s : token; }
    }

    public class SceneDef
    {
        public string cachedName, nameToken;
        public SceneType sceneType;
    }

    public static class SceneCatalog
    {
        public static readonly List<SceneDef> allSceneDefs = new List<SceneDef>();
        public static SceneDef mostRecentSceneDef;
        public static SceneDef GetSceneDefFromSceneName(string name) { return allSceneDefs.FirstOrDefault(s => s.cachedName == name); }
    }

    public class Run : MonoBehaviour
    {
        public static Run instance;
        public bool isGameOverServer;
        public int stageClearCount;
        /// <summary>Counts the stage just cleared and moves on to the next scene.</summary>
        public void AdvanceStage(SceneDef next) { stageClearCount++; SceneCatalog.mostRecentSceneDef = next; }
    }

    public class PreGameController : MonoBehaviour { public static PreGameController instance; }

    public class Console : MonoBehaviour
    {
        public static Console instance;
        /// <summary>
        /// The command is only logged, not run, unlike the game's console, which executes it.
        /// </summary>
        public void SubmitCmd(object sender, string cmd, bool recordSubmit) { UnityEngine.Debug.Log("[console] " + cmd); }
    }

    public class LocalUser
    {
        public CharacterBody cachedBody;
        public CameraRigController cameraRigController;
        public Rewired.Player inputPlayer;
    }

    public static class LocalUserManager
    {
        public static readonly List<LocalUser> readOnlyLocalUsersList = new List<LocalUser>();
        public static LocalUser GetFirstLocalUser() { return readOnlyLocalUsersList.Count > 0 ? readOnlyLocalUsersList[0] : null; }
    }

    public class CameraRigController : MonoBehaviour
    {
        public Camera sceneCam;
        public GameObject target;
    }

    public class InputBankTest : MonoBehaviour { public Vector3 aimDirection = Vector3.forward; }
    public class HealthComponent : MonoBehaviour { public bool alive = true; }
    public class CharacterMotor : MonoBehaviour { public KinematicCharacterMotor Motor; }

    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken = "";
        public CharacterMaster master;
        public InputBankTest inputBank;
        public HealthComponent healthComponent;
        public CharacterMotor characterMotor;
        public float maxJumpHeight = 4f, moveSpeed = 7f;
        public bool isChampion, isBoss, isElite, isPlayerControlled;
        public Texture portraitIcon;
        public string GetDisplayName() { return Language.GetString(baseNameToken); }
    }

    public class CharacterMaster : MonoBehaviour { public PlayerCharacterMasterController playerCharacterMasterController; }
    public class PlayerCharacterMasterController : MonoBehaviour
    {
        public string nickname = "";
        public string GetDisplayName() { return nickname; }
    }

    public class TeamComponent : MonoBehaviour
    {
        static readonly List<TeamComponent>[] members = Enumerable.Range(0, (int)TeamIndex.Count).Select(i => new List<TeamComponent>()).ToArray();
        static readonly List<TeamComponent> none = new List<TeamComponent>();
        TeamIndex team = TeamIndex.None;
        public CharacterBody body;
        public TeamIndex teamIndex
        {
            get { return team; }
            set { ListOf(team).Remove(this); team = value; if (ListOf(team) != none) ListOf(team).Add(this); }
        }
        static List<TeamComponent> ListOf(TeamIndex t) { return t >= 0 && t < TeamIndex.Count ? members[(int)t] : none; }
        /// <summary>The members registered on the team; an empty list for a team out of range.</summary>
        public static IReadOnlyList<TeamComponent> GetTeamMembers(TeamIndex t) { return ListOf(t); }
    }

    public static class InstanceTracker
    {
        /// <summary>The live instances of T.</summary>
        public static List<T> GetInstancesList<T>() where T : Component
        {
            // A new list of every live T, enabled or not, is built on each call, where the game's
            // tracker returns only the instances that registered themselves with it.
            return UnityEngine.Object.live.OfType<T>().Where(c => c != null).ToList();
        }
    }

    public class HoldoutZoneController : MonoBehaviour { public float charge, currentRadius, baseRadius = 60f; }

    public class TeleporterInteraction : MonoBehaviour
    {
        public static TeleporterInteraction instance;
        public HoldoutZoneController holdoutZoneController;
        public bool isCharging, isCharged;
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        public bool available = true;
        public string displayNameToken = "";
        public int cost;
        public CostTypeIndex costType = CostTypeIndex.Money;
        public string GetDisplayName() { return Language.GetString(displayNameToken); }
    }

    public class BarrelInteraction : MonoBehaviour { public bool Networkopened; }
    public class SceneExitController : MonoBehaviour { }

    public struct PickupIndex
    {
        public int value;
        public PickupIndex(int v) { value = v; }
        public bool isValid => value >= 0;
        public static readonly PickupIndex none = new PickupIndex(-1);
    }

    public class GenericPickupController : MonoBehaviour { public PickupIndex pickupIndex = PickupIndex.none; }

    public class PickupDef
    {
        public Color baseColor;
        public string nameToken;
        public Texture iconTexture;
        public Sprite iconSprite;
    }

    public static class PickupCatalog
    {
        public static readonly List<PickupDef> entries = new List<PickupDef>();
        public static PickupDef GetPickupDef(PickupIndex i) { return i.value >= 0 && i.value < entries.Count ? entries[i.value] : null; }
    }

    public class PingerController : MonoBehaviour
    {
        public struct PingInfo
        {
            public bool active;
            public Vector3 origin;
            public GameObject targetGameObject;
        }
        public PingInfo currentPing;
    }

    public class SceneInfo : MonoBehaviour
    {
        public static SceneInfo instance;
        public Navigation.NodeGraph groundNodes;
    }
}

namespace RoR2.Navigation
{
    public struct NodeIndex
    {
        public int nodeIndex;
        public NodeIndex(int i) { nodeIndex = i; }
    }

    public class NodeGraph
    {
        public class Node { public Vector3 position; public readonly List<int> links = new List<int>(); }
        public readonly List<Node> nodes = new List<Node>();

        public int AddNode(Vector3 p) { nodes.Add(new Node { position = p }); return nodes.Count - 1; }
        public void Link(int a, int b) { nodes[a].links.Add(b); nodes[b].links.Add(a); }

        public class PathRequest
        {
            public Path path;
            public Vector3 startPos, endPos;
            public HullClassification hullClassification;
            public float maxJumpHeight, maxSpeed, maxSlope;
        }

        public bool GetNodePosition(NodeIndex i, out Vector3 p)
        {
            bool ok = i.nodeIndex >= 0 && i.nodeIndex < nodes.Count;
            p = ok ? nodes[i.nodeIndex].position : Vector3.zero;
            return ok;
        }

        int Nearest(Vector3 p)
        {
            int best = -1; float bd = float.MaxValue;
            for (int i = 0; i < nodes.Count; i++)
            {
                float d = (nodes[i].position - p).sqrMagnitude;
                if (d < bd) { bd = d; best = i; }
            }
            return best;
        }

        /// <summary>Breadth-first search over the links, from the node nearest the start to the one nearest the end.</summary>
        public PathTask ComputePath(PathRequest req)
        {
            // Unlike the game's pathfinder, this search ignores the hull, jump height, speed and
            // slope in the request and the distances between nodes, so it finds the path with the
            // fewest links, and the task is already complete on return. For example, with links
            // 0-1, 1-2 and 0-2, a path from node 0 to node 2 gives the waypoints 0 and 2, whatever
            // the lengths.
            var task = new PathTask();
            req.path.waypoints.Clear();
            int from = Nearest(req.startPos), to = Nearest(req.endPos);
            if (from < 0) return task;
            var prev = new Dictionary<int, int> { { from, -1 } };
            var q = new Queue<int>();
            q.Enqueue(from);
            while (q.Count > 0 && !prev.ContainsKey(to))
            {
                int n = q.Dequeue();
                foreach (int m in nodes[n].links) if (!prev.ContainsKey(m)) { prev[m] = n; q.Enqueue(m); }
            }
            if (!prev.ContainsKey(to)) return task;
            for (int n = to; n >= 0; n = prev[n]) req.path.waypoints.Insert(0, new Path.Waypoint { nodeIndex = new NodeIndex(n) });
            task.wasReachable = true;
            return task;
        }
    }

    public class PathTask { public bool wasReachable; }

    public class Path : IDisposable
    {
        public struct Waypoint { public NodeIndex nodeIndex; }
        internal readonly List<Waypoint> waypoints = new List<Waypoint>();
        public Path(NodeGraph g) { }
        public int waypointsCount => waypoints.Count;
        public Waypoint this[int i] => waypoints[i];
        public void Dispose() { waypoints.Clear(); }
    }
}

namespace RoR2.ConVar
{
    public class BoolConVar
    {
        public bool value;
        public BoolConVar(bool v) { value = v; }
    }
}

namespace RoR2.UI
{
    public class HUD : MonoBehaviour { public static readonly ConVar.BoolConVar cvHudEnable = new ConVar.BoolConVar(true); }
    public class PauseScreenController : MonoBehaviour { public static readonly List<PauseScreenController> instancesList = new List<PauseScreenController>(); }

    public class MPEventSystem : UnityEngine.EventSystems.EventSystem
    {
        public static readonly List<MPEventSystem> readOnlyInstancesList = new List<MPEventSystem>();
        public int cursorOpenerCount;
    }
}
