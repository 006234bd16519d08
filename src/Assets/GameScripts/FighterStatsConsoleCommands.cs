/*
 * Adds two developer console commands through Tilde.ConsoleCommand attributes: "stats" writes a
 * fighter's current stats, derived crit and evade figures, rate modifiers, fight damage counters
 * and active buffs to the Unity log, and "activate_perk" turns on a perk for a fighter. Both
 * commands first check the id with FighterRecord.Find, then fetch the fighter's FighterStats from
 * GameState. Failures are reported with Debug.LogError rather than thrown.
 */
using UnityEngine;

public class FighterStatsConsoleCommands {
    [Tilde.ConsoleCommand("stats", "Show stats for the given hero")]
    public static void Command_Stats(string[] vals) {
        FighterRecord fighterRecord = FighterRecord.Find(vals[0]);
        if (fighterRecord == null) {
            Debug.LogErrorFormat("Can't find FighterRecord with id '{0}'", vals[0]);
            return;
        }

        // Passes true and uses the result without a null check, whereas activate_perk passes false
        // and checks for null.
        FighterStats stats = GameState.Instance.GetFighterStats(vals[0], true);
        Debug.LogFormat("** {0} **", stats.record.name);
        Debug.LogFormat("Level:     {0}", stats.level);
        Debug.LogFormat("XP:        {0}", stats.xp);
        Debug.LogFormat("Health:    {0}/{1}", stats.health, stats.maxHealth);
        Debug.LogFormat("DmgShield: {0}", stats.damageShield);
        Debug.LogFormat("Blue Mana: {0}/{1}", stats.blueMana, stats.maxBlueMana);
        Debug.LogFormat("Stamina:   {0}", stats.stamina);
        Debug.LogFormat("Will:      {0}", stats.will);
        Debug.LogFormat("AP:        {0}", stats.attackPower);
        Debug.LogFormat("MP:        {0}", stats.magicPower);
        Debug.LogFormat("PhysDef:   {0}", stats.physicalDefense);
        Debug.LogFormat("MgcDef:    {0}", stats.magicDefense);

        // The rating is computed once with both arguments 0 and reused for the percent chance, so
        // the two logged values agree.
        float critRating = stats.CalculateCritRating(0, 0);
        Debug.LogFormat("CritRating: {0:0}", critRating);
        Debug.LogFormat("Crit % Chance: {0:0.0}%", stats.CalculateCritPercentChance(critRating));
        Debug.LogFormat("CritDmgPct:{0}", stats.critDamagePercent);

        Debug.LogFormat("EvadeRating: {0:0}", stats.evadeRating);
        Debug.LogFormat("Evade % Chance: {0:0.0}%", stats.CalculateEvadePercentChance(-1f));
        Debug.LogFormat("Taunt:     {0}", stats.taunt);

        Debug.LogFormat("physicalDamageTakenMultiplier:  {0}", stats.physicalDamageTakenMultiplier);
        Debug.LogFormat("magicDamageTakenMultiplier:     {0}", stats.magicDamageTakenMultiplier);

        Debug.LogFormat("Haste Rating: {0}  Time*{1:0.000}", (int) stats.hasteRating, stats.timeMultiplier);
        // Printed only when nonzero, as a truncated whole percent; for example, 0.255 becomes 25%.
        if (stats.goldDropRateMod != 0f) {
            Debug.LogFormat("Gold Drop Rate Mod: {0}%", (int)(stats.goldDropRateMod * 100f));
        }
        // Printed only when the rate differs from 1; for example, 1.5 prints as 150%.
        if (stats.xpRate != 1f) {
            Debug.LogFormat("XP Rate: {0}%", (int)(stats.xpRate * 100f));
        }

        Debug.LogFormat("damageDealtDuringFight:    {0}", stats.damageDealtDuringFight);
        Debug.LogFormat("damageTakenDuringFight:    {0}", stats.damageTakenDuringFight);
        Debug.LogFormat("damageDealtWhileCasting:    {0}", stats.damageDealtWhileCasting);
        Debug.LogFormat("damageTakenWhileCasting:    {0}", stats.damageTakenWhileCasting);
        foreach (CombatBuffInstance buffInst in stats.attachedBuffs) {
            // Buffs marked for death are left out, so only the buffs still in effect are listed.
            if (!buffInst.markedForDeath) {
                Debug.LogFormat("Buff {0} - durationLeft={1} {2}, param1={3}, param2={4}", 
                                buffInst.record.id, buffInst.durationLeft, buffInst.record.durationType.ToString(),
                                buffInst.param1, buffInst.param2);
            }
        }
    }

    [Tilde.ConsoleCommand("activate_perk", "[fighter_id] [perk_id] - activates the given perk")]
    public static void Command_ActivatePerk(string[] vals) {
        // With fewer than two arguments, control falls straight through to the usage message.
        if (vals.Length >= 2) {
            FighterRecord fighterRecord = FighterRecord.Find(vals[0]);
            if (fighterRecord == null) {
                Debug.LogErrorFormat("Can't find FighterRecord with id '{0}'", vals[0]);
            } else {
                FighterStats stats = GameState.Instance.GetFighterStats(vals[0], false);
                if (stats == null) {
                    Debug.LogErrorFormat("Can't find fighterstats with id {0}", vals[0]);
                } else {
                    // Success is the only early return, so every failure above also ends by
                    // printing the usage line.
                    if (stats.ActivatePerk(vals[1])) {
                        return;
                    }

                    Debug.LogErrorFormat("Couldn't activate {0} for {1}. Is perk learned?", vals[1], vals[0]);
                }
            }
        }
        Debug.LogError("USAGE: activate_perk [fighter_id] [perk_id]");
    }
}
