/*
 * Data types for world-map weather: a region asset lists weather params with integer weights, and
 * a node holds a position and a cloud density.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BC
{
    [Serializable]
    public class MapWeatherEntry
    {
        public MapWeatherParams weatherParams;
        public int weight;
    }

    [Serializable]
    public class MapRegionWeather : ScriptableObject
    {
        [HideInInspector] public MapWeatherEntry[] m_weatherEntries = null;
        public MapWeatherEntry[] weatherEntries { get { return m_weatherEntries; } }
    }

    public class WorldMapWeatherNode
    {
        public Vector3 position;
        public int cloudDensity;
    }
}
