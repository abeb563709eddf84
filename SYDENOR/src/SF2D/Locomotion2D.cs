/*
 * Adds a per-type cache of action instances on top of the base runner. Each action type gets one
 * reusable instance, created on first request through its parameterless constructor. The generic
 * methods look up or create that instance and pass it to the base add, remove and running checks.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

namespace SF2D{
    /// <summary>
    /// 角色移动管理
    /// - Locomotion翻译过来是“行動、移動、運動(能力)”
    /// </summary>
    public class Locomotion2D : Locomotion2DBase{


        /// <summary>
        /// Entries are never removed, so an instance and its fields persist across runs.
        /// </summary>
        Dictionary<System.Type, Locomotion2DAction> _actionMap = new Dictionary<System.Type, Locomotion2DAction>();
        /// <summary>
        /// 如果没有创建则创建一个
        /// </summary>
        public T GetOrCreateLocomotionAction<T>() where T : Locomotion2DAction
        {
            Locomotion2DAction act;
            var t = typeof(T);
            _actionMap.TryGetValue(t, out act);
            if(act == null)
            {
                act = Activator.CreateInstance(t) as T;
                _actionMap.Add(t, act);
            }
            return (T)act;
        }

        /// <summary>
        /// 添加运动
        /// </summary>
        public T RunLocomotionAction<T>(bool forceAdd = false) where T : Locomotion2DAction
        {
            Locomotion2DAction act;
            var t = typeof(T);
            _actionMap.TryGetValue(t, out act);
            if(act == null)
            {
                act = Activator.CreateInstance(t) as T;
                _actionMap.Add(t, act);
            }
            // The instance is returned whether or not the add succeeded. With the lock set and
            // forceAdd false it is not queued, which CheckLocomotionActionRunning shows.
            this.AddLocomotionAction(act, forceAdd);
            return (T)act;
        }

        /// <summary>
        /// 检查是否在运行
        /// </summary>
        public bool CheckLocomotionActionRunning<T>() where T : Locomotion2DAction
        {
            Locomotion2DAction act;
            var t = typeof(T);
            _actionMap.TryGetValue(t, out act);
            if(act == null)
            {
                // A type that was never requested has no instance and is reported as not running.
                return false;
            }
            return act._inAction;
        }

        /// <summary>
        /// 移除运动
        /// </summary>
        public void RemoveLocomotionAction<T>() where T : Locomotion2DAction
        {
            var t = typeof(T);
            this.RemoveLocomotionAction(t);
        }

        public void RemoveLocomotionAction(System.Type t)
        {
            Locomotion2DAction act;
            _actionMap.TryGetValue(t, out act);
            // Unknown types are ignored here, and the base method ignores instances that are not
            // in action.
            if(act != null)
            {
                this.RemoveLocomotionAction(act);
            }
        }

        public void RunLocomotionActionWithout<T>(params System.Type[] actions) where T : Locomotion2DAction
        {
            // T starts first and the listed types are removed after it, so listing T itself stops
            // it at once. The removals happen even when the lock kept T from starting.
            this.RunLocomotionAction<T>();
            for(var i = 0; i < actions.Length; ++i)
            {
                var t = actions[i];
                this.RemoveLocomotionAction(t);
            }
        }

        /// <summary>
        /// 获取列表的字符串
        /// </summary>
        public override string GetStateString()
        {
            var sb = new StringBuilder();
            sb.Append("actionMap : ");
            // Lists every cached type, including ones not running now; the base part lists the
            // running ones.
            foreach(var t in _actionMap.Keys)
            {
                sb.Append(t.Name).Append(", ");
            }
            sb.Append("\n");
            sb.Append(base.GetStateString());
            return sb.ToString();

        }

    }
}
