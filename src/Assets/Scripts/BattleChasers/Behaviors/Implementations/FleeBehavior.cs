using Pathfinding;
namespace BC.AI
{
	/// <summary>
	/// Runs from the player using the Flee path type, and shares the chase start with its alert,
	/// sounds and event when not yielding.
	/// </summary>
	public class FleeBehavior : ChaseBehavior
	{
		#region Behavior API

		public override string behaviorName
		{
			get { return "Flee Behavior"; }
		}

		/// <summary>
		/// Uses only current sight at the raw aggroRadius, without the chase's multiplier, doubling
		/// or lost-sight grace period.
		/// </summary>
		public override bool CanExecuteBehavior()
		{
            return behaviorController.CanSeePlayer(aggroRadius);
		}

		public override void StartBehavior()
		{
            // without this, we'll reset the start behavior stuff and tell the player that we're chasing + aggroing whatnot
            if(!isYielding)
            {
                base.StartBehavior();
            }
			// Search length scales with aggro radius, e.g. 5 becomes 5000. It is reapplied every
			// update because PreUpdate resets the path type to Normal.
			behaviorController.controlledDungeonAI.aiPath.pathSearchLength = (int)(aggroRadius * 1000.0f);
            behaviorController.controlledDungeonAI.aiPath.pathType = EPathType.Flee;
			
            if(!isYielding)
            {
			    SetMoveTarget(behaviorController.dungeonPlayerTransform.position);
            }
		}

		public override void EndBehavior()
		{
            // isYielding is cleared before the base call, so the full chase end, which clears
            // isChasing, always runs for a flee.
            isYielding = false;
            behaviorController.controlledDungeonAI.aiPath.pathType = EPathType.Normal;
			behaviorController.SetMovementIdle();
            base.EndBehavior();
		}

		public override EBehaviorUpdateStatus UpdateBehavior()
		{
            if (!Singleton<GlobalVars>.Instance.enablePathfinding)
			{
                return EBehaviorUpdateStatus.FINISHED;
			}
            behaviorController.controlledDungeonAI.aiPath.pathSearchLength = (int)(aggroRadius * 1000.0f);
            behaviorController.controlledDungeonAI.aiPath.pathType = EPathType.Flee;
			if (isMoving)
			{
				UpdateMovementState();
			}
			else
			{
                // A flee that is no longer moving counts as done.
                return EBehaviorUpdateStatus.FINISHED;
			}

			// if we've reached the end of the path, but are still within aggro range, then keep moving. The player's still 'close'.
			if (FleePathComplete())
			{
				return EBehaviorUpdateStatus.FINISHED;
			}

			// If the player's outside aggro radiues, increment the lost timer, and check whether it's time to end the flee or not. Once finished
			if (!behaviorController.CanSeePlayer(aggroRadius))
			{
				timeSinceLastSeen += UnityEngine.Time.deltaTime;

                if (timeSinceLastSeen > seekTargetTime)
                {
                    return EBehaviorUpdateStatus.FINISHED;
                }
			}

            // Always returns the finish-on-change yield, regardless of yieldType.
            if (alwaysYieldToOtherBehaviors)
            {
                isYielding = true;
                return EBehaviorUpdateStatus.FINISH_ON_CHANGE_YIELD;
            }
            isYielding = false;
            return EBehaviorUpdateStatus.CONTINUE;
		}

		#endregion


		#region Utility

		/// <summary>
		/// Compares positions on the horizontal plane only, within a squared 0.3, which is about
		/// 0.55 units. A path whose endpoint is at the origin counts as not complete.
		/// </summary>
		private bool FleePathComplete()
		{
			Seeker pathFinder = behaviorController.controlledDungeonAI.seeker;
			Pathfinding.ABPath path = pathFinder.GetCurrentPath() as Pathfinding.ABPath;

			if (path != null && path.endPoint.sqrMagnitude > float.Epsilon)
			{
				UnityEngine.Vector3 pos = behaviorController.controlledDungeonAI.cachedTransform.position;
				UnityEngine.Vector3 endPoint = path.endPoint;
				pos.y = 0f;
				endPoint.y = 0f;
				return aiPath.ApproachingPathEndpoint || (pos - endPoint).sqrMagnitude < 0.3f;
			}
			return false;
		}

		#endregion
	}
}
