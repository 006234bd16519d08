/*
 * Loads a CSV table of integer stats keyed by fighter id and level, and answers lookups. The
 * header row whose first cell is "Level" names one fighter per column, and each later row gives a
 * level followed by one value per fighter. Get returns 0 for any unknown fighter or level.
 */
using UnityEngine;
using System.Collections.Generic;

public class FighterStatsFile {
    Dictionary<string, Dictionary<int, int>> m_stats = new Dictionary<string, Dictionary<int, int>>();
    public FighterStatsFile(string filename) {
        CSVReader reader = new CSVReader(filename, ',');
        int row = 0;
        // If no "Level" row exists, the constructor logs an error and leaves the table empty.
        while (reader.GetCell(row, 0) != "Level") {
            if (row >= reader.GetRowCount()) {
                Debug.LogErrorFormat("Couldn't find the 'Level' line in {0}", filename);
                return;
            }
            row++;
        }

        List<string> fighterIds = new List<string>();
        for (int col = 1; col < reader.GetColumnCount(row); ++col) {
            string fighterId = reader.GetCell(row, col);
            fighterIds.Add(fighterId);
            m_stats[fighterId] = new Dictionary<int, int>();
        }

        ++row;
        while (row < reader.GetRowCount()) {
            // int.Parse throws on any non-numeric level or stat cell.
            int level = int.Parse(reader.GetCell(row, 0));
            for (int col = 1; col < reader.GetColumnCount(row); ++col) {
                int stat = int.Parse(reader.GetCell(row, col));
                // Column 0 holds the level, so column col maps to fighterIds[col-1]. For example,
                // with the header "Level,a,b", the row "3,40,55" gives Get("b",3)=55.
                string fighterId = fighterIds[col-1];
                m_stats[fighterId][level] = stat;
            }

            ++row;
        }
    }

    public int Get(string character, int level) {
        if (m_stats.ContainsKey(character) && m_stats[character].ContainsKey(level)) {
            return m_stats[character][level];
        }
        return 0;
    }
}
