/*
 * Holds the loaded data for one kind of enchantment and turns it into stats, descriptions and buff
 * lists for a given power level. After loading, OnCreationComplete builds the localized strings,
 * takes references on the icons and clamps the main stat fields to zero or more. Each scaled stat
 * multiplies its base field by (1 + enchantLevelStatGrowthRate) raised to the power of level minus
 * one, then rounds up, so level 1 uses the raw field. CalculateDescription uses the same
 * multiplier to fill in expressions in the flavor text, and GetBuffs sorts buffs against an item
 * record's buffs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BC
{
    public class EnchantmentRecord : BaseRecord<EnchantmentRecord>, IStatRecord
    {
        public enum EEnchantmentType
        {
            WeaponEnchantment,
            ArmorEnchantment,
            Failure,
        }

        /// <summary>
        /// Both stay null until OnCreationComplete replaces them with CreateLocString results.
        /// </summary>
        public LocString name = null;
        public LocString flavorText = null;

        public EEnchantmentType type = EEnchantmentType.WeaponEnchantment;

        /// <summary>
        /// Starting base level for new EnchantmentInstance objects, and what Level returns when it
        /// is given a negative level.
        /// </summary>
        public float minPowerLevel = 0;

        public ResourceRef<Sprite> icon;
        public ResourceRef<Sprite> outlineIcon;

        public float weaponDamage = 0;
        public float armorSoak = 0;
        // increase physicalDef
        public float armor = 0;
        // increase magicDef
        public float magicArmor = 0;
        public float staminaMod = 0;
        public float willMod = 0;
        public float attackPowerMod = 0;
        public float magicPowerMod = 0;
        public float physicalDefenseMod = 0;
        public float magicDefenseMod = 0;
        public float critMod = 0;
        public float critDamagePercentMod = 0;
        public float hasteMod = 0;
        public float evadeMod = 0;
        public float healingPercentMod = 0;
        public float healingReceivedPercentMod = 0;
        /// <summary>
        /// Read only as the param1 and param2 variables in description expressions, not by any stat
        /// method.
        /// </summary>
        public float param1 = 0;
        public float param2 = 0;

        /// <summary>
        /// Compared by GetBuffs against an item record's buffs; a duplicate entry here appears more
        /// than once in the output lists.
        /// </summary>
        public List<CombatBuffRecord> buffs = new List<CombatBuffRecord>();

        /// <summary>
        /// Failure, and any other type, maps to ItemFilter.None.
        /// </summary>
        static public ItemFilter GetFilterCategoryForType(EEnchantmentType type)
        {
            switch (type)
            {
                case EEnchantmentType.ArmorEnchantment:
                    return ItemFilter.Armor;
                case EEnchantmentType.WeaponEnchantment:
                    return ItemFilter.Weapon;
            }

            return ItemFilter.None;
        }

        public override void OnCreationComplete()
        {
            name = CreateLocString("name");
            flavorText = CreateLocString("flavorText");

            if (icon != null)
                icon.AddRef();
            if (outlineIcon != null)
                outlineIcon.AddRef();

            // Negative values in these ten fields become 0. Crit, crit damage, haste, evade, the
            // two healing percents and the params are not clamped and keep any negative value.
            if (weaponDamage < 0)
                weaponDamage = 0;
            if (armorSoak < 0)
                armorSoak = 0;
            if (armor < 0)
                armor = 0;
            if (magicArmor < 0)
                magicArmor = 0;
            if (staminaMod < 0)
                staminaMod = 0;
            if (willMod < 0)
                willMod = 0;
            if (attackPowerMod < 0)
                attackPowerMod = 0;
            if (magicPowerMod < 0)
                magicPowerMod = 0;
            if (physicalDefenseMod < 0)
                physicalDefenseMod = 0;
            if (magicDefenseMod < 0)
                magicDefenseMod = 0;
        }

        public override IEnumerable<ResourceRefBase> GetReferencedResources()
        {
            yield return icon;
            yield return outlineIcon;
        }

        /// <summary>
        /// Rewrites the flavor text in two passes. Each [expr] becomes its value rounded to a whole
        /// number, and each {expr} becomes its value with one decimal. Expressions can use param1,
        /// param2 and sourceLevelMultiplier, the same growth factor the stat methods use. With
        /// param1 4 and a multiplier of 1.21, [param1*sourceLevelMultiplier] evaluates to 4.84 and
        /// is written as 5.
        /// </summary>
        public string CalculateDescription(float enchantPowerLevel)
        {
            string text = flavorText;

            // replace strings enclosed in [] with result of calculation of expression between the brackets
            Regex regX = new Regex(@"\[(.+?)\]");

            // Each pass searches again from the start of the rewritten text, so it ends only once
            // no bracket pair is left.
            while (true)
            {
                Match matchResults = regX.Match(text);
                if (!matchResults.Success)
                    break;

                string expressionString = matchResults.Groups[1].Value;
                Expression expr = new Expression(expressionString);

                expr.variables["param1"] = param1;
                expr.variables["param2"] = param2;
                expr.variables["sourceLevelMultiplier"] = Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, enchantPowerLevel - 1);

                float result = expr.Evaluate();

                // Rounds, then lifts anything under 1 up to 1, so a result of 0.3 or a negative
                // one still shows as 1.
                result = Mathf.Max(1, Mathf.Round(result));

                // Group 1 starts one character after the opening bracket, so Index - 1 cuts the
                // text just before it. The post part starts one character past the group's end,
                // which skips the closing bracket.
                string preStr = text.Substring(0, matchResults.Groups[1].Index - 1);
                string postStr = text.Substring(matchResults.Groups[1].Index + 1 + matchResults.Groups[1].Length);

                text = string.Format("{0}{1:0}{2}", preStr, result, postStr);
            }

            // replace strings enclosed in {} with result of calculation of expression between the braces
            regX = new Regex(@"\{(.+?)\}");

            while (true)
            {
                Match matchResults = regX.Match(text);
                if (!matchResults.Success)
                    break;

                string expressionString = matchResults.Groups[1].Value;
                Expression expr = new Expression(expressionString);

                expr.variables["param1"] = param1;
                expr.variables["param2"] = param2;
                expr.variables["sourceLevelMultiplier"] = Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, enchantPowerLevel - 1);

                float result = expr.Evaluate();

                // Same cut as in the bracket pass, but here there is no rounding or lower bound,
                // and the value is printed with one decimal, so 2.46 shows as 2.5.
                string preStr = text.Substring(0, matchResults.Groups[1].Index - 1);
                string postStr = text.Substring(matchResults.Groups[1].Index + 1 + matchResults.Groups[1].Length);

                text = string.Format("{0}{1:0.0}{2}", preStr, result, postStr);
            }

            return text;
        }

        /// <summary>
        /// A non-negative level passes through unchanged, while the default -1, or any other
        /// negative value, falls back to minPowerLevel.
        /// </summary>
        public float Level(float level = -1)
        {
            if (level >= 0)
                return level;
            return minPowerLevel;
        }

        public float SecondaryLevel(float level)
        {
            return 0;
        }

        /// <summary>
        /// Each total adds two stats that were already scaled and rounded up separately, so the sum
        /// can be larger than rounding the combined value once.
        /// </summary>
        public int TotalAttackPower(float level)
        {
            return AttackPower(level) + WeaponDamage(level);
        }

        public int TotalStamina(float level)
        {
            return Stamina(level) + ArmorSoak(level);
        }

        public int TotalPhysicalDefense(float level)
        {
            return PhysicalDefense(level) + Armor(level);
        }

        public int TotalMagicalDefense(float level)
        {
            return MagicDefense(level) + MagicArmor(level);
        }

        /// <summary>
        /// With a growth rate of 0.1, weaponDamage 10 at level 3 gives 10 * 1.1^2 = 12.1, which
        /// rounds up to 13. At level 1 the multiplier is 1, so the result is 10.
        /// </summary>
        public int WeaponDamage(float level)
        {
            return Mathf.CeilToInt(weaponDamage * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public int Armor(float level)
        {
            return Mathf.CeilToInt(armor * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public int MagicArmor(float level)
        {
            return Mathf.CeilToInt(magicArmor * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public int ArmorSoak(float level)
        {
            return Mathf.CeilToInt(armorSoak * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public int Stamina(float level)
        {
            return Mathf.CeilToInt(staminaMod * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public int Will(float level)
        {
            return Mathf.CeilToInt(willMod * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public int AttackPower(float level)
        {
            return Mathf.CeilToInt(attackPowerMod * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public int PhysicalDefense(float level)
        {
            return Mathf.CeilToInt(physicalDefenseMod * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public int MagicDefense(float level)
        {
            return Mathf.CeilToInt(magicDefenseMod * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public int Haste(float level)
        {
            return Mathf.CeilToInt(hasteMod * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public int Evade(float level)
        {
            return Mathf.CeilToInt(evadeMod * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public int Crit(float level)
        {
            return Mathf.CeilToInt(critMod * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        /// <summary>
        /// Although these percentage stats are typed float, CeilToInt still rounds them up to whole
        /// numbers.
        /// </summary>
        public float CritDamage(float level)
        {
            return Mathf.CeilToInt(critDamagePercentMod * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public float Healing(float level)
        {
            return Mathf.CeilToInt(healingPercentMod * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        public float HealingRecieved(float level)
        {
            return Mathf.CeilToInt(healingReceivedPercentMod * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.enchantLevelStatGrowthRate, level - 1));
        }

        /// <summary>
        /// Enchantments contribute nothing to fishing stats, and the level is ignored.
        /// </summary>
        public int LineStrength(float level)
        {
            return 0;
        }

        public int LureAttract(float level)
        {
            return 0;
        }

        public int LureHold(float level)
        {
            return 0;
        }

        public int ReelStrength(float level)
        {
            return 0;
        }

        /// <summary>
        /// When compare is an ItemRecord, each of this record's buffs found in the item's list is
        /// kept and the rest are added; item buffs missing here are reported as removed. For
        /// example, {A, B} compared against an item with {B, C} gives added A, kept B and removed
        /// C. For null or any other IStatRecord, every buff here is reported as kept.
        /// </summary>
        public void GetBuffs(out List<string> addedBuffs, out List<string> removedBuffs, out List<string> keptBuffs, IStatRecord compare)
        {
            addedBuffs = new List<string>();
            removedBuffs = new List<string>();
            keptBuffs = new List<string>();

            ItemRecord compareItem = compare as ItemRecord;
            if (compareItem != null)
            {
                foreach (CombatBuffRecord buff in buffs)
                {
                    if (compareItem.buffs.Contains(buff))
                        keptBuffs.Add(buff.name);
                    else
                        addedBuffs.Add(buff.name);
                }

                foreach (CombatBuffRecord buff in compareItem.buffs)
                {
                    if (!buffs.Contains(buff))
                        removedBuffs.Add(buff.name);
                }
            }
            else
            {
                foreach (CombatBuffRecord buff in buffs)
                {
                    keptBuffs.Add(buff.name);
                }
            }
        }

    }
}
