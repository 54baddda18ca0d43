/*
 * One parameter's bonus line: required versus actual value, their excess ratio, and the bonus
 * awarded.
 */
namespace GalviVo.Core.GovernmentContracts;

public readonly record struct GovernmentContractParameterBonus(
    GovernmentContractParameter Parameter,
    double RequiredValue,
    double ActualValue,
    double ExcessRatio,
    double BonusValue);
