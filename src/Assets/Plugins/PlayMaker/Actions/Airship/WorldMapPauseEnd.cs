/*
 * Resumes world map events and input through SetWorldMapPause(false) and finishes, undoing
 * WorldMapPauseBegin.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Pause World Map Events and Input")]
	public class WorldMapPauseEnd : FsmStateAction
	{
		public override void OnEnter()
		{
			BC.WorldMap.current.SetWorldMapPause(false);
			Finish();
		}
	}
}
