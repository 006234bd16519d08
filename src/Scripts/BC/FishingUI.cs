/*
 * A fishing HUD driven by a six-state machine. Callers switch states through the public Go
 * methods, and each one sets which buttons, prompts and meters are visible, then records the
 * state. FixedUpdate bounces the cast power slider while casting. Update moves HasCast on to
 * WaitingForFish after a scaled delay, positions the fish meter over the lure while reeling,
 * blocks other UI input outside CanCast, and refreshes the rod and lure display from GameState.
 * Buttons only raise named events on SimpleEventSystem. The static current points at the enabled
 * instance, and Update does nothing until FishingPlayer.current exists.
 */
namespace BC
{	
	using UnityEngine;
	using UnityEngine.UI;
    using TMPro;

	public class FishingUI : MonoBehaviour
	{	
        /// <summary>
        /// The first Awake creates this once, and every instance shares it.
        /// </summary>
        static LocString fishingLevelStr { get; set; }
        /// <summary>
        /// Set in OnEnable. Cleared in OnDisable, and in OnDestroy only if it still points here.
        /// </summary>
        public static FishingUI current { get; set; }

        public float lineStrength { get; set; }

        enum FishingUIState
        {
            CanCast,
            Casting,
            HasCast,
            WaitingForFish,
            Reeling,
            Result,
        }

        Canvas uiCanvas { get; set; }
        RectTransform panelRect { get; set; }
        GameObject powerMeter { get; set; }
        RectTransform fishMeter { get; set; }
        Image fishMeterFill { get; set; }
        Slider castingSlider { get; set; }
        /// <summary>
        /// Holds +1 or -1. It flips whenever the slider reaches either end.
        /// </summary>
        short sliderDirection { get; set; }
        /// <summary>
        /// Seconds, checked through Slomo's scaled timing, between GoHasCast and the automatic
        /// switch to waiting.
        /// </summary>
        const float TimeToFinishCast = 2f;
        [SerializeField]
        private float m_sliderFrequencyPerSecond = 0;

        ItemIconUI rodIcon { get; set; }
        TextMeshProUGUI rodLevelLabel { get; set; }

        ItemIconUI lureIcon { get; set; }
        TextMeshProUGUI lureLevelLabel { get; set; }

        AirshipUIRoot uiRoot { get; set; }
        AirshipButton castButton { get; set; }
        AirshipButton backButton { get; set; }
        AirshipButton bookButton { get; set; }

        /// <summary>
        /// Pixel offset added to the lure's panel position when placing the fish meter.
        /// </summary>
        [SerializeField] private Vector2 m_lureBarOffset = new Vector2(50f, 120f);

        public Image powerMeterFill;
        public Animator maxAnim;
        public Animator fishOnAnim;

        GameObject castingPromptButtonArt { get; set; }
        GameObject castingPrompt { get; set; }
        GameObject reelPrompt { get; set; }
        GameObject noEquipWarning { get; set; }

        ItemInstance m_fishingRod;
        ItemInstance m_fishingLure;

        FishingUI.FishingUIState m_state;

        /// <summary>
        /// Time.time when GoHasCast ran. The HasCast branch of Update reads it.
        /// </summary>
        float m_lastCastTime;

	    /// <summary>
	    /// Every widget is found by child name, so renaming a child in the prefab breaks this
	    /// setup.
	    /// </summary>
	    void Awake()
	    {   
            if (fishingLevelStr == null) {
                fishingLevelStr = new LocString("FishingUI/FishingLevel");
            }

            sliderDirection = 1;
            uiCanvas = gameObject.FindChildByName("Canvas", true).GetComponent<Canvas>();
            panelRect = gameObject.FindChildByName ("Panel", true).GetComponent<RectTransform> ();

            castButton = gameObject.FindChildByName ("Button_BeginCast", true).GetComponent<AirshipButton> ();
            castButton.onSelectedClicked.AddListener (OnCastSelected);

            powerMeter = gameObject.FindChildByName ("PowerMeter", true);

            fishMeter = gameObject.FindChildByName ("FishMeter", true).GetComponent<RectTransform> ();
            fishMeterFill = fishMeter.gameObject.FindChildByName("FishMeterFill", true).GetComponentInChildren<Image> ();

            castingPrompt = gameObject.FindChildByName ("Prompt_Cast", true);
            castingPromptButtonArt = castingPrompt.FindChildByName("ButtonArt", true);
            castingSlider = castingPrompt.GetComponentInChildren<Slider> ();

            reelPrompt = gameObject.FindChildByName ("Prompt_Reel", true);

            backButton = gameObject.FindChildByName ("Button_Back", true).GetComponent<AirshipButton> ();
            backButton.onSelectedClicked.AddListener (onBackSelected);

            bookButton = gameObject.FindChildByName ("Button_Book", true).GetComponent<AirshipButton> ();
            bookButton.onSelectedClicked.AddListener (OnBookSelected);

            noEquipWarning = gameObject.FindChildByName ("TextMeshProWARNING", true);

            rodIcon = gameObject.FindChildByName ("RodIcon", true).GetComponent<ItemIconUI> ();
            lureIcon = gameObject.FindChildByName ("LureIcon", true).GetComponent<ItemIconUI> ();

            rodLevelLabel = gameObject.FindChildByName ("RodText", true).GetComponent<TextMeshProUGUI>();
            lureLevelLabel = gameObject.FindChildByName ("LureText", true).GetComponent<TextMeshProUGUI>();

            // force makes the icons and labels fill in even though the cached rod and lure start
            // out null.
            UpdateRodAndLure (true);

            GoCanCast ();

            // The HUD starts hidden and appears only when Show is called.
            uiCanvas.enabled = false;
	    }

