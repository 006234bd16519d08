/*
 * Builds an ItemInstance from an item record id and a count, and adds it to the player inventory.
 * Inside a major dungeon, the dungeon difficulty drives two random steps: a rarity roll that can
 * only raise the item's rarity, and, when no enchantment id is given, a chance to apply a random
 * armor or weapon enchantment. Whatever enchantment results is applied at its minimum power level
 * before the item is added.
 */
using UnityEngine;
using BCDungeon;
using System.Collections.Generic;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Add item to player inventory")]
	public class AddItemToInventory : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Item id to add")]
		public FsmString itemId;


		[Tooltip("Optional enchant")]
		public FsmString enchantmentId;
		
		[Tooltip("Number of items.")]
		public int count;

		[Tooltip("Whether to show a toast for having obtained an item.")]
		public bool showToast;
		
		public override void Reset()
		{
			itemId = string.Empty;
			enchantmentId = string.Empty;
			count = 1;
			showToast = true;
		}
		
		public override void OnEnter()
		{
			ItemRecord itemRecord = BaseRecord<ItemRecord>.Find(itemId.Value);
			ItemInstance itemInstance = new ItemInstance(itemRecord, count);

			// An explicit enchantment id takes priority. The random enchantment roll below runs
			// only when this stays null.
			BC.EnchantmentRecord enchantment = null;
			if( enchantmentId != null && !enchantmentId.Value.Blank() )
			{
				enchantment = BaseRecord<BC.EnchantmentRecord>.Find(enchantmentId.Value);
			}
			
			float enchantChance = 0;
			int enchantLevelMin = 0;
			int enchantLevelMax = 0;
			ItemRarityChances chance = null;
			List<BC.EnchantmentRecord> enchantmentsWeapon = null;
			List<BC.EnchantmentRecord> enchantmentsArmor = null;

			// Outside a major dungeon, chance stays null and enchantChance stays 0, so neither the
			// rarity roll nor the enchantment roll happens.
			if( DungeonMaster.Instance.isInMajorDungeon )
			{
				chance = BC.ItemLoot.GetRarityChances(DungeonMaster.Instance.dungeonDifficulty);
				BC.ItemLoot.GetEnchantChances(DungeonMaster.Instance.dungeonDifficulty, out enchantChance, out enchantLevelMin, out enchantLevelMax);
			}

			if( itemInstance.record.defaultRarity != ItemRarity.None && chance != null )
			{
				// The enums are compared as ints, so the higher of the current and rolled rarity
				// is kept and a roll never lowers it.
				itemInstance.rarity = (ItemRarity)Mathf.Max((int)itemInstance.rarity, (int)chance.RollForRarity());
			}
			
			if( enchantment == null )
			{
				if( enchantChance > 0 )
				{
					// Candidates are enchantments of the matching type whose minPowerLevel lies
					// within the inclusive range. With min 2 and max 4, records at 2, 3 and 4
					// qualify.
					enchantmentsWeapon = BaseRecord<BC.EnchantmentRecord>.All.FindAll(r => 
					{ 
						return 
							r.type == BC.EnchantmentRecord.EEnchantmentType.WeaponEnchantment &&
							r.minPowerLevel >= enchantLevelMin &&
							r.minPowerLevel <= enchantLevelMax;
					});
					enchantmentsArmor = BaseRecord<BC.EnchantmentRecord>.All.FindAll(r => 
					{ 
						return 
							r.type == BC.EnchantmentRecord.EEnchantmentType.ArmorEnchantment &&
							r.minPowerLevel >= enchantLevelMin &&
							r.minPowerLevel <= enchantLevelMax;
					});
				}

				// enchantChance > 0 is tested before the list counts, so the lists, which stay
				// null otherwise, are only read after being built. Item types other than Armor and
				// Weapon never get a random enchantment.
				if( enchantChance > 0 && itemInstance.record.type == ItemRecord.Type.Armor && enchantmentsArmor.Count > 0 )
				{
					// With enchantChance 0.25, a float draw below 0.25 succeeds, about one time in
					// four. The int Range below excludes its upper bound, so the index is always
					// valid.
					if( UnityEngine.Random.Range(0f, 1f) < enchantChance )
					{
						enchantment = enchantmentsArmor[UnityEngine.Random.Range(0, enchantmentsArmor.Count)];
					}
				}
				else if(  enchantChance > 0 && itemInstance.record.type == ItemRecord.Type.Weapon && enchantmentsWeapon.Count > 0 )
				{
					if( UnityEngine.Random.Range(0f, 1f) < enchantChance )
					{
						enchantment = enchantmentsWeapon[UnityEngine.Random.Range(0, enchantmentsWeapon.Count)];
					}
				}
			}
			
			if( enchantment != null )
			{
				// The power level is fixed at the record's minimum. The rarity is one step above
				// the integer value of the current dungeon difficulty, read even when not in a
				// major dungeon.
				float powerLevel = enchantment.minPowerLevel;
				ItemRarity rarity = (ItemRarity)((int)DungeonMaster.Instance.dungeonDifficulty + 1);
				itemInstance.Enchant(enchantment, powerLevel, rarity);
			}
			
			Singleton<GameState>.Instance.inventory.AddItem(itemInstance, showToast, true);
			Finish();
		}
	}
}
