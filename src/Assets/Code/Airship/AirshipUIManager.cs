/*
 * Coordinates airship menu input, focus and cursor. Rewired button callbacks and per-frame stick
 * polling both feed CreateSingleInputEvent, which throttles each press against a record of
 * recently used events and appends it to a small queue. Update then hands at most one fresh event
 * per frame to the focused IAirshipUIComponent, and falls back to toggling the pause menu when
 * that event goes unhandled. AirshipUIRoot instances register and unregister themselves here; when
 * nothing holds focus, Update asks them to take it, newest first. Update also follows the last
 * active controller to choose control art and cursor visibility. Initialize sets up the player,
 * the callbacks and the held-time tables that the throttle and cursor code read, so it has to run
 * before them.
 */
using Rewired;
using RewiredConsts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Action = RewiredConsts.Action;

namespace BC
{
    public class AirshipUIManager : Singleton<AirshipUIManager>
    {
        /// <summary>
        /// Seconds after the last mouse use during which an already visible cursor stays shown once
        /// a non-joystick controller takes over.
        /// </summary>
        private const float MouseIdleFadeTime = 10.0f;
        /// <summary>
        /// Sideways-offset tolerances used by ReturnCloserToTarget. When two candidates' sideways
        /// offsets differ by less than this, the one nearer along the travel direction wins. The
        /// strict value applies with hardFocusDirection and the loose value otherwise.
        /// </summary>
        private const float AllowedSimilarDistanceDiff = 10.0f;
        private const float AllowedSimilarDistanceDiffLoose = 80.0f;
        /// <summary>
        /// CreateSingleInputEvent drops new input while six events are already waiting.
        /// </summary>
        private const int MaxQueuedInputEvents = 6;
        /// <summary>
        /// Minimum gap between two used events with the same action, axis and key state, for
        /// actions that are neither navigation nor scroll.
        /// </summary>
        private const float TimeBufferBetweenInput = 0.1f;
        private const float TimeBeforeInputStale = 0.5f; //after this long a queued input becomes stale and useless and gets removed from the queue
        /// <summary>
        /// Navigation repeat gaps shrink the longer a direction is held: 0.2 s below 0.5 s held,
        /// 0.14 s past 0.5 s and 0.09 s past 1 s. Scroll follows the same shape with 0.12, 0.09 and
        /// 0.05 s. For example, a stick held right for 1.2 s yields a new Right event at most every
        /// 0.09 s.
        /// </summary>
        private const float TimeBufferDirectionStage1 = 0.2f;
        private const float TimeBufferDirectionStage2 = 0.14f;
        private const float TimeBufferDirectionStage3 = 0.09f;
        private const float TimeDirectionHeldStage2 = 0.5f;
        private const float TimeDirectionHeldStage3 = 1.0f;
        private const float TimeBufferScrollStage1 = 0.12f;
        private const float TimeBufferScrollStage2 = 0.09f;
        private const float TimeBufferScrollStage3 = 0.05f;
        private const float TimeScrollHeldStage2 = 0.5f;
        private const float TimeScrollHeldStage3 = 1.0f;
        // UI input suppression sources; the value is the number of frames each suppresses UI input for (SuppressUIInput( (int)... ))
        public enum AirShipUILayers { CraftingUI = 1 }
        public enum InputSuppressionMask { BeastInteraction = 1 }
        public enum eUIInputSuppressionReason { LogoSplash = 1 }

        /// <summary>
        /// Cleared only by Deactivate. While it is false, Update, OnGUI and all input handling
        /// stop, and IsUIActive reports false.
        /// </summary>
        private bool m_enabled = true;
        /// <summary>
        /// UpdateCursorArt chooses the click pair while Select is held, the target pair while
        /// hovering, and the plain pair otherwise.
        /// </summary>
        public Texture2D cursorTexture;
        public Vector2 cursorHotSpot = Vector2.zero;
        public Texture2D cursorTargetTexture;
        public Vector2 cursorTargetHotSpot = Vector2.zero;
        public Texture2D cursorClickTexture;
        public Vector2 cursorClickHotSpot = Vector2.zero;

        /// <summary>
        /// Kept in registration order with duplicates refused. Update scans from the end, so the
        /// latest-registered root gets first chance at focus.
        /// </summary>
        protected List<AirshipUIRoot> m_uiRoots = new List<AirshipUIRoot>();

        /// <summary>
        /// Frame number through which UI input counts as suppressed; IsInputSuppressed compares
        /// with &lt;=, so the bound is inclusive.
        /// </summary>
        private float m_suppressInputUntilFrame = 0;
        /// <summary>
        /// Key state and last frame for the single-state suppression set by
        /// SuppressUIInput(UIKeyState, bool). The value -1 keeps it inactive until first set.
        /// </summary>
        private UIKeyState m_suppressedKeyState = UIKeyState.Pressed;
        private float m_suppressKeyStateUntilFrame = -1;
        /// <summary>
        /// Both pause flags are cleared at the end of every Update, so a caller must set them again
        /// each frame to keep pausing blocked.
        /// </summary>
        private bool m_pauseSuppressed = false;
        private bool m_backToPauseSuppressed = false;

        /// <summary>
        /// Events waiting for dispatch, oldest first.
        /// </summary>
        private List<UIInputEvent> m_queuedInputEvents = new List<UIInputEvent>();
        /// <summary>
        /// Holds one record per action, axis and key state, stamped with the time it last produced
        /// a queued event. TimeBufferPassed reads it to throttle repeats, and only ClearInputQueue
        /// empties it.
        /// </summary>
        private List<UIInputEvent> m_usedInputEvents = new List<UIInputEvent>();
        /// <summary>
        /// Seconds each direction has been held on the navigation and scroll sticks. Initialize
        /// fills both tables with all four directions, and polling resets an entry to zero as soon
        /// as that direction falls inside the deadzone.
        /// </summary>
        private Dictionary<UIDirection, float> directionHeldTimes{ get; set; }
        private Dictionary<UIDirection, float> scrollHeldTimes { get; set; }
        private Player playerInput{ get; set; }

