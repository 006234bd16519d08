using UnityEngine;
using BC;
using Pathfinding;

namespace BC.AI {
    /////////////////////////
    //
    /// <summary>
    /// Dungeon AI Behavior for creating a specified Prefab/GameObject within the Dungeon Level at some target location;
    /// Can also fire multiple objects as a Burst;
    /// Supports animation triggers;
    /// Supports a variety of targeting techniques, including weighted towards the Dungeon Player;
    /// Use `EWC filters` to assign this to a creature/AI;
    /// </summary>
    public class SpawnObjectBehavior : MonoBehaviour, ICreatureBehavior {
        /// <summary>Describes when this behavior will be able to activate</summary>
        public enum EActivationCondition : int {
            Always,
            PlayerVisible,
            WhenDamaged
        }

        /// <summary>Where the self-spanwed Game Object will be generated relative to the category of this AI</summary>
        public enum ETarget : int {
            InPlace,
            SelfRandom,
            SelfBehind,
            SelfTowardsPlayer,
            PlayerCurrentPosition,
            PlayerPredictPosition,
            SelfForward
        }

        /// <summary>Parameters that describe how this behavior will be triggered</summary>
        [System.Serializable]
        public class ActivationParams {
            /// <summary>
            /// Counted in Finished. Once reached, CanExecuteBehavior refuses new activations,
            /// though it still lets a pending animation or wait finish.
            /// </summary>
            public int maxActivations = 1;
            public AIBehaviorTimer timer = new AIBehaviorTimer();
        }

        /// <summary>Parameters that describe how the Dungeon projectile will be generated</summary>
        [System.Serializable]
        public class SelfTargetParams {
            public bool parentObjectsToAI;
            public float minActivationDistance = 1.0f;
            public float maxActivationDistance = 5.0f;
        }

        /// <summary>Parameters that describe how the Dungeon projectile will predict where the Player will be</summary>
        [System.Serializable]
        public class PredictiveTargetParams {
            public int targetRandomArcOffsetDegrees = 0;
            public float timeSecondsAheadOfPlayer = 1.0f;
        }

        /// <summary>Parameters that describe how this behavior should produce a projectile (if applicable)</summary>
        [System.Serializable]
        public class ProjectileParams {
            public bool isProjectile;
            public bool fireBurst;
            public bool fireOnGround;
            public int burstQuantity = 1;
            public float timeSecondsBetweenShots = 0.1f;
        }

        /// <summary>Parameters that describe how this behavior will trigger creature animations</summary>
        [System.Serializable]
        public class AnimationParams {
            public string boneAttachName;
            public string triggerName;
            public float postAnimationWaitTimeSeconds = 0.0f;
            public bool isAnimated = false;
        }

        [SerializeField]
        private GameObject m_spawnObjectPrefab = null;					    // Prefab to spawn at target
        [SerializeField]
        private ETarget m_target = ETarget.InPlace;						    // Target for spawned object

        [SerializeField]
        public EActivationCondition m_activationCondition;					// Whether or not the activation timer only starts when damaged      
        [SerializeField]
        private ActivationParams m_activationParams = new ActivationParams();   // How to go about triggering this behavior over time
        [SerializeField]
        private SelfTargetParams m_selfTargetingParams = new SelfTargetParams();// How to target the self when instantiating a game object
        [SerializeField]
        private PredictiveTargetParams m_predictiveTargetParams = new PredictiveTargetParams(); // How to try and predict where the player will be when generating an object

        [SerializeField]
        private float m_aggroRange = 5.0f;									// Range to specify being able to interact with the player
        [SerializeField]
        private float m_expandedAggroRangePostSpawn = 5.0f;					// Range to use post-activation (e.g., so the AI can chase the player after spawning an object)

        [SerializeField]
        private float m_randomOffsetRadius;									// Radius for a randomized offset when trying to target the Player
        [SerializeField]
        private Vector3 m_spawnOffset = new Vector3(0, 1, 0);				// Offset position for where the game object will be instantiated

        [SerializeField]
        private ProjectileParams m_projectileParams = new ProjectileParams(); // How to produce game object instances as projectiles/bursting projectiles

        [SerializeField]
        private AnimationParams m_animationParams = new AnimationParams();  // Parameters to describe animation for producing projectiles (if applicable)

