/*
 * Runs a vendor screen on top of the generic inventory UI. In Buy mode it lists the vendor's stock
 * from VendorsManager, and in Sell mode it lists the player's own inventory. It moves between a
 * Browsing state and a Confirming state, where the quantity is picked. The state and quantity
 * setters only raise dirty flags, and Update applies them once per frame by redrawing panels,
 * focus and price text. Focusing an item fills the details panel, comparison targets and per-hero
 * stat rows. The confirm button, the back action and caught directional input route through state:
 * OnTryGoConfirm, then Confirming, then ConfirmTransaction, then back to Browsing.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{		public class VendorUIBase<T> : InventoryUIBase<T> where T : UIBehaviour, IVendorUI
	{
		/// <summary>
		/// Static, so one set is shared by every instance of the same closed generic type; Awake
		/// fills these on first use.
		/// </summary>
		protected static LocString ButtonBuyLocStr { get; set; }
		protected static LocString ButtonSellLocStr { get; set; }
		protected static LocString ButtonConfirmLocStr { get; set; }
		protected static LocString OwnedCountLocStr { get; set; }
		/// <summary>
		/// Starts true so the first Update draws the state visuals and takes focus even before
		/// state is assigned.
		/// </summary>
		protected bool m_isStateDirty = true;

		/// <summary>
		/// Assigning the current value is ignored, so repeated resets to Browsing cause no extra
		/// redraw or focus grab.
		/// </summary>
		protected VendorState state
		{
			get => m_state;
			set
			{
				if (m_state != value)
				{
					m_state = value;
					m_isStateDirty = true;
				}
			}
		}

		[SerializeField] protected CommandButtonBar m_commandBar;
		public virtual VendorsUI.VendorType vendorType => VendorsUI.VendorType.None;

		protected LocString buttonActionLocStr { get; set; }
		protected TextMeshProUGUI currencyText { get; set; }
		protected ItemDetailsUI itemDetails { get; set; }
		protected AirshipButton confirmButton { get; set; }
		protected TextMeshProUGUI confirmButtonText { get; set; }
		protected TextMeshProUGUI sortLabelText { get; set; }
		protected GameObject quantityConfirmContainer { get; set; }
		protected AirshipButton confirmItemUpButton { get; set; }
		protected AirshipButton confirmItemDownButton { get; set; }
		protected TextMeshProUGUI confirmItemBaseCostText { get; set; }
		protected TextMeshProUGUI confirmItemQuantityText { get; set; }
		protected TextMeshProUGUI confirmItemTotalCostText { get; set; }
		protected TextMeshProUGUI confirmItemOwnedText { get; set; }
		private GameObject statCompare { get; set; }
		private GameObject heroItemUITemplate { get; set; }
		private List<HeroItemDeltaUI> heroItems { get; set; }
		private GameObject statItemDeltaUITemplate { get; set; }
		private GameObject levelReqStatItemDeltaUITemplate { get; set; }
		private List<StatItemDeltaUI> statItemDeltas { get; set; }
		protected Animator animator { get; set; }

		private string m_vendorId;
		/// <summary>
		/// Changing the vendor reloads the inventory source at once; the id is also passed to every
		/// price lookup and to SellTo.
		/// </summary>
		public string vendorId
		{
			get => m_vendorId;
			set
			{
				m_vendorId = value;
				RefreshInventory();
			}
		}

		private VendorMode m_vendorMode;
		/// <summary>
		/// Setting the mode picks which inventory is listed; because both this and vendorId
		/// refresh, they can be assigned in either order.
		/// </summary>
		public VendorMode vendorMode
		{
			get => m_vendorMode;
			set
			{
				m_vendorMode = value;
				RefreshInventory();
			}
		}

		/// <summary>
		/// Subclasses override this to price and pay in another currency; every price lookup,
		/// affordability check and the currency label use it.
		/// </summary>
		public virtual Inventory.Currency currencyType => Inventory.Currency.Gold;
		public virtual bool isStatCompareShowing => m_statCompareShown;

		public enum VendorItemContextChoice
		{
			Buy,
			Cancel
		}

		/// <summary>
		/// Only the setter is overridden; it stores through the base, then shows the localized name
		/// read back from the getter under the key InventorySortType/ followed by the value.
		/// </summary>
		public override InventorySortType sortType
		{
			set
			{
				base.sortType = value;
				if (sortLabelText != null)
				{
					sortLabelText.text = Singleton<Localization>.Instance.Get($"InventorySortType/{sortType}");
				}
			}
		}

		/// <summary>
		/// Every price property below returns 0 while nothing is selected.
		/// </summary>
		public ItemInstance itemInstanceForTransaction => (m_selectedItem != null) ? m_selectedItem.itemInstance : null;
		/// <summary>
		/// Price of the whole chosen quantity, as VendorsManager computes it for this vendor and
		/// currency.
		/// </summary>
		public int currentTotalPurchaseValue
		{
			get
			{
				ItemInstance item = itemInstanceForTransaction;
				if (item != null)
				{
					return Singleton<VendorsManager>.Instance
						.GetItemPurchaseValue(m_vendorId, item, quantityForTransaction, currencyType);
				}

				return 0;
			}
		}

		public int currentTotalSellValue
		{
			get
			{
				ItemInstance item = itemInstanceForTransaction;
				if (item != null)
				{
					return Singleton<VendorsManager>.Instance
						.GetItemSellValue(m_vendorId, item, quantityForTransaction, currencyType);
				}

				return 0;
			}
		}

		/// <summary>
		/// Per-unit price, requested with quantity 1 and shown as the base cost beside the total.
		/// </summary>
		public int currentBaseItemPurchaseValue
		{
			get
			{
				ItemInstance item = itemInstanceForTransaction;
				if (item != null)
				{
					return Singleton<VendorsManager>.Instance.GetItemPurchaseValue(m_vendorId, item, 1, currencyType);
				}

				return 0;
			}
		}

		public int currentBaseItemSellValue
		{
			get
			{
				ItemInstance item = itemInstanceForTransaction;
				if (item != null)
				{
					return Singleton<VendorsManager>.Instance.GetItemSellValue(m_vendorId, item, 1, currencyType);
				}

				return 0;
			}
		}

		/// <summary>
		/// Raised by the quantity setter and by OnItemFocused; Update then calls UpdateTransaction
		/// once and clears it.
		/// </summary>
		protected bool m_isTransactionDirty;

		/// <summary>
		/// Only a real change raises the dirty flag.
		/// </summary>
		protected int quantityForTransaction
		{
			get => m_quantityForTransaction;
			set
			{
				if (m_quantityForTransaction != value)
				{
					m_quantityForTransaction = value;
					m_isTransactionDirty = true;
				}
			}
		}

		protected bool m_statCompareShown;

		/// <summary>
		/// Whether the focused item is gear; it gates the stat comparison panel and its command bar
		/// option.
		/// </summary>
		private bool m_isGear;

		private VendorState m_state;

		protected int m_quantityForTransaction;

		/// <summary>
		/// Finds each widget by child name. Most lookups are optional and leave the property null
		/// when the child is missing. The three delta row templates are required and halt the game
		/// if absent.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			// OwnedCountLocStr is assigned last, so once it is set all four shared strings exist.
			if (VendorUIBase<T>.OwnedCountLocStr == null)
			{
				VendorUIBase<T>.ButtonBuyLocStr = new LocString("VendorUI/Buy");
				VendorUIBase<T>.ButtonSellLocStr = new LocString("VendorUI/Sell");
				VendorUIBase<T>.ButtonConfirmLocStr = new LocString("Menus/Confirm");
				VendorUIBase<T>.OwnedCountLocStr = new LocString("VendorUI/OwnedCount");
			}

			buttonActionLocStr = VendorUIBase<T>.ButtonBuyLocStr;
			GameObject childObject = null;
			childObject = base.gameObject.FindChildByName("VendorAnimator", true);
			if (childObject != null)
			{
				animator = childObject.GetComponent<Animator>();
			}

			childObject = base.gameObject.FindChildByName("PlayerGoldLabel", true);
			if (childObject != null)
			{
				currencyText = childObject.GetComponent<TextMeshProUGUI>();
			}

			childObject = base.gameObject.FindChildByName("ItemDetailsUI", true);
			if (childObject != null)
			{
				itemDetails = childObject.GetComponent<ItemDetailsUI>();
			}

			childObject = base.gameObject.FindChildByName("SortLabel", true);
			if (childObject != null)
			{
				childObject = childObject.FindChildByName("SortLabel_Text", true);
				if (childObject != null)
				{
					sortLabelText = childObject.GetComponent<TextMeshProUGUI>();
				}
			}

			childObject = base.gameObject.FindChildByName("ConfirmButton", true);
			if (childObject != null)
			{
				confirmButton = childObject.GetComponent<AirshipButton>();
				GameObject buttonTextObject = childObject.FindChildByName("Text", true);
				confirmButtonText = buttonTextObject.GetComponent<TextMeshProUGUI>();
				// The same button handles both steps: from Browsing it tries to enter Confirming,
				// and from Confirming it commits the transaction.
				confirmButton.onSelected.AddListener(ConfirmButtonSelected);
			}

			quantityConfirmContainer = base.gameObject.FindChildByName("QuantityConfirm", true);
			if (quantityConfirmContainer != null)
			{
				childObject = quantityConfirmContainer.FindChildByName("ArrowUp", true);
				if (childObject != null)
				{
					confirmItemUpButton = childObject.GetComponent<AirshipButton>();
					// The arrow buttons step the quantity by one with wrap-around.
					confirmItemUpButton.onSelectedClicked.AddListener(ClickedIncrementPurchase);
				}

				childObject = quantityConfirmContainer.FindChildByName("ArrowDown", true);
				if (childObject != null)
				{
					confirmItemDownButton = childObject.GetComponent<AirshipButton>();
					confirmItemDownButton.onSelectedClicked.AddListener(ClickedDecrementPurchase);
				}

				childObject = quantityConfirmContainer.FindChildByName("TextMeshPro_BaseCost", true);
				if (childObject != null)
				{
					confirmItemBaseCostText = childObject.GetComponent<TextMeshProUGUI>();
				}

				childObject = quantityConfirmContainer.FindChildByName("TextMeshPro_Quantity", true);
				if (childObject != null)
				{
					confirmItemQuantityText = childObject.GetComponent<TextMeshProUGUI>();
				}

				childObject = quantityConfirmContainer.FindChildByName("TextMeshPro_TotalCost", true);
				if (childObject != null)
				{
					confirmItemTotalCostText = childObject.GetComponent<TextMeshProUGUI>();
				}

				childObject = quantityConfirmContainer.FindChildByName("TextMeshPro_YouOwn", true);
				if (childObject != null)
				{
					confirmItemOwnedText = childObject.GetComponent<TextMeshProUGUI>();
				}
			}

			statCompare = base.gameObject.FindChildByName("StatCompareContainer", true);
			heroItems = new List<HeroItemDeltaUI>();
			heroItemUITemplate = base.gameObject.FindChildByName("HeroItemDeltaUI", true);
			if (heroItemUITemplate == null)
			{
				FatalError.Halt("No GameObject named HeroItemDeltaUI to use as a template in " + base.gameObject.GetPath());
			}
			else
			{
				// Templates stay hidden; only the clones made from them are activated.
				heroItemUITemplate.SetActive(false);
			}
			
			statItemDeltas = new List<StatItemDeltaUI>();
			statItemDeltaUITemplate = base.gameObject.FindChildByName("StatEntry", true);
			if (statItemDeltaUITemplate == null)
			{
				FatalError.Halt("No GameObject named StatEntry to use as a template in " + base.gameObject.GetPath());
			}
			else
			{
				statItemDeltaUITemplate.SetActive(false);
			}

			levelReqStatItemDeltaUITemplate = base.gameObject.FindChildByName("ReqLevelStatEntry", true);
			if (levelReqStatItemDeltaUITemplate == null)
			{
				FatalError.Halt("No GameObject named ReqLevelStatEntry to use as a template in " + base.gameObject.GetPath());
			}
			else
			{
				levelReqStatItemDeltaUITemplate.SetActive(false);
			}
		}

		protected override void Start()
		{
			base.Start();
			if (statCompare != null)
			{
				statCompare.SetActive(true);
			}

			if (itemDetails != null)
			{
				itemDetails.gameObject.SetActive(true);
			}

			// Goes through the setter so the transaction text is drawn on the next Update.
			quantityForTransaction = 1;
			// Builds one row per displayed stat in order, so index i of statItemDeltas matches
			// index i of Stats.DisplayedStats; OnItemFocused relies on this when wiring hero rows.
			// The level requirement uses its own template and no label.
			for (int i = 0; i < Stats.DisplayedStats.Length; i++)
			{
				Stats.StatType statType = Stats.DisplayedStats[i];
				if (statType == Stats.StatType.ReqLevel)
				{
					statItemDeltas[i] = AddLevelReqStatDelta(null);
				}
				else
				{
					statItemDeltas[i] = AddStatDelta(Stats.GetStatLocString(statType, false));
				}
			}

			uiContainer.AddInputCallback(3, UIKeyState.Pressed, OnBackPressed);
			uiContainer.AddInputCallback(80, UIKeyState.Pressed, ToggleDetailsOrStats);
			uiContainer.AddInputCallback(75, UIKeyState.Pressed, SortOrderToggle);
			// Caught directional input lets the quantity be changed while confirming; the listener
			// is removed in OnDestroy.
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("caughtUIInputBlock", OnCaughtUIInputBlock);
			UpdateStatCompare();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Self-assignment runs the overridden setter so the sort label matches the current
			// sort after re-enabling.
			sortType = sortType;
			// The screen reopens with the details panel rather than the stat comparison.
			m_statCompareShown = false;
			UpdateStatCompare();
			if (animator.IsValid())
			{
				animator.enabled = true;
				animator.SetBool("Show", true);
			}
		}

		protected override void ResetOnEnable()
		{
			base.ResetOnEnable();
			// Reopening returns to Browsing; the setter marks the state dirty only if it was
			// Confirming.
			state = VendorState.Browsing;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (animator.IsValid())
			{
				animator.SetBool("Show", false);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("caughtUIInputBlock", OnCaughtUIInputBlock);
		}

		protected override void Update()
		{
			base.Update();
			if (currencyText != null)
			{
				// The currency total is re-read every frame, so it follows payments made here or
				// elsewhere.
				currencyText.text = Singleton<GameState>.Instance.inventory
					.GetCurrency(currencyType).ToString();
			}

			if (m_isStateDirty)
			{
				// Visuals are refreshed before focus is taken, and TakeFocus picks its target by
				// the same state.
				UpdateStateVisuals();
				TakeFocus();
				m_isStateDirty = false;
			}

			if (m_isTransactionDirty)
			{
				UpdateTransaction();
				m_isTransactionDirty = false;
			}
		}

		/// <summary>
		/// Clones the stat row template beside it under the same parent. A null placeholder is
		/// appended to statItemDeltas so that Start's indexed assignment at that position has a
		/// slot; the caller then stores the real row there.
		/// </summary>
		private StatItemDeltaUI AddStatDelta(LocString ls = null)
		{
			GameObject deltaObject = Instantiate(statItemDeltaUITemplate, statItemDeltaUITemplate.transform.parent, false);
			deltaObject.SetActive(true);
			StatItemDeltaUI statDelta = deltaObject.GetComponent<StatItemDeltaUI>();
			statDelta.ClearStatDeltas();
			statDelta.SetStatText(ls);
			statItemDeltas.Add(null);
			return statDelta;
		}

		private StatItemDeltaUI AddLevelReqStatDelta(LocString ls = null)
		{
			GameObject deltaObject = Instantiate(levelReqStatItemDeltaUITemplate, levelReqStatItemDeltaUITemplate.transform.parent, false);
			deltaObject.SetActive(true);
			StatItemDeltaUI statDelta = deltaObject.GetComponent<StatItemDeltaUI>();
			statDelta.ClearStatDeltas();
			statDelta.SetStatText(ls);
			statItemDeltas.Add(null);
			return statDelta;
		}

		/// <summary>
		/// Writes the three confirm panel labels. The currency sprite index is 0 for Gold and any
		/// unlisted currency, and 1 for ShadowCoin.
		/// </summary>
		protected virtual void UpdateTransaction()
		{
			int currencySpriteIndex = currencyType switch
			{
				Inventory.Currency.Gold => 0, 
				Inventory.Currency.ShadowCoin => 1, 
				_ => 0, 
			};
			switch (vendorMode)
			{
				case VendorMode.Sell:
					if (confirmItemBaseCostText != null)
					{
						confirmItemBaseCostText.text = $"<sprite={currencySpriteIndex}> {currentBaseItemSellValue}";
					}
					if (confirmItemQuantityText != null)
					{
						confirmItemQuantityText.text = quantityForTransaction.ToString();
					}
					if (confirmItemTotalCostText != null)
					{
						// The sell total gets a plus sign and is always drawn in the currency
						// colour, since the player gains money.
						confirmItemTotalCostText.text = $"<sprite={currencySpriteIndex}> +{currentTotalSellValue}";
						confirmItemTotalCostText.color = BehaviourSingleton<ColorManager>.Instance.GetColor(currencyType.ToString());
					}
					break;
				case VendorMode.Buy:
				default:
				{
					if (confirmItemBaseCostText != null)
					{
						confirmItemBaseCostText.text = $"<sprite={currencySpriteIndex}> {currentBaseItemPurchaseValue}";
					}
					if (confirmItemQuantityText != null)
					{
						confirmItemQuantityText.text = quantityForTransaction.ToString();
					}
					if (confirmItemTotalCostText != null)
					{
						int totalPurchaseValue = currentTotalPurchaseValue;
						confirmItemTotalCostText.text = $"<sprite={currencySpriteIndex}> {totalPurchaseValue}";
						// For example, holding 50 against a total of 60 draws the total in the
						// not-enough colour, while holding 60 or more uses the currency colour.
						confirmItemTotalCostText.color = ((Singleton<GameState>.Instance.inventory
							.GetCurrency(currencyType) < totalPurchaseValue)
							? BehaviourSingleton<ColorManager>.Instance.GetColor("notenoughcurrency")
							: BehaviourSingleton<ColorManager>.Instance.GetColor(currencyType.ToString()));
					}

					break;
				}
			}
		}

		protected VendorItemEntryUI GetSelectedVendorItemUI()
		{
			return m_selectedItem as VendorItemEntryUI;
		}

		/// <summary>
		/// Any other mode leaves the current inventory in place.
		/// </summary>
		public void RefreshInventory()
		{
			if (vendorMode == VendorMode.Buy)
			{
				inventory = Singleton<VendorsManager>.Instance.GetInventoryForVendor(m_vendorId);
			}
			else if (vendorMode == VendorMode.Sell)
			{
				inventory = Singleton<GameState>.Instance.inventory;
			}
		}

		/// <summary>
		/// Sorting is ignored while confirming.
		/// </summary>
		protected override void SortOrderToggle()
		{
			if (state == VendorState.Browsing)
			{
				base.SortOrderToggle();
			}
		}

		/// <summary>
		/// In Confirming only the confirm button takes focus; otherwise the item grid takes focus
		/// with no button left selected.
		/// </summary>
		public override void TakeFocus()
		{
			switch (state)
			{
				case VendorState.Confirming:
					confirmButton.TakeFocus();
					break;
				case VendorState.Browsing:
				default:
					m_inventoryItemsGroup.TakeFocus();
					m_inventoryItemsGroup.DeselectButtons();
					break;
			}
		}

		/// <summary>
		/// Closes the stat comparison when the focused item is not gear, then rebuilds the bar.
		/// Back is always offered, and the details/stats toggle only for gear outside Confirming.
		/// </summary>
		protected virtual void UpdateCommandBar()
		{
			if (m_statCompareShown && !m_isGear)
			{
				ToggleDetailsOrStats();
			}

			m_commandBar.Clear();
			m_commandBar.AddOption(RewiredConsts.Action.Back, "Menus/Back", OnBackPressed);
			if (state != VendorState.Confirming && m_isGear)
			{
				m_commandBar.AddOption(RewiredConsts.Action.Special_Menu_Option, "VendorUI/toggleDetailsAndStats", ToggleDetailsOrStats);
			}
		}

		protected void UpdateStatCompare()
		{
			statCompare.SetActive(m_statCompareShown);
		}

		/// <summary>
		/// The details panel and the quantity panel are shown by state, never together. The confirm
		/// label reads Confirm while confirming and the mode's action word otherwise.
		/// </summary>
		protected virtual void UpdateStateVisuals()
		{
			itemDetails.gameObject.SetActive(state == VendorState.Browsing);
			quantityConfirmContainer.SetActive(state == VendorState.Confirming);
			UpdateCommandBar();
			switch (state)
			{
				case VendorState.Confirming:
					confirmButtonText.text = (string)VendorUIBase<T>.ButtonConfirmLocStr;
					break;
				default:
					confirmButtonText.text = (string)buttonActionLocStr;
					break;
			}
		}

		protected virtual void ConfirmButtonSelected()
		{
			switch (state)
			{
				case VendorState.Confirming:
					// On success the purchase sound replaces whatever the button would play this
					// frame and the screen returns to Browsing. On failure the state stays
					// Confirming.
					if (ConfirmTransaction(itemInstanceForTransaction, quantityForTransaction))
					{
						confirmButton.sounds.ClearSoundForFrame();
						confirmButton.PlaySound("ui_purchase");
						state = VendorState.Browsing;
					}
					else
					{
						confirmButton.sounds.PlayCancelSound();
					}

					break;
				default:
					OnTryGoConfirm();
					break;
			}

			// The button is deselected in every case so it can fire again.
			confirmButton.selected = false;
		}

		/// <summary>
		/// Quantity restarts at 1 each time the confirm step is entered. If the selected entry
		/// cannot be bought or sold, the grid selection is cleared and the cancel sound plays.
		/// </summary>
		public void OnTryGoConfirm()
		{
			VendorItemEntryUI selectedVendorItemUI = GetSelectedVendorItemUI();
			if (CanGoToTransaction(selectedVendorItemUI))
			{
				quantityForTransaction = 1;
				state = VendorState.Confirming;
			}
			else
			{
				m_inventoryItemsGroup.DeselectButtons();
				confirmButton.sounds.PlayCancelSound();
			}
		}

		/// <summary>
		/// Back leaves the confirm step first; from Browsing it raises the cancelVendor event.
		/// </summary>
		private void OnBackPressed()
		{
			switch (state)
			{
				case VendorState.Confirming:
					OnCancelPurchase();
					break;
				default:
				{
					Singleton<SimpleEventSystem>.Instance.NotifyEvent("cancelVendor");
					break;
				}
			}
		}

		protected virtual void OnCancelPurchase()
		{
			state = VendorState.Browsing;
		}

		/// <summary>
		/// A quantity of 0 means the whole stack, taken from item.quantity. Returns true only when
		/// VendorsManager accepts the purchase or sale. A mode other than Buy or Sell returns false
		/// without sounds.
		/// </summary>
		public virtual bool ConfirmTransaction(ItemInstance item, int quantity = 0)
		{
			bool result = false;
			if (quantity == 0)
			{
				quantity = item.quantity;
			}
			
			if (vendorMode == VendorMode.Buy)
			{
				if (Singleton<VendorsManager>.Instance.Purchase(m_vendorId, item, quantity, currencyType))
				{
					confirmButton.sounds.PlayValueChangeSound();
					// item.quantity is read after the transaction. The inventory is marked dirty
					// when that reading is no more than the amount traded: trading 3 when it reads
					// 3 marks it, when it reads 5 does not.
					if (item.quantity <= quantity)
					{
						MarkInventoryDirty();
					}

					result = true;
				}
				else
				{
					confirmButton.sounds.PlayCancelSound();
				}
			}
			else if (vendorMode == VendorMode.Sell)
			{
				if (Singleton<VendorsManager>.Instance.SellTo(vendorId, item, quantity, currencyType))
				{
					confirmButton.sounds.PlayValueChangeSound();
					if (item.quantity <= quantity)
					{
						MarkInventoryDirty();
					}

					result = true;
				}
				else
				{
					confirmButton.sounds.PlayCancelSound();
				}
			}

			return result;
		}

		/// <summary>
		/// Filter moves are ignored while confirming.
		/// </summary>
		protected override void FilterMoveLeft()
		{
			if (state != VendorState.Confirming)
			{
				base.FilterMoveLeft();
			}
		}

		protected override void FilterMoveRight()
		{
			if (state != VendorState.Confirming)
			{
				base.FilterMoveRight();
			}
		}

		/// <summary>
		/// Buyback entries appear only under the Buyback filter, and that filter shows only buyback
		/// entries. The Buyback filter with a normal item gives true (hidden), and another filter
		/// with a buyback item also gives true. A buyback item under the Buyback filter gives false
		/// (shown). All other cases use the base rules.
		/// </summary>
		protected override bool ShouldFilterOutItem(ItemInstance item)
		{
			if (m_filterType == ItemFilter.Buyback || item.vendorEntry == "buyback")
			{
				return m_filterType != ItemFilter.Buyback || item.vendorEntry != "buyback";
			}

			return base.ShouldFilterOutItem(item);
		}

		/// <summary>
		/// Each vendor entry gets the mode, vendor id and prices. Sell entries show the same
		/// per-unit value as current and original cost and are always affordable. Buy entries show
		/// the current per-unit price, the price with ignoreSale set as the original, and canAfford
		/// when the player's currency covers one unit.
		/// </summary>
		protected override void PopulateItemUI(ItemInventoryUI iiui, ItemInstance itemInstance)
		{
			base.PopulateItemUI(iiui, itemInstance);
			VendorItemEntryUI viUI = (VendorItemEntryUI) iiui;
			if (viUI != null)
			{
				viUI.vendorMode = vendorMode;
				viUI.vendorId = vendorId;
				switch (vendorMode)
				{
					case VendorMode.Sell:
					{
						int itemSellValue = GetItemSellValue(itemInstance);
						viUI.currencyType = currencyType;
						viUI.currentCost = itemSellValue;
						viUI.originalCost = itemSellValue;
						viUI.canAfford = true;
						break;
					}
					case VendorMode.Buy:
					default:
					{
						int itemPurchaseValue = GetItemPurchaseValue(itemInstance);
						viUI.currencyType = currencyType;
						viUI.currentCost = itemPurchaseValue;
						viUI.originalCost = GetItemPurchaseValue(itemInstance, true);
						viUI.canAfford = (Singleton<GameState>.Instance.inventory.GetCurrency(currencyType) >= itemPurchaseValue);
						break;
					}
				}
			}
		}

		/// <summary>
		/// The valid range is 1 up to the item's quantity, or up to 99 when the quantity is -1.
		/// With loop, stepping past either end wraps: with quantity 5, at 5 a step of +1 gives 1,
		/// and at 1 a step of -1 gives 5. Without loop the result is clamped: at 95 with cap 99,
		/// +10 gives 99. Nothing changes when no vendor entry is selected.
		/// </summary>
		protected void SetNumberOfItemsToPurchaseByDelta(int delta, bool loop = true)
		{
			VendorItemEntryUI selectedVendorItemUI = GetSelectedVendorItemUI();
			if (selectedVendorItemUI != null)
			{
				int newQuantity = quantityForTransaction + delta;
				if (loop)
				{
					if (selectedVendorItemUI.itemInstance.quantity == -1)
					{
						if (newQuantity > 99)
						{
							newQuantity = 1;
						}

						if (newQuantity < 1)
						{
							newQuantity = 99;
						}
					}
					else
					{
						if (newQuantity > selectedVendorItemUI.itemInstance.quantity)
						{
							newQuantity = 1;
						}

						if (newQuantity < 1)
						{
							newQuantity = selectedVendorItemUI.itemInstance.quantity;
						}
					}
				}
				else
				{
					newQuantity = Mathf.Clamp(newQuantity, 1,
						(selectedVendorItemUI.itemInstance.quantity == -1)
							? 99
							: selectedVendorItemUI.itemInstance.quantity);
				}

				quantityForTransaction = newQuantity;
			}
		}

		private void ClickedDecrementPurchase()
		{
			SetNumberOfItemsToPurchaseByDelta(-1);
		}

		private void ClickedIncrementPurchase()
		{
			SetNumberOfItemsToPurchaseByDelta(1);
		}

		/// <summary>
		/// Acts only while confirming, and only when the event carries actionId, axis and
		/// componentPath. Up and down step by one with wrap-around; right and left jump by ten,
		/// clamped to the range.
		/// </summary>
		private void OnCaughtUIInputBlock(GenericContainer data)
		{
			if (data.Get("actionId", out int actionId) && data.Get("axis", out UIAxisDirection axis) && data.Get("componentPath", out string _) && state == VendorState.Confirming)
			{
				if (AirshipUIManager.IsDown(actionId, axis))
				{
					SetNumberOfItemsToPurchaseByDelta(-1);
				}
				else if (AirshipUIManager.IsUp(actionId, axis))
				{
					SetNumberOfItemsToPurchaseByDelta(1);
				}
				else if (AirshipUIManager.IsRight(actionId, axis))
				{
					SetNumberOfItemsToPurchaseByDelta(10, false);
				}
				else if (AirshipUIManager.IsLeft(actionId, axis))
				{
					SetNumberOfItemsToPurchaseByDelta(-10, false);
				}
			}
		}

		/// <summary>
		/// Per-unit prices used by the item list and the affordability check.
		/// </summary>
		protected int GetItemSellValue(ItemInstance item)
		{
			return Singleton<VendorsManager>.Instance.GetItemSellValue(m_vendorId, item, 1, currencyType);
		}

		protected int GetItemPurchaseValue(ItemInstance item, bool ignoreSale = false)
		{
			return Singleton<VendorsManager>.Instance.GetItemPurchaseValue(m_vendorId, item, 1, currencyType,
				ignoreSale);
		}

		/// <summary>
		/// A quantity of 0 cannot be bought, while -1 passes this check. The player must afford one
		/// unit at the current price.
		/// </summary>
		protected virtual bool CanBuyItem(VendorItemEntryUI item)
		{
			return item != null && item.itemInstance != null && item.itemInstance.quantity != 0 &&
			       Singleton<GameState>.Instance.inventory.GetCurrency(currencyType) >=
			       GetItemPurchaseValue(item.itemInstance);
		}

		protected virtual bool CanSellItem(VendorItemEntryUI item)
		{
			return item != null && item.itemInstance != null && item.itemInstance.CanSell(currencyType, false);
		}

		/// <summary>
		/// Decides by mode whether the confirm step may open; Buy is also the fallback.
		/// </summary>
		protected virtual bool CanGoToTransaction(VendorItemEntryUI item)
		{
			switch (vendorMode)
			{
				case VendorMode.Sell:
					return CanSellItem(item);
				case VendorMode.Buy:
				default:
					return CanBuyItem(item);
			}
		}

		/// <summary>
		/// Picking the filter that is already active does nothing; a real change leaves the confirm
		/// step.
		/// </summary>
		protected override void OnFilterChanged(ItemFilter newFilterType)
		{
			if (newFilterType != m_filterType)
			{
				base.OnFilterChanged(newFilterType);
				if (state == VendorState.Confirming)
				{
					state = VendorState.Browsing;
				}
			}
		}

		/// <summary>
		/// Runs when the highlighted entry changes. Moving focus always cancels confirmation, and
		/// then the details panel gets the item and a comparison target.
		/// </summary>
		protected override void OnItemFocused(ItemInventoryUI item)
		{
			base.OnItemFocused(item);
			if (state == VendorState.Confirming)
			{
				state = VendorState.Browsing;
			}

			ItemInstance itemInstance = item.itemInstance;
			itemDetails.data = ((itemInstance != null) ? itemInstance : null);
			bool heroSpecific = false;
			// Hero-specific gear is compared with what the first unlocked hero able to equip it,
			// checked by CanFighterEquip with 99, wears in that slot. Rods and lures are compared
			// with the current fishing gear.
			if (itemInstance != null && itemInstance.record.IsHeroSpecificGear())
			{
				foreach (FighterStats heroStats in Singleton<GameState>.Instance.GetUnlockedHeroes())
				{
					if (itemInstance.record.CanFighterEquip(heroStats.record, 99))
					{
						heroSpecific = true;
						itemDetails.heroCheckingItem = heroStats;
						itemDetails.compareToItem = heroStats.GetEquipped(itemInstance.record.type, 0);
						break;
					}
				}
			}
			else if (itemInstance != null && itemInstance.record.type == ItemRecord.Type.Rod)
			{
				heroSpecific = true;
				itemDetails.heroCheckingItem = null;
				itemDetails.compareToItem = Singleton<GameState>.Instance.fishingGear.rod;
			}
			else if (itemInstance != null && itemInstance.record.type == ItemRecord.Type.Lure)
			{
				heroSpecific = true;
				itemDetails.heroCheckingItem = null;
				itemDetails.compareToItem = Singleton<GameState>.Instance.fishingGear.lure;
			}

			// When no comparison target was chosen, both comparison fields are cleared.
			if (!heroSpecific)
			{
				itemDetails.heroCheckingItem = null;
				itemDetails.compareToItem = null;
			}

			if (confirmItemOwnedText != null)
			{
				// The owned count is looked up by record in the player's inventory, not read from
				// the entry's stack.
				int ownedCount =
					(itemInstance != null)
						? Singleton<GameState>.Instance.inventory.GetQuantityContained(itemInstance.record)
						: 0;
				confirmItemOwnedText.text = VendorUIBase<T>.OwnedCountLocStr.Format(ownedCount);
			}

			VendorItemEntryUI selectedVendorItemUI = GetSelectedVendorItemUI();
			bool canTransact = CanGoToTransaction(selectedVendorItemUI);
			// drawAsDisabled marks the button when the entry cannot be bought or sold.
			confirmButton.drawAsDisabled = !canTransact;
			m_isGear = (item.itemInstance != null && item.itemInstance.record.IsGear());
			UpdateCommandBar();
			if (m_isGear)
			{
				// For gear, all shared stat rows are cleared before the hero rows fill them again.
				foreach (StatItemDeltaUI statItemDeltaUi in statItemDeltas)
				{
					statItemDeltaUi.ClearStatDeltas();
				}
			}

			if (item.itemInstance != null)
			{
				// The hero row pool grows to the total hero count and never shrinks. Each new row
				// is wired to the same shared stat delta rows, indexed like Stats.DisplayedStats.
				while (heroItems.Count < Singleton<GameState>.Instance.GetTotalHeroesCount())
				{
					GameObject newHeroItem = Instantiate(heroItemUITemplate, heroItemUITemplate.transform.parent, false);
					newHeroItem.SetActive(true);
					HeroItemDeltaUI heroItem = newHeroItem.GetComponent<HeroItemDeltaUI>();
					heroItem.Init();
					heroItem.heroStats = null;
					heroItem.itemRecord = null;
					heroItem.statIndex = heroItems.Count;
					for (int j = 0; j < Stats.DisplayedStats.Length; j++)
					{
						heroItem.statDeltas[j] = statItemDeltas[j];
					}

					heroItems.Add(heroItem);
				}

				List<FighterStats> unlockedHeroes = Singleton<GameState>.Instance.GetUnlockedHeroes();
				// Row k shows unlocked hero k, carrying the item only if that hero can equip it;
				// rows past the unlocked heroes are blanked.
				for (int k = 0; k < heroItems.Count; k++)
				{
					HeroItemDeltaUI heroItemDeltaUI = heroItems[k];
					heroItemDeltaUI.statIndex = k;
					if (k < unlockedHeroes.Count)
					{
						heroItemDeltaUI.heroStats = unlockedHeroes[k];
						heroItemDeltaUI.itemInstance = item.itemInstance.record.CanFighterEquip(unlockedHeroes[k].record, 99)
							? item.itemInstance
							: null;
					}
					else
					{
						heroItemDeltaUI.heroStats = null;
						heroItemDeltaUI.itemInstance = null;
					}
				}
			}

			// The transaction text is redrawn only when this item could be traded.
			if (canTransact)
			{
				m_isTransactionDirty = true;
			}
			
			// Listeners receive the focused item under the key item.
			GenericContainer container = new GenericContainer();
			container.Set("item", item.itemInstance);
			Singleton<SimpleEventSystem>.Instance.NotifyEvent("vendorItemFocused", container);
		}

		/// <summary>
		/// Joypad selection goes straight to the confirm attempt.
		/// </summary>
		protected override void OnItemJoypadSelected(ItemInventoryUI item)
		{
			OnTryGoConfirm();
		}

		private void UpdatePurchaseData()
		{
			OpenContextMenuForItem(m_selectedItem);
		}

		/// <summary>
		/// Opening the stat comparison needs gear in focus; closing it works at any time.
		/// </summary>
		public void ToggleDetailsOrStats()
		{
			if (!m_statCompareShown && m_isGear)
			{
				m_statCompareShown = true;
			}
			else if (m_statCompareShown)
			{
				m_statCompareShown = false;
			}

			UpdateStatCompare();
		}
	}}
