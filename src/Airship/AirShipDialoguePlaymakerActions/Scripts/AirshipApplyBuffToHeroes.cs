/*
 * Looks up a CombatBuffRecord by id and casts it on every hero in the party, with fixed parameters
 * and a Dungeon cause.
 */
using UnityEngine;
using System.Collections.Generic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Apply this buff to heroes in the party.")]
	public class ApplyBuffToHeroes : FsmStateAction
	{
		[UIHint(UIHint.Variable)]
		[Tooltip("The ID of the CombatBuffRecord.")]
		public FsmString buffID;
		
		public float param1;

		public float param2;
	
		public int sourceLevel;
		
		public override void Reset()
		{
			buffID = null;
		}
		
		public override void OnEnter()
		{
			// A missing id and an unknown id both log an error and finish early without touching
			// any hero.
			if( buffID == null || buffID.Value == null )
			{
				LogError("buffID not given");
				Finish();
				return;
			}
			
			CombatBuffRecord buffRecord = BaseRecord<CombatBuffRecord>.Find(buffID.Value);
			if( buffRecord == null )
			{
				LogError(string.Format("Can't find CombatBuffRecord '{0}'", buffID.Value));
				Finish();
				return;
			}

			List<FighterStats> heroes = Singleton<GameState>.Instance.GetPartyHeroes();
			foreach( FighterStats stats in heroes )
			{
				// Each hero is both caster and target. param1, param2 and sourceLevel are passed
				// through unchanged.
				stats.CastBuff(stats, buffRecord, param1, param2, sourceLevel, CombatBuffInstance.Cause.Dungeon);
			}
			Finish();
		}
	}
}
