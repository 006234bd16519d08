/*
 * Shows selectors for overall graphics quality and post-effects quality, plus a system info line,
 * and commits them only on an explicit apply. Selector changes only mark changes pending. The
 * Special_Menu_Option input or the command bar's apply option calls ApplyChanges, which switches
 * to the selected settings, copies them into the snapshot, saves them and clears the pending flag.
 * Back invokes the caller's callback directly without applying. TryApplyChanges lets a caller ask
 * the player through a yes/no popup first. Each change of pendingChanges rebuilds the command bar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{
    public class GraphicsOptionsMenu : UIBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_systemInfoText;

        [SerializeField]
        private AirshipUISelector m_qualitySelector;

        [SerializeField]
        private AirshipUISelector m_postFXQualitySelector;

        [Header("Other")]
        [SerializeField]
        private CommandButtonBar m_commandBar;

        private UnityAction m_backCallback;

        private GraphicsSettings m_currentSettings;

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

        protected override void Start()
        {
            base.Start();

            var qualityOptions = new List<object>();
            // Entries follow Enum.GetValues order, which is ascending by value, and selector
            // indexes are cast straight back to the enum. The enum values must therefore run 0, 1,
            // 2 and so on; for example, the third entry, index 2, becomes the value 2.
            foreach (GraphicsSettings.GraphicsQuality gq in Enum.GetValues(typeof(GraphicsSettings.GraphicsQuality)))
            {
                qualityOptions.Add(string.Format("QualityLevel/{0}", gq));
            }

            // Populate the quality selector.
            m_qualitySelector.Populate(qualityOptions, 0);

            qualityOptions = new List<object>();
            foreach (GraphicsSettings.PostFXQuality gq in Enum.GetValues(typeof(GraphicsSettings.PostFXQuality)))
            {
                qualityOptions.Add(string.Format("QualityLevel/{0}", gq));
            }

            // Populate the overall post fx quality selector.
            m_postFXQualitySelector.Populate(qualityOptions, 0);

            // Hook up the listeners.
            SetListeners(m_qualitySelector, OnQualityUpdate);
            SetListeners(m_postFXQualitySelector, OnPostFXQualityUpdate);

            // This input works alongside the command bar option; ApplyChanges ignores it when
            // nothing is pending.
            uiContainer.AddInputCallback(RewiredConsts.Action.Special_Menu_Option, UIKeyState.Pressed, ApplyChanges);

            // Initialize to sane values.
            m_currentSettings.Clone(GraphicsSettings.GetCurrentSettings());
            PopulateGraphicsOptions(m_currentSettings);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // Reset this flag to allow going back to this menu.
            returnToOptions = true;

            // Clone it in case we revert.
            m_currentSettings = new GraphicsSettings();
            // Snapshot of the settings in effect on opening, which CancelChanges reverts to.
            m_currentSettings.Clone(GraphicsSettings.GetCurrentSettings());

            m_systemInfoText.text = BattleChasersApplication.GetSystemInfoString(false);
            
            PopulateGraphicsOptions(m_currentSettings);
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
            m_commandBar.AddOption(RewiredConsts.Action.Back, "Menus/Back", m_backCallback);
            // The last argument is !pendingChanges, so this option's state follows whether there
            // is anything to apply; the pendingChanges setter rebuilds the bar to keep it current.
            m_commandBar.AddOption(RewiredConsts.Action.Special_Menu_Option, "Menus/ApplyChanges", ApplyChanges, !pendingChanges);
        }

        private GraphicsSettings GetSelectedGraphicsSettings()
        {
            return new GraphicsSettings
            {
                quality = (GraphicsSettings.GraphicsQuality)m_qualitySelector.selectedIndex,
                postEffectsQuality = (GraphicsSettings.PostFXQuality)m_postFXQualitySelector.selectedIndex,
            };
        }

        /// <summary>
        /// Does nothing when no change is pending. Otherwise it clears returnToOptions and asks the
        /// player: Yes runs ApplyChanges, and No runs CancelApply, which sets returnToOptions back
        /// to true.
        /// </summary>
        public void TryApplyChanges()
        {
            if(pendingChanges)
            {
                returnToOptions = false;
                UIBehaviourSingleton<PopUpManager>.Instance.ShowYesNoPopup(
                    "VideoOptions/notAppliedTitle",
                    "VideoOptions/notAppliedBody",
                    ApplyChanges,
                    CancelApply);
            }
        }

        /// <summary>
        /// Restores returnToOptions and clears the pending flag, leaving the selectors showing the
        /// player's choice.
        /// </summary>
        private void CancelApply()
        {
            returnToOptions = true;
            pendingChanges = false;
        }

        /// <summary>
        /// Guarded by pendingChanges, so a repeated apply input with nothing changed neither
        /// switches nor saves.
        /// </summary>
        private void ApplyChanges()
        {
            if (pendingChanges)
            {
                var settings = GetSelectedGraphicsSettings();
                GraphicsSettings.SwitchToSettings(settings);

                ConfirmChanges();
            }
        }

        /// <summary>
        /// Reads the selectors again and clones them into the snapshot, so a later CancelChanges
        /// reverts to this state. It then saves and clears pending through the property, which
        /// rebuilds the command bar.
        /// </summary>
        private void ConfirmChanges()
        {
            var settings = GetSelectedGraphicsSettings();
            m_currentSettings.Clone(settings);
            GraphicsSettings.SaveGraphicsSettings(m_currentSettings, OnSettingsSaved);
            pendingChanges = false;

            uiContainer.TakeFocus();
        }

        private void OnSettingsSaved()
        {
        }

        /// <summary>
        /// Restores the snapshot to both the live settings and the selectors, then refocuses the
        /// container.
        /// </summary>
        private void CancelChanges()
        {
            // Revert back to before we screwed around.
            GraphicsSettings.SwitchToSettings(m_currentSettings);
            PopulateGraphicsOptions(m_currentSettings);
            pendingChanges = false;

            uiContainer.TakeFocus();
        }

        // Revert to current settings.
        public void PopulateGraphicsOptions(GraphicsSettings settings)
        {
            m_qualitySelector.selectedIndex = (int)settings.quality;
            m_postFXQualitySelector.selectedIndex = (int)settings.postEffectsQuality;
        }

        /// <summary>
        /// Marks changes pending, then writes the selectors' current values back into them through
        /// PopulateGraphicsOptions.
        /// </summary>
        private void OnQualityUpdate()
        {
            pendingChanges = true;

            PopulateGraphicsOptions(GetSelectedGraphicsSettings());
        }

        private void OnPostFXEnabledUpdate()
        {
            pendingChanges = true;
        }

        /// <summary>
        /// Only marks changes pending; nothing is applied until ApplyChanges runs.
        /// </summary>
        private void OnPostFXQualityUpdate()
        {
            pendingChanges = true;
        }
    }
}
