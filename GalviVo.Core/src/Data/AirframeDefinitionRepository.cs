/*
 * Builds an in-memory lookup of airframe definitions keyed by Id, where case is ignored when ids
 * are compared. The constructor validates each definition and rejects null entries, duplicate ids
 * and an empty list. A constructed repository therefore holds at least one definition that passed
 * Validate. GetById throws for a blank or unknown id rather than returning null. GetAll hands out
 * a snapshot array of the stored definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Airframes;

namespace GalviVo.Core.Data;

public sealed class AirframeDefinitionRepository : IAirframeDefinitionRepository
{
    private readonly Dictionary<string, AirframeDefinition> _definitionsById;

    public AirframeDefinitionRepository(IEnumerable<AirframeDefinition> definitions)
    {
        if (definitions == null)
        {
            throw new ArgumentNullException(nameof(definitions));
        }

        // Ordinal ignore-case comparison makes "A320" and "a320" collide as duplicates, and lets
        // either spelling find the same entry in GetById.
        _definitionsById = new Dictionary<string, AirframeDefinition>(StringComparer.OrdinalIgnoreCase);

        foreach (var definition in definitions)
        {
            if (definition == null)
            {
                throw new ArgumentException("Definition list cannot contain null entries.", nameof(definitions));
            }

            // Validation runs before the id is used as a key, so an invalid definition throws
            // before anything is stored.
            definition.Validate();

            if (!_definitionsById.TryAdd(definition.Id, definition))
            {
                throw new ArgumentException($"Duplicate airframe definition id '{definition.Id}'.", nameof(definitions));
            }
        }

        // This check catches an empty sequence, since the loop has already thrown for nulls and
        // duplicates.
        if (_definitionsById.Count == 0)
        {
            throw new ArgumentException("At least one airframe definition is required.", nameof(definitions));
        }
    }

    public AirframeDefinition GetById(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new ArgumentException("Definition id cannot be empty.", nameof(id));
        }

        if (!_definitionsById.TryGetValue(id, out var definition))
        {
            throw new KeyNotFoundException($"Airframe definition '{id}' was not found.");
        }

        return definition;
    }

    public IReadOnlyCollection<AirframeDefinition> GetAll()
    {
        // ToArray copies the values, so callers cannot change the dictionary through the returned
        // collection.
        return _definitionsById.Values.ToArray();
    }
}
