using UnityEngine;
using System;

namespace BC.AI {
	/// <summary>
	/// Dungeon AI Behavior that teleports a creature to a random position around the Dungeon Player;
	/// Supports away/arrive animation triggers and effects, with a cooldown after arriving;
	/// </summary>
	public class TeleportBehavior : MonoBehaviour, ICreatureBehavior {

        [SerializeField]
        private float m_minTeleportArrivalCooldownTimeSeconds;					// Min cooldown time to wait after teleporting
        [SerializeField]
        private float m_maxTeleportArrivalCooldownTimeSeconds;					// Max cooldown time to wait after teleporting

        [SerializeField]
        private string m_animationAwayTriggerName = null;						// Animation when teleporting away
        [SerializeField]
        private string m_animationArriveTriggerName = null;						// Animation when teleporting towards player
        [SerializeField]
        private GameObject m_teleportAwayEffectPrefab = null;					// Prefab/object to generate when teleporting away
        [SerializeField]
        private GameObject m_teleportArriveEffectPrefab = null;				    // Prefab/object to generate when teleporting towards player

        [SerializeField]
        private float m_aggroRadius = 3.0f;										// Range to aggroRadius the player

        [SerializeField]
        private float m_minDistanceFromPlayer = 1.0f;							// Min distance away from player to teleport
        [SerializeField]
        private float m_maxDistanceFromPlayer = 5.0f;							// Max distance away from player to teleport

        [SerializeField]
        private AIBehaviorTimer m_timer = new AIBehaviorTimer();				// Timer for time to wait between teleports

        public Transform cachedTransform { get; private set; }					// Cached transform to use for internal movements
        private AIBehavior behaviorController { get; set; }                     // Cached AIBehavior component which can be used to control higher-level behaviors
        private Collider aiCollision { get; set; }								// Cached collider instance for the Creature

        private float cooldownTimeSeconds { get; set; }							// Cooldown timer between teleports
        private bool isAnimating { get; set; }

        /// <summary>
        /// The timer is armed at once, so teleporting depends only on sight and distance from the
        /// start.
        /// </summary>
        private void Awake() {
            cooldownTimeSeconds = 0.0f;
            isAnimating = false;
            cachedTransform = transform;
            behaviorController = gameObject.GetComponent<AIBehavior>();
            m_timer.SetNextActivationTime();
        }

        private void Start()
        {
            // Uses the first Collider found under the AI. It is disabled during the teleport and
            // restored on finish or in EndBehavior.
            aiCollision = behaviorController.controlledDungeonAI.GetComponentInChildren<Collider>();
        }

		/// <summary>
		/// Behavior name, for debugging purposes
		/// </summary>
        public string behaviorName
        {
            get
            {
                return "Teleport Behavior";
            }
        }

		/// <summary>
		/// Behavior precondition to execute and begin the behavior
		/// </summary>
        public bool CanExecuteBehavior()
        {
            // Animation or cooldown in progress keeps the behavior selected until the sequence
            // ends. A new teleport needs the timer, sight within m_aggroRadius, and more than the
            // minimum distance (squared compare, e.g. a minimum of 2 needs a squared distance
            // above 4).
            if (isAnimating || cooldownTimeSeconds > 0.0f
                    || (m_timer.IsTime()       // Time to teleport?
                    && behaviorController.CanSeePlayer(m_aggroRadius)   // See player?
                    && behaviorController.DistanceSqToPlayer() > m_minDistanceFromPlayer * m_minDistanceFromPlayer))   // Enough space from player?
                return true;
            return false;
        }

		/// <summary>Behavior life-cycle; called when this behavior starts</summary>
		public void StartBehavior() { }

		/// <summary>Unity life-cycle; called before behavior update</summary>
		public void PreUpdate() { }

