/*
 * Base type for a poolable step that a list runs repeatedly. The first _action call runs Init, and
 * every call runs Action. On the call that comes after Next was requested, End runs and _action
 * returns true. Subclasses override the four virtual hooks. _reset ends an action that has
 * started, always calls Cancel, and clears both flags so a pooled instance starts over cleanly.
 */
using System;
using UnityEngine;
using SYDENOR;

namespace SYDENOR
{
    //================================================
    /// <summary>
    /// 原子动作 --> 微动作 --> 动作 --> 事件
    /// 想怎么样就怎么样 靠捆绑事件的操作更灵活 无GC
    /// 可切换状态机和动作列表管理两种模式
    /// 可发起动作的优先级插队方式
    /// 可发起动作的严格排队方式
    /// 禁聚合和继承 包括委托聚合
    /// </summary>
    public class SMicroAction : PoolInterface
    {
        private bool _inPool;
        public void SetActiveInPool(bool active) { _inPool = active; }
        public bool IsActiveInPool() { return _inPool; }
        public void DestroyInPool() { }

        /// <summary>
        /// 动作想要主动结束时使用
        /// </summary>
        public void Next()
        {
            // Next is ignored until the first _action call. Because _initFlag is set before Init
            // runs, calling Next inside Init still works: Action then runs once, End follows, and
            // _action returns true on that same call.
            if (_initFlag)
                _endFlag = true;
        }

        public virtual void Init() { }
        public virtual void Action() { }
        public virtual void End() { }
        public virtual void Cancel() { }

        //================================
        // 是否处于有效状态 在切换遍历时失效的动作等待删除
        private bool _initFlag;

        // 是否需要立即切换下一个 在遍历时结束动作
        private bool _endFlag;

        //================================
        /// <summary>
        /// 自动 Init Action End 序列调用
        /// </summary>
        /// <returns></returns>
        public bool _action()
        {
            if (!_initFlag)
            {
                _initFlag = true;
                _endFlag = false;
                Init();
            }

            Action();
            // The end check comes after Action, so Action runs on the call where Next was
            // requested before End does.
            if (_endFlag)
            {
                _initFlag = false;
                End();
            }

            return _endFlag;
        }

        public void _reset()
        {
            // End runs only for an action that has started; Cancel runs in every case.
            if (_initFlag)
                End();

            Cancel();
            _initFlag = false;
            _endFlag = false;
        }
    }
}
