/*
 * Collects the fighters a dungeon buff should hit, then evaluates its two parameter expressions
 * once and casts the buff on each collected target. Call AssignTargets before ApplyBuff, because
 * ApplyBuff only walks the targets list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
    public class BuffInfo
    {
        public CombatBuffRecord buffRecord { get; set; }
        public FighterStats source { get; set; }
        public int sourceLevel { get; set; }
        public string paramOne { get; set; }
        public string paramTwo { get; set; }

        /// <summary>
        /// AssignTargets appends to this list and never clears it, so calling it twice adds the
        /// same fighters twice.
        /// </summary>
        public List<FighterStats> targets = new List<FighterStats>();

        public void AssignTargets(ECombatEffectTargetType targetType, ICombatBuffObject buffableObj)
        {
            if (buffableObj == null)
            {
                return;
            }

            // Target types other than Self and Party add nothing, so ApplyBuff then has no one to
            // cast on.
            switch (targetType)
            {
                case ECombatEffectTargetType.Self:
                    targets.Add(buffableObj.GetLeadFighter());
                    break;
                case ECombatEffectTargetType.Party:
                    foreach (FighterStats ally in buffableObj.GetAllFighters())
                    {
                        targets.Add(ally);
                    }
                    break;
            }
        }

        public void ApplyBuff()
        {
            Expression param1 = new Expression(paramOne);
            Expression param2 = new Expression(paramTwo);

            // Only a buff with a source gets an "AP" variable for its expressions to use.
            if (source != null)
            {
                param1.variables.Add("AP", source.attackPower);
                param2.variables.Add("AP", source.attackPower);
            }

            float paramVal1 = param1.Evaluate();
            float paramVal2 = param2.Evaluate();

            foreach (FighterStats target in targets)
            {
                if (source != null)
                {
                    // The level is clamped to at least 1, so a sourceLevel of 0 casts at level 1.
                    // With no source, the target casts the buff on itself.
                    source.CastBuff(target, buffRecord, paramVal1, paramVal2, Mathf.Max(1, sourceLevel), CombatBuffInstance.Cause.Dungeon);
                }
                else
                {
                    target.CastBuff(target, buffRecord, paramVal1, paramVal2, Mathf.Max(1, sourceLevel), CombatBuffInstance.Cause.Dungeon);
                }

                target.PurgeDeadBuffs();
            }
        }
    }
}
