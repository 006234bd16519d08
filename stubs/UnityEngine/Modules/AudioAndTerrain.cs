// Stand-in for the Unity engine audio and terrain modules: AudioSource (plays for the clip's length on the game clock), AudioClip, AudioListener, UnityEngine.Audio mixer; Terrain and TerrainData (heights and alphamaps kept).
using System;
using System.Collections.Generic;

namespace UnityEngine
{

    public sealed class AudioClip : Object
    {
        float[] m_data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples < 0) throw new ArgumentException("AudioClip.Create: bad format");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_data = new float[lengthSamples * channels] };
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int off = offsetSamples * channels;
            for (int i = 0; i < data.Length && off + i < m_data.Length; i++) m_data[off + i] = data[i];
            return true;
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int off = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) data[i] = off + i < m_data.Length ? m_data[off + i] : 0f;
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float panStereo;
        public int priority = 128;
        public float minDistance = 1f, maxDistance = 500f, dopplerLevel = 1f, spread;
        public bool bypassEffects, bypassListenerEffects, bypassReverbZones, ignoreListenerVolume, ignoreListenerPause;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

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
        public float time
        {
            get
            {
                if (m_start < 0f || clip == null) return 0f;
                float t = m_startOffset + Elapsed * Rate;
                return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set { m_startOffset = value; if (m_start >= 0f) { m_start = Now; if (m_pausedAt >= 0f) m_pausedAt = Now; } }
        }
        public int timeSamples { get => clip != null ? (int)(time * clip.frequency) : 0; set { if (clip != null) time = (float)value / clip.frequency; } }

        public void Play() { m_start = Now; m_pausedAt = -1f; m_startOffset = 0f; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { Play(); m_start = Now + delay; }
        public void PlayScheduled(double time) => Play();
        public void Stop() { m_start = -1f; m_pausedAt = -1f; m_startOffset = 0f; m_oneShotEnd = -1f; }
        public void Pause() { if (m_start >= 0f && m_pausedAt < 0f) m_pausedAt = Now; }
        public void UnPause() { if (m_pausedAt >= 0f) { m_start += Now - m_pausedAt; m_pausedAt = -1f; } }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            m_oneShotEnd = Mathf.Max(m_oneShotEnd, Now + clip.length / Rate);
        }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    // ---------------- Terrain ----------------
    public sealed class TerrainData : Object
    {
        float[,] m_heights = new float[33, 33];
        float[,,] m_alphamaps = new float[512, 512, 1];
        Texture2D[] m_alphaTextures;
        public Vector3 size = new Vector3(1000f, 600f, 1000f);
        public int heightmapResolution
        {
            get => m_heights.GetLength(0);
            set { int n = Math.Max(1, value); m_heights = new float[n, n]; }
        }
        public int heightmapWidth => m_heights.GetLength(1);
        public int heightmapHeight => m_heights.GetLength(0);
        public Vector3 heightmapScale => new Vector3(size.x / Math.Max(1, heightmapWidth - 1), size.y, size.z / Math.Max(1, heightmapHeight - 1));
        public int alphamapResolution
        {
            get => m_alphamaps.GetLength(0);
            set { int n = Math.Max(1, value); m_alphamaps = new float[n, n, alphamapLayers]; m_alphaTextures = null; }
        }
        public int alphamapWidth => m_alphamaps.GetLength(1);
        public int alphamapHeight => m_alphamaps.GetLength(0);
        public int alphamapLayers => m_alphamaps.GetLength(2);
        public int alphamapTextureCount => (alphamapLayers + 3) / 4;

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var r = new float[height, width];
            for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) r[y, x] = m_heights[yBase + y, xBase + x];
            return r;
        }
        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int y = 0; y < heights.GetLength(0); y++) for (int x = 0; x < heights.GetLength(1); x++)
                if (yBase + y < heightmapHeight && xBase + x < heightmapWidth) m_heights[yBase + y, xBase + x] = Mathf.Clamp01(heights[y, x]);
        }
        public float GetHeight(int x, int y) => m_heights[Mathf.Clamp(y, 0, heightmapHeight - 1), Mathf.Clamp(x, 0, heightmapWidth - 1)] * size.y;
        // Bilinear height at normalized coordinates.
        public float GetInterpolatedHeight(float x, float y)
        {
            float fx = Mathf.Clamp01(x) * (heightmapWidth - 1), fy = Mathf.Clamp01(y) * (heightmapHeight - 1);
            int x0 = (int)fx, y0 = (int)fy, x1 = Math.Min(x0 + 1, heightmapWidth - 1), y1 = Math.Min(y0 + 1, heightmapHeight - 1);
            float tx = fx - x0, ty = fy - y0;
            float a = Mathf.Lerp(m_heights[y0, x0], m_heights[y0, x1], tx), b = Mathf.Lerp(m_heights[y1, x0], m_heights[y1, x1], tx);
            return Mathf.Lerp(a, b, ty) * size.y;
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            var r = new float[height, width, alphamapLayers];
            for (int j = 0; j < height; j++) for (int i = 0; i < width; i++) for (int l = 0; l < alphamapLayers; l++) r[j, i, l] = m_alphamaps[y + j, x + i, l];
            return r;
        }
        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            if (map.GetLength(2) != alphamapLayers)
            {
                var n = new float[alphamapHeight, alphamapWidth, map.GetLength(2)];
                m_alphamaps = n;
            }
            for (int j = 0; j < map.GetLength(0); j++) for (int i = 0; i < map.GetLength(1); i++) for (int l = 0; l < map.GetLength(2); l++)
                if (y + j < alphamapHeight && x + i < alphamapWidth) m_alphamaps[y + j, x + i, l] = map[j, i, l];
            m_alphaTextures = null;
        }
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
        public Texture2D GetAlphamapTexture(int index) => alphamapTextures[index];
    }

    public sealed class Terrain : Behaviour
    {
        public enum MaterialType { BuiltInStandard = 0, BuiltInLegacyDiffuse = 1, BuiltInLegacySpecular = 2, Custom = 3 }
        static readonly List<Terrain> s_all = new List<Terrain>();
        public Terrain() { lock (s_all) s_all.Add(this); }

        public TerrainData terrainData;
        public MaterialType materialType = MaterialType.BuiltInStandard;
        public Material materialTemplate;
        public float heightmapPixelError = 5f, basemapDistance = 1000f, treeDistance = 5000f, detailObjectDistance = 80f, detailObjectDensity = 1f;
        public bool drawHeightmap = true, drawTreesAndFoliage = true;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.TwoSided;
        public bool castShadows { get => shadowCastingMode != Rendering.ShadowCastingMode.Off; set => shadowCastingMode = value ? Rendering.ShadowCastingMode.TwoSided : Rendering.ShadowCastingMode.Off; }

        public static Terrain activeTerrain { get { lock (s_all) { s_all.RemoveAll(t => t == null); return s_all.Find(t => t.isActiveAndEnabled); } } }
        public static Terrain[] activeTerrains { get { lock (s_all) { s_all.RemoveAll(t => t == null); return s_all.FindAll(t => t.isActiveAndEnabled).ToArray(); } } }
        public Vector3 GetPosition() => transform.position;
        // World height of the terrain surface under a world position (relative to the terrain's origin height).
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            var local = worldPosition - GetPosition();
            return terrainData.GetInterpolatedHeight(local.x / terrainData.size.x, local.z / terrainData.size.z);
        }
        public void Flush() { }
        public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_params = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerGroup> m_groups = new Dictionary<string, AudioMixerGroup>();
        readonly Dictionary<string, AudioMixerSnapshot> m_snapshots = new Dictionary<string, AudioMixerSnapshot>();
        public AudioMixerGroup outputAudioMixerGroup;
        // Exposed parameters: only those that were set exist.
        public bool SetFloat(string name, float value) { if (string.IsNullOrEmpty(name)) return false; m_params[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_params.TryGetValue(name ?? "", out value);
        public bool ClearFloat(string name) => m_params.Remove(name ?? "");
        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!m_snapshots.TryGetValue(name, out var s)) { s = new AudioMixerSnapshot { name = name, audioMixer = this }; m_snapshots[name] = s; }
            return s;
        }
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var key = subPath ?? "Master";
            if (!m_groups.TryGetValue(key, out var g)) { g = new AudioMixerGroup { name = key, audioMixer = this }; m_groups[key] = g; }
            return new[] { g };
        }
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            if (snapshots == null || snapshots.Length == 0) return;
            int best = 0; for (int i = 1; i < snapshots.Length && weights != null && i < weights.Length; i++) if (weights[i] > weights[best]) best = i;
            activeSnapshot = snapshots[best];
        }
        public AudioMixerSnapshot activeSnapshot { get; internal set; }
    }
    public class AudioMixerGroup : Object { public AudioMixer audioMixer { get; internal set; } }
    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.activeSnapshot = this; }
    }
}
