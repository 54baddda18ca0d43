/*
 * Turns engine definition JSON, read from a file or passed as a string, into an
 * EngineDefinitionRepository. Newtonsoft.Json deserializes the text into a private envelope, so
 * the payload must be an object whose Definitions array lists the entries. A missing or empty
 * array is rejected here. The repository constructor then runs each entry's Validate and the
 * duplicate-id checks. Callers can pass their own serializer settings; otherwise the defaults
 * ignore unknown members and null values and accept enum names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GalviVo.Core.Engines;

namespace GalviVo.Core.Data;

public sealed class JsonEngineDefinitionRepository
{
    private readonly JsonSerializerSettings _serializerSettings;

    public JsonEngineDefinitionRepository(JsonSerializerSettings serializerSettings = null)
    {
        _serializerSettings = serializerSettings ?? CreateDefaultJsonSettings();
    }

    public EngineDefinitionRepository LoadFromFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("JSON path cannot be empty.", nameof(path));
        }

        // Exceptions from File.ReadAllText, such as for a missing file, propagate unchanged.
        var json = File.ReadAllText(path);
        return LoadFromJson(json);
    }

    public EngineDefinitionRepository LoadFromJson(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            throw new ArgumentException("JSON payload cannot be empty.", nameof(json));
        }

        var envelope = JsonConvert.DeserializeObject<EngineDefinitionEnvelope>(json, _serializerSettings);

        // Covers a null result from a literal null payload as well as an absent or empty
        // Definitions array, before the repository constructor would reject the empty list itself.
        if (envelope?.Definitions == null || envelope.Definitions.Count == 0)
        {
            throw new InvalidOperationException("Engine definitions JSON did not contain any entries.");
        }

        return new EngineDefinitionRepository(envelope.Definitions);
    }

    private static JsonSerializerSettings CreateDefaultJsonSettings()
    {
        var settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore
        };

        // StringEnumConverter allows enum-typed properties to appear as names in the JSON.
        settings.Converters.Add(new StringEnumConverter());
        return settings;
    }

    private sealed class EngineDefinitionEnvelope
    {
        /// <summary>
        /// An absent Definitions member leaves this empty list, which the emptiness check then
        /// rejects.
        /// </summary>
        public List<EngineDefinition> Definitions { get; init; } = new();
    }
}