		/// <summary>Behavior life-cycle; called during the behavior update</summary>
		public EBehaviorUpdateStatus UpdateBehavior() {
            // The cooldown path returns FINISHED without restoring collision or clearing
            // isAnimating. EndBehavior does both.
            if (cooldownTimeSeconds > 0.0f) {
                cooldownTimeSeconds -= Time.deltaTime;

                if (cooldownTimeSeconds <= 0.0f) {
                    return EBehaviorUpdateStatus.FINISHED;
                }
                else {
                    return EBehaviorUpdateStatus.CONTINUE;
                }
            }

	        Transform playerTransform = BehaviourSingleton<DungeonPlayer>.InstanceNoCreate.cachedTransform;

	        aiCollision.enabled = false;

	        // Set move-away animation
	        if (!m_animationAwayTriggerName.Blank() && !isAnimating) {
                behaviorController.StopMovement();
		        Animator anim = behaviorController.controlledDungeonAI.visualAnimator;
		        if (anim.IsValid()) {
			        isAnimating = true;
                    behaviorController.controlledDungeonAI.LookAt(cachedTransform.forward);
			        anim.SetTrigger(m_animationAwayTriggerName);
		        }
            }

	        // The away effect spawns only when no away animation started, so it replaces the
	        // animation rather than joining it.
	        if (m_teleportAwayEffectPrefab != null && !isAnimating) {
		        GameObject awayEfObj = Instantiate(m_teleportAwayEffectPrefab, cachedTransform.position, cachedTransform.rotation) as GameObject;
		        awayEfObj.transform.SetParent(cachedTransform.parent.parent);
            }

	        if (isAnimating && !behaviorController.controlledDungeonAI.visualTriggers.aiBehaviorAnimationDone) {
		        return EBehaviorUpdateStatus.CONTINUE;
	        }
	        // Consuming the flag stops a stale signal from skipping the next away animation.
	        behaviorController.controlledDungeonAI.visualTriggers.aiBehaviorAnimationDone = false;

	        Vector3 playerPos = playerTransform.position;
            Vector2 randomUnitCircle = UnityEngine.Random.insideUnitCircle;
            // Normalizing puts the arrival on a ring around the player at the player's height. For
            // example, a minimum of 1 and a maximum of 5 lands 1 to 5 units away, before any
            // navmesh snap.
            randomUnitCircle.Normalize();
            randomUnitCircle *= UnityEngine.Random.Range(m_minDistanceFromPlayer, m_maxDistanceFromPlayer);

	        Vector3 targetPos = playerPos;
            targetPos.x += randomUnitCircle.x;
            targetPos.z += randomUnitCircle.y;

	        // Snap to navmesh if we can
	        if (Singleton<GlobalVars>.Instance.enablePathfinding == true) {
		        Pathfinding.RecastGraph recastNavmesh = AstarPath.active.graphs[0] as Pathfinding.RecastGraph;
		        if (recastNavmesh != null) {
                    Pathfinding.NNConstraint nnconstraint = new Pathfinding.NNConstraint();
                    nnconstraint.distanceXZ = false;
                    nnconstraint.walkable = true;
                    // Snapping can move the target closer to the player than
                    // m_minDistanceFromPlayer.
                    targetPos = recastNavmesh.GetNearest(targetPos, nnconstraint, recastNavmesh.GetNearest(playerPos).node).clampedPosition;
                }
            }

            behaviorController.controlledDungeonAI.charController.Teleport(targetPos);
            // Keeps the move target at the arrival point so later movement does not head back to
            // the old spot.
            behaviorController.moveTargetTransform.position = targetPos;

            // Init move-towards animation
	        if (!m_animationArriveTriggerName.Blank()) {
		        Animator anim = behaviorController.controlledDungeonAI.visualAnimator;
		        if (anim.IsValid()) {
			        isAnimating = true;
			        anim.SetTrigger(m_animationArriveTriggerName);
		        }
            }

	        if (m_teleportArriveEffectPrefab != null) {
		        GameObject destObj = Instantiate(m_teleportArriveEffectPrefab, targetPos, cachedTransform.rotation) as GameObject;
		        destObj.transform.SetParent(cachedTransform.parent.parent);
            }

	        // If both cooldown bounds are 0 (the defaults), the behavior finishes in this same
	        // update and collision is restored right away.
	        cooldownTimeSeconds = UnityEngine.Random.Range(m_minTeleportArrivalCooldownTimeSeconds, m_maxTeleportArrivalCooldownTimeSeconds);
	        if (cooldownTimeSeconds > 0.0f) {
		        return EBehaviorUpdateStatus.CONTINUE;
            }

	        isAnimating = false;
	        aiCollision.enabled = true;
	        return EBehaviorUpdateStatus.FINISHED;
        }

		/// <summary>Behavior life-cycle; called when this behavior ends</summary>
		public void EndBehavior() {
	        // This re-enables collision for every exit path, including the cooldown path.
	        aiCollision.enabled = true;
	        isAnimating = false;
	        m_timer.SetNextCooldownTime();
        }
        
	}

}
