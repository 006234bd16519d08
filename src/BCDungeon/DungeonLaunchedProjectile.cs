/*
 * Flies a projectile on a gravity arc from a start point toward a target and damages players it
 * strikes. Launch places it and sets the initial velocity; until then FixedUpdate does nothing.
 * Each fixed step adds gravity, moves, turns along the velocity and, after a short delay,
 * sphere-casts along the step's path. Any hit calls impact once, which spawns the effect and hands
 * the caster to its ISkillShot components, and then every DungeonPlayer among the hits takes
 * damage chosen by global trap settings. The object destroys itself timeAfterImpact seconds after
 * impact.
 */
using BC;
using UnityEngine;

namespace BCDungeon
{
	public class DungeonLaunchedProjectile : MonoBehaviour, IProjectile
	{
		[SerializeField]
		private GameObject m_impactEffect;

		[SerializeField]
		private LayerMask m_collisionLayerMask;

		[SerializeField]
		private float m_gravity = -9.81f;

		[SerializeField]
		private float m_arcHeight = 4f;

		[SerializeField]
		private float m_timeAfterImpact = 0.4f;

		[SerializeField]
		private float m_collisionRadius = 0.2f;

		[SerializeField]
		private float m_minDamage;

		[SerializeField]
		private float m_maxDamage;

		[SerializeField]
		private float m_minPercentageDamage = 5f;

		[SerializeField]
		private float m_maxPercentageDamage = 5f;

		[SerializeField]
		private bool m_playImpact;

		public Transform cachedTransform { get; private set; }

		private GameObject caster { get; set; }

		private float gravity
		{
			get
			{
				return m_gravity;
			}
		}

		private float arcHeight
		{
			get
			{
				return m_arcHeight;
			}
		}

		private GameObject impactEffect
		{
			get
			{
				return m_impactEffect;
			}
		}

		private float timeAfterImpact
		{
			get
			{
				return m_timeAfterImpact;
			}
		}

		private float collisionRadius
		{
			get
			{
				return m_collisionRadius;
			}
		}

		private LayerMask collisionLayerMask
		{
			get { return m_collisionLayerMask; }
		}

		private float minDamage
		{
			get
			{
				return m_minDamage;
			}
		}

		private float maxDamage
		{
			get
			{
				return m_maxDamage;
			}
		}

		private float minPercentageDamage
		{
			get
			{
				return m_minPercentageDamage;
			}
		}

		private float maxPercentageDamage
		{
			get
			{
				return m_maxPercentageDamage;
			}
		}

		private Vector3 velocity { get; set; }

		private float timeSinceImpact { get; set; }

		private float timeSinceLaunch { get; set; }

		private float timeTillTestImpact { get; set; }

		private bool playImpact
		{
			get
			{
				return m_playImpact;
			}
		}

		private bool isLaunched { get; set; }

		private bool isImpacted { get; set; }

		private void Awake()
		{
			cachedTransform = base.transform;
			timeSinceImpact = 0f;
			isLaunched = false;
			isImpacted = false;
		}

		private void FixedUpdate()
		{
			// After impact only the countdown runs, so no further movement or damage happens.
			if (isImpacted)
			{
				timeSinceImpact += Time.fixedDeltaTime;

				if (timeSinceImpact >= timeAfterImpact)
				{
					Destroy(gameObject);
				}
			}
			else if (isLaunched)
			{
				Vector3 gravityForce = new Vector3(0f, gravity, 0f);
				velocity += gravityForce * Time.fixedDeltaTime;

				Vector3 deltaPos = velocity * Time.fixedDeltaTime;
				cachedTransform.position += deltaPos;

				if (velocity.sqrMagnitude > 0)
				{
					// Skips a zero velocity, which has no direction to face.
					cachedTransform.rotation = Quaternion.LookRotation(velocity, Vector3.up);
				}

				timeSinceLaunch += Time.fixedDeltaTime;

				if (timeSinceLaunch < timeTillTestImpact)
				{
					return;
				}

				// Sweeps a sphere of collisionRadius from the position just reached along the
				// step's direction, for the step's length.
				RaycastHit[] hits = Physics.SphereCastAll(cachedTransform.position, collisionRadius, deltaPos, deltaPos.magnitude, (int)collisionLayerMask);

				if (hits.Length > 0)
				{
					impact();

					for (int i = 0; i < hits.Length; i++)
					{
						GameObject hitGo = hits[i].collider.gameObject;

						DungeonPlayer hitPlayer = hitGo.GetComponent<DungeonPlayer>();

						// Damage is applied once per hit collider carrying DungeonPlayer;
						// trapsAffectOnlyCurrentHero picks the current fighter over all, and
						// trapsPercentileDamage picks the percentage range over the flat one.
						if (hitPlayer != null)
						{
							if (Singleton<GlobalVars>.Instance.trapsAffectOnlyCurrentHero)
							{
								if (Singleton<GlobalVars>.Instance.trapsPercentileDamage)
								{
									hitPlayer.AttemptApplyPercentageDamageCurrentFighter(minPercentageDamage, maxPercentageDamage, 0.1f, playImpact);
								}
								else
								{
									hitPlayer.AttemptApplyDamageCurrentFighter(minDamage, maxDamage, 0.1f, playImpact);
								}
							}
							else
							{
								if (Singleton<GlobalVars>.Instance.trapsPercentileDamage)
								{
									hitPlayer.AttemptApplyPercentageDamageAll(minPercentageDamage, maxPercentageDamage, 0.1f, playImpact);
								}
								else
								{
									hitPlayer.AttemptApplyDamageAll(minDamage, maxDamage, 0.1f, playImpact);
								}
							}
						}
					}
				}
			}
		}

		private void impact()
		{
			isImpacted = true;

			GameObject impactedGo = Instantiate(impactEffect, cachedTransform.position, cachedTransform.rotation, cachedTransform.parent);

			if (caster != null)
			{
				ISkillShot[] skillShots = impactedGo.GetComponentsInChildren<ISkillShot>();

				foreach (ISkillShot shot in skillShots)
				{
					shot.caster = caster;
				}
			}
		}

		public void Launch(GameObject sourceObj, Vector3 startPos, Vector3 targetPos, GameObject targetObj = null, bool fireFromSource = false)
		{
			cachedTransform.position = startPos;

			// visualHeight is the time in seconds to rise arcHeight under gravity, and vY is the
			// launch speed that does it: the defaults give sqrt(8/9.81), about 0.90 s, and about
			// 8.86 units/s.
			float visualHeight = Mathf.Sqrt(Mathf.Abs(2f * arcHeight / gravity));
			float vY = -gravity * visualHeight;

			// Horizontal travel is spread over twice that time, 1.81 s; a target 10 units away on
			// flat ground gives about 5.5 units/s.
			velocity = (targetPos - startPos) / (2f * visualHeight);
			velocity = new Vector3(velocity.x, velocity.y + vY, velocity.z);

			timeSinceLaunch = 0f;
			// Collision tests wait until the launch vertical speed has climbed two radii: 0.4 /
			// 8.86, about 0.045 s, with the defaults.
			timeTillTestImpact = 2f * collisionRadius / velocity.y;
			isLaunched = true;
			caster = sourceObj;
		}
	}
}
