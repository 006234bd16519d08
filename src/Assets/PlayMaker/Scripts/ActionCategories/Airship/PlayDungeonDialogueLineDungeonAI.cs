/*
 * Plays a dungeon speech bubble for the DungeonAI found under an encounter node, optionally
 * anchored on a named child object. The text is localized with a raw fallback and trimmed, then
 * given to the dungeon dialogue manager along with an offset, duration and bubble mode. When
 * waiting is on, the action finishes only once that same line reports being hidden; otherwise it
 * finishes immediately.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BC;
using BCDungeon;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Have a DungeonAI say something in dungeon")]
	public class PlayDungeonDialogueLineDungeonAI : FsmStateAction
	{
		[Tooltip("DungeonAI spawned by EncounterNode will speak the line.")]
		public EncounterNode node;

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
			node			= null;
			// The defaults anchor on a child named Node_Loc_Head, 50 units up, for 2 seconds, and
			// wait for the line to end.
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
			if(node != null)
			{
				DungeonAI ai = node.GetComponentInChildren<DungeonAI>();
				// If no DungeonAI exists under the node, a message is logged and the action
				// finishes without showing a line.
				if(ai == null)
				{
					Debug.Log("PlayDungeonDialogueLineDungeonAI: Supplied EncounterNode does not have a DungeonAI to deliver line: " + lineText);
					Finish();
					return;
				}

				GameObject aiObj = ai.gameObject;
				if ( aiObj == null )
				{
					aiObj = Fsm.GameObject;
				}
				
				// If the named child is not found, the bubble stays anchored on the AI object
				// itself.
				if ( !string.IsNullOrEmpty( subObjectName.Value ) )
				{
					GameObject subObj = aiObj.FindChildByName( subObjectName.Value );
					if ( subObj != null )
					{
						aiObj = subObj;
					}
				}
				
				string line = Singleton<Localization>.Instance.Get( lineText.Value );
				if(line.Blank())
				{
					// A blank localization result falls back to the raw key text, with a red
					// marker appended unless localization warnings are hidden.
					line = GlobalVars.Instance.hideLocWarnings ? lineText.Value : lineText.Value + "\n<color=red>=== LOCALIZE THIS ===</color>";
				}
				
				line = line.TrimEnd();
				
				m_waitingOnLine = UIBehaviourSingleton<DungeonDialogueManager>.Instance.PlayLine(aiObj, offset, line, timeToShow, speechMode);

				if( waitForLineToContinue.Value )
				{
					m_waitingOnLine.onLineHidden.AddListener( OnLineHidden );
				}
				else
				{
					Finish();
				}
			}
			else
			{
				// With no node assigned, nothing is shown and the action finishes.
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
