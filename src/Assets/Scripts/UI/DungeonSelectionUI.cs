/*
 * Screen for choosing a dungeon difficulty, drawn as a row of star buttons above Enter and Back
 * footer buttons. Start finds the named child objects. Update wires each star's downward
 * navigation to whichever footer button is usable and lights the stars up to the chosen count.
 * SetNumberStars records the chosen index and hides Enter when the current dungeon set has no
 * template for it. While the screen is enabled with a joystick connected, it makes its own
 * EventSystem current and restores the previous one when disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Rewired;


using BC;

namespace BC
{
    public class DungeonSelectionUI : MonoBehaviour
    {
        public BCDungeon.DungeonSelections dungeonSelections { get; set; }

        private Rewired.Player playerInput { get; set; }
        private EventSystem selectionEventSystem { get; set; }
        private EventSystem prevEventSystem { get; set; }

        private GameObject starParentObj { get; set; }
        private GameObject footerButtonsObj { get; set; }
        private Button footerEnterButton { get; set; }
        private Button footerBackButton { get; set; }

        private Transform cachedTransform { get; set; }
        private Transform starParentTransform { get; set; }
        private Text headerText { get; set; }
        private Text descText { get; set; }

        private Text footerText { get; set; }


        private int dungeonIdx { get; set; }
        private int dungeonSetIdx { get; set; }
        /// <summary>
        /// Stars below this index are lit as well, alongside those up to dungeonIdx. Only Reset
        /// writes it here, setting it to 0.
        /// </summary>
        private int m_highlightedStarIdx;

        /// <summary>
        /// Set by ToggleActive so that the next Update resets the selection to one star. Because of
        /// this, a screen that is shown again starts from one star.
        /// </summary>
        private bool m_justToggledActive;


        // Use this for initialization
        void Awake()
        {
            cachedTransform = transform;
            dungeonSetIdx = 0;
        }

        void Start()
        {
            // The Rewired player is looked up in Start rather than Awake, so GlobalVars must
            // already hold the current player id when the screen first starts.
            playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);

            starParentObj = gameObject.FindChildByName("Stars", true);
            if (starParentObj != null)
            {
                starParentTransform = starParentObj.transform;
            }

            var headerTextObj = gameObject.FindChildByName("Header", true);
            if (headerTextObj != null)
                headerText = headerTextObj.GetComponent<Text>();

            var descTextObj = gameObject.FindChildByName("Description", true);
            if (descTextObj != null)
                descText = descTextObj.GetComponent<Text>();

            var footerTextObj = gameObject.FindChildByName("FooterText", true);
            if (footerTextObj != null)
            {
                footerText = footerTextObj.GetComponent<Text>();
                // The footer text starts hidden, and Reset hides it again.
                footerTextObj.SetActive(false);
            }

            footerButtonsObj = gameObject.FindChildByName("FooterButtons", true);
            if (footerButtonsObj != null)
            {
                var enterObj = footerButtonsObj.FindChildByName("Enter", true);
                if (enterObj != null)
                {
                    footerEnterButton = enterObj.GetComponent<Button>();
                }

                var backObj = footerButtonsObj.FindChildByName("Back", true);
                if (backObj != null)
                {
                    footerBackButton = backObj.GetComponent<Button>();
                }
            }

            // Start fills in the header in case a selection was assigned before the child lookups
            // ran. setSelectionText does nothing until both a selection and a header exist.
            setSelectionText();
        }

        private void Update()
        {
            if (m_justToggledActive)
            {
                SetNumberStars(1);
                m_justToggledActive = false;
            }

            // Pressing Back while this screen is running hides it through ToggleActive.
            if (playerInput.GetButtonDown(RewiredConsts.Action.Back))
            {
                ToggleActive();
            }

            if (starParentObj != null)
            {
                // Every star's navigation is rewritten on each frame, because Enter can be shown
                // or hidden by SetNumberStars and OnEnable.
                int numChildren = starParentTransform.childCount;
                int newHighlightedStarIdx = 0;
                for (int i = 0; i < numChildren; ++i)
                {
                    var child = starParentTransform.GetChild(i);
                    var button = child.GetComponent<Button>();
                    var img = child.GetComponent<Image>();

                    var newNav = button.navigation;
                    // Pressing down from a star goes to Enter while it is active and otherwise to
                    // Back.
                    if (footerEnterButton != null && footerEnterButton.IsActive())
                    {
                        newNav.selectOnDown = footerEnterButton;
                    }
                    else
                    {
                        newNav.selectOnDown = footerBackButton;
                    }
                    button.navigation = newNav;

                    if (img.overrideSprite.Equals(button.spriteState.highlightedSprite))
                    {
                        newHighlightedStarIdx = i;
                    }

                    // For example, with dungeonIdx 2 and m_highlightedStarIdx 0, stars 0, 1 and 2
                    // get the highlighted sprite and the rest get the disabled sprite.
                    if (i <= dungeonIdx || i < m_highlightedStarIdx)
                    {
                        img.overrideSprite = button.spriteState.highlightedSprite;
                    }
                    else
                    {
                        img.overrideSprite = button.spriteState.disabledSprite;
                    }
                }
            }
        }

        private void OnEnable()
        {
            // The screen's own EventSystem only replaces the current one while a joystick is
            // connected. The previous system is saved here so OnDisable can restore it.
            if (ReInput.controllers.joystickCount > 0)
            {
                if (selectionEventSystem == null)
                {
                    selectionEventSystem = gameObject.GetComponent<EventSystem>();
                }
                if (selectionEventSystem != null)
                {
                    prevEventSystem = EventSystem.current;
                    EventSystem.current = selectionEventSystem;
                }
            }

            if (footerEnterButton != null)
                footerEnterButton.gameObject.SetActive(true);
        }



        void OnDisable()
        {
            // OnDisable restores the saved system whenever one was recorded, even if OnEnable did
            // not swap systems this time.
            if (prevEventSystem != null)
            {
                EventSystem.current = prevEventSystem;
            }
        }

        /// <summary>
        /// Returns the screen to the first dungeon set with the footer buttons shown and the footer
        /// text hidden. It does not change dungeonIdx.
        /// </summary>
        public void Reset()
        {
            if (footerButtonsObj != null)
                footerButtonsObj.SetActive(true);

            if (footerText != null)
                footerText.gameObject.SetActive(false);

            dungeonSetIdx = 0;
            m_highlightedStarIdx = 0;
        }

        public void ToggleActive()
        {
            gameObject.SetActive(!gameObject.activeSelf);
            m_justToggledActive = true;
        }

        public void SetSelection(BCDungeon.DungeonSelections selections)
        {
            dungeonSelections = selections;
            setSelectionText();
        }

        /// <summary>
        /// Only the header text is refreshed here. The Enter button's state is next recalculated
        /// the next time SetNumberStars runs.
        /// </summary>
        public void SetDungeonSet(int setIndex)
        {
            dungeonSetIdx = setIndex;
            setSelectionText();
        }

        public void SetNumberStars(int numStars)
        {
            // The star count is 1-based and the index is 0-based. For example, SetNumberStars(3)
            // sets dungeonIdx to 2, and Enter is hidden if the set has two or fewer templates or
            // if the entry at index 2 has no template.
            dungeonIdx = (numStars - 1);
            var templates = dungeonSelections.dungeonSets[dungeonSetIdx].dungeonTemplates;
            if (templates.Length <= dungeonIdx || templates[dungeonIdx].dungeonTemplate == null)
            {
                footerEnterButton.gameObject.SetActive(false);
            }
            else
            {
                footerEnterButton.gameObject.SetActive(true);
            }
        }

        public void OverrideUIStarSelectOnUp(Button buttonToOverride)
        {
            if (buttonToOverride != null)
            {
                var navObj = buttonToOverride.navigation;
                // Pressing up from the given button lands on the star at dungeonIdx, which is the
                // last star selected.
                navObj.selectOnUp = (starParentTransform.GetChild(dungeonIdx)).gameObject.GetComponent<Button>();
                buttonToOverride.navigation = navObj;
            }
        }

        private void setSelectionText()
        {
            if (dungeonSelections == null)
            {
                return;
            }

            // The header shows the name of the set at dungeonSetIdx. It is left unchanged if
            // GetDungeonSet returns null.
            var dungeonSet = dungeonSelections.GetDungeonSet(dungeonSetIdx);
            if (dungeonSet != null && headerText != null)
            {
                headerText.text = dungeonSet.dungeonSetName;
            }
        }
    }
}
