/*
 * Models one buff or debuff attached to a fighter's stats: it holds the record, source, parameters
 * and remaining duration, and turns the record's expressions into a FighterStatsModifier. OnStart
 * creates that modifier and adds it to the target. OnEnd removes it and kills the looping visual
 * effect. Between those calls, outside callers report combat events through ProcessReady,
 * ProcessPerform, ProcessPerformEnd, OnTargetDeath and OnSourceDeath; these route into Proc and
 * TickDuration by ProcOrDurationType. Proc runs up to four trigger snippets that pick target
 * fighters and deal damage, heal, apply buffs, dispel, add mana or shields, or stun. Expiry only
 * sets markedForDeath, so removing the instance from the target is left to the caller.
 * CalculateDescription renders the record's description by evaluating bracketed expressions.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using BC;
using UnityEngine;
using Random = UnityEngine.Random;

public class CombatBuffInstance
{
    /// <summary>
    /// Only stored and exposed here; the applyBuff trigger passes it on to CastBuff, so buffs
    /// spawned by a proc keep the same cause.
    /// </summary>
    public enum Cause { Ability, Dungeon, Passive, Equipment, Item, Perk}

    CombatBuffRecord m_record;
    FighterStats m_target;
    FighterStats m_source;
    float m_param1;
    float m_param2;
    /// <summary>
    /// Captured once at construction, so heals from this buff use the source's healing percent at
    /// cast time; 100 when there is no source, which leaves heals unscaled.
    /// </summary>
    float m_healingPercentSnapshot;
    int m_sourceLevel;
    BC.LocString m_sourceName;

    Cause m_cause;

    /// <summary>
    /// float.MaxValue stands for "no dungeon time limit"; this class never counts it down, it only
    /// exposes it through dungeonDurationLeft.
    /// </summary>
    float m_dungeonDurationLeft;
    /// <summary>
    /// Counted in units of m_record.durationType; TickDuration only decrements it while it is above
    /// 0, so a value of 0 never expires by ticking.
    /// </summary>
    int m_durationLeft;
    /// <summary>
    /// Result of the health-range check in UpdateActive; callers read it through active, which also
    /// folds in m_markedForDeath.
    /// </summary>
    bool m_active;
    bool m_markedForDeath;

    /// <summary>
    /// The one looping effect spawned for the target; it is replaced on every respawn and destroyed
    /// by KillCombatEffect.
    /// </summary>
    GameObject m_combatEffectInstance;
    /// <summary>
    /// Null until OnStart and again after OnEnd; the stealthShader setter and DoUpdate skip their
    /// modifier work while it is null.
    /// </summary>
    FighterStatsModifier m_modifier;


    /// <summary>
    /// The target must be non-null, because UpdateActive reads its health at the end of
    /// construction.
    /// </summary>
    public CombatBuffInstance(FighterStats src, FighterStats trgt, CombatBuffRecord cbr, float parm1, float parm2, int sourceLvl, Cause caus, LocString sourcNam)
    {
        m_source = src;
        m_target = trgt;
        m_record = cbr;
        m_param1 = parm1;
        m_param2 = parm2;
        m_sourceLevel = sourceLvl;
        m_cause = caus;
        m_sourceName = sourcNam;

        // With no source, 100 percent means heal amounts pass through this factor unchanged.
        m_healingPercentSnapshot = (m_source != null) ? m_source.healingPercent : 100f;

        // A record dungeonDuration of 0 or less means unlimited.
        m_dungeonDurationLeft = (m_record.dungeonDuration > 0) ? m_record.dungeonDuration : float.MaxValue;
        m_durationLeft = m_record.duration;
        // Must run after m_durationLeft is set, because it may add one to it.
        SpecialActionDurationLogic();

        // m_active starts false, so if the health check passes here the looping effect and apply
        // callout are spawned immediately in the constructor.
        UpdateActive();
    }

    public override string ToString() { return String.Format("CombatBuffInstance {0}", (m_record != null ? m_record.id : "null")); }

    // Public properties

    public bool active { get { return !m_markedForDeath && m_active; } }
    public CombatBuffRecord record { get { return m_record; } }
    public FighterStats target { get { return m_target; } }
    public FighterStats source { get { return m_source; } }
    public LocString sourceName { get { return m_sourceName; } }
    public Cause cause { get { return m_cause; } }

    /// <summary>
    /// Write-only. It does nothing before OnStart, because the modifier does not exist yet. It asks
    /// the target to recompute its stealth shader only when the flag actually changes.
    /// </summary>
    bool stealthShader
    {
        set
        {
            if(modifier != null && modifier.stealthShader != value)
            {
                modifier.stealthShader = value;
                target.CalculateStealthShader();
            }
        }
    }

    /// <summary>
    /// Null outside Combat mode or when no BattleManager exists; many code paths below check for
    /// this before using it.
    /// </summary>
    public CombatFighter targetCombatFighter
    {
        get
        {
            if(GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Combat)
            {
                return (BattleManager.Exists) ? BattleManager.Instance.GetCombatFighterForFighterStats(target) : null;
            }
            return null;
        }
    }
    /// <summary>
    /// Resolved the same way as targetCombatFighter, but for the source; also null once
    /// OnSourceDeath has cleared the source.
    /// </summary>
    public CombatFighter sourceCombatFighter
    {
        get
        {
            if(GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Combat)
            {
                return (BattleManager.Exists) ? BattleManager.Instance.GetCombatFighterForFighterStats(source) : null;
            }
            return null;
        }
    }

    /// <summary>
    /// Set from outside; read only by GetTargets for the DamageSource, DamageTarget and Attacker
    /// trigger targets.
    /// </summary>
    public CombatFighter damageSource { get; set; } // this buff instance refers to the damage source
    public CombatFighter damageTarget { get; set; } // this buff instance refers to the damage target
    public CombatFighter attacker { get; set; } // this buff instance refers to the attacker

    /// the number of seconds left if this buff has a time-based duration during dungeon
    public float dungeonDurationLeft
    {
        get { return m_dungeonDurationLeft; }
        set { m_dungeonDurationLeft = value; }
    }
    /// the remaining duration of the buff in turns, actions, etc.
    public int durationLeft { get { return m_durationLeft; } private set { m_durationLeft = value; } }
    public bool markedForDeath { get { return m_markedForDeath; } set { m_markedForDeath = value; } }

    public float param1 { get { return m_param1; } private set { m_param1 = value; } }
    public float param2 { get { return m_param2; } private set { m_param2 = value; } }
    public int sourceLevel { get { return m_sourceLevel; } private set { m_sourceLevel = value; } }
    public float sourceHealingPercent { get { return m_healingPercentSnapshot; } private set { m_healingPercentSnapshot = value; } }

    GameObject combatEffectInstance { get { return m_combatEffectInstance; } set { m_combatEffectInstance = value; } }
    FighterStatsModifier modifier { get { return m_modifier; } set { m_modifier = value; } }

    /// <summary>
    /// Applies only to self-buffs in Actions units cast while the caster is mid-action. Example: a
    /// record duration of 2 becomes 3, and the ProcessPerformEnd tick for the action in progress
    /// brings it back to 2.
    /// </summary>
    void SpecialActionDurationLogic()
    {
        // buff goes up an extra turn so it doesn't immediately tick while it's casting. A bit hacky but whatever!
        if(m_record.durationType == CombatBuffRecord.ProcOrDurationType.Actions &&
                sourceCombatFighter != null &&
                sourceCombatFighter == targetCombatFighter &&
                sourceCombatFighter.IsPerformingAction())
            ++durationLeft;
    }

    /// Refreshes an existing instance, resetting its timer. Record and other buff parameters are unchanged.
    public void RefreshDuration()
    {
        durationLeft = m_record.duration;
        SpecialActionDurationLogic();
        stealthShader = m_record.stealthShader;
    }

    /// Called when the buff is instantiated and attached to a FighterStats.
    public void OnStart()
    {
        m_modifier = new FighterStatsModifier();
        stealthShader = m_record.stealthShader;

        // Modifier values are computed from the target's stats as they are at this moment; they
        // are recomputed later only by a proc on a record with recalculateModifiersOnProc.
        UpdateModifier();
        target.AddModifier(modifier);
    }

    public void SpawnCombatEffectIfActive()
    {
        if(active)
            SpawnCombatEffect();
    }

    /// The buff instantiates a looping combat effect that stays alive in combat until the buff is removed.
    void SpawnCombatEffect()
    {
        KillCombatEffect();

        if(GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Combat && targetCombatFighter != null)
        {
            List<GameObject> targetEffectInstances = new List<GameObject>();
            CombatEffectRecord.PlayCombatEffect(targetCombatFighter, m_record.combatEffect, targetEffectInstances, true);
            if(targetEffectInstances.Count > 0)
                combatEffectInstance = targetEffectInstances[0];
        }
    }

    void KillCombatEffect()
    {
        if(combatEffectInstance != null)
        {
            UnityEngine.Object.Destroy(combatEffectInstance);
            combatEffectInstance = null;
        }
    }


    /// Called each turn update.
    void UpdateActive()
    {
        bool wasActive = active;
        float percentMaxHealth = 100f * (target.health / target.maxHealth);
        if(m_record.activeWhenHealthPercentMin > 0 || m_record.activeWhenHealthPercentMax > 0f)
            m_active = (percentMaxHealth >= m_record.activeWhenHealthPercentMin && percentMaxHealth <= m_record.activeWhenHealthPercentMax) ? true : false;
        else
            m_active = true;

        bool isActive = active;
        // Only transitions matter: inactive to active spawns the effect and the apply callout, and
        // active to inactive kills the effect.
        if(!wasActive && isActive)
        {
            SpawnCombatEffect();
            if(m_record.applyCallout != null && GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Combat)
            {
                CombatFighter fighter = targetCombatFighter;
                if(fighter != null)
                    fighter.flyingTextManager.SpawnText(m_record.applyCallout);
            }
        }
        else if(wasActive && !isActive)
            KillCombatEffect();

        // buff might expire conditionally based on health
        if(m_record.expiresWhenHealthPercentBelow > float.Epsilon && percentMaxHealth < m_record.expiresWhenHealthPercentBelow)
        {
            ForceExpire();
        }

    }

    /// Updates and propagates reapplication of the FighterStatsModifier to the target stats.
    public void DoUpdate()
    {
        // Once marked, nothing more is evaluated; the caller is expected to remove the buff.
        if(m_markedForDeath) return;

        UpdateActive();

        if(modifier != null)
        {
            // The target's full stat recalculation runs only when the modifier's active flag
            // actually flips, not on every update.
            if(modifier.active != active)
            {
                modifier.active = active;
                target.Calculate();
            }
        }
    }

    /// Recalculate param values for the modifier, in case they've changed
    void UpdateModifier()
    {
        m_modifier.attackPowerMod = Calculate(m_record.attackPowerMod);
        m_modifier.magicPowerMod = Calculate(m_record.magicPowerMod);
        m_modifier.baseEvadeMod = Calculate(m_record.baseEvadeMod);
        m_modifier.baseCritMod = Calculate(m_record.baseCritMod);
        m_modifier.baseHasteMod = Calculate(m_record.baseHasteMod);
        m_modifier.scaledEvadeMod = Calculate(m_record.evadeMod);
        m_modifier.scaledCritMod = Calculate(m_record.critMod);
        m_modifier.scaledHasteMod = Calculate(m_record.hasteMod);
        m_modifier.critDamagePercentMod = Calculate(m_record.critDamagePercentMod);
        m_modifier.critDamageTakenPercentMod = Calculate(m_record.critDamageTakenPercentMod);
        m_modifier.tauntMod = Calculate(m_record.tauntMod);
        m_modifier.physicalDamageTakenMultiplier = Calculate(m_record.physicalDamageTakenMultiplier, 1f);
        m_modifier.magicDamageTakenMultiplier = Calculate(m_record.magicDamageTakenMultiplier, 1f);
        m_modifier.physicalDefenseMod = Calculate(m_record.physicalDefenseMod);
        m_modifier.magicDefenseMod = Calculate(m_record.magicDefenseMod);
        m_modifier.healingPercentMod = Calculate(m_record.healingPercentMod);
        m_modifier.healingReceivedPercentMod = Calculate(m_record.healingReceivedPercentMod);
        m_modifier.damageShieldPercentMod = Calculate(m_record.damageShieldPercentMod);
        m_modifier.hotPercentMod = Calculate(m_record.hotPercentMod);
        m_modifier.overchargeCarryoverMod = Calculate(m_record.overchargeCarryoverMod);
        m_modifier.staminaMod = Calculate(m_record.staminaMod);
        m_modifier.willMod = Calculate(m_record.willMod);
        m_modifier.goldDropRateMod = Calculate(m_record.goldDropRatePercentMod, 0) / 100f;
        m_modifier.xpRateMod = Calculate(m_record.xpRatePercentMod, 0) / 100f;
        m_modifier.stealthSpeedPercentMod = m_record.stealthSpeedPercentMod;
        m_modifier.bleedDamagePercentMod = m_record.bleedDamagePercentMod;
        m_modifier.elementalDamagePercentMod = m_record.elementalDamagePercentMod;
        m_modifier.manaToAPRatioMod = m_record.manaToAPRatioMod;
        m_modifier.armorToAPRatioMod = m_record.armorToAPRatioMod;
        m_modifier.staminaToAPRatioMod = m_record.staminaToAPRatioMod;
        m_modifier.bonusAPWhileDamageShieldMod = m_record.bonusAPWhileDamageShieldMod;
        m_modifier.dungeonSkillMasteryMod = m_record.dungeonSkillMasteryMod;
        m_modifier.dungeonSkillExpertMod = m_record.dungeonSkillExpertMod;

        m_modifier.makeUntargetable = m_record.makeUntargetable;
        m_modifier.makeUnkillable = m_record.makeUnkillable;
        m_modifier.makeStunImmune = m_record.makeStunImmune;
        m_modifier.splitDamageWithAllies = m_record.splitDamageWithAllies;
    }

    /// Called when the buff's appliers die. Some debuffs are set to be removed on source death, so this is used to expire them appropriately.
    public void OnSourceDeath()
    {
        if(m_record.removeOnSourceDeath)
        {
            m_source = null;
            m_markedForDeath = true;
        }
    }

    /// <summary>
    /// Deaths procs and ticks run before the removal flag is set; the tick alone may already expire
    /// the buff and fire its Expires proc.
    /// </summary>
    public void OnTargetDeath()
    {
        Proc( CombatBuffRecord.ProcOrDurationType.Deaths );
        TickDuration( CombatBuffRecord.ProcOrDurationType.Deaths );

        if(m_record.autoResHealthPercent > 0f)
            targetCombatFighter.autoResHealthPercent = m_record.autoResHealthPercent;

        if(m_record.removeOnTargetDeath)
            m_markedForDeath = true;
    }

    /// <summary>
    /// The GlobalVars override is checked before the source, so it forces crits even for sourceless
    /// buffs. Otherwise the chance comes from the source's stats; for example, percentChance 25
    /// passes when Random.Range(0, 100) falls below 25.
    /// </summary>
    public bool CritTest(int critMod)
    {
        // Allow crits all the time if an option in GlobalVars is set.
        if(Singleton<BC.GlobalVars>.Instance.combatAllCrits)
            return true;

        // Caster has no ability to crit.
        if(source == null)
            return false;

        // Test against crit percent chance.
        float critRating = source.CalculateCritRating(critMod);
        float percentChance = source.CalculateCritPercentChance(critRating);
        return (Random.Range(0f, 100f) < percentChance);
    }

    /// <summary>
    /// Stat variables come from the target, not the source (CalculateDescription uses source stats
    /// instead). percentHealthRemaining is a 0–1 fraction. The battle counts fall back to 0 when no
    /// BattleManager exists, and redManaSpent is 0 unless the target is currently casting.
    /// </summary>
    void AssignVariables(Expression expr)
    {
        expr.variables["param1"] = param1;
        expr.variables["param2"] = param2;
        expr.variables["sourceLevel"] = (float)sourceLevel;
        // Example: with a growth rate of 0.1, level 3 gives 1.1^2 = 1.21, and level 1 gives 1.
        expr.variables["sourceLevelMultiplier"] = Mathf.Pow( 1f + Singleton<GlobalVars>.Instance.itemLevelStatGrowthRate, sourceLevel - 1 );
        expr.variables["AP"] = target.attackPower;
        expr.variables["MP"] = target.magicPower;
        expr.variables["physicalDefense"] = target.physicalDefense;
		expr.variables["magicDefense"] = target.magicDefense;
        expr.variables["healthRemaining"] = target.health;
		expr.variables["percentHealthRemaining"] = target.health / target.maxHealth;
        expr.variables["maxHealth"] = target.maxHealth;
		expr.variables["stamina"] = target.stamina;
		expr.variables["will"] = target.will;

        float redMana = 0;
        if(targetCombatFighter != null && targetCombatFighter.casting != null)
            redMana = targetCombatFighter.casting.redManaUsedCasting;
        expr.variables["numEnemiesInWave"] = (float)((BattleManager.Exists) ? BattleManager.Instance.NumberEnemiesInCurrentWave() : 0);
        expr.variables["numDeadEnemies"] = (float)((BattleManager.Exists) ? BattleManager.Instance.NumberDeadEnemies() : 0);
        expr.variables["numDeadAllies"] = (float)((BattleManager.Exists && targetCombatFighter != null) ? BattleManager.Instance.NumberDeadAllies(targetCombatFighter) : 0);
        expr.variables["numChilledEnemies"] = (float)((BattleManager.Exists) ? BattleManager.Instance.NumberEnemiesWithBuffWithTag("chill") : 0);
        expr.variables["redManaSpent"] = redMana;
    }
    
    /// <summary>
    /// Null and empty expressions are told apart: null returns 1, empty returns deflt, and anything
    /// else is evaluated against the variables from AssignVariables.
    /// </summary>
    float Calculate(Expression expr, float deflt = 0f)
    {
        if(expr == null) return 1f; // null = unaffected. Empty = set to default.
        if(expr.IsEmpty) return deflt;

        AssignVariables(expr);
        return expr.Evaluate(deflt);
    }

    /// When the buff is removed from the target and dies, reverse any modifications
    public void OnEnd()
    {
        KillCombatEffect();

        target.RemoveModifier(modifier);
        m_modifier = null;
    }

    /// Called by another FighterStats when it is ready to perform an action.
    public void ProcessReady()
    {
        // Turns is one of the types that is both procced and ticked here.
        ProcAndTick(CombatBuffRecord.ProcOrDurationType.Turns);
    }

    /// Called (probably by a BattleLogic state) when the target fighter is performing the action pertaining to this buff.
    public void ProcessPerform()
    {
        // Lift stealth until our next turn
        stealthShader = false;

        // The extra Turns proc and tick here apply only to active buffs whose target is casting
        // something with a non-zero cast time; instant casts get none here.
        if(active)
        {
            if(targetCombatFighter != null && targetCombatFighter.casting != null && !(targetCombatFighter.casting.record.castTime == 0f))
                ProcAndTick(CombatBuffRecord.ProcOrDurationType.Turns);
        }
    }

    /// Called when an action's duration has expired and the target's effects are about to be applied.
    public void ProcessPerformEnd(AbilityRecord wasCasting)
    {
        // Actions is procced and ticked after every action, and the category checks below can each
        // add more. One ability can match several categories, for example an attack that also
        // heals.
        ProcAndTick(CombatBuffRecord.ProcOrDurationType.Actions);

        if(wasCasting != null)
        {
            if(wasCasting.IsAttack())
                TickDuration(CombatBuffRecord.ProcOrDurationType.Attacks);
            if(wasCasting.IsHeal())
                ProcAndTick(CombatBuffRecord.ProcOrDurationType.Heals);
            if(wasCasting.IsArcane())
                ProcAndTick(CombatBuffRecord.ProcOrDurationType.ArcaneCastCompletes);
        }
    }

    /// <summary>
    /// Proc runs before the tick, so a buff on its last unit still procs once before it expires and
    /// then fires its Expires proc.
    /// </summary>
    public void ProcAndTick(CombatBuffRecord.ProcOrDurationType type)
    {
        Proc(type);
        TickDuration(type);
    }

    public void Proc(CombatBuffRecord.ProcOrDurationType procType)
    {
        // Only the record's own procType can proc. Inactive buffs and buffs marked for death never
        // proc.
        if(procType != m_record.procType || !active) return;

        // attempt to proc
        if(Random.Range(0f, 100f) > m_record.procPercentChance) return;

        if(Singleton<BC.GlobalVars>.Instance.combatLog)
            Debug.LogFormat("{0}: PROC attached buff '{1}' (source of buff is {2})", targetCombatFighter.record.id, m_record.id, source != null ? source.record.id : "none");


        if(m_record.recalculateModifiersOnProc)
        {
            UpdateModifier();
            target.Calculate();
        }

        // Triggers run in order 1 to 4, and null or empty ones are skipped. If one of them calls
        // killThisBuff, the triggers after it still run in this pass.
        ProcSnippet(m_record.trigger01);
        ProcSnippet(m_record.trigger02);
        ProcSnippet(m_record.trigger03);
        ProcSnippet(m_record.trigger04);


    }

    /// Ticks the buff's duration.
    public void TickDuration(CombatBuffRecord.ProcOrDurationType durationType)
    {
        // Inactive buffs do not count down. Example: durationLeft 2 drops to 1, then to 0 on the
        // next matching tick, which expires the buff.
        if(durationType == m_record.durationType && active)
        {
            if(m_durationLeft > 0)
            {
                --m_durationLeft;
                if(m_durationLeft <= 0)
                    ForceExpire();
            }
        }
    }

    /// Make the buff ready to be removed from the target at the end of this turn
    void ForceExpire()
    {
        // Proc refuses once markedForDeath is set, so the Expires proc must fire before the flag
        // is set. The guard makes repeated calls harmless.
        if(!m_markedForDeath)
        {
            Proc(CombatBuffRecord.ProcOrDurationType.Expires);
            m_markedForDeath = true;
        }
    }

    /// <summary>
    /// Fills the list that the caller passes in, clearing it first. Null or dead entries from any
    /// case are removed at the end.
    /// </summary>
    void GetTargets(CombatBuffRecord.BuffTriggerTarget triggerTarget, List<CombatFighter> targets)
    {
        targets.Clear();
        switch(triggerTarget)
        {
            case CombatBuffRecord.BuffTriggerTarget.Attached:
                targets.Add(targetCombatFighter);
                break;
            case CombatBuffRecord.BuffTriggerTarget.AttachedPlusAllies:
                foreach(CombatFighter fighter in targetCombatFighter.team.fighters)
                    targets.Add(fighter);
                break;
            case CombatBuffRecord.BuffTriggerTarget.AttachedOnlyAllies:
                foreach(CombatFighter fighter in targetCombatFighter.team.fighters)
                    if(fighter != targetCombatFighter)
                        targets.Add(fighter);
                break;
            case CombatBuffRecord.BuffTriggerTarget.AttachedOnlyEnemies:
                // Enemies are already filtered to living ones here.
                Team enemies = BattleManager.Instance.GetOpposingTeam(targetCombatFighter.team.faction);
                for(int i=0; i<enemies.fighters.Count; ++i)
                    if(enemies.fighters[i].IsAlive())
                        targets.Add(enemies.fighters[i]);
                break;
            case CombatBuffRecord.BuffTriggerTarget.AttachedOnlyRandomAlly:
                // Excludes the attached fighter itself and picks one of the remaining living
                // allies uniformly; adds nothing if there are none.
                List<CombatFighter> allies_oneRandom = new List<CombatFighter>();
                foreach(CombatFighter fighter in targetCombatFighter.team.fighters)
                    if(fighter != null && fighter.IsAlive() && fighter != targetCombatFighter)
                        allies_oneRandom.Add(fighter);
                if(allies_oneRandom.Count > 0)
                    targets.Add(allies_oneRandom[Random.Range(0, allies_oneRandom.Count)]);
                break;
            // Unlike the random-ally case, the attached fighter itself can be chosen.
            case CombatBuffRecord.BuffTriggerTarget.AttachedLowestHealthAlly:
                float minHealth = float.MaxValue;
                CombatFighter lowestHealthFighter = null;
                foreach(CombatFighter fighter in targetCombatFighter.team.fighters)
                {
                    if(fighter != null && fighter.IsAlive() && fighter.stats.health < minHealth)
                    {
                        lowestHealthFighter = fighter;
                        minHealth = fighter.stats.health;
                    }
                }
                if(lowestHealthFighter != null)
                    targets.Add(lowestHealthFighter);
                break;
            // Damage is max health minus current health, and the attached fighter is included.
            // Ties keep the first found. If nobody is damaged, this falls back to the lowest
            // current health. Example: A at 100/100 and B at 80/80 both have 0 damage, so B is
            // chosen for its lower health.
            case CombatBuffRecord.BuffTriggerTarget.AttachedMostDamagedAlly:
                float maxDamage = float.MinValue;
                CombatFighter mostDamagedFighter = null;
                foreach(CombatFighter fighter in targetCombatFighter.team.fighters)
                {
                    if(fighter != null && fighter.IsAlive())
                    {
                        float damage = fighter.stats.maxHealth - fighter.stats.health;
                        if(damage > maxDamage)
                        {
                            mostDamagedFighter = fighter;
                            maxDamage = damage;
                        }
                    }
                }
                if(mostDamagedFighter != null)
                {
                    // if no characters were damaged, pass lowest health character
                    if(maxDamage == 0f)
                    {
                        float minHP = float.MaxValue;
                        foreach(CombatFighter fighter in targetCombatFighter.team.fighters)
                        {
                            if(fighter != null && fighter.IsAlive() && fighter.stats.health < minHP)
                            {
                                mostDamagedFighter = fighter;
                                minHP = fighter.stats.health;
                            }
                        }
                    }
                    targets.Add(mostDamagedFighter);
                }
                break;
            case CombatBuffRecord.BuffTriggerTarget.Source:
                targets.Add(sourceCombatFighter);
                break;
            case CombatBuffRecord.BuffTriggerTarget.SourcePlusAllies:
                if(sourceCombatFighter != null)
                    foreach(CombatFighter fighter in sourceCombatFighter.team.fighters)
                        targets.Add(fighter);
                break;
            case CombatBuffRecord.BuffTriggerTarget.SourceOnlyAllies:
                if(sourceCombatFighter != null)
                    foreach(CombatFighter fighter in sourceCombatFighter.team.fighters)
                        if(fighter != sourceCombatFighter)
                            targets.Add(fighter);
                break;
            case CombatBuffRecord.BuffTriggerTarget.DamageSource:
                if(damageSource != null)
                    targets.Add(damageSource);
                break;
            case CombatBuffRecord.BuffTriggerTarget.DamageSourcePlusAllies:
                if(damageSource != null)
                    foreach(CombatFighter fighter in damageSource.team.fighters)
                        targets.Add(fighter);
                break;
            case CombatBuffRecord.BuffTriggerTarget.DamageTarget:
                if(damageTarget != null)
                    targets.Add(damageTarget);
                break;
            case CombatBuffRecord.BuffTriggerTarget.DamageTargetPlusAllies:
                if(damageTarget != null)
                    foreach(CombatFighter fighter in damageTarget.team.fighters)
                        targets.Add(fighter);
                break;
            case CombatBuffRecord.BuffTriggerTarget.Attacker:
                if(attacker != null)
                    targets.Add(attacker);
                break;
            case CombatBuffRecord.BuffTriggerTarget.Killer:
                // killedBy may be null, in which case the final filter drops it.
                if(targetCombatFighter != null)
                    targets.Add(targetCombatFighter.killedBy);
                break;
        }

        // Remove invalid targets
        targets.RemoveAll(x => x == null || !x.IsAlive());
    }

    /// <summary>
    /// The snippet is evaluated against the buff's variables before its arguments are read. Its
    /// target defaults to Attached.
    /// </summary>
    void ProcSnippet(CodeSnippet trigger)
    {
        if(trigger == null || trigger.IsEmpty) return;

        this.AssignVariables(trigger);
        trigger.Evaluate(0f);

        CombatBuffRecord.BuffTriggerTarget gTarget = trigger.GetEnumArg<CombatBuffRecord.BuffTriggerTarget>("target", CombatBuffRecord.BuffTriggerTarget.Attached);

        // get the list of targets
        List<CombatFighter> gTargets = new List<CombatFighter>();
        GetTargets(gTarget, gTargets);

        // base amount to proc
        float gAmount = trigger.GetFloatArg("amount", 0f);

        // apply any scaling
        int gScaleToLevel = Mathf.FloorToInt(trigger.GetFloatArg("scaleToLevel", 0f));
        // Example: a rate of 0.05 with scaleToLevel 3 multiplies the amount by 1.05^2 = 1.1025.
        // Values of 0 or less skip scaling.
        if(gScaleToLevel > 0)
            gAmount *= UnityEngine.Mathf.Pow(1f + Singleton<BC.GlobalVars>.Instance.combatScaleToLevelRate, gScaleToLevel - 1);


        // Reject proc if a required buff not present on source
        CombatBuffRecord ifHazBuff = trigger.GetRecordArg<CombatBuffRecord>("ifSourceHasBuffName", false);
        // Targets are already resolved, but no effect is applied yet. Without a source, the proc
        // is always rejected.
        if( ifHazBuff != null)
        {
            if(source == null || null == source.attachedBuffs.Find(x => x.record == ifHazBuff) )
                return;
        }

        switch(trigger.functionName)
        {
            case "callout":
                // The amount is floored and passed along with the callout.
                CombatCalloutRecord gCalloutRecord = trigger.GetRecordArg<CombatCalloutRecord>("callout", true);
                foreach(CombatFighter fighter in gTargets)
                    fighter.flyingTextManager.SpawnText(gCalloutRecord, Mathf.FloorToInt(gAmount));
                break;

            // Each target takes the flat amount plus fractions of its own current and max health.
            // Example: amount 10 with percentOfMaxHealth 0.1 on 200 max health deals 30.
            case "damage":
                CombatFighter.ImpactType gMagnitude = trigger.GetEnumArg<CombatFighter.ImpactType>("impactType", CombatFighter.ImpactType.Light);
                CombatEffectRecord gEffectDamage = trigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                if(gEffectDamage == null) gEffectDamage = trigger.GetRecordArg<CombatEffectRecord>("impactEffect", false);

                CombatFighter.DamageType gDamageType = trigger.GetEnumArg<CombatFighter.DamageType>("type", CombatFighter.DamageType.Physical);
                bool gPiercing = trigger.GetBoolArg("piercing", false);
                CombatCalloutRecord gCalloutDamage = trigger.GetRecordArg<CombatCalloutRecord>("callout", false);
                CombatCalloutRecord gCalloutCrit = trigger.GetRecordArg<CombatCalloutRecord>("critCallout", false);
                if(gCalloutCrit == null)
                    gCalloutCrit = gCalloutDamage;
                float percentOfHealth = trigger.GetFloatArg("percentOfHealth", 0f);
                float percentOfMaxHealth = trigger.GetFloatArg("percentOfMaxHealth", 0f);
                CombatBuffRecord allowCritBuffRecord = trigger.GetRecordArg<CombatBuffRecord>("allowCritIfHasBuff", false);
                // A crit is possible only when allowCritIfHasBuff is given and the source carries
                // that buff. It is rolled once and shared by all targets.
                bool canCrit = source != null && allowCritBuffRecord != null && source.HasBuff(allowCritBuffRecord.id);
                bool gDamageCrits = canCrit && this.CritTest(0);

                // check normalizations
                bool isBleed = record.HasTag("bleed");
                bool isElemental = record.HasTag("elemental");
                foreach(CombatFighter fighter in gTargets)
                {
                    bool wasAlive = fighter.IsAlive();
                    float percentOfHealthDamage = percentOfHealth * fighter.stats.health;
                    float percentOfMaxHealthDamage = percentOfMaxHealth * fighter.stats.maxHealth;
                    float damageAmount = gAmount + percentOfHealthDamage + percentOfMaxHealthDamage;

                    // apply any normalization
                    if( isBleed && source != null )
                        damageAmount *= source.bleedDamageMultiplier;
                    if( isElemental && source != null )
                        damageAmount *= source.elementalDamageMultiplier;

                    // we may still crit if the critBuffRecord is enabled for it
                    // we apply the percentage AFTER we factor in any buff-percentages
                    if(gDamageCrits)
                    {
                        // The multiplier uses the source's crit damage plus the attached target's
                        // crit-taken modifier, not the hit fighter's, and never drops below 100.
                        // Example: 150 + 0 multiplies by 1.5; 80 is raised to 100, giving ×1.
                        float critPercent = Mathf.Max(source.critDamagePercent + target.critDamageTakenPercentMod, 100f);
                        damageAmount *= critPercent / 100f;
                    }

                    float dealtDamage = fighter.GotHit(sourceCombatFighter, damageAmount, gMagnitude, false, gDamageCrits, gPiercing, gDamageType,
                        (gDamageCrits) ? gCalloutCrit : gCalloutDamage);

                    // Whether the target died is judged by comparing alive status before and after
                    // GotHit.
                    bool gotKilled = wasAlive && !fighter.IsAlive();
                    if(sourceCombatFighter != null)
                        sourceCombatFighter.OnDamageDealt(fighter, dealtDamage, false, gotKilled, true);
                    if(gEffectDamage != null)
                        CombatEffectRecord.PlayCombatEffect(fighter, gEffectDamage);
                }
                break;

            // The heal is computed like damage, then scaled by the snapshot healing percent, the
            // receiver's healingReceivedPercent, the source's hotPercent for records tagged "hot",
            // and finally the crit multiplier. Example: 100 at 120, 100 and 110 percent gives 132.
            case "heal":
                CombatEffectRecord gEffectHeal = trigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                float gPercentOfHealthHealAmt = trigger.GetFloatArg("percentOfHealth", 0f);
                float gPercentOfMaxHealthHealAmt = trigger.GetFloatArg("percentOfMaxHealth", 0f);
                CombatBuffRecord healAllowCritBuffRecord = trigger.GetRecordArg<CombatBuffRecord>("allowCritIfHasBuff", false);
                bool healCanCrit = source != null && healAllowCritBuffRecord != null && source.HasBuff(healAllowCritBuffRecord.id);
                bool gHealCrits = healCanCrit && this.CritTest(0);

                // check normalizations
                bool isHot = record.HasTag("hot");
                foreach(CombatFighter fighter in gTargets)
                {
                    float gPercentOfHealthHealed = gPercentOfHealthHealAmt * fighter.stats.health;
                    float gPercentOfMaxHealthHealed = gPercentOfMaxHealthHealAmt * fighter.stats.maxHealth;

                    float healAmount = gAmount + gPercentOfHealthHealed + gPercentOfMaxHealthHealed;

                    // source healing percent
                    healAmount = healAmount * sourceHealingPercent / 100f;

                    // target healing percent
                    healAmount *= fighter.stats.healingReceivedPercent / 100f;

                    // normalizations
                    if(isHot && source != null)
                        healAmount *= source.hotPercent / 100f;

                    // modulate if crit
                    if(gHealCrits)
                    {
                        float critPercent = Mathf.Max(source.critDamagePercent + target.critDamageTakenPercentMod, 100f);
                        healAmount *= critPercent / 100f;
                    }

                    fighter.GotHealed(healAmount, gHealCrits);
                    if(gEffectHeal != null)
                        CombatEffectRecord.PlayCombatEffect(fighter, gEffectHeal);
                }
            break;

            // Does nothing without a source combat fighter. New buffs are cast from the source's
            // stats and carry over this buff's sourceLevel, cause and sourceName, with their own
            // param1 and param2 taken from the trigger.
            case "applyBuff":
                if(sourceCombatFighter != null)
                {
                    CombatEffectRecord gEffectBuff = trigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                    CombatBuffRecord gBuff = trigger.GetRecordArg<CombatBuffRecord>("buff", false);
                    if(gBuff != null)
                    {
                        float gBuffParam1 = trigger.GetFloatArg("param1", 0f);
                        float gBuffParam2 = trigger.GetFloatArg("param2", 0f);
                        foreach(CombatFighter fighter in gTargets)
                        {
                            sourceCombatFighter.stats.CastBuff(fighter.stats, gBuff, gBuffParam1, gBuffParam2, sourceLevel, cause, sourceName);
                            if(gEffectBuff != null)
                                CombatEffectRecord.PlayCombatEffect(fighter, gEffectBuff);
                        }
                    }
                }
                break;

            // Arguments are passed straight to DispelBuffs. The callout shows only when something
            // was dispelled, while the effect plays regardless.
            case "dispel":
                CombatEffectRecord gEffectDispel = trigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                CombatCalloutRecord gCalloutDispel = trigger.GetRecordArg<CombatCalloutRecord>("callout", false);
                CombatBuffRecord.BuffOrDebuff gBuffOrDebuff = trigger.GetEnumArg<CombatBuffRecord.BuffOrDebuff>("buffOrDebuff", CombatBuffRecord.BuffOrDebuff.Debuff);
                int gMaxToDispel = Mathf.FloorToInt(trigger.GetFloatArg("maxBuffsToDispel", 0f));
                string gTag = trigger.GetStringArg("tag", string.Empty);
                bool gOverrideDispellable = trigger.GetBoolArg("overrideDispellable", false);
                foreach(CombatFighter fighter in gTargets)
                {
                    if(fighter.IsAlive())
                    {
                        int gDispelled = fighter.stats.DispelBuffs(gBuffOrDebuff, gMaxToDispel, gOverrideDispellable, gTag);
                        if(gCalloutDispel != null && gDispelled > 0)
                            fighter.flyingTextManager.SpawnText(gCalloutDispel);
                        if(gEffectDispel != null)
                            CombatEffectRecord.PlayCombatEffect(fighter, gEffectDispel);
                    }
                }
                break;

            case "killThisBuff":
                // Marks this buff and fires its Expires proc.
                ForceExpire();
                break;

            // The amount, including any level scaling, goes to each target with the optional
            // callout.
            case "addRedMana":
                CombatCalloutRecord gCalloutRedMana = trigger.GetRecordArg<CombatCalloutRecord>("callout", false);
                CombatEffectRecord gEffectRedMana = trigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                foreach(CombatFighter fighter in gTargets)
                {
                    fighter.AddRedMana(gAmount, gCalloutRedMana);
                    if(gEffectRedMana != null)
                        CombatEffectRecord.PlayCombatEffect(fighter, gEffectRedMana);
                }
                break;

            case "addBlueMana":
                CombatCalloutRecord gCalloutBlueMana = trigger.GetRecordArg<CombatCalloutRecord>("callout", false);
                CombatEffectRecord gEffectBlueMana = trigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                foreach(CombatFighter fighter in gTargets)
                {
                    fighter.AddBlueMana(gAmount, gCalloutBlueMana);
                    if(gEffectBlueMana != null)
                        CombatEffectRecord.PlayCombatEffect(fighter, gEffectBlueMana);
                }
                break;

            // The amount is scaled once by the source's damageShieldPercent, for example 50 at 120
            // percent becomes 60, and that is added to every target's shield. The absorb effect
            // prefers absorbEffect and falls back to targetEffect; if neither is given, the
            // existing absorb effect is left unchanged.
            case "addDamageShield":
                CombatCalloutRecord gCalloutShield = trigger.GetRecordArg<CombatCalloutRecord>("callout", false);
                CombatEffectRecord gEffectShield = trigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                CombatEffectRecord gEffectShieldAbsorb = trigger.GetRecordArg<CombatEffectRecord>("absorbEffect", false);
                if(source != null)
                    gAmount *= source.damageShieldPercent / 100f;
                foreach(CombatFighter fighter in gTargets)
                {
                    if(gCalloutShield != null)
                        fighter.flyingTextManager.SpawnText(gCalloutShield);
                    fighter.stats.damageShield += gAmount;
                    if(gEffectShield != null)
                        CombatEffectRecord.PlayCombatEffect(fighter, gEffectShield);
                    if(gEffectShieldAbsorb != null)
                        fighter.damageShieldAbsorbEffect = gEffectShieldAbsorb;
                    else if(gEffectShield != null)
                        fighter.damageShieldAbsorbEffect = gEffectShield;
                }
                break;

            case "stun":
                CombatCalloutRecord gCalloutStun = trigger.GetRecordArg<CombatCalloutRecord>("callout", false);
                CombatEffectRecord gEffectStun = trigger.GetRecordArg<CombatEffectRecord>("targetEffect", false);
                float gDuration = trigger.GetFloatArg("duration", 0f);
                foreach(CombatFighter fighter in gTargets)
                {
                    // Immune targets get only a callout looked up by id, with no stun and no
                    // effect.
                    if(fighter.stats.stunImmune)
                        fighter.flyingTextManager.SpawnText("stun-immune-callout");
                    else
                    {
                        if(gCalloutStun != null)
                            fighter.flyingTextManager.SpawnText(gCalloutStun);
                        fighter.Stun(gDuration);
                        if(gEffectStun != null)
                            CombatEffectRecord.PlayCombatEffect(fighter, gEffectStun);
                    }
                }
                break;

            default:
                // Reached for any unrecognized function name; the exception escapes the proc.
                throw new Exception(String.Format("Unknown buff trigger function '{0}'", trigger.functionName));
        }
    }

    /// <summary>
    /// The localized string is used as a format string, with {0} filled by the remaining duration.
    /// </summary>
    public string CalculateDurationText()
    {
        string text = Singleton<BC.Localization>.Instance.Get("Buffs/DurationType/" + m_record.durationType.ToString());
        return string.Format(text, durationLeft);
    }

    /// <summary>
    /// Unlike AssignVariables, these variables come from the source's stats, defaulting to 0
    /// without a source. Square-bracket expressions are replaced first, then braces. Each pass
    /// replaces the first match and searches again until none remains.
    /// </summary>
    public string CalculateDescription()
    {
        string text = (string)m_record.description;
        Regex regex;

        // substitute rounded value first [ ... ]
        regex = new Regex(@"\[(.+?)\]");
        while(true)
        {
            Match match = regex.Match(text);
            if(!match.Success) break;

            Expression expr = new Expression(match.Groups[1].Value);

            expr.variables["param1"] = param1;
            expr.variables["param2"] = param2;
            expr.variables["AP"] = source != null ? source.attackPower : 0f;
            expr.variables["MP"] = source != null ? source.magicPower : 0f;
            expr.variables["healingPower"] = sourceHealingPercent / 100f;
            expr.variables["hotPower"] = source != null ? source.hotPercent / 100f : 0f;
            expr.variables["bleedPower"] = source != null ? source.bleedDamageMultiplier : 0f;
            expr.variables["elementalPower"] = source != null ? source.elementalDamageMultiplier : 0f;
            expr.variables["sourceLevelMultiplier"] = Mathf.Pow(1f + Singleton<GlobalVars>.Instance.itemLevelStatGrowthRate, sourceLevel - 1);
            expr.variables["damageShieldPower"] = source != null ? source.damageShieldPercent / 100f : 0f;
            // Rounded and floored at 1, then printed as an integer. Example: param1 2.4 in
            // "[param1*2]" gives 4.8, shown as 5; a result of 0.3 shows as 1.
            float x = Mathf.Max(1f, Mathf.Round(expr.Evaluate(0f)));
            // Index - 1 drops the opening bracket, and the end offset skips past the closing one.
            string start = text.Substring(0, match.Groups[1].Index- 1);
            string end = text.Substring(match.Groups[1].Index + 1 + match.Groups[1].Length);
            text = String.Format( "{0}{1:0}{2}", start, x, end);
        }

        // substitute to value next { ... }
        regex = new Regex(@"\{(.+?)\}");
        while(true)
        {
            Match match = regex.Match(text);
            if(!match.Success) break;

            // Brace expressions see fewer variables than square ones; healingPower, hotPower and
            // the other power variables are absent here.
            Expression expr = new Expression(match.Groups[1].Value);
            expr.variables["param1"] = param1;
            expr.variables["param2"] = param2;
            expr.variables["AP"] = source != null ? source.attackPower : 0f;
            expr.variables["MP"] = source != null ? source.magicPower : 0f;
            expr.variables["sourceLevelMultiplier"] = Mathf.Pow(1f + Singleton<GlobalVars>.Instance.itemLevelStatGrowthRate, sourceLevel - 1);
            float x = expr.Evaluate(0f);
            string start = text.Substring(0, match.Groups[1].Index - 1);
            string end = text.Substring(match.Groups[1].Index + 1 + match.Groups[1].Length);
            // Printed with one decimal and no rounding floor. Example: "{param1}" with param1 2.5
            // becomes "2.5".
            text = String.Format( "{0}{1:0.0}{2}", start, x, end);
        }
        return text;
    }
}
