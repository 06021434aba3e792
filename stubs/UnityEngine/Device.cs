// Stand-in for Unity's engine (UnityEngine.SystemInfo, Screen, SleepTimeout, QualitySettings,
// Handheld): the device the game would run on is not here. SystemInfo tells what this machine
// is (no graphics device); the screen is a fixed 1080x1920 portrait phone screen; quality
// levels are held; vibration does nothing.
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static partial class SystemInfo
    {
        public static string deviceModel
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        /// <summary>
        /// The same for every run on this machine.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static DeviceType deviceType
        {
            // This is always Handheld, whatever machine runs the code; Unity reports the real
            // kind, such as Desktop, which this enum has no value for.
            get { return DeviceType.Handheld; }
        }

        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        public static string processorType
        {
            get { return RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        /// <summary>
        /// Unknown here: 0 MHz.
        /// </summary>
        public static int processorFrequency
        {
            get { return 0; }
        }

        public static int graphicsMemorySize
        {
            get { return 0; }
        }

        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static int graphicsDeviceID
        {
            get { return 0; }
        }

        public static GraphicsDeviceType graphicsDeviceType
        {
            get { return GraphicsDeviceType.Null; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "NULL 1.0 [1.0]"; }
        }

        public static string graphicsDeviceVendor
        {
            get { return ""; }
        }

        public static int graphicsDeviceVendorID
        {
            get { return 0; }
        }

        /// <summary>
        /// A texture held in memory can have any format.
        /// </summary>
        public static bool SupportsTextureFormat(TextureFormat format)
        {
            return true;
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1
    }

    public static partial class Screen
    {
        public static int width
        {
            get { return 1080; }
        }

        public static int height
        {
            get { return 1920; }
        }

        public static float dpi
        {
            get { return 440f; }
        }

        public static Rect safeArea
        {
            get { return new Rect(0f, 0f, width, height); }
        }

        /// <summary>
        /// The value is only stored and changes nothing here; on a device Unity uses it to keep the
        /// screen from dimming.
        /// </summary>
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    /// <summary>
    /// Three quality levels, 0 to 2, starting at the highest.
    /// </summary>
    public static partial class QualitySettings
    {
        static readonly string[] s_names = { "Low", "Medium", "High" };
        static int s_level = s_names.Length - 1;

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel()
        {
            return s_level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            // applyExpensiveChanges is ignored, since there are no settings to apply; only the
            // clamped index is kept, so 5 becomes 2 and -1 becomes 0.
            s_level = Mathf.Clamp(index, 0, s_names.Length - 1);
        }

        public static void IncreaseLevel(bool applyExpensiveChanges = false)
        {
            SetQualityLevel(s_level + 1);
        }

        public static void DecreaseLevel(bool applyExpensiveChanges = false)
        {
            SetQualityLevel(s_level - 1);
        }
    }

    public static partial class Handheld
    {
        public static void Vibrate()
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4
    }
}
