/*
 * Vertical list built by cloning the child ListBoxItem found in Awake, which stays hidden as the
 * template. Each added row is given the next index and placed one template height below the
 * previous row. Clear destroys every row, so indices start again at zero.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BC
{
	public class ListBox : MonoBehaviour
	{
		private ListBoxItem templateItem { get; set; }
		private float itemHeight { get; set; }
		private Vector2 itemBaseAnchoredPosition { get; set; }
		public List<ListBoxItem> items { get; private set; }

		void Awake()
		{
			items = new List<ListBoxItem>();
			templateItem = gameObject.GetComponentInChildren<ListBoxItem>();
			templateItem.gameObject.SetActive( false );

			RectTransform itemRect = templateItem.GetComponent<RectTransform>();
			itemHeight = itemRect.sizeDelta.y;
			itemBaseAnchoredPosition = itemRect.anchoredPosition;
		}

		public ListBoxItem AddItem()
		{
			GameObject newRowObj = Instantiate( templateItem.gameObject, transform, false );
			newRowObj.gameObject.SetActive( true );

			ListBoxItem newRow = newRowObj.GetComponent<ListBoxItem>();
			// The count before adding becomes the new row's index.
			newRow.listIndex = items.Count;

			RectTransform newRowRect = newRowObj.GetComponent<RectTransform>();
			newRowRect.localScale = templateItem.GetComponent<RectTransform>().localScale;
			Vector2 newAnchoredPosition = itemBaseAnchoredPosition;
			// Example: a 30-unit template at y 0 puts index 2 at y -60.
			newAnchoredPosition.y -= itemHeight * newRow.listIndex;
			newRowRect.anchoredPosition = newAnchoredPosition;

			items.Add( newRow );

			return newRow;
		}

		public void Clear()
		{
			foreach( ListBoxItem item in items )
			{
				GameObject.Destroy( item.gameObject );
			}
			items.Clear();
		}
	}
}
