/*
 * Writes an item's stat changes into one column, statIndex, of per-stat rows. PopulateStats walks
 * Stats.DisplayedStats in order. On the ReqLevel row it shows a required-level message when the
 * hero's level is too low. For each non-zero stat it shows a scaled whole-number delta, and it
 * clears the other rows. HeroSavePortrait caches a portrait image and an optional level text.
 */
using System;
using BC;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HeroItemDeltaUI : HeroStatDeltaBase
{
	private static LocString reqLvlLocStr { get; set; }

	public int statIndex { get; set; }

	public StatItemDeltaUI[] statDeltas { get; private set; }

	/// <summary>
	/// Can be called more than once. The array is sized to DisplayedStats and its entries start
	/// null, so rows never filled in are skipped.
	/// </summary>
	public void Init()
	{
		if (this.statDeltas == null)
		{
			this.statDeltas = new StatItemDeltaUI[Stats.DisplayedStats.Length];
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.Init();
		if (HeroItemDeltaUI.reqLvlLocStr == null)
		{
			HeroItemDeltaUI.reqLvlLocStr = new LocString("HeroItemDeltaUI/requiredLevel");
		}
	}

	protected override void PopulateStats(StatDelta statDelta)
	{
		for (int i = 0; i < Stats.DisplayedStats.Length; i++)
		{
			Stats.StatType statType = Stats.DisplayedStats[i];
			if (this.statDeltas[i] != null)
			{
				// The item instance's requirement is checked before the bare record's, and either
				// one matters only on the ReqLevel row.
				if (statType == Stats.StatType.ReqLevel && this.itemInstance != null && !this.itemInstance.record.HighEnoughLevelToEquip(this.heroStats.level))
				{
					this.statDeltas[i].SetTextAtIndex(HeroItemDeltaUI.reqLvlLocStr.Format(new object[]
					{
						this.itemInstance.record.minEquipLevel
					}), this.statIndex);
				}
				else if (statType == Stats.StatType.ReqLevel && this.itemRecord != null && !this.itemRecord.HighEnoughLevelToEquip(this.heroStats.level))
				{
					this.statDeltas[i].SetTextAtIndex(HeroItemDeltaUI.reqLvlLocStr.Format(new object[]
					{
						this.itemRecord.minEquipLevel
					}), this.statIndex);
				}
				else if (statDelta.nonZeroStats.Contains(statType))
				{
					int value = 0;
					// Display multipliers scale damage, attack, stamina and both defenses, and the
					// cast truncates toward zero: a delta of 3 with a multiplier of 2.5 shows 7.
					// Attack reads attackPower rather than GetStatDelta.
					switch (statType)
					{
					case Stats.StatType.Damage:
						value = (int)(statDelta.GetStatDelta(statType) * Singleton<GlobalVars>.Instance.apDisplayMult);
						break;
					case Stats.StatType.Attack:
						value = (int)(statDelta.attackPower * Singleton<GlobalVars>.Instance.apDisplayMult);
						break;
					case Stats.StatType.Stamina:
						value = (int)(statDelta.GetStatDelta(statType) * Singleton<GlobalVars>.Instance.stamDisplayMult);
						break;
					case Stats.StatType.PhysDefense:
						value = (int)(statDelta.GetStatDelta(statType) * Singleton<GlobalVars>.Instance.defDisplayMult);
						break;
					case Stats.StatType.MagicDefense:
						value = (int)(statDelta.GetStatDelta(statType) * Singleton<GlobalVars>.Instance.defDisplayMult);
						break;
					default:
						value = statDelta.GetStatDelta(statType);
						break;
					}
					this.statDeltas[i].SetStatDeltaAtIndex(value, this.statIndex);
				}
				else
				{
					this.statDeltas[i].ClearStatDeltaAtIndex(this.statIndex);
				}
			}
		}
	}

	protected override void ClearStats()
	{
		base.ClearStats();
		// Clears only this statIndex column, leaving the other columns in the rows intact.
		for (int i = 0; i < Stats.DisplayedStats.Length; i++)
		{
			if (this.statDeltas[i] != null)
			{
				this.statDeltas[i].ClearStatDeltaAtIndex(this.statIndex);
			}
		}
	}
}

namespace BC
{
public class HeroSavePortrait : UIBehaviour
{
	public Image portrait { get; private set; }

	public TextMeshProUGUI level { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		this.portrait = base.gameObject.GetComponent<Image>();
		// LevelText is optional, so level may stay null.
		GameObject levelObject = base.gameObject.FindChildByName("LevelText", true);
		if (levelObject != null)
		{
			this.level = levelObject.GetComponent<TextMeshProUGUI>();
		}
	}
}
}
