/*
 * Draws IMGUI screens for the launch runner: an in-service maintenance summary for a set of
 * aircraft designs or one engine variant, the main menu with its continue, campaign and
 * new-company cards, and themed widget helpers that the other draw methods share. The maintenance
 * summary filters fleet cohorts, condenses them through MaintenancePresentation and prints value
 * ranges. In the design view it can also plot a support forecast, which is cached in instance
 * fields and shown or hidden by pinned and hovered state kept across IMGUI events. Every widget
 * fetches its style by name from GalviVoUiTheme. Section headers and several explanatory labels
 * are suppressed while s_unifiedMachineReportDepth is positive.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Research;
using GalviVo.Core.Simulation;
using GalviVo.Game.Save;
using GalviVo.Game.UI;

namespace GalviVo.Game.Launch
{
    /// <summary>
    /// Scene-free runtime bootstrap for playtests.
    /// Keeps all current systems playable until final scene/UI migration is in place.
    /// </summary>
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>Renders terms shared by an engine variant or one delivery batch.</summary>
        private void DrawMachineFleetMaintenanceSummary(string key, string[] designIds, bool engineView, string engineResearchId = null)
        {
            // In engine view a cohort matches when its offer's engine design id equals
            // engineResearchId. Otherwise it matches when its DesignId is in designIds. A null
            // designIds makes the comparison with true fail, so no cohorts match.
            FleetCohortSnapshot[] cohorts = _fleet.Cohorts.Where(c => engineView
                ? string.Equals(c.Offer.EngineMaintenance.EngineDesignId, engineResearchId, StringComparison.Ordinal)
                : designIds?.Any(id => string.Equals(id, c.DesignId, StringComparison.Ordinal)) == true).ToArray();
            // designIds is rebuilt from the matched cohorts, so in engine view the forecast later
            // covers every design that carries this engine. Requested ids with no cohort drop out.
            designIds = cohorts.Select(c => c.DesignId).Distinct(StringComparer.Ordinal).ToArray();
            int current = SimulationMonthId.FromDate(_currentDate).Value;
            var summary = MaintenancePresentation.Summarize(cohorts, designIds, current);
            int active = summary.ActiveAircraft, grounded = summary.GroundedAircraft;

            DrawModernSectionHeader("In-service Maintenance", $"Fleet registered since {FormatSimulationDate(_fleetRecordStartDate)}; earlier sales are not reconstructed.");
            // ActiveAircraft includes grounded aircraft, so the operating count is the difference:
            // 10 active with 3 grounded shows "7 / 3".
            DrawModernInfoRow("Aircraft in Operation / Grounded", $"{FormatUiInteger(active - grounded)} / {FormatUiInteger(grounded)}");
            if (engineView)
            {
                DrawModernInfoRow("Installed Engines in Operation", FormatUiInteger(summary.FlyingEngines));
                DrawModernInfoRow("Engines on Grounded Aircraft", FormatUiInteger(summary.GroundedEngines));
            }

            // With no active aircraft there is nothing to range over, so the method stops here.
            // The hint label is shown only when this summary is not nested inside a unified
            // report.
            if (active == 0)
            {
                if (s_unifiedMachineReportDepth == 0)
                    GUILayout.Label("No surviving delivered aircraft recorded for this design. Service terms will appear after delivery.");
                return;
            }
            // Intervals are converted to double because FormatValueRange is given double arrays
            // throughout.
            var intervals = summary.ServiceIntervalsHours.Select(h => (double)h).ToArray();
            DrawModernInfoRow("Agreed Main Service Interval", $"{FormatValueRange(intervals, "0")} h");
            if (cohorts.Length > 0)
            {
                if (!engineView)
                {
                    DrawModernInfoRow("Agreed Airframe Part Price", $"{FormatValueRange(cohorts.Select(c => c.Offer.SparePartUnitPrice).ToArray(), "0")} $ / part");
                    DrawModernInfoRow("Airframe Parts Cost / Cycle", $"{FormatValueRange(cohorts.Select(c => c.Offer.ServicePricePerEvent).ToArray(), "0")} $ / aircraft");
                    // Spare parts are summed once per distinct design, so several batches of the
                    // same design do not count its stock twice. The row is skipped when there is
                    // no production factory.
                    if (_productionFactory != null) DrawModernInfoRow("Shared Airframe Parts in Stock", FormatUiInteger(cohorts.Select(c => c.DesignId).Distinct(StringComparer.Ordinal).Sum(_productionFactory.GetAirframeSparePartUnits)));
                }
                var engines = cohorts.Select(c => c.Offer.EngineMaintenance).ToArray();
                DrawModernInfoRow("Engine Service Interval", $"{FormatValueRange(engines.Select(e => (double)e.ServiceIntervalHours).ToArray(), "0")} h");
                DrawModernInfoRow("Engine Replacement Life", $"{FormatValueRange(engines.Select(e => (double)e.ReplacementLifeHours).ToArray(), "0")} h");
                DrawModernInfoRow("Agreed Engine Part Price", $"{FormatValueRange(engines.Select(e => e.PartUnitPrice).ToArray(), "0")} $ / part");
                DrawModernInfoRow("Agreed Replacement Engine Price", $"{FormatValueRange(engines.Select(e => e.ReplacementUnitPrice).ToArray(), "0")} $ / engine");
                // Stock is summed per distinct parts group, so engine variants sharing a group are
                // counted once. The next row does the same per exact engine design.
                DrawModernInfoRow("Shared Engine Parts in Stock", FormatUiInteger(engines.Select(e => e.PartsGroupId).Distinct(StringComparer.Ordinal).Sum(_engineManufacturing.GetPartUnits)));
                DrawModernInfoRow("Exact-version Replacement Engines", FormatUiInteger(engines.Select(e => e.EngineDesignId).Distinct(StringComparer.Ordinal).Sum(_engineManufacturing.GetEngineUnits)));
            }
            if (s_unifiedMachineReportDepth == 0)
                GUILayout.Label("Ranges cover surviving delivery batches, including grounded aircraft. Frozen engine and airframe terms remain attached to each delivery.");
            // The warranty button and chart appear only in the top-level design view.
            if (engineView || s_unifiedMachineReportDepth > 0) return;
            int expiry = summary.LatestSupportEndMonth;
            // Clicking toggles the pin for this summary. Clicking while it is pinned clears it to
            // empty, otherwise this key replaces any other summary's pin.
            if (GUILayout.Button(new GUIContent(expiry < 0 ? "No current warranty reputation period" : "Warranty Reputation Period Through " + FormatFleetMonth(expiry), "Hover to show the combined support timeline; click to pin or close it."))) _pinnedMaintenanceSummary = _pinnedMaintenanceSummary == key ? string.Empty : key;
            // The show or hide decision is made only during the Layout event, so Layout and the
            // following Repaint emit the same GUILayout controls. Changing it between them would
            // put the layout groups out of step.
            if (Event.current.type == EventType.Layout) _drawMaintenanceChart = _pinnedMaintenanceSummary == key || _hoveredMaintenanceSummary == key;
            // Hover is tested during Repaint, where GetLastRect holds the button's real rect. The
            // result takes effect at the next Layout event.
            if (Event.current.type == EventType.Repaint) _hoveredMaintenanceSummary = GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition) ? key : string.Empty;
            if (expiry >= 0) GUILayout.Label($"Next expiry {FormatFleetMonth(summary.NextSupportEndMonth)} • {summary.GuaranteedAircraft} aircraft • {summary.GuaranteedContracts} contracts");
            if (!_drawMaintenanceChart) return;
            // The span runs from the current month to the latest support end inclusive, clamped to
            // 12..2400 months. With current 500 and expiry 530 it is 31; with no warranty (expiry
            // -1) it becomes 12.
            int months = System.Math.Min(2400, System.Math.Max(12, expiry - current + 1));
            // Cache key covers the summary key, current month, span and each cohort's id, quantity
            // and grounded flag, so the forecast is rebuilt only when one of these changes, not
            // on every IMGUI event.
            string chartKey = key + ":" + current + ":" + months + ":" + string.Join(";", cohorts.Select(c => c.CohortId + "=" + c.ActiveCount + "/" + c.Grounded));
            if (_maintenanceChartCacheKey != chartKey)
            {
                // Fresh zeroed arrays are allocated on each rebuild, so totals from a previous key
                // never carry over.
                _maintenanceGuaranteedUnits = new int[months];
                _maintenanceActiveUnits = new int[months];
                foreach (string designId in designIds.Distinct(StringComparer.Ordinal))
                {
                    var forecast = _fleet.GetSupportForecast(designId, _currentDate, months);
                    // A forecast shorter than the span leaves the remaining months at zero.
                    for (int i = 0; i < System.Math.Min(months, forecast.Count); i++)
                    {
                        _maintenanceGuaranteedUnits[i] += forecast[i].GuaranteedUnits;
                        _maintenanceActiveUnits[i] += forecast[i].ActiveUnits;
                    }
                }
                _maintenanceChartCacheKey = chartKey;
            }
            int[] guaranteed = _maintenanceGuaranteedUnits, forecastActiveUnits = _maintenanceActiveUnits;
            Rect chart = GUILayoutUtility.GetRect(100, 100, GUILayout.ExpandWidth(true));
            DrawRect(chart, new Color(0.035f,0.07f,0.105f));
            // Forcing the maximum to at least 1 prevents division by zero in ChartPoint when every
            // value is zero.
            int maximum = System.Math.Max(1, System.Math.Max(guaranteed.Max(), forecastActiveUnits.Max()));
            // Maps a month index to x and a count to y, inset 18 px on each side, with larger
            // counts drawn higher. For a chart 236 wide and 12 months, i = 11 gives x + 18 + 200 =
            // x + 218.
            Vector2 ChartPoint(int i, int v) => new Vector2(chart.x+18+(chart.width-36)*i/System.Math.Max(1,months-1), chart.yMax-18-(chart.height-36)*v/maximum);
            // Each pass draws the segments from month i-1 to month i for both series. When months
            // is 1 no line is drawn.
            for (int i=1;i<months;i++) {
                DrawLine(ChartPoint(i-1,guaranteed[i-1]), ChartPoint(i,guaranteed[i]), new Color(.4f,.7f,1f), 2);
                DrawLine(ChartPoint(i-1,forecastActiveUnits[i-1]), ChartPoint(i,forecastActiveUnits[i]), new Color(.5f,.85f,.6f), 2);
            }
            GUILayout.Label($"{FormatFleetMonth(current)} → {FormatFleetMonth(current+months-1)} • Blue: guaranteed aircraft; green: forecast before accidents. Scale 0–{maximum} aircraft.");
        }

        /// <summary>Returns a staged MirabexUI style for compatibility with existing GUI calls.</summary>
        private static GUIStyle ModernStyle(string name)
        {
            // Style lookup is delegated by name to the theme.
            return GalviVoUiTheme.GetStyle(name);
        }

        /// <summary>Draws the modern full-screen menu without changing IMGUI input handling.</summary>
        private void DrawModernIntroScreen(Vector2 virtualScreenSize)
        {
            DrawIntroBackground(virtualScreenSize);
            // The panel is capped at 700 by 680 and keeps at least a 16 px margin on every side of
            // the virtual screen.
            float panelWidth = Mathf.Min(700f, virtualScreenSize.x - 32f);
            float panelHeight = Mathf.Min(680f, virtualScreenSize.y - 32f);
            float x = (virtualScreenSize.x - panelWidth) * 0.5f;
            // The panel is centred and then shifted 52 px down, clamped so a 16 px margin remains.
            // Because the height already leaves 32 px free, the clamp range is valid. At 1080
            // tall: (1080 - 680) / 2 + 52 = 252, which lies within 16..384.
            float y = Mathf.Clamp((virtualScreenSize.y - panelHeight) * 0.5f + 52f, 16f, virtualScreenSize.y - panelHeight - 16f);
            Rect panel = new Rect(x, y, panelWidth, panelHeight);
            GameSaveSlotEntry continueEntry;
            // A save counts only when the lookup succeeds and also returns a non-null entry.
            bool hasContinueSave = TryGetContinueSave(out continueEntry) && continueEntry != null;
            // The logo is drawn before the area begins, positioned relative to the panel rect.
            DrawIntroLogo(virtualScreenSize, panel);

            GUILayout.BeginArea(panel, ModernStyle("WT Page Header"));
            // The scroll offset is stored in a field so it persists from frame to frame.
            _introMenuScroll = GUILayout.BeginScrollView(_introMenuScroll);

            GUILayout.Label("MAIN MENU", ModernStyle("WT Muted Label"));
            if (_saveStorageError != null)
            {
                DrawError(_saveStorageError);
            }

            GUILayout.Label("GalviVo", ModernStyle("WT Page Title"));
            GUILayout.Label("Continue your company or begin a new aviation era.", ModernStyle("WT Page Subtitle"));
            GUILayout.Space(8f);
            DrawIntroContinueCard(hasContinueSave ? continueEntry : null);

            DrawModernSectionHeader("New Game", "Choose a campaign before naming your company.");
            // Each campaign card gets half of the panel width minus 58 px, but never less than
            // 220: a 700 px panel gives 321.
            float campaignWidth = Mathf.Max(220f, (panelWidth - 58f) * 0.5f);
            GUILayout.BeginHorizontal();
            DrawIntroCampaignCard(0, "Historical Campaign", "1946 START", "Begin after the war. Technologies, aircraft markets and historical events unlock over time.", campaignWidth);
            GUILayout.Space(6f);
            DrawIntroCampaignCard(1, "Modern Campaign", "2020 START", "Begin in the modern era with the contemporary technology timeline already available.", campaignWidth);
            GUILayout.EndHorizontal();
            // The company-name card appears only once a campaign index of zero or above has been
            // selected.
            if (_selectedIntroCampaignIndex >= 0) DrawIntroNewCompanyCard();

            GUILayout.Space(8f);
            GUILayout.BeginHorizontal();
            if (DrawModernSecondaryButton("Options", GUILayout.Height(34)))
            {
                OpenOptionsMenu();
            }
            if (DrawModernSecondaryButton("Exit", GUILayout.Height(34)))
            {
                Application.Quit();
            }
            GUILayout.EndHorizontal();

            // The initialization hint is shown only when initialization has not completed and an
            // error message exists.
            if (!_initialized && !string.IsNullOrWhiteSpace(_initError))
            {
                GUILayout.Space(6f);
                DrawError("Initialization failed. Use Retry Initialization in gameplay view or fix project data paths.");
            }

            GUILayout.Space(8f);
            DrawBuildManifestSummary();
            // These End calls must close BeginScrollView and BeginArea in reverse order.
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }

        private void DrawIntroContinueCard(GameSaveSlotEntry continueEntry)
        {
            // The card is drawn in the highlighted style only when a save exists.
            BeginModernCard(continueEntry != null);
            if (continueEntry == null)
            {
                GUILayout.Label("No saved company", ModernStyle("WT Card Header"));
                GUILayout.Label("Start a new campaign below. Your most recently played company will appear here.", ModernStyle("WT Muted Label"));
            }
            else
            {
                // The title falls back to the company name when the slot name is blank.
                string title = string.IsNullOrWhiteSpace(continueEntry.SlotName) ? continueEntry.CompanyName : continueEntry.SlotName;
                // Only a type equal to "autosave", ignoring case, is labelled as an autosave; any
                // other value is shown as a manual save.
                string kind = string.Equals(continueEntry.Type, "autosave", StringComparison.OrdinalIgnoreCase) ? "AUTOSAVE" : "MANUAL SAVE";
                GUILayout.BeginHorizontal();
                GUILayout.Label(title, ModernStyle("WT Card Header"));
                GUILayout.FlexibleSpace();
                DrawModernBadge("LAST PLAYED", ModernUiTone.Success);
                GUILayout.EndHorizontal();
                GUILayout.Label(continueEntry.CompanyName + "  •  " + kind + "  •  Saved " + continueEntry.CreatedAtIso, ModernStyle("WT Muted Label"));
            }
            GUILayout.Space(5f);
            GUILayout.BeginHorizontal();
            // GUI.enabled is saved and restored so that disabling Continue neither leaks into
            // later controls nor overrides a disabled state set by a caller.
            bool wasEnabled = GUI.enabled;
            GUI.enabled = wasEnabled && continueEntry != null;
            if (DrawModernPrimaryButton("Continue", GUILayout.Height(36)))
            {
                ContinueLastPlayedSave();
            }
            GUI.enabled = wasEnabled;
            if (DrawModernSecondaryButton("Load another save", GUILayout.Height(36)))
            {
                _runtimeScreen = RuntimeScreen.LoadMenu;
            }
            GUILayout.EndHorizontal();
            EndModernCard();
        }

        private void DrawIntroCampaignCard(int campaignIndex, string title, string badge, string description, float width)
        {
            bool selected = _selectedIntroCampaignIndex == campaignIndex;
            GUILayout.BeginVertical(ModernStyle(selected ? "WT Selected Card" : "WT Card"), GUILayout.Width(width), GUILayout.MinHeight(142f));
            GUILayout.BeginHorizontal();
            GUILayout.Label(title, ModernStyle("WT Card Header"));
            GUILayout.FlexibleSpace();
            DrawModernBadge(badge, selected ? ModernUiTone.Accent : ModernUiTone.Neutral);
            GUILayout.EndHorizontal();
            GUILayout.Label(description, ModernStyle("WT Muted Label"));
            GUILayout.FlexibleSpace();
            string buttonLabel = selected ? "Selected" : "Choose campaign";
            // A selected card shows a primary button, and clicking it only re-assigns the same
            // index.
            if ((selected ? DrawModernPrimaryButton(buttonLabel, GUILayout.Height(32f)) : DrawModernSecondaryButton(buttonLabel, GUILayout.Height(32f))))
            {
                _selectedIntroCampaignIndex = campaignIndex;
            }
            GUILayout.EndVertical();
        }

        private void DrawIntroNewCompanyCard()
        {
            // Index 0 is the historical campaign; any other selected index starts the modern one.
            bool historical = _selectedIntroCampaignIndex == 0;
            BeginModernCard(true);
            GUILayout.Label(historical ? "Start Historical Campaign" : "Start Modern Campaign", ModernStyle("WT Card Header"));
            // DrawText returns the edited value on each frame, so the name is written back
            // immediately.
            _playerCompanyName = DrawText("Company Name", _playerCompanyName);
            bool wasEnabled = GUI.enabled;
            // Start stays disabled until the company name contains non-whitespace text.
            GUI.enabled = wasEnabled && !string.IsNullOrWhiteSpace(_playerCompanyName);
            if (DrawModernPrimaryButton(historical ? "Start in 1946" : "Start in 2020", GUILayout.Height(38f)))
            {
                if (historical)
                {
                    StartNewGameFromMenu();
                }
                else
                {
                    // The modern start passes an explicit date of month 1 in
                    // ModernCampaignStartYear, along with a status message. The historical start
                    // uses the parameterless overload.
                    StartNewGameFromMenu(new SimulationDate(ModernCampaignStartYear, 1), "Modern 2020 campaign started.");
                }
            }
            GUI.enabled = wasEnabled;
            EndModernCard();
        }

        private static void DrawModernPageHeader(string title, string subtitle, string badge = null, ModernUiTone badgeTone = ModernUiTone.Accent)
        {
            GUILayout.BeginVertical(ModernStyle("WT Page Header"));
            GUILayout.BeginHorizontal();
            GUILayout.Label(title, ModernStyle("WT Page Title"));
            // The flexible space pushes the badge to the right edge only when a badge is given.
            if (!string.IsNullOrWhiteSpace(badge))
            {
                GUILayout.FlexibleSpace();
                DrawModernBadge(badge, badgeTone);
            }
            GUILayout.EndHorizontal();
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                GUILayout.Label(subtitle, ModernStyle("WT Page Subtitle"));
            }
            GUILayout.EndVertical();
            GUILayout.Space(6f);
        }

        /// <summary>Draws a modern section heading with optional supporting text.</summary>
        private static void DrawModernSectionHeader(string title, string subtitle = null)
        {
            // While a unified machine report is being drawn, headers are omitted so nested
            // sections stay compact.
            if (s_unifiedMachineReportDepth > 0)
            {
                return;
            }

            GUILayout.Space(5f);
            GUILayout.Label(title, ModernStyle("WT Section Header"));
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                GUILayout.Label(subtitle, ModernStyle("WT Muted Label"));
            }
        }

        /// <summary>Starts a modern elevated card.</summary>
        private static void BeginModernCard(bool selected = false)
        {
            // Must be paired with EndModernCard, or the GUILayout vertical group stays open.
            GUILayout.BeginVertical(ModernStyle(selected ? "WT Selected Card" : "WT Card"));
        }

        /// <summary>Ends the current modern elevated card.</summary>
        private static void EndModernCard()
        {
            GUILayout.EndVertical();
        }

        /// <summary>Draws a borderless status badge.</summary>
        private static void DrawModernBadge(string text, ModernUiTone tone)
        {
            GUILayout.Label(text, ModernStyle(ResolveModernBadgeStyleName(tone)), GUILayout.ExpandWidth(false));
        }

        private static string ResolveModernBadgeStyleName(ModernUiTone tone)
        {
            // Accent and any tone not listed here fall through to the accent badge style.
            switch (tone)
            {
                case ModernUiTone.Success:
                    return "WT Success Badge";
                case ModernUiTone.Warning:
                    return "WT Warning Badge";
                case ModernUiTone.Danger:
                    return "WT Danger Badge";
                case ModernUiTone.Neutral:
                    return "WT Neutral Badge";
                default:
                    return "WT Accent Badge";
            }
        }

        /// <summary>Draws the primary action button using the modern style.</summary>
        private static bool DrawModernPrimaryButton(string label, params GUILayoutOption[] options)
        {
            // The return value is true only for the event in which the button is clicked.
            return GUILayout.Button(label, ModernStyle("WT Primary Button"), options);
        }

        /// <summary>Draws a subdued secondary action button.</summary>
        private static bool DrawModernSecondaryButton(string label, params GUILayoutOption[] options)
        {
            return GUILayout.Button(label, ModernStyle("WT Secondary Button"), options);
        }

        /// <summary>Draws a destructive action button.</summary>
        private static bool DrawModernDangerButton(string label, params GUILayoutOption[] options)
        {
            return GUILayout.Button(label, ModernStyle("WT Danger Button"), options);
        }

        /// <summary>Draws a modern key-performance tile.</summary>
        private static void DrawModernKpi(string label, string value, string delta = null, ModernUiTone deltaTone = ModernUiTone.Neutral)
        {
            // The tile expands to share the row width but is never narrower than 150 px.
            GUILayout.BeginVertical(ModernStyle("WT KPI Card"), GUILayout.MinWidth(150f), GUILayout.ExpandWidth(true));
            GUILayout.Label(label, ModernStyle("WT KPI Label"));
            GUILayout.Label(value, ModernStyle("WT KPI Value"));
            if (!string.IsNullOrWhiteSpace(delta))
            {
                DrawModernBadge(delta, deltaTone);
            }
            GUILayout.EndVertical();
        }

        /// <summary>
        /// Draws compact, independently sized designer summary tiles.  Using explicit
        /// application-owned rects instead of GUILayout.Width values keeps tile width
        /// and vertical extent deterministic across screens and window sizes.
        /// </summary>
        private static void DrawModernKpiRow(params ModernKpiItem[] items)
        {
            // An empty or null item list returns before reserving any row space.
            if (items == null || items.Length == 0)
            {
                return;
            }

            // Rows grow from 88 to 110 px when any item has a delta badge, so every tile in the
            // row keeps the same height.
            float height = items.Any(item => !string.IsNullOrWhiteSpace(item.Delta)) ? 110f : 88f;
            Rect row = GUILayoutUtility.GetRect(1f, height, GUILayout.ExpandWidth(true));
            float gap = 6f;
            // Tile width is the row width minus the gaps, divided by the item count: 600 px with 3
            // items gives (600 - 12) / 3 = 196.
            float tileWidth = Mathf.Max(1f, (row.width - gap * (items.Length - 1)) / items.Length);
            GUIStyle cardStyle = ModernStyle("WT Designer KPI Card");

            for (int i = 0; i < items.Length; i++)
            {
                ModernKpiItem item = items[i];
                Rect tile = new Rect(row.x + (tileWidth + gap) * i, row.y, tileWidth, height);
                GUI.Box(tile, GUIContent.none, cardStyle);
                float labelWidth = Mathf.Max(1f, tile.width - 18f);
                float textX = tile.x + 9f;
                // An icon occupies 26 px plus an 8 px gap, so the text starts 34 px further right
                // and loses the same amount of width.
                if (item.Icon != ModernKpiIcon.None)
                {
                    DrawModernKpiIcon(new Rect(tile.x + 9f, tile.y + 16f, 26f, 26f), item.Icon, ResolveModernKpiIconColor(item.Icon));
                    textX += 34f;
                    labelWidth = Mathf.Max(1f, labelWidth - 26f - 8f);
                }
                // Label and value both get single-line styles fitted to the same text width, so
                // the value lines up under the label.
                GUIStyle labelStyle = CreateFittedSingleLineKpiStyle("WT Designer KPI Label", item.Label, labelWidth, 8);
                GUIStyle valueStyle = CreateFittedSingleLineKpiStyle("WT Designer KPI Value", item.Value, labelWidth, 12);
                GUI.Label(new Rect(textX, tile.y + 10f, labelWidth, 18f), item.Label, labelStyle);
                GUI.Label(new Rect(textX, tile.y + 32f, labelWidth, 34f), item.Value, valueStyle);
                if (!string.IsNullOrWhiteSpace(item.Delta))
                {
                    // The badge style is copied before clipping and wrapping are changed, so the
                    // shared theme style is left untouched.
                    GUIStyle badgeStyle = new GUIStyle(ModernStyle(ResolveModernBadgeStyleName(item.DeltaTone)))
                    {
                        clipping = TextClipping.Clip,
                        wordWrap = false
                    };
                    // The delta sits at y + 76 with a height of 24, which ends within the 110 px
                    // tile used whenever a delta is present.
                    GUI.Label(new Rect(textX, tile.y + 76f, labelWidth, 24f), item.Delta, badgeStyle);
                }
            }
        }
    }
}
