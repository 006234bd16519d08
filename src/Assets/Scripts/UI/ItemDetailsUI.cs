/*
 * Renders a tooltip for whatever is assigned to data: an item record, an item instance or an
 * enchantment record. It can also take an item or enchantment to compare against, a preview power
 * level and rarity, and the hero inspecting it. Every public setter only marks the view dirty.
 * LateUpdate then rebuilds it through UpdateVisual at most once per frame, and OnEnable flushes
 * pending changes as soon as the tooltip is shown. UpdateVisual hides all pooled stat rows and
 * fills in the name, description and required-level badge. It then builds a StatDelta against the
 * comparison target and adds one row per nonzero stat, drawing rows from a pool grown by cloning a
 * hidden template.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BC;

using TMPro;


/// <summary>
/// Displays a tooltip with data on an item record or item instance.
/// </summary>
public class ItemDetailsUI : UIBehaviour
{

	/// <summary>
	/// Background and text colours for the required-level badge, chosen by whether the inspecting
	/// hero, or any unlocked hero, can equip the item.
	/// </summary>
	private static readonly Color CanEquipColor = "817B68FF".ToColor();
	private static readonly Color CanEquipTextColor = Color.white;
	private static readonly Color CannotEquipColor = "620000FF".ToColor();
	private static readonly Color CannotEquipTextColor = "F47C7CFF".ToColor();

	/// <summary>
	/// Static, so every tooltip shares one instance of each string; the first Awake creates them.
	/// </summary>
	private static LocString reqLvlLocStr { get; set; }
	private static LocString enchantLvlLocStr { get; set; }

	private TextMeshProUGUI nameText { get; set; }
	private TextMeshProUGUI flavorText { get; set; }
	private TextMeshProUGUI requiredLevelText { get; set; }

	private GameObject itemStatGridContainer { get; set; }
	private Image requiredLevelContainer { get; set; }

	private ItemIconUI iconUI { get; set; }

	private HeroStatUI prominentStatUI { get; set; }
	private Image prominentStatIcon { get; set; }
	private List<HeroStatUI> heroStatUIs { get; set; }
	private HeroStatUI heroStatUITemplate { get; set; }

	private GameObject heroEquipIndicator { get; set; }
	private Image heroEquipIcon { get; set; }

	/// <summary>
	/// Set by each setter and cleared by LateUpdate after a rebuild, so several changes in one
	/// frame cost one UpdateVisual.
	/// </summary>
	private bool m_isDirty = false;

	/// <summary>
	/// Position of the next pooled stat row to hand out. UpdateVisual resets it to 0, and
	/// GetNextHeroStatUI advances it.
	/// </summary>
	private int m_currentHeroStatUIIndex = 0;

	private Image statCalloutBG { get; set; }

	[SerializeField]
	private ItemInstance m_compareToItem = null;

	[SerializeField]
	private EnchantmentInstance m_compareToEnchant = null;

	public ItemInstance compareToItem
	{
		get
		{
			return m_compareToItem;
		}
		set
		{
			m_isDirty = true;
			m_compareToItem = value;
		}
	}

	public EnchantmentInstance compareToEnchant
	{
		get
		{
			return m_compareToEnchant;
		}
		set
		{
			m_isDirty = true;
			m_compareToEnchant = value;
		}
	}

	protected object m_data = null;

	/// <summary>
	/// Accepts:
	/// - ItemRecord
	/// - ItemInstance
	/// - EnchantmentRecord
	/// </summary>
	public object data
	{
		get
		{
			return m_data;
		}
		// The icon gets the new data at once, while the text waits for the next LateUpdate.
		set
		{
			m_isDirty = true;
			m_data = value;
			if (iconUI != null)
			{
				iconUI.data = m_data;
			}
		}
	}

	private GameObject visual { get; set; }

	private float m_itemPowerLevelPreview = 1f;
	/// <summary>
	/// The getter returns the stored value plus the rarity modifier of itemRarityPreview, so
	/// reading it back differs from what was written. For example, if 1 is written and the modifier
	/// is 0.5, the getter returns 1.5. The modifier comes from the preview rarity, never from an
	/// ItemInstance's own rarity.
	/// </summary>
	public float itemPowerLevelPreview
	{
		get
		{
			return m_itemPowerLevelPreview + ItemInstance.GetRarityLevelModifier(itemRarityPreview);
		}
		set
		{
			m_isDirty = true;
			m_itemPowerLevelPreview = value;
		}
	}

	private FighterStats m_heroCheckingItem = null;
	public FighterStats heroCheckingItem
	{
		get
		{
			return m_heroCheckingItem;
		}
		set
		{
			m_isDirty = true;
			m_heroCheckingItem = value;
		}
	}

	private ItemRarity m_itemRarityPreview = ItemRarity.Rarity0;
	public ItemRarity itemRarityPreview
	{
		get
		{
			return m_itemRarityPreview;
		}

		// The icon's rarity is updated immediately; the rest of the tooltip waits for the dirty
		// rebuild.
		set
		{
			m_isDirty = true;
			m_itemRarityPreview = value;

			//additional logic - set rarity for icon immediately
			if (iconUI != null)
			{
				iconUI.rarity = m_itemRarityPreview;
			}
		}
	}
	/// <summary>
	/// The stat callout, its icon and tint, the hero indicator and the row template are looked up
	/// with no null check, so the prefab must contain those children. The name, flavor and
	/// required-level lookups tolerate a missing child.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		if (reqLvlLocStr == null)
		{
			reqLvlLocStr = new LocString("ItemDetailsUI/requiredLevel");
		}

		if (enchantLvlLocStr == null)
		{
			enchantLvlLocStr = new LocString("ItemDetailsUI/enchantLevel");
		}

		iconUI = gameObject.GetComponent<ItemIconUI>();

		prominentStatUI = gameObject.FindChildByName("statCallout").GetComponent<HeroStatUI>();
		prominentStatIcon = prominentStatUI.gameObject.FindChildByName("Image").GetComponent<Image>();
		statCalloutBG = prominentStatUI.gameObject.FindChildByName("statcalloutBGtint").GetComponent<Image>();
		heroEquipIndicator = gameObject.FindChildByName("HeroEquipIndicator");
		heroEquipIcon = heroEquipIndicator.FindChildByName("HeroIcon").GetComponent<Image>();

		heroStatUIs = new List<HeroStatUI>();
		heroStatUITemplate = gameObject.FindChildByName("ItemStatUI").GetComponent<HeroStatUI>();
		// The template is hidden and only serves as the source that GetNextHeroStatUI clones.
		heroStatUITemplate.gameObject.SetActive(false);

		GameObject go = null;

		go = gameObject.FindChildByName("Name");
		if (go != null)
		{
			nameText = go.GetComponent<TextMeshProUGUI>();
		}
		go = gameObject.FindChildByName("FlavorText");
		if (go != null)
		{
			flavorText = go.GetComponent<TextMeshProUGUI>();
		}
		go = gameObject.FindChildByName("RequiredLevel");
		if (go != null)
		{
			requiredLevelText = go.GetComponent<TextMeshProUGUI>();
		}
		go = gameObject.FindChildByName("RequiredLevelContainer");
		if (go != null)
		{
			requiredLevelContainer = go.GetComponent<Image>();
		}
		itemStatGridContainer = gameObject.FindChildByName("ItemStatContainer");

		visual = gameObject.FindChildByName("Visual");
	}

	protected override void Start()
	{
		base.Start();
		// Builds once unconditionally, so the tooltip is initialised even if nothing was set
		// before Start.
		UpdateVisual();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Runs the dirty check immediately so that data set while disabled is shown before the
		// first frame is drawn.
		LateUpdate();
	}

	private void LateUpdate()
	{
		if (m_isDirty)
		{
			UpdateVisual();
			m_isDirty = false;
		}
	}

	/// <summary>
	/// Builds "Label: +N" plus a newline. Zero and positive values get an explicit plus sign, while
	/// negatives carry their own minus: -3 gives "Label: -3".
	/// </summary>
	private string GetStatLine(int value, string locKey)
	{
		string ret = Localization.Instance.Get(locKey) + ": ";
		if (value >= 0)
		{
			ret += "+";
		}
		ret += value.ToString() + "\n";
		return ret;
	}

	/// <summary>
	/// Shows the callout only when the value or its delta is nonzero. Otherwise it stays hidden
	/// from the reset at the start of UpdateVisual. The icon appears only for Damage.
	/// </summary>
	private void AddProminentStat(Stats.StatType type, int statValue, int delta)
	{
		// Only add a "stat callout" (e.g. Damage) if it will be nonzero
		if (statValue != 0 || delta != 0)
		{
			prominentStatUI.gameObject.SetActive(true);
			prominentStatUI.Set(string.Empty, statValue, delta);

			switch (type)
			{
				case Stats.StatType.Damage:
					{
						prominentStatIcon.gameObject.SetActive(true);

						break;
					}
				default:
					{
						prominentStatIcon.gameObject.SetActive(false);

						break;
					}
			}
		}
	}

	private void AddStat(string statName, int statValue, int delta)
	{
		// Only add a "stat line", like Attack or Crit or whatever if it will be nonzero
		if (statValue != 0 || delta != 0)
		{
			// Rows are taken from the pool only for shown stats, so zero stats consume no row.
			HeroStatUI ui = GetNextHeroStatUI();
			ui.Set(statName, statValue, delta);
			ui.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Blank text adds nothing. The delta marks the buff as added (1), removed (-1) or kept (0),
	/// and the text is wrapped by the item-effect format string.
	/// </summary>
	private void AddBuffStat(string text, int delta)
	{
		if (!text.Blank())
		{
			HeroStatUI ui = GetNextHeroStatUI();
			ui.SetEffect(ItemRecord.itemEffectNameLocStr.Format(text), delta);
			ui.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Clones the template until the pool has a row at the current index, naming clones one-based
	/// ("HeroStatUI 1", ...). It then returns that row and post-increments the index. Rows are
	/// never destroyed, only reused or hidden.
	/// </summary>
	private HeroStatUI GetNextHeroStatUI()
	{
		//expand pool of hero stat UIs handling as many stat lines as we need for this item - repeat use already-created lines.
		while (heroStatUIs.Count <= m_currentHeroStatUIIndex)
		{
			HeroStatUI newUI = Instantiate(heroStatUITemplate, heroStatUITemplate.transform.parent, false);
			newUI.gameObject.SetActive(true);
			newUI.name = "HeroStatUI " + (m_currentHeroStatUIIndex + 1);
			heroStatUIs.Add(newUI);
		}

		return heroStatUIs[m_currentHeroStatUIIndex++];
	}

	/// <summary>
	/// With a specific hero set, only that hero's record and level are checked. Otherwise it
	/// returns true as soon as one unlocked hero qualifies, and false if none does or the list is
	/// empty.
	/// </summary>
	private bool CanAnyHeroEquip(ItemRecord item)
	{
		if (heroCheckingItem != null)
		{
			return item.CanFighterEquip(heroCheckingItem.record, heroCheckingItem.level);
		}
		else
		{
			FighterStats[] heroes = GameState.Instance.GetUnlockedHeroes().ToArray();
			foreach (FighterStats stats in heroes)
			{
				if (item.CanFighterEquip(stats.record, stats.level))
				{
					return true;
				}
			}
		}
		return false;
	}

	private void UpdateVisual()
	{
		// Hides everything from the previous build first, so rows not re-added this time stay
		// hidden.
		prominentStatUI.gameObject.SetActive(false);
		foreach (HeroStatUI ui in heroStatUIs)
		{
			ui.gameObject.SetActive(false);
		}
		m_currentHeroStatUIIndex = 0;

		ItemRecord itemRec = null;
		ItemInstance itemInst = null;
		ItemRarity rarityToUse = m_itemRarityPreview;

		EnchantmentRecord enchantRec = null;

		if (data is ItemRecord)
		{
			itemRec = data as ItemRecord;
		}
		// An ItemInstance sets both the instance and its record, and its own rarity replaces the
		// preview rarity for the name colour.
		if (data is ItemInstance)
		{
			itemInst = data as ItemInstance;
			itemRec = itemInst.record;

			rarityToUse = itemInst.rarity;
		}
		if (data is EnchantmentRecord)
		{
			enchantRec = data as EnchantmentRecord;
		}

		if (itemRec != null)
		{
			visual.SetActive(true);
			//colors for UI bg and text will be based on the rarity
			Color rarityColor = ColorManager.Instance.GetRarityLevelColor(rarityToUse);

			nameText.text = itemRec.name;
			nameText.color = rarityColor;
			statCalloutBG.color = rarityColor;

			// An instance builds its own description; a bare record is described at the preview
			// power level.
			if (itemInst != null)
			{
				flavorText.text = itemInst.BuildDescription();
			}
			else
			{
				flavorText.text = itemRec.CalculateDescription(itemPowerLevelPreview);
			}

			if (requiredLevelText != null)
			{
				// The badge appears only for gear with a positive minimum level. Its colours turn
				// red when no eligible hero can equip it.
				if (itemRec.IsGear() && itemRec.minEquipLevel > 0)
				{
					bool anyHeroCanUse = CanAnyHeroEquip(itemRec);
					requiredLevelContainer.gameObject.SetActive(true);
					requiredLevelContainer.color = anyHeroCanUse ? CanEquipColor : CannotEquipColor;
					requiredLevelText.text = reqLvlLocStr.Format(itemRec.minEquipLevel);
					requiredLevelText.color = anyHeroCanUse ? CanEquipTextColor : CannotEquipTextColor;
				}
				else
				{
					requiredLevelContainer.gameObject.SetActive(false);
				}
			}
		}
		else if (enchantRec != null)
		{
			visual.SetActive(true);
			//colors for UI bg and text will be based on the rarity
			Color rarityColor = ColorManager.Instance.GetRarityLevelColor(rarityToUse);

			nameText.text = enchantRec.name;
			nameText.color = rarityColor;
			statCalloutBG.color = rarityColor;

			flavorText.text = enchantRec.CalculateDescription(itemPowerLevelPreview);

			if (requiredLevelText != null)
			{
				// Enchantments show their minimum power level with the can-equip background. The
				// text colour is not set here, so it keeps whatever an earlier item build left.
				if (enchantRec.minPowerLevel > 0f)
				{
					requiredLevelContainer.gameObject.SetActive(true);
					requiredLevelContainer.color = CanEquipColor;
					requiredLevelText.text = enchantLvlLocStr.Format(enchantRec.minPowerLevel);
				}
				else
				{
					requiredLevelContainer.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			// Unrecognised or null data hides the visual and clears the text. The badge and stat
			// rows keep their state.
			visual.SetActive(false);
			nameText.text = string.Empty;
			flavorText.text = string.Empty;
		}

		if (heroCheckingItem != null)
		{
			heroEquipIcon.sprite = heroCheckingItem.record.portrait;
			heroEquipIndicator.SetActive(true);
		}
		else
		{
			heroEquipIndicator.SetActive(false);
		}

		// An instance compares itself with its own method. A bare record is compared at the
		// preview power against the comparison item's own power level. Without a comparison target
		// the delta stays null and every delta shown is 0.
		StatDelta delta = null;
		if (compareToItem != null)
		{
			if (itemInst != null)
			{
				delta = itemInst.GetDeltaFromItem(compareToItem);
			}
			else if (itemRec != null)
			{
				delta = StatDelta.GetDeltaFromElements(itemRec, itemPowerLevelPreview, compareToItem.record, compareToItem.itemPowerLevel);
			}
		}

		// enchantRec is set only when data is an enchantment, and itemRec is then null, so this is
		// the only delta that branch can get.
		if (compareToEnchant != null && enchantRec != null)
		{
			delta = StatDelta.GetDeltaFromElements(enchantRec, itemPowerLevelPreview, compareToEnchant.record, compareToEnchant.enchantPowerLevel);
		}

		// Damage and attack are scaled by the attack-power display multiplier, stamina by the
		// stamina multiplier, and both defenses by the defense multiplier, while the rest are
		// shown raw. The int cast truncates toward zero: a scaled 12.9 shows as 12.
		if (itemInst != null)
		{
			// The attack label variant depends on whether the item has any attack power.
			bool hints = itemInst.AttackPower() != 0;
			foreach (Stats.StatType type in Stats.DisplayedStats)
			{
				switch (type)
				{
					case Stats.StatType.Damage:
						AddProminentStat(Stats.StatType.Damage, (int)(itemInst.WeaponDamage() * GlobalVars.Instance.apDisplayMult), delta != null ? (int)(delta.weaponDamage * GlobalVars.Instance.apDisplayMult) : 0);

						break;
					case Stats.StatType.Attack:
						AddStat(Stats.GetStatLocString(type, hints), (int)(itemInst.AttackPower() * GlobalVars.Instance.apDisplayMult), delta != null ? (int)(delta.attackPower * GlobalVars.Instance.apDisplayMult) : 0);

						break;
					case Stats.StatType.Stamina:
						AddStat(Stats.GetStatLocString(type), (int)(itemInst.TotalStamina() * GlobalVars.Instance.stamDisplayMult), delta != null ? (int)(delta.totalStamina * GlobalVars.Instance.stamDisplayMult) : 0);

						break;
					case Stats.StatType.PhysDefense:
						AddStat(Stats.GetStatLocString(type), (int)(itemInst.TotalPhysicalDefense() * GlobalVars.Instance.defDisplayMult), delta != null ? (int)(delta.totalPhysicalDefense * GlobalVars.Instance.defDisplayMult) : 0);

						break;
					case Stats.StatType.MagicDefense:
						AddStat(Stats.GetStatLocString(type), (int)(itemInst.TotalMagicalDefense() * GlobalVars.Instance.defDisplayMult), delta != null ? (int)(delta.totalMagicDefense * GlobalVars.Instance.defDisplayMult) : 0);

						break;
					case Stats.StatType.Will:
						AddStat(Stats.GetStatLocString(type), (int)(itemInst.Will()), delta != null ? (int)(delta.will) : 0);

						break;
					case Stats.StatType.Crit:
						AddStat(Stats.GetStatLocString(type), (int)(itemInst.Crit()), delta != null ? (int)(delta.crit) : 0);

						break;
					case Stats.StatType.Haste:
						AddStat(Stats.GetStatLocString(type), (int)(itemInst.Haste()), delta != null ? (int)(delta.haste) : 0);

						break;
					case Stats.StatType.Evade:
						AddStat(Stats.GetStatLocString(type), (int)(itemInst.Evade()), delta != null ? (int)(delta.evade) : 0);

						break;
					case Stats.StatType.FishLureAttract:
						AddStat(Stats.GetStatLocString(type), (int)(itemInst.LureAttract()), delta != null ? (int)(delta.lureAttract) : 0);

						break;
					case Stats.StatType.FishReelStr:
						AddStat(Stats.GetStatLocString(type), (int)(itemInst.ReelStrength()), delta != null ? (int)(delta.reelStrength) : 0);

						break;
				}
			}

			// With a comparison, buffs are listed as added, then removed, then kept. Without one,
			// the item's own buffs are listed, followed by the enchantment's name when that
			// enchantment carries buffs.
			if (delta != null)
			{
				foreach (string s in delta.addedBuffs)
				{
					AddBuffStat(s, 1);
				}
				foreach (string s in delta.removedBuffs)
				{
					AddBuffStat(s, -1);
				}
				foreach (string s in delta.keptBuffs)
				{
					AddBuffStat(s, 0);
				}
			}
			else
			{
				foreach (CombatBuffRecord buffRecord in itemInst.record.buffs)
				{
					AddBuffStat(buffRecord.name, 0);
				}
				if (itemInst.enchantment != null && itemInst.enchantment.record.buffs.Count > 0)
				{
					AddBuffStat(itemInst.enchantment.record.name, 0);
				}
			}
		}
		else if (itemRec != null)
		{
			// Same stat table as the instance branch, but every value is computed from the record
			// at the preview power level.
			bool hints = itemRec.AttackPower(itemPowerLevelPreview) != 0;
			foreach (Stats.StatType type in Stats.DisplayedStats)
			{
				switch (type)
				{
					case Stats.StatType.Damage:
						AddProminentStat(Stats.StatType.Damage, (int)(itemRec.WeaponDamage(itemPowerLevelPreview) * GlobalVars.Instance.apDisplayMult), delta != null ? (int)(delta.weaponDamage * GlobalVars.Instance.apDisplayMult) : 0);

						break;
					case Stats.StatType.Attack:
						AddStat(Stats.GetStatLocString(type, hints), (int)(itemRec.AttackPower(itemPowerLevelPreview) * GlobalVars.Instance.apDisplayMult), delta != null ? (int)(delta.attackPower * GlobalVars.Instance.apDisplayMult) : 0);

						break;
					case Stats.StatType.Stamina:
						AddStat(Stats.GetStatLocString(type), (int)(itemRec.TotalStamina(itemPowerLevelPreview) * GlobalVars.Instance.stamDisplayMult), delta != null ? (int)(delta.totalStamina * GlobalVars.Instance.stamDisplayMult) : 0);

						break;
					case Stats.StatType.PhysDefense:
						AddStat(Stats.GetStatLocString(type), (int)(itemRec.TotalPhysicalDefense(itemPowerLevelPreview) * GlobalVars.Instance.defDisplayMult), delta != null ? (int)(delta.totalPhysicalDefense * GlobalVars.Instance.defDisplayMult) : 0);

						break;
					case Stats.StatType.MagicDefense:
						AddStat(Stats.GetStatLocString(type), (int)(itemRec.TotalMagicalDefense(itemPowerLevelPreview) * GlobalVars.Instance.defDisplayMult), delta != null ? (int)(delta.totalMagicDefense * GlobalVars.Instance.defDisplayMult) : 0);

						break;
					case Stats.StatType.Will:
						AddStat(Stats.GetStatLocString(type), (int)(itemRec.Will(itemPowerLevelPreview)), delta != null ? (int)(delta.will) : 0);

						break;
					case Stats.StatType.Crit:
						AddStat(Stats.GetStatLocString(type), (int)(itemRec.Crit(itemPowerLevelPreview)), delta != null ? (int)(delta.crit) : 0);

						break;
					case Stats.StatType.Haste:
						AddStat(Stats.GetStatLocString(type), (int)(itemRec.Haste(itemPowerLevelPreview)), delta != null ? (int)(delta.haste) : 0);

						break;
					case Stats.StatType.Evade:
						AddStat(Stats.GetStatLocString(type), (int)(itemRec.Evade(itemPowerLevelPreview)), delta != null ? (int)(delta.evade) : 0);

						break;
					case Stats.StatType.FishLureAttract:
						AddStat(Stats.GetStatLocString(type), (int)(itemRec.LureAttract(itemPowerLevelPreview)), delta != null ? (int)(delta.lureAttract) : 0);

						break;
					case Stats.StatType.FishReelStr:
						AddStat(Stats.GetStatLocString(type), (int)(itemRec.ReelStrength(itemPowerLevelPreview)), delta != null ? (int)(delta.reelStrength) : 0);

						break;
				}
			}
		}
		else if (enchantRec != null)
		{
			// Same stat table again, computed from the enchantment record at the preview power
			// level.
			bool hints = enchantRec.AttackPower(itemPowerLevelPreview) != 0;
			foreach (Stats.StatType type in Stats.DisplayedStats)
			{
				switch (type)
				{
					case Stats.StatType.Damage:
						AddProminentStat(Stats.StatType.Damage, (int)(enchantRec.WeaponDamage(itemPowerLevelPreview) * GlobalVars.Instance.apDisplayMult), delta != null ? (int)(delta.weaponDamage * GlobalVars.Instance.apDisplayMult) : 0);

						break;
					case Stats.StatType.Attack:
						AddStat(Stats.GetStatLocString(type, hints), (int)(enchantRec.AttackPower(itemPowerLevelPreview) * GlobalVars.Instance.apDisplayMult), delta != null ? (int)(delta.attackPower * GlobalVars.Instance.apDisplayMult) : 0);

						break;
					case Stats.StatType.Stamina:
						AddStat(Stats.GetStatLocString(type), (int)(enchantRec.TotalStamina(itemPowerLevelPreview) * GlobalVars.Instance.stamDisplayMult), delta != null ? (int)(delta.totalStamina * GlobalVars.Instance.stamDisplayMult) : 0);

						break;
					case Stats.StatType.PhysDefense:
						AddStat(Stats.GetStatLocString(type), (int)(enchantRec.TotalPhysicalDefense(itemPowerLevelPreview) * GlobalVars.Instance.defDisplayMult), delta != null ? (int)(delta.totalPhysicalDefense * GlobalVars.Instance.defDisplayMult) : 0);

						break;
					case Stats.StatType.MagicDefense:
						AddStat(Stats.GetStatLocString(type), (int)(enchantRec.TotalMagicalDefense(itemPowerLevelPreview) * GlobalVars.Instance.defDisplayMult), delta != null ? (int)(delta.totalMagicDefense * GlobalVars.Instance.defDisplayMult) : 0);

						break;
					case Stats.StatType.Will:
						AddStat(Stats.GetStatLocString(type), (int)(enchantRec.Will(itemPowerLevelPreview)), delta != null ? (int)(delta.will) : 0);

						break;
					case Stats.StatType.Crit:
						AddStat(Stats.GetStatLocString(type), (int)(enchantRec.Crit(itemPowerLevelPreview)), delta != null ? (int)(delta.crit) : 0);

						break;
					case Stats.StatType.Haste:
						AddStat(Stats.GetStatLocString(type), (int)(enchantRec.Haste(itemPowerLevelPreview)), delta != null ? (int)(delta.haste) : 0);

						break;
					case Stats.StatType.Evade:
						AddStat(Stats.GetStatLocString(type), (int)(enchantRec.Evade(itemPowerLevelPreview)), delta != null ? (int)(delta.evade) : 0);

						break;
					case Stats.StatType.FishLureAttract:
						AddStat(Stats.GetStatLocString(type), (int)(enchantRec.LureAttract(itemPowerLevelPreview)), delta != null ? (int)(delta.lureAttract) : 0);

						break;
					case Stats.StatType.FishReelStr:
						AddStat(Stats.GetStatLocString(type), (int)(enchantRec.ReelStrength(itemPowerLevelPreview)), delta != null ? (int)(delta.reelStrength) : 0);

						break;
				}
			}
		}

		if (itemStatGridContainer != null)
		{
			// The check counts pooled rows, including hidden ones, so once any row has been
			// created the grid stays active even for data with no stats.
			itemStatGridContainer.SetActive(heroStatUIs.Count > 0);
		}
	}

}
