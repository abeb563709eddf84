/*
 * Generic pool of values from a caller-supplied factory. It has the same free/obtained lists,
 * growth and limit handling as the other pools, but no activation state, culling or coroutines.
 * Call InitPrefab first: until then the factory yields default(T) and the options are the
 * defaults. Obtain takes the newest free item or grows by _perloadCount, falling back to FIFO
 * reuse or to default(T) when the cap is hit. Back and the recycle methods only move items and
 * fire the back callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    [Serializable]
    public class SSimplePool<T>
    {
        [SerializeField]
        private string _name;

        [SerializeField]
        private bool _enable = true;

        [HideInInspector]
        public Action<T> _onObtainCallback;
        [HideInInspector]
        public Action<T> _onBackCallback;

        /// <summary>
        /// InitPrefab replaces this with the option instance it is given.
        /// </summary>
        public SPoolOption _option = new SPoolOption();

        /// <summary>
        /// Until InitPrefab runs, expansion fills the free list with default(T) values.
        /// </summary>
        private Func<T> _createPrefabFunc = () => { return default; };

        /// <summary>
        /// Idle items; the newest returned is reused first.
        /// </summary>
        private List<T> _freeList = new List<T>();

        /// <summary>
        /// Handed-out items in hand-out order; FIFO reuse takes index 0.
        /// </summary>
        private List<T> _obtainList = new List<T>();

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

        /// <summary>
        /// No fallback: the name is null unless set in the inspector, and log tags then read only
        /// the prefix.
        /// </summary>
        public string Name
        {
            get
            {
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
        /// Returns default(T) when the free list is empty, no growth is allowed and FIFO is off.
        /// </summary>
        public T Obtain(Transform parent = null, Vector3 localPos = default)
        {
            T item = default;
            int lastIndex = _freeList.Count - 1;
            if (lastIndex < 0)
            {
                //算不上扩容， 返回用创建
                var result = _expandFreeList(_freeList.Count + _option._perloadCount);
                // Recomputed after expansion; on failure it stays -1 and is not used.
                lastIndex = _freeList.Count - 1;
                if (!result)
                {
                    // The oldest obtained item moves to the end and is handed out again. Only the
                    // back and obtain callbacks mark the reuse.
                    if (_option._limitFIFO)
                    {
                        //先进先出
                        item = _obtainList[0];
                        _obtainList.RemoveAt(0);
                        _obtainList.Add(item);

                        _onBackCallback?.Invoke(item);
                        _onObtainCallback?.Invoke(item);
                        return item;
                    }

                    return default;
                }

            }

            item = _handleObtain(lastIndex);
            return item;
        }

        /// <summary>
        /// Equals decides the match, so for value types or overridden Equals the newest equal
        /// obtained entry is returned. A missing item only logs an error.
        /// </summary>
        public void Back(T item)
        {
            for (int i = _obtainList.Count - 1; i >= 0; i--)
            {
                if (_obtainList[i].Equals(item))
                {
                    _handleBack(i);
                    return;
                }
            }

            SLog.Error(TAG(Name), "back trans not in this prefabs : " + this.Name);
        }

        /// <summary>
        /// Walking backwards keeps the unvisited indices valid while _handleBack removes entries.
        /// </summary>
        public void ForceRecycleAll()
        {
            for (int i = _obtainList.Count - 1; i >= 0; i--)
            {
                _handleBack(i);
            }
        }

        /// <summary>
        /// There is no activation state to check, so this returns every obtained item, like
        /// ForceRecycleAll.
        /// </summary>
        public void RecycleAll()
        {
            for (int i = _obtainList.Count - 1; i >= 0; i--)
            {
                _handleBack(i);
            }
        }

        public string DumpState()
        {
            return string.Format("enable = {0}, free = {1}, obtain = {2}, total = {3}",
                Enable, FreeCount, ObtainCount, Count);
        }

        #region initialize

        /// <summary>
        /// Keeps the option object passed in, and preloads _initLoadCount items here through
        /// createFunc.
        /// </summary>
        public void InitPrefab(Func<T> createFunc, SPoolOption option)
        {
            _createPrefabFunc = createFunc;
            _option = option;
            if (_option._initLoadCount > 0)
            {
                _expandFreeList(_option._initLoadCount);
            }
        }

        #endregion

        #region memory

        /// <summary>
        /// Takes the free item at index, appends it to the obtained list and then runs the obtain
        /// callback.
        /// </summary>
        internal T _handleObtain(int index)
        {
            T item = _freeList[index];
            _freeList.RemoveAt(index);
            _obtainList.Add(item);

            _onObtainCallback?.Invoke(item);
            return item;
        }

        /// <summary>
        /// The returned item joins the end of the free list, so the next Obtain reuses it first.
        /// </summary>
        internal void _handleBack(int index)
        {
            T t = _obtainList[index];
            _freeList.Add(t);
            _obtainList.RemoveAt(index);

            _onBackCallback?.Invoke(t);
        }

        private T _create(Transform parent)
        {
            return _createPrefabFunc.Invoke();
        }

        /// <summary>
        /// Example: no limit, empty free list, _perloadCount 3. newSize is 3 and the factory runs
        /// three times. With _limitInstances, newSize is clipped to the room left under
        /// _limitCount.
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
                _freeList.Add(_create(null));
            }

            return true;
        }
        #endregion
    }
}
