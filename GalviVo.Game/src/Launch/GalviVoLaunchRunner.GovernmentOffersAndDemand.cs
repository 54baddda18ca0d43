/*
 * Draws the government contract screen and the market demand views, and carries out the actions
 * they trigger. The contract report shows the board's active offer. While the offer is open, it
 * lists an assessment for each saved design that is not decommissioned; these assessments are
 * cached against an input snapshot. A submit click rebuilds the candidate, asks the board to
 * accept it and books any upfront funding with accounting. Delivery processing moves warehouse
 * units into an active delivery contract, then records fleet delivery, sold units and contract
 * income. The demand views read category profiles for the current year and a capped forecast year,
 * together with open civil contracts. Status text is stored in message fields rather than drawn
 * here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Accounting;
using GalviVo.Core.Categories;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.Machines;
using GalviVo.Core.Fleet;
using UnityEngine;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    { 
        /// <summary>
        /// Runs on every IMGUI pass. It draws the active offer card, then a card per assessed
        /// design while the offer is Available, and finally the archive count. Both the contract
        /// board and the production factory are required. If either is missing, it shows an error
        /// and returns before the archive section.
        /// </summary>
        private void DrawGovernmentContractsReport()
        { 
            // The header is drawn before the initialization check, so it appears above the error
            // message too.
            DrawModernSectionHeader("Current Offer", "Requirements, eligible aircraft and the funding decision are kept together.");
            if (_governmentContractBoard == null || _productionFactory == null)
            {
                DrawError("Government contract system is not initialized.");
                return;
            } 
            // A null active contract is a normal state between offers, not an error, and still
            // falls through to the archive section.
            GovernmentContract contract = _governmentContractBoard.ActiveContract;
            if (contract == null)
            {
                GUILayout.Label("No active government contract.");
                GUILayout.Label("A new one appears every January when no contract is active.");
            }
            else
            { 
                // This vertical group stays open across the requirements list and is closed right
                // after it, so every Begin call here is paired within the same pass.
                GUILayout.BeginVertical(ModernStyle("WT Card"));
                GUILayout.BeginHorizontal();
                // The header text is the category profile's display name for the required aircraft
                // type. The badge text and tone are both derived from the status name.
                GUILayout.Label(AircraftCategoryCatalog.GetProfile(contract.Requirements.RequiredAircraftType).DisplayName, ModernStyle("WT Card Header"));
                GUILayout.FlexibleSpace();
                DrawModernBadge(HumanizeUiToken(contract.Status.ToString()), ResolveModernStatusTone(contract.Status.ToString()));
                GUILayout.EndHorizontal();
                GUILayout.Label("Generated: " + FormatSimulationDate(contract.GeneratedOn));
                GUILayout.Label("Availability Ends: " + FormatSimulationDate(contract.AvailabilityExpiresOn));

                // Each optional field is drawn only when it is set, so the card grows as the
                // contract moves through acceptance and evaluation.
                if (contract.AcceptedOn.HasValue)
                {
                    GUILayout.Label("Accepted On: " + FormatSimulationDate(contract.AcceptedOn.Value));
                }

                if (contract.EvaluationDueOn.HasValue)
                {
                    GUILayout.Label("Evaluation Due: " + FormatSimulationDate(contract.EvaluationDueOn.Value));
                }

                if (contract.AcceptedSubmission != null)
                {
                    GUILayout.Label("Selected Aircraft: " + contract.AcceptedSubmission.DisplayName);
                    TryDrawAircraftPictureByDesignId(contract.AcceptedSubmission.DesignId, 220f, 130f);
                }

                // The funding line appears only for a positive granted amount; zero or negative
                // amounts are not shown at all.
                if (contract.UpfrontFundingGranted > 0.0)
                {
                    DrawMetric("Upfront Funding Granted", contract.UpfrontFundingGranted, "0.00");
                }

                DrawGovernmentRequirements(contract.Requirements);
                GUILayout.EndVertical();

                // Candidates are listed only while the offer can still be taken; in any other
                // status only the card above is drawn.
                if (contract.Status == GovernmentContractStatus.Available)
                {
                    DrawModernSectionHeader("Submission Candidates", "Only eligible designs can be selected; final submission also verifies design approval.");
                    // The list comes from a cache keyed on an input snapshot, so calling this
                    // every frame usually costs only a snapshot comparison.
                    IReadOnlyList<GovernmentContractSubmissionAssessment> submissionAssessments = BuildGovernmentSubmissionAssessments();

                    if (submissionAssessments.Count == 0)
                    {
                        GUILayout.Label("No saved aircraft designs available. Save aircraft in Airframe + Type tab first.");
                    }
                    else
                    {
                        for (int i = 0; i < submissionAssessments.Count; i++)
                        {
                            // Each assessment pairs a candidate with the board's compliance
                            // report. The card shows the candidate's cached metrics, while a click
                            // rebuilds the candidate before submitting.
                            GovernmentContractSubmissionAssessment assessment = submissionAssessments[i];
                            GovernmentContractSubmissionCandidate candidate = assessment.Candidate;
                            GovernmentContractComplianceReport compliance = assessment.Compliance;
                            Color originalColor = GUI.contentColor;
                            // Ineligible cards are drawn in red; the original color is restored at
                            // the end of each iteration and on every break path.
                            if (!compliance.IsSelectableInUi)
                            {
                                GUI.contentColor = new Color(1f, 0.45f, 0.45f, 1f);
                            }

                            GUILayout.BeginVertical(ModernStyle("WT Card"));
                            GUILayout.BeginHorizontal();
                            GUILayout.Label(candidate.DisplayName, ModernStyle("WT Card Header"));
                            GUILayout.FlexibleSpace();
                            // The badge, the red tint and the submit button's enabled state all
                            // follow the same IsSelectableInUi flag.
                            DrawModernBadge(compliance.IsSelectableInUi ? "ELIGIBLE" : "REQUIREMENTS NOT MET", compliance.IsSelectableInUi ? ModernUiTone.Success : ModernUiTone.Danger);
                            GUILayout.EndHorizontal(); 

                            // The picture is looked up by design id at the same 220 by 130 size
                            // used for the selected aircraft on the offer card.
                            TryDrawAircraftPictureByDesignId(candidate.DesignId, 220f, 130f);
                            GUILayout.Label("Development Stage: " + HumanizeUiToken(candidate.LifecycleStage.ToString()));
                            DrawGovernmentLifecycleComparison(contract, candidate);
                            // Formats match the requirements panel: reliability to three decimals,
                            // the other metrics to one. This keeps a candidate's value and the
                            // matching minimum readable side by side.
                            DrawMetric("Reliability", candidate.Metrics.Reliability, "0.000");
                            DrawMetric("Maneuverability", candidate.Metrics.Maneuverability, "0.0");
                            DrawMetric("Range (km)", candidate.Metrics.RangeKilometers, "0.0");
                            DrawMetric("Payload (kg)", candidate.Metrics.PayloadKilograms, "0.0");
                            DrawMetric("Runway Length (m)", candidate.Metrics.RequiredRunwayLengthMeters, "0.0");
                            // These come from BuildGovernmentDevelopmentPriceBreakdown. Each part
                            // is a research cost clamped at zero; when none is found, the total is
                            // taken from the design's own development cost instead.
                            DrawMetric("Development Price - Engine", candidate.DevelopmentPriceBreakdown.EnginePrice, "0.00");
                            DrawMetric("Development Price - Family", candidate.DevelopmentPriceBreakdown.FamilyPrice, "0.00");
                            DrawMetric("Development Price - Type", candidate.DevelopmentPriceBreakdown.TypePrice, "0.00");
                            DrawMetric("Eligible Development Price (Total)", candidate.DevelopmentPriceBreakdown.TotalPrice, "0.00");
                            // Display-only estimate: a total of 200,000 shows 150,000. The amount
                            // actually granted comes from TryAcceptActiveContract.
                            DrawMetric("Upfront Funding (75%)", candidate.DevelopmentPriceBreakdown.TotalPrice * 0.75, "0.00");

                            // Disables only the submit button; it is switched back on right after
                            // so the rest of the card stays interactive.
                            GUI.enabled = compliance.IsSelectableInUi;
                            // The button returns true only on the pass where it was clicked, so
                            // everything inside runs once per click.
                            if (DrawModernPrimaryButton("Submit Design + Accept Offer", GUILayout.Height(34f)))
                            {
                                // Approval is checked only on click, not when enabling the button;
                                // an eligible but unapproved type shows the approval dialog and
                                // submits nothing.
                                if (!IsGovernmentBidTypeApproved(candidate.DesignId))
                                {
                                    ShowFirstDesignApprovalDialog();
                                    GUI.enabled = true;
                                    GUI.contentColor = originalColor;
                                    // Every early exit must close the card's BeginVertical and
                                    // restore GUI.enabled and contentColor, or IMGUI layout groups
                                    // mismatch and later controls draw disabled or tinted.
                                    GUILayout.EndVertical();
                                    // Breaking stops drawing the remaining candidates this frame,
                                    // because the contract state has changed and the assessment
                                    // list no longer applies.
                                    break;
                                }


                                // First rather than FirstOrDefault: the candidate came from a
                                // non-decommissioned saved design and approval was just checked,
                                // so a missing match throws instead of submitting a null design.
                                SavedAircraftDesign selectedSavedDesign = _savedAircraftDesigns.First(d => d.CatalogItem.DesignId == candidate.DesignId);
                                // The candidate is rebuilt from the saved design at click time
                                // rather than reusing the cached one, so acceptance sees current
                                // date, fuel price, quality level and maintenance offer.
                                GovernmentContractSubmissionCandidate submissionCandidate = BuildGovernmentSubmissionCandidate(selectedSavedDesign, candidate.LifecycleStage);
                                // The board gets the current date and the freshly built candidate.
                                // Its result carries the acceptance flag, the granted amount and a
                                // message, which replaces any earlier action message.
                                GovernmentContractAcceptanceResult acceptance = _governmentContractBoard.TryAcceptActiveContract(_currentDate, submissionCandidate);
                                _governmentContractActionMessage = acceptance.Message;

                                // Funding is booked only when the board granted a positive amount
                                // and accounting exists; a zero-grant acceptance still opens the
                                // notebook but books no revenue.
                                if (acceptance.IsAccepted && acceptance.UpfrontFundingGranted > 0.0 && _accountingSystem != null)
                                {
                                    // This catalog and inventory valuation are computed but not
                                    // passed to RegisterGovernmentDevelopmentFunding below.
                                    IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalog = BuildProductionCatalog(
                                        activeDevelopedOnly: false,
                                        includeDrafts: true);
                                    IReadOnlyDictionary<string, InventoryValueEntry> inventoryAfterAcceptance = CalculateInventoryWithSupport(
                                        _productionFactory.WarehouseUnitsByDesign,
                                        catalog);
                                    // The reference string ties this booking to the contract id,
                                    // using the fixed government-development prefix.
                                    _accountingSystem.RegisterGovernmentDevelopmentFunding(
                                        _elapsedMonths,
                                        _currentDate,
                                        acceptance.UpfrontFundingGranted,
                                        "government-development:" + contract.ContractId);
                                    // The booked amount is appended so the message shows what
                                    // reached the ledger, not just the board's wording.
                                    _governmentContractActionMessage = acceptance.Message + " Revenue booked: " + FormatCurrency(acceptance.UpfrontFundingGranted) + ".";
                                }

                                // The notebook opens on any acceptance, funded or not; a rejection
                                // leaves only the message.
                                if (acceptance.IsAccepted)
                                {
                                    OpenGovernmentContractNotebookWindow();
                                }

                                // Whether accepted or not, the click path closes the card and
                                // leaves the loop in the same way as the approval path.
                                GUI.enabled = true;
                                GUI.contentColor = originalColor;
                                GUILayout.EndVertical();
                                break;
                            } 
                            // Reached only when the button was not clicked this pass. GUI is
                            // re-enabled before the remaining labels so they do not draw greyed
                            // out.
                            GUI.enabled = true;
                            if (!compliance.IsSelectableInUi)
                            {
                                DrawError("Not eligible for submission.");
                                // Each unmet requirement from the compliance report gets its own
                                // dash line under the red error.
                                for (int unmetIndex = 0; unmetIndex < compliance.UnmetRequirements.Count; unmetIndex++)
                                {
                                    GUILayout.Label("- " + compliance.UnmetRequirements[unmetIndex]);
                                }
                            }
                            else
                            {
                                GUILayout.Label("Meets all requirements.");
                            }

                            // EndVertical pairs with this card's BeginVertical before the color is
                            // restored for the next card.
                            GUILayout.EndVertical();
                            GUI.contentColor = originalColor;
                        }
                    }
                }
            } 

            // The archive count sums the three closed lists, so a contract appearing in more than
            // one list is counted more than once.
            int pastContractCount = _governmentContractBoard.EvaluatedContracts.Count + _governmentContractBoard.ExpiredContracts.Count + _governmentContractBoard.ClosedDeliveryContracts.Count;
            // The archive summary is drawn whether or not a contract is currently active.
            DrawSection("Past Orders");
            DrawMetric("Archived Government Orders", pastContractCount, "0");
            GUILayout.Label("Use the 'Past Orders' button in Government Contracts tab (left bottom) to review closed government activity.");
        }
         /// <summary>
         /// Draws one evaluated contract in a box: outcome, evaluation date, optionally the
         /// submitted aircraft, the probability figures and one line per parameter bonus. A
         /// contract without an evaluation result draws nothing, not even the box, so callers can
         /// pass any contract.
         /// </summary>
         private void DrawGovernmentEvaluationDetails(GovernmentContract contract, bool showSubmission = false)
        {
            GovernmentContractEvaluationResult evaluation = contract.EvaluationResult;
            if (evaluation == null)
            {
                return;
            }

            GUILayout.BeginVertical(GUI.skin.box);
            // SUCCESS or FAILED is read from IsSuccess alone. The probability and roll below are
            // displayed but not compared here.
            GUILayout.Label(contract.ContractId + " | " + (evaluation.IsSuccess ? "SUCCESS" : "FAILED"));
            GUILayout.Label("Evaluated: " + FormatSimulationDate(evaluation.EvaluatedOn));
            if (showSubmission && contract.AcceptedSubmission != null)
            {
                GUILayout.Label("Aircraft: " + contract.AcceptedSubmission.DisplayName);
                TryDrawAircraftPictureByDesignId(contract.AcceptedSubmission.DesignId, 140f, 84f);
            }
            // Probabilities are stored as fractions and shown as percentages, e.g. 0.625 shows as
            // 62.50.
            DrawMetric("Final Probability", evaluation.FinalProbability * 100.0, "0.00");
            DrawMetric("Random Roll", evaluation.RandomRoll * 100.0, "0.00");
            DrawMetric("Bonus Probability", evaluation.BonusProbability * 100.0, "0.00");

            // An empty bonus list leaves just the three probability rows in the box.
            for (int bonusIndex = 0; bonusIndex < evaluation.ParameterBonuses.Count; bonusIndex++)
            {
                GovernmentContractParameterBonus parameterBonus = evaluation.ParameterBonuses[bonusIndex];
                // OperationalCosts is labelled per flight hour from lifecycle model version 2 on;
                // earlier versions compare a total cost per aircraft.
                // The board compares speed in m/s; it is shown in km/h, as the requirements panel does.
                bool speed = parameterBonus.Parameter == GovernmentContractParameter.MaximumSpeed;
                string parameterName = parameterBonus.Parameter == GovernmentContractParameter.WholeLifeCost
                    ? contract.Requirements.LifecycleModelVersion >= 2
                        ? "Operational Costs ($/flight hour)"
                        : "Legacy Total Cost ($/aircraft)"
                    : speed ? "Maximum Speed (km/h)" : parameterBonus.Parameter.ToString();
                // Speed values are multiplied by 3.6 and shown to one decimal, e.g. a required 100
                // m/s shows as 360.0. Other parameters keep their raw values with up to three
                // decimals.
                double scale = speed ? 3.6 : 1.0;
                string format = speed ? "0.0" : "0.###";
                // The bonus fraction is shown as a percentage, e.g. a BonusValue of 0.015 reads as
                // +1.50%.
                GUILayout.Label(parameterName + ": required " + FormatUiNumber(parameterBonus.RequiredValue * scale, format) +
                    ", actual " + FormatUiNumber(parameterBonus.ActualValue * scale, format) +
                    ", bonus +" + FormatUiNumber(parameterBonus.BonusValue * 100.0, "0.00") + "%");
            }
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Delivers up to requestedUnits warehouse units to one active delivery contract and books
        /// the resulting revenue. The guards run in order: systems initialized, positive quantity,
        /// contract still active. Each failure only sets the delivery message, and an inactive
        /// contract also drops its typed quantity.
        /// </summary>
        private void ProcessGovernmentDelivery(string deliveryId, int requestedUnits)
        {
            if (_governmentContractBoard == null || _governmentInventoryGateway == null || _productionFactory == null)
            {
                _governmentDeliveryActionMessage = "Government delivery system is not initialized.";
                return;
            }

            if (requestedUnits <= 0)
            {
                _governmentDeliveryActionMessage = "Delivery quantity must be greater than zero.";
                return;
            }

            GovernmentDeliveryContract delivery;
            // A missing or null contract drops the stored quantity input so the UI stops offering
            // a delivery that no longer exists.
            if (!_governmentContractBoard.TryGetActiveDeliveryContract(deliveryId, out delivery) || delivery == null)
            {
                _governmentDeliveryActionMessage = "Delivery contract '" + deliveryId + "' is no longer active.";
                _governmentDeliveryQuantityInputById.Remove(deliveryId);
                return;
            }

            // The board decides what actually leaves the warehouse through the gateway. Everything
            // below uses the units it reports as delivered this month, never requestedUnits.
            GovernmentDeliveryProgressReport progress = _governmentContractBoard.DeliverFromInventory(
                _currentDate,
                deliveryId,
                _governmentInventoryGateway,
                requestedUnits);
            // Delivery revenue stays zero when nothing was delivered, though a completion bonus
            // can still be booked below.
            double deliveryRevenue = 0.0;
            if (progress.DeliveredUnitsThisMonth > 0)
            {
                // Revenue is units delivered this month times the contract unit price, e.g. 3
                // units at 50,000 gives 150,000.
                deliveryRevenue = progress.DeliveredUnitsThisMonth * delivery.UnitPrice;
            }

            // Negative bonus values are clamped to zero so they can never reduce booked revenue.
            double completionBonusRevenue = progress.CompletionBonusGranted > 0.0 ? progress.CompletionBonusGranted : 0.0;
            // For example, 3 units at 50,000 plus a 20,000 completion bonus gives a total of
            // 170,000.
            double totalRevenue = deliveryRevenue + completionBonusRevenue;

            if (progress.DeliveredUnitsThisMonth > 0)
            {
                // Fleet and sales records are updated only when units moved. A bonus-only result
                // reaches accounting but not these records.
                RegisterGovernmentFleetDelivery(
                    delivery,
                    progress.DeliveredUnitsThisMonth,
                    progress.TotalDeliveredUnits);
                // The sold-units record receives delivery plus bonus revenue combined, while
                // accounting books them as two separate entries.
                RegisterSoldAircraftUnits(
                    delivery.AircraftDesignId,
                    progress.DeliveredUnitsThisMonth,
                    totalRevenue,
                    delivery.GovernmentContractId);
            }

            // Accounting entries need both an accounting system and a positive total; otherwise
            // the board's message is shown unchanged.
            if (_accountingSystem != null && totalRevenue > 0.0)
            {
                IReadOnlyDictionary<string, FactoryAircraftTypeCatalogItem> catalog = BuildProductionCatalog(
                    activeDevelopedOnly: false,
                    includeDrafts: true);
                // Inventory is valued after DeliverFromInventory has removed the delivered units,
                // so income entries see the reduced stock.
                IReadOnlyDictionary<string, InventoryValueEntry> inventoryAfterDelivery = CalculateInventoryWithSupport(
                    _productionFactory.WarehouseUnitsByDesign,
                    catalog);

                if (deliveryRevenue > 0.0)
                {
                    // The reference combines the delivery id with delivery.DeliveredUnits, read
                    // after the delivery call.
                    _accountingSystem.RegisterContractIncome(
                        _elapsedMonths,
                        _currentDate,
                        deliveryRevenue,
                        inventoryAfterDelivery,
                        "Government delivery income: " + delivery.DeliveryId,
                        string.Format("state-delivery:{0}:{1}", delivery.DeliveryId, delivery.DeliveredUnits));
                }

                if (completionBonusRevenue > 0.0)
                {
                    // The bonus reference uses only the delivery id, with its own state-bonus
                    // prefix.
                    _accountingSystem.RegisterContractIncome(
                        _elapsedMonths,
                        _currentDate,
                        completionBonusRevenue,
                        inventoryAfterDelivery,
                        "Government completion bonus: " + delivery.DeliveryId,
                        "state-bonus:" + delivery.DeliveryId);
                }

                _governmentDeliveryActionMessage = progress.Message + " Revenue booked: " + FormatCurrency(totalRevenue) + ".";
            }
            else
            {
                _governmentDeliveryActionMessage = progress.Message;
            }

            GovernmentDeliveryContract stillActive;
            // Re-checking after delivery clears the quantity input once the contract has completed
            // and left the active list.
            if (!_governmentContractBoard.TryGetActiveDeliveryContract(deliveryId, out stillActive))
            {
                _governmentDeliveryQuantityInputById.Remove(deliveryId);
            }
        }

        /// <summary>
        /// Parses typed text into a strictly positive int. Null, empty or whitespace text,
        /// non-integer text, zero and negatives all return false. For example, " 12 " gives 12,
        /// while "1.5" and "-3" give false.
        /// </summary>
        private static bool TryParsePositiveInt(string rawValue, out int value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(rawValue))
            {
                return false;
            }

            int parsed;
            // Invariant culture and trimming make the parse independent of the player's locale;
            // values over int range fail rather than wrap.
            if (!int.TryParse(rawValue.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out parsed))
            {
                return false;
            }

            // Zero and negatives are rejected; the out value stays 0 on every failure path.
            if (parsed <= 0)
            {
                return false;
            }

            value = parsed;
            return true;
        }

        /// <summary>
        /// Builds a submission candidate for each saved design that is not decommissioned and lets
        /// the board assess the whole list. If building a candidate throws, that design is left out
        /// and its error becomes the action message; when several fail, only the last message
        /// remains. Without a board it returns an empty array and leaves the cache as it was.
        /// </summary>
        private IReadOnlyList<GovernmentContractSubmissionAssessment> BuildGovernmentSubmissionAssessments()
        {
            if (_governmentContractBoard == null)
            {
                return Array.Empty<GovernmentContractSubmissionAssessment>();
            }

            // The snapshot is compared element by element with SequenceEqual against the one
            // stored alongside the cache.
            var inputs = GovernmentAssessmentInputs();
            // The cached assessments are reused while the input snapshot is unchanged, so this
            // IMGUI method avoids rebuilding every frame.
            if (_governmentAssessments != null && _governmentAssessmentInputs.SequenceEqual(inputs))
            {
                return _governmentAssessments;
            }

            // The calculation scope is disposed when the method returns, after the board has
            // assessed the list and the new snapshot has been taken.
            using var scope = BeginRuntimeCalculationScope();
            List<GovernmentContractSubmissionCandidate> submissionCandidates = new List<GovernmentContractSubmissionCandidate>(_savedAircraftDesigns.Count);
            for (int i = 0; i < _savedAircraftDesigns.Count; i++)
            {
                SavedAircraftDesign savedDesign = _savedAircraftDesigns[i];
                // Decommissioned designs are skipped entirely and never appear as candidates.
                if (savedDesign.IsDecommissioned)
                {
                    continue;
                }
                GovernmentContractSubmissionCandidate candidate;
                // Designs not ready for production are assessed as prototypes, which the lifecycle
                // comparison treats differently.
                AircraftLifecycleStage stage = IsAircraftDesignReadyForProduction(savedDesign)
                    ? AircraftLifecycleStage.Completed
                    : AircraftLifecycleStage.InDevelopment;

                try
                {
                    candidate = BuildGovernmentSubmissionCandidate(savedDesign, stage);
                }
                catch (Exception ex)
                {
                    _governmentContractActionMessage = "Failed to evaluate '" + savedDesign.Name + "' for government submission: " + ex.Message;
                    continue;
                }

                submissionCandidates.Add(candidate);
            }

            _governmentAssessments = _governmentContractBoard.GetSubmissionAssessments(submissionCandidates);
            // The input snapshot is taken again after building rather than reusing the earlier
            // one.
            _governmentAssessmentInputs = GovernmentAssessmentInputs();
            // The build counter rises only on rebuilds, never on cache hits.
            _governmentAssessmentBuildCount++;
            return _governmentAssessments;
        }

        /// <summary>
        /// Returns false without a research board, for a blank id, or when no saved design has this
        /// design id under an ordinal match.
        /// </summary>
        private bool IsGovernmentBidTypeApproved(string designId)
        {
            if (_researchBoard == null || string.IsNullOrWhiteSpace(designId))
            {
                return false;
            }

            SavedAircraftDesign savedDesign = _savedAircraftDesigns.FirstOrDefault(design =>
                string.Equals(design.CatalogItem.DesignId, designId, StringComparison.Ordinal));
            // Approval is looked up through the design's type research id, not the design id, and
            // decommissioned designs are never approved.
            return savedDesign != null &&
                   !savedDesign.IsDecommissioned &&
                   _researchBoard.IsApprovedForDevelopment(ResearchSubjectType.AircraftType, savedDesign.TypeResearchId);
        }

        /// <summary>
        /// Only sets state: the action message, the dialog flag and the dialog position. Nothing is
        /// drawn here.
        /// </summary>
        private void ShowFirstDesignApprovalDialog()
        {
            _governmentContractActionMessage = "Approve design first";
            _showFirstDesignApprovalDialog = true;
            // The dialog is moved back to the top-left corner each time it is shown.
            _firstDesignApprovalDialogRect.x = 0f;
            _firstDesignApprovalDialogRect.y = 0f;
        }

        /// <summary>
        /// Turns a saved design into a board candidate from current state: the development price
        /// breakdown, the current year, the headquarters quality level, the combined maintenance
        /// offer and this month's fuel price. The fuel query passes true for non-jet engines, the
        /// same flag the Demand tab uses for avgas, so non-jet designs are priced on avgas and jets
        /// on jet fuel. A null design throws.
        /// </summary>
        private GovernmentContractSubmissionCandidate BuildGovernmentSubmissionCandidate(SavedAircraftDesign savedDesign, AircraftLifecycleStage lifecycleStage)
        {
            if (savedDesign == null)
            {
                throw new ArgumentNullException(nameof(savedDesign));
            }

            GovernmentContractDevelopmentPriceBreakdown developmentPriceBreakdown = BuildGovernmentDevelopmentPriceBreakdown(savedDesign);
            return GovernmentContractSubmissionCandidateFactory.FromAircraft(
                savedDesign.CatalogItem.DesignId,
                savedDesign.CatalogItem.DisplayName,
                lifecycleStage,
                savedDesign.CatalogItem.Aircraft,
                developmentPriceBreakdown,
                _currentDate.Year,
                _headquarters.CompanyQualityLevel,
                BuildCombinedMaintenanceOffer(savedDesign),
                _aviationFuelMarket.Get(_currentDate, !IsJetFamily(savedDesign.CatalogItem.Aircraft.Engine.Definition.EngineType)).DollarsPerKilogram);
        }

        /// <summary>
        /// A null design yields a zero total rather than throwing. Each of the three parts is a
        /// research cost already clamped at zero by ResolveGovernmentResearchPrice.
        /// </summary>
        private GovernmentContractDevelopmentPriceBreakdown BuildGovernmentDevelopmentPriceBreakdown(SavedAircraftDesign savedDesign)
        {
            if (savedDesign == null)
            {
                return GovernmentContractDevelopmentPriceBreakdown.FromTotal(0.0);
            }

            double enginePrice = ResolveGovernmentResearchPrice(ResearchSubjectType.Engine, savedDesign.EngineResearchId);
            double familyPrice = ResolveGovernmentResearchPrice(ResearchSubjectType.AircraftFamily, savedDesign.FamilyResearchId);
            double typePrice = ResolveGovernmentResearchPrice(ResearchSubjectType.AircraftType, savedDesign.TypeResearchId);
            GovernmentContractDevelopmentPriceBreakdown breakdown = new GovernmentContractDevelopmentPriceBreakdown(enginePrice, familyPrice, typePrice);
            // When no research cost is known, the design's own development cost is used as a
            // single total, clamped to zero or above.
            if (breakdown.TotalPrice <= 0.0)
            {
                breakdown = GovernmentContractDevelopmentPriceBreakdown.FromTotal(Math.Max(savedDesign.CatalogItem.Aircraft.Development.DevelopmentCost, 0.0));
            }

            return breakdown;
        }

        /// <summary>
        /// A missing research board, a blank id and an unknown research subject all give 0.0, which
        /// the breakdown treats as no known cost.
        /// </summary>
        private double ResolveGovernmentResearchPrice(ResearchSubjectType subjectType, string subjectId)
        {
            if (_researchBoard == null || string.IsNullOrWhiteSpace(subjectId))
            {
                return 0.0;
            }

            double cost;
            if (!_researchBoard.TryGetResearchCost(subjectType, subjectId, out cost))
            {
                return 0.0;
            }

            // Negative research costs are clamped to zero so they cannot lower a breakdown total.
            return Math.Max(0.0, cost);
        }

        /// <summary>
        /// Gives one design's share of research cost: the full type cost plus the family and engine
        /// costs, each split by AllocateSharedResearchCost over the number of saved designs sharing
        /// that id. The counts include savedDesign itself when it is in the list. savedDesign must
        /// not be null, since its ids are read directly.
        /// </summary>
        private double ResolveAllocatedAircraftResearchCost(SavedAircraftDesign savedDesign)
        {
            double typePrice = ResolveGovernmentResearchPrice(ResearchSubjectType.AircraftType, savedDesign.TypeResearchId);
            // Family and engine research costs are shared across every saved design with the same
            // id, including decommissioned ones; the type cost is charged in full.
            int familyTypeCount = _savedAircraftDesigns
                .Count(design => string.Equals(design.FamilyResearchId, savedDesign.FamilyResearchId, StringComparison.Ordinal));
            int engineTypeCount = _savedAircraftDesigns
                .Count(design => string.Equals(design.EngineResearchId, savedDesign.EngineResearchId, StringComparison.Ordinal));
            double familyShare = MachineEconomicsCalculator.AllocateSharedResearchCost(
                ResolveGovernmentResearchPrice(ResearchSubjectType.AircraftFamily, savedDesign.FamilyResearchId),
                familyTypeCount);
            double engineShare = MachineEconomicsCalculator.AllocateSharedResearchCost(
                ResolveGovernmentResearchPrice(ResearchSubjectType.Engine, savedDesign.EngineResearchId),
                engineTypeCount);
            return typePrice + familyShare + engineShare;
        }

        /// <summary>
        /// Draws the requirement list inside whatever layout group the caller has open. The offer
        /// card calls it before closing its own vertical group.
        /// </summary>
        private void DrawGovernmentRequirements(GovernmentContractRequirements requirements)
        {
            DrawSection("Requirements");
            AircraftCategoryProfile category = AircraftCategoryCatalog.GetProfile(requirements.RequiredAircraftType);
            GUILayout.Label("Requested Market: " + category.DisplayName);
            // The speed band is printed with its default string conversion.
            GUILayout.Label(string.Format("Maximum Speed Band: {0}", requirements.SpeedAltitudeBand));
            // Speed is stored in m/s and shown in km/h, e.g. 50 m/s shows as 180.0.
            DrawMetric("Minimum Max Speed (km/h)", requirements.MinimumMaximumSpeedMetersPerSecond * 3.6, "0.0");
            DrawMetric("Minimum Range (km)", requirements.MinimumRangeKilometers, "0.0");
            DrawMetric("Minimum Payload (kg)", requirements.MinimumPayloadKilograms, "0.0");
            DrawMetric("Minimum Reliability", requirements.MinimumReliability, "0.000");
            DrawMetric("Minimum Maneuverability", requirements.MinimumManeuverability, "0.0");
            DrawMetric("Minimum Crew", requirements.MinimumCrewSize, "0");
            DrawMetric("Maximum Runway Length (m)", requirements.MaximumRequiredRunwayLengthMeters, "0.0");
            // Price and lifecycle requirement lines come from ContractLifecycleText, one label per
            // string, after the numeric minimums.
            foreach (string priceRequirement in ContractLifecycleText.Requirements(requirements))
            {
                GUILayout.Label(priceRequirement);
            }
        }

        /// <summary>
        /// Left-panel summary of the Demand tab: the two years, the demand multiplier for each, and
        /// the current avgas and jet fuel prices. Per-category detail is drawn by DrawDemandReport.
        /// </summary>
        private void DrawDemandTab()
        {
            DrawModernPageHeader("Market Demand", "Compare current requirements with the three-year forecast for every aircraft category.");
            int currentYear = _currentDate.Year;
            // The forecast year is capped at ModernCampaignStartYear, so near that cap it can be
            // less than three years ahead despite the label.
            int futureYear = Math.Min(ModernCampaignStartYear, currentYear + 3);
            DrawWrappedFactoryStatus("Compare category qualification and generated contract demand: performance, expected life, maintenance, support and operational costs per flight hour.");
            DrawWrappedFactoryStatus("Most buyers prioritize operational costs; others prioritize purchase price. Government performance requirements use the upper third of the displayed ranges. Actual issued contracts remain authoritative.");
            DrawMetric("Current Year", currentYear, "0");
            DrawMetric("Forecast Year (+3)", futureYear, "0");
            // Both multipliers come from the same balance function and differ only in the year
            // passed in, the current year or the capped forecast year.
            DrawMetric("Demand Multiplier (Current)", GalviVo.Core.Balance.TypeRequirementBalance.ResolveMinimumRequirementMultiplier(currentYear), "0.000");
            DrawMetric("Demand Multiplier (+3)", GalviVo.Core.Balance.TypeRequirementBalance.ResolveMinimumRequirementMultiplier(futureYear), "0.000");
            // Get with true returns the avgas price and with false the jet fuel price, the same
            // flag mapping used when pricing a candidate's fuel.
            DrawWrappedFactoryStatus("Current monthly fuel: Avgas " + FormatOperationCurrency(_aviationFuelMarket.Get(_currentDate, true).DollarsPerKilogram) + "/kg · Jet fuel " + FormatOperationCurrency(_aviationFuelMarket.Get(_currentDate, false).DollarsPerKilogram) + "/kg. These are current prices, not the three-year fuel forecast.");
            DrawWrappedFactoryStatus("Operational costs = purchase-price depreciation + fuel + airframe/engine parts + replacement engines. Reference budgets below are category estimates, not quotations for a specific design.");
            GUILayout.Space(6f);
            GUILayout.Label("Detailed type list is shown on the right panel."); 
        }

        /// <summary>
        /// The detailed type list of the Demand tab: every category with its open civil contracts.
        /// Clicking a category selects it and shows its current and +3-year requirement ranges and
        /// its open contracts; pinning it adds a tab to the floating demand notebook.
        /// </summary>
        private void DrawDemandReport()
        {
            int currentYear = _currentDate.Year;
            // This uses the same cap as the Demand tab, so both panels show the same forecast
            // year.
            int futureYear = Math.Min(ModernCampaignStartYear, currentYear + 3);
            // Without a contract board the list is empty, so every category shows zero open
            // contracts instead of failing.
            var openContracts = _contractBoard?.OpenContracts ?? Array.Empty<GalviVo.Core.Contracts.Contract>();
            DrawModernPageHeader(
                "Category Demand",
                "Select a category for its requirements and open contracts; pin it to follow it in the demand notebook.",
                FormatUiInteger(_pinnedDemandCategories.Count) + " pinned",
                ModernUiTone.Neutral);
            foreach (AircraftCategoryProfile profile in AircraftCategoryCatalog.GetAllProfiles())
            {
                AircraftCategory category = profile.Category;
                // Filtered again for each category on every pass. A contract counts only for the
                // category its requirements name.
                var demand = openContracts.Where(contract => contract.Requirements.RequiredCategory == category).ToArray();
                bool selected = _selectedDemandNotebookCategory == category;
                bool pinned = _pinnedDemandCategories.Contains(category);
                BeginModernCard(selected);
                GUILayout.BeginHorizontal();
                if (GUILayout.Button(profile.DisplayName, ModernStyle("WT Card Header")))
                {
                    // Clicking the selected category's header clears the selection and clicking
                    // another replaces it, so at most one card is expanded.
                    _selectedDemandNotebookCategory = selected ? null : category;
                }

                GUILayout.FlexibleSpace();
                // A category is shown as available only when the balance calendar allows it this
                // year and the player's current state has it unlocked.
                bool available = GalviVo.Core.Balance.ContractBalance.IsCategoryAvailableForYear(category, currentYear)
                    && IsAircraftCategoryUnlockedForCurrentState(category);
                DrawModernBadge(available ? "Available" : "Not yet available", available ? ModernUiTone.Success : ModernUiTone.Warning);
                DrawModernBadge(FormatUiInteger(demand.Length) + " open contracts", demand.Length > 0 ? ModernUiTone.Accent : ModernUiTone.Neutral);
                // Unpinning only removes the category; the notebook's open state and the selection
                // are left as they are.
                if (DrawModernSecondaryButton(pinned ? "Unpin" : "Pin", GUILayout.Width(80f)))
                {
                    if (pinned)
                    {
                        _pinnedDemandCategories.Remove(category);
                    }
                    else
                    {
                        // Pinning opens the notebook on this category's tab.
                        _pinnedDemandCategories.Add(category);
                        _selectedDemandNotebookCategory = category;
                        _demandNotebookState.IsOpen = true;
                        ApplyDemandNotebookStates();
                    }
                }

                GUILayout.EndHorizontal();
                if (selected)
                {
                    DrawModernInfoRow("Availability", DemandLifecycleText.Availability(category, currentYear, futureYear));
                    // Each row shows the current-year range beside the forecast-year range, each
                    // under its year label.
                    foreach (var row in BuildDemandRequirementRows(category))
                    {
                        DrawReferenceComparisonRow(row.Label, FormatUiInteger(currentYear), row.Current, FormatUiInteger(futureYear), row.Forecast);
                    }

                    foreach (string line in DemandLifecycleText.ForCategory(category))
                    {
                        GUILayout.Label(line);
                    }

                    DrawSection("Open Civil Demand");
                    DrawMetric("Open Contracts", demand.Length, "0");
                    // This is the total number of units requested across the category's open
                    // contracts.
                    DrawMetric("Aircraft Requested", demand.Sum(contract => contract.QuantityUnits), "0");
                    foreach (var contract in demand)
                    {
                        // Each open contract row shows its id, company, unit count, months left
                        // and total contract price.
                        DrawModernInfoRow(
                            contract.Id + " | " + contract.CompanyName,
                            FormatUiInteger(contract.QuantityUnits) + " units | " + FormatUiInteger(contract.RemainingMonths) + " months left | " + FormatCurrency(GetContractTotalPrice(contract)));
                    }
                }

                EndModernCard();
            }
        }

        /// <summary>
        /// A category's requirement ranges for the current year and the +3-year forecast (capped
        /// like the Demand tab's), shared by the demand report and the demand notebook.
        /// </summary>
        private List<(string Label, string Current, string Forecast)> BuildDemandRequirementRows(AircraftCategory category)
        {
            // Profiles are resolved per year, so a range can differ between the current and
            // forecast columns.
            AircraftCategoryProfile current = AircraftCategoryCatalog.GetProfileForYear(category, _currentDate.Year);
            AircraftCategoryProfile forecast = AircraftCategoryCatalog.GetProfileForYear(category, Math.Min(ModernCampaignStartYear, _currentDate.Year + 3));
            (string, string, string) Row(string label, Func<AircraftCategoryProfile, double> minimum, Func<AircraftCategoryProfile, double> maximum, string format) =>
                (label, FormatComparisonRange(minimum(current), maximum(current), format), FormatComparisonRange(minimum(forecast), maximum(forecast), format));
            // The local Row function reads the captured current and forecast profiles and formats
            // each minimum and maximum pair. Crew uses whole numbers and every other row one
            // decimal.
            return new List<(string Label, string Current, string Forecast)>
            {
                Row("Crew Members", profile => profile.MinCrew, profile => profile.MaxCrew, "0"),
                Row("Maximum Weight (kg)", profile => profile.MinMaximumWeightKilograms, profile => profile.MaxMaximumWeightKilograms, "0.0"),
                Row("Max Speed (km/h)", profile => profile.MinRequiredSpeedKilometersPerHour, profile => profile.MaxRequiredSpeedKilometersPerHour, "0.0"),
                Row("Certified Range (km)", profile => profile.MinRequiredRangeKilometers, profile => profile.MaxRequiredRangeKilometers, "0.0"),
                Row("Useful Weight (kg)", profile => profile.MinRequiredPayloadKilograms, profile => profile.MaxRequiredPayloadKilograms, "0.0"),
                Row("Maneuverability", profile => profile.MinRequiredManeuverability, profile => profile.MaxRequiredManeuverability, "0.0")
            };
        }

        /// <summary>
        /// Typed delivery quantities are kept only for delivery contracts that are still active.
        /// </summary>
        private void PruneGovernmentDeliveryQuantityInputs(IReadOnlyList<GovernmentDeliveryContract> activeDeliveryContracts)
        {
            // Ids are compared ordinally, matching how design and research ids are compared
            // elsewhere in this class.
            var activeIds = new HashSet<string>(activeDeliveryContracts.Select(delivery => delivery.DeliveryId), StringComparer.Ordinal);
            // ToArray copies the stale keys before any removal, since removing entries while
            // enumerating the dictionary's Keys would invalidate the enumeration.
            foreach (string deliveryId in _governmentDeliveryQuantityInputById.Keys.Where(id => !activeIds.Contains(id)).ToArray())
            {
                _governmentDeliveryQuantityInputById.Remove(deliveryId);
            }
        }
    }
}
