/*
 * Checks that `EngineBuilder` produces what `EngineCalculator` computes for the campaign
 * technology at a fixed date. It also checks how displacement, cylinder count and research points
 * change power, mass, reliability and cost. `PistonDefinition` is also used by the aircraft tests
 * to fill their engine repository.
 */
using GalviVo.Core.Aircraft;
using GalviVo.Core.Campaign;
using GalviVo.Core.Engines;
using GalviVo.Core.Physics;
using GalviVo.Core.Simulation;
using Xunit;

namespace GalviVo.Tests.Core
{
    public sealed class EngineTests
    {
        /// <summary>
        /// Both the builder's date function and the direct `ResolveForDate` call read this one
        /// date, so both use the same technology.
        /// </summary>
        private static readonly SimulationDate s_date = new SimulationDate(1950, 1);
        private static readonly IsaAtmosphereModel s_atmosphere = new IsaAtmosphereModel();
        private static readonly HistoricalCampaignTechnologyProgression s_progression = new HistoricalCampaignTechnologyProgression();

        /// <summary>
        /// Its id matches `EngineDefinitionId` in the aircraft tests' family, which is how that
        /// factory finds this engine.
        /// </summary>
        internal static EngineDefinition PistonDefinition() => new EngineDefinition
        {
            Id = "eng.test.v",
            DisplayName = "Test V piston",
            EngineType = EngineType.V,
        };

        /// <summary>
        /// Wired as the game wires it: the builder reads the campaign technology for the current date.
        /// </summary>
        private static EngineBuilder Builder() => new EngineBuilder(
            new EngineCalculator(),
            s_atmosphere,
            new HistoricalCampaignRuntimeTechnologyModifierSource(s_progression, () => s_date));

        [Fact]
        public void BuiltEngineHasTheCalculatorsPowerAndMassAndGrowsWithDisplacementAndCylinders()
        {
            var definition = PistonDefinition();
            // Only the displacement differs between these two, so the twofold power check below
            // depends on the cylinder count staying fixed.
            var small = new EngineParameters { DisplacementLiters = 10.0, CylinderCount = 12 };
            var large = new EngineParameters { DisplacementLiters = 20.0, CylinderCount = 12 };

            var smallEngine = Builder().Build(definition, small);
            var largeEngine = Builder().Build(definition, large);
            var moreCylinders = Builder().Build(definition, new EngineParameters { DisplacementLiters = 10.0, CylinderCount = 16 });
            // Recomputes the small engine directly with the calculator, so the equality checks
            // below show the builder adds nothing of its own.
            var expected = new EngineCalculator().Calculate(definition, small, s_atmosphere, s_progression.ResolveForDate(s_date));

            // Altitude 0 is the sea-level point. Output is compared to 6 decimals.
            Assert.Equal(expected.GetPerformanceAtAltitude(0).Output, smallEngine.Performance.GetPerformanceAtAltitude(0).Output, 6);
            Assert.Equal(expected.Weight.Kilograms, smallEngine.Performance.Weight.Kilograms, 6);
            // Sea-level power is linear in displacement at a fixed cylinder count; mass grows with it.
            Assert.Equal(
                2.0 * smallEngine.Performance.GetPerformanceAtAltitude(0).Output,
                largeEngine.Performance.GetPerformanceAtAltitude(0).Output,
                6);
            Assert.True(largeEngine.Performance.Weight.Kilograms > smallEngine.Performance.Weight.Kilograms);
            // Same 10 L displacement with 16 cylinders instead of 12, checking that cylinder count
            // raises output on its own.
            Assert.True(moreCylinders.Performance.GetPerformanceAtAltitude(0).Output > smallEngine.Performance.GetPerformanceAtAltitude(0).Output);
            Assert.True(moreCylinders.Performance.Weight.Kilograms > smallEngine.Performance.Weight.Kilograms);
        }

        [Fact]
        public void ResearchPointsRaiseReliabilityAndCutCost()
        {
            var definition = PistonDefinition();
            var parameters = new EngineParameters();
            // Empty research points give the baseline that the researched engine is compared
            // against.
            var plain = Builder().Build(definition, parameters, new TypeResearchModifierPoints());
            var researched = Builder().Build(
                definition,
                parameters,
                new TypeResearchModifierPoints { ReliabilityPoints = 5, ProductionOptimizationPoints = 10 });

            // 5 reliability points add 0.10 to reliability as an absolute amount, not a relative
            // one.
            Assert.Equal(plain.Performance.Reliability + 0.10, researched.Performance.Reliability, 9);
            // 10 production-optimisation points cut cost by 10% and production man-days by 20%.
            Assert.Equal(plain.Performance.Cost * 0.90, researched.Performance.Cost, 6);
            Assert.Equal(plain.Performance.ProductionManDays * 0.80, researched.Performance.ProductionManDays, 6);
            // After the research discount, the cost breakdown must still add up to the reported
            // cost.
            Assert.Equal(researched.Performance.Cost, researched.Performance.CostBreakdown.Total, 6);
        }
    }
}
