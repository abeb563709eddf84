/*
 * Adds single-axis and curve movement actions for side-view play, run by the same per-frame action
 * list. Each one moves through the CharacterController when present and the transform otherwise.
 * Each ends on a timer or on a curve parameter, or runs until it is removed.
 */
using System;
using UnityEngine;

namespace SYDENOR {
    public class LocomotionActions2DExt {
        public class ActionMoveXTo : LocomotionBase.LocomotionAction {
            STimer _timer = new STimer();
            bool _rotateFlag;
            float _targetX;
            float _velo;

            /// <summary>
            /// Direction comes from the sign of the x offset, not of velo, whose magnitude alone is
            /// used. Duration is the absolute value of dx / velo: dx -6 and velo 3 give 2 seconds
            /// at -3 per second. With dx of zero the interval is zero and the move counts as
            /// leftward.
            /// </summary>
            public ActionMoveXTo SetTargetAndVelo(float targetX, float velo, bool rotateFlag) {
                float dx = targetX - targetTrans.position.x;

                _rotateFlag = rotateFlag;
                _velo = Mathf.Abs(velo);
                if(dx > 0) {
                    // Facing changes only when rotateFlag is set.
                    if(rotateFlag) {
                        _locomotion._faceLeft = false; //面右
                    }
                } else {
                    if(_rotateFlag) {
                        _locomotion._faceLeft = true; //面左
                    }
                    _velo = -_velo;
                }
                float time = dx / velo;
                _timer.interval = Mathf.Abs(time);
                _timer.Restart();
                return this;
            }

            public override bool Action() {
                var characterController = _locomotion.characterController;
                Transform trans = targetTrans;
                //计算移动方向, 做移动
                Vector3 destMove = new Vector3(_velo, 0, 0) * Time.deltaTime;
                //做移动
                if(characterController != null) {
                    characterController.Move(destMove); //只是移动
                } else {
                    trans.position += destMove;
                }
                // Ends on the timer only; the x position is never checked, so collisions can leave
                // the object short of targetX.
                if(_timer.OverTime()) {
                    return true;
                }
                return false;
            }
        }

        public class ActionMoveDirectX : LocomotionBase.LocomotionAction {
            STimer _timer = new STimer();
            float _vx;

            /// <summary>
            /// vx is per second. A negative time pauses the timer, so the action runs until
            /// removed; otherwise it ends after time seconds.
            /// </summary>
            public ActionMoveDirectX SetVeloX(float vx, float time = -1) {
                _vx = vx;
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
                Vector3 destMove = new Vector3(_vx, 0, 0) * Time.deltaTime;

                var characterController = _locomotion.characterController;
                if(characterController != null) {
                    characterController.Move(destMove); //只是移动
                } else {
                    targetTrans.position += destMove;
                }

                if(!_timer.pause && _timer.OverTime()) {
                    return true;
                }
                return false;
            }
        }

        public class ActionMoveDirectZ : LocomotionBase.LocomotionAction {
            STimer _timer = new STimer();
            float _vz;

            /// <summary>
            /// Same timing rule as SetVeloX, applied along z.
            /// </summary>
            public ActionMoveDirectZ SetVeloZ(float vz, float time = -1) {
                _vz = vz;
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
                Vector3 destMove = new Vector3(0, 0, _vz) * Time.deltaTime;

                var characterController = _locomotion.characterController;
                if(characterController != null) {
                    characterController.Move(destMove); //只是移动
                } else {
                    targetTrans.position += destMove;
                }

                if(!_timer.pause && _timer.OverTime()) {
                    return true;
                }
                return false;
            }
        }

        public class ActionMoveY : LocomotionBase.LocomotionAction {
            STimer _timer = new STimer();
            float _vy;
            float _ay;
            float _maxVelo;

            /// <summary>
            /// ay is added to vy per second before each step. A positive maxVelo clamps vy to plus
            /// or minus that value; zero or less leaves it free.
            /// </summary>
            public ActionMoveY SetArgs(float vy, float ay, float time = -1, float maxVelo = -1) {
                _vy = vy;
                _ay = ay;
                _maxVelo = maxVelo;
                if(time < 0) {
                    _timer.pause = true;
                } else {
                    _timer.interval = time;
                    _timer.Restart();
                }

                // Takes the first step right away, so the move starts in the calling frame; vy 10
                // and ay -20 at 50 frames per second give vy 9.6 and a rise of 0.192.
                Action();
                return this;
            }

            public override void Exit() {
            }

            public override bool Action() {
                _vy += _ay * Time.deltaTime;
                if(_maxVelo > 0) {
                    if(_vy < -_maxVelo) {
                        _vy = -_maxVelo;
                    } else if(_vy > _maxVelo) {
                        _vy = _maxVelo;
                    }
                }

                Vector3 destMove = new Vector3(0, _vy, 0) * Time.deltaTime;

                var characterController = _locomotion.characterController;
                if(characterController != null) {
                    characterController.Move(destMove); //只是移动
                } else {
                    targetTrans.position += destMove;
                }

                if(!_timer.pause && _timer.OverTime()) {
                    return true;
                }
                return false;
            }
        }

        public class MoveBezier2 : LocomotionBase.LocomotionAction {
            SBezier2Info _bezier2;
            float _timeScale;
            float _stopTime;

            /// <summary>
            /// True stops the action when the curve parameter reaches 1; false stores -1, so it
            /// never stops by itself.
            /// </summary>
            public bool stopWhenFinalPoint {
                set {
                    if(value) {
                        _stopTime = 1;
                    } else {
                        _stopTime = -1;
                    }
                }
            }

            public float stopTime {
                get {
                    return _stopTime;
                }
                set {
                    _stopTime = value;
                }
            }

            /// <summary>
            /// The curve starts at the current target position, with p1 and p2 as its other points,
            /// and timeScale speeds up or slows its progress. It must be called after the action is
            /// started, because it reads the bound locomotion.
            /// </summary>
            public void SetBezier(Vector2 p1, Vector2 p2, float stopTime = 1, float timeScale = 1) {
                _timeScale = timeScale;
                _stopTime = stopTime;
                _bezier2 = SBezierUtils.CreateBezier2(_locomotion.targetTrans.position, p1, p2);
            }

            public override bool Action() {
                if(_bezier2 != null) {
                    // Advances by deltaTime, since it runs from Update, so the speed along the
                    // curve is independent of frame rate.
                    Vector3 nextPoint = _bezier2.GetNextPoint(Time.deltaTime * _timeScale);
                    // Position is set directly, bypassing the CharacterController and its
                    // collisions.
                    _locomotion.targetTrans.position = nextPoint;

                    // A negative stop time never ends the action.
                    if(_stopTime >= 0) {
                        if(_bezier2.GetT() >= _stopTime) {
                            return true;
                        }
                    }
                    return false;
                }
                // Without a SetBezier call there is no curve, and the action ends on its first
                // update.
                return true;
            }
        }
    }
}
