/*
 * Component that owns a list of locomotion actions and runs each of them every frame from Update,
 * removing those whose Action returns true. SetupLocomotion binds the moved transform and looks up
 * its NavMeshAgent, CharacterController and NavMeshObstacle, which actions reach through their
 * _locomotion back reference. Adding an action binds it and marks it running; ending or removing
 * it clears the flag and calls onEnd. The component also offers direct controls for path finding,
 * obstacles, facing, teleport and movement, and reports the position change made by each frame's
 * actions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace SYDENOR {
    public class LocomotionBase : MonoBehaviour //移动, 旋转管理类
    {
        /// <summary>
        /// Actions in the order they were added; runActions walks the list from the end.
        /// </summary>
        private List<LocomotionAction> _actionList = new List<LocomotionAction>(capacity: 3);
        private Transform _targetTrans;
        private NavMeshAgent _navMeshAgent;
        private NavMeshObstacle _navMeshObstacle;
        private CharacterController _charController;

        /// <summary>
        /// Blocks only new adds made without forceAdd; actions already in the list keep running.
        /// </summary>
        public bool lockLocomotionFlag { get; set; } //是否暂停位移系统
        /// <summary>
        /// When set, runActions returns at once, so no action advances or finishes.
        /// </summary>
        public bool pauseFlag { get; set; } //一般是用于死亡状态下, 不再处理位移逻辑
        public Transform targetTrans {
            get {
                return _targetTrans;
            }
        }
        public NavMeshAgent navMeshAgent {
            get {
                return _navMeshAgent;
            }
        }
        public bool lockObstacle { get; set; }

        public CharacterController characterController {
            get {
                return _charController;
            }
        }

        public float EulerY {
            get {
                return _targetTrans.rotation.eulerAngles.y;
            }
        }

        public bool _faceLeft = false;

        /// <summary>
        /// 设置朝向
        /// </summary>
        /// <param name="deg">0-360</param>
        public void SetRotY(float deg) {
            // Turns by the difference between the wanted and the current yaw around the object's
            // up axis: current 30 and wanted 90 rotate by 60.
            float currY = _targetTrans.rotation.eulerAngles.y;
            deg = deg.ToDeg360();
            float deltaDeg = deg - currY; //立即旋转, 无需插值
            _targetTrans.RotateAround(_targetTrans.position, _targetTrans.up, deltaDeg);
        }

        /// <summary>
        /// Inverse view of _faceLeft; both names write the same field.
        /// </summary>
        public bool _face_right {
            get {
                return !_faceLeft;
            }
            set {
                _faceLeft = !value;
            }
        }

        //获取调试信息字符串, 坑位限制用
        public virtual string GetStateString() {
            return _actionList.GetListString((e) => {
                return e.GetType().Name;
            });
        }

        /// <summary>
        /// 传送
        /// </summary>
        /// <param name="target"></param>
        public void Teleport(Vector3 target) {
            // Moves this component's own transform. An enabled agent is switched off around the
            // move so it is not left at the old position, then switched back on at the new one.
            if(_navMeshAgent == null || !_navMeshAgent.enabled) {
                transform.position = target;
                return;
            }
            _navMeshAgent.enabled = false;
            transform.position = target;
            _navMeshAgent.enabled = true;
        }

        /// <summary>
        /// Must run before the first Update, which reads _targetTrans; any of the three components
        /// may be missing and stay null.
        /// </summary>
        public void SetupLocomotion(Transform targetTrans) {
            _targetTrans = targetTrans;
            _navMeshAgent = targetTrans.GetComponent<NavMeshAgent>();
            _charController = targetTrans.GetComponent<CharacterController>();
            _navMeshObstacle = targetTrans.GetComponent<NavMeshObstacle>();
        }

        /// <summary>
        /// An action already running is ended, so its callbacks fire, and is not queued again; it
        /// stays in the list, so the setter called next starts its new run.
        /// </summary>
        public bool AddLocomotionAction(LocomotionAction action,
            bool forceAdd = false) {
            if(!forceAdd) {
                if(lockLocomotionFlag) {
                    return false;
                }
            }
            // The action is bound before the running check, so even a rejected restart leaves it
            // usable by its setters.
            action._locomotion = this;
            if(action._inAction) {
                action.onEnd();
                return false;
            }
            action._inAction = true;
            _actionList.Add(action);
            return true;
        }

        public void ClearLocomotionActions() { //清除所有行为
            // Walks backwards so RemoveAt does not shift entries not yet visited; each action gets
            // onEnd and loses its back reference.
            for(int i = _actionList.Count - 1; i >= 0; i--) {
                var action = _actionList[i];
                action._inAction = false;
                action.onEnd();
                action._locomotion = null;
                _actionList.RemoveAt(i);
            }
        }

        public void RemoveLocomotionAction(LocomotionAction action) {
            // An action that is not running is left alone, so repeated removal does nothing.
            if(action._inAction) {
                action._inAction = false;
                action.onEnd();
                action._locomotion = null;
                _actionList.Remove(action); //允许找不到情况下调用Remove, 不影响
            }
        }

        public bool IsLocomotionActionRunning(LocomotionAction action) {
            // Removal clears _locomotion, so asking about a removed action logs this error and
            // returns false.
            if(action._locomotion != this) {
                SLog.Error(gameObject, "action对象不属于该locomotion " + action.GetType().Name);
                return false;
            }
            return action._inAction;
        }

        public int GetLocomotionActionCount() {
            return _actionList.Count;
        }

        /// <summary>
        /// Counts listed actions only; the running flags are not consulted.
        /// </summary>
        public bool IsAnyLocomotionActionRunning() {
            return _actionList.Count > 0;
        }

        public void SetObstacleEnable(bool enable) {
            if(lockObstacle) {
                return;
            }
            NavMeshObstacle obstacle = _navMeshObstacle;
            if(obstacle != null) {
                obstacle.enabled = enable;
            }
        }

        /// <summary>
        /// Enabling the agent turns the obstacle off unless lockObstacle is set, while disabling
        /// the agent leaves the obstacle as it is. This call needs an agent on the object.
        /// </summary>
        public void SetPathFindEnable(bool enable) { //开启寻路模式
            _navMeshAgent.enabled = enable;
            if(enable) {
                if(lockObstacle) {
                    return;
                }
                if(_navMeshObstacle != null) {
                    _navMeshObstacle.enabled = false;
                }
            }
        }

        public void StopPathFind() {
            // isStopped is only set on an agent placed on a NavMesh; otherwise the call does
            // nothing.
            if(_navMeshAgent.isOnNavMesh) {
                _navMeshAgent.isStopped = true;
            }
        }

        /// <summary>
        /// Same body as StopPathFind.
        /// </summary>
        public void PausePathFind() { //暂停寻路
            if(_navMeshAgent.isOnNavMesh) {
                _navMeshAgent.isStopped = true;
            }
        }

        public void ResumePathFind() { //继续寻路
            if(_navMeshAgent.isOnNavMesh) {
                _navMeshAgent.isStopped = false;
            }
        }

        public void Move(Vector3 velo, bool setTrans = false) {
            // setTrans forces a raw position change that ignores controller collisions.
            if(_charController == null || setTrans) {
                _targetTrans.position += velo;
            } else {
                _charController.Move(velo);
            }
        }

        private void runActions() {
            if(pauseFlag) {
                return;
            }
            // Position is sampled before and after all actions run, so deltaPosition is this
            // frame's combined movement: going from (0,0,0) to (0.1,0,0.2) gives (0.1,0,0.2).
            _lastPosition = _targetTrans.position;
            for(int i = _actionList.Count - 1; i >= 0; i--) {
                var action = _actionList[i];
                if(action.Action()) { //行为结束
                    // The flag is cleared before onEnd, so code run by the callbacks sees the
                    // action as finished.
                    action._inAction = false;
                    action.onEnd(); //onEnd包含结束回调
                    _actionList.RemoveAt(i);
                }
            }
            _currPosition = _targetTrans.position;
        }

        Vector3 _lastPosition;
        Vector3 _currPosition;
        public Vector3 lastPosition {
            get {
                return _lastPosition;
            }
        }
        public Vector3 deltaPosition {
            get {
                return _currPosition - _lastPosition;
            }
        }

        void Update() {
            // A zero time scale skips the whole update, leaving actions and recorded positions
            // frozen.
            if(Time.timeScale == 0) {
                return;
            }
            runActions();
        }

        //位移行为
        public class LocomotionAction {
            /// <summary>
            /// Set by AddLocomotionAction and cleared on removal or clear, but not when an action
            /// finishes on its own.
            /// </summary>
            public LocomotionBase _locomotion;
            public bool _inAction;
            /// <summary>
            /// Set by the caller; onEnd reports false and then clears it, so it fires at most once
            /// per setting.
            /// </summary>
            public Action<bool> _actionEndCallback;

            public Transform targetTrans {
                get {
                    return _locomotion._targetTrans;
                }
            }
            public NavMeshAgent _navMeshAgent {
                get {
                    return _locomotion._navMeshAgent;
                }
            }
            public CharacterController _charController {
                get {
                    return _locomotion._charController;
                }
            }

            /// <summary>
            /// Return true to finish; the base version finishes on its first update.
            /// </summary>
            public virtual bool Action() {
                return true;
            }

            public virtual void Exit() {
            } //主动退出 总会被调用

            public virtual void onEnd() { //被动结束, 如果结束, 强制结束, 事件发生, 但是保证, 只要是结束都会被调用
                Exit();
                if(_actionEndCallback != null) {
                    _actionEndCallback(false);
                    _actionEndCallback = null;
                }
            }
        }
    }
}
