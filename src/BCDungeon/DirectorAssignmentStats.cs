/*
 * Collects spawn counts, gold, experience and completion-time estimates for dungeon director runs,
 * and turns a summed total into a text report of per-run averages. Instances are combined with
 * operator +, which builds a fresh result from the left operand's values and merges the right
 * operand's counts into it through copyDictionary, so neither operand is changed. ReportResults
 * divides every stored total by the run count it is given, so it only gives true averages when
 * called on a sum of that many runs.
 */
#nullable disable
using System.Collections.Generic;
using UnityEngine;
using BC;
using BCDungeon;
using I2.Loc;

namespace BCDungeon
{
	public class DirectorAssignmentStats
	{
		public DirectorAssignmentStats()
		{
		}

		public string ReportResults(int numberOfTests)
		{
			// Totals are multiplied by this reciprocal to get means: for example, 12 fighters of
			// one kind over 4 tests gives f = 0.25 and a reported 3. With zero tests f becomes
			// positive infinity, so nonzero totals print as infinity and zero totals as NaN.
			float f = 1.0f / (float)numberOfTests;
			string combinedStats = "DUNGEON DIRECTOR AVERAGE STATS: \n\n";

			combinedStats += "Average fighters spawned: \n";
			foreach (KeyValuePair<string, int> fighter in this.fightersSpawned)
			{
				combinedStats += fighter.Key;
				combinedStats += " : ";
				combinedStats += ((float)fighter.Value * f).ToString();
				combinedStats += "\n";
			}

			combinedStats += "\nAverage loot spawned: \n";
			foreach (KeyValuePair<string, int> loot in this.lootSpawned)
			{
				combinedStats += loot.Key;
				combinedStats += " : ";
				combinedStats += ((float)loot.Value * f).ToString();
				combinedStats += "\n";
			}

			combinedStats += "\nAverage resources spawned: \n";
			foreach (KeyValuePair<string, int> resource in this.resourcesSpawned)
			{
				combinedStats += resource.Key;
				combinedStats += " : ";
				combinedStats += ((float)resource.Value * f).ToString();
				combinedStats += "\n";
			}

			combinedStats += "\nAverage shrines spawned: \n";
			foreach (KeyValuePair<string, int> shrine in this.shrinesSpawned)
			{
				combinedStats += shrine.Key;
				combinedStats += " : ";
				combinedStats += ((float)shrine.Value * f).ToString();
				combinedStats += "\n";
			}

			combinedStats += "\nAverage chests spawned: \n";
			// Chest keys are enum values, so their names come from ToString rather than being
			// stored strings.
			foreach (KeyValuePair<ELootType, int> chest in chestsSpawned)
			{
				combinedStats += chest.Key.ToString();
				combinedStats += " : ";
				combinedStats += ((float)chest.Value * f).ToString();
				combinedStats += "\n";
			}

			combinedStats += "\nAverage gold obtained per run: ";
			combinedStats += ((float)totalGoldGained * f).ToString();

			combinedStats += "\n\nAverage exp obtained per run: ";
			combinedStats += ((float)totalExpGained * f).ToString();

			// The time fields hold sums of per-run estimates, so scaling them gives the mean
			// minimum and maximum per run.
			combinedStats += "\n\nAverage min time per run: ";
			combinedStats += (this.estimatedMinTimeToComplete * f).ToString();

			combinedStats += "\n\nAverage max time per run: ";
			combinedStats += (this.estimatedMaxTimeToComplete * f).ToString();


			return combinedStats;
		}

		/// <summary>
		/// The result's dictionaries are new objects, so adding more runs to it later does not
		/// change the stats it was built from.
		/// </summary>
		public static DirectorAssignmentStats operator+ (DirectorAssignmentStats lhs, DirectorAssignmentStats rhs)
		{
			var sum = new DirectorAssignmentStats();

			sum.fightersSpawned = new Dictionary<string, int>(lhs.fightersSpawned);
			sum.lootSpawned = new Dictionary<string, int>(lhs.lootSpawned);
			sum.resourcesSpawned = new Dictionary<string, int>(lhs.resourcesSpawned);
			sum.resourceRecordsSpawned = new Dictionary<ResourceRecord, int>();
			sum.shrinesSpawned = new Dictionary<string, int>(lhs.shrinesSpawned);
			sum.chestsSpawned = new Dictionary<ELootType, int>(lhs.chestsSpawned);
			sum.totalExpGained = lhs.totalExpGained;
			sum.totalGoldGained = lhs.totalGoldGained;
			sum.estimatedMinTimeToComplete = lhs.estimatedMinTimeToComplete;
			sum.estimatedMaxTimeToComplete = lhs.estimatedMaxTimeToComplete;

			// Keys present only in rhs are added with their counts, and keys present in both have
			// their counts summed.
			copyDictionary(rhs.fightersSpawned, sum.fightersSpawned);
			copyDictionary(rhs.lootSpawned, sum.lootSpawned);
			copyDictionary(rhs.resourcesSpawned, sum.resourcesSpawned);
			copyDictionary(rhs.resourceRecordsSpawned, sum.resourceRecordsSpawned);
			copyDictionary(rhs.shrinesSpawned, sum.shrinesSpawned);
			copyDictionary(rhs.chestsSpawned, sum.chestsSpawned);

			sum.totalExpGained += rhs.totalExpGained;
			sum.totalGoldGained += rhs.totalGoldGained;
			sum.estimatedMinTimeToComplete += rhs.estimatedMinTimeToComplete;
			sum.estimatedMaxTimeToComplete += rhs.estimatedMaxTimeToComplete;

			return sum;
		}

		/// <summary>
		/// Merges counts into destination only, leaving source untouched; for example, destination
		/// {a:2} and source {a:3, b:1} give {a:5, b:1}.
		/// </summary>
		static void copyDictionary<T>(Dictionary<T, int> source, Dictionary<T, int> destination)
		{
			foreach (KeyValuePair<T, int> entry in source)
			{
				if (!destination.ContainsKey(entry.Key))
				{
					destination.Add(entry.Key, entry.Value);
				}
				else
				{
					destination[entry.Key] += entry.Value;
				}
			}
		}



		/// <summary>
		/// Each dictionary maps an item, or a chest's loot type, to how many times it spawned;
		/// these become running totals once stats are added together.
		/// </summary>
		public Dictionary<string, int> fightersSpawned = new Dictionary<string, int>();
		public Dictionary<string, int> lootSpawned = new Dictionary<string, int>();
		public Dictionary<string, int> resourcesSpawned = new Dictionary<string, int>();
		public Dictionary<ResourceRecord, int> resourceRecordsSpawned = new Dictionary<BC.ResourceRecord, int>();
		public Dictionary<string, int> shrinesSpawned = new Dictionary<string, int>();
		public Dictionary<ELootType, int> chestsSpawned = new Dictionary<ELootType, int>();
		public int totalExpGained;
		public int totalGoldGained;
		public float estimatedMinTimeToComplete;
		public float estimatedMaxTimeToComplete;
	}
}
