/*
 * Marks a spot where an enemy encounter is placed, either by the dungeon director or by a prefab
 * set directly on the node, and keeps that encounter's state across saves. Override nodes mark
 * themselves used in Awake. ProcessOverride instantiates the director's DungeonAI prefab as a
 * child, along with a copy of the override spawn params. ProcessSpawning then applies the node's
 * collision, aggro, combat-scene and ambush settings and shows the visual once. Update watches the
 * AI for death, broadcasts the configured FSM event and deactivates the node. ToSaveState and
 * FromSaveState store the spawn params name, level and fighter IDs, so a living encounter can be
 * rebuilt under the node on load.
 */
using System.Collections.Generic;
using BC;
using HutongGames.PlayMaker;
using Tooltip = UnityEngine.TooltipAttribute;
using UnityEngine;
using UnityEngine.Serialization;

namespace BCDungeon
{
public class EncounterNode : MonoBehaviour, IDirectedNode, ISaveable
{
    /// <summary>
    /// Filled on first access so later reads skip the transform lookup.
    /// </summary>
    private Transform m_cachedTransform;
    
    /// <summary>
    /// Set by ProcessOverride or ProcessSpawning; isDead, OnEnable, OnDisable and Update treat null
    /// as no AI attached yet.
    /// </summary>
    private DungeonAI dungeonAIComponent { get; set; }
    
    public Transform cachedTransform
    {
        get
        {
            if (m_cachedTransform == null)
            {
                m_cachedTransform = this.transform;
            }
            return m_cachedTransform;
        }
    }

    public int minEncounterValue => m_minEncounterValue;

    public ESpawnPriority priority => m_priority;
    
    public EEncounterType encounterType => m_encounterType;

    public EncounterSpawnParams encounterOverrideParams => encounterPrefabOverride;
    /// <summary>
    /// The spawn params instance held by this node; OnDestroy destroys it.
    /// </summary>
    public EncounterSpawnParams encounterSpawnParams { get; set; }

    public bool hasAmbushTriggerAreas
    {
        get { return m_ambushTriggerArea != null && m_ambushTriggerArea.Count > 0; }
    }
    
    public bool isNPC => m_isNPC;
    
    [SerializeField] private string m_fsmEventNameFiredWhenKilled;  // fsm event broadcasted when the encounter node is killed
    [Tooltip("Specifies the minimal encounter value that use the spawn point.")]
    [SerializeField] private int m_minEncounterValue;
    [Tooltip("Specifies the order in which dungeon director will utilize spawn location.")]
    [SerializeField] private ESpawnPriority m_priority = ESpawnPriority.Normal;
    [Tooltip("The type of encounter to spawn here. Use for boss encounters.")]
    [SerializeField] private EEncounterType m_encounterType;
    [Tooltip("Directly place encounter prefab to guarantee the spawn.")]
    [SerializeField] private EncounterSpawnParams encounterPrefabOverride;
    [SerializeField] private SceneLoadInfo m_combatSceneOverride = new SceneLoadInfo();
    [SerializeField] private bool m_useEmergeIfAvailable;
    [Tooltip("Set true for dynamic spawning after dungeon and room have already been created.")]
    [FormerlySerializedAs("m_processOverrideImmediately")]
    [SerializeField] private bool m_dynamicallySpawnsAfterRoomLoaded;
    [SerializeField] private bool m_noAdjustmentWhenSpawning;
    /// <summary>
    /// One entry per difficulty; ProcessOverride takes the first entry matching the current
    /// difficulty and treats a level of 0 or less as unset.
    /// </summary>
    [Tooltip("If value is <= 0, use the dungeon specified encounter level.")]
    [SerializeField] private DifficultyLevel[] encounterOverrideLevels = new DifficultyLevel[]
    {
        new DifficultyLevel(DungeonDifficulty.Difficulty1, 0),
        new DifficultyLevel(DungeonDifficulty.Difficulty2, 0),
        new DifficultyLevel(DungeonDifficulty.Difficulty3, 0)
    };
    [SerializeField] private bool m_isNPC;
    [Tooltip("Reference to proximity trigger that can manually activate spawn. If reference exists and spawn params can emerge, it will.")]
    [SerializeField] private List<ProximityTrigger> m_ambushTriggerArea = new List<ProximityTrigger>();
    [SerializeField] private bool m_canNeverAggro;
    [SerializeField] private bool m_spawnsWithAggroEnabled = true;
    [SerializeField] private bool m_hasCollision = true;
    private bool m_isUsed;
    private bool m_isLoaded;
    private bool m_hasSpawned;
    
