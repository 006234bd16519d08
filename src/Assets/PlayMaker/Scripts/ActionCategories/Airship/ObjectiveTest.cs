/*
 * Reads an objective's state from the game state and sends the event mapped to it: locked, active,
 * awaiting completion or complete. With everyFrame off, it tests once and finishes. With it on,
 * the action stays running and repeats the test on every update, so a later state change sends its
 * event.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Sends Events based on Objective state.")]
	public class ObjectiveTest : FsmStateAction
	{
		[Tooltip("The id of the Objective to test.")]
		public string objectiveID;

		[Tooltip("Event to send if the objective is Locked.")]
		public FsmEvent isLocked;

		[Tooltip("Event to send if the objective is Active.")]
		public FsmEvent isActive;

		[Tooltip("Event to send if the objective is Awaiting Completion.")]
		public FsmEvent isAwaitingCompletion;

		[Tooltip("Event to send if the objective is Complete.")]
		public FsmEvent isComplete;

		[Tooltip("Repeat every frame while the state is active.")]
		public bool everyFrame;

		public override void Reset()
		{
			objectiveID = string.Empty;
			isLocked = isActive = isComplete = null;
		}

		public override void OnEnter()
		{
			DoTest();

			// Leaving the action unfinished is what keeps OnUpdate being called each frame.
			if( !everyFrame )
			{
				Finish();
			}
		}

		/// <summary>
		/// Shared by OnEnter and OnUpdate so that both paths map states to events identically.
		/// </summary>
		private void DoTest()
		{
			ObjectiveRecord.State state = GameState.Instance.GetObjectiveState( objectiveID );

			// Any state value outside these four cases sends no event.
			switch(state)
			{
				case ObjectiveRecord.State.Locked:
					Fsm.Event( isLocked );
				break;

				case ObjectiveRecord.State.Active:
					Fsm.Event( isActive );
				break;

				case ObjectiveRecord.State.AwaitingCompletion:
					Fsm.Event( isAwaitingCompletion );
				break;

				case ObjectiveRecord.State.Complete:
					Fsm.Event( isComplete );
				break;
			}
		}
		
		public override void OnUpdate()
		{
			DoTest();
		}

	}
}
