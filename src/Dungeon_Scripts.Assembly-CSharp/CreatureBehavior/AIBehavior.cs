/*
 * Drives one dungeon creature: each frame it eases the pathing speed toward a target, picks the
 * first attached ICreatureBehavior whose CanExecuteBehavior returns true, and steps it in a
 * coroutine. Update and runCurrentBehavior share the isExecutingBehavior and doBehaviorUpdate
 * flags. Update grants one step per frame, and the coroutine spends it on one UpdateBehavior call.
 * The coroutine stops on FINISHED, YIELD or FINISH_ON_CHANGE_YIELD, or when Update ends the
 * behavior. selectBehavior then reads the recorded exit state to decide whether to end the old
 * behavior and restart the new one.
 */
namespace BC.AI
{

    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;

    public class AIBehavior : MonoBehaviour
    {
        [SerializeField]
        string m_debugInfoCurrentBehaviorName;
        ICreatureBehavior m_currentBehavior;

        /// <summary>
        /// Multipliers that UseRunSpeed and UseWalkSpeed apply to walkSpeed, runSpeed and
        /// defaultTurnSpeed.
        /// </summary>
        float m_moveSpeedScaling = 1.0f;
        float m_turnSpeedScaling = 1.0f;

        float m_walkSpeed = 1.5f;
        float m_runSpeed = 4.0f;

        [SerializeField]
        float m_maxFallHeight = 2.0f;

        [SerializeField]
        float m_aiStartDecisionDelayTime = 0.1f;

        #region Properties

        public float moveSpeedScaling
        {
            get { return m_moveSpeedScaling; }
            set { m_moveSpeedScaling = value; }
        }

        public float turnSpeedScaling
        {
            get { return m_turnSpeedScaling; }
            set { m_turnSpeedScaling = value; }
        }

        public float walkSpeed
        {
            get { return m_walkSpeed; }
            set { m_walkSpeed = value; }
        }

        public float runSpeed
        {
            get { return m_runSpeed; }
            set { m_runSpeed = value; }
        }

        public float defaultTurnSpeed { get; set; }
        /// <summary>
        /// Expressed in units of 90 on aiPath.rotationSpeed: setting 2 stores 180, and reading it
        /// back divides by 90 to give 2 again.
        /// </summary>
        public float turnSpeed
        {
            get
            {
                return controlledDungeonAI.aiPath.rotationSpeed * (1.0f / 90.0f);
            }
            set
            {
                controlledDungeonAI.aiPath.rotationSpeed = 90.0f * value;
            }
        }

        /// <summary>
        /// The target speed we want
        /// </summary>
        float targetMoveSpeed { get; set; }

        /// <summary>
        /// The speed we're currently at
        /// </summary>
        public float currentMoveSpeed { get; private set; }

        public Transform cachedTransform { get; set; }
        public Transform moveTargetTransform { get; set; }

        public Transform dungeonPlayerTransform { get; private set; }
        public DungeonAI controlledDungeonAI { get; set; }
        public Vector3 prevMovePos { get; set; }

        protected int playerLOSRayCastMask { get; set; }

        public float maxFallHeight { get { return m_maxFallHeight; } }

        float delayTimeAtStart { get { return m_aiStartDecisionDelayTime; } }
        /// <summary>
        /// Counts up from zero in Update; no behavior is selected until it reaches
        /// delayTimeAtStart, 0.1 s by default.
        /// </summary>
        float delayTimeElapsed { get; set; }

        public float minAggroDistance { get; set; }

        /// <summary>
        /// Seconds left during which CanSeePlayer skips the obstacle linecast; Update counts it
        /// down, and it can end slightly below zero.
        /// </summary>
        public float overrideLOS_timeSeconds { get; set; }

        /// <summary>
        /// Gathered once in Awake in component order, which selectBehavior treats as priority by
        /// taking the first that can execute.
        /// </summary>
        ICreatureBehavior[] behaviorTendencies { get; set; }

