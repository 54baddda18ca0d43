/*
 * Draws the launch runner's contract-related IMGUI pieces: a delivery diagnostic row per contract
 * with optional details, and two movable, resizable popup windows listing past commercial and
 * government orders. The diagnostic row keeps its expanded or collapsed state in a set keyed by
 * contract id and reports that state to its caller; the details method draws the longer form for
 * the same status. Each past-orders window follows the same sequence: check its open flag and
 * board, clamp its rect, run GUI.Window, then clamp again. The window contents draw a background,
 * summary counts, a scrolled list and a corner resize handle, and allow title-strip dragging only
 * while no resize is in progress. Small helpers convert window rects to and from PopupWindowState
 * for saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.GovernmentContracts;
using GalviVo.Core.Simulation;
using GalviVo.Game.GovernmentContracts;
using GalviVo.Game.UI;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner
    {
        /// <summary>
        /// Draws the one-line status header and compact summary for a contract's delivery check. It
        /// returns whether the row is expanded after any click this frame, so a toggle takes effect
        /// immediately rather than one frame later.
        /// </summary>
        private bool DrawContractDeliveryDiagnostic(ContractAvailabilitySnapshot snapshot)
        {
            // Expansion is stored per contract id in a shared set, so the state survives between
            // frames and stays independent for each contract row.
            bool expanded = _expandedContractDiagnosticIds.Contains(snapshot.Contract.Id);
            GUILayout.BeginHorizontal();
            // Toggling updates both the set and the local flag, so the returned value matches the
            // arrow the user just clicked.
            if (GUILayout.Button(expanded ? "▼" : "▶", GUILayout.Width(26f), GUILayout.Height(22f))) { if (expanded) _expandedContractDiagnosticIds.Remove(snapshot.Contract.Id); else _expandedContractDiagnosticIds.Add(snapshot.Contract.Id); expanded = !expanded; }
            // The previous content color is saved and restored, so only the status label is tinted
            // and the following controls draw normally.
            Color previousColor = GUI.contentColor;
            GUI.contentColor = ResolveContractDeliveryStatusColor(snapshot.DeliveryStatus);
            GUILayout.Label(ResolveContractDeliveryStatusLabel(snapshot.DeliveryStatus));
            GUI.contentColor = previousColor;
            GUILayout.FlexibleSpace();
            // The statuses are distinct, so at most one of these buttons appears; each switches
            // the runner's tab index, to 5 or 1, when clicked.
            if (snapshot.DeliveryStatus == ContractDeliveryStatus.ProductionRequired && GUILayout.Button("Go To Factory", GUILayout.Width(170f), GUILayout.Height(24f))) _tab = 5;
            else if ((snapshot.DeliveryStatus == ContractDeliveryStatus.NoEligibleType || snapshot.DeliveryStatus == ContractDeliveryStatus.SpecificationsInsufficient) && GUILayout.Button("Open Airframe + Type Designer", GUILayout.Width(250f), GUILayout.Height(24f))) _tab = 1;
            GUILayout.EndHorizontal();
            switch (snapshot.DeliveryStatus)
            {
                case ContractDeliveryStatus.Ready:
                    GUILayout.Label(FormatContractTypeNameSummary(snapshot.QualifyingTypeNames) + " qualify | Stock: " + FormatUiInteger(snapshot.QualifyingStockUnits) + "/" + FormatUiInteger(snapshot.Contract.QuantityUnits) + " aircraft");
                    break;

                case ContractDeliveryStatus.ProductionRequired:
                    // The shortfall is floored at zero: needing 10 with 4 in stock gives 6, and 12
                    // in stock gives 0 rather than -2.
                    int missingAircraft = Math.Max(snapshot.Contract.QuantityUnits - snapshot.QualifyingStockUnits, 0);
                    GUILayout.Label(FormatContractTypeNameSummary(snapshot.QualifyingTypeNames) + " qualify | Stock: " + FormatUiInteger(snapshot.QualifyingStockUnits) + "/" + FormatUiInteger(snapshot.Contract.QuantityUnits) + " | Missing: " + FormatUiInteger(missingAircraft) + " aircraft");
                    break;

                case ContractDeliveryStatus.NoEligibleType:
                    // A zero saved-type count separates "nothing designed at all" from "designs
                    // exist but none fit the requested category".
                    GUILayout.Label(snapshot.SavedTypeCount == 0
                        ? "No saved aircraft type is available."
                        : "No aircraft qualifies as " + ResolveContractRequestedCategoryName(snapshot.Contract) + ".");
                    break;

                case ContractDeliveryStatus.SpecificationsInsufficient:
                    GUILayout.Label("Closest type: " + snapshot.ClosestTypeName);
                    if (snapshot.ClosestUnmetRequirements.Count > 0)
                    {
                        // The compact row shows at most the first two unmet requirements; the
                        // expanded details list all of them.
                        GUILayout.Label(string.Join(" | ", snapshot.ClosestUnmetRequirements.Take(2)));
                    }

                    break;
            }

            return expanded;
        }

        /// <summary>
        /// Draws the expanded form of the same diagnostic. It lists every qualifying type name or
        /// unmet requirement in full, where the header row abbreviates them.
        /// </summary>
        private static void DrawContractDeliveryDiagnosticDetails(ContractAvailabilitySnapshot snapshot)
        {
            switch (snapshot.DeliveryStatus)
            {
                case ContractDeliveryStatus.Ready:
                    GUILayout.Label("Qualifying types: " + string.Join(", ", snapshot.QualifyingTypeNames));
                    DrawMetric("Qualifying Stock", snapshot.QualifyingStockUnits, "0");
                    break;

                case ContractDeliveryStatus.ProductionRequired:
                    GUILayout.Label("Qualifying types: " + string.Join(", ", snapshot.QualifyingTypeNames));
                    DrawMetric("Qualifying Stock", snapshot.QualifyingStockUnits, "0");
                    DrawMetric("Required Aircraft", snapshot.Contract.QuantityUnits, "0");
                    // Uses the same zero-floored shortfall as the compact row, so both views
                    // report the same missing count.
                    DrawMetric("Missing Aircraft", Math.Max(snapshot.Contract.QuantityUnits - snapshot.QualifyingStockUnits, 0), "0");
                    break;

                case ContractDeliveryStatus.NoEligibleType:
                    DrawMetric("Saved Aircraft Types", snapshot.SavedTypeCount, "0");
                    GUILayout.Label("Required category: " + ResolveContractRequestedCategoryName(snapshot.Contract));
                    break;

                case ContractDeliveryStatus.SpecificationsInsufficient:
                    GUILayout.Label("Closest type: " + snapshot.ClosestTypeName);
                    for (int index = 0; index < snapshot.ClosestUnmetRequirements.Count; index++)
                    {
                        GUILayout.Label("- " + snapshot.ClosestUnmetRequirements[index]);
                    }

                    break;
            }
        }

        /// <summary>
        /// Maps a delivery status to its banner text. Any value outside the four known statuses
        /// falls back to a generic unknown label instead of throwing.
        /// </summary>
        private static string ResolveContractDeliveryStatusLabel(ContractDeliveryStatus status)
        {
            return status switch
            {
                ContractDeliveryStatus.Ready => "READY TO DELIVER",
                ContractDeliveryStatus.ProductionRequired => "PRODUCTION REQUIRED",
                ContractDeliveryStatus.NoEligibleType => "NO ELIGIBLE TYPE",
                ContractDeliveryStatus.SpecificationsInsufficient => "SPECIFICATIONS INSUFFICIENT",
                _ => "UNKNOWN STATUS"
            };
        }

        /// <summary>
        /// Ready is green and ProductionRequired is orange; every other status falls to red,
        /// including NoEligibleType, SpecificationsInsufficient and any unknown value.
        /// </summary>
        private static Color ResolveContractDeliveryStatusColor(ContractDeliveryStatus status)
        {
            return status switch
            {
                ContractDeliveryStatus.Ready => new Color(0.35f, 0.9f, 0.45f, 1f),
                ContractDeliveryStatus.ProductionRequired => new Color(1.0f, 0.65f, 0.12f, 1f),
                _ => new Color(1.0f, 0.32f, 0.32f, 1f)
            };
        }

        /// <summary>
        /// Shortens a list of type names for the one-line summary. Zero names give an empty string,
        /// one gives the name, two give "A and B", and five give "A, B +3 more".
        /// </summary>
        private static string FormatContractTypeNameSummary(IReadOnlyList<string> typeNames)
        {
            if (typeNames.Count <= 2)
            {
                return string.Join(" and ", typeNames);
            }

            return typeNames[0] + ", " + typeNames[1] + " +" + FormatUiInteger(typeNames.Count - 2) + " more";
        }

        /// <summary>
        /// When the contract names no required category, a generic phrase is returned so the "No
        /// aircraft qualifies as ..." sentence still reads as a complete sentence.
        /// </summary>
        private static string ResolveContractRequestedCategoryName(Contract contract)
        {
            if (!contract.Requirements.RequiredCategory.HasValue)
            {
                return "the contract requirements";
            }

            return AircraftCategoryCatalog.GetProfile(contract.Requirements.RequiredCategory.Value).DisplayName;
        }

        /// <summary>
        /// Does nothing unless the window is flagged open and a contract board exists. The rect is
        /// clamped before GUI.Window so the window opens at a valid size and position. It is
        /// clamped again afterwards because dragging or resizing inside the window returns a rect
        /// that may be off-screen or oversized.
        /// </summary>
        private void DrawPastOrdersWindow(Vector2 virtualScreenSize)
        {
            if (!_showPastOrdersWindow || _contractBoard == null)
            {
                return;
            }

            Vector2 minimumSize = new Vector2(780f, 460f);
            ClampPopupWindowRect(ref _pastOrdersWindowRect, virtualScreenSize, minimumSize, 10f);
            _pastOrdersWindowRect = GUI.Window(PastOrdersWindowId, _pastOrdersWindowRect, DrawPastOrdersWindowContents, "Past Orders");
            ClampPopupWindowRect(ref _pastOrdersWindowRect, virtualScreenSize, minimumSize, 10f);
        }

        /// <summary>
        /// Window callback for the commercial past-orders list. It repeats the null-board check and
        /// still offers Close and a drag strip, so the window can be dismissed in that state.
        /// </summary>
        private void DrawPastOrdersWindowContents(int windowId)
        {
            if (_contractBoard == null)
            {
                GUILayout.Label("Contract board is not initialized.");
                if (GUILayout.Button("Close", GUILayout.Width(120f), GUILayout.Height(26f)))
                {
                    _showPastOrdersWindow = false;
                }

                GUI.DragWindow(new Rect(0f, 0f, 10000f, 28f));
                return;
            }

            // The opaque background is drawn first because IMGUI paints in call order, which
            // places it under all the following controls.
            DrawRect(new Rect(0f, 0f, _pastOrdersWindowRect.width, _pastOrdersWindowRect.height), new Color(0.12f, 0.12f, 0.12f, 1f));

            GUILayout.BeginHorizontal();
            GUILayout.Label("Fulfilled: " + FormatUiInteger(_contractBoard.DeliveredContracts.Count), GUILayout.Width(170f));
            GUILayout.Label("Canceled: " + FormatUiInteger(_contractBoard.CanceledContracts.Count), GUILayout.Width(170f));
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Close", GUILayout.Width(120f), GUILayout.Height(24f)))
            {
                _showPastOrdersWindow = false;
                _isPastOrdersWindowResizing = false;
            }

            GUILayout.EndHorizontal();
            GUILayout.Space(6f);

            _pastOrdersScroll = GUILayout.BeginScrollView(_pastOrdersScroll);
            if (_contractBoard.DeliveredContracts.Count == 0 && _contractBoard.CanceledContracts.Count == 0)
            {
                GUILayout.Label("No past orders yet.");
            }
            else
            {
                if (_contractBoard.DeliveredContracts.Count > 0)
                {
                    DrawSection("Fulfilled Contracts");
                    // Walks the list from last to first, so the most recently appended contract is
                    // shown at the top.
                    for (int deliveredIndex = _contractBoard.DeliveredContracts.Count - 1; deliveredIndex >= 0; deliveredIndex--)
                    {
                        Contract deliveredContract = _contractBoard.DeliveredContracts[deliveredIndex];
                        GUILayout.BeginHorizontal(GUI.skin.box);
                        GUILayout.Label(deliveredContract.Id, GUILayout.Width(150f));
                        GUILayout.Label(deliveredContract.CompanyName, GUILayout.Width(180f));
                        GUILayout.Label(FormatUiInteger(deliveredContract.QuantityUnits) + " units", GUILayout.Width(110f));
                        GUILayout.Label("Revenue: " + FormatCurrency(GetContractTotalPrice(deliveredContract)), GUILayout.Width(220f));
                        // The value comes from the per-id profit map and defaults to 0 when no
                        // entry was recorded; the signed display colors it by sign.
                        double manufacturingCost = _deliveredContractProfitById.TryGetValue(deliveredContract.Id, out double recordedCost) ? recordedCost : 0d;
                        DrawSignedCurrencyInline("Gross P/L: " + FormatCurrency(manufacturingCost), manufacturingCost, 170f);
                        GUILayout.EndHorizontal();
                    }
                }

                if (_contractBoard.CanceledContracts.Count > 0)
                {
                    DrawSection("Canceled Contracts");
                    for (int canceledIndex = _contractBoard.CanceledContracts.Count - 1; canceledIndex >= 0; canceledIndex--)
                    {
                        Contract canceledContract = _contractBoard.CanceledContracts[canceledIndex];
                        GUILayout.BeginVertical(GUI.skin.box);
                        GUILayout.Label(canceledContract.Id + " | " + canceledContract.CompanyName);
                        GUILayout.Label("Quantity: " + FormatUiInteger(canceledContract.QuantityUnits) + " units");
                        GUILayout.Label("Reason: " + canceledContract.CancellationReason);
                        GUILayout.EndVertical();
                    }
                }
            }

            GUILayout.EndScrollView();

            // The 14-pixel handle sits 4 pixels in from the bottom-right corner (width - 18 + 14 =
            // width - 4).
            Rect resizeHandleRect = new Rect(_pastOrdersWindowRect.width - 18f, _pastOrdersWindowRect.height - 18f, 14f, 14f);
            GUI.Box(resizeHandleRect, "=");
            // The minimum size passed here matches the one the outer draw method clamps with.
            // Without that match, a drag could shrink the window below a size that is then snapped
            // back on the next clamp.
            HandlePopupWindowResize(ref _pastOrdersWindowRect, resizeHandleRect, new Vector2(780f, 460f), ref _isPastOrdersWindowResizing, ref _pastOrdersResizeStartMouse, ref _pastOrdersResizeStartSize);
            // Dragging is suppressed while resizing, so a drag that starts on the handle only
            // resizes and does not also move the window.
            if (!_isPastOrdersWindowResizing)
            {
                // Only a strip 28 pixels tall at the top drags the window; the 10000 width simply
                // spans any window width.
                GUI.DragWindow(new Rect(0f, 0f, 10000f, 28f));
            }
        }

        /// <summary>
        /// Same open-flag check and clamp / GUI.Window / clamp sequence as the commercial window,
        /// applied to the government board and its own rect.
        /// </summary>
        private void DrawGovernmentPastOrdersWindow(Vector2 virtualScreenSize)
        {
            if (!_showGovernmentPastOrdersWindow || _governmentContractBoard == null)
            {
                return;
            }

            Vector2 minimumSize = new Vector2(780f, 460f);
            ClampPopupWindowRect(ref _governmentPastOrdersWindowRect, virtualScreenSize, minimumSize, 10f);
            _governmentPastOrdersWindowRect = GUI.Window(GovernmentPastOrdersWindowId, _governmentPastOrdersWindowRect, DrawGovernmentPastOrdersWindowContents, "Government Past Orders");
            ClampPopupWindowRect(ref _governmentPastOrdersWindowRect, virtualScreenSize, minimumSize, 10f);
        }

        private void DrawGovernmentPastOrdersWindowContents(int windowId)
        {
            if (_governmentContractBoard == null)
            {
                GUILayout.Label("Government contract board is not initialized.");
                if (GUILayout.Button("Close", GUILayout.Width(120f), GUILayout.Height(26f)))
                {
                    _showGovernmentPastOrdersWindow = false;
                    _isGovernmentPastOrdersWindowResizing = false;
                }

                GUI.DragWindow(new Rect(0f, 0f, 10000f, 28f));
                return;
            }

            DrawRect(new Rect(0f, 0f, _governmentPastOrdersWindowRect.width, _governmentPastOrdersWindowRect.height), new Color(0.12f, 0.12f, 0.12f, 1f));

            int successfulCount = CountSuccessfulGovernmentContracts();
            // Every evaluated contract not counted as successful is counted as failed, so Success
            // + Failed always equals the evaluated total.
            int failedCount = _governmentContractBoard.EvaluatedContracts.Count - successfulCount;

            GUILayout.BeginHorizontal();
            GUILayout.Label("Success: " + FormatUiInteger(successfulCount), GUILayout.Width(140f));
            GUILayout.Label("Failed: " + FormatUiInteger(failedCount), GUILayout.Width(140f));
            GUILayout.Label("Uncontested: " + FormatUiInteger(_governmentContractBoard.ExpiredContracts.Count), GUILayout.Width(170f));
            GUILayout.Label("Deliveries: " + FormatUiInteger(_governmentContractBoard.ClosedDeliveryContracts.Count), GUILayout.Width(150f));
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Close", GUILayout.Width(120f), GUILayout.Height(24f)))
            {
                _showGovernmentPastOrdersWindow = false;
                _isGovernmentPastOrdersWindowResizing = false;
            }

            GUILayout.EndHorizontal();
            GUILayout.Space(6f);

            _governmentPastOrdersScroll = GUILayout.BeginScrollView(_governmentPastOrdersScroll);
            // The placeholder appears only when all three source lists are empty.
            if (_governmentContractBoard.EvaluatedContracts.Count == 0 && _governmentContractBoard.ExpiredContracts.Count == 0 && _governmentContractBoard.ClosedDeliveryContracts.Count == 0)
            {
                GUILayout.Label("No past government orders yet.");
            }
            else
            {
                DrawGovernmentPastOrdersNewestFirst();
            }

            GUILayout.EndScrollView();

            Rect resizeHandleRect = new Rect(_governmentPastOrdersWindowRect.width - 18f, _governmentPastOrdersWindowRect.height - 18f, 14f, 14f);
            GUI.Box(resizeHandleRect, "=");
            HandlePopupWindowResize(ref _governmentPastOrdersWindowRect, resizeHandleRect, new Vector2(780f, 460f), ref _isGovernmentPastOrdersWindowResizing, ref _governmentPastOrdersResizeStartMouse, ref _governmentPastOrdersResizeStartSize);
            if (!_isGovernmentPastOrdersWindowResizing)
            {
                GUI.DragWindow(new Rect(0f, 0f, 10000f, 28f));
            }
        }

        /// <summary>
        /// Merges evaluated, expired and closed delivery contracts into one list. Each entry is
        /// tagged with the month it closed, then drawn newest month first, with ties broken by an
        /// ordinal comparison of SortId so the order is stable between frames.
        /// </summary>
        private void DrawGovernmentPastOrdersNewestFirst()
        {
            if (_governmentContractBoard == null)
            {
                return;
            }

            var entries = new List<GovernmentPastOrderEntry>();
            for (int index = 0; index < _governmentContractBoard.EvaluatedContracts.Count; index++)
            {
                GovernmentContract contract = _governmentContractBoard.EvaluatedContracts[index];
                // Evaluated contracts without an evaluation result have no closing date, so they
                // get no list entry, although the header still counts them.
                if (contract.EvaluationResult != null)
                {
                    entries.Add(new GovernmentPastOrderEntry(contract, null, GovernmentPastOrderKind.Evaluation, ToSimulationMonthIndex(contract.EvaluationResult.EvaluatedOn)));
                }
            }

            for (int index = 0; index < _governmentContractBoard.ExpiredContracts.Count; index++)
            {
                GovernmentContract contract = _governmentContractBoard.ExpiredContracts[index];
                // An uncontested contract is dated by the end of its availability period.
                entries.Add(new GovernmentPastOrderEntry(contract, null, GovernmentPastOrderKind.Uncontested, ToSimulationMonthIndex(contract.AvailabilityExpiresOn)));
            }

            for (int index = 0; index < _governmentContractBoard.ClosedDeliveryContracts.Count; index++)
            {
                GovernmentDeliveryContract delivery = _governmentContractBoard.ClosedDeliveryContracts[index];
                // A delivery is dated by its completion date when set, and otherwise by its
                // scheduled end.
                entries.Add(new GovernmentPastOrderEntry(null, delivery, GovernmentPastOrderKind.Delivery, ToSimulationMonthIndex(delivery.CompletedOn ?? delivery.EndsOn)));
            }

            foreach (GovernmentPastOrderEntry entry in entries.OrderByDescending(item => item.ClosedMonthIndex).ThenBy(item => item.SortId, StringComparer.Ordinal))
            {
                DrawGovernmentPastOrderEntry(entry);
            }
        }

        /// <summary>
        /// Draws one merged entry according to its kind. An entry whose kind does not match the
        /// non-null reference it carries falls through, and it draws nothing if it has no delivery
        /// either.
        /// </summary>
        private void DrawGovernmentPastOrderEntry(GovernmentPastOrderEntry entry)
        {
            if (entry.Kind == GovernmentPastOrderKind.Evaluation && entry.Contract != null)
            {
                DrawGovernmentEvaluationDetails(entry.Contract, true);
                return;
            }

            if (entry.Kind == GovernmentPastOrderKind.Uncontested && entry.Contract != null)
            {
                GUILayout.BeginVertical(GUI.skin.box);
                GUILayout.Label(entry.Contract.ContractId + " | UNCONTESTED");
                GUILayout.Label("Generated: " + FormatSimulationDate(entry.Contract.GeneratedOn));
                GUILayout.Label("Availability Ended: " + FormatSimulationDate(entry.Contract.AvailabilityExpiresOn));
                DrawGovernmentRequirements(entry.Contract.Requirements);
                GUILayout.EndVertical();
                return;
            }

            if (entry.Delivery == null)
            {
                return;
            }

            // Uses the same CompletedOn-or-EndsOn choice as the sort key, so the shown date
            // matches the entry's place in the list.
            SimulationDate closedDate = entry.Delivery.CompletedOn ?? entry.Delivery.EndsOn;
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label(entry.Delivery.DeliveryId, GUILayout.Width(220f));
            GUILayout.Label($"Status: {entry.Delivery.Status}", GUILayout.Width(130f));
            GUILayout.Label("Closed: " + FormatSimulationDate(closedDate), GUILayout.Width(180f));
            GUILayout.Label(FormatUiInteger(entry.Delivery.DeliveredUnits) + "/" + FormatUiInteger(entry.Delivery.TotalUnitsRequired) + " units");
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Converts a date to a zero-based month count for sorting: year 1, month 1 gives 0, and
        /// year 3, month 5 gives 2 * 12 + 4 = 28.
        /// </summary>
        private static int ToSimulationMonthIndex(SimulationDate date)
        {
            return ((date.Year - 1) * 12) + date.Month - 1;
        }

        private static void ClampPopupWindowRect(ref Rect rect, Vector2 virtualScreenSize, Vector2 minimumSize, float margin)
        {
            // The maximum size is never below the minimum. On a 700-wide screen with a 780 minimum
            // and 10 margin, the width cap is max(780, 680) = 780, so the window may be wider than
            // the screen.
            float maximumWidth = Mathf.Max(minimumSize.x, virtualScreenSize.x - (margin * 2f));
            float maximumHeight = Mathf.Max(minimumSize.y, virtualScreenSize.y - (margin * 2f));

            rect.width = Mathf.Clamp(rect.width, minimumSize.x, maximumWidth);
            rect.height = Mathf.Clamp(rect.height, minimumSize.y, maximumHeight);

            // When the window is wider than the screen, the position cap falls back to the margin.
            // In the example above, 700 - 780 - 10 = -90 becomes 10, so the top-left corner stays
            // visible.
            float maximumX = Mathf.Max(margin, virtualScreenSize.x - rect.width - margin);
            float maximumY = Mathf.Max(margin, virtualScreenSize.y - rect.height - margin);
            rect.x = Mathf.Clamp(rect.x, margin, maximumX);
            rect.y = Mathf.Clamp(rect.y, margin, maximumY);
        }

        /// <summary>
        /// Implements corner-drag resizing using mouse positions in the window's own coordinates.
        /// MouseDown on the handle records the start mouse position and start size, each MouseDrag
        /// sets the size to the start size plus the total mouse offset, and MouseUp ends the
        /// resize. Each handled event is consumed, so no other control responds to it.
        /// </summary>
        private static void HandlePopupWindowResize(ref Rect windowRect, Rect resizeHandleRect, Vector2 minimumSize, ref bool isResizing, ref Vector2 resizeStartMouse, ref Vector2 resizeStartSize)
        {
            Event currentEvent = Event.current;
            if (currentEvent == null)
            {
                return;
            }

            Vector2 mousePosition = currentEvent.mousePosition;

            // Starting a resize returns at once. The caller then sees the flag set and skips
            // DragWindow for the rest of this event.
            if (currentEvent.type == EventType.MouseDown && resizeHandleRect.Contains(mousePosition))
            {
                isResizing = true;
                resizeStartMouse = mousePosition;
                resizeStartSize = new Vector2(windowRect.width, windowRect.height);
                currentEvent.Use();
                return;
            }

            if (isResizing && currentEvent.type == EventType.MouseDrag)
            {
                Vector2 delta = mousePosition - resizeStartMouse;
                // Size is measured from the start of the drag, not accumulated per event. Starting
                // at 780 wide, an offset of +50 gives 830, and -100 gives max(780, 680) = 780. No
                // upper limit is applied here; the outer clamp caps the size against the screen.
                windowRect.width = Mathf.Max(minimumSize.x, resizeStartSize.x + delta.x);
                windowRect.height = Mathf.Max(minimumSize.y, resizeStartSize.y + delta.y);
                currentEvent.Use();
                return;
            }

            // A release outside the window reaches it as Ignore, so the raw type is tested; the
            // Close buttons also reset the flag, so a window closed mid-drag does not resume resizing.
            if (isResizing && currentEvent.rawType == EventType.MouseUp)
            {
                isResizing = false;
                currentEvent.Use();
            }
        }

        /// <summary>
        /// Copies the window's open flag, position and size into a save record.
        /// </summary>
        private static PopupWindowState CreatePopupWindowSaveState(bool isOpen, Rect rect)
        {
            return new PopupWindowState
            {
                IsOpen = isOpen,
                PositionX = rect.x,
                PositionY = rect.y,
                SizeX = rect.width,
                SizeY = rect.height
            };
        }

        /// <summary>
        /// A missing record yields a closed window at the fallback rect. A stored width or height
        /// of zero or less is replaced by the fallback dimension, while the stored position is used
        /// as is.
        /// </summary>
        private static (bool IsOpen, Rect Rect) ReadPopupWindowSaveState(PopupWindowState? state, Rect fallback)
        {
            if (state == null)
            {
                return (false, fallback);
            }

            float width = state.SizeX > 0f ? state.SizeX : fallback.width;
            float height = state.SizeY > 0f ? state.SizeY : fallback.height;
            return (state.IsOpen, new Rect(state.PositionX, state.PositionY, width, height));
        }

        /// <summary>
        /// Default state for the government contract notebook: closed, at position (120, -120),
        /// with size 760 by 460.
        /// </summary>
        private static ContractUIState CreateDefaultGovernmentContractNotebookState()
        {
            return new ContractUIState
            {
                IsOpen = false,
                Position = new Vector2(120f, -120f),
                Size = new Vector2(760f, 460f)
            };
        }
    }
}
