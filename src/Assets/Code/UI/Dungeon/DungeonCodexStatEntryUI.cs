/*
 * Shows one dungeon codex statistic as a title and a value text, without a bar. Setting record or
 * dungeonId flags a redraw that LateUpdate performs once, and a blank value text deactivates the
 * entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{
	public class DungeonCodexStatEntryUI : UIBehaviour
	{
		private bool m_isDirty;

		private DungeonCodexRecord m_record;

		private string m_dungeonId;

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
			GameObject gameObject = base.gameObject.FindChildByName("Title", true);
			if (gameObject != null)
			{
				this.titleLabel = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = base.gameObject.FindChildByName("Value", true);
			if (gameObject != null)
			{
				this.valueLabel = gameObject.GetComponent<TextMeshProUGUI>();
			}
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
			// GetStatText is evaluated for the current dungeonId; both setters only mark dirty, so
			// setting record and dungeonId in the same frame draws once with both.
			if (this.record != null)
			{
				this.titleLabel.text = this.record.name;
				this.valueLabel.text = this.record.GetStatText(this.dungeonId);
			}
			else
			{
				this.titleLabel.text = string.Empty;
				this.valueLabel.text = string.Empty;
			}
			// Blank text also covers a null record, since both labels were just emptied.
			if (this.valueLabel.text.Blank())
			{
				base.gameObject.SetActive(false);
			}
		}
	}
}
