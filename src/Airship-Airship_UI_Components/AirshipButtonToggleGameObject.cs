/*
 * Shows or hides up to four optional objects from the AirshipUIComponent's focus, selection and
 * disabled flags. They are re-evaluated on each late state update and once in Start, and a null
 * slot is skipped.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using Corale.Colore.Annotations;

namespace BC
{
	[RequireComponent( typeof( AirshipUIComponent ) )]
	[AddComponentMenu( "Airship/AirshipButtonToggleGameObject" )]
	[ExecuteInEditMode]
	public class AirshipButtonToggleGameObject : UIBehaviour
	{
		private AirshipUIComponent airshipComponent { get; set; }

		[ SerializeField ]
		private GameObject m_focused;

		[ SerializeField ]
		private GameObject m_joypadFocused;

		[ SerializeField ]
		private GameObject m_selected;

		[ SerializeField ]
		private GameObject m_hideOnDisabled;


		protected override void Awake()
		{
			base.Awake();
			this.airshipComponent = this.GetComponent<AirshipUIComponent>();
			this.airshipComponent.onLateStateUpdate.AddListener( this.OnStateUpdate );
		}

		protected override void Start()
		{
			base.Start();
			this.OnStateUpdate();
		}

		private void OnStateUpdate()
		{
			if ( this.m_focused != null )
			{
				this.m_focused.SetActive(this.airshipComponent.drawAsFocused);
			}
			if ( this.m_joypadFocused != null )
			{
				// Shown only while the component is drawn focused and the UI manager reports the
				// joypad focus indicator as visible, so focus alone leaves it hidden.
				this.m_joypadFocused.SetActive(this.airshipComponent.drawAsFocused && this.airshipComponent.IsJoypadFocusShown());
			}
			if ( this.m_selected != null )
			{
				// The base component's IsSelected returns false; types that override it supply the
				// real answer.
				this.m_selected.SetActive(this.airshipComponent.IsSelected());
			}
			if ( this.m_hideOnDisabled != null )
			{
				this.m_hideOnDisabled.SetActive(!this.airshipComponent.drawAsDisabled);
			}
		}
	}
}
