/*
 * Runs a rotating laser turret that sweeps idly, locks onto the player and fires a damaging beam.
 * updateAggro, called each Update, decides aggro from distance with hysteresis, a view cone and
 * line of sight, and stores the direction to the player. Update then drives the animator firing
 * bool, waits out a wind-up, draws the beam, damages the player and spawns throttled impact
 * effects. FixedUpdate turns the rotating source about its local z: at base speed when idle,
 * toward the player at chase speed when aggro. Start sets the sweep angle, view threshold,
 * renderer and room parent used throughout.
 */
using UnityEngine;

namespace BC {
	public class LaserTrap : MonoBehaviour
	{
		#region Variables

		private LineRenderer			lineRenderer												{ get; set; }

		public Transform				cachedTransform												{ get; private set; }
		private Transform				roomTransform												{ get; set; }
		private Transform				rotatingLaserSource
		{
			get { return m_rotatingLaserSource; }
		}
		private Transform				laserFirePoint
		{
			get { return m_laserFirePoint; }
		}
	
		private Vector3					lookDirToPlayer												{ get; set; }
		private Vector3					laserForward
		{
			// The source spins about its local z in FixedUpdate. Its up axis is therefore the beam
			// direction, its negative right is the beam's right, and its forward is the beam's up.
			// Without a source, the root's axes are used.
			get { return (rotatingLaserSource != null) ? rotatingLaserSource.up : cachedTransform.forward; }
		}
		private Vector3					laserRight
		{
			get { return (rotatingLaserSource != null) ? -rotatingLaserSource.right : cachedTransform.right; }
		}
		private Vector3					laserUp
		{
			get { return (rotatingLaserSource != null) ? rotatingLaserSource.forward : cachedTransform.up; }
		}

		private Animator				animator													{ get; set; }

		[SerializeField]
		private GameObject				m_groundImpactEffect;
		[SerializeField]
		private GameObject				m_startLaserEffect;
		[SerializeField]
		private Transform				m_rotatingLaserSource;
		[SerializeField]
		private Transform				m_laserFirePoint;
		[SerializeField]
		private string					m_animBoolForFiring;
		[SerializeField]
		private float					m_timeSecondsPerGroundImpactEffect							= 0.25f;
		[SerializeField]
		private float					m_windupTimeBeforeFiring;
		[SerializeField]
		private float					m_rotationSpeedDegreesPerSecond;
		[SerializeField]
		private float					m_chaseRotationSpeedDegreesPerSecond;
		[SerializeField]
		private float					m_beamDamageTimeInterval									= 0.5f;
		[SerializeField]
		private float					m_viewRangeDegrees;

		[SerializeField]
		private float					m_aggroRadius;
		[SerializeField]
		private float					m_endAggroRadius;

		[SerializeField]
		private float					m_beamMinDamagePercentagePerSecond;
		[SerializeField]
		private float					m_beamMaxDamagePercentagePerSecond;

		[SerializeField]
		private LayerMask				m_LOS_collision_mask;
		/// <summary>
		/// Set in Awake to every layer except Player, so the drawn beam passes through the player
		/// and ends on whatever lies behind.
		/// </summary>
		private LayerMask				m_beamHitMask;

		private float					currentRotationSpeedDegreesPerSecond						{ get; set; }
		private float					currentViewAngle											{ get; set; }
		private float					viewRange													{ get; set; }
		private float					groundImpactTimer											{ get; set; }
		private float					timeLeftBeforeCanStartFiring								{ get; set; }
		private bool					isAggro														{ get; set; }
		private bool					isFiring													{ get; set; }
		#endregion



		#region Unity Methods

		private void Awake()
		{
			// cache
			cachedTransform						= transform;

			// set up collision masks
			m_LOS_collision_mask				= LayerMask.GetMask("Blocking", "Obstacles", "VisualObstacles");

			m_beamHitMask						= LayerMask.GetMask("Player");
			m_beamHitMask						= ~m_beamHitMask;

			isFiring							= false;

			// Keeps the release radius at least as large as the engage radius, which gives the
			// hysteresis used in updateAggro.
			m_endAggroRadius					= Mathf.Max(m_endAggroRadius, m_aggroRadius);
		}
		
