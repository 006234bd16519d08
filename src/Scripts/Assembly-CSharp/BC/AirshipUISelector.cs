/*
 * Lets the user step through a list of values by index with two arrow buttons or a held joypad
 * direction. Populate fills the list and selects an index. Each index change fires
 * onEarlyValueUpdate and marks the value dirty. LateUpdate then enables each arrow only when a
 * move that way is possible. Held input is rate-limited from lastValueUpdateTime, which each
 * successful step refreshes, and Update derives the visual state from focus, selection, hover and
 * enabled flags.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections.Generic;

namespace BC
{
    [DisallowMultipleComponent]
    [AddComponentMenu("Airship/AirshipUISelector")]
    public class AirshipUISelector : AirshipUIFocusableItem {
        /// <summary>
        /// Options the index points into; selectedData reads from here.
        /// </summary>
        protected List<object> data = new List<object>();
        [SerializeField]
        AirshipButton m_leftButton;
        [SerializeField]
        AirshipButton m_rightButton;
        /// <summary>
        /// Can be out of range, e.g. -1 during Populate or any value set from outside; selectedData
        /// then returns null.
        /// </summary>
        int m_selectedIndex = 0;



        /// <summary>
        /// Unscaled time of the last successful step; a held direction steps at most once per 0.4 s
        /// after it.
        /// </summary>
        protected float lastValueUpdateTime { get; set; }
        const float TimeBetweenSelectorValueUpdate = 0.4f;
        const int HoldLeftRightActionId = 51;



        protected override void Awake() 
        {
            base.Awake();

            // Neither arrow button can take focus; a click on either steps the index.
            m_leftButton.focusable = false;
            m_leftButton.onSelectedClicked.AddListener(OnMoveLeftViaClick);

            m_rightButton.focusable = false;
            m_rightButton.onSelectedClicked.AddListener(OnMoveRightViaClick);
        }

        protected override void OnDisable() {
            base.OnDisable();

            // Fires onStopHovering before clearing the flags, so listeners get the end of an
            // active hover when the selector is disabled.
            if (isHovering)
            {
                onStopHovering.Invoke();
            }

            isMouseLeftDown = false;
            isMouseRightDown = false;
            isHovering = false;
        }

        public int selectedIndex {
            get
            {
                return m_selectedIndex;
            }

            set
            {
                // Writing the current index does nothing; a change fires onEarlyValueUpdate at
                // once and marks value and visibility dirty for the frame's later work.
                if (m_selectedIndex != value)
                {
                    m_selectedIndex = value;
                    onEarlyValueUpdate.Invoke();
                    SetDirty (UIComponentDirty.ValueAndVisibility);
                }
            }
        }

        public object selectedData {
            get
            {
                // Null for an empty list or an out-of-range index.
                if (selectedIndex >= 0 && selectedIndex < dataSize)
                {
                    return data[selectedIndex];
                }

                return null;
            }
        }
        
        
        public void Populate(List<object> newData, int newIndex = 0) 
        {
            data.Clear();
            data.AddRange(newData);
            // Forcing -1 makes the setter see a change, so events fire even when newIndex equals
            // the old index. newIndex itself is not bounds-checked.
            m_selectedIndex = -1;
            selectedIndex = newIndex;
        }

        private int dataSize { 
            get 
            {
                return data.Count; 
            } 
        }

        /// <summary>
        /// Steps only below the last index: with 3 items, index 2 returns false, and an empty list
        /// never moves. True only when the index changed.
        /// </summary>
        protected bool OnMoveRight()
        {
            if (selectedIndex < (dataSize - 1))
                {
                    lastValueUpdateTime = Time.unscaledTime;
                    selectedIndex += 1;
                    return true;
                }

            return false;
        }

        protected void OnMoveRightViaClick()
        {
            // The button's selected state is cleared first; valueUpdatedViaClick is set only when
            // the index actually moved.
            m_rightButton.selected = false;
            if (OnMoveRight())
            {
                valueUpdatedViaClick = true;
            }
        }

        protected bool OnMoveLeft()
        {
            // Stops at index 0; an index of -1 cannot move left either.
            if (selectedIndex > 0)
                {
                    lastValueUpdateTime = Time.unscaledTime;
                    selectedIndex -= 1;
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

        public override bool HandleUIInputEvent(UIInputEvent evt, IAirshipUIComponent bubbledFromChild = null) {
			// Held events with this action id are consumed while enabled: true is returned even
			// when the delay blocks the step, and a positive axis steps right. All other events go
			// to the base handler.
			if (evt.state == UIKeyState.Held)
            {                              
                if (IsUIEnabled() && evt.actionId == HoldLeftRightActionId)
                {
                    if (Slomo.HasTimePassedUnscaled(lastValueUpdateTime, TimeBetweenSelectorValueUpdate))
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
                     }
                     HandleOnInputEvents(evt);
                     return true;
                            
                }
            } 
            return base.HandleUIInputEvent(evt, this);
        }


        protected override void Update() 
        {
            // Flags are sampled before base.Update, and the work after it depends on those
            // samples.
            bool stateChanged = IsDirty(UIComponentDirty.State);
            bool hoverChanged = IsDirty(UIComponentDirty.Hover);

            base.Update();

            if (stateChanged)
            {
                // The first matching rule wins: disabled + hovered + unselected gives
                // DisabledAndHovering, disabled + selected gives DisabledAndSelected, and Default
                // applies when none match.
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

                // Hover events fire only in frames where the state flag was also dirty.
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



        public override void LoseFocus()
        {
            base.LoseFocus();
        }

        protected override void LateUpdate() 
        {
            bool valueChanged = IsLateDirty(UIComponentDirty.Value);
            base.LateUpdate();

            if (valueChanged)
            {
        		// Mirrors the move bounds: with 3 items at index 0 the left arrow is disabled and
        		// the right enabled.
        		m_leftButton.SetUIEnabled(selectedIndex > 0);
                m_rightButton.SetUIEnabled(selectedIndex < (dataSize - 1));
            }

        }
    }
}
