// Stand-in for Unity's scene manager, log, application, input, cursor and attributes, plus the
// host surface (EngineHost) that plays the Unity editor's part for the example and the tests.
// Plain C# written from how Unity behaves; not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal SceneData data;
        public bool isLoaded => data != null && data.loaded;
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.ToArray();
    }

    public static class SceneManager
    {
        public static int sceneCount => Engine.Scenes.Count;
        public static Scene GetSceneAt(int index) => new Scene { data = Engine.Scenes[index] };
        public static Scene GetActiveScene() => new Scene { data = Engine.ActiveScene };
        public static Scene GetSceneByName(string name) => new Scene { data = Engine.Scenes.FirstOrDefault(s => s.name == name) };

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The scene is added at once and holds no objects, unlike Unity, which loads the
            // scene's contents in a later frame; in Single mode the old scenes' objects are
            // destroyed at the end of the current frame.
            if (mode == LoadSceneMode.Single)
                foreach (var s in Engine.Scenes.ToArray()) Engine.Unload(s);
            Engine.Scenes.Add(new SceneData { name = sceneName });
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.data == null) throw new ArgumentException("Scene to unload is invalid");
            // The unload takes effect at once, and the returned operation carries no progress,
            // where Unity unloads over later frames.
            if (scene.isLoaded) Engine.Unload(scene.data);
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction { }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static string dataPath => ProjectSettings.Root.Replace('\\', '/') + "/Assets";
        internal static void Raise(string msg, string stack, LogType type) => logMessageReceived?.Invoke(msg, stack, type);
    }

    public static class Debug
    {
        static void Write(LogType type, object message, string stack = "")
        {
            var msg = message?.ToString() ?? "Null";
            if (EngineHost.LogToConsole) Console.WriteLine("[" + type + "] " + msg);
            Application.Raise(msg, stack, type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context object is ignored, unlike Unity, which uses it to point at the object in the
        /// editor.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace);
    }

    public enum KeyCode
    {
        None = 0, Return = 13, Alpha1 = 49, BackQuote = 96, O = 111, P = 112,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, PageUp = 280, PageDown = 281,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Downs = new HashSet<KeyCode>(), Ups = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Downs.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Ups.Contains(key);
        public static bool GetMouseButtonDown(int button) => Downs.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// Returns exactly what SetAxis stored, with no smoothing, and 0 for any name never set,
        /// where Unity throws for an axis that is not set up in its input manager.
        /// </summary>
        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out var v) ? v : 0f;
        internal static void EndFrame() { Downs.Clear(); Ups.Clear(); }
        internal static void Clear() { Held.Clear(); Downs.Clear(); Ups.Clear(); Axes.Clear(); }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute { public int order { get; } public DefaultExecutionOrder(int order) { this.order = order; } }

    /// <summary>
    /// The host's part (stand-in only): reset the world, step frames, press keys, draw gizmos, and
    /// set serialized fields by name the way scene loading does. The project's code never calls it.
    /// </summary>
    public static class EngineHost
    {
        public static bool LogToConsole = true;

        /// <summary>An empty world: one loaded scene, time at zero, no input, fresh assets.</summary>
        public static void Reset()
        {
            Engine.Reset();
            Input.Clear();
            Resources.ClearCache();
            Physics2D.queriesStartInColliders = true;
            Physics.Reset();
            Physics2D.Reset();
            Gizmos.Records.Clear();
        }

        public static void Step(float deltaTime = 0.02f) => Engine.Step(deltaTime);
        public static void Run(int frames, float deltaTime = 0.02f) { for (int i = 0; i < frames; i++) Engine.Step(deltaTime); }
        public static void RunSeconds(float seconds, float deltaTime = 0.02f) => Run((int)Math.Ceiling(seconds / deltaTime - 1e-4), deltaTime);

        public static void Press(KeyCode key) { Input.Held.Add(key); Input.Downs.Add(key); }
        public static void Release(KeyCode key) { Input.Held.Remove(key); Input.Ups.Add(key); }
        public static void SetAxis(string axis, float value) => Input.Axes[axis] = value;

        /// <summary>Calls OnDrawGizmos on every live component; returns what was drawn.</summary>
        public static List<Gizmos.Record> DrawGizmos()
        {
            Gizmos.Records.Clear();
            foreach (var c in Engine.Live<MonoBehaviour>()) Engine.Call(c, "OnDrawGizmos");
            return Gizmos.Records;
        }

        /// <summary>Sets a field by name, private [SerializeField] ones included, as scene loading does.</summary>
        public static void Set(object target, string field, object value)
        {
            var f = Serialized.Field(target.GetType(), field) ?? throw new ArgumentException("no field " + field);
            f.SetValue(target, value);
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
