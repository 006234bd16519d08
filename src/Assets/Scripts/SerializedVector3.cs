using UnityEngine;

/**
 * Convert a Vector3 into an XYZ three-float system, that can be converted back into a Vector3 when deserilized.
 */
namespace BC
{
    [System.Serializable]
    public class SerializedVector3 
    {
        /// <summary>
        /// Unity's own serializer skips these private fields because they lack SerializeField. Only
        /// serializers that honour System.Serializable store them.
        /// </summary>
        private float x;
        private float y;
        private float z;

        public SerializedVector3(Vector3 _vec3) 
        {
            x = _vec3.x;
            y = _vec3.y;
            z = _vec3.z;
        }

        public Vector3 GetVector3() 
        {
            return new Vector3(x,y,z);
        }
    }
}
