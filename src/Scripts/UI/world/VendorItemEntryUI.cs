/*
 * Renders one row of a vendor list on top of the inventory item entry: name, price with a currency
 * sprite, a sale marker with the pre-sale price, the owned count and a background tint.
 * Vendor-specific values arrive through properties whose setters mark the row dirty. While
 * enabled, the row also marks itself dirty on any inventory change. UpdateVisual rebuilds the row
 * from these values and the current item instance, using child widgets looked up by name in Awake.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BC
{
	public class VendorItemEntryUI : ItemInventoryUI 
	{
		/// <summary>
		/// Inspector colors for the normal row tint, the buyback row tint, and the name of a row
		/// that cannot be bought.
		/// </summary>
		[SerializeField] private Color 	m_defaultEntryBGColor 		= default (Color);
		[SerializeField] private Color 	m_buybackEntryBGColor 		= default (Color);
		[SerializeField] private Color 	m_cannotBuyTextColor 		= default (Color);

		private string 					m_vendorId 					= null;
		private Inventory.Currency   	m_currencyType				= Inventory.Currency.Gold;
		private VendorMode				m_vendorMode				= VendorMode.Buy;
		/// <summary>
		/// Original and current price; when the two differ, the item counts as on sale.
		/// </summary>
		private int						m_originalCost				= 0;
		private int						m_currentCost				= 0;
		/// <summary>
		/// Set by the owner; false switches the price to the "notenoughcurrency" color and the name
		/// to the cannot-buy color.
		/// </summary>
		private bool					m_canAfford					= true;

		private Image 					bgImage						{ get; set; }
		private TextMeshProUGUI			nameText					{ get; set; }
		private TextMeshProUGUI			numToBuyText				{ get; set; }
		private TextMeshProUGUI			costText					{ get; set; }
		private TextMeshProUGUI			originalCostText			{ get; set; }
		private TextMeshProUGUI			ownedNumText				{ get; set; }
		private GameObject				ownedContainer				{ get; set; }
		private GameObject				saleGraphic					{ get; set; }
		private AirshipButtonGroup		quantityArrows	 			{ get; set; }
	   	public  AirshipButton			leftQuantityArrow			{ get; private set; }
	   	public  AirshipButton			rightQuantityArrow			{ get; private set; }

		/// <summary>
		/// Each vendor property setter marks the row dirty on every assignment, even when the value
		/// is the same.
		/// </summary>
		public string vendorId			
		{ 
			get { return m_vendorId; }
			set
			{
				m_vendorId = value;
				SetDirty();
			}
		}

		public Inventory.Currency currencyType
		{ 
			get { return m_currencyType; }
			set
			{
				m_currencyType = value;
				SetDirty();
			}
		}

		public VendorMode vendorMode
		{ 
			get { return m_vendorMode; }
			set
			{
				m_vendorMode = value;
				SetDirty();
			}
		}

		public int originalCost
		{ 
			get { return m_originalCost; }
			set
			{
				m_originalCost = value;
				SetDirty();
			}
		}

		public int currentCost
		{ 
			get { return m_currentCost; }
			set
			{
				m_currentCost = value;
				SetDirty();
			}
		}

		public bool canAfford
		{ 
			get { return m_canAfford; }
			set
			{
				m_canAfford = value;
				SetDirty();
			}
		}

		/// <summary>
		/// Each widget is looked up by name and left null when the child or its component is
		/// missing. Inside "Owned", the "text_quantity" child is expected to exist.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			GameObject go = null;

			go = MyExtensionMethods.FindChildByName(this.gameObject, "ItemName", true);
			if (go != null)
			{
				nameText = go.GetComponent<TextMeshProUGUI>();
			}

			go = MyExtensionMethods.FindChildByName(this.gameObject, "Cost", true);
			if (go != null)
			{
				costText = go.GetComponent<TextMeshProUGUI>();
			}

			go = MyExtensionMethods.FindChildByName(this.gameObject, "OriginalCost", true);
			if (go != null)
			{
				originalCostText = go.GetComponent<TextMeshProUGUI>();
			}

			go = MyExtensionMethods.FindChildByName(this.gameObject, "Owned", true);
			if (go != null)
			{
				ownedContainer = go;
				ownedNumText = MyExtensionMethods.FindChildByName(ownedContainer, "text_quantity", true).GetComponent<TextMeshProUGUI>();
			}

			go = MyExtensionMethods.FindChildByName(this.gameObject, "BuyQuantity", true);
			if (go != null)
			{
				numToBuyText = go.GetComponent<TextMeshProUGUI>();
				if (numToBuyText != null)
				{
					numToBuyText.text = string.Empty;
				}
			}

			saleGraphic = MyExtensionMethods.FindChildByName(this.gameObject, "SaleGraphic", true);
			if (saleGraphic != null)
			{
				// Hidden until UpdateVisual finds a price difference.
				saleGraphic.SetActive(false);
			}

			go = MyExtensionMethods.FindChildByName(this.gameObject, "QuantityArrows", true);
			if (go != null)
			{
				quantityArrows = go.GetComponent<AirshipButtonGroup>();
			}

			go = MyExtensionMethods.FindChildByName(this.gameObject, "LeftArrow", true);
			if (go != null)
			{
				leftQuantityArrow = go.GetComponent<AirshipButton>();
			}
			
			go = MyExtensionMethods.FindChildByName(this.gameObject, "RightArrow", true);
			if (go != null)
			{
				rightQuantityArrow = go.GetComponent<AirshipButton>();
			}

			go = MyExtensionMethods.FindChildByName(this.gameObject, "BG", true);
			if (go != null)
			{
				bgImage = go.GetComponent<Image>();
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Redraws the row on inventory changes so the owned count stays current; OnDisable
			// removes the listener, so a disabled row does not listen.
			GameState.Instance.inventory.onChanged.AddListener(SetDirty);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			GameState.Instance.inventory.onChanged.RemoveListener(SetDirty);
		}

		protected override void UpdateVisual()
		{
			base.UpdateVisual();

			if (itemInstance != null)
			{
				// Example: original 100 and current 80 put the row on sale, which shows the sale
				// graphic and, in Buy mode, the original price.
				bool isOnSale = (this.originalCost != this.currentCost);

				// An item with zero quantity draws its button disabled.
				button.drawAsDisabled = (itemInstance.quantity == 0);

				// Rows whose vendor entry id is "buyback" get the buyback tint.
				bgImage.color = (itemInstance.vendorEntry == "buyback" ? m_buybackEntryBGColor : m_defaultEntryBGColor);

				Color color = itemInstance.GetRarityLevelColor();
				Color costColor = ColorManager.Instance.GetColor(currencyType.ToString());
				// A disabled or unaffordable row uses the cannot-buy color for its name, but the
				// price changes color only when the row is unaffordable; a zero-quantity row that
				// is affordable keeps the currency color.
				if( button.drawAsDisabled || !canAfford )
				{
					color = m_cannotBuyTextColor;
					if( !canAfford )
					{
						costColor = ColorManager.Instance.GetColor("notenoughcurrency");
					}
				}

				if (nameText != null)
				{
					nameText.text = (string)itemInstance.record.name;
					nameText.color = color;
				}

				// Index of the currency icon in the TextMeshPro sprite tag: Gold uses 0,
				// ShadowCoin uses 1, and any other currency falls back to 0.
				int spriteIndex = 0;
				switch( currencyType )
				{	
					case Inventory.Currency.Gold:        spriteIndex = 0; break;
					case Inventory.Currency.ShadowCoin:  spriteIndex = 1; break;
				}

				if (costText != null)
				{
					costText.text = string.Format("<sprite={0}> {1}", spriteIndex, this.currentCost);
					costText.color = costColor;
				}

				if( saleGraphic != null )
				{
					saleGraphic.SetActive( isOnSale );
				}

				if (originalCostText != null)
				{
					if (vendorMode == VendorMode.Buy && isOnSale)
					{
						originalCostText.gameObject.SetActive(true);
                        originalCostText.text = string.Format("<sprite={0}> {1}", spriteIndex, this.originalCost);
                    }
					else
					{
						originalCostText.gameObject.SetActive(false);
					}
				}

				// The owned count is shown only in Buy mode, read from the player's inventory by
				// item record.
				if (ownedNumText != null)
				{
					if (vendorMode == VendorMode.Buy)
					{
						ownedContainer.gameObject.SetActive(true);
						ownedNumText.text = GameState.Instance.inventory.GetQuantityContained(itemInstance.record).ToString();
					}
					else
					{
						ownedContainer.gameObject.SetActive(false);
					}
				}
			}
			else
			{
				// Empty row: resets the tint, hides the arrows, the sale marker, the original
				// price and the owned count, and blanks the texts.
				bgImage.color = m_defaultEntryBGColor;

				quantityArrows.gameObject.SetActive(false);

				if (nameText != null)
				{
					nameText.text = string.Empty;
				}

				if (costText != null)
				{
					costText.text = string.Empty;
				}

				if (numToBuyText != null)
				{
					numToBuyText.text = string.Empty;
				}

				this.originalCostText.gameObject.SetActive(false);

				this.saleGraphic.SetActive(false);

				if (ownedContainer != null)
				{
					ownedContainer.gameObject.SetActive(false);
				}
			}
		}
	}
}
