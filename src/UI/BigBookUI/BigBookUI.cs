using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TMPro;
using BC;

using Rewired;

/// <summary>
/// Tool overlay, opened in the world
/// </summary>
[AddComponentMenu("Airship/BookUI/BigBookUI")]
public class BigBookUI : UIBehaviourSingleton<BigBookUI>
{
	/// <summary>
	/// Root found on this object; it is enabled and disabled together with the canvas, and the Back
	/// input is bound to it in Awake.
	/// </summary>
	private AirshipUIRoot m_uiRoot;
	/// <summary>
	/// Set by Suppress and cleared at the end of every Update, so a suppression lasts only until
	/// the end of the next Update and must be renewed to persist.
	/// </summary>
	private bool m_suppressed = false;
    /// <summary>
    /// When true, the nav tabs are hidden and left/right page cycling is ignored; set for combat
    /// bestiary, station crafting and OpenFishing, and cleared whenever the book closes.
    /// </summary>
    private bool m_lockBookOnPage = false;

	public AirshipUIRoot GetUIRoot()
	{
		return m_uiRoot;
	}
	
    private List<BookLegend> bookLegends { get; set; } // legends that show next to each page closest to the circular locus
	private Animator bookStateAnimator { get; set; } // what animates all the different open states of the books
	/// <summary>
	/// Station effects, including inactive ones; SetStation switches each on or off by station type
	/// and tier.
	/// </summary>
	private List<CraftingStationEffectToggler> stationEffectToggles { get; set; }
    
	/// <summary>
	/// NoSelection is the default value of m_currentPage before the first SetCurrentPage, and in
	/// nextPage it means "no pending change"; Closed means the book is hidden.
	/// </summary>
	public enum Page
	{
		NoSelection,
		Closed,

		Character,
		Inventory,
		Crafting,
		Bestiary,
		Perks,
		Journal,
		Lore,
        Codex,
		Fishing,
		Unlocked
	}

	// the action id of a book legend (AddBookLabel) with no button art
	public static class InputFlags
	{
		/// <summary>
		/// Passed as actionId to AddBookLabel for a legend that shows no button art.
		/// </summary>
		public const int Invalid = -1;
	}
	
	/// <summary>
	/// Its FreezeScreen is called on every page change, with OnScreenFrozen as the callback that
	/// re-enables the canvas.
	/// </summary>
	private ScreenFreeze screenFreeze
	{
		get;
		set;
	}

    // station stuff
    private TextMeshProUGUI stationName { get; set; }
    private Image stationIcon { get; set; }
    private TextMeshProUGUI stationTierNumber { get; set; }
    private Image stationGradientBack { get; set; }
    private Image stationGradientFore { get; set; }
    private Canvas canvas { get; set; }

    // tab buttons!
    private AirshipButtonGroup navButtonsGroup { get; set; }
    private List<BigBookPageButton> navTabs { get; set; }

	private bool m_showingEquipmentForSlot;
	
	/// <summary>
	/// Number of legends filled since the last ClearBookLabels, and so the index of the legend the
	/// next AddBookLabel will use.
	/// </summary>
	private int m_visibleLegendCount;

	/// <summary>
	/// Static, so it is built by the first instance's Awake and shared by later ones.
	/// </summary>
	public static Dictionary<ItemRecord.Type, ResourceRef<Sprite>> GearTypeIcons { get; private set; }

	/// <summary>
	/// Pending page request, applied and reset to NoSelection at the end of Update; if several
	/// writes happen in one frame, the last one wins.
	/// </summary>
	public Page nextPage { get; set; }
	
