using UnityEngine;

namespace OmniMap
{
    /// <summary>A click target on the full map: an object or a marker, its screen point and radius.</summary>
    public struct Hit
    {
        public MapEntity ent;
        public Marker marker;
        public Vector2 p;
        public float r;
    }
}
