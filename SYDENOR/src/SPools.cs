/*
 * Static registries of live SPool and SObjectPool instances keyed by PoolName, with lookup, add,
 * remove and a text dump of every pool's state. The first pool under a name is kept, and a later
 * pool with the same name is logged and left out. Removal deletes an entry only while it still
 * points at the pool being removed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SYDENOR
{
    public static class SPools
    {
        /// <summary>
        /// Delault covers both registries; Transform and Object each select one.
        /// </summary>
        public enum DumpStateType
        {
            Delault,
            Transform,
            Object
        }
        public static readonly Dictionary<string, SPool> Pools = new Dictionary<string, SPool>();

        public static readonly Dictionary<string, SObjectPool> ObjectPools = new Dictionary<string, SObjectPool>();

        public static SPool GetPool(string id)
        {
            // Returns null for an unknown id.
            Pools.TryGetValue(id, out var pool);
            return pool;
        }

        /// <summary>
        /// Called from SPool.Awake, so PoolName must already be set when the component wakes.
        /// </summary>
        public static void AddPool(SPool pool)
        {
            string key = pool.PoolName;
            if (Pools.ContainsKey(key))
            {
                SLog.Error(nameof(SPools), "key exists : " + key);
                return;
            }

            Pools[key] = pool;
        }

        /// <summary>
        /// Removal goes by the current PoolName, so the name must not change after registration.
        /// Only the registered pool removes the entry; a rejected duplicate leaves it.
        /// </summary>
        public static void RemovePool(SPool pool)
        {
            string key = pool.PoolName;
            if (GetPool(key) == pool)
            {
                Pools.Remove(key);
            }
        }

        /// <summary>
        /// The default output lists each prefab pool's entries, then one newline-separated block
        /// per object pool.
        /// </summary>
        public static string DumpState(DumpStateType stateType = DumpStateType.Delault)
        {
            StringBuilder sb = new StringBuilder();

            if (stateType == DumpStateType.Delault || stateType == DumpStateType.Transform)
            {
                foreach (var kv in Pools)
                {
                    var key = kv.Key;
                    var pool = kv.Value;
                    sb.Append(string.Format("pool : {0} >\n", key));
                    sb.Append(pool.ToString());
                }
            }

            if (stateType == DumpStateType.Delault || stateType == DumpStateType.Object)
            {
                foreach (var kv in ObjectPools)
                {
                    sb.Append('\n');
                    var key = kv.Key;
                    var pool = kv.Value;
                    sb.Append(string.Format("objPool : {0} >\n", key));
                    sb.Append(pool.ToString());
                }
            }


            return sb.ToString();
        }

        public static void AddObjectPool(SObjectPool pool)
        {
            string key = pool.PoolName;
            if (ObjectPools.ContainsKey(key))
            {
                SLog.Error("SObjectPools", "key exists : " + key);
                return;
            }

            ObjectPools[key] = pool;
        }

        /// <summary>
        /// Same rule as RemovePool: a pool rejected as a duplicate cannot remove the one that was
        /// registered.
        /// </summary>
        public static void RemoveObjectPool(SObjectPool pool)
        {
            string key = pool.PoolName;
            if (ObjectPools.TryGetValue(key, out var registered) && registered == pool)
            {
                ObjectPools.Remove(key);
            }
        }
    }
}
