/*
 * Works out the game's build root from Unity's data path and keeps a Player Info folder beneath
 * it. That folder holds Saves, Generated Assets, Logs, Cache and Temp subfolders plus a README.
 * The directory getters, GetSaveFilePath and GetGeneratedAssetPath create the whole layout before
 * returning, so callers get paths that exist, at the cost of filesystem work on each call.
 * GetPlayerInfoRootPath and GetBuildRootPath only compute paths. Overloads taking a buildRootPath
 * use that root instead of the resolved one.
 */
using System.IO;
using UnityEngine;

namespace GalviVo.Game.RuntimeData
{
    public static class GalviVoRuntimePaths
    {
        public const string PlayerInfoFolderName = "Player Info";
        public const string SavesFolderName = "Saves";
        public const string GeneratedAssetsFolderName = "Generated Assets";
        public const string LogsFolderName = "Logs";
        public const string CacheFolderName = "Cache";
        public const string TempFolderName = "Temp";
        public const string ReadmeFileName = "README.txt";

        public static string GetPlayerInfoRootPath()
        {
            return ResolvePlayerInfoRootPath();
        }

        /// <summary>
        /// Throws IOException for a null or blank root; a relative root is made absolute against
        /// the current directory.
        /// </summary>
        public static string GetPlayerInfoRootPath(string buildRootPath)
        {
            return Path.Combine(NormalizeBuildRootPath(buildRootPath), PlayerInfoFolderName);
        }

        public static string GetSavesDirectory()
        {
            EnsurePlayerInfoLayout();
            return Path.Combine(ResolvePlayerInfoRootPath(), SavesFolderName);
        }

        public static string GetGeneratedAssetsDirectory()
        {
            EnsurePlayerInfoLayout();
            return Path.Combine(ResolvePlayerInfoRootPath(), GeneratedAssetsFolderName);
        }

        public static string GetGeneratedAssetsDirectory(string buildRootPath)
        {
            EnsurePlayerInfoLayout(buildRootPath);
            return Path.Combine(GetPlayerInfoRootPath(buildRootPath), GeneratedAssetsFolderName);
        }

        public static string GetLogsDirectory()
        {
            EnsurePlayerInfoLayout();
            return Path.Combine(ResolvePlayerInfoRootPath(), LogsFolderName);
        }

        public static string GetLogsDirectory(string buildRootPath)
        {
            EnsurePlayerInfoLayout(buildRootPath);
            return Path.Combine(GetPlayerInfoRootPath(buildRootPath), LogsFolderName);
        }

        public static string GetCacheDirectory()
        {
            EnsurePlayerInfoLayout();
            return Path.Combine(ResolvePlayerInfoRootPath(), CacheFolderName);
        }

        public static string GetTempDirectory()
        {
            EnsurePlayerInfoLayout();
            return Path.Combine(ResolvePlayerInfoRootPath(), TempFolderName);
        }

        /// <summary>
        /// fileName is not checked, and under Path.Combine an absolute fileName replaces the Saves
        /// directory entirely.
        /// </summary>
        public static string GetSaveFilePath(string fileName)
        {
            return Path.Combine(GetSavesDirectory(), fileName);
        }

        public static string GetGeneratedAssetPath(string fileName)
        {
            return Path.Combine(GetGeneratedAssetsDirectory(), fileName);
        }

        public static string GetBuildRootPath()
        {
            return ResolveBuildRootPath();
        }

        public static void EnsurePlayerInfoLayout()
        {
            EnsurePlayerInfoLayout(ResolveBuildRootPath());
        }

        /// <summary>
        /// The root is created first, then the subfolders under it. CreateDirectory does nothing
        /// for folders that already exist, so the call can be repeated, and any I/O error
        /// propagates to the caller.
        /// </summary>
        public static void EnsurePlayerInfoLayout(string buildRootPath)
        {
            string root = EnsureDirectory(GetPlayerInfoRootPath(buildRootPath));
            EnsureDirectory(Path.Combine(root, SavesFolderName));
            EnsureDirectory(Path.Combine(root, GeneratedAssetsFolderName));
            EnsureDirectory(Path.Combine(root, LogsFolderName));
            EnsureDirectory(Path.Combine(root, CacheFolderName));
            EnsureDirectory(Path.Combine(root, TempFolderName));
            EnsureReadme(root);
        }

        private static string ResolvePlayerInfoRootPath()
        {
            return Path.Combine(ResolveBuildRootPath(), PlayerInfoFolderName);
        }

        /// <summary>
        /// In the editor this is the project folder, one level above Assets. In a player it is the
        /// folder above the data folder, or two levels above it on macOS. If no parent exists, the
        /// data path itself is returned.
        /// </summary>
        private static string ResolveBuildRootPath()
        {
            if (Application.isEditor)
            {
                return Path.GetFullPath(Path.Combine(Application.dataPath, ".."));
            }

            string dataPath = Path.GetFullPath(Application.dataPath);

            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                string contentsDirectory = Directory.GetParent(dataPath)?.FullName;
                if (!string.IsNullOrWhiteSpace(contentsDirectory))
                {
                    string bundleRootDirectory = Directory.GetParent(contentsDirectory)?.FullName;
                    if (!string.IsNullOrWhiteSpace(bundleRootDirectory))
                    {
                        return bundleRootDirectory;
                    }
                }
            }

            string parentDirectory = Directory.GetParent(dataPath)?.FullName;
            if (!string.IsNullOrWhiteSpace(parentDirectory))
            {
                return parentDirectory;
            }

            return dataPath;
        }

        /// <summary>
        /// Returns its argument so the root can be created and captured in one step.
        /// </summary>
        private static string EnsureDirectory(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }

        private static string NormalizeBuildRootPath(string buildRootPath)
        {
            if (string.IsNullOrWhiteSpace(buildRootPath))
            {
                throw new System.IO.IOException("Build root path cannot be empty.");
            }

            return System.IO.Path.GetFullPath(buildRootPath);
        }

        private static void EnsureReadme(string root)
        {
            string readmePath = Path.Combine(root, ReadmeFileName);
            const string readmeContent =
                "This folder stores GalviVo runtime data.\n" +
                "It is safe to delete. The game will recreate saves, logs, and generated files.\n" +
                "Deleting it resets saves and forces generated outputs to be rebuilt.\n";

            // The README is rewritten only when missing or different, so an edited copy is
            // restored but an unchanged one is not rewritten on every call.
            if (!File.Exists(readmePath) || File.ReadAllText(readmePath) != readmeContent)
            {
                File.WriteAllText(readmePath, readmeContent);
            }
        }
    }
}
