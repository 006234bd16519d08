/*
 * Options page with four volume sliders. Each slider change is applied to the live audio at once
 * and marks changes pending, and the pending values are saved when Back is pressed or the page is
 * disabled. Each enable resets the sliders from the current settings. PopulateCommands must supply
 * the back callback before Back is used.
 */
namespace BC
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;

    public class AudioOptionsMenu : UIBehaviour
    {
        [SerializeField]
        private AirshipUISlider m_masterVolumeSlider;
        [SerializeField]
        private AirshipUISlider m_musicVolumeSlider;
        [SerializeField]
        private AirshipUISlider m_sfxVolumeSlider;
        [SerializeField]
        private AirshipUISlider m_voiceVolumeSlider;

        [Header("Other")]
        [SerializeField]
        private CommandButtonBar m_commandBar;

        private UnityAction m_backCallback;
        private AudioSettings m_currentSettings;
        private bool m_pendingChanges;
        private AirshipUIContainer m_uiContainer;

        /// <summary>
        /// The setter rebuilds the command bar only when the flag actually changes. SaveSettings
        /// clears the backing field directly, which skips that rebuild.
        /// </summary>
        public bool pendingChanges
        {
            get
            {
                return m_pendingChanges;
            }
            private set
            {
                if (m_pendingChanges != value)
                {
                    m_pendingChanges = value;

                    PopulateCommands(m_backCallback);
                }
            }
        }

        public bool returnToOptions
        {
            get;
            private set;
        }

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

        /// <summary>
        /// Unity runs OnEnable before Start, so m_currentSettings already exists when Clone is
        /// called here. The sliders are given their range before their values are set.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            m_masterVolumeSlider.Populate(0.0f, 10, 10, 0.0f);
            m_musicVolumeSlider.Populate(0.0f, 10, 10, 0.0f);
            m_sfxVolumeSlider.Populate(0.0f, 10, 10, 0.0f);
            m_voiceVolumeSlider.Populate(0.0f, 10, 10, 0.0f);

            SetListeners(m_masterVolumeSlider, OnMasterVolumeUpdated);
            SetListeners(m_musicVolumeSlider, OnMusicVolumeUpdated);
            SetListeners(m_sfxVolumeSlider, OnSFXVolumeUpdated);
            SetListeners(m_voiceVolumeSlider, OnVoiceVolumeUpdated);

            uiContainer.AddInputCallback(3, UIKeyState.Pressed, OnBack);

            m_currentSettings.Clone(AudioSettings.GetCurrentSettings());

            // Populate the options
            PopulateOptions(m_currentSettings);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            returnToOptions = true;

            // Takes a fresh copy of the live settings on every enable, discarding any earlier
            // snapshot.
            m_currentSettings = new AudioSettings();
            m_currentSettings.Clone(AudioSettings.GetCurrentSettings());

            PopulateOptions(m_currentSettings);
        }

        /// <summary>
        /// Saving here keeps changes even when the page is left without Back.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            SaveSettings();
        }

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

        private AudioSettings GetSelectedSettings()
        {
            AudioSettings selection = new AudioSettings();

            // Slider values are truncated to whole numbers, so 7.0 becomes 7.
            selection.masterVolume = (int)m_masterVolumeSlider.sliderValue;
            selection.musicVolume = (int)m_musicVolumeSlider.sliderValue;
            selection.sfxVolume = (int)m_sfxVolumeSlider.sliderValue;
            selection.voiceVolume = (int)m_voiceVolumeSlider.sliderValue;

            return selection;
        }

        /// <summary>
        /// Saves first, then calls the callback stored by PopulateCommands, which must have been
        /// set.
        /// </summary>
        private void OnBack()
        {
            SaveSettings();

            m_backCallback();
        }

        /// <summary>
        /// Does nothing when no slider has changed since the last save.
        /// </summary>
        private void SaveSettings()
        {
            if (pendingChanges)
            {
                m_currentSettings = GetSelectedSettings();

                AudioSettings.SaveSettings(m_currentSettings, OnSettingsSaved);

                m_pendingChanges = false;
            }
        }

        private void OnSettingsSaved()
        {
        }

        /// <summary>
        /// Changes are heard immediately through SwitchToSettings but are written only by
        /// SaveSettings.
        /// </summary>
        private void ApplyChanges()
        {
            AudioSettings s = GetSelectedSettings();

            AudioSettings.SwitchToSettings(s);

            pendingChanges = true;
        }

        public void PopulateOptions(AudioSettings settings)
        {
            m_masterVolumeSlider.sliderValue = settings.masterVolume;
            m_musicVolumeSlider.sliderValue = settings.musicVolume;
            m_sfxVolumeSlider.sliderValue = settings.sfxVolume;
            m_voiceVolumeSlider.sliderValue = settings.voiceVolume;
        }

        private void OnMasterVolumeUpdated()
        {
            ApplyChanges();
        }

        private void OnMusicVolumeUpdated()
        {
            ApplyChanges();
        }

        private void OnSFXVolumeUpdated()
        {
            ApplyChanges();
        }

        private void OnVoiceVolumeUpdated()
        {
            ApplyChanges();
        }
    }
}
