/*
 * Drives an AI through repeated wander cycles of waiting and then moving along a random path.
 * UpdateBehavior alternates two phases. While no move is in progress it counts up a wait and
 * yields, then calls SetMoveTarget and starts moving. While moving it sphere-casts toward the path
 * end every 0.1 s, adds up distance from the controller's walk or run speed, and ends the move
 * after the interval distance or after two seconds stuck. PreUpdate switches the shared path
 * component to random paths and EndBehavior switches it back. While isYielding is set,
 * StartBehavior and EndBehavior skip their base calls and StartBehavior keeps its timers.
 */
using UnityEngine;
using BCDungeon;
using Pathfinding;

namespace BC.AI
{
	/// <summary>
	/// Wander behavior. 
	/// </summary>
	public class WanderBehavior : MoveBehavior 
	{
		//======================================================================
		//Members
		//======================================================================
		//public
		public RaycastHit[] hitInfos = new RaycastHit[2];

		//private
		[SerializeField]
		private float m_wanderIntervalDist = 6.0f;

		[SerializeField]
		private float m_minWaitTimeBetweenWanderMove = 2.0f;

		[SerializeField]
		private float m_maxWaitTimeBetweenWanderMove = 3.0f;

		[SerializeField]
		private int m_numberOfDirectionsToTest = 32;

		[SerializeField]
		private bool m_alwaysYieldToOtherBehaviors = false;

		private bool m_moveInProgress = false;

		//======================================================================
		//Properties
		//======================================================================
		public override string	behaviorName { get { return "Wander Behavior"; } }
		public WanderArea wanderArea { get; set; }
		private float wanderIntervalDist { get { return this.m_wanderIntervalDist; } }
		private float intervalDistMoved { get; set; }
		private float minWaitTimeBetweenWanderMove { get { return this.m_minWaitTimeBetweenWanderMove; } }
		private float maxWaitTimeBetweenWanderMove { get { return this.m_maxWaitTimeBetweenWanderMove; } }
		private int numberOfDirectionsToTest { get{ return this.m_numberOfDirectionsToTest; } }
		private float timeToWait { get; set; }
		private float timeSpentWaiting { get; set; }
		private float timeToTestCollision { get; set; }
		private Vector3 desiredMovePos { get; set; }
		private Vector3 lastPos { get; set; }
		private float timeWithNoMove { get; set; }
		private float timeSpent { get; set; }
		private bool movementInProgress { get { return m_moveInProgress; } set{ m_moveInProgress = value; } }
		private bool isYielding { get; set; }
		private bool alwaysYieldToOtherBehaviors { get { return this.m_alwaysYieldToOtherBehaviors; } }

		//======================================================================
		//Methods
		//======================================================================
		protected override void Awake()
		{
			base.Awake();

			this.isYielding = false;

			// Raising the max to the min keeps the range given to Random.Range ordered, so a min
			// of 2 and a max of 1 become 2 and 2.
			if(this.m_maxWaitTimeBetweenWanderMove < this.m_minWaitTimeBetweenWanderMove)
			{
				this.m_maxWaitTimeBetweenWanderMove = this.m_minWaitTimeBetweenWanderMove;
			}
		}

		private void OnDisable()
		{
			this.isYielding = false;
		}

		public override bool CanExecuteBehavior()
		{
			// Wander never starts while the controller is waiting to shoot, on top of whatever the
			// base class requires.
			return (!this.behaviorController.isWaitingToShoot && base.CanExecuteBehavior());
		}

		public override void StartBehavior()
		{
			// A behavior resumed after yielding skips the base start and keeps its timers and move
			// state, so it carries on with its current move or wait instead of restarting it.
			if(!isYielding)
			{
				base.StartBehavior();
			}

			if(!isYielding)
			{
				this.timeToWait = 0.0f;
				this.timeSpentWaiting = 0.0f;
				this.timeSpent = 0.0f;
				this.timeToTestCollision = 0.0f;
				this.movementInProgress = false;
			}

			this.isYielding = false;
		}

		public override void EndBehavior()
		{
			// Undoes the Random path type set in PreUpdate, so later path requests build ordinary
			// point-to-point paths.
			behaviorController.controlledDungeonAI.aiPath.pathType = BC.AI.EPathType.Normal;

			if(!isYielding)
			{
				base.EndBehavior();
			}
		}

		public override void PreUpdate ()
		{
			this.isYielding = false;
			
			// DungeonAIPath.UpdatePath reads these two values and builds a RandomPath from the
			// target position with this search length.
			behaviorController.controlledDungeonAI.aiPath.pathSearchLength = 3000;
			behaviorController.controlledDungeonAI.aiPath.pathType = BC.AI.EPathType.Random;
		}

