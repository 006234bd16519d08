/*
 * Spawn point that the dungeon director uses in m_priority order. Awake flattens the serialized
 * tag entries into one set. AssignSelection clones a selection table under this node, applies an
 * optional record override or lets the table pick, and keeps the clone only if every tag of the
 * chosen record is in that set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BCDungeon;

namespace BC
{
	public class TagBasedNode<SelectionTableType, RecordType> : MonoBehaviour, IDirectedNode
		where SelectionTableType : RecordSelectionTable<RecordType>
		where RecordType : BaseRecord<RecordType>
	{
		private Transform m_cachedTransform;

		[HideInInspector]
		[SerializeField]
		protected List<STagEntry> m_validSpawnTags = new List<STagEntry>();

		protected HashSet<string> m_validTags = new HashSet<string>();

		[Tooltip("Specifies the order in which dungeon director will utilize spawn location.")]
		[SerializeField]
		protected ESpawnPriority m_priority = ESpawnPriority.Normal;

		public Transform cachedTransform
		{
			get
			{
				if (m_cachedTransform == null)
				{
					m_cachedTransform = transform;
				}

				return m_cachedTransform;
			}
		}

		public SelectionTableType selectionTable { get; private set; }
		public string selectedRecordId { get; private set; }

		public ESpawnPriority priority
		{
			get { return m_priority; }
		}
		
		
		private void Awake()
		{
			foreach (STagEntry entry in m_validSpawnTags)
			{
				foreach (string tag in entry.tags)
				{
					if (!m_validTags.Contains(tag))
					{
						m_validTags.Add(tag);
					}
				}
			}	
		}

		private void OnDrawGizmos()
		{
			Gizmos.color = new Color(0f, 1f, 0f, 0.75f);
			Gizmos.DrawCube(cachedTransform.position + new Vector3(0, 0.8f, 0), new Vector3(1.6f, 1.6f, 1.6f));
		}

		/// <summary>
		/// Returns false for a null table or a rejected record. A blank override is ignored. An
		/// unknown override id falls back to the table's own record, or to Select. AddRefResources
		/// is called only for an override.
		/// </summary>
		public bool AssignSelection(SelectionTableType spawnTable, string selectionRecordIdOverride = null)
		{
			if (spawnTable == null)
			{
				return false;
			}

			GameObject tableGO = GameObject.Instantiate(spawnTable.gameObject, cachedTransform.position, cachedTransform.rotation);			
			tableGO.transform.SetParent(cachedTransform);
			tableGO.SetActive(true);

			selectionTable = tableGO.GetComponent<SelectionTableType>();

			if (!selectionRecordIdOverride.Blank())
			{
				RecordType recordOverride = BaseRecord<RecordType>.Find(selectionRecordIdOverride);
				if (recordOverride != null)
				{
					recordOverride.AddRefResources();
					selectionTable.record = recordOverride;
				}
			}

			// Select runs only when neither the table prefab nor the override supplied a record.
			if (selectionTable.record == null)
			{
				selectionTable.Select();
			}

			if (selectionTable.record != null)
			{
				if (CanSpawnTags(selectionTable.record.tags))
				{
					selectedRecordId = selectionTable.record.id;
					return true;
				}
			}

			// Destroy takes effect later, so the clone is detached and hidden at once to keep it
			// out of this frame.
			tableGO.transform.SetParent(null);
			tableGO.SetActive(false);
			Destroy(tableGO);

			return false;
		}


		/// <summary>
		/// An empty list passes. For example, valid tags {a, b} and record tags [a, c] fail at c.
		/// </summary>
		public bool CanSpawnTags(List<string> tags)
		{
			foreach (string tag in tags)
			{
				if (!m_validTags.Contains(tag))
				{
					return false;
				}
			}
			return true;
		}

		public bool CanSpawnTags(string[] tags)
		{
			foreach (string tag in tags)
			{
				if (!m_validTags.Contains(tag))
				{
					return false;
				}
			}

			return true;
		}
	}
}
