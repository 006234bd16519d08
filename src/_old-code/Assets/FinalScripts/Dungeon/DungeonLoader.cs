/*
 * Debug helper that, on its first Update, generates the dungeon assigned in the inspector with the
 * chosen star level and difficulty, enters it additively, and then destroys its own GameObject.
 */
using UnityEngine;

namespace BCDungeon {
    public class DungeonLoader : MonoBehaviour {
        public Dungeon m_debugForceLoadDungeon;
        public DungeonDifficulty m_debugDungeonDifficulty;
        public int m_debugDungeonStarLevel = 1;

        void Update() {
            if (m_debugForceLoadDungeon != null) {
                DungeonMaster.Instance.dungeonStarLevel = m_debugDungeonStarLevel;
                DungeonMaster.Instance.dungeonDifficulty = m_debugDungeonDifficulty;
                DungeonMaster.Instance.GenerateDungeon(m_debugForceLoadDungeon);
                DungeonMaster.Instance.EnterDungeon(UnityEngine.SceneManagement.LoadSceneMode.Additive, false);
            }

            // Runs whether or not a dungeon was assigned, so this component does its work in one
            // frame at most.
            Destroy(gameObject);
        }
    }
}
