/*
 * Labels a dungeon tile with its localized name, built in Awake from the serialized dungeon id as
 * the key Dungeon/{id}, and exposes the tile's button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{
	public class DungeonCodexUIEntry : UIBehaviour
	{
		[SerializeField]
		protected string m_dungeonId;

		public string dungeonId
		{
			get
			{
				return this.m_dungeonId;
			}
		}

		public AirshipButton button
		{
			get;
			private set;
		}

		private TextMeshProUGUI label
		{
			get;
			set;
		}

		private LocString nameStr
		{
			get;
			set;
		}

		protected override void Awake()
		{
			base.Awake();
			this.button = base.GetComponent<AirshipButton>();
			this.label = base.gameObject.FindChildByName("TextMeshPro_TileName", true).GetComponent<TextMeshProUGUI>();
			// With an empty id no name is built, and OnEnable leaves the label text as set in the
			// scene.
			if (!string.IsNullOrEmpty(this.dungeonId))
			{
				this.nameStr = new LocString(string.Format("Dungeon/{0}", this.dungeonId));
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Applied again on every enable.
			if (this.nameStr != null)
			{
				this.label.text = this.nameStr;
			}
		}
	}
}
