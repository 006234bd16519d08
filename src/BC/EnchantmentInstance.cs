/*
 * Binds one enchantment record to a concrete power level and rarity, and answers every stat query
 * by handing the record an effective level. That level is the stored base level, seeded from the
 * record's minimum, plus a per-rarity bonus read from GlobalVars, so changing either one changes
 * all stats and the description at once. Level arguments passed in by callers are ignored, and the
 * instance's own effective level is used instead. Buff comparisons and stat deltas are taken
 * against another item or enchantment through the shared IStatRecord shape.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC
{
    public class EnchantmentInstance : IStatRecord
    {
        private EnchantmentRecord m_record;
        /// <summary>
        /// Base level before the rarity bonus. enchantPowerLevel adds the bonus on each read, so
        /// only this raw value is stored.
        /// </summary>
        private float m_enchantPowerLevel = 0;
        /// <summary>
        /// Starts at the enum's zero value until the rarity property is set.
        /// </summary>
        private ItemRarity m_rarity = 0;

        public EnchantmentInstance(EnchantmentRecord r)
        {
            m_record = r;
            // A fresh instance sits at the record's minimum power level until
            // baseEnchantPowerLevel is set.
            m_enchantPowerLevel = r.minPowerLevel;
        }

        public EnchantmentRecord record
        {
            get
            {
                return m_record;
            }
        }

        public ItemRarity rarity
        {
            get { return m_rarity; }
            set { m_rarity = value; }
        }

        public float enchantPowerLevel
        {
            get
            {
                // Computed on every read. With base 3 and a rarity modifier of 2 the result is 5,
                // and that 5 is what every stat method below passes to the record.
                return m_enchantPowerLevel + GetRarityLevelModifier(m_rarity);
            }
        }

        public float baseEnchantPowerLevel
        {
            get
            {
                return m_enchantPowerLevel;
            }

            set
            {
                m_enchantPowerLevel = value;
            }
        }

        ~EnchantmentInstance()
        {
        }

        /// <summary>
        /// Any rarity outside Rarity0 to Rarity4 gets no bonus. The five values are read from
        /// GlobalVars at call time, so changing them there affects existing instances on their next
        /// read.
        /// </summary>
        public static float GetRarityLevelModifier(ItemRarity rarity)
        {
            switch (rarity)
            {
                case ItemRarity.Rarity0:
                    return Singleton<GlobalVars>.Instance.enchantRarityLevelModifier0;
                case ItemRarity.Rarity1:
                    return Singleton<GlobalVars>.Instance.enchantRarityLevelModifier1;
                case ItemRarity.Rarity2:
                    return Singleton<GlobalVars>.Instance.enchantRarityLevelModifier2;
                case ItemRarity.Rarity3:
                    return Singleton<GlobalVars>.Instance.enchantRarityLevelModifier3;
                case ItemRarity.Rarity4:
                    return Singleton<GlobalVars>.Instance.enchantRarityLevelModifier4;
                default:
                    return 0;
            }
        }

        public string CalculateDescription()
        {
            string text = record.CalculateDescription(enchantPowerLevel);

            return text;
        }

        public Color GetRarityLevelColor()
        {
            return BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(rarity);
        }

        /// <summary>
        /// The parameter only matches the IStatRecord signature and is ignored, as in the stat
        /// methods below; the record always receives the effective level.
        /// </summary>
        public float Level(float notApplicable = 0)
        {
            return record.Level(enchantPowerLevel);
        }

        /// <summary>
        /// Enchantments have no secondary level, so this is always zero.
        /// </summary>
        public float SecondaryLevel(float notApplicable = 0)
        {
            return 0;
        }

        public int TotalAttackPower(float notApplicable = 0)
        {
            return record.TotalAttackPower(enchantPowerLevel);
        }

        public int TotalStamina(float notApplicable = 0)
        {
            return record.TotalStamina(enchantPowerLevel);
        }

        public int TotalPhysicalDefense(float notApplicable = 0)
        {
            return record.TotalPhysicalDefense(enchantPowerLevel);
        }

        public int TotalMagicalDefense(float notApplicable = 0)
        {
            return record.TotalMagicalDefense(enchantPowerLevel);
        }

        public int WeaponDamage(float notApplicable = 0)
        {
            return record.WeaponDamage(enchantPowerLevel);
        }

        public int Armor(float notApplicable = 0)
        {
            return record.Armor(enchantPowerLevel);
        }

        public int MagicArmor(float notApplicable = 0)
        {
            return record.MagicArmor(enchantPowerLevel);
        }

        public int ArmorSoak(float notApplicable = 0)
        {
            return record.ArmorSoak(enchantPowerLevel);
        }

        public int Stamina(float notApplicable = 0)
        {
            return record.Stamina(enchantPowerLevel);
        }

        public int Will(float notApplicable = 0)
        {
            return record.Will(enchantPowerLevel);
        }

        public int AttackPower(float notApplicable = 0)
        {
            return record.AttackPower(enchantPowerLevel);
        }

        public int PhysicalDefense(float notApplicable = 0)
        {
            return record.PhysicalDefense(enchantPowerLevel);
        }

        public int MagicDefense(float notApplicable = 0)
        {
            return record.MagicDefense(enchantPowerLevel);
        }

        public int Haste(float notApplicable = 0)
        {
            return record.Haste(enchantPowerLevel);
        }

        public int Evade(float notApplicable = 0)
        {
            return record.Evade(enchantPowerLevel);
        }

        public int Crit(float notApplicable = 0)
        {
            return record.Crit(enchantPowerLevel);
        }

        public float CritDamage(float notApplicable = 0)
        {
            return record.CritDamage(enchantPowerLevel);
        }

        public float Healing(float notApplicable = 0)
        {
            return record.Healing(enchantPowerLevel);
        }

        public float HealingRecieved(float notApplicable = 0)
        {
            return record.HealingRecieved(enchantPowerLevel);
        }

        /// <summary>
        /// These four take a named level argument, but it is ignored as well; the record returns
        /// zero for these fishing stats whatever level it is given.
        /// </summary>
        public int LineStrength(float level)
        {
            return record.LineStrength(enchantPowerLevel);
        }

        public int LureAttract(float level)
        {
            return record.LureAttract(enchantPowerLevel);
        }

        public int LureHold(float level)
        {
            return record.LureHold(enchantPowerLevel);
        }

        public int ReelStrength(float level)
        {
            return record.ReelStrength(enchantPowerLevel);
        }

        /// <summary>
        /// Only an ItemInstance is unwrapped to its record for the comparison. Any other
        /// IStatRecord, including another enchantment, is treated like null, which makes the record
        /// report all of its buffs as kept.
        /// </summary>
        public void GetBuffs(out List<string> addedBuffs, out List<string> removedBuffs, out List<string> keptBuffs, IStatRecord compare)
        {
            ItemInstance compareItem = compare as ItemInstance;
            if (compareItem != null)
                record.GetBuffs(out addedBuffs, out removedBuffs, out keptBuffs, compareItem.record);
            else
                record.GetBuffs(out addedBuffs, out removedBuffs, out keptBuffs, null);
        }

        /// <summary>
        /// The two branches pass different numeric arguments: 0 for both when a current enchantment
        /// exists, and 1 for both when this enchantment is compared against nothing.
        /// </summary>
        public StatDelta GetDeltaFromEnchant(EnchantmentInstance currentEnchantInstance)
        {
            if (currentEnchantInstance != null)
                return StatDelta.GetDeltaFromElements(this, 0, currentEnchantInstance, 0);
            else
                return StatDelta.GetDeltaFromElements(this, 1, null, 1);
        }
    }
}
