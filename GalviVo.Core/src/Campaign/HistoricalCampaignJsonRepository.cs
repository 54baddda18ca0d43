/*
 * Loads a historical campaign from a JSON file or string into a HistoricalCampaignService. The
 * JSON must be an object with an Events array. Newtonsoft.Json deserialises it, ignoring unknown
 * members and null values, and a missing or empty array is rejected before the service validates
 * and schedules the events. LoadFromFile wraps I/O, access, JSON and invalid-operation failures in
 * one InvalidOperationException naming the path. TryLoadFromFile turns any exception into a false
 * result carrying its message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GalviVo.Core.Campaign
{
    public sealed class HistoricalCampaignJsonRepository
    {
        private readonly JsonSerializerSettings _serializerSettings;

        public HistoricalCampaignJsonRepository()
        {
            _serializerSettings = CreateDefaultJsonSettings();
        }

        public HistoricalCampaignService LoadFromFile(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("JSON path cannot be empty.", nameof(path));
            }

            try
            {
                string json = File.ReadAllText(path);
                return LoadFromJson(json);
            }
            catch (Exception exception)
                when (exception is IOException
                      || exception is UnauthorizedAccessException
                      || exception is InvalidOperationException
                      || exception is JsonException)
            {
                // LoadFromJson throws InvalidOperationException when there are no events, so that
                // case is also rewrapped with the path. The ArgumentException from a blank file is
                // not in the filter and escapes unwrapped.
                throw new InvalidOperationException(
                    $"Failed to load historical campaign from '{path}': {exception.Message}",
                    exception);
            }
        }

        public HistoricalCampaignService LoadFromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentException("JSON payload cannot be empty.", nameof(json));
            }

            HistoricalCampaignEnvelope? envelope = JsonConvert.DeserializeObject<HistoricalCampaignEnvelope>(
                json,
                _serializerSettings);

            // Catches both a document that deserialises to null, such as the literal null, and an
            // object without any events.
            if (envelope?.Events == null || envelope.Events.Count == 0)
            {
                throw new InvalidOperationException("Historical campaign JSON did not contain any events.");
            }

            return new HistoricalCampaignService(envelope.Events);
        }

        public bool TryLoadFromFile(
            string path,
            out HistoricalCampaignService? service,
            out string errorMessage)
        {
            service = null;
            errorMessage = string.Empty;

            try
            {
                service = LoadFromFile(path);
                return true;
            }
            catch (Exception exception)
            {
                // Catches every exception, including the ArgumentException for a blank path, so
                // callers get false rather than a throw.
                errorMessage = exception.Message;
                return false;
            }
        }

        private static JsonSerializerSettings CreateDefaultJsonSettings()
        {
            return new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore
            };
        }

        private sealed class HistoricalCampaignEnvelope
        {
            public List<HistoricalCampaignEventDefinition> Events { get; init; } = new List<HistoricalCampaignEventDefinition>();
        }
    }
}
