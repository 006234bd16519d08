/*
 * Finishes as soon as it is entered and shows nothing; Reset only clears the target GameObject.
 */
namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Show Flask Select screen")]

    public class ShowFlaskSelectScreen : FsmStateAction
    {
        [Tooltip("The GameObject to send FSM events to.")]
        public FsmOwnerDefault gameObject;

        public override void Reset()
        {
            gameObject = null;
        }

        public override void OnEnter()
        {
            Finish();
        }
    }
}
