/*
 * Groups its child PatrolNodes into a route that one object at a time may occupy. Update rebuilds
 * the node array and drops an occupant that has gone inactive. RequestOccupancy grants the path to
 * an object within reach and sight of a node, or confirms the current occupant, and ClearOccupant
 * frees it.
 */
using UnityEngine;

namespace BC.AI
{
	[ExecuteInEditMode]
	public class PatrolPath : MonoBehaviour 
	{
		//======================================================================
		//Members
		//======================================================================
		private PatrolNode[] m_patrolNodes;

		[SerializeField]
		private GameObject m_debugInfoOccupant;

		[SerializeField]
		private bool m_isClosedLoop = false;

		//======================================================================
		//Properties
		//======================================================================
		public Transform 		cachedTransform 		{ get; private set; }
		public PatrolNode[] 	patrolNodes 			{ get { return this.m_patrolNodes; } }
		/// <summary>
		/// Backed by a serialized field, so the current occupant shows in the inspector.
		/// </summary>
		public GameObject 		occupant 				{ get { return m_debugInfoOccupant; } private set { m_debugInfoOccupant = value; } }
		private float 			closestOccupantDistSq	{ get; set; }
		public bool				isClosedLoop			{ get { return this.m_isClosedLoop; } }
		public bool 			isOccupied				{ get { return this.occupant != null; } }
		public bool 			isValid					{ get { return this.patrolNodes != null && this.patrolNodes.Length > 0; } }

		//======================================================================
		//Methods
		//======================================================================
		void Awake()
		{	
			this.closestOccupantDistSq = float.PositiveInfinity;
			this.cachedTransform = this.transform;
		}
		
		void Update()
		{
			// The node array is rebuilt when it is missing, when its length differs from the
			// direct child count, or when the transform changed.
			if(m_patrolNodes == null || (this.m_patrolNodes.Length != this.cachedTransform.childCount) || this.cachedTransform.hasChanged)
			{
				m_patrolNodes = this.cachedTransform.GetComponentsInChildren<PatrolNode>();
			}

			if((occupant != null) && (!occupant.activeInHierarchy))
			{
				occupant = null;
			}
		}

		public bool RequestOccupancy(Transform objTransform, float distance)
		{
			if(objTransform != null && occupant == null)
			{
				// With a distance of 5, distSq is 25, so a node 3 units away (d of 9) qualifies if
				// the line to it is clear; the closest qualifying node is found, but only its
				// existence decides the result.
				float distSq = distance*distance;
				PatrolNode node = null;
				float closestDist = float.PositiveInfinity;
				
				foreach(PatrolNode n in patrolNodes)
				{
					if((n == null) || !n.isActiveAndEnabled)
					{
						// A single missing or disabled node makes the whole request fail.
						return false;
					}

					float d = (n.cachedTransform.position - objTransform.position).sqrMagnitude;

					// Both ends of the line are raised 1.1 units above the object and the node,
					// and any collider crossing it rules the node out.
					Vector3 offset = new Vector3(0, 1.1f, 0.0f);
					if(d <= distSq && !Physics.Linecast(objTransform.position + offset, n.cachedTransform.position + offset) && d < closestOccupantDistSq && (d < closestDist))
					{
						closestDist = d;
						node = n;
					}
				}
				
				if(node != null)
				{
					occupant = objTransform.gameObject;
					return true;
				}
			}
			else if(objTransform != null && objTransform.gameObject == occupant)
			{
				// An occupant that asks again is confirmed without any distance or sight test.
				return true;
			}

			return false;
		}

		public void ClearOccupant()
		{
			occupant = null;
		}

		void OnDrawGizmos() 
		{
			if(this.isOccupied)
			{
				Gizmos.color = Color.green;
			}
			else
			{
				Gizmos.color = Color.yellow;	
			}
			
			if(m_patrolNodes != null)
			{
				PatrolNode prev = null;
				foreach(PatrolNode pn in this.m_patrolNodes)
				{	
					if(prev != null)
					{
						Gizmos.DrawLine(prev.cachedTransform.position, pn.cachedTransform.position);
					}

					prev = pn;
				}

				//Connect closing nodes
				if(m_patrolNodes.Length > 2 && this.isClosedLoop)
				{
					// The closing segment is drawn only for loops of more than two nodes.
					Gizmos.DrawLine(m_patrolNodes[0].cachedTransform.position, m_patrolNodes[m_patrolNodes.Length-1].cachedTransform.position);	
				}
			}
		}
	}
}
