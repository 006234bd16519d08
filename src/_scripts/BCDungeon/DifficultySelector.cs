/*
 * Shows exactly one of five difficulty variants at this node, chosen by the dungeon's star level
 * (1 to 5). Awake hides all options. Spawn picks the option for the level, reuses an active scene
 * object with that name or instantiates it here, then leaves only that option active and calls
 * Select on it. m_hasSpawned makes Spawn run once per component.
 */
using UnityEngine;
using BCDungeon;

namespace BCDungeon
{
    public class DifficultySelector : MonoBehaviour
    {
        #region Public Interface

        /// <summary>
        /// Each slot may hold a GameObject, used for activation and lookup, or an object
        /// implementing IDifficultySelection; whichever cast does not apply yields null.
        /// </summary>
        public Object m_oneStarSelection;
        public Object m_twoStarSelection;
        public Object m_threeStarSelection;
        public Object m_fourStarSelection;
        public Object m_fiveStarSelection;

        Transform m_cachedTransform;
        GameObject m_selectedObj;
        /// <summary>
        /// Set at the end of Spawn; it blocks repeat spawns and stops Awake from hiding options
        /// again after a spawn.
        /// </summary>
        bool m_hasSpawned = false;
        [SerializeField]
        bool m_manuallySpawn = false;

        public Transform cachedTransform
        {
            get
            {
                if (m_cachedTransform == null)
                {
                    m_cachedTransform = transform;
                }
                return m_cachedTransform;
            }
        }

        public bool manuallySpawn
        {
            get
            {
                return m_manuallySpawn;
            }
        }

        #endregion

        #region MonoBehaviour Functions
        
        /// <summary>
        /// Hides all five options at startup so none is visible before Spawn picks one.
        /// </summary>
        void Awake()
        {
            if (m_hasSpawned)
            {
                return;
            }

            setOptionActive(m_oneStarSelection as GameObject, false);
            setOptionActive(m_twoStarSelection as GameObject, false);
            setOptionActive(m_threeStarSelection as GameObject, false);
            setOptionActive(m_fourStarSelection as GameObject, false);
            setOptionActive(m_fiveStarSelection as GameObject, false);
        }
        
        /// <summary>
        /// All options are first activated so GameObject.Find, which only returns active objects,
        /// can see an option that already lives in the scene.
        /// </summary>
        public void Spawn()
        {
            if (!m_hasSpawned)
            {
                setOptionActive(m_oneStarSelection as GameObject, true);
                setOptionActive(m_twoStarSelection as GameObject, true);
                setOptionActive(m_threeStarSelection as GameObject, true);
                setOptionActive(m_fourStarSelection as GameObject, true);
                setOptionActive(m_fiveStarSelection as GameObject, true);
                IDifficultySelection selection = null;
                // A star level outside 1 to 5 leaves nothing selected. Only the final hide step
                // runs, and all options end up inactive.
                switch (DungeonMaster.Instance.dungeonStarLevel)
                {
                    case 1:
                        m_selectedObj = m_oneStarSelection as GameObject;
                        selection = m_oneStarSelection as IDifficultySelection;
                        break;
                    case 2:
                        m_selectedObj = m_twoStarSelection as GameObject;
                        selection = m_twoStarSelection as IDifficultySelection;
                        break;
                    case 3:
                        m_selectedObj = m_threeStarSelection as GameObject;
                        selection = m_threeStarSelection as IDifficultySelection;
                        break;
                    case 4:
                        m_selectedObj = m_fourStarSelection as GameObject;
                        selection = m_fourStarSelection as IDifficultySelection;
                        break;
                    case 5:
                        m_selectedObj = m_fiveStarSelection as GameObject;
                        selection = m_fiveStarSelection as IDifficultySelection;
                        break;
                    default:
                        break;
                }

                if (m_selectedObj != null)
                {
                    // No active object with the option's name exists, so a copy is instantiated at
                    // this node's pose and placed under this node's parent, not under this node.
                    GameObject garbageFirstObj = GameObject.Find(m_selectedObj.name);
                    if (garbageFirstObj == null)
                    {
                        GameObject garbageFirstObjInst = (GameObject)GameObject.Instantiate(m_selectedObj, cachedTransform.position, cachedTransform.rotation);
                        m_selectedObj = garbageFirstObjInst as GameObject;
                        selection = m_selectedObj.GetComponent<IDifficultySelection>();
                        m_selectedObj.transform.parent = cachedTransform.parent;
                    }
                    else
                    {
                        // The option was found in the scene, so its own component is used.
                        selection = m_selectedObj.GetComponent<IDifficultySelection>();
                    }
                }
                
                // This looks stupid, but I don't trust GameObject.SetActive(false) to really be false at this point
                //  because of the way I manually pull apart dungeons when leaving sometimes.
                setOptionActive(m_oneStarSelection as GameObject, false);
                // Final state: every option hidden, then only the chosen object shown.
                setOptionActive(m_twoStarSelection as GameObject, false);
                setOptionActive(m_threeStarSelection as GameObject, false);
                setOptionActive(m_fourStarSelection as GameObject, false);
                setOptionActive(m_fiveStarSelection as GameObject, false);
                setOptionActive(m_selectedObj, true);
                if (selection != null)
                    selection.Select(manuallySpawn);

                m_hasSpawned = true;
            }
        }

        /// <summary>
        /// Editor marker: a red sphere at the node and a 1.5-unit line along its facing.
        /// </summary>
        void OnDrawGizmos()
        {
            Vector3 position = cachedTransform.position;
            Vector3 end = cachedTransform.position + cachedTransform.forward * 1.5f;

            Gizmos.color = Color.red;
            Gizmos.DrawLine(position, end);
            Gizmos.DrawSphere(position, 0.5f);
        }

        #endregion
        
        #region Class-Internal Functions

        /// <summary>
        /// Null-tolerant SetActive, so empty or non-GameObject slots are skipped.
        /// </summary>
        void setOptionActive(GameObject gameObj, bool isActive)
        {
            if (gameObj != null)
            {
                gameObj.SetActive(isActive);
            }
        }

        #endregion
    }
}
