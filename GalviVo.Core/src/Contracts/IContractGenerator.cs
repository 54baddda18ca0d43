/*
 * Declares a generator that produces a read-only list of contracts for a given month index.
 */
using System.Collections.Generic;

namespace GalviVo.Core.Contracts;

public interface IContractGenerator
{
    IReadOnlyList<Contract> GenerateMonthlyContracts(int monthIndex);
}