        /// <summary>
        /// Set by SetCursorHighlighting and cleared in Update right after the cursor pass reads it,
        /// so it only counts for the frame in which it was set.
        /// </summary>
        private bool m_mouseIsHovering = false;
        /// <summary>
        /// Unscaled time of the last Update in which the mouse was the last active controller.
        /// </summary>
        private float m_mouseLastUseTime = 0;
        /// <summary>
        /// Whether focus highlights for pad or keyboard navigation are shown. Update marks the
        /// current focus dirty whenever this changes.
        /// </summary>
        private bool m_isJoypadFocusShown = true;
        
        private IAirshipUIComponent m_currentUIFocus = null;
        private IAirshipUIComponent m_currentUIHover = null;
        private Controller m_lastController = null;
        private ControlArtType m_currentArtType;
        private UIAxisDirection m_lastDirectionAxis;
        private int m_lastDirectionAction = -1;

        /// <summary>
        /// Binds to the current player's Rewired input. Every just-pressed and just-released button
        /// action is routed to OnAnyButtonInput or OnAnyButtonReleased, and a controller connection
        /// triggers an input-scheme refresh.
        /// </summary>
        public void Initialize()
        {
            playerInput = ReInput.players.GetPlayer( Singleton<GlobalVars>.Instance.currentPlayerId );
            playerInput.AddInputEventDelegate( OnAnyButtonInput, UpdateLoopType.Update, InputActionEventType.ButtonJustPressed );
            playerInput.AddInputEventDelegate( OnAnyButtonReleased, UpdateLoopType.Update, InputActionEventType.ButtonJustReleased );
            ReInput.ControllerConnectedEvent += OnControllerConnected;
            
            // The initial art type prefers the first joystick, then the first keyboard. If neither
            // exists, m_currentArtType keeps its default until Update sees an active controller.
            m_lastController = playerInput.controllers.GetController( ControllerType.Joystick, 0 );
            if ( m_lastController == null ) m_lastController = playerInput.controllers.GetController( ControllerType.Keyboard, 0 );
            
            if (m_lastController != null)
            {
                UpdateControlArtType( GetControlArtTypeFromController( m_lastController ) );
            }

            // Both tables need an entry for every direction because the buffer lookups index them
            // directly.
            directionHeldTimes = new Dictionary<UIDirection, float>();
            directionHeldTimes.Add(UIDirection.Up, 0);
            directionHeldTimes.Add(UIDirection.Down, 0);
            directionHeldTimes.Add(UIDirection.Left, 0);
            directionHeldTimes.Add(UIDirection.Right, 0);

            scrollHeldTimes = new Dictionary<UIDirection, float>();
            scrollHeldTimes.Add(UIDirection.Up, 0);
            scrollHeldTimes.Add(UIDirection.Down, 0);
            scrollHeldTimes.Add(UIDirection.Left, 0);
            scrollHeldTimes.Add(UIDirection.Right, 0);
        }

        /// <summary>
        /// True only while the manager is enabled and at least one root is registered. This decides
        /// whether button presses are queued for the UI or handled as pause and back shortcuts.
        /// </summary>
        public bool IsUIActive()
        {
            return m_enabled && m_uiRoots.Count > 0;
        }
        
        public static bool IsDirection(int actionId)
        {
            return (actionId == Action.Menu_Vertical || actionId == Action.Menu_Horizontal);
        }

        public static UIDirection GetDirection( int actionId, UIAxisDirection axis)
        {
            if ( IsUp( actionId, axis ) ) { return UIDirection.Up; }
            if ( IsDown( actionId, axis ) ) { return UIDirection.Down; }
            if ( IsLeft( actionId, axis ) ) { return UIDirection.Left; }
            if ( IsRight( actionId, axis ) ) { return UIDirection.Right; }
            return UIDirection.None;
        }

        public static bool IsUp( int actionId, UIAxisDirection axis ) { return actionId == Action.Menu_Vertical && axis == UIAxisDirection.Positive; }
        public static bool IsDown( int actionId, UIAxisDirection axis ) { return actionId == Action.Menu_Vertical && axis == UIAxisDirection.Negative; }
        public static bool IsLeft( int actionId, UIAxisDirection axis ) { return actionId == Action.Menu_Horizontal && axis == UIAxisDirection.Negative; }
        public static bool IsRight( int actionId, UIAxisDirection axis ) { return actionId == Action.Menu_Horizontal && axis == UIAxisDirection.Positive; }

        public static bool IsScroll( int actionId )
        {
            return (actionId == Action.Menu_Scroll_Vertical || actionId == Action.Menu_Scroll_Horizontal);
        }

        public static UIDirection GetScrollDirection( int actionId, UIAxisDirection axis )
        {
            if ( IsScrollUp( actionId, axis ) ) { return UIDirection.Up; }
            if ( IsScrollDown( actionId, axis ) ) { return UIDirection.Down; }
            if ( IsScrollLeft( actionId, axis ) ) { return UIDirection.Left; }
            if ( IsScrollRight( actionId, axis ) ) { return UIDirection.Right; }
            return UIDirection.None;
        }

