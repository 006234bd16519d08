/*
 * Keeps a set of AirshipButtons in which at most one is selected, tracked by an index into the
 * container's child list. Each added button gets a listener on its onEarlySelectUpdate, so
 * selecting or deselecting a button directly also updates the group. The group's own select calls
 * flip button flags, and they rely on the setter ignoring unchanged values to stop the re-entry
 * this causes. Buttons can be cloned at runtime from a default template, which Awake hides and
 * parents under the group.
 */
using UnityEngine;

namespace BC {
	[AddComponentMenu( "Airship/AirshipButtonGroup" )]
	[DisallowMultipleComponent]
	public class AirshipButtonGroup : AirshipUIContainerBase<AirshipButton> {
		[Space( 5 )]
		[Header( "Button Group Properties" )]
		public GameObject m_defaultButtonTemplate = null;

		private bool m_initialized = false;

		/// <summary>
		/// -1 means no button is selected.
		/// </summary>
		private int m_selectedIndex = -1;

		public virtual int selectedIndex {
			get {
				return m_selectedIndex;
			}
			protected set {
				m_selectedIndex = value;
			}
		}

		public virtual AirshipButton selectedButton {
			get {
				return GetChildByIndex( selectedIndex );
			}
			protected set {
				selectedIndex = FindChildIndex( value );
			}
		}

		public virtual bool SelectButton( AirshipButton btn ) {
			// Returns false when btn is already selected or is not a direct child, and null clears
			// the selection. Clearing the old button fires its listener, which calls back into
			// SelectButton(null) before selectedButton is reassigned.
			if ( selectedButton == btn ) {
				return false;
			}

			if ( ( btn == null ) || IsDirectChild( btn ) ) {
				if ( selectedButton != null ) {
					selectedButton.selected = false;
				}

				selectedButton = btn;

				if ( btn != null ) {
					btn.selected = true;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Unlike SelectButton, this acts even when the index is already selected, turning that
		/// button off and on again.
		/// </summary>
		public virtual AirshipButton SelectButtonByIndex( int index ) {
			if ( selectedButton != null ) {
				selectedButton.selected = false;
			}

			selectedIndex = index;
			AirshipButton last = selectedButton;

			if ( last != null ) {
				last.selected = true;
			}

			return last;
		}

		/// <summary>
		/// Steps by delta from the current index, wrapping once and skipping children whose
		/// GameObject is inactive. With four children, index 3 and delta 1, check becomes 4, wraps
		/// to 0, and child 0 is selected if it is active. A second wrap reselects the current
		/// index.
		/// </summary>
		public AirshipButton SelectButtonByDelta( int delta ) {
			bool looped = false;
			int check = selectedIndex;

			// find currently selected / loop as needed
			while ( ( selectedIndex == check ) || !GetChildByIndex( check ).gameObject.activeSelf ) {
				check = check + delta;
				if ( check >= m_children.Count ) {
					// if we've already looped, we're at the end
					if ( looped ) {
						return SelectButtonByIndex( selectedIndex );
					}
					check = check % m_children.Count;
					looped = true;
				}

				if ( check < 0 ) {
					// if we've already looped, we're at the end
					if ( looped ) {
						return SelectButtonByIndex( selectedIndex );
					}

					check = check + m_children.Count;
					looped = true;
				}
			}

			return SelectButtonByIndex( check );
		}

		public virtual void DeselectButton( AirshipButton button ) {
			SelectButton( null );
		}

		public virtual void DeselectButtons() {
			SelectButton( null );
		}

		public override void Clear() {
			if ( !m_initialized ) {
				Awake();
			}

			selectedButton = null;

			base.Clear();
		}

		public override void AddToChildList( AirshipButton component ) {
			if ( component != null ) {
				// The hidden template is parented under the group, so it is skipped when children
				// are collected.
				if ( component.gameObject == m_defaultButtonTemplate ) {
					return;
				}

				base.AddToChildList( component );

				component.onEarlySelectUpdate.AddListener( () => {
					if ( component.selected ) {
						SelectButton( component );
					} else if ( selectedButton == component ) {
						DeselectButton( component );
					}
				} );


				// An index that was set before this child was added is honoured now, which selects
				// the button and scrolls to it.
				if ( selectedIndex == FindChildIndex( component ) ) {
					component.selected = true;
					ScrollImmediately();
				}
			}
		}

		protected override void CollectChildrenRecursive( Transform currentTransform ) {
			foreach ( Transform child in currentTransform ) {
				// Despite the name, only direct children that are active themselves are visited.
				// Those without an AirshipButton yield null, which AddToChildList ignores.
				if ( child.gameObject.activeSelf ) {
					AirshipButton cb = child.gameObject.GetComponent<AirshipButton>();
					AddToChildList( cb );
				}
			}
		}

		protected override void Awake() {
			if ( !m_initialized ) {
				base.Awake();

				if ( m_defaultButtonTemplate != null ) {
					AirshipButton newBtn = m_defaultButtonTemplate.GetComponent<AirshipButton>();
					if ( newBtn == null ) {
						FatalError.Halt( string.Format( "defaultButtonTemplate {0} is not an AirshipButton", m_defaultButtonTemplate.GetPath() ) );
					}
					// For example, a template named Row becomes Row-, and AddButton then names its
					// clones Row-0, Row-1 and so on from the child count.
					m_defaultButtonTemplate.name = string.Format( "{0}-", m_defaultButtonTemplate.name );
					m_defaultButtonTemplate.SetActive( false );
					m_defaultButtonTemplate.transform.SetParent( cachedTransform );
				}

				m_initialized = true;
			}
		}

		public override IAirshipUIComponent GetNextFocusable() {
			if ( !focusable || !gameObject.activeInHierarchy ) {
				return null;
			}

			if ( ( selectedButton != null ) && ( selectedButton.GetNextFocusable() != null ) ) {
				return selectedButton.GetNextFocusable();
			}

			return base.GetNextFocusable();
		}

		public AirshipButton AddButton( GameObject template = null ) {
			if ( !m_initialized ) {
				Awake();
			}

			// A template without an AirshipButton is dropped rather than replaced by the default,
			// so the call returns null.
			if ( template != null ) {
				AirshipButton cb = template.GetComponent<AirshipButton>();
				if ( cb == null ) {
					template = null;
				}
			} else {
				template = m_defaultButtonTemplate;
			}

			if ( template != null ) {
				GameObject newBtn = GameObject.Instantiate( template, cachedTransform, false );

				IAirshipUIComponent newUiComponent = newBtn.GetComponent<IAirshipUIComponent>();

				if ( newUiComponent != null ) {
					AirshipButton cb = newBtn.GetComponent<AirshipButton>();
					newBtn.SetActive( true );
					newBtn.name = string.Format( "{0}{1}", template.name, GetChildCount() );

					AddToChildList( cb );

					cb.transform.localScale = new Vector3( 1, 1, 1 );

					return cb;
				}
			}

			return null;
		}

		public GameObject AddButtonReturnGameObject( GameObject template = null ) {
			AirshipButton ab = AddButton( template );
			return ab != null ? ab.gameObject : null;
		}

	}

}
