/*
 * Forwards EventSystem pointer enter, exit, click and down callbacks to public UnityEvents that
 * other code can subscribe to; each handler invokes its event with no payload.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class Clickable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler {
	[HideInInspector] public UnityEvent onPointerEnter = new UnityEvent();
	[HideInInspector] public UnityEvent onPointerExit = new UnityEvent();
	[HideInInspector] public UnityEvent onPointerClick = new UnityEvent();
	[HideInInspector] public UnityEvent onPointerDown = new UnityEvent();

	public void OnPointerEnter(PointerEventData data)
	{
		onPointerEnter.Invoke();
	}

	public void OnPointerExit(PointerEventData data)
	{
		onPointerExit.Invoke();
	}

	public void OnPointerClick(PointerEventData data)
	{
		onPointerClick.Invoke();
	}

	public void OnPointerDown(PointerEventData data)
	{
		onPointerDown.Invoke();
	}
}
