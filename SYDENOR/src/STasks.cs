/*
 * Runs small per-update jobs: the static factories fill a TaskWarp with enter, execute and exit
 * callbacks plus an optional interval and run count, and a TaskExecutor owns a list of tasks and
 * advances them on each UpdateTasks call. AddAction records the owner and resets the task's flags;
 * Enter runs lazily on the first update, Execute runs on every update, and once EndTask is flagged
 * the task exits with interrupt false and is dropped. RemoveAction and ClearActions end tasks
 * early with interrupt true.
 */
using System;
using System.Collections.Generic;
public class STasks
{
    /// <summary>
    /// Executors made here default to sequence mode, whereas a TaskExecutor built directly starts
    /// in parallel mode because the field defaults to false.
    /// </summary>
    public static TaskExecutor CreateTaskExecutor(bool sequence_mode = true)
    {
        return new TaskExecutor
        {
            _is_sequence_mode = sequence_mode
        };
    }

    public static TaskWarp CreateTask(Action enter, Func<bool> execute, Action<bool> exit, float interval, int count)
    {
        return new TaskWarp
        {
            _enterCallback = enter,
            _executeCallback = execute,
            _exitCallback = exit,
            _executeCount = count,
            _interval = interval
        };
    }

    public static TaskWarp CreateTask(Action enter, Func<bool> execute, Action<bool> exit)
    {
        return new TaskWarp
        {
            _enterCallback = enter,
            _executeCallback = execute,
            _exitCallback = exit
        };
    }

    public static TaskWarp CreateDelayCallbackTask(Func<bool> execute, float delay)
    {
        return new TaskWarp
        {
            _executeCallback = execute,
            _interval = delay,
            _executeCount = 1
        };
    }

    /// <summary>
    /// An interval of -1 and a count of 1 make the action run on the task's first update, and the
    /// task ends in that same update.
    /// </summary>
    public static TaskWarp CreateCallback(Action execute)
    {
        return new TaskWarp
        {
            _executeCallback = delegate
            {
                execute();
                return true;
            },
            _interval = -1,
            _executeCount = 1
        };
    }

    /// <summary>
    /// The callback always returns true, so the task ends on the first update after the timer
    /// reports overTime, which makes it a plain wait.
    /// </summary>
    public static TaskWarp CreateDelay(float delay)
    {
        return new TaskWarp
        {
            _executeCallback = delegate
            {
                return true;
            },
            _interval = delay,
            _executeCount = 1
        };
    }

    public static TaskWarp CreateUpdateTask(Func<bool> execute)
    {
        return new TaskWarp
        {
            _executeCallback = execute
        };
    }
    public static TaskWarp CreateUpdateTask(Func<bool> execute, float interval)
    {
        return new TaskWarp
        {
            _executeCallback = execute,
            _interval = interval
        };
    }

    public class TaskBase
    {
        internal bool _initFlag;

        //task 所在的 executor
        public TaskExecutor _currExecutor;

        internal bool _endFlag;

        /// <summary>
        /// True from AddAction until the task exits, whether it finished or was removed or cleared.
        /// </summary>
        public bool isExecuting
        {
            get { return _currExecutor != null; }
        }

        public virtual void Enter()
        {
        }

        public virtual void Execute()
        {
        }

        public virtual void Exit(bool interrupt)
        {
        }

        protected void EndTask()
        {
            _endFlag = true;
        }

        /// <summary>
        /// Clearing _initFlag makes the next update call Enter again, so re-adding a task to its
        /// own executor restarts it.
        /// </summary>
        internal void callInit(TaskExecutor executor)
        {
            _currExecutor = executor;
            _endFlag = false;
            _initFlag = false;
        }

        internal void callExit(bool interrupt)
        {
            Exit(interrupt);
            _currExecutor = null;
        }

        /// <summary>
        /// Returns true when the task finished in this update; the executor then removes it from
        /// its list, since callExit has already cleared the owner.
        /// </summary>
        internal bool callUpdate()
        {
            if (!_initFlag)
            {
                Enter();
                _initFlag = true;
            }
            Execute();
            if (_endFlag)
            {
                callExit(false);
                return true;
            }
            return false;
        }
    };


    public class TaskExecutor
    {
        protected List<TaskBase> _currTasks = new List<TaskBase>();
        TaskBase[] _copyTasks = new TaskBase[5];

        public bool _is_sequence_mode = false;

