/*
 * Sets isActive to setActive on every world-map node that passes HasTags for the split nodeTags,
 * then finishes. When setActive is null, nothing changes.
 */
using BC;
using System;
using System.Linq;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Set the state of some nodes.")]
	public class WorldMapSetNodeState : FsmStateAction
	{
		[Tooltip("Comma-separated list of map node tags.")]
		public string nodeTags;
		public FsmBool setActive;

		public override void Reset()
		{
			nodeTags = string.Empty;
		}

		public override void OnEnter()
		{
			if (setActive != null)
			{
				// The where clause reads isActive, so ToArray collects the matches before the loop
				// changes that flag.
				var nodes = (from node in WorldMap.current.mapNodes
							 where node.HasTags(nodeTags.Split(',')) && node.isActive != setActive.Value
							select node).ToArray();

				foreach (MapNode node in nodes)
					node.isActive = setActive.Value;
			}

			Finish();
		}
	}
}
