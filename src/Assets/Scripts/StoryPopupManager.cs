/*
 * Runs a two-sided story dialogue popup. PlayLine records a line, sets the state, pauses through
 * Slomo outside the world map and queues the line. Update then hands the line to the left or right
 * StoryPopup once no screen fade or loading screen is showing. While a normal line is up, Update
 * reads the player's buttons and calls Proceed, which switches to the Proceed state that callers
 * poll through readyToProceed. Close resets the audio, animator, pause, NPC room and popups. Two
 * one-frame flags, reset at the end of each Update, let other code block input or new lines
 * briefly.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using BC;


public class StoryPopupManager : BehaviourSingleton<StoryPopupManager>
{
	/// <summary>
	/// PlayLine and Close both check this and the game mode, so each pause has a matching unpause.
	/// </summary>
	private static bool PAUSE_WHILE_SHOWING = true;

	/// <summary>
	/// Update reads advance input only in LineShowing, and Proceed only acts from LineShowing.
	/// </summary>
	private enum State
	{
		Closed,
		LineShowing,
		LineShowingChoices,
		LineShowingNPCMenu,
		Proceed,
	}

	public enum Mode
	{
		Normal,
		ShowChoices,
		ShowNPCMenu,
	}

	public enum Style
	{
		Normal,
		Yelling,
		Calibretto,
	}

	public enum TextType
	{
		Normal,
		Compressed,
		NoText,
	}

	public enum Choice
	{
		None,
		Yes,
		No,
	}

	public enum CharacterPosition
	{
		None,
		Left,
		Right,
		Both,
	}

	private State state { get; set; }

	/// <summary>
	/// Set by PlayLine and cleared once PlayQueuedLine has shown the line; while it is set, Update
	/// skips input handling.
	/// </summary>
	private bool m_queuedLine;

	private StoryActorRecord.Actor m_actor;
	private CharacterPosition m_position;
	private string m_lineText;
	private Mode m_mode;
	private TextType m_textType;
	private Style m_style;
	private bool m_playDialogueAudio;
	private bool m_skipDialogueAudioOnClose;
	private bool m_showCinema;
	private bool m_playingAudio;

	/// <summary>
	/// Both flags last until the end of the next Update, which clears them.
	/// </summary>
	private bool m_suppressNewLinesForFrame;
	private bool m_suppressInputForFrame;

	private Animator animator { get; set; }
	private StoryPopup leftStoryPopup { get; set; }
	private StoryPopup rightStoryPopup { get; set; }

	private GameObject choiceButtons { get; set; }
	private AirshipButton yesButton { get; set; }
	private AirshipButton noButton { get; set; }

	public NPCMenu npcMenu { get; private set; }

	private GameObject npcRoomGO { get; set; }
	private Image npcRoomBG { get; set; }
	/// <summary>
	/// True when a line arrives while closed; it makes PlayQueuedLine post conversation_begin and
	/// start fresh bubbles instead of stacking them.
	/// </summary>
	private bool m_conversationJustStarted;
	/// <summary>
	/// The requested room actor and the applied one; UpdateNPCRoom copies the first into the second
	/// when they differ.
	/// </summary>
	private StoryActorRecord.Actor m_showNPCRoom;
	private StoryActorRecord.Actor m_shownNPCRoom;

	public Choice choice { get; private set; }
	
	private Player playerInput { get; set; }
	/// <summary>
	/// Counted down in unscaled time, so Time.timeScale doesn't slow it.
	/// </summary>
	private float noInputTimeSeconds { get; set; }

	public bool opened
	{
		get { return state != State.Closed; }
	}

	public bool readyToProceed
	{
		get { return state == State.Proceed; }
	}


	#region MonoBehaviour Implementation

	/// <summary>
	/// Both popups are forced active; the choice buttons start hidden; the Yes and No listeners
	/// added here are removed in OnDestroy.
	/// </summary>
	private void Awake()
	{
		RegisterSingletonInstance(this);

		animator = GetComponent<Animator>();
		playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
		leftStoryPopup = gameObject.FindChildByName("LeftStoryPopup").GetComponent<StoryPopup>();
		leftStoryPopup.gameObject.SetActive(true);
		rightStoryPopup = gameObject.FindChildByName("RightStoryPopup").GetComponent<StoryPopup>();
		rightStoryPopup.gameObject.SetActive(true);

		choiceButtons = gameObject.FindChildByName("ChoiceButtons");
		choiceButtons.SetActive(false);

		npcRoomGO = gameObject.FindChildByName("NPCRoom");
		npcRoomBG = gameObject.FindChildByName("Room_Art").GetComponent<Image>();

		yesButton = gameObject.FindChildByName("YesButton").GetComponent<AirshipButton>();
		yesButton.onSelected.AddListener(OnYesClicked);
		noButton = gameObject.FindChildByName("NoButton").GetComponent<AirshipButton>();
		noButton.onSelected.AddListener(OnNoClicked);

		state = State.Closed;
	}

	private void Start()
	{
	}

	private void OnDisable()
	{
		// Close lifts the pause and stops audio, so disabling the manager doesn't leave the game
		// paused.
		Close();
	}
	
	private void OnDestroy()
	{
		yesButton.onSelected.RemoveListener(OnYesClicked);
		noButton.onSelected.RemoveListener(OnNoClicked);

		DeregisterSingletonInstance(this);
	}

	private void Update()
	{
		UpdateSuppressInput();

		if (noInputTimeSeconds > 0f)
		{
			noInputTimeSeconds -= Time.unscaledDeltaTime;
		}

		if (m_queuedLine)
		{
			// The line waits until the fade alpha is exactly 0 and no loading screen shows; if
			// neither singleton exists, it plays at once.
			if (!ScreenFade.Exists || ScreenFade.Instance.alpha == 0f)
			{
				if (!LoadingScreen.Exists || !LoadingScreen.Instance.IsShown())
				{
					PlayQueuedLine();
					m_queuedLine = false;
				}
			}
		}
		else if (state == State.LineShowing)
		{
			bool advance = false;

			if (playerInput.GetButtonDown(RewiredConsts.Action.Select))
			{
				if (Singleton<GlobalVars>.Instance.debugStoryPopupAdvance)
				{
					Debug.Log("STORY POPUP: advance button pressed");
				}

				advance = true;
			}
			else if (playerInput.GetButtonDown(RewiredConsts.Action.Back) && 
				(Singleton<AirshipUIManager>.Instance.GetCurrentControllerType() == ControllerType.Joystick || 
					Singleton<AirshipUIManager>.Instance.GetCurrentControllerType() == ControllerType.Custom) || 
				playerInput.GetButtonDown(RewiredConsts.Action.Cursor_Select))
			{
				if (Singleton<GlobalVars>.Instance.debugStoryPopupAdvance)
				{
					Debug.Log("STORY POPUP: advance button pressed");
				}

				advance = true;
			}

			// Each filter below can cancel a pressed advance: a suppressed frame, active Airship
			// UI, or remaining per-line delay when enableDialogueDelay is on.
			if (advance && m_suppressInputForFrame)
			{
				if (Singleton<GlobalVars>.Instance.debugStoryPopupAdvance)
				{
					Debug.Log("STORY POPUP: advance stopped because advance is being suppressed");
				}

				advance = false;
			}

			if (advance && Singleton<AirshipUIManager>.Instance.IsUIActive())
			{
				if (Singleton<GlobalVars>.Instance.debugStoryPopupAdvance)
				{
					Debug.Log("STORY POPUP: advance stopped because Airship UI is active");
				}

				advance = false;
			}

			if (advance && Singleton<GlobalVars>.Instance.enableDialogueDelay && noInputTimeSeconds > 0f)
			{
				if (Singleton<GlobalVars>.Instance.debugStoryPopupAdvance)
				{
					Debug.Log("STORY POPUP: advance stopped because we are still delaying for dialogue (time left: " + 
						noInputTimeSeconds + ")");
				}

				advance = false;
			}

			if (advance)
			{
				if (Singleton<GlobalVars>.Instance.debugStoryPopupAdvance)
				{
					Debug.Log("STORY POPUP:advancing");
					// Turning the debug flag off means only the first advance after enabling it is
					// traced.
					Singleton<GlobalVars>.Instance.debugStoryPopupAdvance = false;
				}
				Proceed();
			}
		}
		m_suppressInputForFrame = false;
		m_suppressNewLinesForFrame = false;
	}
	

	/// <summary>
	/// Runs every frame while a line is showing, queued, or an NPC room is up, and again from
	/// PlayLine so suppression starts in the same frame as the request.
	/// </summary>
	private void UpdateSuppressInput()
	{
		if (state == State.LineShowing || m_queuedLine || m_shownNPCRoom != StoryActorRecord.Actor.None)
		{
			Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(
				InputSchemeType.Default, 
				2);
		}
	}


	#endregion

	#region Public Methods

	public void ShowBubbles(bool show)
	{
		leftStoryPopup.bubbleCanvas.enabled = show;
		rightStoryPopup.bubbleCanvas.enabled = show;
	}

	public void SuppressInputForFrame()
	{
		m_suppressInputForFrame = true;
	}

	/// <summary>
	/// Acts only from LineShowing. It posts dialogue_skip if line audio is playing and
	/// skipLastAudio is set, then moves to Proceed. A pending line plays at once, without the fade
	/// checks that Update applies.
	/// </summary>
	public void Proceed(bool skipLastAudio = true, bool skipOnClose = true)
	{
		if (state == State.LineShowing)
		{
			if(m_playingAudio && skipLastAudio)
			{
				AkSoundEngine.PostEvent("dialogue_skip", gameObject);
				m_playingAudio = false;
			}
				
			state = State.Proceed;
			if (m_queuedLine)
			{
				PlayQueuedLine();
				m_queuedLine = false;
			}
			// This runs after PlayQueuedLine, so the caller's value replaces the one
			// PlayQueuedLine stores.
			m_skipDialogueAudioOnClose = skipOnClose;
		}
	}

	public void SuppressNewLinesForFrame()
	{
		m_suppressNewLinesForFrame = true;
	}

	/// <summary>
	/// If the requested room differs and the popup is closed, the animator's Show follows whether
	/// any room is shown, so a room can appear without dialogue.
	/// </summary>
	public void ShowNPCRoom(StoryActorRecord.Actor actor)
	{
		m_showNPCRoom = actor;
		if(UpdateNPCRoom() && state == State.Closed)
		{
			animator.SetBool("Show", m_shownNPCRoom != StoryActorRecord.Actor.None);
		}
	}

	public void ClearCinema()
	{
		m_showCinema = false;
	}

	/// <summary>
	/// Forwards with Mode.Normal; note that style comes before textType here but after it in the
	/// full overload.
	/// </summary>
	public bool PlayLine(StoryActorRecord.Actor actor, CharacterPosition position, string lineText, 
		Style style, TextType textType = TextType.Normal)
	{
		return PlayLine(actor, position, lineText, Mode.Normal, textType, style);
	}

	/// <summary>
	/// Returns false only when new lines are suppressed this frame. Otherwise it stores the line,
	/// sets the state from the mode and queues the line for Update. showCinema can only turn cinema
	/// on; ClearCinema or Close turn it off.
	/// </summary>
	public bool PlayLine(StoryActorRecord.Actor actor, 
		CharacterPosition position, 
		string lineText, 
		Mode mode = Mode.Normal,
		TextType textType = TextType.Normal,
		Style style = Style.Normal, 
		bool playDialogueAudio = false, 
		bool showCinema = false)
	{
		if (Singleton<GlobalVars>.Instance.logStoryPopups)
		{
			Debug.LogFormat("PlayLine: {0} on {1} mode={2}: '{3}'", actor, position, mode, lineText);
		}

		if (m_suppressNewLinesForFrame)
		{
			return false;
		}

		m_actor = actor;
		m_position = position;
		m_lineText = lineText;
		m_mode = mode;
		m_textType = textType;
		m_style = style;
		m_playDialogueAudio = playDialogueAudio;
		if (showCinema)
		{
			m_showCinema = true;
		}
		choice = Choice.None;

		// lineText must not be null. For example, 0.05 seconds per char times 40 chars gives a
		// 2-second delay.
		noInputTimeSeconds = Singleton<GlobalVars>.Instance.dialogueDelayTimePerChar * lineText.Length;

		UpdateSuppressInput();

		if (PAUSE_WHILE_SHOWING && Singleton<GameState>.Instance.currentGameMode != GameState.CurrentGameMode.WorldMap)
		{
			Singleton<Slomo>.Instance.SetPaused(true);
		}

		// Must be read before the state is set below.
		m_conversationJustStarted = state == State.Closed;

		if (m_mode == Mode.ShowChoices)
		{
			state = State.LineShowingChoices;
			choiceButtons.SetActive(true);
		}
		else if (m_mode == Mode.ShowNPCMenu)
		{
			state = State.LineShowingNPCMenu;
			choiceButtons.SetActive(false);
		}
		else
		{
			state = State.LineShowing;
			choiceButtons.SetActive(false);
		}

		m_queuedLine = true;
		return true;
	}


	#endregion

	#region Protected Methods

	/// <summary>
	/// Left goes to the left popup; every other position, including Both and None, goes to the
	/// right popup, and the opposite popup goes inactive.
	/// </summary>
	private void PlayQueuedLine()
	{
		UIBehaviourSingleton<BigBookUI>.Instance.CloseBook();

		if (m_conversationJustStarted)
		{
			AkSoundEngine.PostEvent("conversation_begin", gameObject);
		}

		bool stackBubbles = !m_conversationJustStarted;

		if (m_position == CharacterPosition.Left)
		{
			leftStoryPopup.SayLine(m_actor, m_lineText, m_textType, m_style, stackBubbles, m_playDialogueAudio);
			rightStoryPopup.GoInactive();
			m_playingAudio = m_playDialogueAudio;
			m_skipDialogueAudioOnClose = m_playDialogueAudio;
		}
		else
		{
			rightStoryPopup.SayLine(m_actor, m_lineText, m_textType, m_style, stackBubbles, m_playDialogueAudio);
			leftStoryPopup.GoInactive();
			m_playingAudio = m_playDialogueAudio;
			m_skipDialogueAudioOnClose = m_playDialogueAudio;
		}

		animator.SetBool("cinema", m_showCinema);
		animator.SetBool("Show", true);

		UpdateNPCRoom();

		m_conversationJustStarted = false;
	}

	/// <summary>
	/// Returns true only when the requested actor changed. If no record or no room asset is found,
	/// the previous sprite stays. The room object is active whenever the shown actor isn't None.
	/// </summary>
	private bool UpdateNPCRoom()
	{
		bool updated = false;
		if(m_showNPCRoom != m_shownNPCRoom)
		{
			updated = true;
			StoryActorRecord actorRecord = StoryActorRecord.FindByProperty("actorEnum", m_showNPCRoom);
			if(actorRecord != null && actorRecord.roomBG.asset != null)
			{
				npcRoomBG.sprite = actorRecord.roomBG;
			}
			m_shownNPCRoom = m_showNPCRoom;
		}
		npcRoomGO.gameObject.SetActive(m_shownNPCRoom != StoryActorRecord.Actor.None);
		return updated;
	}

	public void CloseDialogue(CharacterPosition position)
	{
		// Clearing the flag lets a new line be played right after a bubble closes.
		m_suppressNewLinesForFrame = false;

		if (position == CharacterPosition.Left)
		{
			leftStoryPopup.CloseDialogue();
		}
		else
		{
			rightStoryPopup.CloseDialogue();
		}
	}

	#endregion

	#region Button Callbacks

	private void OnYesClicked()
	{
		// The choice is set before Proceed, so it is in place whenever the state turns to Proceed.
		choice = Choice.Yes;
		Proceed();
	}

	private void OnNoClicked()
	{
		choice = Choice.No;
		Proceed();
	}

	private void OnNPCMenuClicked()
	{
		Proceed();
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Close on its own leaves m_queuedLine set, so Update would still play the pending line.
	/// </summary>
	public void ClearAndClose()
	{
		m_queuedLine = false;
		Close();
	}

	/// <summary>
	/// Does nothing when already closed. dialogue_skip is posted only if audio is playing and the
	/// last PlayQueuedLine or Proceed asked for skipping on close.
	/// </summary>
	public void Close()
	{
		if (state != State.Closed)
		{
			AkSoundEngine.PostEvent("conversation_end", gameObject);

			if(m_playingAudio && m_skipDialogueAudioOnClose)
			{
				AkSoundEngine.PostEvent("dialogue_skip", gameObject);
				m_playingAudio = false;
			}

			state = State.Closed;
			m_showCinema = false;
			animator.SetBool("Show", false);
			animator.SetBool("cinema", false);

			if (PAUSE_WHILE_SHOWING && Singleton<GameState>.Instance.currentGameMode != GameState.CurrentGameMode.WorldMap)
			{
				Singleton<Slomo>.Instance.SetPaused(false);
			}

			// Resetting both fields makes the next ShowNPCRoom with any actor count as a change.
			m_showNPCRoom = m_shownNPCRoom = StoryActorRecord.Actor.None;

			if(leftStoryPopup != null) {
				leftStoryPopup.Close();
			}

			if(rightStoryPopup != null) {
				rightStoryPopup.Close();
			}

			choiceButtons.SetActive(false);
		}
	}

	#endregion
}
