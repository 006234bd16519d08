/*
 * Registers an analyze_dungeon console command that creates a new GameObject with a
 * DungeonTemplateAnalyzer and runs it on the named template.
 */
using BCDungeon;
using UnityEngine;

public class AnalyzerConsoleCommands
{
    [Tilde.ConsoleCommand(
        "analyze_dungeon",
        "Run analysis on specified dungeon template. analyze_dungeon [template name] [number of tests]")]
    public static void Command_AnalyzeDungeon(string[] vals)
    {
        // Exactly two arguments are required; any other count is ignored without a message.
        if (vals.Length == 2)
        {
            // Parse out arguments
            string templateName = vals[0];
            // A non-numeric count makes int.Parse throw before any object is created.
            int numTests = int.Parse(vals[1]);
            
            // Perform a little bit of error checking
            if (numTests > 0 && !templateName.Blank())
            {
                GameObject analyzerObj = new GameObject("Analyzing " + templateName);
                DungeonTemplateAnalyzer analyzer = analyzerObj.AddComponent<DungeonTemplateAnalyzer>();
                // The new object has no Text, so the per-room lines are skipped and only the
                // director stats report reaches the log.
                analyzer.StartCoroutine(analyzer.RunAnalysis(templateName, numTests));
            }
        }
    }
}