		public override EBehaviorUpdateStatus UpdateBehavior()
		{
			base.UpdateBehavior();

			Vector3 currPos = behaviorController.controlledDungeonAI.cachedTransform.position;
			
			if(this.movementInProgress == false)
			{
				this.timeSpentWaiting += Time.deltaTime;
				
				// In the wait phase the AI stands idle and yields to other behaviors until the
				// accumulated wait reaches timeToWait.
				if(this.timeSpentWaiting < this.timeToWait)
				{	
					this.isMoving = false;
					this.behaviorController.SetMovementIdle();
					return EBehaviorUpdateStatus.YIELD;
				}
				
				// Zeroing the collision timer makes the first sphere-cast check run on the next
				// moving frame.
				this.timeToTestCollision = 0.0f;
				this.timeWithNoMove = 0.0f;
				
				SetMoveTarget(currPos, false);
				this.movementInProgress = true;
				this.intervalDistMoved = 0.0f;

				return EBehaviorUpdateStatus.CONTINUE;
			}

			float speed = 0f;
			float charHeight = this.behaviorController.controlledDungeonAI.charController.height;
			Seeker thisSeeker = behaviorController.controlledDungeonAI.seeker;

			if(GlobalVars.Instance.enablePathfinding)
			{
				Pathfinding.RandomPath path = (thisSeeker.GetCurrentPath() as Pathfinding.RandomPath);
				
				// The check runs at most every 0.1 s and only once the random path has an end
				// point away from the origin.
				if(Time.time > this.timeToTestCollision && path != null && path.endPoint.sqrMagnitude > float.Epsilon)
				{		
					this.timeToTestCollision = Time.time + 0.1f;
		
					Vector3 p1 = currPos + (Vector3.up * charHeight);
					Vector3 p2 = path.endPoint + (Vector3.up * charHeight);
					float r = this.behaviorController.controlledDungeonAI.charController.radius;
					
					Vector3 testMove = p2 - p1;
					
					int mask = LayerMask.GetMask("DungeonAI");
					// Sweeps the character's radius from head height to the path end on the
					// DungeonAI layer; hitInfos holds two entries, so size is at most 2.
					int size = Physics.SphereCastNonAlloc(p1, r, testMove.normalized, hitInfos, testMove.magnitude, mask);
					
					// With two hits the move is dropped and a new one is picked after a
					// half-second wait.
					if(size > 1)
					{
						this.behaviorController.SetMovementIdle();
						this.timeSpentWaiting = 0.0f;
						this.timeToWait = 0.5f;
						this.movementInProgress = false;
						this.isYielding = false;
						return EBehaviorUpdateStatus.CONTINUE;
					}
				}
			}
			
			// Any other movement type leaves speed at 0, so the interval distance never completes
			// and the stuck test below never fires, since no squared distance is below 0.
			if(movementType == EMovementState.Walking)
			{
				speed = this.behaviorController.walkSpeed;
			}
			else if(movementType == EMovementState.Running)
			{
				speed = this.behaviorController.runSpeed;
			}

			// The per-frame step is later squared and halved to compare with sqrMagnitude without
			// a square root: at speed 1.5 and 0.02 s per frame, 0.03 becomes 0.00045, so moving
			// less than about 0.021 counts as not moving.
			float distToMove = speed*Time.deltaTime;
			this.intervalDistMoved += distToMove;

			//NOTE: Guard against sqrt
			distToMove = distToMove*distToMove*0.5f;
			
			//Have we moved far enough? If so, start over.
			if(this.intervalDistMoved >= this.wanderIntervalDist)
			{
				this.behaviorController.SetMovementIdle();
				this.timeSpentWaiting = 0.0f;
				// Pauses for a random time between the min and max wait before the next wander
				// move.
				this.timeToWait = Random.Range(this.minWaitTimeBetweenWanderMove, this.maxWaitTimeBetweenWanderMove);
				this.movementInProgress = false;
			}
			//Have we stopped moving for a long time?
			else
			{
				// More than 2 s in total of frames under that threshold ends the move;
				// timeSpentWaiting is not reset, so the next move can start without a new pause.
				if((currPos - this.lastPos).sqrMagnitude < distToMove)
				{
					this.timeWithNoMove += Time.deltaTime;
					
					if(this.timeWithNoMove > 2.0f)
					{
						this.behaviorController.SetMovementIdle();
						this.movementInProgress = false;
					}
				}
				else
				{
					this.timeWithNoMove = 0.0f;
				}
			}
			
			// lastPos feeds the stuck check on the next frame.
			this.lastPos = currPos;

			this.timeSpent += Time.deltaTime;
			
			// With alwaysYieldToOtherBehaviors set, every moving frame yields and sets isYielding,
			// so a restart resumes this move.
			if(this.alwaysYieldToOtherBehaviors)
			{
				this.isYielding = true;
				return EBehaviorUpdateStatus.YIELD;
			}
			else
			{
				// Otherwise the behavior reports FINISH_ON_CHANGE_YIELD about every half second
				// and continues on the frames in between.
				if(this.timeSpent > 0.5f)
				{
					this.timeSpent = 0.0f;
					return EBehaviorUpdateStatus.FINISH_ON_CHANGE_YIELD;
				}
				else
				{
					this.isYielding = false;
					return EBehaviorUpdateStatus.CONTINUE;
				}
			}
		}
	}
}
