using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BC {
	/// <summary>
	/// eventId is compared with lastEventId when the event is replayed through
	/// NotifyEvent(EventInfo).
	/// </summary>
	[Serializable]
	public class EventInfo
	{
		public string eventName;
		public GenericContainer eventParams;
		public int eventId;

		public EventInfo(string _eventName, GenericContainer _eventParams, int _eventId)
		{
			eventName = _eventName;
			eventParams = _eventParams;
			eventId = _eventId;
		}
	}

	//This is so extremely hacky, but I'm doing it because it's easy
	//I don't have any good ideas for de-serializing a Dictionary<string, object>
	[Serializable]
	public class TypeData<T> : ITypeData
	{
		T data {get; set;}
		
		public TypeData(T value) {
			data = value;
		}
		
		/// <summary>
		/// Goes through Convert.ChangeType, so T1 may differ from T when the value converts. For
		/// example, an int 5 comes back as float 5.
		/// </summary>
		public T1 GetData<T1>() {
			return (T1)System.Convert.ChangeType (data, typeof(T1));
		}
	}

	[Serializable]
	public class GenericContainer
	{
		Dictionary<string, object> m_properties = new Dictionary<string, object>();

		public GenericContainer()
		{
		}

		/// <summary>
		/// Replaces any value already stored under the same name.
		/// </summary>
		public void Set<T>(string propertyName, T value)
		{
			if (m_properties.ContainsKey(propertyName))
			{
				m_properties.Remove(propertyName);
			}
			m_properties.Add(propertyName, value);
		}

		public bool Get<T>(string propertyName, out T value)
		{
			if (m_properties.ContainsKey(propertyName))
			{
				// Unboxes to exactly T. A stored int read as long throws InvalidCastException.
				value = (T)m_properties[propertyName];
				return true;
			}
			else
			{
				value = default(T);
				return false;
			}
		}

		static public int CompilerHints()
		{
			// compiler being dumb, complaining about unused type
			GenericContainer gc = new GenericContainer();
			gc.Set("zzz", 5);
			int y;
			bool worked = gc.Get("zzz", out y);
			return y;
		}
	}

	public class SimpleEventCallbacks : UnityEvent<GenericContainer>
	{
		/// <summary>
		/// Id of the last NotifyEvent call that reached these listeners.
		/// </summary>
		public int lastEventId {get; set;}
	}

	//ok here's what's happening
	//we want to have the events that do stuff to be able to NotifyEvent later, as in, after the function returns, after some event order is figured out. 
	//we want it to be easy enough to read          
	
	public class SimpleEventSystem : Singleton<SimpleEventSystem>
	{
		int eventCount {get; set;}
		Dictionary<string, SimpleEventCallbacks> m_eventListeners = new Dictionary<string, SimpleEventCallbacks>();

		public void RegisterEventListener(string eventName, UnityAction<GenericContainer> callback)
		{
			// Event names are case-insensitive because every key is stored lower-cased.
			string eventNameLower = eventName.ToLower();
			if (!m_eventListeners.ContainsKey(eventNameLower))
			{
				m_eventListeners.Add(eventNameLower, new SimpleEventCallbacks());
			}

			m_eventListeners[eventNameLower].AddListener(callback);
		}

		public void DeregisterEventListener(string eventName, UnityAction<GenericContainer> callback)
		{
			string eventNameLower = eventName.ToLower();
			if (m_eventListeners.ContainsKey(eventNameLower))
			{
				m_eventListeners[eventNameLower].RemoveListener(callback);
			}
		}

		public int NotifyEvent(string eventName)
		{
			// The counter advances even when nobody listens, so each call returns a new id.
			++eventCount;


			string eventNameLower = eventName.ToLower();
			if (m_eventListeners.ContainsKey(eventNameLower))
			{
				// Listeners receive a null container from this overload.
				m_eventListeners[eventNameLower].Invoke(null);
				m_eventListeners[eventNameLower].lastEventId = eventCount;
			}

			return eventCount;
		}
		
		public int NotifyEvent(string eventName, GenericContainer eventParams)
		{
			++eventCount;
			string eventNameLower = eventName.ToLower();
			if (m_eventListeners.ContainsKey(eventNameLower))
			{
				m_eventListeners[eventNameLower].Invoke(eventParams);
				m_eventListeners[eventNameLower].lastEventId = eventCount;
			}

			return eventCount;
		}

		public void NotifyEvent(EventInfo eventInfo)
		{
			string eventNameLower = eventInfo.eventName.ToLower();
			if (m_eventListeners.ContainsKey(eventNameLower))
            {
                // Replays only if no later notification reached these listeners. Event 7 replays
                // when the last id is 6, but not when it is 9. This path changes neither counter.
                if (m_eventListeners[eventNameLower].lastEventId < eventInfo.eventId)
				{
					m_eventListeners[eventNameLower].Invoke(eventInfo.eventParams);
				}
            }
        }
    }
}
