/*
 * Lets the player pick text and audio languages in one of two views, chosen by
 * BCPlayerSettings.needInitializeSettings. In the first-time view, a button for each text language
 * applies and saves the choice as soon as it is selected, and Back is neither shown nor honoured.
 * In the default view, picking a different text language previews it at once through
 * Localization.SetLanguage. UI input is then suppressed every frame until the "onFontsChanged"
 * event arrives. Audio changes only mark changes pending. Pending selections are switched to and
 * saved when Back is pressed, and then the caller's back callback runs.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{
	public class LanguageOptionsMenu : UIBehaviour
    {
        [SerializeField]
        private GameObject m_firstTimeInView;

        [SerializeField]
        private GameObject m_defaultView;

        [SerializeField]
        private AirshipButtonGroup m_languageButtonGroup;

        [SerializeField]
        private AirshipUISelector m_textLanguageSelector;

		[SerializeField]
		private AirshipUISelector m_audioLanguageSelector;

        [Header("Other")]
        [SerializeField]
        private CommandButtonBar m_commandBar;

        private UnityAction m_backCallback;

        /// <summary>
        /// Snapshot of the language settings in effect when the menu opened; ApplyChanges replaces
        /// it with each applied selection.
        /// </summary>
        private LanguageSettings m_currentSettings;

        private bool m_pendingChanges;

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
        /// True from the start of a text-language preview until OnFontsChanged; while set, Update
        /// suppresses UI input each frame.
        /// </summary>
        private bool waitingForTextUpdate { get; set; }

        /// <summary>
        /// Buttons created in Start, one for each text language except Debug, in enum order.
        /// </summary>
        private List<AirshipButton> languageButtons { get; set; }    

        public bool returnToOptions { get; private set; }

        private AirshipUIContainer m_uiContainer;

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
        /// Creates the button list before Start fills it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            languageButtons = new List<AirshipButton>();
            waitingForTextUpdate = false;
        }

        protected override void Start()
        {
            base.Start();

            // Populate and setup selectors.
			var textLanguages = new List<object>();
			// Debug is skipped for both the selector and the buttons. PopulateOptions,
			// GetSelectedSettings and UpdateTextLanguageTest cast selector indexes straight to
			// Localization.Language, so the entries line up with enum values only while Debug
			// comes after every listed language.
			foreach (Localization.Language langEnumVal in System.Enum.GetValues(typeof(Localization.Language)))
			{
				if(langEnumVal == Localization.Language.Debug)
				{
					continue;
				}

				textLanguages.Add("Language/" + langEnumVal.ToString());

                // KLUDGE: Capture local value to defend against modification of for loop variable in C# < 5.0
                Localization.Language locEnumValue = langEnumVal;
                AirshipButton button = m_languageButtonGroup.AddButton();
                // Buttons are named after their enum value. GetSelectedSettings parses this name
                // back into a language, and TakeFocus finds the current language's button by it.
                button.name = locEnumValue.ToString();
                button.onSelectedClicked.AddListener(()=>
                {
                    OnFirstTimeInLanguageUpdated();
                });
                button.onSelectedJoypad.AddListener(()=>
                {
                    OnFirstTimeInLanguageUpdated();
                });

                // Each button needs a child named "Text" holding a TextMeshProUGUI; its label is
                // the language name localized in the current language.
                TextMeshProUGUI titleText = button.gameObject.FindChildByName("Text").GetComponent<TextMeshProUGUI>();
                titleText.text = Localization.Instance.Get(string.Format("Language/{0}", locEnumValue.ToString()));
                languageButtons.Add(button);
			}
			m_textLanguageSelector.Populate(textLanguages, 0);

			var audioLanguages = new List<object>();
			// Audio selector indexes are cast to Localization.AudioLanguage, so an entry is added
			// for every value, in enum order.
			foreach(Localization.AudioLanguage lang in System.Enum.GetValues (typeof(Localization.AudioLanguage)))
			{
				audioLanguages.Add("Language/" + lang.ToString());
			}
			m_audioLanguageSelector.Populate(audioLanguages, 0);

            // Hook up the listeners.
            SetListeners(m_textLanguageSelector, OnTextLanguageUpdated);
            SetListeners(m_audioLanguageSelector, OnAudioLanguageUpdated);

            uiContainer.AddInputCallback(RewiredConsts.Action.Back, UIKeyState.Pressed, OnBackPressed);

            // Pairs with the deregistration in OnDestroy.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("onFontsChanged", OnFontsChanged);

            // Initialize to sane values.
            m_currentSettings.Clone(LanguageSettings.GetCurrentSettings());
            // Start runs after the first OnEnable, so the snapshot is re-read here and the
            // selectors are synced now that they are populated.
            Refresh();
        }

        protected override void OnDestroy()
        {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("onFontsChanged", OnFontsChanged);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Reset this flag to allow going back to this menu.
            returnToOptions = true;

            // Clone it in case we revert.
            m_currentSettings = new LanguageSettings();
            m_currentSettings.Clone(LanguageSettings.GetCurrentSettings());

            Refresh();
        }

        /// <summary>
        /// Renews input suppression every frame while a text-language preview is waiting for its
        /// fonts.
        /// </summary>
        private void Update()
        {
            if(waitingForTextUpdate)
            {
                Singleton<AirshipUIManager>.Instance.SuppressUIInput(1);
            }
        }

        /// <summary>
        /// During first-time setup, focuses the button named after the current text language. If no
        /// such button is found, or setup is already done, the container takes focus instead.
        /// </summary>
        public void TakeFocus()
        {
            bool success = false;
            if(BCPlayerSettings.Instance.needInitializeSettings)
            {
                GameObject languageButtonGameObject = gameObject.FindChildByName(Localization.Instance.GetLanguage().ToString());
                if (languageButtonGameObject != null)
                {
                    languageButtonGameObject.GetComponent<AirshipButton>().TakeFocus();
                    success = true;
                }
            }

            if(!success)
            {
                uiContainer.TakeFocus();
            }
         }

        /// <summary>
        /// Shows exactly one of the two views and syncs the selectors to the snapshot.
        /// </summary>
        public void Refresh()
        {
            m_firstTimeInView.SetActive(BCPlayerSettings.Instance.needInitializeSettings);
            m_defaultView.SetActive(!BCPlayerSettings.Instance.needInitializeSettings);
            PopulateOptions(m_currentSettings);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        private void OnSettingsSaved()
        {
        }

        private void SetListeners(AirshipUIFocusableItem item, UnityAction callback)
        {
            item.onValueUpdateViaClick.AddListener(callback);
            item.onValueUpdateViaJoypad.AddListener(callback);
        }

        /// <summary>
        /// During first-time setup the bar is left empty, matching OnBackPressed, which ignores
        /// Back in that state.
        /// </summary>
        public void PopulateCommands(UnityAction backCallback)
        {
            m_backCallback = backCallback;

            m_commandBar.Clear();
            if (!BCPlayerSettings.Instance.needInitializeSettings)
            {
                m_commandBar.AddOption(RewiredConsts.Action.Back, "Menus/Back", OnBackPressed);
            }
        }

        /// <summary>
        /// In the first-time view, the selected button's name is parsed case-insensitively into a
        /// Language, and Localization derives the audio language from it. Otherwise both values
        /// come from the selectors by index cast; for example, an audio selector index of 1 becomes
        /// the AudioLanguage whose value is 1.
        /// </summary>
        private LanguageSettings GetSelectedSettings()
        {
            var langSettings = new LanguageSettings();
            if(BCPlayerSettings.Instance.needInitializeSettings)
            {
                var buttonNameGameObject = m_languageButtonGroup.selectedButton.gameObject;
                string locEnumString = buttonNameGameObject.name;
                var localEnum = (Localization.Language)System.Enum.Parse(typeof(Localization.Language), locEnumString, true);

                langSettings.language = localEnum;
                langSettings.audioLanguage = Localization.Instance.GetAudioLanguageForTextLanguage(localEnum);
            }
            else
            {    
                langSettings.language = (Localization.Language)m_textLanguageSelector.selectedIndex;
                langSettings.audioLanguage = (Localization.AudioLanguage)m_audioLanguageSelector.selectedIndex;
            }
			return langSettings;
        }

        private void OnBackPressed()
        {
            if (!BCPlayerSettings.Instance.needInitializeSettings)
            {
                if (m_pendingChanges)
                {
                    ApplyChanges();
                }

                // Return back to whoever called this.
                m_backCallback();
            }
        }

        /// <summary>
        /// Switches to and saves the selection, then makes it the new snapshot. It clears the field
        /// directly and rebuilds the command bar explicitly, so the bar is refreshed even when
        /// nothing was pending.
        /// </summary>
        private void ApplyChanges()
        {
            LanguageSettings settings = GetSelectedSettings();
            LanguageSettings.SwitchToSettings(settings);

            LanguageSettings.SaveSettings(settings, OnSettingsSaved);

            m_currentSettings = settings;
            m_pendingChanges = false;
            PopulateCommands(m_backCallback);
        }

        /// <summary>
        /// Sets the waiting flag and suppresses input before switching the text language, so input
        /// is already blocked when the font change begins.
        /// </summary>
        private void UpdateTextLanguageTest()
        {
            waitingForTextUpdate = true;
            Singleton<AirshipUIManager>.Instance.SuppressUIInput(1);
            Localization.Instance.SetLanguage((Localization.Language)m_textLanguageSelector.selectedIndex);
		}

        // Revert to current settings.
        public void PopulateOptions(LanguageSettings settings)
        {
            m_textLanguageSelector.selectedIndex = (int)settings.language;
            m_audioLanguageSelector.selectedIndex = (int)settings.audioLanguage;
        }

		private void OnAudioLanguageUpdated()
		{
                pendingChanges = true;
		}

        /// <summary>
        /// Ignores a selection that equals the language already in use, so choosing it neither
        /// marks changes pending nor starts another preview.
        /// </summary>
        private void OnTextLanguageUpdated()
        {
            if (m_textLanguageSelector.selectedIndex != (int)Localization.Instance.GetLanguage())
            {
                pendingChanges = true;
                UpdateTextLanguageTest();
            }
        }

        /// <summary>
        /// Applies at once whichever button is now selected, since GetSelectedSettings reads the
        /// choice from the button group.
        /// </summary>
        private void OnFirstTimeInLanguageUpdated()
        {
            ApplyChanges();
        }

        /// <summary>
        /// Ends the wait so Update stops renewing the suppression; one last SuppressUIInput call is
        /// made here.
        /// </summary>
        private void OnFontsChanged(GenericContainer data)
        {
            waitingForTextUpdate = false;
            Singleton<AirshipUIManager>.Instance.SuppressUIInput(1);
        }
    }
}
