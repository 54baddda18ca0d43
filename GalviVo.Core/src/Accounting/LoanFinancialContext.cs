/*
 * Positional record grouping cash, three asset values, monthly accounting history and the current
 * month index.
 */
using System.Collections.Generic;

namespace GalviVo.Core.Accounting;

public sealed record LoanFinancialContext(
    double Cash,
    double InventoryValue,
    double FactoryResaleValue,
    double EquipmentScrapValue,
    IReadOnlyList<MonthlyAccountingSnapshot> AccountingHistory,
    int CurrentMonthIndex);
