/*
 * Checks one aircraft against every catalog profile, optionally year-adjusted, and reports for
 * each category whether it qualifies along with its unmet requirements. Both public EvaluateAll
 * overloads funnel into one private method with a nullable year, where null means the base
 * profiles. The qualified-category helpers filter that same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviVo.Core.Categories;

public sealed class AircraftCategoryQualificationEvaluator
{
    private readonly CategoryComplianceEvaluator _complianceEvaluator;

    public AircraftCategoryQualificationEvaluator()
        : this(new CategoryComplianceEvaluator())
    {
    }

    public AircraftCategoryQualificationEvaluator(CategoryComplianceEvaluator complianceEvaluator)
    {
        // The parameterless constructor supplies a fresh evaluator, and this one rejects null.
        _complianceEvaluator = complianceEvaluator ?? throw new ArgumentNullException(nameof(complianceEvaluator));
    }

    public IReadOnlyList<AircraftCategoryQualificationResult> EvaluateAll(Aircraft.Aircraft aircraft)
    {
        // A null literal converts only to int?, so this call resolves to the private overload.
        return EvaluateAll(aircraft, null, 0);
    }

    public IReadOnlyList<AircraftCategoryQualificationResult> EvaluateAll(Aircraft.Aircraft aircraft, int qualificationYear, int playerYearOffset = 0)
    {
        // Without this cast, the int argument would match this same method again and recurse
        // endlessly.
        return EvaluateAll(aircraft, (int?)qualificationYear, playerYearOffset);
    }

    private IReadOnlyList<AircraftCategoryQualificationResult> EvaluateAll(Aircraft.Aircraft aircraft, int? qualificationYear, int playerYearOffset = 0)
    {
        if (aircraft is null)
        {
            throw new ArgumentNullException(nameof(aircraft));
        }

        IReadOnlyList<AircraftCategoryProfile> profiles = AircraftCategoryCatalog.GetAllProfiles();
        var results = new List<AircraftCategoryQualificationResult>(profiles.Count);
        foreach (AircraftCategoryProfile profile in profiles)
        {
            // With a year, the profile is fetched again by category and adjusted. Without a year,
            // playerYearOffset has no effect.
            AircraftCategoryProfile effectiveProfile = qualificationYear.HasValue
                ? AircraftCategoryCatalog.GetProfileForYear(profile.Category, qualificationYear.Value, playerYearOffset)
                : profile;
            CategoryComplianceResult compliance = _complianceEvaluator.Evaluate(aircraft, effectiveProfile);
            // One result per catalog profile, in catalog order, whether or not it qualifies.
            results.Add(new AircraftCategoryQualificationResult(
                effectiveProfile.Category,
                effectiveProfile.DisplayName,
                compliance.IsCompliant,
                compliance.UnmetRequirements));
        }

        return results;
    }

    public IReadOnlyList<AircraftCategory> GetQualifiedCategories(Aircraft.Aircraft aircraft)
    {
        return EvaluateAll(aircraft)
            .Where(result => result.IsQualified)
            .Select(result => result.Category)
            .ToArray();
    }

    public IReadOnlyList<AircraftCategory> GetQualifiedCategories(Aircraft.Aircraft aircraft, int qualificationYear, int playerYearOffset = 0)
    {
        return EvaluateAll(aircraft, qualificationYear, playerYearOffset)
            .Where(result => result.IsQualified)
            .Select(result => result.Category)
            .ToArray();
    }
}
