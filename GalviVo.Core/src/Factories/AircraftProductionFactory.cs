using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalviVo.Core.Accounting;
using GalviVo.Core.Balance;
using GalviVo.Core.Fleet;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Factories
{
    using Math = System.Math;

    /// <summary>
    /// The aircraft side of production, twin of <see cref="EngineManufacturingNetwork"/>: factory
    /// buildings with one line each, the equipment that lets a line build one design, the aircraft
    /// warehouse and the airframe spare parts the fleet draws on. Every stock change goes through
    /// the inventory journal under "aircraft:" or "airframe-spare-part:" ids, so the journal always
    /// matches the warehouse.
    /// </summary>
    public sealed class AircraftProductionFactory
    {
        /// <summary>
        /// Absorbs floating-point drift so accumulated man-days still complete a unit.
        /// </summary>
        private const double Epsilon = 0.0000001;
        private const double LaborCostPerManDay = 80d;
        /// <summary>
        /// An airframe spare part takes 1% of the airframe's work and material.
        /// </summary>
        private const double SparePartShare = 0.01;
        private const int CapacitySchemaVersion = 1;

        private static readonly FactoryAccountingCalculator s_accounting = new FactoryAccountingCalculator();

        private readonly List<FactorySiteState> _factories = new List<FactorySiteState>();
        private readonly List<FactoryEquipmentState> _equipment = new List<FactoryEquipmentState>();
        private readonly Dictionary<string, int> _warehouse = new Dictionary<string, int>(StringComparer.Ordinal);
        private readonly Dictionary<string, double> _warehouseCostBasis = new Dictionary<string, double>(StringComparer.Ordinal);
        private readonly Dictionary<string, int> _aircraftStockTargets = new Dictionary<string, int>(StringComparer.Ordinal);
        private readonly Dictionary<string, FactorySupportInventorySnapshot> _supportInventory = new Dictionary<string, FactorySupportInventorySnapshot>(StringComparer.Ordinal);
        private readonly List<FactorySupportWorkOrderSnapshot> _supportWork = new List<FactorySupportWorkOrderSnapshot>();
        private readonly Dictionary<string, FactoryMonthlyBudgetSnapshot> _budgets = new Dictionary<string, FactoryMonthlyBudgetSnapshot>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _airframePartsGroups = new Dictionary<string, string>(StringComparer.Ordinal);
        private int _budgetMonth = -1;
        private int _nextFactory = 1;
        private int _nextEquipment = 1;

        public AircraftProductionFactory()
        {
            WarehouseUnitsByDesign = new ReadOnlyDictionary<string, int>(_warehouse);
        }

        public InventoryJournal InventoryJournal { get; set; }

        /// <summary>
        /// When set, lines build to the shared per-design stock targets; otherwise each line builds
        /// its own monthly and total targets.
        /// </summary>
        public bool AutomaticStockReplenishment { get; set; }

        /// <summary>
        /// When set, assembly draws finished engines from this supply and the line does only the
        /// airframe work; when null, lines fabricate the engines themselves.
        /// </summary>
        public IValuedExternalAircraftEngineSupply ExternalEngineSupply { get; set; }

        public IReadOnlyList<FactorySiteState> Factories => _factories.AsReadOnly();
        public IReadOnlyList<FactoryEquipmentState> Equipment => _equipment.AsReadOnly();

        /// <summary>
        /// Only designs with stock are listed; a design leaves when its last unit is withdrawn.
        /// </summary>
        public IReadOnlyDictionary<string, int> WarehouseUnitsByDesign { get; }

        public int OperationalFactoryCount => _factories.Count(factory => factory.IsOperational);
        public int FactoriesUnderConstructionCount => _factories.Count(factory => factory.IsUnderConstruction);

        public FactorySiteState GetFactory(string factoryId) => _factories.FirstOrDefault(factory => factory.FactoryId == factoryId);

        public FactoryEquipmentState GetEquipmentForFactory(string factoryId) => _equipment.FirstOrDefault(item => item.IsInstalled && item.FactoryId == factoryId);

        public int GetWarehouseUnits(string designId) => _warehouse.TryGetValue(designId, out int units) ? units : 0;

        /// <summary>
        /// A design with no registered parts group acts as its own group.
        /// </summary>
        public string ResolveAirframePartsGroup(string designId) => _airframePartsGroups.TryGetValue(designId, out string group) ? group : designId;

        /// <summary>
        /// Takes a design or a group id; both count the group's shared stock.
        /// </summary>
        public int GetAirframeSparePartUnits(string designOrGroupId) => _supportInventory.TryGetValue(ResolveAirframePartsGroup(designOrGroupId), out var stock) ? stock.AirframeSpareParts : 0;

        public IReadOnlyList<FactorySupportInventorySnapshot> GetSupportInventorySnapshot() => _supportInventory.Values.Select(Clone).ToArray();

        /// <summary>
        /// Null means no limit: automatic replenishment then builds as much as capacity allows.
        /// </summary>
        public int? GetAircraftStockTarget(string designId) => _aircraftStockTargets.TryGetValue(designId, out int target) ? target : null;

        public void SetAircraftStockTarget(string designId, int units)
        {
            if (units < 0) throw new ArgumentOutOfRangeException(nameof(units));
            _aircraftStockTargets[designId] = units;
        }

        public void ClearAircraftStockTarget(string designId) => _aircraftStockTargets.Remove(designId);

        /// <summary>
        /// Units still wanted for a design this month: up to its stock target with automatic
        /// replenishment (int.MaxValue with no target), otherwise the lines' own targets, still
        /// capped by the stock target.
        /// </summary>
        public int GetRequestedAircraftUnitsForDesign(string designId)
        {
            long units = AutomaticStockReplenishment
                ? int.MaxValue
                : _factories.Where(factory => GetEquipmentForFactory(factory.FactoryId)?.DesignId == designId).Sum(factory => (long)LineTarget(factory.Line));
            int room = GetAircraftStockTarget(designId) is int target ? Math.Max(0, target - GetWarehouseUnits(designId)) : int.MaxValue;
            return (int)Math.Min(units, room);
        }

        public int GetRequestedAircraftUnits(string factoryId)
        {
            var equipment = GetEquipmentForFactory(factoryId);
            if (equipment == null) return 0;
            int units = GetRequestedAircraftUnitsForDesign(equipment.DesignId);
            return AutomaticStockReplenishment ? units : Math.Min(units, LineTarget(Find(factoryId).Line));
        }

        /// <summary>
        /// Whole aircraft the line could finish in a month from its work in progress and available
        /// man-days at the work production spends per aircraft, capped by the automation tier's
        /// output limit; before support allocation and engine supply. Zero when the design is not
        /// in the catalogue.
        /// </summary>
        public int GetMaximumMonthlyOutput(string factoryId, IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalog)
        {
            var site = Find(factoryId);
            var equipment = GetEquipmentForFactory(factoryId);
            if (equipment == null || !catalog.TryGetValue(equipment.DesignId, out var item)) return 0;
            return MaximumOutput(site.Line?.CarryOverManDays ?? 0, site.AvailableManDays, GetUnitManDays(item, equipment.AutomationTier), equipment.AutomationTier);
        }

        /// <summary>Whole aircraft that work in progress and these man-days finish at this unit work, capped by the tier.</summary>
        private static int MaximumOutput(double carryOverManDays, double availableManDays, double unitManDays, FactoryAutomationTier tier)
            => (int)Math.Min(FactoryBalance.GetMaximumMonthlyOutput(tier), Math.Floor((carryOverManDays + availableManDays + Epsilon) / unitManDays));

        /// <summary>
        /// Man-days one aircraft takes on a line of this tier, as production spends them: engine
        /// work counts only while the lines fabricate their own engines.
        /// </summary>
        public double GetUnitManDays(FactoryAircraftTypeCatalogItem item, FactoryAutomationTier tier) => UnitManDays(item, tier, ExternalEngineSupply != null);

        /// <summary>
        /// Man-days used at the factory in the current budget month, support and aircraft together.
        /// </summary>
        public double GetMonthlyAllocatedManDays(string factoryId) => _budgets.TryGetValue(factoryId, out var budget) ? budget.UsedManDays : 0;

        /// <summary>
        /// Property maintenance runs once construction is finished, expansion included.
        /// </summary>
        public double GetMonthlyFactoryMaintenance() => _factories.Where(factory => factory.ConstructionMonthsRemaining == 0).Sum(factory => FactoryBalance.GetBuildingMonthlyMaintenance(factory.BuildingSize));

        public double GetMonthlyActiveEquipmentCost() => _equipment.Where(item => item.IsReady).Sum(item => item.PurchaseCost * FactoryBalance.GetMonthlyActiveEquipmentCostShare(item.AutomationTier));

        public double GetMonthlyEquipmentStorageCost() => _equipment.Where(item => !item.IsInstalled).Sum(item => item.PurchaseCost * FactoryBalance.EquipmentMonthlyStorageCostShare);

        public double GetFactoryResaleValue(string factoryId)
        {
            var site = Find(factoryId);
            return FactoryBalance.GetBuildingResaleValue(site.BuildingSize, site.ConstructionMonthsRemaining, site.ExpansionMonthsRemaining, site.OperatingMonths);
        }

        public bool TryStartFactoryConstruction(FactoryBuildingSize size, double cash, out double cost, out string message)
        {
            cost = FactoryBalance.GetConstructionCost(size);
            if (cash < cost) { message = "Insufficient cash for aircraft factory."; return false; }
            int number = _nextFactory++;
            string factoryId = $"aircraft-factory.{number:D3}";
            var line = new AircraftProductionLineState { LineId = factoryId + ".line-1" };
            _factories.Add(new FactorySiteState(factoryId, $"Aircraft Factory {number}", FactoryBalance.GetConstructionMonths(size), 0, line) { BuildingSize = size });
            message = $"{size} aircraft factory construction started ({FactoryBalance.GetConstructionMonths(size)} months).";
            return true;
        }

        public bool TryStartFactoryExpansion(string factoryId, double cash, out double cost, out string message)
        {
            cost = 0;
            var site = Find(factoryId);
            if (!site.IsOperational || site.ExpansionMonthsRemaining > 0 || site.BuildingSize == FactoryBuildingSize.Large) { message = "Factory cannot be expanded now."; return false; }
            // Equipment fits only the building size it was bought for.
            if (GetEquipmentForFactory(factoryId) != null) { message = "Move equipment to the depot before expanding the factory."; return false; }
            cost = FactoryBalance.GetExpansionCost(site.BuildingSize);
            if (cash < cost) { message = "Insufficient cash for factory expansion."; return false; }
            site.ExpansionMonthsRemaining = FactoryBalance.GetExpansionMonths(site.BuildingSize);
            message = "Factory expansion started; production pauses until completion.";
            return true;
        }

        public bool TrySellFactory(string factoryId, out double salePrice, out string message)
        {
            salePrice = 0;
            var site = Find(factoryId);
            if (GetEquipmentForFactory(factoryId) != null) { message = "Move equipment to the depot before selling the factory."; return false; }
            salePrice = GetFactoryResaleValue(factoryId);
            _factories.Remove(site);
            _budgets.Remove(factoryId);
            message = $"{site.DisplayName} sold.";
            return true;
        }

        public void SetWorkforceEmployeeLimit(string factoryId, int employees)
        {
            if (employees < 0) throw new ArgumentOutOfRangeException(nameof(employees));
            Find(factoryId).WorkforceEmployeeLimit = employees;
        }

        /// <summary>
        /// Takes effect from the next month whose budget is opened.
        /// </summary>
        public void SetPartsAllocationPercent(string factoryId, int percent) => Find(factoryId).PartsAllocationPercent = percent;

        public bool TryPurchaseAndInstallEquipment(string factoryId, string designId, FactoryAutomationTier tier, double baselineManDaysPerAircraft, double cash, out double cost, out string message)
        {
            cost = 0;
            var site = Find(factoryId);
            if (!site.IsOperational || site.ExpansionMonthsRemaining > 0 || GetEquipmentForFactory(factoryId) != null) { message = "Equipment needs an operational factory with no equipment and no expansion running."; return false; }
            cost = FactoryBalance.GetEquipmentPurchaseCost(tier, site.BuildingSize);
            if (cash < cost) { message = "Insufficient cash for production equipment."; return false; }
            var equipment = new FactoryEquipmentState($"aircraft-equipment.{_nextEquipment++:D4}", designId, tier, cost, null, null, 0) { BuildingSize = site.BuildingSize, BaselineProductionManDays = baselineManDaysPerAircraft };
            _equipment.Add(equipment);
            Install(site, equipment, FactoryBalance.GetInitialInstallationMonths(tier));
            message = $"{tier} equipment purchased; installation takes {equipment.InstallationMonthsRemaining} months.";
            return true;
        }

        /// <summary>
        /// Moves ready equipment to the Central Equipment Depot. The line's paid work in progress and
        /// the factory's spare-part orders are dropped without refund.
        /// </summary>
        public bool TryStoreInstalledEquipment(string factoryId, ref string message)
        {
            var site = Find(factoryId);
            var equipment = GetEquipmentForFactory(factoryId);
            if (equipment == null || !equipment.IsReady) { message = "Complete installation before storing equipment."; return false; }
            equipment.FactoryId = null;
            equipment.LineId = null;
            site.Line.AssignedDesignId = null;
            site.Line.CarryOverManDays = 0;
            site.BaselineAircraftManDays = 0;
            _supportWork.RemoveAll(order => order.FactoryId == factoryId);
            message = "Equipment moved to the Central Equipment Depot; paid work in progress was discarded without refund.";
            return true;
        }

        /// <summary>
        /// Reinstallation needs an empty operational factory of exactly the equipment's building
        /// size and costs a share of the original purchase price.
        /// </summary>
        public bool TryReinstallEquipment(string equipmentId, string factoryId, double cash, out double cost, out string message)
        {
            cost = 0;
            var equipment = _equipment.FirstOrDefault(item => item.EquipmentId == equipmentId && !item.IsInstalled);
            var site = Find(factoryId);
            if (equipment == null || !site.IsOperational || site.ExpansionMonthsRemaining > 0 || GetEquipmentForFactory(factoryId) != null || site.BuildingSize != equipment.BuildingSize) { message = "Select an empty operational factory of the same size as the equipment."; return false; }
            cost = equipment.PurchaseCost * FactoryBalance.EquipmentReinstallationCostShare;
            if (cash < cost) { message = "Insufficient cash for equipment reinstallation."; return false; }
            Install(site, equipment, FactoryBalance.GetReinstallationMonths(equipment.AutomationTier));
            message = "Equipment reinstallation started.";
            return true;
        }

        public bool TryScrapStoredEquipment(string equipmentId, out double proceeds, out string message)
        {
            var item = _equipment.FirstOrDefault(equipment => equipment.EquipmentId == equipmentId && !equipment.IsInstalled);
            proceeds = item == null ? 0 : item.PurchaseCost * FactoryBalance.EquipmentScrapRecoveryShare;
            if (item == null) { message = "Only equipment stored in the depot can be sold."; return false; }
            _equipment.Remove(item);
            message = $"Stored equipment {equipmentId} sold.";
            return true;
        }

        /// <summary>
        /// Clears the monthly and total targets of every line assigned to the design and sets its
        /// stock target to zero, which pauses automatic replenishment; equipment and stock stay.
        /// Returns how many lines were stopped.
        /// </summary>
        public int StopProductionForDesign(string designId)
        {
            int stopped = 0;
            foreach (var line in _factories.Select(factory => factory.Line).Where(line => line != null && line.AssignedDesignId == designId))
            {
                line.MonthlyProductionTargetUnits = 0;
                line.TotalProductionTargetUnits = 0;
                stopped++;
            }
            _aircraftStockTargets[designId] = 0;
            return stopped;
        }

        /// <summary>
        /// Puts aircraft back into the warehouse outside production, e.g. a rolled-back delivery.
        /// They join at the design's average cost; with no stock left they stay unvalued until the
        /// next cost-basis initialisation prices them from the catalog.
        /// </summary>
        public void AddWarehouseUnits(string designId, int units, bool fulfillmentCompleted = false, string source = "receipt")
        {
            if (units <= 0) throw new ArgumentOutOfRangeException(nameof(units));
            int opening = GetWarehouseUnits(designId);
            double? cost = opening > 0 && _warehouseCostBasis.TryGetValue(designId, out double basis) ? basis * units / opening : null;
            ReceiveAircraft(designId, units, cost, source, new InventoryContext { SourceId = source, DesignId = designId, RequestedAircraft = units, FulfilledAircraft = fulfillmentCompleted ? units : 0 });
        }

        /// <summary>
        /// Takes aircraft out at their average cost and journals a "withdrawal" that a sale or scrap
        /// can then classify. Too little stock returns false with nothing changed.
        /// </summary>
        public bool TryWithdrawFromWarehouse(string designId, int units, out string message)
        {
            int stock = GetWarehouseUnits(designId);
            if (units <= 0 || stock < units) { message = $"The warehouse holds {stock} aircraft of this type; {units} were requested."; return false; }
            bool valued = _warehouseCostBasis.TryGetValue(designId, out double basis);
            double cost = basis * units / stock;
            InventoryJournal?.Record("aircraft:" + designId, stock, -units, "withdrawal", cost);
            if (stock == units)
            {
                _warehouse.Remove(designId);
                _warehouseCostBasis.Remove(designId);
            }
            else
            {
                _warehouse[designId] = stock - units;
                if (valued) _warehouseCostBasis[designId] = Math.Max(0, basis - cost);
            }
            message = $"Withdrew {units} aircraft from the warehouse.";
            return true;
        }

        /// <summary>
        /// Draws spare parts from the group's shared stock at average cost, as motor stock does. A
        /// non-positive count throws; too little stock returns false with nothing changed.
        /// </summary>
        public bool TryConsumeAirframeSpareParts(string designOrGroupId, int units, out double consumedCost)
        {
            consumedCost = 0;
            if (units <= 0) throw new ArgumentOutOfRangeException(nameof(units));
            string group = ResolveAirframePartsGroup(designOrGroupId);
            if (!_supportInventory.TryGetValue(group, out var stock) || stock.AirframeSpareParts < units) return false;
            var (basis, unvalued) = Valuation(stock);
            consumedCost = basis * units / stock.AirframeSpareParts;
            InventoryJournal?.Record("airframe-spare-part:" + group, stock.AirframeSpareParts, -units, "consumption", consumedCost);
            stock.AirframeSpareParts -= units;
            stock.TotalCostBasis = stock.AirframeSpareParts == 0 ? 0 : Math.Max(0, basis - consumedCost);
            stock.UnvaluedUnits = Math.Min(unvalued, stock.AirframeSpareParts);
            return true;
        }

        /// <summary>
        /// Takes the current parts groups. Spare parts and orders kept under a design that has since
        /// joined a group move to that group, so compatible types share one stock.
        /// </summary>
        public void SetAirframePartsGroups(SparePartsGroupRegistrySnapshot snapshot)
        {
            if (snapshot == null) throw new ArgumentNullException(nameof(snapshot));
            _airframePartsGroups.Clear();
            foreach (var group in snapshot.Groups)
                foreach (string member in group.MemberIds) _airframePartsGroups[member] = group.AnchorDesignId;
            foreach (var stock in _supportInventory.Values.Where(stock => ResolveAirframePartsGroup(stock.DesignId) != stock.DesignId).ToArray())
            {
                string group = ResolveAirframePartsGroup(stock.DesignId);
                _supportInventory.Remove(stock.DesignId);
                if (stock.AirframeSpareParts <= 0) continue;
                var target = SupportStock(group);
                var (basis, unvalued) = Valuation(stock);
                var (targetBasis, targetUnvalued) = Valuation(target);
                InventoryJournal?.RecordTransfer("airframe-spare-part:" + stock.DesignId, stock.AirframeSpareParts, "airframe-spare-part:" + group, target.AirframeSpareParts, stock.AirframeSpareParts, basis, new InventoryContext { SourceId = stock.DesignId, DesignId = group });
                target.AirframeSpareParts = checked(target.AirframeSpareParts + stock.AirframeSpareParts);
                target.TotalCostBasis = targetBasis + basis;
                target.UnvaluedUnits = targetUnvalued + unvalued;
            }
            foreach (var order in _supportWork) order.DesignId = ResolveAirframePartsGroup(order.DesignId);
        }

        /// <summary>
        /// Prices stock that has no cost basis yet: aircraft at their complete production cost,
        /// spare parts at the estimate <see cref="FleetInventoryValuation"/> gives unvalued units.
        /// Stock whose design is missing from the catalog stays unvalued.
        /// </summary>
        public void InitializeInventoryCostBasis(IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalog)
        {
            if (catalog == null) throw new ArgumentNullException(nameof(catalog));
            var unvaluedAircraft = _warehouse.Where(stock => !_warehouseCostBasis.ContainsKey(stock.Key)).ToDictionary(stock => stock.Key, stock => stock.Value, StringComparer.Ordinal);
            foreach (var entry in s_accounting.CalculateInventoryValueByDesign(unvaluedAircraft, catalog)) _warehouseCostBasis[entry.Key] = entry.Value.TotalValue;
            var unvaluedParts = _supportInventory.Values.Where(stock => stock.AirframeSpareParts > 0 && (!stock.TotalCostBasis.HasValue || stock.UnvaluedUnits > 0)).ToArray();
            foreach (var entry in FleetInventoryValuation.AddSupport(new Dictionary<string, InventoryValueEntry>(), new FactoryStateSnapshot { SupportInventory = unvaluedParts }, catalog))
            {
                var stock = _supportInventory[entry.Key.Substring("airframe-spare-part:".Length)];
                stock.TotalCostBasis = entry.Value.TotalValue;
                stock.UnvaluedUnits = 0;
            }
        }

        /// <summary>
        /// Finished aircraft keyed by design id, plus one "aircraft-wip:" entry per line with paid
        /// work in progress, valued at labour plus its share of material and overhead.
        /// </summary>
        public IReadOnlyDictionary<string, InventoryValueEntry> GetAircraftInventoryValueEntries(IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalog)
        {
            InitializeInventoryCostBasis(catalog);
            var values = new Dictionary<string, InventoryValueEntry>(StringComparer.Ordinal);
            foreach (var stock in _warehouse)
                if (_warehouseCostBasis.TryGetValue(stock.Key, out double basis)) values[stock.Key] = new InventoryValueEntry(stock.Key, stock.Value, basis / stock.Value, basis);
            bool external = ExternalEngineSupply != null;
            foreach (var site in _factories.Where(site => site.Line != null && site.Line.CarryOverManDays > 0))
            {
                if (GetEquipmentForFactory(site.FactoryId) is not { } equipment || !catalog.TryGetValue(equipment.DesignId, out var item)) continue;
                double carry = site.Line.CarryOverManDays;
                double value = carry * (LaborCostPerManDay + OverheadPerManDay(site, equipment)) + carry / UnitManDays(item, equipment.AutomationTier, external) * UnitMaterialCost(item, external);
                string id = "aircraft-wip:" + site.FactoryId;
                values[id] = new InventoryValueEntry(id, 1, value, value);
            }
            return values;
        }

        /// <summary>
        /// The part of the saved state <see cref="FleetInventoryValuation.AddSupport"/> reads.
        /// </summary>
        public FactoryStateSnapshot CreateInventoryValuationSnapshot() => new FactoryStateSnapshot
        {
            SupportInventory = _supportInventory.Values.Select(Clone).ToArray(),
            SupportWorkOrders = _supportWork.Select(Clone).ToArray()
        };

        /// <summary>
        /// Builds airframe spare parts for the month's requests before aircraft are built. Requests
        /// are summed per parts group into the stock wanted; orders are trimmed or topped up to the
        /// shortfall, orders with paid progress keeping their started unit. Parts are made only at
        /// ready factories equipped for a design of the group. Guaranteed orders go first and may use
        /// the whole budget; other parts keep to the factory's parts share while its line still has
        /// aircraft to build.
        /// </summary>
        public FactorySupportProductionReport ProduceSupport(int monthIndex, IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalog, IEnumerable<FactorySupportRequest> requests)
        {
            if (catalog == null || requests == null) throw new ArgumentNullException(nameof(catalog));
            if (InventoryJournal != null) InventoryJournal.MonthIndex = monthIndex;
            OpenBudgets(monthIndex);
            var report = new FactorySupportProductionReport { MonthIndex = monthIndex };
            var wanted = requests.Where(request => request.AirframeSpareParts > 0).GroupBy(request => ResolveAirframePartsGroup(request.DesignId), StringComparer.Ordinal)
                .ToDictionary(group => group.Key, group => (Total: Saturate(group.Sum(request => (long)request.AirframeSpareParts)), Guaranteed: Saturate(group.Where(request => request.Guaranteed).Sum(request => (long)request.AirframeSpareParts))), StringComparer.Ordinal);
            foreach (string group in wanted.Keys.Union(_supportWork.Select(order => order.DesignId), StringComparer.Ordinal).ToArray())
            {
                wanted.TryGetValue(group, out var want);
                int stock = GetAirframeSparePartUnits(group);
                int needed = Math.Max(0, want.Total - stock);
                foreach (var order in _supportWork.Where(order => order.DesignId == group).OrderByDescending(order => order.CompletedManDays > 0).ToArray())
                {
                    order.RemainingUnits = Math.Min(order.RemainingUnits, Math.Max(needed, order.CompletedManDays > 0 ? 1 : 0));
                    needed -= Math.Min(needed, order.RemainingUnits);
                    if (order.RemainingUnits == 0) _supportWork.Remove(order);
                }
                if (needed > 0) _supportWork.Add(new FactorySupportWorkOrderSnapshot { DesignId = group, RemainingUnits = needed, Guaranteed = want.Guaranteed > stock });
            }
            foreach (var order in _supportWork.OrderByDescending(order => order.Guaranteed).ThenByDescending(order => order.CompletedManDays > 0).ToArray())
            {
                var current = order;
                foreach (var site in _factories)
                {
                    var equipment = GetEquipmentForFactory(site.FactoryId);
                    if (current == null || !IsReady(site, equipment) || ResolveAirframePartsGroup(equipment.DesignId) != current.DesignId || !catalog.TryGetValue(equipment.DesignId, out var item)) continue;
                    // Started work stays at its factory; unstarted work is priced at the factory that
                    // takes it, and that price holds until it completes.
                    if (current.CompletedManDays > 0 && current.FactoryId != site.FactoryId) continue;
                    if (current.CompletedManDays <= 0)
                    {
                        current.FactoryId = site.FactoryId;
                        current.UnitManDays = Math.Max(Epsilon, item.Aircraft.Performance.AirframeProductionManDays * SparePartShare * FactoryBalance.GetProductionManDayMultiplier(equipment.AutomationTier));
                        current.UnitMaterialCost = item.Aircraft.Performance.AirframeProductionCost * SparePartShare;
                        current.UnitOverheadCost = current.UnitManDays * OverheadPerManDay(site, equipment);
                    }
                    var budget = Budget(site);
                    double limit = current.Guaranteed || GetRequestedAircraftUnits(site.FactoryId) == 0 ? budget.AvailableCapacityManDays : budget.AvailableCapacityManDays * budget.PartsAllocationPercent / 100.0;
                    double allowed = Math.Min(Math.Min(limit - budget.SupportUsedManDays, budget.AvailableCapacityManDays - budget.UsedManDays), current.RemainingUnits * current.UnitManDays - current.CompletedManDays);
                    if (allowed <= 0) continue;
                    // Active equipment is charged once a month at a factory that works; the first
                    // support work there pays it.
                    if (budget.SupportUsedManDays <= 0) report.EquipmentExpenses += ActiveEquipmentCost(equipment);
                    budget.UsedManDays += allowed;
                    budget.SupportUsedManDays += allowed;
                    report.UsedManDays += allowed;
                    report.LaborExpenses += allowed * LaborCostPerManDay;
                    report.MaterialExpenses += allowed / current.UnitManDays * current.UnitMaterialCost;
                    current.CompletedManDays += allowed;
                    int whole = Math.Min(current.RemainingUnits, (int)Math.Floor((current.CompletedManDays + Epsilon) / current.UnitManDays));
                    current.CompletedManDays = Math.Max(0, current.CompletedManDays - whole * current.UnitManDays);
                    current.RemainingUnits -= whole;
                    if (whole > 0)
                    {
                        double cost = whole * (current.UnitMaterialCost + current.UnitManDays * LaborCostPerManDay + current.UnitOverheadCost);
                        ReceiveSpareParts(current.DesignId, whole, cost, site.FactoryId);
                        report.CompletedAirframeSpareParts += whole;
                        report.CompletedInventoryCostBasis += cost;
                    }
                    if (current.RemainingUnits == 0)
                    {
                        _supportWork.Remove(current);
                        current = null;
                    }
                    else if (current.CompletedManDays > 0 && current.RemainingUnits > 1)
                    {
                        // A started unit stays at this factory; the untouched rest goes on to the
                        // next factory of the group.
                        var untouched = Clone(current);
                        untouched.RemainingUnits--;
                        untouched.CompletedManDays = 0;
                        untouched.FactoryId = string.Empty;
                        current.RemainingUnits = 1;
                        _supportWork.Add(untouched);
                        current = untouched;
                    }
                }
            }
            return report;
        }

        /// <summary>
        /// Builds the month's aircraft with what support production left of each budget. The units
        /// wanted per design are shared among its ready factories by
        /// <see cref="SharedProductionAllocator"/>, then capped by each tier's output limit and, with
        /// external engine supply, by the engines in stock. Finished aircraft enter the warehouse at
        /// material, labour and overhead cost, plus the engines' cost when they come from outside.
        /// </summary>
        public FactoryMonthlyProductionReport SimulateMonth(IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalog, int monthIndex, SimulationDate date)
        {
            if (catalog == null) throw new ArgumentNullException(nameof(catalog));
            if (InventoryJournal != null) InventoryJournal.MonthIndex = monthIndex;
            OpenBudgets(monthIndex);
            InitializeInventoryCostBasis(catalog);
            var supply = ExternalEngineSupply;
            bool external = supply != null;
            var ready = _factories.Where(site => IsReady(site, GetEquipmentForFactory(site.FactoryId)) && catalog.ContainsKey(GetEquipmentForFactory(site.FactoryId).DesignId) && Budget(site).AvailableCapacityManDays > 0).ToArray();
            var quotas = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (var design in ready.GroupBy(site => GetEquipmentForFactory(site.FactoryId).DesignId, StringComparer.Ordinal))
            {
                var candidates = design.Select(site =>
                {
                    var budget = Budget(site);
                    var tier = GetEquipmentForFactory(site.FactoryId).AutomationTier;
                    return new ProductionAllocationCandidate(site.FactoryId, (int)tier, budget.AvailableCapacityManDays, budget.UsedManDays, Math.Max(0, budget.AvailableCapacityManDays - budget.UsedManDays), UnitManDays(catalog[design.Key], tier, external), site.Line.CarryOverManDays);
                });
                foreach (var quota in SharedProductionAllocator.AllocateUnits(candidates, GetRequestedAircraftUnitsForDesign(design.Key))) quotas[quota.Key] = quota.Value;
            }
            var lines = new List<LineProductionReport>();
            double activeEquipment = 0;
            foreach (var site in _factories.Where(site => site.Line != null))
            {
                var line = site.Line;
                var equipment = GetEquipmentForFactory(site.FactoryId);
                var budget = Budget(site);
                bool isReady = ready.Contains(site);
                FactoryAircraftTypeCatalogItem item = isReady ? catalog[equipment.DesignId] : null;
                double available = isReady ? Math.Max(0, budget.AvailableCapacityManDays - budget.UsedManDays) : 0;
                double unit = isReady ? UnitManDays(item, equipment.AutomationTier, external) : 0;
                int opening = equipment == null ? 0 : GetWarehouseUnits(equipment.DesignId);
                int planned = isReady && quotas.TryGetValue(site.FactoryId, out int quota) ? Math.Min(quota, FactoryBalance.GetMaximumMonthlyOutput(equipment.AutomationTier)) : 0;
                if (!AutomaticStockReplenishment) planned = Math.Min(planned, LineTarget(line));
                int engineCount = external && isReady ? Math.Max(1, item.Aircraft.Airframe.Parameters.EngineCount) : 0;
                int buildable = external && planned > 0 ? Math.Min(planned, supply.AvailableEngines(item.DesignId) / engineCount) : planned;
                int capacityUnits = isReady ? MaximumOutput(line.CarryOverManDays, available, unit, equipment.AutomationTier) : 0;
                double allowed = buildable > 0 ? Math.Max(0, Math.Min(available, buildable * unit - line.CarryOverManDays)) : 0;
                line.CarryOverManDays += allowed;
                int produced = buildable > 0 ? Math.Min(buildable, (int)Math.Floor((line.CarryOverManDays + Epsilon) / unit)) : 0;
                double engineCost = 0;
                if (produced > 0 && external)
                {
                    if (supply.TryConsumeEngines(item.DesignId, checked(produced * engineCount))) engineCost = supply.LastConsumptionCost;
                    else produced = 0;
                }
                line.CarryOverManDays = Math.Max(0, line.CarryOverManDays - produced * unit);
                line.Employees = (int)Math.Ceiling(allowed / FactoryBalance.EmployeeManDaysPerMonth);
                budget.UsedManDays += allowed;
                double actualLabor = allowed * LaborCostPerManDay;
                double baselineLabor = isReady ? actualLabor / FactoryBalance.GetProductionManDayMultiplier(equipment.AutomationTier) : 0;
                // Support work may already have paid this month's active equipment cost here.
                double equipmentCost = allowed > 0 && budget.SupportUsedManDays <= 0 ? ActiveEquipmentCost(equipment) : 0;
                activeEquipment += equipmentCost;
                if (produced > 0)
                {
                    double cost = produced * (UnitMaterialCost(item, external) + unit * (LaborCostPerManDay + OverheadPerManDay(site, equipment))) + engineCost;
                    ReceiveAircraft(item.DesignId, produced, cost, "production", new InventoryContext { SourceId = site.FactoryId, DesignId = item.DesignId, DesignName = item.DisplayName });
                    line.LifetimeProducedUnits = checked(line.LifetimeProducedUnits + produced);
                    equipment.LifetimeProducedUnits = checked(equipment.LifetimeProducedUnits + produced);
                }
                if (equipment != null)
                {
                    equipment.CumulativeBaselineLaborExpenses += baselineLabor;
                    equipment.CumulativeActualLaborExpenses += actualLabor;
                    equipment.CumulativeActiveEquipmentExpenses += equipmentCost;
                }
                string status = site.IsUnderConstruction ? "Under construction."
                    : site.ExpansionMonthsRemaining > 0 ? "Building expansion in progress."
                    : equipment == null ? "No equipment installed."
                    : !equipment.IsReady ? "Equipment installation in progress."
                    : !catalog.ContainsKey(equipment.DesignId) ? "Design is not available for production."
                    : produced > 0 ? $"Produced {produced} aircraft."
                    : planned > 0 && buildable == 0 ? "Waiting for engines."
                    : allowed > 0 ? "Work in progress."
                    : GetRequestedAircraftUnits(site.FactoryId) == 0 ? "Stock target reached."
                    : "No capacity available.";
                string designId = line.AssignedDesignId ?? string.Empty;
                lines.Add(new LineProductionReport(site.FactoryId, site.DisplayName, line.LineId, designId, catalog.TryGetValue(designId, out var named) ? named.DisplayName : designId, line.Employees, planned, line.TotalProductionTargetUnits, line.LifetimeProducedUnits, produced, available, allowed, line.CarryOverManDays, capacityUnits, produced == 0 && allowed <= 0, status, checked(planned * engineCount), 0, 0, GetWarehouseUnits(designId), baselineLabor, actualLabor, Math.Max(0, baselineLabor - actualLabor), equipmentCost));
                if (InventoryJournal != null && equipment != null && GetAircraftStockTarget(equipment.DesignId) is int target)
                {
                    string reason = !isReady ? "site-unavailable" : opening >= target && produced == 0 ? "target-already-covered" : available <= 0 ? "no-capacity" : GetRequestedAircraftUnitsForDesign(equipment.DesignId) > 0 ? "capacity-limited" : "demand-and-target-satisfied";
                    InventoryJournal.RecordDecision(new InventoryProductionDecision(monthIndex, "aircraft:" + equipment.DesignId, site.FactoryId, opening, target, Math.Max(0, target - opening), 100 - budget.PartsAllocationPercent, available, produced, reason));
                }
            }
            var operational = _factories.Where(site => site.IsOperational).ToArray();
            double physical = operational.Sum(site => site.BuildingCapacityManDays);
            double aircraftAvailable = lines.Sum(line => line.AvailableManDays);
            double aircraftUsed = lines.Sum(line => line.UsedManDays);
            double support = _budgets.Values.Sum(budget => budget.SupportUsedManDays);
            return new FactoryMonthlyProductionReport(
                monthIndex,
                date,
                lines,
                new EngineFactoryProductionReport(Array.Empty<EngineProductionReport>(), 0, 0, 0, 0, 0, 0),
                aircraftAvailable,
                aircraftUsed,
                aircraftAvailable > 0 ? aircraftUsed / aircraftAvailable : 0,
                lines.Sum(line => line.ProducedUnits),
                new Dictionary<string, int>(_warehouse, StringComparer.Ordinal),
                _warehouse.Values.Sum(),
                GetMonthlyFactoryMaintenance(),
                activeEquipment + GetMonthlyEquipmentStorageCost())
            {
                TotalPhysicalCapacityManDays = physical,
                TotalStaffCapacityManDays = operational.Sum(site => site.AvailableManDays),
                SupportProductionManDays = support,
                PhysicalCapacityUtilization = physical > 0 ? (aircraftUsed + support) / physical : 0,
                UsesExternalEngineSupply = external
            };
        }

        /// <summary>
        /// Runs after the month's reports are booked: operating age, construction, expansion (the
        /// building steps up one size when it ends) and equipment installation each move one month.
        /// </summary>
        public void AdvanceMonth()
        {
            foreach (var site in _factories)
            {
                if (site.ConstructionMonthsRemaining == 0) site.OperatingMonths++;
                if (site.ConstructionMonthsRemaining > 0) site.ConstructionMonthsRemaining--;
                if (site.ExpansionMonthsRemaining > 0 && --site.ExpansionMonthsRemaining == 0) site.BuildingSize++;
            }
            foreach (var equipment in _equipment.Where(item => item.IsInstalled && item.InstallationMonthsRemaining > 0)) equipment.InstallationMonthsRemaining--;
        }

        public FactoryStateSnapshot CreateSnapshot() => new FactoryStateSnapshot
        {
            Factories = _factories.Select(site => new FactorySiteSnapshot
            {
                FactoryId = site.FactoryId,
                DisplayName = site.DisplayName,
                ConstructionMonthsRemaining = site.ConstructionMonthsRemaining,
                OperatingMonths = site.OperatingMonths,
                WorkforceEmployeeLimit = site.WorkforceEmployeeLimit,
                PartsAllocationPercent = site.PartsAllocationPercent,
                Line = site.Line == null ? null : new FactoryLineSnapshot
                {
                    LineId = site.Line.LineId,
                    AssignedDesignId = site.Line.AssignedDesignId,
                    MonthlyProductionTargetUnits = site.Line.MonthlyProductionTargetUnits,
                    TotalProductionTargetUnits = site.Line.TotalProductionTargetUnits,
                    LifetimeProducedUnits = site.Line.LifetimeProducedUnits,
                    Employees = site.Line.Employees,
                    CarryOverManDays = site.Line.CarryOverManDays
                },
                CapacitySchemaVersion = CapacitySchemaVersion,
                BuildingSize = (int)site.BuildingSize,
                LegacyCapacityMd = site.LegacyCapacityMd,
                NeedsLegacyCapacityMigration = site.NeedsLegacyCapacityMigration,
                BaselineAircraftManDays = site.BaselineAircraftManDays,
                ExpansionMonthsRemaining = site.ExpansionMonthsRemaining
            }).ToArray(),
            Equipment = _equipment.Select(item => new FactoryEquipmentSnapshot
            {
                FactoryId = item.FactoryId,
                LineId = item.LineId,
                EquipmentId = item.EquipmentId,
                DesignId = item.DesignId,
                BuildingSize = (int)item.BuildingSize,
                BaselineProductionManDays = item.BaselineProductionManDays,
                AutomationTier = (int)item.AutomationTier,
                PurchaseCost = item.PurchaseCost,
                IsInstalled = item.IsInstalled,
                InstallationMonthsRemaining = item.InstallationMonthsRemaining,
                LifetimeProducedUnits = item.LifetimeProducedUnits,
                CumulativeBaselineLaborExpenses = item.CumulativeBaselineLaborExpenses,
                CumulativeActualLaborExpenses = item.CumulativeActualLaborExpenses,
                CumulativeActiveEquipmentExpenses = item.CumulativeActiveEquipmentExpenses
            }).ToArray(),
            Warehouse = _warehouse.Select(stock => new FactoryWarehouseEntrySnapshot { DesignId = stock.Key, Units = stock.Value }).ToArray(),
            WarehouseCostBasis = new Dictionary<string, double>(_warehouseCostBasis, StringComparer.Ordinal),
            AircraftStockTargets = new Dictionary<string, int>(_aircraftStockTargets, StringComparer.Ordinal),
            SupportInventory = _supportInventory.Values.Select(Clone).ToArray(),
            SupportWorkOrders = _supportWork.Select(Clone).ToArray(),
            MonthlyBudgets = _budgets.Values.Select(Clone).ToArray(),
            ProductionBudgetMonth = _budgetMonth,
            NextFactorySequence = _nextFactory,
            NextEquipmentSequence = _nextEquipment,
            AutomaticStockReplenishment = AutomaticStockReplenishment,
            UsesExternalEngineSupply = ExternalEngineSupply != null
        };

        /// <summary>
        /// Replaces the whole state. The engine supply is not part of it: the caller sets it again
        /// to match <see cref="FactoryStateSnapshot.UsesExternalEngineSupply"/>.
        /// </summary>
        public void RestoreSnapshot(FactoryStateSnapshot snapshot)
        {
            if (snapshot == null) throw new ArgumentNullException(nameof(snapshot));
            _factories.Clear();
            _equipment.Clear();
            _warehouse.Clear();
            _warehouseCostBasis.Clear();
            _aircraftStockTargets.Clear();
            _supportInventory.Clear();
            _supportWork.Clear();
            _budgets.Clear();
            foreach (var site in snapshot.Factories ?? Array.Empty<FactorySiteSnapshot>())
            {
                var line = site.Line == null ? null : new AircraftProductionLineState
                {
                    LineId = site.Line.LineId,
                    AssignedDesignId = site.Line.AssignedDesignId,
                    MonthlyProductionTargetUnits = site.Line.MonthlyProductionTargetUnits,
                    TotalProductionTargetUnits = site.Line.TotalProductionTargetUnits,
                    LifetimeProducedUnits = site.Line.LifetimeProducedUnits,
                    Employees = site.Line.Employees,
                    CarryOverManDays = site.Line.CarryOverManDays
                };
                _factories.Add(new FactorySiteState(site.FactoryId, site.DisplayName, site.ConstructionMonthsRemaining, site.OperatingMonths, line)
                {
                    WorkforceEmployeeLimit = site.WorkforceEmployeeLimit,
                    PartsAllocationPercent = site.PartsAllocationPercent,
                    BuildingSize = (FactoryBuildingSize)site.BuildingSize,
                    LegacyCapacityMd = site.LegacyCapacityMd,
                    NeedsLegacyCapacityMigration = site.NeedsLegacyCapacityMigration,
                    BaselineAircraftManDays = site.BaselineAircraftManDays,
                    ExpansionMonthsRemaining = site.ExpansionMonthsRemaining
                });
            }
            foreach (var item in snapshot.Equipment ?? Array.Empty<FactoryEquipmentSnapshot>())
            {
                // A save without the equipment's size takes the size of the factory it stands in.
                int size = item.BuildingSize ?? (int)(GetFactory(item.FactoryId)?.BuildingSize ?? FactoryBuildingSize.Small);
                _equipment.Add(new FactoryEquipmentState(item.EquipmentId, item.DesignId, (FactoryAutomationTier)item.AutomationTier, item.PurchaseCost, item.IsInstalled ? item.FactoryId : null, item.IsInstalled ? item.LineId : null, item.InstallationMonthsRemaining, item.LifetimeProducedUnits, item.CumulativeBaselineLaborExpenses, item.CumulativeActualLaborExpenses, item.CumulativeActiveEquipmentExpenses)
                {
                    BuildingSize = (FactoryBuildingSize)size,
                    BaselineProductionManDays = item.BaselineProductionManDays
                });
            }
            foreach (var stock in snapshot.Warehouse ?? Array.Empty<FactoryWarehouseEntrySnapshot>())
                if (stock.Units > 0) _warehouse[stock.DesignId] = stock.Units;
            // A cost basis is restored only for designs that have stock.
            foreach (var basis in snapshot.WarehouseCostBasis ?? new Dictionary<string, double>())
                if (_warehouse.ContainsKey(basis.Key)) _warehouseCostBasis[basis.Key] = Math.Max(0, basis.Value);
            foreach (var target in snapshot.AircraftStockTargets ?? new Dictionary<string, int>())
                _aircraftStockTargets[target.Key] = Math.Max(0, target.Value);
            foreach (var stock in snapshot.SupportInventory ?? Array.Empty<FactorySupportInventorySnapshot>()) _supportInventory[stock.DesignId] = Clone(stock);
            foreach (var order in (snapshot.SupportWorkOrders ?? Array.Empty<FactorySupportWorkOrderSnapshot>()).Where(order => order.RemainingUnits > 0)) _supportWork.Add(Clone(order));
            foreach (var budget in snapshot.MonthlyBudgets ?? Array.Empty<FactoryMonthlyBudgetSnapshot>()) _budgets[budget.FactoryId] = Clone(budget);
            _budgetMonth = snapshot.ProductionBudgetMonth;
            _nextFactory = Math.Max(1, snapshot.NextFactorySequence);
            _nextEquipment = Math.Max(1, snapshot.NextEquipmentSequence);
            AutomaticStockReplenishment = snapshot.AutomaticStockReplenishment;
        }

        private FactorySiteState Find(string factoryId) => GetFactory(factoryId) ?? throw new ArgumentException("Aircraft factory not found.", nameof(factoryId));

        /// <summary>
        /// Production and support need the building finished and not expanding, and ready equipment.
        /// </summary>
        private static bool IsReady(FactorySiteState site, FactoryEquipmentState equipment) => site.IsOperational && site.ExpansionMonthsRemaining == 0 && equipment != null && equipment.IsReady;

        private static void Install(FactorySiteState site, FactoryEquipmentState equipment, int months)
        {
            equipment.FactoryId = site.FactoryId;
            equipment.LineId = site.Line.LineId;
            equipment.InstallationMonthsRemaining = months;
            site.Line.AssignedDesignId = equipment.DesignId;
            site.Line.CarryOverManDays = 0;
            site.BaselineAircraftManDays = equipment.BaselineProductionManDays;
        }

        /// <summary>
        /// A new month opens a fresh budget per factory from its capacity and parts share at that
        /// moment; support and aircraft production then draw on the same budget.
        /// </summary>
        private void OpenBudgets(int monthIndex)
        {
            if (_budgetMonth == monthIndex) return;
            _budgetMonth = monthIndex;
            _budgets.Clear();
            foreach (var site in _factories) Budget(site);
        }

        private FactoryMonthlyBudgetSnapshot Budget(FactorySiteState site)
        {
            if (!_budgets.TryGetValue(site.FactoryId, out var budget))
            {
                budget = new FactoryMonthlyBudgetSnapshot { FactoryId = site.FactoryId, CapacitySchemaVersion = CapacitySchemaVersion, AvailableCapacityManDays = site.AvailableManDays, PartsAllocationPercent = site.PartsAllocationPercent };
                _budgets.Add(site.FactoryId, budget);
            }
            return budget;
        }

        /// <summary>
        /// A line's own wish under manual targets: its monthly target, limited to what remains of a
        /// positive total target.
        /// </summary>
        private static int LineTarget(AircraftProductionLineState line) => line == null ? 0
            : line.TotalProductionTargetUnits > 0 ? Math.Min(line.MonthlyProductionTargetUnits, Math.Max(0, line.TotalProductionTargetUnits - line.LifetimeProducedUnits))
            : line.MonthlyProductionTargetUnits;

        /// <summary>
        /// Airframe work, plus engine work when the line fabricates its engines, scaled by the
        /// automation tier.
        /// </summary>
        private static double UnitManDays(FactoryAircraftTypeCatalogItem item, FactoryAutomationTier tier, bool externalEngines) =>
            Math.Max(Epsilon, (item.Aircraft.Performance.AirframeProductionManDays + (externalEngines ? 0 : item.Aircraft.Performance.EnginesProductionManDays)) * FactoryBalance.GetProductionManDayMultiplier(tier));

        private static double UnitMaterialCost(FactoryAircraftTypeCatalogItem item, bool externalEngines) =>
            item.Aircraft.Performance.AirframeProductionCost + (externalEngines ? 0 : item.Aircraft.Performance.EnginesProductionCost);

        /// <summary>
        /// Building upkeep plus active equipment cost spread over the building's capacity.
        /// </summary>
        private static double OverheadPerManDay(FactorySiteState site, FactoryEquipmentState equipment) =>
            (FactoryBalance.GetBuildingMonthlyMaintenance(site.BuildingSize) + ActiveEquipmentCost(equipment)) / site.BuildingCapacityManDays;

        private static double ActiveEquipmentCost(FactoryEquipmentState equipment) => equipment.PurchaseCost * FactoryBalance.GetMonthlyActiveEquipmentCostShare(equipment.AutomationTier);

        /// <summary>
        /// A null cost leaves the units without a basis; see <see cref="AddWarehouseUnits"/>.
        /// </summary>
        private void ReceiveAircraft(string designId, int units, double? cost, string reason, InventoryContext context)
        {
            int opening = GetWarehouseUnits(designId);
            InventoryJournal?.Record("aircraft:" + designId, opening, units, reason, cost ?? 0, context);
            _warehouse[designId] = checked(opening + units);
            if (cost.HasValue) _warehouseCostBasis[designId] = (_warehouseCostBasis.TryGetValue(designId, out double basis) ? basis : 0) + cost.Value;
        }

        private void ReceiveSpareParts(string group, int units, double cost, string factoryId)
        {
            var stock = SupportStock(group);
            var (basis, unvalued) = Valuation(stock);
            InventoryJournal?.Record("airframe-spare-part:" + group, stock.AirframeSpareParts, units, "production", cost, new InventoryContext { SourceId = factoryId, DesignId = group });
            stock.AirframeSpareParts = checked(stock.AirframeSpareParts + units);
            stock.TotalCostBasis = basis + cost;
            stock.UnvaluedUnits = unvalued;
        }

        private FactorySupportInventorySnapshot SupportStock(string group)
        {
            if (!_supportInventory.TryGetValue(group, out var stock))
            {
                stock = new FactorySupportInventorySnapshot { DesignId = group, TotalCostBasis = 0 };
                _supportInventory.Add(group, stock);
            }
            return stock;
        }

        /// <summary>
        /// A missing basis means every unit is unvalued.
        /// </summary>
        private static (double Basis, int Unvalued) Valuation(FactorySupportInventorySnapshot stock) =>
            (stock.TotalCostBasis ?? 0, stock.TotalCostBasis.HasValue ? stock.UnvaluedUnits : stock.AirframeSpareParts);

        private static int Saturate(long value) => (int)Math.Max(0, Math.Min(int.MaxValue, value));

        private static FactorySupportInventorySnapshot Clone(FactorySupportInventorySnapshot s) => new FactorySupportInventorySnapshot { DesignId = s.DesignId, AirframeSpareParts = s.AirframeSpareParts, TotalCostBasis = s.TotalCostBasis, UnvaluedUnits = s.UnvaluedUnits };

        private static FactorySupportWorkOrderSnapshot Clone(FactorySupportWorkOrderSnapshot s) => new FactorySupportWorkOrderSnapshot { DesignId = s.DesignId, FactoryId = s.FactoryId, Guaranteed = s.Guaranteed, RemainingUnits = s.RemainingUnits, CompletedManDays = s.CompletedManDays, UnitManDays = s.UnitManDays, UnitMaterialCost = s.UnitMaterialCost, UnitOverheadCost = s.UnitOverheadCost };

        private static FactoryMonthlyBudgetSnapshot Clone(FactoryMonthlyBudgetSnapshot s) => new FactoryMonthlyBudgetSnapshot { FactoryId = s.FactoryId, CapacitySchemaVersion = s.CapacitySchemaVersion, AvailableCapacityManDays = s.AvailableCapacityManDays, UsedManDays = s.UsedManDays, PartsAllocationPercent = s.PartsAllocationPercent, SupportUsedManDays = s.SupportUsedManDays };
    }
}
