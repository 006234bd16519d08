/*
 * Finishes the state as soon as it is entered. Reset sets the flask record id to an empty string
 * and the minimum rarity to Rarity0.
 */
using UnityEngine;

using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("OBSOLETE: Equips a flask in the next empty player slot, or replaces the flask in the last slot and places flask already there back in inventory")]
	public class EquipFlask : FsmStateAction
	{
		public override void Reset()
		{
			base.Reset();
			flaskRecordId = string.Empty;
			minRarity = ItemRarity.Rarity0;
		}
		
		public override void OnEnter()
		{
			base.Finish();
		}

		[RequiredField]
		public FsmString flaskRecordId;
		
		[Tooltip("Will create flask at at least this rarity if the default rarity of the item is lower.")]
		public ItemRarity minRarity;
	}
}
