/*
 * Moves a player or monster from this portal to another one in the dungeon. A trigger collider, or
 * an explicit Interact, calls Teleport, which gets a destination from PortalManager or, for
 * Selection portals, waits for a tile picked on the minimap. The teleport coroutine plays away
 * effects, hides the object, may apply a random buff, and hands off to the dungeon's
 * MoveToTargetPortal. EnterFromPortal handles arriving at this portal: it grounds the object,
 * fades the screen back in and clears the player's isTransitioning flag. That flag is the lock
 * shared by both halves, and disabledTimerSeconds keeps an arriving object from re-triggering the
 * portal.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
namespace BC
{
    /// <summary>
    /// A Collider is needed because OnTriggerEnter and OnTriggerExit drive both instant teleporting
    /// and the list of objects waiting to interact.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class Portal : MonoBehaviour, IInteractable
    {
        
        /// <summary>
        /// The values are bit flags tested with &amp; in PortalManager. UnstableAny equals 3, so it
        /// carries both the Unstable and the Linked bit and passes both tests.
        /// </summary>
        public enum EPortalTarget
        {
            Linked = (1 << 0),                            // can goto a pre-defined paired portal
            Unstable = (1 << 1),                          // can goto any unstable portal
            UnstableAny = (1 << 1 | Linked),              // can go to a linked or unstable portal
            Selection = (1 << 2),                        // can go to a player selected portal
        }

        /// <summary>
        /// Set in Awake. Effect prefabs spawn at its position and rotation.
        /// </summary>
        public Transform cachedTransform { get; private set; }

        /// <summary>
        /// Optional arrival point. When null, EnterFromPortal spawns the object on the ground under
        /// this portal instead.
        /// </summary>
        [SerializeField]
        private Transform m_spawnToTargetTransform;
        /// <summary>
        /// Each teleport picks one entry at random from these and applies it as a buff before
        /// moving.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private BuffEntry[] m_buffEntries;
        [SerializeField]
        private GameObject m_awayEffectPrefab;
        [SerializeField]
        private GameObject m_arriveEffectPrefab;
        [SerializeField]
        private string m_awayAnimTriggerName;
        [SerializeField]
        private string m_arriveAnimTriggerName;
        /// <summary>
        /// Seconds waited after the away animation before the object is hidden. It is also the
        /// fade-to-black duration when source and target share a room.
        /// </summary>
        [SerializeField]
        private float m_awayTimeSeconds;
        [SerializeField]
        private float m_arriveTimeSeconds;
        /// <summary>
        /// Total seconds, counted from the same start time as m_awayTimeSeconds, before the buff
        /// and the move happen. Awake raises it to at least m_awayTimeSeconds.
        /// </summary>
        [SerializeField]
        private float m_timeSecondsForTeleportAway;
        /// <summary>
        /// Delay after arrival effects before the object is shown again.
        /// </summary>
        [SerializeField]
        private float m_timeSecondsBeforeShowingPlayerArrive;
        [SerializeField]
        private Portal m_linkedPortal;
        [SerializeField]
        private string m_awaySound = "waypoint_away";
        [SerializeField]
        private string m_arriveSound = "waypoint_arrive";
        [SerializeField]
        private EPortalTarget m_portalTargetType = EPortalTarget.Linked;
        /// <summary>
        /// Flags read by IsValidObject to decide whether players, monsters or both may use the
        /// portal.
        /// </summary>
        [SerializeField]
        private EValidTriggerObjects m_validUserType = EValidTriggerObjects.PLAYER;

        /// <summary>
        /// Filled from the parent Room in OnEnable if unset. Source and target rooms are compared
        /// to choose between the room-change sound and fade path and the same-room fade path.
        /// </summary>
        public Room occupiedRoom { get; set; }

        private Animator animator { get; set; }
        /// <summary>
        /// The teleport coroutine sets this true after firing the away trigger, then waits each
        /// frame until it is false again. This class never sets it back to false itself.
        /// </summary>
        [HideInInspector]
        public bool isAnimating;

        private bool m_usable = true;

        public GameObject visual { get { return gameObject; } }

        public Portal linkedPortal { get { return m_linkedPortal; } private set { m_linkedPortal = value; } }
        public EPortalTarget portalTargetType { get { return m_portalTargetType; } }
        public EValidTriggerObjects validUserType { get { return m_validUserType; } }
        /// <summary>
        /// Set to 1 second on arrival and counted down in FixedUpdate. While it is positive,
        /// OnTriggerEnter ignores everything, so an object that spawns inside the trigger is not
        /// sent straight back.
        /// </summary>
        private float disabledTimerSeconds { get; set; }

        public bool isUsable
        {
            get { return m_usable; }
            set
            {
                m_usable = value;
            }
        }

        public bool isRegistered { get; set; }

        /// <summary>
        /// Registers the portal once its room and that room's tile are known. RecordPortal sets
        /// isRegistered, so enabling the portal again does not register it twice.
        /// </summary>
        private void OnEnable()
        {
            isUsable = isUsable;
            if (occupiedRoom == null)
            {
                occupiedRoom = GetComponentInParent<Room>();
            }

            if(!isRegistered && occupiedRoom != null)
            {
                var tile = BCDungeon.DungeonMaster.Instance.GetTileForRoom(occupiedRoom);
                if(tile != null)
                {
                    PortalManager.Instance.RecordPortal(this, tile);
                }
            }
        }

        // cache original transform of the object being moved
        private Vector3 originalObjScale { get; set; }

        /// <summary>
        /// Non-Selection portals lock the player and start the coroutine at once, using the target
        /// from PortalManager. Selection portals instead remember the object and wait for a minimap
        /// pick. Nothing happens while the portal is unusable.
        /// </summary>
        public void Teleport(GameObject objToMove)
        {
            if(isUsable)
            {
                if(portalTargetType != EPortalTarget.Selection)
                {
                    var pc = objToMove.GetComponent<DungeonPlayer>();

                    if (pc != null)
                    {
                        // lock player from moving again, will get reset when we arrive
                        if (pc.isTransitioning)
                        {
                            // A player already mid-teleport is ignored, so repeated trigger hits
                            // cannot start a second coroutine.
                            return;
                        }
                        pc.isTransitioning = true;
                    }

                    StartCoroutine(teleport(PortalManager.Instance.GetTargetPortal(this), objToMove));
                }
                else if(BehaviourSingleton<DungeonCombatUI>.Exists)
                {
                    // Update keeps this only while the map is shown and drops it once the map
                    // closes.
                    m_cachedObjectToMove = objToMove;
                    BehaviourSingleton<DungeonCombatUI>.Instance.dungeonMapUI.onTileSelected.AddListener(OnTileSelectedFromMinimap);
                    BehaviourSingleton<DungeonCombatUI>.Instance.dungeonMapUI.ShowMinimapPortals();
                }
            }
        }
        /// <summary>
        /// Links both ways, so each portal's GetTargetPortal returns the other.
        /// </summary>
        public void LinkToPortal(Portal other)
        {
            linkedPortal = other;
            other.linkedPortal = this;
        }


        /// <summary>
        /// Unsubscribes first, so only one selection is handled per map opening. The chosen tile is
        /// matched against each selectable portal's recorded tile. If no portal is on that tile, no
        /// teleport starts and the cached object is kept.
        /// </summary>
        private void OnTileSelectedFromMinimap(BCDungeon.DungeonLayout.TileData tile)
        {
            // lock player from moving again, will get reset when we arrive
            if (m_cachedObjectToMove != null)
            {
                var pc = m_cachedObjectToMove.GetComponent<DungeonPlayer>();
                if(pc != null)
                {
                    pc.isTransitioning = true;
                }
            }
            BehaviourSingleton<DungeonCombatUI>.Instance.dungeonMapUI.onTileSelected.RemoveListener(OnTileSelectedFromMinimap);
            var allPorts = PortalManager.Instance.GetSelectablePortals();
            foreach(var port in allPorts)
            {
                if(PortalManager.Instance.GetPortalLocation(port) == tile)
                {
                    StartCoroutine(teleport(port, m_cachedObjectToMove));
                    m_cachedObjectToMove = null;
                    return;
                }
            }
        }
        /// <summary>
        /// Away half of a teleport. It does nothing if either the target or the object is null.
        /// Steps run in order: sound or fade, effect, away animation, timed hide, a second wait,
        /// buff, optional short fade, then hand-off.
        /// </summary>
        private IEnumerator teleport(Portal targetPortal, GameObject objToMove)
        {
            if (targetPortal != null && objToMove != null)
            {
               

                // Freezes the DungeonPlayer singleton whichever object is being moved.
                BehaviourSingleton<DungeonPlayer>.Instance.frozen = true;
                if (targetPortal.occupiedRoom != occupiedRoom)
                {
                    AkSoundEngine.PostEvent(m_awaySound, gameObject);
                    AkSoundEngine.PostEvent("teleport", gameObject);
                }
                else
                {
                    // The same-room path darkens immediately, over the same duration the object
                    // waits before being hidden.
                    BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(m_awayTimeSeconds);
                }

                if (m_awayEffectPrefab != null)
                {
                    GameObject.Instantiate(m_awayEffectPrefab, cachedTransform.position, cachedTransform.rotation);
                }

                if (!MyExtensionMethods.Blank(m_awayAnimTriggerName) && animator.IsValid())
                {
                    isAnimating = true;
                    animator.SetTrigger(m_awayAnimTriggerName);
                    while (isAnimating)
                    {
                        yield return null;
                    }
                }
                
                var objTransform = objToMove.transform;

                originalObjScale = objTransform.localScale;
                targetPortal.originalObjScale = originalObjScale;

                // Both waits share this startTime. For example, with away 0.5 and forTeleportAway
                // 1.2, the object hides about 0.5s after the animation and the buff and move
                // follow at about 1.2s. Because of Awake's clamp, the second wait never ends
                // before the first.
                var startTime = Time.time;
                var timeElapsedSeconds = Time.time - startTime;
                while (timeElapsedSeconds < m_awayTimeSeconds)
                {
                    timeElapsedSeconds = Time.time - startTime;
                    yield return null;
                }

                // get rid of object, effect
                objTransform.gameObject.SetActive(false);

                
                while ((Time.time - startTime) < m_timeSecondsForTeleportAway)
                {
                    yield return null;
                }

                // pick a random buff and apply it to the player
                if(m_buffEntries != null && m_buffEntries.Length > 0)
                {
                    // Random.Range with ints excludes the upper bound, so every index from 0 to
                    // Length-1 can be chosen.
                    int randEntryIdx = UnityEngine.Random.Range(0, m_buffEntries.Length);
                    BuffEntry entry = m_buffEntries[randEntryIdx];
                    if (entry != null)
                    {
                        var cbr = BaseRecord<CombatBuffRecord>.Find(entry.buffId);
                        if(cbr != null)
                        {
                            var bi = new BuffInfo();
                            bi.buffRecord = cbr;
                            bi.paramOne = entry.paramOne;
                            bi.paramTwo = entry.paramTwo;
                            bi.source = null;
                            // The buff always targets the DungeonPlayer singleton, not necessarily
                            // objToMove, and is skipped if no player instance exists.
                            var fighter = DungeonPlayer.InstanceNoCreate;
                            if (fighter != null)
                            {
                                // put the effect on only the player
                                var effect = entry.effectPrefab;
                                if(effect != null)
                                {
                                    var t = DungeonPlayer.InstanceNoCreate.cachedTransform;
                                    var effectInst = GameObject.Instantiate(effect, t.position, t.rotation, t) as GameObject;
                                }
                                bi.AssignTargets(entry.targetType, fighter);
                                bi.ApplyBuff();
                            }
                            
                        }
                    }
                }
                

                // Only room changes fade here, because the same-room path already faded at the
                // start.
                if (targetPortal.occupiedRoom != occupiedRoom)
                {
                    BehaviourSingleton<ScreenFade>.Instance.FadeToBlack(.2f); // take a little bit to compensate for starting the level and playing cinematic stuff
                    yield return new WaitForSeconds(.2f);
                }
                // Performs the actual move to the target portal.
                BCDungeon.DungeonMaster.Instance.currentDungeon.MoveToTargetPortal(this, targetPortal, objToMove);

                
            }
        }

        /// <summary>
        /// Arrival half. It hides the object, places it on the ground, and on a room change shows
        /// it for one frame so the cameras snap before fading in. It then plays arrival effects,
        /// reloads the fighter UI, shows the object, and releases the player's lock.
        /// </summary>
        public IEnumerator EnterFromPortal(GameObject objToMove, bool changedRoom)
        {
            var objTransform = objToMove.transform;
            objTransform.gameObject.SetActive(false);

            var portalPos = cachedTransform.position;

            disabledTimerSeconds = 1f;
            // Casts down from 2 units above the portal with no distance limit or layer mask. The
            // first hit becomes the ground point.
            Ray ray = new Ray(portalPos + new Vector3(0f, 2f, 0f), Vector3.down);
            RaycastHit hitInfo;
            if (Physics.Raycast(ray.origin, ray.direction, out hitInfo))
            {
                portalPos = hitInfo.point;
            }

            Vector3 spawnPos = Vector3.zero;

            if (m_spawnToTargetTransform == null)
            {
                spawnPos = portalPos;
            }
            else
            {
                spawnPos = m_spawnToTargetTransform.position;
                // Casts from 2 units above the spawn transform for at most 6 units on the listed
                // layers. Only ground up to 4 units below the transform is used; otherwise the
                // transform's own position stays.
                Ray checkRay = new Ray(spawnPos + new Vector3(0f, 2f, 0f), Vector3.down);
                RaycastHit hit;
                LayerMask maskForRay = LayerMask.GetMask("VisualObstacles", "Ground", "Obstacles", "NavMesh");
                if (Physics.Raycast(checkRay.origin, checkRay.direction, out hit, 6f, maskForRay.value))
                {
                    spawnPos = hit.point;
                }
            }

            objTransform.position = spawnPos;

            if (changedRoom)
            { 
                // turn it on immediately so the camera snaps to it
                objTransform.gameObject.SetActive(true);
                DungeonCamera.SnapAllCamerasInstantly(.1f);
                yield return null;
                // turn it off again since we aren't entering the portal/room we were before
                objTransform.gameObject.SetActive(false);
                // fade into the new room
                BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(.25f, 0f);
                yield return new WaitForSeconds(.25f);
            }

            if (m_arriveEffectPrefab != null)
            {
                // The arrival sound plays only when an arrival effect prefab is set.
                AkSoundEngine.PostEvent(m_arriveSound, gameObject);
                GameObject.Instantiate(m_arriveEffectPrefab, cachedTransform.position, cachedTransform.rotation);
            }

            if (!MyExtensionMethods.Blank(m_arriveAnimTriggerName) && animator.IsValid())
            {
                animator.SetTrigger(m_arriveAnimTriggerName);
            }

            

            var startTime = Time.time;
            var timeElapsedSeconds = Time.time - startTime;
            while (timeElapsedSeconds < m_timeSecondsBeforeShowingPlayerArrive)
            {
                timeElapsedSeconds = Time.time - startTime;
                yield return null;
            }

            if(BehaviourSingleton<DungeonCombatUI>.Exists)
            {
                // The fighter UI reloads before the object becomes visible.
                BehaviourSingleton<DungeonCombatUI>.Instance.ReloadFighter();
            }
            objTransform.gameObject.SetActive(true);

            startTime = Time.time;
            timeElapsedSeconds = Time.time - startTime;
            // startTime is taken before this wait, so in the same-room case the loop below usually
            // ends at once. For example, with arrive 0.5 it waits 0.5s, starts a 0.5s fade from
            // black, the loop sees 0.5s elapsed, and the lock clears while the fade runs.
            if(!changedRoom)
            {
                yield return new WaitForSeconds(m_arriveTimeSeconds);
                BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(m_arriveTimeSeconds, 0f);
            }
            while (timeElapsedSeconds < m_arriveTimeSeconds)
            {
                timeElapsedSeconds = Time.time - startTime;
                yield return null;
            }

            var dungeonPlayer = objToMove.GetComponent<DungeonPlayer>();
            if(dungeonPlayer != null)
            {
                // Releases the lock taken in Teleport or OnTileSelectedFromMinimap, so the player
                // can use portals again.
                dungeonPlayer.isTransitioning = false;
            }
            DungeonCamera.SnapAllCamerasInstantly(.1f);

        }


        //
        // Player Interactions
        //

        private void Awake()
        {
            cachedTransform = transform;
            // For example, away 1.0 and forTeleportAway 0.5 become 1.0 and 1.0, so the object is
            // always hidden before the move.
            m_timeSecondsForTeleportAway = Mathf.Max(m_awayTimeSeconds, m_timeSecondsForTeleportAway);
        }

        private void Start()
        {
            // Completes one-sided links set in the inspector, only when the linked portal is a
            // plain Linked portal with no partner of its own.
            if(linkedPortal != null && linkedPortal.portalTargetType == EPortalTarget.Linked && linkedPortal.linkedPortal == null)
            {
                linkedPortal.linkedPortal = this;
            }


            // Can be null. Update and the animation trigger paths check before using it.
            animator = gameObject.GetComponentInChildren<Animator>();
            isUsable = isUsable;
        }

        [TooltipAttribute("Set to false if interact prompt is desired.")]
        [SerializeField]
        bool m_instantTeleport = true;
        private List<GameObject> m_objectsOnPortal = new List<GameObject>();
        /// <summary>
        /// Object waiting for a minimap tile choice from a Selection portal.
        /// </summary>
        private GameObject m_cachedObjectToMove;

        private void OnDestroy()
        {
            if(BehaviourSingleton<DungeonCombatUI>.Exists)
            {
                // Removes the minimap listener so a destroyed portal is not called back.
                BehaviourSingleton<DungeonCombatUI>.Instance.dungeonMapUI.onTileSelected.RemoveListener(OnTileSelectedFromMinimap);
            }
        }
        private void Update()
        {
            if (animator != null)
            {
                // Keeps the animator's "On" bool matching usability every frame.
                animator.SetBool("On", isUsable);
            }

            if(m_cachedObjectToMove != null)
            {

                if(BehaviourSingleton<DungeonCombatUI>.Exists && BehaviourSingleton<DungeonCombatUI>.Instance.dungeonMapUI.IsShown())
                {
                    // While a Selection choice is pending and the map is open, input schemes other
                    // than Default are suppressed each frame.
                    Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, 3);
                }
                else
                {
                    m_cachedObjectToMove = null;
                }
            }
        }
        private void FixedUpdate()
        {
            if (disabledTimerSeconds > 0f)
            {
                disabledTimerSeconds -= Time.fixedDeltaTime;
            }
        }

        /// <summary>
        /// Ignored during the arrival grace period. Non-instant portals only record valid objects.
        /// Instant portals teleport them, subject to Teleport's isUsable check.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (disabledTimerSeconds > 0f)
            {
                return;
            }

            if (!m_instantTeleport && IsValidObject(other.gameObject))
            {
                m_objectsOnPortal.Add(other.gameObject);
                return;
            }

            if (IsValidObject(other.gameObject))
            {
                Teleport(other.gameObject);
            }
        }

        /// <summary>
        /// The PLAYER flag is checked first, then MONSTERS. An object passes if it has the
        /// component for any enabled flag.
        /// </summary>
        private bool IsValidObject(GameObject obj)
        {
            bool result = false;
            if((validUserType & EValidTriggerObjects.PLAYER) != 0)
            {
                var player = obj.GetComponent<DungeonPlayer>();
                if (player != null)
                {
                    result = true;
                }
            }

            if(!result && (validUserType & EValidTriggerObjects.MONSTERS) != 0)
            {
                var monster = obj.GetComponent<DungeonAI>();
                if(monster != null)
                {
                    result = true;
                }
            }

            return result;
        }

        private void OnTriggerExit(Collider other)
        {
            if (!m_instantTeleport && IsValidObject(other.gameObject))
            {
                m_objectsOnPortal.Remove(other.gameObject);
            }
        }

        /// <summary>
        /// Interaction is offered only on non-instant portals with at least one valid object
        /// standing on them.
        /// </summary>
        public bool CanAttemptInteract(DungeonFighter f, SkillInstance si)
        {
            return !m_instantTeleport && (m_objectsOnPortal.Count > 0);
        }

        /// <summary>
        /// Teleports every recorded object when usable, otherwise shows a toast. It returns true in
        /// both cases.
        /// </summary>
        public bool Interact(DungeonFighter f, SkillInstance si)
        {
            if(isUsable)
            {
                foreach (var gobj in m_objectsOnPortal)
                {
                    Teleport(gobj);
                }
            }
            else
            {
                UIBehaviourSingleton<NarrativeToastsManager>.Instance.ShowNarrativeToast(Singleton<Localization>.Instance.Get("DungeonUI/CannotUseEnemies"), 2f);
            }

            return true;
        }

        public bool StopInteract()
        {
            // The interaction counts as finished once the minimap is no longer shown.
            return !BehaviourSingleton<DungeonCombatUI>.Instance.dungeonMapUI.IsShown();
        }

        public void CancelInteract()
        {
            if (BehaviourSingleton<DungeonCombatUI>.Instance.dungeonMapUI.IsShown())
            {
                BehaviourSingleton<DungeonCombatUI>.Instance.dungeonMapUI.ShowMinimap(false);
            }
        }
    }
}
