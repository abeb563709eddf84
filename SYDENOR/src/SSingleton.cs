/*
 * Provides singleton bases: a plain-object one built lazily through reflection, and three
 * MonoBehaviour ones that register their instance in a per-type static field. SSingleton only
 * records components already placed in the scene and removes duplicates. SSingletonAuto and
 * SGlobalSingleton also create a named GameObject on first Instance access unless creation for the
 * type is locked, and the global one keeps its object across scene loads. Subclasses hook
 * SingletonAwake and SingletonDestroy for setup and teardown.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace SYDENOR
{
    public abstract class PureSingleton<T> : PureSingletonBase where T: PureSingletonBase
    {
        private static T _instance;
        public static T Instance {
            get {
                if (_instance == null)
                {
                    // Activator needs a public parameterless constructor on T; SingletonAwake runs
                    // once, right after creation.
                    _instance = (T)Activator.CreateInstance(typeof(T));
                    _instance.SingletonAwake();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The finalizer runs on the GC thread; only the registered instance clears the shared
        /// static, so collecting an extra instance leaves the singleton in place.
        /// </summary>
        ~PureSingleton()
        {
            if (ReferenceEquals(_instance, this))
            {
                _instance.SingletonDestroy();
                _instance = default(T);
            }
        }
    }

    public abstract class PureSingletonBase
    {
        public virtual void SingletonAwake()
        {
        }

        public virtual void SingletonDestroy()
        {
        }
    }
    
    public abstract class SingletonBase : MonoBehaviour
    {
        protected virtual void SingletonAwake()
        {
        }

        protected virtual void SingletonDestroy()
        {

        }
    }
    
    // default singleton class
    // notice that this comp must be spawned on scene ahead use.
    public abstract class SSingleton<T> : SingletonBase where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                return _instance;
            }
        }

        void Awake()
        {
            // A second component of the same type removes only itself, not its GameObject, and
            // skips SingletonAwake.
            if (_instance != null)
            {
                SLog.Error(gameObject, string.Format("duplicate singleton:{0}, current:{1}, new:{2}, destroy new", typeof(T), _instance.transform.GetInstanceID(), transform.GetInstanceID()));
                Destroy(this);
                return;
            }
            _instance = this as T;
            SingletonAwake();
        }

        void OnDestroy()
        {
            // Only the registered instance runs SingletonDestroy and clears the static, because
            // duplicates were destroyed before registering.
            if (_instance == this)
            {
                SingletonDestroy();
                _instance = default(T);
            }
        }
    }

    // auto create singleton when „SInstance.Instance“ be called first if not spawned.
    public abstract class SSingletonAuto<T> : SingletonBase where T : MonoBehaviour
    {
        private static T _instance;

        /// <summary>
        /// Types in this set are not auto-created by Instance, which then returns whatever is
        /// registered, possibly null.
        /// </summary>
        private static HashSet<Type> _lockType = new HashSet<Type>();

        public static bool IsLock(Type t)
        {
            return _lockType.Contains(t);
        }

        public static void LockCreate(Type t)
        {
            _lockType.Add(t);
        }

        public static void UnlockCreate(Type t)
        {
            _lockType.Remove(t);
        }
        public static T Instance
        {
            get
            {
                if (!IsLock(typeof(T)) && _instance == null)
                {
                    // AddComponent runs Awake at once on this new active object, and Awake
                    // registers and names the component itself; this assignment then stores the
                    // same component.
                    var go = new GameObject();
                    _instance = go.AddComponent<T>();
                    go.name = "(singleton) " + typeof(T);
                }
                return _instance;
            }
        }

        void Awake()
        {
            // A later component does not replace the registered one and is not destroyed, yet it
            // still runs SingletonAwake.
            if (_instance == null)
            {
                _instance = this as T;
                _instance.name = "(singleton) " + typeof(T);
            }

            SingletonAwake();
        }

        /// <summary>
        /// Only the registered instance clears the static, so destroying a duplicate leaves it.
        /// </summary>
        void OnDestroy()
        {
            // SingletonDestroy runs on every instance, registered or not.
            SingletonDestroy();
            if (_instance == this)
            {
                _instance = default(T);
            }
        }
    }

    // auto create singleton when „SInstance.Instance“ be called first if not spawned. All object will not unload on scene.
    public abstract class SGlobalSingleton<T> : SingletonBase where T : MonoBehaviour
    {

        private static T _instance;

        /// <summary>
        /// This lock set is separate from SSingletonAuto's, so locking a type in one does not
        /// affect the other.
        /// </summary>
        private static HashSet<Type> _lockType = new HashSet<Type>();

        public static T Instance
        {
            get
            {
                if (!IsLock(typeof(T)) && _instance == null)
                {
                    var go = new GameObject();
                    _instance = go.AddComponent<T>();
                    go.name = "(singleton) " + typeof(T);
                    DontDestroyOnLoad(go);
                }
                return _instance;
            }
        }


        public static bool IsLock(Type t)
        {
            return _lockType.Contains(t);
        }

        public static void LockCreate(Type t)
        {
            _lockType.Add(t);
        }

        public static void UnlockCreate(Type t)
        {
            _lockType.Remove(t);
        }

        void Awake()
        {
            if (_instance == null)
            {
                _instance = this as T;
                _instance.name = "(singleton) " + typeof(T);
                DontDestroyOnLoad(_instance.gameObject);
            }
            SingletonAwake();
        }

        /// <summary>
        /// True once any instance of T has been destroyed, or once creation was locked by hand with
        /// LockCreate.
        /// </summary>
        public static bool IsDestroy()
        {
            return IsLock(typeof(T));
        }

        void OnDestroy()
        {
            SingletonDestroy();
            // Destroying any instance, a duplicate included, locks creation for T, so Instance
            // stops creating replacements; the static is left as is.
            LockCreate(typeof(T));
        }

    }
}