        [SerializeField]
        private LayerMask m_groundCollisionMask;							// Layer to filter ground collision results for spawning target objects on the ground
        [SerializeField]
        private bool m_raycastForGround = false;							// Whether to raycast for the Ground Collider
        [SerializeField]
        private bool m_snapTargetPosToNavmesh = false;						// Whether to snap game object instance to the first valid Terrain position

        [SerializeField]
        private bool m_rotateTowardsPlayer = true;							// Whether or not to rotate the AI to face the player direction

        private bool m_damageTaken = false;									// Whether or not this AI has taken damage (if applicable)

        /// <summary>Transform to attach any dungeon projectiles to during instantiation</summary>
        private Transform attachTransform { get; set; }
        /// <summary>Cached AIBehavior component which can be used to control higher-level behaviors</summary>
        public AIBehavior behaviorController { get; private set; }

        /// <summary>Number of activations/invocations of this behavior</summary> 
        private int numActivations { get; set; }                  
        /// <summary>Time until the next burst shot will be fired</summary>
        private float timeSecondsForNextBurstShot { get; set; }   
        /// <summary>Internal timer variable for animations</summary>
        private float postAnimWaitTime { get; set; }              
        /// <summary>Number of burst shots already fired (if applicable)</summary>
        private int numBurstShotsFired { get; set; }              
        /// <summary>Whether or not this behavior is animating</summary>
        private bool isAnimating { get; set; }                    
        /// <summary>Whether or not this behavior is bursting</summary>
        private bool isBursting { get; set; }
        /// <summary>Whether or not this behavior has set a time to be activated</summary>
        private bool hasSetActivationTime { get; set; }

		/// <summary>
		/// Alerts behavior that it has been damaged;
		/// Primarily used when dependent on HP changes to set a time when the behavior can activate again;
		/// </summary>
        public bool damageTaken {
            get {
                return m_damageTaken;
            }

            // hasSetActivationTime is cleared only in Awake, so only the first damage arms the
            // timer. After that, Finished's SetNextCooldownTime paces activations.
            set {
                m_damageTaken = value;

                if (m_damageTaken && m_activationCondition == EActivationCondition.WhenDamaged && !hasSetActivationTime) {
                    m_activationParams.timer.SetNextActivationTime();
		            hasSetActivationTime = true;
                }
            }
        }

		/// <summary>Initializes this component before Gameplay starts; discovers the `AIBehavior` component</summary>
		private void Awake() {
            postAnimWaitTime = 0.0f;
            hasSetActivationTime = false;

            isAnimating = false;
            isBursting = false;

            timeSecondsForNextBurstShot = 0.0f;
            numBurstShotsFired = 0;
            numActivations = 0;

	        // With Always, the timer is armed immediately instead of waiting for sight or damage.
	        if (m_activationCondition == EActivationCondition.Always) {
		        m_activationParams.timer.SetNextActivationTime();
		        hasSetActivationTime = true;
	        }

            behaviorController = gameObject.GetComponent<AIBehavior>();
        }

		/// <summary>Handler for the `MonoBehaviour.Start` function; Used to locate attachment bones (if applicable)</summary>
		private void Start() {
            // The spawn bone is looked up only when a bone name is configured. Otherwise
            // attachTransform stays null and the AI position plus m_spawnOffset is used.
            if (!m_animationParams.boneAttachName.Blank()) {
                attachTransform = behaviorController.controlledDungeonAI.gameObject.FindChildByName(m_animationParams.boneAttachName, true).transform;
            }
        }
          
		/// <summary>Behavior name, for debugging purposes</summary>
        public string behaviorName
        {
            get
            {
                return "Dungeon Skill Behavior";
            }
        }

