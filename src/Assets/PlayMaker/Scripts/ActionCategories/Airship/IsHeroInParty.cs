/*
 * Looks up a hero's fighter stats by id from the game state, passing false as the second argument,
 * and sends the in-party or not-in-party event based on that record's flag.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Is the given hero in the player's party or not? ")]
	public class IsHeroInParty : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("The id of the hero (Fighter)")]
		public string heroID;


		[Tooltip("Event to send if hero in party.")]
		public FsmEvent isInParty;

		[Tooltip("Event to send if hero is not in party.")]
		public FsmEvent isNotInParty;
		
		public override void Reset()
		{
			heroID = string.Empty;
			isInParty = isNotInParty = null;
		}
		
		public override void OnEnter()
		{
			// This stays false for a blank id or an id with no stats, so both of those cases send
			// the not-in-party event.
			bool isInParty = false;
			
			if(heroID.Blank() == false)
			{
				FighterStats heroStats = Singleton<GameState>.Instance.GetFighterStats(heroID, false);
				
				if(heroStats != null)
				{
					isInParty = heroStats.isInParty;
				}
			}
			
			// The this qualifier selects the event field, because the local bool of the same name
			// shadows it.
			Fsm.Event( isInParty ? this.isInParty : isNotInParty);

			Finish();			
		}
	}
}
