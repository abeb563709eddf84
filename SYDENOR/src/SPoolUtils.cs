/*
 * Factory helpers that build pools from a fresh SPoolOption, changing only the preload count and
 * the growth step.
 */
using System;
using UnityEngine;

namespace SYDENOR
{
    public static class SPoolUtils
    {
        /// <summary>
        /// The returned pool only stores initCount; no instances exist until its initPrefab runs.
        /// </summary>
        public static Objects CreatePool<T>(int initCount)
        {
            SPoolOption option = new SPoolOption();
            option._initLoadCount = initCount;
            option._perloadCount = 1;
            return new Objects(typeof(T), option);
        }

        public static SSimplePool<T> CreateSimplePool<T>(Func<T> func, int initCount, int perloadCount = 1, Action<T> onObtain = null, Action<T> onBack = null)
        {
            SPoolOption option = new SPoolOption();
            option._initLoadCount = initCount;
            option._perloadCount = perloadCount;

            var pool = new SSimplePool<T>();
            pool.InitPrefab(func, option);
            pool._onBackCallback = onBack;
            pool._onObtainCallback = onObtain;

            return pool;
        }

    }
}
