/*
 * Picks one lore piece by random roll and spawns its dungeon prefab as a child of this object,
 * handing the record to the prefab's LoreDispenser. hasSpawned makes both steps happen at most
 * once. Select must run before Spawn: an empty roll clears the record and marks the table as
 * spawned, so a later Spawn creates nothing. Every Spawn call still raises dungeonRoomChanged.
 */
using UnityEngine;

namespace BC
{
    public class LoreSpawnTable : RecordSelectionTable<LoreRecord>, ISpawningTable
    {
        public LoreDispenser loreContainerComponent { get; private set; }

        private bool hasSpawned = false;

        override public void Select()
        {
            if (!hasSpawned)
            {
                string lorePieceId = RollSelection(null);
                if (lorePieceId == null || lorePieceId.Blank())
                {
                    record = null;
                    hasSpawned = true;
                    return;
                }

                record = LoreRecord.Find(lorePieceId);
                // Takes a resource reference on the chosen record so its prefab is available when
                // Spawn instantiates it.
                record.AddRefResources();
            }
        }

        public void Spawn()
        {
            if (!hasSpawned)
            {
                LoreRecord loreRecord = record as LoreRecord;

                GameObject loreDispenserGO = GameObject.Instantiate(loreRecord.dungeonPrefab.asset);

                // reset local position and orientation after becoming a child
                Transform loreDispenserTransform = loreDispenserGO.transform;
                // Assigning Transform.parent keeps the world pose, so the prefab's own local pose
                // is saved here and restored afterwards, placing it relative to this table.
                Vector3 localPos = loreDispenserTransform.localPosition;
                Quaternion localOrientation = loreDispenserTransform.localRotation;
                loreDispenserTransform.parent = transform;
                loreDispenserTransform.localPosition = localPos;
                loreDispenserTransform.localRotation = localOrientation;

                // GetComponentInChildren also searches the root object itself.
                LoreDispenser loreDispenser = loreDispenserGO.GetComponentInChildren<LoreDispenser>();
                loreDispenser.SetLoreRecord(loreRecord);

                hasSpawned = true;
            }

            // Raised on every call, even when nothing was spawned.
            SimpleEventSystem.Instance.NotifyEvent("dungeonRoomChanged");
        }
    }
}
