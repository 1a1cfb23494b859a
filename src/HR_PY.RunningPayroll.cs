/*
 * Calculates one employee's payroll for a run month, including retro recalculation of earlier
 * months. RunningPayroll chooses the earliest pay period to recalculate, loads stored history
 * through GetHistPayrollEmployee, and then calls CalculatePayPeriod once per month up to the run
 * period. CalculatePayPeriod builds each month's wage types in a fixed order: payments, overtime,
 * valuations, cumulation, benefits, currency and tax. Between months, RunningPayroll compares each
 * retro month with its last stored run to collect deltas, and carries year-to-date cumulatives
 * forward in payUser.cumPayroll and a local dictionary. Unless simulating, it then deletes the run
 * period's earlier rows and saves the new ones. Configuration lists such as wageTypesConf are
 * instance state, and InitPayroll loads them when wageTypesConf is empty.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Calculates one employee's payroll for payUser.PeriodRun (yyyyMM): first the retro pay
        /// periods that the payroll status (retro date) or _forceRetro asks for, never before the
        /// pay group's retro limitation, then the run period. payUser.WTData gets the run period's
        /// wage types and payUser.WTDeltaRetro the differences against the results stored before
        /// for the retro pay periods. Unless simulate, the results replace what an earlier run of
        /// the same run period stored, inside the caller's transaction on ent.
        /// </summary>
        private void RunningPayroll(ZentaRaEntities ent, DbTransaction transaction, PayrollDataUser payUser, bool simulate, ref PayrollLog log)
        {
            log.text = payUser.EmpID + " - " + payUser.EmpName;
            log.emp_id = payUser.EmpID;
            log.iconCls = "icon-user";
            // LogStep appends period nodes to log.children, so the list must exist before the loop
            // starts.
            log.children = new List<PayrollLog>();

            string runPeriod = payUser.PeriodRun;
            // An empty or null wageTypesConf triggers InitPayroll before any month is valued, so
            // configuration loads once per instance.
            if (wageTypesConf == null || wageTypesConf.Count == 0) InitPayroll();
            hr_tr_payroll_period runDates = PeriodDates(runPeriod);
            // PeriodDates throws when the run period has no dates. Parameters are set from the run
            // period's dates before any retro month is valued.
            SetParamsValue(runDates.start_date, runDates.end_date);

            string retroPeriod = runPeriod;
            // Dates are yyyyMMdd strings, so ordinal CompareTo works as a date comparison. The
            // first active status row that overlaps the run period is used.
            hr_md_emp_md0015 payStatus = PayrollDataCache.Instance.hr_md_emp_md0015.Where(x => x.pk_status == "Y" && x.start_date.CompareTo(runDates.end_date) <= 0 && x.end_date.CompareTo(runDates.start_date) >= 0).FirstOrDefault();
            // A retro date before the run period's start moves the first period back to that
            // date's month. For example, run 202405 with retro_date 20240215 gives 202402.
            if (payStatus != null && !string.IsNullOrEmpty(payStatus.retro_date) && payStatus.retro_date.CompareTo(runDates.start_date) < 0)
                retroPeriod = payStatus.retro_date.Substring(0, 6);
            // A forced retro can only move the start earlier. Year "2024" plus month "01" gives
            // 202401, which replaces 202402. The month must be two digits for this comparison to
            // hold.
            if (_forceRetro && (_forceRetroYear + _forceRetroMonth).CompareTo(retroPeriod) < 0)
                retroPeriod = _forceRetroYear + _forceRetroMonth;
            string retroLimitation = ent.hr_tr_payroll_group_maintenance.Where(x => x.landscape == _landscape && x.payroll_group == payUser.PayGroup).Select(x => x.retro_limitation).FirstOrDefault();
            // The pay group's limitation caps how far back the run goes. A retroPeriod of 202401
            // with a limitation of 202403 becomes 202403.
            if (!string.IsNullOrEmpty(retroLimitation) && retroPeriod.CompareTo(retroLimitation) < 0)
                retroPeriod = retroLimitation;

            // Fills the stored history read below: monthlyPayroll for the retro comparison and
            // cumPayroll for year to date.
            GetHistPayrollEmployee(payUser, retroPeriod, runPeriod);
            // This run recalculates the cumulatives of the retro pay periods: a stored one would
            // count a recalculated month again as income of the months before it.
            payUser.cumPayroll.RemoveAll(x => x.pay_period.CompareTo(retroPeriod) >= 0);

            // These lists collect rows for every month and are written only after the loop, so an
            // exception in any month leaves the database untouched.
            var headers = new List<hr_tr0300_new>();
            var results = new List<hr_tr0301_new>();
            var cumulatives = new List<hr_tr0301_cum_new>();
            var deltas = new List<WageType>();
            // Running cumulative per wage type code within this run, so a later month builds on
            // the value just computed rather than on a stored one.
            var yearToDate = new Dictionary<string, decimal>();
            // The loop includes the run period. When retroPeriod equals runPeriod, it runs exactly
            // once.
            for (string payPeriod = retroPeriod; payPeriod.CompareTo(runPeriod) <= 0; payPeriod = NextPeriod(payPeriod))
            {
                PayrollLog periodLog = LogStep(log, "Pay Period " + payPeriod + " (Run Period " + runPeriod + ")");
                List<WageType> wtData = CalculatePayPeriod(ent, payUser, payPeriod, runPeriod, periodLog);
                // Null means there is no active assignment, so the month gets no header, no
                // results and no delta.
                if (wtData == null) continue;

                if (payPeriod != runPeriod)
                {
                    var stored = payUser.monthlyPayroll.Where(x => x.pay_period == payPeriod).ToList();
                    // Max over an empty sequence of strings gives null here. A month with no
                    // stored rows therefore leaves stored empty, and every computed amount becomes
                    // a full delta.
                    string lastRun = stored.Select(x => x.run_period).Max();
                    stored = stored.Where(x => x.run_period == lastRun).ToList();
                    // Taking the union of both sides means a wage type that has disappeared still
                    // gets a delta. For example, 500 stored and nothing computed gives -500.
                    foreach (string code in wtData.Select(x => x.Code).Union(stored.Select(x => x.wage_type)).Distinct())
                    {
                        decimal delta = wtData.Where(x => x.Code == code).Sum(x => x.Amount) - stored.Where(x => x.wage_type == code).Sum(x => decimal.Parse(x.amount));
                        if (delta == 0) continue;
                        // Deltas from all retro months merge into one item per code, dated to the
                        // run period. Configuration comes from the computed wage type, or else
                        // from the first configuration row with that code; a missing configuration
                        // makes the description fall back to the code.
                        WageType item = deltas.FirstOrDefault(x => x.Code == code);
                        if (item == null)
                        {
                            hr_cu0300 conf = wtData.Where(x => x.Code == code).Select(x => x.Configuration).FirstOrDefault() ?? wageTypesConf.FirstOrDefault(x => x.code == code);
                            item = new WageType { Code = code, Description = conf == null ? code : conf.description, Number = 1, StartDate = runDates.start_date, EndDate = runDates.end_date, Configuration = conf };
                            deltas.Add(item);
                        }
                        // Number stays 1 and Rate tracks Amount. For example, +100 in February and
                        // -30 in March for the same code give one item of 70.
                        item.Rate += delta;
                        item.Amount += delta;
                    }
                    // The same list object is assigned after each retro month, so at the end it
                    // holds every delta. With no retro months this property is left unchanged.
                    payUser.WTDeltaRetro = deltas;
                }
                else
                {
                    payUser.WTData = wtData;
                }

                // The key is EmpID, then runPeriod, then payPeriod. For example, E1 with run
                // 202405 and pay 202402 gives "E1202405202402". The prefix delete further down
                // relies on this layout.
                string payrollKey = payUser.EmpID + runPeriod + payPeriod;
                headers.Add(new hr_tr0300_new { landscape = _landscape, payroll_key = payrollKey });
                foreach (WageType wt in wtData)
                {
                    results.Add(new hr_tr0301_new { landscape = _landscape, payroll_key = payrollKey, wage_type = wt.Code, employee_id = payUser.EmpID,
                        pay_period = payPeriod, pay_period_year = payPeriod.Substring(0, 4), pay_period_month = payPeriod.Substring(4, 2),
                        run_period = runPeriod, run_period_year = runPeriod.Substring(0, 4), run_period_month = runPeriod.Substring(4, 2),
                        rate = StoreAmount(wt.Rate), amount = StoreAmount(wt.Amount) });
                    // Only wage types flagged cumulative get year-to-date rows. Configuration must
                    // not be null at this point.
                    if (wt.Configuration.cumulative != "Y") continue;

                    // Year to date: the latest earlier cumulative value of this code (computed in
                    // this run, or else stored by an earlier run) plus this amount.
                    decimal earlier;
                    if (!yearToDate.TryGetValue(wt.Code, out earlier))
                    {
                        // Stored rows for this period and later were removed earlier, so this
                        // finds the latest earlier pay period, and within it the latest run. For
                        // example, January stored at 1000 plus February at 200 gives 1200, and
                        // March then adds 300 to 1200 straight from the dictionary.
                        string stored = payUser.cumPayroll.Where(x => x.wage_type == wt.Code && x.pay_period.CompareTo(payPeriod) < 0)
                            .OrderByDescending(x => x.pay_period).ThenByDescending(x => x.run_period).Select(x => x.amount).FirstOrDefault();
                        earlier = string.IsNullOrEmpty(stored) ? 0 : decimal.Parse(stored);
                    }
                    yearToDate[wt.Code] = earlier + wt.Amount;
                    // The in-memory copy keeps plain invariant text. The copy built next for
                    // saving goes through StoreAmount and may be encrypted.
                    var cum = new hr_tr0301_cum_new { landscape = _landscape, payroll_key = payrollKey, wage_type = wt.Code, employee_id = payUser.EmpID,
                        pay_period = payPeriod, pay_period_year = payPeriod.Substring(0, 4), pay_period_month = payPeriod.Substring(4, 2),
                        run_period = runPeriod, run_period_year = runPeriod.Substring(0, 4), run_period_month = runPeriod.Substring(4, 2),
                        rate = (earlier + wt.Amount).ToString(CultureInfo.InvariantCulture), amount = (earlier + wt.Amount).ToString(CultureInfo.InvariantCulture) };
                    // The later pay periods of this run read it as the tax year's cumulative value.
                    payUser.cumPayroll.Add(cum);
                    // A separate object is added to the context, so the row held in cumPayroll is
                    // never tracked or saved.
                    cumulatives.Add(new hr_tr0301_cum_new { landscape = cum.landscape, payroll_key = cum.payroll_key, wage_type = cum.wage_type, employee_id = cum.employee_id,
                        pay_period = cum.pay_period, pay_period_year = cum.pay_period_year, pay_period_month = cum.pay_period_month,
                        run_period = cum.run_period, run_period_year = cum.run_period_year, run_period_month = cum.run_period_month,
                        rate = StoreAmount(earlier + wt.Amount), amount = StoreAmount(earlier + wt.Amount) });
                }
            }
            // Also throws when the run period itself had no active assignment, even if retro
            // months produced results.
            if (payUser.WTData == null || payUser.WTData.Count == 0)
                throw new Exception("No active assignment of employee " + payUser.EmpID + " in run period " + runPeriod);
            // Simulation stops before any delete or insert. payUser still carries WTData and
            // WTDeltaRetro for the caller.
            if (simulate) return;

            object[] keys = { _landscape, payUser.EmpID, runPeriod.Substring(0, 4), runPeriod.Substring(4, 2) };
            foreach (string table in new[] { "hr_tr0301_new", "hr_tr0301_cum_new", "hr_tr0301_retro_new" })
                ent.ExecuteStoreCommand("DELETE FROM " + table + " WHERE landscape = @p0 AND employee_id = @p1 AND run_period_year = @p2 AND run_period_month = @p3", keys);
            // Headers have no run columns, so they are matched by the key prefix EmpID plus
            // runPeriod.
            ent.ExecuteStoreCommand("DELETE FROM hr_tr0300_new WHERE landscape = @p0 AND payroll_key LIKE @p1", _landscape, payUser.EmpID + runPeriod + "%");
            // The deletes above run at once, and these additions are inserted only at SaveChanges,
            // so the new rows are written after the old ones are gone.
            headers.ForEach(x => ent.hr_tr0300_new.AddObject(x));
            results.ForEach(x => ent.hr_tr0301_new.AddObject(x));
            cumulatives.ForEach(x => ent.hr_tr0301_cum_new.AddObject(x));
            // One retro row per code, with the pay period set to the run period.
            foreach (WageType delta in deltas)
                ent.hr_tr0301_retro_new.AddObject(new hr_tr0301_retro_new { landscape = _landscape, employee_id = payUser.EmpID, wage_type = delta.Code,
                    run_period_year = runPeriod.Substring(0, 4), run_period_month = runPeriod.Substring(4, 2),
                    pay_period_year = runPeriod.Substring(0, 4), pay_period_month = runPeriod.Substring(4, 2), amount = StoreAmount(delta.Amount) });
            ent.SaveChanges();
        }

        /// <summary>
        /// The wage types of one pay period up to take-home pay, or null when the employee has no
        /// active assignment in it. Each step logs under its own node of periodLog.
        /// </summary>
        private List<WageType> CalculatePayPeriod(ZentaRaEntities ent, PayrollDataUser payUser, string payPeriod, string runPeriod, PayrollLog periodLog)
        {
            PayrollDataCache cache = PayrollDataCache.Instance;
            // Throws when the pay period has no dates in the period list.
            hr_tr_payroll_period dates = PeriodDates(payPeriod);
            string stDate = dates.start_date, eDate = dates.end_date;

            // Assignments are sorted by start date. Those with the termination status count toward
            // assignments but not active, and without an active one the month yields null.
            List<hr_md_emp_md0002> assignments = cache.hr_md_emp_md0002.Where(x => x.pk_status == "Y" && x.start_date.CompareTo(eDate) <= 0 && x.end_date.CompareTo(stDate) >= 0).OrderBy(x => x.start_date).ToList();
            List<hr_md_emp_md0002> active = assignments.Where(x => x.employee_status != employee_status_code_termination).ToList();
            if (active.Count == 0) return null;
            List<hr_md_emp_md0003> payBasic = cache.hr_md_emp_md0003.Where(x => x.start_date.CompareTo(eDate) <= 0 && x.end_date.CompareTo(stDate) >= 0).OrderBy(x => x.start_date).ToList();
            if (payBasic.Count == 0) throw new Exception("No basic pay of employee " + payUser.EmpID + " in pay period " + payPeriod);
            // The tax status comes from the latest-starting basic pay record in the period and is
            // kept in an instance field for the later steps.
            employee_tax_status = payBasic.Last().tax_status;

            // Hiring: an assignment that starts inside the period with a hiring movement;
            // termination: an assignment with the terminated status.
            bool thereHiring = assignments.Any(a => a.start_date.CompareTo(stDate) > 0 && movementReason.Any(m => m.mov_reason == a.start_mov_reason && m.mov_type == move_type_code_hiring));
            bool thereTermination = assignments.Count != active.Count;
            // The active span is clipped to the period. For example, active from 20240110 to
            // 99991231 in January 2024 becomes 20240110 to 20240131.
            string startActive = active.Min(x => x.start_date);
            string endActive = active.Max(x => x.end_date);
            if (startActive.CompareTo(stDate) < 0) startActive = stDate;
            if (endActive.CompareTo(eDate) > 0) endActive = eDate;

            List<PersonalWorkShedule> schedule = GetPersonalWorkShedule(stDate, eDate);
            // A second schedule covers the pay period's whole calendar year, from January 1 to
            // December 31.
            List<PersonalWorkShedule> scheduleYear = GetPersonalWorkShedule(payPeriod.Substring(0, 4) + "0101", payPeriod.Substring(0, 4) + "1231");

            PayrollLog step = LogStep(periodLog, "Recurring and Additional Payments");
            List<WageType> wtData = GetRegularPayMD(payUser.EmpID, _landscape, stDate, eDate, payUser.PeriodType);
            foreach (hr_md_emp_md0005 payment in cache.hr_md_emp_md0005)
            {
                decimal number = 0;
                hr_cu0300 conf = wageTypesConf.FirstOrDefault(x => x.code == payment.wage_type && x.start_date.CompareTo(eDate) <= 0 && x.end_date.CompareTo(stDate) >= 0);
                // A payment is skipped when its wage type has no configuration valid in the period
                // or when it falls on no date in the period. Otherwise number holds the count of
                // occurrences.
                if (conf == null || GetNextDateInPeriod(stDate, eDate, payment.start_date, payment.unit, payment.duration, payment.repeatable == "Y", ref number) == "") continue;
                decimal rate = decimal.Parse(isEncrypted == "1" ? SQLUtil.SDE(payment.amount, "<payroll-encryption-key>") : payment.amount);
                // For example, number 2 and rate 150000 give an amount of 300000, rounded to zero
                // decimals in mode "D".
                wtData.Add(new WageType(conf) { StartDate = stDate, EndDate = eDate, Number = number, Rate = rate, Amount = SolreraRound(number * rate, 0, "D") });
            }
            wtData.ForEach(x => step.children.Add(CreateLog(LogFromWageType(x), "icon-report_link")));
            BindWTToLogTree(ref step, wtData.ToList());

            // Overtime hours by bracket, valued below with the other wage types.
            step = LogStep(periodLog, "Overtime");
            // Overtime entries that start inside the period are matched to that day's schedule
            // type and day type, which stay null when the day has no schedule entry.
            List<PersonalOvertime> overtime = cache.hr_md_emp_md0016.Where(x => x.start_date.CompareTo(stDate) >= 0 && x.start_date.CompareTo(eDate) <= 0).Select(x =>
            {
                PersonalWorkShedule day = schedule.FirstOrDefault(s => s.DateSpecified == x.start_date);
                return new PersonalOvertime { wstype = day == null ? null : day.WorkSheduleType, daytype = day == null || day.DayType == null ? null : day.DayType.day_type, overtime_data = x };
            }).ToList();
            // A parameter value of "Y" for OVERTIMEBRACKETCOMBINE turns the combine flag on.
            List<WageType> overtimeWT = GetOvertimeDataWT(stDate, eDate, overtimeBracketConf, wageTypesConf, overtime, GetPayrollParam(stDate, eDate, "OVERTIMEBRACKETCOMBINE") == "Y").ToList();
            overtimeWT.ForEach(x => step.children.Add(CreateLog(LogFromWageType(x), "icon-report_link")));
            BindWTToLogTree(ref step, overtimeWT);
            // The overtime wage types are appended before valuation so that the steps below see
            // them.
            wtData.AddRange(overtimeWT);

            step = LogStep(periodLog, "Valuation of Payroll Constants (I1)");
            // The order matters: I1, then I2 with the basic pay, then cumulation, then I3 on the
            // cumulated wage types. Each step works on whatever wage types exist at that point.
            BacaTarifWageTypeI1(stDate, eDate, ref wtData, ref step);
            step = LogStep(periodLog, "Valuation of Pay Scale (I2)");
            BacaTarifWageTypeI2(stDate, eDate, payBasic, ref wtData, ref step);

            step = LogStep(periodLog, "Cumulation");
            List<WageType> cumulation = GetCumulationWT(wtData, stDate, eDate);
            cumulation.ForEach(x => step.children.Add(CreateLog(LogFromWageType(x), "icon-report_link")));
            BindWTToLogTree(ref step, cumulation);
            wtData.AddRange(cumulation);
            step = LogStep(periodLog, "Valuation on Cumulation (I3)");
            BacaTarifWageTypeI3(cumulation, ref wtData, ref step);

            step = LogStep(periodLog, "Dynamic Number");
            BindWTToLogTree(ref step, GenerateNumberDynamic(ref wtData, ref step, eDate, payUser.EmpID));

            step = LogStep(periodLog, "Benefits");
            var benefits = new List<WageType>();
            foreach (hr_cu0310 rule in cache.hr_cu0310.Where(x => x.start_date.CompareTo(eDate) <= 0 && x.end_date.CompareTo(stDate) >= 0))
            {
                // A rule applies only when its base wage type is present. For example, a base of
                // 5000000 at 4 percent gives 200000 before proration.
                List<WageType> baseWT = wtData.Where(x => x.Code == rule.base_wage_type).ToList();
                if (baseWT.Count == 0) continue;
                // Null limits become empty strings in the dictionary passed to GetProrateBenefit.
                var dataBenefit = new Dictionary<string, object> { { "min_type", rule.min_type ?? "" }, { "min_value", rule.min_value ?? "" }, { "max_type", rule.max_type ?? "" }, { "max_value", rule.max_value ?? "" } };
                benefits.Add(GetProrateBenefit(thereHiring, thereTermination, stDate, eDate, startActive, endActive, rule.wage_type, rule.percentage,
                    baseWT.Sum(x => x.Amount) * rule.percentage / 100, dataBenefit, assignments, schedule, schedule, scheduleYear, scheduleYear, scheduleYear));
            }
            benefits.ForEach(x => step.children.Add(CreateLog(LogFromWageType(x), "icon-report_link")));
            BindWTToLogTree(ref step, benefits);
            wtData.AddRange(benefits);

            GenerateForeignWT(ref wtData, true, convTypeCurrHRPayroll, eDate, defaultCurrPayroll, defaultCurrPayroll);

            step = LogStep(periodLog, "Tax and Take Home Pay");
            // The tax subsidy wage types are picked out before the tax step, and the list
            // HitungPajak returns becomes the month's result.
            List<WageType> taxSubsidyWT = wtData.Where(x => x.Code == taxAllowanceIrregularForce || x.Code == taxAllowancePesangonWTCode).ToList();
            wtData = HitungPajak(ent, payUser, payPeriod, runPeriod, false, assignments, payBasic, wtData, taxSubsidyWT, ref step, true);
            BindWTToLogTree(ref step, wtData);
            return wtData;
        }

        /// <summary>
        /// One entry a day from startDate to endDate: the employee's work schedule (md0017), the
        /// day type of its calendar, or of the public holiday on that day, and that day type's flag
        /// as Event.
        /// </summary>
        private List<PersonalWorkShedule> GetPersonalWorkShedule(string startDate, string endDate)
        {
            var result = new List<PersonalWorkShedule>();
            // Both ends are included, so January gives 31 entries.
            for (DateTime day = Converter.DateStrDB8ToDatetime(startDate); day <= Converter.DateStrDB8ToDatetime(endDate); day = day.AddDays(1))
            {
                string date = Converter.DatetimeToDateStrDB8(day);
                // The first schedule record covering the day is used, and it stays null when none
                // does.
                string workSchedule = PayrollDataCache.Instance.hr_md_emp_md0017.Where(x => x.start_date.CompareTo(date) <= 0 && x.end_date.CompareTo(date) >= 0).Select(x => x.work_schedule).FirstOrDefault();
                hr_tm_public_holiday holiday = pubHolidayConf.FirstOrDefault(x => x.date == date);
                // A public holiday's day type takes precedence over the work schedule calendar.
                string dayTypeCode = holiday != null ? holiday.day_type : wsCalConf.Where(x => x.work_schedule == workSchedule && x.date == date).Select(x => x.day_type).FirstOrDefault();
                hr_tm_day_type dayType = dayTypeConf.FirstOrDefault(x => x.day_type == dayTypeCode);
                result.Add(new PersonalWorkShedule { WorkSheduleType = workSchedule, DateSpecified = date, DayType = dayType, PublicHoliday = holiday, Day = day, Event = dayType == null ? null : dayType.flag });
            }
            return result;
        }

        /// <summary>
        /// Looks up a yyyyMM period in _payroll_date_list. A missing period throws, which stops the
        /// whole employee's run.
        /// </summary>
        private hr_tr_payroll_period PeriodDates(string period)
        {
            hr_tr_payroll_period dates = _payroll_date_list.FirstOrDefault(x => x.run_period_year + x.run_period_month == period);
            if (dates == null) throw new Exception("Payroll Period Date of " + period + " not found.");
            return dates;
        }

        /// <summary>
        /// For example, "202412" becomes 20241201, then plus one month gives 20250101, so the
        /// result is "202501"; year rollover comes from DateTime.
        /// </summary>
        private static string NextPeriod(string period)
        {
            return Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(period + "01").AddMonths(1)).Substring(0, 6);
        }

        /// <summary>
        /// Creates a folder node that is not a leaf and appends it to parent, whose children list
        /// must exist. The node is returned so each step can add its own children.
        /// </summary>
        private PayrollLog LogStep(PayrollLog parent, string text)
        {
            PayrollLog step = CreateLog(text, "icon-folder");
            step.leaf = false;
            parent.children.Add(step);
            return step;
        }

        /// <summary>
        /// An amount as stored in the result tables: invariant text, encrypted with the payroll key
        /// when ENCRYPTPAYROLL is "1".
        /// </summary>
        private static string StoreAmount(decimal amount)
        {
            // Invariant culture always writes "." as the decimal separator, so 1234.5 becomes
            // "1234.5" whatever the thread culture.
            string text = amount.ToString(CultureInfo.InvariantCulture);
            return isEncrypted == "1" ? SQLUtil.SEN(text, "<payroll-encryption-key>") : text;
        }

        /// <summary>
        /// From hr_tr_payroll_period of landscape (this instance's when empty): startDate becomes the
        /// start of the period year of period_type, the start date of that year's first period
        /// ("01"), and endDate the end date of the period for year and month. Each is left as it is
        /// when its period has no row.
        /// </summary>
        public void getpayrolldate(string period_type, string year, string month, string landscape, ref string startDate, ref string endDate)
        {
            // Opens its own context rather than using the caller's.
            if (string.IsNullOrEmpty(landscape)) landscape = _landscape;
            using (ZentaRaEntities ent = new ZentaRaEntities())
            {
                // Fetches only the requested month and month "01". For year 2024 and month "05",
                // startDate comes from the 01 row and endDate from the 05 row; with month "01",
                // both come from the same row.
                var periods = ent.hr_tr_payroll_period.Where(x => x.landscape == landscape && x.payroll_period == period_type && x.run_period_year == year
                    && (x.run_period_month == month || x.run_period_month == "01")).ToList();
                var first = periods.FirstOrDefault(x => x.run_period_month == "01");
                var period = periods.FirstOrDefault(x => x.run_period_month == month);
                if (first != null) startDate = first.start_date;
                if (period != null) endDate = period.end_date;
            }
        }
    }
}
