/*
 * Classifies an encounter node as not used, dead or alive and sends the event configured for that
 * outcome. An outcome whose event is unassigned sends nothing, and the action finishes either way.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using BCDungeon;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Is the given hero in the player's party or not? ")]
	public class IsEncounterDead : FsmStateAction
	{
		[RequiredField]
		[Tooltip("Encounter node to test")]
		public EncounterNode encounterNode;

		[Tooltip("Event to send if Encounter is dead.")]
		public FsmEvent isDead;

		[Tooltip("Event to send if Encounter is not used.")]
		public FsmEvent isNotUsed;

		[Tooltip("Event to send if Encounter is still alive.")]
		public FsmEvent isAlive;
		
		public override void Reset()
		{
			encounterNode = null;
			isDead = isNotUsed = isAlive = null;
		}
		
		public override void OnEnter()
		{
			// A missing node is treated the same as an unused one, so the dead flag is read only
			// on a used node; a used node that is not dead falls through to the alive event.
			if(encounterNode == null || encounterNode.isUsed == false)
			{
				if(isNotUsed != null)
				{
					Fsm.Event(isNotUsed);
				}
			}
			else if(encounterNode.isDead)
			{
				if(isDead != null)
				{
					Fsm.Event(isDead);
				}
			}
			else if(isAlive != null)
			{
				Fsm.Event(isAlive);
			}

			Finish();			
		}
	}
}
