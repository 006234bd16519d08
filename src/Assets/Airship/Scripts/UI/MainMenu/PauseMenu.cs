/*
 * Pauses the game and shows a pause menu whose buttons depend on context: demo mode, a playing
 * cinematic, whether the main menu is up, and whether saving is allowed. ShowMenu(true) pauses the
 * platform session and time, picks the buttons, then freezes the screen. The content is revealed
 * only when the freeze callback OnScreenFrozen runs, and that callback applies
 * pendingRevealPauseState through the state setter, which switches between the main and options
 * windows. While the object is active, Update keeps time paused and limits input to the pause
 * menu's level. The Back input and the options window's back command both go through
 * OnBackOnPauseMenu, which either steps back to Main or closes the menu.
 */
using BC;
using BCDungeon;
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using Rewired;
using UnityEngine.UI;
using System.Linq;
using System;


public class PauseMenu : UIBehaviourSingleton<PauseMenu>
{
	// "global singleton" that hangs around between scene transistions
	private static Texture2D s_screenTexture = null;

	private AirshipUIRoot uiRoot { get; set; }

	[Header("Main Menu Buttons")]
	[SerializeField] AirshipButton m_quitGameButton = null;
	[SerializeField] AirshipButton m_quitToMenuButton = null;
	[SerializeField] AirshipButton m_exitDungeonButton = null;
	[SerializeField] AirshipButton m_goToTownButton = null;
	[SerializeField] AirshipButton m_skipCinematicButton = null;
	[SerializeField] AirshipButton m_optionsButton = null;
	[SerializeField] AirshipButton m_continueButton = null;
	[SerializeField] AirshipButton m_gameManualButton = null;

	[Header("Demo Buttons")]
	[SerializeField] AirshipButton m_restartDemoButton = null;
	[SerializeField] AirshipButton m_helpButton = null;
	[SerializeField] AirshipButton m_reportBugButton = null;

	[Header("Windows")]
	[SerializeField] AirshipUIContainer m_mainWindow = null;
	[SerializeField] OptionsMenu m_optionsWindow = null;

	// If you called !!ShowMenu(bool)!! we set this p_state initally to Main
	// Otherwise it is set manually to go into your desired state; default is anything other then Main
	public enum PauseMenuState { Main, Options };

	[Header("Other")]
	[SerializeField] CommandButtonBar m_commandBar = null;

	AirshipButtonGroup mainButtons { get; set; }
	GameObject content { get; set; }
	ScreenFreeze screenFreeze { get; set; }
	PauseMenuState pendingRevealPauseState { get; set; }
	/// <summary>
	/// Set only while openManualSequence waits for the manual scene; while it is set, Update keeps
	/// UI input suppressed.
	/// </summary>
	bool loadingManual { get; set; }

	// this variable store the last pause state before opening this menu
	private bool m_lastPausedState = false;

	// This variable contain the value of what should the back button do on pressing 
	private bool m_closeOnBackToMenu = false;

	// The pause menu state
	private PauseMenuState state
	{
		get
		{
			return m_state;
		}
		set
		{
			// Assigning state is what switches windows: one of the two windows is left active, and
			// that window gets its commands and focus. Assigning the same value again repeats all
			// of this work.
			m_state = value;
			m_mainWindow.gameObject.SetActive(state == PauseMenuState.Main);
			m_optionsWindow.gameObject.SetActive(state == PauseMenuState.Options);

			switch (state)
			{
			case PauseMenuState.Main:
				PopulateCommands(Toggle);
				mainButtons.TakeFocus();
				break;

			case PauseMenuState.Options:
				m_optionsWindow.Show();
				// Backing out of options goes through OnBackOnPauseMenu, the same path as the Back
				// input.
				m_optionsWindow.PopulateCommands(OnBackOnPauseMenu);
				m_optionsWindow.uiContainer.TakeFocus();
				break;
			}
		}
	}

	PauseMenuState m_state = PauseMenuState.Main;

	public void PopulateCommands(UnityAction backCallback)
	{
		m_commandBar.Clear();
	}

