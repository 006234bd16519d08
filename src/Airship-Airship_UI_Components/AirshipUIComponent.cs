/*
 * Base behaviour for UI elements that take part in focus, state display and input routing.
 * SetDirty records changes in two flag sets. Update reads the immediate set: a Focused flag raises
 * onFocusUpdate and, if this element still holds focus, notifies the parent chain. LateUpdate
 * reads the late set, where a State flag raises onLateStateUpdate for visual listeners. Focus
 * itself lives in the AirshipUIManager singleton. Elements form a parent chain that passes
 * focusability, focus notices and unhandled input upward.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Corale.Colore.Annotations;

namespace BC
{
	public class AirshipUIComponent : UIBehaviour, IAirshipUIComponent
	{
		[Tooltip( "Can this component (and its children) recieve UI focus?" ) ]
		[ SerializeField ]
		private bool m_focusable = true;


		#region Component state

		/// <summary>
		/// onStateChanged fires only on a real or forced state change. onStateUpdate fires on every
		/// assignment to state. onLateStateUpdate fires from LateUpdate when the State flag is
		/// late-dirty.
		/// </summary>
		[HideInInspector] public UnityEvent onStateChanged = new UnityEvent();
		[HideInInspector] public UnityEvent onStateUpdate = new UnityEvent();
		[HideInInspector] public UnityEvent onFocused = new UnityEvent();
		[HideInInspector] public UnityEvent onFocusUpdate = new UnityEvent();
		[HideInInspector] public UnityEvent onLateStateUpdate = new UnityEvent();

		[ SerializeField ]
		private UIComponentState m_debugPreviewState;

		//Drawn As Flags
		protected bool m_drawAsDisabled;
		protected bool m_drawAsFocused;

		/// <summary>
		/// Set by ResetState so that the next assignment to state counts as a change even if the
		/// value is the same.
		/// </summary>
		protected bool m_resetState = false;

		public UIComponentState debugPreviewState
		{
			get { return m_debugPreviewState; }
		}

		#endregion

		#region Airship references

		public AirshipUISounds sounds { get; protected set; }

		/// <summary>
		/// m_inputEvents starts from the AirshipUIEventOnInput components found in Awake and grows
		/// through AddInputCallback and AddInputEvent. m_caughtEvents is scratch space reused by
		/// HandleOnInputEvents.
		/// </summary>
		protected System.Collections.Generic.List<AirshipUIEventOnInput> m_inputEvents = new System.Collections.Generic.List<AirshipUIEventOnInput>();
		protected System.Collections.Generic.List<AirshipUIEventOnInput> m_caughtEvents = new System.Collections.Generic.List<AirshipUIEventOnInput>();

		[HideInInspector] public RectTransform rectTransform { get; private set; }
		[HideInInspector] public Transform cachedTransform { get; private set; }

		protected IAirshipUIComponent m_parent;

		public virtual IAirshipUIComponent parent
		{
			get
			{
				return m_parent;
			}
			set
			{
				m_parent = value;
			}
		}
		#endregion

		#region Life Cycle

		protected override void Awake()
		{
			base.Awake();
			this.rectTransform = this.gameObject.GetComponent<RectTransform>();
			this.cachedTransform = this.transform;
			m_inputEvents = GetComponents<AirshipUIEventOnInput>().ToList();
		}

		protected override void Start()
		{
			base.Start();
			this.state = UIComponentState.Default;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.SetDirty( UIComponentDirty.State );
		}

		public virtual void RemoveChild( IAirshipUIComponent component )
		{
		}

		protected override void OnDestroy()
		{
			// Tells the parent to forget this child and, if this element holds focus, asks the
			// manager to clear it before the focus listeners are dropped.
			if ( this.m_parent != null )
			{
				this.m_parent.RemoveChild(this);
			}
			if ( this.IsFocused() )
			{
				Singleton<AirshipUIManager>.Instance.ResetFocus( false );
			}
			this.onFocused.RemoveAllListeners();
			this.onFocusUpdate.RemoveAllListeners();
			base.OnDestroy();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if ( this.IsFocused() )
			{
				Singleton<AirshipUIManager>.Instance.ResetFocus( false );
			}
			// Called directly so that pending dirty flags are processed once before Unity stops
			// calling Update on the disabled behaviour.
			this.Update();
		}

		#endregion

		#region Sounds

		public void PlaySound( string sound )
		{
			// Posts a Wwise event on this object, skipping null names and names that
			// MyExtensionMethods.Blank rejects.
			if ( sound != null && !MyExtensionMethods.Blank( sound ) )
			{
				AkSoundEngine.PostEvent( sound, this.gameObject );
			}
		}

		#endregion

		#region Update tracking

		/// <summary>
		/// Flags are OR-ed in, so several requests within one frame merge. The immediate set is
		/// cleared in Update and the late set in LateUpdate.
		/// </summary>
		public void SetDirty( UIComponentDirty dirtyFlags )
		{
			m_dirty = m_dirty | dirtyFlags;
			m_lateDirty = m_lateDirty | dirtyFlags;
		}

		public void SetLateDirty( UIComponentDirty dirtyFlags )
		{
			m_lateDirty = m_lateDirty | dirtyFlags;
		}

		public bool IsDirty( UIComponentDirty dirtyFlag )
		{
			// True only when every bit in the mask is set. Asking for Focused | State with just
			// State set returns false.
			return ( m_dirty & dirtyFlag ) == dirtyFlag;
		}

		public bool IsLateDirty( UIComponentDirty dirtyFlag )
		{
			return ( m_lateDirty & dirtyFlag ) == dirtyFlag;
		}

		protected void ClearDirty( UIComponentDirty dirtyFlag )
		{
			m_dirty = m_dirty & ~( dirtyFlag );
		}

		private void ClearDirty()
		{
			m_dirty = UIComponentDirty.None;
		}

		private void ClearLateDirty()
		{
			m_lateDirty = UIComponentDirty.None;
		}

		private UIComponentDirty m_dirty;
		private UIComponentDirty m_lateDirty;

		#endregion

		#region State management

		private UIComponentState m_state;

		public UIComponentState state
		{
			get { return m_state; }
			set
			{
				// A same-value assignment is ignored unless ResetState armed m_resetState. The
				// late State flag then lets onLateStateUpdate listeners repaint.
				if ( m_state != value || m_resetState )
				{
					m_resetState = false;
					this.m_state = value;
					this.onStateChanged.Invoke();
					this.SetLateDirty( UIComponentDirty.State );
				}

				// Raised on every assignment, changed or not.
				this.onStateUpdate.Invoke();
			}
		}

		public bool drawAsFocused
		{
			get
			{
				// The manual flag and real focus are OR-ed, so the setter cannot remove the
				// focused look while the element holds focus.
				return m_drawAsFocused || IsFocused();
			}
			set
			{
				if ( m_drawAsFocused != value )
				{
					m_drawAsFocused = value;
					this.SetDirty( UIComponentDirty.State );
				}
			}
		}

		public bool drawAsDisabled
		{
			get
			{
				return m_drawAsDisabled || !IsUIEnabled();
			}
			set
			{
				if ( m_drawAsDisabled != value )
				{
					m_drawAsDisabled = value;
					this.SetDirty( UIComponentDirty.State );
				}
			}
		}

		public virtual UIComponentState drawAsState
		{
			get
			{
				// Reads only the stored flags, not IsFocused or IsUIEnabled. An element disabled
				// only through SetUIEnabled reports its stored state here, while drawAsDisabled
				// reports true. Disabled wins over Focused, which wins over the stored state.
				if ( m_drawAsDisabled )
				{
					return UIComponentState.Disabled;
				}
				if ( this.m_drawAsFocused )
				{
					return UIComponentState.Focused;
				}
				return this.m_state;
			}
		}

		protected void ResetState()
		{
			// Forces the next state assignment to count as a change, and schedules a late State
			// update even if no assignment follows.
			m_resetState = true;
			this.SetDirty( UIComponentDirty.State );
		}

		#endregion

		#region UI Enabled

		private bool m_uiEnabled = true;

		public bool IsUIEnabled()
		{
			return m_uiEnabled;
		}

		public virtual void SetUIEnabled( bool value )
		{
			if ( this.m_uiEnabled != value )
			{
				this.m_uiEnabled = value;
				// Disabling the element while it holds focus clears the manager's focus.
				if ( !this.m_uiEnabled && this.IsFocused() )
				{
					Singleton<AirshipUIManager>.Instance.ResetFocus( false );
				}
				this.SetDirty( UIComponentDirty.State );
			}
		}

		#endregion

		#region Focus

		public virtual bool focusable
		{
			get
			{
				// Focusability is inherited: one non-focusable ancestor makes the whole subtree
				// non-focusable, whatever its own flag says.
				return m_focusable && ( parent == null || parent.focusable );
			}
			set
			{
				if ( m_focusable != value )
				{
					m_focusable = value;
					if ( !m_focusable && this.ContainsCurrentFocus() )
					{
						Singleton<AirshipUIManager>.Instance.ResetFocus( false );
						SetDirty( UIComponentDirty.Focused | UIComponentDirty.State );
					}
				}
			}
		}

		public virtual bool ContainsCurrentFocus()
		{
			return this.IsFocused();
		}

		public virtual bool CanTakeFocus()
		{
			return this.IsUIEnabled() && this.gameObject != null && this.gameObject.activeInHierarchy && this.focusable;
		}

		public virtual bool IsFocused()
		{
			return this == Singleton<AirshipUIManager>.Instance.GetCurrentFocus();
		}

		public IAirshipUIComponent GetCurrentFocus()
		{
			return Singleton<AirshipUIManager>.Instance.GetCurrentFocus();
		}

		public virtual IAirshipUIComponent GetNextFocusable()
		{
			if ( CanTakeFocus() ) { return this; }
			return null;
		}

		public virtual void LoseFocus()
		{
			this.ResetState();
			SetDirty( UIComponentDirty.Focused );
		}

		public virtual bool TakeFocus()
		{
			if ( CanTakeFocus() )
			{
				// The manager is updated first, so IsFocused is already true when the parent chain
				// is told early and when the next Update handles the Focused flag.
				Singleton<AirshipUIManager>.Instance.SetCurrentFocus( this );
				if ( this.parent != null )
				{
					this.parent.OnChildGotFocusEarly( this );
				}
				this.ResetState();
				this.SetDirty( UIComponentDirty.Focused );
				return true;
			}
			return false;
		}

		public virtual void OnChildGotFocusEarly( IAirshipUIComponent child )
		{
			if ( parent != null )
			{
				// Passes the notice upward with this element as the child, so each ancestor sees
				// its own direct child rather than the leaf.
				parent.OnChildGotFocusEarly( this );
			}
		}

		public virtual void OnChildGotFocus( IAirshipUIComponent child )
		{
			if ( parent != null )
			{
				parent.OnChildGotFocus( this );
			}
		}

		public void SetJoypadFocusDirty()
		{
			this.ResetState();
		}

		public bool IsJoypadFocusShown()
		{
			return Singleton<AirshipUIManager>.Instance.IsJoypadFocusShown();
		}

		public void SetCursorVisibleDirty()
		{
			this.ResetState();
		}

		#endregion

		#region Input Events

		public virtual bool IsFlowDirectionBlocked( int actionId, UIAxisDirection axis )
		{
			return false;
		}

		protected virtual bool HandleOnInputEvents( UIInputEvent evt )
		{
			// All matches are collected before any is dispatched, so a handler that adds or
			// removes input callbacks does not change the list being enumerated.
			m_caughtEvents.Clear();
			foreach ( var airshipEvent in m_inputEvents )
			{
				if ( airshipEvent != null && airshipEvent.Compare( evt ) )
				{
					m_caughtEvents.Add( airshipEvent );
				}
			}

			foreach ( var airshipEvent in m_caughtEvents )
			{
				airshipEvent.DispatchEvent();
			}

			bool eventCaught = m_caughtEvents.Count > 0;
			m_caughtEvents.Clear();
			return eventCaught;
		}

		public virtual bool HandleUIInputEvent( UIInputEvent evt, IAirshipUIComponent bubbledFromChild = null )
		{
			// The event is handled locally first. Otherwise it bubbles to the parent with this
			// element as the source, and false means nothing up the chain took it.
			if ( HandleOnInputEvents( evt ) )
			{
				return true;
			}

			if ( this.parent != null )
			{
				return this.parent.HandleUIInputEvent( evt, this );
			}

			return false;
		}


		/// <summary>
		/// Returns true only when this element beat currentCompetitor. When onlyFocusable filters
		/// this element out, the competitor is handed back unchanged.
		/// </summary>
		public virtual bool AmICloser( out IAirshipUIComponent closestObject, UIInputEvent evt, IAirshipUIComponent target, IAirshipUIComponent currentCompetitor, bool onlyFocusable, bool hardFocusDirection )
		{
			bool foundResult = false;
			if ( !onlyFocusable || this.CanTakeFocus() )
			{
				closestObject = AirshipUIManager.ReturnCloserToTarget( evt, target, currentCompetitor, this, hardFocusDirection );
				foundResult = closestObject != currentCompetitor;
			}
			else
			{
				closestObject = currentCompetitor;
			}
			return foundResult;
		}


		public void AddInputCallback( int actionId, UIKeyState state, UIAxisDirection axis, UnityAction callback )
		{
			AirshipUIEventOnInput inputEvent = this.gameObject.AddComponent<AirshipUIEventOnInput>();
			if ( inputEvent != null )
			{
				inputEvent.Init( actionId, state, axis, callback );
				m_inputEvents.Add( inputEvent );
			}
		}

		public void AddInputCallback( int actionId, UIKeyState state, UnityAction callback )
		{
			this.AddInputCallback( actionId, state, UIAxisDirection.Positive, callback );
		}

		public void AddInputEvent( int actionId, UIKeyState state, UIAxisDirection axis, string eventName )
		{
			AirshipUIEventOnInput inputEvent = this.gameObject.AddComponent<AirshipUIEventOnInput>();
			if ( inputEvent != null )
			{
				inputEvent.Init( actionId, state, axis, eventName );
				m_inputEvents.Add( inputEvent );
			}
		}


		public void AddInputEvent( int actionId, UIKeyState state, string eventName )
		{
			this.AddInputEvent( actionId, state, UIAxisDirection.Positive, eventName  );
		}

		public void RemoveInputCallback( int actionId, UIKeyState state, UnityAction callback )
		{
			this.RemoveInputCallback( actionId, state, UIAxisDirection.Positive, callback );
		}

		public void RemoveInputCallback( int actionId, UIKeyState state, UIAxisDirection axis, UnityAction callback )
		{
			// Walks backwards so RemoveAt does not shift entries still to be checked. Every match
			// is removed and its component destroyed.
			for ( int i = m_inputEvents.Count - 1; i >= 0; i-- )
			{
				AirshipUIEventOnInput inputEvent = m_inputEvents[i];
				if ( inputEvent.Compare( actionId, state, axis, callback ) )
				{
					m_inputEvents.RemoveAt( i );
					Destroy(inputEvent);
				}
			}
		}

		public void RemoveInputEvent( int actionId, UIKeyState state, UIAxisDirection axis, string eventName )
		{
			for ( int i = m_inputEvents.Count - 1; i >= 0; i-- )
			{
				AirshipUIEventOnInput inputEvent = m_inputEvents[i];
				if ( inputEvent.Compare( actionId, state, axis, eventName ) )
				{
					m_inputEvents.RemoveAt( i );
					Destroy(inputEvent);
				}
			}
		}

		#endregion

		public virtual bool IsSelected()
		{
			return false;
		}

		public virtual bool IsHovering()
		{
			return false;
		}


		protected virtual void Update()
		{
			// The Focused flag is read before all immediate flags are cleared, so flags set by
			// listeners during this call wait for the next Update.
			bool focused = this.IsDirty( UIComponentDirty.Focused );
			this.ClearDirty();
			if ( focused )
			{
				this.onFocusUpdate.Invoke();
				// Focus may have moved since the flag was set. Only the element that still holds
				// it notifies its parents, raises onFocused and requests a late Focused pass.
				if ( this.IsFocused() )
				{
					if ( this.parent != null )
					{
						parent.OnChildGotFocus( this );
					}
					this.onFocused.Invoke();
					this.SetLateDirty( UIComponentDirty.Focused );
				}
			}
		}

		protected virtual void LateUpdate()
		{
			bool stateDirty = this.IsLateDirty( UIComponentDirty.State );
			this.ClearLateDirty();
			if ( stateDirty )
			{
				this.onLateStateUpdate.Invoke();
			}
		}

		#region IAirshipUIComponent implementation

		GameObject IAirshipUIComponent.gameObject
		{
			get { return this.gameObject; }
		}

		#endregion

	}
}
