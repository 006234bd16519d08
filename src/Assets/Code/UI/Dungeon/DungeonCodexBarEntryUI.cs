/*
 * Shows one codex statistic for a dungeon as a title, a value text and a fill bar. Setting record
 * or dungeonId marks the entry dirty, and LateUpdate redraws it once. An entry whose value text
 * comes out blank deactivates itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{
	public class DungeonCodexBarEntryUI : UIBehaviour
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

		private ProgressBar bar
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

		/// <summary>
		/// Each child lookup may fail here, but UpdateVisual uses all three widgets without null
		/// checks, so it needs all of them present.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			GameObject gameObject = base.gameObject.FindChildByName("TextMeshPro_Title", true);
			if (gameObject != null)
			{
				this.titleLabel = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = base.gameObject.FindChildByName("TextMeshPro_Value", true);
			if (gameObject != null)
			{
				this.valueLabel = gameObject.GetComponent<TextMeshProUGUI>();
			}
			gameObject = base.gameObject.FindChildByName("MeterFill", true);
			if (gameObject != null)
			{
				this.bar = gameObject.GetComponent<ProgressBar>();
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
			if (this.record != null)
			{
				this.titleLabel.text = this.record.name;
				this.valueLabel.text = this.record.GetStatText(this.dungeonId);
				// The fill is value over max as floats, read for the same dungeonId as the text,
				// e.g. 3 of 12 gives 0.25.
				this.bar.value = (float)this.record.GetValue(this.dungeonId) / (float)this.record.GetMaxValue(this.dungeonId);
			}
			else
			{
				this.titleLabel.text = string.Empty;
				this.valueLabel.text = string.Empty;
				this.bar.value = 0f;
			}
			// Blank text hides the entry; while it is inactive LateUpdate stops, so setting record
			// again does not redraw or reshow it by itself.
			if (this.valueLabel.text.Blank())
			{
				base.gameObject.SetActive(false);
			}
		}
	}
}