        void OnEnable()
        {
            current = this;
        }

        void OnDisable()
        {
            // Clearing the cached gear makes the next UpdateRodAndLure treat any equipped rod or
            // lure as a change.
            m_fishingRod = null;
            m_fishingLure = null;
            current = null;
            Hide();
        }

        void OnDestroy()
        {
            // Another instance may have been enabled since this one and taken over current.
            if (current == this) {
                current = null;
            }
        }

        public void Show()
        {
            uiCanvas.enabled = true;
        }

        public void Hide()
        {
            uiCanvas.enabled = false;
            AkSoundEngine.PostEvent("fishing_exit", gameObject);
        }

	    void OnCastSelected()
	    {
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("onFishingCast");
            // Each button handler clears the selection after raising its event, so the button can
            // be pressed again.
            castButton.selected = false;
	    }

        void onBackSelected()
        {
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("onFishingBack");
            backButton.selected = false;
        }

	    void OnBookSelected()
	    {            
            Singleton<SimpleEventSystem>.Instance.NotifyEvent("onFishingBook");
            bookButton.selected = false;
	    }

	    void FixedUpdate()
	    {
            // Ping-pong sweep. For example, value 0.98 with direction +1 and a 0.05 step reaches
            // at least 1. That flips the direction to -1, and the stored value is clamped to 1.
            // The sound plays each time the bottom end is reached.
            if (m_state == FishingUIState.Casting)
            {
                castingSlider.value += sliderDirection * Time.fixedDeltaTime * m_sliderFrequencyPerSecond;
                var currentValue = castingSlider.value;

                if (currentValue >= 1 || currentValue <= 0)
                {
                    sliderDirection = (short)(sliderDirection * -1);

                    if (currentValue <= 0) {
                        AkSoundEngine.PostEvent("fish_power_meter", gameObject);
                    }
                }

                castingSlider.value = Mathf.Max(0, currentValue);
                castingSlider.value = Mathf.Min(1, castingSlider.value);

                powerMeterFill.fillAmount = currentValue;
            }
	    }

        void Update()
        {
            // No updates, input suppression or gear refresh happen without a FishingPlayer.
            if (FishingPlayer.current == null) {
                return;
            }

            switch (m_state) 
            {
                case FishingUIState.CanCast:
                {
                    // The cast button appears only after the player's input delay has run out.
                    castButton.gameObject.SetActive(FishingPlayer.current.inputDelay <= 0);
                    break;
                }

                case FishingUIState.Casting:
                {
                    castingPromptButtonArt.SetActive(FishingPlayer.current.inputDelay <= 0);
                    backButton.gameObject.SetActive (FishingPlayer.current.inputDelay <= 0);

                    break;
                }
                case FishingUIState.HasCast:
                {
                    // Uses scaled time, so slow motion lengthens the 2 s wait before GoWaiting.
                    if (Slomo.HasTimePassedScaled(m_lastCastTime, TimeToFinishCast)) {
                        GoWaiting();
                    }

                    break;
                }

                case FishingUIState.Reeling:
                {
                    if (Camera.main == null) {
                        // This returns rather than breaks, so input suppression and the gear
                        // refresh are also skipped this frame.
                        return;
                    }

                    // Viewport coordinates run from 0 to 1 and are scaled by the panel size.
                    // Viewport (0.5, 0.25) on a 1920x1080 panel gives (960, 270), which the
                    // default offset moves to (1010, 390).
                    Vector3 screenSpace = Camera.main.WorldToViewportPoint(FishingPlayer.current.fishingLine.lurePosition);
                    screenSpace.x *= panelRect.rect.width;
                    screenSpace.y *= panelRect.rect.height;

                    fishMeter.anchoredPosition = new Vector2(screenSpace.x, screenSpace.y) + m_lureBarOffset;
                    fishMeterFill.fillAmount = FishingPlayer.current.normalizedCurrentLineStrength;
                    // The same normalized line strength drives both the fish meter and the power
                    // meter while reeling.
                    powerMeterFill.fillAmount = FishingPlayer.current.normalizedCurrentLineStrength;

                    break;
                }

                default:
                {
                    break;
                }
            }

            // Outside CanCast, other UI input is suppressed every frame, except while the pause
            // menu or the big book is open.
            if (m_state != FishingUIState.CanCast &&  !(UIBehaviourSingleton<PauseMenu>.Instance.IsShown() || UIBehaviourSingleton<BigBookUI>.Instance.isOpen)) {                
                Singleton<AirshipUIManager>.Instance.SuppressUIInput(1);
            }

            UpdateRodAndLure ();
        }

