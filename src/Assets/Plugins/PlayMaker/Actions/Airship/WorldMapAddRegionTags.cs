/*
 * Adds addRegionTags to every node on the current world map that lies in one of the listed regions
 * and passes HasTags for nodeTags.
 */
using System.Linq;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Add special region tags to map nodes to determine what spawns in them.")]
	public class WorldMapAddRegionTags : FsmStateAction
	{
		[Tooltip("Comma-separated list of map node tags; if filled, only map nodes with ALL these tags will be considered")]
		public string nodeTags;

		[Tooltip("Comma-separated list of region ids; if filled, only map nodes within these regions will be considered")]
        public string regionIds;

        [Tooltip("Comma separated list of tags to add to the found nodes.")]
        public string addRegionTags;

		public override void Reset()
		{
			this.nodeTags = string.Empty;
			this.regionIds = string.Empty;
			this.addRegionTags = string.Empty;
		}

		public override void OnEnter()
		{
            // A blank regionIds becomes [""], which is then turned into null, meaning any region.
            // For example, "r1,r2" gives two ids. Only the ends are trimmed, so "r1, r2" gives
            // "r1" and " r2".
            string[] regionsArray = regionIds.Trim().Split(',');
            if (regionsArray.Length == 0 || (regionsArray.Length == 1 && string.IsNullOrEmpty(regionsArray[0])))
            {
                regionsArray = null;
            }

            // nodeTags gets no blank check; an empty value reaches HasTags as [""].
            string[] tagsArray = nodeTags.Split(',');

            string[] tags = addRegionTags.Split(',');

            // Where is lazy, so the filter runs during the foreach below.
            var mapNodes = BC.WorldMap.current.mapNodes.Where(node =>
            {
                return (regionsArray == null || regionsArray.Contains(node.regionRecord.id)) && node.HasTags(tagsArray);
            });

            foreach(var node in mapNodes) {
                node.AddRegionTags(tags);
            }
			
			Finish();
		}
	}
}