		/// <summary>Behavior condition for when this behavior may activate</summary>
        public bool CanExecuteBehavior()
        {
            // Cleared on every call and set again only by the PlayerVisible branch while the
            // player is seen.
            behaviorController.isWaitingToShoot = false;

	        // An animation or post-animation wait in progress keeps this behavior selected so it
	        // can complete, even past maxActivations. A stun drops the animation flag but still
	        // returns true for this call.
	        if (postAnimWaitTime > 0.0f || isAnimating) {
		        if (behaviorController.controlledDungeonAI.stunDuration > 0.0f) {
			        // Ignore!
			        isAnimating = false;
		        }
		        return true;
            }

	        if (numActivations >= m_activationParams.maxActivations) {
		        return false;			// already did as many skills as we could, bail
            }

	        if (m_activationCondition == EActivationCondition.PlayerVisible) {
		        bool canSee = behaviorController.CanSeePlayer(m_aggroRange);

		        if (canSee) {
			        // See the Player; get ready to fire
			        if (!hasSetActivationTime) {
				        m_activationParams.timer.SetNextActivationTime();
				        hasSetActivationTime = true;
			        }

			        behaviorController.isWaitingToShoot = true;
		        }

		        // Firing needs both sight and the timer. When it fires, the AI's aggro distance
		        // widens to m_expandedAggroRangePostSpawn.
		        var isTime = canSee && m_activationParams.timer.IsTime();

		        if (isTime) {
			        // Overrides pursue/attack range so they can go after the player
			        behaviorController.minAggroDistance = m_expandedAggroRangePostSpawn;
                }

		        return isTime;
            }
            else if (m_activationCondition == EActivationCondition.WhenDamaged) {
		        // In this condition, the Dungeon Skill is activated (starts the internal timer) 
		        // with the next call to SpawnObjectBehavior.damageTaken when it's set to true (see above)            
		        return damageTaken && m_activationParams.timer.IsTime();
            }
            else {
		        return m_activationParams.timer.IsTime() || behaviorController.isWaitingToShoot;
            }
        }

		/// <summary>Behavior life-cycle; called when this behavior starts</summary>
		public void StartBehavior() {}

		/// <summary>Unity life-cycle; called before behavior update</summary>
		public void PreUpdate() {}

