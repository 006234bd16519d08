/*
 * Finds the Animator on a PlayMaker action's target GameObject, resolved through the FSM, and
 * searches children too when searchChildren is set. A null searchChildren counts as false. A null
 * target returns null.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace BCPlayMaker
{
    public class AnimatorHelpers
    {
        public static Animator GetAnimatorComponent(Fsm fsm, FsmOwnerDefault gameObject, FsmBool searchChildren) 
        {
            bool findChildren = searchChildren != null ? searchChildren.Value : false;

            if (gameObject != null) 
            {
                var owner = fsm.GetOwnerDefaultTarget(gameObject);

                if (owner != null) 
                {
                    if (findChildren) 
                    {
                        return owner.GetComponentInChildren<Animator>();
                    }
                    else 
                    {
                        return owner.GetComponent<Animator>();
                    }
                }
            }

            return null;
        }


    }
}
