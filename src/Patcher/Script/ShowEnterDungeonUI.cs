/*
 * Shows the dungeon info panel for the given dungeon, optionally waiting for it to close. Without
 * a current panel it finishes at once, and with waitUntilClosed off it finishes right after
 * showing.
 */
namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Shows Dungeon Info for supplied dungeon template.")]
	public class ShowEnterDungeonUI : FsmStateAction
	{
		[Tooltip ("Dungeon template to enter")]
		public Dungeon dungeon;
		public bool waitUntilClosed;

		public override void Reset()
		{
			dungeon = null;
			waitUntilClosed = false;
		}

		public override void OnEnter()
		{
			if (BC.DungeonInfoUI.current != null)
			{
				BC.DungeonInfoUI.current.Show (dungeon);
				if (!waitUntilClosed)
					Finish ();
			}
			else
			{
				Finish ();
			}
		}

		public override void OnUpdate()
		{
			base.OnUpdate ();
			// Also ends if the panel is destroyed while waiting.
			if (BC.DungeonInfoUI.current == null || !BC.DungeonInfoUI.current.isShown)
			{
				Finish ();
			}
		}
	}
}
