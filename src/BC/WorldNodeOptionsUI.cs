using UnityEngine;

namespace BC
{
    /// <summary>
    /// The list of things the player can do at the world map node they stand on (fight, enter a dungeon, talk,
    /// loot, blink...). Each option shows the button icon of the input action that picks it; picking one (or its
    /// key, which WorldMapPlayer reads) fires onChoiceSelected with the option's data.
    /// </summary>
    public class WorldNodeOptionsUI : ChoiceUIBase<WorldNodeOptionsUI>
    {
        protected override void Awake()
        {
            base.Awake();

            m_prePopulate = false;

            UIBehaviourSingleton<WorldNodeOptionsUI>.RegisterSingletonInstance(this);
        }

        protected override void Start()
        {
            backOutEventName = "onBackOutOfWorldNodeOptions";

            base.Start();

            // The list starts hidden, after the base setup has run.
            gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            UIBehaviourSingleton<WorldNodeOptionsUI>.DeregisterSingletonInstance(this);

            base.OnDestroy();
        }

        /// <summary>
        /// Adds an option picked with the input action actionId.
        /// </summary>
        public ChoiceOptionUI AddOption(int actionId, string text, object value)
        {
            // Grows the button pool until a free slot exists for the option being added. Buttons
            // are reused across calls and are never removed here.
            while (m_currentNumChoices >= choiceOptionUIs.Count)
            {
                AirshipButton choiceButton = choiceButtonGroup.AddButton(null);
                ChoiceOptionUI newChoice = choiceButton.GetComponent<ChoiceOptionUI>();

                // Hovering and focusing both report the option as focused. Each lambda is bound to
                // the newChoice of its own loop pass.
                choiceButton.onHovering.AddListener(() => { OnChoiceOptionFocused(newChoice); });
                choiceButton.onFocused.AddListener(() => { OnChoiceOptionFocused(newChoice); });
                choiceButton.onSelected.AddListener(() => { OnChoiceOptionSelected(newChoice); });

                choiceOptionUIs.Add(newChoice);
            }

            ChoiceOptionUI choice = base.AddOption(text, null, value);

            // base.AddOption can return null; then no icon is set.
            if (choice != null)
            {
                // The icon is optional. A missing ButtonIcon child or toggle component leaves the
                // option without one.
                GameObject iconGO = choice.gameObject.FindChildByName("ButtonIcon", true);
                if (iconGO != null)
                {
                    AirshipUIControlArtToggle icon = iconGO.GetComponent<AirshipUIControlArtToggle>();
                    if (icon != null)
                    {
                        icon.Set(actionId);
                    }
                }
            }

            return choice;
        }
    }
}
