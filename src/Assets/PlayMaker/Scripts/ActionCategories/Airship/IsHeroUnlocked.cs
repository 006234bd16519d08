/*
 * Looks up a hero's fighter stats by id from the game state, passing false as the second argument,
 * and sends the unlocked or locked event based on that record's flag.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Is the given hero unlocked or not? ")]
	public class IsHeroUnlocked : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("The id of the hero (Fighter)")]
		public string heroID;


		[Tooltip("Event to send if hero unlocked.")]
		public FsmEvent isUnlocked;

		[Tooltip("Event to send if hero locked.")]
		public FsmEvent isLocked;
		
		public override void Reset()
		{
			heroID = string.Empty;
			isLocked = isUnlocked = null;
		}
		
		public override void OnEnter()
		{
			// This stays false for a blank id or an id with no stats, so both of those cases send
			// the locked event.
			bool isUnlocked = false;
			
			if(heroID.Blank() == false)
			{
				FighterStats heroStats = Singleton<GameState>.Instance.GetFighterStats(heroID, false);
				
				if(heroStats != null)
				{
					isUnlocked = heroStats.isUnlocked;
				}
			}
			
			// The this qualifier selects the event field, because the local bool of the same name
			// shadows it.
			Fsm.Event( isUnlocked ? this.isUnlocked : isLocked);

			Finish();			
		}
	}
}
