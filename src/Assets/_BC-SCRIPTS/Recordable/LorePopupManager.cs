/*
 * Owns the single lore popup on screen. It opens the popup from a dispenser or a record and closes
 * it from input, the done button or a request naming a dispenser. mFrameShown holds the frame on
 * which the popup opened and is -1 while hidden; Show does nothing unless it is -1, and Hide does
 * nothing when it is. While the popup is shown, game time is lerped to zero and other UI and input
 * schemes are suppressed. Hide restores the time scale and completes the dispenser that opened the
 * popup.
 */
using UnityEngine;
using Rewired;
using BC;

public class LorePopupManager : BehaviourSingleton<LorePopupManager>
{
    #region Members
    private int mState = -1;
    private int mFrameShown = -1;
    private LoreDispenser mShowing;
    #endregion


    #region Properties
    private AirshipUIRoot uiRoot { get; set; }
    private LorePopup mScrollPopup { get; set; }
    private AirshipButton doneReadingBtn { get; set; }
    private float useCooldownSeconds { get; set; }
    #endregion

    #region Unity Callbacks
    private void Awake()
    {
        RegisterSingletonInstance(this);
    }


    private void Start()
    {
        uiRoot = GetComponent<AirshipUIRoot>();
        // Both registered input keys close the popup. The root stays unfocusable until a Show
        // call.
        uiRoot.AddInputCallback(3, UIKeyState.Pressed, Hide);
        uiRoot.AddInputCallback(2, UIKeyState.Pressed, Hide);
        uiRoot.focusable = false;

        mScrollPopup = gameObject.FindChildByName("LoreScrollPopup", true).GetComponent<LorePopup>();
        if (mScrollPopup != null)
        {
            mScrollPopup.gameObject.SetActive(true);
        }

        doneReadingBtn = gameObject.FindChildByName("DoneReading", true).GetComponent<AirshipButton>();
        doneReadingBtn.onSelected.AddListener(OnDoneReadingSelected);
    }


    private void OnDestroy()
    {
        DeregisterSingletonInstance(this);
    }
    #endregion

    private void OnDoneReadingSelected()
    {
        // Clears the button's selected flag first, then closes through the same Hide path the
        // input keys use.
        doneReadingBtn.selected = false;
        Hide();
    }

    public bool IsShown()
    {
        return (mFrameShown > -1);
    }

    public AudioClip openSound;
    public AudioClip closedSound;
    public void Show(LoreDispenser loreDisp)
    {
        if (mFrameShown == -1)
        {
            uiRoot.focusable = true;
            AkSoundEngine.PostEvent("scroll_pop_up", gameObject);
            mFrameShown = Time.frameCount;
            // Only this overload remembers its source, so only popups opened from a dispenser get
            // OnComplete on Hide.
            mShowing = loreDisp;
            mScrollPopup.loreDispenser = loreDisp;
            mScrollPopup.show = true;
            mScrollPopup.scrollableBox.ResetScroll();
            mScrollPopup.scrollableBox.TakeFocus();
            Slomo.Instance.LerpTimeScale(1.0f, 0.0f);
        }
    }


    public void Show(LoreRecord loreRec)
    {
        if (mFrameShown == -1)
        {
            uiRoot.focusable = true;
            AkSoundEngine.PostEvent("scroll_pop_up", gameObject);
            mFrameShown = Time.frameCount;
            mScrollPopup.loreRecord = loreRec;
            mScrollPopup.show = true;
            mScrollPopup.scrollableBox.ResetScroll();
            mScrollPopup.scrollableBox.TakeFocus();
            Slomo.Instance.LerpTimeScale(1.0f, 0.0f);
        }
    }

    private void Update()
    {
        if (IsShown() == true)
        {
            // Suppression is requested again every frame while the popup is shown, not once at
            // Show.
            UIBehaviourSingleton<BigBookUI>.Instance.Suppress();
            InputSchemeManager.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, 2);
        }
    }


    public void HideDispenser(LoreDispenser dispenser)
    {
        // Compares with the popup's current dispenser, which is null while a record is shown, so
        // passing null then also hides the popup.
        if (mScrollPopup.loreDispenser == dispenser)
        {
            Hide();
        }
    }


    public void Hide()
    {
        if (mFrameShown > -1)
        {
            uiRoot.focusable = false;
            AkSoundEngine.PostEvent("scroll_pop_out", gameObject);
            if (mShowing != null)
            {
                // OnComplete runs before mShowing is cleared and before the popup animates out.
                mShowing.OnComplete();
            }
            mScrollPopup.show = false;
            mFrameShown = -1;
            mShowing = null;
            Slomo.Instance.LerpTimeScale(0.0f, 1.0f);
        }
    }
}
