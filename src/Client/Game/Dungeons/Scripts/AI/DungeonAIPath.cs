/*
 * Customized Pathing Component for Dungeon AI
 * */

using UnityEngine;
using Pathfinding;

namespace BC.AI
{
	/// <summary>
	/// RichAI that builds the path kind chosen by pathType and lets animation movement drive speed.
	/// </summary>
	public class DungeonAIPath : Pathfinding.RichAI
	{
		public DungeonAI controlledAI { get; set; }
		private Path lastPath { get; set; }
		public int pathSearchLength { get; set; }

		public bool targetReached { get; private set; }

		// kind of path UpdatePath searches for
		public EPathType pathType { get; set; }

		private Vector3 m_lookDirOverride = Vector3.zero;
		// direction the AI faces while it stands still (it turns to it at once when set)
		public Vector3 lookDirOverride
		{
			get { return m_lookDirOverride; }
			set
			{
				m_lookDirOverride = value;
				Vector3 flatDir = new Vector3(value.x, 0f, value.z);
				// Turns only when nearly still and the direction has a horizontal part, so
				// LookRotation never gets a zero vector.
				if(tr != null && flatDir.sqrMagnitude > 0.0001f && velocity.sqrMagnitude < 0.0001f)
				{
					tr.rotation = Quaternion.LookRotation(flatDir);
				}
			}
		}

		private bool m_noClampSpeed = false;
		private float m_clampedMaxSpeed = 0f;
		// while set, the AI's speed along its path is not clamped to maxSpeed but follows its animation's movement
		public bool noClampSpeed
		{
			get { return m_noClampSpeed; }
			set
			{
				// maxSpeed is saved on entering unclamped mode and restored on leaving; acting
				// only on changes keeps repeated sets from overwriting the saved value.
				if(value && !m_noClampSpeed)
				{
					m_clampedMaxSpeed = maxSpeed;
				}
				else if(!value && m_noClampSpeed)
				{
					maxSpeed = m_clampedMaxSpeed;
				}
				m_noClampSpeed = value;
				if(value && controlledAI != null)
				{
					// Raised to the animation's speed, never below the saved maxSpeed.
					maxSpeed = Mathf.Max(m_clampedMaxSpeed, controlledAI.animationMovement.magnitude);
				}
			}
		}

		protected override void Start ()
		{
			// Normal by default; WanderBehavior switches it to Random each PreUpdate.
			this.pathType = EPathType.Normal;

			base.Start ();
			
			if(this.controlledAI != null)
			{
				this.lookDirOverride = controlledAI.cachedTransform.forward;
			}
		}

		protected override void Update ()
		{
			if(this.controlledAI == null)
			{
				return;
			}

			// 0.001 squared is about 0.03 units per second of animation movement.
			if(this.controlledAI.animationMovement.sqrMagnitude > 0.001f)
			{
				this.noClampSpeed = true;
				this.velocity = controlledAI.animationMovement;
			}
			else
			{
				this.noClampSpeed = false;
			}

			base.Update ();
		}

		protected override void OnTargetReached ()
		{
			base.OnTargetReached ();
			targetReached = true;
		}

		public override void UpdatePath()
		{
			if(target == null)
			{
				return;
			}

			if(!GlobalVars.Instance.enablePathfinding)
			{ 
				return;
			}

			targetReached = false;
			canSearchPath = true;
			waitingForPathCalc = false;

			Path p = seeker.GetCurrentPath();

			// An unfinished search is flagged as failed before the new one is queued.
			if(p != null && !seeker.IsDone())
			{
				p.Error();
				p.Claim(this);
				p.Release(this, false);
			}

			waitingForPathCalc = true;
			lastRepath = Time.time;
			Vector3 targetPos = target.position;
			
			//Choose search path type
			switch(this.pathType)
			{
			case EPathType.Normal:
				// Resets the length to 0, so a later Flee or Random search uses 0 unless a caller
				// sets it again.
				this.pathSearchLength = 0;
				ABPath normalPath = ABPath.Construct(tr.position, targetPos);

				seeker.StartPath(normalPath);
				break;
				
			case EPathType.Flee:
				FleePath fleePath = FleePath.Construct(tr.position, targetPos, this.pathSearchLength);
				fleePath.aimStrength = 0.8f; //How much it should aim in the "optimal" direction.
				fleePath.spread = 7000; //How random the optimal direction should be selected from (if not aiming in the optimal direction directly).

				seeker.StartPath(fleePath);
				break;
				
			case EPathType.Random:
				// The random path starts from the target position, not from the AI's.
				RandomPath randomPath = RandomPath.Construct(targetPos, this.pathSearchLength);
				randomPath.spread = 7000; //How random the optimal direction should be selected from (if not aiming in the optimal direction directly).
				
				seeker.StartPath(randomPath);
				break;
			}
		}
	}
}
