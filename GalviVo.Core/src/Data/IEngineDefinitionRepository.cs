/*
 * Looks up one engine definition by string id, where the result may be null, or returns all of
 * them.
 */
using System.Collections.Generic;
using GalviVo.Core.Engines;

namespace GalviVo.Core.Data;

public interface IEngineDefinitionRepository
{
    EngineDefinition? GetById(string id);
    IReadOnlyCollection<EngineDefinition> GetAll();
}