	public void Toggle()
	{
		// activeSelf is the menu's own shown flag (see IsShown), so this opens a hidden menu and
		// closes an open one.
		ShowMenu(!gameObject.activeSelf);
	}

	// no dungeon exiting if this is a tutorial dungeon
	public void ShowMenu(bool active, bool hideQuit = false)
	{
		// While a tutorial is shown, the call is ignored for both opening and closing, so none of
		// the steps below run.
		if (TutorialManager.Exists && TutorialManager.Instance.IsShown())
			return;
		
		gameObject.SetActive(active);

		// show the speech bubbles if not in the pause menu
		if (StoryPopupManager.Exists)
			StoryPopupManager.Instance.ShowBubbles(!active);

		if (active)
		{
			if (GameState.Instance.inGameSession)
				SybeNix.MutliplatformLib.PlatformManager.Instance.PlayerSessionPause();

			AkSoundEngine.PostEvent("pause", gameObject);
			// Opening through ShowMenu(true) means Back from a submenu returns to Main.
			// ShowMenu(PauseMenuState) sets this flag to true again after calling here.
			m_closeOnBackToMenu = false;

			// set the slomo
			if (BigBookUI.Exists)
			{
				BigBookUI.Instance.Suppress();
				// With the big book present, the remembered state is forced to false, so closing
				// the menu unpauses time even if time was paused before.
				m_lastPausedState = false;
			}
			else
			{
				// Remembered so that closing restores time to the paused state it had before the
				// menu opened. Update sets time to paused on every frame while the menu is open.
				m_lastPausedState = Slomo.Instance.paused;
			}

			// decide which buttons are visible
			bool isPlayingCinematic = MoviePlayer.isPlaying;
			bool showHelpButton = false;
			bool showReportBugButton = false;
			bool showExitButton = false;
			bool showTownButton = false;
			// The main-menu and options buttons are hidden whenever the main menu object is active
			// in the hierarchy.
			bool showMainMenuButton = !(MainMenu.Exists && MainMenu.Instance.gameObject.activeInHierarchy);
			bool showGameManualButton = !Singleton<GlobalVars>.Instance.debugHideGameManual;

			if (Singleton<GlobalVars>.Instance.demoMode)
			{
				// help button only shown in combat or dungeon
				showHelpButton = (HelpScreenBase<CombatHelpScreen>.Exists && GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Combat) ||
					(HelpScreenBase<DungeonHelpScreen>.Exists && GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Dungeon);

				// bug report button only in demo
				showReportBugButton = true;
			}

			bool showOptionsButton = !(MainMenu.Exists && MainMenu.Instance.gameObject.activeInHierarchy);

			// A playing cinematic hides every optional button. Only continue, quit (unless
			// hideQuit), the game manual button and skip-cinematic stay, and skip-cinematic is
			// shown only in this case.
			if (isPlayingCinematic)
			{
				showExitButton = false;
				showTownButton = false;
				showMainMenuButton = false;
				showReportBugButton = false;
				showOptionsButton = false;
				showHelpButton = false;
			}

			bool canSave = GameState.Instance.CanSave();

			if (!hideQuit )
			{
				// The label key switches between the save and no-save variants according to
				// CanSave. OnQuitGame autosaves under the same condition.
				m_quitGameButton.gameObject.FindChildByName("Text", true).GetComponent<TextUIHelper>().key = canSave ? "PauseMenu/QuitGameSave" :
					"PauseMenu/QuitGame";
			}

			if (showMainMenuButton)
			{
				m_quitToMenuButton.gameObject.FindChildByName("Text", true).GetComponent<TextUIHelper>().key = canSave ? "PauseMenu/MainMenuSave" :
					"PauseMenu/MainMenu";
			}

			// show/hide
			m_skipCinematicButton.gameObject.SetActive(isPlayingCinematic);
			m_exitDungeonButton.gameObject.SetActive(showExitButton);
			m_goToTownButton.gameObject.SetActive(showTownButton);
			m_optionsButton.gameObject.SetActive(showOptionsButton);
			m_quitToMenuButton.gameObject.SetActive(showMainMenuButton);
			m_quitGameButton.gameObject.SetActive(!hideQuit);
			m_restartDemoButton.gameObject.SetActive(false);
			m_helpButton.gameObject.SetActive(showHelpButton);
			m_reportBugButton.gameObject.SetActive(showReportBugButton);
			m_gameManualButton.gameObject.SetActive(showGameManualButton);

			// select main
			mainButtons.DeselectButtons();
			m_continueButton.TakeFocus();
			// Every open starts in Main. ShowMenu(PauseMenuState) overwrites this pending state
			// after this call returns. When a movie is playing, the screen is not frozen and
			// OnScreenFrozen runs at once.
			pendingRevealPauseState = PauseMenuState.Main;

			// only freeze the screen if no movie is present (won't work otherwise)
			if (!MoviePlayer.isPlaying)
				screenFreeze.FreezeScreen(true, OnScreenFrozen);
			else
				OnScreenFrozen();
		}
		else
		{
			// Closing undoes the opening steps: it resumes the platform session, restores time to
			// the saved paused state, hides the content and lifts the screen freeze.
			if (GameState.Instance.inGameSession)
				SybeNix.MutliplatformLib.PlatformManager.Instance.PlayerSessionResume();

			// unpause the slomo
			Slomo.Instance.SetPaused(m_lastPausedState);

			// Kill the content
			content.gameObject.SetActive(false);

			// hide screenFreeze
			screenFreeze.FreezeScreen(false);

			AkSoundEngine.PostEvent("unpause", gameObject);
		}
	}

