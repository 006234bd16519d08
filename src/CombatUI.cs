/*
 * Drives the combat HUD from BattleManager state and SimpleEventSystem events. Each frame Update
 * reselects the ready player-controlled fighter, follows the buff-info key and shows queued bonus
 * callouts one at a time. Fighters are hooked for clicks as they appear, and a click either
 * switches the selected hero or casts the ability picked in AbilitiesUI. Events bind fighters to
 * free FighterUI panels, unbind enemies when a wave clears and start the battle-complete sequence.
 * Init and Clear bracket each battle: Init reactivates the HUD and resets its modes, Clear drops
 * hooks and panel bindings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using BC;

/// <summary>
/// The combat HUD of the combat-common scene: hero and enemy panels, the initiative bar, the burst (limit) meter,
/// the combat bar, bonus callouts and the wave-complete banner.
/// It selects the hero whose turn it is (the ready fighter of a player-controlled team) and tells listeners when
/// the selection changes; clicking a fighter casts the ability picked in AbilitiesUI on it.
/// Holding the buff-info key puts the HUD into buff info mode (the fighters' buff icons become focusable).
/// Each fighter added to the battle gets a free FighterUI panel of its team's group; when the battle is complete the
/// result goes through CombatRewardsScreen, then back to BattleManager.OnBattleCompleteSequenceDone.
/// </summary>
public class CombatUI : UIBehaviourSingleton<CombatUI>
{
    /// <summary>
    /// Each callout stays up this many unscaled seconds before the next queued one can show.
    /// </summary>
    private const float BonusCalloutSeconds = 2.0f;

    /// <summary>
    /// Invoked only when the selected fighter actually changes, including a change to null.
    /// </summary>
    [HideInInspector]
    public UnityEvent onSelectedFighterChanged = new UnityEvent();

    /// <summary>
    /// Invoked after a successful Cast from a fighter click, before the selection is cleared.
    /// </summary>
    [HideInInspector]
    public UnityEvent onSkillInvoked = new UnityEvent();

    private CombatFighter m_selectedFighter;
    /// <summary>
    /// One handler per fighter, so UnhookFighters removes exactly the listener that was added; the
    /// key check in HookFighters keeps a fighter from getting a second listener.
    /// </summary>
    private Dictionary<CombatFighter, UnityAction> m_fighterClickHandlers = new Dictionary<CombatFighter, UnityAction>();
    /// <summary>
    /// PlayBonusCallout only enqueues; UpdateBonusCallouts shows the entries in order, one at a
    /// time.
    /// </summary>
    private Queue<CombatBonusRecord> m_queuedBonusCallouts = new Queue<CombatBonusRecord>();
    private float m_bonusCalloutStartTime;
    private bool m_bonusCalloutShown;
    private bool m_buffInfoMode;
    /// <summary>
    /// False while SetVisible hides the HUD; UpdateBuffInfoMode keeps buff info mode off then.
    /// </summary>
    private bool m_visible = true;

    public AirshipUIRoot uiRoot { get; private set; }
    public RectTransform rectTransform { get; private set; }
    public Animator heroLimitAnimator { get; private set; }
    public Animator combatBarAnimator { get; private set; }
    public GameObject heroes { get; private set; }
    public GameObject enemies { get; private set; }
    public GameObject initiativeBar { get; private set; }

    public bool buffInfoMode
    {
        get { return m_buffInfoMode; }
    }

    private GameObject waveComplete { get; set; }
    private TextMeshProUGUI waveCompleteText { get; set; }
    private GameObject bonusCallout { get; set; }
    private TextMeshProUGUI bonusCalloutText { get; set; }
    private Animator bonusCalloutAnimator { get; set; }
    private Rewired.Player playerInput { get; set; }

    protected override void Awake()
    {
        base.Awake();

        RegisterSingletonInstance(this);

        rectTransform = GetComponent<RectTransform>();

        // The root may sit on this object or on a child; inactive children are searched too.
        uiRoot = GetComponent<AirshipUIRoot>();
        if (uiRoot == null)
        {
            uiRoot = GetComponentInChildren<AirshipUIRoot>(true);
        }

        heroes = gameObject.FindChildByName("Heroes", true);
        enemies = gameObject.FindChildByName("Enemies", true);
        initiativeBar = gameObject.FindChildByName("InitiativeBar", true);

        GameObject go = gameObject.FindChildByName("HeroLimit", true);
        if (go != null)
        {
            heroLimitAnimator = go.GetComponent<Animator>();
        }

        go = gameObject.FindChildByName("CombatBar", true);
        if (go != null)
        {
            combatBarAnimator = go.GetComponent<Animator>();
        }

        waveComplete = gameObject.FindChildByName("WaveComplete", true);
        if (waveComplete != null)
        {
            waveCompleteText = waveComplete.GetComponentInChildren<TextMeshProUGUI>(true);
            waveComplete.SetActive(false);
        }

        // Registered in Awake and removed in OnDestroy, so these listeners last for the HUD's
        // lifetime rather than per battle.
        SimpleEventSystem.Instance.RegisterEventListener("combatFighterAdded", OnCombatFighterAdded);
        SimpleEventSystem.Instance.RegisterEventListener("combatWaveCleared", OnCombatWaveCleared);
        SimpleEventSystem.Instance.RegisterEventListener("battleComplete", OnBattleComplete);

        bonusCallout = gameObject.FindChildByName("BonusCallout", true);
        if (bonusCallout != null)
        {
            bonusCalloutText = bonusCallout.GetComponentInChildren<TextMeshProUGUI>(true);
            bonusCalloutAnimator = bonusCallout.GetComponent<Animator>();
            bonusCallout.SetActive(false);
        }
    }

    protected override void OnDestroy()
    {
        SimpleEventSystem.Instance.DeregisterEventListener("combatFighterAdded", OnCombatFighterAdded);
        SimpleEventSystem.Instance.DeregisterEventListener("combatWaveCleared", OnCombatWaveCleared);
        SimpleEventSystem.Instance.DeregisterEventListener("battleComplete", OnBattleComplete);
        UnhookFighters();
        DeregisterSingletonInstance(this);

        base.OnDestroy();
    }

    /// <summary>
    /// Brings the HUD up for a new battle: the children of the combat-common scene root are inactive after it loads.
    /// </summary>
    public void Init()
    {
        gameObject.SetActive(true);
        // Only direct children are reactivated; the banner and callout are switched off afterwards
        // in case this loop turned them on.
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }

        if (waveComplete != null)
        {
            waveComplete.SetActive(false);
        }
        if (bonusCallout != null)
        {
            bonusCallout.SetActive(false);
        }

        m_queuedBonusCallouts.Clear();
        m_bonusCalloutShown = false;
        // Each reset goes through its setter, so the fighters' buff focus, the HUD parts and the
        // selection event stay in step with the fields.
        SetBuffInfoMode(false);
        SetVisible(true);
        SetSelectedFighter(null);
    }

    /// <summary>
    /// Drops every reference to the fighters of the battle that ended.
    /// </summary>
    public void Clear()
    {
        // Buff mode is turned off while fighters still have panels; once UnbindFighterUIs nulls
        // fighter.ui, SetBuffInfoMode could no longer reach their buff icons.
        SetBuffInfoMode(false);
        SetSelectedFighter(null);
        UnhookFighters();
        UnbindFighterUIs(heroes);
        UnbindFighterUIs(enemies);

        m_queuedBonusCallouts.Clear();
        m_bonusCalloutShown = false;
        if (bonusCallout != null)
        {
            bonusCallout.SetActive(false);
        }

        HideWaveComplete();
    }

    public CombatFighter GetSelectedFighter()
    {
        return m_selectedFighter;
    }

    public void SetVisible(bool visible)
    {
        // Hiding also makes the root unfocusable.
        m_visible = visible;

        SetPartActive(heroes, visible);
        SetPartActive(enemies, visible);
        SetPartActive(initiativeBar, visible);
        if (heroLimitAnimator != null)
        {
            SetPartActive(heroLimitAnimator.gameObject, visible);
        }
        if (combatBarAnimator != null)
        {
            SetPartActive(combatBarAnimator.gameObject, visible);
        }
        if (uiRoot != null)
        {
            uiRoot.focusable = visible;
        }
    }

    public void PlayBonusCallout(CombatBonusRecord bonus)
    {
        if (bonus != null)
        {
            m_queuedBonusCallouts.Enqueue(bonus);
        }
    }

    public void ShowWaveComplete(string text)
    {
        if (waveComplete != null)
        {
            if (waveCompleteText != null)
            {
                waveCompleteText.text = text;
            }
            waveComplete.SetActive(true);
        }
    }

    public void HideWaveComplete()
    {
        if (waveComplete != null)
        {
            waveComplete.SetActive(false);
        }
    }

    private void Update()
    {
        UpdateSelectedFighter();
        UpdateBuffInfoMode();
        UpdateBonusCallouts();
    }

    private void UpdateSelectedFighter()
    {
        // With no battle manager or an inactive battle the selection is cleared every frame;
        // SetSelectedFighter returns early when it is already null, so no event fires.
        if (!BehaviourSingleton<BattleManager>.Exists)
        {
            SetSelectedFighter(null);
            return;
        }

        BattleManager battleManager = BehaviourSingleton<BattleManager>.Instance;
        if (battleManager.state != BattleManager.State.Active)
        {
            SetSelectedFighter(null);
            return;
        }

        // Hooking every frame picks up fighters that joined later; already hooked fighters are
        // skipped.
        HookFighters(battleManager.GetFighters());

        // keep the hero the player is choosing for until it has acted
        if (m_selectedFighter != null && m_selectedFighter.IsReady() && IsPlayerControlled(m_selectedFighter))
        {
            return;
        }

        // Example: an AI enemy is ready, so readyFighter becomes null and the selection clears;
        // when a hero becomes ready it is selected and onSelectedFighterChanged fires once.
        CombatFighter readyFighter = battleManager.GetReadyFighter();
        if (readyFighter != null && !IsPlayerControlled(readyFighter))
        {
            readyFighter = null;
        }
        SetSelectedFighter(readyFighter);
    }

    private void SetSelectedFighter(CombatFighter fighter)
    {
        // Both null: nothing to change and no event.
        if (fighter == null && m_selectedFighter == null)
        {
            m_selectedFighter = null;
            return;
        }

        // The old fighter is deselected before the new one is marked, so only the current fighter
        // holds selected from this HUD.
        if (fighter != m_selectedFighter)
        {
            if (m_selectedFighter != null)
            {
                m_selectedFighter.selected = false;
            }
            m_selectedFighter = fighter;
            if (m_selectedFighter != null)
            {
                m_selectedFighter.selected = true;
            }
            onSelectedFighterChanged.Invoke();
        }
    }

    private static bool IsPlayerControlled(CombatFighter fighter)
    {
        // A fighter with no team is never treated as player-controlled.
        return fighter.team != null && fighter.team.control != Team.Control.AI;
    }

    private void HookFighters(List<CombatFighter> fighters)
    {
        if (fighters == null)
        {
            return;
        }

        foreach (CombatFighter fighter in fighters)
        {
            if (fighter != null && !m_fighterClickHandlers.ContainsKey(fighter))
            {
                CombatFighter clickedFighter = fighter;
                UnityAction handler = () => { OnFighterClicked(clickedFighter); };
                fighter.onClick.AddListener(handler);
                m_fighterClickHandlers.Add(fighter, handler);
            }
        }
    }

    private void UnhookFighters()
    {
        // Keys that compare as null are skipped but still removed by the Clear below.
        foreach (KeyValuePair<CombatFighter, UnityAction> entry in m_fighterClickHandlers)
        {
            if (entry.Key != null)
            {
                entry.Key.onClick.RemoveListener(entry.Value);
            }
        }
        m_fighterClickHandlers.Clear();
    }

    private void OnFighterClicked(CombatFighter target)
    {
        // Clicks do nothing while no hero is selected, such as during an AI turn.
        if (m_selectedFighter == null || target == null)
        {
            return;
        }

        AbilityInstance abilityInstance = UIBehaviourSingleton<AbilitiesUI>.Exists ? UIBehaviourSingleton<AbilitiesUI>.Instance.selectedAbilityInstance : null;
        if (abilityInstance == null)
        {
            // no ability picked: clicking another hero who is waiting for orders selects that hero
            if (target != m_selectedFighter && target.IsReady() && IsPlayerControlled(target))
            {
                SetSelectedFighter(target);
            }
            return;
        }

        // If Cast returns false the hero stays selected and no event fires.
        if (m_selectedFighter.Cast(abilityInstance, target))
        {
            onSkillInvoked.Invoke();
            // The next UpdateSelectedFighter then picks the next ready hero.
            SetSelectedFighter(null);
        }
    }

    private void OnCombatFighterAdded(GenericContainer data)
    {
        CombatFighter fighter;
        // Events without a fighter or without its team are ignored.
        if (!data.Get<CombatFighter>("combatFighter", out fighter) || fighter == null || fighter.team == null)
        {
            return;
        }

        // LEFT-faction fighters go to the hero panels, every other faction to the enemy panels.
        GameObject group = fighter.team.faction == Team.Faction.LEFT ? heroes : enemies;
        if (group == null)
        {
            return;
        }

        // The first free panel in hierarchy order, inactive ones included, takes the fighter; if
        // all are taken the fighter gets no panel and its ui is left as it was.
        foreach (FighterUI fighterUI in group.GetComponentsInChildren<FighterUI>(true))
        {
            if (fighterUI.fighter == null)
            {
                fighterUI.SetFighter(fighter);
                fighter.ui = fighterUI;
                return;
            }
        }
    }

    // the wave's enemies leave the battle
    private void OnCombatWaveCleared(GenericContainer data)
    {
        UnbindFighterUIs(enemies);
    }

    private static void UnbindFighterUIs(GameObject group)
    {
        if (group == null)
        {
            return;
        }

        foreach (FighterUI fighterUI in group.GetComponentsInChildren<FighterUI>(true))
        {
            if (fighterUI.fighter != null)
            {
                // Both sides of the link are cleared so neither the fighter nor the panel keeps
                // the old pairing.
                fighterUI.fighter.ui = null;
                fighterUI.SetFighter(null);
            }
        }
    }

    private void OnBattleComplete(GenericContainer data)
    {
        StartCoroutine(BattleCompleteSequence());
    }

    private IEnumerator BattleCompleteSequence()
    {
        BattleManager battleManager = BehaviourSingleton<BattleManager>.Instance;
        // A flee is never a victory, even when LEFT is the winning faction; the text checks
        // victory, then flee, then falls back to defeat.
        bool victory = battleManager.winningFaction == Team.Faction.LEFT && !battleManager.endedInFlee;
        string text = Singleton<Localization>.Instance.Get(victory ? "CombatUI/Victory" : battleManager.endedInFlee ? "CombatUI/Fled" : "CombatUI/Defeat");

        CombatRewardsScreen rewardsScreen = UIBehaviourSingleton<CombatRewardsScreen>.Instance;
        rewardsScreen.ShowResult(text, victory, victory);
        // Polled once per frame; OnBattleCompleteSequenceDone runs only after the rewards screen
        // reports complete.
        while (!rewardsScreen.isComplete)
        {
            yield return null;
        }

        BattleManager.OnBattleCompleteSequenceDone();
    }

    private void UpdateBuffInfoMode()
    {
        // Looked up on first use and kept; while the lookup yields null it is retried each frame.
        if (playerInput == null)
        {
            playerInput = Rewired.ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
        }

        // Buff info mode lasts only while the key is held: releasing it, or hiding the HUD, turns
        // it off on the next frame.
        bool shouldEnter = m_visible && playerInput != null && playerInput.GetButton(RewiredConsts.Action.Buff_Info_Mode);
        SetBuffInfoMode(shouldEnter);
    }

    private void SetBuffInfoMode(bool enter)
    {
        // An unchanged mode returns early, so the fighters' buff icons are only touched on a
        // switch.
        if (m_buffInfoMode == enter)
        {
            return;
        }

        m_buffInfoMode = enter;

        if (BehaviourSingleton<BattleManager>.Exists)
        {
            List<CombatFighter> fighters = BehaviourSingleton<BattleManager>.Instance.GetFighters();
            if (fighters != null)
            {
                foreach (CombatFighter fighter in fighters)
                {
                    if (fighter != null && fighter.ui != null)
                    {
                        fighter.ui.SetBuffsFocusable(m_buffInfoMode);
                    }
                }
            }
        }
    }

    private void UpdateBonusCallouts()
    {
        // Compared against the unscaled start time set below.
        if (m_bonusCalloutShown && Slomo.HasTimePassedUnscaled(m_bonusCalloutStartTime, BonusCalloutSeconds))
        {
            m_bonusCalloutShown = false;
            if (bonusCallout != null)
            {
                bonusCallout.SetActive(false);
            }
        }

        // The expired callout is hidden before the next is dequeued, so back-to-back bonuses each
        // get their full time: three queued bonuses show one after another, about two seconds
        // each.
        if (!m_bonusCalloutShown && m_queuedBonusCallouts.Count > 0)
        {
            CombatBonusRecord bonus = m_queuedBonusCallouts.Dequeue();
            m_bonusCalloutShown = true;
            m_bonusCalloutStartTime = Time.unscaledTime;

            // Without the callout object the bonus is still dequeued and timed, just not shown.
            if (bonusCallout != null)
            {
                bonusCallout.SetActive(true);
                if (bonusCalloutText != null)
                {
                    bonusCalloutText.text = bonus.name;
                }
                if (bonusCalloutAnimator != null)
                {
                    bonusCalloutAnimator.SetTrigger("show");
                }
            }
        }
    }

    private static void SetPartActive(GameObject part, bool active)
    {
        if (part != null)
        {
            part.SetActive(active);
        }
    }
}
