/*
 * On Start, sets every direct child active or inactive based on whether other objects are active.
 * At least one OR condition must hold when that list is non-empty, and every AND condition must
 * hold. When both lists are empty, the children are left untouched. ExecuteInEditMode makes this
 * run in the editor as well.
 */
using UnityEngine;

namespace BCDungeon
{
    [System.Serializable]
    public class Condition
    {
        [Tooltip("Set all children of game object active if specified game object is also active on start")]
        public GameObject m_gameObjectDependedOn;
        public bool m_isActive;

        /// <summary>
        /// Holds when the object's activeInHierarchy equals m_isActive; with m_isActive false, it
        /// holds while the object is inactive.
        /// </summary>
        public bool IsTrue()
        {
            return m_gameObjectDependedOn.activeInHierarchy == m_isActive;
        }
    }
    [ExecuteInEditMode]
    public class ConditionalSpawn : MonoBehaviour
    {                       
        [SerializeField] private Condition[] m_andConditions;
        [SerializeField] private Condition[] m_orConditions;            

        private Condition[] andConditions { get { return m_andConditions; } }
        private Condition[] orConditions { get { return m_orConditions; } }
        public Transform cachedTransform { get; private set; }
        
        private void Awake()
        {
            cachedTransform = transform;
        }
        
        private void Start()
        {          
            runConditionals();             
        }

        /// <summary>
        /// The conditions are evaluated once; later changes to the watched objects have no effect.
        /// </summary>
        private void runConditionals()
        {
            if (orConditions.Length > 0)
            {
                bool condition = false;
                foreach (Condition con in orConditions)
                {
                    if (con.IsTrue())
                    {
                        condition = true;
                        break;
                    }
                }
                if (!condition)
                {
                    setChildrenActive(false);
                    return;
                }
            }

            if (andConditions.Length > 0)
            {
                foreach (Condition con in andConditions)
                {
                    if (!con.IsTrue())
                    {
                        setChildrenActive(false);
                        return;
                    }
                }
            }

            if (orConditions.Length > 0 || andConditions.Length > 0)
            {
                setChildrenActive(true);
            }
        }

        /// <summary>
        /// Grandchildren are not set directly, but an inactive child hides them in the hierarchy.
        /// </summary>
        private void setChildrenActive(bool stateToSet)
        {
            int childCount = cachedTransform.childCount;
            for(int i = 0; i < childCount; i++)
            {
                cachedTransform.GetChild(i).gameObject.SetActive(stateToSet);
            }                
        }
    }
}