	void OnScreenFrozen()
	{
		content.gameObject.SetActive(true);
		// Applies the state chosen before the freeze finished, which shows the matching window and
		// gives it focus.
		state = pendingRevealPauseState;
	}

	public void ShowMenu(PauseMenuState menu)
	{
		// If the menu is already open, the window switches at once. Otherwise the menu opens
		// first, and OnScreenFrozen later applies the requested state.
		if(IsShown())
		{
			state = menu;
		}
		else
		{
			ShowMenu(true);
			// These two lines must come after ShowMenu(true), which resets the pending state to
			// Main and the back flag to false. Setting the flag makes Back close the whole menu
			// instead of returning to Main.
			pendingRevealPauseState = menu;
			m_closeOnBackToMenu = true;
		}
	}

	public bool IsShown()
	{
		return gameObject.activeSelf;
	}

	protected override void Awake() {
		base.Awake();

		RegisterSingletonInstance(this);
	}

	protected override void OnDestroy() {
		DeregisterSingletonInstance(this);
		base.OnDestroy();
	}

	protected override void Start () {
		base.Start();
		// The child lookups below depend on the exact names "Buttons", "Content" and
		// "ScreenFreeze" in the hierarchy.
		uiRoot = GetComponent<AirshipUIRoot>();

		// grab components
		mainButtons = gameObject.FindChildByName("Buttons", true).GetComponent<AirshipButtonGroup>();
		content = gameObject.FindChildByName("Content", true);
		screenFreeze = gameObject.FindChildByName("ScreenFreeze", true).GetComponent<ScreenFreeze>();

		// add singleton
		mInstance = this;
		loadingManual = false;

		// main
		m_continueButton.onSelected.AddListener(OnContinue);
		// Each button gets its listener and is added to the group, so DeselectButtons and
		// TakeFocus on mainButtons cover it.
		mainButtons.AddToChildList(m_continueButton);
		m_quitGameButton.onSelected.AddListener(OnQuitGame);
		m_quitGameButton.gameObject.SetActive(false);
		mainButtons.AddToChildList(m_quitGameButton);
		m_quitToMenuButton.onSelected.AddListener(OnQuitToMainMenu);
		mainButtons.AddToChildList(m_quitToMenuButton);
		m_exitDungeonButton.onSelected.AddListener(OnExitDungeon);
		mainButtons.AddToChildList(m_exitDungeonButton);
		m_goToTownButton.onSelected.AddListener(OnGoToTown);
		mainButtons.AddToChildList(m_goToTownButton);
		m_skipCinematicButton.onSelected.AddListener(OnSkipCinematic);
		mainButtons.AddToChildList(m_skipCinematicButton);
		m_optionsButton.onSelected.AddListener(OnOptions);
		mainButtons.AddToChildList(m_optionsButton);
		m_restartDemoButton.onSelected.AddListener(OnQuitToMainMenu);
		mainButtons.AddToChildList(m_restartDemoButton);
		m_helpButton.onSelected.AddListener(OnShowHelp);
		mainButtons.AddToChildList(m_helpButton);
		m_reportBugButton.onSelected.AddListener(OnReportBug);
		mainButtons.AddToChildList(m_reportBugButton);
		m_gameManualButton.onSelected.AddListener(OnOpenManual);
		mainButtons.AddToChildList(m_gameManualButton);

		gameObject.FindChildByName("ToggleGodMode", true).GetComponent<UnityEngine.UI.Button>()
			.onClick.AddListener(OnToggleGodMode);
		gameObject.FindChildByName("ToggleAI", true).GetComponent<UnityEngine.UI.Button>()
			.onClick.AddListener(OnToggleAI);

		// set in correct state
		uiRoot.AddInputCallback( RewiredConsts.Action.Back, UIKeyState.Pressed, OnBackOnPauseMenu );

		// The menu is hidden only after all the wiring is done. Start runs only on an active
		// object, so deactivation has to come last.
		gameObject.SetActive(false);
		content.SetActive(false);
	}

