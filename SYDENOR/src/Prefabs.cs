/*
 * Pools instances of one Unity prefab as Transforms. It keeps the same free/obtained bookkeeping
 * and option handling as the type-based pool, but switches instances on and off through
 * GameObject.SetActive. SPool calls initPrefab from its Awake for each enabled entry; this fixes
 * the parent for new instances, preloads _initLoadCount copies and starts the cull and
 * auto-recycle coroutines on that SPool. Obtain can reparent and position an instance. Back,
 * RecycleAll and ForceRecycleAll deactivate it and move it under the SPool's transform, and
 * Culling destroys idle GameObjects down to _cullKeepCount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    [Serializable]
    public class Prefabs
    {
        /// <summary>
        /// Instantiated for every new instance; Name falls back to its name.
        /// </summary>
        [SerializeField]
        private GameObject _prefab;

        [SerializeField]
        private bool _enable = true;

        [SerializeField]
        private string _name;

        [HideInInspector]
        public Action<Transform> _onCreateCallback;
        [HideInInspector]
        public Action<Transform> _onDestroyCallback;
        [HideInInspector]
        public Action<Transform> _onObtainCallback;
        [HideInInspector]
        public Action<Transform> _onBackCallback;

        /// <summary>
        /// Starts with defaults; SPool overwrites every field from its template, when one is set,
        /// before initPrefab.
        /// </summary>
        public SPoolOption _option = new SPoolOption();

        private SPool _pool;
        /// <summary>
        /// Not serialized and only initPrefab assigns it, so new instances are created under the
        /// SPool's transform.
        /// </summary>
        private Transform _prefabParent;

        /// <summary>
        /// Idle, deactivated instances; the newest returned is reused first.
        /// </summary>
        private List<Transform> _freeList = new List<Transform>();

        /// <summary>
        /// Handed-out instances in hand-out order; index 0 is the one FIFO reuse takes.
        /// </summary>
        private List<Transform> _obtainList = new List<Transform>();

        public static string TAG(string name)
        {
            return "Prefab: " + name;
        }

        public bool Enable
        {
            get
            {
                return _enable;
            }
        }

        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                {
                    return _prefab.name;
                }
                return _name;
            }
        }

        public int FreeCount
        {
            get { return _freeList.Count; }
        }

        public int ObtainCount
        {
            get { return _obtainList.Count; }
        }

        public int Count
        {
            get { return _freeList.Count + _obtainList.Count; }
        }

        /// <summary>
        /// Same flow as Objects.Obtain: the newest free instance, else grow by _perloadCount, else
        /// the oldest obtained one under FIFO, else null. The instance goes under parent, if one
        /// is given, and is placed at localPos.
        /// </summary>
        public Transform Obtain(Transform parent = null, Vector3 localPos = default)
        {
            // Reclaiming instances the caller already deactivated can refill the free list before
            // any new copy is made.
            if (_option._recycleWhenObtain)
            {
                RecycleAll();
            }
            Transform trans = null;
            int lastIndex = _freeList.Count - 1;
            if (lastIndex < 0)
            {
                //算不上扩容， 返回用创建
                var result = _expandFreeList(_freeList.Count + _option._perloadCount);
                // Recomputed after expansion; on failure it stays -1 and is not used.
                lastIndex = _freeList.Count - 1;
                if (!result)
                {
                    // The oldest instance is moved to the end and handed out again without being
                    // toggled; only the callbacks run before it is placed.
                    if (_option._limitFIFO)
                    {
                        //先进先出
                        trans = _obtainList[0];
                        _obtainList.RemoveAt(0);
                        _obtainList.Add(trans);

                        _onBackCallback?.Invoke(trans);
                        _onObtainCallback?.Invoke(trans);
                        _place(trans, parent, localPos);
                        return trans;
                    }

                    return null;
                }

            }

            // _place runs after the obtain callback, so the callback sees the instance before it
            // is reparented or moved.
            trans = _handleObtain(lastIndex);
            _place(trans, parent, localPos);
            return trans;
        }

        /// <summary>
        /// Without a parent, the instance keeps its current parent, which is the SPool's transform
        /// for anything created here or returned by Back. localPos is zero by default.
        /// </summary>
        private static void _place(Transform trans, Transform parent, Vector3 localPos)
        {
            if (parent != null)
            {
                trans.SetParent(parent);
            }
            trans.localPosition = localPos;
        }

        /// <summary>
        /// Compares Transforms with ==, newest first. An unknown or already returned Transform only
        /// logs an error.
        /// </summary>
        public void Back(Transform trans)
        {
            for (int i = _obtainList.Count - 1; i >= 0; i--)
            {
                if (_obtainList[i] == trans)
                {
                    _handleBack(i);
                    return;
                }
            }

            SLog.Error(TAG(Name), "back trans not in this prefabs : " + _prefab.name);
        }

        public void ForceRecycleAll()
        {
            for (int i = _obtainList.Count - 1; i >= 0; i--)
            {
                _handleBack(i);
            }
        }

        /// <summary>
        /// Reclaims obtained instances whose GameObject the caller turned off with
        /// SetActive(false). activeSelf ignores the parents' state, so an instance hidden only by
        /// an inactive parent is kept.
        /// </summary>
        public void RecycleAll()
        {
            for (int i = _obtainList.Count - 1; i >= 0; i--)
            {
                Transform trans = _obtainList[i];
                if (!trans.gameObject.activeSelf)
                {
                    _handleBack(i);
                }
            }
        }

        /// <summary>
        /// Uses the same stop rules as the type-based pool. With the default _perCullCount of -1,
        /// one pass removes every idle instance above _cullKeepCount. The list entry goes at once,
        /// while Unity finishes GameObject.Destroy at the end of the frame.
        /// </summary>
        public void Culling()
        {
            if (Count <= _option._cullKeepCount)
            {
                return;
            }

            if (_pool.Debug)
            {
                SLog.Debug(TAG(Name), "culling > begin");
            }

            int destroyCount = 0;
            for (int i = _freeList.Count - 1; i >= 0; i--)
            {
                Transform trans = _freeList[i];
                if (Count <= _option._cullKeepCount || _option._perCullCount > 0 && destroyCount >= _option._perCullCount)
                {
                    break;
                }

                if (!trans.gameObject.activeSelf)
                {
                    _onDestroyCallback?.Invoke(trans);
                    GameObject.Destroy(trans.gameObject);
                    _freeList.RemoveAt(i);
                    destroyCount++;
                }
            }
        }

        public string DumpState()
        {
            return string.Format("enable = {0}, free = {1}, obtain = {2}, total = {3}",
                Enable, FreeCount, ObtainCount, Count);
        }

        #region initialize

        /// <summary>
        /// Called by SPool.Awake only for enabled entries with unique names, so the preload happens
        /// before any Obtain through SPool.
        /// </summary>
        public void initPrefab(SPool pool)
        {
            _pool = pool;
            // A parent set earlier is kept; otherwise new instances go under the pool's transform.
            _prefabParent = _prefabParent == null ? _pool.transform : _prefabParent;
            if (_option._initLoadCount > 0)
            {
                _expandFreeList(_option._initLoadCount);
            }

            if (_option._cullFlag)
            {
                _pool.StartCoroutine(_cullProcess());
            }

            if (_option._autoRecycleFlag)
            {
                _pool.StartCoroutine(_recycleProcess());
            }
        }

        /// <summary>
        /// Runs on the SPool, so it ends when SPool.OnDestroy stops all its coroutines; the first
        /// pass waits one interval.
        /// </summary>
        private IEnumerator _cullProcess()
        {
            yield return new WaitForSeconds(_option._cullInterval);
            while (true)
            {
                Culling();
                yield return new WaitForSeconds(_option._cullInterval);
            }
        }

        /// <summary>
        /// Same lifetime as _cullProcess, using _recycleInterval and RecycleAll.
        /// </summary>
        private IEnumerator _recycleProcess()
        {
            yield return new WaitForSeconds(_option._recycleInterval);
            while (true)
            {
                RecycleAll();
                yield return new WaitForSeconds(_option._recycleInterval);
            }
        }

        #endregion

        #region memory

        /// <summary>
        /// The GameObject is activated before the obtain callback, so the callback sees it active.
        /// </summary>
        internal Transform _handleObtain(int index)
        {
            Transform trans = _freeList[index];
            _freeList.RemoveAt(index);
            _obtainList.Add(trans);

            trans.gameObject.SetActive(true);
            _onObtainCallback?.Invoke(trans);
            return trans;
        }

        /// <summary>
        /// Reparents to the SPool's transform before deactivating, so a returned instance no longer
        /// follows the parent it was given in Obtain.
        /// </summary>
        internal void _handleBack(int index)
        {
            Transform t = _obtainList[index];
            _freeList.Add(t);
            _obtainList.RemoveAt(index);

            t.SetParent(_pool.transform);
            t.gameObject.SetActive(false);
            _onBackCallback?.Invoke(t);
        }

        /// <summary>
        /// Sets the parent, zeroes the local position and deactivates before the create callback,
        /// so callbacks see an inactive instance.
        /// </summary>
        private Transform _create(Transform parent)
        {
            GameObject ins = GameObject.Instantiate(_prefab);
            Transform t = ins.transform;
            t.parent = parent;
            t.localPosition = new Vector3();

            ins.SetActive(false);
            _onCreateCallback?.Invoke(t);
            return t;
        }

        private void _destroy(Transform trans)
        {
            _onDestroyCallback?.Invoke(trans);
            GameObject.Destroy(trans.gameObject);
        }

        /// <summary>
        /// Uses the same limit arithmetic as the type-based pool: newSize is a target length,
        /// clipped to the room left under _limitCount. Every new copy is created under
        /// _prefabParent.
        /// </summary>
        private bool _expandFreeList(int newSize)
        {
            int srcSize = _freeList.Count;
            if (_option._limitInstances)
            {
                if (Count >= _option._limitCount)
                {
                    return false;
                }

                if (newSize > _option._limitCount - Count)
                {
                    newSize = srcSize + _option._limitCount - Count;
                }
            }

            if (newSize <= srcSize)
            {
                SLog.Error(TAG(Name), "newSize less than srcSize : " + srcSize + "->" + newSize);
                return false;
            }

            for (int i = srcSize; i < newSize; i++)
            {
                _freeList.Add(_create(_prefabParent));
            }

            return true;
        }
        #endregion
    }
}