        DebugPathingBehavior debugPathingBehavior { get; set; }

        public string currentBehaviorName
        {
            get { return m_debugInfoCurrentBehaviorName; }
        }
        public ICreatureBehavior currentBehavior
        {
            get
            {
                return m_currentBehavior;
            }

            // When set to null, the debug name keeps the last behavior's name.
            private set
            {
                m_currentBehavior = value;
                if (m_currentBehavior != null)
                {
                    m_debugInfoCurrentBehaviorName = m_currentBehavior.behaviorName;
                }
            }
        }
        ICreatureBehavior previousBehavior { get; set; }

        /// <summary>
        /// Overrides the regular aggro target for the player to this position.
        /// </summary>
        public Vector3 forceAggroTarget { get; private set; }
        Vector3 prevMoveDelta { get; set; }

        /// <summary>
        /// Status the coroutine last recorded for the current behavior, and the one saved alongside
        /// previousBehavior; Awake starts both at FINISHED.
        /// </summary>
        EBehaviorUpdateStatus currentBehaviorExitState { get; set; }
        EBehaviorUpdateStatus previousBehaviorExitState { get; set; }

        public bool forceAggro { get; set; }
        public bool isExecutingBehavior { get; private set; }
        /// <summary>
        /// Set by Update on each frame a behavior is executing, and cleared by runCurrentBehavior
        /// after one UpdateBehavior call.
        /// </summary>
        private bool doBehaviorUpdate { get; set; }
        public bool isWaitingToShoot { get; set; }

        private bool hasMoveSpeedParam = false;

        private bool isFrozen
        {
            get
            {
                return (controlledDungeonAI != null && controlledDungeonAI.visualTriggers != null && controlledDungeonAI.visualTriggers.frozen);
            }
        }

        /// <summary>
        /// Static, so one value pauses every AIBehavior at once.
        /// </summary>
        public static bool pauseAILogic { get; set; }

        #endregion

        #region Unity Callbacks

        void Awake()
        {
            cachedTransform = transform;

            currentBehaviorExitState = EBehaviorUpdateStatus.FINISHED;
            previousBehaviorExitState = currentBehaviorExitState;
            isWaitingToShoot = false;
            doBehaviorUpdate = false;
            isExecutingBehavior = false;

            // Components added after this Awake are not picked up; DebugPathingBehavior is kept in
            // its own field instead.
            behaviorTendencies = gameObject.GetComponents<ICreatureBehavior>();
            prevMoveDelta = Vector3.zero;

            // The DungeonPlayer singleton must already exist when this Awake runs.
            dungeonPlayerTransform = BehaviourSingleton<DungeonPlayer>.Instance.gameObject.transform;
            playerLOSRayCastMask = LayerMask.GetMask(new string[] { "VisualObstacles", "Obstacles", "Ground", "Blocking" });
        }

        void Start()
        {
            // With no assigned target, a new GameObject under the AI's parent becomes the path
            // target. It is placed on the AI so pathing starts with no offset, and OnDestroy
            // removes it.
            if (moveTargetTransform == null)
            {
                var goMoveTarget = new GameObject("Path Target Transform (" + controlledDungeonAI.name + ")");
                goMoveTarget.transform.parent = controlledDungeonAI.cachedTransform.parent;
                moveTargetTransform = goMoveTarget.transform;
                moveTargetTransform.position = controlledDungeonAI.cachedTransform.position;
            }

            // Seeds the last position so the first measured move delta is not taken from the
            // origin.
            prevMovePos = controlledDungeonAI.cachedTransform.position;

            if (controlledDungeonAI != null && controlledDungeonAI.visualAnimator != null)
            {
                // Cached so UpdateMoveSpeed never writes a MoveSpeed parameter the animator lacks.
                hasMoveSpeedParam = controlledDungeonAI.visualAnimator.HasParameter("MoveSpeed");
            }
        }

