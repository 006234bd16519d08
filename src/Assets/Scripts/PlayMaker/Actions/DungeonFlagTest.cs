/*
 * Branches the FSM on a dungeon flag. It reads the flag's integer from the dungeon master, sends
 * isTrue when that equals valueToCompare and isFalse otherwise, and finishes in the same frame.
 */
using UnityEngine;

using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Sends Events based on the value of a dungeon flag.")]
	public class DungeonFlagTest : FsmStateAction
	{
		public override void Reset()
		{
			valueToCompare = null;
			saveFlag = null;
			isTrue = null;
			isFalse = null;
		}

		public override void OnEnter()
		{
			// Only exact equality counts as true; a flag of 2 compared against 1 sends isFalse.
			Fsm.Event(BCDungeon.DungeonMaster.Instance.GetFlag(saveFlag) == valueToCompare.Value ? isTrue : isFalse);

			Finish();
		}
		
		[UIHint(UIHint.Variable)]
		[Tooltip("The name of the dungeon flag to test.")]
		public string saveFlag;

		[RequiredField]
		[Tooltip("The value to test flag is equivelent against.")]
		public FsmInt valueToCompare;
		
		[Tooltip("Event to send if the save flag is True.")]
		public FsmEvent isTrue;
		
		[Tooltip("Event to send if the save flag is False.")]
		public FsmEvent isFalse;
	}
}
