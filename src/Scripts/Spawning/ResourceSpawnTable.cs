/*
 * Component that picks a resource record once and spawns that record's dungeon prefab under its
 * own transform. Select must run before Spawn: it rolls a selection, and a blank roll clears the
 * record and marks the table as spawned, so Spawn then creates nothing. After one real spawn,
 * hasSpawned blocks any repeat, but Spawn still raises dungeonRoomChanged on every call.
 */
using UnityEngine;

namespace BC
{
    public class ResourceSpawnTable : RecordSelectionTable<ResourceRecord>, ISpawningTable
    {
        /// <summary>
        /// Shared by Select and Spawn; once true, neither rolls nor instantiates again.
        /// </summary>
        private bool hasSpawned;

        public override void Select()
        {
            if(!hasSpawned)
            {
                string selection = RollSelection();
                if(selection == null || selection.Blank())
                {
                    //don't spawn
                    record = null;
                    hasSpawned = true;
                    return;
                }

                // The record is looked up by the rolled id, and its resources are referenced
                // before Spawn uses them.
                record = BaseRecord<ResourceRecord>.Find(selection);
                record.AddRefResources();
            }
        }

        public void Spawn()
        {
            if(!hasSpawned)
            {
                GameObject dungeonObject = GameObject.Instantiate(record.dungeonPrefab.asset);

                //Need to match transform to current to fix issues in editor
                Transform goTransl = dungeonObject.transform;
                // Setting parent keeps the world pose, so the prefab's local position and rotation
                // are saved first and restored afterwards. This places the prefab relative to this
                // object.
                Vector3 goPos = goTransl.localPosition;
                Quaternion goRot = goTransl.localRotation;

                goTransl.parent = transform;

                goTransl.localPosition = goPos;
                goTransl.localRotation = goRot;
                
                // Loot is assigned only when the record has a loot prefab, using the ItemContainer
                // on the spawned object.
                if(record.lootPrefab != null)
                {
                    ItemContainer itemCont = dungeonObject.GetComponent<ItemContainer>();
                    itemCont.SetLoot(record.lootPrefab.asset.GetComponent<ItemLoot>());
                }

                hasSpawned = true;
            }
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("dungeonRoomChanged");
        }
    }
}
