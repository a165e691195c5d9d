// Stand-in for the Unity engine (namespace UnityEngine), which can't be had outside the editor.
// Plain objects only: no rendering, no physics; a value that the game reads back is real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, XBOX360 }

    public class Object
    {
        string _name;

        /// <summary>A component's name is its game object's.</summary>
        public string name
        {
            get { return this is Component c && c.gameObject != null ? c.gameObject._name : _name; }
            set { if (this is Component c && c.gameObject != null) c.gameObject._name = value; else _name = value; }
        }

        internal bool destroyed;

        /// <summary>A game object goes with its children and leaves its parent.</summary>
        public static void Destroy(Object obj)
        {
            // Destruction happens at once here, so the object already tests false right after the
            // call. Unity destroys it at the end of the frame.
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                    Destroy(child.gameObject);
                go.transform.parent = null;
                foreach (var c in go.components.ToList())
                    Destroy(c);
                GameObject.live.Remove(go);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
            }
            if (obj != null)
                obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target) { }

        public static Object FindObjectOfType(Type type)
        {
            // This also finds components on inactive objects, where Unity's FindObjectOfType skips
            // them.
            foreach (var go in GameObject.live.ToList())
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c))
                        return c;
            return null;
        }

        public static implicit operator bool(Object o)
        {
            return o is not null && !o.destroyed;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public Collider collider { get { return GetComponent<Collider>(); } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public void SendMessage(string methodName, object value)
        {
            gameObject.Deliver(methodName, new[] { value }, false);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            gameObject.BroadcastMessage(methodName, options);
        }
    }

    /// <summary>A script; the engine calls Awake, OnEnable, Start and Update by name.</summary>
    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            live.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            // Awake and OnEnable run here even when the object is inactive. Unity runs them only
            // on an active one.
            Invoke(c, "Awake", null);
            Invoke(c, "OnEnable", null);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            // Only the flag changes. OnEnable and OnDisable are not called as in Unity, and
            // Engine.Frame still runs active children of an inactive parent.
            activeSelf = value;
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            // The options are ignored, so no error is logged when nothing answers, unlike Unity
            // with RequireReceiver.
            Deliver(methodName, null, true);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            Deliver(methodName, new[] { parameter }, true);
        }

        internal void Deliver(string methodName, object[] args, bool children)
        {
            foreach (var c in components.ToList())
                Invoke(c, methodName, args);
            if (children)
                foreach (var child in transform.children.ToList())
                    child.gameObject.Deliver(methodName, args, true);
        }

        internal static bool Invoke(Component c, string methodName, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            int n = args == null ? 0 : args.Length;
            for (var t = c.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(flags | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length <= n);
                if (m == null)
                    continue;
                m.Invoke(c, m.GetParameters().Length == 0 ? null : args);
                return true;
            }
            return false;
        }
    }

    /// <summary>What the engine does each frame for active objects: Start once before the first Update, then Update.</summary>
    public static class Engine
    {
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            foreach (var go in GameObject.live.ToList())
                foreach (var c in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!go.activeSelf || c.destroyed)
                        continue;
                    if (!c.started)
                    {
                        c.started = true;
                        GameObject.Invoke(c, "Start", null);
                    }
                    GameObject.Invoke(c, "Update", null);
                }
            Time.time += deltaTime;
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float time;
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return _parent; }
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.LocalToWorld(localPosition); }
            // No rotation is kept here. The stub converts the Vector3 to a Vector4 with w 1, so
            // the translation applies, whereas Unity's conversion gives w 0.
            set { localPosition = _parent == null ? value : (Vector3)(_parent.worldToLocalMatrix * value); }
        }

        Vector3 LocalToWorld(Vector3 p)
        {
            var s = lossyScale;
            return position + new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                var s = lossyScale;
                var o = position;
                var m = new Matrix4x4();
                m.m00 = 1 / s.x; m.m11 = 1 / s.y; m.m22 = 1 / s.z; m.m33 = 1;
                m.m03 = -o.x / s.x; m.m13 = -o.y / s.y; m.m23 = -o.z / s.z;
                return m;
            }
        }

        Vector3 lossyScale
        {
            get
            {
                var s = localScale;
                if (_parent == null)
                    return s;
                var p = _parent.lossyScale;
                return new Vector3(s.x * p.x, s.y * p.y, s.z * p.z);
            }
        }
    }

    public sealed class Camera : Component
    {
        public Rect pixelRect { get; set; }
        /// <summary>
        /// The point comes back unchanged, where Unity projects it through the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public byte[] bytes;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Keeps the bytes; true for a PNG or JPEG.</summary>
        public bool LoadImage(byte[] data)
        {
            bytes = data;
            bool png = data != null && data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpg = data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
            // Only a PNG's size is read from its header. A JPEG keeps the constructor's size,
            // where Unity takes the image's own size.
            if (png)
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
            return png || jpg;
        }
    }

    public class Material : Object
    {
    }

    /// <summary>No asset bundles outside the engine.</summary>
    public sealed class AssetBundle : Object
    {
        public static AssetBundle CreateFromFile(string path) { return null; }
        public Object Load(string name) { return null; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    /// <summary>No engine resources outside the engine.</summary>
    public sealed class Resources
    {
        public static Object Load(string path, Type systemTypeInstance) { return null; }
    }

    public sealed class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>The folder of the running program, as a built game's data folder is.</summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static int targetFrameRate { get; set; }
    }

    public sealed class Screen
    {
        /// <summary>
        /// The size is fixed here, where Unity gives the current window's size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public sealed class PlayerPrefs
    {
        /// <summary>
        /// Values live in memory only and are lost when the process ends, where Unity saves them to
        /// disk.
        /// </summary>
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public static string GetString(string key) { return values.TryGetValue(key, out var v) ? v : ""; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static void DeleteKey(string key) { values.Remove(key); }
    }

    public sealed class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.Error.WriteLine(exception); }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
