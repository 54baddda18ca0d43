// Stand-in for Unity (not Unity): Application, Screen, Time, PlayerPrefs, Resources and Debug.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string s_dataPath;

        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>The game's Assets folder: GalviVo.Game/Assets found above the program or the working folder, unless the host set one.</summary>
        public static string dataPath
        {
            get => s_dataPath ??= FindAssetsFolder();
            set => s_dataPath = value;
        }

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        /// <summary>There are no Unity project settings to take a version from; the game falls back to its manifest.</summary>
        public static string version => string.Empty;

        /// <summary>
        /// Fixed at true here; in Unity it is true only when running inside the editor.
        /// </summary>
        public static bool isEditor => true;

        /// <summary>Unity's player is not in batch mode, so the game's restore of display settings at start runs; tests that need batch mode may set it.</summary>
        public static bool isBatchMode { get; set; }

        /// <summary>
        /// Fixed at LinuxEditor whatever machine runs it, where Unity reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxEditor;

        /// <summary>Set by Quit; the host stops running frames when it sees it.</summary>
        public static bool QuitRequested { get; private set; }

        public static void Quit() => QuitRequested = true;

        private static string FindAssetsFolder()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "GalviVo.Game")))
                        return Path.Combine(dir.FullName, "GalviVo.Game", "Assets");
                }
            }

            return Path.Combine(Environment.CurrentDirectory, "Assets");
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
            => logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

        /// <summary>
        /// Always 1920 by 1080 and unaffected by SetResolution, while Unity reports the display's
        /// current resolution.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size shows at once here; Unity applies a resolution change only when the
            // current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    /// <summary>Stand-in time advances by a fixed step each frame the host runs.</summary>
    public static class Time
    {
        public const float FrameStep = 1f / 60f;

        public static float realtimeSinceStartup { get; internal set; }

        public static float unscaledTime => realtimeSinceStartup;
    }

    /// <summary>Kept in one JSON file beside the game's Player Info folder.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> s_values;

        private static string FilePath => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Application.dataPath)) ?? ".", "PlayerPrefs.json");

        private static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, JsonElement>();
                }

                return s_values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0)
            => Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? (int)v.GetDouble() : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f)
            => Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number ? (float)v.GetDouble() : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = JsonSerializer.SerializeToElement(value);

        public static void SetFloat(string key, float value) => Values[key] = JsonSerializer.SerializeToElement(value);

        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
    }

    public static class Resources
    {
        /// <summary>Reads Assets/Resources/path.* for the types that have a file form here; null when absent, as in Unity.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? string.Empty);
            if (!Directory.Exists(folder))
                return null;
            string file = Directory.GetFiles(folder, Path.GetFileName(path) + ".*")
                .FirstOrDefault(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase));
            if (file == null)
                return null;
            Object loaded = null;
            // Only Texture2D and AudioClip are read, so any other type, or an image LoadImage
            // rejects, gives null, where Unity loads any asset type stored under Resources.
            if (typeof(T).IsAssignableFrom(typeof(Texture2D)))
            {
                var texture = new Texture2D(2, 2);
                if (texture.LoadImage(File.ReadAllBytes(file)))
                    loaded = texture;
            }
            else if (typeof(T).IsAssignableFrom(typeof(AudioClip)))
            {
                loaded = AudioClip.FromWav(File.ReadAllBytes(file));
            }

            if (loaded != null)
                loaded.name = Path.GetFileName(path);
            return loaded as T;
        }
    }

    /// <summary>Writes to standard error and raises Application.logMessageReceivedThreaded.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);

        public static void LogWarning(object message) => Write(message, LogType.Warning);

        public static void LogError(object message) => Write(message, LogType.Error);

        public static void LogException(Exception exception) => Write(exception, LogType.Exception);

        private static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.Error.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            // The stack trace passed on is always empty, unlike Unity, which normally gives log
            // handlers the call stack.
            Application.RaiseLog(text, string.Empty, type);
        }
    }
}
