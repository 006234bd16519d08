/*
 * Shows one codex event for a dungeon in one of three states: its title and flavor text once its
 * value for that dungeon is non-zero, a generic unknown block while the value is zero, or nothing
 * at all. Setting record or dungeonId marks the entry dirty, and LateUpdate redraws it once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{
	public class DungeonCodexEventEntryUI : UIBehaviour
	{
		private bool m_isDirty;

		private DungeonCodexRecord m_record;

		private string m_dungeonId;

		private GameObject eventInfoContainer
		{
			get;
			set;
		}

		private GameObject unknownContainer
		{
			get;
			set;
		}

		private GameObject completedTag
		{
			get;
			set;
		}

		private TextMeshProUGUI titleLabel
		{
			get;
			set;
		}

		private TextMeshProUGUI valueLabel
		{
			get;
			set;
		}

		public DungeonCodexRecord record
		{
			get
			{
				return this.m_record;
			}
			set
			{
				this.m_record = value;
				this.m_isDirty = true;
			}
		}

		public string dungeonId
		{
			get
			{
				return this.m_dungeonId;
			}
			set
			{
				this.m_dungeonId = value;
				this.m_isDirty = true;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			GameObject gameObject = base.gameObject.FindChildByName("TextMeshPro_title", true);
			if (gameObject != null)
			{
				this.titleLabel = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = base.gameObject.FindChildByName("TextMeshPro_bodytext", true);
			if (gameObject != null)
			{
				this.valueLabel = gameObject.GetComponent<TextMeshProUGUI>();
			}
			this.eventInfoContainer = base.gameObject.FindChildByName("container_eventInfoBlock", true);
			this.unknownContainer = base.gameObject.FindChildByName("container_genericUnknown", true);
			this.completedTag = base.gameObject.FindChildByName("CompletedTag", true);
		}

		private void LateUpdate()
		{
			if (this.m_isDirty)
			{
				this.UpdateVisual();
				this.m_isDirty = false;
			}
		}

		private void UpdateVisual()
		{
			// A non-zero value for this dungeon counts as discovered, e.g. a value of 1 shows the
			// event's name and flavor text.
			if (this.record != null && this.record.GetValue(this.dungeonId) != 0)
			{
				this.unknownContainer.gameObject.SetActive(false);
				this.eventInfoContainer.gameObject.SetActive(true);
				this.titleLabel.text = this.record.name;
				this.valueLabel.text = this.record.flavorText;
			}
			else if (this.record != null && !this.record.hideIfZero)
			{
				this.unknownContainer.gameObject.SetActive(true);
				this.eventInfoContainer.gameObject.SetActive(false);
			}
			else
			{
				// Reached on a null record, or on a zero value with hideIfZero set; with
				// LateUpdate stopped, later property changes do not bring the entry back on their
				// own.
				base.gameObject.SetActive(false);
			}
		}
	}
}
