/*
 * Measures wall-clock time since Start in DateTime ticks. EndMS divides by 10,000 ticks per
 * millisecond, so 25,000 ticks gives 2.5.
 */
using System;

namespace SYDENOR
{
    public class STimeRecorder
    {
        private long _startTime;

        public void Start()
        {
            _startTime = DateTime.Now.Ticks;
        }

        public long End()
        {
            return DateTime.Now.Ticks - _startTime;
        }

        public float EndMS()
        {
            return (DateTime.Now.Ticks - _startTime) / (float)TimeSpan.TicksPerMillisecond;
        }
    }
}
