/*
 * Keeps up to m_maxAirships airships alive as children of this object while the global pirate
 * setting is on, spawning one each time a countdown runs out. Each Update first mirrors that
 * setting onto the spawned ships, then drops destroyed entries from the list, then advances the
 * spawn timer. Newly spawned airships receive this spawner's region exclusion list before their
 * own Start runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BC
{
    public class WorldMapAirshipSpawner : MonoBehaviour
    {
        [SerializeField] private GameObject m_airshipPrefab;
        /// <summary>
        /// Destroyed airships compare equal to null under Unity's object equality, while ones
        /// deactivated for combat do not and still count toward the maximum.
        /// </summary>
        List<GameObject> m_spawnedAirships = new List<GameObject>( );
        [SerializeField] private  List<string> m_regionIdsToExclude = new List<string>( );
        [SerializeField] private int m_maxAirships = 1;
        [SerializeField] private float m_spawnTimeIntervalSeconds = 6f;
        [SerializeField] private bool m_spawnFirstAirshipAtStart = true; // for debugging usually

        public Transform cachedTransform { get; private set; }
        private float spawnTimerSeconds { get; set; }
        public bool active { get; private set; }

        void Awake( )
        {
            cachedTransform = transform;
            active = Singleton<GlobalVars>.Instance.worldMapAirshipPiratesEnabled;
            // A timer of 0 spawns on the first eligible frame; otherwise the first spawn waits a
            // full interval.
            spawnTimerSeconds = m_spawnFirstAirshipAtStart ? 0f : m_spawnTimeIntervalSeconds;
            // Clears the flag shared by all airships, which a previous world map session may have
            // left set.
            WorldMapAirship.enteringCombat = false;
        }

        public void Update( )
        {
            if ( Time.deltaTime <= float.Epsilon )
            {
                return;
            }

            if ( ( Singleton<InputSchemeManager>.Instance.activeSchemes & InputSchemeType.Dungeon ) == 0 )
            {
                return;
            }

            // Follows changes to the global setting by hiding or showing every surviving airship.
            if ( active != Singleton<GlobalVars>.Instance.worldMapAirshipPiratesEnabled )
            {
                active = Singleton<GlobalVars>.Instance.worldMapAirshipPiratesEnabled;
                if (!active )
                {
                    foreach ( GameObject obj in m_spawnedAirships )
                    {
                        if ( obj != null )
                        {
                            obj.SetActive( false );
                        }
                    }
                }
                else
                {
                    foreach (GameObject obj in m_spawnedAirships )
                    {
                        if ( obj!= null )
                        {
                            obj.SetActive( true );
                        }
                    }
                }
            }

            // Ignore when disabled
            if ( !active || m_airshipPrefab == null )
            {
                return;
            }

            // First remove any nulls. Do it in place to avoid alloc
            for (int i = 0; i < m_spawnedAirships.Count; ++i )
            {
                if ( m_spawnedAirships[i] == null )
                {
                    int lastIdx = m_spawnedAirships.Count - 1;
                    m_spawnedAirships[i] = m_spawnedAirships[lastIdx];
                    m_spawnedAirships.RemoveAt( lastIdx );
                }
            }

            // Spawn stuff
            if ( m_spawnedAirships.Count < m_maxAirships )
            {
                spawnTimerSeconds -= Time.deltaTime;
                if (spawnTimerSeconds <= float.Epsilon )
                {
                    SpawnAirship( );
                    spawnTimerSeconds = m_spawnTimeIntervalSeconds;
                }
            }
        }

        void SpawnAirship( )
        {
            if ( m_airshipPrefab == null )
            {
                return;
            }

            // Spawns at the spawner's position and parent, so all airships start from one point.
            GameObject newAirship = GameObject.Instantiate<GameObject>( m_airshipPrefab, cachedTransform.position, cachedTransform.rotation, cachedTransform );
            WorldMapAirship worldMapAirship = newAirship.GetComponentInChildren<WorldMapAirship>( );
            if ( worldMapAirship != null ) 
            {
                if (m_regionIdsToExclude.Count > 0 )
                {
                    // Added before the airship's Start selects its first node, so the exclusions
                    // apply from the first target on.
                    worldMapAirship.regionIDsToExclude.AddRange( m_regionIdsToExclude );
                }
            }


            m_spawnedAirships.Add( newAirship );
        }
    }
}
