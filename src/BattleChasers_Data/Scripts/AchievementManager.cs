/*
 * Keeps a per-save table of which achievement records are unlocked and decides new unlocks by
 * comparing GameState gameplay stats against each record's requirements. The constructor
 * subscribes to gameplay events so that most of them trigger a full rescan in
 * CheckForAchievements. A few events instead set numbered custom-condition flags, which
 * IsAchievementComplete then requires before any stat check can pass. Unlocks go either to
 * PlatformManager or to a debug toast, and are always recorded in m_achievements. Both tables are
 * written and read through ISaveState, and console commands expose listing, unlocking and
 * clearing.
 */
namespace BC
{
    using System.Collections.Generic;
    using SybeNix.MutliplatformLib;
    using Tilde;
    using UnityEngine;
    using UnityEngine.Events;

    /// <summary>
    /// A class to unlock achievements based on whether
    /// certain progression has been met
    /// </summary>
    public class AchievementManager : Singleton<AchievementManager>, ISaveState
    {
        // achievement implementation
        private Dictionary<AchievementRecord, bool> m_achievements=new Dictionary<AchievementRecord, bool>();

        // fulfilled custom condition requirements
        private Dictionary<int, bool> m_customConditionsMet = new Dictionary<int, bool>();

        /// <summary>
        /// Filled lazily from BaseRecord&lt;AchievementRecord&gt;.All on the first rescan or
        /// clear-all, then reused for every later scan.
        /// </summary>
        private List<AchievementRecord> recordCache { get; set; }
        /// <summary>
        /// Filled once with the ids of fighter records tagged "hero" by IsAchievementComplete, then
        /// reused for the level requirement; it stays empty, and is refilled on each call, if no
        /// fighter record carries the tag.
        /// </summary>
        private List<string> heroIds { get; set; }

        /// <summary>
        /// Ids checked by GetNumberUnlockedLevel3Bursts, so the count it returns ranges from 0 to
        /// 6.
        /// </summary>
        private static string[] level3BurstIDs = new string[] {
            "alum-lvl3-bb",
            "cal-lvl3-bb",
            "gar-lvl3-bb",
            "gul-lvl3-bb",
            "kno-lvl3-bb",
            "redM-lvl3-bb"};


