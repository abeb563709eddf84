/*
 * MonoBehaviour that owns a set of Prefabs entries, registers itself in SPools under PoolName and
 * gives obtain/back access by entry name. Awake registers the pool, then for each enabled entry
 * whose name is not yet taken it applies the optional option template and calls initPrefab before
 * adding the entry to the lookup map. OnDestroy unregisters the pool and stops every coroutine the
 * entries started. DefaultExecutionOrder(-10) runs its Awake ahead of scripts at the default
 * order, so those scripts can find pools in their own Awake.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;

namespace SYDENOR
{
    [DefaultExecutionOrder(-10)]
    public class SPool : MonoBehaviour
    {
        private const string TAG = "SPool";

        public string _poolName;

        [SerializeField]
        private bool _debug;

        public SDataList _prefabDataList;
        public SPoolOptionTemplate _optionTemplate;
        public List<Prefabs> _prefabOptions = new List<Prefabs>();

        /// <summary>
        /// Holds only entries that were initialized; the indexer throws KeyNotFoundException for
        /// any other name.
        /// </summary>
        private Dictionary<string, Prefabs> _prefabsMap = new Dictionary<string, Prefabs>();

        public bool Debug
        {
            get { return _debug; }
        }

        public Prefabs this[string prefabId]
        {
            get { return _prefabsMap[prefabId]; }
        }

        /// <summary>
        /// Falls back to the GameObject name. It is the SPools key and is read again on removal.
        /// </summary>
        public string PoolName
        {
            get
            {
                if (string.IsNullOrEmpty(_poolName))
                {
                    return name;
                }
                return _poolName;
            }
        }
        private void Awake()
        {
            SPools.AddPool(this);

            for (int i = 0; i < _prefabOptions.Count; i++)
            {
                Prefabs options = _prefabOptions[i];
                if (!options.Enable)
                {
                    continue;
                }

                string key = options.Name;
                // The first entry with a given name wins; later duplicates are skipped and never
                // initialized.
                if (_prefabsMap.ContainsKey(key))
                {
                    SLog.Error(TAG, "key exist : " + key);
                    continue;
                }

                // The template overwrites every option field, so option values set per entry in
                // the inspector are replaced.
                if (_optionTemplate != null)
                {
                    _optionTemplate.CopyToTarget(options._option);
                }
                options.initPrefab(this);
                _prefabsMap.Add(key, options);
            }
        }

        private void OnDestroy()
        {
            SPools.RemovePool(this);
            StopAllCoroutines();
        }

        #region API

        public Transform ObtainRandom()
        {
            // Picks among the registered entries only, so disabled ones are never chosen.
            int count = _prefabsMap.Count;
            // Integer Random.Range excludes the upper bound, so any registered entry can be
            // picked.
            int randomIndex = Random.Range(0, count);
            return _prefabsMap.Values.ElementAt(randomIndex).Obtain();
        }

        /// <summary>
        /// Counts every configured entry, disabled ones included, which is the valid index range
        /// for ObtainByIndex.
        /// </summary>
        public int GetPrefabsCount()
        {
            return _prefabOptions.Count;
        }

        /// <summary>
        /// A disabled entry has nothing to give, so its index returns null.
        /// </summary>
        public Transform ObtainByIndex(int index)
        {
            var options = _prefabOptions[index];
            if (!options.Enable)
            {
                return null;
            }
            // The lookup is by name, so an entry skipped as a duplicate yields an instance from
            // the earlier entry with that name.
            return this[options.Name].Obtain();
        }

        public Transform Obtain(string prefab)
        {
            return this[prefab].Obtain();
        }

        public void Back(Transform trans, string prefab)
        {
            this[prefab].Back(trans);
        }

        public int Count(string prefab)
        {
            return this[prefab].Count;
        }
 
        /// <summary>
        /// Lists every configured entry, including disabled or skipped ones.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _prefabOptions.Count; i++)
            {
                Prefabs options = _prefabOptions[i];
                sb.Append(string.Format("[{0}] {1} \n", options.Name, options.DumpState()));
            }

            return sb.ToString();
        }

        #endregion
    }
}
