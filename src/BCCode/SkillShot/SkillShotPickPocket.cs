using System;
using UnityEngine;

namespace BC
{
	public class SkillShotPickPocket : MonoBehaviour, ISkillShot
	{
		#region Inspector Properties
		[SerializeField]
		private GameObject m_pickPocketSuccessEffect;
		[SerializeField]
		private float m_radius;
		[SerializeField]
		private float m_effectArcDegrees;
		[Tooltip("Gold value amount to give in percentage.")]
		[SerializeField]
		private float m_percentageGoldToReward;
		[Tooltip("Probability between 0.0 - 1.0.")]
		[SerializeField]
		private float m_probabilityToGetLoot;
		#endregion

		public Transform cachedTransform { get; private set; }	// the transform attached to this game object

		public GameObject caster { get; set; }
		public int sourceLevel { get; set; }

		private void Awake()
		{
			cachedTransform	= transform;
		}

		private void Start()
		{
			if ( BCDungeon.DungeonMaster.Instance.currentDungeon != null )
			{
				// caster must be set before Start runs. A DungeonPlayer caster aims from its
				// visual transform instead.
				Transform visualTransform	= caster.transform;
				DungeonPlayer player = caster.GetComponent<DungeonPlayer>();
				if ( player != null )
				{
					visualTransform = player.visualTransform;
				}

				// Find AIs in the area.
				DungeonAI[] currentAIs	= BCDungeon.DungeonMaster.Instance.currentDungeon.currentRoom.dungeonAIs;

				float radiusSqr			= m_radius * m_radius;
				// The threshold falls linearly with the arc rather than by cosine. Arc 90 gives 1
				// - 45/90 = 0.5, arc 180 gives 0, and arc 0 needs an exact match.
				float dot				= 1f - ( m_effectArcDegrees * 0.5f ) * ( 1f / 90f );

				// Find the nearest AI to the player.
				float nearestAISqr		= float.MaxValue;
				Vector3 playerPos		= visualTransform.position;
				// Aim is the visual's backward axis. The gizmo below draws its cone along the same
				// axis.
				Vector3 playerForward	= -visualTransform.forward.normalized;
				DungeonAI nearestAI = null;
				foreach ( var currentAI in currentAIs )
				{
					// Each AI yields gold and loot only once. The flag is set after a successful
					// steal.
					if ( currentAI.hasBeenPicketPocketed ) continue;

					Vector3 path		= currentAI.cachedTransform.position - playerPos;
					float sqrMag		= path.sqrMagnitude;
					// Range and nearness are checked first, so the cone test only runs on closer
					// candidates.
					if ( sqrMag <= radiusSqr && sqrMag < nearestAISqr )
					{
						if ( Vector3.Dot( path.normalized, playerForward ) >= dot )
						{
							// This is in the nearest AI and is the nearest AI.
							nearestAI		= currentAI;
							nearestAISqr	= sqrMag;
						}
					}
				}

				// We have the nearest AI! Let's give gold to the player and have him disappear!
				if ( nearestAI != null )
				{
					// Spawn the effects, parent it to the AI so it ensures it's in his position.
					if( m_pickPocketSuccessEffect != null )
					{
						Instantiate( m_pickPocketSuccessEffect, nearestAI.cachedTransform.position
							, nearestAI.cachedTransform.rotation, nearestAI.transform );
					}

					// Add loot to the player.
					int goldValue = (int)( nearestAI.spawnParams.GetGoldRewardValue()
										   * ( m_percentageGoldToReward * 0.01f ) );

					// Gold is a percentage of the AI's reward, truncated: 25 percent of 199 is
					// 49.75, giving 49.
					Singleton<GameState>.Instance.inventory.AddGold( goldValue, true );

					// Calculate probability if we get the items.
					if ( UnityEngine.Random.value <= m_probabilityToGetLoot )
					{
						// We are just taking the FightChar index that is the source_character
						int aiLootCharacterIndex = nearestAI.spawnParams.GetLeadFighterIndex();

						// A negative index means no lead fighter, so there is no loot roll.
						if ( aiLootCharacterIndex >= 0 )
						{
							ResourceRef<GameObject> loot = nearestAI.spawnParams.fighterStats[aiLootCharacterIndex].record.lootPrefab;

							// Add the items to the player's inventory.
							if ( loot != null )
							{
								// This instance exists only to generate and hand over its items,
								// and is destroyed right after.
								GameObject lootPrefab	= GameObject.Instantiate( loot.asset );

								if ( lootPrefab != null )
								{
									ItemLoot itemLoot	= lootPrefab.GetComponent<ItemLoot>();
									if ( itemLoot != null )
									{
										itemLoot.GenerateLoot( null );
										itemLoot.TakeAll( Singleton<GameState>.Instance.inventory );
									}

									GameObject.Destroy( lootPrefab );
								}
							}
						}
					}

					// Mark the nearest AI as having been pocketed.
					nearestAI.hasBeenPicketPocketed = true;
				}
			}
		}

		#region Editor Debugging
		private void OnDrawGizmos()
		{
			// OnDrawGizmos can run in the editor before Awake has cached the transform.
			if ( cachedTransform == null )
			{
				cachedTransform = transform;
			}

			// Skillshot visual representation.
			Color weaponCollider = Color.red;	// green is for weapons. choosing red for this.
			weaponCollider.a = 0.6f;
			Gizmos.color = weaponCollider;

			// Columns 0-2 take w = 0 from the three-argument Vector4 and the last column has w =
			// 1. This gives a full transform whose z axis is the backward aim.
			Matrix4x4 r = new Matrix4x4();

			Vector3 tempVec3	= cachedTransform.right;
			r.SetColumn( 0, new Vector4( tempVec3.x, tempVec3.y, tempVec3.z ) );

			tempVec3			= cachedTransform.up;
			r.SetColumn( 1, new Vector4( tempVec3.x, tempVec3.y, tempVec3.z ) );

			tempVec3			= -cachedTransform.forward;
			r.SetColumn( 2, new Vector4( tempVec3.x, tempVec3.y, tempVec3.z ) );

			tempVec3			= cachedTransform.position;
			r.SetColumn( 3, new Vector4( tempVec3.x, tempVec3.y, tempVec3.z, 1f ) );

			Gizmos.matrix = r;

			Gizmos.DrawFrustum( cachedTransform.position, m_effectArcDegrees * 0.5f, m_radius, 0f, 3f );
		}
		#endregion
	}
}
