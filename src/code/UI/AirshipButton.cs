/*
 * A selectable UI button that turns left clicks and the Select input action into a selected flag,
 * according to a serialized toggle mode. Changes to the flag fire onEarlySelectUpdate at once and
 * mark the Selected dirty bit. Update then works out the visual state from selection, hover, focus
 * and enabled status, and fires the deferred selection events. Input handlers only set one-shot
 * flags for click and joypad selection, which Update consumes and clears after firing the matching
 * events.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC {
	[AddComponentMenu( "Airship/AirshipButton" )]
	[DisallowMultipleComponent]
	public class AirshipButton : AirshipUIFocusableItem {
		/// <summary>
		/// AutoOnOnly only ever turns selection on and AutoToggle flips it. Manual leaves the value
		/// unchanged and only marks it dirty, so listeners decide what it should be.
		/// </summary>
		private enum ToggleType {
			AutoOnOnly,
			AutoToggle,
			Manual
		}

		[SerializeField] private ToggleType m_toggleType = ToggleType.AutoOnOnly;

		[HideInInspector] private bool m_selected;

		[HideInInspector] public UnityEvent onEarlySelectUpdate = new UnityEvent();
		[HideInInspector] public UnityEvent onSelectUpdate = new UnityEvent();
		[HideInInspector] public UnityEvent onSelected = new UnityEvent();
		[HideInInspector] public UnityEvent onSelectedClicked = new UnityEvent();
		[HideInInspector] public UnityEvent onSelectedJoypad = new UnityEvent();
		[HideInInspector] public UnityEvent onSelectedUpdateViaJoypad = new UnityEvent();
		[HideInInspector] public UnityEvent onSelectedUpdateViaClick = new UnityEvent();

		/// <summary>
		/// One-shot markers set by the input handlers and cleared by the next Update after it fires
		/// the matching click or joypad events.
		/// </summary>
		private bool selectedViaClick { get; set; }
		private bool selectedViaJoypad { get; set; }
		/// <summary>
		/// True from a Select press until its release; IsPressed reads it.
		/// </summary>
		private bool isJoypadSelectDown { get; set; }

		protected override void Awake() {
			base.Awake();
			selectedViaJoypad = false;
			selectedViaClick = false;
			isJoypadSelectDown = false;
		}

		protected override void OnDisable() {
			base.OnDisable();
			// Fires the end-of-hover event before clearing the flags, so listeners see the hover
			// end when the button is disabled mid-hover.
			if ( isHovering ) {
				onStopHovering.Invoke();
			}
			isMouseLeftDown = false;
			isMouseRightDown = false;
			isHovering = false;
		}

		protected override void OnDestroy() {
			onEarlySelectUpdate.RemoveAllListeners();
			onSelectUpdate.RemoveAllListeners();
			onSelected.RemoveAllListeners();
			onSelectedClicked.RemoveAllListeners();
			onSelectedJoypad.RemoveAllListeners();
			onSelectedUpdateViaJoypad.RemoveAllListeners();
			onSelectedUpdateViaClick.RemoveAllListeners();
			base.OnDestroy();
		}

		public bool selected {
			get {
				return m_selected;
			}
			set {
				// Only a real change fires onEarlySelectUpdate, and it fires synchronously;
				// onSelectUpdate and onSelected follow in Update via the dirty bit. Assigning the
				// current value does nothing, which is what stops the button group's listener from
				// recursing.
				if ( m_selected != value ) {
					m_selected = value;
					onEarlySelectUpdate.Invoke();
					SetDirty( UIComponentDirty.Selected );
				}
			}
		}

		public override bool IsSelected() {
			return IsActive() && selected;
		}

		protected void HandleManualToggle() {
			SetDirty( UIComponentDirty.Selected );
		}

		public bool IsPressed() {
			return IsActive() && (( isHovering && isMouseLeftDown ) || isJoypadSelectDown );
		}

		protected override void OnLeftClick() {
			base.OnLeftClick();

			switch ( m_toggleType ) {
				case ToggleType.AutoOnOnly:
					selected = true;
					break;

				case ToggleType.AutoToggle:
					selected = !selected;
					break;

				case ToggleType.Manual:
					HandleManualToggle();
					break;

				default:
					break;
			}

			selectedViaClick = true;
			valueUpdatedViaClick = true;
		}

		public override bool HandleUIInputEvent( UIInputEvent evt, IAirshipUIComponent bubbledFromChild = null ) {
			if ( evt.state == UIKeyState.Pressed ) {
				if ( IsUIEnabled() ) {

					// Only a Select press on an enabled button is consumed here; it returns true
					// without reaching the base handler, and every other event falls through.
					if ( evt.actionId == (int)( RewiredConsts.Action.Select ) ) {
						bool oldValue = selected;

						switch ( m_toggleType ) {
							case ToggleType.AutoOnOnly:
								selected = true;
								break;

							case ToggleType.AutoToggle:
								selected = !selected;
								break;

							case ToggleType.Manual:
								HandleManualToggle();
								break;

							default:
								break;
						}

						selectedViaJoypad = true;
						valueUpdatedViaJoypad = true;
						isJoypadSelectDown = true;
						HandleOnInputEvents( evt );

						return true;
					}
				}
			} else if ( evt.state == UIKeyState.Released ) {
				if ( isJoypadSelectDown && evt.actionId == (int)( RewiredConsts.Action.Select ) ) {
					isJoypadSelectDown = false;
				}
			}

			return base.HandleUIInputEvent( evt, this );
		}

		protected override void Update() {
			// check dirty state
			bool stateDirty = IsDirty( UIComponentDirty.State );
			bool selectedDirty = IsDirty( UIComponentDirty.Selected );
			bool hoverDirty = IsDirty( UIComponentDirty.Hover );

			// The dirty flags are read before base.Update() runs, so the checks below use their
			// values from before that call.
			base.Update();

			// action state update
			if ( stateDirty ) {
				// The order sets priority: selection wins over hover and focus, and hover wins
				// over focus. For example, a disabled, unselected button that is focused but not
				// hovered becomes Focused, because that check comes before Disabled; Default
				// remains only when none apply.
				UIComponentState newState = UIComponentState.Default;

				if ( IsFocused() && IsSelected() ) {
					newState = UIComponentState.FocusedAndSelected;
				} else if ( IsSelected() && !IsUIEnabled() ) {
					newState = UIComponentState.DisabledAndSelected;
				} else if ( IsSelected() ) {
					newState = UIComponentState.Selected;
				} else if ( !IsUIEnabled() && IsHovering() ) {
					newState = UIComponentState.DisabledAndHovering;
				} else if ( IsHovering() ) {
					newState = UIComponentState.Hovering;
				} else if ( IsFocused() ) {
					newState = UIComponentState.Focused;
				} else if ( !IsUIEnabled() ) {
					newState = UIComponentState.Disabled;
				}

				state = newState;

				// Hover events fire only when the state bit is dirty in the same frame.
				if ( hoverDirty ) {
					if ( isHovering ) {
						onHovering.Invoke();
					} else {
						onStopHovering.Invoke();
					}
				}
			}

			if ( selectedDirty ) {
				onSelectUpdate.Invoke();

				if ( IsSelected() ) {
					onSelected.Invoke();
				}

				SetLateDirty( UIComponentDirty.Selected );
			}

			// A Select press on an already selected AutoOnOnly button still fires onSelectedJoypad
			// here, since only IsSelected is checked, not whether the value changed.
			if ( selectedViaJoypad ) {
				if ( IsSelected() ) {
					onSelectedJoypad.Invoke();
				}

				onSelectedUpdateViaJoypad.Invoke();
				selectedViaJoypad = false;
			}

			if ( selectedViaClick ) {
				if ( IsSelected() ) {
					onSelectedClicked.Invoke();
				}

				onSelectedUpdateViaClick.Invoke();
				selectedViaClick = false;
			}
		}

	}

}
