/*
 * Switches the arena UI to its score-only view and finishes at once, without waiting for the view
 * to close.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Show Score Card for Battle Arena")]
    public class ShowBattleArenaScoreCard : FsmStateAction
    {
        public override void OnEnter()
        {
            ArenaUI.Instance.GoScoreOnly();
            Finish();
        }
    }
}
