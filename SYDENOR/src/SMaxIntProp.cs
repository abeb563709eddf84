/*
 * Integer current/maximum pair with the same clamping as SMaxFloatProp but with no change
 * callback, no forced cost and no Serializable mark. Both values start at 0 until Setup is called.
 */
using UnityEngine;

namespace SYDENOR
{
    public class SMaxIntProp
    {
        private int _currValue;
        private int _maxValue;

        /// <summary>
        /// Uses exact equality, so a current value placed above max by Setup does not count as
        /// full.
        /// </summary>
        public bool IsMaxValue()
        {
            return _currValue == _maxValue;
        }

        // 數值初始化
        public void SetZero()
        {
            _currValue = 0;
        }

        // 最大數值
        public int SetMaxValue()
        {
            _currValue = _maxValue;
            return _currValue;
        }

        /// <summary>
        /// Current is not checked against the maximum here.
        /// </summary>
        public void Setup(int maxValue, int currValue = 0)
        { //設定總量
            _maxValue = maxValue;
            _currValue = currValue;
        }

        public int SubValue(int value)
        { //減少數值
            _currValue -= value;
            _currValue = Mathf.Clamp(_currValue, 0, _maxValue);
            return _currValue;
        }

        public int AddValue(int value)
        {
            // Mathf.Clamp's int overload keeps the result within 0..max.
            _currValue += value;
            _currValue = Mathf.Clamp(_currValue, 0, _maxValue);

            return _currValue;
        }

        // 設定數值
        public void SetValue(int value)
        {
            // Only the upper bound is applied; negatives are stored as is.
            _currValue = value;
            if (_currValue > _maxValue)
            {
                _currValue = _maxValue;
            }
        }

        /// <summary>
        /// Check能否扣除要求值
        /// </summary>
        /// <returns>Check是否可以扣除</returns>
        public bool CheckCostValue(int value)
        {
            return _currValue >= value;
        }

        /// <summary>
        /// 扣除指定值
        /// </summary>
        /// <param name="value">扣除值</param>
        /// <returns>是否扣除成功</returns>
        public bool CostValue(int value)
        {
            // There is no upper check, so a negative value can raise current beyond max: current
            // 8, max 10, CostValue(-5) leaves 13.
            int diff = _currValue - value;
            if (diff >= 0)
            {
                _currValue = diff;
                return true;
            }
            return false;
        }

        public float valueRate
        {
            get {
                if (_maxValue == 0)
                    return 0.0f;

                // The cast is needed; integer division would give 0 for any value below max.
                return (float)_currValue / _maxValue;
            }
        }

        public int currValue
        {
            get {
                return _currValue;
            }
        }

        public int maxValue
        {
            get {
                return _maxValue;
            }
        }
    }

}