        /// <summary>
        /// Compares the cached rod and lure with GameState by reference, and redraws an icon and
        /// level label only on a change or when forced. The warning and the cast button's enabled
        /// state are recomputed every call. Casting needs both items equipped and the player within
        /// cast distance.
        /// </summary>
        void UpdateRodAndLure(bool force = false)
        {
            if (Singleton<GameState>.Instance.fishingGear.rod != m_fishingRod || force)
            {
                m_fishingRod = Singleton<GameState>.Instance.fishingGear.rod;
                rodIcon.data = m_fishingRod;
                rodLevelLabel.text = m_fishingRod != null ? fishingLevelStr.Format(m_fishingRod.itemPowerLevel) : string.Empty;
            }

            if (Singleton<GameState>.Instance.fishingGear.lure != m_fishingLure || force) 
            {         
                m_fishingLure = Singleton<GameState>.Instance.fishingGear.lure;
                lureIcon.data = m_fishingLure;
                lureLevelLabel.text = m_fishingLure != null ? fishingLevelStr.Format(m_fishingLure.itemPowerLevel) : string.Empty;
            }

            var missingFishingGear = m_fishingRod == null || m_fishingLure == null;
            noEquipWarning.gameObject.SetActive(missingFishingGear);
            castButton.SetUIEnabled(!missingFishingGear && FishingPlayer.current.withinCastDistance);
        }

        public void GoCanCast()
        {
            // Everything is hidden here. Update brings the cast button back once the input delay
            // ends.
            castButton.gameObject.SetActive (false);
            backButton.gameObject.SetActive (false);
            castingPromptButtonArt.SetActive (false);

            castingPrompt.gameObject.SetActive (false);
            reelPrompt.gameObject.SetActive (false);
            powerMeter.SetActive (false);
            fishMeter.gameObject.SetActive (false);           

            m_state = FishingUIState.CanCast;
        }

        public void GoCasting()
        {
            // The power slider restarts from 0 each time casting begins.
            ResetCastSlider ();
            castingPromptButtonArt.SetActive (false);

            backButton.gameObject.SetActive (false);
            castButton.gameObject.SetActive (false);

            castingPrompt.gameObject.SetActive (true);
            reelPrompt.gameObject.SetActive (false);
            powerMeter.SetActive (true);
            fishMeter.gameObject.SetActive (false);

            m_state = FishingUIState.Casting;

            // The power meter sound plays at the start of casting. FixedUpdate plays it again each
            // time the sweep returns to 0.
            AkSoundEngine.PostEvent("fish_power_meter", gameObject);
        }

        public void GoHasCast()
        {
            // Update compares against this timestamp to leave HasCast.
            m_lastCastTime = Time.time;

            backButton.gameObject.SetActive (true);
            castButton.gameObject.SetActive (false);
            castingPromptButtonArt.SetActive (false);

            castingPrompt.gameObject.SetActive (true);
            reelPrompt.gameObject.SetActive (false);
            powerMeter.SetActive (true);
            fishMeter.gameObject.SetActive (false);

            m_state = FishingUIState.HasCast;
        }

        public void GoWaiting()
        {
            // The back button stays available while waiting for a bite, reeling, and during
            // HasCast.
            backButton.gameObject.SetActive (true);
            castButton.gameObject.SetActive (false);
            castingPromptButtonArt.SetActive (false);

            castingPrompt.gameObject.SetActive (false);
            reelPrompt.gameObject.SetActive (false);
            powerMeter.SetActive (false);
            fishMeter.gameObject.SetActive (false);

            m_state = FishingUIState.WaitingForFish;
        }

        public void GoReeling()
        {
            backButton.gameObject.SetActive (true);
            castButton.gameObject.SetActive (false);
            castingPromptButtonArt.SetActive (false);

            castingPrompt.gameObject.SetActive (false);
            reelPrompt.gameObject.SetActive (true);
            powerMeter.SetActive (true);
            fishMeter.gameObject.SetActive (true);

            // The "on" trigger plays the fish-on animation as reeling begins.
            fishOnAnim.SetTrigger("on");

            m_state = FishingUIState.Reeling;
        }

        public void GoResult()
        {
            // The Result state hides every control, and Update takes no state-specific action in
            // it.
            backButton.gameObject.SetActive (false);
            castButton.gameObject.SetActive (false);
            castingPromptButtonArt.SetActive (false);

            castingPrompt.gameObject.SetActive (false);
            reelPrompt.gameObject.SetActive (false);
            powerMeter.SetActive (false);
            fishMeter.gameObject.SetActive (false);

            m_state = FishingUIState.Result;
        }

        public void ResetCastSlider()
        {
            castingSlider.value = 0;
        }

        public float GetSliderValue() 
        {
            // Returns the cast power, kept within 0 to 1 by FixedUpdate's clamping.
            return castingSlider.value;
        }
	}
}
