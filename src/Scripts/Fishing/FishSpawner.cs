/*
 * Fills a collider-defined volume with fish and keeps a list of them for queries. The collider's
 * bounds are captured once in Awake and serve both as the range for random spawn positions and as
 * each fish's swim area. SetFishParams supplies the table and count that PopulateFishArea uses to
 * spawn fish at a given level. The enabled spawner registers itself as the shared current
 * instance, and destroyed fish are pruned from the list every frame.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BC
{
    [RequireComponent( typeof( Collider ) )]
    public class FishSpawner : MonoBehaviour {

        /// <summary>
        /// Set in OnEnable and set back to null in OnDisable.
        /// </summary>
        public static FishSpawner current { get; set; }

        public Transform cachedTransform { get; private set; }
        public Bounds fishingBounds { get; private set; }
        
        public FishSelectionTable fishSelectionTable { get; set; }
        public int numFishToSpawn { get; set; }

        /// <summary>
        /// Counts list entries, so fish that have been destroyed are still counted until Update
        /// removes them.
        /// </summary>
        public int remainingFishCount { get {
                return m_spawnedFish.Count;
            }
        }

        List<Fish> m_spawnedFish = new List<Fish>();

        void Awake() {
            cachedTransform = transform;
            Collider col = gameObject.GetComponent<Collider>();
            fishingBounds = col.bounds;
        }

        void Update() {
            for( int i = 0; i < m_spawnedFish.Count; ++i )
            {
                // Unity's overloaded equality reports destroyed objects as null. The index steps
                // back after RemoveAt so the element shifted into slot i is not skipped.
                if( m_spawnedFish[i] == null ) {
                    m_spawnedFish.RemoveAt( i );
                    --i;
                }
            }
        }

        void OnEnable() {
            current = this;
        }

        void OnDisable() {
            current = null;
        }

        public void SetFishParams( FishSelectionTable _selectTable,  int _spawnQuantity )
        {
            fishSelectionTable = _selectTable;
            numFishToSpawn = _spawnQuantity;
        }

        public void PopulateFishArea( int level ) {
            if( fishSelectionTable != null ) {
                // Spawns nothing when no table has been set; with a count of zero or less, the
                // loop does not run.
                for( int i = 0; i < numFishToSpawn; ++i ) {
                    SpawnRandomFish( level );
                }
            }
        }

        /// <summary>
        /// Only requests destruction; the list entries are removed later by Update once the objects
        /// are gone.
        /// </summary>
        public void DestoryAllFish() {
            foreach( Fish fish in m_spawnedFish ) {
                Destroy( fish.gameObject );
            }
        }

        public List<Fish> GetFishNearby( Vector3 pos, float dist ) {
            List<Fish> nearbyFish = new List<Fish>();

            // Compares squared distances so no square root is taken per fish; for example, a dist
            // of 3 gives a threshold of 9.
            float distSqr = dist * dist;

            foreach( Fish fish in m_spawnedFish ) {
                if( ( fish.cachedTransform.position - pos ).sqrMagnitude <= distSqr ) {
                    nearbyFish.Add( fish );
                }
            }

            return nearbyFish;
        }

        void SpawnRandomFish( int level )
        {
            Vector3 min = fishingBounds.min;
            Vector3 max = fishingBounds.max;

            Vector3 pos = new Vector3( UnityEngine.Random.Range( min.x, max.x ), 
                                       UnityEngine.Random.Range( min.y, max.y ),
                                       UnityEngine.Random.Range( min.z, max.z ) );

            // A blank roll spawns nothing, so fewer fish than requested can appear.
            string fishRecordId = fishSelectionTable.RollSelection( null );

            if( !fishRecordId.Blank() )
            {
                GameObject go = new GameObject("Fish");
                Transform t = go.transform;
                t.SetParent( cachedTransform );
                t.position = pos;

                Fish fish = go.AddComponent<Fish>();
                // Hands over the spawner's bounds as the swim area, replacing the unbounded area
                // the fish's own Awake used.
                fish.Initialize( fishRecordId, fishingBounds );
                fish.level = level;

                m_spawnedFish.Add( fish );
            }
        }
    }
}
