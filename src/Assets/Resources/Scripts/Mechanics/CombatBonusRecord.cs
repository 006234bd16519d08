using System.Collections.Generic;
using UnityEngine;

namespace BC
{
    /// <summary>
    /// A combat bonus ("Overkill", "Speedy victory"...): when the combat stat named by bonusType compares
    /// (compareType) with bonusTargetValue at its trigger, CombatBonusManager activates it and the heroes get
    /// extra XP and gold. Of the bonuses of one type only the best priority (lowest bonusPriority) counts, or
    /// all those of that priority when canStackMultiple. Loaded from records|CombatBonusRecords.
    /// </summary>
    public class CombatBonusRecord : BaseRecord<CombatBonusRecord>
    {
        /// The combat stat a bonus checks.
        public enum CombatEventBonusType
        {
            CombatTimeUsed,
            CombatTimePerEnemy,
            DamageTakenPct,
            DamageDealtOverMaxPct,
            DamageDealtPct,
            HealthRemainingPct,
            HealthRemainingDealtPct,
            ManaRemainingPct,
            ManaUsedOverRedMana,
            NumEnemiesKilled,
            NumFlasksUsed,
            NumWaves
        }

        /// When a bonus is checked.
        public enum CombatEventBonusTrigger
        {
            EndHeroPerform,
            EnemyKilled,
            EndCombat
        }

        /// Who gets the bonus.
        public enum CombatEventBonusTarget
        {
            Hero,
            AllHeroes
        }

        /// How the stat is compared with bonusTargetValue.
        public enum CombatEventCompareType
        {
            Equal,
            Greater,
            GreaterEqual,
            Less,
            LessEqual
        }

        public LocString name;
        public CombatEventBonusTrigger trigger;
        public CombatEventBonusType bonusType;
        public CombatEventCompareType compareType;
        public float bonusTargetValue;
        public CombatEventBonusTarget applyTo;
        public int bonusPriority;                   ///< Lower is better: it replaces bonuses of the same type with a higher value
        public bool canStackMultiple;               ///< Several bonuses of the same type and priority all count
        public float xpBonusAddedMult;              ///< Extra XP, as a fraction of the XP earned from kills
        public float goldBonusAddedMult;            ///< Extra gold, as a fraction of the gold reward

        private static Dictionary<CombatEventBonusTrigger, List<CombatBonusRecord>> s_bonusesByTrigger;

        public override void OnCreationComplete()
        {
            name = CreateLocString("name");
            s_bonusesByTrigger = null;
        }

        /// <summary>
        /// The bonuses checked at this trigger, best priority first.
        /// </summary>
        public static List<CombatBonusRecord> GetBonusesForTrigger(CombatEventBonusTrigger trigger)
        {
            if (s_bonusesByTrigger == null)
            {
                s_bonusesByTrigger = new Dictionary<CombatEventBonusTrigger, List<CombatBonusRecord>>();
            }

            List<CombatBonusRecord> bonuses;
            if (!s_bonusesByTrigger.TryGetValue(trigger, out bonuses))
            {
                bonuses = new List<CombatBonusRecord>();
                if (m_cache != null)
                {
                    foreach (CombatBonusRecord record in All)
                    {
                        if (record.trigger == trigger)
                        {
                            bonuses.Add(record);
                        }
                    }
                }

                // stable sort: equal priorities keep the table's order
                List<CombatBonusRecord> unsorted = new List<CombatBonusRecord>(bonuses);
                bonuses.Sort((x, y) =>
                {
                    int result = x.bonusPriority.CompareTo(y.bonusPriority);
                    return result != 0 ? result : unsorted.IndexOf(x).CompareTo(unsorted.IndexOf(y));
                });

                if (isLoaded)
                {
                    s_bonusesByTrigger.Add(trigger, bonuses);
                }
            }

            return bonuses;
        }

        /// <summary>
        /// The extra XP this bonus gives on top of the given XP earned from kills.
        /// </summary>
        public int GetXPBonus(int killsXP)
        {
            return Mathf.FloorToInt(killsXP * xpBonusAddedMult);
        }
    }
}
