/*
 * Finishes the state once the encounters left in the current room fall to a set count. OnEnter
 * counts EncounterNode components under the room and subscribes to "EncounterVictory" events, and
 * each event adds its enemy count to a running total. OnUpdate compares the node count minus that
 * total with the threshold. OnExit removes the subscription, so the handler is attached only while
 * the state is active.
 */
using UnityEngine;
using BCDungeon;
using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[Tooltip("Fires Finished() event when encounters remaining in room is equal to specified count.")]
	public class RemainingEncountersTest : FsmStateAction
	{
		/// <summary>
		/// Stays 0 when there is no current dungeon or room, so the remaining count is then zero or
		/// negative.
		/// </summary>
		private int numNodes { get; set; }

		[RequiredField]
		[Tooltip("Encounter count for this to be true?")]
		public int numberOfEncountersRemaining;
		/// <summary>
		/// Neither counter is reset in OnEnter, so both carry over when the state is entered again.
		/// </summary>
		private int numEncounterFinished = 0;
		private int numTimesTriggered = 0;

		[Tooltip("A value of -1 denotes infinite.")]
		public int numberOfTimesCanTrigger = 1;

		public override void OnEnter()
		{
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("EncounterVictory", EncounterVictoryHandler);

			Dungeon d = DungeonMaster.Instance.currentDungeon;
			if (d != null)
			{
				Room r = d.currentRoom;

				if (r != null)
				{
					EncounterNode[] eNodes = r.gameObject.GetComponentsInChildren<EncounterNode>();

					if (eNodes != null)
					{
						numNodes = eNodes.Length;
					}
				}
			}
		}

		public override void OnExit()
		{
			base.OnExit();
			
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("EncounterVictory", EncounterVictoryHandler);
		}

		public override void OnUpdate()
		{
			base.OnUpdate ();

			// Example: 5 nodes, victories reporting 3 enemies in total, threshold 2 gives 5 - 3 =
			// 2 <= 2, so the state finishes if the trigger limit allows it; -1 removes the limit.
			if ((numberOfTimesCanTrigger < 0 || numTimesTriggered < numberOfTimesCanTrigger) && (numNodes - numEncounterFinished) <= numberOfEncountersRemaining)
			{
				numTimesTriggered++;
				Finish();
			}
		}

		private void EncounterVictoryHandler(GenericContainer data)
		{
			if (data == null)
			{
				return;
			}
			
			int numEnemies = 0;

			data.Get<int>("numEnemies", out numEnemies);
			
			// The total is a sum of numEnemies values, not a count of victory events.
			numEncounterFinished += numEnemies;
		}
	}
}