        void OnEnable()
        {
            // Clears the running state so a re-enabled creature goes through selectBehavior from
            // scratch on its next Update.
            isExecutingBehavior = false;
            doBehaviorUpdate = false;
            currentBehavior = null;
        }

        void OnDestroy()
        {
            if (moveTargetTransform != null)
            {
                Destroy(moveTargetTransform.gameObject);
            }
        }

        void Update()
        {
            // Runs before the start delay and the pause checks, so speed keeps easing toward its
            // target while no behavior is chosen.
            UpdateMoveSpeed();

            if (overrideLOS_timeSeconds > 0.0f)
            {
                overrideLOS_timeSeconds -= Time.deltaTime;
            }

            if (delayTimeElapsed < delayTimeAtStart)
            {
                delayTimeElapsed += Time.deltaTime;
                return;
            }

            bool isInActiveRoom = DungeonRoomGrid.current != null ? DungeonRoomGrid.current.IsPositionActive(controlledDungeonAI.cachedTransform.position) : false;
            // Outside the active room the creature idles unless it is force-aggroed or running
            // "Dungeon Skill Behavior". Without a DungeonRoomGrid.current, the room check does not
            // apply at all.
            bool shouldClear = DungeonRoomGrid.current != null && !isInActiveRoom && !forceAggro && (currentBehavior == null || currentBehavior.behaviorName != "Dungeon Skill Behavior");

            // Returning here skips the doBehaviorUpdate grant. A running coroutine then waits
            // without calling UpdateBehavior, and currentBehavior is kept for when the freeze,
            // pause or room condition ends.
            if (isFrozen || AIBehavior.pauseAILogic || shouldClear)
            {
                SetMovementIdle();
                return;
            }

            // A behavior that stops being executable mid-run is ended here. Clearing
            // isExecutingBehavior lets its coroutine exit, and selection below runs in the same
            // frame.
            if (currentBehavior != null && !currentBehavior.CanExecuteBehavior())
            {
                currentBehavior.EndBehavior();
                isExecutingBehavior = false;
            }

            if (currentBehavior == null || !isExecutingBehavior)
            {
                if (selectBehavior())
                {
                    doBehaviorUpdate = true;
                    isExecutingBehavior = true;
                    // StartCoroutine runs the body up to its first yield immediately, so the new
                    // behavior's first UpdateBehavior happens inside this call.
                    StartCoroutine(runCurrentBehavior());
                }
            }
            else if (isExecutingBehavior)
            {
                doBehaviorUpdate = true;
            }
            else
            {
                currentBehavior = null;
            }
        }

        /// <summary>
        /// Each tendency must be a MonoBehaviour for its enabled flag to be set.
        /// </summary>
        void ToggleBehaviorsActive(bool isActive)
        {
            foreach (var behavior in behaviorTendencies)
            {
                var monoBehavior = behavior as MonoBehaviour;
                monoBehavior.enabled = isActive;
            }
        }

        public void DamageTaken()
        {
            foreach (var behavior in behaviorTendencies)
            {
                // Only SpawnObjectBehavior tendencies are flagged; other behaviors are not told
                // about damage here.
                var spawn = behavior as SpawnObjectBehavior;
                if (spawn != null)
                {
                    spawn.damageTaken = true;
                }
            }
        }

        /// <summary>
        /// Nothing in this class clears forceAggro once set. Besides the flag, it keeps Update from
        /// idling the creature outside the active room.
        /// </summary>
        public void ForceAggro(Vector3 targetPos)
        {
            forceAggroTarget = targetPos;
            forceAggro = true;
        }
        #endregion

        #region Move Speed

