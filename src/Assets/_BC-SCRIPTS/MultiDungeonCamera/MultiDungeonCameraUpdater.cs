/*
 * Keeps a group of child dungeon cameras aligned by pushing a shared look position to every camera
 * except the one that is active. The cameras are gathered once in Start, including inactive ones.
 * The sync runs either in FixedUpdate or in Update, depending on m_updateType.
 */
using UnityEngine;
using System;

namespace BC
{
    public class MultiDungeonCameraUpdater : MonoBehaviour
    {
        #region Types

        [Serializable]
        public enum EUpdateType
        {
            Fixed   = 0,
            Regular = 1,
        }
        #endregion

        #region Members
        private DungeonCamera[] m_cameras;

        [SerializeField]
        private EUpdateType m_updateType = EUpdateType.Fixed;
        #endregion


        // Use this for initialization
        void Start()
        {
            m_cameras = gameObject.GetComponentsInChildren<DungeonCamera>(true);
        }

        // Update is called once per frame
        void Update()
        {
            if (m_updateType == EUpdateType.Regular)
            { 
                syncCameraPositionsToActive();
            }
        }


        private void FixedUpdate()
        {
            if (m_updateType == EUpdateType.Fixed)
            {
                syncCameraPositionsToActive();
            }
        }


        private void syncCameraPositionsToActive()
        {
            DungeonCamera activeCamera = null;
            // The first camera active in the hierarchy is chosen. If none is active, nothing
            // changes this tick.
            foreach (var cam in m_cameras)
            {
                if (cam.gameObject.activeInHierarchy)
                {
                    activeCamera = cam;
                    break;
                }
            }

            if (activeCamera != null)
            {
                // The reference position is read from DungeonCamera's static offsetPos, not from
                // the active camera instance.
                Vector3 refPos = DungeonCamera.offsetPos;

                foreach (var cam in m_cameras)
                {
                    if (cam != activeCamera)
                    {
                        cam.SetCameraLookPos(refPos);
                    }
                }
            }
        }

    }
}
