// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine.GUI, GUILayout and styles).
// There is no layout engine and no pixels: GUILayout places controls in a plain flow, and every
// draw in a Repaint pass goes into the ScreenTrace, where GUI.matrix puts it. While GUI.enabled, a
// button or toggle reports one click on a left mouse-up inside it, or when the host has asked to
// press the control with that text (GUI.Press); a slider takes a left press or drag inside it.
// A mouse-up clicks only the control that the left press went down on (Unity's hot control).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class GUIContent
    {
        /// <summary>
        /// Reading none gives a new empty content each time, whereas Unity's GUIContent.none is one
        /// shared instance.
        /// </summary>
        public static GUIContent none => new GUIContent("");
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.white;
        public GUIStyleState Copy() { return (GUIStyleState)MemberwiseClone(); }
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(),
                             onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public TextClipping clipping;
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public GUIStyle() { }
        public GUIStyle(GUIStyle o)
        {
            normal = o.normal.Copy(); hover = o.hover.Copy(); active = o.active.Copy();
            onNormal = o.onNormal.Copy(); onHover = o.onHover.Copy(); onActive = o.onActive.Copy();
            fontSize = o.fontSize; fontStyle = o.fontStyle; alignment = o.alignment; wordWrap = o.wordWrap; clipping = o.clipping;
            padding = new RectOffset(o.padding.left, o.padding.right, o.padding.top, o.padding.bottom);
        }

        /// <summary>Estimated from the text's length and the font size.</summary>
        public Vector2 CalcSize(GUIContent c)
        {
            int fs = fontSize > 0 ? fontSize : 13;
            float k = fontStyle == FontStyle.Bold ? 0.6f : 0.55f;
            // For example, a 13-point, non-bold label "Map" with the skin's label padding of 2 on
            // each side comes out 3*13*0.55 + 4 = 25.45 wide and round(16.9) + 4 = 21 high; Unity
            // measures the font's real glyphs instead.
            return new Vector2((c.text ?? "").Length * fs * k + padding.horizontal, Mathf.Round(fs * 1.3f) + padding.vertical);
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle { padding = new RectOffset(2, 2, 2, 2) };
        public GUIStyle button = new GUIStyle { alignment = TextAnchor.MiddleCenter, padding = new RectOffset(6, 6, 3, 3) };
        public GUIStyle box = new GUIStyle { alignment = TextAnchor.UpperCenter, padding = new RectOffset(4, 4, 4, 4) };
        public GUIStyle toggle = new GUIStyle { padding = new RectOffset(16, 2, 2, 2) };
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            GUI.matrix = Matrix4x4.Translate(pivot) * Matrix4x4.RotateZ(angle) * Matrix4x4.Translate(-(Vector3)pivot) * GUI.matrix;
        }
    }

    public static class GUI
    {
        static GUISkin skinSet;
        public static GUISkin skin { get { return skinSet ?? (skinSet = new GUISkin()); } set { skinSet = value; } }
        public static Color color = Color.white;
        public static bool enabled = true;
        public static int depth;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        static string pressing, hot;
        /// <summary>The host asks for the control with this text to be clicked; null withdraws it.</summary>
        public static void Press(string text) { pressing = text; }
        /// <summary>True while a press waits for its control.</summary>
        public static bool PressPending => pressing != null;

        internal static bool Repaint => Event.current != null && Event.current.type == EventType.Repaint;

        /// <summary>Where GUI.matrix puts a point of GUI space on the screen.</summary>
        internal static Vector2 ToScreen(Vector2 p) { var m = matrix; return new Vector2(m.m00 * p.x + m.m01 * p.y + m.m03, m.m10 * p.x + m.m11 * p.y + m.m13); }

        /// <summary>The point of GUI space that GUI.matrix puts at this screen point.</summary>
        internal static Vector2 FromScreen(Vector2 p)
        {
            var m = matrix;
            float det = m.m00 * m.m11 - m.m01 * m.m10, x = p.x - m.m03, y = p.y - m.m13;
            return new Vector2((m.m11 * x - m.m01 * y) / det, (m.m00 * y - m.m10 * x) / det);
        }

        internal static void Trace(string kind, Rect r, string text, Texture tex = null, Color? tint = null)
        {
            if (!Repaint) return;
            // The rect's centre is moved and its size scaled by the matrix; a turn is kept beside it.
            var m = matrix;
            float sx = new Vector2(m.m00, m.m10).magnitude, sy = new Vector2(m.m01, m.m11).magnitude;
            Vector2 c = ToScreen(r.center);
            ScreenTrace.Add(new ScreenTrace.Item { kind = kind, rect = new Rect(c.x - r.width * sx / 2, c.y - r.height * sy / 2, r.width * sx, r.height * sy),
                turn = Mathf.Atan2(m.m10, m.m00) * Mathf.Rad2Deg, text = text, texture = tex, color = tint ?? color });
        }

        internal static bool Click(Rect r, string text)
        {
            if (!enabled) return false;
            var e = Event.current;
            if (e != null && e.button == 0 && (e.type == EventType.MouseDown || e.type == EventType.MouseUp))
            {
                // As Unity's hot control: the press makes the control under it hot, and only the hot
                // control's own release, still inside it, clicks; a release ends it either way.
                string id = ToScreen(new Vector2(r.x, r.y)) + " " + ToScreen(new Vector2(r.xMax, r.yMax)) + " " + text;
                if (e.type == EventType.MouseDown && r.Contains(e.mousePosition)) { hot = id; e.Use(); return false; }
                if (e.type == EventType.MouseUp && hot == id) { hot = null; e.Use(); return r.Contains(e.mousePosition); }
            }
            if (pressing == null || text != pressing) return false;
            pressing = null;
            return true;
        }

        /// <summary>
        /// Label, Box and Button here record only the text, and Box its normal background, while
        /// the style's colours, font and alignment are ignored; Unity draws with all of them.
        /// </summary>
        public static void Label(Rect r, string text, GUIStyle s) { Trace("label", r, text); }
        public static void Box(Rect r, GUIContent c, GUIStyle s) { Trace("box", r, c.text, s.normal.background); }
        public static bool Button(Rect r, string text, GUIStyle s) { Trace("button", r, text); return Click(r, text); }
        public static bool Button(Rect r, GUIContent c, GUIStyle s) { return Button(r, c.text, s); }
        public static bool Toggle(Rect r, bool on, string text, GUIStyle s) { Trace(on ? "toggle-on" : "toggle", r, text); return Click(r, text) ? !on : on; }
        public static bool Toggle(Rect r, bool on, GUIContent c, GUIStyle s) { return Toggle(r, on, c.text, s); }
        public static void DrawTexture(Rect r, Texture t) { Trace("texture", r, null, t); }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alpha) { Trace("texture", r, null, t); }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alpha, float aspect, Color c, float bw, float br) { Trace("texture", r, null, t, c * color); }
        public static void DrawTextureWithTexCoords(Rect r, Texture t, Rect uv) { Trace("texture", r, null, t); }
        public static void DrawTextureWithTexCoords(Rect r, Texture t, Rect uv, bool alpha) { Trace("texture", r, null, t); }
    }

    public class GUILayoutOption
    {
        internal readonly char kind;
        internal readonly float value;
        internal GUILayoutOption(char kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUILayoutUtility
    {
        class Group { public float x, y, x0, y0, w, h; public bool horizontal; }
        static readonly Stack<Group> groups = new Stack<Group>();
        static Rect last;

        internal static void Push(Rect r, bool horizontal) { groups.Push(new Group { x = r.x, y = r.y, x0 = r.x, y0 = r.y, horizontal = horizontal }); }
        internal static void Push(bool horizontal) { var p = Next(0, 0, false); Push(new Rect(p.x, p.y, 0, 0), horizontal); }
        internal static void Pop()
        {
            if (groups.Count == 0) return;
            var g = groups.Pop();
            if (groups.Count > 0) Next(g.w, g.h, true);
        }

        /// <summary>Places the next control in the flow: across in a horizontal group, down otherwise.</summary>
        static Rect Next(float w, float h, bool advance)
        {
            if (groups.Count == 0) return new Rect(0, 0, w, h);
            var g = groups.Peek();
            var r = new Rect(g.x, g.y, w, h);
            if (!advance) return r;
            // Controls here sit a fixed 4 units apart in the flow, whereas Unity spaces them by
            // their styles' margins.
            if (g.horizontal) { g.x += w + 4; g.w = g.x - g.x0; g.h = Mathf.Max(g.h, h); }
            else { g.y += h + 4; g.h = g.y - g.y0; g.w = Mathf.Max(g.w, w); }
            return last = r;
        }

        internal static Rect Place(GUIStyle s, string text, GUILayoutOption[] opts)
        {
            Vector2 size = s != null ? s.CalcSize(new GUIContent(text)) : new Vector2(100, 20);
            foreach (var o in opts)
            {
                if (o.kind == 'w') size.x = o.value;
                else if (o.kind == 'm') size.x = Mathf.Max(size.x, o.value);
                else if (o.kind == 'h') size.y = o.value;
            }
            return Next(size.x, size.y, true);
        }

        /// <summary>
        /// The w and h arguments are ignored here. With the empty style the rect comes out 0 wide
        /// and 17 high (13*1.3 rounded) unless a Width or Height option sets it, whereas Unity
        /// reserves w by h.
        /// </summary>
        public static Rect GetRect(float w, float h, params GUILayoutOption[] opts) { return Place(new GUIStyle(), "", opts); }
        public static Rect GetLastRect() { return last; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float w) { return new GUILayoutOption('w', w); }
        public static GUILayoutOption MinWidth(float w) { return new GUILayoutOption('m', w); }
        public static GUILayoutOption Height(float h) { return new GUILayoutOption('h', h); }

        public static void BeginArea(Rect r) { GUILayoutUtility.Push(r, false); }
        public static void EndArea() { GUILayoutUtility.Pop(); }
        public static void BeginHorizontal(params GUILayoutOption[] o) { GUILayoutUtility.Push(true); }
        public static void EndHorizontal() { GUILayoutUtility.Pop(); }
        public static void BeginVertical(GUIStyle s, params GUILayoutOption[] o) { GUILayoutUtility.Push(false); }
        public static void EndVertical() { GUILayoutUtility.Pop(); }
        /// <summary>
        /// The scroll position comes back unchanged, and nothing is clipped or scrolled here,
        /// unlike Unity, which returns the position after the user's scroll input.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 pos, params GUILayoutOption[] o) { GUILayoutUtility.Push(false); return pos; }
        public static void EndScrollView() { GUILayoutUtility.Pop(); }
        /// <summary>
        /// Space places a px-by-px square plus the 4-unit gap, so in a vertical group it also
        /// widens the group to at least px; Unity adds px only along the group's direction.
        /// </summary>
        public static void Space(float px) { GUILayoutUtility.Place(null, "", new[] { Width(px), Height(px) }); }

        public static void Label(string text, GUIStyle s, params GUILayoutOption[] o) { GUI.Label(GUILayoutUtility.Place(s, text, o), text, s); }
        public static bool Button(string text, GUIStyle s, params GUILayoutOption[] o) { return GUI.Button(GUILayoutUtility.Place(s, text, o), text, s); }
        public static bool Toggle(bool on, string text, GUIStyle s, params GUILayoutOption[] o) { return GUI.Toggle(GUILayoutUtility.Place(s, text, o), on, text, s); }
        public static float HorizontalSlider(float v, float min, float max, params GUILayoutOption[] o)
        {
            Rect r = GUILayoutUtility.Place(null, "", o);
            GUI.Trace("slider", r, v.ToString("0.###", CultureInfo.InvariantCulture));
            var e = Event.current;
            // The mouse's x across the slider sets the value: min at its left edge, max at its right.
            if (GUI.enabled && e != null && (e.type == EventType.MouseDown || e.type == EventType.MouseDrag) && e.button == 0 && r.Contains(e.mousePosition))
            { v = min + (max - min) * Mathf.Clamp((e.mousePosition.x - r.x) / r.width, 0f, 1f); e.Use(); }
            return v;
        }
    }
}
