/*
 * Runs a beastmaster quest panel with two views: a board of quests sorted by target level, and a
 * details page where a killed quest's reward can be claimed. All switching goes through the
 * private state property (Hidden, Board, Details, Hiding). Each change sets the GameObject's
 * active flag, focusability, the animator's "Show" flag, which container is active and the command
 * bar's Back option. Show enters Board. Hide enters Hiding and records the unscaled time, and
 * Update moves on to Hidden once HIDE_TIME has passed. Activation triggers OnEnable, which
 * rebuilds the board; picking an entry stores the quest and fills the details view.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using TMPro;

namespace BC
{

public class BeastmasterUI : UIBehaviourSingleton<BeastmasterUI>
{
    /// <summary>
    /// Unscaled seconds that Update waits in the Hiding state before it calls FinishHide, so
    /// time-scale changes do not stretch or shrink the wait.
    /// </summary>
    private const float HIDE_TIME = 1.5f;

    [SerializeField] private AirshipUIContainer m_boardContainer;
    [SerializeField] private AirshipUIContainer m_detailsContainer;
    [SerializeField] private AirshipButtonGroup m_beastsEntryGroup;

    [SerializeField] private TextMeshProUGUI m_entryHeader;
    [SerializeField] private TextMeshProUGUI m_entryBody;

    [SerializeField] private ItemDetailsUI m_rewardDetails;

    [SerializeField] private GameObject m_goldRewardContainer;
    [SerializeField] private GameObject m_shadowCoinRewardContainer;

    [SerializeField] private AirshipButton m_completeButton;

    [SerializeField] private CommandButtonBar m_commandBar;
    
    [SerializeField] private GameObject m_huntPortraitContainer1;
    [SerializeField] private UnityEngine.UI.Image m_huntPortraitArt1;

    [SerializeField] private GameObject m_huntPortraitContainer2;
    [SerializeField] private UnityEngine.UI.Image m_huntPortraitArt2;

    /// <summary>
    /// Pooled entry widgets, kept in the same order as the sorted quest list. PopulateBoard only
    /// grows this list; spare entries are deactivated rather than destroyed.
    /// </summary>
    private List<BeastmasterQuestEntryUI> m_beastmasterEntryUIs;
    /// <summary>
    /// Time.unscaledTime at the moment Hide entered Hiding; Update measures HIDE_TIME from here.
    /// </summary>
    private float m_lastHideTime;

    /// <summary>
    /// Quest shown in the details view. OnEntrySelected sets it and Back from Details clears it.
    /// PopulateDetails and OnCompleteButton read it without a null check, so they assume Details
    /// was entered through an entry.
    /// </summary>
    private BeastmasterQuestRecord m_selectedQuest;

    /// <summary>
    /// Hiding keeps the GameObject active so the hide animation can play, while IsShown already
    /// reports false.
    /// </summary>
    private enum BeastmasterUIState
    {
        Hidden,
            Board,
            Details,
            Hiding,
    }

    private BeastmasterUIState m_state;
    /// <summary>
    /// Side effects run only on a real change; assigning the current value does nothing. m_state is
    /// written first, so IsShown and OnEnable see the new value.
    /// </summary>
    private BeastmasterUIState state
    {
        get
        {
            return m_state;
        }
        set
        {
            if (m_state != value)
            {
                m_state = value;
                {
                    // Activating here triggers OnEnable, which reads the already-updated state.
                    // For example, Hidden to Board sets m_state to Board, then SetActive(true)
                    // runs OnEnable, which calls PopulateBoard. Going from Hiding back to Board
                    // leaves the object active, so OnEnable does not run and the board is not
                    // rebuilt.
                    gameObject.SetActive(state != BeastmasterUIState.Hidden);
                    uiRoot.focusable = this.IsShown();
                    animator.SetBool("Show", this.IsShown());
                    //Prevent buttons from working during animations
                    if (this.IsShown())
                    {
                        // Only the container matching the state is active. In Hiding this block is
                        // skipped, so the containers keep whatever was last active while the panel
                        // animates out.
                        m_boardContainer.gameObject.SetActive(state == BeastmasterUIState.Board);
                        m_detailsContainer.gameObject.SetActive(state == BeastmasterUIState.Details);

                        m_commandBar.gameObject.SetActive(true);

                        switch (state)
                        {
                            case BeastmasterUIState.Board:
                                m_boardContainer.TakeFocus();
                                // Clears any highlighted entry so that returning from details
                                // starts with nothing selected.
                                m_beastsEntryGroup.DeselectButtons();

                                m_commandBar.Clear();
                                // Both views bind Back to the same handler; OnBackPressed decides
                                // by state whether to leave details or hide the panel.
                                m_commandBar.AddOption(RewiredConsts.Action.Back, "Menus/Back", OnBackPressed, false);
                                break;
                            case BeastmasterUIState.Details:
                                m_detailsContainer.TakeFocus();

                                m_commandBar.Clear();
                                m_commandBar.AddOption(RewiredConsts.Action.Back, "Menus/Back", OnBackPressed, false);
                                break;
                        }
                    }
                }
            }
        }
    }

    #region Properties
    private AirshipUIRoot uiRoot
    {
        get;
        set;
    }

    private Animator animator
    {
        get;
        set;
    }

    private Animator detailsAnimator
    {
        get;
        set;
    }

    private TextMeshProUGUI goldRewardLabel
    {
        get;
        set;
    }

    private TextMeshProUGUI shadowCoinRewardLabel
    {
        get;
        set;
    }

    #endregion

    #region MonoBehaviour

    //---------------------------------------
    // Awake
    //---------------------------------------
    protected override void Awake()
    {
        base.Awake();
        UIBehaviourSingleton<BeastmasterUI>.RegisterSingletonInstance(this);

        // The root and animator come from this GameObject itself; the state setter uses both on
        // every change.
        this.uiRoot = GetComponent<AirshipUIRoot>();
        this.animator = GetComponent<Animator>();

        // The details container's own animator receives the "claim" and "complete" flags from
        // PopulateDetails.
        detailsAnimator = m_detailsContainer.GetComponent<Animator>();

        m_beastmasterEntryUIs = new List<BeastmasterQuestEntryUI>();
        // Each reward label is the first TextMeshProUGUI found under its container.
        goldRewardLabel = m_goldRewardContainer.GetComponentInChildren<TextMeshProUGUI>();
        shadowCoinRewardLabel = m_shadowCoinRewardContainer.GetComponentInChildren<TextMeshProUGUI>();
    }

    //---------------------------------------
    // Start
    //---------------------------------------
    protected override void Start()
    {
        base.Start();

        {
            // The Back key here and the command bar's Back option both end in OnBackPressed.
            this.uiRoot.AddInputCallback(RewiredConsts.Action.Back, UIKeyState.Pressed, OnBackPressed);
            m_completeButton.onSelected.AddListener(OnCompleteButton);
        }
        // Starts inactive. m_state defaults to Hidden, the enum's first value, so the first Show
        // counts as a change and activates the object.
        this.gameObject.SetActive(false);
    }
    protected override void OnDestroy()
    {
        UIBehaviourSingleton<BeastmasterUI>.DeregisterSingletonInstance(this);
        base.OnDestroy();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The board is rebuilt only when shown. Activation from the state setter happens after
        // m_state is set, so this check passes then.
        if (IsShown())
        {
            PopulateBoard();
        }
    }

    //---------------------------------------
    // Update
    //---------------------------------------
    void Update()
    {
        // Update runs only while the object is active. That covers Hiding, and any case where the
        // object is active while the state is Hidden.
        switch (state)
        {
        case BeastmasterUIState.Hiding:
            // For example, a hide at unscaled time 10.0 calls FinishHide on the first frame at
            // which Slomo reports 1.5 unscaled seconds have passed.
            if (Slomo.HasTimePassedUnscaled(m_lastHideTime, HIDE_TIME))
            {
                this.FinishHide();
            }
            break;
        case BeastmasterUIState.Hidden:
            this.gameObject.SetActive(false);
            break;
        }
    }
    #endregion

    #region Mutators
    /// <summary>
    /// Shows the beastmaster UI.
    /// </summary>
    public void Show()
    {
        // Jumps to Board from any state, including Details or Hiding; the call does nothing when
        // already on Board.
        state = BeastmasterUIState.Board;
    }

    /// <summary>
    /// Hides the beastmaster UI.
    /// </summary>
    public void Hide()
    {
        // Ignored when already Hidden or Hiding, so repeated calls do not restart the timer.
        if (IsShown())
        {
            this.m_lastHideTime = Time.unscaledTime;
            state = BeastmasterUIState.Hiding;
        }
    }

    /// <summary>
    /// Also callable directly to skip the HIDE_TIME wait.
    /// </summary>
    public void FinishHide()
    {
        state = BeastmasterUIState.Hidden;
    }

    #endregion

    #region Accessors
    public bool IsShown()
    {
        return state != BeastmasterUIState.Hidden && state != BeastmasterUIState.Hiding;
    }
    #endregion

    #region Callbacks
    //---------------------------------------
    // OnBackPressed
    //---------------------------------------
    void OnBackPressed()
    {

        // In Details, Back returns to the board and forgets the quest; on the Board it starts
        // hiding. Hidden and Hiding ignore it.
        switch (state)
        {
        case BeastmasterUIState.Details:
            m_selectedQuest = null;
            state = BeastmasterUIState.Board;
            break;
        case BeastmasterUIState.Board:
            this.Hide();
            break;
        }



    }

    /// <summary>
    /// Ascending order of targetLevel. Ties return 0, and List.Sort is unstable, so quests of equal
    /// level may appear in any order.
    /// </summary>
    int SortByLevel(BeastmasterQuestRecord a, BeastmasterQuestRecord b)
    {
        if (a.targetLevel < b.targetLevel)
            return -1;
        else if (a.targetLevel > b.targetLevel)
            return 1;

        return 0;
    }

    private void PopulateBoard()
    {
        // The list returned by All is sorted in place before it is used.
        var questList = BeastmasterQuestRecord.All;
        questList.Sort(SortByLevel);

        // A quest is drawn as unlocked when its levelUnlocked is at or below this value; for
        // example, with a highest level of 12, a quest unlocking at 15 shows as locked.
        int highestUnlockedPartyLevel = GameState.Instance.GetHighestUnlockedHeroLevel();
        float averageAdjustedPartyLevel = GameState.Instance.GetAverageAdjustedPartyLevel();

        while (m_beastmasterEntryUIs.Count < questList.Count)
        {
            // Adds one pooled entry per missing quest, so after this loop there are at least as
            // many widgets as quests.
            AirshipButton btn = m_beastsEntryGroup.AddButton(null);
            var ui = btn.gameObject.GetComponent<BeastmasterQuestEntryUI>();

            // btn and ui are declared inside the loop, so each closure reports its own entry.
            btn.onSelected.AddListener(() => OnEntrySelected(ui));
            btn.onHovering.AddListener(() => btn.TakeFocus());
            m_beastmasterEntryUIs.Add(ui);
        }

        // i is declared outside both loops so that the second loop starts where the first one
        // stopped.
        int i = 0;
        for (; i < questList.Count; i++)
        {
            m_beastmasterEntryUIs[i].Populate(questList[i], questList[i].levelUnlocked <= highestUnlockedPartyLevel, averageAdjustedPartyLevel);
        }

        // Entries beyond the quest count are hidden, not removed.
        for (; i < m_beastmasterEntryUIs.Count; i++)
        {
            m_beastmasterEntryUIs[i].gameObject.SetActive(false);
        }
    }

    private void OnEntrySelected(BeastmasterQuestEntryUI ui)
    {
        // The state changes before the fields are filled, so the details container takes focus
        // first and then receives the quest's content.
        m_selectedQuest = ui.record;
        this.state = BeastmasterUIState.Details;
        PopulateDetails();
    }

    public void PopulateDetails()
    {
        // The flags follow the quest's state: Killed sets "claim" true, Completed sets "complete"
        // true, and any other state leaves both false.
        var questState = BestiaryManager.Instance.GetBeastmasterQuestState(m_selectedQuest);
        detailsAnimator.SetBool("claim", questState == BestiaryManager.BeastmasterQuestState.Killed);
        detailsAnimator.SetBool("complete", questState == BestiaryManager.BeastmasterQuestState.Completed);
        m_entryHeader.text = m_selectedQuest.title;
        m_entryBody.text = m_selectedQuest.description;

        // The button looks enabled only in the Killed state; its label switches to the finished
        // key once the quest is Completed.
        m_completeButton.drawAsDisabled = (questState != BestiaryManager.BeastmasterQuestState.Killed);
        m_completeButton.GetComponentInChildren<TextUIHelper>().key = questState == BestiaryManager.BeastmasterQuestState.Completed ? "BeastmasterUI/QuestComplete" : "BeastmasterUI/Complete";

        // Each portrait slot is shown only when the quest supplies a sprite for it.
        if (m_selectedQuest.portrait1 != null)
        {
            m_huntPortraitContainer1.SetActive(true);
            m_huntPortraitArt1.sprite = m_selectedQuest.portrait1;
        }
        else
        {
            m_huntPortraitContainer1.SetActive(false);
        }

        if (m_selectedQuest.portrait2 != null)
        {
            m_huntPortraitContainer2.SetActive(true);
            m_huntPortraitArt2.sprite = m_selectedQuest.portrait2;
        }
        else
        {
            m_huntPortraitContainer2.SetActive(false);
        }

        // The data is always assigned, even as null. The rarity and power previews are updated
        // only for a non-null item, so otherwise they keep their previous values.
        m_rewardDetails.data = m_selectedQuest.itemReward;
        if (m_selectedQuest.itemReward != null)
        {
            m_rewardDetails.itemRarityPreview = m_selectedQuest.itemReward.defaultRarity;
            m_rewardDetails.itemPowerLevelPreview = m_selectedQuest.itemReward.minItemPowerLevel;
        }


        // A reward row is shown only for a positive amount; for example, 250 gold renders as
        // "<sprite=0> 250" in the "gold" colour.
        if (m_selectedQuest.goldReward > 0)
        {
            m_goldRewardContainer.SetActive(true);
            goldRewardLabel.text = string.Format("<sprite=0> {0}", m_selectedQuest.goldReward);
            goldRewardLabel.color = ColorManager.Instance.GetColor("gold");
        }
        else
        {
            m_goldRewardContainer.SetActive(false);
        }

        if (m_selectedQuest.shadowCoinReward > 0)
        {
            m_shadowCoinRewardContainer.SetActive(true);
            shadowCoinRewardLabel.text = string.Format("<sprite=1> {0}", m_selectedQuest.shadowCoinReward);
            shadowCoinRewardLabel.color = ColorManager.Instance.GetColor("shadowcoin");
        }
        else
        {
            m_shadowCoinRewardContainer.SetActive(false);
        }
    }

    public void OnCompleteButton()
    {
        // The button is deselected before the call. The details are redrawn only when
        // CompleteBeastmasterQuest returns true, so they then show the quest's new state.
        m_completeButton.selected = false;
        if (BestiaryManager.Instance.CompleteBeastmasterQuest(m_selectedQuest))
        {
            PopulateDetails();
        }
    }
    #endregion
}

}
