/*
 * Builds white alpha-mask marker textures once in Init and registers them by id, then resolves any
 * id through Get. Get checks the procedural masks first, then textures already loaded from the
 * game, then tries one synchronous Addressables load through GameKeys, and falls back to Diamond.
 * A failed load is remembered so it is not retried. Init must run before Get, or the fallback
 * Diamond is still null. Draw and DrawSprite paint textures centred on a GUI point, and SavePng
 * reads any texture back through a temporary RenderTexture to a file.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OmniMap
{
    /// <summary>
    /// Marker shape pack: procedural masks built at start-up plus a few game icons that are
    /// loaded on demand by key and cached; keys that fail to load fall back to the diamond.
    /// </summary>
    public static class Icons
    {
        /// <summary>
        /// Filled only by Reg during Init. Get looks here before the game cache.
        /// </summary>
        static readonly Dictionary<string, Texture> procedural = new Dictionary<string, Texture>();
        /// <summary>
        /// Keyed by the short id, not the asset key. Only successful loads are stored, so IsGame
        /// reports true only after Get has loaded that id.
        /// </summary>
        static readonly Dictionary<string, Texture> game = new Dictionary<string, Texture>();
        /// <summary>
        /// Ids whose load returned null. Get skips them and returns Diamond instead of blocking on
        /// another synchronous load every call.
        /// </summary>
        static readonly HashSet<string> failed = new HashSet<string>();

        /// <summary>
        /// Maps each short id to the Addressables key that LoadGame passes to LoadAssetAsync.
        /// </summary>
        public static readonly Dictionary<string, string> GameKeys = new Dictionary<string, string>
        {
            { "chest", "RoR2/Base/ChestIcon_1.png" },
            { "printer", "RoR2/Base/PrinterIcon_1.png" },
            { "scrapper", "RoR2/Base/ScrapperIcon.png" },
            { "shrine", "RoR2/Base/ShrineIcon.png" },
            { "lunar", "RoR2/Base/LunarIcon_1.png" },
            { "void", "RoR2/Base/VoidIcon_2.png" },
            { "pillar", "RoR2/Base/PillarIcon.png" },
            { "radio", "RoR2/Base/RadioScannerIcon_2.png" },
            { "teleporter", "RoR2/Base/Common/MiscIcons/texTeleporterIconOutlined.png" },
            { "drone", "RoR2/Base/Common/MiscIcons/texDroneIconOutlined.png" },
            { "barrel", "RoR2/Base/Common/MiscIcons/texBarrelIcon.png" },
            { "loot", "RoR2/Base/Common/MiscIcons/texLootIconOutlined.png" },
            { "mystery", "RoR2/Base/Common/MiscIcons/texMysteryIcon.png" },
        };

        /// <summary>
        /// The ids that Has accepts. Get also resolves ids outside this list, such as "disc" and
        /// "barrel".
        /// </summary>
        public static readonly string[] ShapeIds =
        {
            "dot", "ring", "diamond", "square", "triangle", "arrow", "star", "cross", "pin", "portal",
            "chest", "printer", "scrapper", "shrine", "teleporter", "drone", "loot", "pillar",
            "lunar", "void", "radio", "mystery",
        };

        /// <summary>
        /// Ids missing from ShapeIds are rejected even when Get would resolve them, e.g. "disc"
        /// or "barrel".
        /// </summary>
        public static bool Has(string id) => Array.IndexOf(ShapeIds, id) >= 0;
        /// <summary>
        /// These two masks have a single apex at the top (y 0.85 and 0.95), so rotating them shows
        /// a direction.
        /// </summary>
        public static bool IsDirectional(string id) => id == "arrow" || id == "triangle";

        /// <summary>
        /// Null until Init runs. Each is also registered in the procedural dictionary under its
        /// lowercase id.
        /// </summary>
        public static Texture Dot, Ring, Diamond, Star, Arrow, Portal, Pin, Triangle, Square, Cross, Disc;

        public static void Init()
        {
            // Dot serves as the sentinel, so a second Init call builds nothing.
            if (Dot != null) return;
            // Shape callbacks get coordinates in -1..1. A radius of 0.72 leaves a transparent
            // margin inside the texture.
            Dot = Reg("dot", Make(64, (x, y) => x * x + y * y < 0.72f * 0.72f));
            Disc = Reg("disc", Make(64, (x, y) => x * x + y * y < 1f));
            // A band between radii 0.66 and 0.92 is opaque, and the centre stays transparent.
            Ring = Reg("ring", Make(64, (x, y) => { float r = Mathf.Sqrt(x * x + y * y); return r < 0.92f && r > 0.66f; }));
            Diamond = Reg("diamond", Make(64, (x, y) => Mathf.Abs(x) + Mathf.Abs(y) < 0.85f));
            Square = Reg("square", Make(64, (x, y) => Mathf.Abs(x) < 0.7f && Mathf.Abs(y) < 0.7f));
            // Union of a vertical and a horizontal bar, each 0.4 wide and 1.6 long.
            Cross = Reg("cross", Make(64, (x, y) => (Mathf.Abs(x) < 0.2f && Mathf.Abs(y) < 0.8f) || (Mathf.Abs(y) < 0.2f && Mathf.Abs(x) < 0.8f)));
            Triangle = Reg("triangle", Make(64, (x, y) => InPoly(x, y, new[] { new Vector2(0f, 0.85f), new Vector2(0.8f, -0.7f), new Vector2(-0.8f, -0.7f) })));
            Arrow = Reg("arrow", Make(96, (x, y) => InPoly(x, y, new[] { new Vector2(0f, 0.95f), new Vector2(0.72f, -0.85f), new Vector2(0f, -0.45f), new Vector2(-0.72f, -0.85f) })));
            Star = Reg("star", Make(96, (x, y) =>
            {
                // Ten vertices alternate between outer radius 0.95 and inner radius 0.42. They
                // start straight up (PI/2) and step 36 degrees, giving a five-pointed star with
                // its tip at the top.
                var p = new Vector2[10];
                for (int i = 0; i < 10; i++)
                {
                    float a = Mathf.PI / 2f + i * Mathf.PI / 5f;
                    float r = i % 2 == 0 ? 0.95f : 0.42f;
                    p[i] = new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
                }
                return InPoly(x, y, p);
            }));
            Pin = Reg("pin", Make(96, (x, y) =>
            {
                // y is up; the pin's point aims at the world position, ball above it
                const float hA = 0.28f;
                // The ball is centred at y 0.28 on the vertical axis.
                float dx = x, dy = y - hA;
                float r = Mathf.Sqrt(dx * dx + dy * dy);
                // Cuts a hole of radius 0.22 in the ball. The solid ring runs out to 0.62, and the
                // downward triangle below it ends at y -0.95.
                if (r < 0.22f) return false;
                if (r < 0.62f) return true;
                return InPoly(x, y, new[] { new Vector2(-0.52f, 0.05f), new Vector2(0.52f, 0.05f), new Vector2(0f, -0.95f) });
            }));
            Portal = Reg("portal", Make(96, (x, y) =>
            {
                float r = Mathf.Sqrt(x * x + y * y);
                // Two concentric bands plus a small centre disc of radius 0.16.
                return (r < 0.95f && r > 0.72f) || (r < 0.55f && r > 0.38f) || r < 0.16f;
            }));
        }

        static Texture Reg(string id, Texture2D t)
        {
            // Reusing an id overwrites the earlier texture.
            procedural[id] = t;
            return t;
        }

        /// <summary>Anti-aliased mask; callbacks get normalised coords with y up.</summary>
        static Texture2D Make(int size, Func<float, float, bool> inside)
        {
            // Mipmaps let the masks stay smooth when drawn much smaller than 64 or 96 px. Clamp
            // stops bilinear filtering from pulling in the opposite edge.
            var t = new Texture2D(size, size, TextureFormat.RGBA32, true)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            var px = new Color32[size * size];
            // Each pixel takes a 4x4 grid of 16 sub-samples, and alpha is the covered fraction.
            // For example, 8 hits give 255*8/16 = 127 with integer division.
            const int AA = 4;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    int hit = 0;
                    for (int sy = 0; sy < AA; sy++)
                        for (int sx = 0; sx < AA; sx++)
                        {
                            // Maps the sub-sample centre into -1..1. For size 64, x=0 and sx=0
                            // give (0.125/64)*2-1 ≈ -0.996. Row 0 of a Texture2D is the bottom
                            // row, so v points up.
                            float u = ((x + (sx + 0.5f) / AA) / size) * 2f - 1f;
                            float v = ((y + (sy + 0.5f) / AA) / size) * 2f - 1f;
                            if (inside(u, v)) hit++;
                        }
                    byte a = (byte)(255 * hit / (AA * AA));
                    // Colour is white so the tint passed at draw time supplies the hue.
                    px[y * size + x] = new Color32(255, 255, 255, a);
                }
            t.SetPixels32(px);
            t.Apply(generateMipMaps: true);
            return t;
        }

        /// <summary>
        /// Even-odd crossing test, so it also works for the concave arrow and star. It casts a ray
        /// toward +x and toggles on every edge whose span straddles y and whose crossing lies right
        /// of the point. The straddle check guarantees p[j].y != p[i].y, so the division never sees
        /// zero.
        /// </summary>
        static bool InPoly(float x, float y, Vector2[] p)
        {
            bool inside = false;
            for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
            {
                if ((p[i].y > y) != (p[j].y > y) &&
                    x < (p[j].x - p[i].x) * (y - p[i].y) / (p[j].y - p[i].y) + p[i].x)
                    inside = !inside;
            }
            return inside;
        }

        public static Texture Get(string id)
        {
            // Procedural ids win, then cached game textures, then a one-time load attempt.
            if (procedural.TryGetValue(id, out var t)) return t;
            if (game.TryGetValue(id, out t)) return t;
            if (GameKeys.TryGetValue(id, out string key) && !failed.Contains(id))
            {
                t = LoadGame(key);
                if (t != null) { game[id] = t; return t; }
                failed.Add(id);
            }
            // Unknown ids and failed loads both end here.
            return Diamond;
        }

        public static bool IsGame(string id) => game.ContainsKey(id);

        /// <summary>
        /// WaitForCompletion blocks the calling frame until the asset is ready. An exception is
        /// logged and turned into null, and Get then records the id as failed.
        /// </summary>
        public static Texture LoadGame(string key)
        {
            try
            {
                var h = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Texture2D>(key);
                var tex = h.WaitForCompletion();
                if (tex != null) return tex;
            }
            catch (Exception e) { Plugin.Log.LogWarning("icon " + key + ": " + e.Message); }
            return null;
        }

        public static void Draw(Texture tex, Vector2 c, float size, Color col, float rot = 0f, bool outline = true)
        {
            if (tex == null) return;
            // The rotation pivots on the icon centre c. The saved matrix is restored only when a
            // rotation was applied.
            var old = GUI.matrix;
            if (rot != 0f) GUIUtility.RotateAroundPivot(rot, c);
            // dark, slightly larger copy behind the icon as an outline
            if (outline && ModConfig.MiniOutline.Value)
            {
                // The outline grows by at least 2 px or 22% of the size. Size 20 gives 24.4 and
                // size 8 gives 10. Its alpha follows the tint alpha, so fading icons fade their
                // outline too.
                float o = size + Mathf.Max(2f, size * 0.22f);
                GUI.DrawTexture(new Rect(c.x - o * 0.5f, c.y - o * 0.5f, o, o), tex, ScaleMode.StretchToFill, true, 0, new Color(0f, 0f, 0f, 0.85f * col.a), 0, 0);
            }
            GUI.DrawTexture(new Rect(c.x - size * 0.5f, c.y - size * 0.5f, size, size), tex, ScaleMode.StretchToFill, true, 0, col, 0, 0);
            if (rot != 0f) GUI.matrix = old;
        }

        public static void DrawSprite(Sprite s, Vector2 c, float size, Color tint)
        {
            if (s == null || s.texture == null) return;
            var tex = s.texture;
            var r = s.textureRect;
            // The sprite's pixel rect becomes normalised UVs inside its atlas. A 32x32 rect at
            // (64,0) in a 256x256 atlas gives (0.25, 0, 0.125, 0.125).
            var uv = new Rect(
                r.x / tex.width, r.y / tex.height,
                r.width / tex.width, r.height / tex.height);
            // GUI.color is reset to white afterwards, not to the colour it had before the call.
            GUI.color = tint;
            GUI.DrawTextureWithTexCoords(new Rect(c.x - size * 0.5f, c.y - size * 0.5f, size, size), tex, uv, true);
            GUI.color = Color.white;
        }

        /// <summary>Save any texture as PNG for inspection.</summary>
        public static void SavePng(Texture tex, string path)
        {
            if (tex == null) return;
            // Blit copies into a temporary RenderTexture, and ReadPixels then reads from whichever
            // RenderTexture is active. So the source need not be CPU-readable, and the previous
            // active target is restored afterwards.
            var rt = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32);
            var prev = RenderTexture.active;
            Graphics.Blit(tex, rt);
            RenderTexture.active = rt;
            var t = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
            t.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
            t.Apply();
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            System.IO.File.WriteAllBytes(path, t.EncodeToPNG());
            UnityEngine.Object.Destroy(t);
        }
    }
}
