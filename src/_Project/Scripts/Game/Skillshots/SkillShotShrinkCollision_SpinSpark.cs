/*
 * Shrinks the local player's CharacterController to a small collider for a time, then restores it.
 * The saved sizes, remaining time and last counted frame are static, so every instance shares one
 * timer. Each Start adds its duration, and only the first shrink saves the original values. The
 * per-frame guard makes the timer drop once per frame however many instances are alive.
 */
using UnityEngine;

namespace BCDungeon
{
	public class SkillShotShrinkCollision : MonoBehaviour, ISkillShot
	{
		private const float CENTER_HEIGHT = 0.29f;
		private const float COLLIDER_RADIUS = 0f;
		private const float COLLIDER_HEIGHT = 0.3f;
		[SerializeField]
		private float m_durationSeconds;
		[SerializeField]
		private bool m_destroyOnFinish	= true;

		public GameObject caster { get; set; }
		public int sourceLevel { get; set; }

		private CharacterController charController { get; set; }

		private float durationSeconds { get { return m_durationSeconds; } }
		private bool destroyOnFinish { get { return m_destroyOnFinish; } }
		private static float timeRemaining { get; set; }
		private static float prev_height { get; set; }
		private static float prev_collider_radius { get; set; }
		private static float prev_collider_height { get; set; }
		private static bool prevValuesSet { get; set; }
		private static int lastUpdateFrame = -1;

		private void Start()
		{
			// Get the local player.
			if ( BehaviourSingleton<DungeonPlayer>.Instance != null )
			{
				charController = BehaviourSingleton<DungeonPlayer>.Instance.gameObject.GetComponent<CharacterController>();
				if ( charController != null )
				{
					if ( !prevValuesSet )
					{
						prevValuesSet = true;
						Vector3 center = charController.center;
						prev_height = center.y;
						center.y = CENTER_HEIGHT;
						charController.center = center;

						prev_collider_height = charController.height;
						prev_collider_radius = charController.radius;
						charController.height = COLLIDER_HEIGHT;
						charController.radius = COLLIDER_RADIUS;
					}

					// Durations add up: two casts of 3 seconds give 6. A negative value left over
					// from an expired timer is added onto as well.
					timeRemaining += durationSeconds;
				}
			}
			else
			{
				SkillShotShrinkCollision.timeRemaining = 0;
			}
		}

		private void Update()
		{
			if ( timeRemaining <= 0 )
			{
				if ( charController != null && prevValuesSet )
				{
					Vector3 center = charController.center;
					center.y = prev_height;
					charController.center = center;

					charController.height = prev_collider_height;
					charController.radius = prev_collider_radius;
						
					prevValuesSet = false;
				}

				if ( destroyOnFinish )
				{
					Destroy( this.gameObject );
				}
			}

			// Without this frame check, three live instances would subtract deltaTime three times
			// per frame.
			if ( lastUpdateFrame != Time.frameCount )
			{
				lastUpdateFrame = Time.frameCount;
				timeRemaining -= Time.deltaTime;
			}
		}
	}
}
