/*
 * Drives a singleton arena menu that moves between closed, score-card, difficulty-select,
 * reward-list and combat states. Go* calls and Close set the private state property. Its setter
 * toggles the three panel animators and focus, then either refreshes at once through UpdateState
 * or, when a visible panel is being hidden, arms a one-second countdown that Update runs down
 * before refreshing. UpdateState fills pooled entries from the modes and rewards passed in last,
 * so GoDifficulty or GoRewards must supply them first. Confirming an unlocked difficulty fades out
 * and hands the run to BattleArenaManager, and the combat-complete event closes the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
    public class ArenaUI : UIBehaviourSingleton<ArenaUI>
    {
        /// <summary>
        /// Active UI state of the menu
        /// </summary>
        private enum ArenaState
        {
            Closed, // Completely Closed and inactive.
            ScoreOnly, // Only the score card is shown

            DifficultySelect, // Top level of menu
            Rewards, // Reward list

            Combat // Show while fighting
        }
        /// <summary>
        /// Backing value for state; always write through the state property so the animators, focus
        /// and refresh stay in step with it.
        /// </summary>
        private ArenaState m_state = ArenaState.Closed;
        
        private static LocString completionLocStr
        {
            get;
            set;
        }
        /// <summary>
        /// Assigning the current value does nothing. Example: Rewards to ScoreOnly keeps a panel
        /// visible, so UpdateState runs at once; Rewards to Closed, or DifficultySelect to Combat,
        /// hides every panel, so the hide animations get one second before UpdateState deactivates
        /// or refreshes the object.
        /// </summary>
        private ArenaState state
        {
            get
            {
                return m_state;
            }
            set
            {
                if (m_state != value)
                {
                    // Captured before the change so the setter can tell whether a visible panel is
                    // being hidden.
                    bool wasShowing = ShownInThisState();
                    m_state = value;

                    difficultyAnimator.SetBool("Show", state == ArenaState.DifficultySelect);
                    rewardAnimator.SetBool("Show", state == ArenaState.Rewards);
                    // The score card stays up in every shown state, underneath the difficulty and
                    // reward panels too.
                    scoreCardAnimator.SetBool("Show", state != ArenaState.Closed && state != ArenaState.Combat);
                    // Only the two interactive panels take input focus; ScoreOnly is visible but
                    // not focusable.
                    uiRoot.focusable = (state == ArenaState.DifficultySelect) || (state == ArenaState.Rewards);

                    if (wasShowing && !ShownInThisState())
                    {
                        // Our animations are not currently reversible, so we need to let the last one play out before we update.
                        // The timer is set to the length of the animation.
                        m_waitToRefreshState = 1.0f;
                    }
                    else
                    {
                        UpdateState();
                    }
                }
            }
        }

        private AirshipUIRoot uiRoot
        {
            get;
            set;
        }
        private Animator difficultyAnimator;
        private Animator rewardAnimator;
        private Animator scoreCardAnimator;

        private AirshipButton beginBattleButton;
        private AirshipButton backFromFightsButton;
        private AirshipButtonGroup difficultiesButtonGroup;
        private AirshipButtonGroup rewardsButtonGroup;
        private ItemDetailsUI rewardItemDetailsUI;
        private TMPro.TextMeshProUGUI completionText;
        private TMPro.TextMeshProUGUI recordText;
        private TMPro.TextMeshProUGUI lastText;
        private CommandButtonBar rewardsCommandBar;
        private GameObject itemDetailsCompletionCheck;

        /// <summary>
        /// Pooled entry widgets, grown on demand in UpdateState and reused on later openings;
        /// surplus ones are hidden rather than destroyed.
        /// </summary>
        private List<ArenaDifficultyEntryUI> difficultyEntryUIs;
        private List<ArenaRewardListEntry> rewardEntryUIs;
        private int m_difficultyEntriesNum = 0;
        private int m_rewardEntriesNum = 0;
        /// <summary>
        /// Set only by GoDifficulty and read by UpdateState while in DifficultySelect.
        /// </summary>
        private BattleArenaParams[] battleArenaModes;
        /// <summary>
        /// Set by GoDifficulty or GoRewards, listed in the Rewards state and passed to
        /// BattleArenaManager.Run when a battle starts.
        /// </summary>
        private BattleArenaRewards battleArenaRewards;
        /// <summary>
        /// The difficulty entry focused last; OnBeginBattle does nothing while this is null, so an
        /// entry must be focused before a battle can start.
        /// </summary>
        private ArenaDifficultyEntryUI currentEntry;

        private static LocString recordScoreLocStr
        {
            get;
            set;
        }
        private static LocString lastScoreLocString
        {
            get;
            set;
        }

        protected override void Awake()
        {
            // These localized strings are static, so they are created once and shared by any later
            // instance.
            if (completionLocStr == null) completionLocStr = new LocString("BattleArena/CompletionPercent");
            if (recordScoreLocStr == null) recordScoreLocStr = new LocString("BattleArena/Score/Record");
            if (lastScoreLocString == null) lastScoreLocString = new LocString("BattleArena/Score/Last");

            base.Awake();
            UIBehaviourSingleton<ArenaUI>.RegisterSingletonInstance(this);

            difficultyEntryUIs = new List<ArenaDifficultyEntryUI>();
            rewardEntryUIs = new List<ArenaRewardListEntry>();
            
            uiRoot = gameObject.GetComponent<AirshipUIRoot>();
            // Back on the root walks the menu one level out through OnBackPressed.
            uiRoot.AddInputCallback(RewiredConsts.Action.Back, UIKeyState.Pressed, OnBackPressed);
            
            GameObject difficultyAnimatorGO = gameObject.FindChildByName("DifficultyAnimator", true);
            if (difficultyAnimatorGO != null) difficultyAnimator = difficultyAnimatorGO.GetComponent<Animator>();

            GameObject rewardAnimatorGO = gameObject.FindChildByName("RewardAnimator", true);
            if (rewardAnimatorGO != null) rewardAnimator = rewardAnimatorGO.GetComponent<Animator>();

            GameObject scoreCardGO = gameObject.FindChildByName("ScoreCardGroup", true);
            if (scoreCardGO != null) scoreCardAnimator = scoreCardGO.GetComponent<Animator>();


            GameObject confirmButtonGO = gameObject.FindChildByName("ConfirmButton", true);
            if (confirmButtonGO != null)
            {
                beginBattleButton = confirmButtonGO.GetComponent<AirshipButton>();
                beginBattleButton.onSelected.AddListener(OnBeginBattle);
                // Back while the begin button has focus returns focus to the difficulty list
                // instead of leaving the menu.
                beginBattleButton.AddInputCallback(RewiredConsts.Action.Back, UIKeyState.Pressed, delegate { difficultiesButtonGroup.TakeFocus(); });
            }

            GameObject backButtonGO = gameObject.FindChildByName("BackButton", true);
            if (backButtonGO != null)
            {
                backFromFightsButton = backButtonGO.GetComponent<AirshipButton>();
                backFromFightsButton.onSelected.AddListener(OnBackPressed);
            }

            GameObject difficultiesButtonGroupGO = gameObject.FindChildByName("DifficultiesGroup", true);
            if (difficultiesButtonGroupGO != null)
            {
                difficultiesButtonGroup = difficultiesButtonGroupGO.GetComponent<AirshipButtonGroup>();
            }

            GameObject rewardsGO = gameObject.FindChildByName("RewardItems", true);
            if (rewardsGO != null)
            {
                rewardsButtonGroup = rewardsGO.GetComponent<AirshipButtonGroup>();
            }

            GameObject completionGO = gameObject.FindChildByName("TextMeshPro_Completion", true);
            if (completionGO != null)
            {
                completionText = completionGO.GetComponent<TMPro.TextMeshProUGUI>();
            }

            GameObject recordGO = gameObject.FindChildByName("TextMeshPro_record", true);
            if (recordGO != null)
            {
                recordText = recordGO.GetComponent<TMPro.TextMeshProUGUI>();
            }

            GameObject lastGO = gameObject.FindChildByName("TextMeshPro_last", true);
            if (lastGO != null)
            {
                lastText = lastGO.GetComponent<TMPro.TextMeshProUGUI>();
            }

            GameObject name1GO = gameObject.FindChildByName("TextMeshPro_BattleMarks1", true);
            if (name1GO != null)
            {
                name1GO.GetComponent<TMPro.TextMeshProUGUI>().characterSpacing = 0;
            }
            GameObject name2GO = gameObject.FindChildByName("TextMeshPro_BattleMarks2", true);
            if (name2GO != null)
            {
                name2GO.GetComponent<TMPro.TextMeshProUGUI>().characterSpacing = 0;
            }

            GameObject itemDetailsGO = gameObject.FindChildByName("ItemDetailsUI", true);
            if (itemDetailsGO != null)
            {
                rewardItemDetailsUI = itemDetailsGO.GetComponent<ItemDetailsUI>();
                // Its visibility is set for each focused reward in OnRewardUIFocused.
                itemDetailsCompletionCheck = itemDetailsGO.FindChildByName("CompletionCheck", true);
            }

            GameObject commandBarGO = gameObject.FindChildByName("CommandButtonBar", true);
            if (commandBarGO != null)
            {
                rewardsCommandBar = commandBarGO.GetComponent<CommandButtonBar>();
            }
            var scaler = this.GetComponent<UnityEngine.UI.CanvasScaler>();
            scaler.matchWidthOrHeight = 0.72f;

            // The menu starts hidden, and Update does not run until a Go* call reactivates the
            // object.
            gameObject.SetActive(false);
            Debug.Log("ARENAUI: FINISHED AWAKE.");
        }

        protected override void Start()
        {
            base.Start();
            // Combat completion is reported through this event to OnCombatComplete.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("worldmapCombatComplete", OnCombatComplete);
            Debug.Log("ARENAUI: FINISHED START.");
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Debug.Log("ARENAUI: ENABLED.");
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Debug.Log("ARENAUI: DISABLED.");
        }

        protected override void OnDestroy()
        {
            // Undoes the event registration from Start and the singleton registration from Awake.
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("worldmapCombatComplete", OnCombatComplete);
            UIBehaviourSingleton<ArenaUI>.DeregisterSingletonInstance(this);
            base.OnDestroy();
        }

        /// <summary>
        /// -1 means no refresh is pending. A positive value counts down in unscaled time, so
        /// pausing does not stall it, and reaching 0 calls UpdateState, which resets it to -1.
        /// </summary>
        private float m_waitToRefreshState;
        private void Update()
        {
            if (m_waitToRefreshState >= 0)
            {
                // Clamped at 0 so the equality test below fires exactly once. Example: armed at
                // 1.0, about sixty frames of 0.0167 s bring it to 0.
                m_waitToRefreshState = Mathf.Max(m_waitToRefreshState-Time.unscaledDeltaTime, 0);
                if (m_waitToRefreshState == 0)
                {
                    UpdateState();
                }
            }

            if (state != ArenaState.Closed)
            {
                // Reapplied every frame while the object is active and the menu is not closed,
                // keeping the Back action of the default scheme out of the suppression.
                Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, RewiredConsts.Action.Back);
            }
        }

        private void OnBackPressed()
        {
            // Combat and Closed ignore Back. Both panels fall back to the score card, and Back
            // from the score card closes the menu.
            switch(state)
            {
                case ArenaState.DifficultySelect:
                    GoScoreOnly();
                    break;

                case ArenaState.Rewards:
                    GoScoreOnly();
                    break;

                case ArenaState.ScoreOnly:
                    Close();
                    break;
            }
        }

        private bool ShownInThisState()
        {
            // Combat counts as not shown, so entering combat waits for the hide animations just as
            // closing does.
            return state != ArenaState.Closed && state != ArenaState.Combat;
        }
        
        private void OnBeginBattle()
        {
            // Needs a focused entry and refuses a second start while in combat. A locked
            // difficulty is ignored silently here, while joypad selection of one plays a cancel
            // sound.
            if (state != ArenaState.Combat && currentEntry != null)
            {
                if (currentEntry.data.IsUnlocked())
                {
                    currentEntry.Confirm();

                    beginBattleButton.selected = false;
                    // Combat hides the panels, but UpdateState deactivates the object only for
                    // Closed, so the object stays active and the coroutine keeps running.
                    state = ArenaState.Combat;

                    StartCoroutine(beginBattle());
                }
            }
        }

        private IEnumerator beginBattle()
        {
            // When started from OnBeginBattle the state is already Combat, and the setter ignores
            // the repeat.
            state = ArenaState.Combat;
            
            if (BehaviourSingleton<StoryPopupManager>.Exists)
            {
                BehaviourSingleton<StoryPopupManager>.Instance.ClearAndClose();
            }

            if (UIBehaviourSingleton<NPCChoicesUI>.Exists)
            {
                UIBehaviourSingleton<NPCChoicesUI>.Instance.Clear();
            }

            AkSoundEngine.PostEvent("start_game", this.gameObject);

            // The fade and the wait both last one second, so the scene change starts behind a
            // fully black screen.
            BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(1.0f);
            yield return new WaitForRealSeconds(1.0f);

            // Start the process...
            SceneLoadInfo sceneInfo = new SceneLoadInfo(currentEntry.data.m_sceneInfoName, currentEntry.data.m_sceneInfoAssetBundle);
            // m_timeLimit is multiplied by 60 before the handoff, so a value of 5 passes 300.
            BattleArenaManager.Instance.Run(currentEntry.data, battleArenaRewards, currentEntry.data.m_timeLimit * 60, sceneInfo);

            // One frame after Run, the fade is cleared with both arguments zero.
            yield return null;
            BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(0.0f, 0.0f);
        }

        private void OnCombatComplete(GenericContainer data)
        {
            // Only a combat started from this menu closes it; completions that arrive in any other
            // state are ignored. Combat is not a shown state, so Closed deactivates the object
            // without the one-second delay.
            if (state == ArenaState.Combat)
            {
                state = ArenaState.Closed;
            }
        }

        public bool IsShowingMenu()
        {
            // ScoreOnly is not counted as a menu here, while Combat is.
            return state == ArenaState.DifficultySelect || state == ArenaState.Rewards || state == ArenaState.Combat;
        }

        
        public void GoDifficulty(BattleArenaParams[] modes, BattleArenaRewards rewards)
        {
            // Calling again while already in DifficultySelect keeps the earlier modes and does not
            // repopulate the list.
            if (state != ArenaState.DifficultySelect)
            {
                battleArenaModes = modes;
                battleArenaRewards = rewards;

                gameObject.SetActive(true);
                state = ArenaState.DifficultySelect;
            }
        }

        public void GoRewards(BattleArenaRewards rewards)
        {
            if (state != ArenaState.Rewards)
            {
                // Only the rewards are replaced; the difficulty modes from the last GoDifficulty
                // stay.
                battleArenaRewards = rewards;

                gameObject.SetActive(true);
                state = ArenaState.Rewards;
            }
        }

        public void GoScoreOnly()
        {
            // There is no guard: from ScoreOnly the setter ignores the repeat, and from a panel it
            // refreshes at once because the score card stays visible.
            gameObject.SetActive(true);
            state = ArenaState.ScoreOnly;
        }

        /// <summary>
        /// Close the menu, completely.
        /// </summary>
        public void Close()
        {
            // From a panel or the score card this hides after the one-second delay; from Combat
            // the object is deactivated at once.
            state = ArenaState.Closed;
        }

        private void UpdateState()
        {
            // Cancels any pending countdown so Update does not refresh a second time.
            m_waitToRefreshState = -1;
            if (state == ArenaState.Closed)
            {
                gameObject.SetActive(false);
            }
            else
            {
                Debug.Log("ARENAUI: Updating state: " + state);
                gameObject.SetActive(true);
                // The record and last score labels are rewritten in every state but Closed, Combat
                // included.
                recordText.text = recordScoreLocStr.Format(Singleton<GameState>.Instance.GetGameplayStat("battleArenaRecord"));
                lastText.text = lastScoreLocString.Format(Singleton<GameState>.Instance.GetGameplayStat("battleArenaLast"));

                if (state == ArenaState.DifficultySelect)
                {
                    int i = 0;
                    // i is shared with the hiding loop below, so hiding starts right after the
                    // last populated entry.
                    for (; i < battleArenaModes.Length; i++)
                    {
                        // Make sure we have enough entries
                        while (difficultyEntryUIs.Count <= i)
                        {
                            // Example: the first open with 3 modes creates 3 buttons; a later open
                            // with 2 reuses the first two and hides the third. Listeners are
                            // attached only when a button is created, and each one captures its
                            // own entry.
                            AirshipButton uiRef = difficultiesButtonGroup.AddButton(null);
                            ArenaDifficultyEntryUI comp = uiRef.GetComponent<ArenaDifficultyEntryUI>();
                            comp.gameObject.SetActive(true);

                            uiRef.onFocused.AddListener(() => { OnDifficultyUIFocused(comp); });
                            uiRef.onSelectedUpdateViaJoypad.AddListener(() => { OnDifficultyUISelected(comp); });
                            // A double click begins the battle with whichever entry is current,
                            // just like the begin button.
                            uiRef.onDoubleLeftClick.AddListener(OnBeginBattle);
                            difficultyEntryUIs.Add(comp);
                        }

                        // Update values
                        difficultyEntryUIs[i].gameObject.SetActive(true);
                        difficultyEntryUIs[i].Populate(battleArenaModes[i]);
                    }

                    // Hide remaining ones
                    for (; i < difficultyEntryUIs.Count; i++)
                    {
                        difficultyEntryUIs[i].gameObject.SetActive(false);
                    }
                    // Focus moves to the list on every refresh of this state.
                    difficultiesButtonGroup.TakeFocus();
                }
                else if (state == ArenaState.Rewards)
                {
                    // The command bar is rebuilt on every refresh, so Back is listed exactly once.
                    rewardsCommandBar.Clear();
                    rewardsCommandBar.AddOption(RewiredConsts.Action.Back, "Menus/Back", OnBackPressed);

                    // numBonus counts completed rewards for the percentage: 3 of 4 gives 75, and 1
                    // of 3 gives 33 because the cast truncates.
                    int numBonus = 0;
                    int i = 0;
                    for (; i < battleArenaRewards.m_entries.Length; i++)
                    {
                        // Make sure we have enough entries
                        while (rewardEntryUIs.Count <= i)
                        {
                            AirshipButton uiRef = rewardsButtonGroup.AddButton(null);
                            ArenaRewardListEntry rewardUIEntry = uiRef.GetComponent<ArenaRewardListEntry>();
                            rewardUIEntry.gameObject.SetActive(true);
  
                            rewardUIEntry.button.onFocused.AddListener(() => { OnRewardUIFocused(rewardUIEntry); });
                            rewardEntryUIs.Add(rewardUIEntry);
                        }

                        // Update values
                        BattleArenaRewardEntry entry = battleArenaRewards.m_entries[i];
                        rewardEntryUIs[i].gameObject.SetActive(true);
                        // Completion is checked against this reward set's m_uniqueId.
                        bool complete = BattleArenaManager.Instance.HasUnlockedReward(entry, battleArenaRewards.m_uniqueId);
                        rewardEntryUIs[i].Populate(entry, complete);
                        if (complete)
                        {
                            numBonus++;
                        }
                    }

                    // Clear remaining ones
                    for (; i < rewardEntryUIs.Count; i++)
                    {
                        rewardEntryUIs[i].gameObject.SetActive(false);
                    }

                    // Bonus completion
                    completionText.text = completionLocStr.Format((int)((float)numBonus / (float)battleArenaRewards.m_entries.Length * 100.0f));

                    rewardsButtonGroup.TakeFocus();
                }
            }
        }

        private void OnRewardUIFocused(ArenaRewardListEntry entry)
        {
            // Items fill the details panel with their record, minimum power level and default
            // rarity, and a found perk point clears it. Other types and records that are not found
            // leave the panel as it was.
            switch (entry.data.type)
            {
                case BattleArenaRewardEntry.RewardType.Item:
                    ItemRecord foundItem = BaseRecord<ItemRecord>.Find(entry.data.id);
                    if (foundItem != null)
                    {
                        rewardItemDetailsUI.data = foundItem;
                        rewardItemDetailsUI.itemPowerLevelPreview = foundItem.minItemPowerLevel;
                        rewardItemDetailsUI.itemRarityPreview = foundItem.defaultRarity;
                    }
                    break;

                case BattleArenaRewardEntry.RewardType.AwardablePerkPoint:
                    AwardablePerkPointRecord foundPerk = BaseRecord<AwardablePerkPointRecord>.Find(entry.data.id);
                    if (foundPerk != null)
                    {
                        rewardItemDetailsUI.data = null;
                    }
                    break;
            }

            // The check mark follows the entry's completion whatever the reward type.
            itemDetailsCompletionCheck.SetActive(entry.complete);

        }

        private void OnDifficultyUIFocused(ArenaDifficultyEntryUI entry)
        {
            currentEntry = entry;
            // Focusing an entry makes it both current and selected, so the begin button acts on
            // whatever the player last moved to.
            entry.button.selected = true;
        }

        private void OnDifficultyUISelected(ArenaDifficultyEntryUI entry)
        {
            // Joypad selection first makes the entry current, just as focusing it does.
            OnDifficultyUIFocused(entry);

            if (currentEntry.data.IsUnlocked())
            {
                currentEntry.Confirm();
                // Focus moves to the begin button, where Back returns it to the list.
                beginBattleButton.TakeFocus();
            }
            else
            {
                entry.button.sounds.PlayCancelSound();
            }
        }
    }
}
