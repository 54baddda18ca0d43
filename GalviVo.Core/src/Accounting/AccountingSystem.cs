/*
 * Keeps a simulated company's cash book and, once switched on, a double-entry accrual ledger that
 * runs beside it. Most register calls validate their amounts, update the accumulator for the month
 * index, and move cash through AppendTransaction. AppendTransaction appends a numbered
 * transaction, mirrors it into the journal through RecordCashJournal and PostSigned, and refreshes
 * the current year's tax provision. Non-cash events write journal entries directly through Post:
 * depreciation at CloseMonth, inventory reconciliation and asset disposal. CreateSnapshot and
 * RestoreSnapshot serialize the accumulators, transactions and accrual state, and restore
 * cross-checks the accrual journal against the monthly figures before clearing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalviVo.Core.Math;
using GalviVo.Core.Simulation;

namespace GalviVo.Core.Accounting
{
    using Math = System.Math;

    /// <summary>
    /// Owns all ledger state for one campaign; the collections below change only through its
    /// methods, and Revision is raised as journal posts, cash transactions, new months, tax
    /// refreshes and restores happen.
    /// </summary>
    public sealed class AccountingSystem
    {
        /// <summary>
        /// Flat rate applied to taxable profit by RefreshTaxProvision and re-checked per tax year
        /// during snapshot validation; a year with 1,000 of taxable profit is assessed 200.
        /// </summary>
        public const double ProfitTaxRate = 0.2;

        /// <summary>
        /// Inventory value last booked to the Inventory account; ReconcileInventory posts only the
        /// difference between a new total and this figure.
        /// </summary>
        private double _accrualInventory;
        /// <summary>
        /// Closing loss carryforward of the most recently finalized tax year, set by
        /// SettlePriorYearTax and checked against the tax register on restore.
        /// </summary>
        private double _lossCarryforward;

        /// <summary>
        /// Becomes true only through EnableAccrualAccounting or a restored snapshot with accrual
        /// state; while false, cash transactions are not journalized and depreciation, inventory
        /// reconciliation and tax methods return early.
        /// </summary>
        public bool AccrualEnabled { get; private set; }
        public long Revision { get; private set; }
        public double TaxLossCarryforward => _lossCarryforward;

        /// <summary>
        /// Accrual journal in posting order; each entry's Sequence is its one-based position, the
        /// same rule ValidateAccrualSnapshot enforces on load.
        /// </summary>
        private readonly List<AccountingJournalEntry> _journal = new List<AccountingJournalEntry>();
        /// <summary>
        /// Fixed asset register keyed by ordinal asset ID; improvements are separate records whose
        /// IDs extend the parent ID with ":improvement:".
        /// </summary>
        private readonly Dictionary<string, FixedAssetRecord> _assets = new Dictionary<string, FixedAssetRecord>(StringComparer.Ordinal);
        /// <summary>
        /// Tax year records keyed by calendar year, created and updated by RefreshTaxProvision and
        /// frozen once Finalized is set.
        /// </summary>
        private readonly Dictionary<int, TaxYearRecord> _taxYears = new Dictionary<int, TaxYearRecord>();
        /// <summary>
        /// One accumulator per month index, holding that month's income, costs, inventory, loan and
        /// accrual figures.
        /// </summary>
        private readonly Dictionary<int, MonthlyAccumulator> _monthAccumulators = new Dictionary<int, MonthlyAccumulator>();
        /// <summary>
        /// Cash transactions in sequence order; referenceId lookups on this list make several
        /// register methods no-ops when they are repeated.
        /// </summary>
        private readonly List<AccountingTransactionEntry> _transactions = new List<AccountingTransactionEntry>();
        /// <summary>
        /// Sequence for the next cash transaction; it starts at 1, and after a restore it is one
        /// past the highest loaded sequence.
        /// </summary>
        private int _nextTransactionSequence = 1;

        /// <summary>
        /// Starting cash becomes the balance without a transaction, so the first transaction's
        /// CashAfterTransaction already includes it.
        /// </summary>
        public AccountingSystem(double startingCash)
        {
            Numeric.ThrowIfNotFinite(startingCash, nameof(startingCash));
            Cash = startingCash;
        }

        public double Cash { get; private set; }

        public IReadOnlyList<AccountingTransactionEntry> GetTransactions()
        {
            return _transactions.AsReadOnly();
        }

        /// <summary>
        /// AsReadOnly wraps the live journal list, so the returned view reflects later posts.
        /// </summary>
        public IReadOnlyList<AccountingJournalEntry> GetJournal() => _journal.AsReadOnly();
        /// <summary>
        /// Assets and tax years come back as clones made by CloneAsset and CloneTaxYear, so editing
        /// a returned record leaves the register unchanged; tax years are ordered by year.
        /// </summary>
        public IReadOnlyList<FixedAssetRecord> GetAssets() => _assets.Values.Select(CloneAsset).ToArray();
        public IReadOnlyList<TaxYearRecord> GetTaxYears() => _taxYears.Values.OrderBy(t => t.Year).Select(CloneTaxYear).ToArray();
        /// <summary>
        /// Switches the accrual ledger on once; a second call returns before checking its
        /// arguments. It must run before any transaction or month exists. The journal has to open
        /// with an entry carrying the existing cash into OpeningEquity, because restore validation
        /// later requires the journal's Cash balance to equal Cash.
        /// </summary>
        public void EnableAccrualAccounting(int monthIndex, SimulationDate date, double openingInventoryValue = 0)
        {
            if (AccrualEnabled) return;
            ValidateAmount(openingInventoryValue, nameof(openingInventoryValue));
            if (_transactions.Count != 0 || _monthAccumulators.Count != 0)
                throw new InvalidOperationException("Accrual accounting must begin with a new campaign opening balance.");
            AccrualEnabled = true;
            // PostSigned lets negative starting cash open as a credit: with Cash at -100 this
            // posts debit OpeningEquity, credit Cash 100.
            PostSigned(monthIndex, date, LedgerAccount.Cash, LedgerAccount.OpeningEquity, Cash, "Opening capital", "opening:cash");
            // Set before posting so the first ReconcileInventory measures its delta from the
            // opening value; a zero opening value posts nothing because Post drops zero amounts.
            _accrualInventory = openingInventoryValue;
            Post(monthIndex, date, LedgerAccount.Inventory, LedgerAccount.OpeningEquity, openingInventoryValue, "Opening inventory", "opening:inventory");
            // The flag makes this month's snapshot carry the accrual marker that restore
            // validation demands on every month.
            GetOrCreateAccumulator(monthIndex, date).AccrualEnabled = true;
        }

        /// <summary>
        /// Books the gap between a fresh inventory valuation and the last booked value against
        /// CostOfSales, then refreshes tax. Example: booked 500 and a new total of 650 give delta
        /// 150, posted as debit Inventory, credit CostOfSales. A later total of 400 gives -250,
        /// which PostSigned turns into debit CostOfSales, credit Inventory 250. The month's
        /// InventoryChange collects the same delta for the profit figures.
        /// </summary>
        public void ReconcileInventory(int monthIndex, SimulationDate date, double totalInventoryValue, string referenceId)
        {
            if (!AccrualEnabled) return;
            ValidateAmount(totalInventoryValue, nameof(totalInventoryValue));
            double delta = totalInventoryValue - _accrualInventory;
            if (delta != 0)
            {
                PostSigned(monthIndex, date, LedgerAccount.Inventory, LedgerAccount.CostOfSales, delta,
                    "Inventory and work in progress reclassification", referenceId);
                GetOrCreateAccumulator(monthIndex, date).InventoryChange += delta;
                _accrualInventory = totalInventoryValue;
            }
            // Flag is set even when the delta is zero, so every month passed through here counts
            // as an accrual month.
            GetOrCreateAccumulator(monthIndex, date).AccrualEnabled = true;
            RefreshTaxProvision(monthIndex, date);
        }

        /// <summary>
        /// Helper for the register methods that receive inventory by design; all reconciliations in
        /// one month share the reference "inventory:{monthIndex}".
        /// </summary>
        private void ReconcileProvidedInventory(int monthIndex, SimulationDate date,
            IReadOnlyDictionary<string, InventoryValueEntry> inventory)
        {
            if (AccrualEnabled) ReconcileInventory(monthIndex, date, inventory.Values.Sum(v => v.TotalValue), $"inventory:{monthIndex}");
        }

        /// <summary>
        /// Pays an operating expense in cash and journals it to OperatingExpenses. A non-blank
        /// referenceId already present in the transaction list makes the call a no-op, so a retry
        /// with the same ID is not charged twice; a blank ID skips that check.
        /// </summary>
        public void RegisterOperatingExpense(int monthIndex, SimulationDate date, double amount, string description, string referenceId)
        {
            ValidateAmount(amount, nameof(amount));
            if (!string.IsNullOrWhiteSpace(referenceId) && _transactions.Exists(t => t.ReferenceId == referenceId)) return;
            // The accumulator total is raised before the cash transaction, because
            // AppendTransaction refreshes the tax provision by reading the accumulators.
            GetOrCreateAccumulator(monthIndex, date).OtherOperatingExpenses += amount;
            AppendTransaction(monthIndex, date, description, -amount,
                AccountingTransactionKind.SupplierPayment, referenceId, LedgerAccount.OperatingExpenses);
            // The month's closing cash is updated after each transaction so snapshots show the
            // balance at the latest posting.
            GetOrCreateAccumulator(monthIndex, date).CashAfterTransactions = Cash;
            RefreshTaxProvision(monthIndex, date);
        }

        /// <summary>
        /// Records funding both as month income and in its own funding total, received in cash and
        /// credited to GovernmentFundingIncome through the kind mapping in RecordCashJournal. A
        /// referenceId already present on a transaction returns without posting.
        /// </summary>
        public void RegisterGovernmentDevelopmentFunding(int monthIndex, SimulationDate date, double amount, string referenceId)
        {
            ValidateAmount(amount, nameof(amount));
            if (_transactions.Exists(t => t.ReferenceId == referenceId)) return;
            GetOrCreateAccumulator(monthIndex, date).Income += amount;
            GetOrCreateAccumulator(monthIndex, date).GovernmentDevelopmentFunding += amount;
            AppendTransaction(monthIndex, date, "Government development funding earned", amount,
                AccountingTransactionKind.GovernmentDevelopmentFunding, referenceId);
            GetOrCreateAccumulator(monthIndex, date).CashAfterTransactions = Cash;
            RefreshTaxProvision(monthIndex, date);
        }

        /// <summary>
        /// Registers a new fixed asset and pays for it. The ID must be non-blank and unused,
        /// otherwise ArgumentException is thrown before any cash moves. Equipment gets 120 months
        /// of useful life and any other kind 360. Thus 12,000 of equipment depreciates 100 a month,
        /// and so does 36,000 of another kind.
        /// </summary>
        public void RegisterAssetPurchase(int monthIndex, SimulationDate date, string assetId, string name,
            double amount, FixedAssetKind kind, int inServiceMonthIndex)
        {
            ValidateAmount(amount, nameof(amount));
            if (string.IsNullOrWhiteSpace(assetId) || _assets.ContainsKey(assetId))
                throw new ArgumentException("A purchased asset requires a unique stable ID.", nameof(assetId));
            _assets.Add(assetId, new FixedAssetRecord
            {
                AssetId = assetId, Name = name, Kind = kind, OriginalCost = amount,
                InServiceMonthIndex = inServiceMonthIndex,
                UsefulLifeMonths = kind == FixedAssetKind.Equipment ? 120 : 360
            });
            // Cash leaves through RegisterCapitalExpense with kind AssetPurchase, which the
            // journal maps to debit FixedAssets, credit Cash.
            RegisterCapitalExpense(monthIndex, date, amount, name, "asset-purchase:" + assetId);
        }

        /// <summary>
        /// Adds cost to an active asset by registering a separate improvement asset of the same
        /// kind with its own in-service month, so the added cost depreciates on its own schedule.
        /// Unknown or disposed parents throw.
        /// </summary>
        public void AddAssetCost(int monthIndex, SimulationDate date, string assetId, double amount,
            int inServiceMonthIndex)
        {
            ValidateAmount(amount, nameof(amount));
            if (!_assets.TryGetValue(assetId, out FixedAssetRecord existing) || existing.Disposed)
                throw new ArgumentException("Unknown active fixed asset.", nameof(assetId));
            // The suffix is the register size at call time: with two records registered, parent
            // "press" yields "press:improvement:2". RegisterAssetDisposal finds these records by
            // the ":improvement:" prefix.
            string improvementId = assetId + ":improvement:" + _assets.Count;
            RegisterAssetPurchase(monthIndex, date, improvementId, existing.Name + " improvement", amount,
                existing.Kind, inServiceMonthIndex);
        }

        /// <summary>
        /// Sets the month from which CloseMonth starts depreciating an asset; unknown or disposed
        /// IDs are ignored without error.
        /// </summary>
        public void SetAssetInService(string assetId, int monthIndex)
        {
            if (!_assets.TryGetValue(assetId, out FixedAssetRecord asset) || asset.Disposed) return;
            // Once a depreciation month is recorded (LastDepreciationMonth of zero or more), only
            // the current in-service month may be passed again, so booked depreciation cannot be
            // reset by moving the start.
            if (asset.LastDepreciationMonth >= 0 && monthIndex != asset.InServiceMonthIndex)
                throw new InvalidOperationException("An in-service asset cannot be restarted to erase depreciation.");
            asset.InServiceMonthIndex = monthIndex;
            Revision++;
        }

        /// <summary>
        /// Sells an asset together with its undisposed improvements. Proceeds are credited to
        /// AssetDisposalGain, accumulated depreciation is cleared against FixedAssets, and the
        /// remaining book value is debited to AssetDisposalGain. That leaves AssetDisposalGain at
        /// proceeds minus book value. Example: cost 10,000 plus a 2,000 improvement, 3,000
        /// depreciated and 8,000 proceeds give book value 9,000. FixedAssets is credited 12,000 in
        /// total, and AssetDisposalGain nets to a 1,000 debit.
        /// </summary>
        public void RegisterAssetDisposal(int monthIndex, SimulationDate date, string assetId, double proceeds, string description)
        {
            ValidateAmount(proceeds, nameof(proceeds));
            if (!_assets.TryGetValue(assetId, out FixedAssetRecord asset) || asset.Disposed)
                throw new ArgumentException("Unknown active fixed asset.", nameof(assetId));
            // The prefix is the parent ID plus ":improvement:", so an unrelated asset whose ID
            // merely begins with the parent ID is not included.
            FixedAssetRecord[] related = _assets.Values.Where(a => !a.Disposed && (a.AssetId == assetId ||
                a.AssetId.StartsWith(assetId + ":improvement:", StringComparison.Ordinal))).ToArray();
            double cost = related.Sum(a => a.OriginalCost);
            double accumulated = related.Sum(a => a.AccumulatedDepreciation);
            MonthlyAccumulator acc = GetOrCreateAccumulator(monthIndex, date);
            // Proceeds and book value are kept apart; monthly retained earnings in restore
            // validation add the first and subtract the second.
            acc.AssetSaleProceeds += proceeds; acc.AssetDisposalBookValue += cost - accumulated;
            AppendTransaction(monthIndex, date, description, proceeds, AccountingTransactionKind.AssetSale, "asset-sale:" + assetId);
            Post(monthIndex, date, LedgerAccount.AccumulatedDepreciation, LedgerAccount.FixedAssets, accumulated,
                "Remove accumulated depreciation", "asset-sale:" + assetId);
            Post(monthIndex, date, LedgerAccount.AssetDisposalGain, LedgerAccount.FixedAssets, cost - accumulated,
                "Remove disposed asset book value", "asset-sale:" + assetId);
            // Records are flagged rather than removed, so they stay in snapshots while CloseMonth
            // and later disposals skip them.
            foreach (FixedAssetRecord relatedAsset in related) relatedAsset.Disposed = true;
            acc.CashAfterTransactions = Cash; RefreshTaxProvision(monthIndex, date);
        }

        /// <summary>
        /// Month-end step for the accrual ledger: charges one month of straight-line depreciation
        /// per eligible asset, then refreshes tax and records closing cash. Calling it twice for
        /// the same month books no second charge, because each charged asset's
        /// LastDepreciationMonth already equals that month.
        /// </summary>
        public void CloseMonth(int monthIndex, SimulationDate date)
        {
            if (!AccrualEnabled) return;
            MonthlyAccumulator acc = GetOrCreateAccumulator(monthIndex, date);
            acc.AccrualEnabled = true;
            foreach (FixedAssetRecord asset in _assets.Values)
            {
                // An asset is skipped when it is disposed, not in service (negative month), placed
                // in service after this month, already charged for this or a later month, or fully
                // depreciated.
                if (asset.Disposed || asset.InServiceMonthIndex < 0 || asset.InServiceMonthIndex > monthIndex || asset.LastDepreciationMonth >= monthIndex || asset.BookValue <= 0) continue;
                // Straight-line charge capped at the remaining book value: 1,000 of equipment over
                // 120 months charges about 8.33, and the final month charges only what is left.
                double charge = Math.Min(asset.BookValue, asset.OriginalCost / asset.UsefulLifeMonths);
                asset.AccumulatedDepreciation += charge; asset.LastDepreciationMonth = monthIndex; acc.DepreciationExpense += charge;
                Post(monthIndex, date, LedgerAccount.DepreciationExpense, LedgerAccount.AccumulatedDepreciation, charge,
                    "Monthly depreciation: " + asset.Name, "depreciation:" + asset.AssetId + ":" + monthIndex);
            }
            RefreshTaxProvision(monthIndex, date); acc.CashAfterTransactions = Cash; Revision++;
        }

        /// <summary>
        /// January step that finalizes last year's tax and pays what is still owed. It does nothing
        /// outside January, with accrual off, or when no month of the prior year exists.
        /// PaymentMonthIndex is set even when nothing is owed, so later calls stop before paying
        /// again.
        /// </summary>
        public void SettlePriorYearTax(int monthIndex, SimulationDate date)
        {
            if (!AccrualEnabled || date.Month != 1) return;
            int year = date.Year - 1;
            MonthlyAccumulator last = _monthAccumulators.Values.Where(m => m.Date.Year == year).OrderBy(m => m.MonthIndex).LastOrDefault();
            if (last == null) return;
            // A last refresh dated at the prior year's final month posts any remaining provision
            // into that year before it is locked; once finalized, RefreshTaxProvision ignores the
            // year.
            RefreshTaxProvision(last.MonthIndex, last.Date);
            TaxYearRecord record = _taxYears[year];
            // _lossCarryforward mirrors the finalized closing figure; next year's refresh reads
            // the same figure from this finalized record as its opening loss.
            if (!record.Finalized) { record.Finalized = true; _lossCarryforward = record.ClosingLossCarryforward; Revision++; }
            if (record.PaymentMonthIndex.HasValue) return;
            double payment = record.OutstandingTax;
            if (payment > 0)
            {
                GetOrCreateAccumulator(monthIndex, date).TaxPaid += payment;
                // The payment kind maps to TaxPayable, so the journal debits TaxPayable and
                // credits Cash.
                AppendTransaction(monthIndex, date, "Income tax for " + year, -payment,
                    AccountingTransactionKind.AccruedProfitTaxPayment, "tax-payment:" + year);
                GetOrCreateAccumulator(monthIndex, date).CashAfterTransactions = Cash;
            }
            record.TaxPaid += payment;
            record.PaymentMonthIndex = monthIndex;
            Revision++;
        }

        /// <summary>
        /// While set, a further refresh call returns at once.
        /// </summary>
        private bool _refreshingTax;
        /// <summary>
        /// Recomputes year-to-date tax for date.Year from every accumulator of that year and posts
        /// only the change from what was already assessed. Loss carried from the latest finalized
        /// earlier year offsets profit first. Example: profit 1,000 with 300 carried in uses 300,
        /// taxes 700 and assesses 140; with 100 assessed before, 40 is debited to IncomeTaxExpense
        /// and credited to TaxPayable. A loss of -500 with 200 carried in uses nothing, assesses 0
        /// and closes with 700. A lower assessment posts the reverse entry.
        /// </summary>
        private void RefreshTaxProvision(int monthIndex, SimulationDate date)
        {
            if (!AccrualEnabled || _refreshingTax) return;
            // Finalized years are frozen, so postings dated in them no longer change their tax.
            if (_taxYears.TryGetValue(date.Year, out TaxYearRecord existing) && existing.Finalized) return;
            _refreshingTax = true;
            try
            {
                double profit = _monthAccumulators.Values.Where(m => m.Date.Year == date.Year)
                    .OrderBy(m => m.MonthIndex).ToArray().Sum(m => m.ToSnapshot().ProfitBeforeTax);
                double priorClosing = _taxYears.Values.Where(t => t.Year < date.Year && t.Finalized)
                    .OrderBy(t => t.Year).LastOrDefault()?.ClosingLossCarryforward ?? 0;
                double used = Math.Min(priorClosing, Math.Max(0, profit));
                double taxable = Math.Max(0, profit - used);
                double tax = taxable * ProfitTaxRate;
                TaxYearRecord record = existing ?? new TaxYearRecord { Year = date.Year };
                double increase = tax - record.TaxAssessed;
                record.ProfitBeforeTax = profit; record.OpeningLossCarryforward = priorClosing;
                record.LossUsed = used; record.TaxableProfit = taxable; record.TaxAssessed = tax;
                record.ClosingLossCarryforward = priorClosing - used + Math.Max(0, -profit); _taxYears[date.Year] = record;
                Revision++;
                if (increase != 0)
                {
                    // Each change lands in the month being posted, so a year's monthly TaxExpense
                    // figures sum to its TaxAssessed, which restore validation checks.
                    GetOrCreateAccumulator(monthIndex, date).TaxExpense += increase;
                    PostSigned(monthIndex, date, LedgerAccount.IncomeTaxExpense, LedgerAccount.TaxPayable, increase,
                        "Year-to-date income tax provision at 20%", "tax-provision:" + date.Year);
                }
            }
            finally { _refreshingTax = false; }
        }

        /// <summary>
        /// Rebuilds balances by replaying the journal, optionally only entries up to a month index.
        /// Balances are kept debit-positive, so liability and equity accounts are read negated. The
        /// last argument nets the income accounts against the expense accounts into period
        /// earnings. Example: debit Cash 500, credit Revenue 500 gives Cash 500 and adds 500 to
        /// earnings.
        /// </summary>
        public BalanceSheetReport GetBalanceSheet(int? throughMonthIndex = null)
        {
            Dictionary<LedgerAccount, double> balances = new Dictionary<LedgerAccount, double>();
            double Debit(LedgerAccount a) => GetBalance(balances, a);
            double Credit(LedgerAccount a) => -GetBalance(balances, a);
            foreach (AccountingJournalEntry e in _journal.Where(e => !throughMonthIndex.HasValue || e.MonthIndex <= throughMonthIndex.Value))
            {
                balances[e.DebitAccount] = GetBalance(balances, e.DebitAccount) + e.Amount;
                balances[e.CreditAccount] = GetBalance(balances, e.CreditAccount) - e.Amount;
            }
            return new BalanceSheetReport(Debit(LedgerAccount.Cash), Debit(LedgerAccount.Inventory),
                Debit(LedgerAccount.FixedAssets), Credit(LedgerAccount.AccumulatedDepreciation),
                Credit(LedgerAccount.LoanPayable), Credit(LedgerAccount.TaxPayable), Credit(LedgerAccount.CustomerAdvances), Credit(LedgerAccount.WarrantyReserve), Credit(LedgerAccount.OpeningEquity),
                Credit(LedgerAccount.Revenue) + Credit(LedgerAccount.GovernmentFundingIncome) +
                Credit(LedgerAccount.AssetDisposalGain) - Debit(LedgerAccount.CostOfSales) -
                Debit(LedgerAccount.OperatingExpenses) - Debit(LedgerAccount.InterestExpense) -
                Debit(LedgerAccount.DepreciationExpense) - Debit(LedgerAccount.IncomeTaxExpense));
        }

        /// <summary>
        /// Accounts never posted read as zero.
        /// </summary>
        private static double GetBalance(Dictionary<LedgerAccount, double> values, LedgerAccount account)
        {
            return values.TryGetValue(account, out double value) ? value : 0;
        }

        // Hook used by existing cash mutators; keeps their public API stable.
        private void RecordCashJournal(int monthIndex, SimulationDate date, string description, double amount,
            AccountingTransactionKind kind, string referenceId, LedgerAccount? counterpart = null)
        {
            // Revision changes for each cash transaction, even when accrual is off and no journal
            // entry follows.
            Revision++;
            if (!AccrualEnabled) return;
            // Without an explicit counterpart, the transaction kind picks the account.
            // SupplierPayment defaults to CostOfSales, and CustomerPayment, Unknown and any
            // unlisted kind fall through to Revenue.
            LedgerAccount counterAccount = counterpart ?? (kind == AccountingTransactionKind.AssetPurchase ? LedgerAccount.FixedAssets :
                kind == AccountingTransactionKind.AssetSale ? LedgerAccount.AssetDisposalGain :
                kind == AccountingTransactionKind.LoanPrincipalReceived || kind == AccountingTransactionKind.LoanPrincipalRepaid ? LedgerAccount.LoanPayable :
                kind == AccountingTransactionKind.LoanInterest || kind == AccountingTransactionKind.LoanFee ? LedgerAccount.InterestExpense :
                kind == AccountingTransactionKind.AccruedProfitTaxPayment ? LedgerAccount.TaxPayable :
                kind == AccountingTransactionKind.GovernmentDevelopmentFunding ? LedgerAccount.GovernmentFundingIncome :
                kind == AccountingTransactionKind.SupplierPayment ? LedgerAccount.CostOfSales : LedgerAccount.Revenue);
            // Without a referenceId the journal uses "cash:" plus the sequence of the transaction
            // just appended. AppendTransaction has already advanced the counter, so after sequence
            // 7 the counter is 8 and the reference is "cash:7".
            PostSigned(monthIndex, date, LedgerAccount.Cash, counterAccount, amount, description,
                string.IsNullOrWhiteSpace(referenceId) ? "cash:" + (_nextTransactionSequence - 1) : referenceId);
            GetOrCreateAccumulator(monthIndex, date).AccrualEnabled = true;
        }
        /// <summary>
        /// Turns a signed amount into a normal posting. A non-negative amount debits the first
        /// account; a negative one swaps the accounts and posts the absolute value. Debit Cash,
        /// credit Revenue with -50 becomes debit Revenue, credit Cash 50.
        /// </summary>
        private void PostSigned(int monthIndex, SimulationDate date, LedgerAccount debit, LedgerAccount credit,
            double amount, string description, string reference)
        {
            Post(monthIndex, date, amount >= 0 ? debit : credit, amount >= 0 ? credit : debit, Math.Abs(amount), description, reference);
        }

        /// <summary>
        /// Appends one journal entry after checking that the amount is finite and non-negative and
        /// that the month index is non-negative. Zero amounts are dropped before the reference
        /// check, so only non-zero amounts need a reference. Sequence is count plus one, which
        /// keeps journal sequences contiguous from 1.
        /// </summary>
        private void Post(int monthIndex, SimulationDate date, LedgerAccount debit, LedgerAccount credit,
            double amount, string description, string reference)
        {
            ValidateAmount(amount, nameof(amount));
            if (monthIndex < 0) throw new ArgumentOutOfRangeException(nameof(monthIndex));
            if (amount == 0) return;
            if (string.IsNullOrWhiteSpace(reference)) throw new ArgumentException("An accounting reference is required.");
            _journal.Add(new AccountingJournalEntry(_journal.Count + 1, monthIndex, date,
                debit, credit, amount, description, reference)); Revision++;
        }

        /// <summary>
        /// Shared check for amounts that must be finite and at least zero; used for inputs, journal
        /// amounts and snapshot values alike.
        /// </summary>
        private static void ValidateAmount(double amount, string name)
        {
            Numeric.ThrowIfNotFinite(amount, name);
            if (amount < 0) throw new ArgumentOutOfRangeException(name);
        }

        /// <summary>
        /// Copies the journal list and clones assets and tax years, so later posts, asset changes
        /// and tax refreshes in this instance do not alter the saved state. It returns null while
        /// accrual is off, and restore reads null as accrual off.
        /// </summary>
        private AccrualAccountingState CreateAccrualSnapshot()
        {
            if (!AccrualEnabled) return null;
            return new AccrualAccountingState
            {
                Journal = new List<AccountingJournalEntry>(_journal),
                Assets = _assets.Values.Select(CloneAsset).ToList(),
                TaxYears = _taxYears.Values.OrderBy(t => t.Year).Select(CloneTaxYear).ToList(),
                InventoryValue = _accrualInventory, LossCarryforward = _lossCarryforward
            };
        }

        /// <summary>
        /// Field-by-field copy: a field added to FixedAssetRecord must be added here too, or it is
        /// lost in GetAssets, snapshots and restores.
        /// </summary>
        private static FixedAssetRecord CloneAsset(FixedAssetRecord a) => new FixedAssetRecord
        {
            AssetId = a.AssetId, Name = a.Name, Kind = a.Kind, OriginalCost = a.OriginalCost,
            AccumulatedDepreciation = a.AccumulatedDepreciation, InServiceMonthIndex = a.InServiceMonthIndex,
            UsefulLifeMonths = a.UsefulLifeMonths, LastDepreciationMonth = a.LastDepreciationMonth,
            Disposed = a.Disposed
        };

        /// <summary>
        /// Same rule as CloneAsset: every TaxYearRecord field must be listed here to survive
        /// snapshots, restores and GetTaxYears.
        /// </summary>
        private static TaxYearRecord CloneTaxYear(TaxYearRecord t) => new TaxYearRecord
        {
            Year = t.Year, ProfitBeforeTax = t.ProfitBeforeTax, OpeningLossCarryforward = t.OpeningLossCarryforward,
            LossUsed = t.LossUsed, TaxableProfit = t.TaxableProfit, TaxAssessed = t.TaxAssessed,
            TaxPaid = t.TaxPaid, ClosingLossCarryforward = t.ClosingLossCarryforward, Finalized = t.Finalized,
            PaymentMonthIndex = t.PaymentMonthIndex
        };

        /// <summary>
        /// Rejects accrual state that cannot be reconciled with the rest of the snapshot, throwing
        /// InvalidDataException at the first mismatch. Checks run in layers: structure and ranges
        /// of journal, assets and tax years; each month's figures; cash and inventory balances
        /// against the snapshot; replayed balance-sheet totals against month, asset and tax totals;
        /// per-year tax arithmetic; and the carried loss. A snapshot without accrual state returns
        /// immediately.
        /// </summary>
        private static void ValidateAccrualSnapshot(AccountingSystemSnapshot snapshot)
        {
            AccrualAccountingState state = snapshot.Accrual;
            if (state == null) return;
            if (state.Version != 1 || state.Journal == null || state.Assets == null || state.TaxYears == null)
                throw new System.IO.InvalidDataException("Unsupported or incomplete accrual accounting state.");
            ValidateAmount(state.InventoryValue, nameof(state.InventoryValue));
            ValidateAmount(state.LossCarryforward, nameof(state.LossCarryforward));
            // Journal sequences must run 1, 2, 3 with no gaps, matching how Post numbers entries.
            int expectedSequence = 1;
            foreach (AccountingJournalEntry entry in state.Journal)
            {
                if (entry == null || entry.Sequence != expectedSequence++ || entry.MonthIndex < 0 ||
                    string.IsNullOrWhiteSpace(entry.ReferenceId) || !Enum.IsDefined(typeof(LedgerAccount), entry.DebitAccount) ||
                    !Enum.IsDefined(typeof(LedgerAccount), entry.CreditAccount))
                    throw new System.IO.InvalidDataException("Invalid accounting journal entry.");
                ValidateAmount(entry.Amount, nameof(entry.Amount));
            }
            HashSet<string> assetIds = new HashSet<string>(StringComparer.Ordinal);
            foreach (FixedAssetRecord asset in state.Assets)
            {
                // Asset IDs must be unique under ordinal comparison, and useful life must be
                // positive because CloseMonth divides cost by it.
                if (asset == null || string.IsNullOrWhiteSpace(asset.AssetId) || !assetIds.Add(asset.AssetId) ||
                    asset.UsefulLifeMonths <= 0) throw new System.IO.InvalidDataException("Invalid fixed asset register.");
                ValidateAmount(asset.OriginalCost, nameof(asset.OriginalCost));
                ValidateAmount(asset.AccumulatedDepreciation, nameof(asset.AccumulatedDepreciation));
                // A tolerance of one millionth absorbs rounding from repeated monthly charges.
                if (asset.AccumulatedDepreciation > asset.OriginalCost + .000001)
                    throw new System.IO.InvalidDataException("Asset depreciated below zero.");
            }
            HashSet<int> years = new HashSet<int>();
            foreach (TaxYearRecord year in state.TaxYears)
            {
                if (year == null || year.Year < 1 || !years.Add(year.Year)) throw new System.IO.InvalidDataException("Invalid tax register.");
                Numeric.ThrowIfNotFinite(year.ProfitBeforeTax, nameof(year.ProfitBeforeTax));
                foreach (double amount in new[] { year.TaxAssessed, year.TaxPaid, year.TaxableProfit,
                    year.OpeningLossCarryforward, year.LossUsed, year.ClosingLossCarryforward })
                    ValidateAmount(amount, "tax");
                // Tax paid may exceed the assessment only by the same small rounding tolerance.
                if (year.TaxPaid > year.TaxAssessed + .000001)
                    throw new System.IO.InvalidDataException("Tax payment exceeds assessment.");
            }
            // Every month must carry the accrual flag, so a save mixing cash-only months with
            // accrual state is refused.
            if (snapshot.Months == null || snapshot.Months.Any(m => m == null || !m.AccrualEnabled))
                throw new System.IO.InvalidDataException("Accrual month history is incomplete.");
            foreach (AccountingMonthSnapshot month in snapshot.Months)
            {
                // Months need valid calendar fields and finite money figures; signs are not
                // checked because InventoryChange and TaxExpense can legitimately be negative.
                if (month.Costs == null || month.InventoryEntries == null || month.MonthIndex < 0 || month.Year < 1 || month.Month < 1 || month.Month > 12)
                    throw new System.IO.InvalidDataException("Invalid accounting month.");
                foreach (double amount in new[] { month.Income, month.InventoryChange, month.DepreciationExpense,
                    month.TaxExpense, month.TaxPaid, month.CapitalExpenditure, month.AssetSaleProceeds,
                    month.AssetDisposalBookValue, month.OtherOperatingExpenses, month.GovernmentDevelopmentFunding,
                    month.Costs.TotalCosts, month.LoanInterestExpenses, month.LoanFeeExpenses,
                    month.LoanPrincipalReceived, month.LoanPrincipalRepaid }) Numeric.ThrowIfNotFinite(amount, nameof(month));
                // Inventory entries must be finite and non-negative and must add up to the month's
                // stored InventoryValue within Approximately.
                if (month.InventoryEntries.Any(e => e == null || !IsFiniteNonnegative(e.TotalValue)) ||
                    !Approximately(month.InventoryEntries.Sum(e => e.TotalValue), month.InventoryValue))
                    throw new System.IO.InvalidDataException("Inventory snapshot valuation is inconsistent.");
            }
            // Cross-check the state against the stored cash ledger so inconsistent saves are
            // rejected rather than silently allowing cash, inventory and income statement to diverge.
            double cashDelta = state.Journal.Sum(e => e.DebitAccount == LedgerAccount.Cash ? e.Amount : e.CreditAccount == LedgerAccount.Cash ? -e.Amount : 0);
            // The Inventory account balance, debits minus credits, must match the stored inventory
            // value just as the Cash account must match snapshot.Cash; the tolerance is at least
            // 0.01 and grows with magnitude.
            double inventoryDelta = state.Journal.Sum(e => e.DebitAccount == LedgerAccount.Inventory ? e.Amount : e.CreditAccount == LedgerAccount.Inventory ? -e.Amount : 0);
            if (Math.Abs(cashDelta - snapshot.Cash) > Math.Max(.01, Math.Abs(snapshot.Cash) * .0000000001) ||
                Math.Abs(inventoryDelta - state.InventoryValue) > Math.Max(.01, state.InventoryValue * .0000000001))
                throw new System.IO.InvalidDataException("Cash or inventory disagrees with accounting journal.");
            // A throwaway instance holds only the journal so GetBalanceSheet can replay it; its
            // starting cash does not matter because the report reads only journal entries.
            AccountingSystem probe = new AccountingSystem(0);
            probe._journal.AddRange(state.Journal);
            BalanceSheetReport balance = probe.GetBalanceSheet();
            // Monthly retained earnings mirror the balance-sheet earnings: income less costs plus
            // inventory change, less depreciation, operating expenses, loan interest, fees and
            // tax, plus proceeds less disposed book value.
            double monthlyRetained = snapshot.Months.Sum(m => m.Income - m.Costs.TotalCosts + m.InventoryChange -
                m.DepreciationExpense - m.OtherOperatingExpenses + m.AssetSaleProceeds - m.AssetDisposalBookValue -
                m.LoanInterestExpenses - m.LoanFeeExpenses - m.TaxExpense);
            // Undisposed asset cost and depreciation must match the FixedAssets and
            // AccumulatedDepreciation balances. Loan principal received minus repaid must match
            // LoanPayable, and outstanding tax must match TaxPayable. Monthly tax paid must also
            // add up to tax paid across the years.
            if (!Approximately(balance.RetainedEarnings, monthlyRetained) ||
                !Approximately(balance.FixedAssetsCost, state.Assets.Where(a => !a.Disposed).Sum(a => a.OriginalCost)) ||
                !Approximately(balance.AccumulatedDepreciation, state.Assets.Where(a => !a.Disposed).Sum(a => a.AccumulatedDepreciation)) ||
                !Approximately(balance.LoanPayable, snapshot.Months.Sum(m => m.LoanPrincipalReceived - m.LoanPrincipalRepaid)) ||
                !Approximately(balance.TaxPayable, state.TaxYears.Sum(y => y.OutstandingTax)) ||
                !Approximately(snapshot.Months.Sum(m => m.TaxPaid), state.TaxYears.Sum(y => y.TaxPaid)))
                throw new System.IO.InvalidDataException("Accounting months, fixed assets, liabilities or retained earnings disagree with the journal.");
            foreach (TaxYearRecord year in state.TaxYears)
            {
                // Per-year profit uses the same formula without tax; each year's profit,
                // assessment, taxable profit and closing loss must then reproduce the
                // RefreshTaxProvision arithmetic from it.
                double yearProfit = snapshot.Months.Where(m => m.Year == year.Year)
                    .Sum(m => m.Income - m.Costs.TotalCosts + m.InventoryChange - m.DepreciationExpense -
                        m.OtherOperatingExpenses + m.AssetSaleProceeds - m.AssetDisposalBookValue -
                        m.LoanInterestExpenses - m.LoanFeeExpenses);
                if (!Approximately(yearProfit, year.ProfitBeforeTax) ||
                    !Approximately(snapshot.Months.Where(m => m.Year == year.Year).Sum(m => m.TaxExpense), year.TaxAssessed) ||
                    !Approximately(year.TaxAssessed, year.TaxableProfit * ProfitTaxRate) ||
                    !Approximately(year.TaxableProfit, Math.Max(0, yearProfit - year.LossUsed)) ||
                    !Approximately(year.ClosingLossCarryforward, year.OpeningLossCarryforward - year.LossUsed +
                        Math.Max(0, -yearProfit)))
                    throw new System.IO.InvalidDataException("Tax year does not match its supporting accounting history.");
            }
            // The stored carryforward must equal the closing figure of the latest finalized year,
            // or zero when no year is finalized.
            TaxYearRecord latest = state.TaxYears.Where(t => t.Finalized).OrderBy(t => t.Year).LastOrDefault();
            if (!Approximately(state.LossCarryforward, latest?.ClosingLossCarryforward ?? 0))
                throw new System.IO.InvalidDataException("Tax loss carryforward disagrees with finalized tax years.");
        }

        /// <summary>
        /// True for values that are neither NaN nor infinite and are at least zero.
        /// </summary>
        private static bool IsFiniteNonnegative(double value) =>
            !double.IsNaN(value) && !double.IsInfinity(value) && value >= 0;
        /// <summary>
        /// Equality test with a floor of 0.01 and a relative allowance of 1e-10 of the larger
        /// magnitude: at 1,000,000 the tolerance stays 0.01, and at 1e9 it becomes 0.1.
        /// </summary>
        private static bool Approximately(double left, double right) =>
            Math.Abs(left - right) <= Math.Max(.01, Math.Max(Math.Abs(left), Math.Abs(right)) * .0000000001);

        /// <summary>
        /// Replaces accrual state wholesale; a null state turns accrual off and zeroes the booked
        /// inventory and carryforward. Assets and tax years are cloned on the way in, so later
        /// changes to the snapshot object do not reach the register.
        /// </summary>
        private void RestoreAccrualSnapshot(AccrualAccountingState state)
        {
            _journal.Clear(); _assets.Clear(); _taxYears.Clear();
            AccrualEnabled = state != null;
            _accrualInventory = state?.InventoryValue ?? 0;
            _lossCarryforward = state?.LossCarryforward ?? 0;
            if (state != null)
            {
                _journal.AddRange(state.Journal);
                foreach (FixedAssetRecord asset in state.Assets) _assets.Add(asset.AssetId, CloneAsset(asset));
                foreach (TaxYearRecord year in state.TaxYears) _taxYears.Add(year.Year, CloneTaxYear(year));
            }
            Revision++;
        }

        /// <summary>
        /// Returns null for a month index without an accumulator, otherwise a freshly built
        /// snapshot.
        /// </summary>
        public MonthlyAccountingSnapshot TryGetSnapshot(int monthIndex)
        {
            if (!_monthAccumulators.TryGetValue(monthIndex, out MonthlyAccumulator accumulator))
                return null;
            return accumulator.ToSnapshot();
        }

        /// <summary>
        /// Snapshots of all months ordered by month index, whatever the dictionary's enumeration
        /// order.
        /// </summary>
        public IReadOnlyList<MonthlyAccountingSnapshot> GetHistory()
        {
            MonthlyAccumulator[] accumulators = new MonthlyAccumulator[_monthAccumulators.Count];
            int index = 0;
            foreach (MonthlyAccumulator accumulator in _monthAccumulators.Values)
            {
                accumulators[index++] = accumulator;
            }

            Array.Sort(accumulators, (left, right) => left.MonthIndex.CompareTo(right.MonthIndex));

            MonthlyAccountingSnapshot[] snapshots = new MonthlyAccountingSnapshot[accumulators.Length];
            for (int i = 0; i < accumulators.Length; i++)
            {
                snapshots[i] = accumulators[i].ToSnapshot();
            }

            return Array.AsReadOnly(snapshots);
        }

        /// <summary>
        /// Chooses the highest month index, not the most recently created accumulator.
        /// </summary>
        public MonthlyAccountingSnapshot TryGetLatestSnapshot()
        {
            if (_monthAccumulators.Count == 0)
            {
                return null;
            }

            MonthlyAccumulator latest = null;
            foreach (MonthlyAccumulator accumulator in _monthAccumulators.Values)
            {
                if (latest == null || accumulator.MonthIndex > latest.MonthIndex)
                {
                    latest = accumulator;
                }
            }

            return latest?.ToSnapshot();
        }

        /// <summary>
        /// Builds a save with months and transactions sorted, transaction kinds stored as integers,
        /// and accrual state attached, or null when accrual is off.
        /// </summary>
        public AccountingSystemSnapshot CreateSnapshot()
        {
            AccountingSystemSnapshot snapshot = new AccountingSystemSnapshot
            {
                Cash = Cash
            };

            foreach (MonthlyAccumulator accumulator in _monthAccumulators.Values)
            {
                snapshot.Months.Add(accumulator.ToSnapshotState());
            }

            snapshot.Months.Sort((left, right) => left.MonthIndex.CompareTo(right.MonthIndex));

            for (int i = 0; i < _transactions.Count; i++)
            {
                AccountingTransactionEntry transaction = _transactions[i];
                snapshot.Transactions.Add(new AccountingTransactionSnapshot
                {
                    Sequence = transaction.Sequence,
                    MonthIndex = transaction.MonthIndex,
                    Year = transaction.Date.Year,
                    Month = transaction.Date.Month,
                    Description = transaction.Description,
                    Amount = transaction.Amount,
                    CashAfterTransaction = transaction.CashAfterTransaction,
                    Kind = (int)transaction.Kind,
                    ReferenceId = transaction.ReferenceId
                });
            }

            snapshot.Transactions.Sort((left, right) => left.Sequence.CompareTo(right.Sequence));
            snapshot.Accrual = CreateAccrualSnapshot();

            return snapshot;
        }

        /// <summary>
        /// Loads a snapshot over this instance. Cash and accrual state are validated before any
        /// field is cleared. Months and transactions are then rebuilt leniently: malformed entries
        /// are skipped, dates are clamped and loan figures floored at zero. Cash is assigned last,
        /// followed by the accrual state.
        /// </summary>
        public void RestoreSnapshot(AccountingSystemSnapshot snapshot)
        {
            if (snapshot == null)
            {
                throw new ArgumentNullException(nameof(snapshot));
            }

            Numeric.ThrowIfNotFinite(snapshot.Cash, nameof(snapshot.Cash));
            ValidateAccrualSnapshot(snapshot);
            _monthAccumulators.Clear();
            _transactions.Clear();
            _nextTransactionSequence = 1;

            if (snapshot.Months != null)
            {
                for (int i = 0; i < snapshot.Months.Count; i++)
                {
                    AccountingMonthSnapshot state = snapshot.Months[i];
                    if (state == null || state.MonthIndex < 0)
                    {
                        continue;
                    }

                    // A year below 1 becomes 1 and the month is clamped to 1 through 12, so month
                    // 0 loads as January and 14 as December.
                    SimulationDate date = new SimulationDate(
                        state.Year <= 0 ? 1 : state.Year,
                        state.Month < 1 ? 1 : (state.Month > 12 ? 12 : state.Month));

                    // The constructor's cash argument and the initializer set the same closing
                    // cash.
                    MonthlyAccumulator accumulator = new MonthlyAccumulator(state.MonthIndex, date, state.CashAfterTransactions)
                    {
                        Income = state.Income,
                        Costs = state.Costs ?? AccountingCostBreakdown.Zero,
                        HasFactoryCostsBooked = state.HasFactoryCostsBooked,
                        CashAfterTransactions = state.CashAfterTransactions,
                        LoanInterestExpenses = Math.Max(0, state.LoanInterestExpenses),
                        LoanFeeExpenses = Math.Max(0, state.LoanFeeExpenses),
                        LoanPrincipalReceived = Math.Max(0, state.LoanPrincipalReceived),
                        LoanPrincipalRepaid = Math.Max(0, state.LoanPrincipalRepaid),
                        AccrualEnabled = state.AccrualEnabled, InventoryChange = state.InventoryChange,
                        DepreciationExpense = state.DepreciationExpense, TaxExpense = state.TaxExpense,
                        TaxPaid = state.TaxPaid, CapitalExpenditure = state.CapitalExpenditure,
                        AssetSaleProceeds = state.AssetSaleProceeds, AssetDisposalBookValue = state.AssetDisposalBookValue,
                        OtherOperatingExpenses = state.OtherOperatingExpenses, GovernmentDevelopmentFunding = state.GovernmentDevelopmentFunding
                    };

                    if (state.InventoryEntries != null)
                    {
                        Dictionary<string, InventoryValueEntry> entries = new Dictionary<string, InventoryValueEntry>(StringComparer.Ordinal);
                        for (int entryIndex = 0; entryIndex < state.InventoryEntries.Count; entryIndex++)
                        {
                            InventoryValueEntry entry = state.InventoryEntries[entryIndex];
                            // Entries with blank design IDs are dropped, and a repeated ID keeps
                            // the later entry.
                            if (entry != null && !string.IsNullOrWhiteSpace(entry.DesignId))
                            {
                                entries[entry.DesignId] = entry;
                            }
                        }
                        accumulator.SetInventory(entries);
                    }

                    _monthAccumulators[accumulator.MonthIndex] = accumulator;
                }
            }

            if (snapshot.Transactions != null)
            {
                for (int i = 0; i < snapshot.Transactions.Count; i++)
                {
                    AccountingTransactionSnapshot transaction = snapshot.Transactions[i];
                    // Transactions with a non-positive sequence, negative month or blank
                    // description are skipped rather than rejected; non-finite amounts still
                    // throw.
                    if (transaction == null || transaction.Sequence <= 0 || transaction.MonthIndex < 0)
                    {
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(transaction.Description))
                    {
                        continue;
                    }

                    Numeric.ThrowIfNotFinite(transaction.Amount, nameof(snapshot.Transactions));
                    Numeric.ThrowIfNotFinite(transaction.CashAfterTransaction, nameof(snapshot.Transactions));

                    int year = transaction.Year <= 0 ? 1 : transaction.Year;
                    int month = transaction.Month < 1 ? 1 : (transaction.Month > 12 ? 12 : transaction.Month);
                    SimulationDate date = new SimulationDate(year, month);

                    // Integer kinds outside the enum load as AccountingTransactionKind.Unknown
                    // instead of failing.
                    AccountingTransactionKind kind = Enum.IsDefined(typeof(AccountingTransactionKind), transaction.Kind) ? (AccountingTransactionKind)transaction.Kind : AccountingTransactionKind.Unknown;
                    _transactions.Add(new AccountingTransactionEntry(
                        transaction.Sequence,
                        transaction.MonthIndex,
                        date,
                        // Rename the obsolete aggregate ledger label when loading old saves.
                        transaction.Description.Trim() == "Fleet service costs." ? "Production of spare parts" : transaction.Description.Trim(),
                        transaction.Amount,
                        transaction.CashAfterTransaction,
                        kind,
                        string.IsNullOrWhiteSpace(transaction.ReferenceId) ? null : transaction.ReferenceId.Trim()));

                    // The next sequence ends one past the highest loaded sequence, whatever order
                    // entries arrive in, so new transactions do not reuse a loaded number.
                    if (transaction.Sequence >= _nextTransactionSequence)
                    {
                        _nextTransactionSequence = transaction.Sequence + 1;
                    }
                }

                // Sorting restores sequence order even when the saved list was out of order.
                _transactions.Sort((left, right) => left.Sequence.CompareTo(right.Sequence));
            }

            Cash = snapshot.Cash;
            RestoreAccrualSnapshot(snapshot.Accrual);
        }

        /// <summary>
        /// Books a month's factory costs, replacing any earlier booking for the same month. The
        /// previous booking is first refunded in cash, keeping fleet service costs already booked
        /// for the month. Each new component is then paid as its own cash transaction. The
        /// inventory by design is stored and, under accrual, reconciled.
        /// </summary>
        public void RegisterMonthlyFactoryCosts(
            int monthIndex,
            SimulationDate date,
            AccountingCostBreakdown costs,
            IReadOnlyDictionary<string, InventoryValueEntry> inventoryByDesign)
        {
            if (monthIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(monthIndex), "Month index must be >= 0.");
            }

            if (costs == null)
            {
                throw new ArgumentNullException(nameof(costs));
            }

            if (inventoryByDesign == null)
            {
                throw new ArgumentNullException(nameof(inventoryByDesign));
            }

            MonthlyAccumulator accumulator = GetOrCreateAccumulator(monthIndex, date);
            // Planning may rebook a month. Preserve any fleet service costs already
            // booked for that month while replacing the factory costs.
            double preservedFleetCosts = accumulator.Costs.FleetServiceExpenses;
            // Example: a prior booking with total 1,000, including fleet 100, R&D 50 and
            // headquarters 150, is reversed as 700 to CostOfSales and 200 to OperatingExpenses.
            // That mirrors how ApplyFactoryCostTransactions routes the components, and the fleet
            // 100 is not refunded.
            if (accumulator.HasFactoryCostsBooked)
            {
                if (AccrualEnabled)
                {
                    // Reverse production and period expenses against their own accounts.
                    AppendTransaction(monthIndex, date, "Factory cost reversal (production).",
                        accumulator.Costs.TotalCosts - accumulator.Costs.FleetServiceExpenses - accumulator.Costs.VariableResearchExpenses - accumulator.Costs.HeadquartersExpenses, AccountingTransactionKind.SupplierPayment, counterpart: LedgerAccount.CostOfSales);
                    AppendTransaction(monthIndex, date, "Factory cost reversal (period expenses).",
                        accumulator.Costs.VariableResearchExpenses + accumulator.Costs.HeadquartersExpenses, AccountingTransactionKind.SupplierPayment, counterpart: LedgerAccount.OperatingExpenses);
                }
                else
                {
                    // Without accrual the reversal is a single refund of everything except fleet
                    // costs, with kind Unknown.
                    AppendTransaction(monthIndex, date, "Factory cost reversal (rebook).",
                        accumulator.Costs.TotalCosts - preservedFleetCosts, AccountingTransactionKind.Unknown);
                }
            }

            // The incoming breakdown's fleet figure is replaced by the preserved one, so fleet
            // costs accumulate only through RegisterFleetService.
            costs = costs with { FleetServiceExpenses = preservedFleetCosts };
            accumulator.Costs = costs;
            accumulator.HasFactoryCostsBooked = true;
            // Each positive component becomes its own SupplierPayment through
            // ApplyCostComponentTransaction.
            ApplyFactoryCostTransactions(monthIndex, date, costs);

            accumulator.SetInventory(inventoryByDesign);
            ReconcileProvidedInventory(monthIndex, date, inventoryByDesign);
            accumulator.CashAfterTransactions = Cash;
        }

        /// <summary>
        /// Receives contract income in cash, credited to Revenue, and records the month's
        /// inventory. A non-blank referenceId already on a transaction makes the call a no-op.
        /// Income must be finite and non-negative, and the description non-blank.
        /// </summary>
        public void RegisterContractIncome(
            int monthIndex,
            SimulationDate date,
            double income,
            IReadOnlyDictionary<string, InventoryValueEntry> inventoryByDesign,
            string description = "Contract income.",
            string referenceId = null)
        {
            if (monthIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(monthIndex), "Month index must be >= 0.");
            }

            Numeric.ThrowIfNotFinite(income, nameof(income));

            if (income < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(income), "Income must be >= 0.");
            }

            if (inventoryByDesign == null)
            {
                throw new ArgumentNullException(nameof(inventoryByDesign));
            }

            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentException("Income description cannot be empty.", nameof(description));
            }

            if (!string.IsNullOrWhiteSpace(referenceId) && _transactions.Exists(t => string.Equals(t.ReferenceId, referenceId, StringComparison.Ordinal))) return;
            MonthlyAccumulator accumulator = GetOrCreateAccumulator(monthIndex, date);
            accumulator.Income += income;
            accumulator.SetInventory(inventoryByDesign);
            AppendTransaction(monthIndex, date, description.Trim(), income,
                AccountingTransactionKind.CustomerPayment, referenceId);
            // Reconciliation follows the income transaction and does nothing unless accrual is on.
            ReconcileProvidedInventory(monthIndex, date, inventoryByDesign);
            accumulator.CashAfterTransactions = Cash;
        }

        /// <summary>
        /// Stores the month's inventory valuation; a null inventory and a negative month both throw
        /// ArgumentOutOfRangeException naming monthIndex.
        /// </summary>
        public void UpdateInventorySnapshot(
            int monthIndex,
            SimulationDate date,
            IReadOnlyDictionary<string, InventoryValueEntry> inventory)
        {
            if (monthIndex < 0 || inventory == null) throw new ArgumentOutOfRangeException(nameof(monthIndex));
            GetOrCreateAccumulator(monthIndex, date).SetInventory(inventory);
            ReconcileProvidedInventory(monthIndex, date, inventory);
        }

        /// <summary>
        /// Records fleet service revenue and the cost of spare parts as two cash transactions
        /// sharing one required referenceId, and a repeat with that ID returns. The expense joins
        /// the month's FleetServiceExpenses, which RegisterMonthlyFactoryCosts carries over when
        /// rebooking. Its journal account is CostOfSales by the SupplierPayment default.
        /// </summary>
        public void RegisterFleetService(
            int monthIndex,
            SimulationDate date,
            double revenue,
            double expense,
            string referenceId)
        {
            Numeric.ThrowIfNotFinite(revenue, nameof(revenue));
            Numeric.ThrowIfNotFinite(expense, nameof(expense));
            if (monthIndex < 0 || revenue < 0 || expense < 0 || string.IsNullOrWhiteSpace(referenceId))
                throw new ArgumentOutOfRangeException(nameof(referenceId));
            if (_transactions.Exists(t => string.Equals(t.ReferenceId, referenceId, StringComparison.Ordinal)))
            return;
            MonthlyAccumulator a = GetOrCreateAccumulator(monthIndex, date);
            a.Income += revenue;
            a.Costs = a.Costs with { FleetServiceExpenses = a.Costs.FleetServiceExpenses + expense };
            AppendTransaction(monthIndex, date, "Fleet service income.", revenue,
                AccountingTransactionKind.CustomerPayment, referenceId);
            AppendTransaction(monthIndex, date, "Production of spare parts", -expense,
                AccountingTransactionKind.SupplierPayment, referenceId);
            a.CashAfterTransactions = Cash;
        }

        /// <summary>
        /// Pays for capital items in cash with kind AssetPurchase, so the journal debits
        /// FixedAssets instead of an expense account; this method has no duplicate-reference check.
        /// </summary>
        public void RegisterCapitalExpense(
            int monthIndex,
            SimulationDate date,
            double expense,
            string description,
            string referenceId = null)
        {
            if (monthIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(monthIndex), "Month index must be >= 0.");
            }

            Numeric.ThrowIfNotFinite(expense, nameof(expense));

            if (expense < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(expense), "Expense must be >= 0.");
            }

            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentException("Description cannot be empty.", nameof(description));
            }

            MonthlyAccumulator accumulator = GetOrCreateAccumulator(monthIndex, date);
            // Build costs belong to constructed assets, not to an income statement period.
            AppendTransaction(monthIndex, date, description.Trim(), -expense,
                AccountingTransactionKind.AssetPurchase, referenceId);
            // The month's CapitalExpenditure is tallied only under accrual.
            if (AccrualEnabled) accumulator.CapitalExpenditure += expense;
            accumulator.CashAfterTransactions = Cash;
        }

        /// <summary>
        /// Loan proceeds raise cash and, through the LoanPrincipalReceived kind, credit
        /// LoanPayable; the trimmed loan ID is the transaction reference.
        /// </summary>
        public void RegisterLoanDisbursement(
            int monthIndex,
            SimulationDate date,
            double principal,
            string loanId,
            string description = "Loan proceeds.")
        {
            ValidateLoanTransaction(monthIndex, principal, loanId, description, nameof(principal));
            MonthlyAccumulator accumulator = GetOrCreateAccumulator(monthIndex, date);
            accumulator.LoanPrincipalReceived += principal;
            AppendTransaction(monthIndex, date, description.Trim(), principal,
                AccountingTransactionKind.LoanPrincipalReceived, loanId.Trim());
            accumulator.CashAfterTransactions = Cash;
        }

        /// <summary>
        /// Pays interest and principal for one loan as separate transactions, and a zero part posts
        /// nothing. Interest journals to InterestExpense and principal reduces LoanPayable.
        /// Validation covers interest, loan ID and a fixed description; principal is checked
        /// separately afterwards.
        /// </summary>
        public void RegisterLoanDebtService(
            int monthIndex,
            SimulationDate date,
            double interest,
            double principal,
            string loanId)
        {
            ValidateLoanTransaction(monthIndex, interest, loanId, "Loan interest payment.", nameof(interest));
            Numeric.ThrowIfNotFinite(principal, nameof(principal));

            if (principal < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(principal), "Principal must be >= 0.");
            }

            MonthlyAccumulator accumulator = GetOrCreateAccumulator(monthIndex, date);

            if (interest > 0)
            {
                accumulator.LoanInterestExpenses += interest;
                AppendTransaction(monthIndex, date, "Loan interest payment.", -interest,
                    AccountingTransactionKind.LoanInterest, loanId.Trim());
            }

            if (principal > 0)
            {
                accumulator.LoanPrincipalRepaid += principal;
                AppendTransaction(monthIndex, date, "Loan principal repayment.", -principal,
                    AccountingTransactionKind.LoanPrincipalRepaid, loanId.Trim());
            }

            accumulator.CashAfterTransactions = Cash;
        }

        /// <summary>
        /// A loan fee is paid in cash and journaled to InterestExpense, the same account as
        /// interest.
        /// </summary>
        public void RegisterLoanFee(
            int monthIndex,
            SimulationDate date,
            double fee,
            string loanId,
            string description = "Loan fee.")
        {
            ValidateLoanTransaction(monthIndex, fee, loanId, description, nameof(fee));
            MonthlyAccumulator accumulator = GetOrCreateAccumulator(monthIndex, date);
            accumulator.LoanFeeExpenses += fee;
            AppendTransaction(monthIndex, date, description.Trim(), -fee, AccountingTransactionKind.LoanFee,
                loanId.Trim());
            accumulator.CashAfterTransactions = Cash;
        }

        /// <summary>
        /// Shared loan checks: month index at least 0, a finite non-negative amount, and a
        /// non-blank loan ID and description. The parameter name is passed in so the exception
        /// names the caller's actual argument.
        /// </summary>
        private static void ValidateLoanTransaction(
            int monthIndex,
            double amount,
            string loanId,
            string description,
            string parameterName)
        {
            if (monthIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(monthIndex), "Month index must be >= 0.");
            }

            Numeric.ThrowIfNotFinite(amount, parameterName);

            if (amount < 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, "Amount must be >= 0.");
            }

            if (string.IsNullOrWhiteSpace(loanId))
            {
                throw new ArgumentException("Loan id cannot be empty.", nameof(loanId));
            }

            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentException("Description cannot be empty.", nameof(description));
            }
        }

        /// <summary>
        /// Posts the eight components in fixed order. Six go to CostOfSales by default, while
        /// R&amp;D and headquarters go to OperatingExpenses, the same split the rebook reversal
        /// uses.
        /// </summary>
        private void ApplyFactoryCostTransactions(int monthIndex, SimulationDate date, AccountingCostBreakdown costs)
        {
                ApplyCostComponentTransaction(monthIndex, date, "Factory property maintenance.", costs.FactoryMaintenanceExpenses);
                ApplyCostComponentTransaction(monthIndex, date, "Active production equipment maintenance.", costs.ActiveEquipmentExpenses);
                ApplyCostComponentTransaction(monthIndex, date, "Factory variable costs - engine staff.", costs.VariableEngineStaffExpenses);
                ApplyCostComponentTransaction(monthIndex, date, "Factory variable costs - engine build.", costs.VariableEngineBuildExpenses);
                ApplyCostComponentTransaction(monthIndex, date, "Factory variable costs - aircraft staff.", costs.VariablePlaneStaffExpenses);
                ApplyCostComponentTransaction(monthIndex, date, "Factory variable costs - aircraft build.", costs.VariablePlaneBuildExpenses);
                ApplyCostComponentTransaction(monthIndex, date, "Factory variable costs - R&D.", costs.VariableResearchExpenses, LedgerAccount.OperatingExpenses);
                ApplyCostComponentTransaction(monthIndex, date, "Headquarters operating costs.", costs.HeadquartersExpenses, LedgerAccount.OperatingExpenses);
            }

        /// <summary>
        /// Zero or negative components are skipped so only positive costs reach the cash book;
        /// non-finite ones throw.
        /// </summary>
        private void ApplyCostComponentTransaction(int monthIndex, SimulationDate date, string description, double amount, LedgerAccount account = LedgerAccount.CostOfSales)
        {
            Numeric.ThrowIfNotFinite(amount, nameof(amount));
            if (amount <= 0)
            {
                return;
            }

            AppendTransaction(monthIndex, date, description, -amount, AccountingTransactionKind.SupplierPayment, counterpart: account);
        }

        /// <summary>
        /// Central cash mutator: updates Cash, appends a numbered transaction carrying the new
        /// balance, mirrors it into the journal and refreshes tax. The sign gives the cash
        /// direction: -200 lowers Cash by 200, and the entry records the balance after the
        /// reduction.
        /// </summary>
        private void AppendTransaction(int monthIndex, SimulationDate date, string description, double amount, AccountingTransactionKind kind = AccountingTransactionKind.Unknown, string referenceId = null, LedgerAccount? counterpart = null)
        {
            Numeric.ThrowIfNotFinite(amount, nameof(amount));

            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentException("Transaction description cannot be empty.", nameof(description));
            }

            // Cash changes before the entry is built so CashAfterTransaction holds the
            // post-transaction balance.
            Cash += amount;
            _transactions.Add(new AccountingTransactionEntry(
                _nextTransactionSequence++,
                monthIndex,
                date,
                description.Trim(),
                amount,
                Cash,
                kind,
                referenceId));
            RecordCashJournal(monthIndex, date, description, amount, kind, referenceId, counterpart);
            RefreshTaxProvision(monthIndex, date);
        }

        /// <summary>
        /// Returns the month's accumulator, creating one whose closing cash starts at the current
        /// Cash; creation bumps Revision.
        /// </summary>
        private MonthlyAccumulator GetOrCreateAccumulator(int monthIndex, SimulationDate date)
        {
            if (_monthAccumulators.TryGetValue(monthIndex, out MonthlyAccumulator accumulator))
            {
                // Month-end snapshots identify dates by calendar month/year. A month we create
                // from an earlier view date is reusable for later transactions, so its date may
                // legitimately change before the snapshot is finalized.
                accumulator.Date = date;
                return accumulator;
            }
            // The accumulator remembers whether its month was journalized under the
            // accrual ledger.
            MonthlyAccumulator created = new MonthlyAccumulator(monthIndex, date, Cash)
                { AccrualEnabled = AccrualEnabled };
            _monthAccumulators.Add(monthIndex, created);
            Revision++;
            return created;
        }

        /// <summary>
        /// Mutable totals for one month; ToSnapshot and ToSnapshotState copy them into the report
        /// and save forms.
        /// </summary>
        private sealed class MonthlyAccumulator
        {
            public MonthlyAccumulator(int monthIndex, SimulationDate date, double cashAtCreation)
            {
                MonthIndex = monthIndex;
                Date = date;
                CashAfterTransactions = cashAtCreation;
            }

            public int MonthIndex { get; }
            public SimulationDate Date { get; set; }
            public double Income { get; set; }
            public AccountingCostBreakdown Costs { get; set; } = AccountingCostBreakdown.Zero;
            public bool HasFactoryCostsBooked { get; set; }
            public Dictionary<string, InventoryValueEntry> InventoryByDesign { get; } = new Dictionary<string, InventoryValueEntry>(StringComparer.Ordinal);
            public double InventoryValue { get; private set; }
            public double LoanInterestExpenses { get; set; }
            public double LoanFeeExpenses { get; set; }
            public double LoanPrincipalReceived { get; set; }
            public double LoanPrincipalRepaid { get; set; }
            public bool AccrualEnabled { get; set; }
            public double InventoryChange { get; set; }
            public double DepreciationExpense { get; set; }
            public double TaxExpense { get; set; }
            public double TaxPaid { get; set; }
            public double CapitalExpenditure { get; set; }
            public double AssetSaleProceeds { get; set; }
            public double AssetDisposalBookValue { get; set; }
            public double OtherOperatingExpenses { get; set; }
            public double GovernmentDevelopmentFunding { get; set; }
            public double CashAfterTransactions { get; set; }

            /// <summary>
            /// Replaces the inventory entries and recomputes InventoryValue as the sum of
            /// TotalValue; an empty dictionary sets it to zero.
            /// </summary>
            public void SetInventory(IReadOnlyDictionary<string, InventoryValueEntry> entries)
            {
                InventoryByDesign.Clear();
                double total = 0;
                foreach (KeyValuePair<string, InventoryValueEntry> entry in entries)
                {
                    InventoryByDesign[entry.Key] = entry.Value;
                    total += entry.Value.TotalValue;
                }

                InventoryValue = total;
            }

            /// <summary>
            /// The report snapshot gets its own copy of the inventory dictionary, so later
            /// SetInventory calls leave it unchanged.
            /// </summary>
            public MonthlyAccountingSnapshot ToSnapshot()
            {
                return new MonthlyAccountingSnapshot(
                    MonthIndex,
                    Date,
                    CashAfterTransactions,
                    Income,
                    Costs,
                    new Dictionary<string, InventoryValueEntry>(InventoryByDesign, StringComparer.Ordinal),
                    InventoryValue,
                    LoanInterestExpenses,
                    LoanFeeExpenses,
                    LoanPrincipalReceived,
                    LoanPrincipalRepaid)
                {
                    AccrualEnabled = AccrualEnabled, InventoryChange = InventoryChange,
                    DepreciationExpense = DepreciationExpense, TaxExpense = TaxExpense,
                    TaxPaid = TaxPaid, CapitalExpenditure = CapitalExpenditure,
                    AssetSaleProceeds = AssetSaleProceeds, AssetDisposalBookValue = AssetDisposalBookValue,
                    OtherOperatingExpenses = OtherOperatingExpenses, GovernmentDevelopmentFunding = GovernmentDevelopmentFunding
                };
            }

            /// <summary>
            /// The save form stores inventory as a list; on restore, each entry's DesignId rebuilds
            /// the dictionary keys.
            /// </summary>
            public AccountingMonthSnapshot ToSnapshotState()
            {
                List<InventoryValueEntry> entries = new List<InventoryValueEntry>(InventoryByDesign.Count);
                foreach (InventoryValueEntry entry in InventoryByDesign.Values)
                {
                    entries.Add(entry);
                }

                return new AccountingMonthSnapshot
                {
                    MonthIndex = MonthIndex,
                    Year = Date.Year,
                    Month = Date.Month,
                    CashAfterTransactions = CashAfterTransactions,
                    Income = Income,
                    Costs = Costs,
                    HasFactoryCostsBooked = HasFactoryCostsBooked,
                    InventoryEntries = entries,
                    InventoryValue = InventoryValue,
                    LoanInterestExpenses = LoanInterestExpenses,
                    LoanFeeExpenses = LoanFeeExpenses,
                    LoanPrincipalReceived = LoanPrincipalReceived,
                    LoanPrincipalRepaid = LoanPrincipalRepaid,
                    AccrualEnabled = AccrualEnabled, InventoryChange = InventoryChange,
                    DepreciationExpense = DepreciationExpense, TaxExpense = TaxExpense,
                    TaxPaid = TaxPaid, CapitalExpenditure = CapitalExpenditure,
                    AssetSaleProceeds = AssetSaleProceeds, AssetDisposalBookValue = AssetDisposalBookValue,
                    OtherOperatingExpenses = OtherOperatingExpenses, GovernmentDevelopmentFunding = GovernmentDevelopmentFunding
                };
            }
        }
    }
}
