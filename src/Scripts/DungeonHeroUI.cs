/*
 * Drives one hero's portrait panel in the dungeon. Awake locates child objects by name and wires
 * pointer, focus and hover listeners. SetFighter binds a BaseFighter and shows the visual. Update
 * then refreshes the dead icon, target glow, health, mana, recovery bar and buff icons from that
 * fighter every frame. Buffs sharing an icon are grouped into one BuffUI slot with a count, and
 * m_previewBuffUI records which slot has the buffs popup open; UpdateAttachedBuffs, PreviewBuffs
 * and StopPreviewingBuffs all read and change it. Most members dereference objects that
 * ConnectToVisual finds, which is why Awake calls it first.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BC;

public class DungeonHeroUI : MonoBehaviour {
	List<BuffUI> buffUIs { get; set; }
	BaseFighter mFighter { get; set; }
	GameObject mVisual { get; set; }
	FighterUIPrefab mFighterUIPrefab { get; set; }
	ProgressBar mRecoveryBar { get; set; }
	
	GameObject mDeadIcon { get; set; }
	GameObject mSelectGlow { get; set; }
	GameObject mDimmer { get; set; }
	Image mValidTargetGlow { get; set; }
	
	Text mHealthText { get; set; }
	Text mEnergyText { get; set; }
	
	bool m_selected = false;
    bool m_mouseOver = false;
	
	AirshipUIContainer buffsContainer { get; set; }
	
	public BuffPopup buffsPopup { get; set; }

	/// <summary>
	/// When false, OnButtonClicked ignores presses: it neither invokes the fighter's onClick nor
	/// plays the press animation.
	/// </summary>
	bool m_clickEnabled = true;
	public bool clickEnabled {
		get { return m_clickEnabled; }
		set { m_clickEnabled = value; }
	}

	bool m_isVisible = true;
	public bool isVisible {
		get { return m_isVisible; }
		set {
			m_isVisible = value;
			// Hiding the panel closes any open buff preview. Showing it again does not reopen the
			// preview, and hover previews are refused while it is hidden.
			if (!m_isVisible) {
				StopPreviewingBuffs(m_previewBuffUI);
			}
		}
	}
	
	ProgressBar healthProgressBar { get; set; }
	ProgressBar manaProgressBar { get; set; }
	
	public bool mouseOver { 
		get { return m_mouseOver; }
	}

    Animator animator { get; set; }

	bool m_validTarget = false;
	bool m_positiveEffect = false;
    /// <summary>
    /// Update reads these flags to pick the glow colour. The glow appears only while the fighter is
    /// alive.
    /// </summary>
    public void SetPossibleTarget(bool validTarget, bool positiveEffect) {
        m_validTarget = validTarget;
        m_positiveEffect = positiveEffect;
    }

	/// <summary>
	/// The BuffUI slot whose buffs are showing in buffsPopup, or null when no preview is open.
	/// </summary>
	BuffUI m_previewBuffUI = null;
	
	// Use this for initialization
	void Awake() {
		// Makes the root's own Image fully transparent. The visual child stays inactive until
		// SetFighter receives a non-null fighter.
		GetComponent<Image>().color = new Color(0,0,0,0);
		ConnectToVisual();
		mVisual.SetActive(false);
		
		// OnDestroy removes this listener, so the event system stops calling this panel once it is
		// destroyed.
		Singleton<SimpleEventSystem>.Instance.RegisterEventListener("fighterPortraitsChanged", OnFighterPortraitsChanged);
	}
	
	void OnDestroy() {
		Singleton<SimpleEventSystem>.Instance.DeregisterEventListener("fighterPortraitsChanged", OnFighterPortraitsChanged);
	}
	
	void OnFighterPortraitsChanged(GenericContainer data) {
		if (mFighter != null) {
			// Reloads the portrait sprite from the fighter's record. It does nothing while no
			// fighter is bound.
			mVisual.FindChildByName("Portrait", true).GetComponent<Image>().sprite = mFighter.record.portrait;
		}
	}
	
	public void SetFighter(BaseFighter fighter) {
		// Assigning the same fighter again does nothing, so its selection listener is never added
		// twice. The previous fighter's listener is removed before the switch.
		if (fighter != mFighter) {
			if (mFighter != null) {
				mFighter.onSelectionChanged.RemoveListener(OnSelectionChanged);
			}
			mFighter = fighter;
			if (mFighter != null) {
				mVisual.SetActive(true);
				mFighter.onSelectionChanged.AddListener(OnSelectionChanged);
				mVisual.FindChildByName("Portrait", true).GetComponent<Image>().sprite = mFighter.record.portrait;
			} else {
				mVisual.SetActive(false);
			}
		}
	}

	public BaseFighter fighter {
		get {
			return mFighter;
		}
		set {
			SetFighter(value);
		}
	}
	
	void OnSelectionChanged() {
        // Mirrors the fighter's selection into the animator. The "press" trigger fires only when
        // the fighter becomes selected.
        m_selected = mFighter.selected;
        animator.SetBool("selected", m_selected);
        if (m_selected) {
            animator.SetTrigger("press");
        }
	}

	void Update() {
		if (mFighter != null) {
			mDeadIcon.SetActive(!mFighter.IsAlive());
			mDimmer.SetActive(!mFighter.IsAlive());

            // The colour is chosen by effect sign and hover state; hovering counts from either
            // this panel or the fighter itself. For example, a positive effect with the fighter
            // hovered uses goodEffectMouseOverColor.
            if (m_validTarget && mFighter.IsAlive()) {
                mValidTargetGlow.gameObject.SetActive(true);
                Color baseColor;
                if (m_positiveEffect) {
                    if (m_mouseOver || mFighter.mouseOver) {
                        baseColor = mFighterUIPrefab.goodEffectMouseOverColor;
                    } else {
                        baseColor = mFighterUIPrefab.goodEffectColor;
                    }
                } else {
                    if (m_mouseOver || mFighter.mouseOver) {
                        baseColor = mFighterUIPrefab.badEffectMouseOverColor;
                    } else {
                        baseColor = mFighterUIPrefab.badEffectColor;
                    }
                }
                mValidTargetGlow.color = new Color(baseColor.r, baseColor.g, baseColor.b, baseColor.a);
            } else {
                mValidTargetGlow.gameObject.SetActive(false);
            }


			if (mHealthText != null) {
				// Shows current over maximum health, for example "35/50".
				mHealthText.text = string.Format("{0}/{1}", mFighter.stats.health, mFighter.stats.maxHealth);
			}
			healthProgressBar.max = mFighter.stats.maxHealth;
			healthProgressBar.value = mFighter.stats.health;
			
            if (mEnergyText) {
			    // The text shows totalMana against maxBlueMana, while the bar below fills with
			    // blueMana alone.
			    mEnergyText.text = string.Format("{0}/{1}", mFighter.stats.totalMana, mFighter.stats.maxBlueMana);
            }
			manaProgressBar.max = mFighter.stats.maxBlueMana;
			manaProgressBar.value = mFighter.stats.blueMana;

            // The bar is empty when the fighter is dead. While the fighter is recovering, the bar
            // shows the part still left, so recoveryPercent 0.25 gives 0.75. It is full once
            // recovery is complete but the fighter is not yet ready, and empty when ready.
            if (!mFighter.IsAlive()) {
                mRecoveryBar.percent = 0.0f;
            } else if (mFighter.recoveryPercent < 1.0f) {
                mRecoveryBar.percent = 1.0f - mFighter.recoveryPercent;
            } else if (!mFighter.IsReady()) {
                mRecoveryBar.percent = 1.0f;
            } else {
                mRecoveryBar.percent = 0.0f;
            }
		}

		// Runs even without a fighter; in that case every slot's record is cleared.
		UpdateAttachedBuffs();
	}
	
	/// <summary>
	/// buffIndex counts the slots filled so far this pass. Each active buff that has an icon either
	/// adds to the quantity of an earlier slot with the same icon or takes the next free slot. For
	/// example, buffs A(icon x), B(icon y) and C(icon x) give slot 0 = x with quantity 2 and slot 1
	/// = y with quantity 1. Any later slots are cleared.
	/// </summary>
	void UpdateAttachedBuffs() {
		int buffIndex = 0;
		int buffUIIndex = 0;
		BuffUI foundBuffUI = null;

		BuffUI targetPreviewBuffUI = m_previewBuffUI;
		
        if (fighter != null) {
            foreach (CombatBuffInstance buffInstance in fighter.stats.attachedBuffs) {
                if (buffInstance.record.icon != null && buffInstance.active) {
                    foundBuffUI = null;
                    // The search stops at buffIndex, so only slots filled during this pass can
                    // match. Records left over from earlier frames in later slots are ignored.
                    for (buffUIIndex = 0; buffUIIndex < buffIndex && buffUIIndex < buffUIs.Count; buffUIIndex++) {
                        if (buffUIs[buffUIIndex].record.icon == buffInstance.record.icon) {
                            foundBuffUI = buffUIs[buffUIIndex];
                            break;
                        }
                    }
                    if (foundBuffUI == null) {
                        // Once every slot is in use, a buff with a new icon ends the loop. That
                        // buff and all buffs after it go uncounted.
                        if (buffIndex >= buffUIs.Count) {
                            break;
                        }
                        // The search loop ran up to buffIndex, so buffUIIndex now equals
                        // buffIndex, the next free slot.
                        foundBuffUI = buffUIs[buffUIIndex];
                        
                        // If this UI is a target for preview, and the record will be changed, switch to preview new record
                        // This is possible if multiple buffs are a match for the same UI
                        if (foundBuffUI == m_previewBuffUI && foundBuffUI.record != buffInstance.record) {
                            // Don't check for this new record on next pass since this UI will now have a new record
                            m_previewBuffUI = null;
                            // Possible preview UI is this one with the new record
                            targetPreviewBuffUI = foundBuffUI;
                        }
                        foundBuffUI.record = buffInstance.record;
                        foundBuffUI.quantity = 1;
                        buffIndex++;
                    } else {
                        foundBuffUI.quantity++;
                    }
                }
            }
        }
		// Clears every slot not filled this pass. If the previewed slot is among them, the preview
		// target becomes null.
		for (; buffIndex < buffUIs.Count; buffIndex++) {
			if (buffUIs[buffIndex] == m_previewBuffUI) {
				// Stop previewing if the UI that the preview cursor is on has lost its record
				// Otherwise, we'll need 1 mouse unovered event per UI to properly stop previewing
				targetPreviewBuffUI = null;
			}
			buffUIs[buffIndex].record = null;
		}
		
		if (targetPreviewBuffUI != null) {
			PreviewBuffs(targetPreviewBuffUI);
		} else {
		    StopPreviewingBuffs(m_previewBuffUI);
		}
	}

    void OnButtonClicked() {
        if (m_clickEnabled) {
            mFighter.onClick.Invoke();
            animator.SetTrigger("press");
        }
    }
	
	public void SetBuffsFocusable(bool focusable) {
		buffsContainer.focusable = focusable;
	}

    /// <summary>
    /// Collects the attached buffs whose icon matches the slot and merges instances of the same
    /// record into one entry with a count. For example, two instances of record R and one of S, all
    /// with icon x, give [R, S] with quantities [2, 1].
    /// </summary>
    void PreviewBuffs(BuffUI targetUI) {
		// Skipped when this slot is already previewed, so repeated hover or focus events do not
		// rebuild the popup.
		if (fighter != null && buffsPopup != null && m_previewBuffUI != targetUI) {
			List<CombatBuffInstance> previewedBuffs = new List<CombatBuffInstance>();
			List<int> buffQuantities = new List<int>();
			
			foreach (CombatBuffInstance buffInstance in fighter.stats.attachedBuffs) {
				// Find attached buffs that match the icon of this UI
				if (buffInstance.record.icon == targetUI.record.icon) {
					// Check if we have already added a buff with this record (stacked buff) and increase quantity if so
					int previewIndex = previewedBuffs.FindIndex((CombatBuffInstance b) => { return b.record == buffInstance.record; });
					if (previewIndex >= 0) {
						buffQuantities[previewIndex]++;
					} else {
						previewedBuffs.Add(buffInstance);
						buffQuantities.Add(1);
					}
				}
			}
			
			buffsPopup.ShowBuffs(targetUI.gameObject, previewedBuffs, buffQuantities, false);
			m_previewBuffUI = targetUI;
		}
	}
	
	void StopPreviewingBuffs(BuffUI targetUI) {
		if (m_previewBuffUI == null) {
			return;
		}
		// If the preview cursor is no longer on this UI, we want to ignore this event
		// Since we haven't necessarily stopped previewing cursor
		if (buffsPopup != null && m_previewBuffUI == targetUI) {
            buffsPopup.HideBuffs(targetUI.gameObject);
            m_previewBuffUI = null;
		}
	}

	void ConnectToVisual() {
		// All parts are located by child name, searching below the visual or the root.
		mVisual = gameObject.FindChildByName("Dungeon Hero UI", true);
		mFighterUIPrefab = mVisual.GetComponent<FighterUIPrefab>();

        animator = mVisual.GetComponent<Animator>();

        // A pointer press counts as a click. Enter and exit keep m_mouseOver current for the glow
        // colour chosen in Update.
        Clickable clickButton = mVisual.FindChildByName( "Button", true ).GetComponent<Clickable>();
        clickButton.onPointerDown.AddListener( () => { OnButtonClicked(); } );
        clickButton.onPointerEnter.AddListener( () => { m_mouseOver = true; } );
        clickButton.onPointerExit.AddListener( () => { m_mouseOver = false; } );
		
		mRecoveryBar = mVisual.FindChildByName("RecoveryBar", true).GetComponent<ProgressBar>();
		
		healthProgressBar = mVisual.FindChildByName("MeterFill_health", true).GetComponent<ProgressBar>();
		manaProgressBar = mVisual.FindChildByName("MeterFill_mana", true).GetComponent<ProgressBar>();
		
		mDeadIcon = mVisual.FindChildByName("Dead", true);
		Text deadIconText = mDeadIcon.GetComponent<Text>();
		// Labels the dead icon with the localized knockout text or the dead text, depending on the
		// global setting.
		if (Singleton<GlobalVars>.Instance.fighterKnockoutEnabled) {
			deadIconText.text = Singleton<Localization>.Instance.Get("Global/ko");
		} else {
			deadIconText.text = Singleton<Localization>.Instance.Get("Global/dead");
		}
		mSelectGlow = mVisual.FindChildByName("SelectGlow", true);
		mSelectGlow.SetActive(false);
		mDimmer = mVisual.FindChildByName("Dimmer", true);
		mDimmer.SetActive(false);
		mValidTargetGlow = mVisual.FindChildByName("ValidTargetGlow", true).GetComponent<Image>();
		mValidTargetGlow.gameObject.SetActive(false);
		
		GameObject buffs = gameObject.FindChildByName("BuffIcons", true);
		// Both BuffIcons and BuffsPopup are optional lookups. PreviewBuffs and StopPreviewingBuffs
		// do nothing while buffsPopup is null.
		if (buffs != null) {
			buffsContainer = buffs.GetComponent<AirshipUIContainer>();
			buffsContainer.focusable = false;
		}
		
		buffs = gameObject.FindChildByName("BuffsPopup", true);
		if (buffs != null) {
			buffsPopup = buffs.GetComponent<BuffPopup>();
		}
		
		buffUIs = new List<BuffUI>();
		// Every BuffUI below this object becomes a slot, in the order GetComponentsInChildren
		// returns them. That order decides which slot each icon fills in UpdateAttachedBuffs.
		buffUIs.AddRange(gameObject.GetComponentsInChildren<BuffUI>());
		
		foreach (BuffUI ui in buffUIs) {
			// Adds an AirshipButton where one is missing, so every slot can raise focus and hover
			// events.
			AirshipButton button = ui.GetComponent<AirshipButton>();
			if (button == null) {
				button = ui.gameObject.AddComponent<AirshipButton>();
			}
			// Gaining focus opens this slot's preview and losing focus closes it. Empty slots,
			// whose record is null, are ignored.
			button.onFocusUpdate.AddListener(() => {
					// UI was updated, record will only be null if a new battle has begun after fetching attached buffs
					if (ui.record != null) {
						if (button.IsFocused()) {
							PreviewBuffs(ui);
						} else {
							StopPreviewingBuffs(ui);
						}
					}
			});
			button.onHovering.AddListener(() => {
					// UI was updated, record will only be null if a new battle has begun after fetching attached buffs
					if (ui.record != null && isVisible) {
						PreviewBuffs(ui);
					}
				});
			button.onStopHovering.AddListener(() => {
					// UI was updated, record will only be null if a new battle has begun after fetching attached buffs
					if (ui.record != null) {
						StopPreviewingBuffs(ui);
					}
				});
			
			buffsContainer.AddToChildList(button);
		}
		
		// The health and energy texts are optional, and Update checks for each one before writing
		// to it.
		GameObject textObject = mVisual.FindChildByName("HealthText", true);
		if (textObject != null) {
			mHealthText = textObject.GetComponent<Text>();
		}
		textObject = mVisual.FindChildByName("EnergyText", true);
		if (textObject != null) {
			mEnergyText = textObject.GetComponent<Text>();
		}
	}
}
