/*
 * Flags the current save for new game plus, then enters the assigned dungeon at its star level on
 * Difficulty1 and finishes.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Begins NG+ with the current save game.")]
	public class StartNewGamePlus : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Dungeon to begin game in")]
		public Dungeon dungeon;
		
		public override void Reset()
		{
			this.dungeon = null;
		}
		
		public override void OnEnter()
		{
			// The flag is set before the dungeon transition starts.
			Singleton<GameState>.Instance.SetNewGamePlus();
			BehaviourSingleton<StartDungeonTransition>.Instance.EnterDungeon(dungeon, dungeon.starLevel, BCDungeon.DungeonDifficulty.Difficulty1, false);
			Finish();
		}
	}
}
