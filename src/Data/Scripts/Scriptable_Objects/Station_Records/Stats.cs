/*
 * Defines the stat identifiers, the ordered subset of stats shown in displays, and the lookup from
 * a stat to its localized label. Labels are created on first request and cached in static fields,
 * so each key is built once per field unless something resets it. The Attack stat has two labels,
 * chosen by whether weapon damage is present.
 */
using UnityEngine;

namespace BC
{
	public class Stats 
	{
		/// <summary>
		/// The numeric order of these members sets the order in which StatDelta scans and lists
		/// stats.
		/// </summary>
		public enum StatType
		{
			Health, 
			Mana,

			Damage,
			Armor,
			MagicArmor,
			Stamina,
			Will,

			Attack,
			PhysDefense,
			MagicDefense,
			Crit,
			CritDamage,
			Haste,
			Evade,

			Healing,
			HealingRecieved,

			ReqLevel,

			FishLineStr,
			FishReelStr,
			FishLureAttract,
			FishLureHold,
		}

        /// <summary>
        /// Display order for stats. Health, Mana, Armor, MagicArmor, CritDamage, Healing and
        /// HealingRecieved are absent, so their index is -1.
        /// </summary>
        public static readonly StatType[] DisplayedStats = {
            // Weapon stats
            StatType.Damage,

            // Character Stats

            // Defense
            StatType.PhysDefense, StatType.MagicDefense,
            // Offense
            StatType.Attack,
            // Vitality
            StatType.Stamina, StatType.Will,

            StatType.Crit, StatType.Haste, StatType.Evade,

            // Requirements
            StatType.ReqLevel, 

            // Fishing
            StatType.FishLineStr, StatType.FishReelStr, StatType.FishLureAttract, StatType.FishLureHold, 
        };

        /// <summary>
        /// Linear search through DisplayedStats giving a stat's position. For example, Damage gives
        /// 0 and Attack gives 3.
        /// </summary>
        public static int DisplayedStatIndex(StatType stat)
        {
            for (int i = 0; i < DisplayedStats.Length; i++)
            {
                if (DisplayedStats[i] == stat) return i;
            }
            // -1 means the stat is not displayed, so callers must check before using it as an
            // array index.
            return -1;
        }

        /// <summary>
        /// Public static caches for the labels. Each stays null until GetStatLocString first asks
        /// for its stat.
        /// </summary>
        public static LocString HealthStr;
        public static LocString ManaStr;
        public static LocString DamageStr;
        public static LocString ArmorStr;
        public static LocString MagicArmorStr;
        public static LocString StaminaStr;
        public static LocString WillStr;
        public static LocString AttackStr;
        public static LocString BonusDamageStr;
        public static LocString PhysDefenseStr;
        public static LocString MagicDefenseStr;
        public static LocString CritStr;
        public static LocString CritDamageStr;
        public static LocString HasteStr;
        public static LocString EvadeStr;
        public static LocString HealingStr;
        public static LocString HealingRecievedStr;
        public static LocString ReqLevelStr;
        public static LocString LineStrStr;
        public static LocString LureAttractStr;
        public static LocString LureHoldStr;
        public static LocString ReelStr;

        /// <summary>
        /// Lazily creates and caches the localized label for a stat, so later calls return the same
        /// LocString instance.
        /// </summary>
        public static LocString GetStatLocString(StatType stat, bool hasWeaponDamage = false)
		{
			switch (stat)
			{
                case StatType.Health:
                    if (HealthStr == null) HealthStr = new LocString("Stats/health");
                    return HealthStr;
                case StatType.Mana:
                    if (ManaStr == null) ManaStr = new LocString("Stats/mana");
                    return ManaStr;
                case StatType.Damage:
                    if (DamageStr == null) DamageStr = new LocString("Stats/weaponDamage");
                    return DamageStr;
                case StatType.Armor:
                    if (ArmorStr == null) ArmorStr = new LocString("Stats/armor");
                    return ArmorStr;
                case StatType.MagicArmor:
                    if (MagicArmorStr == null) MagicArmorStr = new LocString("Stats/magicArmor");
                    return MagicArmorStr;
                case StatType.Stamina:
                    if (StaminaStr == null) StaminaStr = new LocString("Stats/stamina");
                    return StaminaStr;
                case StatType.Will:
                    if (WillStr == null) WillStr = new LocString("Stats/will");
                    return WillStr;
                case StatType.Attack:
                    // With weapon damage present, Attack is labelled as bonus damage. Both labels
                    // have their own cache.
                    if (hasWeaponDamage)
                    {
                        if (BonusDamageStr == null) BonusDamageStr = new LocString("Stats/bonusDamage");
                        return BonusDamageStr;
                    }
                    else
                    {
                        if (AttackStr == null) AttackStr = new LocString("Stats/attackPower");
                        return AttackStr;
                    }
                case StatType.PhysDefense:
                    if (PhysDefenseStr == null) PhysDefenseStr = new LocString("Stats/physicalDefense");
                    return PhysDefenseStr;
                case StatType.MagicDefense:
                    if (MagicDefenseStr == null) MagicDefenseStr = new LocString("Stats/magicDefense");
                    return MagicDefenseStr;
                case StatType.Crit:
                    if (CritStr == null) CritStr = new LocString("Stats/crit");
                    return CritStr;
                case StatType.CritDamage:
                    if (CritDamageStr == null) CritDamageStr = new LocString("Stats/critDamage");
                    return CritDamageStr;
                case StatType.Haste:
                    if (HasteStr == null) HasteStr = new LocString("Stats/haste");
                    return HasteStr;
                case StatType.Evade:
                    if (EvadeStr == null) EvadeStr = new LocString("Stats/evade");
                    return EvadeStr;
                case StatType.Healing:
                    if (HealingStr == null) HealingStr = new LocString("Stats/healing");
                    return HealingStr;
                case StatType.HealingRecieved:
                    if (HealingRecievedStr == null) HealingRecievedStr = new LocString("Stats/healingRecieved");
                    return HealingRecievedStr;
                case StatType.ReqLevel:
                    if (ReqLevelStr == null) ReqLevelStr = new LocString("Stats/requiredLevel");
                    return ReqLevelStr;
                case StatType.FishLineStr:
                    if (LineStrStr == null) LineStrStr = new LocString("Stats/fishLineStr");
                    return LineStrStr;
                case StatType.FishLureAttract:
                    if (LureAttractStr == null) LureAttractStr = new LocString("Stats/fishLureAttract");
                    return LureAttractStr;
                case StatType.FishLureHold:
                    if (LureHoldStr == null) LureHoldStr = new LocString("Stats/fishLureHold");
                    return LureHoldStr;
                case StatType.FishReelStr:
                    if (ReelStr == null) ReelStr = new LocString("Stats/fishReelStr");
                    return ReelStr;
            }
            // Every declared StatType has a case, so null comes back only for values outside the
            // enum.
            return null;
		}
	}
}
