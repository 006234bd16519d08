/*
 * A video options menu with selectors for display, resolution, fullscreen and vsync, plus a
 * title-safe editor. OnEnable copies the current settings into m_currentSettings and fills the
 * selectors. Any change sets pendingChanges, which rebuilds the command bar. ApplyChanges switches
 * to the selected settings at once and shows a 10-second yes/no countdown popup. Confirming copies
 * and saves the settings; cancelling switches back to m_currentSettings and refills the selectors.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine.EventSystems;

namespace BC
{
	public class VideoOptionsMenu : UIBehaviour
	{
		[SerializeField] private AirshipUISelector m_screenSelector	= null;
		[SerializeField] private AirshipUISelector m_resolutionSelector	= null;
		[SerializeField] private AirshipUISelector m_fullscreenSelector	= null;
		[SerializeField] private AirshipUISelector m_vsyncSelector	= null;
		[SerializeField] private AirshipButton m_titleSafeButton = null;
		[SerializeField] private TitleSafeSetter m_titleSafeSetter = null;

		[Header("Other")]
		[SerializeField] private CommandButtonBar m_commandBar = null;    // Populates and hooks up commands to the toolbar.

		/// <summary>
		/// This is the back action given to PopulateCommands. It is reused every time the command
		/// bar is rebuilt.
		/// </summary>
		private UnityAction m_backCallback;
		/// <summary>
		/// Holds the deduplicated resolutions in the same order as the selector's entries, so the
		/// selector's selectedIndex indexes straight into this list.
		/// </summary>
		private List<Resolution> m_resolutions = new List<Resolution>();
		private List<Display> m_displays = new List<Display>();
		/// <summary>
		/// The settings in effect and saved. They are the baseline that CancelChanges rolls back
		/// to.
		/// </summary>
		private VideoSettings m_currentSettings = null;
		private bool m_pendingChanges = false;

		AirshipUIContainer	m_uiContainer = null;

		static LocString screenLocStr { get; set; }
		static LocString resolutionLocStr { get; set; }

		public bool pendingChanges {
			get { return m_pendingChanges; }
			// Rebuilds the command bar only when the value actually changes. The Apply option gets
			// !pendingChanges as its last argument.
			private set {
				if (m_pendingChanges != value) {
					m_pendingChanges = value;
					PopulateCommands (m_backCallback);
				}
			}
		}

		/// <summary>
		/// Cleared while the not-applied popup from TryApplyChanges is open, and set again by
		/// CancelApply and OnEnable.
		/// </summary>
		public bool returnToOptions { get; private set; }

		public AirshipUIContainer uiContainer {
			get {
				// Fetched lazily on first use.
				if( m_uiContainer == null ) {
					m_uiContainer = GetComponent<AirshipUIContainer>();
				}

				return m_uiContainer;
			}
		}

		protected override void Awake ()
		{
			base.Awake ();

			// These are static, so they are created once and shared by every instance.
			if( screenLocStr == null ) {
				screenLocStr = new LocString("VideoOptions/screenName");
			}
			if( resolutionLocStr == null ) {
				resolutionLocStr = new LocString("VideoOptions/resolutionName");
			}
		}

		protected override void Start ()
		{
			base.Start ();

			SetListeners (m_screenSelector, OnScreenUpdate);
			SetListeners (m_resolutionSelector, OnResolutionUpdate);
			SetListeners (m_fullscreenSelector, OnFullscreenUpdate);
			SetListeners (m_vsyncSelector, OnVSyncUpdate);

			if (m_titleSafeButton != null) {	
				m_titleSafeButton.onSelected.AddListener (OnTitleSafeSelected);
			}
			if (m_titleSafeSetter != null) {
				m_titleSafeSetter.gameObject.SetActive (false);
			}

			// Index 0 means off and 1 means on. GetSelectedVideoSettings and PopulateVideoOptions
			// both rely on this mapping.
			List<object> offOnNames = new List<object>();
			offOnNames.Add ("Menus/Off");
			offOnNames.Add ("Menus/On");
			m_fullscreenSelector.Populate (offOnNames, 0);
			m_vsyncSelector.Populate (offOnNames, 0);

			uiContainer.AddInputCallback( RewiredConsts.Action.Special_Menu_Option, UIKeyState.Pressed, ApplyChanges );

			// OnEnable runs before Start and already filled the selectors. Populating the off/on
			// selectors above reset them to index 0, so the current values are applied again here.
			m_currentSettings.Clone (VideoSettings.GetCurrentSettings());
			PopulateVideoOptions( m_currentSettings );
		}

		protected override void OnEnable ()
		{
			base.OnEnable ();

			returnToOptions = true;

			// A fresh copy on every enable discards selector edits that were never applied.
			m_currentSettings = new VideoSettings ();
			m_currentSettings.Clone (VideoSettings.GetCurrentSettings ());
			PopulateVideoOptions (m_currentSettings);

			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("onFontsChanged", OnLanguageChanged);
		}

		protected override void OnDisable ()
		{
			base.OnDisable ();

			// If the menu is disabled while the title-safe editor is open, the editor is closed,
			// its listeners are removed and the command bar is rebuilt.
			if (m_titleSafeSetter.gameObject.activeSelf) {
				OnBackFromTitleSafe ();
			}

			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFontsChanged", OnLanguageChanged);
		}

		private void SetListeners(AirshipUIFocusableItem item, UnityAction callback) {
			item.onValueUpdateViaClick.AddListener (callback);
			item.onValueUpdateViaJoypad.AddListener (callback);
		}

		public void PopulateCommands(UnityAction backCallback) {
			m_backCallback = backCallback;
			m_commandBar.Clear ();
			m_commandBar.AddOption (RewiredConsts.Action.Back, "Menus/Back", m_backCallback, false);
			m_commandBar.AddOption (RewiredConsts.Action.Special_Menu_Option, "Menus/ApplyChanges", ApplyChanges, !pendingChanges);
		}

		private VideoSettings GetSelectedVideoSettings() {
			VideoSettings settings = new VideoSettings();
			settings.Clone (m_currentSettings);

			// The screen index is used directly as the display index. The title-safe value is
			// always read from GlobalVars, not from the selectors.
			Resolution selectedRes = m_resolutions [m_resolutionSelector.selectedIndex];
			settings.screenIndex = m_screenSelector.selectedIndex;
			settings.screenWidth = selectedRes.width;
			settings.screenHeight = selectedRes.height;
			settings.fullscreen = (m_fullscreenSelector.selectedIndex == 1);
			settings.vsyncEnabled = (m_vsyncSelector.selectedIndex == 1);
			settings.titleSafe = Singleton<GlobalVars>.Instance.titleSafeScale;

			return settings;
		}

		public void TryApplyChanges() {
			if (pendingChanges) {
				returnToOptions = false;
				// Yes runs ApplyChanges and No runs CancelApply. Without pending changes nothing
				// is shown.
				UIBehaviourSingleton<PopUpManager>.Instance.ShowYesNoPopup ("VideoOptions/notAppliedTitle", "VideoOptions/notAppliedBody", ApplyChanges, CancelApply, false);	
			}
		}

		private void CancelApply () {
			returnToOptions = true;
			// Only clears the pending flag; the selectors keep the values that were chosen.
			pendingChanges = false;
		}

		private void ApplyChanges() {
			if (pendingChanges) {
				// Switch settings, but prepare for a timed rollback if the user gets to a point where settings hose them.
				VideoSettings newSettings = GetSelectedVideoSettings();
				VideoSettings.SwitchToSettings(newSettings);

				// The switch has already happened. ConfirmChanges keeps it, and CancelChanges
				// restores m_currentSettings.
				UIBehaviourSingleton<PopUpManager>.Instance.ShowYesNoCountdownPopup ("VideoOptions/confirmChangesTitle", "VideoOptions/confirmChangesBody", 10.0f, ConfirmChanges, CancelChanges, false);
			}
		}

		private void ConfirmChanges() {
			// Reads the selectors again. They still hold what ApplyChanges switched to.
			VideoSettings newSettings = GetSelectedVideoSettings();
			m_currentSettings.Clone (newSettings);

			VideoSettings.SaveVideoSettings (m_currentSettings, OnSettingsSaved);

			pendingChanges = false;
			uiContainer.TakeFocus ();
		}

		private void OnSettingsSaved() {
		}

		private void CancelChanges() {
			// Rolls back to the saved baseline and resets the selectors to match.
			VideoSettings.SwitchToSettings( m_currentSettings );
			PopulateVideoOptions( m_currentSettings );

			pendingChanges = false;
			uiContainer.TakeFocus ();
		}

		public void PopulateVideoOptions(VideoSettings settings) {
			PopulateScreens(settings);
			PopulateResolutions (settings);
			m_fullscreenSelector.selectedIndex = settings.fullscreen ? 1 : 0;

			m_vsyncSelector.selectedIndex = settings.vsyncEnabled ? 1 : 0;

			// Title Safe
			if (m_titleSafeSetter) {
				m_titleSafeSetter.titleSafe = settings.titleSafe;
			}
		}

		private void PopulateScreens(VideoSettings settings) {
			m_displays.Clear();
			List<object> screenNames = new List<object> ();

			for (int i = 0; i < Display.displays.Length; ++i) {
				Display display = Display.displays [i];
				// Display names are 1-based: display 0 is formatted with 1.
				string screenNameTxt = screenLocStr.Format (i + 1);

				m_displays.Add (display);
				screenNames.Add (screenNameTxt);
			}

			// The entry at settings.screenIndex starts selected.
			m_screenSelector.Populate(screenNames, settings.screenIndex);
		}

		private void OnLanguageChanged(GenericContainer data) {
			PopulateScreens (m_currentSettings);
			PopulateResolutions (m_currentSettings);
		}

		private void PopulateResolutions(VideoSettings settings) {
			// Select the monitor we are supposed to use.
			PlayerPrefs.SetInt("UnitySelectMonitor", m_screenSelector.selectedIndex);

			int selectedResIndex = -1;

			// Populate resolutions
			m_resolutions.Clear();
			List<object> resNames = new List<object> ();

			int ind = 0;
			for (int i = 0; i < Screen.resolutions.Length; ++i) {
				Resolution res = Screen.resolutions [i];

				// This can return duplicate resolutions sometimes, so skip those.
				int resInd = m_resolutions.FindIndex (x => x.width == res.width && x.height == res.height);
				if (resInd == -1) {
					if (res.width == settings.screenWidth && res.height == settings.screenHeight) {
						// ind counts unique entries only, so this index matches the resolution's
						// position in m_resolutions and the selector.
						selectedResIndex = ind;
					}

					string resTxt = resolutionLocStr.Format (res.width, res.height);

					m_resolutions.Add (res);
					resNames.Add (resTxt);
					ind++;
				}
			}

			// It's possible (due to rolling back settings after a resize), the resolution is not in the
			// list of resolutions. If that's the case, just set to maximum.
			if (selectedResIndex == -1) {
				// With an empty list this stays at -1.
				selectedResIndex = m_resolutions.Count - 1;
			}

			m_resolutionSelector.Populate (resNames, selectedResIndex);

			// Select the monitor we are supposed to use again.
			PlayerPrefs.SetInt("UnitySelectMonitor", settings.screenIndex);
		}

		private void OnScreenUpdate() {
			// Changing display rebuilds the resolution list. The current resolution stays selected
			// if the new display offers it.
			PopulateResolutions (m_currentSettings);
			pendingChanges = true;
		}

		private void OnResolutionUpdate() {
			pendingChanges = true;
		}

		private void OnFullscreenUpdate() {
			pendingChanges = true;
		}

		private void OnVSyncUpdate() {
			pendingChanges = true;
		}

		private void OnTitleSafeSelected() {
			// The button is deselected at once; it only opens the editor.
			m_titleSafeButton.selected = false;

			if (m_titleSafeSetter != null) {
				// While the editor is open, the command bar holds the setter's back and confirm
				// actions.
				m_commandBar.Clear ();
				m_commandBar.AddOption(RewiredConsts.Action.Back, "Menus/Back", m_titleSafeSetter.OnCancel, false );
				m_commandBar.AddOption(RewiredConsts.Action.Select, "Menus/Confirm", m_titleSafeSetter.OnConfirm, false );
				// Both exit paths remove these listeners, so reopening the editor does not stack
				// them.
				m_titleSafeSetter.onCancelTitleSafe.AddListener( OnBackFromTitleSafe );
				m_titleSafeSetter.onConfirmTitleSafe.AddListener( OnConfirmNewTitleSafe );

				m_titleSafeSetter.gameObject.SetActive (true);
				m_titleSafeSetter.button.TakeFocus ();
				m_titleSafeSetter.Refresh ();
			}
		}

		private void OnBackFromTitleSafe() {
			m_titleSafeSetter.onCancelTitleSafe.RemoveListener( OnBackFromTitleSafe );
			m_titleSafeSetter.onConfirmTitleSafe.RemoveListener( OnConfirmNewTitleSafe );
			m_titleSafeSetter.gameObject.SetActive (false);
			m_titleSafeButton.TakeFocus ();

			PopulateCommands (m_backCallback);
		}

		private void OnConfirmNewTitleSafe() {
			m_titleSafeSetter.onCancelTitleSafe.RemoveListener( OnBackFromTitleSafe );
			m_titleSafeSetter.onConfirmTitleSafe.RemoveListener( OnConfirmNewTitleSafe );
			m_titleSafeSetter.gameObject.SetActive (false);
			m_titleSafeButton.TakeFocus ();

			// Confirming marks changes as pending. GetSelectedVideoSettings reads the new value
			// from GlobalVars.titleSafeScale.
			pendingChanges = true;
			PopulateCommands (m_backCallback);
		}
	}
}
