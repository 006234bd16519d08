using BCDungeon;
using System.Collections.Generic;
using UnityEngine;

namespace BC.AI
{
    /// <summary>
    /// Chases the player while it is seen within the aggro range, alerts nearby AIs with line of
    /// sight when a chase begins, and after losing the player either searches their last seen spot
    /// or walks back to spawnLocation.
    /// </summary>
    public class ChaseBehavior : MoveBehavior
    {
        /// <summary>
        /// Every min/max interval here is drawn with Random.Range each time the ability fires, so
        /// equal values give a fixed period.
        /// </summary>
        [System.Serializable]
        public class AnimatedMovementAbilityParams
        {
            public string animTriggerName;
            public float minTimeSecondsIntervalToTrigger = 3.0f;
            public float maxTimeSecondsIntervalToTrigger = 6.0f;
            public float moveSpeedFactor = 1.0f;
            public float turnSpeedFactor = 1.0f;
            public float durationSeconds = 1.0f;
        }

        /// <summary>
        /// Only applied when hasDirectMoveModification is set; each trigger draws its duration
        /// between the min and max durations.
        /// </summary>
        [System.Serializable]
        public class MovementModificationParams
        {
            public bool hasDirectMoveModification;
            public float moveSpeedFactor = 1.0f;
            public float turnSpeedFactor = 1.0f;
            public float minTimeSecondsIntervalToTrigger = 3.0f;
            public float maxTimeSecondsIntervalToTrigger = 6.0f;
            public float minTimeDurationSeconds = 1.0f;
            public float maxTimeDurationSeconds = 3.0f;
        }

        #region Serialized Members

        [SerializeField] protected float m_aggroRadius = 5.0f;
        [SerializeField] protected bool m_returnHomeWhenPlayerNotSeen = true;
        [SerializeField] protected float m_timeLimitToSeekTarget = 5.0f;
        [SerializeField] protected bool m_alwaysYieldToOtherBehaviors = false;
        [SerializeField] protected EYieldType m_yieldType = EYieldType.YIELD;
        [SerializeField] protected GameObject m_aggroEffect;
        [SerializeField] protected bool m_playAggroSounds = true;
        [SerializeField] private AnimatedMovementAbilityParams m_animatedMovementAbilityParams = new AnimatedMovementAbilityParams();
        [SerializeField] private MovementModificationParams m_movementModificationParams = new MovementModificationParams();

        #endregion

        /// <summary>
        /// Reused buffer that FindAIs fills on every non-forced chase start.
        /// </summary>
        private List<DungeonAI> nearbyAIs = new List<DungeonAI>();

        #region Properties

        public override string behaviorName
        {
            get { return "Chase Behavior"; }
        }

        public float aggroRadius { get { return m_aggroRadius; } }


        protected bool returnHomeWhenPlayerNotSeen { get { return m_returnHomeWhenPlayerNotSeen; } }
        protected bool alwaysYieldToOtherBehaviors { get { return m_alwaysYieldToOtherBehaviors; } }
        protected EYieldType yieldType { get { return m_yieldType; } }
        public float seekTargetTime { get { return m_timeLimitToSeekTarget; } }

        public Vector3 spawnLocation { get; set; }
        public Vector3 prevPlayerPos { get; set; }
        public Vector3 prevPlayerVel { get; set; }

        protected float timeSinceLastSeen { get; set; }
        private float lastDistSqToTarget { get; set; }
        private float timeForMoveTrigger { get; set; }
        private float timeForMoveModification { get; set; }

        private float repathTimerSeconds { get; set; }

        private float notSeenTimerSeconds { get; set; }

        // mask used for raycasting against the dungeon player to determine whether this creature can see them
        private LayerMask LOSMask { get; set; }

        private bool isChasing { get; set; }

        protected bool isYielding { get; set; }

        protected GameObject aggroEffect { get { return m_aggroEffect; } }
        protected bool playAggroSounds { get { return m_playAggroSounds; } }

