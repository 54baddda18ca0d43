/*
 * Draws the engineering tab of the launch runner's IMGUI screen and its report pane, and carries
 * out the actions taken there. The tab lists board projects by status as cards, and the report
 * pane shows whichever project `_selectedResearchProjectId` names, falling back to the first one
 * of the open sub-tab. Approve and Cancel buttons send proposals to `_researchBoard`, and its out
 * messages land in `_researchActionMessage`, which the report pane prints. Approval can first take
 * a headquarters development facility slot and reprice the quote. It then freezes the subject's
 * technology and rebuilds dependent catalogs. For proposals, changing the focus sliders in the
 * report pane refreshes the quote and rebuilds the same catalogs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Headquarters;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner
    {
        /// <summary>
        /// Board research id of the project shown in the report pane. Empty, or an id no longer on
        /// the board, shows the first project of the open sub-tab.
        /// </summary>
        private string _selectedResearchProjectId = string.Empty;

        /// <summary>
        /// Sub-tab 0 lists engineering in progress and completed, sub-tab 1 the proposals waiting
        /// for approval. Projects whose design was deleted are left out.
        /// </summary>
        private void DrawResearchTab()
        {
            DrawModernPageHeader(
                "Engineering",
                "Approve proposals to start engineering; every Next Month advances the projects in progress.",
                FormatUiInteger(GetVisibleResearchProjectsByStatus(ResearchStatus.Proposed).Count) + " FOR APPROVAL",
                ModernUiTone.Neutral);
            // The index is clamped before the toolbar draws it, so a stored sub-tab beyond the
            // current `_researchSubTabs` array cannot reach `GUILayout.Toolbar` out of range.
            _researchSubTab = Mathf.Clamp(_researchSubTab, 0, _researchSubTabs.Length - 1);
            _researchSubTab = GUILayout.Toolbar(_researchSubTab, _researchSubTabs, GUILayout.Height(30f));
            // The label falls back to the type version's name only when the engine version is
            // null, and the condition guarantees that the type version is then set; with both set,
            // the engine version's name is shown.
            if (_engineVersionDevelopment != null || _typeVersionDevelopment != null)
            {
                BeginModernCard();
                GUILayout.Label(
                    "Developing a version of " + (_engineVersionDevelopment?.SourceDisplayName ?? _typeVersionDevelopment.SourceDisplayName),
                    ModernStyle("WT Card Header"));
                GUILayout.Label("Saving it in its designer puts the version on the board for approval.", ModernStyle("WT Muted Label"));
                if (DrawModernDangerButton("Cancel Version Development", GUILayout.Height(28f)))
                {
                    // Cancelling clears both pending developments together, so after the click
                    // neither one is set and the card disappears on the next frame.
                    _engineVersionDevelopment = null;
                    _typeVersionDevelopment = null;
                    _researchActionMessage = string.Empty;
                }

                EndModernCard();
            }

            // Sub-tab 1 returns early and shows only proposals, and any other index shows the
            // in-progress list followed by the completed list.
            if (_researchSubTab == 1)
            {
                DrawResearchProjectList("For Approval", "Approving books the full cost in the next month and starts the work.", ResearchStatus.Proposed);
                return;
            }

            DrawResearchProjectList("In Progress", "Each month adds one month of progress.", ResearchStatus.Ongoing);
            DrawResearchProjectList("Completed", "Completed types are ready for production.", ResearchStatus.Completed);
        }

        /// <summary>
        /// Draws a section header, then one card per visible project with the given status: name,
        /// status badge, cost and progress, plus action buttons for proposals only.
        /// </summary>
        private void DrawResearchProjectList(string title, string subtitle, ResearchStatus status)
        {
            DrawModernSectionHeader(title, subtitle);
            IReadOnlyList<ResearchProject> projects = GetVisibleResearchProjectsByStatus(status);
            if (projects.Count == 0)
            {
                GUILayout.Label("None.", ModernStyle("WT Muted Label"));
            }

            foreach (ResearchProject project in projects)
            {
                // A card is highlighted only when its id matches the stored id exactly; the report
                // pane's fallback to a first project does not set the field, so that project stays
                // unhighlighted.
                bool selected = project.ResearchId == _selectedResearchProjectId;
                string statusText = FormatResearchProjectStatus(project);
                BeginModernCard(selected);
                GUILayout.BeginHorizontal();
                GUILayout.Label(
                    GetResearchSubjectLabel(project.SubjectType) + "  •  " + ResolveResearchProjectDisplayName(project),
                    ModernStyle("WT Card Header"));
                GUILayout.FlexibleSpace();
                // The badge tone is resolved from the formatted status text rather than the enum,
                // so rewording `FormatResearchProjectStatus` can change the tone.
                DrawModernBadge(statusText, ResolveModernStatusTone(statusText));
                GUILayout.EndHorizontal();
                GUILayout.Label(
                    "Cost " + FormatCurrency(project.ResearchCost)
                    + "  •  " + FormatUiInteger(project.ResearchTimeMonths) + " months"
                    + "  •  progress " + FormatUiInteger(project.ProgressMonths) + "/" + FormatUiInteger(project.ResearchTimeMonths),
                    ModernStyle("WT Muted Label"));
                GUILayout.BeginHorizontal();
                // Details only records the selection that the report pane reads; it changes
                // nothing on the board.
                if (DrawModernSecondaryButton(selected ? "Selected" : "Details", GUILayout.Width(100f), GUILayout.Height(28f)))
                {
                    _selectedResearchProjectId = project.ResearchId;
                }

                // Only proposals get action buttons, so in-progress and completed cards show
                // Details alone.
                if (project.Status == ResearchStatus.Proposed)
                {
                    if (DrawModernPrimaryButton("Approve", GUILayout.Height(28f)))
                    {
                        // A null facility is the plain approval: the existing quote is approved
                        // unchanged and no slot is taken.
                        ApproveResearchProject(project, null);
                    }

                    // A built facility that handles the subject offers a second approval that
                    // takes one of its slots for the facility's cost and time discount.
                    if (TryGetDevelopmentFacilityForSubject(project.SubjectType, out DevelopmentFacility facility)
                        && _headquarters.GetDevelopmentFacilityEffects(facility).Level > 0)
                    {
                        // The current enabled state is saved and combined, so a disabled
                        // surrounding GUI stays disabled. It is restored after the button, so the
                        // Cancel button drawn next is not greyed out when no slot is free.
                        bool wasEnabled = GUI.enabled;
                        GUI.enabled = wasEnabled && _headquarters.CanAssignDevelopmentFacility(facility);
                        if (DrawModernPrimaryButton("Approve in " + FormatDevelopmentFacility(facility), GUILayout.Height(28f)))
                        {
                            ApproveResearchProject(project, facility);
                        }

                        GUI.enabled = wasEnabled;
                    }

                    if (DrawModernDangerButton("Cancel", GUILayout.Width(90f), GUILayout.Height(28f)))
                    {
                        // The board writes its result text into `_researchActionMessage`, which
                        // the report pane shows on the next draw.
                        _researchBoard.TryCancelProposal(project.SubjectType, project.SubjectId, out _, out _researchActionMessage);
                    }
                }

                GUILayout.EndHorizontal();
                EndModernCard();
            }
        }

        /// <summary>
        /// Shows the board's status and funding, then the selected project. Proposals can still
        /// change their engineering focus points, which reprices them and the designs built on
        /// them.
        /// </summary>
        private void DrawResearchReport()
        {
            DrawSection("Engineering Board");
            // This shows the outcome of the last approve, cancel or facility-assignment attempt
            // until a later action overwrites it.
            if (!string.IsNullOrWhiteSpace(_researchActionMessage))
            {
                GUILayout.Label(_researchActionMessage);
            }

            DrawParameterValueRow(
                "Corporate Research Funding",
                HumanizeUiToken(_headquarters.ResearchFundingLevel.ToString())
                + " | +" + FormatUiInteger(HeadquartersBalance.GetResearchPointsPerMonth(_headquarters.ResearchFundingLevel)) + " RP/month");
            DrawParameterValueRow(
                "Engineering Booked Next Month",
                FormatCurrency(_researchBoard?.GetBookedResearchExpenseForMonth(_elapsedMonths + 1) ?? 0d));
            // The stored id is searched among all board projects. Otherwise the first visible
            // proposal (sub-tab 1) or ongoing project (sub-tab 0) is used, so on sub-tab 0 with
            // nothing in progress the pane asks for a selection even when completed projects
            // exist.
            ResearchProject project = _researchBoard?.GetAllProjects().FirstOrDefault(item => item.ResearchId == _selectedResearchProjectId)
                ?? GetVisibleResearchProjectsByStatus(_researchSubTab == 1 ? ResearchStatus.Proposed : ResearchStatus.Ongoing).FirstOrDefault();
            if (project == null)
            {
                GUILayout.Label("Select a project to read its details.");
                return;
            }

            string name = ResolveResearchProjectDisplayName(project);
            DrawModernSectionHeader(name, GetResearchSubjectLabel(project.SubjectType) + " engineering");
            DrawParameterValueRow(GetResearchNameFieldLabel(project.SubjectType), name);
            DrawParameterValueRow("Status", FormatResearchProjectStatus(project));
            DrawParameterValueRow("Engineering Cost", FormatCurrency(project.ResearchCost));
            // The normalized complexity is scaled to a percentage, for example 0.37 becomes "37%".
            DrawParameterValueRow("Complexity", FormatUiNumber(project.ComplexityNormalized * 100d, "0") + "%");
            DrawParameterValueRow(
                "Progress (months)",
                FormatUiInteger(project.ProgressMonths) + "/" + FormatUiInteger(project.ResearchTimeMonths));
            // The wind tunnel list is checked first, so an id present in both lists shows as Wind
            // Tunnel.
            DrawParameterValueRow(
                "Development Facility",
                _headquarters.WindTunnelResearchIds.Contains(project.ResearchId) ? FormatDevelopmentFacility(DevelopmentFacility.WindTunnel)
                : _headquarters.EngineTestCellResearchIds.Contains(project.ResearchId) ? FormatDevelopmentFacility(DevelopmentFacility.EngineTestCell)
                : "None");
            if (TryResolveApprovedDateFromResearchBoard(project.SubjectType, project.SubjectId, out SimulationDate approvedOn))
            {
                DrawParameterValueRow("Approved", FormatSimulationDate(approvedOn));
            }

            if (project.CompletedMonthIndex.HasValue)
            {
                // The completion date counts months from the campaign start, for example index 14
                // is shown as the start date plus 14 months.
                DrawParameterValueRow("Completed", FormatSimulationDate(ResolveCampaignStartDate().AddMonths(project.CompletedMonthIndex.Value)));
            }

            // Projects whose status cannot be edited stop after the read-only rows and get no
            // focus sliders.
            if (!ResearchEditPolicy.CanEdit(project.Status))
            {
                return;
            }

            DrawResearchApprovalTimeRow(project);
            DrawModernSectionHeader("Engineering Focus", "Reliability and production points cost engineering money and time; fast development saves time.");
            TypeResearchModifierPoints points = GetOrCreateResearchModifierPoints(project);
            int reliability = DrawIntSlider("Reliability Points", points.ReliabilityPoints, 0, TypeResearchModifierPoints.MaxPointsPerCategory);
            int production = DrawIntSlider("Production Optimization Points", points.ProductionOptimizationPoints, 0, TypeResearchModifierPoints.MaxPointsPerCategory);
            int fast = DrawIntSlider("Fast Development Points", points.FastDevelopmentPoints, 0, TypeResearchModifierPoints.MaxPointsPerCategory);
            TypeResearchModifierEffects effects = TypeResearchModifierCalculator.Calculate(points);
            GUILayout.Label(
                "Reliability +" + FormatUiNumber(effects.ReliabilityDelta, "0.00")
                + " | production cost x" + FormatUiNumber(effects.ProductionCostMultiplier, "0.00")
                + " | production MD x" + FormatUiNumber(effects.ProductionManDaysMultiplier, "0.00"));
            // When all three sliders still match the stored points, it returns early, so the quote
            // refresh and catalog rebuild run only on an actual change.
            if (reliability == points.ReliabilityPoints && production == points.ProductionOptimizationPoints && fast == points.FastDevelopmentPoints)
            {
                return;
            }

            // The new values are written into the points object the project uses before the quote
            // is refreshed, and the repricing runs before the dependent catalogs are rebuilt.
            points.ReliabilityPoints = reliability;
            points.ProductionOptimizationPoints = production;
            points.FastDevelopmentPoints = fast;
            TryRefreshResearchProposalQuote(project);
            RebuildResearchDependentCatalogs(project.SubjectType, project.SubjectId);
        }

        /// <summary>
        /// Books the proposal in the next month, when its work starts, then freezes the approved
        /// subject's technology at that date so later progress no longer changes it. With a
        /// facility the quote is first repriced with the facility's effects and a slot is taken.
        /// </summary>
        private void ApproveResearchProject(ResearchProject project, DevelopmentFacility? facility)
        {
            if (facility.HasValue)
            {
                // A failed facility quote returns before any slot is taken. A failed slot
                // assignment leaves its reason in `_researchActionMessage`.
                if (!TryBuildResearchQuote(project, GetResearchModifierPoints(project.SubjectType, project.SubjectId), facility, out string displayName, out ResearchQuote quote)
                    || !_headquarters.TryAssignDevelopmentFacility(facility.Value, project.ResearchId, out _researchActionMessage))
                {
                    return;
                }

                // The proposal is replaced with the facility-priced quote so that the approval
                // below books the discounted cost and time.
                _researchBoard.UpsertProposal(project.SubjectType, project.SubjectId, displayName, quote);
            }

            // Approval is booked for the next month, and on failure the project id is released
            // from the facility lists so a slot taken above is not held by an unapproved proposal.
            if (!_researchBoard.TryApproveProposal(project.SubjectType, project.SubjectId, _elapsedMonths + 1, out _, out _researchActionMessage))
            {
                _headquarters.ReleaseDevelopmentFacility(project.ResearchId);
                return;
            }

            // The freeze date is the next month, matching the month the approval was booked into.
            SimulationDate approvalDate = _currentDate.NextMonth();
            if (project.SubjectType == ResearchSubjectType.Engine)
            {
                _savedEngines.FirstOrDefault(item => item.ResearchId == project.SubjectId)?.SetFrozenDate(approvalDate);
            }
            else if (project.SubjectType == ResearchSubjectType.AircraftFamily)
            {
                FreezeFamilyTechnology(project.SubjectId, approvalDate);
            }
            else if (FindSavedAircraftDesignIndexByTypeResearchId(project.SubjectId) is int index and >= 0)
            {
                // The design is frozen only when its type technology was, since a saved type
                // snapshot must carry the design's frozen date.
                SavedAircraftDesign unfrozen = _savedAircraftDesigns[index];
                FreezeTypeTechnology(index, approvalDate);
                // An unchanged reference means `FreezeTypeTechnology` left the list entry as it
                // was, so the design's date is set only when the entry was replaced.
                if (!ReferenceEquals(unfrozen, _savedAircraftDesigns[index]))
                {
                    _savedAircraftDesigns[index].SetFrozenDate(approvalDate);
                }
            }

            // After freezing, approved years are backfilled and catalogs rebuilt, and the approved
            // project becomes the selection so the report pane shows it.
            BackfillApprovedYearsFromResearchBoard();
            RebuildResearchDependentCatalogs(project.SubjectType, project.SubjectId);
            _selectedResearchProjectId = project.ResearchId;
        }

        private string FormatResearchProjectStatus(ResearchProject project)
        {
            // An ongoing project also shows its remaining months, for example "In progress · 3
            // months left", and the default arm covers Completed and any other status.
            return project.Status switch
            {
                ResearchStatus.Proposed => "Pending approval",
                ResearchStatus.Ongoing => "In progress · " + FormatUiInteger(project.RemainingMonths) + " months left",
                _ => "Completed"
            };
        }

        private static string FormatDevelopmentFacility(DevelopmentFacility facility)
        {
            // Any value other than WindTunnel is formatted as Engine Test Cell.
            return facility == DevelopmentFacility.WindTunnel ? "Wind Tunnel" : "Engine Test Cell";
        }
    }
}
