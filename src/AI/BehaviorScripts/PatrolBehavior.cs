/*
 * Drives a creature along a shared patrol path of nodes. CanExecuteBehavior claims a free path
 * within range through RequestOccupancy, and EndBehavior releases it. StartBehavior aims at the
 * nearest node. UpdateBehavior then alternates between waiting at a node and walking to the next
 * one, which setNextPatrolNode picks and setMovePos turns into a grounded move target. patrolPaths
 * is filled in Start, so CanExecuteBehavior depends on Start having run.
 */
using UnityEngine;

namespace BC.AI {
	/// Dungeon AI Behavior that makes a creature follow a specific pre-defined path of nodes;
	/// Derived from `MoveBehavior`;
	/// Uses `PatrolPath` and `PatrolNode` components for defining the path the creature will take;
	/// Best combined with `EWC filters` for when creatures should be following their paths;
	public class PatrolBehavior : MoveBehavior {

        /// <summary>
        /// True from setMovePos until the target is reached or the walk stalls; false means the
        /// creature is waiting at a node.
        /// </summary>
        private bool m_moveInProgress;   
      
        [SerializeField]
        private float m_maxPatrolPathRange = 5.0f;
        [SerializeField]
		private bool m_startTraversingNodesPositive = true;

        public override string behaviorName
        {
            get
            {
                return "Patrol Behavior";
            }
        }

        /// <summary>
        /// Gathered once in Start, so paths created later are never considered.
        /// </summary>
        private PatrolPath[] patrolPaths { get; set; }
        private PatrolPath selectedPatrolPath { get; set; }

        private Vector3 currentTarget { get; set; }
        private Vector3 lastPos { get; set; }

        private float timeSpent { get; set; }
        private float timeWithNoMove { get; set; }
        private float timeSpentWaiting { get; set; }
        private float timeToWait { get; set; }

        /// <summary>
        /// -1 means no node is chosen; UpdateBehavior finishes at once in that state.
        /// </summary>
        private int patrolNodeIdx { get; set; }

        private float maxPatrolPathRange { get { return m_maxPatrolPathRange; } }
		/// <summary>
		/// Writes back to the serialized field, and EndBehavior does not reset it, so the direction
		/// carries over into the next activation.
		/// </summary>
		private bool selectNextNodeForward { get { return m_startTraversingNodesPositive; } set { m_startTraversingNodesPositive = value; } }
        private bool movementInProgress { get { return m_moveInProgress; } set { m_moveInProgress = value; } }

        protected override void Awake() {
            base.Awake();
            patrolNodeIdx = -1;
        }

        private void Start() {
            patrolPaths = GameObject.FindObjectsOfType<PatrolPath>();
        }

        public override bool CanExecuteBehavior()
        {
            if (patrolPaths.Length > 0) {
                if (selectedPatrolPath == null || 
                    selectedPatrolPath.occupant != behaviorController.controlledDungeonAI.gameObject) {
                        // Search for a new path
                        foreach (var path in patrolPaths) {
                            // Checks run left to right, so RequestOccupancy is called only for
                            // active, valid, unoccupied paths; the first one that accepts within
                            // maxPatrolPathRange is kept.
                            if (path.gameObject.activeInHierarchy && 
                                path.isValid && 
                                !path.isOccupied && 
                                path.RequestOccupancy(behaviorController.controlledDungeonAI.cachedTransform, maxPatrolPathRange)) {
                                    selectedPatrolPath = path;
                                    return true;
                                }
                        }		
                }
                return selectedPatrolPath != null;
            }
		    return false;
        }

        public override void EndBehavior()
        {
		    base.EndBehavior();

		    // Freeing occupancy lets other creatures claim the path. The index reset makes the
		    // next StartBehavior pick the closest node again.
		    if (selectedPatrolPath != null) {
			    selectedPatrolPath.ClearOccupant();
		    }

		    selectedPatrolPath = null;
		    patrolNodeIdx = -1;
		    timeWithNoMove = 0.0f;
        }
  
        public override void StartBehavior()
        {
		    base.StartBehavior();

		    // With no selected path, getClosestPatrolNode does nothing and the index stays -1.
		    if (patrolNodeIdx < 0)
			    getClosestPatrolNode();

		    // These resets run after the node choice, so the wait time setMovePos stored for the
		    // first node becomes zero.
		    timeWithNoMove = 0.0f;
		    timeToWait = 0.0f;
		    timeSpentWaiting = 0.0f;
        }

        public override void PreUpdate() {
            base.PreUpdate();
            // timeSpent counts moving updates since the last PreUpdate; it drives the 0.2 s yield
            // below.
            timeSpent = 0.0f;
        }

