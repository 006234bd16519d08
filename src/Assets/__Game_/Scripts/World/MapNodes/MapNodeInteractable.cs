/*
 * Drives an interactable object on a map node: loot to take, a resource, or a PlayMaker event to
 * fire. Spawned state is the hub. Setting isSpawned true activates the object and closes its
 * container, while setting it false stamps despawnTime; Update then hides the object once
 * timeToDespawn has passed and plays a despawn effect once. TakeAll builds or rolls loot into the
 * game inventory and then calls Despawn. Random-loot path, level and turns come from SetRandomLoot
 * or Read, and are cleared by Despawn and Reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BC
{
    public class MapNodeInteractable : MonoBehaviour
    {
        /// <summary>
        /// When true, spawning does not activate the GameObject.
        /// </summary>
        public bool                             isTemp              = false;
        public GameObject                       m_resourceDespawnEffect = null;
        public EMapNodeInteractableType         m_type              = EMapNodeInteractableType.OneTimeLoot;
        public bool                             m_beginSpawned      = false;
        public ItemLoot                         m_oneTimeLoot       = null;
        /// <summary>
        /// Comma-separated item IDs, each granted once on top of the one-time loot. IDs that
        /// ItemRecord.Find cannot resolve are skipped.
        /// </summary>
        public string                           m_specificItems     = null;
        public string                           m_onInteractEventName = null;
        public string                           m_interactLocString = null;
        public Dungeon                          m_dungeon           = null;
        public BCDungeon.DungeonDifficulty      m_dungeonDifficulty;

        public int                      turnsLeft                   { get { return m_turnsLeft; } set { m_turnsLeft = value; } }
        protected float                 despawnTime                 { get; set; }
        protected float                 timeToDespawn               { get; set; }
        protected string                m_itemLootPrefabPath        = string.Empty;
        protected int                   m_turnsLeft                 = 0;
        protected int                   m_itemLevel                 = 0;
        protected bool                  m_isSpawned                 = false;
        protected ItemContainer         itemContainer               { get; set; }
        protected bool                  m_showDespawn               = false;
        protected PlayMakerFSM          fsm                         { get; set; }
        /// <summary>
        /// Side effects run only on a real change. Setting the same value again leaves activation
        /// and despawnTime untouched, so a repeated despawn does not restart the hide timer.
        /// </summary>
        public bool isSpawned
        {
            get { return m_isSpawned; }
            set
            {
                if(m_isSpawned != value)
                {
                    m_isSpawned = value;
                    if(m_isSpawned)
                    {
                        if(!isTemp && gameObject != null)
                            gameObject.SetActive(true);
                        if(itemContainer != null)
                            itemContainer.opened = false;
                    }
                    else
                    {
                        despawnTime = Time.time;
                    }
                }
            }
        }
        public MapNode                  parentNode                  { get; set; }
        public LocString                interactLocString           { get { return _interactLocString; } set { _interactLocString = value; } }
        protected LocString             _interactLocString          = null;

        /// <summary>
        /// Caches the parent MapNode, the FSM and the optional ItemContainer. A found container is
        /// set not to disable its main mesh on start and not to use dungeon data.
        /// </summary>
        void Awake()
        {
            if(!string.IsNullOrEmpty(m_interactLocString))
                _interactLocString = new LocString(m_interactLocString);
            parentNode = GetComponentInParent<MapNode>();
            fsm = GetComponent<PlayMakerFSM>();
            itemContainer = GetComponent<ItemContainer>();
            if(itemContainer != null)
            {
                itemContainer.disableMainMeshOnStart = false;
                itemContainer.useDungeonData = false;
            }
        }

        void Update()
        {
            // Checked every frame while the node is despawned, comparing against despawnTime and
            // timeToDespawn.
            if(!isSpawned && Slomo.HasTimePassedScaled(despawnTime, timeToDespawn))
            {
                // Despawn sets m_showDespawn and this block clears it, so the effect appears once
                // per despawn. The effect is parented to this object's parent, offset by (5, 0,
                // 20) and scaled to 0.8.
                if(m_showDespawn && m_resourceDespawnEffect != null)
                {
                    var go = Instantiate(m_resourceDespawnEffect, transform.parent) as GameObject;
                    go.transform.position = transform.position + new Vector3(5.0f, 0.0f, 20.0f);
                    go.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                    go.gameObject.SetActive(true);
                    m_showDespawn = false;
                }
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Only spawned nodes of the three loot types count as lootable. Any other type falls to
        /// the container-only branch in TakeAll.
        /// </summary>
        public bool CanLoot()
        {
            return isSpawned && (m_type == EMapNodeInteractableType.OneTimeLoot ||
                    m_type == EMapNodeInteractableType.RandomLoot || m_type == EMapNodeInteractableType.Resource);
        }

        public void Spawn()
        {
            isSpawned = true;
        }

        /// <summary>
        /// Stores the data used by the RandomLoot branch of TakeAll and saved by Write. It does not
        /// spawn the node.
        /// </summary>
        public void SetRandomLoot(string path, int itemLevel, int turns)
        {
            m_itemLevel = itemLevel;
            m_itemLootPrefabPath = path;
            m_turnsLeft = turns;
        }

        public void TakeAll()
        {
            if(CanLoot())
            {
                ItemLoot loot = null;
                ItemLootOptionalParams itemLootOptionalParams = null;
                List<ItemRecord> items = null;
                switch(m_type)
                {
                    case EMapNodeInteractableType.Resource:
                    case EMapNodeInteractableType.OneTimeLoot:
                    {
                        // Rolls into a clone of m_oneTimeLoot rather than the referenced object.
                        loot = GameObject.Instantiate(m_oneTimeLoot);
                        if(!string.IsNullOrEmpty(m_specificItems))
                        {
                            items = new System.Collections.Generic.List<ItemRecord>();
                            // IDs are split on commas without trimming, so "a, b" looks up " b"
                            // with its leading space.
                            var ids = m_specificItems.Split(',');
                            foreach (var id in ids)
                            {
                                var item = ItemRecord.Find(id);
                                if (item != null)
                                {
                                    items.Add(item);
                                }
                            }
                        }
                    }   break;
                    case EMapNodeInteractableType.RandomLoot:
                    {
                        // The path comes from SetRandomLoot or Read. A missing prefab or a missing
                        // ItemLoot component throws before anything is granted.
                        var prefabTemplate = Resources.Load<GameObject>(m_itemLootPrefabPath);
                        if (prefabTemplate == null)
                        {
                            throw new Exception(string.Format("Can't find ItemLoot prefab {0}", m_itemLootPrefabPath));
                        }
                        ItemLoot lootTemplate = prefabTemplate.GetComponent<ItemLoot>();
                        if (lootTemplate == null)
                        {
                            throw new Exception(string.Format("Prefab {0} doesn't have ItemLoot component", m_itemLootPrefabPath));
                        }
                        loot = GameObject.Instantiate(lootTemplate);
                        itemLootOptionalParams = new ItemLootOptionalParams();
                        itemLootOptionalParams.itemLevel = m_itemLevel;
                    }   break;
                }

                if (loot != null)
                {
                    var numTries = 0;
                    // Rerolls until at least one item exists, giving up after 1000 attempts with
                    // an error. TakeAll then moves whatever was rolled, possibly nothing.
                    while (loot.items.Count == 0)
                    {
                        if (numTries++ >= 1000)
                        {
                            Debug.LogError("Tried 1000 rolls and could not get loot from " + loot.name + "! Investigate!!!");
                            break;
                        }
                        loot.GenerateLoot(itemLootOptionalParams);
                    }
                    loot.TakeAll(Singleton<GameState>.Instance.inventory);
                }
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        Singleton<GameState>.Instance.inventory.CreateItem(item, 1, true, true);
                    }
                }
                // With no container, the object hides on the next Update check. With a container,
                // its contents are also taken and hiding waits 4 seconds.
                timeToDespawn = 0.0f;
                if(itemContainer != null)
                {
                    itemContainer.TakeAll(true);
                    itemContainer.opened = true;
                    timeToDespawn = 4.0f;
                }
                Despawn();
            }
            else if(itemContainer != null && isSpawned)
            {
                // This branch covers a spawned node that is not a loot type but has a container.
                // The container empties with false instead of true and the node despawns, reusing
                // the previous timeToDespawn.
                itemContainer.TakeAll(false);
                itemContainer.opened = true;
                Despawn();
            }
        }

        public void Interact()
        {
            if(fsm != null && !m_onInteractEventName.Blank())
                fsm.SendEvent(m_onInteractEventName);
        }

        /// <summary>
        /// Clears random-loot data, marks the node despawned and queues the despawn effect. If the
        /// player stands on the parent node, the player's node interactions are flagged dirty.
        /// </summary>
        public void Despawn()
        {
            m_itemLootPrefabPath = string.Empty;
            m_turnsLeft = 0;
            m_itemLevel = 0;
            isSpawned = false;
            m_showDespawn = true;
            if(parentNode != null && parentNode.playerOnNode)
            {
                BehaviourSingleton<WorldMapPlayer>.Instance.SetNodeInteractsDirty();
            }
        }

        /// <summary>
        /// Returns to the inspector start state: spawned only if m_beginSpawned, with random-loot
        /// data cleared.
        /// </summary>
        public void Reset()
        {
            isSpawned = m_beginSpawned;
            m_turnsLeft = m_beginSpawned ? -1 : 0;
            m_itemLootPrefabPath = string.Empty;
            m_turnsLeft = 0;
            m_itemLevel = 0;
        }

        /// <summary>
        /// Field order is bool, string, int, int, and must match Read.
        /// </summary>
        public void Write(SaveFileWriter sfw)
        {
            sfw.WriteBool(m_isSpawned);
            sfw.WriteString(m_itemLootPrefabPath);
            sfw.WriteInt(m_turnsLeft);
            sfw.WriteInt(m_itemLevel);
        }

        public void Read(SaveFileReader sfr)
        {
            // Goes through the isSpawned setter. A restored spawned node is activated, and one
            // that flips from spawned to despawned starts its hide timer.
            isSpawned = sfr.ReadBool();
            m_itemLootPrefabPath = sfr.ReadString();
            m_turnsLeft = sfr.ReadInt();
            m_itemLevel = sfr.ReadInt();
        }
    }
}
