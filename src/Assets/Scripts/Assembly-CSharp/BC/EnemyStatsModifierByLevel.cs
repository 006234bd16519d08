using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace BC {
    public class EnemyStatsModifierByLevel : Singleton<EnemyStatsModifierByLevel> {
        private List<float> statsMultipliers { get; set; }
        private bool isLoaded { get; set; }

        public EnemyStatsModifierByLevel() {
            statsMultipliers = new List<float>();
        }

        /// <summary>
        /// Row n must hold level n, so that index level-1 matches. Row 0 is the header.
        /// </summary>
        public void Load() {
            CSVReader csv = new CSVReader("GameplayData/EnemyStatsModifierByLevel", ',');

            for (int row = 1; row < csv.GetRowCount(); row++) {
                int level = int.Parse(csv.GetCell(row, 0));
                if (level != row) {
                    // row + 1 is reported as the 1-based line in the file.
                    throw new Exception(string.Format("EnemyStatsModifierByLevel: row {0}: level should be {1}", row + 1, row));
                }
                float statsModifier = float.Parse(csv.GetCell(row, 1), CultureInfo.InvariantCulture);

                // Stored as a fraction, so 20 becomes 0.2.
                statsMultipliers.Add(statsModifier/100.0f);
            }

            isLoaded = true;
        }

        public float GetStatsMultiplier(int level) {
            // table of multipliers should be 1:1 relation to level numbers (0.2 for level 1, 0.4 on level 2 and so on)
            // but cell [0,0] is used as header value and levels of characters start from 1 so let's just zero-based index array by decrementing level number by 1
            level -= 1;

            // if level is higher than max in file return 1.0f (no scaling)
            if (level >= statsMultipliers.Count) {
                // Levels beyond the table get no scaling.
                return 1.0f;
            }

            return statsMultipliers[level];
        }
    }
}
