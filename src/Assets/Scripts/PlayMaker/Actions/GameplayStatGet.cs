/*
 * Reads a gameplay stat from the game state into an FsmInt and finishes at once; null or empty
 * object ids are passed on as empty strings.
 */
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Get the value of a gameplay stat")]
	public class GameplayStatGet : FsmStateAction
	{
		public override void Reset()
		{
			eventID = null;
			objectID = null;
			secondObjectID = null;
			value = 1;
		}

		public override void OnEnter()
		{
			// Nothing is read when no variable is bound.
			if (value != null)
			{
				// The second object id is used only together with the first; an empty objectID
				// with secondObjectID set looks up eventID with both ids empty.
				if (!System.String.IsNullOrEmpty(objectID) && !System.String.IsNullOrEmpty(secondObjectID))
				{
					value.Value = Singleton<GameState>.Instance.GetGameplayStat(eventID, objectID, secondObjectID);
				}
				else if (!System.String.IsNullOrEmpty(objectID))
				{
					value.Value = Singleton<GameState>.Instance.GetGameplayStat(eventID, objectID, string.Empty);
				}
				else
				{
					value.Value = Singleton<GameState>.Instance.GetGameplayStat(eventID, string.Empty, string.Empty);
				}
			}
			
			base.Finish();
		}

		[RequiredField]
		[Tooltip("Event Id.")]
		public string eventID;

		[Tooltip("Object Id.")]
		public string objectID;

		[Tooltip("Second Object Id.")]
		public string secondObjectID;

		[UIHint(UIHint.Variable)]
		[RequiredField]
		[Tooltip("Store the value of the gameplay stat.")]
		public FsmInt value;
	}
}
