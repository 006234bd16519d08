/*
 * Opens the party select screen and waits until it is hidden again. When no PartySelect singleton
 * exists it finishes at once instead of showing anything.
 */
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Show Party Select screen")]

    public class ShowPartySelectScreen : FsmStateAction
    {
        [Tooltip("The GameObject to send FSM events to.")]
        public FsmOwnerDefault gameObject;

        public override void Reset()
        {
            gameObject = null;
        }

        public override void OnEnter()
        {
            if(BehaviourSingleton<BC.PartySelect>.Exists)
            {
                BehaviourSingleton<BC.PartySelect>.Instance.Show();
            }
            else
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();

            // Polled each update; the action ends as soon as isShown turns false.
            if(!BehaviourSingleton<BC.PartySelect>.Instance.isShown)
            {
                Finish();
            }
        }
    }
}
