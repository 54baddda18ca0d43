#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using GalviVo.Core.Accounting;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Balance;
using GalviVo.Core.Factories;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.UI;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        static bool DrawInstallationCard(Rect rect, bool jet, int count, EngineLayout layout, bool selected)
        {
            string name = PropulsionInstallationCalculator.DisplayName(layout);
            // The button carries empty text and the layout name only as its tooltip; the visible
            // title and metrics are painted over it by hand below.
            bool clicked = GUI.Button(rect, new GUIContent(string.Empty, name));
            // IMGUI calls this method for every event; the button must be registered on all of
            // them so clicks are seen, but painting happens only on Repaint, so other events
            // return here with the click result.
            if (Event.current.type != EventType.Repaint) return clicked;

            DrawRect(rect, selected
                ? new Color(0.045f, 0.16f, 0.24f)
                : new Color(0.035f, 0.09f, 0.13f));
            Color border = selected
                ? InstallationAccent
                : new Color(0.15f, 0.29f, 0.36f);
            // Edges are drawn as four separate strips of this width, inset into the card, so the
            // selected card's thicker border grows inward and never spills past rect.
            float borderWidth = selected ? 2f : 1f;
            DrawRect(new Rect(rect.x, rect.y, rect.width, borderWidth), border);
            DrawRect(new Rect(rect.x, rect.yMax - borderWidth, rect.width, borderWidth), border);
            DrawRect(new Rect(rect.x, rect.y, borderWidth, rect.height), border);
            DrawRect(new Rect(rect.xMax - borderWidth, rect.y, borderWidth, rect.height), border);

            GUIStyle titleStyle = new GUIStyle(GUI.skin.label)
            {
                fontStyle = FontStyle.Bold,
                fontSize = 14,
                wordWrap = true,
                alignment = TextAnchor.UpperLeft
            };
            GUIStyle smallStyle = new GUIStyle(GUI.skin.label)
            {
                fontSize = 12,
                wordWrap = false,
                alignment = TextAnchor.UpperLeft
            };
            smallStyle.normal.textColor = new Color(0.78f, 0.85f, 0.9f);
            titleStyle.normal.textColor = new Color(0.87f, 0.93f, 0.97f);
            GUI.Label(new Rect(rect.x + 12f, rect.y + 8f, rect.width - 24f, 38f), name, titleStyle);

            IReadOnlyList<InstalledEngineGroup> groups = PropulsionInstallationCalculator.GetLayoutGroups(jet, count, layout);
            // The sketch is capped at 180 px wide or 40% of the card, whichever is smaller; for a
            // 400 px card it is 160 px, leaving the rest for the metric column.
            Rect artRect = new Rect(rect.x + 10f, rect.y + 48f, Math.Min(180f, rect.width * 0.4f), 132f);
            DrawInstallationAircraft(artRect, layout, groups, jet);

            float metricsX = artRect.xMax + 9f;
            float metricsWidth = rect.xMax - metricsX - 10f;
            float y = rect.y + 49f;
            // Total motor count used as the divisor in Weighted; with zero groups or zero counts
            // the division yields NaN and the percentages would show as NaN.
            int total = groups.Sum(g => g.Count);
            // Count-weighted average over groups: two motors at 1.0 and one at 0.7 give (2×1.0 +
            // 1×0.7) / 3 = 0.9, shown as 90%.
            double Weighted(Func<InstalledEngineGroup, double> selector)
            {
                double sum = 0d;
                foreach (InstalledEngineGroup group in groups)
                    sum += selector(group) * group.Count / total;
                return sum;
            }
            // Metric mutates the shared smallStyle and the captured y, so every call advances the
            // row by 17 px and the calls must stay in display order.
            void Metric(string label, string value, bool warning)
            {
                smallStyle.normal.textColor = new Color(0.61f, 0.71f, 0.78f);
                GUI.Label(new Rect(metricsX, y, metricsWidth * 0.55f, 17f), label, smallStyle);
                // Alignment is switched to right for the value and then set back to MiddleLeft,
                // not the UpperLeft it started with, so labels after the first row use MiddleLeft.
                smallStyle.alignment = TextAnchor.MiddleRight;
                smallStyle.normal.textColor = warning ? new Color(1f, 0.71f, 0.27f) : new Color(0.76f, 0.88f, 0.94f);
                GUI.Label(new Rect(metricsX + metricsWidth * 0.55f, y, metricsWidth * 0.45f, 17f), value, smallStyle);
                smallStyle.alignment = TextAnchor.MiddleLeft;
                y += 17f;
            }

            Metric("Useful output", $"{Weighted(g => g.PowerMultiplier) * 100d:0.#}%", false);
            Metric("Installation drag", $"×{Weighted(g => g.DragMultiplier):0.00}", false);
            Metric("Service labour", $"×{Weighted(g => g.ServiceLaborMultiplier):0.00}", false);
            // Any group with a reliability multiplier below 1 is treated as a tandem group; the
            // figures shown for it are fixed text, not read from the groups.
            int tandemAffected = groups.Where(g => g.ReliabilityMultiplier < 1d).Sum(g => g.Count);
            int wingAffected = groups.Where(g => g.InsideWing).Sum(g => g.Count);
            // Tandem warnings take precedence: if a layout has both tandem and in-wing motors,
            // only the tandem rows are shown.
            if (tandemAffected > 0)
            {
                Metric("Tandem reliability", "×0.80", true);
                Metric("Affected motors", $"{tandemAffected} / {total}", true);
                Metric("Rear useful output", "92%", true);
            }
            else if (wingAffected > 0)
            {
                // Wing penalties scale by motor count: 3 in-wing motors show −9% lift and +6%
                // profile drag.
                Metric("Wing lift", $"−{wingAffected * 3}%", true);
                Metric("Wing profile drag", $"+{wingAffected * 2}%", true);
            }
            else
            {
                Metric("Motor reliability", "×1.00", false);
            }
            Metric("Mount mass", $"+{Weighted(g => g.MountMassShare) * 100d:0.#}%", false);
            Metric("Mount price", $"+{Weighted(g => g.MountCostShare) * 100d:0.#}%", false);
            // The footer reuses smallStyle at a smaller size; it is drawn last so the metric rows
            // above keep size 12.
            smallStyle.fontSize = 11;
            smallStyle.normal.textColor = selected ? InstallationAccent : new Color(0.52f, 0.63f, 0.7f);
            GUI.Label(new Rect(rect.x + 12f, rect.yMax - 25f, rect.width - 24f, 20f), selected ? "✓ SELECTED · shared by the family" : "Click to select installation", smallStyle);
            return clicked;
        }

        /// <summary>
        /// Maps each motor slot to a normalised glyph position: X is a multiple of the sketch unit
        /// from the centreline (negative is port), Y is a fraction of the sketch height from the
        /// top.
        /// </summary>
        static IEnumerable<InstallationMotorGlyph> InstallationMotorPositions(
            EngineLayout layout, IReadOnlyList<InstalledEngineGroup> groups)
        {
            // The glyph placement below is for side-mounted layouts (pressure pods, torque pushers; MountSide, TailSide,
            // PanelCount), which Core's EngineLayout and InstalledEngineGroup do not model: no group has a
            // side or slot; the sketch shows only the airframe for every layout Core offers.
#if GALVIVO_SIDE_MOUNTED_LAYOUTS
            // Returns how many motors in earlier groups pass the filter before this group, so
            // groups on the same side are spaced outward in order; a group not found yields 0.
            int AngularIndex(InstalledEngineGroup group, Func<InstalledEngineGroup, bool> filter)
            {
                int index = 0;
                foreach (InstalledEngineGroup candidate in groups)
                {
                    if (!filter(candidate)) continue;
                    if (candidate.Id == group.Id) return index;
                    index += candidate.Count;
                }
                return 0;
            }
            // One glyph is yielded per slot, but under-wing, pylon and wing layouts give every
            // slot of a group the same position, so a group's motors overlap in the sketch.
            foreach (InstalledEngineGroup group in groups)
            foreach (int slot in group.MotorSlotIndices)
            {
                float x, y;
                // Layouts not listed here yield no glyphs, so the sketch shows only the airframe
                // for them.
                switch (layout)
                {
                    case EngineLayout.PressurePodsUnderwing:
                        // MountSide.Value supplies the sign; each further motor on the same side
                        // and wing position moves 0.16 units outboard, starting at 0.33.
                        x = group.MountSide.Value * (0.33f + AngularIndex(group, candidate => candidate.InsideWing == group.InsideWing && candidate.MountSide == group.MountSide) * 0.16f);
                        y = group.InsideWing ? 0.46f : 0.6f;
                        yield return new InstallationMotorGlyph { GroupId = group.Id, X = x, Y = y };
                        break;
                    case EngineLayout.PressurePodsOnPylons:
                        const float radius = 0.055f;
                        x = group.MountSide.Value * (0.33f + AngularIndex(group, candidate => candidate.MountSide == group.MountSide) * 0.16f);
                        // Pylon pods sit one pod radius above the 0.62 line rather than on it.
                        y = 0.62f - radius;
                        yield return new InstallationMotorGlyph { GroupId = group.Id, X = x, Y = y };
                        break;
                    case EngineLayout.WingTorque:
                        // A single-panel group sits near the centreline at fixed ±0.2; otherwise
                        // motors are spread front to back over 0.34 of the height, divided by one
                        // less than the panel count so the first and last panels land at the ends.
                        if (PanelCount(group.Count) == 1)
                        {
                            x = group.MountSide == TailSide.Port ? -0.2f : 0.2f;
                            y = 0.52f;
                        }
                        else
                        {
                            x = group.MountSide.Value * (group.InsideWing ? 0.13f : 0.44f);
                            y = 0.13f + AngularIndex(group, candidate => candidate.InsideWing == group.InsideWing && candidate.MountSide == group.MountSide) * 0.34f / Math.Max(1, PanelCount(group.Count) - 1);
                        }
                        yield return new InstallationMotorGlyph { GroupId = group.Id, X = x, Y = y, Pusher = true };
                        break;
                    case EngineLayout.TailTorque:
                        // Groups other than Id 1 are the side-mounted tail motors; group 1 holds
                        // up to four forward motors placed by slot.
                        if (group.Id != 1)
                        {
                            x = group.MountSide.Value * 0.54f;
                            y = 0.6f;
                        }
                        else
                        {
                            int forwardCount = Math.Min(4, group.Count);
                            // Slots wrap every four, so slot 4 and slot 0 share the same forward
                            // index.
                            int forwardIndex = slot % 4;
                            if (forwardCount == 1)
                            {
                                x = 0f;
                                // With a single forward motor, slot 4 is drawn further aft than
                                // the others on the centreline.
                                y = slot == 4 ? 0.68f : 0.49f;
                            }
                            else
                            {
                                // Indices 0 and 1 form an outer pair at ±0.22, indices 2 and 3 an
                                // inner pair at ±0.08, each pair 0.12 further aft.
                                x = forwardIndex < 2
                                    ? (forwardIndex == 0 ? -0.22f : 0.22f)
                                    : (forwardIndex == 2 ? -0.08f : 0.08f);
                                y = 0.35f + forwardIndex * 0.12f;
                            }
                        }
                        yield return new InstallationMotorGlyph { GroupId = group.Id, X = x, Y = y, Pusher = true };
                        break;
                }
            }
#else
            yield break;
#endif
        }

        static void DrawInstallationAircraft(Rect rect, EngineLayout layout, IReadOnlyList<InstalledEngineGroup> groups, bool jet)
        {
            // One unit is at most half the sketch height and just under half its width, so
            // wingtips at ±0.93 units stay inside the rect.
            float unit = Math.Min(rect.width * 0.49f, rect.height * 0.5f);
            float mid = rect.center.x;
            Color outline = new Color(0.6f, 0.72f, 0.8f);
            // X scales by unit around the centre while Y scales by the full height, so the
            // airframe keeps its vertical extent at any aspect ratio.
            Vector2 Point(float x, float y) => new Vector2(mid + x * unit, rect.y + y * rect.height);
            void Poly(Vector2[] points)
            {
                for (int k = 1; k < points.Length; k++) DrawLine(points[k - 1], points[k], outline, 1.2f);
            }
            Poly(new[] { Point(0f, 0.02f), Point(-0.065f, 0.1f), Point(-0.09f, 0.38f), Point(-0.075f, 0.82f), Point(0f, 0.97f), Point(0.075f, 0.82f), Point(0.09f, 0.38f), Point(0.065f, 0.1f), Point(0f, 0.02f) });
            Poly(new[] { Point(-0.09f, 0.33f), Point(-0.93f, 0.53f), Point(-0.93f, 0.62f), Point(-0.08f, 0.51f) });
            Poly(new[] { Point(0.09f, 0.33f), Point(0.93f, 0.53f), Point(0.93f, 0.62f), Point(0.08f, 0.51f) });
            Poly(new[] { Point(-0.07f, 0.78f), Point(-0.36f, 0.88f), Point(-0.36f, 0.94f), Point(0f, 0.89f), Point(0.36f, 0.94f), Point(0.36f, 0.88f), Point(0.07f, 0.78f) });
            Poly(new[] { Point(-0.04f, 0.14f), Point(0f, 0.1f), Point(0.04f, 0.14f) });

            foreach (InstallationMotorGlyph glyph in InstallationMotorPositions(layout, groups))
            {
                // Glyphs for groups with reduced reliability are drawn in the warning orange used
                // by the metric rows.
                Color color = groups.First(g => g.Id == glyph.GroupId).ReliabilityMultiplier < 1d
                    ? new Color(1f, 0.71f, 0.27f)
                    : InstallationAccent;
                Vector2 center = Point(glyph.X, glyph.Y);
                // Pod width never falls below 4 px, so motors stay visible on small cards.
                float width = Math.Max(4f, unit * 0.095f), height = rect.height * 0.13f;
                DrawRect(new Rect(center.x - width * 0.5f, center.y - height * 0.5f, width, height), color * new Color(1, 1, 1, 0.55f));
                DrawLine(new Vector2(center.x - width * 0.5f, center.y - height * 0.5f), new Vector2(center.x + width * 0.5f, center.y - height * 0.5f), color, 1.5f);
                DrawLine(new Vector2(center.x - width * 0.5f, center.y + height * 0.5f), new Vector2(center.x + width * 0.5f, center.y + height * 0.5f), color, 1.5f);
                DrawLine(new Vector2(center.x - width * 0.5f, center.y - height * 0.5f), new Vector2(center.x - width * 0.5f, center.y + height * 0.5f), color, 1.2f);
                DrawLine(new Vector2(center.x + width * 0.5f, center.y - height * 0.5f), new Vector2(center.x + width * 0.5f, center.y + height * 0.5f), color, 1.2f);
                if (!jet)
                {
                    float propSpan = width * 1.7f;
                    // The propeller line sits behind the pod for pushers and ahead of it
                    // otherwise; jets get no propeller.
                    float propY = center.y + (glyph.Pusher ? 1f : -1f) * height * 0.6f;
                    DrawLine(new Vector2(center.x - propSpan, propY), new Vector2(center.x + propSpan, propY), color, 2f);
                }
            }
        }

        void DrawFactoryBuildingControls(FactorySiteState factory)
        {
            if (_productionFactory == null) return;
            DrawModernSectionHeader($"{factory.BuildingSize} Building", "Physical space and workforce are separate limits.");
            DrawFactoryCapacityInfo("Physical Capacity", FormatUiNumber(factory.BuildingCapacityManDays, "0") + " MD / month");
            DrawFactoryCapacityInfo("Property Maintenance", FormatCurrency(FactoryBalance.GetBuildingMonthlyMaintenance(factory.BuildingSize)) + " / month");
            double standardCapacity = FactoryBalance.GetBuildingCapacityManDays(factory.BuildingSize);
            if (factory.LegacyCapacityMd > standardCapacity)
                DrawWrappedFactoryStatus($"Migrated building allowance: {FormatUiNumber(factory.LegacyCapacityMd, "0")} MD / month preserves this factory's previous production setting. Standard {factory.BuildingSize} buildings provide {FormatUiNumber(standardCapacity, "0")} MD / month.");
            // Employee ceiling at 21 working days each, rounded up: 1000 MD gives ceil(47.6) = 48
            // employees.
            int capacityEmployees = (int)Math.Ceiling(factory.BuildingCapacityManDays / FactoryBalance.EmployeeManDaysPerMonth);
            int displayLimit = Math.Min(factory.WorkforceEmployeeLimit, capacityEmployees);
            // int.MaxValue marks the automatic limit, meaning staffing follows the building
            // capacity.
            bool automatic = factory.WorkforceEmployeeLimit == int.MaxValue;
            DrawFactoryCapacityInfo(
                "Workforce Limit",
                automatic
                    ? $"Automatic · up to {FormatUiInteger(capacityEmployees)} employees"
                    : $"{FormatUiInteger(displayLimit)} employees · {FormatUiNumber(displayLimit * FactoryBalance.EmployeeManDaysPerMonth, "0")} MD / month");
            GUILayout.Label(new GUIContent(
                "Available MD = the lower of building capacity and employees × 21 days.",
                "This is a staffing ceiling, not a permanently paid roster. Actual aircraft staffing follows allocated work; support pays for MD actually worked."),
                new GUIStyle(GUI.skin.label) { wordWrap = true }, GUILayout.ExpandWidth(true));
            bool enabled = GUI.enabled;
            // The limit can be changed only while the factory operates and no expansion is
            // running; the previous GUI.enabled is restored afterwards.
            GUI.enabled = enabled && factory.IsOperational && factory.ExpansionMonthsRemaining == 0;
            int nextLimit = DrawIntSlider("Maximum Employees", displayLimit, 0, capacityEmployees, null, true);
            if (nextLimit != displayLimit)
            {
                _productionFactory.SetWorkforceEmployeeLimit(factory.FactoryId, nextLimit);
                // Clearing the cache key makes the forecast recompute after the limit changes.
                _factoryForecastCacheKey = string.Empty;
            }
            if (!automatic && PlannerButton("aircraft.workforce.full", "Use Full Building Workforce", GUILayout.Height(25f)))
            {
                _productionFactory.SetWorkforceEmployeeLimit(factory.FactoryId, int.MaxValue);
                _factoryForecastCacheKey = string.Empty;
            }
            GUI.enabled = enabled;
            DrawFactoryCapacityInfo("Available Work Budget", FormatUiNumber(factory.AvailableManDays, "0") + " MD / month");

            FactoryEquipmentState equipment = _productionFactory.GetEquipmentForFactory(factory.FactoryId);
            if (equipment != null)
            {
                double efficiency = FactoryBalance.GetProductionManDayMultiplier(equipment.AutomationTier);
                // Converts the work-per-product multiplier into speed: 0.8 of hand-built MD gives
                // (1/0.8 − 1) × 100 = 25% faster.
                double speedupPercent = (1d / efficiency - 1d) * 100d;
                DrawFactoryCapacityInfo(
                    "Equipment Automation",
                    $"{equipment.AutomationTier} · +{FormatUiNumber(speedupPercent, "0.0")}% production speed");
                DrawWrappedFactoryStatus($"Work per product: {FormatUiNumber(efficiency * 100d, "0")}% of hand-built MD. This improves output within the same building; it does not enlarge its physical capacity.");
                if (!equipment.IsReady)
                    DrawWrappedFactoryStatus($"Equipment installation: {FormatUiInteger(equipment.InstallationMonthsRemaining)} months remaining. This line cannot use its budget yet.");
                else if (BuildProductionCatalog(false, true).TryGetValue(equipment.DesignId, out FactoryAircraftTypeCatalogItem item))
                {
                    // Per-aircraft work after automation, as production spends it.
                    DrawFactoryCapacityInfo("Work per Aircraft", FormatUiNumber(_productionFactory.GetUnitManDays(item, equipment.AutomationTier), "0.0") + " MD / aircraft");
                    DrawFactoryCapacityInfo("Before Support Allocation", FormatUiInteger(_productionFactory.GetMaximumMonthlyOutput(factory.FactoryId, BuildProductionCatalog(false, true))) + " aircraft / month");
                    DrawWrappedFactoryStatus("Output is a work-budget estimate, not a delivery guarantee. Service priorities, production targets and existing work in progress determine completed units.");
                }
            }
            if (_lastFactoryReport?.LineReports.FirstOrDefault(line => line.FactoryId == factory.FactoryId) is LineProductionReport report)
            {
                double allocated = _productionFactory.GetMonthlyAllocatedManDays(factory.FactoryId);
                // Support work is whatever was allocated beyond the MD used on aircraft and
                // engines, never below zero.
                double support = Math.Max(0d, allocated - report.UsedManDays);
                DrawFactoryCapacityInfo("Last Processed Month", FormatUiNumber(report.UsedManDays, "0.0") + " aircraft/engine MD + " + FormatUiNumber(support, "0.0") + " support MD");
                if (report.CarryOverManDays > 0d)
                    DrawFactoryCapacityInfo("Aircraft Work in Progress", FormatUiNumber(report.CarryOverManDays, "0.0") + " MD already worked");
            }
            DrawWrappedFactoryStatus("Aircraft and parts use the slider shares while both need production. When either target is reached, all remaining capacity transfers to the other category. Production stops at warehouse targets.");
            DrawFactoryExpansionControls(factory);
        }
        void DrawFactoryExpansionControls(FactorySiteState factory)
        {
            if (_productionFactory == null) return;
            DrawModernSectionHeader("Building Expansion");

            if (factory.ExpansionMonthsRemaining > 0)
            {
                // Shows the next size up, capped at Large.
                FactoryBuildingSize target = (FactoryBuildingSize)Math.Min((int)FactoryBuildingSize.Large, (int)factory.BuildingSize + 1);
                DrawWrappedFactoryStatus($"Expanding to {target} · {FormatUiInteger(factory.ExpansionMonthsRemaining)} months remaining. Production and support work are paused here until completion; property maintenance continues.");
                return;
            }
            if (factory.BuildingSize == FactoryBuildingSize.Large)
            {
                DrawWrappedFactoryStatus("Maximum building size reached. Build another factory for additional physical capacity.");
                return;
            }

            FactoryBuildingSize next = (FactoryBuildingSize)((int)factory.BuildingSize + 1);
            // A migrated allowance larger than the standard next size is kept, so expansion never
            // shows a lower capacity.
            double nextCapacity = Math.Max(factory.LegacyCapacityMd, FactoryBalance.GetBuildingCapacityManDays(next));
            // Cost and duration depend on the current size, not the target size.
            double expansionCost = FactoryBalance.GetExpansionCost(factory.BuildingSize);
            int months = FactoryBalance.GetExpansionMonths(factory.BuildingSize);
            DrawFactoryCapacityInfo($"Expand to {next}", $"{FormatUiNumber(nextCapacity, "0")} MD / month · {FormatCurrency(expansionCost)}");
            DrawFactoryCapacityInfo("After Expansion Upkeep", FormatCurrency(FactoryBalance.GetBuildingMonthlyMaintenance(next)) + " / month");
            DrawWrappedFactoryStatus($"Expansion takes {FormatUiInteger(months)} months and pauses all production and support work at this factory. Property maintenance continues during construction.");
            if (nextCapacity <= factory.BuildingCapacityManDays)
                DrawWrappedFactoryStatus("This migrated factory already has at least the next size's capacity allowance. Expansion changes its standard building size and upkeep without increasing its current effective MD limit.");

            bool enabled = GUI.enabled;
            // Any installed equipment blocks expansion, since it fits only its original building
            // size.
            bool hasInstalledEquipment = _productionFactory.GetEquipmentForFactory(factory.FactoryId) != null;
            if (hasInstalledEquipment)
                GUILayout.Label("Move equipment to the depot before expansion. Equipment only fits its original building size.");
            GUI.enabled = enabled && factory.IsOperational && !hasInstalledEquipment && _accountingSystem != null && _accountingSystem.Cash >= expansionCost;
            // Cash is checked again here and the charged amount comes back from the call; the
            // booking uses the months remaining after the expansion starts.
            if (PlannerPrimaryButton("aircraft.expand", $"Expand to {next} — {FormatCurrency(expansionCost)}", GUILayout.Height(30f)) && _accountingSystem != null)
                if (_productionFactory.TryStartFactoryExpansion(factory.FactoryId, _accountingSystem.Cash, out double paid, out string expansionMessage))
                {
                    BookBuildingExpansion(engine: false, factory.FactoryId, paid, factory.ExpansionMonthsRemaining);
                    _factoryForecastCacheKey = string.Empty;
                    _factoryActionMessage = expansionMessage;
                }
                else _factoryActionMessage = expansionMessage;
            GUI.enabled = enabled;
            if (_accountingSystem != null && _accountingSystem.Cash < expansionCost) GUILayout.Label("Additional cash needed: " + FormatCurrency(expansionCost - _accountingSystem.Cash));
        }
        static void DrawFactoryCapacityInfo(string label, string value)
        {
            DrawWrappedFactoryStatus(label + ": " + value);
        }

        void RecordFactoryControl(string id)
        {
            // Rects are recorded only on Repaint, when layout positions are final; they are
            // converted to screen space so they can be matched outside this GUI group.
            if (Event.current.type != EventType.Repaint) return;
            Rect rect = GUILayoutUtility.GetLastRect();
            rect.position = GUIUtility.GUIToScreenPoint(rect.position);
            _factoryPlannerControlRects[id] = rect;
            _factoryPlannerControlEnabled[id] = GUI.enabled;
        }
        bool PlannerButton(string id, string label, params GUILayoutOption[] options)
        {
            bool clicked = GUILayout.Button(label, ModernStyle("WT Secondary Button"), options);
            RecordFactoryControl(id);
            return clicked;
        }
        int DrawFactoryPartsAllocation(string id, int percent, double availableManDays)
        {
            GUILayout.Label($"Parts share: {percent}% · Whole machines share: {100 - percent}%");
            float selected = GalviVoSlider.Layout(percent, 1f, 100f);
            // Slider value is rounded and kept between 1 and 100, so parts always get at least 1%
            // and whole machines at most 99%.
            int next = Mathf.Clamp(Mathf.RoundToInt(selected), 1, 100);
            RecordFactoryControl(id);
            DrawWrappedFactoryStatus(
                $"Parts reserve: {FormatUiNumber(availableManDays * next / 100d, "0")} MD/month. When either category reaches its target, unused capacity transfers to the other. Only work needed for the remaining targets is used. Changes apply to the next unprocessed month.");
            return next;
        }
        int DrawFactoryAutomationChoice(string id, int tier, bool confirmed)
        {
            string[] labels = { "Hand", "Jigs", "Mechanized", "Automated", "Sophisticated" };
            // Out-of-range tiers are clamped so the labels index stays valid.
            tier = Mathf.Clamp(tier, 0, labels.Length - 1);
            if (confirmed)
            {
                DrawModernInfoRow("Installed Automation", labels[tier]);
                RecordFactoryControl(id + ".current");
                return tier;
            }
            GUILayout.Label("Automation");
            GUILayout.BeginHorizontal();
            int next = DrawPlannerTabs(id, tier, labels);
            GUILayout.EndHorizontal();
            return next;
        }
        bool PlannerPrimaryButton(string id, string label, params GUILayoutOption[] options)
        {
            bool clicked = GUILayout.Button(label, ModernStyle("WT Primary Button"), options);
            RecordFactoryControl(id);
            return clicked;
        }
        bool PlannerDangerButton(string id, string label, params GUILayoutOption[] options)
        {
            bool clicked = DrawModernDangerButton(label, options);
            RecordFactoryControl(id);
            return clicked;
        }
        int DrawPlannerTabs(string id, int selected, string[] labels, float fixedWidth = 0f)
        {
            // An out-of-range selection is clamped for the return value, while the toggles compare
            // against the original value.
            int result = Mathf.Clamp(selected, 0, labels.Length - 1);
            for (int index = 0; index < labels.Length; index++)
            {
                bool checkedNow = fixedWidth > 0f
                    ? GUILayout.Toggle(index == selected, labels[index], GUI.skin.button, GUILayout.Width(fixedWidth), GUILayout.Height(30f))
                    : GUILayout.Toggle(index == selected, labels[index], GUI.skin.button, GUILayout.ExpandWidth(true), GUILayout.Height(32f));
                RecordFactoryControl(id + ":" + index);
                // Only a toggle switched on at a new index changes the result; clicking the
                // selected tab off leaves the selection unchanged.
                if (checkedNow && index != selected) result = index;
            }
            return result;
        }
        int DrawFactoryChoice(string id, string label, int selected, string[] choices)
        {
            // With no choices, 0 is returned and no controls are drawn.
            if (choices.Length == 0) { GUILayout.Label(label + ": no available options"); return 0; }
            selected = Mathf.Clamp(selected, 0, choices.Length - 1);
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, GUILayout.Width(140f));
            // Adding choices.Length before the modulo keeps the index non-negative, so previous
            // from 0 wraps to the last choice.
            if (PlannerButton(id + ".previous", "◀", GUILayout.Width(34f), GUILayout.Height(29f))) selected = (selected + choices.Length - 1) % choices.Length;
            // The open list is tracked by id, so only one dropdown is open at a time; pressing it
            // again closes it.
            if (PlannerButton(id + ".open", choices[selected] + "  ▾", GUILayout.Height(29f))) _factoryChoiceOpen = _factoryChoiceOpen == id ? string.Empty : id;
            if (PlannerButton(id + ".next", "▶", GUILayout.Width(34f), GUILayout.Height(29f))) selected = (selected + 1) % choices.Length;
            GUILayout.EndHorizontal();
            if (_factoryChoiceOpen == id)
            {
                // The list is 32 px per option plus 12, capped at 180 px; longer lists scroll.
                _factoryChoiceScroll = GUILayout.BeginScrollView(_factoryChoiceScroll, GUILayout.Height(Mathf.Min(180f, choices.Length * 32f + 12f)));
                for (int index = 0; index < choices.Length; index++)
                    if (PlannerButton(id + ".option:" + index, choices[index], GUILayout.Height(28f))) { selected = index; _factoryChoiceOpen = string.Empty; }
                GUILayout.EndScrollView();
            }
            return selected;
        }
        bool TryQuoteFactoryFinancing(bool engine, FactoryBuildingSize size, out LoanOffer offer, out string message)
        {
            offer = null;
            if (_accountingSystem == null || _productionFactory == null) { message = "Factory financing is not initialized."; return false; }
            // Engine factories cost half the building's construction price.
            double price = FactoryBalance.GetConstructionCost(size) * (engine ? 0.5 : 1d);
            LoanCreditAssessment assessment = _loanPortfolio.CalculateCreditAssessment(BuildLoanFinancialContext());
            // Financing is requested for 90% of the price.
            if (!_loanPortfolio.TryBuildFactoryConstructionOffer(price * 0.9, assessment, out offer, out message) || offer == null) return false;
            // Cash needed now is the part of the price not covered by the principal plus the
            // origination fee.
            double upfront = price - offer.Principal + offer.OriginationFee;
            if (_accountingSystem.Cash < upfront)
            {
                message = "Additional cash needed for deposit and loan fee: " + FormatCurrency(upfront - _accountingSystem.Cash);
                return false;
            }
            message = "90% construction financing is available.";
            return true;
        }
        void DrawFactoryFinancing(bool engine, FactoryBuildingSize size, string buildKey)
        {
            bool available = TryQuoteFactoryFinancing(engine, size, out LoanOffer offer, out string message);
            bool enabled = GUI.enabled;
            GUI.enabled = enabled & available;
            // The finance control id reuses buildKey with its leading "build." removed, so
            // buildKey must start with that prefix.
            if (PlannerButton("finance." + buildKey.Substring("build.".Length), "FINANCOVAT — 90 %", GUILayout.Height(34f))) StartFinancedFactoryConstruction(engine, size);
            GUI.enabled = enabled;
            if (offer != null)
            {
                // Price is recomputed the same way as in the quote so the shown deposit matches
                // the cash check.
                double price = FactoryBalance.GetConstructionCost(size) * (engine ? 0.5 : 1d);
                DrawWrappedFactoryStatus($"Deposit 10%: {FormatCurrency(price - offer.Principal)} · fee: {FormatCurrency(offer.OriginationFee)}");
                DrawWrappedFactoryStatus($"Loan: {FormatCurrency(offer.Principal)} · 10 years · APR {FormatUiNumber(offer.AnnualInterestRate * 100d, "0.00")}% · {FormatCurrency(offer.ScheduledMonthlyPayment)}/month · 2 pp below standard");
                // The first payment date falls after the construction period for this size.
                DrawWrappedFactoryStatus($"First payment: {FormatSimulationDate(_currentDate.AddMonths(FactoryBalance.GetConstructionMonths(size)))}; no installments or accrued interest during construction.");
            }
            if (!available) DrawWrappedFactoryStatus(message);
        }
    }
}
