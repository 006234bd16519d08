/*
 * Sets the hero limit animator's tutorial flag and, in step, disables the combat bar animator
 * while it is on; passing false reverses both.
 */
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    public class ShowBurstUnlockAnimationInCombat : FsmStateAction
    {
        public bool enable = true;

        public override void OnEnter()
        {
            UIBehaviourSingleton<CombatUI>.Instance.heroLimitAnimator.SetBool("tutorial", enable);
            UIBehaviourSingleton<CombatUI>.Instance.combatBarAnimator.enabled = !enable;

            Finish();
        }
    }
}
