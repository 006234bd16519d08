/*
 * Inventory slot that joins an AirshipButton and an ItemIconUI on the same object. Setting
 * itemInstance passes the item to the icon and marks the slot dirty, and LateUpdate then refreshes
 * the new-item tag and the quantity label. The button's select and right-click events are relayed
 * through this slot's own UnityEvents. Focus clears the item's new tag, and losing focus redraws
 * the slot. valid, selected and drawAsDisabled all go through the button found in Awake, so Awake
 * must run before they are used.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BC;
using Pathfinding;
using TMPro;
using UnityEngine.Events;

namespace BC
{
	public class ItemInventoryUI : UIBehaviour
	{
		#region Members

		private ItemInstance	m_itemInstance		= null;
		private bool			m_isValid			= true;

		// Events
		[HideInInspector]
		public UnityEvent onClick;
		[HideInInspector]
		public UnityEvent onRightClick;

		#endregion


		#region Properties

		/// <summary>
		/// This is the weapon item text field, will fill in with the weapon name
		/// </summary>
		protected TextMeshProUGUI quantityText { get; set; }

		/// <summary>
		/// This is the sprite that brings on the first item
		/// </summary>
		protected ItemIconUI iconUI { get; set; }

		protected Image newIndicatorImage { get; set; }

		private bool isDirty { get; set; }
		/// <summary>
		/// Protected so subclasses overriding UpdateVisual can request a redraw on the next
		/// LateUpdate.
		/// </summary>
		protected void SetDirty()	{ isDirty = true; }

		public AirshipButton button { get; protected set; }

		public ItemInstance itemInstance
		{
			get
			{
				return m_itemInstance;
			}

			set
			{
				m_itemInstance = value;
				SetDirty();

				if ( iconUI != null )
				{
					iconUI.data = m_itemInstance;
				}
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

				// valid drives the button's enabled state and the icon's invalid marker together.
				this.button.SetUIEnabled( value );

				if ( iconUI != null )
				{
					iconUI.valid = m_isValid;
				}
			}
		}

		public bool selected
		{
			get
			{
				return this.button.selected;
			}

			set
			{
				this.button.selected = value;
			}
		}

		public bool drawAsDisabled
		{
			get
			{
				return this.button.drawAsDisabled;
			}

			set
			{
				this.button.drawAsDisabled = value;
				// No null check on iconUI here, unlike the other setters, so the ItemIconUI
				// component is needed for this property.
				this.iconUI.greyedOut = value;
			}
		}
		#endregion


		#region Functions

		#region GameObject Initialization/Destruction	========================================================================
		protected override void Awake()
		{
			base.Awake();

			this.button = this.GetComponent<AirshipButton>();

			this.button.onFocusUpdate.AddListener( OnFocusedChanged );
			this.button.onSelected.AddListener( OnClick );
			this.button.onRightClick.AddListener( OnRightClick );

			iconUI			= gameObject.GetComponent<ItemIconUI>();
			GameObject newItemGO	= this.gameObject.FindChildByName( "NewItemTag", true );
			if ( newItemGO != null )
			{
				newIndicatorImage = newItemGO.GetComponent<Image>();
			}

			GameObject quantityGO	= this.gameObject.FindChildByName( "Quantity", true );
			if ( quantityGO != null ) { quantityText = quantityGO.GetComponent<TextMeshProUGUI>(); }

			if ( quantityText != null ) { quantityText.gameObject.SetActive( false ); }
		}

		protected override void Start()
		{
			base.Start();

			UpdateVisual();
		}
		#endregion


		#region Button Interaction	========================================================================

		protected override void OnDisable()
		{
			// Goes through the setter, so the icon's data is cleared too and a redraw is queued.
			itemInstance		= null;
		}

		private void OnFocusedChanged()
		{
			// Focusing an item clears its new tag in TutorialManager, keyed by the record id. The
			// indicator redraws only when focus is lost, so the tag stays visible while the slot
			// is focused.
			if ( this.button.IsFocused() )
			{
				if ( m_itemInstance != null )
				{
					UIBehaviourSingleton<TutorialManager>.Instance.ClearNewTag( TutorialManager.NewItemType.Item, m_itemInstance.record.id );
				}
			}
			else
			{
				isDirty = true;
			}
		}

		private void OnClick()
		{
			onClick.Invoke();
		}

		private void OnRightClick()
		{
			onRightClick.Invoke();
		}
		#endregion


		#region Update	====================================================================================================

		private void LateUpdate()
		{
			if( isDirty )
			{
				UpdateVisual();
				isDirty = false;
			}
		}

		protected virtual void UpdateVisual()
		{
			// The tag is shown only when there is an item and TutorialManager still holds a new
			// tag for its record.
			if ( newIndicatorImage != null ) { newIndicatorImage.gameObject.SetActive( m_itemInstance != null && UIBehaviourSingleton<TutorialManager>.Instance.HasNewTag( TutorialManager.NewItemType.Item, m_itemInstance.record.id ) ); }

			if( quantityText != null )
			{
				if( m_itemInstance != null )
				{
					quantityText.gameObject.SetActive( true );
					// An unlimited item, or a quantity of exactly one, shows an empty label. A
					// quantity of 5 shows "5".
					quantityText.text	= ( m_itemInstance.unlimited || m_itemInstance.quantity == 1 ) ? string.Empty : string.Format( "{0}", m_itemInstance.quantity );
				}
				else
				{
					quantityText.gameObject.SetActive( false );
				}
			}
		}
		#endregion

		#endregion
	}
}
