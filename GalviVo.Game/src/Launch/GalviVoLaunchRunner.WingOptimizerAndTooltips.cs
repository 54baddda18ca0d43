/*
 * Draws the designer's numeric sliders and hover tooltips, and searches for the wing area that
 * gives the most payload or the least area for a target payload. DrawIntSlider keeps typed text in
 * per-field buffers keyed by label and range, and commits it only on Enter or loss of focus. The
 * wing searches scan from coarse to fine, building a throwaway aircraft for each candidate area,
 * then write the winner back to the designer fields and rebuild the preview. The tooltips work in
 * steps: BeginModifierTooltipFrame clears the frame's state, each icon draw registers an entry and
 * may nominate itself as the hovered icon, and DrawModifierTooltipOverlay shows the popup for the
 * nominee after a hover delay.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Balance;
using GalviVo.Core.Production;
using GalviVo.Game.UI;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        #region Engine and Aircraft Designers
        /// <summary>
        /// Returns the value to use this frame. A slider drag wins over the text field and applies
        /// at once, while typed text applies only on Enter or when focus leaves the field.
        /// Out-of-range or unparsable text leaves the value as it was.
        /// </summary>
        private int DrawIntSlider(
            string label,
            int value,
            int min,
            int max,
            ModifierTooltipDefinition? tooltip = null,
            bool useLinearScale = false)
        {
            // The value is clamped first, so a value out of range coming in is shown and returned
            // inside [min, max] even if the user touches nothing.
            var current = Math.Clamp(value, min, max);
            // Scale, label and range all form the key, so two sliders with the same label but
            // different ranges or scales keep separate buffers and focus memory.
            var fieldKey = BuildNumericFieldKey(useLinearScale ? "int.linear" : "int", label, min, max);
            var controlName = BuildControlName("int", fieldKey);
            // A missing entry leaves hadFocusLastFrame false. That is what lets a blur confirm
            // fire only on the first frame after the field loses focus.
            _intSliderHadFocus.TryGetValue(fieldKey, out var hadFocusLastFrame);

            // The buffer is created from the current value only the first time this key is seen.
            // After that it holds what the user is typing between frames.
            if (!_intSliderInputBuffer.TryGetValue(fieldKey, out var inputBuffer))
            {
                inputBuffer = FormatUiInteger(current);
                _intSliderInputBuffer[fieldKey] = inputBuffer;
            }

            var captionText = label + ": " + FormatUiInteger(current);
            if (tooltip is { } capturedTooltip)
            {
                DrawModifierLabelWithTooltip(captionText, capturedTooltip);
            }
            else
            {
                GUILayout.Label(captionText);
            }

            GUILayout.BeginHorizontal();
            // The slider always runs over 0 to 1. The value is mapped into that position either
            // linearly or on the eased square-root curve, and mapped back out further below.
            var sliderPosition = GalviVoSlider.Layout(
                useLinearScale
                    ? ToLinearSliderPosition(current, min, max)
                    : ToExponentialSliderPosition(current, min, max),
                0f,
                1f,
                GUILayout.ExpandWidth(true));
            var nextInput = DrawDragSelectTextField(
                controlName,
                inputBuffer,
                GUILayout.Width(120f));
            GUILayout.Label("[" + FormatUiInteger(min) + " - " + FormatUiInteger(max) + "]", GUILayout.Width(185f));
            GUILayout.EndHorizontal();

            // Enter counts only while this field has keyboard focus, so pressing Enter in another
            // field does not commit this one.
            var isFocusedThisFrame = GUI.GetNameOfFocusedControl() == controlName;
            var currentEvent = Event.current;
            var isEnterConfirmThisFrame = isFocusedThisFrame
                && currentEvent.type == EventType.KeyDown
                && (currentEvent.keyCode == KeyCode.Return || currentEvent.keyCode == KeyCode.KeypadEnter);
            // Focus held last frame but not now means the user clicked or tabbed away. That is
            // treated as a confirm, just like Enter.
            var isBlurConfirmThisFrame = hadFocusLastFrame && !isFocusedThisFrame;

            var sliderRaw = useLinearScale
                ? FromLinearSliderPosition(sliderPosition, min, max)
                : FromExponentialSliderPosition(sliderPosition, min, max);
            // The mapped-back slider value is rounded and clamped. A comparison with current then
            // tells whether the user dragged the handle.
            var sliderValue = Mathf.Clamp(Mathf.RoundToInt((float)sliderRaw), min, max);

            // A drag overrides any half-typed text. The buffer is rewritten to the dragged value,
            // and the method returns before the text-confirm logic runs.
            if (sliderValue != current)
            {
                current = sliderValue;
                _intSliderInputBuffer[fieldKey] = FormatUiInteger(current);
                _intSliderHadFocus[fieldKey] = isFocusedThisFrame;
                return current;
            }

            // The typed text is kept as-is, so an edit in progress survives to the next frame even
            // when it cannot parse yet.
            _intSliderInputBuffer[fieldKey] = nextInput;
            if (isEnterConfirmThisFrame || isBlurConfirmThisFrame)
            {
                // A value is accepted only if it parses and lies within the range. For example,
                // with a range of 1 to 100, typing 250 and pressing Enter keeps the old value.
                if (TryParseIntegerCandidate(nextInput, out var parsed) &&
                    parsed >= min &&
                    parsed <= max)
                {
                    current = parsed;
                    _intSliderInputBuffer[fieldKey] = FormatUiInteger(current);
                }

                if (isEnterConfirmThisFrame)
                {
                    // The Enter key event is consumed so other controls handling the same event do
                    // not also react to it.
                    Event.current.Use();
                }
            }
            else if (!isFocusedThisFrame)
            {
                // When the field is idle and not focused, the buffer is brought back to the
                // formatted value. A rejected entry therefore reverts on the next frame after the
                // confirm.
                _intSliderInputBuffer[fieldKey] = FormatUiInteger(current);
            }

            _intSliderHadFocus[fieldKey] = isFocusedThisFrame;
            return current;
        }

        /// <summary>
        /// Shows a one-line summary of the precision engineering level as signed percentages built
        /// from its balance multipliers.
        /// </summary>
        private static void DrawPrecisionEngineeringEffects(int level, bool isEngine)
        {
            var effects = PrecisionEngineeringBalance.GetEffects(level);
            // Each multiplier becomes a percent delta. For example, an output multiplier of 1.12
            // gives +12.0, and a production cost multiplier of 1.3 gives +30.0.
            var outputDeltaPercent = (effects.OutputMultiplier - 1d) * 100d;
            var productionDeltaPercent = (effects.ProductionCostMultiplier - 1d) * 100d;
            // Reliability is inverted so the loss reads as a positive number. For example, a
            // multiplier of 0.95 gives 5.0, which is shown after the "-" prefix.
            var reliabilityDeltaPercent = (1d - effects.ReliabilityMultiplier) * 100d;
            var developmentDeltaPercent = (effects.DevelopmentCostMultiplier - 1d) * 100d;
            // Engines show an output gain and a weight cut, and the weight figure reuses the
            // output delta. Airframes show a single structural weight/drag cut that also uses the
            // output delta.
            var outputEffectText = isEngine
                ? "output +" + FormatUiNumber(outputDeltaPercent, "0.0") + "% | weight -" + FormatUiNumber(outputDeltaPercent, "0.0") + "%"
                : "structural weight/drag -" + FormatUiNumber(outputDeltaPercent, "0.0") + "%";
            GUILayout.Label(
                "Effects: " + outputEffectText +
                " | production +" + FormatUiNumber(productionDeltaPercent, "0.0") +
                "% | reliability -" + FormatUiNumber(reliabilityDeltaPercent, "0.0") +
                "% | development +" + FormatUiNumber(developmentDeltaPercent, "0.0") + "%");
        }

        /// <summary>
        /// Finds the type wing area with the largest payload capacity within [minWingArea,
        /// maxWingArea], using three passes that get finer each time. It then writes the result to
        /// the type wing area field, rebuilds the preview and sets the status message.
        /// </summary>
        private void FindBestWingAreaForMaximumPayloadCapacity(double minWingArea, double maxWingArea)
        {
            // The starting area is clamped into the search range. It is used to break ties and is
            // also what gets restored if no candidate works.
            var originalWingArea = Math.Clamp(_typeWingAreaSquareMeters, minWingArea, maxWingArea);
            var bestWingArea = originalWingArea;
            var bestPayloadKilograms = 0d;
            var hasBestCandidate = false;
            var lastError = string.Empty;

            // The coarse pass covers the whole range in 5 m2 steps. For example, a range of 10 to
            // 100 tries 10, 15 and so on up to 100.
            ScanWingAreaRangeForPayload(
                minWingArea,
                maxWingArea,
                5d,
                originalWingArea,
                ref hasBestCandidate,
                ref bestWingArea,
                ref bestPayloadKilograms,
                ref lastError);

            // The finer passes run only if the coarse pass found at least one buildable aircraft
            // with a finite payload.
            if (hasBestCandidate)
            {
                // The second pass scans ±10 m2 around the coarse winner in 1 m2 steps, and the
                // third scans ±1 m2 around that in 0.1 m2 steps. For example, a coarse best of 45
                // scans 35 to 55, and a best of 47 then scans 46 to 48. The best value carries
                // over between passes, so a finer pass only replaces it with a strictly higher
                // payload or with an equal payload nearer the original area.
                ScanWingAreaRangeForPayload(
                    Math.Max(minWingArea, bestWingArea - 10d),
                    Math.Min(maxWingArea, bestWingArea + 10d),
                    1d,
                    originalWingArea,
                    ref hasBestCandidate,
                    ref bestWingArea,
                    ref bestPayloadKilograms,
                    ref lastError);

                ScanWingAreaRangeForPayload(
                    Math.Max(minWingArea, bestWingArea - 1d),
                    Math.Min(maxWingArea, bestWingArea + 1d),
                    0.1d,
                    originalWingArea,
                    ref hasBestCandidate,
                    ref bestWingArea,
                    ref bestPayloadKilograms,
                    ref lastError);
            }

            // If no candidate ever worked, the clamped original area is restored and the last
            // build error is reported, if one was recorded.
            if (!hasBestCandidate)
            {
                _typeWingAreaSquareMeters = originalWingArea;
                RebuildAircraftPreview();
                _factoryActionMessage = string.IsNullOrWhiteSpace(lastError)
                    ? "Wing area optimization failed: aircraft preview is unavailable for current setup."
                    : "Wing area optimization failed: " + lastError;
                return;
            }

            // The winner is stored rounded to four decimals, the same rounding the scan applied to
            // each candidate.
            _typeWingAreaSquareMeters = Math.Round(bestWingArea, 4, MidpointRounding.AwayFromZero);
            RebuildAircraftPreview();
            _factoryActionMessage =
                "Best wing area for maximum useful load: " + FormatUiNumber(_typeWingAreaSquareMeters, "0.0")
                + " m2 (payload " + FormatUiNumber(bestPayloadKilograms, "0.0") + " kg).";
        }

        /// <summary>
        /// Works the same way as FindBestWingAreaForMaximumPayloadCapacity, but it varies the
        /// family (base airframe) wing area. For each candidate, the type wing area follows from
        /// typeWingAreaRatio, so both fields are written back together.
        /// </summary>
        private void FindBestFamilyWingAreaForMaximumPayloadCapacity(
            double minWingArea,
            double maxWingArea,
            double typeWingAreaRatio)
        {
            // Both the family area and the type area are remembered so a failed search can restore
            // them exactly.
            var originalFamilyWingArea = Math.Clamp(_baseAirframeParameters.WingAreaSquareMeters, minWingArea, maxWingArea);
            var originalTypeWingArea = _typeWingAreaSquareMeters;
            var bestFamilyWingArea = originalFamilyWingArea;
            // This seeds the best type area to match the original family area, which keeps the
            // pair consistent before any candidate is accepted.
            var bestTypeWingArea = ResolveTypeWingAreaForFamilyCandidate(originalFamilyWingArea, typeWingAreaRatio);
            var bestPayloadKilograms = 0d;
            var hasBestCandidate = false;
            var lastError = string.Empty;

            // The same 5 m2, then 1 m2 (±10), then 0.1 m2 (±1) sequence is used, this time centred
            // on the best family area.
            ScanFamilyWingAreaRangeForPayload(
                minWingArea,
                maxWingArea,
                5d,
                originalFamilyWingArea,
                typeWingAreaRatio,
                ref hasBestCandidate,
                ref bestFamilyWingArea,
                ref bestTypeWingArea,
                ref bestPayloadKilograms,
                ref lastError);

            if (hasBestCandidate)
            {
                ScanFamilyWingAreaRangeForPayload(
                    Math.Max(minWingArea, bestFamilyWingArea - 10d),
                    Math.Min(maxWingArea, bestFamilyWingArea + 10d),
                    1d,
                    originalFamilyWingArea,
                    typeWingAreaRatio,
                    ref hasBestCandidate,
                    ref bestFamilyWingArea,
                    ref bestTypeWingArea,
                    ref bestPayloadKilograms,
                    ref lastError);

                ScanFamilyWingAreaRangeForPayload(
                    Math.Max(minWingArea, bestFamilyWingArea - 1d),
                    Math.Min(maxWingArea, bestFamilyWingArea + 1d),
                    0.1d,
                    originalFamilyWingArea,
                    typeWingAreaRatio,
                    ref hasBestCandidate,
                    ref bestFamilyWingArea,
                    ref bestTypeWingArea,
                    ref bestPayloadKilograms,
                    ref lastError);
            }

            // Both fields go back to their starting values, then the preview is rebuilt so it
            // matches them again.
            if (!hasBestCandidate)
            {
                _baseAirframeParameters.WingAreaSquareMeters = originalFamilyWingArea;
                _typeWingAreaSquareMeters = originalTypeWingArea;
                RebuildAircraftPreview();
                _factoryActionMessage = string.IsNullOrWhiteSpace(lastError)
                    ? "Family wing area optimization failed: no valid payload candidate found."
                    : "Family wing area optimization failed: " + lastError;
                return;
            }

            // The family and type areas are rounded to four decimals together, so the preview
            // reflects the pair that produced the reported payload.
            _baseAirframeParameters.WingAreaSquareMeters = Math.Round(bestFamilyWingArea, 4, MidpointRounding.AwayFromZero);
            _typeWingAreaSquareMeters = Math.Round(bestTypeWingArea, 4, MidpointRounding.AwayFromZero);
            RebuildAircraftPreview();
            _factoryActionMessage =
                "Best family wing area for maximum useful load: " + FormatUiNumber(_baseAirframeParameters.WingAreaSquareMeters, "0.0")
                + " m2 (type " + FormatUiNumber(_typeWingAreaSquareMeters, "0.0")
                + " m2, payload " + FormatUiNumber(bestPayloadKilograms, "0.0") + " kg).";
        }

        /// <summary>
        /// Finds the smallest type wing area whose payload capacity reaches the payload limit. The
        /// search itself is done by WingAreaPayloadOptimizer; this method supplies a callback that
        /// builds one aircraft per area.
        /// </summary>
        private void FindSmallestWingAreaForPayloadLimit(double minWingArea, double maxWingArea)
        {
            var originalWingArea = Math.Clamp(_typeWingAreaSquareMeters, minWingArea, maxWingArea);
            // Any payload text the user typed but has not confirmed is committed first, so the
            // search uses the number on screen and not the last confirmed one.
            CommitPayloadLimitInputBuffer();
            // The target is clamped into the allowed payload limit range and written back, so the
            // field and the search agree.
            var targetPayload = Math.Clamp(_typePayloadLimitKilograms, TypePayloadLimitMinKilograms, TypePayloadLimitMaxKilograms);
            _typePayloadLimitKilograms = targetPayload;
            var result = WingAreaPayloadOptimizer.FindSmallestMeetingPayload(
                minWingArea,
                maxWingArea,
                targetPayload,
                wingArea =>
                {
                    // A failed build becomes an unsuccessful evaluation with zero payload and the
                    // build error, which the optimizer can pass back in its result.
                    if (!TryBuildAircraftSnapshotForWingArea(wingArea, out var aircraft, out var evaluationError))
                    {
                        return new WingAreaPayloadEvaluation(
                            false,
                            0d,
                            evaluationError);
                    }

                    return new WingAreaPayloadEvaluation(
                        true,
                        aircraft.Performance.PayloadCapacity.Kilograms,
                        string.Empty);
                });

            // On failure the clamped original area is restored. The message uses the optimizer's
            // error if it has one and otherwise reports the target as unreachable.
            if (!result.Success)
            {
                _typeWingAreaSquareMeters = originalWingArea;
                RebuildAircraftPreview();
                _factoryActionMessage = string.IsNullOrWhiteSpace(result.ErrorMessage)
                    ? "Wing area optimization failed: payload limit " + FormatUiNumber(targetPayload, "0.0") + " kg is not reachable."
                    : "Wing area optimization failed: " + result.ErrorMessage;
                return;
            }

            _typeWingAreaSquareMeters = Math.Round(result.WingAreaSquareMeters, 4, MidpointRounding.AwayFromZero);
            RebuildAircraftPreview();
            _factoryActionMessage =
                "Smallest wing area for payload limit " + FormatUiNumber(targetPayload, "0.0")
                + " kg: " + FormatUiNumber(_typeWingAreaSquareMeters, "0.0") + " m2.";
        }

        /// <summary>
        /// Must use the same key that the payload limit slider builds ("double", same label and
        /// range). Otherwise the pending buffer is never found and the typed text is lost.
        /// </summary>
        private void CommitPayloadLimitInputBuffer()
        {
            var fieldKey = BuildNumericFieldKey("double", "Payload Limit (kg)", TypePayloadLimitMinKilograms, TypePayloadLimitMaxKilograms);
            if (_doubleSliderInputBuffer.TryGetValue(fieldKey, out var rawInput) &&
                TryParseDecimalCandidate(rawInput, out var parsedValue))
            {
                _typePayloadLimitKilograms = Math.Clamp(
                    Math.Round(parsedValue, 4, MidpointRounding.AwayFromZero),
                    TypePayloadLimitMinKilograms,
                    TypePayloadLimitMaxKilograms);
            }

            // The buffer is rewritten with the formatted committed value, or with the existing
            // value if the text did not parse. The slider then shows the same number that the
            // search used.
            _doubleSliderInputBuffer[fieldKey] = FormatUiNumber(_typePayloadLimitKilograms, "0.0");
            // The slider's focus memory is cleared, so the next frame does not treat the field as
            // just blurred and run a second confirm on it.
            _doubleSliderHadFocus[fieldKey] = false;
        }

        /// <summary>
        /// Steps from minWingArea to maxWingArea and updates the shared best-candidate state
        /// through its ref parameters. The three passes of the type wing search chain together
        /// through these parameters.
        /// </summary>
        private void ScanWingAreaRangeForPayload(
            double minWingArea,
            double maxWingArea,
            double step,
            double originalWingArea,
            ref bool hasBestCandidate,
            ref double bestWingArea,
            ref double bestPayloadKilograms,
            ref string lastError)
        {
            // A step of zero or less, or an inverted range, would loop without making progress, so
            // the method does nothing in those cases.
            if (step <= 0d || minWingArea > maxWingArea)
            {
                return;
            }

            var current = minWingArea;
            var safety = 0;
            // The 1e-9 tolerance keeps the upper end in the scan despite floating-point drift from
            // repeated additions. The loop is also capped at 20000 iterations.
            while (current <= maxWingArea + 1e-9 && safety < 20000)
            {
                // Each candidate is rounded to four decimals so drift from adding 0.1 many times
                // does not produce values like 46.300000000000004. It is then clamped back into
                // the range.
                var candidateWingArea = Math.Clamp(
                    Math.Round(current, 4, MidpointRounding.AwayFromZero),
                    minWingArea,
                    maxWingArea);

                if (TryBuildAircraftSnapshotForWingArea(candidateWingArea, out var aircraft, out var candidateError))
                {
                    var payloadKilograms = aircraft.Performance.PayloadCapacity.Kilograms;
                    // NaN or infinite payloads are skipped and never become the best.
                    if (!double.IsNaN(payloadKilograms) && !double.IsInfinity(payloadKilograms))
                    {
                        // A candidate must beat the best payload by more than 1e-6 kg to win
                        // outright, which keeps floating-point noise from changing the choice.
                        var isBetterPayload = !hasBestCandidate || payloadKilograms > bestPayloadKilograms + 1e-6;
                        // If the payloads are equal within 1e-6 kg, the area nearer the user's
                        // original one is kept, so the optimizer moves the wing only as far as it
                        // needs to. For example, with original 40 and an equal payload at 38 and
                        // at 45, it keeps 38.
                        var isTieCloserToOriginal = hasBestCandidate
                            && Math.Abs(payloadKilograms - bestPayloadKilograms) <= 1e-6
                            && Math.Abs(candidateWingArea - originalWingArea) < Math.Abs(bestWingArea - originalWingArea);

                        if (isBetterPayload || isTieCloserToOriginal)
                        {
                            hasBestCandidate = true;
                            bestWingArea = candidateWingArea;
                            bestPayloadKilograms = payloadKilograms;
                        }
                    }
                }
                else if (!string.IsNullOrWhiteSpace(candidateError))
                {
                    // Only the most recent non-blank build error is kept. It is reported only if
                    // the whole search finds no candidate.
                    lastError = candidateError;
                }

                current += step;
                safety += 1;
            }
        }

        /// <summary>
        /// Works like ScanWingAreaRangeForPayload but over family wing areas. It also records the
        /// type area that each accepted candidate was built with.
        /// </summary>
        private void ScanFamilyWingAreaRangeForPayload(
            double minWingArea,
            double maxWingArea,
            double step,
            double originalWingArea,
            double typeWingAreaRatio,
            ref bool hasBestCandidate,
            ref double bestFamilyWingArea,
            ref double bestTypeWingArea,
            ref double bestPayloadKilograms,
            ref string lastError)
        {
            if (step <= 0d || minWingArea > maxWingArea)
            {
                return;
            }

            var current = minWingArea;
            var safety = 0;
            while (current <= maxWingArea + 1e-9 && safety < 20000)
            {
                var candidateFamilyWingArea = Math.Clamp(
                    Math.Round(current, 4, MidpointRounding.AwayFromZero),
                    minWingArea,
                    maxWingArea);

                if (TryBuildAircraftSnapshotForFamilyWingArea(
                        candidateFamilyWingArea,
                        typeWingAreaRatio,
                        out var aircraft,
                        out var candidateTypeWingArea,
                        out var candidateError))
                {
                    var payloadKilograms = aircraft.Performance.PayloadCapacity.Kilograms;
                    if (!double.IsNaN(payloadKilograms) && !double.IsInfinity(payloadKilograms))
                    {
                        var isBetterPayload = !hasBestCandidate || payloadKilograms > bestPayloadKilograms + 1e-6;
                        var isTieCloserToOriginal = hasBestCandidate
                            && Math.Abs(payloadKilograms - bestPayloadKilograms) <= 1e-6
                            && Math.Abs(candidateFamilyWingArea - originalWingArea) < Math.Abs(bestFamilyWingArea - originalWingArea);

                        if (isBetterPayload || isTieCloserToOriginal)
                        {
                            hasBestCandidate = true;
                            bestFamilyWingArea = candidateFamilyWingArea;
                            // The type area is stored with the family area it belongs to, so the
                            // final write-back uses the pair that was actually evaluated.
                            bestTypeWingArea = candidateTypeWingArea;
                            bestPayloadKilograms = payloadKilograms;
                        }
                    }
                }
                else if (!string.IsNullOrWhiteSpace(candidateError))
                {
                    lastError = candidateError;
                }

                current += step;
                safety += 1;
            }
        }

        /// <summary>
        /// Builds a temporary aircraft from the current designer state with the given type wing
        /// area, and does not apply the result to the preview. Every failure is turned into false
        /// with a message, so a scan loop can keep going.
        /// </summary>
        private bool TryBuildAircraftSnapshotForWingArea(
            double wingAreaSquareMeters,
            out Aircraft aircraft,
            out string errorMessage)
        {
            aircraft = null;
            errorMessage = string.Empty;

            // The preconditions are checked before the try block so their messages are fixed and
            // specific.
            if (_savedEngines.Count == 0)
            {
                errorMessage = "Save at least one engine first.";
                return false;
            }

            if (_aircraftFactory == null)
            {
                errorMessage = "Aircraft factory is not initialized.";
                return false;
            }

            try
            {
                if (!TryGetSelectedCompatibleSavedEngine(
                        out var selectedEngine,
                        out errorMessage))
                {
                    return false;
                }

                var family = ResolveFamilyDefinitionForCurrentDesigner(selectedEngine);
                // The wing area is passed straight to the type builder, so candidates can be
                // evaluated without first writing them to _typeWingAreaSquareMeters.
                var type = BuildTypeForAircraft(family, null, wingAreaSquareMeters);
                aircraft = _aircraftFactory.CreateAircraft(family, type);
                return true;
            }
            catch (Exception exception)
            {
                // Any exception from resolving the family, building the type or creating the
                // aircraft is turned into its message. A single bad candidate then does not abort
                // the search.
                errorMessage = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Temporarily sets the family and type wing area fields to one candidate, builds an
        /// aircraft, and then puts both fields back. It also reports the type area it used.
        /// </summary>
        private bool TryBuildAircraftSnapshotForFamilyWingArea(
            double familyWingAreaSquareMeters,
            double typeWingAreaRatio,
            out Aircraft aircraft,
            out double typeWingAreaSquareMeters,
            out string errorMessage)
        {
            // The current values are saved so the finally block can restore them.
            var originalFamilyWingArea = _baseAirframeParameters.WingAreaSquareMeters;
            var originalTypeWingArea = _typeWingAreaSquareMeters;
            typeWingAreaSquareMeters = ResolveTypeWingAreaForFamilyCandidate(
                familyWingAreaSquareMeters,
                typeWingAreaRatio);

            try
            {
                // The family area is clamped to the type wing area limits, and the derived type
                // area becomes the active type area for this build.
                _baseAirframeParameters.WingAreaSquareMeters = Math.Clamp(
                    familyWingAreaSquareMeters,
                    TypeWingAreaMinSquareMeters,
                    TypeWingAreaMaxSquareMeters);
                _typeWingAreaSquareMeters = typeWingAreaSquareMeters;
                // Family-level values are read from the fields set above, while the type area is
                // also passed in directly.
                return TryBuildAircraftSnapshotForWingArea(
                    typeWingAreaSquareMeters,
                    out aircraft,
                    out errorMessage);
            }
            finally
            {
                // The fields are restored even if the build throws. A scan therefore never leaves
                // the designer showing a candidate area.
                _baseAirframeParameters.WingAreaSquareMeters = originalFamilyWingArea;
                _typeWingAreaSquareMeters = originalTypeWingArea;
            }
        }

        /// <summary>
        /// Derives a type wing area from a family wing area and a ratio. The result stays within
        /// 80% to 120% of the family area, and inside the global type limits.
        /// </summary>
        private static double ResolveTypeWingAreaForFamilyCandidate(
            double familyWingAreaSquareMeters,
            double typeWingAreaRatio)
        {
            var normalizedFamily = Math.Clamp(
                familyWingAreaSquareMeters,
                TypeWingAreaMinSquareMeters,
                TypeWingAreaMaxSquareMeters);
            // For example, a family area of 50 and a ratio of 1.5 give a band of 40 to 60, and 75
            // is clamped to 60, provided 40 and 60 lie within the type limits.
            var minType = Math.Clamp(normalizedFamily * 0.8d, TypeWingAreaMinSquareMeters, TypeWingAreaMaxSquareMeters);
            var maxType = Math.Clamp(normalizedFamily * 1.2d, TypeWingAreaMinSquareMeters, TypeWingAreaMaxSquareMeters);
            return Math.Clamp(
                normalizedFamily * typeWingAreaRatio,
                minType,
                maxType);
        }

        /// <summary>
        /// Maps a value to a slider position in [0, 1] with a square-root curve, which gives the
        /// lower part of the range more handle travel. For example, with a range of 0 to 100, a
        /// value of 25 sits at position 0.5.
        /// </summary>
        private static float ToExponentialSliderPosition(double value, double min, double max)
        {
            var range = max - min;
            // A range that is empty or near zero would divide by almost nothing, so position 0 is
            // returned.
            if (range <= 1e-9)
            {
                return 0f;
            }

            var linearNormalized = Math.Clamp((value - min) / range, 0d, 1d);
            var eased = Math.Pow(linearNormalized, 0.5d);
            return (float)Math.Clamp(eased, 0d, 1d);
        }

        /// <summary>
        /// Maps a slider position back to a value using ExponentialSliderPower.
        /// </summary>
        private static double FromExponentialSliderPosition(float sliderPosition, double min, double max)
        {
            var range = max - min;
            if (range <= 1e-9)
            {
                return min;
            }

            // The position is clamped to [0, 1] before it is raised to the power, so out-of-range
            // input still yields a value within [min, max].
            var eased = Math.Pow(Math.Clamp((double)sliderPosition, 0d, 1d), ExponentialSliderPower);
            return min + range * eased;
        }

        /// <summary>
        /// Maps a value to a slider position in proportion to where it falls in the range. For
        /// example, with a range of 10 to 110, a value of 60 gives 0.5.
        /// </summary>
        private static float ToLinearSliderPosition(double value, double min, double max)
        {
            var range = max - min;
            if (range <= 1e-9)
            {
                return 0f;
            }

            var linearNormalized = Math.Clamp((value - min) / range, 0d, 1d);
            return (float)linearNormalized;
        }

        /// <summary>
        /// The linear inverse: position 0.5 with a range of 10 to 110 gives 60. A near-empty range
        /// returns min.
        /// </summary>
        private static double FromLinearSliderPosition(float sliderPosition, double min, double max)
        {
            var range = max - min;
            if (range <= 1e-9)
            {
                return min;
            }

            var normalized = Math.Clamp((double)sliderPosition, 0d, 1d);
            return min + range * normalized;
        }

        /// <summary>
        /// Builds the buffer and focus key for double-valued fields. The bounds are formatted with
        /// up to four decimals in the invariant culture, so the key does not depend on the user's
        /// locale.
        /// </summary>
        private static string BuildNumericFieldKey(string family, string label, double min, double max)
        {
            return family + ":" + label + ":" + min.ToString("0.####", CultureInfo.InvariantCulture)
                   + ":" + max.ToString("0.####", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The integer version of the key, for example "int:Seats:1:100", written in plain digits.
        /// </summary>
        private static string BuildNumericFieldKey(string family, string label, int min, int max)
        {
            return family + ":" + label + ":" + min + ":" + max;
        }

        /// <summary>
        /// Derives a GUI control name from the key's hash, which gives the same field the same name
        /// on every frame so the focus check can find it.
        /// </summary>
        private static string BuildControlName(string prefix, string key)
        {
            return prefix + "-input-" + key.GetHashCode().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses typed decimal input in a way that tolerates locale differences. Blank input fails
        /// with 0.
        /// </summary>
        private static bool TryParseDecimalCandidate(string rawInput, out double value)
        {
            if (string.IsNullOrWhiteSpace(rawInput))
            {
                value = 0d;
                return false;
            }

            // Spaces and non-breaking spaces are removed and commas become dots, so "2,5" parses
            // as 2.5 and "1 250" as 1250.
            var normalized = rawInput
                .Trim()
                .Replace(" ", string.Empty)
                .Replace("\u00A0", string.Empty)
                .Replace(',', '.');
            return double.TryParse(
                normalized,
                NumberStyles.Float | NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture,
                out value);
        }

        /// <summary>
        /// Parses typed integer input. Blank input fails with 0.
        /// </summary>
        private static bool TryParseIntegerCandidate(string rawInput, out int value)
        {
            if (string.IsNullOrWhiteSpace(rawInput))
            {
                value = 0;
                return false;
            }

            // Commas are dropped as grouping marks, so "1,200" gives 1200. Input with a decimal
            // point still fails, because the integer style allows no fraction.
            var normalized = rawInput
                .Trim()
                .Replace(" ", string.Empty)
                .Replace("\u00A0", string.Empty)
                .Replace(",", string.Empty);
            return int.TryParse(
                normalized,
                NumberStyles.Integer | NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture,
                out value);
        }

        #endregion

        #region Modifier Tooltips and Breakdown

        /// <summary>
        /// Starts a new tooltip frame. It clears the registered icons and the hover candidate but
        /// keeps the tracked and visible ids, so the hover delay continues across frames.
        /// </summary>
        private void BeginModifierTooltipFrame()
        {
            _modifierTooltipEntries.Clear();
            _hasModifierTooltipHoverCandidate = false;
            _modifierTooltipHoverCandidateId = string.Empty;
            _modifierTooltipHoverCandidateDistance = float.MaxValue;
        }

        /// <summary>
        /// Fully resets the tooltip state, including the hover timer and the visible popup, so no
        /// tooltip stays open after its icons stop being drawn.
        /// </summary>
        private void ClearModifierTooltipInteraction()
        {
            _modifierTooltipEntries.Clear();
            _hasModifierTooltipHoverCandidate = false;
            _modifierTooltipHoverCandidateId = string.Empty;
            _modifierTooltipHoverCandidateDistance = float.MaxValue;
            _modifierTooltipTrackedId = string.Empty;
            _modifierTooltipTrackedSinceTime = 0f;
            _modifierTooltipVisibleId = string.Empty;
        }

        /// <summary>
        /// Draws a label with the label on the left and the tooltip icon pushed to the right edge
        /// of the row.
        /// </summary>
        private void DrawModifierLabelWithTooltip(string label, ModifierTooltipDefinition tooltip)
        {
            GUILayout.BeginHorizontal(GUILayout.ExpandWidth(true));
            GUILayout.Label(label, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            DrawModifierTooltipIcon(tooltip);
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Draws a boxed report row with the label in a fixed-width column, so values line up
        /// across rows.
        /// </summary>
        private static void DrawMetric(string label, string value)
        {
            GUILayout.BeginHorizontal(GUI.skin.box);
            GUILayout.Label(label, GUILayout.Width(ReportLabelColumnWidth));
            GUILayout.Label(value);
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Uses the breakdown's own total as the expected total, so the residual is zero and no
        /// adjustment line is added.
        /// </summary>
        private static ModifierTooltipDefinition BuildProductionBreakdownTooltip(
            string id,
            string title,
            ProductionBreakdown breakdown,
            string format)
        {
            return BuildProductionBreakdownTooltip(
                id,
                title,
                breakdown,
                breakdown.Total,
                format,
                "Post-development production adjustment");
        }

        /// <summary>
        /// Lists each breakdown item, then an adjustment line for any gap between expectedTotal and
        /// the items' total, then a separator and the total. For example, items summing to 100 with
        /// an expected total of 112 add an adjustment line of 12.
        /// </summary>
        private static ModifierTooltipDefinition BuildProductionBreakdownTooltip(
            string id,
            string title,
            ProductionBreakdown breakdown,
            double expectedTotal,
            string format,
            string adjustmentLabel)
        {
            // The extra three slots hold the optional adjustment line, the separator and the
            // total.
            var lines = new List<string>(breakdown.Items.Count + 3);
            for (var index = 0; index < breakdown.Items.Count; index++)
            {
                var item = breakdown.Items[index];
                lines.Add(item.Label + ": " + FormatUiNumber(item.Amount, format));
            }

            // Gaps of 0.0001 or less count as rounding and add no line.
            var residual = expectedTotal - breakdown.Total;
            if (Math.Abs(residual) > 0.0001)
            {
                lines.Add(adjustmentLabel + ": " + FormatUiNumber(residual, format));
            }

            lines.Add("------------------------------");
            lines.Add("Total: " + FormatUiNumber(expectedTotal, format));
            // The lines are passed as the last constructor argument, and the two arguments before
            // it are null.
            return new ModifierTooltipDefinition(id, title, null, null, lines);
        }

        /// <summary>
        /// Draws a toggle with a tooltip icon at the far right of its row and returns the toggle's
        /// new state.
        /// </summary>
        private bool DrawModifierToggleWithTooltip(bool currentValue, string label, ModifierTooltipDefinition tooltip)
        {
            GUILayout.BeginHorizontal(GUILayout.ExpandWidth(true));
            var value = GUILayout.Toggle(currentValue, label, GUILayout.ExpandWidth(false));
            GUILayout.FlexibleSpace();
            DrawModifierTooltipIcon(tooltip);
            GUILayout.EndHorizontal();
            return value;
        }

        /// <summary>
        /// Reserves a fixed-size icon rect, draws the circle and a question mark, registers the
        /// tooltip for this frame, and during Repaint nominates the icon as the hover target if the
        /// mouse is close enough.
        /// </summary>
        private void DrawModifierTooltipIcon(ModifierTooltipDefinition tooltip)
        {
            var iconRect = GUILayoutUtility.GetRect(
                ModifierTooltipIconSize,
                ModifierTooltipIconSize,
                GUILayout.Width(ModifierTooltipIconSize),
                GUILayout.Height(ModifierTooltipIconSize),
                GUILayout.ExpandWidth(false));

            // The circle texture is drawn only during Repaint, and GUI.color is restored
            // afterwards so the tint does not leak into later controls.
            if (Event.current != null && Event.current.type == EventType.Repaint)
            {
                var previousColor = GUI.color;
                GUI.color = new Color(0.20f, 0.25f, 0.33f, 0.95f);
                GUI.DrawTexture(iconRect, GetModifierTooltipCircleTexture(), ScaleMode.StretchToFill, true);
                GUI.color = previousColor;
            }

            GUI.Label(iconRect, "?", GetModifierTooltipQuestionStyle());

            // The anchor sits just right of the icon and slightly above it. It is stored in screen
            // space so the overlay can convert it back into its own GUI space.
            var anchorScreen = GUIUtility.GUIToScreenPoint(new Vector2(iconRect.xMax + 8f, iconRect.yMin - 4f));
            _modifierTooltipEntries[tooltip.Id] = new ModifierTooltipFrameEntry(tooltip, anchorScreen);

            // Hover is judged only during Repaint. The entry is still registered on other event
            // types, keyed by id so a later draw of the same id replaces it.
            if (Event.current == null || Event.current.type != EventType.Repaint)
            {
                return;
            }

            // Icons farther than the hover radius are not nominated.
            if (!TryGetModifierTooltipHoverDistance(iconRect, out var distance))
            {
                return;
            }

            // When several icons are within the radius, the one nearest the mouse wins.
            if (!_hasModifierTooltipHoverCandidate || distance < _modifierTooltipHoverCandidateDistance)
            {
                _hasModifierTooltipHoverCandidate = true;
                _modifierTooltipHoverCandidateId = tooltip.Id;
                _modifierTooltipHoverCandidateDistance = distance;
            }
        }

        /// <summary>
        /// Measures from the mouse to the icon's centre and succeeds only within
        /// ModifierTooltipHoverRadiusPixels, so the hover area is a circle, not the icon's square.
        /// </summary>
        private static bool TryGetModifierTooltipHoverDistance(Rect iconRect, out float distance)
        {
            distance = float.MaxValue;
            if (Event.current == null)
            {
                return false;
            }

            distance = Vector2.Distance(Event.current.mousePosition, iconRect.center);
            return distance <= ModifierTooltipHoverRadiusPixels;
        }

        /// <summary>
        /// Decides which tooltip is shown by applying the hover delay, then draws its popup. It
        /// reads the entries and the hover candidate that icon draws record after
        /// BeginModifierTooltipFrame clears them.
        /// </summary>
        private void DrawModifierTooltipOverlay(Vector2 virtualScreenSize)
        {
            var currentEvent = Event.current;
            // The hover timer runs only during Repaint passes, which are also the only passes
            // where candidates are nominated.
            if (currentEvent == null || currentEvent.type != EventType.Repaint)
            {
                return;
            }

            if (_hasModifierTooltipHoverCandidate)
            {
                var now = Time.unscaledTime;
                // When the hovered icon changes, the timer restarts and the visible popup is
                // hidden, so moving between icons always waits the full delay again.
                if (!string.Equals(_modifierTooltipTrackedId, _modifierTooltipHoverCandidateId, StringComparison.Ordinal))
                {
                    _modifierTooltipTrackedId = _modifierTooltipHoverCandidateId;
                    _modifierTooltipTrackedSinceTime = now;
                    _modifierTooltipVisibleId = string.Empty;
                }

                // The popup appears once the same candidate has stayed hovered for
                // ModifierTooltipHoverDelaySeconds of unscaled time, so it is not affected by the
                // game's time scale.
                if (now - _modifierTooltipTrackedSinceTime >= ModifierTooltipHoverDelaySeconds)
                {
                    _modifierTooltipVisibleId = _modifierTooltipHoverCandidateId;
                }
            }
            else
            {
                // With nothing hovered, all tracking is dropped, and the next hover starts from
                // zero.
                _modifierTooltipTrackedId = string.Empty;
                _modifierTooltipTrackedSinceTime = 0f;
                _modifierTooltipVisibleId = string.Empty;
            }

            // Nothing is drawn if no id is visible or if the visible icon was not registered in
            // this frame.
            if (string.IsNullOrWhiteSpace(_modifierTooltipVisibleId) || !_modifierTooltipEntries.TryGetValue(_modifierTooltipVisibleId, out var entry))
            {
                return;
            }

            DrawModifierTooltipPopup(entry, virtualScreenSize);
        }

        /// <summary>
        /// Sizes the popup to its content, keeps it on screen, and draws a framed panel with the
        /// title above the body.
        /// </summary>
        private void DrawModifierTooltipPopup(ModifierTooltipFrameEntry entry, Vector2 virtualScreenSize)
        {
            var titleStyle = GetModifierTooltipTitleStyle();
            var bodyStyle = GetModifierTooltipBodyStyle();
            var bodyText = BuildModifierTooltipBodyText(entry.Definition);

            // The width is capped at 540 and at the screen width minus 16, which leaves at least
            // an 8-pixel margin on narrow screens.
            var width = Mathf.Min(540f, virtualScreenSize.x - 16f);
            var innerWidth = width - 20f;
            var titleHeight = titleStyle.CalcHeight(new GUIContent(entry.Definition.Title), innerWidth);
            var bodyHeight = bodyStyle.CalcHeight(new GUIContent(bodyText), innerWidth);
            // The height is 10 padding + title + 6 gap + body + 10 padding. For example, a title
            // of 18 and a body of 60 give 104.
            var height = 20f + titleHeight + 6f + bodyHeight;

            // The stored screen anchor is converted into the current GUI space, which can differ
            // from the space where the icon was drawn.
            var anchorLocal = GUIUtility.ScreenToGUIPoint(entry.AnchorScreen);
            var x = anchorLocal.x;
            var y = anchorLocal.y;

            // If the popup would overflow on the right, it flips to the left of the anchor, but
            // never past an 8-pixel left margin.
            if (x + width > virtualScreenSize.x - 8f)
            {
                x = Mathf.Max(8f, x - width - 12f);
            }

            // If it would overflow at the bottom, it moves up to sit 8 pixels above the bottom
            // edge, and never above y = 8.
            if (y + height > virtualScreenSize.y - 8f)
            {
                y = Mathf.Max(8f, virtualScreenSize.y - height - 8f);
            }

            // Build 1px inward background/border panel directly.
            var outerRect = new Rect(x, y, width, height);
            // The outer rect draws first and the inner rect inset by 1 pixel draws over it, so
            // only a 1-pixel ring of the outer color is left as the border.
            var innerRect = new Rect(outerRect.x + 1f, outerRect.y + 1f, outerRect.width - 2f, outerRect.height - 2f);
            DrawRect(outerRect, new Color(0.09f, 0.11f, 0.14f, 0.98f));
            DrawRect(innerRect, new Color(0.13f, 0.16f, 0.20f, 0.98f));

            var cursorX = innerRect.x + 10f;
            var cursorY = innerRect.y + 10f;

            GUI.Label(new Rect(cursorX, cursorY, innerWidth, titleHeight), entry.Definition.Title, titleStyle);
            cursorY += titleHeight + 6f;
            GUI.Label(new Rect(cursorX, cursorY, innerWidth, bodyHeight), bodyText, bodyStyle);
        }

        /// <summary>
        /// Joins the tooltip's lines into one rich-text string. Positive lines get a colored plus,
        /// negative lines a colored minus, and neutral lines are tinted. Blank lines are skipped in
        /// every group.
        /// </summary>
        private static string BuildModifierTooltipBodyText(ModifierTooltipDefinition tooltip)
        {
            var lines = new List<string>(tooltip.PositiveLines.Count + tooltip.NegativeLines.Count + tooltip.NeutralLines.Count);

            for (var index = 0; index < tooltip.PositiveLines.Count; index++)
            {
                var line = tooltip.PositiveLines[index];
                if (!string.IsNullOrWhiteSpace(line))
                {
                    lines.Add("<color=#66D26E>+</color> " + line);
                }
            }

            for (var index = 0; index < tooltip.NegativeLines.Count; index++)
            {
                var line = tooltip.NegativeLines[index];
                if (!string.IsNullOrWhiteSpace(line))
                {
                    lines.Add("<color=#F06D6D>-</color> " + line);
                }
            }

            for (var index = 0; index < tooltip.NeutralLines.Count; index++)
            {
                var line = tooltip.NeutralLines[index];
                if (!string.IsNullOrWhiteSpace(line))
                {
                    lines.Add("<color=#D7DEE6>" + line + "</color>");
                }
            }

            // If every line was blank or missing, a placeholder is shown so the popup never has an
            // empty body.
            if (lines.Count == 0)
            {
                lines.Add("<color=#D7DEE6>No notes available.</color>");
            }

            return string.Join("\n", lines);
        }

        /// <summary>
        /// Returns the white anti-aliased circle used behind the icon. It is created once and
        /// cached in a field, and the icon tints it with GUI.color.
        /// </summary>
        private Texture2D GetModifierTooltipCircleTexture()
        {
            if (_modifierTooltipCircleTexture != null)
            {
                return _modifierTooltipCircleTexture;
            }

            const int size = 64;
            // HideAndDontSave keeps the generated texture out of the hierarchy and out of scene
            // saving and unloading, so the cache stays valid.
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave
            };
            texture.filterMode = FilterMode.Bilinear;
            texture.wrapMode = TextureWrapMode.Clamp;

            var pixels = new Color[size * size];
            // For a size of 64 the radius is 31.5, centred between the middle pixels so the circle
            // is symmetric.
            var radius = (size - 1) / 2f;
            var center = new Vector2(radius, radius);
            for (var y = 0; y < size; y++)
            {
                for (var x = 0; x < size; x++)
                {
                    var distance = Vector2.Distance(new Vector2(x, y), center);
                    // Alpha is 1 inside the circle and 0 outside, with a one-pixel ramp at the
                    // edge. For example, a pixel 31 from the centre gets an alpha of 0.5.
                    var alpha = Mathf.Clamp01(radius - distance);
                    pixels[(y * size) + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            texture.SetPixels(pixels);
            // The pixels are uploaded without mipmaps, and the texture is made non-readable, so
            // its CPU-side copy can be released.
            texture.Apply(false, true);
            _modifierTooltipCircleTexture = texture;
            return _modifierTooltipCircleTexture;
        }
        #endregion
    }
}
