/*
 * Removes the tags listed in removeRegionTags from every node in the current world map that lies
 * in one of the listed regions and passes HasTags for the split nodeTags, then finishes.
 */
using System.Linq;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Removes special region tags from map nodes to determine what spawns in them.")]
	public class WorldMapRemoveRegionTags : FsmStateAction
	{
		[Tooltip("Comma-separated list of map node tags; if filled, only map nodes with ALL these tags will be considered")]
		public string nodeTags;
		[Tooltip("Comma-separated list of region ids; if filled, only map nodes within these regions will be considered")]
		public string regionIds;
		[Tooltip("Comma separated list of tags to remove to the found nodes.")]
		public string removeRegionTags;

		public override void Reset()
		{
			nodeTags = string.Empty;
			regionIds = string.Empty;
			removeRegionTags = string.Empty;
		}

		public override void OnEnter()
		{
			// Trim then Split: an empty regionIds yields one empty entry, which becomes null so
			// the region filter accepts every region.
			string[] regionsArray = regionIds.Trim().Split(',');
			if (regionsArray.Length == 0 || (regionsArray.Length == 1 && string.IsNullOrEmpty(regionsArray[0])))
				regionsArray = null;

			string[] tagsArray = nodeTags.Split(',');

			string[] removeTagsArray = removeRegionTags.Split(',');

			// A node's region is compared by regionRecord.id with exact string equality, so a
			// listed id such as " b" with a leading space would not match "b".
			var nodes = (from node in BC.WorldMap.current.mapNodes
						 where (regionsArray == null || regionsArray.Contains(node.regionRecord.id)) && node.HasTags(tagsArray)
						 select node);

			foreach (var node in nodes)
				node.RemoveRegionTags(removeTagsArray);

			Finish();
		}
	}
}
