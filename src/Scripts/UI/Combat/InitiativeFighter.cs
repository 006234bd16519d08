/*
 * Draws one fighter's card in the initiative bar from an InitiativeBar.Slot and redraws it from
 * that slot every frame. Start finds the child objects by name, hides the overlays and dims the
 * portrait. SetFighterSlot stores the slot and mirrors the portrait by faction. UpdateVisual then
 * reads the slot's flags to drive the borders, casting and preview overlays, target marker, action
 * icon and debug texts. Cached fields remember what was last applied, so colors, sprites and texts
 * are only reassigned when the slot's data changes.
 */
using UnityEngine;
using UnityEngine.UI;
using BC;

public class InitiativeFighter : MonoBehaviour
{
	#region Constants.
	private static Color ActiveColor = new Color( 1f, 1f, 1f, 1f );
	private static Color InactiveColor = new Color( 0.4f, 0.4f, 0.4f, 0.8f );
	#endregion

	#region Fields.
	[SerializeField] private Sprite m_attackIcon = null;
	private InitiativeBar.Slot mFighterSlot = null;
	private GameObject mPerforming = null;
	private AbilityInstance m_ability = null;
	private bool m_performing = false;
	private bool m_friendlyTargeted = false;
	#endregion

	#region Properties.
	/// <summary>
	/// Last texts written to stateText and timeText. They start null, so the first redraw without
	/// debug text writes an empty string to both labels once.
	/// </summary>
	private string stateStr { get; set; }
	private string timeStr { get; set; }

	private Image portrait { get; set; }
	private Image portraitBackground { get; set; }
	private Image actionIcon { get; set; }
	private Image actionBG { get; set; }
	private GameObject border { get; set; }
	private GameObject borderBuffed { get; set; }
	private Text titleText { get; set; }
	private Text stateText { get; set; }
	private Text timeText { get; set; }
	private Image targetSelected { get; set; }
	private GameObject delayedCastingBG { get; set; }
	private GameObject delayedCastingFore { get; set; }
	private GameObject previewPerform { get; set; }
	#endregion

	#region Unity Functions.
	void Start()
	{
		portrait 			= gameObject.FindChildByName( "Portrait", true ).GetComponent<Image>();
		portraitBackground 	= gameObject.FindChildByName( "PortraitBackground", true ).GetComponent<Image>();
		border 				= gameObject.FindChildByName( "Border", true );
		borderBuffed		= gameObject.FindChildByName( "BorderBuffed", true );
		titleText			= gameObject.FindChildByName( "TitleText", true ).GetComponent<Text>();
		stateText			= gameObject.FindChildByName( "StateText", true ).GetComponent<Text>();
		timeText			= gameObject.FindChildByName( "TimeText", true ).GetComponent<Text>();

		titleText.text		= string.Empty;

		delayedCastingBG	= gameObject.FindChildByName( "DelayedCastingBG", true );
		delayedCastingBG.SetActive( false );
		delayedCastingFore	= gameObject.FindChildByName( "DelayedCastingFore", true );
		delayedCastingFore.SetActive( false );

		previewPerform		= gameObject.FindChildByName( "PreviewPerform", true );
		previewPerform.SetActive( false );

		targetSelected		= gameObject.FindChildByName( "TargetSelected", true ).GetComponent<Image>();
		targetSelected.gameObject.SetActive( false );

		mPerforming			= gameObject.FindChildByName( "Performing", true );
		mPerforming.SetActive( false );

		actionIcon			= gameObject.FindChildByName( "ActionIcon", true ).GetComponent<Image>();
		actionBG			= gameObject.FindChildByName( "ActionBG", true ).GetComponent<Image>();

		// Matches m_performing starting false, which keeps the toggle in UpdateVisual in step with
		// the shown color.
		portrait.color = InactiveColor;

		UpdateVisual();
	}

	void Update()
	{
		UpdateVisual();
	}
	#endregion

	#region Methods.
	public void SetFighterSlot( InitiativeBar.Slot slot )
	{
		mFighterSlot = slot;

		// When this runs before Start, portrait is still null and the mirroring is skipped. The
		// slot is stored regardless.
		if ( portrait == null || portrait.rectTransform == null )
			return;

		Vector3 scale = portrait.rectTransform.localScale;
		// Right-faction portraits are flipped by a negative x scale. Others get +1, which undoes
		// an earlier flip when the card is reused.
		if ( mFighterSlot.combatFighter.team.faction == Team.Faction.RIGHT )
		{
			scale.x = -1.0f;
		}
		else
		{
			scale.x = 1.0f;
		}
		portrait.rectTransform.localScale = scale;
	}

