/*
 * Wraps a shared ItemRecord with the state of one copy of an item: quantity, charges, rarity, raw
 * power level, quest, enchantment, vendor entry and generated loot. Stat queries evaluate the
 * record at the effective power level (raw level plus a rarity offset) and add the enchantment's
 * own contribution. The constructor takes a resource reference on the record and the finalizer
 * releases it. Write and Read use one fixed field order, with version checks for older saves, and
 * nest loot items recursively. Static helpers sort items by level and merge lists by filling the
 * smallest matching stack, then splitting any overflow into clones capped at the stack size.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Assertions;
using BC;

/// <summary>
/// Instances of one record can differ in rarity, quantity, charges, power level, enchantment, quest
/// and loot, because all of these live in the fields below and not on the record.
/// </summary>
public class ItemInstance : IStatRecord
{
    /// <summary>
    /// Holds the gold and item instances produced by GenerateLoot or restored by Read; m_loot stays
    /// null until a loot table yields at least one item.
    /// </summary>
    public class ItemInstanceLoot
    {
        public int gold = 0;
        public List<ItemInstance> items = new List<ItemInstance>();
    }

    /// <summary>
    /// Carried over by Clone and saved by Write; Read restores it only from save version 92 on and
    /// leaves it empty for older saves.
    /// </summary>
    private string m_vendorEntry = string.Empty;

    /// <summary>
    /// Resolved in the constructor from the record's objective, or replaced by a saved quest in
    /// Read; Write records whether it is present and then writes its body.
    /// </summary>
    private Quest m_quest = null;
    /// <summary>
    /// ITEMCOUNT_UNLIMITED (-1) marks an unlimited stack; CanUse rejects only an exact 0, so an
    /// unlimited stack stays usable.
    /// </summary>
    private int m_quantity = 0;
    private ItemRarity m_rarity = ItemRarity.Rarity0;
    private ItemRecord m_record = null;
    private int m_charges = 0;
    /// <summary>
    /// Raw base level without the rarity offset; Write, Clone and GenerateLoot use this raw value,
    /// while the itemPowerLevel property adds the offset.
    /// </summary>
    private float m_itemPowerLevel = 0f;
    private EnchantmentInstance m_enchantment = null;
    private ItemInstanceLoot m_loot = null;
    

    /// <summary>
    /// Sentinel quantity checked by the unlimited property and by MergeItemLists.
    /// </summary>
    public const int ITEMCOUNT_UNLIMITED = -1;

	//Public--------------------------------
	public ItemInstance(ItemRecord r, int qty = 1, int charges = -1)
	{
		m_record = r;
		m_itemPowerLevel = r.minItemPowerLevel;
		// Takes the resource reference that the finalizer later releases through ReleaseResources,
		// so each live instance holds exactly one.
		m_record.AddRefResources();

		m_quantity = qty;
		// A negative charges argument means "use the record default": the default -1 gives
		// record.maxCharges, while an explicit 0 is kept as 0.
		m_charges = (charges >= 0) ? charges : record.maxCharges;
        m_rarity = record.defaultRarity;

        // A quest is attached only when the objective names a tracker prefab whose asset carries a
        // QuestParams component; in every other case m_quest stays null.
        if (r.objective != null && r.objective.questTrackerPrefab != null)
        {
            ResourceRef<GameObject> prefabObj = r.objective.questTrackerPrefab;
            QuestParams questParams = prefabObj.asset.GetComponent<QuestParams>();
            if (questParams != null)
            {
                m_quest = questParams.GetQuest(r.objective);
            }
        }
	}

    /// <summary>
    /// Level offset added to the raw power level by the itemPowerLevel getter. Any rarity outside
    /// Rarity0 to Rarity4 falls through to 0, so it adds nothing.
    /// </summary>
    public static float GetRarityLevelModifier(ItemRarity rarity)
    {
        switch(rarity)
        {
            case ItemRarity.Rarity0:
                return Singleton<GlobalVars>.Instance.itemRarityLevelModifier0;
            case ItemRarity.Rarity1:
                return Singleton<GlobalVars>.Instance.itemRarityLevelModifier1;
            case ItemRarity.Rarity2:
                return Singleton<GlobalVars>.Instance.itemRarityLevelModifier2;
            case ItemRarity.Rarity3:
                return Singleton<GlobalVars>.Instance.itemRarityLevelModifier3;
            case ItemRarity.Rarity4:
                return Singleton<GlobalVars>.Instance.itemRarityLevelModifier4;
        }

        return 0f;
    }

    // STANDARD GETTERS

    public ItemRecord record
    {
        get { return m_record; }
    }

    public Quest quest
    {
        get { return m_quest; }
    }

    public ItemInstanceLoot loot
    {
        get { return m_loot; }
    }

    public ItemRarity rarity
    {
        get { return m_rarity; }
        set { m_rarity = value; }
    }

	public int quantity
	{
		get { return m_quantity;   }
		// Negative assignments are ignored without error, so the property can never store
		// ITEMCOUNT_UNLIMITED; the constructor and Consume write the field directly.
		set { if (value >= 0) { m_quantity = value; } }
	}

	public int charges
	{
		get { return m_charges; }
		set { m_charges = value; }
	}

    // THIS IS THE BASE LEVEL OF THE ITEM
    // BEFORE ANY OTHER BUFFS/FACTORS ARE APPLIED
    public float itemPowerLevel
    {
        // Example: raw level 10 and a rarity offset of 2 give 12. The setter stores its value as
        // the raw level, so writing a getter result back would count the offset twice.
        get { return m_itemPowerLevel + GetRarityLevelModifier(m_rarity); }
        set { m_itemPowerLevel = value; }
    }

    public EnchantmentInstance enchantment
    {
        get { return m_enchantment; }
    }

    public bool unlimited
    {
        get { return m_quantity == ITEMCOUNT_UNLIMITED;  }
    }

    public int value
    {
        // Base gold value straight from the record; rarity is not applied here (see
        // GetRarityModifier).
        get { return record.baseValue; }
    }

    public int shadowCoinValue
    {
        get { return record.baseShadowCoinValue; }
    }

    public string vendorEntry
    {
        get { return m_vendorEntry; }
        set { m_vendorEntry = value; }
    }

    public string BuildDescription()
    {
        // The record builds its text at the effective level. An enchantment appends a second line
        // of the form effect name plus effect text, wrapped in a rich-text color tag that uses the
        // enchantment's own rarity color as a hex string.
        string desc = record.CalculateDescription(itemPowerLevel);
        if (enchantment != null)
        {
            desc = string.Format("{0}\n<color={1}>{2}</color>", desc, enchantment.GetRarityLevelColor().ToRGBHex(), ItemRecord.itemEffectDescLocStr.Format(enchantment.record.name, enchantment.CalculateDescription()));           
        }

        return desc;
    }

    // OVERRIDES

    public override string ToString()
    {
        // Prints "null" rather than throwing when no record is set.
        return string.Format("ItemInstance {0}", (record != null) ? record.id : "null");
    }

    // DESTRUCTOR

    ~ItemInstance()
	{
		// Releases the reference taken in the constructor. It runs only when the garbage collector
		// finalizes the instance, so the release time is not deterministic.
		if (m_record != null) m_record.ReleaseResources();
	}

    // OTHERS

    public static Color GetRarityLevelColor(ItemRarity rarity)
    {
        return BehaviourSingleton<ColorManager>.Instance.GetRarityLevelColor(rarity);
    }

    public Color GetRarityLevelColor()
    {
        // Uses the item's rarity; an enchantment's color comes from its own rarity instead.
        return GetRarityLevelColor(rarity);
    }

    public float GetRarityModifier()
    {
        // Value multiplier, separate from the level offset in GetRarityLevelModifier. Rarity0 and
        // any unlisted rarity return modifier0 instead of 0.
        switch (rarity)
        {
            case ItemRarity.Rarity4:
                return Singleton<GlobalVars>.Instance.itemRarityValueModifier4;
            case ItemRarity.Rarity3:
                return Singleton<GlobalVars>.Instance.itemRarityValueModifier3;
            case ItemRarity.Rarity2:
                return Singleton<GlobalVars>.Instance.itemRarityValueModifier2;
            case ItemRarity.Rarity1:
                return Singleton<GlobalVars>.Instance.itemRarityValueModifier1;
        }

        return Singleton<GlobalVars>.Instance.itemRarityValueModifier0;
    }

    public void Consume()
    {
        // Writes the field directly and skips the non-negative check in the quantity setter.
        m_quantity--;
    }

    public bool CanSell(Inventory.Currency currencyType, bool ignoreQuest = false)
    {
        // An item can be sold only if the record allows it, it is not a container, and it is not
        // tied to a quest (unless ignoreQuest is set). Its price in the requested currency must
        // also be positive: a gold sale with baseValue 0 fails, and a shadow-coin sale checks only
        // shadowCoinValue.
        return !record.cannotBeSold &&
               record.type != ItemRecord.Type.Container &&
               (ignoreQuest || (quest == null && record.type != ItemRecord.Type.Quest)) &&
               (!(currencyType == Inventory.Currency.Gold) || value > 0) && 
               (!(currencyType == Inventory.Currency.ShadowCoin) || shadowCoinValue > 0);
    }

	public bool CanUseOnFighter(FighterStats target)
	{
		// Dead targets are rejected unless the record lists IsDead; living targets pass this gate.
		if (target.IsAlive() == false && !record.canUseCases.Contains(ItemRecord.CanUseCase.IsDead))
			return false;

        // The character cases (IsGully through IsKnolan) only narrow the allowed targets by
        // fighter record id. The switch below never grants use for them, so an item that lists
        // only a character case never returns true.
        if (record.canUseCases.Contains(ItemRecord.CanUseCase.IsGully) && target.record.id != "gully")
            return false;

        if (record.canUseCases.Contains(ItemRecord.CanUseCase.IsCalibretto) && target.record.id != "calibretto")
            return false;

        if (record.canUseCases.Contains(ItemRecord.CanUseCase.IsGarrison) && target.record.id != "garrison")
            return false;

        if (record.canUseCases.Contains(ItemRecord.CanUseCase.IsAlumon) && target.record.id != "alumon")
            return false;

        if (record.canUseCases.Contains(ItemRecord.CanUseCase.IsRedMonika) && target.record.id != "redMonika")
            return false;

        if (record.canUseCases.Contains(ItemRecord.CanUseCase.IsKnolan) && target.record.id != "knolan")
            return false;

        // The first case in the list that the target meets returns true. Since every satisfied
        // case returns true, the order of the cases does not change the result; an empty list
        // gives false.
        foreach (ItemRecord.CanUseCase useCase in record.canUseCases)
		{
			switch (useCase)
			{
				case ItemRecord.CanUseCase.Always:
					return true;
				case ItemRecord.CanUseCase.HasDebuffs:
					// List.Find returns null when no attached buff is a debuff.
					if (target.attachedBuffs.Find(b => b.record.buffOrDebuff == CombatBuffRecord.BuffOrDebuff.Debuff) != null)
						return true;
					break;
				case ItemRecord.CanUseCase.HealthNotFull:
					if (target.health < target.maxHealth)
						return true;
					break;
				case ItemRecord.CanUseCase.IsDead:
					if (target.IsAlive() == false)
						return true;
					break;
				case ItemRecord.CanUseCase.ManaNotFull:
					if (target.blueMana < target.maxBlueMana)
						return true;
					break;
                case ItemRecord.CanUseCase.PerksNotMaxed:
                    // Allowed while the fighter's total perk points are below the global cap.
                    if (target.totalPerkPoints < Singleton<GlobalVars>.Instance.maxPerkPoints)
                        return true;
                    break;
            }
		}
		return false;
	}

    public bool CanUse(List<FighterStats> targets)
    {
        // Item-level checks run first; after that, one eligible target is enough. An empty target
        // list returns false.
        if (!CanUse())
            return false;

        foreach(FighterStats target in targets)
        {
            if (CanUseOnFighter(target))
                return true;
        }

        return false;
    }

    public bool CanUse()
    {
        // Requires a usable record, a quantity other than 0 (so -1, unlimited, passes) and the tag
        // that matches the current mode. Game modes other than Combat and Dungeon add no tag
        // requirement.
        if (!record.IsUsable())
            return false;

        if (m_quantity == 0)
            return false;

        if (GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Combat && !record.HasTag("useInCombat"))
            return false;

        if (GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Dungeon && !record.HasTag("useInDungeon"))
            return false;

        return true;
    }

    public void Enchant(EnchantmentRecord enchantRecord, float level = -1f, ItemRarity rarity = ItemRarity.Rarity0)
    {
        // Replaces any existing enchantment.
        m_enchantment = new EnchantmentInstance(enchantRecord);
        // A level of 0 or below keeps whatever base level the new EnchantmentInstance starts with.
        if (level > 0f)
            m_enchantment.baseEnchantPowerLevel = level;

        m_enchantment.rarity = rarity;
    }

    public void GenerateLoot()
    {
        // Does nothing once loot exists, so a container's contents are rolled only once.
        if (m_loot != null)
            return;

        ItemLoot lootTable = record.GetLootTable();
        if (lootTable != null)
        {
            ItemRarityChances chances = null;
            float enchantChance = 0f;
            // Rarity0 and any unlisted rarity leave chances null and enchantChance 0, and both are
            // passed on that way.
            switch (rarity)
            {
                case ItemRarity.Rarity1:
                    chances = new ItemRarityChances(Singleton<GlobalVars>.Instance.randomLootRarityChances1);
                    enchantChance = Singleton<GlobalVars>.Instance.randomLootEnchantChance1;
                    break;
                case ItemRarity.Rarity2:
                    chances = new ItemRarityChances(Singleton<GlobalVars>.Instance.randomLootRarityChances2);
                    enchantChance = Singleton<GlobalVars>.Instance.randomLootEnchantChance2;
                    break;
                case ItemRarity.Rarity3:
                    chances = new ItemRarityChances(Singleton<GlobalVars>.Instance.randomLootRarityChances3);
                    enchantChance = Singleton<GlobalVars>.Instance.randomLootEnchantChance3;
                    break;
                case ItemRarity.Rarity4:
                    chances = new ItemRarityChances(Singleton<GlobalVars>.Instance.randomLootRarityChances4);
                    enchantChance = Singleton<GlobalVars>.Instance.randomLootEnchantChance4;
                    break;
            }

            // Enchant level window built from the truncated raw level, without the rarity offset.
            // Example: raw 12.7 and a variance of 3 give a window of 9 to 15.
            int enchantLevelMin = (int)m_itemPowerLevel - Singleton<GlobalVars>.Instance.lootEnchantLevelDungeonVariance;
            int enchantLevelMax = (int)m_itemPowerLevel + Singleton<GlobalVars>.Instance.lootEnchantLevelDungeonVariance;

            ItemLootSpawnParams spawnParams = new ItemLootSpawnParams()
            {
                rarityChances = chances,
                enchantChance = enchantChance,
                enchantLevelMin = enchantLevelMin,
                enchantLevelMax = enchantLevelMax
            };

            lootTable.GenerateLoot(spawnParams);

            // A roll that yields only gold and no items is discarded and m_loot stays null, so a
            // later call rolls again.
            if (lootTable.items.Count > 0)
            {
                m_loot = new ItemInstanceLoot();
                m_loot.gold = lootTable.gold;
                // Copies the references from the table's item list into a new list owned by
                // m_loot.
                m_loot.items.AddRange(lootTable.items);
            }
        }
    }

    public ItemInstance Clone()
    {
        // Copies quantity, charges, rarity, vendor entry and raw power level. The object
        // initializer can set private fields because it runs inside the class. The constructor
        // resolves the quest again from the record and takes its own resource reference;
        // enchantment and loot are not copied.
        ItemInstance clone = new ItemInstance(record, m_quantity, m_charges)
        {
            m_rarity = m_rarity,
            m_vendorEntry = this.m_vendorEntry,
            m_itemPowerLevel = this.m_itemPowerLevel,
        };

        return clone;
    }

    public void Write(SaveFileWriter sfw)
    {
        // The field order here must match Read exactly, because Read has no field tags and any
        // mismatch shifts every later value.
        sfw.WriteString(m_record.id);
        sfw.WriteInt((int)m_rarity);
        sfw.WriteInt(m_quantity);
        sfw.WriteInt(m_charges);
        // Saves the raw level; Read restores it through the setter, which also stores raw, so the
        // rarity offset is not counted twice.
        sfw.WriteFloat(m_itemPowerLevel);
        bool hasQuest = (m_quest != null);
        sfw.WriteBool(hasQuest);
        sfw.WriteString(m_vendorEntry);

        // Without an enchantment, an empty id, 0 and Rarity0 are written so the record keeps the
        // same layout.
        sfw.WriteString(m_enchantment != null ? m_enchantment.record.id : string.Empty);
        sfw.WriteFloat(m_enchantment != null ? m_enchantment.baseEnchantPowerLevel : 0f);
        sfw.WriteInt(m_enchantment != null ? (int)m_enchantment.rarity : (int)ItemRarity.Rarity0);

        if (hasQuest)
        {
            // The quest body comes after the enchantment fields, even though its flag was written
            // earlier; Read follows the same order.
            m_quest.Write(sfw);
        }

        bool hasLoot = loot != null;
        sfw.WriteBool(hasLoot);
        if (hasLoot)
        {
            sfw.WriteInt(loot.gold);
            int lootItemCount = loot.items.Count;
            sfw.WriteInt(lootItemCount);
            // Each loot item is written with this same method, so loot can nest to any depth.
            for (int i = 0; i < loot.items.Count; ++i)
            {
                loot.items[i].Write(sfw);
            }

        }
    }

    public static ItemInstance Read(SaveFileReader sfr)
    {
        // Saves older than version 04 are not read and produce null.
        if (sfr.version >= SaveFileInfo._VERSION_04)
        {
            string itemId = sfr.ReadString();
            int rarity = sfr.ReadInt();
            int qty = sfr.ReadInt();
            int charges = sfr.ReadInt();
            float itemPowerLevel = sfr.ReadFloat();
            bool hasQuest = sfr.ReadBool();
            // Vendor entry exists only from version 92; enchantment rarity only from version 94,
            // and older saves default it to Rarity1.
            string vendorEntry = (sfr.version >= SaveFileInfo._VERSION_92) ? sfr.ReadString() : string.Empty;
            string enchantId = sfr.ReadString();
            float enchantLevel = sfr.ReadFloat();
            int enchantRarity = (sfr.version >= SaveFileInfo._VERSION_94) ? sfr.ReadInt() : (int)ItemRarity.Rarity1;
            
            Quest quest = null;
            if (hasQuest)
            {
                // The quest is read whenever its flag is set, even if the item is later dropped,
                // so the stream stays aligned.
                quest = new Quest(null);
                quest.Read(sfr);
            }
            
            bool hasLoot = false;
            ItemInstanceLoot loot = null;
            // Loot sections exist only from version 71.
            if (sfr.version >= SaveFileInfo._VERSION_71)
            {
                hasLoot = sfr.ReadBool();
                if (hasLoot)
                {
                    loot = new ItemInstanceLoot();
                    loot.gold = sfr.ReadInt();

                    List<ItemInstance> items = new List<ItemInstance>();
                    int lootCount = sfr.ReadInt();
                    for (int i = 0; i < lootCount; ++i)
                    {
                        // Reads recursively. A null entry (unknown id or quantity 0) has already
                        // consumed its bytes, so leaving it out keeps the stream aligned.
                        ItemInstance lootItem = ItemInstance.Read(sfr);
                        if (lootItem != null) { items.Add(lootItem); }
                    }
                    loot.items.AddRange(items);
                }
            }

            // The record lookup comes after every field, including nested loot, has been read, so
            // a dropped item never leaves unread bytes behind.
            ItemRecord itemRecord = BaseRecord<ItemRecord>.Find(itemId);
            // An unknown id or a zero quantity drops the item and returns null.
            if (itemRecord != null && qty != 0)
            {
                ItemInstance item = new ItemInstance(itemRecord, qty, charges);
                item.itemPowerLevel = itemPowerLevel;
                item.rarity = (ItemRarity)rarity;
                item.vendorEntry = vendorEntry;
                if (hasQuest) { item.m_quest = quest; }

                EnchantmentRecord enchant = BaseRecord<EnchantmentRecord>.Find(enchantId);
                if (enchant != null)
                {
                    item.m_enchantment = new EnchantmentInstance(enchant);
                    // Before version 94 the saved level is used only if it exceeds the
                    // enchantment's minimum. Example: minimum 5 and saved 3 keep the default level
                    // of the new instance.
                    if (sfr.version >= SaveFileInfo._VERSION_94 || enchantLevel > enchant.minPowerLevel)
                    {
                        item.m_enchantment.baseEnchantPowerLevel = enchantLevel;
                    }
                    item.m_enchantment.rarity = (ItemRarity)enchantRarity;
                }

                // Saves from version 71 on carry their loot (possibly null). Older containers roll
                // new loot, since their saves hold none.
                if (sfr.version >= SaveFileInfo._VERSION_71)
                {
                    item.m_loot = loot;
                }
                else if (item.record.type == ItemRecord.Type.Container)
                {
                    // This was added just for older saves to properly recreate the loot table
                    item.GenerateLoot();
                }

                return item;
            }
        }

        return null;
    }

    public float Level(float notApplicable = 0f)
    {
        // The argument is ignored; the record is evaluated at the effective level.
        return record.Level(itemPowerLevel);
    }

    public float SecondaryLevel(float notApplicable = 0f)
    {
        // Returns the enchantment's power level, or 0 with no enchantment.
        float secondary = 0f;
        if (enchantment != null)
        {
            secondary = enchantment.enchantPowerLevel;
        }

        return secondary;
    }

    public int TotalAttackPower(float notApplicable = 0f)
    {
        // Each stat method below follows this pattern: the record's value at the effective level
        // plus the enchantment's flat contribution when one exists. The argument is always
        // ignored.
        int totalAttackPower = record.TotalAttackPower(itemPowerLevel);

        if (m_enchantment != null)
        {
            totalAttackPower += m_enchantment.TotalAttackPower();
        }

        return totalAttackPower;
    }

    public int TotalStamina(float notApplicable = 0f)
    {
        int totalStamina = record.TotalStamina(itemPowerLevel);

        if (m_enchantment != null)
        {
            totalStamina += m_enchantment.TotalStamina();
        }

        return totalStamina;
    }

    public int TotalPhysicalDefense(float notApplicable = 0f)
    {
        int totalPhysicalDefense = record.TotalPhysicalDefense(itemPowerLevel);

        if (m_enchantment != null)
        {
            totalPhysicalDefense += m_enchantment.TotalPhysicalDefense();
        }

        return totalPhysicalDefense;
    }

    public int TotalMagicalDefense(float notApplicable = 0f)
    {
        int totalMagicalDefense = record.TotalMagicalDefense(itemPowerLevel);

        if (m_enchantment != null)
        {
            totalMagicalDefense += m_enchantment.TotalMagicalDefense();
        }

        return totalMagicalDefense;
    }

    public int WeaponDamage(float notApplicable = 0f)
    {
        int weaponDamage = record.WeaponDamage(itemPowerLevel);

        if (m_enchantment != null)
        {
            weaponDamage += m_enchantment.WeaponDamage();
        }

        return weaponDamage;
    }

    public int Armor(float notApplicable = 0f)
    {
        int armor = record.Armor(itemPowerLevel);

        if (m_enchantment != null)
        {
            armor += m_enchantment.Armor();
        }

        return armor;
    }

    public int MagicArmor(float notApplicable = 0f)
    {
        int magicArmor = record.MagicArmor(itemPowerLevel);

        if (m_enchantment != null)
        {
            magicArmor += m_enchantment.MagicArmor();
        }

        return magicArmor;
    }

    public int ArmorSoak(float notApplicable = 0f)
    {
        int armorSoak = record.ArmorSoak(itemPowerLevel);

        if (m_enchantment != null)
        {
            armorSoak += m_enchantment.ArmorSoak();
        }

        return armorSoak;
    }

    public int Stamina(float notApplicable = 0f)
    {
        int stamina = record.Stamina(itemPowerLevel);

        if (m_enchantment != null)
        {
            stamina += m_enchantment.Stamina();
        }

        return stamina;
    }

    public int Will(float notApplicable = 0f)
    {
        int will = record.Will(itemPowerLevel);

        if (m_enchantment != null)
        {
            will += m_enchantment.Will();
        }

        return will;
    }
    public int AttackPower(float notApplicable = 0f)
    {
        int attackPower = record.AttackPower(itemPowerLevel);

        if (m_enchantment != null)
        {
            attackPower += m_enchantment.AttackPower();
        }

        return attackPower;
    }

    public int PhysicalDefense(float notApplicable = 0f)
    {
        int physicalDefense = record.PhysicalDefense(itemPowerLevel);

        if (m_enchantment != null)
        {
            physicalDefense += m_enchantment.PhysicalDefense();
        }

        return physicalDefense;
    }

    public int MagicDefense(float notApplicable = 0f)
    {
        int magicDefense = record.MagicDefense(itemPowerLevel);

        if (m_enchantment != null)
        {
            magicDefense += m_enchantment.MagicDefense();
        }

        return magicDefense;
    }

    public int Haste(float notApplicable = 0f)
    {
        int haste = record.Haste(itemPowerLevel);

        if (m_enchantment != null)
        {
            haste += m_enchantment.Haste();
        }

        return haste;
    }

    public int Evade(float notApplicable = 0f)
    {
        int evade = record.Evade(itemPowerLevel);

        if (m_enchantment != null)
        {
            evade += m_enchantment.Evade();
        }

        return evade;
    }

    public int Crit(float notApplicable = 0f)
    {
        int crit = record.Crit(itemPowerLevel);

        if (m_enchantment != null)
        {
            crit += m_enchantment.Crit();
        }

        return crit;
    }

    public float CritDamage(float notApplicable = 0f)
    {
        float critDamage = record.CritDamage(itemPowerLevel);

        if (m_enchantment != null)
        {
            critDamage += m_enchantment.CritDamage();
        }

        return critDamage;
    }

    public float Healing(float notApplicable = 0f)
    {
        float healing = record.Healing(itemPowerLevel);

        if (m_enchantment != null)
        {
            healing += m_enchantment.Healing();
        }

        return healing;
    }

    public float HealingRecieved(float notApplicable = 0f)
    {
        float healingReceived = record.HealingRecieved(itemPowerLevel);

        if (m_enchantment != null)
        {
            healingReceived += m_enchantment.HealingRecieved();
        }

        return healingReceived;
    }

    public int LineStrength(float notApplicable = 0f)
    {
        // The four fishing stats come from the record alone; enchantments add nothing to them.
        int lineStrength = record.LineStrength(itemPowerLevel);
        return lineStrength;
    }

    public int LureAttract(float notApplicable = 0f)
    {
        int lureAttract = record.LureAttract(itemPowerLevel);
        return lureAttract;
    }

    public int LureHold(float notApplicable = 0f)
    {
        int lureHold = record.LureHold(itemPowerLevel);
        return lureHold;
    }

    public int ReelStrength(float notApplicable = 0f)
    {
        int reelStrength = record.ReelStrength(itemPowerLevel);
        return reelStrength;
    }

    // IBUFFHANDLER SECTION
    public void GetBuffs(out List<string> addedBuffs, out List<string> removedBuffs, out List<string> keptBuffs, IStatRecord compare)
    {
        // A null compare or a non-item compare takes the else branch.
        ItemInstance otherItem = compare as ItemInstance;
        if (otherItem != null)
        {
            // The record builds the three lists; enchantment buffs are then added to them by
            // enchantment name.
            record.GetBuffs(out addedBuffs, out removedBuffs, out keptBuffs, otherItem.record);

            // Only an enchantment on this item that has buffs produces entries. The same
            // enchantment record on both items counts as kept; a different one is added, and the
            // other item's enchantment is marked removed.
            if (enchantment != null && enchantment.record.buffs.Count > 0)
            {
                if (otherItem.enchantment != null)
                {
                    if (enchantment.record == otherItem.enchantment.record)
                    {
                        keptBuffs.Add(enchantment.record.name);
                    }
                    else
                    {
                        addedBuffs.Add(enchantment.record.name);
                        removedBuffs.Add(otherItem.enchantment.record.name);
                    }
                }
                else
                {
                    addedBuffs.Add(enchantment.record.name);
                }
            }
        }
        else
        {
            record.GetBuffs(out addedBuffs, out removedBuffs, out keptBuffs, null);

            if (enchantment != null && enchantment.record.buffs.Count > 0)
            {
                // With nothing to compare against, this item's enchantment buffs are reported as
                // kept.
                keptBuffs.Add(enchantment.record.name);
            }
        }
    }
    //END IBUFFHANDLER SECTION

    public StatDelta GetDeltaFromItem(ItemInstance currentItemInstance)
    {
        StatDelta delta = null;
        if (currentItemInstance != null)
        {
            // With a current item, this item is compared against it with 0f for both numeric
            // arguments; with none, it is compared against null with 1f for both.
            delta = StatDelta.GetDeltaFromElements(this, 0f, currentItemInstance, 0f);
        }
        else
        {
            delta = StatDelta.GetDeltaFromElements(this, 1f, null, 1f);
        }

        return delta;
    }

    public void UseOutOfCombat(List<FighterStats> targets)
    {
        // Only fighters that pass CanUseOnFighter receive the effects; CanUse() is not checked
        // here.
        List<FighterStats> validTargets = targets.Where(x => CanUseOnFighter(x)).ToList();
        if (validTargets.Count > 0)
        {
            // The four triggers run in order on the same filtered list; null triggers are skipped
            // inside ExecuteUseTrigger.
            ExecuteUseTrigger(record.useTrigger01, validTargets);
            ExecuteUseTrigger(record.useTrigger02, validTargets);
            ExecuteUseTrigger(record.useTrigger03, validTargets);
            ExecuteUseTrigger(record.useTrigger04, validTargets);

            // One unit is spent per use, and only when at least one target was valid.
            Consume();
        }
    }

    private void ExecuteUseTrigger(CodeSnippet trigger, List<FighterStats> targets)
    {
        if (trigger == null)
            return;

        // Truncated effective level, exposed to the snippet along with param1 and param2 before it
        // is evaluated.
        int sourceLevel = (int)itemPowerLevel;

        trigger.variables["sourceLevel"] = sourceLevel;
        trigger.variables["param1"] = record.param1;
        trigger.variables["param2"] = record.param2;
        trigger.Evaluate();
        float amount = trigger.GetFloatArg("amount");

        int scaleToLevel = Mathf.FloorToInt(trigger.GetFloatArg("scaleToLevel"));
        if (scaleToLevel > 0)
        {
            // Compounds the amount by the global rate once per level above 1. Example: amount 100,
            // rate 0.1 and scaleToLevel 3 give 100 × 1.1² = 121; a scaleToLevel of 1 leaves it
            // unchanged.
            amount *= Mathf.Pow(1.0f + Singleton<GlobalVars>.Instance.combatScaleToLevelRate, scaleToLevel - 1);
        }

        switch (trigger.functionName)
        {
            case "heal":
                amount = FighterStats.RoundHealth(amount);
                foreach (FighterStats target in targets)
                {
                    // The base amount is rounded, then scaled by each target's healing-received
                    // percentage and rounded again. Example: 121 at 150% gives 181.5 before the
                    // second rounding.
                    float healAmount = FighterStats.RoundHealth(amount * (target.healingReceivedPercent / 100f));
                    target.health += healAmount;
                }
                break;
            case "addBlueMana":
                foreach (FighterStats target in targets)
                {
                    target.blueMana += amount;
                }
                break;
            case "applyBuff":
                CombatBuffRecord buffRecord = trigger.GetRecordArg<CombatBuffRecord>("buff");
                if (buffRecord != null)
                {
                    foreach (FighterStats target in targets)
                    {
                        target.CastBuff(target, buffRecord, record.param1, record.param2, sourceLevel, CombatBuffInstance.Cause.Item, record.name);
                    }
                }
                break;
            case "revive":
                float healthRestorePercent = trigger.GetFloatArg("healthRestorePercent");               
                foreach (FighterStats target in targets)
                {
                    // Revives with 1 health unless the trigger gives a positive fraction. Example:
                    // 0.25 on a max health of 400 gives Ceil(100) = 100.
                    float wantedHealth = 1f;
                    if (healthRestorePercent > 0f)
                    {
                        wantedHealth = Mathf.Ceil(target.maxHealth * healthRestorePercent);
                    }

                    target.Revive(wantedHealth);
                }
                break;
            case "dispel":
                // Debuff is passed as the default buff type; the number of buffs to dispel is
                // floored to a whole count.
                CombatBuffRecord.BuffOrDebuff buffOrDebuff = trigger.GetEnumArg<CombatBuffRecord.BuffOrDebuff>("buffOrDebuff", CombatBuffRecord.BuffOrDebuff.Debuff);
                int maxBuffsToDispel = Mathf.FloorToInt(trigger.GetFloatArg("maxBuffsToDispel"));
                foreach (FighterStats target in targets)
                {
                    target.DispelBuffs(buffOrDebuff, maxBuffsToDispel, false, string.Empty);
                }
                break;
            case "addPerkPoints":
                // 1 is passed as the default point count.
                int points = (int)trigger.GetFloatArg("points", 1f);
                foreach (FighterStats target in targets)
                {
                    target.AddPerkPoints(points);
                }
                break;
            case "addPerkPointsAllHeroes":
                int pointsAllHeroes = (int)trigger.GetFloatArg("points", 1f);
                // Ignores the targets and grants points to every hero returned by GameState.
                foreach (FighterStats hero in Singleton<GameState>.Instance.GetAllHeroes())
                {
                    hero.AddPerkPoints(pointsAllHeroes);
                }
                break;
            case "unlockCraftingTag":
                string tag = trigger.GetStringArg("tag");
                // A blank tag does nothing.
                if (!tag.Blank())
                {
                    Singleton<CraftingManager>.Instance.UnlockCraftingTag(tag);
                }
                break;

        }
    }

    public static int CompareByLevel(ItemInstance a, ItemInstance b, bool descending = true)
    {
        // Compares effective levels, including the rarity offset.
        float l1 = a.itemPowerLevel;
        float l2 = b.itemPowerLevel;

        // Equal levels defer to the record comparison. With descending set, a higher level sorts
        // first: levels 12 and 10 return -1.
        if (l1 == l2) { return ItemRecord.CompareByLevel(a.record, b.record, descending); }
        if (l1 < l2) { return descending ? 1 : -1; }
        if (l1 > l2) { return descending ? -1 : 1; }
        // Reached only when neither comparison holds, as with a NaN level.
        return 0;
    }

    private static ItemInstance FindItem(List<ItemInstance> items, string itemId, Inventory.EStackState stackState = Inventory.EStackState.None)
    {
        ItemInstance foundItem = null;

        // Returns null when no item matches itemId.
        foreach (ItemInstance i in items)
        {
            if (i.record.id == itemId)
            {
                if (foundItem == null) { foundItem = i; }

                switch (stackState)
                {
                    case Inventory.EStackState.Highest:
                        // Highest and Lowest scan the whole list and use strict comparisons, so
                        // among equal quantities the earliest match wins.
                        if (i.quantity > foundItem.quantity)
                        {
                            foundItem = i;
                        }
                        break;

                    case Inventory.EStackState.Lowest:
                        if (i.quantity < foundItem.quantity)
                        {
                            foundItem = i;
                        }
                        break;

                    case Inventory.EStackState.None:
                        // None returns the first match immediately.
                        return i;
                }
            }
        }

        return foundItem;
    }

    public static void MergeItemLists(List<ItemInstance> destList, List<ItemInstance> addItems, bool canOverrideMaxStack = false)
    {
        foreach (ItemInstance addItem in addItems)
        {
            int amountToAdd = addItem.quantity;

            // Each incoming item stacks only onto the matching stack with the smallest quantity in
            // destList.
            ItemInstance itemToStackWith = ItemInstance.FindItem(destList, addItem.record.id, Inventory.EStackState.Lowest);

            if (itemToStackWith != null)
            {
                // infinite is greedy so don't let a stack be infinite before we even add to it
                if (itemToStackWith.unlimited)
                {
                    // An unlimited target stack absorbs the whole incoming amount.
                    addItem.quantity = 0;
                }

                if (addItem.unlimited)
                {
                    itemToStackWith.quantity = ItemInstance.ITEMCOUNT_UNLIMITED;
                    addItem.quantity = 0;
                }
                else
                {
                    // With the override, the full amount goes onto the stack and the stack cap is
                    // ignored.
                    if (canOverrideMaxStack)
                    {
                        itemToStackWith.quantity += addItem.quantity;
                        addItem.quantity = 0;
                    }
                    else
                    {
                        // Fills the stack up to the record's cap. Example: cap 20, stack 15 and 12
                        // incoming move 5 across and leave 7.
                        int amountWithoutExceed = itemToStackWith.record.maxStackSize - itemToStackWith.quantity;
                        int amountToAddWithoutExceed = Mathf.Min(amountWithoutExceed, addItem.quantity);

                        itemToStackWith.quantity += amountToAddWithoutExceed;
                        addItem.quantity -= amountToAddWithoutExceed;
                    }
                }
            }

            // signifies this item has a stack of items leftover
            if (addItem.quantity != 0)
            {
                // Any remainder is split into clones of exactly the cap. Example: cap 20 and 45
                // left give two clones of 20, then addItem itself joins with 5.
                if (!canOverrideMaxStack && addItem.quantity > addItem.record.maxStackSize)
                {
                    while (addItem.quantity > addItem.record.maxStackSize)
                    {
                        ItemInstance clonedItem = addItem.Clone();
                        clonedItem.quantity = addItem.record.maxStackSize;
                        addItem.quantity -= addItem.record.maxStackSize;

                        destList.Add(clonedItem);
                    }
                }
                // The incoming instance itself is added to destList, so the caller's object now
                // lives in both lists; an unlimited leftover (-1) is added without splitting.
                destList.Add(addItem);                
            }
        }
    }
}
