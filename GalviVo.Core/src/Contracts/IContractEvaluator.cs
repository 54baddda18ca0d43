/*
 * Declares an evaluator that checks one contract against one aircraft and returns a report.
 */
using GalviVo.Core.Aircraft;

namespace GalviVo.Core.Contracts;

public interface IContractEvaluator
{
    ContractEvaluationReport Evaluate(Contract contract, GalviVo.Core.Aircraft.Aircraft aircraft);
}
