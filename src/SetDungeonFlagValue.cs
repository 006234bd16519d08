/*
 * Writes an integer into the dungeon flag named by saveFlag through DungeonMaster, then finishes
 * in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Sets the value of a dungeon flag.")]
	public class SetDungeonFlagValue : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("The name of the dungeon flag to set.")]
		public string saveFlag;
		
		[RequiredField]
		public FsmInt value;

		public override void Reset()
		{
			saveFlag = string.Empty;
			value = null;
		}
		
		public override void OnEnter()
		{
      // A blank flag name skips the write, but the action still finishes.
      if (!saveFlag.Blank()) {
        BCDungeon.DungeonMaster.Instance.SetFlag(saveFlag, value.Value);
      }
			
			Finish();
		}
	}
}
