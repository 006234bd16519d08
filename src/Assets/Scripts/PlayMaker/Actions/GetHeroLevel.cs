/*
 * Looks up a hero by record id among all heroes in the game state, copies its level into
 * storeLevel, and finishes at once.
 */
using System.Collections.Generic;

using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Get the hero level")]
	public class GetHeroLevel : FsmStateAction
	{
		public override void Reset()
		{
			base.Reset();
			heroId = null;
			storeLevel = null;
		}
		
		public override void OnEnter()
		{
			if (storeLevel != null)
			{
				List<FighterStats> allHeroes = Singleton<GameState>.Instance.GetAllHeroes();
				foreach (FighterStats fighter in allHeroes)
				{
					// The first match wins; if no hero matches, storeLevel keeps its previous
					// value.
					if (fighter.record.id == heroId.Value)
					{
						storeLevel.Value = fighter.level;
						break;
					}
				}
			}			
			
			base.Finish();
		}

		[RequiredField]
		public FsmString heroId;
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the hero level in this variable.")]
		public FsmInt storeLevel;
	}
}