	/// <summary>
	/// Unity calls Update only while the object is active, so this runs only while the menu is
	/// shown. On every frame it reapplies pause, big-book suppression and the input restriction,
	/// overriding any change made elsewhere.
	/// </summary>
	void Update()
	{
		// if user is in a state where the pause is suppressed
		if(AirshipUIManager.Instance.IsPauseSuppressed())
		{
			// If something suppresses pausing, the menu closes itself.
			ShowMenu(false);
			return;
		}

		// Suppress until manual is loaded.
		if(loadingManual)
		{
			AirshipUIManager.Instance.SuppressUIInput(1);
		}

		Slomo.Instance.SetPaused(true);
		BigBookUI.Instance.Suppress();

		// suppress all scheme, except mine.
		InputSchemeManager.Instance.SuppressAllSchemesExcept( InputSchemeType.Default, (int)MenuLevel.PauseMenu );
	}

	void OnExitDungeon()
	{
		ShowMenu(false);
		DungeonMaster.Instance.ExitToWorldMap(true);
	}

	void OnGoToTown()
	{
		ShowMenu(false);
		WorldMapPlayer.Instance.HearthToTown();
	}

	void OnSkipCinematic()
	{
		ShowMenu(false);
		MoviePlayer.Instance.Skip();
	}

	void OnShowHelp()
	{
		ShowMenu(false);

		// display appropriate help
		if (GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Combat)
		{
			HelpScreenBase<CombatHelpScreen>.current.Show(true);
		}
		else if (GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Dungeon)
		{
			HelpScreenBase<DungeonHelpScreen>.current.Show(true);
		}
	}