		// Use this for initialization
		private void Start()
		{
			isAggro									= false;
			groundImpactTimer						= 0.0f;

			// The dot with Vector3.up picks the source's y Euler angle as the starting sweep
			// angle. FixedUpdate then writes that angle into the local z rotation.
			currentViewAngle						= Vector3.Dot(rotatingLaserSource.eulerAngles, Vector3.up);
			// Chasing never turns slower than idle sweeping.
			m_chaseRotationSpeedDegreesPerSecond	= Mathf.Max(m_chaseRotationSpeedDegreesPerSecond, m_rotationSpeedDegreesPerSecond);
			currentRotationSpeedDegreesPerSecond	= m_rotationSpeedDegreesPerSecond;
			// Turns the full view cone into a threshold for the dot test in updateAggro. For
			// example, 90 degrees gives 0.5, 180 gives 0 and 360 gives -1.
			viewRange								= 1.0f - ((m_viewRangeDegrees*0.5f)/90.0f);
			
			animator								= gameObject.GetComponent< Animator >();

			// laser ray
			lineRenderer							= gameObject.GetComponent< LineRenderer >();
			if(lineRenderer == null)
			{
				// This beam look is used only when the object has no LineRenderer of its own.
				lineRenderer					= gameObject.AddComponent< LineRenderer >();
				lineRenderer.startColor			= Color.blue;
				lineRenderer.endColor			= Color.red;
				lineRenderer.material			= new Material(Shader.Find("Particles/Additive"));
				lineRenderer.startWidth			= 0.05f;
				lineRenderer.endWidth			= 0.4f;
				lineRenderer.numPositions		= 2;
			}

			lineRenderer.enabled			= false;

			// store the room transform
			roomTransform					= gameObject.GetComponentInParent< Room >().cachedTransform;
		}
		
