/*
 * Raises the public enterCombat flag when a Player-layer object enters this creature's trigger, or
 * when ManuallyCheckForCombat finds the player close to the capsule's bounds. Both paths pass
 * through canAggro and then SetCombat. SetCombat sets the flag only while
 * BattleParams.returnToSceneName is empty and the dungeon player is not dead. Nothing here clears
 * the flag again.
 */
namespace BC
{

    using UnityEngine;

    [RequireComponent(typeof(Collider))]
    public class AICombatTrigger : MonoBehaviour
    {
        #region Properties

        Transform cachedTransform { get; set; }
        CapsuleCollider combatTrigger { get; set; }
        int validTriggerLayer { get; set; }
        public bool enterCombat { get; set; }
        public bool canAggro { get; set; }

        #endregion

        #region MonoBehaviours

        void Awake()
        {
            cachedTransform = transform;
            canAggro = true;
            combatTrigger = GetComponent<CapsuleCollider>();
        }

        void Start()
        {
            validTriggerLayer = LayerMask.NameToLayer("Player");
        }

        public void ManuallyCheckForCombat()
        {
            if (!canAggro)
            {
                return;
            }

            Vector3 playerPos = BehaviourSingleton<DungeonPlayer>.Instance.cachedTransform.position;
            Vector3 closestPosOnTrigger = combatTrigger.ClosestPointOnBounds(playerPos);
            Vector3 diffTowardsTrigger = closestPosOnTrigger - playerPos;
            Vector3 diffDirectionTowardsMe = cachedTransform.position - playerPos;

            // True when the direction from the player to the nearest bounds point points away from
            // the direction from the player to this transform.
            bool closerToPlayer = Vector3.Dot(diffTowardsTrigger, diffDirectionTowardsMe) < 0f;
            // ClosestPointOnBounds uses the axis-aligned bounds, and a point inside them is its
            // own nearest point. So a player inside gives a difference of zero, and 0.25 as a
            // squared distance accepts anyone within 0.5 units.
            bool playerInCollider = diffTowardsTrigger.sqrMagnitude < 0.25f;

            if (playerInCollider || closerToPlayer)
            {
                SetCombat();
            }
        }
        #endregion

        #region private functions

        private void OnTriggerEnter(Collider other)
        {
            if (!canAggro)
            {
                return;
            }

            if (other.gameObject.layer == validTriggerLayer)
            {
                SetCombat();
            }
        }

        private void SetCombat()
        {
            if (Singleton<BattleParams>.Instance.returnToSceneName != string.Empty) return;

            bool isDead = BehaviourSingleton<DungeonPlayer>.Instance.isDead;

            if(!isDead)
                enterCombat = true;
        }
        #endregion
    }
}
