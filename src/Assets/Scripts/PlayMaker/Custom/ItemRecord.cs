/*
 * Describes one item definition loaded as a record and derives what the game shows and computes
 * from it: level-scaled stats, description text with embedded formulas evaluated, sort keys and
 * equip checks. OnCreationComplete has to run before any description is built, because it creates
 * the shared effect strings that CalculateDescription formats with. It also fills a static
 * per-fighter index of items with visuals and the shared rarity-backing sprite array. Most stat
 * getters use one formula: base times (1 + itemLevelStatGrowthRate) raised to (level - 1), rounded
 * up. The fishing getters follow their own rules. The static Compare methods chain sort keys built
 * from type, tags, equip restrictions, equip level and tier tags.
 */
using UnityEngine;
using BC;
using System;
using System.Collections;
using System.Collections.Generic;

public class ItemRecord : BaseRecord<ItemRecord>, IStatRecord
{
	/// <summary>
	/// The index in this array is the tier number that GetTierLevel returns, so "ultimate" counts
	/// as tier 5. Reordering the array changes every tier value.
	/// </summary>
	static private readonly string[] TierTags = new string[]{ "tier0", "tier1", "tier2", "tier3", "tier4", "ultimate" };
    /// <summary>
    /// The position here is the type sort key returned by GetItemTypeSortPriority: Container is
    /// first at 0 and Lure is last at 13. A type left out, such as None, gets 14.
    /// </summary>
    static private readonly ItemRecord.Type[] SortPriority = new ItemRecord.Type[] { 
		ItemRecord.Type.Container,
		ItemRecord.Type.Weapon, 
		ItemRecord.Type.Armor, 
		ItemRecord.Type.Ring, 
		ItemRecord.Type.Neck, 
		ItemRecord.Type.Trinket,
		ItemRecord.Type.Flask,
		ItemRecord.Type.Consumable,
		ItemRecord.Type.Crafting,
		ItemRecord.Type.Lockpick,
		ItemRecord.Type.Quest,
		
		ItemRecord.Type.Fish,
		ItemRecord.Type.Rod,
		ItemRecord.Type.Lure
    };

    // this is a bit arbitrary so feel free to adjust this list
    static private readonly string[] TagPriorities = new string[]
    {
        "ore","ore-rare",
        "ingot", "ingot-rare", "ingot-refined",
		"leather-scraps","leather","leather-refined",
        "cloth-scraps", "cloth","cloth-refined",
        "herbs", "fruit", "essence", "mushroom", "crystal", "bone",
        "trophy", "parts",
        "bottle", "questItem", "dungeonItem"
    };

    public enum Type
    {
        None,
        Weapon,
        Armor,
        Ring,
        Neck,
        Trinket,
        Flask,
        Consumable,
        Container,
        Crafting,
        Quest,
		Rod,
		Lure,
		Lockpick,
		Fish
    }

	public enum CanUseCase
	{
		Always,
		HealthNotFull,
		ManaNotFull,
		HasDebuffs,
		IsDead,
		PerksNotMaxed,
		IsGully,
		IsGarrison,
		IsRedMonika,
		IsCalibretto,
		IsKnolan,
		IsAlumon
	}

    /// <summary>
    /// Fish has no case here, so it falls to default and maps to AllItems rather than Fishing. None
    /// maps to the None filter.
    /// </summary>
    static public ItemFilter GetFilterCategoryForType(ItemRecord.Type type)
    {
        switch (type)
        {
            case ItemRecord.Type.Weapon: return ItemFilter.Weapon;
            case ItemRecord.Type.Armor: return ItemFilter.Armor;
            case ItemRecord.Type.Ring:
            case ItemRecord.Type.Neck:
            case ItemRecord.Type.Trinket: return ItemFilter.Accessory;
            case ItemRecord.Type.Crafting: return ItemFilter.Crafting;
			case ItemRecord.Type.Consumable:
			case ItemRecord.Type.Flask:
            case ItemRecord.Type.Container: 
			case ItemRecord.Type.Lockpick: return ItemFilter.Consumable;
            case ItemRecord.Type.Quest: return ItemFilter.Quest;
			case ItemRecord.Type.Rod:
			case ItemRecord.Type.Lure: return ItemFilter.Fishing;
			case ItemRecord.Type.None: return ItemFilter.None;
			default: return ItemFilter.AllItems;
        }
    }

