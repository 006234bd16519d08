/*
 * Declares the read contract for an item's stats. Every getter takes a float modifier and returns
 * an int or float result, covering combat stats and fishing stats. GetBuffs compares this record
 * with another record.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
    public interface IStatRecord
    {
        float       Level(float mod);
        float       SecondaryLevel(float mod);
        int         TotalAttackPower(float mod);
        int         TotalStamina(float mod);
        int         TotalPhysicalDefense(float mod);
        int         TotalMagicalDefense(float mod);

        int         WeaponDamage(float mod);
        int         Armor(float mod);
        int         MagicArmor(float mod);
        int         ArmorSoak(float mod);
        int         Stamina(float mod);
        int         Will(float mod);
        int         AttackPower(float mod);
        int         PhysicalDefense(float mod);
        int         MagicDefense(float mod);
        int         Haste(float mod);
        int         Evade(float mod);
        int         Crit(float mod);
        float       CritDamage(float mod);
        float       Healing(float mod);
        float       HealingRecieved(float mod);
        int         LineStrength(float mod);
        int         LureAttract(float mod);
        int         LureHold(float mod);
        int         ReelStrength(float mod);

        /// <summary>
        /// The three lists are out parameters, so every implementation must assign all of them
        /// before returning, as C# requires. compare is the other record the buff names are
        /// measured against.
        /// </summary>
        void        GetBuffs(out List<string> addedBuffs, out List<string> removedBuffs, out List<string> keptBuffs, IStatRecord compare);
    }
}
