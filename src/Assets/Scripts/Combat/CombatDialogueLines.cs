/*
 * Holds authored combat dialogue. Each DialogueLine carries a localisation id, optional nested
 * sub-lines, and optional level-range and target-tag filters. CombatDialogueLines groups the lines
 * into one array per dialogue event, and GetLineList returns the array for a given event.
 */
using System;
using UnityEngine;

namespace BC
{
	[Serializable]
	public class DialogueLine
	{
		public string locId;
		/// <summary>
		/// Defaults to an empty array, so a line created in code has no sub-lines rather than null.
		/// </summary>
		public DialogueLine[] subLines = new DialogueLine[0];
		public bool isExchange;

		public bool usingRange;
		public int minLevel;
		public int maxLevel;

		public bool useFighterId = false; //Deprecated
		public string fighterId; //Deprecated

		public bool usingTargetTags = false;

		public string targetTagsStr;

		protected string[] cachedTargetTags { get; set; }

		/// <summary>
		/// Splits targetTagsStr on commas on first read and caches the result, so later edits to
		/// targetTagsStr aren't seen. Spaces aren't trimmed: "a, b" yields "a" and " b". A string
		/// with no comma becomes a single-element array.
		/// </summary>
		public string[] targetTags
		{
						get {
								if (cachedTargetTags == null) {
										if (targetTagsStr.IndexOf (',') == -1) {
												cachedTargetTags = new string[] { targetTagsStr };
										} else {
												cachedTargetTags = targetTagsStr.Split (',');
										}
								}

								return cachedTargetTags;
						}
		}
	}

	public class CombatDialogueLines : ScriptableObject
	{
		/// <summary>
		/// Hidden from the default inspector; every list starts empty, so an event with no authored
		/// lines yields an empty array rather than null.
		/// </summary>
		[HideInInspector]
		public DialogueLine[] IntroTaunt = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] Thanks = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] AllyDied = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] Congratulate = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] Taunt = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] TauntResponse = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] AbilityCasting = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] AbilityUsing = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] HealBuffUsing = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] DebuffUsing = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] BurstReady = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] BurstUsing = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] Help = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] Celebrate = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] MajorCelebrate = new DialogueLine[0];

		[HideInInspector]
		public DialogueLine[] OnDeath = new DialogueLine[0];

		public DialogueLine[] GetLineList(CombatDialogueEvent eventType)
		{
			switch (eventType)
			{
				case CombatDialogueEvent.IntroTaunt:
					return IntroTaunt;

				case CombatDialogueEvent.AbilityCasting:
					return AbilityCasting;

				case CombatDialogueEvent.AbilityUsing:
					return AbilityUsing;

				case CombatDialogueEvent.HealBuffUsing:
					return HealBuffUsing;

				case CombatDialogueEvent.DebuffUsing:
					return DebuffUsing;

				case CombatDialogueEvent.BurstReady:
					return BurstReady;

				case CombatDialogueEvent.BurstUsing:
					return BurstUsing;

				case CombatDialogueEvent.AllyDied:
					return AllyDied;

				case CombatDialogueEvent.Congratulate:
					return Congratulate;

				case CombatDialogueEvent.Thanks:
					return Thanks;

				case CombatDialogueEvent.MajorCelebrate:
					return MajorCelebrate;

				case CombatDialogueEvent.Celebrate:
					return Celebrate;

				case CombatDialogueEvent.Help:
					return Help;

				case CombatDialogueEvent.Taunt:
					return Taunt;

				case CombatDialogueEvent.TauntResponse:
					return TauntResponse;

				case CombatDialogueEvent.OnDeath:
					return OnDeath;
			}

			// Reached only for an event value that no case names, so callers must handle null as
			// well as an empty array.
			return null;
		}
	}
}
