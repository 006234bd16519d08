/*
 * Opens the arena rewards menu and polls each update until ArenaUI reports no menu is showing; it
 * finishes at once when no ArenaUI exists.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Show Rewards for Battle Arena")]
    public class ShowBattleArenaRewards : FsmStateAction
    {
        public BattleArenaRewards rewards;

        public override void OnEnter()
        {
            if (ArenaUI.Exists)
            {
                ArenaUI.Instance.GoRewards(rewards);
            }
            else
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (!ArenaUI.Instance.IsShowingMenu())
            {
                Finish();
            }
        }
    }
}
