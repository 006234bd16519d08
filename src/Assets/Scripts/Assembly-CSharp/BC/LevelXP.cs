using System;
using System.Collections.Generic;
using UnityEngine;

namespace BC {
    /// <summary>
    /// Holds the minimum total XP for each level, one row per level starting at 1.
    /// </summary>
    public class LevelXP : Singleton<LevelXP> {
        private List<int> xpValues { get; set; }
        private bool isLoaded { get; set; }

        public LevelXP() {
            xpValues = new List<int>();
        }

        public void Load() {
            CSVReader csv = new CSVReader("GameplayData/LevelXP", ',');

            for (int row = 1; row < csv.GetRowCount(); row++) {
                int level = int.Parse(csv.GetCell(row, 0));
                if (level != row) {
                    throw new Exception(string.Format("LevelXP: row {0}: level should be {1}", row + 1, row));
                }
                int xp = int.Parse(csv.GetCell(row, 1));

                // Thresholds must not decrease. Equal neighbouring values are accepted.
                if (xpValues.Count > 0) {
                    int lastValue = xpValues[xpValues.Count - 1];
                    if (lastValue > xp) {
                        throw new Exception(string.Format("LevelXP: row {0}: xp should only go up, not down", row + 1));
                    }
                }

                xpValues.Add(xp);
            }

            isLoaded = true;
        }

        /// <summary>
        /// Level 1 reads index 0. Levels beyond the table return 0 rather than throwing.
        /// </summary>
        public int GetMinXPForLevel(int level) {
            // table of xp should be 1:1 relation to level numbers (30 xp for level 1, 50 for level 2 and so on)
            // but cell [0,0] is used as header value and levels of characters start from 1 so let's just zero-based index array by decrementing level number by 1
            level -= 1;

            // also, technically we pre-calc this in max-level game field but let's make it robust
            // if level is higher than max in file return 0
            if (level >= xpValues.Count) {
                return 0;
            }

            return xpValues[level];
        }
    }
}
