/*
 * Drives the combat action menu through four stages: hidden, picking a category, picking an
 * ability card and picking a target. Category buttons rebuild a pooled list of ability cards for
 * the fighter that CombatUI reports as selected. Focusing a card calls SetSelectedAbility, which
 * gathers and sorts the fighters that card may target and subscribes to their hover events.
 * Confirming a card goes through SelectAction into target selection, where Update reads controller
 * axes to step through m_validFighterTargets and calls Select on the chosen fighter. CombatUI's
 * fighter-changed and skill-invoked events reset or hide the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AbilitiesUI : UIBehaviourSingleton<AbilitiesUI>
{
    [SerializeField]
    public const int MaxNumEntriesForOneColumn = 6;

    /// <summary>
    /// The menu's stages; the state property maps each one to animator flags and to the button
    /// group that takes focus.
    /// </summary>
    private enum CombatAbilitiesState
    {
        Hidden,
        SelectCategory,
        SelectAction,
        SelectTarget
    }

    /// <summary>
    /// Groups of abilities shown by the category buttons; GetAbilitiesForCategory builds a list for
    /// every member except Special, which yields null.
    /// </summary>
    public enum AbilitiesCategory
    {
        Attack,
        Ability,
        Item,
        Burst,
        Flee,
        Special
    }

    private CombatAbilitiesState m_state;

    public AudioClip clickCardSound;
    public AudioClip cardCastSound;
    public AudioClip errorSound;

    /// <summary>
    /// Raised on every SetSelectedAbility call that does not return early, including when the
    /// selection is cleared to null.
    /// </summary>
    [HideInInspector]
    public UnityEngine.Events.UnityEvent onAbilitySelect;

    /// <summary>
    /// Pool of ability card objects, grown by PreCreateAbilityUIs and never shrunk; SpawnAbilities
    /// hides all of them and reactivates only as many as the current category needs.
    /// </summary>
    private List<GameObject> m_actionGOs = new List<GameObject>();
    /// <summary>
    /// AbilityUI components of the cards active for the current category, in the order
    /// GetAbilitiesForCategory returned them.
    /// </summary>
    private List<AbilityUI> m_abilityUIs = new List<AbilityUI>();
    private List<BC.ActionCategoryUI> m_categoryUIs = new List<BC.ActionCategoryUI>();

    /// <summary>
    /// Fighters the selected ability may target, sorted by faction then spawn point; each entry has
    /// OnFighterHover and OnFighterStopHover subscribed until SetSelectedAbility replaces the list.
    /// </summary>
    private List<CombatFighter> m_validFighterTargets = new List<CombatFighter>();

    private AbilitiesCategory m_selectedCategory;

    private AbilityUI m_selectedAbilityUI;
    /// <summary>
    /// Fighter currently highlighted as the single target; null when no target is chosen.
    /// </summary>
    private CombatFighter m_selectedAbilityTargetFighter;

    /// <summary>
    /// Position of the target in m_validFighterTargets, last set by ChangeFighterTarget; pointer
    /// hover changes the target without updating it.
    /// </summary>
    private int m_selectedTargetFighterIndex;

    /// <summary>
    /// Unscaled time at which SelectTarget was entered; Update ignores navigation for 0.1 seconds
    /// after it.
    /// </summary>
    private float m_selectStartTime;
    /// <summary>
    /// Last seen heroLimitPool value, so Update refreshes the burst button only when the pool
    /// changes.
    /// </summary>
    private float m_lastPlayerLimit;
    /// <summary>
    /// Set once a vertical stick push has acted, and cleared only when the stick is back inside the
    /// dead zone with no Select press, so a held push moves the target by a single step.
    /// </summary>
    private bool m_controllerIsMoving;
    /// <summary>
    /// Set when CombatUI reports a new fighter, so SelectCategory rebuilds the card list even if
    /// the category is unchanged.
    /// </summary>
    private bool m_selectedFighterDirty;

    private CombatAbilitiesState state
    {
        get
        {
            return m_state;
        }
        // m_state is written first because TakeFocus reads state to pick the group to focus.
        // Entering SelectCategory or SelectAction also clears the selection on that group, and
        // entering SelectTarget stamps m_selectStartTime.
        set
        {
            m_state = value;
            selfAnimator.SetBool("on", m_state != CombatAbilitiesState.Hidden);

            switch (m_state)
            {
                case CombatAbilitiesState.Hidden:
                    categoriesGroup.DeselectButtons();
                    actionsGroup.DeselectButtons();
                    break;
                case CombatAbilitiesState.SelectCategory:
                    TakeFocus();
                    categoriesGroup.DeselectButtons();
                    selfAnimator.SetBool("categories", true);
                    break;
                case CombatAbilitiesState.SelectAction:
                    TakeFocus();
                    actionsGroup.DeselectButtons();
                    selfAnimator.SetBool("categories", false);
                    break;
                case CombatAbilitiesState.SelectTarget:
                    TakeFocus();
                    m_selectStartTime = Time.unscaledTime;
                    break;
            }
        }
    }

    private Rewired.Player playerInput { get; set; }

    private Animator selfAnimator { get; set; }
    private Animator actionsAnimator { get; set; }
    private Animator actionsContainerAnimator { get; set; }

    private GridLayoutGroup actionsGrid { get; set; }

    private BC.AbilityPreview abilityPreview { get; set; }

    public BC.AirshipUIContainer uiContainer { get; private set; }
    public BC.AirshipButtonGroup categoriesGroup { get; private set; }
    public BC.AirshipButtonGroup actionsGroup { get; private set; }
    public BC.AirshipButton targetSelectButton { get; private set; }

    public AbilityInstance selectedAbilityInstance
    {
        // Null while no card is selected.
        get
        {
            return m_selectedAbilityUI != null ? m_selectedAbilityUI.abilityInstance : null;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        UIBehaviourSingleton<AbilitiesUI>.RegisterSingletonInstance(this);

        // Written to the field rather than through state, because the setter uses selfAnimator and
        // the button groups, which are only looked up below.
        m_state = CombatAbilitiesState.SelectCategory;

        uiContainer = GetComponent<BC.AirshipUIContainer>();

        // With the target list still empty, these clear any target and leave choosingTarget
        // untouched, since no card is selected yet.
        ChangeFighterTarget(-1);
        DeselectAllValidFighters();
        m_selectedAbilityTargetFighter = null;

        selfAnimator = GetComponent<Animator>();

        // Each child lookup is guarded, so a missing child leaves its property null instead of
        // throwing here.
        var categoriesGroupGo = gameObject.FindChildByName("ActionCategoryGroup");
        if (categoriesGroupGo != null)
        {
            categoriesGroup = categoriesGroupGo.GetComponent<BC.AirshipButtonGroup>();
        }

        var actionsGroupContainerGo = gameObject.FindChildByName("ActionListGroup");
        if (actionsGroupContainerGo != null)
        {
            actionsAnimator = actionsGroupContainerGo.GetComponent<Animator>();
        }

        var actionsGroupGo = gameObject.FindChildByName("ActionListGridContainer");
        if (actionsGroupGo != null)
        {
            actionsGrid = actionsGroupGo.GetComponent<GridLayoutGroup>();
            actionsGroup = actionsGroupGo.GetComponent<BC.AirshipButtonGroup>();
            actionsContainerAnimator = actionsGroupGo.GetComponent<Animator>();
        }

        var abilityPreviewGo = gameObject.FindChildByName("ActionInfoGroup");
        if (abilityPreviewGo != null)
        {
            abilityPreview = abilityPreviewGo.GetComponent<BC.AbilityPreview>();
        }

        var targetSelectButtonGo = gameObject.FindChildByName("TargetSelectButton");
        if (targetSelectButtonGo != null)
        {
            targetSelectButton = targetSelectButtonGo.GetComponent<BC.AirshipButton>();
            targetSelectButton.AddInputCallback(3, BC.UIKeyState.Pressed, BackOnSelect);
        }
    }

    protected override void Start()
    {
        base.Start();

        // Input is read from the Rewired player whose id GlobalVars holds as current.
        playerInput = Rewired.ReInput.players.GetPlayer(Singleton<BC.GlobalVars>.Instance.currentPlayerId);

        // A new selected fighter resets the menu, and any invoked skill hides it.
        UIBehaviourSingleton<CombatUI>.Instance.onSelectedFighterChanged.AddListener(() => { OnSelectedFighterChanged(); });
        UIBehaviourSingleton<CombatUI>.Instance.onSkillInvoked.AddListener(() => { state = CombatAbilitiesState.Hidden; });

        // Back leaves the card list for the categories; the zoom axis scrolls the ability
        // description in either direction.
        actionsGroup.AddInputCallback((int)RewiredConsts.Action.Back, BC.UIKeyState.Pressed, OnCancelCombatAction);
        actionsGroup.AddInputCallback((int)RewiredConsts.Action.Camera_Zoom, BC.UIKeyState.Pressed, BC.UIAxisDirection.Positive, OnScrollUp);
        actionsGroup.AddInputCallback((int)RewiredConsts.Action.Camera_Zoom, BC.UIKeyState.Pressed, BC.UIAxisDirection.Negative, OnScrollDown);

        foreach (BC.AirshipButton btn in categoriesGroup.GetChildren())
        {
            BC.ActionCategoryUI categoryUI = btn.gameObject.GetComponent<BC.ActionCategoryUI>();

            // When fleeing is disabled the Flee button is hidden and skipped, so it is neither
            // wired nor added to m_categoryUIs.
            if (categoryUI.category == AbilitiesCategory.Flee && Singleton<BC.GlobalVars>.Instance.fleeDisabled)
            {
                btn.gameObject.SetActive(false);
                continue;
            }

            // Focusing a category rebuilds the card list for it. A joypad press enters the card
            // list only if it has cards and otherwise unselects the button, while a click rebuilds
            // the list but keeps the menu in SelectCategory.
            btn.onFocused.AddListener(() => { SelectCategory(categoryUI.category); });
            btn.onSelectedJoypad.AddListener(() =>
            {
                if (m_abilityUIs.Count > 0)
                {
                    state = AbilitiesUI.CombatAbilitiesState.SelectAction;
                }
                else
                {
                    btn.selected = false;
                }
            });
            btn.onSelectedClicked.AddListener(() =>
            {
                btn.selected = false;
                SelectCategory(categoryUI.category);
                state = AbilitiesUI.CombatAbilitiesState.SelectCategory;
            });
            m_categoryUIs.Add(categoryUI);
        }

        // The actions group starts with no cards.
        actionsGroup.Clear();
    }

    protected override void OnDestroy()
    {
        UIBehaviourSingleton<AbilitiesUI>.DeregisterSingletonInstance(this);

        base.OnDestroy();
    }

    /// <summary>
    /// Clearing the selected card also drops the valid targets and their hover listeners before the
    /// menu returns to the categories.
    /// </summary>
    private void OnCancelCombatAction()
    {
        SetSelectedAbility(null);
        state = CombatAbilitiesState.SelectCategory;
    }

    /// <summary>
    /// Each scroll step adds 0.1 to the description's vertical scroll value, or subtracts it when
    /// scrolling down.
    /// </summary>
    private void OnScrollUp()
    {
        abilityPreview.abilityDescScroll.AddVerticalScrollValue(0.1f);
    }

    private void OnScrollDown()
    {
        abilityPreview.abilityDescScroll.AddVerticalScrollValue(-0.1f);
    }

    /// <summary>
    /// Rebuilds the cards and clears selection and targets only when the category changed or the
    /// fighter is dirty; refocusing the current category for the same fighter does nothing.
    /// </summary>
    private void SelectCategory(AbilitiesCategory category)
    {
        if (m_selectedFighterDirty || m_selectedCategory != category)
        {
            m_selectedCategory = category;
            SpawnAbilities();
            SetSelectedAbility(null);
            ResetSelectedTargets();
        }
    }

    /// <summary>
    /// The burst button, selected card and targets are reset first. With a fighter, the menu
    /// returns to categories showing Attack, and the dirty flag forces that rebuild even if Attack
    /// was already selected; the flag is cleared only afterwards, and stays set when the battle is
    /// complete. With no fighter the menu hides.
    /// </summary>
    private void OnSelectedFighterChanged()
    {
        m_selectedFighterDirty = true;

        UpdateBurstButton();
        SetSelectedAbility(null);
        ResetSelectedTargets();

        if (UIBehaviourSingleton<CombatUI>.Instance.GetSelectedFighter() != null)
        {
            if (BehaviourSingleton<BattleManager>.Instance.state == BattleManager.State.Complete)
                return;

            Singleton<BC.AirshipUIManager>.Instance.ResetFocus();

            state = CombatAbilitiesState.SelectCategory;
            SelectCategory(AbilitiesCategory.Attack);

            m_selectedFighterDirty = false;
        }
        else
        {
            state = CombatAbilitiesState.Hidden;
        }
    }

    private void ResetSelectedTargets()
    {
        ChangeFighterTarget(-1);
        DeselectAllValidFighters();
    }

    /// <summary>
    /// The Burst button is shown only once at least one burst level is unlocked, and its burst
    /// graphic only while some burst ability of the selected fighter passes CanSelectAbility; with
    /// no fighter the list is null and the graphic is off.
    /// </summary>
    private void UpdateBurstButton()
    {
        List<AbilityInstance> burstAbilityInstances = GetAbilitiesForCategory(AbilitiesCategory.Burst);
        bool hasAvailableBurstAbility = false;
        if (burstAbilityInstances != null)
        {
            foreach (AbilityInstance abilityInstance in burstAbilityInstances)
            {
                if (CanSelectAbility(abilityInstance))
                {
                    hasAvailableBurstAbility = true;
                    break;
                }
            }
        }

        foreach (BC.ActionCategoryUI gui in m_categoryUIs)
        {
            if (gui.category == AbilitiesCategory.Burst)
            {
                gui.gameObject.SetActive(BC.ProgressionRecord.GetBurstLevelsUnlocked() > 0);
                gui.ShowBurstGraphic(hasAvailableBurstAbility);
                break;
            }
        }
    }

    /// <summary>
    /// Refreshes the burst button when the hero limit pool changes, then, while CombatUI's root
    /// holds focus, handles controller target navigation.
    /// </summary>
    private void Update()
    {
        if (m_lastPlayerLimit != Singleton<GameState>.Instance.heroLimitPool)
        {
            m_lastPlayerLimit = Singleton<GameState>.Instance.heroLimitPool;
            UpdateBurstButton();
        }

        if (UIBehaviourSingleton<CombatUI>.Instance.uiRoot.ContainsCurrentFocus())
        {
            // While hidden and outside buff info mode, the UI manager is asked to suppress the
            // Back action.
            if (m_state == CombatAbilitiesState.Hidden && !UIBehaviourSingleton<CombatUI>.Instance.buffInfoMode)
            {
                Singleton<BC.AirshipUIManager>.Instance.SuppressUIInput((int)RewiredConsts.Action.Back);
            }

            // Navigation is ignored until 0.1 seconds of unscaled time have passed since
            // m_selectStartTime.
            if (!Slomo.HasTimePassedUnscaled(m_selectStartTime, 0.1f))
                return;

            // The larger axis decides the direction: with horizontal 0.8 and vertical 0.3 the
            // horizontal branches run, and these only wait on m_controllerIsMoving, never moving
            // the target or clearing the flag.
            if (m_selectedAbilityUI != null && !UIBehaviourSingleton<CombatUI>.Instance.buffInfoMode)
            {
                var axisHor = playerInput.GetAxis((int)RewiredConsts.Action.Menu_Horizontal);
                var axisVert = playerInput.GetAxis((int)RewiredConsts.Action.Menu_Vertical);
                var absHor = Mathf.Abs(axisHor);
                var absVert = Mathf.Abs(axisVert);
                var usingHor = absHor > absVert;
                var deadZone = Singleton<BC.GlobalVars>.Instance.combatControlsDeadZone;
                if (usingHor && axisHor > deadZone)
                {
                    if (m_controllerIsMoving)
                        return;
                }
                else if (usingHor && axisHor < -deadZone)
                {
                    if (m_controllerIsMoving)
                        return;
                }
                else if (axisVert > deadZone)
                {
                    // Up steps to the previous target, clamped at 0, so from index 0 it reselects
                    // index 0. Team-wide target types skip the step because all valid fighters are
                    // already highlighted, but still set the moving flag.
                    if (m_controllerIsMoving)
                        return;

                    if (m_selectedAbilityTargetFighter != null)
                    {
                        AbilityRecord.TargetType targetType = m_selectedAbilityUI.abilityInstance.record.targetType;
                        if (targetType != AbilityRecord.TargetType.EnemyTeam && targetType != AbilityRecord.TargetType.FriendlyTeam)
                        {
                            int idx = Mathf.Max(m_selectedTargetFighterIndex - 1, 0);
                            AkSoundEngine.PostEvent("button_sub", gameObject);
                            ChangeFighterTarget(idx);
                        }
                        m_controllerIsMoving = true;
                    }
                }
                else if (axisVert < -deadZone)
                {
                    if (m_controllerIsMoving)
                        return;

                    // Down steps to the next target; past the last entry ChangeFighterTarget
                    // ignores the index, so with three targets at index 2 the target stays.
                    if (m_selectedAbilityTargetFighter != null)
                    {
                        AbilityRecord.TargetType targetType = m_selectedAbilityUI.abilityInstance.record.targetType;
                        if (targetType != AbilityRecord.TargetType.EnemyTeam && targetType != AbilityRecord.TargetType.FriendlyTeam)
                        {
                            int idx = m_selectedTargetFighterIndex + 1;
                            AkSoundEngine.PostEvent("button_sub", gameObject);
                            ChangeFighterTarget(idx);
                        }
                        m_controllerIsMoving = true;
                    }
                }
                else if (playerInput.GetButtonDown((int)RewiredConsts.Action.Select))
                {
                    AkSoundEngine.PostEvent("button_main", gameObject);
                    if (m_selectedAbilityTargetFighter != null)
                    {
                        AbilityRecord.TargetType targetType = m_selectedAbilityUI.abilityInstance.record.targetType;
                        if (targetType != AbilityRecord.TargetType.EnemyTeam && targetType != AbilityRecord.TargetType.FriendlyTeam)
                        {
                            m_selectedAbilityTargetFighter.Select();
                        }
                        else
                        {
                            m_validFighterTargets[0].Select();
                        }
                    }
                }
                else
                {
                    m_controllerIsMoving = false;
                }
            }
        }
    }

    /// <summary>
    /// Going back from target selection clears the targets and returns to the card list.
    /// </summary>
    private void BackOnSelect()
    {
        AkSoundEngine.PostEvent("button_cancel_small", gameObject);
        ResetSelectedTargets();
        state = CombatAbilitiesState.SelectAction;
    }

    /// <summary>
    /// Linear search that returns -1 when the fighter is not a valid target, which
    /// ChangeFighterTarget treats as clearing.
    /// </summary>
    private int GetIdxForFighter(CombatFighter findFighter)
    {
        for (int idx = 0; idx < m_validFighterTargets.Count; ++idx)
        {
            if (findFighter == m_validFighterTargets[idx])
            {
                return idx;
            }
        }
        return -1;
    }

    /// <summary>
    /// An index inside m_validFighterTargets moves the highlight from the old target to the new one
    /// and marks the card as choosing a target. Any negative index clears the target and the card's
    /// flag, and an index at or past Count changes nothing. The in-range branch needs a selected
    /// card, which holds because only SetSelectedAbility fills the list, and only while one is
    /// selected.
    /// </summary>
    private void ChangeFighterTarget(int requestedIdx)
    {
        if (requestedIdx >= 0 && m_validFighterTargets.Count > requestedIdx)
        {
            m_selectedTargetFighterIndex = requestedIdx;
            if (m_selectedAbilityTargetFighter != null)
            {
                m_selectedAbilityTargetFighter.HoverDeselect();
            }
            m_selectedAbilityTargetFighter = m_validFighterTargets[requestedIdx];
            m_selectedAbilityTargetFighter.HoverSelect();
            AkSoundEngine.PostEvent("button_sub", gameObject);
            m_selectedAbilityUI.choosingTarget = true;
        }
        else if (requestedIdx < 0)
        {
            if (m_selectedAbilityTargetFighter != null)
            {
                m_selectedAbilityTargetFighter.HoverDeselect();
            }
            m_selectedAbilityTargetFighter = null;
            if (m_selectedAbilityUI != null)
            {
                m_selectedAbilityUI.choosingTarget = false;
            }
        }
    }

    /// <summary>
    /// Highlights every valid target at once, as team-wide target types need.
    /// </summary>
    private void SelectAllValidFighters()
    {
        foreach (CombatFighter fighter in m_validFighterTargets)
        {
            fighter.HoverSelect();
        }

        if (m_selectedAbilityUI != null)
        {
            m_selectedAbilityUI.choosingTarget = true;
        }
    }

    /// <summary>
    /// Removes the hover highlight from every valid target and clears the card's choosing flag.
    /// </summary>
    private void DeselectAllValidFighters()
    {
        foreach (CombatFighter fighter in m_validFighterTargets)
        {
            fighter.HoverDeselect();
        }

        if (m_selectedAbilityUI != null)
        {
            m_selectedAbilityUI.choosingTarget = false;
        }
    }

    /// <summary>
    /// Keeps the category button marked selected, then enters SelectTarget if the selected card can
    /// be used, or stays on the card list if it cannot or none is selected.
    /// </summary>
    private void SelectAction()
    {
        var category = m_categoryUIs.Find(child => child.category == m_selectedCategory);
        if (category == null)
        {
            BC.FatalError.Halt($"Couldn't find a category UI button for action category {m_selectedCategory.ToString()}; there should be a button for every selectable category!");
        }
        category.button.selected = true;

        // Team target types highlight every valid fighter and also point the index at 0; Friendly
        // starts on the acting fighter itself, or clears the target if it is not in the list;
        // other types start at index 0, the first entry after sorting.
        if (m_selectedAbilityUI != null && CanSelectAbility(m_selectedAbilityUI.abilityInstance))
        {
            if (m_validFighterTargets.Count > 0)
            {
                AbilityRecord.TargetType targetType = m_selectedAbilityUI.abilityInstance.record.targetType;
                if (targetType == AbilityRecord.TargetType.EnemyTeam || targetType == AbilityRecord.TargetType.FriendlyTeam)
                {
                    SelectAllValidFighters();
                    ChangeFighterTarget(0);
                }
                else if (targetType == AbilityRecord.TargetType.Friendly)
                {
                    var fighter = UIBehaviourSingleton<CombatUI>.Instance.GetSelectedFighter();
                    ChangeFighterTarget(GetIdxForFighter(fighter));
                }
                else
                {
                    ChangeFighterTarget(0);
                }
            }
            state = CombatAbilitiesState.SelectTarget;
        }
        else
        {
            state = CombatAbilitiesState.SelectAction;
        }
    }

    /// <summary>
    /// Hidden focuses the category group, the same as SelectCategory.
    /// </summary>
    public void TakeFocus()
    {
        switch (state)
        {
            case CombatAbilitiesState.Hidden:
                categoriesGroup.TakeFocus();
                break;
            case CombatAbilitiesState.SelectCategory:
                categoriesGroup.TakeFocus();
                break;
            case CombatAbilitiesState.SelectAction:
                actionsGroup.TakeFocus();
                break;
            case CombatAbilitiesState.SelectTarget:
                targetSelectButton.TakeFocus();
                break;
        }
    }

    /// <summary>
    /// A click both selects the card and confirms it, whereas focus only selects it.
    /// </summary>
    private void AbilityUIClicked(AbilityUI abilityUI)
    {
        m_selectedAbilityUI = abilityUI;

        SelectAction();
    }

    /// <summary>
    /// Grows the pool to numNeeded buttons and wires each new one once: focus selects the card, a
    /// joypad press confirms the current selection, and a click selects and confirms. Buttons are
    /// never removed, so each listener stays bound to its own AbilityUI.
    /// </summary>
    private void PreCreateAbilityUIs(int numNeeded)
    {
        while (m_actionGOs.Count < numNeeded)
        {
            GameObject ability = actionsGroup.AddButtonReturnGameObject();

            AbilityUI abilityUI = ability.GetComponent<AbilityUI>();
            var button = ability.GetComponent<BC.AirshipButton>();

            button.onFocused.AddListener(() => { SetSelectedAbility(abilityUI); });
            button.onSelectedJoypad.AddListener(() => { SelectAction(); });
            button.onSelectedClicked.AddListener(() => { AbilityUIClicked(abilityUI); });

            m_actionGOs.Add(ability);
        }
    }

    /// <summary>
    /// Attack holds zero-cost Ability cards and Ability holds those with any other cost, so each
    /// Ability card lands in one of the two. Item builds a fresh list from GameState's inventory,
    /// left empty when there is none. Returns null with no selected fighter or for Special.
    /// </summary>
    private List<AbilityInstance> GetAbilitiesForCategory(AbilitiesCategory category)
    {
        CombatFighter fighter = UIBehaviourSingleton<CombatUI>.Instance.GetSelectedFighter();
        List<AbilityInstance> abilities = null;

        if (fighter)
        {
            switch (category)
            {
                case AbilitiesCategory.Attack:
                    abilities = fighter.abilityInstances.Where(x => x.record.cardType == AbilityRecord.CardType.Ability && x.record.energyCost == 0).ToList();
                    break;

                case AbilitiesCategory.Ability:
                    abilities = fighter.abilityInstances.Where(x => x.record.cardType == AbilityRecord.CardType.Ability && x.record.energyCost != 0).ToList();
                    break;

                case AbilitiesCategory.Item:
                    abilities = new List<AbilityInstance>();
                    if (Singleton<GameState>.Instance.inventory != null)
                    {
                        Singleton<GameState>.Instance.SpawnAbilityInstancesForItems(abilities, fighter);
                    }
                    break;

                case AbilitiesCategory.Burst:
                    abilities = fighter.abilityInstances.Where(x => x.record.cardType == AbilityRecord.CardType.BattleBurst).ToList();
                    break;

                case AbilitiesCategory.Flee:
                    abilities = fighter.abilityInstances.Where(x => x.record.cardType == AbilityRecord.CardType.Flee).ToList();
                    break;
            }
        }

        return abilities;
    }

    /// <summary>
    /// Every pooled card is hidden, the pool is grown to fit, and the first N cards are filled in
    /// list order with hotkeys HotKey1 to HotKeyN. Fighter stats are recalculated before the list
    /// is built.
    /// </summary>
    private void SpawnAbilities()
    {
        var fighter = UIBehaviourSingleton<CombatUI>.Instance.GetSelectedFighter();

        m_abilityUIs.Clear();
        foreach (GameObject go in m_actionGOs)
        {
            go.SetActive(false);
        }

        if (fighter != null)
        {
            fighter.stats.Calculate();

            List<AbilityInstance> abilities = GetAbilitiesForCategory(m_selectedCategory);
            bool usingBurst = m_selectedCategory == AbilitiesCategory.Burst;

            PreCreateAbilityUIs(abilities.Count);

            int abilityAssignedHotkeyNum = 1;
            int abilitiesSpawned = 0;
            foreach (AbilityInstance abilityInstance in abilities)
            {
                if (abilitiesSpawned >= m_actionGOs.Count)
                    break;

                GameObject ability = m_actionGOs[abilitiesSpawned++];
                ability.SetActive(true);

                AbilityUI abilityUI = ability.GetComponent<AbilityUI>();
                abilityUI.fighter = fighter;
                abilityUI.abilityInstance = abilityInstance;

                abilityUI.choosingTarget = false;
                abilityUI.hotkey = "HotKey" + abilityAssignedHotkeyNum;

                // Burst cards get the burst look, and the one-second Update applies it at once, as
                // with the actions animator below.
                abilityUI.animator.SetBool("burst", usingBurst);
                abilityUI.animator.Update(1f);

                var abilityButton = ability.GetComponent<BC.AirshipButton>();
                // Unusable abilities are still listed, only drawn as disabled.
                abilityButton.drawAsDisabled = !CanSelectAbility(abilityInstance);

                m_abilityUIs.Add(abilityUI);
                ++abilityAssignedHotkeyNum;
            }

            actionsGroup.ResetScroll();

            //We always should show 2 columns so there exists 2 focus areas for the ability cards for controller layers.
            actionsGrid.constraintCount = 2;
            // The columns parameter is 2 when any card is shown and 0 for an empty list.
            actionsAnimator.SetInteger("columns", abilitiesSpawned > 0 ? 2 : 0);
            actionsAnimator.Update(1f); // Must be called or the value above won't be processed

            actionsContainerAnimator.SetBool("burst", usingBurst);
            actionsContainerAnimator.Update(1.0f);
        }
    }

    /// <summary>
    /// An ability is usable when the fighter can cast it and at least one fighter in the battle is
    /// a valid target type for it; the result is false with no selected fighter or a null instance.
    /// </summary>
    private bool CanSelectAbility(AbilityInstance abilityInstance)
    {
        var fighter = UIBehaviourSingleton<CombatUI>.Instance.GetSelectedFighter();

        if (fighter == null || abilityInstance == null)
            return false;

        bool possibleTargetFound = false;
        var fighters = BehaviourSingleton<BattleManager>.Instance.GetFighters();
        foreach (CombatFighter otherFighter in fighters)
        {
            if (fighter.IsValidTargetType(abilityInstance.record, otherFighter))
            {
                possibleTargetFound = true;
                break;
            }
        }

        return fighter.CanCast(abilityInstance) && possibleTargetFound;
    }

    /// <summary>
    /// For single-target types, pointer hover makes the hovered fighter the current target and
    /// unhighlights the previous one; team types keep every target highlighted.
    /// </summary>
    private void OnFighterHover(CombatFighter fighter)
    {
        if (m_selectedAbilityUI != null)
        {
            AbilityRecord.TargetType targetType = m_selectedAbilityUI.abilityInstance.record.targetType;
            if (targetType != AbilityRecord.TargetType.EnemyTeam && targetType != AbilityRecord.TargetType.FriendlyTeam)
            {
                if (m_selectedAbilityTargetFighter != null && m_selectedAbilityTargetFighter != fighter)
                {
                    m_selectedAbilityTargetFighter.HoverDeselect();
                }
                m_selectedAbilityTargetFighter = fighter;
            }
        }
    }

    /// <summary>
    /// When the pointer leaves a fighter under a team-wide ability, all valid targets are
    /// highlighted again.
    /// </summary>
    private void OnFighterStopHover(CombatFighter fighter)
    {
        if (m_selectedAbilityUI != null)
        {
            AbilityRecord.TargetType targetType = m_selectedAbilityUI.abilityInstance.record.targetType;
            if (targetType == AbilityRecord.TargetType.EnemyTeam || targetType == AbilityRecord.TargetType.FriendlyTeam)
            {
                SelectAllValidFighters();
            }
        }
    }

    /// <summary>
    /// Reselecting the current card returns early, while null always runs so the targets can be
    /// cleared. Each card's selected flag is matched by ability instance, listeners are removed
    /// from the old targets before the list is cleared, and every fighter is marked as a possible
    /// target or not.
    /// </summary>
    private void SetSelectedAbility(AbilityUI abilityUI)
    {
        if (abilityUI == m_selectedAbilityUI && abilityUI != null)
        {
            return;
        }

        CombatFighter fighter = UIBehaviourSingleton<CombatUI>.Instance.GetSelectedFighter();

        foreach (AbilityUI curAbilityUI in m_abilityUIs)
        {
            curAbilityUI.selected = abilityUI != null && curAbilityUI.abilityInstance == abilityUI.abilityInstance;
        }

        if (m_selectedAbilityUI != abilityUI)
        {
            m_selectedAbilityUI = abilityUI;
        }

        onAbilitySelect.Invoke();

        foreach (CombatFighter fightr in m_validFighterTargets)
        {
            fightr.onHover.RemoveListener(OnFighterHover);
            fightr.onStopHover.RemoveListener(OnFighterStopHover);
        }
        m_validFighterTargets.Clear();

        if (fighter != null && m_selectedAbilityUI != null)
        {
            var fighters = BehaviourSingleton<BattleManager>.Instance.GetFighters();
            foreach (CombatFighter abilityFighter in fighters)
            {
                bool validTarget = fighter.IsValidTargetType(m_selectedAbilityUI.abilityInstance.record, abilityFighter);
                bool isFriendlyTarget = m_selectedAbilityUI.abilityInstance.record.TargetsFriendlies();

                abilityFighter.SetPossibleTarget(validTarget, isFriendlyTarget);

                if (abilityFighter.ui)
                {
                    abilityFighter.ui.SetPossibleTarget(validTarget, isFriendlyTarget);
                }

                if (validTarget)
                {
                    abilityFighter.HoverDeselect();
                    abilityFighter.onHover.AddListener(OnFighterHover);
                    abilityFighter.onStopHover.AddListener(OnFighterStopHover);
                    m_validFighterTargets.Add(abilityFighter);
                }
            }
            // Targets with (faction, spawn) (1,0), (0,2) and (0,1) become (0,1), (0,2), (1,0), the
            // order the stick steps through.
            m_validFighterTargets.Sort((CombatFighter cf1, CombatFighter cf2) =>
            {
                if (cf1.team.faction < cf2.team.faction)
                {
                    return -1;
                }

                if (cf1.team.faction > cf2.team.faction)
                {
                    return 1;
                }

                return cf1.spawnPointIndex - cf2.spawnPointIndex;
            });
        }
        else
        {
            // With no card or no fighter, every fighter is unmarked.
            foreach (CombatFighter abilityFighter in BehaviourSingleton<BattleManager>.Instance.GetFighters())
            {
                abilityFighter.SetPossibleTarget(false, false);
                if (abilityFighter.ui)
                {
                    abilityFighter.ui.SetPossibleTarget(false, false);
                }
            }
        }

        // The new list starts with no target and no highlight; SelectAction picks the first one.
        ChangeFighterTarget(-1);
        DeselectAllValidFighters();
    }
}
