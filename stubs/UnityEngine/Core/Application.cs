// Stand-in for UnityEngine.Application with RuntimePlatform, SystemLanguage and NetworkReachability: paths come from the environment.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum SystemLanguage { Chinese, English, French, German, Indonesian, Italian, Japanese, Korean, Portuguese, Russian, Spanish, Thai, Unknown }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LowMemoryCallback();
        public static event LowMemoryCallback lowMemory;

        static string s_Repo;

        /// <summary>The folder holding Game.sln, found by walking up from the program's folder.</summary>
        internal static string RepoRoot
        {
            get
            {
                if (s_Repo != null) return s_Repo;
                for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "Game.sln"))) return s_Repo = d.FullName;
                return s_Repo = Directory.GetCurrentDirectory();
            }
        }

        public static string persistentDataPath
        {
            get
            {
                // Unlike Unity, which gives a fixed per-app folder chosen by the platform, this
                // stub reads GAME_PERSISTENT_DATA, else "persistent" under the current directory,
                // and creates the folder on every read.
                string p = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA") ?? "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string streamingAssetsPath => Environment.GetEnvironmentVariable("GAME_STREAMING_ASSETS") ?? Path.Combine(RepoRoot, "StreamingAssets");
        public static string dataPath => RepoRoot;
        public static string temporaryCachePath { get { string p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isMobilePlatform => true;
        public static bool isEditor => false;
        public static bool isPlaying { get; private set; } = true;
        public static bool isFocused => true;
        public static string version => Environment.GetEnvironmentVariable("GAME_VERSION") ?? "1.0";
        public static string identifier => Environment.GetEnvironmentVariable("GAME_IDENTIFIER") ?? "com.example.game";
        public static string productName => "Game";
        public static string companyName => "";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        // Language of this machine's culture, as Unity reads the device's.
        public static SystemLanguage systemLanguage
        {
            get
            {
                // Any language outside these eleven cases gives English here, where Unity gives
                // that language's own value or Unknown; this enum also numbers from Chinese = 0,
                // unlike Unity's.
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "zh": return SystemLanguage.Chinese;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "id": return SystemLanguage.Indonesian;
                    case "it": return SystemLanguage.Italian;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    case "pt": return SystemLanguage.Portuguese;
                    case "ru": return SystemLanguage.Russian;
                    case "es": return SystemLanguage.Spanish;
                    case "th": return SystemLanguage.Thai;
                    default: return SystemLanguage.English;
                }
            }
        }

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            Debug.Log("[Engine] Application.Quit(" + exitCode + ")");
            // Unlike Unity, which ends the player, this stub only logs and clears isPlaying, and
            // the process keeps running.
            isPlaying = false;
        }

        public static void OpenURL(string url) => Debug.Log("[Engine] Application.OpenURL " + url);

        internal static void RaiseLowMemory() => lowMemory?.Invoke();
    }
}
