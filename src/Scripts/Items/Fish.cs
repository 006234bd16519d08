/*
 * Drives one fish's wander-and-lure behaviour as a small state machine updated each frame.
 * Initialize resolves the fish record, spawns its visual and enables Update. Awake calls it with
 * the serialized id and an unbounded area, which does nothing when that id is blank; FishSpawner
 * then calls it with real bounds. Lure events supply the lure position and strength, Update rolls
 * whether the fish is attracted once it is in range, steers it to the lure and hands it to
 * FishingPlayer.current when close. Otherwise the fish cycles through moving, turning and waiting
 * inside its swim area.
 */
using UnityEngine;

namespace BC
{
    public class Fish : MonoBehaviour {
        
        public  Transform cachedTransform
        {
            get
            {
                // Fetched on first use, so the getter also works when called before Awake.
                if( m_cachedTransform == null )
                {
                    m_cachedTransform = transform;
                }

                return m_cachedTransform;
            }
        }
        
        public FishRecord fishRecord { get; private set; }

        [SerializeField]
        string m_fishRecordId;

        Transform m_cachedTransform;
        GameObject visual { get; set; }
        public Animator visualAnimator { get; private set; }

        Vector3 currDir { get; set; }
        Vector3 targetDir { get; set; }
        Vector3 preAttractPos { get; set; }
        Vector3 velocity { get; set; }
        Vector3 m_lurePos;

        Bounds swimableArea { get; set; }
        
        float wanderSpeed { get; set; }
        float waitTime { get; set; }
        float timeWaiting { get; set; }
        float dampeningFactor { get; set; }

        public float weight { get; private set; }
        public float weightDenominator { get; private set; }
        public float speed { get; private set; }
        public int level { get; set; }

        /// <summary>
        /// Both are overwritten by the SetLureAttributes event; these defaults apply until that
        /// event arrives.
        /// </summary>
        int lureAttraction = 0;
        float lureLevel = 1.0f;

        /// <summary>
        /// Set only when a record was found, so Update stays inert for an unknown id.
        /// </summary>
        bool isInit { get; set; }
        bool isMoving { get; set; }
        bool isRotating { get; set; }
        bool isAttracted { get; set; }
        bool isHooked { get; set; }
        bool lureCast { get; set; }

