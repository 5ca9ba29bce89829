/*
 * Draws each active route as a screen polyline with a distance label at its end, and each marker
 * as a numbered pin showing its distance from the player. Each part is drawn only when its config
 * switch is on. Every point goes through Project, which flips y into GUI space and rejects points
 * behind the camera. Sizes scale with screen height against 1080.
 */
using System.Collections.Generic;
using UnityEngine;

namespace OmniMap
{
    /// <summary>
    /// Routes and markers drawn over the game view, projected through the main camera.
    /// </summary>
    public static class WorldOverlay
    {
        /// <summary>
        /// One buffer is reused for every route and every call. It is cleared before each route and
        /// after each break in the line.
        /// </summary>
        static readonly List<Vector2> line = new List<Vector2>();

        public static void Draw(Hud hud)
        {
            Camera cam = hud.MainCam;
            // At 720 rows this is 2/3, so a 14 px label becomes 9 px.
            float us = Screen.height / 1080f;
            if (ModConfig.PathWorld.Value)
            {
                foreach (var kv in Routes.Active)
                {
                    Route r = kv.Value;
                    if (!r.valid || r.pts.Count < 2) continue;
                    Color c = r.color; c.a = 0.9f;
                    // The line is never thinner than 1.5 px, whatever the setting and screen size.
                    float w = Mathf.Max(1.5f, ModConfig.PathWidth.Value * us);
                    line.Clear();
                    foreach (Vector3 p in r.pts)
                    {
                        Vector2 s;
                        if (Project(cam, p, out s)) { line.Add(s); continue; }
                        // A point behind the camera breaks the line; the part before it is drawn alone.
                        GraphicsHelper.Polyline(line, w, c, !r.graphPath);
                        line.Clear();
                    }
                    // Draws what follows the last break, or the whole route if there was no break.
                    GraphicsHelper.Polyline(line, w, c, !r.graphPath);

                    Vector2 end;
                    // The label is drawn only when the end point projects in front of the camera
                    // and inside the screen.
                    if (Project(cam, r.dest, out end) && new Rect(0, 0, Screen.width, Screen.height).Contains(end))
                        GraphicsHelper.Text(new Rect(end.x - 150, end.y - 40 * us, 300, 20 * us),
                            r.label + "  " + Mathf.RoundToInt(r.length) + Localizer.Get(" m", " м"),
                            Mathf.RoundToInt(14 * us), c, TextAnchor.MiddleCenter, true);
                }
            }
            if (ModConfig.MarkerWorld.Value)
            {
                foreach (Marker m in Routes.Markers)
                {
                    Vector2 p;
                    if (!Project(cam, m.pos, out p)) continue;
                    float s = 30f * us;
                    // The pin is raised by 0.3 of its size, so the number sits in its upper part.
                    Icons.Draw(Icons.Pin, new Vector2(p.x, p.y - s * 0.30f), s, m.color, 0f, true);
                    GraphicsHelper.Text(new Rect(p.x - 12, p.y - s * 0.65f, 24, 18), m.number.ToString(),
                        Mathf.RoundToInt(12 * us), Color.black, TextAnchor.MiddleCenter, false);
                    GraphicsHelper.Text(new Rect(p.x - 60, p.y + 4 * us, 120, 18 * us),
                        Mathf.RoundToInt(Vector3.Distance(hud.MePos, m.pos)) + Localizer.Get(" m", " м"),
                        Mathf.RoundToInt(12 * us), Color.white, TextAnchor.MiddleCenter, false);
                }
            }
        }

        /// <summary>False for a point behind the camera.</summary>
        static bool Project(Camera cam, Vector3 w, out Vector2 p)
        {
            Vector3 s = cam.WorldToScreenPoint(w);
            // Screen y grows upward there, and downward in the GUI.
            p = new Vector2(s.x, Screen.height - s.y);
            // z is the depth along the view, so points closer than 0.1 count as behind the camera.
            return s.z > 0.1f;
        }
    }
}
