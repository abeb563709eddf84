/*
 * Tracks how much attention this detector pays to nearby targets and steps through None,
 * Searching, Found and Losting based on those values. ActiveDetect gathers candidates from
 * FindDetectorTargets, which subclasses supply, and switches Update on. Each candidate's owner
 * becomes a FocusTarget whose focus value rises while in range and falls otherwise.
 * step_updateFocusTargets, gated by its own timer, adjusts the values, drops drained entries,
 * advances the state and picks the current target. Every entry is mirrored by this detector's
 * presence in the owner's detect list, so removal clears both.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SYDENOR
{
    public class SearchDetect : MonoBehaviour
    {
        #region 内部属性
        //SearchDetect 不支持代码手动设置state
        SearchDetectState _currState;
        /// <summary>
        /// The entry chosen in Found. It is cleared in None and when entering Losting, and exposed
        /// as a Transform through currTarget.
        /// </summary>
        FocusTarget _currTarget;

        /// <summary>
        /// True while Update runs the search. ActiveDetect sets it, and the None state clears it
        /// when the list empties; after that, ActiveDetect must be called again.
        /// </summary>
        bool _activeFlag;
        /// <summary>
        /// Makes the Found state pick a new target by weight on its next pass. It is set by the
        /// change timer or by RequireChangeTarget.
        /// </summary>
        bool _requireChangeTargetFlag;
        #endregion

        #region 配置信息
        /// <summary>
        /// Divisor for every focus gain and loss; for example, a _lostingRate of 1 lowers a value
        /// by 0.2 per update.
        /// </summary>
        private const int ValueUpdateStep = 5;
        public SearchDetectFields _detectFields;
        [SerializeField] Detector[] _checkArray;
        /// <summary>
        /// Invoked on entering Searching, Found or Losting. Falling back to None happens without a
        /// call.
        /// </summary>
        public Action<SearchDetectState> _stateChangeCallback;
        #endregion

        #region public

        /// <summary>
        /// SCENE_DEV
        /// </summary>
        public SearchDetectState currState => _currState;
        /// <summary>
        /// Resolves the owner's transform on every read, or null when no target is chosen.
        /// </summary>
        public Transform currTarget => _currTarget != null ? _currTarget._target.GetTransform() : null;
        #endregion

        /// <summary>
        /// Focus entries, at most _maxFocusTarget of them, each for a distinct bound transform.
        /// </summary>
        List<FocusTarget> _list = new List<FocusTarget>();
        STimer _timerForRefind = new STimer();
        /// <summary>
        /// Gates step_updateFocusTargets, so focus values move only when this timer reports elapsed
        /// rather than every frame.
        /// </summary>
        STimer _timerForFocusValue = new STimer(0.2f);

        STimer _timerForLosting = new STimer();
        STimer _timerForChangeTarget = new STimer();



        /// <summary>
        /// SCENE_DEV EXPORTED
        /// 动态设置探测器（用于动态召唤的守卫）
        /// </summary>
        public void SetDetectors(Detector[] detectors)
        {
            _checkArray = detectors;
        }

        /// <summary>
        /// Focus an owner gains per update from one of its targets, before division by
        /// ValueUpdateStep. Subclasses may override it to scale the gain.
        /// </summary>
        protected virtual float GetTargetDeltaValue(SearchTarget t)
        {
            return t._value;
        }


        /// <summary>
        /// Fills list with the candidates one detector sees. The base adds none, so a subclass must
        /// override it for anything to be found.
        /// </summary>
        protected virtual void FindDetectorTargets(Detector detector, Transform user, List<SearchTarget> list)
        {
        }

        /// <summary>
        /// SCENE_DEV
        /// 暂时给到刺客使用，刺客不允许被发现（入侵警报）
        /// </summary>
        public bool checkTargetInFocus(SearchTarget target)
        {
            // Matches by owner transform, so any SearchTarget of a focused owner counts as in
            // focus.
            for (int i = 0; i < _list.Count; i++)
            {
                if (target.user.GetTransform() == _list[i]._target.GetTransform())
                {
                    return true;
                }
            }
            return false;
        }
        private bool containsTarget(Transform target)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i]._bindTrans == target)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Orders by priority. The float difference is cast to int, so values less than 1 apart
        /// compare equal.
        /// </summary>
        int _sort_func(SearchTarget a, SearchTarget b)
        {
            return (int)(a._prioprity - b._prioprity);
        }

        /// <summary>
        /// Scratch lists shared by all instances; each use clears them first and finishes within
        /// one call.
        /// </summary>
        private static List<FocusTarget> _tempFoundList = new List<FocusTarget>();
        private static List<SearchTarget> _tempTargets = new List<SearchTarget>();
        /// <summary>
        /// Returns true when any detector produced a candidate, even if none was added;
        /// ActiveDetect relies on this to switch on.
        /// </summary>
        private bool step_findTargets()
        {
            _tempTargets.Clear();
            for (int i = 0; i < _checkArray.Length; i++)
            {
                FindDetectorTargets(_checkArray[i], transform, _tempTargets);
            }

            if (_tempTargets.Count == 0)
            {
                return false;
            }
            for (int ii = 0; ii < _tempTargets.Count; ii++)
            {
                addFocusTarget(_tempTargets[ii]);
            }
            return true;
        }

        /// <summary>
        /// The cap and duplicate checks run first. checkDetect runs last because it also adds this
        /// detector to the owner's detect list, which should happen only when an entry is created.
        /// The result is true only when the list is already full, and step_findTargets ignores it.
        /// </summary>
        private bool addFocusTarget(SearchTarget target)
        {
            if (_list.Count >= _detectFields._maxFocusTarget)
            {
                return true;
            }


            if (containsTarget(target.user.GetTransform()))
            {
                return false;
            }
            if (!target.checkDetect(this))
            {
                return false;
            }


            FocusTarget focusTarget = new FocusTarget();
            focusTarget._target = target.user;
            // Starts at zero. Unless the next update adds focus, the value clamps to 0 and the
            // entry is removed as fully lost.
            focusTarget._focusValue = 0;
            focusTarget._bindTrans = focusTarget._target.GetTransform();

            _list.Add(focusTarget);


            return false;
        }

        /// <summary>
        /// Only unregisters this detector from the owner's detect list; callers remove the entry
        /// from _list themselves.
        /// </summary>
        public void removeFocusTarget(FocusTarget target)
        {
            target._target.GetDetectList().Remove(this);
        }


        /// <summary>
        /// Walks the owner's targets from last to first and prunes destroyed ones. The first target
        /// that has a detector of the same source type decides the result; targets without such a
        /// detector are passed over.
        /// </summary>
        private bool checkRange(SearchTargetUser targetUser)
        {
            for (int i = targetUser.GetTargetCount() - 1; i >= 0; i--)
            {
                var t = targetUser.GetTarget(i);
                if (t == null)
                {
                    targetUser.GetTargetList().RemoveAt(i);
                }
                else
                {
                    for (int ii = 0; ii < _checkArray.Length; ii++)
                    {
                        var detect = _checkArray[ii];
                        if (detect._type == t._sourceType)
                        {
                            return detect.checkTargetInRange(transform, t);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sums the delta of every target the owner has, whether or not that target is in range.
        /// For example, values 2 and 3 add 1 per update after division by 5.
        /// </summary>
        private float add_focusValue(SearchTargetUser targetUser)
        {
            float diff = 0;
            //第一次加分
            for (int i = targetUser.GetTargetCount() - 1; i >= 0; i--)
            {
                var delta = GetTargetDeltaValue(targetUser.GetTarget(i));
                diff += delta;
            }

            return diff;
        }
        public void step_updateFocusTargets()
        {
            // Entries are visited from the end, so RemoveAt doesn't shift the entries still to be
            // visited.
            if (_timerForFocusValue.OverTime())
            {
                _tempFoundList.Clear();
                for (int i = _list.Count - 1; i >= 0; i--)
                {
                    FocusTarget target = _list[i];
                    // The bound transform was destroyed, so the entry is dropped without touching
                    // the owner's detect list.
                    if (target._bindTrans == null)
                    {
                        _list.RemoveAt(i);
                        continue;
                    }

                    if (checkRange(target._target))
                    {
                        var diff = add_focusValue(target._target) / ValueUpdateStep;
                        target._focusValue += diff;
                    }
                    else
                    {
                        target._focusValue -= _detectFields._lostingRate / ValueUpdateStep;
                    }

                    // 限制
                    if (_detectFields._maxFocusValue > 0)
                    {
                        // The cap is _maxFocusValue when it is positive, otherwise _foundLimit;
                        // with a limit of 10, a value of 12 becomes 10.
                        target._focusValue = Mathf.Clamp(target._focusValue, 0, _detectFields._maxFocusValue);
                    }
                    else
                    {
                        target._focusValue = Mathf.Clamp(target._focusValue, 0, _detectFields._foundLimit);
                    }
                    //完全丢失
                    if (target._focusValue <= 0)
                    {
                        // A drained entry leaves both the owner's detect list and _list.
                        removeFocusTarget(target);
                        _list.RemoveAt(i);
                        continue;
                    }

                    //检测发现目标选择
                    if (target._focusValue >= _detectFields._foundLimit)
                    {
                        // Gathered for the Searching check; the Found case rebuilds this list
                        // using its own threshold.
                        _tempFoundList.Add(target);
                    }


                }

                int count = _list.Count;
                switch (_currState)
                {
                    // Any entry above _searchingLimit moves the state to Searching, and an empty
                    // list switches the detector off.
                    case SearchDetectState.None:
                        // 发现新的目标
                        _currTarget = null;
                        if (count == 0)
                        {
                            _currState = SearchDetectState.None;
                            _activeFlag = false;
                            return;
                        }
                        for (int i = 0; i < count; i++)
                        {
                            if (_list[i]._focusValue > _detectFields._searchingLimit)
                            {
                                _currState = SearchDetectState.Searching;
                                _stateChangeCallback?.Invoke(_currState);
                            }
                        }
                        break;
                    case SearchDetectState.Searching:
                        // Returns early, so the None case runs only on a later update.
                        if (count == 0)
                        {
                            _currState = SearchDetectState.None;
                            return;
                        }
                        // 确认目标
                        if (_tempFoundList.Count > 0)
                        {
                            _currState = SearchDetectState.Found;
                            _stateChangeCallback?.Invoke(_currState);
                            // A positive _changeTargetTime starts the timed switch window when the
                            // target is confirmed.
                            if (_detectFields._changeTargetTime > 0)
                            {
                                _timerForChangeTarget.Restart(_detectFields._changeTargetTime);
                                _requireChangeTargetFlag = false;
                            }
                        }
                        break;
                    case SearchDetectState.Found:
                        {
                            bool allLost = true;

                            // 如果全部关注值低于lost值 进入losting，并且取消目标

                            _tempFoundList.Clear();
                            // Rebuilt with entries above _lostLimit, in reverse list order, as the
                            // pool the target is picked from.
                            for (int i = count - 1; i >= 0; i--)
                            {
                                if (_list[i]._focusValue > _detectFields._lostLimit)
                                {
                                    allLost = false;
                                    _tempFoundList.Add(_list[i]);
                                }
                            }

                            if (allLost)
                            {
                                _currState = SearchDetectState.Losting;
                                // The lock time holds the detector in Losting before it returns to
                                // None.
                                _timerForLosting.Restart(_detectFields._lostingLockTime);
                                _currTarget = null;
                                _stateChangeCallback?.Invoke(_currState);
                            }
                            else
                            {
                                // Random.value lies in [0,1], so a _changeTargetRate of 1 always
                                // requests a switch once the timer has elapsed, and 0.25 does so
                                // about a quarter of the time.
                                if (_detectFields._changeTargetTime > 0 && _timerForChangeTarget.overTime && UnityEngine.Random.value <= _detectFields._changeTargetRate)
                                {
                                    _requireChangeTargetFlag = true;
                                }


                                // A current target that has left the list, drained or destroyed,
                                // is replaced like a missing one.
                                FocusTarget maxCareTarget = _currTarget;
                                if (_requireChangeTargetFlag || maxCareTarget == null || !_list.Contains(maxCareTarget))
                                {
                                    _requireChangeTargetFlag = false;
                                    maxCareTarget = SelectRandomTarget(_tempFoundList);
                                }
                                // The first candidate whose owner priority is strictly higher than
                                // the chosen one replaces it and ends the scan. The result is
                                // therefore not necessarily the highest-priority entry.
                                for (int i = 0; i < _tempFoundList.Count; i++)
                                {
                                    if (_tempFoundList[i]._target.GetPriority() > maxCareTarget._target.GetPriority())
                                    {
                                        maxCareTarget = _tempFoundList[i];
                                        break;
                                    }
                                }

                                _currTarget = maxCareTarget;
                            }
                        }
                        break;
                    case SearchDetectState.Losting:
                        // Focus values keep updating during Losting, but no target is chosen until
                        // the state returns to None and climbs again.
                        if (_timerForLosting.OverTime())
                        {
                            _currState = SearchDetectState.None;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private static List<float> weights = new List<float>();
        /// <summary>
        /// Picks an entry using the index SUtils.RandomSelectByWeight returns for the owner
        /// weights, kept in list order. It is called only with a non-empty pool from Found.
        /// </summary>
        private FocusTarget SelectRandomTarget(List<FocusTarget> targets)
        {
            weights.Clear();
            for (int i = 0; i < targets.Count; i++)
            {
                weights.Add(targets[i]._target.GetWeight());
            }
            int finalTargetI = SUtils.RandomSelectByWeight(weights);
            return targets[finalTargetI];
        }

        /// <summary>
        /// SCENE_DEV
        /// </summary>
        public string getString()
        {
            // Debug text: the active flag, the state, the target name, then one line per focus
            // entry.
            StringBuilder b = new StringBuilder();
            b.Append("isActive : ").Append(_activeFlag).Append('\n');
            b.Append("state : ").Append(_currState).Append('\n');
            b.Append("target : ").Append(_currTarget == null ? "none" : _currTarget._target.GetTransform().name).Append('\n');
            for (int i = 0; i < _list.Count; i++)
            {
                b.Append(_list[i].ToString()).Append('\n');
            }
            return b.ToString();
        }

        private void Update()
        {
            if (_activeFlag)
            {
                // 刷新识别目标
                if (_timerForRefind.OverTime())
                {
                    step_findTargets();
                }
                // 刷新已检测到目标的关注值 
                step_updateFocusTargets();
            }
        }

        private void OnDisable()
        {
            // Unregisters from every owner so no detect list keeps a disabled detector;
            // _activeFlag and the state are left as they were.
            for (int i = 0; i < _list.Count; i++)
            {
                FocusTarget target = _list[i];
                removeFocusTarget(target);
            }
            _list.Clear();
        }


        /// <summary>
        /// 激活探测器，找到已经有范围内的目标因子
        /// </summary>
        public void ActiveDetect()
        {
            // Does nothing when already active. If no detector yields a candidate, the detector
            // stays inactive and the call can be retried.
            if (!_activeFlag)
            {
                if (step_findTargets())
                {
                    _activeFlag = true;
                    _timerForRefind.Restart(_detectFields._refindTargetTime);
                }
            }
        }

        /// <summary>
        /// 请求目标切换
        /// _detectFields._changeTargetTime 为0;
        /// </summary>
        public void RequireChangeTarget()
        {
            // Honoured only when timed switching is off; the flag is consumed on the next Found
            // update.
            if (_detectFields._changeTargetTime > 0)
            {
                return;
            }

            _requireChangeTargetFlag = true;
        }


        /// <summary>
        /// SCENE_DEV 给维生装置用的
        /// </summary>
        public Transform FindPlayers()
        {
            // ActiveDetect doesn't advance the state, so the result reflects the last update. The
            // returned transform is the first SearchTarget under the current owner.
            ActiveDetect();
            if (currTarget == null)
            {
                return null;
            }
            return currTarget.GetComponentInChildren<SearchTarget>().transform;
        }

        public class FocusTarget
        {
            /// <summary>
            /// 点对点检测，每个支持该接口的物体适配
            /// </summary>
            public SearchTargetUser _target;
            /// <summary>
            /// Cached at creation so a destroyed owner shows up through Unity's null check without
            /// going through _target.
            /// </summary>
            public Transform _bindTrans;
            public float _focusValue;

            public override string ToString()
            {
                if (_bindTrans == null)
                {
                    return "";
                }
                return _target.GetTransform().name + " : " + _focusValue;
            }
        }
        [Serializable]
        public class Detector
        {
            public SearchSourceType _type;
            public int _priority;
            public float _radius;
            public float _view;
            public bool _raycast;

            /// <summary>
            /// Only the radii are read. A target is in range when the centre distance is below the
            /// detector radius plus the target radius; with 5 plus 1, a distance of 5.9 is accepted
            /// and 6 is rejected.
            /// </summary>
            public bool checkTargetInRange(Transform trans, SearchTarget target)
            {
                float maxRadius = _radius + target.radius;
                if ((target.transform.position - trans.position).magnitude < maxRadius)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Copies all five fields by value.
            /// </summary>
            public void SetFrom(Detector detect)
            {
                _type = detect._type;
                _priority = detect._priority;
                _radius = detect._radius;
                _view = detect._view;
                _raycast = detect._raycast;
            }
        }
    }
    /// <summary>
    /// Thresholds compared against focus values. Above _searchingLimit enters Searching, reaching
    /// _foundLimit enters Found, and all entries at or below _lostLimit enter Losting.
    /// </summary>
    [Serializable]
    public class SearchDetectFields
    {

        /// <summary>
        /// 疑似可发现，阀值以下不会改变状态
        /// 对于的状态： Searching
        /// </summary>
        public float _searchingLimit;
        /// <summary>
        /// 确定目标需要的关注阀值
        /// </summary>
        [Tooltip("确定目标需要的关注阀值")]
        public float _foundLimit;
        /// <summary>
        /// 可发现，阀值以下会退回 Searching
        /// </summary>
        public float _lostLimit;
        /// <summary>
        /// 强制丢失目标，不再关注 Lostting
        /// </summary>
        public float _lostingLockTime;
        /// <summary>
        /// 最大关注值 -1按照_foundLimit限制，否则按照该配置限制
        /// </summary>
        [Tooltip("最大关注值 -1按照_foundLimit限制，否则按照该配置限制")]
        public float _maxFocusValue = -1;

        // 该参数会收到 focusTarget的父流程影响
        public int _maxFocusTarget = 3;
        /// <summary>
        /// Passed to the refind timer when ActiveDetect switches the detector on.
        /// </summary>
        public float _refindTargetTime = 1;

        /// <summary>
        /// Subtracted per update, divided by ValueUpdateStep, while a target is out of range.
        /// </summary>
        public float _lostingRate = 1;

        /// <summary>
        /// Chance, from 0 to 1, that an elapsed change timer triggers a switch.
        /// </summary>
        public float _changeTargetRate = 1;
        /// <summary>
        /// 大于0自动切换；或者changeTargetTime设置为0 手动请求对象切换判断
        /// </summary>
        [Header("大于0自动切换；或者changeTargetTime设置为0 手动请求对象切换判断")]
        public float _changeTargetTime = -1;

        /// <summary>
        /// 短时间确认目标锁定时间
        /// </summary>
        public float _foundLockTime;


        /// <summary>
        /// Copies eight fields; _maxFocusValue, _changeTargetRate and _changeTargetTime keep this
        /// instance's values.
        /// </summary>
        public void SetFrom(SearchDetectFields other)
        {
            _maxFocusTarget = other._maxFocusTarget;
            _searchingLimit = other._searchingLimit;
            _foundLimit = other._foundLimit;
            _lostLimit = other._lostLimit;
            _lostingRate = other._lostingRate;
            _lostingLockTime = other._lostingLockTime;
            _foundLockTime = other._foundLockTime;
            _refindTargetTime = other._refindTargetTime;
        }
    }
}