	void OnReportBug()
	{
		mainButtons.DeselectButtons();

		// get the build string
		string buildString = BattleChasersApplication.GetBuildString(false);

		// declare the where string
		string where = string.Empty;

		// Builds a short location tag for each game mode. For combat it lists the enemy IDs, each
		// followed by a comma, for example "combat - goblin,bat,".
		switch (GameState.instanceCurrentGameMode)
		{
		case GameState.CurrentGameMode.Combat:
			if(BattleManager.Exists)
			{
				string enemyList = string.Empty;
				foreach(string enemy  in BattleManager.Instance.GetCurrentFight().enemyFighterIDs)
				{
					enemyList += enemy +",";
				}
				where = string.Format("combat - {0}", enemyList);
			}
			else
			{
				where = "combat";
			}
			break;

		case GameState.CurrentGameMode.Dungeon:
			if (Singleton<DungeonDirector>.Exists && Singleton<DungeonDirector>.Instance.activeDungeon != null )
			{
				DungeonLayout.TileData currentTileData = DungeonMaster.Instance.GetDungeonLayout().GetTileAt(
					Singleton<DungeonDirector>.Instance.activeDungeon.currRoomLocation);
				where = string.Format("{0} - {1}", DungeonMaster.Instance.currentDungeon.dungeonId, currentTileData.roomName);
			}
			else
			{
				where = "dungeon";
			}
			break;

		case GameState.CurrentGameMode.MainMenu:
			where = "main menu";
			break;

		case GameState.CurrentGameMode.WorldMap:
			if (WorldMapPlayer.Exists)
			{
				where = "worldmap - " + WorldMapPlayer.Instance.currNode.name;
			}
			else
			{
				where = "worldmap";
			}
			break;

		default:
			where = "N/A";
			break;
		}

		// build report string
		string reportString = Singleton<GlobalVars>.Instance.reportBugURL;
		// The configured bug URL works as a template: its GAMELOCATION and CHANGELIST tokens are
		// replaced with the location and the build string. The menu stays open while the URL
		// opens.
		reportString = reportString.Replace("GAMELOCATION", where);
		reportString = reportString.Replace("CHANGELIST", buildString);

		// open URL
		Application.OpenURL(reportString);
	}

	void OnOpenManual()
	{
		// deselect button in main menu "options" for when we return
		m_gameManualButton.selected = false;

		// start coroutune
		StartCoroutine(openManualSequence());
	}

	IEnumerator openManualSequence()
	{
		// suppress inputs in current window
		loadingManual = true;
		// Input stays suppressed from the start of the load until the manual exists. Update also
		// suppresses UI input while loadingManual is true.
		InputSchemeManager.Instance.StartSuppressingSchemes(this, InputSchemeType.All);

		// load manual
		SceneLoadInfo info = new SceneLoadInfo("GameManualUI", "global");
		yield return info.LoadScene(UnityEngine.SceneManagement.LoadSceneMode.Additive);

		// wait for the manual to become active
		while(!GameManual.Exists)
		{
			// Polls once per frame until a GameManual instance exists.
			yield return null;
		}

		// restore input
		loadingManual = false;
		InputSchemeManager.Instance.EndSuppressAllSchemes();

		// wait for manual to destroy 
		while (GameManual.Exists)
		{
			// After input is handed back, the coroutine keeps waiting while the manual is open.
			// Once the manual is gone, it gives focus back to the main buttons.
			yield return null;
		}

		// restore this buttons focus
		mainButtons.TakeFocus();
	}

	void OnQuitToMainMenu()
	{
		ShowMenu(false);
		BattleChasersApplication.Instance.ReturnToMainMenu(true, false);
	}

	void OnQuitGame()
	{
		// Autosaves first when saving is allowed, which matches the "QuitGameSave" label chosen in
		// ShowMenu.
		if (GameState.Instance.CanSave())
			GameState.Instance.Autosave(false);

		mainButtons.DeselectButtons();
		Application.Quit();
	}

	void OnOptions()
	{
		mainButtons.DeselectButtons();
		// Through the state setter, this hides the main window and shows options.
		state = PauseMenuState.Options;
	}

	void OnContinue()
	{
		ShowMenu(false);
	}

	void OnToggleGodMode()
	{
		ShowMenu(false);
		BattleManager.Instance.ToggleGodMode();
	}

	void OnToggleAI()
	{
		ShowMenu(false);
		BattleManager.Instance.ToggleAI();
	}

	protected void OnBackOnPauseMenu()
	{
		// PauseMenuState.Main == OnContinue()
		if (m_closeOnBackToMenu)
		{
			// The menu was opened straight into a submenu, so Back closes everything.
			ShowMenu(false);
			return;
		}

		switch (state)
		{
			case PauseMenuState.Main:
				ShowMenu(false);
				break;

			case PauseMenuState.Options:
				// From options, Back returns to Main and puts focus on the Options button, so the
				// user lands where they left.
				state = PauseMenuState.Main;
				m_optionsButton.TakeFocus();
				break;
		}
	}
}
