/*
 * Builds and checks an immutable lifecycle profile for one aircraft. FromAircraft takes
 * durability, service interval and support months from the aircraft's type definition, and the
 * category from its family. It raises the performance reliability by the company quality bonus,
 * derives expected life hours from those values, then runs Validate before returning. Validate
 * also works on records built directly and throws on the first field out of range.
 */
using System;

using GalviVo.Core.Aircraft;
using GalviVo.Core.Categories;
using GalviVo.Core.Headquarters;

namespace GalviVo.Core.Fleet
{
    public sealed record AircraftLifecycleSpecification(
        AircraftCategory Category,
        double Reliability,
        int ConstructionDurabilityLevel,
        int ServiceIntervalHours,
        double ExpectedLifeHours,
        int GuaranteedSupportMonths)
    {
        public static AircraftLifecycleSpecification FromAircraft(
            Aircraft.Aircraft aircraft,
            int companyQualityLevel = 0)
        {
            if (aircraft == null)
            {
                throw new ArgumentNullException(nameof(aircraft));
            }

            AircraftTypeDefinition type = aircraft.TypeDefinition;
            // Reliability is adjusted first so that both the stored value and the expected-life
            // calculation use the bonus-adjusted figure.
            double reliability = HeadquartersBalance.ApplyCompanyReliabilityBonus(
                aircraft.Performance.OverallReliability,
                companyQualityLevel);

            AircraftLifecycleSpecification result = new AircraftLifecycleSpecification(
                aircraft.FamilyDefinition.Category,
                reliability,
                type.ConstructionDurabilityLevel,
                type.ServiceIntervalHours,
                LifecycleCalculator.CalculateExpectedLifeHours(
                    aircraft.FamilyDefinition.Category,
                    reliability,
                    type.ServiceIntervalHours,
                    type.ConstructionDurabilityLevel),
                type.GuaranteedSupportMonths);

            result.Validate();
            return result;
        }

        public void Validate()
        {
            // Its return value is discarded, so only an exception raised for the category matters
            // here.
            LifecycleBalance.ReferenceLifeHours(Category);
            LifecycleCalculator.ValidateReliability(Reliability);
            LifecycleCalculator.ValidateDurability(ConstructionDurabilityLevel);
            LifecycleCalculator.ValidateServiceInterval(ServiceIntervalHours);
            LifecycleCalculator.RequireFiniteNonNegative(ExpectedLifeHours, nameof(ExpectedLifeHours));
            // RequireFiniteNonNegative still admits 0.0, so this extra check makes zero expected
            // life invalid.
            if (ExpectedLifeHours <= 0.0)
            {
                throw new ArgumentOutOfRangeException(nameof(ExpectedLifeHours));
            }

            // Support must cover at least one month, so zero or negative values throw.
            if (GuaranteedSupportMonths <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(GuaranteedSupportMonths));
            }
        }
    }
}
