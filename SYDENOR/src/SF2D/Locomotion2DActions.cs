/*
 * Holds 2D locomotion actions: gravity, fixed-velocity moves, moves to a coordinate, Bezier jumps
 * and Bezier paths. Each setter reads _locomotion's current position and may zero gravityScale, so
 * _locomotion must be assigned before it is called. Action advances one step using
 * Time.fixedDeltaTime and returns true once the action is finished. gravityScale is shared state:
 * Gravity multiplies its fall by it, so an action that zeroes it suspends gravity until its Exit
 * or arrival sets it back to 1.
 */
using SYDENOR;
using UnityEngine;

namespace SF2D
{
	public static class Locomotion2DActions
	{
		public class Gravity : Locomotion2DBase.Locomotion2DAction
		{
			public float _gravity;
			public float _maxGravity;
			public float _tempVeloY;

			public Gravity SetGravity(float startY, float gravity, float maxGravity)
			{
				_tempVeloY = startY;
				// Both are stored negative whatever sign is passed, so the clamp below compares
				// against a downward limit.
				_gravity = -Mathf.Abs (gravity);
				_maxGravity = -Mathf.Abs (maxGravity);
				return this;
			}

			public override bool Action ()
			{
				CharacterController2D characterCC = _locomotion.characterController;
				// With gravity 20 and a 0.02 s step, velocity drops 0.4 per step, so from 0 it
				// reaches a maxGravity of 30 after 75 steps and is held there.
				_tempVeloY = _tempVeloY + _gravity * Time.fixedDeltaTime;
				if (_tempVeloY < _maxGravity)
				{
					_tempVeloY = _maxGravity;
				}

				if(characterCC != null)
				{
					//避免落地时有细边被不停判定为不是落地
					if(characterCC.IsGrounded && _tempVeloY < 0)
					{
						_tempVeloY = -1;
					}
				
					//撞到天花板的情况
					if(characterCC.IsCeilinged && _tempVeloY > 0)
					{
						_tempVeloY = 0;
					}
				}

				// Scaling by gravityScale lets other actions switch this fall off by setting it to
				// 0; this action never reports itself finished.
				_locomotion.Move (new Vector2 (0, _tempVeloY) * Time.fixedDeltaTime* _locomotion.gravityScale);
				return false;
			}

			public override void Exit ()
			{
				// Clears the accumulated velocity so a later run starts from the value SetGravity
				// gives, or from rest.
				_tempVeloY = 0;
			}
		}

		public class MoveYDirect : Locomotion2DBase.Locomotion2DAction
		{
			private STimer _timerForStop = new STimer();
			public float _veloY;
			private float _timeSec;
			private bool _stopGravity;

			/// <summary>
			/// A negative time, the default, starts no timer and the move runs until removed;
			/// stopGravity zeroes gravityScale here, and Exit sets it back to 1.
			/// </summary>
			public MoveYDirect setVeloY(float velo, float time = -1, bool stopGravity=false)
			{
				_stopGravity = stopGravity;
				_veloY = velo;
				_timeSec = time;
				if( _timeSec >=0)
					_timerForStop.Restart (_timeSec);
				
				if (_stopGravity)
				{
					_locomotion.gravityScale = 0;
				}
				
				return this;
			}

			public override bool Action ()
			{
				if (_timeSec >= 0)
				{
					if(_timerForStop.overTime)
					{
						return true;
					}
				}

				// Unlike Gravity this move is not scaled by gravityScale, so the set speed holds
				// while gravity is off.
				_locomotion.Move(new Vector2(0, _veloY)* Time.fixedDeltaTime);

				return false;
			}

			public override void Exit ()
			{
				if (_stopGravity)
				{
					_locomotion.gravityScale = 1;
				}
			}
		}

		public class MoveXDirect : Locomotion2DBase.Locomotion2DAction
		{
			private STimer _timerForStop = new STimer();
			public float _veloX;
			private float _timeSec;

			/// <summary>
			/// Same time rule as MoveYDirect, where a negative time runs until removed; this action
			/// leaves gravityScale alone.
			/// </summary>
			public MoveXDirect setVeloX(float velo, float time = -1)
			{
				_veloX = velo;
				_timeSec = time;
				if( _timeSec >=0)
					_timerForStop.Restart (_timeSec);
				return this;
			}

			public override bool Action ()
			{
				if (_timeSec >= 0)
				{
					if(_timerForStop.overTime)
					{
						return true;
					}
				}

				_locomotion.Move(new Vector2(_veloX, 0 )* Time.fixedDeltaTime);

				return false;
			}
		}

		public class MoveToXDirect : Locomotion2DBase.Locomotion2DAction
		{
			private float _targetX;
			private float _veloX;

			//是否已经超过目标点了，注意倒退的情况
			public bool SetTarget(float posX, float veloX)
			{
				// Returns true when the target lies left of the current x, and the speed is made
				// negative; from x = 5 to target 2 this gives -|veloX| and true.
				_veloX = Mathf.Abs(veloX);
				_targetX = posX;

				if (_targetX - _locomotion.targetTrans.position.x < 0)
				{
					_veloX = -_veloX;
					return true;
				}
				else
				{
					return false;
				}
			}

