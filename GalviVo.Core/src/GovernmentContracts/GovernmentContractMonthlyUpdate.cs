/*
 * Bundles what one monthly government contract step produced: generated, expired and evaluated
 * contracts, the evaluation result, the created delivery contract, and event messages.
 */
namespace GalviVo.Core.GovernmentContracts;

using System.Collections.Generic;

public sealed record GovernmentContractMonthlyUpdate(
    GovernmentContract GeneratedContract,
    GovernmentContract ExpiredContract,
    GovernmentContract EvaluatedContract,
    GovernmentContractEvaluationResult EvaluationResult,
    GovernmentDeliveryContract CreatedDeliveryContract,
    IReadOnlyList<string> Events);
