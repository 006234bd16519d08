/*
 * Tints a UI Graphic according to the drawn state of the AirshipUIComponent on the same object. It
 * listens on that component's onLateStateUpdate, so colour changes land in the component's
 * LateUpdate after a state change was flagged. Start and OnEnable push the current colour
 * immediately. The graphic is found lazily on first use and then reused.
 */
using Corale.Colore.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BC
{
	/// <summary>
	/// RequireComponent makes sure the AirshipUIComponent that Awake fetches and subscribes to is
	/// present on the object.
	/// </summary>
	[RequireComponent( typeof( AirshipUIComponent ) )]
	[AddComponentMenu( "Airship/AirshipButtonTint" )]
	[ExecuteInEditMode]
	public class AirshipButtonTint : UIBehaviour
	{
		private AirshipUIComponent airshipComponent { get; set; }

		[ SerializeField ]
		private Graphic m_targetGraphic;
		private Graphic m_actualGraphic;

		[ SerializeField ]
		private Color m_normalColor = Color.white;

		[ SerializeField ]
		private Color m_highlightedColor = Color.white;

		[ SerializeField ]
		private Color m_focusedColor = Color.white;

		[ SerializeField ]
		private Color m_selectedColor = Color.white;

		[ SerializeField ]
		private Color m_selectedAndFocusedColor = Color.white;

		[ SerializeField ]
		private Color m_disabledColor = Color.white;

		[ SerializeField ]
		private Color m_disabledAndHoveringColor = Color.white;

		[ SerializeField ]
		private Color m_disabledAndSelectedColor = Color.white;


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

		protected override void OnEnable()
		{
			base.OnEnable();
			this.OnStateUpdate();
		}

		private void OnStateUpdate()
		{
			if ( this.m_actualGraphic == null )
			{
				this.m_actualGraphic = this.m_targetGraphic;
				if ( this.m_actualGraphic == null )
				{
					// Falls back to any Graphic on this object, such as an Image. If none exists,
					// the method does nothing and tries the lookup again on the next call.
					this.m_actualGraphic = this.GetComponent<Graphic>();
				}
			}

			if ( this.m_actualGraphic != null )
			{
				Color nextColor = this.m_normalColor;
				// With the base drawAsState, the Disabled and Focused flags win over the stored
				// state; unmatched states fall through to the normal colour.
				switch (this.airshipComponent.drawAsState)
				{
					case UIComponentState.FocusedAndSelected:
						nextColor = this.m_selectedAndFocusedColor;
						break;

					case UIComponentState.Selected:
						nextColor = this.m_selectedColor;
						break;

					case UIComponentState.Hovering:
						nextColor = this.m_highlightedColor;
						break;

					case UIComponentState.Focused:
						nextColor = this.m_focusedColor;
						break;

					case UIComponentState.Disabled:
						nextColor = this.m_disabledColor;
						break;

					case UIComponentState.DisabledAndSelected:
						nextColor = this.m_disabledAndSelectedColor;
						break;

					case UIComponentState.DisabledAndHovering:
						nextColor = this.m_disabledAndHoveringColor;
						break;
				}
				 
				this.m_actualGraphic.color = nextColor;
			}
		}
	}
}
