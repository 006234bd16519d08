/*
 * Runs one fighter's use of an ability or consumable in combat. It pays the costs, applies the
 * ability record's scripted CodeSnippet triggers to the fighter's current next-target list, and
 * builds the description text shown to the player. A cast begins with OnCastBegin zeroing the
 * per-cast counters. ConsumeCosts then records how much of each mana pool was spent, PerformAction
 * starts the cooldown, and the numbered OnAbilityTrigger and OnSelectTarget entry points each run
 * one record snippet through ExecuteAbilityTrigger. That method binds the fighter's stats and
 * per-cast counters as snippet variables, dispatches on the snippet's function name, drops missed
 * or immune targets, and recurses into chained snippets that GetTriggerByName finds by field name.
 * A static depth counter shared by every instance bounds that recursion, and CastComplete clears
 * the casting counters afterward.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using BC;

/// <summary>
/// Pairs one CombatFighter with one AbilityRecord and, for consumables, the ItemInstance being
/// used. It holds the cooldown and the counters that one cast accumulates, and exposes those
/// counters to the record's scripts.
/// </summary>
public class AbilityInstance
{
    /// <summary>
    /// The cooldown starts at zero, so a new instance can be cast at once. The consumable stays
    /// null for ordinary abilities, and every consumable-specific branch below keys off that null
    /// check.
    /// </summary>
    public AbilityInstance(CombatFighter cf, AbilityRecord ar, ItemInstance consumable = null)
    {
        fighter = cf;
        record = ar;
        cooldownTimeLeft = 0;

        // Used for consumables
        consumableItem = consumable; 
    }

    // --------------- BEHAVIOR ------------- //

    public void OnCastBegin()
    {
        // Zeroing these at cast start makes the damage, mana, overheal and dispel values that
        // snippets read cover only the current cast. ConsumeCosts has to run after this, or the
        // mana it records would be wiped before any trigger reads it.
        fighter.stats.damageDealtWhileCasting = 0;
        fighter.stats.damageTakenWhileCasting = 0;

        redManaUsedCasting = 0;
        blueManaUsedCasting = 0;

        overhealAmount = 0;

        dispelledCount = 0;
    }

    /// <summary>
    /// Static, so one counter is shared by every AbilityInstance. Chained snippets from different
    /// abilities that run inside one call stack all add to the same depth, which
    /// ExecuteAbilityTrigger checks against 30.
    /// </summary>
    static int executeChainDepth = 0;


    public void ConsumeCosts()
    {
        // Both pools are sampled before and after ConsumeMana, so the per-pool spend comes from
        // the fighter's actual mana change rather than from the requested cost.
        float blueManaBefore = fighter.stats.blueMana;
        float redManaBefore = fighter.stats.redMana;

        // MANA ///////////////
        if (record.consumesAllRedManaUpTo > 0)
        {
            // A drain-style ability takes all the red mana it can up to its cap, but never
            // requests less than the base energyCost. Example: red mana 30, cap 50 and energyCost
            // 10 give min 30, then max 30. Red mana 5 with the same record gives min 5, then max
            // 10, so 10 is requested.
            float manaConsumption = Mathf.Min(fighter.stats.redMana, record.consumesAllRedManaUpTo);
            float allRedManaCost = Mathf.Max(manaConsumption, record.energyCost);

            fighter.stats.ConsumeMana(allRedManaCost, true);
        }
        else
        {
            // The ordinary path requests exactly energyCost. The before-and-after comparison below
            // picks up whichever pools ConsumeMana actually draws from.
            fighter.stats.ConsumeMana(record.energyCost, true);
        }

        // Clamped at zero, so a pool that ConsumeMana leaves unchanged or raises records no spend.
        // These two values feed the redManaUsedCasting, blueManaUsedCasting and manaUsedCasting
        // snippet variables.
        redManaUsedCasting = Mathf.Max(0, redManaBefore - fighter.stats.redMana);
        blueManaUsedCasting = Mathf.Max(0, blueManaBefore - fighter.stats.blueMana);

        // The limit cost is subtracted here with no floor and no check against the current limit.
        fighter.stats.limit -= record.limitCost;

        // The item is spent at payment time, before any trigger snippet of the cast runs.
        if (consumableItem != null)
        {
            // Reduce quantity by 1
            consumableItem.Consume();
        }


        // The heroFighterInfo event carries the caster id and ability id in every case. Mana keys
        // appear only for pools where something was spent, so a missing key means nothing came
        // from that pool.
        GenericContainer e = new GenericContainer();
        e.Set("id", fighter.record.id);
        e.Set("abilityUsed", record.id);
        if (redManaUsedCasting > 0) e.Set("redManaSpent", redManaUsedCasting);
        if (blueManaUsedCasting > 0) e.Set("blueManaSpent", blueManaUsedCasting);
        Singleton<SimpleEventSystem>.Instance.NotifyEvent("heroFighterInfo", e);
    }

    public void PerformAction()
    {
        // Takes the next initiative buff from the BattleManager at the moment of acting. It stays
        // in the private property until CastComplete clears it.
        initiativeBuff = BattleManager.Instance.GetNextInitiativeBuff();

        // A Heal-type initiative buff adds its param straight onto health without going through
        // GotHealed. Healing modifiers, crits and overheal tracking therefore do not touch it.
        if (initiativeBuff != null && initiativeBuff.info.type == InitiativeBuffInfo.Type.Heal)
        {
            fighter.stats.health += initiativeBuff.info.param;
        }

        // The cooldown restarts at its full length when the action is performed. A negative
        // cooldownTime is clamped to 0, which leaves the ability ready at once.
        cooldownTimeLeft = Mathf.Max(0, record.cooldownTime);
    }

    /// <summary>
    /// Each numbered entry point runs the matching CodeSnippet field of the record. An unset field
    /// reaches ExecuteAbilityTrigger as null and only goes through the depth bookkeeping.
    /// </summary>
    public void OnAbilityTrigger01() { ExecuteAbilityTrigger(record.abilityTrigger01); }

    public void OnAbilityTrigger02() { ExecuteAbilityTrigger(record.abilityTrigger02); }

    public void OnAbilityTrigger03() { ExecuteAbilityTrigger(record.abilityTrigger03); }

    public void OnAbilityTrigger04() { ExecuteAbilityTrigger(record.abilityTrigger04); }

    public void OnAbilityTrigger05() { ExecuteAbilityTrigger(record.abilityTrigger05); }

    public void OnAbilityTrigger06() { ExecuteAbilityTrigger(record.abilityTrigger06); }

    public void OnAbilityTrigger07() { ExecuteAbilityTrigger(record.abilityTrigger07); }

    public void OnAbilityTrigger08() { ExecuteAbilityTrigger(record.abilityTrigger08); }

    public void OnAbilityTrigger09() { ExecuteAbilityTrigger(record.abilityTrigger09); }

    public void OnAbilityTrigger10() { ExecuteAbilityTrigger(record.abilityTrigger10); }

    public void OnAbilityTrigger11() { ExecuteAbilityTrigger(record.abilityTrigger11); }

    public void OnAbilityTrigger12() { ExecuteAbilityTrigger(record.abilityTrigger12); }

    public void OnAbilityTrigger13() { ExecuteAbilityTrigger(record.abilityTrigger13); }

    public void OnAbilityTrigger14() { ExecuteAbilityTrigger(record.abilityTrigger14); }

    public void OnAbilityTrigger15() { ExecuteAbilityTrigger(record.abilityTrigger15); }

    public void OnAbilityTrigger16() { ExecuteAbilityTrigger(record.abilityTrigger16); }

    /// <summary>
    /// The select-target entry points use the same executor as the triggers. A snippet with the
    /// "select" function applies no effect and only retargets the fighter through its target
    /// argument.
    /// </summary>
    public void OnSelectTarget01()
    {
        ExecuteAbilityTrigger(record.selectTarget01);
    }

    public void OnSelectTarget02()
    {
        ExecuteAbilityTrigger(record.selectTarget02);
    }


    /// <summary>
    /// Resolves one snippet against the caster's next targets, then follows its chains recursively.
    /// Argument values are read after Evaluate, with the fighter's stats and this cast's counters
    /// bound as variables. Any exception raised while reading arguments or applying the effect is
    /// caught and reported through FatalError.Halt, together with the script source; this includes
    /// unknown functions and missing records. Targets that missed, evaded or were stun-immune are
    /// dropped from the next-target list before the chains run.
    /// </summary>
    public void ExecuteAbilityTrigger(CodeSnippet abilityTrigger)
    {
        // Incremented before the null check so that both exits below can pair it with a decrement.
        // More than 30 nested executions is treated as a runaway chain, for example a snippet
        // whose chain names itself.
        executeChainDepth++;
        if (executeChainDepth > 30)
            BC.FatalError.Halt(String.Format("Infinite CodeSnippet chain in AbilityRecord with id {0}", record.id));

        if (abilityTrigger != null)
        {
            // Both chain names start empty. If a failure happens before they are read, or a
            // function clears them, no chained call is made.
            string chainCallOnReady = string.Empty;
            string chainCallOnSuccess = string.Empty;
            // Collects targets to remove from the next-target list. They are removed only after
            // the switch, once the loops over fighter.nextTargets have finished.
            List<CombatFighter> evadedTargets = new List<CombatFighter>();

            // The try covers variable binding, evaluation and the effect switch. The chained calls
            // below sit outside it, and each runs in its own frame with its own try.
            try
            {
                // Set variables that can be used in argument expressions
                abilityTrigger.variables["AP"] = fighter.stats.attackPower;
                // These variables are rebound on every execution. A chained snippet therefore sees
                // stats after the earlier snippet's effects, for example redMana after an
                // addRedMana earlier in the chain.
                abilityTrigger.variables["MP"] = fighter.stats.magicPower;
                
                abilityTrigger.variables["redMana"] = fighter.stats.redMana;
                abilityTrigger.variables["damageTakenWhileCasting"] = fighter.stats.damageTakenWhileCasting;
                abilityTrigger.variables["damageDealtWhileCasting"] = fighter.stats.damageDealtWhileCasting;
                abilityTrigger.variables["damageTakenDuringFight"] = fighter.stats.damageTakenDuringFight;
                abilityTrigger.variables["damageDealtDuringFight"] = fighter.stats.damageDealtDuringFight;
                abilityTrigger.variables["redManaUsedCasting"] = redManaUsedCasting;
                abilityTrigger.variables["blueManaUsedCasting"] = blueManaUsedCasting;
                abilityTrigger.variables["manaUsedCasting"] = manaUsedCasting;
                abilityTrigger.variables["crits"] = (float)fighter.stats.critsPerformedWhileCasting;
                abilityTrigger.variables["healthRemaining"] = fighter.stats.health;
                // A fraction rather than a percentage: 50 health of 200 max gives 0.25.
                abilityTrigger.variables["percentHealthRemaining"] = fighter.stats.health / fighter.stats.maxHealth;
                abilityTrigger.variables["maxHealth"] = fighter.stats.maxHealth;
                // countBuffs holds whatever the latest ifHasBuff on this instance counted, so a
                // chained snippet can scale with it.
                abilityTrigger.variables["countBuffs"] = countBuffs;
                abilityTrigger.variables["overhealAmount"] = overhealAmount;
                abilityTrigger.variables["dispelledCount"] = dispelledCount;
                

                // Only consumables supply sourceLevel, param1 and param2 here. sourceLevel comes
                // from the item instance's power level, and the params come from its record.
                if (consumableItem != null) 
                {
                    // Usuable consumable abilities
                    abilityTrigger.variables["sourceLevel"] = consumableItem.itemPowerLevel; 
                    abilityTrigger.variables["param1"] = consumableItem.record.param1;
                    abilityTrigger.variables["param2"] = consumableItem.record.param2;
                }
            
                // Evaluate script, so that variables are up to date
                abilityTrigger.Evaluate();

                // Get target and enemy sides
                AbilityRecord.AbilityTriggerTarget target = abilityTrigger.GetEnumArg<AbilityRecord.AbilityTriggerTarget>(
                    "target", AbilityRecord.AbilityTriggerTarget.Unchanged);
               
                // The target argument defaults to Unchanged and is passed to
                // SetAbilityTriggerNextTargets. Every effect below iterates fighter.nextTargets as
                // that call left it.
                fighter.SetAbilityTriggerNextTargets(target);

                // amount is the flat base value that most functions start from. It defaults to 0
                // when the snippet omits it.
                float amount = abilityTrigger.GetFloatArg("amount", 0f);

                
                // scaleToLevel is floored to an int, and values of 0 or less leave amount
                // untouched. With a growth rate of 0.1 and scaleToLevel 3, amount is multiplied by
                // 1.1 squared, which is 1.21, so 50 becomes 60.5. Level 1 gives a factor of 1.
                int scaleToLevel = (int)Mathf.Floor(abilityTrigger.GetFloatArg("scaleToLevel", 0f));
                if (scaleToLevel > 0)
                {
                    amount *= Mathf.Pow(1.0f + Singleton<GlobalVars>.Instance.combatScaleToLevelRate, scaleToLevel-1);
                }
                
                
                // Both chain names are read before the ifPositive gate. A snippet that is gated
                // off still runs its chain and, if targets remain, its chainOnSuccess.
                chainCallOnReady = abilityTrigger.GetStringArg("chain", string.Empty);
                chainCallOnSuccess = abilityTrigger.GetStringArg("chainOnSuccess", string.Empty);

                // ifPositive defaults to 1, so this gate never skips snippets that omit it. A
                // value of 0 or below skips the whole switch, including the function's effect.
                float ifPositive = abilityTrigger.GetFloatArg("ifPositive", 1);
                if (ifPositive > 0)
                {
                    switch(abilityTrigger.functionName)
                    {
                        // select applies nothing itself. Its work is the target change made above,
                        // plus any chain it names.
                        case "select":
                            // Do nothing
                            break;

                        case "damage":
                            {
                                // Impact, damage type and the optional effect records are read
                                // once per trigger and shared by every target in the loop.
                                CombatFighter.ImpactType impact = abilityTrigger.GetEnumArg<CombatFighter.ImpactType>("impact", CombatFighter.ImpactType.Light);
                                CombatEffectRecord impactEffect = abilityTrigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
					            // targetEffect takes precedence, and impactEffect is consulted
					            // only when targetEffect is absent.
					            if (impactEffect == null) impactEffect = abilityTrigger.GetRecordArg<CombatEffectRecord>("impactEffect", false);

                                // Damage type defaults to Physical and is passed to GotHit along
                                // with the piercing flag.
                                CombatFighter.DamageType damagetype = abilityTrigger.GetEnumArg<CombatFighter.DamageType>("type", CombatFighter.DamageType.Physical);
                                bool piercing = abilityTrigger.GetBoolArg("piercing", false);
                                // The tag check scans the caster's own active buffs, not the
                                // target's, and stops at the first match. An explicit piercing
                                // flag skips the scan entirely.
                                string piercingIfHasBuffWithTag = abilityTrigger.GetStringArg("piercingIfHasBuffWithTag", string.Empty);
                                if (!piercing && !piercingIfHasBuffWithTag.Blank())
                                {
                                    foreach(CombatBuffInstance buff in this.fighter.stats.attachedBuffs)
                                    {
                                        if (buff.active && buff.record.HasTag(piercingIfHasBuffWithTag))
                                        {
                                            piercing = true;
                                            break;
                                        }
                                    }
                                }

                                bool noEvade = abilityTrigger.GetBoolArg("noEvade", false);
                                // critMod is truncated toward zero before CritTest, so 2.7 becomes
                                // 2 and -2.7 becomes -2.
                                int critMod = (int)abilityTrigger.GetFloatArg("critMod", 0);
                                float percentOfHealth = abilityTrigger.GetFloatArg("percentOfHealth", 0);
                                float percentOfMaxHealth = abilityTrigger.GetFloatArg("percentOfMaxHealth", 0);
                                float missChance = abilityTrigger.GetFloatArg("missChance", 0);
                                CombatCalloutRecord baseCallout = abilityTrigger.GetRecordArg<CombatCalloutRecord>("callout", false);
                                CombatCalloutRecord critCallout = abilityTrigger.GetRecordArg<CombatCalloutRecord>("critCallout", false);
                                // critCallout is shown only on the hurtMana branch, where it falls
                                // back to the base callout. The health-damage branch passes
                                // baseCallout to GotHit for hits of either kind.
                                if (critCallout == null) critCallout = baseCallout;
                                // hurtMana sends the whole computed damage to the target's mana
                                // through ConsumeMana instead of its health.
                                bool hurtMana = abilityTrigger.GetBoolArg("hurtMana", false);

                                // The ability's own elemental tag decides whether the caster's
                                // elemental multiplier applies to every hit of this trigger.
                                bool ability_is_elemental = this.record.HasTag("elemental");

                                // Null entries in the target list are skipped. Each remaining
                                // target gets its own miss, evade and crit rolls.
                                foreach (CombatFighter targetFighter in fighter.nextTargets)
                                {
                                    if (targetFighter != null)
                                    {
                                        // missChance is a fraction from 0 to 1, rolled per target,
                                        // so 0.25 misses roughly one target in four. A miss skips
                                        // the evade check and does not call OnEvade, but the
                                        // target is still removed before the chains run.
                                        if (UnityEngine.Random.Range(0f, 1f) < missChance)
                                        {
                                            AkSoundEngine.PostEvent("impact_miss", targetFighter.gameObject);
                                            targetFighter.flyingTextManager.SpawnText("miss-callout", 0, false);

                                            evadedTargets.Add(targetFighter);
                                            // No damage dealt
                                            // No trigger of onEvade (since it's a miss)
                                        }
                                        else
                                        // Normal evasion test
                                        {
                                            // Evasion uses a 0 to 100 scale, unlike missChance.
                                            // noEvade skips only this roll, not the miss roll
                                            // above.
                                            float evadePercent = targetFighter.stats.CalculateEvadePercentChance();
                                            if (!noEvade && UnityEngine.Random.Range(0f, 100f) < evadePercent)
                                            {
                                                AkSoundEngine.PostEvent("impact_miss", targetFighter.gameObject);
                                                targetFighter.flyingTextManager.SpawnText("evade-callout", 0, false);

                                                // The call to OnEvade below is what separates an
                                                // evade from a miss. Both show a callout, and both
                                                // leave the target out of chainOnSuccess.
                                                evadedTargets.Add(targetFighter);
                                                // No damage dealt

                                                targetFighter.OnEvade();
                                            }
                                            else
                                            {
                                                bool isCrit = CritTest(critMod);
                                                // Liveness is captured before the hit, so a kill can
                                                // be told apart from a hit on an already dead
                                                // target.
                                                bool wasAlive = targetFighter.IsAlive();

                                                

                                                // Percent damage uses the stats of the target being
                                                // hit. Example: amount 20, percentOfHealth 0.1 on a
                                                // target at 300 health, and percentOfMaxHealth 0.05
                                                // on a 400 max give 20 + 30 + 20 = 70, before crit
                                                // and elemental scaling.
                                                float percentOfHealthDamageAmount = percentOfHealth * targetFighter.stats.health;
                                                float percentOfMaxHealthDamageAmount = percentOfMaxHealth * targetFighter.stats.maxHealth;
                                                float totalDamage = amount + percentOfHealthDamageAmount + percentOfMaxHealthDamageAmount;
                                                if (isCrit)
                                                {
                                                    // The crit multiplier is the caster's crit damage
                                                    // plus the target's taken modifier, floored at 100
                                                    // so a crit never deals less than a normal hit.
                                                    // Example: 150 + -20 gives 130, so 70 becomes 91. A
                                                    // sum of 80 is raised to 100, which leaves 70.
                                                    float damageAmplifier = Mathf.Max(fighter.stats.critDamagePercent + targetFighter.stats.critDamageTakenPercentMod, 100);
                                                    totalDamage *= damageAmplifier / 100f;
                                                }

                                                if (ability_is_elemental)
                                                {
                                                    // Applied after crit scaling. Both are multipliers,
                                                    // so their order does not change the result.
                                                    totalDamage *= fighter.stats.elementalDamageMultiplier;
                                                }

                                                if (hurtMana)
                                                {
                                                    // Mana damage is rounded to a whole number before it
                                                    // is taken and shown, so 90.6 drains 91. No
                                                    // lifesteal, kill check or OnDamageDealt call
                                                    // happens on this branch.
                                                    totalDamage = Mathf.Round(totalDamage);
                                                    targetFighter.stats.ConsumeMana(totalDamage, false);
                                                    if (isCrit)
                                                    {
                                                        if (critCallout != null)
                                                        {
                                                            targetFighter.flyingTextManager.SpawnText(critCallout, (int)totalDamage, isCrit);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (baseCallout != null)
                                                        {
                                                            targetFighter.flyingTextManager.SpawnText(baseCallout, (int)totalDamage, isCrit);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    float prevTargetHealth = targetFighter.stats.health;
                                                    // GotHit applies the health damage. Its return
                                                    // value, stored as lifestealAmount, goes to the
                                                    // caster's OnDamageDealt together with the crit and
                                                    // kill flags.
                                                    float lifestealAmount = targetFighter.GotHit(fighter, totalDamage,
                                                        impact, true, isCrit, piercing, damagetype, baseCallout);

                                                    // killed is true only when this hit took the target
                                                    // from alive to dead.
                                                    bool killed = wasAlive && !targetFighter.IsAlive();

                                                    // NOTE: Used for special effects triggering, conservative death check due to only meant 
                                                    // to be true for one fighter
                                                    fighter.OnDamageDealt(targetFighter, lifestealAmount, isCrit, killed);
                                                }

                                                // The impact effect plays on every target that was
                                                // neither missed nor evaded, on both the health
                                                // branch and the mana branch.
                                                if (impactEffect != null)
                                                {
                                                    CombatEffectRecord.PlayCombatEffect(targetFighter, impactEffect, null);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            break;

                        case "heal":
                            {
                                // Reset at the start of each heal trigger, so afterwards the value
                                // covers only that trigger's targets. Snippets chained from it
                                // read the value through the overhealAmount variable.
                                overhealAmount = 0f;

                                CombatEffectRecord impactEffect = abilityTrigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                                float percentOfHealth = abilityTrigger.GetFloatArg("percentOfHealth", 0);
                                float percentOfMaxHealth = abilityTrigger.GetFloatArg("percentOfMaxHealth", 0);
                                int critMod = (int)abilityTrigger.GetFloatArg("critMod", 0);

                                // convertOverhealToDamageShield turns the part of each heal that
                                // exceeded missing health into damage shield on the same target.
                                bool convertOverhealToDamageShield = abilityTrigger.GetBoolArg("convertOverhealToDamageShield", false);
                                CombatEffectRecord convertTargetEffect = abilityTrigger.GetRecordArg<CombatEffectRecord>("convertTargetEffect", false);
                                CombatCalloutRecord convertCallout = abilityTrigger.GetRecordArg<CombatCalloutRecord>("convertCallout", false);

                                // Unlike the damage loop, this loop has no null or liveness check.
                                // Every entry in the list is passed to GotHealed.
                                foreach (CombatFighter targetFighter in fighter.nextTargets)
                                {
                                    bool isCrit = false;

                                    // The percent terms use the target's current and max health.
                                    // Example: amount 40 with percentOfMaxHealth 0.1 on a 200 max
                                    // target gives 60.
                                    float percentOfHealthDamageAmount = percentOfHealth * targetFighter.stats.health;
                                    float percentOfMaxHealthDamageAmount = percentOfMaxHealth * targetFighter.stats.maxHealth;
                                    float totalHealing = amount + percentOfHealthDamageAmount + percentOfMaxHealthDamageAmount;


                                    // Modify by healing taken modifier of target, but this does not modify by the caster's level
                                    // This is due to certain enemies that can't get healed, to allow target value of -1
                                    totalHealing *= targetFighter.stats.healingReceivedPercent / 100f;



                                    // Item-type cards are scaled only by the target's
                                    // healingReceivedPercent. Other cards also use the caster's
                                    // healingPercent and can crit. Example: 60 healing on a target
                                    // that receives 50 percent gives 30, a caster at 120 percent
                                    // makes it 36, and a crit at 150 makes it 54.
                                    if (record.cardType != AbilityRecord.CardType.Item)
                                    {
                                        // Modify by healing percentage
                                        totalHealing *= fighter.stats.healingPercent / 100f;

                                        // Crit
                                        isCrit = CritTest(critMod);
                                        if (isCrit)
                                        {
                                            // Heal crits use the same floored amplifier as damage
                                            // crits, including the target's
                                            // critDamageTakenPercentMod.
                                            float healAmplifier = Mathf.Max(fighter.stats.critDamagePercent + targetFighter.stats.critDamageTakenPercentMod, 100);
                                            totalHealing *= healAmplifier / 100f;
                                        }
                                    }


                                    // Rounded before it is applied, so the overheal arithmetic
                                    // below works on the same value GotHealed received.
                                    totalHealing = FighterStats.RoundHealth(totalHealing);

                                    // Health is sampled around GotHealed to measure how much the
                                    // heal actually raised it.
                                    float prevHealth = targetFighter.stats.health;
                                    targetFighter.GotHealed(totalHealing, isCrit);

                                    float healthIncrease = Mathf.Max(0f, targetFighter.stats.health - prevHealth);
                                    // Overheal is the healing that did not raise health. Example:
                                    // 60 healing on a target at 180 of 200 raises health by 20,
                                    // leaving 40 overheal. A negative health change counts as zero
                                    // increase, so in that case all of the healing counts as
                                    // overheal.
                                    float thisFighterOverheal = (totalHealing - healthIncrease);
                                    overhealAmount += thisFighterOverheal;

                                    if (convertOverhealToDamageShield &&
                                        thisFighterOverheal > 0)
                                    {
                                        // The shield receives the full overheal, without the
                                        // caster's damageShieldPercent that addDamageShield
                                        // applies.
                                        targetFighter.stats.damageShield += thisFighterOverheal;

                                        if (convertCallout != null)
                                        {
                                            targetFighter.flyingTextManager.SpawnText(
                                                convertCallout, Mathf.RoundToInt(thisFighterOverheal), false);
                                        }
                                        if (convertTargetEffect != null)
                                        {
                                            CombatEffectRecord.PlayCombatEffect(targetFighter, convertTargetEffect, null);
                                        }
                                    }

                                    // Hero casters also add to the game-wide healing statistics,
                                    // once per target.
                                    if (fighter.record.IsHero())
                                    {
                                        Singleton<GameState>.Instance.IncreaseGameplayStat("damageHealed", (int)amount);
                                        Singleton<GameState>.Instance.SetMaxGameplayStat("damageHealedHighest", (int)amount);
                                    }

                                    if (impactEffect != null)
                                    {
                                        CombatEffectRecord.PlayCombatEffect(targetFighter, impactEffect, null);
                                    }

                                    // No damage indicators shows for healing atm, so don't need flying decal

                                    GenericContainer container = new GenericContainer();
                                    container.Set("fighter", targetFighter);
                                    container.Set("ability", record);
                                    container.Set("from", fighter);
                                    // combatFighterHealed is sent once per target and carries the
                                    // target, the ability record and the caster.
                                    Singleton<SimpleEventSystem>.Instance.NotifyEvent("combatFighterHealed", container);
                                }
                            }
                            break;

                        case "applyBuff":
                            {
                                CombatEffectRecord impactEffect = abilityTrigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                                // percentChance defaults to 1 and is compared with <=, so the
                                // default always passes. One roll covers the whole trigger: either
                                // every living target gets the buff or none does.
                                float percentChance = abilityTrigger.GetFloatArg("percentChance", 1f);
                                
                                
                                if (UnityEngine.Random.Range(0f, 1f) <= percentChance)
                                {
                                    // A missing buff record skips the trigger's effect for all
                                    // targets without an error.
                                    CombatBuffRecord buff = abilityTrigger.GetRecordArg<CombatBuffRecord>(
                                        "buff", false);
                                    if (buff != null)
                                    {
                                        float param1 = abilityTrigger.GetFloatArg("param1", 0f);
                                        float param2 = abilityTrigger.GetFloatArg("param2", 0f);
                                        // sourceLevel defaults to the consumable's power level, or
                                        // 1 for ordinary abilities, and is floored, so 3.9 becomes
                                        // 3.
                                        int sourceLevel = (int)Mathf.Floor(abilityTrigger.GetFloatArg("sourceLevel", consumableItem != null ? consumableItem.itemPowerLevel : 1));

                                        foreach (CombatFighter targetFighter in fighter.nextTargets)
                                        {
                                            // Do not affect dead targets
                                            if (targetFighter.IsAlive())
                                            {
                                                // The buff is cast from the caster's stats with
                                                // Cause.Ability. It is credited to the item's name
                                                // when a consumable is used, and to the ability's
                                                // name otherwise.
                                                fighter.stats.CastBuff(targetFighter.stats, buff, param1, param2, sourceLevel, CombatBuffInstance.Cause.Ability,
                                                    (consumableItem != null ? consumableItem.record.name : record.name));
                                                
                                                GenericContainer container = new GenericContainer();
                                                container.Set("fighter", targetFighter);
                                                container.Set("buff", buff);
                                                container.Set("ability", record);
                                                container.Set("from", fighter);
                                                // combatFighterBuffed carries the target, buff
                                                // record, ability record and caster, so listeners
                                                // can tell which ability applied which buff.
                                                Singleton<SimpleEventSystem>.Instance.NotifyEvent("combatFighterBuffed", container);
                                                
                                                if (impactEffect != null)
                                                {
                                                    CombatEffectRecord.PlayCombatEffect(targetFighter, impactEffect, null);
                                                }
                                            }
                                        }
                                    }
                                }                          
                            }
                            break;


                        case "addRedMana":
                            {
                                CombatEffectRecord impactEffect = abilityTrigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                                CombatCalloutRecord callout = abilityTrigger.GetRecordArg<CombatCalloutRecord>("callout", false);

                                foreach (CombatFighter targetFighter in fighter.nextTargets)
                                {
                                    // Each target gets the flat amount of red mana. The callout
                                    // record, which may be null, is passed to AddRedMana.
                                    targetFighter.AddRedMana(amount, callout);
                                
                                    if (impactEffect != null)
                                    {
                                        CombatEffectRecord.PlayCombatEffect(targetFighter, impactEffect, null);
                                    }
                                }
                            }
                            break;


                        case "addBlueMana":
                            {
                                CombatEffectRecord impactEffect = abilityTrigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                                CombatCalloutRecord callout = abilityTrigger.GetRecordArg<CombatCalloutRecord>("callout", false);
                                float percentOfMaxBlueMana = abilityTrigger.GetFloatArg("percentOfMaxBlueMana", 0f);

                                foreach (CombatFighter targetFighter in fighter.nextTargets)
                                {
                                    // Blue mana adds a flat part plus a share of each target's own
                                    // maximum. Example: amount 5 with percentOfMaxBlueMana 0.2 on
                                    // a 50 max gives 15.
                                    float percentAmount = percentOfMaxBlueMana * targetFighter.stats.maxBlueMana;
                                    targetFighter.AddBlueMana(amount + percentAmount, callout);
                                
                                    if (impactEffect != null)
                                    {
                                        CombatEffectRecord.PlayCombatEffect(targetFighter, impactEffect, null);
                                    }
                                }
                            }
                            break;

                        case "addDamageShield":
                            {
                                CombatEffectRecord impactEffectShield = abilityTrigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                                CombatEffectRecord impactEffectAbsorb = abilityTrigger.GetRecordArg<CombatEffectRecord>("absorbEffect", false);
                                CombatCalloutRecord callout = abilityTrigger.GetRecordArg<CombatCalloutRecord>("callout", false);

                                // Modify by shield percentage
                                amount *= fighter.stats.damageShieldPercent / 100f;

                                // Because amount was scaled once before this loop, every target
                                // receives the same shield, and it adds to any existing shield.
                                // Example: 40 at a caster damageShieldPercent of 125 gives 50
                                // each.
                                foreach (CombatFighter targetFighter in fighter.nextTargets)
                                {
                                    targetFighter.stats.damageShield += amount;

                                    if (callout != null)
                                    {
                                        targetFighter.flyingTextManager.SpawnText(callout, 0);
                                    }
                                    
                                    if (impactEffectShield != null)
                                    {
                                        CombatEffectRecord.PlayCombatEffect(targetFighter, impactEffectShield, null);
                                    }

                                    // The stored absorb effect falls back to the shield effect.
                                    // When neither is given, the target's existing
                                    // damageShieldAbsorbEffect is left as it was.
                                    if (impactEffectAbsorb != null)
                                    {
                                        targetFighter.damageShieldAbsorbEffect = impactEffectAbsorb;
                                    }
                                    else if (impactEffectShield != null)
                                    {
                                        targetFighter.damageShieldAbsorbEffect = impactEffectShield;
                                    }

                                }
                            }
                            break;

                        case "projectile":
                            {
                                // Parse data from script
                                string projectileEffectId = abilityTrigger.GetStringArg("projectileEffect", string.Empty);
                                // The projectile effect must exist. A missing id throws, and the
                                // catch block turns that into a fatal halt.
                                CombatEffectRecord projectileEffect = BaseRecord<CombatEffectRecord>.Find(projectileEffectId);
                                if (projectileEffect == null)
                                {
                                    throw new Exception(string.Format("Can't find projectileEffect '{0}' in CombatEffectRecords", projectileEffectId));
                                }
                                // onHit is a comma-separated list of record snippet field names,
                                // run later by OnProjectileHit.
                                string onHit = abilityTrigger.GetStringArg("onHit", string.Empty);

                                // One list is handed to PlayCombatEffect and then read back. Each
                                // GameObject in it is launched at the current target.
                                List<GameObject> projectileObjects = new List<GameObject>();
                                
                                
                                
                                foreach (CombatFighter targetFighter in fighter.nextTargets)
                                {
                                    // Create the effect
                                    CombatEffectRecord.PlayCombatEffect(fighter, projectileEffect, projectileObjects);

                                    foreach(GameObject go in projectileObjects)
                                    {
                                        // Legacy system to catch errors
                                        ProjectileEffect proj = go.GetComponent<ProjectileEffect>();
                                        // A spawned object without a ProjectileEffect component
                                        // throws, and the halt message names the effect id.
                                        if (proj == null)
                                        {
                                            throw new Exception(string.Format("Can't find ProjectileEffect component on spawned effect '{0}'", projectileEffectId));
                                        }

                                        proj.Launch(fighter, targetFighter);
                    
                                        // When the projectile hits, perform contained script(s)
                                        CombatFighter tmpF = targetFighter;
                                        // Registered on onImpact, so OnProjectileHit runs whenever
                                        // that event fires, not inside this switch. tmpF pins the
                                        // lambda to the target this projectile was launched at.
                                        proj.onImpact.AddListener(() => OnProjectileHit(tmpF, onHit));
                                    }
                                }
                            }
                            break;

                        case "stun":
                            {
                                CombatEffectRecord impactEffect = abilityTrigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                                CombatCalloutRecord callout = abilityTrigger.GetRecordArg<CombatCalloutRecord>("callout", false);
                                float duration = abilityTrigger.GetFloatArg("duration", 0f);

                                foreach (CombatFighter targetFighter in fighter.nextTargets)
                                {
                                    // Stun-immune targets show a callout and are not stunned. They
                                    // count as evaded, so they are dropped before chainOnSuccess
                                    // and chain run.
                                    if (targetFighter.stats.stunImmune)
                                    {
                                        targetFighter.flyingTextManager.SpawnText("stun-immune-callout", 0, false);

                                        evadedTargets.Add(targetFighter); // Counts as a miss
                                    }
                                    else
                                    {
                                        if (callout != null)
                                        {
                                            targetFighter.flyingTextManager.SpawnText(callout, 0);
                                        }

                                        // duration defaults to 0 when the snippet omits it.
                                        targetFighter.Stun(duration);

                                        if (impactEffect != null)
                                        {
                                            CombatEffectRecord.PlayCombatEffect(targetFighter, impactEffect, null);
                                        }
                                    }
                                }
                            }
                            break;

                        case "revive":
                            {
                                CombatCalloutRecord callout = abilityTrigger.GetRecordArg<CombatCalloutRecord>("callout", false);
                                float healthRestorePercent = abilityTrigger.GetFloatArg("healthRestorePercent", 0);

                                // Revive acts only on dead targets, and living ones are left
                                // untouched.
                                foreach (CombatFighter targetFighter in fighter.nextTargets)
                                {
                                    // Do not affect living targets
                                    if (!targetFighter.IsAlive())
                                    {
                                        float healAmount = 1.0f;
                                        // Without a positive healthRestorePercent the target comes
                                        // back at 1 health. Otherwise the share of max health is
                                        // rounded up, so 0.25 of 210 (52.5) restores 53.
                                        if (healthRestorePercent > 0)
                                        {
                                            healAmount = Mathf.Ceil(targetFighter.stats.maxHealth * healthRestorePercent);
                                        }
                                        targetFighter.Revive(healAmount);

                                        if (callout != null)
                                        {
                                            // The callout displays the restored health as an int.
                                            targetFighter.flyingTextManager.SpawnText(callout, (int)healAmount);
                                        }
                                    }
                                }
                            }
                            break;


                        case "dispel":
                            {
                                CombatEffectRecord impactEffect = abilityTrigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                                CombatCalloutRecord callout = abilityTrigger.GetRecordArg<CombatCalloutRecord>("callout", false);

                                CombatBuffRecord.BuffOrDebuff buffordebuff = abilityTrigger.GetEnumArg<CombatBuffRecord.BuffOrDebuff>(
                                    "buffOrDebuff", CombatBuffRecord.BuffOrDebuff.Debuff);
                                // buffOrDebuff defaults to Debuff. maxBuffsToDispel defaults to 0
                                // and is floored before it is passed to DispelBuffs, which decides
                                // what that limit means.
                                int maxBuffsToDispel = (int)Mathf.Floor(abilityTrigger.GetFloatArg("maxBuffsToDispel", 0));
                                string tag = abilityTrigger.GetStringArg("tag", string.Empty);
                                // tag and overrideDispellable are passed straight to DispelBuffs
                                // to narrow or widen which buffs qualify.
                                bool overrideDispellable = abilityTrigger.GetBoolArg("overrideDispellable", false);

                                foreach (CombatFighter targetFighter in fighter.nextTargets)
                                {
                                    // Do not affect dead targets
                                    if (targetFighter.IsAlive())
                                    {
                                        // The counts returned by DispelBuffs add up across targets
                                        // and across every dispel trigger since OnCastBegin. Later
                                        // snippets read the total as dispelledCount.
                                        dispelledCount += targetFighter.stats.DispelBuffs(buffordebuff, maxBuffsToDispel, overrideDispellable, tag);

                                        if (callout != null)
                                        {
                                            targetFighter.flyingTextManager.SpawnText(callout, 0);
                                        }

                                        if (impactEffect != null)
                                        {
                                            CombatEffectRecord.PlayCombatEffect(targetFighter, impactEffect, null);
                                        }
                                    }
                                }

                                
                            }
                            break;

                        case "ifHasBuff":
                            {
                                // Reset first
                                countBuffs = 0;

                                // An empty tag counts nothing, so countBuffs stays 0 and the else
                                // chain is taken.
                                string buffTag = abilityTrigger.GetStringArg("buffTag", string.Empty);
                                // limitPerFighter caps how many matching buffs one target
                                // contributes. The default of 1 makes countBuffs the number of
                                // targets that have at least one match.
                                int limitPerFighter = (int)Mathf.Floor(abilityTrigger.GetFloatArg("limitPerFighter", 1));
                                
                                if (!buffTag.Blank())
                                {
                                    foreach(CombatFighter cf in fighter.nextTargets)
                                    {
                                        int buffsCount = 0;
                                        foreach (CombatBuffInstance buff in cf.stats.attachedBuffs)
                                        {
                                            if (buff.active && buff.record.HasTag(buffTag))
                                            {
                                                countBuffs++;
                                                buffsCount++;
                                                // Example: targets with 3 and 0 matching buffs and
                                                // limitPerFighter 2 give countBuffs 2. The cap is
                                                // checked after counting, so a limit of 0 or below
                                                // still counts one per matching target.
                                                if (buffsCount >= limitPerFighter) break; // stop checking
                                            }
                                        }
                                    }
                                }

                                // With no matches, the else chain replaces the chain read earlier.
                                // With any match, the normal chain runs.
                                if (countBuffs == 0)
                                {
                                    chainCallOnReady = abilityTrigger.GetStringArg("else", string.Empty);
                                }
                            }
                            break;

                        case "ifHealthPercentBelow":
                            {
                                // healthPercent is compared with health divided by max health, so
                                // it is a fraction such as 0.3, not 30.
                                float healthPercent = abilityTrigger.GetFloatArg("healthPercent", 0);
                            
                                bool hasStupidShit = false;                                
                                // The else chain is chosen when any target is at or above the
                                // threshold. The normal chain runs only when every target is below
                                // it, or when there are no targets. Example with 0.3: targets at
                                // 20 of 100 and 40 of 100 give 0.2 and 0.4, so else is taken.
                                foreach(CombatFighter cf in fighter.nextTargets)
                                {
                                    float healthRatio = cf.stats.health / cf.stats.maxHealth;
                                    if (healthRatio >= healthPercent) 
                                    {
                                        hasStupidShit = true;
                                        break;
                                    }
                                }
                                
                                if (hasStupidShit)
                                {
                                    chainCallOnReady = abilityTrigger.GetStringArg("else", string.Empty);
                                }
                            }
                            break;

                        case "ifPositive":
                            {
                               // Note: This process differently since it looks for "value" as arg, so we precheck for that
                                if (abilityTrigger.HasArg("value"))
                                {
                                    // value is read after Evaluate, so it can be an expression
                                    // over the bound variables such as healthRemaining. A result
                                    // of 0 or below takes the else chain.
                                    float value = abilityTrigger.GetFloatArg("value", 0f);
                                    if (value <= 0)
                                    {
                                        chainCallOnReady = abilityTrigger.GetStringArg("else", string.Empty);
                                    }
                                }
                                else
                                {
                                    // Without a value argument, the snippet's chain argument is
                                    // ignored. Its chainOnSuccess is untouched.
                                    chainCallOnReady = string.Empty;
                                }
                            }
                            break;

                        case "setPhase":
                            {
                                string phaseId = abilityTrigger.GetStringArg("phase", string.Empty);
                                // Empty string means "switch back to default phase"
                                if (phaseId != null)
                                {
                                    // A blank phase id yields a null record, which is handed to
                                    // SwitchToPhase. A non-blank id has to resolve, or the trigger
                                    // throws.
                                    CombatPhaseRecord phaseRecord = phaseId.Blank() ? null : BaseRecord<CombatPhaseRecord>.Find(phaseId);
                                    if (phaseRecord == null && !phaseId.Blank())
                                    {
                                        throw new Exception(string.Format("Ability '{0}': Invalid phase '{1}'", this.record.id, phaseId));
                                    }

                                    // Every target switches phase, whether alive or dead.
                                    foreach (CombatFighter targetFighter in fighter.nextTargets)
                                    {
                                        targetFighter.SwitchToPhase(phaseRecord);
                                    }
                                }
                            }
                            break;

                        

                        case "randomChain":
                            {
                                // Parse chains
                                int pickCount = (int)Mathf.Floor(abilityTrigger.GetFloatArg("pickCount", 1));
                                // Chains are read from chain1 up to chain10, and reading stops at
                                // the first missing name. If chain2 is absent, chain3 is ignored.
                                List<string> availableChains = new List<string>();
                                for (int i=1; i <= 10; ++i)
                                {
                    				string chainName = "chain" + i.ToString();
                    				string chainId = abilityTrigger.GetStringArg(chainName, string.Empty);
                    				if (chainId == string.Empty) break;
                                    
                                    availableChains.Add(chainId);
                    			}
                    
                                // GetNextTargets returns a new list every time, so the loop process in GetNextTargets
                                // doesn't break, even though we overwrite it
                                List<CombatFighter> nextTargets = new List<CombatFighter>(fighter.nextTargets);
                                fighter.SetNextTarget(null);

                                // For each target, perform a random set of N chains
                                foreach (CombatFighter targetFighter in nextTargets)
                                {
                                    // Each picked chain runs with this one fighter set as the
                                    // caster's next target.
                                    fighter.SetNextTarget(targetFighter);   
                                    List<string> pickedChains = new List<string>(availableChains);

                                    // Remove N random chains that we will not actually perform
                                    int removeChainCount = Mathf.Max(0, pickedChains.Count - pickCount);
                                    // Random chains are removed until pickCount remain, so four
                                    // chains with pickCount 1 leaves one picked uniformly. When
                                    // pickCount is at least the number of chains, all of them run
                                    // in listed order, because RemoveAt keeps the order of the
                                    // rest.
                                    while (removeChainCount-- > 0)
                                    {
                                        // Get a new random index
                                        pickedChains.RemoveAt(UnityEngine.Random.Range(0, pickedChains.Count));
                                    }
                                
                                    // Perform chains
                                    foreach (string chain in pickedChains)
                                    {
                                        // NOTE: GetTriggerByName here is a bit of a hack in order to refer to the script
                                        //       field, probably need to improve it later on
                                        CodeSnippet targetScript = GetTriggerByName(chain);

                                        // A name has to match a CodeSnippet field on the record,
                                        // found by exact name through reflection. Each chain run
                                        // here adds to the shared depth count.
                                        if (targetScript == null)
                                        {
                                            BC.FatalError.Halt(String.Format("Invalid chain name '{0}'", chain));
                                        }

                                        // Execute the script
                                        ExecuteAbilityTrigger(targetScript);
                                    }
                                }
                            }
                            break;
                
                        case "addWave":
                            {
                                // fighters is a comma-separated list of record ids. The pieces are
                                // passed to Find as split, without trimming.
                                string fightersString = abilityTrigger.GetStringArg("fighters", string.Empty);
                                int count = (int)Mathf.Floor(abilityTrigger.GetFloatArg("count", 1));

                                List<FighterRecord> possible = new List<FighterRecord>();
                                foreach (string fighterid in fightersString.Split(','))
					            {
						            FighterRecord f = BaseRecord<FighterRecord>.Find(fighterid);
						            if (f == null)
						            {
						                // An unknown id halts, and on that branch it is not added
						                // to the candidates.
						                FatalError.Halt(String.Format("addWave: Invalid fighterid '{0}'", fighterid));
						            }
						            else
						            {
							            possible.Add(f);
						            }
					            }

                                // Now reduce the new to length until length = count
                                while (possible.Count > count)
                                {
                                    // Random candidates are removed until count remain, so five
                                    // ids with count 2 drops three. A count of 0 or less empties
                                    // the list and adds a wave with no enemies, and a count above
                                    // the list size keeps them all.
                                    possible.RemoveAt(UnityEngine.Random.Range(0, possible.Count));
                                }

                                // Create fight params
                                FightParams newWave = new FightParams();
                                foreach (FighterRecord f in possible)
                                {
                                    newWave.enemyFighterIDs.Add(f.id);
                                    // Every enemy in the added wave gets FighterStats built at the
                                    // caster's current level.
                                    newWave.enemyFighterStats.Add(new FighterStats(f, fighter.stats.level));
                                }

                                // The wave is appended to the end of BattleParams.Instance.fights,
                                // and combatWaveAdded is then raised.
                                BattleParams.Instance.fights.Add(newWave);
							
						        Singleton<SimpleEventSystem>.Instance.NotifyEvent("combatWaveAdded");
                            }
                            break;

                        case "waveRetreat":
                            // Delegates the retreat to the BattleManager and reads no arguments.
                            BattleManager.Instance.WaveRetreat();
                            break;

                        case "spawnReplacement":
                            {
                                FighterRecord fighterRecord = abilityTrigger.GetRecordArg<FighterRecord>("fighterRecord", true);
                                int relativeLv = (int)Mathf.Floor(abilityTrigger.GetFloatArg("relativeLevel", 0));
                                // The spawn level is the caster's level plus relativeLevel,
                                // floored at 1. Level 3 with relativeLevel -5 gives 1.
                                int lv = Mathf.Max(fighter.stats.level + relativeLv, 1);

                                if (fighterRecord != null)
                                {
                                    // The replacement takes the place of the casting fighter
                                    // itself, not of its targets.
                                    BattleManager.Instance.ReplaceFighter(fighter, fighterRecord, lv, true);
                                }
                            }
                            break;

                        case "spawnEnemyOnCorpse":
                            {
                                FighterRecord fighterRecord = abilityTrigger.GetRecordArg<FighterRecord>("fighterRecord", false);
                                string fighterChoices = abilityTrigger.GetStringArg("fighterChoices", string.Empty);
                                bool deathFade = abilityTrigger.GetBoolArg("deathFade", false);

                                // An explicit fighterRecord wins. fighterChoices is used only when
                                // fighterRecord is absent, and it yields one valid id picked
                                // uniformly at random.
                                if (fighterRecord == null && !fighterChoices.Blank())
                                {
                                    List<FighterRecord> choices = new List<FighterRecord>();
                                    foreach (string chosenid in fighterChoices.Split(','))
                                    {
                                        FighterRecord chosen = BaseRecord<FighterRecord>.Find(chosenid);
                                        if (chosen == null)
                                        {
                                            FatalError.Halt(String.Format("spawnEnemyOnCorpse: Invalid fighterid '{0}'", chosenid));
                                        }
                                        else
                                        {
                                            choices.Add(chosen);
                                        }
                                    }

                                    if (choices.Count > 0)
                                    {
                                        fighterRecord = choices.ElementAt(UnityEngine.Random.Range(0, choices.Count));
                                    }
                                }

                                // If neither argument gives a record, the trigger halts. The null
                                // check below keeps the spawn from running without a record.
                                if (fighterRecord == null)
                                {
                                    FatalError.Halt("spawnEnemyOnCorpse: No valid fighter given");
                                }

                                // Uses the same level rule as spawnReplacement: caster level plus
                                // relativeLevel, at least 1.
                                int relativeLv = (int)Mathf.Floor(abilityTrigger.GetFloatArg("relativeLevel", 0));
                                int lv = Mathf.Max(fighter.stats.level + relativeLv, 1);  

                                if (fighterRecord != null)
                                {
                                    BattleManager.Instance.SpawnEnemyOnCorpse(fighterRecord, lv, deathFade);
                                }
                            }
                            break;

                        case "spawnEnemy":
                            {
                                FighterRecord fighterRecord = abilityTrigger.GetRecordArg<FighterRecord>("fighterRecord", true);
                                int relativeLv = (int)Mathf.Floor(abilityTrigger.GetFloatArg("relativeLevel", 0));
                                int lv = Mathf.Max(fighter.stats.level + relativeLv, 1);  

                                if (fighterRecord != null)
                                {
                                    // Adds an enemy at the computed level without replacing any
                                    // existing fighter.
                                    BattleManager.Instance.SpawnAdditionalEnemyFighter(fighterRecord, lv);
                                }
                            }
                            break;


                        default:
                            // Unknown function names throw, and the catch block reports them with
                            // the script source.
                            throw new Exception(string.Format("Unknown function '{0}'", abilityTrigger.functionName));
                    }
                }
            }
            catch (Exception e)
            {
                // The halt message contains the exception text, the snippet source and the stack
                // trace.
                BC.FatalError.Halt(string.Format("Error:\n  {0}\n\nScript:\n  {1}\n\n{2}",
                    e.Message, abilityTrigger.source, e.StackTrace));

                // Decremented here because the return skips the decrement at the end.
                // Evaded-target removal and both chains are skipped as well.
                executeChainDepth--;
                return;
            }

            foreach (CombatFighter cf in evadedTargets)
            {
                // Removing these now means both chains below see only the targets that were
                // actually affected.
                fighter.RemoveFromNextTargets(cf);
            }

            // chainOnSuccess runs before chain, and only when at least one target is left after
            // removal. A damage trigger whose targets all evaded skips it but still runs chain.
            if (!chainCallOnSuccess.Blank() && fighter.nextTargets.Count > 0)
            {
                CodeSnippet targetScript = GetTriggerByName(chainCallOnSuccess);
                if (targetScript == null)
                {
                    BC.FatalError.Halt(String.Format("Invalid snippet chainOnSuccess name '{0}'", chainCallOnSuccess));
                }

                ExecuteAbilityTrigger(targetScript);
            }

            // chain runs whether or not anything was hit. A conditional function may have replaced
            // it with its else chain.
            if (!chainCallOnReady.Blank())
            {
                CodeSnippet targetScript = GetTriggerByName(chainCallOnReady);
                if (targetScript == null)
                {
                    BC.FatalError.Halt(String.Format("Invalid snippet chain name '{0}'", chainCallOnReady));
                }

                ExecuteAbilityTrigger(targetScript);
            }
        }

        // Balances the increment at the top on the normal path, including the case of a null
        // snippet.
        executeChainDepth--;
    }
    
    // NOTE: Returns the object or null or not found, needed since you can't do WorldCardAbilityTrigger["onInjured"],
    // you can only do things like WorldCardAbilityTrigger.onInjured if the field is defined
    CodeSnippet GetTriggerByName(string triggerName)
    {
        // Type.GetField with a name finds a public field by exact, case-sensitive name on the
        // record's runtime type. A missing field, or a field of another type, yields null, and the
        // callers halt or throw on null.
        FieldInfo field = record.GetType().GetField(triggerName);
        if (field != null && field.FieldType == typeof(CodeSnippet))
        {
            return (CodeSnippet)field.GetValue(record);
        }

        return null;
    }

    /// <summary>
    /// Runs a projectile's onHit snippets with the struck fighter as the only next target.
    /// SwapNextTargets is given a one-element list, and the list it returns is passed back to it
    /// once the snippets have finished.
    /// </summary>
    void OnProjectileHit(CombatFighter targetFighter, string onHitTriggers)
    {
        // Projectile hit. Fire on hit triggers.
        List<CombatFighter> removedTargets = new List<CombatFighter>();
        removedTargets.Add(targetFighter);

        removedTargets = fighter.SwapNextTargets(removedTargets);

        // Process all triggers in the comma separated list
        foreach (string onHitTrigger in onHitTriggers.Split(','))
        {
            // Blank entries, such as those from a trailing comma or an empty onHit, are skipped.
            if (!onHitTrigger.Blank())
            {
                // NOTE: GetTriggerByName here is a bit of a hack in order to refer to the script
                //       field, probably need to improve it later on
                CodeSnippet targetScript = GetTriggerByName(onHitTrigger);

                if (targetScript == null)
                {
                    // This throw happens inside the onImpact listener rather than inside
                    // ExecuteAbilityTrigger's try block. It is therefore not reported through
                    // FatalError.Halt here, and the final swap does not run.
                    throw new Exception(String.Format("Ability '{0}': Invalid onHit trigger '{1}'", record.id, onHitTrigger));
                }

                // Execute the script
                ExecuteAbilityTrigger(targetScript);
            }
        }

        fighter.SwapNextTargets(removedTargets);
    }

    /// <summary>
    /// Ends a cast by dropping the initiative buff and zeroing the casting damage and mana
    /// counters. overhealAmount and dispelledCount keep their values until the next OnCastBegin.
    /// </summary>
    public void CastComplete()
    {
        initiativeBuff = null;
        
        fighter.stats.damageDealtWhileCasting = 0;
        fighter.stats.damageTakenWhileCasting = 0;

        redManaUsedCasting = 0;
        blueManaUsedCasting = 0;
    }

    public bool CritTest(int critMod)
    {
        // The global all-crits flag makes every test succeed without rolling.
        if (Singleton<GlobalVars>.Instance.combatAllCrits)
        {
            return true;
        }        

        // critMod adjusts the caster's crit rating, which is then converted to a percent chance.
        // The roll runs from 0 to 100, so a 25 percent chance succeeds roughly one time in four.
        float critRating = fighter.stats.CalculateCritRating(critMod);
        float critPercentChance = fighter.stats.CalculateCritPercentChance(critRating);

        return UnityEngine.Random.Range(0f, 100f) < critPercentChance;
    }


    static Dictionary<string, int> previewHelpStrings = null;

    /// <summary>
    /// Builds tooltip text by evaluating bracketed expressions in the description. usingStats lets
    /// a caller preview the text with other stats and defaults to the owning fighter's.
    /// Square-bracket expressions become whole numbers and curly-brace expressions become
    /// one-decimal values, and the square pass runs first.
    /// </summary>
    public string CalculateDescription(FighterStats usingStats = null)
    {
        if (usingStats == null) usingStats = fighter.stats;
        
        string formattedDescription;
        if (consumableItem != null)
        {
            // Consumables describe themselves with their item record's flavorText instead of the
            // ability description.
            formattedDescription = consumableItem.record.flavorText;
        }
        else
        {
            formattedDescription = record.description;
        }

        // itemLevel differs from 1 only for consumables, so sourceLevelMultiplier is 1 for
        // ordinary abilities.
        float itemLevel = consumableItem != null ? consumableItem.itemPowerLevel : 1;

        // Do Expression [] replacements (calc output amounts and add to description)
        Regex regex = new Regex(@"\[(.+?)\]");
        // Each pass replaces the leftmost match and rescans the rewritten string, until no bracket
        // pair is left. The lazy pattern turns "[a] or [b]" into two matches rather than one.
        while (true)
        {
            Match match = regex.Match(formattedDescription);
            if (!match.Success)
                break;

            // Run the script
            Expression script = new Expression(match.Groups[1].Value);

            // Build the context for it
            script.variables["AP"] = usingStats.attackPower;
            // The power values are bound as fractions where the stat is a percent, so a
            // healingPercent of 120 is exposed as 1.2.
            script.variables["MP"] = usingStats.magicPower;
            script.variables["healingPower"] = usingStats.healingPercent / 100f;
            script.variables["bleedPower"] = usingStats.bleedDamageMultiplier;
            script.variables["damageShieldPower"] = usingStats.damageShieldPercent / 100f;
            script.variables["hotPower"] = usingStats.hotPercent / 100f;
            script.variables["elementalPower"] = usingStats.elementalDamageMultiplier;
            script.variables["maxHealth"] = usingStats.maxHealth;
            script.variables["currentHealth"] = usingStats.health;

            if (consumableItem != null)
            {
                script.variables["param1"] = consumableItem.record.param1;
                script.variables["param2"] = consumableItem.record.param2;
            }

            // Equals (1 + growth rate) raised to itemLevel minus 1. With a rate of 0.1, item level
            // 3 gives 1.21 and level 1 gives 1. Only the square-bracket pass binds this variable.
            script.variables["sourceLevelMultiplier"] = 
                Mathf.Pow(1.0f + Singleton<GlobalVars>.Instance.itemLevelStatGrowthRate, itemLevel-1);

            

            // Negative results display as 0, and any positive result under 1 displays as 1, so a
            // small nonzero value never shows as 0. For example, 0.3 shows 1 and 12.4 shows 12.
            float amount = Mathf.Max(script.Evaluate(), 0);
            if (amount > float.Epsilon && amount < 1)
                amount = 1; // Normalize to 1
            amount = Mathf.Round(amount);
            
            // Group 1's index points just past the opening bracket, so Index-1 is the bracket
            // itself and Index+1+Length is just past the closing one. In "Deals [AP*2] damage"
            // with AP 10, the group starts at 7, the text before is "Deals ", the text after is "
            // damage", and the result is "Deals 20 damage".
            string descriptionBefore = formattedDescription.Substring(0,match.Groups[1].Index-1);
            string descriptionAfter = formattedDescription.Substring(
                match.Groups[1].Index + 1 + match.Groups[1].Length);
            // The {1:0} format prints the already rounded amount with no decimals.
            formattedDescription = string.Format("{0}{1:0}{2}", descriptionBefore, amount, descriptionAfter);            
        }


        // Do Evaluate {} replacements
        regex = new Regex(@"\{(.+?)\}");
        while (true)
        {
            Match match = regex.Match(formattedDescription);
            if (!match.Success)
                break;


            // Run the script
            Expression script = new Expression(match.Groups[1].Value);

            // Build the context for it
            script.variables["AP"] = usingStats.attackPower;
            script.variables["MP"] = usingStats.magicPower;
            script.variables["healingPower"] = usingStats.healingPercent / 100f;
            script.variables["bleedPower"] = usingStats.bleedDamageMultiplier;
            script.variables["damageShieldPower"] = usingStats.damageShieldPercent / 100f;
            script.variables["hotPower"] = usingStats.hotPercent / 100f;
            script.variables["elementalPower"] = usingStats.elementalDamageMultiplier;
            script.variables["maxHealth"] = usingStats.maxHealth;
            script.variables["currentHealth"] = usingStats.health;

            if (consumableItem != null)
            {
                script.variables["param1"] = consumableItem.record.param1;
                script.variables["param2"] = consumableItem.record.param2;
            }

            // Curly results are neither clamped nor raised to 1, so negative values and values
            // below 1 stay as they are. The format below prints one decimal, so 0.42 shows as 0.4.
            float amount = script.Evaluate();
            
            // Uses the same index arithmetic as the square-bracket pass, so the braces themselves
            // are cut out.
            string descriptionBefore = formattedDescription.Substring(0,match.Groups[1].Index-1);
            string descriptionAfter = formattedDescription.Substring(
                match.Groups[1].Index + 1 + match.Groups[1].Length);
            formattedDescription = string.Format("{0}{1:0.0}{2}", descriptionBefore, amount, descriptionAfter);
        }

        return formattedDescription;

    }


    // --------------- PROPERTIES ----------- //

    public AbilityRecord record { get; private set; }

    /// <summary>
    /// The public setter lets other code count the cooldown down. PerformAction resets it to the
    /// full cooldown.
    /// </summary>
    public float cooldownTimeLeft { get; set; }

    /// <summary>
    /// The fraction of the cooldown still remaining: 4 left of 10 gives 0.4. A zero or negative
    /// cooldownTime reports 0 instead of dividing.
    /// </summary>
    public float cooldownPercent
    {
        get
        {
            if (record.cooldownTime <= 0) return 0;
            return cooldownTimeLeft / record.cooldownTime;
        }
    }

    public CombatFighter fighter { get; private set; }
    /// <summary>
    /// Held from PerformAction until CastComplete. Only the Heal type has an effect in this class.
    /// </summary>
    InitiativeBuffInstance initiativeBuff { get; set; }

    /// <summary>
    /// Set by ConsumeCosts from the measured pool change, and zeroed by OnCastBegin and by
    /// CastComplete.
    /// </summary>
    public float redManaUsedCasting { get; private set; }

    public float blueManaUsedCasting { get; private set; }

    /// <summary>
    /// The sum of both pools, exposed to snippets as manaUsedCasting.
    /// </summary>
    public float manaUsedCasting { get { return redManaUsedCasting + blueManaUsedCasting; } }

    public ItemInstance consumableItem { get; private set; }
	
	/// <summary>
	/// Accumulated per target by heal triggers. It is reset at the start of each heal trigger and
	/// by OnCastBegin.
	/// </summary>
	public float overhealAmount { get; private set; }
    
    /// <summary>
    /// The total number of buffs removed by dispel triggers since OnCastBegin.
    /// </summary>
    public int dispelledCount { get; private set; }

    /// <summary>
    /// Set only by ifHasBuff and read by later snippets through the countBuffs variable.
    /// </summary>
    int countBuffs { get; set; }


    /// <summary>
    /// Consumable uses show the item's name instead of the ability's, which matches the source name
    /// that applyBuff gives to buffs.
    /// </summary>
    public string name 
    {
        get { 
            return consumableItem != null ?
                consumableItem.record.name :
                record.name;
        }
    }
}
