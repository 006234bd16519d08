/*
 * Sends one of two FSM events depending on whether any beastmaster quest record unlocks at or
 * below the highest unlocked hero level that the game state reports.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Has one or more Beastmaster Quests on board")]
	public class HasBeastmasterQuestsUnlocked : FsmStateAction
	{
		public FsmEvent hasUnlocked;
		public FsmEvent noQuests;
		
		public override void Reset()
		{
			hasUnlocked = noQuests = null;
		}
		
		public override void OnEnter()
		{
			int levelsUnlocked = Singleton<GameState>.Instance.GetHighestUnlockedHeroLevel();
			bool available     = false;

			foreach( BC.BeastmasterQuestRecord q in BaseRecord<BC.BeastmasterQuestRecord>.All )
			{
				// The first qualifying quest settles the answer, so the loop breaks; for example,
				// a highest level of 10 matches a quest unlocked at 10.
				if( q.levelUnlocked <= levelsUnlocked )
				{
					available = true;
					break;
				}
			}
			
			Fsm.Event ( (available) ? hasUnlocked : noQuests );
			
			Finish();
		}
	}
}
