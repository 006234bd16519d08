using UnityEngine;

namespace BC.AI
{
	/// <summary>
	/// Specifies where an enemy is allowed to wander
	/// </summary>
	[ExecuteInEditMode]
	public class WanderArea : MonoBehaviour 
	{
		//======================================================================
		//Properties
		//======================================================================
		public GameObject 	occupant { get; private set; }
		public AIBehavior 	occupantBehavior { get; private set; }
		private Collider 	area { get; set; }

		//======================================================================
		//Methods
		//======================================================================
		void Awake()
		{
			this.area = this.GetComponent<Collider>();
			
			if(this.area == null)
			{
				this.area = this.gameObject.AddComponent<BoxCollider>();
				this.area.isTrigger = true;
			}
		}

		void OnTriggerEnter(Collider other)
		{
			claimOccupant(other);
		}

		void OnTriggerExit(Collider other)
		{
			if(other.gameObject == this.occupant)
			{
				this.Clear();
			}
		}

		public void Clear()
		{
			if(this.occupantBehavior != null)
			{
				WanderBehavior wanderBehavior = occupantBehavior.currentBehavior as WanderBehavior;
					
				if(wanderBehavior != null)
				{
					wanderBehavior.wanderArea = null;
				}
				this.occupant = null;
				this.occupantBehavior = null;
			}
		}
		
		public void AdjustWanderTarget(ref Vector3 moveTarget)
		{
			Bounds b = this.area.bounds;
			
			if(!b.Contains(moveTarget))
			{
				moveTarget = b.ClosestPoint(moveTarget);
			}
		}

		/// <summary>
		/// Claims an occupant who has AIBehavior, returns true if occupant has claimed.
		/// </summary>
		/// <returns><c>true</c>, if occupant has been claimed, <c>false</c> otherwise.</returns>
		/// <param name="other"> collider from OnTriggerEnter </param>
		private bool claimOccupant(Collider other)
		{
			if(this.occupant != null)
			{
				return false;
			}

			AIBehavior ai = other.gameObject.GetComponentInChildren<AIBehavior>();
			
			if(ai != null)
			{
				return ai.SetWanderArea(this);
			}
			
			return false;
		}
		
		/// <summary>
		/// Set True, if wander behavior is new occupant, otherwise return false.
		/// </summary>
		/// <returns><c>true</c>, if occupant was set, <c>false</c> otherwise.</returns>
		/// <param name="ai">Ai.</param>
		public bool SetOccupant(WanderBehavior ai)
		{
			if(this.occupant != null)
			{
				return false;
			}

			this.occupantBehavior = ai.behaviorController;
			this.occupant = occupantBehavior.transform.parent.gameObject;
			ai.wanderArea = this;
				
			return true;
		}
	}
}
