/*
 * Reads a bool parameter from the target's Animator once on state entry and sends isTrue or
 * isFalse to the FSM according to its value. The Animator is found through
 * AnimatorHelpers.GetAnimatorComponent. The action finishes in the same call whether or not an
 * event was sent.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BCPlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Sends Events based on the state of an animator bool parameter.")]
    public class AnimatorBoolParameterTest : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [Tooltip("Also search children of target GameObject for the Animator component.")]
        public FsmBool searchChildren;

        [UIHint(UIHint.Variable)]
        [Tooltip("The name of the bool parameter to test.")]
        public string parameter;

        [Tooltip("Event to send if the parameter is True.")]
        public FsmEvent isTrue;

        [Tooltip("Event to send if the parameter is False.")]
        public FsmEvent isFalse;

        /// <summary>
        /// Reset clears only the parameter name, and the other fields keep their values.
        /// </summary>
        public override void Reset()
        {
            parameter = string.Empty;
        }

		private Animator GetAnimatorHelper( bool includeChildren )
		{
			if (gameObject.GameObject != null)
			{
				// we only support a single game object.
				var _targetObject = Fsm.GetOwnerDefaultTarget(gameObject);
				if (_targetObject != null)
				{
					if (includeChildren)
					{
						return _targetObject.GetComponentInChildren<Animator>();
					}
					else
					{
						return _targetObject.GetComponent<Animator>();
					}
				}
			}
			return null;
        }

        public override void OnEnter()
        {
            Animator animator = AnimatorHelpers.GetAnimatorComponent(Fsm, gameObject, searchChildren);

            // If no animator passes IsValid or the parameter name is Blank, no event fires and
            // this action causes no transition.
            if (animator.IsValid() && !parameter.Blank()) 
            {
                bool value = animator.GetBool(parameter);
                Fsm.Event(value ? isTrue : isFalse);
            }

            Finish();
        }

        public override void OnUpdate() 
        {

        }
    }
}