		/// <summary>Behavior life-cycle; called during the behavior update</summary>
		public EBehaviorUpdateStatus UpdateBehavior() {
            Transform thisTransform = behaviorController.controlledDungeonAI.cachedTransform;
            Transform playerTransform = behaviorController.dungeonPlayerTransform;
		
            // Rotates object towards player, tricks client into thinking the dungeon projectile has created itself facing the player
            var playerPos = playerTransform.position;
            var targetPos = thisTransform.position;

	        if (m_rotateTowardsPlayer) {
                behaviorController.controlledDungeonAI.LookAt(playerPos);
		        // Below a dot of 0.85 (about 32 degrees off), the AI keeps turning and spawns
		        // nothing. This is skipped once an animation has started or its spawn flag has
		        // fired, so turning cannot stall a sequence already under way.
		        if (Vector3.Dot(thisTransform.forward.normalized, (playerPos - targetPos).normalized) < 0.85f && 
                    !isAnimating && 
                    !behaviorController.controlledDungeonAI.visualTriggers.activateAISpawnObject) {
					return EBehaviorUpdateStatus.CONTINUE;	
				}
            }

            // postAnimWaitTime is an absolute Time.time deadline set after the animation. A wait
            // of 0 still sets it to the current time, which makes the update return CONTINUE once
            // and finish on the next call.
            if (postAnimWaitTime > 0.0f && !isBursting) {
                if (postAnimWaitTime > Time.time) {
                    behaviorController.SetMovementIdle();
                    return EBehaviorUpdateStatus.CONTINUE;
                }
                else {
                    return Finished();
                }
            }

            // Skipped during a burst, so the animation plays once per burst rather than once per
            // shot.
            if (m_animationParams.isAnimated && !isBursting) {
                if (!isAnimating) {
                    // Pins the move target to the AI's own position so it stays put while
                    // animating.
                    behaviorController.moveTargetTransform.position = targetPos;
                    behaviorController.StopMovement();
                    isAnimating = true;
                    behaviorController.controlledDungeonAI.visualAnimator.SetTrigger(m_animationParams.triggerName);
                }

                if (!behaviorController.controlledDungeonAI.visualTriggers.activateAISpawnObject) {
                    return EBehaviorUpdateStatus.CONTINUE;
                }

                // Consuming the flag means the next activation waits for a fresh signal.
                isAnimating = false;
                behaviorController.controlledDungeonAI.visualTriggers.activateAISpawnObject = false;
                postAnimWaitTime = Time.time + m_animationParams.postAnimationWaitTimeSeconds;
                behaviorController.controlledDungeonAI.visualAnimator.ResetTrigger(m_animationParams.triggerName);
            }

            // Calculates a Transform to produce a Dungeon Projectile or interactable dungeon object (8D8, etc)
		    Vector3 skillPosition = Vector3.zero;
            Quaternion skillRotation = Quaternion.identity;
		    bool parentsObjectToAI = false;
		
		    switch (m_target) {
			    case ETarget.PlayerCurrentPosition:
				    skillPosition = playerPos + m_spawnOffset;

				    skillRotation = Quaternion.LookRotation((playerPos - targetPos).normalized, thisTransform.up);
				    break;
			    case ETarget.PlayerPredictPosition:
				    Vector3 playerMoveDir = BehaviourSingleton<DungeonPlayer>.Instance.moveDir;
				    float playerMoveSpeed = BehaviourSingleton<DungeonPlayer>.Instance.moveSpeed;
				
                    DungeonProjectile skillShot = m_spawnObjectPrefab.GetComponent<DungeonProjectile>();
                    if (m_projectileParams.isProjectile && skillShot != null)
				    {
					    float projSpeed = skillShot.velocity;
					    // Travel time is distance over the speed difference. For example, a
					    // distance of 10 with player speed 3 and projectile speed 8 gives 2 s, so
					    // the aim point is 3 × 0.8 × 2 = 4.8 units ahead of the player.
					    float guessTimeToTravel = (thisTransform.position - playerPos).magnitude / Mathf.Abs(playerMoveSpeed - projSpeed);
					    Vector3 desiredProjectileEndPos = playerPos + (playerMoveDir * playerMoveSpeed * 0.8f * guessTimeToTravel);
					
					    Vector3 directionToProjectileEnd = (desiredProjectileEndPos - targetPos).normalized;
					
					    // The setting is the full arc width, so 30 degrees gives a random yaw
					    // within ±15 degrees around the world up axis.
					    float randomArcMaxHalfDegrees = m_predictiveTargetParams.targetRandomArcOffsetDegrees * 0.5f;
					    Vector3 randomDirection = Quaternion.AngleAxis(Random.Range(-randomArcMaxHalfDegrees, randomArcMaxHalfDegrees), Vector3.up) * directionToProjectileEnd;
					
					    if (m_projectileParams.fireOnGround)
					    {
						    // Aim projectile at point on the ground
						    skillPosition = desiredProjectileEndPos + randomDirection;
					    }
					    else
					    {
						    // Fly projectile off in a random direction
						    skillPosition = desiredProjectileEndPos + (randomDirection * 100.0f);
					    }
				    }
				    else
				    {
					    // Without projectile data, the lead is plain speed times time. For
					    // example, speed 4 for 1 s puts the target 4 units ahead of the player.
					    skillPosition = playerPos + (playerMoveDir * playerMoveSpeed * m_predictiveTargetParams.timeSecondsAheadOfPlayer);
				    }

				    skillPosition += m_spawnOffset;

				    skillRotation = Quaternion.LookRotation((playerPos - skillPosition).normalized, thisTransform.up);
				    break;
			    case ETarget.SelfBehind:
				    skillPosition = targetPos - (thisTransform.forward * Random.Range(m_selfTargetingParams.minActivationDistance, m_selfTargetingParams.maxActivationDistance)) + m_spawnOffset;
				    skillRotation = Quaternion.LookRotation(-thisTransform.forward, thisTransform.up);
				
				    if (m_selfTargetingParams.parentObjectsToAI)
				    {
					    parentsObjectToAI = true;
				    }
				    break;
			    case ETarget.SelfForward:
				    skillPosition = targetPos + (thisTransform.forward * Random.Range(m_selfTargetingParams.minActivationDistance, m_selfTargetingParams.maxActivationDistance)) + m_spawnOffset;
				    skillRotation = Quaternion.LookRotation(thisTransform.forward, thisTransform.up);
				
				    if (m_selfTargetingParams.parentObjectsToAI)
				    {
					    parentsObjectToAI = true;
				    }
				    break;
			    case ETarget.SelfRandom:
                    // insideUnitCircle is not normalized, so the final distance can fall below
                    // minActivationDistance, down to near zero.
                    Vector2 randomCircle = Random.insideUnitCircle;
                    Vector3 randomXZDirection = new Vector3(randomCircle.x, 0f, randomCircle.y);
                    randomXZDirection *= Random.Range(m_selfTargetingParams.minActivationDistance, m_selfTargetingParams.maxActivationDistance);
                    skillPosition = targetPos + randomXZDirection + m_spawnOffset;
                    skillRotation = Quaternion.LookRotation((skillPosition - targetPos).normalized, thisTransform.up);

				    if (m_selfTargetingParams.parentObjectsToAI)
				    {
					    parentsObjectToAI = true;
				    }
				    break;
			    case ETarget.SelfTowardsPlayer:
				    Vector3 dirToPlayerXZ = (playerPos - targetPos).normalized;
				    skillPosition = targetPos + (dirToPlayerXZ * Random.Range(m_selfTargetingParams.minActivationDistance, m_selfTargetingParams.maxActivationDistance)) + m_spawnOffset;
				    skillRotation = Quaternion.LookRotation(dirToPlayerXZ, thisTransform.up);
				
				    if (m_selfTargetingParams.parentObjectsToAI)
				    {
					    parentsObjectToAI = true;
				    }
				    break;
			    case ETarget.InPlace:
				    if (attachTransform != null)
				    {
					    // The bone position ignores m_spawnOffset.
					    skillPosition = attachTransform.position;
				    }
				    else 
				    {
					    skillPosition = targetPos + m_spawnOffset;
				    }
				
				    if (m_selfTargetingParams.parentObjectsToAI)
				    {
					    parentsObjectToAI = true;
				    }
				    break;
		    }
		
		    // Offsets a randomized XZ position slightly, based on the calculated target
            var randomSelfOffset = Random.Range(0f, m_randomOffsetRadius) * Random.insideUnitCircle.normalized;
            skillPosition.x += randomSelfOffset.x;
            skillPosition.z += randomSelfOffset.y;

	        if (m_raycastForGround) {
                RaycastHit hit;
                // Ground is searched from 3 units above to 2 below the target. The hit is then
                // lifted 0.1 units.
                if (Physics.Raycast(skillPosition + Vector3.up * 3.0f, Vector3.down, out hit, 5.0f, m_groundCollisionMask.value)) {
                    skillPosition = hit.point + Vector3.up * 0.1f;
                }
            }

            // Snaps a final XZ position to the first valid Nav Mesh position from here
	        if (m_snapTargetPosToNavmesh && Singleton<GlobalVars>.Instance.enablePathfinding) {
                // Only the first graph is used. The nearest walkable node is chosen by full 3D
                // distance, with the player's nearest node passed as the hint.
                RecastGraph recastNavmesh = AstarPath.active.graphs[0] as RecastGraph;
		        if (recastNavmesh != null) {
                    NNConstraint nnconstraint = new NNConstraint();
                    nnconstraint.distanceXZ = false;
                    nnconstraint.walkable = true;
                    skillPosition = recastNavmesh.GetNearest(skillPosition, nnconstraint, recastNavmesh.GetNearest(BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform.position).node).clampedPosition;
                }
            }

            // Updates logic for whether or not the projecvtile will be fired in a Burst pattern (ie, machine-gun-like)
	        if (m_projectileParams.isProjectile) {
		        if (m_projectileParams.fireBurst) {
			        // The timer counts down only for bursts. It starts at 0, so the first shot
			        // fires immediately. For example, 3 shots at 0.1 s fire at about 0, 0.1 and
			        // 0.2 s.
			        timeSecondsForNextBurstShot -= Time.deltaTime;
                }

		        bool canFire = !m_projectileParams.fireBurst || timeSecondsForNextBurstShot <= 0.0f;
		        if (canFire) {
			        // Fire another shot
			        targetPos += m_spawnOffset;
			        if (attachTransform != null) {
				        targetPos = attachTransform.position;
                    }

			        GameObject newSkill = (GameObject)Instantiate(m_spawnObjectPrefab, targetPos, Quaternion.identity);
			        SetSkillShotCaster(newSkill);
			        Transform newSkillTransform = newSkill.transform;

			        newSkillTransform.SetParent(thisTransform.parent.parent.parent);
			        // Set after parenting, so the rotation is identity relative to the new parent.
			        newSkillTransform.localRotation = Quaternion.identity;
                    
			        IProjectile projComp = newSkill.GetComponent<IProjectile>();
			        if (projComp != null) {
				        projComp.Launch(behaviorController.controlledDungeonAI.gameObject, targetPos, skillPosition, null, false);
			        }

			        if (m_projectileParams.fireBurst) {
				        timeSecondsForNextBurstShot = m_projectileParams.timeSecondsBetweenShots;
				        numBurstShotsFired += 1;
			        }
		        }

		        // A burst that has not finished returns CONTINUE without counting an activation.
		        // The last shot finishes unless a post-animation wait is still pending.
		        if (m_projectileParams.fireBurst) {
			        if (numBurstShotsFired >= m_projectileParams.burstQuantity) {
				        isBursting = false;

				        if (postAnimWaitTime > 0.0f) {
					        return EBehaviorUpdateStatus.CONTINUE;
				        }
				        else {
					        return Finished();
				        }
			        }
			        else {
				        isBursting = true;
				        return EBehaviorUpdateStatus.CONTINUE;
			        }
		        }
            }
	        else {
                // Lastly, validate the generated position against any surrounding collision, and try and avoid instantiating the object somewhere impassable
		        Vector3 desiredMove = skillPosition - targetPos;
		        var charController = behaviorController.controlledDungeonAI.charController;
		        if (m_target != ETarget.InPlace) {
			        PhysicsUtil.ValidateMovePosition(ref desiredMove, targetPos, charController.radius, 1.0f + charController.height * 0.5f, -1);
		        }

		        skillPosition = targetPos + desiredMove;

		        GameObject newSkillObject = (GameObject)Instantiate(m_spawnObjectPrefab, skillPosition, skillRotation);
		        SetSkillShotCaster(newSkillObject);

		        // Objects parented to the AI move with it. All others go under the enclosing Room.
		        if (parentsObjectToAI) {
			        // Places game object in child order under this AI
			        newSkillObject.transform.SetParent(thisTransform);
		        }
		        else {
			        // Places game object in child order under this Level
			        newSkillObject.transform.SetParent(thisTransform.gameObject.GetComponentInParent<Room>().cachedTransform);
		        }
            }
	
	        if (postAnimWaitTime > 0.0f) {
		        return EBehaviorUpdateStatus.CONTINUE;
	        }
	        else {
		        return Finished();
            }
        }

