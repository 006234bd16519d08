/*
 * Drives the world map HUD: Awake looks up its labels, animators and prompt button by child name,
 * Start subscribes to the location, camera-location and sub-location events, and OnDestroy
 * unsubscribes. The event handlers only store a pending name, and Update later shows, swaps or
 * fades that name against Time.unscaledTime, so the timing is unaffected by time scale. Area and
 * sub-location names each keep their own set of pending, shown, showing and last-shown-time
 * fields. A single prompt widget is shared by the reset-camera and hearth modes, with a flag for
 * each mode.
 */
namespace BC
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.Events;

    public class WorldMapUI : BehaviourSingleton<WorldMapUI>
    {
        /// <summary>
        /// Static, so every instance shares them; Awake creates each one only while it is still
        /// null.
        /// </summary>
        static LocString resetCameraLoc;
        static LocString hearthLoc;

        TextMeshProUGUI dayText { get; set; }
        TextMeshProUGUI timeText { get; set; }
        TextMeshProUGUI moonDayText { get; set; }
        Animator moonAnimator { get; set; }
        ProgressBar moonProgress { get; set; }

        const float SizeDaySlice = 1f/6f;
        int currentDayStage { get; set; }

        /// <summary>
        /// The attribute covers only m_showAreaNameTime, so the sub-location duration stays at its
        /// value in code.
        /// </summary>
        [SerializeField]
        private float m_showAreaNameTime = 4.0f;
        private float m_showSublocNameTime = 4.0f;

        // Areas
        TextMeshProUGUI oldAreaNameText { get; set; }
        TextMeshProUGUI areaNameText { get; set; }
        Animator areaNameAnimator { get; set; }

        // Subloc
        TextMeshProUGUI sublocNameText { get; set; }
        Animator sublocNameAnimator { get; set; }

        AirshipButton resetCameraButton { get; set; }
        Animator resetCameraAnimator { get; set; }
        TextMeshProUGUI resetCameraText { get; set; }
        AirshipUIControlArtToggle resetCameraIcon { get; set; }
        /// <summary>
        /// Both modes drive the same button, text and animator, and each Show method clears the
        /// other mode's flag.
        /// </summary>
        bool m_showingHearth = false;
        bool m_showingResetCamera = false;

        /// <summary>
        /// FadeOutNameTime is the gap after a name starts hiding before the next one may appear;
        /// for example, a name shown at t=10 starts fading at 14 and the next may appear at 15.
        /// </summary>
        const float FadeOutNameTime = 1.0f;
        const float FadeOutSubLocNameTime = 0.35f;
        /// <summary>
        /// While a name is visible, a new pending name may replace it in place after this many
        /// seconds, without waiting for the fade.
        /// </summary>
        const float LocationMinTimeBeforeSwap = 1.2f;

        /// <summary>
        /// Starting at 0 means the first area name can appear only once unscaledTime reaches 0 + 4
        /// + 1 = 5 seconds.
        /// </summary>
        float m_lastShowNameTime = 0;
        /// <summary>
        /// A null pending name means nothing is waiting to be shown.
        /// </summary>
        string m_pendingLocationName = null;
        string m_shownLocationName = null;
        bool m_isShowingLocationName = false;

        float m_lastShowSublocNameTime = 0;
        string m_pendingSublocName = null;
        string m_shownSublocName = null;
        bool m_isShowingSublocName = false;

        void Awake()
        {
            BehaviourSingleton<WorldMapUI>.RegisterSingletonInstance( this );

            // Setup Localizations.
            if( resetCameraLoc == null )
            {
                resetCameraLoc = new LocString( "WorldMapUI/ResetCamera" );
            }
            if( hearthLoc == null )
            {
                hearthLoc = new LocString( "WorldMapUI/Hearth" );
            }

            // Game
            {
                // Each lookup tolerates a missing child, but the field then stays null, and the
                // later code that writes to these fields does not check for null.
                GameObject obj = MyExtensionMethods.FindChildByName( base.gameObject, "DayText", true );
                if( obj != null )
                {
                    dayText = obj.GetComponent<TextMeshProUGUI>();
                }
            }
            {
                GameObject obj = MyExtensionMethods.FindChildByName( base.gameObject, "TimeText", true );
                if( obj != null )
                {
                    timeText = obj.GetComponent<TextMeshProUGUI>();
                }
            }
            {
                GameObject obj = MyExtensionMethods.FindChildByName( base.gameObject, "MoonDayLabel", true );
                if( obj != null )
                {
                    moonDayText = obj.GetComponent<TextMeshProUGUI>();
                }
            }
            {
                GameObject obj = MyExtensionMethods.FindChildByName( base.gameObject, "OuterFillMeter", true );
                if( obj != null )
                {
                    moonProgress = obj.GetComponent<ProgressBar>();
                }
            }
            {
                GameObject obj = MyExtensionMethods.FindChildByName( base.gameObject, "UI_MoonMeter", true );
                if( obj != null )
                {
                    moonAnimator = obj.GetComponent<Animator>();
                }
            }

            {
                GameObject obj = MyExtensionMethods.FindChildByName( base.gameObject, "ResetCameraPrompt", true );
                if( obj != null )
                {
                    resetCameraButton = obj.GetComponent<AirshipButton>();
                    resetCameraAnimator = obj.GetComponent<Animator>();
                    GameObject child = MyExtensionMethods.FindChildByName( obj, "Text", true );
                    if( child != null )
                    {
                        resetCameraText = child.GetComponent<TextMeshProUGUI>();
                    }
                    child = MyExtensionMethods.FindChildByName( obj, "ButtonDynamicIcon", true );
                    if( child != null )
                    {
                        resetCameraIcon = child.GetComponent<AirshipUIControlArtToggle>();
                    }
                    // Inside the null check for obj, yet resetCameraButton is used without
                    // checking that the component exists.
                    resetCameraButton.onSelectedClicked.AddListener( OnResetCamera );
                }
            }

            {
                GameObject obj = MyExtensionMethods.FindChildByName( base.gameObject, "AreaLabel", true );
                if( obj != null )
                {
                    areaNameAnimator = obj.GetComponent<Animator>();
                    // These calls chain GetComponent directly onto the lookups, so AreaLabel must
                    // contain both text children.
                    areaNameText = MyExtensionMethods.FindChildByName( obj, "AreaLabelText", true ).GetComponent<TextMeshProUGUI>();
                    oldAreaNameText = MyExtensionMethods.FindChildByName( obj, "OldAreaLabelText", true ).GetComponent<TextMeshProUGUI>();
                }
            }
            {
                GameObject obj = MyExtensionMethods.FindChildByName( base.gameObject, "SubAreaLabel", true );
                if( obj != null )
                {
                    sublocNameText = MyExtensionMethods.FindChildByName( obj, "SublocNameText", true ).GetComponent<TextMeshProUGUI>();
                    sublocNameAnimator = obj.GetComponent<Animator>();
                }
            }
        }

        void Start()
        {
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "WorldMapLocationChange", OnLocationChanged );
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "WorldMapCameraLocationChange", OnCameraLocationChanged );
            Singleton<SimpleEventSystem>.Instance.RegisterEventListener( "WorldmapShowSublocName", OnShowSublocationName );

            // Called with null data so the moon label starts empty, which requires moonDayText to
            // have been found in Awake.
            OnDayChanged( null );
            currentDayStage = -1;
            UpdateMoonClock();
        }

        void OnDestroy()
        {
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener( "WorldMapLocationChange", OnLocationChanged );
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener( "WorldMapCameraLocationChange", OnCameraLocationChanged );
            Singleton<SimpleEventSystem>.Instance.DeregisterEventListener( "WorldmapShowSublocName", OnShowSublocationName );
            BehaviourSingleton<WorldMapUI>.DeregisterSingletonInstance( this );
        }

        void UpdateMoonClock()
        {
        }

        /// <summary>
        /// True once a name has been visible for at least 1.2 seconds and a different name is
        /// waiting.
        /// </summary>
        bool LocationWantsAndCanSwap()
        {
            return (m_isShowingLocationName &&
                    m_pendingLocationName != null &&
                    ((m_lastShowNameTime + LocationMinTimeBeforeSwap) <= Time.unscaledTime));
        }

        /// <summary>
        /// After a fade has begun, the next name waits for the display time plus the fade time,
        /// both counted from when the last name was shown.
        /// </summary>
        bool LocationHiddenPendingAndCanShow()
        {
            return (!m_isShowingLocationName &&
                    m_pendingLocationName != null &&
                    ((m_lastShowNameTime + m_showAreaNameTime + FadeOutNameTime) <= Time.unscaledTime));
        }

        /// <summary>
        /// The display time has elapsed, whether or not anything is pending.
        /// </summary>
        bool LocationShowingAndWantsFadeOut()
        {
            return (m_isShowingLocationName &&
                    ((m_lastShowNameTime + m_showAreaNameTime) <= Time.unscaledTime));
        }

        /// <summary>
        /// Same rule as the area name, using the shorter 0.35 second fade gap.
        /// </summary>
        bool SublocHiddenPendingAndCanShow()
        {
            return (!m_isShowingSublocName &&
                    m_pendingSublocName != null &&
                    ((m_lastShowSublocNameTime + m_showSublocNameTime + FadeOutSubLocNameTime) <= Time.unscaledTime));
        }

        bool SublocShowingAndWantsFadeOut()
        {
            return (m_isShowingSublocName &&
                    ((m_lastShowSublocNameTime + m_showSublocNameTime) <= Time.unscaledTime));
        }

        /// <summary>
        /// The area checks are tested in order and at most one runs each frame, so a swap, which
        /// resets m_lastShowNameTime, also pushes back the fade. For example, a name shown at 10
        /// with a new one pending at 11 swaps at 11.2, and the new name then holds until 15.2.
        /// </summary>
        void Update()
        {
            if( LocationWantsAndCanSwap() )
            {
                // The outgoing name is copied to the old label so the Swap animation can show both
                // names.
                oldAreaNameText.text = m_shownLocationName;
                areaNameText.text = m_pendingLocationName;
                areaNameAnimator.SetTrigger( "Swap" );
                m_shownLocationName = m_pendingLocationName;
                m_lastShowNameTime = Time.unscaledTime;
                m_isShowingLocationName = true;
                m_pendingLocationName = null;
            }
            else if ( LocationHiddenPendingAndCanShow() )
            {
                m_shownLocationName = m_pendingLocationName;
                areaNameText.text = m_pendingLocationName;
                areaNameAnimator.SetBool( "Show", true );
                m_pendingLocationName = null;
                m_lastShowNameTime = Time.unscaledTime;
                m_isShowingLocationName = true;
            }
            else if( LocationShowingAndWantsFadeOut() )
            {
                // Clearing the shown name lets the same area name be shown again after it has
                // faded.
                m_shownLocationName = null;
                m_isShowingLocationName = false;
                areaNameAnimator.SetBool( "Show", false );
            }

            // Subloc
            if ( SublocHiddenPendingAndCanShow() )
            {
                m_shownSublocName = m_pendingSublocName;
                sublocNameText.text = m_pendingSublocName;
                sublocNameAnimator.SetBool( "Show", true );
                m_pendingSublocName = null;
                m_lastShowSublocNameTime = Time.unscaledTime;
                m_isShowingSublocName = true;
            }
            else if( SublocShowingAndWantsFadeOut() )
            {
                m_shownSublocName = null;
                m_isShowingSublocName = false;
                sublocNameAnimator.SetBool( "Show", false );
            }
        }

        /// <summary>
        /// Overwrites any earlier pending name, so the last event before Update acts is the one
        /// shown. A name equal to the one on screen is dropped.
        /// </summary>
        void OnLocationChanged( GenericContainer data )
        {
            data.Get<string>( "location", out m_pendingLocationName );
            if( m_pendingLocationName == m_shownLocationName )
            {
                m_pendingLocationName = null;
            }
        }

        /// <summary>
        /// Camera moves feed the same pending slot as player moves, so whichever event arrives last
        /// wins.
        /// </summary>
        void OnCameraLocationChanged( GenericContainer data )
        {
            data.Get<string>( "location", out m_pendingLocationName );
            if( m_pendingLocationName == m_shownLocationName )
            {
                m_pendingLocationName = null;
            }
        }

        /// <summary>
        /// If a different name arrives while one is visible, the remaining display time shrinks to
        /// 20 percent. For example, with a name shown at 10 and a new one arriving at 11: (11 - 14)
        /// * 0.8 = -2.4, so the start becomes 7.6 and the fade begins at 11.6 instead of 14.
        /// </summary>
        void OnShowSublocationName( GenericContainer data )
        {
            data.Get<string>( "name", out m_pendingSublocName );
            if( m_pendingSublocName != m_shownSublocName )
            {
                if( m_isShowingSublocName )
                {
                    m_lastShowSublocNameTime += ( Time.unscaledTime - ( m_showSublocNameTime + m_lastShowSublocNameTime ) ) * 0.8f;
                }
            }
            else
            {
                m_pendingSublocName = null;
            }
        }

        public bool IsShowingSublocation()
        {
            return m_isShowingSublocName;
        }

        /// <summary>
        /// The default parameter lets Start call this method without an event container.
        /// </summary>
        void OnDayChanged( GenericContainer data = null )
        {
            moonDayText.text = string.Empty;
        }

        /// <summary>
        /// Acts only when the requested state differs from the current one. Text and icon are set
        /// only when showing, so hiding leaves the last content in place while the animator fades
        /// it out.
        /// </summary>
        public void ShowResetCameraPrompt( bool show )
        {
            if( m_showingResetCamera != show )
            {
                m_showingResetCamera = show;
                m_showingHearth = false;
                if( show )
                {
                    resetCameraText.text = resetCameraLoc;
                    resetCameraIcon.Set( 3 );
                }
                resetCameraAnimator.SetBool( "Show", show );
            }
        }

        /// <summary>
        /// Deselects the button before asking the world map player singleton to reset the moving
        /// camera.
        /// </summary>
        void OnResetCamera()
        {
            resetCameraButton.selected = false;
            BehaviourSingleton<WorldMapPlayer>.Instance.ResetMovingCamera();
        }

        /// <summary>
        /// Mirrors ShowResetCameraPrompt. Switching directly from the reset prompt to the hearth
        /// prompt swaps the text while the animator stays shown, and afterwards only
        /// ShowHearthPrompt(false) hides it, because m_showingResetCamera is already false.
        /// </summary>
        public void ShowHearthPrompt( bool show )
        {
            if( m_showingHearth != show )
            {
                m_showingHearth = show;
                m_showingResetCamera = false;
                if( show )
                {
                    resetCameraText.text = hearthLoc;
                    resetCameraIcon.Set( 89 );
                }
                resetCameraAnimator.SetBool( "Show", show );
            }
        }

    } // end class WorldMapUI

} // end namespace BC
