/*
 * Opens the arena difficulty menu with the configured difficulty list and rewards, and finishes
 * once the arena UI stops showing a menu. With no ArenaUI present it finishes right away.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Airship")]
    [Tooltip("Show Difficulty Select for Battle Arena")]
    public class ShowBattleArenaDifficulty : FsmStateAction
    {
        public BattleArenaRewards rewards;
        /// <summary>
        /// Defaults to an empty array rather than null.
        /// </summary>
        public BattleArenaParams[] m_difficultyList = new BattleArenaParams[0];

        public override void OnEnter()
        {
            if (ArenaUI.Exists)
            {
                ArenaUI.Instance.GoDifficulty(m_difficultyList, rewards);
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
