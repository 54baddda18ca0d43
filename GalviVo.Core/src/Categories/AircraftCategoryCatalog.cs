/*
 * Holds the fixed set of aircraft category profiles, built once from the balance table's category
 * entries. They are exposed both as an ordered list and as a lookup by category. Year-specific
 * profiles are derived on each request from the base profile through the type-requirement balance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalviVo.Core.Balance;

namespace GalviVo.Core.Categories;

public static class AircraftCategoryCatalog
{
    /// <summary>
    /// Static field initializers run in textual order, so this list must stay declared above
    /// ProfilesByCategory, which reads it.
    /// </summary>
    private static readonly IReadOnlyList<AircraftCategoryProfile> Profiles = BuildProfiles();

    /// <summary>
    /// ToDictionary throws on a repeated key, so each category may appear only once among the
    /// balance table's entries.
    /// </summary>
    private static readonly IReadOnlyDictionary<AircraftCategory, AircraftCategoryProfile> ProfilesByCategory =
        new ReadOnlyDictionary<AircraftCategory, AircraftCategoryProfile>(
            Profiles.ToDictionary(profile => profile.Category, profile => profile));

    public static IReadOnlyList<AircraftCategoryProfile> GetAllProfiles()
    {
        return Profiles;
    }

    public static AircraftCategoryProfile GetProfile(AircraftCategory category)
    {
        if (!ProfilesByCategory.TryGetValue(category, out AircraftCategoryProfile profile))
        {
            throw new KeyNotFoundException($"Aircraft category profile for '{category}' was not found.");
        }

        return profile;
    }

    public static AircraftCategoryProfile GetProfileForYear(AircraftCategory category, int year, int playerYearOffset = 0)
    {
        return TypeRequirementBalance.CreateYearAdjustedProfile(GetProfile(category), year, playerYearOffset);
    }

    private static IReadOnlyList<AircraftCategoryProfile> BuildProfiles()
    {
        return Array.AsReadOnly(PlaneDesignerBalance.CategoryEntries
            .Select(entry => entry.ToProfile())
            .ToArray());
    }
}
