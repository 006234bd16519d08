/*
 * Sends a creature to hide at a nearby AmbushNode. CanExecuteBehavior claims a node in range with
 * a clear line, StartBehavior aims the inherited move logic at it, and UpdateBehavior yields on
 * arrival or after 0.2 seconds. AIBehavior resumes a yielded behavior without restarting it. So
 * the creature keeps its node, while behaviors listed earlier get a chance to run in between.
 */
namespace BC.AI
{

    using UnityEngine;

    /// <summary>
    /// NOTE: Make sure this behavior is above the WanderBehavior in the list of behaviors on AIBehavior.
    /// </summary>
    public class AmbushBehavior : MoveBehavior
    {
        const float TIME_TO_YIELD = 0.2f;

        [SerializeField]
        float m_ambushSearchRadius = 7.0f;

        #region Properties

        public override string behaviorName { get { return "Ambush Behavior"; } }

        public float ambushSearchRadius { get { return m_ambushSearchRadius; } }

        float timeSpent { get; set; }
        
        AmbushNode[] ambushNodes { get; set; }
        AmbushNode currentAmbushNode { get; set; }
        #endregion

        protected override void Awake()
        {
            base.Awake();

            // Nodes are collected once; any AmbushNode created after this Awake is never
            // considered.
            ambushNodes = FindObjectsOfType<AmbushNode>();
            timeSpent = 0.0f;
        }

        #region ICreatureBehavior

        public override bool CanExecuteBehavior()
        {
            // Once a node is held, the behavior stays executable without searching again.
            if (currentAmbushNode != null)
            {
                return true;
            }

            if (ambushNodes.Length > 0)
            {
                Vector3 myPos = behaviorController.controlledDungeonAI.cachedTransform.position;
                float sqrSearchRadius = ambushSearchRadius * ambushSearchRadius;
                foreach (var node in ambushNodes)
                {
                    Vector3 otherPos = node.cachedTransform.position;
                    // Linecast with no layer mask, so any collider between the two positions hides
                    // the node.
                    bool nodeIsVisible = !Physics.Linecast(myPos, otherPos);
                    float distSq = (myPos - otherPos).sqrMagnitude;
                    // TryOccupy runs last, so a node is claimed only when it is also close and
                    // visible; the first such node in array order wins.
                    if (distSq < sqrSearchRadius && nodeIsVisible && node.TryOccupy(gameObject))
                    {
                        currentAmbushNode = node;
                        return true;
                    }
                }
            }

            return false;
        }

        public override void EndBehavior()
        {
            base.EndBehavior();
            currentAmbushNode = null;
        }

        public override void StartBehavior()
        {
            base.StartBehavior();

            Vector3 ambushPos = currentAmbushNode.cachedTransform.position;
            Vector3 myPos = behaviorController.controlledDungeonAI.cachedTransform.position;
            SetMoveTarget(ambushPos, false);

            RaycastHit hit;
            // If something blocks the straight line, the target becomes the first hit point
            // instead of the node.
            if (Physics.Linecast(myPos, ambushPos, out hit))
            {
                SetMoveTarget(hit.point, false);
            }
            timeSpent = 0.0f;
        }

        public override EBehaviorUpdateStatus UpdateBehavior()
        {
            base.UpdateBehavior();
            
            if (MoveComplete())
            {
                isMoving = false;
                return EBehaviorUpdateStatus.YIELD;
            }

            timeSpent += Time.deltaTime;
            // Example: with 0.06 s frames, timeSpent reaches 0.06, 0.12, 0.18 and then 0.24, so
            // the fourth frame yields and the count restarts from zero.
            if (timeSpent > TIME_TO_YIELD)
            {
                timeSpent = 0.0f;
                return EBehaviorUpdateStatus.YIELD;
            }

            return EBehaviorUpdateStatus.CONTINUE;
        }
        #endregion
    }
}
