/*
 * Draws an item slot icon from whatever is in data: an ItemRecord, an ItemInstance or an
 * EnchantmentRecord. Awake finds the named child images and hides them. Start draws once. After
 * that, every property setter only raises isDirty, and LateUpdate redraws at most once per frame
 * through UpdateVisual. UpdateVisual picks the main sprite, an optional enchantment overlay, a
 * rarity outline and a rarity background, and dims the icon and background when greyed out. The
 * enchantment overlay is made lazily by cloning the icon image.
 */
using UnityEngine;
using UnityEngine.UI;
using BC;
using UnityEngine.EventSystems;

public class ItemIconUI : UIBehaviour
{
	#region Members

	/// <summary>
	/// Alpha values used while greyedOut: the background drops to half and the icon to 0.35.
	/// </summary>
	private const float GreyOutBGAlpha		= 0.5f;
	private const float GreyOutIconAlpha	= 0.35f;
	/// <summary>
	/// Extra nudge applied after the overlay's bottom-right corner is aligned with the icon's,
	/// moving it 5 units right and 5 units down.
	/// </summary>
	private static readonly Vector2 EnchantmentOffset = new Vector2(5.0f, -5.0f);
	private object	m_data;
	private	bool	m_greyedOut;
	private	ItemRarity	m_rarity;
	private bool	m_isValid	 = true;

	#endregion


	#region Properties

	/// <summary>
	/// Raised by each public setter and cleared by LateUpdate, so several changes in one frame
	/// cause one redraw.
	/// </summary>
	private bool isDirty { get; set; }

	/// <summary>
	/// This is the item record or the item instance to populate the icon from
	/// </summary>
	public object data
	{
		get
		{
			return m_data;
		}
		set
		{
			m_data	= value;
			isDirty	= true;
		}
	}

	public ItemRarity rarity
	{
		get
		{
			return m_rarity;
		}
		set
		{
			m_rarity = value;
			isDirty = true;
		}
	}

	public bool valid
	{
		get
		{
			return m_isValid;
		}
		set
		{
			m_isValid = value;
			isDirty = true;
		}
	}

	public bool greyedOut
	{
		get
		{
			return m_greyedOut;
		}
		set
		{
			m_greyedOut = value;
			isDirty = true;
		}
	}


	/// <summary>
	/// This is the actual Image component on the icon
	/// </summary>
	public Image iconImage { get; private set; }

	/// <summary>
	/// This is the actual Image component on the outline of the icon
	/// </summary>
	public Image iconOutlineImage { get; private set; }

	/// <summary>
	/// This is the actual Image component on the Background of the icon
	/// </summary>
	private Image iconBGImage { get; set; }

	/// <summary>
	/// This is the transform to use to show the invalid text
	/// </summary>
	private GameObject invalidGO { get; set; }

	public Image enchantImage { get; private set; }

	#endregion


	#region Functions

	#region Initialization/Destruction	================================================================================

	protected override void Awake()
	{
		base.Awake();

		// The result is not null-checked, unlike the optional children below, so every prefab
		// using this needs an Icon child with an Image.
		iconImage = this.gameObject.FindChildByName( "Icon", true ).GetComponent<Image>();
		iconImage.gameObject.SetActive( false );

		GameObject pOutlineGO = this.gameObject.FindChildByName( "IconOutline", true );
		if( pOutlineGO != null )
		{
			iconOutlineImage = pOutlineGO.GetComponent<Image>();
		}

		if( iconBGImage != null )	// Outline is really obscuring large icons, don't turn it on if we're not going to use it
		{
			iconOutlineImage.gameObject.SetActive( false );
		}

		GameObject pBGTintGO = this.gameObject.FindChildByName( "BGTint", true );
		if( pBGTintGO != null )
		{
			iconBGImage = pBGTintGO.GetComponent<Image>();
		}

		if( iconBGImage != null )
		{
			iconBGImage.gameObject.SetActive( false );
		}

		invalidGO = this.gameObject.FindChildByName( "Invalid", true );
		if( invalidGO != null )
		{
			invalidGO.SetActive( false );
		}
	}

	protected override void Start()
	{
		base.Start();

		UpdateVisual();
	}

	private void LateUpdate()
	{
		if( isDirty )
		{
			UpdateVisual();
			isDirty = false;
		}
	}

	/// <summary>
	/// Creates the overlay once and reuses it on later calls. The clone shares the icon's parent
	/// and rect. It is placed right after the icon among its siblings, so it draws on top.
	/// </summary>
	private void CreateEnchantImage()
	{
		if( enchantImage == null )
		{
			Vector3 scaling = new Vector3(0.4f, 0.4f, 0.4f);
			enchantImage = Instantiate( iconImage, iconImage.transform.parent, false );
			enchantImage.transform.SetSiblingIndex( iconImage.transform.GetSiblingIndex() + 1 );
			enchantImage.rectTransform.localScale = scaling;
			// Fractions of the rect from the pivot to the right edge and down to the bottom edge;
			// pivot y is measured from the bottom.
			float iconPivotDistFromX = 1.0f - iconImage.rectTransform.pivot.x;
			float iconPivotDistFromY = iconImage.rectTransform.pivot.y;

			// Remove the difference of the scale based pivot positions
			Vector2 pivotDifferenceOffset = new Vector2(
				enchantImage.rectTransform.rect.width * scaling.x * iconPivotDistFromX,
				-enchantImage.rectTransform.rect.height * scaling.y * iconPivotDistFromY);

			// Moves from the icon's pivot to its bottom-right corner, then back by the scaled
			// clone's own pivot-to-corner distance, so the two bottom-right corners meet. Example:
			// a 100x100 rect with pivot (0.5, 0.5) gives (50, -50) minus (20, -20) plus the
			// offset, which is (35, -35).
			enchantImage.rectTransform.anchoredPosition = iconImage.rectTransform.anchoredPosition
				+ new Vector2( iconImage.rectTransform.rect.width * iconPivotDistFromX,
							  -iconImage.rectTransform.rect.height * iconPivotDistFromY)
				- pivotDifferenceOffset + EnchantmentOffset;

			enchantImage.name = "EnchantIcon";
		}
	}