		/// <summary>Behavior life-cycle; called when this behavior ends</summary>
		public void EndBehavior() {
	        // The animation and wait state are not cleared here, so an interrupted animation makes
	        // CanExecuteBehavior request this behavior again.
	        if (m_projectileParams.fireBurst) {
		        numBurstShotsFired = 0;
		        timeSecondsForNextBurstShot = 0;
	        }
        }

		/// <summary>Common tasks for when this behavior ends;</summary>
		private EBehaviorUpdateStatus Finished() {
	        // Every completed spawn, single or burst, counts as one activation and starts the
	        // cooldown.
	        numActivations += 1;
	        isBursting = false;
	        postAnimWaitTime = 0.0f;
            behaviorController.overrideLOS_timeSeconds = m_animationParams.postAnimationWaitTimeSeconds + 0.1f;
	        m_activationParams.timer.SetNextCooldownTime();

	        // Clears the trigger in case it is still set, so the next activation does not replay
	        // the animation early.
	        if (!m_animationParams.triggerName.Blank() && behaviorController.controlledDungeonAI.visualAnimator.IsValid()) {
		        behaviorController.controlledDungeonAI.visualAnimator.ResetTrigger(m_animationParams.triggerName);
	        }

	        return EBehaviorUpdateStatus.FINISHED;
        }

		/// <summary>Assigns the given instance to monitor the Creature this behavior belongs to, for tracking skill shot casting</summary>
        private void SetSkillShotCaster(GameObject obj)
        {
		    GameObject aiObject = behaviorController.controlledDungeonAI.gameObject;

		    // Make sure the caster is associated with the skill
		    ISkillShot[] skillShots = obj.GetComponentsInChildren<ISkillShot>();
		    if (skillShots != null)
		    {
			    foreach (ISkillShot skillShot in skillShots)
			    {
				    skillShot.caster = aiObject;
			    }
		    }
        }
	}

}
