/*
 * Drives the on-screen dungeon exploration and combat interface. It finds its child widgets once
 * in Awake and waits in Start for the application to finish initializing. After that, Update shows
 * or hides the UI each frame, reads input for skill hotkeys, hero switching, buff info mode,
 * interaction and the minimap, and raycasts under the cursor to highlight targets. Choosing a hero
 * goes through SetSelectedFighter, which updates GameState, hands the fighter's stats to the
 * DungeonPlayer and refills the three skill slots; an armed skill waits in mSelectedSkillUI until
 * a ground, point, trap or lock target sends it to SkillCastSequence, which clears it again.
 * Party, death, room and dungeon-start events come through SimpleEventSystem listeners registered
 * in Start and removed in OnDestroy, and when no living hero can be selected a coroutine plays the
 * defeat banner, then leaves for the world map or ends the demo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using BC;
using BCDungeon;

// All UI for the combat phase of dungeons
public class DungeonCombatUI:BehaviourSingleton<DungeonCombatUI>
{
    ////////// CONSTANTS //////////
    static bool HIDE_HEROES_AND_SKILLS = false;

    //////// MEMBER VARIABLES ////////
    // used to access unity objects
    [SerializeField]
    protected DungeonPlayer m_dungeonPlayer;
    /// <summary>
    /// Ground-target marker found by the SkillshotUI tag; it can stay null when no such object
    /// exists, and it is shown only while a ground-targeted skill is being aimed.
    /// </summary>
    private GroundTarget mGroundTarget;
    /// <summary>
    /// Last ground point hit while aiming, already lifted slightly above the floor; GroundCast
    /// sends it as the cast target.
    /// </summary>
    private Vector3 mTargetPos;
    /// <summary>
    /// Record of the skill most recently sent to a cast; written by GroundCast and by point skills
    /// in OnSkillUIPointerDown.
    /// </summary>
    private SkillRecord mSkillshotSkillRecord;
    /// <summary>
    /// Fighter whose skills fill the skill slots and whose stats the DungeonPlayer uses; changed
    /// only through SetSelectedFighter.
    /// </summary>
    private DungeonFighter m_selectedFighter = null;
    /// <summary>
    /// Skill slot that is armed and waiting for a target, or null when none is armed;
    /// SkillCastSequence and SpawnSkillsForSelectedFighter clear it.
    /// </summary>
    private SkillUI mSelectedSkillUI;
    private AirshipButton m_exitDungeonButton;
    /// <summary>
    /// Local visibility flag, one of the inputs to isShown.
    /// </summary>
    private bool m_uiShown = true;
    public UnityEngine.Events.UnityEvent onSelectedFighterChanged = new UnityEngine.Events.UnityEvent();
    /// <summary>
    /// Becomes true at the first pointer down on any skill slot; from then on pointer enter and
    /// exit keep m_hoveredSkillUI current.
    /// </summary>
    private bool m_mouseClickedSkill = false;
    private SkillUI m_hoveredSkillUI;
    private bool m_isTargetCursorSet = false;
    /// <summary>
    /// True while the buff info button is held and some hero has a buff; it drives hero panel focus
    /// and is exposed as isSuppressingMovement.
    /// </summary>
    private bool m_buffInfoMode = false;
    private List<SkillUI> mSkillUIs = new List<SkillUI>();

    //////// PROPERTY GETTERS ////////
    public DungeonPlayer dungeonPlayer { get { return m_dungeonPlayer; } }
    /// <summary>
    /// Set at the end of Start; Update and OnEnable do nothing until then.
    /// </summary>
    private bool initComplete { get; set; }
    public DungeonFighter selectedFighter { get { return m_selectedFighter; } }
    public List<SkillUI> skillUIs { get { return mSkillUIs; } }

    Rewired.Player playerInput { get; set; }
    BuffPopup buffsPopup { get; set; }
    AirshipUIRoot heroesUiRoot { get; set; }
    public DungeonMiniMapUI dungeonMapUI { get; private set; }
    public DebugDungeonMapUI dungeonMapDebugUI { get; private set; }
    Animator animator { get; set; }
    Animator heroesAnimator { get; set; }
    GameObject defeatHeader { get; set; }
    Animator dungeonNameplateAnimator { get; set; }
    TextMeshProUGUI dungeonNameplateTitle { get; set; }
    TextMeshProUGUI dungeonNameplateDesc { get; set; }

    public bool isSuppressingMovement { get { return m_buffInfoMode; } }
    /// <summary>
    /// The UI counts as shown only when it is not hidden locally or globally, the minimap is closed
    /// and no story popup is open; Update feeds this to the animator and the hero panels every
    /// frame.
    /// </summary>
    public bool isShown { get { return m_uiShown && !GlobalVars.Instance.hideUI && !dungeonMapUI.IsShown() && !StoryPopupManager.Instance.opened; } }

    /// <summary>
    /// Raised by the dungeonRoomChanged event and consumed in the next Update, which rebinds door
    /// and trap clicks.
    /// </summary>
    public bool hasRoomChanged { get; set; }

    ////////// PRIVATE METHODS //////////

    private void Awake()
    {
        // Registers this object as the BehaviourSingleton instance; OnDestroy deregisters it.
        RegisterSingletonInstance(this);

        animator = GetComponent<Animator>();
        hasRoomChanged = false;

        // The heroes panel starts unfocusable; ToggleBuffInfoMode makes it focusable only while
        // buff info mode is on.
        heroesUiRoot = gameObject.FindChildByName("HeroesUI", true).GetComponent<AirshipUIRoot>();
        heroesUiRoot.focusable = false;
        heroesAnimator = heroesUiRoot.gameObject.GetComponent<Animator>();

        // The defeat banner stays hidden until a defeat or demo-end sequence shows it.
        defeatHeader = gameObject.FindChildByName("DefeatHeader", true);
        defeatHeader.gameObject.SetActive(false);

        buffsPopup = gameObject.FindChildByName("BuffsPopup", true).GetComponent<BuffPopup>();
        dungeonMapUI = gameObject.FindChildByName("DungeonMapUI", true).GetComponent<DungeonMiniMapUI>();
        dungeonMapDebugUI = gameObject.FindChildByName("DebugDungeonMapUI", true).GetComponent<DebugDungeonMapUI>();
        dungeonMapDebugUI.gameObject.SetActive(false);

        // The exit button is wired here but starts inactive; clicking it calls
        // DungeonMaster.ExitToWorldMap with no save flag.
        m_exitDungeonButton = gameObject.FindChildByName("ExitDungeon", true).GetComponent<AirshipButton>();
        m_exitDungeonButton.onSelectedClicked.AddListener(OnLeaveDungeonClicked);
        m_exitDungeonButton.gameObject.SetActive(false);

        // Binds panels DungeonHeroUI1 to DungeonHeroUI3 in that order, so panel index n matches
        // fighter index n in PopulateHeroes; every panel shares the one buffs popup.
        int i = 0;
        for (i = 1; i <= 3; i++)
        {
            var dungeonHeroUI = gameObject.FindChildByName(string.Format("DungeonHeroUI{0}", i), true)
                .GetComponent<DungeonHeroUI>();
            dungeonHeroUI.buffsPopup = buffsPopup;
            dungeonHeroUIs.Add(dungeonHeroUI);
        }

        // FindWithTag searches the whole scene, not only this object's children; a marker that is
        // found starts hidden.
        if (GameObject.FindWithTag("SkillshotUI") != null)
        {
            mGroundTarget = GameObject.FindWithTag("SkillshotUI").GetComponent<GroundTarget>();
            if (mGroundTarget)
            {
                mGroundTarget.gameObject.SetActive(false);
            }
        }
        // Slots Skill UI 1 to 3 get the hotkey actions HotKey1 to HotKey3, because the
        // post-increment yields 1, 2, 3 in turn. Each lambda captures the per-iteration local
        // tmpSkillUI, so every listener reports its own slot.
        int hotKeyIndex = 1;
        for (i = 1; i <= 3; i++)
        {
            SkillUI skillUI = gameObject.FindChildByName(string.Format("Skill UI {0}", i), true).GetComponent<SkillUI>();
            SkillUI tmpSkillUI = skillUI;
            tmpSkillUI.fighter = null;
            tmpSkillUI.onPointerDown.AddListener(() => { OnSkillUIPointerDown(tmpSkillUI); });
            tmpSkillUI.onPointerEnter.AddListener(() => { OnSkillUIPointerEnter(tmpSkillUI); });
            tmpSkillUI.onPointerExit.AddListener(() => { OnSkillUIPointerExit(tmpSkillUI); });
            tmpSkillUI.hotkey = "HotKey" + hotKeyIndex++;
            mSkillUIs.Add(skillUI);
        }

        // The nameplate is optional and starts hidden; showDungeonNameplate activates it for each
        // banner.
        GameObject nameplate = gameObject.FindChildByName("DungeonNameplate", true);
        if (nameplate != null)
        {
            dungeonNameplateAnimator = nameplate.GetComponent<Animator>();
            dungeonNameplateTitle = nameplate.FindChildByName("TextMeshPro_dungeonName", true).GetComponent<TextMeshProUGUI>();
            dungeonNameplateDesc = nameplate.FindChildByName("TextMeshPro_dungeonType", true).GetComponent<TextMeshProUGUI>();
            dungeonNameplateAnimator.gameObject.SetActive(false);
        }
    }


    // for initializations which cannot be done in Awake because other objects don't know about this one yet at Awake-time
    IEnumerator Start()
    {
        // Polls one frame at a time until the application reports that it is initialized, because
        // the input player, DungeonMaster and event system singletons are used right after.
        while (!BattleChasersApplication.Instance.initComplete)
        {
            yield return null;
        }
        
        // Input is read for the player id held in GlobalVars; while this is null, Update stops
        // after the visibility step.
        playerInput = Rewired.ReInput.players.GetPlayer(GlobalVars.Instance.currentPlayerId);

        // If a scene object named EventSystem carries that component, it becomes
        // EventSystem.current, which CursorUpdate and ground aiming query for pointer-over-UI.
        GameObject globalEventSysObj = GameObject.Find("EventSystem");
        if (globalEventSysObj != null)
        {
            EventSystem eventSystem = globalEventSysObj.GetComponent<EventSystem>();
            if (eventSystem != null)
            {
                EventSystem.current = eventSystem;
            }
        }

        // Binds the doors and traps already in the room, then listens for later room changes both
        // directly on the current dungeon and through the dungeonRoomChanged event flag.
        OnRoomChanged();
        if (DungeonMaster.Instance.currentDungeon != null)
        {
            DungeonMaster.Instance.currentDungeon.onRoomChanged.AddListener(() => { OnRoomChanged(); });
        }
        SimpleEventSystem.Instance.RegisterEventListener("startDungeon", OnStartDungeon);
        SimpleEventSystem.Instance.RegisterEventListener("characterDied", OnCharacterDied);
        SimpleEventSystem.Instance.RegisterEventListener("dungeonRoomChanged", onRoomChangedEventHandler);
        SimpleEventSystem.Instance.RegisterEventListener("partyChanged", OnPartyChanged);

        // Heroes are laid out and a fighter is selected before initComplete is set, so Update
        // begins with the panels and selection in place.
        PopulateHeroes();
        SelectFirstSelectableFighter();

        initComplete = true;

        // Debug memory test: once loading, fading and fighter resource loading are done and three
        // more seconds pass, it logs the cycle number, increments it and returns to the main menu.
        if (GlobalVars.Instance.debugRunMemoryTest)
        {
            while ((LoadingScreen.Exists && LoadingScreen.Instance.IsShown()) || (ScreenFade.Exists && ScreenFade.Instance.alpha > 0))
            {
                yield return null;
            }

            while (FighterCombatResourceManager.Instance.isLoading)
            {
                yield return null;
            }

            yield return new WaitForSeconds(3);
            
            Debug.LogFormat("DEBUG LOAD LOOP: Returning to main menu at {0} seconds, completed loop {1}", Time.unscaledTime, BattleChasersApplication.Instance.debugLoadLoopCycleNum++);
            BattleChasersApplication.Instance.ReturnToMainMenu(true);
        }
    }

    void OnEnable()
    {
        // Re-enabling after Start has finished rebuilds the hero panels and reapplies the current
        // fighter with forceReload; before that, Start does this setup itself.
        if (initComplete)
        {
            PopulateHeroes();
            ReloadFighter();
        }
    }

    void OnDisable()
    {
        // Hides the nameplate so that a banner cut off by disabling does not remain visible when
        // the UI returns.
        dungeonNameplateAnimator.gameObject.SetActive(false);
        
        // if we were in buff info mode, toggle back to close to make sure we aren't frozen next time we open this object
        if (m_buffInfoMode)
        {
            ToggleBuffInfoMode();
        }
    }

    void OnDestroy()
    {
        SimpleEventSystem.Instance.DeregisterEventListener("partyChanged", OnPartyChanged);
        SimpleEventSystem.Instance.DeregisterEventListener("startDungeon", OnStartDungeon);
        SimpleEventSystem.Instance.DeregisterEventListener("characterDied", OnCharacterDied);
        SimpleEventSystem.Instance.DeregisterEventListener("dungeonRoomChanged", onRoomChangedEventHandler);

        DeregisterSingletonInstance(this);
    }
    
    /// <summary>
    /// Defers the refresh to a coroutine so that the party is read at the end of the frame.
    /// </summary>
    void OnPartyChanged(GenericContainer data)
    {
        StartCoroutine(onPartyChanged());
    }

//we wait to end of frame because its possible the fight start ui is enabled during this event,
//if its not then i dont mind waiting 1 frame.
    IEnumerator onPartyChanged()
    {
        yield return new WaitForEndOfFrame();
        PopulateHeroes();
        SelectFirstSelectableFighter();

    }

    /// <summary>
    /// Reselects only when the fighter that died, matched by record id, is the selected one; a
    /// missing or blank id is ignored.
    /// </summary>
    void OnCharacterDied(GenericContainer data)
    {
        string fighter;
        if (data.Get("fighter", out fighter))
        {
            if (fighter != null && !fighter.Blank())
            {
                if (m_selectedFighter.record.id == fighter)
                {
                    SelectFirstSelectableFighter();
                }
            }
        }
    }

    void OnStartDungeon(GenericContainer data)
    {
        // No banner is shown when no dungeon or dungeon id is set, or for the md_airshipcrash
        // dungeon.
        if (DungeonMaster.Instance.currentDungeon != null && !string.IsNullOrEmpty(DungeonMaster.Instance.currentDungeon.dungeonId))
        {
            if (DungeonMaster.Instance.currentDungeon.dungeonId != "md_airshipcrash")
            {
                StartCoroutine(ShowStartDungeon());
            }
        }
    }

    /// <summary>
    /// Waits until the loading screen is inactive and the screen fade is fully clear, then shows
    /// the dungeon name and type.
    /// </summary>
    IEnumerator ShowStartDungeon()
    {
        while (BehaviourSingleton<LoadingScreen>.Instance.gameObject.activeInHierarchy)
        {
            yield return null;
        }

        while (BehaviourSingleton<ScreenFade>.Instance.alpha != 0)
        {
            yield return null;
        }

        yield return showDungeonNameplate(DungeonMaster.Instance.currentDungeon.dungeonName, DungeonMaster.Instance.currentDungeon.dungeonTypeName);
    }

    public void ShowDungeonNameplate(string name, string subtext)
    {
        StartCoroutine(showDungeonNameplate(name, subtext));
    }

    /// <summary>
    /// Plays the in sound, shows the name and subtext for 3.3 seconds, plays the out sound and
    /// hides the plate one second later, 4.3 seconds in all.
    /// </summary>
    IEnumerator showDungeonNameplate(string name, string subtext)
    {
        AkSoundEngine.PostEvent("dungeon_banner_in", gameObject);
        dungeonNameplateAnimator.gameObject.SetActive(true);
        dungeonNameplateTitle.text = name;
        dungeonNameplateDesc.text = subtext;

        yield return new WaitForSeconds(3.3f);
        AkSoundEngine.PostEvent("dungeon_banner_out", gameObject);
        yield return new WaitForSeconds(1);
        dungeonNameplateAnimator.gameObject.SetActive(false);
    }

    List<DungeonHeroUI> dungeonHeroUIs = new List<DungeonHeroUI>();
    /// <summary>
    /// Pairs hero panels with DungeonManager fighters by index and hides panels past the fighter
    /// count. With 2 fighters and 3 panels, panels 0 and 1 show, panel 2 hides, and heroCount
    /// becomes 2 for the animator layout.
    /// </summary>
    private void PopulateHeroes()
    {
        int totalFighters = 0;
        for (int heroNum = 0; heroNum < dungeonHeroUIs.Count; heroNum++)
        {
            if (heroNum < DungeonManager.Instance.fighters.Count)
            {
                var tmpFighter = DungeonManager.Instance.fighters[heroNum];
                // The local tmpFighter gives each lambda its own fighter rather than sharing the
                // loop variable.
                tmpFighter.onClick.AddListener(() => { OnFighterClicked(tmpFighter); });
                dungeonHeroUIs[heroNum].gameObject.SetActive(true);
                dungeonHeroUIs[heroNum].SetFighter(tmpFighter);
                totalFighters++;
            }
            else
            {
                dungeonHeroUIs[heroNum].gameObject.SetActive(false);
            }
        }

        heroesAnimator.SetInteger("heroCount", totalFighters);
    }

    void onRoomChangedEventHandler(GenericContainer data)
    {
        // Only flags the change; the rebinding waits for Update.
        hasRoomChanged = true;
    }

    /// <summary>
    /// When the demoMode flag is positive and endDemoOnDeath is set, the demo ends; every other
    /// case runs the normal defeat sequence.
    /// </summary>
    private void HandleAllFightersDead()
    {
        if (GameState.Instance.GetFlag("demoMode") > 0
            && GlobalVars.Instance.endDemoOnDeath)
        {
            StartCoroutine(DemoCompleteSequence());
        }
        else
        {
            StartCoroutine(PlayersDiedSequence());
        }
    }

    IEnumerator PlayersDiedSequence()
    {
        // SetVisibility(true) hides the combat UI during the banner, and SetVisibility(false) at
        // the end shows it again.
        SetVisibility(true);

        BigBookUI.Instance.CloseBook();
        // Input schemes stay suppressed through the banner and are released by
        // EndSuppressAllSchemes once the exit has been started.
        InputSchemeManager.Instance.StartSuppressingSchemes(this, (InputSchemeType)(-1));
            
        yield return new WaitForSeconds(1);

        defeatHeader.gameObject.SetActive(true);
        yield return new WaitForSeconds(4);
        defeatHeader.gameObject.SetActive(false);

        // At or below the save difficulty limit the dungeon is saved; above it, saving is switched
        // off and the dungeon is reset by id.
        if ((int)DungeonMaster.Instance.dungeonDifficulty <= BC.GlobalVars.Instance.maxDungeonDifficultyAllowingSaves)
        {
            DungeonMaster.Instance.SaveCurrentDungeon();
        }
        else //can't save at this difficulty
        {
            DungeonMaster.Instance.allowDungeonSave = false;
            DungeonMaster.Instance.ResetDungeon(DungeonMaster.Instance.currentDungeon.dungeonId);
        }
        
        // Leaves with saveOnExit false, since any save has already been made just above.
        ExitToWorldMap(false);

        InputSchemeManager.Instance.EndSuppressAllSchemes();

        SetVisibility(false);
    }

    /// <summary>
    /// Like the defeat sequence, but after the banner it fades to black over two seconds, stops all
    /// audio and returns to the main menu instead of the world map.
    /// </summary>
    IEnumerator DemoCompleteSequence()
    {
        SetVisibility(true);

        BigBookUI.Instance.CloseBook();
        InputSchemeManager.Instance.StartSuppressingSchemes(this, (InputSchemeType) (-1));

        yield return new WaitForSeconds(1);

        defeatHeader.gameObject.SetActive(true);
        yield return new WaitForSeconds(4);

        ScreenFade.Instance.FadeToBlack(2);

        yield return new WaitForSeconds(2);

        SetVisibility(false);

        defeatHeader.gameObject.SetActive(false);
        
        AkSoundEngine.PostEvent("stop_all", gameObject);
        BattleChasersApplication.Instance.ReturnToMainMenu(false, true);
    }    

    /// <summary>
    /// Prefers the hero in GameState.currFighterStats when that hero is in the party and alive,
    /// then the first living fighter in DungeonManager order; if neither exists, all heroes are
    /// treated as dead.
    /// </summary>
    private void SelectFirstSelectableFighter()
    {
        if (GameState.Instance.currFighterStats != null)
        {
            if (GameState.Instance.currFighterStats.isInParty)
            {
                if (GameState.Instance.currFighterStats.IsAlive())
                {
                    SetSelectedFighter(GameState.Instance.currFighterStats);
                    return;
                }
            }
        }

        foreach (var fighter in BehaviourSingleton<DungeonManager>.Instance.fighters)
        {
            if (fighter.IsAlive())
            {
                SetSelectedFighter(fighter);
                return;
            }
        }

        // if we didn't return we probably don't have any valid heroes anymore
        HandleAllFightersDead();
    }

    /// <summary>
    /// Assigns the click handlers rather than adding them, so each call after a room change
    /// replaces earlier bindings instead of stacking them; FindObjectsOfType returns only active
    /// objects.
    /// </summary>
    public void OnRoomChanged()
    {
        // register click events for all doors and traps
        Trap[] traps = GameObject.FindObjectsOfType(typeof(Trap)) as Trap[];
        foreach (Trap trap in traps)
        {
            Trap tmpTrap = trap;
            trap.onClick = () => { OnTrapClicked(tmpTrap); };
        }

        Door[] doors = GameObject.FindObjectsOfType(typeof(Door)) as Door[];
        foreach (Door door in doors)
        {
            Door tmpDoor = door;
            door.onClick = () => { OnDoorClicked(tmpDoor); };
        }
    }
    
    /// <summary>
    /// Highlights the cursor only when the pointer is not over UI: always for an armed ground
    /// skill, for trap, breakable or lock skills only over a matching object, and with no armed
    /// skill only over a switch. Other target types leave the cursor alone.
    /// </summary>
    private void CursorUpdate(GameObject cursorOver)
    {
        if (!EventSystem.current.IsPointerOverGameObject())
        {
            if (mSelectedSkillUI != null && mSelectedSkillUI.skillInstance.record != null)
            {
                if (mSelectedSkillUI.skillInstance.record.targetType == SkillRecord.TargetType.Ground)
                {
                    setTargetTextureOnCursor();
                }
                else if (mSelectedSkillUI.skillInstance.record.targetType == SkillRecord.TargetType.Trap)
                {
                    if (cursorOver != null && cursorOver.GetComponent<Trap>() != null)
                    {
                        setTargetTextureOnCursor();
                    }
                }
                else if (mSelectedSkillUI.skillInstance.record.targetType == SkillRecord.TargetType.Breakable)
                {
                    if (cursorOver != null && cursorOver.GetComponent<Breakable>() != null)
                    {
                        setTargetTextureOnCursor();
                    }
                }
                else if (mSelectedSkillUI.skillInstance.record.targetType == SkillRecord.TargetType.Lock) 
                {
                    if (cursorOver != null && cursorOver.GetComponent<Door>() != null)
                    {
                        setTargetTextureOnCursor();
                    }
                }
            }
            else
            {
                if (cursorOver != null && cursorOver.GetComponent<Switch>() != null)
                {
                    setTargetTextureOnCursor();
                }
            }
        }
    }

    private void setTargetTextureOnCursor()
    {
        AirshipUIManager.Instance.SetCursorHighlighting();
    }

    /// <summary>
    /// Steps forward through the fighters, wrapping to 0, and stops at the first living one. With 3
    /// fighters, index 0 selected and fighter 1 dead, the loop visits 1 and then 2 and selects 2;
    /// if no other fighter lives, Count steps bring the index back to the start and nothing
    /// changes.
    /// </summary>
    public void SetNextHero()
    {
        if (dungeonPlayer.isBusy || dungeonPlayer.isFrozen)
        { return; }

        int startIndex = GetSelectedFighterIndex();

        int fighterIndex = startIndex;
        for (int i = 0; i < DungeonManager.Instance.fighters.Count; i++)
        {
            fighterIndex++;
            if (fighterIndex >= DungeonManager.Instance.fighters.Count)
            {
                fighterIndex = 0;
            }

            if (DungeonManager.Instance.fighters[fighterIndex].IsAlive())
            {
                break;
            }
        }
        setFighterFromIndex(fighterIndex);
    }

    /// <summary>
    /// Mirror of SetNextHero that steps backward and wraps to the last index.
    /// </summary>
    public void SetPrevHero()
    {
        if (dungeonPlayer.isBusy || dungeonPlayer.isFrozen)
        { return; }

        int startIndex = GetSelectedFighterIndex();

        int fighterIndex = startIndex;
        for (int i = 0; i < DungeonManager.Instance.fighters.Count; i++)
        {
            fighterIndex--;
            if (fighterIndex < 0)
            {
                fighterIndex = DungeonManager.Instance.fighters.Count - 1;
            }

            if (DungeonManager.Instance.fighters[fighterIndex].IsAlive())
            {
                break;
            }
        }
        
        setFighterFromIndex(fighterIndex);
    }

    /// <summary>
    /// Switches only when the index differs, so wrapping back to the current fighter spawns no
    /// effect; the switch effect is created as a child of the player at its position.
    /// </summary>
    private void setFighterFromIndex(int newFighterIndex)
    {
        int startIndex = GetSelectedFighterIndex();

        if (newFighterIndex != startIndex)
        {
            SetSelectedFighter(DungeonManager.Instance.fighters[newFighterIndex]);
            if (dungeonPlayer != null 
                && dungeonPlayer.switchCharactersEffect != null)
            {
                GameObject switchCharactersEffect = Instantiate(dungeonPlayer.switchCharactersEffect,
                    dungeonPlayer.cachedTransform.position,
                    dungeonPlayer.cachedTransform.rotation,
                    dungeonPlayer.transform);
            }
        }
    }

    /// <summary>
    /// Reapplies the current fighter with forceReload, which refreshes the player and skill slots
    /// without playing the switch sound.
    /// </summary>
    public void ReloadFighter()
    {
        SetSelectedFighter(DungeonManager.Instance.fighters[GetSelectedFighterIndex()], true);
    }

    /// <summary>
    /// Searches the object and its children; a null or destroyed object yields null, and
    /// GetPlayerFromObject below works the same way.
    /// </summary>
    private DungeonAI GetAIFromObject(GameObject gameObj)
    {
        if (gameObj)
        {
            DungeonAI dungeonAI = gameObj.GetComponentInChildren<DungeonAI>();
            if (dungeonAI != null)
            {
                return dungeonAI;
            }
        }
        return null;
    }

    private DungeonPlayer GetPlayerFromObject(GameObject gameObj)
    {
        if (gameObj)
        {
            DungeonPlayer dungeonPlayer = gameObj.GetComponentInChildren<DungeonPlayer>();
            if (dungeonPlayer != null)
            {
                return dungeonPlayer;
            }
        }
        return null;
    }

    private void OnLeaveDungeonClicked()
    {
        DungeonMaster.Instance.ExitToWorldMap();
    }

    /// <summary>
    /// Flips the mode and makes the heroes panel and each hero's buffs focusable to match; entering
    /// resets UI focus and brings all hero panels into visual focus, and leaving clears that focus.
    /// </summary>
    private void ToggleBuffInfoMode()
    {
        m_buffInfoMode = !m_buffInfoMode;
        heroesUiRoot.focusable = m_buffInfoMode;
        foreach (var heroUI in dungeonHeroUIs)
        {
            heroUI.SetBuffsFocusable(m_buffInfoMode);
        }
        if (m_buffInfoMode)
        {
            AirshipUIManager.Instance.ResetFocus();
            List<GameObject> itemList = new List<GameObject>();
            foreach (DungeonHeroUI heroUI in dungeonHeroUIs)
            {
                itemList.Add(heroUI.gameObject);
            }
            VisualFocusManager.Instance.BringItemsIntoFocus(itemList);
        }
        else
        {
            VisualFocusManager.Instance.ClearFocus();
        }
    }
    
    /// <summary>
    /// Runs only after Start completes, in this order: room rebinding, visibility, hotkeys, buff
    /// info mode, cursor raycast and highlighting, debug or hero-switch input, ground aiming,
    /// interaction and the minimap.
    /// </summary>
    void Update()
    {
        if (!initComplete)
        {
            return;
        }
        
        if (hasRoomChanged)
        {
            OnRoomChanged();
            hasRoomChanged = false;
        }

        animator.SetBool("show", isShown);
        foreach (var heroUI in dungeonHeroUIs)
        {
            heroUI.isVisible = isShown;
        }

        // check if hotkeys were used to initiate skill selection
        if (playerInput == null)
        {
            return;
        }
        
        // A hotkey both uses the slot's skill and takes the same path as a pointer down, so
        // keyboard and mouse selection behave alike.
        foreach (SkillUI skillUI in mSkillUIs)
        {
            if (playerInput.GetButtonDown(skillUI.hotkey))
            {
                skillUI.UseSkill();
                OnSkillUIPointerDown(skillUI);
            }
        }
        
        // check if buff info mode should be entered or exited
        bool shouldEnter = playerInput.GetButtonTimePressed(RewiredConsts.Action.Buff_Info_Mode) > 0;
        // Buff info mode follows the held button, but stays off while the pause menu, the big book
        // or a tutorial is shown.
        if (PauseMenu.Instance.IsShown())
        {
            shouldEnter = false;
        }
        if (BigBookUI.Instance.isOpen)
        {
            shouldEnter = false;
        }
        if (TutorialManager.Instance.IsShown())
        {
            shouldEnter = false;
        }
        
        // Holding the button does nothing unless some party hero carries a buff with an icon. The
        // toggle below fires only when the wanted state differs from the current one, so the mode
        // ends as soon as the button is released.
        if (shouldEnter)
        {
            // verify any of our party members actually have buffs on them
            bool foundValidSignal = false;

            foreach (FighterStats stats in GameState.Instance.GetPartyHeroes())
            {
                if (!foundValidSignal)
                {
                    foreach (CombatBuffInstance buffInstance in stats.attachedBuffs)
                    {
                        // we will never have an empty buff slot icon so assume any buff will have a valid icon
                        if (buffInstance.record.icon != null)
                        {
                            foundValidSignal = true;
                            break;
                        }
                    }
                }
            }

            if (!foundValidSignal)
            {
                shouldEnter = false;
            }
        }

        if (m_buffInfoMode != shouldEnter)
        {
            ToggleBuffInfoMode();
        }

        GameObject cursorOver = null;

        // The cursor target comes from a 3D raycast against every layer except Blocking; if that
        // hits nothing, a 2D raycast with zero direction and zero distance tests the cursor's
        // world point for a 2D collider.
        if (Camera.main != null)
        {
            // get layer to check against
            int layerMask = ~(1 << LayerMask.NameToLayer("Blocking"));

            // update raycast
            Vector2 cursorScreenPos = GameKey.GetCursorScreenPos(playerInput);
            Ray ray = Camera.main.ScreenPointToRay(cursorScreenPos);
            RaycastHit rayCastHit = new RaycastHit();
            if (Physics.Raycast(ray, out rayCastHit, Mathf.Infinity, layerMask))
            {
                cursorOver = rayCastHit.collider.gameObject;

                // Debug teleport moves the player to the 3D hit point.
                if (GameKey.GetDebugButtonDown(playerInput, RewiredConsts.Action.Debug_Teleport))
                {
                    if (dungeonPlayer != null)
                    {
                        dungeonPlayer.Teleport(rayCastHit.point);
                    }
                }
            }

            if (cursorOver == null)
            {
                Vector3 originalPos = Camera.main.ScreenToWorldPoint(cursorScreenPos);
                RaycastHit2D rayCastHit2D = Physics2D.Raycast(
                    new Vector2(originalPos.x,originalPos.y), 
                    Vector2.zero, 0, layerMask);
                if (rayCastHit2D)
                {
                    cursorOver = rayCastHit2D.collider.gameObject;
                }
            }

            CursorUpdate(cursorOver);
        }

        // While Toggle_Debug is held, the debug actions replace item use and hero switching:
        // toggle global UI hiding, or kill the AI or player under the cursor, or hit them for 5 or
        // 10 percent.
        if (playerInput.GetButton(RewiredConsts.Action.Toggle_Debug))
        {
            if (GameKey.GetDebugButtonDown(playerInput, RewiredConsts.Action.Toggle_UI))
            {
                GlobalVars.Instance.hideUI = !GlobalVars.Instance.hideUI;
            }
            if (GameKey.GetDebugButtonDown(playerInput, RewiredConsts.Action.Debug_Kill))
            {
                DungeonAI targetAI = GetAIFromObject(cursorOver);
                if (targetAI != null && targetAI.gameObject.activeInHierarchy)
                {
                    targetAI.KillAI();
                }

                DungeonPlayer targetPlayer = GetPlayerFromObject(cursorOver);
                if (targetPlayer != null)
                {
                    targetPlayer.AttemptApplyPercentageDamageCurrentFighter(100, 100, 1, true);
                }

            }
            if (GameKey.GetDebugButtonDown(playerInput, RewiredConsts.Action.Debug_Hit_Light))
            {
                DungeonAI targetAI = GetAIFromObject(cursorOver);
                if (targetAI != null && targetAI.gameObject.activeInHierarchy)
                {
                    targetAI.ApplyPercentageDamage(5, 5, 0f, true, GlobalVars.Instance.minEnemyHealthPctRemainingFromTraps);
                }

                DungeonPlayer targetPlayer = GetPlayerFromObject(cursorOver);
                if (targetPlayer != null)
                {
                    targetPlayer.AttemptApplyPercentageDamageCurrentFighter(5, 5, 0f, false);
                }
            }
            if (GameKey.GetDebugButtonDown(playerInput, RewiredConsts.Action.Debug_Hit_Heavy))
            {
                DungeonAI targetAI = GetAIFromObject(cursorOver);
                if (targetAI != null && targetAI.gameObject.activeInHierarchy)
                {
                    targetAI.ApplyPercentageDamage(10, 10, 0f, true, GlobalVars.Instance.minEnemyHealthPctRemainingFromTraps);
                }

                DungeonPlayer targetPlayer = GetPlayerFromObject(cursorOver);
                if (targetPlayer != null)
                {
                    targetPlayer.AttemptApplyPercentageDamageCurrentFighter(10, 10, 0f, true);
                }
            }
        }
        else
        {
            // Next_Hero wins when both switch buttons go down in the same frame.
            if (playerInput.GetButtonDown(RewiredConsts.Action.Use_Item))
            {
                BC.UniversalItemSelectorUI.Instance.SelectItemToUse();
            }
            if (playerInput.GetButtonDown(RewiredConsts.Action.Next_Hero))
            {
                SetNextHero();
            }
            else if (playerInput.GetButtonDown(RewiredConsts.Action.Prev_Hero))
            {
                SetPrevHero();
            }
        }




        // The ground marker shows only while an armed ground skill has charges, the pointer is off
        // the UI and the cursor ray hits something; every other case hides it.
        if (mSelectedSkillUI && mSelectedSkillUI.skillInstance.skillChargesLeft > 0)
        {
            if (mSelectedSkillUI.skillInstance.record.targetType == SkillRecord.TargetType.Ground)
            {
                if (!EventSystem.current.IsPointerOverGameObject())
                {
                    // Get PLAYER's legit mouse position
                    Vector2 cursorScreenPos = GameKey.GetCursorScreenPos(playerInput);

                    // Legit mouse
                    Ray ray = Camera.main.ScreenPointToRay(cursorScreenPos);
                    RaycastHit hitData = new RaycastHit();

                    // Project mouse position onto world space
                    if (Physics.Raycast(ray, out hitData, Mathf.Infinity))
                    {
                        // The hit point is lifted 0.05 units so the marker draws above the floor;
                        // this ray uses no layer mask, unlike the cursor ray above.
                        mTargetPos = hitData.point;
                        // Cheap offset to render the ground target above floor
                        mTargetPos.y += 0.05f;
                        mGroundTarget.targetPos = mTargetPos;

                        mGroundTarget.gameObject.SetActive(true);

                        // The cast fires while Cursor_Select is held, not only on the press. The
                        // cast clears the armed skill, so the next frame hides the marker, unless
                        // the player was busy or frozen.
                        if (dungeonPlayer != null && playerInput.GetButton(RewiredConsts.Action.Cursor_Select))
                        {
                            // The heading comes from the flattened, normalized direction to the
                            // target: a target straight along +z gives Atan2(0, -1) = 180 degrees,
                            // and one along +x gives Atan2(-1, 0) = -90 degrees.
                            Vector3 skillshotDir = mTargetPos - dungeonPlayer.cachedTransform.position;
                            skillshotDir.y = 0;
                            skillshotDir.Normalize();

                            // calculate heading based off the delta between the fighter and the skillshot target
                            dungeonPlayer.frozenHeading =
                                Mathf.Atan2(-skillshotDir.x, -skillshotDir.z) * Mathf.Rad2Deg;

                            GroundCast();
                        }
                    }
                    else
                    {//mouse is not pointing at anything
                        mGroundTarget.gameObject.SetActive(false);
                    }
                }
                else
                {
                    mGroundTarget.gameObject.SetActive(false);
                }
            }
            else
            {
                mGroundTarget.gameObject.SetActive(false);
            }
        }
        else
        {
            mGroundTarget.gameObject.SetActive(false);
        }

        // Nearest-interactable tracking and interaction receive the armed skill, or null when none
        // is armed.
        SkillInstance skillInstance = mSelectedSkillUI ? mSelectedSkillUI.skillInstance : null;
        if (dungeonPlayer != null)
        {
            dungeonPlayer.UpdateNearestInteractable(m_selectedFighter, skillInstance);

            // A press starts an interaction and a release stops it.
            if (playerInput.GetButtonDown(RewiredConsts.Action.Interact))
            {
                dungeonPlayer.AttemptInteract(m_selectedFighter, skillInstance);
            }
            else if (playerInput.GetButtonUp(RewiredConsts.Action.Interact))
            {
                dungeonPlayer.AttemptStopInteract();
            }
        }
        // The minimap toggle is ignored in micro dungeons; closing an open map is always allowed,
        // while opening it needs the dungeon input scheme to be on.
        if (DungeonMaster.Instance.currentDungeon != null && !DungeonMaster.Instance.currentDungeon.isMicroDungeon)
        {
            if (playerInput.GetButtonDown(RewiredConsts.Action.Toggle_Minimap))
            {
                bool wasMapOpen = dungeonMapUI.IsShown();
                if (wasMapOpen || InputSchemeManager.Instance.AreSchemesOn(InputSchemeType.Dungeon))
                {
                    dungeonMapUI.ShowMinimap(!wasMapOpen);
                }
            }
        }
    }

    /// <summary>
    /// Passes the current shown state as isHidden, so a shown UI becomes hidden and a hidden UI
    /// becomes shown.
    /// </summary>
    public void ToggleHidden()
    {
        SetVisibility(m_uiShown);
    }

    /// <summary>
    /// true hides the UI and false shows it.
    /// </summary>
    public void SetVisibility(bool isHidden)
    {
        m_uiShown = !isHidden;
    }

    /// <summary>
    /// Casts the armed ground skill at the last aimed point.
    /// </summary>
    private void GroundCast()
    {
        mSkillshotSkillRecord = mSelectedSkillUI.skillInstance.record;
        SkillCastSequence(mTargetPos);
    }

    /// <summary>
    /// A click on a hero selects it only if the hero is alive, the player is neither busy nor
    /// frozen and dungeon input is on.
    /// </summary>
    private void OnFighterClicked(DungeonFighter fighter)
    {
        if (fighter.IsAlive() 
            && !dungeonPlayer.isBusy 
            && !dungeonPlayer.isFrozen 
            && InputSchemeManager.Instance.AreSchemesOn(InputSchemeType.Dungeon))
        {
            SetSelectedFighter(fighter);
        }
    }

    /// <summary>
    /// Compares references and returns -1 when nothing is selected or the selected fighter is not
    /// in the list.
    /// </summary>
    private int GetSelectedFighterIndex()
    {
        for (int i = 0; i < DungeonManager.Instance.fighters.Count; i++)
        {
            if (DungeonManager.Instance.fighters[i] == m_selectedFighter)
            {
                return i;
            }
        }

        return -1;
    }

    public void ExitToWorldMap(bool saveOnExit)
    {
        DungeonMaster.Instance.ExitToWorldMap(saveOnExit);
    }

    /// <summary>
    /// Finds the dungeon fighter that owns these stats; unknown stats change nothing.
    /// </summary>
    public void SetSelectedFighter(FighterStats fstats)
    {
        DungeonFighter df = DungeonManager.Instance.fighters.Find(x => x.stats == fstats);
        if(df != null)
            SetSelectedFighter(df);
    }

    /// <summary>
    /// Dead fighters are refused, and reselecting the same fighter is skipped unless forceReload is
    /// set. The sound plays only for a real switch, and the player's current skill ends before the
    /// fighter changes. GameState, the selected flags, the player's fighter and the skill slots are
    /// then updated, and dungeonCharacterSelect is raised.
    /// </summary>
    public void SetSelectedFighter(DungeonFighter fighter, bool forceReload=false)
    {
        if(fighter.stats.health <= 0)
            return;
        
        
        if (fighter == m_selectedFighter
            && !forceReload)
        { 
            return;
        }

        if (m_selectedFighter != null && !forceReload)
        {
            AkSoundEngine.PostEvent("character_switch", gameObject);
        }

        dungeonPlayer.EndCurrentSkill();

        if (m_selectedFighter != null || (dungeonPlayer == null))
        {
            m_selectedFighter.selected = false;
        }

        GameState.Instance.currFighterStats = fighter.stats;

        m_selectedFighter = fighter;

        if(m_selectedFighter != null)
        {
            m_selectedFighter.selected = true;
        }

        dungeonPlayer.SetFighter(fighter.stats);

        SpawnSkillsForSelectedFighter();

        SimpleEventSystem.Instance.NotifyEvent("dungeonCharacterSelect");
    }

    /// <summary>
    /// Clears every slot, then fills slots in order from the fighter's skill instances. Skills past
    /// the third are not shown, and slots past the last skill keep a null instance: with 2 skills,
    /// slot 3 shows the fighter with no skill. Any armed skill is dropped.
    /// </summary>
    private void SpawnSkillsForSelectedFighter()
    {
        foreach (SkillUI skillUI in mSkillUIs)
        {
            skillUI.fighter = m_selectedFighter;
            skillUI.skillInstance = null;
        }

        if (m_selectedFighter != null)
        {
            int index = 0;
            foreach (SkillInstance skillInstance in m_selectedFighter.stats.skillInstances)
            {
                if (index < mSkillUIs.Count)
                {
                    SkillUI skillUI = mSkillUIs[index];
                    skillUI.fighter = m_selectedFighter;
                    skillUI.skillInstance = skillInstance;
                }

                index++;
            }
        }
        mSelectedSkillUI = null;
    }
    
    /// <summary>
    /// Point skills cast at once at a spot 5 units along the player's facing, such as (0,0,5) for a
    /// player at the origin facing +z; all other target types are armed and wait for a target.
    /// Click and hover tracking is recorded even when the skill cannot be selected.
    /// </summary>
    private void OnSkillUIPointerDown(SkillUI skillUI)
    {
        if (InputSchemeManager.Instance.AreSchemesOn(InputSchemeType.Dungeon))
        {
            if (CanSelectSkill(skillUI.skillInstance))
            {
                if (dungeonPlayer != null && skillUI.skillInstance.record.targetType == SkillRecord.TargetType.Point)
                {
                    SetSelectedSkill(skillUI);
                    skillUI.selected = true;
                    
                    mSkillshotSkillRecord = mSelectedSkillUI.skillInstance.record;
                    Vector3 targetPosition = dungeonPlayer.cachedTransform.position;
                    Vector3 dungeonPlayerHeading = dungeonPlayer.cachedTransform.rotation*Vector3.forward;
                    targetPosition += dungeonPlayerHeading * 5f;
                    
                    SkillCastSequence(targetPosition);
                }
                else
                {
                    SetSelectedSkill(skillUI);
                    skillUI.selected = true;
                }
                
            }
            m_mouseClickedSkill = true;
            m_hoveredSkillUI = skillUI;
        }
    }
    
    /// <summary>
    /// Hover changes count only after a skill has been clicked; exit below clears the hover only
    /// for the slot that holds it.
    /// </summary>
    private void OnSkillUIPointerEnter(SkillUI skillUI)
    {
        if (InputSchemeManager.Instance.AreSchemesOn(InputSchemeType.Dungeon) && m_mouseClickedSkill)
        {
            m_hoveredSkillUI = skillUI;
        }
    }
    
    private void OnSkillUIPointerExit(SkillUI skillUI)
    {
        if (InputSchemeManager.Instance.AreSchemesOn(InputSchemeType.Dungeon) 
            && m_mouseClickedSkill 
            && m_hoveredSkillUI == skillUI)
        {
            m_hoveredSkillUI = null;
        }
    }

    /// <summary>
    /// A skill can be armed only if it exists and has charges, a fighter is selected and the player
    /// is not busy; being frozen is not checked here, but SkillCastSequence will not cast while
    /// frozen.
    /// </summary>
    private bool CanSelectSkill(SkillInstance skillInstance)
    {
        return (skillInstance != null 
                && skillInstance.skillChargesLeft > 0 
                && m_selectedFighter != null 
                && !dungeonPlayer.isBusy);
    }

    /// <summary>
    /// Marks the slot whose skill instance matches as selected and every other slot as unselected;
    /// null deselects all. The ground marker is turned on only for a ground-targeted skill.
    /// </summary>
    private void SetSelectedSkill(SkillUI skillUI)
    {
        foreach(SkillUI suis in mSkillUIs)
        {
            suis.selected = (skillUI != null) && (suis.skillInstance == skillUI.skillInstance);
        }
        mSelectedSkillUI = skillUI;

        bool isGround = (skillUI && (mSelectedSkillUI.skillInstance.record.targetType == SkillRecord.TargetType.Ground));

		if (mGroundTarget) 
		{
            mGroundTarget.gameObject.SetActive(isGround);
		}
    }

    /// <summary>
    /// A busy or frozen player neither casts nor loses the armed skill; otherwise the player plays
    /// the cast at targetPos and the selection is cleared.
    /// </summary>
    private void SkillCastSequence(Vector3 targetPos)
    {
        if (dungeonPlayer.isBusy || dungeonPlayer.isFrozen)
        {
            return;
        }

        if (dungeonPlayer != null)
        {
            dungeonPlayer.SkillCastSequence(mSelectedSkillUI.skillInstance, targetPos);
        }
        
        SetSelectedSkill(null);
    }

    /// <summary>
    /// Only an armed DisarmTrap skill with trap targeting and charges left acts on a trap click;
    /// the trap is disarmed before the cast sequence runs.
    /// </summary>
    private void OnTrapClicked(Trap trap)
    {
        if (mSelectedSkillUI && mSelectedSkillUI.skillInstance.skillChargesLeft > 0)
        {
            SkillRecord skillRecord = mSelectedSkillUI.skillInstance.record;
            if (skillRecord.targetType == SkillRecord.TargetType.Trap &&
                skillRecord.type == SkillRecord.Type.DisarmTrap)
            {
                trap.Disarm();

                SkillCastSequence(trap.cachedTransform.position);
            }
        }
    }

    /// <summary>
    /// Flips the switch only when no skill is armed.
    /// </summary>
    private void OnSwitchClicked(Switch sw)
    {
        if (mSelectedSkillUI == null)
        {
            sw.Flip();
        }
    }

    /// <summary>
    /// Door clicks beyond the player's interactDistance are ignored, compared in squared units:
    /// with interactDistance 3, a door 2.5 away gives 6.25 against 9 and passes.
    /// </summary>
    private void OnDoorClicked(Door door)
    {
        if (dungeonPlayer == null)
        {
            return;
        }

        DungeonPlayer tmpPlayer = dungeonPlayer;
        float heroTargetdistSqr = (door.cachedTransform.position - tmpPlayer.cachedTransform.position).sqrMagnitude;
        float interactMaxDistSqr = tmpPlayer.interactDistance * tmpPlayer.interactDistance;
        if (heroTargetdistSqr > interactMaxDistSqr)
        {
            return;
        }

        // if valid we cast the skill, otherwise do nothing
        if (door.IsLocked())
        {
            // A locked door reacts only to an armed PickLock skill with lock targeting and charges
            // left: the door is unlocked, then the cast sequence runs. Without such a skill the
            // click does nothing.
            if (mSelectedSkillUI && mSelectedSkillUI.skillInstance.skillChargesLeft > 0)
            {
                SkillRecord skillRecord = mSelectedSkillUI.skillInstance.record;
                if (skillRecord.targetType == SkillRecord.TargetType.Lock &&
                    skillRecord.type == SkillRecord.Type.PickLock)
                {
                    door.Unlock();

                    SkillCastSequence(door.cachedTransform.position);
                }
            }
            return;
        }

        // A closed, unlocked door opens when the player is less than 2.6 units away with z
        // dropped, so only x and y count; a player at (1,0,5) and a door at (1,2,0) are 2 apart,
        // so the door opens.
        if (door.IsClosed())
        {
            if (tmpPlayer != null)
            {
                // z is irrelevant in this
                Vector3 playerPosFlat = tmpPlayer.cachedTransform.position;
                playerPosFlat.z = 0f;
                Vector3 doorPosFlat = door.cachedTransform.position;
                doorPosFlat.z = 0f;
                float doorDist = Vector3.Distance(playerPosFlat, doorPosFlat);
                if (doorDist < 2.6f)
                {
                    door.Open();
                }
            }
        }
    }
}
