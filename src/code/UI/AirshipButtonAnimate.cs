/*
 * Mirrors an AirshipUIComponent's focus, selection, hover and disabled status into Animator bool
 * parameters. It does this whenever the component raises its late state update, and once at Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC {
	[RequireComponent( typeof( AirshipUIComponent ) )]
	[RequireComponent( typeof( Animator ) )]
	[AddComponentMenu( "Airship/AirshipButtonAnimate" )]
	[DisallowMultipleComponent]
	public class AirshipButtonAnimate : UIBehaviour {
		private AirshipUIComponent airshipComponent { get; set; }
		private Animator animator { get; set; }

		protected override void Awake() {
			base.Awake();
			airshipComponent = GetComponent<AirshipUIComponent>();
			animator = GetComponent<Animator>();
			// Subscribed in Awake so that no later state update is missed.
			airshipComponent.onLateStateUpdate.AddListener( OnStateUpdate );
		}

		protected override void Start() {
			base.Start();
			// Start pushes the initial values, since no state update may have fired yet.
			OnStateUpdate();
		}

		private void OnStateUpdate() {
		    // Each parameter is set only if the controller declares it, so a controller can use
		    // any subset of these names.
		    if ( animator.HasParameter( "focused" ) ) {
				animator.SetBool( "focused", airshipComponent.IsFocused() );
			}

			if ( animator.HasParameter( "joypadFocused" ) ) {
				animator.SetBool( "joypadFocused", airshipComponent.IsFocused() && airshipComponent.IsJoypadFocusShown() );
			}

			if ( animator.HasParameter( "selected" ) ) {
				animator.SetBool( "selected", airshipComponent.IsSelected() );
			}

			if ( animator.HasParameter( "hovering" ) ) {
				animator.SetBool( "hovering", airshipComponent.IsHovering() );
			}

			if ( animator.HasParameter( "selectedOrFocused" ) ) {
				animator.SetBool( "selectedOrFocused", airshipComponent.IsSelected() || airshipComponent.IsFocused() );
			}

			if ( animator.HasParameter( "disabled" ) ) {
				animator.SetBool( "disabled", airshipComponent.drawAsDisabled );
			}
		}

	}

}
