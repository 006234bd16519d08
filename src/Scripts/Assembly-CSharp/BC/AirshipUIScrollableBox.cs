/*
 * Moves a UI element's anchored position inside a parent ScrollRect. Each frame it either eases
 * toward a clamped scroll target or jumps straight to it. Assigning the UI parent caches the
 * transform parent's RectTransform, ScrollRect and Mask, and the scroll limits and arrow
 * indicators read these. Directional input and the Scroll* calls shift the target by a fixed step.
 * Scrollbar changes switch to a tracking mode, where the target follows the current position.
 * Start must run before scrolling, because originLocation, the lower limit on both axes and the
 * reset point, is captured there.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Rewired;

namespace BC
{
	public class AirshipUIScrollableBox: AirshipUIComponent
	{
		/// <summary>
		/// Distance each ScrollLeft/Right/Up/Down call adds to the current target, e.g. a target y
		/// of 100 becomes 150 after ScrollDown.
		/// </summary>
		public const float ScrollMoveAmount = 50.0f;
		/// <summary>
		/// Fraction of the remaining gap covered per eased UpdateScroll call: a gap of 100 becomes
		/// 85, then 72.25, so the motion slows and only approaches the target.
		/// </summary>
		public const float ScrollMoveDelta = 0.15f;

		/// <summary>
		/// Anchored position captured in Start; it is the minimum scroll on both axes and the
		/// position ResetScroll returns to.
		/// </summary>
		Vector2 originLocation { get; set; }

		[Space(5)]
		[SerializeField]
		ScrollingProperties m_scrollingProperties;
        
		protected Mask mask { get; set; }
		protected ScrollRect parentScrollRect { get; set; }
		protected RectTransform parentRectTransform { get; set; }
		/// <summary>
		/// Frames during which UpdateScroll snaps to the target instead of easing;
		/// ScrollImmediately sets it to 1 and the same call uses it up.
		/// </summary>
		int m_immedateScrollUpdateFrames = 0;
		private Vector2 m_scrollTarget;
		/// <summary>
		/// Looks at the sibling components of the current transform parent each time a UI parent is
		/// assigned, so the limits and arrows follow reparenting.
		/// </summary>
		public override IAirshipUIComponent parent { 
			set {
				base.parent = value;
				if (transform.parent != null)
				{
					parentRectTransform = transform.parent.GetComponent<RectTransform>();
					parentScrollRect = transform.parent.GetComponent<ScrollRect>();
					mask = transform.parent.GetComponent<Mask>();

				}
				else
				{
					// With no transform parent there is no ScrollRect or Mask, so maxScrollX/Y
					// fall back to the content size alone and UpdateScroll hides every arrow.
					parentScrollRect = null;
					mask = null;

				}
			}
		}
		
        /// <summary>
        /// Each write clamps both axes into [min, max] and marks Scroll dirty so the arrows
        /// refresh; with min y 0 and max y 300, writing y 350 stores 300. The max getters never
        /// return less than the min, so the clamp range is never inverted.
        /// </summary>
        protected Vector2 scrollTarget { 
            get
            {
                return m_scrollTarget;
            }
            set 
            {
                m_scrollTarget = value;
                m_scrollTarget.y = Mathf.Clamp(m_scrollTarget.y, minScrollY, maxScrollY);
                m_scrollTarget.x = Mathf.Clamp(m_scrollTarget.x, minScrollX, maxScrollX);
				SetDirty(UIComponentDirty.Scroll);
            }
        }
		float minScrollX { get { return originLocation.x; } }
		/// <summary>
		/// Content width minus origin x minus the visible width, taken from the viewport if set,
		/// else from the parent rect; e.g. width 800, origin 0, viewport 300 gives 500. Without a
		/// horizontal ScrollRect no visible width is subtracted.
		/// </summary>
		float maxScrollX { get {
				if (parentScrollRect != null && parentScrollRect.horizontal 
					&& parentScrollRect.viewport != null)
				{
					return Mathf.Max(minScrollX, rectTransform.rect.width - originLocation.x - parentScrollRect.viewport.rect.width);
				}
				else if (parentScrollRect != null && parentScrollRect.horizontal && parentRectTransform != null)
				{
					return Mathf.Max(minScrollX, rectTransform.rect.width - originLocation.x - parentRectTransform.rect.width);
				}

                return Mathf.Max(minScrollX, rectTransform.rect.width - originLocation.x);

			} 
		}

        float minScrollY { get { return originLocation.y; } }
        /// <summary>
        /// Vertical counterpart: height 1000, origin y 0 and viewport 400 give 600, and content
        /// shorter than the view clamps up to minScrollY.
        /// </summary>
        float maxScrollY { get {

				if (parentScrollRect != null && parentScrollRect.vertical)
				{
					if (parentScrollRect.viewport != null)
					{
						return Mathf.Max(minScrollY, rectTransform.rect.height - originLocation.y - parentScrollRect.viewport.rect.height);
						
					}
					else if (parentRectTransform != null)
					{
						return Mathf.Max(minScrollY, rectTransform.rect.height - originLocation.y - parentRectTransform.rect.height);
					}
				}
				return Mathf.Max(minScrollY, rectTransform.rect.height - originLocation.y);
			} 
		}
        protected override void Awake()
        {
            base.Awake();
            // Starts in target-easing mode; the listeners below switch to tracking mode when a
            // scrollbar moves.
            m_autoScrollUpdate = false;
			if (m_scrollingProperties.verticalScrollBar)
			{
				m_scrollingProperties.verticalScrollBar.onValueChanged.AddListener(OnVerticalScrollbarValueUpdate);
			}
			if (m_scrollingProperties.horizontalScrollBar != null)
			{
				m_scrollingProperties.horizontalScrollBar.onValueChanged.AddListener(OnHorizontalScrollbarValueUpdate);
			}

        }

        // Use this for initialization
        protected override void Start ()
		{
            base.Start();
            // originLocation is assigned first, so the clamp inside the scrollTarget setter
            // already uses the new origin.
            scrollTarget = originLocation = rectTransform.anchoredPosition;

		}
		/// <summary>
		/// True while something else moves the content; UpdateScroll then copies the position into
		/// the target instead of moving toward it. Scrollbar paths set it; ScrollToPoint and
		/// ResetScroll clear it.
		/// </summary>
		private bool m_autoScrollUpdate;

		// Update is called once per frame
		protected override void Update ()
		{
			// With scrolling disabled, neither movement nor arrow refresh happens here.
			if (m_scrollingProperties.scrollEnabled)
			{
				UpdateScroll();
			}
			
			base.Update();
		}

		public void OnVerticalScrollbarValueUpdate(float value)
		{
			// Scrollbar changes are ignored while joypad focus is shown, so a joypad-set target
			// keeps easing instead of being replaced by the current position.
			if (!IsJoypadFocusShown()) 
			{
				m_autoScrollUpdate = true;            
           		SetDirty(UIComponentDirty.Scroll);
			   
			}
			
		}
		public void OnHorizontalScrollbarValueUpdate(float value)
		{
			if (!IsJoypadFocusShown()) 
			{
				m_autoScrollUpdate = true;
				SetDirty(UIComponentDirty.Scroll);
			}
		
		}
		/// <summary>
		/// Without a vertical scrollbar nothing happens. Otherwise the call switches to tracking
		/// mode. With immediate, one UpdateScroll runs at once: it copies the position into the
		/// target and refreshes the arrows in the same call.
		/// </summary>
		public void SetVerticalScrollValue(float value, bool immediate = false)
		{
			if (m_scrollingProperties.verticalScrollBar != null)
			{
				m_scrollingProperties.verticalScrollBar.value = value;
				m_autoScrollUpdate = true;
				SetDirty(UIComponentDirty.Scroll);

				if (immediate)
				{
					ScrollImmediately();
				}
			}
		}

		public void AddVerticalScrollValue(float value, bool immediate = false)
		{
			if (m_scrollingProperties.verticalScrollBar != null)
			{
				// Adds to the bar's value, which a Unity Scrollbar keeps within 0 to 1.
				m_scrollingProperties.verticalScrollBar.value += value;
				m_autoScrollUpdate = true;
				SetDirty(UIComponentDirty.Scroll);
				if (immediate)
				{
					ScrollImmediately();
				}
			}
		}

		public void SetHorizontalScrollValue(float value, bool immediate = false)
		{
			if (m_scrollingProperties.horizontalScrollBar != null)
			{
				m_scrollingProperties.horizontalScrollBar.value = value;
				m_autoScrollUpdate = true;
				SetDirty(UIComponentDirty.Scroll);
				if (immediate)
				{
					ScrollImmediately();
				}
			}
		}

		public void AddHorizontalScrollValue(float value, bool immediate = false)
		{
			if (m_scrollingProperties.horizontalScrollBar != null)
			{
				m_scrollingProperties.horizontalScrollBar.value += value;
				m_autoScrollUpdate = true;
				SetDirty(UIComponentDirty.Scroll);
				if (immediate)
				{
					ScrollImmediately();
				}
			}
		}

		/// <summary>
		/// Pins each axis the ScrollRect cannot scroll to the origin; in a horizontal-only rect
		/// (120, 40) becomes (120, origin y). Without a ScrollRect the point is unchanged.
		/// </summary>
		private void NormalizePoint(ref Vector2 point)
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
        /// Leaves tracking mode and sets a normalized, clamped target, which later UpdateScroll
        /// calls ease toward.
        /// </summary>
        public void ScrollToPoint(Vector2 point)
        {
			NormalizePoint(ref point);
			m_autoScrollUpdate = false;
			scrollTarget = point;
		}

		/// <summary>
		/// Snaps to the target and clears the Scroll dirty flag after refreshing the arrows; the
		/// counter is back to 0 on return, so the next Update eases again.
		/// </summary>
		public void ScrollImmediately()
		{
			m_immedateScrollUpdateFrames = 1;
			UpdateScroll(true);
		}
		

		public void ResetScroll ()
		{
			// The target is set and tracking cleared before the snap; otherwise the snap would
			// copy the current position instead of returning to the origin.
			scrollTarget = originLocation;
			m_autoScrollUpdate = false;
			ScrollImmediately();
		}

		/// <summary>
		/// Three modes in priority order. Tracking copies the position into the target, which also
		/// marks Scroll dirty on every call. Snapping sets the position to the target. Otherwise
		/// the position eases toward the target.
		/// </summary>
		protected void UpdateScroll(bool clearFlags = false) {
			if (m_autoScrollUpdate)
			{
				scrollTarget = rectTransform.anchoredPosition;
			}
			else if (m_immedateScrollUpdateFrames > 0)
			{
				if (rectTransform.anchoredPosition != scrollTarget)
				{
					rectTransform.anchoredPosition = scrollTarget;
				}
			}
			else
			{
				rectTransform.anchoredPosition = Vector2.Lerp(rectTransform.anchoredPosition, scrollTarget, ScrollMoveDelta);
			}
			
			if (m_immedateScrollUpdateFrames > 0)
			{
				m_immedateScrollUpdateFrames--;
			}

			// Arrows refresh only while Scroll is dirty; Update passes clearFlags false, so that
			// path does not clear the flag.
			if (IsDirty(UIComponentDirty.Scroll))
			{

				if (m_scrollingProperties.leftArrow != null)
				{
					// Left/up show when the target is past the origin; right/down show when the
					// target plus the mask size is below max, e.g. y 100 + height 400 < 600 shows
					// the down arrow. All are hidden without a mask.
					m_scrollingProperties.leftArrow.SetActive(mask != null && scrollTarget.x > minScrollX);
				}
				if (m_scrollingProperties.rightArrow != null)
				{
					m_scrollingProperties.rightArrow.SetActive(mask != null && (scrollTarget.x + mask.rectTransform.rect.width) < maxScrollX);
				}
				if (m_scrollingProperties.upArrow != null)
				{
					m_scrollingProperties.upArrow.SetActive(mask != null && scrollTarget.y > (minScrollY));
				}
				if (m_scrollingProperties.downArrow != null)
				{
					m_scrollingProperties.downArrow.SetActive(mask != null && (scrollTarget.y + mask.rectTransform.rect.height) < maxScrollY);
				}

				if (clearFlags)
				{
					ClearDirty(UIComponentDirty.Scroll);
				}
			}
			
		}


        /// <summary>
        /// Steps build on the target rather than the current position, so quick presses add up
        /// while easing; ScrollToPoint clamps them, e.g. x 480 with max 500 stops at 500.
        /// </summary>
        public void ScrollLeft ()
		{
            ScrollToPoint(scrollTarget + new Vector2(-ScrollMoveAmount, 0));
		}
        
        public void ScrollRight ()
		{
            ScrollToPoint(scrollTarget + new Vector2(ScrollMoveAmount, 0));
        }

        public void ScrollUp ()
		{
            ScrollToPoint(scrollTarget + new Vector2(0, -ScrollMoveAmount));
		}
        
        public void ScrollDown ()
		{
            ScrollToPoint(scrollTarget + new Vector2(0, ScrollMoveAmount));
        }

		/// <summary>
		/// A horizontal ScrollRect takes only left/right input; otherwise a vertical one takes only
		/// up/down. The event then goes to the base handler with this component as the source, and
		/// its result is returned.
		/// </summary>
		public override bool HandleUIInputEvent(UIInputEvent evt, IAirshipUIComponent bubbledFromChild = null)
		{
			bool retValue = false;

			if (parentScrollRect != null)
			{
				if (parentScrollRect.horizontal)
				{
					if (AirshipUIManager.IsScrollRight(evt.actionId, evt.axis))
					{
						ScrollRight();
					}
					else if (AirshipUIManager.IsScrollLeft(evt.actionId, evt.axis))
					{
						ScrollLeft();
					}
				}
				else if (parentScrollRect.vertical)
				{
					if (AirshipUIManager.IsScrollUp(evt.actionId, evt.axis))
					{
						ScrollUp();
					}
					else if (AirshipUIManager.IsScrollDown(evt.actionId, evt.axis))
					{
						ScrollDown();
					}
				}
			}

			if (!retValue)
			{
				retValue = base.HandleUIInputEvent(evt, this);
			}

			return retValue;
		}

	}
	

}
