using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
	/// <summary>
	/// ScrollRect that disables dragging, but you can still scroll within it using the touchpad or mousewheel
	/// </summary>
	[AddComponentMenu("Airship/NoDragScrollRect")]
	internal class NoDragScrollRect : ScrollRect
	{
		/// <summary>
		/// The empty drag handlers keep the base ScrollRect from ever dragging, while scroll-wheel
		/// input still reaches it.
		/// </summary>
		public override void OnBeginDrag(PointerEventData eventData)
		{
		}

		public override void OnDrag(PointerEventData eventData)
		{
		}

		public override void OnEndDrag(PointerEventData eventData)
		{
		}
	}
}
