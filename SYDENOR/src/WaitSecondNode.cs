/*
 * Node that finishes on the first update where its STimer reports OverTime, after waiting the
 * interval set by SetWaitSecond.
 */
using UnityEngine;


namespace SYDENOR
{
    public class WaitSecondNode : BaseNode
    {
        private STimer _timerForEnd = new STimer(0.0f);

        float _waitSecond;

        public void SetWaitSecond(float time)
        {
            _waitSecond = time;
            _timerForEnd.interval = _waitSecond;
        }

        public override void OnReset()
        {
            _timerForEnd.interval = _waitSecond;
            _timerForEnd.Restart(-1);
        }

        public override void OnNodeInit()
        {
            // Restarting here as well as in OnReset means the timer is restarted when the node
            // first runs, not only when it was added or reset.
            _timerForEnd.interval = _waitSecond;
            _timerForEnd.Restart(-1);
        }

        public override bool OnNodeUpdate()
        {
            if (_timerForEnd.OverTime())
            {
                return true;
            }

            return false;
        }
    }

}
