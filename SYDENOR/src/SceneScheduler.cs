/*
 * Relays the Unity lifecycle events of a self-creating singleton to registered actions, so code
 * without its own component can run on awake, destroy, update, fixed update and late update. Each
 * list runs in registration order, and actions are never removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace SYDENOR
{
    public class SceneScheduler : SSingletonAuto<SceneScheduler>
    {
        /// <summary>
        /// Read only in SingletonAwake; actions added after it has run are not invoked by this
        /// class.
        /// </summary>
        private List<Action> _awakeList = new List<Action>();
        private List<Action> _destroyList = new List<Action>();
        private List<Action> _updateList = new List<Action>();
        private List<Action> _fixUpdateList = new List<Action>();
        private List<Action> _lateUpdateList = new List<Action>();

        public void AddAwakeAction(Action action)
        {
            _awakeList.Add(action);
        }

        public void AddDestroyAction(Action action)
        {
            _destroyList.Add(action);
        }

        public void AddUpdateAction(Action action)
        {
            _updateList.Add(action);
        }

        public void AddFixUpdateAction(Action action)
        {
            _fixUpdateList.Add(action);
        }

        public void AddLateUpdateAction(Action action)
        {
            _lateUpdateList.Add(action);
        }

        protected override void SingletonAwake()
        {
            // Count is re-read on every pass, so an action added during the loop also runs in that
            // same loop; an exception stops the rest of the list for that call.
            for (int i = 0; i < _awakeList.Count; ++i)
            {
                _awakeList[i].Invoke();
            }
        }

        protected override void SingletonDestroy()
        {
            for (int i = 0; i < _destroyList.Count; ++i)
            {
                _destroyList[i].Invoke();
            }
        }

        private void Update()
        {
            for (int i = 0; i < _updateList.Count; ++i)
            {
                _updateList[i].Invoke();
            }
        }

        private void FixedUpdate()
        {
            for (int i = 0; i < _fixUpdateList.Count; ++i)
            {
                _fixUpdateList[i].Invoke();
            }
        }

        private void LateUpdate()
        {
            for (int i = 0; i < _lateUpdateList.Count; ++i)
            {
                _lateUpdateList[i].Invoke();
            }
        }
    }
}
