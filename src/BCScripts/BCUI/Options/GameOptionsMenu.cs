/*
 * Lets the player switch tutorials, subtitles, HUD and alternate portrait frames on or off, and
 * saves the result. OnEnable takes a snapshot of the current GameSettings. Each tutorials,
 * subtitles or HUD change switches the live settings to what the selectors show and marks changes
 * pending. Pending settings are saved when Back is pressed or the menu is disabled. The
 * alternate-frames option skips GameSettings and writes a GameState flag and a global value at
 * once. OnBack invokes the callback stored by PopulateCommands, so a caller must call
 * PopulateCommands before Back can be handled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace BC
{
    public class GameOptionsMenu : UIBehaviour
    {
        [SerializeField]
        private AirshipUISelector m_tutorialsSelector;

        [SerializeField]
        private AirshipUISelector m_subtitlesSelector;

        [SerializeField]
        private AirshipUISelector m_hudEnabledSelector;

        [SerializeField]
        private AirshipUISelector m_altFramesSelector;

        [Header("Other")]
        [SerializeField]
        private CommandButtonBar m_commandBar;

        private UnityAction m_backCallback;

        /// <summary>
        /// Snapshot of the settings in effect when the menu opened; CancelChanges restores it, and
        /// SaveChanges replaces it with the saved selection.
        /// </summary>
        private GameSettings m_currentSettings;

        private bool m_pendingChanges;

        /// <summary>
        /// True once a selector change has been applied live but not yet saved. The setter rebuilds
        /// the command bar only when the value actually changes; SaveChanges writes the field
        /// directly, so clearing it there does not rebuild the bar.
        /// </summary>
        public bool pendingChanges
        {
            get { return m_pendingChanges; }
            private set
            {
                if (m_pendingChanges != value)
                {
                    m_pendingChanges = value;

                    // Refresh command bar button filters.
                    PopulateCommands(m_backCallback);
                }
            }
        }

        /// <summary>
        /// Set true each time the menu is enabled; nothing in this class sets it false.
        /// </summary>
        public bool returnToOptions { get; private set; }

        private AirshipUIContainer m_uiContainer;

        /// <summary>
        /// Looks up the AirshipUIContainer on the same GameObject on first use and caches it; while
        /// none is found, each access calls GetComponent again.
        /// </summary>
        public AirshipUIContainer uiContainer
        {
            get
            {
                if (m_uiContainer == null)
                {
                    m_uiContainer = GetComponent<AirshipUIContainer>();
                }
                return m_uiContainer;
            }
        }

        protected override void Start()
        {
            base.Start();

            // Populate and setup selectors.
            var enabledDisabledOptions = new List<object> { "Menus/Off", "Menus/On" };
            // Index 0 is Off and index 1 is On; GetSelectedSettings and PopulateOptions rely on
            // this order, so selectedIndex 1 reads back as true.
            m_hudEnabledSelector.Populate(enabledDisabledOptions, 0);
            m_tutorialsSelector.Populate(enabledDisabledOptions, 0);
            m_subtitlesSelector.Populate(enabledDisabledOptions, 0);
            // The alternate-frames selector is optional and is null-checked everywhere it is used.
            if (m_altFramesSelector != null)
            {
                m_altFramesSelector.Populate(enabledDisabledOptions, 0);
            }

            SetListeners(m_tutorialsSelector, OnTutorialsUpdate);
            SetListeners(m_subtitlesSelector, OnSubtitlesUpdate);
            SetListeners(m_hudEnabledSelector, OnHUDModeUpdate);
            if (m_altFramesSelector != null)
            {
                SetListeners(m_altFramesSelector, OnAltFramesUpdate);
            }

            // Not hooked-up on PC.
            m_hudEnabledSelector.gameObject.SetActive(false);

            // Back input saves pending changes before invoking the caller's callback.
            uiContainer.AddInputCallback(RewiredConsts.Action.Back, UIKeyState.Pressed, OnBack);

            // Initialize to sane values.
            m_currentSettings.Clone(GameSettings.GetCurrentSettings());
            // Start runs after the first OnEnable, so the snapshot already exists; the selectors
            // are synced again here now that Populate has filled them.
            PopulateOptions(m_currentSettings);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Reset this flag to allow going back to this menu.
            returnToOptions = true;

            // Clone it in case we revert.
            m_currentSettings = new GameSettings();
            m_currentSettings.Clone(GameSettings.GetCurrentSettings());

            // The alternate-frames selector is shown only when a GameState exists and the reward
            // record found under "backerPortraits" reports claimed.
            if (m_altFramesSelector != null && Singleton<GameState>.Exists)
            {
                var claimedTank = BaseRecord<CodeRewardsRecord>.Find("backerPortraits");
                m_altFramesSelector.gameObject.SetActive(claimedTank.IsClaimed());
            }

            PopulateOptions(m_currentSettings);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Saving here means that leaving the menu by any route, not only Back, persists what
            // was already applied live.
            SaveChanges();
        }

        /// <summary>
        /// Routes both mouse-click and joypad value changes to the same handler.
        /// </summary>
        private void SetListeners(AirshipUIFocusableItem item, UnityAction callback)
        {
            item.onValueUpdateViaClick.AddListener(callback);
            item.onValueUpdateViaJoypad.AddListener(callback);
        }

        public void PopulateCommands(UnityAction backCallback)
        {
            m_backCallback = backCallback;

            m_commandBar.Clear();
            m_commandBar.AddOption(RewiredConsts.Action.Back, "Menus/Back", OnBack);
        }

        /// <summary>
        /// Builds settings that hold only the three on/off fields read from the selectors, with
        /// index 1 meaning On. Any other GameSettings fields keep the type's defaults, and the
        /// alternate-frames choice is not part of them.
        /// </summary>
        private GameSettings GetSelectedSettings()
        {
            return new GameSettings
            {
                tutorialsEnabled = m_tutorialsSelector.selectedIndex == 1,
                hudEnabled = m_hudEnabledSelector.selectedIndex == 1,
                subtitlesEnabled = m_subtitlesSelector.selectedIndex == 1
            };
        }

        private void OnBack()
        {
            // Save changes
            SaveChanges();

            // Return back to whoever called this.
            m_backCallback();
        }

        /// <summary>
        /// Does nothing unless a change was applied. Otherwise it replaces the snapshot with the
        /// selectors' values and saves it with an empty completion callback.
        /// </summary>
        private void SaveChanges()
        {
            if (pendingChanges)
            {
                m_currentSettings = GetSelectedSettings();
                GameSettings.SaveSettings(m_currentSettings, OnSettingsSaved);
                m_pendingChanges = false;
            }
        }

        private void OnSettingsSaved()
        {
        }

        /// <summary>
        /// Switches the live game settings to the selector state at once, so a change takes effect
        /// before it is saved.
        /// </summary>
        private void ApplyChanges()
        {
            GameSettings settings = GetSelectedSettings();
            GameSettings.SwitchToSettings(settings);
            pendingChanges = true;
        }

        /// <summary>
        /// Restores the OnEnable snapshot to both the live settings and the selectors, clears the
        /// pending flag and gives focus back to the container.
        /// </summary>
        private void CancelChanges()
        {
            GameSettings.SwitchToSettings(m_currentSettings);
            PopulateOptions(m_currentSettings);

            pendingChanges = false;

            uiContainer.TakeFocus();
        }

        // Revert to current settings.
        public void PopulateOptions(GameSettings settings)
        {
            m_tutorialsSelector.selectedIndex = (settings.tutorialsEnabled ? 1 : 0);
            m_hudEnabledSelector.selectedIndex = (settings.hudEnabled ? 1 : 0);
            m_subtitlesSelector.selectedIndex = (settings.subtitlesEnabled ? 1 : 0);

            if (m_altFramesSelector != null && Singleton<GameState>.Exists)
            {
                // The stored flag is used directly as the selector index: 0 for Off, 1 for On.
                m_altFramesSelector.selectedIndex = Singleton<GameState>.Instance.GetFlag("GameOptions:altPortraits");
            }
        }

        private void OnTutorialsUpdate()
        {
            ApplyChanges();
        }

        private void OnSubtitlesUpdate()
        {
            ApplyChanges();
        }

        private void OnHUDModeUpdate()
        {
            ApplyChanges();
        }

        /// <summary>
        /// Takes effect at once without marking changes pending. It stores the index as a GameState
        /// flag, sets the global portrait switch when the index is 1, and raises
        /// "fighterPortraitsChanged" for listeners.
        /// </summary>
        private void OnAltFramesUpdate()
        {
            Singleton<GameState>.Instance.SetFlag("GameOptions:altPortraits", m_altFramesSelector.selectedIndex);
            Singleton<GlobalVars>.Instance.altPortraits = (m_altFramesSelector.selectedIndex == 1);

            Singleton<SimpleEventSystem>.Instance.NotifyEvent("fighterPortraitsChanged");
        }
    }
}
