/*
 * Runs a list of locomotion actions once per physics step for one target transform. Movement goes
 * through that target's CharacterController2D or straight onto its transform. SetupLocomotion must
 * be called first, since movement, facing and the actions' accessors read what it caches. Each
 * FixedUpdate calls every action's Action and drops those that return true. Every way an action
 * leaves the list calls onEnd.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using SYDENOR;

namespace SF2D{
    /// <summary>
    /// 角色移动管理
    /// - Locomotion翻译过来是“行動、移動、運動(能力)”
    /// </summary>
    public class Locomotion2DBase : MonoBehaviour{

        /// <summary>
        /// This value is only stored: nothing in this class applies it to movement.
        /// </summary>
        public float gravityScale{ // 临时变化
            get{
                return _gravityScale;
            }
            set{
                _gravityScale = value;
            }
        }

        private float _gravityScale = 1f;

        /// <summary>
        /// 设置是否锁定移动
        /// - 当该flag为true时，期间AddLocomotionAction行为完全无法执行
        /// </summary>
        public bool lockLocomotionFlag{ get; set; }
        /// <summary>
        /// While this is set, runActions returns at once, so actions stay listed and in action but
        /// are not stepped.
        /// </summary>
        public bool pauseFlag{ get; set; }

        Transform _targetTrans;
        public Transform targetTrans{
            get{
                return _targetTrans;
            }
        }
        CharacterController2D _charController;
        public CharacterController2D characterController{
            get{
                return _charController;
            }
        }
        public bool faceLeft{
            get{
                return _charController.faceLeft;
            }
            set{
                _charController.faceLeft = value;
            }
        }
        public void SetupLocomotion(Transform targetTrans, bool faceLeft = false)
        {
            this._targetTrans = targetTrans;
            this._charController = targetTrans.GetComponent<CharacterController2D>();
            // Facing is only set when the target has a controller.
            if(_charController != null && _charController.ToString() != "null")
            {
                _charController.faceLeft = faceLeft;
            }
        }

        /// <summary>
        /// 添加运动
        /// - forceAdd 是否忽略isLockLocomotion的状态
        /// </summary>
        public bool AddLocomotionAction(Locomotion2DAction action, bool forceAdd = false)
        {
            if(!forceAdd && lockLocomotionFlag)
            {
                return false;
            }
            // An action already in action is not added twice: it is ended through onEnd and the
            // call returns false, while its list entry stays as it was.
            if(action._inAction)
            {
                action.onEnd();
                return false;
            }
            action._inAction = true;
            // Links the action back so that its targetTrans and charController accessors resolve
            // through this runner.
            action._locomotion = this;
            this._actionList.Add(action);
            return true;
        }

        public void ClearLocomotionActions()
        {
            // Walks backwards so that RemoveAt does not shift entries still to be visited.
            // _inAction is cleared before onEnd, so the action is already out of action inside
            // Exit.
            for(var i = _actionList.Count - 1; i >= 0; --i)
            {
                var act = _actionList[i];
                act._inAction = false;
                act.onEnd();
                act._locomotion = null;
                _actionList.RemoveAt(i);
            }
        }

        /// <summary>
        /// 移除运动
        /// </summary>
        public void RemoveLocomotionAction(Locomotion2DAction action)
        {
            // Does nothing for an action that is not in action, so removing it twice or removing a
            // finished action has no effect.
            if(action._inAction)
            {
                action._inAction = false;
                action.onEnd();
                action._locomotion = null;
                _actionList.Remove(action);
            }
        }

        /// <summary>
        /// 动作是否在运行
        /// </summary>
        public bool IsLocomotionActionRunning(Locomotion2DAction action)
        {
            // An action that finished through runActions keeps its link here, so it passes this
            // check and reports false.
            if(action._locomotion != this)
            {
                SLog.Error(gameObject, "action对象不属于该locomotion " + action.GetType().Name);
                return false;
            }
            return action._inAction;
        }

        /// <summary>
        /// 当前运行的action数量
        /// </summary>
        public int GetLocomotionActionCount()
        {
            return this._actionList.Count;
        }

        /// <summary>
        /// 当前是否有运动在执行
        /// </summary>
        public bool IsAnyLocomotionActionRunning()
        {
            return _actionList.Count > 0;
        }

        /// <summary>
        /// 移动
        /// </summary>
        public void Move(Vector2 movement)
        {
            // With a controller, the movement is queued and applied on the controller's next
            // FixedUpdate; without one, the transform moves at once.
            if(_charController != null)
            {
                _charController.Move(movement);
            }else
            {
                _targetTrans.position += (Vector3)movement;
            }
        }
        public void SetPosition(Vector2 pos)
        {
            
            if(_charController != null)
            {
                _charController.Teleport(pos);
            }else
            {
                _targetTrans.position = pos;
            }
        }


        //用于每帧运行指定的action
        List<Locomotion2DAction> _actionList = new List<Locomotion2DAction>(3);
        /// <summary>
        /// 遍历所有Locomotion2DAction，执行Action，如果返回了true，则结束并移除该action
        /// </summary>
        private void runActions()
        {
            if(this.pauseFlag)
            {
                return; 
            }
            // Walks backwards so that removing a finished action does not skip the next one.
            for(var i = _actionList.Count - 1; i >= 0; --i)
            {
                var act = _actionList[i];
                if(act.Action())
                {
                    act._inAction = false;
                    act.onEnd();
                    _actionList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// V3.7
        /// - 将Locomotion2D的刷新从Update转移到FixedUpdate
        /// - 确保这些Locomotion行为在各个FixedUpdate之后执行
        /// </summary>
        protected virtual void FixedUpdate()
        {
            this.runActions();
        }
        public virtual string GetStateString()
        {
            return SUtils.GetListString(_actionList, (e) =>  e.GetType().Name );
        }


        public class Locomotion2DAction
        {
            /// <summary>
            /// Set by AddLocomotionAction and cleared by Remove and Clear; targetTrans and
            /// charController read through it, so they need an owning runner.
            /// </summary>
            public Locomotion2DBase _locomotion;
            public bool _inAction;
            /// <summary>
            /// Receives false from onEnd and is then cleared, so it fires at most once per
            /// assignment.
            /// </summary>
            public System.Action<bool> _actionEndCallback;
            // For Action ---
            public Transform targetTrans{
                get{
                    return _locomotion._targetTrans;
                }
            }
            public CharacterController2D charController{
                get{
                    return _locomotion._charController;
                }
            }
            public virtual bool Action()
            {
                // The default returns true, so a plain action ends after its first step.
                return true;
            }
            public virtual void Exit()
            {

            }

            /// <summary>
            /// 执行onEnd并触发endCallback
            /// </summary>
            public virtual void onEnd()
            {
                this.Exit();



                if(this._actionEndCallback != null)
                {
                    this._actionEndCallback(false);
                    this._actionEndCallback = null;
                }
            }

        }



    }
}
