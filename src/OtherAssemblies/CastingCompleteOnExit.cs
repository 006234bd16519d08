/*
 * When an animator state exits, tells the CombatFighter on the animated object's parent that its
 * perform has ended.
 */
using UnityEngine;

public class CastingCompleteOnExit : StateMachineBehaviour
{
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
	{
		CombatFighter fighter = animator.gameObject.transform.parent.gameObject.GetComponent<CombatFighter>();
		fighter.OnPerformEnded();
	}
}
