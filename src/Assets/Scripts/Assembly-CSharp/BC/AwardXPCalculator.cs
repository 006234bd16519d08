/*
 * Works out how much XP each party hero earns from a combat's kills and bonuses. KilledEnemy and
 * ApplyBonus record the inputs and drop any cached result. Any getter then runs CalculateXP once,
 * which fills the per-hero kill and bonus dictionaries. Later getters read those dictionaries
 * until new input arrives or Clear is called. Kill XP is computed first because each bonus is
 * derived from that hero's kill total.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC {
    public class AwardXPCalculator {
        private int m_totalKillsXP;
        public int totalKillsXP {
            get {
                if (m_totalKillsXP == -1) {
                    CalculateXP();
                }
                return m_totalKillsXP;
            }
            private set {
                m_totalKillsXP = value;
            }
        }

        // record of xp gained from kills for each heroId
        public Dictionary<string, int> heroKillXP { get; private set; }
        // record of xp gained from bonuses for each heroId, and keep track of individual bonus so we can show XP gained from individual bonus
        public Dictionary<string, Dictionary<CombatBonusRecord, int>> heroBonusXP { get; private set; }
        // more combat bonuses applied to individual heroes
        public Dictionary<string, List<CombatBonusRecord>> heroSpecificBonuses { get; private set; }

        // record of eligible kills
        public List<KillInfo> kills { get; private set; }
        // record of any general combat bonuses
        public List<CombatBonusRecord> bonuses { get; private set; }

        /// <summary>
        /// Cache flag shared by every getter. CalculateXP sets it, and ClearCalculation resets it
        /// whenever kills or bonuses change, so results are rebuilt lazily on the next read.
        /// </summary>
        private bool m_calculated = false;

        public AwardXPCalculator() {
            kills = new List<KillInfo>();
            bonuses = new List<CombatBonusRecord>();
            heroSpecificBonuses = new Dictionary<string, List<CombatBonusRecord>>();
            heroKillXP = new Dictionary<string, int>();
            heroBonusXP = new Dictionary<string, Dictionary<CombatBonusRecord, int>>();
        }

        /// <summary>
        /// Snapshot of a defeated enemy: its record supplies xpValue, and the level it had when it
        /// died feeds the level-difference XP multiplier.
        /// </summary>
        public class KillInfo {
            public FighterRecord fr;
            public int level;
        }

        /// <summary>
        /// Empties both the recorded inputs and the cached per-hero results.
        /// </summary>
        public void Clear() {
            kills.Clear();
            bonuses.Clear();
            heroSpecificBonuses.Clear();

            ClearCalculation();
        }

        /// <summary>
        /// Keeps the recorded kills and bonuses but discards the computed dictionaries, so the next
        /// getter recalculates from scratch.
        /// </summary>
        private void ClearCalculation() {
            m_calculated = false;
            heroKillXP.Clear();
            heroBonusXP.Clear();
        }

        /// <summary>
        /// Invalidates first so the new kill is counted in the next calculation rather than hidden
        /// behind stale cached values.
        /// </summary>
        public void KilledEnemy(FighterStats fighterStats) {
            ClearCalculation();
            KillInfo ki = new KillInfo();
            ki.fr = fighterStats.record;
            ki.level = fighterStats.level;
            kills.Add(ki);
        }

        /// <summary>
        /// The same record may be added more than once; each copy adds its XP again in CalculateXP.
        /// </summary>
        public void ApplyBonus(CombatBonusRecord bonusRec) {
            ClearCalculation();
            bonuses.Add(bonusRec);
        }

        // Calculate how much xp each hero should get based on their level, kills XP, and bonuses
        public virtual void CalculateXP() {
            // Get xp for kills (per hero)
            List<FighterStats> validHeroes = GetValidHeroes();
            float xpPerKill = 0;
            float multXP = 0;
            int bonusXP = 0;

            // Heroes at or above maxFighterLevel get no dictionary entries, so every per-hero
            // getter returns 0 for them. They still count in validHeroes.Count, so their share of
            // each kill is not passed on to the other heroes.
            foreach (FighterStats hero in validHeroes) {
 	            if (hero.level >= Singleton<GlobalVars>.Instance.maxFighterLevel) {
					continue;	// max level for this hero reached, can't earn more XP since we'd be at or exceed max level
				}

                if (!heroKillXP.ContainsKey(hero.record.id)) {
                    heroKillXP.Add(hero.record.id, 0);
                }

                foreach (KillInfo killInfo in kills) {
                    // xp for this kill that get awarded to each hero
                    xpPerKill = ((float)killInfo.fr.xpValue) / ((float)validHeroes.Count);
                    // xp reward adjusted by level difference and xp rate
                    multXP = Singleton<XPAdjustmentForLevelDifference>.Instance.GetXPMultiplier(hero.level, killInfo.level) * hero.xpRate;
                    // Example: an enemy worth 100 XP and 3 valid heroes give 33.33 per hero. A
                    // multiplier of 1.2 and an xpRate of 1.0 give 40.0, floored to 40. Flooring
                    // happens per kill, so fractions never carry over between kills.
                    heroKillXP[hero.record.id] += Mathf.FloorToInt(xpPerKill * multXP);
                }

                if (!heroBonusXP.ContainsKey(hero.record.id)) {
                    heroBonusXP.Add(hero.record.id, new Dictionary<CombatBonusRecord, int>());
                }

                foreach (CombatBonusRecord bonus in bonuses) {
                    // Each bonus is computed from this hero's full kill total, so it must run
                    // after the kills loop above.
                    bonusXP = bonus.GetXPBonus(heroKillXP[hero.record.id]);
                    if (!heroBonusXP[hero.record.id].ContainsKey(bonus)) {
                        heroBonusXP[hero.record.id].Add(bonus, bonusXP);
                    } else {
                        // A bonus applied twice lands here, and its two amounts are summed under
                        // one key.
                        heroBonusXP[hero.record.id][bonus] += bonusXP;
                    }
                }
            }

            m_calculated = true;
        }

        public bool IsThereAnyAwardXP(List<FighterStats> heroes) {
            foreach (FighterStats hero in heroes) {
                if (GetAllAwardXP(hero) > 0) {
                    return true;
                }
            }
            return false;
        }

        public bool IsThereBonusAwardXP(List<FighterStats> heroes) {
            foreach (FighterStats hero in heroes) {
                if (GetBonusesXP(hero) > 0) {
                    return true;
                }
            }
            return false;
        }

        // overwrite me
        public virtual List<FighterStats> GetValidHeroes() {
            // The size of this list is the divisor that splits each kill's XP, so an override
            // changes both who earns XP and how much each hero gets.
            return Singleton<GameState>.Instance.GetPartyHeroes();
        }

        /// <summary>
        /// Adds kill XP, bonus XP and hero-specific bonus XP. The last part always contributes 0 in
        /// this class.
        /// </summary>
        public int GetAllAwardXP(FighterStats hero) {
            int xp = 0;
            xp += GetKillsXP(hero);
            xp += GetBonusesXP(hero);
            xp += GetHeroBonusesXP(hero);
            return xp;
        }

        /// <summary>
        /// Totals every hero's kill XP and every bonus entry across all heroes, calculating first
        /// if needed.
        /// </summary>
        public int GetAllAwardXP() {
            if (!m_calculated) {
                CalculateXP();
            }

            int xp = 0;
            foreach (string heroId in heroKillXP.Keys) {
                xp += heroKillXP[heroId];
            }

            foreach (string heroId in heroBonusXP.Keys) {
                foreach (KeyValuePair<CombatBonusRecord, int> pair in heroBonusXP[heroId]) {
                    xp += pair.Value;
                }
            }

            return xp;
        }

        public virtual int GetKillsXP() {
            if (!m_calculated) {
                CalculateXP();
            }

            int xp = 0;
            foreach (string heroId in heroKillXP.Keys) {
                xp += heroKillXP[heroId];
            }

            return xp;
        }

        /// <summary>
        /// Sums one bonus's XP across all heroes. It returns 0 if the bonus was never applied or
        /// every hero was skipped.
        /// </summary>
        public int GetXPForBonus(CombatBonusRecord bonus) {
            if (!m_calculated) {
                CalculateXP();
            }

            int xp = 0;
            foreach (string heroId in heroBonusXP.Keys) {
                if (heroBonusXP[heroId].ContainsKey(bonus)) {
                    xp += heroBonusXP[heroId][bonus];
                }
            }

            return xp;
        }

        public virtual int GetKillsXP(FighterStats hero) {
            if (!m_calculated) {
                CalculateXP();
            }
            if (heroKillXP.ContainsKey(hero.record.id)) {
                return heroKillXP[hero.record.id];
            } else {
                return 0;
            }
        }

        /// <summary>
        /// The HashSet visits each distinct bonus once. Duplicate applications are already merged
        /// into a single dictionary value, so iterating the raw list would count them again.
        /// </summary>
        public int GetBonusesXP(FighterStats hero) {
            if (!m_calculated) {
                CalculateXP();
            }
            int xp = 0;
            foreach (CombatBonusRecord bonus in new HashSet<CombatBonusRecord>(bonuses)) {
                xp += GetBonusXP(hero, bonus);
            }
            return xp;
        }

        /// <summary>
        /// Returns 0 when the hero was skipped for being at max level or when the bonus has no
        /// entry for that hero.
        /// </summary>
        public virtual int GetBonusXP(FighterStats hero, CombatBonusRecord bonus) {
            if (!m_calculated) {
                CalculateXP();
            }
            if (heroBonusXP.ContainsKey(hero.record.id) && heroBonusXP[hero.record.id].ContainsKey(bonus)) {
                return heroBonusXP[hero.record.id][bonus];
            } else {
                return 0;
            }
        }

        public int GetHeroBonusesXP(FighterStats hero) {
            if (!m_calculated) {
                CalculateXP();
            }
            return 0;
        }
    }
}
