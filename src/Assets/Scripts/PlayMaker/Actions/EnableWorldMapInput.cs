/*
 * Turns world map player input on or off from the enable field and finishes at once; when no world
 * map player exists, nothing changes.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Turn on or off player input in the worldmap. (Used for scripted sequences.)")]
	public class EnableWorldMapInput : FsmStateAction
	{
		public override void Reset()
		{
		}
		
		public override void OnEnter()
		{
			if (WorldMapPlayer.Exists)
			{
				WorldMapPlayer.Instance.inputEnabled = this.enable;
			}
			
			base.Finish();
		}

		public override void OnUpdate()
		{
			base.OnUpdate();
		}
		
		[Tooltip("input on or off?")]
		public bool enable;
	}
}