        public void UpdateTasks()
        {
            // Updates run over a snapshot in a reused array, grown to the exact count when too
            // small, so tasks added or removed by callbacks do not disturb the loop; tasks added
            // during this call first run on the next call.
            int cur_task_count = _currTasks.Count;
            if (_copyTasks.Length < cur_task_count)
            {
                _copyTasks = new TaskBase[cur_task_count];
            }
            _currTasks.CopyTo(0, _copyTasks, 0, cur_task_count);
            if (_is_sequence_mode)
            {
                // Only the head task is updated; when it finishes, the next task starts on the
                // following call, not in this one.
                if (cur_task_count - 1 >= 0)
                {
                    if (_copyTasks[0].callUpdate())
                    {
                        _currTasks.Remove(_copyTasks[0]);
                    }
                }
            }
            else
            {
                // A finished task is removed by reference, since callbacks may have removed or
                // cleared other tasks from the live list; a task removed that way earlier in this
                // update is not updated again.
                for (int i = 0; i < cur_task_count; ++i)
                {
                    TaskBase task = _copyTasks[i];
                    if (task._currExecutor != this)
                    {
                        continue;
                    }
                    if (task.callUpdate())
                    {
                        _currTasks.Remove(task);
                    }
                }
            }
        }

        public void ClearActions()
        {
            // Each task gets Exit(true) before the list is emptied, last added first.
            for (int i = _currTasks.Count - 1; i >= 0; i--)
            {
                TaskBase task = _currTasks[i];
                task.callExit(true);
            }
            _currTasks.Clear();
        }

        public int GetActioinCount()
        {
            return _currTasks.Count;
        }

        public bool IsEmpty()
        {
            return _currTasks.Count <= 0;
        }

        public void AddAction(TaskBase task)
        {
            // A task owned by another executor is only logged and not added; passing a task
            // already in this executor resets it without adding a duplicate entry.
            if (task._currExecutor != this)
            {
                if (task._currExecutor != null)
                {
                    SLog.Error("STasks","task in other executer : " + task._currExecutor + " current is " + this);
                }
                else
                {
                    // The size check only logs; the task is still added.
                    if(_currTasks.Count > 100)
                    {
                        SLog.Error("STasks", "_currTasksCount too big : " + _currTasks.Count);
                    }
                    task.callInit(this);
                    _currTasks.Add(task);
                }
            }
            else
            {
                task.callInit(this);
            }
        }

        public void RemoveAction(TaskBase task)
        {
            if (task == null) return;

            // Tasks not owned by this executor are ignored, so a second removal does nothing.
            if (task._currExecutor == this)
            {
                _currTasks.Remove(task);
                task.callExit(true);
            }
        }
    }

    public class TaskWarp : TaskBase
    {
        public Action _enterCallback;
        public Func<bool> _executeCallback;
        public Action<bool> _exitCallback;
        /// <summary>
        /// A negative interval makes Execute run the callback on every update; zero or more
        /// restarts the timer in Enter and gates each run on overTime. A negative _executeCount
        /// means no run limit.
        /// </summary>
        public float _interval = -1;
        public int _executeCount = -1;
        SYDENOR.STimer _timerForExecute = new SYDENOR.STimer();
        public int _currentCount;

        public override void Enter()
        {
            if (_enterCallback != null)
            {
                _enterCallback();
            }
            // The run budget is reset on every start, e.g. a count of 3 with no interval ends on
            // the third update as _currentCount falls 3→2→1→0.
            _currentCount = _executeCount;
            if (_interval >= 0)
            {
                _timerForExecute.Restart(_interval);
            }
        }

        public override void Execute()
        {
            if (_interval < 0)
            {
                if (_executeCallback != null)
                {
                    if (_executeCallback())
                        EndTask();
                }
                // The count is consumed even when the callback has already ended the task; a count
                // of 0 still allows one run, because the decrement gives -1.
                if (_executeCount >= 0)
                {
                    if (--_currentCount <= 0)
                        EndTask();
                }
            }
            else if (_timerForExecute.overTime)
            {
                if (_executeCallback != null)
                {
                    if (_executeCallback())
                        EndTask();
                }
                if (_executeCount >= 0)
                {
                    if (--_currentCount <= 0)
                        EndTask();
                }
            }
        }

        public override void Exit(bool interrupt)
        {
            if (_exitCallback != null)
            {
                _exitCallback(interrupt);
            }
        }
    };

}