        #endregion

        #region Behavior API

        void Start()
        {
            // Line-of-sight rays used when alerting nearby AIs are blocked only by colliders on
            // these layers.
            string[] losLayerNames = new string[] { "VisualObstacles", "Obstacles", "Ground", "Blocking" };
            LOSMask = LayerMask.GetMask(losLayerNames);

            // cache off the spawn location so we can return here later if needed
            spawnLocation = behaviorController.controlledDungeonAI.cachedTransform.position;

            // Seeds the previous position so the first velocity estimate is not measured from the
            // origin.
            prevPlayerPos = behaviorController.dungeonPlayerTransform.position;

            ResetTriggerTimers();
            ResetMoveModifierTimer();
        }

        void OnDisable()
        {
            Finish();
        }

        void ResetTriggerTimers()
        {
            timeForMoveTrigger = Time.time + Random.Range(m_animatedMovementAbilityParams.minTimeSecondsIntervalToTrigger, m_animatedMovementAbilityParams.maxTimeSecondsIntervalToTrigger);
        }

        void ResetMoveModifierTimer()
        {
            timeForMoveModification = Time.time + Random.Range(m_movementModificationParams.minTimeSecondsIntervalToTrigger, m_movementModificationParams.maxTimeSecondsIntervalToTrigger);
        }

        public override bool CanExecuteBehavior()
        {
            // notSeenTimerSeconds keeps the behavior eligible for about 5 seconds after sight is
            // lost, counted down by frame time.
            bool seenThisLastFrame = canSeePlayer();
            if (seenThisLastFrame)
            {
                notSeenTimerSeconds = 5;
            }
            else
            {
                notSeenTimerSeconds -= Time.deltaTime;
            }
            // && binds tighter than ||, so isChasing or forceAggro make this true even when
            // creature aggro is disabled globally.
            bool result = (seenThisLastFrame || notSeenTimerSeconds > float.Epsilon) && !Singleton<GlobalVars>.Instance.disableDungeonCreatureAggro || isChasing || behaviorController.forceAggro;

            if(!result)
            {
                // Dropping minAggroDistance here means an aggro floor set from outside only lasts
                // while this behavior stays eligible.
                behaviorController.minAggroDistance = 0f;
            }

            return result;
        }

