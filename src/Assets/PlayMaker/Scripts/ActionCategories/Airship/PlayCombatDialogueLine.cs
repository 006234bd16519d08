/*
 * Shows a combat speech bubble for a fighter, chosen either by explicit id or at random among
 * fighters of a given faction that carry every listed tag. The line text is localized, falling
 * back to the raw key, trimmed, and handed to the combat dialogue manager. If waiting is requested
 * and a line comes back, the action stays unfinished until that line's hidden event fires;
 * otherwise it finishes straight away.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using System.Collections.Generic;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Have a character say something during combat.")]
	public class PlayCombatDialogueLine : FsmStateAction
	{
		[Tooltip("Supply Fighter ID to speak the line.")]
		public FsmString fighterId;
		
		[Tooltip("IF NO FIGHTER ID is supplied, use comma-separated list of tags to select fighter to deliver the line")]
		public string fighterTags;

		[Tooltip("IF NO FIGHTER ID is supplied, team to select fighter to deliver the line")]
		public Team.Faction fighterFaction;
		
		[Tooltip("Line to show")]
		public FsmString lineText;

		[Tooltip("Time to show the line for")]
		public float timeToShow;
		
		[Tooltip("Type of speech bubble")]
		public DialogueBubbleMode speechMode;

		[Tooltip("Wait for line to end before moving on to next action")]
		public FsmBool waitForLineToContinue;


		/// <summary>
		/// Holds the line being awaited; its hidden callback unsubscribes and finishes the action.
		/// </summary>
		private DialogueBubbleLine m_waitingOnLine;

		/// <summary>
		/// Rebuilt from fighterTags on each entry that selects a fighter by tags, then read by
		/// HasTags.
		/// </summary>
		private string[] tagsArray;

		public override void Reset()
		{
			tagsArray		= null;
			m_waitingOnLine = null;
		}

		/// <summary>
		/// Returns true only if the fighter's record has every tag; an empty array lets every
		/// fighter pass.
		/// </summary>
		public bool HasTags(CombatFighter f)
		{
			foreach( string tag in tagsArray)
			{
				if(f.record.HasTag( tag ) == false)
				{
					return false;
				}
			}
			return true;
		}
		
		public override void OnEnter()
		{
			// When combat dialogue is globally off, the action finishes without showing anything.
			if ( !GlobalVars.Instance.combatDialogue )
			{
				Finish();
				return;
			}

			string fighter = null;

			if(fighterId != null && fighterId.Value.Blank() == false)
			{
				fighter = fighterId.Value;
			}
			else
			{
				if(string.IsNullOrEmpty(fighterTags))
				{
					tagsArray = new string[0];
				}
				else
				{
					tagsArray = fighterTags.Split(new char[]{','});
				}
				// Each candidate must match both the faction and all tags; for example, the tags
				// "boss,undead" require both tags on the record.
				List<CombatFighter> choices = BattleManager.Instance.GetFighters().FindAll
				(
					(f)=>
					{
						return f.team.faction == fighterFaction && HasTags( f );
					}
				);

				if(choices.Count > 0)
				{
					// Integer Random.Range excludes its upper bound, so the index stays inside the
					// list; when nothing matches, the fighter remains null.
					fighter = choices[ Random.Range(0, choices.Count) ].record.id;
				}
			}

			string line = Singleton<Localization>.Instance.Get( lineText.Value );
			// A blank localization result falls back to the raw key text, with a red marker
			// appended unless localization warnings are hidden.
			if(line.Blank())
			{
				line = GlobalVars.Instance.hideLocWarnings ? lineText.Value : lineText.Value + "\n<color=red>=== LOCALIZE THIS ===</color>";
			}
			
			line = line.TrimEnd();
			
			m_waitingOnLine = UIBehaviourSingleton<CombatDialogueManager>.Instance.PlayLine(fighter, line, timeToShow, speechMode);
			if ( m_waitingOnLine != null && waitForLineToContinue.Value )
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
			m_waitingOnLine.onLineHidden.RemoveListener( OnLineHidden );
			Finish();
		}
	}
}
