/*
 * Moves the party's marker around the world map and keeps its hero models, node options and
 * location names in step. Each Update reads Rewired input, then runs either node-to-node movement
 * (PlayerMoveUpdate) or free walking. MovePlayer then advances a fixed-step trail of leader
 * positions, and UpdateVisualPositions places the leader and the trailing heroes along that trail.
 * Reaching a node goes through OnEnterNode, which sends region and sublocation name events and
 * marks the node options dirty; Update later rebuilds those options, queues the one chosen and
 * runs it on the following frame, or launches the node's encounter on its own. Panning the camera
 * enters a free-camera mode that shows names under the camera until input, a blink or a hearth
 * resets it. SetFighter rebuilds the hero models from the party, and Write and Read store
 * position, node paths and the trail in one fixed order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rewired;

namespace BC
{
    /// <summary>
    /// A singleton registered in Awake. Update does nothing until worldMap has been set, which
    /// happens in Start or in Read, and the world map object is active in the hierarchy.
    /// </summary>
    public class WorldMapPlayer : BehaviourSingleton<WorldMapPlayer>, ISaveState
    {

        /// <summary>
        /// Optional. When set, SetFighter parents one copy under each hero model and divides its
        /// scale by the model's base scale, so the shadow grows only by visualScale.
        /// </summary>
        [SerializeField]
        GameObject m_characterShadowPrefab = null;

        /// <summary>
        /// Optional effect spawned by _blinkToNode at the arrival point. It is parented to the
        /// destination node and scaled uniformly by visualScale.
        /// </summary>
        [SerializeField]
        GameObject m_arriveEffectPrefab = null;

        /// <summary>
        /// Options built by UpdateNodeInteracts for the node the player stands on, capped at the
        /// length of NodeInteractCommands. Each option's list position matches the button index it
        /// was given, and Update relies on that when it maps the three buttons to entries 0, 1 and
        /// 2.
        /// </summary>
        private List<NodeOptionData> m_currentInteracts = null;
        /// <summary>
        /// Set by SetNodeInteractsDirty whenever the node, combat or loot state may have changed.
        /// Update rebuilds the options only while this is set and the player is not in combat, then
        /// clears it.
        /// </summary>
        private bool m_nodeInteractsDirty = false;
        /// <summary>
        /// Rewired action ids for the option buttons. They are used both as each option's actionId
        /// and in Update's GetButtonDown checks, and the array length of three also caps how many
        /// options a node can offer.
        /// </summary>
        private static readonly int[] NodeInteractCommands =
        {
            77,   // button 1
            78,   // button 2
            79    // button 3
        };

        /// <summary>
        /// Changed only by OnEnterNode when the node's region id differs, so moving the camera
        /// around never alters it; ResetMovingCamera shows this region again.
        /// </summary>
        MapRegionRecord m_currentRegion = null;      // the current region where the player is or was last
        /// <summary>
        /// Compared with the camera's visible region so the same name is not re-sent every frame.
        /// It is cleared by ResetMovingCamera and when currNode becomes null, so the next dispatch
        /// always fires.
        /// </summary>
        MapRegionRecord m_currentShownRegion = null; // the region which had its name most recently shown to the player
        /// <summary>
        /// Holds the real sublocation name even when the hidden placeholder was displayed, so
        /// Update's change check compares real names.
        /// </summary>
        string m_currentShownSublocName = null; // the subloc name that was most recently shown to the player

        /// <summary>
        /// Cleared only by Read when it places the player between two nodes for a pending
        /// encounter, so that Start does not snap the player back onto currNode.
        /// </summary>
        bool m_resetPositionOnStart = true;

        /// <summary>
        /// Set by InteractWithNode from a button press or a UI click, and consumed by the next
        /// Update after movement and auto-combat have run. Execution therefore always happens at
        /// one point in the frame.
        /// </summary>
        NodeOptionData m_queuedInteract = null;

        bool m_isMovingCamera = false;  // true while the player is controlling the camera
        bool m_ableToHearth = false;    // true while the player is scrolling the camera and is able to hearth who the camera is focused on        

        /// <summary>
        /// Event name ProcessEvent listens on; the container may carry a "canMove" bool that
        /// overrides canMove.
        /// </summary>
        public static string worldPlayerEventName = "WorldPlayer";
        
        /// <summary>
        /// Seconds of unscaled time the party UI stays up after the last ShowPartyUI(true) call
        /// before Update hides it.
        /// </summary>
        private const float TimeToShowPartyUI = 3;
        /// <summary>
        /// Fixed simulation step of MovePlayer, 1/60 s, so the position trail gains at most 60
        /// entries per second of movement regardless of frame rate.
        /// </summary>
        private const float updateIntervalSeconds = (1f / 60f);
        float m_partyUIShowTime = 0;

        WorldMap worldMap;

        /// <summary>
        /// One entry per displayed hero model. Index 0 is the leader: it follows heading, its
        /// position comes straight from the trail, and its triggers decide whether the party is
        /// frozen.
        /// </summary>
        List<VisualData> m_characterVisuals = new List<VisualData>();
        /// <summary>
        /// Leader positions recorded at fixed steps. Once it holds maxPositions entries it is
        /// reused as a ring, with currentPositionIndex pointing at the newest entry and followers
        /// reading older entries behind it.
        /// </summary>
        List<Vector3> m_positionHistory = new List<Vector3>();
        /// <summary>
        /// Static, so the localized placeholder is created once and shared by every instance.
        /// </summary>
        static LocString HiddenValueString { get; set; }    // what to show for locations/sublocations when the player has not visited them yet

        Rewired.Player playerInput { get; set; }

        public MapNode lastNode { get; private set; }
        public MapNode currNode { get; private set; }
        public MapNode targetNode { get; private set; }
        public Transform cachedTransform { get; private set; }

        /// <summary>
        /// Helper transform created in Awake. PlayerMoveUpdate sets it to the target node, measures
        /// the remaining distance against it, and snaps it back onto the player whenever no
        /// direction is held.
        /// </summary>
        Transform moveTargetTransform { get; set; }

        CharacterController charController { get; set; }
        FighterStats currFighterStats { get; set; }

        Animator interactAlertAnimator { get; set; }
        Vector3 moveDir { get; set; }
        /// <summary>
        /// The clamped direction toward the move target before smoothing; moveDir lerps toward it
        /// each frame.
        /// </summary>
        public Vector3 requestedMoveDir { get; private set; }
        /// <summary>
        /// Yaw in degrees computed as Atan2(-x, -z) of moveDir. For example, moveDir (0, 0, 1)
        /// gives 180 and (1, 0, 0) gives -90; the leader model is rotated to this value.
        /// </summary>
        public float heading { get; private set; }

        /// <summary>
        /// When false, both movement updates read zero from the move axes, so the player slows to a
        /// stop, while camera and option input are still read.
        /// </summary>
        public bool inputEnabled { get; set; }

        public MapRegionRecord currentRegion { get { return m_currentRegion; } }

        public bool isMovingCamera { get { return m_isMovingCamera; } }

        /// <summary>
        /// Current smoothed speed in world units per second; MovePlayer multiplies it with moveDir
        /// for each fixed step.
        /// </summary>
        float moveSpeed { get; set; }

        /// <summary>
        /// Per-axis dead zone for the distance to the move target. With the default of 5, a
        /// remaining distance of (3, 0, 12) moves only along Z, and once both axes are within 5 the
        /// player stops steering.
        /// </summary>
        [SerializeField] float m_moveEndDistanceTolerance = 5;
        float moveEndDistanceTolerance { get { return m_moveEndDistanceTolerance; } }

        [SerializeField] float m_maxMoveSpeed = 6;
        public float maxMoveSpeed { get { return m_maxMoveSpeed; } }  // world units per second

        [SerializeField] float m_visualScale = 1;
        public float visualScale { get { return m_visualScale; } }

        /// <summary>
        /// Set to 180 in Start: at 60 steps per second the trail holds three seconds of leader
        /// movement.
        /// </summary>
        int maxPositions { get; set; }
        int currentPositionIndex { get; set; }
        float visualUpdateTimeAccumulatorSeconds { get; set; }
        /// <summary>
        /// Party index of the hero the model list starts from; SetNextHero and SetPrevHero search
        /// outward from it.
        /// </summary>
        int visualIndex { get; set; }
        /// <summary>
        /// Smallest level in the party, computed in SetFighter; Update skips automatic combat when
        /// it exceeds a node's highest encounter level by 6 or more.
        /// </summary>
        int lowestLevelHero { get; set; }

        /// <summary>
        /// Written by ProcessEvent and recomputed by PlayerMoveUpdate each time a target node
        /// exists, where airship-only and locked targets set it false.
        /// </summary>
        bool canMove { get; set; }    // can the player move?

        /// <summary>
        /// True only while a direction is held and a usable target node exists. MovePlayer records
        /// trail entries only while it is set, so the leader stays put otherwise.
        /// </summary>
        bool isMoving { get; set; }   // is the player currently moving to a given target?
        bool isAirship { get; set; }    // does the player have an air ship?
        /// <summary>
        /// Holds the result of LaunchEncounter and is cleared by WorldCombatEnded; while set,
        /// automatic encounters, node options and ExecuteInteract are all blocked.
        /// </summary>
        bool inCombat { get; set; }    // is the player currently in combat?
        /// <summary>
        /// Set inside MovePlayer's step loop when a step is longer than a fifth of a full step. It
        /// stays set for the rest of that call's steps and is reset once the loop ends.
        /// </summary>
        bool justMoved { get; set; }    // did the player just start moving?

        /// <summary>
        /// True while walking toward a node, fighting, or in free-camera mode.
        /// </summary>
        public bool isBusy { get { return isMoving || inCombat || m_isMovingCamera; } }
        /// <summary>
        /// More than one option means Update listens to the numbered buttons rather than the single
        /// Interact action.
        /// </summary>
        public bool hasMultipleInteracts { get { return m_currentInteracts.Count > 1; } }

        /// <summary>
        /// Sets up per-instance state before any Start or event runs; the early-out guard is
        /// repeated in OnDestroy so an object that skipped setup also skips teardown.
        /// </summary>
        void Awake()
        {
            if (BattleChasersApplication.Instance.EarlyOutFromAwake(gameObject))
            {
                return;
            }

            RegisterSingletonInstance(this);

            if (HiddenValueString == null)
            {
                HiddenValueString = new LocString("Global/hiddenValue");
            }

            visualUpdateTimeAccumulatorSeconds = 0f;
            currentPositionIndex = 0;
            inputEnabled = true;
            canMove = true;
            isMoving = false;
            isAirship = false;
            justMoved = false;

            cachedTransform = transform;

            m_currentInteracts = new List<NodeOptionData>();
            m_nodeInteractsDirty = false;

            // The move target lives on its own GameObject under the player's parent, so moving it
            // never drags the player. It starts at the player's position, so the first distance
            // check in PlayerMoveUpdate reads zero.
            var moveTargetTransformGameObject = new GameObject("Path Target Transform (" + gameObject.name + ")");

            moveTargetTransformGameObject.transform.parent = cachedTransform.parent;

            // Unity complains if the cached transform here isn't instanced per player
            moveTargetTransform = moveTargetTransformGameObject.transform;
            moveTargetTransform.position = cachedTransform.position;
        }

        // cleanup delegates
        void OnDestroy()
        {
            // Same guard as Awake: an object that returned early there never registered the
            // singleton, so it must not deregister it.
            if (BattleChasersApplication.Instance.EarlyOutFromAwake(gameObject))
            {
                return;
            }

            // Removes each listener Start added; the names and handlers must match the
            // registrations exactly.
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("worldmapCombatComplete",
                WorldCombatEnded);

            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener(
                worldPlayerEventName,
                ProcessEvent);

            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("clearParty", OnCharacterVisualsCleared);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("partyChanged", OnCharacterVisualsReset);
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("gamePaused", onGamePause);

            // The options UI may already be gone during scene teardown. The listener itself is
            // added in Update when options are rebuilt.
            if (WorldNodeOptionsUI.Exists)
            {
                WorldNodeOptionsUI.Instance.onChoiceSelected.RemoveListener(NodeOptionClicked);
            }

            DeregisterSingletonInstance(this);
        }

        /// <summary>
        /// Binds the world map, input player, interact alert and event listeners. If currNode is
        /// already set, as Read does when loading a save, the player and move target are placed on
        /// it unless Read cleared m_resetPositionOnStart.
        /// </summary>
        void Start()
        {
            worldMap = WorldMap.current;

            // 180 entries at 30 entries per follower leave room for five trailing heroes; the
            // fifth reads 150 entries back.
            maxPositions = 180;

            if (currNode != null && m_resetPositionOnStart == true)
            {
                cachedTransform.position = currNode.cachedTransform.position;
                SetMoveTarget(currNode.cachedTransform.position);
            }

            playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);

            // The alert starts hidden; SetAlert activates it later and drives its InRange state.
            GameObject interactAlert = this.gameObject.FindChildByName("Dun_Interact_Alert", true);
            if (interactAlert != null)
            {
                interactAlertAnimator = interactAlert.GetComponent<Animator>();
                interactAlert.SetActive(false);
            }

            // UpdateVisualPositions places the models only while this component exists, though its
            // methods are never called here.
            charController = GetComponent<CharacterController>();

            // listen for delegates
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener(
                worldPlayerEventName,
                ProcessEvent);

            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("worldmapCombatComplete",
                WorldCombatEnded);

            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("clearParty", OnCharacterVisualsCleared);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("partyChanged", OnCharacterVisualsReset);
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener("gamePaused", onGamePause);

            // debug process to take the game in and out of the main menu.
            // can be used for measuring how long stuff takes to load, or checking for memory/load issues
            // a simple check for memory issues is to enable this and let it cycle - 
            // 1) start the test, see how much memory is used
            // 2) repeat the test a few times
            // 3) memory usage should remain roughly the same.  
            // if memory usage steadily increases, that means we have a memory leak, and possibly a big one.
            if (Singleton<GlobalVars>.Instance.debugRunMemoryTest)
            {
                StartCoroutine(_runDebugMemoryTest());
            }
        }

        /// <summary>
        /// Polls each frame until loading screen and fade are gone and combat resources have
        /// loaded, then waits three more seconds before returning to the main menu. The log shows
        /// the loop counter before it is incremented.
        /// </summary>
        IEnumerator _runDebugMemoryTest()
        {
            while ((LoadingScreen.Exists && LoadingScreen.Instance.IsShown()) ||
                    (ScreenFade.Exists && ScreenFade.Instance.alpha > 0))
            {
                yield return null;
            }

            while (FighterCombatResourceManager.Instance.isLoading)
            {
                yield return null;
            }

            yield return new WaitForSeconds(3);
            Debug.LogFormat("DEBUG LOAD LOOP: Returning to main menu at {0} seconds, completed loop {1}", Time.unscaledTime, BattleChasersApplication.Instance.debugLoadLoopCycleNum++);
            BattleChasersApplication.Instance.ReturnToMainMenu(true, false);
        }

        void OnEnable()
        {
            // Adds the player to the shared outline set only while enabled; OnDisable removes it
            // again.
            AirshipRenderMaterialsManager.OutlinedObjects.Add(gameObject);
        }

        void OnDisable()
        {
            AirshipRenderMaterialsManager.OutlinedObjects.Remove(gameObject);
        }

        void OnCharacterVisualsCleared(GenericContainer data)
        {
            // Destroys the hero models without choosing a new fighter; Update rebuilds them on the
            // next frame because the model list is then empty.
            ClearVisuals();
        }

        /// <summary>
        /// Rebuilds the models after a party change. Clearing currFighterStats first defeats
        /// SetFighter's same-fighter early return, so the models are rebuilt even when the leader
        /// is unchanged; a leader who left the party falls back to SetFirstAvailableFighter.
        /// </summary>
        void OnCharacterVisualsReset(GenericContainer data)
        {
            var prevFighter = currFighterStats;
            
            currFighterStats = null;

            if (prevFighter != null && prevFighter.isInParty)
            {
                SetFighter(prevFighter);
            }
            else
            {
                SetFirstAvailableFighter();
            }
        }

        /// <summary>
        /// On pause, the models face heading and their animators are set to zero speed so none keep
        /// walking in place.
        /// </summary>
        void onGamePause(GenericContainer data)
        {
            if (m_characterVisuals.Count > 0)
            {
                foreach (VisualData cv in m_characterVisuals)
                {
                    cv.visual.transform.localRotation = Quaternion.Euler(0, heading, 0);

                    if (cv.visualAnimator)
                    {
                        cv.visualAnimator.SetFloat("MoveSpeed", 0);
                    }
                }
            }
        }

        /// <summary>
        /// Clears every node reference first so OnEnterNode records a null lastNode. Then the
        /// player, move target, trail and every model are snapped to the node with speed zeroed, so
        /// no leftover motion or trail interpolation carries over. It ends with one
        /// PlayerMoveUpdate so facing and animator speed settle at once.
        /// </summary>
        public void TeleportToNode(MapNode mapNode)
        {
            lastNode = null;
            currNode = null;
            targetNode = null;
            OnEnterNode(mapNode);

            if (cachedTransform != null)
            {
                Vector3 pos = currNode.cachedTransform.position;

                cachedTransform.position = pos;

                moveTargetTransform.position = pos;

                requestedMoveDir = Vector3.zero;
                moveDir = Vector3.zero;
                moveSpeed = 0.0f;

                // The trail restarts with one entry at index 0; followers use that entry, the same
                // point, until enough new entries are recorded.
                m_positionHistory.Clear();
                m_positionHistory.Add(pos);
                currentPositionIndex = 0;

                for (int i = 0; i < m_characterVisuals.Count; i++)
                {
                    m_characterVisuals[i].cachedTransform.position = pos;
                    m_characterVisuals[i].prevPos = pos;
                    m_characterVisuals[i].moveSpeed = 0.0f;
                }

                SetMoveTarget(pos);
            }

            PlayerMoveUpdate();
        }

        /// <summary>
        /// Linear search over all map nodes by straight-line distance. The 1000-unit start value
        /// means nodes that far or farther are ignored: nodes 40, 25 and 1200 away give the 25 one,
        /// and only a 1200-away node gives null.
        /// </summary>
        public MapNode GetClosestNodeToPoint(Vector3 pos)
        {
            var closestNode = default(MapNode);
            var distance = 0.0f;
            var closestDistance = 1000.0f;
            foreach (var node in worldMap.mapNodes)
            {
                distance = Mathf.Abs((node.cachedTransform.position - pos).magnitude);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestNode = node;
                }
            }

            return closestNode;
        }

        /// <summary>
        /// With moveToClosestNode false only the position changes and all node references are
        /// cleared; the move target, trail and models are left where they were.
        /// </summary>
        public void TeleportToPosition(Vector3 pos, bool moveToClosestNode = true)
        {
            if (moveToClosestNode)
            {
                TeleportToNode(GetClosestNodeToPoint(pos));
            }
            else
            {
                lastNode = null;
                currNode = null;
                targetNode = null;
                cachedTransform.position = pos;
            }
        }

        /// <summary>
        /// Appends at most one option of the given type, or several for Event, and only while free
        /// slots remain. Each option takes the action id at its own list position, so the first
        /// added gets the first id. A type with nothing available on currNode adds nothing.
        /// </summary>
        void AddNodeInteractsOfType(WorldAltInteractType interactType)
        {
            if (m_currentInteracts.Count < NodeInteractCommands.Length)
            {
                NodeOptionData opt = null;

                switch (interactType)
                {
                    case WorldAltInteractType.BlinkStation:
                        {
                            if (currNode.isBlinkStationActive)
                            {
                                opt = new NodeOptionData()
                                {
                                    actionId = NodeInteractCommands[m_currentInteracts.Count],
                                    text = currNode.sublocationName,
                                    type = interactType,
                                };
                            }
                        }
                        break;
                    case WorldAltInteractType.Dungeon:
                        {
                            if (currNode.HasDungeon())
                            {
                                opt = new NodeOptionData()
                                {
                                    actionId = NodeInteractCommands[m_currentInteracts.Count],
                                    text = currNode.GetInteractTextForDungeon(),
                                    type = interactType,
                                };
                            }
                        }
                        break;
                    case WorldAltInteractType.SpawnedDungeon:
                        {
                            if (currNode.HasSpawnedDungeon())
                            {
                                opt = new NodeOptionData()
                                {
                                    actionId = NodeInteractCommands[m_currentInteracts.Count],
                                    text = currNode.GetInteractTextForSpawnedDungeon(),
                                    type = interactType,
                                };
                            }
                        }
                        break;
                    case WorldAltInteractType.FSM:
                        {
                            if (currNode.HasFSMInteract())
                            {
                                opt = new NodeOptionData()
                                {
                                    actionId = NodeInteractCommands[m_currentInteracts.Count],
                                    text = currNode.GetInteractTextForFSMInteract(),
                                    type = interactType,
                                };
                            }
                        }
                        break;
                    case WorldAltInteractType.Encounter:
                        {
                            if (currNode.HasEncounters())
                            {
                                opt = new NodeOptionData()
                                {
                                    actionId = NodeInteractCommands[m_currentInteracts.Count],
                                    text = currNode.GetInteractTextForEncounters(),
                                    type = interactType
                                };
                            }
                        }
                        break;
                    case WorldAltInteractType.Event:
                        {
                            // Stops at the end of the node's events or when all slots are full.
                            // data keeps the event's index, which ExecuteInteract casts back to
                            // int; with two free slots and three events, only events 0 and 1 are
                            // added.
                            for (int numEventInteracts = 0;
                                numEventInteracts < currNode.GetNumEvents() &&
                                m_currentInteracts.Count < NodeInteractCommands.Length;
                                numEventInteracts++)
                            {
                                m_currentInteracts.Add(new NodeOptionData()
                                {
                                    actionId = NodeInteractCommands[m_currentInteracts.Count],
                                    text = currNode.GetInteractTextForEvent(numEventInteracts),
                                    type = interactType,
                                    data = numEventInteracts
                                });
                            }
                        }
                        break;
                    case WorldAltInteractType.Loot:
                        {
                            if (currNode.HasLoot())
                            {
                                opt = new NodeOptionData()
                                {
                                    actionId = NodeInteractCommands[m_currentInteracts.Count],
                                    text = currNode.GetInteractTextForLoot(),
                                    type = interactType,
                                };
                            }
                        }
                        break;
                    case WorldAltInteractType.NPC:
                        {
                            if (currNode.hasNPC)
                            {
                                opt = new NodeOptionData()
                                {
                                    actionId = NodeInteractCommands[m_currentInteracts.Count],
                                    text = currNode.GetInteractTextForNPC(),
                                    type = interactType,
                                };
                            }
                        }
                        break;
                    case WorldAltInteractType.Other:
                        {
                            // this is handled elsewhere
                        }
                        break;
                }

                if (opt != null)
                {
                    m_currentInteracts.Add(opt);
                }
            }
        }

        /// <summary>
        /// Rebuilds the option list and the options UI from scratch. Options exist only while the
        /// player stands on currNode, and the UI is shown only when at least one option was added.
        /// </summary>
        void UpdateNodeInteracts()
        {
            m_currentInteracts.Clear();
            WorldNodeOptionsUI.Instance.Clear();

            // we only ever have nodeInteracts when we are standing on a node
            if (currNode != null && currNode.playerOnNode)
            {
                // Encounters take priority: if one is offered, no other type is added for this
                // node. Otherwise the types below are tried in order until three slots fill; a
                // node with loot, an NPC and two events gets Loot, NPC and event 0, and event 1
                // gets no slot.
                AddNodeInteractsOfType(WorldAltInteractType.Encounter);

                if (m_currentInteracts.Count == 0)
                {
                    AddNodeInteractsOfType(WorldAltInteractType.BlinkStation);
                    AddNodeInteractsOfType(WorldAltInteractType.Loot);
                    AddNodeInteractsOfType(WorldAltInteractType.Dungeon);
                    AddNodeInteractsOfType(WorldAltInteractType.NPC);
                    AddNodeInteractsOfType(WorldAltInteractType.SpawnedDungeon);
                    AddNodeInteractsOfType(WorldAltInteractType.FSM);
                    AddNodeInteractsOfType(WorldAltInteractType.Event);
                }

                // we only need 1 button if we're only interacting with 1 node option
                if (m_currentInteracts.Count == 1)
                {
                    // Only a lone option has its action id replaced; Update likewise handles a
                    // single option with the Interact action instead of the numbered buttons.
                    m_currentInteracts[0].actionId = 8;
                }

                foreach (NodeOptionData curOpt in m_currentInteracts)
                {
                    // Each option object is also passed as the UI entry's data; NodeOptionClicked
                    // casts it back when the entry is chosen.
                    WorldNodeOptionsUI.Instance.AddOption(curOpt.actionId, curOpt.text, curOpt);
                }
            }

            if (m_currentInteracts.Count > 0)
            {
                WorldNodeOptionsUI.Instance.Show();
            }
        }

        /// <summary>
        /// Resets the node's state machines so their interact text and availability restart, then
        /// marks the options dirty so the next Update rebuilds them.
        /// </summary>
        public void ResetNodeInteractOptions()
        {
            if (currNode != null)
            {
                currNode.ResetNodeFSMs();
            }

            SetNodeInteractsDirty();
        }

        public void SetNodeInteractsDirty()
        {
            m_nodeInteractsDirty = true;
        }

        /// <summary>
        /// UI callback that queues the chosen option instead of running it during the UI event;
        /// marking dirty makes Update rebuild the options once the queued option has run.
        /// </summary>
        void NodeOptionClicked(object type)
        {
            InteractWithNode((NodeOptionData)type);
            SetNodeInteractsDirty();
        }

        void InteractWithNode(NodeOptionData data)
        {
            m_queuedInteract = data;
        }

        /// <summary>
        /// Rechecks that the player is still on the node and not fighting, because state can change
        /// between queueing and execution. Encounter and Loot mark the options dirty because they
        /// change what the node offers.
        /// </summary>
        void ExecuteInteract(NodeOptionData data)
        {
            if (currNode != null && currNode.playerOnNode && !inCombat)
            {
                switch (data.type)
                {
                    case WorldAltInteractType.Dungeon:
                        {
                            currNode.EnterDungeon();
                        }
                        break;

                    case WorldAltInteractType.BlinkStation:
                        {
                            OpenBlinkStationMenu();
                        }
                        break;

                    case WorldAltInteractType.NPC:
                        {
                            currNode.InteractWithNPC();
                        }
                        break;

                    case WorldAltInteractType.Encounter:
                        {
                            // inCombat takes LaunchEncounter's result, so a launch that returns
                            // false leaves the player free to move.
                            inCombat = currNode.LaunchEncounter();
                            SetNodeInteractsDirty();
                        }
                        break;

                    case WorldAltInteractType.Loot:
                        {
                            currNode.TakeAllLoot();
                            SetNodeInteractsDirty();
                        }
                        break;

                    case WorldAltInteractType.Event:
                        {
                            currNode.InteractWithEvent((int)data.data);
                        }
                        break;

                    case WorldAltInteractType.SpawnedDungeon:
                        {
                            currNode.EnterSpawnedDungeon();
                        }
                        break;

                    case WorldAltInteractType.FSM:
                        {
                            currNode.InteractWithFSM();
                        }
                        break;

                    case WorldAltInteractType.Other:
                        {
                            // not handled here
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the minimap with true; Update's minimap toggle passes a debug setting instead.
        /// </summary>
        public void OpenBlinkStationMenu()
        {
            WorldMapMiniMap.Instance.Show(true);
        }

        /// <summary>
        /// Blinks only to a different node; choosing the node the player is on does nothing except
        /// leaving camera mode, which happens in every case.
        /// </summary>
        public void BlinkToNode(MapNode node)
        {
            if (node != null && !node.playerOnNode)
            {
                StartCoroutine(_blinkToNode(node));
            }

            ResetMovingCamera();
        }

        /// <summary>
        /// Hides every model while the teleport snaps them into place, spawns the arrival effect
        /// and sound, then shows the models again after half a second of scaled time.
        /// </summary>
        IEnumerator _blinkToNode(MapNode node)
        {
            foreach (VisualData visData in m_characterVisuals)
            {
                visData.visual.SetActive(false);
            }

            TeleportToNode(node);

            if (m_arriveEffectPrefab != null)
            {
                GameObject newObject = Instantiate(m_arriveEffectPrefab, cachedTransform.position, Quaternion.Euler(0, 90, 10), node.transform);
                newObject.transform.localScale = new Vector3(visualScale, visualScale, visualScale);
            }

            AkSoundEngine.PostEvent("waypoint_arrive", node.gameObject);
            yield return new WaitForSeconds(0.5f);

            foreach (VisualData visData in m_characterVisuals)
            {
                visData.visual.SetActive(true);
            }
        }

        /// <summary>
        /// Shifts currNode into lastNode and marks the options dirty. The node's GameObject is
        /// activated, the region name is re-sent only when the region id changes, and the
        /// sublocation name only when the node asks for it on enter. A null node clears the shown
        /// names so the next dispatch always fires.
        /// </summary>
        public void OnEnterNode(MapNode node)
        {
            lastNode = currNode;
            currNode = node;

            SetNodeInteractsDirty();

            if (currNode != null)
            {
                currNode.gameObject.SetActive(true);

                // region names only change on player enter
                if (m_currentRegion == null || currNode.m_mapRegionID != m_currentRegion.id)
                {
                    m_currentRegion = currNode.regionRecord;
                    GameState.Instance.lastLocationId = m_currentRegion.id;
                    DispatchRegionChanged(m_currentRegion);
                }

                // subloc names only update on player enter if the node has that flag set
                if (currNode.showSublocOnPlayerEnter)
                {
                    if (currNode.sublocationName != null)
                    {
                        DispatchSublocation(currNode.sublocationName);
                    }
                }
            }
            else
            {
                m_currentShownRegion = null;
                m_currentShownSublocName = null;
            }
        }

        /// <summary>
        /// Sends the region's real name with no visited check, unlike the camera version, and
        /// records it as the shown region so camera browsing starts from it.
        /// </summary>
        void DispatchRegionChanged(MapRegionRecord region)
        {
            m_currentShownRegion = region;
            var newLocEvent = new GenericContainer();
            newLocEvent.Set<string>("regionId", region.id);
            newLocEvent.Set<string>("location", region.name.ToString());
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("WorldMapLocationChange", newLocEvent);
        }

        /// <summary>
        /// Sends a name only when the region differs from the one last shown. An unvisited region
        /// shows the hidden placeholder, and a null region sends nothing but is still recorded.
        /// </summary>
        void DispatchCameraRegionChanged(MapRegionRecord region)
        {
            if (region != m_currentShownRegion)
            {
                if (region != null)
                {
                    // we need to dispatch the event even if the text hasn't changed since the goal is to animate the text to the same text
                    var regionText = (worldMap.IsRegionVisited(region) ? region.name.ToString() : HiddenValueString);

                    var newLocEvent = new GenericContainer();
                    newLocEvent.Set<string>("regionId", region.id);
                    newLocEvent.Set<string>("location", regionText);
                    Singleton<SimpleEventSystem>.Instance.NotifyEvent("WorldMapCameraLocationChange", newLocEvent);
                }
                m_currentShownRegion = region;
            }
        }

        /// <summary>
        /// Records the real name even when hidden is true, so later change checks compare real
        /// names while the UI shows the placeholder.
        /// </summary>
        void DispatchSublocation(string sublocname, bool hidden = false)
        {
            m_currentShownSublocName = sublocname;
            var newSublocEvent = new GenericContainer();
            newSublocEvent.Set<string>("name", hidden ? HiddenValueString : m_currentShownSublocName);
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("WorldmapShowSublocName", newSublocEvent);
        }

        /// <summary>
        /// Town means the region the player last entered is the one IsRegionTown accepts; with no
        /// region entered yet it is false.
        /// </summary>
        public bool IsInTown()
        {
            bool isInTown = false;
            if (m_currentRegion != null)
            {
                isInTown = IsRegionTown(m_currentRegion.id);
            }
            return isInTown;
        }
        
        public bool CanHearthRightNow()
        {
            // Hearthing needs both conditions: the player is outside the town region and that
            // objective's state is Complete.
            return (!IsInTown()) && (GameState.Instance.GetObjectiveState("objective01") == ObjectiveRecord.State.Complete);
        }
        

        /// <summary>
        /// Only the single region id compared here counts as a town.
        /// </summary>
        public bool IsRegionTown(string regionId)
        {
            return regionId == "region-02";
        }

        /// <summary>
        /// Teleports to the world map's home point and leaves camera mode. With no home point
        /// nothing happens and the camera stays where it is.
        /// </summary>
        public void HearthToTown()
        {
            var townLoc = worldMap.GetHomePoint();
            if (townLoc != null)
            {
                BehaviourSingleton<WorldMapPlayer>.Instance.TeleportToNode(townLoc);
                ResetMovingCamera();
            }
        }

        /// <summary>
        /// Runs each frame from Update while the camera is being moved. The first matching branch
        /// wins, so a hearth press is checked before any exit input. Any listed press, any
        /// move-axis input, or the Dungeon input scheme being off ends camera mode.
        /// </summary>
        public void UpdateMovingCameraControls()
        {
            if (Singleton<Slomo>.Instance.paused)
            {
                // Don't change controls when game is paused
                return;
            }

            AirshipUIManager.Instance.SuppressBackToPause();

            // update the hearth prompt based on the current camera position
            if (WorldMapUI.Exists)
            {
                WorldMapUI.Instance.ShowResetCameraPrompt(true);
            }

            if (m_ableToHearth && playerInput.GetButtonDown(RewiredConsts.Action.Hearth))
            {
                HearthToTown();
            }
            else if ((!InputSchemeManager.Instance.AreSchemesOn(InputSchemeType.Dungeon)) ||
                playerInput.GetButtonDown(RewiredConsts.Action.Back) ||
                playerInput.GetButtonDown(RewiredConsts.Action.Select) ||
                playerInput.GetAxis(RewiredConsts.Action.Move_Horizontal) != 0 ||
                playerInput.GetAxis(RewiredConsts.Action.Move_Vertical) != 0)
            {
                // any of a number of actions should return the player back to where they were
                ResetMovingCamera();
            }
        }

        /// <summary>
        /// Only turns the camera toward the node; the player's position and node are unchanged.
        /// </summary>
        public void LookAtNode(MapNode node)
        {
            WorldMap.current.camera.LookAt(node.transform.position);
        }

        /// <summary>
        /// Leaves free-camera mode: it clears the shown names so they can be re-sent, hides both
        /// prompts, returns the camera to the player, then shows the player's own region again.
        /// </summary>
        public void ResetMovingCamera()
        {
            m_ableToHearth = false;
            m_currentShownRegion = null;
            m_currentShownSublocName = null;
            m_isMovingCamera = false;
            if (WorldMapUI.Exists)
            {
                WorldMapUI.Instance.ShowResetCameraPrompt(false);
                WorldMapUI.Instance.ShowHearthPrompt(false);
            }
            WorldMap.current.camera.ResetCamera(false);

            // make sure the region name updates back to what the player was/is on
            DispatchRegionChanged(m_currentRegion);
        }

        /// <summary>
        /// The mouse counts only while its cursor is visible and the Dungeon scheme is on;
        /// otherwise mousePos stays zero and the result is false.
        /// </summary>
        bool IsMouseAvailable(out Vector2 mousePos)
        {
            mousePos = Vector2.zero;
            if (AirshipUIManager.Instance.IsMouseCursorVisible() && InputSchemeManager.Instance.AreSchemesOn(InputSchemeType.Dungeon))
            {
                mousePos = GameKey.GetCursorScreenPos(playerInput);
                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Yaw-only rotation built from heading; pitch and roll are always zero.
        /// </summary>
        public Quaternion forwardRotation { get { return Quaternion.Euler(0f, heading, 0f); } }

        /// <summary>
        /// Forward direction of the first model's transform, which is the leader's; zero when no
        /// models exist.
        /// </summary>
        public Vector3 headingForward
        {
            get
            {
                foreach (VisualData visualData in m_characterVisuals)
                {
                    return visualData.visual.transform.forward;
                }
                return Vector3.zero;
            }
        }
        /// <summary>
        /// Applies only the yaw of facingAngle to every model; heading ends as the last model's
        /// resulting yaw in Unity's 0 to 360 range.
        /// </summary>
        public void SetFacing(Quaternion facingAngle)
        {
            if (m_characterVisuals.Count > 0)
            {
                foreach (VisualData cv in m_characterVisuals)
                {
                    cv.visual.transform.localRotation = Quaternion.Euler(0, facingAngle.eulerAngles.y, 0);
                    heading = cv.visual.transform.localRotation.eulerAngles.y;
                }
            }
         }
        
        /// <summary>
        /// Per-frame order: hero updates, model rebuild, camera and minimap input, movement,
        /// automatic encounter, then either the queued option or option input, debug keys, and the
        /// party UI timeout. Later steps read state set by earlier ones in the same frame.
        /// </summary>
        void Update()
        {
            if ((worldMap == null) || (!worldMap.gameObject.activeInHierarchy))
            {
                Debug.Log("WorldMapPlayer.Update(): worldmap null or not active");
                return;
            }

            // Party heroes get their world map update every frame, even while paused or moving the
            // camera.
            var heroes = GameState.Instance.GetPartyHeroes();
            foreach (var hero in heroes)
            {
                hero.WorldMapUpdate();
            }

            // Rebuilds the models whenever none exist, both on the first frames and after the
            // party was cleared.
            if (m_characterVisuals.Count <= 0)
            {
                SetFirstAvailableFighter();
            }

            if (playerInput != null && !Singleton<Slomo>.Instance.paused)
            {
                // check for free camera movement; allowed to do so even if player is frozen / in combat / etc.
                var cameraPanningX = GlobalVars.Instance.worldMapCameraPanEnabled ? playerInput.GetAxis(RewiredConsts.Action.Camera_Vertical) : 0;
                var cameraPanningZ = GlobalVars.Instance.worldMapCameraPanEnabled ? playerInput.GetAxis(RewiredConsts.Action.Camera_Horizontal) : 0;
                // The pair is built as (horizontal, vertical) from the two camera axes and passed
                // in that order to the camera.
                var cameraPanningInput = new Vector2(cameraPanningZ, cameraPanningX);
                // Once camera mode is on, the camera keeps being called even without input, so
                // ApplyCameraInput's result decides when the mode ends.
                if (isMovingCamera || cameraPanningInput.magnitude != 0)
                {
                    m_isMovingCamera = WorldMap.current.camera.ApplyCameraInput(new Vector2(cameraPanningZ, cameraPanningX));
                }

                var cameraPanningMousePos = Vector2.zero;
                // When the mouse is usable and panning is enabled, the mouse result replaces the
                // stick result for this frame.
                if (GlobalVars.Instance.worldMapCameraPanEnabled && IsMouseAvailable(out cameraPanningMousePos))
                {
                    m_isMovingCamera = WorldMap.current.camera.ApplyCameraMouseInput(cameraPanningMousePos);
                }

                // While the camera moves, the region and sublocation under it are shown instead of
                // the player's, each sent only when it changes.
                if (m_isMovingCamera == true)
                {
                    if (worldMap.visibleRegion != null)
                    {
                        if (worldMap.visibleRegion != m_currentShownRegion)
                        {
                            DispatchCameraRegionChanged(worldMap.visibleRegion);
                        }
                    }

                    if (worldMap.centerCameraNode != null)
                    {
                        if (worldMap.centerCameraNode.showSublocOnCamera)
                        {
                            if (worldMap.centerCameraNode.sublocationName != m_currentShownSublocName)
                            {
                                DispatchSublocation(worldMap.centerCameraNode.sublocationName, !worldMap.centerCameraNode.isVisited);
                            }
                        }
                    }

                    UpdateMovingCameraControls();
                }

                // Toggle_Minimap only opens the minimap; a second press while it is shown does
                // nothing here.
                if (playerInput.GetButtonDown(RewiredConsts.Action.Toggle_Minimap) && !WorldMapMiniMap.Instance.IsShown())
                {
                    WorldMapMiniMap.Instance.Show(GlobalVars.Instance.debugWorldMapAlwaysTeleport);
                }
            }


            // process node-specific player input
            if (GlobalVars.Instance.worldMapFreeWalk)
            {
                FreeWalkPlayerMoveUpdate();
            }
            else
            {
                PlayerMoveUpdate();
            }
            // Order matters: the move update sets moveDir, moveSpeed and isMoving, MovePlayer
            // turns them into trail entries, and UpdateVisualPositions places the models from that
            // trail in the same frame.
            MovePlayer();
            UpdateVisualPositions();

            if (!Singleton<Slomo>.Instance.paused)
            {
                if (currNode != null && !inCombat)
                {
                    // Combat starts automatically unless it is optional or the party outlevels the
                    // node. With lowest hero 12 and encounter levels 4 and 7 the gap is 5 and
                    // combat launches; with lowest hero 13 the gap is 6 and it is skipped.
                    var ignoreStartCombat = GlobalVars.Instance.combatOptional;
                    if (currNode.HasEncounters())
                    {
                        var maxNodeLevel = 0;
                        foreach (var encounter in currNode.encounters)
                        {
                            if (encounter.encounterLevel > maxNodeLevel)
                            {
                                maxNodeLevel = encounter.encounterLevel;
                            }
                        }

                        // also don't fight the node if the player is too strong
                        ignoreStartCombat |= ((lowestLevelHero - maxNodeLevel) >= 6);
                    }

                    if (!ignoreStartCombat)
                    {
                        // Retried every frame while on such a node and not in combat;
                        // LaunchEncounter's result decides whether combat actually began.
                        inCombat = currNode.LaunchEncounter();
                    }
                }
            }

            // A queued option runs instead of option handling this frame, so rebuilding the
            // options after a click happens on a later frame.
            if (m_queuedInteract != null)
            {
                ExecuteInteract(m_queuedInteract);
                m_queuedInteract = null;
            }
            else if (WorldNodeOptionsUI.Exists)
            {
                if (!inCombat) // only handle interacts if we weren't entering combat here
                {
                    if (m_nodeInteractsDirty)
                    {
                        // Runs once per rebuild, right before the options UI is refilled, so UI
                        // choices reach NodeOptionClicked.
                        WorldNodeOptionsUI.Instance.onChoiceSelected.AddListener(NodeOptionClicked);
                        UpdateNodeInteracts();
                        m_nodeInteractsDirty = false;
                    }

                    if (!WorldNodeOptionsUI.Instance.IsSuppressed())
                    {
                        // Button input counts only while standing still on the node the options
                        // were built for.
                        if (currNode != null && currNode.playerOnNode && !isMoving)
                        {
                            // One option listens to the Interact action; two or three listen to
                            // the numbered buttons, checked in order, so only the first pressed
                            // button is queued.
                            if (m_currentInteracts.Count == 1 && playerInput.GetButtonDown(RewiredConsts.Action.Interact))
                            {
                                InteractWithNode(m_currentInteracts[0]);
                            }
                            else if (m_currentInteracts.Count > 1 && playerInput.GetButtonDown(NodeInteractCommands[0]))
                            {
                                InteractWithNode(m_currentInteracts[0]);
                            }
                            else if (m_currentInteracts.Count > 1 && playerInput.GetButtonDown(NodeInteractCommands[1]))
                            {
                                InteractWithNode(m_currentInteracts[1]);
                            }
                            else if (m_currentInteracts.Count > 2 && playerInput.GetButtonDown(NodeInteractCommands[2]))
                            {
                                InteractWithNode(m_currentInteracts[2]);
                            }
                        }
                    }
                }
            }

            // handle debug commands
            if (GameKey.GetDebugButtonDown(playerInput, 92))
            {
                // Debug key that flips camera panning for the whole game and confirms the new
                // state with a short notice.
                GlobalVars.Instance.worldMapCameraPanEnabled = !GlobalVars.Instance.worldMapCameraPanEnabled;
                if (GlobalVars.Instance.worldMapCameraPanEnabled)
                {
                    Notification.Instance.Set("Camera Pan Enabled", 2.5f);
                }
                else
                {
                    Notification.Instance.Set("Camera Pan Disabled", 2.5f);
                }
            }

            if (GameKey.GetDebugButtonDown(playerInput, 27))
            {
                // Casts from the cursor against every layer except Blocking, then teleports to the
                // node nearest the hit point, searching up to 1000 units.
                var mask = ~(1 << LayerMask.NameToLayer("Blocking"));
                var cursorPosition = GameKey.GetCursorScreenPos(playerInput);
                var ray = Camera.main.ScreenPointToRay(cursorPosition);
                var hitInfo = new RaycastHit();
                if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, mask))
                {
                    TeleportToPosition(hitInfo.point);
                }
            }

            if (GameKey.GetDebugButtonDown(playerInput, 28))
            {
                var mask = ~(1 << LayerMask.NameToLayer("Blocking"));
                var cursorPosition = GameKey.GetCursorScreenPos(playerInput);
                var ray = Camera.main.ScreenPointToRay(cursorPosition);
                var hitInfo = new RaycastHit();
                if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, mask))
                {
                    // Debug key that clears encounters on the node nearest the clicked point;
                    // nothing happens when no node is within 1000 units or the node has none.
                    var node = GetClosestNodeToPoint(hitInfo.point);
                    if (node && node.HasEncounters())
                    {
                        node.KillEncounters();
                    }
                }
            }

            // hide the party UI if it is visible but we haven't been near a node recently
            if (m_partyUIShowTime + TimeToShowPartyUI < Time.unscaledTime)
            {
                // The timestamp is refreshed only by ShowPartyUI(true). Shown at unscaled time 10,
                // the UI is hidden on the first frame after 13, and ShowPartyUI(false) is called
                // every frame after that.
                ShowPartyUI(false);
            }
        }

        /// <summary>
        /// Advances the leader's trail in fixed 1/60 s steps from moveDir and moveSpeed. A frame
        /// with no elapsed time or with the Dungeon scheme off is skipped entirely and the
        /// accumulator does not advance.
        /// </summary>
        void MovePlayer()
        {
            // don't update when we've just enabled the object due to time-related glitches
            if (Time.deltaTime <= Mathf.Epsilon || (InputSchemeManager.Instance.activeSchemes & InputSchemeType.Dungeon) == 0)
            {
                return;
            }

            visualUpdateTimeAccumulatorSeconds += Time.deltaTime;

            // A 0.04 s frame runs two steps and leaves about 0.0067 s in the accumulator;
            // UpdateVisualPositions uses that remainder for sub-step placement.
            while (visualUpdateTimeAccumulatorSeconds >= updateIntervalSeconds)
            {
                visualUpdateTimeAccumulatorSeconds -= updateIntervalSeconds;

                // calculate current player position
                Vector3 deltaPos = moveDir * moveSpeed * updateIntervalSeconds;

                // check this after movement
                float minDist = moveSpeed * updateIntervalSeconds * 0.2f;
                // Squared threshold compared with the squared step. At speed 6 a full step is 0.1
                // units, so the threshold is 0.02 and squared 0.0004, against a squared step of
                // 0.01 when moveDir has length 1.
                minDist *= minDist;

                // calculate new target position
                Vector3 oldPos = m_positionHistory[currentPositionIndex];
                // Each step builds on the newest trail entry rather than the transform, so the
                // trail, not the transform, is the leader's true position.
                Vector3 newPos = oldPos + deltaPos;
            
                if (deltaPos.sqrMagnitude > minDist)
                {
                    justMoved = true;
                }

                // Entries are recorded only while moving toward a target; otherwise newPos is
                // discarded and the trail stays still.
                if (justMoved && isMoving)
                {
                    currentPositionIndex++;
                    if (m_positionHistory.Count < maxPositions)
                    {
                        m_positionHistory.Add(newPos);
                    }
                    else
                    {
                        // At the 180-entry cap the index wraps to 0 and overwrites the oldest
                        // entry, keeping the newest at currentPositionIndex.
                        if (currentPositionIndex >= m_positionHistory.Count)
                        {
                            currentPositionIndex = 0;
                        }

                        m_positionHistory[currentPositionIndex] = newPos;
                    }
                }
            }

            justMoved = false;
        }

        /// <summary>
        /// Places the leader and followers from the trail each frame, adding the fraction of a step
        /// left in the accumulator. Skipped under the same conditions as MovePlayer, and while no
        /// CharacterController is present.
        /// </summary>
        void UpdateVisualPositions()
        {
            if ((Time.deltaTime <= Mathf.Epsilon) || ((InputSchemeManager.Instance.activeSchemes & InputSchemeType.Dungeon) == 0))
            {
                return;
            }

            if (charController != null)
            {
                // Sub-step motion: with moveDir (1, 0, 0), speed 6 and 0.005 s left over, this
                // adds 0.03 units along X.
                Vector3 partialInterpVelocity = moveDir * moveSpeed * visualUpdateTimeAccumulatorSeconds;

                Vector3 interpPos = m_positionHistory[currentPositionIndex];

                Vector3 interpVelocity = interpPos - cachedTransform.position;
                interpVelocity += partialInterpVelocity;

                // Subtracting the current position and adding it back makes this an absolute
                // placement: the player ends at the newest trail entry plus the sub-step motion.
                cachedTransform.position += interpVelocity;

                // 30 entries at 60 steps per second put each follower about half a second of
                // leader movement behind the one ahead.
                int entriesBetweenFighters = 30;

                for (int i = 1; i < m_characterVisuals.Count; i++)
                {
                    int idx = entriesBetweenFighters * i;

                    if (m_positionHistory.Count > idx)
                    {
                        // Walks back around the ring: with the newest entry at 10, 180 entries and
                        // the second follower (60 back), -50 becomes 130 and the next entry is
                        // 131.
                        int prevIndex = currentPositionIndex - idx;
                        while (prevIndex < 0)
                        {
                            prevIndex += m_positionHistory.Count;
                        }

                        int nextIndex = Mathf.Min(prevIndex + 1, m_positionHistory.Count - 1);

                        Vector3 partialInterpPrevPositionVelocity = (m_positionHistory[nextIndex] - m_characterVisuals[i].prevPos) * visualUpdateTimeAccumulatorSeconds;
                        // The leader's sub-step motion is added only when the follower's own
                        // correction is large enough, above 0.1 squared.
                        if (partialInterpPrevPositionVelocity.sqrMagnitude > 0.1f)
                        {
                            partialInterpPrevPositionVelocity += partialInterpVelocity;
                        }

                        m_characterVisuals[i].cachedTransform.position = m_positionHistory[prevIndex]
                                                                         + partialInterpPrevPositionVelocity;
                    }
                    else
                    {
                        // Until the trail is longer than this follower's offset, the follower
                        // waits at the oldest recorded point.
                        m_characterVisuals[i].cachedTransform.position = m_positionHistory[0];
                    }
                }
            }
        }

        /// <summary>
        /// Moves only the helper target; PlayerMoveUpdate steers toward it and may overwrite it
        /// when a target node is set or no direction is held.
        /// </summary>
        public void SetMoveTarget(Vector3 targetPos)
        {
            moveTargetTransform.position = targetPos;
        }

        /// <summary>
        /// Needs the alert animator found in Start; it activates the alert object before setting
        /// InRange, so the animator runs.
        /// </summary>
        public void SetAlert(bool isAlert)
        {
            interactAlertAnimator.gameObject.SetActive(true);

            interactAlertAnimator.SetBool("InRange", isAlert);
        }

        /// <summary>
        /// Shows the party UI near nodes with encounters, except in camera mode; each call restarts
        /// the three-second timeout.
        /// </summary>
        public void OnWithinNodeWarningRadius(MapNode node)
        {
            if (!m_isMovingCamera && node.HasEncounters())
            {
                ShowPartyUI(true);
            }
        }

        /// <summary>
        /// False when no party UI exists, so callers need not check for it.
        /// </summary>
        bool PartyUIShown()
        {
            if (WorldMapPartyUI.Exists)
            {
                return WorldMapPartyUI.Instance.IsShown();
            }

            return false;
        }

        /// <summary>
        /// Only showing refreshes the timestamp; hiding leaves it, so Update keeps the UI hidden
        /// until the next show.
        /// </summary>
        void ShowPartyUI(bool show)
        {
            if (WorldMapPartyUI.Exists)
            {
                if (show)
                {
                    m_partyUIShowTime = Time.unscaledTime;
                }

                WorldMapPartyUI.Instance.Show(show);
            }
        }

        /// <summary>
        /// Finds the fighter's party index and rebuilds from it. A fighter not in the party is
        /// ignored and the current models stay.
        /// </summary>
        public void SetFighter(FighterStats fighter)
        {
            int index = 0;
            var partyHeroes = GameState.Instance.GetPartyHeroes();
            for (; index < partyHeroes.Count; index++)
            {
                if (partyHeroes[index] == fighter)
                {
                    SetFighter(fighter, index);
                    break;
                }
            }
        }

        /// <summary>
        /// Searches forward from the current index for a living hero and tells the party UI about
        /// it before rebuilding. There is no wrap-around, so at the last living hero nothing
        /// changes.
        /// </summary>
        public virtual void SetNextHero()
        {
            var heroes = GameState.Instance.GetPartyHeroes();
            for (int i = visualIndex + 1; i < heroes.Count; ++i)
            {
                if (heroes[i].IsAlive())
                {
                    visualIndex = i;

                    if (WorldMapPartyUI.Exists)
                    {
                        WorldMapPartyUI.Instance.SetSelectedFighter(heroes[i], false);
                    }

                    SetFighter(heroes[i], i);
                    break;
                }
            }
        }

        /// <summary>
        /// Mirror of SetNextHero searching backward from the current index; SetFighter then records
        /// the new index.
        /// </summary>
        public virtual void SetPrevHero()
        {
            var heroes = GameState.Instance.GetPartyHeroes();
            for (int i = visualIndex - 1; i >= 0; --i)
            {
                if (heroes[i].IsAlive())
                {
                    if (WorldMapPartyUI.Exists)
                    {
                        WorldMapPartyUI.Instance.SetSelectedFighter(heroes[i], false);
                    }

                    SetFighter(heroes[i], i);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes each model's equipment listener before destroying it, so equipment changes no
        /// longer reach models that are gone.
        /// </summary>
        void ClearVisuals()
        {
            // destroy existing heroes
            if (m_characterVisuals.Count > 0)
            {
                foreach (VisualData cv in m_characterVisuals)
                {
                    cv.fighterStats.onEquipmentChanged.RemoveListener(OnFightersEquipmentChanged);
                    Destroy(cv.visual);
                }
                m_characterVisuals.Clear();
            }
        }

        /// <summary>
        /// Rebuilds every hero model from the party starting at index. A fighter whose prefab is
        /// not loaded, or the current fighter, is skipped before anything changes. The shared
        /// current fighter is set first, then the lowest party level, models, scales, shadows and
        /// animators, and finally the trail restarts at the player's position.
        /// </summary>
        void SetFighter(FighterStats fighter, int index)
        {
            if (!fighter.record.dungeonPrefab.isLoaded)
            {
                //this fighter doesn't have a loaded prefab -- don't switch to them
                return;
            }

            if (fighter == currFighterStats)
            { 
                return;
            }

            // GameState keeps the choice too, so SetFirstAvailableFighter can prefer it later.
            GameState.Instance.currFighterStats = fighter;
            currFighterStats = fighter;

            if (currFighterStats == null)
            {
                return;
            }

            var heroes = GameState.Instance.GetPartyHeroes();

            // Starts at 99, so an empty party leaves 99, and any hero below that lowers it.
            lowestLevelHero = 99;
            foreach (FighterStats f in heroes)
            {
                if (f.level < lowestLevelHero)
                {
                    lowestLevelHero = f.level;
                }
            }

            ClearVisuals();

            visualIndex = index;

            GameObject heroesObject = this.gameObject.FindChildByName("visual", true);

            int numVisuals;
            if (GlobalVars.Instance.worldMapShowParty)
            {
                numVisuals = heroes.Count;
            }
            else
            {
                numVisuals = 1;
            }
            // Models start at the chosen hero and wrap: with three heroes, index 1 and the whole
            // party shown, the order is 1, 2, 0, so the chosen hero leads. With the party hidden,
            // only hero 1 is created.
            for (int i = 0; i < numVisuals; i++)
            {
                if (index >= heroes.Count)
                {
                    index = 0; // wrap around
                }

                var heroStats = heroes[index];
                VisualData cv = new VisualData();
                cv.fighterStats = heroStats;
                cv.fighterStats.onEquipmentChanged.AddListener(OnFightersEquipmentChanged);
                cv.visual = GameObject.Instantiate((GameObject)heroStats.record.dungeonPrefab, heroesObject.transform, false) as GameObject;
                cv.cachedTransform = cv.visual.transform;

                float baseScale = cv.cachedTransform.localScale.x;

                // scale up particle effects
                float partScale = baseScale * visualScale;
                // Renderers without a particle system move to the player's layer. Particle systems
                // instead get partScale added to their constant start sizes, so 0.2 to 0.4 with
                // partScale 1.5 becomes 1.7 to 1.9.
                var renderers = cv.visual.GetComponentsInChildren<Renderer>(true);
                for (int r = 0; r < renderers.Length; r++)
                {
                    var particleSystem = renderers[r].GetComponent<ParticleSystem>();
                    if (particleSystem == null)
                    {
                        renderers[r].gameObject.layer = this.gameObject.layer;
                    }
                    else
                    {
                        var main = particleSystem.main;
                        main.startSize = new ParticleSystem.MinMaxCurve(main.startSize.constantMin + partScale,
                            main.startSize.constantMax + partScale);
                    }
                }

                // The model's base X scale times visualScale: base 0.5 and visualScale 2 give a
                // uniform scale of 1.
                cv.cachedTransform.localScale = new Vector3(partScale, partScale, partScale);

                if (m_characterShadowPrefab != null)
                {
                    GameObject characterShadow = GameObject.Instantiate(m_characterShadowPrefab, cv.visual.transform, false) as GameObject;
                    Vector3 shadowLocalScale = characterShadow.transform.localScale;
                    // The shadow is a child of the scaled model, so dividing by the base scale
                    // cancels it: local 1 and base 0.5 give 2, which under a model scaled 1 equals
                    // 1 times visualScale.
                    characterShadow.transform.localScale = new Vector3(shadowLocalScale.x / baseScale, shadowLocalScale.y / baseScale, shadowLocalScale.z / baseScale);
                }

                cv.visualAnimator = cv.visual.GetComponent<Animator>();
                cv.visualTriggers = cv.visual.GetComponent<DungeonCharacterTriggers>();

                m_characterVisuals.Add(cv);
                index++;
            }

            // The trail restarts with one entry so followers do not jump to positions recorded for
            // a different model set.
            m_positionHistory.Clear();
            m_positionHistory.Add(cachedTransform.position);

            currentPositionIndex = 0;

            // Applies current equipment to the new models at once instead of waiting for the next
            // equipment change.
            OnFightersEquipmentChanged();
        }

        /// <summary>
        /// Re-applies each fighter's equipment to its own model; entries whose model was destroyed
        /// are skipped.
        /// </summary>
        void OnFightersEquipmentChanged()
        {
            foreach (var cv in m_characterVisuals)
            {
                if (cv.visual != null)
                {
                    cv.fighterStats.UpdateFighterVisual(cv.visual);
                }
            }
        }

        /// <summary>
        /// Chooses who leads when no models exist: the last used fighter if still in the party,
        /// otherwise the party UI's first selectable hero, otherwise the first living hero. When
        /// all are dead and no UI exists, nothing is set.
        /// </summary>
        void SetFirstAvailableFighter()
        {
            // prefer to use the fighter we last used, if there is one
            if (GameState.Instance.currFighterStats != null &&
                GameState.Instance.currFighterStats.isInParty)
            {
                SetFighter(GameState.Instance.currFighterStats);
            }
            else if (WorldMapPartyUI.Exists) // always try to pick the first hero on the party ui - only this script is smart enough to know if heroes are dead always
            {
                WorldMapPartyUI.Instance.RefreshHeroes();
                WorldMapPartyUI.Instance.SelectFirstSelectableFighter(true);
            }
            else
            {
                // use the first living hero we can find
                var heroes = GameState.Instance.GetPartyHeroes();
                foreach (var hero in heroes)
                {
                    if (hero.IsAlive())
                    {
                        SetFighter(hero);
                        return;
                    }
                }
            }
            
        }

        /// <summary>
        /// Direct stick movement with no nodes: the direction is mapped through the camera and the
        /// speed is set without acceleration. Frozen models or no input give zero speed, and every
        /// model faces heading with its animator speed set.
        /// </summary>
        private void FreeWalkPlayerMoveUpdate()
        {
            float v = 0;
            float h = 0;
            if (inputEnabled && !m_isMovingCamera)
            {
                if (playerInput != null)
                {
                    v = playerInput.GetAxis(RewiredConsts.Action.Move_Vertical);
                    h = playerInput.GetAxis(RewiredConsts.Action.Move_Horizontal);
                }
            }

            // Frozen comes from the leader model's triggers only; with no models it is false.
            bool isFrozen = (m_characterVisuals.Count > 0 && m_characterVisuals[0].visualTriggers && m_characterVisuals[0].visualTriggers.frozen);
            if (!isFrozen)
            {
                if (h != 0 || v != 0)
                {
                    // get the camera's up vector on the xz plane
                    Vector3 cameraUp = Camera.main.transform.forward;
                    cameraUp.y = 0;
                    // Here the camera's forward is flattened onto the ground; PlayerMoveUpdate
                    // uses the camera's up vector instead.
                    cameraUp.Normalize();

                    // get the camera's right vector on the xz plane
                    Vector3 cameraRight = Camera.main.transform.right;
                    cameraRight.y = 0;
                    cameraRight.Normalize();

                    // set the move direction to the input vector mapped to the camera's right/up directions on the xz plane
                    Vector3 reqMoveDir = (h * cameraRight) + (v * cameraUp);

                    // cap the move direction to a magnitude of 1
                    reqMoveDir = Vector3.ClampMagnitude(reqMoveDir, 1f);

                    // get our actual new move direction
                    moveDir = Vector3.Lerp(moveDir, reqMoveDir, Time.deltaTime * GlobalVars.Instance.dungeonPlayerTurnSpeed);

                    // the suggested character move speed is based on the move direction's magnitude
                    float moveMagnitude = moveDir.magnitude;

                    // OMGWTF four negatives?!? :P
                    heading = Mathf.Atan2(-moveDir.x, -moveDir.z) * Mathf.Rad2Deg;

                    // set our final move speed with this reported speed of our desired move speed and the current terrain multiplier
                    moveSpeed = (maxMoveSpeed) * moveMagnitude;
                }
                else
                {
                    // No deceleration here: releasing the stick drops the speed to zero at once.
                    moveSpeed = 0;
                }
            }
            else
            {
                moveSpeed = 0;
            }

            if (m_characterVisuals.Count > 0 && !isFrozen)
            {
                foreach (VisualData cv in m_characterVisuals)
                {
                    // this ensures the characters face the direction they're walking in
                    cv.visual.transform.localRotation = Quaternion.Euler(0, heading, 0);

                    if (cv.visualAnimator)
                    {
                        cv.visualAnimator.SetFloat("MoveSpeed", moveSpeed);
                    }
                }
            }
        }

        /// <summary>
        /// Turns held direction into node-to-node travel. The input direction picks a target node,
        /// the move target is set to it, and moveDir and moveSpeed steer toward it with per-axis
        /// dead zones and smoothed speed. Then the leader is rotated and every model's animator
        /// speed comes from its measured motion.
        /// </summary>
        private void PlayerMoveUpdate()
        {
            // don't update when we've just enabled the object due to time-related glitches
            if (Time.deltaTime <= Mathf.Epsilon || (InputSchemeManager.Instance.activeSchemes & InputSchemeType.Dungeon) == 0)
            {
                // With no elapsed time or with the Dungeon scheme off, speeds and animators are
                // zeroed and each model's last position is reset, so the next measured velocity
                // does not spike.
                StopMovement();
                return;
            }

            // Without a main camera there are no axes to map input onto, so the frame is skipped
            // without stopping movement.
            if (Camera.main == null)
            {
                return;
            }

            float v = 0;
            float h = 0;
            // Input is ignored in camera mode, so panning never walks the party.
            if (inputEnabled && !m_isMovingCamera)
            {
                if (playerInput != null)
                {
                    v = playerInput.GetAxis(RewiredConsts.Action.Move_Vertical);
                    h = playerInput.GetAxis(RewiredConsts.Action.Move_Horizontal);

                    // check if the cursor is within a certain distance of the player and lets us move if so
                    if (GlobalVars.Instance.clickHoldToMove
                        && !AirshipUIManager.Instance.IsUIActive()
                        && playerInput.GetButtonTimePressed(RewiredConsts.Action.Cursor_Select) > 0)
                    {
                        Vector2 mousePos = GameKey.GetCursorScreenPos(playerInput);
                        Vector3 playerToCameraPos = worldMap.camera.camera.WorldToScreenPoint(cachedTransform.position);

                        // Click-hold steering uses the cursor's pixel offset from the player on
                        // screen. With the setting at 100 and the cursor 250 px right and 50 px
                        // up, h is 2.5 and v is 0.5 before clamping; a setting of 0 or less uses
                        // raw pixels.
                        if (GlobalVars.Instance.clickToMoveNormValue > 0)
                        {
                            h = (mousePos.x - playerToCameraPos.x) / GlobalVars.Instance.clickToMoveNormValue;
                            v = (mousePos.y - playerToCameraPos.y) / GlobalVars.Instance.clickToMoveNormValue;
                        }
                        else
                        {
                            h = mousePos.x - playerToCameraPos.x;
                            v = mousePos.y - playerToCameraPos.y;
                        }
                    }
                }
            }

            // constrain normalized values to -1 to 1
            h = Mathf.Clamp(h, -1f, 1f);
            // After clamping, the example above becomes h 1 and v 0.5.
            v = Mathf.Clamp(v, -1f, 1f);

            Vector3 distance = moveTargetTransform.position - cachedTransform.position;

            // Axes within the tolerance are zeroed independently, so near a target the player can
            // still slide along one axis.
            float moveX = (Mathf.Abs(distance.x) > moveEndDistanceTolerance) ? distance.x : 0;
            float moveZ = (Mathf.Abs(distance.z) > moveEndDistanceTolerance) ? distance.z : 0;

            // get the camera's up vector on the xz plane
            Vector3 cameraUp = Camera.main.transform.up;
            // The camera's up vector is flattened onto the ground plane, so pushing up on the
            // stick maps to that direction on the map.
            cameraUp.y = 0;
            cameraUp.Normalize();

            // get the camera's right vector on the xz plane
            Vector3 cameraRight = Camera.main.transform.right;
            cameraRight.y = 0;
            cameraRight.Normalize();

            // disable movement while the party is "frozen" (for cutscenes and such), and also when the screen is fading out
            bool isFrozen = (m_characterVisuals.Count > 0 && m_characterVisuals[0].visualTriggers && m_characterVisuals[0].visualTriggers.frozen)
                            || (InputSchemeManager.Instance.activeSchemes & InputSchemeType.Dungeon) == 0;

            // Stays zero unless the steering block below sets it, so any path that does not reach
            // it decelerates.
            var targetMoveSpeed = 0f;
            if (!isFrozen)
            {
                if (h != 0 || v != 0)
                {
                    // set the move direction to the input vector mapped to the camera's right/up directions on the xz plane
                    Vector3 reqMoveDir = (h * cameraRight) + (v * cameraUp);

                    // cap the move direction to a magnitude of 1
                    reqMoveDir = Vector3.ClampMagnitude(reqMoveDir, 1f);

                    // A copy of the input direction used for choosing nodes, normalized only where
                    // a node is picked, while reqMoveDir keeps its length.
                    Vector3 reqRequestedMoveDir = reqMoveDir;

                    // only do the target movement q stuff if we're not just rotating the camera
                    if (currNode != null || targetNode != null)
                    {
                        bool stopMoving = false;

                        Vector3 currNodePosXZ = currNode.cachedTransform.position;
                        // && binds tighter than || in the next test: a new node is chosen when
                        // standing on currNode, or when there is no separate target and the input
                        // points away from currNode.
                        Vector3 playerWorldPosXZ = cachedTransform.position;

                        // determine whether you should be targeting the previous node or setting your new node as current.
                        if ((currNode.playerOnNode || (targetNode == null || currNode == targetNode) && Vector3.Dot(reqRequestedMoveDir, currNodePosXZ - playerWorldPosXZ) < 0))
                        {
                            reqRequestedMoveDir.Normalize();
                            // An inactive or locked best node is not targeted.
                            MapNode newNode = currNode.GetBestNodeInDir(reqRequestedMoveDir);

                            if (newNode != null && newNode.isActive && !newNode.isLocked)
                            {
                                targetNode = newNode;
                            }
                            else if ((currNodePosXZ - playerWorldPosXZ).sqrMagnitude < moveEndDistanceTolerance * moveEndDistanceTolerance)
                            {
                                // Stops only when no usable node lies that way and the player is
                                // within the tolerance of currNode, compared squared (25 for a
                                // tolerance of 5).
                                stopMoving = true;
                            }
                        }
                        //leave the player on their current node if they are trying to backtrack
                        else if ((Vector3.Dot(targetNode.cachedTransform.position - playerWorldPosXZ, reqMoveDir) < 0))
                        {
                            // Input pointing away from the target node: a turn back is allowed
                            // only if the target's best node that way is currNode and it is
                            // usable; otherwise the player stops.
                            reqRequestedMoveDir.Normalize();
                            MapNode reverseNode = targetNode.GetBestNodeInDir(reqRequestedMoveDir);
                            if (reverseNode == currNode && reverseNode.isActive && !reverseNode.isLocked)
                            {
                                //backtrack everything if they want, but only if the node is unlocked and active	
                                targetNode = reverseNode;
                            }
                            //else prevent the player from moving, they are trying to move towards a locked node
                            else
                            {
                                stopMoving = true;
                            }
                        }

                        // stop moving if you can't move there for whatever reason
                        if (stopMoving)
                        {
                            // Stopping zeroes both axes, so the movement block below does nothing
                            // this frame.
                            canMove = false;
                            isMoving = false;
                            targetMoveSpeed = 0;
                            moveX = 0;
                            moveZ = 0;
                        }

                        // update the target position *after* we've already had a chance to set our current node
                        if (targetNode != null && targetNode.isActive)
                        {
                            // Reset each frame a target exists, so an earlier block from
                            // ProcessEvent or a stop lasts only until a usable target is set.
                            canMove = true; // if you set a target, you should be able to travel there eventually

                            //if the player isn't an air ship, he can't move there
                            if (targetNode.isAirshipOnly)
                            {
                                if (isAirship)
                                {
                                    canMove = true;
                                }
                                else
                                {
                                    canMove = false;
                                }
                            }

                            //you can't move to locked nodes, sorry brother.
                            if (targetNode.isLocked)
                            {
                                canMove = false;
                            }
                            
                            if (canMove)
                            {
                                // The move target jumps to the node and the per-axis distance is
                                // recomputed, so steering this frame already heads toward it.
                                moveTargetTransform.position = targetNode.cachedTransform.position;
                                distance = moveTargetTransform.position - cachedTransform.position; moveX = (Mathf.Abs(distance.x) > moveEndDistanceTolerance) ? distance.x : 0;
                                moveZ = (Mathf.Abs(distance.z) > moveEndDistanceTolerance) ? distance.z : 0;

                                // isMoving stays true until input is released or a stop, so
                                // MovePlayer keeps recording trail entries on the way.
                                isMoving = true;
                            }
                        }
                    }
                }
                else
                {
                    // Releasing the stick ends movement; the move target is also snapped onto the
                    // player below.
                    isMoving = false;
                    targetMoveSpeed = 0;
                    moveX = 0;
                    moveZ = 0;
                }
            }
            else
            {
                // Frozen models or the Dungeon scheme being off also stop movement.
                isMoving = false;
                targetMoveSpeed = 0;
                moveX = 0;
                moveZ = 0;
            }

            // finally, we actually do our movement assuming we need to and can
            if (isMoving && !isFrozen)
            {
                if ((moveX != 0 || moveZ != 0))
                {
                    // The remaining world X and Z distances are mapped onto the camera's right and
                    // up axes, then clamped to length 1.
                    requestedMoveDir = (moveX * cameraRight) + (moveZ * cameraUp);

                    // cap the move direction to a magnitude of 1
                    requestedMoveDir = Vector3.ClampMagnitude(requestedMoveDir, 1f);

                    // get our actual new move direction
                    moveDir = Vector3.Lerp(moveDir, requestedMoveDir, Time.deltaTime * GlobalVars.Instance.worldMapPlayerTurnSpeed);

                    // the suggested character move speed is based on the move direction's magnitude
                    float moveMagnitude = moveDir.magnitude;

                    // OMGWTF four negatives?!? :P
                    heading = Mathf.Atan2(-moveDir.x, -moveDir.z) * Mathf.Rad2Deg;

                    // set our final move speed with this reported speed of our desired move speed and the current terrain multiplier
                    targetMoveSpeed = (maxMoveSpeed) * moveMagnitude;
                    // Speed follows the smoothed direction's length but never drops below the
                    // configured minimum while moving, so a sharp turn that shrinks moveDir still
                    // keeps the party walking.
                    targetMoveSpeed = Mathf.Max(targetMoveSpeed, GlobalVars.Instance.worldMapPlayerMoveSpeedMin);
                }
            }

            if (Mathf.Abs(h) <= Mathf.Epsilon && Mathf.Abs(v) <= Mathf.Epsilon)
            {
                // With no held direction the target sits on the player, so the next press starts
                // from a zero distance.
                moveTargetTransform.position = cachedTransform.position;
            }

            float speedChangePerSecond = 1;

            if (targetMoveSpeed > moveSpeed)
            {
                // The rate is the inverse of the acceleration or deceleration time. A time of 0.5
                // s gives 2 per second; at 1/60 s a frame that moves 1/30 of the way, so 0 toward
                // 6 reaches 0.2.
                speedChangePerSecond = 1f / GlobalVars.Instance.worldMapMoveSpeedAccelerationTimeSeconds;
            }
            else
            {
                speedChangePerSecond = 1f / GlobalVars.Instance.worldMapMoveSpeedDecelerationTimeSeconds;
            }

            // Lerp with a per-frame factor eases toward the target; factors of 1 or more reach it
            // at once.
            moveSpeed = Mathf.Lerp(moveSpeed, targetMoveSpeed, Time.deltaTime * speedChangePerSecond);

            if (playerInput != null && playerInput.GetButton(RewiredConsts.Action.Debug_Run))
            {
                float moveMultiplier = 3;

                // The debug run button triples the speed, capped at three times the maximum, which
                // is 18 with the default maximum of 6.
                moveSpeed *= moveMultiplier;

                moveSpeed = Mathf.Min(moveSpeed, maxMoveSpeed * moveMultiplier);
            }

            if (m_characterVisuals.Count > 0)
            {
                foreach (VisualData cv in m_characterVisuals)
                {
                    if (isFrozen == false)
                    {
                        // The leader faces heading; followers face along the direction from the
                        // leader to themselves, flattened, falling back to the leader's rotation
                        // when they overlap it.
                        if (cv == m_characterVisuals[0])
                        {
                            // this ensures the leading character faces the direction they're walking in
                            cv.cachedTransform.localRotation = Quaternion.Euler(0, heading, 0);
                        }
                        else
                        {
                            // Trailing party members keep their rotation 'flat'.
                            Vector3 targetDir = (cv.cachedTransform.position - m_characterVisuals[0].cachedTransform.position).normalized;
                            // Y is zeroed after normalizing, so the length can drop below 1 and
                            // reach zero, which the check below catches.
                            targetDir.y = 0;
                            if (targetDir.sqrMagnitude > Mathf.Epsilon)
                            {
                                Quaternion targetRot = Quaternion.LookRotation(targetDir);
                                cv.cachedTransform.localRotation = targetRot;
                            } 
                            else
                            {
                                // Fallback, lookRotation fails when targetDir is a zeroVector
                                cv.cachedTransform.localRotation = m_characterVisuals[0].cachedTransform.localRotation;
                            }

                        }
                    }

                    if (cv.visualAnimator != null)
                    {
                        float animSmoothTime = 0.075f;

                        // measure our speed; may be higher than the move speed recently set by the character if we're stopping quickly upon bumping into something
                        float measuredVelocity = (cv.cachedTransform.position - cv.prevPos).magnitude / Time.deltaTime;
                        float moveSpeed2 = measuredVelocity;
                        // Measured speed is scaled by 0.075 for the animator: 0.1 units in 1/60 s
                        // is 6 units per second, giving 0.45 before smoothing.
                        moveSpeed2 *= animSmoothTime;

                        float speedChangePerSecond2 = 1;

                        if (moveSpeed2 > cv.moveSpeed)
                        {
                            speedChangePerSecond2 = 1f / GlobalVars.Instance.worldMapMoveSpeedAccelerationTimeSeconds;
                        }
                        else
                        {
                            speedChangePerSecond2 = 1f / GlobalVars.Instance.worldMapMoveSpeedDecelerationTimeSeconds;
                        }

                        cv.moveSpeed = Mathf.Lerp(cv.moveSpeed, moveSpeed2, Time.deltaTime * speedChangePerSecond2);

                        // Values below the minimum move speed snap to zero so models stop their
                        // walk cycle instead of easing forever.
                        if (cv.moveSpeed < GlobalVars.Instance.worldMapPlayerMoveSpeedMin)
                        {
                            cv.moveSpeed = 0;
                        }

                        cv.visualAnimator.SetFloat("MoveSpeed", cv.moveSpeed);
                        // Stores this frame's position as the baseline for next frame's measured
                        // velocity.
                        cv.prevPos = cv.cachedTransform.position;
                    }
                }
            }
        }

        /// <summary>
        /// Zeroes the player's and each model's speed and resets each model's baseline position, so
        /// the next measured velocity starts from rest.
        /// </summary>
        private void StopMovement()
        {
            moveSpeed = 0;
            foreach (VisualData cv in m_characterVisuals)
            {
                cv.moveSpeed = 0;
                cv.prevPos = cv.cachedTransform.position;

                if (cv.visualAnimator != null)
                {
                    cv.visualAnimator.SetFloat("MoveSpeed", 0);
                }
            }
        }

        /// <summary>
        /// Only a "canMove" bool in the container is applied; other contents are ignored.
        /// </summary>
        private void ProcessEvent(GenericContainer eventParams)
        {
            bool boolInput;
            if (eventParams.Get<bool>("canMove", out boolInput))
            {
                canMove = boolInput;
            }
        }

        /// <summary>
        /// Combat is over, so movement, automatic encounters and options resume, and the options
        /// are rebuilt since the node may have changed.
        /// </summary>
        private void WorldCombatEnded(GenericContainer eventParams)
        {
            SetNodeInteractsDirty();
            inCombat = false;
        }

        /// <summary>
        /// Field order is position, current, last and target node paths, trail count, each trail
        /// entry, then the trail index; Read must consume them in exactly this order.
        /// </summary>
        public void Write(SaveFileWriter sfw)
        {
            sfw.WriteVector3(cachedTransform.position);

            // A missing node is written as an empty path, which Read treats as no node.
            var currNodePath = (currNode == null ? string.Empty : currNode.path);
            sfw.WriteString(currNodePath);

            var lastNodePath = (lastNode == null ? string.Empty : lastNode.path);
            sfw.WriteString(lastNodePath);

            var targetNodePath = (targetNode == null ? string.Empty : targetNode.path);
            sfw.WriteString(targetNodePath);

            // The whole trail including its ring index is saved, so followers resume in their
            // saved places.
            sfw.WriteInt(m_positionHistory.Count);
            foreach (var pos in m_positionHistory)
            {
                sfw.WriteVector3(pos);
            }
            sfw.WriteInt(currentPositionIndex);
        }

        /// <summary>
        /// Restores in Write's order. worldMap is bound here because this may run before Start. If
        /// the player was on an encounter node with a known last node, they are moved between the
        /// two and Start is told not to snap them back.
        /// </summary>
        public void Read(SaveFileReader sfr)
        {
            worldMap = WorldMap.current;

            var transformPosition = sfr.ReadVector3();
            cachedTransform.position = transformPosition;

            var currNodePath = sfr.ReadString();
            var lastNodePath = sfr.ReadString();
            var targetNodePath = sfr.ReadString();

            // Blank paths leave the matching node as it was; they are not cleared.
            if (!currNodePath.Blank())
            {
                currNode = WorldMap.current.GetMapNodeFromPath(currNodePath);
            }

            if (!lastNodePath.Blank())
            {
                lastNode = WorldMap.current.GetMapNodeFromPath(lastNodePath);
            }

            if (!targetNodePath.Blank())
            {
                targetNode = WorldMap.current.GetMapNodeFromPath(targetNodePath);
            }


            // Entries are replaced wholesale, and the index is read after them to point at the
            // saved newest entry.
            int numPos = sfr.ReadInt();
            m_positionHistory.Clear();
            for (int i = 0; i < numPos; i++)
            {
                m_positionHistory.Add(sfr.ReadVector3());
            }
            currentPositionIndex = sfr.ReadInt();

            if (currNode != null && currNode.HasEncounters() && lastNode != null)
            {
                // if we need to put the player back in combat, just put them in the middle of the nodes...
                MapNode prevCurrNode = currNode;
                MapNode prevLastNode = lastNode;
                // Midpoint between last and current node: last at (0, 0, 0) and current at (10, 0,
                // 4) give (5, 0, 2).
                Vector3 pos = (currNode.cachedTransform.position - lastNode.transform.position) * 0.5f +
                              lastNode.transform.position;
                TeleportToPosition(pos, false);
                // TeleportToPosition cleared all node references, so they are set again: current
                // and last both become the previous last node, and the target becomes the previous
                // current node.
                currNode = prevLastNode;
                lastNode = prevLastNode;
                targetNode = prevCurrNode;

                // if we reset the player position just to get them back in combat haxor, then we don't 
                // want to reset their default position when the world map loads
                m_resetPositionOnStart = false;
            }
        }

        /// <summary>
        /// Puts the player at the world origin with no nodes and marks the options dirty; the
        /// trail, move target and models are left unchanged.
        /// </summary>
        public void Reset()
        {
            cachedTransform.position = Vector3.zero;
            targetNode = null;
            lastNode = null;
            currNode = null;

            SetNodeInteractsDirty();
        }
    }
}
