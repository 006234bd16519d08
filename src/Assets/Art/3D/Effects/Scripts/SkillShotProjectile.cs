/*
 * Spawns one projectile when this object starts and parents it under the root of the player
 * visual, or of this object if there is no player. It passes the caster to every ISkillShot inside
 * the projectile and then launches it. Start turns the two degree settings into 1 - cos(angle)
 * tolerances. launchProjectile uses them to pick the AI most in line with the aim and to turn
 * homing on or off on a DungeonProjectile.
 */
using System;
using UnityEngine;

namespace BCDungeon
{
	public class SkillShotProjectile : MonoBehaviour, ISkillShot
	{
		[SerializeField]
		private GameObject m_projectilePrefab;
		[SerializeField]
		private int m_autoAimArcDegrees;
		[SerializeField]
		private int m_homingCorrectionDegrees;

		private Transform referenceTransform { get; set; }
		private Transform rootTransform { get; set; }
		public GameObject caster { get; set; }
		public int sourceLevel { get; set; }
		private GameObject projectilePrefab { get { return m_projectilePrefab; } }

		private float autoAimTolerance { get; set; }
		private float homingMagnitude;

		private void Start()
		{
			// Example: a 30 degree arc gives 1 - cos(30°) ≈ 0.134. An arc of 0 gives 0, which
			// skips auto-aim entirely and leaves the projectile's homing as it was.
			autoAimTolerance = 1 - Mathf.Cos( m_autoAimArcDegrees * Mathf.Deg2Rad );
			homingMagnitude = 1 - Mathf.Cos( m_homingCorrectionDegrees * Mathf.Deg2Rad );
			
			referenceTransform = transform;
			if ( BehaviourSingleton<DungeonPlayer>.Instance != null )
			{
				referenceTransform = BehaviourSingleton<DungeonPlayer>.Instance.visual.transform;
			}

			rootTransform = referenceTransform.root;

			launchProjectile();
		}

		#region Private Methods
		private void launchProjectile()
		{
			ISkillShot[] skillShots;
			IProjectile projectileRef;

			// Create projectile instance.
			GameObject projectile = Effects.SpawnEffect( projectilePrefab, referenceTransform.gameObject );
			
			// Set the parent to the root.
			projectile.transform.parent = rootTransform;

			// Re-point the projectile to it's caster.
			projectileRef = projectile.GetComponent<IProjectile>();
			if ( projectileRef != null )
			{
				skillShots = projectile.GetComponentsInChildren<ISkillShot>();
				foreach ( ISkillShot skillShot in skillShots )
				{
					skillShot.caster = this.caster;
				}

				// Offset target position to direction from caster.
				Vector3 target = referenceTransform.position - referenceTransform.forward * 100;
				GameObject homingTarget = null;

				// Auto-aim
				float bestAimDot = 0f;
				if ( autoAimTolerance > 0f )
				{
					DungeonAI myAI = null;
					DungeonAI[] dungeons;
					dungeons = FindObjectsOfType<DungeonAI>();
					Vector3 pos = referenceTransform.position;
					Vector3 dir = -referenceTransform.forward;

					foreach ( DungeonAI ai in dungeons )
					{
						Vector3 targToAI = ai.cachedTransform.position - pos;
						targToAI.Normalize();
						float aimDot = Vector3.Dot( targToAI, dir );
						// Keeps the AI with the largest cosine to the aim direction, which is the
						// most in line rather than the nearest. AIs 90 degrees or more off the aim
						// can never win because the best value starts at zero.
						if ( aimDot > 0f && aimDot > bestAimDot )
						{
							myAI = ai;
							bestAimDot = aimDot;
						}
					}

					DungeonProjectile dungeonProjectile = projectileRef as DungeonProjectile;
					// With a tolerance of 0.134, an AI is accepted only if its dot is at least
					// 0.866, meaning within 30 degrees. Otherwise homing is set to zero and the
					// default aim point stays.
					if ( ( 1f - bestAimDot  <= autoAimTolerance ) && myAI != null )
					{
						if ( dungeonProjectile != null )
						{
							dungeonProjectile.homingMagnitude = homingMagnitude;
						}

						homingTarget = myAI.gameObject;
						target = myAI.cachedTransform.position;
					}
					else
					{
						if ( dungeonProjectile != null )
						{
							dungeonProjectile.homingMagnitude = 0f;
						}
					}

				}

				projectileRef.Launch( this.caster, referenceTransform.position, target, homingTarget, false );
			}
		}
		#endregion
	}
}
