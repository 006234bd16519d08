/*
 * Record for a dungeon skill. It holds localized text, an icon, targeting and animation enums,
 * stealth scaling factors, base charges, and a default and an alternate dungeon effect. The
 * maximum charges and the effect that is used both depend on values read from the FighterStats
 * that are passed in. SkillInstance pairs a record with a count of charges left.
 */
using System.Collections.Generic;

public class SkillRecord : BaseRecord<SkillRecord>
{
    public enum Type
    {
        None = 0,
        DisarmTrap = 1,
        PickLock = 2,
        Freeze = 3,
        SmashBreakable = 4,
        Stealth = 5
    }

    public enum TargetType
    {
        None = 0,
        Trap,
        Lock,
        Ground,
        Breakable,
        Point
    }

    public enum AnimTrigger
    {
        None = 0,
        Skill01,
        Skill02,
        Skill03,
        Skill04,
        Item
    }

    public BC.LocString name;
    public BC.LocString flavorText;

    public int requiredLevel;
    public int skillCharges = 3;

    //stats for stealth
    public float stealthMoveSpeedScaling = 0.5f;
    public float stealthAggroRangeScaling = 0.5f;

    public SkillRecord.TargetType targetType;

    public BC.ResourceRef<UnityEngine.Sprite> icon; // use this for action UI

    public SkillRecord.Type type;

    public SkillRecord.AnimTrigger animTrigger;

    // This is the record containing effects that will be applied to the dungeon..
    public BC.DungeonEffectRecord dungeonEffect;

    /// <summary>
    /// An alternative dungeon effect - used if the player has the skill mastery slot
    /// </summary>
    public BC.DungeonEffectRecord dungeonEffect02;

    /// <summary>
    /// Added once per point of dungeonSkillMastery on top of skillCharges.
    /// </summary>
    public int extraChargesPerDungeonSkillMastery;

    public override void OnCreationComplete()
    {
        base.OnCreationComplete();
    
        name = CreateLocString("name");
        flavorText = CreateLocString("flavorText");
    }

    /// <summary>
    /// Example: 3 base charges, mastery 2 and 1 extra per point give 5.
    /// </summary>
    public int GetMaxSkillCharges(FighterStats fs)
    {
        return this.skillCharges + (fs.dungeonSkillMastery * extraChargesPerDungeonSkillMastery);
    }

    /// <summary>
    /// The alternate effect is used only when dungeonSkillExpert is above 0 and dungeonEffect02 is
    /// set; otherwise the default is returned.
    /// </summary>
    public BC.DungeonEffectRecord GetDungeonEffect(FighterStats fs)
    {   
        if(fs.dungeonSkillExpert > 0 && dungeonEffect02 != null)
            return dungeonEffect02;
        return dungeonEffect;
    }

    public override System.Collections.Generic.IEnumerable<BC.ResourceRefBase> GetReferencedResources()
    {
        yield return icon;
    }

    /// <summary>
    /// Both effect fields are yielded as they are, including one that may be null.
    /// </summary>
    public override IEnumerable<BaseRecordType> GetReferencedRecords()
    {
        yield return dungeonEffect;
        yield return dungeonEffect02;
    }
}

/// <summary>
/// Pairs a skill record with the charges still available; nothing in this class sets or spends
/// them.
/// </summary>
public class SkillInstance
{
    public int skillChargesLeft;
    public SkillRecord record;
}
