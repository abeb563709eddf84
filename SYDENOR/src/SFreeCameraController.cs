/*
 * Flies the attached object as a free camera. Each Update records which arrow keys are held, turns
 * mouse movement into yaw and clamped pitch, and moves along the camera's own forward and right
 * axes, plus world up and down for O and P. It uses unscaled delta time, so it keeps working while
 * Time.timeScale is zero. A mouse click toggles mouse-look, which also locks and hides the cursor.
 * PageUp and PageDown ramp a base speed that Shift or Ctrl then multiply for the current frame.
 */
using UnityEngine;

namespace SYDENOR
{
	//=======================================
	/// <summary>
	/// 自由摄像机控制器
	/// 
	/// speed_fast 加速
	/// speed_slow 减速
	/// 鼠标按键 切换视角
	/// 鼠标 摄像机旋转
	/// 方向键 摄像机移动
	/// PageUp/PageDown 加速/减速
	/// Shift 快速移动
	/// Ctrl 慢速移动
	/// O/P 上下移动
	/// </summary>
	public class SFreeCameraController : MonoBehaviour
	{
		/// <summary>
		/// Degrees turned per second for each unit of mouse axis input.
		/// </summary>
		public float cameraSensitivity = 90;
		/// <summary>
		/// This is also the upper limit for speed_fast, and Start begins at 60% of it: 8 gives a
		/// starting base speed of 4.8.
		/// </summary>
		public float speedNormal = 8;

		/// <summary>
		/// These multipliers apply only while the key is held: with a base of 4.8, Ctrl gives 1.2
		/// and Shift gives 14.4.
		/// </summary>
		public float speedFactorSlow = 0.25f;
		public float speedFactorFast = 3;
		/// <summary>
		/// World units per second for O and P; Shift and Ctrl do not scale this.
		/// </summary>
		public float speedClimb = 4;

		bool m_UseMouseView = true;
		bool useMouseView
		{
			get
			{
				return m_UseMouseView;
			}
			set
			{
				m_UseMouseView = value;
				// Mouse-look locks and hides the cursor, and leaving it frees and shows the cursor
				// again.
				Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None;
				Cursor.visible = !value;
			}
		}

		float rotationH = 0;
		float rotationV = 0;
		float _currSpeed;

		/// <summary>
		/// The base speed changes by this many units per second while PageUp or PageDown is held.
		/// At 3, going from 4.8 to the cap of 8 takes about 1.07 seconds.
		/// </summary>
		public float _speedRate = 3;

		bool _up;
		bool _down;
		bool _left;
		bool _right;

		public void speed_fast()
        {
			var dt = Time.unscaledDeltaTime;
            _currSpeed += _speedRate * dt;
			if (_currSpeed > speedNormal)
            {
				_currSpeed = speedNormal;
            }
        }

		public void speed_slow()
        {
			var dt = Time.unscaledDeltaTime;
			_currSpeed -= _speedRate * dt;
			if (_currSpeed < 0)
            {
				_currSpeed = 0;
            }
        }

		// Use this for initialization
		void Start()
		{
			_currSpeed = speedNormal * 0.6f;
			useMouseView = true;

			Vector3 rot = transform.rotation.eulerAngles;
			rotationH = rot.y;
			rotationV = rot.x;

			// eulerAngles gives pitch in the range [0, 360), so looking up 30° reads as 330.
			// Mapping that to -30 lets the ±90 clamp in Update work on it.
			if (rotationV > 180.0f)
			{
				rotationV -= 360.0f;
			}
		}

        // Update is called once per frame
        void Update()
        {
            #region key press
            // DownArrow sets _up, which the code below turns into backward motion; UpArrow sets
            // _down, which moves forward.
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                _up = true;
            }
            if (Input.GetKeyUp(KeyCode.DownArrow))
            {
                _up = false;
            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                _down = true;
            }
            if (Input.GetKeyUp(KeyCode.UpArrow))
            {
                _down = false;
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                _left = true;
            }
            if (Input.GetKeyUp(KeyCode.LeftArrow))
            {
                _left = false;
            }

            

            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                _right = true;
            }
            if (Input.GetKeyUp(KeyCode.RightArrow))
            {
                _right = false;
            }
            #endregion

            float deltaTime = Time.unscaledDeltaTime;


            if (useMouseView)
            {
                rotationH += Input.GetAxis("Mouse X") * cameraSensitivity * deltaTime;
                rotationV -= Input.GetAxis("Mouse Y") * cameraSensitivity * deltaTime;
            }

            if (Input.GetKey(KeyCode.PageUp))
            {
                speed_fast();
            }
            else if (Input.GetKey(KeyCode.PageDown))
            {
                speed_slow();
            }

            // Pitch is held within ±90° so the view cannot flip over the top.
            rotationV = Mathf.Clamp(rotationV, -90, 90);

            // The rotation is rebuilt each frame from yaw about world up followed by pitch about
            // the local right axis, so roll is always zero.
            transform.rotation = Quaternion.AngleAxis(rotationH, Vector3.up);
            transform.rotation *= Quaternion.AngleAxis(rotationV, Vector3.right);

            var currSpeed = _currSpeed;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                currSpeed *= speedFactorFast;
            }
            else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                currSpeed *= speedFactorSlow;
            }

            float xsign = 0;
            float zsign = 0;
            // When opposite keys are both held, the later assignment wins: holding both arrows
            // moves forward (xsign = 1), and holding left and right moves right.
            if (_up) xsign = -1f;
            if (_down) xsign = 1f;
            if (_left) zsign = -1f;
            if (_right) zsign = 1f;
            // transform.forward includes pitch, so moving forward while looking down also lowers
            // the camera.
            transform.position += transform.forward * currSpeed * xsign * deltaTime;
            transform.position += transform.right * currSpeed * zsign * deltaTime;

            if (Input.GetKey(KeyCode.O))
            {
                transform.position += Vector3.up * speedClimb * deltaTime;
            }

            if (Input.GetKey(KeyCode.P))
            {
                transform.position += Vector3.down * speedClimb * deltaTime;
            }

            // Pressing any of the three mouse buttons toggles mouse-look.
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
            {
                useMouseView = !useMouseView;
            }
        }
    }
}
