/*
 * A pointer-driven UI element that turns enter, exit, press and release events into hover state
 * and left, right and double-left click events, and reports value changes once per frame. Every
 * pointer handler checks IsUIEnabled and mouseEnabled, and press and release also check the shared
 * AirshipUIManager's input suppression. Hover changes are registered with that manager and
 * recorded as dirty flags. Update reads the Value flag before calling base.Update and raises the
 * value events afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

using BC;

namespace BC {
	[AddComponentMenu("Airship/AirshipUIFocusableItem")]
	[DisallowMultipleComponent]
	public class AirshipUIFocusableItem : AirshipUIComponent, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler {
		[HideInInspector]
		public UnityEvent onMouseDown = new UnityEvent();
		[HideInInspector]
		public UnityEvent onLeftClick = new UnityEvent();
		[HideInInspector]
		public UnityEvent onDoubleLeftClick = new UnityEvent();
		[HideInInspector]
		public UnityEvent onRightClick = new UnityEvent();
		[HideInInspector]
		public UnityEvent onHovering = new UnityEvent();
		[HideInInspector]
		public UnityEvent onStopHovering = new UnityEvent();
		[HideInInspector]
		public UnityEvent onEarlyValueUpdate = new UnityEvent();
		[HideInInspector]
		public UnityEvent onValueUpdate = new UnityEvent();
		[HideInInspector]
		public UnityEvent onValueUpdateViaJoypad = new UnityEvent();
		[HideInInspector]
		public UnityEvent onValueUpdateViaClick = new UnityEvent();
		[TooltipAttribute("Can the button be interacted with using a mouse?")]
		bool m_mouseEnabled = true;
		private const float DOUBLE_CLICK_TIME = 0.25f;
		/// <summary>
		/// Time.unscaledTime of the previous left click, compared in OnLeftClick against
		/// DOUBLE_CLICK_TIME; OnPointerExit sets it back to zero.
		/// </summary>
		private float m_lastLeftClickTime = 0.0f;

		public bool mouseEnabled {
			get { return m_mouseEnabled; }
			// Turning the mouse off while hovering drops the hover and marks State dirty, so the
			// drawn state stops showing the hover look.
			set {
				m_mouseEnabled = value;
				if (m_mouseEnabled == false) {
					if (isHovering == true) {
						SetDirty(UIComponentDirty.State);
						isHovering = false;
					}
				}
			}
		}

		protected bool isHovering { get; set; }
		protected bool isMouseLeftDown { get; set; }
		protected bool isMouseRightDown { get; set; }
		protected bool valueUpdatedViaClick { get; set; }
		protected bool valueUpdatedViaJoypad { get; set; }

		/// <summary>
		/// Makes sure an AirshipUISounds component exists, adding one when the GameObject has none.
		/// </summary>
		protected override void Awake () {
			base.Awake ();
			valueUpdatedViaClick = false;
			valueUpdatedViaJoypad = false;
			sounds = GetComponent<AirshipUISounds>();
			if (sounds == null) {
				sounds = gameObject.AddComponent<AirshipUISounds>();
			}

		}

		/// <summary>
		/// Marking Value dirty makes the next Update raise onValueUpdate once after each enable.
		/// </summary>
		protected override void OnEnable () {
			base.OnEnable ();
			SetDirty(UIComponentDirty.Value);
		}

		/// <summary>
		/// Listeners get onStopHovering only if the item was hovered; held-button and hover flags
		/// are then cleared.
		/// </summary>
		protected override void OnDisable () {
			base.OnDisable ();
			if (isHovering == true) {
				onStopHovering.Invoke ();
			}
			ClearClick ();
			isHovering = false;
		}

		public void ClearClick () {
			isMouseLeftDown = false;
			isMouseRightDown = false;
		}

		protected override void OnDestroy () {
			onMouseDown.RemoveAllListeners();
			onLeftClick.RemoveAllListeners();
			onDoubleLeftClick.RemoveAllListeners();
			onRightClick.RemoveAllListeners();
			onHovering.RemoveAllListeners();
			onStopHovering.RemoveAllListeners();
			onValueUpdate.RemoveAllListeners();
			onEarlyValueUpdate.RemoveAllListeners();
			onValueUpdateViaJoypad.RemoveAllListeners();
			onValueUpdateViaClick.RemoveAllListeners();
			base.OnDestroy();
		}

		/// <summary>
		/// A hover counts only while the manager reports the mouse cursor as visible.
		/// </summary>
		public override bool IsHovering() {
			return isHovering && Singleton<AirshipUIManager>.Instance.IsMouseCursorVisible();
		}

		public void OnPointerEnter(PointerEventData eventData) {
			// Repeated enter events while already hovering are ignored, so SetCurrentHover runs
			// once per entry.
			if (IsUIEnabled () == false || mouseEnabled == false || isHovering == true) {
				return;
			}
			isHovering = true;
			Singleton<AirshipUIManager>.Instance.SetCurrentHover(this);
			SetDirty(UIComponentDirty.Hover | UIComponentDirty.State);
		}
				
		public void OnPointerExit(PointerEventData eventData) {
			// Acts only while hovering, so an exit after mouseEnabled was turned off does not call
			// StopHover.
			if (isHovering == true) {
				isHovering = false;
				m_lastLeftClickTime = 0.0f;
				Singleton<AirshipUIManager>.Instance.StopHover (this);
				SetDirty(UIComponentDirty.Hover | UIComponentDirty.State);
			}
		}

		public void OnPointerDown(PointerEventData eventData) {
			if (IsUIEnabled () == false || mouseEnabled == false || Singleton<AirshipUIManager>.Instance.IsInputSuppressed () == true) {
				return;
			}
			// A left press raises onMouseDown at once, and a right press only records the held
			// button.
			if (eventData.button == PointerEventData.InputButton.Left) {
				isMouseLeftDown = true;
				onMouseDown.Invoke ();
			} else if (eventData.button == PointerEventData.InputButton.Right) {
				isMouseRightDown = true;
			}
		}

		public void OnPointerUp(PointerEventData eventData) {
			if (IsUIEnabled () == false || mouseEnabled == false || 
				(eventData.button != PointerEventData.InputButton.Left && eventData.button != PointerEventData.InputButton.Right) || 
				Singleton<AirshipUIManager>.Instance.IsInputSuppressed () == true) {
				return;
			}
			// A click happens on release only while the pointer is still over the item; releasing
			// elsewhere just clears the held-button flag.
			if (isHovering == true) {
				if (eventData.button == PointerEventData.InputButton.Left) {
					OnLeftClick ();

				} else if (eventData.button == PointerEventData.InputButton.Right) {
					OnRightClick ();
				}
			}

			if (eventData.button == PointerEventData.InputButton.Left) {
				isMouseLeftDown = false;
			} else if (eventData.button == PointerEventData.InputButton.Right) {
				isMouseRightDown = false;
			}
		}

		/// <summary>
		/// onLeftClick always fires first. onDoubleLeftClick then fires when
		/// Slomo.HasTimePassedUnscaled reports that 0.25 s have not yet passed since the previous
		/// left click. The timestamp is updated afterwards, so each click is measured from the one
		/// before it.
		/// </summary>
		protected virtual void OnLeftClick() {
			TakeFocus ();
			onLeftClick.Invoke ();
			if (!Slomo.HasTimePassedUnscaled (m_lastLeftClickTime, DOUBLE_CLICK_TIME)) {
				onDoubleLeftClick.Invoke ();
			}
			m_lastLeftClickTime = Time.unscaledTime;

		}

		protected virtual void OnRightClick() {
			TakeFocus ();
			onRightClick.Invoke ();
		}

		/// <summary>
		/// Disabled wins over focused, and focused wins over the live state; inside each group,
		/// selected wins over hovering. A disabled item that is both selected and hovered draws as
		/// DisabledAndSelected.
		/// </summary>
		public override UIComponentState drawAsState {
			get {
				if (m_drawAsDisabled) {
					if (IsSelected()) {
						return UIComponentState.DisabledAndSelected;
					}
					if (IsHovering()) {
						return UIComponentState.DisabledAndHovering;
					}
					return UIComponentState.Disabled;
				}
				if (m_drawAsFocused) {
					if (IsSelected()) {
						return UIComponentState.FocusedAndSelected;
					}
					return UIComponentState.Focused;
				}
				return state;
			}
		}

		public override void LoseFocus() {
			ResetState ();
			base.LoseFocus ();
		}

		protected override void Update () {
			// Sampled before base.Update so that this frame's value change still raises
			// onValueUpdate below.
			bool valueUpdatedThisUpdate = IsDirty(UIComponentDirty.Value);
			bool selectedUpdatedThisUpdate = IsDirty(UIComponentDirty.Selected);
			bool hoverUpdatedThisUpdate = IsDirty(UIComponentDirty.Hover);
			base.Update ();

			if (valueUpdatedThisUpdate) {
				onValueUpdate.Invoke ();
				SetLateDirty (UIComponentDirty.Value);
			}
			if (valueUpdatedViaJoypad) {
				onValueUpdateViaJoypad.Invoke ();
				valueUpdatedViaJoypad = false;
			}
			if (valueUpdatedViaClick) {
				onValueUpdateViaClick.Invoke ();
				valueUpdatedViaClick = false;
			}
		}

	}
}
