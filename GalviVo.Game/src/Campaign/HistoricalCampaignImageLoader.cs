/*
 * Resolves an event title to a texture by trying several spellings of the title as file names
 * across a fixed list of folders. If none exists, it falls back to a case-insensitive listing of
 * each folder and then to recursive scans of broader roots. LoadForTitle trims the title, checks
 * the cache, and passes the names built by BuildCandidateBaseNames to TryLoadTexture. Only
 * successful loads are cached, so a title with no image is searched for again on every call, while
 * its warning is logged once through _loggedMissingTitles. Textures decoded by LoadTextureFromPath
 * belong to the instance cache until Dispose destroys them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GalviVo.Game.Campaign
{
    /// <summary>
    /// Loads historical campaign artwork from the streaming data folders at runtime, caching each
    /// texture by normalized title so repeated selections do not reload the file from disk.
    /// </summary>
    public sealed class HistoricalCampaignImageLoader : IDisposable
    {
        /// <summary>
        /// Exact-path probing appends these in order, so for each name .png is tried before .jpg
        /// and .jpg before .jpeg; the directory scans compare against them ignoring case.
        /// </summary>
        private static readonly string[] SupportedExtensions = { ".png", ".jpg", ".jpeg" };

        /// <summary>
        /// Resolve title-matched artwork at runtime. The loader tolerates common title-to-filename
        /// variants, including lowercase and hyphenated names, without requiring case-sensitive file names.
        /// </summary>
        private readonly Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>(StringComparer.Ordinal);
        /// <summary>
        /// Dispose clears this set as well, so a title already warned about can warn again after
        /// disposal.
        /// </summary>
        private readonly HashSet<string> _loggedMissingTitles = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Returns the loaded texture for <paramref name="title"/>, or null if nothing matching
        /// is found in the campaign data folders or by a recursive search of the data roots.
        /// The resulting texture is owned by this loader and destroyed on
        /// <see cref="Dispose"/>.
        /// </summary>
        public Texture2D LoadForTitle(string title)
        {
            // Null or blank titles return null without touching the cache or the warning set.
            if (string.IsNullOrWhiteSpace(title))
            {
                return null;
            }

            // Only surrounding whitespace is removed; letter case is kept, which is why the cache
            // key stays case-sensitive.
            string normalized = title.Trim();
            Texture2D cached;
            if (_cache.TryGetValue(normalized, out cached))
            {
                return cached;
            }

            Texture2D loaded = TryLoadTexture(BuildCandidateBaseNames(normalized));
            // A null result is never stored, so a miss repeats the full search, including the
            // recursive scans, on the next call.
            if (loaded != null)
            {
                _cache[normalized] = loaded;
            }
            // HashSet.Add returns false for a title already present, which limits the warning to
            // the first miss per title.
            if (loaded == null && _loggedMissingTitles.Add(normalized))
            {
                Debug.LogWarning(
                    "[Campaign] No image found for historical event title '" + normalized + "'.");
            }
            return loaded;
        }

        /// <summary>
        /// Destroys all cached textures. Safe to call multiple times.
        /// </summary>
        public void Dispose()
        {
            foreach (Texture2D texture in _cache.Values)
            {
                if (texture != null)
                {
                    UnityEngine.Object.Destroy(texture);
                }
            }
            _cache.Clear();
            _loggedMissingTitles.Clear();
        }

        /// <summary>
        /// Yields four folders in priority order: the Images subfolder before its parent, and
        /// streaming assets before the Data folder under the parent of Application.dataPath.
        /// </summary>
        private static IEnumerable<string> EnumerateSearchDirectories()
        {
            yield return Path.Combine(
                Application.streamingAssetsPath, "Data", "Campaign", "Images");
            yield return Path.Combine(
                Application.streamingAssetsPath, "Data", "Campaign");

            string projectRoot = Path.GetFullPath(Path.Combine(Application.dataPath, ".."));
            yield return Path.Combine(projectRoot, "Data", "Campaign", "Images");
            yield return Path.Combine(projectRoot, "Data", "Campaign");
        }

        /// <summary>
        /// Directory is the outer loop, then name, then extension, so every variant in the first
        /// folder is tried before any path in the next; four names and three extensions give up to
        /// 48 paths.
        /// </summary>
        private static IEnumerable<string> EnumerateCandidatePaths(IReadOnlyList<string> candidateBaseNames)
        {
            foreach (string directory in EnumerateSearchDirectories())
            {
                for (int nameIndex = 0; nameIndex < candidateBaseNames.Count; nameIndex++)
                {
                    string baseName = candidateBaseNames[nameIndex];
                    for (int extensionIndex = 0; extensionIndex < SupportedExtensions.Length; extensionIndex++)
                    {
                        yield return Path.Combine(
                            directory,
                            baseName + SupportedExtensions[extensionIndex]);
                    }
                }
            }
        }

        /// <summary>
        /// Runs three stages and returns from the first one that finds a file: exact paths from
        /// EnumerateCandidatePaths, a flat case-insensitive listing of each search folder, and
        /// finally a recursive scan of the broad roots.
        /// </summary>
        private static Texture2D TryLoadTexture(IReadOnlyList<string> candidateBaseNames)
        {
            foreach (string candidatePath in EnumerateCandidatePaths(candidateBaseNames))
            {
                if (File.Exists(candidatePath))
                {
                    return LoadTextureFromPath(candidatePath);
                }
            }

            // The flat scan finds files whose case differs from every candidate. A failure while
            // listing one folder is logged and the loop continues with the next folder.
            foreach (string directory in EnumerateSearchDirectories())
            {
                if (!Directory.Exists(directory))
                {
                    continue;
                }

                try
                {
                    string matchedPath = FindCaseInsensitiveTitleMatch(directory, candidateBaseNames);
                    if (!string.IsNullOrWhiteSpace(matchedPath))
                    {
                        return LoadTextureFromPath(matchedPath);
                    }
                }
                catch (Exception scanException)
                {
                    Debug.LogWarning(
                        "[Campaign] Failed while scanning historical event image directory '" +
                        directory + "': " + scanException.Message);
                }
            }

            // Any file under these roots with a matching base name and a supported extension
            // qualifies, whichever Directory.GetFiles returns first.
            foreach (string broadSearchRoot in EnumerateBroadSearchRoots())
            {
                if (!Directory.Exists(broadSearchRoot))
                {
                    continue;
                }

                try
                {
                    string matchedPath = FindCaseInsensitiveTitleMatchRecursive(
                        broadSearchRoot,
                        candidateBaseNames);
                    if (!string.IsNullOrWhiteSpace(matchedPath))
                    {
                        return LoadTextureFromPath(matchedPath);
                    }
                }
                catch (Exception scanException)
                {
                    Debug.LogWarning(
                        "[Campaign] Failed while recursively scanning '" +
                        broadSearchRoot + "': " + scanException.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Example: "The Fall of Rome!" becomes "the_fall_of_rome", with the trailing "!" turned
        /// into a separator and then stripped.
        /// </summary>
        public static string BuildAlternateFileName(string title)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                return "event_image";
            }

            return ToSeparatedLowercase(title.Trim(), '_');
        }

        /// <summary>
        /// For "Battle of Hastings" this yields "Battle of Hastings", "battle_of_hastings",
        /// "battle-of-hastings" and "battleofhastings". For "Rome", the three lowercase forms all
        /// equal "rome" ignoring case, so only "Rome" remains.
        /// </summary>
        private static string[] BuildCandidateBaseNames(string normalizedTitle)
        {
            var candidates = new List<string>(4);
            AddCandidateName(candidates, normalizedTitle);
            AddCandidateName(candidates, ToSeparatedLowercase(normalizedTitle, '_'));
            AddCandidateName(candidates, ToSeparatedLowercase(normalizedTitle, '-'));
            AddCandidateName(candidates, ToConcatenatedLowercase(normalizedTitle));
            return candidates.ToArray();
        }

        /// <summary>
        /// These roots are searched with SearchOption.AllDirectories, so the cost grows with
        /// everything stored beneath them.
        /// </summary>
        private static IEnumerable<string> EnumerateBroadSearchRoots()
        {
            yield return Application.streamingAssetsPath;
            yield return Application.dataPath;
            string projectRoot = Path.GetFullPath(Path.Combine(Application.dataPath, ".."));
            yield return Path.Combine(projectRoot, "Data");
        }

        /// <summary>
        /// Both the extension and the base name are compared ignoring case, so "BATTLE.PNG" matches
        /// the candidate "battle".
        /// </summary>
        private static string FindCaseInsensitiveTitleMatch(
            string directory,
            IReadOnlyList<string> candidateBaseNames)
        {
            foreach (string candidatePath in Directory.GetFiles(directory))
            {
                if (!IsSupportedExtension(Path.GetExtension(candidatePath)))
                {
                    continue;
                }

                if (MatchesCandidateBaseName(Path.GetFileNameWithoutExtension(candidatePath), candidateBaseNames))
                {
                    return candidatePath;
                }
            }

            return null;
        }

        private static string FindCaseInsensitiveTitleMatchRecursive(
            string rootDirectory,
            IReadOnlyList<string> candidateBaseNames)
        {
            // An inaccessible subfolder throws out of GetFiles, and the caller's catch then
            // abandons this whole root.
            foreach (string candidatePath in Directory.GetFiles(
                rootDirectory,
                "*.*",
                SearchOption.AllDirectories))
            {
                if (!IsSupportedExtension(Path.GetExtension(candidatePath)))
                {
                    continue;
                }

                if (MatchesCandidateBaseName(Path.GetFileNameWithoutExtension(candidatePath), candidateBaseNames))
                {
                    return candidatePath;
                }
            }

            return null;
        }

        private static bool IsSupportedExtension(string extension)
        {
            // Path.GetExtension yields an empty string for files without an extension, and those
            // files are rejected here.
            if (string.IsNullOrWhiteSpace(extension))
            {
                return false;
            }

            for (int extensionIndex = 0; extensionIndex < SupportedExtensions.Length; extensionIndex++)
            {
                if (string.Equals(
                    extension,
                    SupportedExtensions[extensionIndex],
                    StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Any read or decode problem is logged and turned into a null result instead of an
        /// exception.
        /// </summary>
        private static Texture2D LoadTextureFromPath(string candidatePath)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(candidatePath);
                // The 2x2 size is only a placeholder; LoadImage replaces the size and pixels with
                // the decoded image.
                var texture = new Texture2D(2, 2);
                if (!texture.LoadImage(bytes))
                {
                    // The placeholder is destroyed here because it never reaches the cache that
                    // Dispose cleans up.
                    UnityEngine.Object.Destroy(texture);
                    Debug.LogWarning(
                        "[Campaign] Failed to decode historical event image '" + candidatePath + "'.");
                    return null;
                }

                texture.name = "HistoricalCampaign_" +
                    Path.GetFileNameWithoutExtension(candidatePath);
                // Clamp stops edge pixels from wrapping when the image is sampled at its borders.
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = FilterMode.Bilinear;
                return texture;
            }
            catch (Exception ex)
            {
                Debug.LogWarning(
                    "[Campaign] Failed to load historical event image '" + candidatePath +
                    "': " + ex.Message);
                return null;
            }
        }

        private static bool MatchesCandidateBaseName(
            string fileNameWithoutExtension,
            IReadOnlyList<string> candidateBaseNames)
        {
            for (int candidateIndex = 0; candidateIndex < candidateBaseNames.Count; candidateIndex++)
            {
                if (string.Equals(
                    fileNameWithoutExtension,
                    candidateBaseNames[candidateIndex],
                    StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Blank results are dropped, for example the separated forms of a title made only of
        /// punctuation. When two names differ only in case, the first one added is kept.
        /// </summary>
        private static void AddCandidateName(List<string> names, string candidate)
        {
            if (string.IsNullOrWhiteSpace(candidate))
            {
                return;
            }

            for (int existingIndex = 0; existingIndex < names.Count; existingIndex++)
            {
                if (string.Equals(names[existingIndex], candidate, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            names.Add(candidate);
        }

        /// <summary>
        /// Runs of non-alphanumeric characters collapse into one separator, and separators at
        /// either end are removed. Example: "War -- &amp; Peace!" becomes "war_peace".
        /// </summary>
        private static string ToSeparatedLowercase(string value, char separator)
        {
            var segments = new List<char>(value.Length);
            bool pendingSeparator = false;
            for (int index = 0; index < value.Length; index++)
            {
                char current = value[index];
                if (char.IsLetterOrDigit(current))
                {
                    segments.Add(char.ToLowerInvariant(current));
                    pendingSeparator = false;
                    continue;
                }

                // pendingSeparator starts false, so one leading non-alphanumeric still adds a
                // separator; the first while loop below strips it.
                if (!pendingSeparator)
                {
                    segments.Add(separator);
                    pendingSeparator = true;
                }
            }

            while (segments.Count > 0 && segments[0] == separator)
            {
                segments.RemoveAt(0);
            }

            while (segments.Count > 0 && segments[segments.Count - 1] == separator)
            {
                segments.RemoveAt(segments.Count - 1);
            }

            return new string(segments.ToArray());
        }

        /// <summary>
        /// Drops every non-alphanumeric character, so "War &amp; Peace" becomes "warpeace".
        /// char.IsLetterOrDigit also keeps non-ASCII letters, which are lowercased with the
        /// invariant culture.
        /// </summary>
        private static string ToConcatenatedLowercase(string value)
        {
            var segments = new List<char>(value.Length);
            for (int index = 0; index < value.Length; index++)
            {
                char current = value[index];
                if (char.IsLetterOrDigit(current))
                {
                    segments.Add(char.ToLowerInvariant(current));
                }
            }

            return new string(segments.ToArray());
        }
    }
}