		// Update is called once per frame
		private void Update()
		{
			if(groundImpactTimer > 0.0f)
			{
				groundImpactTimer			-= Time.deltaTime;
			}

			// Aggro state and lookDirToPlayer are refreshed here before the beam uses them.
			// FixedUpdate reads whatever values were last stored.
			updateAggro();

			if(!isAggro)
			{
				// not firing
				if(animator != null && !MyExtensionMethods.Blank(m_animBoolForFiring) && isFiring)
				{
					isFiring						= false;
					animator.SetBool(m_animBoolForFiring, isFiring);
				}

				// Laser visual --
				// turn of effects
				if(lineRenderer.enabled)
					lineRenderer.enabled		= false;

				Debug.DrawLine(rotatingLaserSource.position, rotatingLaserSource.position + (laserForward*m_aggroRadius), Color.green);
			}
			else
			{
				// firing
				if(animator != null && !MyExtensionMethods.Blank(m_animBoolForFiring) && !isFiring)
				{
					isFiring							= true;
					animator.SetBool(m_animBoolForFiring, isFiring);
				}


				// The wind-up is set only on entering aggro. Until it runs out, the firing bool is
				// already on but the beam stays hidden and deals no damage.
				if(timeLeftBeforeCanStartFiring > 0.0f)
				{
					timeLeftBeforeCanStartFiring	-= Time.deltaTime;
					return;
				}


				// General maths --
				Vector3 dirToPlayerProjected		= (lookDirToPlayer).normalized;
				// The beam aims at the player only within the plane of laserForward and laserUp.
				// Its part along laserRight is dropped, so sideways tracking comes from the
				// rotation in FixedUpdate.
				Vector3 laserForwardNormalized		= (laserForward).normalized;

				// project player onto x,y plane using the laser's right as the global +x direction
				Vector3 newLookDir					= (Vector3.Dot(dirToPlayerProjected, laserForwardNormalized)*laserForwardNormalized)
													+ (Vector3.Dot(dirToPlayerProjected, laserUp.normalized)*laserUp.normalized);

				// adjust for error from player to player centers
				newLookDir							+= 0.1f * laserForwardNormalized;
				newLookDir.Normalize();
				
				// debug
				Debug.DrawLine(rotatingLaserSource.position, rotatingLaserSource.position + (laserForwardNormalized*m_aggroRadius), Color.red);
				
				// Laser visual --
				// adjust laser start and end points
				if(laserFirePoint == null)
					lineRenderer.SetPosition(0, rotatingLaserSource.position);
				else
					lineRenderer.SetPosition(0, laserFirePoint.position);

				RaycastHit endPointHit;
				// The visual ray skips the Player layer and reaches 1.5 times the release radius.
				// With no hit, the line ends at that full length.
				bool hitSurface = Physics.Raycast(rotatingLaserSource.position, newLookDir, out endPointHit, m_endAggroRadius*1.5f, m_beamHitMask);
				if(hitSurface)
				{
					lineRenderer.SetPosition(1, endPointHit.point);
				}
				else
				{
					lineRenderer.SetPosition(1, rotatingLaserSource.position + (newLookDir*(m_endAggroRadius*1.5f)));
				}
				
				// enable line renderer if not enabled
				if(!lineRenderer.enabled)
					lineRenderer.enabled = true;

				// apply damage to players
				if(Physics.Raycast(rotatingLaserSource.position, newLookDir, m_endAggroRadius*1.1f, LayerMask.GetMask("Player")))
				{
					// A separate ray that hits only the Player layer, reaching 1.1 times the
					// release radius. Per-second percentages are scaled by the interval: 10 per
					// second with a 0.5 interval passes 5. This call is made on every frame the
					// ray hits.
					BehaviourSingleton< DungeonPlayer >.Instance.AttemptApplyPercentageDamageCurrentFighter(m_beamMinDamagePercentagePerSecond*m_beamDamageTimeInterval, m_beamMaxDamagePercentagePerSecond*m_beamDamageTimeInterval, m_beamDamageTimeInterval, false);
				}

				// Visuals for hitting the ground --
				// play particle effect
				if(hitSurface && groundImpactTimer <= 0.0f)
				{
					// Limits impact effects to one per m_timeSecondsPerGroundImpactEffect; the
					// timer counts down at the top of Update. Effects are parented to the room.
					groundImpactTimer				= m_timeSecondsPerGroundImpactEffect;
					Instantiate(m_groundImpactEffect, endPointHit.point, Quaternion.LookRotation(lookDirToPlayer.normalized, Vector3.up), roomTransform);
				}
			}
		}

		private void FixedUpdate()
		{
			if(!isAggro)
			{
				// While idle, the sweep advances at the base speed and wraps past 360.
				currentViewAngle				+= currentRotationSpeedDegreesPerSecond*Time.fixedDeltaTime;

				if(currentViewAngle > 360.0f)
					currentViewAngle			-= 360.0f;
			}
			else
			{
				Vector3 newRight				= laserRight.normalized;
				float newDot					= Vector3.Dot(lookDirToPlayer, newRight);
				// The sign of the player's component along laserRight chooses the turn direction.
				// A dot of zero leaves the angle unchanged.
				float newDir					= (newDot < -1e-45f) ? -1 : 1;
				if(newDot > float.Epsilon || newDot < -1e-45f)
				{
					float vectorAngle				= Vector3.Angle(laserForward.normalized, lookDirToPlayer.normalized);
					// The rate is capped by the remaining angle in degrees, so the turn slows near
					// the player. For example, a player 3 degrees off gives at most 3 degrees per
					// second.
					float actualRotationSpeed		= Mathf.Min(Mathf.Abs(vectorAngle), currentRotationSpeedDegreesPerSecond);
					currentViewAngle				+= newDir*actualRotationSpeed*Time.fixedDeltaTime;

				}
			}

			rotatingLaserSource.localRotation = Quaternion.Euler(0.0f, 0.0f, currentViewAngle);
		}
		#endregion
	

		#region Public Methods

