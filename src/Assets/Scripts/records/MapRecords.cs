/*
 * Describes one map region: encounter settings, chest spawn chances, loot prefab paths, weather
 * and audio. OnCreationComplete turns the serialized path and chance fields into loaded encounter
 * objects and two lookup tables keyed by loot type. It also fills in defaults for weather and
 * music, so the lookups are only usable after it has run.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC
{
    public class MapRegionRecord : BaseRecord<MapRegionRecord>
    {
        public LocString name;  //used for debug purpose only
        /// <summary>
        /// Both tables stay null until OnCreationComplete builds them from the per-size fields
        /// below.
        /// </summary>
        public Dictionary<BCDungeon.ELootType, int> lootSpawnChances { get; private set; }
        public Dictionary<BCDungeon.ELootType, string> lootParamsPaths { get; private set; }
        public Color debugColor = Color.gray; //used for debug purposes
        public string combatScene;

        public int minEncounterLevel;
        public int maxEncounterLevel;
        public int maxEncounterPointValueTotal;
        public int maxEncounterNum;
        public int minEncounterNum;
        public int encounterPointVariance;

        public List<string> encounterPrefabPaths = new List<string>();
        public List<ScriptableObject> encounterPrefabs = new List<ScriptableObject>();

        public ScriptableObject weatherPatternsPrefab;
        /// <summary>
        /// Returns null if the assigned object is not a MapRegionWeather.
        /// </summary>
        public MapRegionWeather weatherPatterns { get { return weatherPatternsPrefab as MapRegionWeather; } }

        public string minorItemLootPrefabPath;
        public string smallItemLootPrefabPath;
        public string mediumItemLootPrefabPath;
        public string largeItemLootPrefabPath;

        public int noChestChance;
        public int minorChestChanceToSpawn;
        public int smallChestChanceToSpawn;
        public int mediumChestChanceToSpawn;
        public int largeChestChanceToSpawn;
        public int maxLootPerDay;
		
		public int populateResourcesInterval;
        public float percentOfResourcesToFill;
        
        public float dungeonSpawnChance;
        public int maxDungeonsPerDay;
        
        public string music;
        public string ambience;

        public MapRegionRecord()
        {}

        public override void OnCreationComplete()
        {
            name = CreateLocString("name");

            // Failed paths are collected here and removed after the loop, because removing items
            // from a List while enumerating it with foreach throws.
            List<string> badEncounterPrefabPaths = new List<string>();
            foreach (string encounterPrefabPath in this.encounterPrefabPaths)
            {
                ScriptableObject prefab = Resources.Load<ScriptableObject>(encounterPrefabPath);

                if (prefab == null)
                {
                    badEncounterPrefabPaths.Add(encounterPrefabPath);
                    continue;
                }

                // Loaded prefabs are appended in path order, and paths that failed are skipped.
                encounterPrefabs.Add(prefab);
            }
            //get rid of encounters that couldn't be loaded
            foreach (var r in badEncounterPrefabPaths)
            {
                encounterPrefabPaths.Remove(r);
            }
            
            if (weatherPatternsPrefab == null)
            {
                // Loads a fallback weather asset when none is assigned.
                weatherPatternsPrefab = Resources.Load<MapRegionWeather>("Overworld/Weather/DefaultRegionWeatherPatterns");
            }

            // None maps to a null path, so GetItemLootPathByType returns null for it instead of
            // throwing.
            lootParamsPaths = new Dictionary<BCDungeon.ELootType, string>
            {
                {BCDungeon.ELootType.Minor, minorItemLootPrefabPath},
                {BCDungeon.ELootType.Small, smallItemLootPrefabPath},
                {BCDungeon.ELootType.Medium, mediumItemLootPrefabPath},
                {BCDungeon.ELootType.Large, largeItemLootPrefabPath},
                {BCDungeon.ELootType.None, null},
            };

            // The None entry takes noChestChance, so all five chances sit in one table keyed by
            // loot type.
            lootSpawnChances = new Dictionary<BCDungeon.ELootType, int>
            {
                {BCDungeon.ELootType.Minor, minorChestChanceToSpawn},
                {BCDungeon.ELootType.Small, smallChestChanceToSpawn},
                {BCDungeon.ELootType.Medium, mediumChestChanceToSpawn},
                {BCDungeon.ELootType.Large, largeChestChanceToSpawn},
                {BCDungeon.ELootType.None, noChestChance},
            };


            if (string.IsNullOrEmpty(music))
            {
                music = "mus_worldmap_forest";
            }

            // Empty and null ambience both end up as null, so later code only has to check for
            // null.
            if (string.IsNullOrEmpty(ambience))
            {
                ambience = null;
            }
        }

        public Color GetGizmoColor()
        {
            return debugColor;
        }

        public string GetItemLootPathByType(BCDungeon.ELootType lootType)
        {
            // Throws KeyNotFoundException for a loot type not among the five keys. It also fails
            // if called before OnCreationComplete has built the table.
            return lootParamsPaths[lootType];
        }
    }
}
