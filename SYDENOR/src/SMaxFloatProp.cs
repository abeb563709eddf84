/*
 * Serializable current/maximum float pair, such as a gauge, with clamped add and subtract, cost
 * checks and a 0..1 ratio. Only SetValue and CostValue invoke _onValueModifyCallback, passing the
 * value before the change. The other mutators change the value without notifying.
 */
using System;
using UnityEngine;


namespace SYDENOR
{
    [Serializable]
    public class SMaxFloatProp
    {
        [SerializeField]
        private float _currValue = 0.0f;
        [SerializeField]
        private float _maxValue = 0.0f;

        public Action<float> _onValueModifyCallback;

        public SMaxFloatProp() { }

        public SMaxFloatProp(float value)
        {
            // The single-value form starts full: max and current both equal value.
            Setup(value, value);
        }

        public SMaxFloatProp(float max, float curr)
        {
            Setup(max, curr);
        }

        public override string ToString()
        {
            return (_currValue.ToString() + " / " + _maxValue.ToString());
        }

        // 數值初始化
        public void SetZero()
        {
            _currValue = 0.0f;
        }

        // 最大數值
        public float SetMaxValue()
        {
            _currValue = _maxValue;
            return _currValue;
        }

        /// <summary>
        /// Current is not clamped here, so Setup(10, 15) stores 15 above the maximum.
        /// </summary>
        public void Setup(float maxValue, float currValue = 0.0f)
        { //設定總量
            _maxValue = maxValue;
            _currValue = currValue;
        }

        public float SubValue(float value)
        { //減少數值
            _currValue -= value;
            // Clamping keeps the value within 0..max: with max 100 and current 20, SubValue(30)
            // gives 0.
            _currValue = Mathf.Clamp(_currValue, 0.0f, _maxValue);
            return _currValue;
        }

        public float AddValue(float value)
        {
            _currValue += value;
            _currValue = Mathf.Clamp(_currValue, 0.0f, _maxValue);

            return _currValue;
        }

        public float AddValue_Limit(float value, float limit_max)
        {
            // Example: max 100, limit 50, current 30; adding 40 gives 70, which is clamped to 50.
            // At or above the limit nothing changes.
            if (_currValue >= limit_max) return _currValue;

            _currValue += value;
            _currValue = Mathf.Clamp(_currValue, 0.0f, limit_max);
            _currValue = Mathf.Clamp(_currValue, 0.0f, _maxValue);

            return _currValue;
        }

        // 設定數值
        public void SetValue(float value)
        {
            float prev = _currValue;

            _currValue = value;
            // Only the upper bound is enforced, so a negative value is stored as is.
            if (_currValue > _maxValue)
            {
                _currValue = _maxValue;
            }

            if (_onValueModifyCallback != null)
                _onValueModifyCallback(prev);
        }

        /// <summary>
        /// Check能否扣除要求值
        /// </summary>
        /// <returns>Check是否可以扣除</returns>
        public bool CheckCostValue(float value)
        {
            return _currValue >= value;
        }

        /// <summary>
        /// 扣除指定值
        /// </summary>
        /// <param name="value">扣除值</param>
        /// <param name="forceCost">強制扣掉，多扣時 data = 0</param>
        /// <returns>是否扣除成功</returns>
        public bool CostValue(float value, bool forceCost = false)
        {
            float prev = _currValue;

            float diff = _currValue - value;
            // Succeeds only if the result stays within 0..max, so a negative value adds to current
            // and is refused if it would pass the maximum. For example, current 5 with
            // CostValue(8) fails.
            if (diff >= 0.0f && diff <= _maxValue)
            {
                _currValue = diff;

                if (_onValueModifyCallback != null)
                    _onValueModifyCallback(prev);

                return true;
            }

            // On failure, forceCost empties the value and fires the callback but still returns
            // false.
            if(forceCost)
            {
                // case 強制扣掉
                _currValue = 0.0f;

                if (_onValueModifyCallback != null)
                    _onValueModifyCallback(prev);
            }

            return false;
        }

        // Check是否為最大值
        public bool IsMaxValue()
        {
            return _currValue >= _maxValue;
        }

        public float valueRate
        {
            get {
                // A zero maximum yields 0 rather than dividing by zero.
                if (_maxValue == 0.0f)
                    return 0.0f;

                return _currValue / _maxValue;
            }
        }

        public float currValue
        {
            get {
                return _currValue;
            }
        }

        public float maxValue
        {
            get {
                return _maxValue;
            }
        }

        // 是否為數值為空
        public bool IsZero()
        {
            return _currValue <= 0.0f;
        }
    }
}
