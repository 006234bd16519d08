/*
 * A placement node in a dungeon room that can host a shrine, a portal or a crafting-station
 * resource table, and can rebuild whichever one it held from a save. Spawned content comes from
 * SpawnPrefab, which instantiates a prefab as a child of the node. DeactivatePlaceholderVisuals is
 * called first, so the node's editor children are hidden and the new child stays visible.
 * FromSaveState reads the saved name or record id and searches the director's shrine lists, then
 * the island portal prefabs. It respawns the match and fixes up portal state, or it clears the
 * node when nothing matches. SaveState carries isUsed and the two identifiers to and from the save
 * file.
 */
using UnityEngine;

using BC;

namespace BCDungeon
{
    /// <summary>
    /// ExecuteInEditMode makes Awake and the gizmo drawing run in the editor as well, so the size
    /// preview shows while placing nodes.
    /// </summary>
    [ExecuteInEditMode]
    public class CraftingStationNode : MonoBehaviour, ISaveable
    {
        /// <summary>
        /// Lazily filled by cachedTransform on first access and reused after that.
        /// </summary>
        Transform m_cachedTransform;
        [SerializeField]
        DungeonDirectorParams.ShrineParams.EShrineSize m_size;

        /// <summary>
        /// Prefab name of the shrine placed here; FromSaveState matches it against prefab names in
        /// the shrine lists and the portal prefabs.
        /// </summary>
        [HideInInspector]
        public string shrineDefName = string.Empty;

        [HideInInspector]
        // NOTE: need this for crafting station record id (if chosen)
        public string craftingStationRecordId = string.Empty;

        #region Public Interface

        public Transform cachedTransform
        {
            get
            {
                if (m_cachedTransform == null)
                {
                    m_cachedTransform = transform;
                }
                return m_cachedTransform;
            }
        }

        public DungeonDirectorParams.ShrineParams.EShrineSize size
        {
            get
            {
                return m_size;
            }
        }

        /// <summary>
        /// True once something has been placed at this node; FromSaveState restores content only
        /// when the saved value is true.
        /// </summary>
        public bool isUsed { get; set; }

        /// <summary>
        /// Each node starts unused until a placement or a loaded save sets the flag.
        /// </summary>
        void Awake()
        {
            isUsed = false;
        }

        /// <summary>
        /// Spawns from the first ResourceSpawnTable found on this object or its children; does
        /// nothing if there is none.
        /// </summary>
        public void Spawn()
        {
            ResourceSpawnTable resSpawnTable = GetComponentInChildren<ResourceSpawnTable>();
            if (resSpawnTable != null)
            {
                resSpawnTable.Spawn();
            }
        }

        /// <summary>
        /// Hides every current child. SpawnPrefab parents new content under this node afterwards,
        /// so content spawned later is not affected.
        /// </summary>
        public void DeactivatePlaceholderVisuals()
        {
            for (int idx = 0; idx < cachedTransform.childCount; ++idx)
            {
                cachedTransform.GetChild(idx).gameObject.SetActive(false);
            }
        }

        #endregion

        #region MonoBehaviour Functions
        
        /// <summary>
        /// Draws a translucent cube sized to the shrine slot and a green arrow along the node's
        /// forward axis, so designers can see the footprint and facing.
        /// </summary>
        void OnDrawGizmos()
        {
            Vector3 position = cachedTransform.position;
            Vector3 fwd = cachedTransform.forward;
            Vector3 end = Vector3.zero;

            // Large slots get a 4.8-unit green cube raised by half its height (2.4), so its base
            // sits on the node, and a 2.6-unit arrow.
            if (size == DungeonDirectorParams.ShrineParams.EShrineSize.Large)
            {
                Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 0.75f);
                Gizmos.DrawCube(position + new Vector3(0.0f, 2.4f, 0.0f), new Vector3(4.8f, 4.8f, 4.8f));
                end = position + fwd * 2.6f;
            }
            else if (size == DungeonDirectorParams.ShrineParams.EShrineSize.Small)
            {
                // Small slots get a 2.0-unit blue cube raised by 1.0 and a 1.2-unit arrow.
                Gizmos.color = new Color(0.0f, 0.50f, 1.0f, 0.75f);
                Gizmos.DrawCube(position + new Vector3(0.0f, 1.0f, 0.0f), new Vector3(2.0f, 2.0f, 2.0f));
                end = position + fwd * 1.2f;
            }

            Vector3 right = cachedTransform.right;
            // Back-right and back-left are each 45 degrees off the reversed forward axis, so the
            // two 0.4-unit strokes form the arrowhead.
            Vector3 backRight = (-fwd + right).normalized;
            Vector3 backLeft = (-fwd - right).normalized;

            Gizmos.color = new Color(0.0f, 1.0f, 0.0f, 0.75f);
            Gizmos.DrawLine(position, end);
            Gizmos.DrawLine(end, end + backRight * 0.4f);
            Gizmos.DrawLine(end, end + backLeft * 0.4f);
        }

