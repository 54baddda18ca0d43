/*
 * Decides which research subjects a development facility can serve and rescales a research quote
 * by that facility's effects. Apply first requires that Supports holds and that the facility is
 * built (level above zero), then multiplies cost and time by the facility's multipliers and
 * validates the new quote.
 */
using System;
using GalviVo.Core.Research;

namespace GalviVo.Core.Headquarters
{
    public static class DevelopmentFacilityResearchPolicy
    {
        public static bool Supports(DevelopmentFacility facility, ResearchSubjectType subjectType)
        {
            return facility switch
            {
                DevelopmentFacility.WindTunnel => subjectType == ResearchSubjectType.AircraftFamily ||
                                                  subjectType == ResearchSubjectType.AircraftType,
                DevelopmentFacility.EngineTestCell => subjectType == ResearchSubjectType.Engine,
                _ => false
            };
        }

        public static ResearchQuote Apply(
            DevelopmentFacility facility,
            ResearchSubjectType subjectType,
            DevelopmentFacilityEffects effects,
            ResearchQuote quote)
        {
            if (!Supports(facility, subjectType))
            {
                throw new InvalidOperationException("The selected development facility cannot process this research subject.");
            }

            if (effects.Level <= 0)
            {
                throw new InvalidOperationException("The selected development facility has not been constructed.");
            }

            // Cost is rounded to two decimals and time to whole months, both with midpoints away
            // from zero, and time never drops below 1 month. Complexity passes through unchanged.
            // Example: 10 months at a 0.88 multiplier gives 8.8, which rounds to 9.
            var adjusted = new ResearchQuote(
                System.Math.Round(quote.ResearchCost * effects.ResearchCostMultiplier, 2, MidpointRounding.AwayFromZero),
                System.Math.Max(
                    1,
                    (int)System.Math.Round(quote.ResearchTimeMonths * effects.ResearchTimeMultiplier, MidpointRounding.AwayFromZero)),
                quote.ComplexityNormalized);
            adjusted.Validate();
            return adjusted;
        }
    }
}
