/*
 * Runs chains of small actions, one step per Update call. ActionsHandler walks an array of
 * SAction. Each SAction calls Enter on its first tick and Execute on every tick, and it calls
 * Exit(false) and re-arms once Execute returns true, so an action may finish in the tick it
 * starts. The SActions factories build SActionCallback instances that forward Enter, Execute and
 * Exit to delegates. Cancel sends Exit(true) only to an action that has entered, while Reset
 * re-arms every action without calling Exit.
 */
using System;

namespace SYDENOR
{
    public static class SActions
    {
        public class ActionsHandler
        {
            /// <summary>
            /// Set by CreateActions; must be non-null before Update, Cancel or Reset.
            /// </summary>
            internal SAction[] _actions;

            int _currIndex;
            bool _isCompleted;
            bool _isRepeat;
            bool _isPause;

            public ActionsHandler(bool repeat)
            {
                _isRepeat = repeat;
            }

            public bool isCompleted { get { return _isCompleted; } }
            public bool isPause { get { return _isPause; } }
            public bool isRepeat { get { return _isRepeat; } }

            /// <summary>
            /// Advances at most one action per call, so the next action starts on the following
            /// call; returns false only while paused and not completed. Example with two one-tick
            /// actions and no repeat: call 1 runs the first, call 2 runs the second, and call 3
            /// marks the chain completed.
            /// </summary>
            public bool Update()
            {
                if (!_isCompleted)
                {
                    if (_isPause)
                        return false;
                    if (_currIndex >= _actions.Length)
                    {
                        // Repeat wraps to the first action and runs it in this same call, so a
                        // repeating chain never completes on its own and needs at least one
                        // action.
                        if (_isRepeat)
                        {
                            _currIndex = 0;
                        }
                        else
                        {
                            _isCompleted = true;
                            return true;
                        }
                    }

                    if (_actions[_currIndex].update())
                    {
                        _currIndex++;
                    }
                }

                return true;
            }


            /// <summary>
            /// After the last action finishes, _currIndex equals _actions.Length until the next
            /// Update; no action is in progress then, so only the chain is marked completed.
            /// </summary>
            public void Cancel()
            {
                if (!_isCompleted)
                {
                    if (_currIndex < _actions.Length)
                        _actions[_currIndex].cancel();
                    _isCompleted = true;
                }
            }

            /// <summary>
            /// Re-arms every action without calling Exit, so an action in progress gets no exit;
            /// the pause flag is left as is.
            /// </summary>
            public void Reset()
            {
                for (int i = 0; i < _actions.Length; ++i)
                {
                    _actions[i].reset();
                }
                _isCompleted = false;
                _currIndex = 0;
            }

            public void Pause()
            {
                _isPause = true;
            }

            public void Resume()
            {
                _isPause = false;
            }
        }

        public static ActionsHandler CreateActions(params SAction[] actions)
        {
            return CreateActions(false, actions);
        }

        public static ActionsHandler CreateActions(bool repeat, params SAction[] actions)
        {
            return new ActionsHandler(repeat) { _actions = actions };
        }

        /// <summary>
        /// With no execute callback Execute returns true, so Enter and Exit run in the same tick
        /// and the action lasts one Update.
        /// </summary>
        public static SAction CreateActionOnce(Action enter)
        {
            return new SActionCallback() { _enterCallback = enter };
        }

        public static SAction CreateActionWait(float sec)
        {
            SActionCallback ret = new SActionCallback();
            STimer timer = new STimer(sec);
            // The timer restarts on Enter, so the wait counts from when the action starts, and
            // again each time a repeating chain re-enters it.
            ret._enterCallback = () =>
            {
                timer.Restart(-1);
            };
            ret._executeCallback = () =>
            {
                return timer.overTime;
            };
            return ret;
        }

        public static SAction CreateActionWaitFrame(int frame)
        {
            SActionCallback ret = new SActionCallback();
            // The counter lives in the closure and is reset on each Enter, so the action can run
            // again.
            int _current_frame = 0;
            int _target_frame = frame;
            ret._enterCallback = () =>
            {
                _current_frame = _target_frame;
            };
            ret._executeCallback = () =>
            {
                // Checked before decrementing: frame 2 sees 2, 1, 0 and finishes on the third
                // Update, while frame 0 finishes on the first.
                return _current_frame-- <= 0;
            };
            return ret;
        }

        public static SAction CreateActionUpdate(Func<bool> execute)
        {
            return new SActionCallback() { _executeCallback = execute };
        }

        public static SAction CreateAction(Action enter, Func<bool> execute, Action<bool> exit = null)
        {
            return new SActionCallback() { _enterCallback = enter, _executeCallback = execute, _exitCallback = exit };
        }
    }

    public class SAction
    {
        bool _initFlag;

        public virtual void Enter()
        {
        }

        public virtual bool Execute()
        {
            return true;
        }

        public virtual void Exit(bool isCancel)
        {
        }

        /// <summary>
        /// _initFlag marks an action that has entered and not yet exited; it is cleared on
        /// completion so the next run, as in a repeating chain, calls Enter again.
        /// </summary>
        internal bool update()
        {
            if (!_initFlag)
            {
                _initFlag = true;
                Enter();
            }
            if (Execute())
            {
                Exit(false);
                _initFlag = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Exit(true) runs only if Enter ran, so cancelling an action that never started calls no
        /// callbacks.
        /// </summary>
        internal void cancel()
        {
            if (_initFlag)
            {
                Exit(true);
            }
            _initFlag = false;
        }

        internal void reset()
        {
            _initFlag = false;
        }
    }

    /// <summary>
    /// Each callback is optional: a missing enter or exit does nothing, and a missing execute
    /// completes at once.
    /// </summary>
    public class SActionCallback : SAction
    {
        public Action _enterCallback;
        public Func<bool> _executeCallback;
        public Action<bool> _exitCallback;

        public override void Enter()
        {
            if (_enterCallback != null) _enterCallback();
        }

        public override bool Execute()
        {
            if (_executeCallback != null)
            {
                return _executeCallback();
            }
            return true;
        }

        public override void Exit(bool cancel)
        {
            if (_exitCallback != null)
            {
                _exitCallback(cancel);
            }
        }
    }
}
