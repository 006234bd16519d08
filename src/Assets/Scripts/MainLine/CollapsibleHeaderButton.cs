using UnityEngine;
using UnityEngine.UI;
using TMPro;

using System.Collections.Generic;

namespace BC
{
	/// <summary>
	/// Header that manages collapse/uncollapse of child buttons. All-in-one for a relatively mandatory and bland 
	/// feature. 
	/// </summary>
	public class CollapsibleHeaderButton : UnityEngine.EventSystems.UIBehaviour {

	#region Members/ Props
		public AirshipButton button { get; private set; }
		private List<CollapsibleHeaderButton> childButtons { get; set; }
		private TextMeshProUGUI titleLabel { get; set; }

		public object data { get; set; }
		public string text { set { titleLabel.text = value; }}
	#endregion 
	
		protected override void Awake()
		{
			base.Awake();

			childButtons = new List<CollapsibleHeaderButton>();
			button = GetComponent<AirshipButton>();
			// Selection state alone drives expansion: selected uncollapses, deselected collapses.
			button.onSelectUpdate.AddListener(OnSelectUpdate);

			titleLabel = gameObject.FindChildByName("HeaderText").GetComponent<TextMeshProUGUI>();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Disabling the header deselects it and hides its children, so it always reappears
			// collapsed.
			button.selected = false;
			Collapse();
		}
		
		/// <summary>
		/// Collapse the header button, set it to deselected, and set all children to inactive. 
		/// </summary>
		public void Collapse()
		{
			button.selected = false;
			foreach (var child in childButtons) {
				child.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Uncollapse the header button, set it to selected, and set all children to active
		/// </summary>
		public void Uncollapse()
		{
			// A header with no children never stays selected, because there is nothing to expand.
			button.selected = childButtons.Count > 0;
			foreach (var child in childButtons) {
				child.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Expands along the first child at each level down to a leaf; other branches stay as they
		/// are.
		/// </summary>
		public void UncollapseFirstChildRecursive()
		{
			Uncollapse();
			if (childButtons.Count > 0) {
				childButtons[0].UncollapseFirstChildRecursive();
			}
		}

		/// <summary>
		/// Follows first children to a leaf. For a chain A to B to C, A returns C; a header with no
		/// children returns itself.
		/// </summary>
		public CollapsibleHeaderButton GetFirstLowestChildRecursive()
		{
			if (childButtons.Count > 0) {
				return childButtons[0].GetFirstLowestChildRecursive();
			}

			return this;
		}

		/// <summary>
		/// Only records the child; there is no duplicate check and no reparenting.
		/// </summary>
		public void AddChild(CollapsibleHeaderButton child) {
			childButtons.Add(child);
		}

		private void OnSelectUpdate() {

			if (button.selected) {
				Uncollapse();

			} else {
				Collapse();
			}
		}


	}
}
