/*
 * Sets a bool parameter on the target's Animator to the given FsmBool value once on state entry,
 * then finishes at once. The Animator comes from AnimatorHelpers.GetAnimatorComponent. If none is
 * found, the parameter name is blank or value is null, nothing is set, but the action still
 * finishes.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BCPlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship Animator")]
    [Tooltip("Sets the value of a bool parameter on an Animator.")]
    public class SetAnimatorBoolParameter : FsmStateAction
    {
        [RequiredField]
        public FsmOwnerDefault gameObject;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("The name of the parameter to set.")]
        public string parameter;

        [RequiredField]
        public FsmBool value;

        [Tooltip("Also search children of target GameObject for the Animator component.")]
        public FsmBool searchChildren;

        public override void Reset()
        {
            parameter = string.Empty;
            value = null;
        }

        public override void OnEnter()
        {
            Animator animator = AnimatorHelpers.GetAnimatorComponent(Fsm, gameObject, searchChildren);

            if (animator.IsValid() && !parameter.Blank() && value != null) 
            {
                animator.SetBool(parameter, value.Value);
            }

            Finish();
        }
    }
}
