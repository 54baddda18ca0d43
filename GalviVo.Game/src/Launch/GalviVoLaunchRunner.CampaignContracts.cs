/*
 * Manages the campaign side of the contract board: it adds extra contracts for historical events
 * and for the Commercial Department, builds their seeds and ids, keeps and draws the archive of
 * events that have fired, logs the active campaign modifiers, decides which categories and
 * materials are unlocked, and formats numbers for the UI. Each injection path builds its own
 * seeded ContractGenerator for the board's current month. It then copies the generated contracts
 * under new ids with cloned requirements and hands them to the board in one call. Seeds come from
 * a 32-bit FNV-1a style hash, so the same inputs always give the same contracts. The archive list
 * and its scroll position are shared by the append, restore and draw methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Balance;
using GalviVo.Core.Campaign;
using GalviVo.Core.Categories;
using GalviVo.Core.Company;
using GalviVo.Core.Contracts;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Production;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Handles each request whose month matches the board's current month and drops the rest.
        /// For each one it generates a batch, gives the contracts bonus ids that keep numbering
        /// across batches, and adds them to one list. The whole list goes to the board in a single
        /// call. The list is returned in full, whatever count the board reports as accepted.
        /// </summary>
        private IReadOnlyList<Contract> InjectHistoricalCampaignBonusContractsForCurrentMonth(
            IReadOnlyList<HistoricalCampaignBonusBatchRequest> bonusBatchRequests)
        {
            // A missing board, a null request list or an empty request list all give an empty
            // result, and the board is not touched.
            if (_contractBoard == null ||
                bonusBatchRequests == null ||
                bonusBatchRequests.Count == 0)
            {
                return Array.Empty<Contract>();
            }

            int targetMonthIndex = _contractBoard.CurrentMonthIndex;
            List<Contract> injectedBatch = new List<Contract>(32);
            for (int requestIndex = 0; requestIndex < bonusBatchRequests.Count; ++requestIndex)
            {
                HistoricalCampaignBonusBatchRequest request = bonusBatchRequests[requestIndex];
                // A request for another month is not kept or retried by this method; it is logged
                // and skipped.
                if (request.TargetMonthIndex != targetMonthIndex)
                {
                    Debug.LogWarning(
                        "[Campaign] Bonus batch target month mismatch for event '" + request.EventId + "'. " +
                        $"Expected {request.TargetMonthIndex}, current board month is {targetMonthIndex}. Skipping.");
                    continue;
                }

                AircraftCategory[] requestedCategories = ContractBalance.BuildBonusBatchRequestedCategories(
                    request.MilitaryWeightMultiplier);
                // Setting min and max to the same value asks the generator for exactly
                // RequestedContracts contracts. The log below prints requested and produced side
                // by side.
                ContractGeneratorOptions generatorOptions = new ContractGeneratorOptions
                {
                    MinContractsPerMonth = request.RequestedContracts,
                    MaxContractsPerMonth = request.RequestedContracts,
                    RequestedCategories = requestedCategories
                };

                // The seed depends only on event id, month and effect index, so the same request
                // in the same month always gives the same batch.
                int generationSeed = ComputeHistoricalCampaignBonusSeed(
                    request.EventId,
                    targetMonthIndex,
                    request.EffectIndex);
                // The date and price multiplier are passed as lambdas, so the generator reads
                // _currentDate and the reputation multiplier when it runs, not when it is built.
                ContractGenerator contractGenerator = new ContractGenerator(
                    generationSeed,
                    generatorOptions,
                    _historicalCampaignContractModifierSource,
                    () => _currentDate,
                    () => _reputation.PriceMultiplier);

                // Passing injectedBatch.Count as the offset keeps sequence numbers running across
                // batches. For example, if the first batch yields 3 contracts (0 to 2), the next
                // batch starts at 3.
                IReadOnlyList<Contract> injectedByBatch = RemapHistoricalCampaignBonusContractIds(
                    contractGenerator.GenerateMonthlyContracts(targetMonthIndex),
                    request,
                    targetMonthIndex,
                    injectedBatch.Count);
                injectedBatch.AddRange(injectedByBatch);

                Debug.Log(
                    "[Campaign] Bonus batch generated: " +
                    $"event={request.EventId}, title={request.EventTitle}, key={request.BalanceKey}, " +
                    $"requested={request.RequestedContracts}, produced={injectedByBatch.Count}, " +
                    $"militaryWeight={request.MilitaryWeightMultiplier:F3}, seed={generationSeed}.");
            }

            // When every request was skipped or produced nothing, the board injection call and its
            // log are skipped.
            if (injectedBatch.Count == 0)
            {
                return Array.Empty<Contract>();
            }

            // The count the board reports is only logged. Callers get the full injectedBatch.
            int injectedIntoBoard = _contractBoard.InjectGeneratedContractsForCurrentMonth(injectedBatch);
            Debug.Log(
                $"[Campaign] Injected {injectedIntoBoard} historical bonus contract(s) for {FormatSimulationDate(_currentDate)}.");
            return injectedBatch;
        }

        /// <summary>
        /// Builds each requested contract from its own seeded generator, limited to civil
        /// categories the player can already build. It keeps one generated contract per sequence
        /// and gives it a sales id. The kept contracts are injected into the board together.
        /// </summary>
        private IReadOnlyList<Contract> InjectCommercialDepartmentContractsForCurrentMonth(
            int requestedContracts)
        {
            // Zero or negative requests and a missing board return empty without using up any
            // headquarters sequence numbers.
            if (_contractBoard == null ||
                requestedContracts <= 0)
            {
                return Array.Empty<Contract>();
            }

            // With no eligible category the method returns before the loop, so no sequence numbers
            // are used up.
            IReadOnlyList<AircraftCategory> injectedCategories = GetCommercialDepartmentEligibleCategories();
            if (injectedCategories.Count == 0)
            {
                Debug.Log("[Headquarters] Commercial Department skipped order generation: no completed aircraft in an eligible civil category.");
                return Array.Empty<Contract>();
            }

            int targetMonthIndex = _contractBoard.CurrentMonthIndex;
            List<Contract> injected = new List<Contract>(requestedContracts);
            for (int contractIndex = 0; contractIndex < requestedContracts; ++contractIndex)
            {
                // Every contract uses up one headquarters sequence number, and that number drives
                // both the seed and the id. Changing the order of calls shifts which contracts
                // appear.
                int sequence = _headquarters.ConsumeNextCommercialGeneratedSequence();
                // Each generator makes a fixed set of four contracts, and one of them is kept.
                ContractGeneratorOptions options = new ContractGeneratorOptions
                {
                    MinContractsPerMonth = 4,
                    MaxContractsPerMonth = 4,
                    RequestedCategories = injectedCategories
                };
                ContractGenerator generator = new ContractGenerator(
                    ComputeCommercialDepartmentSeed(targetMonthIndex, sequence),
                    options,
                    _historicalCampaignContractModifierSource,
                    () => _currentDate,
                    () => _reputation.PriceMultiplier);
                IReadOnlyList<Contract> generated = generator.GenerateMonthlyContracts(targetMonthIndex);
                // The sequence chooses which generated contract is kept. For example, sequence 6
                // with four generated contracts picks index 2.
                Contract source = generated[sequence % generated.Count];
                // The new id has the form ctr.sales.MMMM.SSSS. Month 27 with sequence 5 gives
                // "ctr.sales.0027.0005". All other fields are copied from the generated contract.
                injected.Add(new Contract(
                    $"ctr.sales.{targetMonthIndex:0000}.{sequence:0000}",
                    source.CompanyName,
                    source.QuantityUnits,
                    source.DeadlineMonths,
                    CloneContractRequirements(source.Requirements),
                    source.CreatedMonthIndex,
                    source.UnitPrice,
                    source.EstimatedMinimumUnitCost,
                    source.AppliedMarkup));
            }

            // The board's return value is ignored, and the caller receives every contract built
            // here.
            _contractBoard.InjectGeneratedContractsForCurrentMonth(injected);
            return injected;
        }

        /// <summary>
        /// Gathers civil categories that are available this year and that at least one design
        /// qualifies for this year. Only designs that are not decommissioned and are ready for
        /// production count.
        /// </summary>
        private IReadOnlyList<AircraftCategory> GetCommercialDepartmentEligibleCategories()
        {
            HashSet<AircraftCategory> categories = new HashSet<AircraftCategory>();
            for (int i = 0; i < _savedAircraftDesigns.Count; ++i)
            {
                SavedAircraftDesign design = _savedAircraftDesigns[i];
                if (design.IsDecommissioned || !IsAircraftDesignReadyForProduction(design))
                {
                    continue;
                }

                IReadOnlyList<AircraftCategory> qualifiedCategories =
                    design.CatalogItem.GetQualifiedCategoriesForYear(_currentDate.Year);
                for (int categoryIndex = 0; categoryIndex < qualifiedCategories.Count; ++categoryIndex)
                {
                    AircraftCategory category = qualifiedCategories[categoryIndex];
                    if (ContractBalance.IsCivilContractCategory(category) &&
                        ContractBalance.IsCategoryAvailableForYear(category, _currentDate.Year))
                    {
                        categories.Add(category);
                    }
                }
            }

            // The result follows the order of CivilRequestedCategories rather than the HashSet's
            // order, so it is stable no matter how the designs are ordered.
            return ContractBalance.CivilRequestedCategories
                .Where(categories.Contains)
                .ToList();
        }

        /// <summary>
        /// Hashes the fixed key one character at a time with the FNV offset basis and prime. It
        /// then mixes in the month and the sequence, each as a whole 32-bit value rather than byte
        /// by byte.
        /// </summary>
        private static int ComputeCommercialDepartmentSeed(int monthIndex, int sequence)
        {
            const uint offsetBasis = 2166136261;
            const uint prime = 16777619;
            uint hash = offsetBasis;
            string key = "commercial_department";
            for (int i = 0; i < key.Length; ++i)
            {
                hash ^= key[i];
                hash *= prime;
            }

            hash ^= unchecked((uint)monthIndex);
            hash *= prime;
            hash ^= unchecked((uint)sequence);
            hash *= prime;
            // Clearing the sign bit makes the value non-negative, and a zero hash becomes 1. The
            // seed therefore always lies between 1 and int.MaxValue.
            int normalized = unchecked((int)(hash & 0x7fffffff));
            return normalized != 0 ? normalized : 1;
        }

        /// <summary>
        /// Returns new Contract instances with bonus ids and cloned requirements. Every other field
        /// is copied unchanged, including CreatedMonthIndex.
        /// </summary>
        private static IReadOnlyList<Contract> RemapHistoricalCampaignBonusContractIds(
            IReadOnlyList<Contract> generatedBatch,
            HistoricalCampaignBonusBatchRequest request,
            int monthIndex,
            int sequenceOffset)
        {
            List<Contract> remapped = new List<Contract>(generatedBatch.Count);
            for (int contractIndex = 0; contractIndex < generatedBatch.Count; ++contractIndex)
            {
                Contract generated = generatedBatch[contractIndex];
                remapped.Add(new Contract(
                    BuildHistoricalCampaignBonusContractId(
                        request.EventId,
                        monthIndex,
                        request.EffectIndex,
                        sequenceOffset + contractIndex),
                    generated.CompanyName,
                    generated.QuantityUnits,
                    generated.DeadlineMonths,
                    CloneContractRequirements(generated.Requirements),
                    generated.CreatedMonthIndex,
                    generated.UnitPrice,
                    generated.EstimatedMinimumUnitCost,
                    generated.AppliedMarkup));
            }

            return remapped;
        }

        /// <summary>
        /// Copies the listed requirement properties into a new object. The optional speed
        /// requirement is rebuilt from its altitude and speed values rather than assigned.
        /// </summary>
        private static ContractRequirements CloneContractRequirements(ContractRequirements requirements)
        {
            ContractSpeedRequirement? speedRequirement = null;
            if (requirements.MinimumSpeed.HasValue)
            {
                speedRequirement = new ContractSpeedRequirement(
                    requirements.MinimumSpeed.Value.AltitudeMeters,
                    requirements.MinimumSpeed.Value.MinimumSpeedMetersPerSecond);
            }

            ContractRequirements cloned = new ContractRequirements
            {
                EconomicSnapshot = requirements.EconomicSnapshot,
                LifecycleModelVersion = requirements.LifecycleModelVersion,
                MaintenanceModelVersion = requirements.MaintenanceModelVersion,
                MinimumExpectedLifeHours = requirements.MinimumExpectedLifeHours,
                MaximumServiceIntervalHours = requirements.MaximumServiceIntervalHours,
                MinimumSupportMonths = requirements.MinimumSupportMonths,
                UtilizationHoursPerMonth = requirements.UtilizationHoursPerMonth,
                AverageFlightHours = requirements.AverageFlightHours,
                OperatingProfileId = requirements.OperatingProfileId,
                ProcurementPreference = requirements.ProcurementPreference,
                MaximumOperatingCostPerUnit = requirements.MaximumOperatingCostPerUnit,
                RequiredCategory = requirements.RequiredCategory,
                MinimumReliability = requirements.MinimumReliability,
                MaximumTotalWeightKilograms = requirements.MaximumTotalWeightKilograms,
                MinimumRangeKilometers = requirements.MinimumRangeKilometers,
                MinimumSpeed = speedRequirement,
                MinimumPayloadKilograms = requirements.MinimumPayloadKilograms,
                MinimumManeuverability = requirements.MinimumManeuverability,
                MinimumCrew = requirements.MinimumCrew,
                MaximumRequiredRunwayLengthMeters = requirements.MaximumRequiredRunwayLengthMeters,
                MaximumFuelConsumptionKilogramsPerHour = requirements.MaximumFuelConsumptionKilogramsPerHour
            };
            // The clone goes through Validate before it is returned.
            cloned.Validate();
            return cloned;
        }

        /// <summary>
        /// Returns 1.0 when there is no modifier source, or when the multiplier is NaN, infinite,
        /// zero or negative. Only a finite positive multiplier gets through.
        /// </summary>
        private double ResolveHistoricalCampaignMilitaryWeightMultiplier()
        {
            if (_historicalCampaignContractModifierSource == null)
            {
                return 1.0;
            }

            double multiplier = _historicalCampaignContractModifierSource.GetCurrentModifiers().MilitaryCategoryWeightMultiplier;
            return (double.IsNaN(multiplier) || double.IsInfinity(multiplier) || multiplier <= 0.0)
                ? 1.0
                : multiplier;
        }

        /// <summary>
        /// Swaps reversed bounds first, so min 5 and max 2 acts like 2 to 5.
        /// </summary>
        private static int ResolveDeterministicBonusContractCount(
            int minContracts,
            int maxContracts,
            string eventId,
            int monthIndex,
            int effectIndex)
        {
            if (minContracts > maxContracts)
            {
                int swap = maxContracts;
                maxContracts = minContracts;
                minContracts = swap;
            }

            if (minContracts == maxContracts)
            {
                return minContracts;
            }

            // The seed is always positive, so seed % range lies between 0 and range-1 and the
            // result stays within the bounds. For example, min 2, max 5 and seed 10 give range 4
            // and a result of 2 + 2 = 4.
            int range = maxContracts - minContracts + 1;
            int seed = ComputeHistoricalCampaignBonusSeed(eventId, monthIndex, effectIndex);
            return minContracts + (seed % range);
        }

        /// <summary>
        /// Uses the same FNV-1a scheme as the commercial seed, keyed on the trimmed event id. A
        /// null or blank id is replaced with a fixed key, so such events all share one base.
        /// </summary>
        private static int ComputeHistoricalCampaignBonusSeed(
            string eventId,
            int monthIndex,
            int effectIndex)
        {
            const uint offsetBasis = 2166136261;
            const uint prime = 16777619;

            uint hash = offsetBasis;
            string normalizedEventId = string.IsNullOrWhiteSpace(eventId) ? "historical_event" : eventId.Trim();
            for (int i = 0; i < normalizedEventId.Length; ++i)
            {
                hash ^= normalizedEventId[i];
                hash *= prime;
            }

            hash ^= (uint)monthIndex;
            hash *= prime;
            hash ^= (uint)effectIndex;
            hash *= prime;

            int normalized = unchecked((int)(hash & 0x7fffffff));
            return normalized != 0 ? normalized : 1;
        }

        private static string BuildHistoricalCampaignBonusContractId(
            string eventId,
            int monthIndex,
            int effectIndex,
            int sequence)
        {
            // Blank ids become "event", and inner spaces become underscores. For example, "Jet
            // Age" with month 12, effect 1 and sequence 3 gives "ctr.bonus.Jet_Age.0012.01.0003".
            string sanitizedEvent = string.IsNullOrWhiteSpace(eventId)
                ? "event"
                : eventId.Trim().Replace(' ', '_');
            return $"ctr.bonus.{sanitizedEvent}.{monthIndex:0000}.{effectIndex:00}.{sequence:0000}";
        }

        /// <summary>
        /// Without a loaded campaign only the action message is shown. Otherwise the message, if
        /// any, comes first, followed by the next unfired event or a note that none remain.
        /// </summary>
        private string BuildHistoricalCampaignStatusLabel()
        {
            if (_historicalCampaign == null)
            {
                return _campaignActionMessage;
            }

            HistoricalCampaignEventDefinition nextEvent =
                _historicalCampaign.GetNextUpcomingUnfiredEvent(_currentDate, _historicalCampaignState);
            if (!string.IsNullOrWhiteSpace(_campaignActionMessage))
            {
                if (nextEvent == null)
                {
                    return $"{_campaignActionMessage} No further events are scheduled from the current date.";
                }

                return $"{_campaignActionMessage} Next: '{nextEvent.Title}' in {FormatSimulationDate(nextEvent.GetDate())}.";
            }

            if (nextEvent == null)
            {
                return "Historical campaign: no further events are scheduled from the current date.";
            }

            return $"Historical campaign: next event '{nextEvent.Title}' in {FormatSimulationDate(nextEvent.GetDate())}.";
        }

        /// <summary>
        /// The archive panel lists the newest entries at the top, so setting the scroll to zero
        /// brings the latest event into view.
        /// </summary>
        private void DrawHistoricalArchiveTab()
        {
            DrawSection("Historical Archive");
            GUILayout.Label("Open this tab to review historical campaign events that already happened.");
            DrawMetric("Archived Events", _historicalCampaignArchive.Count, "0");
            if (_historicalCampaignArchive.Count > 0 &&
                GUILayout.Button("Scroll To Latest", GUILayout.Height(26.0f)))
            {
                _historicalCampaignArchiveScroll = Vector2.zero;
            }
        }

        private void DrawHistoricalArchiveReport()
        {
            DrawSection("Historical Archive");
            DrawHistoricalCampaignArchivePanel(600.0f, true);
        }

        /// <summary>
        /// Every path must close the vertical box opened here, which is why the empty case calls
        /// EndVertical before it returns.
        /// </summary>
        private void DrawHistoricalCampaignArchivePanel(float maxHeight, bool includeHeader)
        {
            GUILayout.BeginVertical(GUI.skin.box);
            if (includeHeader)
            {
                GUILayout.Label($"Historical archive ({_historicalCampaignArchive.Count})");
            }

            if (_historicalCampaignArchive.Count == 0)
            {
                GUILayout.Label("No archived events yet.");
                GUILayout.EndVertical();
                return;
            }

            _historicalCampaignArchiveScroll = GUILayout.BeginScrollView(
                _historicalCampaignArchiveScroll,
                GUILayout.Height(maxHeight));
            // The loop runs from the end of the list. Appended entries land at the end, so the
            // newest ones are drawn first.
            for (int index = _historicalCampaignArchive.Count - 1; index >= 0; --index)
            {
                HistoricalCampaignArchiveEntry entry = _historicalCampaignArchive[index];
                GUILayout.Label(FormatSimulationDate(entry.GetDate()) + " - " + entry.Title);
            }

            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Adds the fired event to the archive and resets the scroll so the new entry is visible at
        /// the top of the panel.
        /// </summary>
        private void AppendHistoricalCampaignArchiveEntry(
            HistoricalCampaignEventDefinition definition)
        {
            _historicalCampaignArchive.Add(HistoricalCampaignArchiveEntry.FromEvent(definition));
            _historicalCampaignArchiveScroll = Vector2.zero;

            Debug.Log(
                $"[Campaign] Archive appended: {definition.Title} | " +
                $"{definition.Year:D4}-{definition.Month:D2}");
        }

        /// <summary>
        /// Replaces the archive with copies of the stored rows. It drops null rows, rows with a
        /// blank title and rows whose year or month is rejected by SimulationDate. A null list
        /// leaves the archive empty.
        /// </summary>
        private void RestoreHistoricalCampaignArchive(
            IReadOnlyList<HistoricalCampaignArchiveEntry> archiveEntries)
        {
            _historicalCampaignArchive.Clear();
            _historicalCampaignArchiveScroll = Vector2.zero;
            if (archiveEntries == null)
            {
                return;
            }

            for (int index = 0; index < archiveEntries.Count; ++index)
            {
                HistoricalCampaignArchiveEntry entry = archiveEntries[index];
                if (entry == null || string.IsNullOrWhiteSpace(entry.Title))
                {
                    continue;
                }

                try
                {
                    // The date is built only to check the range; the object itself is thrown away.
                    _ = new SimulationDate(entry.Year, entry.Month);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // Skip broken rows from legacy/corrupt UI state.
                    continue;
                }

                // New entries are built with trimmed titles, so the stored rows are copied rather
                // than shared.
                _historicalCampaignArchive.Add(new HistoricalCampaignArchiveEntry
                {
                    Title = entry.Title.Trim(),
                    Year = entry.Year,
                    Month = entry.Month
                });
            }
        }

        /// <summary>
        /// Reads the current contract modifiers once and writes the category mix, prices and
        /// fuel-parameter unlock state to a single log line.
        /// </summary>
        private void LogHistoricalCampaignContractModifiers()
        {
            if (_historicalCampaignContractModifierSource == null)
            {
                return;
            }

            HistoricalCampaignContractModifiers modifiers =
                _historicalCampaignContractModifierSource.GetCurrentModifiers();
            bool fuelParameterUnlocked = modifiers.IsContractParameterUnlocked(
                "fuel_consumption");
            Debug.Log(
                $"[Campaign] Active contract modifiers: civilMix={modifiers.CivilCategoryWeightMultiplier:F3}, " +
                $"militaryMix={modifiers.MilitaryCategoryWeightMultiplier:F3}, " +
                $"civilPrice={modifiers.CivilPriceMultiplier:F3}, " +
                $"militaryPrice={modifiers.MilitaryPriceMultiplier:F3}, " +
                $"fuelParamUnlocked={fuelParameterUnlocked}");
        }

        /// <summary>
        /// Logs at most once per calendar year. The year is recorded before the log call, so each
        /// year is written only once.
        /// </summary>
        private void LogHistoricalCampaignTechnologyModifiersIfYearChanged()
        {
            if (_historicalCampaignTechnologyModifierSource == null ||
                _currentDate.Year == _lastLoggedTechnologyModifierYear)
            {
                return;
            }

            HistoricalCampaignTechnologyModifiers modifiers =
                _historicalCampaignTechnologyModifierSource.GetCurrentModifiers();
            _lastLoggedTechnologyModifierYear = _currentDate.Year;
            Debug.Log(
                $"[Campaign] Active tech modifiers ({_currentDate.Year:D4}): " +
                $"engine={modifiers.EnginePerformanceMultiplier:F3}, " +
                $"airframe={modifiers.AirframeEfficiencyMultiplier:F3}, " +
                $"aero={modifiers.AerodynamicsEfficiencyMultiplier:F3}, " +
                $"fuel={modifiers.FuelEfficiencyMultiplier:F3}");
        }

        /// <summary>
        /// Contracts without a required category are counted in neither total. Any category not
        /// classed as military is counted as civil.
        /// </summary>
        private static void LogGeneratedContractMix(IReadOnlyList<Contract> generatedContracts)
        {
            if (generatedContracts == null || generatedContracts.Count == 0)
            {
                return;
            }

            int militaryCount = 0;
            int civilCount = 0;
            for (int i = 0; i < generatedContracts.Count; ++i)
            {
                AircraftCategory? requiredCategory = generatedContracts[i].Requirements.RequiredCategory;
                if (!requiredCategory.HasValue)
                {
                    continue;
                }

                if (ContractBalance.IsMilitaryContractCategory(requiredCategory.Value))
                {
                    ++militaryCount;
                }
                else
                {
                    ++civilCount;
                }
            }

            Debug.Log($"[Contracts] Monthly mix: civil={civilCount}, military={militaryCount}");
        }

        /// <summary>
        /// Keeps the catalog's profile order, which
        /// NormalizeSelectedAircraftCategoryForHistoricalCampaign relies on when it picks the first
        /// entry.
        /// </summary>
        private IReadOnlyList<AircraftCategory> GetUnlockedAircraftCategoriesForCurrentState()
        {
            IReadOnlyList<AircraftCategoryProfile> profiles = AircraftCategoryCatalog.GetAllProfiles();
            List<AircraftCategory> unlocked = new List<AircraftCategory>(profiles.Count);
            for (int i = 0; i < profiles.Count; ++i)
            {
                AircraftCategory category = profiles[i].Category;
                if (IsAircraftCategoryUnlockedForCurrentState(category))
                {
                    unlocked.Add(category);
                }
            }

            return unlocked;
        }

        private bool IsAircraftCategoryUnlockedForCurrentState(AircraftCategory category)
        {
            // With no campaign modifier source every category counts as unlocked.
            if (_historicalCampaignContractModifierSource == null)
            {
                return true;
            }

            return _historicalCampaignContractModifierSource
                .GetCurrentModifiers()
                .IsCategoryUnlocked(category);
        }

        /// <summary>
        /// With no campaign, composites unlock only at the fallback year. With a campaign, either
        /// that year or the advanced aero research event firing unlocks them.
        /// </summary>
        private bool IsCompositeMaterialUnlockedForCurrentState()
        {
            if (_historicalCampaign == null)
            {
                return _currentDate.Year >= PlaneDesignerBalance.Airframe.CompositeMaterialFallbackUnlockYear;
            }

            bool unlockedByCampaignEvent =
                _historicalCampaignState.HasFired("evt.advanced_aero_research");
            bool unlockedByCampaignYear = _currentDate.Year >= PlaneDesignerBalance.Airframe.CompositeMaterialFallbackUnlockYear;
            return unlockedByCampaignEvent || unlockedByCampaignYear;
        }

        /// <summary>
        /// Leaves an unlocked selection alone. If the selection is locked, it switches to the first
        /// unlocked category in catalog order. If none is unlocked, it keeps the locked selection.
        /// </summary>
        private void NormalizeSelectedAircraftCategoryForHistoricalCampaign()
        {
            if (IsAircraftCategoryUnlockedForCurrentState(_selectedAircraftCategory))
            {
                return;
            }

            IReadOnlyList<AircraftCategory> unlocked = GetUnlockedAircraftCategoriesForCurrentState();
            if (unlocked.Count == 0)
            {
                return;
            }

            AircraftCategory previous = _selectedAircraftCategory;
            _selectedAircraftCategory = unlocked[0];
            Debug.Log(
                $"[Campaign] Category '{previous}' is currently locked. Switched selection to '{_selectedAircraftCategory}'.");
        }

        /// <summary>
        /// Uses the custom section style when the skin defines it and falls back to the plain box
        /// style otherwise.
        /// </summary>
        private static void DrawSection(string title)
        {
            GUILayout.Space(6.0f);
            GUIStyle sectionStyle = GUI.skin.FindStyle("WT Section Header");
            GUILayout.Label(title, sectionStyle ?? GUI.skin.box);
        }

        /// <summary>
        /// Starts from a clone of the invariant culture with a space as the group separator, a
        /// comma as the decimal separator and groups of three. For example, 1234567.5 shows as "1
        /// 234 567,5".
        /// </summary>
        private static CultureInfo CreateUiNumberCulture()
        {
            CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberGroupSeparator = " ";
            culture.NumberFormat.NumberDecimalSeparator = ",";
            culture.NumberFormat.NumberGroupSizes = new[] { 3 };
            return culture;
        }

        /// <summary>
        /// NaN and infinities are printed as invariant text. Other values have grouping added to
        /// the format and are shown in the UI culture.
        /// </summary>
        private static string FormatUiNumber(double value, string format)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }

            return value.ToString(BuildGroupedNumericFormat(format), UiNumberCulture);
        }

        /// <summary>
        /// A year such as 1950 prints as "1 950" because of the space group separator.
        /// </summary>
        private static string FormatUiInteger(int value)
        {
            return value.ToString("#,##0", UiNumberCulture);
        }

        /// <summary>
        /// Sorts the points by altitude, converts m/s to km/h, and joins the values with slashes.
        /// Speeds of 100 and 120 m/s give "360/432".
        /// </summary>
        private static string FormatSpeedByAltitudeSummary(IReadOnlyList<AircraftPerformancePoint> speedPoints)
        {
            if (speedPoints == null || speedPoints.Count == 0)
            {
                return "N/A";
            }

            return string.Join(
                "/",
                speedPoints
                    .OrderBy((AircraftPerformancePoint point) => point.AltitudeMeters)
                    .Select((AircraftPerformancePoint point) => FormatUiCompactNumber(point.MaxSpeedMetersPerSecond * 3.6, "0")));
        }

        /// <summary>
        /// Shows the certified range from the navigation policy, then the raw range, for example
        /// "800/1 200".
        /// </summary>
        private static string FormatCertifiedRangeSummary(
            AircraftNavigationEquipment navigationEquipment,
            double rangeKilometers)
        {
            double certifiedRangeKilometers =
                AircraftNavigationRangePolicy.GetCertifiedRangeKilometers(navigationEquipment, rangeKilometers);
            return FormatUiCompactNumber(certifiedRangeKilometers, "0") +
                "/" +
                FormatUiCompactNumber(rangeKilometers, "0");
        }

        /// <summary>
        /// Unlike FormatUiNumber, this method never adds grouping and uses the format as given.
        /// </summary>
        private static string FormatUiCompactNumber(double value, string format)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }

            return value.ToString(format, UiNumberCulture);
        }

        /// <summary>
        /// Null, zero or negative years read "Not approved". Positive years use integer formatting
        /// with grouping.
        /// </summary>
        private static string FormatApprovedYear(int? year)
        {
            return year.HasValue && year.Value >= 1
                ? FormatUiInteger(year.Value)
                : "Not approved";
        }

        /// <summary>
        /// A blank format becomes "#,##0.###". Formats that start with N or already contain a comma
        /// are returned unchanged. Others get "#,##" in front, so "0.0" becomes "#,##0.0".
        /// </summary>
        private static string BuildGroupedNumericFormat(string format)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return "#,##0.###";
            }

            if (format.StartsWith("N", StringComparison.OrdinalIgnoreCase) || format.Contains(","))
            {
                return format;
            }

            return "#,##" + format;
        }

        /// <summary>
        /// Draws one row with a fixed-width label column and the value formatted with grouping.
        /// </summary>
        private static void DrawMetric(string label, double value, string format)
        {
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label(label, GUILayout.Width(ReportLabelColumnWidth));
            GUILayout.Label(FormatUiNumber(value, format));
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Same row as the static overload, with flexible space pushing the modifier tooltip icon
        /// to the right edge.
        /// </summary>
        private void DrawMetric(
            string label,
            double value,
            string format,
            ModifierTooltipDefinition tooltip)
        {
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label(label, GUILayout.Width(ReportLabelColumnWidth));
            GUILayout.Label(FormatUiNumber(value, format));
            GUILayout.FlexibleSpace();
            DrawModifierTooltipIcon(tooltip);
            GUILayout.EndHorizontal();
        }

        private static void DrawError(string message)
        {
            // The previous GUI tint is saved and put back after the label, so later controls are
            // not drawn in red.
            Color previousColor = GUI.color;
            GUI.color = new Color(1.0f, 0.45f, 0.45f, 1.0f);
            GUILayout.Label(message);
            GUI.color = previousColor;
        }

        /// <summary>
        /// Contracts with a pricing model version above zero always use their stored price, even
        /// when it is zero. Older contracts use a positive stored price and otherwise get a fresh
        /// quote from the requirements and quantity.
        /// </summary>
        private double GetContractUnitPrice(Contract contract)
        {
            if (contract.Requirements.PricingModelVersion > 0)
            {
                return contract.UnitPrice;
            }

            if (contract.UnitPrice > 0.0)
            {
                return contract.UnitPrice;
            }

            return _contractPricingCalculator.CalculateQuote(
                    contract.Requirements,
                    contract.QuantityUnits)
                .UnitPrice;
        }

        /// <summary>
        /// Uses the same three-way choice as GetContractUnitPrice, applied to the total price and
        /// the quote's total.
        /// </summary>
        private double GetContractTotalPrice(Contract contract)
        {
            if (contract.Requirements.PricingModelVersion > 0)
            {
                return contract.TotalPrice;
            }

            if (contract.TotalPrice > 0.0)
            {
                return contract.TotalPrice;
            }

            return _contractPricingCalculator.CalculateQuote(
                    contract.Requirements,
                    contract.QuantityUnits)
                .TotalPrice;
        }

        /// <summary>
        /// Returns the CompleteProductionCost already computed in the aircraft's performance data.
        /// </summary>
        private static double CalculateAircraftUnitCostWithManDayLabor(Aircraft aircraft)
        {
            return aircraft.Performance.CompleteProductionCost;
        }
    }
}
