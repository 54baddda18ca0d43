/*
 * Nested helpers of the launch runner that take engines, engine parts and airframe spare parts out
 * of factory stock for aircraft assembly and fleet servicing, plus small records and edit drafts
 * for warehouse and finance views. FactoryFleetServiceProvider runs a per-service cycle:
 * BeforeService stores the cohort's context, item id and unit price; a Complete method limits the
 * requested aircraft to the stock on hand and consumes it under that context; AfterService writes
 * one journal record. LastConsumptionCost carries the cost of the latest successful consumption
 * between these calls.
 */
using System;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner
    {
        private sealed partial class ManufacturedAircraftEngineSupply
            : IValuedExternalAircraftEngineSupply
        {
            /// <summary>
            /// Fails without changing LastConsumptionCost when units is non-positive, exceeds
            /// AvailableEngines, or no engine id resolves.
            /// </summary>
            public bool TryConsumeEngines(string aircraftId, int units)
            {
                if (units <= 0 || units > AvailableEngines(aircraftId)) return false;
                var id = EngineId(aircraftId); if (id == null) return false;
                // Engines per aircraft come from the saved design with this id, or 1 if none
                // matches; aircraft counts below use integer division, so 5 units with 2 engines
                // each records 2 aircraft.
                int count = _owner._savedAircraftDesigns.FirstOrDefault(d => d.CatalogItem.DesignId == aircraftId)?.CatalogItem.Aircraft.Airframe.Parameters.EngineCount ?? 1;
                var cost = 0d;
                bool ok = WithInventoryContext(_owner._inventoryJournal, new InventoryContext { SourceId = aircraftId, DesignId = aircraftId, DesignName = _owner.ResolveAircraftDesignName(aircraftId), ServiceKind = "Aircraft assembly", EngineCount = count, PartsPerEngine = 1, RequestedAircraft = units / count, FulfilledAircraft = units / count }, ()=>_owner._engineManufacturing.TryConsumeEngineUnits(id, units, out cost));
                // A failed consumption reports zero cost rather than whatever the out parameter
                // held.
                LastConsumptionCost = ok ? cost : 0d;
                return ok;
            }
        }
        private readonly record struct InstallationMotorGlyph(string GroupId, float X, float Y, bool Pusher);

        private sealed record FactoryWarehouseRow(string Name,string Kind,int Units,int Parts,string PartsGroup,int PartsReserve,int? StockTarget=null,string ItemId="",string PartsItemId="");
        private sealed record FinanceWaterfallSegment(double Start, double End, double Value, bool IsTotal);
        /// <summary>
        /// Editable text paired with the target it was created from; Text starts as "0".
        /// </summary>
        private sealed class AircraftStockLimitDraft { public int? SourceTarget; public string Text = "0"; }
        private sealed class AirframePartsTargetDraft { public int SourceTarget; public string Text = "0"; }
        /// <summary>
        /// Totals for one reporting period; the nullable cash and inventory figures can be left
        /// unset, and Months starts as an empty array rather than null.
        /// </summary>
        private sealed class FinanceReportingBucket
        {
            public ReportingPeriodGroup Period;
            public double Revenue, DevelopmentFunding, CostOfGoodsSold, GrossProfit, OperatingProfit, Depreciation, PretaxProfit, NetProfit, Research, Headquarters, OtherOperating, Interest, TaxExpense, TaxPaid;
            public double OperatingCash, InvestingCash, FinancingCash, CapitalExpenditure, AssetSaleProceeds, LoansReceived, LoansRepaid, Fees, ProductionCash;
            public double? OpeningCash, ClosingCash, ClosingInventory;
            public MonthlyAccountingSnapshot[] Months = Array.Empty<MonthlyAccountingSnapshot>();
        }
        /// <summary>
        /// When no engine network is given, engine maintenance completes nothing and journal
        /// entries go to the factory's journal.
        /// </summary>
        private sealed class FactoryFleetServiceProvider : IFleetEngineServiceProvider, IFleetMaintenanceCostProvider, IFleetServiceObserver
        {
            private readonly AircraftProductionFactory _factory;
            private readonly EngineManufacturingNetwork _engineManufacturing;
            private readonly Action<string, int> _registerReplacementSale;
            /// <summary>
            /// These fields are filled by BeforeService and read by AfterService and the Complete
            /// methods, so calls must follow that order for each cohort.
            /// </summary>
            private InventoryContext _serviceContext;
            private int _unitsPerAircraft;
            private double _serviceUnitPrice;
            private bool _supportEnabled;

            public double LastConsumptionCost { get; private set; }

            /// <summary>
            /// Builds a provider with no engine network and no replacement-sale callback.
            /// </summary>
            public FactoryFleetServiceProvider(AircraftProductionFactory factory)
                : this(factory, null, null)
            {
            }

            private string _serviceItemId = string.Empty;
            public FactoryFleetServiceProvider(AircraftProductionFactory factory, EngineManufacturingNetwork engineManufacturing, Action<string, int> registerReplacementSale=null)
            {
                _factory = factory ?? throw new ArgumentNullException(nameof(factory));
                _engineManufacturing = engineManufacturing;
                _registerReplacementSale = registerReplacementSale;
            }
            /// <summary>
            /// Prefers the engine network's journal and falls back to the factory's.
            /// </summary>
            private InventoryJournal Journal => _engineManufacturing?.InventoryJournal ?? _factory.InventoryJournal;
            public void BeforeService(FleetCohortSnapshot cohort, bool airframe, bool replacement)
            {
                var maintenance = cohort.Offer.EngineMaintenance;
                string service = airframe?"Airframe service":replacement?"Engine replacement":"Engine service";
                // Airframe services use spare parts per service, replacements one engine per
                // engine slot, other engine services engines times parts, e.g. 2 engines × 3 parts
                // = 6 units per aircraft; checked arithmetic throws on overflow.
                _unitsPerAircraft = airframe?cohort.Offer.SparePartsPerService:checked(cohort.EngineCount * (replacement?1:maintenance.PartsPerService));
                _serviceUnitPrice = airframe?cohort.Offer.SparePartUnitPrice:replacement?maintenance.ReplacementUnitPrice:maintenance.PartUnitPrice;
                // The item id prefix depends on the service kind, so each kind is journaled
                // against a different stock item.
                _serviceItemId=airframe?"airframe-spare-part:"+_factory.ResolveAirframePartsGroup(cohort.Offer.AirframePartsGroupId):replacement?"motor-engine:"+maintenance.EngineDesignId:"motor-part:"+maintenance.PartsGroupId;
                _supportEnabled = cohort.SupportEnabled;
                // Reset so a cohort whose service consumes nothing does not report the previous
                // cohort's cost.
                LastConsumptionCost = 0d;
                // Airframe services record zero engines, no engine group and a zero labor
                // multiplier; engine services use only the offer's first engine group.
                _serviceContext = new InventoryContext { SourceId = cohort.DeliveryId, DesignId = cohort.DesignId, DesignName = cohort.DesignName, CohortId = cohort.CohortId, ContractId = cohort.ContractId, ServiceKind = service, RequestedAircraft = cohort.ActiveCount, EngineCount = airframe ? 0 : cohort.EngineCount, PartsPerEngine = airframe ? cohort.Offer.SparePartsPerService : replacement ? 1 : maintenance.PartsPerService, ServiceIntervalHours = airframe ? cohort.Offer.ServiceIntervalHours : replacement ? maintenance.ReplacementLifeHours : maintenance.ServiceIntervalHours, FlightHours = cohort.FlightHours, EngineHours = cohort.EngineHoursSinceReplacement, EngineGroupId = airframe ? string.Empty : cohort.Offer.EngineGroups.FirstOrDefault()?.GroupId ?? string.Empty, ServiceLaborMultiplier = airframe ? 0 : cohort.Offer.EngineGroups.FirstOrDefault()?.ServiceLaborMultiplier ?? 0 };
            }
            public void AfterService(int fulfilledAircraft)
            {
                var journal=Journal;
                // Skipped when there is no journal or BeforeService has not run. Status is
                // "Support stopped" whenever support is off, regardless of fulfilment. Revenue is
                // fulfilled × units × price, e.g. 4 × 6 × 100 = 2400; labor is 10% of the
                // consumption cost times the labor multiplier.
                if(journal!=null&&_serviceContext!=null)journal.RecordService(_serviceItemId,_serviceContext.RequestedAircraft,fulfilledAircraft,_unitsPerAircraft,_serviceContext with{FulfilledAircraft=fulfilledAircraft},_supportEnabled?fulfilledAircraft<_serviceContext.RequestedAircraft?"Insufficient stock":"Completed":"Support stopped",(double)fulfilledAircraft*_unitsPerAircraft*_serviceUnitPrice,LastConsumptionCost,LastConsumptionCost*0.10*_serviceContext.ServiceLaborMultiplier);
            }

            /// <summary>
            /// Without a journal the issue runs directly, with no context attached.
            /// </summary>
            private bool IssueWithContext(Func<bool> issue)
            {
                var journal = Journal;
                return journal == null
                    ? issue()
                    : WithInventoryContext(journal, _serviceContext, issue);
            }

            public int CompleteAirframeServices(string groupId, int requestedAircraft, int partsPerAircraft)
            {
                LastConsumptionCost = 0d;
                if (requestedAircraft < 0)
                    throw new ArgumentOutOfRangeException(nameof(requestedAircraft));
                if (partsPerAircraft <= 0)
                    throw new ArgumentOutOfRangeException(nameof(partsPerAircraft));

                // Limits the count to whole aircraft the stock can serve, e.g. 25 parts at 4 per
                // aircraft gives 6, and min with 10 requested gives 6.
                int count = Math.Min(
                    requestedAircraft,
                    _factory.GetAirframeSparePartUnits(groupId)
                    / partsPerAircraft);
                // The context is updated before consumption, so the journal entry written during
                // the issue carries this count.
                if (_serviceContext != null) _serviceContext = _serviceContext with { FulfilledAircraft = count };
                var cost=0d;
                // Short-circuits, so nothing is consumed when the count is zero or negative.
                if (count <= 0
                    || !IssueWithContext(()=>_factory.TryConsumeAirframeSpareParts(groupId, checked(count * partsPerAircraft), out cost)))
                    return 0;

                LastConsumptionCost = cost;
                return count;
            }

            public int CompleteEngineMaintenance(
                string engineDesignId,
                string groupId,
                int requestedAircraft,
                int engineCount,
                int partsPerEngine,
                bool replacement)
            {
                LastConsumptionCost = 0d;
                if (requestedAircraft < 0)
                    throw new ArgumentOutOfRangeException(nameof(requestedAircraft));
                if (engineCount <= 0)
                    throw new ArgumentOutOfRangeException(nameof(engineCount));
                // Replacements ignore partsPerEngine, so it is only validated for ordinary
                // service.
                if (!replacement && partsPerEngine <= 0)
                    throw new ArgumentOutOfRangeException(nameof(partsPerEngine));

                if (_engineManufacturing == null)
                    return 0;

                int unitsPerAircraft = replacement
                    ? engineCount
                    : checked(engineCount * partsPerEngine);
                // Holds stock units, not aircraft; the division below turns it into whole
                // aircraft.
                int availableAircraft = replacement
                    ? _engineManufacturing.GetEngineUnits(engineDesignId)
                    : _engineManufacturing.GetPartUnits(groupId);
                int count = Math.Min(
                    requestedAircraft,
                    availableAircraft / unitsPerAircraft);
                if (_serviceContext != null) _serviceContext = _serviceContext with { FulfilledAircraft = count };
                // Leaves LastConsumptionCost at zero and skips consumption when stock covers no
                // whole aircraft.
                if (count == 0) return 0;

                int units = checked(count * unitsPerAircraft);
                var cost=0d;
                bool consumed = IssueWithContext(() => replacement
                    ? _engineManufacturing.TryConsumeEngineUnits(engineDesignId, units, out cost)
                    : _engineManufacturing.TryConsumePartUnits(groupId, units, out cost));
                if (consumed) LastConsumptionCost = cost;
                // Only a successful replacement reports a sale, with the number of engines
                // consumed.
                if (consumed && replacement)
                    _registerReplacementSale?.Invoke(engineDesignId, units);
                return consumed ? count : 0;
            }
        }
        private sealed partial class UnifiedMachineReportScope : IDisposable
        {
        }
    }
}
