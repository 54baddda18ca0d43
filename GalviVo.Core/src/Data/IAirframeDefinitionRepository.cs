/*
 * Looks up one airframe definition by string id, where the result may be null, or returns all of
 * them.
 */
using System.Collections.Generic;
using GalviVo.Core.Airframes;

namespace GalviVo.Core.Data;

public interface IAirframeDefinitionRepository
{
    AirframeDefinition? GetById(string id);
    IReadOnlyCollection<AirframeDefinition> GetAll();
}
