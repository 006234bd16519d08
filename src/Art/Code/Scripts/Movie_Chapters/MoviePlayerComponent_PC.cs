/*
 * Drives an AVPro MediaPlayer for MoviePlayer. Play opens the file and marks a play as pending.
 * Each DoUpdate, called from MoviePlayer.Update, starts playback once the player reports CanPlay,
 * hiding the current main camera. When the video finishes, DoUpdate clears m_isVideoPlaying, so
 * IsPlaying turns false and MoviePlayer stops it. Stop restores the hidden camera, Clear closes
 * the video, and Unity focus or pause events pause and resume playback.
 */
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using BC;

internal class MoviePlayerComponent_PC : MoviePlayerComponent
{
  // Variables
  private bool m_movieLoaded = false;
  
  private MediaPlayer m_avProMediaPlayer;
  private Texture2D m_defaultTexture;
  private Camera m_preMovieCamera;
  /// <summary>
  /// Set by Play and cleared once the media can play, so ActuallyPlay runs once per Play.
  /// </summary>
  private bool m_playPending;
  private bool m_isVideoPlaying;
  
  
  // Properties
  public override bool IsPlaying()
  {
    // Both flags must hold. The base flag drops on Stop, and m_isVideoPlaying drops once DoUpdate
    // sees the video is no longer in progress.
    return m_isVideoPlaying && m_IsPlaying; 
  }

  public override float timestamp
  {
    get { return IsVideoInProgress() ? m_avProMediaPlayer.Control.GetCurrentTimeMs() : 0; }
  }

  private bool IsVideoInProgress()
  {
    return m_movieLoaded 
           && m_avProMediaPlayer.Control != null
           && !m_avProMediaPlayer.Control.IsFinished();
  }

  // Methods
  public override void Init(UnityEngine.UI.RawImage texture, string path, string wwiseEvent)
  {
    base.Init(texture, path, wwiseEvent);
    // Master volume divided by 100, e.g. 80 becomes 0.8.
    m_avProMediaPlayer.m_Volume = Singleton<GlobalVars>.Instance.volumeMaster / 100f;
    m_avProMediaPlayer.m_Loop = false;
    m_movieLoaded = true;
  }

  public void SetAVPlayer(MediaPlayer avProMediaPlayer)
  {
    m_avProMediaPlayer = avProMediaPlayer;
  }

  public override void Play()
  { 
    base.Play();
    m_isVideoPlaying = true;
    m_avProMediaPlayer.OpenVideoFromFile(RenderHeads.Media.AVProVideo.MediaPlayer.FileLocation.RelativeToStreamingAssetsFolder, m_MoviePath, true);
    m_playPending = true;
  }

  private void ActuallyPlay()
  {
    if (m_movieLoaded)
    {
      // Remembers which camera was main so Stop re-enables that same one.
      m_preMovieCamera = Camera.main;
      if (m_preMovieCamera != null)
      {
        m_preMovieCamera.gameObject.SetActive(false);
      }

      m_avProMediaPlayer.Play();
    }
  }

  public override void Stop()
  {
    base.Stop();

    if (m_movieLoaded)
    {
      m_avProMediaPlayer.Stop();
      if (m_preMovieCamera != null)
      {
        m_preMovieCamera.gameObject.SetActive(true);
        m_preMovieCamera = null;
      }
    }
  }

  public override void Pause()
  {
    base.Pause();
    
    if (m_movieLoaded)
    {
      m_avProMediaPlayer.Pause();
    }
  }

  public override void Resume()
  {
    base.Resume();
    
    if (m_movieLoaded)
    {
      m_avProMediaPlayer.Play();
    }
  }

  public override void Clear()
  {
    if (m_movieLoaded)
    {
      // Runs only while loaded, so a second Clear does nothing.
      Stop();
      m_avProMediaPlayer.CloseVideo();
      m_movieLoaded = false;
      Singleton<Slomo>.Instance.SetPaused(false);
      m_movieLoaded = false;
      m_isVideoPlaying = false;
    }
  }

  private void OnApplicationFocus(bool focus)
  {
    // Losing focus pauses only in full screen; a windowed movie keeps playing.
    bool active = focus || !Screen.fullScreen;
    SetActive(active);
  }

  private void OnApplicationPause(bool paused)
  {
    SetActive(!paused);
  }

  public override void DoUpdate()
  {
    if (m_movieLoaded)
    {
      if (m_playPending)
      {
        if (m_avProMediaPlayer.Control.CanPlay())
        {
          m_playPending = false;
          ActuallyPlay();
        }
      }

      if (IsVideoInProgress())
      {
        // Forced to zero every frame while playing, overriding the value set in Init.
        m_avProMediaPlayer.m_Volume = 0;
        
        Singleton<InputSchemeManager>.Instance.SuppressAllSchemesExcept(InputSchemeType.Default, 5);
      }
      else
      {
        // Also reached when Control is null.
        m_isVideoPlaying = false;
      }
    }
  }    
}
