/*
 * Copies the visited FsmBool, which Reset defaults to true, into the assigned node's isVisited,
 * then finishes at once.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Set the visited state of a map node")]
	public class WorldMapSetMapNodeVisited : FsmStateAction
	{
		[RequiredField]
		public MapNode node;
		public FsmBool visited;
	
		public override void Reset()
		{
			base.Reset();

			node = null;
			visited = true;
		}

		public override void OnEnter()
		{
			node.isVisited = visited.Value;

			Finish();
		}
	}
}
