/*
 * Runs the fishing page of the book: a fishiary grid of fish tiles and two gear slots for rod and
 * lure, alongside the item inventory list from InventoryUIBase. Focusing a gear slot makes it the
 * selected slot, which greys out inventory items of the other type; selecting a matching item
 * equips it through GameState and returns focus to the gear buttons. Slots and tiles are rebuilt
 * from GameState and FishRecord in Update while their dirty flags are set, which happens on enable
 * and after equip or unequip. Two SimpleEventSystem events drive joypad moves between panels and
 * unequipping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BC
{
	public class FishBookUI : InventoryUIBase<FishBookUI>
	{
		private static LocString itemLevelLocStr
		{
			get;
			set;
		}

		private TextMeshProUGUI itemLevelLabel
		{
			get;
			set;
		}

		private AirshipButtonGroup fishingGearButtonGroup
		{
			get;
			set;
		}

		private AirshipUIContainer fishEquipmentContainer
		{
			get;
			set;
		}

		private AirshipUIContainer fishiaryContainer
		{
			get;
			set;
		}

		private List<FishTileUI> fishTiles
		{
			get;
			set;
		}

		private List<GearSlotUI> fishGearUIs
		{
			get;
			set;
		}

		[SerializeField]
		private FishTileUI m_templateFishTile;

		[SerializeField]
		private ItemDetailsUI m_itemDetailsUI;

		/// <summary>
		/// Close callback handed in by PopulateBookLabels, kept so the labels can be rebuilt
		/// whenever focus moves.
		/// </summary>
		private UnityAction m_backCallback;

		private GearSlotUI m_slotSelected;

		/// <summary>
		/// Both start true so the first Update builds tiles and slots; ResetOnEnable sets them
		/// again each time the page is enabled.
		/// </summary>
		private bool m_fishiaryDirty = true;

		private bool m_equipmentDirty = true;

		/// <summary>
		/// Setting the slot marks the inventory view dirty, because PopulateItemUI greys items by
		/// comparing them with this slot's type.
		/// </summary>
		private GearSlotUI slotSelected
		{
			get
			{
				return this.m_slotSelected;
			}
			set
			{
				this.m_slotSelected = value;
				base.MarkViewDirty();
			}
		}

		protected override void Awake()
		{
			// Registers this instance as the FishBookUI singleton; OnDestroy deregisters it.
			UIBehaviourSingleton<FishBookUI>.RegisterSingletonInstance(this);
			if (FishBookUI.itemLevelLocStr == null)
			{
				FishBookUI.itemLevelLocStr = new LocString("FishingUI/FishingLevel");
			}
			base.Awake();
			// The template tile stays hidden; PopulateFishiary clones it under the same parent.
			this.m_templateFishTile.gameObject.SetActive(false);
			this.fishTiles = new List<FishTileUI>();
			this.fishGearUIs = new List<GearSlotUI>();
			this.fishiaryContainer = base.gameObject.FindChildByName("Fishiary", true).GetComponent<AirshipUIContainer>();
			this.fishEquipmentContainer = base.gameObject.FindChildByName("FishingEquipment", true).GetComponent<AirshipUIContainer>();
			this.fishingGearButtonGroup = this.fishEquipmentContainer.gameObject.FindChildByName("GearButtonList", true).GetComponent<AirshipButtonGroup>();
			this.itemLevelLabel = base.gameObject.FindChildByName("LevelLabel", true).GetComponent<TextMeshProUGUI>();
		}

		protected override void Start()
		{
			base.Start();
			// Gear buttons get slot types by child order, first Rod and then Lure; children past
			// these two get no type or listeners but are still added to fishGearUIs.
			ItemRecord.Type[] array = new ItemRecord.Type[]
			{
				ItemRecord.Type.Rod,
				ItemRecord.Type.Lure
			};
			int num = 0;
			foreach (AirshipButton current in this.fishingGearButtonGroup.GetChildren())
			{
				// gs is a new local on each pass, so each listener captures its own slot.
				GearSlotUI gs = current.GetComponent<GearSlotUI>();
				if (num < array.Length)
				{
					gs.equipSlot = array[num];
					// Focusing a slot selects it and shows its equipped item with no comparison;
					// the level label changes only when something is equipped.
					gs.button.onFocused.AddListener(delegate
					{
						gs.button.selected = true;
						this.slotSelected = gs;
						this.m_itemDetailsUI.data = gs.equippedItem;
						this.m_itemDetailsUI.compareToItem = null;
						if (gs.equippedItem != null)
						{
							this.itemLevelLabel.text = FishBookUI.itemLevelLocStr.Format(new object[]
							{
								gs.equippedItem.itemPowerLevel
							});
						}
					});
					// Confirming a slot by joypad hands focus to the inventory list to pick an
					// item for it.
					gs.button.onSelectedJoypad.AddListener(delegate
					{
						this.m_inventoryItemsGroup.TakeFocus();
					});
				}
				num++;
				this.fishGearUIs.Add(gs);
			}
			base.SetFilter(ItemFilter.Fishing);
			this.inventory = Singleton<GameState>.Instance.inventory;
			// This input on the inventory list returns focus to the gear buttons; the same id 3 is
			// used for the Back and Close labels.
			this.m_inventoryItemsGroup.AddInputCallback(3, UIKeyState.Pressed, new UnityAction(this.OnBackFromFishInventory));
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("caughtUIInputBlock", new UnityAction<GenericContainer>(this.OnCaughtUIInputBlock));
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("onSlotUnequip", new UnityAction<GenericContainer>(this.OnGearSlotUnequip));
		}

		protected override void OnDestroy()
		{
			// Delegates built from the same method and target compare equal in C#, so these match
			// the ones registered in Start.
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onSlotUnequip", new UnityAction<GenericContainer>(this.OnGearSlotUnequip));
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("caughtUIInputBlock", new UnityAction<GenericContainer>(this.OnCaughtUIInputBlock));
			UIBehaviourSingleton<FishBookUI>.DeregisterSingletonInstance(this);
			base.OnDestroy();
		}

		protected override void ResetOnEnable()
		{
			this.m_fishiaryDirty = true;
			this.m_equipmentDirty = true;
		}

		protected override void Update()
		{
			base.Update();
			if (this.m_fishiaryDirty)
			{
				this.PopulateFishiary();
				this.m_fishiaryDirty = false;
			}
			if (this.m_equipmentDirty)
			{
				this.PopulateEquipment();
				this.m_equipmentDirty = false;
			}
		}

		public void PopulateBookLabels(UnityAction backCallback)
		{
			this.m_backCallback = backCallback;
			UIBehaviourSingleton<BigBookUI>.Instance.ClearBookLabels();
			// Without joypad focus only a close label is shown; with joypad focus inside the
			// inventory list the label becomes Back and returns to the gear buttons instead of
			// closing.
			if (!Singleton<AirshipUIManager>.Instance.IsJoypadFocusShown())
			{
				UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(3, "BookUI/CloseBook", backCallback, false);
				return;
			}
			if (this.m_inventoryItemsGroup.ContainsCurrentFocus())
			{
				UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(3, "BookUI/Back", new UnityAction(this.OnBackFromFishInventory), false);
				return;
			}
			UIBehaviourSingleton<BigBookUI>.Instance.AddBookLabel(3, "BookUI/CloseBook", backCallback, false);
		}

		protected override void PopulateItemUI(ItemInventoryUI iiui, ItemInstance itemInstance)
		{
			base.PopulateItemUI(iiui, itemInstance);
			// An item is greyed when a slot is selected and the types differ, e.g. a lure while
			// the rod slot is selected; empty entries, and every item while no slot is selected,
			// stay normal.
			iiui.drawAsDisabled = (itemInstance != null && this.slotSelected != null && itemInstance.record.type != this.slotSelected.equipSlot);
		}

		protected override void OnItemFocused(ItemInventoryUI item)
		{
			base.OnItemFocused(item);
			// Labels are rebuilt here because focus inside the inventory switches the back label.
			this.PopulateBookLabels(this.m_backCallback);
			this.m_itemDetailsUI.data = item.itemInstance;
			if (!item.drawAsDisabled && item.itemInstance != null)
			{
				// Anything that is not a rod is compared with the equipped lure.
				if (item.itemInstance.record.type == ItemRecord.Type.Rod)
				{
					this.m_itemDetailsUI.compareToItem = Singleton<GameState>.Instance.fishingGear.rod;
				}
				else
				{
					this.m_itemDetailsUI.compareToItem = Singleton<GameState>.Instance.fishingGear.lure;
				}
				this.itemLevelLabel.text = FishBookUI.itemLevelLocStr.Format(new object[]
				{
					item.itemInstance.itemPowerLevel
				});
			}
			else
			{
				this.m_itemDetailsUI.compareToItem = null;
				this.itemLevelLabel.text = string.Empty;
			}
		}

		protected override void OnItemSelected(ItemInventoryUI item)
		{
			base.OnItemSelected(item);
			// Reset at once so the list item does not stay shown as selected.
			item.selected = false;
			// Only an item matching the selected slot's type is equipped; any other item is
			// ignored.
			if (item.itemInstance != null && this.slotSelected != null && item.itemInstance.record.type == this.slotSelected.equipSlot)
			{
				switch (this.slotSelected.equipSlot)
				{
				case ItemRecord.Type.Rod:
					Singleton<GameState>.Instance.EquipRod(item.itemInstance);
					this.m_equipmentDirty = true;
					// Marks the slots for refresh on the next Update and sends focus back to the
					// gear buttons.
					this.OnBackFromFishInventory();
					break;
				case ItemRecord.Type.Lure:
					Singleton<GameState>.Instance.EquipLure(item.itemInstance);
					this.m_equipmentDirty = true;
					this.OnBackFromFishInventory();
					break;
				}
			}
		}

		private void OnCaughtUIInputBlock(GenericContainer data)
		{
			int action;
			UIAxisDirection axis;
			string path;
			// All three fields must be present or the event is ignored; the path tells which panel
			// the blocked input came from.
			if (data.Get<int>("actionId", out action) && data.Get<UIAxisDirection>("axis", out axis) && data.Get<string>("componentPath", out path))
			{
				// Pushing right from the gear list moves into the fishiary and clears the slot's
				// highlight, while slotSelected itself stays set.
				if (path == this.fishingGearButtonGroup.gameObject.GetPath() && AirshipUIManager.IsRight(action, axis))
				{
					this.fishiaryContainer.TakeFocus();
					if (this.slotSelected != null)
					{
						this.slotSelected.button.selected = false;
						return;
					}
				}
				else if (path == this.fishiaryContainer.gameObject.GetPath() && AirshipUIManager.IsLeft(action, axis))
				{
					// Pushing left from the fishiary returns to the selected slot if there is one,
					// otherwise to the gear list as a whole.
					if (this.slotSelected != null)
					{
						this.slotSelected.button.TakeFocus();
						return;
					}
					this.fishingGearButtonGroup.TakeFocus();
				}
			}
		}

		private void OnGearSlotUnequip(GenericContainer data)
		{
			GearSlotUI slot;
			// The event is shared, so only slots owned by this page are handled.
			if (data.Get<GearSlotUI>("slot", out slot) && this.fishGearUIs.Contains(slot))
			{
				this.slotSelected = slot;
				// On an empty slot this only selects it; nothing is unequipped and no sound plays.
				if (slot.equippedItem != null)
				{
					switch (slot.equipSlot)
					{
					case ItemRecord.Type.Rod:
						Singleton<GameState>.Instance.UnequipRod();
						base.uiContainer.PlaySound("item_unequip");
						this.m_equipmentDirty = true;
						break;
					case ItemRecord.Type.Lure:
						Singleton<GameState>.Instance.UnequipLure();
						base.uiContainer.PlaySound("item_unequip");
						this.m_equipmentDirty = true;
						break;
					}
				}
			}
		}

		private void OnBackFromFishInventory()
		{
			this.fishingGearButtonGroup.TakeFocus();
			this.fishingGearButtonGroup.DeselectButtons();
			this.PopulateBookLabels(this.m_backCallback);
		}

		/// <summary>
		/// Copies the current rod and lure from GameState into each slot by its type; a slot of any
		/// other type is left unchanged.
		/// </summary>
		private void PopulateEquipment()
		{
			foreach (GearSlotUI current in this.fishGearUIs)
			{
				switch (current.equipSlot)
				{
				case ItemRecord.Type.Rod:
					current.equippedItem = Singleton<GameState>.Instance.fishingGear.rod;
					break;
				case ItemRecord.Type.Lure:
					current.equippedItem = Singleton<GameState>.Instance.fishingGear.lure;
					break;
				}
			}
		}

		private void PopulateFishiary()
		{
			List<FishRecord> fishiaryList = FishRecord.fishiaryList;
			// Tiles are pooled and clones are only made when the list grows, e.g. 20 fish and 18
			// tiles clone 2; surplus tiles are hidden below.
			while (this.fishTiles.Count < fishiaryList.Count)
			{
				FishTileUI item = UnityEngine.Object.Instantiate<FishTileUI>(this.m_templateFishTile, this.m_templateFishTile.transform.parent, false);
				this.fishTiles.Add(item);
			}
			int i = 0;
			foreach (FishRecord current in fishiaryList)
			{
				FishTileUI fishTileUI = this.fishTiles[i++];
				fishTileUI.gameObject.SetActive(true);
				fishTileUI.record = current;
				int numCaught = current.GetNumCaught();
				// GetLargestCaught is divided by 10 for display, e.g. 123 becomes 12.3.
				float recordCatch = (float)current.GetLargestCaught() / 10f;
				// The debug flag shows every fish as caught, while numCaught keeps the real count.
				fishTileUI.hasBeenCaught = (numCaught > 0 || Singleton<GlobalVars>.Instance.debugShowAllFishiary);
				fishTileUI.numCaught = numCaught;
				fishTileUI.recordCatch = recordCatch;
			}
			while (i < this.fishTiles.Count)
			{
				this.fishTiles[i].gameObject.SetActive(false);
				i++;
			}
		}
	}
}
