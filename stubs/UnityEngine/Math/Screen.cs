// Stand-in for UnityEngine Screen, Resolution, Display, SystemInfo, DeviceType and QualitySettings (UnityEngine.CoreModule).
// No window here: the screen is a kept resolution; SystemInfo reports this machine where .NET can tell, and a null graphics device.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        static readonly Resolution[] modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static int width => current.width;
        public static int height => current.height;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// This stub returns a fixed list of three 60 Hz modes whatever the monitor, unlike Unity,
        /// which lists the modes the display actually supports.
        /// </summary>
        public static Resolution[] resolutions => (Resolution[])modes.Clone();
        /// <summary>
        /// The delay argument is ignored, so this stub's Play starts at once, unlike Unity, which
        /// waits that many samples at a 44.1 kHz reference rate before starting.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);
        /// <summary>
        /// This stub applies the new size at once, so Screen.width and height change before the
        /// call returns; Unity applies it when the current frame ends. A preferred refresh rate of
        /// 0 keeps the previous rate here (1920x1080 at 60 stays at 60).
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : current.refreshRate };
            fullScreen = fullscreen;
        }
    }

    public class Display
    {
        public static Display[] displays { get; } = { new Display() };
    }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class SystemInfo
    {
        static string CpuInfo(string key)
        {
            try
            {
                if (!File.Exists("/proc/cpuinfo")) return null;
                foreach (var line in File.ReadLines("/proc/cpuinfo"))
                    if (line.StartsWith(key, StringComparison.Ordinal)) { int i = line.IndexOf(':'); if (i >= 0) return line.Substring(i + 1).Trim(); }
            }
            catch (IOException) { } catch (UnauthorizedAccessException) { }
            return null;
        }
        static string ReadFirstLine(string path)
        {
            try { return File.Exists(path) ? File.ReadAllText(path).Trim() : null; }
            catch (IOException) { return null; } catch (UnauthorizedAccessException) { return null; }
        }

        public static DeviceType deviceType => DeviceType.Desktop;
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => ReadFirstLine("/sys/class/dmi/id/product_name") ?? "PC";
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorFrequency
        {
            get { var s = CpuInfo("cpu MHz"); return s != null && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double f) ? (int)f : 0; }
        }
        /// <summary>
        /// This stub reports the memory the .NET garbage collector may use, in MB, which can be
        /// lower than the machine's physical memory that Unity reports, for example under a
        /// container limit.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        // Graphics: no GPU is driven here, as with Unity's -nographics null device.
        public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType
            => Enum.TryParse("Null", out UnityEngine.Rendering.GraphicsDeviceType t) ? t : default;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
        public static int graphicsMemorySize => 0;
        public static int supportedRenderTargetCount => 1;
        public static bool supportsComputeShaders => false;
        public static bool supportsCubemapArrayTextures => false;
        public static bool supportsImageEffects => false;
        public static bool supportsShadows => false;
        public static bool supportsSparseTextures => false;
    }

    public static class QualitySettings
    {
        // The project's quality levels (the game's settings match them by name, spaces removed).
        public static string[] names { get; } = { "Low Quality", "Medium Quality", "Highest Quality" };
        static int level = 2;
        public static int GetQualityLevel() => level;
        /// <summary>
        /// The applyExpensiveChanges flag is ignored here; only the stored index changes.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, names.Length - 1); }
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
    }
}
