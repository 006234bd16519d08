/*
 * Loads a table that maps the level gap between enemy and hero to an XP multiplier, and looks
 * values up in it. AwardXPCalculator multiplies kill XP by this value. Load must run before any
 * lookup so that the clamp bounds and the entries exist.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace BC {
    public class XPAdjustmentForLevelDifference : Singleton<XPAdjustmentForLevelDifference> {
        private Dictionary<int, float> xpMultiplier { get; set; }
        private int minLevelDelta { get; set; }
        private int maxLevelDelta { get; set; }
        private bool isLoaded { get; set; }

        public XPAdjustmentForLevelDifference() {
            xpMultiplier = new Dictionary<int, float>();
        }

        /// <summary>
        /// Skips the header row and parses each percent with the invariant culture, so a decimal
        /// point reads the same on every locale.
        /// </summary>
        public void Load() {
            minLevelDelta = int.MaxValue;
            maxLevelDelta = int.MinValue;

            CSVReader csv = new CSVReader("GameplayData/XPAdjustmentForLevelDifference", ',');

            for (int row = 1; row < csv.GetRowCount(); row++) {
                int levelDelta = int.Parse(csv.GetCell(row, 0));
                minLevelDelta = Mathf.Min(minLevelDelta, levelDelta);
                maxLevelDelta = Mathf.Max(maxLevelDelta, levelDelta);
                float percent = float.Parse(csv.GetCell(row, 1), CultureInfo.InvariantCulture);

                // 50 in the file becomes 0.5.
                xpMultiplier[levelDelta] = percent / 100.0f;
            }

            isLoaded = true;
        }

        /// <summary>
        /// A positive delta means the enemy outlevels the hero. Example: hero 8 and enemy 2 give
        /// -6; if the table's lowest row is -5, that row's multiplier applies. Gaps inside the
        /// range throw.
        /// </summary>
        public float GetXPMultiplier(int heroLevel, int enemyLevel) {
            int levelDelta = enemyLevel - heroLevel;
            if (levelDelta > maxLevelDelta) {
                return xpMultiplier[maxLevelDelta];
            }

            if (levelDelta < minLevelDelta) {
                return xpMultiplier[minLevelDelta];
            }

            if (!xpMultiplier.ContainsKey(levelDelta)) {
                throw new Exception(string.Format("XPAdjustmentForLevelDifference: should contain data for level difference of {0}", levelDelta));
            }

            return xpMultiplier[levelDelta];
        }
    }
}