    public bool isUsed
    {
        get { return m_isUsed; }
        set { m_isUsed = value; }
    }
    
    /// <summary>
    /// With no AI attached, the node counts as dead exactly when it is unused, so a used node that
    /// has not spawned yet reports alive.
    /// </summary>
    public bool isDead => dungeonAIComponent != null
        ? dungeonAIComponent.isDead
        : !isUsed;

    private bool isLoaded
    {
        get { return m_isLoaded; }
        set { m_isLoaded = value; }
    }
    
    public bool hasSpawned
    {
        get { return m_hasSpawned; }
        private set { m_hasSpawned = value; }
    }
    
    public bool hasOverride => encounterPrefabOverride != null;

    /// <summary>
    /// Ambush nodes never start with aggro even when m_spawnsWithAggroEnabled is set.
    /// </summary>
    private bool startWithAggro => m_spawnsWithAggroEnabled && !isAmbushing;

    private bool isAmbushing => hasAmbushTriggerAreas && m_useEmergeIfAvailable;
    
    private void Awake()
    {
        // An override guarantees a spawn, so the node is claimed as used from Awake on.
        if (hasOverride)
        {
            isUsed = true;
        }

        //restrict rotation on the gameobject
        Vector3 euler = cachedTransform.localRotation.eulerAngles;
        // Only yaw is kept: X and Z rotation are zeroed and scale is reset to one, so spawned
        // children stand upright at unit scale.
        euler.x = 0;
        euler.z = 0;
        cachedTransform.localRotation = Quaternion.Euler(euler);
        cachedTransform.localScale = Vector3.one;
    }

    private void Start()
    {
        // Handles only override nodes that have not spawned yet and sit inside a current room of
        // an active dungeon.
        if (hasOverride 
            && hasSpawned == false 
            && DungeonMaster.Instance.currentDungeon != null 
            && DungeonMaster.Instance.currentDungeon.currentRoom != null)
        {
            // Dynamic nodes build their AI here and move under the current room. For other nodes,
            // ProcessSpawning returns early unless an AI child and spawn params already exist.
            if (m_dynamicallySpawnsAfterRoomLoaded)
            {
                ProcessOverride();
                cachedTransform.SetParent(DungeonMaster.Instance.currentDungeon.currentRoom.cachedTransform);
                SimpleEventSystem.Instance.NotifyEvent("tempEncounterSpawned");
            }

            ProcessSpawning();
        }
    }

    private void OnEnable()
    {
        // tell AI object to turn on
        if (dungeonAIComponent != null)
        {
            dungeonAIComponent.SetAIEnabled(true);
        }
    }

    private void OnDisable()
    {
        // tell AI object to turn off if gameobject hierarchy is being turned off
        if (dungeonAIComponent != null && !gameObject.activeSelf)
        {
            dungeonAIComponent.SetAIEnabled(false);
        }
    }

    private void OnDestroy()
    {
        // clean up created prefab if any
        if (encounterSpawnParams != null)
        {
            Destroy(encounterSpawnParams);
            encounterSpawnParams = null;
        }
    }
    
