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
			float num = Singleton<BattleParams>.Instance.rewards.xp;
			int num2 = GetValidHeroes().Count();
			return Mathf.FloorToInt(num / (float)num2);
		}
	}
}
