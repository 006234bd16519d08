/*
 * Holds a lore chain definition, with its ordered lore pieces and rewards, plus a runtime wrapper
 * that tracks the chain's unlock state and whether it is active. OnCreationComplete fills the
 * display strings after loading.
 */
using System.Collections.Generic;

namespace BC
{
    public class LoreChainRecord : BaseRecord<LoreChainRecord>
    {
        public LocString dungeonName;
        public LocString title;
        public List<LoreRecord> lorePieces = new List<LoreRecord>();
        public int sortingWeight;

        public string dungeonId;

        public int goldReward;
        public int xpReward;
        public AwardablePerkPointRecord perkPointsReward;

        public List<ItemRecord> itemRewards = new List<ItemRecord>();

        public LoreChainRecord()
        { }

        /// <summary>
        /// Yields the lore pieces first, then the item rewards. The perk point reward is not
        /// included.
        /// </summary>
        public override IEnumerable<BaseRecordType> GetReferencedRecords()
        {
            foreach (LoreRecord loreRecord in lorePieces)
            {
                yield return loreRecord;
            }
            foreach (ItemRecord itemRecord in itemRewards)
            {
                yield return itemRecord;
            }
        }
        
        public override void OnCreationComplete()
        {
            // A blank dungeon id uses the world string. Otherwise the key is built as Dungeon/
            // followed by the id.
            dungeonName = dungeonId.Blank() ? new LocString("Global/world") : new LocString(string.Format("Dungeon/{0}", dungeonId));
            title = CreateLocString("title");
        }
    }


    public class LoreChainInstance
    {
        /// <summary>
        /// Looks the record up by id and starts the chain as Locked. The record constructor below
        /// does not set state.
        /// </summary>
        public LoreChainInstance(string id)
        {
            record = BaseRecord<LoreChainRecord>.Find(id);
            state = ELoreState.Locked;
        }

        public LoreChainInstance(LoreChainRecord loreChainRecord)
        {
            record = loreChainRecord;
        }

        public LoreChainRecord record { get; private set; }
        public ELoreState state { get; set; }
        public bool isActive { get; set; }
    }
}
