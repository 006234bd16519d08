/*
 * Hooks a region battle into the world map. It flags the map as in combat early, activates the
 * region's combat scene, and reports loading done from the map's completion flag. It also saves
 * the world map state in the final step and clears the combat flag after the fight.
 */
namespace BC
{
	class WorldBattleTransitionCallbacks : BattleTransition.Callbacks
	{
	    MapRegionRecord     mapRegionRecord     { get; set; }
        MapNode             node                { get; set; }

		public WorldBattleTransitionCallbacks(MapRegionRecord mrr, MapNode _node)
		{
            mapRegionRecord = mrr;
            node = _node;
		}

        public override void EarlyCallback()
        {
            WorldMap.current.inCombat = true;
        }

        public override void LoadBattleCallback()
        {
            WorldMap.current.ActivateRegionCombatScene(mapRegionRecord);
        }

        public override bool IsLoadComplete()
        {
            return WorldMap.current.activateCombatSceneComplete;
        }

        public override void FinalCallback()
        {
            Singleton<GameState>.Instance.SaveWorldMapState();
        }

        public override void PostCombatCallback()
        {
            WorldMap.current.inCombat = false;
        }
	}
}
