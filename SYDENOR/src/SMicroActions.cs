/*
 * Runs SMicroAction objects in numbered passes. Each Pass inserts new actions at index 0 and runs
 * from the end of its list, so actions run oldest first, one at a time. updatePass keeps stepping
 * the oldest action and moves on only when it finishes. Finished actions are removed and, when a
 * pool was given, returned to it. UpdateActions steps every pass in index order on each call.
 * CreatePass must run before any other method, because the passes live in the array it builds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SYDENOR
{
    //================================================
    /// <summary>
    /// 轻量级无GC的动作列表堆栈 繁杂操作根本不用考虑边界什么的
    /// </summary>
    public class SMicroActions
    {
        /// <summary>
        /// 标记一个队列 概念类似RenderTexture.Stack 越往后pass值越大 越大的pass越靠front
        /// </summary>
        public class Pass
        {
            /// <summary>
            /// Index 0 holds the newest action, and the last index holds the action currently
            /// running.
            /// </summary>
            public List<SMicroAction> _list = new List<SMicroAction>(6);

            public SMicroActions _parent;
            /// <summary>
            /// This flag is true only during updatePass, so any push, remove or clear on this same
            /// pass made from inside an action hook is rejected with an error log. Other passes
            /// have their own flags.
            /// </summary>
            private bool _lock;

            public void pushAction(SMicroAction action)
            {
                if (_lock)
                {
                    SLog.Error("MicroActions.Pass", "遍历过程中不能添加动作");
                    return;
                }

                // For example, pushing A and then B gives [B, A], and updatePass runs A first.
                _list.Insert(0, action);
            }

            public T findAction<T>() where T : SMicroAction
            {
                // The search runs from the end, so it returns the oldest matching action, which is
                // the one running or next to run.
                for (int i = _list.Count - 1; i >= 0; i--)
                {
                    var action = _list[i];
                    if (action is T)
                    {
                        return (T)action;
                    }
                }

                return null;
            }

            public void removeAction<T>() where T : SMicroAction
            {
                if (_lock)
                {
                    SLog.Error("MicroActions.Pass", "遍历过程中不能添加动作");
                    return;
                }

                // Every action of type T is removed, not just the first one found. As in clearPass,
                // _reset ends only an action that has started, cancels it and clears its flags.
                for (int i = _list.Count - 1; i >= 0; i--)
                {
                    // Every action of type T is removed, including ones that have not started yet.
                    var action = _list[i];
                    if (action is T)
                    {
                        action._reset();
                        _list.RemoveAt(i);

                        // 回收
                        if (_parent._actionPool != null)
                        {
                            _parent._actionPool.Back(action);
                        }
                    }
                }
            }

            /// <summary>
            /// 更新堆栈里面的操作
            /// </summary>
            public void updatePass()
            {
                _lock = true;
                // Trace with [B, A]: A is stepped. If A has not finished, the loop stops and B
                // does not run this call. If A finishes, it is removed and B is stepped in the
                // same call, so several short actions can complete within one update.
                for (int i = _list.Count - 1; i >= 0; i--)
                {
                    var action = _list[i];
                    if (!action._action())
                    {
                        break;
                    }
                    else
                    {
                        // Removing index i while walking backwards leaves the indices still to be
                        // visited unchanged.
                        _list.RemoveAt(i);

                        // 回收
                        if (_parent._actionPool != null)
                        {
                            // The pool looks up the action's runtime type, so that exact type must
                            // be registered in the pool.
                            _parent._actionPool.Back(action);
                        }
                    }
                }
                _lock = false;
            }

            //======================================================
            public void clearPass()
            {
                if (_lock)
                {
                    SLog.Error("MicroActions.Pass", "遍历过程中不能修改动作列表");
                    return;
                }

                for (int i = _list.Count - 1; i >= 0; i--)
                {
                    var action = _list[i];
                    // Each action is reset before being returned, so one that has started gets End
                    // and then Cancel.
                    action._reset();

                    // 回收
                    if (_parent._actionPool != null)
                    {
                        _parent._actionPool.Back(action);
                    }
                }
                _list.Clear();
            }
        }

        /// <summary>
        /// Without a pool, finished or removed actions are simply dropped from the lists.
        /// </summary>
        public SMicroActions(SObjectPool pool = null)
        {
            _actionPool = pool;
        }

        public void CreatePass(int count)
        {
            // Calling this again replaces the array, discarding the existing passes and their
            // actions without resetting them.
            _passArray = new Pass[count];
            for (int i = 0; i < count; ++i)
            {
                _passArray[i] = new Pass();
                _passArray[i]._parent = this;
            }
        }

        public void PushAction(SMicroAction action, int pass = 0)
        {
            // The pass index must be below the count given to CreatePass.
            _passArray[pass].pushAction(action);
        }

        public void RemoveAction<T>(int pass = 0) where T : SMicroAction
        {
            _passArray[pass].removeAction<T>();
        }

        public T FindAction<T>(int pass = 0) where T : SMicroAction
        {
            return _passArray[pass].findAction<T>();
        }

        public void ClearActions(int pass = 0)
        {
            _passArray[pass].clearPass();
        }

        public void UpdateActions()
        {
            // Passes are updated from index 0 upward, and each one runs independently of the
            // others.
            for (int i = 0; i < _passArray.Length; i++)
            {
                var pass = _passArray[i];
                pass.updatePass();
            }
        }

        public string GetSActions()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < _passArray.Length; i++)
            {
                var item = _passArray[i];
                // Listed in run order, the oldest action first.
                sb.Append(string.Format("[{0}] ", i));
                for (int j = item._list.Count - 1; j >= 0; j--)
                {
                    sb.Append(item._list[j].GetType().Name).Append(", ");
                }
                sb.Append('\n');
            }

            return sb.ToString();
        }

        private Pass[] _passArray;
        private SObjectPool _actionPool;
    }
}
