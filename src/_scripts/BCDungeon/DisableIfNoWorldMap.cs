/*
 * Checks every frame and deactivates its own GameObject once the world map scene name is Blank,
 * which ends its updates.
 */
using UnityEngine;
using BCDungeon;

namespace BC
{
    public class DisableIfNoWorldMap : MonoBehaviour
    {
        void Update()
        {
            if (DungeonMaster.Instance.worldMapSceneName.Blank())
            {
                gameObject.SetActive(false);
            }
        }
    }
}
