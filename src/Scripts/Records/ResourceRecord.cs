/*
 * Record pairing a localized name with a dungeon prefab and a loot prefab. GetReferencedResources
 * yields both prefabs, and the name is built in OnCreationComplete.
 */
using UnityEngine;
using System.Collections;

namespace BC
{
    public class ResourceRecord : BaseRecord<ResourceRecord>
    {
        public LocString name;

        public ResourceRef<GameObject> dungeonPrefab;

        public ResourceRef<GameObject> lootPrefab;

        public override System.Collections.Generic.IEnumerable<ResourceRefBase> GetReferencedResources()
        {
            yield return dungeonPrefab;
            yield return lootPrefab;
        }

        public override void OnCreationComplete()
        {
            name = CreateLocString("name");
        }
    }
}
