// Stand-in for the Unity engine audio and terrain modules: AudioSource (plays for the clip's length on the game clock), AudioClip, AudioListener, UnityEngine.Audio mixer; Terrain and TerrainData (heights and alphamaps kept).
using System;
using System.Collections.Generic;

namespace UnityEngine
{

    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Nothing here sets samples, so length stays 0 for every clip; in Unity, samples and
        /// frequency come from the loaded audio data.
        /// </summary>
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        float m_start = -1f, m_pausedAt = -1f, m_startOffset;
        float m_oneShotEnd = -1f;

        float Now => Time.time;
        float Rate => Mathf.Abs(pitch) > 1e-6f ? Mathf.Abs(pitch) : 1e-6f;
        float Elapsed => (m_pausedAt >= 0f ? m_pausedAt : Now) - m_start;

        // Playing lasts the clip's length (at this pitch) unless it loops; PlayOneShot sounds count too.
        public bool isPlaying
        {
            get
            {
                if (m_oneShotEnd > Now && !AudioListener.pause) return true;
                if (m_start < 0f || m_pausedAt >= 0f || clip == null) return false;
                if (loop) return true;
                return m_startOffset + Elapsed * Rate < clip.length;
            }
        }

        public void Play() { m_start = Now; m_pausedAt = -1f; m_startOffset = 0f; }
        /// <summary>
        /// The delay argument is ignored and playback starts at once; in Unity it postpones the
        /// start by that many samples at 44.1 kHz.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void Stop() { m_start = -1f; m_pausedAt = -1f; m_startOffset = 0f; m_oneShotEnd = -1f; }
        public void Pause() { if (m_start >= 0f && m_pausedAt < 0f) m_pausedAt = Now; }
        /// <summary>
        /// volumeScale is ignored here; Unity scales the one-shot's volume by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            m_oneShotEnd = Mathf.Max(m_oneShotEnd, Now + clip.length / Rate);
        }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    // ---------------- Terrain ----------------
    public sealed class TerrainData : Object
    {
        float[,,] m_alphamaps = new float[512, 512, 1];
        Texture2D[] m_alphaTextures;
        public Vector3 size = new Vector3(1000f, 600f, 1000f);
        public int alphamapWidth => m_alphamaps.GetLength(1);
        public int alphamapHeight => m_alphamaps.GetLength(0);
        public int alphamapLayers => m_alphamaps.GetLength(2);
        public int alphamapTextureCount => (alphamapLayers + 3) / 4;

        // The splat weights packed four layers per texture (r, g, b, a), as the engine keeps them.
        public Texture2D[] alphamapTextures
        {
            get
            {
                if (m_alphaTextures != null) return m_alphaTextures;
                int count = alphamapTextureCount, w = alphamapWidth, h = alphamapHeight;
                var r = new Texture2D[count];
                for (int t = 0; t < count; t++)
                {
                    var tex = new Texture2D(w, h, TextureFormat.RGBA32, false) { name = "SplatAlpha " + t };
                    for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
                    {
                        float Ch(int c) { int l = t * 4 + c; return l < alphamapLayers ? m_alphamaps[y, x, l] : 0f; }
                        tex.SetPixel(x, y, new Color(Ch(0), Ch(1), Ch(2), Ch(3)));
                    }
                    r[t] = tex;
                }
                return m_alphaTextures = r;
            }
        }
    }

    public sealed class Terrain : Behaviour
    {
        public enum MaterialType { BuiltInStandard = 0, BuiltInLegacyDiffuse = 1, BuiltInLegacySpecular = 2, Custom = 3 }
        static readonly List<Terrain> s_all = new List<Terrain>();
        public Terrain() { lock (s_all) s_all.Add(this); }

        public TerrainData terrainData;
        public MaterialType materialType = MaterialType.BuiltInStandard;

        public Vector3 GetPosition() => transform.position;
    }
}

