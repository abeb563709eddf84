/*
 * Turns Unity trigger-collider callbacks into a filtered message. Only the callback that matches
 * the chosen TriggerType is handled, and the other collider must pass every condition in
 * _filterConds. Each accepted hit is counted and sent as an "OnTrigger" message to the receiver
 * object, carrying the other collider's transform. A positive _triggerCount caps how many hits are
 * sent until ResetTrigger is called.
 */
using UnityEngine;

namespace SYDENOR
{
    public class STrigger : MonoBehaviour
    {
        public enum TriggerType
        {
            Enter,
            Stay,
            Exit,
        }

        [Header("触发次数 0 以下不限制")]
        public int _triggerCount;
        [Header("触发条件 ")]
        public SCatcher.CatchCond[] _filterConds;
        [Header("是否关闭")]
        public bool _triggerDisable;
        [Header("接收者")]
        public Transform _reciver;
        [Header("触发方式")]
        public TriggerType _triggerType;
        [Header("开启会进行debug输出")]
        public bool _debugOutput;
        private int _currentTriggerCount;


        public void ResetTrigger()
        {
            _currentTriggerCount = 0;
        }

        void trigger_active(Transform target)
        {
            if (_triggerDisable)
            {
                return;
            }

            // With _triggerCount 3, the fourth and later hits return here until ResetTrigger sets
            // the count back to zero; a value of 0 or less never limits.
            if (_triggerCount > 0 && _currentTriggerCount >= _triggerCount)
            {
                // max trigger count
                return;
            }

            bool match = true;


            // An empty condition array lets every collider match.
            for (int i = 0; i < _filterConds.Length; i++)
            {
                if (!_filterConds[i].CheckCond(target))
                {
                    match = false;
                    break;
                }
            }

            if (match)
            {
                // The count rises only on a match, so filtered-out colliders do not use up the
                // limit.
                _currentTriggerCount++;
                output_event(target);
            }
        }

        void output_event(Transform target)
        {
            if(_debugOutput)
            {
                SLog.Print("STrigger 事件触发 " + target);
            }
            if(_reciver != null)
            {
                // SendMessage calls OnTrigger on each component of that GameObject that defines
                // it, and by default Unity logs an error if none does.
                _reciver.gameObject.SendMessage("OnTrigger", target);
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (_triggerType == TriggerType.Enter)
            {
                trigger_active(other.transform);
            }
        }

        /// <summary>
        /// Stay fires on every physics step while the colliders overlap, so with no count limit the
        /// message repeats each step.
        /// </summary>
        void OnTriggerStay(Collider other)
        {
            if (_triggerType == TriggerType.Stay)
            {
                trigger_active(other.transform);
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (_triggerType == TriggerType.Exit)
            {
                trigger_active(other.transform);
            }
        }
    }
}
