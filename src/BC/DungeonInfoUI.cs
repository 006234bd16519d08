/*
 * Drives the dungeon info panel. Show fills it for one dungeon: it picks which difficulty buttons
 * appear, whether Enter or Continue/Reset is offered, and which party portraits show. Hide drops
 * the dungeon and records when it happened. Any change sets m_isDirty, and Update then redraws
 * once through UpdateVisual. Update also deactivates the object TimeToDisable unscaled seconds
 * after hiding. Button focus calls UpdateState, which drives the banner animators and the reset
 * warning, and horizontal input reported by the caughtUIInputBlock event steps the difficulty.
 * Awake must run before Start, because Start fills scenarioButtons from the group that Awake looks
 * up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BCDungeon;

namespace BC
{
    public class DungeonInfoUI : UIBehaviour
    {
        /// <summary>
        /// Records which button group last held focus. Only SelectDifficulty reacts to horizontal
        /// input in OnCaughtUIInputBlock.
        /// </summary>
        private enum DungeonInfoState { SelectDifficulty, EnterDungeon }

        /// <summary>
        /// Set in Awake and cleared in OnDestroy only if it still points at this instance. The
        /// static popup callbacks reach the panel through it.
        /// </summary>
        public static DungeonInfoUI current { get; set; }

        Dictionary<BCDungeon.DungeonDifficulty, LocString> difficultyLocStrs { get; set; }
        Dictionary<PlayerChallenge, LocString> challengeLocStrs { get; set; }

        /// <summary>
        /// Every DungeonDifficulty value, in the numeric order Enum.GetValues returns.
        /// SetDifficultyByDelta walks this list, while button lookups use the difficulty's int
        /// value directly as an index into scenarioButtons.
        /// </summary>
        List<BCDungeon.DungeonDifficulty> difficultyValues { get; set; }

        /// <summary>
        /// Hidden in Awake and cloned under its own parent by UpdateVisual whenever more reward
        /// slots are needed.
        /// </summary>
        [SerializeField]
        RewardSlotUI m_rewardTemplateItem;

        List<AirshipButton> scenarioButtons { get; set; }

        GameObject leftArrow { get; set; }
        GameObject rightArrow { get; set; }

        List<RewardSlotUI> rewardItems { get; set; }

        AirshipUIRoot uiRoot { get; set; }
        AirshipButtonGroup scenarioButtonGroup { get; set; }

        AirshipButtonGroup enterButtonGroup { get; set; }
        AirshipButton enterButton { get; set; }
        AirshipButton resetButton { get; set; }
        AirshipButton continueButton { get; set; }

        AirshipButton changePartyButton { get; set; }

        Image dungeonBannerArt { get; set; }

        Animator dungeonInfoAnimator { get; set; }
        /// <summary>
        /// Unscaled seconds after Hide before Update deactivates the GameObject.
        /// </summary>
        const float TimeToDisable = 2.0f;

        Animator encounterBannerAnimation { get; set; }
        Animator enterBannerAnimation { get; set; }

        GameObject deathResetWarning { get; set; }

        TMPro.TextMeshProUGUI dungeonName { get; set; }
        TMPro.TextMeshProUGUI scenarioDesc { get; set; }

        TMPro.TextMeshProUGUI difficultyLabel { get; set; }
        TMPro.TextMeshProUGUI playerChallengeLevel { get; set; }
        List<Image> heroImages { get; set; }

        /// <summary>
        /// Set by Show, Hide and SetDifficulty. Update calls UpdateVisual once and then clears it,
        /// so several changes in one frame cost a single redraw.
        /// </summary>
        bool m_isDirty = false;

        Dungeon m_currentDungeon = null;
        BCDungeon.DungeonDifficulty m_currentDifficulty = BCDungeon.DungeonDifficulty.Difficulty1;
        
        DungeonInfoState m_state = DungeonInfoState.SelectDifficulty;
        /// <summary>
        /// Cleared by Hide and EnterDungeon and set again only by Show. It gates Hide, the enter
        /// and reset handlers and the difficulty buttons, so repeated presses during a transition
        /// do nothing.
        /// </summary>
        bool m_canInteract = true;

        /// <summary>
        /// Time.unscaledTime at the last effective Hide. Update compares it against TimeToDisable.
        /// </summary>
        float m_hideTime = 0.0f;

        /// <summary>
        /// True while a dungeon is assigned. EnterDungeon keeps m_currentDungeon, so the panel
        /// still counts as shown after entering.
        /// </summary>
        public bool isShown { get { return m_currentDungeon != null; } }

        protected override void Awake()
        {
            current = this;
            base.Awake();

            difficultyValues = new List<BCDungeon.DungeonDifficulty>();
            foreach (BCDungeon.DungeonDifficulty d in System.Enum.GetValues(typeof(BCDungeon.DungeonDifficulty)))
            {
                difficultyValues.Add (d);
            }

            difficultyLocStrs = new Dictionary<BCDungeon.DungeonDifficulty, LocString>();
            foreach (BCDungeon.DungeonDifficulty d in difficultyValues)
            {
                // Builds one localisation key per difficulty from the enum name, for example
                // "DungeonDifficulty/Difficulty1". UpdateVisual looks the label up here.
                difficultyLocStrs.Add (d, new LocString (string.Format("DungeonDifficulty/{0}", d.ToString())));
            }

            challengeLocStrs = new Dictionary<PlayerChallenge, LocString>();
            foreach (PlayerChallenge d in System.Enum.GetValues (typeof(PlayerChallenge)))
            {
                challengeLocStrs.Add (d, new LocString (string.Format ("PlayerChallenge/{0}", d.ToString ())));
            }

            scenarioButtons = new List<AirshipButton>();
            rewardItems = new List<RewardSlotUI>();

            dungeonInfoAnimator = this.gameObject.GetComponent<Animator>();

            var InteractivePanel = this.gameObject.FindChildByName("InteractivePanel");

            GameObject child = null;
            if (InteractivePanel != null)
            {
                uiRoot = InteractivePanel.GetComponent<AirshipUIRoot>();
            }

            child = this.gameObject.FindChildByName ("MissionSelectionGrid");
            if (child != null) {
                scenarioButtonGroup = child.GetComponent<AirshipButtonGroup>();
            }

            child = this.gameObject.FindChildByName ("EnterButtonContainer");
            if (child != null) {
                enterButtonGroup = child.GetComponent<AirshipButtonGroup>();
            }

            child = this.gameObject.FindChildByName ("EnterButton");
            if (child != null)
            {
                enterButton = child.GetComponent<AirshipButton>();
                // Focusing Enter, Continue or Reset calls UpdateState so the banner animations
                // follow focus. Selecting Enter or Continue goes through EnterDungeonPressed.
                enterButton.onFocused.AddListener(UpdateState);
                enterButton.onSelected.AddListener (EnterDungeonPressed);
            }

            child = this.gameObject.FindChildByName ("ContinueButton");
            if (child != null) {
                continueButton = child.GetComponent<AirshipButton>();
                continueButton.onFocused.AddListener (UpdateState);
                continueButton.onSelected.AddListener (EnterDungeonPressed);
            }

            child = this.gameObject.FindChildByName ("ResetButton");
            if (child != null) {
                resetButton = child.GetComponent<AirshipButton>();
                resetButton.onFocused.AddListener (UpdateState);
                resetButton.onSelected.AddListener (ResetDungeon);
            }

            child = this.gameObject.FindChildByName ("SwapPartyButton");
            if (child != null) {
                changePartyButton = child.GetComponent<AirshipButton>();
                changePartyButton.onSelected.AddListener (ChangeParty);
            }

            leftArrow = this.gameObject.FindChildByName ("MissionSelectArrowLeft");
            rightArrow = this.gameObject.FindChildByName ("MissionSelectArrowRight");

            child = this.gameObject.FindChildByName ("StarSelectFocusBG");
            if (child != null) {
                encounterBannerAnimation = child.GetComponent<Animator>();
            }

            child = this.gameObject.FindChildByName ("EnterFocusBG");
            if (child != null) {
                enterBannerAnimation = child.GetComponent<Animator>();
            }

            child = this.gameObject.FindChildByName ("TextMeshPro_TileName");
            if (child != null)
            {
                dungeonName = child.GetComponent<TMPro.TextMeshProUGUI>();
            }

            child = this.gameObject.FindChildByName ("TileArt");
            if (child != null) {
                dungeonBannerArt = child.GetComponent<Image> ();
            }

            child = this.gameObject.FindChildByName ("TextMeshPro_dungeonLore");
            if (child != null)
            {
                scenarioDesc = child.GetComponent<TMPro.TextMeshProUGUI>();
            }

            child = this.gameObject.FindChildByName ("TextMeshPro_difficultyValue");
            if (child != null)
            {
                difficultyLabel = child.GetComponent<TMPro.TextMeshProUGUI>();
            }

            child = this.gameObject.FindChildByName ("TextMeshPro_challengeLevel");
            if (child != null) {
                playerChallengeLevel = child.GetComponent<TMPro.TextMeshProUGUI>();
            }

            deathResetWarning = this.gameObject.FindChildByName("TextMeshPro_ResetWarning");
            // Used without a null check. The warning stays hidden until UpdateState decides from
            // the current difficulty.
            deathResetWarning.SetActive (false);

            // Slots are numbered from 1, and the loop stops at the first number for which no child
            // is found. Each slot found must contain a "HeroIcon" child with an Image.
            int i = 1;
            heroImages = new List<UnityEngine.UI.Image>();
            while ((child = this.gameObject.FindChildByName (string.Format ("HeroIconSlot{0}", i++))) != null) {
                heroImages.Add (child.FindChildByName("HeroIcon").GetComponent<Image>());
            }

            m_rewardTemplateItem.gameObject.SetActive (false);

            // The Back action hides the panel, and the misc UI action opens party selection. Both
            // go through uiRoot, so the InteractivePanel child must exist.
            uiRoot.AddInputCallback ((int)RewiredConsts.Action.Back, UIKeyState.Pressed, Hide);

            uiRoot.AddInputCallback ((int)RewiredConsts.Action.UI_Action_Misc, UIKeyState.Pressed, ChangeParty);

            // Paired with the deregistration in OnDestroy.
            SimpleEventSystem.Instance.RegisterEventListener ("caughtUIInputBlock", OnCaughtUIInputBlock);

        }

        protected override void Start()
        {
            base.Start();
            // The panel starts inactive after setup, so it is not visible until Show activates it.
            // OnEnable runs again at that point.
            gameObject.SetActive (false);

            for (int i = 0; i < scenarioButtonGroup.GetChildCount(); ++i)
            {
                var button = scenarioButtonGroup.GetChildByIndex(i);
                // Copies the loop index so each listener captures its own value. The button at
                // index i stands for the difficulty whose int value is i.
                var closure_i = i;
                button.onFocused.AddListener (() => { if (m_canInteract) { SetDifficulty((BCDungeon.DungeonDifficulty)closure_i); } });
                // A joypad selection on a difficulty moves focus straight to the Enter button.
                button.onSelectedJoypad.AddListener (() => { if (m_canInteract) { enterButton.TakeFocus(); } });

                // All difficulty buttons start hidden. Show enables the allowed range.
                button.gameObject.SetActive (false);
                scenarioButtons.Add (button);
            }
        }

        protected override void OnEnable() {
            base.OnEnable ();
            // Re-evaluated on each activation, so the party button appears once "partySelect"
            // becomes unlocked.
            changePartyButton.gameObject.SetActive (ProgressionRecord.IsUnlocked ("partySelect"));
        }

        protected override void OnDestroy()
        {
            base.OnDestroy ();
            SimpleEventSystem.Instance.DeregisterEventListener ("caughtUIInputBlock", OnCaughtUIInputBlock);

            if (current == this) {
                current = null;
            }
        }

        public void Show(Dungeon dungeonToShow)
        {
            if (dungeonToShow != null) {
                gameObject.SetActive (true);
                // In New Game Plus without the debug unlock, skip=1 and enable=Count, so button 0
                // is hidden and the rest show. Without New Game Plus, skip=0 and enable is
                // Difficulty3's int value, so only buttons below it show. With the debug unlock,
                // every button shows.
                int difficultiesToSkip = (!GlobalVars.Instance.debugUnlockDungeonDifficulties && GameState.Instance.IsNewGamePlus()) ? 1 : 0;
                int difficultiessToEnable = ((GlobalVars.Instance.debugUnlockDungeonDifficulties || GameState.Instance.IsNewGamePlus()) ? scenarioButtons.Count : (int)BCDungeon.DungeonDifficulty.Difficulty3);
                for (var i = 0; i < scenarioButtons.Count; ++i) {
                    scenarioButtons [i].gameObject.SetActive (i >= difficultiesToSkip && i < difficultiessToEnable);
                }

                m_currentDungeon = dungeonToShow;
                // New Game Plus starts at Difficulty2 instead of Difficulty1. The button selection
                // is only updated here when a saved run calls SetDifficulty below.
                m_currentDifficulty = GameState.Instance.IsNewGamePlus() ? BCDungeon.DungeonDifficulty.Difficulty2 : BCDungeon.DungeonDifficulty.Difficulty1;

                // Make sure the focus is in a valid place.
                uiRoot.ClearLastFocus ();
                scenarioButtonGroup.DeselectButtons ();

                // A dungeon counts as completed when its "dungeonComplete" gameplay stat is above
                // zero. This switches the Enter label to Revisit.
                bool completed = Singleton<GameState>.Instance.GetGameplayStat ("dungeonComplete", m_currentDungeon.dungeonId, string.Empty) > 0;

                bool hasSavedDungeon = DungeonMaster.Instance.HasSavedDungeon(m_currentDungeon.dungeonId);
                // A saved run that is already complete is discarded, so the panel offers a fresh
                // entry instead of Continue.
                if (hasSavedDungeon && DungeonMaster.Instance.GetSavedDungeon(m_currentDungeon.dungeonId).isComplete)
                {
                    DungeonMaster.Instance.ResetDungeon(m_currentDungeon.dungeonId);
                    hasSavedDungeon = false;
                }

                // With a saved run, Continue and Reset replace Enter. The arrows are hidden and
                // the difficulty buttons are disabled, so the difficulty stays locked to the saved
                // run.
                enterButton.gameObject.SetActive(!hasSavedDungeon);
                continueButton.gameObject.SetActive(hasSavedDungeon);
                resetButton.gameObject.SetActive(hasSavedDungeon);

                leftArrow.gameObject.SetActive(!hasSavedDungeon);
                rightArrow.gameObject.SetActive(!hasSavedDungeon);

                for (var i = 0; i < scenarioButtons.Count; ++i) 
                {
                    scenarioButtons[i].SetUIEnabled(!hasSavedDungeon);
                }

                var heroes = GameState.Instance.GetPartyHeroes();
                int j = 0;
                // j carries over between the two loops. The first fills min(heroes, slots)
                // portraits and the second hides the rest. For example, with 3 heroes and 4 slots,
                // slots 0–2 show and slot 3 is hidden; heroes beyond the slot count are not shown.
                for (; j < heroes.Count && j < heroImages.Count; ++j) 
                {
                    heroImages[j].gameObject.SetActive(true);
                    heroImages[j].sprite = heroes[j].record.dungeonInfoSprite;
                }

                for (; j < heroImages.Count; ++j)
                    heroImages[j].gameObject.SetActive (false);

                if (hasSavedDungeon)
                {
                    // Restores the saved run's difficulty. SetDifficulty also marks the matching
                    // button and refreshes UpdateState.
                    SetDifficulty(DungeonMaster.Instance.GetSavedDifficulty(m_currentDungeon.dungeonId));

                } 
                else 
                {
                    TMPro.TextMeshProUGUI buttonText = enterButton.gameObject.FindChildByName ("ButtonText").GetComponent<TMPro.TextMeshProUGUI>();
                    buttonText.text = completed ? Localization.Instance.Get ("DungeonInfoUI/Revisit") : Localization.Instance.Get ("DungeonInfoUI/Enter");

                }

                scenarioButtonGroup.TakeFocus ();
                uiRoot.PlaySound ("enter_dungeon_in");

                // Re-enables input after an earlier Hide or EnterDungeon and schedules a redraw.
                m_canInteract = true;
                m_isDirty = true;
            } else {
                // A null dungeon is treated as a request to close.
                Hide ();
            }
        }

        public void Hide() {
            // Only the first Hide after a Show has an effect. Later calls neither replay the sound
            // nor move m_hideTime.
            if (m_canInteract) {
                uiRoot.PlaySound ("enter_dungeon_out");

                m_canInteract = false;
                m_currentDungeon = null;

                m_isDirty = true;
                m_hideTime = Time.unscaledTime;
            }
        }

        void SetDifficulty(BCDungeon.DungeonDifficulty newDifficulty) {
            m_currentDifficulty = newDifficulty;
            m_isDirty = true;

            for (var i = 0; i < scenarioButtons.Count; ++i) {
                // Exactly the button whose index equals the difficulty's int value is marked
                // selected.
                scenarioButtons [i].selected = i == (int)m_currentDifficulty;
            }
            UpdateState ();
        }

        void SetDifficultyByDelta(int delta) {
            // A visible Continue button means a saved run is locked in, so arrow input is ignored.
            if (continueButton.gameObject.activeSelf)
                return;

            // Finds the list position of the current difficulty, which the wrap-around step below
            // starts from.
            int index = 0;
            for (; index < difficultyValues.Count; ++index) {
                if (difficultyValues [index] == m_currentDifficulty) 
                    break;
            }

            int nextIndex = index;
            // Steps with wrap-around, skipping hidden buttons. For example, with 4 values at index
            // 1 and delta −1, the step goes to 0; if button 0 is hidden (New Game Plus), the next
            // step is (0−1+4)%4=3. It stops at the first available value or after a full circle
            // back to the start.
            do {
                nextIndex = (nextIndex + delta + difficultyValues.Count) % difficultyValues.Count;
            } while (nextIndex != index && !IsDifficultyAvailable (difficultyValues [nextIndex]));
            if (nextIndex == index || !IsDifficultyAvailable (difficultyValues [nextIndex]))
                return;
            SetDifficulty (difficultyValues [nextIndex]);
        }

        bool IsDifficultyAvailable(BCDungeon.DungeonDifficulty difficulty) {
            // A difficulty is available only if its button index is in range and the button is
            // active, which Show decides.
            int buttonIndex = (int)difficulty;
            return buttonIndex >= 0 && buttonIndex < scenarioButtons.Count && scenarioButtons [buttonIndex].gameObject.activeSelf;
        }

        void UpdateState() {
            // The state changes only while focus is inside one of the two groups. Otherwise the
            // previous state is kept.
            if (scenarioButtonGroup.ContainsCurrentFocus ()) {
                m_state = DungeonInfoState.SelectDifficulty;
            } else if (enterButtonGroup.ContainsCurrentFocus ()) {
                m_state = DungeonInfoState.EnterDungeon;
            }

            encounterBannerAnimation.SetBool ("Active", m_state == DungeonInfoState.SelectDifficulty);
            enterBannerAnimation.SetBool ("Active", m_state == DungeonInfoState.EnterDungeon);

            // Shows the reset warning when the difficulty's int value exceeds
            // maxDungeonDifficultyAllowingSaves.
            deathResetWarning.SetActive((int)m_currentDifficulty > GlobalVars.Instance.maxDungeonDifficultyAllowingSaves);
        }

        void EnterDungeonPressed()
        {
            // Selection is cleared before the guard, so even an ignored press leaves both buttons
            // unselected.
            continueButton.selected = false;
            enterButton.selected = false;

            if (!m_canInteract)
                return;

            bool completed = Singleton<GameState>.Instance.GetGameplayStat ("dungeonComplete", m_currentDungeon.dungeonId, string.Empty) > 0;
            // A first visit at Difficulty3 or above asks for confirmation. "Yes" calls
            // EnterDungeon and "No" has no callback, which leaves the panel open.
            var meetsWarnThreshold = m_currentDifficulty >= BCDungeon.DungeonDifficulty.Difficulty3;
            if (!completed && meetsWarnThreshold) {
                UIBehaviourSingleton<PopUpManager>.Instance.ShowYesNoPopup(
                    "Popup/LegendaryDifficultyHeader",
                    "Popup/LegendaryDifficultyBody",
                    EnterDungeon,
                    null,
                    false);
            } else {
                EnterDungeon ();
            }
        }

        void EnterDungeon()
        {
            // Blocks further input. m_currentDungeon is kept, so isShown stays true and Update
            // keeps suppressing input schemes rather than deactivating the panel.
            m_canInteract = false;
            uiRoot.PlaySound ("enter_dungeon_confirm");

            // Uses the same "Out" value that UpdateVisual sets when no dungeon is shown.
            dungeonInfoAnimator.SetBool ("Out", false);

            if (m_currentDungeon != null) {
                StartDungeonTransition.Instance.EnterDungeon (m_currentDungeon, m_currentDungeon.starLevel, m_currentDifficulty, false);
            }
        }

        void ResetDungeon()
        {
            resetButton.selected = false;

            if (!m_canInteract)
                return;
            
            // Captured before Hide clears m_currentDungeon, so the popup callbacks still know
            // which dungeon to reopen.
            Dungeon dungeon = m_currentDungeon;
            Hide();
            m_canInteract = false;

            // Either answer reopens the panel through current.Show, which restores m_canInteract.
            UIBehaviourSingleton<PopUpManager>.Instance.ShowYesNoPopup(
                "DungeonInfoUI/ClearDungeonHeader",
                "DungeonInfoUI/ClearDungeonBody",
                () => OnConfirmClear(dungeon),
                () => OnCancelClear(dungeon),
                false);
        }

        /// <summary>
        /// Static and reached through current. After the reset, Show finds no saved run and offers
        /// Enter with the difficulty buttons enabled.
        /// </summary>
        static void OnConfirmClear(Dungeon dungeonToClear)
        {
            DungeonMaster.Instance.ResetDungeon(dungeonToClear.dungeonId);
            current.uiRoot.PlaySound ("enter_dungeon_confirm");

            current.Show (dungeonToClear);
        }

        static void OnCancelClear(Dungeon dungeonToShow)
        {
            current.Show (dungeonToShow);
        }

        void ChangeParty()
        {
            changePartyButton.selected = false;
            // Does nothing while hidden or before "partySelect" is unlocked. Otherwise it closes
            // this panel before opening party selection.
            if (isShown && ProgressionRecord.IsUnlocked ("partySelect")) {
                Hide ();
                PartySelect.Instance.Show ();
            }
        }

        void OnCaughtUIInputBlock(GenericContainer data) {
            int actionId;
            UIAxisDirection axis;
            string componentPath;
            // Acts only when the event data carries all three entries.
            if (data.Get("actionId", out actionId) && data.Get("axis", out axis) && data.Get("componentPath", out componentPath)) {
                switch(m_state) {
                    case DungeonInfoState.SelectDifficulty:
                        if (actionId == (int)RewiredConsts.Action.Menu_Horizontal) {
                            // A negative axis steps down one difficulty; any other direction steps
                            // up.
                            int deltaAxis = axis == UIAxisDirection.Negative ? -1 : 1;
                            SetDifficultyByDelta (deltaAxis);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        void UpdateVisual()
        {
            if (m_currentDungeon != null) 
            {
                // Load the master record and use that to grab the tile art if there is one.
                DungeonRecord record = DungeonRecord.Find(m_currentDungeon.dungeonId);
                // Without a DungeonRecord the banner art is hidden instead of keeping the previous
                // dungeon's sprite.
                if (record != null) 
                {
                    dungeonBannerArt.gameObject.SetActive(true);
                    dungeonBannerArt.sprite = record.tileArt;
                } 
                else 
                {
                    dungeonBannerArt.gameObject.SetActive(false);
                }
                dungeonName.text = m_currentDungeon.dungeonName;
                scenarioDesc.text = m_currentDungeon.scenarioDescription;

                difficultyLabel.text = difficultyLocStrs[m_currentDifficulty];
                // The colour key is the lower-cased enum name, for example "difficulty1".
                difficultyLabel.color = ColorManager.Instance.GetColor (m_currentDifficulty.ToString ().ToLower ());

                float currentPower = GameState.Instance.GetAverageAdjustedPartyLevel ();
                // For example, with encounterLevel 10, a difficulty whose int value is 2 and
                // difficultyCompareMod 1.5, dungeonPower is (10+2)×1.5=18. With a party power of
                // 15, powerDelta is round((15−18)/1.5)=−2.
                float dungeonPower = (m_currentDungeon.m_dungeonDirectorParams.encounterParams.encounterLevel + (int)m_currentDifficulty) * m_currentDungeon.difficultyCompareMod;

                // Determine the challenge relative to our current power levels
                float powerDelta = Mathf.Round((currentPower - dungeonPower) / m_currentDungeon.difficultyCompareMod);

                PlayerChallenge playerChallengeLevel = PlayerChallenge.Level1;
                // powerDelta is a whole number, so the bands are: ≤−4 gives Level6, −3 gives
                // Level5, −2 gives Level4, −1 to 1 gives Level3, 2 gives Level2, and 3 or more
                // keeps Level1. In the example above, −2 gives Level4.
                if (powerDelta <= -4.0f) {
                    playerChallengeLevel = PlayerChallenge.Level6;
                } else if (powerDelta <= -2.5f) {
                    playerChallengeLevel = PlayerChallenge.Level5;
                } else if (powerDelta <= -1.5f) { 
                    playerChallengeLevel = PlayerChallenge.Level4;
                } else if (powerDelta <= 1.0f) {
                    playerChallengeLevel = PlayerChallenge.Level3;
                } else if (powerDelta <= 2.0f) {
                    playerChallengeLevel = PlayerChallenge.Level2;
                }

                this.playerChallengeLevel.text = challengeLocStrs [playerChallengeLevel];
                // The colour key is "playerchallenge" followed by the enum's int value plus one.
                this.playerChallengeLevel.color = ColorManager.Instance.GetColor ("playerchallenge" + (((int)playerChallengeLevel) + 1));

                // There is at most one reward, the completion bag for the current difficulty, so
                // this count is 0 or 1.
                int numRewardItems = 0;

                if (m_currentDungeon.GetCompletionRewardBag (m_currentDifficulty) != null) {
                    numRewardItems += 1;
                }

                // Ensure we have enough reward items in the scene.
                while (rewardItems.Count < numRewardItems) {
                    RewardSlotUI newItem = GameObject.Instantiate (m_rewardTemplateItem, m_rewardTemplateItem.transform.parent, false);
                    rewardItems.Add(newItem);
                }

                // Update visible items
                int itemIndex = 0;
                // Each visible slot shows the same completion bag, at its default rarity.
                for (; itemIndex < numRewardItems; ++itemIndex) {
                    ItemRecord bag = m_currentDungeon.GetCompletionRewardBag (m_currentDifficulty);
                    rewardItems [itemIndex].gameObject.SetActive (true);
                    rewardItems [itemIndex].record = bag;
                    rewardItems [itemIndex].rarity = bag.defaultRarity;
                }

                // Hide other items
                for (; itemIndex < rewardItems.Count; ++itemIndex) {
                    rewardItems [itemIndex].gameObject.SetActive (false);
                }

                // "Out" is true while a dungeon is shown and false otherwise.
                dungeonInfoAnimator.SetBool ("Out", true);
            } else {
                dungeonInfoAnimator.SetBool ("Out", false);
            }
        }

        void Update()
        {
            if (m_isDirty) 
            {
                UpdateVisual();
                m_isDirty = false;
            }

            if (isShown) 
            {
                // While shown, every input scheme except Default is suppressed each frame.
                InputSchemeManager.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, 3);
            } 
            else if ((m_hideTime + TimeToDisable) < Time.unscaledTime) 
            {
                // Deactivation waits TimeToDisable unscaled seconds after the last effective Hide.
                this.gameObject.SetActive(false);
            }
        }
    }
}
