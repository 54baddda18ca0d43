/*
 * Chooses the build metadata for the running game and keeps a per-session log file under the
 * Player Info folder. LoadOrCreateRuntimeManifest tries the JSON packaged beside the build, then
 * the copy cached under Generated Assets, then values from Unity's Application class, and writes
 * the winner back into that cache. The log sink hooks Unity's threaded log callback before the
 * first scene loads. It appends each message to one file per session under a lock. Folder
 * locations and folder creation come from GalviVoRuntimePaths.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace GalviVo.Game.RuntimeData
{
    /// <summary>
    /// Serialised with Newtonsoft; the initialisers give version 1 and empty strings for any field
    /// absent from the JSON.
    /// </summary>
    public sealed class GalviVoBuildManifest
    {
        public int ManifestVersion { get; set; } = 1;

        public string GameVersion { get; set; } = string.Empty;

        public string BuildTimestampUtc { get; set; } = string.Empty;

        public string TargetPlatform { get; set; } = string.Empty;

        public string GitCommit { get; set; } = string.Empty;

        public string BalanceChecksum { get; set; } = string.Empty;

        public int BalanceFileCount { get; set; }
    }

    public static class GalviVoBuildManifestService
    {
        public const string ManifestFileName = "GalviVo.build.json";

        private const string RuntimeCacheFileName = "build-manifest.json";

        /// <summary>
        /// The ?? chain short-circuits. The cache is read only when the packaged file is missing,
        /// blank, malformed or unreadable, and the fallback is built only when both reads return
        /// null. Building the cache path creates the Player Info folders outside TryReadFromFile's
        /// catch, so an I/O error there reaches the caller.
        /// </summary>
        public static GalviVoBuildManifest LoadOrCreateRuntimeManifest()
        {
            GalviVoBuildManifest manifest =
                TryReadFromFile(GetPackagedManifestPath()) ??
                TryReadFromFile(GetRuntimeCachePath()) ??
                CreateFallbackManifest();

            // Runs for every source, including the cache itself, so a newer packaged manifest
            // overwrites a stale cache; a failed write is ignored.
            TryWriteRuntimeCache(manifest);
            return manifest;
        }

        public static string GetPackagedManifestPath()
        {
            return Path.Combine(GalviVoRuntimePaths.GetBuildRootPath(), ManifestFileName);
        }

        public static string GetRuntimeCachePath()
        {
            return GalviVoRuntimePaths.GetGeneratedAssetPath(RuntimeCacheFileName);
        }

        /// <summary>
        /// Used when no file could be read: a blank Application.version becomes "0.0.0", and the
        /// "runtime-generated" markers with a zero file count set it apart from a packaged
        /// manifest.
        /// </summary>
        public static GalviVoBuildManifest CreateFallbackManifest()
        {
            return new GalviVoBuildManifest
            {
                GameVersion = string.IsNullOrWhiteSpace(UnityEngine.Application.version)
                    ? "0.0.0"
                    : UnityEngine.Application.version,
                BuildTimestampUtc = "runtime-generated",
                TargetPlatform = UnityEngine.Application.platform.ToString(),
                GitCommit = string.Empty,
                BalanceChecksum = "runtime-generated",
                BalanceFileCount = 0,
            };
        }

        /// <summary>
        /// Returns null instead of throwing for a missing or whitespace-only file and for any
        /// exception from the path, the read or the JSON parse.
        /// </summary>
        public static GalviVoBuildManifest TryReadFromFile(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return null;
                }

                string json = File.ReadAllText(path);
                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                // A JSON body of just null also deserialises to null, which the caller treats like
                // a missing file.
                return JsonConvert.DeserializeObject<GalviVoBuildManifest>(json);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the Try methods, this throws on failure. When path has no directory part, nothing
        /// is created and the file lands relative to the current directory.
        /// </summary>
        public static void WriteToFile(string path, GalviVoBuildManifest manifest)
        {
            string directoryPath = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            File.WriteAllText(path, JsonConvert.SerializeObject(manifest, Formatting.Indented));
        }

        public static void TryWriteRuntimeCache(GalviVoBuildManifest manifest)
        {
            try
            {
                GalviVoRuntimePaths.EnsurePlayerInfoLayout();
                WriteToFile(GetRuntimeCachePath(), manifest);
            }
            catch
            {
                // Runtime cache is optional. The bootstrap data should stay authoritative.
            }
        }
    }

    public static class GalviVoRuntimeLogSink
    {
        /// <summary>
        /// Guards the lazy path fields and the file append, because logMessageReceivedThreaded can
        /// fire from any thread.
        /// </summary>
        private static readonly object SyncRoot = new object();
        private static bool _initialized;
        private static string _logsDirectory;
        private static string _sessionLogPath;

        /// <summary>
        /// Unity calls this once before the first scene loads; the public methods call it again,
        /// and the flag turns those later calls into no-ops.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            // The flag and the subscription come before the try, so even if folder setup throws,
            // messages still reach AppendRaw, which retries resolving the paths.
            _initialized = true;
            UnityEngine.Application.logMessageReceivedThreaded += HandleLogMessageReceived;

            try
            {
                GalviVoRuntimePaths.EnsurePlayerInfoLayout();
                _logsDirectory = GalviVoRuntimePaths.GetLogsDirectory();
                // The name uses local time to the second, so two processes started in the same
                // second append to one file.
                _sessionLogPath = BuildSessionLogPath();
                AppendRaw(
                    $"=== GalviVo session started {DateTime.Now:yyyy-MM-dd HH:mm:ss} ==={Environment.NewLine}" +
                    $"Player Info root: {GalviVoRuntimePaths.GetPlayerInfoRootPath()}{Environment.NewLine}");
            }
            catch
            {
                // File logging should never break gameplay.
            }
        }

        public static void EnsureInitializedForCurrentProcess()
        {
            Initialize();
        }

        public static void WriteDiagnostic(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            Initialize();
            AppendRaw($"[Diagnostic] {message}{Environment.NewLine}");
        }

        /// <summary>
        /// Formats one entry as a millisecond local timestamp, the log type and the message, then
        /// the stack trace with trailing whitespace trimmed when present; a null message gives an
        /// empty entry.
        /// </summary>
        private static void HandleLogMessageReceived(string condition, string stackTrace, UnityEngine.LogType type)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(256);
            builder
                .Append('[')
                .Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                .Append("] [")
                .Append(type)
                .Append("] ")
                .AppendLine(condition ?? string.Empty);

            if (!string.IsNullOrWhiteSpace(stackTrace))
            {
                builder.AppendLine(stackTrace.TrimEnd());
            }

            AppendRaw(builder.ToString());
        }

        /// <summary>
        /// Holding the lock across path resolution and the append keeps entries from different
        /// threads from interleaving. Paths left unset by a failed Initialize are resolved here.
        /// CreateDirectory runs on each write, so a folder deleted mid-session is recreated. Any
        /// failure drops the message.
        /// </summary>
        private static void AppendRaw(string message)
        {
            lock (SyncRoot)
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(_logsDirectory))
                    {
                        GalviVoRuntimePaths.EnsurePlayerInfoLayout();
                        _logsDirectory = GalviVoRuntimePaths.GetLogsDirectory();
                    }

                    Directory.CreateDirectory(_logsDirectory);
                    if (string.IsNullOrWhiteSpace(_sessionLogPath))
                    {
                        _sessionLogPath = BuildSessionLogPath();
                    }

                    File.AppendAllText(_sessionLogPath, message);
                }
                catch
                {
                    // Keep logging silent if the log directory is not writable.
                }
            }
        }

        private static string BuildSessionLogPath()
        {
            string logsDirectory = string.IsNullOrWhiteSpace(_logsDirectory)
                ? GalviVoRuntimePaths.GetLogsDirectory()
                : _logsDirectory;
            return Path.Combine(logsDirectory, $"galvivo-{DateTime.Now:yyyyMMdd-HHmmss}.log");
        }
    }
}
