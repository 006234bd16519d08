/*
 * Pairs a PerkRecord with an on/off flag and turns the record's description template into display
 * text. CalculateDescription finds each [expr] and {expr} span, evaluates it as an Expression
 * whose variables come from AddPerkDescriptionVariables, and splices the number back in. Square
 * brackets give whole numbers after FighterStats.RoundHealth, while braces give one decimal place.
 * Without a FighterStats the variables fall back to level 1, AP and MP of 0, and 1.0 for the other
 * values.
 */
using System;

using UnityEngine;
using BC;
using System.Text.RegularExpressions;


public class PerkInstance
{
    public PerkRecord record;
    public bool active;

    public PerkInstance(PerkRecord _record, bool _active)
    {
        record = _record;
        active = _active;
    }

    /// <summary>
    /// A null record prints "null" instead of throwing.
    /// </summary>
    public override string ToString()
    {
        return string.Format("PerkInstance {0}", record != null ? record.id : "null");
    }

    /// <summary>
    /// Percent stats become fractions, so a hotPercent of 150 gives hotPower 1.5.
    /// sourceLevelMultiplier is (1 + rate)^(level - 1): rate 0.1 at level 3 gives 1.21.
    /// </summary>
    private void AddPerkDescriptionVariables(FighterStats usingStats, Expression expr) {
        int level = (usingStats != null) ? usingStats.level : 1;
        // if we need more, copy over from ItemInstance.  Only added those I thought we might use
        expr.variables["AP"] = (usingStats != null) ? usingStats.attackPower : 0f;
        expr.variables["MP"] = (usingStats != null) ? usingStats.magicPower : 0f;
        expr.variables["sourceLevelMultiplier"] = Mathf.Pow(1.0f + Singleton<GlobalVars>.Instance.itemLevelStatGrowthRate, level - 1);
        expr.variables["hotPower"] = (usingStats != null) ? usingStats.hotPercent / 100.0f : 1.0f;
        expr.variables["bleedPower"] = (usingStats != null) ? usingStats.bleedDamageMultiplier : 1.0f;
        expr.variables["elementalPower"] = (usingStats != null) ? usingStats.elementalDamageMultiplier : 1.0f;
        expr.variables["damageShieldPower"] = (usingStats != null) ? usingStats.damageShieldPercent / 100.0f : 1.0f;
        expr.variables["healingPower"] = (usingStats != null) ? usingStats.healingPercent / 100.0f : 1.0f;
    }

    /// <summary>
    /// record must be non-null because its description is read at once.
    /// </summary>
    public string CalculateDescription(FighterStats usingStats = null) {
        string desc = record.description;
        Regex equationRegex = new Regex(@"\[(.+?)\]");
        Match equationMatch = equationRegex.Match(desc);
        // Each pass removes one bracket pair and then searches again from the start, so the loop
        // ends once none remain. Lazy .+? keeps "[a] and [b]" as two matches, and "[]" never
        // matches.
        while (equationMatch.Success) {
            Expression expr = new Expression(equationMatch.Groups[1].Value);
            AddPerkDescriptionVariables(usingStats, expr);
            float result = FighterStats.RoundHealth(expr.Evaluate());
            // Index - 1 is the position of '['. postGroup starts just after ']'. With AP 10, "Deal
            // [AP*2] damage" becomes "Deal 20 damage".
            string preGroup = desc.Substring(0, equationMatch.Groups[1].Index - 1);
            string postGroup = desc.Substring(equationMatch.Groups[1].Index + 1 + equationMatch.Groups[1].Length);
            desc = string.Format("{0}{1:0}{2}", preGroup, result, postGroup);
            equationMatch = equationRegex.Match(desc);
        }
       
        // Runs after every bracket span is resolved. With hotPower 1.25, "{hotPower*10}%" becomes
        // "12.5%".
        equationRegex = new Regex(@"\{(.+?)\}");
        equationMatch = equationRegex.Match(desc);
        while (equationMatch.Success) {
            Expression expr = new Expression(equationMatch.Groups[1].Value);
            AddPerkDescriptionVariables(usingStats, expr);
            float result = expr.Evaluate();
            string preGroup = desc.Substring(0, equationMatch.Groups[1].Index - 1);
            string postGroup = desc.Substring(equationMatch.Groups[1].Index + 1 + equationMatch.Groups[1].Length);
            desc = string.Format("{0}{1:0.0}{2}", preGroup, result, postGroup);
            equationMatch = equationRegex.Match(desc);
        }
        return desc;
    }
}
