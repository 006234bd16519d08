/*
 * Holds one fighter's live state: level, XP, health, mana, damage shield, equipment slots, skill
 * charges, perk selections and the buffs on it. It derives every combat stat from its
 * FighterRecord. Calculate is the hub: it rebuilds all derived stats from the record's per-level
 * values, the equipped items and the active modifiers, then shifts current health and mana by
 * however much their maximums moved. Level changes, equipment changes and perk changes each
 * rebuild their own buffs before or alongside a Calculate. Buffs are removed in two steps: they
 * are first flagged markedForDeath, and only PurgeDeadBuffs takes them out of the lists. Write and
 * Read handle the save format and must keep the same field order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using BC;

public class FighterStats
{
	// major properties of this object should not be serialized directly;
	// they are the benefits of all other major stuff, like what equipment/skills a fighter has
	private FighterRecord m_record;
	private bool m_isHero;
	private bool m_isUnlocked;
	private bool m_isInParty;

	/// <summary>
	/// Both start at 1. The level setter only ever raises m_maxLevelAchieved, so skills and
	/// abilities gated on it stay unlocked after ForceLevel moves the fighter down.
	/// </summary>
	private int m_level = 1;
	private int m_maxLevelAchieved = 1;
	private int m_xp;
	private float m_health;
	private float m_maxHealth;
	/// <summary>
	/// Health owed from a drop in max health that would have pushed health below zero. Calculate
	/// keeps the fighter at 1 health and stores the negative remainder here, then adds it back on
	/// the next recalculation. Level refills reset it to 0.
	/// </summary>
	private float m_recalculateHealthDeficit;
	private float m_damageShield;
	private float m_maxDamageShield;
	private float m_blueMana;
	private float m_maxBlueMana;
	private float m_maxTotalMana;
	/// <summary>
	/// Same carry-over as the health deficit, but for blue mana that a drop in maxBlueMana would
	/// have pushed below zero.
	/// </summary>
	private float m_recalculateBlueManaDeficit;
	private float m_redMana;
	private float m_manaMax;
	private int m_perkPoints;

	/// <summary>
	/// One slot per item type, each at index 0. GetEquipped, AttemptToEquip and Calculate find
	/// slots by type, so the order of this list only affects the order of the saved data.
	/// </summary>
	private List<EquippedItem> m_equipped = new List<EquippedItem>();
	/// <summary>
	/// The order of steps matters. Calculate must run before health and blue mana are assigned,
	/// because both setters clamp to maximums that are 0 until Calculate sets them. The slots are
	/// added after that first Calculate, so it sees no gear. Skills, perks and passive buffs come
	/// last, because they need the buff lists and the computed stats. Any exception goes to
	/// FatalError.Halt instead of leaving a half-built fighter.
	/// </summary>
	public FighterStats(FighterRecord record, int _level=1)
	{
		try
		{
			// These lists are created first, because Calculate and the perk methods iterate them.
			modifiers = new List<FighterStatsModifier>();
			allPerkInstances = new List<PerkInstance>();
			skillInstances = new List<SkillInstance>();
			perkSelectPoints = new Dictionary<PerkRecord.PerkCategory, int>();

			m_record = record;

			// Add Ref count to the record UI Resources
			// This prevents the resource from being unloaded
			// until we no longer need it
			if (m_record != null)
			{
				m_record.AddRefUIResources();
			}

			// Assigning through the property also seeds maxLevelAchieved. XP and perk points then
			// start at the minimum for that level.
			level = _level;
			m_xp = Singleton<LevelXP>.Instance.GetMinXPForLevel(level);
			m_perkPoints = Singleton<PerkPointsManager>.Instance.GetMinPerkPointsForLevel(level);

			Calculate();
			// The record's modifier is a percent offset from full. For example, -20 gives (100 -
			// 20) / 100 = 0.8, so the fighter starts at 80% of maxHealth; the same scheme sets the
			// starting blue mana.
			float startingHealthAmt = (100.0f + record.startingHealthPercentModifier) / 100.0f;
			health = maxHealth * startingHealthAmt;
			float startingManaAmt = (100.0f + record.startingManaPercentModifier) / 100.0f;
			blueMana = maxBlueMana * startingManaAmt;

			m_equipped.Add(new EquippedItem {itemType = ItemRecord.Type.Weapon, index = 0});
			m_equipped.Add(new EquippedItem {itemType = ItemRecord.Type.Armor, index = 0});
			m_equipped.Add(new EquippedItem {itemType = ItemRecord.Type.Ring, index = 0});
			m_equipped.Add(new EquippedItem {itemType = ItemRecord.Type.Neck, index = 0});
			m_equipped.Add(new EquippedItem {itemType = ItemRecord.Type.Trinket, index = 0});

			attachedBuffs = new List<CombatBuffInstance>();
			castBuffs = new List<CombatBuffInstance>();

			// LoadSkills grants the skills unlocked at this level with full charges. ReloadPerks
			// builds one inactive instance per record perk. CalculatePerks applies perk buffs, for
			// heroes only. Passive buffs are cast last, with cause Passive, so the perk and
			// equipment refreshes, which filter by cause, never remove them.
			LoadSkills();
			ReloadPerks();
			CalculatePerks();

			ApplyPassiveBuffs();
		}
		catch (System.Exception e)
		{
			FatalError.Halt(e);
		}
	}
	
	/// <summary>
	/// onEquipmentChanged fires inside OnEquipmentChanged after the equipment buffs are rebuilt but
	/// before Calculate. onStatsChanged fires at the end of every Calculate.
	/// </summary>
	public UnityEngine.Events.UnityEvent onEquipmentChanged = new UnityEngine.Events.UnityEvent();
	public UnityEngine.Events.UnityEvent onCalculate = new UnityEngine.Events.UnityEvent();
	public UnityEngine.Events.UnityEvent onStatsChanged = new UnityEngine.Events.UnityEvent();

	//|FighterStats
	private List<FighterStatsModifier> modifiers{ get; set; }
    /// <summary>
    /// A weighted blend of the fighter's level and the power of its gear, rebuilt at the end of
    /// each Calculate.
    /// </summary>
    public float adjustedLevel { get; private set; }

	//need this for OverrideStatusEffect dismissal condition
	public float damageDealtWhileCasting { get; set; }
	public float damageTakenWhileCasting { get; set; }
	public float enemyHealthChangePctHigh { get; set; }
	/// <summary>
	/// OnDamageDealt folds amount / target maxHealth into these while casting, keeping the largest
	/// and smallest ratios seen.
	/// </summary>
	public float enemyHealthChangePctLow { get; set; }
	public int killsPerformedWhileCasting { get; set; }
	public int critsPerformedWhileCasting { get; set; }
    /// <summary>
    /// TakeDamage adds the rounded amount before the god-mode and shield checks, so damage the
    /// shield absorbs is counted as well.
    /// </summary>
    public float damageDealtDuringFight { get; set; } // used for stats
    public float damageTakenDuringFight { get; set; } // used for stats

	// major properties of this object should not be serialized directly;
	public FighterRecord record
	{
		get
		{
			return m_record;
		}
	}

	public bool isUnlocked
	{
		get
		{
			return m_isUnlocked;
		}
		// Every true assignment raises the achievement check, even when the fighter was already
		// unlocked. Read writes the field directly, so loading a save raises nothing.
		set
		{
			m_isUnlocked = value;
			if (value)
			{
				Singleton<SimpleEventSystem>.Instance.NotifyEvent("checkForAchievements");
			}
		}
	}

	public bool isInParty
	{
		get
		{
			return m_isInParty;
		}
		set
		{
			m_isInParty = value;
		}
	}

	/// <summary>
	/// Strictly above zero. The health setter and Calculate keep health at 0 or above, so a dead
	/// fighter reads exactly 0.
	/// </summary>
	public bool IsAlive()
	{
		return this.health > 0.0f;
	}

	public int level
	{
		get
		{
			return m_level;
		}
		private set
		{
			m_level = value;
			m_maxLevelAchieved = Mathf.Max(m_maxLevelAchieved, m_level);
		}
	}

	public int maxLevelAchieved
	{
		get
		{
			return m_maxLevelAchieved;
		}
	}

	public int xp
	{
		get
		{
			return m_xp;
		}
	}

	public float damageShield
	{
		get
		{
			return m_damageShield;
		}
		set
		{
			// The upper bound comes from Calculate as a global percent of max health, so a shield
			// can never exceed that share.
			m_damageShield = Mathf.Clamp(value, 0, maxDamageShield);
		}
	}
	public float maxDamageShield
	{
		get
		{
			return m_maxDamageShield;
		}
	}

	public float health
	{
		get
		{
			return m_health;
		}
		set
		{
			// Revive and the level refills go through this clamp. Calculate instead moves m_health
			// directly by the change in max health.
			m_health = Mathf.Clamp(value, 0, maxHealth);
		}
	}
	public float maxHealth
	{
		get
		{
			return m_maxHealth;
		}
	}
	public float healthPercent
	{
		get
		{
			// Guards the division: a fighter whose max health is 0 reports 0% instead of NaN.
			if (maxHealth > 0)
				return ((float)health) / maxHealth;
			return 0;
		}
	}

    public float blueMana
    {
        get
        {
            return m_blueMana;
        }
        set
        {
			float amt = Mathf.Clamp(value, 0, maxBlueMana);
			m_blueMana = amt;
			// Re-running the red mana setter re-clamps red to maxTotalMana - blueMana, so gaining
			// blue mana can squeeze out red mana. For example, with a total cap of 150, blue at
			// 100 and red at 50, setting blue to 120 cuts red to 30.
			redMana = redMana; // recalc max red mana
        }
    }
	public float maxBlueMana
	{
		get
		{
			return m_maxBlueMana;
		}
		private set
		{
			m_maxBlueMana = value;
		}
	}

	public float maxTotalMana
	{
		get
		{
			return m_maxTotalMana;
		}
		private set
		{
			m_maxTotalMana = value;
		}
	}

	public float redMana
	{
		get
		{
			return m_redMana;
		}
		set
		{
			// Red mana only fills the space between the blue mana and the total cap, and never
			// goes below 0.
			float amt = Mathf.Clamp(value, 0, maxTotalMana - blueMana);
			m_redMana = amt;
		}
	}

	public float totalMana
    {
        get
        {
			return m_redMana + m_blueMana;
        }
    }

	/// <summary>
	/// One pool in GameState is shared by the whole party. Fighters outside the party read 0 and
	/// their writes are dropped, so the limit gains in TakeDamage, OnDamageDealt and ConsumeMana do
	/// nothing for them.
	/// </summary>
	public float limit
	{
		get
		{
			return (isInParty ? Singleton<GameState>.Instance.heroLimitPool : 0.0f);
		}
		set
		{
			if(isInParty)
			{
				Singleton<GameState>.Instance.heroLimitPool = value;
			}
		}
	}

	public float stamina
	{
		get; private set;
	}
	public float will
	{
		get; private set;
	}
    public float attackPower
    {
        get;
        private set;
    }
    public float magicPower
    {
        get;
        private set;
	}
	public float baseCrit
	{
		get;
		private set;
	}
    /// <summary>
    /// Flat crit bonus from gear and modifiers, added after baseCrit has been scaled for level.
    /// </summary>
    public float scaledCritMod
    {
        get;
        private set;
    }
	public float baseHaste
	{
		get;
		private set;
	}
    public float scaledHasteMod
    {
        get;
        private set;
    }
    /// <summary>
    /// ScaleHaste(baseHaste, level) plus the flat haste bonus. Calculate turns it into
    /// timeMultiplier.
    /// </summary>
    public float hasteRating
    {
        get;
        private set;
    }
	public float timeMultiplier
	{
		get;
		private set;
	}
	public float baseEvade
	{
		get;
		private set;
	}
    public float scaledEvadeMod
    {
        get;
        private set;
    }
    /// <summary>
    /// ScaleEvade(baseEvade, level) plus the flat evade bonus. CalculateEvadePercentChance uses it
    /// by default.
    /// </summary>
    public float evadeRating
    {
        get;
        private set;
    }
	public float critDamagePercent
	{
		get; private set;
	}
	public float critDamageTakenPercentMod
	{
		get; private set;
	}
	public float taunt
	{
		get; private set;
	}
	public float physicalDamageTakenMultiplier
	{
		get; private set;
	}
	public float magicDamageTakenMultiplier
	{
		get; private set;
	}
    public float physicalDefense
    {
        get;
        private set;
    }
    public float magicDefense
    {
        get;
        private set;
    }
    public float healingPercent
    {
        get;
        private set;
    }
	public float healingReceivedPercent
	{
		get; private set;
	}
	public float damageShieldPercent
    {
        get;
        private set;
    }
    public float hotPercent
    {
        get;
        private set;
    }
    public float overchargeCarryover
    {
        get;
        private set;
    }
    public float goldDropRateMod
    {
        get;
        private set;
    }
	public float xpRate
	{
		get;
		private set;
	}
	public float stealthSpeedMultiplier
    {
        get;
        private set;
    }
    public float bleedDamageMultiplier
    {
        get;
        private set;
    }
    public float elementalDamageMultiplier
    {
        get;
        private set;
    }
    public float manaToAPRatio
    {
        get;
        private set;
    }
    public float armorToAPRatio
    {
        get;
        private set;
    }
    public float staminaToAPRatio
    {
        get;
        private set;
    }
    public float bonusAPWhileDamageShield
    {
        get;
        private set;
    }
    public int dungeonSkillMastery
    {
        get;
        private set;
    }
    public int dungeonSkillExpert
    {
        get;
        private set;
    }
    public bool untargetable
    {
        get;
        private set;
    }
    public bool unkillable
    {
        get;
        private set;
    }
    public bool stunImmune
    {
        get;
        private set;
    }
    public bool splitDamageWithAllies
    {
        get;
        private set;
    }
    public bool stealthShader
    {
        get;
        private set;
    }
    /// <summary>
    /// Divisors that convert damage taken, damage dealt or red mana spent into limit. Each grows
    /// with level, so a higher-level hero needs more of each for the same gain. A value of 0 turns
    /// the gain off at its call site.
    /// </summary>
    private float damageTakenToLimitRatio
    {
        get;
        set;
    }
    private float damageDealtToLimitRatio
    {
        get;
        set;
    }
    private float redManaUsedToLimitRatio
    {
        get;
        set;
    }

	/// <summary>
	/// For each category, the total selectPointCost of the perks selected in it. ActivatePerk and
	/// DeactivatePerk adjust it, ReloadPerks zeroes it, and CalculatePerks compares it against
	/// bonusPointCost.
	/// </summary>
	public Dictionary<PerkRecord.PerkCategory, int> perkSelectPoints
	{
		get;
		private set;
	}
	public List<PerkInstance> allPerkInstances
	{
		get;
		private set;
	}
	public List<SkillInstance> skillInstances
	{
		get;
		private set;
	}

    public int maxCategoryPerkPoints
    {
        get
        {
            return 100;
        }
    }
    public int totalPerkPoints
    {
        get
        {
			return m_perkPoints;
        }
    }
    /// <summary>
    /// Recomputed only by CalculatePerks, which returns early for non-heroes, so it stays 0 for
    /// them.
    /// </summary>
    public int usedPerkPoints
    {
        get;
        private set;
    }
    public int remainingPerkPoints
	{
		get
		{
			return totalPerkPoints - usedPerkPoints;
		}
	}

	/// <summary>
	/// Buffs sitting on this fighter. castBuffs holds the buffs this fighter cast, possibly on
	/// others. PurgeDeadBuffs removes marked entries from both lists but calls OnEnd only for
	/// attached ones.
	/// </summary>
	public List<CombatBuffInstance> attachedBuffs
	{
		get;
		private set;
	}
	public List<CombatBuffInstance> castBuffs
	{
		get;
		private set;
	}

    public override string ToString()
    {
        return string.Format("FighterStats {0}", record.id);
    }

    /// <summary>
    /// Only active buffs with time left are counted down, by the frame's deltaTime. A buff at 0 or
    /// less on entry is never ticked or expired here. A buff that runs out is marked and purged in
    /// the same call.
    /// </summary>
    public void DungeonUpdate()
    {
        foreach (var buff in attachedBuffs)
        {
            if (buff.active)
            {
                if (buff.dungeonDurationLeft > 0)
                {
                    buff.dungeonDurationLeft -= Time.deltaTime;
                    if (buff.dungeonDurationLeft <= 0)
                    {
                        buff.markedForDeath = true;
                    }
                }
            }
        }

        PurgeDeadBuffs();
    }

    /// <summary>
    /// Drops every buff whose record has removeOutsideDungeon, whether or not it is active.
    /// </summary>
    public void OnDungeonExit()
    {
		for (int i = 0; i < attachedBuffs.Count; ++i)
        {
            if (attachedBuffs[i].record.removeOutsideDungeon)
            {
                attachedBuffs[i].markedForDeath = true;
            }
        }
        PurgeDeadBuffs();
    }
    public void WorldMapUpdate()
    {
        PurgeDeadBuffs();
    }

	/// <summary>
	/// Only the active flag is checked, so a buff marked for death still counts until it is purged.
	/// </summary>
	public bool HasBuff(string buffID)
	{
		foreach (CombatBuffInstance buffInst in attachedBuffs)
		{
            if (buffInst.active)
            {
                if (buffInst.record.id == buffID)
                {
                    return true;
                }
            }
		}
		return false;
	}
	public bool HasBuffWithTag(string buffTag)
	{
		foreach (CombatBuffInstance buffInst in attachedBuffs)
		{
            if (buffInst.active)
            {
                if (buffInst.record.HasTag(buffTag))
                {
                    return true;
                }
            }
		}
		return false;
	}

    /// <summary>
    /// Compares records by reference, not by id.
    /// </summary>
    bool HasSkillInstance(SkillRecord skillRec)
    {
		foreach (SkillInstance inst in skillInstances)
        {
            if (inst.record == skillRec)
            {
                return true;
            }
        }
        return false;
    }
	/// <summary>
	/// Uses the highest level ever reached, not the current one, so losing levels keeps skills.
	/// </summary>
	public bool HasUnlockedSkill(SkillRecord skillRec)
	{
		return (maxLevelAchieved >= skillRec.requiredLevel);
	}
    /// <summary>
    /// The minimum level is checked against maxLevelAchieved, but the cap is checked against the
    /// current level. A maxLevel of 0 or less means no cap. For example, with requiredLevel 5 and
    /// maxLevel 10, a fighter now at level 12 fails even though it once qualified.
    /// </summary>
    public bool HasUnlockedAbility(AbilityRecord abilityRecord)
    {
        return (
			(maxLevelAchieved >= abilityRecord.requiredLevel) &&
			(abilityRecord.maxLevel <= 0 || level <= abilityRecord.maxLevel) &&
			(abilityRecord.requiredPerk == null || HasActivePerk(abilityRecord.requiredPerk)) &&
			(abilityRecord.disallowedPerk == null || !HasActivePerk(abilityRecord.disallowedPerk)) &&
            (abilityRecord.requiredProgression == null || abilityRecord.requiredProgression.IsUnlocked()));
    }

	/// <summary>
	/// Every unlocked skill is rebuilt with full charges, so all spent charges are refilled.
	/// </summary>
	public void RestoreSkills()
	{
		skillInstances.Clear();
		LoadSkills();
	}

    /// <summary>
    /// Existing instances keep their remaining charges. Only newly unlocked skills are added, each
    /// with its maximum charge count.
    /// </summary>
    public void LoadSkills()
    {
        // add skills we don't already have
        foreach (SkillRecord skillRec in record.skills)
        {
            if (HasUnlockedSkill(skillRec) && !HasSkillInstance(skillRec))
            {
				var inst = new SkillInstance();
				inst.record = skillRec;
				inst.skillChargesLeft = skillRec.GetMaxSkillCharges(this);
				skillInstances.Add(inst);
            }
        }
    }

    /// <summary>
    /// The growth compounds with level. For example, with a critRate of 0.05, level 3 gives base ×
    /// 1.05² = base × 1.1025, and level 1 returns the base unchanged. Haste and evade scale the
    /// same way with their own rates.
    /// </summary>
    public float ScaleCrit(float baseCrit, int level)
    {
        return baseCrit * Mathf.Pow(1f + record.critRate, level - 1);
    }
    public float ScaleHaste(float baseHaste, int level)
    {
        return baseHaste * Mathf.Pow(1f + record.hasteRate, level - 1);
    }
    public float ScaleEvade(float baseEvade, int level)
    {
        return baseEvade * Mathf.Pow(1f + record.evadeRate, level - 1);
    }

    /// <summary>
    /// A forLevel of 0 or less means the current level. The fighter's own crit is clamped to [0,
    /// the scaled global maximum], then the enemy's modifier, scaled to the same level, is added
    /// without a clamp, so it can push the rating below zero.
    /// </summary>
    public float CalculateCritRating(int critMod = 0, int forLevel = 0)
    {
        if (forLevel <= 0)
        {
            forLevel = level;
        }

		var critStatMax = ScaleCrit(Singleton<GlobalVars>.Instance.combatMaxCritStat, forLevel);
        float myCritStat = ScaleCrit(baseCrit, forLevel) + scaledCritMod;
        myCritStat = Mathf.Clamp(myCritStat, 0, critStatMax);
        float enemyCritMod = ScaleCrit(critMod, forLevel);
        float critRating = myCritStat + enemyCritMod;
        return critRating;
    }
    public float CalculateCritPercentChance(float critRating)
    {
        // The reference is the level-scaled 10, so a rating of 10 at level 1 gives 1.0 and a
        // rating of 5 gives 0.5. The result has a floor of 0 but no cap, and it always uses the
        // current level, even when the rating was built for another level.
        float critStatRef = ScaleCrit(10.0f, level);
        float critChance = Mathf.Max(0, critRating / critStatRef);
        return critChance;
    }
    public float CalculateEvadePercentChance(float useEvadeRating = -1.0f)
    {
        // The default of -1 is a sentinel. Any value at or below -1 means the fighter's own
        // evadeRating.
        if (useEvadeRating <= -1.0f)
        {
            useEvadeRating = evadeRating;
        }
		float evadeStatRef = ScaleEvade(10.0f, level);
		// Same scale as crit, but the result is capped by the global maxEvadePercentChance.
		float evadeChance = Mathf.Clamp(useEvadeRating / evadeStatRef, 0.0f, Singleton<GlobalVars>.Instance.maxEvadePercentChance);
		return evadeChance;
    }
    /// <summary>
    /// Computes 1 + haste / (level-scaled 1 × 1000). For example, haste 250 at level 1 gives 1.25.
    /// The result has a floor of 0.5, so haste of -600, which would give 0.4, still returns 0.5.
    /// </summary>
    public float CalculateTimeMultiplier(float useHasteRating)
    {
        float hasteStatRef = ScaleHaste(1.0f, level);
        var timeMod = 1.0f + useHasteRating / (hasteStatRef * 1000);
        return Mathf.Max(0.5f, timeMod);
    }

	public void Revive(float newHealth)
	{
		health = newHealth;
	}

    /// <summary>
    /// Rounding is followed by a floor of 1, so zero, negative or fractional hits smaller than 0.5
    /// still count as 1. Mathf.Round sends exact halves to the even integer.
    /// </summary>
    public static float RoundHealth(float health)
    {
		return Mathf.Max(1f, Mathf.Round(health));
    }

    /// <summary>
    /// The order matters. The amount is rounded first, so it is always at least 1. The fight total
    /// and the limit are then credited, and buffs that end on damage are marked for death. Only
    /// after that does god mode return 0. The damage shield absorbs first and anything left lowers
    /// health. The return value is what reached health: for example, a shield of 30 against 50
    /// damage empties the shield, takes 20 health and returns 20.
    /// </summary>
    public float TakeDamage(float amount)
    {
        amount = RoundHealth(amount);
        damageTakenDuringFight += amount;

        if (record.IsHero() && damageTakenToLimitRatio > 0)
        {
            limit += amount / damageTakenToLimitRatio;
        }
        if (amount > 0)
        {
            foreach (var buff in attachedBuffs)
            {
                // Only marked here. They stay attached until the next PurgeDeadBuffs.
                if (buff.record.removeOnDamageTaken)
                {
                    buff.markedForDeath = true;
                }
            }
        }

		if(BehaviourSingleton<BattleManager>.Exists && BehaviourSingleton<BattleManager>.Instance.godMode)
		{
			return 0;
		}

        if (damageShield >= amount)
        {
            damageShield -= amount;
			return 0;
        }
        amount -= damageShield;
        damageShield = 0;

        // An unkillable fighter can be brought down to 1 health but no lower.
        if (unkillable)
        {
            health = Mathf.Max(1, health - amount);
        }
        else
        {
            health -= amount;
        }
        return amount;
    }
    /// <summary>
    /// Compares the fraction of health left against a global threshold.
    /// </summary>
    public bool IsHealthCritical()
    {
		return health / maxHealth < Singleton<GlobalVars>.Instance.healthPercentCritical;
    }
    /// <summary>
    /// Updates the casting statistics and the limit, then fires the proc triggers on this fighter's
    /// buffs. Hit and crit procs need an enemy target, damage dealt while casting, and damage that
    /// did not come from a buff. Kill procs need none of these.
    /// </summary>
    public void OnDamageDealt(CombatFighter damageTarget, float amount, bool isCasting, bool isCrit, bool isKill, bool isFromBuff, bool awardLimit)
    {
        if (isCasting)
        {
			damageDealtWhileCasting += amount;
            if (isCrit)
            {
				critsPerformedWhileCasting = critsPerformedWhileCasting + 1;
            }
            if (isKill)
            {
                killsPerformedWhileCasting = killsPerformedWhileCasting + 1;
            }
            enemyHealthChangePctHigh = Mathf.Max(enemyHealthChangePctHigh, amount / damageTarget.stats.maxHealth);
            enemyHealthChangePctLow = Mathf.Min(enemyHealthChangePctLow, amount / damageTarget.stats.maxHealth);
        }

        if (record.IsHero() && awardLimit && damageDealtToLimitRatio > 0)
        {
            limit += amount / damageDealtToLimitRatio;
        }

        // Buff procs run only when this stats object has a fighter in the current battle. Without
        // one, only the counters and the limit are updated.
        var myFighter = BehaviourSingleton<BattleManager>.Instance.GetCombatFighterForFighterStats(this);
        if (myFighter != null)
        {
            bool isAttack = myFighter.damagedEnemyThisAttack;
            for (int i = 0; i < attachedBuffs.Count; ++i)
            {
                var buff = attachedBuffs[i];

                if (damageTarget != null && 
					damageTarget.team != myFighter.team && 
                    isCasting && 
                    !isFromBuff)
                {
                    // The target is exposed to the buff only for the length of these procs, then
                    // cleared.
                    buff.damageTarget = damageTarget;
                    buff.ProcAndTick(CombatBuffRecord.ProcOrDurationType.DoHits);
                    if (isCrit)
                    {
                        buff.ProcAndTick(CombatBuffRecord.ProcOrDurationType.DoCrits);
                    }
                    // damagedEnemyThisAttack stays false for the whole loop, so on the first
                    // damage of an attack every qualifying buff gets its Attacks proc. The flag is
                    // set after the loop, which stops later damage in the same attack from firing
                    // Attacks again.
                    if (!myFighter.damagedEnemyThisAttack && myFighter.casting != null && myFighter.casting.record.IsAttack())
                    {
                        isAttack = true;
                        buff.Proc(CombatBuffRecord.ProcOrDurationType.Attacks);
                    }
                    buff.damageTarget = null;
                }
                if (isKill)
                {
                    buff.ProcAndTick(CombatBuffRecord.ProcOrDurationType.Kills);
                }
            }
            if (isAttack && !myFighter.damagedEnemyThisAttack)
            {
                myFighter.damagedEnemyThisAttack = isAttack;
            }
        }
    }

    /// <summary>
    /// Duplicates are refused, so a modifier can never be counted twice.
    /// </summary>
    public void AddModifier(FighterStatsModifier modifier)
    {
        if (!modifiers.Contains(modifier))
        {
            modifiers.Add(modifier);
            Calculate();
        }
    }

    public void RemoveModifier(FighterStatsModifier mod)
    {
        if (modifiers.Remove(mod))
        {
            Calculate();
        }
    }

    /// <summary>
    /// Sets the level directly, moves XP to the new level's minimum, and adds the perk points for
    /// the gap between the two levels. RestoreLostPerkPoints then guarantees at least the minimum
    /// for the new level. Skills are fully restored and perks and stats rebuilt. The refill of
    /// health and mana, and the clearing of both deficits, come after Calculate so they use the new
    /// maximums.
    /// </summary>
    public void ForceLevel(int newLevel)
    {
		int oldLevel = level;
		int xpForNewLevel = Singleton<LevelXP>.Instance.GetMinXPForLevel(newLevel);
        level = newLevel;
        m_xp = xpForNewLevel;
        AddPerkPoints(Singleton<PerkPointsManager>.Instance.GetPerkPointsBetweenLevels(oldLevel, newLevel));
		if (oldLevel < PerkPointsManager.PerksUnlockedLevel && level >= PerkPointsManager.PerksUnlockedLevel)
		{
			ProgressionRecord.UnlockRecord("perks");
		}
		RestoreLostPerkPoints();
        RestoreSkills();
        CalculatePerks();
        Calculate();
        SetNewFlags(oldLevel, level);
        health = maxHealth;
        blueMana = maxBlueMana;
        m_recalculateHealthDeficit = 0.0f;
        m_recalculateBlueManaDeficit = 0.0f;
    }

    /// <summary>
    /// Tags content first reached in the range (oldLevel, newLevel]. When the new level is not
    /// above the old one, the range is empty and nothing is tagged.
    /// </summary>
    public void SetNewFlags(int oldLevel, int newLevel)
    {
		if (oldLevel < PerkPointsManager.PerksUnlockedLevel && newLevel >= PerkPointsManager.PerksUnlockedLevel)
		{
			ProgressionRecord.UnlockRecord("perks");
		}

		foreach (SkillRecord skillRec in record.skills)
        {
            if (skillRec.requiredLevel <= newLevel && skillRec.requiredLevel > oldLevel)
            {
                UIBehaviourSingleton<TutorialManager>.Instance.AddNewTag(TutorialManager.NewItemType.DungeonAbility, skillRec.id);
            }
        }
        foreach (AbilityRecord card in record.cards)
        {
            if (card.requiredLevel <= newLevel && card.requiredLevel > oldLevel)
            {
                UIBehaviourSingleton<TutorialManager>.Instance.AddNewTag(TutorialManager.NewItemType.CombatAbility, card.id);
            }
        }
        foreach (PerkRecord perk in record.perks)
		{
			if (perk.levelLearned <= newLevel && perk.levelLearned > oldLevel)
            {
                UIBehaviourSingleton<TutorialManager>.Instance.AddNewTag(TutorialManager.NewItemType.Perk, perk.id);
            }
        }
    }

	/// <summary>
	/// Can cross several levels in one call. For example, at level 3, where level 4 needs 100 XP
	/// and level 5 needs 250, going from 90 to 290 XP ends at level 5. Levels stop at the global
	/// maximum, but XP keeps building past it.
	/// </summary>
	public bool AddXP(int xpToAdd)
	{
		int oldLevel = level;

		// no such thing as negative XP
		xpToAdd = Mathf.Max(0, xpToAdd);
		
		m_xp += xpToAdd;

		bool didLevelUp = false;
		while (level < Singleton<GlobalVars>.Instance.maxFighterLevel && m_xp >= Singleton<LevelXP>.Instance.GetMinXPForLevel(level+1))
		{
			level++;
			didLevelUp = true;
		}

		if (didLevelUp)
		{
			if (oldLevel < PerkPointsManager.PerksUnlockedLevel && level >= PerkPointsManager.PerksUnlockedLevel)
			{
				ProgressionRecord.UnlockRecord("perks");
			}
			// The points are added directly, not through AddPerkPoints, so the maxPerkPoints cap
			// does not apply here.
			m_perkPoints += Singleton<PerkPointsManager>.Instance.GetPerkPointsBetweenLevels(oldLevel, level);
			LoadSkills();
			CalculatePerks();
			Calculate();

			if (Singleton<GlobalVars>.Instance.onLevelUpRestoreHealth)
			{
				health = maxHealth;
				m_recalculateHealthDeficit = 0.0f;
			}
			if (Singleton<GlobalVars>.Instance.onLevelUpRestoreMana)
			{
				blueMana = maxBlueMana;
				m_recalculateBlueManaDeficit = 0.0f;
			}
			if (Singleton<GlobalVars>.Instance.onLevelUpRestoreSkills)
			{
				RestoreSkills();
			}
		}

		// The game statistics record the XP even when no level was gained, both in total and per
		// fighter id.
		if (Singleton<GameState>.Exists)
		{
            Singleton<GameState>.Instance.IncreaseGameplayStat("xpEarned", xpToAdd);
            Singleton<GameState>.Instance.IncreaseGameplayStat("xpEarned", record.id, xpToAdd);
		}

        return didLevelUp;
    }

	/// <summary>
	/// Can only raise the points to the minimum for the current level, never lower them.
	/// </summary>
	public void RestoreLostPerkPoints()
	{
		int minPointsForLevel = Singleton<PerkPointsManager>.Instance.GetMinPerkPointsForLevel(level);
		if (m_perkPoints < minPointsForLevel)
		{
			m_perkPoints = minPointsForLevel;
		}
	}

    /// <summary>
    /// Red mana is spent first. When red is strictly greater than the cost, only red drops.
    /// Otherwise red is emptied and the rest comes from blue, which its setter keeps at 0 or above.
    /// For example, red 20, blue 50 and a cost of 30 leave red 0, blue 40 and 20 red spent. Only
    /// the red spent feeds the limit.
    /// </summary>
    public void ConsumeMana(float amt, bool awardLimit = true)
    {
        float consumedRedMana = 0;
        if (redMana > amt)
        {
            redMana -= amt;
            consumedRedMana = amt;
        }
        else
        {
            consumedRedMana = redMana;
            amt -= redMana;
            redMana = 0;
            blueMana -= amt;
        }
        if (record.IsHero() && redManaUsedToLimitRatio > 0 && awardLimit)
        {
            limit += consumedRedMana / redManaUsedToLimitRatio;
        }
	}

    public float MitigateDamage(int sourceFighterLevel, float damage, bool isPiercing, CombatFighter.DamageType damageType)
	{
        if (!isPiercing)
        {
            float armorStat = 0;
            if (damageType == CombatFighter.DamageType.Magic)
            {
                armorStat = magicDefense;
			}
			else
			{
                armorStat = physicalDefense;
			}
			// A source at level 1 uses the full armor value. Each level above 1 divides the armor
			// by (1 + growth rate) once more, so stronger attackers get through more of it.
			float armorRequirement = armorStat * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.combatArmorRequirementPerLevelGrowthRate, 1 - sourceFighterLevel);
			// The reduction approaches the global maximum percent as armor grows. For example,
			// with a 75% maximum, a growth rate of 0.01 and armor 10, the reduction is 0.75 × (1 -
			// 1/1.01¹⁰⁰) ≈ 0.75 × 0.63 ≈ 0.47, so about 53% of the damage passes. With zero armor
			// the reduction is 0.
			float damageMult = Singleton<GlobalVars>.Instance.combatDamageMitigationMaxPercent*0.01f * (1 - 1 / Mathf.Pow(1 + Singleton<GlobalVars>.Instance.combatDamageMitigationGrowthRate, armorRequirement*10));
			damage *= (1 - damageMult);
		}

		float physicalMod = 1.0f;
        if(damageType == CombatFighter.DamageType.Magic)
        {
            physicalMod = magicDamageTakenMultiplier;
        }
        else
        {
            physicalMod = physicalDamageTakenMultiplier;
        }
		// Piercing damage skips armor, and its taken-multiplier is raised to at least 1, so it can
		// be amplified but never reduced.
		if(isPiercing)
		{
			physicalMod = Mathf.Max(1.0f, physicalMod);
		}
		damage *= physicalMod;

		// Rounded with RoundHealth, so even fully mitigated damage deals at least 1.
		damage = RoundHealth(damage);

        return damage;
	}

    /// <summary>
    /// Each passive buff from the record is cast on this fighter with zero params, source level 1
    /// and cause Passive.
    /// </summary>
    public void ApplyPassiveBuffs()
    {
		foreach (var cbr in record.passiveBuffs)
		{
			CastBuff(
				this,
                cbr,
				0f,
				0f,
				1,
				CombatBuffInstance.Cause.Passive);
		}
    }
    /// <summary>
    /// Rebuilds all buffs with cause Perk. The old ones are marked and purged first, so perks that
    /// were switched off lose their buffs. Buffs from active perks and from every unlocked bestiary
    /// perk are then recast. The bestiary ones go to every non-monster, whatever perks it holds.
    /// </summary>
    public void ApplyPerkBuffs()
    {
        if (record.IsMonster())
        {
            return;
        }

        // Turn off all perk buffs, as they may have not met the conditions
        // to be applied
        foreach (var item in attachedBuffs)
        {
			
			if (item.cause == CombatBuffInstance.Cause.Perk)
			{
				item.markedForDeath = true;
			}
        }

        PurgeDeadBuffs();
		
        foreach (PerkInstance inst in GetActivePerkInstances())
        {
            foreach (var cbr in inst.record.buffs)
            {
                CastBuff(
                    this,
                    cbr,
					0f,
					0f,
                    1,
                    CombatBuffInstance.Cause.Perk);
            }
        }

        foreach(var beastPerk in Singleton<BestiaryManager>.Instance.GetUnlockedBeastPerks())
        {
            foreach (var cbr in beastPerk.buffs)
            {
                CastBuff(
                    this,
                    cbr,
                    0f,
                    0f,
                    1,
                    CombatBuffInstance.Cause.Perk);
            }
        }
    }
    /// <summary>
    /// Handles food, duplicates and stacking. Casting a food marks every food already on the
    /// target, including stacks of the same food, so the new food starts a fresh stack. With
    /// ignoreDups, an existing copy blocks the cast and only its effect is shown. Otherwise every
    /// existing stack's duration is refreshed. A new instance is then added if the stack is below
    /// maxStackSize. If it is full, the stack with the shortest dungeon timer is reset instead.
    /// </summary>
    public void CastBuff(
        FighterStats targetFighter,
        CombatBuffRecord cbr,
		float param1,
		float param2,
        int sourceLevel,
        CombatBuffInstance.Cause cause,
		LocString sourceName = null)
    {
        if (cbr.isFood)
        {
            var foodBuffs =
                (from x in targetFighter.attachedBuffs
                 where !x.markedForDeath &&
                 x.record.isFood
                 select x).ToList();
            foreach (var foodBuff in foodBuffs)
            {
                // remove all foods, even stacks of the same food
                foodBuff.markedForDeath = true;
            }
        }

        // Check for existing buffs first
        var foundBuffs =
            (from x in targetFighter.attachedBuffs
             where !x.markedForDeath &&
             x.record.id == cbr.id
             select x).ToList();
        if (foundBuffs.Count > 0 && cbr.ignoreDups)
        {
            // hide and ignore
            foundBuffs[0].SpawnCombatEffectIfActive();
            return;
        }
        foreach (var fb in foundBuffs)
        {
            fb.RefreshDuration();
        }

        if (foundBuffs.Count < cbr.maxStackSize)
        {
            // create new one with unique id
            var buffInstance = new CombatBuffInstance(
                this,
                targetFighter,
                cbr,
				param1, param2,
                sourceLevel,
                cause,
				sourceName);
            castBuffs.Add(buffInstance);
            targetFighter.AttachBuff(buffInstance);
            buffInstance.OnStart();
            foundBuffs.Add(buffInstance);
        }
        else
        {
            if (foundBuffs.Count > 0)
            {
                // hide and ignore
                foundBuffs[0].SpawnCombatEffectIfActive();

            }
            // Found our dup buff cap, refresh
            CombatBuffInstance shortestBuff = null;
            float shortestBuffDuration = float.MaxValue;
            foreach (var foundBuff in foundBuffs)
            {
                if (foundBuff.dungeonDurationLeft < shortestBuffDuration)
                {
                    shortestBuffDuration = foundBuff.dungeonDurationLeft;
                    shortestBuff = foundBuff;
                }
            }
			if (shortestBuff != null)
			{
                // A record with no dungeon duration gets float.MaxValue, so the reset stack never
                // expires by time.
                shortestBuff.dungeonDurationLeft = cbr.dungeonDuration > 0 ? cbr.dungeonDuration : float.MaxValue;
            }
        }

        // Fires at every cast that leaves the stack exactly full, including casts onto a stack
        // that was already full. For example, with a maximum of 3 and two stacks present, the
        // third is created and all three fire AtMaxStacks.
        if (foundBuffs.Count == cbr.maxStackSize)
        {
            foreach (var fb in foundBuffs)
            {
                fb.ProcAndTick(CombatBuffRecord.ProcOrDurationType.AtMaxStacks);
            }
        }
    }
    public void AttachBuff(CombatBuffInstance buffInstance)
    {
		var generic = new GenericContainer();
		generic.Set<FighterStats>("targetFighter", this);
		generic.Set<CombatBuffInstance>("buff", buffInstance);
        // The event is raised before the buff is added, so listeners see attachedBuffs without it.
        Singleton<SimpleEventSystem>.Instance.NotifyEvent("fighterRecievedBuff", generic);

		attachedBuffs.Add(buffInstance);
    }

	/// <summary>
	/// A maxBuffs of 0 or less means no limit, and an empty tag matches any buff. The limit counts
	/// distinct buff records, not instances, and every stack of a chosen record is dispelled. For
	/// example, with two stacks of A, one of B and a limit of 1, one record is kept at random and
	/// the count returned is 2 if A is chosen. Buffs are only marked here, not purged.
	/// </summary>
	public int DispelBuffs(CombatBuffRecord.BuffOrDebuff buffOrDebuff, int maxBuffs, bool overrideDispellable, string tag)
	{
		if(maxBuffs <= 0)
		{
			maxBuffs = int.MaxValue;
		}

		// collect buffs that meet our conditions
		List<CombatBuffInstance> eligibleBuffs = new List<CombatBuffInstance>();
		for(int i = 0; i < attachedBuffs.Count; ++i)
		{
			CombatBuffInstance buffInst = attachedBuffs[i];
			if(buffInst.markedForDeath)
			{
				continue;
			}
			if(!overrideDispellable && !buffInst.record.dispellable)
			{
				continue;
			}
			if(tag != "" && !buffInst.record.HasTag(tag))
			{
				continue;
			}
			if(buffInst.record.buffOrDebuff != buffOrDebuff)
			{
				continue;
			}
			eligibleBuffs.Add(buffInst);
		}

		// convert buffInst to buffRec and do our distinct
		List<CombatBuffRecord> eligibleBuffRecs = 
			(from x in eligibleBuffs select x.record).Distinct().ToList();

		// remove all but the maximum number of buffs allowed
		while(eligibleBuffRecs.Count > maxBuffs)
		{
			int index = UnityEngine.Random.Range(0, eligibleBuffRecs.Count);
			eligibleBuffRecs.RemoveAt(index);
		}

		// go back through eligibleBuffs and flip things we did not remove
		int numDispelled = 0; 
		foreach(var eb in eligibleBuffs)
		{
			if(eligibleBuffRecs.Contains(eb.record))
			{
				++numDispelled;
				eb.markedForDeath = true;
			}
		}

		return numDispelled;
	}

    /// <summary>
    /// OnEnd runs for each marked attached buff before the removal. castBuffs entries are removed
    /// without OnEnd, because their end is handled through the target's own attached list.
    /// </summary>
    public void PurgeDeadBuffs()
    {
		for(int i = 0; i < attachedBuffs.Count; ++i)
		{
			if(attachedBuffs[i].markedForDeath)
			{
				attachedBuffs[i].OnEnd();
			}
		}
        attachedBuffs.RemoveAll(x => x.markedForDeath);
        castBuffs.RemoveAll(x => x.markedForDeath);
    }

    /// <summary>
    /// Fails when the item's record refuses this fighter at its current level, or when the item in
    /// the slot cannot be removed. A replaced item goes back to the inventory, and
    /// OnEquipmentChanged runs once for that removal and again for the new item.
    /// </summary>
    public bool AttemptToEquip(ItemInstance itemInstance)
    {
        if (!itemInstance.record.CanFighterEquip(record, level))
        {
            return false;
        }
		foreach (EquippedItem equipped in m_equipped)
		{
			if (equipped.itemType == itemInstance.record.type)
			{
                if (equipped.itemInstance != null)
                {
					if(!AttemptToUnequip(equipped.itemInstance))
					{
						return false;
					}
                }
				equipped.itemInstance = itemInstance;
                OnEquipmentChanged();
                return true;
			}
		}
        return false;
    }

    /// <summary>
    /// Matches the exact item by reference, clears its slot, returns it to the GameState inventory
    /// and recalculates. Returns false if no slot holds that item.
    /// </summary>
    public bool AttemptToUnequip(ItemInstance itemInstance)
    {
		foreach (EquippedItem equipped in m_equipped)
		{
			if (equipped.itemInstance == itemInstance)
			{
                equipped.itemInstance = null;
                Singleton<GameState>.Instance.inventory.AddItem(itemInstance,false);
                OnEquipmentChanged();
                return true;
			}
		}
        return false;
    }
    /// <summary>
    /// Empties every slot without returning the items to the inventory, unlike UnequipAllGear, then
    /// recalculates once.
    /// </summary>
    public void StripEquipment()
    {
		foreach (EquippedItem equipped in m_equipped)
		{
			equipped.itemInstance = null;
		}

        OnEquipmentChanged();
    }

	/// <summary>
	/// A null record clears the slot. The same record just has its power reset to the fighter's
	/// level. A different record replaces the current item with the matching inventory item, or
	/// with a new instance if there is none. Power is set after equipping, and OnEquipmentChanged
	/// is called again so the equipment buffs are recast at that power.
	/// </summary>
	public void TestEquip(ItemRecord.Type equipSlotType, ItemRecord itemRecord)
	{
		ItemInstance currItem = GetEquipped(equipSlotType, 0);

		if (itemRecord == null)
		{
			if (currItem != null)
			{
				AttemptToUnequip(currItem);
			}
			return;
		}

		if (currItem != null)
		{
			if (currItem.record == itemRecord)
			{
				currItem.itemPowerLevel = level;
				OnEquipmentChanged();
				return;
			}
			else
			{
				AttemptToUnequip(currItem);
			}
		}

		currItem = Singleton<GameState>.Instance.inventory.FindItem(itemRecord.id);
		if (currItem == null)
		{
			currItem = new ItemInstance(itemRecord, 1, -1);
		}

		this.AttemptToEquip(currItem);
		currItem.itemPowerLevel = level;
		OnEquipmentChanged();
	}

    /// <summary>
    /// Returns null both for an empty slot and for a slot type or index that has no entry.
    /// </summary>
    public ItemInstance GetEquipped(ItemRecord.Type equipSlotType, int index = 0)
    {
		foreach (EquippedItem equipped in m_equipped)
		{
			if (equipped.itemType == equipSlotType && equipped.index == index)
			{
                return equipped.itemInstance;
			}
		}
        return null;
    }

    /// <summary>
    /// Returns each equipped item to the inventory through AttemptToUnequip, so stats are
    /// recalculated once per item.
    /// </summary>
    public void UnequipAllGear()
    {
		foreach (EquippedItem equipped in m_equipped)
		{
			if (equipped.itemInstance != null)
			{
				AttemptToUnequip(equipped.itemInstance);
			}
		}
    }

	/// <summary>
	/// Called after anything in the equipment list changes.
	/// </summary>
    public void OnEquipmentChanged()
    {
        // ApplyEquipmentBuffs needs to be called before Calculate.
        // Calculate confirms to GameState that theFighterStats are correct and
        // consistent with its MidBattle state.  Calling ApplyEquipmentBuffs after
        // Calculate causes the buffs to be merely lagging indicators of the fighter
        // stats, and this can cause some confusion during DungeonCombatState.
        ApplyEquipmentBuffs();

		// Listeners run after the equipment buffs change but before Calculate, so they see the new
		// buffs with the old stats.
		onEquipmentChanged.Invoke();
        Calculate();
    }
    /// <summary>
    /// Every buff with cause Equipment is marked and purged, then recast from the current items.
    /// Item buffs use the item's power level, rounded down, as source level. Enchantment buffs use
    /// the enchantment's own power level and params.
    /// </summary>
    private void ApplyEquipmentBuffs()
    {
        // Turn off all equipment buffs
        foreach(var item in attachedBuffs)
        {
			if(item.cause == CombatBuffInstance.Cause.Equipment)
			{
				item.markedForDeath = true;
            }
        }
        PurgeDeadBuffs();

        foreach (EquippedItem item in m_equipped)
        {
            if(item != null && item.itemInstance != null)
            {
                foreach (var cbr in item.itemInstance.record.buffs)
                {
                    CastBuff(
                        this, 
                        cbr,
						item.itemInstance.record.param1,
						item.itemInstance.record.param2,
						Mathf.FloorToInt(item.itemInstance.itemPowerLevel),
                        CombatBuffInstance.Cause.Equipment);
                }
				if(item.itemInstance.enchantment != null)
				{
					foreach (var cbr in item.itemInstance.enchantment.record.buffs)
					{
						CastBuff(
						    this, 
						    cbr,
							item.itemInstance.enchantment.record.param1,
							item.itemInstance.enchantment.record.param2,
						    Mathf.FloorToInt(item.itemInstance.enchantment.enchantPowerLevel),
						    CombatBuffInstance.Cause.Equipment);
					}
				}
            }
        }
    }

    private void UpdateWeaponVisual(GameObject fighterVisual, GameObject weaponNode, ItemInstance itemInstance)
    {
        // Clean up any previous or currently saved weapon visual
        var weaponVisualInstance = weaponNode.FindChildByName("Weapon Visual");
        // The old visual is unparented before the deferred Destroy, so it no longer shows up among
        // the node's children for the rest of this frame.
        if (weaponVisualInstance != null)
        {
            weaponVisualInstance.transform.SetParent(null);
            GameObject.Destroy(weaponVisualInstance);
        }

        GameObject newWeaponVisual = null;
        if (itemInstance != null && !itemInstance.record.visualPrefab.isBlank && itemInstance.record.visualPrefab.isLoaded)
        {
            newWeaponVisual = (GameObject)GameObject.Instantiate(itemInstance.record.visualPrefab.asset);
        }

		// This runs before the new visual is parented. It hides the node's built-in children while
		// a prefab visual exists and shows them again when none does.
		foreach (GameObject go in weaponNode.GetChildren())
		{
			go.SetActive(newWeaponVisual == null);
		}

		if (newWeaponVisual != null)
		{
			newWeaponVisual.name = "Weapon Visual";
			newWeaponVisual.transform.SetParent(weaponNode.transform, false);
			newWeaponVisual.layer = fighterVisual.layer; // make the child layer the same as parent
		}
    }

    /// <summary>
    /// Two separate systems. Named weapon nodes receive the weapon prefab; the secondary node is
    /// handled only if the primary was found. The allItemWeaponNodes list is toggled node by node:
    /// nodes listed by the weapon's record, or by the default visual when nothing is equipped, are
    /// shown and given its material, and all others are hidden.
    /// </summary>
    public void UpdateFighterVisual(GameObject fighterVisual)
    {
        ItemInstance weaponItem = GetEquipped(ItemRecord.Type.Weapon, 0);

        if (!record.weaponNode.Blank())
        {
			var weaponNode = fighterVisual.FindChildByName(record.weaponNode);
            if (weaponNode == null)
            {
                Debug.LogErrorFormat("Fighter {0}: Can't find weaponNode {1}", record.id, record.weaponNode);
            }
            else
            {
				UpdateWeaponVisual(fighterVisual, weaponNode, weaponItem);

                if (!record.secondaryWeaponNode.Blank())
                {
					var weaponNode2 = fighterVisual.FindChildByName(record.secondaryWeaponNode);
                    if (weaponNode2 != null)
                    {
						UpdateWeaponVisual(fighterVisual, weaponNode2, weaponItem);
                    }
                }
            }
        }

        if (record.allItemWeaponNodes.Count>0)
        {
            ItemRecord weaponItemRecord = null;
            if (weaponItem == null)
            {
                weaponItemRecord = record.defaultWeaponVisual;
            }
            else
            {
                weaponItemRecord = weaponItem.record;
            }

            foreach (var node in record.allItemWeaponNodes)
            {
				var weaponNode = fighterVisual.FindChildByName(node);
                if (weaponNode != null)
                {
                    if (weaponItemRecord.weaponNodes.Contains(node))
                    {
						weaponNode.SetActive(true);
						var renderer = weaponNode.GetComponent<Renderer>();
                        if (renderer != null && renderer.material != null && weaponItemRecord.weaponMaterial != null)
                        {
                            renderer.material = (Material)weaponItemRecord.weaponMaterial;
                        }
                    }
                    else
                    {
						weaponNode.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The flag is an OR across all modifiers, active or not.
    /// </summary>
    public void CalculateStealthShader()
    {
        stealthShader = false;
		foreach (var mod in modifiers)
        {
			stealthShader |= mod.stealthShader;
        }
    }

    public void Calculate()
	{
        CalculateStealthShader();

        // oldStats: used to adjust health/mana after we recalculate
		float oldHealth = health;
		float oldMaxHealth = maxHealth;
		float oldManaVal = blueMana;
		float oldManaMax = maxBlueMana;

		// The level multiplier applies to monsters only, and only to attack power, the two
		// defenses and max health. Magic power and mana are never scaled by it.
		float enemyStatsMod = 1.0f;
        if (record.IsMonster())
        {
			enemyStatsMod = Singleton<EnemyStatsModifierByLevel>.Instance.GetStatsMultiplier(m_level);
		}

        // reset primary stats to 0, then add our stat bonuses
		stamina = record.Stamina(m_level);
		will = record.Will(m_level);
		attackPower = record.AttackPower(m_level);
        magicPower = record.MagicPower(m_level);
		physicalDefense = record.PhysicalDefense(m_level);
		magicDefense = record.MagicDefense(m_level);
		baseCrit = record.crit;
        scaledCritMod = 0;
		baseHaste = record.haste;
        scaledHasteMod = 0;
		baseEvade = record.evade;
        scaledEvadeMod = 0;
        critDamagePercent = record.critDamagePercent;
        healingPercent = 100f;
		healingReceivedPercent = 100f;
		damageShieldPercent = 100f;
        hotPercent = 100f;
        overchargeCarryover = 0;
        goldDropRateMod = 0;
		xpRate = 1f;
		stealthSpeedMultiplier = 1.0f;
        bleedDamageMultiplier = 1.0f;
        elementalDamageMultiplier = 1.0f;
        manaToAPRatio = 0.0f;
        armorToAPRatio = 0.0f;
        staminaToAPRatio = 0.0f;
        bonusAPWhileDamageShield = 0f;
        dungeonSkillMastery = 0;
        dungeonSkillExpert = 0;
        untargetable = false;
        unkillable = false;
        stunImmune = false;
        splitDamageWithAllies = false;
        taunt = 0;
        physicalDamageTakenMultiplier = 1.0f;
        magicDamageTakenMultiplier = 1.0f;
        critDamageTakenPercentMod = 0;


        // Magic power takes the raw record modifier. The other item stats come from the instance's
        // total methods.
        foreach (EquippedItem item in m_equipped)
        {
            if (item.itemInstance != null)
            {
                will += item.itemInstance.Will();
				stamina += item.itemInstance.TotalStamina();
				attackPower += item.itemInstance.TotalAttackPower();
				magicPower += item.itemInstance.record.magicPowerMod;
				physicalDefense += item.itemInstance.TotalPhysicalDefense();
				magicDefense += item.itemInstance.TotalMagicalDefense();
                scaledCritMod += item.itemInstance.Crit();
                critDamagePercent += item.itemInstance.CritDamage();
                scaledHasteMod += item.itemInstance.Haste();
                scaledEvadeMod += item.itemInstance.Evade();
                healingPercent += item.itemInstance.Healing();
				healingReceivedPercent += item.itemInstance.HealingRecieved();
            }
        }

        foreach (FighterStatsModifier mod in modifiers)
        {
            if (!mod.active)
            {
				continue;
            }
			attackPower += mod.attackPowerMod;
			magicPower += mod.magicPowerMod;
			baseCrit += mod.baseCritMod;
            baseHaste += mod.baseHasteMod;
            baseEvade += mod.baseEvadeMod;
            scaledCritMod += mod.scaledCritMod;
            scaledHasteMod += mod.scaledHasteMod;
            scaledEvadeMod += mod.scaledEvadeMod;
			critDamagePercent += mod.critDamagePercentMod;
			critDamageTakenPercentMod += mod.critDamageTakenPercentMod;
			taunt += mod.tauntMod;
			// Taken-damage multipliers compound: two 0.8 modifiers give 0.64. Percent mods such as
			// bleed add 1% per point to their multiplier.
			physicalDamageTakenMultiplier *= mod.physicalDamageTakenMultiplier;
			magicDamageTakenMultiplier *= mod.magicDamageTakenMultiplier;
			physicalDefense += mod.physicalDefenseMod;
			magicDefense += mod.magicDefenseMod;
            healingPercent += mod.healingPercentMod;
			healingReceivedPercent += mod.healingReceivedPercentMod;
			damageShieldPercent += mod.damageShieldPercentMod;
            hotPercent += mod.hotPercentMod;
            overchargeCarryover += mod.overchargeCarryoverMod;
            stamina += mod.staminaMod;
            will += mod.willMod;
            goldDropRateMod += mod.goldDropRateMod;
			xpRate += mod.xpRateMod;
			stealthSpeedMultiplier += mod.stealthSpeedPercentMod * 0.01f;
            bleedDamageMultiplier += mod.bleedDamagePercentMod * 0.01f;
            elementalDamageMultiplier += mod.elementalDamagePercentMod * 0.01f;
            manaToAPRatio += mod.manaToAPRatioMod;
            armorToAPRatio += mod.armorToAPRatioMod;
            staminaToAPRatio += mod.staminaToAPRatioMod;
            bonusAPWhileDamageShield += mod.bonusAPWhileDamageShieldMod;
            dungeonSkillMastery += mod.dungeonSkillMasteryMod;
            dungeonSkillExpert += mod.dungeonSkillExpertMod;
            untargetable = untargetable || mod.makeUntargetable;
            unkillable = unkillable || mod.makeUnkillable;
            stunImmune = stunImmune || mod.makeStunImmune;
            splitDamageWithAllies = splitDamageWithAllies || mod.splitDamageWithAllies;
        }

        // player level scaling should only happen to enemies
		attackPower *= enemyStatsMod;
		physicalDefense *= enemyStatsMod;
		magicDefense *= enemyStatsMod;

		// Ten health per stamina and ten blue mana per will. For example, stamina 12 gives 120 max
		// health. With maxRedManaPercentOfBlueMana at 50, the total mana cap is 1.5 × maxBlueMana.
		m_maxHealth = stamina * 10f * enemyStatsMod;
		maxBlueMana = will * 10f;
        maxTotalMana = (record.maxRedManaPercentOfBlueMana / 100f + 1f) * maxBlueMana;

		redMana = redMana; // recalculate, better minimum amount based on new maxes
		m_maxDamageShield = m_maxHealth * (Singleton<GlobalVars>.Instance.damageShieldPercentOfHealth / 100f);
		m_damageShield = Mathf.Min(m_damageShield, m_maxDamageShield); // shed damage shield as our max goes down

		// Each ratio compounds per level from its base. At level 1 the ratio equals the base.
		damageTakenToLimitRatio = (Singleton<GlobalVars>.Instance.combatDamageTakenToLimitRatioBase * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.combatDamageTakenToLimitRatioRate, level - 1));
		damageDealtToLimitRatio = (Singleton<GlobalVars>.Instance.combatDamageDealtToLimitRatioBase * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.combatDamageDealtToLimitRatioRate, level - 1));
		redManaUsedToLimitRatio = (Singleton<GlobalVars>.Instance.combatRedManaUsedToLimitRatioBase * Mathf.Pow(1 + Singleton<GlobalVars>.Instance.combatRedManaUsedToLimitRatioRate, level - 1));

        hasteRating = ScaleHaste(baseHaste, level) + scaledHasteMod;
        timeMultiplier = CalculateTimeMultiplier(hasteRating);
        evadeRating = ScaleEvade(baseEvade, level) + scaledEvadeMod;

		if (IsAlive())
		{
			// Health moves by the change in max health rather than keeping the same percentage.
			// For example, 80/100 becomes 100/120. If max drops from 100 to 50 at 30 health,
			// health would be -20, so the fighter stays at 1 and the deficit -21 is carried. A
			// later rise of 30 then gives 1 + 30 - 21 = 10.
			float deltaMaxHealth = this.maxHealth - oldMaxHealth + m_recalculateHealthDeficit;
			m_recalculateHealthDeficit = 0.0f;

			m_health += deltaMaxHealth;

			if (!IsAlive())
			{
				m_recalculateHealthDeficit = m_health - 1.0f;
				m_health = 1;
			}
		}
		else
		{
			// A dead fighter stays at exactly 0 through any recalculation, however much max health
			// grows.
			m_health = 0;
		}

		// Blue mana moves by the change in maxBlueMana, dead or alive. It is kept at 1 when the
		// shift goes negative, with the shortfall carried the same way as for health.
		float deltaMaxBlueMana = maxBlueMana - oldManaMax + m_recalculateBlueManaDeficit;
		m_recalculateBlueManaDeficit = 0.0f;
		m_blueMana += deltaMaxBlueMana;

		if (m_blueMana < 0)
		{
			m_recalculateBlueManaDeficit = m_blueMana - 1.0f;
			m_blueMana = 1;
		}

        // For example, a level 20 fighter with gear at power 20 gets 5 from its level, 6 from the
        // weapon, 3 from the armor and 2 from each other item. An enchanted item adds another 0.1
        // × its power.
        adjustedLevel = 0;
		adjustedLevel += level*0.25f;
        foreach (EquippedItem item in m_equipped)
        {
            if (item.itemInstance!= null)
            {
                switch(item.itemType)
                {
                    case ItemRecord.Type.Weapon:
                        adjustedLevel += item.itemInstance.itemPowerLevel * 0.3f;
                        break;
                    case ItemRecord.Type.Armor:
                        adjustedLevel += item.itemInstance.itemPowerLevel * 0.15f;
                        break;
                    default:
                        adjustedLevel += item.itemInstance.itemPowerLevel * 0.1f;
                        break;
                }
                if(item.itemInstance.enchantment != null)
                {
                    adjustedLevel += item.itemInstance.itemPowerLevel * 0.1f;
                }
            }
        }

        // manaToAPRatio turns total mana into a percent of attack power, and an active damage
        // shield adds percent points on top. For example, 200 mana at a ratio of 0.1 gives +20%.
        // This uses the mana already adjusted above and the shield as it stands, so a change in
        // the shield alone does not move attack power until the next Calculate.
        float manaApBonus = 0;
        manaApBonus += this.totalMana * manaToAPRatio;

        if (damageShield > 0)
        {
            manaApBonus += bonusAPWhileDamageShield;
        }

        attackPower += attackPower * manaApBonus / 100f;
		// Flat additions after the percent bonus, from the already scaled physical defense and
		// from stamina.
		attackPower += physicalDefense * armorToAPRatio;
        attackPower += stamina * staminaToAPRatio;

		onStatsChanged.Invoke();
	}

	/// <summary>
	/// One item for each of the five slot types, and none for any other type.
	/// </summary>
	private int GetNumItemsCanEquip(ItemRecord.Type slotType)
	{
		switch (slotType)
		{
			case ItemRecord.Type.Weapon:
			case ItemRecord.Type.Armor:
			case ItemRecord.Type.Ring:
			case ItemRecord.Type.Neck:
			case ItemRecord.Type.Trinket:
				return 1;
		}
		return 0;
	}

	/// <summary>
	/// Remove buffs that should go away when a combat is complete.
	/// </summary>
	public void BattleComplete()
	{
        // Red mana above the carry-over allowance is lost. The allowance starts at 0 in Calculate,
        // so all red mana goes unless modifiers grant some. The damage shield is cleared and buffs
        // flagged removeAfterCombat are purged before stats are rebuilt.
        redMana = Mathf.Min(redMana, overchargeCarryover);
        damageShield = 0f;
		foreach (CombatBuffInstance buffInst in attachedBuffs)
        {
            if (buffInst.record.removeAfterCombat)
            {
                buffInst.markedForDeath = true;
            }
        }
        PurgeDeadBuffs();

		Calculate();
	}

	/// <summary>
	/// Returns the slot object itself, not the item in it.
	/// </summary>
	private EquippedItem GetEquippedItem(ItemRecord.Type slotType, int index)
	{
		foreach (EquippedItem equipped in m_equipped)
		{
			if (equipped.itemType == slotType && equipped.index == index)
			{
				return equipped;
			}
		}
		return null;
	}

	//|Perks
	// -----------------
	// Client Functions:
	// -----------------
	public void ResetPerkPointsToLevel(int level)
	{
		// The argument is used, not the fighter's own level. Used points are not touched, so the
		// remaining points can go negative.
		m_perkPoints = Singleton<PerkPointsManager>.Instance.GetMinPerkPointsForLevel(level);
	}

	public void AddPerkPoints(int points)
	{
		// Capped by the global maximum. A negative argument lowers the total without a floor.
		m_perkPoints = Mathf.Min(Singleton<GlobalVars>.Instance.maxPerkPoints, m_perkPoints + points);
	}

    /// <summary>
    /// Every selection is lost: all instances are rebuilt inactive and each category's counter goes
    /// back to 0. Callers such as Read then have to activate perks again.
    /// </summary>
    public void ReloadPerks()
    {
        allPerkInstances.Clear();
        perkSelectPoints.Clear();

		foreach (var perk in record.perks)
		{
			allPerkInstances.Add(new PerkInstance(perk, false));
            if (!perkSelectPoints.ContainsKey(perk.category))
            {
                perkSelectPoints.Add(perk.category, 0);
            }
        }
    }

	/// <summary>
	/// Returns the live list. The filtered overloads below return new lists built by FindAll.
	/// </summary>
	public List<PerkInstance> GetAllPerkInstances()
	{
		return allPerkInstances;
	}
	public List<PerkInstance> GetAllPerkInstances(PerkRecord.PerkType type)
	{
		return allPerkInstances.FindAll(p => p.record.perkType == type);
	}
	public List<PerkInstance> GetAllPerkInstances(PerkRecord.PerkCategory category, PerkRecord.PerkType type)
	{
		return allPerkInstances.FindAll(p => p.record.category == category && p.record.perkType == type);
	}

	public List<PerkInstance> GetLearnedPerkInstances()
	{
		// Whether a perk is learned is decided by its record for this fighter, not by a stored
		// flag.
		return allPerkInstances.FindAll(p => p.record.IsLearned(this));
	}
	public List<PerkInstance> GetLearnedPerkInstances(PerkRecord.PerkType type)
	{
		return allPerkInstances.FindAll(p => p.record.IsLearned(this) && p.record.perkType == type);
	}
	public List<PerkInstance> GetLearnedPerkInstances(PerkRecord.PerkCategory category, PerkRecord.PerkType type)
	{
		return allPerkInstances.FindAll(p => p.record.IsLearned(this) && p.record.category == category && p.record.perkType == type);
	}

	public List<PerkInstance> GetActivePerkInstances()
	{
		return allPerkInstances.FindAll(p => p.active);
	}
	public List<PerkInstance> GetActivePerkInstances(PerkRecord.PerkType type)
	{
		return allPerkInstances.FindAll(p => p.active && p.record.perkType == type);
	}
	public List<PerkInstance> GetActivePerkInstances(PerkRecord.PerkCategory category, PerkRecord.PerkType type)
	{
		return allPerkInstances.FindAll(p => p.active && p.record.category == category && p.record.perkType == type);
	}

	/// <summary>
	/// Each category appears once, in the order it is first seen.
	/// </summary>
	public List<PerkRecord.PerkCategory> GetAllPerkCategories()
	{
		List<PerkRecord.PerkCategory> results = new List<PerkRecord.PerkCategory>();
		foreach (PerkInstance inst in allPerkInstances)
		{
			if (!results.Contains(inst.record.category))
			{
				results.Add(inst.record.category);
			}
		}
		return results;
	}

	public List<PerkRecord.PerkCategory> GetActivePerkCategories()
	{
		List<PerkRecord.PerkCategory> results = new List<PerkRecord.PerkCategory>();
		foreach (PerkInstance inst in GetActivePerkInstances())
		{
			if (!results.Contains(inst.record.category))
			{
				results.Add(inst.record.category);
			}
		}
		return results;
	}

	public List<PerkRecord.PerkCategory> GetLearnedPerkCategories()
	{
		List<PerkRecord.PerkCategory> results = new List<PerkRecord.PerkCategory>();
		foreach (PerkInstance inst in GetLearnedPerkInstances())
		{
			if (!results.Contains(inst.record.category))
			{
				results.Add(inst.record.category);
			}
		}
		return results;
	}

	/// <summary>
	/// Only a learned, inactive perk whose cost fits in the remaining points can be activated. The
	/// cost is added to its category before CalculatePerks recomputes the used points, toggles
	/// bonus perks and recasts perk buffs. The lookup is by id, while HasActivePerk compares
	/// records by reference.
	/// </summary>
	public bool ActivatePerk(PerkRecord record)
	{
		PerkInstance findPerk = GetLearnedPerkInstances().Find(p => p.record.id == record.id);
		if (findPerk != null)
		{
			if (!findPerk.active && findPerk.record.selectPointCost <= remainingPerkPoints)
			{
				findPerk.active = true;
                perkSelectPoints[findPerk.record.category] += findPerk.record.selectPointCost;
                CalculatePerks();
                return true;
			}
		}
		return false;
	}
	public bool ActivatePerk(string id)
	{
		// Returns false when no record has that id.
		var record = BaseRecord<PerkRecord>.Find(id);
		if (record != null)
		{
			return ActivatePerk(record);
		}
		return false;
	}
	/// <summary>
	/// Searches all instances, learned or not. Deactivating an inactive or unknown perk changes
	/// nothing.
	/// </summary>
	public void DeactivatePerk(PerkRecord perk)
	{
		PerkInstance findPerk = allPerkInstances.Find(p => p.record.id == perk.id);
		if (findPerk != null)
		{
			if (findPerk.active)
			{
				findPerk.active = false;
                perkSelectPoints[findPerk.record.category] -= findPerk.record.selectPointCost;
                CalculatePerks();
            }
		}
	}

	public bool HasActivePerk(PerkRecord pr)
	{
		return allPerkInstances.Find(p => p.active && p.record == pr) != null;
	}

	// -----------------
	// Server Functions:
	// -----------------
    public void CalculatePerks()
    {
        // Only heroes have perks applied. For everyone else the used points and perk buffs are
        // left as they are.
        if(!record.IsHero())
        {
            return;
        }

        // The used points are summed before the bonus perks are toggled below, so a bonus perk
        // switched on here adds its selectPointCost only on the next call.
        usedPerkPoints = 0;
        foreach (var perk in GetActivePerkInstances())
        {
            usedPerkPoints += perk.record.selectPointCost;
        }

        // Activate bonus perks
        var bonusPerks = GetLearnedPerkInstances(PerkRecord.PerkType.Bonus);
        foreach (var bonusPerk in bonusPerks)
        {
            // A learned bonus perk is on while its category's selected points reach its
            // bonusPointCost, and off otherwise. For example, 6 points spent in the category turn
            // on a bonus perk costing 5.
            bonusPerk.active = perkSelectPoints[bonusPerk.record.category] >= bonusPerk.record.bonusPointCost;
        }

        // Now that we have calculated our active perks
        // Let apply the buffs they provide
        ApplyPerkBuffs();
    }

	//|Serialization
	//-----------------
	public void Write(SaveFileWriter sfw)
	{
		// The field order must match Read exactly. Only active selectable perks are saved; bonus
		// perks are worked out again on load from the category totals.
		sfw.WriteString(m_record.id);
		sfw.WriteBool(m_isUnlocked);
		sfw.WriteBool(m_isInParty);
        sfw.WriteInt(m_perkPoints);
        sfw.WriteInt(m_maxLevelAchieved);
        sfw.WriteInt(m_level);
		sfw.WriteInt(m_xp);
		sfw.WriteFloat(m_health);
		sfw.WriteFloat(m_maxHealth);
		sfw.WriteFloat(m_blueMana);
		sfw.WriteFloat(m_maxBlueMana);
		sfw.WriteFloat(m_redMana);
		sfw.WriteFloat(m_manaMax);
		sfw.WriteInt(m_equipped.Count);
		foreach (EquippedItem equipped in m_equipped)
		{
			sfw.WriteEnum(equipped.itemType);
			sfw.WriteInt(equipped.index);
			sfw.WriteBool(equipped.itemInstance != null);
			if (equipped.itemInstance != null)
			{
				equipped.itemInstance.Write(sfw);
			}
		}
        sfw.WriteInt(skillInstances.Count);
        foreach (SkillInstance inst in skillInstances)
        {
            sfw.WriteString(inst.record.id);
			sfw.WriteInt(inst.skillChargesLeft);
        }
        
        List<PerkInstance> perkInstances = GetActivePerkInstances(PerkRecord.PerkType.Selectable);
		sfw.WriteInt(perkInstances.Count);
        foreach (PerkInstance inst in perkInstances)
        {
            sfw.WriteString(inst.record.id);
        }
	}
	/// <summary>
	/// Files below version 6 return null. A default fighter is built first, then its saved fields
	/// are written over directly, bypassing setters and events. The level still goes through its
	/// property. Files before version 88 carry no perk points, so points come from the level
	/// minimum. The saved max health and max mana become the baseline for the next Calculate, so
	/// the recalculation in OnEquipmentChanged shifts the saved health by the gap between saved and
	/// recomputed maximums.
	/// </summary>
	public static FighterStats Read(SaveFileReader sfr)
	{
		if (sfr.version >= 6) // added fighter stats 2
		{
			string fighterID = sfr.ReadString();
			FighterRecord rec = BaseRecord<FighterRecord>.Find(fighterID);
			FighterStats fs = new FighterStats(rec);
			
			fs.m_isUnlocked = sfr.ReadBool();
			fs.m_isInParty = sfr.ReadBool();
			if (sfr.version >= 88)
			{
				fs.m_perkPoints = sfr.ReadInt();
				fs.m_maxLevelAchieved = sfr.ReadInt();
			}
			fs.level = sfr.ReadInt();
			fs.m_xp = sfr.ReadInt();
			if (sfr.version < 88)
			{
				fs.m_perkPoints = Singleton<PerkPointsManager>.Instance.GetMinPerkPointsForLevel(fs.level);
			}
			fs.RestoreLostPerkPoints();
			fs.m_health = sfr.ReadFloat();
			fs.m_maxHealth = sfr.ReadFloat();
			fs.m_blueMana = sfr.ReadFloat();
			fs.m_maxBlueMana = sfr.ReadFloat();
			fs.m_redMana = sfr.ReadFloat();
			fs.m_manaMax = sfr.ReadFloat();
			int numEquipped = sfr.ReadInt();

			// prepare our equipment slots (this information will be restored from the save)
			fs.m_equipped.Clear();

			while (numEquipped-- > 0)
			{
				EquippedItem equipped = new EquippedItem();
				equipped.itemType = sfr.ReadEnum<ItemRecord.Type>();
				equipped.index = sfr.ReadInt();
				bool equipHasItem = sfr.ReadBool();
				if (equipHasItem)
				{
					equipped.itemInstance = ItemInstance.Read(sfr);
				}
				fs.m_equipped.Add(equipped);
			}
			fs.OnEquipmentChanged(); // equipment changed was calculated manually

			// Keeps XP within the saved level's range. For example, if level 4 needs 100 and level
			// 5 needs 250, XP stays between 100 and 249.
			fs.m_xp = Mathf.Clamp(fs.m_xp, Singleton<LevelXP>.Instance.GetMinXPForLevel(fs.level), Singleton<LevelXP>.Instance.GetMinXPForLevel(fs.level + 1) - 1);

            if(sfr.version >= 47) // added fighter skill charges
            {
                // Skills are first rebuilt with full charges for the loaded level, then the saved
                // charge counts are applied by id. Saved ids with no matching instance are
                // skipped. Files before version 47 keep full charges.
                fs.RestoreSkills();
                int skillCount = sfr.ReadInt();
                while (skillCount-- > 0)
                {
					string skillTag = sfr.ReadString();
					int numSkillCharges = sfr.ReadInt();
                    foreach(var inst in fs.skillInstances)
                    {
                        if (inst.record.id == skillTag)
                        {
                            inst.skillChargesLeft = numSkillCharges;
                            break;
                        }
                    }
                }
            }

            int perkCount = sfr.ReadInt();
            // Perks are rebuilt empty and their buffs cleared before the saved ids are
            // reactivated. ActivatePerk still requires each perk to be learned and affordable, so
            // a saved perk that fails either check stays inactive.
            fs.ReloadPerks();
            fs.CalculatePerks();
            while (perkCount-- > 0)
            {
                string perkID = sfr.ReadString();
                fs.ActivatePerk(perkID);
            }

			fs.Calculate();
			return fs;
		}
		return null;
	}

	// Internal utility class
	private class EquippedItem
	{
		public ItemRecord.Type itemType;
		public int index;
		public ItemInstance itemInstance;
	}
}
