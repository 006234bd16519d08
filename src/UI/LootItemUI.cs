/*
 * One loot reward card. Populate fills in the item, its labels and colors, and records the
 * unscaled start time. Update fires the "generic" animator trigger once the per-card delay has
 * passed. isComplete turns true after that delay plus the fixed animation length, or as soon as
 * skip is set. Timing uses unscaled time, so slow motion does not stretch it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BC;
using TMPro;

namespace BC
{
	public class LootItemUI : UIBehaviour
	{
		/// <summary>
		/// Seconds of reveal animation counted after the delay before a card reports complete.
		/// </summary>
		private const float AnimationLengthTime = 1.3f;

		/// <summary>
		/// Background tint used when the item's rarity value is zero.
		/// </summary>
		private static Color DefaultBGColor = MyExtensionMethods.ToColor("816F5FFF");

		#region Members

		private ItemInstance	m_item			= null;
		private bool			m_shown			= false;
		private float			m_startTime		= 0.0f;
		private float			m_timeToShow	= 0.0f;
		private bool			m_skip			= false;

		#endregion


		#region Properties
		private ItemIconUI itemUI { get; set; }
		private Animator animator { get; set; }

		private TextMeshProUGUI quantityLabel { get; set; }
		private TextMeshProUGUI itemNameLabel { get; set; }

		private Image revealShape { get; set; }
		private Image bg { get; set; }

		public bool skip
		{
			get
			{
				return m_skip;
			}

			set
			{
				m_skip = value;
				// Setting skip also sets m_shown, so Update never fires the reveal trigger and
				// isComplete returns true at once.
				if( m_skip )
				{
					animator.SetBool( "skip", true );
					m_shown = true;
				}
			}
		}

		public bool isComplete
		{
			get
			{
				// Example: with timeToShow 0.5, the card completes 1.8 s of unscaled time after
				// Populate.
				return m_shown && ( Slomo.HasTimePassedUnscaled( m_startTime, m_timeToShow + LootItemUI.AnimationLengthTime ) || skip );
			}
		}

		#endregion


		#region Functions

		#region GameObject Initialization/Destruction	========================================================================
		protected override void Awake()
		{
			base.Awake();

			animator = GetComponent<Animator>();
			itemUI	 = GetComponent<ItemIconUI>();

			animator.SetBool( "skip", false );

			quantityLabel = this.gameObject.FindChildByName( "Quantity", true ).GetComponent<TextMeshProUGUI>();
			itemNameLabel = this.gameObject.FindChildByName( "ItemName", true ).GetComponent<TextMeshProUGUI>();

			revealShape = this.gameObject.FindChildByName( "RevealShape", true ).GetComponent<Image>();
			bg			= this.gameObject.FindChildByName( "BG", true ).GetComponent<Image>();
		}
		protected override void OnDisable()
		{
			base.OnDisable();

			m_item	= null;
		}
		#endregion


		#region Update	====================================================================================================
		/// <summary>
		/// item must not be null, since its quantity, record and rarity are read straight away.
		/// </summary>
		public void Populate( ItemInstance item, float timeToShow )
		{
			m_shown				= false;
			m_startTime			= Time.unscaledTime;
			m_timeToShow		= timeToShow;
			m_item				= item;

			itemUI.data			= m_item;


			quantityLabel.text	= string.Format("x{0}", m_item.quantity);
			itemNameLabel.text	= m_item.record.name;
			revealShape.color	= m_item.GetRarityLevelColor();
			Color bgColor		= ((int)m_item.rarity > 0) ? m_item.GetRarityLevelColor() : DefaultBGColor;
			// The background starts fully transparent whatever tint is chosen.
			bgColor.a			= 0;
			bg.color			= bgColor;
		}

		public void PlayRevealSound()	{ AkSoundEngine.PostEvent( "loot_reveal", gameObject ); }
		/// <summary>
		/// Needs a populated item; OnDisable clears it.
		/// </summary>
		public void PlayItemSound()		{ AkSoundEngine.PostEvent( m_item.record.itemSound, gameObject ); }

		private void Update()
		{
			if ( !m_shown && Slomo.HasTimePassedUnscaled( m_startTime, m_timeToShow ) )
			{
				Debug.Log( "Showing " + this.gameObject.GetPath() + " at " + Time.unscaledTime );
				this.animator.SetTrigger( "generic" );
				m_shown = true;
			}
		}
		#endregion

		#endregion
	}
}