    /// <summary>
    /// Built once, by the first OnCreationComplete call, and shared by all items. It is indexed by
    /// rarity slot 0 to 4, and slot 0 is left null.
    /// </summary>
    static public BC.ResourceRef<Sprite>[] s_ItemRarityBacking;
    
    static public BC.ResourceRef<Sprite>[] ItemRarityBacking
    {
        get
        {
            return s_ItemRarityBacking;
        }
    }

    static public BC.ResourceRef<Sprite>[] s_FlaskDamageBacking;

    static public BC.ResourceRef<Sprite>[] FlaskDamageBacking
    {
        get
        {
            return s_FlaskDamageBacking;
        }
    }

	/// <summary>
	/// Static and shared by every item. OnCreationComplete creates it only while it is still null,
	/// and CalculateDescription uses the description string to format each buff line.
	/// </summary>
	static public LocString itemEffectNameLocStr
	{
		get;
		set;
	}
	
	static public LocString itemEffectDescLocStr
	{
		get;
		set;
	}

    /// <summary>
    /// Level() falls back to this value when it is given a negative level. OnCreationComplete
    /// resets a negative value to 1 but leaves 0 as it is.
    /// </summary>
    public float minItemPowerLevel = 1;  //default is ONE because no items are level zero
    /// <summary>
    /// IsInItemLevelRange reads this as an inclusive [min, max] pair. With fewer than two entries,
    /// every level counts as in range.
    /// </summary>
    public List<int> itemLevelRange = new List<int>();

    public LocString name;
    public LocString flavorText;
    public List<CombatBuffRecord> buffs = new List<CombatBuffRecord>();
    
    public int minEquipLevel;
    public ResourceRef<Sprite> icon;
    public ResourceRef<Sprite> outlineIcon;
    public ResourceRef<Sprite> rarityBGIcon;
    public ResourceRef<GameObject> visualPrefab;
    public ResourceRef<Material> weaponMaterial;
    public List<string> weaponNodes = new List<string>();
    public ItemRecord.Type type;
    public ItemRarity defaultRarity;
	public int maxStackSize = 1;
    public AbilityRecord combatAbility;
    public SkillRecord dungeonSkill;
    public ResourceRef<GameObject> lootPrefab;
    
    public bool useAffectsAllParty = true;
	public List<CanUseCase> canUseCases = new List<CanUseCase>();

    public ObjectiveRecord objective;

    /// <summary>
    /// When this list is empty, any fighter may equip the gear. Its first entry also supplies the
    /// hero sort key.
    /// </summary>
    public List<FighterRecord> equipRestrictions = new List<FighterRecord>();

    /// <summary>
    /// Static index from fighter id to the items that have a visual prefab or weapon material and
    /// are restricted to that fighter. Only OnCreationComplete fills it, and nothing in this class
    /// clears it.
    /// </summary>
    static private Dictionary<string, List<ItemRecord>> s_itemsWithVisualsByFighterID = new Dictionary<string, List<ItemRecord>>();
    
	public int maxCharges;
	public int baseValue;
	public int baseShadowCoinValue;
	public float baseTradeInValue;
	public bool cannotBeSold;
	public string itemSound;

    //stat modifiers
    public float weaponDamage;
	public float armorSoak;
	public float armor;
	public float magicArmor;

	public float staminaMod;
	public float willMod;
	public float attackPowerMod;
	public float magicPowerMod;
	public float physicalDefenseMod;
	public float magicDefenseMod;
	public float critMod;
	public float critDamagePercentMod;
	public float hasteMod;
	public float evadeMod;
	public float healingPercentMod;
	public float healingReceivedPercentMod;