        public override void StartBehavior()
        {
            // don't end the behavior if we're yielding to yourself. We'll essentially stay out in our current move position until we have the opportunity to grab the player again.
            if(!isYielding)
            {
                //still call the base EndBehavior to reset unchanging behavior params.
                base.EndBehavior();
                // The base EndBehavior/StartBehavior pair resets movement and rebinds aiPath to
                // the shared move target before the first target is set.
                base.StartBehavior();
                SetMoveTarget(behaviorController.dungeonPlayerTransform.position, true);
                aiPath.UpdatePath();
                if (!behaviorController.forceAggro)
                {
                    // Skipped for forced aggro so an alerted AI does not alert others in turn,
                    // which keeps the alert from chaining outward.
                    BCDungeon.DungeonMaster.Instance.currentDungeon.FindAIs(nearbyAIs, behaviorController.controlledDungeonAI.cachedTransform.position, m_aggroRadius, true);
                    Vector3 pos = behaviorController.controlledDungeonAI.cachedTransform.position;
                    foreach (DungeonAI ai in nearbyAIs)
                    {
                        Vector3 forceAggroPos = ai.cachedTransform.position;
                        Vector3 aggroRay = forceAggroPos - pos;

                        //raycast to check LOS to target from the first creature
                        if (ai != behaviorController.controlledDungeonAI && !Physics.Raycast(pos + Vector3.up, aggroRay.normalized, aggroRay.magnitude, LOSMask))
                        {
                            ai.ForceAggro(pos);
                        }
                    }
                }
            }

            // reset on start
            lastDistSqToTarget = -1.0f;
            // With lastDistSqToTarget at -1, any squared distance is larger, so the first update
            // always repaths.
            repathTimerSeconds = 0.0f;
            isMoving = false;

            ResetTriggerTimers();
            ResetMoveModifierTimer();

            prevPlayerPos = behaviorController.dungeonPlayerTransform.position;

            if (!isYielding)
            {
                // play aggro anim and sound
                if (behaviorController.controlledDungeonAI.visualAnimator.IsValid())
                {
                    if (playAggroSounds)
                    {
                        AkSoundEngine.PostEvent("en_aggro", behaviorController.controlledDungeonAI.gameObject);
                        string aggroSoundName = (behaviorController.controlledDungeonAI.selectedDungeonFighterRecord.alertSoundName);
                        if (aggroSoundName != null && !aggroSoundName.Blank())
                        {
                            AkSoundEngine.PostEvent(aggroSoundName, behaviorController.controlledDungeonAI.gameObject);
                        }
                    }

                    behaviorController.controlledDungeonAI.visualAnimator.SetTrigger("EnemyAlert");
                }
                if (aggroEffect != null)
                {
                    Effects.SpawnEffect(aggroEffect, behaviorController.controlledDungeonAI.gameObject);
                }

                // dungeon AI begin chase event
                GenericContainer container = new GenericContainer();
                container.Set<DungeonAI>("dungeonAI", behaviorController.controlledDungeonAI);
                Singleton<SimpleEventSystem>.Instance.NotifyEvent("dungeonAIBeginChase", container);
            }
            
            // after iterating through yields and determining whether or not to exit or finish, we can reset yield bool now.
            isYielding = false;

            // get the last known location of the target, for the searching AND the forced aggro behavior
            if (behaviorController.forceAggro)
            {
                // forceAggro is one-shot: it is cleared once consumed, and isChasing keeps
                // CanExecuteBehavior true afterwards.
                SetMoveTarget(behaviorController.forceAggroTarget);
                behaviorController.forceAggro = false;
                isChasing = true;
            }
        }

        // Update needs to NOT be used by this behavior. we'll handle intialization checks in PreUpdate, as it needs to be called for all behaviors before UpdateBehavior happens.
        public override void PreUpdate()
        {
            base.PreUpdate();
            // Clearing isYielding every frame means a yield only spares the chase state until the
            // next PreUpdate.
            isYielding = false;
            behaviorController.controlledDungeonAI.aiPath.pathType = EPathType.Normal;
        }

