/*
 * Scans the heroes returned by the game state's party list and writes the highest level found into
 * an FSM int variable, then finishes in the same frame.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Get the highest level for heroes in your party")]
	public class GetHighestPartyHeroLevel : FsmStateAction
	{


		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the level in this variable.")]
		public FsmInt storeLevel;
		
		
		public override void Reset()
		{
			base.Reset();
			storeLevel = null;
		}	
		
		public override void OnEnter()
		{
			if(storeLevel != null)
			{
				// Starting at zero means an empty party stores 0; for example, party levels 3, 7
				// and 5 leave 7 in the variable.
				int iHighestLevel = 0;
				foreach(FighterStats stats in Singleton<GameState>.Instance.GetPartyHeroes())
				{
					if(stats.level > iHighestLevel)
					{
						iHighestLevel = stats.level;
					}
				}
				
				storeLevel.Value = iHighestLevel;
			}
			Finish();
		}
	}
}
