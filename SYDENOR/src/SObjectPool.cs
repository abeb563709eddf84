/*
 * MonoBehaviour that keeps one Objects sub-pool per registered type. Each sub-pool is held both in
 * a list, used for ordered dumps, and in a dictionary keyed by type. The pool adds itself to
 * SPools in Awake and removes itself in OnDestroy. Register builds a sub-pool from the option
 * given; Obtain, Back and Count look up that sub-pool by type and delegate to it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SYDENOR
{
    //==========================================================
    public class SObjectPool : MonoBehaviour
    {
        private const string TAG = "SObjectPool";
        public string _poolName;

        [SerializeField]
        bool _debug;
        public bool Debug { get { return _debug; } }

        //==========================================================
        [HideInInspector]
        public List<Objects> _objectsList = new List<Objects>();
        protected Dictionary<Type, Objects> _objectsMap = new Dictionary<Type, Objects>();

        /// <summary>
        /// A type that was never registered throws KeyNotFoundException here, which applies to
        /// Obtain, Back and Count as well.
        /// </summary>
        public Objects this[Type prefabId]
        {
            get { return _objectsMap[prefabId]; }
        }

        public string PoolName
        {
            get
            {
                // Falls back to the GameObject's name when no pool name is set.
                if (string.IsNullOrEmpty(_poolName))
                {
                    return this.name;
                }
                else
                {
                    return _poolName;
                }
            }
        }

        //=============================================
        // API
        public virtual void Awake()
        {
            SPools.AddObjectPool(this);
        }

        public virtual void OnDestroy()
        {
            SPools.RemoveObjectPool(this);
            StopAllCoroutines();
        }

        //=======================================
        public bool ContainsType<T>() where T : PoolInterface
        {
            return _objectsMap.ContainsKey(typeof(T));
        }

        public void Register<T>(SPoolOption option) where T : PoolInterface
        {
            var type = typeof(T);
            // A duplicate registration logs an error and keeps the existing sub-pool and its
            // option.
            if (_objectsMap.ContainsKey(type))
            {
                SLog.Error(TAG, "key exist : " + type);
                return;
            }

            var obj = new Objects(type, option);
            obj.initPrefab(this);
            _objectsList.Add(obj);
            _objectsMap.Add(type, obj);
        }

        public T Obtain<T>()
        {
            // The key is typeof(T) exactly, so T must be the registered type itself and not a base
            // class or interface of it.
            return (T)this[typeof(T)].Obtain();
        }

        public void Back(PoolInterface t)
        {
            // The lookup uses the object's runtime type, so an instance goes back to the sub-pool
            // registered for its concrete class.
            this[t.GetType()].Back(t);
        }
 
        public int Count<T>()
        {
            return this[typeof(T)].Count;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < _objectsList.Count; i++)
            {
                var item = _objectsList[i];
                // One line per sub-pool, in registration order.
                sb.Append(string.Format("[{0}] {1} \n", item.Name, item.DumpState()));
            }

            return sb.ToString();
        }
    }
}
