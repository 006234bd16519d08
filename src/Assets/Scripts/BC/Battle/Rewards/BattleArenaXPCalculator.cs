/*
 * Splits the battle's total reward XP evenly across all party heroes, rounding each share down;
 * heroes at the level cap get zero.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BC
{
	public class BattleArenaXPCalculator : AwardXPCalculator
	{
		public override List<FighterStats> GetValidHeroes()
		{
			return Singleton<GameState>.Instance.GetPartyHeroes();
		}

		public override int GetKillsXP(FighterStats hero)
		{
			if (hero.level >= Singleton<GlobalVars>.Instance.maxFighterLevel)
			{
				return 0;
			}
			float totalRewardXP = Singleton<BattleParams>.Instance.rewards.xp;
			int validHeroCount = GetValidHeroes().Count();
			// Capped heroes still count in the divisor, e.g. 100 XP over 3 heroes gives 33 each.
			return Mathf.FloorToInt(totalRewardXP / (float)validHeroCount);
		}
	}
}
