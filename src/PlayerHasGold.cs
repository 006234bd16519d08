/*
 * Picks one of two FSM events by comparing the inventory's gold with a fixed amount, then finishes
 * in the same frame.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Does Player Have This Much Gold?")]
	public class PlayerHasGold : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[Tooltip("Check if the player has this amount of gold in their inventory.")]
		public int goldAmount;

		[Tooltip("Event to send if the player has at least this much gold.")]
		public FsmEvent hasGold;

		[Tooltip("Event to send if the player does not have enough gold.")]
		public FsmEvent doesNotHaveGold;

		public override void Reset()
		{
			hasGold = null;
			doesNotHaveGold = null;
		}
		
		public override void OnEnter()
		{
			// The comparison is inclusive, so with goldAmount 100 and exactly 100 gold, hasGold is
			// sent. Reset does not touch goldAmount.
			Fsm.Event(GameState.Instance.inventory.gold >= goldAmount ? hasGold : doesNotHaveGold);
			Finish();
		}
	}
}
