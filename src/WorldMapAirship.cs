/*
 * Drives one roaming enemy airship on the world map: it picks random map nodes to fly to, idles at
 * each for a random time, chases the player when close and starts a battle on contact. Update
 * chooses between combat, chase, idle and cruise from the flat distance to the player, then steers
 * the ship toward targetPos. EnterCombat fills the shared BattleParams and hands an
 * AirshipBattleTransitionCallbacks to the battle transition; that object loads the combat scene
 * and later destroys the airship. The static enteringCombat flag is shared by every airship, so
 * once one starts a battle all of them stop updating until PostCombatCallback clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BC
{
    // Each WorldMapAirshipSpawner spawns these.
    public class WorldMapAirship : MonoBehaviour
    {
        /// <summary>
        /// Instantiated in Start as a child of this object and turned 180 degrees about Y.
        /// </summary>
        [SerializeField] private GameObject m_visualPrefab;
        /// <summary>
        /// Both wait limits are corrected in Awake so that 0 &lt;= min &lt;= max; for example min
        /// -2 and max 1 become 0 and 1.
        /// </summary>
        [SerializeField] private float m_minWaitAtNodeTimeSeconds;
        [SerializeField] private float m_maxWaitAtNodeTimeSeconds;
        [SerializeField] private List<EncounterSpawnParams> m_spawnParamPrefabs = new List<EncounterSpawnParams>( );
        [SerializeField] private SceneLoadInfo m_combatSceneInfo = new SceneLoadInfo( );
        /// <summary>
        /// Fraction of the remaining turn applied per second through Quaternion.Slerp, so 0.5 at 60
        /// fps turns about 0.8% of the gap each frame.
        /// </summary>
        [SerializeField] private float m_turnSpeedMagnitude = 0.5f;
        [SerializeField] private float m_moveSpeed = 20f;
        [SerializeField] private float m_aggroMoveSpeed = 35f;
        /// <summary>
        /// Radius of the disk around the airship in which GetNextTargetNode picks its random point.
        /// </summary>
        [SerializeField] private float m_seekDistance = 500f;
        /// <summary>
        /// Both radii are compared squared against the flat XZ distance to the player; the combat
        /// radius must be smaller than the aggro radius or the chase branch is never reached.
        /// </summary>
        [SerializeField] private float m_aggroRadius = 200f;
        [SerializeField] private float m_startCombatRadius = 50f;

        /// <summary>
        /// Filled by the spawner right after instantiation; map nodes whose region id is in this
        /// list are never chosen as targets.
        /// </summary>
        public System.Collections.Generic.List<string> regionIDsToExclude { get {return m_regionIDsToExclude; } }

        public Transform cachedTransform { get; private set; }
        private WorldMap worldMap { get; set; }
        private MapNode currentTarget { get; set; }
        private OscillatingMovement oscillatingMovement { get; set; }
        private GameObject visual { get; set; }
        private float waitTimeSecondsRemaining { get; set; }
        private float currentMoveSpeed { get; set; }

        /// <summary>
        /// Either the current node or the player position, with Y replaced by the airship's own
        /// height so steering stays level.
        /// </summary>
        private Vector3 targetPos;

        /// <summary>
        /// Instantiated copies of m_spawnParamPrefabs, rebuilt on each EnterCombat call.
        /// </summary>
        private List<EncounterSpawnParams> m_spawnParams = new List<EncounterSpawnParams>( );

        /// <summary>
        /// Static, so a single battle start freezes every airship; the spawner resets it in Awake.
        /// </summary>
        public static bool enteringCombat { get; set; }

        private List<string> m_regionIDsToExclude = new List<string>( );

        private void Awake( )
        {
            cachedTransform = transform;
            currentMoveSpeed = 0f;
            waitTimeSecondsRemaining = 0f;
            m_minWaitAtNodeTimeSeconds = Mathf.Max( 0f, m_minWaitAtNodeTimeSeconds );
            m_maxWaitAtNodeTimeSeconds = Mathf.Max( m_minWaitAtNodeTimeSeconds, m_maxWaitAtNodeTimeSeconds );
        }

        /// <summary>
        /// Needs WorldMap.current to exist; oscillation stays off until the airship has slowed down
        /// at a node.
        /// </summary>
        void Start( )
        {
            worldMap = WorldMap.current;
            oscillatingMovement = GetComponent<OscillatingMovement>( );
            if ( oscillatingMovement != null )
            {
                oscillatingMovement.enabled = false;
            }

            if ( m_visualPrefab != null )
            {
                visual = GameObject.Instantiate<GameObject>( m_visualPrefab, cachedTransform.position, cachedTransform.rotation, cachedTransform );
                visual.transform.localEulerAngles = new Vector3( 0f, 180f, 0f );
            }

            // Sets targetPos and the first wait time, so Update always has a destination.
            GetNextTargetNode( );
        }

		void Update( )
        {
            if ( Time.deltaTime <= float.Epsilon )
            {
                return;
            }

            // Airships only move while the Dungeon input scheme is active, so they freeze whenever
            // another scheme owns input.
            if ( ( Singleton<InputSchemeManager>.Instance.activeSchemes & InputSchemeType.Dungeon ) == 0 )
            {
                return;
            }

            // Once we're committed to entering combat, exit early from this update so we don't match the player
            //  while the AkBanks are being unloaded.
            if ( enteringCombat )
            {
                return;
            }

            // Check distance to player. Either enter combat, start chasing, or move to target node.
            float playerDistSq = distSqToPlayer( );
            // Branch order sets priority: combat inside the start radius, chase inside the aggro
            // radius, idling once within 25 units of the node while wait time remains, otherwise
            // cruising toward the node.
            if ( playerDistSq <= m_startCombatRadius*m_startCombatRadius )
            {
                // Kill it instantly so we don't start any oscillation when we enter combat
                currentMoveSpeed = 0f;
                EnterCombat( );
            }
            else if ( playerDistSq <= m_aggroRadius* m_aggroRadius)
            {
                // Frame-rate dependent ease toward chase speed; at 20 speed and 0.016 s a frame it
                // becomes 20 + 15 * 0.016 = 20.24.
                currentMoveSpeed = Mathf.Lerp( currentMoveSpeed, m_aggroMoveSpeed , Time.deltaTime );

                targetPos = worldMap.worldMapPlayer.cachedTransform.position;
                targetPos.y = cachedTransform.position.y;
                if ( oscillatingMovement != null && oscillatingMovement.enabled )
                {
                    oscillatingMovement.enabled = false;
                }
            }
            else if ( hasReachedTarget( ) && waitTimeSecondsRemaining >= 0f )
            {
                currentMoveSpeed = Mathf.Lerp( currentMoveSpeed, 0f, Time.deltaTime );
                // Oscillation starts only once speed has decayed to 1 or below; speed is then
                // zeroed, which also stops the steering block below.
                if ( currentMoveSpeed <= 1f )
                {
                    if ( oscillatingMovement != null && !oscillatingMovement.enabled )
                    {
                        currentMoveSpeed = 0f;
                        oscillatingMovement.SetLocalRange( );
                        oscillatingMovement.enabled = true;
                    }
                }
                // When the wait runs out a new node is picked and oscillation is switched off, so
                // the next frame falls into the cruise branch.
                waitTimeSecondsRemaining -= Time.deltaTime;
                if (waitTimeSecondsRemaining <= 0f )
                {
                    GetNextTargetNode( );
                    if ( oscillatingMovement != null )
                    {
                        oscillatingMovement.enabled = false;
                    }
                }
            }
            else
            {
                currentMoveSpeed = Mathf.Lerp( currentMoveSpeed, m_moveSpeed, Time.deltaTime );
            }

            // Move and Rotate towards target
            {
                // The ship turns gradually and always moves along its own forward axis, so it
                // flies curves toward targetPos instead of sliding straight at it.
                if ( currentMoveSpeed > 0f )
                {
                    Vector3 currentPos = cachedTransform.position;
                    Vector3 wantedDir = ( targetPos - currentPos ).normalized;
                    Quaternion wantedRotation = Quaternion.LookRotation( wantedDir, Vector3.up );
                    cachedTransform.rotation = Quaternion.Slerp( cachedTransform.rotation, wantedRotation, m_turnSpeedMagnitude * Time.deltaTime );
                    cachedTransform.position += ( cachedTransform.forward * currentMoveSpeed ) * Time.deltaTime;
                }
            }
        }

        private bool hasReachedTarget( )
        {
            // 625 is 25 squared, so the node counts as reached within 25 units; targetPos shares
            // the airship's height, which makes this a flat check.
            return ( ( cachedTransform.position - targetPos ).sqrMagnitude <= 625 );
        }

        private float distSqToPlayer( )
        {
            if ( worldMap.worldMapPlayer == null )
            {
                // Returning the largest float makes both radius checks fail, so without a player
                // the airship only roams.
                return float.MaxValue;
            }

            // Ignore height in the distance check
            Vector3 planarLocalPos = cachedTransform.position;
            Vector3 planarPlayerPos = worldMap.worldMapPlayer.cachedTransform.position;
            planarLocalPos.y = 0;
            planarPlayerPos.y = 0;

            return ( planarLocalPos - planarPlayerPos ).sqrMagnitude;
        }

        private bool inAggroRange( )
        {
            if ( worldMap.worldMapPlayer == null )
            {
                return false;
            }

            float rangeSq = m_aggroRadius * m_aggroRadius;

            // Ignore height in the distance check
            Vector3 planarLocalPos = cachedTransform.position;
            Vector3 planarPlayerPos = worldMap.worldMapPlayer.cachedTransform.position;
            planarLocalPos.y = 0;
            planarPlayerPos.y = 0;

            return ( planarLocalPos - planarPlayerPos ).sqrMagnitude <= rangeSq;
        }

        /// <summary>
        /// Picks a random point in the seek disk at the height of the first map node and targets
        /// the nearest node outside the excluded regions. Nodes more than 1000 units from the point
        /// (1000000 squared) are ignored, and the loop draws a new point until some node qualifies.
        /// </summary>
        private void GetNextTargetNode()
        {
            currentTarget = null;
            while ( currentTarget == null )
            {
                Vector2 dir = UnityEngine.Random.insideUnitCircle;
                Vector3 randomLocalPoint = new Vector3( dir.x * m_seekDistance, worldMap.mapNodes[0].cachedTransform.position.y, dir.y * m_seekDistance );
                randomLocalPoint += cachedTransform.position;

                MapNode closest = null;
                float dist = 0f;
                float minDist = 1000000f;
                for ( int i = 0; i < worldMap.mapNodes.Count; ++i )
                {
                    dist = Mathf.Abs( ( worldMap.mapNodes[i].cachedTransform.position - randomLocalPoint ).sqrMagnitude );
                    if ( dist < minDist && !regionIDsToExclude.Contains( worldMap.mapNodes[i].regionRecord.id ) )
                    {
                        minDist = dist;
                        closest = worldMap.mapNodes[i];
                    }
                }

                currentTarget = closest;
            }

            if ( currentTarget != null )
            {
                targetPos = currentTarget.cachedTransform.position;
                targetPos.y = cachedTransform.position.y;
                // Every new target also rolls a fresh wait time between the clamped limits.
                waitTimeSecondsRemaining = UnityEngine.Random.Range( m_minWaitAtNodeTimeSeconds, m_maxWaitAtNodeTimeSeconds );
            }
        }

        private void EnterCombat( )
        {
            // Uses the player's current node, or the node they are walking to; if there is
            // neither, the method returns before anything is changed and the check runs again next
            // frame.
            MapNode currentNode = ( worldMap.worldMapPlayer.currNode != null ) ? worldMap.worldMapPlayer.currNode : worldMap.worldMapPlayer.targetNode;
            if ( currentNode == null )
            {
                return;
            }

            // Encounter fighters are generated at the player's highest unlocked hero level.
            int playerLevel = Singleton<GameState>.Instance.GetHighestUnlockedHeroLevel( );
            int fighterLevel = playerLevel;

            // Set before the battle is built so this and every other airship stop in Update from
            // the next frame on.
            enteringCombat = true;

            m_spawnParams.Clear( );
            for ( int spawnParamIdx = 0; spawnParamIdx < m_spawnParamPrefabs.Count; ++spawnParamIdx )
            {
                // Works on copies so that GenerateSelectedFighters fills a copy rather than the
                // prefab.
                EncounterSpawnParams newSpawnParams = GameObject.Instantiate<EncounterSpawnParams>( m_spawnParamPrefabs[spawnParamIdx] );
                newSpawnParams.GenerateSelectedFighters( fighterLevel );

                // add refs to the chosen fighters to our global platform
                for ( int fighterIdx = 0; fighterIdx < newSpawnParams.selectedFighterIDs.Count; ++fighterIdx )
                {
                    string id = newSpawnParams.selectedFighterIDs[fighterIdx];
                    FighterRecord fr = FighterRecord.Find( id );
                    if ( fr != null )
                    {
                        // Each selected fighter that has a FighterRecord gets a resource reference
                        // added before the battle loads.
                        fr.AddRefResources( );
                    }
                }

                // keep track of our new spawn params.
                m_spawnParams.Add( newSpawnParams );
            }

            // Spawn the boss enounter
            if ( m_spawnParams.Count > 0 )
            {
                // BattleParams records the fights, the scene to return to and the player's node
                // path.
                Singleton<BattleParams>.Instance.fights = FightParams.BuildFightParamsFromSpawnParams( m_spawnParams );
                Singleton<BattleParams>.Instance.returnToSceneName = SceneManager.GetActiveScene( ).name;
                Singleton<BattleParams>.Instance.launchedFromMapNodePath = currentNode.path;

                // music targets route to the battle instance
                AkSoundEngine.PostEvent( "worldmap_pause_audio", gameObject );

                // Use the special callback that keeps the airship around until tranison is complete
                AirshipBattleTransitionCallbacks airshipBattleTransitionCallbacks = new AirshipBattleTransitionCallbacks( m_combatSceneInfo, gameObject );

                // The transition receives the fight count and the callbacks that own the airship
                // from here on.
                BehaviourSingleton<BattleTransition>.Instance.Go( Singleton<BattleParams>.Instance.fights.Count, airshipBattleTransitionCallbacks );

                Singleton<SimpleEventSystem>.Instance.NotifyEvent( "startCombat" );
            }


            // The airship is only deactivated here, which also happens when no spawn params exist;
            // PostCombatCallback destroys it after the battle.
            gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// Battle transition hooks: load the combat scene, report when it is active, swap the world map
    /// for the combat scene and save, then after combat clear the shared flag and destroy the
    /// airship.
    /// </summary>
    class AirshipBattleTransitionCallbacks : BattleTransition.Callbacks
    {
        private SceneLoadInfo combatSceneInfo { get; set; }
        private GameObject airshipObject { get; set; }

        public AirshipBattleTransitionCallbacks( SceneLoadInfo combatScene, GameObject airshipObj )
        {
            combatSceneInfo = combatScene;
            airshipObject = airshipObj;
        }

        /// <summary>
        /// Starts loading the combat scene described by the airship's SceneLoadInfo.
        /// </summary>
        public override void EarlyCallback( )
        {
            // Open combat scene
            WorldMap.current.ImmediateLoadCombatScene( combatSceneInfo );
        }

        public override void LoadBattleCallback( )
        {
        }

        /// <summary>
        /// Reports completion through the world map's flag.
        /// </summary>
        public override bool IsLoadComplete( )
        {
            return WorldMap.current.activateCombatSceneComplete;
        }

        /// <summary>
        /// Shows the combat scene object, hides the world map and saves the world map state.
        /// </summary>
        public override void FinalCallback( )
        {
            WorldMap.current.activeCombatSceneObj.SetActive( true );
            WorldMap.current.gameObject.SetActive( false );
            Singleton<GameState>.Instance.SaveWorldMapState( );
        }

        /// <summary>
        /// Clears the flag so the remaining airships resume, then destroys the deactivated airship;
        /// the spawner's list then sees it as null and can spawn a replacement.
        /// </summary>
        public override void PostCombatCallback()
        {
            WorldMapAirship.enteringCombat = false;
            if ( airshipObject != null )
            {
                GameObject.Destroy( airshipObject );
            }
        }
    }
}