        // Update needs to NOT be used by this behavior. we'll handle intialization checks in PreUpdate, as it needs to be called for all behaviors before UpdateBehavior happens.
        public override EBehaviorUpdateStatus UpdateBehavior()
        {
            base.UpdateBehavior();

            // if the player's null, just revert to idle
            if (BehaviourSingleton<DungeonPlayer>.Instance == null || BehaviourSingleton<DungeonPlayer>.Instance.isDead)
            {
                SetMoveTarget(behaviorController.controlledDungeonAI.cachedTransform.position);
                return Finish();
            }

            // cache information about current positioning and the player's position
            Vector3 playerPos = behaviorController.dungeonPlayerTransform.position;
            // prevPlayerPos is only refreshed while the player is seen, so after a gap this spans
            // several frames. Example: 0.2 units over a 0.02 s fixed step gives 10 units/s.
            Vector3 playerVel = (playerPos - prevPlayerPos) / Time.fixedDeltaTime;
            isChasing = true;
            Vector3 pos = behaviorController.controlledDungeonAI.cachedTransform.position;
            Vector3 fullDiff = playerPos - pos;

            // determine whether or not we need to re-path to target the player's current position
            repathTimerSeconds -= Time.deltaTime;
            float distSquared = fullDiff.sqrMagnitude;
            // Repath when the 0.25 s timer runs out, when the player is farther than at the last
            // seen update, or when within 1 unit (squared 1) of the current move target.
            bool repath = (repathTimerSeconds <= float.Epsilon) || (distSquared > lastDistSqToTarget) || (pos - moveTargetTransform.position).sqrMagnitude <= 1.0f;
                        
            // if the player's visible, ensure that we continue to target their position if they're no longer at the original target position.
            if (canSeePlayer())
            {
                // reset target timer
                timeSinceLastSeen = 0.0f;
                prevPlayerPos = playerPos;

                // determine whether or not to re-path towards the player's position
                if (repath)
                {
                    // because we limit the usage of repathing, we say that we're 'accurate' for about a quarter of a second afterwards (so a reasonable distance covered, but moving in a stiff manner, not repathing all the time)
                    repathTimerSeconds = 0.25f;

                    // if moving away from the player, target their direct spot (so they can approach the player and retarget instead of just stopping in their place when moving away from the player).
                    if (Vector3.Dot(fullDiff, playerVel) < 0.0f)
                    {
                        playerVel = Vector3.zero;
                    }
                    // though if the player's direction changes, we ignore direction completely since we can't predict effectively.
                    playerVel = Vector3.ClampMagnitude(playerVel, 3.0f);
                    Vector3 diff = fullDiff + playerVel;

                    // Dot product of the normalizes is how oblique (and what sign) the two vectors are [-1, 1]...
                    // This approach finds the length of the diff vector if a line were drawn from the head of the current position vector to the head of the player's position vector.
                    // This allows the current position of the agent to head towards the actual spot of the player, while accounting for direction of movement change.
                    Vector3 invDiff = new Vector3(1.0f / (diff.x == 0.0f ? 1.0f : diff.x), 1.0f / (diff.y == 0.0f ? 1.0f : diff.y), 1.0f / (diff.z == 0.0f ? 1.0f : diff.z));
                    // Example: fullDiff (4,0,2) and velocity (2,0,0) give diff (6,0,2) and invDiff
                    // (1/6,1,1/2). The factor is 4/6 + 1 = 1.67, so the target sits 1.67 units
                    // ahead of the player on x.
                    float playerPosFactor = Mathf.Abs(Vector3.Dot(fullDiff, invDiff));

                    // We oversubscribe (.5x amount) to the player's direct position, to allow us to seek them a bit easier and overshoot (if using full subscription on what's the next best spot, we'll never reach them exactly)
                    Vector3 targetPos = playerPos + playerVel * playerPosFactor * .5f;
                    Vector3 directionOfNewPosition = targetPos - playerPos;

                    // find a spot to chase within the acceptance of the pathfinding system
                    targetPos = playerPos + directionOfNewPosition;

                    SetMoveTarget(targetPos, true);
                }
                // update the square magnitude of the distance to the target position to be used for several comparisons
                lastDistSqToTarget = distSquared;

                // Speed and turn scaling last durationSeconds, and the next trigger time is drawn
                // again afterwards.
                if (!m_animatedMovementAbilityParams.animTriggerName.Blank() && Time.time >= timeForMoveTrigger)
                {
                    behaviorController.controlledDungeonAI.SetSpeedScaling(m_animatedMovementAbilityParams.moveSpeedFactor, m_animatedMovementAbilityParams.durationSeconds);
                    behaviorController.controlledDungeonAI.SetTurnSpeedScaling(m_animatedMovementAbilityParams.turnSpeedFactor, m_animatedMovementAbilityParams.durationSeconds);
                    behaviorController.controlledDungeonAI.visualAnimator.SetTrigger(m_animatedMovementAbilityParams.animTriggerName);
                    ResetTriggerTimers();
                }

                if (m_movementModificationParams.hasDirectMoveModification && Time.time >= timeForMoveModification)
                {
                    float modificationDuration = Random.Range(m_movementModificationParams.minTimeDurationSeconds, m_movementModificationParams.maxTimeDurationSeconds);
                    behaviorController.controlledDungeonAI.SetSpeedScaling(m_movementModificationParams.moveSpeedFactor, modificationDuration);
                    behaviorController.controlledDungeonAI.SetTurnSpeedScaling(m_movementModificationParams.turnSpeedFactor, modificationDuration);

                    ResetMoveModifierTimer();
                }
                // else the player's no longer visible, check for other possible options of behavior
            }
            else if (timeSinceLastSeen > seekTargetTime && returnHomeWhenPlayerNotSeen)
            {
                SetMoveTarget(spawnLocation);

                if (MoveComplete())
                {
                    return Finish();
                }
            }
            else if(MoveComplete())
            {
                // Search time accumulates only while the creature stands at its path end without
                // sight, not while it is travelling.
                timeSinceLastSeen += Time.deltaTime;

                // exit if we've passed the target (search) time
                if (timeSinceLastSeen > seekTargetTime && !returnHomeWhenPlayerNotSeen)
                {
                    return Finish();
                }
                // if not, keep trying to target the player's last slippery position
                else if (repath)
                {
                    // because we limit the usage of repathing, we say that we're 'accurate' for about a quarter of a second afterwards (so a reasonable distance covered, but moving in a stiff manner, not repathing all the time)
                    repathTimerSeconds = 0.25f;
                    // Heads to the last position where the player was seen.
                    SetMoveTarget(prevPlayerPos);
                }
            }

            // if set to always yield, handle appropriately
            if (alwaysYieldToOtherBehaviors)
            {
                // Yield types other than the two handled here fall through to CONTINUE.
                if (yieldType == EYieldType.YIELD)
                {
                    isYielding = true;
                    return EBehaviorUpdateStatus.YIELD;
                }
                else if (yieldType == EYieldType.FINISH_ON_CHANGE)
                {
                    isYielding = true;
                    return EBehaviorUpdateStatus.FINISH_ON_CHANGE_YIELD;
                }
            }
            isYielding = false;
            return EBehaviorUpdateStatus.CONTINUE;
        }

