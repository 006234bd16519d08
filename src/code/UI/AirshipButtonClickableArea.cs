/*
 * Forwards pointer enter, exit, down and up events received by this object to a linked
 * AirshipButton, so a separate area can act as that button's hit region.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BC {
	public class AirshipButtonClickableArea : UIBehaviour,
		IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler {

		/// <summary>
		/// Must be assigned in the inspector, because every handler calls it directly.
		/// </summary>
		[SerializeField] private AirshipButton m_airshipButton;

		protected override void Awake() {
			base.Awake();
		}

		public void OnPointerEnter( PointerEventData eventData ) {
			m_airshipButton.OnPointerEnter( eventData );
		}

		public void OnPointerExit( PointerEventData eventData ) {
			m_airshipButton.OnPointerExit( eventData );
		}

		public void OnPointerDown( PointerEventData eventData ) {
			m_airshipButton.OnPointerDown( eventData );
		}

		public void OnPointerUp( PointerEventData eventData ) {
			m_airshipButton.OnPointerUp( eventData );
		}
	}
}
