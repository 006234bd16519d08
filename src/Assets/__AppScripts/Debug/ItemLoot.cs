/*
 * Rolls random rarity and enchantments onto the items a selection table puts into a loot record,
 * and offers a cached lookup of loot prefabs from Resources. GenerateLoot lets the base class fill
 * items, then takes rarity odds and enchant settings either from ItemLootSpawnParams or from the
 * dungeon's difficulty through GetRarityChances and GetEnchantChances. It rolls each item in turn
 * and finally merges the item list.
 */
using BCDungeon;
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
	public class ItemLoot : RecordSelections<ItemLootTable>
	{
		/// <summary>
		/// Loads every GameObject under the Resources folder Loot on first access and reuses that
		/// array afterwards.
		/// </summary>
		public static GameObject[] lootAssets
		{
			get
			{
				if (m_lootAssets == null)
				{
					m_lootAssets = Resources.LoadAll<GameObject>("Loot");
				}
				return m_lootAssets;
			}
		}

		/// <summary>
		/// Returns null for any value other than the four difficulties. One ItemRarityChances
		/// object per difficulty is kept in the static dictionary, and Parse is called on it with
		/// the GlobalVars string on every call, so callers for the same difficulty share that
		/// object.
		/// </summary>
		public static ItemRarityChances GetRarityChances(DungeonDifficulty difficulty)
		{
			string rarityChancesString = null;
			switch (difficulty)
			{
				case DungeonDifficulty.Difficulty1:
					rarityChancesString = Singleton<GlobalVars>.Instance.randomLootRarityChances1;
					break;
				case DungeonDifficulty.Difficulty2:
					rarityChancesString = Singleton<GlobalVars>.Instance.randomLootRarityChances2;
					break;
				case DungeonDifficulty.Difficulty3:
					rarityChancesString = Singleton<GlobalVars>.Instance.randomLootRarityChances3;
					break;
				case DungeonDifficulty.Difficulty4:
					rarityChancesString = Singleton<GlobalVars>.Instance.randomLootRarityChances4;
					break;
			}

			if (rarityChancesString != null)
			{
				if (!rarityChances.ContainsKey(difficulty))
				{
					rarityChances.Add(difficulty, new ItemRarityChances());
				}

				return rarityChances[difficulty].Parse(rarityChancesString);
			}

			return null;
		}

		/// <summary>
		/// The chance comes from GlobalVars for DungeonMaster's current difficulty, or 0 for
		/// anything else. A positive chance gives a window of the encounter level plus or minus the
		/// GlobalVars variance: level 10 with variance 2 gives 8 to 12. Otherwise both bounds are
		/// 0.
		/// </summary>
		public static void GetEnchantChances(DungeonDifficulty difficulty, out float enchantChance, out int enchantLevelMin, out int enchantLevelMax)
		{
			switch (DungeonMaster.Instance.dungeonDifficulty)
			{
				case DungeonDifficulty.Difficulty1:
					enchantChance = Singleton<GlobalVars>.Instance.randomLootEnchantChance1;
					break;
				case DungeonDifficulty.Difficulty2:
					enchantChance = Singleton<GlobalVars>.Instance.randomLootEnchantChance2;
					break;
				case DungeonDifficulty.Difficulty3:
					enchantChance = Singleton<GlobalVars>.Instance.randomLootEnchantChance3;
					break;
				case DungeonDifficulty.Difficulty4:
					enchantChance = Singleton<GlobalVars>.Instance.randomLootEnchantChance4;
					break;

				default:
					enchantChance = 0f;
					break;
			}

			if (enchantChance > 0f)
			{
				enchantLevelMin = Singleton<DungeonDirector>.Instance.dungeonEncounterLevel - Singleton<GlobalVars>.Instance.lootEnchantLevelDungeonVariance;
				enchantLevelMax = Singleton<DungeonDirector>.Instance.dungeonEncounterLevel + Singleton<GlobalVars>.Instance.lootEnchantLevelDungeonVariance;
			}
			else
			{
				enchantLevelMin = 0;
				enchantLevelMax = 0;
			}
		}

		/// <summary>
		/// Matches on a substring of the asset name, so the first loaded asset containing the text
		/// wins. The result is null if that asset has no ItemLoot component.
		/// </summary>
		public static ItemLoot FindItemLootByName(string name)
		{
			foreach (GameObject asset in lootAssets)
			{
				if (asset.name.Contains(name))
				{
					ItemLoot retVal = asset.GetComponent<ItemLoot>();
					return retVal;
				}
			}

			return null;
		}

		/// <summary>
		/// Allow the selection table to do it's thing and populate the record.
		/// From that record create all the items and attempt to randomize.
		/// </summary>
		public override void GenerateLoot(object optionalParams = null)
		{
			base.GenerateLoot(optionalParams);

			float enchantChance = 0f;
			int enchantLevelMin = 0, enchantLevelMax = 0;
			ItemRarityChances rarityChances = null;
			List<EnchantmentRecord> weaponEnchantRecords = null;
			List<EnchantmentRecord> armorEnchantRecords = null;

			if (items.Count > 0)
			{
				// Explicit spawn params take priority. If there are no params and no current
				// dungeon, or the dungeon is a micro dungeon, rarity stays null and the chance
				// stays 0, so items are left as generated.
				if (optionalParams is ItemLootSpawnParams)
				{
					rarityChances = (optionalParams as ItemLootSpawnParams).rarityChances;
					enchantChance = (optionalParams as ItemLootSpawnParams).enchantChance;
					enchantLevelMin = (optionalParams as ItemLootSpawnParams).enchantLevelMin;
					enchantLevelMax = (optionalParams as ItemLootSpawnParams).enchantLevelMax;
				}
				else if (DungeonMaster.Instance.currentDungeon != null && !DungeonMaster.Instance.currentDungeon.isMicroDungeon)
				{
					rarityChances = GetRarityChances(DungeonMaster.Instance.dungeonDifficulty);
					GetEnchantChances(DungeonMaster.Instance.dungeonDifficulty, out enchantChance, out enchantLevelMin, out enchantLevelMax);
				}

				if (enchantChance > 0f)
				{
					// Keeps enchants whose minPowerLevel is inside the inclusive window. These
					// lists are only built when the chance is positive, which is the same
					// condition checked before their Count is read below.
					weaponEnchantRecords = BaseRecord<EnchantmentRecord>.All.FindAll(r => r.type == EnchantmentRecord.EEnchantmentType.WeaponEnchantment
						&& r.minPowerLevel >= enchantLevelMin && r.minPowerLevel <= enchantLevelMax);
					armorEnchantRecords = BaseRecord<EnchantmentRecord>.All.FindAll(r => r.type == EnchantmentRecord.EEnchantmentType.ArmorEnchantment
						&& r.minPowerLevel >= enchantLevelMin && r.minPowerLevel <= enchantLevelMax);
				}

				foreach (ItemInstance itemI in items)
				{
					// Items whose record has Default rarity are never rerolled. For the rest, Max
					// keeps the better of the current and rolled rarity, so a roll can only raise
					// it.
					if (itemI.record.defaultRarity != ItemRarity.Default && rarityChances != null)
					{
						itemI.rarity = (ItemRarity)Mathf.Max((int)itemI.rarity, (int)rarityChances.RollForRarity());
					}

					EnchantmentRecord newEnchant = null;
					if (enchantChance > 0f && itemI.record.type == ItemRecord.Type.Armor && armorEnchantRecords.Count > 0)
					{
						if (Random.Range(0f, 1f) < enchantChance)
						{
							newEnchant = armorEnchantRecords[Random.Range(0, armorEnchantRecords.Count)];
						}
					}
					else if (enchantChance > 0f && itemI.record.type == ItemRecord.Type.Weapon && weaponEnchantRecords.Count > 0)
					{
						if (Random.Range(0f, 1f) < enchantChance)
						{
							newEnchant = weaponEnchantRecords[Random.Range(0, weaponEnchantRecords.Count)];
						}
					}

					if (newEnchant != null)
					{
						float powerLevel = newEnchant.minPowerLevel;
						// Applies the enchant at its minimum power level and sets the item's
						// rarity one above the difficulty's integer value.
						ItemRarity enchantedRarity = (ItemRarity)((int)DungeonMaster.Instance.dungeonDifficulty + 1);
						itemI.Enchant(newEnchant, powerLevel, enchantedRarity);
					}
				}

				// MergeItemLists writes into items, so the rolled items are copied out and the
				// list is cleared before they are merged back.
				List<ItemInstance> originalItems = new List<ItemInstance>();
				originalItems.AddRange(items);
				items.Clear();
				ItemInstance.MergeItemLists(items, originalItems);
			}
		}

		private static GameObject[] m_lootAssets = null;

		/// <summary>
		/// Chaching the rarity chances so we don't have to parse it again
		/// and again.
		/// </summary>
		private static Dictionary<DungeonDifficulty, ItemRarityChances> rarityChances = new Dictionary<DungeonDifficulty, ItemRarityChances>();
	}
}
