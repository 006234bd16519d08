using UnityEngine;
using BCDungeon;

namespace BC{
    public class GameplayUtil {

		public static int GetGoldValue(int _level, int _baseGold, float _percentagePerLevel, float _percentageVariance) {
			// Example: base 100, 10% per level, level 2, multiplier 1 gives 100×1.1²=121. Variance
			// 20 gives 121×20×0.005=12, so the int Range returns 109..132 because its max is
			// exclusive.
			int maxValue = (int)(1f * _baseGold * (float)Mathf.Pow (1f + 0.01f * _percentagePerLevel, _level) * GetGoldMultiplier());
			int variation = (int)(maxValue * _percentageVariance * 0.005f); // multiplied by 0.005f because variance is on a scale of 200
			return (UnityEngine.Random.Range(maxValue - variation, maxValue + variation));
		}

		// Gets the gold multipier carried from usged difficulty settings (for extra gold)
		private static float GetGoldMultiplier() {
			float m = 1.0f;
			// Outside a dungeon, or at other difficulties, the multiplier stays 1.
			if (DungeonMaster.Instance.currentDungeon != null) {
				switch (DungeonMaster.Instance.dungeonDifficulty) {
				case DungeonDifficulty.Difficulty2:
					m = Singleton<GlobalVars>.Instance.goldHardRewardMultiplier;
					break;
				case DungeonDifficulty.Difficulty3:
					m = Singleton<GlobalVars>.Instance.goldVeryHardRewardMultiplier;
					break;
				}
			}
			return m;
		}
	}
}