			public override bool Action ()
			{
				
				// Ends on the first step where x has strictly passed the target, so it can
				// overshoot by up to one step of veloX * fixedDeltaTime.
				if (_veloX > 0)
				{
					if (_locomotion.targetTrans.position.x > _targetX)
					{
						return true;
					}
				}
				else
				{
					if (_locomotion.targetTrans.position.x < _targetX)
					{
						return true;
					}
				}
					
				_locomotion.Move(new Vector2(_veloX, 0) * Time.fixedDeltaTime);

				return false;
			}
		}

		public class JumpTo : Locomotion2DBase.Locomotion2DAction
		{
			float _height;
			float _speed;

			SBezier2Info _info;

			/// <summary>
			/// Builds a quadratic Bezier from the current position to target whose control point is
			/// the midpoint raised by height; from (0,0) to (4,0) with height 2 the control is
			/// (2,2), and the path peaks at y = 1 at t = 0.5.
			/// </summary>
			public JumpTo SetTarget(Vector2 target, float height, float speed)
			{
				_speed = speed;
				_height = height;
				Vector3 start = _locomotion.targetTrans.position;

				_locomotion.gravityScale = 0;//关闭重力

				_info = SBezierUtils.CreateBezier2(
					start, 
					(start +  new Vector3 (target.x, target.y,0))/2 +new Vector3 (0,_height,0),
					new Vector3 (target.x, target.y, 0)
				);
				return this;
			}

			public override bool Action ()
			{
				// Moves by this step's displacement along the curve, with speed * fixedDeltaTime
				// passed as the advance.
				Vector3 d = _info.GetDelta (_speed*Time.fixedDeltaTime);
				_locomotion.Move (d);

				CharacterController2D characterCC = _locomotion.characterController;
				if (characterCC != null) 
				{
					// Ends early only on landing while descending, as Jump does.
					if (d.y < 0 && characterCC.IsGrounded) {
						return true;
					}
				}

				// Otherwise ends once the curve parameter reaches its end at 1.
				if (_info.GetT () >= 1.0f) {
					return true;
				}

				return false;
			}

			public override void Exit ()
			{
				_locomotion.gravityScale = 1; //打开重力
			}
		}

		public class Jump : Locomotion2DBase.Locomotion2DAction
		{
			float _height;
			float _speed;

			SBezier2Info _info;

			/// <summary>
			/// Builds the same raised-midpoint curve as JumpTo, turns gravity off the same way and
			/// ends under the same conditions.
			/// </summary>
			public Jump SetTarget(Vector2 target, float height, float speed)
			{
				_speed = speed;
				_height = height;
				Vector3 start = _locomotion.targetTrans.position;

				_locomotion.gravityScale = 0;//关闭重力

				_info = SBezierUtils.CreateBezier2(
					start, 
					(start +  new Vector3 (target.x, target.y,0))/2 +new Vector3 (0,_height,0),
					new Vector3 (target.x, target.y, 0)
				);

				return this;
			}

			public override bool Action ()
			{
				Vector3 d = _info.GetDelta (_speed*Time.fixedDeltaTime);
				_locomotion.Move (d);

				CharacterController2D characterCC = _locomotion.characterController;
				if (characterCC != null) 
				{
					// Ends early only on landing while descending, so the launch frame's grounded
					// check does not end the jump.
					if (d.y < 0 && characterCC.IsGrounded) {
						return true;
					}
				}

				if (_info.GetT () >= 1.0f) {
					return true;
				}

				return false;
			}

			public override void Exit ()
			{
				_locomotion.gravityScale = 1; //打开重力
			}
		}

		public class MoveBezier2 : Locomotion2DBase.Locomotion2DAction
		{
			SBezier2Info _bezier2;
			float _timeScale;
			float _stopTime;
            /// <summary>
            /// True stops at t = 1, and false stores -1, which turns off the stop check so the
            /// action runs until removed.
            /// </summary>
            public bool stopWhenFinalPoint
            {
                set
                {
					if (value)
                    {
						_stopTime = 1.0f;
                    }
					else
                    {
						_stopTime = -1;
                    }
                }
            }

            public float stopTime
            {
                get
                {
					return _stopTime;
                }
                set
                {
					_stopTime = value;
                }
            }
			/// <summary>
			/// The curve starts at the current position, and a stopTime below 1 ends partway; 0.5
			/// ends once t reaches one half.
			/// </summary>
			public void SetBezier(Vector2 p1, Vector2 p2, float stopTime = 1.0f, float timeScale = 1.0f)
			{
				_timeScale = timeScale;
                _stopTime = stopTime;

                _bezier2 = SBezierUtils.CreateBezier2(_locomotion.targetTrans.position, p1, p2);
			}

