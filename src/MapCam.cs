/*
 * Draws a top-down map of the level into RenderTextures with a hidden camera that is created
 * lazily and rendered only by explicit calls. Render places the camera at halfH / TanHalf above
 * the centre, looking down with the given yaw, and uses the clip planes to keep a vertical band
 * around the centre. It temporarily overrides global fog, ambient, shadow and LOD settings and
 * switches on a private light. After rendering it restores everything in a finally block and
 * passes the result to GraphicsHelper.Lift. GetMini and GetFull keep and resize the two targets,
 * and Destroy frees the objects and textures.
 */
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace OmniMap
{
    /// <summary>
    /// Camera-driven map. A hidden camera looks straight down at the player and renders
    /// the level into a RenderTexture, clipped to a band above and below the centre point.
    /// </summary>
    public class MapCam
    {
        GameObject go;
        Camera cam;
        /// <summary>
        /// Owned here. They are released when reallocated or in Destroy.
        /// </summary>
        public RenderTexture Mini, Full;
        /// <summary>
        /// Culling mask applied on each Render, for example a value from ComputeMask.
        /// </summary>
        public int Mask;
        /// <summary>
        /// Null after a successful Render, otherwise the exception message from the last attempt.
        /// </summary>
        public string LastError;
        GameObject lightGo;
        Light light;

        /// <summary>
        /// At height d the visible ground half-height is d*TanHalf, so Render uses 5*halfH. For
        /// example, halfH 40 places the camera 200 m above.
        /// </summary>
        public const float TanHalf = 0.2f; // 2*atan(0.2) ~ 22.6 deg vertical FOV

        /// <summary>Layers baked into the map, cheapest set that still reads the level.</summary>
        public static int ComputeMask(int mode)
        {
            // Mode 0 or lower gives world only. Mode 1 adds default and water, and mode 2 or
            // higher also adds transparentFX and debris.
            int m = LayerIndex.world.mask;
            if (mode <= 0) return m;
            m |= LayerIndex.defaultLayer.mask | LayerIndex.water.mask;
            if (mode >= 2) m |= LayerIndex.transparentFX.mask | LayerIndex.debris.mask;
            return m;
        }

        void EnsureCam()
        {
            if (cam != null) return;
            go = new GameObject("Minimap Camera");
            UnityEngine.Object.DontDestroyOnLoad(go);
            // HideAndDontSave: keep it out of the hierarchy and never saved.
            go.hideFlags = HideFlags.HideAndDontSave;
            cam = go.AddComponent<Camera>();
            // Disabled, so it never renders by itself and only draws through cam.Render in Render.
            cam.enabled = false;
            cam.orthographic = false;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(0.04f, 0.06f, 0.08f, 1f);
            cam.allowHDR = true;
            cam.allowMSAA = false;
            cam.useOcclusionCulling = false;
            cam.renderingPath = RenderingPath.DeferredShading;
            cam.nearClipPlane = 0.1f;
            cam.depth = -100f;
            cam.cameraType = CameraType.Game;
            go.tag = "Untagged";

            // Fixed directional so relief reads under the top-down view. The light is kept
            // disabled and only enabled for the instant of Render().
            lightGo = new GameObject("Minimap Light");
            UnityEngine.Object.DontDestroyOnLoad(lightGo);
            lightGo.hideFlags = HideFlags.HideAndDontSave;
            // The fixed tilt gives slopes different brightness without shadows.
            lightGo.transform.rotation = Quaternion.Euler(58f, 28f, 0f);
            light = lightGo.AddComponent<Light>();
            light.type = LightType.Directional;
            light.shadows = LightShadows.None;
            light.color = new Color(1f, 0.98f, 0.94f);
            light.renderMode = LightRenderMode.ForcePixel;
            light.enabled = false;
        }

        static RenderTexture MakeRT(int w, int h)
        {
            // The 24-bit depth buffer lets the camera depth-test the geometry it renders.
            var rt = new RenderTexture(w, h, 24, RenderTextureFormat.ARGB32)
            {
                antiAliasing = 1,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };
            rt.Create();
            return rt;
        }

        public RenderTexture GetMini()
        {
            int res = ModConfig.TerrainRes.Value;
            // Rebuilt only when the configured resolution changes. The mini target is always
            // square.
            if (Mini == null || Mini.width != res)
            {
                if (Mini != null) { Mini.Release(); UnityEngine.Object.Destroy(Mini); }
                Mini = MakeRT(res, res);
            }
            return Mini;
        }

        public RenderTexture GetFull(int w, int h)
        {
            // Requests are clamped to 256..2048. An existing target is kept if both sides are
            // within 16 px, so with 1024x768 a request for 1030x770 returns the 1024x768 target.
            w = Mathf.Clamp(w, 256, 2048);
            h = Mathf.Clamp(h, 256, 2048);
            if (Full == null || Math.Abs(Full.width - w) > 16 || Math.Abs(Full.height - h) > 16)
            {
                if (Full != null) { Full.Release(); UnityEngine.Object.Destroy(Full); }
                Full = MakeRT(w, h);
            }
            return Full;
        }

        /// <summary>
        /// A negative value means use the config-derived value. Zero or more overrides ambient,
        /// light intensity or lift.
        /// </summary>
        public float OvAmb = -1f, OvLight = -1f, OvLift = -1f;

        /// <returns>Camera height above the point (ortho half-height / TanHalf).</returns>
        public float Render(RenderTexture rt, Vector3 center, float yaw, float halfH, float up, float down)
        {
            // Computed outside the try so the height is returned even when rendering fails.
            float depth = halfH / TanHalf;
            // Contain any failure per frame; the message is kept in LastError.
            try
            {
                EnsureCam();
                cam.targetTexture = rt;
                cam.fieldOfView = 2f * Mathf.Atan(TanHalf) * Mathf.Rad2Deg;
                cam.aspect = (float)rt.width / rt.height;
                cam.transform.SetPositionAndRotation(center + Vector3.up * depth, Quaternion.Euler(90f, yaw, 0f));
                // The near plane cuts off everything more than up above the centre, and the far
                // plane everything more than down below it. With depth 200, up 30 and down 50 the
                // planes are 170 and 250. The 0.3 floor keeps the near plane positive when up is
                // at least depth.
                cam.nearClipPlane = Mathf.Max(0.3f, depth - up);
                cam.farClipPlane = depth + down;
                cam.cullingMask = Mask;

                // These settings are global and shared with the game's own cameras, so they are
                // saved here and restored in finally even if rendering throws.
                bool fog0 = RenderSettings.fog;
                AmbientMode am0 = RenderSettings.ambientMode;
                Color ac0 = RenderSettings.ambientLight;
                SphericalHarmonicsL2 ap0 = RenderSettings.ambientProbe;
                ShadowQuality sh0 = QualitySettings.shadows;
                float lod0 = QualitySettings.lodBias;
                try
                {
                    RenderSettings.fog = false;
                    // Flat ambient, brightness driven by the Light setting.
                    RenderSettings.ambientMode = AmbientMode.Flat;
                    float brightness = ModConfig.TerrainLight.Value;
                    // For example, TerrainLight 1.2 gives ambient 0.6, with blue raised to 0.63.
                    float amb = OvAmb >= 0f ? OvAmb : brightness * 0.5f;
                    var flat = new Color(amb, amb, amb * 1.05f, 1f);
                    RenderSettings.ambientLight = flat;
                    // The same flat colour goes into the ambient probe, so objects lit from the
                    // probe match the flat ambient.
                    var probe = default(SphericalHarmonicsL2); probe.Clear(); probe.AddAmbientLight(flat);
                    RenderSettings.ambientProbe = probe;
                    // no shadows on the map
                    QualitySettings.shadows = ShadowQuality.Disable;
                    // a lower LOD is enough for the map
                    QualitySettings.lodBias = 0.5f;
                    light.intensity = OvLight >= 0f ? OvLight : brightness * 0.8f;
                    // Near-zero intensity leaves the light off entirely.
                    light.enabled = light.intensity > 0.001f;
                    cam.Render();
                }
                finally
                {
                    if (light != null) light.enabled = false;
                    RenderSettings.fog = fog0;
                    RenderSettings.ambientMode = am0;
                    RenderSettings.ambientLight = ac0;
                    RenderSettings.ambientProbe = ap0;
                    QualitySettings.shadows = sh0;
                    QualitySettings.lodBias = lod0;
                    cam.targetTexture = null;
                }
                // Applied after global state is restored, using the override when set.
                GraphicsHelper.Lift(rt, OvLift >= 0f ? OvLift : ModConfig.TerrainLift.Value);
                LastError = null;
            }
            catch (Exception e)
            {
                // The exception is swallowed, so rt may keep partial or earlier content for this
                // frame.
                LastError = e.Message;
            }
            return depth;
        }

        public void Destroy()
        {
            if (go != null) UnityEngine.Object.Destroy(go);
            if (lightGo != null) UnityEngine.Object.Destroy(lightGo);
            if (Mini != null) { Mini.Release(); UnityEngine.Object.Destroy(Mini); }
            if (Full != null) { Full.Release(); UnityEngine.Object.Destroy(Full); }
        }
    }
}
