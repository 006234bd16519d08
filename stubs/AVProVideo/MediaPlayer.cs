// Stand-in for AVPro Video (RenderHeads, namespace RenderHeads.Media.AVProVideo): MediaPlayer, its Control/Info
// (IMediaControl, IMediaInfo), MediaPlayerEvent, ErrorCode and DisplayUGUI. Nothing is decoded: an opened movie "plays"
// on Unity's unscaled clock for its length and then reports that it finished. Its length is read, in seconds, from a text
// file named like the movie plus ".duration" (e.g. "intro.mp4.duration") when present, else MediaPlayer.DefaultDurationSeconds.
// Its opening and its end are logged with the time.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode
    {
        None = 0,
        LoadFailed = 100,
        DecodeFailed = 200,
    }

    public interface IMediaControl
    {
        bool CanPlay();
        bool IsFinished();
        float GetCurrentTimeMs();
    }

    public interface IMediaInfo
    {
    }

    [Serializable]
    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType
        {
            MetaDataReady,
            ReadyToPlay,
            Started,
            FirstFrameReady,
            FinishedPlaying,
            Closing,
            Error,
        }
    }

    public class MediaPlayer : MonoBehaviour
    {
        public enum FileLocation
        {
            AbsolutePathOrURL,
            RelativeToProjectFolder,
            RelativeToStreamingAssetsFolder,
            RelativeToDataFolder,
            RelativeToPeristentDataFolder,
        }

        /// <summary>Length given to a movie that has no ".duration" sidecar file.</summary>
        public static float DefaultDurationSeconds = 3f;

        public FileLocation m_VideoLocation = FileLocation.RelativeToStreamingAssetsFolder;
        public string m_VideoPath;
        public bool m_AutoOpen = true;
        public bool m_AutoStart = true;
        public bool m_Loop;
        /// <summary>
        /// m_Volume is stored but never read in this stub, while the real player applies it to the
        /// movie's audio.
        /// </summary>
        public float m_Volume = 1f;

        MediaPlayerEvent m_events;

        SimulatedMedia media;

        public IMediaControl Control { get { return media; } }
        public MediaPlayerEvent Events { get { return m_events ?? (m_events = new MediaPlayerEvent()); } }

        /// <summary>The full path of the movie last opened.</summary>
        public string ResolvedPath { get; private set; }

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            m_VideoLocation = location;
            m_VideoPath = path;
            if (media != null) CloseVideo();
            if (string.IsNullOrEmpty(path))
            {
                Debug.LogError("[AVProVideo] No file path specified");
                return false;
            }

            ResolvedPath = Resolve(location, path);
            media = new SimulatedMedia(this, ReadDurationMs(ResolvedPath));
            Debug.Log($"[AVProVideo] Opened {path} ({ReadDurationMs(ResolvedPath) / 1000f:0.##} s) at {Time.unscaledTime:0.00} s");
            if (autoPlay) media.Play();
            return true;
        }

        public void CloseVideo()
        {
            if (media == null) return;
            media.Close();
            Events.Invoke(this, MediaPlayerEvent.EventType.Closing, ErrorCode.None);
        }

        public void Play() { if (media != null) media.Play(); }
        public void Pause() { if (media != null) media.Pause(); }
        public void Stop() { if (media != null) media.Stop(); }

        protected virtual void Start()
        {
            if (media == null && m_AutoOpen && !string.IsNullOrEmpty(m_VideoPath))
                OpenVideoFromFile(m_VideoLocation, m_VideoPath, m_AutoStart);
        }

        /// <summary>Advances the movie clock and raises the events that became due.</summary>
        protected virtual void Update()
        {
            if (media != null) media.RaiseEvents();
        }

        protected virtual void OnDestroy() { CloseVideo(); }

        static string Resolve(FileLocation location, string path)
        {
            switch (location)
            {
                case FileLocation.RelativeToStreamingAssetsFolder: return Path.Combine(Application.streamingAssetsPath, path);
                case FileLocation.RelativeToDataFolder: return Path.Combine(Application.dataPath, path);
                case FileLocation.RelativeToPeristentDataFolder: return Path.Combine(Application.persistentDataPath, path);
                case FileLocation.RelativeToProjectFolder: return Path.GetFullPath(Path.Combine(Application.dataPath, "..", path));
                default: return path;
            }
        }

        static float ReadDurationMs(string path)
        {
            string sidecar = path + ".duration";
            try
            {
                if (File.Exists(sidecar))
                {
                    float s;
                    if (float.TryParse(File.ReadAllText(sidecar).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out s) && s >= 0f)
                        return s * 1000f;
                    Debug.LogWarning("[AVProVideo] Bad duration in " + sidecar);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return Mathf.Max(0f, DefaultDurationSeconds) * 1000f;
        }

        /// <summary>An opened movie: a position that runs on the unscaled clock while playing.</summary>
        sealed class SimulatedMedia : IMediaControl, IMediaInfo
        {
            readonly MediaPlayer owner;
            readonly float durationMs;
            float positionMs;
            float clockMark;
            bool playing, paused, finished, closed;
            bool readyRaised, startedRaised, finishedRaised;

            public SimulatedMedia(MediaPlayer owner, float durationMs)
            {
                this.owner = owner;
                this.durationMs = durationMs;
            }

            static float Now { get { return Time.unscaledTime; } }

            void Advance()
            {
                if (!playing) return;
                float now = Now;
                positionMs += (now - clockMark) * 1000f;
                clockMark = now;
                if (positionMs < durationMs) return;
                if (owner.m_Loop && durationMs > 0f)
                {
                    positionMs %= durationMs;
                    return;
                }
                positionMs = durationMs;
                playing = false;
                finished = true;
                Debug.Log($"[AVProVideo] Finished {owner.m_VideoPath} at {Now:0.00} s");
            }

            public void RaiseEvents()
            {
                Advance();
                if (closed) return;
                // The three readiness events fire together on the first Update after opening, even
                // when autoplay is off. The real player raises each one as its decoder reaches
                // that stage, often over several frames.
                if (!readyRaised)
                {
                    readyRaised = true;
                    owner.Events.Invoke(owner, MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None);
                    owner.Events.Invoke(owner, MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                    owner.Events.Invoke(owner, MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
                }
                if ((playing || finished) && !startedRaised)
                {
                    startedRaised = true;
                    owner.Events.Invoke(owner, MediaPlayerEvent.EventType.Started, ErrorCode.None);
                }
                if (finished && !finishedRaised)
                {
                    finishedRaised = true;
                    owner.Events.Invoke(owner, MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
                }
            }

            public void Close() { Advance(); closed = true; playing = false; paused = false; finished = false; }

            public bool CanPlay() { return !closed; }
            public bool IsFinished() { Advance(); return finished; }

            public void Play()
            {
                if (closed) return;
                Advance();
                if (finished) { positionMs = 0f; finished = false; finishedRaised = false; startedRaised = false; }
                if (playing) return;
                playing = true;
                paused = false;
                clockMark = Now;
                Advance();
            }

            public void Pause()
            {
                Advance();
                if (!playing) return;
                playing = false;
                paused = true;
            }

            public void Stop()
            {
                Advance();
                playing = false;
                paused = false;
            }

            public float GetCurrentTimeMs() { Advance(); return positionMs; }
        }
    }

    /// <summary>Shows a MediaPlayer's video in a uGUI canvas (no drawing here).</summary>
    public class DisplayUGUI : UnityEngine.UI.MaskableGraphic
    {
    }
}
