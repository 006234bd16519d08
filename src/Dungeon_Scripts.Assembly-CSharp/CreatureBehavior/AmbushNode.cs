/*
 * Marker point for ambushes that one GameObject at a time can claim with TryOccupy and release
 * with ClearOccupant; it draws a magenta sphere gizmo.
 */
namespace BC.AI
{

    using UnityEngine;

    /// <summary>
    /// ExecuteInEditMode makes Awake run in the editor, so cachedTransform is set before
    /// OnDrawGizmos uses it.
    /// </summary>
    [ExecuteInEditMode]
    public class AmbushNode : MonoBehaviour
    {
        #region Properties

        public Transform cachedTransform { get; private set; }
        public GameObject occupant { get; private set; }
        #endregion

        #region MonoBehaviours

        void Awake()
        {
            cachedTransform = transform;
            occupant = null;
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere(cachedTransform.position, 0.3f);
        }
        #endregion

        #region Public Functions

        public bool TryOccupy(GameObject obj)
        {
            // A second call fails while occupied, even from the current occupant.
            if (occupant == null)
            {
                occupant = obj;
                return true;
            }

            return false;
        }

        public void ClearOccupant()
        {
            occupant = null;
        }
        #endregion

    }
}
