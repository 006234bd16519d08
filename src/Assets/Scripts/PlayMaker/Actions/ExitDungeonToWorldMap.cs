/*
 * Sends the party from the current dungeon to the world map unless requireDungeonComplete is set
 * and the dungeon is not yet complete; it finishes in both cases.
 */
using BC;
using BCDungeon;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Exits the current dungeon to world map")]
	public class ExitDungeonToWorldMap : FsmStateAction
	{
		public override void OnEnter()
		{
			if (!requireDungeonComplete || DungeonMaster.Instance.dungeonIsComplete)
				DungeonMaster.Instance.ExitToWorldMap(true);
			Finish();
		}

		public bool requireDungeonComplete = false;
	}
}