        public static bool IsScrollUp( int actionId, UIAxisDirection axis ) { return actionId == Action.Menu_Scroll_Vertical && axis == UIAxisDirection.Positive; }
        public static bool IsScrollDown( int actionId, UIAxisDirection axis ) { return actionId == Action.Menu_Scroll_Vertical && axis == UIAxisDirection.Negative; }
        public static bool IsScrollLeft( int actionId, UIAxisDirection axis ) { return actionId == Action.Menu_Scroll_Horizontal && axis == UIAxisDirection.Negative; }
        public static bool IsScrollRight( int actionId, UIAxisDirection axis ) { return actionId == Action.Menu_Scroll_Horizontal && axis == UIAxisDirection.Positive; }

        /// <summary>
        /// Chooses which of two candidates navigation from target should move to in the event's
        /// direction, or returns null if neither lies ahead. A candidate that is the target itself,
        /// or that has the target somewhere beneath it in the transform hierarchy, is discarded
        /// first, so navigation never lands on the current element or its ancestors.
        /// </summary>
        public static IAirshipUIComponent ReturnCloserToTarget( UIInputEvent evt, IAirshipUIComponent target, IAirshipUIComponent obj1, IAirshipUIComponent obj2, bool hardFocusDirection = false )
        {
            if ( obj1 != null )
            {
                if ( target == obj1 || target.cachedTransform.IsChildOf( obj1.cachedTransform ) ) { obj1 = null; }
            }
            if ( obj2 != null )
            {
                if ( target == obj2 || target.cachedTransform.IsChildOf( obj2.cachedTransform ) ) { obj2 = null; }
            }

            float t_x = 0;
            float t_y = 0;

            float x_dist_1 = 0;
            float y_dist_1 = 0;

            float x_dist_2 = 0;
            float y_dist_2 = 0;

            // For a navigation action, the x_dist values hold how far a candidate lies ahead along
            // the travel direction, and the y_dist values hold its sideways offset. The multiplier
            // makes "ahead" positive in every direction: a Negative (left) move uses t_x minus the
            // candidate's x, and a right move flips that sign. A discarded candidate keeps
            // distance 0 and so never counts as ahead.
            if ( evt.actionId == Action.Menu_Horizontal )
            {
                float multiplier = evt.axis == UIAxisDirection.Negative ? 1 : -1;

                t_x = target.cachedTransform.position.x;
                t_y = target.cachedTransform.position.y;

                if ( obj1 != null )
                {
                    x_dist_1 = (t_x - obj1.cachedTransform.position.x) * multiplier;
                    y_dist_1 = Math.Abs( obj1.cachedTransform.position.y - t_y  );
                }
                if ( obj2 != null )
                {
                    x_dist_2 = (t_x - obj2.cachedTransform.position.x) * multiplier;
                    y_dist_2 = Math.Abs(obj2.cachedTransform.position.y - t_y);
                }
            }
            else if ( evt.actionId == Action.Menu_Vertical )
            {
                // The same measure on the vertical axis: a Negative (down) move counts candidates
                // below the target as ahead, and the sideways offset is horizontal.
                float multiplier = evt.axis == UIAxisDirection.Negative ? 1 : -1;

                t_y = target.cachedTransform.position.y;
                t_x = target.cachedTransform.position.x;

                if ( obj1 != null )
                {
                    x_dist_1 = (t_y - obj1.cachedTransform.position.y) * multiplier;
                    y_dist_1 = Math.Abs(obj1.cachedTransform.position.x - t_x);
                }
                if ( obj2 != null )
                {
                    x_dist_2 = (t_y - obj2.cachedTransform.position.y) * multiplier;
                    y_dist_2 = Math.Abs(obj2.cachedTransform.position.x - t_x);
                }
            }
            else
            {
                // For actions other than navigation, plain straight-line distance decides, and a
                // tie returns obj2.
                return Vector3.Distance( target.cachedTransform.position, obj1.cachedTransform.position ) < Vector3.Distance( target.cachedTransform.position, obj2.cachedTransform.position ) ? obj1 : obj2;
            }

            // Both elements are suitable
            if ( x_dist_1 > 0 && x_dist_2 > 0 )
            {
                // Worked example moving right from a target at (0,0): obj1 at (100,5) is 100 ahead
                // and 5 sideways; obj2 at (50,60) is 50 ahead and 60 sideways. The sideways
                // offsets differ by 55, which is under the loose 80, so the nearer-ahead obj2
                // wins. With hardFocusDirection the limit is 10, so the code falls through to the
                // sideways comparison and picks obj1. Equal ahead distances also go straight to
                // the sideways comparison.
                if ( x_dist_1 != x_dist_2 ) // If we have looser restrictions on "as the crow flies" (hardFocusDirection == false) and difference of the two elements is below a certain threshold, 
                {                           // we must keep moving towards the preferred movement direction
                    if ( Math.Abs( y_dist_1 - y_dist_2 ) < (hardFocusDirection ? AllowedSimilarDistanceDiff : AllowedSimilarDistanceDiffLoose) )
                    {
                        return (x_dist_1 < x_dist_2) ? obj1 : obj2;
                    }
                }

                // Go with whichever element is closer by a "vertical" distance
                return (y_dist_1 < y_dist_2) ? obj1 : obj2;
            }
            // Only obj1 is suitable
            else if ( x_dist_1 > 0 )
            {
                // With only one candidate ahead, loose mode accepts it at any angle. Strict mode
                // requires its sideways offset to be smaller than its forward distance, which
                // keeps it within 45 degrees of the travel direction; for example, 30 ahead and 40
                // sideways is rejected.
                return (!hardFocusDirection || y_dist_1 < x_dist_1) ? obj1 : null;
            }
            // Only obj2 is suitable
            else if ( x_dist_2 > 0 )
            {
                return (!hardFocusDirection || y_dist_2 < x_dist_2) ? obj2 : null;
            }

            return null;
        }

