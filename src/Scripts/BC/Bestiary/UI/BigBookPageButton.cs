/*
 * Sets the big book's next page to this button's page when the button is selected, unless that
 * page is already current.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC {
	public class BigBookPageButton : UIBehaviour {
		[SerializeField]
		BigBookUI.Page m_page;
		AirshipButton button { get; set; }

		public BigBookUI.Page page { get { return m_page; } }

		protected override void Awake() {
			button = gameObject.GetComponent<AirshipButton>();
			button.onSelected.AddListener(() => {
				OpenPageFromButton();
			});
		}

		void OpenPageFromButton() {
			// Only nextPage is assigned here; BigBookUI performs the actual page change.
			if(UIBehaviourSingleton<BigBookUI>.Instance.currentPage != page) {
				UIBehaviourSingleton<BigBookUI>.Instance.nextPage = page;
			}
		}

	}
}
