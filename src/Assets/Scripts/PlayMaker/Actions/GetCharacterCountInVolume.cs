/*
 * Keeps a list of colliders inside the FSM's trigger volume that belong to the character kinds
 * chosen by the triggerObjectTypes flags, and writes the list's size to resultCount after each
 * change. Trigger enter and stay add qualifying colliders and exit removes them. Each update drops
 * entries whose collider is gone or whose monster has died.
 */
using System.Collections.Generic;

using UnityEngine;

using BC;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Airship")]
	[RequireComponent(typeof(Collider))]
	[Tooltip("Tracks the number of characters in trigger area.")]
	public class GetCharacterCountInVolume : FsmStateAction
	{
	    // counting
		private int numObjectsInVolume { get { return objectsInVolume.Count; } }

		public override void Reset()
		{
			objectsInVolume = new List<Collider>();
			resultCount = null;
			
		    base.Reset();
		}	    
		
		public override void OnPreprocess()
		{
			// Turns on the FSM's trigger callbacks so the DoTrigger methods below are called.
			Fsm.HandleTriggerEnter = true;
			Fsm.HandleTriggerExit = true;
			Fsm.HandleTriggerStay = true;
		}
		
		// handle trigger enter
		public override void DoTriggerEnter(Collider other)
		{
		    base.DoTriggerEnter( other );

			if( other == null )
			    return;
			
			DungeonPlayer dungeonPlayer = other.gameObject.GetComponent<DungeonPlayer>();
			DungeonAI dungeonAI = other.gameObject.GetComponent<DungeonAI>();
			// A collider counts when its object has a DungeonPlayer and PLAYER is set, or a
			// DungeonAI and MONSTERS is set; with the default MONSTERS alone, the player is
			// ignored.
			if( ((triggerObjectTypes & EValidTriggerObjects.PLAYER) != 0 && dungeonPlayer != null) ||
				((triggerObjectTypes & EValidTriggerObjects.MONSTERS) != 0 && dungeonAI != null)
			)
			{
				objectsInVolume.Add( other );
			}

			if (resultCount != null)
			{
				resultCount.Value = numObjectsInVolume;
			}
		}
		
		// handle trigger exit
		public override void DoTriggerExit(Collider other)
		{
		    base.DoTriggerExit( other );

			if( other == null )
			    return;
			
			DungeonPlayer dungeonPlayer = other.gameObject.GetComponent<DungeonPlayer>();
			DungeonAI dungeonAI = other.gameObject.GetComponent<DungeonAI>();
			if( ((triggerObjectTypes & EValidTriggerObjects.PLAYER) != 0 && dungeonPlayer != null) ||
				((triggerObjectTypes & EValidTriggerObjects.MONSTERS) != 0 && dungeonAI != null)
			)
			{
				objectsInVolume.Remove( other );
			}

			if (resultCount != null)
			{
				resultCount.Value = numObjectsInVolume;
			}
		}
		
		public override void DoTriggerStay(Collider other)
		{
		    base.DoTriggerStay( other );

			// Stay adds qualifying colliders not yet listed, such as ones already overlapping
			// before the state began.
			if( other == null || objectsInVolume.Contains( other )==true )
			    return;
			
			DungeonPlayer dungeonPlayer = other.gameObject.GetComponent<DungeonPlayer>();
			DungeonAI dungeonAI = other.gameObject.GetComponent<DungeonAI>();
			if( ((triggerObjectTypes & EValidTriggerObjects.PLAYER) != 0 && dungeonPlayer != null) ||
				((triggerObjectTypes & EValidTriggerObjects.MONSTERS) != 0 && dungeonAI != null)
			)
			{
				objectsInVolume.Add( other );
			}

			if (resultCount != null)
			{
				resultCount.Value = numObjectsInVolume;
			}
		}

		public override void OnUpdate()
		{
		    base.OnUpdate();
		    
		    for( int index = 0; index < objectsInVolume.Count; ++index )
		    {
				bool isBad = false;

				// A destroyed collider compares equal to null under Unity's equality, so removed
				// objects are pruned here.
				if (objectsInVolume[index] == null)
				{
					isBad = true;
				}
				else
				{	
					DungeonAI dungeonAI = objectsInVolume[index].gameObject.GetComponent<DungeonAI>();
					// Dead monsters are pruned only while the MONSTERS flag is set.
					if ((triggerObjectTypes & EValidTriggerObjects.MONSTERS) != 0 && dungeonAI != null)
					{
						if (dungeonAI.isDead)
						{
							isBad = true;
						}
					}
				}

				if (isBad)
				{
					// Removal copies the last entry into this slot and drops the tail, so nothing
					// is shifted; for [A, B, C] with B bad, the list becomes [A, C].
					int lastIndex = objectsInVolume.Count - 1;
					objectsInVolume[index] = objectsInVolume[lastIndex];
					objectsInVolume.RemoveAt(lastIndex);

					if (resultCount != null)
					{
						resultCount.Value = numObjectsInVolume;
					}
				}
			}
		}
		
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Store the character count in this variable.")]
		public FsmInt resultCount;

		private List<Collider> objectsInVolume = new List<Collider>();

		public EValidTriggerObjects triggerObjectTypes = EValidTriggerObjects.MONSTERS;
	}
}
