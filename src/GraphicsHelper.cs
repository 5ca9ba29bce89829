/*
 * Draws screen-space lines, circles, rings, fans, rectangles and shadowed text, and edits
 * RenderTextures in place to brighten them or cut them to a circle. Init must run first: it
 * creates the shared white texture, picks a shader and builds the one material every GL path uses.
 * Each geometry call uses GL triangles through that material when it exists, and IMGUI texture
 * draws otherwise. Screen coordinates are pixels with the origin at the top left and y pointing
 * down. Lift and MaskCircle switch the material's blend factors and then reset them to normal
 * alpha blending, which the other GL calls also reapply before drawing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
namespace OmniMap
{
    /// <summary>Screen and RenderTexture drawing helpers. Geometry goes through a plain
    /// "Hidden/Internal-Colored" material when it is available, with IMGUI fallbacks otherwise.</summary>
    public static class GraphicsHelper
    {
        /// <summary>
        /// 1x1 white texture that IMGUI rectangles and lines are tinted from; being non-null also
        /// marks Init as already done.
        /// </summary>
        public static Texture2D White;
        /// <summary>
        /// Shared GL material; null means no usable shader was found and every caller takes its
        /// IMGUI path or draws nothing.
        /// </summary>
        static Material mat;
        static bool fullBlend;   // true = real source-alpha blending available
        /// <summary>
        /// Built once by Init as space-separated "name=True/False" entries followed by
        /// "using=&lt;shader&gt;".
        /// </summary>
        public static string ShaderReport = "";

        public static void Init()
        {
            // Repeat calls return here, so the material and the report are built only once.
            if (White != null) return;
            White = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            White.SetPixel(0, 0, Color.white);
            White.Apply();
            White.hideFlags = HideFlags.HideAndDontSave;

            Shader sh = SafeFind("Hidden/Internal-Colored");
            // Only the preferred shader counts as full blending; UI/Default or Sprites/Default
            // still give a material, but CanMask stays false and BlendNormal leaves their blend
            // state alone.
            fullBlend = sh != null;
            if (sh == null)
            {
                // Fallback shaders, used only when the preferred one is missing.
                foreach (var n in new[] { "UI/Default", "Sprites/Default" })
                {
                    sh = SafeFind(n);
                    if (sh != null) break;
                }
            }
            if (sh != null)
            {
                mat = new Material(sh);
                mat.hideFlags = HideFlags.HideAndDontSave;
                // SetInt skips any property the chosen shader lacks, so these lines set normal
                // alpha blending, no culling, no depth write and always-pass depth test only where
                // the shader exposes them.
                SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
                SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
                SetInt("_Cull", (int)CullMode.Off);
                SetInt("_ZWrite", 0);
                SetInt("_ZTest", (int)CompareFunction.Always);
            }

            // Record which candidate shaders exist in this build and which one is in use.
            var shaderNames = new[] {
                "Hidden/Internal-Colored", "UI/Default", "Sprites/Default",
                "Legacy Shaders/Diffuse", "Legacy Shaders/VertexLit", "Standard", "Unlit/Color",
                "Unlit/Texture", "Hidden/Internal-DepthNormalsTexture", "Mobile/Diffuse", "Diffuse",
            };
            // Every name is looked up again here, which also lists the fallback candidates that
            // were never tried.
            foreach (var nm in shaderNames)
                ShaderReport += nm + "=" + (SafeFind(nm) != null) + " ";
            ShaderReport += "using=" + (sh != null ? sh.name : "none(IMGUI fallback)");
        }

        /// <summary>Looks the shader up among the already-loaded shaders first, then falls back to
        /// Shader.Find; any exception yields null.</summary>
        static Shader SafeFind(string name)
        {
            try
            {
                // A shader already loaded in memory is matched by exact name before Shader.Find is
                // tried.
                var all = Resources.FindObjectsOfTypeAll<Shader>();
                for (int i = 0; i < all.Length; i++)
                    if (all[i] != null && all[i].name == name) return all[i];
            }
            catch (Exception) { }
            // Reached when no loaded shader matched or the search threw.
            try { return Shader.Find(name); }
            catch (Exception) { return null; }
        }

        public static bool GLReady => mat != null;
        /// <summary>True when real source-alpha blending is available — what geometry needs to be a
        /// usable partial/feathered mask. False when only a fallback shader was found.</summary>
        public static bool CanMask => mat != null && fullBlend;
        /// <summary>
        /// Needs mat to be non-null; Init only calls it right after creating the material.
        /// </summary>
        static void SetInt(string prop, int v) { if (mat.HasProperty(prop)) mat.SetInt(prop, v); }

        /// <summary>Textured circle on screen, drawn with GL.</summary>
        public static void CircleTex(Vector2 c, float r, Texture tex, Color col, int seg = 96)
        {
            // CircleTex never sets blend factors itself, so it uses the normal blending that Init,
            // BlendNormal, Lift and MaskCircle leave behind.
            if (mat == null || tex == null) return;
            mat.mainTexture = tex;
            mat.SetPass(0);
            Begin(Screen.width, Screen.height);
            GL.Begin(GL.TRIANGLES);
            GL.Color(col);
            for (int i = 0; i < seg; i++)
            {
                // Each of the seg wedges spans 2π/seg radians; with seg = 96 that is 3.75 degrees.
                float a0 = i / (float)seg * Mathf.PI * 2f, a1 = (i + 1) / (float)seg * Mathf.PI * 2f;
                float ca0 = Mathf.Cos(a0), sa0 = Mathf.Sin(a0), ca1 = Mathf.Cos(a1), sa1 = Mathf.Sin(a1);
                GL.TexCoord2(0.5f, 0.5f); V(c);
                // The v coordinate uses minus sine because screen y points down while texture v
                // points up, so the texture appears upright.
                GL.TexCoord2(0.5f + 0.5f * ca0, 0.5f - 0.5f * sa0); V(new Vector2(c.x + ca0 * r, c.y + sa0 * r));
                GL.TexCoord2(0.5f + 0.5f * ca1, 0.5f - 0.5f * sa1); V(new Vector2(c.x + ca1 * r, c.y + sa1 * r));
            }
            GL.End();
            End();
            // The texture is cleared so later solid-color draws on the same material are not
            // textured.
            mat.mainTexture = null;
        }

        static void BlendNormal()
        {
            // Lift and MaskCircle switch to One/One or One/Zero, so each GL draw restores
            // source-alpha blending first.
            if (fullBlend) { mat.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha); mat.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha); }
        }

        // ---- Pixel-space drawing ----------------------------------------------------------------
        // Pixel-space matrix: (0,0) at TOP-left, x right, y down, in target pixels.

        /// <summary>Pushes a pixel matrix of the given size for drawing geometry.</summary>
        public static void Begin(int w, int h, bool target = false)
        {
            // Passing bottom = h and top = 0 flips y, which puts (0,0) at the top left.
            GL.PushMatrix(); GL.LoadPixelMatrix(0, w, h, 0);
        }

        /// <summary>Restores the matrix changed by Begin.</summary>
        public static void End() { GL.PopMatrix(); }

        /// <summary>Draw the polyline with a width.</summary>
        public static void Polyline(IList<Vector2> p, float width, Color c, bool dashed = false)
        {
            // Polyline has no IMGUI path, so it draws nothing without a material, and fewer than
            // two points draw nothing either.
            if (mat == null || p.Count < 2) return;
            BlendNormal();
            mat.SetPass(0); Begin(Screen.width, Screen.height);
            GL.Begin(GL.TRIANGLES);
            GL.Color(c);
            float hw = width * 0.5f;
            // Dash and gap lengths grow with width once width exceeds 2; for width 4, hw = 2,
            // dashes are 24 px and gaps 16 px.
            float on = 12f * Mathf.Max(1f, width * 0.5f), off = 8f * Mathf.Max(1f, width * 0.5f);
            float phase = 0f; // pixels already spent in the current dash/gap run, carried across segments
            bool drawing = true;
            for (int i = 1; i < p.Count; i++)
            {
                Vector2 a = p[i - 1], b = p[i];
                Vector2 d = b - a; float len = d.magnitude;
                // Points closer than 0.01 px give no usable direction and are skipped without
                // breaking the dash phase.
                if (len < 0.01f) continue;
                Vector2 dir = d / len;
                if (!dashed) { Quad(a, b, dir, hw); continue; }
                // Dash runs continue across segment boundaries (phase carries over) rather than
                // restarting at every joint, so a polyline of many short segments still reads as
                // one continuous dashed line.
                float t = 0f;
                // Trace with width 4: a 10 px segment leaves phase 10 in a dash; the next segment
                // first takes 14 px to finish that 24 px dash, then a 16 px gap, then starts a new
                // dash.
                while (t < len)
                {
                    float run = drawing ? on : off;
                    float take = Mathf.Min(run - phase, len - t);
                    if (drawing) Quad(a + dir * t, a + dir * (t + take), dir, hw);
                    t += take; phase += take;
                    // The 0.001 tolerance absorbs float drift so a run that is essentially
                    // complete still flips between dash and gap.
                    if (phase >= run - 0.001f) { phase = 0f; drawing = !drawing; }
                }
            }
            GL.End(); End();
        }

        /// <summary>Independent segments (letterbox edges, grid lines, sector dividers).</summary>
        public static void Segments(List<Vector2> pairs, float width, Color c, bool dashed)
        {
            // Points are read in pairs (0-1, 2-3, …); a trailing odd point is ignored.
            if (pairs.Count < 2) return;
            if (mat == null) { SegmentsIMGUI(pairs, width, c, dashed); return; }
            BlendNormal(); mat.SetPass(0); Begin(Screen.width, Screen.height);
            GL.Begin(GL.TRIANGLES);
            GL.Color(c);
            float hw = width * 0.5f;
            // These lengths differ from Polyline's; for width 2 a dash is 14 px and a gap 10 px.
            float on = 10f + width * 2f, off = 7f + width * 1.5f;
            for (int i = 0; i + 1 < pairs.Count; i += 2)
            {
                Vector2 a = pairs[i], b = pairs[i + 1];
                Vector2 d = b - a; float len = d.magnitude;
                if (len < 0.01f) continue;
                Vector2 dir = d / len;
                if (!dashed) { Quad(a, b, dir, hw); continue; }
                // The pattern restarts at each segment's start; a 30 px segment at width 2 gets
                // dashes over 0–14 and 24–30.
                for (float t = 0; t < len; t += on + off) Quad(a + dir * t, a + dir * Mathf.Min(len, t + on), dir, hw);
            }
            GL.End(); End();
        }

        static void SegmentsIMGUI(List<Vector2> pairs, float width, Color c, bool dashed)
        {
            // Same dash lengths as the GL path, so both paths give the same dashed segments.
            float on = 10f + width * 2f, off = 7f + width * 1.5f;
            for (int i = 0; i + 1 < pairs.Count; i += 2)
            {
                Vector2 a = pairs[i], b = pairs[i + 1];
                float len = (b - a).magnitude;
                if (len < 0.01f) continue;
                if (!dashed) { Line(a, b, width, c); continue; }
                Vector2 dir = (b - a) / len;
                for (float t = 0; t < len; t += on + off) Line(a + dir * t, a + dir * Mathf.Min(len, t + on), width, c);
            }
        }

        static Texture2D discTex;
        /// <summary>
        /// Built once and reused for every radius; GUI.DrawTexture stretches it to a 2r square and
        /// tints it with col.
        /// </summary>
        static void DiscIMGUI(Vector2 c, float r, Color col)
        {
            if (discTex == null)
            {
                discTex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
                discTex.hideFlags = HideFlags.HideAndDontSave;
                for (int py = 0; py < 64; py++)
                    for (int px = 0; px < 64; px++)
                    {
                        float dx = px + 0.5f - 32f, dy = py + 0.5f - 32f;
                        // Alpha is 1 up to radius 31 and fades to 0 over the last pixel; a pixel
                        // centre 31.5 from the middle gets 0.5.
                        discTex.SetPixel(px, py, new Color(1, 1, 1, Mathf.Clamp01(32f - Mathf.Sqrt(dx * dx + dy * dy))));
                    }
                discTex.Apply();
            }
            GUI.DrawTexture(new Rect(c.x - r, c.y - r, r * 2, r * 2), discTex, ScaleMode.StretchToFill, true, 0f, col, 0, 0);
        }

        static GUIStyle shadowStyle;

        /// <summary>
        /// Relies on Init having created White.
        /// </summary>
        public static void Rect(Rect r, Color c)
        {
            GUI.DrawTexture(r, White, ScaleMode.StretchToFill, true, 0f, c, 0, 0);
        }
        /// <summary>
        /// All four bands lie inside r, and each corner is covered by two of them.
        /// </summary>
        public static void Frame(Rect r, float w, Color c)
        {
            Rect(new Rect(r.x, r.y, r.width, w), c);
            Rect(new Rect(r.x, r.yMax - w, r.width, w), c);
            Rect(new Rect(r.x, r.y, w, r.height), c);
            Rect(new Rect(r.xMax - w, r.y, w, r.height), c);
        }
        public static void Text(Rect r, string s, int size, Color c, TextAnchor a = TextAnchor.MiddleCenter, bool bold = false)
        {
            // One lazily built style, shared with Measure so measured sizes match drawn text.
            if (shadowStyle == null) shadowStyle = new GUIStyle(GUI.skin.label) { wordWrap = false, clipping = TextClipping.Overflow };
            shadowStyle.fontSize = size; shadowStyle.alignment = a; shadowStyle.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            // Two-layer shadow, then the text itself.
            var prev = GUI.color;
            // Shadows use 90% of the text alpha, so faded text gets a faded shadow.
            GUI.color = new Color(0, 0, 0, 0.9f * c.a);
            // The style colour stays white so GUI.color alone sets the tint of both the shadow and
            // the text.
            shadowStyle.normal.textColor = Color.white;
            GUI.Label(new Rect(r.x + 1, r.y + 1, r.width, r.height), s, shadowStyle);
            // The two shadow copies sit one pixel down and one pixel to each side.
            GUI.Label(new Rect(r.x - 1, r.y + 1, r.width, r.height), s, shadowStyle);
            GUI.color = c;
            GUI.Label(r, s, shadowStyle);
            GUI.color = prev;
        }

        /// <summary>Pixel size for the lettering, measured with the same style Text draws with.</summary>
        public static Vector2 Measure(string s, int size, bool bold = false)
        {
            // Alignment is not set here because it does not change the measured size.
            if (shadowStyle == null) shadowStyle = new GUIStyle(GUI.skin.label) { wordWrap = false, clipping = TextClipping.Overflow };
            shadowStyle.fontSize = size; shadowStyle.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            return shadowStyle.CalcSize(new GUIContent(s));
        }

        /// <summary>One line as a rotated IMGUI tile.</summary>
        static void Line(Vector2 a, Vector2 b, float w, Color c)
        {
            Vector2 d = b - a; float len = d.magnitude;
            if (len < 0.01f) return;
            Matrix4x4 save = GUI.matrix;
            // Rotating about a makes the rect below, laid along +x from a, lie along a→b.
            GUIUtility.RotateAroundPivot(Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg, a);
            // The band is w tall and centred on a.y, so the line's thickness is centred on the
            // segment.
            GUI.DrawTexture(new Rect(a.x, a.y - w * 0.5f, len, w), White, ScaleMode.StretchToFill, true, 0f, c, 0, 0);
            GUI.matrix = save;
        }

        /// <summary>Filled circle: a triangle fan in the vertex color, or an IMGUI disc texture
        /// when GL drawing is unavailable.</summary>
        public static void Disc(Vector2 c, float r, Color col, int seg = 48)
        {
            // The fallback ignores seg; the disc texture always has its own fixed resolution.
            if (mat == null) { DiscIMGUI(c, r, col); return; }
            BlendNormal();
            mat.SetPass(0); Begin(Screen.width, Screen.height);
            GL.Begin(GL.TRIANGLES);
            GL.Color(col);
            // Each of the seg triangles joins the centre to two neighbouring rim points.
            for (int i = 0; i < seg; i++)
            {
                float a0 = i / (float)seg * Mathf.PI * 2f, a1 = (i + 1) / (float)seg * Mathf.PI * 2f;
                V(c);
                V(new Vector2(c.x + Mathf.Cos(a0) * r, c.y + Mathf.Sin(a0) * r));
                V(new Vector2(c.x + Mathf.Cos(a1) * r, c.y + Mathf.Sin(a1) * r));
            }
            GL.End(); End();
        }

        /// <summary>Triangle fan from `c` through consecutive points of `pts`.</summary>
        public static void Fan(Vector2 c, List<Vector2> pts, Color col)
        {
            // With fewer than two points there is no triangle to make.
            if (pts.Count < 2) return;
            if (mat == null)
            {
                // GL unavailable: one wide line per point instead.
                for (int i = 0; i + 1 < pts.Count; i++) Line(c, pts[i], Mathf.Max(2f, (pts[i + 1] - pts[i]).magnitude + 1f), col);
                return;
            }
            BlendNormal();
            mat.SetPass(0); Begin(Screen.width, Screen.height);
            GL.Begin(GL.TRIANGLES);
            GL.Color(col);
            // n points give n-1 triangles, all sharing c.
            for (int i = 0; i + 1 < pts.Count; i++) { V(c); V(pts[i]); V(pts[i + 1]); }
            GL.End(); End();
        }
        static void Quad(Vector2 a, Vector2 b, Vector2 dir, float hw)
        {
            // Rotating dir by 90 degrees and scaling by hw gives the offset to each edge of the
            // band.
            Vector2 n = new Vector2(-dir.y, dir.x) * hw;
            Vector2 p0 = a + n, p1 = a - n, p2 = b + n, p3 = b - n;
            // Two triangles share the p1–p2 diagonal and cover the rectangle from a to b.
            V(p0); V(p1); V(p2); V(p2); V(p1); V(p3);
        }
        static void V(Vector2 v) => GL.Vertex3(v.x, v.y, 0);
        public static void Ring(Vector2 c, float rx, float ry, float width, Color col, int seg = 72)
        {
            if (mat == null)
            {
                var pts = new List<Vector2>();
                // The fallback always uses 40 chords and ignores seg; each chord's two ends are
                // added as one pair for SegmentsIMGUI.
                for (int i = 0; i < 40; i++)
                {
                    float a0 = i / 40f * Mathf.PI * 2, a1 = (i + 1) / 40f * Mathf.PI * 2;
                    pts.Add(new Vector2(c.x + Mathf.Cos(a0) * rx, c.y + Mathf.Sin(a0) * ry));
                    pts.Add(new Vector2(c.x + Mathf.Cos(a1) * rx, c.y + Mathf.Sin(a1) * ry));
                }
                SegmentsIMGUI(pts, width, col, false);
                return;
            }
            BlendNormal(); mat.SetPass(0); Begin(Screen.width, Screen.height);
            GL.Begin(GL.TRIANGLES);
            GL.Color(col);
            float h = width * 0.5f;
            Vector2 pA = Vector2.zero, pB = Vector2.zero;
            // The loop runs seg + 1 times so the last point, at 2π, meets the first and closes the
            // ring.
            for (int i = 0; i <= seg; i++)
            {
                float a = i / (float)seg * Mathf.PI * 2;
                float cs = Mathf.Cos(a), sn = Mathf.Sin(a);
                // The band lies width/2 outside and width/2 inside the ellipse with radii rx, ry.
                Vector2 o = new Vector2(c.x + cs * (rx + h), c.y + sn * (ry + h));
                Vector2 inr = new Vector2(c.x + cs * (rx - h), c.y + sn * (ry - h));
                // Each step after the first joins the previous outer and inner points to the
                // current ones with two triangles.
                if (i > 0) { V(pA); V(pB); V(o); V(o); V(pB); V(inr); }
                pA = o; pB = inr;
            }
            GL.End(); End();
        }
        /// <summary>Additively lift an RT's color content: every channel goes up by `a` (clipped
        /// at 1), alpha is untouched. Restores normal blending afterwards.</summary>
        public static void Lift(RenderTexture rt, float a)
        {
            // Needs real blending; amounts of 0.002 or less are skipped as having no visible
            // effect.
            if (!CanMask || rt == null || a <= 0.002f) return;
            RenderTexture save = RenderTexture.active;
            RenderTexture.active = rt;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, rt.width, rt.height, 0);
            // One/One adds the vertex colour to what is already in the texture.
            mat.SetInt("_SrcBlend", (int)BlendMode.One);
            mat.SetInt("_DstBlend", (int)BlendMode.One);
            mat.SetPass(0);
            GL.Begin(GL.TRIANGLES);
            // A colour of (a, a, a, 0) lifts the RGB channels and adds nothing to alpha.
            GL.Color(new Color(a, a, a, 0));
            V(new Vector2(0, 0)); V(new Vector2(rt.width, 0)); V(new Vector2(rt.width, rt.height));
            V(new Vector2(0, 0)); V(new Vector2(rt.width, rt.height)); V(new Vector2(0, rt.height));
            GL.End();
            GL.PopMatrix();
            RenderTexture.active = save;
            // The active texture was restored above; this restores the material's normal blend
            // factors.
            BlendNormal();
        }

        public static void MaskCircle(RenderTexture rt)
        {
            // Without real blending this leaves the texture unchanged rather than masking it.
            if (!CanMask || rt == null) return;
            RenderTexture save = RenderTexture.active;
            RenderTexture.active = rt;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, rt.width, rt.height, 0);
            // Whole RT: additively raise alpha to full, colors unchanged.
            mat.SetInt("_SrcBlend", (int)BlendMode.One);
            mat.SetInt("_DstBlend", (int)BlendMode.One);
            mat.SetPass(0);
            GL.Begin(GL.TRIANGLES);
            // Adding alpha 1 with One/One saturates alpha everywhere while adding zero to the
            // colours.
            GL.Color(new Color(0, 0, 0, 1));
            V(new Vector2(0, 0)); V(new Vector2(rt.width, 0)); V(new Vector2(rt.width, rt.height));
            V(new Vector2(0, 0)); V(new Vector2(rt.width, rt.height)); V(new Vector2(0, rt.height));
            GL.End();
            // Overwrite everything outside the inscribed circle with transparent black.
            mat.SetInt("_SrcBlend", (int)BlendMode.One);
            // One/Zero makes each covered pixel take the source colour, so it becomes exactly
            // transparent black whatever it held.
            mat.SetInt("_DstBlend", (int)BlendMode.Zero);
            mat.SetPass(0);
            GL.Begin(GL.TRIANGLES);
            GL.Color(new Color(0, 0, 0, 0));
            Vector2 c = new Vector2(rt.width * 0.5f, rt.height * 0.5f);
            // For a 256x128 texture the circle has radius 64, centred at (128, 64), and touches
            // only the top and bottom edges.
            float r = Mathf.Min(rt.width, rt.height) * 0.5f;
            // The cleared ring reaches out to the RT's longer side. For an RT of w by h, the
            // corners lie about 0.707·max(w, h) from the centre at most, so every pixel outside
            // the circle is covered, however long the RT is.
            float outer = Mathf.Max(rt.width, rt.height);
            const int seg = 96;
            for (int i = 0; i < seg; i++)
            {
                float a0 = i / (float)seg * Mathf.PI * 2f, a1 = (i + 1) / (float)seg * Mathf.PI * 2f;
                Vector2 p0 = c + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * r;
                Vector2 p1 = c + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * r;
                Vector2 e0 = c + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * outer;
                Vector2 e1 = c + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * outer;
                // Each segment fills the band between the circle's edge and the outer radius with
                // two triangles.
                V(p0); V(e0); V(e1);
                V(p0); V(e1); V(p1);
            }
            GL.End();
            GL.PopMatrix();
            RenderTexture.active = save;
            BlendNormal();
        }
    }
}
