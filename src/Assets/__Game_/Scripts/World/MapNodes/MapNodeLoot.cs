/*
 * Saved random loot for a map node: a prefab path, an item level, turns and a tag. TakeAll clones
 * the prefab and rolls its ItemLoot at itemLevel until it yields items or 1000 tries pass. It then
 * gives everything to the game inventory and destroys the clone.
 */
using System;
using UnityEngine;

namespace BC
{
	public class MapNodeLoot : ISaveState
    {
		public string   tag                  = string.Empty;
		public string   itemLootPrefabPath   = null;
		public int      turnsLeft            = 0;
        public int      itemLevel            = 0;

        /// <summary>
        /// Reset leaves itemLootPrefabPath null, so a path must be set or read before TakeAll.
        /// </summary>
        public MapNodeLoot()
        {
            Reset();
        }

        public void TakeAll()
        {
            var prefabTemplate = Resources.Load<GameObject>(itemLootPrefabPath);
            if (prefabTemplate == null)
            {
                throw new Exception(string.Format("Can't find ItemLoot prefab {0}", itemLootPrefabPath));
            }
            // The whole prefab instance is cloned here and destroyed at the end, so rolled items
            // never land on the loaded asset.
            GameObject lootInstance = UnityEngine.Object.Instantiate(prefabTemplate);
            ItemLoot lootTemplate = lootInstance.GetComponent<ItemLoot>();
            if (lootTemplate == null)
            {
                throw new Exception(string.Format("Prefab {0} doesn't have ItemLoot component", itemLootPrefabPath));
            }
            ItemLootOptionalParams itemLootOptionalParams = new ItemLootOptionalParams();
            itemLootOptionalParams.itemLevel = itemLevel;
			int numTries = 0;
			while(lootTemplate.items.Count == 0)
			{
				if(numTries++ >= 1000)
				{
					Debug.LogError("Tried 1000 rolls and could not get loot from " + itemLootPrefabPath + "! Investigate!!!");
					break;
				}
				lootTemplate.GenerateLoot(itemLootOptionalParams);
			}
            lootTemplate.TakeAll(Singleton<GameState>.Instance.inventory);
            UnityEngine.Object.Destroy(lootInstance);
        }

        public void Reset()
        {
			tag = string.Empty;
			itemLootPrefabPath = null;
			turnsLeft = 0;
            itemLevel = 0;
		}

        /// <summary>
        /// Same order as Read: tag, path, turns, level.
        /// </summary>
        public void Write(SaveFileWriter sfw)
        {
			sfw.WriteString(tag);
			sfw.WriteString(itemLootPrefabPath);
            sfw.WriteInt(turnsLeft);
            sfw.WriteInt(itemLevel);
        }

        public void Read(SaveFileReader sfr)
        {
            tag = sfr.ReadString();
            itemLootPrefabPath = sfr.ReadString();
            turnsLeft = sfr.ReadInt();
            itemLevel = sfr.ReadInt();
        }
    }
}
