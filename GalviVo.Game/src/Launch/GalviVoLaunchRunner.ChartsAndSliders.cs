/*
 * Draws Unity IMGUI controls for the launch runner: sign-colored currency rows, proportional bars,
 * a twelve-month income and expense chart with a profit/loss line, text fields and slider rows.
 * Each slider row pairs a slider with a text box and keeps per-key state across frames in
 * _doubleSliderInputBuffer and _doubleSliderHadFocus. That state keeps typed text while the box
 * has focus and applies it on Enter or when focus leaves. Text fields share two static fields that
 * follow a single left-button press from mouse down to mouse up. Every helper reads Event.current,
 * so it must run inside an OnGUI pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using GalviVo.Game.UI;
using GalviVo.Core.Accounting;
using GalviVo.Core.Airframes;
using GalviVo.Core.Engines;
using GalviVo.Core.Presentation;
using GalviVo.Core.Research;

namespace GalviVo.Game.Launch;

public sealed partial class GalviVoLaunchRunner : MonoBehaviour
{
    /// <summary>
    /// Draws one boxed row: the label at the report label width, then the amount at 180 pixels,
    /// green when zero or positive and red when negative.
    /// </summary>
    private static void DrawSignedCurrencyMetric(string label, double value)
    {
        GUILayout.BeginHorizontal(GUI.skin.box);
        GUILayout.Label(label, GUILayout.Width(ReportLabelColumnWidth));
        DrawSignedCurrencyInline(FormatCurrency(value), value, 180f);
        GUILayout.EndHorizontal();
    }

    private static void DrawSignedCurrencyInline(string text, double value, float width)
    {
        // GUI.color is saved and put back so the sign tint affects only this label and not the
        // controls drawn after it.
        var previousColor = GUI.color;
        GUI.color = value >= 0
            ? new Color(0.45f, 1f, 0.55f, 1f)
            : new Color(1f, 0.45f, 0.45f, 1f);
        GUILayout.Label(text, GUILayout.Width(width));
        GUI.color = previousColor;
    }

    /// <summary>
    /// Reserves a fixed 140 by 16 pixel track, then paints a fill in proportion to value over
    /// maxValue.
    /// </summary>
    private static void DrawHorizontalBar(double value, double maxValue, Color color)
    {
        var rect = GUILayoutUtility.GetRect(140f, 16f, GUILayout.Width(140f), GUILayout.Height(16f));
        DrawRect(rect, new Color(0.18f, 0.22f, 0.3f, 1f));
        // A maxValue below 1 is treated as 1, which avoids dividing by zero. For example, value 50
        // and maxValue 200 give a ratio of 0.25 and a fill 35 pixels wide; a negative value clamps
        // to 0 and only the track is drawn.
        var safeMax = Math.Max(maxValue, 1);
        var fillRatio = Mathf.Clamp01((float)(value / safeMax));
        if (fillRatio <= 0f)
        {
            return;
        }

        DrawRect(new Rect(rect.x, rect.y, rect.width * fillRatio, rect.height), color);
    }


    /// <summary>
    /// Each month gets a slot with an income bar rising from the zero line and a cost bar falling
    /// below it. A polyline through the monthly profit or loss is drawn on top of the bars.
    /// </summary>
    private static void DrawIncomeExpenseTimelineChart(IReadOnlyList<MonthlyAccountingSnapshot> history)
    {
        if (history.Count == 0)
        {
            GUILayout.Label("No monthly accounting history yet.");
            return;
        }

        // Only the last twelve snapshots are charted; with 15 entries, the first 3 are skipped.
        var recentHistory = history.Count <= 12
            ? history.ToArray()
            : history.Skip(Math.Max(0, history.Count - 12)).ToArray();

        var chartRect = GUILayoutUtility.GetRect(760f, 390f, GUILayout.ExpandWidth(true));
        DrawRect(chartRect, new Color(0.92f, 0.92f, 0.92f, 1f));

        // The scale is symmetric about zero and set by the largest of income, total costs and
        // absolute profit/loss across the shown months. history is known to be non-empty here, so
        // the default of 1 is a fallback only.
        var maxValue = recentHistory
            .Select(snapshot => Math.Max(snapshot.Income, Math.Max(snapshot.Costs.TotalCosts, Math.Abs(snapshot.MonthlyProfitLoss))))
            .DefaultIfEmpty(1)
            .Max();
        // The top of the axis is three "nice" steps. For example, a maximum of 7,400 gives 2,466.7
        // per step, which rounds up to 5,000, so scaleMax is 15,000. RoundUpToNiceStep never
        // returns less than its input, so every bar and point stays inside the plot.
        var stepValue = RoundUpToNiceStep(maxValue / 3d);
        // If every value is zero, the step is 1 and scaleMax is 3. The floor of 1 keeps
        // ValueToChartY from dividing by zero.
        var scaleMax = Math.Max(stepValue * 3d, 1d);
        var axisStyle = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleRight,
            clipping = TextClipping.Clip,
            wordWrap = false,
        };
        axisStyle.normal.textColor = new Color(0.35f, 0.35f, 0.35f, 1f);
        // There are five grid lines, at the full and half scale above and below zero, plus the
        // zero line itself.
        var axisValues = new[] { scaleMax, scaleMax * 0.5, 0d, -scaleMax * 0.5, -scaleMax };
        var axisLabels = axisValues.Select(FormatFinanceAxisValue).ToArray();
        // The axis column is as wide as its widest label, but no less than 60 pixels and no more
        // than 30% of the chart width.
        var axisWidth = Mathf.Clamp(axisLabels.Select(label => axisStyle.CalcSize(new GUIContent(label)).x).DefaultIfEmpty(60f).Max(), 60f, chartRect.width * 0.30f);
        var axisOffsetX = axisWidth + 16f;
        // The plot leaves 42 pixels at the top for the year and the legend, 44 pixels at the
        // bottom for the month labels and a 20 pixel right margin.
        var plotRect = new Rect(
            chartRect.x + axisOffsetX,
            chartRect.y + 42f,
            chartRect.width - axisOffsetX - 20f,
            chartRect.height - 86f);

        var monthStyle = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.UpperCenter,
            fontStyle = FontStyle.Bold,
        };
        monthStyle.normal.textColor = new Color(0.36f, 0.36f, 0.36f, 1f);
        var yearStyle = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleLeft,
            fontStyle = FontStyle.Bold,
        };
        yearStyle.normal.textColor = new Color(0.45f, 0.45f, 0.45f, 1f);

        // Draw axis and horizontal grid lines
        for (var i = 0; i < axisValues.Length; i++)
        {
            var value = axisValues[i];
            var y = ValueToChartY(value);
            // The zero line is found with a small tolerance and drawn darker and 2 pixels thick so
            // it stands out from the grey grid.
            var isZeroLine = Math.Abs(value) <= 0.001;
            var gridColor = isZeroLine ? new Color(0.06f, 0.06f, 0.06f, 1f) : new Color(0.8f, 0.8f, 0.8f, 1f);
            var gridHeight = isZeroLine ? 2f : 1f;
            DrawRect(new Rect(plotRect.x, y - gridHeight * 0.5f, plotRect.width, gridHeight), gridColor);
            GUI.Label(new Rect(chartRect.x + 4f, y - 10f, axisWidth, 20f), axisLabels[i], axisStyle);
        }

        // The first and last entries bound the window. The label shows one year, or a "first-last"
        // range when the twelve months cross a year boundary.
        var firstYear = recentHistory[0].Date.Year;
        var lastYear = recentHistory[^1].Date.Year;
        var yearDisplay = firstYear == lastYear
            ? firstYear.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : string.Format("{0}-{1}", firstYear, lastYear);
        GUI.Label(new Rect(plotRect.x + 2f, chartRect.y + 10f, 120f, 24f), yearDisplay, yearStyle);

        var incomeColor = new Color(0.66f, 0.82f, 0.55f, 1f);
        var expenseColor = new Color(0.90f, 0.28f, 0.28f, 1f);
        var profitColor = new Color(0.22f, 0.55f, 0.22f, 0.95f);
        var lossColor = new Color(0.85f, 0.20f, 0.20f, 0.95f);

        var legendStyle = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.MiddleLeft,
            fontStyle = FontStyle.Bold,
        };
        legendStyle.normal.textColor = new Color(0.35f, 0.35f, 0.35f, 1f);
        var legendY = chartRect.y + 12f;

        // Legend swatches are placed at fixed offsets from the chart's right edge, so they do not
        // move when the axis width changes.
        var incomeLegendRect = new Rect(chartRect.xMax - 320f, legendY + 2f, 12f, 12f);
        var expenseLegendRect = new Rect(chartRect.xMax - 230f, legendY + 2f, 12f, 12f);
        DrawRect(incomeLegendRect, incomeColor);
        DrawRect(expenseLegendRect, expenseColor);
        GUI.Label(new Rect(incomeLegendRect.x + 16f, legendY, 70f, 20f), "Income", legendStyle);
        GUI.Label(new Rect(expenseLegendRect.x + 16f, legendY, 80f, 20f), "Expense", legendStyle);

        // Two short strokes, one in the profit color and one in the loss color, share the single
        // "P/L Line" label.
        DrawRect(new Rect(chartRect.xMax - 130f, legendY + 7f, 24f, 2f), profitColor);
        DrawRect(new Rect(chartRect.xMax - 130f, legendY + 13f, 24f, 2f), lossColor);
        GUI.Label(new Rect(chartRect.xMax - 100f, legendY, 95f, 20f), "P/L Line", legendStyle);

        // For example, a 700 pixel plot with 12 months gives a 58.3 pixel slot. The bar pair comes
        // to 42 pixels (45.5 clamped), the gap about 5.9, each bar about 18.1 and the line about
        // 2.2 pixels thick.
        var slotWidth = plotRect.width / recentHistory.Length;
        var barWidth = Mathf.Clamp(slotWidth * 0.78f, 18f, 42f);
        var internalGap = Mathf.Clamp(barWidth * 0.14f, 2f, 6f);
        var innerBarWidth = Mathf.Clamp((barWidth - internalGap) * 0.5f, 7f, 20f);
        var lineThickness = Mathf.Clamp(slotWidth * 0.0375f, 1.5f, 3.75f);
        var zeroY = ValueToChartY(0d);

        var plottedPoints = new Vector2[recentHistory.Length];
        var plottedProfit = new double[recentHistory.Length];

        for (var i = 0; i < recentHistory.Length; i++)
        {
            var snapshot = recentHistory[i];
            var centerX = plotRect.x + (slotWidth * (i + 0.5f));
            var income = snapshot.Income;
            var expense = snapshot.Costs.TotalCosts;
            var incomeY = ValueToChartY(income);
            // Costs are mapped as negative values so that their bar extends downward from zeroY.
            var expenseY = ValueToChartY(-expense);

            var incomeBarX = centerX - (barWidth * 0.5f);
            var expenseBarX = incomeBarX + innerBarWidth + internalGap;

            // Bars are drawn only for positive amounts. Higher values map to smaller y, so zeroY
            // minus incomeY is the bar's positive height.
            if (income > 0)
            {
                DrawRect(new Rect(incomeBarX, incomeY, innerBarWidth, zeroY - incomeY), incomeColor);
            }

            if (expense > 0)
            {
                DrawRect(new Rect(expenseBarX, zeroY, innerBarWidth, expenseY - zeroY), expenseColor);
            }

            var profitLoss = snapshot.MonthlyProfitLoss;
            plottedProfit[i] = profitLoss;
            plottedPoints[i] = new Vector2(centerX, ValueToChartY(profitLoss));

            GUI.Label(
                new Rect(centerX - (slotWidth * 0.5f), plotRect.yMax + 7f, slotWidth, 24f),
                ToMonthShortLabel(snapshot.Date.Month),
                monthStyle);
        }

        // A second pass joins neighbouring points. When the sign changes between two months, the
        // segment is split at the zero crossing so that each part takes its own color. A value of
        // exactly zero counts as profit.
        for (var i = 1; i < plottedPoints.Length; i++)
        {
            var prevLoss = plottedProfit[i - 1];
            var nextLoss = plottedProfit[i];
            var prevPoint = plottedPoints[i - 1];
            var nextPoint = plottedPoints[i];

            var prevIsLoss = prevLoss < 0d;
            var nextIsLoss = nextLoss < 0d;
            if (prevIsLoss == nextIsLoss)
            {
                var segmentColor = nextIsLoss ? lossColor : profitColor;
                DrawLine(prevPoint, nextPoint, segmentColor, lineThickness);
                continue;
            }

            // t is where the line crosses zero. For example, -200 then 600 gives a denominator of
            // 800 and t = 0.25, a quarter of the way along the segment. The near-zero guard falls
            // back to the midpoint.
            var denominator = nextLoss - prevLoss;
            float t = System.Math.Abs(denominator) <= 1e-9
                ? 0.5f
                : Mathf.Clamp01((float)((0d - prevLoss) / denominator));
            var crossingPoint = Vector2.Lerp(prevPoint, nextPoint, t);

            DrawLine(prevPoint, crossingPoint, prevIsLoss ? lossColor : profitColor, lineThickness);
            DrawLine(crossingPoint, nextPoint, nextIsLoss ? lossColor : profitColor, lineThickness);
        }

        // Maps a value linearly so that scaleMax lands at the plot's top, zero at its middle and
        // -scaleMax at its bottom. With scaleMax 15,000, a value of 7,500 normalizes to 0.25, a
        // quarter of the way down.
        float ValueToChartY(double value)
        {
            var normalized = (float)((scaleMax - value) / (scaleMax * 2d));
            return plotRect.y + (plotRect.height * normalized);
        }
    }

    /// <summary>
    /// Any month outside 1 to 12 falls back to its number, formatted with the invariant culture.
    /// </summary>
    private static string ToMonthShortLabel(int month)
        => month switch
        {
            1 => "JAN",
            2 => "FEB",
            3 => "MAR",
            4 => "APR",
            5 => "MAY",
            6 => "JUN",
            7 => "JUL",
            8 => "AUG",
            9 => "SEP",
            10 => "OCT",
            11 => "NOV",
            12 => "DEC",
            _ => month.ToString(System.Globalization.CultureInfo.InvariantCulture),
        };
    /// <summary>
    /// Axis labels go through the shared financial formatter with a "0" format.
    /// </summary>
    private static string FormatFinanceAxisValue(double value)
        => FinancialValueFormatter.FormatNumber(value, "0");

    /// <summary>
    /// Rounds up to 1, 2 or 5 times a power of ten. For example, 0.03 has a magnitude of 0.01 and a
    /// normalized value of 3, which becomes 5, so the result is 0.05. Zero or negative input
    /// returns 1.
    /// </summary>
    private static double RoundUpToNiceStep(double value)
    {
        if (value <= 0)
        {
            return 1;
        }

        var magnitude = Math.Pow(10, Math.Floor(Math.Log10(value)));
        var normalized = value / magnitude;

        var niceNormalized = normalized switch
        {
            <= 1 => 1d,
            <= 2 => 2d,
            <= 5 => 5d,
            _ => 10d,
        };
        return niceNormalized * magnitude;
    }

    /// <summary>
    /// Draws a thick line by rotating the GUI matrix about start and stretching a white texture to
    /// the segment's length. The texture is tinted by GUI.color.
    /// </summary>
    private static void DrawLine(Vector2 start, Vector2 end, Color color, float thickness)
    {
        // Only the Repaint event produces pixels, so layout and input passes skip the work.
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        var originalColor = GUI.color;
        var originalMatrix = GUI.matrix;
        // The constant converts Atan2's radians to the degrees that RotateAroundPivot expects.
        var angle = Mathf.Atan2(end.y - start.y, end.x - start.x) * 57.2957795f;
        var length = Vector2.Distance(start, end);

        GUI.color = color;
        GUIUtility.RotateAroundPivot(angle, start);
        GUI.DrawTexture(new Rect(start.x, start.y - (thickness * 0.5f), length, thickness), Texture2D.whiteTexture);
        // The matrix and color are put back so controls drawn later are not rotated or tinted.
        GUI.matrix = originalMatrix;
        GUI.color = originalColor;
    }

    private static string FormatCurrency(double value)
        => FinancialValueFormatter.FormatCurrency(value);

    /// <summary>
    /// Returns text, not a number. While the field has focus the user's raw text is shown and
    /// returned. When the field is unfocused, or when Enter is pressed, parseable text is rewritten
    /// in the formatter's input style; unparseable text is returned as typed.
    /// </summary>
    private static string DrawFinancialAmountField(string controlName, string input, params GUILayoutOption[] options)
    {
        var wasFocused = GUI.GetNameOfFocusedControl() == controlName;
        var displayValue = input ?? string.Empty;
        if (!wasFocused && TryParseDecimalCandidate(displayValue, out var parsedAmount))
        {
            displayValue = FinancialValueFormatter.FormatInput(parsedAmount);
        }

        var nextValue = DrawDragSelectTextField(controlName, displayValue, options);
        var isFocused = GUI.GetNameOfFocusedControl() == controlName;
        var submitted = isFocused
            && Event.current.type == EventType.KeyDown
            && (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter);
        if ((submitted || !isFocused)
            && TryParseDecimalCandidate(nextValue, out var committedAmount))
        {
            nextValue = FinancialValueFormatter.FormatInput(committedAmount);
        }

        // The Enter key event is consumed so that no other control also reacts to the same key
        // press.
        if (submitted)
        {
            Event.current.Use();
        }

        return nextValue;
    }
    /// <summary>
    /// Shows the options as a one-column selection grid. The index is clamped before and after the
    /// grid so that a stale index cannot go out of range. With no options only the label is drawn
    /// and 0 is returned.
    /// </summary>
    private int DrawListSelector(string label, int selectedIndex, string[] options)
    {
        GUILayout.Label(label);
        if (options.Length == 0)
        {
            return 0;
        }

        selectedIndex = Mathf.Clamp(selectedIndex, 0, options.Length - 1);
        selectedIndex = GUILayout.SelectionGrid(selectedIndex, options, 1);
        return Mathf.Clamp(selectedIndex, 0, options.Length - 1);
    }

    private static string DrawText(string label, string value, string keySuffix = "")
    {
        GUILayout.Label(label);
        // A non-blank suffix is appended to the label so that two fields with the same label get
        // different control names and keep separate focus.
        var key = string.IsNullOrWhiteSpace(keySuffix) ? label : $"{label}:{keySuffix}";
        return DrawDragSelectTextField(BuildControlName("text", key), value);
    }

    /// <summary>
    /// SetNextControlName must come just before TextField so the name attaches to this field.
    /// GetLastRect then gives the rectangle the field received.
    /// </summary>
    private static string DrawDragSelectTextField(string controlName, string value, params GUILayoutOption[] options)
    {
        GUI.SetNextControlName(controlName);
        var nextValue = GUILayout.TextField(value ?? string.Empty, options);
        SelectAllFocusedTextFieldWhenDraggingOutside(controlName, GUILayoutUtility.GetLastRect());
        return nextValue;
    }

    /// <summary>
    /// Records a left-button press inside the field in the static fields. If that same press later
    /// drags or is released outside the field, the whole text is selected and the event is
    /// consumed.
    /// </summary>
    private static void SelectAllFocusedTextFieldWhenDraggingOutside(string controlName, Rect fieldRect)
    {
        var current = Event.current;
        if (current == null)
        {
            return;
        }

        if (current.type == EventType.MouseDown && current.button == 0 && fieldRect.Contains(current.mousePosition))
        {
            GUI.FocusControl(controlName);
            s_dragSelectTextFieldControlName = controlName;
            // The keyboard control id is stored at press time so that SelectAllTextField has a
            // fallback when focus has not yet settled.
            s_dragSelectTextFieldKeyboardControl = GUIUtility.keyboardControl;
            return;
        }

        // Events belonging to a press that started in another field are ignored here.
        if (!string.Equals(s_dragSelectTextFieldControlName, controlName, StringComparison.Ordinal))
        {
            return;
        }

        // The type is captured before Use() runs, because Use changes current.type. Without this,
        // a consumed MouseUp would not clear the tracking state.
        var eventType = current.type;
        if (!fieldRect.Contains(current.mousePosition) && current.button == 0)
        {
            if (current.type == EventType.MouseDrag || current.type == EventType.MouseUp)
            {
                SelectAllTextField(controlName);
                current.Use();
            }
        }

        // Tracking ends on mouse up or on an Ignore event, so the next press starts fresh.
        if (eventType == EventType.MouseUp || current.type == EventType.Ignore)
        {
            s_dragSelectTextFieldControlName = string.Empty;
            s_dragSelectTextFieldKeyboardControl = 0;
        }
    }

    /// <summary>
    /// Focuses the named control, then takes its keyboard id, falling back to the id recorded at
    /// press time when the current one is 0. It then selects all text through the TextEditor state
    /// object kept for that id.
    /// </summary>
    private static void SelectAllTextField(string controlName)
    {
        GUI.FocusControl(controlName);
        var keyboardControl = GUIUtility.keyboardControl != 0
            ? GUIUtility.keyboardControl
            : s_dragSelectTextFieldKeyboardControl;
        if (keyboardControl == 0)
        {
            return;
        }

        s_dragSelectTextFieldKeyboardControl = keyboardControl;

        if (GUIUtility.GetStateObject(typeof(TextEditor), keyboardControl) is TextEditor editor)
        {
            editor.SelectAll();
        }
    }

    /// <summary>
    /// A slider row on an exponential scale for the family wing area, with a text box and a "Best
    /// Payload" button. A text commit overrides a slider move made in the same frame, and a button
    /// press overrides both.
    /// </summary>
    private double DrawFamilyWingAreaSliderWithOptimizationButton(string label, double value, double min, double max, string format, double typeWingAreaRatio)
    {
        var current = Math.Clamp(value, min, max);
        var key = BuildNumericFieldKey("family.double", label, min, max);
        var controlName = BuildControlName("double", key);
        // A key with no stored entry reads as false, so the first frame never counts as a
        // focus-loss commit.
        _doubleSliderHadFocus.TryGetValue(key, out var hadFocusLastFrame);
        // The buffer is seeded with the formatted value the first time this key is drawn.
        if (!_doubleSliderInputBuffer.TryGetValue(key, out var inputBuffer))
        {
            inputBuffer = FormatUiNumber(current, format);
            _doubleSliderInputBuffer[key] = inputBuffer;
        }

        GUILayout.Label($"{label}: {FormatUiNumber(current, format)}");

        GUILayout.BeginHorizontal();
        var sliderPosition = ToExponentialSliderPosition(current, min, max);
        var sliderValue = GalviVoSlider.Layout(sliderPosition, 0f, 1f, GUILayout.ExpandWidth(true));
        var textInput = DrawDragSelectTextField(controlName, inputBuffer, GUILayout.Width(120f));
        GUILayout.Label($"[{FormatUiNumber(min, format)} - {FormatUiNumber(max, format)}]", GUILayout.Width(185f));
        var optimize = GUILayout.Button("Best Payload", GUILayout.Width(120f), GUILayout.Height(24f));
        GUILayout.EndHorizontal();

        var isFocused = GUI.GetNameOfFocusedControl() == controlName;
        var submitted = isFocused
            && Event.current.type == EventType.KeyDown
            && (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter);
        // Typed text is also committed when the user clicks elsewhere: the box had focus last
        // frame and does not have it now.
        var focusLossCommit = hadFocusLastFrame && !isFocused;

        var exponentialValue = FromExponentialSliderPosition(sliderValue, min, max);
        // The slider position is converted back to a value, rounded to 4 decimals and clamped. It
        // counts as a move only if it differs from current by more than 1e-6, so the round trip of
        // an untouched slider does not overwrite the value.
        var candidate = Math.Clamp(Math.Round(exponentialValue, 4, MidpointRounding.AwayFromZero), min, max);
        var usedSlider = Math.Abs(candidate - current) > 1e-6;
        if (usedSlider)
        {
            current = candidate;
        }

        // The raw text is stored so that partly typed input survives to the next frame.
        _doubleSliderInputBuffer[key] = textInput;
        if (submitted || focusLossCommit)
        {
            // Text that does not parse, or that lies outside min to max, is ignored and current is
            // kept.
            if (TryParseDecimalCandidate(textInput, out var textValue) && textValue >= min && textValue <= max)
            {
                current = Math.Round(textValue, 4, MidpointRounding.AwayFromZero);
            }

            if (submitted)
            {
                Event.current.Use();
            }
        }

        if (optimize)
        {
            // The search starts from the current base area, and the type area is set to that area
            // times typeWingAreaRatio after ClampTypeWingArea. The method returns the base area
            // the search leaves behind, and resets focus so the next frame is not taken as a
            // focus-loss commit.
            _baseAirframeParameters.WingAreaSquareMeters = current;
            _typeWingAreaSquareMeters = ClampTypeWingArea(current * typeWingAreaRatio);
            FindBestFamilyWingAreaForMaximumPayloadCapacity(min, max, typeWingAreaRatio);
            _doubleSliderInputBuffer[key] = FormatUiNumber(_baseAirframeParameters.WingAreaSquareMeters, format);
            _doubleSliderHadFocus[key] = false;
            return _baseAirframeParameters.WingAreaSquareMeters;
        }

        // The buffer is reformatted from current when the box is unfocused or the slider moved.
        // Invalid text is discarded; typing in progress is left alone.
        if (!isFocused || usedSlider)
        {
            _doubleSliderInputBuffer[key] = FormatUiNumber(current, format);
        }

        _doubleSliderHadFocus[key] = isFocused;

        return current;
    }

    /// <summary>
    /// Uses the same slider, text and commit sequence, but acts on _typeWingAreaSquareMeters. The
    /// flag chooses between the smallest area that meets the payload limit and the area with the
    /// best payload, and the method returns whatever area the chosen search leaves.
    /// </summary>
    private double DrawWingAreaSliderWithOptimizationButton(string label, double value, double min, double max, string format, bool optimizeForPayloadLimit)
    {
        var current = Math.Clamp(value, min, max);
        var key = BuildNumericFieldKey("double", label, min, max);
        var controlName = BuildControlName("double", key);
        _doubleSliderHadFocus.TryGetValue(key, out var hadFocusLastFrame);
        if (!_doubleSliderInputBuffer.TryGetValue(key, out var inputBuffer))
        {
            inputBuffer = FormatUiNumber(current, format);
            _doubleSliderInputBuffer[key] = inputBuffer;
        }

        GUILayout.Label($"{label}: {FormatUiNumber(current, format)}");

        GUILayout.BeginHorizontal();
        var sliderPosition = ToExponentialSliderPosition(current, min, max);
        var sliderValue = GalviVoSlider.Layout(sliderPosition, 0f, 1f, GUILayout.ExpandWidth(true));
        var textInput = DrawDragSelectTextField(controlName, inputBuffer, GUILayout.Width(120f));
        GUILayout.Label($"[{FormatUiNumber(min, format)} - {FormatUiNumber(max, format)}]", GUILayout.Width(185f));
        GUILayout.EndHorizontal();

        var optimize = GUILayout.Button(optimizeForPayloadLimit ? "Set Smallest Wing Area for Payload Limit" : "Find Wing Area for Best Payload", GUILayout.Height(26f), GUILayout.ExpandWidth(true));

        var isFocused = GUI.GetNameOfFocusedControl() == controlName;
        var submitted = isFocused
            && Event.current.type == EventType.KeyDown
            && (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter);
        var focusLossCommit = hadFocusLastFrame && !isFocused;

        var exponentialValue = FromExponentialSliderPosition(sliderValue, min, max);
        var candidate = Math.Clamp(Math.Round(exponentialValue, 4, MidpointRounding.AwayFromZero), min, max);
        var usedSlider = Math.Abs(candidate - current) > 1e-6;
        if (usedSlider)
        {
            current = candidate;
        }

        _doubleSliderInputBuffer[key] = textInput;
        if (submitted || focusLossCommit)
        {
            if (TryParseDecimalCandidate(textInput, out var textValue) && textValue >= min && textValue <= max)
            {
                current = Math.Round(textValue, 4, MidpointRounding.AwayFromZero);
            }

            if (submitted)
            {
                Event.current.Use();
            }
        }

        if (optimize)
        {
            _typeWingAreaSquareMeters = current;
            if (optimizeForPayloadLimit)
            {
                FindSmallestWingAreaForPayloadLimit(min, max);
            }
            else
            {
                FindBestWingAreaForMaximumPayloadCapacity(min, max);
            }
            _doubleSliderInputBuffer[key] = FormatUiNumber(_typeWingAreaSquareMeters, format);
            _doubleSliderHadFocus[key] = false;
            return _typeWingAreaSquareMeters;
        }

        if (!isFocused || usedSlider)
        {
            _doubleSliderInputBuffer[key] = FormatUiNumber(current, format);
        }

        _doubleSliderHadFocus[key] = isFocused;

        return current;
    }

    /// <summary>
    /// A general slider row. Unlike the wing-area rows, a slider move returns at once and skips any
    /// text commit that frame. A positive step snaps both slider and text values through
    /// SnapWingProfileValue; otherwise values are rounded to 4 decimals.
    /// </summary>
    private double DrawSlider(
        string label,
        double value,
        double min,
        double max,
        string format,
        ModifierTooltipDefinition? tooltip = null,
        bool useLinearScale = false,
        bool showAspectRatioRangeGuides = false,
        double step = 0d)
    {
        var current = Math.Clamp(value, min, max);
        // The key includes the scale mode, label, min and max, so linear and exponential sliders
        // with the same label keep separate buffers.
        var key = BuildNumericFieldKey(useLinearScale ? "double.linear" : "double", label, min, max);
        var controlName = BuildControlName("double", key);
        _doubleSliderHadFocus.TryGetValue(key, out var hadFocusLastFrame);
        if (!_doubleSliderInputBuffer.TryGetValue(key, out var inputBuffer))
        {
            inputBuffer = FormatUiNumber(current, format);
            _doubleSliderInputBuffer[key] = inputBuffer;
        }

        var labelText = $"{label}: {FormatUiNumber(current, format)}";
        if (tooltip is not null)
        {
            DrawModifierLabelWithTooltip(labelText, tooltip.Value);
        }
        else
        {
            GUILayout.Label(labelText);
        }

        GUILayout.BeginHorizontal();
        var sliderPosition = useLinearScale
            ? ToLinearSliderPosition(current, min, max)
            : ToExponentialSliderPosition(current, min, max);
        Rect? sliderControlRect = null;
        float sliderValue;
        if (showAspectRatioRangeGuides)
        {
            // Guide mode reserves an explicit rectangle at least 20 pixels tall, or 1.2 times the
            // thumb height if larger. That rectangle is kept so the guides can be aligned to it
            // after the row closes.
            var guideHeight = Mathf.Max(20f, GalviVoSlider.ThumbHeight * 1.2f);
            var controlRect = GUILayoutUtility.GetRect(1f, guideHeight, GUILayout.ExpandWidth(true));
            sliderControlRect = controlRect;
            sliderValue = GalviVoSlider.Horizontal(controlRect, sliderPosition, 0f, 1f, 0f);
        }
        else
        {
            sliderValue = GalviVoSlider.Layout(sliderPosition, 0f, 1f, GUILayout.ExpandWidth(true));
        }

        var textInput = DrawDragSelectTextField(controlName, inputBuffer, GUILayout.Width(120f));
        GUILayout.Label($"[{FormatUiNumber(min, format)} - {FormatUiNumber(max, format)}]", GUILayout.Width(185f));
        GUILayout.EndHorizontal();

        if (sliderControlRect.HasValue)
        {
            DrawWingAspectRatioRangeGuides(sliderControlRect.Value, min, max);
        }

        var isFocused = GUI.GetNameOfFocusedControl() == controlName;
        var submitted = isFocused
            && Event.current.type == EventType.KeyDown
            && (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter);
        var focusLossCommit = hadFocusLastFrame && !isFocused;

        var sliderScaledValue = useLinearScale
            ? FromLinearSliderPosition(sliderValue, min, max)
            : FromExponentialSliderPosition(sliderValue, min, max);
        var sliderCandidate = step > 0d
            ? SnapWingProfileValue(sliderScaledValue, min, max, step)
            : Math.Clamp(Math.Round(sliderScaledValue, 4, MidpointRounding.AwayFromZero), min, max);
        // A slider move rewrites the buffer and returns, so any text typed in the same frame is
        // dropped.
        if (Math.Abs(sliderCandidate - current) > 1e-6)
        {
            current = sliderCandidate;
            _doubleSliderInputBuffer[key] = FormatUiNumber(current, format);
            _doubleSliderHadFocus[key] = isFocused;
            return current;
        }

        _doubleSliderInputBuffer[key] = textInput;
        if (submitted || focusLossCommit)
        {
            // The range check runs on the typed value before snapping, so text outside min to max
            // is ignored whatever the step.
            if (TryParseDecimalCandidate(textInput, out var textValue) && textValue >= min && textValue <= max)
            {
                current = step > 0d
                    ? SnapWingProfileValue(textValue, min, max, step)
                    : Math.Round(textValue, 4, MidpointRounding.AwayFromZero);
                _doubleSliderInputBuffer[key] = FormatUiNumber(current, format);
            }

            if (submitted)
            {
                Event.current.Use();
            }
        }
        else if (!isFocused)
        {
            // With no commit and no focus, the buffer shows current again, which discards invalid
            // text left in the box.
            _doubleSliderInputBuffer[key] = FormatUiNumber(current, format);
        }

        _doubleSliderHadFocus[key] = isFocused;

        return current;
    }

    /// <summary>
    /// Draws tick marks and small labels beneath the slider for each entry in
    /// WingAspectRatioRangeGuideValues. Each value is placed linearly between min and max across
    /// the track.
    /// </summary>
    private static void DrawWingAspectRatioRangeGuides(Rect sliderRect, double min, double max)
    {
        var labelRect = GUILayoutUtility.GetRect(120f, 31f, GUILayout.ExpandWidth(true));
        var labelStyle = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.UpperCenter,
            fontSize = 9,
            wordWrap = false,
            clipping = TextClipping.Clip,
        };
        labelStyle.normal.textColor = new Color(0.58f, 0.64f, 0.72f, 0.92f);

        var thumbWidth = GalviVoSlider.ThumbWidth;
        // The track is inset by half the thumb width on each side, which matches the range the
        // thumb's center can travel.
        var trackLeft = sliderRect.x + (thumbWidth * 0.5f);
        var trackRight = sliderRect.xMax - (thumbWidth * 0.5f);
        var previousColor = GUI.color;

        for (var i = 0; i < WingAspectRatioRangeGuideValues.Length; i++)
        {
            // A span below 1e-6 is floored to avoid dividing by zero. Guide values outside min to
            // max clamp to the ends of the track.
            var normalized = Mathf.Clamp01((float)((WingAspectRatioRangeGuideValues[i] - min) / Math.Max(max - min, 1e-6)));
            var x = Mathf.Lerp(trackLeft, trackRight, normalized);
            GUI.color = new Color(0.44f, 0.52f, 0.62f, 0.72f);
            GUI.DrawTexture(new Rect(x - 0.5f, labelRect.y, 1f, 5f), Texture2D.whiteTexture);
            // The color is restored before the label so the label is not tinted with the tick
            // color.
            GUI.color = previousColor;
            // The last label is drawn 11 pixels lower than the others.
            var yOffset = i == WingAspectRatioRangeGuideValues.Length - 1 ? 11f : 0f;
            GUI.Label(new Rect(x - 31f, labelRect.y + 4f + yOffset, 62f, 14f), WingAspectRatioRangeGuideLabels[i], labelStyle);
        }
    }
}
