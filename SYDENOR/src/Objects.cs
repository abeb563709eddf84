/*
 * Pools instances of one runtime type that implements PoolInterface, each built by its
 * parameterless constructor. Items move between a free list and an obtained list. Obtain takes the
 * newest free item or grows the free list by _perloadCount; Back, RecycleAll and ForceRecycleAll
 * move items back, calling SetActiveInPool and the matching callbacks. initPrefab must run before
 * Culling, because it stores the SObjectPool that supplies the Debug flag and hosts the cull and
 * recycle coroutines. _limitCount and _cullKeepCount are both compared against free plus obtained
 * items together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    [Serializable]
    public class Objects
    {
        /// <summary>
        /// Passed to Activator.CreateInstance for every new item. It needs a public parameterless
        /// constructor and must implement PoolInterface, or the cast in _create throws.
        /// </summary>
        public readonly Type _type;

        [SerializeField]
        private string _name;

        [SerializeField]
        private bool _enable = true;

        /// <summary>
        /// Lifecycle hooks, all invoked with ?. so any may stay null. Create runs once per new
        /// instance before it is marked inactive, destroy runs before DestroyInPool during culling,
        /// and obtain/back run on every hand-out and return.
        /// </summary>
        [HideInInspector]
        public Action<PoolInterface> _onCreateCallback;
        [HideInInspector]
        public Action<PoolInterface> _onDestroyCallback;
        [HideInInspector]
        public Action<PoolInterface> _onObtainCallback;
        [HideInInspector]
        public Action<PoolInterface> _onBackCallback;

        public SPoolOption _option;

        /// <summary>
        /// Idle items. Obtain takes from the end, so the most recently returned item is reused
        /// first.
        /// </summary>
        private List<PoolInterface> _freeList = new List<PoolInterface>();

        /// <summary>
        /// Handed-out items in hand-out order; index 0 is the oldest, which the FIFO branch of
        /// Obtain reuses.
        /// </summary>
        private List<PoolInterface> _obtainList = new List<PoolInterface>();

        /// <summary>
        /// Only initPrefab assigns it; Culling reads its Debug flag.
        /// </summary>
        private SObjectPool _pool;

        public static string TAG(string name)
        {
            return "Objects: " + name;
        }

        /// <summary>
        /// Only stores the type and option; no instances exist until initPrefab or the first
        /// Obtain.
        /// </summary>
        public Objects(Type type, SPoolOption option)
        {
            _type = type;
            _option = option;
        }

        public bool Enable
        {
            get
            {
                return _enable;
            }
        }

        /// <summary>
        /// Falls back to the type name when no name is set; it is used in log tags.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                {
                    return this._type.Name;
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
        /// Returns null when the free list is empty, cannot grow and FIFO is off. Example: with
        /// _perloadCount 2 and no free items, _expandFreeList(0 + 2) creates two, lastIndex becomes
        /// 1 and the second one is handed out.
        /// </summary>
        public PoolInterface Obtain()
        {
            // Reclaiming items the caller already switched off can refill the free list, so no new
            // instance is needed.
            if (_option._recycleWhenObtain)
            {
                RecycleAll();
            }
            PoolInterface item = null;
            int lastIndex = _freeList.Count - 1;
            if (lastIndex < 0)
            {
                //算不上扩容， 返回用创建
                var result = _expandFreeList(_freeList.Count + _option._perloadCount);
                // Recomputed because expansion changed the free list; on failure it stays -1 and
                // is not used.
                lastIndex = _freeList.Count - 1;
                if (!result)
                {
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

                    return null;
                }

            }

            item = _handleObtain(lastIndex);
            return item;
        }

        /// <summary>
        /// Matches with Equals, searching from the newest obtained item. An item not in the
        /// obtained list, including one already returned, only logs an error.
        /// </summary>
        public void Back(PoolInterface t)
        {
            for (int i = _obtainList.Count - 1; i >= 0; i--)
            {
                if (_obtainList[i].Equals(t))
                {
                    _handleBack(i);
                    return;
                }
            }

            SLog.Error(TAG(Name), "back trans not in this prefabs : " + this._type.Name);
        }

        /// <summary>
        /// Returns every obtained item whatever its state. Walking backwards keeps the unvisited
        /// indices valid while _handleBack removes entries.
        /// </summary>
        public void ForceRecycleAll()
        {
            for (int i = _obtainList.Count - 1; i >= 0; i--)
            {
                _handleBack(i);
            }
        }

        /// <summary>
        /// Reclaims only obtained items whose IsActiveInPool is already false, meaning items the
        /// caller switched off without calling Back.
        /// </summary>
        public void RecycleAll()
        {
            for (int i = _obtainList.Count - 1; i >= 0; i--)
            {
                PoolInterface item = _obtainList[i];
                if (!item.IsActiveInPool())
                {
                    _handleBack(i);
                }
            }
        }

        /// <summary>
        /// Destroys idle, inactive items until Count reaches _cullKeepCount, at most _perCullCount
        /// per pass when that is positive; obtained items are never destroyed. Example: keep 4,
        /// per-pass 2, 6 free and 1 obtained (Count 7). This pass destroys two and leaves Count 5;
        /// the next destroys one more and stops at 4.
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
                PoolInterface item = _freeList[i];
                // Count shrinks with each removal, so the keep check is repeated on every
                // iteration.
                if (Count <= _option._cullKeepCount || _option._perCullCount > 0 && destroyCount >= _option._perCullCount)
                {
                    break;
                }

                if (!item.IsActiveInPool())
                {
                    _destroy(item);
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
        /// Each call starts its own coroutines on the given pool and preloads _initLoadCount items
        /// through _expandFreeList.
        /// </summary>
        public void initPrefab(SObjectPool pool)
        {
            _pool = pool;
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
        /// Waits one interval before the first pass, then culls every _cullInterval seconds until
        /// the hosting pool stops its coroutines.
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
        /// Same timing as _cullProcess, using _recycleInterval and RecycleAll.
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
        /// The item is marked active before the obtain callback runs, so the callback sees it
        /// active.
        /// </summary>
        internal PoolInterface _handleObtain(int index)
        {
            PoolInterface item = _freeList[index];
            _freeList.RemoveAt(index);
            _obtainList.Add(item);

            item.SetActiveInPool(true);
            _onObtainCallback?.Invoke(item);
            return item;
        }

        /// <summary>
        /// Reverses _handleObtain. The item joins the end of the free list, so the next Obtain
        /// reuses it first.
        /// </summary>
        internal void _handleBack(int index)
        {
            PoolInterface t = _obtainList[index];
            _freeList.Add(t);
            _obtainList.RemoveAt(index);

            t.SetActiveInPool(false);
            _onBackCallback?.Invoke(t);
        }

        /// <summary>
        /// The create callback runs before the item is marked inactive.
        /// </summary>
        private PoolInterface _create()
        {
            var instance = (PoolInterface)Activator.CreateInstance(this._type);
            _onCreateCallback?.Invoke(instance);
            instance.SetActiveInPool(false);
            return instance;
        }

        private void _destroy(PoolInterface t)
        {
            _onDestroyCallback?.Invoke(t);
            t.DestroyInPool();
        }

        /// <summary>
        /// newSize is the target free-list length, not a count to add. With _limitInstances, growth
        /// is clipped to the room left under _limitCount. Example: limit 20, 19 obtained, none
        /// free, newSize 2. Since 2 exceeds the 1 slot left, newSize becomes 0 + 20 - 19 = 1 and
        /// one item is created.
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

            // This case also covers a _perloadCount of zero or below, since Obtain then asks for a
            // size of 0 or less.
            if (newSize <= srcSize)
            {
                SLog.Error(TAG(Name), "newSize less than srcSize : " + srcSize + "->" + newSize);
                return false;
            }

            for (int i = srcSize; i < newSize; i++)
            {
                _freeList.Add(_create());
            }

            return true;
        }

        #endregion
    }
}
