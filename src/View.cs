/*
 * Maps between world positions and a screen rectangle for the map. It uses the centre, the yaw,
 * halfH (the vertical half-extent in metres) and optional fake perspective. ToScreen rotates by
 * yaw and scales so both axes share one pixels-per-metre, and ToWorld undoes it for a given
 * height. Contains, ClampToEdge and ClipSegment work in screen pixels, and treat the circular
 * shape as the circle inscribed in rect. Screen y grows downward, so forward maps to smaller y.
 */
using UnityEngine;

namespace OmniMap
{
    /// <summary>
    /// Projects world space into the map rectangle, rotated by yaw so forward is up.
    /// A rectangular view uses its true aspect; a circular one uses the same scale on
    /// both axes and is bounded by the circle inscribed in the rectangle.
    /// </summary>
    public struct View
    {
        public Vector3 center;
        public float yaw;
        public float halfH;
        public Rect rect;
        public bool circle;
        /// <summary>Fake-perspective depth; 0 = orthographic.</summary>
        public float camDepth;

        /// <summary>
        /// For halfH 50 and a 400x200 rect this gives 100 m. The Max(1) keeps a zero-height rect
        /// from dividing by zero.
        /// </summary>
        public float halfW => halfH * rect.width / Mathf.Max(1f, rect.height);
        public float pxPerMeter => rect.height / (2f * halfH);

        /// <summary>
        /// Returns camDepth divided by the distance from a camera at center.y+camDepth down to
        /// height y. Points at the centre height get 1 and higher points grow. The distance is
        /// floored at 15% of camDepth, so the factor tops out near 6.67. With camDepth 200 and y 50
        /// above the centre the factor is 200/150 ≈ 1.33.
        /// </summary>
        float Persp(float y)
        {
            if (camDepth <= 0f) return 1f;
            float rel = center.y + camDepth - y;
            return camDepth / Mathf.Max(camDepth * 0.15f, rel);
        }

        public Vector2 ToScreen(Vector3 w)
        {
            float r = yaw * Mathf.Deg2Rad;
            float s = Mathf.Sin(r), c = Mathf.Cos(r);
            float dx = w.x - center.x;
            float dz = w.z - center.z;
            // Rotates the offset into view space. With yaw 90, world +x lands on screen up.
            float x = dx * c - dz * s;
            float z = dx * s + dz * c;
            float p = Persp(w.y);
            x *= p; z *= p;
            // Because halfW = halfH*width/height, both axes end up at pxPerMeter. The y term is
            // subtracted because GUI y grows downward.
            return new Vector2(rect.center.x + x / halfW * rect.width * 0.5f,
                               rect.center.y - z / halfH * rect.height * 0.5f);
        }

        public Vector3 ToWorld(Vector2 p, float y)
        {
            // Exact inverse of ToScreen only for points at this same y.
            float persp = Persp(y);
            float x = (p.x - rect.center.x) / (rect.width * 0.5f) * halfW / persp;
            float z = -(p.y - rect.center.y) / (rect.height * 0.5f) * halfH / persp;
            float r = yaw * Mathf.Deg2Rad;
            float s = Mathf.Sin(r), c = Mathf.Cos(r);
            return new Vector3(center.x + x * c + z * s, y, center.z - x * s + z * c);
        }

        public bool Contains(Vector2 p, float margin = 0f)
        {
            if (circle)
            {
                // The margin shrinks the inscribed circle's radius.
                float rr = Mathf.Min(rect.width, rect.height) * 0.5f - margin;
                return (p - rect.center).sqrMagnitude <= rr * rr;
            }
            return p.x >= rect.xMin + margin && p.x <= rect.xMax - margin &&
                   p.y >= rect.yMin + margin && p.y <= rect.yMax - margin;
        }

        public Vector2 ClampToEdge(Vector2 p, float margin)
        {
            var centre = rect.center;
            var d = p - centre;
            // A point at the centre has no direction, so it is returned unchanged.
            if (d.sqrMagnitude < 0.0001f) return p;
            if (circle)
            {
                float r = Mathf.Min(rect.width, rect.height) * 0.5f - margin;
                return centre + d.normalized * r;
            }
            // scale the offset so it reaches the box wall
            float hw = rect.width * 0.5f - margin;
            float hh = rect.height * 0.5f - margin;
            // Takes the smaller factor that reaches a wall. With half sizes 100 and 50 and d =
            // (200, 50), s = min(0.5, 1) = 0.5, giving (100, 25). Points inside get s > 1 and are
            // pushed out to the edge.
            float s = Mathf.Min(hw / Mathf.Max(0.001f, Mathf.Abs(d.x)), hh / Mathf.Max(0.001f, Mathf.Abs(d.y)));
            return centre + d * s;
        }

        /// <summary>Clip segment to the view; (a,b) unchanged when fully inside.</summary>
        public bool ClipSegment(Vector2 a, Vector2 b, out Vector2 oa, out Vector2 ob)
        {
            // On a false return the outputs still hold the original endpoints.
            oa = a; ob = b;
            var d = b - a;
            float t0 = 0f, t1 = 1f;
            if (circle)
            {
                float r = Mathf.Min(rect.width, rect.height) * 0.5f;
                var m = a - rect.center;
                float aa = Vector2.Dot(d, d);
                // A zero-length segment is visible only if its point is inside the circle.
                if (aa < 1e-6f) return m.sqrMagnitude <= r * r;
                float bb = 2f * Vector2.Dot(m, d);
                float cc = Vector2.Dot(m, m) - r * r;
                float disc = bb * bb - 4f * aa * cc;
                if (disc < 0f) return false;
                float sq = Mathf.Sqrt(disc);
                // Roots of |m + t d|² = r², intersected with the segment's 0..1 range.
                float u0 = (-bb - sq) / (2 * aa), u1 = (-bb + sq) / (2 * aa);
                t0 = Mathf.Max(t0, u0); t1 = Mathf.Min(t1, u1);
                if (t0 > t1) return false;
            }
            else
            {
                // Liang–Barsky: each side contributes p*t <= q and narrows [t0, t1].
                if (!Clip1(-d.x, a.x - rect.xMin, ref t0, ref t1)) return false;
                if (!Clip1(d.x, rect.xMax - a.x, ref t0, ref t1)) return false;
                if (!Clip1(-d.y, a.y - rect.yMin, ref t0, ref t1)) return false;
                if (!Clip1(d.y, rect.yMax - a.y, ref t0, ref t1)) return false;
            }
            oa = a + d * t0;
            ob = a + d * t1;
            return true;
        }

        static bool Clip1(float p, float q, ref float t0, ref float t1)
        {
            // A segment parallel to an edge (p near 0) is kept only if it lies on the inner side
            // (q >= 0). Negative p is an entering edge and raises t0, and positive p is a leaving
            // edge and lowers t1.
            if (Mathf.Abs(p) < 1e-6f) return q >= 0f;
            float t = q / p;
            if (p < 0f) { if (t > t1) return false; if (t > t0) t0 = t; }
            else { if (t < t0) return false; if (t < t1) t1 = t; }
            return true;
        }
    }
}
