/*
 * Keeps a save index both in memory and on disk, and stores each save's game data as its own GZip
 * file in a sibling directory named after the index file. EnsureLoaded reads and validates the
 * index lazily on the first public call. After that, every change builds a fresh collection,
 * writes it through AtomicWrite, and only then replaces the cached _collection, so a failed write
 * leaves memory matching disk. Entries handed to callers are copies whose LoadPayload delegate
 * reads the payload file on demand. Creating a save writes the payload before the index and then
 * prunes surplus autosaves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Compression;

namespace GalviVo.Game.Save
{
    /// <summary>
    /// Maintains a small JSON save index plus one GZip-compressed immutable payload per save.
    /// Index operations (delete, mark-played, listing) only touch the index file.
    /// Load-menu retrieval parses a single slot payload instead of the global save collection.
    /// </summary>
    public sealed class GameSavePersistenceService
    {
        /// <summary>
        /// Only indexes whose FormatVersion equals this value load, and new collections are written
        /// with it.
        /// </summary>
        private const int CollectionFormatVersion = 2;

        private readonly string _saveFilePath;
        private readonly string _payloadDirectory;
        private readonly JsonSerializerSettings _jsonSettings;
        /// <summary>
        /// Set once the index has been read or found absent. It stays false after a failed load, so
        /// the next call reads the file again.
        /// </summary>
        private bool _isLoaded;
        private GameSaveCollection _collection = new GameSaveCollection();

        public GameSavePersistenceService(string saveFilePath, JsonSerializerSettings jsonSettings = null)
        {
            if (string.IsNullOrWhiteSpace(saveFilePath)) throw new ArgumentException("Save file path cannot be empty.", nameof(saveFilePath));
            _saveFilePath = Path.GetFullPath(saveFilePath);
            // For "C:\saves\index.json" the payloads go to "C:\saves\index.payloads".
            _payloadDirectory = Path.Combine(
                Path.GetDirectoryName(_saveFilePath),
                Path.GetFileNameWithoutExtension(_saveFilePath) + ".payloads");
            _jsonSettings = jsonSettings ?? new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        }

        public IReadOnlyList<GameSaveSlotEntry> GetOrderedForLoadMenu()
        {
            EnsureLoaded();
            // Autosaves sort ahead of manual saves, and each group is ordered newest first by
            // creation time.
            return _collection.Saves
                .OrderBy(entry => entry.Type == "autosave" ? 0 : 1)
                .ThenByDescending(entry => entry.CreatedAtUnixMilliseconds)
                .Select(CopyForCaller)
                .ToArray();
        }

        public bool TryGetContinueEntry(out GameSaveSlotEntry entry)
        {
            EnsureLoaded();
            // When LastPlayedSaveId matches no entry, as with the empty default, the newest save
            // is chosen; an empty index returns false.
            var selected = _collection.Saves.FirstOrDefault(item => item.Id == _collection.LastPlayedSaveId)
                ?? _collection.Saves.OrderByDescending(item => item.CreatedAtUnixMilliseconds).FirstOrDefault();
            entry = selected == null ? null : CopyForCaller(selected);
            return entry != null;
        }

        public bool TryGetById(string id, out GameSaveSlotEntry entry)
        {
            EnsureLoaded();
            var selected = _collection.Saves.FirstOrDefault(item => item.Id == id);
            entry = selected == null ? null : CopyForCaller(selected);
            return entry != null;
        }

        public GameSaveSlotEntry CreateManualSave(string slotName, int gameMonth, string companyName, string payloadJson)
        {
            // int.MaxValue as the retention count keeps all existing autosaves when a manual save
            // is added.
            return CreateSave(SaveSlotType.Manual, slotName, gameMonth, companyName, payloadJson, int.MaxValue);
        }

        public GameSaveSlotEntry CreateAutosave(string slotName, int gameMonth, string companyName, string payloadJson, int autosaveRetentionCount = 4)
        {
            // Retention is clamped to at least 1 so the autosave just created is never pruned by
            // its own call.
            return CreateSave(SaveSlotType.Autosave, slotName, gameMonth, companyName, payloadJson, Math.Max(1, autosaveRetentionCount));
        }

        public bool MarkAsLastPlayed(string id)
        {
            EnsureLoaded();
            if (!_collection.Saves.Any(entry => entry.Id == id)) return false;
            // Skips the disk write when the id is already the last played save.
            if (_collection.LastPlayedSaveId == id) return true;

            // The list is copied so the cached collection stays unchanged if WriteIndex throws.
            var nextCollection = new GameSaveCollection { LastPlayedSaveId = id, Saves = _collection.Saves.ToList() };
            WriteIndex(nextCollection);
            _collection = nextCollection;
            return true;
        }

        /// <summary>
        /// Every new save, manual or autosave, becomes the last played save.
        /// </summary>
        private GameSaveSlotEntry CreateSave(SaveSlotType type, string slotName, int gameMonth, string companyName, string payloadJson, int keepAutosaves)
        {
            EnsureLoaded();
            var now = DateTimeOffset.Now;
            string id = Guid.NewGuid().ToString("N");
            // Blank slot and company names fall back to defaults and other names are trimmed,
            // GameMonth is clamped to zero or more, and the payload file name is derived from the
            // id, which EnsureLoaded checks on reload.
            var created = new GameSaveSlotEntry
            {
                Id = id,
                Type = type == SaveSlotType.Autosave ? "autosave" : "manual",
                SlotName = string.IsNullOrWhiteSpace(slotName) ? "Unnamed Save" : slotName.Trim(),
                CreatedAtIso = now.ToString("yyyy-MM-dd HH:mm:ss"),
                CreatedAtUnixMilliseconds = now.ToUnixTimeMilliseconds(),
                GameMonth = Math.Max(0, gameMonth),
                CompanyName = string.IsNullOrWhiteSpace(companyName) ? "Player Company" : companyName.Trim(),
                PayloadFile = id + ".json.gz"
            };

            var nextCollection = new GameSaveCollection
            {
                LastPlayedSaveId = id,
                Saves = _collection.Saves.Concat(new[] { created }).ToList()
            };
            // Reverse before the stable descending sort makes later-appended entries win ties on
            // the same millisecond. Example with keepAutosaves 4: four autosaves plus the new one
            // make five, and the oldest by CreatedAtUnixMilliseconds is dropped.
            var retainedIds = new HashSet<string>(
                nextCollection.Saves.AsEnumerable().Reverse().Where(entry => entry.Type == "autosave")
                    .OrderByDescending(entry => entry.CreatedAtUnixMilliseconds).Take(keepAutosaves).Select(entry => entry.Id),
                StringComparer.Ordinal);
            // Captured before RemoveAll so their payload files can still be deleted after the
            // index is committed.
            var deletedEntries = nextCollection.Saves.Where(entry => entry.Type == "autosave" && !retainedIds.Contains(entry.Id)).ToArray();
            nextCollection.Saves.RemoveAll(entry => entry.Type == "autosave" && !retainedIds.Contains(entry.Id));

            // The payload is written before the index so the index never names an unwritten
            // payload. If the index write fails, the new payload is removed and the error
            // rethrown.
            string payloadPath = PayloadPath(created);
            WritePayload(payloadPath, payloadJson ?? string.Empty);
            try { WriteIndex(nextCollection); }
            catch { TryDelete(payloadPath); throw; }
            _collection = nextCollection;
            // Pruned payloads are deleted only after the new index is on disk. A failed delete
            // leaves an unreferenced file and does not fail the save.
            foreach (var entry in deletedEntries) TryDelete(PayloadPath(entry));

            var returned = CopyForCaller(created);
            // Only the copy returned from a create carries PayloadJson; other copies expose the
            // payload through LoadPayload.
            returned.PayloadJson = payloadJson ?? string.Empty;
            return returned;
        }

        /// <summary>
        /// The copy keeps caller edits away from the cached entries. LoadPayload reads the file
        /// each time it is invoked and throws if the payload file is missing or is not valid GZip.
        /// </summary>
        private GameSaveSlotEntry CopyForCaller(GameSaveSlotEntry source)
        {
            return new GameSaveSlotEntry
            {
                Id = source.Id,
                Type = source.Type,
                SlotName = source.SlotName,
                CreatedAtIso = source.CreatedAtIso,
                CreatedAtUnixMilliseconds = source.CreatedAtUnixMilliseconds,
                GameMonth = source.GameMonth,
                CompanyName = source.CompanyName,
                PayloadFile = source.PayloadFile,
                LoadPayload = () => ReadPayload(source)
            };
        }

        private string PayloadPath(GameSaveSlotEntry entry) { return Path.Combine(_payloadDirectory, entry.PayloadFile); }

        private string ReadPayload(GameSaveSlotEntry entry)
        {
            // The decoder throws on invalid UTF-8 instead of substituting characters.
            using (var file = new FileStream(PayloadPath(entry), FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var gzip = new GZipStream(file, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, new UTF8Encoding(false, true)))
                return reader.ReadToEnd();
        }

        private static void WritePayload(string path, string payload)
        {
            AtomicWrite(path, stream =>
            {
                // leaveOpen keeps the FileStream open after the GZip footer is written, so
                // AtomicWrite can still flush it to disk.
                using (var gzip = new GZipStream(stream, CompressionLevel.Optimal, leaveOpen: true))
                using (var writer = new StreamWriter(gzip, new UTF8Encoding(false, true)))
                    writer.Write(payload);
            });
        }

        private void WriteIndex(GameSaveCollection collection)
        {
            // Serializing before AtomicWrite means a serialization failure creates no temporary
            // file.
            string json = JsonConvert.SerializeObject(collection, Formatting.None, _jsonSettings);
            AtomicWrite(_saveFilePath, stream =>
            {
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true))
                    writer.Write(json);
            });
        }

        /// <summary>
        /// Writes to a uniquely named temporary file beside the target, flushes it through to disk,
        /// then swaps it in with File.Replace or File.Move, so readers see either the old file or
        /// the new one. The finally block removes the temporary file when any step fails; after a
        /// successful swap that file no longer exists.
        /// </summary>
        private static void AtomicWrite(string path, Action<FileStream> write)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temporaryPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                using (var stream = new FileStream(temporaryPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    write(stream);
                    stream.Flush(true);
                }
                if (File.Exists(path)) File.Replace(temporaryPath, path, null);
                else File.Move(temporaryPath, path);
            }
            finally { TryDelete(temporaryPath); }
        }

        /// <summary>
        /// Swallows I/O and permission errors only; any other exception propagates.
        /// </summary>
        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        private void EnsureLoaded()
        {
            if (_isLoaded) return;
            // A missing index counts as an empty collection, and nothing is written until the
            // first change.
            if (!File.Exists(_saveFilePath)) { _isLoaded = true; return; }
            // Only JSON errors are wrapped below; the InvalidDataException thrown by the explicit
            // checks passes through unchanged.
            try
            {
                var root = JObject.Parse(File.ReadAllText(_saveFilePath));
                // The version and required fields are checked on the raw JObject before
                // deserializing, so an older index fails with a clear message instead of loading
                // with defaults.
                if (root["FormatVersion"]?.Type != JTokenType.Integer || root.Value<int>("FormatVersion") != CollectionFormatVersion)
                    throw new InvalidDataException("Unsupported save collection format. This version requires save index format 2; older saves cannot be loaded.");
                if (!(root["Saves"] is JArray) || root["LastPlayedSaveId"]?.Type != JTokenType.String)
                    throw new InvalidDataException("The save index is incomplete or invalid.");
                var collection = root.ToObject<GameSaveCollection>(JsonSerializer.Create(_jsonSettings)) ?? throw new InvalidDataException("The save index is empty.");
                var ids = new HashSet<string>(StringComparer.Ordinal);
                foreach (var entry in collection.Saves)
                {
                    // Ids must be in lowercase 32-digit "N" Guid form, since the round trip
                    // through ToString rejects other casing, and must be unique. The payload name
                    // must equal the id plus ".json.gz", which keeps PayloadPath inside the
                    // payload directory.
                    if (entry == null || !Guid.TryParseExact(entry.Id, "N", out var parsed) || entry.Id != parsed.ToString("N")
                        || !ids.Add(entry.Id) || entry.PayloadFile != entry.Id + ".json.gz" || (entry.Type != "manual" && entry.Type != "autosave"))
                        throw new InvalidDataException("The save index contains an invalid slot or payload path.");
                }
                _collection = collection;
                _isLoaded = true;
            }
            catch (JsonException error) { throw new InvalidDataException("The save index is corrupt or unsupported.", error); }
        }

        /// <summary>
        /// Serialized as the root object of the index file.
        /// </summary>
        private sealed class GameSaveCollection
        {
            public int FormatVersion { get; set; } = CollectionFormatVersion;
            public string LastPlayedSaveId { get; set; } = string.Empty;
            public List<GameSaveSlotEntry> Saves { get; set; } = new List<GameSaveSlotEntry>();
        }
    }
}