	/// <summary> The current book page we have selected. </summary>
	public Page currentPage
	{
		get
		{
			return m_currentPage;
		}
	}
	private Page m_currentPage;
	private bool m_pendingBookStateStationMode;
	/// <summary>
	/// Applies a page: pause, freeze and sound run only when the page changes, but visibility,
	/// focus, tab selection and legends are redone even when the same page is set again.
	/// </summary>
	private void SetCurrentPage( Page value )
	{
		if( Singleton< GlobalVars >.Instance.debugSuppressBook )
		{
			value = Page.Closed;
		}
		
		if( value != m_currentPage )
		{
			// Game time is paused whenever the book is on any page other than Closed.
			Singleton< Slomo >.Instance.SetPaused( value != Page.Closed );
			this.screenFreeze.FreezeScreen( value != Page.Closed, this.OnScreenFrozen );

            // Traced: Closed to Inventory plays menu_open, Inventory to Closed plays menu_close,
            // Inventory to Crafting plays menu_switch; the change from NoSelection done in Awake
            // plays nothing.
            if (m_currentPage != Page.NoSelection) // ignore this the first time we init the book
            {
                if (value == Page.Closed && m_currentPage != Page.NoSelection) // ignore this if the book was already closed
                {
                    m_uiRoot.PlaySound("menu_close");
                }
                else if (m_currentPage == Page.Closed) // opening the book
                {
                    m_uiRoot.PlaySound("menu_open");
                }
                else // switching pages
                {
                    m_uiRoot.PlaySound("menu_switch");
                }
            }

            // Tabs are refreshed when the book opens from Closed, so pages unlocked while it was
            // shut get their tab.
            if( m_currentPage == Page.Closed)
            {
                UpdateNavTabs();
            }
        }
		
		m_currentPage = value;
		
		// SetStation only sets the pending flag; this consumes it, so any page change not preceded
		// by SetStation turns StationMode off again.
		this.bookStateAnimator.SetBool( "StationMode", this.m_pendingBookStateStationMode );
		this.m_pendingBookStateStationMode = false;
		
		// At most one page UI is visible; Closed, Perks, Unlocked and NoSelection show none.
		m_characterPageUI.visible = (this.m_currentPage == Page.Character);
        
		m_inventoryUI.visible = (this.m_currentPage == Page.Inventory);
        
		m_craftingUI.visible = (this.m_currentPage == Page.Crafting);
        
        m_bestiaryUI.visible = (this.m_currentPage == Page.Bestiary);

		m_journalUI.visible = (this.m_currentPage == Page.Journal);
		
		m_loreUI.visible = (this.m_currentPage == Page.Lore);
		
		m_codexUI.visible = (this.m_currentPage == Page.Codex);
		
		m_fishBookUI.visible = (this.m_currentPage == Page.Fishing);
		
        if ( this.m_currentPage != Page.Closed)
        {
            // Keeps the highlighted tab in step with the page; -1 means no tab is bound to this
            // page, and then selection is left as it was.
            int buttonToSelect = GetButtonIndexFromPage(m_currentPage);
            if (buttonToSelect != -1)
            {
                navButtonsGroup.SelectButtonByIndex(buttonToSelect);
            }
        }

		// Each page takes focus and fills the legends itself, with OnBackPressed as its back
		// callback.
		switch( this.m_currentPage )
		{
			case Page.Character:

                m_characterPageUI.TakeFocus();
                m_characterPageUI.PopulateBookLabels(OnBackPressed);
				break;

				case Page.Inventory:
				
				m_inventoryUI.TakeFocus();
                m_inventoryUI.PopulateBookLabels(OnBackPressed);
				break;

			case Page.Crafting:
                
				m_craftingUI.TakeFocus();
				m_craftingUI.PopulateBookLabels(OnBackPressed);
				break;

            case Page.Bestiary:
                
				m_bestiaryUI.TakeFocus();
				m_bestiaryUI.PopulateBookLabels(OnBackPressed);
				break;

			case Page.Journal:
				m_journalUI.TakeFocus();
				m_journalUI.PopulateBookLabels(OnBackPressed);
				break;

			case Page.Lore:
				m_loreUI.TakeFocus();
				m_loreUI.PopulateBookLabels(OnBackPressed);
				break;
            
			case Page.Codex:
				m_codexUI.TakeFocus();
				m_codexUI.PopulateBookLabels(OnBackPressed);
				break;
				
			case Page.Fishing:
				m_fishBookUI.TakeFocus();
				m_fishBookUI.PopulateBookLabels(OnBackPressed);
				break;
		}

        // Tabs are hidden while closed or while the book is locked on one page.
        navButtonsGroup.gameObject.SetActive(((!m_lockBookOnPage) && (this.m_currentPage != Page.Closed)));
				
        // Closing hides the canvas at once; opening shows it only once the screen-freeze callback
        // runs.
        if (this.m_currentPage == Page.Closed)
        {
            this.canvas.enabled = m_uiRoot.enabled = false;
        }
    }

	/// <summary>
	/// Re-reads the current page when the freeze completes, so the canvas stays off if the book was
	/// closed in the meantime.
	/// </summary>
	private void OnScreenFrozen()
	{
		this.canvas.enabled = m_uiRoot.enabled = (this.m_currentPage != Page.Closed);
    }
    
