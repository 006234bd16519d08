/*
 * Runs the title screen and main menu as a state machine. The private `state` setter is where
 * screens change: it pushes the state to two animators, rebinds the Back input, refills the
 * command bar and moves focus. Awake wires named child buttons and demo buttons to handlers, and
 * the `_start` coroutine waits for combat, settings and fonts to load, fills the save slots, then
 * opens the start or game screen. Handlers for starting or loading a game set the
 * pending-destination fields, then launch `ExitSequence`, which plays the optional intro crawl and
 * movie, loads resources and enters a dungeon or a scene. `canInteract` gates most handlers and
 * suppresses UI input while it is false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BC;
using AssetBundles;
using UnityEngine.SceneManagement;
using Rewired;
using UnityEngine.UI;
using SybeNix.MutliplatformLib;


/// <summary>
/// Registered as the MainMenu singleton in Awake and deregistered in OnDestroy, so other code can
/// reach it through the singleton to call public members such as GoState, SelectSaveSlot or
/// OnCancelMapSelect.
/// </summary>
public class MainMenu : UIBehaviourSingleton<MainMenu> {
	#region global static

	private enum NewGameWindowState
	{
		Hidden,
		Shown,
		Hiding
	}

	/// <summary>
	/// Each value is cast to int and written to the "menustate" animator parameter, so the numbers
	/// themselves matter, not just the names.
	/// </summary>
	public enum MainMenuState
	{
		/// <summary>
		/// Used both as the starting value, so the first real assignment always differs and runs
		/// the setter, and as the "nothing remembered" marker for the before-Options and
		/// before-Extras fields.
		/// </summary>
		None = -1,

		StartScreen = 0,
		PatchNotes,
		Options,
		SaveLoad,
		GameScreen,
		DemoScreen,
		MapSelect,
		OptionsVideo,
		OptionsGraphics,
		OptionsAudio,
		OptionsControls,
		OptionsLanguage,
		Extras,
		ExtrasSubmitCode,
		Credits,
		ExtrasComic,
		OptionsGame,
		IntroCrawl,
		/// <summary>
		/// Loading, together with None and IntroCrawl, makes the UI root unfocusable in the state
		/// setter.
		/// </summary>
		Loading = 99
	}


	//show it once at first load of first MainMenu.
	private	static	bool	s_showPatchNotes = true;

	#endregion

	/// <summary>
	/// Seconds Select or Back must be held to skip the intro crawl; also how long the hold prompt
	/// stays visible after the last press.
	/// </summary>
	const float HOLD_TO_SKIP_TIME = 2f;

	[SerializeField] AirshipUIContainer m_startScreenContainer;
	[SerializeField] AirshipUIContainer m_gameScreenContainer;
	[SerializeField] AirshipUIContainer m_demoScreenContainer;
	[SerializeField] AirshipUIContainer m_savesContainer;
	[SerializeField] AirshipUIContainer m_extrasContainer;
	[SerializeField] TitleSafeSetter m_titleSafeSetter;
	[SerializeField] private CommandButtonBar m_commandButtonBar;
	[SerializeField] CrossPlatformUserInput m_userInputHandler;
	[SerializeField] private Animator m_holdToShowAnimator;
	[SerializeField] private AirshipUIControlArtToggle m_holdToShowIcon;
	[SerializeField] private Animator m_holdToShowProgress;
	private bool m_speedingUpCrawl = false;

	public static bool SkipSaveRefresh;

	[Header( "Menus" )]
	[SerializeField] OptionsMenu m_optionsMenu;


	/// <summary>
	/// Collects registered buttons, demo buttons and save-slot buttons so OnDestroy can strip their
	/// onSelected listeners.
	/// </summary>
	private List<AirshipButton> m_menuButtons = new List<AirshipButton>();

	/// <summary>
	/// Looks up the named child and returns its AirshipButton, or null if the child is missing, has
	/// no AirshipButton or is inactive. The button is copied into a local so that the parameterless
	/// UnityAction can pass it to the callback. A button given no callback is still recorded in
	/// m_menuButtons.
	/// </summary>
	private AirshipButton RegisterButton( string componentName, UnityEngine.Events.UnityAction<AirshipButton> callback = null )
	{
		GameObject obj = MyExtensionMethods.FindChildByName( gameObject, componentName, true );
		if( obj != null )
		{
			AirshipButton newBtn = obj.GetComponent<AirshipButton>();
			// A button that is inactive at this point is neither wired nor recorded, and the
			// caller receives null.
			if( newBtn != null && newBtn.gameObject.activeSelf )
			{
				if( callback != null )
				{
					BC.AirshipButton command = newBtn;
					UnityEngine.Events.UnityAction action = () => callback( command );
					newBtn.onSelected.AddListener( action );
				}

				m_menuButtons.Add( newBtn );

				return newBtn;
			}
		}

		return null;
	}

	/// <summary>
	/// Backing field for `state`; written only through the setter so the screen side effects always
	/// run.
	/// </summary>
	private MainMenuState m_state = MainMenuState.None; //value doesn't matter, set immediately in initialization
	private bool m_canMove = true;
	/// <summary>
	/// Screen to return to when Back leaves Extras; recorded only while it is still None.
	/// </summary>
	private MainMenuState m_beforeExtrasState = MainMenuState.None;
	/// <summary>
	/// Screen to return to when Back leaves Options; recorded only while None and reset to None by
	/// OnBackPressed, so nested option pages keep the first origin.
	/// </summary>
	private MainMenuState m_beforeOptionsState = MainMenuState.None;

	/// <summary>
	/// Text of the last rejected code, used by RetryCode to prefill the input box and then cleared.
	/// </summary>
	private string m_lastCode = string.Empty;

	/// <summary>
	/// Unscaled time of the last frame on which a skip button was held during the crawl; drives the
	/// hold prompt's visibility.
	/// </summary>
	protected float m_lastTimePressed = 0f;

	private NewGameWindowState m_newGameWindowState;
	private bool m_canInteract;
	private bool m_noMouseUsage;

	/// <summary>
	/// Static, so it is created once and reused by later instances of the menu.
	/// </summary>
	static LocString newGameNameLocStr { get; set; }

	/// <summary>
	/// Rewired player for the current player id, assigned in _start; GetSkipHeld reads button hold
	/// times from it.
	/// </summary>
	Rewired.Player playerInput { get; set; }

	
	Animator animator { get; set; }
	Animator bgAnimator { get; set; }
	/// <summary>
	/// Panel on the game screen that shows the currently loaded save.
	/// </summary>
	NewSaveSlotUI loadedSaveSlot { get; set; }

	CommandButtonBar commandBar { get; set; }

	//start screen
	AirshipButton startButton { get; set; }
	AirshipButton startDemoButton { get; set; }
	AirshipButton startHandsOnDemoButton { get; set; }
	AirshipButton startDungeonDemoButton { get; set; }
	AirshipButton startOptionsButton { get; set; }

	//game screen
	AirshipButton continueOptionsButton { get; set; }
	AirshipButton continueButton { get; set; }
	AirshipButton newGamePlusButton { get; set; }
	AirshipButton newLoadButton { get; set; }
	AirshipButton gameOptionsButton { get; set; }
	AirshipButton extrasButton { get; set; }
	AirshipButton mapSelectButton { get; set; }


	AirshipButton creditsButton { get; set; }

	XboxPlayerProfileUI xboxProfile { get; set; }

	Canvas canvas { get; set; }

	AirshipUIRoot uiRoot { get; set; }

	/// <summary>
	/// Filled in _start in the order SaveSlotGroup1, SaveSlotGroup2, …; list position i matches
	/// save index i.
	/// </summary>
	List<NewSaveSlotUI> saveSlots { get; set; }

	/// <summary>
	/// Its content is scrolled by Update during the crawl, and ExitSequence ends the crawl when its
	/// vertical scrollbar reaches 0.
	/// </summary>
	private NoDragScrollRect introCrawlScrollRect { get; set; }

	/// <summary>
	/// When non-empty, ExitSequence enters this dungeon template; otherwise it loads
	/// m_startSceneToLoad from m_startAssetBundleToLoad.
	/// </summary>
	private string m_startDungeon = null;
	private int m_startLoadDungeonStars = 0;
	/// <summary>
	/// The cast of -1 serves as a "not chosen" value until a handler picks a difficulty.
	/// </summary>
	private BCDungeon.DungeonDifficulty m_startLoadDungeonDifficulty = (BCDungeon.DungeonDifficulty)(-1);

	//for background loading
	private string m_startAssetBundleToLoad = null;
	private string m_startSceneToLoad = null;
	/// <summary>
	/// True only for a new game from an empty slot; cleared when the player holds skip long enough
	/// or when ExitSequence finishes the crawl.
	/// </summary>
	private bool m_playNewGameIntroCrawl = false;
	/// <summary>
	/// When true, ExitSequence plays the intro movie while the next scene or dungeon loads.
	/// </summary>
	private bool m_playNewGameMovie = false;
	/// <summary>
	/// Set by the languageChanged listener; CheckForFirstTimeIn waits on it during first-run setup.
	/// </summary>
	bool languageSet { get; set; }
	bool titleSafeSet { get; set; }
	bool playingCredits { get; set; }

	private float m_newGameWindowHideTime = 0f;

	/// <summary>
	/// Every DemoButton under this object, including inactive ones, gathered in Awake.
	/// </summary>
	private List<DemoButton> m_demoButtons;
	
	public bool onStartScreen
	{
		get { return m_state == MainMenuState.StartScreen; }
	}

	/// <summary>
	/// Assigning the current value does nothing, so setup only runs on a real change. The Back
	/// callback is removed and then re-added for every state except StartScreen.
	/// </summary>
	private MainMenuState state
	{
		get { return m_state; }
		set
		{
			if( state != value )
			{
				switch( value )
				{
					case MainMenuState.Options:
						// Only the first entry is recorded: GameScreen → Options → OptionsVideo →
						// Options keeps GameScreen, because the field is no longer None on the
						// second entry.
						if( m_beforeOptionsState == MainMenuState.None ) m_beforeOptionsState = m_state;
						break;
					case MainMenuState.Extras:
						if( m_beforeExtrasState == MainMenuState.None ) m_beforeExtrasState = m_state;
						break;
					default:
						break;
				}

				m_state = value;

				uiRoot.RemoveInputCallback( RewiredConsts.Action.Back, UIKeyState.Pressed, OnBackPressed );

				// For example, SaveLoad writes 3 and Loading writes 99.
				animator.SetInteger( "menustate", (int) m_state );
				bgAnimator.SetInteger( "menustate", (int) m_state );
				uiRoot.focusable = state != MainMenuState.Loading && state != MainMenuState.None && state != MainMenuState.IntroCrawl;

				// The map select UI is hidden on every other state.
				UIBehaviourSingleton<MapSelectUI>.Instance.Show( state == MainMenuState.MapSelect );

				xboxProfile.gameObject.SetActive( state == MainMenuState.SaveLoad || state == MainMenuState.GameScreen );
				if( state != MainMenuState.StartScreen ) uiRoot.AddInputCallback( RewiredConsts.Action.Back, UIKeyState.Pressed, OnBackPressed );
				// Cleared on every change; the cases below add back the options each screen needs.
				commandBar.Clear();
				switch( state )
				{
					case MainMenuState.StartScreen:
					{
						// debugShownDemoButtons is a comma list matched exactly against demo
						// object names. With "A,B", demos named A and B are shown and all others
						// hidden; an entry " B" with a space would not match B.
						string[] demos = Singleton<GlobalVars>.Instance.debugShownDemoButtons.Split( ',' );
						foreach( var demo in m_demoButtons )
						{
							bool show = false;
							foreach( string name in demos )
							{
								if( demo.name == name )
								{
									show = true;
									break;
								}
							}
							demo.gameObject.SetActive( show );
						}

						//like this purely for the sake of the editor
						if( startButton.gameObject.activeSelf == Singleton<GlobalVars>.Instance.debugHideStartGame )
							startButton.gameObject.SetActive( !Singleton<GlobalVars>.Instance.debugHideStartGame );

						// Each toggle calls SetActive only when the button's current active flag
						// equals the hide flag, meaning it is in the wrong state.
						if( startDemoButton.gameObject.activeSelf == Singleton<GlobalVars>.Instance.debugHideStartDemo )
							startDemoButton.gameObject.SetActive( !Singleton<GlobalVars>.Instance.debugHideStartDemo );

						if( startOptionsButton.gameObject.activeSelf == Singleton<GlobalVars>.Instance.debugHideStartOptions )
							startOptionsButton.gameObject.SetActive( !Singleton<GlobalVars>.Instance.debugHideStartOptions );

					}
					break;
					case MainMenuState.PatchNotes:
						break;
					case MainMenuState.Options:
						m_optionsMenu.Show();
						m_optionsMenu.PopulateCommands( OnBackPressed );
						m_optionsMenu.uiContainer.TakeFocus();
						break;
					case MainMenuState.GameScreen:
						// New Game Plus is offered only once the story is completed.
						newGamePlusButton.gameObject.SetActive( Singleton<GameState>.Instance.IsStoryCompleted() );
						commandBar.AddOption( RewiredConsts.Action.Back, "Menus/Back", OnBackPressed );
						break;
					case MainMenuState.SaveLoad:
						// Entering the save list unloads any loaded save, so backing out of the
						// game screen drops the loaded game.
						Singleton<GameState>.Instance.UnloadSave();
						commandBar.AddOption( RewiredConsts.Action.Back, "Menus/Back", OnBackPressed );
						commandBar.AddOption( RewiredConsts.Action.Special_Menu_Option, "SaveLoadUI/Delete", OnDeleteSelectedSlot );
						break;
					case MainMenuState.Extras:
						commandBar.AddOption( RewiredConsts.Action.Back, "Menus/Back", OnBackPressed );
						// The credits button appears only when debugShowCredits is set.
						creditsButton.gameObject.SetActive( Singleton<GlobalVars>.Instance.debugShowCredits );
						break;
					case MainMenuState.Credits:
						break;
					case MainMenuState.IntroCrawl:
						break;
					case MainMenuState.Loading:
						break;
					case MainMenuState.OptionsVideo:
					case MainMenuState.OptionsGraphics:
					case MainMenuState.OptionsAudio:
					case MainMenuState.OptionsControls:
					case MainMenuState.OptionsGame:
						break;
					case MainMenuState.OptionsLanguage:
						m_optionsMenu.languageMenu.Refresh();
						break;
					// Reached by None, DemoScreen, MapSelect, ExtrasSubmitCode and ExtrasComic,
					// which all get only a Back option.
					default:
						commandBar.AddOption( RewiredConsts.Action.Back, "Menus/Back", OnBackPressed );
						break;
				}
				TakeFocus();
			}
		}
	}
	
	/// <summary>
	/// Read by exitHelper after the movie ends; the scene branch of ExitSequence clears it before
	/// activating the scene.
	/// </summary>
	bool showLoadScreen { get; set; }
	/// <summary>
	/// False until _start completes, and canInteract reports false while it is false.
	/// </summary>
	bool isInit { get; set; }

	/// <summary>
	/// The download is started in _start and awaited later by showPatchNotes.
	/// </summary>
	private WWW m_patchNotes;

	/// <summary>
	/// Units per unscaled second the crawl content moves up; over the 14.5-second first phase this
	/// is 464 units.
	/// </summary>
	const float m_crawlSpeed = 32f;
	Vector2 m_crawlPosition = Vector2.zero;
	
	/// <summary>
	/// Singleton registration comes before the early-out check, so the instance is registered even
	/// when the rest of Awake is skipped.
	/// </summary>
	protected override void Awake()
	{
		UIBehaviourSingleton<MainMenu>.RegisterSingletonInstance( this );

		if( BattleChasersApplication.Instance.EarlyOutFromAwake( gameObject ) ) {
			return;
		}

		isInit = false;

		base.Awake();

		playingCredits = false;

		// Once cleared, the static flag stays false for the rest of the process; while true, it
		// takes the GlobalVars setting.
		if( s_showPatchNotes )
		{
			s_showPatchNotes = Singleton<GlobalVars>.Instance.showPatchNotes;
		}

		if( BehaviourSingleton<ScreenFade>.Exists )
		{
			//hack so the screen isn't unpleasantly bright as we load
			BehaviourSingleton<ScreenFade>.Instance.alpha = 1;
		}

		if( newGameNameLocStr == null )
		{
			newGameNameLocStr = new LocString( "NewGameWindow/NewGameDefaultName" );
		}

		animator = gameObject.GetComponent<Animator>();
		uiRoot = gameObject.GetComponent<AirshipUIRoot>();
		canvas = GetComponent<Canvas>();
		saveSlots = new List<NewSaveSlotUI>();
		xboxProfile = GetComponentInChildren<XboxPlayerProfileUI>();
		// These children must exist: FindChildByName results are used without a null check.
		bgAnimator = MyExtensionMethods.FindChildByName( gameObject, "MenuBG", true ).GetComponent<Animator>();
		commandBar = MyExtensionMethods.FindChildByName( gameObject, "CommandButtonBar", true ).GetComponent<CommandButtonBar>();
		introCrawlScrollRect = MyExtensionMethods.FindChildByName( gameObject, "IntroScrollView", true ).GetComponent<NoDragScrollRect>();

		m_demoButtons = new List<DemoButton>();
		// Passing true includes inactive demos, which the StartScreen state later shows or hides
		// by name.
		m_demoButtons.AddRange( gameObject.GetComponentsInChildren<DemoButton>( true ) );
		foreach( var demo in m_demoButtons )
		{
			AirshipButton button = demo.GetComponent<AirshipButton>();
			m_menuButtons.Add( button );

			// Each lambda uses the demo and button from its own iteration and does nothing unless
			// interaction is allowed.
			UnityEngine.Events.UnityAction call = () =>
			{
				if( canInteract )
				{
					// An optional config text asset is loaded from Resources and run through
					// GlobalVars before the demo save is loaded; a missing asset is logged and
					// skipped.
					if( !demo.config.Blank() )
					{
						var asset = Resources.Load<TextAsset>( demo.config );
						if( asset == null )
							Debug.LogErrorFormat( "Can't load config '{0}'", demo.config );
						else
							Singleton<GlobalVars>.Instance.RunTextAsset( asset );
					}

					// OnContinue starts ExitSequence, which runs only up to its first wait right
					// away. The fields assigned below are read after that wait, so they override
					// what OnContinue chose.
					Singleton<GameState>.Instance.LoadStreamingSave( demo.pathToDemoSave );
					Singleton<GameState>.Instance.SetFlag( "demoMode", 1 );
					OnContinue( button );
					m_playNewGameIntroCrawl = false;
					m_playNewGameMovie = demo.playIntroVideo;

					//reset these in case they were set during boot config above
					m_startSceneToLoad = null;
					m_startDungeon = null;


					// With a combat background, the demo loads that scene from the
					// combat_backgrounds bundle, sets the battle to return to MainMenu, and queues
					// one fight.
					if( !string.IsNullOrEmpty( demo.combatBackground ) )
					{
						//if this demo has a combat background to load, start that instead of its regular scene
						m_startSceneToLoad = demo.combatBackground;
						m_startAssetBundleToLoad = "combat_backgrounds";

						Singleton<BattleParams>.Instance.returnToSceneName = "MainMenu";

						FightParams fp = new FightParams();
						// Names and levels pair by position: fighters "a,b" with levels "3,5" give
						// a at level 3 and b at level 5.
						if( !string.IsNullOrEmpty( demo.combatEnemyFighters ) && !string.IsNullOrEmpty( demo.combatEnemyLevels ) )
						{
							string[] sNames = demo.combatEnemyFighters.Split( ',' );

							List<int> levelNums = new List<int>();
							foreach( string num in demo.combatEnemyLevels.Split( ',' ) )
							{
								levelNums.Add( int.Parse( num ) );
							}

							for( int s = 0; s < sNames.Length; s++ )
							{
								FighterRecord fr = FighterRecord.Find( sNames[s] );
								FighterStats fs = new FighterStats( fr, levelNums[s] );
								fp.AddFighter( fs );
							}
						}

						// Clear out battle parameters here in case one was set up by the game state's save
						// game recovery.
						Singleton<BattleParams>.Instance.fights.Clear();
						Singleton<BattleParams>.Instance.fights.Add( fp );
					}
					else if( !string.IsNullOrEmpty( demo.startDungeon ) )
					{
						m_startDungeon = demo.startDungeon;
					}

					// Stars and difficulty are copied for both branches, but only the dungeon path
					// uses them.
					m_startLoadDungeonStars = demo.startLoadDungeonStars;
					m_startLoadDungeonDifficulty = demo.startLoadDungeonDifficulty;
				}
			};
			button.onSelected.AddListener( call );
		}

		loadedSaveSlot = MyExtensionMethods.FindChildByName( gameObject, "LoadedGameSlot", true ).GetComponent<NewSaveSlotUI>();
		
		//start screen
		startButton = RegisterButton( "MenuEntry_Start", OnStartButtonPressed );
		startDemoButton = RegisterButton( "MenuEntry_Demo", OnStartDemoPressed );
		startOptionsButton = RegisterButton( "MenuEntry_TitleOptions", OnOptionsButton );
		// Registered without a handler, so these buttons are only recorded for listener cleanup.
		startHandsOnDemoButton = RegisterButton("MenuEntry_HandsOnDemo");
		startDungeonDemoButton = RegisterButton("MenuEntry_DungeonDemo");
		mapSelectButton = RegisterButton( "MenuEntry_MapSelect", OpenMapSelect );

		//game screen
		continueButton = RegisterButton( "MenuEntry_Continue", OnContinue );
		newGamePlusButton = RegisterButton( "MenuEntry_NewGamePlus", OnNewGamePlusPressed );
		newLoadButton = RegisterButton( "MenuEntry_NewLoad", OnNewLoadPressed );
		gameOptionsButton = RegisterButton( "MenuEntry_Options", OnOptionsButton );
		continueOptionsButton = RegisterButton( "MenuEntry_ContinueOptions", OnOptionsButton );
		extrasButton = RegisterButton( "MenuEntry_Extras", OnExtrasButton );
		
		//extras screen
		RegisterButton( "MenuEntry_Comic", OnComicButton );
		creditsButton = RegisterButton( "MenuEntry_Credits", OnCreditsButton );
		RegisterButton( "MenuEntry_EnterCode", OnEnterCodeButton );

		// A forced language hides the language option in the options menu.
		if( !Singleton<GlobalVars>.Instance.debugForceLanguage.Blank() )
		{
			m_optionsMenu.languageOptionsButton.gameObject.SetActive( false );
		}
	}


	//Start is always called after all Awake functions are called
	protected override void Start()
	{
		StartCoroutine( _start() );
	}

	/// <summary>
	/// Waits in order for the optional intro movie, combat init, player settings and fonts, and
	/// only then builds the slot list and picks the first screen. Input is re-enabled after the
	/// fade-in.
	/// </summary>
	private IEnumerator _start()
	{
		if (Singleton<GlobalVars>.Instance.playIntroMovieAtMainMenuStart )
		{
			// When configured, the intro movie plays to completion before anything else in the
			// menu starts.
			yield return StartCoroutine(BattleChasersApplication.Instance.LoadResourcesAndPlayIntroMovie());
		}

		CombatCommonManager.current.Init();
		
		while( !CombatCommonManager.current.isInit ) yield return null;
        
		AkSoundEngine.PostEvent("mus_mainmenu", gameObject);
		AkSoundEngine.PostEvent("amb_mainmenu", gameObject);
		Singleton<FighterCombatResourceManager>.Instance.ReleaseEverything( true );

		// The patch notes download runs alongside the rest of start-up and is not awaited here.
		if( s_showPatchNotes )
		{
			StartCoroutine( downloadPatchNotes() );
		}
		Singleton<GameState>.Instance.currentGameMode = GameState.CurrentGameMode.MainMenu;
		Singleton<BattleParams>.Instance.Reset();

		//Clear any shown notifications.
		BehaviourSingleton<global::Notification>.Instance.Clear();


		//Add fixed-slot saves to the slot-selection screen
		playerInput = ReInput.players.GetPlayer( Singleton<GlobalVars>.Instance.currentPlayerId );


		// Discovers slots by name until one is missing: with groups 1 to 3 present, indices 0, 1
		// and 2 are wired and the loop stops at SaveSlotGroup4.
		int count = 1;
		while(true)
		{
			GameObject slot = MyExtensionMethods.FindChildByName( gameObject, "SaveSlotGroup" + count, true );
			if( slot == null )
				break;

			// index is declared inside the loop, so each slot's callbacks keep their own value.
			int index = count - 1;
			NewSaveSlotUI ss = slot.GetComponent<NewSaveSlotUI>();

			ss.button.onFocused.AddListener( () => OnFocusSave( index ) );
			ss.button.onSelectedJoypad.AddListener( () => OnSelectSave( index ) );
			ss.button.onDoubleLeftClick.AddListener( () => OnSelectSave( index ) );
			ss.SetDeleteCallbacks( OnConfirmDelete, OnCancelDelete );

			saveSlots.Add( ss );
			m_menuButtons.Add( ss.button );
			count++;
		}

		m_savesContainer.AddInputCallback( RewiredConsts.Action.Special_Menu_Option, UIKeyState.Pressed, OnDeleteSelectedSlot );

		Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "onFontsChanged", OnFontsUpdated );

		// Keeps input suppressed while settings and fonts load.
		canInteract = false;
		
		while (!Singleton<BCPlayerSettings>.Instance.settingsLoaded)
		{
			yield return null;
		}

		LanguageSettings.SwitchToSettings( Singleton<BCPlayerSettings>.Instance.Language );

		while (!LocalizationFontManager.Instance.fontsLoaded)
		{
			yield return null;
		}

		// Now that the fonts have been reloaded, get the text buttons properly set.
		PopulateSaves(true);
		// A save that is already loaded, such as when returning from the game, sends the menu
		// straight to the game screen, showing the matching slot.
		if (Singleton<GameState>.Instance.IsSaveLoaded())
		{
			SaveFileRef[] saves = Singleton<GameState>.Instance.GetSaveFileRefs();
			for( int slot = 0; slot < saves.Length; ++slot )
			{
				if( Singleton<GameState>.Instance.IsSaveLoaded( saves[slot] ) )
				{
					loadedSaveSlot.Populate(slot, saves[slot]);
					break;
				}
			}

			// Call ReloadCurrentSave now that the dungeons and worlds have been loaded
			Singleton<GameState>.Instance.ReloadCurrentSave();

			state = MainMenuState.GameScreen;
		} else {
			state = MainMenuState.StartScreen;
		}

		// After a 0.8-second fade from black, input stays off for another second.
		if( BehaviourSingleton<ScreenFade>.Exists )
		{
			BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack( 0.8f, 0 );
			yield return new WaitForSeconds( 1 );
		}

		canInteract = true;
		
		Singleton<SimpleResourceProfiler>.Instance.SetStatus("Mainmenu Done");
		isInit = true;

		// Debug memory test: after 3 seconds, loads the first valid save and continues into the
		// game.
		if (Singleton<GlobalVars>.Instance.debugRunMemoryTest)
		{
			canInteract = false;
			yield return new WaitForSeconds(3f);
			canInteract = true;
			
			SaveFileRef[] saves = Singleton<GameState>.Instance.GetSaveFileRefs();
			for (int i = 0; i < saves.Length; ++i) {
				if (saves[i] != null && saves[i].valid) {
					Debug.LogFormat("DEBUG LOAD LOOP: Loading Save {0} at {1} seconds, beginning loop {2}", i + 1,
						Time.unscaledTime, BattleChasersApplication.Instance.debugLoadLoopCycleNum);
					LoadSlot(i);
					OnContinue (continueButton);
					yield break;
				}
			}
		}
	}

	/// <summary>
	/// A failed download is only logged here; showPatchNotes reports the error in a popup.
	/// </summary>
	IEnumerator downloadPatchNotes()
	{
		m_patchNotes = new WWW( "https://patchnotes.example/s/bcnw-update-notes-beta.txt" );
		yield return m_patchNotes;
		if( m_patchNotes.error != null )
		{
			Debug.LogFormat( "Error accessing build notes: {0}", m_patchNotes.error );
		}
	}

	/// <summary>
	/// Only six states have a container to focus; any other state leaves focus unchanged.
	/// </summary>
	public void TakeFocus()
	{
		switch( state )
		{
		case MainMenuState.StartScreen:
			m_startScreenContainer.TakeFocus();
			break;
		case MainMenuState.GameScreen:
			m_gameScreenContainer.TakeFocus();
			break;
		case MainMenuState.DemoScreen:
			m_demoScreenContainer.TakeFocus();
			break;
		case MainMenuState.SaveLoad:
			m_savesContainer.TakeFocus();
			break;
		case MainMenuState.Extras:
			m_extrasContainer.TakeFocus();
			break;
		case MainMenuState.Options:
			m_optionsMenu.uiContainer.TakeFocus();
			break;
		default:
			break;
		}
	}

	public void GoState( MainMenuState newState )
	{
		state = newState;
	}

	/// <summary>
	/// Reads true only after initialization and once enabled. Setting false suppresses UI input and
	/// other input schemes, and Update repeats that every frame while it stays false; setting true
	/// refocuses the current screen.
	/// </summary>
	public bool canInteract
	{
		get { return m_canInteract && isInit; }
		set
		{
			m_canInteract = value;
			if (!m_canInteract)
			{
				AirshipUIManager.Instance.SuppressUIInput(1);
				InputSchemeManager.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, 3);
			}
			else
			{
				TakeFocus();
			}
		}
	}

	/// <summary>
	/// Removes the font listener and every onSelected listener on recorded buttons, including those
	/// added by RegisterButton and the demo lambdas.
	/// </summary>
	override protected void OnDestroy()
	{
		UIBehaviourSingleton<MainMenu>.DeregisterSingletonInstance( this );

		base.OnDestroy();

		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFontsChanged", OnFontsUpdated);
		foreach( var btn in m_menuButtons )
		{
			btn.onSelected.RemoveAllListeners();
		}
	}

	/// <summary>
	/// Does nothing until the application finishes init. Afterwards it re-applies visibility and
	/// input suppression each frame and drives the intro crawl scroll and its hold-to-skip prompt.
	/// </summary>
	private void Update()
	{
		if( BattleChasersApplication.Instance.initComplete == false )
		{
			return;
		}

		mapSelectButton.gameObject.SetActive( Singleton<GlobalVars>.Instance.showMapSelect );

		// The pause menu is blocked while the title-safe setter is visible.
		if( m_titleSafeSetter.gameObject.activeInHierarchy )
		{
			Singleton<AirshipUIManager>.Instance.SuppressPauseMenu();
		}
		
		if( !canInteract )
		{
			AirshipUIManager.Instance.SuppressUIInput(1);
		}
		InputSchemeManager.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, 3);

		if (m_playNewGameIntroCrawl)
		{
			m_holdToShowAnimator.gameObject.SetActive( true );

			// Skipping is allowed on later runs, or always when the debug flag is set.
			bool canProceed = Singleton<GlobalVars>.Instance.debugDoNotForceWatchIntro || !BattleChasersApplication.firstTimeIn;

			if( canProceed )
			{
				float time;
				int action;
				GetSkipHeld( out time, out action );
				if( time > 0 )
				{
					m_lastTimePressed = Time.unscaledTime;

					if( m_holdToShowIcon.actionId != action )
					{
						m_holdToShowIcon.Set( action );
					}

					// Progress is the hold time over the limit: holding for 1 second plays the
					// fill at normalized time 0.5.
					m_holdToShowProgress.Play( "CircularFillAnimation", 0, time / HOLD_TO_SKIP_TIME );
					// Clearing the flag here is what ExitSequence watches to cut the crawl short.
					if( time >= HOLD_TO_SKIP_TIME )
					{
						m_playNewGameIntroCrawl = false;
						m_holdToShowProgress.Play( "CircularFillAnimation", 0, 0 );
					}
				}
				else
				{
					m_holdToShowProgress.Play( "CircularFillAnimation", 0, 0 );
				}
			}

			// Scrolling uses unscaled time but halts while Slomo is paused.
			if ( !Singleton<Slomo>.Instance.paused )
			{
				m_crawlPosition.y += Time.unscaledDeltaTime * m_crawlSpeed;
				introCrawlScrollRect.content.anchoredPosition = m_crawlPosition;
			}

			// The prompt stays shown while the last press is within the last 2 seconds.
			m_holdToShowAnimator.SetBool( "Show", m_lastTimePressed > Time.unscaledTime - HOLD_TO_SKIP_TIME );
		}
		else
		{
			m_holdToShowAnimator.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Select is checked before Back, so if both are held, Select's time and action 2 win. Returns
	/// zero time and action 0 when neither is held or the crawl is not playing.
	/// </summary>
	private void GetSkipHeld( out float time, out int action )
	{
		if ( !m_playNewGameIntroCrawl )
		{
			time = 0.0f;
			action = 0;
			return;
		}

		time = playerInput.GetButtonTimePressed( RewiredConsts.Action.Select );
		if( time > 0 )
		{
			action = 2;
			return;
		}

		time = playerInput.GetButtonTimePressed( RewiredConsts.Action.Back );
		if( time > 0 )
		{
			action = 3;
			return;
		}

		action = 0;
	}

	/// <summary>
	/// Clears the static flag so the notes show once per process, then waits for the download plus
	/// 0.8 seconds and blocks until the popup closes.
	/// </summary>
	private IEnumerator showPatchNotes()
	{
		state = MainMenuState.PatchNotes;
		s_showPatchNotes = false;

		yield return m_patchNotes;
		yield return new WaitForSeconds( 0.8f );

		if( m_patchNotes.error != null )
		{
			UIBehaviourSingleton<PopUpManager>.Instance.ShowScrollableOKPopup( "Menus/Error", m_patchNotes.error );
		}
		else
		{
			UIBehaviourSingleton<PopUpManager>.Instance.ShowScrollableOKPopup( "MainMenu/PatchNotesHeader", m_patchNotes.text );
		}
		
		while( UIBehaviourSingleton<PopUpManager>.Instance.IsShown() ) yield return null;
	}
	
	/// <summary>
	/// Turns input off before starting first-run checks, so repeated presses do not start the
	/// coroutine twice.
	/// </summary>
	void StartButtonAction_Default( AirshipButton btn )
	{
		canInteract = false;
		btn.selected = false;
		StartCoroutine( CheckForFirstTimeIn() );
	}

	void OnStartButtonPressed( AirshipButton btn )
	{
		if( !canInteract ) return;
        StartButtonAction_Default( btn );
    }

	/// <summary>
	/// Holds the Loading state, runs first-time settings setup when needed, and then goes to the
	/// last save or the save list. The timer starts at entry, so Loading lasts at least 3 seconds
	/// in total.
	/// </summary>
	IEnumerator CheckForFirstTimeIn()
	{
		state = MainMenuState.Loading;

		SimpleTimer timer = new SimpleTimer();

		while( !Singleton<BCPlayerSettings>.Instance.settingsLoaded )
		{
			yield return null;
		}

		// First-run setup: corrupt settings are reported and deleted, then the language picker is
		// shown unless a language is forced.
		if( Singleton<BCPlayerSettings>.Instance.needInitializeSettings )
		{
			languageSet = titleSafeSet = false;

			if( Singleton<BCPlayerSettings>.Instance.settingsCorrupted )
			{
				UIBehaviourSingleton<PopUpManager>.Instance.ShowOKPopup( "Error/SettingsCorrupted/header", "Error/SettingsCorrupted/body" );
				while( UIBehaviourSingleton<PopUpManager>.Instance.IsShown() ) yield return null;
				PlatformManager.Instance.DeleteSettings();

				Singleton<BCPlayerSettings>.Instance.settingsCorrupted = false;
			}

			// The language screen stays up until a languageChanged event arrives; the listener is
			// registered only for that wait.
			if( Singleton<GlobalVars>.Instance.debugForceLanguage.Blank() )
			{
				Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "languageChanged", OnLanguageSet );
				state = MainMenuState.OptionsLanguage;
				canInteract = true;
				m_optionsMenu.languageMenu.TakeFocus();
				while( !languageSet ) yield return null;
				Singleton<SimpleEventSystem>.Instance.DeregisterEventListener( "languageChanged", OnLanguageSet );
			}


			Singleton<BCPlayerSettings>.Instance.needInitializeSettings = false;
			state = MainMenuState.Loading;
		}

		// The wait covers the time since entry: if language selection took 10 seconds, no extra
		// wait happens; if settings were ready at once, this waits the full 3 seconds.
		while (timer.elapsedSeconds < 3.0)
			yield return null;

		canInteract = true;

		if( s_showPatchNotes )
		{
			yield return StartCoroutine( showPatchNotes() );
		}

		// m_autoLoadLastSaveFile starts true and is cleared by GoToLastSaveFile, so only the first
		// start press on this menu instance jumps to the last save.
		if(m_autoLoadLastSaveFile)
		{
			GoToLastSaveFile();
		}
		else
		{
			state = MainMenuState.SaveLoad;
		}
	}

	void OnLanguageSet( GenericContainer data )
	{
		languageSet = true;
	}

	/// <summary>
	/// Copies the setter's title-safe value into the current video settings, saves them, and hides
	/// the setter; TitleSafeSaved then sets titleSafeSet.
	/// </summary>
	void OnTitleSafeSet()
	{
		var settings = VideoSettings.GetCurrentSettings();
		settings.titleSafe = m_titleSafeSetter.titleSafe;
		VideoSettings.SaveVideoSettings( settings, TitleSafeSaved );
		m_titleSafeSetter.gameObject.SetActive( false );
	}

	void TitleSafeSaved()
	{
		titleSafeSet = true;
	}

	private bool m_autoLoadLastSaveFile = true;
	
	/// <summary>
	/// Picks the valid save with the greatest lastPlayed. Because the comparison is strict, ties
	/// keep the lower index: values 5, 9, 9 pick index 1. With no valid save, it falls back to the
	/// save list.
	/// </summary>
	void GoToLastSaveFile()
	{
		m_autoLoadLastSaveFile = false;

		SaveFileRef[] saves = Singleton<GameState>.Instance.GetSaveFileRefs();
		int lastSlot = -1;
		long time = -1;
		for( int i=0; i<saves.Length; ++i )
		{
			if( saves[i] != null && saves[i].valid && saves[i].lastPlayed > time ) {
				lastSlot = i;
				time = saves[i].lastPlayed;
			}
		}
		if( lastSlot >= 0 ) {
			LoadSlot( lastSlot );
		} else {
			state = MainMenuState.SaveLoad;
		}
	}

	void OnStartDemoPressed( AirshipButton btn  )
	{
		btn.selected = false;
		state = MainMenuState.DemoScreen;
	}

    void OnNewLoadPressed( AirshipButton btn )
    {
		btn.selected = false;
		state = MainMenuState.SaveLoad;
    }

    void OnOptionsButton( AirshipButton btn )
    {
		btn.selected = false;
		if (canInteract)
        	state = MainMenuState.Options;
    }

    void OnExtrasButton( AirshipButton btn )
    {
		btn.selected = false;
		if (canInteract)
			state = MainMenuState.Extras;
	}

	void OnComicButton( AirshipButton btn )
	{
		btn.selected = false;
	}

	/// <summary>
	/// Opens the text input with empty text; the result arrives in OnInputReturned.
	/// </summary>
	void OnEnterCodeButton( AirshipButton btn )
	{
		btn.selected = false;
		m_userInputHandler.GetUserInput( OnInputReturned, 19u, "" );
		m_lastCode = "";
	}

	private void RetryCode()
	{
		m_userInputHandler.GetUserInput( OnInputReturned, 19u, m_lastCode);
		m_lastCode = "";
	}

	/// <summary>
	/// Blank input is ignored. Otherwise the checksum of the text looks up a code record: a
	/// claimable record shows its reward popup and autosaves, an already claimed one shows an
	/// error, and an unknown code is kept so dismissing the error reopens input prefilled. Focus
	/// always returns to Extras.
	/// </summary>
	void OnInputReturned( string value )
	{
		if( !value.Blank() )
		{
			CodeRewardsRecord record = BaseRecord<CodeRewardsRecord>.FindByProperty( "checksum", CodeRewardsRecord.GetChecksum( value ) );
			if( record != null )
			{
				if( record.TryClaimRewards() )
				{
					UIBehaviourSingleton<PopUpManager>.Instance.ShowOKPopup( record.title.key, record.popUpBody.key );
					Singleton<GameState>.Instance.Autosave( false );
				}
				else
				{
					UIBehaviourSingleton<PopUpManager>.Instance.ShowOKPopup( "Errors/Error", "Errors/CodeAlreadyClaimed" );
				}
			}
			else
			{
				m_lastCode = value;
				UIBehaviourSingleton<PopUpManager>.Instance.ShowOKPopup( "Errors/Error", "Errors/CodeInvalid", RetryCode );
			}
		}

		m_extrasContainer.TakeFocus();
	}

	void OnCreditsButton( AirshipButton btn )
	{
		btn.selected = false;
		if( canInteract )
			StartCoroutine( PlayCredits() );
	}

	/// <summary>
	/// Turns input off, loads credits and waits until the credits object is gone, then fades in and
	/// returns to Extras.
	/// </summary>
	IEnumerator PlayCredits()
	{
		canInteract = false;
		state = MainMenuState.Credits;
		playingCredits = true;
		AirshipUIManager.Instance.SuppressUIInput(1);
		
		BattleChasersApplication.Instance.LoadCredits(false, true);
		while (BattleChasersApplication.Instance.loadingCredits)
		{
			yield return null;
		}
		
		// The credits background is turned off before waiting for Credits.current to become null.
		Credits.current.showBackground = false;
		while (Credits.current != null)
        {
            yield return null;
        }

		BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack( 2, 0 );

		playingCredits = false;
		state = MainMenuState.Extras;
        canInteract = true;
        
    }

	public void OpenMapSelect( AirshipButton btn )
	{
		btn.selected = false;
		state = MainMenuState.MapSelect;
	}

	public void OnCancelMapSelect()
	{
		OnBackPressed();
	}

	/// <summary>
	/// A nonzero newGame flag sends the player into the configured start dungeon at 1 star and
	/// Difficulty1; otherwise the WorldMap scene is loaded from the worldmap bundle. The crawl and
	/// movie are always off here.
	/// </summary>
	void OnContinue( AirshipButton btn )
	{
		btn.selected = false;
		if( canInteract )
		{
			AkSoundEngine.PostEvent("start_game", gameObject);

			if( Singleton<GameState>.Instance.GetFlag( "newGame" ) != 0 )
			{
				m_startSceneToLoad = null;
				m_startAssetBundleToLoad = null;
				m_startDungeon = Singleton<GlobalVars>.Instance.newGameStartDungeon;
				m_startLoadDungeonStars = 1;
				m_startLoadDungeonDifficulty = BCDungeon.DungeonDifficulty.Difficulty1;
				BCDungeon.DungeonMaster.Instance.worldMapSceneName = "WorldMap";
			}
			else
			{
				m_startDungeon = null;
				m_startSceneToLoad = "WorldMap";
				m_startAssetBundleToLoad = "worldmap";
			}

			m_playNewGameIntroCrawl = false;
			m_playNewGameMovie = false;
			BattleChasersApplication.Instance.StartCoroutine( ExitSequence() );
		}
	}

	void OnNewGamePlusPressed(AirshipButton btn)
	{
		btn.selected = false;
		if (canInteract)
		{
			UIBehaviourSingleton<PopUpManager>.Instance.ShowYesNoPopup("SaveLoadUI/NewGamePlusHeader", "SaveLoadUI/NewGamePlusBody", OnConfirmNewGamePlus, OnCancelNewGamePlus);
		}
	}

	/// <summary>
	/// Marks New Game Plus in the game state, then starts the new-game dungeon at Difficulty2
	/// rather than Difficulty1, without crawl or movie.
	/// </summary>
	void OnConfirmNewGamePlus()
	{
		Singleton<GameState>.Instance.SetNewGamePlus();

		m_startSceneToLoad = null;
		m_startAssetBundleToLoad = null;
		m_startDungeon = Singleton<GlobalVars>.Instance.newGameStartDungeon;
		m_startLoadDungeonStars = 1;
		m_startLoadDungeonDifficulty = BCDungeon.DungeonDifficulty.Difficulty2;

		m_playNewGameIntroCrawl = false;
		m_playNewGameMovie = false;
		BCDungeon.DungeonMaster.Instance.worldMapSceneName = "WorldMap";
		AkSoundEngine.PostEvent("start_game", gameObject);
		BattleChasersApplication.Instance.StartCoroutine(ExitSequence());
	}

	void OnCancelNewGamePlus()
	{
		TakeFocus();
	}

	/// <summary>
	/// The state setter writes 99 to both animators, so the background animator is then pointed at
	/// StartScreen by hand to play its return during the 3-second wait.
	/// </summary>
	IEnumerator ReturnToStartScreen()
	{
		state = MainMenuState.Loading;
		AkSoundEngine.PostEvent( "title_back", gameObject );
		bgAnimator.SetInteger( "menustate", (int)MainMenuState.StartScreen );
		yield return new WaitForSeconds(3);
		state = MainMenuState.StartScreen;
	}

	/// <summary>
	/// Back on an options page is handed to the options menu. Back on Extras first closes an open
	/// code entry before leaving, and the save list, patch notes and demo screen return to the
	/// title through ReturnToStartScreen.
	/// </summary>
	void OnBackPressed()
	{
		switch( state )
		{
		case MainMenuState.StartScreen:
			break;
		case MainMenuState.Options:
			// Restores the screen Options was opened from and clears the marker so the next entry
			// records afresh.
			state = m_beforeOptionsState;
			m_beforeOptionsState = MainMenuState.None;
			break;
		case MainMenuState.OptionsVideo:
		case MainMenuState.OptionsGraphics:
		case MainMenuState.OptionsAudio:
		case MainMenuState.OptionsControls:
		case MainMenuState.OptionsLanguage:
		case MainMenuState.OptionsGame:
			m_optionsMenu.OnBackPressed();
			break;
		case MainMenuState.GameScreen:
			state = MainMenuState.SaveLoad;
			break;
		case MainMenuState.MapSelect:
			state = MainMenuState.SaveLoad;
			break;
		case MainMenuState.Extras:
			if( m_userInputHandler.gameObject.activeSelf )
			{
				m_userInputHandler.Cancel();
			}
			else
			{
				state = m_beforeExtrasState;
			}
			break;
		case MainMenuState.PatchNotes:
		case MainMenuState.SaveLoad:
		case MainMenuState.DemoScreen:
			StartCoroutine( ReturnToStartScreen() );
			break;
		case MainMenuState.IntroCrawl:
			break;
		default:
			break;
		}
	}

	#region save/load
	
	/// <summary>
	/// Set by focusing or selecting a slot; delete and font refresh act on this index.
	/// </summary>
	private int m_selectedSaveIndex;

	/// <summary>
	/// Slot i receives save i but is labelled i + 1, so slot 0 is shown as number 1.
	/// </summary>
	public void PopulateSaves( bool forceReload = false )
	{
		SaveFileRef[] saves = Singleton<GameState>.Instance.GetSaveFileRefs( forceReload );

		for (int slotIdx = 0; slotIdx < saveSlots.Count; ++slotIdx)
		{
			saveSlots[slotIdx].Populate(slotIdx + 1, saves[slotIdx]);
		}
	}

	void OnFocusSave( int index )
	{
		m_selectedSaveIndex = index;
		
		saveSlots[index].button.selected = true;
	}

	/// <summary>
	/// A slot that is being deleted or is not loadable only plays a cancel sound, and the
	/// unloadable one also shows a corrupt-file popup; otherwise the slot starts a new game or
	/// loads.
	/// </summary>
	void OnSelectSave( int index )
	{
		if (canInteract)
		{
			if (saveSlots[index].isDeleting)
			{
				saveSlots[index].button.sounds.PlayCancelSound();
			}
			else if (!saveSlots[index].loadable)
			{
				saveSlots[index].button.sounds.PlayCancelSound();
				UIBehaviourSingleton<PopUpManager>.Instance.ShowOKPopup("SaveLoadUI/CorruptFileTitle", "SaveLoadUI/CorruptFileBody");
			}
			else
			{
				m_selectedSaveIndex = index;
				saveSlots[index].button.selected = false;

				SelectSaveSlot(m_selectedSaveIndex);
			}
		}
	}

	/// <summary>
	/// Input stays off until OnDeleteSaveCompleted reloads the slots.
	/// </summary>
	void ConfirmDeleteSave( int index )
	{
		canInteract = false;
		Singleton<GameState>.Instance.DeleteSave( index, OnDeleteSaveCompleted );
	}

	public void OnDeleteSaveCompleted()
	{
		PopulateSaves(true);
		canInteract = true;
    }

	/// <summary>
	/// Empty slots are ignored; the slot's delete flow reports back through OnConfirmDelete or
	/// OnCancelDelete, registered in _start.
	/// </summary>
	void OnDeleteSelectedSlot()
	{
		if( !saveSlots[m_selectedSaveIndex].empty )
		{
			saveSlots[m_selectedSaveIndex].TryDelete();
		}
	}

	void OnConfirmDelete()
	{
		ConfirmDeleteSave( m_selectedSaveIndex );
		m_savesContainer.TakeFocus();
	}

	void OnCancelDelete()
	{
		m_savesContainer.TakeFocus();
	}

	/// <summary>
	/// Repopulates the slots without forcing a reload so that text picks up the new fonts, and
	/// refreshes the loaded-save panel when a save is loaded.
	/// </summary>
	void OnFontsUpdated( GenericContainer data )
	{
		PopulateSaves(false);
		if (Singleton<GameState>.Instance.IsSaveLoaded())
		{
			loadedSaveSlot.Populate(m_selectedSaveIndex, Singleton<GameState>.Instance.GetSaveFileRefs()[m_selectedSaveIndex]);
		}
	}

	/// <summary>
	/// The only path that turns on both the crawl and the movie. The crawl starts from wherever the
	/// content currently sits.
	/// </summary>
	void StartNewGameAtSlot( int index )
    {
		state = MainMenuState.Loading;

		m_startSceneToLoad = null;
		m_startAssetBundleToLoad = null;
		m_startDungeon = Singleton<GlobalVars>.Instance.newGameStartDungeon;
		m_startLoadDungeonStars = 1;
		m_startLoadDungeonDifficulty = BCDungeon.DungeonDifficulty.Difficulty1;
		BCDungeon.DungeonMaster.Instance.worldMapSceneName = "WorldMap";

		m_crawlPosition = introCrawlScrollRect.content.anchoredPosition;
		m_playNewGameIntroCrawl = true;
		m_playNewGameMovie = true;
		AkSoundEngine.PostEvent("start_game", gameObject);

		Singleton<GameState>.Instance.StartNewGame( index );

		BattleChasersApplication.Instance.StartCoroutine( ExitSequence() );
	}

	/// <summary>
	/// A failed load falls back to the save list.
	/// </summary>
	void LoadSlot( int saveIndex )
	{
		if( Singleton<GameState>.Instance.LoadSaveAtIndex( saveIndex ) )
		{
			loadedSaveSlot.Populate(saveIndex, Singleton<GameState>.Instance.GetSaveFileRefs()[saveIndex]);
			state = MainMenuState.GameScreen;
		} else {
			state = MainMenuState.SaveLoad;
		}
	}

	/// <summary>
	/// A null save reference means an empty slot, which starts a new game there.
	/// </summary>
	public void SelectSaveSlot( int saveIndex )
	{
		if( Singleton<GameState>.Instance.GetSaveFileRefs()[saveIndex] == null )
		{
			StartNewGameAtSlot( saveIndex );
		}
		else
		{
			LoadSlot( saveIndex );
		}
	}

	public void CancelLoad()
	{
		state = MainMenuState.StartScreen;
	}

	#endregion

	/// <summary>
	/// Started on the application object rather than this component. It optionally plays the crawl,
	/// fades out, deactivates every root object not named MainMenu, optionally starts the movie,
	/// loads resources, and then enters the start dungeon or loads the start scene.
	/// </summary>
	private IEnumerator ExitSequence()
	{
		canInteract = false;

		if (Singleton<GameState>.Instance.hasSaveGame)
            PlatformManager.Instance.PlayerSessionStart();

		bool loadedResourcesDuringIntroCrawl = false;
		if( m_playNewGameIntroCrawl )
		{
			state = MainMenuState.IntroCrawl;

			float startTime = Time.time;
			// First phase: wait up to 14.5 scaled seconds, or until the player skips.
			while ( m_playNewGameIntroCrawl && !Slomo.HasTimePassedScaled( startTime, 14.5f ) )
			{
				yield return null;
			}
			// The voice-over event is named after the audio language and posted only if the crawl
			// was not skipped.
			if( m_playNewGameIntroCrawl  )
			{
				string langStr = "opening_crawl_" + Singleton<Localization>.Instance.GetAudioLanguage().ToString();
				AkSoundEngine.PostEvent(langStr, gameObject);
			}

			//Start background loading
			FighterRecord.Find( "calibretto" ).AddRefResources();
			FighterRecord.Find( "slime" ).AddRefResources();
			ResourceSystem.Instance.RequestLoads();
			loadedResourcesDuringIntroCrawl = true;

			// Second phase: wait until the scrollbar reaches 0 or the player skips.
			while( m_playNewGameIntroCrawl && introCrawlScrollRect.verticalScrollbar.value > 0 )
			{
				yield return null;
			}
			if (m_playNewGameIntroCrawl)
			{
				m_playNewGameIntroCrawl = false;
			}
		}

		state = MainMenuState.Loading;

		AkSoundEngine.PostEvent("stop_vo", gameObject);
		AkSoundEngine.PostEvent("stop_all", gameObject);
		// Waits exactly as long as the fade to black.
		BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(1.5f);
		yield return new WaitForSeconds(1.5f);

		Scene scene = SceneManager.GetActiveScene();
		GameObject[] gos = scene.GetRootGameObjects();
		foreach (GameObject go in gos)
		{
			go.SetActive(go.name == "MainMenu");
		}

		yield return new WaitForSeconds(1.0f);

		// After 3 more seconds, the screen is unfaded instantly so the movie is visible. It can be
		// skipped under the same rule as the crawl.
		if( m_playNewGameMovie )
		{
			yield return new WaitForSeconds( 3.0f );
			BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(0.0f, 0.0f);

			// Play the intro movie over while loading up the next scene -- only on the new game, or demo
			bool skippable = !BattleChasersApplication.firstTimeIn || Singleton<GlobalVars>.Instance.debugDoNotForceWatchIntro;
			BehaviourSingleton<MoviePlayer>.Instance.PlayMovie("Video/MG01.mp4", false, "MG01", false, skippable );
			m_playNewGameMovie = false;
		}
		else
		{
			BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(0.0f, 0.0f);
		}
		
		// showLoadScreen is set before exitHelper starts so the loading screen appears once the
		// movie ends.
		showLoadScreen = true;
		StartCoroutine( exitHelper() );

		canvas.enabled = false;
		uiRoot.focusable = false;
		canInteract = true;

		BehaviourSingleton<LoadingScreen>.Instance.SetResourceLoadStatus(0);

		yield return null; // allow other scripts to do things

		// Resource loads are requested here only if the crawl did not already request them.
		if(!loadedResourcesDuringIntroCrawl )
		{
			ResourceSystem.Instance.RequestLoads();
		}

		// Resource progress fills only the first half of the bar: 60% complete shows 0.3.
		while (ResourceSystem.Instance.isLoading)
		{
			float percent = ResourceSystem.Instance.percentComplete / 100.0f;
			BehaviourSingleton<LoadingScreen>.Instance.SetResourceLoadStatus(percent * 0.5f); // Reserve more of the progress bar for dungeons vs. scene preload.
			yield return null;
		}

		if( !string.IsNullOrEmpty( m_startDungeon ) )
		{
			BehaviourSingleton<LoadingScreen>.Instance.SetStatus("Loading " + "dn_templates", 5);
			var templateAsset = AssetBundleManager.LoadAssetAsync("dn_templates", m_startDungeon, typeof(GameObject) );
			while (!templateAsset.IsDone())
			{
				yield return null;
			}
			GameObject dungeonPrefab = templateAsset.GetAsset<GameObject>();
			if( dungeonPrefab != null )
			{
				Dungeon dungeon = dungeonPrefab.GetComponent<Dungeon>();
				if( dungeon != null )
				{
					//wait for movie
					while( BehaviourSingleton<MoviePlayer>.Instance.IsPlaying() )
						yield return null;

					// The dungeon is entered only after the movie stops, and the coroutine then
					// waits for the transition to finish.
					BehaviourSingleton<StartDungeonTransition>.Instance.EnterDungeon(dungeon, m_startLoadDungeonStars, m_startLoadDungeonDifficulty, true );
					while( BehaviourSingleton<StartDungeonTransition>.Instance.isEnteringDungeon )
					{
						yield return null;
					}

					if( loadedResourcesDuringIntroCrawl )
					{
						FighterRecord.Find( "calibretto" ).ReleaseResources();
						FighterRecord.Find( "slime" ).ReleaseResources();
					}
				}
				else
				{
					Debug.Log(string.Format("Asset {0} does not contain a dungeon component", m_startDungeon), gameObject);
				}
			}
			else
			{
				Debug.Log(string.Format("Could not find dungeon prefab {0}", m_startDungeon), gameObject);
			}
		}
		else
		{
			// Scene path: the scene is loaded from the chosen bundle, but activation is held off
			// while the movie plays and released once it stops.
			BehaviourSingleton<LoadingScreen>.Instance.SetStatus(m_startSceneToLoad, 5);

			yield return null; // allow loading screen to display

			SceneLoadInfo sceneLoadInfo = new SceneLoadInfo(m_startSceneToLoad, m_startAssetBundleToLoad);
			StartCoroutine(sceneLoadInfo.LoadScene());
			// Waits until the scene load reports it has started before its asyncOperation is
			// touched.
			while (!sceneLoadInfo.isLoading)
			{
				yield return null;
			}

			if( BehaviourSingleton<MoviePlayer>.Instance.IsPlaying() )
			{
				sceneLoadInfo.asyncOperation.allowSceneActivation = false;
			}

			while( BehaviourSingleton<MoviePlayer>.Instance.IsPlaying() )
			{
				yield return null;
			}

			showLoadScreen = false;
			sceneLoadInfo.asyncOperation.allowSceneActivation = true;
		}
	}

	/// <summary>
	/// Clears the movie player once playback ends, then shows the loading screen if ExitSequence
	/// still wants it.
	/// </summary>
	private IEnumerator exitHelper()
	{
		while (BehaviourSingleton<MoviePlayer>.Instance.IsPlaying())
		{
			yield return null;
		}

		BehaviourSingleton<MoviePlayer>.Instance.Clear();

		if( showLoadScreen )
		{
			BehaviourSingleton<LoadingScreen>.Instance.Show( true );
		}
	}
}
