/*
 * Base playback component. It holds the movie's full path, target RawImage, audio event name and
 * the playing/paused flags, with virtual hooks that the PC subclass overrides to drive a real
 * player. SetActive turns a change in activity into Pause or Resume plus a global audio pause or
 * resume event.
 */
using UnityEngine;
using UnityEngine.UI;
using BC;

public class MoviePlayerComponent : MonoBehaviour
{
  // Variables
  protected string m_MoviePath;
  protected string m_WwiseEvent;
  protected RawImage m_PlayTexture;
  protected bool m_IsPlaying;
  protected bool m_IsPaused;
  protected bool m_playerActive = true;

  // Properties
  public static int Width
  {
    // Native size scaled by titleSafeScale and truncated to int. For example, a scale of 0.9 gives
    // 1920 × 0.9 = 1728 and 1080 × 0.9 = 972.
    get
    {
      return (int)((float)VideoNativeWidth * Singleton<GlobalVars>.Instance.titleSafeScale);
    }
  }

  public static int Height
  {
    get
    {
      return (int)((float)VideoNativeHeight * Singleton<GlobalVars>.Instance.titleSafeScale);
    }
  }

  public static int VideoNativeWidth
  {
    get
    {
      return 1920;
    }
  }

  public static int VideoNativeHeight
  {
    get
    {
      return 1080;
    }
  }

  public virtual float timestamp
  {
    get
    {
      return 0.0f;
    }
  }

  // Methods
  public virtual bool IsPlaying()
  {
    return m_IsPlaying;
  }

  public virtual bool IsPaused()
  {
    return m_IsPaused;
  }

  public virtual void Init(RawImage texture, string path, string wwiseEvent)
  {
    // The stored path is already combined with Application.streamingAssetsPath.
    m_MoviePath = System.IO.Path.Combine(Application.streamingAssetsPath, path);
    m_PlayTexture = texture;
    m_WwiseEvent = wwiseEvent;
  }

  public virtual void Play()
  { 
    m_IsPlaying = true;
    m_IsPaused = false;
  }

  public virtual void Stop()
  {
    m_IsPaused = false;
    m_IsPlaying = false;
  }

  public virtual void Pause()
  {
    m_IsPaused = true;
  }

  public virtual void Resume()
  {
    m_IsPaused = false;
  }

  public virtual void Clear()
  {
  }

  public virtual void DoUpdate()
  {
  }

  public void SetActive(bool active)
  {
    // Only a real change acts, so repeated calls with the same value post no duplicate audio
    // events.
    if (m_playerActive != active)
    {
      m_playerActive = active;

      if (m_playerActive)
      {
        Resume();
        AkSoundEngine.PostEvent("resume_all", this.gameObject);
      }

      if (!m_playerActive)
      {
        Pause();
        AkSoundEngine.PostEvent("pause_all", this.gameObject);
      }
    }
  }
}