	public ContextMenuUI contextMenu { get; private set; }
	/// <summary>
	/// Rewired player, fetched in Start from the global player id.
	/// </summary>
	private Player playerInput { get; set; }
    
	/// <summary>
	/// Returns whether or not the book is open
	/// </summary>
	public bool isOpen
	{
		get
		{
			return (this.m_currentPage != Page.Closed);
		}
	}

	public InventoryUI inventoryUI
	{
		get { return m_inventoryUI; }
	}
	
	private InventoryUI m_inventoryUI;

	public CharacterPageUI characterPageUI
	{
		get { return m_characterPageUI; }
	}
	
	private CharacterPageUI m_characterPageUI;
	
	public BC.CraftingUI craftingUI
	{
		get { return m_craftingUI; }
	}

	private BC.CraftingUI m_craftingUI;

    public BC.BestiaryUI bestiaryUI
    {
        get { return m_bestiaryUI; }
    }

    private BC.BestiaryUI m_bestiaryUI;

	public BC.JournalUI journalUI
	{
		get { return m_journalUI; }
	}
	
	private BC.JournalUI m_journalUI;
	
	public BC.LoreUI loreUI
	{
		get { return m_loreUI; }
	}
	
	private BC.LoreUI m_loreUI;
	
	public BC.CodexUI codexUI
	{
		get { return m_codexUI; }
	}
	
	private BC.CodexUI m_codexUI;
	
	public BC.FishBookUI fishBookUI
	{
	    get { return m_fishBookUI; }
	}
	
	private BC.FishBookUI m_fishBookUI;
	
