/*
 * Keeps one reusable instance of each locomotion action type and passes it to the base class to
 * start, stop or query by type. An instance is created on first request and reused on later runs.
 * Because of that reuse, its setters should follow the start call that binds it to this
 * locomotion.
 */
using System;
using System.Collections.Generic;

namespace SYDENOR {
    public class Locomotion : LocomotionBase {
        /// <summary>
        /// One instance per action type, keyed by the generic argument; entries are added on first
        /// use and nothing in this class removes them.
        /// </summary>
        private Dictionary<Type, LocomotionAction> _actionMap = new Dictionary<Type, LocomotionAction>();

        /// <summary>
        /// Creates through the parameterless constructor only when the type is absent, so later
        /// calls return the same instance without starting it.
        /// </summary>
        public T GetOrCreateLocomotionAction<T>() where T : LocomotionAction {
            LocomotionAction action;
            Type type = typeof(T);
            _actionMap.TryGetValue(type, out action);
            if(action == null) {
                action = Activator.CreateInstance(type) as T;
                _actionMap.Add(type, action);
            }
            return(T) action;
        }

        /// <summary>
        /// Unlike GetOrCreateLocomotionAction, also hands the instance to the base; forceAdd true
        /// lets it start even while locomotion is locked.
        /// </summary>
        public T RunLocomotionAction<T>(bool forceAdd = false) where T : LocomotionAction {
            LocomotionAction action;
            Type type = typeof(T);
            _actionMap.TryGetValue(type, out action);
            if(action == null) {
                action = Activator.CreateInstance(type) as T;
                _actionMap.Add(type, action);
            }
            AddLocomotionAction(action, forceAdd);
            return(T) action;
        }

        /// <summary>
        /// A type never requested reports false without creating an instance.
        /// </summary>
        public bool CheckLocomotionActionRunning<T>() where T : LocomotionAction {
            LocomotionAction action;
            Type type = typeof(T);
            _actionMap.TryGetValue(type, out action);
            if(action == null) {
                return false;
            }
            return action._inAction;
        }

        public void RemoveLocomotionAction<T>() where T : LocomotionAction {
            Type type = typeof(T);
            RemoveLocomotionAction(type);
        }

        public void RemoveLocomotionAction(Type t) {
            LocomotionAction action;
            _actionMap.TryGetValue(t, out action);
            if(action != null) {
                RemoveLocomotionAction(action);
            }
        }

        /// <summary>
        /// Starts T, then removes each listed type that has an instance; listing T itself would
        /// stop it straight after it starts.
        /// </summary>
        public void RunLocomotionActionWithout<T>(params Type[] actions) where T : LocomotionAction {
            RunLocomotionAction<T>();
            for(int i = 0; i < actions.Length; i++) {
                Type type = actions[i];
                RemoveLocomotionAction(type);
            }
        }

        public override string GetStateString() {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("actionMap : ");
            foreach(Type t in _actionMap.Keys) {
                sb.Append(t.Name).Append(", ");
            }
            sb.Append('\n');
            sb.Append(base.GetStateString());
            return sb.ToString();
        }
    }
}
