// Stand-in for Unity's engine (UnityEngine.Application and its enums, UnityException): the app
// as built for Android, running outside the editor. persistentDataPath is a real folder, taken
// from GAME_PERSISTENT_DATA_PATH, or set by the host, or under the user's home.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Application
    {
        public const string PersistentDataPathVariable = "GAME_PERSISTENT_DATA_PATH";

        static string s_persistentDataPath;

        /// <summary>
        /// A folder for files that outlive the app; created when first asked for. The host may set
        /// it (a stand-in setter) to point elsewhere.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = s_persistentDataPath
                    ?? Environment.GetEnvironmentVariable(PersistentDataPathVariable)
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data");
                Directory.CreateDirectory(path);
                return path;
            }
            set { s_persistentDataPath = string.IsNullOrEmpty(value) ? null : value; }
        }

        /// <summary>
        /// The folder the game's assembly runs from.
        /// </summary>
        public static string dataPath
        {
            get { return Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory); }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(dataPath, "StreamingAssets"); }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static string version
        {
            get { return "1.0"; }
        }

        public static string identifier
        {
            get { return "com.example.game"; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
        }
    }

    public enum RuntimePlatform
    {
        Android = 11
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