	protected override void Awake()
	{
		// Registers before the early-out check, so the singleton is registered even when the rest
		// of Awake is skipped.
		RegisterSingletonInstance( this );

		if( BattleChasersApplication.Instance.EarlyOutFromAwake( this.gameObject ) == true )
		{
			return;
		}
		
		base.Awake();
        
		if( GearTypeIcons == null )
		{
			// Each icon path is built from the type name, e.g. Weapon loads
			// "ui_icons|UI_Inventory_GearIcon_Weapon", and a reference is taken on every loaded
			// sprite.
			ItemRecord.Type[] recognizedTypes = { ItemRecord.Type.Weapon, ItemRecord.Type.Armor, ItemRecord.Type.Ring, ItemRecord.Type.Neck, ItemRecord.Type.Trinket, ItemRecord.Type.Rod, ItemRecord.Type.Lure	};
			GearTypeIcons = new Dictionary<ItemRecord.Type, ResourceRef<Sprite>>();
			
			foreach( ItemRecord.Type type in recognizedTypes )
			{
				string icon = "ui_icons|UI_Inventory_GearIcon_" + type;
				GearTypeIcons.Add( type, Singleton< ResourceSystem >.Instance.Load< Sprite >( icon ) );
				GearTypeIcons[ type ].AddRef();
			}
		}
		
		var craftingMan = Singleton< CraftingManager >.Instance;
		
        m_uiRoot = GetComponent<AirshipUIRoot>(); 
        canvas = GetComponent<Canvas>();
		bookStateAnimator = GetComponent< Animator >();
		this.screenFreeze = this.gameObject.FindChildByName( "ScreenFreeze", true ).GetComponent< ScreenFreeze >();
		
        navTabs = new List<BigBookPageButton>();

        GameObject tabGroupObj = this.gameObject.FindChildByName("NavTabGroup", true);
        navButtonsGroup = tabGroupObj.GetComponent<AirshipButtonGroup>();
		// navTabs keeps the group's child order, so an index from GetButtonIndexFromPage matches
		// SelectButtonByIndex.
		foreach( AirshipButton tabObj in navButtonsGroup.GetChildren() )
        {
			BigBookPageButton tabComp = tabObj.gameObject.GetComponent<BigBookPageButton>();
            navTabs.Add(tabComp);
        }
		
		// Page UIs start inactive; later showing and hiding goes through their visible property in
		// SetCurrentPage.
		var invUIGo = this.gameObject.FindChildByName( "InventoryUI", true );
		m_inventoryUI = invUIGo.GetComponent< InventoryUI >();
		m_inventoryUI.gameObject.SetActive( false );
		
		var charGui = this.gameObject.FindChildByName( "CharacterPageUI", true );
		m_characterPageUI = charGui.GetComponent< CharacterPageUI >();
		m_characterPageUI.gameObject.SetActive( false );
		
		var craftingGo = this.gameObject.FindChildByName( "CraftingUI", true );
        m_craftingUI = craftingGo.GetComponent< BC.CraftingUI >();
		m_craftingUI.gameObject.SetActive( false );
        
        var bestiaryGo = this.gameObject.FindChildByName( "BestiaryUI", true );
        m_bestiaryUI = bestiaryGo.GetComponent< BC.BestiaryUI >();
		m_bestiaryUI.gameObject.SetActive( false );
		
		var journalGo = this.gameObject.FindChildByName( "JournalUI", true );
		m_journalUI = journalGo.GetComponent< BC.JournalUI >();
		m_journalUI.gameObject.SetActive( false );
		
		var loreGo = this.gameObject.FindChildByName( "LoreUI", true );
		m_loreUI = loreGo.GetComponent< BC.LoreUI >();
		m_loreUI.gameObject.SetActive( false );
		
		var codexGo = this.gameObject.FindChildByName( "CodexUI", true );
		m_codexUI = codexGo.GetComponent< BC.CodexUI >();
		m_codexUI.gameObject.SetActive( false );
		
		var fishGo = this.gameObject.FindChildByName( "FishBookUI", true );
		m_fishBookUI = fishGo.GetComponent< BC.FishBookUI >();
		m_fishBookUI.gameObject.SetActive( false );
		
		var contextMenu = this.gameObject.FindChildByName( "ContextMenu", true );
        this.contextMenu = contextMenu.GetComponent< ContextMenuUI >();
        this.contextMenu.gameObject.SetActive( false );
		
        // Must come after the page fields are assigned, since it calls into the character,
        // crafting and journal pages.
        InitLoads();
		
		this.stationEffectToggles = new List<CraftingStationEffectToggler>();
		// The true argument includes inactive children, so effects that start hidden are still
		// collected.
		foreach( var stationEffect in GetComponentsInChildren<CraftingStationEffectToggler>( true ) )
		{
			this.stationEffectToggles.Add( stationEffect );
		}
		
		// Each station widget is assigned only if the child exists.
		GameObject go = this.gameObject.FindChildByName( "StationNameText", true );
		if( go != null )
		{
			this.stationName = go.GetComponent<TextMeshProUGUI>();
		}
		
        go = this.gameObject.FindChildByName( "CraftingStationImage", true );
		if( go != null )
		{
			this.stationIcon = go.GetComponent<Image>();
		}
		
        go = this.gameObject.FindChildByName( "StationTierNumber", true );
		if( go != null )
		{
			this.stationTierNumber = go.GetComponent<TextMeshProUGUI>();
		}
		
		go = this.gameObject.FindChildByName( "StationGradientFore", true );
		if( go != null )
		{
			this.stationGradientFore = go.GetComponent<UnityEngine.UI.Image>();
		}
		
        go = this.gameObject.FindChildByName( "StationGradientBack", true );
		if( go != null )
		{
			this.stationGradientBack = go.GetComponent<UnityEngine.UI.Image>();
		}

		this.bookLegends = new List<BookLegend>();
		// Legends are named BookLegend_1, BookLegend_2 and so on, and collected until the first
		// missing number; if BookLegend_3 is absent, BookLegend_4 and later are never found.
		int legendCount = 1;
		while(true)
		{
			go = this.gameObject.FindChildByName( "BookLegend_" + legendCount++, true );
			if( go == null )
			{
				break;
			}
			
			var legend = go.GetComponent<BookLegend>();
			this.bookLegends.Add( legend );
		}

        
        // do this once to hide all opening legends
		ClearBookLabels();

		// Moves from NoSelection to Closed: unpauses, unfreezes, plays no sound and disables
		// canvas and root.
		SetCurrentPage( Page.Closed );
        this.nextPage = Page.NoSelection;
		
		m_showingEquipmentForSlot = false;
        
        // The black tab acts as a close button: clicking it deselects it and requests Closed.
        var buttonGo = this.gameObject.FindChildByName("NavTab_Black_off", true);
        if(buttonGo != null)
        {
            var _aButton = buttonGo.GetComponent<AirshipButton>();
            _aButton.onSelectedClicked.AddListener(() => { _aButton.selected = false; this.nextPage = Page.Closed; });
        }

        // The Back action raises the closeBook event, which OnBackPressed handles.
        m_uiRoot.AddInputEvent((int)RewiredConsts.Action.Back, UIKeyState.Pressed, "closeBook");
        
        // Each listener registered here is deregistered with the same handler in OnDestroy.
        Singleton<SimpleEventSystem>.Instance.RegisterEventListener("closeBook", OnBackPressed);
        Singleton<SimpleEventSystem>.Instance.RegisterEventListener("cancelSelectGearForSlot", OnCancelSelectGearForSlot);
        Singleton<SimpleEventSystem>.Instance.RegisterEventListener("cancelShowGearForSlot", OnCancelShowGearForSlot);
        Singleton<SimpleEventSystem>.Instance.RegisterEventListener("leftFromInventoryPage", OnLeftFromInventoryPage);
        Singleton<SimpleEventSystem>.Instance.RegisterEventListener("rightFromCharacterPage", OnRightFromCharacterPage);
        Singleton<SimpleEventSystem>.Instance.RegisterEventListener("bookPageUnlocked", OnBookPageUnlocked);
    }
    
