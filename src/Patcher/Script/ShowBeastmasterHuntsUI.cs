/*
 * Opens the Beastmaster hunts UI and polls it each update, finishing once it reports it is no
 * longer shown.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Show the Beastmaster Hunts UI")]
    public class ShowBeastmasterHuntsUI : FsmStateAction
    {
        public override void OnEnter()
        {
            BeastmasterUI.Instance.Show();
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (!BeastmasterUI.Instance.IsShown())
            {
                Finish();
            }
        }
    }
}
