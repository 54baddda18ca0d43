/*
 * Checks how contract prices are formed. The first test generates a month of contracts with a
 * fixed seed and date. It then recomputes each unit price from the reference cost estimator:
 * direct cost times two fixed multipliers times a volume discount that depends on quantity. The
 * second test quotes hand-written requirements through `ContractPricingCalculator` and checks only
 * the direction of change.
 */
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Simulation;
using Xunit;

namespace GalviVo.Tests.Core
{
    public sealed class ContractGeneratorTests
    {
        [Fact]
        public void GeneratedUnitPriceIsTheRequirementsCostWithOverheadMarkupAndVolumeDiscount()
        {
            var date = new SimulationDate(1950, 1);
            // Setting the minimum and maximum counts to 12 makes the number of contracts fixed,
            // and the constant seed makes the generated set repeatable.
            var generator = new ContractGenerator(
                6003901,
                new ContractGeneratorOptions { MinContractsPerMonth = 12, MaxContractsPerMonth = 12 },
                null,
                () => date,
                () => 1.0);

            var contracts = generator.GenerateMonthlyContracts(48);

            Assert.Equal(12, contracts.Count);
            foreach (var contract in contracts)
            {
                var directCost = new ReferenceProductionCostEstimator().Estimate(contract.Requirements, date).DirectUnitCost;
                // Discount tiers: under 50 units 1.00, 50 to 149 units 0.97, 150 units or more
                // 0.94.
                var volumeDiscount = contract.QuantityUnits < 50 ? 1.00 : contract.QuantityUnits < 150 ? 0.97 : 0.94;
                // Example: a direct cost of 100,000 with 60 units gives 100,000 × 1.15 × 1.225 ×
                // 0.97 = 136,648.75. Both the expected and actual values are compared to two
                // decimals.
                Assert.Equal(directCost * 1.15 * 1.225 * volumeDiscount, contract.UnitPrice, 0.01);
                Assert.Equal(directCost, contract.EstimatedMinimumUnitCost, 0.01);
            }
        }

        [Fact]
        public void HarderRequirementsRaiseAndLargeOrdersLowerTheQuotedUnitPrice()
        {
            // Contracts without an economic snapshot are quoted live, as the game does for them.
            var pricing = new ContractPricingCalculator();
            var easy = new ContractRequirements
            {
                RequiredCategory = AircraftCategory.LightMultiRolePiston,
                MinimumReliability = 0.70,
                MinimumRangeKilometers = 600.0,
            };
            var hard = new ContractRequirements
            {
                RequiredCategory = AircraftCategory.LightMultiRolePiston,
                MinimumReliability = 0.88,
                MinimumRangeKilometers = 2500.0,
            };

            // Both quotes use 40 units, so only the reliability and range requirements differ.
            Assert.True(pricing.CalculateQuote(hard, 40).UnitPrice > pricing.CalculateQuote(easy, 40).UnitPrice);
            // The requirements stay the same and only the quantity changes, from 40 to 120 units.
            Assert.True(pricing.CalculateQuote(easy, 120).UnitPrice < pricing.CalculateQuote(easy, 40).UnitPrice);
        }
    }
}
