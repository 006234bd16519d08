/*
 * Binds one CombatFighter to its battle portrait widget and refreshes that widget in every
 * LateUpdate: portrait, selection tint, target glow, health and damage-shield bars, mana, health
 * and mana text, the casting banner and a pooled row of buff icons. Awake finds child objects by
 * name through ConnectToVisual and hides the widget. SetFighter then attaches a fighter,
 * subscribes to its selection event and shows the widget. Text is rewritten only when a rounded
 * value or a display state changes, using cached numbers. Buff icons are grouped by icon and
 * counted, and each can open a BuffPopup preview on hover or focus; m_previewBuffUI tracks which
 * icon owns that popup.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using TMPro;
using BC;

public class FighterUI : MonoBehaviour
{
    /// <summary>
    /// Cap on pooled buff icons; active buffs whose distinct icons go beyond this many are not
    /// shown.
    /// </summary>
    const int MAX_BUFFS_DISPLAYED = 10;

    /// <summary>
    /// Hidden template that is cloned for each pooled buff icon; the clones share its parent.
    /// </summary>
    [SerializeField]
    BuffUI m_buffUITemplate;


    GameObject castingInfo { get; set; }
    /// <summary>
    /// Localized casting label; its {0} is replaced by the ability name or by a hidden placeholder.
    /// </summary>
    LocString m_castingLoc;
    /// <summary>
    /// Last cast seen by LateUpdate. It is compared by reference, so the banner is rebuilt only
    /// when the cast changes.
    /// </summary>
    AbilityInstance m_currentlyCasting;
    string m_castingTextStartString;

    CombatFighter mFighter { get; set; }
    FighterUIPrefab mFighterUIPrefab { get; set; }
    Image portraitIcon { get; set; }
    Image portraitFrame { get; set; }
    ProgressBar mHealthBar { get; set; }
    ProgressBar mDamageShieldBar { get; set; }
    CombatManaBar m_combatManaBar { get; set; }
    Animator mSelectedAnimation { get; set; }
    Image mValidTargetGlow { get; set; }
    TextMeshProUGUI mBlueManaText { get; set; }
    TextMeshProUGUI mRedManaText { get; set; }
    TextMeshProUGUI mBurstText { get; set; }
    TextMeshProUGUI mNameText { get; set; }
    TextMeshProUGUI mHealthText { get; set; }
    TextMeshProUGUI mLevelText { get; set; }
    TextMeshProUGUI castingText { get; set; }
    GridLayoutGroup buffsGrid { get; set; }
    AirshipUIContainer buffsContainer { get; set; }
    /// <summary>
    /// Popup that lists the buffs behind a hovered or focused icon; previews are skipped while this
    /// is null.
    /// </summary>
    public BuffPopup buffsPopup { get; set; }
    /// <summary>
    /// Passed unchanged to BuffPopup.ShowBuffs.
    /// </summary>
    public bool flipBuffs { get; set; }

    /// <summary>
    /// Portrait frame tints for a selected and an unselected fighter.
    /// </summary>
    public Color selectedColor = Color.white;
    public Color inactiveColor = Color.gray;
    bool mClickEnabled = true;
    public bool clickEnabled { get { return mClickEnabled; } set { mClickEnabled = value; } }
    /// <summary>
    /// True while the pointer is over this widget's ClickableArea.
    /// </summary>
    public bool mouseOver { get { return mMouseOver; } }

    Animator mAnimator;

    /// <summary>
    /// Pool of buff icon widgets. The slots used this frame hold records, and the rest have their
    /// record cleared.
    /// </summary>
    List<BuffUI> m_buffUIs;
    List<AirshipButton> m_buffButtons;

    /// <summary>
    /// Cached health values, rounded up. -1 differs from any rounded non-negative stat, so the
    /// first refresh writes the text.
    /// </summary>
    int m_currentHealth = -1;
    int m_currentMaxHealth = -1;

    /// <summary>
    /// Same caching as health, for the blue mana text.
    /// </summary>
    int m_currentMana = -1;
    int m_currentMaxMana = -1;

    /// <summary>
    /// Cached red mana, rounded up; -1 forces the first write.
    /// </summary>
    int m_currentRedMana = -1;

    /// <summary>
    /// Only an AnimatedProgressBar can report busy, so a plain bar reports false. LateUpdate waits
    /// on this before it hides the widget.
    /// </summary>
    public bool animationBusy { get { return mHealthBar is AnimatedProgressBar && ((AnimatedProgressBar)mHealthBar).animationBusy; } }

    /// <summary>
    /// Mirrors fighter.selected; only OnSelectionChanged sets it.
    /// </summary>
    bool mSelected;

    bool mMouseOver;
    /// <summary>
    /// Set by SetPossibleTarget and read in each LateUpdate to drive the target glow; a positive
    /// effect picks the good-effect colors.
    /// </summary>
    bool mValidTarget;
    bool mPositiveEffect;

    /// <summary>
    /// Whether a fighter is attached. When it is cleared, LateUpdate hides the widget once the
    /// health bar stops animating rather than at once.
    /// </summary>
    bool m_shouldEnable;

    /// <summary>
    /// Health text state currently shown; None forces the next refresh to redraw the text.
    /// </summary>
    HealthState m_healthState;

    /// <summary>
    /// Only stores the flags. The glow changes on the next LateUpdate, and only while the fighter
    /// is alive.
    /// </summary>
    public void SetPossibleTarget(bool validTarget, bool positiveEffect)
    {
        mValidTarget = validTarget;
        mPositiveEffect = positiveEffect;
    }

    /// <summary>
    /// Buff icon whose popup is open, or null. PreviewBuffs sets it and StopPreviewingBuffs clears
    /// it.
    /// </summary>
    BuffUI m_previewBuffUI;

    /// <summary>
    /// Finds the child references before any SetFighter call needs them, then hides the widget
    /// until a fighter is attached.
    /// </summary>
    void Awake()
    {
        ConnectToVisual();

        gameObject.SetActive(false);

        // The template stays hidden so that only its clones appear.
        m_buffUITemplate.gameObject.SetActive(false);

        m_castingLoc = new LocString("CombatUI/Casting");
    }

    /// <summary>
    /// Passing the same fighter again does nothing, so listeners are never added twice. Passing
    /// null unsubscribes and only marks the widget for hiding; the name and level text keep their
    /// last values.
    /// </summary>
    public void SetFighter(CombatFighter fighter)
    {
        if (fighter != mFighter)
        {
            if (mFighter != null)
            {
                // Unsubscribe our old fighter if there is one
                mFighter.onSelectionChanged.RemoveListener(OnSelectionChanged);
            }

            mFighter = fighter;

            if (mFighter != null)
            {
                // Subscribe to the fighter's events
                mFighter.onSelectionChanged.AddListener(OnSelectionChanged);

                mNameText.text = mFighter.record.name;
                if (mLevelText != null)
                    mLevelText.text = mFighter.stats.level.ToString();

            }

            // Deactivation is left to LateUpdate so that a running health bar animation can finish
            // first.
            m_shouldEnable = fighter != null;
            if (m_shouldEnable)
            {
                gameObject.SetActive(true);
            }
        }
    }

    public CombatFighter fighter
    {
        get
        {
            return mFighter;
        }

        set
        {
            SetFighter(value);
        }
    }

    /// <summary>
    /// Write-only; it is ignored when the widget has no mana bar.
    /// </summary>
    public float maxBlueManaSize
    {
        set
        {
            if (m_combatManaBar != null)
                m_combatManaBar.maxBlueManaSize = value;
        }
    }

    /// <summary>
    /// Copies the fighter's selection into the animator. Press fires only when the new state is
    /// selected.
    /// </summary>
    void OnSelectionChanged()
    {
        mSelected = mFighter.selected;

        if (mAnimator)
        {
            mAnimator.SetBool("Selected", mSelected);

            if (mSelected)
                mAnimator.SetTrigger("Press");
        }
    }

    /// <summary>
    /// LateUpdate runs after this frame's Update calls, so it reads stats that gameplay has already
    /// changed.
    /// </summary>
    void LateUpdate()
    {
        if (mFighter != null)
        {
            // The sprite is compared first, so it is assigned only when the record's portrait
            // changes.
            if (portraitIcon != null && portraitIcon.sprite != mFighter.record.portrait)
                portraitIcon.sprite = mFighter.record.portrait;

            if (mValidTargetGlow)
            {
                if (mValidTarget && mFighter.IsAlive())
                {
                    mValidTargetGlow.gameObject.SetActive(true);
                    Color newColor;
                    if (mPositiveEffect)
                    {
                        // Hover on either this widget or the fighter itself picks the brighter
                        // mouse-over color.
                        if (mMouseOver || mFighter.mouseOver)
                            newColor = mFighterUIPrefab.goodEffectMouseOverColor;
                        else
                            newColor = mFighterUIPrefab.goodEffectColor;
                    }
                    else
                    {
                        if (mMouseOver || mFighter.mouseOver)
                            newColor = mFighterUIPrefab.badEffectMouseOverColor;
                        else
                            newColor = mFighterUIPrefab.badEffectColor;
                    }

                    mValidTargetGlow.color = new Color(newColor.r, newColor.g, newColor.b, newColor.a);
                }
                else
                {
                    mValidTargetGlow.gameObject.SetActive(false);
                }
            }

            if (mSelected)
            {
                mSelectedAnimation.SetBool("Active", true);
                portraitFrame.color = selectedColor;
            }
            else
            {
                mSelectedAnimation.SetBool("Active", false);
                portraitFrame.color = inactiveColor;
            }

            if (mHealthBar != null)
            {
                mHealthBar.max = mFighter.stats.maxHealth;
                mHealthBar.value = mFighter.stats.health;
            }

            if (m_combatManaBar != null)
            {
                m_combatManaBar.fighterStats = mFighter.stats;
            }

            if (mDamageShieldBar != null)
            {
                // The shield is scaled against max health, not against a shield maximum of its
                // own.
                mDamageShieldBar.max = mFighter.stats.maxHealth;
                mDamageShieldBar.value = mFighter.stats.damageShield;
            }
            
            if (mHealthText != null)
            {
                // Starts from the state already shown, so an unchanged state causes no text write.
                HealthState newState = m_healthState;

                if (mFighter.stats.health > 0)
                {
                    // Numbers are shown only after HP knowledge is unlocked on the fighter's
                    // record. Otherwise both sides show the hidden placeholder.
                    if (mFighter.record.IsUnlocked(FighterRecord.CombatKnowledge.HP, null))
                    {
                        newState = HealthState.Health;

                        // Values are rounded up, so 41.2 of 100 health shows as 42/100. When
                        // either rounded value changes, resetting the state to None makes the
                        // check below redraw the text even though the state stays Health.
                        if (m_currentHealth != Mathf.CeilToInt(mFighter.stats.health)
                            || m_currentMaxHealth != Mathf.CeilToInt(mFighter.stats.maxHealth))
                        {
                            m_currentHealth = Mathf.CeilToInt(mFighter.stats.health);
                            m_currentMaxHealth = Mathf.CeilToInt(mFighter.stats.maxHealth);
                            m_healthState = HealthState.None;
                        }
                    }
                    else
                    {
                        newState = HealthState.Hidden;
                    }
                }
                else
                {
                    // Zero or negative health shows KO when knockout is enabled globally, and Dead
                    // otherwise.
                    if (GlobalVars.Instance.fighterKnockoutEnabled)
                    {
                        newState = HealthState.KO;
                    }
                    else
                    {
                        newState = HealthState.Dead;
                    }
                }

                // The text is rebuilt only on a state change, which includes the forced None reset
                // above.
                if (newState != m_healthState)
                {
                    m_healthState = newState;

                    switch (m_healthState)
                    {
                        case HealthState.Health:
                        {
                            mHealthText.text = string.Format("{0:0}/{1:0}", m_currentHealth, m_currentMaxHealth);
                        }
                        break;
                        case HealthState.Hidden:
                        {
                            mHealthText.text = string.Format("{0}/{1}", Localization.Instance.Get("Global/hiddenValue"), Localization.Instance.Get("Global/hiddenValue"));
                        }
                        break;
                        case HealthState.KO:
                        {
                            mHealthText.text = Localization.Instance.Get("Global/ko");
                        }
                        break;
                        case HealthState.Dead:
                        {
                            mHealthText.text = Localization.Instance.Get("Global/dead");
                        }
                        break;
                    }
                }
            }


            if (mBlueManaText != null)
            {
                // Shows total mana against max blue mana, both rounded up, and rewrites the text
                // only when either rounded value changes.
                if (m_currentMana != Mathf.CeilToInt(mFighter.stats.totalMana) ||
                    m_currentMaxMana != Mathf.CeilToInt(mFighter.stats.maxBlueMana))
                {
                    m_currentMana = Mathf.CeilToInt(mFighter.stats.totalMana);
                    m_currentMaxMana = Mathf.CeilToInt(mFighter.stats.maxBlueMana);
                    mBlueManaText.text = string.Format("{0:0}/{1:0}", m_currentMana, m_currentMaxMana);
                }
            }

            if (mRedManaText != null)
            {
                if (m_currentRedMana != Mathf.CeilToInt(mFighter.stats.redMana))
                {
                    m_currentRedMana = Mathf.CeilToInt(mFighter.stats.redMana);

                    // Red mana appears as a bonus: 2.3 rounds up to 3 and shows +3, while zero or
                    // less clears the text.
                    if (m_currentRedMana > 0)
                    {
                        mRedManaText.text = string.Format("+{0}", m_currentRedMana);
                    }
                    else
                    {
                        mRedManaText.text = string.Empty;
                    }
                }
            }

            if (castingInfo != null && castingText != null)
            {
                if (mFighter.casting != m_currentlyCasting)
                {
                    m_currentlyCasting = mFighter.casting;
                    if (m_currentlyCasting != null)
                    {
                        castingInfo.SetActive(true);

                        string name = m_castingLoc.ToString();
                        // The ability name appears only after CombatAbilityNames knowledge for
                        // this ability id is unlocked on the fighter's record.
                        name = name.Replace("{0}", 
                            mFighter.record.IsUnlocked(FighterRecord.CombatKnowledge.CombatAbilityNames, m_currentlyCasting.record.id) ? m_currentlyCasting.record.name : Localization.Instance.Get("Global/hiddenValue")
                        );

                        castingText.text = name;
                    }
                    else
                    {
                        castingInfo.SetActive(false);
                    }

                    // The fighter's name is blanked while the banner is showing and comes back
                    // when the cast ends.
                    mNameText.text = m_currentlyCasting == null ? mFighter.record.name : string.Empty;
                }
            }
        }

        // Runs even with no fighter, so leftover buff icons get cleared.
        UpdateAttachedBuffs();

        // Deferred hide requested by SetFighter(null); it waits until the health bar animation has
        // finished.
        if (!m_shouldEnable && !animationBusy)
            gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the buff icon row from the fighter's attached buffs. Buffs with no icon or not
    /// active are skipped. Buffs that share an icon share one pooled BuffUI, whose quantity counts
    /// them. A new icon takes the next free pool slot, and slots fill front to back, so those below
    /// usedBuffUICount are the live ones. Afterwards the grid is tightened by icon count, unused
    /// slots are cleared, and the preview popup is reopened, refreshed or closed to match.
    /// </summary>
    void UpdateAttachedBuffs()
    {
        int usedBuffUICount = 0;
        int buffCount = 0;

        BuffUI buffUIToShow = null;
        // Starts as the current preview, so if nothing changes the final PreviewBuffs call does
        // nothing.
        BuffUI newPreviewTarget = m_previewBuffUI;

        if (fighter != null)
        {
            foreach (CombatBuffInstance buffInstance in fighter.stats.attachedBuffs)
            {
                // Skip if there's no icon or not an active buff
                if (buffInstance.record.icon == null)
                    continue;

                if (buffInstance.active == false)
                    continue;

                buffUIToShow = null;

                // See if we already have a record ui for this type
                int j = 0;
                // Searches only the live slots filled earlier this frame, matching by icon sprite
                // rather than by record.
                for (; j < usedBuffUICount && j < m_buffUIs.Count; j++)
                {
                    if (m_buffUIs[j].record.icon == buffInstance.record.icon)
                    {
                        buffUIToShow = m_buffUIs[j];
                        break;
                    }
                }

                if (buffUIToShow == null)
                {
                    // If we have new buffs to show, but are out of buff UI, create some new buffUIs
                    while (m_buffUIs.Count <= usedBuffUICount && m_buffUIs.Count < MAX_BUFFS_DISPLAYED)
                    {
                        BuffUI newUI = Instantiate(m_buffUITemplate, m_buffUITemplate.transform.parent, false);
                        // Each clone gets an AirshipButton, added if the template lacks one. Its
                        // focus and hover events open or close this icon's preview. The handlers
                        // check record, so cleared slots ignore input.
                        AirshipButton button = newUI.GetComponent<AirshipButton>();
                        if (button == null)
                        {
                            button = newUI.gameObject.AddComponent<AirshipButton>();
                        }
                        button.onFocusUpdate.AddListener(() => {
                            if (newUI.record != null)
                            {
                                if (button.IsFocused())
                                {
                                    PreviewBuffs(newUI);
                                }
                                else
                                {
                                    StopPreviewingBuffs(newUI);
                                }
                            }
                        });
                        button.onHovering.AddListener(() => {
                            if (newUI.record != null)
                            {
                                PreviewBuffs(newUI);
                            }
                        });
                        button.onStopHovering.AddListener(() => {
                            if (newUI.record != null)
                            {
                                StopPreviewingBuffs(newUI);
                            }
                        });
                        buffsContainer.AddToChildList(button);
                        m_buffUIs.Add(newUI);
                    }

                    // We couldn't make any new buff UI, so stop
                    if (usedBuffUICount >= m_buffUIs.Count)
                    {
                        break;
                    }

                    // After the search, j equals usedBuffUICount, because usedBuffUICount never
                    // exceeds the pool size, so this is the next free slot. Example: with 3 live
                    // slots, a new icon fills m_buffUIs[3].
                    buffUIToShow = m_buffUIs[j];
                    // If this slot's open popup showed a different record, clearing
                    // m_previewBuffUI lets the PreviewBuffs call at the end rebuild the popup for
                    // the new contents instead of skipping it.
                    if (buffUIToShow == m_previewBuffUI && buffUIToShow.record != buffInstance.record)
                    {
                        m_previewBuffUI = null;
                        newPreviewTarget = buffUIToShow;
                    }
                    buffUIToShow.record = buffInstance.record;
                    buffUIToShow.quantity = 1;

                    usedBuffUICount++;

                    // buffCount counts the distinct icons shown, not the buff instances.
                    buffCount++;
                }
                else // so we don't show multiple buff ui's for the same type
                {
                    buffUIToShow.quantity += 1;
                }
            }
        }

        if (buffsGrid != null)
        {
            // More distinct icons bring a larger constraint count and more negative spacing. For
            // example, 7 icons fall in the middle band and use 4, while 9 or more use 5.
            if (buffCount > 8)
            {
                buffsGrid.spacing = new Vector2(-22f, -10.04f);
                buffsGrid.constraintCount = 5;
            }
            else if (buffCount > 6)
            {
                buffsGrid.spacing = new Vector2(-18.5f, -10.04f);
                buffsGrid.constraintCount = 4;
            }
            else
            {
                buffsGrid.spacing = new Vector2(-8.82f, -10.04f);
                buffsGrid.constraintCount = 3;
            }
        }



        // Disable remaining buffs
        for (; usedBuffUICount < m_buffUIs.Count; usedBuffUICount++)
        {
            // If the open preview belonged to a slot that is now unused, the popup is closed at
            // the end.
            if (m_buffUIs[usedBuffUICount] == m_previewBuffUI)
            {
                newPreviewTarget = null;
            }
            m_buffUIs[usedBuffUICount].record = null;
        }

        // PreviewBuffs returns early when the target is already the preview, so only a retargeted
        // slot is reopened.
        if (newPreviewTarget != null)
        {
            PreviewBuffs(newPreviewTarget);
        }
        else
        {
            // Returns at once when nothing is being previewed.
            StopPreviewingBuffs(m_previewBuffUI);
        }
    }

    /// <summary>
    /// Reached from the ClickableArea's pointer-down, not from a full click; presses are ignored
    /// while clickEnabled is false.
    /// </summary>
    void OnButtonClicked()
    {
        if (mClickEnabled)
        {
            mFighter.onClick.Invoke();

            if (mAnimator)
            {
                mAnimator.SetTrigger("Press");
            }
        }
    }

    /// <summary>
    /// ConnectToVisual makes the container non-focusable at the start; this toggles it.
    /// </summary>
    public void SetBuffsFocusable(bool focusable)
    {
        buffsContainer.focusable = focusable;
    }

    /// <summary>
    /// Opens the popup for one icon, listing every attached buff that shares that icon, grouped by
    /// record with parallel counts. Example: two instances of record A and one of B with the same
    /// icon give [A, B] with quantities [2, 1]. Setting m_previewBuffUI afterwards makes repeat
    /// calls for the same icon do nothing.
    /// </summary>
    private void PreviewBuffs(BuffUI targetUI)
    {
        if (fighter != null && buffsPopup != null)
        {
            if (m_previewBuffUI != targetUI)
            {
                // Show them buff icon previews
                List<CombatBuffInstance> buffInstances = new List<CombatBuffInstance>();
                List<int> quantities = new List<int>();
                foreach (CombatBuffInstance buffInstance in fighter.stats.attachedBuffs)
                {
                    if (buffInstance.record.icon == targetUI.record.icon)
                    {
                        int index = buffInstances.FindIndex(b => b.record == buffInstance.record);
                        if (index >= 0)
                        {
                            quantities[index] += 1;
                        }
                        else
                        {
                            buffInstances.Add(buffInstance);
                            quantities.Add(1);
                        }
                    }
                }

                buffsPopup.ShowBuffs(targetUI.gameObject, buffInstances, quantities, flipBuffs);
                m_previewBuffUI = targetUI;
            }
        }
    }

    /// <summary>
    /// Closes the popup only if targetUI is the icon being previewed, so leaving one icon never
    /// closes another icon's popup.
    /// </summary>
    private void StopPreviewingBuffs(BuffUI targetUI)
    {
        // Already stopped
        if (m_previewBuffUI == null)
        {
            return;
        }

        if (buffsPopup != null && m_previewBuffUI == targetUI)
        {
            buffsPopup.HideBuffs(targetUI.gameObject);
            m_previewBuffUI = null;
        }
    }

    /// <summary>
    /// None never comes from stats; it only marks that the health text must be redrawn.
    /// </summary>
    enum HealthState
    {
        None,
        Health,
        Hidden,
        KO,
        Dead
    }

    /// <summary>
    /// Finds child objects by name. ClickableArea, NameText and HealthText are used without a null
    /// check and must exist. The other children are optional and stay null when absent. If
    /// EnemyCastingInfo exists, its CastingText child must exist too.
    /// </summary>
    void ConnectToVisual()
    {
        mFighterUIPrefab = gameObject.GetComponent<FighterUIPrefab>();

        mAnimator = gameObject.GetComponent<Animator>();
        var clickable = gameObject.FindChildByName("ClickableArea").GetComponent<Clickable>();
        // Clicks fire on pointer down; enter and exit only track hover for the glow color.
        clickable.onPointerDown.AddListener(() => OnButtonClicked());
        clickable.onPointerEnter.AddListener(() => mMouseOver = true);
        clickable.onPointerExit.AddListener(() => mMouseOver = false);

        GameObject obj = null;

        obj = gameObject.FindChildByName("HealthBar");
        if (obj != null)
            mHealthBar = obj.GetComponent<ProgressBar>();

        obj = gameObject.FindChildByName("DamageShieldBar");
        if (obj != null)
            mDamageShieldBar = obj.GetComponent<ProgressBar>();

        obj = gameObject.FindChildByName("ManaBar");
        if (obj != null)
            m_combatManaBar = obj.GetComponent<CombatManaBar>();

        obj = gameObject.FindChildByName("Com_Selected_Character");
        if (obj != null)
            mSelectedAnimation = obj.GetComponent<Animator>();

        obj = gameObject.FindChildByName("ValidTargetGlow");
        if (obj != null)
        {
            mValidTargetGlow = obj.GetComponent<Image>();
            mValidTargetGlow.gameObject.SetActive(false);
        }

        mNameText = gameObject.FindChildByName("NameText").GetComponent<TextMeshProUGUI>();
        mNameText.text = string.Empty;
        mHealthText = gameObject.FindChildByName("HealthText").GetComponent<TextMeshProUGUI>();
        mHealthText.text = string.Empty;

        obj = gameObject.FindChildByName("Level");
        if (obj != null)
            mLevelText = obj.GetComponent<TextMeshProUGUI>();
        if (mLevelText != null)
            mLevelText.text = string.Empty;

        obj = gameObject.FindChildByName("BlueManaText");
        if (obj != null)
            mBlueManaText = obj.GetComponent<TextMeshProUGUI>();

        obj = gameObject.FindChildByName("RedManaText");
        if (obj != null)
            mRedManaText = obj.GetComponent<TextMeshProUGUI>();

        obj = gameObject.FindChildByName("Burst");
        if (obj != null)
            mBurstText = obj.GetComponent<TextMeshProUGUI>();
        if (mBurstText != null)
            mBurstText.text = string.Empty;

        obj = gameObject.FindChildByName("PortraitFrame");
        if (obj != null)
            portraitFrame = obj.GetComponent<Image>();

        obj = gameObject.FindChildByName("PortraitIcon");
        if (obj != null)
            portraitIcon = obj.GetComponent<Image>();

        obj = gameObject.FindChildByName("BuffIcons");
        if (obj != null)
        {
            buffsContainer = obj.GetComponent<AirshipUIContainer>();
            // Buff icons stay out of focus until SetBuffsFocusable enables them.
            buffsContainer.focusable = false;
            buffsGrid = obj.GetComponent<GridLayoutGroup>();
        }

        m_buffUIs = new List<BuffUI>();
        m_buffButtons = new List<AirshipButton>();

        castingText = null;
        castingInfo = gameObject.FindChildByName("EnemyCastingInfo");
        if (castingInfo)
        {
            // The banner starts hidden and is shown only while the fighter is casting.
            castingInfo.SetActive(false);

            castingText = castingInfo.FindChildByName("CastingText").GetComponent<TextMeshProUGUI>();
            m_castingTextStartString = castingText.text;
        }
    }
}