        public ReadOnlyCollection<AirshipUIRoot> GetUIRoots()
        {
            return m_uiRoots.AsReadOnly();
        }

        /// <summary>
        /// Because duplicates are refused, repeated registration from a root's Update leaves its
        /// original position in the list unchanged.
        /// </summary>
        public void RegisterUIRoot( AirshipUIRoot root )
        {
            if ( !m_uiRoots.Contains( root ) )
            {
                m_uiRoots.Add( root );
            }
        }

        /// <summary>
        /// If a root that is being disabled holds the current focus, focus is dropped with
        /// LoseFocus so that the next Update can hand it to another root. A destroying root skips
        /// this and is only removed. Removing a root that is not registered has no effect.
        /// </summary>
        public void UnregisterUIRoot( AirshipUIRoot root, bool destroying = false )
        {
            if ( !destroying && m_currentUIFocus != null && root.ContainsCurrentFocus() )
            {
                ResetFocus( destroying );
            }

            m_uiRoots.Remove( root );
        }

        private void TogglePause()
        {
            UIBehaviourSingleton<PauseMenu>.Instance.Toggle();
        }

        /// <summary>
        /// While the UI is active and not suppressed, every pressed action becomes a queued Pressed
        /// event with the default Positive axis. Otherwise, when enabled with no roots and no
        /// suppression, Pause toggles the pause menu directly. Back does the same only when the
        /// last active controller is keyboard or mouse and back-to-pause is not suppressed. Pause
        /// suppression blocks both.
        /// </summary>
        private void OnAnyButtonInput( InputActionEventData data )
        {
            if ( IsUIActive() && !IsInputSuppressed() )
            {
                CreateSingleInputEvent( data.actionId, UIKeyState.Pressed );
            }
            else if ( m_enabled && !IsInputSuppressed() && !IsPauseSuppressed() )
            {
                if ( data.actionId == Action.Pause )
                {
                    TogglePause();
                }
                else if ( data.actionId == Action.Back && !m_backToPauseSuppressed )
                {
                    ControllerType type = ReInput.controllers.GetLastActiveController().type;
                    if ( type == ControllerType.Keyboard || type == ControllerType.Mouse )
                    {
                        TogglePause();
                    }
                }
            }
        }

        /// <summary>
        /// Releases reach the queue only under the same conditions as presses; otherwise they are
        /// dropped.
        /// </summary>
        private void OnAnyButtonReleased( InputActionEventData data )
        {
            if ( IsUIActive() && !IsInputSuppressed() )
            {
                CreateSingleInputEvent( data.actionId, UIKeyState.Released );
            }
        }

        private void OnControllerConnected( ControllerStatusChangedEventArgs args )
        {
            Singleton<InputSchemeManager>.Instance.ForceRefresh();
        }

        public void SuppressPauseMenu()
        {
            m_pauseSuppressed = true;
        }

        public bool IsPauseSuppressed()
        {
            return m_pauseSuppressed;
        }

        public void SuppressBackToPause()
        {
            m_backToPauseSuppressed = true;
        }

        private void ClearInputQueue()
        {
            m_queuedInputEvents.Clear();
            m_usedInputEvents.Clear();
        }

        /// <summary>
        /// Chooses the repeat gap from how long the pressed direction has been held, using strict
        /// greater-than thresholds. For example, 0.6 s held gives 0.14 s and exactly 0.5 s still
        /// gives 0.2 s.
        /// </summary>
        private float GetTimeBufferForDirection( int actionId, UIAxisDirection axis )
        {
            UIDirection pressDirection = GetDirection( actionId, axis );

            if (directionHeldTimes[pressDirection] > TimeDirectionHeldStage3)
            {
                return TimeBufferDirectionStage3;
            }
            else if ( directionHeldTimes[pressDirection] > TimeDirectionHeldStage2 )
            {
                return TimeBufferDirectionStage2;
            }

            return TimeBufferDirectionStage1;
        }

        /// <summary>
        /// Mirrors the direction version, using the scroll held times and the scroll stages.
        /// </summary>
        private float GetTimeBufferForScroll( int actionId, UIAxisDirection axis )
        {
            UIDirection pressDirection = GetScrollDirection( actionId, axis );

            if (scrollHeldTimes[pressDirection] > TimeScrollHeldStage3)
            {
                return TimeBufferScrollStage3;
            }
            else if (scrollHeldTimes[pressDirection] > TimeScrollHeldStage2)
            {
                return TimeBufferScrollStage2;
            }

            return TimeBufferScrollStage1;
        }

        /// <summary>
        /// Returns true when no recent used event blocks this one. For navigation, an event in any
        /// direction with the same key state blocks, and the gap comes from how long the new
        /// direction has been held; scroll behaves the same among scroll actions. Other actions are
        /// blocked only by the same action, axis and state within 0.1 s. Example: a Right press
        /// used at t=1.00 with Left held for 0 s blocks a Left press until t=1.20.
        /// </summary>
        private bool TimeBufferPassed(int actionId, UIKeyState state, UIAxisDirection axis)
        {
            UIInputEvent foundInput = null;

            if (IsDirection (actionId))
            {
                float timeBuffer = GetTimeBufferForDirection( actionId, axis );
                foundInput =  m_usedInputEvents.Find
                (
                    delegate ( UIInputEvent child )
                    {
                        return IsDirection(child.actionId) && child.state == state && child.time + timeBuffer > Time.unscaledTime;
                    }
                );
            }
            else if (IsScroll(actionId))
            {
                float timeBuffer = GetTimeBufferForScroll( actionId, axis );
                foundInput = m_usedInputEvents.Find
                (
                    delegate ( UIInputEvent child )
                    {
                        return IsScroll( child.actionId ) && child.state == state && child.time + timeBuffer > Time.unscaledTime;
                    }
                );
            }
            else
            {
                foundInput = m_usedInputEvents.Find
                (
                    delegate ( UIInputEvent child )
                    {
                        return child.actionId == actionId && child.axis == axis && child.state == state && child.time + TimeBufferBetweenInput > Time.unscaledTime;
                    }
                );
            }

            return foundInput == null;
        }