	protected override void OnDestroy()
	{
		DeregisterSingletonInstance( this );

		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("closeBook", OnBackPressed);
        Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("cancelSelectGearForSlot", OnCancelSelectGearForSlot);
        Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("cancelShowGearForSlot", OnCancelShowGearForSlot);
        Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("leftFromInventoryPage", OnLeftFromInventoryPage);
        Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("rightFromCharacterPage", OnRightFromCharacterPage);
        Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("bookPageUnlocked", OnBookPageUnlocked);

		base.OnDestroy();
	}

    protected override void Start()
    {
        base.Start();
        // Read in Start rather than Awake, so Update's input checks rely on Start having run.
        playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
	}

    /// <summary>
    /// Blocks opening when the book is already open, the world-map player has several interactions,
    /// or fishing is active in a dungeon; otherwise Book_Open requests the Character page if it is
    /// unlocked.
    /// </summary>
    private bool CheckForOpenBook()
	{
		if(this.isOpen == true ||
            (GameState.instanceCurrentGameMode == GameState.CurrentGameMode.WorldMap && BehaviourSingleton<WorldMapPlayer>.Exists && BehaviourSingleton<WorldMapPlayer>.Instance.hasMultipleInteracts) || 
            (GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Dungeon && FishingPlayer.current != null))
		{
			return false;
		}

		if (this.playerInput.GetButtonDown((int)RewiredConsts.Action.Book_Open) && this.IsPageUnlocked(Page.Character))
		{
			if (this.currentPage != Page.Character)
			{
				this.nextPage = Page.Character;
			}
			// Returns true even when Character is already the current page, which still stops the
			// rest of Update's check chain.
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// With toggle true, pressing a page's action on that same page closes the book; with toggle
	/// false, the press does nothing and returns false. Example: Journal open plus
	/// Toggle_Journal_UI gives Closed.
	/// </summary>
	private bool CheckForPage(int actionId, Page bookPage, bool toggle = true)
	{
		if(this.playerInput.GetButtonDown(actionId) && this.IsPageUnlocked(bookPage))
		{
			if(this.currentPage != bookPage)
			{
				this.nextPage = bookPage;
				return true;
			}
			else if(toggle)
			{
				this.nextPage = Page.Closed;
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// IsPageOpen also counts a pending nextPage, so a second press in the same frame closes
	/// instead of reopening; opening goes through OpenCrafting with no station, i.e. all known
	/// recipes and no lock.
	/// </summary>
	private bool CheckForCrafting(int actionId, Page bookPage)
	{
		if (this.playerInput.GetButtonDown(actionId)&& this.IsPageUnlocked(bookPage))
		{
			if (this.IsPageOpen(bookPage) == false)
			{
				this.OpenCrafting();
			}
			else
			{
				this.nextPage = Page.Closed;
			}
			
			return true;
		}

		return false;
	}
	
	public bool IsSuppressed()
	{
		// Also counts as suppressed while a screen fade is not fully clear or a loading screen is
		// shown.
		return this.m_suppressed || 
			(BehaviourSingleton<ScreenFade>.Exists && BehaviourSingleton<ScreenFade>.Instance.alpha != 0) || 
			(BehaviourSingleton<LoadingScreen>.Exists && BehaviourSingleton<LoadingScreen>.Instance.IsShown());
	}
	
	private void Update()
	{
        // With the party dead the book is forced closed, and input stays limited to the overlay
        // level until the close is applied at the end of this Update.
        if (!Singleton<GameState>.Instance.IsPartyAlive())
        {
            if (currentPage != Page.Closed)
            {
                nextPage = Page.Closed;
            }

            if (currentPage != Page.Closed)
			{
				Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, (int)MenuLevel.OverlayMenu);
			}
        }
        else
        {
            bool suppressed = IsSuppressed();

            // Left/right shoulder input cycles tabs by one, but only while the book is open, not
            // suppressed and not locked.
            if (currentPage != Page.Closed && !suppressed) // allow extra input to cycle through pages without leaving the book open
            {
                if (playerInput.GetButtonDown((int)RewiredConsts.Action.Toggle_Menu_Right) && !m_lockBookOnPage)
                {
                    navButtonsGroup.SelectButtonByDelta(1);
                }
                else if (playerInput.GetButtonDown((int)RewiredConsts.Action.Toggle_Menu_Left) && !m_lockBookOnPage)
                {
                    navButtonsGroup.SelectButtonByDelta(-1);
                }
            }

            // the rules for opening / closing the various books...
            if (GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Combat &&
                BehaviourSingleton<BattleManager>.Exists && BehaviourSingleton<BattleManager>.Instance.usingCustomCamera == false &&
                !suppressed)
            {
                // In combat with the normal camera, any of three actions opens only the bestiary,
                // never toggling it closed, at the in-combat entry and locked to that page.
                if (CheckForPage((int)RewiredConsts.Action.Book_Open, Page.Bestiary, false) ||
                    CheckForPage((int)RewiredConsts.Action.Switch_To_Inventory, Page.Bestiary, false) ||
                    CheckForPage((int)RewiredConsts.Action.Switch_To_Crafting, Page.Bestiary, false))
                {
                    if (currentPage != Page.Bestiary)
                    {
                        m_bestiaryUI.GoEntryInCombat();
                        m_lockBookOnPage = true;
                    }
                }    
            }
            else if (!suppressed)
            {
                // The else-if chain handles at most one action per frame, the first match in this
                // order; Switch_To_Inventory opens the Character page, and every match here
                // unlocks page cycling.
                if (CheckForOpenBook())
                {
                    m_lockBookOnPage = false;
                }
                else if (CheckForPage((int)RewiredConsts.Action.Switch_To_Inventory, Page.Character))
                {
                    m_lockBookOnPage = false;
                }
                else if (CheckForPage((int)RewiredConsts.Action.Toggle_Character_Info, Page.Character))
                {
                    m_lockBookOnPage = false;
                }
                else if (CheckForPage((int)RewiredConsts.Action.Toggle_Inventory_Info, Page.Inventory))
                {
                    m_lockBookOnPage = false;
                }
                else if (CheckForPage((int)RewiredConsts.Action.Toggle_Bestiary_UI, Page.Bestiary))
                {
                    m_bestiaryUI.GoBrowsing();
                    m_lockBookOnPage = false;
                }
                else if (CheckForPage((int)RewiredConsts.Action.Toggle_Fish_Book, Page.Fishing))
                {
                    m_lockBookOnPage = false;
                }
                else if (CheckForPage((int)RewiredConsts.Action.Toggle_Journal_UI, Page.Journal))
                {
                    m_lockBookOnPage = false;
                }
                else if (CheckForPage((int)RewiredConsts.Action.Toggle_Lore_UI, Page.Lore))
                {
                    m_lockBookOnPage = false;
                }
                else if (CheckForPage((int)RewiredConsts.Action.Toggle_Codex_UI, Page.Codex))
                {
                    m_lockBookOnPage = false;
                }
                else if (CheckForCrafting((int)RewiredConsts.Action.Toggle_Crafting_UI, Page.Crafting))
                {

                }
            }
            else if (isOpen)
            {
                // Suppression closes an open book instead of reading page input.
                CloseBook();
            }
            if (currentPage != Page.Closed)
            {
                // While the book is open, each frame limits input to the in-game-menu controller
                // scheme at the overlay level.
                Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.IGMController, (int)MenuLevel.OverlayMenu);
            }
        }
        
        // Applies the pending page; closing also clears the lock so the next opening starts
        // unlocked.
        if( nextPage != Page.NoSelection )
        {
			if( nextPage == Page.Closed )
			{
				m_lockBookOnPage = false;
			}

			SetCurrentPage( nextPage );
			nextPage = Page.NoSelection;
		}
		
		m_suppressed = false;
	}

	private void InitLoads()
    {
        m_characterPageUI.InitLoads();
        m_craftingUI.InitLoads();
        m_journalUI.InitLoads();
    }

    /// <summary>
    /// Each tab is shown only if its page is unlocked; called when the book opens and on the
    /// bookPageUnlocked event.
    /// </summary>
    private void UpdateNavTabs()
    {
        if (navTabs != null)
        {
            foreach (BigBookPageButton navTab in navTabs)
            {
                if (navTab != null)
                {
                    navTab.gameObject.SetActive( IsPageUnlocked( navTab.page ) );
                }
            }
        }
    }

    private int GetButtonIndexFromPage(Page page)
    {
        // Counts hidden tabs too, since navTabs holds every child of the group.
        for (int i = 0; i < navTabs.Count; ++i)
        {
            if (navTabs[i] != null && page == navTabs[i].page)
            {
                return i;
            }
        }

        return -1;
    }

	public bool IsPageUnlocked(Page page)
	{
		return ProgressionRecord.IsBookPageUnlocked( page );
	}
	
    public bool IsPageOpen(Page page)
	{
		// True for the current page and also for a page that is only pending in nextPage.
		return (m_currentPage == page) || (this.nextPage == page);
	}

    /// <summary>
    /// Closes the book and blocks page input until the end of the next Update.
    /// </summary>
    public void Suppress()
    {
        if (isOpen)
            CloseBook();

        m_suppressed = true;
    }
    
    public void SetStation(ECraftingStationType type, string name, int tier, Sprite icon, Color color)
    {
		// Station mode is applied to the animator on the next SetCurrentPage, i.e. when the
		// pending crafting page is shown.
		m_pendingBookStateStationMode = true;
		
        stationName.text = name;
        stationTierNumber.text = tier.ToString();
        stationIcon.sprite = icon;
        stationGradientBack.color = color;
        stationGradientFore.color = color;
        
		// All effects are turned off first, so effects from a previous station never stay on.
		foreach( var effectToggler in this.stationEffectToggles )
        {
            effectToggler.gameObject.SetActive( false );
        }

        foreach (var effectToggler in this.stationEffectToggles)
        {
			// An effect shows only when tier is strictly above its minimum: with a minimum of 1,
			// tier 2 shows it and tier 1 does not.
			if( tier > effectToggler.minStationLevelToShow && Singleton<GlobalVars>.Instance.enableStationUIEffects )
			{
				foreach( var typeToCheck in effectToggler.craftingStationTypes )
				{
					if( typeToCheck == type )
					{
						effectToggler.gameObject.SetActive( true );
						break;
					}
				}
			}
        }
    }

	public void OpenCrafting(ECraftingStationType stationType = ECraftingStationType.None, int level = 0, ReadOnlyCollection<CraftingRecipeInstance> recipes = null)
	{
		bool lockBook = false;

		// With no station, the given recipes or else every known recipe are shown, unlocked; with
		// a station, its recipes up to level are shown and the book is locked on the crafting
		// page.
		if ( stationType == ECraftingStationType.None )
		{
			if (recipes == null)
			{
				// default recipes are all that the player knows
				recipes = Singleton<CraftingManager>.Instance.GetAllKnownRecipes();
			}
		}
		else
		{
			lockBook = true;

			if (recipes == null)
			{
				recipes = Singleton<CraftingManager>.Instance.GetCraftingStationRecipes(stationType, 0, level);
			}

			Debug.Log("Opening crafting station " + stationType.ToString());

			// The header text, tier and type come from CraftingManager's currently open station,
			// while the icon and colour are looked up by stationType, falling back to no sprite
			// and white.
			SetStation(Singleton<CraftingManager>.Instance.currentCraftingStationOpen,
				Singleton<CraftingManager>.Instance.currentCraftingStationOpenName,
				Singleton<CraftingManager>.Instance.currentCraftingStationOpenLevel,
				CraftingManager.EnabledCraftingStationSprites.ContainsKey(stationType) ?
				CraftingManager.EnabledCraftingStationSprites[stationType]	: null,
				(CraftingManager.StationColors.ContainsKey(stationType)? CraftingManager.StationColors[stationType]: Color.white));
		}
		
		m_lockBookOnPage = lockBook;

		// Recipes are set at once, but the page itself opens on the next Update.
		this.craftingUI.SetRecipeList(recipes);
        this.nextPage = Page.Crafting;
    }
    
    public void OpenBestiary( bool duringCombat )
    {
	    // In combat the bestiary opens at the in-combat entry and is locked; otherwise it opens in
	    // browsing mode and the lock is left as it was.
	    if(duringCombat)
	    {
            m_bestiaryUI.GoEntryInCombat();
            m_lockBookOnPage = true;
            nextPage = Page.Bestiary;
        }
        else
        {
            m_bestiaryUI.GoBrowsing();
            nextPage = Page.Bestiary;
        }
    }

	public void OpenPerks(bool lockBook = true)
	{
    }

	public void OpenFishing(bool lockBook = true)
	{
		// Locks by default, so page cycling stays off unless false is passed.
		m_lockBookOnPage = lockBook;
		this.nextPage = Page.Fishing;
	}

	public void CloseBook()
    {
        // Does nothing if already closed, so no pending request is overwritten in that case.
        if (this.currentPage != Page.Closed)
        {
            this.nextPage = Page.Closed;
        }
    }
	
	private void OnCancelSelectGearForSlot(GenericContainer data)
	{
		// Leaves gear selection: inventory returns to browsing and the book goes back to the
		// Character page.
		m_showingEquipmentForSlot = false;
        
        m_inventoryUI.GoBrowsing();
		
		this.nextPage = Page.Character;
	}
	
	private void OnCancelShowGearForSlot(GenericContainer data)
	{
		// Like the selection cancel, but the book stays on its current page.
		m_showingEquipmentForSlot = false;
        
        m_inventoryUI.GoBrowsing();
    }

	/// <summary>
	/// Raised by the character page to step right to Inventory; the left event below steps back.
	/// </summary>
	private void OnRightFromCharacterPage( GenericContainer data )
	{
		this.nextPage = Page.Inventory;
	}
	
	private void OnLeftFromInventoryPage( GenericContainer data )
	{
		this.nextPage = Page.Character;
	}

	private void OnBookPageUnlocked(GenericContainer data)
	{
		// Refreshes tab visibility as soon as a page unlocks, even while the book is open.
		UpdateNavTabs();
    }
	
	private void OnBackPressed()
	{
        // Parameterless form is handed to pages as their legend back callback; the overload below
        // serves the event system.
        this.nextPage = Page.Closed;
    }
	
	private void OnBackPressed( GenericContainer data )
	{
		OnBackPressed();
	}

	/// <summary>
	/// Hides all book legends
	/// </summary>
	public void ClearBookLabels()
	{
		// Removes every listener added by AddBookLabel and hides art and label, then restarts
		// filling at the first legend.
		foreach (BookLegend legend in this.bookLegends)
		{
			legend.button.onSelected.RemoveAllListeners();
			legend.button.enabled = false;
			legend.art.gameObject.SetActive(false);
			legend.label.gameObject.SetActive(false);
		}

		m_visibleLegendCount = 0;
	}

	/// <summary>
	/// Adds a book legend/label
	/// </summary>
	/// <param name="actionId">The specific action to display object</param>
	/// <param name="locKey">The localization key</param>
    /// <param name="callback">callback to hook up</param>
    public void AddBookLabel(int actionId, string locKey, UnityEngine.Events.UnityAction callback = null, bool disable = false)
    {
		// Fills legends in order; calls beyond the number of legends are ignored. With a callback
		// the button is enabled and also deselects itself after each press; listeners accumulate
		// until ClearBookLabels.
		if (m_visibleLegendCount < this.bookLegends.Count)
        {			
			var legend = this.bookLegends[m_visibleLegendCount];

            if( callback != null )
            {
                legend.button.enabled = true;
                legend.button.onSelected.AddListener( callback );
				legend.button.onSelected.AddListener(delegate () { legend.button.selected = false; });
				legend.button.SetUIEnabled(!disable);
            }
            else
            {
                legend.button.enabled = false;
            }

			legend.art.gameObject.SetActive(true);            
			legend.label.gameObject.SetActive(true);

			// actionId picks the button art, and locKey is resolved through Localization for the
			// label text.
			legend.art.Set(actionId);
			legend.label.text = Singleton<Localization>.Instance.Get(locKey);
			legend.gameObject.SetActive(true);

			++m_visibleLegendCount;
		}
	}
}
