// Stand-in for the Unity engine's built-in components: renderers, materials, Animator, AudioSource, Camera and
// the 2D physics types (colliders, Rigidbody2D, Physics2D.Raycast, Collision2D). Nothing is drawn or heard:
// they keep the state the scripts set, and physics moves bodies by their velocity each fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly HashSet<string> keywords = new HashSet<string>();
        public Material(Shader shader) { }
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        /// <summary>
        /// The value passed here is thrown away, so nothing reads it back; in Unity it sets that
        /// float property on the material's shader.
        /// </summary>
        public void SetFloat(string name, float value) { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// A single instance is kept and handed out as is, while Unity's material getter makes a
        /// copy of the shared material for this renderer on first access.
        /// </summary>
        Material shared;
        /// <summary>Every renderer has a material: a plain one until the scene or a script sets another.</summary>
        public Material material { get => shared ?? (shared = new Material(null)); set => shared = value; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        /// <summary>
        /// Writing past the end grows the array here, while Unity reports an out-of-bounds index
        /// and requires positionCount to be raised first.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= positions.Length) Array.Resize(ref positions, index + 1);
            positions[index] = position;
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public void SetBool(string name, bool value) => parameters[name] = value;
        /// <summary>A trigger stays set until read, as the engine keeps it until a transition uses it.</summary>
        public void SetTrigger(string name) => parameters[name] = true;
        public bool GetBool(string name) => parameters.TryGetValue(name, out bool v) && v;
    }

    public class AudioBehaviour : Behaviour { }

    public class AudioSource : AudioBehaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1;
        public float volume { get; set; } = 1;
        public float time { get; set; }
        /// <summary>
        /// This flag stays true until Stop or Pause is called, even for a clip that does not loop,
        /// while Unity clears isPlaying once such a clip finishes.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; time = 0; }
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = true;
    }

    /// <summary>An orthographic camera: screen and viewport points map onto the view around its position.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
        float HalfHeight => orthographicSize;
        float HalfWidth => orthographicSize * Screen.width / Screen.height;

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (v.x - 0.5f) * 2 * HalfWidth, p.y + (v.y - 0.5f) * 2 * HalfHeight, p.z + v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 p = transform.position;
            return new Vector3((w.x - p.x) / (2 * HalfWidth) + 0.5f, (w.y - p.y) / (2 * HalfHeight) + 0.5f, w.z - p.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 v = WorldToViewportPoint(w);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public class Collider2D : Behaviour
    {
        /// <summary>Half extents of the shape's bounding box in world units.</summary>
        internal virtual Vector2 HalfExtents => Scaled(0.5f, 0.5f);
        protected Vector2 Scaled(float hx, float hy)
        {
            Vector3 s = transform.lossyScale;
            return new Vector2(Math.Abs(hx * s.x), Math.Abs(hy * s.y));
        }
        internal Vector2 Center => transform.position;
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;

        /// <summary>
        /// Two colliders touch here when their axis-aligned bounding boxes overlap now, without
        /// rotation, so circles count as squares, while Unity uses the real shapes and the contacts
        /// from the last physics step.
        /// </summary>
        public bool IsTouchingLayers(int layerMask)
        {
            foreach (Collider2D other in Physics2D.Colliders())
            {
                if (other == this || (layerMask & (1 << other.gameObject.layer)) == 0) continue;
                Vector2 d = other.Center - Center, a = HalfExtents, b = other.HalfExtents;
                if (Math.Abs(d.x) <= a.x + b.x && Math.Abs(d.y) <= a.y + b.y) return true;
            }
            return false;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);
        internal override Vector2 HalfExtents => Scaled(size.x / 2, size.y / 2);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override Vector2 HalfExtents => Scaled(radius, radius);
    }

    /// <summary>
    /// The default 1 by 1 box, scaled, stands in for the shape here; Unity uses the polygon's
    /// points.
    /// </summary>
    public class PolygonCollider2D : Collider2D { }

    public class Collision2D
    {
        public Collider2D collider { get; }
        public GameObject gameObject { get; }
        public Transform transform => gameObject.transform;
        public Collision2D(GameObject other) { gameObject = other; collider = other.GetComponent<Collider2D>(); }
    }

    public class Rigidbody2D : Component
    {
        Vector2 force;
        Vector2? moveTo;
        public Vector2 velocity { get; set; }
        public float drag { get; set; }
        public float mass { get; set; } = 1;
        public bool isKinematic { get; set; }
        public void AddForce(Vector2 f) => force += f;
        public void MovePosition(Vector2 position) => moveTo = position;

        internal void Simulate(float dt)
        {
            if (moveTo.HasValue)
            {
                transform.position = new Vector3(moveTo.Value.x, moveTo.Value.y, transform.position.z);
                moveTo = null;
            }
            // A kinematic body never moves by its velocity here, while in Unity a kinematic
            // Rigidbody2D is still moved by its velocity and only ignores forces.
            if (isKinematic) { force = Vector2.zero; return; }
            velocity += force / mass * dt;
            force = Vector2.zero;
            velocity *= 1f / (1f + dt * drag);
            transform.position += (Vector3)(velocity * dt);
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    /// <summary>2D physics: no gravity (the game is seen from above); bodies move by their velocity; raycasts test collider boxes.</summary>
    public static class Physics2D
    {
        internal static IEnumerable<Collider2D> Colliders()
        {
            foreach (Behaviour b in Engine.behaviours.ToArray())
                if (b is Collider2D c && c.Live) yield return c;
        }

        internal static void Simulate(float dt)
        {
            foreach (GameObject go in Engine.gameObjects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                go.GetComponent<Rigidbody2D>()?.Simulate(dt);
            }
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D best = default;
            Vector2 dir = direction.normalized;
            foreach (Collider2D c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Vector2 center = c.Center, half = c.HalfExtents;
                // Slab test of the segment against the collider's box.
                float tMin = 0, tMax = distance;
                bool hit = Slab(origin.x, dir.x, center.x - half.x, center.x + half.x, ref tMin, ref tMax)
                        && Slab(origin.y, dir.y, center.y - half.y, center.y + half.y, ref tMin, ref tMax);
                if (hit && (!best || tMin < best.distance))
                    best = new RaycastHit2D { collider = c, distance = tMin };
            }
            return best;
        }

        static bool Slab(float o, float d, float min, float max, ref float tMin, ref float tMax)
        {
            if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2) (t1, t2) = (t2, t1);
            tMin = Math.Max(tMin, t1);
            tMax = Math.Min(tMax, t2);
            return tMin <= tMax;
        }
    }
}
