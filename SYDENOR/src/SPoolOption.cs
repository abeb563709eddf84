/*
 * Plain serializable settings read by the pools: preload and growth sizes, the instance cap with
 * its FIFO fallback, periodic culling and automatic recycling.
 */
using System;

namespace SYDENOR
{
    [Serializable]
    public class SPoolOption
    {
        //预热加载对象

        public int _initLoadCount;
        public int _perloadCount = 2;

        #region 实例化限制

        /// <summary>
        /// 在实例化数目超过 _limitCount 阈值时
        /// FIFO为真则取出旧节点，否则返回null, 
        /// </summary> 
        public bool _limitInstances;

        /// <summary>
        /// Caps free plus obtained instances together.
        /// </summary>
        public int _limitCount = 20;
        public bool _limitFIFO;
        #endregion

        #region 对象剔除

        public bool _cullFlag;
        //剔除间隔
        public float _cullInterval;
        //以剔除后剩余存节点
        public int _cullKeepCount;
        /// <summary>
        /// A value of zero or below sets no per-pass limit on culling.
        /// </summary>
        public int _perCullCount = -1;

        #endregion

        #region 自动回收

        public bool _autoRecycleFlag;
        public float _recycleInterval;
        /// <summary>
        /// 对象被取出之前触发回收
        /// </summary>
        public bool _recycleWhenObtain;
        #endregion

    }
}
