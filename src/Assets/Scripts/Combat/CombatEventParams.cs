/*
 * Caches this GameObject's PlayMakerFSM in Awake for read-only access.
 */
using UnityEngine;

namespace BC
{
	public class CombatEventParams : MonoBehaviour
	{
		public CombatEventParams() { }

		public PlayMakerFSM fsm { get; private set; }

		public void Awake()
		{
			fsm = gameObject.GetComponent<PlayMakerFSM>();
		}
	}
}
