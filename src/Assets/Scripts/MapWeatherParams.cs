/*
 * Data asset for one kind of map weather: the cloud prefabs and how many clouds to aim for, the
 * wind given to new clouds, a cloud depth offset range, and precipitation effects with their
 * intensity.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC
{
    //--------------------------------------------------------------
    [System.Serializable]
    public class MapWeatherParams : ScriptableObject
    {
        //--------------------------------------------------------------
        public float                        cloudZMinOffset;
        public float                        cloudZMaxOffset;
        public float                        windStength = 0.05f;
        //--------------------------------------------------------------
        [SerializeField]
        List<GameObject>                    m_cloudPrefabs = new List<GameObject>();
        /// <summary>
        /// The manager truncates this to an int and spawns clouds until that many exist.
        /// </summary>
        public float                        cloudIntensity = 20;
        //--------------------------------------------------------------
        [SerializeField, Space(5f)]
        List<GameObject>                    m_precipitationEffects = new List<GameObject>();
        public float                        precipitationIntensity = 20;
        //--------------------------------------------------------------
        public List<GameObject>             cloudPrefabs                    { get { return m_cloudPrefabs; } }
        public List<GameObject>             precipitationEffects            { get { return m_precipitationEffects; } }
    }
}
