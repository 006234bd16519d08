/*
 * Sets an int parameter on an Animator found on the owner target, searching its children when
 * searchChildren is true. When forceUpdateOnChange is set, it then raises an "UpdatePathfinding"
 * event through SimpleEventSystem, passing the animator's GameObject and a delay, so listeners can
 * wait for the animation to play out. The action finishes in the frame it is entered.
 */
using UnityEngine;

using BC;
using BCPlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship Animator")]
	[Tooltip("Sets the value of an int parameter on an Animator.")]
	public class SetAnimatorIntParameter : FsmStateAction
	{
		[RequiredField]
		public FsmOwnerDefault gameObject;
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("The name of the parameter to set.")]
		public string parameter;

		[RequiredField]
		public FsmInt value;

		[Tooltip("Also search children of target GameObject for the Animator component.")]
		public FsmBool searchChildren;

		public FsmBool forceUpdateOnChange;
		
		public override void Reset()
		{
			parameter = string.Empty;
			value     = null;
		}
				
		public override void OnEnter()
		{
			Animator animator = AnimatorHelpers.GetAnimatorComponent(this.Fsm, this.gameObject, this.searchChildren);
			// All three checks must pass. A missing animator, a blank name or a null value skips
			// the write, and the action still finishes.
			if( animator.IsValid() && !this.parameter.Blank() && this.value != null )
			{
				animator.SetInteger( this.parameter, this.value.Value );
				if( forceUpdateOnChange.Value )
				{
					GenericContainer container = new GenericContainer();
					container.Set("object", animator.gameObject);
					AnimatorClipInfo[] clipInfo = animator.GetCurrentAnimatorClipInfo(0);
					// The delay is the length of the first clip on layer 0 plus half a second. For
					// example, a 1.2 s clip gives 1.7, and a layer with no clip gives 0.5.
					container.Set("updateDelayTime", (clipInfo.Length > 0 ? clipInfo[0].clip.length : 0f) + 0.5f);
					Singleton<SimpleEventSystem>.Instance.NotifyEvent("UpdatePathfinding", container);
				}
			}
			Finish();
		}
	}
}