        /// <summary>
        /// Unlike SetMovementIdle, zeroes the current speed at once instead of letting
        /// UpdateMoveSpeed ease it down. It also passes three times this frame's deltaTime to the
        /// DungeonAI scaling calls.
        /// </summary>
        public void StopMovement()
        {
            controlledDungeonAI.aiPath.maxSpeed = 0.0f;
            targetMoveSpeed = 0.0f;
            currentMoveSpeed = 0.0f;

            controlledDungeonAI.SetSpeedScaling(0, Time.deltaTime * 3.0f);
            controlledDungeonAI.SetTurnSpeedScaling(0, Time.deltaTime * 3.0f);
            controlledDungeonAI.visualAnimator.SetInteger("MovementState", (int)EMovementState.Idle);
        }

        public void UseRunSpeed()
        {
            // Only sets the target, which UpdateMoveSpeed reaches over several frames; runSpeed 4
            // with moveSpeedScaling 0.5 gives a target of 2.
            targetMoveSpeed = runSpeed * moveSpeedScaling;
            turnSpeed = defaultTurnSpeed * turnSpeedScaling;
            controlledDungeonAI.visualAnimator.SetInteger("MovementState", (int)EMovementState.Running);
        }

        public void UseWalkSpeed()
        {
            targetMoveSpeed = walkSpeed * moveSpeedScaling;
            turnSpeed = defaultTurnSpeed * turnSpeedScaling;
            controlledDungeonAI.visualAnimator.SetInteger("MovementState", (int)EMovementState.Walking);
        }

        /// <summary>
        /// Chooses the acceleration or deceleration time by direction and returns its inverse as a
        /// per-second lerp rate; equal speeds use the deceleration time.
        /// </summary>
        float GetMoveSpeedLerpFactor(float currSpeed, float desiredSpeed)
        {
            if (desiredSpeed > currSpeed)
            {
                return 1.0f / Singleton<GlobalVars>.Instance.moveSpeedAccelerationTimeSeconds;
            }
            return 1.0f / Singleton<GlobalVars>.Instance.moveSpeedDecelerationTimeSeconds;
        }

        public void SetMovementIdle()
        {
            // Pulling the move target onto the creature leaves pathing nowhere to go, while speed
            // eases to zero instead of stopping at once.
            moveTargetTransform.position = controlledDungeonAI.cachedTransform.position;
            targetMoveSpeed = 0;
            controlledDungeonAI.visualAnimator.SetInteger("MovementState", (int)EMovementState.Idle);
        }

        void UpdateMoveSpeed()
        {
            // Example: acceleration time 0.5 s and deltaTime 0.02 give t = 0.04, so speed rising
            // toward 4 goes 0, 0.16, 0.31, closing 4% of the gap each frame. Lerp clamps t at 1,
            // so a frame longer than the timing snaps to the target.
            currentMoveSpeed = Mathf.Lerp(currentMoveSpeed, targetMoveSpeed, Time.deltaTime * GetMoveSpeedLerpFactor(currentMoveSpeed, targetMoveSpeed));
            controlledDungeonAI.aiPath.maxSpeed = currentMoveSpeed;

            if (hasMoveSpeedParam)
            {
                float deltaTime = Time.deltaTime;
                // Zero-length frames are skipped so the speed division below never divides by
                // zero.
                if (deltaTime > float.Epsilon)
                {
                    Vector3 curMovePos = controlledDungeonAI.cachedTransform.position;
                    Vector3 moveDelta = curMovePos - prevMovePos;
                    prevMovePos = curMovePos;

                    // The animator is written only when the per-frame displacement changes, so
                    // steady motion leaves the last value in place.
                    if ((moveDelta - prevMoveDelta).sqrMagnitude > float.Epsilon)
                    {
                        // Speed measured from actual displacement, capped at currentMoveSpeed.
                        // Moving 0.1 units in 0.02 s gives 5, reported as 4 when currentMoveSpeed
                        // is 4.
                        var newMoveSpeed = Mathf.Min(moveDelta.magnitude / deltaTime, currentMoveSpeed);
                        controlledDungeonAI.visualAnimator.SetFloat("MoveSpeed", newMoveSpeed);
                    }

                    prevMoveDelta = moveDelta;
                }
            }
        }

