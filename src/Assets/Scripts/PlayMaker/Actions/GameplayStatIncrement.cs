/*
 * Adds incrementBy to the gameplay stat named by the event and object ids, passes the ids through
 * exactly as set, and finishes at once.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Increment a gameplay stat")]
	public class GameplayStatIncrement : FsmStateAction
	{
		public override void Reset()
		{
			eventID = null;
			objectID = null;
			secondObjectID = null;
			// Reset makes the default step 1.
			incrementBy = 1;
		}

		public override void OnEnter()
		{
			Singleton<GameState>.Instance.IncreaseGameplayStat(eventID, objectID, secondObjectID, incrementBy.Value);
			base.Finish();
		}

		[RequiredField]
		[Tooltip("Event Id.")]
		public string eventID;

		[Tooltip("Object Id.")]
		public string objectID;

		[Tooltip("Second Object Id.")]
		public string secondObjectID;

		[RequiredField]
		[Tooltip("Amount to increment the stat by.")]
		public FsmInt incrementBy;
	}
}