	public float param1;
	public float param2;
	public CodeSnippet useTrigger01;
	public CodeSnippet useTrigger02;
	public CodeSnippet useTrigger03;
	public CodeSnippet useTrigger04;

	public int fishingLineStrength;
	public float fishingReelStrength;
	public int fishingLureAttraction;
	public int fishingLureHold;
	public string setFlagOnLoot;
	
	/// <summary>
	/// Starts from the flavor text with its formulas evaluated. It then appends one line per buff,
	/// in buff list order, each built from the buff name and that buff's own evaluated description.
	/// </summary>
	public string CalculateDescription(float itemPowerLevel)
	{
		string result = CalculateDescriptionInternal(flavorText, itemPowerLevel);
		
		foreach (CombatBuffRecord b in buffs)
		{
			result = string.Format("{0}\n{1}", result, itemEffectDescLocStr.Format(b.name, CalculateDescriptionInternal(b.description, itemPowerLevel)));
		}
		
		return result;
	}
	
	/// <summary>
	/// Runs two passes. First, every [expr] is replaced by its value rounded to a whole number and
	/// raised to at least 1. Then every {expr} is replaced by its value with one decimal. Each
	/// replacement rebuilds the text and searches again from the start, so a pass ends once no
	/// bracket pair of its kind is left.
	/// </summary>
	private string CalculateDescriptionInternal(string text, float itemPowerLevel)
	{
		// find expressions in the text of form [EXP] where EXP will be the expression evalutated
		// [EXP] will be replaced by result
		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\[(.+?)\]");
		System.Text.RegularExpressions.Match match = null;
		while ((match = regex.Match(text)).Success == true)
		{
			Expression exp = new Expression(match.Groups[1].Value);
			
			// Set default variables
			exp.variables["param1"] = param1;
			exp.variables["param2"] = param2;
			// This is the same growth factor the stat getters use. For example, a growth rate of
			// 0.1 at power level 3 gives 1.1 squared, which is 1.21, and level 1 gives 1.
			exp.variables["sourceLevelMultiplier"] = Mathf.Pow(1f + GlobalVars.Instance.itemLevelStatGrowthRate, itemPowerLevel - 1f);
			
			// A value that rounds to 0 or below still shows as 1, because the rounded result is
			// raised to at least 1.
			float result = Mathf.Max(1, Mathf.Round(exp.Evaluate(0, false)));
			
			// The group index points just past the '[', so Index - 1 cuts before the bracket, and
			// Index + Length + 1 skips the closing ']'. This drops both brackets from the text.
			string left = text.Substring(0, match.Groups[1].Index - 1);
			string right = text.Substring(match.Groups[1].Index + 1 + match.Groups[1].Length); // offset past ']'
			text = string.Format("{0}{1:0}{2}", left, result, right);
		}
		
		regex = new System.Text.RegularExpressions.Regex(@"\{(.+?)\}");
		while ((match = regex.Match(text)).Success == true)
		{
			Expression exp = new Expression(match.Groups[1].Value);
			
			// Set default variables
			exp.variables["param1"] = param1;
			exp.variables["param2"] = param2;
			exp.variables["sourceLevelMultiplier"] = Mathf.Pow(1f + GlobalVars.Instance.itemLevelStatGrowthRate, itemPowerLevel - 1f);
			
			// This pass has no rounding step and no floor of 1, so a result of 1.5 shows as 1.5
			// and a result of 0 shows as 0.0.
			float result = exp.Evaluate(0, false);
			
			string left = text.Substring(0, match.Groups[1].Index - 1);
			string right = text.Substring(match.Groups[1].Index + 1 + match.Groups[1].Length);
			text = string.Format("{0}{1:0.0}{2}", left, result, right);
		}
		return text;
	}
    
