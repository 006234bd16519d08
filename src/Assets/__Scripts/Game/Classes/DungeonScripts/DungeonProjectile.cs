/*
 * Flies a projectile from a start point toward a target point in FixedUpdate, optionally steering
 * toward a tracked transform, and sweeps a sphere along each step's movement to detect hits.
 * Launch sets the start, aim point, lifetime and caster before the first FixedUpdate. Flight ends
 * on reaching the aim point, on running out of lifetime, or on a sphere-cast hit against
 * collisionLayerMask; Impact then spawns an effect and FixedUpdate counts down lifeAfterImpact
 * before destroying the object. On a hit, damage goes to a DungeonPlayer or DungeonAI on the
 * struck object, either flat or percentage as chosen by global flags, and a Switch on it is
 * flipped.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class DungeonProjectile : MonoBehaviour, IProjectile {

	// Unity event on impact.
	public float velocity;
	public float collisionRadius = 0.1f;
	public float lifeAfterImpact;
	/// <summary>
	/// Only used to derive the flight lifetime in Launch; with a positive velocity the infinite
	/// default gives an infinite lifetime, so flight ends only at the aim point or on a hit.
	/// </summary>
	public float maxDistance = float.PositiveInfinity;
	public GameObject impactEffect;
	public UnityEvent onImpact;
	public string sourceNode;
	public LayerMask collisionLayerMask;
	public float damageMin;
	public float damageMax;
	[System.Serializable]
	public class ImpactEffectParams {
		public GameObject impactEffect;
		public LayerMask validCollisionLayerMask;
	}
	[Tooltip("Use if different impact effects need to be specified by collision type.")]
	[SerializeField]
	private List<ImpactEffectParams> m_impactEffectParams = new List<ImpactEffectParams>();
	[SerializeField]
	private float m_minPercentageDamage = 5.0f;
	[SerializeField]
	private float m_maxPercentageDamage = 5.0f;
	[Tooltip("Normalized 0.0 to 1.0 value with 1 being more aggressive homing, 0 is none.")]
	[SerializeField]
	private float m_homingMagnitude;
	[SerializeField]
	private float m_homingTargetHeightOffset = 1.0f;
	[Tooltip("Hack to explicitly grab player transform for homing effect.")]
	[SerializeField]
	private bool m_alwaysTargetsPlayer = false;

	[SerializeField]
	private bool m_tryImpactGround = false;

	public bool doImpact = false;

	private Vector3 mStartPos;
	private Vector3 mTargetPos;
	private Transform targetTransform { get; set; }
	private GameObject caster { get; set; }
	/// <summary>
	/// Seconds of flight left before a forced impact, then reused after impact as seconds left
	/// before the object is destroyed.
	/// </summary>
	private float mLifetimeLeft;

	/// <summary>
	/// Once set it is never cleared, so movement and hit checks stop for good.
	/// </summary>
	private bool mImpacted;

	private Transform cachedTransform { get; set; }

	#region IProjectile implementation
	public float homingMagnitude {
		get {
			return m_homingMagnitude;
		}
		set {
			m_homingMagnitude = value;
		}
	}
	#endregion

	void Awake() {
		cachedTransform = transform;
	}

	void Start() {
		foreach(var entry in m_impactEffectParams) {
			// Ensure that the impact layermasks are at most equal to the projectile's layermask.
			entry.validCollisionLayerMask = entry.validCollisionLayerMask & collisionLayerMask;
		}
	}


	public void Launch(GameObject sourceObj, Vector3 source, Vector3 target, GameObject targetObj = null, bool fireFromSource = false) {
		if (targetObj != null) {
			targetTransform = targetObj.transform;
		}

		// Overrides any targetObj passed in.
		if (m_alwaysTargetsPlayer && BehaviourSingleton<DungeonPlayer>.Exists) {
			targetTransform = BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform;
		}

		// Get starting position from specific node in source object.
		mStartPos = cachedTransform.position;
		// Without a source object, or if the named node is missing, the projectile starts from its
		// current position.
		if (sourceObj && !sourceNode.Blank()) {
			var node = sourceObj.FindChildByName(sourceNode);
			if (node != null) {
				mStartPos = node.transform.position;
			} else {
				Debug.Log("ERROR: Can't find projectile source node " + sourceNode);
			}
		}
		// Launch out of front of source game object.
		if (fireFromSource && sourceObj != null) {
			// The target argument is ignored here; the aim point is 100 units along the source's
			// forward, measured from source rather than from the start position.
			mTargetPos = source + sourceObj.transform.forward * 100.0f;
		} else {
			mTargetPos = target;
		}

		cachedTransform.position = mStartPos;

		// Set lifetime.
		mLifetimeLeft = maxDistance / velocity * 1.25f;

		RotateTowardTarget();

		caster = sourceObj;
	}

	void RotateTowardTarget() {
		var dir = mTargetPos - cachedTransform.position;
		// Skips rotation when the projectile already sits on the aim point, since there is no
		// direction to face.
		if (dir.sqrMagnitude > 0.0f) {
			dir.Normalize();
			cachedTransform.rotation = Quaternion.LookRotation(dir);
		}
	}

	void Impact() {
		mImpacted = true;
		mLifetimeLeft = lifeAfterImpact;

		GameObject effectInstance = null;
		if (impactEffect == null) {
			var pos = cachedTransform.position;
			var ray = new Ray();
			ray.origin = pos;
			foreach(var entry in m_impactEffectParams) {
				ray.direction = (mTargetPos - pos).normalized;
				if (m_tryImpactGround) {
					// Adding straight down to a horizontal unit direction and normalizing tilts
					// the ray 45 degrees toward the ground.
					ray.direction = ray.direction + Vector3.down;
					ray.direction.Normalize();
				}
				// An entry matches if its layers overlap the sphere at the current position or lie
				// within three radii ahead along the ray.
				if (entry.impactEffect != null && (Physics.CheckSphere(pos, collisionRadius, entry.validCollisionLayerMask.value) || Physics.SphereCast(ray, collisionRadius, collisionRadius * 3.0f, entry.validCollisionLayerMask.value))) {
					effectInstance = Effects.SpawnEffect(entry.impactEffect, gameObject);
					break;
				}
			}
		} else {
			effectInstance = Effects.SpawnEffect(impactEffect, gameObject);
		}

		// World space instances should stay where they're spawned.
		// Otherwise parent to projectile.
		if (effectInstance != null) {
			// Moving the effect under the projectile's own parent takes it out of the projectile's
			// hierarchy, so Destroy(gameObject) later does not remove it.
			effectInstance.transform.parent = cachedTransform.parent;
			var impactEffectControls = effectInstance.GetComponentsInChildren<ISkillShot>();
			foreach (var control in impactEffectControls) {
				control.caster = caster;
			}
		}
	}

	void FixedUpdate () {
		if (mImpacted) {
			mLifetimeLeft -= Time.fixedDeltaTime;
			if (mLifetimeLeft < 0.0f) {
				Destroy(gameObject);
			}
			return;
		}

		// Calculate homing direction, currently towards target only.
		if (targetTransform != null) {
			var searchPos = targetTransform.position;
			searchPos.y += m_homingTargetHeightOffset;
			var targetDir = (searchPos - cachedTransform.position);
			targetDir.Normalize();
			var forwardDir= (mTargetPos - cachedTransform.position);
			forwardDir.Normalize();
			var dot = Vector3.Dot(targetDir, forwardDir);
			// Steering is skipped when the target is behind or beside the flight direction (dot at
			// or below 0) or already straight ahead (dot 1). Example: dot 0.5, homingMagnitude
			// 0.8, fixedDeltaTime 0.02 give d 0.8 and perc 1.6 * 0.02 = 0.032, a 3.2% blend toward
			// the target. When homingMagnitude is below dot, d / dot is 1 and perc equals
			// fixedDeltaTime.
			if (dot > 0.0f && dot < 1.0f) {
				var d = Mathf.Max(dot, homingMagnitude);
				var perc = Mathf.Clamp01((d / dot) * Time.fixedDeltaTime);
				var invPerc = 1.0f - perc;
				var steer = perc * targetDir + invPerc * forwardDir;
				// The aim point is replaced with one 10 units along the blended direction, so once
				// homing acts the original target point is no longer the arrival point.
				mTargetPos = cachedTransform.position + steer * 10.0f;
			}
		}

		RotateTowardTarget();

		mLifetimeLeft -= Time.fixedDeltaTime;

		var lastPos = cachedTransform.position;
		// MoveTowards never overshoots and lands exactly on the aim point when it is within one
		// step, which the equality check below relies on.
		cachedTransform.position = Vector3.MoveTowards(cachedTransform.position, mTargetPos, Time.fixedDeltaTime * velocity);

		// An impact at the aim point or from timeout runs no sweep, so nothing is damaged on that
		// step.
		if (cachedTransform.position == mTargetPos || mLifetimeLeft < 0.0f) {
			Impact();
		} else {
			var currPos = cachedTransform.position;
			var move = currPos - lastPos;
			var dist = move.magnitude;
			// Check for impacts along path
			RaycastHit hitInfo;
			// Sweeping from the previous position along this step's movement catches colliders the
			// projectile passed through between physics steps; only the first hit is handled.
			if (Physics.SphereCast(lastPos, collisionRadius, move.normalized, out hitInfo, dist, collisionLayerMask.value)) {
				Impact();
				// EMERGENCY damage hack to make sure all hero fighters attached to manager are checked.
				var gObj = hitInfo.collider.gameObject;
				var dPlayer = gObj.GetComponent<DungeonPlayer>();
				if (dPlayer != null) {
					// The global flags choose between the current fighter and all fighters, and
					// between percentage and flat damage.
					if(Singleton<BC.GlobalVars>.Instance.trapsAffectOnlyCurrentHero){
						if(Singleton<BC.GlobalVars>.Instance.trapsPercentileDamage){
							dPlayer.AttemptApplyPercentageDamageCurrentFighter(m_minPercentageDamage, m_maxPercentageDamage, 0.1f, doImpact);
						}else{
							dPlayer.AttemptApplyDamageCurrentFighter(damageMin, damageMax, 0.1f, doImpact);
						}
					}else{
						if(Singleton<BC.GlobalVars>.Instance.trapsPercentileDamage){
							dPlayer.AttemptApplyPercentageDamageAll(m_minPercentageDamage, m_maxPercentageDamage, 0.1f, doImpact);
						}else{
							dPlayer.AttemptApplyDamageAll(damageMin, damageMax, 0.1f, doImpact);
						}
					}
				}
				var dEnemy = gObj.GetComponent<DungeonAI>();
				if (dEnemy != null) {
					if(Singleton<BC.GlobalVars>.Instance.trapsPercentileDamage){
						dEnemy.ApplyPercentageDamage(m_minPercentageDamage, m_maxPercentageDamage, 0.1f, doImpact, Singleton<BC.GlobalVars>.Instance.minEnemyHealthPctRemainingFromTraps);
					}
					else{
						dEnemy.ApplyDamage(damageMin, damageMax, 0.1f, doImpact);
					}
					// A projectile cast by the player makes the struck enemy aggro toward the
					// player's position.
					if (caster != null && caster.GetComponent<DungeonPlayer>() != null) {
						dEnemy.ForceAggro(BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform.position);
					}
				}

				var switchObj = gObj.GetComponent<Switch>();
				if (switchObj != null) {
					switchObj.Flip();
				}
			}

		}
	}
}
