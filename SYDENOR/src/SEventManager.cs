/*
 * A string-named event bus: callers register Action<object[]> handlers under an event name, either
 * anonymously or under a string key, and TriggerEvent passes its arguments to every handler
 * registered for that name. A lazily created singleton owns a dictionary from event name to
 * EventVector, which holds anonymous handlers in a list and keyed handlers in a lazily created
 * dictionary. While an EventVector is firing, adds and removes on it are queued and applied when
 * the outermost firing ends, so a handler may subscribe or unsubscribe from inside its callback.
 * For a given key, the handler already registered stays and later adds with that key are ignored.
 */
namespace SYDENOR
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class SEventManager
    {
        private static SEventManager _instance; //单例

		private SEventManager ()
		{
                            	
		}
		/// <summary>
		/// Creates the single instance on first access; every caller then shares the same event
		/// map.
		/// </summary>
		public static SEventManager Instance {
			get {
				if (_instance == null) {
					_instance = new SEventManager ();
				}
				return _instance;
			}
		}
		
		/// <summary>
		/// Creates the EventVector for ev on first registration. A null or empty key makes the
		/// handler anonymous, and the same delegate can then be added more than once.
		/// </summary>
		public void AddEventListener (string ev, Action<object[]> actions, string key = null)
		{
			EventVector ep;
			if (_eventMap.ContainsKey (ev)) {
				ep = _eventMap [ev];
			} else {
				ep = new EventVector ();
				_eventMap.Add (ev, ep);
			}
			
			ep.addEventListener (actions, key);
		}
		
		/// <summary>
		/// Looks only at anonymous handlers, and a handler queued during a firing is not reported
		/// until that firing ends.
		/// </summary>
		public bool HasEventListener (string ev, Action<object[]> action)
		{
			if (_eventMap.ContainsKey (ev) && _eventMap [ev].hasEventListener (action)) {
				return true;
			}
			return false;
		}
		
        public bool HasEventListener (string ev, string key) {
            if (_eventMap.ContainsKey (ev) && _eventMap [ev].hasEventListener (key)) { 
                return true;
            }
            return false;
        }
		
		/// <summary>
		/// List.Remove takes out only the first matching occurrence, so a delegate added twice
		/// needs two calls. An unknown event name does nothing.
		/// </summary>
		public void RemoveEventListener (string ev, Action<object[]> action)
		{
			if (_eventMap.ContainsKey (ev)) {
				_eventMap [ev].removeEventListener (action);
			}
		}
		
		public void RemoveEventListener(string ev, string key)
		{
			if (_eventMap.ContainsKey (ev)) {
				_eventMap [ev].removeEventListener (key);
			}
		}	
		/// <summary>
		/// Drops the whole EventVector with both kinds of handler. A firing already running on it
		/// continues, and its queued changes are applied to the detached vector.
		/// </summary>
		public void RemoveAllEventListener(string ev)
		{
			if (_eventMap.ContainsKey (ev)) {
				_eventMap.Remove(ev);
			}
		}	
		
		/// <summary>
		/// The params array reaches each handler as is; an event with no vector is ignored.
		/// </summary>
		public void TriggerEvent (string ev, params object[] args)
		{
			if (_eventMap.ContainsKey (ev)) {
				_eventMap [ev].triggerEvent (args);
            }
		}
		
		public void ClearEvents ()
		{
			_eventMap.Clear ();
			_eventMap = new Dictionary<string, EventVector> ();
		}
		
		/// <summary>
		/// Writes one line per event with anonymous plus keyed counts; for example, 2 anonymous and
		/// 1 keyed give "[name] listeners = 3". Queued changes are not counted.
		/// </summary>
		public string DumpStatus ()
		{
			var sb = new System.Text.StringBuilder ();
			foreach (var kv in _eventMap) {
				sb.Append (string.Format ("[{0}] listeners = {1}\n", kv.Key, kv.Value.listenerCount));
			}
			return sb.ToString ();
		}
		
		private Dictionary<string, EventVector> _eventMap = new Dictionary<string, EventVector> ();

        public class EventVector 
		{
			private List<Action<object[]>> _events = new List<Action<object[]>> ();
			private Dictionary<String,Action<object[]>> _eventsMap;
			
			public EventVector ()
			{
				
			}
			
			private Dictionary<String,Action<object[]>> getInstanceMap ()
			{
				// The keyed dictionary exists only once needed, so readers test _eventsMap for
				// null.
				return _eventsMap ?? (_eventsMap = new Dictionary<String, Action<object[]>> ());
			}
			
			private List<Action<object[]>> _tempDeleteList = new List<Action<object[]>> ();
			private List<Action<object[]>> _tempAddList = new List<Action<object[]>> ();
			private List<string> _temp_key_delete_list = new List<String>();
			/// <summary>
			/// The two keyed add lists are parallel: entry i of each forms one pending (key,
			/// handler) pair.
			/// </summary>
			private List<Action<object[]>> _temp_key_add_action_list = new List<Action<object[]>> ();
			private List<string> _temp_key_add_key_list = new List<String> ();

			private void addTempDeleteList(string key)
			{
				_temp_key_delete_list.Add (key);
			}

			private void addTempDeleteList(Action<object[]> action)
			{
				_tempDeleteList.Add(action);
			}
			
			private void addTempAddList(string key, Action<object[]> action)
			{
				_temp_key_add_key_list.Add(key);
				_temp_key_add_action_list.Add (action);
			}

			private void addTempAddList(Action<object[]> action)
			{
				_tempAddList.Add(action);
			}

			/// <summary>
			/// Applies anonymous removes, then anonymous adds, then key removes, then key adds. A
			/// key removed and re-added in one firing therefore ends up with the new handler, while
			/// an add for a key still present is dropped.
			/// </summary>
			private void updateTempList()
			{
				for(int i=_tempDeleteList.Count-1;i>=0;i--)
				{
					Action<object[]> action = _tempDeleteList[i];
					_events.Remove(action);
				}
				
				for(int i=_tempAddList.Count-1;i>=0;i--)
				{
					Action<object[]> action = _tempAddList[i];
					_events.Add(action);
				}
				
				for(int i=0;i<_temp_key_delete_list.Count;i++)
				{
					string key = _temp_key_delete_list[i];
					if(_eventsMap != null)
						_eventsMap.Remove(key);
				}
				
				for(int i=0;i<_temp_key_add_key_list.Count;i++)
				{
					var index = _temp_key_add_key_list[i];
					var value = _temp_key_add_action_list[i];
					var map = getInstanceMap();
					if(!map.ContainsKey(index))
						map.Add(index, value);
				}
				
				_temp_key_delete_list.Clear ();
				_temp_key_add_key_list.Clear ();
				_temp_key_add_action_list.Clear ();
			
				_tempAddList.Clear();
				_tempDeleteList.Clear();
			}
            
			/// <summary>
			/// Set while triggerEvent runs; the add and remove methods check it to decide between
			/// changing the collections directly and queueing.
			/// </summary>
			internal bool _lock;

			internal int listenerCount {
				get { return _events.Count + (_eventsMap == null ? 0 : _eventsMap.Count); }
			}
			
			internal void triggerEvent (object[] args)
			{
				// While this is set, adds and removes on this event are queued and applied by
				// updateTempList after both loops, so neither collection changes while it is being
				// iterated. A nested firing of the same event leaves that to the outermost one, and
				// a listener that throws still lets it happen.
				bool outer = !_lock;
				_lock = true;
				try
				{
					// Anonymous handlers run from last added to first, then keyed handlers run in
					// dictionary order.
					for (int i=_events.Count-1; i>=0; i--) {
						_events [i] (args);
					}
					
					if(_eventsMap != null)
					{
						foreach(KeyValuePair<string, Action<object[]>> kp in _eventsMap )
						{
							kp.Value(args);
						}
					}
				}
				finally
				{
					if (outer)
					{
						_lock = false;
						updateTempList();
					}
				}
			}
			
			internal void addEventListener(Action<object[]> action, string key)
			{
				if(_lock == true)
				{
					if(string.IsNullOrEmpty(key) == true)
						addTempAddList(action);
					else
						addTempAddList(key, action);
				}
				else
				{
					if(string.IsNullOrEmpty(key) == true)
					{
						_events.Add(action);
					}
					else
					{
						// Outside a firing, a duplicate key is logged and the new handler
						// discarded.
						var map = getInstanceMap();
						if(map.ContainsKey(key))
						{
							SLog.Debug("EventVector", "key exist : "+key);
							return;
						}
						map.Add(key, action);
					}
				}
			}
			
			internal bool hasEventListener(Action<object[]> action)
			{
				return _events.Contains(action);
			}
			
			internal bool hasEventListener(string key)
			{
				return _eventsMap != null && _eventsMap.ContainsKey(key);
			}
			
			internal void removeEventListener(Action<object[]> action)
			{
				if(_lock == true)
				{
					// Removing a listener queued for adding in this same firing cancels that add.
					if (!_tempAddList.Remove(action))
						addTempDeleteList(action);
				}
				else
				{
					_events.Remove(action);
				}
			}
			
			internal void removeEventListener(string key)
			{
				if(_lock == true)
				{
					// A key queued for adding in this same firing is dropped from the queue too.
					int queued = _temp_key_add_key_list.IndexOf(key);
					if (queued >= 0)
					{
						_temp_key_add_key_list.RemoveAt(queued);
						_temp_key_add_action_list.RemoveAt(queued);
					}
					// The delete is queued even when the key was only pending, so a key already in
					// the map is also removed when the firing ends.
					addTempDeleteList(key);
				}
				else
				{
					if(_eventsMap != null)
						_eventsMap.Remove(key);
				}
			}
		}
	}
}
