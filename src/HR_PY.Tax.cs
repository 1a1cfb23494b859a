/*
 * Computes one employee's income tax and pay totals for a pay month within a run month, as a chain
 * of derived wage types appended after the input items. Input items are sorted by their
 * configuration flags into regular and irregular gross and net income, tax subsidies, pesangon and
 * non-taxable income. Year-to-date totals are then read from the employee's stored cumulatives,
 * split at the tax-year boundary that GetVariablePenyetahunan supplies. These feed a capped
 * functional cost, an annualized taxable income less PTKP, and a progressive bracket walk. The
 * month tax is then copied from a stored value for back-period runs, taken from a gross-based rate
 * table in ordinary months, or settled against the annual tax in month 12 or on termination; net
 * income, deductions and take-home pay follow when requested. Each step reads sums made by the
 * steps before it, so the order of appends cannot be changed freely.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;

namespace SoldeVex.ZentaRa.Product.HR.PY {
    
    public partial class HR_PY {
        
        /// <summary>
        /// Returns a new list with the input items followed by the derived entries. Entries are
        /// appended in the order of the steps below. No entries are added to inputWT itself. It
        /// does share its WageType objects with the result, so items whose base is the
        /// take-home-pay code have their Rate and Amount rewritten in place. periodPay and
        /// periodRun are month strings that become yyyyMMdd dates once "01" is appended. When
        /// wtUntilMonthTax is true, the list ends at MT. log gains children only when isLog is set,
        /// so log must then be non-null.
        /// </summary>
        private List<WageType> HitungPajak(ZentaRaEntities ent, PayrollDataUser payUser, string periodPay, string periodRun, bool wtUntilMonthTax, List<hr_md_emp_md0002> empAssignment, List<hr_md_emp_md0003> payBasic, List<WageType> inputWT, List<WageType> taxSubsidyWT, ref PayrollLog log, bool isLog) {
            // Wall-clock start for the execution-time message written just before returning.
            DateTime startTime = DateTime.Now;
            // periodPay plus "01" gives the first day of the pay month. Adding one month and
            // stepping back one day gives its last calendar day, whatever the month's length. The
            // yyyyMMdd text of both bounds is used in the month-tax step to pick cached records
            // whose validity overlaps the pay month.
            DateTime periodPayStart = Converter.DateStrDB8ToDatetime(string.Concat(periodPay, "01"));
            DateTime periodPayEnd = periodPayStart.AddMonths(1).AddDays(-1);
            string stStartPeriodPay = Converter.DatetimeToDateStrDB8(periodPayStart);
            string stEndPeriodPay = Converter.DatetimeToDateStrDB8(periodPayEnd);
            // Only the first day of the run month is needed. Its yyyyMMdd text is the cut-off that
            // a retro date must fall before in the month-tax step.
            DateTime periodRunStart = Converter.DateStrDB8ToDatetime(string.Concat(periodRun, "01"));
            string stStartPeriodRun = Converter.DatetimeToDateStrDB8(periodRunStart);
            // The new list receives the same WageType references as inputWT. An in-place change to
            // an item therefore shows through both lists, while adding or removing entries here
            // leaves the caller's list as it was.
            List<WageType> wtList = new List<WageType>();
            wtList.AddRange(inputWT);
            decimal sumRegGross = wtList.AsParallel().Where(x => ((((x.Configuration.type == "G") && (x.Configuration.regular == "Y")) 
                        && (x.Configuration.wage_group == "I")) 
                        && (x.Configuration.taxable == "Y"))).Sum(x => x.Amount);
            // Every derived entry is built this way. The wageTypesConf row with the target code
            // supplies code, description and a copy of its configuration; the computed figure goes
            // into both Rate and Amount, with Number 1. Without such a row, FirstOrDefault yields
            // null and null is appended. A null added before the NTI sum makes a later PLINQ
            // filter over wtList that reads x.Configuration fail; a later one is returned as is.
            // AsParallel without AsOrdered does not promise source order, so with duplicate codes
            // the chosen row is not fixed.
            WageType wtSRG = wageTypesConf.AsParallel().Where(x => (x.code == regGrossWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumRegGross, 
                        Amount = sumRegGross, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax
                        }}).FirstOrDefault();
            wtList.Add(wtSRG);
            // Each logging block adds one child node describing the new entry. It runs only when
            // isLog is true and has no effect on any figure.
            if (isLog) {
                string csl = LogFromWageType(wtSRG);
                log.children.Add(CreateLog((csl + " ==> Collect Sum Regular Gross"), "icon-report_link"));
            }
            List<WageType> ctSNTX = taxSubsidyWT.AsParallel().SelectMany(x => wtList, (x, y) => new { x, y }).Where(a => ((((a.x.Code == a.y.Code) 
                        && (a.x.Configuration.type == "N")) 
                        && (a.x.Configuration.regular == "Y")) 
                        && (a.x.Configuration.wage_group == "I"))).Select(a => new WageType() {
                    Code = a.x.Code, 
                    Description = a.x.Description, 
                    Number = a.y.Number, 
                    Rate = a.y.Rate, 
                    Amount = a.y.Amount, 
                    Configuration = a.y.Configuration}).ToList();
            decimal cuSNTX = ctSNTX.Sum(x => x.Amount);
            // Removes every wtList entry whose code is among the copies. The outer loop walks from
            // the end, so a RemoveAt never shifts an entry that it has yet to visit. The copies
            // are then appended, so each matched entry is in effect moved to the end with the
            // subsidy item's description.
            for (int i = (wtList.Count - 1); (i >= 0); i = (i - 1)) {
                for (int j = (ctSNTX.Count - 1); (j >= 0); j = (j - 1)) {
                    if ((wtList[i].Code == ctSNTX[j].Code)) {
                        wtList.RemoveAt(i);
                    }
                }
            }
            wtList.AddRange(ctSNTX);
            if (isLog) {
                foreach (WageType sntx in ctSNTX) {
                    string csl = LogFromWageType(sntx);
                    log.children.Add(CreateLog((csl + " ==> Collect Regular Net Tax Allowance"), "icon-report_link"));
                }
            }
            decimal sumRegNet = wtList.AsParallel().Where(x => ((((x.Configuration.type == "N") 
                        && (x.Configuration.regular == "Y")) 
                        && (x.Configuration.wage_group == "I")) 
                        && (x.Configuration.taxable == "Y"))).Sum(x => x.Amount);
            sumRegNet = (sumRegNet - cuSNTX);
            WageType wtSRN = wageTypesConf.AsParallel().Where(x => (x.code == regNetWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumRegNet, 
                        Amount = sumRegNet, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax
                        }}).FirstOrDefault();
            wtList.Add(wtSRN);
            if (isLog) {
                string csl = LogFromWageType(wtSRN);
                log.children.Add(CreateLog((csl + " ==> Collect Sum Regular Net"), "icon-report_link"));
            }
            // IG is the sum of taxable irregular gross items (regular N) of group I. Items flagged
            // as pesangon are left out; they are totalled on their own further down.
            decimal sumIrregGross = wtList.AsParallel().Where(x => ((((x.Configuration.type == "G") 
                        && (x.Configuration.regular == "N")) 
                        && ((x.Configuration.wage_group == "I") 
                        && (x.Configuration.taxable == "Y"))) 
                        && (x.Configuration.is_pesangon != "Y"))).Sum(x => x.Amount);
            WageType wtSIG = wageTypesConf.AsParallel().Where(x => (x.code == irregGrossWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumIrregGross, 
                        Amount = sumIrregGross, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtSIG);
            if (isLog) {
                string csl = LogFromWageType(wtSIG);
                log.children.Add(CreateLog((csl + " ==> Collect Sum Irregular Gross"), "icon-report_link"));
            }
            // INT uses the same cross join and replacement as RNT, now for subsidy items
            // configured as irregular net of group I. Their total, SNTX, is later taken out of IN
            // and added back in IGI and TI.
            List<WageType> wt = taxSubsidyWT.AsParallel().SelectMany(x => wtList, (x, y) => new { x, y }).Where(a => ((((a.x.Code == a.y.Code) 
                        && (a.x.Configuration.type == "N")) 
                        && (a.x.Configuration.regular == "N")) 
                        && (a.x.Configuration.wage_group == "I"))).Select(a => new WageType() {
                    Code = a.x.Code, 
                    Description = a.x.Description, 
                    Number = a.y.Number, 
                    Rate = a.y.Rate, 
                    Amount = a.y.Amount, 
                    Configuration = a.y.Configuration}).ToList();
            decimal SNTX = wt.Sum(x => x.Amount);
            // The same backward removal as for RNT: the matched entries leave wtList and their
            // copies are appended after it.
            for (int i = (wtList.Count - 1); (i >= 0); i = (i - 1)) {
                for (int j = (wt.Count - 1); (j >= 0); j = (j - 1)) {
                    if ((wtList[i].Code == wt[j].Code)) {
                        wtList.RemoveAt(i);
                    }
                }
            }
            wtList.AddRange(wt);
            if (isLog) {
                foreach (WageType snt in wt) {
                    string csl = LogFromWageType(snt);
                    log.children.Add(CreateLog((csl + " ==> Collect Irregular Net Tax Allowance"), "icon-report_link"));
                }
            }
            decimal sumIrregNet = wtList.AsParallel().Where(x => ((((x.Configuration.type == "N") 
                        && (x.Configuration.regular == "N")) 
                        && (x.Configuration.wage_group == "I")) 
                        && ((x.Configuration.taxable == "Y") 
                        && (x.Configuration.is_pesangon != "Y")))).Sum(x => x.Amount);
            sumIrregNet = (sumIrregNet - SNTX);
            WageType wtSIN = wageTypesConf.AsParallel().Where(x => (x.code == irregNetWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumIrregNet, 
                        Amount = sumIrregNet, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtSIN);
            if (isLog) {
                string csl = LogFromWageType(wtSIN);
                log.children.Add(CreateLog((csl + " ==> Collect Sum Irregular Net"), "icon-report_link"));
            }
            decimal sumSPS = wtList.AsParallel().Where(x => ((x.Configuration.wage_group == "I") 
                        && (x.Configuration.is_pesangon == "Y"))).Sum(x => SolreraRound((x.Number * x.Rate), 0, "D"));
            if ((isLog && (sumSPS > 0))) {
                string csl = ("Total Pesangon : " + sumSPS.ToString("###,##0.00"));
                log.children.Add(CreateLog(csl, "icon-report_link"));
            }
            decimal sumSRET = wtList.AsParallel().Where(x => ((((x.Configuration.wage_group == "D") 
                        && (x.Configuration.taxable == "Y")) 
                        && (x.Configuration.is_pesangon != "Y")) 
                        && (x.Configuration.pretax == "N"))).Sum(x => SolreraRound((x.Number * x.Rate), 0, "D"));
            if ((isLog && (sumSRET > 0))) {
                string csl = ("Total Potongan Taxable Income : " + sumSRET.ToString("###,##0.00"));
                log.children.Add(CreateLog(csl, "icon-report_link"));
            }
            decimal sumNonTaxableIncome = wtList.AsParallel().Where(x => ((x.Configuration.taxable == "N") 
                        && (x.Configuration.wage_group == "I") 
                        && (x.Configuration.is_pesangon != "Y"))).Sum(x => SolreraRound((x.Number * x.Rate), 0, "D"));
            WageType wtNTI = wageTypesConf.AsParallel().Where(x => (x.code == nonTaxableIncomeWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumNonTaxableIncome, 
                        Amount = sumNonTaxableIncome, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtNTI);
            if (isLog) {
                string csl = LogFromWageType(wtNTI);
                log.children.Add(CreateLog((csl + " ==> NTI = Collect All Non Taxable Income"), "icon-report_link"));
            }
            // TI adds each income bucket once: RG, RN and RNT, IG, IN and INT, pesangon and NTI.
            // RN and IN had their subsidies taken out, so adding cuSNTX and SNTX back counts each
            // subsidy exactly once. Example: RG 10,000,000, RN 3,000,000, RNT 400,000, no
            // irregular income, no pesangon and NTI 500,000 give a TI of 13,900,000.
            decimal sumTotInWT = (((((sumRegGross + sumRegNet) 
                        + cuSNTX) 
                        + sumIrregGross) 
                        + sumIrregNet) 
                        + (SNTX + (sumSPS + sumNonTaxableIncome)));
            WageType wtTI = wageTypesConf.AsParallel().Where(x => (x.code == totInWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumTotInWT, 
                        Amount = sumTotInWT, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtTI);
            if (isLog) {
                string csl = LogFromWageType(wtTI);
                log.children.Add(CreateLog((csl + " ==> TI = Collect All Income"), "icon-report_link"));
            }
            // RGI = RG + RN + RNT. This regular base feeds functional cost and the annual
            // projection. With the example figures above it is 13,400,000.
            decimal sumRegGrossInWT = ((sumRegGross + sumRegNet) 
                        + cuSNTX);
            WageType wtRGI = wageTypesConf.AsParallel().Where(x => (x.code == regGrossInWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumRegGrossInWT, 
                        Amount = sumRegGrossInWT, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtRGI);
            if (isLog) {
                string csl = LogFromWageType(wtRGI);
                log.children.Add(CreateLog((csl + " ==> RGI = RG + RN + RNT"), "icon-report_link"));
            }
            // IGI = IG + IN + INT, the irregular counterpart of RGI. It is added to the annual
            // base without being projected.
            decimal sumIrregGrossInWT = ((sumIrregGross + sumIrregNet) 
                        + SNTX);
            WageType wtIGI = wageTypesConf.AsParallel().Where(x => (x.code == irregGrossInWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumIrregGrossInWT, 
                        Amount = sumIrregGrossInWT, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtIGI);
            if (isLog) {
                string csl = LogFromWageType(wtIGI);
                log.children.Add(CreateLog((csl + " ==> IGI = IG + IN + INT"), "icon-report_link"));
            }
            // TGI = RGI + IGI; pesangon and NTI are outside it. The variable is raised later by
            // retro deltas before the monthly rate lookup, but the TGI entry appended here keeps
            // the value computed at this point.
            decimal sumTotGrossInWT = (sumRegGrossInWT + sumIrregGrossInWT);
            WageType wtTGI = wageTypesConf.AsParallel().Where(x => (x.code == totGrossInWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumTotGrossInWT, 
                        Amount = sumTotGrossInWT, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtTGI);
            if (isLog) {
                string csl = LogFromWageType(wtTGI);
                log.children.Add(CreateLog((csl + " ==> TGI = RG + RN + RNT + IG + IN + INT"), "icon-report_link"));
            }
            // These are the defaults for the values GetVariablePenyetahunan fills in.
            // stsPrevPeriodTax must come back at least six characters long, because characters 4–5
            // are read as its month. The empty default would make Substring throw
            // ArgumentOutOfRangeException.
            int iLastPeriodTax = 12;
            string stsPrevPeriodTax = "";
            string monthBeforeAwalPenyetahunan = "";
            // iLastPeriodTax is the month count that regular income is projected to, and the value
            // of iRemainingPeriod at which the year-end true-ups run. stsPrevPeriodTax is the
            // boundary for the cumulative reads. The newest cumulative up to it gives the A-values
            // (APRI, APII, APRT, APIT), and the newest cumulative up to the pay month, less the
            // A-value, gives the P-values.
            GetVariablePenyetahunan(ent, payUser, periodPay, periodRun, ref iLastPeriodTax, ref stsPrevPeriodTax, ref monthBeforeAwalPenyetahunan);
            decimal sumTotPrevAwalTahunRegIncome = 0;
            // APRI is read only when stsPrevPeriodTax is not in month 01. It takes the cumulative
            // RGI row with a pay period up to and including stsPrevPeriodTax and a run period up
            // to periodRun; the newest pay month wins, then the newest run month. That row's
            // amount is taken as a running total, not summed. With month 01 nothing precedes the
            // boundary and APRI stays 0. A missing or empty amount also gives 0; other non-numeric
            // text makes decimal.Parse throw.
            if (stsPrevPeriodTax.Substring(4, 2).CompareTo("01") != 0) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == regGrossInWTCode) 
                                && (x.pay_period.CompareTo(stsPrevPeriodTax) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.pay_period_month).ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumTotPrevAwalTahunRegIncome = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
            }
            WageType wtAPRI = wageTypesConf.AsParallel().Where(x => (x.code == prevAwalTahunRegInWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumTotPrevAwalTahunRegIncome, 
                        Amount = sumTotPrevAwalTahunRegIncome, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtAPRI);
            if (isLog) {
                string csl = LogFromWageType(wtAPRI);
                log.children.Add(CreateLog((csl + " ==> Collect Cumulative Previous Taxable Regular Income (APRI) before Beginning of the Year Tax"), "icon-report_link"));
            }
            decimal sumTotPrevAwalTahunIrregIncome = 0;
            // APII is read the same way as APRI, from the cumulative IGI code.
            if (stsPrevPeriodTax.Substring(4, 2).CompareTo("01") != 0) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == irregGrossInWTCode) 
                                && (x.pay_period.CompareTo(stsPrevPeriodTax) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.pay_period_month).ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumTotPrevAwalTahunIrregIncome = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
            }
            WageType wtAPII = wageTypesConf.AsParallel().Where(x => (x.code == prevAwalTahunIrregInWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumTotPrevAwalTahunIrregIncome, 
                        Amount = sumTotPrevAwalTahunIrregIncome, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtAPII);
            if (isLog) {
                string csl = LogFromWageType(wtAPII);
                log.children.Add(CreateLog((csl + " ==> Collect Cumulative Previous Taxable Irregular Income (APII) before Beginning of the Year Tax"), "icon-report_link"));
            }
            decimal sumTotPrevRegIncome = 0;
            // PP0101 is the first day of the pay month as yyyyMMdd. The P-value reads compare
            // stored pay periods with it as strings, including that day.
            string PP0101 = (periodPay + "01");
            string monthBeforeAwalPeriodPay = Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(PP0101).AddMonths(-1)).Substring(4, 2);
            // Cumulative amounts within the tax year, up to this pay month. These are compared as
            // yyyyMMdd strings. Because the stored cumulative also covers the time before the
            // tax-year start, APRI, read from the same code, is subtracted so that PRI holds only
            // this tax year.
            if ((PP0101.CompareTo(stsPrevPeriodTax) > 0)) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == regGrossInWTCode) 
                                && (x.pay_period.CompareTo(PP0101) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.pay_period_month).ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                // Example: a newest cumulative of 60,000,000 with an APRI of 20,000,000 gives a
                // PRI of 40,000,000. When PP0101 is not after stsPrevPeriodTax, PRI stays 0.
                sumTotPrevRegIncome = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
                sumTotPrevRegIncome -= sumTotPrevAwalTahunRegIncome;
            }
            WageType wtPRI = wageTypesConf.AsParallel().Where(x => (x.code == prevRegInWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumTotPrevRegIncome, 
                        Amount = sumTotPrevRegIncome, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtPRI);
            if (isLog) {
                string csl = LogFromWageType(wtPRI);
                log.children.Add(CreateLog((csl + " ==> Collect Cumulative Previous Taxable Regular Income (PRI) period before, in time of Year Tax"), "icon-report_link"));
            }
            decimal sumTotPrevIrregIncome = 0;
            // PII is read the same way as PRI, from the cumulative IGI code, net of APII.
            if ((PP0101.CompareTo(stsPrevPeriodTax) > 0)) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == irregGrossInWTCode) 
                                && (x.pay_period.CompareTo(PP0101) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.pay_period_month).ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumTotPrevIrregIncome = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
                sumTotPrevIrregIncome -= sumTotPrevAwalTahunIrregIncome;
            }
            WageType wtPII = wageTypesConf.AsParallel().Where(x => (x.code == prevIrregInWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumTotPrevIrregIncome, 
                        Amount = sumTotPrevIrregIncome, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtPII);
            if (isLog) {
                string csl = LogFromWageType(wtPII);
                log.children.Add(CreateLog((csl + " ==> Collect Cumulative Previous Taxable Irregular Income (PII) period before, in time of Year Tax"), "icon-report_link"));
            }
            // The next reads collect functional cost and RGI already booked, for the
            // functional-cost cap and the year-end true-up. Unlike APRI and PRI, they order only
            // by run month. A tie on run month is not broken by pay month, so the row picked from
            // such a tie is not fixed.
            decimal sumFCR_ApriThn = 0;
            if (stsPrevPeriodTax.Substring(4, 2).CompareTo("01") != 0) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == biayaJabRegWTCode) 
                                && (x.pay_period.CompareTo(stsPrevPeriodTax) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumFCR_ApriThn = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
            }
            decimal sumFCR_PriThn = 0;
            // sumFCR_PriThn is the regular functional cost booked in this tax year up to the pay
            // month. It is the newest cumulative up to PP0101 less the part up to the boundary.
            // When the tax year starts in month 01 nothing is subtracted.
            if ((PP0101.CompareTo(stsPrevPeriodTax) > 0)) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == biayaJabRegWTCode) 
                                && (x.pay_period.CompareTo(PP0101) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumFCR_PriThn = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
                sumFCR_PriThn -= sumFCR_ApriThn;
            }
            decimal sumRGI_ApriThn = 0;
            if (stsPrevPeriodTax.Substring(4, 2).CompareTo("01") != 0) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == regGrossInWTCode) 
                                && (x.pay_period.CompareTo(stsPrevPeriodTax) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumRGI_ApriThn = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
            }
            decimal sumRGI_PriThn = 0;
            // sumRGI_PriThn is the RGI booked in this tax year up to the pay month, found the same
            // way. It is used only by the year-end true-up of functional cost.
            if ((PP0101.CompareTo(stsPrevPeriodTax) > 0)) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == regGrossInWTCode) 
                                && (x.pay_period.CompareTo(PP0101) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumRGI_PriThn = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
                sumRGI_PriThn -= sumRGI_ApriThn;
            }
            // The pay month as a number; a periodPay ending in 05 gives 5. iRemainingPeriod counts
            // the tax-year months up to and including it. For a tax year starting in month 03 and
            // pay month 05, this is 5 − 3 + 1 = 3. A pay month before the start month gives zero
            // or less and is lifted to 1, which also keeps the later divisions by iRemainingPeriod
            // away from zero.
            int iTahunSetahunBulanIni = Int32.Parse(periodPay.Substring(4, 2));
            int iRemainingPeriod = ((iTahunSetahunBulanIni - Int32.Parse(stsPrevPeriodTax.Substring(4, 2))) 
                        + 1);
            if ((iRemainingPeriod < 1)) iRemainingPeriod = 1;
            // FCR is 5 % of this month's RGI. It is limited to 500,000 per elapsed tax-year month,
            // minus the regular functional cost already booked this year; that room is floored at
            // 0. Example: an RGI of 13,400,000 gives 670,000. In month 3 with 1,000,000 already
            // booked, the room is 1,500,000 − 1,000,000 = 500,000, so FCR is 500,000.
            decimal biayaJabRegularIncome = ((0.05m 
                        * sumRegGrossInWT));
            decimal sumFCP_ThnIni = ((500000m * iRemainingPeriod) 
                        - sumFCR_PriThn);
            if ((sumFCP_ThnIni < 0)) sumFCP_ThnIni = 0;
            biayaJabRegularIncome = ((biayaJabRegularIncome > sumFCP_ThnIni) ? sumFCP_ThnIni : biayaJabRegularIncome);
            // Math.Round without a mode rounds halves to even: 0.5 becomes 0 and 1.5 becomes 2.
            biayaJabRegularIncome = Math.Round(biayaJabRegularIncome, 0);
            // Year-end true-up: when the month count reaches iLastPeriodTax, 5 % is recomputed on
            // the whole year's RGI (this month plus sumRGI_PriThn). It is capped at 500,000 ×
            // iLastPeriodTax and rounded. If it exceeds what the year would otherwise total, this
            // month takes the difference, so the true-up only raises FCR. Example: RGI 10,000,000,
            // sumRGI_PriThn 50,000,000 and 2,000,000 booked in month 12 of 12. The monthly FCR is
            // 500,000, but FCPK is 3,000,000, which exceeds 2,500,000, so FCR becomes 1,000,000.
            if ((iRemainingPeriod == iLastPeriodTax)) {
                decimal FCPK = ((0.05m 
                            * (sumRegGrossInWT + sumRGI_PriThn)));
                FCPK = ((FCPK > 500000m * iLastPeriodTax) ? (500000m * iLastPeriodTax) : FCPK);
                FCPK = Math.Round(FCPK, 0);
                if ((FCPK > (sumFCR_PriThn + biayaJabRegularIncome))) {
                    biayaJabRegularIncome = (FCPK - sumFCR_PriThn);
                }
            }
            // Irregular functional cost and IGI already booked in this tax year are read the same
            // way as their regular counterparts, ordered by run month only.
            decimal sumFCI_ApriThn = 0;
            if (stsPrevPeriodTax.Substring(4, 2).CompareTo("01") != 0) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == biayaJabIrregWTCode) 
                                && (x.pay_period.CompareTo(stsPrevPeriodTax) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumFCI_ApriThn = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
            }
            decimal sumFCI_PriThn = 0;
            if ((PP0101.CompareTo(stsPrevPeriodTax) > 0)) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == biayaJabIrregWTCode) 
                                && (x.pay_period.CompareTo(PP0101) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumFCI_PriThn = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
                sumFCI_PriThn -= sumFCI_ApriThn;
            }
            decimal sumIGI_ApriThn = 0;
            if (stsPrevPeriodTax.Substring(4, 2).CompareTo("01") != 0) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == irregGrossInWTCode) 
                                && (x.pay_period.CompareTo(stsPrevPeriodTax) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumIGI_ApriThn = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
            }
            decimal sumIGI_PriThn = 0;
            if ((PP0101.CompareTo(stsPrevPeriodTax) > 0)) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == irregGrossInWTCode) 
                                && (x.pay_period.CompareTo(PP0101) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumIGI_PriThn = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
                sumIGI_PriThn -= sumIGI_ApriThn;
            }
            // Functional cost on total income (RGI + IGI) uses a monthly room reduced by both
            // regular and irregular cost already booked. It has the same year-end true-up, over
            // all income. Example: an RGI of 13,400,000 and an IGI of 6,600,000 give 1,000,000
            // before the cap; with 500,000 of room left, the total functional cost is 500,000.
            decimal biayaJabTotalIncome = ((0.05m 
                        * (sumRegGrossInWT + sumIrregGrossInWT)));
            sumFCP_ThnIni = (((500000m * iRemainingPeriod) 
                        - sumFCR_PriThn) 
                        - sumFCI_PriThn);
            if ((sumFCP_ThnIni < 0)) sumFCP_ThnIni = 0;
            biayaJabTotalIncome = ((biayaJabTotalIncome > sumFCP_ThnIni) ? sumFCP_ThnIni : biayaJabTotalIncome);
            biayaJabTotalIncome = Math.Round(biayaJabTotalIncome, 0);
            if ((iRemainingPeriod == iLastPeriodTax)) {
                decimal FCPK = ((0.05m 
                            * (sumRegGrossInWT + (sumRGI_PriThn + (sumIrregGrossInWT + sumIGI_PriThn)))));
                FCPK = ((FCPK > 500000m * iLastPeriodTax) ? (500000m * iLastPeriodTax) : FCPK);
                FCPK = Math.Round(FCPK, 0);
                if ((FCPK > (((sumFCR_PriThn + sumFCI_PriThn) 
                                + biayaJabTotalIncome)))) {
                    biayaJabTotalIncome = ((FCPK - sumFCR_PriThn) 
                                - sumFCI_PriThn);
                }
            }
            if (isLog) {
                string csl = ("Functional Cost from Total Income : " + biayaJabTotalIncome.ToString("###,##0.00"));
                log.children.Add(CreateLog(csl, "icon-report_link"));
            }
            // FCI is what the total functional cost leaves after FCR, so FCR takes precedence
            // under the shared cap. FCR's own room ignores irregular cost already booked, so FCR
            // can exceed the total. In that case FCI becomes 0 and FCR is cut to the total.
            // Example: a total of 500,000 and an FCR of 600,000 give an FCI of 0 and an FCR of
            // 500,000.
            decimal biayaJabIrregularIncome = (biayaJabTotalIncome - biayaJabRegularIncome);
            if ((biayaJabIrregularIncome < 0)) {
                biayaJabIrregularIncome = 0;
                biayaJabRegularIncome = biayaJabTotalIncome;
            }
            WageType wtFCR = wageTypesConf.AsParallel().Where(x => (x.code == biayaJabRegWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = biayaJabRegularIncome, 
                        Amount = biayaJabRegularIncome, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtFCR);
            if (isLog) {
                string csl = LogFromWageType(wtFCR);
                log.children.Add(CreateLog((csl + " ==> Functional Cost from Regular Income"), "icon-report_link"));
            }
            WageType wtFCI = wageTypesConf.AsParallel().Where(x => (x.code == biayaJabIrregWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = biayaJabIrregularIncome, 
                        Amount = biayaJabIrregularIncome, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtFCI);
            if (isLog) {
                string csl = LogFromWageType(wtFCI);
                log.children.Add(CreateLog((csl + " ==> Functional Cost from Irregular Income"), "icon-report_link"));
            }
            // Pretax deductions are the inputWT items of group D flagged pretax, each taken as
            // Number × Rate rounded to 0 places in mode "D". They are read from inputWT, not
            // wtList, so subsidy copies and derived entries play no part.
            decimal sumRET = inputWT.AsParallel().Where(x => ((x.Configuration.pretax == "Y") 
                        && (x.Configuration.wage_group == "D"))).Sum(x => SolreraRound((x.Number * x.Rate), 0, "D"));
            // RTI = RGI − pretax deductions − FCR. Pretax deductions reduce only the regular base.
            // Example: 13,400,000 − 200,000 − 500,000 = 12,700,000.
            decimal sumRegTaxInWT = ((sumRegGrossInWT - sumRET) 
                        - biayaJabRegularIncome);
            WageType wtRTI = wageTypesConf.AsParallel().Where(x => (x.code == regTaxInWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumRegTaxInWT, 
                        Amount = sumRegTaxInWT, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtRTI);
            if (isLog) {
                string csl = LogFromWageType(wtRTI);
                log.children.Add(CreateLog((csl + " ==> RTI = RGI - (Pre Tax Deduction) - FCR"), "icon-report_link"));
            }
            // ITI = IGI − FCI. No pretax deduction applies to irregular income.
            decimal sumIrregTaxInWT = (sumIrregGrossInWT - biayaJabIrregularIncome);
            WageType wtITI = wageTypesConf.AsParallel().Where(x => (x.code == irregTaxInWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumIrregTaxInWT, 
                        Amount = sumIrregTaxInWT, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtITI);
            if (isLog) {
                string csl = LogFromWageType(wtITI);
                log.children.Add(CreateLog((csl + " ==> ITI = IGI - FCI"), "icon-report_link"));
            }
            if ((iRemainingPeriod < 1)) iRemainingPeriod = 1;
            // ARI projects the tax year's regular taxable income to a full year and adds what came
            // before the tax-year boundary. The formula is (RTI + PRI) × iLastPeriodTax ÷
            // iRemainingPeriod + APRI, rounded to 0 places in mode "D". Example: RTI 12,700,000
            // and PRI 25,400,000 in month 3 of 12 give 38,100,000 × 12 ÷ 3 = 152,400,000, plus an
            // APRI of 0.
            decimal sumAnnualRegIncome = ((sumRegTaxInWT 
                        + sumTotPrevRegIncome) 
                        * iLastPeriodTax / iRemainingPeriod);
            sumAnnualRegIncome = (sumAnnualRegIncome + sumTotPrevAwalTahunRegIncome);
            sumAnnualRegIncome = SolreraRound(sumAnnualRegIncome, 0, "D");
            WageType wtARI = wageTypesConf.AsParallel().Where(x => (x.code == annualRegInWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumAnnualRegIncome, 
                        Amount = sumAnnualRegIncome, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtARI);
            if (isLog) {
                string csl = LogFromWageType(wtARI);
                log.children.Add(CreateLog(((csl + " ==> ARI = ((RTI + PRI) * (" 
                                + (iLastPeriodTax + ("/" 
                                + (iRemainingPeriod + ") )(Summarize Amount Total along Year Tax) + APRI"))))), "icon-report_link"));
            }
            // AGI = ARI + ITI + PII + APII, rounded. Irregular income enters the annual base once,
            // as received, while regular income is scaled up to the full year.
            decimal sumAnnualGrossIncome = ((sumAnnualRegIncome 
                        + sumIrregTaxInWT) 
                        + (sumTotPrevIrregIncome + sumTotPrevAwalTahunIrregIncome));
            sumAnnualGrossIncome = SolreraRound(sumAnnualGrossIncome, 0, "D");
            WageType wtAGI = wageTypesConf.AsParallel().Where(x => (x.code == annualGrossInWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumAnnualGrossIncome, 
                        Amount = sumAnnualGrossIncome, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtAGI);
            if (isLog) {
                string csl = LogFromWageType(wtAGI);
                log.children.Add(CreateLog((csl + " ==> AGI = ARI + ITI + PII + APII"), "icon-report_link"));
            }
            // PTKP is looked up by the tax status held in employee_tax_status. With no matching
            // ptkpConf row, FirstOrDefault gives 0 and nothing is deducted. The log text names the
            // tax_status of payBasic's last row, so payBasic must be non-empty when logging.
            decimal ptkp = ptkpConf.Where(x => (x.ptkp_id.Equals(employee_tax_status))).Select(x => x.ptkp).FirstOrDefault();
            WageType wtPTKP = wageTypesConf.AsParallel().Where(x => (x.code == ptkpWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = ptkp, 
                        Amount = ptkp, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtPTKP);
            if (isLog) {
                string csl = LogFromWageType(wtPTKP);
                log.children.Add(CreateLog((csl + (" ==> PTKP (" 
                                + (payBasic.LastOrDefault().tax_status + ")"))), "icon-report_link"));
            }
            decimal sumAnnualTaxIncomeTot = 0;
            // ATIT = AGI − PTKP, rounded with the configured tax rounding and floored at 0. The
            // entry is appended before the bracket walk, because that walk uses
            // sumAnnualTaxIncomeTot up as it goes.
            sumAnnualTaxIncomeTot = (sumAnnualGrossIncome - ptkp);
            sumAnnualTaxIncomeTot = SolreraRound(sumAnnualTaxIncomeTot, HR_PY_TAX_ROUNDING_DECIMAL, HR_PY_TAX_ROUNDING_DIRECTION);
            if ((sumAnnualTaxIncomeTot < 0)) sumAnnualTaxIncomeTot = 0;
            WageType wtATIT = wageTypesConf.AsParallel().Where(x => (x.code == annualTaxInTotWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumAnnualTaxIncomeTot, 
                        Amount = sumAnnualTaxIncomeTot, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtATIT);
            if (isLog) {
                string csl = LogFromWageType(wtATIT);
                log.children.Add(CreateLog((csl + " ==> ATIT = AGI - PTKP"), "icon-report_link"));
            }
            // ATIR = ARI − PTKP, rounded and floored the same way. It is the base of the tax on
            // regular income alone.
            decimal sumAnnualTaxIncomeReg = (sumAnnualRegIncome - ptkp);
            sumAnnualTaxIncomeReg = SolreraRound(sumAnnualTaxIncomeReg, HR_PY_TAX_ROUNDING_DECIMAL, HR_PY_TAX_ROUNDING_DIRECTION);
            if ((sumAnnualTaxIncomeReg < 0)) sumAnnualTaxIncomeReg = 0;
            WageType wtATIR = wageTypesConf.AsParallel().Where(x => (x.code == annualTaxInRegWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumAnnualTaxIncomeReg, 
                        Amount = sumAnnualTaxIncomeReg, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtATIR);
            if (isLog) {
                string csl = LogFromWageType(wtATIR);
                log.children.Add(CreateLog((csl + " ==> ATIR = ARI - PTKP"), "icon-report_link"));
            }
            // Bracket rates are multiplied by 1.20 by default. The factor drops to 1.00 as soon as
            // any cached hr_md_emp_md0003 row of this employee with payroll_flag "0" has a
            // validity range that overlaps the calendar year of periodRun. That test reads the
            // employee's rows of the whole cache, not only payBasic.
            decimal taxPercentFactor = decimal.Parse("1.20");
            // start_date and end_date are parsed with Convert.ToInt32, so they must be all-digit
            // yyyyMMdd text or a FormatException follows. The year bounds come from the first four
            // characters of periodRun.
            List<hr_md_emp_md0003> payBasicCache = PayrollDataCache.Instance.hr_md_emp_md0003.AsParallel().Where(x => (x.emp_id == payUser.EmpID && x.payroll_flag == "0")).ToList();
            foreach (hr_md_emp_md0003 py in payBasicCache) {
                if (((Convert.ToInt32(py.start_date) <= Convert.ToInt32((periodRun.Substring(0, 4) + "1231"))) 
                            && (Convert.ToInt32(py.end_date) >= Convert.ToInt32((periodRun.Substring(0, 4) + "0101"))))) {
                    taxPercentFactor = decimal.Parse("1.00");
                    break;
                }
            }
            // In this progressive walk, tb.bracket is used as a cumulative upper bound, so each
            // band's width is tb.bracket − bracketPrev. If the remainder fits a band, it is taxed
            // at bracket_rate percent times the factor and the walk stops. Otherwise the full
            // width is taxed and the rest moves on. Example with factor 1.00 and bands 50,000,000
            // at 5 and 250,000,000 at 15: 100,000,000 gives 2,500,000 + 50,000,000 × 15 % =
            // 10,000,000. With factor 1.20 it gives 12,000,000.
            decimal sumAnnualTotTax = 0;
            if ((sumAnnualTaxIncomeTot > 0)) {
                long bracketPrev = 0;
                // The loop runs from 1 to taxBracketConf.Count and expects a rule "N" row for
                // every iteration number in that range. A missing row leaves tb null, and the next
                // line throws. Rows of other rules still count toward Count.
                for (int i = 1; (i <= taxBracketConf.Count); i++) {
                    hr_cu0301 tb = taxBracketConf.AsParallel().Where(x => ((x.rule == "N") 
                                && (Convert.ToInt32(x.iteration) == i))).FirstOrDefault();
                    if (((sumAnnualTaxIncomeTot <= (tb.bracket - bracketPrev)) 
                                && (i <= taxBracketConf.Count))) {
                        sumAnnualTotTax = (sumAnnualTotTax + (((sumAnnualTaxIncomeTot * tb.bracket_rate) 
                                        * taxPercentFactor) 
                                        / 100));
                        break;
                    }
                    else if (((sumAnnualTaxIncomeTot > (tb.bracket - bracketPrev)) 
                                && (i < taxBracketConf.Count))) {
                        sumAnnualTotTax = (sumAnnualTotTax + ((((tb.bracket - bracketPrev) * tb.bracket_rate) 
                                        * taxPercentFactor) 
                                        / 100));
                        sumAnnualTaxIncomeTot = (sumAnnualTaxIncomeTot - (tb.bracket - bracketPrev));
                        // long.Parse needs the bracket's text form to be a whole number.
                        // bracketPrev then marks where the next band starts.
                        bracketPrev = long.Parse(tb.bracket.ToString());
                    }
                    // In the last band, a remainder wider than the band skips the middle branch,
                    // because i < Count fails. Here the whole remainder is taxed at the last rate,
                    // so the top band has no upper limit.
                    if ((i == taxBracketConf.Count)) {
                        sumAnnualTotTax = (sumAnnualTotTax + ((((sumAnnualTaxIncomeTot * tb.bracket_rate) 
                                        * taxPercentFactor) 
                                        / 100)));
                        break;
                    }
                }
            }
            // The annual tax is rounded once, after all bands, not band by band.
            sumAnnualTotTax = SolreraRound(sumAnnualTotTax, 0, "D");
            WageType wtATT = wageTypesConf.AsParallel().Where(x => (x.code == annualTotTaxWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumAnnualTotTax, 
                        Amount = sumAnnualTotTax, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtATT);
            if (isLog) {
                string csl = LogFromWageType(wtATT);
                log.children.Add(CreateLog((csl + " ==> ATT = ATIT (Bracket Process)"), "icon-report_link"));
            }
            decimal sumAnnualRegTax = 0;
            // The same band walk over ATIR gives ART, the annual tax on regular income alone. It
            // uses the same factor and the same bracket rows.
            if ((sumAnnualTaxIncomeReg > 0)) {
                long bracketPrev = 0;
                for (int i = 1; (i <= taxBracketConf.Count); i++) {
                    hr_cu0301 tb = taxBracketConf.AsParallel().Where(x => ((x.rule == "N") 
                                && (Convert.ToInt32(x.iteration) == i))).FirstOrDefault();
                    if (((sumAnnualTaxIncomeReg <= (tb.bracket - bracketPrev)) 
                                && (i <= taxBracketConf.Count))) {
                        sumAnnualRegTax = (sumAnnualRegTax + (((sumAnnualTaxIncomeReg * tb.bracket_rate) 
                                        * taxPercentFactor) 
                                        / 100));
                        break;
                    }
                    else if (((sumAnnualTaxIncomeReg > (tb.bracket - bracketPrev)) 
                                && (i < taxBracketConf.Count))) {
                        sumAnnualRegTax = (sumAnnualRegTax + ((((tb.bracket - bracketPrev) * tb.bracket_rate) 
                                        * taxPercentFactor) 
                                        / 100));
                        sumAnnualTaxIncomeReg = (sumAnnualTaxIncomeReg - (tb.bracket - bracketPrev));
                        bracketPrev = long.Parse(tb.bracket.ToString());
                    }
                    if ((i == taxBracketConf.Count)) {
                        sumAnnualRegTax = (sumAnnualRegTax + ((((sumAnnualTaxIncomeReg * tb.bracket_rate) 
                                        * taxPercentFactor) 
                                        / 100)));
                        break;
                    }
                }
            }
            sumAnnualRegTax = SolreraRound(sumAnnualRegTax, 0, "D");
            WageType wtART = wageTypesConf.AsParallel().Where(x => (x.code == annualRegTaxWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumAnnualRegTax, 
                        Amount = sumAnnualRegTax, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtART);
            if (isLog) {
                string csl = LogFromWageType(wtART);
                log.children.Add(CreateLog((csl + " ==> ART = ATIR (Bracket Process)"), "icon-report_link"));
            }
            // APRT reads the cumulative of regTaxInWTCode, the code also used for RTI, up to the
            // tax-year boundary, in the same way as APRI. It is 0 when the tax year starts in
            // month 01.
            decimal sumPrevAwalTahunRegTax = 0;
            if (stsPrevPeriodTax.Substring(4, 2).CompareTo("01") != 0) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == regTaxInWTCode) 
                                && (x.pay_period.CompareTo(stsPrevPeriodTax) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.pay_period_month).ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumPrevAwalTahunRegTax = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
            }
            WageType wtAPRT = wageTypesConf.AsParallel().Where(x => (x.code == prevAwalTahunRegTaxWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumPrevAwalTahunRegTax, 
                        Amount = sumPrevAwalTahunRegTax, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtAPRT);
            if (isLog) {
                string csl = LogFromWageType(wtAPRT);
                log.children.Add(CreateLog((csl + " ==> Collect Cumulative Previous Regular Tax (APRT) before Beginning of the Year Tax"), "icon-report_link"));
            }
            // APIT reads the cumulative of irregTaxInWTCode, the code also used for ITI, in the
            // same way.
            decimal sumPrevAwalTahunIrregTax = 0;
            if (stsPrevPeriodTax.Substring(4, 2).CompareTo("01") != 0) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == irregTaxInWTCode) 
                                && (x.pay_period.CompareTo(stsPrevPeriodTax) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.pay_period_month).ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumPrevAwalTahunIrregTax = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
            }
            WageType wtAPIT = wageTypesConf.AsParallel().Where(x => (x.code == prevAwalTahunIrregTaxWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumPrevAwalTahunIrregTax, 
                        Amount = sumPrevAwalTahunIrregTax, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtAPIT);
            if (isLog) {
                string csl = LogFromWageType(wtAPIT);
                log.children.Add(CreateLog((csl + " ==> Collect Cumulative Previous Irregular Tax (APIT) before Beginning of the Year Tax"), "icon-report_link"));
            }
            // PRT is the cumulative of the RTI code within this tax year up to the pay month, less
            // APRT. The year-end settlement of the month tax subtracts it.
            decimal sumPrevRegTax = 0;
            if ((PP0101.CompareTo(stsPrevPeriodTax) > 0)) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == regTaxInWTCode) 
                                && (x.pay_period.CompareTo(PP0101) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.pay_period_month).ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumPrevRegTax = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
                sumPrevRegTax -= sumPrevAwalTahunRegTax;
            }
            WageType wtPRT = wageTypesConf.AsParallel().Where(x => (x.code == prevRegTaxWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumPrevRegTax, 
                        Amount = sumPrevRegTax, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtPRT);
            if (isLog) {
                string csl = LogFromWageType(wtPRT);
                log.children.Add(CreateLog((csl + " ==> Collect Cumulative Previous Regular Tax (PRT) period before, in time of Year Tax"), "icon-report_link"));
            }
            // PIT is the cumulative of the ITI code within this tax year up to the pay month, less
            // APIT.
            decimal sumPrevIrregTax = 0;
            if ((PP0101.CompareTo(stsPrevPeriodTax) > 0)) {
                string cu = payUser.cumPayroll.AsParallel().Where(x => (((x.wage_type == irregTaxInWTCode) 
                                && (x.pay_period.CompareTo(PP0101) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.pay_period_month).ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                sumPrevIrregTax = (string.IsNullOrEmpty(cu) ? 0 : decimal.Parse(cu));
                sumPrevIrregTax -= sumPrevAwalTahunIrregTax;
            }
            WageType wtPIT = wageTypesConf.AsParallel().Where(x => (x.code == prevIrregTaxWTCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumPrevIrregTax, 
                        Amount = sumPrevIrregTax, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtPIT);
            if (isLog) {
                string csl = LogFromWageType(wtPIT);
                log.children.Add(CreateLog((csl + " ==> Collect Cumulative Previous Irregular Tax (PIT) period before, in time of Year Tax"), "icon-report_link"));
            }
            // MIT is appended with an amount of 0 in every case, so MT equals MRT.
            decimal sumMonthIrregTax = 0;
            WageType wtMIT = wageTypesConf.AsParallel().Where(x => (x.code == monthIrregTaxCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumMonthIrregTax, 
                        Amount = sumMonthIrregTax, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtMIT);
            if (isLog) {
                string csl = LogFromWageType(wtMIT);
                log.children.Add(CreateLog((csl + " ==> MIT = ATT - ART - APIT - PIT"), "icon-report_link"));
            }
            // A run for another pay month (periodPay differs from periodRun) does not recompute
            // the month tax. It reuses the newest stored monthTaxCode amount from monthlyPayroll
            // with a pay period up to periodPay and a run period up to periodRun, or 0 when there
            // is none.
            decimal sumMonthRegTax = 0;
            if ((periodPay != periodRun)) {
                decimal curMT = 0;
                string curMTstr = payUser.monthlyPayroll.AsParallel().Where(x => (((x.wage_type == monthTaxCode) 
                                && (x.pay_period.CompareTo(periodPay) <= 0)) 
                                && (x.run_period.CompareTo(periodRun) <= 0))).OrderByDescending(x => x.pay_period_month).ThenByDescending(x => x.run_period_month).Select(x => x.amount).FirstOrDefault();
                curMT = (string.IsNullOrEmpty(curMTstr) ? 0 : decimal.Parse(curMTstr));
                sumMonthRegTax = curMT;
                sumMonthRegTax = SolreraRound(sumMonthRegTax, 0, "D");
            }
            else {
                // A current-period run needs the employee's cached hr_md_emp_md0015 row with
                // pk_status Y whose validity overlaps the pay month. First throws
                // InvalidOperationException when no such row exists.
                hr_md_emp_md0015 empPayStatus = PayrollDataCache.Instance.hr_md_emp_md0015.Where(x => ((x.emp_id == payUser.EmpID) 
                                && ((x.pk_status == "Y") 
                                && ((Convert.ToInt32(x.start_date) <= Convert.ToInt32(stEndPeriodPay)) 
                                && (Convert.ToInt32(x.end_date) >= Convert.ToInt32(stStartPeriodPay)))))).First();
                // If the retro date is set and compares, as a string, before the run month's
                // yyyyMMdd start, the RN and IN deltas of the retro calculation are added to TGI
                // before the rate lookup. Each delta is the first WTDeltaRetro entry with that
                // code, or 0. Example: a TGI of 13,400,000 with an RN delta of 1,000,000 and an IN
                // delta of 0 gives 14,400,000.
                if ((empPayStatus.retro_date.ToString() != "")) {
                    if ((empPayStatus.retro_date.ToString().CompareTo(stStartPeriodRun) < 0)) {
                        decimal rnTaxDelta = 0;
                        decimal rnRN = payUser.WTDeltaRetro.AsParallel().Where(x => (x.Code == "RN")).Select(x => x.Amount).FirstOrDefault();
                        rnTaxDelta = rnRN;
                        rnTaxDelta = SolreraRound(rnTaxDelta, 0, "D");
                        decimal rnTaxIN = 0;
                        decimal rnIN = payUser.WTDeltaRetro.AsParallel().Where(x => (x.Code == "IN")).Select(x => x.Amount).FirstOrDefault();
                        rnTaxIN = rnIN;
                        rnTaxIN = SolreraRound(rnTaxIN, 0, "D");
                        decimal rnTaxDeltaTot = 0;
                        rnTaxDeltaTot = (rnTaxIN + rnTaxDelta);
                        sumTotGrossInWT = (sumTotGrossInWT + rnTaxDeltaTot);
                        sumTotGrossInWT = SolreraRound(sumTotGrossInWT, 0, "D");
                    }
                }
                // The employment status for the pay month is taken from the last of the employee's
                // pk_status Y assignments that overlap the month, sorted by start and end date. If
                // none overlaps, the assignment covering the day after the month's end is used.
                // With neither, the status stays empty and so never equals the termination code.
                List<hr_md_emp_md0002> empAssignmentList = PayrollDataCache.Instance.hr_md_emp_md0002.AsParallel().Where(x => (((x.emp_id == payUser.EmpID) 
                                && ((Convert.ToInt32(x.start_date) <= Convert.ToInt32(stEndPeriodPay)) 
                                && (Convert.ToInt32(x.end_date) >= Convert.ToInt32(stStartPeriodPay)))) 
                                && (x.pk_status == "Y"))).OrderBy(x => x.start_date).ThenBy(x => x.end_date).ToList();
                string employeeStatusNow = string.Empty;
                if ((empAssignmentList.Count() > 0)) {
                    employeeStatusNow = empAssignmentList.LastOrDefault().employee_status;
                }
                else {
                    string stdtnextrunperiod = Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(stEndPeriodPay).AddDays(1));
                    List<hr_md_emp_md0002> empAssignmentListNext = PayrollDataCache.Instance.hr_md_emp_md0002.AsParallel().Where(x => (((x.emp_id == payUser.EmpID) 
                                    && ((Convert.ToInt32(x.start_date) <= Convert.ToInt32(stdtnextrunperiod)) 
                                    && (Convert.ToInt32(x.end_date) >= Convert.ToInt32(stdtnextrunperiod)))) 
                                    && (x.pk_status == "Y"))).OrderBy(x => x.start_date).ThenBy(x => x.end_date).ToList();
                    if ((empAssignmentListNext.Count() > 0)) {
                        employeeStatusNow = empAssignmentListNext.LastOrDefault().employee_status;
                    }
                }
                // Months 1–11 for an employee not in termination status use a flat monthly rate on
                // gross. Month 12, or termination, goes to the annual settlement in the else
                // branch. The test uses the calendar pay month, not iRemainingPeriod.
                if (((iTahunSetahunBulanIni < 12) 
                            && (employeeStatusNow != employee_status_code_termination))) {
                    // The tax category comes from the tax_status of payBasic's last row, through
                    // base_cust_ref_tax_status. taxCat, and the top rate row that follows, are
                    // read without null checks, so both must exist for the employee's status.
                    hr_md_emp_md0003 payBasic_ = payBasic.LastOrDefault();
                    base_cust_ref_tax_status taxCat = ent.base_cust_ref_tax_status.Where(x => (x.code == payBasic_.tax_status)).FirstOrDefault();
                    // The row with the highest bruto_min_amount covers the open top range. Gross
                    // above its minimum uses its rate directly. Any other gross falls into the row
                    // where min < gross <= max. Example: gross 10,000,000 at a 2% row gives
                    // 200,000. A gross that no row covers, such as 0, has no month tax.
                    hr_cust_py_taxbracket2024 taxRate = ent.hr_cust_py_taxbracket2024.Where(x => (x.tax_category == taxCat.tax_category)).OrderByDescending(x => x.bruto_min_amount).FirstOrDefault();
                    decimal tarifMinimal = taxRate.bruto_min_amount;
                    decimal tax_percentage = taxRate.tax_percentage;
                    decimal tarifPersentase = 0;
                    // The test is strictly greater-than, so a gross equal to the top row's minimum
                    // falls to the range lookup instead.
                    if ((sumTotGrossInWT > Convert.ToDecimal(tarifMinimal))) {
                        tarifPersentase = tax_percentage;
                    }
                    else {
                        hr_cust_py_taxbracket2024 taxRate2 = ent.hr_cust_py_taxbracket2024.Where(x => (((x.tax_category == taxCat.tax_category) 
                                        && ((sumTotGrossInWT > x.bruto_min_amount) 
                                        && (sumTotGrossInWT <= x.bruto_max_amount))))).FirstOrDefault();
                        tarifPersentase = taxRate2 == null ? 0 : taxRate2.tax_percentage;
                    }
                    // tarifPersentase is a percent. Example: 14,400,000 at 3 gives 432,000,
                    // rounded to 0 places in mode "D".
                    sumMonthRegTax = (sumTotGrossInWT * (tarifPersentase / 100));
                    sumMonthRegTax = SolreraRound(sumMonthRegTax, 0, "D");
                }
                else {
                    // The annual settlement prorates the annual total tax ATT by iRemainingPeriod
                    // ÷ iLastPeriodTax and subtracts PRT. Example: an ATT of 6,000,000 at 12 of 12
                    // with a PRT of 4,200,000 gives 1,800,000. The result is not floored at 0.
                    sumMonthRegTax = ((sumAnnualTotTax * iRemainingPeriod) 
                                / iLastPeriodTax);
                    sumMonthRegTax = (sumMonthRegTax - sumPrevRegTax);
                    sumMonthRegTax = SolreraRound(sumMonthRegTax, 0, "D");
                }
            }
            WageType wtMRT = wageTypesConf.AsParallel().Where(x => (x.code == monthRegTaxCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumMonthRegTax, 
                        Amount = sumMonthRegTax, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtMRT);
            if (isLog) {
                string csl = LogFromWageType(wtMRT);
                log.children.Add(CreateLog(((csl + " ==> MRT = ((ART - APRT) * (" 
                                + (iRemainingPeriod + (" / " 
                                + (iLastPeriodTax + ")) - (PRT)"))))), "icon-report_link"));
            }
            // The retro branch above reads stored entries of this same monthTaxCode back for later
            // pay periods.
            decimal sumMonthTax = (sumMonthRegTax + sumMonthIrregTax);
            WageType wtMT = wageTypesConf.AsParallel().Where(x => (x.code == monthTaxCode)).Select(x => new WageType() {
                        Code = x.code, 
                        Description = x.description, 
                        Number = 1, 
                        Rate = sumMonthTax, 
                        Amount = sumMonthTax, 
                        Configuration = new WageTypeConfiguration() {
                            type = x.type, 
                            regular = x.regular, 
                            persen = x.persen, 
                            add_type = x.add_type, 
                            wage_group = x.wage_group, 
                            taxable = x.taxable, 
                            ceiling = x.ceiling, 
                            @base = x.@base, 
                            is_pesangon = x.is_pesangon, 
                            pay_period = x.pay_period, 
                            run_period = x.run_period, 
                            month_tax = x.month_tax, 
                            cumulative = x.cumulative, 
                            annualized = x.annualized, 
                            pretax = x.pretax}}).FirstOrDefault();
            wtList.Add(wtMT);
            if (isLog) {
                string csl = LogFromWageType(wtMT);
                log.children.Add(CreateLog((csl + " ==> MT = MRT + MIT"), "icon-report_link"));
            }
            // Net income, deductions and take-home pay are built only when wtUntilMonthTax is
            // false. Otherwise the list ends with MT.
            if ((wtUntilMonthTax == false)) {
                // NI = TI − MT. TI includes pesangon and non-taxable income, so both reach net
                // income in full.
                decimal sumNetIncome = (sumTotInWT - sumMonthTax);
                WageType wtNI = wageTypesConf.AsParallel().Where(x => (x.code == netInWTCode)).Select(x => new WageType() {
                            Code = x.code, 
                            Description = x.description, 
                            Number = 1, 
                            Rate = sumNetIncome, 
                            Amount = sumNetIncome, 
                            Configuration = new WageTypeConfiguration() {
                                type = x.type, 
                                regular = x.regular, 
                                persen = x.persen, 
                                add_type = x.add_type, 
                                wage_group = x.wage_group, 
                                taxable = x.taxable, 
                                ceiling = x.ceiling, 
                                @base = x.@base, 
                                is_pesangon = x.is_pesangon, 
                                pay_period = x.pay_period, 
                                run_period = x.run_period, 
                                month_tax = x.month_tax, 
                                cumulative = x.cumulative, 
                                annualized = x.annualized, 
                                pretax = x.pretax}}).FirstOrDefault();
                wtList.Add(wtNI);
                if (isLog) {
                    string csl = LogFromWageType(wtNI);
                    log.children.Add(CreateLog((csl + " ==> NI = TI - MT"), "icon-report_link"));
                }
                decimal sumTotDeduction = 0;
                // Fixed deductions are the inputWT items of group D with taxable N that are not
                // based on take-home pay, each taken as Number × Rate rounded. foreach over a
                // ParallelQuery runs its body on the consuming thread, so the running total needs
                // no lock. Element order, and with it the log order, is not guaranteed.
                foreach (WageType inputItem in inputWT.AsParallel().Where(x => ((x.Configuration.wage_group == "D") 
                            && ((x.Configuration.taxable == "N") 
                            && (x.Configuration.@base != thpWTCode))))) {
                    WageType deductWT = inputItem;
                    sumTotDeduction = (sumTotDeduction + SolreraRound((deductWT.Number * deductWT.Rate), 0, "D"));
                    if (isLog) {
                        string csl = LogFromWageType(deductWT);
                        log.children.Add(CreateLog((csl + " ==> Deduction Item"), "icon-report_link"));
                    }
                }
                sumTotDeduction = SolreraRound(sumTotDeduction, 0, "D");
                decimal sumDefWTPers = 0;
                // Every inputWT item whose base is thpWTCode gets Rate = NI − fixed deductions and
                // Amount = Number × Rate × persen ÷ 100, rounded. These objects are also in wtList
                // and the caller's inputWT, so both see the new values. Each item uses the same
                // base, not one already reduced by the others. Example: NI 12,000,000, fixed
                // deductions 1,000,000, persen 2 and Number 1 give a Rate of 11,000,000 and an
                // Amount of 220,000.
                foreach (WageType inputItem in inputWT.AsParallel().Where(x => (x.Configuration.@base == thpWTCode))) {
                    WageType deductWT = inputItem;
                    deductWT.Rate = (sumNetIncome - sumTotDeduction);
                    deductWT.Amount = (((deductWT.Number * deductWT.Rate) 
                                * deductWT.Configuration.persen) 
                                / 100);
                    deductWT.Amount = SolreraRound(deductWT.Amount, 0, "D");
                    sumDefWTPers += deductWT.Amount;
                    if (isLog) {
                        string csl = LogFromWageType(deductWT);
                        log.children.Add(CreateLog((csl + " ==> Deduction Item"), "icon-report_link"));
                    }
                }
                // TD adds the percentage deductions, rounded as a group, to the fixed ones. With
                // the example above it is 1,220,000.
                sumTotDeduction += SolreraRound(sumDefWTPers, 0, "D");
                WageType wtOD = wageTypesConf.AsParallel().Where(x => (x.code == othDeductWTCode)).Select(x => new WageType() {
                            Code = x.code, 
                            Description = x.description, 
                            Number = 1, 
                            Rate = sumTotDeduction, 
                            Amount = sumTotDeduction, 
                            Configuration = new WageTypeConfiguration() {
                                type = x.type, 
                                regular = x.regular, 
                                persen = x.persen, 
                                add_type = x.add_type, 
                                wage_group = x.wage_group, 
                                taxable = x.taxable, 
                                ceiling = x.ceiling, 
                                @base = x.@base, 
                                is_pesangon = x.is_pesangon, 
                                pay_period = x.pay_period, 
                                run_period = x.run_period, 
                                month_tax = x.month_tax, 
                                cumulative = x.cumulative, 
                                annualized = x.annualized, 
                                pretax = x.pretax}}).FirstOrDefault();
                wtList.Add(wtOD);
                if (isLog) {
                    string csl = LogFromWageType(wtOD);
                    log.children.Add(CreateLog((csl + " ==> Total Other Deduction (TD)"), "icon-report_link"));
                }
                // THP = NI − TD. With the example above, 12,000,000 − 1,220,000 = 10,780,000.
                decimal sumTHP = (sumNetIncome - sumTotDeduction);
                WageType wtTHP = wageTypesConf.AsParallel().Where(x => (x.code == thpWTCode)).Select(x => new WageType() {
                            Code = x.code, 
                            Description = x.description, 
                            Number = 1, 
                            Rate = sumTHP, 
                            Amount = sumTHP, 
                            Configuration = new WageTypeConfiguration() {
                                type = x.type, 
                                regular = x.regular, 
                                persen = x.persen, 
                                add_type = x.add_type, 
                                wage_group = x.wage_group, 
                                taxable = x.taxable, 
                                ceiling = x.ceiling, 
                                @base = x.@base, 
                                is_pesangon = x.is_pesangon, 
                                pay_period = x.pay_period, 
                                run_period = x.run_period, 
                                month_tax = x.month_tax, 
                                cumulative = x.cumulative, 
                                annualized = x.annualized, 
                                pretax = x.pretax}}).FirstOrDefault();
                wtList.Add(wtTHP);
                if (isLog) {
                    string csl = LogFromWageType(wtTHP);
                    log.children.Add(CreateLog((csl + " ==> THP = NI - TD"), "icon-report_link"));
                }
            }
            // Elapsed wall-clock seconds since the method began. The same message goes out at
            // debug level, when that level is enabled, and again at info level.
            double tt = DateTime.Now.Subtract(startTime).TotalSeconds;
            if (Log.IsDebugEnabled) Log.Debug(("Time Execution Hitung Pajak EmpID " 
                            + (payUser.EmpID 
                            + (", payperiod: " 
                            + (periodPay + (", runperiod: " 
                            + (periodRun + (", " 
                            + (tt + " sec(s)")))))))));
            Log.InfoFormat(("Time Execution Hitung Pajak EmpID " 
                            + (payUser.EmpID 
                            + (", payperiod: " 
                            + (periodPay + (", runperiod: " 
                            + (periodRun + (", " 
                            + (tt + " sec(s)")))))))), new object[0]);
            // The result holds the input items, with each matched subsidy item moved to the end as
            // its copy, followed by the derived entries in the order they were appended.
            return wtList;
        }
    }
}