	private void UpdateVisual()
	{
		if ( mFighterSlot == null || mFighterSlot.combatFighter == null )
		{
			portrait.gameObject.SetActive( false );
			portraitBackground.gameObject.SetActive( false );

			// Comparing with the cached string avoids rewriting the label every frame while the
			// card stays empty.
			if ( timeStr != string.Empty )
			{
				timeStr = string.Empty;
				timeText.text = timeStr;
			}

			if ( stateStr != string.Empty )
			{
				stateStr = string.Empty;
				stateText.text = stateStr;
			}

			delayedCastingBG.SetActive( false );

			delayedCastingFore.SetActive( false );

			previewPerform.SetActive( false );

			border.SetActive( false );
			borderBuffed.SetActive( false );
		}
		else
		{
			// Buffed slots show borderBuffed instead of border, and action slots show neither. For
			// example, isInBuffedSlot true with isAction false shows only borderBuffed.
			border.SetActive( !mFighterSlot.isInBuffedSlot && !mFighterSlot.isAction );
			borderBuffed.SetActive( mFighterSlot.isInBuffedSlot && !mFighterSlot.isAction );

			portraitBackground.gameObject.SetActive( true );
			portrait.gameObject.SetActive( true );

			// The sprite is reassigned only when it differs, so the per-frame redraw does not keep
			// setting it.
			if ( portrait.sprite != (Sprite)mFighterSlot.combatFighter.record.portrait )
				portrait.sprite = mFighterSlot.combatFighter.record.portrait;

			// The portrait is full color unless this is slot 0 during an ability preview that is
			// not a preview-perform. For example, slotNumber 0, isPreviewingAbility true and
			// isPreviewPerform false evaluates to false, and the portrait turns InactiveColor.
			// Flipping the cache is enough because the branch only runs when the cache differs
			// from the computed value.
			if ( m_performing != ( mFighterSlot.slotNumber != 0 || !mFighterSlot.isPreviewingAbility || mFighterSlot.isPreviewPerform ) )
			{
				m_performing = !m_performing;
				portrait.color = m_performing ? ActiveColor : InactiveColor;
			}

			previewPerform.SetActive( mFighterSlot.isPreviewPerform );

			delayedCastingBG.SetActive( mFighterSlot.isAction );

			delayedCastingFore.SetActive( mFighterSlot.isAction );

			targetSelected.gameObject.SetActive( mFighterSlot.isTargeted );
			if ( mFighterSlot.isTargeted )
			{
				// The marker is recolored only when friendliness differs from the cached flag: the
				// ally color for friendly targets, the enemy color otherwise.
				if ( m_friendlyTargeted != mFighterSlot.isFriendlyTargeted )
				{
					m_friendlyTargeted = !m_friendlyTargeted;
					targetSelected.color = m_friendlyTargeted ? BehaviourSingleton<ColorManager>.Instance.GetColor( "combatally" ) : BehaviourSingleton<ColorManager>.Instance.GetColor( "combatenemy" );
				}
			}

			// Hero actions show the ability's frame sprite and color. Non-hero actions always show
			// m_attackIcon with the "abilityattack" color.
			if ( mFighterSlot.isAction )
			{
				if ( mFighterSlot.combatFighter.record.IsHero() )
				{
					// Redraws only when the slot's ability changes. A null ability falls back to
					// m_attackIcon and the "abilityattack" color.
					if ( mFighterSlot.ability != m_ability )
					{
						m_ability = mFighterSlot.ability;
						if ( m_ability != null )
						{
							actionIcon.sprite = m_ability.record.frameSprite;
						}
						else
						{
							actionIcon.sprite = m_attackIcon;
						}
						// Hides the icon object when there is no sprite, for example when
						// m_attackIcon is unset.
						actionIcon.gameObject.SetActive( actionIcon.sprite != null );

						actionBG.color = m_ability != null ? m_ability.record.GetAbilityColor() : BehaviourSingleton<ColorManager>.Instance.GetColor( "abilityattack" );
					}
				}
				else
				{
					if ( mFighterSlot.ability != m_ability )
					{
						m_ability = mFighterSlot.ability;
						if ( actionIcon.sprite != m_attackIcon )
						{
							actionIcon.sprite = m_attackIcon;
						}
						actionIcon.gameObject.SetActive( actionIcon.sprite != null );
						actionBG.color = BehaviourSingleton<ColorManager>.Instance.GetColor( "abilityattack" );
					}
				}
			}
			else
			{
				// Clearing the cache forces a redraw the next time this card shows an action with
				// a non-null ability. A null ability still matches, so the previous icon is kept.
				m_ability = null;
			}

			// With the global combatDebugUI flag on, the texts are rebuilt every frame. The first
			// shows time to two decimals followed by the index, so time 1.5 and index 3 gives
			// "1.50 3". The second shows the fighter's state name.
			if ( Singleton<GlobalVars>.Instance.combatDebugUI )
			{
				timeStr = string.Format( "{0:0.00} {1}", mFighterSlot.time, mFighterSlot.index );
				timeText.text = timeStr;

				stateStr = mFighterSlot.combatFighter.state.ToString();
				stateText.text = stateStr;
			}
			else
			{
				if ( timeStr != string.Empty )
				{
					timeStr = string.Empty;
					timeText.text = timeStr;
				}
				if ( stateStr != string.Empty )
				{
					stateStr = string.Empty;
					stateText.text = stateStr;
				}
			}
		}
	}
	#endregion
}
