using Rewired;
using UnityEngine;

namespace BC 
{
	/// <summary>
	/// Dialogue manager for dungeon scenes. A shown line stays until the player presses Select,
	/// Back or Cursor_Select, and the object deactivates itself once nothing is shown.
	/// </summary>
	public class DungeonDialogueManager : DialogueManagerBase<DungeonDialogueManager, DungeonDialogueBubbleLine, DungeonSpeechBubble>
	{
		Player playerInput { get; set; }
		float m_noInputTimeSeconds = 0f;
		
		//called on scene start after prefabs are instantiated
		protected override void Awake()
		{
			// Registration comes before base.Awake and is undone in OnDestroy, so
			// UIBehaviourSingleton lookups reach this instance only while it exists.
			UIBehaviourSingleton<DungeonDialogueManager>.RegisterSingletonInstance(this);

			base.Awake();
			
			// The player is fixed at Awake, so a later change to currentPlayerId does not affect
			// this manager.
			playerInput = ReInput.players.GetPlayer( Singleton<GlobalVars>.Instance.currentPlayerId );

			//disable so no other scripts can play dialogue until a real scene is loaded
			gameObject.SetActive(false);
		}

		//called when the scene is over and this object is being destroyed
		protected override void OnDestroy()
		{
			UIBehaviourSingleton<DungeonDialogueManager>.DeregisterSingletonInstance(this);
			
			base.OnDestroy();
		}
		//public interface to make a line at the position of a gameobject, instead of above an ai
		public DialogueBubbleLine PlayLine(GameObject gameObject, 
		                                   Vector2 offset,
		                                   string lineText, 
		                                   float timeToShow, 
		                                   DialogueBubbleMode mode)
		{		
			DungeonDialogueBubbleLine dialogueLine = new DungeonDialogueBubbleLine();
			
			dialogueLine.gameObject = gameObject;
			dialogueLine.offset = offset;
			dialogueLine.lineText = lineText;
			dialogueLine.timeToShow = timeToShow;
			dialogueLine.mode = mode;
			
			return PlayLine(dialogueLine);
		}
		
		//public interface to make a line above an ai
		public DialogueBubbleLine PlayLine(DungeonAI ai,
		                                   Vector2 offset,
		                                   string lineText,
		                                   float timeToShow,
		                                   DialogueBubbleMode mode)
		{
			DungeonDialogueBubbleLine dialogueLine = new DungeonDialogueBubbleLine();
			
			dialogueLine.ai = ai;
			dialogueLine.offset = offset;
			dialogueLine.lineText = lineText;
			dialogueLine.timeToShow = timeToShow;
			dialogueLine.mode = mode;
			
			return PlayLine(dialogueLine);
		}
		
		protected override void ShowLineInternal( DungeonDialogueBubbleLine line, DungeonSpeechBubble bubble )
		{
			base.ShowLineInternal(line, bubble);
			
			// Each new line restarts the window in which dismiss presses are ignored, though only
			// when enableDialogueDelay is set.
			m_noInputTimeSeconds = Singleton<GlobalVars>.Instance.dialogueBubbleDelayTime;
		}
		
		//every frame
		public override void Update()
		{
			base.Update();
			
			//if no lines we are done
			if (!IsShown())
			{
				//disable this object
				gameObject.SetActive(false);
			}
			else if (m_lineBubbleShown != null)
			{
				//update the delay timer
				if (m_noInputTimeSeconds > 0.0f)
				{
					// Unscaled time lets the delay run out even while Time.timeScale is zero. The
					// timer may go slightly below zero, and the check below accepts that.
					m_noInputTimeSeconds -= Time.unscaledDeltaTime;
				}
				
				//check for user input
				if (!PauseMenu.Instance.IsShown())
				{
					//if the user is detected, hide the line
					if ( playerInput.GetButtonDown( RewiredConsts.Action.Select ) ||
						 playerInput.GetButtonDown( RewiredConsts.Action.Back ) ||
						 playerInput.GetButtonDown( RewiredConsts.Action.Cursor_Select ) )
					{						
						//if delay is enabled we want to check if we are currently delaying
						if (!Singleton<GlobalVars>.Instance.enableDialogueDelay || m_noInputTimeSeconds <= 0.0f)
						{
							//hide the line
							m_lineBubbleShown.Hide();
						}
					}
				}
			}
		}
	}
}
