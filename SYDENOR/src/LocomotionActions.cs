/*
 * Defines the per-frame movement and rotation actions run by the locomotion's action list. Each
 * action is configured by a setter after it is started, then its Action is called every frame and
 * returns true when done, after which onEnd runs Exit. Movement goes through the NavMeshAgent, the
 * CharacterController or the raw transform, depending on a flag and on which components exist.
 * Actions end on a timer, on reaching a distance or angle, or never, in which case the caller must
 * remove them.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

namespace SYDENOR {
    public class LocomotionActions {
        public class ActionMoveToTarget : LocomotionBase.LocomotionAction {
            /// <summary>
            /// Only consulted when _max_time is positive; SetTarget restarts it for that duration.
            /// </summary>
            private STimer _timer_for_stop = new STimer();
            public Transform _target;
            public float _velo;
            public float _max_time;
            public float _target_offset; //偏移目标点 用于近战攻击后强行移动到指定位置,怪物需要锁死然后瞬间位移到外围

            bool _stopPathFind;

            public override void Exit() {
            }

            /// <summary>
            /// A max_time of zero or less leaves the timer untouched, so the action runs until it
            /// reaches the offset distance or is removed.
            /// </summary>
            public void SetTarget(Transform target, float velo, float target_offset, float max_time = -1, bool stop_path_finder = false) {
                _stopPathFind = stop_path_finder;
                _target_offset = target_offset;
                _target = target;
                _velo = velo;
                _max_time = max_time;
                if(_max_time > 0) {
                    _timer_for_stop.Restart(_max_time);
                }
            }

            public override bool Action() {
                // The time limit is checked first, so an expired timeout ends the action even
                // while it is still far from the target.
                if(_max_time > 0 && _timer_for_stop.overTime) {
                    return true;
                }
                // Re-aimed every frame at the target's current position, so a moving target is
                // followed; _target must be set before the first update.
                Vector3 distV = _target.position - targetTrans.position;
                // Facing follows the sign of the x offset; an offset of exactly zero faces left.
                if(distV.x > 0) {
                    _locomotion._face_right = true;
                } else {
                    _locomotion._face_right = false;
                }
                float dist = distV.magnitude;
                // This check comes before the division below, so a zero distance ends the action
                // instead of dividing by zero when the offset is not negative; for example an
                // offset of 1.5 stops once within 1.5 units.
                if(dist <= _target_offset) {
                    return true;
                }

                Vector3 movDir = distV / dist;
                // Step length is _velo times frame time, for example 6 units per second at 60
                // frames per second gives 0.1 units.
                Vector3 destMove = movDir * _velo * Time.deltaTime;

                var characterController = _locomotion.characterController;
                Transform trans = targetTrans;
                // As in ActionMoveDirect: false routes movement through the NavMeshAgent, true
                // through the CharacterController or raw transform.
                if(!_stopPathFind) {
                    _locomotion.navMeshAgent.Move(destMove);
                } else {
                    if(characterController != null) {
                        characterController.Move(destMove); //只是移动
                    } else {
                        trans.position += destMove;
                    }
                }
                return false;
            }
        }

        public class ActionMoveTo : LocomotionBase.LocomotionAction {
            /// <summary>
            /// Runs for dist / velo seconds; the action ends when it expires, not when the position
            /// is reached.
            /// </summary>
            STimer _timer = new STimer();
            Vector3 _veloV3;
            bool _rotateFlag;
            /// <summary>
            /// Called with true on timer expiry, or with false from Exit when the action ends
            /// otherwise, and cleared after either so it fires once per run.
            /// </summary>
            Action<bool> _arrivedCallback;
            bool _stopPathFind;

            public float _lerpRate;

            /// <summary>
            /// Returns this so it can be chained with SetTargetAndVelo; rotation is applied only
            /// while _rotateFlag is set.
            /// </summary>
            public ActionMoveTo SetRotate(bool rotateFlag, float lerpRate) {
                _rotateFlag = rotateFlag;
                _lerpRate = lerpRate;
                return this;
            }

            /// <summary>
            /// Duration is dist / velo, for example 6 units at 3 per second gives a 2 second timer.
            /// Target equal to the current position gives no movement and arrives on the first
            /// update; velo of zero gives an endless timer.
            /// </summary>
            public ActionMoveTo SetTargetAndVelo(Vector3 target, float velo, bool stopPathFind = true,
                Action<bool> arrivedCallback = null, bool change_direct = true) {
                _arrivedCallback = arrivedCallback;
                _stopPathFind = stopPathFind;
                // The agent is disabled here, and Action then moves through the
                // CharacterController or the transform.
                if(_stopPathFind) {
                    // Unity's bool conversion also treats a destroyed agent as absent.
                    var agent = _locomotion.navMeshAgent;
                    if(agent) {
                        agent.enabled = false;
                    }
                }

                // Direction and speed are fixed here from the current position and never re-aimed,
                // so movement blocked by collisions can end short of the target.
                Vector3 distV = target - targetTrans.position;
                float dist = distV.magnitude;
                // A zero distance gives a zero direction instead of dividing by zero.
                Vector3 movDir = dist > 0 ? distV / dist : Vector3.zero;
                float time = dist / velo;
                _timer.interval = time;
                _timer.Restart();
                _veloV3 = movDir * velo;
                // With change_direct false the facing flag is left as it was; a zero x offset
                // faces left.
                if(change_direct) {
                    if(distV.x > 0) {
                        _locomotion._face_right = true;
                    } else {
                        _locomotion._face_right = false;
                    }
                }
                return this;
            }

            public override void Exit() {
                if(_arrivedCallback != null) {
                    _arrivedCallback(false);
                    _arrivedCallback = null;
                }
            }

            public override bool Action() {
                // Constant velocity times frame time, for example (3,0,0) at 50 frames per second
                // moves 0.06 units on x.
                Vector3 destMove = _veloV3 * Time.deltaTime;

                var characterController = _locomotion.characterController;
                Transform trans = targetTrans;
                if(!_stopPathFind) {
                    _locomotion.navMeshAgent.Move(destMove);
                } else {
                    if(characterController != null) {
                        characterController.Move(destMove); //只是移动
                    } else {
                        trans.position += destMove;
                    }
                }

                if(_rotateFlag) {
                    // The forward vector moves the fraction _lerpRate toward the step direction
                    // each frame, with no frame-time scaling, and is flattened to the horizontal
                    // plane; a rate of 1 turns to it at once.
                    Vector3 currRotDir = trans.forward;
                    Vector3 destRotDir = destMove.normalized;
                    currRotDir = Vector3.Lerp(currRotDir, destRotDir, _lerpRate);
                    currRotDir.y = 0;
                    trans.forward = currRotDir;
                }

                // The callback is cleared after reporting true, so the following onEnd's Exit
                // does not report false as well.
                if(_timer.OverTime()) {
                    if(_arrivedCallback != null) {
                        _arrivedCallback(true);
                        _arrivedCallback = null;
                    }
                    return true;
                }
                return false;
            }
        }

        public class ActionMoveDirect : LocomotionBase.LocomotionAction {
            STimer _timer = new STimer();
            Vector3 _velo;
            bool _stopPathFind;
            public bool _canCancel = true;

            /// <summary>
            /// Velocity is per second and only its x and z are kept. A negative time pauses the
            /// timer, so the action moves until removed; otherwise it ends after time seconds.
            /// </summary>
            public ActionMoveDirect SetVeloXZ(Vector3 velo, bool stopPathFind = false, float time = -1) {
                _stopPathFind = stopPathFind;
                if(_stopPathFind) {
                    var agent = _locomotion.navMeshAgent;
                    if(agent) {
                        agent.enabled = false;
                    }
                } else {
                    // The agent is enabled but stopped, so its own path following does not move
                    // the object while Move still applies each step; this branch needs an agent on
                    // the object.
                    var agent = _locomotion.navMeshAgent;
                    agent.enabled = true;
                    agent.isStopped = true;
                }

                _velo = velo;
                _velo.y = 0;

                if(time < 0) {
                    _timer.pause = true;
                } else {
                    _timer.interval = time;
                    _timer.Restart();
                }
                return this;
            }

            public override void Exit() {
            }

            public override bool Action() {
                Vector3 destMove = _velo * Time.deltaTime;

                // False routes through the agent and true through the controller, as in the other
                // move actions.
                if(!_stopPathFind) {
                    // If the agent has been disabled since setup, the step is skipped but the
                    // action keeps running.
                    if(_locomotion.navMeshAgent.enabled) {
                        _locomotion.navMeshAgent.Move(destMove);
                    }
                } else {
                    var characterController = _locomotion.characterController;
                    if(characterController != null) {
                        characterController.Move(destMove); //只是移动
                    } else {
                        targetTrans.position += destMove;
                    }
                }

                // A paused timer is not checked, so an untimed action never ends here.
                if(!_timer.pause && _timer.OverTime()) {
                    return true;
                }
                return false;
            }
        }

        public class ActionPlaneXZRotTo : LocomotionBase.LocomotionAction {
            STimer _timer = new STimer();
            /// <summary>
            /// Target yaw in degrees, compared against the tracked _eulerY rather than the
            /// transform.
            /// </summary>
            float _targetPlaneDeg;
            /// <summary>
            /// Degrees per second, scaled by _rotateSpeedRate; a negative rotateSpeed argument
            /// keeps the current value.
            /// </summary>
            public float _rotateSpeed = 10f;
            float _targetRotateSpeed;
            /// <summary>
            /// Yaw tracked by the action itself and allowed to leave the 0 to 360 range, so the
            /// shorter turn can be compared with the target without wrapping.
            /// </summary>
            float _eulerY;

            public ActionPlaneXZRotTo SetTarget(Vector3 pos,
                float rotateSpeed = -1, bool use_modify = true) {
                // Measured from the position of the locomotion component's own transform; only the
                // x and z of the difference are used.
                Vector3 dir = pos - _locomotion.transform.position;
                return SetTargetDeg(dir, rotateSpeed, use_modify);
            }

            public float _rotateSpeedRate = 1f;
            public bool _use_modify = false;

            //方向
            public ActionPlaneXZRotTo SetTargetDeg(Vector3 dir,
                float rotateSpeed = -1, bool use_modify = true) {
                // Atan2 of x over z gives a yaw with 0 along +Z and 90 along +X, matching Unity's
                // euler Y; for example direction (1,0,0) gives 90.
                float deg = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
                return SetTargetDeg(deg, rotateSpeed, use_modify);
            }

            bool _exit;

            //角度
            public ActionPlaneXZRotTo SetTargetDeg(float targetDeg,
                float rotateSpeed = -1, bool use_modify = true) {
                // Without a bound locomotion nothing is configured, so this must follow the start
                // call.
                if(_locomotion == null) {
                    return this;
                }
                _exit = false;
                _use_modify = use_modify;
                if(rotateSpeed >= 0) {
                    _rotateSpeed = rotateSpeed;
                }
                _eulerY = _locomotion.EulerY.ToDeg360();
                _targetPlaneDeg = targetDeg.ToDeg360();
                float deltaDeg = _targetPlaneDeg - _eulerY;
                float absDeltaDeg = Mathf.Abs(deltaDeg);
                // Under 180 degrees the sign of the difference picks the turn direction directly.
                // Otherwise the turn goes the other way round: _eulerY 350 and target 10 give a
                // difference of -340, so absDeltaDeg becomes 20, the speed is positive and _eulerY
                // is rewritten to -10, turning 20 degrees up to 10.
                if(absDeltaDeg < 180) {
                    if(deltaDeg > 0) {
                        _targetRotateSpeed = _rotateSpeed * _rotateSpeedRate;
                    } else {
                        _targetRotateSpeed = -_rotateSpeed * _rotateSpeedRate;
                    }
                } else {
                    absDeltaDeg = 360 - absDeltaDeg;
                    if(deltaDeg < 0) {
                        _targetRotateSpeed = _rotateSpeed * _rotateSpeedRate;
                        _eulerY = _targetPlaneDeg - absDeltaDeg;
                    } else {
                        _targetRotateSpeed = -_rotateSpeed * _rotateSpeedRate;
                        _eulerY = _targetPlaneDeg + absDeltaDeg;
                    }
                }

                // Differences under 5 degrees end on the first update without rotating at all.
                if(absDeltaDeg < 5) {
                    _exit = true;
                    return this;
                }
                // Slows short turns: with speed 10 and rate 1, a 90 degree turn uses 6 degrees per
                // second and a 30 degree turn uses 3, while 120 degrees or more keeps full speed.
                if(_use_modify) {
                    if(absDeltaDeg < 60f) {
                        _targetRotateSpeed *= (0.3f);
                    } else if(absDeltaDeg < 120f) {
                        _targetRotateSpeed *= (0.6f);
                    }
                }

                return this;
            }

            public override bool Action() {
                if(_exit) {
                    return true;
                }
                // The tracked yaw advances by frame time. Once it reaches or passes the target,
                // the action snaps to the target with SetRotY and ends, so there is no overshoot;
                // otherwise it turns by the step around the object's up axis.
                float deltaFrameDeg = Time.deltaTime * _targetRotateSpeed;
                _eulerY += deltaFrameDeg;
                if(deltaFrameDeg > 0) {
                    if(_eulerY >= _targetPlaneDeg) {
                        _locomotion.SetRotY(_targetPlaneDeg);
                        return true;
                    }
                } else {
                    if(_eulerY <= _targetPlaneDeg) {
                        _locomotion.SetRotY(_targetPlaneDeg);
                        return true;
                    }
                }
                targetTrans.RotateAround(targetTrans.position, targetTrans.up, deltaFrameDeg);
                return false;
            }
        }

        //原生寻路接口
        public class ActionPathFindNative : LocomotionBase.LocomotionAction {
            /// <summary>
            /// Number of consecutive updates with zero agent velocity after which the action gives
            /// up.
            /// </summary>
            private const int VeloCheckCount = 4;

            private STimer _timer = new STimer();
            public float _lerpRate = 0.1f;
            public bool _enableAutoRot;
            /// <summary>
            /// Facing direction used when automatic rotation is off; it is only read here and has
            /// to be set by the caller.
            /// </summary>
            public Vector3 _targetDirect;

            private int _veloZeroCount;
            private Vector3 _targetPos;
            private bool _prev_update_rotate;

            public ActionPathFindNative SetRotationConf(bool autoRot, float lerpRate) {
                _enableAutoRot = autoRot;
                _lerpRate = lerpRate;
                return this;
            }

            /// <summary>
            /// Reads the agent through the bound locomotion, so the action must be started first.
            /// </summary>
            public ActionPathFindNative SetSpeed(float speed, float angulaer_speed) {
                _navMeshAgent.speed = speed;
                _navMeshAgent.angularSpeed = angulaer_speed;
                return this;
            }

            /// <summary>
            /// Returns false without an agent, otherwise the result of SetDestination. A timeout of
            /// zero or less pauses the timer, so only arrival, stopping or stalling end the action.
            /// The stall counter is reset and the agent is resumed, which only takes effect on a
            /// NavMesh.
            /// </summary>
            public bool SetTargetPos(Vector3 pos, float stop_distance, float timeoutSec, bool use_rotation = false) {
                var agent = _locomotion.navMeshAgent;
                if(agent == null) {
                    return false;
                }
                // With rotation off the agent leaves facing to the lerp in Action.
                agent.updateRotation = use_rotation;

                if(timeoutSec > 0) {
                    _timer.pause = false;
                    _timer.Restart(timeoutSec);
                } else {
                    _timer.pause = true;
                }
                agent.stoppingDistance = stop_distance;
                _veloZeroCount = 0;
                _locomotion.ResumePathFind();
                _targetPos = pos;
                return agent.SetDestination(pos);
            }

            /// <summary>
            /// Halts the agent whenever the action ends or is removed, but only while the agent is
            /// enabled.
            /// </summary>
            public override void Exit() {
                if(_locomotion.navMeshAgent.enabled) {
                    _locomotion.navMeshAgent.isStopped = true;
                }
            }

            public override bool Action() {
                if(!_navMeshAgent.enabled) {
                    return true;
                }
                if(!_timer.pause) {
                    //是否超时
                    if(_timer.OverTime()) {
                        return true;
                    }
                }

                var agent = _locomotion.navMeshAgent;
                Vector3 velo = agent.velocity;

                // The straight-line distance to the stored target, including height, is what gets
                // compared with the stopping distance below, not the remaining path length.
                Vector3 destForward = _targetPos - targetTrans.position;
                // isStopped is also set by StopPathFind and PausePathFind, so pausing path finding
                // ends this action on the next update.
                if(agent.isStopped) {
                    return true;
                }

                //同步方向
                if(_enableAutoRot) {
                    Vector3 currForward = targetTrans.forward;
                    // The blend is _lerpRate times frame time, for example 6 at 60 frames per
                    // second moves a tenth of the way each frame; a zero result is not assigned.
                    currForward = Vector3.Lerp(currForward, velo.normalized, _lerpRate * Time.deltaTime);
                    if(currForward != Vector3.zero)
                        targetTrans.forward = currForward;
                } else {
                    Vector3 currForward = targetTrans.forward;
                    if(currForward != Vector3.zero)
                        targetTrans.forward = Vector3.Lerp(currForward, _targetDirect, _lerpRate * Time.deltaTime);
                }

                //小于寻路距离返回
                if(destForward.magnitude <= agent.stoppingDistance) {
                    return true;
                }

                //长时间速度接近0返回
                if(velo.sqrMagnitude < float.Epsilon) {
                    // Four updates in a row with zero velocity end the action; any movement resets
                    // the count.
                    _veloZeroCount++;
                    if(_veloZeroCount >= VeloCheckCount) {
                        return true;
                    }
                } else {
                    _veloZeroCount = 0;
                }
                return false;
            }
        }

        //重力
        public class ActionGravity : LocomotionBase.LocomotionAction {
            //仅用于角色控制器, 纯transform无法判断是否落地, 必须要角色控制器的isGrounded在地面的情况下重置速度
            //纯transform解决方案使用碰撞盒落地事件, 那是一个真实的落地物理过程, 应该由碰撞后效果处理, 而不是纯位移驱动.
            float _veloY;
            /// <summary>
            /// Per-second gravity added to the vertical speed; a negative value pulls down, and the
            /// maxVeloY cap limits that fall.
            /// </summary>
            float _gravity;

            public float maxVeloY {
                get {
                    return _maxVeloY;
                }
                set {
                    // Always stored as a negative value, so it caps falling speed only: setting 30
                    // or -30 both give -30.
                    _maxVeloY = -Mathf.Abs(value);
                }
            }

            float _maxVeloY = -100;
            STimer _timer = new STimer(0.5f);

            /// <summary>
            /// startY is the initial vertical speed; one frame's worth of gravity is applied
            /// straight away and the timer is restarted.
            /// </summary>
            public ActionGravity SetGravity(float gravity, float startY = 0f) {
                _gravity = gravity;
                _veloY = startY;
                _timer.Restart();
                _veloY += _gravity * Time.deltaTime;
                return this;
            }

            public bool _canCancel = true;

            public override void Exit() {
            }

            public override bool Action() {
                if(_timer.overTime) { //开始时的变更不易过大
                    // The timer fires every 0.5 seconds and each time adds half the gravity value,
                    // so the speed grows by the gravity value per second whatever the frame rate.
                    _veloY += _gravity * 0.5f;
                }
                // Clamps against the negative cap: a speed of -120 with the default cap becomes
                // -100.
                if(_veloY < _maxVeloY) {
                    _veloY = _maxVeloY;
                }
                Vector3 deltaDist = new Vector3(0, _veloY * Time.deltaTime, 0);
                var characterController = _locomotion.characterController;
                if(characterController != null) {
                    characterController.Move(deltaDist);
                    // When grounded, the speed is reset to half the gravity rather than zero,
                    // which keeps a small downward push in the next Move.
                    if(characterController.isGrounded) { //一定不要用y坐标判定地面, 一定要用原生回调!
                        _veloY = _gravity * 0.5f;
                    }
                } else {
                    targetTrans.position += deltaDist;
                }

                // Never finishes by itself; it runs until removed or cleared.
                return false;
            }
        }
    }
}
