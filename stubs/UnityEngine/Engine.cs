// Stand-in for Unity's player loop: lifecycle callbacks, frames, coroutines, deferred destroy,
// scenes. Plain C# written from how Unity behaves; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal class SceneData
    {
        static int _nextHandle = 1;
        public readonly int handle = _nextHandle++;
        public string name;
        public bool loaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int lastFrame = -1;
        internal bool done;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    internal static class Engine
    {
        internal static readonly List<SceneData> Scenes = new List<SceneData>();
        internal static SceneData DontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
        internal static SceneData ActiveScene => Scenes.Count > 0 ? Scenes[0] : null;
        static readonly List<Object> _pendingDestroy = new List<Object>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        static Engine() { Reset(); }

        internal static void Reset()
        {
            foreach (var s in Scenes.ToArray()) UnloadNow(s);
            UnloadNow(DontDestroyScene);
            Scenes.Clear();
            DontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
            _pendingDestroy.Clear();
            _coroutines.Clear();
            Scenes.Add(new SceneData { name = "Main" });
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0;
            Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f; Time.frameCount = 0;
        }

        static void UnloadNow(SceneData s)
        {
            foreach (var go in s.roots.ToArray()) DestroyNow(go);
            s.loaded = false;
        }

        internal static void Unload(SceneData s)
        {
            foreach (var go in s.roots.ToArray()) DestroyLater(go);
            s.loaded = false;
            Scenes.Remove(s);
        }

        // ---------------------------------------------------------------- objects in the world
        internal static IEnumerable<GameObject> AllLiveObjects()
        {
            foreach (var s in Scenes.Concat(new[] { DontDestroyScene }).ToArray())
                foreach (var root in s.roots.ToArray())
                    foreach (var go in Subtree(root)) yield return go;
        }

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var c in go.transform._children.ToArray())
                foreach (var g in Subtree(c.gameObject)) yield return g;
        }

        internal static List<T> Live<T>() where T : Component
        {
            var list = new List<T>();
            foreach (var go in AllLiveObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go._components)
                        if (!c._destroyed && c is T t) list.Add(t);
            return list;
        }

        static readonly Dictionary<Type, int> _orders = new Dictionary<Type, int>();
        static int Order(Component c)
        {
            var t = c.GetType();
            if (!_orders.TryGetValue(t, out var order))
            {
                var a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true);
                _orders[t] = order = a == null ? 0 : a.order;
            }
            return order;
        }

        static List<Behaviour> Running() =>
            Live<Behaviour>().Where(b => b.enabled && b._awoken).OrderBy(Order).ToList();

        // ---------------------------------------------------------------- lifecycle calls
        internal static MethodInfo FindMethod(Type t, string name, int argc)
        {
            var key = (t, name, argc);
            if (_methods.TryGetValue(key, out var m)) return m;
            for (var cur = t; cur != null && cur != typeof(object); cur = cur.BaseType)
            {
                m = cur.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc && !x.IsGenericMethodDefinition);
                if (m != null) break;
            }
            _methods[key] = m;
            return m;
        }

        internal static void Invoke(object target, MethodInfo m, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Call(Component c, string name, params object[] args)
        {
            var m = FindMethod(c.GetType(), name, args.Length);
            if (m != null) Invoke(c, m, args.Length == 0 ? null : args);
        }

        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (!b._awoken)
            {
                b._awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b._destroyed && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static HashSet<GameObject> ActiveSet(GameObject go) =>
            new HashSet<GameObject>(Subtree(go).Where(g => g.IsLive && g.activeInHierarchy));

        internal static void ActivationChanged(GameObject go, HashSet<GameObject> before)
        {
            foreach (var g in Subtree(go).ToList())
            {
                bool now = g.IsLive && g.activeInHierarchy, was = before.Contains(g);
                if (now == was) continue;
                foreach (var c in g._components.ToArray())
                {
                    if (c._destroyed) continue;
                    if (now) Awaken(c);
                    else if (c is Behaviour b && b._awoken)
                    {
                        if (b.enabled) Call(b, "OnDisable");
                        if (b is MonoBehaviour mb) StopCoroutines(mb);
                    }
                }
            }
        }

        // ---------------------------------------------------------------- destroy
        internal static void DestroyLater(Object obj)
        {
            if (obj is GameObject || obj is Component) { if (!_pendingDestroy.Contains(obj)) _pendingDestroy.Add(obj); }
            else obj._destroyed = true;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var g in Subtree(go).Reverse().ToList()) DestroyComponents(g);
                var t = go.transform;
                if (t._parent != null) t._parent._children.Remove(t);
                else go._scene?.roots.Remove(go);
                foreach (var g in Subtree(go).ToList()) g._destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                DestroyComponent(c);
                c.gameObject._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        static void DestroyComponents(GameObject g)
        {
            foreach (var c in g._components.ToArray()) DestroyComponent(c);
        }

        static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is Behaviour b && b._awoken)
            {
                if (b.enabled && c.gameObject.activeInHierarchy) Call(b, "OnDisable");
                Call(b, "OnDestroy");
            }
            if (c is MonoBehaviour mb) StopCoroutines(mb);
            c._destroyed = true;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            // A child object, or one outside any scene, is left where it is without a message,
            // where Unity logs a warning for objects that are not roots.
            if (go == null || go.transform._parent != null || go._scene == null) return;
            go._scene.roots.Remove(go);
            go._scene = DontDestroyScene;
            DontDestroyScene.roots.Add(go);
        }

        // ---------------------------------------------------------------- coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Advance(co);
            if (!co.done) _coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in _coroutines.Where(c => c.owner == (object)owner).ToList()) { co.done = true; _coroutines.Remove(co); }
        }

        static void Advance(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            co.waitFor = null;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitFor = cur;
                if (cur is WaitForSeconds w) co.resumeAt = Time.time + w.m_Seconds;
                return;
            }
            co.done = true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in _coroutines.ToList())
            {
                if (co.done || co.owner._destroyed || !co.owner.gameObject.activeInHierarchy) continue;
                var w = co.waitFor;
                if ((w is WaitForEndOfFrame) != endOfFrame) continue;
                if (!endOfFrame && co.lastFrame == Time.frameCount) continue;
                if (w is WaitForSeconds && Time.time < co.resumeAt) continue;
                if (w is Coroutine inner && !inner.done) continue;
                Advance(co);
            }
            _coroutines.RemoveAll(c => c.done);
        }

        // ---------------------------------------------------------------- the frame
        /// <summary>One frame of dt seconds, with one physics step of the same length.</summary>
        internal static void Step(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            // Each frame runs exactly one FixedUpdate pass and one physics step, with
            // fixedDeltaTime overwritten by the frame's dt. Unity runs zero or more fixed steps
            // per frame at its own fixed interval.
            Time.fixedDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.time += Time.deltaTime;

            foreach (var b in Running().Where(b => !b._started))
            {
                if (b._destroyed || !b.isActiveAndEnabled) continue;
                b._started = true;
                Call(b, "Start");
            }
            Pass("FixedUpdate");
            Physics.Step();
            Physics2D.Step();
            Pass("Update");
            AI.NavMeshAgent.StepAll(Time.deltaTime);
            RunCoroutines(false);
            Pass("LateUpdate");
            RunCoroutines(true);
            foreach (var o in _pendingDestroy.ToArray()) DestroyNow(o);
            _pendingDestroy.Clear();
            Input.EndFrame();
        }

        static void Pass(string name)
        {
            foreach (var b in Running())
                if (b._started && !b._destroyed && b.isActiveAndEnabled) Call(b, name);
        }
    }
}
