/*
 * Base column for one hero in an item comparison: it shows the hero's portrait and asks subclasses
 * to fill or clear the stat deltas. Setting heroStats, itemRecord, itemInstance or
 * itemPowerLevelPreview marks the column dirty. The redraw then happens once, in LateUpdate or in
 * an earlier Refresh call. A missing hero shows a faint unknown icon. A hero who cannot equip the
 * item is dimmed and its stats cleared. A hero who can equip it gets a StatDelta passed to
 * PopulateStats, with a dark red strip when the hero's level is too low.
 */
using BC;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BC
{
	public class HeroStatDeltaBase : UIBehaviour
	{
		#region Member Fields.
		private bool 		m_isDirty			= false;
		protected FighterStats 	m_heroStats			= null;
		protected ItemRecord	m_itemRecord		= null;
		protected ItemInstance	m_itemInstance		= null;
		private Color 		TooLowLevelTextColor	= new Color( 1f, 0f, 0f );
		private static Color TooLowLevelColor		= new Color( 0.4f, 0f, 0f );
		private float 		m_itemPowerLevelPreview	= 1.0f;
		#endregion

		#region Properties.
		private Image heroIcon { get; set; }
		private Image iconBg { get; set; }
		private Image bgStrip { get; set; }
		private Image unknownIcon { get; set; }
		private Color defaultBgStripColor { get; set; }

		public FighterStats heroStats { 
			get { return m_heroStats; }
			set { m_isDirty = true; m_heroStats = value; }
		}

		public ItemRecord itemRecord { 
			get { return m_itemRecord; }
			// Record and instance exclude each other: setting one nulls the other, and the redraw
			// prefers the instance.
			set { m_isDirty = true; m_itemRecord = value; m_itemInstance = null; }
		}

		public ItemInstance itemInstance { 
			get { return m_itemInstance; }
			set { m_isDirty = true; m_itemInstance = value; m_itemRecord = null; }
		}

		public float itemPowerLevelPreview { 
			get { return m_itemPowerLevelPreview; }
			set { m_isDirty = true; m_itemPowerLevelPreview = value; }
		}

		#endregion

		#region Awake.
		protected override void Awake()
		{
			base.Awake();

			// remains 1:1 per card.
			heroIcon 	= gameObject.FindChildByName( "HeroIcon", true ).GetComponent<Image>();
			bgStrip 	= gameObject.FindChildByName( "BGStrip", true ).GetComponent<Image>();
			iconBg 	= gameObject.FindChildByName( "IconBG", true ).GetComponent<Image>();
			unknownIcon = gameObject.FindChildByName( "UnknownIcon", true ).GetComponent<Image>();

			// Captured before any recoloring, so the strip can be restored after a too-low-level
			// tint.
			defaultBgStripColor = bgStrip.color;
		}
		#endregion

		#region Methods.
		/// <summary>
		/// Takes only the RGB from color and keeps the image's current alpha, so color and alpha
		/// can be changed independently.
		/// </summary>
		private void ChangeSpriteColor( Image sprite, Color color )
		{
			color.a = sprite.color.a;
			sprite.color = color;
		}

		private void ChangeSpriteAlpha( Image sprite, float alpha )
		{
			Color color = sprite.color;
			color.a = alpha;
			sprite.color = color;
		}

		private void LateUpdate()
		{
			if ( m_isDirty )
			{
				UpdateVisual();
				m_isDirty = false;
			}
		}

		/// <summary>
		/// Does the same work as LateUpdate for callers that need the visuals current before the
		/// frame ends. It does nothing when the column is not dirty.
		/// </summary>
		public void Refresh()
		{
			if ( m_isDirty )
			{
				UpdateVisual();
				m_isDirty = false;
			}
		}

		/// <summary>
		/// Hooks for subclasses; the base draws no stat values.
		/// </summary>
		protected virtual void PopulateStats( StatDelta statDelta ) { }
		protected virtual void ClearStats() { }

		private void UpdateVisual()
		{
			if ( heroStats != null )
			{
				unknownIcon.gameObject.SetActive( false );
				heroIcon.gameObject.SetActive( true );
				heroIcon.sprite = heroStats.record.portrait;
				ChangeSpriteAlpha( iconBg, 1.0f );
				// The instance's record wins over a bare record. With neither set, itemType is
				// null and the hero is drawn as unable to equip.
				ItemRecord itemType = m_itemInstance != null ? m_itemInstance.record :(m_itemRecord != null ? m_itemRecord : null );

				// Check to see if this hero can equip the item.
				if ( itemType != null && itemType.CanFighterEquip( heroStats.record, 99 ) )
				{
					// Hero can equip the item.
					ChangeSpriteAlpha( heroIcon, 1.0f );
					ChangeSpriteAlpha( bgStrip, 0.3f );

					// Check to see if we have an item of that same type equipped.
					ItemInstance heroItem 	= heroStats.GetEquipped( itemType.type, 0 );

					// Calculate the delta.
					StatDelta statDelta;
					// An instance computes its own delta against the hero's equipped item of that
					// type, which may be null.
					if ( m_itemInstance != null )
						statDelta = m_itemInstance.GetDeltaFromItem( heroItem );
					else
					{
						// We are comparing with the Item Record for the Material, use the preview level.
						float heroItemLevel = heroItem == null ? m_itemPowerLevelPreview : heroItem.itemPowerLevel;
						ItemRecord heroItemRecord = heroItem == null ? null : heroItem.record;
						statDelta = StatDelta.GetDeltaFromElements( itemRecord, m_itemPowerLevelPreview, heroItemRecord, heroItemLevel );
					}

					PopulateStats( statDelta );

					// A hero may pass CanFighterEquip and still be below the required level. In
					// that case the stats stay filled, but the strip turns dark red at alpha 0.4.
					if ( itemType != null && !itemType.HighEnoughLevelToEquip( heroStats.level ) )
					{
						ChangeSpriteColor( bgStrip, TooLowLevelColor );
						ChangeSpriteAlpha( bgStrip, 0.4f);
					}
					else
					{
						ChangeSpriteColor( bgStrip, defaultBgStripColor );
					}

				}
				else
				{
					// Hero cannot equip the item.
					ChangeSpriteAlpha( heroIcon, 0.5f );
					ChangeSpriteAlpha( bgStrip, 0.1f );
					ChangeSpriteColor( bgStrip, defaultBgStripColor );
					ClearStats();
				}
			}
			else
			{
				// We don't know who this hero is.
				unknownIcon.gameObject.SetActive( true );
				// With no hero, the unknown icon replaces the portrait and everything fades, down
				// to a strip alpha of 0.02.
				heroIcon.gameObject.SetActive( false );
				ChangeSpriteAlpha( unknownIcon, 0.3f );
				ChangeSpriteAlpha( iconBg, 0.3f );

				ChangeSpriteAlpha( bgStrip, 0.02f );
				ChangeSpriteColor( bgStrip, defaultBgStripColor );
				ClearStats();
			}
		}
		#endregion
	}
}