        /// <summary>
        /// The first use of an action, axis and state adds a record, and later uses only refresh
        /// its time. The list therefore stays bounded by the number of distinct combinations.
        /// </summary>
        private void SetButtonHasBeenPressed(int actionId, UIKeyState state, UIAxisDirection axis)
        {
            UIInputEvent foundInput = m_usedInputEvents.Find
                    (
                        delegate (UIInputEvent child)
                        {
                            return child.actionId == actionId && child.axis == axis && child.state == state;
                        }
                    );

            if (foundInput == null)
            {
                m_usedInputEvents.Add(new UIInputEvent(actionId, state, axis));
            }
            else
            {
                foundInput.time = Time.unscaledTime;
            }
        }

        /// <summary>
        /// Every UI event enters here. The event is dropped when its key state is suppressed for
        /// this frame, when six events are already waiting, or when its throttle has not elapsed.
        /// Only a queued event is recorded as used, so dropped input does not restart the buffer.
        /// </summary>
        private void CreateSingleInputEvent( int actionId, UIKeyState state, UIAxisDirection axis = UIAxisDirection.Positive )
        {
            if ( state == m_suppressedKeyState && Time.frameCount <= m_suppressKeyStateUntilFrame ) return;
            if ( m_queuedInputEvents.Count < MaxQueuedInputEvents && TimeBufferPassed( actionId, state, axis ) )
            {
                m_queuedInputEvents.Add( new UIInputEvent( actionId, state, axis ) );
                SetButtonHasBeenPressed( actionId, state, axis );
            }
        }

        private void ClearDirectionHeld(UIDirection direction)
        {
            directionHeldTimes[direction] = 0;
        }

        private void AddDirectionHeld(UIDirection direction)
        {
            directionHeldTimes[direction] += Time.unscaledDeltaTime;
        }

        private void ClearScrollHeld( UIDirection direction )
        {
            scrollHeldTimes[direction] = 0;
        }

        private void AddScrollHeld( UIDirection direction )
        {
            scrollHeldTimes[direction] += Time.unscaledDeltaTime;
        }

        /// <summary>
        /// Polls the navigation and scroll axes each frame and turns any axis beyond the deadzone
        /// into a Pressed event. The throttle in CreateSingleInputEvent, not edge detection, limits
        /// how often a held stick repeats. Only the dominant axis of each stick is examined, and
        /// both axes are examined when their magnitudes are equal.
        /// </summary>
        private void PopulateJoypadInput()
        {
            if (IsUIActive() && playerInput != null)
            {
                // has any input changed, and if so, should we put it in the input queue?
                float x = playerInput.GetAxis( Action.Menu_Horizontal );
                float y = playerInput.GetAxis( Action.Menu_Vertical );


                // This system generates unique events if the input is different and the deadzone is exited. This way if you are holding down a direction and quickly release the stick to the opposite direction,
                // you are able to register multiple unique directions. Bit of a hacky way of handling it, but we are trying to enter buttons simultaneously. We need to know that one direction was released, and
                // another direction was pressed.
                if ( Math.Abs( x ) >= Math.Abs( y ) )
                {
                    // Example: x = 0.7 and y = 0.3 run only this horizontal block. If 0.7 passes
                    // the deadzone, a Right event is offered and Right's held time grows by this
                    // frame's unscaled delta, while Left's is reset. The vertical held times are
                    // left as they were.
                    if ( x > Singleton<GlobalVars>.Instance.menuControlsDeadZone )
                    {
                        CreateSingleInputEvent( Action.Menu_Horizontal, UIKeyState.Pressed, UIAxisDirection.Positive );
                        AddDirectionHeld( UIDirection.Right );
                    }
                    else
                    {
                        ClearDirectionHeld( UIDirection.Right );
                    }

                    if ( x < -Singleton<GlobalVars>.Instance.menuControlsDeadZone )
                    {
                        CreateSingleInputEvent( Action.Menu_Horizontal, UIKeyState.Pressed, UIAxisDirection.Negative ) ;
                        AddDirectionHeld( UIDirection.Left );
                    }
                    else
                    {
                        ClearDirectionHeld( UIDirection.Left );
                    }
                }
                
                if ( Math.Abs( x ) <= Math.Abs( y ) )
                {
                    // A negative vertical value is Down, matching IsDown.
                    if( y < -Singleton<GlobalVars>.Instance.menuControlsDeadZone )
                    {
                        CreateSingleInputEvent( Action.Menu_Vertical, UIKeyState.Pressed, UIAxisDirection.Negative );
                        AddDirectionHeld( UIDirection.Down );
                    }
                    else
                    {
                        ClearDirectionHeld( UIDirection.Down );
                    }

                    if ( y > Singleton<GlobalVars>.Instance.menuControlsDeadZone )
                    {
                        CreateSingleInputEvent( Action.Menu_Vertical, UIKeyState.Pressed, UIAxisDirection.Positive );
                        AddDirectionHeld( UIDirection.Up );
                    }
                    else
                    {
                        ClearDirectionHeld( UIDirection.Up );
                    }
                }

                // The scroll axes reuse x and y and follow the same rules, feeding the scroll held
                // times instead.
                x = playerInput.GetAxis( Action.Menu_Scroll_Horizontal );
                y = playerInput.GetAxis( Action.Menu_Scroll_Vertical );

                if ( Math.Abs( x ) >= Math.Abs( y ) )
                {
                    if ( x > Singleton<GlobalVars>.Instance.menuControlsDeadZone )
                    {
                        CreateSingleInputEvent( Action.Menu_Scroll_Horizontal, UIKeyState.Pressed, UIAxisDirection.Positive );
                        AddScrollHeld( UIDirection.Right );
                    }
                    else
                    {
                        ClearScrollHeld( UIDirection.Right );
                    }

                    if ( x < -Singleton<GlobalVars>.Instance.menuControlsDeadZone )
                    {
                        CreateSingleInputEvent( Action.Menu_Scroll_Horizontal, UIKeyState.Pressed, UIAxisDirection.Negative );
                        AddScrollHeld( UIDirection.Left );
                    }
                    else
                    {
                        ClearScrollHeld( UIDirection.Left );
                    }
                }

                if ( Math.Abs( x ) <= Math.Abs( y ) )
                {
                    if ( y < -Singleton<GlobalVars>.Instance.menuControlsDeadZone )
                    {
                        CreateSingleInputEvent( Action.Menu_Scroll_Vertical, UIKeyState.Pressed, UIAxisDirection.Negative );
                        AddScrollHeld( UIDirection.Down );
                    }
                    else
                    {
                        ClearScrollHeld( UIDirection.Down );
                    }

                    if ( y > Singleton<GlobalVars>.Instance.menuControlsDeadZone )
                    {
                        CreateSingleInputEvent( Action.Menu_Scroll_Vertical, UIKeyState.Pressed, UIAxisDirection.Positive );
                        AddScrollHeld( UIDirection.Up );
                    }
                    else
                    {
                        ClearScrollHeld( UIDirection.Up );
                    }
                }
            }
        }

