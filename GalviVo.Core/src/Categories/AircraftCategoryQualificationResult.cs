/*
 * One category's qualification outcome, with its display name and unmet requirements.
 */
using System.Collections.Generic;

namespace GalviVo.Core.Categories;

public sealed record AircraftCategoryQualificationResult(
    AircraftCategory Category,
    string DisplayName,
    bool IsQualified,
    IReadOnlyList<string> UnmetRequirements);