        #endregion

        #region Behavior Selection / Update

        /// <summary>
        /// Hands the first WanderBehavior tendency to the area and returns SetOccupant's result;
        /// returns false when there is none.
        /// </summary>
        public bool SetWanderArea(WanderArea area)
        {
            foreach (var behavior in behaviorTendencies)
            {
                var wanderBehavior = behavior as WanderBehavior;
                if (wanderBehavior != null)
                {
                    return area.SetOccupant(wanderBehavior);
                }
            }

            return false;
        }

        /// <summary>
        /// Requires three things: the player within range of the creature's position, inside the
        /// view cone, and a clear line between points one unit above each. A positive
        /// overrideLOS_timeSeconds skips only the line test.
        /// </summary>
        public bool CanSeePlayer(float range)
        {
            range *= Singleton<GlobalVars>.Instance.globalAggroRangeMultiplier;

            Vector3 eyeOffset = Vector3.up;
            Vector3 playerEyePos = dungeonPlayerTransform.position + eyeOffset;
            Vector3 myEyePos = controlledDungeonAI.cachedTransform.position + eyeOffset;
            Debug.DrawLine(playerEyePos, myEyePos, Color.cyan);

            Vector3 dirToPlayer = (playerEyePos - myEyePos).normalized;
            // Compares the dot product with 1 - fov/180. A 90 degree setting gives 0.5, which
            // accepts directions within 60 degrees of forward, and 180 gives 0, the whole front
            // half.
            bool inFieldOfView = Vector3.Dot(dirToPlayer, controlledDungeonAI.cachedTransform.forward) >= 1.0f - Singleton<GlobalVars>.Instance.dungeonAIFieldOfViewDegrees / 180.0f;

            // Compared squared to avoid a square root: range 6 with a global multiplier of 1.5
            // becomes 9, checked against 81.
            if (DistanceSqToPlayer() <= range * range && inFieldOfView)
            {
                if (overrideLOS_timeSeconds > 0.0f || !Physics.Linecast(myEyePos, playerEyePos, playerLOSRayCastMask))
                {
                    return true;
                }
            }

            return false;
        }

        public float DistanceSqToPlayer()
        {
            Vector3 playerPos = dungeonPlayerTransform.position;
            Vector3 myPos = controlledDungeonAI.cachedTransform.position;
            return (playerPos - myPos).sqrMagnitude;
        }

