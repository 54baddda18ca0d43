/*
 * Builds an in-memory lookup of engine definitions keyed by Id, where case is ignored when ids are
 * compared. The constructor validates each definition and rejects null entries, duplicate ids and
 * an empty list. A constructed repository therefore holds at least one definition that passed
 * Validate. GetById throws for a blank or unknown id instead of returning null. GetAll returns a
 * snapshot array of the stored definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Engines;

namespace GalviVo.Core.Data;

public sealed class EngineDefinitionRepository : IEngineDefinitionRepository
{
    private readonly Dictionary<string, EngineDefinition> _definitionsById;

    public EngineDefinitionRepository(IEnumerable<EngineDefinition> definitions)
    {
        if (definitions == null)
        {
            throw new ArgumentNullException(nameof(definitions));
        }

        // With ordinal ignore-case comparison, ids differing only by case count as duplicates, and
        // either spelling resolves to the same entry.
        _definitionsById = new Dictionary<string, EngineDefinition>(StringComparer.OrdinalIgnoreCase);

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
                throw new ArgumentException($"Duplicate engine definition id '{definition.Id}'.", nameof(definitions));
            }
        }

        if (_definitionsById.Count == 0)
        {
            throw new ArgumentException("At least one engine definition is required.", nameof(definitions));
        }
    }

    public EngineDefinition GetById(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new ArgumentException("Definition id cannot be empty.", nameof(id));
        }

        if (!_definitionsById.TryGetValue(id, out var definition))
        {
            throw new KeyNotFoundException($"Engine definition '{id}' was not found.");
        }

        return definition;
    }

    public IReadOnlyCollection<EngineDefinition> GetAll()
    {
        // ToArray copies the values, so the returned collection cannot be used to change the
        // dictionary.
        return _definitionsById.Values.ToArray();
    }
}