		public void PlayStartEffect()
		{
			// Spawned as a child of the fire point, else the rotating source, else the root, so
			// the effect follows the laser.
			if(m_startLaserEffect != null)
			{
				Transform spawnTransform;
				if(laserFirePoint != null)
				{
					spawnTransform = laserFirePoint;
				}
				else if(rotatingLaserSource != null)
				{
					spawnTransform = rotatingLaserSource;
				}
				else
				{
					spawnTransform = cachedTransform;
				}

				Instantiate(m_startLaserEffect, spawnTransform.position, spawnTransform.rotation, spawnTransform);
			}
		}

		#endregion

	
		#region Logic Methods
		private void updateAggro()
		{
			// A missing or stealthed player drops aggro at once and restores the idle speed.
			if(BehaviourSingleton< DungeonPlayer >.Instance == null
			   || BehaviourSingleton< DungeonPlayer >.Instance.isStealthed)
			{		
				currentRotationSpeedDegreesPerSecond	= m_rotationSpeedDegreesPerSecond;
				isAggro									= false;
				return;
			}
			
			// Project to XZ-plane
			float newAggroRadius						= m_aggroRadius*m_aggroRadius;
			// Example of the hysteresis: with aggro 5 and release 8, the player must come within 5
			// to be noticed but is tracked until beyond 8. Radii are squared to compare with
			// sqrMagnitude.
			if(isAggro)
				newAggroRadius							= m_endAggroRadius*m_endAggroRadius;

			Vector3 selfPos								= rotatingLaserSource.position;


			lookDirToPlayer								= BehaviourSingleton< DungeonPlayer >.Instance.cachedTransform.position - selfPos;
			// Distance is measured from the trap's root, while direction and line of sight start
			// at the rotating source.
			float distSqrToPlayer						= (BehaviourSingleton< DungeonPlayer >.Instance.cachedTransform.position
														  - cachedTransform.position).sqrMagnitude;

			// check view angle first
			Vector3 dirToPlayerNormalized				= lookDirToPlayer.normalized;
			Vector3 laserForwardNormalized				= laserForward.normalized;
			laserForwardNormalized.y					= 0.0f;
			
			Vector3 dirToPlayerNormalizedFlat			= dirToPlayerNormalized;
			dirToPlayerNormalizedFlat.y					= 0.0f;
			dirToPlayerNormalizedFlat.Normalize();

			// The cone test zeroes y on both directions, so height does not affect it. The result
			// is compared with viewRange from Start.
			if(distSqrToPlayer <= newAggroRadius
				&& Vector3.Dot(laserForwardNormalized, dirToPlayerNormalizedFlat) >= viewRange)
			{
				// then check LOS
				if(!Physics.Raycast(selfPos, dirToPlayerNormalized, lookDirToPlayer.magnitude, m_LOS_collision_mask))
				{
					// Any obstacle on the line-of-sight layers between source and player skips
					// this branch and cancels aggro. The wind-up restarts only on the transition
					// into aggro.
					currentRotationSpeedDegreesPerSecond	= m_chaseRotationSpeedDegreesPerSecond;
					if(!isAggro)
					{
						timeLeftBeforeCanStartFiring			= m_windupTimeBeforeFiring;
					}

					isAggro									= true;
					return;
				}
			}

			currentRotationSpeedDegreesPerSecond	= m_rotationSpeedDegreesPerSecond;
			isAggro 								= false;
		}

		#endregion

	
		#region Debug Methods

		private void OnDrawGizmos()
		{	
			// aggro activity
			Color aggroColor;
			// In the editor, the inner sphere shows the engage radius and is red while aggro. The
			// yellow sphere shows the release radius.
			if(isAggro)
			{
				aggroColor							= Color.red;
			}
			else
			{
				aggroColor							= Color.green;
			}

			aggroColor.a							= 0.5f;

			Vector3 gizmoPos						= this.transform.position;
			Gizmos.color							= aggroColor;
			Gizmos.DrawWireSphere(gizmoPos, m_aggroRadius);



			Gizmos.color							= Color.yellow;
			Gizmos.DrawWireSphere(gizmoPos, m_endAggroRadius);
		}

		#endregion
	}
}
