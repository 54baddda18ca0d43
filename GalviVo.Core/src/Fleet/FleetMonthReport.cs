using System.Collections.Generic;

namespace GalviVo.Core.Fleet;

/// <summary>
/// 月別の運航実績。経済、整備、事故の結果を一箇所に集め、HUD と月次処理が同じ値を参照する。
/// </summary>
public sealed record FleetMonthReport(
    int MonthIndex,
    double AircraftHours,
    int RequestedServices,
    int CompletedServices,
    int OverdueServices,
    int GuaranteedShortfall,
    int TechnicalLosses,
    int OperationalLosses,
    int Retirements,
    int GroundedUnits,
    double Revenue)
{
    /// <summary>月初の使用可能機数。廃止はこの母数から除外する。</summary>
    public int ActiveAircraftAtStart { get; init; }

    /// <summary>定期整備保証の対象になる加入機数。</summary>
    public int WarrantyAircraft { get; init; }

    /// <summary>期限内に処理できた保証対象機数。</summary>
    public int WarrantyServicedAircraft { get; init; }

    /// <summary>期限超過で保証対象外になった機数。</summary>
    public int WarrantyMissedAircraft { get; init; }

    /// <summary>安全性から計算した理論的な月間事故損失。整数化前の値。</summary>
    public double ExpectedAccidentLosses { get; init; }

    /// <summary>生産管理費を含む、当月分の機体原価合計。整備代は含まない。</summary>
    public double ProductionCost { get; init; }

    /// <summary>定期整備と普通整備の少なくとも一方に原価を持った機体への生産人員人件費。</summary>
    public double ServiceLaborCost { get; init; }

    /// <summary>機種別の定期整備、普通整備、予備部品作業、在庫調整原価。保証吸収分も集計する。</summary>
    public IReadOnlyDictionary<string, FleetMaintenanceResult> MaintenanceByDesign { get; init; } = new FleetMaintenanceLedger();

    /// <summary>当月の確率事故による機体損失数。</summary>
    public int AccidentLosses => TechnicalLosses + OperationalLosses;
}