    //grab res related information
    public override void OnCreationComplete()
    {
		// The first item to finish creation sets up these shared strings, and every later item
		// reuses them.
		if (itemEffectNameLocStr == null)
		{
			itemEffectNameLocStr = new LocString("ItemDetailsUI/effectName");
		}
		
		if (itemEffectDescLocStr == null)
		{
			itemEffectDescLocStr = new LocString("ItemDetailsUI/effectDesc");
		}
		
        // Items whose visuals are tied to fighters are indexed per fighter, and their visual
        // resources are not AddRef'd here. Only items with no non-null restriction call AddRef on
        // them directly.
        if ( (visualPrefab != null) || (weaponMaterial != null) )
        {
            bool addToGlobalResources = false;
            if (equipRestrictions.Count > 0)
            {
                foreach (FighterRecord fr in equipRestrictions)
                {
                    if (fr != null)
                    {
                        List<ItemRecord> itemList;
                        if (s_itemsWithVisualsByFighterID.TryGetValue(fr.id, out itemList) == false)
                        {
                            itemList = new List<ItemRecord>();
                            s_itemsWithVisualsByFighterID[fr.id] = itemList;
                        }                        
                        // A fighter listed twice in equipRestrictions adds this item twice to that
                        // fighter's list.
                        itemList.Add(this);
                        addToGlobalResources = true;
                    }
                }
            }

            if (addToGlobalResources == false)
            {
               if (visualPrefab != null) {  visualPrefab.AddRef();  }
			   if (weaponMaterial != null) {  weaponMaterial.AddRef(); }
            }
        }
        
        if (lootPrefab != null)
        {
            lootPrefab.AddRef();
        }

        // Only the first item through here builds the array. Slot 0 is kept null, so nothing is
        // loaded or AddRef'd for it, which the null check in the loop below accounts for.
        if (s_ItemRarityBacking == null)
        {
            s_ItemRarityBacking = new BC.ResourceRef<Sprite>[5];
            s_ItemRarityBacking[0] = null;
            s_ItemRarityBacking[1] = ResourceSystem.Instance.Load<Sprite>("item_icons|InvetoryIcons_background_uncommon");
            s_ItemRarityBacking[2] = ResourceSystem.Instance.Load<Sprite>("item_icons|InvetoryIcons_background_rare");
            s_ItemRarityBacking[3] = ResourceSystem.Instance.Load<Sprite>("item_icons|InvetoryIcons_background_epic");
            s_ItemRarityBacking[4] = ResourceSystem.Instance.Load<Sprite>("item_icons|InvetoryIcons_background_legendary");

            for (int i = 0; i < ItemRarityBacking.Length; ++i)
            {
                if (s_ItemRarityBacking[i] != null)
                {
                    s_ItemRarityBacking[i].AddRef();
                }
            }
        }

		name = CreateLocString("name");
        flavorText = CreateLocString("flavorText");
        
        if (icon != null)
        {
            icon.AddRef();
        }

        if (outlineIcon != null)
        {
            outlineIcon.AddRef();
        }
        
        if (rarityBGIcon != null)
        {
            rarityBGIcon.AddRef();
        }

        // Only negative values are replaced; a power level of exactly 0 is kept.
        if (minItemPowerLevel < 0)
            minItemPowerLevel = 1;

        if (itemSound.Blank())
            itemSound = "loot_get_ore";

    }
    
    /// <summary>
    /// Yields each resource field as stored, null ones included. The combat ability and dungeon
    /// skill are listed separately by GetPlayableReferencedResources.
    /// </summary>
    public override IEnumerable<ResourceRefBase> GetReferencedResources()
    {
        yield return icon;
        yield return outlineIcon;
        yield return rarityBGIcon;
        yield return visualPrefab;
        yield return lootPrefab;
        yield return weaponMaterial;
    }

    public override IEnumerable<BaseRecordType> GetReferencedRecords()
    {
        yield return objective;
    }

    /// <summary>
    /// AddRefPlayableResources and ReleasePlayableResources both walk this same two-entry list and
    /// skip null entries.
    /// </summary>
    public IEnumerable<BaseRecordType> GetPlayableReferencedResources()
    {
        yield return combatAbility;
        yield return dungeonSkill;
    }
    
    public void AddRefPlayableResources()
    {
        foreach (BaseRecordType r in GetPlayableReferencedResources())
        {
            if (r != null)
            {
                r.AddRefResources();
            }
        }
    }
    
