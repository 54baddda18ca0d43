/*
 * Builds whole aircraft through the same factory wiring the game uses and checks two wing-area
 * rules. `Factory` assembles an `AircraftFactory` from its calculators, from a technology source
 * fixed to January 1950, and from repositories that hold one engine definition and one airframe
 * definition. `Build` then creates a type of the shared test family whose only change is a
 * wing-area delta. One test compares two such aircraft, and the other shows that a larger delta is
 * rejected.
 */
using System;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Airframes;
using GalviVo.Core.Campaign;
using GalviVo.Core.Categories;
using GalviVo.Core.Data;
using GalviVo.Core.Engines;
using GalviVo.Core.Physics;
using GalviVo.Core.Simulation;
using Xunit;

namespace GalviVo.Tests.Core
{
    public sealed class AircraftPerformanceTests
    {
        /// <summary>
        /// The family's reference wing area is 28 m². Each type's `WingAreaSquareMetersDelta` is
        /// added to it, so the deltas used below give 24, 32 and 34 m².
        /// </summary>
        private static readonly AircraftFamilyDefinition s_family = new AircraftFamilyDefinition
        {
            Id = "fam.test",
            DisplayName = "Test family",
            EngineDefinitionId = "eng.test.v",
            AirframeDefinitionId = "afr.test",
            LockedEngineType = EngineType.V,
            AllowedEngineFamily = AircraftAllowedEngineFamily.Propeller,
            EngineClassification = AircraftEngineClassification.Piston,
            EngineLayout = EngineLayout.NoseTractor,
            ReferenceWingAreaSquareMeters = 28.0,
            Category = AircraftCategory.LightMultiRolePiston,
        };

        /// <summary>
        /// Wired as GalviVoLaunchRunner wires its factory, with repositories built in code.
        /// </summary>
        private static AircraftFactory Factory()
        {
            var atmosphere = new IsaAtmosphereModel();
            var aerodynamics = new AerodynamicsCalculator();
            // The date function is fixed, so every build resolves the same technology level and
            // the two aircraft differ only in wing area.
            var technology = new HistoricalCampaignRuntimeTechnologyModifierSource(
                new HistoricalCampaignTechnologyProgression(),
                () => new SimulationDate(1950, 1));
            // The engine and airframe ids in these repositories match the family's
            // `EngineDefinitionId` and `AirframeDefinitionId`.
            return new AircraftFactory(
                new EngineBuilder(new EngineCalculator(), atmosphere, technology),
                new AirframeBuilder(new AirframeCalculator(aerodynamics, atmosphere), technology),
                new AircraftPerformanceCalculator(atmosphere, aerodynamics),
                new DevelopmentCostCalculator(),
                new EngineDefinitionRepository(new[] { EngineTests.PistonDefinition() }),
                new AirframeDefinitionRepository(new[] { new AirframeDefinition { Id = "afr.test", DisplayName = "Test airframe" } }));
        }

        /// <summary>
        /// A new factory is built on each call, so two aircraft share no state beyond the static
        /// family.
        /// </summary>
        private static Aircraft Build(double wingAreaDelta) => Factory().CreateAircraft(
            s_family,
            new AircraftTypeDefinition
            {
                Id = "type.test",
                FamilyId = s_family.Id,
                DisplayName = "Test type",
                AirframeDelta = new AirframeParameterDelta { WingAreaSquareMetersDelta = wingAreaDelta },
            });

        [Fact]
        public void RunwayLimitedTakeoffWeightGrowsWithTheSquareRootOfWingLift()
        {
            var small = Build(-4.0);
            var large = Build(4.0);

            // Take-off weight is sqrt(runway x density x S x CL x thrust / g); the engine and runway
            // are the same, so the squared weights differ only by wing area times lift coefficient.
            var weightRatioSquared = System.Math.Pow(
                large.Performance.MaximumTakeoffWeightKilograms / small.Performance.MaximumTakeoffWeightKilograms,
                2.0);
            // The 32.0 and 24.0 are the wing areas 28 + 4 and 28 − 4, taken from the deltas passed
            // to `Build`.
            var wingLiftRatio = (32.0 * large.Airframe.Performance.LiftCoefficient)
                / (24.0 * small.Airframe.Performance.LiftCoefficient);
            // Compared to 6 decimal places, so any extra wing-dependent term in the take-off
            // weight would fail this.
            Assert.Equal(wingLiftRatio, weightRatioSquared, 6);
            Assert.True(large.Performance.PayloadCapacity.Kilograms > small.Performance.PayloadCapacity.Kilograms);
        }

        [Fact]
        public void TypeWingAreaOutsideTheFamilyEnvelopeIsRefused()
        {
            // A delta of +6 gives 34 m² and is refused, while ±4 was accepted in the test above.
            Assert.Throws<InvalidOperationException>(() => Build(6.0));
        }
    }
}
