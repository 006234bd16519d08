/*
 * Keeps a list of child UI components of type T, gathered from the transform hierarchy in Awake
 * and changed at runtime, and handles focus and scrolling for them. Scrolling moves this object's
 * own anchored position toward a clamped scrollTarget each Update. The scroll range starts at the
 * position captured in Start and ends where the farthest active child fits inside the parent's
 * Mask. The ScrollRect and Mask are read from the transform parent whenever the parent property is
 * set. Focus passes to the first focusable child, a child that gains focus is scrolled into view,
 * and directional presses pick the closest enabled, focusable child.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired;

using TMPro;

namespace BC
{

[DisallowMultipleComponent]
public class AirshipUIContainerBase<T> : AirshipUIComponent, IScrollHandler, IAirshipUIContainer where T : IAirshipUIComponent
{
#region Fields

	/// <summary>
	/// Fraction of the remaining distance covered per frame by the lerp in UpdateScroll: with the
	/// target 100 units away, 25 units are moved this frame and 75 remain, so the motion eases out.
	/// </summary>
	protected const float ScrollMoveDelta = 0.25f;

	/// <summary>
	/// Rewired action ids checked in IsFlowDirectionBlocked: the horizontal one maps to the
	/// left/right blocking flags and the vertical one to up/down, and any other action falls
	/// through to the base class.
	/// </summary>
	private const int NavigateHorizontalActionId = 51;
	private const int NavigateVerticalActionId = 50;
	
	[Space(5)]
	
	[SerializeField]
	private FocusAllowedMovement m_allowedFocusMovement;

	[Space(5)]

	[SerializeField]
	private ScrollingProperties m_scrollingProperties;
	
	/// <summary>
	/// Count of Update passes that still jump straight to scrollTarget instead of lerping.
	/// ScrollImmediately sets it to 2, each jump takes one off, and it is reset to 0 once the
	/// position already equals the target.
	/// </summary>
	private int m_immedateScrollUpdateFrames;
	private Vector2 m_scrollTarget;
	/// <summary>
	/// True while the user drives the ScrollRect through a scrollbar, in which case UpdateScroll
	/// copies the real position into scrollTarget instead of moving toward it. It is set by the
	/// scrollbar callbacks and cleared only by ScrollToPoint.
	/// </summary>
	private bool m_mouseScrollUpdate;
	
	/// <summary>
	/// Holds direct children only, in the order they were found or added; that order decides which
	/// child GetNextFocusable tries first.
	/// </summary>
	protected List<T> m_children = new List<T>();
	
#endregion Fields

#region Properties

	/// <summary>
	/// Anchored position recorded in Start. It is both the lower scroll limit on each axis and the
	/// reference for turning child positions into scroll targets.
	/// </summary>
	private Vector2 originLocation { get; set; }
	protected Mask mask { get; set; }
	protected ScrollRect parentScrollRect { get; set; }
	
	protected Vector2 scrollTarget
	{
		get
		{
			return m_scrollTarget;
		}
		// Every assignment is clamped per axis into [min, max] and marks the Scroll dirty flag so
		// UpdateScroll refreshes the arrows; the max values are recomputed from all children on
		// each set.
		set
		{
			m_scrollTarget = value;
			m_scrollTarget.y = Mathf.Clamp( m_scrollTarget.y, minScrollY, maxScrollY );
			m_scrollTarget.x = Mathf.Clamp( m_scrollTarget.x, minScrollX, maxScrollX );
			SetDirty( UIComponentDirty.Scroll );
		}
	}
	
#endregion Properties

#region Destructor
	
	protected override void OnDestroy()
	{
		m_children.Clear();

		base.OnDestroy();
	}

#endregion Destructor

#region Core


	/// <summary>
	/// Destroys every child GameObject, walking from the end, then empties the list. Unity performs
	/// the destruction at the end of the frame, so the objects still exist until then.
	/// </summary>
	public virtual void Clear()
	{
		for (int i = m_children.Count()-1; i >= 0; i--)
		{
			Destroy( m_children[i].gameObject );
		}
		m_children.Clear();
	}
	

	/// <summary>
	/// Null is ignored. The parent link is set even for a child already in the list, but the list
	/// never holds the same child twice. Each call marks scrolling dirty because the scroll limits
	/// depend on the children.
	/// </summary>
	public virtual void AddToChildList(T component)
	{
		if (component != null)
		{
			component.parent = this;
			
			if (!m_children.Contains(component))
			{
				m_children.Add(component);
			}

			SetDirty( UIComponentDirty.Scroll );
		}
	}


	/// <summary>
	/// Non-generic entry point; the cast to T throws InvalidCastException when component is not a
	/// T.
	/// </summary>
	public override void RemoveChild(IAirshipUIComponent component)
	{
		RemoveChild( (T) component );
	}
	

	/// <summary>
	/// Only a direct child is unlinked and removed; anything else, including null, is ignored
	/// without error.
	/// </summary>
	public virtual void RemoveChild(T component)
	{
		if (component != null)
		{
			if( m_children.Contains(component) )
			{
				component.parent = null;
				m_children.Remove(component);
				SetDirty( UIComponentDirty.Scroll );
			}
		}
	}
	

	/// <summary>
	/// Linear search with Equals; returns -1 for null or for a component not in the list.
	/// </summary>
	public virtual int FindChildIndex(T value)
	{
		if (value == null)
		{
			return -1;
		}
		for (int i = 0; i < m_children.Count; i++)
		{
			if (value.Equals(m_children[i]))
				return i;
		}
		return -1;
	}
	
	/// <summary>
	/// Out-of-range indexes return default(T), which is null for reference types, instead of
	/// throwing.
	/// </summary>
	public virtual T GetChildByIndex(int index)
	{
		if (index >= 0
		    && index < m_children.Count())
		{
			return m_children[index];
		}
		return default(T);
	}

	public virtual int GetChildCount()
	{
		return m_children.Count();
	}
	
	/// <summary>
	/// Guard for callers: throws ArgumentException when child is null or is not a direct child of
	/// this container.
	/// </summary>
	public void ValidateChildInContainer( T child)
	{
		if( child == null ||
			!m_children.Contains(child) )
		{
			throw new ArgumentException(string.Format("IAirshipUIComponent {0} is not part of AirshipUIContainer {1}", child, this));
		}
	}

#endregion Core

	/// <summary>
	/// Instantiates template under cachedTransform, keeping its local layout because
	/// worldPositionStays is false. The copy is registered and activated only when its root carries
	/// a T; otherwise the method returns null.
	/// </summary>
	public virtual GameObject AddComponent( GameObject template )
	{
		if (template == null)
		{
			return null;
		}
		GameObject newChildObject = Instantiate( template, cachedTransform, false );
		T childComponent = newChildObject.GetComponent<T>();

		if (childComponent != null)
		{
			AddToChildList(childComponent);
			newChildObject.SetActive (true);
			return newChildObject;
		}

		return null;
	}
	
	/// <summary>
	/// Returns the live list, not a copy, so a caller that modifies it bypasses AddToChildList and
	/// RemoveChild, along with their parent links and dirty flag.
	/// </summary>
	public virtual List<T> GetChildren()
	{
		return m_children;
	}

	/// <summary>
	/// Walks the hierarchy depth-first and stops at the first T on each branch, so components below
	/// a child T are not added here; a nested container collects its own children in its Awake.
	/// </summary>
	protected virtual void CollectChildrenRecursive(Transform currentTransform)
	{
		foreach (Transform childTransform in currentTransform)
		{ 
			T comp = childTransform.gameObject.GetComponent<T>();
			if (childTransform.gameObject != null
				&& comp != null)
			{
				AddToChildList( comp );
			}
			else
			{			
				CollectChildrenRecursive(childTransform);			
			}
		}
	}
	
	/// <summary>
	/// Setting the parent also re-reads the ScrollRect and Mask from the transform parent and
	/// subscribes OnScrollRectValueChanged when scrolling is enabled. With no transform parent,
	/// both references are cleared and the listener is removed.
	/// </summary>
	public override IAirshipUIComponent parent
	{ 
		set
		{
			base.parent = value;
			if (transform.parent != null)
			{
				parentScrollRect = transform.parent.gameObject.GetComponent<ScrollRect>();
				mask = transform.parent.gameObject.GetComponent<Mask>();

				if( parentScrollRect != null && 
					m_scrollingProperties.scrollEnabled)
				{
					parentScrollRect.onValueChanged.AddListener(OnScrollRectValueChanged);
				}
			}
			else
			{
				if ( parentScrollRect != null )
				{
					parentScrollRect.onValueChanged.RemoveListener(OnScrollRectValueChanged);
				}
				parentScrollRect = null;
				mask = null;
			}
		} 
		
	}
	
#region Scroll handling
	
	private float minScrollX
	{
		get { return originLocation.x; }
	}
	private float minScrollY
	{
		get { return originLocation.y; }
	}
	/// <summary>
	/// Largest scroll offset at which an active child ends at the mask's right edge, never below 0.
	/// Example: origin x 0, child at anchored x -500 and 100 wide, mask 300 wide gives 0 - (-500) =
	/// 500, minus (300 - 100) = 300.
	/// </summary>
	private float maxScrollX
	{
		get
		{
			float maxX = 0.0f;
			float maskWidth = mask != null ? mask.rectTransform.rect.width : 0.0f;
			Vector2 childScrollTarget;
			foreach( T child in m_children )
			{
				if( child.gameObject.activeInHierarchy )
				{
					childScrollTarget = originLocation - child.rectTransform.anchoredPosition;
					childScrollTarget.x -= maskWidth - child.rectTransform.rect.width;
					if( childScrollTarget.x > maxX )
					{
						maxX = childScrollTarget.x;
					}
				}
			}	
			return maxX;
		}
	}
	/// <summary>
	/// Same rule as maxScrollX using heights. With no mask, the mask height counts as 0, so the
	/// limit becomes the child's offset plus its own height.
	/// </summary>
	private float maxScrollY
	{
		get
		{
			float maxY = 0.0f;
			float maskHeight = mask != null ? mask.rectTransform.rect.height : 0.0f;
			Vector2 childScrollTarget;
			foreach( T child in m_children )
			{
				if( child.gameObject.activeInHierarchy )
				{
					childScrollTarget = originLocation - child.rectTransform.anchoredPosition;
					childScrollTarget.y -= maskHeight - child.rectTransform.rect.height;
					if( childScrollTarget.y > maxY )
					{
						maxY = childScrollTarget.y;
					}
				}
			}	
			return maxY;
		}
	}

	public void ScrollImmediately()
	{
		// The next two Update passes that find the position off target jump straight there instead
		// of lerping.
		m_immedateScrollUpdateFrames = 2;
	}
	
	public void ResetScroll()
	{
		// Snaps back to the start position instead of easing toward it.
		ScrollImmediately();
		scrollTarget = originLocation;
	}

	/// <summary>
	/// Three cases: in scrollbar mode the target follows the real position; otherwise the position
	/// jumps or lerps toward the target; once they match, pending snap frames are dropped. Arrow
	/// visibility is refreshed only while the Scroll flag is dirty.
	/// </summary>
	protected void UpdateScroll()
	{
		if( m_mouseScrollUpdate )
		{
			scrollTarget = rectTransform.anchoredPosition;
		}
		else if( scrollTarget != rectTransform.anchoredPosition )	
		{
			if( m_immedateScrollUpdateFrames > 0 )
			{
				rectTransform.anchoredPosition = scrollTarget;
				m_immedateScrollUpdateFrames--;
			}
			else
			{
				rectTransform.anchoredPosition = Vector2.Lerp( rectTransform.anchoredPosition, scrollTarget, ScrollMoveDelta  );
			}
		}
		else
		{
			m_immedateScrollUpdateFrames = 0;
		}
		
		// Each arrow shows only when a mask exists and the target is not at that side's limit, for
		// example upArrow only when y is above minScrollY.
		if( IsDirty(UIComponentDirty.Scroll) )
		{
			if (m_scrollingProperties.leftArrow != null)
			{
				m_scrollingProperties.leftArrow.SetActive(mask != null && scrollTarget.x > minScrollX);
			}
			if (m_scrollingProperties.rightArrow != null)
			{
				m_scrollingProperties.rightArrow.SetActive(mask != null && scrollTarget.x < maxScrollX);
			}
			if (m_scrollingProperties.upArrow != null)
			{
				m_scrollingProperties.upArrow.SetActive(mask != null && scrollTarget.y > minScrollY);
			}
			if (m_scrollingProperties.downArrow != null)
			{
				m_scrollingProperties.downArrow.SetActive(mask != null && scrollTarget.y < maxScrollY);
			}
		}
	}

	/// <summary>
	/// Pins any axis the parent ScrollRect does not scroll to the origin, so a target cannot move
	/// the content along a disabled axis.
	/// </summary>
	private void NormalizePoint( ref Vector2 point )
	{
		if (parentScrollRect != null)
		{
			if (!parentScrollRect.vertical)
			{
				point.y = originLocation.y;
			}
			if (!parentScrollRect.horizontal)
			{
				point.x = originLocation.x;
			}
		}
	}
	
	/// <summary>
	/// Ignored unless scrolling is enabled and a parent ScrollRect exists. A new target leaves
	/// scrollbar mode, so UpdateScroll starts moving the content again.
	/// </summary>
	public void ScrollToPoint(Vector2 point)
	{
		if (m_scrollingProperties.scrollEnabled
			&& parentScrollRect != null)
		{
			NormalizePoint(ref point);

			if (scrollTarget != point)
			{
				m_mouseScrollUpdate = false;
				scrollTarget = point;
			}
		}
	}
	
	/// <summary>
	/// Returns the smallest change of scrollTarget that brings the child inside the mask, or the
	/// current target when the mask or ScrollRect is missing. Vertical example: origin y 0, child
	/// at anchored y -400 and 100 high, mask 300 high, target 0. The child target is 400, and 400 +
	/// 100 &gt; 0 + 300, so the new y = 0 - ((-400 - 100) + 300) = 200, which shows 200 to 500.
	/// </summary>
	protected Vector2 GetClosestPointToMakeVisibleInMask(RectTransform childRectTransform)
	{
		if (mask == null
			|| parentScrollRect == null)
		{
			return scrollTarget;
		}
		
		Vector2 childScrollTarget = originLocation - childRectTransform.anchoredPosition;
		NormalizePoint(ref childScrollTarget);
		
		Vector2 desiredScrollTarget = scrollTarget;
		
		if (parentScrollRect.vertical)
		{
			if (scrollTarget.y > childScrollTarget.y)
			{
				//child is higher than the top of the mask
				desiredScrollTarget.y = originLocation.y - childRectTransform.anchoredPosition.y;
			}
			else if( (childScrollTarget.y + childRectTransform.rect.height) > (scrollTarget.y + mask.rectTransform.rect.height) )
			{
				//child is lower than bottom of the mask. Pull it into view as little as possible
				desiredScrollTarget.y = originLocation.y - 
					((childRectTransform.anchoredPosition.y - childRectTransform.rect.height) + mask.rectTransform.rect.height );
			}
		}
		
		if (parentScrollRect.horizontal)
		{
			if (scrollTarget.x > childScrollTarget.x)
			{
				//child is before the start of the mask
				desiredScrollTarget.x = originLocation.x - childRectTransform.anchoredPosition.x;
			}
			else if( (childScrollTarget.x + childRectTransform.rect.width) > (scrollTarget.x + mask.rectTransform.rect.width) )
			{
				//child is past the end of the mask. Pull it into view as little as possible
				desiredScrollTarget.x = originLocation.x - 
					((childRectTransform.anchoredPosition.x - childRectTransform.rect.width) + mask.rectTransform.rect.width );
			}
		}
		
		return desiredScrollTarget;
	}
	
	protected void ScrollToChild(T child)
	{
		// Called from OnChildGotFocus so a newly focused child is scrolled into view, subject to
		// the same enable and ScrollRect checks as ScrollToPoint.
		if (m_scrollingProperties.scrollEnabled
			&& parentScrollRect != null)
		{
			Vector2 newScrollPos = GetClosestPointToMakeVisibleInMask( child.rectTransform );
			ScrollToPoint(newScrollPos);
		}
	}
	
	//For mouse event tracking
	public virtual void ScrollByDelta( Vector2 scrollDelta )
	{
		if( m_scrollingProperties.scrollEnabled &&
			parentScrollRect != null )
		{
			// The vertical delta is negated, so a positive y of 1 with scrollSensitivity 10 lowers
			// target y by 10, while the horizontal delta is added as is. Each axis moves only if
			// it has a scrollbar or the matching up or left arrow configured.
			Vector2 desiredScrollTarget = scrollTarget;
			if (scrollDelta.y != 0)
			{
				if (m_scrollingProperties.verticalScrollBar != null ||
					m_scrollingProperties.upArrow != null)
				{
					desiredScrollTarget.y += -1.0f * scrollDelta.y * parentScrollRect.scrollSensitivity;	
				}		
			}

			if (scrollDelta.x != 0)
			{
				if (m_scrollingProperties.horizontalScrollBar != null ||
					m_scrollingProperties.leftArrow != null)
				{
					desiredScrollTarget.x += scrollDelta.x * parentScrollRect.scrollSensitivity;		
				}
			}

			ScrollToPoint(desiredScrollTarget);
		}
	}
	
	public void OnVerticalScrollbarValueUpdate( float value )  
	{
		// Scrollbar movement switches to scrollbar mode unless joypad focus is shown, so
		// focus-driven scrolling is not overridden while a joypad is in use.
		if (!IsJoypadFocusShown())
		{
			m_mouseScrollUpdate = true;
			SetDirty(UIComponentDirty.Scroll);
		}
	}
	
	public void OnHorizontalScrollbarValueUpdate( float value )  
	{
		if (!IsJoypadFocusShown())
		{
			m_mouseScrollUpdate = true;
			SetDirty(UIComponentDirty.Scroll);
		}
	}
	
	public virtual void OnScroll (PointerEventData eventData)
	{	
		ScrollByDelta( eventData.scrollDelta );
	}
	
	/// <summary>
	/// Empty hook for subclasses; the parent setter subscribes it to the parent ScrollRect.
	/// </summary>
	protected virtual void OnScrollRectValueChanged(Vector2 scrollDelta)
	{
	}
	
#endregion Scroll handling
	
#region Core callbacks

	protected override void Awake()
	{
		base.Awake();
		
		m_mouseScrollUpdate = false;
		
		// Scrollbar listeners are added only when scrolling is enabled. Children are collected
		// last, so the list is filled before this component's Start.
		if (m_scrollingProperties.scrollEnabled)
		{
			if (m_scrollingProperties.verticalScrollBar)
			{
				m_scrollingProperties.verticalScrollBar.onValueChanged.AddListener(OnVerticalScrollbarValueUpdate);
			}
			if (m_scrollingProperties.horizontalScrollBar != null)
			{
				m_scrollingProperties.horizontalScrollBar.onValueChanged.AddListener(OnHorizontalScrollbarValueUpdate);
			}
		}
		
		CollectChildrenRecursive(transform);
	}

	
	protected override void Start()
	{
		base.Start();
		// The chained assignment stores originLocation first, so the scrollTarget setter already
		// clamps against the new origin; before this runs, originLocation is zero.
		scrollTarget = originLocation = rectTransform.anchoredPosition;
	}
	
	protected override void Update()
	{
		if (m_scrollingProperties.scrollEnabled)
		{
			// Scrolling is updated before the base Update runs.
			UpdateScroll();
		}
		base.Update();
	}

#endregion Core callbacks

#region AirshipUIComponent

	public override bool IsFocused()
	{
		// containers are never really focused, they look to pass it on.
		return false;
	}
	
	/// <summary>
	/// Uses the transform hierarchy, so focus on a descendant at any depth counts, even one that is
	/// not in m_children.
	/// </summary>
	public bool IsChildFocused()
	{
		IAirshipUIComponent current = GetCurrentFocus();
		if (current != null)
		{
			return current.cachedTransform.IsChildOf(cachedTransform);
		}
		return false;
	}

	public override IAirshipUIComponent GetNextFocusable()
	{
		// Returns null when this container is not focusable or inactive; otherwise returns what
		// the first child, in list order, yields as focusable.
		if (!focusable || !gameObject.activeInHierarchy)
		{
			return null;
		}
		IAirshipUIComponent nextFocus = null;
		for (int i = 0; i < m_children.Count; i++)
		{
			nextFocus = m_children[i].GetNextFocusable();
			if (nextFocus != null)
				break;
		}
		return nextFocus;
	}

	public override void LoseFocus()
	{
	}
	
	public virtual bool IsDirectChild( T findChild )
	{
		return m_children.Contains( findChild );
	}
	
	public virtual bool ContainsComponent( IAirshipUIComponent component )
	{
		// Matches this container itself first. Only when component is a T does it search the
		// direct children: nested containers are asked recursively, and other children are
		// compared by GameObject.
		if (component != null)
		{
			if (component.gameObject == gameObject)
			{
				return true;
			}

			if (component is T)
			{
				foreach ( T child in m_children )
				{
					if (child is IAirshipUIContainer)
					{
						// This child is a container, therefore it might contain this object.
						if ((child as IAirshipUIContainer).ContainsComponent(component))
						{
							// the nested child contains this object, must be true
							return true;
						}
					}
					else if (component.gameObject == child.gameObject)
					{
						// no nesting is done, therefore this object must be this child
						return true;
					}
				}
			}
		}
		
		return false;
	}
	
	public override bool ContainsCurrentFocus()
	{
		return ContainsComponent(GetCurrentFocus());
	}

	public override bool TakeFocus()
	{
		// Returns true without moving focus if the current focus is already inside; otherwise
		// hands focus to the first focusable child and reports whether one existed.
		if (!focusable || !gameObject.activeInHierarchy)
		{
			return false;
		}
		if (ContainsCurrentFocus())
		{
			return true;
		}
		IAirshipUIComponent child = GetNextFocusable();
		if (child != null)
		{
			child.TakeFocus();
			return true;
		}
		return false;
	}

	public override void OnChildGotFocus(IAirshipUIComponent child)
	{
		base.OnChildGotFocus(child);
		// The cast to T throws when the focused child is not a T.
		ScrollToChild( (T)child );
	}
	
	public override bool IsFlowDirectionBlocked(int actionId, UIAxisDirection axis)
	{
		if (actionId == NavigateHorizontalActionId)
		{
			if (axis == UIAxisDirection.Positive)
			{
				return m_allowedFocusMovement.blockFocusMoveRight;
			}
			else if (axis == UIAxisDirection.Negative)
			{
				return m_allowedFocusMovement.blockFocusMoveLeft;
			}
		}
		else if (actionId == NavigateVerticalActionId)
		{
			if (axis == UIAxisDirection.Positive)
			{
				return m_allowedFocusMovement.blockFocusMoveUp;
			}
			else if (axis == UIAxisDirection.Negative)
			{
				return m_allowedFocusMovement.blockFocusMoveDown;
			}
		}
		return base.IsFlowDirectionBlocked(actionId, axis);
	}

	public override bool AmICloser(out IAirshipUIComponent closestObject, UIInputEvent evt, IAirshipUIComponent target, IAirshipUIComponent competitor, bool onlyFocusable, bool hardFocusDirection)
	{
		// Threads closestObject through every child, each getting the previous winner as
		// competitor and this container's own hardFocusDirection setting. If any child won, the
		// result is that child's pick, or this container when SelfFocusOnClosestChild is set; if
		// none won, it returns false.
		closestObject = competitor;
		if (!focusable && onlyFocusable)
		{
			return false;
		}
		int cc = GetChildCount();
		bool childrenAreCloser = false;
		for (int i = 0; i < cc; i++)
		{
			if (m_children[i].AmICloser(out closestObject, evt, target, closestObject, onlyFocusable, m_allowedFocusMovement.hardFocusDirection))
			{
				childrenAreCloser = true;
			}
		}

		if (childrenAreCloser)
		{
			closestObject = m_allowedFocusMovement.SelfFocusOnClosestChild ? this : closestObject;
			return true;
		}
		return false;
	}

	public override bool HandleUIInputEvent(UIInputEvent evt, IAirshipUIComponent bubbledFromChild = null)
	{
		// Handles only presses of direction actions here. Unless the source child blocks that
		// direction, each enabled, focusable child other than the source competes for being
		// closest to the current focus, or to this container if nothing is focused, and the winner
		// takes focus. A blocked direction raises caughtUIInputBlock with the action, axis and the
		// source's path, and counts as handled.
		bool handled = false;

		if( evt.state==UIKeyState.Pressed && AirshipUIManager.IsDirection(evt.actionId) )
		{
			if( !bubbledFromChild.IsFlowDirectionBlocked(evt.actionId, evt.axis) )
			{
				IAirshipUIComponent closest = null;
				IAirshipUIComponent target = GetCurrentFocus();
				if( target == null )
				{ 
					target = this;
				}
				for (int i = 0; i < GetChildCount(); i++)
				{
					if (m_children[i].IsUIEnabled())
					{
						// Casting both sides to object makes this a reference comparison.
						if ( m_children[i].focusable && (object)m_children[i] != (object)bubbledFromChild)
						{
							m_children[i].AmICloser( out closest, evt, target, closest, true, m_allowedFocusMovement.hardFocusDirection );
						}
					}
				}
				if( closest != null )
				{
					closest.TakeFocus();
					handled = true;
				}
				
			}
			else
			{
				GenericContainer data = new GenericContainer();
				data.Set("actionId", evt.actionId);
				data.Set("axis", evt.axis);
				data.Set("componentPath", bubbledFromChild.gameObject.GetPath());			

				SimpleEventSystem.Instance.NotifyEvent("caughtUIInputBlock", data);

				handled = true;
			}
		}
		if( !handled )
		{
			// Unhandled input, including a direction press that found no closer child, goes to the
			// base implementation with this container passed as the source.
			handled = base.HandleUIInputEvent( evt, this );
		}
		
		return handled;
	}

	#endregion AirshipUIComponent
}


} // BC
