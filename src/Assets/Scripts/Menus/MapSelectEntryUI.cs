/*
 * A map-select list entry that stores a caption and an arbitrary data object given to Init.
 * Whenever the base class refreshes the visuals, it writes the caption into an optional ItemName
 * TextMeshPro child.
 */
using UnityEngine;
using TMPro;

namespace BC
{
	public class MapSelectEntryUI : ItemInventoryUI 
	{
		TextMeshProUGUI nameText { get; set; }
		public string caption { get; private set; }
		public object data { get; private set; }

		protected override void Awake()
		{
			base.Awake ();

			GameObject go = null;
			go = gameObject.FindChildByName ("ItemName", true);
			if (go != null) {
				nameText = go.GetComponent<TextMeshProUGUI> ();
			}
		}

		public void Init(string caption, object data) {
			this.caption = caption;
			this.data = data;
		}

		protected override void UpdateVisual()
		{
			base.UpdateVisual ();

			if (nameText != null) {
				nameText.text = caption;
			}
		}
	}
}
