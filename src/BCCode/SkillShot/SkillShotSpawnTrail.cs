/*
 * While a prefab is set, drops a copy of it on the ground under this object every interval. Each
 * copy is parented to the enclosing Room, and Start also re-parents this object to that Room.
 */
using UnityEngine;

namespace BC
{
	internal class SkillShotSpawnTrail : MonoBehaviour, ISkillShot
	{
		#region Inspector Properties
		[SerializeField]
		private GameObject m_spawnPrefab;
		[SerializeField]
		private LayerMask m_groundMask;
		[SerializeField]
		private Vector3 m_spawnOffset			= Vector3.zero;
		[SerializeField]
		private float m_spawnTimeIntervalSeconds = 1f;
		#endregion

		public Transform cachedTransform { get; private set; }	// the transform attached to this GameObject
		private Transform roomTransform { get; set; }			// the room transform parent
		public GameObject caster { get; set; }
		public int sourceLevel { get; set; }
		private float spawnTimerSeconds { get; set; }

		private void Start()
		{
			// Starting at zero makes the first Update spawn at once.
			spawnTimerSeconds	= 0f;
			cachedTransform 	= transform;

			// find the room gameobject
			Room room			= base.gameObject.GetComponentInParent<Room>();
			if ( room != null )
			{
				roomTransform	= room.transform;

				// set the parent
				cachedTransform.SetParent( roomTransform );
			}
		}

		private void Update()
		{
			if ( m_spawnPrefab == null ) return;

			spawnTimerSeconds -= Time.deltaTime;
			if ( spawnTimerSeconds <= 0f )
			{
				// set the next time to spawn
				spawnTimerSeconds = m_spawnTimeIntervalSeconds;

				// spawn the bullet
				Vector3 origin		= cachedTransform.position;
				origin				+= cachedTransform.up * 2f;
				RaycastHit hit;
				// The ray starts 2 units along the object's up axis and reaches 4 units down, so
				// it finds ground about 2 units above or below. A miss still resets the timer,
				// which skips that spawn.
				if ( Physics.Raycast( origin, Vector3.down, out hit, 4f, m_groundMask ) )
				{
					origin				= hit.point + m_spawnOffset;
					GameObject.Instantiate( m_spawnPrefab, origin, Quaternion.identity, roomTransform );
				}
			}
		}
	}
}
