/*
 * Declares a monthly simulation system over a reference-type state, with a string id and an
 * integer execution order.
 */
using System.Diagnostics.CodeAnalysis;

namespace GalviVo.Core.Simulation;

public interface IMonthlySimulationSystem<TState>
    where TState : class
{
    string SystemId { get; }
    int ExecutionOrder { get; }
    void Execute(MonthlySimulationContext<TState> context);
}
