/*
 * Turns a list of GameObjects on or off to follow one chosen aspect of an AirshipUIComponent's
 * state. The list is refreshed at Start and on each late state update, in edit mode as well as in
 * play mode.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC {
	[RequireComponent( typeof( AirshipUIComponent ) )]
	[AddComponentMenu( "Airship/AirshipButtonSetGameObjectsActive" )]
	[ExecuteInEditMode]
	public class AirshipButtonSetGameObjectsActive : UIBehaviour {
		private enum AirshipButtonToggleCheck {
			IfDefault,   // If we're in the default state
			IfFocused,	 // If we are focused
			IfJoypadFocused, // If we are focused and need joypad focus shown
			IfSelected,  // if we are selected
			IfDisabled,   // if we are disabled
			IfHovering // if we are hovering
		}

		[SerializeField] private AirshipButtonToggleCheck m_checkFor;
		/// <summary>
		/// When false, the result is inverted: with IfHovering, the objects are hidden while the
		/// component is hovered and shown otherwise.
		/// </summary>
		[SerializeField] private bool m_setActive = true;
		[SerializeField] private List<GameObject> m_gameObjects = new List<GameObject>();

		private AirshipUIComponent airshipUIComponent { get; set; }

		protected override void Awake() {
			base.Awake();

			airshipUIComponent = GetComponent<AirshipUIComponent>();
			// Subscribing in Awake keeps the objects in step with every later state change, and
			// Start covers the state before the first one.
			airshipUIComponent.onLateStateUpdate.AddListener( OnStateUpdate );
		}

		protected override void Start() {
			base.Start();
			OnStateUpdate();
		}

		private void OnStateUpdate() {
			if ( m_checkFor == AirshipButtonToggleCheck.IfDefault ) {
				// The default, focus and disabled checks read the drawAs values, while the
				// selected and hovering checks read IsSelected and IsHovering.
				bool active = airshipUIComponent.drawAsState == UIComponentState.Default;
				if ( !m_setActive ) {
					active = !active;
				}

				// Every listed object is set on each refresh, which overwrites any active flag
				// changed elsewhere.
				foreach ( GameObject go in m_gameObjects ) {
					go.SetActive( active );
				}
			} else if ( m_checkFor == AirshipButtonToggleCheck.IfFocused ) {
				bool active = airshipUIComponent.drawAsFocused;
				if ( !m_setActive ) {
					active = !active;
				}

				foreach ( GameObject go in m_gameObjects ) {
					go.SetActive( active );
				}
			} else if ( m_checkFor == AirshipButtonToggleCheck.IfJoypadFocused ) {
				bool active = airshipUIComponent.drawAsFocused && airshipUIComponent.IsJoypadFocusShown();
				if ( !m_setActive ) {
					active = !active;
				}

				foreach ( GameObject go in m_gameObjects ) {
					go.SetActive( active );
				}
			} else if ( m_checkFor == AirshipButtonToggleCheck.IfSelected ) {
				bool active = airshipUIComponent.IsSelected();
				if ( !m_setActive ) {
					active = !active;
				}

				foreach ( GameObject go in m_gameObjects ) {
					go.SetActive( active );
				}
			} else if ( m_checkFor == AirshipButtonToggleCheck.IfDisabled ) {
				bool active = airshipUIComponent.drawAsDisabled;
				if ( !m_setActive ) {
					active = !active;
				}

				foreach ( GameObject go in m_gameObjects ) {
					go.SetActive( active );
				}
			} else if ( m_checkFor == AirshipButtonToggleCheck.IfHovering ) {
				bool active = airshipUIComponent.IsHovering();
				if ( !m_setActive ) {
					active = !active;
				}

				foreach ( GameObject go in m_gameObjects ) {
					go.SetActive( active );
				}
			}
		}
	}
}
