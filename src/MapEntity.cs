using RoR2;
using UnityEngine;

namespace OmniMap
{
    /// Объект сцены на карте.
    public class MapEntity
    {
        public Kind kind;
        public Transform anchor;
        public Vector3 fixedPos;         // позиция, если привязки нет
        public string name = "", sub = "";
        public Color color = Color.white;
        public Texture tex;
        public Rect uv = new Rect(0f, 0f, 1f, 1f);   // кусок текстуры предмета в атласе
        /// <summary>
        /// Uses -1 as a sentinel for "no charge", so 0 is a real empty charge.
        /// </summary>
        public float charge = -1f;       // -1 — нет заряда; иначе 0..1
        public float radius;
        public CharacterBody body;       // для персонажей
        public GameObject sourceObject;
        // Пока привязка жива, объект на карте.
        public bool Alive { get { return anchor != null; } }
        public Vector3 Pos { get { return anchor != null ? anchor.position : fixedPos; } }
    }
}
