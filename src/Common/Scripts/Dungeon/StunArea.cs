/*
 * Stuns a DungeonAI or DungeonPlayer that enters this trigger for m_stunTime seconds, filtered by
 * the m_objectTypes flags. With m_oneShot set, it stops after its first successful stun;
 * non-matching entries don't use it up.
 */
using UnityEngine;
using BC;

namespace BC
{
	[RequireComponent(typeof(Collider))]
	public class StunArea : MonoBehaviour
	{
		private bool used { get; set; }

		[SerializeField]
		private bool m_oneShot = false;
		[SerializeField]
		private float m_stunTime = 1.0f;
		[SerializeField]
		private EValidTriggerObjects m_objectTypes = EValidTriggerObjects.PLAYER;


		private void Awake()
		{
			used = false;
		}
		
		void OnTriggerEnter(Collider other)
		{
			if(m_oneShot && used)
			{
				return;
			}

			DungeonAI ai = other.gameObject.GetComponent<DungeonAI>();
			DungeonPlayer player = other.gameObject.GetComponent<DungeonPlayer>();

			if((ai != null && ((m_objectTypes & EValidTriggerObjects.MONSTERS) != 0)) ||
				(player != null && ((m_objectTypes & EValidTriggerObjects.PLAYER) != 0)))
			{
				used = true;
				// If the collider carries both components, only the AI is stunned.
				if(ai != null)
				{
					ai.Stun(m_stunTime);
				}
				else if(player != null)
				{
					player.Stun(m_stunTime);
				}
			}
		}
	}
}
