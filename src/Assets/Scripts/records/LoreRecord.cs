/*
 * Defines a single lore entry with a localized name and description and a dungeon prefab
 * reference. It also wraps the entry in a runtime instance that carries its lore state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BC
{
    public class LoreRecord : BaseRecord<LoreRecord>
    {
        public LocString name;
        public LocString desc;
        public ResourceRef<GameObject> dungeonPrefab;

        public LoreRecord()
		{}

        public override IEnumerable<ResourceRefBase> GetReferencedResources()
        {
            yield return dungeonPrefab;
        }

        public override void OnCreationComplete()
        {
            name = CreateLocString("name");
            desc = CreateLocString("desc");
        }
    }

    public class LoreInstance
    {
        /// <summary>
        /// Only this id constructor sets state to Locked; the record constructor leaves it unset.
        /// </summary>
        public LoreInstance(string loreId)
        {
            record = BaseRecord<LoreRecord>.Find(loreId);
            state = ELoreState.Locked;
        }

        public LoreInstance(LoreRecord loreRecord)
        {
            record = loreRecord;
        }

        public LoreRecord record { get; private set; }
        public ELoreState state { get; set; }
    }

}
