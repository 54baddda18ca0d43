/*
 * Turns airframe definition JSON, read from a file or passed as a string, into an
 * AirframeDefinitionRepository. Newtonsoft.Json deserializes the text into a private envelope, so
 * the payload must be an object whose Definitions array holds the entries. A missing or empty
 * array is rejected here. The repository constructor then runs each entry's Validate and the
 * duplicate-id checks. Callers can supply serializer settings; otherwise the defaults ignore
 * unknown members and null values and accept enum values written as names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using GalviVo.Core.Airframes;

namespace GalviVo.Core.Data;

public sealed class JsonAirframeDefinitionRepository
{
    private readonly JsonSerializerSettings _serializerSettings;

    public JsonAirframeDefinitionRepository(JsonSerializerSettings serializerSettings = null)
    {
        _serializerSettings = serializerSettings ?? CreateDefaultJsonSettings();
    }

    public AirframeDefinitionRepository LoadFromFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new ArgumentException("JSON path cannot be empty.", nameof(path));
        }

        // File.ReadAllText lets file-system exceptions, such as a missing file, propagate
        // unchanged.
        var json = File.ReadAllText(path);
        return LoadFromJson(json);
    }

    public AirframeDefinitionRepository LoadFromJson(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            throw new ArgumentException("JSON payload cannot be empty.", nameof(json));
        }

        var envelope = JsonConvert.DeserializeObject<AirframeDefinitionEnvelope>(json, _serializerSettings);

        // Covers a null result from deserializing a literal null as well as an absent or empty
        // Definitions array, so callers get one clear error instead of the repository's empty-list
        // exception.
        if (envelope?.Definitions == null || envelope.Definitions.Count == 0)
        {
            throw new InvalidOperationException("Airframe definitions JSON did not contain any entries.");
        }

        return new AirframeDefinitionRepository(envelope.Definitions);
    }

    private static JsonSerializerSettings CreateDefaultJsonSettings()
    {
        var settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore
        };

        // StringEnumConverter lets enum-typed properties in the JSON be written as their names.
        settings.Converters.Add(new StringEnumConverter());
        return settings;
    }

    private sealed class AirframeDefinitionEnvelope
    {
        /// <summary>
        /// The initializer gives an empty list when the JSON has no Definitions member, which the
        /// emptiness check above then rejects.
        /// </summary>
        public List<AirframeDefinition> Definitions { get; init; } = new();
    }
}
