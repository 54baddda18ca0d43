namespace GalviVo.Core.Balance;

/// <summary>
/// Automation level of factory equipment, from hand-built work to a sophisticated line.
/// </summary>
public enum FactoryAutomationTier
{
    HandBuilt,
    JigsAndFixtures,
    MechanizedCells,
    AutomatedLine,
    SophisticatedLine
}
