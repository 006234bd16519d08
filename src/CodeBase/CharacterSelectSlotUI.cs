/*
 * Holds the view state of one hero button on a character select screen: which hero it stands for,
 * whether that hero is in the party, selectable and unlocked, and which skin is chosen. Awake
 * caches the button, the animator and the SkinBox child that SetHeroState uses, so SetHeroState
 * must not run before Awake. PopulateStats attaches the hero's stats separately.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{
	public class CharacterSelectSlotUI : UIBehaviour
	{
		#region PrivateProperties
		private Animator animator{ get; set; }
		#endregion
		
		#region InspectorMembers
		[SerializeField]protected StoryActorRecord.Actor m_hero;
		[SerializeField]protected bool m_hideWhenLocked;
		
		#endregion
		
		#region NonInspectorMembers
		protected bool m_inParty;		
		protected bool m_selectable;	
		/// <summary>
		/// Stays -1 until SetHeroState assigns a skin. Only values above 0 show the skin box.
		/// </summary>
		protected int m_skin = -1;
		#endregion


		#region PublicProperties
		public AirshipButton button{ get; private set; }
		public StoryActorRecord.Actor hero 		{get { return m_hero; }}
		public FighterStats heroStats			{ get; private set; }
		public GameObject skinBox				{ get; private set; }
		public int skin							{get { return m_skin; }}
		#endregion
		
		#region UnityOverrides

		protected override void Awake ()
		{
			base.Awake ();

			button = gameObject.GetComponent<AirshipButton>();
			animator = gameObject.GetComponent<Animator> ();

			skinBox = gameObject.FindChildByName ( "SkinBox", true );
		}

		#endregion
		
		#region PublicMethods
		public void PopulateStats(FighterStats stats)
		{
			heroStats = stats;
		}

		public bool IsHeroInParty()
		{
			return m_inParty;
		}

		/// <summary>
		/// Each call resets button selection, the skin box, visibility and the animator's available
		/// flag from its arguments alone.
		/// </summary>
		public void SetHeroState( bool inParty, bool canBeSelected, bool isUnlocked, int skin){
			m_inParty = inParty;
			// A hero who is in the party shows as a selected button.
			button.selected = m_inParty;
			m_selectable = canBeSelected;
			m_skin = skin;

			// Activate the skin indicator box if they are enabled
			if( m_skin > 0 ) 
				skinBox.SetActive( true );
			else
				skinBox.SetActive( false );

			// Set visibility
			if( m_hideWhenLocked )
				gameObject.SetActive( isUnlocked );
			else
				gameObject.SetActive( true );

			// Set if they should draw themselves as unlocked
			animator.SetBool( "available", isUnlocked );
		}

		#endregion
	}
}
