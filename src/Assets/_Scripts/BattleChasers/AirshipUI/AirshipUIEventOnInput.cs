/*
 * Binds an action id, key state and axis to an event name, a callback or both. The Compare
 * overloads let a caller find an existing binding or match an incoming UIInputEvent, and
 * DispatchEvent fires the binding.
 */
using UnityEngine;

using Rewired;

using BC;

namespace BC
{
[AddComponentMenu("Airship/AirshipUIEventOnInput")]
public class AirshipUIEventOnInput : UnityEngine.EventSystems.UIBehaviour 
{

	[SerializeField][ActionIdProperty(typeof(RewiredConsts.Action))]
	private int m_actionId;
	
	[SerializeField]
	public UIAxisDirection	m_axis;
	
	[SerializeField]
	public UIKeyState 		m_state;
	
	[SerializeField]
	public string 			m_eventName;
	
	[SerializeField]
	public UnityEngine.Events.UnityAction m_callback;

	protected override void Start ()
	{
		base.Start();
	}
	
	
	public void Init(int actionId, UIKeyState state, UIAxisDirection axis, string eventName)
	{
		m_actionId = actionId;
		m_state = state;
		m_eventName = eventName;
		m_axis = axis;
	}
	
	public void Init(int actionId, UIKeyState state, UIAxisDirection axis, UnityEngine.Events.UnityAction callback)
	{
		m_actionId = actionId;
		m_state = state;
		m_callback = callback;
		m_axis = axis;
	}

	public bool Compare(int actionId, UIKeyState state, UIAxisDirection axis, UnityEngine.Events.UnityAction callback)
	{
		return ((actionId == m_actionId) && (state == m_state) && (axis == m_axis) && callback == m_callback);
	}

	public bool Compare(int actionId, UIKeyState state, UIAxisDirection axis, string eventName)
	{
		return ((actionId == m_actionId) && (state == m_state) && (axis == m_axis) && (eventName == m_eventName));
	}
	
	public bool Compare(UIInputEvent evt)
	{
		// Matches only the input fields and ignores the event name and callback.
		return ((evt.actionId == m_actionId) && (evt.state == m_state) && (evt.axis == m_axis));
	}

	public void DispatchEvent()
	{
		// Sends the named event with this GameObject under the key gameObject, then calls the
		// callback. Each Init overload sets only one of the two without clearing the other, so
		// calling both leaves both set and both fire.
		GenericContainer dispatchData = new GenericContainer();
		dispatchData.Set("gameObject", gameObject);
		
		if (m_eventName != null)
			SimpleEventSystem.Instance.NotifyEvent(m_eventName, dispatchData);
		
		if (m_callback != null)
			m_callback();
	}
}

} // BC
