using System;
using UnityEngine;

namespace SYDENOR
{
    public class SRandTimer
    {
        private bool _pauseFlag = false;
        /// <summary>
        /// Resuming measures from now, so the paused span does not count as elapsed.
        /// </summary>
        public bool pause
        {
            get
            {
                return _pauseFlag;
            }
            set
            {
                if (_pauseFlag && !value)
                {
                    _prevTime = Time.unscaledTime;
                }
                _pauseFlag = value;
            }
        }
        private float _interval = -1;
        private float _start = 0;
        private float _end = 0;
        protected float _prevTime = -1;

        private float currentTime = 0;

        public SRandTimer()
        {
        }

        /// <summary>
        /// Interval stays -1 here so the first OverTime call draws it from [start, end].
        /// </summary>
        public SRandTimer(float start, float end)
        {
            _start = start;
            _end = end;
            _interval = -1;
        }

        public void Restart()
        {
            // Restart resets only the elapsed time; the drawn interval is kept until it elapses or
            // a range setter runs.
            currentTime = 0;
            _prevTime = Time.unscaledTime;
        }

        public void SetIntervalRangeMinMax(float start, float end)
        {
            _start = start;
            _end = end;
            _interval = -1;
        }

        public void SetIntervalRange(float center, float delta)
        {
            _start = center - delta;
            _end = center + delta;
            _interval = -1;
        }

        public bool OverTime()
        {
            if (_pauseFlag)
            {
                return false;
            }
            // A negative interval marks "not drawn yet", so a range change takes effect on the
            // next check.
            if (_interval < 0)
            {
                _interval = UnityEngine.Random.Range(_start, _end);
            }
            float deltaTime = DeltaTime();
            currentTime += deltaTime;
            if (currentTime > _interval)
            {
                currentTime = 0;
                // A new interval is drawn on every fire, so consecutive waits differ.
                _interval = UnityEngine.Random.Range(_start, _end);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Measures Time.unscaledTime since the last call and scales it by timeScale; with no Restart,
        /// _prevTime is -1 and the first delta is Time.unscaledTime + 1.
        /// </summary>
        public virtual float DeltaTime()
        {
            var current = Time.unscaledTime;
            var delta = current - _prevTime;
            // A gap over 1000 seconds is logged and replaced by one frame's deltaTime, and
            // measuring goes on from now.
            if (delta > 1000)
            {
                SLog.Error("STimer", "delta is too big (delta = " + delta + ")");
                this._prevTime = current;
                return Time.deltaTime;
            }
            this._prevTime = current;
            return delta * Time.timeScale;
        }

    }
}
