/*
 * On entry, halts the game through FatalError with a message and then calls Finish. OnEnter does
 * not read heroID or partySlot.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("OBSOLETE!!!! Remove a hero from the player's party.")]
	public class RemoveHeroFromParty : FsmStateAction
	{
		[Tooltip("The id of the hero (Fighter)")]
		public string heroID;

		[Tooltip("You can use this *instead* of the id. Remove hero from slot 1, 2 or 3.")]
		public int partySlot;

		public override void Reset()
		{
			heroID = string.Empty;
		}
		
		public override void OnEnter()
		{
			BC.FatalError.Halt("RemoveHeroFromParty needs rewriting. Ask a programmer!");
			Finish();
		}
	}
}
