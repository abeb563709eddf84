/*
 * Cooldown flag backed by an STimer: starting a cooldown sets the flag and restarts the timer. The
 * flag is cleared lazily, only when isCooling or isReady is read and the timer reports overTime. A
 * new instance starts ready.
 */
namespace SYDENOR
{
    public class CoolTimer
    {
        bool _coolFlag;
        STimer _timerCD = new STimer();

        /// <summary>
        /// 冷却值
        /// </summary>
        public CoolTimer()
        {

        }

        /// <summary>
        /// Stores coolTime as the timer interval; the parameterless constructor leaves the STimer
        /// default.
        /// </summary>
        public CoolTimer(float coolTime)
        {
            _timerCD.interval = coolTime;
        }

        /// <summary>
        /// 直接设置为可使用技能
        /// </summary>
        public void SetReady()
        {
            _coolFlag = false;
        }

        /// <summary>
        /// 开始冷却
        /// </summary>
        public void ResetCoolDown()
        {
            _coolFlag = true;
            _timerCD.Restart(-1);
        }


        /// <summary>
        /// 开始冷却
        /// </summary>
        /// <param name="time">冷却时间</param>
        public void StartCoolDown(float time = -1)
        {
            // A negative time passes -1 to Restart, just as ResetCoolDown does; any other value,
            // zero included, is passed through.
            _coolFlag = true;
            if (time < 0)
                _timerCD.Restart(-1);
            else
                _timerCD.Restart(time);
        }

        private void updateCoolDownTimer()
        {
            if (_coolFlag)
            {
                if (_timerCD.overTime)
                {
                    _coolFlag = false;
                }
            }
        }

        public bool isCooling
        {
            get
            {
                updateCoolDownTimer();
                return _coolFlag;
            }
        }

        public bool isReady
        {
            get
            {
                updateCoolDownTimer();
                return !_coolFlag;
            }
        }
    }
}
