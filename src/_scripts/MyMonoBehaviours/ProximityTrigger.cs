/*
 * Forwards trigger enter, exit and stay callbacks to inspector-set UnityEvents. An event fires
 * only when the other collider's GameObject carries a DungeonPlayer or DungeonAI allowed by
 * triggerObjectTypes. The required Collider must be set as a trigger for Unity to send these
 * callbacks.
 */
using UnityEngine;
using UnityEngine.Events;

namespace BC
{
    [RequireComponent(typeof(Collider))]
    public class ProximityTrigger : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent m_onTriggerEnter = new UnityEvent();
        public UnityEvent onTriggerEnter { get { return m_onTriggerEnter; } }

        [SerializeField]
        private UnityEvent m_onTriggerExit = new UnityEvent();
        public UnityEvent onTriggerExit { get { return m_onTriggerExit; } }

        [SerializeField]
        private UnityEvent m_onTriggerStay = new UnityEvent();
        public UnityEvent onTriggerStay { get { return m_onTriggerStay; } }

        /// <summary>
        /// Bit flags: the PLAYER and MONSTERS bits are tested independently, so both kinds can be
        /// allowed at once.
        /// </summary>
        [SerializeField]
		private EValidTriggerObjects triggerObjectTypes = EValidTriggerObjects.PLAYER;


        private void OnTriggerEnter( Collider other )
        {
            tryInvoke( onTriggerEnter, other );
        }

        private void OnTriggerExit( Collider other )
        {
            tryInvoke( onTriggerExit, other );
        }

        private void OnTriggerStay( Collider other )
        {
            tryInvoke( onTriggerStay, other );
        }

        /// <summary>
        /// Components are looked up on the collider's own GameObject only, not its parents. The
        /// events carry no argument, so listeners cannot tell who triggered them, and stay fires on
        /// every physics step while inside.
        /// </summary>
        private void tryInvoke( UnityEvent triggerEvent, Collider triggerCollider )
        {
			// get the colliding game object
			bool shouldInvokeEvent = false;
			DungeonPlayer player = triggerCollider.gameObject.GetComponent<DungeonPlayer>();
			DungeonAI enemy = triggerCollider.gameObject.GetComponent<DungeonAI>();
			if ((triggerObjectTypes & EValidTriggerObjects.PLAYER) != 0 && player != null)
				shouldInvokeEvent = true;
			else if ((triggerObjectTypes & EValidTriggerObjects.MONSTERS) != 0 && enemy != null)
				shouldInvokeEvent = true;
			
			// invoke proper avent
			if (shouldInvokeEvent)
				triggerEvent.Invoke ();
        }
    }
}
