/*
 * Adds monthly-event collection, a modal completions dialog, calculation-cache scoping,
 * government-assessment input gathering, engine reservation caching, save validation and the
 * propulsion designer controls to the launch runner. Factory completion detection works in two
 * steps: CaptureFactoryConstructionStates must run before construction counters advance, and its
 * dictionary is later compared with the live sites by CollectCompletedFactoryConstruction. The
 * propulsion controls share _propulsionControlRects, which is cleared by key prefix and refilled
 * only during Repaint events. They also share the remembered layout inputs that decide when an
 * incompatible engine layout is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using GalviVo.Core;
using GalviVo.Core.Accounting;
using GalviVo.Core.Airframes;
using GalviVo.Core.Balance;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Research;
using GalviVo.Game.Launch;
using GalviVo.Game.Save;
using GalviVo.Game.UI;

#nullable disable
namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Records, per site id, whether construction and expansion were still running. Aircraft
        /// factories and engine sites go into one dictionary, so the later comparison can look both
        /// up by id.
        /// </summary>
        private Dictionary<string, (bool, bool)> CaptureFactoryConstructionStates()
        {
            Dictionary<string, (bool, bool)> states = new Dictionary<string, (bool, bool)>();
            // Aircraft factories are skipped when there is no production factory; engine sites are
            // always walked.
            if (_productionFactory != null)
            {
                foreach (FactorySiteState factory in _productionFactory.Factories)
                {
                    states[factory.FactoryId] = (factory.ConstructionMonthsRemaining > 0, factory.ExpansionMonthsRemaining > 0);
                }
            }

            foreach (EngineManufacturingSite site in _engineManufacturing.Sites)
            {
                states[site.SiteId] = (site.ConstructionMonthsRemaining > 0, site.ExpansionMonthsRemaining > 0);
            }

            return states;
        }

        /// <summary>
        /// Reports a completion only when the site was flagged as running in the snapshot and its
        /// counter is now exactly zero. Sites missing from the snapshot produce no event, and one
        /// site can add both a completion and an expansion line in the same call. For example, a
        /// snapshot of (true, false) with ConstructionMonthsRemaining now 0 adds only the
        /// "completed" line.
        /// </summary>
        private void CollectCompletedFactoryConstruction(Dictionary<string, (bool, bool)> before, List<string> events)
        {
            if (_productionFactory != null)
            {
                foreach (FactorySiteState factory in _productionFactory.Factories)
                {
                    if (before.TryGetValue(factory.FactoryId, out (bool, bool) previous))
                    {
                        if (previous.Item1 && factory.ConstructionMonthsRemaining == 0) events.Add("Aircraft factory completed: " + factory.DisplayName + " (" + factory.BuildingSize + ")");
                        if (previous.Item2 && factory.ExpansionMonthsRemaining == 0) events.Add("Aircraft factory expanded: " + factory.DisplayName + " (" + factory.BuildingSize + ")");
                    }
                }
            }

            foreach (EngineManufacturingSite site in _engineManufacturing.Sites)
            {
                if (before.TryGetValue(site.SiteId, out (bool, bool) previous))
                {
                    // Engine sites are labelled by SiteId, whereas aircraft factories use their
                    // DisplayName.
                    if (previous.Item1 && site.ConstructionMonthsRemaining == 0) events.Add("Engine factory completed: " + site.SiteId + " (" + site.BuildingSize + ")");
                    if (previous.Item2 && site.ExpansionMonthsRemaining == 0) events.Add("Engine factory expanded: " + site.SiteId + " (" + site.BuildingSize + ")");
                }
            }
        }

        private void DrawMonthlyCompletionsDialog(Vector2 screen)
        {
            // A pending emergency loan offer suppresses this dialog, so the loan window is shown
            // first and the completions wait until it is gone.
            if (!_monthlyCompletions.HasPending || _pendingEmergencyLoanOffer != null)
            {
                return;
            }

            // Dims the whole screen behind the window at 72% black.
            DrawRect(new Rect(0f, 0f, screen.x, screen.y), new Color(0f, 0f, 0f, 0.72f));
            // A zero width means the rect has not been placed yet. It is then centred at up to
            // 760×520 with 20 pixels left on each side. On a 1280×720 screen this gives a 760×520
            // rect at (260, 100).
            if (_monthlyCompletionsRect.width <= 0f)
            {
                float width = Mathf.Min(760f, screen.x - 40f);
                float height = Mathf.Min(520f, screen.y - 40f);
                _monthlyCompletionsRect = new Rect((screen.x - width) / 2f, (screen.y - height) / 2f, width, height);
            }

            // Clamping runs on every draw, not only on first placement, because GUI.Window hands
            // back the dragged rect and that rect is stored in the field.
            ClampPopupWindowRect(ref _monthlyCompletionsRect, screen, new Vector2(400f, 220f), 20f);
            // The same window id is passed to BringWindowToFront, so the two values must stay
            // equal.
            _monthlyCompletionsRect = GUI.Window(9410, _monthlyCompletionsRect, DrawMonthlyCompletionsContents, "Monthly Completions — " + FormatSimulationDate(_currentDate));
            GUI.BringWindowToFront(9410);
        }

        private void DrawMonthlyCompletionsContents(int id)
        {
            // The content area is inset 32 pixels from the top so it sits below the window's title
            // strip.
            GUILayout.BeginArea(new Rect(16f, 32f, _monthlyCompletionsRect.width - 32f, _monthlyCompletionsRect.height - 48f));
            GUILayout.Label("Research & Construction", new GUIStyle(GUI.skin.label) { fontSize = 22, fontStyle = FontStyle.Bold });
            _monthlyCompletionsScroll = GUILayout.BeginScrollView(_monthlyCompletionsScroll);
            GUIStyle wrap = new GUIStyle(GUI.skin.label) { wordWrap = true };
            foreach (string entry in _monthlyCompletions.Entries)
            {
                GUILayout.Label("• " + entry, wrap);
            }

            GUILayout.EndScrollView();
            Rect continueButtonRect = GUILayoutUtility.GetRect(new GUIContent("Continue"), GUI.skin.button, GUILayout.Height(36f));
            // Layout rects are only final during Repaint, so the Continue button's screen
            // rectangle is captured only then.
            if (Event.current.type == EventType.Repaint) _monthlyCompletionsContinueScreenRect = GUIUtility.GUIToScreenRect(continueButtonRect);
            if (GUI.Button(continueButtonRect, "Continue"))
            {
                // The dialog stays visible for as long as HasPending is true on the completions
                // collection.
                _monthlyCompletions.Dismiss();
            }

            GUILayout.EndArea();
            // Dragging is limited to the top 28 pixels and is called after the controls, so the
            // button and scroll view get their clicks first.
            GUI.DragWindow(new Rect(0f, 0f, _monthlyCompletionsRect.width, 28f));
        }

        private System.IDisposable BeginRuntimeCalculationScope()
        {
            // Nested scopes share one set of caches. The post-increment compares the old depth, so
            // only the outermost scope clears them.
            if (_calculationScopeDepth++ == 0) ClearCalculationScope();
            return new RuntimeCalculationScope(this);
        }

        private void ClearCalculationScope()
        {
            _scopePartsGroupsRefreshed = false;
            _scopeAircraftCatalogs.Clear();
            _scopeEngineCatalog = null;
            _scopeSavedEngines.Clear();
            _scopeReferenceEngines.Clear();
            _scopeReferenceAircraft.Clear();
        }

        /// <summary>
        /// Builds one flat, ordered array of every value the government assessment reads. Positions
        /// must line up from call to call, so the order of appends matters. Requirements and parts
        /// groups are serialized to compact JSON so their contents, not only object references, end
        /// up in the array. With no active contract, the status slot is null and the requirements
        /// slot is an empty string.
        /// </summary>
        private object[] GovernmentAssessmentInputs()
        {
            GovernmentContract activeContract = _governmentContractBoard?.ActiveContract;
            List<object> inputs = new List<object>
            {
                _governmentContractBoard,
                activeContract,
                activeContract?.Status,
                activeContract == null ? string.Empty : JsonConvert.SerializeObject(activeContract.Requirements, Formatting.None),
                _researchBoard,
                _historicalCampaignTechnologyProgression,
                _currentDate.Year,
                _currentDate.Month,
                _headquarters.CompanyQualityLevel,
                _reputation.PriceMultiplier,
                _aviationFuelMarket.Get(_currentDate, true).DollarsPerKilogram,
                _aviationFuelMarket.Get(_currentDate, false).DollarsPerKilogram,
                JsonConvert.SerializeObject(_enginePartsGroups.CreateSnapshot(), Formatting.None),
                JsonConvert.SerializeObject(_airframePartsGroups.CreateSnapshot(), Formatting.None)
            };

            // Each aircraft design adds ten values. Missing approval or freeze dates are written
            // as 0.
            foreach (SavedAircraftDesign aircraft in _savedAircraftDesigns)
            {
                inputs.Add(aircraft);
                inputs.Add(aircraft.CatalogItem);
                inputs.Add(aircraft.IsDecommissioned);
                inputs.Add(IsAircraftDesignReadyForProduction(aircraft));
                inputs.Add(aircraft.ApprovedYear ?? 0);
                inputs.Add(aircraft.FrozenYear ?? 0);
                inputs.Add(aircraft.FrozenMonth ?? 0);
                GovernmentContractDevelopmentPriceBreakdown developmentPrices = BuildGovernmentDevelopmentPriceBreakdown(aircraft);
                inputs.Add(developmentPrices.EnginePrice);
                inputs.Add(developmentPrices.FamilyPrice);
                inputs.Add(developmentPrices.TypePrice);
            }

            // Each engine design adds five values, including its parameters as JSON.
            foreach (SavedEngineDesign engine in _savedEngines)
            {
                inputs.Add(engine);
                inputs.Add(engine.ApprovedYear ?? 0);
                inputs.Add(engine.FrozenYear ?? 0);
                inputs.Add(engine.FrozenMonth ?? 0);
                inputs.Add(JsonConvert.SerializeObject(engine.Parameters, Formatting.None));
            }

            foreach (SavedFamilyDesign family in _savedFamilies)
            {
                inputs.Add(family);
                inputs.Add(family.TechnologySnapshot);
            }

            // The modifiers are sorted by ordinal key, so dictionary enumeration order cannot
            // change the array. Each modifier adds four values.
            foreach (KeyValuePair<string, TypeResearchModifierPoints> modifier in _researchModifiersByResearchId.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                inputs.Add(modifier.Key);
                inputs.Add(modifier.Value.ReliabilityPoints);
                inputs.Add(modifier.Value.ProductionOptimizationPoints);
                inputs.Add(modifier.Value.FastDevelopmentPoints);
            }

            return inputs.ToArray();
        }

        /// <summary>
        /// Returns the replacement engines that fleet service demand has reserved for one engine
        /// design. The per-design totals are cached and rebuilt only when the fleet object, its
        /// revision or the current date changes.
        /// </summary>
        private int GetReservedReplacementEngines(string engineId)
        {
            if (!ReferenceEquals(_assemblyReservationFleet, _fleet) || _assemblyReservationRevision != _fleet.Revision || _assemblyReservationDate != _currentDate)
            {
                // The map is cleared before rebuilding, so a design that no longer has demand
                // falls back to 0 instead of keeping an old total.
                _assemblyReplacementReservations.Clear();
                foreach (IGrouping<string, EngineFleetDemand> group in _fleet.GetEngineServiceDemand(_currentDate).GroupBy(d => d.EngineDesignId, StringComparer.Ordinal))
                {
                    // Entries for the same design are summed. For example, two demands for one
                    // design with 2 and 3 replacement engines reserve 5.
                    _assemblyReplacementReservations[group.Key] = group.Sum(d => d.ReplacementEngines);
                }

                _assemblyReservationFleet = _fleet;
                _assemblyReservationRevision = _fleet.Revision;
                _assemblyReservationDate = _currentDate;
            }

            return _assemblyReplacementReservations.TryGetValue(engineId, out int reserved) ? reserved : 0;
        }

        /// <summary>
        /// Rejects a save by throwing InvalidOperationException when any of thirteen required
        /// snapshots is null. The null check comes first, so the later reads of
        /// FactoryStateSnapshot and AccountingSnapshot cannot hit a null.
        /// </summary>
        private static void ValidateCurrentWorkflowSave(RunnerGameSavePayload data)
        {
            if (data.FactoryStateSnapshot == null || data.EngineManufacturingSnapshot == null
                || data.InventoryJournalSnapshot == null || data.FleetSnapshot == null
                || data.MaintenanceFinancialSnapshot == null || data.MachineStatisticsSnapshot == null
                || data.CompanyRunStatisticsSnapshot == null || data.ReputationSnapshot == null
                || data.AccountingSnapshot == null || data.HeadquartersSnapshot == null || data.ResearchBoardSnapshot == null
                || data.EnginePartsGroups == null || data.AirframePartsGroups == null)
            {
                throw new InvalidOperationException("This save does not contain the current production, fleet and inventory workflow. Start a new game.");
            }

            // The factory snapshot's external-engine flag must agree with the payload's
            // SeparateEngineProduction setting.
            if (data.FactoryStateSnapshot.UsesExternalEngineSupply != data.SeparateEngineProduction)
            {
                throw new InvalidOperationException("The saved production workflow is inconsistent; it cannot be reinterpreted automatically.");
            }

            if (data.AccountingSnapshot.Accrual == null)
            {
                throw new InvalidOperationException("This save lacks the current accrual accounting and tax records. Start a new game.");
            }
        }

        private bool TryGetContinueSave(out GameSaveSlotEntry entry)
        {
            entry = null;
            // Once a storage error has been recorded, every later call returns false without
            // touching persistence again.
            if (_savePersistence == null || _saveStorageError != null) return false;
            try
            {
                return _savePersistence.TryGetContinueEntry(out entry);
            }
            catch (IOException ex)
            {
                _saveStorageError = "Save storage cannot be loaded: " + ex.Message;
                _saveActionMessage = _saveStorageError;
                return false;
            }
        }

        /// <summary>
        /// Returns the propulsion designer to its defaults: fixed universal pitch and three blades.
        /// It also forgets the remembered layout inputs, so the next normalization does not treat
        /// the first engine count it sees as a change.
        /// </summary>
        private void ResetPropulsionDesignerState()
        {
            _modernAirframeDesignerStage = 0;
            _typePropellerPitch = PropellerPitch.FixedUniversal;
            _typePropellerBladeCount = 3;
            _propulsionLayoutInputsKnown = false;
            _propulsionControlRects.Clear();
        }

        /// <summary>
        /// Uses the selected saved engine, built at the reference date, when the index is in range.
        /// Otherwise it falls back to the preview engine, which may be null.
        /// </summary>
        private Engine CurrentPropulsionDraftEngine()
        {
            return _selectedSavedEngineIndex >= 0 && _selectedSavedEngineIndex < _savedEngines.Count
                ? BuildSavedEngineAtReferenceDate(_savedEngines[_selectedSavedEngineIndex])
                : _enginePreview;
        }

        /// <summary>
        /// A family restriction decides first. Only an unrestricted family looks at the engine, and
        /// a missing engine counts as a piston. Only turbojets and turbofans count as jets.
        /// </summary>
        private bool IsPropulsionDraftJet()
        {
            if (_familyAllowedEngineFamily == AircraftAllowedEngineFamily.Jet) return true;
            if (_familyAllowedEngineFamily == AircraftAllowedEngineFamily.Propeller) return false;
            Engine engine = CurrentPropulsionDraftEngine();
            EngineType type = engine?.Definition.EngineType ?? EngineType.Piston;
            return type == EngineType.Turbojet || type == EngineType.Turbofan;
        }

        private void NormalizeFamilyPropulsionLayout(bool jet, int count)
        {
            // A change is only detected after an earlier call has recorded inputs. On the first
            // call after a reset, a loaded design that has an incompatible layout therefore keeps
            // it, and the controls report the error instead.
            bool inputsChanged = _propulsionLayoutInputsKnown && (_propulsionLayoutEngineCount != count || _propulsionLayoutJet != jet);
            _propulsionLayoutInputsKnown = true;
            _propulsionLayoutEngineCount = count;
            _propulsionLayoutJet = jet;

            IReadOnlyList<EngineLayout> allowed = PropulsionInstallationCalculator.GetAllowedLayouts(jet, count);
            // With no allowed layout, the current value is left untouched; the draw method reports
            // the error.
            if (allowed.Count == 0)
                return;
            // The layout is replaced with the automatic resolution in two cases: when it is still
            // Automatic, or when the engine count or jet/propeller kind has just changed and the
            // old layout is no longer allowed.
            if (_baseAirframeParameters.EngineLayout == EngineLayout.Automatic || (inputsChanged && !allowed.Contains(_baseAirframeParameters.EngineLayout)))
                _baseAirframeParameters.EngineLayout = PropulsionInstallationCalculator.ResolveLayout(EngineLayout.Automatic, jet, count);
        }

        private void DrawFamilyPropulsionControls()
        {
            // Stale layout-card rects are removed before the cards are drawn and recorded again.
            ClearPropulsionControls("propulsion.layout:");
            bool jet = IsPropulsionDraftJet();
            // Normalization runs before the allowed list is read, so the cards show the corrected
            // layout in the same frame.
            NormalizeFamilyPropulsionLayout(jet, _lockedEngineCount);
            DrawModernSectionHeader("Engine installation", "The installation is locked with the family; variants retain the same architecture.");
            IReadOnlyList<EngineLayout> allowed = PropulsionInstallationCalculator.GetAllowedLayouts(jet, _lockedEngineCount);
            if (allowed.Count == 0)
            {
                DrawError("This engine family and engine count have no supported installation. Change the number of engines.");
                return;
            }

            DrawInstallationCardGrid(allowed, jet, _lockedEngineCount);
            if (!allowed.Contains(_baseAirframeParameters.EngineLayout))
                DrawError("The saved installation is incompatible with this engine family/count. Select a supported installation.");
            GUILayout.Label("Installation multipliers compare the same finished motor. Propeller and reverse-thrust service work are applied separately. Amber motors indicate tandem reliability penalties.");
        }

        private void DrawTypePropulsionControls()
        {
            ClearPropulsionControls("propulsion.pitch:");
            ClearPropulsionControls("propulsion.blades:");
            // Jet drafts get an information row only. The pitch and blade rects were already
            // cleared, so no old controls remain recorded.
            if (IsPropulsionDraftJet())
            {
                DrawModernInfoRow("Propeller", "Not applicable to jet propulsion", 210f);
                return;
            }

            DrawModernSectionHeader("Propeller", "Choose short-field performance, cruise economy or a regulated propeller.");
            // The 144-pixel strip holds three rows of 44-pixel buttons placed 50 pixels apart (0,
            // 50 and 100, plus 44).
            Rect choices = GUILayoutUtility.GetRect(0f, 144f, GUILayout.ExpandWidth(true));
            const float spacing = 10f;
            // Each column takes half of the width left after the 10-pixel gap.
            float buttonWidth = (choices.width - spacing) * 0.5f;
            void PitchButton(PropellerPitch pitch, int column, int row)
            {
                Rect rect = new Rect(choices.x + column * (buttonWidth + spacing), choices.y + row * 50f, buttonWidth, 44f);
                if (GUI.Button(rect, (_typePropellerPitch == pitch ? "● " : "") + PropulsionInstallationCalculator.DisplayName(pitch))) _typePropellerPitch = pitch;
                if (Event.current.type == EventType.Repaint) _propulsionControlRects["propulsion.pitch:" + pitch] = rect;
            }
            PropellerPitch[] leftColumn = { PropellerPitch.FixedShortField, PropellerPitch.FixedUniversal, PropellerPitch.FixedCruise };
            PropellerPitch[] rightColumn = { PropellerPitch.TwoPosition, PropellerPitch.ConstantSpeed };
            for (int i = 0; i < leftColumn.Length; i++) PitchButton(leftColumn[i], 0, i);
            for (int i = 0; i < rightColumn.Length; i++) PitchButton(rightColumn[i], 1, i);

            Engine engine = CurrentPropulsionDraftEngine();
            // Power is read at altitude 0, and only for engines whose output is in kilowatts. Any
            // other case leaves the power null, so the recommendation falls back to 3 and the
            // optimize button is disabled.
            double? selectedPower = engine == null || engine.Performance.OutputKind != EngineOutputKind.PowerKilowatts ? (double?)null : engine.Performance.GetPerformanceAtAltitude(0.0).Output;
            int recommendedBlades = selectedPower.HasValue ? RecommendedPropellerBlades(selectedPower.Value) : 3;
            GUILayout.Label($"Blades per propeller: {_typePropellerBladeCount}");
            GUILayout.BeginHorizontal();
            Rect sliderRect = GUILayoutUtility.GetRect(1f, 28f, GUILayout.ExpandWidth(true));
            // The slider result is rounded and clamped again, so the count is always a whole
            // number from 2 to 8.
            _typePropellerBladeCount = Mathf.Clamp(Mathf.RoundToInt(GalviVoSlider.Horizontal(sliderRect, _typePropellerBladeCount, 2, 8, 1)), 2, 8);
            if (Event.current.type == EventType.Repaint) _propulsionControlRects["propulsion.blades:slider"] = sliderRect;
            // The previous enabled state is saved and restored, so disabling this button does not
            // spread to later controls and an outer disabled state is still respected.
            bool previousEnabled = GUI.enabled;
            GUI.enabled = previousEnabled && selectedPower.HasValue;
            if (GUILayout.Button("Optimize blade count", GUILayout.Width(170f), GUILayout.Height(28f))) _typePropellerBladeCount = recommendedBlades;
            // The rect is taken from the last layout element, so this call must come directly
            // after the button.
            RecordPropulsionControl("propulsion.blades:optimize");
            GUI.enabled = previousEnabled;
            GUILayout.EndHorizontal();
            DrawPropellerBladePowerGuides(sliderRect, recommendedBlades);
            GUILayout.Label(selectedPower.HasValue
                ? $"{FormatUiNumber(selectedPower.Value, "0")} kW per engine · recommended {recommendedBlades} blades. Optimization chooses the fewest blades for standard gear length (×1.00); above the 8-blade range, longer gear is still required."
                : "Select an engine to see its recommended blade count.");
            GUILayout.Label("More blades reduce the landing-gear length required by a powerful engine, but increase propeller price, mass and service work. They do not provide a free cruise-efficiency bonus.");
            // The full installation check runs on every draw, so problems show up while the user
            // edits.
            if (!ValidateCurrentPropulsionDraft(out string message)) DrawError(message);
        }

        /// <summary>
        /// Gives 300 kW at three blades and scales with (blades/3)^(11/9). That is about 182.8 kW
        /// for 2 blades, 426.4 for 4, 560.1 for 5, 699.9 for 6 and 845.0 for 7.
        /// </summary>
        private static double PropellerBladePowerCeiling(int blades) => 300d * Math.Pow(blades / 3d, 11d / 9d);
        private static int RecommendedPropellerBlades(double powerKilowatts)
        {
            // Picks the fewest blades, from 2 to 7, whose ceiling covers the power, and falls back
            // to 8. For example, 400 kW exceeds 182.8 and 300 but fits under 426.4, giving 4; 1000
            // kW exceeds every ceiling and gives 8.
            for (int blades = 2; blades < 8; blades++)
                if (powerKilowatts <= PropellerBladePowerCeiling(blades)) return blades;
            return 8;
        }

        private static void DrawPropellerBladePowerGuides(Rect sliderRect, int recommended)
        {
            Rect markerRect = GUILayoutUtility.GetRect(0f, 45f, GUILayout.ExpandWidth(true));
            // Tick marks run between the centres of the thumb at its two ends, so each tick sits
            // where the slider places that blade count.
            float left = sliderRect.x + GalviVoSlider.ThumbWidth * 0.5f;
            float right = sliderRect.xMax - GalviVoSlider.ThumbWidth * 0.5f;
            GUIStyle labelStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperCenter, fontSize = 9, wordWrap = false };
            // The labels tile the slider width in seven equal slots, one per blade count. The font
            // drops to size 8 when a slot is narrower than 65 pixels.
            float segmentWidth = sliderRect.width / 7f;
            if (segmentWidth < 65f) labelStyle.fontSize = 8;
            for (int blades = 2; blades <= 8; blades++)
            {
                float x = Mathf.Lerp(left, right, (blades - 2) / 6f);
                Color color = blades == recommended ? new Color(0.40f, 0.75f, 1f) : new Color(0.58f, 0.64f, 0.72f);
                DrawRect(new Rect(x - 0.5f, markerRect.y, 1f, 5f), color);
                labelStyle.normal.textColor = color;
                // Each range starts at the floor of the previous count's ceiling. For example, 4
                // blades reads "300–426 kW", 2 blades starts at 0 and 8 blades reads "845+ kW".
                string min = blades == 2 ? "0" : Math.Floor(PropellerBladePowerCeiling(blades - 1)).ToString("0");
                string range = blades == 8 ? min + "+ kW" : min + "–" + Math.Floor(PropellerBladePowerCeiling(blades)).ToString("0") + " kW";
                GUI.Label(new Rect(sliderRect.x + (blades - 2) * segmentWidth, markerRect.y + 5f, segmentWidth, 36f), blades + " blades\n" + range, labelStyle);
            }
        }

        private void DrawEngineReverseControl()
        {
            // The toggle writes straight into the shared engine parameters rather than into a
            // type-level field.
            _engineParameters.HasReverseThrust = GUILayout.Toggle(_engineParameters.HasReverseThrust, "Reverse thrust — improved short-runway operation");
            RecordPropulsionControl("propulsion.reverse");
            if (_engineParameters.HasReverseThrust) GUILayout.Label("Adds 6% production cost, 4% engine mass and 10% service work. Propeller aircraft require a compatible constant-speed propeller.");
        }

        /// <summary>
        /// Checks the draft by running the full installation calculation on the result of Clone,
        /// filled with the locked engine count and the type's propeller and gear choices. The
        /// designer's base parameters are therefore not written to. Only ArgumentException and
        /// InvalidOperationException become messages; any other exception propagates.
        /// </summary>
        private bool ValidateCurrentPropulsionDraft(out string message)
        {
            try
            {
                Engine engine = CurrentPropulsionDraftEngine();
                if (engine == null)
                {
                    message = "Select a saved engine before approving propulsion.";
                    return false;
                }

                AirframeParameters parameters = _baseAirframeParameters.Clone();
                parameters.EngineCount = _lockedEngineCount;
                parameters.PropellerPitch = _typePropellerPitch;
                parameters.PropellerBladeCount = _typePropellerBladeCount;
                parameters.LandingGearType = _typeLandingGearType;
                PropulsionInstallationCalculator.Calculate(engine, parameters);
                message = string.Empty;
                return true;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException)
            {
                message = ex.Message;
                return false;
            }
        }

        private void DrawSelectedPropulsionSummary(GalviVo.Core.Aircraft.Aircraft aircraft)
        {
            PropulsionInstallationReport report = aircraft.Performance.PropulsionInstallation;
            // Aircraft without an installation report show no propulsion rows.
            if (report == null)
            {
                return;
            }

            DrawParameterValueRow("Engine installation", PropulsionInstallationCalculator.DisplayName(report.Layout));
            // Propeller and efficiency rows appear only for engines that are not jets;
            // efficiencies are shown as percentages.
            if (aircraft.Engine.Definition.EngineType != EngineType.Turbojet && aircraft.Engine.Definition.EngineType != EngineType.Turbofan)
            {
                DrawParameterValueRow("Propeller", PropulsionInstallationCalculator.DisplayName(aircraft.TypeDefinition.PropellerPitch) + " · " + aircraft.TypeDefinition.PropellerBladeCount + " blades");
                DrawParameterValueRow("Takeoff / cruise propulsive efficiency", FormatUiNumber(report.TakeoffEfficiency * 100.0, "0.0") + "% / " + FormatUiNumber(report.CruiseEfficiency * 100.0, "0.0") + "%");
            }
            // The wing row appears only when either multiplier differs from exactly 1.
            if (report.WingLiftMultiplier != 1d || report.WingProfileDragMultiplier != 1d)
                DrawParameterValueRow("Wing lift / wing-profile drag", "×" + FormatUiNumber(report.WingLiftMultiplier, "0.00") + " / ×" + FormatUiNumber(report.WingProfileDragMultiplier, "0.00"));
        }

        private void RecordPropulsionControl(string key)
        {
            // Rects are recorded only during Repaint, because layout rects are not final in other
            // events.
            if (Event.current.type == EventType.Repaint)
                _propulsionControlRects[key] = GUILayoutUtility.GetLastRect();
        }

        private void ClearPropulsionControls(string prefix)
        {
            // Clearing is also limited to Repaint, so removing and recording happen in the same
            // pass and the map never lacks controls between events.
            if (Event.current.type != EventType.Repaint)
                return;
            // The matching keys are copied to an array first, because the dictionary cannot be
            // changed while it is being enumerated.
            foreach (string key in _propulsionControlRects.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)).ToArray())
                _propulsionControlRects.Remove(key);
        }

        private static int CalculateResearchApprovalMonths(int quotedMonths, int bookingMonthIndex)
        {
            // A booking within the first-year window is credited a flat 20 months, and later
            // indices get no credit.
            int creditedMonths = bookingMonthIndex <= ResearchBalance.FirstYearApprovalSpeedBonusWindowMonths ? ResearchBalance.FirstYearApprovalSpeedBonusMonths : 0;
            // The result never drops below one month. With the 20-month credit, a 30-month quote
            // becomes 10 and a 15-month quote becomes 1.
            return Math.Max(1, quotedMonths - creditedMonths);
        }

        private void DrawResearchApprovalTimeRow(ResearchProject project)
        {
            // The project's stored time is shown unless a quote can be built with the current
            // modifier points; in that case the quoted months replace it.
            int displayedMonths = project.ResearchTimeMonths;
            TypeResearchModifierPoints modifierPoints = GetResearchModifierPoints(project.SubjectType, project.SubjectId);
            if (TryBuildResearchQuote(project, modifierPoints, null, out _, out ResearchQuote quote)) displayedMonths = quote.ResearchTimeMonths;
            DrawResearchApprovalTimeRow(displayedMonths, "Engineering Time (months)");
        }
    }
}
