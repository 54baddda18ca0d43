/*
 * Bundles the outcome of an acceptance attempt: accepted flag, message, funding granted and
 * compliance report.
 */
namespace GalviVo.Core.GovernmentContracts;

public sealed record GovernmentContractAcceptanceResult(
    bool IsAccepted,
    string Message,
    double UpfrontFundingGranted,
    GovernmentContractComplianceReport Compliance);
