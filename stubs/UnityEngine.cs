// Stand-in for the Unity engine (UnityEngine): objects, components, messages and math the game calls, no renderer.
// Its own call is the frame loop: Engine.RunFrames(frames, deltaTime); Engine.Reset() clears the scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine {
    public static class Engine {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // Runs frames: Start once before the first Update, then Update, LateUpdate and OnGUI on every live behaviour.
        public static void RunFrames(int frames, float deltaTime) {
            for (int f = 0; f < frames; f++) {
                Time.deltaTime = deltaTime;
                Time.time += deltaTime;
                foreach (var b in behaviours.ToArray()) {
                    if (b.live && !b.started) { b.started = true; send(b, "Start"); }
                }
                foreach (var name in new[] { "Update", "LateUpdate", "OnGUI" }) {
                    if (name == "OnGUI") GUI.drawn.Clear();
                    foreach (var b in behaviours.ToArray()) {
                        if (b.live && b.started) send(b, name);
                    }
                }
            }
        }

        public static void Reset() {
            foreach (var go in objects) {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            Time.time = 0;
            Time.deltaTime = 0;
            Screen.SetResolution(1280, 720, false);
            Application.logMessageReceived = null;
            GUI.drawn.Clear();
        }

        internal static void send(Component c, string name) {
            var type = c.GetType();
            if (!messages.TryGetValue((type, name), out var m)) {
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, name)] = m;
            }
            // Exceptions thrown by a message method propagate out of RunFrames and stop the frame
            // here, whereas Unity logs the exception and goes on calling the other behaviours.
            m?.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class Object {
        internal bool destroyed;
        string _name;
        public virtual string name { get { return _name; } set { _name = value; } }

        static bool isNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) {
            if (isNull(a) || isNull(b)) return isNull(a) && isNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !isNull(o); }
        /// <summary>
        /// Equals compares references only, so a destroyed object does not equal null here, while
        /// Unity's Equals treats it as null just as its == does.
        /// </summary>
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        /// <summary>
        /// Destruction happens at once, like Unity's DestroyImmediate, whereas Unity's Destroy
        /// defers it to the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) {
            if (isNull(obj)) return;
            var go = obj as GameObject;
            var comps = go != null ? go.transform.GetComponentsInChildren<Component>(true).ToList() : new List<Component> { (Component)obj };
            foreach (var b in comps.OfType<MonoBehaviour>().ToArray()) {
                if (b.onEnabled) { b.onEnabled = false; Engine.send(b, "OnDisable"); }
            }
            foreach (var b in comps.OfType<MonoBehaviour>().ToArray()) {
                if (b.awoken && !b.destroyed) Engine.send(b, "OnDestroy");
            }
            if (go is not null) go.transform.parent = null;
            foreach (var c in comps) {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                Engine.behaviours.Remove(c as MonoBehaviour);
                if (go is not null) { c.gameObject.destroyed = true; Engine.objects.Remove(c.gameObject); }
            }
        }

        // No scene is ever unloaded here, so there is nothing to keep.
        public static void DontDestroyOnLoad(Object obj) { }


        // Clones the GameObject tree; fields that pointed inside the original point at the clones.
        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            var src = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = cloneTree(src, map);
            foreach (var pair in map) {
                if (pair.Key is Component) copyFields(pair.Key, pair.Value, map);
            }
            copy.transform.parent = parent;
            copy.transform.localPosition = src.transform.localPosition;
            copy.SetActive(src.activeSelf);
            return (T)map[original];
        }

        static GameObject cloneTree(GameObject src, Dictionary<Object, Object> map) {
            var go = new GameObject(src.name + (map.Count == 0 ? "(Clone)" : ""));
            go.SetActive(false);
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Skip(1)) {
                var nc = (Component)Activator.CreateInstance(c.GetType());
                go.attach(nc);
                map[c] = nc;
                if (c is Behaviour b) ((Behaviour)nc).enabledSelf = b.enabledSelf;
            }
            foreach (var child in src.transform.children.ToArray()) {
                var cc = cloneTree(child.gameObject, map);
                cc.transform.parent = go.transform;
                cc.transform.localPosition = child.localPosition;
                cc.SetActive(child.gameObject.activeSelf);
            }
            return go;
        }

        static object remap(object v, Dictionary<Object, Object> map) {
            if (v is Object o && map.TryGetValue(o, out var n)) return n;
            if (v is Object[] arr) {
                var na = (Object[])arr.Clone();
                for (int i = 0; i < na.Length; i++) na[i] = (Object)remap(na[i], map);
                return na;
            }
            return v;
        }

        static void copyFields(Object from, Object to, Dictionary<Object, Object> map) {
            for (var t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)) {
                        // Only Object references and Object arrays are remapped. Any other
                        // reference value, such as a list or a serializable class instance, is
                        // shared between original and clone, whereas Unity deep-copies serialized
                        // data.
                        f.SetValue(to, remap(f.GetValue(from), map));
                    }
                }
            }
        }
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;
        bool _active = true;
        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) {
            this.name = name;
            attach(new Transform());
            Engine.objects.Add(this);
        }

        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy {
            get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) {
            _active = value;
            refreshTree();
        }

        internal void refreshTree() {
            foreach (var c in components.ToArray()) (c as Behaviour)?.refresh();
            foreach (var t in transform.children.ToArray()) t.gameObject.refreshTree();
        }

        internal void attach(Component c) {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type) {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                if (GetComponent(r.type) == null) AddComponent(r.type);
            }
            var c = (Component)Activator.CreateInstance(type);
            attach(c);
            (c as Behaviour)?.refresh();
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }

        public static GameObject Find(string name) {
            return Engine.objects.FirstOrDefault(o => !o.destroyed && o.name == name && o.activeInHierarchy);
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        /// <summary>
        /// Inactive objects are searched too, whereas Unity's default GetComponentInParent returns
        /// components on active GameObjects only.
        /// </summary>
        public T GetComponentInParent<T>() {
            for (var t = transform; t != null; t = t.parent) {
                var c = t.gameObject.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var list = new List<T>();
            collect(transform, list, includeInactive);
            return list.ToArray();
        }

        static void collect<T>(Transform t, List<T> list, bool includeInactive) {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.components.Where(c => !c.destroyed).OfType<T>());
            foreach (var child in t.children) collect(child, list, includeInactive);
        }
    }

    public class Behaviour : Component {
        internal bool enabledSelf = true, awoken, onEnabled, started;
        internal bool live { get { return onEnabled && !destroyed; } }
        public bool enabled {
            get { return enabledSelf; }
            set { enabledSelf = value; refresh(); }
        }

        // Awake once the object is active; OnEnable and OnDisable as the behaviour goes live or not.
        internal void refresh() {
            if (destroyed || !(this is MonoBehaviour)) return;
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken) {
                awoken = true;
                Engine.send(this, "Awake");
                if (destroyed) return;
            }
            bool on = active && enabledSelf;
            if (on && !onEnabled) { onEnabled = true; Engine.send(this, "OnEnable"); }
            else if (!on && onEnabled) { onEnabled = false; Engine.send(this, "OnDisable"); }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        Transform _parent;
        internal List<Transform> children = new List<Transform>();

        public Transform parent {
            get { return _parent; }
            set {
                var p = position;
                var r = rotation;
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
                position = p;
                rotation = r;
                gameObject.refreshTree();
            }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }

        Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }

        public Vector3 position {
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition); }
            set {
                if (_parent == null) { localPosition = value; return; }
                var v = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
                var s = _parent.lossyScale;
                localPosition = new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
            }
        }

        public Quaternion rotation {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
        }
    }

    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 up { get { return new Vector2(0, 1); } }
        public static Vector2 down { get { return new Vector2(0, -1); } }
        public static Vector2 right { get { return new Vector2(1, 0); } }
        public static Vector2 left { get { return new Vector2(-1, 0); } }
        public float sqrMagnitude { get { return x * x + y * y; } }
        public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
        public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }
        public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDelta) {
            var d = target - current;
            float m = d.magnitude;
            return m <= maxDelta || m == 0 ? target : current + d / m * maxDelta;
        }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator *(float d, Vector2 a) { return a * d; }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
        public static bool operator ==(Vector2 a, Vector2 b) { return (a - b).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public override bool Equals(object o) { return o is Vector2 v && v.x == x && v.y == y; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2; }
        public override string ToString() { return string.Format("({0:F2}, {1:F2})", x, y); }
    }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector3 v && v.x == x && v.y == y && v.z == z; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() << 2 ^ z.GetHashCode() >> 2; }
        public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    public struct Quaternion {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        static Quaternion axis(float deg, float ax, float ay, float az) {
            double h = deg * Math.PI / 360;
            float s = (float)Math.Sin(h);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(h));
        }
        // Unity's order: z first, then x, then y.
        public static Quaternion Euler(float x, float y, float z) { return axis(y, 0, 1, 0) * axis(x, 1, 0, 0) * axis(z, 0, 0, 1); }
        public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

        public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
            var f = forward.normalized;
            var r = Vector3.Cross(up, f).normalized;
            var u = Vector3.Cross(f, r);
            float t = r.x + u.y + f.z;
            if (t > 0) {
                float s = (float)Math.Sqrt(t + 1) * 2;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z) {
                float s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new Quaternion(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z) {
                float s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new Quaternion((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float s2 = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new Quaternion((f.x + r.z) / s2, (f.y + u.z) / s2, s2 / 4, (r.y - u.x) / s2);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v) {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }
        public override string ToString() { return string.Format("({0:F3}, {1:F3}, {2:F3}, {3:F3})", x, y, z, w); }
    }

    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1) { }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color red { get { return new Color(1, 0, 0, 1); } }
        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct Rect {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Bounds {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    public static class Mathf {
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
    }

    public static class Random {
        static System.Random rng = new System.Random();
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        /// <summary>
        /// The result can never equal max because NextDouble is below 1, whereas Unity's float
        /// Range includes both ends.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
    }

    public static class Time {
        public static float deltaTime;
        public static float time;
    }

    public static class Screen {
        public static int height = 720;
        /// <summary>
        /// Only height changes and takes effect at once. The width and fullscreen arguments are
        /// ignored, and there is no Screen.width.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { height = h; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static int targetFrameRate = -1;
        public static LogCallback logMessageReceived;
    }

    public static class Debug {
        static void send(object message, LogType type) {
            // Messages reach only the callback, with an empty stack trace. Unity also writes them
            // to its console and log and passes a real trace.
            Application.logMessageReceived?.Invoke(message == null ? "Null" : message.ToString(), "", type);
        }
        public static void Log(object message) { send(message, LogType.Log); }
        public static void LogWarning(object message) { send(message, LogType.Warning); }
        public static void LogWarning(object message, Object context) { send(message, LogType.Warning); }
        public static void LogError(object message) { send(message, LogType.Error); }
    }

    public static class LayerMask {
        /// <summary>
        /// Only these three layers exist. Any other name gives -1, whereas Unity reads the
        /// project's layer settings.
        /// </summary>
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 }, { "Wall", 8 }, { "MapIcon", 9 } };
        public static int NameToLayer(string name) { return layers.TryGetValue(name, out int i) ? i : -1; }
    }

    public class Camera : Behaviour {
        public float orthographicSize = 5;
        public static Camera main {
            get {
                return Engine.objects.Where(o => !o.destroyed && o.tag == "MainCamera" && o.activeInHierarchy)
                    .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
            }
        }
    }

    public class Renderer : Component {
        public bool enabled = true;
        public Material sharedMaterial;
        Material _material;
        public Material material {
            // The copy is kept only in _material and sharedMaterial still points at the original,
            // whereas Unity's material getter also makes the new instance the renderer's shared
            // material.
            get { return _material ?? (_material = new Material(sharedMaterial)); }
            set { _material = value; }
        }
    }

    public class SpriteRenderer : Renderer {
        public Color color = Color.white;
        public Sprite sprite;
        public int sortingOrder;
    }

    public class Shader : Object {
        public string[] properties;
        public Shader(string name, params string[] properties) { this.name = name; this.properties = properties; }
    }

    public class Material : Object {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) {
            if (source == null) return;
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
        }
        /// <summary>
        /// The property list is whatever was passed to the Shader constructor; Unity's Shader has
        /// no public constructor and is obtained through Shader.Find.
        /// </summary>
        public bool HasProperty(string name) { return shader != null && shader.properties.Contains(name); }
    }

    public class Texture : Object { }
    public class Sprite : Object { }
    public class RuntimeAnimatorController : Object { }
    public class AudioClip : Object { }
    public class TextAsset : Object {
        public string text;
    }

    public class Animator : Behaviour {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1;
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        // The triggers set, in order: what the animation graph would react to.
        public List<string> triggers = new List<string>();
        /// <summary>
        /// Values are only stored: nothing reads them back and no animation runs, unlike Unity's
        /// Animator, which drives its state machine from them.
        /// </summary>
        public void SetBool(string name, bool value) { bools[name] = value; }
        public void SetTrigger(string name) { triggers.Add(name); }
    }

    public class ParticleSystem : Component {
        public struct Particle {
            public Color startColor;
        }
        public int maxParticles = 1000;
        Particle[] particles = new Particle[0];
        /// <summary>
        /// Nothing is ever emitted here, so this returns 0 until SetParticles has stored some
        /// particles.
        /// </summary>
        public int GetParticles(Particle[] arr) {
            int n = Math.Min(arr.Length, particles.Length);
            Array.Copy(particles, arr, n);
            return n;
        }
        public void SetParticles(Particle[] arr, int size) {
            particles = new Particle[Math.Min(size, maxParticles)];
            Array.Copy(arr, particles, particles.Length);
        }
    }

    // The sound device's stand-in: it records the names of the clips played.
    public class AudioSource : Behaviour {
        public float volume = 1, pitch = 1;
        public List<string> played = new List<string>();
        /// <summary>
        /// No sound plays, and volumeScale, volume and pitch are ignored.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { played.Add(clip.name); }
    }

    // No screen: a label drawn in OnGUI is recorded for the frame.
    public static class GUI {
        public static List<string> drawn = new List<string>();
        /// <summary>
        /// The position is ignored. RunFrames empties the list before each OnGUI pass, so it holds
        /// only the last frame's labels.
        /// </summary>
        public static void Label(Rect position, string text) { drawn.Add(text); }
    }

    public static class PlayerPrefs {
        class Store {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }
        static string _folder = Environment.GetEnvironmentVariable("PLAYER_PREFS_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-prefs");
        static Store store;

        // The folder the prefs file lives in: a setting (PLAYER_PREFS_DIR), so a saved value survives a restart.
        public static string folder { get { return _folder; } set { _folder = value; store = null; } }
        static string file { get { return Path.Combine(_folder, "prefs.json"); } }
        static Store data {
            get { return store ?? (store = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store()); }
        }
        static void save() {
            Directory.CreateDirectory(_folder);
            File.WriteAllText(file, JsonSerializer.Serialize(data));
        }
        public static bool HasKey(string key) { return data.ints.ContainsKey(key) || data.strings.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue) { return data.ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue) { return data.strings.TryGetValue(key, out var v) ? v : defaultValue; }
        /// <summary>
        /// Every Set writes the whole store to a JSON file at once, whereas Unity keeps changes in
        /// memory until PlayerPrefs.Save or quitting and stores them in platform storage.
        /// </summary>
        public static void SetInt(string key, int value) { data.ints[key] = value; save(); }
        public static void SetString(string key, string value) { data.strings[key] = value; save(); }
    }

    public static class Resources {
        // Text comes from the Resources folder beside the program; art and sound are blank placeholders.
        public static T Load<T>(string path) where T : Object {
            if (typeof(T) == typeof(TextAsset)) {
                foreach (var ext in new[] { ".json", ".txt" }) {
                    var f = Path.Combine(AppContext.BaseDirectory, "Resources", path + ext);
                    if (File.Exists(f)) return (T)(Object)new TextAsset { name = path, text = File.ReadAllText(f) };
                }
                return null;
            }
            // A blank object is made even when no asset exists at the path, so the result is never
            // null for these types, whereas Unity returns null for a missing resource.
            var o = (T)Activator.CreateInstance(typeof(T));
            o.name = path;
            return o;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute {
        public Type type;
        public RequireComponent(Type type) { this.type = type; }
    }
}

namespace UnityEngine.UI {
    public class Text : MonoBehaviour { }
    public class InputField : MonoBehaviour { }
}
// CORE-READY
