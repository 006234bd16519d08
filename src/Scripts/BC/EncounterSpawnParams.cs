/*
 * Describes one enemy encounter as an asset: the fighters it spawns, its loot, gold reward,
 * victory event and combat overrides. Fighters come either from fixed ids or from a random pick
 * per tag entry. GenerateSelectedFighters or SetSelectedFighters must run first. They fill
 * selectedFighterIDs, fighterLevel and fighterStats, which GetFightParams, the damage methods,
 * Validate and GetLeadFighterIndex then read. IsFulfillable runs the same region and Huge-size
 * filtering as generation, without picking, to test whether each tag entry that resolves to a list
 * still has a candidate. Encounters sort by encounter point value.
 */
using BCDungeon;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
    [System.Serializable]
    public class EncounterSpawnParams : ScriptableObject, IComparable<EncounterSpawnParams>
    {
        /// <summary>
        /// Added to the fight's victory loot only when it is not null.
        /// </summary>
        [SerializeField]
        private ItemLoot m_loot = null;

        // the ids may point to the same fighter
        [Tooltip("Directly specify fighters")][HideInInspector][SerializeField]
        private List<string> m_fighterIDs = null;

        /// <summary>
        /// Each entry's tags are resolved by RecordUtil.ProcessTags into a candidate list, and at
        /// most one random fighter is picked per entry.
        /// </summary>
        [Tooltip("Tags to select fighter from.")][HideInInspector][SerializeField]
        private List<STagEntry> m_fighterSpawnTags = null;

        [SerializeField]
        private string m_onVictoryEventName = null;

        [SerializeField]
        private EEncounterType m_encounterType = EEncounterType.NONE;

        /// <summary>
        /// Multiplied by a gold-per-point rate in GetGoldRewardValue, and used as the only sort key
        /// in CompareTo.
        /// </summary>
        [SerializeField]
        private int m_encounterPointValue = 0;
        /// <summary>
        /// Read only when m_useGoldOverrides is true, together with the level increase override and
        /// m_goldVariancePercentage; otherwise the GlobalVars values apply.
        /// </summary>
        [SerializeField]
        private int m_goldPerEncounterPointOverride;
        [SerializeField]
        private float m_goldPercentageIncreasePerLevelOverride;
        [SerializeField]
        private bool m_useGoldOverrides;

        [SerializeField]
        private bool m_isImmuneToStun;
        [SerializeField]
        private SceneLoadInfo m_combatSceneOverride = new SceneLoadInfo();
        [SerializeField]
        private List<CombatEventParams> m_combatEventPrefabs = new List<CombatEventParams>();
        /// <summary>
        /// Used only on the override path; the default path takes its variance from GlobalVars.
        /// </summary>
        [SerializeField]
        private float m_goldVariancePercentage = 20;
        [SerializeField]
        private bool m_canPickPocket = true;

        public SceneLoadInfo combatSceneOverride
        {
            get { return m_combatSceneOverride; }
        }

        public List<CombatEventParams> combatEventPrefabs
        {
            get { return m_combatEventPrefabs; }
        }

        public ItemLoot loot
        {
            get { return m_loot; }
        }

        /// <summary>
        /// Null until SetSelectedFighters or GenerateSelectedFighters runs; Validate and
        /// GetLeadFighterIndex expect it to be set.
        /// </summary>
        public List<string> selectedFighterIDs { get; private set; }
        public List<string> fighterSpawnIds
        {
            get { return m_fighterIDs; }
        }
        public List<STagEntry> fighterSpawnTags
        {
            get { return m_fighterSpawnTags; }
        }
        public string onVictoryEventName
        {
            get { return m_onVictoryEventName; }
        }

        public EEncounterType encounterType
        {
            get { return m_encounterType; }
        }

        public int encounterPointValue
        {
            get { return m_encounterPointValue; }
        }

        /// <summary>
        /// Parallel to selectedFighterIDs: entry i holds the stats built for id i at fighterLevel.
        /// </summary>
        public List<FighterStats> fighterStats { get; private set; }
        public int fighterLevel { get; private set; }

        public bool isImmuneToStun
        {
            get { return m_isImmuneToStun; }
        }

        public bool canPickPocket
        {
            get { return m_canPickPocket; }
        }

        /// <summary>
        /// Clears only the stats; the chosen ids and level stay, so Respawn can rebuild. The damage
        /// methods do nothing while the stats are null.
        /// </summary>
        public void Reset()
        {
            this.fighterStats = null;
        }

        private void OnDestroy()
        {
            Reset();
        }

        /// <summary>
        /// Base gold is points times the per-point rate. On the default path it is truncated to int
        /// and floored at 1. For example, 5 points at 2.5 gold per point gives 12, and 5 points at
        /// 0.1 gives 0, which is raised to 1. The override path multiplies two ints and has no
        /// floor. The result depends on fighterLevel, so call this after fighters are selected.
        /// </summary>
        public int GetGoldRewardValue()
        {
            if (m_useGoldOverrides)
            {
                return GameplayUtil.GetGoldValue(fighterLevel, encounterPointValue * m_goldPerEncounterPointOverride, m_goldPercentageIncreasePerLevelOverride, m_goldVariancePercentage);
            }
            else
            {
                return GameplayUtil.GetGoldValue(fighterLevel, System.Math.Max(1,(int)(encounterPointValue * Singleton<GlobalVars>.Instance.goldPerEncounterPoint)), Singleton<GlobalVars>.Instance.goldPercentageIncreasePerLevel, Singleton<GlobalVars>.Instance.goldVariancePercentage);
            }

            
        }

        /// <summary>
        /// The new list is assigned before the copy loop. This is why Respawn can pass the current
        /// selectedFighterIDs as fighterIds: the loop reads the old list while filling the new one.
        /// The level is used as given, with no New Game Plus increase.
        /// </summary>
        public void SetSelectedFighters(List<string> fighterIds, int level)
        {
            this.selectedFighterIDs = new List<string>();
            this.fighterStats = new List<FighterStats>();
            this.fighterLevel = level;
            foreach (var fighterId in fighterIds)
            {
                selectedFighterIDs.Add(fighterId);
            }

            for (int i = 0; i < selectedFighterIDs.Count; i++)
            {
                var fighterRecord = FighterRecord.Find(selectedFighterIDs[i]);
                fighterStats.Add(new FighterStats(fighterRecord, fighterLevel));
            }
        }

        /// <summary>
        /// Rebuilds fresh stats for the same ids and level, undoing any damage applied. It does
        /// nothing when no fighters have been selected.
        /// </summary>
        public void Respawn()
        {
            if(selectedFighterIDs != null && selectedFighterIDs.Count > 0)
            {
                SetSelectedFighters(selectedFighterIDs, fighterLevel);
            }
        }

        /// <summary>
        /// Keeps each record that has at least one of the region tags. The break stops a record
        /// matching several tags from being added more than once.
        /// </summary>
        private List<FighterRecord> FilterByRegionTags(List<FighterRecord> list, List<string> regionTags)
        {
            List<FighterRecord> filteredList = new List<FighterRecord>();

            foreach(var record in list)
            {
                foreach(var tag in regionTags)
                {
                    if(record.HasRegionTag(tag))
                    {
                        filteredList.Add(record);
                        break;
                    }
                }
            }

            return filteredList;
        }

        /// <summary>
        /// Indexes at or past the end of the list are ignored rather than appended.
        /// </summary>
        public void ReplaceFighterSpawnTags(int index, STagEntry entry)
        {
            if(m_fighterSpawnTags.Count > index)
            {
                m_fighterSpawnTags[index] = entry;
            }
        }

        /// <summary>
        /// Returns false as soon as one tag entry filters down to no candidates. Entries whose tags
        /// resolve to null are skipped, and fixed fighter ids are not checked. A null or empty
        /// regionTags list disables region filtering.
        /// </summary>
        public bool IsFulfillable(List<string> regionTags = null)
        {
            for (int i = 0; i < m_fighterSpawnTags.Count; i++)
            {
                var entryList = RecordUtil.ProcessTags<FighterRecord>(m_fighterSpawnTags[i].tags);

                if (entryList == null)
                {
                    continue;
                }

                if (regionTags != null && regionTags.Count > 0)
                {
                    // After a RemoveAt, j is decremented so the element shifted into slot j is
                    // checked too.
                    for (int j = 0; j < entryList.Count; j++)
                    {
                        bool hasValidRegionTag = false;
                        foreach (var tag in regionTags)
                        {
                            if (entryList[j].HasRegionTag(tag))
                            {
                                hasValidRegionTag = true;
                                break;
                            }
                        }

                        if(!hasValidRegionTag)
                        {
                            entryList.RemoveAt(j);
                            j--;
                        }
                    }
                }

                // Matches the Huge exclusion in GenerateSelectedFighters, so a template that
                // generation can't satisfy is reported as unfulfillable.
                if (m_fighterIDs.Count + m_fighterSpawnTags.Count > 1)
                {
                    for (int j = 0; j < entryList.Count; j++)
                    {
                        if (entryList[j].bodyType == FighterRecord.BodyType.Huge)
                        {
                            entryList.RemoveAt(j);
                            j--;
                        }
                    }
                }

                if(entryList.Count == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fixed ids are taken first, then one random fighter per tag entry, and stats are built
        /// last. Large fighters are capped at two and the total at GlobalVars.maxCombatFighters.
        /// excludeIds applies only to tag picks, not to fixed ids.
        /// </summary>
        public void GenerateSelectedFighters(int _fighterLevel, List<string> regionTags = null, List<string> excludeIds = null)
        {
            this.fighterLevel = _fighterLevel;
            this.fighterStats = new List<FighterStats>();
            this.selectedFighterIDs = new List<string>();
            int totalFighters = 0;
            int numPossibleFighters = m_fighterIDs.Count + m_fighterSpawnTags.Count;
            int numLargeFighters = 0;

            // For example, a requested level of 5 with an increase of 3 builds every fighter's
            // stats at level 8.
            if (Singleton<GameState>.Instance.IsNewGamePlus())
            {
                fighterLevel += Singleton<GlobalVars>.Instance.newGamePlusEncounterLevelIncrease;
            }

            // Ids that FighterRecord.Find can't resolve are skipped without a message and don't
            // count toward either limit.
            foreach (var fighterId in m_fighterIDs)
            {
                var fighterRecord = FighterRecord.Find(fighterId);
                if (fighterRecord != null)
                {
                    if (fighterRecord.bodyType == FighterRecord.BodyType.Large)
                    {
                        numLargeFighters++;
                    }

                    selectedFighterIDs.Add(fighterId);
                    totalFighters += 1;

                    // The early return comes before the stats loop, so fighterStats stays empty
                    // while selectedFighterIDs keeps the partial selection.
                    if (totalFighters > Singleton<GlobalVars>.Instance.maxCombatFighters)
                    {
                        Debug.LogError("Encounter spawn template: " + this.name + " can generate too many fighters.");
                        FatalError.Halt("Encounter spawn template: " + this.name + " can generate too many fighters.");
                        return;
                    }

                    // A third Large fighter among the fixed ids is treated as a template error.
                    // Tag picks instead just reject further Large candidates.
                    if (numLargeFighters > 2)
                    {
                        Debug.LogError("Encounter spawn template: " + this.name + " has too many LARGE fighter ids specified.");
                        FatalError.Halt("Encounter spawn template: " + this.name + " has too many LARGE fighter ids specified.");
                        return;
                    }
                }
            }

            for (int i = 0; i < m_fighterSpawnTags.Count; i++)
            {
                var entryList = RecordUtil.ProcessTags<FighterRecord>(m_fighterSpawnTags[i].tags);

                if (entryList == null)
                {
                    continue;
                }

                // If we have excluded some fighter ids, be sure to remove them
                if (excludeIds != null && excludeIds.Count > 0)
                {
                    // Iterates backwards so removing an entry doesn't shift entries that haven't
                    // been visited yet.
                    for (int j = entryList.Count - 1; j >= 0; j--)
                    {
                        if (excludeIds.Contains(entryList[j].id))
                        {
                            entryList.RemoveAt(j);
                        }
                    }
                }

                if (regionTags != null && regionTags.Count > 0)
                {
                    for (int j = 0; j < entryList.Count; j++)
                    {
                        bool hasValidRegionTag = false;
                        foreach (var tag in regionTags)
                        {
                            if (entryList[j].HasRegionTag(tag))
                            {
                                hasValidRegionTag = true;
                                break;
                            }
                        }

                        if (!hasValidRegionTag)
                        {
                            entryList.RemoveAt(j);
                            j--;
                        }
                    }
                }

                // In encounters with multiple fighters, ensure that we don't pick huge fighters
                if (numPossibleFighters > 1)
                {
                    // numPossibleFighters counts template slots, not fighters actually spawned.
                    // One fixed id plus one tag entry gives 2, so Huge candidates are removed even
                    // if the fixed id later turns out unknown.
                    for (int j = 0; j < entryList.Count; j++)
                    {
                        if (entryList[j].bodyType == FighterRecord.BodyType.Huge)
                        {
                            entryList.RemoveAt(j);
                            j--;
                        }
                    }
                }

                if (entryList.Count > 0)
                {
                    FighterRecord selectedFighterRecord = null;

                    bool validFighterSelected = false;
                    // Picks at random until the pick is acceptable. A Large pick after two Large
                    // fighters are already chosen is removed and the draw repeats. If only such
                    // Large candidates remain, the list empties and this entry adds no fighter.
                    while(entryList.Count > 0 && !validFighterSelected)
                    {
                        var entryIdx = UnityEngine.Random.Range(0, entryList.Count);
                        selectedFighterRecord = entryList[entryIdx];

                        // If we pick a large fighter, we need to allow for it, otherwise remove it from the list and randomize again
                        if (selectedFighterRecord.bodyType == FighterRecord.BodyType.Large)
                        {
                            if(numLargeFighters >= 2)
                            {
                                entryList.RemoveAt(entryIdx);
                            }
                            else
                            {
                                numLargeFighters += 1;
                                validFighterSelected = true;
                            }
                        }
                        else
                        {
                            validFighterSelected = true;
                        }
                    }

                    // False only when every remaining candidate was a rejected Large fighter. That
                    // case adds nothing and logs no warning.
                    if (validFighterSelected)
                    {
                        selectedFighterIDs.Add(selectedFighterRecord.id);
                        totalFighters += 1;

                        if (totalFighters > Singleton<GlobalVars>.Instance.maxCombatFighters)
                        {
                            Debug.LogError("Encounter spawn template: " + this.name + " can generate too many fighters.");
                            FatalError.Halt("Encounter spawn template: " + this.name + " can generate too many fighters.");
                            return;
                        }
                    }
                }
                else
                {
                    // Logged when exclusion, region or Huge filtering left no candidates, and also
                    // when the tags matched nothing.
                    Debug.LogWarningFormat("Can't find fighter that matches tags: {0}", string.Join(", ", m_fighterSpawnTags[i].tags));
                }
            }

            // Runs only when selection finished without an early return. FighterRecord.Find is
            // called again per id, so duplicate ids each get their own stats.
            for (int i = 0; i < selectedFighterIDs.Count; i++)
            {
                var fighterRecord = FighterRecord.Find(selectedFighterIDs[i]);
                fighterStats.Add(new FighterStats(fighterRecord, fighterLevel));
            }
        }

        /// <summary>
        /// The returned params hold the same list objects as this asset, so later changes to the
        /// selection or stats are visible through them. onVictoryEventName is added even when it is
        /// null or empty.
        /// </summary>
        public FightParams GetFightParams()
        {
            if(this.selectedFighterIDs == null || selectedFighterIDs.Count <= 0)
            {
                // returning null if we don't have any fighters defined
                return null;
            }

            FightParams fightParams = new FightParams();
            fightParams.enemyFighterIDs = selectedFighterIDs;
            fightParams.enemyFighterStats = fighterStats;
            if (loot != null)
            {
                fightParams.victoryLoot.Add(loot);
            }
            fightParams.combatEventPrefabs = combatEventPrefabs;
            fightParams.onVictoryEventNames.Add(onVictoryEventName);
            fightParams.goldReward = GetGoldRewardValue();

            return fightParams;
        }

        /// <summary>
        /// Each fighter gets its own random amount between min and max.
        /// </summary>
        public void ApplyDamage(float min, float max)
        {
            if(this.fighterStats == null)
            {
                return;
            }

            for(int i = 0; i < this.fighterStats.Count; ++i)
            {
                fighterStats[i].TakeDamage(UnityEngine.Random.Range(min, max));
            }
        }

        /// <summary>
        /// minPercentage and maxPercentage are percent of max health; minHealthPctRemaining is a
        /// fraction. With max health 200 and 10 to 30, damage falls between 20 and 60. With health
        /// 80 and a floor of 0.25, damage is capped at 80 - 50 = 30. A fighter already below the
        /// floor gets a negative cap and is skipped.
        /// </summary>
        public void ApplyPercentageDamage(float minPercentage, float maxPercentage, float minHealthPctRemaining)
        {
            if (this.fighterStats == null)
            {
                return;
            }

            for (int i = 0; i < this.fighterStats.Count; ++i)
            {
                float minHealthToReduce = (minPercentage * 0.01f) * fighterStats[i].maxHealth;
                float maxHealthToReduce = (maxPercentage * 0.01f) * fighterStats[i].maxHealth;
                var fighterDamage = UnityEngine.Random.Range(minHealthToReduce, maxHealthToReduce);
                if(minHealthPctRemaining>0)
                {
                    //make sure we don't kill the enemy
                    fighterDamage = Math.Min(fighterStats[i].health - fighterStats[i].maxHealth * minHealthPctRemaining,  fighterDamage);
                }
                if (fighterDamage > 0)
                {
                    fighterStats[i].TakeDamage(fighterDamage);
                }
            }
        }

        /// <summary>
        /// Accepts one to three selected fighters. The error names the source object when one is
        /// given, else this asset's name.
        /// </summary>
        public bool Validate(GameObject sourceGameObject = null)
        {
            if (selectedFighterIDs.Count == 0)
            {
                FatalError.Halt("There are no fighters that can be spawned from " + (sourceGameObject != null ? sourceGameObject.name : name) +
                                " using spawn params: " + name + ". Please edit encounter " +
                                "template or add additional tags to fighter record entry.");
                return false;
            }
            if (selectedFighterIDs.Count > 3)
            {
                FatalError.Halt("Too many fighters on " + (sourceGameObject != null ? sourceGameObject.name : name) + " using spawn params: " +
                                name + ". Current gameplay rules limits encounters between 1-3 enemies.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the index of the hardest fighter by CompareFighterDifficulty, breaking ties by
        /// higher bodyType through GetLargestFighter. Returns -1 for zero or more than three
        /// fighters. For example, three fighters of equal difficulty where only the second has the
        /// highest bodyType give index 1.
        /// </summary>
        public int GetLeadFighterIndex()
        {
            if (selectedFighterIDs.Count == 0 || selectedFighterIDs.Count > 3)
            {
                return -1;
            }

            FighterRecord returnFighter = null;

            var fighter1Record = FighterRecord.Find(selectedFighterIDs[0]);
            var fighter2Record = selectedFighterIDs.Count > 1 ? FighterRecord.Find(selectedFighterIDs[1]) : null;
            var fighter3Record = selectedFighterIDs.Count > 2 ? FighterRecord.Find(selectedFighterIDs[2]) : null;

            var f1to2 = fighter1Record.CompareFighterDifficulty(fighter2Record);
            // With no second fighter, f2to3 is -1 if a third exists and 0 otherwise. That keeps
            // the three-way comparison defined for one- and two-fighter encounters.
            var f2to3 = fighter2Record != null ? fighter2Record.CompareFighterDifficulty(fighter3Record) : fighter3Record != null ? -1 : 0;
            var f1to3 = fighter1Record.CompareFighterDifficulty(fighter3Record);

            if (f1to2 > 0) // f1 > f2
            {
                if (f2to3 >= 0 || f1to3 > 0)
                {
                    returnFighter = fighter1Record;
                }
                else if (f1to3 < 0)
                {
                    returnFighter = fighter3Record;
                }
                else
                {
                    returnFighter = GetLargestFighter(fighter1Record, fighter3Record, null);
                }
            }
            else if (f1to2 == 0) // f1 == f2
            {
                if (f2to3 > 0)
                {
                    returnFighter = GetLargestFighter(fighter1Record, fighter2Record, null);
                }
                else if (f2to3 < 0)
                {
                    returnFighter = fighter3Record;
                }
                else
                {
                    returnFighter = GetLargestFighter(fighter1Record, fighter2Record, fighter3Record);
                }
            }
            else //  f1 < f2
            {
                if (f2to3 > 0)
                {
                    returnFighter = fighter2Record;
                }
                else if (f2to3 < 0)
                {
                    returnFighter = fighter3Record;
                }
                else
                {
                    returnFighter = GetLargestFighter(fighter2Record, fighter3Record, null);
                }
            }

            // The winner is mapped back to an index by reference. If two slots hold the same
            // record object, the lower index is returned.
            if (returnFighter == fighter1Record)
            {
                return 0;
            }
            else if (returnFighter == fighter2Record)
            {
                return 1;
            }

            return 2;
        }

        // Returns the largest fighter.
        private FighterRecord GetLargestFighter(FighterRecord fighterA, FighterRecord fighterB, FighterRecord fighterC)
        {
            // Ties favour fighterB. fighterA beats fighterC only when strictly larger, so if A and
            // C tie above B, C is returned.
            if (fighterB.bodyType >= fighterA.bodyType && (fighterC == null || fighterB.bodyType >= fighterC.bodyType))
            {
                return fighterB;
            }
            else if (fighterC == null || fighterA.bodyType > fighterC.bodyType)
            {
                return fighterA;
            }

            return fighterC;
        }

        public int CompareTo(EncounterSpawnParams other)
        {
            // A null other sorts first; otherwise encounters sort by ascending point value.
            if (other == null) return 1;
            return encounterPointValue.CompareTo(other.encounterPointValue);
        }
    }
}
