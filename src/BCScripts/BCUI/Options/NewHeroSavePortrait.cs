/*
 * Caches the layout element, portrait image and optional level text of a save portrait so that
 * other code can size and fill it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace BC
{

	/// <summary>
	/// Options controller for new save portrait
	/// </summary>
	public class NewHeroSavePortrait : UIBehaviour
	{
		public LayoutElement layoutElement { get; private set; }

		public Image portrait { get; private set; }

        public TextMeshProUGUI level { get; private set; }

		/// <summary>
		/// Write-only; sets the preferred width and height to the same value so the portrait stays
		/// square. It needs Awake to have found a LayoutElement first.
		/// </summary>
		public int portraitSize
		{
			set
			{
				layoutElement.preferredHeight = value;
				layoutElement.preferredWidth = value;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			layoutElement = gameObject.GetComponent<LayoutElement>();
			// GetComponentInChildren also checks this GameObject, so an Image here is found before
			// any child's.
			portrait = gameObject.GetComponentInChildren<Image>();

            // level stays null when no child named "TextMeshPro_CharLevel" exists, so callers must
            // check it before use.
            GameObject levelGameObject = gameObject.FindChildByName("TextMeshPro_CharLevel");
            if (levelGameObject != null)
            {
                level = levelGameObject.GetComponent<TextMeshProUGUI>();
            }
		}
	}
}