        void Awake() {
            // The bounds are centred at the origin with infinite size, so their Contains check
            // never reports the fish as outside until Initialize is called with real bounds.
            Initialize( m_fishRecordId,
                        new Bounds( Vector3.zero, 
                                    new Vector3( float.PositiveInfinity, 
                                                 float.PositiveInfinity, 
                                                 float.PositiveInfinity ) 
                                  ) 
                      );

            // Wait time and wander speed are rolled once per fish from the global ranges, so fish
            // of one type still differ.
            waitTime = UnityEngine.Random.Range(Singleton<GlobalVars>.Instance.minFishWanderWaitTime, 
                                                 Singleton<GlobalVars>.Instance.maxFishWanderWaitTime);
            wanderSpeed = UnityEngine.Random.Range(Singleton<GlobalVars>.Instance.minFishWanderSpeed, 
                                                    Singleton<GlobalVars>.Instance.maxFishWanderSpeed);
            // Applied to velocity once per frame rather than per second. After 600 frames, the
            // speed is about 0.998^600, roughly 0.30 of its start.
            dampeningFactor = 0.998f;
            
            // Each of these registrations is removed in OnDestroy with the same handler, so a
            // destroyed fish gets no further events.
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "SetLureAttributes", setLureAttributes );
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "LureActivate", lureStart );
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "LureDeactivate", lureEnd );
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "StopFishing", stopFishing );
        }

        void OnDestroy() {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener( "SetLureAttributes", setLureAttributes );
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener( "LureActivate", lureStart );
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener( "LureDeactivate", lureEnd );
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener( "StopFishing", stopFishing );
        }

        #region Update
        void Update() {
            // A hooked fish skips all behaviour until a LureActivate or StopFishing event clears
            // isHooked.
            if( !isInit || isHooked )
            {
                return;
            }

            if( lureCast )
            {
                if( isAttracted )
                {
                    // The direction is taken before y is zeroed, so steering keeps any vertical
                    // offset while the hook test below uses horizontal distance only.
                    Vector3 disp = m_lurePos - cachedTransform.position;
                    Vector3 dir = disp.normalized;

                    disp.y = 0;
                    if( disp.sqrMagnitude <= Singleton<GlobalVars>.Instance.fishHookDistance * Singleton<GlobalVars>.Instance.fishHookDistance )
                    {
                        isHooked = true;
                        // Returns straight away, so this frame neither moves nor turns the fish
                        // once it is hooked.
                        FishingPlayer.current.AssignHookedFish( this );
                        return;
                    }
                    
                    targetDir = dir;
                    velocity = dir * wanderSpeed;
                }
                else
                {
                    float attractProMin = Singleton<GlobalVars>.Instance.minFishAttractProbability;
                    float attractProMax = Singleton<GlobalVars>.Instance.maxFishAttractProbability;
                    // The attraction scale is (8 - levelDif)^3 / 512. Equal levels give 1. A fish
                    // 2 levels above the lure gives 216/512 ≈ 0.42. One 2 levels below gives
                    // 1000/512 ≈ 1.95. At 8 or more levels above, the scale is zero or negative.
                    float levelDif = level - lureLevel;
                    float distFromLurePower = Mathf.Pow(-levelDif + 8, 3) / 512;
                    // Clamped to 0–100 so it acts as a percentage; a negative scale gives 0.
                    float attractFactor = Mathf.Clamp(lureAttraction * distFromLurePower, 0, 100);

                    // Maps the percentage linearly from the min to the max probability: with min
                    // 0.1 and max 0.9, a factor of 50 gives 0.5. A factor of zero gives 0, not the
                    // min.
                    float attractProbability = ( attractFactor > float.Epsilon ) ?
                        ( ( attractFactor ) * 0.01f * ( attractProMax - attractProMin ) + attractProMin ) :
                        ( 0 );

                    float attractDistMin = Singleton<GlobalVars>.Instance.minFishAttractDistance;
                    float attractDistMax = Singleton<GlobalVars>.Instance.maxFishAttractDistance;
                    // Uses the same mapping for range, but a zero factor still yields the minimum
                    // distance, so an unattractable fish can reach the roll yet always fail it.
                    float attractDist = ( attractFactor ) * 0.01f * ( attractDistMax - attractDistMin ) + attractDistMin;
                    float attractDistSqr = attractDist * attractDist;

                    // check if lure should attract fish
                    if( ( cachedTransform.position - m_lurePos ).sqrMagnitude <= attractDistSqr )
                    {
                        // A failed roll clears lureCast, so each fish gets one roll per cast; the
                        // next LureActivate event allows another.
                        float rand = UnityEngine.Random.Range(0.0f, 1.0f);

                        if( rand < attractProbability )
                        {
                            isAttracted = true;
                        }
                        else
                        {
                            lureCast = false;
                        }
                    }
                }
            }

            // The states run in a cycle: moving until velocity dies out, waiting for waitTime,
            // then turning until facing the new direction, then moving again.
            if( isMoving ) {
                cachedTransform.position += velocity * Time.deltaTime;
                velocity *= dampeningFactor;

                bool inSwimmable = swimableArea.Contains( cachedTransform.position );
                // Leaving the area redirects the fish toward the area's centre, snaps it back to
                // the nearest point inside, and makes it turn before moving on.
                if( !inSwimmable )
                {
                    targetDir = ( swimableArea.center - cachedTransform.position ).normalized;
                    velocity = targetDir * wanderSpeed;
                    isRotating = true;

                    cachedTransform.position = swimableArea.ClosestPoint( cachedTransform.position );
                }

                // A squared speed of 0.04 is a speed of 0.2; below that the fish stops and starts
                // its wait.
                if( velocity.sqrMagnitude < 0.04f ) {
                    isMoving = false;
                    timeWaiting = waitTime;
                }
            }
            else if( isRotating ) {
                // A dot product of at least 0.95 means the fish faces within about 18 degrees of
                // the target.
                if( Vector3.Dot( currDir, targetDir ) >= 0.95f ) {
                    isMoving = true;
                    isRotating = false;
                }
            }
            else {
                timeWaiting -= Time.deltaTime;
                if( timeWaiting < 0 ) {
                    // The new velocity is set here but only applied once the turn completes and
                    // isMoving is set again.
                    targetDir = getRandomDir();
                    velocity = targetDir * wanderSpeed;
                    isRotating = true;
                }
            }

            // lerp to target dir
            if( visual ) {
                // Turns at most one radian per second; a magnitude delta of 0 keeps currDir at
                // unit length.
                currDir = Vector3.RotateTowards( currDir, targetDir, Time.deltaTime, 0.0f );
                cachedTransform.rotation = Quaternion.LookRotation( currDir );
            }
        }
        #endregion

        #region Draw
        void OnDrawGizmos() {
            Gizmos.color = Color.blue;
            Vector3 p = cachedTransform.position + currDir;
            Gizmos.DrawLine( cachedTransform.position, p );
            Gizmos.DrawSphere( p, 0.1f );
        }
        #endregion
        
        public void Initialize( string fishRecordId, Bounds swimArea )
        {
            // A null or blank id leaves every field untouched.
            if( fishRecordId != null && !fishRecordId.Blank() )
            {
                fishRecord = FishRecord.Find( fishRecordId );

                swimableArea = swimArea;

                if( fishRecord != null )
                {
                    assignVisual( (GameObject)fishRecord.visualPrefab );
                    if( visualAnimator != null )
                    {
                        visualAnimator.SetBool( "Escaping", false );
                    }

                    isInit = true;
                    isHooked = false;
                }

                // Runs even when the record is missing, but isInit stays false in that case, so
                // Update still does nothing.
                currDir = getRandomDir();
                isMoving = true;
            }
        }

        void lureStart( GenericContainer data )
        {
            lureCast = true;
            isAttracted = false;
            isHooked = false;
            // Stores the lure position that the attraction and hook checks compare against.
            data.Get<Vector3>( "lurePos", out m_lurePos );
        }

        void lureEnd( GenericContainer data )
        {
            lureCast = false;

            // Only when the fish had been reparented elsewhere does it move back under the current
            // spawner and reset its escaping animation flag.
            if( cachedTransform.parent != FishSpawner.current.cachedTransform )
            {
                cachedTransform.SetParent( FishSpawner.current.cachedTransform );

                if( visualAnimator != null )
                {
                    visualAnimator.SetBool( "Escaping", false );
                }
            }
        }

        void stopFishing( GenericContainer data )
        {
            // Clears attraction and the hook before lureEnd, so the fish resumes ordinary
            // wandering.
            isAttracted = false;
            isHooked = false;
            lureEnd( data );
        }

        void setLureAttributes( GenericContainer data )
        {
            data.Get<int>( "lureAttraction", out lureAttraction );
            data.Get<float>( "lureLevel", out lureLevel );
        }

        void assignVisual( GameObject visualPrefab )
        {
            // delete last visual
            if( visual != null ) {
                // Destroys any earlier visual, so repeated Initialize calls keep a single visual
                // child.
                Destroy( visual );
            }

            visual = (GameObject)GameObject.Instantiate( visualPrefab );
            visual.transform.SetParent( cachedTransform );
            visual.transform.localPosition = Vector3.zero;
            // Searched on the instantiated visual's children; the result stays null when the
            // prefab has no Animator, and callers check for that.
            visualAnimator = visual.gameObject.GetComponentInChildren<Animator>();
        }

        Vector3 getRandomDir() {
            Vector2 randDir2 = UnityEngine.Random.insideUnitCircle;
            // Maps the circle's two axes onto the horizontal plane and normalizes, so y is always
            // 0.
            Vector3 randomDir = new Vector3( randDir2.y, 0, randDir2.x ).normalized;
            return randomDir;
        }

        /// <summary>
        /// Needs fishRecord and level to be set first.
        /// </summary>
        public void CalculateWeightAndSpeed() {

            // The factor is 1 at level 1 and grows linearly. With a growth rate of 0.1, level 5
            // gives 1.4, so a base weight of 10 becomes 14 and the weight is rolled from 11.2 to
            // 16.8.
            float levelIncreaseFactor = 1 + ( level - 1 ) * Singleton<GlobalVars>.Instance.fishItemLevelStatGrowthRate;
            float level_adj_baseWeight = fishRecord.baseWeight * levelIncreaseFactor;
            weight = UnityEngine.Random.Range( 0.8f * level_adj_baseWeight, 1.2f * level_adj_baseWeight );
            weightDenominator = fishRecord.weightDenominator * levelIncreaseFactor;

            // Speed is a third of the rolled weight, so heavier fish come out faster.
            speed = weight / 3;
        }
    }
}
