// Stand-in for the Unity engine (UnityEngine): objects, components, frame state, physics,
// cameras and lights. The host program sets the frame state and sends the messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        internal static readonly List<Object> live = new List<Object>();
        internal bool destroyed;
        string ownName = "";
        public virtual string name { get { return ownName; } set { ownName = value; } }
        public HideFlags hideFlags;

        public Object() { live.Add(this); }
        internal virtual bool Dead => destroyed;

        /// <summary>
        /// Unlike Unity, which destroys at the end of the frame, this stub marks the object dead
        /// and removes it at once; destroying a GameObject here ends only its own components, not
        /// its child objects as Unity does.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o == null) return;
            o.destroyed = true;
            live.Remove(o);
            if (o is GameObject go) foreach (var c in go.components.ToArray()) Destroy(c);
        }
        /// <summary>
        /// Empty in this stub; in Unity it keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return live.OfType<T>().Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();
        }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.Dead, bn = ReferenceEquals(b, null) || b.Dead;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override string ToString() { return name; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public string tag = "Untagged";
        public bool activeSelf = true;
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        void Attach(Component c) { c.gameObject = this; components.Add(c); }

        /// <summary>Adds the component and runs its Awake, as Unity does.</summary>
        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t);
            Attach(c);
            // Only Awake runs here, even on an inactive object; Unity also calls OnEnable right
            // after Awake and delays Awake while the object is inactive.
            c.Invoke("Awake");
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public T GetComponent<T>() where T : class
        {
            foreach (var c in components) if (!c.destroyed && c is T t) return t;
            return null;
        }
        public T[] GetComponentsInChildren<T>() where T : class
        {
            var res = new List<T>();
            foreach (var c in components) if (!c.destroyed && c is T t) res.Add(t);
            foreach (var ch in transform.children) if (ch.gameObject.activeSelf) res.AddRange(ch.gameObject.GetComponentsInChildren<T>());
            return res.ToArray();
        }

        /// <summary>Calls the named method, public or private, on every behaviour of the object.</summary>
        public void SendMessage(string method)
        {
            // A method that no behaviour has is ignored silently here, whereas Unity's SendMessage
            // by default logs an error when nothing receives it.
            foreach (var c in components.ToArray()) if (!c.destroyed && c is Behaviour) c.Invoke(method);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        internal override bool Dead => destroyed || gameObject == null;
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() where T : class { return gameObject.GetComponentsInChildren<T>(); }

        internal void Invoke(string method)
        {
            for (var t = GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }
    }

    public class Behaviour : Component { public bool enabled = true; }
    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// A plain field: unlike Unity, a child's position does not follow its parent, since parent
        /// only links the lists.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Transform parent
        {
            get { return parentT; }
            set { parentT?.children.Remove(this); parentT = value; value?.children.Add(this); }
        }
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
    }

    public static class Debug
    {
        public static void Log(object m) { Console.WriteLine(m); }
        public static void LogException(Exception e) { Console.WriteLine(e); }
    }

    // ------------------------------------------------------------------ frame state

    public static class Time
    {
        public static float unscaledTime, unscaledDeltaTime;
        public static int frameCount;
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        /// <summary>Set by Quit; the host ends its loop when it sees it.</summary>
        public static bool quitRequested;
        public static void Quit() { quitRequested = true; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
        public static ShadowQuality shadows = ShadowQuality.All;
        public static float lodBias = 1f;
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static Rendering.AmbientMode ambientMode;
        public static Color ambientLight;
        public static Rendering.SphericalHarmonicsL2 ambientProbe;
    }

    public enum ShadowQuality { Disable, HardOnly, All }

    public static class Input
    {
        /// <summary>Keys that went down this frame; the host fills and clears it.</summary>
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        /// <summary>Pixels from the bottom-left corner.</summary>
        public static Vector3 mousePosition;
        public static bool GetKeyDown(KeyCode k) { return keysDown.Contains(k); }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        UpArrow, DownArrow, RightArrow, LeftArrow, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPlus, KeypadMinus, KeypadMultiply, KeypadDivide, KeypadEnter, KeypadPeriod,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, BackQuote, Minus, Equals, Comma, Period, Slash,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4,
    }

    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, Used = 12 }

    public class Event
    {
        /// <summary>The event of this OnGUI pass; the host sets it.</summary>
        public static Event current;
        public EventType type;
        public KeyCode keyCode;
        public Vector2 delta;
        Vector2 screenMouse;
        /// <summary>The host gives it in screen pixels; it is read in the current GUI.matrix's space, as in Unity.</summary>
        public Vector2 mousePosition { get { return GUI.FromScreen(screenMouse); } set { screenMouse = value; } }
        public int button;
        public void Use() { type = EventType.Used; }
    }

    // ------------------------------------------------------------------ physics

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
    }

    /// <summary>An axis-aligned box around the object's position.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
    }

    public static class LayerMask
    {
        internal static readonly Dictionary<int, string> names = new Dictionary<int, string>
        {
            { 0, "Default" }, { 1, "TransparentFX" }, { 4, "Water" }, { 11, "World" }, { 13, "Debris" },
        };
        public static string LayerToName(int layer) { return names.TryGetValue(layer, out var n) ? n : ""; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            return Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask, q);
        }

        /// <summary>The nearest box collider of an active object on the masked layers.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            hit = default;
            Vector3 d = direction.normalized;
            float best = float.MaxValue;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (box.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
                // The box ignores the object's rotation and scale, unlike Unity's BoxCollider.
                Vector3 c = box.transform.position + box.center, h = box.size * 0.5f;
                // t0 starts at 0, so an origin inside a box hits it at distance 0; Unity's Raycast
                // does not detect a collider the ray starts inside.
                float t0 = 0f, t1 = maxDistance;
                if (!Slab(origin.x, d.x, c.x - h.x, c.x + h.x, ref t0, ref t1)) continue;
                if (!Slab(origin.y, d.y, c.y - h.y, c.y + h.y, ref t0, ref t1)) continue;
                if (!Slab(origin.z, d.z, c.z - h.z, c.z + h.z, ref t0, ref t1)) continue;
                if (t0 < best) { best = t0; hit = new RaycastHit { point = origin + d * t0, distance = t0, collider = box }; }
            }
            return best < float.MaxValue;
        }

        static bool Slab(float o, float d, float lo, float hi, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1e-8f) return o >= lo && o <= hi;
            float a = (lo - o) / d, b = (hi - o) / d;
            if (a > b) { var s = a; a = b; b = s; }
            t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
            return t0 <= t1;
        }
    }

    // ------------------------------------------------------------------ camera and light

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit, Forward, DeferredLighting, DeferredShading }
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4 }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, depth;
        float aspectSet = -1f;
        public float aspect
        {
            get { return aspectSet > 0 ? aspectSet : targetTexture != null ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height; }
            set { aspectSet = value; }
        }
        public bool orthographic, allowHDR, allowMSAA, useOcclusionCulling;
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public RenderingPath renderingPath;
        public CameraType cameraType;
        public int cullingMask = -1;
        public RenderTexture targetTexture;

        /// <summary>Perspective projection to pixels from the bottom-left; z is the depth in metres.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * v.z;
            if (Math.Abs(t) < 1e-6f) t = 1e-6f;
            // The orthographic flag is not read; Unity projects an orthographic camera without
            // perspective.
            return new Vector3((v.x / (t * aspect) * 0.5f + 0.5f) * w, (v.y / t * 0.5f + 0.5f) * h, v.z);
        }

        /// <summary>No scene renderer: the target is cleared to the background colour.</summary>
        public void Render()
        {
            if (targetTexture != null) targetTexture.Fill(backgroundColor);
        }
    }

    public class Light : Behaviour
    {
        public LightType type;
        public LightShadows shadows;
        public Color color = Color.white;
        public LightRenderMode renderMode;
        public float intensity = 1f;
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        public Bounds bounds;
        public Rendering.ShadowCastingMode shadowCastingMode;
    }

    public class TerrainData : Object { public Vector3 size; }

    public class Terrain : Behaviour
    {
        public static Terrain[] activeTerrains = new Terrain[0];
        public bool drawHeightmap = true;
        public TerrainData terrainData = new TerrainData();
        public Material materialTemplate;
    }
}
