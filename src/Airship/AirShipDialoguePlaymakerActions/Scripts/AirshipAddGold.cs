/*
 * Changes the player's gold in GameState's inventory by a signed amount and finishes at once.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Add Gold")]
	public class AddGold : FsmStateAction
	{
		[RequiredField]
		[Tooltip("How much gold?")]
		public FsmInt gold;

		[RequiredField]
		public FsmBool showToast;
		
		public override void Reset()
		{
			gold = null;
		}
		
		public override void OnEnter()
		{
			// Positive amounts are added, optionally with a toast. Zero or negative amounts go to
			// RemoveCurrency as an absolute value, so -50 removes 50 and 0 removes 0.
			if( gold.Value > 0 )
			{
				Singleton<GameState>.Instance.inventory.AddGold(gold.Value, showToast.Value);
			}
			else
			{
				Singleton<GameState>.Instance.inventory.RemoveCurrency(Inventory.Currency.Gold, Mathf.Abs(gold.Value));
			}
			Finish();
		}
	}
}
