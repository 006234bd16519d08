using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{
	/// <summary>
	/// The object that shows up near each book page
	/// </summary>
	[AddComponentMenu("Airship/BookUI/BookLegend")]
	public class BookLegend : UIBehaviour
	{
		/// <summary> The button on the legend </summary>
		public AirshipButton button
		{
			get;
			private set;
		}

		/// <summary> The legend's art </summary>
		public AirshipUIControlArtToggle art
		{
			get;
			private set;
		}

		/// <summary> The text that appears inside the legend </summary>
		public TextMeshProUGUI label
		{
			get;
			private set;
		}

		protected override void Awake()
		{
			base.Awake();

			this.button = this.gameObject.GetComponent<AirshipButton>();
			// Both ButtonIcon and LegendLabel children must exist under the legend, or Awake
			// fails.
			this.art = this.gameObject.FindChildByName("ButtonIcon", true).GetComponent<AirshipUIControlArtToggle>();
			this.label = this.gameObject.FindChildByName("LegendLabel", true).GetComponent<TextMeshProUGUI>();
		}
	}
}
