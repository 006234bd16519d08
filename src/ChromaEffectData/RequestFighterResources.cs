/*
 * Holds a reference on a fighter record's resources for the life of this object: it takes one in
 * Awake only while the save flag named by m_ifNotSaveFlag reads 0, and releases it in OnDestroy.
 */
using UnityEngine;

namespace BC
{
    class RequestFighterResources : MonoBehaviour
    {
        public string  m_fighterRecordID;
        public string  m_ifNotSaveFlag;
        private FighterRecord m_requestedFighter;

        void Awake()
        {
            if (BattleChasersApplication.Instance.EarlyOutFromAwake ( this.gameObject ))
            {
                return;
            }

            // Nothing is requested when GameState is absent, the flag is nonzero or the ID finds
            // no record; OnDestroy then has nothing to release.
            if (m_requestedFighter == null && Singleton<GameState>.Exists && Singleton<GameState>.Instance.GetFlag(m_ifNotSaveFlag) == 0)
            {
                m_requestedFighter = BaseRecord<FighterRecord>.Find(m_fighterRecordID);
                if (m_requestedFighter != null)
                {
                    m_requestedFighter.AddRefResources();
                }
            }
        }

        void OnDestroy()
        {
            if (m_requestedFighter != null)
            {
                m_requestedFighter.ReleaseResources();
                m_requestedFighter = null;
            }
        }
    }
}
