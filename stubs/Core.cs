// Stand-in for the Unity engine's object model, frame loop and services: not the engine, only the members
// the game and its host call. One 0.02 s step a frame, scaled by Time.timeScale (0 stops physics and
// timed waits); scripts' messages (Start, Update, FixedUpdate, physics messages) are found by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a is null || a.destroyed ? null : a, b is null || b.destroyed ? null : b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destroys at once, unlike Unity, which destroys after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject g)
            {
                foreach (Transform child in g.transform) { Destroy(child.gameObject); }
                g.components.ForEach(c => c.destroyed = true);
                GameObject.all.Remove(g);
            }
            else if (obj is Component c) { c.gameObject.components.Remove(c); }
            obj.destroyed = true;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject copy = new GameObject(original.name + "(Clone)") { tag = original.tag, layer = original.layer };
            // Only this object's own components are copied, shallowly; Unity also clones its
            // children.
            foreach (Component c in original.components.Skip(1))
            {
                Component clone = copy.Add((Component)c.MemberwiseClone());
                if (clone is MonoBehaviour behaviour) { behaviour.started = false; }
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.SetParent(parent);
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            Add(new Transform());
            all.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Unlike Unity, no OnEnable or OnDisable is sent.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }
        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() where T : Component
        {
            T own = GetComponent<T>();
            if (own != null) { return own; }
            foreach (Transform child in transform)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) { return found; }
            }
            return null;
        }

        // A Transform added to an object takes the place of the one it has (a UI object's RectTransform).
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component c)
        {
            c.gameObject = this;
            if (c is Transform && components.Count > 0) { components[0] = c; } else { components.Add(c); }
            return c;
        }

        public static GameObject Find(string name) => all.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        /// <summary>
        /// A plain world position: moving a parent does not move its children, unlike Unity.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { rotation = Quaternion.LookRotation(worldPosition - position, worldUp); }

        // Enumerates the direct children.
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMax = new Vector2(1, 1);
        public Vector2 offsetMin, offsetMax;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Camera : Behaviour
    {
        public float nearClipPlane = 0.3f;
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // Runs the routine up to its first yield now; the frame loop resumes it after that.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitingFor;
        internal double resumeAt;
        internal bool done;

        internal void Step()
        {
            done = !routine.MoveNext();
            waitingFor = done ? null : routine.Current;
            if (waitingFor is WaitForSeconds wait) { resumeAt = Time.clock + wait.seconds; }
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>The host's frame loop.</summary>
    public static class Engine
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static void Run(float seconds)
        {
            for (int frame = Mathf.RoundToInt(seconds / 0.02f); frame > 0; --frame) { Frame(); }
        }

        public static void Frame()
        {
            SceneManagement.SceneManager.LoadPending();
            Time.deltaTime = 0.02f * Time.timeScale;
            Time.clock += Time.deltaTime;
            if (Time.timeScale > 0)
            {
                Send("FixedUpdate");
                Physics.Step();
                Resume(c => c.waitingFor is WaitForFixedUpdate);
            }
            Send("Update");
            Resume(c => c.waitingFor == null || c.waitingFor is WaitForSeconds && Time.clock >= c.resumeAt - 1e-6);
            Resume(c => c.waitingFor is WaitForEndOfFrame);
            Input.tapped = false;
        }

        // Start comes before a behaviour's first FixedUpdate or Update, once its object is active.
        static void Send(string message)
        {
            List<MonoBehaviour> live = Object.FindObjectsOfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in live.Where(b => !b.started && b.enabled))
            {
                b.started = true;
                Call(b, "Start", null);
            }
            foreach (MonoBehaviour b in live.Where(b => b.started))
            {
                if (b != null && b.enabled && b.gameObject.activeInHierarchy) { Call(b, message, null); }
            }
        }

        // A coroutine ends with its behaviour, or when its object is no longer active.
        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.done = true; }
                else if (!c.done && ready(c)) { c.Step(); }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void Send(GameObject target, string message, object argument)
        {
            foreach (MonoBehaviour b in target.components.OfType<MonoBehaviour>().ToList()) { Call(b, message, argument); }
        }

        static void Call(MonoBehaviour b, string message, object argument)
        {
            (Type, string) key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                messages[key] = method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            if (method == null) { return; }
            object[] arguments = method.GetParameters().Length == 0 ? null : new[] { argument };
            method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float deltaTime { get; internal set; }
        // Kept in double, so that timed waits end on the frame they should.
        internal static double clock;
        public static float time => (float)clock;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static bool tapped;

        /// <summary>
        /// Gives the held value at once, without the smoothing Unity applies to GetAxis.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;
        public static bool GetMouseButtonDown(int button) => button == 0 && tapped;

        /// <summary>The host holds a control at a value until it sets it again.</summary>
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        /// <summary>The host taps the screen during the next frame.</summary>
        public static void Tap() { tapped = true; }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept in memory only; Unity saves PlayerPrefs to disk.
        /// </summary>
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) { values[key] = value; }
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) { values[key] = value; }
        public static void DeleteAll() { values.Clear(); }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    public static class Application
    {
        /// <summary>
        /// Prints the URL instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("Opening URL: " + url); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
        public int buildIndex;
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static Scene active;
        static int pending = -1;

        /// <summary>The host registers its scenes in build order; build makes the scene's objects.</summary>
        public static void RegisterScene(string name, Action build) { scenes.Add((name, build)); }

        // As in Unity, the scene changes at the start of the next frame.
        public static void LoadScene(string sceneName) { LoadScene(scenes.FindIndex(s => s.name == sceneName)); }
        public static void LoadScene(int sceneBuildIndex) { pending = sceneBuildIndex; }
        public static Scene GetActiveScene() => active;

        internal static void LoadPending()
        {
            if (pending < 0) { return; }
            foreach (GameObject g in GameObject.all.ToList()) { Object.Destroy(g); }
            active = new Scene { name = scenes[pending].name, buildIndex = pending };
            pending = -1;
            scenes[active.buildIndex].build();
        }
    }
}
