/*
 * Holds labelled production amounts and their sum, dropping near-zero entries at construction so
 * Items and Total always agree; FromTotal wraps a single amount, so a zero total yields no items.
 */
namespace GalviVo.Core.Production;

public readonly record struct ProductionBreakdownItem(string Label, double Amount);

public sealed class ProductionBreakdown
{
    private readonly IReadOnlyList<ProductionBreakdownItem> _items;

    public ProductionBreakdown(IEnumerable<ProductionBreakdownItem> items)
    {
        // Amounts within 1e-7 of zero are discarded before summing. For example, 5.0 and 5e-8
        // leave one item and a Total of 5.0.
        _items = (items ?? throw new ArgumentNullException(nameof(items)))
            .Where(item => System.Math.Abs(item.Amount) > 1e-7)
            .ToArray();
        Total = _items.Sum(item => item.Amount);
    }

    public IReadOnlyList<ProductionBreakdownItem> Items => _items;

    public double Total { get; }

    public static ProductionBreakdown FromTotal(string label, double total)
    {
        return new ProductionBreakdown(new[] { new ProductionBreakdownItem(label, total) });
    }
}
