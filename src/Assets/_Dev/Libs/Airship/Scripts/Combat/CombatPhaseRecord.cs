using System.Collections.Generic;
using BC;

/// <summary>
/// A phase of a (boss) fighter's fight. FighterRecord.phases lists them; the first is the starting phase.
/// CombatFighter switches to a phase when its start condition is met while the fighter is in one of its
/// startConditionPhases (any phase when the list is empty). Loaded from records|CombatPhaseRecords.
/// </summary>
public class CombatPhaseRecord : BaseRecord<CombatPhaseRecord>
{
    public enum StartCondition
    {
        None,                   ///< Never entered by itself (the starting phase, or switched to by an ability)
        PercentHealthBelow,     ///< Health percent at or below startConditionValue
        AllyDies,               ///< An ally dies
        AllAlliesDie            ///< The last ally dies
    }

    public StartCondition startCondition;
    public float startConditionValue;               ///< Health percent for PercentHealthBelow
    public List<CombatPhaseRecord> startConditionPhases = new List<CombatPhaseRecord>();    ///< Phases this one can be entered from; empty = any
    public bool interrupts;                     ///< Entering the phase interrupts what the fighter is doing
}
