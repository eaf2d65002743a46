// Stand-in for the Unity engine, which can't be had here: only the members that the plugin, the
// game stand-in and the example call. Objects and components with their Awake, Update and OnDestroy,
// one clock (PlayerLoop, which the host advances), box colliders on layers, and meshes and textures
// kept as data. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>An active "Name(Clone)" whose components carry copies of the prefab's public fields.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var go = new GameObject(original.name + "(Clone)") { layer = original.layer };
            go.SetActive(false);
            go.transform.position = position;
            foreach (Component from in original.m_components)
            {
                var to = (Component)Activator.CreateInstance(from.GetType());
                foreach (FieldInfo field in from.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    field.SetValue(to, field.GetValue(from));
                go.Attach(to);
            }
            go.SetActive(true);
            return go;
        }

        /// <summary>
        /// Unity delays destruction to the end of the frame and also accepts components. This stub
        /// takes only a GameObject, removes it from the scene and sends OnDestroy at once.
        /// </summary>
        public static void Destroy(GameObject go)
        {
            if (go.m_destroyed) return;
            go.m_destroyed = true;
            GameObject.s_live.Remove(go);
            PlayerLoop.s_repeats.RemoveAll(r => r.Target.gameObject == go);
            foreach (Component c in go.m_components) c.Call("OnDestroy");
        }

        public static T[] FindObjectsOfType<T>() where T : Component
            => GameObject.s_live.SelectMany(go => go.m_components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        /// <summary>The active objects of the scene, in the order they became active.</summary>
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_destroyed;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            s_live.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;

        /// <summary>Activating wakes each component that has not woken yet.</summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            if (!value) { s_live.Remove(this); return; }
            s_live.Add(this);
            foreach (Component c in m_components.ToArray()) c.Wake();
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() => Attach(new T());

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            m_components.Add(component);
            if (activeSelf) component.Wake();
            return component;
        }
    }

    public class Component : Object
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        private bool _awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Wake()
        {
            if (_awake) return;
            _awake = true;
            Call("Awake");
        }

        /// <summary>Sends a message such as Awake or Update, private or not, as the engine does.</summary>
        internal void Call(string message)
        {
            var key = (GetType(), message);
            if (!s_messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_messages[key] = method;
            }
            method?.Invoke(this, null);
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// A Transform here has only a position, with no parent, children, rotation or scale.
        /// </summary>
        public Vector3 position { get; set; }
    }

    public class MonoBehaviour : Component
    {
        public void InvokeRepeating(string methodName, float time, float repeatRate)
            => PlayerLoop.s_repeats.Add(new PlayerLoop.Repeat
            {
                Target = this,
                Method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                Next = Time.time + time,
                Rate = repeatRate,
            });
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// The engine's one clock, advanced by the host (not a Unity class): each step runs the
    /// InvokeRepeating calls that fall due, then every active component's Update.
    /// </summary>
    public static class PlayerLoop
    {
        internal class Repeat
        {
            public MonoBehaviour Target;
            public MethodInfo Method;
            public float Next, Rate;
        }

        internal static readonly List<Repeat> s_repeats = new List<Repeat>();
        private const float Step = 0.25f;

        /// <summary>
        /// Unity calls Update once per frame with a varying deltaTime. Here every step is a fixed
        /// 0.25 s, so Run(10f) is 40 steps and a length that is not a multiple, such as 0.1, still
        /// runs one whole step.
        /// </summary>
        public static void Run(float seconds)
        {
            for (float run = 0f; run < seconds; run += Step)
            {
                Time.deltaTime = Step;
                Time.time += Step;
                foreach (Repeat r in s_repeats.ToArray())
                    for (; r.Next <= Time.time && !r.Target.gameObject.m_destroyed; r.Next += r.Rate)
                        r.Method.Invoke(r.Target, null);
                foreach (GameObject go in GameObject.s_live.ToArray())
                    foreach (Component c in go.m_components.ToArray())
                        if (!go.m_destroyed) c.Call("Update");
            }
        }

        /// <summary>Destroys every active object and sets the clock back to 0, for a new world.</summary>
        public static void Clear()
        {
            foreach (GameObject go in GameObject.s_live.ToArray()) Object.Destroy(go);
            Time.time = 0f;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp01(float value) => Math.Max(0f, Math.Min(1f, value));
    }

    public static class Random
    {
        private static System.Random s_random = new System.Random();

        public static void InitState(int seed) => s_random = new System.Random(seed);
        public static float value => (float)s_random.NextDouble();
        /// <summary>
        /// Unity's float Range can return the maximum; NextDouble stays below 1, so this one never
        /// does.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + value * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? s_random.Next(minInclusive, maxExclusive) : minInclusive;
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 min => center - size * 0.5f;
        public Vector3 max => center + size * 0.5f;

        public bool Contains(Vector3 p)
            => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;

        public Vector3 ClosestPoint(Vector3 p)
            => new Vector3(Math.Max(min.x, Math.Min(max.x, p.x)), Math.Max(min.y, Math.Min(max.y, p.y)), Math.Max(min.z, Math.Min(max.z, p.z)));

        /// <summary>Where the segment from a to b enters the box, as a share of its length; infinity when
        /// it misses or starts inside, as Unity reports no collider that a cast starts in.</summary>
        internal float Enter(Vector3 a, Vector3 b)
        {
            if (Contains(a)) return float.PositiveInfinity;
            float enter = 0f, exit = 1f;
            for (int i = 0; i < 3; i++)
            {
                float d = b[i] - a[i];
                if (Math.Abs(d) < 1e-6f)
                {
                    if (a[i] < min[i] || a[i] > max[i]) return float.PositiveInfinity;
                    continue;
                }
                float t0 = (min[i] - a[i]) / d, t1 = (max[i] - a[i]) / d;
                enter = Math.Max(enter, Math.Min(t0, t1));
                exit = Math.Min(exit, Math.Max(t0, t1));
            }
            return enter <= exit ? enter : float.PositiveInfinity;
        }
    }

    public static class LayerMask
    {
        private static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            ["Default"] = 0, ["character"] = 9, ["piece"] = 10, ["terrain"] = 11, ["item"] = 12, ["static_solid"] = 15,
        };

        /// <summary>
        /// The layer table is fixed here, while Unity reads layer names from the project's
        /// settings.
        /// </summary>
        public static int NameToLayer(string layerName) => s_layers.TryGetValue(layerName, out int layer) ? layer : -1;

        public static int GetMask(params string[] layerNames)
            => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }

    public class Rigidbody : Component { }

    public class Collider : Component
    {
        public Rigidbody attachedRigidbody => GetComponent<Rigidbody>();
        /// <summary>
        /// A collider of any kind other than a box is a zero-size box at the origin here, wherever
        /// its object stands.
        /// </summary>
        internal virtual Bounds World => default;
    }

    /// <summary>An axis-aligned box: rotation is not modelled.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center, size;
        internal override Bounds World => new Bounds(transform.position + center, size);
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        internal static IEnumerable<Collider> Colliders(int layerMask)
            => GameObject.s_live.Where(go => (layerMask & 1 << go.layer) != 0).SelectMany(go => go.m_components.OfType<Collider>());

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
            => Colliders(layerMask).Where(c => Vector3.Distance(c.World.ClosestPoint(position), position) <= radius).ToArray();

        /// <summary>The nearest collider that the segment enters.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            Collider nearest = Colliders(layerMask).OrderBy(c => c.World.Enter(start, end)).FirstOrDefault();
            bool hit = nearest != null && nearest.World.Enter(start, end) <= 1f;
            hitInfo = new RaycastHit { collider = hit ? nearest : null };
            return hit;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices, normals;
        public Vector2[] uv;
        public int[] triangles;
        public Bounds bounds { get; private set; }

        /// <summary>Tangents feed only the renderer, which is not rebuilt.</summary>
        public void RecalculateTangents() { }

        public void RecalculateBounds()
        {
            var min = new Vector3(vertices.Min(v => v.x), vertices.Min(v => v.y), vertices.Min(v => v.z));
            var max = new Vector3(vertices.Max(v => v.x), vertices.Max(v => v.y), vertices.Max(v => v.z));
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat }
    public enum FilterMode { Point, Bilinear }

    public class Texture2D : Object
    {
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public static class ImageConversion
    {
        /// <summary>Checks the PNG signature and takes the size from the IHDR chunk; the pixels are
        /// not decoded, as no renderer reads them.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data.Length < 24 || !data.Take(8).SequenceEqual(signature) || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
                return false;
            tex.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            tex.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Material : Object
    {
        public Texture2D mainTexture;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        /// <summary>
        /// Unity's renderer.material hands out a copy of the material on first use. This is a plain
        /// field, so Instantiate leaves prefab and clone sharing one Material.
        /// </summary>
        public Material material = new Material();
    }
}
