/*
 * Tracks combat statistics for heroes and turns them into bonus records that pay out extra gold
 * and XP. Three event listeners each build a throwaway CombatEventStats from one event. They fold
 * it into the running currentCombatStats and, for perform-complete and enemy-killed events, test
 * that event's bonus records against the throwaway stats alone. OnCombatEnded fills in
 * end-of-fight values and tests end-of-combat bonuses against the accumulated stats.
 * CheckForBonusActivation picks one stat and compares it with the record's target. ActivateBonus
 * stores a passing record, either for one hero or for the whole party, keeping only the
 * best-priority records for each bonus type. ConfirmBonuses and GetGoldBonus then read the stored
 * records.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
    public class CombatBonusManager : Singleton<CombatBonusManager>
    {
        /// <summary>
        /// party-wide bonuses, keyed by bonus type. Every list here is non-empty, and all of its
        /// entries share the priority of its first entry.
        /// </summary>
        private Dictionary<CombatBonusRecord.CombatEventBonusType, List<CombatBonusRecord>> activatedBonuses { get; set; }
        /// <summary>
        /// per-hero bonuses, keyed by hero id and then by bonus type, with the same list rule as
        /// activatedBonuses
        /// </summary>
        private Dictionary<string, Dictionary<CombatBonusRecord.CombatEventBonusType, List<CombatBonusRecord>>> heroActivatedBonuses { get; set; }

        /// <summary>
        /// Each event handler fills one of these for a single event, and currentCombatStats holds
        /// the running totals. Each High/Low pair keeps the largest and smallest fraction seen, and
        /// -1 marks a value that was never reported.
        /// </summary>
        struct CombatEventStats
        {
            public string heroId;
            public int crits;
            public int kills;
            public int killsFromDots;
            public int waves;
            public int flasksUsed;
            public float manaUsed;
            public float redManaUsed;
            public float damageDealtOverMaxHigh;
            public float damageDealtOverMaxLow;
            public float healthRemDealtHigh;
            public float healthRemDealtLow;
            public float healthDealtHigh;
            public float healthDealtLow;
            public float dmgTakenHigh;
            public float dmgTakenLow;
            public float healthRemHigh;
            public float healthRemLow;
            public float manaRemHigh;
            public float manaRemLow;
            public float combatTime;

            /// <summary>
            /// marks every field as not reported, so that UpdateWithStats and
            /// CheckForBonusActivation skip anything an event didn't supply
            /// </summary>
            public void Reset()
            {
                heroId = null;
                crits = -1;
                kills = -1;
                killsFromDots = -1;
                waves = -1;
                flasksUsed = -1;
                manaUsed = -1f;
                redManaUsed = -1f;
                damageDealtOverMaxHigh = -1f;
                damageDealtOverMaxLow = -1f;
                healthRemDealtHigh = -1f;
                healthRemDealtLow = -1f;
                healthDealtHigh = -1f;
                healthDealtLow = -1f;
                dmgTakenHigh = -1f;
                dmgTakenLow = -1f;
                healthRemHigh = -1f;
                healthRemLow = -1f;
                manaRemHigh = -1f;
                manaRemLow = -1f;
                combatTime = -1f;
            }

            /// <summary>
            /// Folds one event's stats into this running total. Counters add only positive amounts,
            /// so 0 and -1 change nothing. Highs take the max of any value that is 0 or more. Lows
            /// take the min, except that a -1 low is replaced by the first value reported.
            /// </summary>
            public void UpdateWithStats(CombatEventStats tempStats)
            {
                if (tempStats.crits > 0)
                {
                    crits += tempStats.crits;
                }
                if (tempStats.kills > 0)
                {
                    kills += tempStats.kills;
                }
                if (tempStats.killsFromDots > 0)
                {
                    killsFromDots += tempStats.killsFromDots;
                }
                if (tempStats.waves > 0)
                {
                    waves += tempStats.waves;
                }
                if (tempStats.flasksUsed > 0)
                {
                    flasksUsed += tempStats.flasksUsed;
                }
                if (tempStats.manaUsed > 0f)
                {
                    manaUsed += tempStats.manaUsed;
                }
                if (tempStats.redManaUsed > 0f)
                {
                    redManaUsed += tempStats.redManaUsed;
                }
                // a running high starts at 0 (after the manager's Reset) or -1, and both are below
                // any fraction, so Max is correct from the first report on
                if (tempStats.damageDealtOverMaxHigh >= 0f)
                {
                    damageDealtOverMaxHigh = Mathf.Max(damageDealtOverMaxHigh, tempStats.damageDealtOverMaxHigh);
                }
                if (tempStats.damageDealtOverMaxLow >= 0f)
                {
                    // The -1 check stops the "not reported" marker from winning the Min. With a
                    // running low of -1 and an incoming 0.3, the low becomes 0.3, and a later 0.1
                    // makes it 0.1.
                    damageDealtOverMaxLow = damageDealtOverMaxLow >= 0f ? Mathf.Min(damageDealtOverMaxLow, tempStats.damageDealtOverMaxLow) : tempStats.damageDealtOverMaxLow;
                }
                if (tempStats.healthRemDealtHigh >= 0f)
                {
                    healthRemDealtHigh = Mathf.Max(healthRemDealtHigh, tempStats.healthRemDealtHigh);
                }
                if (tempStats.healthRemDealtLow >= 0f)
                {
                    healthRemDealtLow = healthRemDealtLow >= 0f ? Mathf.Min(healthRemDealtLow, tempStats.healthRemDealtLow) : tempStats.healthRemDealtLow;
                }
                if (tempStats.healthDealtHigh >= 0f)
                {
                    healthDealtHigh = Mathf.Max(healthDealtHigh, tempStats.healthDealtHigh);
                }
                if (tempStats.healthDealtLow >= 0f)
                {
                    healthDealtLow = healthDealtLow >= 0f ? Mathf.Min(healthDealtLow, tempStats.healthDealtLow) : tempStats.healthDealtLow;
                }
                if (tempStats.dmgTakenHigh >= 0f)
                {
                    dmgTakenHigh = Mathf.Max(dmgTakenHigh, tempStats.dmgTakenHigh);
                }
                if (tempStats.dmgTakenLow >= 0f)
                {
                    dmgTakenLow = dmgTakenLow >= 0f ? Mathf.Min(dmgTakenLow, tempStats.dmgTakenLow) : tempStats.dmgTakenLow;
                }
                if (tempStats.healthRemHigh >= 0f)
                {
                    healthRemHigh = Mathf.Max(healthRemHigh, tempStats.healthRemHigh);
                }
                if (tempStats.healthRemLow >= 0f)
                {
                    healthRemLow = Mathf.Min(healthRemLow, tempStats.healthRemLow);
                }
                if (tempStats.manaRemHigh >= 0f)
                {
                    manaRemHigh = Mathf.Max(manaRemHigh, tempStats.manaRemHigh);
                }
                if (tempStats.manaRemLow >= 0f)
                {
                    manaRemLow = Mathf.Min(manaRemLow, tempStats.manaRemLow);
                }
                // combat time is overwritten, not summed, so the total holds the timestamp of the
                // latest event
                if (tempStats.combatTime >= 0f)
                {
                    combatTime = tempStats.combatTime;
                }
            }
        }

        /// <summary>
        /// accumulated stats for the current fight; cleared by Reset and read at end of combat
        /// </summary>
        private CombatEventStats currentCombatStats;

        /// <summary>
        /// creates empty bonus tables and zeroed stats, then subscribes to the three combat events
        /// that feed the statistics
        /// </summary>
        public CombatBonusManager()
        {
            activatedBonuses = new Dictionary<CombatBonusRecord.CombatEventBonusType, List<CombatBonusRecord>>();
            heroActivatedBonuses = new Dictionary<string, Dictionary<CombatBonusRecord.CombatEventBonusType, List<CombatBonusRecord>>>();
            Reset();

            SimpleEventSystem.Instance.RegisterEventListener("heroFighterInfo", OnHeroFighterInfo);
            SimpleEventSystem.Instance.RegisterEventListener("combatFighterDied", OnFighterDied);
            SimpleEventSystem.Instance.RegisterEventListener("onPerformComplete", OnFighterPerformComplete);
        }

        /// <summary>
        /// removes the same three listeners the constructor added
        /// </summary>
        ~CombatBonusManager()
        {
            SimpleEventSystem.Instance.DeregisterEventListener("heroFighterInfo", OnHeroFighterInfo);
            SimpleEventSystem.Instance.DeregisterEventListener("combatFighterDied", OnFighterDied);
            SimpleEventSystem.Instance.DeregisterEventListener("onPerformComplete", OnFighterPerformComplete);
        }

        /// <summary>
        /// Clears both bonus tables and the running stats, ready for a new fight. A new struct
        /// starts every counter and high at 0, so additions and Max work straight away.
        /// </summary>
        public void Reset()
        {
            activatedBonuses.Clear();
            heroActivatedBonuses.Clear();
            currentCombatStats = new CombatEventStats();
            // Lows must start at -1, not 0, or Min would keep 0 forever. The -1 lets
            // UpdateWithStats take the first real value.
            currentCombatStats.damageDealtOverMaxLow = -1f;
            currentCombatStats.healthRemDealtLow = -1f;
            currentCombatStats.healthDealtLow = -1f;
            currentCombatStats.dmgTakenLow = -1f;
        }

        /// <summary>
        /// Hands every party-wide bonus to the XP calculator. The per-hero table in
        /// heroActivatedBonuses is not read here.
        /// </summary>
        public void ConfirmBonuses(AwardXPCalculator calculator)
        {
            foreach(var bonusListing in activatedBonuses.Values)
            {
                foreach(var bonusRecord in bonusListing)
                {
                    calculator.ApplyBonus(bonusRecord);
                }
            }
        }

        /// <summary>
        /// Adds goldBonusAddedMult times the reward for every stored bonus, party-wide and
        /// per-hero, and truncates the sum. With a reward of 200 and bonuses of 0.1 and 0.25, the
        /// result is 20 + 50 = 70.
        /// </summary>
        public int GetGoldBonus(int goldReward)
        {
            float goldBonus = 0;
            foreach (var bonusListing in activatedBonuses.Values)
            {
                foreach (CombatBonusRecord bonusRecord in bonusListing)
                {
                    goldBonus += (bonusRecord.goldBonusAddedMult * goldReward);
                }
            }
            foreach (string heroID in heroActivatedBonuses.Keys)
            {
                foreach (var bonusListing in heroActivatedBonuses[heroID].Values)
                {
                    foreach (CombatBonusRecord bonusRecord in bonusListing)
                    {
                        goldBonus += (bonusRecord.goldBonusAddedMult * goldReward);
                    }
                }
            }
            // The cast truncates toward zero, so 0.15 × 99 = 14.85 gives 14.
            return (int)goldBonus;
        }

        #region eventListeners
        /// <summary>
        /// Handles a finished action. For a hero, it records that action's counts and enemy-health
        /// fractions into the running stats, then checks the EndHeroPerform bonuses against this
        /// single action.
        /// </summary>
        private void OnFighterPerformComplete(GenericContainer data)
        {
            // non-hero fighters leave this struct unused
            CombatEventStats tempStats = new CombatEventStats();

            CombatFighter fighter;
            if (data.Get<CombatFighter>("fighter", out fighter))
            {
                if (fighter.record.IsHero())
                {
                    // Reset puts -1 into every field, so keys missing from the event stay marked
                    // as not reported.
                    tempStats.Reset();

                    tempStats.heroId = fighter.record.id;
                    // If a key is absent, the field goes back to -1, whatever Get wrote, so
                    // UpdateWithStats and the bonus checks ignore it.
                    if(!data.Get<int>("crits", out tempStats.crits))
                    {
                        tempStats.crits = -1;
                    }
                    if(!data.Get<int>("kills", out tempStats.kills))
                    {
                        tempStats.kills = -1;
                    }
                    if(!data.Get<int>("flasksUsed", out tempStats.flasksUsed))
                    {
                        tempStats.flasksUsed = -1;
                    }
                    if(!data.Get<float>("manaUsed", out tempStats.manaUsed))
                    {
                        tempStats.manaUsed = -1f;
                    }
                    if(!data.Get<float>("redManaUsed", out tempStats.redManaUsed))
                    {
                        tempStats.redManaUsed = -1f;
                    }
                    // the event's enemyHealthChangePct values feed the healthDealt pair
                    if(!data.Get<float>("enemyHealthChangePctHigh", out tempStats.healthDealtHigh))
                    {
                        tempStats.healthDealtHigh = -1f;
                    }
                    if(!data.Get<float>("enemyHealthChangePctLow", out tempStats.healthDealtLow))
                    {
                        tempStats.healthDealtLow = -1f;
                    }
                    // stamps the action with the current fight time so time-based bonuses can
                    // compare against it
                    tempStats.combatTime = BattleManager.Instance.combatTimePassed;

                    // The running totals are updated before the bonus checks, and the checks below
                    // see only tempStats, not the totals.
                    currentCombatStats.UpdateWithStats(tempStats);
                    var thisAttackHeroBonuses = CombatBonusRecord.GetBonusesForTrigger(CombatBonusRecord.CombatEventBonusTrigger.EndHeroPerform);

                    foreach (var bonus in thisAttackHeroBonuses)
                    {
                        // tempStats carries heroId, so Hero-target bonuses activated here are
                        // stored under this hero
                        bool activated = CheckForBonusActivation(bonus, ref tempStats);
                        if (activated)
                        {
                            CombatUI.Instance.PlayBonusCallout(bonus);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records, for a hero, the damage a hit dealt as a fraction of its target's max health and
        /// the damage taken as a fraction of the hero's own max health. It only updates the running
        /// stats and checks no bonuses.
        /// </summary>
        private void OnHeroFighterInfo(GenericContainer data)
        {
            string heroID;
            if (data.Get<string>("id", out heroID))
            {
                CombatFighter fighter;
                // If the event carries no fighter, the fighter is looked up by the id, and a
                // failed lookup (null) skips the event.
                if (!data.Get<CombatFighter>("fighter", out fighter))
                {
                    fighter = BattleManager.Instance.GetFighterById(heroID);
                }
                if (fighter != null && fighter.record.IsHero())
                {
                    CombatEventStats tempStats = new CombatEventStats();
                    tempStats.Reset();
                    tempStats.heroId = heroID;
                    tempStats.combatTime = BattleManager.Instance.combatTimePassed;
                    float damageDealt = 0f;
                    if(data.Get<float>("damageDealt", out damageDealt))
                    {
                        CombatFighter target;
                        if(data.Get<CombatFighter>("target", out target))
                        {
                            // 30 damage against a target with 120 max health gives 0.25.
                            float healthDealtPct = (damageDealt / target.stats.maxHealth);
                            // tempStats was just reset, so both pairs hold -1 and each conditional
                            // takes the new fraction for high and low alike.
                            tempStats.healthDealtHigh = tempStats.healthDealtHigh != -1 ? Mathf.Max(tempStats.healthDealtHigh, healthDealtPct) : healthDealtPct;
                            tempStats.healthDealtLow = tempStats.healthDealtLow != -1 ? Mathf.Min(tempStats.healthDealtLow, healthDealtPct) : healthDealtPct;
                        }
                    }
                    float damageTaken = 0f;
                    if(data.Get<float>("damageTaken", out damageTaken))
                    {
                        // 45 damage taken with 150 max health gives 0.3.
                        float damageTakenPct = (damageTaken / fighter.stats.maxHealth);
                        tempStats.dmgTakenHigh = tempStats.dmgTakenHigh != -1 ?  Mathf.Max(tempStats.dmgTakenHigh, damageTakenPct) : damageTakenPct;
                        tempStats.dmgTakenLow = tempStats.dmgTakenLow != -1 ? Mathf.Min(tempStats.dmgTakenLow, damageTakenPct) : damageTakenPct;
                    }
                    currentCombatStats.UpdateWithStats(tempStats);
                }

            }
        }

        /// <summary>
        /// Handles a death. Only an enemy killed by a hero counts. The kill is credited to that
        /// hero, its overkill and killing-blow fractions are recorded, and the EnemyKilled bonuses
        /// are checked against this single kill.
        /// </summary>
        private void OnFighterDied(GenericContainer data)
        {
            CombatFighter fighter;
            if (data.Get<CombatFighter>("fighter", out fighter))
            {
                if (!fighter.record.IsHero())
                {
                    //only care if the enemy was killed by a hero right now
                    if (fighter.killedBy != null && fighter.killedBy.record.IsHero())
                    {
                        CombatEventStats tempStats = new CombatEventStats();
                        tempStats.Reset();

                        // the killer's id, not the dead enemy's, so Hero-target kill bonuses go to
                        // the hero who landed the blow
                        tempStats.heroId = fighter.killedBy.record.id;
                        tempStats.combatTime = BattleManager.Instance.combatTimePassed;

                        float fighterHealthAtStart = 0f;
                        float damageDealtThisAttack = 0f;
                        // Both values are needed. Without either one, only heroId and combatTime
                        // are reported and the damage fields stay -1.
                        if (data.Get<float>("startingHealth", out fighterHealthAtStart) && data.Get<float>("damageTakenThisAttack", out damageDealtThisAttack))
                        {
                            //overkill
                            float dmgOverMaxPct = Mathf.Abs(fighterHealthAtStart - damageDealtThisAttack) / fighter.stats.maxHealth;
                            // With 20 health at the start of the attack, 50 damage and 100 max
                            // health, |20 − 50| / 100 gives 0.3 overkill.
                            tempStats.damageDealtOverMaxHigh = tempStats.damageDealtOverMaxHigh != -1f ? Mathf.Max(tempStats.damageDealtOverMaxHigh, dmgOverMaxPct) : dmgOverMaxPct;
                            tempStats.damageDealtOverMaxLow = tempStats.damageDealtOverMaxLow != -1f ? Mathf.Min(tempStats.damageDealtOverMaxLow, dmgOverMaxPct) : dmgOverMaxPct;

                            //damage this attack that killed enemy
                            float healthDealtPct = (fighterHealthAtStart / fighter.stats.maxHealth);
                            // the health the enemy had left when the blow began, as a fraction of
                            // its max (20 of 100 gives 0.2)
                            tempStats.healthDealtHigh = tempStats.healthDealtHigh != -1f ? Mathf.Max(tempStats.healthDealtHigh, healthDealtPct) : healthDealtPct;
                            tempStats.healthDealtLow = tempStats.healthDealtLow != -1f ? Mathf.Min(tempStats.healthDealtLow, healthDealtPct) : healthDealtPct;
                        }

                        // UpdateWithStats gets no kill count from this handler, so kills change
                        // only from the perform-complete event's "kills" key.
                        currentCombatStats.UpdateWithStats(tempStats);
                        var heroEnemyKillBonuses = CombatBonusRecord.GetBonusesForTrigger(CombatBonusRecord.CombatEventBonusTrigger.EnemyKilled);

                        foreach (CombatBonusRecord bonus in heroEnemyKillBonuses)
                        {
                            bool activated = CheckForBonusActivation(bonus, ref tempStats);
                            if (activated)
                            {
                                CombatUI.Instance.PlayBonusCallout(bonus);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Completes the accumulated stats and checks end-of-combat bonuses, but only when the LEFT
        /// faction has won. After any other outcome, no end-of-combat bonus is checked.
        /// </summary>
        public void OnCombatEnded()
        {
            if(BattleManager.Instance.winningFaction == Team.Faction.LEFT)
            {
                // Time and waves are set directly instead of going through UpdateWithStats.
                currentCombatStats.combatTime = BattleManager.Instance.combatTimePassed;
                currentCombatStats.waves = BattleManager.Instance.wavesDefeated;
                // Seeds are chosen so the first hero sets both values: a high of 0 and a low of 1
                // bracket any fraction from 0 to 1. With no heroes in the fight they stay at 0 and
                // 1.
                currentCombatStats.healthRemHigh = 0f;
                currentCombatStats.healthRemLow = 1f;
                currentCombatStats.manaRemHigh = 0f;
                currentCombatStats.manaRemLow = 1f;

                var fighters = BattleManager.Instance.GetFighters();
                foreach (var fighter in fighters)
                {
                    if (fighter.record.IsHero())
                    {
                        // Heroes at 50/100 and 90/100 health give healthRemHigh 0.9 and
                        // healthRemLow 0.5, and mana works the same way with blue mana.
                        currentCombatStats.healthRemHigh = Mathf.Max(currentCombatStats.healthRemHigh, fighter.stats.health / fighter.stats.maxHealth);
                        currentCombatStats.healthRemLow = Mathf.Min(currentCombatStats.healthRemLow, fighter.stats.health / fighter.stats.maxHealth);

                        currentCombatStats.manaRemHigh = Mathf.Max(currentCombatStats.manaRemHigh, fighter.stats.blueMana / fighter.stats.maxBlueMana);
                        currentCombatStats.manaRemLow = Mathf.Min(currentCombatStats.manaRemLow, fighter.stats.blueMana / fighter.stats.maxBlueMana);
                    }
                }

                // a low that no event set (-1) counts as 0, as the highs do
                currentCombatStats.damageDealtOverMaxLow = Mathf.Max(0f, currentCombatStats.damageDealtOverMaxLow);
                currentCombatStats.healthRemDealtLow = Mathf.Max(0f, currentCombatStats.healthRemDealtLow);
                currentCombatStats.healthDealtLow = Mathf.Max(0f, currentCombatStats.healthDealtLow);
                currentCombatStats.dmgTakenLow = Mathf.Max(0f, currentCombatStats.dmgTakenLow);

                //End of combat bonuses
                var endCombatBonuses = CombatBonusRecord.GetBonusesForTrigger(CombatBonusRecord.CombatEventBonusTrigger.EndCombat);

                // These records are checked against currentCombatStats, which never receives a
                // heroId from UpdateWithStats. So Hero-target bonuses here reach the error branch
                // in ActivateBonus.
                foreach (CombatBonusRecord bonus in endCombatBonuses)
                {
                    // the result is ignored, so end-of-combat bonuses play no callout here
                    CheckForBonusActivation(bonus, ref currentCombatStats);
                }
            }
        }

        /// <summary>
        /// Picks the stat that matches the record's bonus type and compares it with the target
        /// using the record's compare type. It returns true only if ActivateBonus stored the
        /// record.
        /// </summary>
        private bool CheckForBonusActivation(CombatBonusRecord record, ref CombatEventStats data)
        {
            // no combat bonuses activate while the battle arena is active
            if (BattleArenaManager.Instance.IsActive())
                return false;

            bool activated = false;
            // -1 means "no usable stat"; it stays for unknown bonus types and unreported fields,
            // and the comparison below is then skipped
            float statToCheck = -1;
            float targetVal = record.bonusTargetValue;
            switch (record.bonusType)
            {
                case CombatBonusRecord.CombatEventBonusType.CombatTimeUsed:
                    statToCheck = data.combatTime;
                    break;
                // The target scales with kills. With 4 kills and a value of 10, the fight time
                // must be compared with 40, so 35 passes a Less check.
                case CombatBonusRecord.CombatEventBonusType.CombatTimePerEnemy:
                    statToCheck = data.combatTime;
                    targetVal = data.kills * record.bonusTargetValue;
                    break;
                // For a pair, Greater picks the low and Less picks the high, so the test holds for
                // every recorded value. With lows and highs of 0.1 and 0.4, Greater 0.05 passes,
                // and Less 0.3 fails.
                case CombatBonusRecord.CombatEventBonusType.DamageTakenPct:
                    switch (record.compareType)
                    {
                        // Equal needs every recorded value to be the same, so high must match low.
                        // Otherwise the stat stays -1 and nothing activates.
                        case CombatBonusRecord.CombatEventCompareType.Equal:
                            if (data.dmgTakenHigh == data.dmgTakenLow)
                            {
                                statToCheck = data.dmgTakenHigh;
                            }
                            break;
                        case CombatBonusRecord.CombatEventCompareType.Greater:
                            statToCheck = data.dmgTakenLow;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.GreaterEqual:
                            statToCheck = data.dmgTakenLow;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.Less:
                            statToCheck = data.dmgTakenHigh;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.LessEqual:
                            statToCheck = data.dmgTakenHigh;
                            break;
                        default:
                            break;
                    }
                    break;
                // overkill fractions from hero kills, using the same low/high selection
                case CombatBonusRecord.CombatEventBonusType.DamageDealtOverMaxPct:
                    statToCheck = data.damageDealtOverMaxHigh;
                    switch (record.compareType)
                    {
                        case CombatBonusRecord.CombatEventCompareType.Equal:
                            if (data.damageDealtOverMaxHigh == data.damageDealtOverMaxLow)
                            {
                                statToCheck = data.damageDealtOverMaxHigh;
                            }
                            break;
                        case CombatBonusRecord.CombatEventCompareType.Greater:
                            statToCheck = data.damageDealtOverMaxLow;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.GreaterEqual:
                            statToCheck = data.damageDealtOverMaxLow;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.Less:
                            statToCheck = data.damageDealtOverMaxHigh;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.LessEqual:
                            statToCheck = data.damageDealtOverMaxHigh;
                            break;
                        default:
                            break;
                    }
                    break;
                // enemy health fractions from hero actions and kills
                case CombatBonusRecord.CombatEventBonusType.DamageDealtPct:
                    switch (record.compareType)
                    {
                        case CombatBonusRecord.CombatEventCompareType.Equal:
                            if (data.healthDealtHigh == data.healthDealtLow)
                            {
                                statToCheck = data.healthDealtHigh;
                            }
                            break;
                        case CombatBonusRecord.CombatEventCompareType.Greater:
                            statToCheck = data.healthDealtLow;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.GreaterEqual:
                            statToCheck = data.healthDealtLow;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.Less:
                            statToCheck = data.healthDealtHigh;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.LessEqual:
                            statToCheck = data.healthDealtHigh;
                            break;
                        default:
                            break;
                    }
                    break;
                // hero health left at end of combat; only OnCombatEnded sets these from real
                // fighters
                case CombatBonusRecord.CombatEventBonusType.HealthRemainingPct:
                    switch (record.compareType)
                    {
                        case CombatBonusRecord.CombatEventCompareType.Equal:
                            if (data.healthRemHigh == data.healthRemLow)
                            {
                                statToCheck = data.healthRemHigh;
                            }
                            break;
                        case CombatBonusRecord.CombatEventCompareType.Greater:
                            statToCheck = data.healthRemLow;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.GreaterEqual:
                            statToCheck = data.healthRemLow;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.Less:
                            statToCheck = data.healthRemHigh;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.LessEqual:
                            statToCheck = data.healthRemHigh;
                            break;
                        default:
                            break;
                    }
                    break;
                // none of the shown handlers report this pair, so it keeps the values Reset or
                // UpdateWithStats left
                case CombatBonusRecord.CombatEventBonusType.HealthRemainingDealtPct:
                    switch (record.compareType)
                    {
                        case CombatBonusRecord.CombatEventCompareType.Equal:
                            if (data.healthRemDealtHigh == data.healthRemDealtLow)
                            {
                                statToCheck = data.healthRemDealtHigh;
                            }
                            break;
                        case CombatBonusRecord.CombatEventCompareType.Greater:
                            statToCheck = data.healthRemDealtLow;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.GreaterEqual:
                            statToCheck = data.healthRemDealtLow;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.Less:
                            statToCheck = data.healthRemDealtHigh;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.LessEqual:
                            statToCheck = data.healthRemDealtHigh;
                            break;
                        default:
                            break;
                    }
                    break;
                // hero blue mana left at end of combat, set in OnCombatEnded
                case CombatBonusRecord.CombatEventBonusType.ManaRemainingPct:
                    switch (record.compareType)
                    {
                        case CombatBonusRecord.CombatEventCompareType.Equal:
                            if (data.manaRemHigh == data.manaRemLow)
                            {
                                statToCheck = data.manaRemHigh;
                            }
                            break;
                        case CombatBonusRecord.CombatEventCompareType.Greater:
                            statToCheck = data.manaRemLow;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.GreaterEqual:
                            statToCheck = data.manaRemLow;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.Less:
                            statToCheck = data.manaRemHigh;
                            break;
                        case CombatBonusRecord.CombatEventCompareType.LessEqual:
                            statToCheck = data.manaRemHigh;
                            break;
                        default:
                            break;
                    }
                    break;
                case CombatBonusRecord.CombatEventBonusType.ManaUsedOverRedMana:
                    // Guards against division by zero and against the -1 marker. A blue mana use
                    // of 30 against a red mana use of 10 gives a ratio of 3.
                    if (data.redManaUsed > 0f)
                    {
                        statToCheck = data.manaUsed / data.redManaUsed;
                    }
                    break;
                // Counts are compared directly. A -1 (not reported) count stays -1, so it is
                // skipped below.
                case CombatBonusRecord.CombatEventBonusType.NumEnemiesKilled:
                    statToCheck = data.kills;
                    break;
                case CombatBonusRecord.CombatEventBonusType.NumFlasksUsed:
                    statToCheck = data.flasksUsed;
                    break;
                case CombatBonusRecord.CombatEventBonusType.NumWaves:
                    statToCheck = data.waves;
                    break;
            }

            // Exact equality works because -1 is only assigned, never computed.
            if (statToCheck != -1f)
            {
                switch (record.compareType)
                {
                    case CombatBonusRecord.CombatEventCompareType.Equal:
                        if (statToCheck == targetVal)
                        {
                            activated = ActivateBonus(record, ref data);
                        }
                        break;
                    case CombatBonusRecord.CombatEventCompareType.Greater:
                        if (statToCheck > targetVal)
                        {
                            activated = ActivateBonus(record, ref data);
                        }
                        break;
                    case CombatBonusRecord.CombatEventCompareType.GreaterEqual:
                        if (statToCheck >= targetVal)
                        {
                            activated = ActivateBonus(record, ref data);
                        }
                        break;
                    case CombatBonusRecord.CombatEventCompareType.Less:
                        if (statToCheck < targetVal)
                        {
                            activated = ActivateBonus(record, ref data);
                        }
                        break;
                    case CombatBonusRecord.CombatEventCompareType.LessEqual:
                        if (statToCheck <= targetVal)
                        {
                            activated = ActivateBonus(record, ref data);
                        }
                        break;
                    default:
                        break;
                }
            }

            return activated;
        }

        /// <summary>
        /// Stores a record that passed its check, either under its hero or party-wide depending on
        /// applyTo. Within each bonus type, a smaller bonusPriority wins. It returns false if the
        /// record was not stored.
        /// </summary>
        private bool ActivateBonus(CombatBonusRecord record, ref CombatEventStats data)
        {
            CombatBonusRecord.CombatEventBonusType bonusType = record.bonusType;
            bool activated = false;

            // applyTo values other than Hero and AllHeroes store nothing and return false
            switch (record.applyTo)
            {
                case CombatBonusRecord.CombatEventBonusTarget.Hero:
                    // Only per-event stats from the perform-complete and kill handlers carry a
                    // heroId.
                    if(data.heroId != null)
                    {
                        //valid hero, but not in the dictionary yet, so add it
                        if (!heroActivatedBonuses.ContainsKey(data.heroId))
                        {
                            // A hero seen for the first time gets its own table holding this one
                            // record.
                            heroActivatedBonuses.Add(data.heroId, new Dictionary<CombatBonusRecord.CombatEventBonusType, List<CombatBonusRecord>>());
                            heroActivatedBonuses[data.heroId].Add(bonusType, new List<CombatBonusRecord>());
                            heroActivatedBonuses[data.heroId][bonusType].Add(record);
                            activated = true;
                        }
                        else
                        { 
                            //Multiple bonuses of this type for this hero
                            if(heroActivatedBonuses[data.heroId].ContainsKey(bonusType))
                            {
                                // The first entry's priority stands for the whole list, since
                                // every entry shares it.
                                var currentBonusList = heroActivatedBonuses[data.heroId][bonusType];

                                //new highest priority, add it to the front
                                if (record.bonusPriority < currentBonusList[0].bonusPriority)
                                {
                                    // Clearing before inserting leaves the new record as the
                                    // list's only entry, so lower-priority records never stay
                                    // alongside it.
                                    currentBonusList.Clear();
                                    currentBonusList.Insert(0, record);
                                    activated = true;
                                }
                                //same priority, so add it now because we can stack multiple
                                else if(record.bonusPriority == currentBonusList[0].bonusPriority && currentBonusList[0].canStackMultiple)
                                {
                                    // Stacking is allowed by the current first entry's
                                    // canStackMultiple, not by the new record's flag.
                                    currentBonusList.Add(record);
                                    activated = true;
                                }
                                //lower priority or same without stacking capabilities, do not add it
                                else
                                {
                                    //Don't add it, this bonus already active at higher priority
                                }
                            }
                            else
                            {
                                // a hero already known but without this bonus type: start a list
                                // for the type
                                heroActivatedBonuses[data.heroId].Add(bonusType, new List<CombatBonusRecord>());
                                heroActivatedBonuses[data.heroId][bonusType].Add(record);
                                activated = true;
                            }
                        }
                    }
                    else
                    {
                        // The record is logged and not stored, and activated stays false.
                        Debug.LogError("Tried to apply Combat bonus " + record.id + " but do not have a valid hero ID. Is it not set to trigger at EndHeroPerform??");
                    }
                    break;
                // same priority rules as the Hero branch, applied to the one party-wide table
                case CombatBonusRecord.CombatEventBonusTarget.AllHeroes:
                    //already have this bonus active
                    if(activatedBonuses.ContainsKey(bonusType))
                    {
                        List<CombatBonusRecord> currentBonusList = activatedBonuses[bonusType];
                        //new highest priority, add it to the front
                        if(record.bonusPriority < currentBonusList[0].bonusPriority)
                        {
                            // the new record becomes the only entry, replacing all lower-priority
                            // ones
                            currentBonusList.Clear();
                            currentBonusList.Insert(0, record);
                            activated = true;
                        }
                        //same priority, so add it now because we can stack multiple
                        else if(record.bonusPriority == currentBonusList[0].bonusPriority && currentBonusList[0].canStackMultiple)
                        {
                            // appended after the first entry, so entry [0] still stands for the
                            // list's priority
                            currentBonusList.Add(record);
                            activated = true;
                        }
                        //lower priority or same without stacking capabilities, do not add it
                        else
                        {
                            //Don't add it, this bonus already active at higher priority
                        }
                    }
                    else
                    {
                        //adding this bonus type dictionary and list for the first time
                        activatedBonuses.Add(bonusType, new List<CombatBonusRecord>());
                        // the first record of a type sets that list's priority and stacking rule
                        activatedBonuses[bonusType].Add(record);
                        activated = true;
                    }
                    break;
            }

            // Callers use this to decide whether to play the bonus callout.
            return activated;
        }
    }
}
