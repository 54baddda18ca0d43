/*
 * Disposable scopes that pair a setup step with its undo, plus an immutable holder of KPI display
 * text. The report scope opens an IMGUI vertical group and raises a static nesting depth, and
 * disposing closes both. The calculation scope lowers its runner's calculation depth on dispose
 * and clears calculation state once that depth reaches zero.
 */
using System;
using UnityEngine;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Accounting;
using GalviVo.Core.Airframes;
using GalviVo.Core.Campaign;
using GalviVo.Core.Categories;
using GalviVo.Core.Contracts;
using GalviVo.Core.Engines;
using GalviVo.Core.Factories;
using GalviVo.Core.Fleet;
using GalviVo.Core.Research;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        private sealed partial class UnifiedMachineReportScope : IDisposable
        {
            /// <summary>
            /// Stops a second Dispose from decrementing the depth again or ending a vertical group
            /// that was already closed.
            /// </summary>
            private bool disposed;

            public UnifiedMachineReportScope()
            {
                GUILayout.BeginVertical(GUIStyle.none);
                s_unifiedMachineReportDepth++;
            }

            public void Dispose()
            {
                if (disposed)
                    return;
                s_unifiedMachineReportDepth--;
                GUILayout.EndVertical();
                disposed = true;
            }
        }

        private readonly struct ModernKpiItem
        {
            public ModernKpiItem(
                string label,
                string value,
                string delta = null,
                ModernUiTone deltaTone = ModernUiTone.Neutral,
                ModernKpiIcon icon = ModernKpiIcon.None)
            {
                // Null label and value become empty strings, while a null Delta is kept as given.
                Label = label ?? string.Empty;
                Value = value ?? string.Empty;
                Delta = delta;
                DeltaTone = deltaTone;
                Icon = icon;
            }

            public string Label { get; }
            public string Value { get; }
            public string Delta { get; }
            public ModernUiTone DeltaTone { get; }
            public ModernKpiIcon Icon { get; }
        }

        private sealed class RuntimeCalculationScope : IDisposable
        {
            private GalviVoLaunchRunner owner;

            public RuntimeCalculationScope(GalviVoLaunchRunner runner)
            {
                owner = runner;
            }

            public void Dispose()
            {
                if (owner == null)
                    return;
                GalviVoLaunchRunner runner = owner;
                // Clearing runs only at the outermost scope: a depth of 2 drops to 1 with no
                // clear, then 1 drops to 0 and clears. Nulling owner makes any later Dispose call
                // a no-op.
                if (--runner._calculationScopeDepth == 0)
                    runner.ClearCalculationScope();
                owner = null;
            }
        }
    }
}
