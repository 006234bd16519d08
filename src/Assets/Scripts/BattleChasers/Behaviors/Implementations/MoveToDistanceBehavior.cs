using UnityEngine;

namespace BC.AI
{
	// inherit from chase behavior so we can have the same aggro radius, but always check to see if the distance check, we should modify and yield?
	public class MoveToDistanceBehavior : ChaseBehavior
	{
		/// <summary>
		/// At 0 the squared limit is 0, so the stop check only passes when exactly on the player.
		/// </summary>
		[SerializeField] private float m_distanceToKeepFromTarget = 0.0f;

		#region Behavior API

		public override string behaviorName
		{
			get { return "Move to Distance Behavior"; }
		}

		/// <summary>
		/// Eligible while the chase would run and the creature is not yet within distance of a
		/// visible player. Turning to face the player is a side effect of each check.
		/// </summary>
		public override bool CanExecuteBehavior()
		{
			// if we can see the player and we're at the appropriate distance, then stop
			bool result = base.CanExecuteBehavior() && !WithinDistanceToPlayer();

			if (result)
			{
                Vector3 playerPos = behaviorController.dungeonPlayerTransform.position;
				behaviorController.controlledDungeonAI.LookAt(playerPos);
			}

			return result;
		}

		public override EBehaviorUpdateStatus UpdateBehavior()
		{
            Vector3 playerPos = behaviorController.dungeonPlayerTransform.position;
			behaviorController.controlledDungeonAI.LookAt(playerPos);
			
			// Finishing here stops the creature once in range; CanExecuteBehavior stays false
			// while it remains in range and the player is seen.
			if (WithinDistanceToPlayer())
			{
				return EBehaviorUpdateStatus.FINISHED;
			}
			
			return base.UpdateBehavior();
		}

		public override void EndBehavior()
		{
			base.EndBehavior();

			// reset move target
			moveTargetTransform.position = behaviorController.cachedTransform.position;
			behaviorController.SetMovementIdle();
		}

		#endregion

		#region Utility
		private bool WithinDistanceToPlayer()
		{
            float distance = (behaviorController.dungeonPlayerTransform.position - behaviorController.cachedTransform.position).sqrMagnitude;
			float distanceToKeep = m_distanceToKeepFromTarget * m_distanceToKeepFromTarget;
			// Being in range without sight does not count, so the creature keeps closing in on an
			// unseen player.
			return distance <= distanceToKeep && canSeePlayer();
		}
		#endregion
	}
}