        /// <summary>
        /// Returns true with currentBehavior chosen and its PreUpdate already called, or false with
        /// currentBehavior set to null. While the GlobalVars debug flag is on, DebugPathingBehavior
        /// overrides every tendency.
        /// </summary>
        bool selectBehavior()
        {
            if (Singleton<GlobalVars>.Instance.dungeonAIDebugPathing)
            {
                if (debugPathingBehavior == null || !debugPathingBehavior.enabled)
                {
                    if (debugPathingBehavior == null)
                    {
                        debugPathingBehavior = gameObject.AddComponent<DebugPathingBehavior>();
                    }
                    debugPathingBehavior.enabled = true;
                }

                // Compared as plain references. Switching ends the previous behavior and starts
                // the debug one once; later calls only run its PreUpdate.
                if ((object)currentBehavior != (object)debugPathingBehavior)
                {
                    if (currentBehavior != null)
                    {
                        currentBehavior.EndBehavior();
                    }
                    currentBehavior = debugPathingBehavior;
                    currentBehavior.StartBehavior();
                }

                currentBehavior.PreUpdate();
                return true;
            }

            if (debugPathingBehavior != null && debugPathingBehavior.enabled)
            {
                // With the flag off again, the debug component is disabled but kept for reuse.
                debugPathingBehavior.enabled = false;
            }

            if (behaviorTendencies != null && behaviorTendencies.Length > 0)
            {
                foreach (var behavior in behaviorTendencies)
                {
                    if (!behavior.CanExecuteBehavior())
                    {
                        continue;
                    }

                    if (currentBehavior != behavior)
                    {
                        // A behavior that yielded is left un-ended so it can resume later. Any
                        // other exit state, FINISH_ON_CHANGE_YIELD included, gets EndBehavior when
                        // another behavior takes over.
                        if (currentBehavior != null && currentBehaviorExitState != EBehaviorUpdateStatus.YIELD)
                        {
                            currentBehavior.EndBehavior();
                        }

                        // A behavior that yielded earlier resumes without being restarted
                        bool resumesYielded = previousBehavior != null && currentBehavior != null && previousBehavior == behavior && previousBehaviorExitState == EBehaviorUpdateStatus.YIELD;
                        if (!resumesYielded)
                        {
                            behavior.StartBehavior();
                        }

                        // previousBehavior changes only when the outgoing behavior differs from
                        // it. Alternating between two behaviors therefore keeps the other one's
                        // exit state for the resume check.
                        if (currentBehavior != null && currentBehavior != previousBehavior)
                        {
                            previousBehavior = currentBehavior;
                            previousBehaviorExitState = currentBehaviorExitState;
                        }

                        currentBehavior = behavior;

                        if (Singleton<GlobalVars>.Instance.enableAIDebugBehaviorLog)
                        {
                            Debug.Log(controlledDungeonAI.gameObject.name + " is starting " + currentBehavior.ToString() + " behavior.");
                        }
                    }
                    else if (currentBehaviorExitState == EBehaviorUpdateStatus.FINISHED)
                    {
                        // Reselecting the same behavior restarts it only if it last finished;
                        // after YIELD or FINISH_ON_CHANGE_YIELD it continues without
                        // StartBehavior.
                        currentBehavior.StartBehavior();
                    }

                    currentBehavior.PreUpdate();
                    return true;
                }
            }

            currentBehavior = null;
            return false;
        }

        /// <summary>
        /// Exits once isExecutingBehavior is false, whether a status here or Update cleared it.
        /// CONTINUE falls through the switch and leaves the behavior running.
        /// </summary>
        IEnumerator runCurrentBehavior()
        {
            if (currentBehavior == null)
            {
                yield break;
            }

            while (isExecutingBehavior)
            {
                if (doBehaviorUpdate)
                {
                    switch (currentBehavior.UpdateBehavior())
                    {
                        case EBehaviorUpdateStatus.FINISHED:
                            if (Singleton<GlobalVars>.Instance.enableAIDebugBehaviorLog)
                            {
                                Debug.Log(controlledDungeonAI.gameObject.name + " is ending " + currentBehavior.ToString() + " behavior.");
                            }
                            isExecutingBehavior = false;
                            // FINISHED is the only status that calls EndBehavior here; the
                            // yielding statuses leave that decision to selectBehavior.
                            currentBehavior.EndBehavior();
                            currentBehaviorExitState = EBehaviorUpdateStatus.FINISHED;
                            break;

                        case EBehaviorUpdateStatus.FINISH_ON_CHANGE_YIELD:
                            isExecutingBehavior = false;
                            currentBehaviorExitState = EBehaviorUpdateStatus.FINISH_ON_CHANGE_YIELD;
                            break;

                        case EBehaviorUpdateStatus.YIELD:
                            isExecutingBehavior = false;
                            currentBehaviorExitState = EBehaviorUpdateStatus.YIELD;
                            break;
                    }

                    doBehaviorUpdate = false;
                }

                yield return null;
            }
        }
        #endregion

        [Tilde.ConsoleCommand("pause_ai_logic", "Set the pause state on AI logic.")]
        public static void Command_Pause_AI(string[] vals)
        {
            // "pause_ai_logic true" or "false" sets the shared pause. bool.Parse throws on other
            // text, and a call with no argument changes nothing.
            if (vals != null && vals.Length >= 1)
                pauseAILogic = bool.Parse(vals[0]);
        }
    }
}