			public override bool Action ()
			{
				// Before SetBezier is called the curve is null and the action ends at once.
				if (_bezier2 != null)
				{
					var d = _bezier2.GetNextPoint (Time.fixedDeltaTime*_timeScale);
					// Places the object at the curve point through SetPosition instead of moving
					// by a delta; timeScale scales the time passed to GetNextPoint.
					_locomotion.SetPosition (d);

					if (_stopTime >=0  && _bezier2.GetT () >= _stopTime)
						{
						return true;
						}
					return false;
				}
				else
				{
					return true;
				}
			}
		}

        
		public class MoveBezier3 : Locomotion2DBase.Locomotion2DAction
		{
			SBezier3Info _bezier3;
			float _timeScale;
			float _stopTime;
			public bool stopWhenFinalPoint
            {
                set
                {
					if (value)
                    {
						_stopTime = 1.0f;
                    }
					else
                    {
						_stopTime = -1;
                    }
                }
            }

			public float stopTime
            {
                get
                {
					return _stopTime;
                }
                set
                {
					_stopTime = value;
                }
            }
			/// <summary>
			/// Same stop and timeScale rules as MoveBezier2, with a cubic curve built from the
			/// current position, p1, p2 and p3.
			/// </summary>
			public void SetBezier(Vector2 p1, Vector2 p2, Vector2 p3, float stopTime= 1.0f,  float timeScale = 1.0f)
			{
				_timeScale = timeScale;
				_stopTime = stopTime;
				_bezier3 = SBezierUtils.CreateBezier3(_locomotion.targetTrans.position, p1, p2, p3);

			}

			public override bool Action ()
			{
				if (_bezier3 != null)
				{
					var d = _bezier3.GetNextPoint (Time.fixedDeltaTime*_timeScale);
					_locomotion.SetPosition (d);

					if (_stopTime >=0  && _bezier3.GetT () >= _stopTime)
					{
						return true;
					}
					return false;
				}
				else
				{
					return true;
				}
			}
		}

		public class MoveToYDirect : Locomotion2DBase.Locomotion2DAction
		{
			private float _veloY;

			private float _targetY;
			private bool _stopGravity;

			/// <summary>
			/// Returns true when the target is below; only the upward branch stores stopGravity and
			/// zeroes gravityScale, and a downward move leaves both untouched.
			/// </summary>
			public bool SetTarget(float posY, float veloY, bool stopGravity = true)
			{
				_veloY = Mathf.Abs(veloY);
				_targetY = posY;

				if (_targetY - _locomotion.targetTrans.position.y < 0)
				{
					_veloY = -_veloY;
					return true;
				}
				else
				{
					_stopGravity = stopGravity;
					if (_stopGravity)
					{
						_locomotion.gravityScale = 0;//关闭重力
					}
					return false;
				}
			}

			public override bool Action ()
			{
				// Ends on the first step past targetY, as MoveToXDirect does along x.
				if(_veloY > 0)
				{
					if (_locomotion.targetTrans.position.y > _targetY)
                    {
						// Restores gravity at arrival; Exit does it too when the move is removed
						// before arriving.
						if (_stopGravity)
						{
							_locomotion.gravityScale = 1;
						}

						return true;
					}
				}
				else
				{
					if(_locomotion.targetTrans.position.y < _targetY)
                    {
						if(_stopGravity)
						{
							_locomotion.gravityScale = 1;
						}

						return true;
					} 
				}

				_locomotion.Move(new Vector2(0, _veloY)*Time.fixedDeltaTime);

				return false;
			}

			public override void Exit ()
			{
				if (_stopGravity)
				{
					_locomotion.gravityScale = 1;
				}
			}
		}

		public class MoveToDirect : Locomotion2DBase.Locomotion2DAction
		{
			STimer _timerForStop = new STimer();
			private Vector2 _targetPos;
			private Vector2 _tempVelo;
			private bool _stopGravity;

			/// <summary>
			/// Velocity is the unit direction times velo, and the timer runs for distance / |velo|;
			/// from (0,0) to (3,4) at 10 this gives velocity (6,8) for 0.5 s. The method always
			/// returns false.
			/// </summary>
			public bool SetTarget(Vector2 targetPos, float velo, bool stopGravity = true)
			{
				_targetPos = targetPos;
				Vector2 deltaVelo = targetPos - (Vector2)_locomotion.targetTrans.position;
				float mag = deltaVelo.magnitude;
				// Division by zero when already at targetPos gives NaN velocity, which is never
				// used: the zero travel time below ends the move on its first update.
				_tempVelo = deltaVelo/mag * velo;

				_stopGravity = stopGravity;
				if (_stopGravity)
				{
					_locomotion.gravityScale = 0;//关闭重力
				}

				float time = mag / Mathf.Abs (velo);

				_timerForStop.Restart (time);

				return false;
			}

			public override bool Action ()
			{
				// Ends on elapsed time, not position, so the final point can differ from targetPos
				// by up to one step.
				if (_timerForStop.overTime) {
					return true;
				}

				_locomotion.Move(_tempVelo*Time.fixedDeltaTime);

				return false;
			}

			public override void Exit ()
			{
				if (_stopGravity)
				{
					_locomotion.gravityScale = 1;
				}
			}
		}

	}
}
