/*
 * Acts as a top-level UI container that enrols itself with AirshipUIManager and remembers which
 * descendant last held focus. Enabling it, changing focusable or calling SetUIEnabled marks it
 * dirty. Its next Update then registers it when active, UI-enabled and focusable, or unregisters
 * it otherwise. Disabling or destroying it unregisters it at once. When the manager asks it to
 * take focus, it first retries the remembered component and then falls back to the container's own
 * logic.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BC
{
    [AddComponentMenu( "Airship/AirshipUIRoot" )]
    public class AirshipUIRoot : AirshipUIContainer
    {
        private IAirshipUIComponent m_lastFocus = null;

        private bool isDirty { get; set; }

        public override bool focusable
        {
            get
            {
                return base.focusable;
            }
            set
            {
                if ( base.focusable != value )
                {
                    base.focusable = value;
                    isDirty = true;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            parent = null;
        }
        
        protected override void OnEnable()
        {
            base.OnEnable();
            isDirty = true;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Singleton<AirshipUIManager>.Instance.UnregisterUIRoot(this);
        }

        protected override void OnDestroy()
        {
            Singleton<AirshipUIManager>.Instance.UnregisterUIRoot( this, true );
            base.OnDestroy();
        }

        public override void SetUIEnabled( bool value )
        {
            base.SetUIEnabled( value );
            isDirty = true;
        }

        public override bool TakeFocus()
        {
            // A destroyed Unity object can still be referenced here, so the cast to UIBehaviour
            // lets IsDestroyed filter it out before it is asked to take focus.
            if ( m_lastFocus != null && !((UIBehaviour)m_lastFocus).IsDestroyed() )
            {
                if ( m_lastFocus.TakeFocus() )
                {
                    return true;
                }
            }

            return base.TakeFocus();
        }

        protected override void Update()
        {
            base.Update();

            if ( isDirty )
            {
                if ( IsActive() && IsUIEnabled() && focusable )
                {
                    Singleton<AirshipUIManager>.Instance.RegisterUIRoot( this );
                }
                else
                {
                    Singleton<AirshipUIManager>.Instance.UnregisterUIRoot( this );
                }

                isDirty = false;
            }
        }

        public override bool ContainsCurrentFocus()
        {
            // Returns true only when the remembered focus, recorded in OnChildGotFocusEarly, is
            // exactly the manager's current focus.
            return m_lastFocus != null && m_lastFocus == GetCurrentFocus();
        }

        public override void OnChildGotFocusEarly( IAirshipUIComponent child )
        {
            base.OnChildGotFocusEarly( child );

            m_lastFocus = GetCurrentFocus();
        }

        public IAirshipUIComponent GetLastFocus()
        {
            return m_lastFocus;
        }

        public void ClearLastFocus()
        {
            m_lastFocus = null;
        }
    }
}
