/*
 * Computes landing gear mass and drag from an aircraft's dry mass. Inputs are validated, the dry
 * mass is scaled to a reference mass, and a mass base and a drag base are derived from it. Each
 * base is then multiplied by the LandingGearBalance factor for the requested gear type and for
 * Fixed, and the results are validated before the report is returned.
 */
using System;
using GalviVo.Core.Airframes;

namespace GalviVo.Core.Aircraft;

using Math = System.Math;

public static class LandingGearCalculator
{
    public static LandingGearReport Calculate(
        double referenceDryMassKilograms,
        LandingGearType type,
        double systemsTechnology,
        double bodyTechnology,
        double precisionMassMultiplier,
        double dragAdjustmentMultiplier,
        double durabilityMassMultiplier)
    {
        // Every input must be finite and above zero, so the divisions by the technology values
        // below stay finite.
        foreach (double value in new[]
        {
            referenceDryMassKilograms,
            systemsTechnology,
            bodyTechnology,
            precisionMassMultiplier,
            dragAdjustmentMultiplier,
            durabilityMassMultiplier,
        })
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || value <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(referenceDryMassKilograms),
                    "Gear inputs must be finite and positive.");
            }
        }

        // For a 1000 kg dry mass the reference mass is 1600 kg; with every multiplier and
        // technology at 1 the main gear base is also 1600.
        double referenceMass = 1.6 * referenceDryMassKilograms;

        double referenceMainGear = referenceMass *
            precisionMassMultiplier *
            durabilityMassMultiplier /
            systemsTechnology;
        // Drag grows with reference mass in tonnes to the two-thirds power: 1600 kg gives
        // 1.6^(2/3) ≈ 1.37 before the multipliers.
        double referenceCruiseDrag = Math.Pow(referenceMass / 1000, 2.0 / 3.0) *
            dragAdjustmentMultiplier /
            bodyTechnology;

        var report = new LandingGearReport(
            referenceMass,
            referenceMainGear *
                LandingGearBalance.MassFraction(type),
            referenceMainGear *
                LandingGearBalance.MassFraction(LandingGearType.Fixed),
            referenceCruiseDrag *
                LandingGearBalance.CruiseArea(type),
            referenceCruiseDrag *
                LandingGearBalance.CruiseArea(LandingGearType.Fixed));

        // Outputs are checked again because valid inputs can still overflow or underflow to zero.
        foreach (double value in new[]
        {
            report.ReferenceMassKilograms,
            report.MassKilograms,
            report.FixedMassKilograms,
            report.CruiseDragAreaSquareMeters,
            report.ExtendedDragAreaSquareMeters,
        })
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || value <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(referenceDryMassKilograms),
                    "Gear calculation exceeds the supported numeric range.");
            }
        }

        return report;
    }
}
