/*
 * Item container whose loot is assigned by the director. Taking everything also sends a
 * roomInfoEvent marked resourceLoot.
 */
using UnityEngine;
using BC;

namespace BCDungeon
{
    public class ResourceContainer : ItemContainer
    {
        protected override void Awake()
        {
            // Set before base.Awake runs, so the base setup sees it.
            directorAssignedLoot = true;
            base.Awake();
        }

        public override void TakeAll(bool forceTakeEffects = false)
        {
            base.TakeAll(forceTakeEffects);
            var gc = new GenericContainer();
            gc.Set("resourceLoot", true);
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("roomInfoEvent", gc);
        }
    }
}
