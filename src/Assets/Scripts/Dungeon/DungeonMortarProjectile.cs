/*
 * Drops a burst of mortar shells around a target point after Launch is called, then removes
 * itself. Launch picks a random total duration, builds an ascending schedule of shell times
 * starting at zero and arms the component. Update then advances a clock each frame and spawns
 * every shell whose time has passed, at a ground point found by raycasting within the radius. It
 * destroys the object on the frame after the last shell.
 */
using System;
using System.Collections.Generic;
using BC.AI;
using UnityEngine;
using BC;

/// <summary>
/// A projectile that simulates mortar shells raining down on an AOE around the target
/// </summary>
namespace BCDungeon
{
	public class DungeonMortarProjectile : MonoBehaviour, IProjectile
	{
        #region Serialized Inspector Fields
        [SerializeField]
		private GameObject m_mortarShellPrefab = null;

		[SerializeField]
		private int m_numberOfShells = 3;

		[SerializeField]
		private float m_radius = 5;

		[SerializeField]
		private float m_minTimeToDropAllShells = 1f;

		[SerializeField]
		private float m_maxTimeToDropAllShells = 2f;

		private List<float> m_fireTimes = new List<float>();

		[SerializeField]
		private bool m_firstHitCentered = true;
        #endregion

        #region Properties

        public Transform cachedTransform {get; private set;}

        private GameObject mortarShellPrefab
        {
            get { return m_mortarShellPrefab; }
        }

        private int numberOfShells
        {
            get { return m_numberOfShells; }
        }

        private float radius
        {
            get { return m_radius; }
        }

        private float minTimeToDropAllShells
        {
            get { return m_minTimeToDropAllShells; }
        }

        private float maxTimeToDropAllShells
        {
            get { return m_maxTimeToDropAllShells; }
        }

        private List<float> fireTimes
        {
            get { return m_fireTimes; }
        }

		private Vector3 targetCenter { get; set; }

		private float timeElapsed { get; set; }

		private int shellsFired { get; set; }

		private bool isFiring { get; set; }
        #endregion

        #region Interface

		public void Launch(GameObject sourceObj, Vector3 source, Vector3 target, GameObject targetObj = null, bool fireFromSource = false)
		{
            // Total spread of drop times, for example 1.5 seconds with the default 1 to 2 range;
            // every shell after the first gets a time between 0 and this value.
            float time = UnityEngine.Random.Range(minTimeToDropAllShells, maxTimeToDropAllShells);

			// 1 of the shells is deployed at the same time as the projectile
            // remaining shell times are determined / shuffled every launch of the projectile
			fireTimes.Add(0f);
			for (int i=1; i < numberOfShells; i++)
			{
                fireTimes.Add(UnityEngine.Random.Range(0, time));
			}

			// Update fires shells in index order and stops at the first one not yet due, so the
			// times must be ascending; for 3 shells, draws of 1.2 and 0.4 become 0, 0.4, 1.2.
			fireTimes.Sort();

			// if this is the only projectile deployed, using it's transform as the shell projectiles's targets makes little sense
			// use target position instead
			targetCenter = target;

			isFiring = true;
		}

		void Awake()
		{
			cachedTransform = transform;
			isFiring = false;
			timeElapsed = 0f;
			shellsFired = 0;
		}
        #endregion

        #region Unity Events

		void Update() {
			if (isFiring) {
				if (shellsFired < numberOfShells) {
					// The shell at time 0 fires on the first Update after Launch with a nonzero
					// frame time, because the test below is strictly less-than.
					timeElapsed += Time.deltaTime;

					for (int i = shellsFired; i < numberOfShells; ++i) {
						if (fireTimes [i] < timeElapsed) {
							LayerMask layerMask = LayerMask.GetMask( "Ground", "NavMesh", "Obstacles", "VisualObstacles" );
							int numRetries = 4;
							int numAttempts = 0;
							Vector3 projectPoint = targetCenter;
							// With m_firstHitCentered set, shell 0 lands exactly on targetCenter
							// without a raycast; every other shell gets a random point within the
							// radius.
							if (!m_firstHitCentered || i > 0) {
								RaycastHit hitInfo;
								do {
									Vector2 randomPointInCircle = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(0f, radius);
									projectPoint = targetCenter;
									projectPoint.x += randomPointInCircle.x;
									projectPoint.z += randomPointInCircle.y;
									// Starting 64 units above the target and casting down 100 lets
									// ground from 64 above to 36 below targetCenter be hit; after
									// 4 misses the shell falls back to targetCenter.
									projectPoint.y += 64;

									// cast down at most 100 units
									if (Physics.Raycast(projectPoint, Vector3.down, out hitInfo, 100, layerMask)) {
										break;
									}
									numAttempts++;
								} while (numAttempts < numRetries);
								if (numAttempts != numRetries) {
									projectPoint = hitInfo.point;
								} else {
									projectPoint = targetCenter;
								}
							}
							// Keeps shells from spawning high on geometry: a hit at y 3 with a
							// target at y 1 is clamped to 1.5, then lifted to 1.6.
							projectPoint.y = Mathf.Min (projectPoint.y, targetCenter.y + 0.5f);
							projectPoint.y += 0.1f;

							// Shells are parented to this object's parent, not to it, so they
							// outlive the Destroy below.
							GameObject.Instantiate (mortarShellPrefab, projectPoint, Quaternion.identity, cachedTransform.parent);
							shellsFired++;
						} else {
							break;
						}
					}
				} else {
					GameObject.Destroy (this.gameObject);
				}
			}
		}
        #endregion
	}
}
