/*
 * Starts the transition into a dungeon set with the chosen scenario index and difficulty, then
 * finishes at once; with no dungeon set assigned, nothing happens.
 */
using BC;
using BCDungeon;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Enters dungeon prefab.")]
	public class EnterDungeon : FsmStateAction
	{
		public override void Reset()
		{
			dungeon = null;
			// Reset defaults to scenario 0 and the first difficulty.
			scenarioIndex = 0;
			difficulty = DungeonDifficulty.Difficulty1;
		}

		public override void OnEnter()
		{
			if (dungeon != null)
			{
				BehaviourSingleton<StartDungeonTransition>.Instance.EnterDungeonSet(dungeon, scenarioIndex.Value, difficulty);
			}	

			base.Finish();		
		}

		[Tooltip("Dungeon set to enter")]
		public DungeonSet dungeon;
		
		[Tooltip("Scenario Index.")]
		public FsmInt scenarioIndex;
		
		[Tooltip("Difficulty")]
		public DungeonDifficulty difficulty;
	}
}
