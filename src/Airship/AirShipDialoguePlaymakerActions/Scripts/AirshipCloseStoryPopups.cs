using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Close Story Popups")]
	public class CloseStoryPopups : FsmStateAction
	{
		public override void OnEnter()
		{
			// somehow, quests always auto close at some point, so I might as well throw code hacks here
			if( Fsm.GameObject.name == "node-harmsway-beastmaster-1" && Singleton<GameState>.Instance.GetObjectiveState("speak-beastmaster") != ObjectiveRecord.State.Complete )
			{
				Finish();
				return;
			}
			BehaviourSingleton<StoryPopupManager>.Instance.Close();
			Finish();
		}
	}
}
