using BC;
using BCDungeon;
using HutongGames.PlayMaker;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	/// <summary>
	/// An Action similar to PlayMakerUnityAdditions PlayDungeonDialogueLine action, except this one grabs dialogue lines based on Hero ID, instead of setting them up in array. 
	/// </summary>
	[ActionCategory("Airship")]
	[Tooltip("Have current Hero say something in dungeon")]
	public class PlayDungeonDialogueLineHero : FsmStateAction
	{
		/// <summary>
		/// Description of hero and corresponding line.
		/// </summary>
		[System.Serializable]
		public class HeroLine
		{
			public string heroId = "any";

			public string line = string.Empty;
		}
		
		[HideInInspector]
		public HeroLine[] lines;
		
		[Tooltip("Time to show the line for")]
		public float timeToShow;
		
		[Tooltip("Offset to show line at")]
		public Vector2 offset;
		
		[Tooltip("Type of speech bubble")]
		public DialogueBubbleMode speechMode;
		
		[Tooltip("Player can enter button input to skip past line")]
		public FsmBool skippable = true;
		
		[Tooltip("Wait for line to end before moving on to next action")]
		public FsmBool waitForLineToContinue;
		
		private DialogueBubbleLine m_waitingOnLine;

		public override void Reset()
		{
			lines = new HeroLine[0];
			timeToShow = 2.0f;
			offset = new Vector2(0,50);
			speechMode = DialogueBubbleMode.Normal;
			waitForLineToContinue = true;
			skippable = true;
			m_waitingOnLine = null;
		}

		/// <summary>
		/// Returns every entry whose heroId equals the given id exactly (ordinal, case-sensitive).
		/// The list is empty when none match, never null.
		/// </summary>
		List<HeroLine> FindAllLinesForHero(string heroId)
		{
			List<HeroLine> ret = new List<HeroLine>();

			foreach (HeroLine line in lines)
			{
				if (line.heroId == heroId)
				{
					ret.Add(line);
				}
			}

			return ret;
		}
		
		// Code that runs on entering the state.
		public override void OnEnter()
		{
			// Both guards finish right away, so the FSM never waits in this state when there is no
			// dungeon or no player to speak.
			if (DungeonMaster.Instance.currentDungeon == null)
			{
				Debug.Log("Attempted to use PlayDungeonDialogueLineHero outside of dungeon!");
				Finish();
				return;
			}
			if (!DungeonPlayer.Exists)
			{
				Debug.Log("DungeonPlayer does not exist and cannot deliver line in PlayDungeonDialogueLineHero");
				Finish();
				return;
			}
			
			string heroId = DungeonPlayer.Instance.currFighterStats.record.id;

			// we are keeping all dungeon dialogue lines in the same place, for now, with "any" keyword in each instance. 
			// That will help us keep track of all dungeon dialogue in one place.
			
			List<HeroLine> availableLines = FindAllLinesForHero(heroId);

			// The "any" lines are used only when no hero-specific line exists. Specific and
			// generic lines are never mixed in one random pick.
			if (availableLines.Count == 0) // overwrite with generic "any" if we didn't find a specific character line:
			{
				availableLines = FindAllLinesForHero("any");
			}

			HeroLine heroLine = null;
			if (availableLines.Count > 0)
			{
				// The int overload of Random.Range excludes the upper bound. For example, 3 lines
				// give index 0, 1 or 2.
				heroLine = availableLines[UnityEngine.Random.Range(0, availableLines.Count)];
			}

			if (heroLine != null)
			{
				// A bubble mode picked explicitly is kept as is. Only Normal is swapped for the
				// Calibretto style, and only when that hero speaks.
				DialogueBubbleMode realMode = speechMode;
				if (speechMode == DialogueBubbleMode.Normal)
				{
					if (heroId == "calibretto")
					{
						realMode = DialogueBubbleMode.Calibretto;
					}
				}
				
				GameObject speaker = DungeonPlayer.Instance.gameObject;

				if (speaker != null)
				{
					// The bubble is anchored on the head node when the player has one, otherwise
					// on the player root.
					GameObject node = speaker.FindChildByName("Node_Loc_Head");
					if (node != null) speaker = node;
				}

				if (speaker == null)
				{
					speaker = this.Fsm.GameObject;
				}

				
				string lineText = Localization.Instance.Get(heroLine.line);
				// A blank lookup means the key has no translation. The raw key is shown instead,
				// tagged with a warning unless hideLocWarnings is set.
				if (lineText.Blank())
				{
					lineText = GlobalVars.Instance.hideLocWarnings ? heroLine.line : heroLine.line + "\n<color=red>=== LOCALIZE THIS ===</color>";
				}
				
				lineText = lineText.TrimEnd();

				m_waitingOnLine = DungeonDialogueManager.Instance.PlayLine(speaker, offset, lineText, timeToShow, realMode);
				
				// When waiting, the state finishes only from OnLineHidden, after the bubble goes
				// away.
				if (waitForLineToContinue.Value)
				{
					m_waitingOnLine.onLineHidden.AddListener(OnLineHidden);
				}
				else
				{
					Finish();
				}
			}
			else
			{
				Debug.Log("No available line found in PlayDungeonDialogueLineHero that can be said by current hero: " + heroId);
				Finish();
			}
		}

		void OnLineHidden(DialogueBubbleLine line)
		{
			// Hide events from other lines are ignored. The listener is removed before Finish so a
			// later hide cannot finish the state again.
			if (line == m_waitingOnLine)
			{
				m_waitingOnLine.onLineHidden.RemoveListener(OnLineHidden);
				Finish();
			}
		}
	}
}
