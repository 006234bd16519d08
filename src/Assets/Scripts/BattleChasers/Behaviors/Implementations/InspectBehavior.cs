using UnityEngine;

namespace BC.AI
{
	/// <summary>
	/// Walks to an InterestNode within interestRadius, stays there for inspectTime, and then waits
	/// timeSecondsBetweenInspections before picking another node.
	/// </summary>
	public class InspectBehavior : MoveBehavior
	{
		#region Behavior API

		public override string behaviorName
		{
			get { return "Inspect Behavior"; }
		}

		public override bool CanExecuteBehavior()
		{
			// start  the behavior if we're inspecting already, or if we have a node of interest
			if (isInspecting || nodeOfInterest != null)
			{
				return true;
			}
			else
			{
				float updatedTime = Time.time;
				// The cooldown is reduced by the real time elapsed between calls, so it also runs
				// down while this check is not evaluated every frame.
				timeUntilNextInspection -= (updatedTime - lastTimeAttempted);
				lastTimeAttempted = updatedTime;
				// else if there are interest nodes available, see if we can decide on one to check out
				if (interestNodes.Length > 0 && timeUntilNextInspection <= 0.0f)
				{
					float sqInterestRadius = interestRadius * interestRadius;
					Vector3 pos = behaviorController.controlledDungeonAI.cachedTransform.position;
					foreach (InterestNode node in interestNodes)
					{
						Vector3 nodePos = node.cachedTransform.position;
						// if we are already close to the node, then we can move straight to checking it out
						if ((pos - nodePos).sqrMagnitude <= sqInterestRadius)
						{
							// ensure there no obstructions from this interest node
							RaycastHit hit;
							if (Physics.Linecast(pos, nodePos, out hit))
							{
								// if the hit is of the node of interest, we can check this one out
								if (hit.transform.gameObject == node.gameObject)
								{
									nodeOfInterest = node;
									return true;
								}
								else
								{
									// otherwise, something is in the way, so don't inspect this time
									return false;
								}
							}
							// else the raycast didn't hit anything, so the node's free and clear for checking out. Let's do so!
							nodeOfInterest = node;
							return true;
						}
					}
				}
				return false;
			}
		}

		// on behavior complete, ensure we reset the node of interest and instead set the next inspection time
		public override void EndBehavior()
		{
			base.EndBehavior();
			nodeOfInterest = null;
			isInspecting = false;
			// Starts the cooldown on every end, whether the inspection completed or not.
			timeUntilNextInspection = timeSecondsBetweenInspections;
		}

		public override void StartBehavior()
		{
			base.StartBehavior();
			isMoving = false;
			timeInspecting = 0.0f;
			isInspecting = false;
			lastPos = behaviorController.controlledDungeonAI.cachedTransform.position;
			timeIdle = 0.0f;
		}

		// reset time spent each frame at the start of the frame behaviors begin their checking any CanExecuteBehavior comparisons...
		public override void PreUpdate()
		{
			// timeSpent only holds time added since the last PreUpdate, so YIELD_TIME is reached
			// only when that exceeds 0.2 s. The base PreUpdate, which resets the path type, is not
			// called here.
			timeSpent = 0.0f;
		}

		public override EBehaviorUpdateStatus UpdateBehavior()
		{
			base.UpdateBehavior();
			if (nodeOfInterest == null)
			{
				return EBehaviorUpdateStatus.FINISHED;
			}
			// First pass only: SetMoveTarget sets isMoving, so later updates go to the branch
			// below.
			if (!isMoving && !isInspecting)
			{
				Vector3 pos = behaviorController.controlledDungeonAI.cachedTransform.position;
				Vector3 nodePos = nodeOfInterest.cachedTransform.position;

				// do a raycast so we don't have AI inspect the other side of a wall or something
				RaycastHit hit;
				if (Physics.Linecast(pos, nodePos, out hit))
				{
					// move to the first collider hit along the way instead
					nodePos = hit.point;
				}

				SetMoveTarget(nodePos);
			}
			else
			{
				timeSpent += Time.deltaTime;
				// update time since moved, so we can exit out immediately if nothing's changed for some amount of time.
				Vector3 pos = behaviorController.controlledDungeonAI.cachedTransform.position;

				// start inspecting once we're close enough to the node
				if (aiPath.ApproachingPathEndpoint || (pos - nodeOfInterest.cachedTransform.position).sqrMagnitude < INSPECT_SQDIST_TOLERANCE)
				{
					isInspecting = true;
				}

				// if the sqMagnitude is basically zero (aka the ai is stuck or something), increment idle timer
				if ((pos - lastPos).sqrMagnitude <= float.Epsilon)
				{
					timeIdle += Time.deltaTime;
					if (timeIdle > MAX_IDLE_TIME)
					{
						isInspecting = true;
					}
				}
				else
				{
					timeIdle = 0f;
				}

				lastPos = pos;

				// if we are inspecting the object, then
				if (isInspecting)
				{
					isMoving = false;
					// increment time spent at inspect node
					timeInspecting += Time.deltaTime;

					// if we're over the inspectTime, we're done inspecting.
					if (timeInspecting > inspectTime)
					{
						return EBehaviorUpdateStatus.FINISHED;
					}
				}

				// yield if we spend too much time on this node. The AI have better things to do, so switch it up a level.
				if (timeSpent > YIELD_TIME)
				{
					return EBehaviorUpdateStatus.YIELD;
				}
			}

			return EBehaviorUpdateStatus.CONTINUE;
		}

		#endregion

		#region Utility
		protected override void Awake()
		{
			base.Awake();
			interestNodes = FindObjectsOfType<InterestNode>();
			timeUntilNextInspection = 0.0f;
			lastTimeAttempted = Time.time;
		}
		#endregion

		private const float MAX_IDLE_TIME = 3f;
		private const float INSPECT_SQDIST_TOLERANCE = 2f;
		private const float YIELD_TIME = 0.2f;
		[SerializeField] private float m_inspectTimeSeconds = 8f;
		[SerializeField] private float m_timeSecondsInbetweenInspections = 30f;
		[SerializeField] private float m_interestRadius = 6f;

		private float timeSpent { get; set; }
		public float inspectTime { get { return m_inspectTimeSeconds; } }
		private float timeInspecting { get; set; }
		private float timeIdle { get; set; }
		private float timeSecondsBetweenInspections { get { return m_timeSecondsInbetweenInspections; } }
		private float timeUntilNextInspection { get; set; }
		private float lastTimeAttempted { get; set; }


		public float interestRadius { get { return m_interestRadius; } }
		private InterestNode[] interestNodes { get; set; }
		private InterestNode nodeOfInterest { get; set; }

		private Vector3 lastPos { get; set; }

		// read-only information about the current state of the behavior
		private bool isInspecting { get; set; }
	}
}