        public override EBehaviorUpdateStatus UpdateBehavior()
        {
            base.UpdateBehavior();

	        if (patrolNodeIdx < 0) {
                isMoving = false;
		        return EBehaviorUpdateStatus.FINISHED;
            }
		
	        if (!movementInProgress) {
				timeSpentWaiting += Time.deltaTime;

		        // timeToWait comes from the node just reached, stored by setMovePos.
		        if (timeSpentWaiting >= timeToWait) {
			        setNextPatrolNode();
                }
                else {
			        // Still waiting to move to the next node; stay put
                    isMoving = false;
			        behaviorController.SetMovementIdle();
			        return EBehaviorUpdateStatus.YIELD;
		        }
	        }
	        else {

                // Stall threshold is half the distance expected this frame. For example, speed 4
                // and deltaTime 0.02 give 0.04, so moving less than 0.04 since the last update
                // counts as not moving.
                var moveSpeed = behaviorController.currentMoveSpeed * Time.deltaTime * 0.5f;
		        timeSpent += Time.deltaTime;

		        Vector3 newApproxPos = behaviorController.controlledDungeonAI.cachedTransform.position;
		        if (MoveComplete() == true) {
			        timeSpentWaiting = 0.0f;
			        movementInProgress = false;
		        }
		        else if ((newApproxPos - lastPos).sqrMagnitude <= moveSpeed * moveSpeed) {
			        // Didn't move very much for a while, just bail from this behavior so another
			        // can possibly be chosen.
                    timeWithNoMove += Time.deltaTime;
			        // Stall time accumulates only over consecutive slow updates, because any real
			        // movement zeroes it below.
			        if (timeWithNoMove > 5.0f) {
				        movementInProgress = false;				// don't skip moving back to where we were
                        isMoving = false;
				        return EBehaviorUpdateStatus.FINISHED;
			        }
		        }
		        else {
			        timeWithNoMove = 0.0f;
		        }

		        // Each moving update compares against the position from the previous moving
		        // update.
		        lastPos = newApproxPos;

                if (timeSpent > 0.2f) {
                    // Took some time trying to get there; yield for a while
			        return EBehaviorUpdateStatus.YIELD;
		        }
            }

            return EBehaviorUpdateStatus.CONTINUE;
        }

        private void getClosestPatrolNode() {
	        if (selectedPatrolPath != null) {
		        PatrolNode closeEnough = null;
		        float distSq = float.PositiveInfinity;
                Vector3 selfPos = behaviorController.controlledDungeonAI.cachedTransform.position;
		        int idx = 0;

		        // Linear scan; the strict < keeps the first of equally near nodes.
		        foreach (var node in selectedPatrolPath.patrolNodes) {
			        float localDist = (selfPos - node.cachedTransform.position).sqrMagnitude;
			        if (localDist < distSq) {
				        patrolNodeIdx = idx;
				        closeEnough = node;
				        distSq = localDist;
			        }
			        ++idx;
		        }

		        setMovePos();
	        }
        }

        private void setNextPatrolNode() {
	        int currentIdx;

	        if (selectNextNodeForward == true) {
		        // Open path with 4 nodes, going forward: index 3 becomes 4, which becomes 2, and
		        // the direction flips. Going backward, 0 becomes -1, which becomes 1, giving
		        // 0,1,2,3,2,1,0,1. On a closed loop, 3 wraps to 0. A one-node open path stays at 0
		        // both ways.
		        currentIdx = ++patrolNodeIdx;
		        if (currentIdx >= selectedPatrolPath.patrolNodes.Length) {
			        if (selectedPatrolPath.isClosedLoop) {
				        // Wrap around
				        patrolNodeIdx = 0;
			        }
			        else {
				        // Max out and go backwards
				        patrolNodeIdx = Mathf.Max(0, selectedPatrolPath.patrolNodes.Length - 2);
				        selectNextNodeForward = false;
			        }
		        }
            }
	        else {
		        currentIdx = --patrolNodeIdx;
		        if (currentIdx < 0) {
			        if (selectedPatrolPath.isClosedLoop) {
				        // Wrap around
				        patrolNodeIdx = selectedPatrolPath.patrolNodes.Length - 1;
			        }
			        else {
				        // Max out and go forwards
                        patrolNodeIdx = Mathf.Min(1, selectedPatrolPath.patrolNodes.Length - 1);
				        selectNextNodeForward = true;
			        }
		        }
            }

	        setMovePos();
        }
        private void setMovePos() {
	        Vector3 nodePos = selectedPatrolPath.patrolNodes[patrolNodeIdx].cachedTransform.position;

	        RaycastHit hit;
	        // Casts down from 10 units above the node for up to 100 units on the "Ground" layer;
	        // with no hit, the raw node position is used.
	        if (Physics.Raycast(nodePos + Vector3.up * 10.0f, Vector3.down, out hit, 100.0f, LayerMask.GetMask("Ground"))) {
		        nodePos = hit.point;
            }

	        // The wait is read when the node is chosen, and UpdateBehavior applies it only after
	        // arrival.
	        timeToWait = selectedPatrolPath.patrolNodes[patrolNodeIdx].GetWaitTime();

	        currentTarget = nodePos;
	        SetMoveTarget(nodePos, false);
	        movementInProgress = true;
        }
	}

}