        // end gets called whenever a different behavior is going to execute this frame. start is the InitializeBehavior, so any time a new behavior is coming in, you'll get that new behavior's InitializeBehavior method call, and this behavior's EndBehavior method call.
        public override void EndBehavior()
        {
            // A yielding end keeps isChasing and the current movement, so a later StartBehavior
            // resumes without replaying the aggro alert.
            if (!isYielding)
            {
                base.EndBehavior();
                isChasing = false;
            }
            isYielding = false;
        }

        #endregion

        #region Utility

        /// <summary>
        /// Clears all chase state. It is also run from OnDisable so a disabled creature does not
        /// stay in chase mode.
        /// </summary>
        EBehaviorUpdateStatus Finish()
        {
            timeSinceLastSeen = 0;
            isMoving = false;
            isYielding = false;
            isChasing = false;
            return EBehaviorUpdateStatus.FINISHED;
        }

        /// <summary>
        /// Range is aggroRadius times the AI's multiplier, doubled while chasing, and never below
        /// minAggroDistance. Example: 5 × 1.2 = 6, or 12 while chasing; with a floor of 15 it
        /// becomes 15.
        /// </summary>
        protected bool canSeePlayer()
        {
            // if already chasing or lost the super instint to home in the target, then we need to be much closer to be non-visible/lost.
            // this gives the creature a much better chance of seeing you (though it may not seem as evident as non-chasing)

            float modifiedRange = aggroRadius * behaviorController.controlledDungeonAI.aggroRangeMultiplier;
            if (isChasing)
            {
                modifiedRange *= 2.0f;
            }

            modifiedRange = Mathf.Max(behaviorController.minAggroDistance, modifiedRange);

            // if the player's outside aggro radius, then check whether the player is completely outside the peripheral check or within it.
            return behaviorController.CanSeePlayer(modifiedRange);
        }

        #endregion
    }
}