        /// <summary>
        /// The focused component gets the first chance at the event. Only an unhandled Pressed
        /// event falls back to pause handling: Pause always toggles, and Back toggles only when the
        /// last controller is keyboard or mouse. With no focus, the event is discarded.
        /// </summary>
        private void DispatchUIInputEventToFocus( UIInputEvent evt )
        {
            if ( m_currentUIFocus != null && !m_currentUIFocus.HandleUIInputEvent( evt ) && evt.state == UIKeyState.Pressed && !IsPauseSuppressed() )
            {
                if ( evt.actionId == Action.Pause )
                {
                    TogglePause();
                }
                else if ( evt.actionId == Action.Back )
                {
                    if ( m_lastController.type == ControllerType.Keyboard || m_lastController.type == ControllerType.Mouse )
                    {
                        TogglePause();
                    }
                }
            }
        }

        /// <summary>
        /// Removes events older than 0.5 s, walking backwards so that RemoveAt does not shift items
        /// still to be visited. Update uses this when the queue is not being dispatched, so that a
        /// queue holding up to six events does not stay full and block new input.
        /// </summary>
        private void ClearStaleUIInputEvents()
        {
            for ( int i = m_queuedInputEvents.Count - 1; i >= 0; --i )
            {
                if ( m_queuedInputEvents[i].time + TimeBeforeInputStale < Time.unscaledTime )
                {
                    m_queuedInputEvents.RemoveAt( i );
                }
            }
        }

        /// <summary>
        /// Takes events from the front until it finds a fresh one, discarding stale ones on the
        /// way, then dispatches that single event. At most one UI event is handled per frame; for
        /// example, a queue of [stale, fresh A, fresh B] dispatches A and leaves B for the next
        /// frame.
        /// </summary>
        private void HandleUIInputEventQueue()
        {
            UIInputEvent evt = null;

            while ( evt == null && m_queuedInputEvents.Count > 0 )
            {
                evt = m_queuedInputEvents[0];
                m_queuedInputEvents.Remove( evt );

                if ( evt.time + TimeBeforeInputStale < Time.unscaledTime )
                    evt = null;
            }

            if ( evt != null )
            {
                DispatchUIInputEventToFocus( evt );
            }
        }
        
        /// <summary>
        /// Returns true when the mouse was the last active controller; it does not look at actual
        /// motion.
        /// </summary>
        public bool IsMouseMoving()
        {
            return m_lastController != null && m_lastController.type == ControllerType.Mouse;
        }

        /// <summary>
        /// Hovering counts if a component set the highlight flag this frame or a hover target is
        /// set.
        /// </summary>
        public bool IsMouseHovering()
        {
            return m_mouseIsHovering || GetCurrentHover() != null;
        }

        public void SetCursorHighlighting()
        {
            m_mouseIsHovering = true;
        }

        public bool IsMouseCursorVisible()
        {
            return Singleton<AirshipUICursor>.Instance.visible;
        }

        public bool IsJoypadFocusShown()
        {
            return m_isJoypadFocusShown;
        }

        public bool IsInputSuppressed()
        {
            return Time.frameCount <= m_suppressInputUntilFrame;
        }

        /// <summary>
        /// Ignored while a popup is shown or the debug menu is visible. Otherwise it empties both
        /// the queue and the used-event records, so all throttles start fresh. Suppression then
        /// lasts through the current frame plus the given number: called on frame 100 with 1, it
        /// blocks frames 100 and 101. The bound is overwritten, so a later call can shorten an
        /// earlier, longer window.
        /// </summary>
        public void SuppressUIInput( int frames = 1 )
        {
            if ( (!UIBehaviourSingleton<PopUpManager>.Exists || !UIBehaviourSingleton<PopUpManager>.Instance.IsShown()) &&
                 (!UIBehaviourSingleton<AirshipDebugMenu>.Exists || !UIBehaviourSingleton<AirshipDebugMenu>.Instance.isVisible) )
            {
                ClearInputQueue();
                m_suppressInputUntilFrame = Time.frameCount + frames;
            }
        }

