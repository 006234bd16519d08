/*
 * Wraps a Unity Slider as a focusable control whose value moves in fixed ticks. Arrow-button
 * clicks, held joypad input and dragging the slider all change the value. Populate sets the range,
 * tick count and value, and each value write is clamped and marks the value dirty. LateUpdate then
 * pushes the value to the Unity slider and enables each arrow only when that direction is open.
 * The slider's change event feeds back into sliderValue, and only differing values are taken.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

namespace BC
{
    [DisallowMultipleComponent]
    [AddComponentMenu("Airship/AirshipUISlider")]
    public class AirshipUISlider : AirshipUIFocusableItem {
        protected List<object> data = new List<object>();
        [SerializeField]
        UnityEngine.UI.Slider m_slider;
        [SerializeField]
        AirshipButton m_leftButton;
        [SerializeField]
        AirshipButton m_rightButton;
        /// <summary>
        /// Kept within [min, max] by the sliderValue setter.
        /// </summary>
        float m_sliderValue = 0.0f;
        int m_ticks = 0;
        float m_min = 0.0f;
        float m_max = 0.0f;
        const int HoldLeftRightActionId = 51;




        protected override void Awake() 
        {
            base.Awake();

            m_leftButton.focusable = false;
            m_leftButton.onSelectedClicked.AddListener(OnMoveLeftViaClick);

            m_rightButton.focusable = false;
            m_rightButton.onSelectedClicked.AddListener(OnMoveRightViaClick);

            m_slider.onValueChanged.AddListener(OnMoveViaClick);
        }

        public float sliderValue {
            get
            {
                return m_sliderValue;
            }

            set
            {
                // Clamps, e.g. range 0..10 with 12 stores 10, and marks dirty even when the value
                // is unchanged.
                m_sliderValue = Mathf.Clamp(value, min, max);
                SetDirty (UIComponentDirty.Value);
            }
        }

        public int ticks {
            get
            {
                return m_ticks;
            }

            set
            {
                m_ticks = value;
            }
        }
        
        public float tickValue { 
            get 
            {
                // Range over tick count: 0..1 with 10 ticks gives 0.1. With 0 ticks and a
                // non-empty range the float step is infinite, so one step jumps to the end.
                return (max - min) / ticks;
            } 
        }

        public float min {
            get { return m_min; }
            set
            {
                // Keeps the Unity slider's bounds in step; reassigning sliderValue re-clamps the
                // current value into the new range.
                m_min = value;
                m_slider.minValue = value;
                sliderValue = sliderValue;
            }
        }
        
        public float max {
            get { return m_max; }
            set
            {
                m_max = value;
                m_slider.maxValue = value;
                sliderValue = sliderValue;
            }
        }

        /// <summary>
        /// Range is set before the value so the value clamps into the new range: Populate(0, 100,
        /// 20, 35) gives a tick of 5 and a value of 35.
        /// </summary>
        public void Populate(float _min, float _max, int _ticks, float _value = 0.0f) 
        {
            min = _min;
            max = _max;
            ticks = _ticks;
            sliderValue = _value;
        }

        protected bool OnMoveRight()
        {
            // Steps only while below max, and a final overshoot is clamped: range 0..1, tick 0.3,
            // from 0.9 gives 1.0.
            if (sliderValue < max)
            {
                sliderValue += tickValue;
                return true;
            }

            return false;
        }

        protected void OnMoveRightViaClick()
        {
            m_rightButton.selected = false;
            if (OnMoveRight())
            {
                valueUpdatedViaClick = true;
            }
        }

        protected bool OnMoveLeft()
        {
            if (sliderValue > min)
            {
                sliderValue -= tickValue;
                return true;
            }
            return false;
        }

        protected void OnMoveLeftViaClick()
        {
            m_leftButton.selected = false;
            if (OnMoveLeft())
            {
                valueUpdatedViaClick = true;
            }
        }

        protected void OnMoveViaClick(float newValue)
        {
            // LateUpdate writes sliderValue into the Unity slider, so the change event it raises
            // matches and is ignored; only differing values, such as drags, count as clicks.
            if (newValue != sliderValue)
            {
            sliderValue = newValue;
            valueUpdatedViaClick = true;
            }
        }

        public override bool HandleUIInputEvent(UIInputEvent evt, IAirshipUIComponent bubbledFromChild = null) {
			// Held events with this action id step once per event with no time delay and are
			// consumed while enabled; a positive axis steps right.
			if (evt.state == UIKeyState.Held)
            {                              
                if (IsUIEnabled() && evt.actionId == HoldLeftRightActionId)
                {
                    if (evt.axis == UIAxisDirection.Positive)
                            {
                                OnMoveRight();
                            }
                            else
                            {
                                OnMoveLeft();
                            }
                            
                            valueUpdatedViaJoypad = true;

                     HandleOnInputEvents(evt);
                     return true;
                            
                }
            } 
            return base.HandleUIInputEvent(evt, this);
        }

        protected override void Update() 
        {
            bool stateChanged = IsDirty(UIComponentDirty.State);
            bool hoverChanged = IsDirty(UIComponentDirty.Hover);

            base.Update();

            if (stateChanged)
            {
                // The first matching rule wins, so focused and selected outranks every other
                // combination; Default applies when none match.
                UIComponentState newState = UIComponentState.Default;
                if (IsFocused() && IsSelected())
                {
                    newState = UIComponentState.FocusedAndSelected;
                }
                else if (IsSelected() && !IsUIEnabled())
                {
                    newState = UIComponentState.DisabledAndSelected;
                }
                else if (IsSelected())
                {
                    newState = UIComponentState.Selected;
                }
                else if (!IsUIEnabled() && IsHovering())
                {
                    newState = UIComponentState.DisabledAndHovering;
                }
                else if (IsHovering())
                {
                    newState = UIComponentState.Hovering;
                }
                else if (IsFocused())
                {
                    newState = UIComponentState.Focused;
                }
                else if (!IsUIEnabled())
                {
                    newState = UIComponentState.Disabled;
                }
                state = newState;

                if (hoverChanged)
                {
					if (isHovering)
					{
						onHovering.Invoke();
					}
					else
					{
                    	onStopHovering.Invoke();
					}
                }
            }

        }

        protected override void LateUpdate() 
        {
            bool valueChanged = IsLateDirty(UIComponentDirty.Value);
            base.LateUpdate();

            if (valueChanged)
            {
                // Syncs the Unity slider and arrows only when the value was dirty; at min the left
                // arrow is disabled.
                m_slider.value = sliderValue;
        		m_leftButton.SetUIEnabled(sliderValue > min);
                m_rightButton.SetUIEnabled(sliderValue < max);
            }

        }
    }
}
