using System.Collections.Generic;
using BC;
using UnityEngine;

/// <summary>
/// A buff or debuff that abilities, items, perks, food and the dungeon attach to fighters (see CombatBuffInstance).
/// Stat modifiers are expressions evaluated by the instance (variables param1, param2, AP, MP, sourceLevel...);
/// trigger01..trigger04 are the snippets run when the buff procs. Loaded from records|CombatBuffRecords.
/// </summary>
public class CombatBuffRecord : BaseRecord<CombatBuffRecord>
{
    /// What makes the buff proc (procType) or what its duration counts (durationType).
    public enum ProcOrDurationType
    {
        None,                   ///< Never procs / never ticks (lasts until removed)
        Turns,
        Actions,
        Attacks,
        Casts,
        CastCompletes,
        ArcaneCastCompletes,
        Heals,
        DoHits,
        DoCrits,
        GotHits,
        GotCrits,
        AbilityGotHits,
        Evades,
        Defends,
        MagicDefends,
        Kills,
        Deaths,
        AllyDeaths,
        RedManaUsed,
        DamageShieldRemoved,
        AtMaxStacks,
        AnimTrigger,
        BattleStarts,
        BattleEnds,
        Expires
    }

    /// Who a trigger snippet acts on (its "target" argument).
    public enum BuffTriggerTarget
    {
        Attached,
        AttachedPlusAllies,
        AttachedOnlyAllies,
        AttachedOnlyEnemies,
        AttachedOnlyRandomAlly,
        AttachedLowestHealthAlly,
        AttachedMostDamagedAlly,
        Source,
        SourcePlusAllies,
        SourceOnlyAllies,
        DamageSource,
        DamageSourcePlusAllies,
        DamageTarget,
        DamageTargetPlusAllies,
        Attacker,
        Killer
    }

    public enum BuffOrDebuff
    {
        Buff,
        Debuff
    }

    public LocString name;
    public LocString description;
    public Sprite icon;
    public BuffOrDebuff buffOrDebuff;

    public CombatEffectRecord combatEffect;         ///< Looping effect shown on the fighter while the buff is active in combat
    public CombatCalloutRecord applyCallout;        ///< Callout shown when the buff becomes active in combat
    public bool stealthShader;                      ///< The fighter is drawn stealthed while the buff lasts
    public int deathAnimVariant;                    ///< Death animation variant to play when the fighter dies with this buff (0 = unchanged)

    // Duration and stacking
    public ProcOrDurationType durationType;
    public int duration;                            ///< Number of durationType events the buff lasts (0 = no limit)
    public float dungeonDuration;                   ///< Seconds the buff lasts in the dungeon (0 = no limit)
    public int maxStackSize = 1;
    public bool ignoreDups;                         ///< Casting it again while attached does nothing
    public bool isFood;                             ///< Only one food buff at a time
    public bool dispellable;

    // Activity and removal
    public float activeWhenHealthPercentMin;        ///< With Max: the buff is only active while health percent is in [Min, Max]
    public float activeWhenHealthPercentMax;
    public float expiresWhenHealthPercentBelow;
    public bool removeOnSourceDeath;
    public bool removeOnTargetDeath;
    public bool removeOnDamageTaken;
    public bool removeAfterCombat;
    public bool removeOutsideDungeon;
    public float autoResHealthPercent;              ///< Revives the fighter with this percent of health when it dies

    // Procs
    public ProcOrDurationType procType;
    public float procPercentChance;
    public bool recalculateModifiersOnProc;
    public CodeSnippet trigger01;
    public CodeSnippet trigger02;
    public CodeSnippet trigger03;
    public CodeSnippet trigger04;

    // Stat modifiers (expressions)
    public Expression attackPowerMod;
    public Expression magicPowerMod;
    public Expression baseEvadeMod;
    public Expression baseCritMod;
    public Expression baseHasteMod;
    public Expression evadeMod;
    public Expression critMod;
    public Expression hasteMod;
    public Expression critDamagePercentMod;
    public Expression critDamageTakenPercentMod;
    public Expression tauntMod;
    public Expression physicalDamageTakenMultiplier;
    public Expression magicDamageTakenMultiplier;
    public Expression physicalDefenseMod;
    public Expression magicDefenseMod;
    public Expression healingPercentMod;
    public Expression healingReceivedPercentMod;
    public Expression damageShieldPercentMod;
    public Expression hotPercentMod;
    public Expression overchargeCarryoverMod;
    public Expression staminaMod;
    public Expression willMod;
    public Expression goldDropRatePercentMod;
    public Expression xpRatePercentMod;

    // Stat modifiers (plain values)
    public float stealthSpeedPercentMod;
    public float bleedDamagePercentMod;
    public float elementalDamagePercentMod;
    public float manaToAPRatioMod;
    public float armorToAPRatioMod;
    public float staminaToAPRatioMod;
    public float bonusAPWhileDamageShieldMod;
    public int dungeonSkillMasteryMod;
    public int dungeonSkillExpertMod;

    public bool makeUntargetable;
    public bool makeUnkillable;
    public bool makeStunImmune;
    public bool splitDamageWithAllies;

    /// Arguments of the trigger snippets that name a CombatEffectRecord (as CombatBuffInstance reads them).
    static readonly string[] s_triggerEffectArgs = new string[] { "targetEffect", "impactEffect", "absorbEffect" };

    public override void OnCreationComplete()
    {
        name = CreateLocString("name");
        description = CreateLocString("description");

        if (maxStackSize <= 0)
        {
            maxStackSize = 1;
        }
    }

    /// <summary>
    /// The combat resources (effect prefabs) this buff may spawn: its own looping effect, the effects its triggers
    /// play, and those of the buffs its triggers apply.
    /// </summary>
    public IEnumerable<ResourceRefBase> GetReferencedCombatResources()
    {
        List<CombatEffectRecord> effects = new List<CombatEffectRecord>();
        CollectCombatEffects(effects, new HashSet<CombatBuffRecord>());

        foreach (CombatEffectRecord cer in effects)
        {
            foreach (ResourceRefBase rr in cer.GetReferencedCombatResources())
            {
                yield return rr;
            }
        }
    }

    void CollectCombatEffects(List<CombatEffectRecord> effects, HashSet<CombatBuffRecord> visited)
    {
        if (!visited.Add(this))
        {
            return;
        }

        if (combatEffect != null && !effects.Contains(combatEffect))
        {
            effects.Add(combatEffect);
        }

        foreach (CodeSnippet trigger in new CodeSnippet[] { trigger01, trigger02, trigger03, trigger04 })
        {
            if (trigger == null || trigger.IsEmpty)
            {
                continue;
            }

            foreach (string argName in s_triggerEffectArgs)
            {
                CombatEffectRecord cer = trigger.GetRecordArg<CombatEffectRecord>(argName, false);
                if (cer != null && !effects.Contains(cer))
                {
                    effects.Add(cer);
                }
            }

            if (trigger.functionName == "applyBuff")
            {
                CombatBuffRecord appliedBuff = trigger.GetRecordArg<CombatBuffRecord>("buff", false);
                if (appliedBuff != null)
                {
                    appliedBuff.CollectCombatEffects(effects, visited);
                }
            }
        }
    }
}
