/*
 * Serializable link to a MapNode with a hidden direction vector, plus a small record pairing a
 * LocString with an FSM event name.
 */
using UnityEngine;


namespace BC
{
    [System.Serializable]
    public class MapNodeInfo
    {
        public MapNode node;
        [HideInInspector]
        public Vector3 dir;

        public MapNodeInfo()
        {

        }
        /// <summary>
        /// Shallow copy: both instances share the same node reference.
        /// </summary>
        public MapNodeInfo(MapNodeInfo other)
        {
            node = other.node;
            dir = other.dir;
        }
    }

    class MapNodeEvent
    {
        public LocString interactText;
        public string fsmEvent;
    }

}
