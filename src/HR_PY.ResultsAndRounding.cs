namespace SoldeVex.ZentaRa.Product.HR.PY
{
    using SoldeVex.Core.DataAccess;
    using SoldeVex.ZentaRa.Product.Core.DataComponent;
    using SoldeVex.ZentaRa.Product.Core.DataContract;
    using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
    using SoldeVex.ZentaRa.Product.HR.SysData;
    using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
    using Microsoft.Data.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.Entity.Core.Objects;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Linq;
    using System.Web;

    public partial class HR_PY
    {
        /// <summary>
        /// Returns a MessageResult that stays type "S" unless a newly entered grade or amount
        /// departs sharply from the employee's record in force at the new start date. A warning
        /// carries action "1" and a confirmation question, so the caller decides whether to save.
        /// Only Create and Modify modes are checked.
        /// </summary>
        public static MessageResult CheckWarning_0003_0004_0005(SystUtility.InfotypeMode infoTypeMode, string md_type, Dictionary<string, object> keys, Dictionary<string, object> data)
        {
            using ZentaRaEntities entities = new ZentaRaEntities();
            MessageResult result = new MessageResult();
            result.type = "S";
            // In Create mode the passed-in keys are replaced by keys taken from the new data, so
            // landscape, emp_id, dates and wage_type come from the record being created.
            if (infoTypeMode == SystUtility.InfotypeMode.Create)
            {
                keys = SystUtility.ExtractKeyFromDataMType(md_type, data);
            }
            string landscape = (keys["landscape"] == null) ? "" : keys["landscape"].ToString();
            string employee_id = (keys["emp_id"] == null) ? "" : keys["emp_id"].ToString();
            string start_date = (keys["start_date"] == null) ? "" : keys["start_date"].ToString();
            string end_date = (keys["end_date"] == null) ? "" : keys["end_date"].ToString();
            // The "ENCRYPTPAYROLL" parameter for the landscape and period decides below whether
            // stored amounts go through SQLUtil.SDE before they are parsed.
            string stat = GetPayrollParamStat(landscape, start_date, end_date, "ENCRYPTPAYROLL");

            if (infoTypeMode == SystUtility.InfotypeMode.Create || infoTypeMode == SystUtility.InfotypeMode.Modify)
            {
                if (md_type == "empmd0003")
                {

                        // Rows are sorted newest start_date first, so FirstOrDefault on the
                        // filtered query gives the latest record starting on or before the new
                        // start date. The dates are compared as strings. The filter includes an
                        // equal start date, so in Modify mode the stored version of the edited row
                        // can be the one compared against.
                        var q = entities.hr_md_emp_md0003.Where(x => x.landscape == landscape && x.emp_id == employee_id ).OrderByDescending(x => x.start_date);
                        // pay_grade must hold an integer string here and in the stored row, or
                        // Int32.Parse throws.
                        int current_level = Int32.Parse(data["pay_grade"].ToString());
                        hr_md_emp_md0003 last_level = q.Where(x => x.start_date.CompareTo(start_date) <= 0).FirstOrDefault();
                        if (last_level != null)
                        {
                            int period_level = Int32.Parse(last_level.pay_grade);
                            // Warns when the grade drops, e.g. previous 5 and new 4.
                            if (period_level > current_level) { result.type = "W"; result.action = "1"; result.text = "The Grade specified in the specified Time Period is less than The Grade Period Before.\nAre you sure to save changes to the Server?"; return result; }
                            // Warns when the grade rises by more than one step: previous 5 and new
                            // 7 warns, while new 6 passes. Each grade warning returns at once.
                            if ((current_level - period_level) > 1) { result.type = "W"; result.action = "1"; result.text = "The Grade specified in the specified Time Period is raised up more than 1 level from The Grade Period Before.\nAre you sure to save changes to the Server?"; return result; };
                        }

                }
                else if (md_type == "empmd0004")
                {

                        var q = entities.hr_md_emp_md0004.Where(x => x.landscape == landscape && x.emp_id == employee_id).OrderByDescending(x => x.start_date);

                        string wage_type = (keys["wage_type"] == null) ? "" : keys["wage_type"].ToString();
                        // A null amount counts as zero, which never triggers the amount warning.
                        decimal amount = (data["amount"] == null) ? decimal.Parse("0.00") : decimal.Parse(data["amount"].ToString());
                        // The previous row must also match the wage type, so each wage type is
                        // compared only with its own history.
                        hr_md_emp_md0004 last_level = q.Where(x => x.start_date.CompareTo(start_date) <= 0 && x.wage_type == wage_type).FirstOrDefault();
                        
                        if (last_level != null)
                        {
                            // When the flag is "1" the stored amount is passed through SQLUtil.SDE
                            // first; otherwise it is parsed as stored.
                            decimal last_amount = (stat == "1") ? decimal.Parse(SQLUtil.SDE(last_level.amount, "<payroll-encryption-key>")) : decimal.Parse(last_level.amount);
                            // Warns when the new amount is at least double the previous one:
                            // previous 1000 and new 2000 warns, while 1999 passes. A previous
                            // amount of zero makes any positive new amount warn.
                            if ((2 * last_amount <= amount) && amount != 0) { result.type = "W"; result.action = "1"; result.text = "The Amount specified in the specified Time Period is greater than 2x amount Period Before.\nAre you sure to save changes to the Server?"; };
                        }

                }
                else if (md_type == "empmd0005")
                {

                        // Same check as for empmd0004, run against the hr_md_emp_md0005 history.
                        var q = entities.hr_md_emp_md0005.Where(x => x.landscape == landscape && x.emp_id == employee_id).OrderByDescending(x => x.start_date);
                            string wage_type = (keys["wage_type"] == null) ? "" : keys["wage_type"].ToString();
                        decimal amount = (data["amount"] == null) ? decimal.Parse("0.00") : decimal.Parse(data["amount"].ToString());
                        hr_md_emp_md0005 last_level = q.Where(x => x.start_date.CompareTo(start_date) <= 0 && x.wage_type == wage_type).FirstOrDefault();
                        if (last_level != null)
                        {
                            decimal last_amount = (stat == "1") ? decimal.Parse(SQLUtil.SDE(last_level.amount, "<payroll-encryption-key>")) : decimal.Parse(last_level.amount);
                            if ((2 * last_amount <= amount) && amount != 0) { result.type = "W"; result.action = "1"; result.text = "The Amount specified in the specified Time Period is greater than 2x amount Period Before.\nAre you sure to save changes to the Server?"; };
                        }

                }
            }

            // Other md_type values fall through with type "S".
            return result;
        }

        /// <summary>
        /// Removes one employee's payroll result for the given pay and run periods through the
        /// ClearPayrollResultSpecific stored procedure, scoped to the instance's _landscape. It
        /// reports the outcome through the ref result instead of throwing.
        /// </summary>
        public void DelPYResultPersonal(string emp_id, string runmonth, string runyear, string paymonth, string payyear, ref SolreraResult result)
        {
            MessageResult msgResult = new MessageResult();
            using (ZentaRaEntities entities = new ZentaRaEntities())
            {
                try
                {
                    SqlParameter param = new SqlParameter("@landscape", _landscape);
                    SqlParameter param1 = new SqlParameter("@emp_id", emp_id);
                    SqlParameter param2 = new SqlParameter("@pay_period_month", paymonth);
                    SqlParameter param3 = new SqlParameter("@pay_period_year", payyear);
                    SqlParameter param4 = new SqlParameter("@run_period_month", runmonth);
                    SqlParameter param5 = new SqlParameter("@run_period_year", runyear);
                    SqlParameter[] parameters = { param, param1, param2, param3, param4, param5 };
                    DbCommand delPYResultPersonal = entities.CreateStoreCommand("ClearPayrollResultSpecific", CommandType.StoredProcedure, parameters);
                    // The connection scope keeps the store connection open only for the procedure
                    // call.
                    using (delPYResultPersonal.Connection.CreateConnectionScope())
                    {
                        delPYResultPersonal.ExecuteNonQuery();
                    }
                    msgResult.type = "S";
                    msgResult.text = "You have successfully delete payroll result";
                    result.success = true;
                    result.message = msgResult;
                }

                catch (Exception e)
                {
                    msgResult.type = "E";
                    // Reports the message of the deepest exception found at most two
                    // InnerException levels down.
                    msgResult.text = (e.InnerException) == null ? e.Message : (e.InnerException.InnerException == null ? e.InnerException.Message : e.InnerException.InnerException.Message);
                    result.message = msgResult;
                    result.success = false;
                }                
            }
        }

        public string GetRunPeriodMonthMAX(string emp_id)
        {
            MessageResult msgResult = new MessageResult();

            using (ZentaRaEntities entities = new ZentaRaEntities())
            {
                // The month of the latest run, so together with the year maximum it describes a
                // single run; "" when the employee has no results.
                var q = entities.hr_tr0301_new.Where(x => x.landscape == _landscape && x.employee_id == emp_id).OrderByDescending(x => x.run_period_year).ThenByDescending(x => x.run_period_month).Select(x => x.run_period_month).FirstOrDefault();
                string run_period_month = q ?? "";
                return run_period_month;
            }
        }

        public string GetRunPeriodYearMAX(string emp_id)
        {
            using (ZentaRaEntities entities = new ZentaRaEntities())
            {
                // Max over string values picks the highest in string order. With no rows it yields
                // null, which becomes "".
                var q = entities.hr_tr0301_new.Where(x => x.landscape == _landscape && x.employee_id == emp_id).Select(x => x.run_period_year).Max();
                string run_period_year = q ?? "";
                return run_period_year;
            }
        }

        /// <summary>
        /// Rounds Amount to a multiple of 10^RoundingDecimal. "U" rounds up, "N" rounds to nearest
        /// with exact halves going down, and any other direction rounds down towards negative
        /// infinity.
        /// </summary>
        public static decimal SolreraRound(decimal Amount, int RoundingDecimal, string RoundingDirection)
        {
            decimal result = new decimal(0);
            // RoundingDecimal 2 gives a step of 100; -2 gives a step of 0.01, which rounds to
            // cents.
            decimal tempPower = Convert.ToDecimal(Math.Pow(10, Convert.ToDouble(RoundingDecimal)));
            decimal halfPower = tempPower / 2;

            // Upper-casing lets "u" and "n" work too. A null direction throws here.
            RoundingDirection = RoundingDirection.ToString().ToUpper();

            // Uses floor, not truncation: 1234 with step 100 gives 1200, while -1234 gives -1300.
            result = Math.Floor(Amount / tempPower) * tempPower;

            // An amount already on a multiple of the step is returned unchanged whatever the
            // direction.
            if(result != Amount)
            {
                // With step 100, 1234 gives 1300 under "U" and 1200 under "N", because 34 is not
                // over 50. Under "N", 1250 also gives 1200, while 1251 gives 1300.
                if (RoundingDirection == "U" ||
                    (RoundingDirection == "N" && Amount - result > halfPower))
                {
                    result = result + tempPower;
                }
            }

            return result;
        }
    }
}
