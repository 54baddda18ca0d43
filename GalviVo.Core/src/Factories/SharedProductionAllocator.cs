/*
 * Splits a requested number of production units across sites, filling higher tiers first and,
 * within a tier, evening out utilization so sites end near the same fraction of their capacity. A
 * bisection finds that shared level. Each share is floored, and the shortfall goes out one unit at
 * a time. A second pass places any units still left onto sites with a fractional remainder of
 * capacity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalviVo.Core.Factories;

using Math = System.Math;

public sealed record ProductionAllocationCandidate(string SiteId, int Tier,
    double CapacityManDays, double UsedManDays, double AvailableManDays, double UnitManDays, double PaidManDays = 0);

public static class SharedProductionAllocator
{
    /// <summary>
    /// Tolerance so a capacity that is an exact multiple of the unit cost is not floored one unit
    /// short.
    /// </summary>
    private const double Epsilon = 0.0000001;

    public static IReadOnlyDictionary<string, int> AllocateUnits(IEnumerable<ProductionAllocationCandidate> candidates, int requestedUnits)
    {
        if (candidates == null) throw new ArgumentNullException(nameof(candidates));
        if (requestedUnits < 0) throw new ArgumentOutOfRangeException(nameof(requestedUnits));
        // GroupBy keeps this order, so both passes visit tiers highest first, and ordinal ids make
        // tie-breaks deterministic.
        var list = candidates.OrderByDescending(s => s.Tier).ThenBy(s => s.SiteId, StringComparer.Ordinal).ToArray();
        var result = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var s in list)
        {
            // All sites are validated and seeded with zero before any allocation, so a bad or
            // repeated site throws before any units are assigned.
            if (string.IsNullOrWhiteSpace(s.SiteId) || !Finite(s.CapacityManDays) || s.CapacityManDays <= 0 || !Finite(s.UsedManDays) || s.UsedManDays < 0 || !Finite(s.AvailableManDays) || s.AvailableManDays < 0 || !Finite(s.UnitManDays) || s.UnitManDays <= 0 || !Finite(s.PaidManDays) || s.PaidManDays < 0) throw new ArgumentException("Invalid production capacity.");
            if (result.ContainsKey(s.SiteId)) throw new ArgumentException("A production site can occur only once.");
            result.Add(s.SiteId, 0);
        }
        var remaining = requestedUnits;
        foreach (var tierGroup in list.GroupBy(s => s.Tier))
        {
            if (remaining == 0) break;
            var site = tierGroup.ToArray();
            var max = site.ToDictionary(s => s.SiteId, s => (int)Math.Min(int.MaxValue, Math.Floor((s.AvailableManDays + s.PaidManDays + Epsilon) / s.UnitManDays)), StringComparer.Ordinal);
            var usable = (int)Math.Min(remaining, site.Sum(s => (long)max[s.SiteId]));
            if (usable <= 0) continue;
            // At (used+available)/capacity every share reaches its max, so adding 1 keeps the
            // upper bound above the answer.
            double low = 0, high = site.Max(s => (s.UsedManDays + s.AvailableManDays) / s.CapacityManDays) + 1;
            double Share(ProductionAllocationCandidate s, double level) => Math.Clamp((level * s.CapacityManDays - s.UsedManDays + s.PaidManDays) / s.UnitManDays, 0, max[s.SiteId]);
            double Assigned(double level) => site.Sum(s => Share(s, level));
            double totalLimit = Assigned(0);
            // Bisection runs only if level-zero shares fit within usable. For example, capacities
            // 10, used 2 and 6, unit 1 and usable 6 give 10L-2 plus 10L-6 equal to 6 at L=0.7,
            // hence 5 and 1.
            for (int i = 0; i < 64 && totalLimit <= usable; i++)
            {
                double middle = (low + high) / 2;
                if (site.Sum(s => Math.Clamp((middle * s.CapacityManDays - s.UsedManDays + s.PaidManDays) / s.UnitManDays, 0, max[s.SiteId])) < usable) low = middle; else high = middle;
            }
            // If paid man-days alone exceed usable, level-zero shares are scaled down
            // proportionally.
            foreach (var s in site) { var value = totalLimit > usable ? Share(s, 0) * usable / totalLimit : Share(s, high); result[s.SiteId] = Math.Min(max[s.SiteId], (int)Math.Floor(value)); }
            // The site least utilized after one more unit takes it, with ties going to the lower
            // id.
            for (var left = usable - site.Sum(s => result[s.SiteId]); left > 0; left--) { var next = site.Where(s => result[s.SiteId] < max[s.SiteId]).OrderBy(s => UtilizationAfter(s, result[s.SiteId] + 1)).ThenBy(s => s.SiteId, StringComparer.Ordinal).First(); result[next.SiteId]++; }
            remaining -= usable;
        }
        foreach (var tierGroup in list.GroupBy(s => s.Tier))
        {
            if (remaining == 0) break;
            // Reached only when the request exceeds whole-unit capacity; each site with leftover
            // man-days gains at most one unit per tier.
            foreach (var s in tierGroup.Where(s => s.AvailableManDays + s.PaidManDays - result[s.SiteId] * s.UnitManDays > Epsilon).OrderBy(s => UtilizationAfter(s, result[s.SiteId] + 1)).ThenBy(s => s.SiteId, StringComparer.Ordinal))
            { if (remaining == 0) break; result[s.SiteId]++; remaining--; }
        }
        return result;
    }

    /// <summary>
    /// Paid man-days absorb units first, and the rest draws on available man-days up to what is
    /// available.
    /// </summary>
    private static double UtilizationAfter(ProductionAllocationCandidate s, int units) => (s.UsedManDays + Math.Min(s.AvailableManDays, Math.Max(0, units * s.UnitManDays - s.PaidManDays))) / s.CapacityManDays;

    private static bool Finite(double value) => !double.IsNaN(value) && !double.IsInfinity(value);
}
