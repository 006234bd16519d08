/*
 * Drives a story dialogue popup: a portrait and a speech bubble whose art, font, nameplate, size
 * and animator state follow each spoken line. Callers use SayLine for each line and Close,
 * CloseDialogue or GoInactive to end; these calls change flags and text. LateUpdate then pushes
 * those flags into the animators each frame, shows or hides the continue arrow, and sizes the
 * bubble for the current text type. A text type change hides the dialogue text until the resize
 * window has passed, and LateUpdate then shows it again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using TMPro;

/// <summary>
/// Also runs in the editor, so LateUpdate can drive the animators and box size there as well.
/// </summary>
[ExecuteInEditMode]
public class StoryPopup : MonoBehaviour
{
	/// <summary>
	/// Seconds of unscaled time after a text type change during which LateUpdate interpolates the
	/// box size and keeps the dialogue text hidden.
	/// </summary>
	private const float ChangeSizeLerpTime = 0.08f;

	#region Lifecycle
	[Header("Setup")]
	[SerializeField]
	private Sprite m_normalBubbleArt;
	[SerializeField]
	private Sprite m_yellBubbleArt;
	[SerializeField]
	private Sprite m_calibrettoBubbleArt;
	[SerializeField]
	private Sprite m_compressedBubbleArt;
	[SerializeField]
	private Sprite m_compressedYellBubbleArt;
	[SerializeField]
	private Sprite m_compressedCalibrettoBubbleArt;
	[SerializeField]
	private Color m_normalTextColor;
	[SerializeField]
	private Color m_calibrettoTextColor;
	[SerializeField]
	private TMP_FontAsset m_normalTextFont;
	[SerializeField]
	private TMP_FontAsset m_yellingTextFont;
	[SerializeField]
	private TMP_FontAsset m_calibrettoTextFont;

	[Header("Properties")]
	[SerializeField]
	private GameObject m_dialogueBoxObj;
	[SerializeField]
	private GameObject m_compressedDialogueBoxObj;
	[SerializeField]
	private Image m_bubbleImage;
	[SerializeField]
	private Image m_compressedBubbleImage;
	[SerializeField]
	private TextMeshProUGUI m_dialogueText;
	[SerializeField]
	private TextMeshProUGUI m_compressedDialogueText;

	public Canvas bubbleCanvas { get; private set; }
		
	private StoryActorRecord m_actorRecord;
	private StoryActorRecord.Actor m_lastLineSaidWithActor;
	private StoryPopupManager.TextType m_textType;
	private float m_lastTextTypeChangeTime;
	private bool m_dialogueTextEnabled;
	private bool m_dialogueBoxEnabled;
	private bool m_continueArrowEnabled;
	[SerializeField]
	private float m_fullSizeWidth = 1000;
	[SerializeField]
	private float m_fullSizeHeight = 200;
	[SerializeField]
	private float m_compressedSizeWidth = 600;
	[SerializeField]
	private float m_compressedSizeHeight = 300;

	private RectTransform dialogueBoxRectTransform { get; set; }

	private Animator portraitAnimator { get; set; }
	private Animator dialogueBoxAnimator { get; set; }
	private Animator compressedDialogueBoxAnimator { get; set; }
	private Animator continueArrowAnimator { get; set; }
	private UnityEngine.UI.Image characterImage { get; set; }
	private TextMeshProUGUI nameplateText { get; set; }
	private TextMeshProUGUI compressedNameplateText { get; set; }

	/// <summary>
	/// Reading gives None when no record is loaded. Setting looks up a record only when the actor
	/// differs, and swaps the portrait sprite only if a record was found. An actor with no record
	/// leaves m_actorRecord null, so the next read reports None.
	/// </summary>
	private StoryActorRecord.Actor actor
	{
		get
		{
			if(m_actorRecord != null)
				return m_actorRecord.actorEnum;

			return StoryActorRecord.Actor.None;
		}
		set
		{
			if ( m_actorRecord == null || m_actorRecord.actorEnum != value )
			{
				m_actorRecord = StoryActorRecord.FindByProperty( "actorEnum", value );

				if ( m_actorRecord != null )
				{
#pragma warning disable CS0618 // Type or member is obsolete
                    characterImage.sprite = m_actorRecord.portrait;
#pragma warning restore CS0618 // Type or member is obsolete
                }
            }
		}
	}

	/// <summary>
	/// Write-only, and it needs m_textType set first. NoText only turns the dialogue off and leaves
	/// the old text in place. Otherwise the trimmed line is used as a localization key. If that
	/// gives blank text, the untrimmed line is shown, with a red warning added unless warnings are
	/// hidden.
	/// </summary>
	private string text
	{
		set
		{
			if ( m_textType == StoryPopupManager.TextType.NoText )
			{
				dialogueOn = false;
			}
			else
			{
				string text = value.Trim();
				string l = Singleton<BC.Localization>.Instance.Get( text );
				if ( l.Blank() )
				{
					l = Singleton<BC.GlobalVars>.Instance.hideLocWarnings ? value : value + "\n<color=red>=== LOCALIZE THIS ===</color>";
				}

				// A null char array makes TrimEnd strip trailing whitespace.
				l = l.TrimEnd( (char[])null );
				m_dialogueText.text = l;
			}
		}
	}

	private bool active { get; set; }
	private bool portraitOn { get; set; }
	private bool dialogueOn { get; set; }

	public void CloseDialogue()
	{
		this.dialogueOn = false;
	}
		
	/// <summary>
	/// Picks the sprite, color, font and font style from the style and from whether the text is
	/// compressed. Any unlisted style is treated as Normal. Only Calibretto uses its own color and
	/// the normal font style.
	/// </summary>
	private void SetBubbleArt( StoryPopupManager.TextType textType, StoryPopupManager.Style style )
	{
		switch ( style )
		{
			case StoryPopupManager.Style.Normal:
			default:
				if ( textType == StoryPopupManager.TextType.Compressed )
				{
					this.m_bubbleImage.sprite = this.m_compressedBubbleArt;
					this.m_dialogueText.color = this.m_normalTextColor;
					this.m_dialogueText.font = this.m_normalTextFont;
					this.m_dialogueText.fontStyle = FontStyles.SmallCaps;
				}
				else
				{
					this.m_bubbleImage.sprite = this.m_normalBubbleArt;
					this.m_dialogueText.color = this.m_normalTextColor;
					this.m_dialogueText.font = this.m_normalTextFont;
					this.m_dialogueText.fontStyle = FontStyles.SmallCaps;
				}
				break;
			case StoryPopupManager.Style.Yelling:
				if ( textType == StoryPopupManager.TextType.Compressed )
				{
					this.m_bubbleImage.sprite = this.m_compressedYellBubbleArt;
					this.m_dialogueText.color = this.m_normalTextColor;
					this.m_dialogueText.font = this.m_yellingTextFont;
					this.m_dialogueText.fontStyle = FontStyles.SmallCaps;
				}
				else
				{
					this.m_bubbleImage.sprite = this.m_yellBubbleArt;
					this.m_dialogueText.color = this.m_normalTextColor;
					this.m_dialogueText.font = this.m_yellingTextFont;
					this.m_dialogueText.fontStyle = FontStyles.SmallCaps;
				}
				break;
			case StoryPopupManager.Style.Calibretto:
				if ( textType == StoryPopupManager.TextType.Compressed )
				{
					this.m_bubbleImage.sprite = this.m_compressedCalibrettoBubbleArt;
					this.m_dialogueText.color = this.m_calibrettoTextColor;
					this.m_dialogueText.font = this.m_calibrettoTextFont;
					this.m_dialogueText.fontStyle = FontStyles.Normal;
				}
				else
				{
					this.m_bubbleImage.sprite = this.m_calibrettoBubbleArt;
					this.m_dialogueText.color = this.m_calibrettoTextColor;
					this.m_dialogueText.font = this.m_calibrettoTextFont;
					this.m_dialogueText.fontStyle = FontStyles.Normal;
				}
				break;
		}
	}

	/// <summary>
	/// Shows one line, and the order of steps matters. m_textType is set before text so the setter
	/// sees the new type. this.actor is updated only at the end, so the NewCharacter flags and the
	/// change sound compare against the previous speaker.
	/// </summary>
	public void SayLine( StoryActorRecord.Actor actor, string line, StoryPopupManager.TextType textType, StoryPopupManager.Style style, bool playSoundEffects, bool playLineAudio )
	{
		// A text type change stamps the time for LateUpdate's resize and hides the arrow and text
		// until the resize is done.
		if ( this.m_textType != textType )
		{
			this.m_textType = textType;
			this.m_lastTextTypeChangeTime = Time.unscaledTime;

			if ( this.m_continueArrowEnabled )
			{
				this.m_continueArrowEnabled = false;
				this.continueArrowAnimator.SetBool( "Show", this.m_continueArrowEnabled );
			}

			if ( this.m_dialogueTextEnabled )
			{
				this.m_dialogueTextEnabled = false;
				this.m_dialogueText.gameObject.SetActive( false );
			}
		}

		this.text = line;

		// override Style if CALIBRETO
		if( actor == StoryActorRecord.Actor.Calibretto && style == StoryPopupManager.Style.Normal )
			style = StoryPopupManager.Style.Calibretto;

		this.SetBubbleArt( textType, style );

		this.portraitAnimator.SetBool( "NewCharacter", actor != this.actor );
		this.dialogueBoxAnimator.SetBool( "NewCharacter", actor != this.actor );

		this.nameplateText.text = Singleton<BC.Localization>.Instance.Get( string.Format( "StoryActorRecord/{0}/name", actor.ToString().ToLower() ) );

		if ( this.m_continueArrowEnabled )
		{
			this.m_continueArrowEnabled = false;
			this.continueArrowAnimator.SetBool( "Show", m_continueArrowEnabled );
		}

		// An open, active popup advances: the portrait always gets NextLine, and the bubble only
		// if it was already showing text. A closed or inactive popup is opened instead, and it
		// plays the character change sound whenever sounds are on.
		if ( this.active && this.portraitOn )
		{
			if ( playSoundEffects )
			{
				if ( actor != this.actor )
					AkSoundEngine.PostEvent( "conversation_character_change", this.gameObject );
				else
					AkSoundEngine.PostEvent( "conversation_text_advance", this.gameObject );
			}

			this.portraitAnimator.SetTrigger( "NextLine" );

			if ( this.dialogueOn && textType != StoryPopupManager.TextType.NoText )
			{
				this.dialogueBoxAnimator.SetTrigger( "NextLine" );
			}

			this.dialogueOn = true;
		}
		else
		{
			if ( playSoundEffects )
			{
				AkSoundEngine.PostEvent( "conversation_character_change", this.gameObject );
			}

			this.active = true;
			this.portraitOn = true;
			this.dialogueOn = true;
		}

		if ( playLineAudio )
		{
			// The audio event name is the line key with '/' and '-' turned into '_', then an '_'
			// and the audio language. For example, "Act/Intro-1" becomes "Act_Intro_1_" followed
			// by the language.
			AkSoundEngine.PostEvent( line.Replace( '/', '_' ).Replace( '-', '_' ) + "_" + Singleton<BC.Localization>.Instance.GetAudioLanguage().ToString(), this.gameObject );
		}

		this.actor = actor;
	}

	/// <summary>
	/// Clears only active. The portrait and dialogue flags stay set, and the next SayLine takes the
	/// opening branch.
	/// </summary>
	public void GoInactive()
	{
		if ( this.active )
		{
			this.active = false;
		}
	}

	public void Close()
	{
		this.portraitOn = false;
		this.active = false;
		this.portraitAnimator.ResetTrigger( "NextLine" );

		// portraitOn was just set false, so this turns the dialogue off too.
		this.dialogueOn = this.portraitOn;

		this.dialogueBoxAnimator.ResetTrigger( "NextLine" );
	}

	/// <summary>
	/// Looks up children by fixed names. The object needs Story_Portrait_L01 with a CharacterImage
	/// child, a ContinueIcon, and a NameplateText under the dialogue box object.
	/// </summary>
	private void Awake()
	{
		var portrait = this.gameObject.FindChildByName( "Story_Portrait_L01", true );

		this.portraitAnimator = portrait.GetComponent<Animator>();
		this.dialogueBoxAnimator = m_dialogueBoxObj.GetComponent<Animator>();
		this.bubbleCanvas = m_dialogueBoxObj.GetComponent<Canvas>();
		this.characterImage = portrait.FindChildByName( "CharacterImage" , true ).GetComponent<Image>();
		this.nameplateText = this.m_dialogueBoxObj.FindChildByName( "NameplateText", true ).GetComponent<TextMeshProUGUI>();
		this.dialogueBoxRectTransform = m_dialogueBoxObj.GetComponent<RectTransform>();

		this.continueArrowAnimator = this.gameObject.FindChildByName( "ContinueIcon", true ).GetComponent<Animator>();
		this.continueArrowAnimator.SetBool( "Show", false );
		this.m_continueArrowEnabled = false;
	}

	private void LateUpdate()
	{
		this.portraitAnimator.SetBool( "Active", this.active );
		this.dialogueBoxAnimator.SetBool( "Active", this.active );

		this.portraitAnimator.SetBool( "On", this.portraitOn );
		// The bubble animator is On only when the dialogue is on and the text type carries text.
		this.dialogueBoxAnimator.SetBool( "On", this.dialogueOn && this.m_textType != StoryPopupManager.TextType.NoText );

		// The arrow shows while text is up and the manager is not readyToProceed. The animator is
		// touched only when this value changes.
		var shouldShowArrow = this.dialogueOn && this.m_textType != StoryPopupManager.TextType.NoText && !StoryPopupManager.Instance.readyToProceed;

		if ( shouldShowArrow != this.m_continueArrowEnabled )
		{
			this.m_continueArrowEnabled = shouldShowArrow;
			this.continueArrowAnimator.SetBool( "Show", this.m_continueArrowEnabled );
		}
			
		float width = 0;
		float height = 0;

		// NoText keeps both values at zero, so the box is sized to 0 by 0.
		switch ( this.m_textType )
		{
			case StoryPopupManager.TextType.Normal:
				width = this.m_fullSizeWidth;
				height = this.m_fullSizeHeight;
				break;
			case StoryPopupManager.TextType.Compressed:
				width = this.m_compressedSizeWidth;
				height = this.m_compressedSizeHeight;
				break;
			default: break;
		}

		// Inside the window, t is the elapsed time divided by 0.08. For example, 0.04 seconds in
		// gives t = 0.5, the midpoint between the target size and the box's current size. After
		// the window the box is set to the target size and the text is shown again.
		if ( !Slomo.HasTimePassedUnscaled( m_lastTextTypeChangeTime, ChangeSizeLerpTime ) )
		{
			float x = Mathf.Lerp( width, this.dialogueBoxRectTransform.sizeDelta.x, (Time.unscaledTime - m_lastTextTypeChangeTime) / ChangeSizeLerpTime );
			float y = Mathf.Lerp( height, this.dialogueBoxRectTransform.sizeDelta.y, (Time.unscaledTime - m_lastTextTypeChangeTime) / ChangeSizeLerpTime );
			this.dialogueBoxRectTransform.sizeDelta = new Vector2( x, y );
		}
		else
		{
			dialogueBoxRectTransform.sizeDelta = new Vector2( width, height );

			if ( !m_dialogueTextEnabled )
			{
				m_dialogueTextEnabled = true;
				m_dialogueText.gameObject.SetActive( true );
			}

		}
	}
	#endregion
}
