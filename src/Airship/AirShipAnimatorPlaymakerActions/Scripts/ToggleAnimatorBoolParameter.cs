/*
 * Flips a bool parameter on an Animator found on the owner target, searching its children when
 * searchChildren is true. It reads the current value, writes its negation, and by default raises
 * the same "UpdatePathfinding" event as the int setter, with a delay of clip length plus 0.5 s.
 * The action finishes on entry.
 */
using UnityEngine;

using BC;
using BCPlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship Animator")]
	[Tooltip("Toggle an animator bool.")]
	public class ToggleAnimatorBoolParameter : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("The name of the parameter to set.")]
		public string parameter;

		[Tooltip("Also search children of target GameObject for the Animator component.")]
		public FsmBool searchChildren;

		/// <summary>
		/// The field initializer makes new instances default to raising the pathfinding event.
		/// Reset leaves this field unchanged.
		/// </summary>
		public FsmBool updatesPathfinding = true;
		
		public override void Reset()
		{
			parameter = string.Empty;
		}
		
		/// <summary>
		/// Resolves the owner default target and returns its own Animator, or the first active one
		/// in its children when includeChildren is true. It returns null when the owner has no
		/// GameObject set or the target resolves to null.
		/// </summary>
		private UnityEngine.Animator GetAnimatorHelper(bool includeChildren)
		{
			if (this.gameObject.GameObject != null)
			{
				GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(this.gameObject);
				if (ownerDefaultTarget != null)
				{
					return 
						(!includeChildren)
							? ownerDefaultTarget.GetComponent<UnityEngine.Animator>()
							: ownerDefaultTarget.GetComponentInChildren<UnityEngine.Animator>(false);
				}
			}
			return null;
		}
		
		public override void OnEnter()
		{
			Animator animator = AnimatorHelpers.GetAnimatorComponent(this.Fsm, this.gameObject, this.searchChildren);
			if( animator.IsValid() && !this.parameter.Blank() )
			{
				// The value written depends on the state read here. Running the action twice
				// returns the parameter to where it started.
				bool toggleOff = animator.GetBool( this.parameter );
				animator.SetBool( this.parameter, !toggleOff );
				if( updatesPathfinding.Value )
				{
					GenericContainer container = new GenericContainer();
					container.Set("object", animator.gameObject);
					AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
					// For example, a 2 s clip on layer 0 gives a 2.5 s delay, and an empty layer
					// gives 0.5 s.
					container.Set("updateDelayTime", (clipInfo.Length > 0 ? clipInfo[0].clip.length : 0f) + 0.5f);
					Singleton<SimpleEventSystem>.Instance.NotifyEvent("UpdatePathfinding", container);
				}
			}
			Finish();
		}
	}
}