    public void ReleasePlayableResources()
    {
        foreach (BaseRecordType r in GetPlayableReferencedResources())
        {
            if (r != null)
            {
                r.ReleaseResources();
            }
        }
    }
    
    /// <summary>
    /// Yields nothing for a fighter id with no entry. Items add themselves in OnCreationComplete,
    /// so a fighter's list grows as items finish creation.
    /// </summary>
    static public IEnumerable<ItemRecord> GetItemRecordsWithVisualsUsableByFighter(string fighterRecordID)
    {
        List<ItemRecord> itemRecords;
        if (s_itemsWithVisualsByFighterID.TryGetValue(fighterRecordID, out itemRecords) == true)
        {
            foreach (var itemRecord in itemRecords)
            {
                yield return itemRecord;
            }
        }
    }
    public bool IsArtifact()
    {
        return HasTag("artifact");
    }

    public bool IsGear()
    {
        if ((type == ItemRecord.Type.Weapon) ||
            (type == ItemRecord.Type.Armor) ||
            (type == ItemRecord.Type.Ring) ||
            (type == ItemRecord.Type.Neck) ||
            (type == ItemRecord.Type.Trinket))
        {
            return true;
        }

        return false;
    }

    public bool IsHeroSpecificGear()
    {
        return ((type == ItemRecord.Type.Weapon) ||
            (type == ItemRecord.Type.Armor));
    }

    /// <summary>
    /// Uses only the first restriction's party sort order; unrestricted items get 0.
    /// </summary>
    public int GetHeroSortPriority()
    {
        if (equipRestrictions.Count == 0)
        {
            return 0;
        }
        return equipRestrictions[0].heroPartySortOrder;
    }

    /// <summary>
    /// Searches from the end. Each type appears once, so the result is that type's index, and
    /// unlisted types sort after all listed ones at SortPriority.Length.
    /// </summary>
    public int GetItemTypeSortPriority()
    {
        for (int i = SortPriority.Length - 1; i >= 0; --i)
        {
            if (SortPriority[i] == this.type)
            {
                return i;
            }
        }
        return SortPriority.Length;
    }

    /// <summary>
    /// Because the search runs from the end, the latest-listed tag wins: an item tagged both "ore"
    /// and "ore-rare" gets 1, not 0. Items with none of the tags get TagPriorities.Length, which is
    /// 22, and sort after the rest.
    /// </summary>
    public int GetItemTagSortPriority()
    {
        for (int i = TagPriorities.Length - 1; i >= 0; --i)
        {
            if (HasTag(TagPriorities[i]))
            {
                return i;
            }
        }
        return TagPriorities.Length;
    }

    /// <summary>
    /// The highest tier tag wins, so "tier2" plus "ultimate" gives 5. An item with no tier tag
    /// returns 0, the same as "tier0".
    /// </summary>
    public int GetTierLevel()
    {
        for (int i = TierTags.Length - 1; i >= 0; --i)
        {
            if (HasTag(TierTags[i]))
            {
                return i;
            }
        }
        return 0;
    }
    
    public bool IsInItemLevelRange(int iLvl)
    {
        // Bounds are inclusive: with range [5, 10], levels 5 and 10 pass and 11 fails. Entries
        // past the second are ignored.
        return itemLevelRange.Count > 1 ? itemLevelRange[0] <= iLvl && iLvl <= itemLevelRange[1] : true;
    }
    
    public bool HighEnoughLevelToEquip(int level)
    {
        return level >= minEquipLevel ? true : false;
    }

    /// <summary>
    /// Containers are not usable here; IsOpenable covers them.
    /// </summary>
    public bool IsUsable()
    {
        return (type == ItemRecord.Type.Consumable) || (type == ItemRecord.Type.Flask);
    }

    public bool IsOpenable()
    {
        return (type == ItemRecord.Type.Container);
    }

