/*
 * Drives the party leader during dungeon exploration. Each frame, Update ticks every fighter's
 * stats and several countdowns (stun, freeze, invulnerability, speed change, combo range, stealth
 * charges). It also turns Rewired stick or click-hold input into a camera-relative direction and
 * eased speed, then moves the CharacterController with gravity and optional wall validation.
 * SetFighter swaps the instantiated visual prefab for the active FighterStats. Interaction runs
 * UpdateNearestInteractable, then AttemptInteract, Interact and AttemptStopInteract, sharing
 * currentInteractable and interactTimer. Skills, flasks and stealth go through SkillCastSequence,
 * while the damage and heal methods act on DungeonManager's fighter list and set isDead once every
 * fighter is at zero health.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BC;
using BCDungeon;
using Rewired;
using UnityEngine;

/// <summary>
/// Registered as the BehaviourSingleton instance in Awake and deregistered in OnDestroy, so other
/// code reaches the player through BehaviourSingleton&lt;DungeonPlayer&gt;.Instance.
/// </summary>
public class DungeonPlayer : BehaviourSingleton<DungeonPlayer>, ICombatBuffObject
{
    /// <summary>
    /// Root transform cached in Awake; it carries position, while yaw is applied to visualTransform
    /// instead.
    /// </summary>
    public Transform cachedTransform { get; private set; }

    public Transform visualTransform { get; private set; }

    public GameObject prefab;

    public GameObject switchCharactersEffect;

    /// <summary>
    /// World-space travel direction, eased toward the desired direction each frame; its y stays 0
    /// because it is built from camera axes with y removed.
    /// </summary>
    public Vector3 moveDir { get; private set; }

    /// <summary>
    /// Multiplier on the target speed each frame. It is overwritten by UseStealthSettings and reset
    /// to 1 by ResetStealthSettings or by an expiring SetSpeedScaling duration.
    /// </summary>
    public float moveSpeedScaling { get; set; }

    /// <summary>
    /// Current speed, eased toward the target at separate acceleration and deceleration rates and
    /// fed to the animator's "MoveSpeed".
    /// </summary>
    public float moveSpeed { get; private set; }

    /// <summary>
    /// Per-second motion handed in by OnVisualAnimationMotion; Update adds it times deltaTime to
    /// every move, keeping the last value until a new one arrives.
    /// </summary>
    private Vector3 mAnimationMovement;

    private float mHeading;

    /// <summary>
    /// Written through the frozen setter and forced true every frame once isDead is set.
    /// </summary>
    private bool mFrozen;

    /// <summary>
    /// Seconds of invulnerability left; Update subtracts deltaTime through AddInvulnerabilityTime,
    /// which keeps it from going negative.
    /// </summary>
    private float mInvulnerableTime;

    public bool isInvulnerable
    {
        get
        {
            return this.mInvulnerableTime > 0f;
        }
    }

    public FighterStats currFighterStats { get; set; }

    public GameObject visual { get; private set; }

    /// <summary>
    /// Stealth component found among the visual's children; its hidden flag follows
    /// UseStealthSettings and ResetStealthSettings.
    /// </summary>
    private BC.AI.Stealth visualStealth { get; set; }

    public Animator visualAnimator { get; private set; }

    public DungeonCharacterTriggers visualTriggers { get; private set; }

    public FlyingTextManager flyingTextManager { get; private set; }

    /// <summary>
    /// The visual object whose renderer materials sit in m_materialCache; LoadPrevMaterials
    /// restores only while visual is still this same object.
    /// </summary>
    private GameObject m_visualCached { get; set; }

    private Rewired.Player playerInput { get; set; }

    private DungeonFighterMaterialManager materialManager { get; set; }

    public CharacterController charController { get; private set; }

    /// <summary>
    /// Animator on the "Dun_Interact_Alert" child, reparented in Start and positioned each time
    /// UpdateInteractAlert runs.
    /// </summary>
    private Animator mInteractAlert;

    /// <summary>
    /// Candidate shown with an outline and the alert; AttemptInteract copies it into
    /// currentInteractable.
    /// </summary>
    private IInteractable m_nearestInteractable;

    /// <summary>
    /// Interaction in progress; set by AttemptInteract and cleared only when StopInteract on it
    /// returns true.
    /// </summary>
    private IInteractable currentInteractable { get; set; }

    private DungeonFighter currentInteractFighter { get; set; }

    private SkillInstance currentInteractSkill { get; set; }

    /// <summary>
    /// Non-null while stealthed; its skillChargesLeft drains one per second in Update instead of
    /// being spent at cast time.
    /// </summary>
    private SkillInstance stealthSkill { get; set; }

    private SkillRecord currentSkill { get; set; }

    /// <summary>
    /// Animator parameter named "Start" plus the skill's animTrigger; isPerforming stays true until
    /// the animator reports it false.
    /// </summary>
    private string performingTrigger { get; set; }

    private int currentSkillSourceLevel { get; set; }

    /// <summary>
    /// Layer mask for "VisualObstacles", used to check line of sight to interactables.
    /// </summary>
    private LayerMask interactableBlockerMask { get; set; }

    private float stunDurationSeconds { get; set; }

    /// <summary>
    /// Set to 0.1 seconds by AttemptInteract; while positive, stick input is ignored and
    /// AttemptStopInteract is not attempted.
    /// </summary>
    private float interactTimer { get; set; }

    private float speedChangeDurationTimeSeconds { get; set; }

    /// <summary>
    /// Temporary combo range from SetComboEncounterRange; zeroed when its duration runs out.
    /// </summary>
    private float tempComboRange { get; set; }

    private float tempComboRangeDurationSeconds { get; set; }

    /// <summary>
    /// Set to 0.25 seconds on a hit; when it expires, the "Impact" trigger is reset so an
    /// unconsumed trigger does not fire late.
    /// </summary>
    private float impactTimer { get; set; }

    /// <summary>
    /// Accumulates frame time so whole seconds can be turned into spent stealth charges.
    /// </summary>
    private float stealthTimerSeconds { get; set; }

    private float frozenTimerSeconds { get; set; }

    public bool isDead { get; private set; }

    public bool isInCombat { get; private set; }

    public bool isInteracting { get; private set; }

    public bool isPerforming { get; private set; }

    public bool isTransitioning { get; set; }

    public bool isStealthed
    {
        get
        {
            return this.stealthSkill != null;
        }
    }

    public bool isBusy
    {
        get
        {
            // Gates AttemptInteract, UseFlask and both SkillCastSequence overloads.
            return this.isInCombat || this.isInteracting || this.isPerforming || this.isTransitioning;
        }
    }

    public float heading
    {
        get
        {
            return this.mHeading;
        }
        set
        {
            this.mHeading = value;
        }
    }

    /// <summary>
    /// PositiveInfinity means no pending heading; while frozen, Update applies a set value once and
    /// then puts the sentinel back.
    /// </summary>
    public float frozenHeading
    {
        get
        {
            return this.mFrozenHeading;
        }
        set
        {
            this.mFrozenHeading = value;
        }
    }

	/// <summary>
	/// Write-only; reads go through isFrozen, which also considers the visual's triggers.
	/// </summary>
	public bool frozen
    {
        set
        {
            this.mFrozen = value;
        }
    }

    public bool isFrozen
    {
        get
        {
            // True if frozen through this class or if the visual's DungeonCharacterTriggers
            // reports frozen; either one stops movement input and locks rotation.
            return this.mFrozen || this.visualTriggers != null && this.visualTriggers.frozen;
        }
    }

    /// <summary>
    /// Listener on the current stats' onEquipmentChanged. It reapplies the fighter's look to the
    /// visual and reinitializes the material manager so it tracks the updated renderers.
    /// </summary>
    private void OnFighterEquipmentChanged()
    {
        if (this.currFighterStats != null && this.visual != null)
        {
            this.currFighterStats.UpdateFighterVisual(this.visual);
            if (this.materialManager != null)
            {
                this.materialManager.Initialize(this.charController, this.visual);
            }
        }
    }

    /// <summary>
    /// Takes positive or negative seconds and floors the result at zero, e.g. 0.05 left minus a 0.1
    /// frame gives 0.
    /// </summary>
    public void AddInvulnerabilityTime(float time)
    {
        this.mInvulnerableTime += time;
        if (this.mInvulnerableTime < 0f)
        {
            this.mInvulnerableTime = 0f;
        }
    }

    /// <summary>
    /// Overrides the combo range for durationSeconds; Update counts the duration down and zeroes
    /// the range when it expires.
    /// </summary>
    public void SetComboEncounterRange(float range, float durationSeconds)
    {
        this.tempComboRange = range;
        this.tempComboRangeDurationSeconds = durationSeconds;
    }

    /// <summary>
    /// The range never drops below the global maximum: temp 0 with global 8 gives 8, and temp 12
    /// gives 12.
    /// </summary>
    public float GetComboEncounterRange()
    {
        return Mathf.Max(this.tempComboRange, Singleton<GlobalVars>.Instance.dungeonMaxComboEncounterDistance);
    }

    /// <summary>
    /// Replaces the displayed character with the given stats' dungeonPrefab, or leaves no visual
    /// when stats is null.
    /// </summary>
    public void SetFighter(FighterStats stats)
    {
        if (this.visual != null)
        {
            UnityEngine.Object.Destroy(this.visual);
            this.visual = null;
            this.visualTransform = null;
        }

        // Unity's Destroy is deferred until the end of the frame, so ResetStealthSettings can
        // still set parameters on the old visual's animator here.
        this.ResetStealthSettings();

        // Unhooks the previous stats first so their equipment changes no longer touch the new
        // visual.
        if (this.currFighterStats != null)
        {
            this.currFighterStats.onEquipmentChanged.RemoveListener(OnFighterEquipmentChanged);
        }
        this.currFighterStats = stats;
        if (this.currFighterStats != null)
        {
            this.currFighterStats.onEquipmentChanged.AddListener(OnFighterEquipmentChanged);
            // The new visual goes under the child named "visual" with worldPositionStays false, so
            // it keeps its local placement.
            GameObject visualParentObject = MyExtensionMethods.FindChildByName(base.gameObject, "visual");
            this.visual = UnityEngine.Object.Instantiate<GameObject>(this.currFighterStats.record.dungeonPrefab, Vector3.zero, Quaternion.identity);
            this.visualStealth = this.visual.GetComponentInChildren<BC.AI.Stealth>();
            this.visualTransform = this.visual.transform;
            this.visualTransform.SetParent(visualParentObject.transform, false);
            // Scale becomes uniform from the prefab's x scale times visualScale, e.g. prefab x 2
            // and visualScale 0.5 give 1 on every axis.
            float originalScaleX = this.visualTransform.localScale.x;
            // Renderers, including inactive ones, move to the player's layer; particle-system
            // renderers keep their own layer.
            foreach (Renderer renderer in this.visual.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer.GetComponent<ParticleSystem>() == null)
                {
                    renderer.gameObject.layer = base.gameObject.layer;
                }
            }
            this.visualTransform.localScale = new Vector3(this.visualScale * originalScaleX, this.visualScale * originalScaleX, this.visualScale * originalScaleX);
            this.visualTransform.localRotation = Quaternion.Euler(0f, this.heading, 0f);
            this.visualAnimator = this.visual.GetComponent<Animator>();
            this.visualTriggers = this.visual.GetComponent<DungeonCharacterTriggers>();
            if (this.materialManager != null)
            {
                this.materialManager.Initialize(this.charController, this.visual);
            }
            // Runs the equipment hook at once so the new visual shows the current gear; this
            // reinitializes the material manager a second time.
            this.OnFighterEquipmentChanged();
        }
    }

	public void SetMaterial(Material materialToSet)
	{
		if (this.materialManager != null)
		{
			this.materialManager.SetMaterial(materialToSet);
		}
	}

	public void ResetMaterials()
	{
		if (this.materialManager != null)
		{
			this.materialManager.ResetMaterials();
		}
	}

    /// <summary>
    /// A zero or negative duration unfreezes immediately; otherwise Update counts down and
    /// unfreezes at zero.
    /// </summary>
    private void SetFrozenForDuration(float timeSeconds)
    {
        this.frozen = (timeSeconds > 0f);
        this.frozenTimerSeconds = timeSeconds;
    }

    /// <summary>
    /// A duration of 0 starts no countdown, so the scaling stays until stealth or another call
    /// changes it.
    /// </summary>
    public void SetSpeedScaling(float speedScaling, float durationSeconds = 0f)
    {
        this.speedChangeDurationTimeSeconds = durationSeconds;
        this.moveSpeedScaling = speedScaling;
    }

    /// <summary>
    /// Sets the busy flags and caches the root transform and material manager. Input, controller,
    /// camera and event wiring follow in Start.
    /// </summary>
    private void Awake()
    {
        BehaviourSingleton<DungeonPlayer>.RegisterSingletonInstance(this);
        this.isInCombat = false;
        this.isInteracting = false;
        this.isPerforming = false;
        this.isTransitioning = false;
        this.cachedTransform = base.transform;
        this.moveSpeedScaling = 1f;
        this.materialManager = base.gameObject.GetComponent<DungeonFighterMaterialManager>();
    }

    private void Start()
    {
        string[] layerNames = new string[]
        {
            "VisualObstacles"
        };
        // Mask used by the raycast in FindNearestInteractable.
        this.interactableBlockerMask = LayerMask.GetMask(layerNames);
        // Rewired player chosen by GlobalVars.currentPlayerId; Update reads movement and debug
        // buttons from it.
        this.playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
        this.charController = base.GetComponent<CharacterController>();
        this.moveDir = Vector3.zero;
        this.flyingTextManager = base.GetComponentInChildren<FlyingTextManager>();
        GameObject interactAlertObject = MyExtensionMethods.FindChildByName(base.gameObject, "Dun_Interact_Alert");
        if (interactAlertObject != null)
        {
            // Moved up to the player's parent so the alert is placed independently of the player's
            // transform; it starts hidden.
            interactAlertObject.transform.SetParent(this.cachedTransform.parent);
            this.mInteractAlert = interactAlertObject.GetComponent<Animator>();
            interactAlertObject.SetActive(false);
        }
        // The camera is told to pick up this player's transform when one tagged MainCamera has a
        // DungeonCamera.
        GameObject mainCameraObject = GameObject.FindGameObjectWithTag("MainCamera");
        if (mainCameraObject != null)
        {
            DungeonCamera dungeonCamera = mainCameraObject.GetComponent<DungeonCamera>();
            if (dungeonCamera != null)
            {
                dungeonCamera.AcquirePlayerTransform();
            }
        }

        // These four listeners are removed with the same handlers in OnDestroy.
        Singleton<SimpleEventSystem>.Instance.RegisterEventListener("clearParty", OnCharacterVisualsCleared);
        Singleton<SimpleEventSystem>.Instance.RegisterEventListener("startCombat", OnCombatStarted);
        Singleton<SimpleEventSystem>.Instance.RegisterEventListener("endCombat", OnCombatEnded);
        Singleton<SimpleEventSystem>.Instance.RegisterEventListener("fighterRecievedBuff", OnFighterRecievedBuff);
    }

    private void OnDestroy()
    {
        // Clearing stealth restores GlobalVars.globalAggroRangeMultiplier, shared state that would
        // otherwise stay scaled after the player is gone.
        ResetStealthSettings();

        Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("clearParty", OnCharacterVisualsCleared);
        Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("startCombat", OnCombatStarted);
        Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("endCombat", OnCombatEnded);
        Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("fighterRecievedBuff", OnFighterRecievedBuff);
        
        BehaviourSingleton<DungeonPlayer>.DeregisterSingletonInstance(this);
    }

    /// <summary>
    /// On re-enable, a current hero at zero health is skipped by asking the combat UI for the next
    /// hero.
    /// </summary>
    private void OnEnable()
    {
        ResetStealthSettings();

        if (this.currFighterStats != null && this.currFighterStats.health <= 0f)
        {
            BehaviourSingleton<DungeonCombatUI>.Instance.SetNextHero();
        }
    }

    /// <summary>
    /// Destroys the visual only when the current fighter is no longer in the party.
    /// </summary>
    private void OnCharacterVisualsCleared(GenericContainer data)
    {
        if (this.currFighterStats != null && !this.currFighterStats.isInParty && this.visual != null)
        {
            UnityEngine.Object.Destroy(this.visual);
            this.visual = null;
            this.visualTransform = null;
        }
    }

    /// <summary>
    /// Starting combat sets isInCombat, which makes isBusy true, and cancels any interaction in
    /// progress.
    /// </summary>
    private void OnCombatStarted(GenericContainer data)
    {
        this.isInCombat = true;
        if (this.isInteracting && this.currentInteractable != null)
        {
            this.currentInteractable.CancelInteract();
        }
    }

    private void OnCombatEnded(GenericContainer data)
    {
        this.isInCombat = false;
    }

    /// <summary>
    /// Any buff landing on the current fighter while stealthed ends stealth; the buff itself only
    /// has to be present in the data.
    /// </summary>
    private void OnFighterRecievedBuff(GenericContainer data)
    {
        FighterStats fighterStats;
        CombatBuffInstance combatBuffInstance;
        if (this.stealthSkill != null && 
            data.Get("targetFighter", out fighterStats) && 
            data.Get("buff", out combatBuffInstance) &&
            this.currFighterStats == fighterStats)
        {
            ResetStealthSettings();
        }
    }

    /// <summary>
    /// Ignores non-positive durations. Update keeps the animator's "Stunned" bool true while time
    /// remains and counts it down to zero.
    /// </summary>
    public void Stun(float durationSeconds)
    {
        if (durationSeconds <= 0f)
        {
            return;
        }
        this.stunDurationSeconds = durationSeconds;
        if (this.visualAnimator.IsValid())
        {
            this.visualAnimator.SetTrigger("JustStunned");
        }
    }

    /// <summary>
    /// Writes the root position directly, without going through the CharacterController's Move.
    /// </summary>
    public void Teleport(Vector3 newPos)
    {
        this.cachedTransform.position = newPos;
    }

    /// <summary>
    /// Keeps or replaces the highlighted interactable for fighter f using skill, then refreshes the
    /// alert.
    /// </summary>
    public void UpdateNearestInteractable(DungeonFighter f, SkillInstance skill)
    {
        // The current candidate is dropped, with its outline switched off, if its visual is gone,
        // inactive or no longer accepts this fighter and skill.
        if (m_nearestInteractable != null)
        {
            if (m_nearestInteractable.visual == null ||
                !m_nearestInteractable.visual.activeInHierarchy ||
                !m_nearestInteractable.CanAttemptInteract(f, skill))
            {
                deactivateOutline(m_nearestInteractable);
                m_nearestInteractable = null;
            }
        }

        // A kept candidate stays selected without a new search while the player is slower than the
        // minimum move speed, e.g. speed 0.4 below a minimum of 1 returns here and skips the alert
        // update too.
        if (m_nearestInteractable != null)
        {
            if (moveSpeed < Singleton<GlobalVars>.Instance.dungeonPlayerMoveSpeedMin)
            {
                return;
            }
        }
        IInteractable nearestInteractable = FindNearestInteractable(f, skill);

        // The outline moves only when the winner changes; the new winner is outlined in
        // UpdateInteractAlert.
        if (m_nearestInteractable != nearestInteractable)
        {
            deactivateOutline(m_nearestInteractable);
            m_nearestInteractable = nearestInteractable;
        }
        UpdateInteractAlert(f, skill);
    }

    /// <summary>
    /// Switches off the outline on an interactable's visual, doing nothing when it or its visual is
    /// null.
    /// </summary>
    private void deactivateOutline(IInteractable interactable)
    {
        if (interactable != null &&
            interactable.visual != null)
        {
            GameObject go = interactable.visual;
            var outlinePost = go.GetComponentInChildren<AirshipRenderMaterialsManager>();
            if (outlinePost != null)
            {
                outlinePost.SetOutlinePost(false);
            }
        }
    }

    /// <summary>
    /// Needs a main camera. With a candidate, it outlines it and places the alert at its
    /// "InteractNode" child, or 3 units above its root, rotated to match the camera. The alert is
    /// shown unless UI is hidden, and "InRange" tells whether a candidate exists.
    /// </summary>
    public void UpdateInteractAlert(DungeonFighter f, SkillInstance skill)
    {
        if (Camera.main == null)
        {
            return;
        }
        if (this.mInteractAlert != null)
        {
            if (m_nearestInteractable != null)
            {
                // The outline component is added on first use, so any interactable can be
                // highlighted.
                GameObject go = m_nearestInteractable.visual;

                var outlinePost = go.GetComponentInChildren<AirshipRenderMaterialsManager>();
                if (outlinePost == null)
                {
                    outlinePost = go.AddComponent<AirshipRenderMaterialsManager>();
                }
                outlinePost.SetOutlinePost(true);

                GameObject interactNode = MyExtensionMethods.FindChildByName(go, "InteractNode");
                Transform tf = this.mInteractAlert.transform;
                if (interactNode != null)
                {
                    Vector3 pos = interactNode.transform.position;
                    tf.position = pos;
                }
                else
                {
                    Vector3 pos = go.transform.position;
                    pos.y += 3f;
                    tf.position = pos;
                }
                tf.rotation = Camera.main.transform.rotation;
            }
            this.mInteractAlert.gameObject.SetActive(!Singleton<GlobalVars>.Instance.hideUI);
            this.mInteractAlert.SetBool("InRange", this.m_nearestInteractable != null);
        }
    }

    /// <summary>
    /// Interaction needs a loaded dungeon, a current room with an interactables list, and no
    /// combat.
    /// </summary>
    public bool CanInteract()
    {
        return DungeonMaster.Instance.currentDungeon != null 
            && DungeonMaster.Instance.currentDungeon.currentRoom != null 
            && DungeonMaster.Instance.currentDungeon.currentRoom.roomInteractables != null 
            && !this.isInCombat;
    }

    /// <summary>
    /// Picks the usable interactable with the highest alignment score, not the nearest one. With
    /// interactDistance 3, the probe point sits 1.5 ahead of the player and candidates must lie
    /// within 4.5 of it, since 4.5 squared is 20.25.
    /// </summary>
    private IInteractable FindNearestInteractable(DungeonFighter f, SkillInstance skill)
    {
        Vector3 facingDir = this.visualTransform.forward.normalized;
        float bestAlignmentDot = -1f;
        IInteractable result = null;
        float halfInteractDistance = this.interactDistance * 0.5f;
        float maxSqrDistance = (this.interactDistance + halfInteractDistance) * (this.interactDistance + halfInteractDistance);
        Vector3 probePosition = this.cachedTransform.position + facingDir * halfInteractDistance;
        
        if (this.CanInteract())
        {
            foreach (IInteractable interactable in DungeonMaster.Instance.currentDungeon.currentRoom.roomInteractables)
            {
                if (!(interactable == null))
                {
                    MonoBehaviour interactableBehaviour = interactable as MonoBehaviour;

                    if (interactableBehaviour == null)
                    {
                        continue;
                    }

                    GameObject interactableObject = interactableBehaviour.gameObject;
                    if (!(interactableObject == null) && interactableObject.activeInHierarchy)
                    {
                        if (interactable.CanAttemptInteract(f, skill))
                        {
                            Transform interactableTransform = interactableObject.transform;
                            Vector3 offsetFromInteractable = probePosition - interactableTransform.position;
                            float sqrMagnitude = offsetFromInteractable.sqrMagnitude;
                            // The score is the dot product of facing with the direction from the
                            // interactable to the probe. Facing +z with the probe at z 1.5, an
                            // object at z 0.5 scores 1, and one at z 3 scores -1.
                            float alignmentDot = Vector3.Dot(offsetFromInteractable.normalized, facingDir);
                            // Besides range and the best score so far, the score must beat
                            // GlobalVars.dungeonPlayerInteractTolerance.
                            if (sqrMagnitude < maxSqrDistance && alignmentDot > Singleton<GlobalVars>.Instance.dungeonPlayerInteractTolerance && alignmentDot > bestAlignmentDot)
                            {
                                // The ray starts half a distance behind the player at 40% of the
                                // controller height and runs along facing for the
                                // origin-to-candidate length. A VisualObstacles hit on another
                                // object blocks the candidate.
                                Vector3 origin = this.cachedTransform.position + -facingDir * halfInteractDistance + this.cachedTransform.up * this.charController.height * 0.4f;
                                float maxDistance = (origin - interactableTransform.position).magnitude;
                                RaycastHit raycastHit;
                                bool isBlocked = Physics.Raycast(origin, facingDir, out raycastHit, maxDistance, this.interactableBlockerMask) && raycastHit.collider.gameObject != interactableObject;
                                
                                // A hit does not block if the candidate is among the
                                // IInteractables on the hit object's children or parents, so a
                                // candidate's own colliders never hide it.
                                if (isBlocked)
                                {
                                    GameObject otherInteractableObj = raycastHit.collider.gameObject;
                                    IInteractable [] otherInteractable = otherInteractableObj.GetComponentsInChildren<IInteractable>();
                                    foreach (IInteractable otherInterac in otherInteractable)
                                    {
                                        if (((MonoBehaviour)otherInterac).gameObject == interactableObject)
                                        {
                                            isBlocked = false;
                                            break;
                                        }
                                    }

                                    if (isBlocked)
                                    {
                                        IInteractable[] parentInteractables = otherInteractableObj.GetComponentsInParent<IInteractable>();
                                        foreach (IInteractable otherInterac in parentInteractables)
                                        {
                                            if (((MonoBehaviour)otherInterac).gameObject == interactableObject)
                                            {
                                                isBlocked = false;
                                                break;
                                            }
                                        }
                                    }
                                }

                                // A candidate that stays unblocked becomes the best so far,
                                // raising the score the next ones must beat.
                                if (!isBlocked)
                                {
                                    bestAlignmentDot = alignmentDot;
                                    result = interactable;
                                }
                            }
                        }
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Combo flags are all cleared each frame, so an AI is flagged only while this frame's check
    /// passes.
    /// </summary>
    private void UpdateAIComboRange()
    {
        // initialize all in range states to false
        foreach (DungeonAI ai in DungeonMaster.Instance.currentDungeon.GetAllAIs())
        {
            ai.withinComboEncounterRange = false;
        }

        // Fills the reused nearbyAI list with AIs within GetComboEncounterRange of the player.
        DungeonMaster.Instance.currentDungeon.FindAIs(nearbyAI, this.cachedTransform.position, GetComboEncounterRange(), true);
        if (nearbyAI.Count >= 2)
        {
            List<DungeonAI> canComboAI = new List<DungeonAI>();

            foreach (DungeonAI ai in nearbyAI)
            {
                if (ai.CanCombo())
                {
                    canComboAI.Add(ai);
                }
            }

            // Flags are set only when at least two nearby AIs can combo, e.g. three nearby with
            // one able leaves all unflagged.
            if (canComboAI.Count >= 2)
            {
                // and mark them as within range and able to combo
                foreach (DungeonAI ai in canComboAI)
                {
                    ai.withinComboEncounterRange = true;
                }
            }
        }
    }

    /// <summary>
    /// Rotation built from heading alone; pitch and roll are zero.
    /// </summary>
    public Quaternion forwardRotation
    {
        get
        {
            return Quaternion.Euler(0f, this.heading, 0f);
        }
    }

    /// <summary>
    /// Reads the visual's transform, so it needs a visual to exist.
    /// </summary>
    public Vector3 headingForward
    {
        get
        {
            return this.visual.transform.forward;
        }
    }

    /// <summary>
    /// Keeps only the yaw; Update applies it to the visual on its next run unless frozen.
    /// </summary>
    public void SetFacing(Quaternion facingAngle)
    {
        this.heading = facingAngle.eulerAngles.y;
    }

    /// <summary>
    /// Order matters: timers tick before input, input before speed, and speed before the move, so
    /// each step uses the current frame's values.
    /// </summary>
    private void Update()
    {
        // Performing ends once the animator reports the performing parameter false; a trigger
        // reads false after the state machine consumes it.
        if (!this.performingTrigger.Blank() && this.visualAnimator.IsValid() && !this.visualAnimator.GetBool(this.performingTrigger))
        {
            this.isPerforming = false;
            this.performingTrigger = null;
        }
        // Fighter stats tick before the camera and dungeon checks, so they advance even while the
        // rest of the frame is skipped.
        foreach (DungeonFighter dungeonFighter in BehaviourSingleton<DungeonManager>.Instance.fighters)
        {
            dungeonFighter.stats.DungeonUpdate();
        }
        if (Camera.main == null)
        {
            return;
        }
        if (DungeonMaster.Instance.currentDungeon == null || !DungeonMaster.Instance.currentDungeon.allRoomsLoaded)
        {
            return;
        }
		// Falling below the kill height reloads the dungeon at the current room location and ends
		// this frame.
		if (this.cachedTransform.position.y < Singleton<GlobalVars>.Instance.dungeonKillHeight)
		{
			DungeonMaster.Instance.EnterDungeon(DungeonMaster.Instance.currentDungeon.currRoomLocation, UnityEngine.SceneManagement.LoadSceneMode.Single);
			return;
		}

        UpdateAIComboRange();
            
        // A dead party stays frozen, with no movement input and a fixed heading.
        if (this.isDead)
        {
            this.mFrozen = true;
        }

        // Stealth spends one charge per whole second. With 3 charges left, about 3 seconds drain
        // them to 0, and the recast below finds "IsSneaking" set, which ends stealth unless the
        // player is busy.
        if (this.stealthSkill != null)
        {
            this.stealthTimerSeconds += Time.deltaTime;
            while (this.stealthTimerSeconds > 1f)
            {
                this.stealthTimerSeconds -= 1f;
                this.stealthSkill.skillChargesLeft = Mathf.Max(0, this.stealthSkill.skillChargesLeft - 1);
            }
            if (this.stealthSkill.skillChargesLeft <= 0)
            {
                this.SkillCastSequence(this.stealthSkill, this.cachedTransform.position, 1);
            }
        }
        // Unfreezes when a SetFrozenForDuration countdown crosses zero; freezes set through the
        // frozen property have no timer.
        if (this.frozenTimerSeconds > 0f)
        {
            this.frozenTimerSeconds -= Time.deltaTime;
            if (this.frozenTimerSeconds <= 0f)
            {
                this.frozen = false;
            }
        }
        if (this.impactTimer > 0f)
        {
            this.impactTimer -= Time.deltaTime;
            if (this.impactTimer <= 0f && this.visualAnimator != null)
            {
                this.visualAnimator.ResetTrigger("Impact");
            }
        }
        // When a timed speed change expires, scaling resets to 1.
        if (this.speedChangeDurationTimeSeconds > 0f)
        {
            this.speedChangeDurationTimeSeconds -= Time.deltaTime;
            if (this.speedChangeDurationTimeSeconds <= 0f)
            {
                this.moveSpeedScaling = 1f;
            }
        }
        if (this.interactTimer > 0f)
        {
            this.interactTimer -= Time.deltaTime;
        }

        if (this.tempComboRangeDurationSeconds > 0f)
        {
            this.tempComboRangeDurationSeconds -= Time.deltaTime;
            if (this.tempComboRangeDurationSeconds <= 0f)
            {
                this.tempComboRange = 0f;
            }
        }

        // "Stunned" is written before the countdown, so it reads true on the frame the stun
        // reaches zero.
        if (this.visualAnimator.IsValid())
        {
            this.visualAnimator.SetBool("Stunned", this.stunDurationSeconds > 0f);
        }
        if (this.stunDurationSeconds > 0f)
        {
            this.stunDurationSeconds -= Time.deltaTime;
            this.stunDurationSeconds = Mathf.Max(0f, this.stunDurationSeconds);
        }
        // A negative time drains the invulnerability window, which the helper floors at zero.
        this.AddInvulnerabilityTime(-Time.deltaTime);
        this.mTimeSinceDamage += Time.deltaTime;
        // Tints the character red for 0.3 seconds after damage; mTimeSinceDamage starts at
        // MaxValue, so there is no tint before the first hit.
        if (this.visual != null)
        {
            if (this.mTimeSinceDamage < 0.3f)
            {
                this.visualTriggers.characterColor = Color.red;
            }
            else
            {
                this.visualTriggers.characterColor = Color.white;
            }
        }

        // Once interactTimer runs out and the player is not frozen, each frame asks the
        // interactable to stop until it agrees.
        if (!this.isFrozen && this.interactTimer <= 0f)
        {
            this.AttemptStopInteract();
        }

        // Axes stay 0 while the combat UI suppresses movement, so the player then coasts to a stop
        // through deceleration.
        float gamePadLeftStickHomizontal = 0f;
        float gamePadLeftStickVertical = 0f;
        if (!BehaviourSingleton<DungeonCombatUI>.Instance.isSuppressingMovement)
        {
            gamePadLeftStickHomizontal = playerInput.GetAxis(RewiredConsts.Action.Move_Horizontal);
            gamePadLeftStickVertical = playerInput.GetAxis(RewiredConsts.Action.Move_Vertical);
            // With click-hold movement on and no UI open, the cursor's screen offset from the
            // player replaces stick input while the button checked here is held.
            if (Singleton<GlobalVars>.Instance.clickHoldToMove && !Singleton<AirshipUIManager>.Instance.IsUIActive() && playerInput.GetButtonTimePressed(0x2A) > 0f)
            {
                Vector2 cursorScreenPos = GameKey.GetCursorScreenPos(playerInput);
                Vector3 playerScreenPos = DungeonCamera.Instance.camera.WorldToScreenPoint(this.cachedTransform.position);
                // With clickToMoveNormValue 100 and zero offset, a cursor 150 px right gives 1.5,
                // clamped below to 1. With no norm value, raw pixels are used, so any offset of a
                // pixel or more is full tilt.
                if (Singleton<GlobalVars>.Instance.clickToMoveNormValue > 0f)
                {
                    gamePadLeftStickHomizontal = (cursorScreenPos.x - playerScreenPos.x + Singleton<GlobalVars>.Instance.clickToMoveDungeonOffset.x) / Singleton<GlobalVars>.Instance.clickToMoveNormValue;
                    gamePadLeftStickVertical = (cursorScreenPos.y - playerScreenPos.y + Singleton<GlobalVars>.Instance.clickToMoveDungeonOffset.y) / Singleton<GlobalVars>.Instance.clickToMoveNormValue;
                }
                else
                {
                    gamePadLeftStickHomizontal = (cursorScreenPos.x - playerScreenPos.x + Singleton<GlobalVars>.Instance.clickToMoveDungeonOffset.x);
                    gamePadLeftStickVertical = (cursorScreenPos.y - playerScreenPos.y + Singleton<GlobalVars>.Instance.clickToMoveDungeonOffset.y);
                }
            }
        }

        gamePadLeftStickHomizontal = Mathf.Clamp(gamePadLeftStickHomizontal, -1, 1);
        gamePadLeftStickVertical = Mathf.Clamp(gamePadLeftStickVertical, -1, 1);

        float targetMoveSpeed = 0f;
        if (!this.isFrozen)
        {
            if (gamePadLeftStickHomizontal != 0f || gamePadLeftStickVertical != 0f)
            {
                // Stick input is ignored while interactTimer is positive, so the short interact
                // window roots the player.
                if (this.interactTimer <= 0f)
                {
                    // Camera axes are flattened and normalized so movement stays horizontal and is
                    // not slowed by camera pitch.
                    Vector3 forward = Camera.main.transform.forward;
                    forward.y = 0f;
                    forward.Normalize();
                    Vector3 right = Camera.main.transform.right;
                    right.y = 0f;
                    right.Normalize();
                    Vector3 desiredMoveDir = gamePadLeftStickHomizontal * right + gamePadLeftStickVertical * forward;

                    //cap length to a max of 1
                    desiredMoveDir = Vector3.ClampMagnitude(desiredMoveDir, 1f);

                    //get the length, to determine the relative percent of the move speed
                    float norm = desiredMoveDir.magnitude;

                    // Heading comes from the negated direction: moving toward +z gives atan2(0,
                    // -1), which is 180 degrees.
                    this.moveDir = Vector3.Lerp(this.moveDir, desiredMoveDir, Time.deltaTime * Singleton<GlobalVars>.Instance.dungeonPlayerTurnSpeed);
                    this.heading = Mathf.Atan2(-this.moveDir.x, -this.moveDir.z) * Mathf.Rad2Deg;
                    // Speed scales with stick tilt but never drops below the minimum, e.g. max 6
                    // and min 1.5 give 3 at half tilt and 1.5 at a 0.1 tilt.
                    targetMoveSpeed = Singleton<GlobalVars>.Instance.dungeonPlayerMoveSpeedMax * norm;
                    targetMoveSpeed = Mathf.Max(targetMoveSpeed, Singleton<GlobalVars>.Instance.dungeonPlayerMoveSpeedMin);
                    Vector3 moveDirNorm = this.moveDir.normalized;
                    float newHeadingDot = Vector3.Dot(moveDirNorm, desiredMoveDir.normalized);
                    // Within about 25 degrees (dot above 0.9) of the desired direction, the eased
                    // direction is snapped to unit length so it does not shorten speed.
                    if (newHeadingDot > 0.9f)
                    {
                        this.moveDir = moveDirNorm;
                    }
                    // Any movement input clears ItemContainer's static harvesting flag.
                    ItemContainer.isHarvesting = false;
                }
            }
        }
        targetMoveSpeed *= moveSpeedScaling;
        // The ease rate is the inverse of the configured time, e.g. 0.25 s acceleration at 60 fps
        // moves speed about 6.7% of the remaining gap per frame.
        float speedLerpRate = 1f;
        if (targetMoveSpeed > moveSpeed)
        {
            speedLerpRate = 1f / Singleton<GlobalVars>.Instance.moveSpeedAccelerationTimeSeconds;
        }
        else
        {
            speedLerpRate = 1f / Singleton<GlobalVars>.Instance.moveSpeedDecelerationTimeSeconds;
        }
        this.moveSpeed = Mathf.Lerp(this.moveSpeed, targetMoveSpeed, Time.deltaTime * speedLerpRate);

        // The debug run button triples speed, capped at three times the normal maximum.
        if (playerInput.GetButton(RewiredConsts.Action.Debug_Run))
        {
            float fastMoveModifier = 3.0f;
            this.moveSpeed *= fastMoveModifier;
            this.moveSpeed = Mathf.Min(this.moveSpeed, Singleton<GlobalVars>.Instance.dungeonPlayerMoveSpeedMax * fastMoveModifier);
        }

        // This debug key toggles the wall validation used before each move.
        if (GameKey.GetDebugButtonDown(playerInput, 34))
        {
            this.m_autoBlockWalls ^= true;
        }

        if (this.visual)
        {
            if (isFrozen)
            {
                // While frozen, a pending frozenHeading is applied once; after that the visual
                // keeps whatever rotation it has.
                if (this.frozenHeading != float.PositiveInfinity)
                {
                    heading = frozenHeading;
                    this.visualTransform.localRotation = Quaternion.Euler(0f, frozenHeading, 0f);
                    this.frozenHeading = float.PositiveInfinity;
                }
            }
            else
            {
                this.visualTransform.localRotation = Quaternion.Euler(0f, this.heading, 0f);
            }
        }
        if (this.visualAnimator)
        {
            this.visualAnimator.SetFloat("MoveSpeed", this.moveSpeed);
        }

        //	Check for Dungeon null!

        if (Camera.main == null)
        {
            return;
        }
        // The camera and dungeon checks are repeated before moving.
        if (DungeonMaster.Instance.currentDungeon == null || !DungeonMaster.Instance.currentDungeon.allRoomsLoaded)
        {
            return;
        }
        if (this.charController != null)
        {
            // The move combines input motion and animation motion, both scaled to this frame.
            Vector3 moveDelta = this.moveDir * this.moveSpeed * Time.deltaTime;
            moveDelta += this.mAnimationMovement * Time.deltaTime;

            // Just make sure that we don't auto-block a legit path.
            if (m_autoBlockWalls && moveDelta.sqrMagnitude > 0f)
            {
                // When enabled, the helper may adjust moveDelta using the controller radius and a
                // reach of m_maxFallAndMoveDistance plus half the controller height.
                PhysicsUtil.ValidateMovePosition(
                    ref moveDelta,
                    cachedTransform.position,
                    charController.radius,
                    m_maxFallAndMoveDistance + charController.height * 0.5f);
            }

            // Gravity is a constant drop per frame, not accumulated speed, e.g. gravity 3 at 60
            // fps drops 0.05 each frame.
            moveDelta.y -= this.gravity * Time.deltaTime;
            this.charController.Move(moveDelta);
        }
    }

	/// <summary>
	/// Only acts when idle and not already interacting. It copies the highlighted candidate, which
	/// may be null, along with the fighter and skill; Interact then performs the interaction.
	/// </summary>
	public void AttemptInteract(DungeonFighter f, SkillInstance skill)
	{
		if (this.interactTimer <= 0f && !this.isBusy && this.currentInteractable == null)
		{
			currentInteractable = m_nearestInteractable;
			currentInteractFighter = f;
			currentInteractSkill = skill;
			// Arms the 0.1 second window that roots the player and sets the animator's "Interact"
			// bool.
			if (m_nearestInteractable != null)
			{
				this.interactTimer = 0.1f;
				this.visualAnimator.SetBool("Interact", true);
			}
		}
	}

    /// <summary>
    /// If the interactable accepts, plays the sound, casts the interact skill's record at the
    /// interactable's position and marks the player as interacting.
    /// </summary>
    public void Interact()
    {
        if (this.currentInteractable != null && this.currentInteractable.Interact(this.currentInteractFighter, this.currentInteractSkill))
        {
            AkSoundEngine.PostEvent("interact", base.gameObject);
            Vector3 position = ((MonoBehaviour)this.currentInteractable).transform.position;
            // The cast runs before isInteracting is set, so isBusy does not block it; a null skill
            // passes a null record, which plays no animation.
            this.SkillCastSequence((this.currentInteractSkill == null) ? null : this.currentInteractSkill.record, position, 1);
            this.isInteracting = true;
        }
    }

    /// <summary>
    /// Clears the interaction only when the interactable reports it stopped; otherwise Update keeps
    /// retrying.
    /// </summary>
    public void AttemptStopInteract()
    {
        if (this.currentInteractable != null && this.currentInteractable.StopInteract())
        {
            this.visualAnimator.SetBool("Interact", false);
            this.currentInteractable = null;
            this.isInteracting = false;
        }
    }

    /// <summary>
    /// Spends one charge and casts the flask's dungeon skill, returning false when busy, out of
    /// charges or without a skill.
    /// </summary>
    public bool UseFlask(ItemInstance flaskItemInstance)
    {
        if (!this.isBusy && flaskItemInstance.charges > 0)
        {
            SkillRecord dungeonSkill = flaskItemInstance.record.dungeonSkill;
            if (dungeonSkill != null)
            {
                Vector3 targetPos = this.cachedTransform.position;
                // Targets 5 units ahead along the root's rotation, not along the heading applied
                // to the visual.
                Vector3 forwardDir = this.cachedTransform.rotation * Vector3.forward;
                targetPos += forwardDir * 5f;
                flaskItemInstance.charges--;
                // The flask's power becomes the skill's source level, rounded down, e.g. 2.7 gives
                // 2.
                this.SkillCastSequence(dungeonSkill, targetPos, Mathf.FloorToInt(flaskItemInstance.itemPowerLevel));
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Stores the skill and level for PlayCurrentSkill and EndCurrentSkill to use later, then
    /// starts the animation.
    /// </summary>
    public void SkillCastSequence(SkillRecord skillRecord, Vector3 targetPos, int sourceLevel = 1)
    {
        if (isBusy)
        {
            return;
        }

        this.currentSkill = skillRecord;
        this.currentSkillSourceLevel = sourceLevel;
        if (this.visualAnimator.IsValid() && skillRecord != null)
        {
            // A stealth skill toggles: if already sneaking it ends stealth, otherwise it plays the
            // effect and applies stealth settings, which read stealthSkill and so need the
            // SkillInstance overload to have set it.
            if (skillRecord.type == SkillRecord.Type.Stealth)
            {
                bool isSneaking = this.visualAnimator.GetBool("IsSneaking");
                if (isSneaking)
                {
                    ResetStealthSettings();
                }
                else
                {
                    PlayCurrentSkill();
                    UseStealthSettings();
                }
            }
            if (skillRecord.animTrigger != SkillRecord.AnimTrigger.None)
            {
                this.performingTrigger = string.Format("Start{0}", skillRecord.animTrigger.ToString());
                this.visualAnimator.SetTrigger(this.performingTrigger);
                // Non-stealth skills mark the player performing and switch off AI aggro;
                // PlayCurrentSkill switches it back on.
                if (skillRecord.type != SkillRecord.Type.Stealth)
                {
                    this.isPerforming = true;
                    DungeonAI.SetAllAIAggro(false);
                }
            }
        }
    }

    /// <summary>
    /// Non-stealth skills spend one charge here; stealth skills spend none and instead become
    /// stealthSkill, whose charges Update drains.
    /// </summary>
    public void SkillCastSequence(SkillInstance skillInstance, Vector3 targetPos, int sourceLevel = 1)
    {
        if (this.isBusy)
        {
            return;
        }
        if (skillInstance.skillChargesLeft > 0)
        {
            // With no charges left, no charge is spent and stealthSkill is not set, but the record
            // is still cast.
            if (skillInstance.record.type == SkillRecord.Type.Stealth)
            {
                this.stealthSkill = skillInstance;
            }
            else
            {
                skillInstance.skillChargesLeft--;
            }
        }
        this.SkillCastSequence(skillInstance.record, targetPos, sourceLevel);
    }

    public void UseStealthSettings()
    {
        this.visualAnimator.SetBool("IsSneaking", true);
        if (this.visualStealth != null)
        {
            this.visualStealth.SetHiddenFlag(true);
        }
        // Scales aggro range for every AI through the shared multiplier.
        Singleton<GlobalVars>.Instance.globalAggroRangeMultiplier = this.stealthSkill.record.stealthAggroRangeScaling;
        // Stealth speed is the skill's scaling times the fighter's multiplier, e.g. 0.5 × 1.2
        // gives 0.6.
        this.moveSpeedScaling = this.stealthSkill.record.stealthMoveSpeedScaling * this.currFighterStats.stealthSpeedMultiplier;
    }

    /// <summary>
    /// Undoes stealth only if active: clears the sneak flags, restores aggro and speed, freezes for
    /// 0.1 seconds and forces idle.
    /// </summary>
    public void ResetStealthSettings()
    {
        if (this.stealthSkill != null)
        {
            this.visualAnimator.SetBool("IsSneaking", false);
            if (this.visualStealth != null)
            {
                this.visualStealth.SetHiddenFlag(false);
            }
            Singleton<GlobalVars>.Instance.globalAggroRangeMultiplier = 1f;
            this.moveSpeedScaling = 1f;
            SetFrozenForDuration(0.1f);
            if (this.visualAnimator != null)
            {
                this.visualAnimator.SetTrigger("ForceReturnToIdle");
            }
        }
        // Cleared even when nothing was active, which makes repeated calls harmless.
        this.stealthSkill = null;
    }

    /// <summary>
    /// Spawns the current skill's effect for the current fighter and gives every ISkillShot in it,
    /// inactive ones included, this player as caster plus the stored source level.
    /// </summary>
    public void PlayCurrentSkill()
    {
        if (this.currentSkill != null)
        {
            DungeonEffectRecord dungeonEffect = this.currentSkill.GetDungeonEffect(this.currFighterStats);
            if (dungeonEffect != null && dungeonEffect.effectPrefab != null)
            {
                GameObject spawnedEffect = dungeonEffect.SpawnDungeonEffect(base.gameObject);
                ISkillShot[] componentsInChildren = spawnedEffect.GetComponentsInChildren<ISkillShot>(true);
                foreach (ISkillShot skillShot in componentsInChildren)
                {
                    skillShot.caster = base.gameObject;
                    skillShot.sourceLevel = this.currentSkillSourceLevel;
                }
            }
        }
        // Aggro is switched back on even when no skill or effect exists.
        DungeonAI.SetAllAIAggro(true);
    }

    /// <summary>
    /// Clears what SkillCastSequence stored.
    /// </summary>
    public void EndCurrentSkill()
    {
        this.isPerforming = false;
        this.currentSkill = null;
        this.currentSkillSourceLevel = 0;
    }

    /// <summary>
    /// Saves the materials of the visual's active renderers in renderer order, along with the
    /// visual they came from.
    /// </summary>
    public void SaveCurrentMaterials()
    {
        if (this.visual != null)
        {
            Renderer[] renderers = this.visual.GetComponentsInChildren<Renderer>();
            if (renderers != null)
            {
                this.m_visualCached = this.visual;
                this.m_materialCache.Clear();
                foreach (Renderer r in renderers)
                {
                    this.m_materialCache.Add(r.material);
                }
            }
        }
    }

    /// <summary>
    /// Restores saved materials by position only if it is the same visual with the same renderer
    /// count, e.g. 4 saved and 5 found restores nothing.
    /// </summary>
    public void LoadPrevMaterials()
    {
        if (this.visual == this.m_visualCached && this.m_materialCache.Count > 0)
        {
            int materialIndex = 0;

            Renderer[] renderers = this.visual.GetComponentsInChildren<Renderer>();
            if (this.m_materialCache.Count != renderers.Length)
            {
                return;
            }

            for (int i = 0; i < this.m_materialCache.Count; i++)
            {
                renderers[i].material = this.m_materialCache[materialIndex];
                ++materialIndex;
            }
        }
    }

    /// <summary>
    /// Rejected when the party is dead, both bounds are zero or less, or the player is
    /// invulnerable; otherwise it returns true after applying.
    /// </summary>
    public bool AttemptApplyDamageFighter(DungeonFighter fighter, float min, float max, float invulnerableTime, bool playImpact)
    {
        if (this.isDead)
        {
            return false;
        }
        if (min <= 0f && max <= 0f)
        {
            return false;
        }
        if (this.isInvulnerable)
        {
            return false;
        }
        if (this.visualAnimator && playImpact)
        {
            this.impactTimer = 0.25f;
            this.visualAnimator.SetTrigger("Impact");
        }

        // The roll is capped at the fighter's health, so the callout shows the real loss, e.g. a
        // roll of 15 against 8 health shows 8.
        float damageAmount = Mathf.Min(UnityEngine.Random.Range(min, max), fighter.stats.health);
        this.flyingTextManager.SpawnText("damage-callout", (int)damageAmount);

        DungeonCamera.Instance.Shake(0.3f, 0.2f, 1f);
        AkSoundEngine.PostEvent("hero_field_hurt", base.gameObject);
        fighter.stats.health = Mathf.Max(fighter.stats.health - damageAmount, 0f);
        // "Die" and "characterDied" fire for the fighter that just hit zero.
        if (fighter.stats.health <= 0f)
        {
            this.visualAnimator.SetBool("Die", true);
            GenericContainer data = new GenericContainer();
            data.Set<string>("fighter", fighter.record.id);
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("characterDied", data);
        }
        int deadFighterCount = 0;
        foreach (DungeonFighter dungeonFighter in BehaviourSingleton<DungeonManager>.Instance.fighters)
        {
            if (dungeonFighter.stats.health <= 0f)
            {
                deadFighterCount++;
            }
        }

        // The whole party counts as dead only when every listed fighter is at zero health.
        if (deadFighterCount >= BehaviourSingleton<DungeonManager>.Instance.fighters.Count)
        {
            this.isDead = true;
        }

        // The invulnerability window and the red tint start only after a hit lands.
        this.AddInvulnerabilityTime(invulnerableTime);
        this.mTimeSinceDamage = 0f;
        return true;
    }

    /// <summary>
    /// Converts percentages of the current fighter's maxHealth to a range, e.g. 10 to 20 percent of
    /// 200 gives 20 to 40. Stealth ends first, even if the damage is then rejected.
    /// </summary>
    public bool AttemptApplyPercentageDamageCurrentFighter(float minPercentage, float maxPercentage, float invulnerableTime, bool playImpact)
    {
        foreach (DungeonFighter dungeonFighter in BehaviourSingleton<DungeonManager>.Instance.fighters)
        {
            if (dungeonFighter.stats == this.currFighterStats)
            {
                if (this.stealthSkill != null)
                {
                    this.ResetStealthSettings();
                }
                float minFraction = minPercentage * 0.01f;
                float maxFraction = maxPercentage * 0.01f;
                float min = minFraction * this.currFighterStats.maxHealth;
                float max = maxFraction * this.currFighterStats.maxHealth;
                return this.AttemptApplyDamageFighter(dungeonFighter, min, max, invulnerableTime, playImpact);
            }
        }
        return false;
    }

    /// <summary>
    /// Hits every fighter for a share of its own maxHealth, capped at its health, after the same
    /// rejection checks as single-target damage.
    /// </summary>
    public bool AttemptApplyPercentageDamageAll(float minPercentage, float maxPercentage, float invulnerableTime, bool playImpact)
    {
        if (this.isDead)
        {
            return false;
        }
        if (minPercentage <= 0f && maxPercentage <= 0f)
        {
            return false;
        }
        if (this.isInvulnerable)
        {
            return false;
        }
        // Stealth ends only once the hit passes the checks.
        if (this.stealthSkill != null)
        {
            this.ResetStealthSettings();
        }
        if (this.visualAnimator && playImpact)
        {
            this.impactTimer = 0.25f;
            this.visualAnimator.SetTrigger("Impact");
        }
        DungeonCamera.Instance.Shake(0.3f, 0.2f, 1f);
        int deadFighterCount = 0;
        foreach (DungeonFighter dungeonFighter in BehaviourSingleton<DungeonManager>.Instance.fighters)
        {
            float minFraction = minPercentage * 0.01f;
            float maxFraction = maxPercentage * 0.01f;
            float min = minFraction * dungeonFighter.stats.maxHealth;
            float max = maxFraction * dungeonFighter.stats.maxHealth;
            float amount = Mathf.Min(UnityEngine.Random.Range(min, max), dungeonFighter.stats.health);

            // Only the current fighter's loss gets a callout.
            if (dungeonFighter.stats == this.currFighterStats)
            {
                this.flyingTextManager.SpawnText("damage-callout", (int)amount);
            }

            dungeonFighter.stats.health = Mathf.Max(dungeonFighter.stats.health - amount, 0f);
            if (dungeonFighter.stats.health <= 0f)
            {
                deadFighterCount++;
                GenericContainer data = new GenericContainer();
                data.Set<string>("fighter", dungeonFighter.record.id);
                Singleton<SimpleEventSystem>.Instance.NotifyEvent("characterDied", data);
            }
        }
        if (deadFighterCount >= BehaviourSingleton<DungeonManager>.Instance.fighters.Count)
        {
            this.isDead = true;
            this.visualAnimator.SetBool("Die", true);
        }
        this.AddInvulnerabilityTime(invulnerableTime);
        this.mTimeSinceDamage = 0f;
        return true;
    }

    /// <summary>
    /// Ends stealth, then applies flat damage to the fighter whose stats are current; it returns
    /// false if none match.
    /// </summary>
    public bool AttemptApplyDamageCurrentFighter(float min, float max, float invulnerableTime, bool playImpact)
    {
        foreach (DungeonFighter dungeonFighter in BehaviourSingleton<DungeonManager>.Instance.fighters)
        {
            if (dungeonFighter.stats == this.currFighterStats)
            {
                if (this.stealthSkill != null)
                {
                    this.ResetStealthSettings();
                }
                return this.AttemptApplyDamageFighter(dungeonFighter, min, max, invulnerableTime, playImpact);
            }
        }
        return false;
    }

    /// <summary>
    /// Flat damage to every fighter without a callout; health is floored at zero.
    /// </summary>
    public bool AttemptApplyDamageAll(float min, float max, float invulnerableTime, bool playImpact)
    {
        if (this.isDead)
        {
            return false;
        }
        if (min <= 0f && max <= 0f)
        {
            return false;
        }
        if (this.isInvulnerable)
        {
            return false;
        }
        if (this.visualAnimator && playImpact)
        {
            this.impactTimer = 0.25f;
            this.visualAnimator.SetTrigger("Impact");
        }
        DungeonCamera.Instance.Shake(0.3f, 0.2f, 1f);
        int deadFighterCount = 0;
        foreach (DungeonFighter dungeonFighter in BehaviourSingleton<DungeonManager>.Instance.fighters)
        {
            dungeonFighter.stats.health = Mathf.Max(dungeonFighter.stats.health - UnityEngine.Random.Range(min, max), 0f);
            if (dungeonFighter.stats.health <= 0f)
            {
                deadFighterCount++;
                GenericContainer data = new GenericContainer();
                data.Set<string>("fighter", dungeonFighter.record.id);
                Singleton<SimpleEventSystem>.Instance.NotifyEvent("characterDied", data);
            }
        }
        if (deadFighterCount >= BehaviourSingleton<DungeonManager>.Instance.fighters.Count)
        {
            this.isDead = true;
            this.visualAnimator.SetBool("Die", true);
        }
        this.AddInvulnerabilityTime(invulnerableTime);
        this.mTimeSinceDamage = 0f;

        // Stealth ends after the hit here, whereas the percentage version ends it before.
        if (this.stealthSkill != null)
        {
            this.ResetStealthSettings();
        }

        return true;
    }

    /// <summary>
    /// Adds a random amount in the range to every fighter, or only to selected ones when
    /// currentHeroOnly is set; a range of zero or less does nothing.
    /// </summary>
    public void ApplyHeal(float min, float max, bool currentHeroOnly)
    {
        if (min <= 0f && max <= 0f)
        {
            return;
        }
        foreach (DungeonFighter dungeonFighter in BehaviourSingleton<DungeonManager>.Instance.fighters)
        {
            if (!currentHeroOnly || dungeonFighter.selected)
            {
                dungeonFighter.stats.health += UnityEngine.Random.Range(min, max);
            }
        }
    }

    /// <summary>
    /// Removes up to maxDebuffsPerHero debuffs from every fighter, or only from selected ones.
    /// </summary>
    public void ApplyCleanse(int maxDebuffsPerHero, bool currentHeroOnly)
    {
        foreach (DungeonFighter dungeonFighter in BehaviourSingleton<DungeonManager>.Instance.fighters)
        {
            if (!currentHeroOnly || dungeonFighter.selected)
            {
                dungeonFighter.stats.DispelBuffs(CombatBuffRecord.BuffOrDebuff.Debuff, maxDebuffsPerHero, false, string.Empty);
            }
        }
    }

    /// <summary>
    /// The range is computed per fighter from its own maxHealth, e.g. 10 to 20 percent of 150 heals
    /// 15 to 30.
    /// </summary>
    public void ApplyPercentageHeal(float minPercentage, float maxPercentage, bool currentHeroOnly)
    {
        if (minPercentage <= 0f && maxPercentage <= 0f)
        {
            return;
        }
        foreach (DungeonFighter dungeonFighter in BehaviourSingleton<DungeonManager>.Instance.fighters)
        {
            float minHeal = minPercentage * 0.01f * dungeonFighter.stats.maxHealth;
            float maxHeal = maxPercentage * 0.01f * dungeonFighter.stats.maxHealth;
            if (!currentHeroOnly || dungeonFighter.selected)
            {
                dungeonFighter.stats.health += UnityEngine.Random.Range(minHeal, maxHeal);
            }
        }
    }

    /// <summary>
    /// Adds blue mana in the range with no early return for a zero range.
    /// </summary>
    public void ApplyAddMana(float min, float max, bool currentHeroOnly)
    {
        foreach (DungeonFighter dungeonFighter in BehaviourSingleton<DungeonManager>.Instance.fighters)
        {
            if (!currentHeroOnly || dungeonFighter.selected)
            {
                dungeonFighter.stats.blueMana += UnityEngine.Random.Range(min, max);
            }
        }
    }

    /// <summary>
    /// Stores the motion that Update adds to every later move.
    /// </summary>
    public void OnVisualAnimationMotion(Vector3 delta)
    {
        this.mAnimationMovement = delta;
    }

	/// <summary>
	/// Returns the stats of the fighter currently shown.
	/// </summary>
	public FighterStats GetLeadFighter()
	{
		return this.currFighterStats;
	}

	/// <summary>
	/// Returns the party heroes from GameState rather than DungeonManager's fighter list.
	/// </summary>
	public List<FighterStats> GetAllFighters()
	{
		return Singleton<GameState>.Instance.GetPartyHeroes();
	}

	/// <summary>
	/// Turns the pre-move ValidateMovePosition call on or off; a debug key toggles it.
	/// </summary>
	private bool m_autoBlockWalls = true;
	/// <summary>
	/// Added to half the controller height to form the reach passed to ValidateMovePosition.
	/// </summary>
	public float m_maxFallAndMoveDistance = 2.0f;
	private float mTimeSinceDamage = float.MaxValue;
	/// <summary>
	/// Materials saved by SaveCurrentMaterials, in renderer order.
	/// </summary>
	private List<UnityEngine.Material> m_materialCache = new List<UnityEngine.Material>();
    /// <summary>
    /// Reused each frame by UpdateAIComboRange to collect nearby AIs.
    /// </summary>
    private List<DungeonAI> nearbyAI = new List<DungeonAI>();

    /// <summary>
    /// Multiplies the prefab's x scale to give the visual a uniform scale.
    /// </summary>
    public float visualScale = 0.5f;

    /// <summary>
    /// Downward distance per second subtracted from every move.
    /// </summary>
    public float gravity = 3f;

    /// <summary>
    /// Sets both the probe offset (half) and the search radius (one and a half times this value) in
    /// FindNearestInteractable.
    /// </summary>
    public float interactDistance = 3f;

    /// <summary>
    /// Starts at PositiveInfinity, the value meaning no pending frozen heading.
    /// </summary>
    private float mFrozenHeading = float.PositiveInfinity;
}
