/*
 * Computes a stat-by-stat difference between stat records and notes which stats changed.
 * GetDeltaFromElements reads every value of the first record, scaled by its modifier, and lists
 * the StatType entries that are non-zero. It then subtracts the second record through RemoveStats
 * and fetches added, removed and kept buff lists from the first record. AddStats and RemoveStats
 * change the same instance in place, so several records can be folded into one delta, and both
 * append to nonZeroStats without duplicates. GetStatDelta and the two sign properties read the
 * finished result.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC
{
    /// <summary>
    /// Holds signed differences per stat. Integer stats stay integers, and level, critDamage and
    /// the healing values are floats.
    /// </summary>
    public class StatDelta
    {
        /// <summary>
        /// Lists the stats with a non-zero change, in StatType declaration order for the first pass
        /// and appended after that. Entries are only ever added, so a stat can stay listed after
        /// later arithmetic brings it back to zero. ReqLevel is never added.
        /// </summary>
        public List<Stats.StatType> nonZeroStats = new List<Stats.StatType>();
        /// <summary>
        /// Read only by isOverallPositive and isOverallNegative. GetStatDelta does not expose it.
        /// </summary>
        public float level { get; set; }
        public float secondaryLevel { get; set; }

        /// <summary>
        /// Derived as ten times the record's TotalStamina, not taken from the stamina fields of
        /// this delta.
        /// </summary>
        public int health { get; set; }
        public int mana { get; set; }

        public int weaponDamage { get; set; }
        public int armor { get; set; }
        public int magicArmor { get; set; }
        public int armorSoak { get; set; }
        public int stamina { get; set; }
        public int will { get; set; }
        public int attackPower { get; set; }
        public int magicPower { get; set; }
        public int physicalDefense { get; set; }
        public int magicDefense { get; set; }
        public int crit { get; set; }
        public float critDamage { get; set; }
        public int haste { get; set; }
        public int evade { get; set; }
        public float healing { get; set; }
        public float healingRecieved { get; set; }
        public int lineStrength { get; set; }
        public int lureAttract { get; set; }
        public int lureHold { get; set; }
        public int reelStrength { get; set; }

        /// <summary>
        /// The total properties combine a base stat with its gear part. The non-zero checks and
        /// GetStatDelta use these totals for Stamina, PhysDefense and MagicDefense.
        /// </summary>
        public int totalAttackPower { get { return attackPower + weaponDamage; } }
        public int totalStamina { get { return stamina + armorSoak; } }
        public int totalPhysicalDefense { get { return physicalDefense + armor; } }
        public int totalMagicDefense { get { return magicDefense + magicArmor; } }

        /// <summary>
        /// Filled by the first record's GetBuffs in GetDeltaFromElements. They stay null on an
        /// instance built any other way.
        /// </summary>
        public List<string> addedBuffs;
        public List<string> removedBuffs;
        public List<string> keptBuffs;

        /// <summary>
        /// level decides the sign, and secondaryLevel counts only when level is exactly zero. For
        /// example, level 0 with secondaryLevel 2 gives true, but level -1 with secondaryLevel 5
        /// gives false.
        /// </summary>
        public bool isOverallPositive
        {
            get
            {
                if (level == 0)
                {
                    return secondaryLevel > 0;
                }
                return level > 0;
            }
        }

        /// <summary>
        /// Mirrors isOverallPositive. When both levels are zero, both properties are false.
        /// </summary>
        public bool isOverallNegative
        {
            get
            {
                if (level == 0)
                {
                    return secondaryLevel < 0;
                }
                return level < 0;
            }
        }

        /// <summary>
        /// Builds a new delta as element0 scaled by modifier0, minus element1 scaled by modifier1
        /// when element1 is given. element0 must not be null. With element1 null, the result is
        /// just element0's scaled values.
        /// </summary>
        public static StatDelta GetDeltaFromElements(IStatRecord element0, float modifier0 = 1f, IStatRecord element1 = null, float modifier1 = 1f)
        {
            StatDelta delta = new StatDelta();

            delta.level = element0.Level(modifier0);
            delta.secondaryLevel = element0.SecondaryLevel(modifier0);

            delta.weaponDamage = element0.WeaponDamage(modifier0);
            delta.armor = element0.Armor(modifier0);
            delta.magicArmor = element0.MagicArmor(modifier0);
            delta.armorSoak = element0.ArmorSoak(modifier0);
            delta.stamina = element0.Stamina(modifier0);
            delta.will = element0.Will(modifier0);
            // Health and mana are derived at a fixed ratio of ten. A record with TotalStamina 7
            // and Will 3 gives health 70 and mana 30.
            delta.health = element0.TotalStamina(modifier0) * 10;
            delta.mana = element0.Will(modifier0) * 10;

            delta.attackPower = element0.AttackPower(modifier0);
            delta.physicalDefense = element0.PhysicalDefense(modifier0);
            delta.magicDefense = element0.MagicDefense(modifier0);
            delta.crit = element0.Crit(modifier0);
            delta.critDamage = element0.CritDamage(modifier0);
            delta.haste = element0.Haste(modifier0);
            delta.evade = element0.Evade(modifier0);
            delta.healing = element0.Healing(modifier0);
            delta.healingRecieved = element0.HealingRecieved(modifier0);
            delta.lineStrength = element0.LineStrength(modifier0);
            delta.lureAttract = element0.LureAttract(modifier0);
            delta.lureHold = element0.LureHold(modifier0);
            delta.reelStrength = element0.ReelStrength(modifier0);

            // Enum.GetValues yields the members in numeric order, so nonZeroStats follows the
            // StatType declaration order. The list starts empty here, so no Contains check is
            // needed.
            foreach (Stats.StatType stat in System.Enum.GetValues(typeof(Stats.StatType)))
            {
                switch (stat)
                {
                    case Stats.StatType.Armor:
                        if (delta.armor != 0) delta.nonZeroStats.Add(stat);
                        break;
                    // Attack is tested on attackPower alone. A change that comes only from weapon
                    // damage is listed under Damage instead, even though GetStatDelta returns the
                    // combined total for Attack.
                    case Stats.StatType.Attack:
                        if (delta.attackPower != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Crit:
                        if (delta.crit != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.CritDamage:
                        if (delta.critDamage != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Damage:
                        if (delta.weaponDamage != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Evade:
                        if (delta.evade != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.FishLineStr:
                        if (delta.lineStrength != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.FishLureAttract:
                        if (delta.lureAttract != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.FishLureHold:
                        if (delta.lureHold != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.FishReelStr:
                        if (delta.reelStrength != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Haste:
                        if (delta.haste != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Healing:
                        if (delta.healing != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.HealingRecieved:
                        if (delta.healingRecieved != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Health:
                        if (delta.health != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.MagicArmor:
                        if (delta.magicArmor != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.MagicDefense:
                        // The three defense and stamina entries test their totals. For example,
                        // magicDefense 2 with magicArmor -2 gives a total of zero, so MagicDefense
                        // is not listed.
                        if (delta.totalMagicDefense != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Mana:
                        if (delta.mana != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.PhysDefense:
                        if (delta.totalPhysicalDefense != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Stamina:
                        if (delta.totalStamina != 0) delta.nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Will:
                        if (delta.will != 0) delta.nonZeroStats.Add(stat);
                        break;
                }
            }

            // Subtraction runs after the first scan, so RemoveStats appends any stat that becomes
            // non-zero only because of element1.
            if (element1 != null)
            {
                delta.RemoveStats(element1, modifier1);
            }

            // element1 is passed through even when null, and the three out lists replace whatever
            // the fields held.
            element0.GetBuffs(out delta.addedBuffs, out delta.removedBuffs, out delta.keptBuffs, element1);

            return delta;
        }

        /// <summary>
        /// Adds a scaled record into this delta and appends newly non-zero stats. Callers must pass
        /// a non-null record, because it is read without a check despite the default.
        /// </summary>
        public void AddStats(IStatRecord element1 = null, float modifier1 = 1f)
        {
            this.level += element1.Level(modifier1);
            this.secondaryLevel += element1.SecondaryLevel(modifier1);

            this.weaponDamage += element1.WeaponDamage(modifier1);
            this.armor += element1.Armor(modifier1);
            this.magicArmor += element1.MagicArmor(modifier1);
            this.armorSoak += element1.ArmorSoak(modifier1);
            this.stamina += element1.Stamina(modifier1);
            this.will += element1.Will(modifier1);
            // Uses the same ten-to-one health and mana ratio as GetDeltaFromElements, so
            // accumulated values stay consistent with a freshly built delta.
            this.health += element1.TotalStamina(modifier1) * 10;
            this.mana += element1.Will(modifier1) * 10;
            this.attackPower += element1.AttackPower(modifier1);
            this.physicalDefense += element1.PhysicalDefense(modifier1);
            this.magicDefense += element1.MagicDefense(modifier1);
            this.crit += element1.Crit(modifier1);
            this.critDamage += element1.CritDamage(modifier1);
            this.haste += element1.Haste(modifier1);
            this.evade += element1.Evade(modifier1);
            this.healing += element1.Healing(modifier1);
            this.healingRecieved += element1.HealingRecieved(modifier1);
            this.lineStrength += element1.LineStrength(modifier1);
            this.lureAttract += element1.LureAttract(modifier1);
            this.lureHold += element1.LureHold(modifier1);
            this.reelStrength += element1.ReelStrength(modifier1);

            // This scan runs over the values after the addition. The Contains check keeps each
            // stat listed at most once across repeated calls.
            foreach (Stats.StatType stat in System.Enum.GetValues(typeof(Stats.StatType)))
            {
                switch (stat)
                {
                    case Stats.StatType.Armor:
                        if (this.armor != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Attack:
                        if (this.attackPower != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Crit:
                        if (this.crit != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.CritDamage:
                        if (this.critDamage != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Damage:
                        if (this.weaponDamage != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Evade:
                        if (this.evade != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.FishLineStr:
                        if (this.lineStrength != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.FishLureAttract:
                        if (this.lureAttract != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.FishLureHold:
                        if (this.lureHold != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.FishReelStr:
                        if (this.reelStrength != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Haste:
                        if (this.haste != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Healing:
                        if (this.healing != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.HealingRecieved:
                        if (this.healingRecieved != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Health:
                        if (this.health != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.MagicArmor:
                        if (this.magicArmor != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.MagicDefense:
                        if (this.totalMagicDefense != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Mana:
                        if (this.mana != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.PhysDefense:
                        if (this.totalPhysicalDefense != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Stamina:
                        if (this.totalStamina != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Will:
                        if (this.will != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                }
            }
        }

        /// <summary>
        /// The exact inverse of AddStats for the numeric fields. nonZeroStats is still only
        /// appended to, so adding and then removing the same record leaves the list unchanged
        /// rather than restoring it.
        /// </summary>
        public void RemoveStats(IStatRecord element1 = null, float modifier1 = 1f)
        {
            this.level -= element1.Level(modifier1);
            this.secondaryLevel -= element1.SecondaryLevel(modifier1);

            this.weaponDamage -= element1.WeaponDamage(modifier1);
            this.armor -= element1.Armor(modifier1);
            this.magicArmor -= element1.MagicArmor(modifier1);
            this.armorSoak -= element1.ArmorSoak(modifier1);
            this.stamina -= element1.Stamina(modifier1);
            this.will -= element1.Will(modifier1);
            // With modifier1 scaling both records, a record of TotalStamina 4 removes 40 health.
            this.health -= element1.TotalStamina(modifier1) * 10;
            this.mana -= element1.Will(modifier1) * 10;
            this.attackPower -= element1.AttackPower(modifier1);
            this.physicalDefense -= element1.PhysicalDefense(modifier1);
            this.magicDefense -= element1.MagicDefense(modifier1);
            this.crit -= element1.Crit(modifier1);
            this.critDamage -= element1.CritDamage(modifier1);
            this.haste -= element1.Haste(modifier1);
            this.evade -= element1.Evade(modifier1);
            this.healing -= element1.Healing(modifier1);
            this.healingRecieved -= element1.HealingRecieved(modifier1);
            this.lineStrength -= element1.LineStrength(modifier1);
            this.lureAttract -= element1.LureAttract(modifier1);
            this.lureHold -= element1.LureHold(modifier1);
            this.reelStrength -= element1.ReelStrength(modifier1);

            // Checks run on the post-subtraction values. For example, armor 0 minus 3 gives -3, so
            // Armor is appended.
            foreach (Stats.StatType stat in System.Enum.GetValues(typeof(Stats.StatType)))
            {
                switch (stat)
                {
                    case Stats.StatType.Armor:
                        if (this.armor != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Attack:
                        if (this.attackPower != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Crit:
                        if (this.crit != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.CritDamage:
                        if (this.critDamage != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Damage:
                        if (this.weaponDamage != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Evade:
                        if (this.evade != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.FishLineStr:
                        if (this.lineStrength != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.FishLureAttract:
                        if (this.lureAttract != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.FishLureHold:
                        if (this.lureHold != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.FishReelStr:
                        if (this.reelStrength != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Haste:
                        if (this.haste != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Healing:
                        if (this.healing != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.HealingRecieved:
                        if (this.healingRecieved != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Health:
                        if (this.health != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.MagicArmor:
                        if (this.magicArmor != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.MagicDefense:
                        if (this.totalMagicDefense != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Mana:
                        if (this.mana != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.PhysDefense:
                        if (this.totalPhysicalDefense != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Stamina:
                        if (this.totalStamina != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                    case Stats.StatType.Will:
                        if (this.will != 0 && !nonZeroStats.Contains(stat)) nonZeroStats.Add(stat);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the signed change for one stat as an int. Unhandled stats and ReqLevel give 0.
        /// </summary>
        public int GetStatDelta(Stats.StatType stat)
        {
            switch (stat)
            {
                case Stats.StatType.Damage:
                    return weaponDamage;
                case Stats.StatType.Armor:
                    return armor;
                case Stats.StatType.MagicArmor:
                    return magicArmor;
                case Stats.StatType.Stamina:
                    // Stamina, Attack, PhysDefense and MagicDefense return the combined totals,
                    // not the base fields alone.
                    return totalStamina;
                case Stats.StatType.Will:
                    return will;
                case Stats.StatType.Attack:
                    return totalAttackPower;
                case Stats.StatType.PhysDefense:
                    return totalPhysicalDefense;
                case Stats.StatType.MagicDefense:
                    return totalMagicDefense;
                case Stats.StatType.Crit:
                    return crit;
                case Stats.StatType.CritDamage:
                    // The float stats are truncated toward zero by the cast. critDamage 1.9 gives
                    // 1, and -0.5 gives 0.
                    return (int)critDamage;
                case Stats.StatType.Haste:
                    return haste;
                case Stats.StatType.Evade:
                    return evade;
                case Stats.StatType.Healing:
                    return (int)healing;
                case Stats.StatType.HealingRecieved:
                    return (int)healingRecieved;
                // This class holds no level requirement, so ReqLevel always reads as unchanged.
                case Stats.StatType.ReqLevel:
                    return 0;
                case Stats.StatType.Health:
                    return health;
                case Stats.StatType.Mana:
                    return mana;
                case Stats.StatType.FishLineStr:
                    return lineStrength;
                case Stats.StatType.FishLureAttract:
                    return lureAttract;
                case Stats.StatType.FishLureHold:
                    return lureHold;
                case Stats.StatType.FishReelStr:
                    return reelStrength;
            }
            // Reached only for StatType values outside the cases above, such as a cast integer.
            return 0;
        }
    }
}
