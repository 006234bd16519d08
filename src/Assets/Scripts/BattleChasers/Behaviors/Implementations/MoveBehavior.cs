using BCDungeon;
using UnityEngine;

namespace BC.AI
{
	/// <summary>
	/// Base behavior that steers aiPath toward the behaviorController's shared move target
	/// transform and switches between idle, walk and run speeds.
	/// </summary>
	public class MoveBehavior : MonoBehaviour, ICreatureBehavior
	{
		#region Behavior API

		public virtual string behaviorName
		{
			get { return "Move Behavior"; }
		}

		public AIBehavior behaviorController { get; private set; }

		public virtual bool CanExecuteBehavior()
		{
			return true;
		}

		// ends the currently executing behavior. Will be called anytime FINISHED is returned from an executing behaviors. Make sure to call base if you have overrides.
		public virtual void EndBehavior()
		{
			isMoving = false;
			behaviorController.SetMovementIdle();
		}

		// initialize any args specific to the beginning of this particular behavior. Make sure to call base if you have overrides.
		public virtual void StartBehavior()
		{
			// aiPath is cached on the first start, so SetMoveTarget and MoveComplete require
			// StartBehavior to have run.
			if (aiPath == null)
			{
				aiPath = behaviorController.controlledDungeonAI.aiPath;
			}
			moveTargetTransform = behaviorController.moveTargetTransform;
            aiPath.target = moveTargetTransform;
			aiPath.UpdatePath();
		}

		// pre-update is called as a quick utility method to let other behaviors know what is going on with the executing behavior in case there are time-dependent checks (ex. the dungeon player)
		public virtual void PreUpdate()
		{
            behaviorController.controlledDungeonAI.aiPath.pathType = EPathType.Normal;
        }

		//update behavior is what handles the execution of the behavior while active. Make sure to call base if you have overrides.
		public virtual EBehaviorUpdateStatus UpdateBehavior()
		{
			if (isFrozen)
			{
				SetMoveTarget(behaviorController.controlledDungeonAI.cachedTransform.position);
				isMoving = false;
			}
			else if (isMoving)
			{
                UpdateMovementState();
			}
			// Always returns FINISHED; derived behaviors supply their own status.
			return EBehaviorUpdateStatus.FINISHED;
		}

		#endregion

		#region Members

		[SerializeField] private EMovementState m_movementType = EMovementState.Walking;

		#endregion

		#region Properties

		protected DungeonAIPath aiPath { get; set; }
		protected Transform moveTargetTransform { get; set; }

		protected EMovementState movementType { get { return m_movementType; } set { m_movementType = value; } }
		/// <summary>
		/// A creature counts as frozen by the frozen visual trigger or by any remaining stun.
		/// </summary>
		protected bool isFrozen
		{
			get
			{
				return (behaviorController != null && behaviorController.controlledDungeonAI != null && (behaviorController.controlledDungeonAI.visualTriggers.frozen || behaviorController.controlledDungeonAI.stunDuration > 0f));
			}
		}

		protected bool isMoving { get; set; }

		#endregion

		#region Utility Members

		public void SetMoveTarget(Vector3 targetPos, bool isTargetingPlayer = false)
		{
			// Runs before isMoving is set below, so the speed applied on this call reflects the
			// previous state.
			UpdateMovementState();
			Vector3 pos = behaviorController.controlledDungeonAI.cachedTransform.position;

			// update and turn move target towards target
			if (isFrozen)
			{
				// While frozen, the target is pinned to the current spot and isMoving is left
				// unchanged.
				moveTargetTransform.position = pos;
			}
			else
			{
				moveTargetTransform.position = targetPos;

				// allow movement, and set move target to movable object
				isMoving = true;

                aiPath.UpdatePath();
			}
		}

		public float GetMoveSpeed()
		{
			// walking and running use their respective speeds; any other state doesn't move.
			if (movementType == EMovementState.Walking)
			{
				return behaviorController.walkSpeed;
			}
			else if (movementType == EMovementState.Running)
			{
				return behaviorController.runSpeed;
			}
			
			return 0f;
		}

		protected void UpdateMovementState()
		{
			if (!isMoving)
			{
				behaviorController.SetMovementIdle();
			}
			else if (movementType == EMovementState.Walking)
			{
				behaviorController.UseWalkSpeed();
			}
			else if (movementType == EMovementState.Running)
			{
				behaviorController.UseRunSpeed();
			}
		}

		protected bool MoveComplete()
		{
			// Any one condition completes the move, including being within 0.25 units of the next
			// waypoint.
			return aiPath.ApproachingPathEndpoint || aiPath.DistanceToNextWaypoint < .25f || aiPath.targetReached;
		}

        protected virtual void Awake()
        {
            behaviorController = gameObject.GetComponent<AIBehavior>();
        }
        #endregion
    }
}
