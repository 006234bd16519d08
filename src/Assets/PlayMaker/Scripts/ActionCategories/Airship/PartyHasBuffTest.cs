/*
 * Checks every buff attached to every party hero for a record id equal to buffID, then sends the
 * true event if any buff matches and the false event otherwise.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Does anyone in the party have this buff?")]
	public class PartyHasBuffTest : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[Tooltip("The ID of the CombatBuffRecord to look for.")]
		public string buffID;

		[Tooltip("Event to send if someone has the buff.")]
		public FsmEvent isTrue;
		
		[Tooltip("Event to send if no one has the buff.")]
		public FsmEvent isFalse;

		public override void Reset()
		{
			buffID = null;
			isTrue = null;
			isFalse= null;
		}
		
		public override void OnEnter()
		{
			// This stays false for an empty party or heroes with no buffs, which sends the false
			// event.
			bool hasBuff = false;
			
			foreach(FighterStats stats in Singleton<GameState>.Instance.GetPartyHeroes())
			{
				foreach( CombatBuffInstance buff in stats.attachedBuffs )
				{
					// The == comparison is an ordinal, case-sensitive string match; a match does
					// not stop the loops, which still visit every remaining buff.
					if( buff.record.id == buffID )
					{
						hasBuff = true;
					}
				}
			}
			
			if(hasBuff)
			{
				Fsm.Event( isTrue );
			}
			else
			{
				Fsm.Event( isFalse );
			}

			Finish();
		}

	}
}