    public ItemLoot GetLootTable()
    {
        if (lootPrefab != null)
        {
            // Creates a new instance of the loot prefab on every call and returns its ItemLoot
            // component. Returns null when lootPrefab is unset.
            return UnityEngine.Object.Instantiate(lootPrefab.asset).GetComponent<ItemLoot>();
        }

        return null;
    }

    /// <summary>
    /// Checks run in order: gear type, then level, then restrictions. The default level of 99
    /// passes the level check unless minEquipLevel is above 99. With no restrictions any fighter
    /// passes; otherwise fr must equal one of the entries under ==.
    /// </summary>
    public bool CanFighterEquip(FighterRecord fr, int level = 99)
    {
        
        if (IsGear() == false)
        {
            return false;
        }

        if (HighEnoughLevelToEquip(level) == false)
        {
            return false;
        }

        if (equipRestrictions.Count == 0)
        {
            return true;
        }
        
        foreach (FighterRecord r in equipRestrictions)
        {
            if (fr == r)
            {
                return true;
            }
        }

        return false;
    }

	/// <summary>
	/// A negative level means "not given" and falls back to minItemPowerLevel, so Level() with
	/// minItemPowerLevel 1 returns 1. Values of 0 and up are returned unchanged.
	/// </summary>
	public float Level(float level = -1)
	{
		if (level >= 0)
		{
			return level;
		}
		return minItemPowerLevel;
	}
	
	/// <summary>
	/// Uses the same convention as Level, but the fallback is 0.
	/// </summary>
	public float SecondaryLevel(float level = -1)
	{
		if (level >= 0)
		{
			return level;
		}
        return 0f;
	}

	/// <summary>
	/// Sums two values that are each rounded up on their own before being added.
	/// </summary>
	public int TotalAttackPower(float level)
	{
		return AttackPower(level) + WeaponDamage(level);
	}
	
	public int TotalStamina(float level)
	{
		return Stamina(level) + ArmorSoak(level);
	}

	public int TotalPhysicalDefense(float level)
	{
		return PhysicalDefense(level) + Armor(level);
	}
	
	public int TotalMagicalDefense(float level)
	{
		return MagicDefense(level) + MagicArmor(level);
	}

