/*
 * Draws the finance workspace in Unity's immediate-mode GUI: a shell that picks a report period
 * and scroll position, the income-tax page, and a journal drill-down panel. Amount rows and
 * buttons go through FinanceRow and FinanceButton, which also record each control's on-screen
 * rectangle under a string key during Repaint. Clicking an amount calls SelectFinanceDetail, which
 * sets the shared _financeDetail* fields. DrawFinanceDetail reads those fields to filter the
 * accounting journal. Its "Open journal" button copies the filter into the report fields and
 * switches to sub-tab 5.
 */
using System;
using System.Linq;
using UnityEngine;
using GalviVo.Core.Accounting;

namespace GalviVo.Game.Launch
{
    public sealed partial class GalviVoLaunchRunner : MonoBehaviour
    {
        /// <summary>
        /// Setting _financeLastDrawnPage to -1 never matches a sub-tab index, so the next
        /// DrawFinanceWorkspace call also resets the scroll position.
        /// </summary>
        private void ResetFinanceWorkspace() { _financeAssetTab = _financeStart = _financeEnd = 0; _financeReportRange = _financeReportGrain = 0; _financeReportFrom = _financeReportTo = string.Empty; _financeReportAccount = null; _financeReportJournalSearch = string.Empty; _financeWorkspaceScroll = Vector2.zero; _financeShowPeriods = false; _financeLastDrawnPage = -1; _financeControlRects.Clear(); ClearFinanceDetail(); }
        /// <summary>
        /// start and end are month indices of the report period; only end is used, to choose a
        /// default tax year.
        /// </summary>
        private void DrawFinanceTaxesPage(int start, int end)
        {
            // Years are sorted newest first, so a higher array index is an older year; the year
            // buttons below rely on this.
            var years=_accountingSystem.GetTaxYears().OrderByDescending(t=>t.Year).ToArray();
            DrawModernSectionHeader("Income tax","20% of annual profit after depreciation and interest, less carried tax losses. Settled automatically in January.");
            if(years.Length==0){GUILayout.Label("No annual tax records have been booked yet.");return;}
            // When the remembered year isn't in the list, it picks the newest year at or before
            // the calendar year of the report's end month. If every year is later, it falls back
            // to the oldest year. Example: years 2024, 2023, 2022 with a report ending in 2025
            // selects 2024.
            if(years.All(t=>t.Year!=_financeTaxSelectedYear)){var reportYear=_currentDate.AddMonths(end-_elapsedMonths).Year;_financeTaxSelectedYear=years.FirstOrDefault(t=>t.Year<=reportYear)?.Year??years.Last().Year;}
            int selected=Array.FindIndex(years,t=>t.Year==_financeTaxSelectedYear);
            GUILayout.BeginHorizontal();
            // "Previous year" moves to index selected+1, the next older year; the bound check
            // stops at the oldest.
            if(FinanceButton("tax.year.previous","← Previous year",GUILayout.Width(150f))&&selected+1<years.Length)_financeTaxSelectedYear=years[selected+1].Year;
            GUILayout.Label("Tax year "+_financeTaxSelectedYear,GUILayout.Width(180f));
            if(FinanceButton("tax.year.next","Next year →",GUILayout.Width(150f))&&selected>0)_financeTaxSelectedYear=years[selected-1].Year;
            GUILayout.EndHorizontal();
            // Safe to call First here because the selected year was either found in the list or
            // just taken from it.
            var selectedTaxYear=years.First(t=>t.Year==_financeTaxSelectedYear);
            DrawModernKpiRow(
                new ModernKpiItem("Tax assessed · "+selectedTaxYear.Year,FinanceMoney(selectedTaxYear.TaxAssessed),selectedTaxYear.Finalized?"Finalized":"Provisional",ModernUiTone.Warning,ModernKpiIcon.None),
                new ModernKpiItem("Settlement",selectedTaxYear.PaymentMonthIndex.HasValue?FinanceInputMonth(selectedTaxYear.PaymentMonthIndex.Value):"01/"+(selectedTaxYear.Year+1),selectedTaxYear.PaymentMonthIndex.HasValue?"Recorded":"Automatic in January",ModernUiTone.Accent,ModernKpiIcon.None),
                new ModernKpiItem("Tax loss carried forward",FinanceMoney(selectedTaxYear.ClosingLossCarryforward),"After "+selectedTaxYear.Year,ModernUiTone.Neutral,ModernKpiIcon.None));
            // Converts the tax year into inclusive month indices, where index 0 is the month
            // _elapsedMonths before _currentDate. Example: index 0 is March 2020 and the year is
            // 2021. Then first = 12+1-3 = 10 (January 2021) and last = 12+12-3 = 21 (December
            // 2021). Both ends are clamped to 0.._elapsedMonths.
            var startDate=_currentDate.AddMonths(-_elapsedMonths);int first=Math.Max(0,(selectedTaxYear.Year-startDate.Year)*12+1-startDate.Month),last=Math.Min(_elapsedMonths,(selectedTaxYear.Year-startDate.Year)*12+12-startDate.Month);
            // At 1100px or wider, the calculation card and the explanation card sit side by side;
            // otherwise they stack.
            bool wideTax=_financeWorkspaceWidth>=1100f; if(wideTax)GUILayout.BeginHorizontal();
            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));BeginModernCard(false);
            DrawModernSectionHeader("Tax calculation · "+selectedTaxYear.Year,selectedTaxYear.Finalized?"Finalized annual assessment":"Provisional annual assessment — later losses can reduce it");
            FinanceRow("tax.pretax","Profit before tax, after depreciation",selectedTaxYear.ProfitBeforeTax,from:first,through:last);FinanceRow("tax.opening-loss","Loss brought forward",selectedTaxYear.OpeningLossCarryforward,from:first,through:last);FinanceRow("tax.loss-used","Prior losses used",-selectedTaxYear.LossUsed,from:first,through:last);FinanceRow("tax.base","Taxable profit",selectedTaxYear.TaxableProfit,from:first,through:last,strong:true);
            // The paid row runs through the current month, not the year's last month, so January
            // settlements of the following year are included.
            DrawModernInfoRow("Tax rate","20%",210f);FinanceRow("tax.assessed","Income tax assessed",selectedTaxYear.TaxAssessed,LedgerAccount.TaxPayable,true,first,last);FinanceRow("tax.paid","Already paid",selectedTaxYear.TaxPaid,LedgerAccount.Cash,false,first,_elapsedMonths,"Payments may occur in January of the following year, outside the assessment year.");
            FinanceRow("tax.outstanding","Outstanding tax",selectedTaxYear.OutstandingTax,from:first,through:_elapsedMonths,strong:true);FinanceRow("tax.closing-loss","Loss available for future years",selectedTaxYear.ClosingLossCarryforward,from:first,through:last);
            EndModernCard();GUILayout.EndVertical();
            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));BeginModernCard(false);DrawModernSectionHeader("When tax affects the company",null);GUILayout.Label("During "+selectedTaxYear.Year+": the assessment affects profit and the tax liability.");GUILayout.Space(10f);GUILayout.Label(selectedTaxYear.PaymentMonthIndex.HasValue?"Payment recorded: "+FinanceInputMonth(selectedTaxYear.PaymentMonthIndex.Value):"Automatic settlement: 01/"+(selectedTaxYear.Year+1));GUILayout.Label("Payment reduces cash and the liability. It does not reduce profit a second time.");
            GUILayout.Space(10f);GUILayout.Label("Losses carry forward as a deduction from future taxable profit. They do not produce a cash refund.");if(FinanceButton("tax.open-cash","Open cash flow →",GUILayout.Height(28f)))_financeSubTab=2;EndModernCard();GUILayout.EndVertical();
            if(wideTax)GUILayout.EndHorizontal();
            DrawModernSectionHeader("All tax years","Annual history is independent of the report's period filter. Select a year to inspect its calculation.");
            // Ceiling division for 8 years per page, with at least one page. The page is clamped
            // in case the year count shrank.
            int taxPages=Math.Max(1,(years.Length+8-1)/8);_financeTaxHistoryPage=Mathf.Clamp(_financeTaxHistoryPage,0,taxPages-1);
            foreach(var taxYear in years.Skip(_financeTaxHistoryPage*8).Take(8))
            {
                // The "No tax payable" status replaces the paid or due text only when both the
                // assessed and paid amounts are exactly zero.
                string status=taxYear.PaymentMonthIndex.HasValue?FinanceInputMonth(taxYear.PaymentMonthIndex.Value)+" · paid":"01/"+(taxYear.Year+1)+" · due";if(taxYear.TaxAssessed==0d&&taxYear.TaxPaid==0d)status="No tax payable";
                if(FinanceButton("tax.history:"+taxYear.Year,taxYear.Year+" · pre-tax "+FinanceMoney(taxYear.ProfitBeforeTax)+" · loss used "+FinanceMoney(taxYear.LossUsed)+" · tax "+FinanceMoney(taxYear.TaxAssessed)+" · "+status+" · loss carried "+FinanceMoney(taxYear.ClosingLossCarryforward),GUILayout.Height(30f)))_financeTaxSelectedYear=taxYear.Year;
            }
            GUILayout.BeginHorizontal();if(FinanceButton("tax.history.previous","Previous years",GUILayout.Width(140f)))_financeTaxHistoryPage=Math.Max(0,_financeTaxHistoryPage-1);GUILayout.Label($"Page {_financeTaxHistoryPage+1} / {taxPages}",GUILayout.Width(130f));if(FinanceButton("tax.history.next","Next years",GUILayout.Width(140f)))_financeTaxHistoryPage=Math.Min(taxPages-1,_financeTaxHistoryPage+1);GUILayout.EndHorizontal();
        }
        /// <summary>
        /// With a navigation model version below 1 and a saved tab of 8, companySubTab picks
        /// between the finance and headquarters tabs. Every other case keeps the saved tab, clamped
        /// to 0..9.
        /// </summary>
        private static int ResolveSavedMainTab(int savedTab,int companySubTab,int navModelVersion)
        {
            if(navModelVersion>=1||savedTab!=8)return Mathf.Clamp(savedTab,0,9);
            return companySubTab==1?FinanceMainTab:HeadquartersMainTab;
        }
        /// <summary>
        /// Saved sub-tab 6 maps to 3; anything else is clamped into 0..5.
        /// </summary>
        private static int ResolveSavedFinanceSubTab(int tab)
        {
            return tab==6?3:Mathf.Clamp(tab,0,5);
        }
        private void DrawFinanceWorkspace(float width, float height) {
            _financeWorkspaceWidth = Math.Max(300f, width - 36f);
            // IMGUI calls this for Layout and then Repaint. Clearing on Layout and recording only
            // on Repaint leaves the dictionary with just the controls drawn this frame.
            if(Event.current.type == EventType.Layout) _financeControlRects.Clear();
            if(_accountingSystem==null){DrawError("Accounting system is not initialized.");return;}
            RefreshAccrualFinanceHistory();
            if(_financeLastDrawnPage!=_financeSubTab) _financeWorkspaceScroll=Vector2.zero;
            _financeLastDrawnPage=_financeSubTab;
            GUILayout.BeginVertical(GUI.skin.box, GUILayout.ExpandHeight(true)); DrawAccrualFinanceHeader();
            // If no valid period can be resolved, the vertical group is closed before returning,
            // keeping Begin and End calls balanced.
            if(!DrawAccrualFinancePeriod(out _financeStart,out _financeEnd)){GUILayout.EndVertical();return;}
            _financeWorkspaceScroll=GUILayout.BeginScrollView(_financeWorkspaceScroll,GUILayout.ExpandHeight(true));
            DrawAccrualFinanceReport();
            GUILayout.Space(6f); GUILayout.Label("USD · compact amounts; hover for exact values · click an amount to inspect its source entries.");
            GUILayout.EndScrollView(); GUILayout.EndVertical();
        }
        private void RecordFinanceControl(string key, Rect rect) {
            // Layout rectangles are only final during Repaint. The rect is converted to screen
            // space, and a repeated key overwrites the earlier entry.
            if(Event.current.type!=EventType.Repaint) return;
            Vector2 screen=GUIUtility.GUIToScreenPoint(rect.position);
            _financeControlRects[key]=new Rect(screen,rect.size);
        }
        private bool FinanceButton(string key,string text,params GUILayoutOption[] options) { bool clicked=GUILayout.Button(text,options); RecordFinanceControl(key,GUILayoutUtility.GetLastRect()); return clicked; }
        /// <summary>
        /// Thresholds use the absolute value, so negatives scale the same way. Example: -2,500
        /// becomes -2.5 formatted with "0.00" plus " k $". Values under 1,000 use FormatCurrency
        /// unchanged.
        /// </summary>
        private static string FinanceMoney(double amount) { double abs=Math.Abs(amount); if(abs>=1000000000d)return FormatUiNumber(amount/1000000000d,"0.00")+" bn $"; if(abs>=1000000d)return FormatUiNumber(amount/1000000d,"0.00")+" m $"; if(abs>=1000d)return FormatUiNumber(amount/1000d,"0.00")+" k $"; return FormatCurrency(amount); }
        private void FinanceRow(string key, string label, double amount, LedgerAccount? account=null, bool strong=false, int? from=null, int? through=null, string note=null) {
            var labelStyle=new GUIStyle(GUI.skin.label){wordWrap=true,fontStyle=strong?FontStyle.Bold:FontStyle.Normal}; GUILayout.BeginHorizontal(strong?GUI.skin.box:GUIStyle.none);
            GUILayout.Label(label,labelStyle,GUILayout.ExpandWidth(true),GUILayout.MinHeight(27f));
            // Negative amounts are tinted red and bold positive totals green; GUI.color is
            // restored after the amount button.
            Color oldColor=GUI.color; GUI.color=amount<0?new Color(1f,0.55f,0.52f):(strong&&amount>0?new Color(0.5f,0.9f,0.64f):Color.white);
            var amountButtonStyle=new GUIStyle(GUI.skin.label){alignment=TextAnchor.MiddleRight,fontStyle=strong?FontStyle.Bold:FontStyle.Normal};amountButtonStyle.hover.textColor=new Color(.30f,.80f,1f);
            // The tooltip carries the exact FormatCurrency value, while the label shows the
            // compact form.
            bool detailClicked=GUILayout.Button(new GUIContent(FinanceMoney(amount),FormatCurrency(amount)),amountButtonStyle,GUILayout.Width(165f),GUILayout.Height(27f)); RecordFinanceControl("finance.row:"+key,GUILayoutUtility.GetLastRect());
            GUI.color=oldColor; GUILayout.EndHorizontal();
            if(detailClicked) {
                // Keys starting with "asset:" drop the account filter; the text after the
                // 6-character prefix is used as the journal search instead.
                string cleanLabel=label.Trim(); LedgerAccount? cleanAccount=key.StartsWith("asset:",StringComparison.Ordinal)?(LedgerAccount?)null:account;
                // When a row gives no from/through, the detail covers the current report period.
                SelectFinanceDetail(cleanLabel,cleanAccount,from??_financeStart,through??_financeEnd,note);
                // The search must be set after SelectFinanceDetail, which empties it. The tax rows
                // search by reference prefix plus the selected tax year.
                if(key.StartsWith("asset:",StringComparison.Ordinal)) _financeDetailSearch=key.Substring(6);
                else if(key=="tax.assessed") _financeDetailSearch="tax-provision:"+_financeTaxSelectedYear;
                else if(key=="tax.paid") _financeDetailSearch="tax-payment:"+_financeTaxSelectedYear;
            }
        }
        private void SelectFinanceDetail(string label, LedgerAccount? account, int start, int end, string note=null) {
            _financeDetailLabel=label; _financeDetailAccount=account; _financeDetailSearch=string.Empty; _financeDetailStart=start; _financeDetailEnd=end;
            // A caller's note wins; otherwise the text depends on whether an account filter is
            // set.
            _financeDetailNote=note??(account.HasValue?"Account entries for this period. Debit and credit postings include reversals and non-cash entries.":"This is an aggregate. The entries below cover all accounts in the selected interval.");
            // The large y value makes the scroll view move as far down as its content allows.
            _financeDetailPage=0; _financeWorkspaceScroll.y=100000f;
        }
        private void ClearFinanceDetail() { _financeDetailLabel=_financeDetailNote=_financeDetailSearch=string.Empty; _financeDetailAccount=null; _financeDetailPage=0; }
        private void DrawFinanceDetail() {
            // An empty label means no detail is selected, so nothing is drawn.
            if(string.IsNullOrEmpty(_financeDetailLabel)||_accountingSystem==null) return;
            BeginModernCard(false);
            GUILayout.BeginHorizontal(); GUILayout.Label(_financeDetailLabel,new GUIStyle(GUI.skin.label){fontStyle=FontStyle.Bold}); if(FinanceButton("finance.detail.close","Close detail",GUILayout.Width(120f))) ClearFinanceDetail(); GUILayout.EndHorizontal();
            GUILayout.Label(FinanceInputMonth(_financeDetailStart)+" — "+FinanceInputMonth(_financeDetailEnd)); GUILayout.Label(_financeDetailNote,new GUIStyle(GUI.skin.label){wordWrap=true});
            // Keeps entries inside the inclusive month range whose debit or credit side matches
            // the account, if one is set. The reference must contain the search text, ignoring
            // case, when a search is set. Reversing shows the journal's last entries first.
            var entries=_accountingSystem.GetJournal().Where(e=>e.MonthIndex>=_financeDetailStart&&e.MonthIndex<=_financeDetailEnd&&(!_financeDetailAccount.HasValue||e.DebitAccount==_financeDetailAccount.Value||e.CreditAccount==_financeDetailAccount.Value)&&(string.IsNullOrEmpty(_financeDetailSearch)||e.ReferenceId.IndexOf(_financeDetailSearch,StringComparison.OrdinalIgnoreCase)>=0)).Reverse().ToArray();
            // Same 8-per-page ceiling paging and clamping as the tax history.
            int pages=Math.Max(1,(entries.Length+8-1)/8);_financeDetailPage=Mathf.Clamp(_financeDetailPage,0,pages-1);
            foreach(var e in entries.Skip(_financeDetailPage*8).Take(8)){GUILayout.BeginHorizontal();GUILayout.Label(FinanceInputMonth(e.MonthIndex),GUILayout.Width(90f));GUILayout.Label(e.Description,new GUIStyle(GUI.skin.label){wordWrap=true});GUILayout.Label(new GUIContent(FinanceMoney(e.Amount),FormatCurrency(e.Amount)),GUILayout.Width(150f));GUILayout.EndHorizontal();GUILayout.Label($"{e.DebitAccount} → {e.CreditAccount} · {e.ReferenceId}",new GUIStyle(GUI.skin.label){fontSize=11,wordWrap=true});}
            if(entries.Length==0)GUILayout.Label("No journal entries match this account and period.");
            // "Open journal" copies the account, month range and search into the report fields,
            // sets range mode 2 and page 0, switches to sub-tab 5, then clears the detail.
            GUILayout.BeginHorizontal(); if(FinanceButton("finance.detail.previous","Previous",GUILayout.Width(90f)))_financeDetailPage=Math.Max(0,_financeDetailPage-1);GUILayout.Label($"{entries.Length} entries · page {_financeDetailPage+1}/{pages}");if(FinanceButton("finance.detail.next","Next",GUILayout.Width(90f)))_financeDetailPage=Math.Min(pages-1,_financeDetailPage+1);if(FinanceButton("finance.detail.open-journal","Open journal →",GUILayout.Width(160f))){_financeReportAccount=_financeDetailAccount;_financeReportFrom=FinanceInputMonth(_financeDetailStart);_financeReportTo=FinanceInputMonth(_financeDetailEnd);_financeReportRange=2;_financeReportJournalSearch=_financeDetailSearch;_financeReportJournalPage=0;_financeSubTab=5;_financeWorkspaceScroll=Vector2.zero;ClearFinanceDetail();}GUILayout.EndHorizontal();
            EndModernCard();
        }
    }
}
