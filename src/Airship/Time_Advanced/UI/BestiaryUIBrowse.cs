/*
 * Shows the beast catalogue as two-page spreads of icon grids, 32 entries per spread, drawn from
 * BestiaryManager.beastList. Start builds up to 16 icon buttons per page group, wires their focus
 * and select events, and only then marks the page initialised. From that point UpdateVisual draws
 * the spread at spreadIndex. Assigning spreadIndex wraps it around and redraws. ResetPages
 * recomputes the spread count from the beast list size. Selecting an icon raises onEntrySelected
 * with the focused icon's record.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using TMPro;
using System.Collections.Generic;
using System.Collections.ObjectModel;

// NOTE: Always include the namespace "BC"; all scripts are encapsulated in
// this "BC" namespace to avoid conflicts with Unity's "UnityEngine"
// namespace.
namespace BC
{

public class BestiaryUIBrowse : UIBehaviourSingleton<BestiaryUIBrowse>
{
    /// <summary>
    /// Each page is an 8 by 2 grid of 16 icons, so a two-page spread shows 32 beasts.
    /// </summary>
    private const int NumPageRows = 8;
    private const int NumPageColumns = 2;
    private const int NumPageEntries = (NumPageRows * NumPageColumns);
    private const int NumSpreadEntries = (NumPageEntries * 2);

    private bool m_initialized = false;

    /// <summary>
    /// Set only by ResetPages: the ceiling of the beast count over 32. For example, 70 beasts give
    /// 3 spreads.
    /// </summary>
    private int m_maxSpreads;

    [SerializeField] private AirshipButtonGroup m_leftBeastList;
    [SerializeField] private AirshipButtonGroup m_rightBeastList;

    public FighterSelectedEvent onEntrySelected = new FighterSelectedEvent();

    #region Properties
    /// <summary>
    /// The last icon to receive focus; TakeFocus returns to it, and selection reports its record.
    /// </summary>
    private FighterIconUI focusedFighterUI
    {
        get;
        set;
    }

    private AirshipUIContainer uiContainer
    {
        get;
        set;
    }

    public TextMeshProUGUI leftPageNumber
    {
        get;
        private set;
    }

    public TextMeshProUGUI rightPageNumber
    {
        get;
        private set;
    }

    /// <summary>
    /// Icons in creation order, the left group's before the right's; UpdateVisual fills them in
    /// this order.
    /// </summary>
    private List<FighterIconUI> bestiaryEntryUIs
    {
        get;
        set;
    }

    private int m_spreadIndex = 0;
    /// <summary>
    /// Wraps at both ends. With 3 spreads, setting 3 gives 0 and -1 gives 2. Every assignment
    /// redraws.
    /// </summary>
    private int spreadIndex
    {
        get
        {
            return m_spreadIndex;
        }
        set
        {
            if (value < 0)
            {
                value = m_maxSpreads - 1;
            }
            else if (value > m_maxSpreads - 1)
            {
                value = 0;
            }
            m_spreadIndex = value;
            this.UpdateVisual();
        }
    }
    #endregion

    #region MonoBehaviour

    //---------------------------------------
    // Awake
    //---------------------------------------
    protected override void Awake()
    {
        base.Awake();
        UIBehaviourSingleton<BestiaryUIBrowse>.RegisterSingletonInstance(this);

        BestiaryUIBrowse ui = UIBehaviourSingleton<BestiaryUIBrowse>.Instance;

        this.uiContainer = this.GetComponent<AirshipUIContainer>();

        this.bestiaryEntryUIs = new List<FighterIconUI>();

        // Page number labels are looked up by child name under this object.
        leftPageNumber = gameObject.FindChildByName("LeftPageNumber", true).GetComponent<TextMeshProUGUI>();
        rightPageNumber = gameObject.FindChildByName("RightPageNumber", true).GetComponent<TextMeshProUGUI>();
    }

    public void ResetPages()
    {
        // Dividing as double keeps the fraction for Math.Ceiling; for example, 33 beasts give 2
        // spreads. Clearing the focused icon makes TakeFocus fall back to the container.
        m_maxSpreads = (int)Math.Ceiling(BestiaryManager.Instance.beastList.Count / (double)NumSpreadEntries);
        this.spreadIndex = 0;
        focusedFighterUI = null;
    }

    //---------------------------------------
    // Start
    //---------------------------------------
    protected override void Start()
    {
        base.Start();

        m_leftBeastList.Clear();
        m_rightBeastList.Clear();

        AirshipButtonGroup[] groups = new AirshipButtonGroup[] { m_leftBeastList, m_rightBeastList };
        for (int i = 0; i < groups.Length; i++)
        {
            // Adds buttons until each group holds NumPageEntries children, counting any it already
            // has; a null result is skipped.
            for (int j = groups[i].GetChildCount(); j < NumPageEntries; j++)
            {
                AirshipButtonGroup group = groups[i];
                GameObject btnObject = group.AddButtonReturnGameObject(null);
                if (btnObject != null)
                {
                    FighterIconUI fui = btnObject.GetComponent<FighterIconUI>();
                    AirshipButton btn = btnObject.GetComponent<AirshipButton>();

                    // Icons start invalid until UpdateVisual assigns them a beast.
                    fui.valid = false;

                    // fui is declared inside the loop, so each closure refers to its own icon.
                    btn.onFocused.AddListener(() => OnFighterFocused(fui));
                    // Selection acts on focusedFighterUI rather than on the button that fired the
                    // event.
                    btn.onSelected.AddListener(SelectFocusedFighter);

                    bestiaryEntryUIs.Add(fui);
                }
            }
        }

        this.uiContainer.AddInputCallback(RewiredConsts.Action.Bestiary_Next_Page, UIKeyState.Pressed, OnNextPage);
        this.uiContainer.AddInputCallback(RewiredConsts.Action.Bestiary_Prev_Page, UIKeyState.Pressed, OnPrevPage);

        // The flag is set before ResetPages so that the spreadIndex assignment inside it draws the
        // page instead of skipping.
        m_initialized = true;

        this.ResetPages();

        this.UpdateVisual();
    }
    protected override void OnDestroy()
    {
        UIBehaviourSingleton<BestiaryUIBrowse>.DeregisterSingletonInstance(this);
        base.OnDestroy();
    }
    protected override void OnEnable()
    {
        base.OnEnable();

        // Reopening clears any leftover selection on both pages; UpdateVisual does nothing if
        // Start has not run yet.
        m_leftBeastList.DeselectButtons();
        m_rightBeastList.DeselectButtons();

        this.UpdateVisual();
    }


    #endregion

    #region Mutators

    public void TakeFocus()
    {
        if (focusedFighterUI != null)
        {
            focusedFighterUI.button.TakeFocus();
        }
        else
        {
            this.uiContainer.TakeFocus();
        }
    }

    /// <summary>
    /// Clears the labels, then adds close, perks, previous-page and next-page in that order.
    /// </summary>
    public void PopulateBookLabels(UnityAction backCallback, UnityAction perksScreenCallback)
    {
        BigBookUI.Instance.ClearBookLabels();
        BigBookUI.Instance.AddBookLabel(RewiredConsts.Action.Back, "BookUI/CloseBook", backCallback, false);
        BigBookUI.Instance.AddBookLabel(RewiredConsts.Action.UI_Bestiary_Perk_Screen, "BookUI/BeastPerks", perksScreenCallback, false);
        BigBookUI.Instance.AddBookLabel(RewiredConsts.Action.Bestiary_Prev_Page, "BookUI/PrevPage", OnPrevPage, false);
        BigBookUI.Instance.AddBookLabel(RewiredConsts.Action.Bestiary_Next_Page, "BookUI/NextPage", OnNextPage, false);
    }
    #endregion


    #region Callbacks
    void OnNextPage()
    {
        m_leftBeastList.PlaySound("menu_switch");
        // The spreadIndex setter wraps past the last spread back to the first and redraws.
        this.spreadIndex += 1;
    }
    void OnPrevPage()
    {
        m_leftBeastList.PlaySound("menu_switch");
        this.spreadIndex -= 1;
    }

    /// <summary>
    /// When focus moves, the previously focused icon is deselected before the new one is
    /// remembered.
    /// </summary>
    void OnFighterFocused(FighterIconUI fui)
    {
        if (focusedFighterUI != fui)
        {
            if (focusedFighterUI != null)
            {
                focusedFighterUI.button.selected = false;
            }
            focusedFighterUI = fui;
        }
    }

    private void SelectFocusedFighter()
    {
        if (focusedFighterUI != null)
        {
            focusedFighterUI.button.selected = false;
            // The record can be null for an empty placeholder icon; BestiaryUI.GoEntry ignores
            // null.
            this.onEntrySelected.Invoke(focusedFighterUI.fighterRecord);
        }
    }
    #endregion

    void UpdateVisual()
    {
        if (m_initialized)
        {
            // Spread 0 shows pages 1 and 2, and spread 2 shows pages 5 and 6.
            leftPageNumber.text = ((spreadIndex * 2) + 1).ToString();
            rightPageNumber.text = ((spreadIndex * 2) + 2).ToString();

            ReadOnlyCollection<FighterRecord> beastList = BestiaryManager.Instance.beastList;
            // For example, spread 1 with 40 beasts covers entries 32 to 39, since the end is
            // clamped to the list size.
            int bestiaryEntryIndex = spreadIndex * NumSpreadEntries;
            int endBestiaryEntryIndex = Math.Min(bestiaryEntryIndex + NumSpreadEntries, beastList.Count);

            if (bestiaryEntryIndex < beastList.Count)
            {
                int fighterUIIndex = 0;

                for (int i = bestiaryEntryIndex; i < endBestiaryEntryIndex && fighterUIIndex < bestiaryEntryUIs.Count; i++)
                {
                    FighterIconUI fighterUI = bestiaryEntryUIs[fighterUIIndex++];

                    // Retrieve the fighter record from the manager for this index
                    FighterRecord record = beastList[i];

                    // Do visuals
                    fighterUI.valid = true;
                    fighterUI.fighterRecord = record;

                    // Beasts without the BESTIARY seen flag are drawn anonymised, but they still
                    // take a slot.
                    fighterUI.showNew = BestiaryManager.Instance.HasNewTag(record.id);
                    if (record.HasBeastBeenSeen((int)FighterRecord.BeastBeenSeenFlags.BESTIARY))
                    {
                        fighterUI.anonymize = false;
                    }
                    else
                    {
                        fighterUI.anonymize = true;
                    }
                }

                if (fighterUIIndex == 0)
                {
                    FighterIconUI fighterUI = bestiaryEntryUIs[fighterUIIndex++];
                    fighterUI.fighterRecord = null;
                    fighterUI.valid = true;
                    fighterUI.showNew = false;
                }

                // Icons past the last beast are cleared and marked invalid; with 40 beasts on
                // spread 1, icons 8 to 31 are emptied.
                for (; fighterUIIndex < bestiaryEntryUIs.Count; fighterUIIndex++)
                {
                    FighterIconUI fighterUI = bestiaryEntryUIs[fighterUIIndex];
                    fighterUI.fighterRecord = null;
                    fighterUI.valid = false;
                    fighterUI.showNew = false;
                }
            }
        }
    }
}

}