	/// <summary>
	/// Example: weaponDamage 10, growth rate 0.1 and level 3 give 10 × 1.21 = 12.1, which rounds up
	/// to 13. At level 1 the factor is 1, so the base is only rounded up.
	/// </summary>
	public int WeaponDamage(float level)
	{
        return Mathf.CeilToInt(weaponDamage * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}

	public int Armor(float level)
	{
		return Mathf.CeilToInt(armor * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}

	public int MagicArmor(float level)
	{
		return Mathf.CeilToInt(magicArmor * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}

	public int ArmorSoak(float level)
	{
		return Mathf.CeilToInt(armorSoak * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}

	public int Stamina(float level)
	{
		return Mathf.CeilToInt(staminaMod * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}
	
	public int Will(float level)
	{
		return Mathf.CeilToInt(willMod * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}

	public int AttackPower(float level)
	{
		return Mathf.CeilToInt(attackPowerMod * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}

	public int PhysicalDefense(float level)
	{
		return Mathf.CeilToInt(physicalDefenseMod * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}
	
	public int MagicDefense(float level)
	{
		return Mathf.CeilToInt(magicDefenseMod * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}

	public int Haste(float level)
	{
		return Mathf.CeilToInt(hasteMod * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}

	public int Evade(float level)
	{
		return Mathf.CeilToInt(evadeMod * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}

	public int Crit(float level)
	{
		return Mathf.CeilToInt(critMod * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}

	/// <summary>
	/// Returns a float, but the value is still rounded up to a whole number, like the int getters.
	/// </summary>
	public float CritDamage(float level)
	{
		return Mathf.CeilToInt(critDamagePercentMod * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}

	public float Healing(float level)
	{
		return Mathf.CeilToInt(healingPercentMod * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}
	
	
	public float HealingRecieved(float level)
	{
		return Mathf.CeilToInt(healingReceivedPercentMod * Mathf.Pow(1 + GlobalVars.Instance.itemLevelStatGrowthRate, level - 1));
	}
    
    /// <summary>
    /// Ignores the level and returns the base line strength unchanged; LureHold does the same.
    /// </summary>
    public int LineStrength(float level)
    {        
        return fishingLineStrength;
    }

    /// <summary>
    /// Grows linearly rather than by a power. Attraction 10, fish growth rate 0.5 and level 3 give
    /// 10 × (1 + 2 × 0.5) = 20, then rounded up.
    /// </summary>
    public int LureAttract(float level)
    {
        float exponent = 1f + ((level - 1f) * GlobalVars.Instance.fishItemLevelStatGrowthRate);
        return Mathf.CeilToInt(fishingLureAttraction * exponent);
    }

    public int LureHold(float level)
    {
        return fishingLureHold;
    }

    /// <summary>
    /// Uses a fixed growth of 0.25 per level above 1, divides by 3, scales by 10 and truncates.
    /// Base 6 at level 5 gives 6 × 2 / 3 = 4, so the result is 40.
    /// </summary>
    public int ReelStrength(float level)
    {
        float baseVal = fishingReelStrength;
        float levelFactor = 0.25f;
        float exponent = 1f + ((level - 1f) * levelFactor);

        float scalarVal = baseVal * exponent / 3f;

        return (int) (scalarVal * 10f);
    }
    
	/// <summary>
	/// Buffs are matched with List.Contains, and only their names are returned. If this item has
	/// {A, B} and the other item has {B, C}, the result is added A, kept B and removed C. If
	/// compare is not an ItemRecord, including null, every buff of this item counts as kept.
	/// </summary>
	public void GetBuffs(out List<string> addedBuffs, out List<string> removedBuffs, out List<string> keptBuffs, IStatRecord compare)
	{
		addedBuffs = new List<string>();
		removedBuffs = new List<string>();
		keptBuffs = new List<string>();
		
		ItemRecord compareItem = compare as ItemRecord;
		if (compareItem != null)
		{
			foreach (var cb in buffs)
			{
				if (compareItem.buffs.Contains(cb))
				{
					keptBuffs.Add(cb.name);
				}
				else
				{
					addedBuffs.Add(cb.name);
				}
			}
			foreach (var cb in compareItem.buffs)
			{
				if (!buffs.Contains(cb))
				{
					removedBuffs.Add(cb.name);
				}
			}
		}
		else
		{
			foreach (var cb in buffs)
			{
				keptBuffs.Add(cb.name);
			}
		}
	}


    /// <summary>
    /// Falls through the type, tag and hero sort keys, and compares the first pair that differs.
    /// With descending true, a smaller key returns 1, so in an ascending sort a Container (0) lands
    /// after a Weapon (1). Setting descending to false flips the sign.
    /// </summary>
    public static int CompareByType(ItemRecord a, ItemRecord b, bool descending = true)
    {
        int i = a.GetItemTypeSortPriority();
        int j = b.GetItemTypeSortPriority();
        if (i == j)
        {
            i = a.GetItemTagSortPriority();
            j = b.GetItemTagSortPriority();
        }

        if (i == j)
        {
            i = a.GetHeroSortPriority();
            j = b.GetHeroSortPriority();
        }

        if (i < j)
        {
            return descending ? 1 : -1;
        }
        else if (i > j)
        {
            return descending ? -1 : 1;
        }
        return 0;
    }
	
	    /// <summary>
	    /// Compares minEquipLevel first and the tier tag on a tie. With descending true, a higher
	    /// value returns 1; for example, levels 10 and 5 give 1. Setting descending to false flips
	    /// the sign.
	    /// </summary>
	    public static int CompareByLevel(ItemRecord a, ItemRecord b, bool descending = true)
    {
        int i = a.minEquipLevel;
        int j = b.minEquipLevel;
        if (i == j)
        {
            i = a.GetTierLevel();
            j = b.GetTierLevel();
        }

        if (i > j)
        {
            return descending ? 1 : -1;
        }
        else if (i < j)
        {
            return descending ? -1 : 1;
        }
        return 0;
    }
}
