/*
 * Drives one combatant in a real-time battle: it builds the model, cursors and clickable collider,
 * then advances that combatant's state machine each time the public DoUpdate runs, since the class
 * defines no Update of its own. An action runs Cast, then CASTING while the cast timer counts
 * down, then QUEUED, then PerformAction into PERFORMING, then OnPerformEnded back to IDLE with a
 * recovery wait, after which OnReady fires. Stun, AbortCast, flee and death cut into that path at
 * several points. Hits, heals and mana enter through GotHit, GotHealed and the Add*Mana methods,
 * which proc attached buffs and may start death or phase changes. m_nextTargets is the shared list
 * of fighters that ability triggers and effects act on, and the class talks to the rest of the
 * battle through BattleManager and named SimpleEventSystem events.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using BC;
using BCDungeon;
using BC.AI;

/// <summary>
/// A BaseFighter that owns its battle visuals, the movement toward and back from a target, and the
/// per-attack bookkeeping that buffs and damage code read while an enemy attack is in progress.
/// </summary>
[System.Reflection.Obfuscation(Exclude=true)]
public class CombatFighter : BaseFighter
{
    /// <summary>
    /// Fighters the next effect or trigger applies to. SetAbilityTriggerNextTargets and the
    /// Set*NextTarget(s) methods rebuild it, and perform start and end clear it. nextTargets hands
    /// out this same instance, so holders see later Clear and Add calls, except after
    /// SwapNextTargets or the CurrentPlusNearby case, which install a new list.
    /// </summary>
    private List<CombatFighter> m_nextTargets = new List<CombatFighter>();

    private const string SelectionMaterialName = "SelectionMaterial";

    /// <summary>
    /// Set together with m_positiveEffect by SetPossibleTarget. Each frame the pair chooses the
    /// target circle colour, the outline colour and the cursor skin.
    /// </summary>
    private bool m_validTarget;
    private bool m_positiveEffect;

    /// <summary>
    /// Collected once in Start from the instantiated model, so it is null until Start has run.
    /// SetMaterialColor guards it only through the m_visual null check.
    /// </summary>
    private Renderer[] visualRenderers { get; set; }

    /// <summary>
    /// Invoked last in OnReady, after buffs and the onFighterReady event. OnDestroy strips every
    /// listener.
    /// </summary>
    [HideInInspector]
    public UnityEvent onReady = new UnityEvent();
    [HideInInspector]
    public CombatFighterHoverEvent onHover = new CombatFighterHoverEvent();
    [HideInInspector]
    public CombatFighterHoverEvent onStopHover = new CombatFighterHoverEvent();

    /// <summary>
    /// Taken from the model in Start. Many methods call it without a null check, so they expect
    /// Start to have finished.
    /// </summary>
    private Animator m_animator;
    /// <summary>
    /// World position the fighter walks back to. OnPerformEnded snaps the transform to it, and the
    /// return tags move toward it.
    /// </summary>
    private Vector3 m_startPos;
    /// <summary>
    /// Model rotation captured after the flip and the 180-degree turn. RotateTowardTarget rebuilds
    /// the model rotation from it every frame instead of turning it step by step.
    /// </summary>
    private Quaternion m_startRot;
    private CombatFighter m_target;
    /// <summary>
    /// Approach destination picked in PerformAction from the ability's approachType. OnPerformEnded
    /// resets it to zero.
    /// </summary>
    private Vector3 m_targetPos;
    /// <summary>
    /// Measured once per perform. Approach and return speed is this distance divided by the clip
    /// length, so the move spans one clip: 6 units over a 1.5 s clip moves 4 units per second.
    /// </summary>
    private float m_distanceToTarget;
    /// <summary>
    /// Every clip in this list plays at once, at full volume, on each hit that does not kill.
    /// </summary>
    public List<AudioClip> m_impactSounds;
    private GameObject m_visual;
    private GameObject m_castingThoughtBubble;
    private Animator m_castingThoughtBubbleAnimator;
    private GameObject m_selectionCursor;
    private GameObject m_selectionCursorDefaultSkin;
    private GameObject m_selectionCursorHealSkin;
    private GameObject m_selectionCursorDamageSkin;
    private SelectionCircle m_selectionCircle;
    private Animator m_selectionCircleAnimator;
    private TargetCircle m_targetCircle;
    private Animator m_targetCircleAnimator;
    /// <summary>
    /// True from an Impact or ImpactHeavy trigger until impactTimer runs out or an idle tag is
    /// entered. While true, TimeToDie stays false, so death waits for the hit reaction.
    /// </summary>
    private bool m_playingImpact;

    private int INTRO_TAG_HASH;

    /// <summary>
    /// Animator tag hash from the previous DoUpdate. A mismatch with the current hash marks the
    /// single frame on which a tagged state was entered.
    /// </summary>
    private int m_prevAnimStateTagHash;
    /// <summary>
    /// Recovery wait still to run, counted down in DoUpdate. Reaching zero or less calls OnReady,
    /// which resets both this and the total to 0.
    /// </summary>
    private float m_recoveryTimeLeft;
    private float m_recoveryTimeTotal;

    /// <summary>
    /// Current yaw offset in degrees from m_startRot. It eases toward m_targetAngleDiffGoal at a
    /// fixed angular speed.
    /// </summary>
    private float m_targetAngleDiff;
    private float m_targetAngleDiffGoal;

    private BC.AirshipRenderMaterialsManager materialsManager { get; set; }

    private State m_state;

    /// <summary>
    /// Loaded from Resources by the first fighter that has a head node, then shared by every
    /// fighter through these static fields.
    /// </summary>
    private static GameObject castingThoughtBubblePrefab;
    private static GameObject selectionCursorPrefab;

    /// <summary>
    /// Set by the onTheRight setter and read once in Start, which mirrors the model's z scale when
    /// it is true.
    /// </summary>
    private bool m_flipped;
    // xform starts rotated 180 degree
    private bool m_rotated;
    private bool m_onTheRight;

    /// <summary>
    /// Becomes true only when Start has built the model and collider. DoUpdate skips most of its
    /// work until then.
    /// </summary>
    public bool initialized { get; private set; }
    /// <summary>
    /// Start creates the model with its renderers disabled. The first DoUpdate after initialization
    /// enables them and clears this flag.
    /// </summary>
    private bool firstUpdate { get; set; }

    /// <summary>
    /// Seconds for a forced approach. While it is above zero, DoUpdate moves the fighter toward
    /// m_targetPos at m_distanceToTarget / this seconds, but only on frames that no earlier
    /// movement tag handles. It resets to 0 on arrival.
    /// </summary>
    private float m_forceApproachTime;
    public FlyingTextManager flyingTextManager { get; private set; }

    /// <summary>
    /// Together with the two flags below, this belongs to the per-attack bookkeeping. GotHit sets
    /// the two "wasDamaged" flags while an enemy's attack performs, and the attacker's
    /// OnPerformEnded and this fighter's OnReady clear them.
    /// </summary>
    public bool damagedEnemyThisAttack { get; set; }
    public bool wasDamagedByEnemyThisAttack { get; set; }
    public bool wasMagicDamagedByEnemyThisAttack { get; set; }
    /// <summary>
    /// Sum of mitigated damage taken during the current enemy attack. It is sent with
    /// combatFighterDied as damageTakenThisAttack.
    /// </summary>
    public float damageThisAttack { get; set; }
    /// <summary>
    /// Health recorded on the first hit of an enemy attack. It is sent with combatFighterDied as
    /// startingHealth.
    /// </summary>
    public float healthBeforeDamage { get; set; }
    /// <summary>
    /// Set when a hit takes health from nonzero to exactly 0. OnReady clears it.
    /// </summary>
    public CombatFighter killedBy { get; set; }
    /// <summary>
    /// Set once the animator enters a state tagged death_complete.
    /// </summary>
    public bool deathComplete { get; private set; }
    /// <summary>
    /// Played on this fighter whenever a hit changes the damage shield value.
    /// </summary>
    public CombatEffectRecord damageShieldAbsorbEffect { get; set; }
    /// <summary>
    /// A value above zero keeps a dead fighter counted by IsStillFighting and makes
    /// IsReadyToAutoRes true. PerformAutoRes revives with this percentage of max health and then
    /// sets it back to 0.
    /// </summary>
    public float autoResHealthPercent { get; set; }
    public bool splitDamageWithAllies { get; set; }

    public Transform cachedTransform { get; private set; }

    /// <summary>
    /// Hands out the live list itself rather than a copy.
    /// </summary>
    public List<CombatFighter> nextTargets
    {
        get
        {
            return m_nextTargets;
        }
        private set
        {
            m_nextTargets = value;
        }
    }

    /// <summary>
    /// Head locator on the model. When Start finds no such node, no thought bubble or selection
    /// cursor is created.
    /// </summary>
    public GameObject headNode { get; private set; }

    /// <summary>
    /// Seconds left in the hit-reaction window. DoUpdate subtracts at most 1/30 s per frame, so at
    /// 10 fps the 0.25 s window lasts 8 frames instead of 3.
    /// </summary>
    private float impactTimer
    {
        get;
        set;
    }

    public State state
    {
        get
        {
            return m_state;
        }
    }

    /// <summary>
    /// IDLE covers both recovering and ready; IsReady also needs the recovery time to be zero. DEAD
    /// and FLED end the fighter's part in combat, except that a dead fighter with auto-res pending
    /// still counts in IsStillFighting.
    /// </summary>
    public enum State
    {
        DEAD,
        FLED,
        INTRO,
        IDLE,
        CASTING,
        QUEUED,
        PERFORMING,
        REVIVING,
        ABORTING
    }

    /// <summary>
    /// GotHit uses this to pick the Impact or ImpactHeavy trigger. None plays no reaction, but the
    /// impact sounds still play.
    /// </summary>
    public enum ImpactType
    {
        None,
        Light,
        Heavy
    }

    public enum DamageType
    {
        Physical,
        Magic
    }

    public enum ImpactTarget
    {
        CURRENT_TARGET,
        RANDOM_ENEMY,
        ALL_ENEMIES
    }

    public GameObject visual
    {
        get
        {
            return m_visual;
        }
    }

    public string spawnPointName { get; set; }
    /// <summary>
    /// GetRandomNearby treats fighters whose index differs by at most 1 as neighbours.
    /// </summary>
    public int spawnPointIndex { get; set; }
    public int creationIndex { get; set; }

    /// <summary>
    /// When true, Start sets the animator Variant to 1 instead of a random 0 or 1.
    /// </summary>
    public bool forceEmergeIntro { get; set;  }

    /// <summary>
    /// Set on the target to the attacking fighter during PerformAction, and cleared by the
    /// attacker's OnPerformEnded.
    /// </summary>
    public CombatFighter performer
    {
        get
        {
            return m_performer;
        }
        set
        {
            m_performer = value;
        }
    }

    public CombatFighter target
    {
        get
        {
            return m_target;
        }
    }

    public bool flipped
    {
        get
        {
            return m_flipped;
        }
    }

    /// <summary>
    /// Frame on which the cast timer ran out. A zero cast time skips the timer, so this value is
    /// not refreshed in that case.
    /// </summary>
    public int enqueuedFrameNumber
    {
        get
        {
            return m_enqueuedFrameNumber;
        }
    }

    /// <summary>
    /// Weights applied to the goal angle in RotateTowardTarget; the larger of the two is used. When
    /// the approach weight is the larger, CalculateAngleDiffToTarget aims at the approach point
    /// instead of the target model.
    /// </summary>
    public float rotateTowardTargetPercent { get; set; }
    public float rotateTowardApproachPercent { get; set; }
    /// <summary>
    /// Speed in units per second for the approach_loop and return_loop tags.
    /// </summary>
    public float approachAndReturnVelocity { get; set; }
    /// <summary>
    /// Ability being cast, queued or performed. It is null while idle, after death and after
    /// revive.
    /// </summary>
    public AbilityInstance casting { get; private set; }
    /// <summary>
    /// Active combat phase, or null when the record has none. phaseIndex below is its position in
    /// record.phases and is pushed to the animator's PhaseIndex each frame.
    /// </summary>
    public CombatPhaseRecord phase { get; private set; }

    private int phaseIndex
    {
        get;
        set;
    }

    /// <summary>
    /// Written only when a Flee ability performs. A true value keeps OnPerformEnded from returning
    /// the fighter to IDLE, so it ends FLED.
    /// </summary>
    private bool fleeAttemptSuccess
    {
        get;
        set;
    }

    /// <summary>
    /// Builds fresh instances for the record's unlocked cards only. The old list is discarded,
    /// along with any cooldown state its instances held.
    /// </summary>
    public void RefreshAbilityInstances()
    {
        m_abilityInstances = new List<AbilityInstance>();
        foreach (AbilityRecord abilityRecord in record.cards)
        {
            if (stats.HasUnlockedAbility(abilityRecord))
                m_abilityInstances.Add(new AbilityInstance(this, abilityRecord, null));
        }
    }

    /// <summary>
    /// Returns the fighter to IDLE with no queued frame, zeroes the per-fight damage totals, and
    /// restarts at the record's first phase, or at no phase when the record defines none.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        RefreshAbilityInstances();
        m_validTarget = false;
        m_positiveEffect = false;
        m_state = State.IDLE;
        m_enqueuedFrameNumber = 0;

        stats.damageTakenDuringFight = 0;
        stats.damageDealtDuringFight = 0;

        phaseIndex = 0;
        if (record.phases.Count > 0)
        {
            phase = record.phases[phaseIndex];
        }
        else
        {
            phase = null;
        }
    }

    /// <summary>
    /// When the application asks for an early out, nothing is set up, including cachedTransform and
    /// the event listeners. Otherwise three events are registered here and deregistered in
    /// OnDestroy.
    /// </summary>
    void Awake()
    {
        if (BattleChasersApplication.Instance.EarlyOutFromAwake(gameObject))
        {
            return;
        }

        cachedTransform = transform;

        INTRO_TAG_HASH = Animator.StringToHash("intro");

        flyingTextManager = GetComponent<FlyingTextManager>();

        SimpleEventSystem.Instance.RegisterEventListener("combatFighterDied", OnCombatFighterDied);
        SimpleEventSystem.Instance.RegisterEventListener("battleStarted", OnBattleStarted);
        SimpleEventSystem.Instance.RegisterEventListener("battleComplete", OnBattleComplete);

        // hide prototype
        GameObject prototype = MyExtensionMethods.FindChildByName(gameObject, "visual", true);
        // Destroy is deferred to the end of the frame. Start then instantiates the real model and
        // names it "visual".
        Destroy(prototype);

        m_state = State.IDLE;

        firstUpdate = true;
    }

    // Use this for initialization
    IEnumerator Start()
    {
        if (record == null)
        {
            Debug.Log("FighterRecord not set on Fighter", this);
            gameObject.SetActive(false);
            yield break;
        }

        if (record.prefab == null)
        {
            Debug.Log("FighterRecord is missing prefab object", this);
            gameObject.SetActive(false);
            yield break;
        }

        // Both circles are optional. When a child is absent its component and animator fields stay
        // null.
        GameObject selectionCircleGO = MyExtensionMethods.FindChildByName(gameObject, "SelectionCircle", true);
        if (selectionCircleGO != null)
        {
            m_selectionCircle = selectionCircleGO.GetComponent<SelectionCircle>();
            m_selectionCircleAnimator = m_selectionCircle.gameObject.GetComponent<Animator>();
        }

        GameObject targetCircleGO = MyExtensionMethods.FindChildByName(gameObject, "TargetCircle", true);
        if (targetCircleGO != null)
        {
            m_targetCircle = targetCircleGO.GetComponent<TargetCircle>();
            m_targetCircleAnimator = m_targetCircle.gameObject.GetComponent<Animator>();
        }

        // Polls once per frame, with no upper bound on the wait.
        while (!record.prefab.isLoaded)
        {
            yield return null;
        }

        // Instantiate gameObject
        m_visual = UnityEngine.Object.Instantiate((GameObject)record.prefab, this.gameObject.transform.position, this.gameObject.transform.rotation, cachedTransform);

        // Kept hidden until the first DoUpdate after initialization.
        MyExtensionMethods.SetRendererEnabled(m_visual.gameObject, false);
        m_visual.name = "visual";

        visualRenderers = m_visual.GetComponentsInChildren<Renderer>();

        // Reuses a materials manager already on the prefab or adds one. Its outline shader is what
        // SetVisualColor switches on and off.
        materialsManager = m_visual.GetComponent<BC.AirshipRenderMaterialsManager>();
        if ( materialsManager == null )
        {
            materialsManager = m_visual.AddComponent<BC.AirshipRenderMaterialsManager>();
        }
        materialsManager.outlineShader = Shader.Find("Airship/CombatOutlineShader");

        // options for placing casting thought bubble only
        headNode = MyExtensionMethods.FindChildByName(m_visual, "Node_Loc_Head", true);
        if (headNode != null)
        {
            // The first fighter to get here loads the prefab, and later fighters reuse the static
            // reference.
            if (castingThoughtBubblePrefab == null)
            {
                castingThoughtBubblePrefab = Resources.Load<GameObject>("Textures/CastingThoughtBubble/Animation/casting-thought-bubble-anim");
            }

            m_castingThoughtBubble = Instantiate(castingThoughtBubblePrefab, headNode.transform, false);
            m_castingThoughtBubbleAnimator = m_castingThoughtBubble.GetComponent<Animator>();
            m_castingThoughtBubble.SetActive(false);

            if (selectionCursorPrefab == null)
            {
                selectionCursorPrefab = Resources.Load<GameObject>("Textures/SelectionCursor/SelectionCursor");
            }

            GameObject cursorHinge = MyExtensionMethods.FindChildByName(m_visual, "Node_Cursor", true);
            // A Node_Cursor hinge on the model takes precedence; otherwise the cursor hangs from
            // the head node.
            Transform cursorParent = cursorHinge != null ? cursorHinge.transform : headNode.transform;
            m_selectionCursor = Instantiate(selectionCursorPrefab, cursorParent, false);
            m_selectionCursor.SetActive(false);
            m_selectionCursorDefaultSkin = MyExtensionMethods.FindChildByName(m_selectionCursor, "Cursor", true);
            m_selectionCursorHealSkin = MyExtensionMethods.FindChildByName(m_selectionCursor, "HealCursor", true);
            m_selectionCursorDamageSkin = MyExtensionMethods.FindChildByName(m_selectionCursor, "DamageCursor", true);
        }

        // Flip Z if the model must be mirrored
        Vector3 scale = m_visual.transform.localScale;
        // A negative z scale mirrors the model. GetStartingForward, GetCurrentForward and
        // CalculateAngleDiffToTarget all test this sign.
        if (m_flipped)
        {
            scale.z *= -1;
        }
        m_visual.transform.localScale = scale;

        // Rotate 180 degree if fighter starts in right array
        if (m_rotated)
        {
            // Rotates in place by 180 degrees about world up.
            Quaternion q = m_visual.transform.rotation;
            m_visual.transform.rotation = q * Quaternion.Euler(0.0f, 180.0f, 0.0f);
        }

        if (m_visual.GetComponent<FighterVisual>() == null)
        {
            m_visual.AddComponent<FighterVisual>();
        }

        // Start postion of Character and the starting rot position
        m_startPos = cachedTransform.position;
        // Captured after the flip and the turn above, so the rest position already includes them.
        m_startRot = m_visual.transform.rotation;

        m_animator = m_visual.GetComponent<Animator>();
        if (forceEmergeIntro)
        {
            m_animator.SetInteger("Variant", 1);
        }
        else
        {
            // Range with int arguments excludes the upper bound, so the variant is 0 or 1.
            m_animator.SetInteger("Variant", UnityEngine.Random.Range(0, 2));
        }

        if (m_animator.HasParameter("DeathVariant"))
        {
            m_animator.SetInteger("DeathVariant", record.deathAnimVariant);
        }

        stats.UpdateFighterVisual(m_visual);

        // A living fighter stays in INTRO until the animator first enters an idle-tagged state. A
        // fighter that starts dead goes straight to DEAD, using the StartDead bool when the
        // controller has it and the Die trigger otherwise.
        if (IsAlive())
        {
            m_state = State.INTRO;
        }
        else
        {
            if (m_animator.HasParameter("StartDead"))
            {
                m_animator.SetBool("StartDead", true);
            }
            else
            {
                m_animator.SetTrigger("Die");
            }
            m_state = State.DEAD;
        }

        // Box collider
        Renderer[] meshes = gameObject.GetComponentsInChildren<Renderer>();
        Vector3 size = Vector3.zero;

        // Keeps the largest world-space half-extent on each axis across all non-particle
        // renderers. For example, extents (0.5, 1.2, 0.4) and (0.8, 0.6, 0.3) give (0.8, 1.2, 0.4)
        // before scaling.
        foreach (Renderer mesh in meshes)
        {
            // Skip colliders on particles
            if (mesh.GetComponent<ParticleSystem>() != null)
            {
                continue;
            }
            Vector3 extent = mesh.bounds.extents;
            size.x = Mathf.Max(extent.x, size.x);
            size.y = Mathf.Max(extent.y, size.y);
            size.z = Mathf.Max(extent.z, size.z);
        }

        // custom scale to make sure the entire model is clickable before setting min Y
        size *= GlobalVars.Instance.combatClickableBoxSizeScale;

        // minimum size depending on body size
        if (record.combatColliderYOverride > 0)
            size.y = record.combatColliderYOverride;
        else
        {
            switch (record.bodyType)
            {
                case FighterRecord.BodyType.Normal:
                    size.y = Mathf.Max(size.y, 2.0f);
                    break;

                case FighterRecord.BodyType.MidBack:
                    size.y = Mathf.Max(size.y, 2.0f);
                    break;

                case FighterRecord.BodyType.Large:
                    size.y = Mathf.Max(size.y, 3.0f);
                    break;

                case FighterRecord.BodyType.Huge:
                    size.y = Mathf.Max(size.y, 4.0f);
                    break;
            }
        }

        // offset Y wise because of the take off pose
        BoxCollider bc = gameObject.AddComponent<BoxCollider>();

        // Centering at half the height makes the box rest on the fighter's origin and extend
        // upward: a height of 2 gives center 1, which spans 0 to 2 locally.
        Vector3 bcCenter = bc.center;
        bcCenter.Set(0.0f, size.y * 0.5f, 0.0f);

        bc.size = size;
        bc.center = bcCenter;

        initialized = true;
    }

    /// <summary>
    /// Yields each phase that has no start phases, or whose start phases include the current one.
    /// The current phase itself can be yielded, so callers skip it. Evaluation is lazy, so the
    /// phase in effect when the sequence is enumerated is the one used.
    /// </summary>
    public IEnumerable<CombatPhaseRecord> PossiblePhaseTransitions()
    {
        foreach (CombatPhaseRecord potentialPhase in record.phases)
        {
            if (potentialPhase.startConditionPhases.Count == 0 || potentialPhase.startConditionPhases.Contains(phase))
            {
                yield return potentialPhase;
            }
        }
    }

    /// <summary>
    /// Does nothing when the phase is unchanged. A null phase maps to index 0. An interrupting
    /// phase entered while not performing forces a near-immediate turn: if the fighter is idle with
    /// 3 s of recovery left, Stun adds 0.01 to give 3.01 s, and the Min call then cuts it to 0.01
    /// s.
    /// </summary>
    public void SwitchToPhase(CombatPhaseRecord phase)
    {
        if (phase == this.phase)
        {
            return;
        }

        Debug.LogFormat("{0} switching to phase {1}", stats.record.id, phase == null ? "None" : phase.id);
        this.phase = phase;
        this.phaseIndex = this.phase == null ? 0 : record.phases.IndexOf(phase);

        if (phase != null && phase.interrupts && state != State.PERFORMING)
        {
            Stun(0.01f);
            m_recoveryTimeLeft = Mathf.Min(m_recoveryTimeLeft, 0.01f);
        }
    }

    /// <summary>
    /// Reacts only to a teammate other than itself dying while this fighter is alive. The first
    /// phase in record order whose condition is AllyDies, or AllAlliesDie when the team's alive
    /// count is 1, is switched to, and the loop stops there. AllyDeaths buffs then tick, whether or
    /// not the phase changed.
    /// </summary>
    private void OnCombatFighterDied(GenericContainer data)
    {
        CombatFighter fighter;
        if (data.Get("fighter", out fighter))
        {
            if (fighter != null && IsAlive() && fighter != this && fighter.team == team)
            {
                bool isLastAlly = team.GetAliveCount() == 1;
                foreach (CombatPhaseRecord potentialPhase in PossiblePhaseTransitions())
                {
                    if (potentialPhase == phase)
                    {
                        continue;
                    }

                    if (potentialPhase.startCondition == CombatPhaseRecord.StartCondition.AllyDies ||
                        (potentialPhase.startCondition == CombatPhaseRecord.StartCondition.AllAlliesDie && isLastAlly))
                    {
                        SwitchToPhase(potentialPhase);
                        break;
                    }
                }

                for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
                {
                    stats.attachedBuffs[buffIdx].ProcAndTick(CombatBuffRecord.ProcOrDurationType.AllyDeaths);
                }
            }
        }
    }

    /// <summary>
    /// Gives every attached buff its BattleStarts proc or tick.
    /// </summary>
    private void OnBattleStarted(GenericContainer data)
    {
        for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
        {
            stats.attachedBuffs[buffIdx].ProcAndTick(CombatBuffRecord.ProcOrDurationType.BattleStarts);
        }
    }

    private void OnBattleComplete(GenericContainer data)
    {
        for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
        {
            stats.attachedBuffs[buffIdx].ProcAndTick(CombatBuffRecord.ProcOrDurationType.BattleEnds);
        }
    }

    /// <summary>
    /// Undoes what Awake and Start attached: the materials manager component, the onReady listeners
    /// and the three event registrations.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        Destroy(materialsManager);

        onReady.RemoveAllListeners();

        SimpleEventSystem.Instance.DeregisterEventListener("combatFighterDied", OnCombatFighterDied);
        SimpleEventSystem.Instance.DeregisterEventListener("battleStarted", OnBattleStarted);
        SimpleEventSystem.Instance.DeregisterEventListener("battleComplete", OnBattleComplete);
    }

    /// <summary>
    /// Write-only. Setting both values makes recoveryPercent start at 0.
    /// </summary>
    public float initialRecoverTime
    {
        set
        {
            m_recoveryTimeTotal = m_recoveryTimeLeft = value;
        }
    }

    /// <summary>
    /// Only a true value changes the model flags. A model built facing right is turned 180 degrees,
    /// and any other is mirrored instead. Start reads the flags once, so they must be set before it
    /// runs.
    /// </summary>
    public bool onTheRight
    {
        get
        {
            return m_onTheRight;
        }
        set
        {
            m_onTheRight = value;
            if (m_onTheRight)
            {
                m_rotated = record.modelledOnRight;
                m_flipped = !record.modelledOnRight;
            }
        }
    }

    /// <summary>
    /// A total of zero counts as fully recovered and avoids dividing by zero. Otherwise, with a
    /// total of 4 and 1 left, the result is 0.75.
    /// </summary>
    public override float recoveryPercent
    {
        get
        {
            if (m_recoveryTimeTotal == 0f)
            {
                return 1f;
            }
            else
            {
                return 1f - m_recoveryTimeLeft / m_recoveryTimeTotal;
            }
        }
    }

    public bool IsValidTarget()
    {
        return m_validTarget;
    }

    public void SetPossibleTarget(bool validTarget, bool positiveEffect)
    {
        m_validTarget = validTarget;
        m_positiveEffect = positiveEffect;
    }

    /// <summary>
    /// Acts only when knockout is enabled and health is at or below 0. Health becomes the
    /// configured percentage of max health, at least 1: max 250 at 20 percent gives 50. The
    /// fighter's state is not changed.
    /// </summary>
    public void WakeUpFromKO()
    {
        if (GlobalVars.Instance.fighterKnockoutEnabled == true)
        {
            if (stats.health <= 0)
            {
                stats.health = Mathf.Max( 1,  ( stats.maxHealth * 0.01f ) * GlobalVars.Instance.percentageHealthToRecoverAfterKO  );
            }
        }
    }

    /// <summary>
    /// AbortCast runs OnPerformEnded even when nothing is being cast, so the recovery wait is reset
    /// to the base time before the flee animation starts.
    /// </summary>
    public void ForceFleeTrigger()
    {
        if (IsStillFighting())
        {
            AbortCast(false);
            m_animator.SetTrigger("StartFlee");
        }
    }

    /// <summary>
    /// Ends the hit reaction early and removes both pending impact triggers, so a queued reaction
    /// cannot play after the state changes.
    /// </summary>
    private void ClearImpact()
    {
        m_playingImpact = false;
        impactTimer = 0;
        m_animator.ResetTrigger("Impact");
        m_animator.ResetTrigger("ImpactHeavy");
    }

    /// <summary>
    /// Acts only when IsAlive is false, so a fighter that is PERFORMING at zero health is not
    /// revived. Recovery is zeroed here. When the animator next enters an idle tag, DoUpdate moves
    /// REVIVING to IDLE and starts a base recovery wait.
    /// </summary>
    public void Revive(float newHealth)
    {
        if (!IsAlive())
        {
            ClearImpact();

            m_animator.SetTrigger("Revive");
            stats.health = Mathf.Max(1, newHealth);
            m_state = State.REVIVING;
            casting = null;
            m_recoveryTimeLeft = m_recoveryTimeTotal = 0;

            SimpleEventSystem.Instance.NotifyEvent("combatFighterRevived");
        }
    }

    /// <summary>
    /// The model faces its local -Z, or +Z once mirroring has flipped that axis. The result is
    /// taken from the rest rotation and flattened onto the ground plane.
    /// </summary>
    private Vector3 GetStartingForward()
    {
        Vector3 forward;

        if (m_visual.transform.localScale.z < 0)
        {
            forward = m_startRot * Vector3.forward;
        }
        else
        {
            forward = m_startRot * -Vector3.forward;
        }
        forward.y = 0;
        forward.Normalize();
        return forward;
    }

    /// <summary>
    /// Same facing rule as GetStartingForward, but from the current rotation. Here it only feeds a
    /// debug ray.
    /// </summary>
    private Vector3 GetCurrentForward()
    {
        Vector3 forward;

        if (m_visual.transform.localScale.z < 0)
        {
            forward = m_visual.transform.rotation * Vector3.forward;
        }
        else
        {
            forward = m_visual.transform.rotation * -Vector3.forward;
        }
        forward.y = 0;
        forward.Normalize();
        return forward;
    }

    /// <summary>
    /// Leaves the goal unchanged when the aim point lies within 0.1 units horizontally. The
    /// unsigned angle comes from acos of the dot product and its sign from the cross product's y:
    /// with facing (0,0,1) and a target direction of (1,0,0) the dot is 0 and the cross is (0,1,0),
    /// giving +90. A mirrored model negates the result.
    /// </summary>
    private void CalculateAngleDiffToTarget()
    {
        if (m_target != null)
        {
            Vector3 targetDir = Vector3.zero;
            if (rotateTowardApproachPercent > rotateTowardTargetPercent)
            {
                targetDir = m_targetPos - m_visual.transform.position;
            }
            else
            {
                targetDir = m_target.visual.transform.position - m_visual.transform.position;
            }
            targetDir.y = 0;
            if (targetDir.sqrMagnitude <= 0.01f)
            {
                return;
            }
            targetDir.Normalize();

            Debug.DrawRay(m_visual.transform.position, targetDir * 3, Color.green);

            m_targetAngleDiffGoal = Mathf.Rad2Deg * Mathf.Acos(Vector3.Dot(GetStartingForward(), targetDir));
            m_targetAngleDiffGoal *= Mathf.Sign(Vector3.Cross(GetStartingForward(), targetDir).y);
            if (m_visual.transform.localScale.z < 0)
            {
                m_targetAngleDiffGoal = -m_targetAngleDiffGoal;
            }
        }
    }

    /// <summary>
    /// The goal exists only while PERFORMING with a target; at any other time it is 0, so the model
    /// eases back to its rest facing.
    /// </summary>
    private void RotateTowardTarget()
    {
        if (m_visual == null)
        {
            return;
        }

        Debug.DrawRay(m_visual.transform.position, GetStartingForward() * 3, Color.blue);

        // Get target angle
        if (m_state == State.PERFORMING && m_target != null)
        {
            CalculateAngleDiffToTarget();
        }
        else
        {
            m_targetAngleDiffGoal = 0.0f;
        }

        // 45 degrees per 0.4 s, or 112.5 degrees per second, which is about 1.9 degrees per frame
        // at 60 fps.
        float speed = 45.0f * Time.deltaTime / 0.4f;
        // The goal is scaled by the larger weight: a 90-degree goal with a weight of 0.5 settles
        // at 45 degrees.
        m_targetAngleDiff = Mathf.MoveTowards(m_targetAngleDiff, Mathf.Max(rotateTowardTargetPercent, rotateTowardApproachPercent) * m_targetAngleDiffGoal, speed);

        // Rebuilt from the rest rotation each frame, so no error accumulates from frame to frame.
        m_visual.transform.rotation = m_startRot;
        m_visual.transform.rotation *= Quaternion.AngleAxis(m_targetAngleDiff, Vector3.up);

        Debug.DrawRay(m_visual.transform.position, GetCurrentForward() * 3, Color.red);
    }
     
    public void SetChosenTarget()
    {
        if (m_targetCircleAnimator.IsValid())
        {
            m_targetCircleAnimator.SetTrigger("TargetSelected");
        }
    }

    /// <summary>
    /// Reading Renderer.material gives each renderer its own material instance before the colour is
    /// set.
    /// </summary>
    public void SetMaterialColor(Color c)
    {
        if (m_visual != null)
        {
            foreach (Renderer r in visualRenderers)
            {
                r.material.color = c;
            }
        }
    }

    public Color materialColor
    {
        set
        {
            SetMaterialColor(value);
        }
    }

    public void HoverSelect()
    {
        m_mouseOver = true;
    }

    public void HoverDeselect()
    {
        m_mouseOver = false;
    }

    public void Select()
    {
        onClick.Invoke();
    }

    /// <summary>
    /// Unity sends these mouse messages because Start adds a BoxCollider to this object.
    /// </summary>
    void OnMouseDown()
    {
        Select();
    }

    void OnMouseEnter()
    {
        HoverSelect();
        onHover.Invoke(this);
    }

    void OnMouseExit()
    {
        HoverDeselect();
        onStopHover.Invoke(this);
    }

    /// <summary>
    /// Finds the record's approachNode path under the model and returns its world position.
    /// </summary>
    private Vector3 GetApproachPosition()
    {
        Transform t = m_visual.transform.Find(record.approachNode);
        return t.transform.position;
    }

    /// <summary>
    /// Runs every fighter BattleManager reports through IsValidTargetType for this ability.
    /// </summary>
    private List<CombatFighter> FindAllValidTargets(AbilityRecord abilityRecord)
    {
        List<CombatFighter> foundFighters = new List<CombatFighter>();

        foreach (CombatFighter f in BehaviourSingleton<BattleManager>.Instance.GetFighters())
        {
            if (IsValidTargetType(abilityRecord, f))
            {
                foundFighters.Add(f);
            }
        }

        return foundFighters;
    }

    /// <summary>
    /// A fighter that has fled is never valid. A dead one is valid only for FriendlyDead abilities
    /// within the same faction. Sides are compared by faction, not by team object. Enemy excludes
    /// untargetable fighters and EnemyTeam does not. Friendly and FriendlyTeam include this
    /// fighter. Any target type not listed returns false.
    /// </summary>
    public override bool IsValidTargetType(AbilityRecord abilityRecord, BaseFighter target)
    {
        CombatFighter combatTarget = target as CombatFighter;
        if(combatTarget.HasFled())
        {
            return false;
        }

        bool isSameTeam = m_team.faction == target.team.faction;
        if (!target.IsAlive())
        {
            return (abilityRecord.targetType == AbilityRecord.TargetType.FriendlyDead && isSameTeam);
        }
        else if (combatTarget.HasFled())
        {
            return false;
        }
        else
        {
            switch (abilityRecord.targetType)
            {
                case AbilityRecord.TargetType.Enemy:
                {
                    return !isSameTeam && !target.stats.untargetable;
                }

                case AbilityRecord.TargetType.EnemyTeam:
                {
                    return !isSameTeam;
                }

                case AbilityRecord.TargetType.Friendly:
                {
                    return isSameTeam;
                }

                case AbilityRecord.TargetType.FriendlyTeam:
                {
                    return isSameTeam;
                }

                case AbilityRecord.TargetType.FriendlyNotSelf:
                {
                    return (target != this && isSameTeam);
                }

                case AbilityRecord.TargetType.Self:
                {
                    return (target == this);
                }

                default:
                {
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Each parameter string is evaluated as an expression with AP and MP bound to this fighter's
    /// attack and magic power, so "AP*2" with an attack power of 15 gives 30. The buff is cast with
    /// the Dungeon cause.
    /// </summary>
    public void CastBuffFromDungeon(CombatFighter targetFighter, string buffID, string strParam1, string strParam2)
    {
        CombatBuffRecord buff = BaseRecord<CombatBuffRecord>.Find(buffID);

        Expression expression1 = new Expression(strParam1);
        expression1.variables["AP"] = stats.attackPower;
        expression1.variables["MP"] = stats.magicPower;
        float fParam1 = expression1.Evaluate();

        Expression expression2 = new Expression(strParam2);
        expression2.variables["AP"] = stats.attackPower;
        expression2.variables["MP"] = stats.magicPower;
        float fParam2 = expression2.Evaluate();

        stats.CastBuff(targetFighter.stats, buff, fParam1, fParam2, 1, CombatBuffInstance.Cause.Dungeon, null);
    }

    /// <summary>
    /// Both pools must cover the ability's costs: an energy cost of 3 with 2 mana fails even when
    /// limit is plentiful.
    /// </summary>
    public bool HasResourcesToCast(AbilityInstance abilityInstance)
    {
        bool resCheck = false;

        resCheck = stats.totalMana >= abilityInstance.record.energyCost &&
                            stats.limit >= abilityInstance.record.limitCost;

        return resCheck;
    }

    /// <summary>
    /// With no active phase, only abilities that list no phases are allowed. Once a phase is active
    /// the ability must name it, so an ability with an empty list is then refused.
    /// </summary>
    public bool DoesCurrentPhaseAllowCast(AbilityRecord abilityRecord)
    {
        if (phase == null)
        {
            return abilityRecord.aiUsesInThesePhases.Count == 0;
        }

        return abilityRecord.aiUsesInThesePhases.Contains(phase);
    }

    /// <summary>
    /// Every listed condition must hold. Condition values not handled here pass.
    /// </summary>
    public bool CheckAIUseConditions(AbilityRecord abilityRecord)
    {
        foreach (AbilityRecord.AIUseConditions condition in abilityRecord.aiUseConditions)
        {
            if (condition == AbilityRecord.AIUseConditions.HasAllyCorpse)
            {
                if (!BehaviourSingleton<BattleManager>.Instance.HasAllyCorpse(this))
                {
                    return false;
                }
            }
            else if (condition == AbilityRecord.AIUseConditions.HasLivingAlly)
            {
                if (!BehaviourSingleton<BattleManager>.Instance.HasLivingAlly(this))
                {
                    return false;
                }
            }
            else if (condition == AbilityRecord.AIUseConditions.HasHalfDeadAlly)
            {
                if (!BehaviourSingleton<BattleManager>.Instance.HasHalfDeadAlly(this))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// True when any unlocked ability has a positive limit cost that current limit already covers.
    /// </summary>
    public bool HasReadyBattleBurst()
    {
        foreach (AbilityInstance abilityInstance in m_abilityInstances)
        {
            if (abilityInstance.record.limitCost > 0 && stats.limit >= abilityInstance.record.limitCost)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The checks short-circuit in order. Flee is refused for the LEFT faction when BattleManager
    /// disallows hero fleeing. A null target skips the target-type check.
    /// </summary>
    public bool CanCast(AbilityInstance abilityInstance, CombatFighter target = null)
    {
        if (IsReady() &&
              abilityInstance.cooldownTimeLeft == 0.0f &&
              HasResourcesToCast(abilityInstance) &&
              IsStillFighting() &&
              DoesCurrentPhaseAllowCast(abilityInstance.record) &&
              CheckAIUseConditions(abilityInstance.record))
        {
            if (abilityInstance.record.cardType == AbilityRecord.CardType.Flee &&
                team.faction == Team.Faction.LEFT &&
                !BehaviourSingleton<BattleManager>.Instance.canHeroesFlee)
            {
                return false;
            }

            if (target != null)
            {
                return IsValidTargetType(abilityInstance.record, target);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Costs are paid here unless the settings defer them to the perform step. The onCastAbility
    /// event and the initiative shift happen only for timed casts. A zero cast time queues the
    /// ability and performs it within this call.
    /// </summary>
    public bool Cast(AbilityInstance abilityInstance, CombatFighter target)
    {
        if (CanCast(abilityInstance, target))
        {
            if (GlobalVars.Instance.combatLog && abilityInstance.record.castTime > 0)
            {
                Debug.LogFormat("{0}: begin cast {1} on target {2}", stats.record.id, abilityInstance.record.id, target.record.id);
            }

            // Ticks Casts buffs and fires the cast trigger before any state changes, so they still
            // see the fighter as it was before this cast.
            for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
            {
                stats.attachedBuffs[buffIdx].ProcAndTick(CombatBuffRecord.ProcOrDurationType.Casts);
            }

            abilityInstance.ExecuteAbilityTrigger(abilityInstance.record.castTrigger);
            abilityInstance.OnCastBegin();

            // stun allies when a flee is cast
            if (abilityInstance.record.cardType == AbilityRecord.CardType.Flee &&
                team.faction == Team.Faction.LEFT && GlobalVars.Instance.fleeAllyStunTimeMax > 0)
            {
                foreach (CombatFighter fighter in team.fighters)
                {
                    if (fighter != this && fighter.IsStillFighting())
                    {
                        // Each other hero still fighting gets a random stun between the configured
                        // minimum and maximum. Stun aborts any cast that hero had under way.
                        fighter.Stun(UnityEngine.Random.Range(GlobalVars.Instance.fleeAllyStunTimeMin, GlobalVars.Instance.fleeAllyStunTimeMax));
                    }
                }
            }

            casting = abilityInstance;
            m_state = State.CASTING;
            m_castTimeRemaining = abilityInstance.record.castTime;
            if (m_castTimeRemaining > 0)
            {
                // use recalculated initiative value for subsequent PREP ends
                BehaviourSingleton<BattleManager>.Instance.ShiftInitiativeBuffs();

                GenericContainer g = new GenericContainer();
                g.Set("fighter", this);
                g.Set("ability", casting);
                g.Set("target", target);

                SimpleEventSystem.Instance.NotifyEvent("onCastAbility", g);
            }
            m_target = target;

            if (!GlobalVars.Instance.combatConsumeCostsOnPerform)
            {
                abilityInstance.ConsumeCosts();
            }

            if (abilityInstance.record.playOnTargetSelectionEffect != null)
            {
                // For the duration of the target-selection effect, the shared list holds only the
                // chosen target; it is cleared again afterward.
                m_nextTargets.Clear();
                m_nextTargets.Add(m_target);
                CombatEffectRecord.PlayCombatEffect(this, abilityInstance.record.playOnTargetSelectionEffect, null);
                m_nextTargets.Clear();
            }

            if (m_castTimeRemaining <= 0)
            {
                m_state = State.QUEUED;
                PerformAction();
            }
        
            return true;
        }
        return false;
    }

    /// <summary>
    /// Recovery is the record's base time plus the extra wait: a base of 2 plus 1 gives 3 s. With
    /// both zero, OnReady fires at once.
    /// </summary>
    public void Pass(float recoverTime)
    {
        m_recoveryTimeTotal = record.baseRecoveryTime + recoverTime;
        m_recoveryTimeLeft = m_recoveryTimeTotal;
        casting = null;
        m_state = State.IDLE;

        // use recalculated initiative values for subsequent READY periods
        BehaviourSingleton<BattleManager>.Instance.ShiftInitiativeBuffs();

        if (m_recoveryTimeLeft == 0)
        {
            OnReady();
        }
    }

    /// <summary>
    /// Does nothing once the fighter is out of the fight. An interrupted cast is aborted and its
    /// recovery replaced by the stun time. Otherwise the stun is added to the time left: 1.5 s
    /// remaining plus a 2 s stun gives 3.5 s.
    /// </summary>
    public void Stun(float recoverTime)
    {
        if (!IsStillFighting())
        {
            return;
        }

        if (casting != null)
        {
            AbortCast();
            m_recoveryTimeLeft = m_recoveryTimeTotal = recoverTime;
        }
        else
        {
            m_recoveryTimeLeft += recoverTime;
        }
        casting = null;
        m_state = State.IDLE;

        // use recalculated initiative values for subsequent READY periods
        BehaviourSingleton<BattleManager>.Instance.ShiftInitiativeBuffs();

        if (m_recoveryTimeLeft == 0)
        {
            OnReady();
        }
    }

    /// <summary>
    /// A max health of 400 with 25 percent revives at 100. Zeroing the percentage afterward makes
    /// IsReadyToAutoRes false.
    /// </summary>
    public void PerformAutoRes()
    {
        float autoResHealth = stats.maxHealth * autoResHealthPercent/100f;
        Revive(autoResHealth);

        autoResHealthPercent = 0.0f;
    }

    /// <summary>
    /// Buffs, costs and the death checks run in every state, but the action itself continues only
    /// from QUEUED. The ability's cooldown starts here, when it performs, not when it is cast. An
    /// ability without an animation trigger ends within this call.
    /// </summary>
    public void PerformAction()
    {
        stats.Calculate();

        // double check that our target is the best available candidate. Also, if needed, swap ability.
        if(casting != null && target != null)
        {
            TeamAI teamAI = BehaviourSingleton<BattleManager>.Instance.GetTeamAI(this);
            if(teamAI != null)
            {
                m_target = teamAI.VerifyOrReplaceTarget(casting, this, m_target);
            }
        }

        if (GlobalVars.Instance.combatLog && casting != null && target != null)
        {
            Debug.LogFormat("{0}: performing {1} on target {2}", stats.record.id, casting.record.id, m_target.record.id);
        }

        // Decrease ResourcePool
        if (GlobalVars.Instance.combatConsumeCostsOnPerform)
        {
            casting.ConsumeCosts();
        }

        // award burst if ability cast is applicable
        if (record.IsHero() && casting.record.CastingAwardsBurst())
        {
            // A hero's burst gain grows with cast time: a 2 s cast with a multiplier of 10 and a
            // base of 5 adds 25 limit.
            float burstAmount = casting.record.castTime * GlobalVars.Instance.combatCastTimeLimitMultiplier + GlobalVars.Instance.combatCastTimeLimitBase;
            stats.limit += burstAmount;
        }

        // ProcAndTick passive buffs before action
        // If fighter perform Flee, and it is successful, fight will end.
        // It is possible that passive buffs fighter will skip buff ProcAndTick, and ProcAndTick catch exception.
        // Exception example: buff[0] did kill fighter, fighter is removed from buff list due to death, buff[1] can render exception
        for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
        {
            stats.attachedBuffs[buffIdx].ProcessPerform();
        }

        // A buff's perform step may already have killed the fighter and run OnDeath; in that case
        // the rest is skipped.
        if (m_state == State.DEAD)
        {
            return;
        }

        if (!stats.IsAlive())
        {
            OnDeath();
            return;
        }

        if (casting.redManaUsedCasting > 0.0f)
        {
            for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
            {
                stats.attachedBuffs[buffIdx].ProcAndTick(CombatBuffRecord.ProcOrDurationType.RedManaUsed);
            }
        }

        // Reaching this point from any state other than QUEUED stops here, after the buff and cost
        // steps.
        if (m_state != State.QUEUED)
        {
            return;
        }

        m_state = State.PERFORMING;
        GenericContainer performAbilityGen = new GenericContainer();
        performAbilityGen.Set("fighter", this);
        performAbilityGen.Set("ability", casting);
        performAbilityGen.Set("target", target);
        SimpleEventSystem.Instance.NotifyEvent("onPerformAbility", performAbilityGen);

        // Seeds the shared list with the chosen target before the ability performs, so its
        // triggers start from that fighter.
        m_nextTargets.Clear();
        if (target != null)
        {
            m_nextTargets.Add(target);
        }
        casting.PerformAction();

        // If ability causes flee, determine if it actually succeeds
        if (casting.record.cardType == AbilityRecord.CardType.Flee)
        {
            if (team.faction == Team.Faction.RIGHT)
            {
                fleeAttemptSuccess = true; // enemies always flee successfully
            }
            else
            {
                // A LEFT-faction flee succeeds when a roll from 0 to 100 is at or below the
                // configured chance.
                fleeAttemptSuccess = (UnityEngine.Random.Range(0.0f, 100.0f) <= GlobalVars.Instance.fleePercentChance);
            }

            if (!fleeAttemptSuccess)
            {
                flyingTextManager.SpawnText("flee-failed-callout");
                m_animator.SetTrigger("FleeFailed");
                // Passing false leaves the FleeFailed trigger in charge of the animation.
                // OnPerformEnded then puts the fighter back to IDLE with a recovery wait.
                AbortCast(false); // SM is part of process
                return;
            }
        }

        // Do approach if it's a physical attack
        if (casting.record.animTrigger != AbilityRecord.AnimTrigger.None)
        {
            // The trigger name is "Start" followed by the enum member's name, so every member
            // needs a matching animator trigger.
            string perform = String.Format("Start{0}", casting.record.animTrigger.ToString());
            m_animator.SetTrigger(perform);

            // Unity's bool conversion also treats a destroyed target as absent.
            if (m_target)
            {
                m_target.performer = this;

                switch (casting.record.approachType)
                {
                    case AbilityRecord.ApproachType.None:
                    {
                        FatalError.Halt(String.Format("Fighter {0} ability {1} has approachType None!", record.id, casting.record.id));
                        break;
                    }

                    case AbilityRecord.ApproachType.TargetApproachNode:
                    {
                        m_targetPos = m_target.GetApproachPosition();
                        break;
                    }

                    case AbilityRecord.ApproachType.TeamCenter:
                    {
                        if (m_target.team.faction == Team.Faction.LEFT)
                        {
                            m_targetPos = BehaviourSingleton<BattleManager>.Instance.leftTeamApproachPos;
                        }
                        else
                        {
                            m_targetPos = BehaviourSingleton<BattleManager>.Instance.rightTeamApproachPos;
                        }
                        break;
                    }

                    case AbilityRecord.ApproachType.WorldCenter:
                    {
                        m_targetPos = BehaviourSingleton<BattleManager>.Instance.worldCenterApproachPos;
                        break;
                    }

                    default:
                    {
                        break;
                    }
                }

                // Measured from the fighter's current position, which is its start position when
                // it performs. Both the approach and return tags use this distance.
                m_distanceToTarget = Vector3.Distance(m_targetPos, cachedTransform.position);
            }
        }

        // Start cooldown
        casting.cooldownTimeLeft = casting.record.cooldownTime;

        if (casting.record.animTrigger == AbilityRecord.AnimTrigger.None)
        {
            OnPerformEnded();
        }
    }

    /// <summary>
    /// Also called through AbortCast when nothing is being cast. The fighter snaps to its start
    /// position, which cuts any return movement short. Recovery becomes base plus the ability's
    /// recovery: 1.5 plus 2 gives 3.5 s. The fighter ends FLED after a successful flee and IDLE
    /// otherwise. OnDeath or OnReady then follows when either is due.
    /// </summary>
    public void OnPerformEnded()
    {
        if (casting != null && casting.record.IsAttack())
        {
            // turn off any damage buffs from whoever we've been attacking in the last attack
            Team opposingTeam = BehaviourSingleton<BattleManager>.Instance.GetOpposingTeam(m_team.faction);
            // For each opponent hit during this attack, Defends or MagicDefends buff durations
            // tick once. The hit flags are then cleared so the next attack starts fresh.
            foreach (CombatFighter opposingFighter in opposingTeam.fighters)
            {
                if (opposingFighter.IsStillFighting() && opposingFighter.wasMagicDamagedByEnemyThisAttack)
                {
                    for (int buffIdx = 0; buffIdx < opposingFighter.stats.attachedBuffs.Count; buffIdx++)
                        {
                        CombatBuffInstance buffInstance = opposingFighter.stats.attachedBuffs[buffIdx];
                        buffInstance.TickDuration(CombatBuffRecord.ProcOrDurationType.MagicDefends);
                    }
                }
                opposingFighter.wasMagicDamagedByEnemyThisAttack = false;

                if (opposingFighter.IsStillFighting() && opposingFighter.wasDamagedByEnemyThisAttack)
                {
                    for (int buffIdx = 0; buffIdx < opposingFighter.stats.attachedBuffs.Count; buffIdx++)
                    {
                        CombatBuffInstance buffInstance = opposingFighter.stats.attachedBuffs[buffIdx];
                        buffInstance.TickDuration(CombatBuffRecord.ProcOrDurationType.Defends);
                    }
                }
                opposingFighter.wasDamagedByEnemyThisAttack = false;

                damageThisAttack = 0;
                healthBeforeDamage = 0;
            }
        }

        m_nextTargets.Clear();
        damagedEnemyThisAttack = false;

        cachedTransform.position = m_startPos;
        if (m_target)
        {
            m_target.performer = null;
            m_target = null;
            m_targetPos = Vector3.zero;
        }
        m_recoveryTimeTotal = record.baseRecoveryTime;
        if (casting != null)
        {
            m_recoveryTimeTotal += casting.record.recoveryTime;
        }
        m_recoveryTimeLeft = m_recoveryTimeTotal;

        // Process Analytics event and record values
        AbilityRecord castRecord = null;
        // The summary event is sent before CastComplete and the CastCompletes procs, so it reports
        // the values as they stood at the end of the perform.
        GenericContainer g = new GenericContainer();
        g.Set("fighter", this);
        g.Set("crits", stats.critsPerformedWhileCasting);
        g.Set("kills", stats.killsPerformedWhileCasting);
        g.Set("enemyHealthChangePctHigh", stats.enemyHealthChangePctHigh);
        g.Set("enemyHealthChangePctLow", stats.enemyHealthChangePctLow);
        g.Set("flasksUsed", (casting != null && casting.consumableItem != null && casting.consumableItem.record.type == ItemRecord.Type.Flask) ? 1 : 0);
        g.Set("manaUsed", casting != null ? casting.blueManaUsedCasting : 0.0f);
        g.Set("redManaUsed", casting != null ? casting.redManaUsedCasting : 0.0f);
        SimpleEventSystem.Instance.NotifyEvent("onPerformComplete", g);

        if (casting != null)
        {
            castRecord = casting.record;
            casting.CastComplete();

            for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
            {
                stats.attachedBuffs[buffIdx].ProcAndTick(CombatBuffRecord.ProcOrDurationType.CastCompletes);
            }

            if (fleeAttemptSuccess && casting.record.cardType == AbilityRecord.CardType.Flee)
            {
                m_state = State.FLED;

                // free summon slot on successful flee
                if (ui != null)
                {
                    // Detaching the UI and clearing the reference frees the summon slot.
                    ui.SetFighter(null);
                    ui = null;
                }

                if (team.faction == Team.Faction.LEFT)
                {
                    // Every other hero is made to abort and flee along with this one.
                    foreach (CombatFighter fighter in team.fighters)
                    {
                        if (fighter != this) // abort all other fighters' current plans and make them flee too
                        {
                            fighter.ForceFleeTrigger();
                        }
                    }
                }

                g = new GenericContainer();
                g.Set("fighter", this);

                if (team.faction == Team.Faction.LEFT)
                {
                    SimpleEventSystem.Instance.NotifyEvent("heroFled", g);
                }
                else
                {
                    SimpleEventSystem.Instance.NotifyEvent("enemyFled", g);
                }
            }
        }

        // cleanup consumables in local inventory
        if (casting != null && casting.consumableItem != null && casting.consumableItem.quantity == 0)
        {
            GameState.Instance.inventory.CleanupItem(casting.consumableItem);
        }

        // clean up casting state
        casting = null;
        if (!fleeAttemptSuccess)
        {
            m_state = State.IDLE;
        }

        // use recalculated initiative value after buff procs in case buff change this fighter's initiative
        BehaviourSingleton<BattleManager>.Instance.ShiftInitiativeBuffs();

        // castRecord is null when no ability was being cast.
        for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
        {
            stats.attachedBuffs[buffIdx].ProcessPerformEnd(castRecord);
        }

        // Death takes priority. A fighter whose recovery total is zero becomes ready immediately.
        if (TimeToDie())
        {
            OnDeath();
        }
        else if (m_recoveryTimeLeft == 0f)
        {
            OnReady();
        }
    }

    /// <summary>
    /// Among the reachable PercentHealthBelow phases whose threshold health has fallen to, the
    /// lowest threshold wins. At 30 of 100 health, thresholds 50 and 35 both qualify and 35 is
    /// chosen.
    /// </summary>
    private void EvaluateHealthPhaseTransitions()
    {
        if (record.phases.Count == 0)
        {
            return;
        }

        float healthPercent = 100 * stats.health / stats.maxHealth;
        List<CombatPhaseRecord> transitions = PossiblePhaseTransitions().Where(x => x.startCondition == CombatPhaseRecord.StartCondition.PercentHealthBelow && healthPercent <= x.startConditionValue).ToList();
        transitions.Sort((x, y) => x.startConditionValue.CompareTo(y.startConditionValue));
        if (transitions.Count > 0 && transitions[0] != phase)
        {
            SwitchToPhase(transitions[0]);
        }
    }

    private int m_enqueuedFrameNumber;
    private CombatFighter m_performer;

    public void ForceStartApproach(float approachTime)
    {
        m_forceApproachTime = approachTime;
    }

    /// <summary>
    /// The model and both circles have their renderers switched on or off together.
    /// </summary>
    public void ShowVisual(bool show)
    {
        if (show)
        {
            MyExtensionMethods.SetRendererEnabled(m_visual, true);
        }
        else
        {
            MyExtensionMethods.SetRendererEnabled(m_visual, false);
        }

        if (m_selectionCircle != null)
        {
            if (show)
            {
                MyExtensionMethods.SetRendererEnabled(m_selectionCircle.gameObject, true);
            }
            else
            {
                MyExtensionMethods.SetRendererEnabled(m_selectionCircle.gameObject, false);
            }
        }

        if (m_targetCircle != null)
        {
            if (show)
            {
                MyExtensionMethods.SetRendererEnabled(m_targetCircle.gameObject, true);
            }
            else
            {
                MyExtensionMethods.SetRendererEnabled(m_targetCircle.gameObject, false);
            }
        }
    }

    /// <summary>
    /// By default the animator is forced back to idle. OnPerformEnded then resets the cast, the
    /// position and the recovery wait.
    /// </summary>
    public void AbortCast(bool doForceReturnToIdle = true)
    {
        if (doForceReturnToIdle)
        {
            m_animator.SetTrigger("ForceReturnToIdle");
        }

        OnPerformEnded();
    }

    /// <summary>
    /// Heroes celebrate even when dead or fled. Other fighters celebrate only while still fighting.
    /// An unfinished cast is ended first.
    /// </summary>
    public void CelebrateVictory()
    {
        if (IsStillFighting() || record.IsHero() == true)
        {
            if (casting != null)
            {
                AbortCast(false);
            }
            m_animator.SetTrigger("Victory");
        }
    }

    /// <summary>
    /// Needs both circles. Hovering over the fighter or over its UI counts as mouse-over. The
    /// selection circle takes the friendly or enemy colour by control. The target circle colour and
    /// the model outline depend on whether the fighter is a valid target, whether the effect is
    /// positive, and whether it is hovered. A hovered valid target gets an outline and an unhovered
    /// one gets none.
    /// </summary>
    private void UpdateMaterialColor()
    {
        if (m_targetCircle == null || m_selectionCircle == null)
        {
            return;
        }
        if (m_visual != null)
        {
            m_targetCircleAnimator.SetBool("MousedOver", m_mouseOver || (ui != null && ui.mouseOver));
            m_targetCircleAnimator.SetBool("ValidTarget", m_validTarget);

            if (IsPlayerControlled())
            {
                m_selectionCircle.gameObject.SetMaterialColor(m_selectionCircle.friendlyColor);
            }
            else
            {
                m_selectionCircle.gameObject.SetMaterialColor(m_selectionCircle.enemyColor);
            }

            Color c1 = Color.white;

            float brightness = m_targetCircle.fighterBrightness;

            if (m_validTarget)
            {
                if (m_positiveEffect)
                {
                    if (m_mouseOver || (ui != null && ui.mouseOver))
                    {
                        c1 = m_targetCircle.goodEffectMouseOverColor;
                        SetVisualColor(BehaviourSingleton<BattleManager>.Instance.friendlySelectionColor * BehaviourSingleton<BattleManager>.Instance.friendlyColorIntensity);
                    }
                    else
                    {
                        c1 = m_targetCircle.goodEffectColor;
                        SetVisualColor(Color.clear);
                    }
                }
                else
                {
                    if (m_mouseOver || (ui != null && ui.mouseOver))
                    {
                        c1 = m_targetCircle.badEffectMouseOverColor;
                        SetVisualColor(BehaviourSingleton<BattleManager>.Instance.enemySelectionColor * BehaviourSingleton<BattleManager>.Instance.enemyColorIntensity);
                    }
                    else
                    {
                        c1 = m_targetCircle.badEffectColor;
                        SetVisualColor(Color.clear);
                    }
                }
            }
            else
            {
                SetVisualColor(Color.clear);
            }

            c1.a = m_targetCircle.alpha;
            m_targetCircle.gameObject.SetMaterialColor(c1);
        }
    }

    /// <summary>
    /// Caches the last outline colour. The default value equals Color.clear, so the first request
    /// to clear the outline changes nothing.
    /// </summary>
    private Color visualColor { get; set; }

    /// <summary>
    /// Calls the materials manager only when the colour changes. Color.clear switches the outline
    /// off; any other colour switches it on with that colour.
    /// </summary>
    private void SetVisualColor(Color color)
    {
        if (color != visualColor)
        {
            visualColor = color;
            if (color != Color.clear)
            {
                materialsManager.SetOutlineMaterial(true, visualColor);
            }
            else
            {
                materialsManager.SetOutlineMaterial(false);
            }
        }
    }

    private BC.HoveringText debugText { get; set; }

    /// <summary>
    /// Adds the hovering text component the first time the debug setting is on, then shows the
    /// current animator state's full-path hash.
    /// </summary>
    private void UpdateDebugDisplay()
    {
        if (GlobalVars.Instance.combatShowFighterAnimInfo)
        {
            if (debugText == null)
            {
                debugText = gameObject.AddComponent<HoveringText>();
            }

            debugText.Enable();
            AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(0);

            debugText.SetText(info.fullPathHash.ToString());
        }
        else if (debugText != null)
        {
            debugText.Disable();
        }
    }

    /// <summary>
    /// Buff updates, the impact timer, the death check and stealth run even before Start has
    /// finished. Everything after the initialized check runs only afterward. Cast completion only
    /// sets the fighter to QUEUED here; PerformAction is left to its caller.
    /// </summary>
    public void DoUpdate()
    {
        foreach (CombatBuffInstance buff in stats.attachedBuffs)
        {
            buff.DoUpdate();
        }

        if (impactTimer > 0)
        {
            // A long frame cannot end the hit reaction early, because each frame subtracts at most
            // 1/30 s.
            impactTimer -= Mathf.Min(Time.deltaTime, 1f / 30f);
            if (impactTimer <= 0 && m_animator != null)
            {
                ClearImpact();
            }
        }

        // Rechecked every frame so a death that was held back by an impact or a perform happens
        // once the hold ends.
        if (TimeToDie())
        {
            OnDeath();
        }

        if (visual != null)
        {
            Stealth visualStealth = visual.GetComponent<Stealth>();
            bool stealthShader = stats.stealthShader;

            // The Stealth component is added the first time the stats ask for it, and afterwards
            // only toggled between hidden and visible.
            if (visualStealth == null && stealthShader == true)
            {
                visualStealth = visual.AddComponent<Stealth>();
            }

            if (visualStealth != null)
            {
                if (stealthShader == true)
                {
                    visualStealth.SetHidden();
                }
                else
                {
                    visualStealth.SetVisible();
                }
            }
        }

        if (!initialized) { return; }

        if (firstUpdate == true)
        {
            if (m_visual != null)
            {
                m_visual.SetRendererEnabled(true);
            }

            firstUpdate = false;
        }

        UpdateDebugDisplay();

        stats.PurgeDeadBuffs();

        RotateTowardTarget();

        UpdateMaterialColor();

        // The bubble shows while casting or queued, except under a custom camera or when the UI is
        // hidden.
        if (m_castingThoughtBubble != null)
        {
            bool castThoughtBubbleEnabled = (state == State.CASTING || state == State.QUEUED) &&
                                        !BehaviourSingleton<BattleManager>.Instance.usingCustomCamera &&
                                        !GlobalVars.Instance.hideUI;
            m_castingThoughtBubble.SetActive(castThoughtBubbleEnabled);
            if (m_castingThoughtBubble.activeInHierarchy)
            {
                m_castingThoughtBubbleAnimator.SetBool("Left", team.faction == Team.Faction.LEFT);
            }
        }

        if (!GlobalVars.Instance.hideUI)
        {
            m_selectionCircle.gameObject.SetActive(true);

            if (m_selectionCircleAnimator.IsValid())
            {
                m_selectionCircleAnimator.SetBool("Ready", IsReady());
                m_selectionCircleAnimator.SetBool("Selected", selected && !m_validTarget);
            }
        }
        else
        {
            m_selectionCircle.gameObject.SetActive(false);
        }

        // Shown only for a hovered valid target. The heal skin marks positive effects and the
        // damage skin the rest. The default skin is used only when the model has neither.
        if (m_selectionCursor != null)
        {
            if (m_validTarget && mouseOver && !GlobalVars.Instance.hideUI)
            {
                m_selectionCursor.SetActive(true);

                if (m_selectionCursorHealSkin != null)
                {
                    m_selectionCursorHealSkin.SetActive(m_positiveEffect);        
                }
                if (m_selectionCursorDamageSkin != null)
                {
                    m_selectionCursorDamageSkin.SetActive(!m_positiveEffect);
                }
                if (m_selectionCursorDefaultSkin != null)
                {
                    m_selectionCursorDefaultSkin.SetActive(m_selectionCursorHealSkin == null && m_selectionCursorDamageSkin == null);
                }
            }
            else
            {
                m_selectionCursor.SetActive(false);
            }
        }

        // Timers run only while the fighter is still fighting, not aborting, and BattleManager
        // allows cooldown updates. Time is scaled by the global speed and the fighter's own time
        // multiplier: a 0.02 s frame with multipliers of 1 and 0.5 counts 0.01 s.
        if (IsStillFighting() && m_state != State.ABORTING && BehaviourSingleton<BattleManager>.Instance.shouldUpdateCooldowns)
        {
            float dt = GlobalVars.Instance.combatUpdateSpeedMultiplier * stats.timeMultiplier;
            foreach (AbilityInstance abilityInstance in abilityInstances)
            {
                abilityInstance.cooldownTimeLeft = abilityInstance.cooldownTimeLeft - Time.deltaTime * dt;

                abilityInstance.cooldownTimeLeft = (float)Math.Max(0.0, abilityInstance.cooldownTimeLeft);
            }

            // OnReady fires on the frame recovery crosses zero and resets it to exactly 0, so it
            // fires only once.
            if (m_recoveryTimeLeft > 0)
            {
                m_recoveryTimeLeft -= Time.deltaTime * dt;
                if (m_recoveryTimeLeft <= 0)
                {
                    OnReady();
                }
            }

            if (m_state == State.CASTING)
            {
                m_castTimeRemaining -= Time.deltaTime * dt;
                if (m_castTimeRemaining <= 0)
                {
                    m_castTimeRemaining = 0.0f;
                    m_state = State.QUEUED;
                    m_enqueuedFrameNumber = Time.frameCount;
                }
            }
        }

        AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(0);
        int thisAnimStateTagHash = info.tagHash;
        bool animStateTransitionedThisUpdate = m_prevAnimStateTagHash != thisAnimStateTagHash;
        m_prevAnimStateTagHash = thisAnimStateTagHash;

        // On entering an intro state, playback jumps ahead by a random number of seconds,
        // expressed as a fraction of the clip. A 0.3 s roll on a 1.2 s clip starts at 0.25.
        if (animStateTransitionedThisUpdate && info.IsTag("intro"))
        {
            float maxOffsetSec = GlobalVars.Instance.combatIntroMaxOffsetSeconds;
            if (maxOffsetSec > 0)
            {
                float randomOffsetSec = UnityEngine.Random.Range(0, maxOffsetSec);
                float normalizedOffset = randomOffsetSec / info.length;
                m_animator.Play(info.fullPathHash, 0, normalizedOffset);
            }
        }
        else if (animStateTransitionedThisUpdate &&
                    (info.IsTag("idle") ||
                     info.IsTag("idle_active")))
        {
            // never enter idle when dead, aborting, or in middle of returning to start position
            if (m_state == State.INTRO)
            {
                m_state = State.IDLE;
            }
            else if (m_state == State.REVIVING)
            {
                m_state = State.IDLE;
                // A revived fighter goes back to IDLE with a full base recovery wait before its
                // next turn.
                m_recoveryTimeLeft = m_recoveryTimeTotal = record.baseRecoveryTime;
            }

            // Entering an idle-tagged state also ends any hit reaction.
            if (m_playingImpact)
            {
                m_playingImpact = false;
            }
        }
        else if (animStateTransitionedThisUpdate && info.IsTag("death_complete"))
        {
            deathComplete = true;
        }
        else if (info.IsTag("approach"))
        {
            // Covers the approach distance in exactly one clip length.
            cachedTransform.position = Vector3.MoveTowards(cachedTransform.position, m_targetPos, ((m_distanceToTarget / info.length) * Time.deltaTime));
        }
        else if (info.IsTag("approach_loop")) // used when an effect might need extra time to kickoff, giving that time for the animation to loop
        {
            // Moves at a constant speed. MoveTowards returns the destination exactly once it is
            // within one step, so the equality test can detect arrival.
            Vector3 newPos = Vector3.MoveTowards(cachedTransform.position, m_targetPos, approachAndReturnVelocity * Time.deltaTime);
            cachedTransform.position = newPos;
            if (newPos == m_targetPos)
            {
                m_animator.SetTrigger("Arrived");
            }
        }
        else if (m_forceApproachTime > 0.0f)
        {
            // Runs only when no earlier tag in this chain matched this frame.
            cachedTransform.position = Vector3.MoveTowards(cachedTransform.position, m_targetPos, ((m_distanceToTarget / m_forceApproachTime) * Time.deltaTime));
            if (cachedTransform.position == m_targetPos)
            {
                m_forceApproachTime = 0.0f;
            }
        }
        else if (info.IsTag("return"))
        {
            // Uses the approach distance again, so the return takes one clip length too.
            cachedTransform.position = Vector3.MoveTowards(cachedTransform.position, m_startPos, ((m_distanceToTarget / info.length) * Time.deltaTime));
        }
        else if (info.IsTag("return_loop"))
        {
            Vector3 newPos = Vector3.MoveTowards(cachedTransform.position, m_startPos, approachAndReturnVelocity * Time.deltaTime);
            cachedTransform.position = newPos;
            if (newPos == m_startPos)
            {
                m_animator.SetTrigger("Arrived");
            }
        }

        if (m_state == State.PERFORMING)
        {
            // A flee animation that reaches its complete tag ends the perform.
            if (info.IsTag("flee_complete"))
            {
                OnPerformEnded();
            }
        }

        // When the target is missing, or has left the fight and the ability cannot target the
        // dead, a random valid target replaces it. If no valid target exists, the cast is aborted.
        if (m_state == State.CASTING || m_state == State.QUEUED)
        {
            bool targetsTheDead = casting != null && casting.record.TargetsTheDead();
            if ((!targetsTheDead && target && target.IsStillFighting() == false) || target == null) // fixed race condition when buff reaps during cast
            {
                List<CombatFighter> validTargets = FindAllValidTargets(casting.record);

                if (validTargets.Count == 0)
                {
                    AbortCast();
                }
                else
                {
                    m_target = validTargets[UnityEngine.Random.Range(0, validTargets.Count)];
                }
            }
        }

        // Pushed every frame so animator phase logic follows phase changes.
        if (m_animator.HasParameter("PhaseIndex"))
        {
            m_animator.SetInteger("PhaseIndex", phaseIndex);
        }
    }

    /// <summary>
    /// Needs at least one target, because the team is taken from the first entry. A fighter is a
    /// candidate when it is still fighting, not already a target, and within one spawn index of a
    /// target. A candidate next to two targets is added twice: with targets at indices 2 and 4, the
    /// fighter at 3 has twice the weight of the fighter at 1.
    /// </summary>
    private CombatFighter GetRandomNearby(List<CombatFighter> targets)
    {
        List<CombatFighter> choices = new List<CombatFighter>();

        foreach (CombatFighter myFighter in targets[0].team.fighters)
        {
            if (!targets.Contains(myFighter))
            {
                foreach (CombatFighter target in targets)
                {
                    if (myFighter.IsStillFighting() && Mathf.Abs(target.spawnPointIndex - myFighter.spawnPointIndex) <= 1)
                    {
                        choices.Add(myFighter);
                    }
                }
            }
        }

        if (choices.Count > 0)
        {
            return choices[UnityEngine.Random.Range(0, choices.Count)];
        }
        return null;
    }

    /// <summary>
    /// None leaves the list untouched. Any other value copies the old list as the previous targets,
    /// rebuilds the list, and finally drops null entries. Depending on the case, allies are
    /// filtered by IsStillFighting or by IsAlive. UnselectedAlliesOfTarget applies no filter, so it
    /// includes dead or fled allies of the previous targets.
    /// </summary>
    public void SetAbilityTriggerNextTargets(AbilityRecord.AbilityTriggerTarget triggerTarget)
    {
        if (triggerTarget == AbilityRecord.AbilityTriggerTarget.None)
        {
            return;
        }

        List<CombatFighter> prevTargets = new List<CombatFighter>(m_nextTargets);
        m_nextTargets.Clear();

        switch(triggerTarget)
        {
            case AbilityRecord.AbilityTriggerTarget.Selected:
                m_nextTargets.Add(this.target);
                break;

            case AbilityRecord.AbilityTriggerTarget.SelectedAllies:
                if (this.target != null)
                {
                    foreach (CombatFighter ally in this.target.team.fighters)
                    {
                        if (ally.IsStillFighting())
                        {
                            m_nextTargets.Add(ally);
                        }
                    }
                }
                break;

            case AbilityRecord.AbilityTriggerTarget.UnselectedAlliesOfTarget:
                if (prevTargets.Count > 0)
                {
                    foreach (CombatFighter ally in prevTargets[0].team.fighters)
                    {
                        if (!prevTargets.Contains(ally))
                        {
                            m_nextTargets.Add(ally);
                        }
                    }
                }
                break;

            case AbilityRecord.AbilityTriggerTarget.RandomNearby:
                if (prevTargets.Count > 0)
                {
                    CombatFighter nearbyTarget = GetRandomNearby(prevTargets);
                    if (nearbyTarget != null)
                    {
                        m_nextTargets.Add(nearbyTarget);
                    }
                }
                break;

            case AbilityRecord.AbilityTriggerTarget.CurrentPlusNearby:
                if (prevTargets.Count > 0)
                {
                    // Replaces the list instance, so holders of the old reference no longer see
                    // updates.
                    m_nextTargets = new List<CombatFighter>(prevTargets);
                    CombatFighter nearbyTarget = GetRandomNearby(prevTargets);
                    if (nearbyTarget != null)
                    {
                        m_nextTargets.Add(nearbyTarget);
                    }
                }
                break;

            case AbilityRecord.AbilityTriggerTarget.Source:
                m_nextTargets.Add(this);
                break;

            case AbilityRecord.AbilityTriggerTarget.SourceAllies:
                foreach (CombatFighter ally in team.fighters)
                {
                    if (ally.IsStillFighting())
                    {
                        m_nextTargets.Add(ally);
                    }
                }
                break;

            case AbilityRecord.AbilityTriggerTarget.SourceAlliesNotSelf:
                foreach (CombatFighter ally in team.fighters)
                {
                    if (ally.IsAlive() && ally != this)
                    {
                        m_nextTargets.Add(ally);
                    }
                }
                break;

            case AbilityRecord.AbilityTriggerTarget.SourceLowestHealthAlly:
                m_nextTargets.Add(team.GetLowestHealthLivingFighter());
                break;

            case AbilityRecord.AbilityTriggerTarget.SourceLowestPercentHealthAlly:
                m_nextTargets.Add(team.GetLowestPercentHealthLivingFighter());
                break;

            case AbilityRecord.AbilityTriggerTarget.RandomAlly:
                m_nextTargets.Add(team.GetRandomLivingFighter(null));
                break;

            case AbilityRecord.AbilityTriggerTarget.RandomAllyNotSelf:
                m_nextTargets.Add(team.GetRandomLivingFighter(this));
                break;

            case AbilityRecord.AbilityTriggerTarget.RandomEnemy:
                m_nextTargets.Add(BehaviourSingleton<BattleManager>.Instance.GetOpposingTeam(team.faction).GetRandomLivingFighter(null));
                break;

            case AbilityRecord.AbilityTriggerTarget.RandomEnemyIncludingDead:
                m_nextTargets.Add(BehaviourSingleton<BattleManager>.Instance.GetOpposingTeam(team.faction).GetRandomFighter());
                break;

            case AbilityRecord.AbilityTriggerTarget.RandomNotSelf:
                m_nextTargets.Add(BehaviourSingleton<BattleManager>.Instance.GetRandomLivingFighter(this));
                break;

            case AbilityRecord.AbilityTriggerTarget.Random:
                m_nextTargets.Add(BehaviourSingleton<BattleManager>.Instance.GetRandomLivingFighter(null));
                break;

            case AbilityRecord.AbilityTriggerTarget.All:
                foreach (CombatFighter fighter in BehaviourSingleton<BattleManager>.Instance.GetFighters())
                {
                    if (fighter.IsStillFighting())
                    {
                        m_nextTargets.Add(fighter);
                    }
                }
                break;

            case AbilityRecord.AbilityTriggerTarget.AllNotSelf:
                foreach (CombatFighter fighter in BehaviourSingleton<BattleManager>.Instance.GetFighters())
                {
                    if (fighter.IsAlive() && fighter != this)
                    {
                        m_nextTargets.Add(fighter);
                    }
                }
                break;
        }

        m_nextTargets.RemoveAll(x => x == null);
    }

    /// <summary>
    /// Returns the old list instance so the caller can install it again later.
    /// </summary>
    public List<CombatFighter> SwapNextTargets(List<CombatFighter> newNextTargets)
    {
        List<CombatFighter> currentNextTargets = nextTargets;
        nextTargets = newNextTargets;
        return currentNextTargets;
    }

    public void SetNextTarget(CombatFighter f)
    {
        m_nextTargets.Clear();
        if (f != null)
        {
            m_nextTargets.Add(f);
        }
    }

    public void SetRandomEnemyNextTarget()
    {
        m_nextTargets.Clear();
        m_nextTargets.Add(BehaviourSingleton<BattleManager>.Instance.GetOpposingTeam(m_team.faction).GetRandomLivingFighter(null));
    }

    public void SetAllEnemiesNextTargets()
    {
        m_nextTargets.Clear();

        foreach (CombatFighter fighter in BehaviourSingleton<BattleManager>.Instance.GetOpposingTeam(m_team.faction).fighters)
        {
            if (fighter.IsStillFighting())
            {
                m_nextTargets.Add(fighter);
            }
        }
    }

    public void RemoveFromNextTargets(CombatFighter target)
    {
        m_nextTargets.Remove(target);
    }

    /// <summary>
    /// Returns the damage after mitigation even when no health was taken, such as for a fighter
    /// that is out of the fight or in debug god mode. The phase check and the heroFighterInfo event
    /// run in every case.
    /// </summary>
    public float GotHit(CombatFighter source, float damage, ImpactType impact, bool isFromAbility, bool isCrit, bool isPiercing, DamageType damageType, CombatCalloutRecord combatCalloutRecord = null)
    {
        // Attacker level adjusts damage before any split or mitigation.
        if (source != null)
        {
            float levelMultiplier = DamageAdjustmentForLevelDifference.Instance.GetDamageMultiplier(source.stats.level, stats.level);
            damage *= levelMultiplier;
        }

        if (stats.splitDamageWithAllies == true)
        {
            // Each living ally other than this fighter also takes a share, rounded up: 100 damage
            // split with 3 allies is 25 each, and with 2 allies it is 34 each. Each ally's share
            // passes through that ally's own GotHit.
            List<CombatFighter> allFighters = team.fighters.Where( x => ( x.IsAlive()==true ) && (x != this) ).ToList();
            int splitNum = allFighters.Count + 1;
            damage = Mathf.Ceil(damage / splitNum);

            foreach (CombatFighter otherFighter in allFighters)
            {
                otherFighter.GotHit(source, damage, impact, isFromAbility, isCrit, isPiercing, damageType, combatCalloutRecord);
            }
        }

        float healthBeforeMitigation = stats.health;
        float beforeMitigation = damage;
        // An unknown source is treated as level 1 for mitigation.
        int attackerLevel = source != null && source.stats != null ? source.stats.level : 1;

        damage = stats.MitigateDamage(attackerLevel, damage, isPiercing, damageType);
        if (GlobalVars.Instance.combatLog)
        {
            Debug.LogFormat("{0}: was {1} by {2} for {3:0.0} (was {4:0.0}) {5} {6}damage", stats.record.id, isCrit ? "CRIT" : "hit", source != null ? source.record.id:"Unknown", damage, beforeMitigation, damageType.ToString(), isPiercing ? "piercing " : string.Empty);
        }

        CombatFighter performingFighter = BattleManager.Instance.GetPerformingFighter();
        // Tracking applies only while the fighter BattleManager reports as performing is on the
        // other team and casting an attack. On the first hit of that attack, health and the damage
        // sum are recorded. MagicDefends and Defends procs fire once each per attack, with the
        // attacker exposed to the buffs only during the proc.
        if (performingFighter != null && performingFighter.team != team && performingFighter.casting != null && performingFighter.casting.record.IsAttack())
        {
            if (!wasMagicDamagedByEnemyThisAttack && !wasDamagedByEnemyThisAttack)
            {
                healthBeforeDamage = healthBeforeMitigation;
                damageThisAttack = 0;
            }

            if (damageType == DamageType.Magic && !wasMagicDamagedByEnemyThisAttack)
            {
                wasMagicDamagedByEnemyThisAttack = true;

                for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
                {
                    CombatBuffInstance buffInstance = stats.attachedBuffs[buffIdx];
                    buffInstance.attacker = performingFighter;
                    buffInstance.Proc(CombatBuffRecord.ProcOrDurationType.MagicDefends);
                    buffInstance.attacker = null;
                }
            }

            if (!wasDamagedByEnemyThisAttack)
            {
                wasDamagedByEnemyThisAttack = true;

                for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
                {
                    CombatBuffInstance buffInstance = stats.attachedBuffs[buffIdx];
                    buffInstance.attacker = performingFighter;
                    buffInstance.Proc(CombatBuffRecord.ProcOrDurationType.Defends);
                    buffInstance.attacker = null;
                }
            }

            if (wasDamagedByEnemyThisAttack || wasMagicDamagedByEnemyThisAttack)
            {
                damageThisAttack += damage;
            }
        }

        if (IsStillFighting())
        {
            bool shieldBroken = false;
            float oldShield = stats.damageShield;

            // Debug god mode protects heroes or enemies depending on the debug toggles.
            bool debugGodMode = false;
            if (GlobalVars.Instance.debugGodModeHeroes && team.faction == Team.Faction.LEFT)
            {
                debugGodMode = true;
            }
            if ( GlobalVars.Instance.debugGodModeEnemies && team.faction == Team.Faction.RIGHT )
            {
                debugGodMode = true;
            }

            if(!debugGodMode)
            {
                stats.TakeDamage(damage);
            }

            float newShield = stats.damageShield;
            if (record.IsHero())
            {
                GameState.Instance.IncreaseGameplayStat("damageTaken", (int)damage);
                GameState.Instance.SetMaxGameplayStat("damageTakenHighest", (int)damage);
            }
            else
            {
                GameState.Instance.IncreaseGameplayStat("damageDealt", (int)damage);
                GameState.Instance.SetMaxGameplayStat("damageDealtHighest", (int)damage);
            }

            // A kill is credited only on the hit that takes health from nonzero to exactly 0.
            if (stats.health == 0.0f && healthBeforeMitigation != 0.0f)
            {
                killedBy = source;
                if (killedBy != null && killedBy.record.IsHero())
                {
                    GameState.Instance.IncreaseGameplayStat("killingBlow", killedBy.record.id, 1);

                    if (DungeonMaster.Instance.isInMajorDungeon)
                    {
                        string dungeonName = DungeonMaster.Instance.currentDungeon.dungeonId;
                        GameState.Instance.IncreaseGameplayStat("killingBlow", dungeonName, killedBy.record.id, 1);
                    }
                }
            }

            // No hit reaction starts once death is due. Otherwise the reaction holds death back
            // for 0.25 s through m_playingImpact.
            if (!TimeToDie())
            {
                if (impact == ImpactType.Light)
                {
                    m_animator.SetInteger("Variant", UnityEngine.Random.Range(0, 2));
                    m_animator.SetTrigger("Impact");
                    m_playingImpact = true;
                    impactTimer = 0.25f;
                }
                else if (impact == ImpactType.Heavy)
                {
                    m_animator.SetInteger("Variant", UnityEngine.Random.Range(0, 2));
                    m_animator.SetTrigger("ImpactHeavy");
                    m_playingImpact = true;
                    impactTimer = 0.25f;
                }

                foreach (AudioClip clip in m_impactSounds)
                {
                    GetComponent<AudioSource>().PlayOneShot(clip, 1);
                }
            }
            if (combatCalloutRecord != null)
            {
                flyingTextManager.SpawnText(combatCalloutRecord, (int)damage, isCrit);
            }
            else if(isCrit)
            {
                flyingTextManager.SpawnText("damage-crit-callout", (int)damage, isCrit);
            }
            else
            {
                flyingTextManager.SpawnText("damage-callout", (int)damage, isCrit);
            }

            if (oldShield != newShield && damageShieldAbsorbEffect != null)
            {
                CombatEffectRecord.PlayCombatEffect(this, damageShieldAbsorbEffect, null);
            }

            // The shield counts as broken only when it goes from positive to exactly zero.
            shieldBroken = oldShield > 0 && newShield == 0;
            for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
            {
                CombatBuffInstance buffInstance = stats.attachedBuffs[buffIdx];
                buffInstance.damageSource = source;
                buffInstance.ProcAndTick(CombatBuffRecord.ProcOrDurationType.GotHits);
                if (isFromAbility)
                {
                    buffInstance.ProcAndTick(CombatBuffRecord.ProcOrDurationType.AbilityGotHits);
                }
                if (isCrit)
                {
                    buffInstance.ProcAndTick(CombatBuffRecord.ProcOrDurationType.GotCrits);
                }
                if (shieldBroken)
                {
                    buffInstance.ProcAndTick(CombatBuffRecord.ProcOrDurationType.DamageShieldRemoved);
                }
                buffInstance.damageSource = null;
            }

            if (casting != null)
            {
                stats.damageTakenWhileCasting = stats.damageTakenWhileCasting + damage;
            }

            if (TimeToDie())
            {
                OnDeath();

                // The slow-motion pause and sound play only when a non-hero is killed during an
                // enemy attack and the pause time is positive.
                if(wasDamagedByEnemyThisAttack == true && record.IsHero() == false && GlobalVars.Instance.killPauseTime > 0.0f)
                {
                    AkSoundEngine.PostEvent("killing_blow", this.gameObject); 

                    Slomo.Instance.PauseForSeconds(GlobalVars.Instance.killPauseTime);
                }
            }
        }

        EvaluateHealthPhaseTransitions();

        GenericContainer g = new GenericContainer();
        g.Set("id", record.id);
        g.Set("damageTaken", damage);
        g.Set("source", source);
        SimpleEventSystem.Instance.NotifyEvent("heroFighterInfo", g);

        return damage;
    }

    /// <summary>
    /// isFromCastedAbility is true when nothing is being cast or the ability costs no limit. The
    /// damage is also added to the target's per-fight damage taken.
    /// </summary>
    public void OnDamageDealt(CombatFighter target, float amount, bool isCrit, bool isKill, bool isFromBuff = false)
    {
        bool isFromCastedAbility = casting == null || casting.record.limitCost == 0.0f;
        stats.OnDamageDealt(target, amount, casting != null, isCrit, isKill, isFromBuff, isFromCastedAbility);

        if (isCrit)
        {
            AkSoundEngine.PostEvent("critical", this.gameObject);
        }

        if (m_animator.HasParameter("NumCrits"))
        {
            m_animator.SetInteger("NumCrits", stats.critsPerformedWhileCasting);
        }

        target.stats.damageTakenDuringFight += amount;

        GenericContainer g = new GenericContainer();
        g.Set("id", record.id);
        g.Set("damageDealt", amount);
        g.Set("target", target);
        SimpleEventSystem.Instance.NotifyEvent("heroFighterInfo", g);
    }

    public void OnEvade()
    {
        for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
        {
            CombatBuffInstance buffInstance = stats.attachedBuffs[buffIdx];
            buffInstance.ProcAndTick(CombatBuffRecord.ProcOrDurationType.Evades);
        }
    }

    /// <summary>
    /// Ignored once the fighter is out of the fight. The amount is rounded before it is added, and
    /// the rounded value is shown and reported.
    /// </summary>
    public void GotHealed(float amount, bool isCrit)
    {
        if (IsStillFighting())
        {
            amount = FighterStats.RoundHealth(amount);
            stats.health = stats.health + amount;
            if (isCrit)
            {
                flyingTextManager.SpawnText("heal-crit-callout", (int)amount, isCrit);
            }
            else
            {
                flyingTextManager.SpawnText("heal-callout", (int)amount);
            }

            GenericContainer g = new GenericContainer();
            g.Set("id", record.id);
            g.Set("healed", amount);
            SimpleEventSystem.Instance.NotifyEvent("heroFighterInfo", g);
        }
    }

    /// <summary>
    /// Rounded before it is added. Heroes also add the amount to the redManaGenerated gameplay
    /// stat.
    /// </summary>
    public void AddRedMana(float amount, CombatCalloutRecord combatCalloutRecord)
    {
        if (IsStillFighting())
        {
            amount = FighterStats.RoundHealth(amount);
            if (record.IsHero())
            {
                GameState.Instance.IncreaseGameplayStat("redManaGenerated", (int)amount);
            }
            stats.redMana = stats.redMana + amount;
            
            if(combatCalloutRecord != null)
            {
                flyingTextManager.SpawnText(combatCalloutRecord, (int)amount);
            }
            else
            {
                flyingTextManager.SpawnText("add-overcharge-callout", (int)amount);
            }

            GenericContainer g = new GenericContainer();
            g.Set("id", record.id);
            g.Set("redManaGenerated", amount);
            SimpleEventSystem.Instance.NotifyEvent("heroFighterInfo", g);
        }
    }

    public void AddBlueMana(float amount, CombatCalloutRecord combatCalloutRecord)
    {
        if (IsStillFighting())
        {
            amount = FighterStats.RoundHealth(amount);
            stats.blueMana = stats.blueMana + amount;
            if (combatCalloutRecord != null)
            {
                flyingTextManager.SpawnText(combatCalloutRecord, (int)amount);
            }
            else
            {
                flyingTextManager.SpawnText("add-mana-callout", (int)amount);
            }
        }
    }

    /// <summary>
    /// Any queued fighter returns its frame number and every other fighter returns Int32.MaxValue,
    /// so an ascending comparison puts queued fighters first, earliest queued first.
    /// </summary>
    public int GetEnqueuedFrameNumber()
    {
        if (m_state == State.QUEUED)
        {
            return m_enqueuedFrameNumber;
        }
        return System.Int32.MaxValue;
    }

    public bool IsPlayerControlled()
    {
        return team != null && team.control == Team.Control.LOCAL_PLAYER;
    }

    /// <summary>
    /// Death is held back while it is already dead, still reacting to a hit, or still performing.
    /// Under a custom camera it happens only if the ability being performed allows it; otherwise
    /// the next DoUpdate checks again.
    /// </summary>
    private bool TimeToDie()
    {
        if (m_state != State.DEAD && stats.health <= 0.0f && ( IsPlayingImpact() == false ) && ( IsPerformingAction() == false ) )
        {
            if (CombatCamera.Instance.isCustomCamera)
            {
                CombatFighter performing = BehaviourSingleton<BattleManager>.Instance.GetPerformingFighter();
                if (performing != null && performing.casting != null && performing.casting.record.AllowsDeathDuringCustomCamera())
                {
                    return true;
                }
                return false;
            } 
            return true;
        }
        return false;
    }

    /// <summary>
    /// A death animation variant from any attached buff overrides the record's, and the last such
    /// buff wins. Buffs on this fighter get OnTargetDeath, and buffs it cast get OnSourceDeath,
    /// before the state becomes DEAD. The combatFighterDied event reaches this fighter's own
    /// listener too, which ignores it.
    /// </summary>
    protected override void OnDeath()
    {
        int deathAnimVariant = record.deathAnimVariant;
        foreach (CombatBuffInstance buff in stats.attachedBuffs)
        {
            if (buff.record.deathAnimVariant > 0)
                deathAnimVariant = buff.record.deathAnimVariant;
            buff.OnTargetDeath();
        }
        foreach (CombatBuffInstance buff in stats.castBuffs)
        {
            buff.OnSourceDeath();
        }

        base.OnDeath();
        m_state = State.DEAD;
        casting = null;

        if (m_animator.HasParameter("DeathVariant"))
        {
            m_animator.SetInteger("DeathVariant", deathAnimVariant);
        }
        m_animator.SetTrigger("Die");

        GenericContainer g = new GenericContainer();
        g.Set("fighter", this);
        g.Set("startingHealth", healthBeforeDamage);
        g.Set("damageTakenThisAttack", damageThisAttack);
        SimpleEventSystem.Instance.NotifyEvent("combatFighterDied", g);
    }

    /// <summary>
    /// Stats are recalculated and recovery zeroed before buffs run their ready step. Per-cast
    /// counters and per-attack flags start fresh. Phase checks, the onFighterReady event and
    /// onReady come last.
    /// </summary>
    protected override void OnReady()
    {
        base.OnReady();

        // recalculate all stats
        stats.Calculate();
        killedBy = null;

        m_recoveryTimeTotal = 0;
        m_recoveryTimeLeft = 0;
        m_animator.SetTrigger("ActionPending");

        wasDamagedByEnemyThisAttack = wasMagicDamagedByEnemyThisAttack = false;
        damageThisAttack = 0.0f;

        stats.damageDealtWhileCasting = 0;
        stats.enemyHealthChangePctHigh = 0.0f;
        stats.enemyHealthChangePctLow = 0.0f;
        stats.critsPerformedWhileCasting = 0;
        stats.killsPerformedWhileCasting = 0;
        if (m_animator.HasParameter("NumCrits"))
        {
            m_animator.SetInteger("NumCrits", stats.critsPerformedWhileCasting);
        }

        // buff proc after recalculation in case duration(ex. Revive) ticks at this time
        for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
        {
            stats.attachedBuffs[buffIdx].ProcessReady();
        }

        EvaluateHealthPhaseTransitions();

        GenericContainer g = new GenericContainer();
        g.Set("fighter", this);
        SimpleEventSystem.Instance.NotifyEvent("onFighterReady", g);

        onReady.Invoke();
    }

    public bool IsPlayingIntro()
    {
        return (state == State.INTRO);
    }

    public bool IsPlayingRevive()
    {
        return (state == State.REVIVING);
    }

    public bool IsPlayingImpact()
    {
        return m_playingImpact == true;
    }

    public bool IsReadyToPerform()
    {
        return (state == State.QUEUED);
    }

    public bool IsReadyToAutoRes()
    {
        return (state == State.DEAD && autoResHealthPercent > 0.0f);
    }

    /// <summary>
    /// True while performing even at zero health, so the action completes before TimeToDie lets the
    /// fighter die.
    /// </summary>
    public override bool IsAlive()
    {
        return (stats.IsAlive() || IsPerformingAction());
    }

    public override bool IsReady()
    {
        return (IsIdle() && m_recoveryTimeLeft == 0);
    }

    /// <summary>
    /// Returns the time left on a cast, 0 while queued or performing, and the recovery time left
    /// otherwise.
    /// </summary>
    public float TimeUntilCastsOrRecovers()
    {
        if (m_state == State.CASTING)
        {
            return m_castTimeRemaining;
        }
        else if (IsPerformingAction() || m_state == State.QUEUED)
        {
            return 0.0f;
        }
        return m_recoveryTimeLeft;
    }

    public bool IsIdle()
    {
        return (state == State.IDLE);
    }

    public bool IsPerformingAction()
    {
        return (state == State.PERFORMING);
    }

    /// <summary>
    /// FLED always counts as out of the fight. DEAD counts as still fighting only while auto-res is
    /// pending.
    /// </summary>
    public bool IsStillFighting()
    {
        return (state != State.FLED && (state != State.DEAD || autoResHealthPercent > 0.0f));
    }

    public bool HasFled()
    {
        return (state == State.FLED);
    }

    public void DoDeathFade()
    {
        if (m_animator.IsValid() && m_animator.HasParameter("ClearBodies"))
        {
            m_animator.SetTrigger("ClearBodies");
        }
    }

    public void CallCombatBuffAnimTrigger()
    {
        for (int buffIdx = 0; buffIdx < stats.attachedBuffs.Count; buffIdx++)
        {
            stats.attachedBuffs[buffIdx].ProcAndTick(CombatBuffRecord.ProcOrDurationType.AnimTrigger);
        }
    }

    /// <summary>
    /// Draws the id, state, cast and phase next to the fighter while the debug setting is on.
    /// </summary>
    private void OnGUI()
    {
        if (GlobalVars.Instance.combatFighterDebug)
        {
            string debugText = String.Format("{0}\nstate: {1}\ncasting: {2}\nphase: {3}", record.id, state, casting == null ? "none" : casting.record.id, phase == null ? "none" : phase.id);
            gameObject.RenderGUIDebugTextBox(debugText);
        }
    }
}
