/*
 * Lets an object be interacted with through a PlayMaker FSM on the same object. An attempt is
 * allowed only while four things hold: the object is usable, the player is in range, the use limit
 * is not spent, and either there are no IFSMInteract components or one of them agrees. Interact
 * then counts the use, and stopping or cancelling sends the configured event to the FSM. Start
 * caches the FSM and the interact components that these methods read, then broadcasts
 * "refreshInteractables".
 */
using UnityEngine;

namespace BC {
	public class FSMInteractable : MonoBehaviour, IInteractable {
		[SerializeField]
		private GameObject					m_visual;
		[SerializeField]
		private string						m_onInteractEventName;
		[Tooltip("A value of -1 denotes infinite uses.")]
		[SerializeField]
		private int							m_numberOfUses				= -1;
		[SerializeField]
		private bool						m_isUsable					= true;
		[SerializeField]
		private float						m_usableDistance			= 6.0f;
		
		public Transform					cachedTransform				{ get; private set; }

		private PlayMakerFSM				fsm							{ get; set; }
		private IFSMInteract[]				interactComponents			{ get; set; }

		private int							numUsed						{ get; set; }
		
		public bool							isUsable					{ get { return m_isUsable; } set { m_isUsable = value; } }

		/// <summary>
		/// When nothing is assigned, the object's own GameObject is used and stored, so later reads
		/// skip the null check.
		/// </summary>
		public GameObject visual
		{
			get
			{
				if(m_visual == null)
					m_visual = gameObject;

				return m_visual;
			}
		}
		
		private void Awake()
		{
			isUsable			= m_isUsable;
			cachedTransform		= transform;
			numUsed				= 0;
		}
		
		private void Start()
		{
			fsm						= gameObject.GetComponent< PlayMakerFSM >();
			interactComponents		= gameObject.GetComponents< IFSMInteract >();

			// Broadcast only once the FSM and interact components have been cached in this Start.
			Singleton< SimpleEventSystem >.Instance.NotifyEvent("refreshInteractables");
		}
		
		private void OnEnable()
		{
			cachedTransform = transform;
		}
		
		public bool CanAttemptInteract(DungeonFighter f, SkillInstance si)
		{
			bool	canInteract			= false;

			// allow interaction if there are no components or any of them allows it
			if(interactComponents == null || interactComponents.Length <= 0)
			{
				canInteract = true;
			}
			else
			{
				foreach(IFSMInteract interact in interactComponents)
				{
					if(interact.CanInteract())
					{
						canInteract = true;
						break;
					}
				}
			}

			// Example: with m_numberOfUses 2, attempts pass while numUsed is 0 or 1 and fail after
			// the second Interact. Interact itself checks only m_isUsable, so the limit applies
			// through this method.
			return m_isUsable
					&& InRangeOfPlayer() && canInteract
					&& (m_numberOfUses < 0 || numUsed < m_numberOfUses);
		}
		
		public bool Interact(DungeonFighter f, SkillInstance si)
		{
			if(!m_isUsable)
				return false;

			++numUsed;

			return true;
		}
		
		public bool StopInteract()
		{
			// A blank event name leaves the FSM unsignalled. The same event is sent whether the
			// interaction stops or is cancelled.
			if(!MyExtensionMethods.Blank(m_onInteractEventName))
				fsm.SendEvent(m_onInteractEventName);

			return true;
		}
		
		public void CancelInteract()
		{
			if(!MyExtensionMethods.Blank(m_onInteractEventName))
				fsm.SendEvent(m_onInteractEventName);
		}
		
		private bool InRangeOfPlayer()
		{
			float distSqr = float.PositiveInfinity;
			
			// With no player present the check fails. Squared lengths avoid a square root, so the
			// default range of 6.0 compares against 36.
			if(BehaviourSingleton< DungeonPlayer >.InstanceNoCreate != null)
			{
				distSqr = (BehaviourSingleton< DungeonPlayer >.Instance.cachedTransform.position
						  - cachedTransform.position).sqrMagnitude;
				return distSqr < (m_usableDistance*m_usableDistance);
			}

			return false;
		}
	}
}