        /// <summary>
        /// Instantiates the prefab at the node's position and parents it to the node. It returns
        /// null for a null prefab, and callers that use the result directly depend on a non-null
        /// prefab.
        /// </summary>
        public GameObject SpawnPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                return null;
            }

            Quaternion rot;
            // NOTE: sort of a hack to get around the fact that the change we needed to make
            //  to the portal for the new intro didn't work with the FaceCamera script (because
            //  it is now Y up).
            DungeonEventPreserveRotation desc = prefab.GetComponent<DungeonEventPreserveRotation>();
            // Prefabs carrying DungeonEventPreserveRotation keep their own authored rotation; all
            // others take the node's rotation.
            if (desc != null)
            {
                rot = prefab.transform.rotation;
            }
            else
            {
                rot = cachedTransform.rotation;
            }

            GameObject obj = (GameObject)GameObject.Instantiate(prefab, 
                                                                cachedTransform.position,
                                                                rot,
                                                                cachedTransform);

            // Forced active so the instance appears even if the prefab asset was saved inactive.
            obj.SetActive(true);

            return obj;
        }

        #endregion

        #region ISaveable Functions

        /// <summary>
        /// Snapshots the node's placement flag and identifiers; FromSaveState reverses this.
        /// </summary>
        public BaseSaveState ToSaveState()
        {
            return new SaveState(this)
            {
                isUsed = isUsed,
                shrineDefName = shrineDefName,
                craftingStationRecordId = craftingStationRecordId
            };
        }

        /// <summary>
        /// Rebuilds node content from a save. It ignores states of other types and unused nodes. A
        /// shrine name takes priority over a crafting-station record id, and the record id is only
        /// read when the name is Blank.
        /// </summary>
        public void FromSaveState(BaseSaveState bss)
        {
            SaveState state = bss as SaveState;
            if (state != null)
            {
                this.isUsed = state.isUsed;
                if (isUsed)
                {
                    this.shrineDefName = state.shrineDefName;
                    // Shrine lookup runs in a fixed order: the required list, then the random
                    // list, then the island's linked and unstable portal prefabs. The first prefab
                    // whose name equals shrineDefName wins.
                    if (!this.shrineDefName.Blank())
                    {
                        // With no director params, no lookup or spawn happens, but the isUsed
                        // value restored above is kept.
                        if (DungeonDirector.Instance.directorParams != null)
                        {
                            DungeonDirectorParams.ShrineParams.ShrineDefinition shrineDef = null;
                            DungeonDirectorParams.ShrineParams shrineParams = DungeonDirector.Instance.directorParams.shrineParams;
                            // Each required definition's own prefab is checked first, then each of
                            // its companion shrines. bFoundIt carries a companion match out of the
                            // inner loop so the outer loop also stops.
                            foreach (DungeonDirectorParams.ShrineParams.ShrineDefinition def in shrineParams.requiredShrineList)
                            {
                                bool bFoundIt = false;
                                if (def.prefab != null && def.prefab.name == this.shrineDefName)
                                {
                                    shrineDef = def;
                                    bFoundIt = true;
                                    break;
                                }
                                else if (def.companionShrines != null && def.companionShrines.Count > 0)
                                {
                                    foreach (DungeonDirectorParams.ShrineParams.CompanionShrineParams compDef in def.companionShrines)
                                    {
                                        if (compDef.prefab != null && compDef.prefab.name == this.shrineDefName)
                                        {
                                            // A companion match is wrapped in a new
                                            // ShrineDefinition built from the companion params, so
                                            // the spawn code below handles both kinds in the same
                                            // way.
                                            shrineDef = new DungeonDirectorParams.ShrineParams.ShrineDefinition(compDef);
                                            bFoundIt = true;
                                            break;
                                        }
                                    }
                                }
                                if (bFoundIt)
                                    break;
                            }

                            if (shrineDef == null)
                            {
                                // Same search over the random shrine list, reached only when the
                                // required list had no match.
                                foreach (DungeonDirectorParams.ShrineParams.ShrineDefinition def in shrineParams.randomShrineList)
                                {
                                    bool bFoundIt = false;
                                    if (def.prefab != null && def.prefab.name == this.shrineDefName)
                                    {
                                        shrineDef = def;
                                        break;
                                    }
                                    else if (def.companionShrines != null && def.companionShrines.Count > 0)
                                    {
                                        foreach (DungeonDirectorParams.ShrineParams.CompanionShrineParams compDef in def.companionShrines)
                                        {
                                            if (compDef.prefab != null && compDef.prefab.name == this.shrineDefName)
                                            {
                                                shrineDef = new DungeonDirectorParams.ShrineParams.ShrineDefinition(compDef);
                                                bFoundIt = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (bFoundIt)
                                        break;
                                }
                            }

                            if (shrineDef == null)
                            {
                                // Check Portals
                                DungeonLayoutParams.IslandRegionParams islandParams = DungeonMaster.Instance.currentDungeon.m_dungeonLayoutParams.islandParams;
                                // Portals are not in the shrine lists. When the name matches the
                                // linked portal prefab (checked first) or the unstable one, a
                                // definition is built for it.
                                GameObject portalPref = null;
                                if (islandParams.linkedPortalPrefab != null && islandParams.linkedPortalPrefab.name == this.shrineDefName)
                                {
                                    portalPref = islandParams.linkedPortalPrefab;
                                }
                                else if (islandParams.unstablePortalPrefab != null && islandParams.unstablePortalPrefab.name == this.shrineDefName)
                                {
                                    portalPref = islandParams.unstablePortalPrefab;
                                }

                                if (portalPref != null)
                                {
                                    // A synthetic Portal definition that spans the whole critical
                                    // path (0 to 100 percent) and allows 99 uses, so the spawn
                                    // step below can treat it like any shrine.
                                    shrineDef = new DungeonDirectorParams.ShrineParams.ShrineDefinition
                                    {
                                        minPercentageOfCriticalPath = 0,
                                        maxPercentageOfCriticalPath = 100,
                                        prefab = portalPref,
                                        type = DungeonDirectorParams.EShrineType.Portal,
                                        maxUses = 99
                                    };
                                }
                            }

                            if (shrineDef != null)
                            {
                                // Placeholders are hidden before the spawn, so the restored
                                // shrine, which becomes a child of this node, stays visible.
                                DeactivatePlaceholderVisuals();
                                GameObject shrine = SpawnPrefab(shrineDef.prefab);
                                if (shrineDef.type == DungeonDirectorParams.EShrineType.Portal)
                                {
                                    // Since we are recreating a portal at this node, we need to set the occupiedRoom
                                    //  and possibly set isUsable to false.
                                    Portal portal = shrine.GetComponentInChildren<Portal>();
                                    // The recreated portal has no room yet, so it is pointed at
                                    // the Room that encloses this node.
                                    portal.occupiedRoom = gameObject.GetComponentInParent<Room>();
                                    // Portals whose target type is Selection are restored as
                                    // unusable.
                                    if (portal.portalTargetType == Portal.EPortalTarget.Selection)
                                    {
                                        portal.isUsable = false;
                                    }
                                }
                            }
                            else
                            {
                                // When the saved name matches nothing, the node reverts to unused
                                // and the name is cleared, so a later save writes it as empty.
                                isUsed = false;
                                shrineDefName = null;
                            }
                        }
                    }
                    else if (!state.craftingStationRecordId.Blank())
                    {
                        // Crafting-station branch: the director's random spawn table prefab is
                        // spawned under this node, then bound to the saved resource record.
                        this.craftingStationRecordId = state.craftingStationRecordId;
                        if (DungeonDirector.Instance.directorParams != null)
                        {
                            DeactivatePlaceholderVisuals();
                            DungeonDirectorParams.CraftingStationParams craftingStationParams = DungeonDirector.Instance.directorParams.craftingStationParams;
                            GameObject resourceTableObj = SpawnPrefab(craftingStationParams.craftingStationRandomSpawnTable.gameObject);
                            ResourceSpawnTable table = resourceTableObj.GetComponent<ResourceSpawnTable>();
                            if (table != null)
                            {
                                gameObject.SetActive(true);
                                // The record is looked up by the saved id, AddRefResources is
                                // called on it, and it is assigned to the spawned table so the
                                // table uses the saved resources.
                                ResourceRecord rr = BaseRecord<ResourceRecord>.Find(this.craftingStationRecordId);
                                rr.AddRefResources();
                                table.record = rr;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serialized form of a node. Read and Write must keep the same field order: base data, the
        /// bool, then the two strings only when isUsed is true.
        /// </summary>
        public class SaveState : BaseSaveState
        {
            public bool isUsed;
            public string craftingStationRecordId = string.Empty;
            public string shrineDefName = string.Empty;

            public SaveState(MonoBehaviour beh) : base(beh) { }

            public SaveState(string id) : base(id) { }

            /// <summary>
            /// Reading mirrors Write. The strings are present only when the flag was written as
            /// true; otherwise the fields keep their current values.
            /// </summary>
            public override void Read(SaveFileReader sfr)
            {
                base.Read(sfr);
                this.isUsed = sfr.ReadBool();
                if (isUsed)
                {
                    this.shrineDefName = sfr.ReadString();
                    this.craftingStationRecordId = sfr.ReadString();
                }
            }

            /// <summary>
            /// An unused node writes only its base data and a false flag, so both identifiers are
            /// dropped for it.
            /// </summary>
            public override void Write(SaveFileWriter sfw)
            {
                base.Write(sfw);
                sfw.WriteBool(this.isUsed);
                if (isUsed)
                {
                    sfw.WriteString(this.shrineDefName);
                    sfw.WriteString(this.craftingStationRecordId);
                }
            }

            /// <summary>
            /// Returns the state to unused with an empty shrine name.
            /// </summary>
            public override void Reset()
            {
                base.Reset();
                this.isUsed = false;
                this.shrineDefName = string.Empty;
            }
        }

        #endregion
    }
}
