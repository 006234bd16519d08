/*
 * Holds inspector-set walk, run and turn speeds for an object and exposes them as read-only
 * properties.
 */
using UnityEngine;

namespace BC.AI
{
	public class DungeonMovementOverride : MonoBehaviour
	{
		[SerializeField]
		private float m_walkSpeed = 1.5f;

		[SerializeField]
		private float m_runSpeed = 4.0f;

		[SerializeField]
		private float m_turnSpeed = 3.0f;

		public float walkSpeed { get { return m_walkSpeed; } }
		public float runSpeed { get { return m_runSpeed; } }
		public float turnSpeed { get { return m_turnSpeed; } }
	}
}
