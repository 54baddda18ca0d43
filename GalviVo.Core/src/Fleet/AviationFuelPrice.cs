namespace GalviVo.Core.Fleet;

/// <summary>月次の燃料単価。</summary>
public sealed record AviationFuelPrice(int Year, int Month, double DollarsPerGallon, double DollarsPerKilogram, bool IsEstimated, string Source);