        // suppresses only the UI input events of one key state (e.g. the presses or releases of a key being rebound) for this frame
        public void SuppressUIInput( UIKeyState state, bool suppress )
        {
            // Passing false does not lift an active window; it just expires. The bound is the
            // current frame plus one, compared with <=, so both this frame and the next are
            // covered.
            if ( suppress )
            {
                m_suppressedKeyState = state;
                m_suppressKeyStateUntilFrame = Time.frameCount + 1;
            }
        }

        // suppresses the given input schemes for this frame
        public void SuppressUIInput( InputSchemeType schemes )
        {
            Singleton<InputSchemeManager>.Instance.SuppressSchemes( schemes );
        }

        /// <summary>
        /// Clears focus, and a destroying caller skips LoseFocus on the old component. While roots
        /// exist, the next Update asks them to take focus again.
        /// </summary>
        public void ResetFocus( bool destroying = false )
        {
            if ( m_currentUIFocus != null && !destroying )
            {
                 m_currentUIFocus.LoseFocus();
            }

            m_currentUIFocus = null;
        }

        /// <summary>
        /// Rejects null with an exception, so ResetFocus is the way to clear focus. Switching to a
        /// different component calls LoseFocus on the old one first; setting the same component
        /// again does nothing.
        /// </summary>
        public void SetCurrentFocus( IAirshipUIComponent value )
        {
            if ( value == null )
            {
                throw new Exception( "AirshipUIManager: Tried to set current focus to null!" );
            }

            if ( m_currentUIFocus != value )
            {
                if ( m_currentUIFocus != null )
                {
                    m_currentUIFocus.LoseFocus();
                }

                m_currentUIFocus = value;
            }
        }

        public IAirshipUIComponent GetCurrentFocus()
        {
            return m_currentUIFocus;
        }

        /// <summary>
        /// Follows the same rules as focus, including calling LoseFocus on the previous hover
        /// target.
        /// </summary>
        public void SetCurrentHover( IAirshipUIComponent value )
        {
            if ( value == null )
            {
                throw new Exception( "AirshipUIManager: Tried to set current hover to null!" );
            }

            if ( m_currentUIHover != value )
            {
                if ( m_currentUIHover != null )
                {
                    m_currentUIHover.LoseFocus();
                }

                m_currentUIHover = value;
            }
        }

        /// <summary>
        /// Clears hover only if the caller is still the hover target, so a late stop from an older
        /// target leaves a newer hover in place. No LoseFocus call is made here.
        /// </summary>
        public void StopHover( IAirshipUIComponent value )
        {
            if ( m_currentUIHover == value )
            { 
                m_currentUIHover = null;
            }
        }

        public IAirshipUIComponent GetCurrentHover()
        {
            return m_currentUIHover;
        }

        /// <summary>
        /// A custom controller carrying the name tested below uses SWITCH art. A joystick's
        /// hardware type GUID string is matched against the listed sets for PS or XBOX art, with
        /// GENERIC as the fallback. Keyboard, mouse, null and any other controller use PC art.
        /// </summary>
        public static ControlArtType GetControlArtTypeFromController( Controller newController )
        {
            if ( newController != null && newController.type == ControllerType.Custom && newController.name == "JoyCon" )
            {
                return ControlArtType.SWITCH;
            }
            else if ( newController != null && newController.type == ControllerType.Joystick )
            {
                Joystick joystick = newController as Joystick;
                switch (joystick.hardwareTypeGuid.ToString())
                {
                    case "c3ad3cad-c7cf-4ca8-8c2e-e3df8d9960bb":
                    case "c309ca09-51d6-4458-aca5-f506f5a8c1e2":
                    case "71dfe6c8-9e81-428f-a58e-c7e664b7fbed":
                    case "cd9718bf-a87a-44bc-8716-60a0def28a9f":
                        return ControlArtType.PS;
                    case "d74a350e-fe8b-4e9e-bbcd-efff16d34115":
                    case "19002688-7406-4f4a-8340-8d25335406c8":
                        return ControlArtType.XBOX;
                    default:
                        return ControlArtType.GENERIC;
                }
            }
            else
            {
                return ControlArtType.PC;
            }
        }

        public ControllerType GetCurrentControllerType()
        {
            // With no controller known, Keyboard is reported, so art lookups fall back to keyboard
            // maps.
            return m_lastController != null ? m_lastController.type : ControllerType.Keyboard;
        }

        public ControlArtType GetControlArtType()
        {
            return m_currentArtType;
        }

        /// <summary>
        /// Rebroadcasts the input-changed event without changing the art type, so listeners redraw
        /// with the current one.
        /// </summary>
        public void ForceRefreshContolArtType()
        {
            Singleton<SimpleEventSystem>.Instance.NotifyEvent( "playerInputChanged" );
        }

        private void UpdateControlArtType( ControlArtType type )
        {
            m_currentArtType = type;
            Singleton<SimpleEventSystem>.Instance.NotifyEvent( "playerInputChanged" );
        }

