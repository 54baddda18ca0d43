/*
 * Runs two notebook windows and draws the government contracts tab with its delivery cards. Window
 * state is kept as ContractUIState. Clone helpers copy it and swap a non-positive size for a
 * default, and other helpers convert it to and from NotebookWindowSaveState for saves. All pinned
 * demand categories share one demand window and one stored state: Capture reads the live window,
 * the save builder copies that state into each entry, Restore reads it back from the first valid
 * entry, and Refresh builds, fills or closes the window. The government notebook window is built
 * on first need, then opened, closed or updated from the active contract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using GalviVo.Core;
using GalviVo.Core.Factories;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Categories;
using GalviVo.Game.GovernmentContracts;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Returns a new object on every call, so stored state and window state are separate
        /// instances. Null input falls back to the default state. Position and IsOpen copy through
        /// unchanged.
        /// </summary>
        private static ContractUIState CloneGovernmentContractNotebookState(ContractUIState state)
        {
            var source = state ?? CreateDefaultGovernmentContractNotebookState();
            var size = source.Size;
            if (size.x <= 0f || size.y <= 0f)
            {
                // Both axes are replaced even when only one is bad, so sizes (760, 0) and (300,
                // -5) both become 760x460.
                size = new Vector2(760f, 460f);
            }

            return new ContractUIState
            {
                IsOpen = source.IsOpen,
                Position = source.Position,
                Size = size
            };
        }

        /// <summary>
        /// The 520x380 size matches the fallback in CloneDemandNotebookState, so the default passes
        /// through that clone unchanged.
        /// </summary>
        private static ContractUIState CreateDefaultDemandNotebookState()
        {
            return new ContractUIState
            {
                IsOpen = false,
                Position = new Vector2(160f, -160f),
                Size = new Vector2(520f, 380f)
            };
        }

        /// <summary>
        /// Works like the government clone but falls back to the demand default and 520x380. For
        /// example, size (520, -1) becomes 520x380.
        /// </summary>
        private static ContractUIState CloneDemandNotebookState(ContractUIState state)
        {
            var source = state ?? CreateDefaultDemandNotebookState();
            var size = source.Size;
            if (size.x <= 0f || size.y <= 0f)
            {
                size = new Vector2(520f, 380f);
            }

            return new ContractUIState
            {
                IsOpen = source.IsOpen,
                Position = source.Position,
                Size = size
            };
        }

        /// <summary>
        /// Goes through the clone first, so a null or zero-sized state is saved with the fallback
        /// size. The vectors are written only into the flat scalar fields, not the nested Position
        /// and Size members that the read side prefers.
        /// </summary>
        private static NotebookWindowSaveState CreateGovernmentNotebookWindowSaveState(ContractUIState state)
        {
            var source = CloneGovernmentContractNotebookState(state);
            return new NotebookWindowSaveState
            {
                IsOpen = source.IsOpen,
                PositionX = source.Position.x,
                PositionY = source.Position.y,
                SizeX = source.Size.x,
                SizeY = source.Size.y
            };
        }

        private static NotebookWindowSaveState CreateDemandNotebookWindowSaveState(ContractUIState state)
        {
            var source = CloneDemandNotebookState(state);
            return new NotebookWindowSaveState
            {
                IsOpen = source.IsOpen,
                PositionX = source.Position.x,
                PositionY = source.Position.y,
                SizeX = source.Size.x,
                SizeY = source.Size.y
            };
        }

        /// <summary>
        /// For each axis the nested Position or Size member wins when present, and the flat field
        /// is used otherwise. Because the result goes through the clone, a saved zero or negative
        /// size loads as 760x460.
        /// </summary>
        private static ContractUIState ReadGovernmentNotebookWindowSaveState(NotebookWindowSaveState state)
        {
            if (state == null)
            {
                return CreateDefaultGovernmentContractNotebookState();
            }

            // With Position null and PositionX 200, x is 200. With Position present, its X is used
            // even if PositionX differs.
            var position = new Vector2(
                state.Position?.X ?? state.PositionX,
                state.Position?.Y ?? state.PositionY);
            var size = new Vector2(
                state.Size?.X ?? state.SizeX,
                state.Size?.Y ?? state.SizeY);
            return CloneGovernmentContractNotebookState(new ContractUIState
            {
                IsOpen = state.IsOpen,
                Position = position,
                Size = size
            });
        }

        /// <summary>
        /// Mirrors the government reader, with the demand default for null and 520x380 as the
        /// fallback size.
        /// </summary>
        private static ContractUIState ReadDemandNotebookWindowSaveState(NotebookWindowSaveState state)
        {
            if (state == null)
            {
                return CreateDefaultDemandNotebookState();
            }

            var position = new Vector2(
                state.Position?.X ?? state.PositionX,
                state.Position?.Y ?? state.PositionY);
            var size = new Vector2(
                state.Size?.X ?? state.SizeX,
                state.Size?.Y ?? state.SizeY);
            return CloneDemandNotebookState(new ContractUIState
            {
                IsOpen = state.IsOpen,
                Position = position,
                Size = size
            });
        }

        /// <summary>
        /// Captures the live window first, so the save holds the current drag and size. Every entry
        /// carries the same window state. Entries are sorted, and Restore selects the first one, so
        /// after a load the selected tab is the lowest category rather than the one the player last
        /// had selected.
        /// </summary>
        private List<DemandNotebookStateEntry> CreateDemandNotebookSaveStates()
        {
            CaptureDemandNotebookStates();
            var entries = new List<DemandNotebookStateEntry>(_pinnedDemandCategories.Count);
            // Sorts by the enum's underlying value. The pinned list itself keeps its order.
            foreach (var category in _pinnedDemandCategories.OrderBy(item => item))
            {
                entries.Add(new DemandNotebookStateEntry
                {
                    Category = category,
                    State = CreateDemandNotebookWindowSaveState(_demandNotebookState)
                });
            }

            return entries;
        }

        /// <summary>
        /// Reads the live demand notebook back into _demandNotebookState, so a save or a rebuilt
        /// window keeps where the player dragged, sized, opened or closed it.
        /// </summary>
        private void CaptureDemandNotebookStates()
        {
            // With no window built yet, the previously stored state is kept.
            if (_demandNotebookWindow != null)
            {
                _demandNotebookState = CloneDemandNotebookState(_demandNotebookWindow.CaptureState());
            }
        }

        /// <summary>
        /// Each saved entry pins one category. All entries carry the same shared window state, so
        /// the first one is read; the first pinned category becomes the selected notebook tab.
        /// </summary>
        private void RestoreDemandNotebookStates(List<DemandNotebookStateEntry> entries)
        {
            // Clears the pins and resets the state first, so null or empty entries leave no pins
            // and the default window state.
            _pinnedDemandCategories.Clear();
            _demandNotebookState = CreateDefaultDemandNotebookState();
            foreach (var entry in entries ?? new List<DemandNotebookStateEntry>())
            {
                // Skips null entries, integers that are not defined in AircraftCategory, and
                // repeats, so each category is pinned at most once.
                if (entry == null || !Enum.IsDefined(typeof(AircraftCategory), entry.Category) || _pinnedDemandCategories.Contains(entry.Category))
                {
                    continue;
                }

                // Only the first accepted entry's state is read. An invalid entry at the head of
                // the list contributes no state.
                if (_pinnedDemandCategories.Count == 0)
                {
                    _demandNotebookState = ReadDemandNotebookWindowSaveState(entry.State);
                }

                _pinnedDemandCategories.Add(entry.Category);
            }

            // With no valid entries the selection is null.
            _selectedDemandNotebookCategory = _pinnedDemandCategories.Count > 0 ? _pinnedDemandCategories[0] : null;
        }

        /// <summary>
        /// Pushes the stored state into a live window. A window not yet built takes the state when
        /// RefreshDemandNotebookWindows builds it.
        /// </summary>
        private void ApplyDemandNotebookStates()
        {
            // Passes a copy, so the window and the stored field never hold the same object.
            _demandNotebookWindow?.ApplyState(CloneDemandNotebookState(_demandNotebookState));
        }

        /// <summary>
        /// One notebook window holds a tab per pinned category and shows the selected one (the
        /// first when the selection is not pinned). It is built when the first category is pinned
        /// and closed once none is.
        /// </summary>
        private void RefreshDemandNotebookWindows()
        {
            // The window is closed but the reference is kept, so a later pin reuses it instead of
            // building a new one.
            if (_pinnedDemandCategories.Count == 0)
            {
                _demandNotebookWindow?.Close();
                return;
            }

            if (_demandNotebookWindow == null)
            {
                // The window starts from a copy of the stored state, so whatever Restore loaded
                // takes effect here.
                _demandNotebookWindow = GovernmentContractNotebookWindow.CreateRuntimeUi(
                    transform,
                    CloneDemandNotebookState(_demandNotebookState),
                    140);
            }

            // IndexOf gives -1 when the selection is no longer pinned, and Math.Max turns that
            // into 0. With pins [A, B] and C selected, A is shown, but the field keeps C until a
            // tab is clicked.
            int selectedIndex = _selectedDemandNotebookCategory.HasValue
                ? Math.Max(0, _pinnedDemandCategories.IndexOf(_selectedDemandNotebookCategory.Value))
                : 0;
            AircraftCategory category = _pinnedDemandCategories[selectedIndex];
            // Tab labels follow pin order. The click handler indexes the pinned list when the tab
            // is clicked, so tab order must match list order.
            _demandNotebookWindow.SetTabs(
                _pinnedDemandCategories.Select(item => AircraftCategoryCatalog.GetProfile(item).DisplayName).ToArray(),
                selectedIndex,
                index => _selectedDemandNotebookCategory = _pinnedDemandCategories[index]);
            // The forecast year is three years ahead, capped at ModernCampaignStartYear. With a
            // current year of 1948 and a start year of 1950, it is min(1950, 1951) = 1950.
            var lines = new List<string> { DemandLifecycleText.Availability(category, _currentDate.Year, Math.Min(ModernCampaignStartYear, _currentDate.Year + 3)) };
            // Each requirement row becomes "Label: Current | +3y: Forecast".
            lines.AddRange(BuildDemandRequirementRows(category).Select(row => row.Label + ": " + row.Current + " | +3y: " + row.Forecast));
            lines.AddRange(DemandLifecycleText.ForCategory(category));
            // A null contract board counts as no open contracts. Only contracts whose required
            // category matches the shown tab are counted.
            var openDemand = (_contractBoard?.OpenContracts ?? Array.Empty<GalviVo.Core.Contracts.Contract>())
                .Where(contract => contract.Requirements.RequiredCategory == category)
                .ToArray();
            // Two contracts of 3 and 5 units read "Open civil contracts: 2 | 8 aircraft".
            lines.Add("Open civil contracts: " + FormatUiInteger(openDemand.Length) + " | " + FormatUiInteger(openDemand.Sum(contract => contract.QuantityUnits)) + " aircraft");
            _demandNotebookWindow.SetContent(
                "Demand Notebook | " + AircraftCategoryCatalog.GetProfile(category).DisplayName,
                string.Join(Environment.NewLine, lines));
        }

        /// <summary>
        /// Builds the window at most once, seeded with a copy of the stored state. Later calls do
        /// nothing.
        /// </summary>
        private void EnsureGovernmentContractNotebookWindow()
        {
            if (_governmentContractNotebookWindow is not null)
            {
                return;
            }

            _governmentContractNotebookWindow = GovernmentContractNotebookWindow.CreateRuntimeUi(
                transform,
                CloneGovernmentContractNotebookState(_governmentContractNotebookState),
                140);
        }

        /// <summary>
        /// With no window and a closed stored state, nothing is built. An open stored state, such
        /// as one from a load, forces the window to be created before the state is applied.
        /// </summary>
        private void ApplyGovernmentContractNotebookState()
        {
            if (_governmentContractNotebookWindow is null)
            {
                if (!_governmentContractNotebookState.IsOpen)
                {
                    return;
                }

                EnsureGovernmentContractNotebookWindow();
            }

            _governmentContractNotebookWindow?.ApplyState(CloneGovernmentContractNotebookState(_governmentContractNotebookState));
        }

        /// <summary>
        /// The state is reset before Ensure, so a newly built window starts from defaults. Apply
        /// then pushes those defaults into a window that already existed, and the content is
        /// refreshed last.
        /// </summary>
        private void ResetGovernmentContractNotebookWindow()
        {
            _governmentContractNotebookState = CreateDefaultGovernmentContractNotebookState();
            EnsureGovernmentContractNotebookWindow();
            ApplyGovernmentContractNotebookState();
            RefreshGovernmentContractNotebookWindowContent();
        }

        /// <summary>
        /// Does nothing outside the gameplay screen. The content is refreshed before Open so the
        /// window shows current text, and the state is captured afterwards so the stored IsOpen
        /// reflects the open window.
        /// </summary>
        private void OpenGovernmentContractNotebookWindow()
        {
            if (_runtimeScreen != RuntimeScreen.Gameplay)
            {
                return;
            }

            EnsureGovernmentContractNotebookWindow();
            RefreshGovernmentContractNotebookWindowContent();
            _governmentContractNotebookWindow?.Open();
            if (_governmentContractNotebookWindow is not null)
            {
                _governmentContractNotebookState = CloneGovernmentContractNotebookState(_governmentContractNotebookWindow.CaptureState());
            }
        }

        /// <summary>
        /// Captures the state after Close so the stored IsOpen reflects the closed window. With no
        /// window, nothing changes.
        /// </summary>
        private void CloseGovernmentContractNotebookWindow()
        {
            if (_governmentContractNotebookWindow is null)
            {
                return;
            }

            _governmentContractNotebookWindow.Close();
            _governmentContractNotebookState = CloneGovernmentContractNotebookState(_governmentContractNotebookWindow.CaptureState());
        }

        /// <summary>
        /// Rebuilds the whole text on each call. A null board or no active contract shows a
        /// placeholder instead.
        /// </summary>
        private void RefreshGovernmentContractNotebookWindowContent()
        {
            if (_governmentContractNotebookWindow is null)
            {
                return;
            }

            var contract = _governmentContractBoard?.ActiveContract;
            if (contract == null)
            {
                _governmentContractNotebookWindow.SetContent(
                    "Government Contract Notebook",
                    "No active government contract.");
                return;
            }

            var requirements = contract.Requirements;
            var profile = AircraftCategoryCatalog.GetProfile(requirements.RequiredAircraftType);
            var lines = new List<string>
            {
                "Contract: " + contract.ContractId,
                $"Status: {contract.Status}",
                "Generated: " + FormatSimulationDate(contract.GeneratedOn),
                "Availability Ends: " + FormatSimulationDate(contract.AvailabilityExpiresOn)
            };

            // Optional dates and the selected aircraft appear only when set. Upfront funding
            // appears only when it is positive.
            if (contract.AcceptedOn.HasValue)
            {
                lines.Add("Accepted On: " + FormatSimulationDate(contract.AcceptedOn.Value));
            }

            if (contract.EvaluationDueOn.HasValue)
            {
                lines.Add("Evaluation Due: " + FormatSimulationDate(contract.EvaluationDueOn.Value));
            }

            if (contract.AcceptedSubmission is not null)
            {
                lines.Add("Selected Aircraft: " + contract.AcceptedSubmission.DisplayName + " (" + contract.AcceptedSubmission.DesignId + ")");
            }

            if (contract.UpfrontFundingGranted > 0)
            {
                lines.Add("Upfront Funding: " + FormatCurrency(contract.UpfrontFundingGranted));
            }

            lines.Add(string.Empty);
            lines.Add("Requirements");
            lines.Add("- Requested Market: " + profile.DisplayName);
            lines.Add($"- Speed Altitude Band: {requirements.SpeedAltitudeBand}");
            // Converts m/s to km/h by multiplying by 3.6, so 100 m/s shows as 360.0 km/h.
            lines.Add("- Minimum Max Speed: " + FormatUiNumber(requirements.MinimumMaximumSpeedMetersPerSecond * 3.6, "0.0") + " km/h");
            lines.Add("- Minimum Range: " + FormatUiNumber(requirements.MinimumRangeKilometers, "0.0") + " km");
            lines.Add("- Minimum Payload: " + FormatUiNumber(requirements.MinimumPayloadKilograms, "0.0") + " kg");
            lines.Add("- Minimum Reliability: " + FormatUiNumber(requirements.MinimumReliability, "0.000"));
            lines.Add("- Minimum Maneuverability: " + FormatUiNumber(requirements.MinimumManeuverability, "0.0"));
            lines.Add("- Minimum Crew: " + FormatUiInteger(requirements.MinimumCrewSize));
            lines.Add("- Maximum Runway Length: " + FormatUiNumber(requirements.MaximumRequiredRunwayLengthMeters, "0.0") + " m");
            lines.AddRange(ContractLifecycleText.Requirements(requirements));
            if (contract.LockedServiceOffer is not null)
            {
                lines.Add(ContractLifecycleText.AgreedSupport(contract.LockedServiceOffer));
            }

            // The frozen cost comparison needs both an accepted submission and a locked quote. If
            // either is missing, the whole section, blank line included, is left out.
            if (contract.AcceptedSubmission is not null && contract.LockedLifecycleCostQuote is not null)
            {
                lines.Add(string.Empty);
                lines.Add("Accepted Aircraft Operational Costs (Frozen)");
                lines.AddRange(ContractLifecycleText.Comparison(
                    contract.AcceptedSubmission.Metrics.ExpectedLifeHours,
                    requirements.MinimumExpectedLifeHours,
                    contract.LockedLifecycleCostQuote,
                    requirements.LifecycleModelVersion));
            }

            _governmentContractNotebookWindow.SetContent(
                "Government Contract Notebook | " + contract.ContractId,
                string.Join(Environment.NewLine, lines));
        }

        /// <summary>
        /// Draws an error and nothing else until both the contract board and the factory exist.
        /// </summary>
        private void DrawGovernmentContractsTab()
        {
            if (_governmentContractBoard is null || _productionFactory is null)
            {
                DrawError("Government contract system is not initialized.");
                return;
            }

            DrawGovernmentWorkflowHeader();

            var activeContract = _governmentContractBoard.ActiveContract;
            var activeDeliveries = _governmentContractBoard.ActiveDeliveryContracts;
            GUILayout.BeginHorizontal();
            // Decommissioned designs are excluded. The warehouse total sums units across all
            // designs.
            DrawModernKpi("AVAILABLE DESIGNS", FormatUiInteger(_savedAircraftDesigns.Count(design => !design.IsDecommissioned)), null, ModernUiTone.Neutral);
            DrawModernKpi("WAREHOUSE UNITS", FormatUiInteger(_productionFactory.WarehouseUnitsByDesign.Values.Sum()), null, ModernUiTone.Neutral);
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            DrawModernKpi("ACTIVE DELIVERIES", FormatUiInteger(activeDeliveries.Count), null, ModernUiTone.Neutral);
            // Past orders add expired, evaluated and closed delivery contracts together.
            DrawModernKpi(
                "PAST ORDERS",
                FormatUiInteger(_governmentContractBoard.ExpiredContracts.Count + _governmentContractBoard.EvaluatedContracts.Count + _governmentContractBoard.ClosedDeliveryContracts.Count),
                null,
                ModernUiTone.Neutral);
            GUILayout.EndHorizontal();

            if (!string.IsNullOrWhiteSpace(_governmentContractActionMessage))
            {
                GUILayout.Label(_governmentContractActionMessage);
            }

            if (!string.IsNullOrWhiteSpace(_governmentDeliveryActionMessage))
            {
                GUILayout.Label(_governmentDeliveryActionMessage);
            }

            DrawActiveGovernmentDeliveryContracts();

            GUILayout.BeginHorizontal();

            // GUI.enabled greys out the button when there is no active contract. It is reset to
            // true before the next button so that one stays usable.
            GUI.enabled = activeContract != null;
            if (DrawModernPrimaryButton("Open Notebook", GUILayout.Width(160f), GUILayout.Height(32f)))
            {
                OpenGovernmentContractNotebookWindow();
            }

            GUI.enabled = true;
            if (DrawModernSecondaryButton("Open Airframe + Type", GUILayout.Height(32f)))
            {
                _tab = 1;
            }

            GUILayout.EndHorizontal();

            GUILayout.FlexibleSpace();
            if (DrawModernSecondaryButton("Past Orders", GUILayout.Height(32f)))
            {
                _showGovernmentPastOrdersWindow = true;
            }
        }

        /// <summary>
        /// Counts the evaluated contracts whose result reports success. A null EvaluationResult
        /// counts as unsuccessful.
        /// </summary>
        private int CountSuccessfulGovernmentContracts()
        {
            if (_governmentContractBoard is null)
            {
                return 0;
            }

            var count = 0;
            for (var index = 0; index < _governmentContractBoard.EvaluatedContracts.Count; index++)
            {
                if (_governmentContractBoard.EvaluatedContracts[index].EvaluationResult?.IsSuccess ?? false)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns without drawing anything when the board or factory is missing, unlike the tab's
        /// error message.
        /// </summary>
        private void DrawActiveGovernmentDeliveryContracts()
        {
            if (_governmentContractBoard is null || _productionFactory is null)
            {
                return;
            }

            DrawModernSectionHeader("Active Deliveries", "Fulfil awarded orders manually from finished warehouse stock.");

            var deliveries = _governmentContractBoard.ActiveDeliveryContracts;
            if (deliveries.Count == 0)
            {
                GUILayout.Label("No active government delivery contract.");
                return;
            }

            for (var index = 0; index < deliveries.Count; index++)
            {
                var delivery = deliveries[index];
                GUILayout.BeginVertical(ModernStyle("WT Card"));
                GUILayout.BeginHorizontal();
                GUILayout.Label(ResolveAircraftDesignName(delivery.AircraftDesignId), ModernStyle("WT Card Header"));
                GUILayout.FlexibleSpace();
                DrawModernBadge(HumanizeUiToken(delivery.Status.ToString()), ModernUiTone.Accent);
                GUILayout.EndHorizontal();
                TryDrawAircraftPictureByDesignId(delivery.AircraftDesignId, 220f, 130f);
                GUILayout.Label(
                    "Delivery window  •  " +
                    FormatSimulationDate(delivery.StartedOn) + " — " + FormatSimulationDate(delivery.EndsOn));
                DrawMetric("Required Units", delivery.TotalUnitsRequired, "0");
                DrawMetric("Delivered Units", delivery.DeliveredUnits, "0");
                DrawMetric("Remaining Units", delivery.RemainingUnits, "0");
                DrawMetric("Unit Price", delivery.UnitPrice, "0.00");
                // The completion bonus is shown as 10% of the total value, so 2,000,000 shows as
                // 200,000.00. It is display only.
                DrawMetric("Completion Bonus", delivery.TotalContractValue * 0.10, "0.00");
                DrawMetric("Total Contract Value", delivery.TotalContractValue, "0.00");
                if (delivery.ServiceOffer is not null)
                {
                    GUILayout.Label(ContractLifecycleText.AgreedSupport(delivery.ServiceOffer));
                }

                if (delivery.LifecycleRequirements is not null)
                {
                    foreach (var line in ContractLifecycleText.Requirements(delivery.LifecycleRequirements))
                    {
                        GUILayout.Label(line);
                    }

                    // The comparison needs both a cost quote and aircraft metrics. The metrics are
                    // a nullable struct, read through .Value.
                    if (delivery.LifecycleCostQuote is not null && delivery.LifecycleAircraftMetrics is not null)
                    {
                        foreach (var line in ContractLifecycleText.Comparison(
                            delivery.LifecycleAircraftMetrics.Value.ExpectedLifeHours,
                            delivery.LifecycleRequirements.MinimumExpectedLifeHours,
                            delivery.LifecycleCostQuote,
                            delivery.LifecycleRequirements.LifecycleModelVersion))
                        {
                            GUILayout.Label(line);
                        }
                    }
                }

                var warehouseUnits = _productionFactory.GetWarehouseUnits(delivery.AircraftDesignId);
                DrawMetric("Warehouse Units (Selected Type)", warehouseUnits, "0");

                // Each delivery keeps its own text buffer, keyed by DeliveryId, so the typed value
                // survives between frames. A missing or blank entry starts at "1".
                if (!_governmentDeliveryQuantityInputById.TryGetValue(delivery.DeliveryId, out var quantityInput) ||
                    string.IsNullOrWhiteSpace(quantityInput))
                {
                    quantityInput = "1";
                }

                quantityInput = DrawText("Deliver Units", quantityInput, delivery.DeliveryId);
                _governmentDeliveryQuantityInputById[delivery.DeliveryId] = quantityInput;
                // A failed parse gives 0, which greys out Deliver Aircraft.
                var parsedQuantity = TryParsePositiveInt(quantityInput, out var requestedQuantity)
                    ? requestedQuantity
                    : 0;

                GUILayout.BeginHorizontal();
                var hasWarehouseUnits = warehouseUnits > 0;
                var hasRemainingUnits = delivery.RemainingUnits > 0;
                // The typed quantity is passed through uncapped here. Typing 50 with 3 units in
                // stock passes 50 to ProcessGovernmentDelivery.
                GUI.enabled = hasWarehouseUnits && hasRemainingUnits && parsedQuantity > 0;
                if (DrawModernPrimaryButton("Deliver Aircraft", GUILayout.Height(32f)))
                {
                    ProcessGovernmentDelivery(delivery.DeliveryId, parsedQuantity);
                }

                GUI.enabled = hasWarehouseUnits && hasRemainingUnits;
                if (DrawModernSecondaryButton("Deliver All In Warehouse", GUILayout.Height(32f)))
                {
                    // Delivers as many units as both limits allow. With 7 units in the warehouse
                    // and 4 remaining, 4 are delivered.
                    var deliverableCount = Math.Min(warehouseUnits, delivery.RemainingUnits);
                    ProcessGovernmentDelivery(delivery.DeliveryId, deliverableCount);
                }
                // Restores GUI.enabled so later controls in the frame are not greyed out.
                GUI.enabled = true;
                GUILayout.EndHorizontal();

                GUILayout.EndVertical();
            }
        }
    }
}
