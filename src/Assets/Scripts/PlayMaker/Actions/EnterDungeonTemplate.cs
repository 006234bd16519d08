/*
 * Plays the dungeon-entry confirm sound and starts the transition into one dungeon at that
 * dungeon's own star level and the chosen difficulty, then finishes; an empty dungeon field skips
 * both steps.
 */
using BC;
using BCDungeon;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Enters dungeon template prefab.")]
	public class EnterDungeonTemplate : FsmStateAction
	{
		public override void Reset()
		{
			dungeon = null;
			difficulty = DungeonDifficulty.Difficulty1;
		}

		public override void OnEnter()
		{
			if (dungeon != null)
			{
				AkSoundEngine.PostEvent("enter_dungeon_confirm", base.Fsm.GameObject);
				BehaviourSingleton<StartDungeonTransition>.Instance.EnterDungeon(dungeon, dungeon.starLevel, difficulty);
			}	

			base.Finish();		
		}

		[Tooltip("Dungeon to enter")]
		public Dungeon dungeon;
		
		[Tooltip("Difficulty")]
		public DungeonDifficulty difficulty;
	}
}
