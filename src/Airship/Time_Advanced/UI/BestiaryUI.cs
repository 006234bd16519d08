/*
 * Hosts the bestiary inside a larger book UI, switching between a browse grid, a single-beast
 * entry page, an in-combat entry page limited to current monsters, and a beast-perks list. The
 * private state property does all the switching. It runs Awake if needed and rebuilds
 * visibleBeastList except on Entry. It also toggles the child panels and, while the object is
 * active, retakes focus and rewrites the BigBookUI labels. Key callbacks and the
 * "backFromBestiaryEntry" event route to handlers that act by the current state. Back from Browse
 * or the in-combat entry calls the callback stored by PopulateBookLabels. Disabling always returns
 * to the first browse spread.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

// NOTE: Always include the namespace "BC"; all scripts are encapsulated in
// this "BC" namespace to avoid conflicts with Unity's "UnityEngine"
// namespace.
namespace BC
{

/// <summary>
/// Non-generic event type that the browse page raises with the chosen fighter record; BestiaryUI
/// listens to it through GoEntry.
/// </summary>
public class FighterSelectedEvent : UnityEvent<FighterRecord>
{

}

public class BestiaryUI : UIBehaviourSingleton<BestiaryUI>
{
    [SerializeField] private BestiaryUIBrowse m_bestiaryBrowse;
    [SerializeField] private BestiaryUIEntry m_bestiaryEntry;
    [SerializeField] private GameObject m_beastPerksContainer;
    [SerializeField] private AirshipUIScrollableBox m_beastPerksScrollableBox;
    [SerializeField] private BookUIPerkUI m_perkUITemplate;

    #region Properties
    private AirshipUIContainer uiContainer
    {
        get;
        set;
    }

    /// <summary>
    /// Beasts that Next/Previous step through and that PopulatePerks collects perks from. Its
    /// contents depend on the state at the last refresh: monsters in battle, or seen beasts.
    /// </summary>
    public List<FighterRecord> visibleBeastList
    {
        get;
        private set;
    }

    /// <summary>
    /// Lets the body of Awake run once, even when the state setter calls Awake before Unity does.
    /// </summary>
    private bool m_initialized = false;

    /// <summary>
    /// Setting this to false deactivates the object, which triggers OnDisable and resets the view
    /// to the first browse spread.
    /// </summary>
    public bool visible
    {
        get
        {
            return this.gameObject.activeSelf;
        }
        set
        {
            this.gameObject.SetActive(value);
        }
    }

    #endregion

    /// <summary>
    /// Invoked without a null check from Browse and EntryInCombat, so PopulateBookLabels must have
    /// stored it before Back is pressed in those states.
    /// </summary>
    private UnityAction m_backCallback;

    /// <summary>
    /// Hands focus to the panel for the current state; None gives focus to nothing.
    /// </summary>
    public void TakeFocus()
    {
        switch (state)
        {
        case BestiaryState.Browse:
            m_bestiaryBrowse.TakeFocus();
            break;
        case BestiaryState.Entry:
        case BestiaryState.EntryInCombat:
            m_bestiaryEntry.TakeFocus();
            break;
        case BestiaryState.BeastPerks:
            m_beastPerksScrollableBox.TakeFocus();
            break;
        }
    }

    /// <summary>
    /// The callback is stored whatever the state. Browse passes it on as the close action, entry
    /// pages route Back through OnBackPressed, and the perks view builds its own two labels.
    /// </summary>
    public void PopulateBookLabels(UnityAction backCallback)
    {
        m_backCallback = backCallback;
        switch (state)
        {
        case BestiaryState.Browse:
            m_bestiaryBrowse.PopulateBookLabels(m_backCallback, ToggleBeastPerks);
            break;
        case BestiaryState.Entry:
        case BestiaryState.EntryInCombat:
            m_bestiaryEntry.PopulateBookLabels(OnBackPressed, ToggleBeastPerks, NextEntry, PreviousEntry);
            break;
        case BestiaryState.BeastPerks:
            BigBookUI.Instance.ClearBookLabels();
            BigBookUI.Instance.AddBookLabel(RewiredConsts.Action.Back, "BookUI/Back", OnBackPressed, false);
            BigBookUI.Instance.AddBookLabel(RewiredConsts.Action.UI_Bestiary_Perk_Screen, "BookUI/BeastPerks", ToggleBeastPerks, false);
            break;
        }
    }

    #region MonoBehaviour

    //---------------------------------------
    // Awake
    //---------------------------------------
    protected override void Awake()
    {
        base.Awake();

        if (!m_initialized)
        {
            UIBehaviourSingleton<BestiaryUI>.RegisterSingletonInstance(this);

            // The guard makes these allocations happen once, so perk widgets and the list survive
            // repeated Awake calls.
            m_perkUIs = new List<BookUIPerkUI>();
            this.visibleBeastList = new List<FighterRecord>();
            this.uiContainer = this.GetComponent<AirshipUIContainer>();

            // Choosing an icon on the browse page goes to GoEntry, which admits only seen beasts.
            m_bestiaryBrowse.onEntrySelected.AddListener(GoEntry);

            // Every panel starts hidden until the first state assignment turns the right one on.
            m_bestiaryBrowse.gameObject.SetActive(false);
            m_bestiaryEntry.gameObject.SetActive(false);
            m_beastPerksContainer.SetActive(false);
            // The template is never shown itself; PopulatePerks clones it under the same parent.
            m_perkUITemplate.gameObject.SetActive(false);
            m_initialized = true;
        }
    }

    //---------------------------------------
    // Start
    //---------------------------------------
    protected override void Start()
    {
        base.Start();

        {
            // These keys are always bound; NextEntry and PreviousEntry ignore them outside the
            // entry states.
            this.uiContainer.AddInputCallback(RewiredConsts.Action.Back, UIKeyState.Pressed, OnBackPressed);
            this.uiContainer.AddInputCallback(RewiredConsts.Action.Bestiary_Next_Page, UIKeyState.Pressed, NextEntry);
            this.uiContainer.AddInputCallback(RewiredConsts.Action.Bestiary_Prev_Page, UIKeyState.Pressed, PreviousEntry);
            this.uiContainer.AddInputCallback(RewiredConsts.Action.UI_Bestiary_Perk_Screen, UIKeyState.Pressed, ToggleBeastPerks);
        }

        SimpleEventSystem.Instance.RegisterEventListener("backFromBestiaryEntry", OnBackFromBestiaryEntry);

        // None means no state was set before Start, so browsing begins at spread 0. Otherwise the
        // current state is reassigned so the setter reruns its refresh, panel, focus and label
        // steps.
        if (state == BestiaryState.None)
        {
            m_bestiaryBrowse.ResetPages();
            this.GoBrowsing();
        }
        else
        {
            this.state = state;
        }
    }
    protected override void OnDestroy()
    {
        UIBehaviourSingleton<BestiaryUI>.DeregisterSingletonInstance(this);
        SimpleEventSystem.Instance.DeregisterEventListener("backFromBestiaryEntry", OnBackFromBestiaryEntry);
        base.OnDestroy();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Each time the bestiary closes, it returns to browsing at the first spread.
        m_bestiaryBrowse.ResetPages();
        this.GoBrowsing();
    }
    #endregion

    /// <summary>
    /// In combat, the list holds the distinct monster records among the battle's fighters, in order
    /// of first appearance. For example, two fighters sharing one wolf record plus a bat give
    /// [wolf, bat]. Otherwise it holds the manager's beasts that carry the BESTIARY seen flag.
    /// </summary>
    public void RefreshBeastList()
    {
        if (state == BestiaryState.EntryInCombat)
        {
            var fighters = BattleManager.Instance.GetFighters();

            visibleBeastList.Clear();
            foreach (var fighter in fighters)
            {
                if (fighter.record.IsMonster() && !visibleBeastList.Contains(fighter.record))
                {
                    visibleBeastList.Add(fighter.record);
                }
            }
        }
        else
        {
            visibleBeastList.Clear();
            foreach (var beastRecord in BestiaryManager.Instance.beastList)
            {
                if (beastRecord.HasBeastBeenSeen((int)FighterRecord.BeastBeenSeenFlags.BESTIARY))
                {
                    visibleBeastList.Add(beastRecord);
                }
            }
        }
    }

    /// <summary>
    /// Sorts by the gameplay stat named in unlockStatistic, highest first, with ties broken by
    /// name. For example, stats 5 and 2 put the 5 first; two perks both at 3 are ordered by
    /// String.Compare on their names.
    /// </summary>
    public static int SortBeastPerks(BeastPerkRecord a, BeastPerkRecord b)
    {
        int statA = GameState.Instance.GetGameplayStatByKey(a.unlockStatistic);
        int statB = GameState.Instance.GetGameplayStatByKey(b.unlockStatistic);

        if (statA > statB)
            return -1;
        else if (statB > statA)
            return 1;

        return System.String.Compare(a.name, b.name);
    }

    /// <summary>
    /// Pool of perk rows; it only grows, and spare rows are cleared with Set(null).
    /// </summary>
    List<BookUIPerkUI> m_perkUIs;

    void PopulatePerks()
    {
        // Builds a union of perks without duplicates, from the visibleBeastList left by the
        // previous state.
        List<BeastPerkRecord> perkList = new List<BeastPerkRecord>();
        foreach (FighterRecord record in visibleBeastList)
        {
            ReadOnlyCollection<BeastPerkRecord> perks = BeastPerkRecord.FindPerksForFighter(record);
            foreach (BeastPerkRecord perk in perks)
            {
                if (!perkList.Contains(perk))
                {
                    perkList.Add(perk);
                }
            }
        }
        perkList.Sort(SortBeastPerks);

        //populate
        while (m_perkUIs.Count < perkList.Count)
        {
            // Clones are parented next to the template so they share its layout.
            BookUIPerkUI newUI = GameObject.Instantiate(m_perkUITemplate, m_perkUITemplate.transform.parent);
            m_perkUIs.Add(newUI);
        }

        int i = 0;
        for (; i < perkList.Count; i++)
        {
            m_perkUIs[i].Set(perkList[i]);
        }
        for (; i < m_perkUIs.Count; i++)
        {
            m_perkUIs[i].Set(null);
        }
    }

    /// <summary>
    /// None exists only before the first assignment; nothing assigns it later.
    /// </summary>
    private enum BestiaryState
    {
        None,
            Browse,
            Entry,
            EntryInCombat,
            BeastPerks,
    }

    private BestiaryState m_state;
    private BestiaryState state
    {
        get
        {
            return m_state;
        }
        set
        {
            // The setter can run before Unity has called Awake, so it initialises first to make
            // the panels and lists usable.
            if (!m_initialized)
            {
                Awake();
            }

            // There is no equality check, so every assignment reruns all side effects; Start
            // relies on this when it reassigns the current state.
            m_state = value;

            if (m_state != BestiaryState.Entry) //by intervening here, we make sure that the visibleBeastList gets updated after every view but the entries
            {
                RefreshBeastList();
            }

            // In BeastPerks the browse and entry panels keep their previous active state;
            // ToggleBeastPerks reads the entry panel's flag to decide where to return.
            if (m_state != BestiaryState.BeastPerks)
            {
                m_bestiaryBrowse.gameObject.SetActive(m_state == BestiaryState.Browse);
                m_bestiaryEntry.gameObject.SetActive(m_state == BestiaryState.Entry || m_state == BestiaryState.EntryInCombat);
            }

            m_beastPerksContainer.SetActive(m_state == BestiaryState.BeastPerks);

            // Focus and book labels are refreshed only while the bestiary is visible in the
            // hierarchy.
            if (this.gameObject.activeInHierarchy)
            {
                this.TakeFocus();
                this.PopulateBookLabels(m_backCallback);
            }
        }
    }

    public void GoBrowsing()
    {
        this.state = BestiaryState.Browse;
    }

    /// <summary>
    /// A null record does nothing. An unseen beast plays the error sound and stays on the browse
    /// page; otherwise the state switches before the record is assigned.
    /// </summary>
    public void GoEntry(FighterRecord record)
    {
        if (record != null)
        {
            if (record.HasBeastBeenSeen((int)FighterRecord.BeastBeenSeenFlags.BESTIARY))
            {
                this.state = BestiaryState.Entry;
                m_bestiaryEntry.fighterRecord = record;
                uiContainer.PlaySound("menu_switch");
            }
            else
            {
                uiContainer.PlaySound("error");
            }
        }
    }

    public void GoEntryInCombat()
    {
        this.state = BestiaryState.EntryInCombat;
        // The setter has just rebuilt the list from the battle, so index 0 is its first monster;
        // this expects at least one monster in the battle.
        m_bestiaryEntry.fighterRecord = visibleBeastList[0];
        AirshipUIManager.Instance.SuppressUIInput((int)AirshipUIManager.InputSuppressionMask.BeastInteraction);
    }

    /// <summary>
    /// Perks are gathered before the state change, so they come from the list built for the state
    /// being left.
    /// </summary>
    public void GoBeastPerks()
    {
        this.PopulatePerks();
        this.state = BestiaryState.BeastPerks;
    }

    void OnBackFromBestiaryEntry(GenericContainer data)
    {
        OnBackPressed();
    }

    /// <summary>
    /// Entry returns to browsing, perks toggle back, and Browse and EntryInCombat hand control to
    /// the stored callback; None does nothing.
    /// </summary>
    void OnBackPressed()
    {
        switch (state)
        {
        case BestiaryState.Entry:
            this.GoBrowsing();
            uiContainer.PlaySound("menu_switch");
            break;
        case BestiaryState.EntryInCombat:
            m_backCallback.Invoke();
            break;
        case BestiaryState.BeastPerks:
            ToggleBeastPerks();
            break;
        case BestiaryState.Browse:
            m_backCallback.Invoke();
            break;
        }
    }

    /// <summary>
    /// Wraps at both ends. With 5 beasts, index 5 becomes 0 and -1 becomes 4; any negative index
    /// goes to the last beast. Landing on the beast already shown plays the error sound instead of
    /// switching.
    /// </summary>
    void SelectEntryByIndex(int index)
    {
        if (visibleBeastList.Count == 0)
        {
            return;
        }

        if (index < 0)
        {
            index = visibleBeastList.Count - 1;
        }
        else
        {
            index %= visibleBeastList.Count;
        }

        if (m_bestiaryEntry.fighterRecord != visibleBeastList[index])
        {
            m_bestiaryEntry.fighterRecord = visibleBeastList[index];
            uiContainer.PlaySound("menu_switch");
        }
        else
        {
            uiContainer.PlaySound("error");
        }
    }

    void NextEntry()
    {
        switch (state)
        {
        case BestiaryState.Entry:
        case BestiaryState.EntryInCombat:
            // If the shown record is not in the list, IndexOf gives -1; Next then picks index 0
            // and Previous wraps to the last beast.
            int index = visibleBeastList.IndexOf(m_bestiaryEntry.fighterRecord);
            SelectEntryByIndex(++index);
            break;
        }
    }

    void PreviousEntry()
    {
        switch (state)
        {
        case BestiaryState.Entry:
        case BestiaryState.EntryInCombat:
            int index = this.visibleBeastList.IndexOf(m_bestiaryEntry.fighterRecord);
            SelectEntryByIndex(--index);
            break;
        }
    }

    /// <summary>
    /// The container is flipped first and then read. Opening goes to the perks view. Closing
    /// returns to the entry page, in its in-combat form during Combat, when that page was active,
    /// and otherwise to browsing.
    /// </summary>
    void ToggleBeastPerks()
    {
        m_beastPerksContainer.SetActive(!m_beastPerksContainer.activeSelf);
        if (m_beastPerksContainer.activeSelf)
        {
            GoBeastPerks();
        }
        else if (m_bestiaryEntry.gameObject.activeSelf && GameState.instanceCurrentGameMode == GameState.CurrentGameMode.Combat)
        {
            GoEntryInCombat();
        }
        else if (m_bestiaryEntry.gameObject.activeSelf)
        {
            GoEntry(m_bestiaryEntry.fighterRecord);
        }
        else
        {
            GoBrowsing();
        }
    }
}

}
