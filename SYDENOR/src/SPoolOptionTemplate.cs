/*
 * Asset form of the SPoolOption fields. SPool applies it to every entry's option before
 * initialization, so many entries can share one configuration. CopyToTarget overwrites all twelve
 * fields of the target.
 */
using UnityEngine;

namespace SYDENOR
{
    public class SPoolOptionTemplate : ScriptableObject
    {
        //预热加载对象

        public int _initLoadCount;
        /// <summary>
        /// The defaults match SPoolOption's, so a new asset starts from the same settings.
        /// </summary>
        public int _perloadCount = 2;

        #region 实例化限制

        /// <summary>
        /// 在实例化数目超过 _limitCount 阈值时
        /// FIFO为真则取出旧节点，否则返回null, 
        /// </summary> 
        public bool _limitInstances;

        public int _limitCount = 20;
        public bool _limitFIFO;
        #endregion

        #region 对象剔除

        public bool _cullFlag;
        //剔除间隔
        public float _cullInterval;
        //以剔除后剩余存节点
        public int _cullKeepCount;
        public int _perCullCount = -1;

        #endregion

        #region 自动回收

        public bool _autoRecycleFlag;
        public float _recycleInterval;
        /// <summary>
        /// 对象被取出之前触发回收
        /// </summary>
        public bool _recycleWhenObtain;

        /// <summary>
        /// Copies field by field. The target keeps its own object, and later edits to the template
        /// do not reach it until the next copy.
        /// </summary>
        public static void CopyToTarget(SPoolOptionTemplate template, SPoolOption target)
        {
            target._perloadCount = template._perloadCount;
            target._initLoadCount = template._initLoadCount;
            target._limitInstances = template._limitInstances;
            target._limitCount = template._limitCount;
            target._limitFIFO = template._limitFIFO;
            target._cullFlag = template._cullFlag;
            target._cullInterval = template._cullInterval;
            target._perCullCount = template._perCullCount;
            target._cullKeepCount = template._cullKeepCount;
            target._autoRecycleFlag = template._autoRecycleFlag;
            target._recycleInterval = template._recycleInterval;
            target._recycleWhenObtain = template._recycleWhenObtain;
        }

        public void CopyToTarget(SPoolOption target)
        {
            CopyToTarget(this, target);
        }

        #endregion
    }
}
