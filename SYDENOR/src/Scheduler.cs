/*
 * Runs sequences of steps across frames. Each task is an ordered array of Func<bool>, and every
 * frame each task calls its current step, moving to the next one only when that step returns true.
 * Tasks are added, removed by key or cleared; a lock flag set during the per-frame loop refuses
 * additions and defers clearing until the loop ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace SYDENOR
{
    public class Scheduler : SGlobalSingleton<Scheduler>
    {
        public class Schedule
        {
            public Func<bool>[] _callback;
            /// <summary>
            /// Index of the step to call next; it equals the array length once all steps have
            /// passed.
            /// </summary>
            public int _currentFuncIndex;
            public string _key;
            public bool Update()
            {
                if (_callback != null)
                {
                    if (_currentFuncIndex < _callback.Length)
                    {
                        // At most one step runs per frame: a task of three steps that each return
                        // true at once runs them on frames 1 to 3 and is removed on frame 4.
                        if (_callback[_currentFuncIndex].Invoke())
                        {
                            ++_currentFuncIndex;
                        }
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                // A null step array counts as finished, which is how RemoveTask ends a task.
                return true;
            }
        }

        List<Schedule> _executeList = new List<Schedule>();
        private bool _lockFlag;
        private bool _willClearTask;

        /// <summary>
        /// The key is kept for RemoveTask. Adding a task while Update is iterating is refused, so tasks
        /// cannot start other tasks.
        /// </summary>
        public void AddSequenceTask(string key, params Func<bool>[] funcs)
        {
            if (_lockFlag)
            {
                SLog.Error("执行过程中不能添加新任务");
                return;
            }
            var schedule = new Schedule();
            schedule._callback = funcs;
            schedule._currentFuncIndex = 0;
            schedule._key = key;
            // Duplicate keys are allowed, and RemoveTask stops every task with that key; an empty
            // array finishes on the next Update.
            _executeList.Add(schedule);
        }

        public void RemoveTask(string key)
        {
            // Dropping the steps ends the schedule; Update then removes it, so this is safe from a running step.
            foreach (var schedule in _executeList)
            {
                if (schedule._key == key)
                {
                    schedule._callback = null;
                }
            }
        }

        public void ClearTask()
        {
            if (_lockFlag)
            {
                // Deferred so the list is not cleared while Update is iterating it.
                _willClearTask = true;
            }
            else
            {
                _executeList.Clear();
            }
        }

#pragma warning disable
        void Update()
        {
            _lockFlag = true;
            // Iterating backward keeps RemoveAt from shifting elements that have not been visited
            // yet.
            for (int i = _executeList.Count - 1; i >= 0; --i)
            {
                if (_executeList[i].Update())
                {
                    _executeList.RemoveAt(i);
                }
            }
            _lockFlag = false;
            // A clear requested during the loop drops all remaining tasks after this frame's steps
            // have run.
            if(_willClearTask)
            {
                _willClearTask = false;
                _executeList.Clear();
            }
        }
#pragma warning restore
    }

}
