/*
 * Declares the government contract services: generation from a date and a sequence number,
 * randomness, price quotes for a quantity, and inventory checks and consumption per design.
 */
using System.Diagnostics.CodeAnalysis;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Physics;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.GovernmentContracts;

public interface IGovernmentContractGenerator
{
    GovernmentContract Generate(SimulationDate generatedOn, int contractSequence);
}

public interface IGovernmentContractRandomProvider
{
    int NextIntInclusive(int minInclusive, int maxInclusive);
    double NextDouble();
    /// <summary>
    /// Here the minimum is inclusive and the maximum exclusive, whereas NextIntInclusive includes
    /// both of its bounds.
    /// </summary>
    double NextDouble(double minInclusive, double maxExclusive);
}

public interface IGovernmentContractPricingService
{
    GovernmentContractPricingQuote CalculateQuote(
        GovernmentContractRequirements requirements,
        int quantityUnits);
}

public interface IGovernmentContractInventoryGateway
{
    int GetAvailableUnits(string designId);
    /// <summary>
    /// The out message carries text alongside the boolean result.
    /// </summary>
    bool TryConsumeUnits(string designId, int units, out string message);
}
