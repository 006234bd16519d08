/*
 * Drives the character page of the book: a row of hero slots filled from the party, a row of
 * section buttons, and the section panels those buttons open. Focus events from the slot and
 * section buttons set the selected hero and the open section. A small state machine decides
 * whether focus sits on the section buttons or inside the open panel, and every state change
 * retakes focus and rebuilds the book's button labels. Changes on the selected hero only set a
 * dirty flag, which the next Update turns into a redraw request for every hero slot. Start must
 * finish before OnEnable does any work, because Start builds the slot and button lists that
 * OnEnable fills.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BC;

public class CharacterPageUI : UIBehaviourSingleton<CharacterPageUI>
{	
	#region Enums
	public enum CharacterPageSection
	{
		Equipment,
		Perks,
		DungeonAbilities,
		CombatAbilities,
		HeroBio,
		Flasks
	}

	public enum CharacterPageState
	{
		SelectCharacter,
		SelectSection,
		InSection,
	}
	
	#endregion

	#region Private Members

	/// <summary>
	/// Holds SelectCharacter only until the first assignment through state, because that setter
	/// never stores SelectCharacter.
	/// </summary>
	private CharacterPageState m_state = CharacterPageState.SelectCharacter;
	/// <summary>
	/// The panel whose input events are registered on uiContainer. It is null when the chosen
	/// section has no panel in sections.
	/// </summary>
	private ICharacterPageSection m_currentSection;
	private FighterStats m_selectedHero;
	/// <summary>
	/// Set by MarkDirty from the selected hero's change events, and cleared by Update after
	/// UpdateVisual runs.
	/// </summary>
	private bool m_isDirty;
	
	#endregion

	#region Serialized Members

	[Header("Sections")]
	[SerializeField] private CharacterSectionEquipment m_equipment;
	[SerializeField] private CharacterSectionPerks m_perks;
	[SerializeField] private CharacterSectionDungeonAbilities m_dungeonAbilities;
	[SerializeField] private CharacterSectionCombatAbilities m_combatAbilities;
	[SerializeField] private CharacterSectionHeroBio m_heroBio;

	[Header("Properties")]
	[SerializeField] private AirshipButtonGroup m_characterButtonGroup;
	[SerializeField] private AirshipButtonGroup m_heroSectionsGroup;

	#endregion

	#region Properties

	/// <summary>
	/// Panels in the order built in Awake. Flasks has no entry here.
	/// </summary>
	private ICharacterPageSection[] sections{ get; set; }

	private Image characterArt{ get; set; }

	private AirshipUIContainer uiContainer{ get; set; }

	private bool isInitialized{ get; set; }

	private List<CharacterPageHeroSlotUI> heroSlots{ get; set; }

	/// <summary>
	/// The leading heroSlots that hold a party member, in party order. OnPrevHero and OnNextHero
	/// cycle through this list.
	/// </summary>
	private List<CharacterPageHeroSlotUI> activeHeroSlots{ get; set; }

	private List<CharacterPageSectionButton> sectionButtons{ get; set; }

	private CharacterPageState state {
		get {
			return m_state;
		}
		set {
			// SelectCharacter is turned into SelectSection, so assigning it puts focus on the
			// selected section button rather than on the character row.
			if(value == CharacterPageState.SelectCharacter)
				value = CharacterPageState.SelectSection;
			m_state = value;
			// TakeFocus can assign state again when the open panel cannot hold focus, which runs
			// this setter a second time with SelectSection.
			TakeFocus();

			PopulateBookLabels ();
		}
	}

	private CharacterPageSection section {
		get {
			// With no panel open, the page reports Equipment.
			return m_currentSection == null ? CharacterPageSection.Equipment : m_currentSection.section;
		}
		set {
			// Button highlights are updated before the early return below, so they stay in step
			// even when the section does not change.
			foreach( var sectionButton in sectionButtons )
			{
				sectionButton.button.selected = (value == sectionButton.section);
			}

			if(m_currentSection != null)
			{
				// Reopening the same section leaves its input registration and visibility as they
				// are.
				if(m_currentSection.section == value)
					return;
				m_currentSection.DeegisterPageInputEvents(uiContainer);			
				m_currentSection = null;
			}
			
			// Only the matching panel is shown and the rest are hidden. For Flasks no panel
			// matches, so all panels hide and m_currentSection stays null.
			foreach(ICharacterPageSection slot in sections)
			{
				if(value == slot.section)
				{
					m_currentSection = slot;
					m_currentSection.RegisterPageInputEvents(uiContainer);
					slot.visible = true;
				}
				else
					slot.visible = false;
			}			
		}
	}
	
	public FighterStats selectedHero 
	{
		get {
			return m_selectedHero;
		} set {
			// Assigning the hero who is already selected does nothing, so no listener is added
			// twice and no event fires.
			if(m_selectedHero != value)
			{
				if(m_selectedHero != null)
				{
					// Listeners move from the old hero to the new one, so only the shown hero's
					// equipment and stats changes mark the page dirty.
					m_selectedHero.onEquipmentChanged.RemoveListener(MarkDirty);
					m_selectedHero.onStatsChanged.RemoveListener(MarkDirty);					
				}

				m_selectedHero = value;

				if(m_selectedHero != null)
				{
					m_selectedHero.onEquipmentChanged.AddListener(MarkDirty);
					m_selectedHero.onStatsChanged.AddListener(MarkDirty);
				}
				MarkDirty ();
				// The slot is found by matching record id, not by reference.
				CharacterPageHeroSlotUI newSlot = GetSlotForHero(value);
				if(newSlot)
					newSlot.button.selected = true;
				SimpleEventSystem.Instance.NotifyEvent("characterUICharacterSelect");
			}
		}
	}

	#endregion

	#region UnityOverrides

	protected override void Awake ()
	{
		base.Awake ();
		RegisterSingletonInstance (this);

		isInitialized = false;
		uiContainer = GetComponent<AirshipUIContainer> ();
		
		heroSlots = new List<CharacterPageHeroSlotUI>();
		activeHeroSlots = new List<CharacterPageHeroSlotUI>();
		sectionButtons = new List<CharacterPageSectionButton>();
			
		sections = new ICharacterPageSection[]{m_equipment, m_perks, m_dungeonAbilities, m_combatAbilities, m_heroBio};
		// sectionButtons is still empty here, so this only opens the Equipment panel and registers
		// its input. Button highlights are set later, in OnEnable.
		section = CharacterPageSection.Equipment;
	}

	
	// Use this for initialization
	protected override void Start () 
	{
		base.Start ();

		heroSlots.Clear ();
		
		foreach (AirshipButton childButton in m_characterButtonGroup.GetChildren()) 
		{			
			CharacterPageHeroSlotUI newHeroSlot = childButton.GetComponent<CharacterPageHeroSlotUI> ();
			newHeroSlot.heroStats = null;
			// Focusing a slot selects its hero. Confirming the slot with the joypad moves on to
			// the section buttons.
			childButton.onFocused.AddListener( () => OnCharacterSlotSelected( newHeroSlot ));
			childButton.onSelectedJoypad.AddListener( () => OnCharacterSlotSelectedViaJoypad( newHeroSlot ));
			heroSlots.Add(newHeroSlot);
		}

		foreach( AirshipButton childButton in m_heroSectionsGroup.GetChildren() )
		{
			CharacterPageSectionButton sectionButton = childButton.GetComponent<CharacterPageSectionButton>();
			// Focusing a section button opens its panel. state is reassigned only when it differs,
			// since each assignment retakes focus and rebuilds the labels.
			childButton.onFocused.AddListener( () => { OpenPageSection(sectionButton.section	); if(state != CharacterPageState.SelectSection) state = CharacterPageState.SelectSection; } );
			// Confirming a section button with the joypad moves focus into the open panel.
			childButton.onSelectedJoypad.AddListener(EnterSelectedSection );
			sectionButtons.Add(sectionButton);
		}

		uiContainer.AddInputCallback (RewiredConsts.Action.Back, UIKeyState.Pressed, OnBackPressed);
		uiContainer.AddInputCallback (RewiredConsts.Action.Prev_Hero, UIKeyState.Pressed, OnPrevHero );
		uiContainer.AddInputCallback (RewiredConsts.Action.Next_Hero, UIKeyState.Pressed, OnNextHero );

		isInitialized = true;
		// The first OnEnable ran before this point and returned early, so it is run here once the
		// lists are filled.
		OnEnable ();
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();
		
		if(!isInitialized)
			return;

		// Hide perks section if not unlocked
		foreach (CharacterPageSectionButton childButton in sectionButtons) 
		{			
			if(childButton.section == CharacterPageSection.Perks) 
				childButton.gameObject.SetActive( GlobalVars.Instance.allBookUnlocked || ProgressionRecord.IsUnlocked ("perks") );
		}
		
		PopulateHeroSlots ();

		// not ideal we are doing this twice, but meh.
		section = CharacterPageSection.Equipment;
		// Ends up as SelectSection through the setter, which also takes focus and refreshes the
		// labels.
		state = CharacterPageState.SelectCharacter;
		
	}

	protected override void OnDestroy ()
	{
		DeregisterSingletonInstance (this);
		base.OnDestroy ();
	}
	
	// Update is called once per frame
	void Update () {

		// When focus has moved into the open panel without going through EnterSelectedSection, the
		// state catches up to InSection.
		if( state != CharacterPageState.InSection )
		{
			if( m_currentSection != null )
			{
				if( m_currentSection.uiContainer.ContainsCurrentFocus() )
				{
					state = CharacterPageState.InSection;
				}
			}
		}

#region must be dirty to update
		// Many change events within one frame lead to a single redraw.
		if(m_isDirty)
		{
			UpdateVisual ();
			m_isDirty = false;
		}
#endregion


	}

	#endregion
	
	#region Public Methods

	// This is necessitated due to the slots needing some GlobalVar data to be loaded before they can accurately populate their visuals
	public void InitLoads()
	{
		m_perks.InitLoads ();

	}

	public void TakeFocus()
	{
		// SelectCharacter is seen here only while m_state still holds its initial value.
		switch(state)
		{
		case CharacterPageState.SelectCharacter:
			m_characterButtonGroup.TakeFocus ();
			break;
		case CharacterPageState.SelectSection:
			// Focus goes to the first section button marked selected. If none is marked, focus
			// does not move.
			foreach (CharacterPageSectionButton sectionButton in sectionButtons)
			{
				if(sectionButton.button.selected)
				{
					sectionButton.button.TakeFocus();
					break;
				}
			}
			break;
		case CharacterPageState.InSection:
			// Falls back to the section buttons when no panel is open, or when the panel did not
			// accept focus. The assignment calls TakeFocus again with SelectSection.
			if(m_currentSection == null)
			{
				state = CharacterPageState.SelectSection;
				return;
			}
			m_currentSection.TakeFocus();
			if(!m_currentSection.uiContainer.ContainsCurrentFocus())
			{
				state = CharacterPageState.SelectSection;
				return;
			}
			break;
		}

	}

	public void PopulateBookLabels(UnityEngine.Events.UnityAction backCallback = null )
	{
		string backButtonText = "BookUI/Back";
		// Back reads as closing the book when joypad focus is hidden or focus is on the section
		// buttons, since OnBackPressed closes the book in those cases. Only inside a panel with
		// joypad focus does Back step back.
		if( !AirshipUIManager.Instance.IsJoypadFocusShown () || state == CharacterPageState.SelectSection )
			backButtonText = "BookUI/CloseBook";

		BigBookUI.Instance.ClearBookLabels ();
		BigBookUI.Instance.AddBookLabel (RewiredConsts.Action.Back, backButtonText, OnBackPressed );
		BigBookUI.Instance.AddBookLabel (2, "BookUI/Select",null );
		BigBookUI.Instance.AddBookLabel (RewiredConsts.Action.Prev_Hero, "BookUI/PrevCharacter", OnPrevHero );
		BigBookUI.Instance.AddBookLabel (RewiredConsts.Action.Next_Hero, "BookUI/NextCharacter", OnNextHero );

	}

	public bool visible
	{
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive (value);}
	}

	public void OnBackPressed()
	{
		// Without joypad focus there is no stepping back between states, and Back always closes
		// the book.
		if (!AirshipUIManager.Instance.IsJoypadFocusShown ())
		{
			BigBookUI.Instance.CloseBook ();
			return;
		}

		switch (state)
		{
		case CharacterPageState.InSection:
			// From inside a panel, Back returns to the section buttons.
			state = CharacterPageState.SelectSection;
			break;
		case CharacterPageState.SelectSection:
			BigBookUI.Instance.CloseBook ();
			break;
		case CharacterPageState.SelectCharacter:
			BigBookUI.Instance.CloseBook ();
			break;
		}
	}
	
	#endregion

	#region Private Methods
	private void OnCharacterSlotSelectedViaJoypad(CharacterPageHeroSlotUI heroSlot)
	{
		state = CharacterPageState.SelectSection;

	}

	public void OpenPageSection( CharacterPageSection newSection )
	{
		section = newSection;
	}

	private void EnterSelectedSection()
	{
		state = CharacterPageState.InSection;
	}

	public void OnPrevHero()
	{
		// If the selected hero is in no active slot, the search leaves 0, so stepping back wraps
		// around to the last slot.
		int slotPos = 0;
		for( int i = 0; i < activeHeroSlots.Count; i++ )
		{
			if( selectedHero == activeHeroSlots[i].heroStats )
			{
				slotPos = i;
				break;
			}
		}

		// Wraps around. With three active slots and the hero in slot 0, the index goes to -1 and
		// then to 2.
		slotPos--;
		if( slotPos < 0 )
			slotPos = activeHeroSlots.Count - 1;

		OnCharacterSlotSelected(activeHeroSlots[ slotPos ]);
		// Focus follows only when it is already in the hero row, so switching heroes from inside a
		// panel leaves focus in that panel.
		if( m_characterButtonGroup.ContainsCurrentFocus() )
			activeHeroSlots[ slotPos ].button.TakeFocus();
	}

	public void OnNextHero()
	{
		int slotPos = 0;
		for( int i = 0; i < activeHeroSlots.Count; i++ )
		{
			if( selectedHero == activeHeroSlots[i].heroStats )
			{
				slotPos = i;
				break;
			}
		}
		
		// With three active slots and the hero in slot 2, the index goes to 3 and wraps to 0.
		slotPos++;
		if( slotPos >= activeHeroSlots.Count )
			slotPos = 0;
		
		OnCharacterSlotSelected(activeHeroSlots[ slotPos ]);
		
		if( m_characterButtonGroup.ContainsCurrentFocus() )
			activeHeroSlots[ slotPos ].button.TakeFocus();
	}

	private void OnCharacterSlotSelected(CharacterPageHeroSlotUI heroSlot)
	{
		// The sound plays even when the slot's hero is already selected, although the setter then
		// changes nothing.
		heroSlot.button.sounds.PlayValueChangeSound ();

		selectedHero = heroSlot.heroStats;
	}

	private void MarkDirty()
	{
		m_isDirty = true;
	}

	private void UpdateVisual()
	{
		foreach( var slot in heroSlots )
		{
			// Every slot is flagged, empty ones included. Each slot redraws from its own dirty
			// flag.
			slot.isDirty = true;
		}
		
	}

	private void PopulateHeroSlots()
	{
		activeHeroSlots.Clear ();
		List<FighterStats> members = GameState.Instance.GetPartyHeroes ();
		// With four slots and two party heroes, slots 0 and 1 get those heroes and become active,
		// and slots 2 and 3 are cleared.
		for( int i = 0; i < heroSlots.Count; i++ )
		{
			CharacterPageHeroSlotUI currSlot = heroSlots[i];
			if(i < members.Count)
			{
				currSlot.heroStats = members[i];
				activeHeroSlots.Add( currSlot );
			}
			else
			{
				currSlot.heroStats = null;
			}
		}

		// Falls back to the first party hero when the game has no current fighter.
		selectedHero = ( GameState.Instance.currFighterStats == null ) ? members[0] : GameState.Instance.currFighterStats;
	}

	private CharacterPageHeroSlotUI GetSlotForHero(FighterStats hero)
	{
		return activeHeroSlots.Find( x=>x.heroStats.record.id == hero.record.id );
	}

	#endregion
}
