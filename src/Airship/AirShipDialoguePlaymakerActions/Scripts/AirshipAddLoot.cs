/*
 * Rolls the assigned loot table and moves every result into the player inventory.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Add Loot")]
	public class AddLoot : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Loot table to roll")]
		public BC.ItemLoot loot;
		
		public override void Reset()
		{
			loot = null;
		}
		
		public override void OnEnter()
		{
			// Generation must run first, since TakeAll transfers whatever the table currently
			// holds.
			loot.GenerateLoot();
			loot.TakeAll(Singleton<GameState>.Instance.inventory);
			Finish();
		}
	}
}
