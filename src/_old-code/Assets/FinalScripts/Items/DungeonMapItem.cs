/*
 * Pickup that sets hasDungeonMap on the current dungeon once; after a successful Interact,
 * CanAttemptInteract returns false. Interact fails and stays unused when no dungeon is loaded.
 */
using UnityEngine;

namespace BC {
    public class DungeonMapItem : MonoBehaviour, IInteractable {
        public GameObject visual {
            get {
                return gameObject;
            }
        }

        bool m_isUsed;

        public bool CanAttemptInteract (DungeonFighter f, SkillInstance si) {
            // Only true until a successful Interact sets m_isUsed.
            return !m_isUsed;
        }

        public void CancelInteract () {

        }

        public bool Interact (DungeonFighter f, SkillInstance si) {
            if (BCDungeon.DungeonMaster.Instance.currentDungeon != null) {
                BCDungeon.DungeonMaster.Instance.currentDungeon.hasDungeonMap = true;
                m_isUsed = true;
                return true;
            }

            // Returns false without marking the item used, so it can be tried again once a dungeon
            // exists.
            return false;
        }

        public bool StopInteract () {
            return true;
        }
    }
}
