/*
 * Counts accumulated time against an interval and reports when it is passed. Each OverTime call
 * adds the time since the previous call; once the total exceeds the interval, the count resets,
 * the call returns true, and the timer stops itself when once is set. Elapsed time comes from a
 * virtual DeltaTime, here wall-clock time scaled by timeScale, so subclasses can substitute
 * another source. Restart should precede the first OverTime, since _prevTime starts at -1 and the
 * first delta would otherwise span the whole time since startup plus one second.
 */
using System;
using UnityEngine;

namespace SYDENOR
{
    public class STimer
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
        private float _interval = 0;
        public float interval
        {
            get
            {
                return _interval;
            }
            set
            {
                _interval = value;
            }
        }

        /// <summary>
        /// How far past the interval the count is, as a fraction of the interval: negative until
        /// the interval is reached, and -1 after a reset.
        /// </summary>
        private float _timeRate = 0;

        protected float _prevTime = -1;

        private float currentTime = 0;
        private bool _once = false;
        public bool once
        {
            get
            {
                return _once;
            }
            set
            {
                _once = value;
            }
        }

        public bool _flag = false; 


        public STimer()
        {
        }

        public STimer(float interval)
        {
            this.interval = interval;
        }

        public STimer(float interval, bool once)
        {
            this.interval = interval;
            this.once = once;
        }

        public void SetRandomInterval(float start, float end)
        {
            this.interval = UnityEngine.Random.Range(start, end);
        }
        
        /// <summary>
        /// Resets the count and clears the pause, so a timer stopped by once runs again; a negative
        /// argument keeps the current interval.
        /// </summary>
        public void Restart(float interval = -1)
        {
            currentTime = 0;
            _timeRate = -1;
            _pauseFlag = false;
            if (interval >= 0)
            {
                this.interval = interval;
            }
            this._prevTime = Time.unscaledTime;
        }

        /// <summary>
        /// Reading this property advances the timer just like calling OverTime, so each read
        /// consumes time.
        /// </summary>
        public bool overTime {
            get
            {
                return OverTime();
            }
        }
        
        public bool OverTime(float scale)
        {
            if (_pauseFlag)
            {
                return false;
            }
            // scale multiplies the measured step; e.g. scale 2 counts a 0.5 s gap as 1 s.
            float deltaTime = DeltaTime() * scale;
            currentTime += deltaTime;
            float delta = currentTime - interval;
            // E.g. interval 4 and count 3 give delta -1 and _timeRate -0.25.
            _timeRate = delta / interval;
            // Strictly greater, so a count exactly equal to the interval does not fire; any
            // surplus is dropped when the count resets to zero.
            if (delta > 0)
            {
                currentTime = 0;
                _timeRate = -1;
                if (_once)
                {
                    this.Stop();
                }
                return true;
            }
            return false;
        }

        public bool OverTime()
        {
            if (_pauseFlag)
            {
                return false;
            }
            float deltaTime = DeltaTime();
            currentTime += deltaTime;
            float delta = currentTime - interval;
            _timeRate = delta / interval;
            if (delta > 0)
            {
                currentTime = 0;
                _timeRate = -1;
                if (_once)
                {
                    this.Stop();
                }
                return true;
            }
            return false;
        }

        public virtual float DeltaTime()
        {
            var current = Time.unscaledTime;
            var delta = current - _prevTime;
            // A gap over 10000 seconds is logged and replaced by one frame's deltaTime, and
            // measuring goes on from now.
            if (delta > 10000)
            {
                SLog.Error("STimer", "delta is too big (delta = " + delta + ")");
                this._prevTime = current;
                return Time.deltaTime;
            }
            this._prevTime = current;
            return delta * Time.timeScale;
        }

        /// <summary>
        /// Maps _timeRate to progress: count divided by interval while counting (3 of 4 s gives
        /// 0.75), 0 right after firing or Restart, and 1 before any OverTime or Restart, since
        /// _timeRate starts at 0.
        /// </summary>
        public float GetTimeRate()
        {
            return 1 + _timeRate;
        }

        /// <summary>
        /// Only sets the pause flag; clearing pause resumes measuring from now, and Restart also
        /// zeroes the count.
        /// </summary>
        public void Stop()
        {
            _pauseFlag = true;
        }

    }
}
