/*
 * Party member slot on the world map: a transparent hit area over a child visual that shows the
 * fighter's portrait, health, mana, dead state, target glow and buff icons. Awake caches the
 * visual's parts and wires its button's pointer events, then hides the visual until SetFighter
 * receives a non-null fighter. Update refreshes everything from the fighter each frame, and
 * pointer-down raises onClicked when clicking is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace BC
{
/// <summary>
/// World map UI element for the current party members.
/// </summary>
public class WorldMapHeroUI : UIBehaviour
{
	// Actual fighter stats object
	private FighterStats mFighter;
	/// <summary>
	/// Child named Dungeon Hero UI; shown only while a fighter is assigned.
	/// </summary>
	private GameObject mVisual;
	private FighterUIPrefab mFighterUIPrefab;

	private ProgressBar mRecoveryBar;
	private GameObject mDeadIcon;
	private GameObject mSelectGlow;
	private GameObject mDimmer;
	private Image mValidTargetGlow;
	private Text mHealthText;
	private Text mEnergyText;
	private ProgressBar m_healthProgressBar;
	private ProgressBar m_manaProgressBar;

	/// <summary>
	/// Slots are filled in order by UpdateAttachedBuffs; their count caps how many distinct buff
	/// icons can show.
	/// </summary>
	private List<BuffUI> m_buffUIs;
	private Animator mAnimator;

	private bool mSelected;
	private bool mMouseOver;
	private bool mValidTarget;
	private bool mPositiveEffect;
	
	[HideInInspector]
	public UnityEvent onClicked = new UnityEvent();
	
	private bool mClickEnabled = true;
	
	
	public bool clickEnabled
	{
		get
		{
			return mClickEnabled;
		}
		
		set
		{
			mClickEnabled = value;
		}
	}
	
	public bool mouseOver
	{
		get { return mMouseOver; }
	}
	
	/// <summary>
	/// Read each frame by Update; the glow appears only for a living fighter.
	/// </summary>
	public void SetPossibleTarget(bool validTarget, bool positiveEffect)
	{
		mValidTarget = validTarget;
		mPositiveEffect = positiveEffect;
	}
	
	void Awake()
	{
		GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		
		// Must run before the visual is hidden: GetComponentsInChildren without the
		// include-inactive flag skips inactive objects, so buff slots under the visual would be
		// missed.
		ConnectToVisual();
		
		mVisual.SetActive(false);
	}

	public void SetFighter(FighterStats fighter)
	{
		// Reassigning the same fighter does nothing, so the portrait is only looked up on a
		// change.
		if (fighter != mFighter)
		{
			mFighter = fighter;

			if (mFighter != null)
			{
				mVisual.SetActive(true);
				
				mVisual.FindChildByName("Portrait", true).GetComponent<Image>().sprite = mFighter.record.portrait;
			}
			else
			{
				mVisual.SetActive(false);
			}
		}
	}
	
	public FighterStats fighter
	{
		get { return mFighter; }
	}
	
	public bool selected
	{
		get
		{
			return mSelected;
		}
		
		set
		{
			mSelected = value;
			
			mAnimator.SetBool("selected", mSelected);
			
			// The press animation fires on selecting, not on deselecting.
			if (mSelected)
			{
				mAnimator.SetTrigger("press");
			}
		}
	}
	
	void Update()
	{
		if (mFighter != null)
		{
			// Check current health
			mDeadIcon.SetActive(!mFighter.IsAlive());
			mDimmer.SetActive(!mFighter.IsAlive());
			
			if (mValidTarget && mFighter.IsAlive())
			{
				mValidTargetGlow.gameObject.SetActive(true);
			}
			else
			{
				mValidTargetGlow.gameObject.SetActive(false);
			}
			
			// Check Health
			// Update text
			if (mHealthText != null)
				mHealthText.text = string.Format( "{0}/{1}", mFighter.health, mFighter.maxHealth );
			// Update bar
			m_healthProgressBar.max = mFighter.maxHealth;
			m_healthProgressBar.value = mFighter.health;

			// Check Energy
			// Update text
			if( mEnergyText )
				mEnergyText.text = string.Format( "{0}/{1}", mFighter.totalMana, mFighter.maxBlueMana );
			// Update bar
			m_manaProgressBar.max = mFighter.maxBlueMana;
			m_manaProgressBar.value = mFighter.blueMana;
		}
		
		// Runs without a fighter too, which clears every buff slot.
		UpdateAttachedBuffs();
	}

	private void UpdateAttachedBuffs()
	{
		// Add new buffs
		int buffCounter = 0;
		int i = 0;
		
		BuffUI buffUI = null;
		
		if( fighter != null )
		{
			foreach (CombatBuffInstance buff in fighter.attachedBuffs)
			{
				if (buff.record.icon != null && buff.active)
				{
					buffUI = null;
					
					// Only slots already filled this pass are searched, so records left from an
					// earlier frame in later slots are never matched.
					for (i = 0; (i < buffCounter) && (i < m_buffUIs.Count); i++)
					{
						if (m_buffUIs[i].record.icon == buff.record.icon)
						{
							buffUI = m_buffUIs[i];
							break;
						}
					}
					
					if (buffUI == null)
					{
						// Add another UI element
						if (buffCounter >= m_buffUIs.Count)
						{
							// Out of slots: the break leaves the buff loop, so this buff and any
							// later ones go uncounted.
							break;
						}
						
						// Example: buffs with icons A, B, A and two slots give slot 0 A with
						// quantity 2 and slot 1 B with quantity 1.
						buffUI = m_buffUIs[buffCounter];				
						buffUI.record = buff.record;
						buffUI.quantity = 1;
						++buffCounter;
					}
					else
					{
						// Increase the stack
						++buffUI.quantity;
					}
				}
			}
		}

		// Clear any remaining buffs
		for (; buffCounter < m_buffUIs.Count; ++buffCounter)
		{
			m_buffUIs[buffCounter].record = null;
		}
	}
	
	private void OnButtonClicked()
	{
		if (mClickEnabled)
		{
			mAnimator.SetTrigger("press");
			
			onClicked.Invoke();
		}
	}
	
	private void ConnectToVisual()
	{
		mVisual = gameObject.FindChildByName("Dungeon Hero UI", true);

		mFighterUIPrefab = mVisual.GetComponent<FighterUIPrefab>();
		mAnimator = mVisual.GetComponent<Animator>();
		Clickable clickable = mVisual.FindChildByName("Button", true).GetComponent<Clickable>();
		// Bound to pointer down rather than to a full click.
		clickable.onPointerDown.AddListener(() => { OnButtonClicked(); } );
		clickable.onPointerEnter.AddListener(() => { mMouseOver = true; } );
		clickable.onPointerExit.AddListener(() => { mMouseOver = false; } );
		
		mRecoveryBar = mVisual.FindChildByName("RecoveryBar", true).GetComponent<ProgressBar>();
		m_healthProgressBar = mVisual.FindChildByName("MeterFill_health", true).GetComponent<ProgressBar>();
		m_manaProgressBar = mVisual.FindChildByName("MeterFill_mana", true).GetComponent<ProgressBar>();

		mDeadIcon = mVisual.FindChildByName("Dead", true);

		Text deadText = mDeadIcon.GetComponent<Text>();
		// The label's localized key depends on whether fighter knockout is enabled.
		if (Singleton<GlobalVars>.Instance.fighterKnockoutEnabled)
		{
			deadText.text = Singleton<Localization>.Instance.Get("Global/ko");
		}
		else
		{
			deadText.text = Singleton<Localization>.Instance.Get("Global/dead");
		}

		mSelectGlow = mVisual.FindChildByName("SelectGlow", true);
		mSelectGlow.SetActive(false);
		
		mDimmer = mVisual.FindChildByName("Dimmer", true);
		mDimmer.SetActive(false);
		
		mValidTargetGlow = mVisual.FindChildByName("ValidTargetGlow", true).GetComponent<Image>();
		mValidTargetGlow.gameObject.SetActive(false);
		
		// Buff Icons
		m_buffUIs = new List<BuffUI>();
		// Get buff UI's
		m_buffUIs.AddRange(gameObject.GetComponentsInChildren<BuffUI>());

		// Health and energy text are optional children, unlike the progress bars, which Update
		// uses without a null check.
		var healthTextObj = mVisual.FindChildByName( "HealthText", true );
		if (healthTextObj != null)
		{
			mHealthText = healthTextObj.GetComponent<Text>();
		}
		
		var energyTextObj = mVisual.FindChildByName( "EnergyText", true );
		if (energyTextObj != null)
		{
			mEnergyText = energyTextObj.GetComponent<Text>();
		}
	}
}
}
