/*
 * Plays a dungeon speech bubble over a game object, falling back to the FSM's own object and
 * optionally to a named child of it. The action refuses to run outside a dungeon. The text is
 * localized with a raw fallback and trimmed, then passed to the dungeon dialogue manager. If
 * waiting is on, the action finishes only when that same line reports being hidden; otherwise it
 * finishes at once.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Have a GameObject say something in dungeon")]
	public class PlayDungeonDialogueLineGameObject : FsmStateAction
	{
		[Tooltip("GameObject will speak the line.")]
		public FsmGameObject gameObject;

		[Tooltip("Find a child object with this name")]
		public FsmString subObjectName;

		[Tooltip("Line to show")]
		public FsmString lineText;

		[Tooltip("Time to show the line for")]
		public float timeToShow;

		[Tooltip("Offset to show line at")]
		public Vector2 offset;
		
		[Tooltip("Type of speech bubble")]
		public DialogueBubbleMode speechMode;

		[Tooltip("Wait for line to end before moving on to next action")]
		public FsmBool waitForLineToContinue;
		
		[Tooltip("Player can enter button input to skip past line")]
		public FsmBool skippable = true;
		
		private DialogueBubbleLine m_waitingOnLine;

		public override void Reset()
		{
			gameObject		= null;
			subObjectName	= "Node_Loc_Head";
			lineText		= string.Empty;
			timeToShow		= 2.0f;
			offset			= new Vector2( 0.0f, 50.0f);
			speechMode		= DialogueBubbleMode.Normal;
			waitForLineToContinue = true;
			skippable		= true;
			m_waitingOnLine = null;
		}
		
		public override void OnEnter()
		{
			// Outside a dungeon, a message is logged and the action finishes without showing a
			// line.
			if(BCDungeon.DungeonMaster.Instance.currentDungeon == null)
			{
				Debug.Log("Attempted to use PlayDungeonGameObjectDialogueLine outside of dungeon!");
				Finish();
				return;
			}
			
			// Assigning a GameObject here replaces the field's value, so the chosen target carries
			// over to later entries of this state.
			if( gameObject.Value == null )
			{
				gameObject = Fsm.GameObject;
			}
			
			// The defaults look for a child named Node_Loc_Head; if it is not found, the current
			// target is kept.
			if ( !string.IsNullOrEmpty( subObjectName.Value ) )
			{
				GameObject subObj = gameObject.Value.FindChildByName( subObjectName.Value );
				if ( subObj != null )
				{
					gameObject = subObj;
				}
			}
			
			string line = Singleton<Localization>.Instance.Get( lineText.Value );
			if(line.Blank())
			{
				// A blank localization result falls back to the raw key text, with a red marker
				// appended unless localization warnings are hidden.
				line = GlobalVars.Instance.hideLocWarnings ? lineText.Value : lineText.Value + "\n<color=red>=== LOCALIZE THIS ===</color>";
			}

			line = line.TrimEnd();
			
			m_waitingOnLine = UIBehaviourSingleton<DungeonDialogueManager>.Instance.PlayLine(gameObject.Value, offset, line, timeToShow, speechMode);

			if ( waitForLineToContinue.Value )
			{
				m_waitingOnLine.onLineHidden.AddListener( OnLineHidden );
			}
			else
			{
				Finish();
			}
		}

		void OnLineHidden( DialogueBubbleLine line )
		{
			// The identity check ignores hidden events raised by other lines.
			if(line == m_waitingOnLine)
			{
				m_waitingOnLine.onLineHidden.RemoveListener( OnLineHidden );
				Finish();
			}
		}
	}
}
