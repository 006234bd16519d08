/*
 * Loads a table that maps a level difference to a damage multiplier and answers lookups from it.
 * Load must run first, because it fills the dictionary and records the smallest and largest deltas
 * that GetDamageMultiplier clamps to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace BC {
    public class DamageAdjustmentForLevelDifference : Singleton<DamageAdjustmentForLevelDifference> {
        private Dictionary<int, float> damageMultiplier { get; set; }
        private int minLevelDelta { get; set; }
        private int maxLevelDelta { get; set; }
        private bool isLoaded { get; set; }

        public DamageAdjustmentForLevelDifference() {
            damageMultiplier = new Dictionary<int, float>();
        }

        /// <summary>
        /// Row 0 is the header. Each later row holds a level delta and a percent. The min/max start
        /// at the int extremes so the first row sets both.
        /// </summary>
        public void Load() {
            minLevelDelta = int.MaxValue;
            maxLevelDelta = int.MinValue;

            CSVReader csv = new CSVReader("GameplayData/DamageAdjustmentForLevelDifference", ',');

            for (int row = 1; row < csv.GetRowCount(); row++) {
                int levelDelta = int.Parse(csv.GetCell(row, 0));
                minLevelDelta = Mathf.Min(minLevelDelta, levelDelta);
                maxLevelDelta = Mathf.Max(maxLevelDelta, levelDelta);
                float percent = float.Parse(csv.GetCell(row, 1), CultureInfo.InvariantCulture);

                // A cell of 120 becomes 1.2. A repeated delta overwrites the earlier row.
                damageMultiplier[levelDelta] = percent / 100.0f;
            }

            isLoaded = true;
        }

        /// <summary>
        /// Delta is target minus attacker. For example, attacker 5 and target 9 give 4; if the
        /// table ends at 3, the entry for 3 is used. Deltas inside the range with no row throw.
        /// </summary>
        public float GetDamageMultiplier(int attackerLevel, int targetLevel) {
            int levelDelta = targetLevel - attackerLevel;
            if (levelDelta > maxLevelDelta) {
                return damageMultiplier[maxLevelDelta];
            }

            if (levelDelta < minLevelDelta) {
                return damageMultiplier[minLevelDelta];
            }

            if (!damageMultiplier.ContainsKey(levelDelta)) {
                throw new Exception(string.Format("DamageAdjustmentForLevelDifference: should contain data for level difference of {0}", levelDelta));
            }

            return damageMultiplier[levelDelta];
        }
    }
}
