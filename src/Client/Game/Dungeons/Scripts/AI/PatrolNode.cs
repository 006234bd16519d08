/*
 * Marks a waypoint that must be a direct child of a PatrolPath. It checks its parent on Awake and
 * whenever its transform reports a change, and caches the PatrolPath it finds. It draws a red,
 * green or yellow sphere for a node that is invalid, occupied or free. GetWaitTime hands out a
 * random wait for an AI that reaches the node.
 */
using UnityEngine;

namespace BC.AI
{
	/// <summary>
	/// Waypoint for an AI to traverse as they follow their PatrolPath
	/// </summary>
	[ExecuteInEditMode]
	public class PatrolNode : MonoBehaviour 
	{
		//======================================================================
		//Members
		//======================================================================

		[SerializeField]
		private float m_minWaitTimeWhenReached = 2.0f;

		[SerializeField]
		private float m_maxWaitTimeWhenReached = 3.0f;

		private bool m_isValid = true;
		
		//======================================================================
		//Properties
		//======================================================================
		public Transform	cachedTransform 	{ get; private set; }
		private PatrolPath	controllingPath 	{ get; set; }
		private float 		minWaitTimeWhenReached { get { return this.m_minWaitTimeWhenReached; } }
		private float 		maxWaitTimeWhenReached { get { return this.m_maxWaitTimeWhenReached; } }

		//======================================================================
		//Methods
		//======================================================================
		/// <summary>
		/// Use this for initialization
		/// </summary>
		void Awake()
		{
			this.cachedTransform = this.transform;
			
			m_isValid = verifyParent();
			
			// Keeps the wait range ordered for Random.Range; a max below the min is raised to the
			// min.
			if(this.m_maxWaitTimeWhenReached < this.m_minWaitTimeWhenReached)
			{	
				this.m_maxWaitTimeWhenReached = this.m_minWaitTimeWhenReached;
			}
		}
		
		void Update()
		{
			// The parent is rechecked only when the transform reports a change, not on every
			// frame.
			if(this.cachedTransform.hasChanged)
			{
				m_isValid = verifyParent();
			}
		}

		void OnDrawGizmos() 
		{
			Color sphereColor = Color.red;

			if(this.m_isValid)
			{
				// Reached only when the last check found a PatrolPath parent.
				if(this.controllingPath.isOccupied)
				{
					sphereColor = Color.green;
				}
				else
				{
					sphereColor = Color.yellow;	
				}
			}

			sphereColor.a = 0.5f;
			Gizmos.color = sphereColor;
			Gizmos.DrawSphere(transform.position, 1.15f);
		}

		public float GetWaitTime()
		{
			return Random.Range(this.minWaitTimeWhenReached, this.maxWaitTimeWhenReached);	
		}

		/// <summary>
		/// Verify that parent has PatrolPath attached.
		/// </summary>
		/// <returns><c>true</c>, if parent has the PatrolPath, <c>false</c> otherwise.</returns>
		private bool verifyParent()
		{
			bool hasPatrolParent = false;
			
			// A node with no parent is invalid but returns before the error log.
			if(this.cachedTransform.parent == null)
			{
				return false;
			}
			
			this.controllingPath = this.cachedTransform.parent.GetComponent<PatrolPath>();
			
			hasPatrolParent = (this.controllingPath != null);
			
			// The error is logged only when a node goes from valid to invalid, so a bad node
			// reports once rather than on every check; m_isValid starts true, so a failing Awake
			// logs.
			if(!hasPatrolParent && (hasPatrolParent != this.m_isValid))
			{
				Debug.LogError("Patrol Node: " + this.gameObject.name + " must be child of PatrolPath.", this.gameObject);
			}
			
			return hasPatrolParent;
		}
	}
}
