namespace GalviVo.Core.Accounting;

/// <summary>
/// Вартасць адной пазіцыі запасу: колькасць, кошт адзінкі і агульная вартасць.
/// </summary>
public sealed record InventoryValueEntry(
    string DesignId,
    int Units,
    double UnitCost,
    double TotalValue);
