/*
 * Builds and adjusts the payroll wage-type lists of HR_PY. Cumulation totals are summed from
 * source wage types into configured cumulation codes. Foreign-currency copies are made with
 * exchange rates looked up in PayrollDataCache. Numbers come from a dynamic-parameter service, and
 * rates are rounded before amounts are recomputed. The helpers also read ordered custom-logic rows
 * from the database, measure overtime brackets, and step recurring dates through a pay period. The
 * instance methods share the class fields wageTypesConf, defaultCurrPayroll and _landscape, and
 * every list is changed in place on the WageType objects it holds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using log4net;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent.Implementation;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent.ServiceContract;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Sums amounts into cumulation wage types. A source code listed under several cumulation
        /// codes adds to each of them. Cumulation codes with no wageTypesConf entry are dropped.
        /// Each result has Number 1, and both Rate and Amount are set to the summed total.
        /// </summary>
        public static List<WageType> GetCumulationWT_Ext(string landscape, List<hr_cu0300> wageTypesConf, List<hr_cu0305> cumulationConf, List<WageType> wtList)
        {
            var jlist = from x in cumulationConf
                        from y in wtList
                        where x.wage_type == y.Code
                        select new // x and y
                        {
                            x,
                            y
                        };

            var jlist2 = jlist.Select(a => new { wage_type = a.x.wage_type, wage_type_cum = a.x.wage_type_cum, Amount = a.y.Amount });

            // Example: source A=100 and B=50, both mapped to cumulation C, give one group C with
            // amount 150.
            var jlist3 = from xx in jlist2
                         group xx by xx.wage_type_cum into g
                         select new // g
                                    {
                                        wage_type_cum = g.Key,
                                        amount = g.Sum(xx => xx.Amount)
                                    };

            var w_types = from x in wageTypesConf
                          from y in jlist3
                          where x.code == y.wage_type_cum
                          select new // x and y
                          {
                              x,
                              y
                          };
            var w_types2 = w_types.Select(a => new WageType { Code = a.x.code, Description = a.x.description, Number = 1, Rate = a.y.amount, Amount = a.y.amount, Flag = "", Configuration = a.x });
            return w_types2.ToList();
        }

        /// <summary>
        /// Steps from date by duration units while still before akhirPeriod, with only one step
        /// when not repeatable. Dates are compared as strings, so the format must sort
        /// chronologically. number gets the count of steps that land inside [awalPeriod,
        /// akhirPeriod]. The return value is the last step inside the period, or "" when none. An
        /// unknown unit returns "" without touching number.
        /// </summary>
        private string GetNextDateInPeriod(string awalPeriod, string akhirPeriod, string date, string unit, int duration, bool repeatable, ref decimal number)
        {
            DateTime startDate = Converter.DateStrDB8ToDatetime(date);
            string retDate = date;
            int start_number = 0; //jumlah tanggal yang dikurangkan
            int end_number = 0; //jumlah tanggal yang ditambahkan

            // Example: monthly steps starting one month before the period, with a three-month
            // period, land in the 1st, 2nd and 3rd months (end_number 3, start_number 0). The
            // fourth step passes akhirPeriod and ends the loop, so number is 3 and retDate is the
            // third date.
            while (date.CompareTo(akhirPeriod) < 0)
            {
                switch (unit)
                {
                    case "D":
                        startDate = startDate.AddDays(duration);
                        break;
                    case "W":
                        startDate = startDate.AddDays(duration * 7d);
                        break;
                    case "M":
                        startDate = startDate.AddMonths(duration);
                        break;
                    case "Y":
                        startDate = startDate.AddYears(duration);
                        break;
                    default:
                        return "";
                }
                date = Converter.DatetimeToDateStrDB8(startDate);
                // Steps landing before the period are counted here and subtracted below, so only
                // steps inside the period remain in number.
                if (date.CompareTo(awalPeriod) < 0)
                {
                    start_number++;
                }
                if (date.CompareTo(akhirPeriod) <= 0)
                {
                    end_number++;
                    retDate = date;
                }
                if (!repeatable) break;
            }

            number = end_number - start_number; //jumlah tanggal karena repeatable
            if (awalPeriod.CompareTo(retDate) <= 0 && retDate.CompareTo(akhirPeriod) <= 0 && number > 0)
            {
                return retDate;
            }
            return "";
        }

        /// <summary>
        /// Rate is amount2/amount1 from the cached rows with this type and currency pair dated on
        /// or before date_rate. An exact-date row is preferred, then the latest earlier row. A
        /// result of zero, including when no row matches, falls back to 1.
        /// </summary>
        private decimal GetCurrRate(string convRateType, string currFrom, string currTo, string date_rate)
        {
            decimal ret = decimal.Parse("1.0000000");
            var cust_ref_currency_rate = PayrollDataCache.Instance.base_cust_ref_currency_rate.AsParallel().Where(x => x.conv_rate_type == convRateType && x.curr_from == currFrom && x.curr_to == currTo && x.date_rate.CompareTo(date_rate) <= 0);

            decimal currRate = cust_ref_currency_rate.AsParallel()
                .Where(x => x.date_rate.CompareTo(date_rate) == 0)
                .Select(x => x.amount2.Value / x.amount1.Value).FirstOrDefault();
            if (currRate > 0 || currRate < 0) ret = currRate;
            else
            {
                currRate = cust_ref_currency_rate.AsParallel()
                .OrderByDescending(x => x.date_rate)
                .Select(x => x.amount2.Value / x.amount1.Value)
                .FirstOrDefault();
                if (currRate > 0 || currRate < 0) ret = currRate;
                else ret = decimal.Parse("1.0000000");
            }
            return ret;
        }

        /// <summary>
        /// With copySourceToDestAndConvertInSource, each foreign-currency wage type is copied to
        /// its wt_foreign code in its own currency. The source is then converted into defCurr and
        /// relabelled defaultCurrPayroll. Without it, copies are converted from defCurr into
        /// destCurr, unless a source entry already carries destCurr. Only wage types whose
        /// wt_foreign code exists in wageTypesConf are handled.
        /// </summary>
        public void GenerateForeignWT(ref List<WageType> sourceWT, bool copySourceToDestAndConvertInSource, string defConvType, string dateRate, string defCurr, string destCurr)
        {
            string convType = defConvType;
            decimal currRate = GetCurrRate(convType, defCurr, destCurr, dateRate);
            decimal copiedCurrRate = currRate;
            List<WageType> copiedWT = new List<WageType>();
            foreach (var wt in sourceWT)
            {
                var res = wageTypesConf.AsParallel().Where(x => x.code == wt.Configuration.wt_foreign).FirstOrDefault();
                if (res != null)
                {
                    if (copySourceToDestAndConvertInSource)
                    {
                        if (!string.IsNullOrWhiteSpace(wt.Curr) && wt.Curr.CompareTo(defCurr) != 0)
                        {
                            var foreignWT = Utilities.CreateDuplication(wt);
                            foreignWT.Code = wt.Configuration.wt_foreign;
                            foreignWT.Configuration = res;
                            foreignWT.Description = res.description;
                            foreignWT.Curr = wt.Curr;
                            copiedWT.Add(foreignWT);

                            // The foreign wage type's own conversion type overrides the default
                            // when set.
                            convType = !string.IsNullOrEmpty(res.wt_foreign_conv_type) ? res.wt_foreign_conv_type : defConvType;
                            copiedCurrRate = GetCurrRate(convType, foreignWT.Curr, defCurr, dateRate);
                            wt.Rate = wt.Rate * copiedCurrRate;
                            wt.Amount = wt.Amount * copiedCurrRate;
                            wt.Curr = defaultCurrPayroll;
                        }
                    }
                    else
                    {
                        // The destCurr check sees only the original list, because copies are
                        // appended after the loop.
                        if (!string.IsNullOrEmpty(destCurr) && destCurr.CompareTo(defCurr) != 0 && sourceWT.AsParallel().Where(x => x.Curr == destCurr).Count() == 0)
                        {
                            var foreignWT = Utilities.CreateDuplication(wt);
                            foreignWT.Code = wt.Configuration.wt_foreign;
                            foreignWT.Configuration = res;
                            foreignWT.Description = res.description;
                            convType = !string.IsNullOrEmpty(res.wt_foreign_conv_type) ? res.wt_foreign_conv_type : defConvType;
                            copiedCurrRate = GetCurrRate(convType, defCurr, destCurr, dateRate);
                            foreignWT.Rate = foreignWT.Rate * copiedCurrRate;
                            foreignWT.Amount = foreignWT.Amount * copiedCurrRate;
                            foreignWT.Curr = destCurr;
                            copiedWT.Add(foreignWT);
                        }
                    }
                }
            }
            // Copies are collected separately because adding to sourceWT inside its foreach would
            // throw.
            if (copiedWT.Count != 0)
            {
                sourceWT.AddRange(copiedWT);
            }
        }

        /// <summary>
        /// For each wage type with a non-blank number_query_param in the first matching hr_cu0312
        /// row, Number is fetched per employee and key date. Amount is recomputed as Number × Rate
        /// and rounded. The same objects that are changed in wtSource are returned, and each one
        /// gets a leaf node in logList.
        /// </summary>
        public List<WageType> GenerateNumberDynamic(ref List<WageType> wtSource, ref PayrollLog logList, string keydate, string emp_id)
        {
            List<WageType> ret = new List<WageType>();
            IUserControl svc = new UserControlImplementation();
            foreach (var wt in wtSource)
            {
                hr_cu0312 cu312 = PayrollDataCache.Instance.hr_cu0312.AsParallel().Where(x => x.wage_type == wt.Code).FirstOrDefault();
                if (cu312 != null && !String.IsNullOrWhiteSpace(cu312.number_query_param))
                {
                    decimal dynamicNo = svc.GetDynamicParameter<decimal>(_landscape,
                        cu312.number_query_param,
                        keydate,
                        "emp_id:" + emp_id
                        );
                    wt.Number = dynamicNo;
                    wt.Amount = wt.Number * wt.Rate;
                    wt.Amount = SolreraRound(wt.Amount, 0, "D");
                    ret.Add(wt);
                    var log = LogFromWageType(wt);
                    var logItem = CreateLog(log, "icon-report_link");
                    logItem.leaf = true;
                    logList.children.Add(logItem);
                }
            }
            return ret;
        }

        /// <summary>
        /// Rate is rounded first so that Amount is built from the rounded rate. Amount itself is
        /// not rounded again.
        /// </summary>
        public static void VerifyAndRoundingWT(ref List<WageType> wt)
        {
            foreach (var item in wt)
            {
                item.Rate = SolreraRound(item.Rate, 0, "D");
                item.Amount = item.Number * item.Rate;
            }
        }

        /// <summary>
        /// Returns the custom-logic rows of one group in seq order, each as a column-name-to-value
        /// dictionary. SQL NULLs appear as DBNull.Value. No rows gives an empty list. The landscape
        /// parameter is fixed at "100".
        /// </summary>
        public static List<Dictionary<string, object>> GetCustomLogic(string logic_group)
        {
            List<Dictionary<string, object>> ret = new List<Dictionary<string, object>>();
            const string queryStatement = @"SELECT  * FROM hr_cust_py_custom_logic_running WHERE landscape=@landscape AND logic_group=@logic_group ORDER BY seq ";
            using var conn = new SqlConnection(Config.applicationSt);
            using var cmd = new SqlCommand(queryStatement, conn);
            cmd.CommandType = CommandType.Text;
            if (queryStatement.Contains(@"@landscape"))
            {
                cmd.Parameters.Add(new SqlParameter("@landscape", "100"));
            }
            if (queryStatement.Contains(@"@logic_group"))
            {
                cmd.Parameters.Add(new SqlParameter("@logic_group", logic_group));
            }
            using var da = new SqlDataAdapter(cmd);
            var dataSet = new DataTable("hr_cust_py_custom_logic_running");

            // Fill opens and closes the connection itself.
            da.Fill(dataSet);

            DataColumn[] dt = dataSet.Columns.Cast<DataColumn>().ToArray();
            ret = dataSet.Rows.Cast<DataRow>().Select(t => dt.ToDictionary(c => c.ColumnName, c => t[c])).ToList();

            return ret;
        }

        /// <summary>
        /// Times are four-character strings, with hours in the first two digits and minutes in the
        /// last two. Type A moves the start up to intervallow when intervallow is later. Type B
        /// moves the end down to intervalhigh when intervalhigh is earlier. A bound not four
        /// characters long is only logged and then ignored.
        /// </summary>
        private decimal GetTotalJam(string ws_type, string day_type, string wage_type, string overtime_type, string day_before_flag, string intervallow, string intervalhigh, string time_start, string time_end)
        {
            decimal ret = 0;
            if (overtime_type == "A")
            {
                if (!string.IsNullOrWhiteSpace(intervallow))
                {
                    if (intervallow.Length != 4)
                        Log.Info(string.Format("bracket overtime : {0} - {1} - {2}, parameter intervallow:{3}, not in correct format time (4 digits)", ws_type, day_type, wage_type, intervallow));
                    else if (intervallow.CompareTo(time_start) > 0) time_start = intervallow;
                }
            }
            if (overtime_type == "B")
            {
                if (!string.IsNullOrWhiteSpace(intervalhigh))
                {
                    if (intervalhigh.Length != 4)
                        Log.Info(string.Format("bracket overtime : {0} - {1} - {2}, parameter intervalhigh:{3}, not in correct format time (4 digits)", ws_type, day_type, wage_type, intervalhigh));
                    else if (intervalhigh.CompareTo(time_end) < 0) time_end = intervalhigh;
                }
            }

            int iTimeEndHour = Int32.Parse(time_end.Substring(0, 2));
            int iTimeStartHour = Int32.Parse(time_start.Substring(0, 2));
            // A day_before_flag of "1" means the end falls on the next day. Example: 2200 to 0600
            // gives 6 + 24 − 22 = 8 hours.
            if (day_before_flag == "1") iTimeEndHour += 24;
            int totalHour = Int32.Parse((iTimeEndHour - iTimeStartHour).ToString());

            int iTimeEndMin = Int32.Parse(time_end.Substring(2, 2));
            int iTimeStartMin = Int32.Parse(time_start.Substring(2, 2));
            int totalMin = Int32.Parse((iTimeEndMin - iTimeStartMin).ToString());

            // Result is hours × 100. Example: 0830 to 1715 gives 9 hours and −15 minutes, so 900 +
            // (−1500/60) = 875, meaning 8.75 hours.
            ret = totalHour * 100 + (decimal)(totalMin * 100 / 60d);
            return ret;
        }
    }
}
