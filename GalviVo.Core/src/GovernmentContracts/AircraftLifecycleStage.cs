/*
 * Stages of an aircraft: concept, in development, or completed, with values 0 to 2.
 */
using System.Diagnostics.CodeAnalysis;
using GalviVo.Core.Aircraft;
using GalviVo.Core.Contracts;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.GovernmentContracts;

public enum AircraftLifecycleStage
{
    Concept = 0,
    InDevelopment,
    Completed
}