        /// <summary>
        /// Constructor.
        /// </summary>
        public AchievementManager()
        {
            //Cache of heroes
            heroIds = new List<string>();

            // standard achievement conditions
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("shadowCoinCollected", CheckForAchievements);
            // Each of these stat events, and the manual "checkForAchievements" request below, runs
            // the same full rescan, so the event payload is not used to narrow which records are
            // tested.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("goldCollected", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("fishCaught", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("dungeonBeaten", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("dungeonComplete", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("monsterKilled", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("xpEarned", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("craftedItem", CheckForAchievements);

            //Look for achievements when manuallit requested
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("checkForAchievements", CheckForAchievements);

            //Custom conditions

            //10% of items
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("itemCrafted", ConditionOne_TestItemCraftedWithTenPercentOrLessChance);

            //Completion of the beastiary
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("monsterCompleted", ConditionTwoAndThree_TestBeastiaryCompletion);

            //Completion of the fishiary
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("uniqueFishiaryFishCaught", ConditionFour_TestFishiaryCompletion);

            //Completion of lore
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("loreChainsCompleted", ConditionFiveAndSix_TestLoreCompletion);

            // These four also only trigger a rescan, and the stats they relate to are read
            // directly from GameState inside IsAchievementComplete.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("uniqueBeastPerkUnlocked", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("heroSkinUnlocked", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("battleArenaRecord", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("beastmasterQuestComplete", CheckForAchievements);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~AchievementManager()
        {
            // Mirrors every constructor registration event by event and handler by handler, so a
            // new subscription added above needs its matching deregistration here.
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("shadowCoinCollected", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("goldCollected", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("fishCaught", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("dungeonBeaten", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("dungeonComplete", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("monsterKilled", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("xpEarned", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("craftedItem", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("checkForAchievements", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("itemCrafted", ConditionOne_TestItemCraftedWithTenPercentOrLessChance);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("monsterCompleted", ConditionTwoAndThree_TestBeastiaryCompletion);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("uniqueFishiaryFishCaught", ConditionFour_TestFishiaryCompletion);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("loreChainsCompleted", ConditionFiveAndSix_TestLoreCompletion);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("uniqueBeastPerkUnlocked", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("heroSkinUnlocked", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("battleArenaRecord", CheckForAchievements);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("beastmasterQuestComplete", CheckForAchievements);
        }

        /// <summary>
        /// Unlock the specified achievement.
        /// </summary>
        /// <param name="achievementRecord">Achievement to unlock.</param>
        public void UnlockAchievement(AchievementRecord achievementRecord)
        {
            // When achievements are disabled nothing is recorded locally either, so a later rescan
            // or ResendPlatformAchievements can unlock the record once the flag is on.
            if (!Singleton<GlobalVars>.Instance.achievementsEnabled)
                return;

            // Prevents a second platform call or toast for a record that is already held.
            if (!HasAchievement(achievementRecord))
            {
                //Send it off to the manager
                if (Singleton<GlobalVars>.Instance.sendPlatformAchievements)
                {
                    // The platform path and the debug toast are exclusive, and with both flags off
                    // the unlock is still stored locally below.
                    PlatformManager.Instance.UnlockAchievement(achievementRecord as AchievementRecord);
                }
                //Alternatively we can debug local achievements with a toast 
                else if (Singleton<GlobalVars>.Instance.debugNonPlatformAchievementToasts
                  && UIBehaviourSingleton<ToastManager>.Exists)
                {
                    // The toast shows only when platform sending is off, the debug flag is on and
                    // a ToastManager exists in the scene.
                    UIBehaviourSingleton<ToastManager>.Instance.AddEntry(UIBehaviourSingleton<ToastManager>.Instance.GetInfoSprite(),
                    "ACHIEVEMENT UNLOCKED: \n" +
                    achievementRecord.displayName + " - " + achievementRecord.description);
                }

                //And record locally
                m_achievements[achievementRecord] = true;
            }
        }

        /// <summary>
        /// Clear the specified achievement
        /// </summary>
        /// <param name="achievementRecord">Achievement to unlock.</param>
        public void ClearAchievement(AchievementRecord achievementRecord)
        {
            // Unlike UnlockAchievement this is not gated by achievementsEnabled, and a record that
            // is not held is left untouched.
            if (HasAchievement(achievementRecord))
            {
                if (Singleton<GlobalVars>.Instance.sendPlatformAchievements)
                {
                    PlatformManager.Instance.ClearAchievement(achievementRecord as AchievementRecord);
                }

                // The entry is set to false rather than removed, so it stays in the table and
                // Write still saves it with the value false.
                m_achievements[achievementRecord] = false;
            }
        }

        /// <summary>
        /// Clear all achievements
        /// </summary>
        public void ClearAllAchievements()
        {
            // Shares the same lazy cache as CheckForAchievements, so whichever of the two runs
            // first loads the record list.
            if (recordCache == null)
            {
                recordCache = BaseRecord<AchievementRecord>.All;
            }

            // Adds a false entry even for records never unlocked, so after this every known record
            // has a key in m_achievements.
            foreach (var achievement in recordCache)
            {
                m_achievements[achievement] = false;
            }
            // The platform is cleared whatever sendPlatformAchievements says, unlike
            // ClearAchievement.
            PlatformManager.Instance.ClearAllStatsAndAchievements();
        }

        /// <summary>
        /// Resend any locally believed achievements to platform.
        /// </summary>
        public void ResendPlatformAchievements()
        {
            // A rescan runs first, so anything already earned but not yet recorded is unlocked and
            // included in the resend below.
            CheckForAchievements(null);

            foreach (var achievement in m_achievements.Keys)
            {
                if (m_achievements[achievement])
                {
                    // Goes straight to PlatformManager without checking sendPlatformAchievements
                    // or achievementsEnabled.
                    PlatformManager.Instance.UnlockAchievement(achievement);
                }
            }
        }

        /// <summary>
        /// Check for an achievement.
        /// </summary>
        /// <param name="data">Optional Data about what achievement was updated.</param>
        private void CheckForAchievements(GenericContainer data)
        {
            // The cache is filled before the save check, so it may be loaded even when this call
            // then returns without scanning.
            if (recordCache == null)
            {
                recordCache = BaseRecord<AchievementRecord>.All;
            }

            // With no loaded save every stat would read as an empty game, so no record is tested.
            if (!Singleton<GameState>.Exists || !Singleton<GameState>.Instance.IsSaveLoaded())
            {
                return;
            }

            foreach (var achievement in recordCache)
            {
                // Records already held are skipped, which keeps each rescan from re-evaluating
                // unlocked achievements.
                if (!HasAchievement(achievement))
                {
                    if (IsAchievementComplete(achievement))
                    {
                        UnlockAchievement(achievement);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the achievement percent for the specified achievement record.
        /// </summary>
        public float GetAchievementPercent(AchievementRecord achievementRecord)
        {
            // Returns a value on a 0 to 100 scale; with no save loaded the answer is 0 even for
            // held records.
            if (!Singleton<GameState>.Exists || !Singleton<GameState>.Instance.IsSaveLoaded())
            {
                return 0.0f;
            }

            // Any held record reports exactly 100, whatever its stats now say.
            if (HasAchievement(achievementRecord))
            {
                return 100.0f;
            }

            // Records not flagged to track progress always report 0 until they are unlocked.
            if (!achievementRecord.trackProgress)
            {
                return 0.0f;
            }

            // Only the first requirement field above zero, in the order crafted items, monster
            // kills, level 3 bursts, gold, shadow coins, decides the result, so a record needing
            // 20 crafts and 50 kills reports crafting alone.
            if (achievementRecord.itemsCraftedCount > 0)
            {
                var itemsCrafted = Singleton<GameState>.Instance.GetGameplayStat("craftedItem", string.Empty, string.Empty);
                // With 5 crafted items against a requirement of 20 this gives 100 × 5 / 20 = 25;
                // the 100.0f factor makes it float division, and the result is not capped at 100.
                return ((100.0f * itemsCrafted) / achievementRecord.itemsCraftedCount);
            }

            if (achievementRecord.monsterKillCount > 0)
            {
                var monstersKilled = Singleton<GameState>.Instance.GetGameplayStat("monsterKilled", string.Empty, string.Empty);
                return ((100.0f * monstersKilled) / achievementRecord.monsterKillCount);
            }

            if (achievementRecord.level3BurstsUnlocked > 0)
            {
                // With 3 of the six burst ids unlocked against a requirement of 6 this gives 100 ×
                // 3 / 6 = 50.
                var bbUnlocked = GetNumberUnlockedLevel3Bursts();
                return (100.0f * bbUnlocked) / achievementRecord.level3BurstsUnlocked;
            }

            if (achievementRecord.goldGained > 0)
            {
                var goldCollected = Singleton<GameState>.Instance.GetGameplayStat("goldCollected", string.Empty, string.Empty);
                return ((100.0f * goldCollected) / achievementRecord.goldGained);
            }

            if (achievementRecord.shadowCoinGained > 0)
            {
                var collected = Singleton<GameState>.Instance.GetGameplayStat("shadowCoinCollected", string.Empty, string.Empty);
                return ((100.0f * collected) / achievementRecord.shadowCoinGained);
            }


            // Records whose requirements are only dungeons, skins, perks, arena, beastmaster or
            // the per-id lists fall through to 0 here.
            return 0.0f;
        }

        /// <summary>
        /// Returns weither this achievement is complete or not
        /// </summary>
        /// <param name="achievementRecord"></param>
        /// <returns></returns>
        private bool IsAchievementComplete(AchievementRecord achievementRecord)
        {
            // Every requirement below must hold; the first one that fails returns false, and a
            // requirement field of 0 passes for any stat count of zero or more.
            if (!Singleton<GameState>.Exists || !Singleton<GameState>.Instance.IsSaveLoaded())
            {
                return false;
            }

            // Do not process achievements that have manualunlocks
            if (achievementRecord.manuallyUnlocked)
            {
                // Records flagged as manual are never completed by a rescan and can only be
                // unlocked by a direct UnlockAchievement call, such as the console command.
                return false;
            }

            // See if this achievement requires special conditions
            // And if it does, if we've completed those
            if (!TestCustomCondition(achievementRecord.customCondition))
            {
                // A negative condition number passes; otherwise the matching flag must have been
                // set by one of the Condition handlers below.
                return false;
            }

            // Shadow coin / Crypto
            {
                var collected = Singleton<GameState>.Instance.GetGameplayStat("shadowCoinCollected", string.Empty, string.Empty);
                if (collected < achievementRecord.shadowCoinGained)
                {
                    return false;
                }
            }

            // Raw Gold
            {
                var goldCollected = Singleton<GameState>.Instance.GetGameplayStat("goldCollected", string.Empty, string.Empty);
                if (goldCollected < achievementRecord.goldGained)
                {
                    return false;
                }
            }

            // Dungeon completion
            {
                // The "dungeonBeaten" stat is the total count, separate from the per-dungeon
                // "dungeonComplete" counters checked further down.
                var dungeonsCompleted = Singleton<GameState>.Instance.GetGameplayStat("dungeonBeaten", string.Empty, string.Empty);
                if (dungeonsCompleted < achievementRecord.dungeonCompletionCount)
                {
                    return false;
                }
            }

            // Kill some monsters
            {
                var monstersKilled = Singleton<GameState>.Instance.GetGameplayStat("monsterKilled", string.Empty, string.Empty);
                if (monstersKilled < achievementRecord.monsterKillCount)
                {
                    return false;
                }
            }

            // Get heroes
            if (heroIds.Count == 0)
            {
                foreach (FighterRecord heroId in BaseRecord<FighterRecord>.FindByTag("hero"))
                {
                    heroIds.Add(heroId.id);
                }
            }

            // Heroes levels
            {
                bool isFoundHeroWithEnoughLevels = false;

                // A zero requirement skips the hero scan entirely.
                if (achievementRecord.xpGained == 0)
                {
                    isFoundHeroWithEnoughLevels = true;
                }
                else
                {
                    for (int i = 0; i < heroIds.Count; i++)
                    {
                        var progression = Singleton<GameState>.Instance.GetFighterStats(heroIds[i]);
                        // xpGained is compared against a hero's level, and one hero is enough:
                        // with a requirement of 10, heroes at levels 4 and 12 pass on the second;
                        // heroes with no stats are skipped.
                        if (progression != null && progression.level >= achievementRecord.xpGained)
                        {
                            isFoundHeroWithEnoughLevels = true;
                            break;
                        }
                    }
                }

                if (!isFoundHeroWithEnoughLevels)
                {
                    return false;
                }
            }

            // Items crafted
            {
                var itemsCrafted = Singleton<GameState>.Instance.GetGameplayStat("craftedItem", string.Empty, string.Empty);
                if (itemsCrafted < achievementRecord.itemsCraftedCount)
                {
                    return false;
                }
            }

            // Hero skins unlocked
            {
                var heroSkinsUnlocked = Singleton<GameState>.Instance.GetGameplayStat("heroSkinUnlocked", string.Empty, string.Empty);
                if (heroSkinsUnlocked < achievementRecord.heroSkinsUnlocked)
                {
                    return false;
                }
            }

            // Unique beast perks unlocked
            {
                var perksUnlocked = Singleton<GameState>.Instance.GetGameplayStat("uniqueBeastPerkUnlocked", string.Empty, string.Empty);
                if (perksUnlocked < achievementRecord.beastPerksUnlocked)
                {
                    return false;
                }
            }

            // Battle Arena record
            {
                var battleArenaRecord = Singleton<GameState>.Instance.GetGameplayStat("battleArenaRecord", string.Empty, string.Empty);
                if (battleArenaRecord < achievementRecord.battleArenaRecord)
                {
                    return false;
                }
            }

            // Level 3 bursts unlocked
            {
                // Counts unlocked ids from level3BurstIDs, so a requirement above 6 can never be
                // met.
                var bbUnlocked = GetNumberUnlockedLevel3Bursts();
                if (bbUnlocked < achievementRecord.level3BurstsUnlocked)
                {
                    return false;
                }
            }

            // Beastmaster Quests complete
            {
                // Compares the number of beastmaster quests in the Completed state with the
                // record's requirement.
                var targetsKilled = GetNumberBeastmasterTargetsKilled();
                if (targetsKilled < achievementRecord.beastmasterTargetsKilled)
                {
                    return false;
                }
            }

            // Dungeon completion counters
            {
                // Every entry must reach its count; an empty list passes, and each lookup keys the
                // stat by both id and idTwo.
                List<AchievementRecord.SRecordCount> dungeonList = achievementRecord.dungeonsCompleted;
                for (int i = 0; i < dungeonList.Count; ++i)
                {
                    var dungeonCompleted = Singleton<GameState>.Instance.GetGameplayStat("dungeonComplete", dungeonList[i].id, dungeonList[i].idTwo);
                    if (dungeonCompleted < dungeonList[i].count)
                    {
                        return false;
                    }
                }
            }

            // Fighter kills
            {
                List<AchievementRecord.SRecordCount> fightersKilledList = achievementRecord.fightersKilled;
                for (int i = 0; i < fightersKilledList.Count; ++i)
                {
                    // Kills are looked up per fighter id with no second key, unlike the dungeon
                    // counters.
                    var monster = Singleton<GameState>.Instance.GetGameplayStat("monsterKilled", fightersKilledList[i].id, string.Empty);
                    if (monster < fightersKilledList[i].count)
                    {
                        return false;
                    }
                }
            }

            // Items crafted counters
            {
                List<AchievementRecord.SRecordCount> itemsCraftedList = achievementRecord.itemsCrafted;
                for (int i = 0; i < itemsCraftedList.Count; ++i)
                {
                    var item = Singleton<GameState>.Instance.GetGameplayStat("craftedItem", itemsCraftedList[i].id, string.Empty);
                    if (item < itemsCraftedList[i].count)
                    {
                        return false;
                    }
                }
            }

            // Fish caught
            {
                List<AchievementRecord.SRecordCount> fishesCaughtList = achievementRecord.fishesCaught;
                for (int i = 0; i < fishesCaughtList.Count; ++i)
                {
                    // A fish entry with count 3 needs the "fishCaught" stat for that id to be at
                    // least 3.
                    var fish = Singleton<GameState>.Instance.GetGameplayStat("fishCaught", fishesCaughtList[i].id, string.Empty);
                    if (fish < fishesCaughtList[i].count)
                    {
                        return false;
                    }
                }
            }

            // Must-have unlocked heroes
            {
                // Each listed hero id must be unlocked in GameState; an empty list passes.
                foreach (string heroId in achievementRecord.hasUnlockedHeroes)
                {
                    if (!Singleton<GameState>.Instance.IsHeroUnlocked(heroId))
                    {
                        return false;
                    }
                }
            }

            //Made it through everything else; success!
            return true;    
        }

        /// <summary>
        /// Gets the number of unlocked level 3 bursts.
        /// </summary>
        private int GetNumberUnlockedLevel3Bursts()
        {
            // Burst-o-bombs
            int bbUnlocked = 0;
            // Each id is checked on its own, so the result is how many of the listed ids
            // ProgressionRecord reports as unlocked.
            for (int i = 0; i < level3BurstIDs.Length; ++i)
            {
                if (ProgressionRecord.IsUnlocked(level3BurstIDs[i]))
                {
                    bbUnlocked++;
                }
            }

            return bbUnlocked;
        }

        /// <summary>
        /// Gets the Beastmaster Targets killed.
        /// </summary>
        private int GetNumberBeastmasterTargetsKilled()
        {
            int targetsKilled = 0;
            // Walks every beastmaster quest record, and only those whose BestiaryManager state is
            // Completed are counted.
            foreach (BeastmasterQuestRecord beastmasterQuestRecord in BaseRecord<BeastmasterQuestRecord>.All)
            {
                if (Singleton<BestiaryManager>.Instance.GetBeastmasterQuestState(beastmasterQuestRecord) == BestiaryManager.BeastmasterQuestState.Completed)
                {
                    targetsKilled++;
                }
            }
            return targetsKilled;
        }

        /// <summary>
        /// returns whether an achievement is unlocked or not
        /// </summary>
        /// <param name="achievementRecord">The achievement in question.</param>
        public bool HasAchievement(AchievementRecord achievementRecord)
        {
            // A missing key and a false value both mean not held, so cleared and never-unlocked
            // records look the same here.
            return (m_achievements.ContainsKey(achievementRecord) == true && m_achievements[achievementRecord] == true);
        }

        /// <summary>
        /// Returns true if the given custom condition number has been fulfilled.
        /// True is returned if the provided condition is negative.
        /// </summary>
        private bool TestCustomCondition(int conditionNum)
        {
            // Records with a negative customCondition have no extra requirement.
            if (conditionNum < 0)
            {
                return true;    // always true
            }
            else
            {
                // Flags are only ever set to true by the handlers below and are cleared only by
                // Reset or replaced by Read.
                return (m_customConditionsMet.ContainsKey(conditionNum) && m_customConditionsMet[conditionNum]);
            }
        }

        /// <summary>
        /// Unlocks the achievement for crafting an Item whose chance is 10% or less
        /// </summary>
        private void ConditionOne_TestItemCraftedWithTenPercentOrLessChance(GenericContainer data)
        {
            // Events without a payload are ignored; the flag for condition 1 is set at most once
            // and then this handler does nothing.
            if (data != null)
            {
                if (!m_customConditionsMet.ContainsKey(1) || m_customConditionsMet[1] == false)
                {
                    float craftChance = 0f;
                    // The payload must carry a float "craftingChance": a value of 0.08 sets the
                    // flag, while 0.15, or a missing key, leaves it unset.
                    if (data.Get<float>("craftingChance", out craftChance) && craftChance <= 0.1f)
                    {
                        m_customConditionsMet[1] = true;
                        // A rescan runs right away, so a record tied to condition 1 can unlock on
                        // the same craft.
                        CheckForAchievements(null);
                    }
                }
            }
        }

        /// <summary>
        /// Checks beastiary completion.
        /// </summary>
        /// <param name="data">Optional Data about what achievement was updated.</param>
        private void ConditionTwoAndThree_TestBeastiaryCompletion(GenericContainer data)
        {
            // The payload is ignored and completion is read from GameState as a fraction, where
            // 1.0 means complete.
            var beastCompletion = Singleton<GameState>.Instance.GetBestiaryCompletion();
            bool conditionMet = false;

            // 50%
            if (beastCompletion >= 0.5f)
            {
                // A completion of 0.75 sets only condition 2, while 1.0 sets both 2 and 3.
                m_customConditionsMet[2] = true;
                conditionMet = true;
            }

            // 100%
            if (beastCompletion >= 1.0f)
            {
                m_customConditionsMet[3] = true;
                conditionMet = true;
            }

            if (conditionMet)
            {
                // Runs on every event at or above 0.5, even when the flags were already set, and
                // the rescan skips records already held.
                CheckForAchievements(null);
            }
        }

        /// <summary>
        /// Checks fishiary completion.
        /// </summary>
        /// <param name="data">Optional Data about what achievement was updated.</param>
        private void ConditionFour_TestFishiaryCompletion(GenericContainer data)
        {
            // Only full completion counts; 0.99 leaves condition 4 unset and triggers no rescan.
            var fishCompletion = Singleton<GameState>.Instance.GetFishiaryCompletion();

            // 100%
            if (fishCompletion >= 1.0f)
            {
                m_customConditionsMet[4] = true;
                CheckForAchievements(null);
            }
        }

        /// <summary>
        /// Updates for lore completion.
        /// </summary>
        /// <param name="data">Optional Data about what achievement was updated.</param>
        private void ConditionFiveAndSix_TestLoreCompletion(GenericContainer data)
        {
            // Uses the same two thresholds as the bestiary handler, mapping 0.5 to condition 5 and
            // 1.0 to condition 6.
            var loreCompletion = Singleton<GameState>.Instance.GetLoreCompletion();
            bool conditionMet = false;

            // 50%
            if (loreCompletion >= 0.5f)
            {
                m_customConditionsMet[5] = true;
                conditionMet = true;
            }

            // 100%
            if (loreCompletion >= 1.0f)
            {
                m_customConditionsMet[6] = true;
                conditionMet = true;
            }

            if (conditionMet)
            {
                CheckForAchievements(null);
            }
        }

        /// <summary>
        /// Write the save data to the saveFileWriter.
        /// </summary>
        /// <param name="sfw">The save file writer.</param>
        public void Write(SaveFileWriter sfw)
        {
            // The layout is a count followed by that many id and bool pairs, then a count of
            // condition number and bool pairs; Read expects this same order.
            sfw.WriteInt(m_achievements.Count);
            foreach (var pair in m_achievements)
            {
                // Records are stored by their id string, so Read resolves them back through
                // BaseRecord lookup.
                sfw.WriteString(pair.Key.id);
                sfw.WriteBool(pair.Value);
            }

            sfw.WriteInt(m_customConditionsMet.Count);
            foreach (var pair in m_customConditionsMet)
            {
                sfw.WriteInt(pair.Key);
                sfw.WriteBool(pair.Value);
            }
        }

        /// <summary>
        /// Read the save data from the saveFileReader.
        /// </summary>
        /// <param name="sfr">The save file reader.</param>
        public void Read(SaveFileReader sfr)
        {
            // Saves with a version below 76 read nothing here, so both tables keep their current
            // contents, which are empty if Reset ran first.
            if (sfr.version >= 76)
            {
                m_achievements = new Dictionary<AchievementRecord, bool>();
                int numRecords = sfr.ReadInt();
                for (int i = 0; i < numRecords; ++i)
                {
                    var id = sfr.ReadString();
                    // The bool is read even when the id no longer matches a record, which keeps
                    // the stream aligned for the entries that follow.
                    bool val = sfr.ReadBool();

                    var achievementRecord = BaseRecord<AchievementRecord>.Find(id);
                    if (achievementRecord != null)
                    {
                        // Ids that no longer resolve to a record are dropped from the loaded
                        // table.
                        m_achievements.Add(achievementRecord, val);
                    }
                }

                // Saves from version 76 up to 86 load achievements but leave the custom-condition
                // table as it was.
                if (sfr.version >= 87)
                {
                    m_customConditionsMet = new Dictionary<int, bool>();
                    int numConditions = sfr.ReadInt();
                    for (int i = 0; i < numConditions; ++i)
                    {
                        int key = sfr.ReadInt();
                        bool val = sfr.ReadBool();

                        // Uses the indexer, so a condition number that appears twice keeps its
                        // last value rather than throwing.
                        m_customConditionsMet[key] = val;
                    }
                }
            }
        }

        /// <summary>
        /// Reset the save data to its initial state prior to reading from an external source.
        /// </summary>
        public void Reset()
        {
            // Both tables are replaced with empty ones, so every achievement reads as not held and
            // every custom condition as unmet.
            m_achievements = new Dictionary<AchievementRecord, bool>();
            m_customConditionsMet = new Dictionary<int, bool>();
        }

        #region Console Commands
        /// <summary>
        /// Logs one line per achievement record with its id, held state, display name and the value
        /// from GetAchievementPercent, which reads 0 when no save is loaded.
        /// </summary>
        [ConsoleCommand("achievements", "List all achievements.")]
        public static void Command_Achievements(string[] vals)
        {
            foreach (var achievement in BaseRecord<AchievementRecord>.All)
            {
                var unlocked = Singleton<AchievementManager>.Instance.HasAchievement(achievement);
                var percent = Singleton<AchievementManager>.Instance.GetAchievementPercent(achievement);
                Debug.LogFormat("{0}: {1} - {2} ({3}%)", achievement.id, unlocked ? "unlocked" : "locked", achievement.displayName, percent);
            }
        }

        [ConsoleCommand("achievement_unlock", "Unlock the specified achievement id.")]
        public static void Command_UnlockAchievement(string[] vals)
        {
            // Does nothing when no argument is given or the id matches no record; extra arguments
            // are ignored.
            if (vals != null && vals.Length >= 1)
            {
                var achievement = BaseRecord<AchievementRecord>.Find(vals[0]);
                if (achievement != null)
                {
                    // Goes through UnlockAchievement, so it is still blocked when
                    // achievementsEnabled is off and it also reaches manually unlocked records.
                    Singleton<AchievementManager>.Instance.UnlockAchievement(achievement);
                }
            }
        }

        [ConsoleCommand("achievement_remove", "Remove the specified achievement id.")]
        public static void Command_RemoveAchievement(string[] vals)
        {
            if (vals != null && vals.Length >= 1)
            {
                var achievement = BaseRecord<AchievementRecord>.Find(vals[0]);
                if (achievement != null)
                {
                    // Clears through ClearAchievement, which also clears on the platform when
                    // sendPlatformAchievements is on.
                    Singleton<AchievementManager>.Instance.ClearAchievement(achievement);
                }
            }
        }

        [ConsoleCommand("achievement_remove_all", "Remove the all achievements.")]
        public static void Command_RemoveAllAchievement(string[] vals)
        {
            // Marks every record false locally and clears platform stats and achievements.
            Singleton<AchievementManager>.Instance.ClearAllAchievements();
        }

        [ConsoleCommand("clear_steam_achievements", "Clear all steam achievements.")]
        public static void Command_ClearSteamAchievements(string[] vals)
        {
            // Calls the Steam stats component directly rather than PlatformManager, and leaves the
            // local table unchanged.
            BehaviourSingleton<SteamStatsAndAchievements>.Instance.ClearAllStatsAndAchievements();
        }
        #endregion
    }
}
