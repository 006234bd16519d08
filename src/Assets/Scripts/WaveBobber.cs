/*
 * Moves an object back and forth along one local axis as a sine wave around its starting position:
 * offset = sin((time + startingOffsetTime) * speed) * maxOffset * that axis's local scale.
 */
using UnityEngine;
namespace BC
{
    public class WaveBobber : MonoBehaviour
    {
        Transform cachedTransform { get; set; }
        Vector3 startingPosition { get; set; }
        float targetDirection { get; set; }
        Vector3 targetPosition { get; set; }
        /// <summary>
        /// Phase shift in seconds, so bobbers with the same speed need not move in step.
        /// </summary>
        public float startingOffsetTime;
        public enum Axis{X, Y,Z};
        public Axis axis     = Axis.Z;
        public float speed      = 1;
        /// <summary>
        /// With speed 1, maxOffset 10 and scale 1, the object swings 10 units each way over a
        /// period of about 6.28 s.
        /// </summary>
        public float maxOffset  = 10f;
        void Start()
        {
            cachedTransform     = transform;
            startingPosition    = transform.localPosition;
            targetDirection     = 1;
            // Calling Update here sets the bobbed position before the first frame; cachedTransform
            // must be assigned before this call.
            Update();
        }

        void Update()
        {
            Vector3 pos = transform.localPosition;
            switch(axis)
            {
                case Axis.X:
                pos.x = startingPosition.x + (Mathf.Sin((Time.time + startingOffsetTime) * speed) * (maxOffset * cachedTransform.localScale.x));
                break;
                case Axis.Y:
                pos.y = startingPosition.y + (Mathf.Sin((Time.time + startingOffsetTime) * speed) * (maxOffset * cachedTransform.localScale.y));
                break;
                case Axis.Z:
                pos.z = startingPosition.z + (Mathf.Sin((Time.time + startingOffsetTime) * speed) * (maxOffset * cachedTransform.localScale.z));
                break;
            }
            cachedTransform.localPosition = pos;
        }
    }
}
