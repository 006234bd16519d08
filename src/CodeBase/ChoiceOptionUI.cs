/*
 * Shows one choice. A caller writes text, sprite, value and drawAsDisabled, then calls Repopulate,
 * and the next Update copies them to the label, icon and button. Redraws happen at most once per
 * frame, however often Repopulate is called, and m_isDirty starts true so the first Update draws
 * the initial values. The ChoiceText and ChoiceIcon children are optional, but the object needs an
 * AirshipButton, which UpdateVisual uses directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace BC
{
	/// <summary> The raw down and dirty View of a ChoiceOptionUI instance, which is either a row in a significantly more fancy ListUI, or part of a ChoicePopupUI </summary>
	public class ChoiceOptionUI : UIBehaviour
	{
		#region PublicMembers
		[HideInInspector]
		public string text;
		
		[HideInInspector]
		public Sprite sprite;
		
		[HideInInspector]
		public object value;
		
		[HideInInspector]
		public bool drawAsDisabled;
		#endregion
		
		#region NonInspectorMembers
		protected bool m_isDirty = true;
		#endregion
		
		#region PrivateProperties
		private TextMeshProUGUI textField { get; set; }
		#endregion
		
		#region PublicProperties
		public AirshipButton button { get; private set; }
		#endregion

		#region UI References
		private Image icon { get; set; }
		#endregion
		
		#region UnityOverrides
		protected override void Awake()
		{
			base.Awake ();

			button = GetComponent<AirshipButton>();
			
			GameObject popupTextField = gameObject.FindChildByName( "ChoiceText", true );
			
			if( popupTextField != null )
				textField = popupTextField.GetComponent<TextMeshProUGUI>();

			popupTextField = gameObject.FindChildByName( "ChoiceIcon", true );
			
			if( popupTextField != null )
				icon = popupTextField.GetComponent<Image>();
		}
		#endregion

		public void Repopulate()
		{
			m_isDirty = true;
		}
		
		/// <summary>
		/// Virtual so subclasses can draw more fields. It runs only from Update, and only while the
		/// option is dirty.
		/// </summary>
		protected virtual void UpdateVisual()
		{
			if(textField != null)
			{
				textField.text = text;
			}

			button.drawAsDisabled = drawAsDisabled;

			if( icon != null )
			{
				icon.sprite = sprite;
				// With no sprite, the icon object is hidden rather than showing an empty image.
				icon.gameObject.SetActive( sprite != null );
			}
		}

		void Update()
		{
			if(m_isDirty)
			{
				UpdateVisual();
				m_isDirty = false;
			}
		}
	}
}
