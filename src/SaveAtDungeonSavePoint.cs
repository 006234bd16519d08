/*
 * Saves at the DungeonSavePoint assigned in the editor, if there is one, then finishes in the same
 * frame.
 */
using UnityEngine;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Save to dungeon save point.")]
	public class SaveAtDungeonSavePoint : FsmStateAction
	{
		[RequiredField]
		public DungeonSavePoint dungeonSavePoint;

		public override void Reset()
		{
			dungeonSavePoint = null;
		}
		
		// Code that runs on entering the state.
		public override void OnEnter()
		{	
			// When no save point is assigned, nothing is saved, but the action still finishes.
			if (dungeonSavePoint != null)
			{
				dungeonSavePoint.Save ();
			}
			
			Finish();
		}
	}
}
