// Stand-in for Unity's UnityEngine.SystemInfo, QualitySettings and TouchScreenKeyboard (not the engine): machine values from .NET, plain values for the absent GPU and keyboard.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorFrequency => (int)double.Parse(CpuInfo("cpu MHz") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string deviceUniqueIdentifier => Environment.MachineName;

        // No graphics device is here: nothing is drawn.
        public static string graphicsDeviceName => "None";
        public static string graphicsDeviceVendor => "None";
        public static string graphicsDeviceVersion => "None";
        /// <summary>
        /// Fixed true here, as is compute shader support below; Unity reports what the graphics
        /// device supports.
        /// </summary>
        public static bool supportsInstancing => true;
        public static bool supportsComputeShaders => true;

        /// <summary>A field of /proc/cpuinfo (Linux), or null where there is none.</summary>
        private static string CpuInfo(string key)
        {
            const string path = "/proc/cpuinfo";
            if (!File.Exists(path)) return null;
            string line = File.ReadLines(path).FirstOrDefault(l => l.StartsWith(key));
            int colon = line?.IndexOf(':') ?? -1;
            return colon < 0 ? null : line.Substring(colon + 1).Trim();
        }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// A fixed list here; Unity takes the level names from the project's quality settings.
        /// </summary>
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int level = names.Length - 1;

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) =>
            level = Math.Clamp(index, 0, names.Length - 1);
    }

    public class TouchScreenKeyboard
    {
        // A desktop has no on-screen keyboard.
        public static bool isSupported => false;

        public string text;
        public bool active;

        private TouchScreenKeyboard(string text) { this.text = text; }

        public static TouchScreenKeyboard Open(string text) => new TouchScreenKeyboard(text);
    }
}
