/*
 * Carries objects along with a platform by parenting them to it while they are inside its trigger
 * zone, then hands them back to their previous parent when they leave. Trigger enter and stay
 * events add a passenger and remember its old parent. Trigger exit and the per-frame bounds check
 * in Update remove it, and removal restores that parent. The shared passenger list also drives the
 * dungeon camera: adding to an empty list starts a camera snap hold, and a removal that leaves the
 * list empty stops it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BCDungeon
{
    /// <summary>
    /// Pairs a passenger with the parent it had at the moment it boarded; that parent is restored
    /// on removal.
    /// </summary>
    public class PassengerInfo
    {
        public PassengerInfo(GameObject go)
        {
            passenger = go;
            prevParent = go.transform.parent;
        }
        public GameObject passenger { get; set; }
        public Transform prevParent { get; set; }
    }


    [ExecuteInEditMode]
    public class MovingPlatform : MonoBehaviour
    {
        #region Member

        List<PassengerInfo> m_objectsOnPlatform = new List<PassengerInfo>();
        #endregion


        #region Properties
        public Transform cachedTransform { get; private set; }

        private List<PassengerInfo> objectsOnPlatform { get { return (m_objectsOnPlatform); } }

        private Collider platformTriggerZone { get; set; }
        #endregion

        #region Unity Callbacks
        void Awake()
        {
            cachedTransform = transform;

            // Uses the first trigger collider found. If there is none, a trigger BoxCollider is
            // added so the trigger callbacks and the bounds check always have a zone to work with.
            Collider[] cols = gameObject.GetComponents<Collider>();
            foreach (Collider n in cols)
            {
                if (n.isTrigger)
                {
                    platformTriggerZone = n;
                    break;
                }
            }
            if (platformTriggerZone == null)
            {
                platformTriggerZone = gameObject.AddComponent<BoxCollider>();
                platformTriggerZone.isTrigger = true;
            }
        }


        private void Update()
        {
            for (int i = 0; i < objectsOnPlatform.Count; ++i)
            {
                PassengerInfo pass = objectsOnPlatform[i];
                // Destroyed passengers are dropped by moving the last entry into this slot and
                // removing the tail. The index is stepped back so the moved entry is checked on
                // the next pass.
                if (pass.passenger == null) 
                {
                    int lastIdx = objectsOnPlatform.Count - 1;
                    objectsOnPlatform[i] = objectsOnPlatform[lastIdx];
                    objectsOnPlatform.RemoveAt(lastIdx);
                    --i;
                    continue;
                }

                // Bounds is the collider's world-space axis-aligned box, so only the passenger's
                // pivot position is tested, not its whole collider.
                if (platformTriggerZone.bounds.Contains(pass.passenger.transform.position) == false)
                {
                    RemoveFromPlatform(pass.passenger);
                    // RemoveFromPlatform shifts later entries down by one, so stepping back makes
                    // the loop check this same index again.
                    --i;
                }
            }
        }


        private void OnTriggerEnter(Collider other)
        {
            if (other != null)
            {
                AddToPlatform(other.gameObject);
            }
        }


        /// <summary>
        /// Adding on every physics step leaves current passengers unchanged because AddToPlatform
        /// checks for duplicates.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (other != null)
            {
                AddToPlatform(other.gameObject);
            }
        }


        private void OnTriggerExit(Collider other)
        {
            if (other != null)
            {
                RemoveFromPlatform(other.gameObject);
            }
        }
        #endregion


        public void AddToPlatform(GameObject gameObj)
        {
            bool found = false;
            GameObject go = gameObj;
            // Passengers are matched by reference, so one object is never listed twice.
            foreach (PassengerInfo pass in objectsOnPlatform)
            {
                if (pass.passenger == go)
                {
                    found = true;
                    break;
                }
            }
            if (found == false)
            {
                if (objectsOnPlatform.Count == 0)
                {
                    DungeonCamera.Instance.SnapCameraHoldStart();
                }
                objectsOnPlatform.Add(new PassengerInfo(go));
                // The old parent was captured in the PassengerInfo constructor just before this
                // reparenting.
                go.transform.parent = cachedTransform;
            }
        }
        
        public void RemoveFromPlatform(GameObject gameObj)
        {
            // Removing inside the foreach works only because the loop breaks right after the
            // removal.
            foreach (PassengerInfo pass in objectsOnPlatform)
            {
                if (pass.passenger == gameObj)
                {
                    pass.passenger.transform.parent = pass.prevParent;
                    objectsOnPlatform.Remove(pass);
                    break;
                }
            }
            // Runs even when the object was not a passenger, so any removal call that leaves the
            // list empty stops the camera hold.
            if (objectsOnPlatform.Count == 0)
            {
                DungeonCamera.Instance.SnapCameraHoldStop();
            }
        }
        public void RemoveAllFromPlatform()
        {
            foreach (PassengerInfo pass in objectsOnPlatform)
            {
                if (pass.passenger != null)
                {
                    pass.passenger.transform.parent = pass.prevParent;
                    // Here the camera hold is stopped only if the player was among the passengers.
                    if (DungeonPlayer.Exists && pass.passenger == DungeonPlayer.Instance.gameObject)
                    {
                        DungeonCamera.Instance.SnapCameraHoldStop();
                    }
                }
            }
            objectsOnPlatform.Clear();
        }
    }
}
