/*
 * Runs a set of motor plants that turn catalog recipes into engine and parts-group stock. It also
 * keeps a running total cost for each stock key and lets callers consume stock at average cost.
 * Network-wide stock targets, keyed by engine design and by parts group, are mirrored onto every
 * plant making that design. Edits made on a plant are written back through callbacks. Each
 * ProcessMonth call trims the open work orders, tops them up from demand and targets, and spreads
 * them across eligible plants. It then spends each plant's man-days in two passes, posts the costs
 * to a month report and updates stock and cost basis. CreateSnapshot and RestoreSnapshot copy all
 * of this state out and back in.
 */
using System; using System.Collections.Generic; using System.Linq;
namespace GalviVo.Core.Factories {
using Math = System.Math;
/// <summary>
/// Cash is never held here: the Try* and Configure methods only report a cost through an out
/// parameter, and the caller has to deduct it.
/// </summary>
public sealed class EngineManufacturingNetwork {
    /// <summary>
    /// Optional. Every use is null-conditional, and RecordProductionDecisions returns early when it
    /// is null, so production runs the same without a journal.
    /// </summary>
    public Fleet.InventoryJournal InventoryJournal { get; set; }
    public const double ConstructionCost = 40_000_000.0;
    /// <summary>
    /// While set, the site callbacks attached in AttachTargetControls ignore target changes. This
    /// stops MirrorStockTargets' own writes to sites from being fed back into the network
    /// dictionaries.
    /// </summary>
    bool mirroringTargets;
    readonly List<EngineManufacturingSite> sites = new List<EngineManufacturingSite>();
    readonly List<EngineManufacturingWorkSnapshot> work = new List<EngineManufacturingWorkSnapshot>();
    /// <summary>
    /// Engine stock is keyed by engine design id, and part stock below is keyed by parts group id.
    /// The public read-only views wrap these live dictionaries and are built in the constructor.
    /// </summary>
    readonly Dictionary<string, int> engines = new Dictionary<string, int>(StringComparer.Ordinal); public IReadOnlyDictionary<string,int> EngineStock{get;}
    readonly Dictionary<string, int> parts = new Dictionary<string, int>(StringComparer.Ordinal); public IReadOnlyDictionary<string,int> PartStock{get;}
    /// <summary>
    /// Holds the total cost of all units in stock for a key, not a per-unit cost. Consume removes a
    /// proportional share, and GetInventoryValueEntries divides by the count to get the unit cost.
    /// </summary>
    readonly Dictionary<string,double> engineCostBasis=new Dictionary<string,double>(StringComparer.Ordinal);
    readonly Dictionary<string,double> partCostBasis=new Dictionary<string,double>(StringComparer.Ordinal);
    public IReadOnlyDictionary<string,double> EngineStockCostBasis{get;}
    public IReadOnlyDictionary<string,double> PartStockCostBasis{get;}
    /// <summary>
    /// The targets are network-wide, one per design and one per parts group. Sites only carry
    /// mirrored copies in MonthlyEngineTarget and PartReserve.
    /// </summary>
    readonly Dictionary<string,int> engineStockTargets=new Dictionary<string,int>(StringComparer.Ordinal);
    readonly Dictionary<string,int> partsStockTargets=new Dictionary<string,int>(StringComparer.Ordinal);
    /// <summary>
    /// Maps an engine design to its parts group. PartsGroupFor falls back to the design id itself
    /// when a design has no entry.
    /// </summary>
    readonly Dictionary<string,string> enginePartsGroups=new Dictionary<string,string>(StringComparer.Ordinal);
    /// <summary>
    /// These feed the generated ids, formatted with three digits for plants (first is
    /// "engine-plant.001") and four for equipment.
    /// </summary>
    int nextSite = 1, nextEquipment = 1;
    /// <summary>
    /// lastMonth starts at -1 so that month 0 is the first index ProcessMonth accepts.
    /// </summary>
    readonly List<StoredEngineEquipment> storedEquipment=new List<StoredEngineEquipment>(); int lastMonth = -1;
    public EngineManufacturingNetwork(){EngineStock=new System.Collections.ObjectModel.ReadOnlyDictionary<string,int>(engines);PartStock=new System.Collections.ObjectModel.ReadOnlyDictionary<string,int>(parts);EngineStockCostBasis=new System.Collections.ObjectModel.ReadOnlyDictionary<string,double>(engineCostBasis);PartStockCostBasis=new System.Collections.ObjectModel.ReadOnlyDictionary<string,double>(partCostBasis);}
    public IReadOnlyList<StoredEngineEquipment> StoredEquipment=>storedEquipment.AsReadOnly();
    /// <summary>
    /// Each stored item costs 0.01% of its purchase cost per month; for example, equipment bought
    /// for 2,000,000 adds 200.
    /// </summary>
    public double MonthlyEquipmentStorageCost=>storedEquipment.Sum(e=>e.PurchaseCost*0.0001);
    public IReadOnlyList<EngineManufacturingSite> Sites => sites.AsReadOnly();
    public int GetEngineUnits(string id) => engines.TryGetValue(id, out var value) ? value : 0;
    public int GetPartUnits(string groupId) => parts.TryGetValue(groupId, out var value) ? value : 0;
    /// <summary>
    /// Without an explicit target, the target is the largest non-negative MonthlyEngineTarget among
    /// plants making the design. For example, plants at 5 and -3 give 5, and no plants give 0.
    /// </summary>
    public int GetEngineStockTarget(string designId) => engineStockTargets.TryGetValue(designId,out var value)?value:sites.Where(site=>site.EngineDesignId==designId).Select(site=>Math.Max(0,site.MonthlyEngineTarget)).DefaultIfEmpty(0).Max();
    public int GetPartsStockTarget(string groupId) => partsStockTargets.TryGetValue(groupId,out var value)?value:sites.Where(site=>PartsGroupFor(site.EngineDesignId)==groupId).Select(site=>Math.Max(0,site.PartReserve)).DefaultIfEmpty(0).Max();
    /// <summary>
    /// Overwrites the design-to-group mapping and both targets, then pushes them to every plant. A
    /// negative count for either target throws.
    /// </summary>
    public void SetStockTargets(string engineDesignId,string partsGroupId,int engines,int parts){
        if(string.IsNullOrWhiteSpace(engineDesignId)||string.IsNullOrWhiteSpace(partsGroupId))throw new ArgumentException("A motor design and parts group are required.");
        if(engines<0||parts<0)throw new ArgumentOutOfRangeException(nameof(engines));
        enginePartsGroups[engineDesignId]=partsGroupId;engineStockTargets[engineDesignId]=engines;partsStockTargets[partsGroupId]=parts;MirrorStockTargets();
    }
    string PartsGroupFor(string designId)=>enginePartsGroups.TryGetValue(designId,out var group)?group:designId;
    /// <summary>
    /// Edits on a plant become network targets, so changing one plant's target then changes every
    /// plant making the same design (or parts group) through MirrorStockTargets. Plants with no
    /// design are ignored.
    /// </summary>
    void AttachTargetControls(EngineManufacturingSite site){
        site.EngineTargetChanged=value=>{if(mirroringTargets||string.IsNullOrWhiteSpace(site.EngineDesignId))return;engineStockTargets[site.EngineDesignId]=Math.Max(0,value);MirrorStockTargets();};
        site.PartReserveChanged=value=>{if(mirroringTargets||string.IsNullOrWhiteSpace(site.EngineDesignId))return;partsStockTargets[PartsGroupFor(site.EngineDesignId)]=Math.Max(0,value);MirrorStockTargets();};
    }
    /// <summary>
    /// The try/finally clears the flag even if a site setter throws, so the callbacks are not left
    /// disabled.
    /// </summary>
    void MirrorStockTargets(){
        mirroringTargets=true;
        try{foreach(var site in sites.Where(site=>!string.IsNullOrWhiteSpace(site.EngineDesignId))){
            if(engineStockTargets.TryGetValue(site.EngineDesignId,out var engine))site.MonthlyEngineTarget=engine;
            if(partsStockTargets.TryGetValue(PartsGroupFor(site.EngineDesignId),out var parts))site.PartReserve=parts;
        }}finally{mirroringTargets=false;}
    }
    /// <summary>
    /// Records each catalog item's parts group. Targets are seeded only for keys that have none
    /// yet, using the largest value among the plants, so existing targets are never overwritten.
    /// Called with an empty catalog, it seeds from the plants alone.
    /// </summary>
    void RegisterCatalog(IReadOnlyDictionary<string,EngineManufacturingCatalogItem> catalog){
        foreach(var item in catalog.Values)enginePartsGroups[item.EngineDesignId]=item.PartsGroupId;
        foreach(var group in sites.Where(site=>!string.IsNullOrWhiteSpace(site.EngineDesignId)).GroupBy(site=>site.EngineDesignId))
            if(!engineStockTargets.ContainsKey(group.Key))engineStockTargets[group.Key]=group.Max(site=>Math.Max(0,site.MonthlyEngineTarget));
        foreach(var group in sites.Where(site=>!string.IsNullOrWhiteSpace(site.EngineDesignId)).GroupBy(site=>PartsGroupFor(site.EngineDesignId)))
            if(!partsStockTargets.ContainsKey(group.Key))partsStockTargets[group.Key]=group.Max(site=>Math.Max(0,site.PartReserve));
        MirrorStockTargets();
    }
    public bool TryConsumeEngineUnits(string id,int units)=>TryConsumeEngineUnits(id,units,out _);
    /// <summary>
    /// The prefix names the stock key in the inventory journal; engines and parts share the Consume
    /// logic with their own stock and basis dictionaries.
    /// </summary>
    public bool TryConsumeEngineUnits(string id,int units,out double consumedCost)=>Consume(engines,engineCostBasis,id,units,"motor-engine:",out consumedCost);
    public bool TryConsumePartUnits(string groupId,int units)=>TryConsumePartUnits(groupId,units,out _);
    public bool TryConsumePartUnits(string groupId,int units,out double consumedCost)=>Consume(parts,partCostBasis,groupId,units,"motor-part:",out consumedCost);
    /// <summary>
    /// Gives an estimated total cost to stock that has no cost basis yet, so later consumption and
    /// production do not throw. Stock whose design is not in the catalog, or whose parts group has
    /// no anchor item, stays without a basis.
    /// </summary>
    public void InitializeInventoryCostBasis(IReadOnlyDictionary<string,EngineManufacturingCatalogItem> catalog){
        if(catalog==null)throw new ArgumentNullException(nameof(catalog));RegisterCatalog(catalog);
        // Overhead per man-day of a small hand-built plant: half the building maintenance plus the
        // equipment's monthly active share, divided by the building's man-day capacity. It is
        // added to the 80 per man-day that ProcessMonth charges as labor.
        double maintenance=(Maintenance(Balance.FactoryBuildingSize.Small)+Balance.FactoryBalance.GetEquipmentPurchaseCost(Balance.FactoryAutomationTier.HandBuilt,Balance.FactoryBuildingSize.Small)*Balance.FactoryBalance.GetMonthlyActiveEquipmentCostShare(Balance.FactoryAutomationTier.HandBuilt))/Balance.FactoryBalance.GetBuildingCapacityManDays(Balance.FactoryBuildingSize.Small);
        // Example: 10 engines with material 1,000 and 20 man-days give 10 × (1,000 + 20 × (80 +
        // overhead)).
        foreach(var entry in engines.Where(entry=>!engineCostBasis.ContainsKey(entry.Key)))if(catalog.TryGetValue(entry.Key,out var i))engineCostBasis[entry.Key]=entry.Value*(i.MaterialCost+i.ManDays*(80+maintenance));
        // Parts are valued at 1% of the anchor recipe's material and man-days per unit, the same
        // scale ProcessMonth uses for parts work.
        foreach(var entry in parts.Where(entry=>!partCostBasis.ContainsKey(entry.Key)))if(Anchor(catalog,entry.Key)is{} item)partCostBasis[entry.Key]=entry.Value*.01*(item.MaterialCost+item.ManDays*(80+maintenance));
    }
    /// <summary>
    /// Motor plants pay half the general factory maintenance; expansion and construction below are
    /// halved the same way.
    /// </summary>
    public static double Maintenance(Balance.FactoryBuildingSize size)=>Balance.FactoryBalance.GetBuildingMonthlyMaintenance(size)*.5;
    public static double ExpansionCost(Balance.FactoryBuildingSize size)=>Balance.FactoryBalance.GetExpansionCost(size)*.5;
    public bool TryConstruct(double cash,out double cost,out string message)=>TryConstruct(Balance.FactoryBuildingSize.Small,cash,out cost,out message);
    /// <summary>
    /// The cost is set before the cash check so a refusal still reports the price. A new plant has
    /// no design and waits out its construction months in AdvanceMonth before it is operational.
    /// </summary>
    public bool TryConstruct(Balance.FactoryBuildingSize size,double cash,out double cost,out string message){
        cost=Balance.FactoryBalance.GetConstructionCost(size)*.5;
        if(cash<cost){message="Insufficient cash for motor plant.";return false;}
        var site=new EngineManufacturingSite{SiteId=$"engine-plant.{nextSite++:D3}",BuildingSize=size,ConstructionMonthsRemaining=Balance.FactoryBalance.GetConstructionMonths(size)};
        sites.Add(site);AttachTargetControls(site);
        message=$"{size} motor plant construction started ({Balance.FactoryBalance.GetConstructionMonths(size)} months).";return true;
    }
    public bool TryExpand(string siteId,double cash,out double cost,out string message){
        // Expansion needs an operational plant that is not already expanding and is not Large.
        // Find throws for an unknown id rather than returning false.
        cost=0;var site=Find(siteId);if(!site.IsOperational||site.ExpansionMonthsRemaining>0||site.BuildingSize==Balance.FactoryBuildingSize.Large){message="Plant cannot be expanded now.";return false;}
        // The plant must be emptied first through TryStoreEquipment, because expansion changes
        // BuildingSize and reinstalling needs a matching size.
        if(!string.IsNullOrWhiteSpace(site.EngineDesignId)){message="Move equipment to the depot before expanding the motor plant.";return false;}
        cost=ExpansionCost(site.BuildingSize);if(cash<cost){message="Insufficient cash for motor plant expansion.";return false;}
        // Completion is handled by AdvanceMonth, which raises BuildingSize by one step when the
        // counter reaches zero.
        site.ExpansionMonthsRemaining=Balance.FactoryBalance.GetExpansionMonths(site.BuildingSize);message="Motor plant expansion started; manufacturing pauses until completion.";return true;
    }
    /// <summary>
    /// With the same design and tier this only updates the targets at no cost. A new design or tier
    /// buys new equipment, sends any old equipment to the depot and restarts installation.
    /// </summary>
    public bool Configure(string siteId,EngineManufacturingCatalogItem item,Balance.FactoryAutomationTier tier,int monthlyEngineTarget,int partReserve,double cash,out double cost,out string message){
        Validate(item);var site=Find(siteId);cost=0;if(monthlyEngineTarget<0||partReserve<0)throw new ArgumentOutOfRangeException(nameof(monthlyEngineTarget));
        if(!site.IsOperational||site.ExpansionMonthsRemaining>0||site.InstallationMonthsRemaining>0){message="Wait for construction or equipment installation.";return false;}
        // Registering the item first also seeds targets for designs already running on plants,
        // which decides the keep flags on the next line.
        RegisterCatalog(new Dictionary<string,EngineManufacturingCatalogItem>{[item.EngineDesignId]=item});
        // If the new design or parts group already has a network target, switching a plant to it
        // keeps that target. For example, moving to a design already targeted at 12 elsewhere
        // ignores a passed target of 5.
        bool differentDesign=site.EngineDesignId!=item.EngineDesignId,keepEngineTarget=engineStockTargets.ContainsKey(item.EngineDesignId),keepPartsTarget=partsStockTargets.ContainsKey(item.PartsGroupId);
        if(differentDesign||site.AutomationTier!=tier){
            // Work with progress at this plant would lose its paid man-days when StoreEquipment
            // removes the plant's orders, so replacement is refused until it finishes.
            if(work.Any(order=>order.SiteId==siteId&&order.CompletedManDays>0)){message="Complete manufacturing WIP before replacing equipment.";return false;}
            cost=Balance.FactoryBalance.GetEquipmentPurchaseCost(tier,site.BuildingSize);if(cash<cost){message="Insufficient cash for motor equipment.";return false;}
            // Orders for this plant that have no progress are dropped here. They are raised again
            // from targets and demand in the next ProcessMonth.
            if(!string.IsNullOrWhiteSpace(site.EngineDesignId))StoreEquipment(site);
            site.EquipmentCost=cost;site.EquipmentId=$"motor-equipment.{nextEquipment++:D4}";
            site.EngineDesignId=item.EngineDesignId;site.AutomationTier=tier;site.InstallationMonthsRemaining=Balance.FactoryBalance.GetInitialInstallationMonths(tier);
        }
        SetStockTargets(item.EngineDesignId,item.PartsGroupId,differentDesign&&keepEngineTarget?GetEngineStockTarget(item.EngineDesignId):monthlyEngineTarget,differentDesign&&keepPartsTarget?GetPartsStockTarget(item.PartsGroupId):partReserve);
        message="Motor stock targets and equipment configured.";return true;
    }
    /// <summary>
    /// Requires IsReady, so plants still being built or installed cannot send equipment to the
    /// depot.
    /// </summary>
    public bool TryStoreEquipment(string siteId,out string message){var site=Find(siteId);if(!site.IsReady){message="Complete installation before storing equipment.";return false;}StoreEquipment(site);message="Motor equipment moved to the Central Equipment Depot; paid work in progress was discarded without refund.";return true;}
    void StoreEquipment(EngineManufacturingSite site){
        // Equipment that never received an id gets a fresh one from the shared counter, so depot
        // entries can always be picked by id.
        storedEquipment.Add(new StoredEngineEquipment{EquipmentId=string.IsNullOrEmpty(site.EquipmentId)?$"motor-equipment.{nextEquipment++:D4}":site.EquipmentId,EngineDesignId=site.EngineDesignId,AutomationTier=site.AutomationTier,BuildingSize=site.BuildingSize,PurchaseCost=site.EquipmentCost});
        // The design id is cleared before the targets are zeroed, so the site callbacks return
        // early and the network-wide targets survive the store.
        work.RemoveAll(o=>o.SiteId==site.SiteId);site.EngineDesignId=string.Empty;site.EquipmentCost=0;site.EquipmentId=string.Empty;site.MonthlyEngineTarget=0;site.PartReserve=0;
    }
    /// <summary>
    /// The stored equipment must match the plant's size, and the plant must be operational, not
    /// expanding and empty. Reinstalling costs 3% of the original purchase, for example 30,000 for
    /// equipment bought at 1,000,000.
    /// </summary>
    public bool TryReinstallEquipment(string equipmentId,string siteId,double cash,out double cost,out string message){
        cost=0;var central=storedEquipment.FirstOrDefault(e=>e.EquipmentId==equipmentId);var site=Find(siteId);
        if(central==null||!site.IsOperational||site.ExpansionMonthsRemaining>0||!string.IsNullOrWhiteSpace(site.EngineDesignId)||site.BuildingSize!=central.BuildingSize){message="Select an empty operational motor plant of the same size as the equipment.";return false;}
        cost=central.PurchaseCost*.03;if(cash<cost){message="Insufficient cash for equipment reinstallation.";return false;}
        site.EngineDesignId=central.EngineDesignId;site.AutomationTier=central.AutomationTier;site.EquipmentCost=central.PurchaseCost;site.EquipmentId=central.EquipmentId;
        // Mirroring gives the plant the current network targets for the reinstalled design, since
        // StoreEquipment zeroed its own copies.
        site.InstallationMonthsRemaining=Balance.FactoryBalance.GetReinstallationMonths(central.AutomationTier);MirrorStockTargets();storedEquipment.Remove(central);message="Motor equipment reinstallation started.";return true;
    }
    /// <summary>
    /// Scrapping returns 15% of the purchase cost. An unknown id yields zero income and false.
    /// </summary>
    public bool TryScrapStoredEquipment(string equipmentId,out double income){var item=storedEquipment.FirstOrDefault(e=>e.EquipmentId==equipmentId);income=item==null?0:item.PurchaseCost*.15;return item!=null&&storedEquipment.Remove(item);}    
    public void SetWorkforceEmployeeLimit(string id,int employees){
        if(employees<0)throw new ArgumentOutOfRangeException(nameof(employees));
        Find(id).WorkforceEmployeeLimit=employees;
    }
    /// <summary>
    /// ProcessMonth uses this percent as the share of a plant's man-days that parts orders may take
    /// in the first pass.
    /// </summary>
    public void SetPartsAllocationPercent(string siteId,int percent)=>Find(siteId).PartsAllocationPercent=percent;    
    /// <summary>
    /// OperatingMonths counts from the state before this month's countdowns. A plant whose
    /// expansion counter reaches zero moves to the next BuildingSize value at that moment.
    /// </summary>
    public void AdvanceMonth(){foreach(var site in sites){if(site.IsOperational)site.OperatingMonths++;if(site.ConstructionMonthsRemaining>0)site.ConstructionMonthsRemaining--;if(site.InstallationMonthsRemaining>0)site.InstallationMonthsRemaining--;if(site.ExpansionMonthsRemaining>0&&--site.ExpansionMonthsRemaining==0)site.BuildingSize++;}}
    public EngineManufacturingMonthReport ProcessMonth(int monthIndex, IReadOnlyDictionary<string, EngineManufacturingCatalogItem> catalog, IEnumerable<EngineManufacturingDemand> demands)
    {   if (monthIndex < 0 || monthIndex <= lastMonth) throw new InvalidOperationException("Motor manufacturing month already processed or out of order.");
        if (catalog == null || demands == null) throw new ArgumentNullException(nameof(catalog));
        // Points journal entries written during this month at the month index.
        if (InventoryJournal != null) InventoryJournal.MonthIndex = monthIndex;
        foreach (var r in catalog.Values) Validate(r);
        // Must run before production, because the production step throws when stock exists with no
        // cost basis.
        InitializeInventoryCostBasis(catalog);
        // Demands are read once into a list so every later step sees the same set. The opening
        // stock copies feed the decision records after production.
        var requested=demands.ToList(); var openingEngines=new Dictionary<string,int>(engines,StringComparer.Ordinal);var openingParts=new Dictionary<string,int>(parts,StringComparer.Ordinal);
        // Existing orders are trimmed to the current shortfall before new orders are added below.
        ReconcileMonthlyTargets(catalog,requested);
        // Maintenance is charged for every operational plant whether or not it works. Active
        // equipment cost is added later only for plants that spend man-days.
        var report = new EngineManufacturingMonthReport {MonthIndex = monthIndex, MaintenanceExpenses = sites.Where(s=>s.IsOperational).Sum(s=>Maintenance(s.BuildingSize)),EquipmentExpenses=MonthlyEquipmentStorageCost}; foreach (var site in sites) { site.LastProductionMonth=monthIndex;site.LastProducedParts=site.LastProducedEngines=0; }
        // The targets grow across the priorities. With non-aircraft demand of 3 and aircraft
        // demand of 4, EnsureTarget is called with 3 at priority 0, then 7 at priorities 1 and 2.
        // This promotes or splits orders so earlier priorities are covered first.
        foreach (var group in requested.GroupBy(d => d.EngineDesignId, StringComparer.Ordinal)) if (catalog.TryGetValue(group.Key, out var item)) { int target=0;for(int priority=0;priority<3;priority++)EnsureTarget(item,false,target=SaturateTarget(target+(long)SumTargets(group.Where(d=>Priority(d)==priority).Select(d=>d.Engines))),priority); }
        // Parts demand is grouped by parts group and planned against the group's anchor recipe,
        // since parts have no recipe of their own.
        foreach (var group in requested.GroupBy(d => d.PartsGroupId, StringComparer.Ordinal)) if (Anchor(catalog, group.Key) is { } item) { int target=0;for(int priority=0;priority<3;priority++)EnsureTarget(item,true,target=SaturateTarget(target+(long)SumTargets(group.Where(d=>Priority(d)==priority).Select(d=>d.Parts))),priority); }
        // Designs running on at least one plant also get priority-2 orders, up to the larger of
        // the stock target and this month's total demand.
        foreach (var group in sites.Where(s => catalog.ContainsKey(s.EngineDesignId)).GroupBy(s => s.EngineDesignId)) {
            var itemForNewWork = catalog[group.Key];
            EnsureTarget(
                        itemForNewWork,
                        false,
                        Math.Max(GetEngineStockTarget(group.Key), SumTargets(requested.Where(d => d.EngineDesignId == group.Key).Select(d => d.Engines))),
                        2);
        }
        // Anchor may be null when no catalog item claims the group; such groups get no
        // target-driven parts orders.
        foreach (var group in sites.Where(s => catalog.ContainsKey(s.EngineDesignId)).GroupBy(s => catalog[s.EngineDesignId].PartsGroupId)) {
            var anchor=Anchor(catalog,group.Key);
            if(anchor!=null)
                EnsureTarget(anchor,true,Math.Max(GetPartsStockTarget(group.Key),SumTargets(requested.Where(d=>d.PartsGroupId==group.Key).Select(d=>d.Parts))),2);
        }
        // used tracks man-days spent per plant this month across all orders. paidEquipment makes
        // sure a plant's active equipment cost is charged at most once a month, and only if it
        // works.
        var used = sites.ToDictionary(s => s.SiteId, s => 0.0, StringComparer.Ordinal); var paidEquipment=new HashSet<string>(StringComparer.Ordinal);
        // Pass 0 runs all orders, parts first, then by priority (0 first), with started orders
        // first. Pass 1 reruns only parts orders so they can use capacity left over beyond the
        // allocation percent. ToArray is needed because dispatch and completion change the work
        // list.
        for(int pass=0;pass<2;pass++) foreach(var order in work.Where(w=>pass==0||w.IsParts).OrderByDescending(w=>w.IsParts).ThenBy(w=>w.Priority).ThenByDescending(w=>w.CompletedManDays>0).ToArray()) if(catalog.TryGetValue(order.EngineDesignId,out var recipe)) {
            // Each yielded assignment is checked again against a ready plant that makes the
            // matching design or parts group; assignments with no such plant are skipped.
            foreach(var assignment in DispatchWork(order,recipe,catalog,pass,used,report)){var site=sites.FirstOrDefault(s=>s.SiteId==assignment.SiteId&&s.IsReady&&catalog.ContainsKey(s.EngineDesignId)&&(assignment.IsParts?catalog[s.EngineDesignId].PartsGroupId==assignment.PartsGroupId:s.EngineDesignId==assignment.EngineDesignId));if(site==null)continue;
                // Unit costs are fixed when an assignment starts and kept while it has progress.
                // Parts take 1% of the recipe, and overhead is the plant's monthly maintenance
                // plus equipment share, spread over its man-day capacity.
                if(assignment.CompletedManDays<=0){assignment.SiteId=site.SiteId;assignment.UnitManDays=recipe.ManDays*(assignment.IsParts?.01:1)*Balance.FactoryBalance.GetEngineProductionManDayMultiplier(site.AutomationTier);assignment.UnitMaterialCost=recipe.MaterialCost*(assignment.IsParts?.01:1);assignment.UnitOverheadCost=assignment.UnitManDays*(Maintenance(site.BuildingSize)+site.EquipmentCost*Balance.FactoryBalance.GetMonthlyActiveEquipmentCostShare(site.AutomationTier))/site.BuildingCapacityManDays;}
                double usedCategory=report.PartsManDaysBySite.TryGetValue(site.SiteId,out double partsUsed)?partsUsed:0;
                // Example with 100 available man-days and 30%: pass 0 parts may use up to 30, pass
                // 1 parts up to 100 in total. Engines may use what parts and engines together have
                // not already used.
                double partsLimit=assignment.IsParts?(pass==0?site.AvailableManDays*site.PartsAllocationPercent/100:site.AvailableManDays):site.AvailableManDays-usedCategory;
                double categoryUsed=assignment.IsParts?report.PartsManDaysBySite.TryGetValue(site.SiteId,out double usedParts)?usedParts:0:report.ProductionManDaysBySite.TryGetValue(site.SiteId,out double usedProduction)?usedProduction:0;
                // The amount is the least of the category's room, the plant's unused man-days, and
                // the man-days still needed to finish the assignment.
                double allowed=Math.Min(Math.Min(Math.Max(0,partsLimit-categoryUsed),Math.Max(0,site.AvailableManDays-used[site.SiteId])),assignment.RemainingUnits*assignment.UnitManDays-assignment.CompletedManDays);
                // Both per-site entries are created so the report lists either category for every
                // plant that worked this month.
                if(allowed<=0)continue;used[site.SiteId]+=allowed;report.UsedManDays+=allowed;if(!report.ProductionManDaysBySite.ContainsKey(site.SiteId))report.ProductionManDaysBySite[site.SiteId]=0;if(!report.PartsManDaysBySite.ContainsKey(site.SiteId))report.PartsManDaysBySite[site.SiteId]=0;
                if(assignment.IsParts)report.PartsManDaysBySite[site.SiteId]+=allowed;else report.ProductionManDaysBySite[site.SiteId]+=allowed;report.LaborExpenses += allowed*80;
                // Material is charged as man-days are spent, in proportion to the fraction of a
                // unit they cover.
                report.MaterialExpenses+=allowed/assignment.UnitManDays*assignment.UnitMaterialCost;if(paidEquipment.Add(site.SiteId))report.EquipmentExpenses+=site.EquipmentCost*Balance.FactoryBalance.GetMonthlyActiveEquipmentCostShare(site.AutomationTier);
                // The small epsilon lets rounding errors complete a unit. Example: unit 2.5
                // man-days, 2.4 done plus 5.1 allowed makes 7.5, which completes 3 units and
                // carries 0.
                assignment.CompletedManDays+=allowed;int whole=Math.Min(assignment.RemainingUnits,(int)Math.Floor((assignment.CompletedManDays+.0000001)/assignment.UnitManDays));assignment.CompletedManDays=Math.Max(0,assignment.CompletedManDays-whole*assignment.UnitManDays);assignment.RemainingUnits-=whole;
                // Finished units cost material plus 80 per man-day plus the frozen overhead. The
                // checked addition throws rather than wrap the stock count, and the journal gets
                // an entry only when whole units finish.
                var inventory=assignment.IsParts?parts:engines;var inventoryKey=assignment.IsParts?assignment.PartsGroupId:assignment.EngineDesignId;var basisValues=assignment.IsParts?partCostBasis:engineCostBasis;int opening=inventory.TryGetValue(inventoryKey,out var existing)?existing:0;if(opening>0&&!basisValues.ContainsKey(inventoryKey))throw new InvalidOperationException("Initialize motor inventory cost basis before production.");double unitCost=assignment.UnitMaterialCost+assignment.UnitManDays*80+assignment.UnitOverheadCost;double producedCost=whole*unitCost;int total=checked(opening+whole);if(whole>0) InventoryJournal?.Record((assignment.IsParts?"motor-part:":"motor-engine:")+inventoryKey,opening,whole,"production",producedCost,new Fleet.InventoryContext{SourceId=site.SiteId});
                // Adding produced cost to the running total keeps the average cost right for
                // Consume and for the inventory values.
                basisValues[inventoryKey]=(basisValues.TryGetValue(inventoryKey,out var basis)?basis:0)+producedCost;inventory[inventoryKey]=total;
                if(assignment.IsParts)report.CompletedPartCostBasis+=producedCost; else report.CompletedEngineCostBasis+=producedCost;
                if(assignment.IsParts){report.CompletedParts+=whole;checked{site.LastProducedParts+=whole;site.LifetimeProducedParts+=whole;}} else {report.CompletedEngines+=whole;checked{site.LastProducedEngines+=whole;site.LifetimeProducedEngines+=whole;}report.ProducedEnginesByDesign[assignment.EngineDesignId]=checked((report.ProducedEnginesByDesign.TryGetValue(assignment.EngineDesignId,out int units)?units:0)+whole);}
                // Finished assignments leave the work list; unfinished ones keep their progress
                // for the next month.
                if(assignment.RemainingUnits==0)work.Remove(assignment);
            }
        }
        // Runs after production so each plant's LastProduced counts for this month are final.
        RecordProductionDecisions(monthIndex,catalog,requested,openingEngines,openingParts);
        lastMonth=monthIndex;return report;
    }    IEnumerable<EngineManufacturingWorkSnapshot> DispatchWork(EngineManufacturingWorkSnapshot source,EngineManufacturingCatalogItem recipe,IReadOnlyDictionary<string,EngineManufacturingCatalogItem> catalog,int pass,IReadOnlyDictionary<string,double> used,EngineManufacturingMonthReport report){
        // Eligible plants are ready, have man-days and a catalogued design. For parts orders any
        // design in the same parts group qualifies, so parts can be shared between designs.
        var eligible=sites.Where(site=>site.IsReady&&site.AvailableManDays>0&&catalog.TryGetValue(site.EngineDesignId,out var e)&&(source.IsParts?e.PartsGroupId==source.PartsGroupId:site.EngineDesignId==source.EngineDesignId)).ToArray();
        // With one eligible plant, a fresh order goes there whole. A started order stays whole
        // only if it is already at that plant and its frozen costs still match the plant's current
        // recipe.
        if(eligible.Length==1&&(source.CompletedManDays<=0||source.SiteId==eligible[0].SiteId&&HasCurrentRecipe(source,recipe,eligible[0]))){source.SiteId=eligible[0].SiteId;yield return source;yield break;}
        // A started order keeps one unit and its progress; the rest is split off as a fresh order
        // and distributed below. Example: 5 units with 1.2 man-days done yield the started single
        // unit, then a 4-unit fresh order.
        if(source.CompletedManDays>0){EngineManufacturingWorkSnapshot untouched=null;if(source.RemainingUnits>1){untouched=Clone(source);untouched.RemainingUnits--;untouched.CompletedManDays=0;untouched.SiteId=string.Empty;source.RemainingUnits=1;work.Add(untouched);}yield return source;if(untouched==null)yield break;source=untouched;}
        // The allocator returns a unit quota per plant id, from each plant's capacity, usage,
        // category room and unit man-days, for the order's remaining units.
        var quotas=SharedProductionAllocator.AllocateUnits(eligible.Select(site=>{
            double categoryRemaining=RemainingCategoryManDays(site,source.IsParts,pass,used,report);
            return new ProductionAllocationCandidate(site.SiteId,(int)site.AutomationTier,site.AvailableManDays,used[site.SiteId],categoryRemaining,recipe.ManDays*(source.IsParts?.01:1)*Balance.FactoryBalance.GetEngineProductionManDayMultiplier(site.AutomationTier),0);
        }),source.RemainingUnits);
        // Quotas become separate assignments, highest automation tier first, then by plant id.
        // Each one is added to the work list and taken off the source's remaining units.
        foreach(var site in eligible.OrderByDescending(site=>site.AutomationTier).ThenBy(site=>site.SiteId,StringComparer.Ordinal)){
            if(!quotas.TryGetValue(site.SiteId,out int quota)||quota<=0)continue;
            var assignment=Clone(source);assignment.RemainingUnits=Math.Min(source.RemainingUnits,quota);assignment.SiteId=site.SiteId;assignment.CompletedManDays=0;source.RemainingUnits-=assignment.RemainingUnits;work.Add(assignment);yield return assignment;
        }
        // Units left without a quota stay on the source order and wait for a later pass or month.
        if(source.RemainingUnits==0)work.Remove(source);
    }
    /// <summary>
    /// Recomputes the unit costs the way ProcessMonth does when an assignment starts. A mismatch
    /// means the plant's tier, size, equipment or the recipe has changed since the order began.
    /// </summary>
    static bool HasCurrentRecipe(EngineManufacturingWorkSnapshot order,EngineManufacturingCatalogItem recipe,EngineManufacturingSite site){
        double scale=order.IsParts?.01:1,manDays=recipe.ManDays*scale*Balance.FactoryBalance.GetEngineProductionManDayMultiplier(site.AutomationTier),overhead=manDays*(Maintenance(site.BuildingSize)+site.EquipmentCost*Balance.FactoryBalance.GetMonthlyActiveEquipmentCostShare(site.AutomationTier))/site.BuildingCapacityManDays;
        return SameCost(order.UnitManDays,manDays)&&SameCost(order.UnitMaterialCost,recipe.MaterialCost*scale)&&SameCost(order.UnitOverheadCost,overhead);
    }
    /// <summary>
    /// The tolerance is relative with a floor of 1: it is 1e-7 for an expected 0.5 and 0.1 for an
    /// expected 1,000,000.
    /// </summary>
    static bool SameCost(double actual,double expected)=>Math.Abs(actual-expected)<=1e-7*Math.Max(1,Math.Abs(expected));    
    /// <summary>
    /// Uses the same category limits as the production step, so the allocator sees the room each
    /// plant really has for this category and pass.
    /// </summary>
    static double RemainingCategoryManDays(EngineManufacturingSite site,bool isParts,int pass,IReadOnlyDictionary<string,double> used,EngineManufacturingMonthReport report){
        double parts=report.PartsManDaysBySite.TryGetValue(site.SiteId,out double usedParts)?usedParts:0;
        double production=report.ProductionManDaysBySite.TryGetValue(site.SiteId,out double usedProduction)?usedProduction:0;
        double limit=isParts?pass==0?site.AvailableManDays*site.PartsAllocationPercent/100-parts:site.AvailableManDays-parts:site.AvailableManDays-parts-production;
        return Math.Max(0,Math.Min(limit,site.AvailableManDays-used[site.SiteId]));
    }
    /// <summary>
    /// Each plant making a catalogued design gets one engine decision and one parts-group decision.
    /// The target is the larger of this month's demand and the stock target.
    /// </summary>
    void RecordProductionDecisions(int monthIndex,IReadOnlyDictionary<string,EngineManufacturingCatalogItem> catalog,IReadOnlyList<EngineManufacturingDemand> requested,IReadOnlyDictionary<string,int> openingEngines,IReadOnlyDictionary<string,int> openingParts){
        if(InventoryJournal==null)return;
        foreach(var site in sites)if(catalog.TryGetValue(site.EngineDesignId,out var item))foreach(bool isParts in new[]{false,true}){
            string key=isParts?item.PartsGroupId:item.EngineDesignId;int opening=(isParts?openingParts:openingEngines).TryGetValue(key,out int value)?value:0;
            int sales=SumTargets(requested.Where(d=>isParts?d.PartsGroupId==key:d.EngineDesignId==key).Select(d=>isParts?d.Parts:d.Engines));int target=Math.Max(sales,isParts?GetPartsStockTarget(key):GetEngineStockTarget(key));int produced=isParts?site.LastProducedParts:site.LastProducedEngines;
            // Reasons are checked in order. For example, a ready plant with opening stock 10,
            // target 8 and nothing produced reports target-already-covered. Open work left for the
            // key means capacity-limited.
            bool hasWork=work.Any(w=>w.IsParts==isParts&&(isParts?w.PartsGroupId==key:w.EngineDesignId==key));string reason=!site.IsReady?"site-unavailable":opening>=target&&produced==0?"target-already-covered":site.AvailableManDays<=0?"no-capacity":hasWork?"capacity-limited":"demand-and-target-satisfied";
            // The share passed is the parts allocation percent for parts and the remainder of 100
            // for engines.
            InventoryJournal.RecordDecision(new Fleet.InventoryProductionDecision(monthIndex,(isParts?"motor-part:":"motor-engine:")+key,site.SiteId,opening,target,Math.Max(0,target-opening),isParts?site.PartsAllocationPercent:100-site.PartsAllocationPercent,site.AvailableManDays,produced,reason));
        }
    }
    /// <summary>
    /// Each key's target is the larger of the stock target and this month's demand. Example: target
    /// 10 and stock 4 need 6; a started 3-unit order keeps 3, a fresh 5-unit order is cut to 3.
    /// Keys with no target keep only one unit per started order.
    /// </summary>
    void ReconcileMonthlyTargets(IReadOnlyDictionary<string,EngineManufacturingCatalogItem> catalog,IReadOnlyList<EngineManufacturingDemand> requested){
        var engineTargets=sites.Where(site=>catalog.ContainsKey(site.EngineDesignId)).GroupBy(site=>site.EngineDesignId,StringComparer.Ordinal).ToDictionary(group=>group.Key,group=>GetEngineStockTarget(group.Key),StringComparer.Ordinal);
        var partTargets=sites.Where(site=>catalog.ContainsKey(site.EngineDesignId)).GroupBy(site=>catalog[site.EngineDesignId].PartsGroupId,StringComparer.Ordinal).ToDictionary(group=>group.Key,group=>GetPartsStockTarget(group.Key),StringComparer.Ordinal);
        foreach(var demandGroup in requested.Where(demand=>catalog.ContainsKey(demand.EngineDesignId)).GroupBy(demand=>demand.EngineDesignId,StringComparer.Ordinal)){engineTargets[demandGroup.Key]=Math.Max(engineTargets.TryGetValue(demandGroup.Key,out int current)?current:0,SumTargets(demandGroup.Select(demand=>demand.Engines)));}
        foreach(var demandGroup in requested.Where(demand=>Anchor(catalog,demand.PartsGroupId)!=null).GroupBy(demand=>demand.PartsGroupId,StringComparer.Ordinal)){partTargets[demandGroup.Key]=Math.Max(partTargets.TryGetValue(demandGroup.Key,out int current)?current:0,SumTargets(demandGroup.Select(demand=>demand.Parts)));}
        foreach(var group in work.GroupBy(order=>new {order.IsParts,Key=order.IsParts?order.PartsGroupId:order.EngineDesignId}).ToArray()){
            var targets=group.Key.IsParts?partTargets:engineTargets;int stock=group.Key.IsParts?GetPartUnits(group.Key.Key):GetEngineUnits(group.Key.Key);
            int demandTarget=Math.Max(0,(targets.TryGetValue(group.Key.Key,out var p)?p:0)-stock);var orders=group.ToArray();
            int locked=orders.Count(o=>o.CompletedManDays>0);int salvage=Math.Max(0,demandTarget-locked);
            // Every surviving order drops to priority 2, so the demand steps in ProcessMonth
            // decide the priorities again this month. Orders cut to zero are removed.
            foreach(var order in orders){int keep=order.CompletedManDays>0?1:0;int amount=Math.Min(order.RemainingUnits-keep,salvage);salvage-=amount;order.RemainingUnits=keep+amount;order.Priority=2;if(order.RemainingUnits==0)work.Remove(order);}
        }
    }
    /// <summary>
    /// First adds an order for any units that stock and open orders do not yet cover. Then it
    /// promotes or splits lower-priority orders, started ones first, until orders at this priority
    /// or better cover the target. Example: target 7, no stock, one 10-unit priority-2 order,
    /// called at priority 1: 7 units split off at priority 1 and keep the progress, while 3 stay at
    /// priority 2 with progress cleared.
    /// </summary>
    void EnsureTarget(EngineManufacturingCatalogItem item,bool isParts,int desired,int priority){
        var order=work.Where(w=>w.IsParts==isParts&&(isParts?w.PartsGroupId==item.PartsGroupId:w.EngineDesignId==item.EngineDesignId)).OrderByDescending(w=>w.CompletedManDays>0).ToArray();
        int stock=isParts?GetPartUnits(item.PartsGroupId):GetEngineUnits(item.EngineDesignId);int shortfall=SaturateTarget(desired-(long)stock-order.Sum(w=>(long)w.RemainingUnits));
        if(shortfall>0)work.Add(new EngineManufacturingWorkSnapshot{EngineDesignId=item.EngineDesignId,PartsGroupId=item.PartsGroupId,IsParts=isParts,Priority=priority,RemainingUnits=shortfall});
        int lineConflict=SaturateTarget(desired-(long)stock-work.Where(w=>w.IsParts==isParts&&(isParts?w.PartsGroupId==item.PartsGroupId:w.EngineDesignId==item.EngineDesignId)&&w.Priority<=priority).Sum(w=>(long)w.RemainingUnits));
        foreach(var existing in order.Where(w=>w.Priority>priority)){if(lineConflict==0)break;int take=Math.Min(lineConflict,existing.RemainingUnits);if(take==existing.RemainingUnits)existing.Priority=priority;else{var split=Clone(existing);split.Priority=priority;split.RemainingUnits=take;work.Add(split);existing.RemainingUnits-=take;existing.CompletedManDays=0;}lineConflict-=take;}
    }
    /// <summary>
    /// Clamps to 0 through int.MaxValue, so a surplus gives no shortfall and large sums cannot
    /// overflow.
    /// </summary>
    static int SaturateTarget(long value)=>(int)Math.Max(0,Math.Min(int.MaxValue,value));
    /// <summary>
    /// Negative entries count as zero, and the running total stops at int.MaxValue.
    /// </summary>
    static int SumTargets(IEnumerable<int> values){long total=0;foreach(var value in values){total+=Math.Max(0,value);if(total>=int.MaxValue)return int.MaxValue;}return (int)total;}
    /// <summary>
    /// Stock is valued at average cost, the total basis divided by the count. Each started order
    /// becomes a one-unit WIP entry worth its completed man-days at 80 each plus its share of
    /// material and overhead per man-day.
    /// </summary>
    public IReadOnlyDictionary<string,Accounting.InventoryValueEntry> GetInventoryValueEntries(IReadOnlyDictionary<string,EngineManufacturingCatalogItem> catalog){InitializeInventoryCostBasis(catalog);var values=new Dictionary<string,Accounting.InventoryValueEntry>(StringComparer.Ordinal);
        foreach(var s in engines)if(s.Value>0&&engineCostBasis.TryGetValue(s.Key,out var c))AddValue(values,"motor-engine:"+s.Key,s.Value,c/s.Value);
        foreach(var s in parts)if(s.Value>0&&partCostBasis.TryGetValue(s.Key,out var c))AddValue(values,"motor-part:"+s.Key,s.Value,c/s.Value);
        int i=0;foreach(var o in work.Where(w=>w.CompletedManDays>0&&w.UnitManDays>0))AddValue(values,"motor-wip:"+(i++),1,o.CompletedManDays*(80+(o.UnitMaterialCost+o.UnitOverheadCost)/o.UnitManDays));return values;}
    /// <summary>
    /// The lists and dictionaries are new copies, so later changes here do not reach the snapshot.
    /// Site callbacks are not part of a snapshot.
    /// </summary>
    public EngineManufacturingSnapshot CreateSnapshot() => new EngineManufacturingSnapshot { NextSiteSequence = nextSite, LastProcessedMonth=lastMonth, Sites = sites.Select(Clone).ToList(), WorkOrders = work.Select(Clone).ToList(), NextEquipmentSequence=nextEquipment,StoredEquipment=storedEquipment.Select(Clone).ToList(), EngineStock = new Dictionary<string,int>(engines,StringComparer.Ordinal), PartStock = new Dictionary<string,int>(parts,StringComparer.Ordinal),EngineStockCostBasis=new Dictionary<string,double>(engineCostBasis,StringComparer.Ordinal),PartStockCostBasis=new Dictionary<string,double>(partCostBasis,StringComparer.Ordinal),EngineStockTargets=new Dictionary<string,int>(engineStockTargets,StringComparer.Ordinal),PartsStockTargets=new Dictionary<string,int>(partsStockTargets,StringComparer.Ordinal),EnginePartsGroups=new Dictionary<string,string>(enginePartsGroups,StringComparer.Ordinal) };
    public void RestoreSnapshot(EngineManufacturingSnapshot snapshot) {
        if(snapshot==null)throw new ArgumentNullException(nameof(snapshot));
        // Old plants lose their callbacks first, so edits to plants held elsewhere no longer write
        // into this network's targets.
        foreach(var s in sites){s.EngineTargetChanged=null;s.PartReserveChanged=null;}sites.Clear();work.Clear();engines.Clear();parts.Clear();nextSite=Math.Max(1,snapshot.NextSiteSequence);lastMonth=snapshot.LastProcessedMonth;storedEquipment.Clear();engineCostBasis.Clear();partCostBasis.Clear();engineStockTargets.Clear();partsStockTargets.Clear();enginePartsGroups.Clear();
        nextEquipment=Math.Max(1,snapshot.NextEquipmentSequence);
        foreach(var e in snapshot.StoredEquipment??new List<StoredEngineEquipment>())storedEquipment.Add(Clone(e));
        foreach (var site in (snapshot.Sites ?? new List<EngineManufacturingSite>())) sites.Add(Clone(site));
        // Mapping entries with a blank design or group are skipped. Negative targets and stock
        // below are clamped to zero.
        foreach(var target in snapshot.EnginePartsGroups??new Dictionary<string,string>())if(!string.IsNullOrWhiteSpace(target.Key)&&!string.IsNullOrWhiteSpace(target.Value))enginePartsGroups[target.Key]=target.Value;
        foreach(var target in snapshot.EngineStockTargets??new Dictionary<string,int>())engineStockTargets[target.Key]=Math.Max(0,target.Value);
        foreach(var target in snapshot.PartsStockTargets??new Dictionary<string,int>())partsStockTargets[target.Key]=Math.Max(0,target.Value);
        // An empty catalog only seeds missing targets from the restored plants and mirrors them,
        // before callbacks are reattached on the next line.
        RegisterCatalog(new Dictionary<string,EngineManufacturingCatalogItem>());
        foreach (var site in sites) AttachTargetControls(site);
        // Orders with nothing left to make are dropped.
        foreach (var order in (snapshot.WorkOrders ?? new List<EngineManufacturingWorkSnapshot>()).Where(o => o.RemainingUnits > 0)) work.Add(Clone(order));
        foreach (var e in snapshot.EngineStock ?? new Dictionary<string,int>()) engines[e.Key] = Math.Max(0, e.Value);
        foreach (var e in snapshot.PartStock ?? new Dictionary<string,int>()) parts[e.Key] = Math.Max(0, e.Value);
        // A cost basis is kept only for keys that have stock; InitializeInventoryCostBasis
        // estimates any basis still missing.
        foreach(var e in snapshot.EngineStockCostBasis??new Dictionary<string,double>())if(engines.ContainsKey(e.Key))engineCostBasis[e.Key]=Math.Max(0,e.Value);
        foreach(var e in snapshot.PartStockCostBasis??new Dictionary<string,double>())if(parts.ContainsKey(e.Key))partCostBasis[e.Key]=Math.Max(0,e.Value);
    }
    /// <summary>
    /// Lower numbers run first, so demand not for aircraft production gets units before
    /// aircraft-production demand; target-driven work uses 2.
    /// </summary>
    static int Priority(EngineManufacturingDemand demand)=>demand.ForAircraftProduction ? 1 : 0;
    EngineManufacturingSite Find(string id)=>sites.FirstOrDefault(s=>s.SiteId==id)??throw new ArgumentException("Motor plant not found.",nameof(id));
    /// <summary>
    /// Picks a group's recipe: an item flagged as anchor first, then the item whose design id
    /// equals the group id, then the lowest design id. It returns null when no item belongs to the
    /// group.
    /// </summary>
    static EngineManufacturingCatalogItem Anchor(IReadOnlyDictionary<string,EngineManufacturingCatalogItem> catalog,string group)=>catalog.Values.Where(i=>i.PartsGroupId==group).OrderByDescending(i=>i.IsPartsGroupAnchor).ThenByDescending(i=>i.EngineDesignId==group).ThenBy(i=>i.EngineDesignId,StringComparer.Ordinal).FirstOrDefault();
    /// <summary>
    /// Consumes at average cost. Example: 10 units with basis 5,000, consuming 4, cost 2,000 and
    /// leave 3,000. Taking the last unit sets the basis to exactly zero so no rounding residue is
    /// left.
    /// </summary>
    bool Consume(Dictionary<string,int> stock,Dictionary<string,double> basis,string id,int units,string prefix,out double consumedCost){
        consumedCost=0;if(string.IsNullOrWhiteSpace(id)||units<=0)throw new ArgumentOutOfRangeException(nameof(units));
        // Too little stock returns false without changing anything; a blank id or a non-positive
        // count throws instead.
        if(!stock.TryGetValue(id,out int total)||total<units)return false;
        if(!basis.TryGetValue(id,out double totalBasis))throw new InvalidOperationException("Initialize motor inventory cost basis before consumption.");
        consumedCost=totalBasis*units/total;InventoryJournal?.Record(prefix+id,total,-units,"consumption",consumedCost,null);stock[id]=total-units;basis[id]=total==units?0:Math.Max(0,totalBasis-consumedCost);return true;
    }
    private static void Validate(EngineManufacturingCatalogItem item) {
        // Material cost may be zero but man-days must be positive, since ProcessMonth divides by
        // unit man-days.
        if (item == null || string.IsNullOrWhiteSpace(item.EngineDesignId) || string.IsNullOrWhiteSpace(item.PartsGroupId) || double.IsNaN(item.MaterialCost) || double.IsInfinity(item.MaterialCost) || item.MaterialCost < 0 || double.IsNaN(item.ManDays) || double.IsInfinity(item.ManDays) || item.ManDays <= 0) throw new ArgumentException("Invalid motor manufacturing recipe.");
    }
    /// <summary>
    /// Entries with no units are skipped; the total value is the count times the unit cost.
    /// </summary>
    static void AddValue(Dictionary<string,Accounting.InventoryValueEntry>values,string id,int count,double cost){if(count>0)values[id]=new Accounting.InventoryValueEntry(id,count,cost,count*cost);}
    static EngineManufacturingWorkSnapshot Clone(EngineManufacturingWorkSnapshot s)=>new EngineManufacturingWorkSnapshot{EngineDesignId=s.EngineDesignId,PartsGroupId=s.PartsGroupId,IsParts=s.IsParts,Priority=s.Priority,RemainingUnits=s.RemainingUnits,SiteId=s.SiteId,CompletedManDays=s.CompletedManDays,UnitManDays=s.UnitManDays,UnitMaterialCost=s.UnitMaterialCost,UnitOverheadCost=s.UnitOverheadCost};
    /// <summary>
    /// Copies every stored field but not the target callbacks, so a cloned plant is not wired to
    /// this network until AttachTargetControls runs.
    /// </summary>
    static EngineManufacturingSite Clone(EngineManufacturingSite s) => new EngineManufacturingSite {SiteId=s.SiteId,BuildingSize=s.BuildingSize,ConstructionMonthsRemaining=s.ConstructionMonthsRemaining,ExpansionMonthsRemaining=s.ExpansionMonthsRemaining,InstallationMonthsRemaining=s.InstallationMonthsRemaining,EngineDesignId=s.EngineDesignId,AutomationTier=s.AutomationTier,MonthlyEngineTarget=s.MonthlyEngineTarget,PartReserve=s.PartReserve,PartsAllocationPercent=s.PartsAllocationPercent,WorkforceEmployeeLimit=s.WorkforceEmployeeLimit,EquipmentCost=s.EquipmentCost,EquipmentId=s.EquipmentId,OperatingMonths=s.OperatingMonths,LifetimeProducedEngines=s.LifetimeProducedEngines,LifetimeProducedParts=s.LifetimeProducedParts,LastProductionMonth=s.LastProductionMonth,LastProducedEngines=s.LastProducedEngines,LastProducedParts=s.LastProducedParts };
    static StoredEngineEquipment Clone(StoredEngineEquipment s)=>new StoredEngineEquipment{EquipmentId=s.EquipmentId,EngineDesignId=s.EngineDesignId,AutomationTier=s.AutomationTier,BuildingSize=s.BuildingSize,PurchaseCost=s.PurchaseCost};
}
}
