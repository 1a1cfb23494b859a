/*
 * Records a new status and period on a pay group's maintenance row. When the status is "F", it
 * first checks that the previous month's payroll can be closed. The check gathers the group's
 * payroll-eligible employees active on either of two boundary dates, then counts their correction
 * flags and their run results for the previous month. It throws if anything is pending, failed or
 * missing. All reads and writes run inside one read-committed transaction, and an exception rolls
 * it back and is reported through the result argument rather than propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {

        /// <summary>
        /// period is taken as a yyyyMM string, since day numbers are appended to it before parsing.
        /// A failure sets result.success to false with a message; success is otherwise left as the
        /// caller set it.
        /// </summary>
        public void UpdatePayrollControl(string pay_group, string status, string period, ref SolreraResult result)
        {
            DateTime startQuery = DateTime.Now;

            // Previous month as yyyyMM: for period 202403, 20240301 minus one month gives 202402,
            // which selects the run results checked below.
            String periodBeforeStr = Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(period + "01").AddMonths(-1)).Substring(0, 6);

            // Lookback window start: the 21st moved back two months, so period 202403 gives
            // 20240121.
            String periodBeforeDateAwal = Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(period + "21").AddMonths(-2));
            // Lookback window end: the 21st minus two days, so period 202403 gives 20240319.
            String periodBeforeDateAkhir = Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(period + "21").AddDays(-2));

            ZentaRaEntities ent = new ZentaRaEntities();
            // Opened explicitly so the transaction can be started on this connection; the finally
            // block closes it again.
            ent.Connection.Open();
            using (DbTransaction trans = ent.Connection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
            {
                try
                {
                    var pay_group_maint = ent.hr_tr_payroll_group_maintenance
                            .Where(x => x.landscape == this._landscape && x.payroll_group == pay_group).FirstOrDefault();
                    // With no maintenance row for this landscape and group, nothing is changed,
                    // the empty transaction commits and no error is reported.
                    if (pay_group_maint != null)
                    {
                        #region if payroll period is change to 'F' Status which is value means Payroll For Specified Period & Pay Group in Running, then check :
                            // 1. if there is some MD Data employee more than one in specified Payroll Period, then Exception.
                            // 2. if checking employees exist in specified PayrollOokback (i.e: prev Feb 21 HPP to Jan 21 HPP), then check running payroll, weter success or not
                            // if need run payroll again, then through exception.

                            if (status == "F")
                            {
                                // periodBeforeStr is yyyyMM, so the first four characters are the
                                // year and the next two the month, matching the string columns of
                                // the run table.
                                String run_period_year = periodBeforeStr.Substring(0, 4);
                                String run_period_month = periodBeforeStr.Substring(4, 2);


                            #region check some MD Data employee more than one in specified Payroll Period

                                // Correction flags are read for the whole landscape; only those of
                                // this pay group's employees are counted below.
                                var vGetMDBeforeHistory = ent.hr_md_emp_md0015
                                        .Where(x=> x.landscape == this._landscape)
                                        .Select(x => new
                                        {
                                            emp_id = x.emp_id,
                                            correction_status = x.correction_status
                                        }).ToList();

                                // An employee qualifies when their status type is flagged for
                                // payroll and one of their records covers the window start or the
                                // window end. Dates are compared as strings, which orders
                                // correctly only for fixed-width yyyyMMdd values. A record lying
                                // strictly inside the window without touching either end is not
                                // picked up.
                                var vGetEmployeeData = from emp in ent.hr_md_emp_md0002
                                                       from detailEmp in ent.base_cust_ref_emp_status
                                                       where emp.landscape == this._landscape
                                                       && emp.landscape == detailEmp.landscape
                                                       && emp.employee_status == detailEmp.emp_status
                                                       && emp.payroll_group == pay_group
                                                       && detailEmp.payroll == 1
                                                       && (
                                                            (emp.start_date.CompareTo(periodBeforeDateAwal) <= 0
                                                            && emp.end_date.CompareTo(periodBeforeDateAwal) >= 0)
                                                        || (emp.start_date.CompareTo(periodBeforeDateAkhir) <= 0
                                                        && emp.end_date.CompareTo(periodBeforeDateAkhir) >= 0))
                                                       select emp.emp_id;

                                // Distinct removes repeats from employees with several qualifying
                                // records, so the list length is the number of people expected to
                                // have a successful run.
                                List<string> employeeRunningPayroll = vGetEmployeeData.Distinct().ToList();

                                // Counts correction rows flagged "1", not distinct employees; any
                                // nonzero value blocks closing.
                                var countNeedToRunning = vGetMDBeforeHistory.AsParallel()
                                        .Where(x => x.correction_status == "1" && employeeRunningPayroll.Contains(x.emp_id)).Select(x => x.emp_id).Count();

                                // Run results are those of this pay group's employees in the run
                                // period, so runs from other groups do not add to these counts.
                                var vGetPayrollRunTransaction = ent.hr_tr0302
                                        .Where(x => x.landscape == this._landscape && x.run_period_month == run_period_month 
                                            && x.run_period_year == run_period_year && employeeRunningPayroll.Contains(x.employee_id))
                                        .Select(x=> new {
                                            employee_id = x.employee_id,
                                            run_status =x.run_status
                                        }).ToList();

                                // Counts run rows with status "E" for these employees in the
                                // previous month.
                                var countHasRunningFailed = vGetPayrollRunTransaction.AsParallel()
                                        .Where(w => w.run_status == "E").Select(x => x.employee_id).Count();

                                // Counts run rows with status "S". This count must equal the
                                // number of distinct employees exactly, so a missing run or a
                                // second success row for one person both block closing.
                                var countHasRunningSuccess = vGetPayrollRunTransaction.AsParallel()
                                        .Where(w => w.run_status == "S").Select(x => x.employee_id).Count();

                                Log.Info("Count Data Employee Updated, Need Run Payroll : " + countNeedToRunning);
                                Log.Info("Count Employee should run payroll in period specified : " + employeeRunningPayroll.Count);
                                Log.Info("Count Employee Not Running Success : " + countHasRunningFailed);
                                Log.Info("Count Employee Running Success : " + countHasRunningSuccess);

                            // Example: 40 employees, no corrections and no errors, but 39
                            // successes fails, because 39 differs from 40. An empty employee list
                            // with no run rows passes.
                            if (countNeedToRunning != 0 || countHasRunningFailed != 0
                                    || countHasRunningSuccess != employeeRunningPayroll.Count())
                            {
                                String errorCloseMessage =
                                    "You can not close the payroll for period: "
                                    + periodBeforeStr + ", since, 1. There is a correction to one of MD type data of employee in specified Pay Group OR "
                                    + " 2. There is some employee payroll which is not succeeded running / not running. "
                                    + " You should running Payroll again to ensure consistency payroll result based on MD type data OR "
                                    + " Make sure all Employee payroll in specified Payroll Group success in running / being running. ";
                                // Thrown inside the try, so it is caught below, the transaction is
                                // rolled back and this text is returned through result.
                                throw new Exception(errorCloseMessage);
                            }
                            #endregion

                            // add emp_id to checking running in MD Employee History payslip_published_until
                            UpdateEmployeePaymentUpToInClosingPayroll(ent, pay_group, employeeRunningPayroll);
                            }
				        #endregion

                        // Status and period are written whatever the status is, but for "F" only
                        // after the checks above have passed.
                        pay_group_maint.status = status;
                        pay_group_maint.periode = period;
                        String today = Converter.DatetimeToDateStrDB14(DateTime.Now);
                        pay_group_maint.user_change = this._userId;
                        pay_group_maint.last_change = today;

                        // Saves within the open transaction; nothing is durable until the commit
                        // below.
                        ent.SaveChanges();
                    }
                    trans.Commit();
                }
                catch (Exception e)
                {
                    trans.Rollback();
                    result.success = false;
                    result.message.type = "E";
                    // Reports the deepest message up to two levels of InnerException, so a
                    // wrapper's text is replaced by the underlying cause where one exists. The
                    // outer exception still goes to the log.
                    result.message.text = e.InnerException == null ? e.Message : (e.InnerException.InnerException == null
                     ? e.InnerException.Message : e.InnerException.InnerException.Message);
                    Log.Error(e.Message, e);
                }
                finally
                {
                    // Runs on both success and failure, so the connection opened above is not left
                    // open.
                    if (ent.Connection.State == ConnectionState.Open)
                        ent.Connection.Close();
                }
            }

            DateTime stopQuery = DateTime.Now;
            TimeSpan elapsed = stopQuery.Subtract(startQuery);
        }
    }
}
