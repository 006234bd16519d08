/*
 * Runs full-screen movie playback as a scene singleton. PlayMovie clears any previous movie,
 * pauses game time through Slomo and shows this object. It then adds a Camera with a
 * MoviePlayerComponent_PC that drives the AVPro player, starts subtitles and plays. Each Update
 * advances that component and keeps input schemes and the pause menu suppressed while it plays.
 * Holding Restart_Checkpoint or Pause for two seconds skips the movie. A finished or skipped movie
 * is stopped and then either cleared, or, with holdForScreenShatter, left in place with game time
 * unpaused.
 */
using System;
using BC;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class MoviePlayer : BehaviourSingleton<MoviePlayer>
{
  /// <summary>
  /// Seconds a skip button must be held. It is also how long the hold prompt stays up after the
  /// last press, and the value the fill animation is normalised against.
  /// </summary>
  private const float HOLD_TO_SKIP_TIME = 2f;
  [SerializeField] private RawImage m_playTexture;

  // NEW Video Player
  [SerializeField] private RenderHeads.Media.AVProVideo.MediaPlayer m_avProMediaPlayer;
  [SerializeField] private RenderHeads.Media.AVProVideo.DisplayUGUI m_avProUGUI;
  [SerializeField] private Texture2D m_defaultTexture;
  [SerializeField] private SubtitlesManager m_subtitles;
  [SerializeField] private Animator m_holdToShowAnimator;
  [SerializeField] private AirshipUIControlArtToggle m_holdToShowIcon;
  [SerializeField] private Animator m_holdToShowProgress;

  /// <summary>
  /// True from the internal player's Init in PlayMovie until Clear. Play and Stop do nothing
  /// without it, and IsPlaying reports false.
  /// </summary>
  protected bool m_Initialized = false;
  /// <summary>
  /// Set by the first Stop after a load, so the component is stopped and movie_end is posted only
  /// once. While set it also blocks skip input. Clear resets it.
  /// </summary>
  protected bool m_didStop = false;
  private MoviePlayerComponent m_InternalPlayer;
  private Camera m_Camera;

  /// <summary>
  /// When set, a finished or skipped movie is stopped but not cleared, so this object and the
  /// internal player stay in place.
  /// </summary>
  protected bool m_holdForScreenShatter = false;
  protected bool m_skippable = false;
  /// <summary>
  /// Unscaled time of the last frame a skip button was held. It drives the hold prompt's Show flag.
  /// </summary>
  protected float m_lastTimePressed;
  private Rewired.Player playerInput { get; set; }
  private Image bgImage { get; set; }

  /// <summary>
  /// Reports false when no instance is registered, so callers need not check Exists.
  /// </summary>
  public static bool isPlaying
  {
    get
    {
      return BehaviourSingleton<MoviePlayer>.Exists && BehaviourSingleton<MoviePlayer>.Instance.IsPlaying();
    }
  }

  /// <summary>
  /// Zero before PlayMovie and after Clear, when no internal player exists.
  /// </summary>
  public float timestamp
  {
    get { return m_InternalPlayer != null ? m_InternalPlayer.timestamp : 0.0f; }
  }

  protected void Awake()
  {
    BehaviourSingleton<MoviePlayer>.RegisterSingletonInstance(this);
    bgImage = GetComponent<Image>();
  }

  protected void Start()
  {
    MoviePlayer moviePlayer = BehaviourSingleton<MoviePlayer>.Instance;
    m_subtitles.SetMoviePlayer(this);
    playerInput = ReInput.players.GetPlayer(Singleton<GlobalVars>.Instance.currentPlayerId);
    // The player starts hidden; PlayMovie activates it.
    gameObject.SetActive(false);
  }

  protected void OnDestroy()
  {
    BehaviourSingleton<MoviePlayer>.DeregisterSingletonInstance(this);
  }

  protected void OnEnable()
  {
    bgImage.enabled = !Singleton<GlobalVars>.Instance.disableMoviePlayerBG;

    // PlayMovie resets this flag through Clear before activating the object, so a movie start
    // reaches the else branch and shows the prompt. If the flag is still set here, a held movie's
    // object is being re-enabled and that movie is cleared.
    if (m_holdForScreenShatter)
    {
      Clear();
    }
    else
    {
      m_holdToShowAnimator.gameObject.SetActive(true);
    }
  }

  private void SetActive(bool active)
  {
    if (m_InternalPlayer != null)
    {
      m_InternalPlayer.SetActive(active);
    }
  }
  
  protected void Update()
  {
    // Between Clear and the next PlayMovie the internal player is null, so nothing runs.
    if (m_InternalPlayer != null)
    {
      m_InternalPlayer.DoUpdate();
      if (!m_InternalPlayer.IsPlaying())
      {
        // With holdForScreenShatter nothing is cleared, so this branch repeats every frame. Stop
        // is then a no-op because m_didStop is set, and only the Slomo unpause repeats.
        Stop();
        if (!m_holdForScreenShatter)
        {
          Clear();
        }
        else
        {
          Singleton<Slomo>.Instance.SetPaused(false);
        }
      }
      else
      {
        // Re-applied every frame, so the suppression lasts exactly as long as the movie plays.
        Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, 6);
        Singleton<AirshipUIManager>.Instance.SuppressPauseMenu();
        
        float skipHeldPercent;
        int actionId;
        // skipHeldPercent receives seconds held, not a percentage. For example, 1 second held
        // plays the fill animation at 1 / 2 = 0.5 of its length.
        GetSkipHeld(out skipHeldPercent, out actionId);
        
        if (skipHeldPercent > 0)
        {
          m_lastTimePressed = Time.unscaledTime;
          // The icon is only reset when the held action changes, e.g. from Pause to
          // Restart_Checkpoint.
          if (m_holdToShowIcon.actionId != actionId)
          {
            m_holdToShowIcon.Set(actionId);
          }
          m_holdToShowProgress.Play("CircularFillAnimation", 0, skipHeldPercent / HOLD_TO_SKIP_TIME);
          if (skipHeldPercent >= HOLD_TO_SKIP_TIME)
          {
            // The prompt is hidden before Skip so it is also gone when the player is kept for a
            // screen shatter.
            m_holdToShowAnimator.gameObject.SetActive(false);
            Skip();
          }
        }
        else
        {
          m_holdToShowProgress.Play("CircularFillAnimation", 0, 0);
        }
        
      }
      
      // Show stays true for two unscaled seconds after the last press. For example, released at t
      // = 10, the prompt hides after t = 12.
      m_holdToShowAnimator.SetBool("Show", m_lastTimePressed > Time.unscaledTime - HOLD_TO_SKIP_TIME);
    }
  }

  /// <summary>
  /// Outputs how long a skip button has been held and which one; Restart_Checkpoint wins when both
  /// are held. It reports 0 and action 0 when the movie is unskippable, already stopped, or no
  /// button is held.
  /// </summary>
  private void GetSkipHeld(out float time, out int action)
  {
    if (m_didStop || !m_skippable)
    {
      time = 0;
      action = 0;
      return;
    }
    
    
    time = playerInput.GetButtonTimePressed((int) RewiredConsts.Action.Restart_Checkpoint);
    if (time > 0)
    {
      action = (int) RewiredConsts.Action.Restart_Checkpoint;
      return;
    }

    time = playerInput.GetButtonTimePressed((int) RewiredConsts.Action.Pause);
    if (time > 0)
    {
      action = (int) RewiredConsts.Action.Pause;
      return;
    }

    action = 0;
  }

  /// <summary>
  /// On first use, adds a Camera and the PC playback component to this object and hands the
  /// component the serialized AVPro player. Does nothing once a component exists.
  /// </summary>
  private void InitInternalPlayer()
  {
    if (m_InternalPlayer == null)
    {
      m_Camera = gameObject.AddComponent<Camera>();
      if (m_Camera != null)
      {
        m_InternalPlayer = m_Camera.gameObject.AddComponent<MoviePlayerComponent_PC>();
        if (m_InternalPlayer != null)
        {
          ((MoviePlayerComponent_PC) m_InternalPlayer).SetAVPlayer(m_avProMediaPlayer);
        }
      }
      else
      {
        Debug.LogError("Failed to find camera!");
        return;
      }
    }
  }

  public void PlayMovie(string path, bool loop, string wwiseEvent = "", bool holdForScreenShatter = false, bool skippable = true, bool increaseFrameBuffer = false)
  {
    // With videos disabled in GlobalVars the call returns before anything changes: no pause and no
    // subtitles.
    if (!Singleton<GlobalVars>.Instance.playVideos)
    {
      return;
    }
    
    // Clear runs before pausing and activating. It leaves the object inactive and Slomo unpaused,
    // and it resets m_Initialized, so the initialisation block below always runs.
    Clear();
    Singleton<Slomo>.Instance.SetPaused(true);
    gameObject.SetActive(true);

    if (!m_Initialized)
    {
      InitInternalPlayer();
      m_InternalPlayer.Init(m_playTexture, path, wwiseEvent);
      m_Initialized = true;

      // Subtitles use the movie path cut at its first dot, e.g. Movies/intro.mp4 gives
      // Movies/intro. A path without a dot makes IndexOf return -1, and Substring then throws.
      string subtitlePath = path.Substring(0, path.IndexOf("."));
      m_subtitles.PlaySubtitles(subtitlePath);
    }

    // These are set after gameObject.SetActive(true), so OnEnable sees the values that Clear
    // reset.
    m_skippable = skippable;
    m_holdForScreenShatter = holdForScreenShatter;

    BehaviourSingleton<ScreenFade>.Instance.FadeFromBlack(0.0f, 0.0f);

    Play();
  }

  public bool IsPlaying()
  {
    return m_Initialized && m_InternalPlayer != null && m_InternalPlayer.IsPlaying();
  }

  public void Play()
  {
    if (m_Initialized)
    {
      m_InternalPlayer.Play();
      AkSoundEngine.PostEvent("movie_start", gameObject);
    }
  }

  /// <summary>
  /// Same ending as a movie that finishes on its own in Update.
  /// </summary>
  public void Skip()
  {
    Stop();

    if (!m_holdForScreenShatter)
    {
      Clear();
    }
    else
    {
      Singleton<Slomo>.Instance.SetPaused(false);
    }
  }

  /// <summary>
  /// The guard makes repeated calls harmless until Clear resets m_didStop.
  /// </summary>
  public void Stop()
  {
    if (m_Initialized && !m_didStop)
    {
      m_InternalPlayer.Stop();
      AkSoundEngine.PostEvent("movie_end", gameObject);
      m_didStop = true;
    }
  }

  /// <summary>
  /// The component's own Clear stops and closes the video before DestroyImmediate removes the
  /// component and camera, so no later Update reaches them. Hiding and unpausing run even when
  /// nothing was initialised.
  /// </summary>
  public void Clear()
  {
    if (m_Initialized)
    {
      if (m_InternalPlayer != null)
      {
        m_InternalPlayer.Clear();
        DestroyImmediate(m_InternalPlayer);
        m_InternalPlayer = null;
      }

      if (m_Camera != null)
      {
        DestroyImmediate(m_Camera);
        m_Camera = null;
      }

      if (m_subtitles != null)
      {
        m_subtitles.Clear();
      }

      m_Initialized = false;
      m_didStop = false;
    }

    gameObject.SetActive(false);
    Singleton<Slomo>.Instance.SetPaused(false);

    m_holdForScreenShatter = false;
  }
}