    private void Update()
    {
        // disable the node if it's being used and killed
        if (isUsed && dungeonAIComponent != null && dungeonAIComponent.isDead)
        {
            if (!m_fsmEventNameFiredWhenKilled.Blank())
            {
                // A temporary FSM is created only to broadcast the named event.
                var macro = Fsm.NewTempFsm();
                macro.BroadcastEvent(m_fsmEventNameFiredWhenKilled, false);
            }

            if (m_dynamicallySpawnsAfterRoomLoaded)
            {
                SimpleEventSystem.Instance.NotifyEvent("tempEncounterKilled");
            }

            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Revives only a used node whose AI exists, is dead, and still has spawn params; any other
    /// state returns false.
    /// </summary>
    public bool Respawn()
    {
        if (isUsed == true)
        {
            if (dungeonAIComponent != null && dungeonAIComponent.isDead == true)
            {
                if (encounterSpawnParams != null)
                {
                    encounterSpawnParams.Respawn();
                    dungeonAIComponent.SetAIDead(false); // set this last.
                    return true;
                }
            }
        }
        return false;
    }

    public void ProcessOverride()
    {
        // isLoaded is set by FromSaveState, so a node restored from a save is not spawned here a
        // second time.
        if (hasSpawned == false && hasOverride && !isLoaded)
        {
            isUsed = true;
                
            // spawn object
            GameObject go = Instantiate(DungeonDirector.Instance.dungeonAIPrefab, cachedTransform.position, cachedTransform.rotation) as GameObject;

            // instantiate encounter spawn object
            encounterSpawnParams = Instantiate(encounterPrefabOverride);

            // generate fighter data from encounter spawn params
            dungeonAIComponent = go.GetComponent<DungeonAI>();
            // These collision, adjustment and aggro settings are applied again if ProcessSpawning
            // later runs on this AI.
            ProcessCollision(dungeonAIComponent);
            dungeonAIComponent.noAdjustmentWhenSpawning = m_noAdjustmentWhenSpawning;
            dungeonAIComponent.canNeverAggro = m_canNeverAggro;

            if (startWithAggro)
            {
                dungeonAIComponent.EnableAggro();
            }
            else if (isAmbushing)
            {
                // Ambush nodes pass 3 to DisableAggro; other non-aggro nodes call it without an
                // argument.
                dungeonAIComponent.DisableAggro(3f);
            }
            else
            {
                dungeonAIComponent.DisableAggro();
            }

            go.transform.SetParent(cachedTransform);

            // which level should the encounter be
            int encounterLevel = 0;
            foreach (DifficultyLevel dl in encounterOverrideLevels)
            {
                if (dl.difficulty == DungeonMaster.Instance.dungeonDifficulty)
                {
                    encounterLevel = dl.level;
                    break;
                }
            }
            // A level of 0 or less falls back to the director level plus the difficulty's enum
            // value: director level 4 with an enum value of 1 gives 5, while an entry of 7 gives
            // 7.
            int chosenEncounterLevel = encounterLevel > 0
                ? encounterLevel
                : DungeonDirector.Instance.dungeonEncounterLevel + (int) DungeonMaster.Instance.dungeonDifficulty;

            dungeonAIComponent.encounterType = encounterType;
            dungeonAIComponent.SetSpawnParams(encounterSpawnParams,
                chosenEncounterLevel);
        }
    }

    /// <summary>
    /// With m_hasCollision off, every enabled non-trigger collider on the AI's root object is
    /// disabled; trigger colliders and child colliders are left as they are.
    /// </summary>
    private void ProcessCollision(DungeonAI dungeonAI)
    {
        // disable collision
        if (!m_hasCollision)
        {
            Collider[] colliders = dungeonAI.gameObject.GetComponents<Collider>();
            foreach (Collider collider in colliders)
            {
                if (!collider.isTrigger && collider.enabled)
                {
                    collider.enabled = false;
                }
            }
        }
    }

    public void ProcessSpawning()
    {
        // Uses the first DungeonAI on this node or its children, such as the one ProcessOverride
        // parents here.
        ProcessSpawning(gameObject.GetComponentInChildren<DungeonAI>());
    }

    public void ProcessSpawning(DungeonAI aiObj)
    {
        // Does nothing if the node has already spawned, no AI is given, or no spawn params are
        // held, so repeated calls are harmless.
        if (hasSpawned || aiObj == null || encounterSpawnParams == null)
        {
            return;
        }

        // A combat scene set on the node takes precedence over the one on the spawn params.
        aiObj.combatSceneOverride = m_combatSceneOverride.hasInfo 
            ? m_combatSceneOverride 
            : encounterSpawnParams.combatSceneOverride;

        dungeonAIComponent = aiObj;

        ProcessCollision(dungeonAIComponent);
        dungeonAIComponent.noAdjustmentWhenSpawning = m_noAdjustmentWhenSpawning;
        dungeonAIComponent.canNeverAggro = m_canNeverAggro;

        if (startWithAggro)
        {
            dungeonAIComponent.EnableAggro();
        }
        else if (isAmbushing)
        {
            dungeonAIComponent.DisableAggro(3f);
        }
        else
        {
            dungeonAIComponent.DisableAggro();
        }

        // check if any record's dungeon prefab needs to be loaded.
        bool needsLoad = false;
        // Stops at the first record whose dungeon prefab is not yet loaded; unknown IDs are
        // skipped.
        foreach (string fighterID in this.encounterSpawnParams.selectedFighterIDs)
        {
            FighterRecord rec = BaseRecord<FighterRecord>.Find(fighterID);
            if (rec != null)
            {
                if (!rec.dungeonPrefab.isLoaded)
                {
                    needsLoad = true;
                    break;
                }
            }
        }
                
        // if we need a load then make sure we do our requests.
        if (needsLoad && !ResourceSystem.Instance.RequestLoads())
        {
            Debug.LogError("EncounterNode couldn't RequestLoads");
            return;
        }

        // With ambush triggers and an AI that can emerge, the visual appears only when a trigger
        // is entered. Otherwise it spawns now, emerging only if m_useEmergeIfAvailable is set and
        // the AI supports it.
        if (hasAmbushTriggerAreas && aiObj.hasEmerge)
        {
            foreach (ProximityTrigger trigger in m_ambushTriggerArea)
            {
                trigger.onTriggerEnter.AddListener(() => { aiObj.SpawnVisual(true, true); });
            }
        }
        else
        {
            aiObj.SpawnVisual(m_useEmergeIfAvailable && aiObj.hasEmerge, true);
        }

        // Set even for ambush nodes whose visual is still waiting on a trigger.
        hasSpawned = true;
    }

    public BaseSaveState ToSaveState()
    {
        if (m_dynamicallySpawnsAfterRoomLoaded)
        {
            // it's not saved.
            return null;
        }

        EncounterNode.SaveState ss = new EncounterNode.SaveState(this);

        // A node without spawn params is saved as unused, and this also clears its live isUsed
        // flag.
        if (encounterSpawnParams == null)
        {
            isUsed = false;
        }

        ss.isUsed = isUsed;
        ss.isDead = isDead;
        ss.isPickPocketed = dungeonAIComponent != null
            ? dungeonAIComponent.hasBeenPicketPocketed
            : false;

        // Spawn details are stored only for a used, living encounter, matching what
        // SaveState.Write emits.
        if (isUsed && !ss.isDead)
        {
            // Unity names instances "X(Clone)", so cutting at the last "(Clone)" recovers the
            // asset name that FromSaveState searches for: "Bats(Clone)" becomes "Bats".
            ss.spawnParamsName =
                encounterSpawnParams.name.Substring(0, encounterSpawnParams.name.LastIndexOf("(Clone)"));
            ss.fighterLevel = encounterSpawnParams.fighterLevel;
            foreach (string fighterID in encounterSpawnParams.selectedFighterIDs)
                ss.selectedFighterIDs.Add(fighterID);
        }

        return ss;
    }

    public void FromSaveState(BaseSaveState bss)
    {
        EncounterNode.SaveState ss = bss as EncounterNode.SaveState;
        if (ss != null)
        {
            // A saved encounter that was dead or unused restores as unused, and the node is
            // deactivated below.
            isUsed = ss.isUsed && !ss.isDead;
            if (isUsed && !ss.spawnParamsName.Blank())
            {
                EncounterSpawnParams spawnParamsPrefab = null;
                // Lookup order is the node's override, then the director's required encounters,
                // then its general encounter list, matching by asset name.
                if (hasOverride && encounterPrefabOverride != null)
                {
                    spawnParamsPrefab = encounterPrefabOverride;
                }

                if (spawnParamsPrefab == null)
                {
                    foreach (DungeonDirectorParams.EncounterParams.RequiredEncounterParams rep in DungeonDirector.Instance.directorParams.encounterParams.requiredEncounterList)
                    {
                        if (rep.encounter.name == ss.spawnParamsName)
                        {
                            spawnParamsPrefab = rep.encounter;
                            break;
                        }
                    }
                }

                if (spawnParamsPrefab == null)
                {
                    // just check for the encounter in the director.
                    // otherwise, just ignore the option.
                    foreach (EncounterSpawnParams esp in DungeonDirector.Instance.directorParams.encounterParams.encounterList)
                    {
                        if (esp.name == ss.spawnParamsName)
                        {
                            spawnParamsPrefab = esp;
                            break;
                        }
                    }
                }

                if (spawnParamsPrefab == null)
                {
                    // deactivate this node!
                    gameObject.SetActive(false);
                    return;
                }

                encounterSpawnParams = Instantiate(spawnParamsPrefab);
                encounterSpawnParams.SetSelectedFighters(ss.selectedFighterIDs, ss.fighterLevel);
                
                // The AI is placed on the first hit below the node on these layers, raised by 0.1;
                // with no hit, it uses the node's own position.
                int layer = LayerMask.GetMask("Ground", "Obstacle", "VisualObstacle", "Default");
                var spawnPoint = cachedTransform.position;
                RaycastHit hit;
                if (Physics.Raycast(spawnPoint, Vector3.down, out hit, Mathf.Infinity, layer))
                {
                    spawnPoint = hit.point;
                    spawnPoint.y += .1f;
                }

                // This path assigns spawn params and fighter records directly and sets isLoaded,
                // which blocks ProcessOverride. hasSpawned stays false, so ProcessSpawning can
                // still finish the setup on this child.
                GameObject go = Instantiate(DungeonDirector.Instance.dungeonAIPrefab, spawnPoint, cachedTransform.rotation, cachedTransform) as GameObject;
                DungeonAI dungeonAI = go.GetComponent<DungeonAI>();
                dungeonAI.hasBeenPicketPocketed = ss.isPickPocketed;
                dungeonAI.encounterType = encounterType;
                dungeonAI.spawnParams = encounterSpawnParams;
                dungeonAI.AssignFighterRecord();
                isLoaded = true;
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fields are read and written in a fixed order, and spawn details exist only when isUsed is
    /// true and isDead is false.
    /// </summary>
    [System.Serializable]
    public class SaveState : BaseSaveState
    {
        public string spawnParamsName;
        public int fighterLevel;
        public bool isUsed;
        public bool isDead;
        public bool isPickPocketed;
        public List<string> selectedFighterIDs = new List<string>();

        public SaveState(MonoBehaviour beh) : base(beh) { }
        public SaveState(string id) : base(id) { }

        //-----------------------

        public override void Read(SaveFileReader sfr)
        {
            base.Read(sfr);
            isUsed = sfr.ReadBool();
            if (isUsed)
            {
                isDead = sfr.ReadBool();
                if (!isDead)
                {
                    // Files older than version 81 lack the pick-pocket flag, so it keeps its
                    // current value.
                    if (sfr.version >= 81)
                    {
                        isPickPocketed = sfr.ReadBool();
                    }

                    // Reads in the same order Write emits them: level, fighter count, params name,
                    // then that many fighter IDs.
                    fighterLevel = sfr.ReadInt();
                    int numSelectedFighterIDs = sfr.ReadInt();
                    spawnParamsName = sfr.ReadString();
                    selectedFighterIDs.Clear();
                    for (int i = 0; i < numSelectedFighterIDs; ++i)
                    {
                        selectedFighterIDs.Add(sfr.ReadString());
                    }
                }
            }
        }

        public override void Reset()
        {
            selectedFighterIDs.Clear();
            spawnParamsName = string.Empty;
            isUsed = false;
            isDead = false;
        }

        public override void Write(SaveFileWriter sfw)
        {
            base.Write(sfw);
            sfw.WriteBool(isUsed);
            if (isUsed)
            {
                sfw.WriteBool(isDead);
                if (!isDead)
                {
                    // Written for every living used encounter; Read only expects it in files of
                    // version 81 or later.
                    sfw.WriteBool(isPickPocketed);
                    sfw.WriteInt(fighterLevel);
                    sfw.WriteInt(selectedFighterIDs.Count);
                    sfw.WriteString(spawnParamsName);
                    foreach (string fighterID in selectedFighterIDs)
                        sfw.WriteString(fighterID);
                }
            }
        }
    }
}
}
