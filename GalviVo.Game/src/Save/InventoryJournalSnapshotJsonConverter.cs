/*
 * Converts an InventoryJournalSnapshot to and from a compact JSON object of positional arrays.
 * WriteJson first walks movements and services to build the context table, then writes the
 * version, the months, the table and one row per movement, service and decision. ReadJson checks
 * the version, rebuilds the context table first, and resolves each row's context index against it.
 * Column order in each row is the contract between the two methods, so a column change in one
 * needs the same change in the other. Every value is type-checked on read, and any mismatch
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GalviVo.Core.Fleet;

namespace GalviVo.Game.Save
{
    /// <summary>
    /// Stores inventory history in tuple columns and a shared context table. Each context is written once
    /// and referenced from movements and services by its index in the table.
    /// </summary>
    public sealed class InventoryJournalSnapshotJsonConverter : JsonConverter
    {
        /// <summary>
        /// Written as "v" and compared exactly on read, so any other version is rejected.
        /// </summary>
        private const int WireVersion = 2;
        public override bool CanConvert(Type objectType) { return objectType == typeof(InventoryJournalSnapshot); }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null) { writer.WriteNull(); return; }
            var journal = (InventoryJournalSnapshot)value;
            var contexts = new List<InventoryContext>();
            var contextIds = new Dictionary<InventoryContext, int>();
            // These passes fill the table in order of first appearance, movements before services,
            // so the "c" array is complete before any row that refers to it is written.
            foreach (var movement in journal.Movements) Id(movement.Context);
            foreach (var service in journal.Services) Id(service.Context);

            writer.WriteStartObject();
            Number("v", WireVersion);
            Number("f", journal.FirstTrackedMonth);
            Number("m", journal.MonthIndex);
            writer.WritePropertyName("c");
            writer.WriteStartArray();
            foreach (var context in contexts)
            {
                writer.WriteStartArray();
                writer.WriteValue(context.SourceId); writer.WriteValue(context.DesignId); writer.WriteValue(context.DesignName);
                writer.WriteValue(context.ContractId); writer.WriteValue(context.CohortId); writer.WriteValue(context.ServiceKind);
                // Fifteen columns in all; ReadJson expects this exact order and count.
                writer.WriteValue(context.RequestedAircraft); writer.WriteValue(context.FulfilledAircraft); writer.WriteValue(context.EngineCount);
                writer.WriteValue(context.PartsPerEngine); writer.WriteValue(context.ServiceIntervalHours); writer.WriteValue(context.FlightHours);
                writer.WriteValue(context.EngineHours); writer.WriteValue(context.EngineGroupId); writer.WriteValue(context.ServiceLaborMultiplier);
                writer.WriteEndArray();
            }
            writer.WriteEndArray();
            writer.WritePropertyName("u");
            writer.WriteStartArray();
            foreach (var movement in journal.Movements)
            {
                writer.WriteStartArray();
                writer.WriteValue(movement.Sequence); writer.WriteValue(movement.MonthIndex); writer.WriteValue(movement.ItemId);
                writer.WriteValue(movement.Before); writer.WriteValue(movement.Change); writer.WriteValue(movement.After);
                // The context index sits between Cost and Revenue, and -1 marks a movement without
                // a context.
                writer.WriteValue(movement.Reason); writer.WriteValue(movement.Cost); writer.WriteValue(Id(movement.Context));
                writer.WriteValue(movement.Revenue); writer.WriteValue(movement.CostIsEstimated);
                writer.WriteEndArray();
            }
            writer.WriteEndArray();
            writer.WritePropertyName("s");
            writer.WriteStartArray();
            foreach (var service in journal.Services)
            {
                writer.WriteStartArray();
                writer.WriteValue(service.Sequence); writer.WriteValue(service.MonthIndex); writer.WriteValue(service.ItemId);
                writer.WriteValue(service.RequestedAircraft); writer.WriteValue(service.FulfilledAircraft); writer.WriteValue(service.UnitsPerAircraft);
                // Column 6 is the context index, and ReadJson requires a valid one for services.
                writer.WriteValue(Id(service.Context)); writer.WriteValue(service.Reason); writer.WriteValue(service.Revenue);
                writer.WriteValue(service.ProductionCost); writer.WriteValue(service.ServiceLaborCost);
                writer.WriteEndArray();
            }
            writer.WriteEndArray();
            writer.WritePropertyName("d");
            writer.WriteStartArray();
            foreach (var decision in journal.Decisions)
            {
                writer.WriteStartArray();
                // Decisions carry no context and are written as ten columns.
                writer.WriteValue(decision.MonthIndex); writer.WriteValue(decision.ItemId); writer.WriteValue(decision.SiteId);
                writer.WriteValue(decision.OpeningStock); writer.WriteValue(decision.Target); writer.WriteValue(decision.Requested);
                writer.WriteValue(decision.AllocationPercent); writer.WriteValue(decision.AvailableManDays); writer.WriteValue(decision.Produced);
                writer.WriteValue(decision.Reason);
                writer.WriteEndArray();
            }
            writer.WriteEndArray(); writer.WriteEndObject();

            // Hands out table indices in first-seen order, and contexts the dictionary treats as
            // equal share one row. Example: movements with contexts A, null, A and a service with
            // B produce the table [A, B] and references 0, -1, 0 and 1.
            int Id(InventoryContext context) {
                if (context == null) return -1;
                if (contextIds.TryGetValue(context, out int existing)) return existing;
                int id = contexts.Count; contextIds.Add(context, id); contexts.Add(context); return id;
            }
            void Number(string name, int number) { writer.WritePropertyName(name); writer.WriteValue(number); }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var root = JObject.Load(reader);
            // The version must be an integer token equal to WireVersion, so a missing or string
            // "v" is rejected too.
            if (root["v"]?.Type != JTokenType.Integer || root.Value<int>("v") != WireVersion)
                throw new JsonSerializationException("Unsupported inventory journal wire format; version 2 is required.");
            // The context table is materialized into an array before any rows are read, so Context
            // can resolve indices by position.
            var contexts = Array(root["c"], "context table").Select(token =>
            {
                var row = Row(token, 15);
                return new InventoryContext
                {
                    SourceId = Text(row[0]), DesignId = Text(row[1]), DesignName = Text(row[2]), ContractId = Text(row[3]),
                    CohortId = Text(row[4]), ServiceKind = Text(row[5]), RequestedAircraft = Integer(row[6]),
                    FulfilledAircraft = Integer(row[7]), EngineCount = Integer(row[8]), PartsPerEngine = Integer(row[9]),
                    ServiceIntervalHours = Integer(row[10]), FlightHours = Number(row[11]), EngineHours = Number(row[12]),
                    EngineGroupId = Text(row[13]), ServiceLaborMultiplier = Number(row[14])
                };
            }).ToArray();
            var result = new InventoryJournalSnapshot
            {
                FirstTrackedMonth = Integer(root["f"]), MonthIndex = Integer(root["m"])
            };
            foreach (var token in Array(root["u"], "movements"))
            {
                // Row rejects any row whose length differs from the expected count, so extra or
                // missing columns fail instead of shifting values.
                var row = Row(token, 11);
                result.Movements.Add(new InventoryMovement(
                    Long(row[0]), Integer(row[1]), Text(row[2]), Integer(row[3]), Integer(row[4]),
                    Integer(row[5]), Text(row[6]), Number(row[7]), Context(row[8])) { Revenue = Number(row[9]), CostIsEstimated = Boolean(row[10]) });
            }
            foreach (var token in Array(root["s"], "services"))
            {
                var row = Row(token, 11);
                // Services pass required as true, so -1 is rejected here, while a movement reads
                // -1 as no context.
                result.Services.Add(new InventoryServiceEvent(
                    Long(row[0]), Integer(row[1]), Text(row[2]), Integer(row[3]), Integer(row[4]),
                    Integer(row[5]), Context(row[6], true), Text(row[7])) { Revenue = Number(row[8]), ProductionCost = Number(row[9]), ServiceLaborCost = Number(row[10]) });
            }
            foreach (var token in Array(root["d"], "decisions"))
            {
                var row = Row(token, 10);
                result.Decisions.Add(new InventoryProductionDecision(
                    Integer(row[0]), Text(row[1]), Text(row[2]), Integer(row[3]), Integer(row[4]),
                    Integer(row[5]), Integer(row[6]), Number(row[7]), Integer(row[8]), Text(row[9])));
            }
            return result;

            // Returns null only for -1 when the context is not required; any other value outside
            // the table throws. Example with two contexts: 0 and 1 resolve, while 2 and -2 throw.
            InventoryContext Context(JToken token, bool required = false) {
                int id = Integer(token);
                if (id == -1 && !required) return null;
                if (id < 0 || id >= contexts.Length) throw new JsonSerializationException("Invalid inventory context reference.");
                return contexts[id];
            }
        }

        /// <summary>
        /// Throws on a missing or non-array token and names the field in the message.
        /// </summary>
        private static JArray Array(JToken token, string field) { return token as JArray ?? throw new JsonSerializationException("Missing or invalid inventory " + field + "."); }
        private static JArray Row(JToken token, int length) { var row = Array(token, "row"); if (row.Count != length) throw new JsonSerializationException("Invalid inventory row length."); return row; }
        /// <summary>
        /// The checked cast throws OverflowException, not JsonSerializationException, for integers
        /// outside the int range.
        /// </summary>
        private static int Integer(JToken token) { return checked((int)Long(token)); }
        /// <summary>
        /// Only integer tokens pass, so a float such as 3.0 is rejected, and a missing token is
        /// rejected as well.
        /// </summary>
        private static long Long(JToken token) { if (token == null || token.Type != JTokenType.Integer) throw new JsonSerializationException("Expected an integer in the inventory journal."); return token.Value<long>(); }
        private static string Text(JToken token) { if (token.Type != JTokenType.String) throw new JsonSerializationException("Expected a string in the inventory journal."); return token.Value<string>(); }
        /// <summary>
        /// Accepts both integer and float tokens and converts either to double.
        /// </summary>
        private static double Number(JToken token) { if (token.Type != JTokenType.Float && token.Type != JTokenType.Integer) throw new JsonSerializationException("Expected a number in the inventory journal."); return token.Value<double>(); }
        /// <summary>
        /// Only true or false tokens pass; numbers such as 0 or 1 are rejected.
        /// </summary>
        private static bool Boolean(JToken token) { if (token.Type != JTokenType.Boolean) throw new JsonSerializationException("Expected a boolean in the inventory journal."); return token.Value<bool>(); }
    }
}