	#endregion


	#region Update	====================================================================================================
	private void UpdateVisual()
	{
		ItemRecord itemRecord = null;
		EnchantmentRecord enchantRecord = null;
		// Starts from the rarity property; only ItemInstance data overrides it with the instance's
		// own rarity.
		ItemRarity rarityLevel = rarity;

		// Hides any overlay left from earlier data. Only an enchanted instance or an
		// EnchantmentRecord turns it back on below.
		if ( enchantImage != null ) { enchantImage.gameObject.SetActive( false ); }

		if( data != null )
		{
			// The invalid marker is only updated when data is set.
			if( invalidGO != null )
			{
				invalidGO.SetActive( !m_isValid );
			}

			Color iconColor		= this.iconImage.color;
			iconColor.a			= greyedOut ? GreyOutIconAlpha : 1.0f;
			this.iconImage.color	= iconColor;
			this.iconImage.gameObject.SetActive( true );

			if ( data is ItemRecord )
			{
				itemRecord = data as ItemRecord;
			}
			else if ( data is ItemInstance )
			{
				ItemInstance itemInstance	= data as ItemInstance;
				itemRecord					= itemInstance.record;
				rarityLevel					= itemInstance.rarity;

				if ( itemInstance.enchantment != null )
				{
					CreateEnchantImage();
					enchantImage.sprite = itemInstance.enchantment.record.icon;
					enchantImage.gameObject.SetActive( true );
				}
				else if ( enchantImage != null ) { enchantImage.gameObject.SetActive( false ); }
			}
			else if ( data is EnchantmentRecord )
			{
				enchantRecord = data as EnchantmentRecord;
			}

			if( itemRecord != null )
			{
				// A sprite flagged isBlank is treated the same as no sprite.
				iconImage.sprite = ( itemRecord.icon != null && !itemRecord.icon.isBlank ) ? itemRecord.icon : null;
			}
			else if ( enchantRecord != null )
			{
				// Enchantment data shows a category icon as the main sprite. Armor enchantments
				// map to Armor, and every other type falls back to Weapon. The enchantment's own
				// icon goes on the overlay.
				ItemRecord.Type type = ItemRecord.Type.Weapon;
				switch ( enchantRecord.type )
				{
					case EnchantmentRecord.EEnchantmentType.ArmorEnchantment:
						type = ItemRecord.Type.Armor;
						break;

					case EnchantmentRecord.EEnchantmentType.WeaponEnchantment:
					default:
						type = ItemRecord.Type.Weapon;
						break;
				}

				iconImage.sprite = CraftingUI.ItemCategoryIcons[ type ];

				CreateEnchantImage();

				enchantImage.sprite = ( enchantRecord.icon != null && !enchantRecord.icon.isBlank ) ? enchantRecord.icon : null;
				enchantImage.gameObject.SetActive( true );
			}
		}
		else
		{
			iconImage.gameObject.SetActive( false );
		}

		if( iconOutlineImage != null )
		{
			// The outline needs a record with an outline sprite, a rarity above Normal and no
			// grey-out. With EnchantmentRecord data, the rarity comes only from the rarity
			// property.
			if( itemRecord != null && itemRecord.outlineIcon != null && rarityLevel > ItemRarity.Normal && !greyedOut )
			{
				iconOutlineImage.gameObject.SetActive( true );
				iconOutlineImage.sprite	= itemRecord.outlineIcon;
				iconOutlineImage.color	= BehaviourSingleton<BC.ColorManager>.Instance.GetRarityLevelColor( rarityLevel );
			}
			else if ( enchantRecord != null && enchantRecord.outlineIcon != null && rarityLevel > ItemRarity.Normal && !greyedOut )
			{
				iconOutlineImage.gameObject.SetActive( true );
				iconOutlineImage.sprite	= enchantRecord.outlineIcon;
				iconOutlineImage.color	= BehaviourSingleton<BC.ColorManager>.Instance.GetRarityLevelColor( rarityLevel );
			}
			else
			{
				iconOutlineImage.gameObject.SetActive( false );
			}
		}

		if( iconBGImage != null )
		{
			// The backing table is indexed by the rarity's integer value, and each entry is cast
			// to Sprite. The background is shown only when that entry exists and data is set.
			Sprite bgIcon	= (Sprite)ItemRecord.ItemRarityBacking[ (int)rarityLevel ];
			if( bgIcon != null && data != null )
			{
				iconBGImage.gameObject.SetActive( true );
				iconBGImage.sprite	= bgIcon;
				Color iconColor	= iconBGImage.color;
				iconColor.a		= greyedOut ? GreyOutBGAlpha : 1.0f;
				iconBGImage.color = iconColor;
			}
			else
			{
				iconBGImage.gameObject.SetActive( false );
			}
		}
	}
	#endregion

	#endregion
}
