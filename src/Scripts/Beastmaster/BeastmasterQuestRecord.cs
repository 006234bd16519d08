/*
 * Holds a Beastmaster quest loaded from CSV through BaseRecord: level gates, a target fighter,
 * rewards and three UI sprites. Once loading finishes, OnCreationComplete resolves the title and
 * description keys and takes a reference on each sprite that was set.
 */
using System.Collections.Generic;

namespace BC
{
    public class BeastmasterQuestRecord : BaseRecord<BeastmasterQuestRecord>
    {
        public LocString title;
        public LocString description;

        public int levelUnlocked;
        public int targetLevel;

        public ResourceRef<UnityEngine.Sprite> portrait1;
        public ResourceRef<UnityEngine.Sprite> portrait2;
        public ResourceRef<UnityEngine.Sprite> areaBG;

        public FighterRecord target;

        public ItemRecord itemReward;
        public int goldReward;
        public int shadowCoinReward;

        public override void OnCreationComplete()
        {
            base.OnCreationComplete();
            title = CreateLocString("title");
            description = CreateLocString("description");

            // This runs after all records have loaded, so the sprite refs have already been
            // assigned from their columns.
            AddRefUIResources();
        }

        public void AddRefUIResources()
        {
            foreach (var item in this.GetUIReferencedResources())
            {
                // A sprite whose CSV cell was empty is never assigned by BaseRecord, so it stays
                // null and is skipped here.
                if (item != null)
                    item.AddRef();
            }
        }
      
        public IEnumerable<ResourceRefBase> GetUIReferencedResources()
        {
            yield return portrait1;
            yield return portrait2;
            yield return areaBG;
        }
    }
}
