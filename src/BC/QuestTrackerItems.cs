namespace BC
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.Events;

	/// <summary>
	/// Completes once every tracked item's required quantity is held in the inventory.
	/// </summary>
	public class QuestTrackerItems : ScriptableObject, IQuestTracker, ISaveState
	{
		private Dictionary<int, List<ItemRecord>> tagBasedRecordList { get; set; }

		// Track what to collect/destroy
		[HideInInspector]
		[SerializeField]
		private List<SIDTracker> m_itemsToGet = new List<SIDTracker>();

		public EQuestTrackerType type
		{
			get { return EQuestTrackerType.ITEMS; }
		}

		public bool IsComplete { get; private set; }

		private void Awake()
		{
			IsComplete = false;
			tagBasedRecordList = QuestTrackerUtil.GenerateTagRecordLists<ItemRecord>(m_itemsToGet);
		}

		private void OnDestroy()
		{
			Deactivate();
		}

		public void Activate()
		{
			// listen for anything that adds items to the character's inventory
			Singleton<SimpleEventSystem>.Instance.RegisterEventListener("itemAddedToInventory", ItemAddedHandler);
		}

		public void Deactivate()
		{
			Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("itemAddedToInventory", ItemAddedHandler);
		}

		// check if this item is being tracked from acquisition events, unsubscribes from events if track is marked as complete
		private void ItemAddedHandler(GenericContainer data)
		{
			string itemIdentifier;
			if (data.Get("itemId", out itemIdentifier))
			{
				// Rebuilt on every event, so indices match the list after earlier removals or a
				// Read.
				tagBasedRecordList = QuestTrackerUtil.GenerateTagRecordLists<ItemRecord>(m_itemsToGet);
				List<int> tagIndices = QuestTrackerUtil.GetIndicesFromTagLists(tagBasedRecordList, itemIdentifier);
				int idIndex = QuestTrackerUtil.GetIdIndex(m_itemsToGet, itemIdentifier);
				if (idIndex >= 0)
				{
					tagIndices.Add(idIndex);
				}

				// Distinct prevents handling an entry twice when it matches by both tag and id.
				// Descending order keeps RemoveAt from shifting indices not yet visited.
				foreach (int index in tagIndices.Distinct().OrderByDescending(x => x))
				{
					// check current inventory quantities - ensure only count once
					SIDTracker track = m_itemsToGet[index];
					// Assigns the inventory total rather than adding to it, so repeated events
					// cannot count the same item twice.
					track.obtainedQuantity = Singleton<GameState>.Instance.inventory.GetQuantityContained(BaseRecord<ItemRecord>.Find(itemIdentifier));

					m_itemsToGet[index] = track;

					if (track.IsComplete)
					{
						// remove from tracked list
						m_itemsToGet.RemoveAt(index);

						// if all items have been returned, mark the tracker as completed
						if (m_itemsToGet.Count <= 0)
						{
							IsComplete = true;
							QuestTrackerUtil.NotifyComplete();
							// Completion stops listening, so later item events are ignored.
							Deactivate();
						}
					}
				}
			}
		}

		public void Write(SaveFileWriter sfw)
		{
			sfw.WriteBool(IsComplete);

			// The list is written only when incomplete, and Read must follow the same order.
			if (!IsComplete)
			{
				sfw.WriteList(m_itemsToGet);
			}
		}

		public void Read(SaveFileReader sfr)
		{
			IsComplete = sfr.ReadBool();

			if (!IsComplete)
			{
				m_itemsToGet = sfr.ReadList<SIDTracker>();
			}
		}

		public void Reset()
		{
			m_itemsToGet = new List<SIDTracker>();
			IsComplete = false;
		}
	}
}