        /// <summary>
        /// Finds the art for one pole of an action on the current controller type, treating the
        /// mouse as a keyboard. The first map whose axis contribution matches the pole wins. The
        /// record key joins art type, controller type and element name: for example, PC art on
        /// Keyboard with element "Space" gives "PC_Keyboard_Space". A missing map or record is
        /// logged and the method returns null.
        /// </summary>
        public UIArtRecord GetArtRecordForAction( int actionId, Pole axis )
        {
            ControllerType targetControllerType = GetCurrentControllerType();
            
            if (targetControllerType == ControllerType.Mouse)
            {
                targetControllerType = ControllerType.Keyboard;
            }

            ActionElementMap foundMap = null;
            IEnumerable<ActionElementMap> allMaps = playerInput.controllers.maps.ElementMapsWithAction( targetControllerType, actionId, false );
            foreach ( ActionElementMap map in allMaps )
            {
                if ( map.axisContribution == axis )
                {
                    foundMap = map;
                    break;
                }
            }

            if ( foundMap != null )
            {
                UIArtRecord record = UIArtRecord.Find( String.Format( "{0}_{1}_{2}", GetControlArtType(), targetControllerType.ToString(), foundMap.elementIdentifierName ) );
                if ( record == null )
                {
                    Debug.Log( "UI ART: No UI art found for key " + String.Format( "{0}_{1}_{2}", GetControlArtType(), targetControllerType.ToString(), foundMap.elementIdentifierName ) );
                }
                return record;
                
            }

            Debug.Log( "UI ART: No control map found for action " + actionId + " on controller type " + targetControllerType.ToString() + " and axis " + axis.ToString() );
            return null;
        }

        private void UpdateCursorArt()
        {
            // A held Select takes priority over hovering.
            if ( playerInput.GetButton( Action.Select ) )
                Singleton<AirshipUICursor>.Instance.SetCursor( cursorClickTexture, cursorClickHotSpot );
            else if ( IsMouseHovering() )
                Singleton<AirshipUICursor>.Instance.SetCursor( cursorTargetTexture, cursorTargetHotSpot );
            else
                Singleton<AirshipUICursor>.Instance.SetCursor( cursorTexture, cursorHotSpot );
        }

        /// <summary>
        /// Runs once per frame after application init. Controller detection comes first, then focus
        /// highlighting and cursor visibility, then the art-type notification, then focus recovery
        /// and input. The pause flags are cleared last so that they cover only this frame.
        /// </summary>
        public void Update()
        {
            if ( !BattleChasersApplication.Instance.initComplete || !m_enabled )
                return;

            ControlArtType detectedArtType = m_currentArtType;

            Controller newController = Rewired.ReInput.isReady ? Rewired.ReInput.controllers.GetLastActiveController() : null;
            // The art type is re-detected only when the last active controller changes. Otherwise
            // detectedArtType keeps the current value and no event is sent.
            if ( newController != null && newController != m_lastController )
            {
                m_lastController = newController;

                detectedArtType = GetControlArtTypeFromController( newController );
            }

            // The focus highlight shows unless the mouse is the last controller or input is
            // suppressed. On a change, the focused component is marked dirty so it can redraw.
            bool isJoypadMode = !IsMouseMoving() && !IsInputSuppressed();
            if ( m_isJoypadFocusShown != isJoypadMode )
            {
                m_isJoypadFocusShown = isJoypadMode;

                if ( m_currentUIFocus != null )
                {
                    m_currentUIFocus.SetJoypadFocusDirty();
                }
            }

            bool cursorVisible = false;
            // The cursor shows while the mouse is the last controller. After a switch to a
            // keyboard, an already visible cursor stays until Slomo.HasTimePassedUnscaled reports
            // MouseIdleFadeTime elapsed since the last mouse use. A joystick hides it at once.
            if ( m_lastController != null && m_lastController.type == ControllerType.Mouse )
            {
                cursorVisible = true;
                m_mouseLastUseTime = Time.unscaledTime;
            }
            else if ( Singleton<AirshipUICursor>.Instance.visible && m_lastController != null && m_lastController.type != ControllerType.Joystick &&
                      !Slomo.HasTimePassedUnscaled( m_mouseLastUseTime, MouseIdleFadeTime ) )
            {
                cursorVisible = true;
            }

            if ( Singleton<AirshipUICursor>.Instance.visible != cursorVisible )
            {
                Singleton<AirshipUICursor>.Instance.visible = cursorVisible;

                if ( m_currentUIHover != null )
                {
                    m_currentUIHover.SetCursorVisibleDirty();
                }
            }

            if ( cursorVisible )
            {
                UpdateCursorArt();
            }
            
            // UpdateCursorArt above has already consumed this flag, so components must set it
            // again each frame before this Update runs to keep the target cursor.
            m_mouseIsHovering = false;
            
            if ( m_currentArtType != detectedArtType )
            {
                UpdateControlArtType( detectedArtType );
            }

            if ( m_uiRoots.Count > 0 )
            {
                if ( m_currentUIFocus == null )
                {
                    // Roots are asked newest first, and the first whose TakeFocus returns true
                    // stops the scan.
                    for ( int i = m_uiRoots.Count-1; i >= 0; --i )
                    {
                        if ( m_uiRoots[i].TakeFocus() )
                            break;
                    }
                }

                // Polling and dispatch run only for a non-mouse controller without suppression.
                // Otherwise queued events are only pruned once stale and are never dispatched.
                if ( m_lastController != null && m_lastController.type != ControllerType.Mouse && !IsInputSuppressed())
                {
                    PopulateJoypadInput();
                    HandleUIInputEventQueue();
                }
                else
                {
                    ClearStaleUIInputEvents();
                }
            }

            m_pauseSuppressed = false;
            m_backToPauseSuppressed = false;

        }

        public void OnGUI()
        {
            if ( !BattleChasersApplication.Instance.initComplete || !m_enabled )
                return;

            Singleton<AirshipUICursor>.Instance.OnGUI();
        }

        /// <summary>
        /// Nothing in this class sets m_enabled back to true, so after this call Update, OnGUI and
        /// input handling stay off.
        /// </summary>
        public void Deactivate()
        {
            Singleton<AirshipUICursor>.Instance.Deactivate();
            m_enabled = false;
        }
    }
}
