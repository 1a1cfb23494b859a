/*
 * Looks up payroll parameters and builds wage-type lists for payroll calculation. Parameter
 * lookups read table hr_cu0307, either straight from the database or through the shared
 * PayrollParamConf list, which is refilled whenever it holds no rows of the requested landscape.
 * GetRegularPayMD makes sure PayrollDataCache holds the employee's data, joins that employee's
 * wage-type rows with the hr_cu0300 configuration and turns the stored amounts into decimal rates
 * and amounts. GetCumulationWT takes such a list and derives cumulated wage types from percentages
 * of the latest amount of each code.
 */
using System;
using System.Collections.Generic;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Linq;
using System.Globalization;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Reads the first hr_cu0307 row with this pay_param, ignoring landscape and validity dates
        /// and bypassing the shared list; returns "" when no row exists.
        /// </summary>
        public string GetPayrollParamDirect(string payParam)
        {
            string ret = "";
            using (ZentaRaEntities context = new ZentaRaEntities())
            {
                hr_cu0307 param = context.hr_cu0307.Where(x => x.pay_param == payParam).FirstOrDefault();
                if (param != null)
                {
                    ret = param.value;
                }
            }
            return ret;
        }

        /// <summary>
        /// Uses today's date as both period bounds, so only a row whose validity covers today can
        /// match.
        /// </summary>
        public string GetPayrollParam(string payParam)
        {
            string now = Converter.DatetimeToDateStrDB8(DateTime.Now);
            return GetPayrollParam(now, now, payParam);
        }

        public static string GetPayrollParamStat(string landscape, string payParam)
        {
            string now = Converter.DatetimeToDateStrDB8(DateTime.Now);
            return GetPayrollParamStat(landscape, now, now, payParam);
        }

        /// <summary>
        /// Returns the value of the row for payParam whose validity covers the whole span from
        /// sPeriod to ePeriod, or "" if none does or its value is empty.
        /// </summary>
        public string GetPayrollParam(string sPeriod, string ePeriod, string payParam)
        {
            string ret;
            using (ZentaRaEntities context = new ZentaRaEntities())
            {
                // The parameter list is loaded from the database for this instance's landscape
                // and reused while it holds rows of that landscape. The list read is the one
                // checked here, even if another request replaces the shared one meanwhile.
                List<hr_cu0307> conf = PayrollParamConf;
                if (conf == null || !conf.Any(x => x.landscape == this._landscape))
                {
                    PayrollParamConf = conf = context.hr_cu0307.Where(x => x.landscape == this._landscape).ToList();
                }
                // Dates are compared as strings, which orders equal-length digit dates correctly.
                // If rows run 20230101–20231231 and 20230101–20251231 and both periods are
                // 20240315, only the second covers the span. Among several covering rows, the
                // latest end date wins, then the latest start date.
                var temp = from x in conf.AsParallel()
                           where x.landscape == this._landscape &&
                           x.pay_param == payParam &&
                           x.start_date.CompareTo(sPeriod) <= 0 && x.end_date.CompareTo(ePeriod) >= 0
                           orderby x.end_date descending, x.start_date descending
                           select x.value;
                string result = temp.FirstOrDefault();
                if (string.IsNullOrEmpty(result))
                {
                    ret = "";
                }
                else
                {
                    ret = result;
                }
            }
            return ret;
        }

        public static string GetPayrollParamStat(string landscape, string sPeriod, string ePeriod, string payParam)
        {
            string ret;
            using (ZentaRaEntities context = new ZentaRaEntities())
            {
                // Shares PayrollParamConf with the instance overload; a call for another landscape
                // replaces the whole shared list, so alternating landscapes cause a reload each
                // time.
                List<hr_cu0307> conf = PayrollParamConf;
                if (conf == null || !conf.Any(x => x.landscape == landscape))
                {
                    PayrollParamConf = conf = context.hr_cu0307.Where(x => x.landscape == landscape).ToList();
                }
                var temp = from x in conf.AsParallel()
                           where x.landscape == landscape &&
                           x.pay_param == payParam &&
                           x.start_date.CompareTo(sPeriod) <= 0 && x.end_date.CompareTo(ePeriod) >= 0
                           orderby x.end_date descending, x.start_date descending
                           select x.value;
                string result = temp.FirstOrDefault();
                if (string.IsNullOrEmpty(result))
                {
                    ret = "";
                }
                else
                {
                    ret = result;
                }
            }
            return ret;
        }

        /// <summary>
        /// startPeriod must have at least six characters, because its first four and first six
        /// characters are cut out below.
        /// </summary>
        public static List<WageType> GetRegularPayMD(string emp_id, string landscape, string startPeriod, string endPeriod, string period_type)
        {
            List<WageType> wtList = new List<WageType>();
            // Reload the shared cache when it has never been filled, when the landscape or the
            // period year (first four characters of startPeriod) differs from the cached ones, or
            // when it holds no master data of this employee. Only this employee's master data is
            // requested on reload.
            if ((string.IsNullOrEmpty(PayrollDataCache.Instance.Landscape) && string.IsNullOrEmpty(PayrollDataCache.Instance.PeriodYear)) || (landscape.CompareTo(PayrollDataCache.Instance.Landscape) != 0 || startPeriod.Substring(0, 4).CompareTo(PayrollDataCache.Instance.PeriodYear) != 0)
                || PayrollDataCache.Instance.hr_md_emp_md0001 == null || !PayrollDataCache.Instance.hr_md_emp_md0001.Any(x => x.emp_id == emp_id))
            {
                List<string> emp_id_list = new List<string>();
                emp_id_list.Add(emp_id);
                PayrollDataCache.Instance.GetDataCacheFromDB(landscape, startPeriod.Substring(0, 6), emp_id_list, period_type);
                PayrollDataCache.Instance.GetPersonalDataCacheFromDB(landscape, startPeriod.Substring(0, 6), emp_id, period_type);
            }

            // Keeps only this employee's wage-type rows whose validity covers the whole requested
            // period, ordered by start and end date.
            var temp =
               (from x in PayrollDataCache.Instance.hr_md_emp_md0004.AsParallel()
                where
                x.emp_id == emp_id &&
                x.start_date.CompareTo(startPeriod) <= 0 &&
                x.end_date.CompareTo(endPeriod) >= 0
                orderby x.start_date, x.end_date
                select new WageTypeDecrypt
                {
                    Code = x.wage_type,
                    StartDate = x.start_date,
                    EndDate = x.end_date,
                    Description = "",
                    Number = x.number,
                    Amount = x.amount,
                    Curr = x.currency,
                    Flag = "",
                    Configuration = new hr_cu0300()
                }).ToList();

            // Pairs each row with every hr_cu0300 entry of the same code whose validity covers the
            // row's dates. A row with a null Amount is dropped, and a row matching two
            // configuration entries appears twice. Flag takes the first character of the entry's
            // valuation, so valuation must not be empty.
            var wtListDecrypt =
                (from x in temp.AsParallel().SelectMany(x => PayrollDataCache.Instance.hr_cu0300.AsParallel(), (x, y) => new { x, y })
                 where
                 x.y.start_date.CompareTo(x.x.StartDate) <= 0 &&
                 x.y.end_date.CompareTo(x.x.EndDate) >= 0 &&
                 x.y.code == x.x.Code &&
                 x.x.Amount != null
                 orderby x.x.StartDate, x.x.EndDate
                 select new WageTypeDecrypt
                 {
                     Code = x.x.Code,
                     StartDate = x.x.StartDate,
                     EndDate = x.x.EndDate,
                     Description = x.y.description,
                     Number = x.x.Number,
                     Amount = x.x.Amount,
                     Curr = x.x.Curr,
                     Flag = x.y.valuation.Substring(0, 1),
                     Configuration = x.y
                 }).ToList();

            CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            NumberFormatInfo info = culture.NumberFormat;

            foreach (WageTypeDecrypt wagetype in wtListDecrypt)
            {
                WageType wt = new WageType();
                wt.Code = wagetype.Code;
                wt.StartDate = wagetype.StartDate;
                wt.EndDate = wagetype.EndDate;
                wt.Description = wagetype.Description;
                wt.Number = wagetype.Number;
                // When isEncrypted is "1", the stored amount is passed through SQLUtil.SDE before
                // parsing; either way it is parsed with the current culture's number format, so
                // the stored text must use that culture's decimal separator.
                wt.Rate = isEncrypted == "1" ?  Decimal.Parse(SQLUtil.SDE(wagetype.Amount, "<payroll-encryption-key>"),info) : Decimal.Parse(wagetype.Amount, info);
                // Amount is Number times the parsed rate before SolreraRound is applied, e.g.
                // Number 2 and rate 150000 give 300000.
                wt.Amount = isEncrypted == "1" ? SolreraRound(wagetype.Number * Decimal.Parse(SQLUtil.SDE(wagetype.Amount, "<payroll-encryption-key>"),info),0,"D") : SolreraRound(wagetype.Number * Decimal.Parse(wagetype.Amount, info), 0, "D");
                wt.Curr = wagetype.Curr;
                wt.Flag = wagetype.Flag;
                wt.Configuration = wagetype.Configuration;
                wtList.Add(wt);
            }

            temp = null;
            wtListDecrypt = null;
            
            return wtList;
        }

        public List<WageType> GetCumulationWT(List<WageType> wtList, string startPeriod, string endPeriod)
        {
            // Narrows the shared wageTypesConf field in place, so later calls only see entries
            // valid for this period as well.
            wageTypesConf = wageTypesConf.AsParallel().Where(
                x => x.start_date.CompareTo(startPeriod) <= 0 &&
                x.end_date.CompareTo(endPeriod) >= 0
                ).ToList();

            // Keeps one entry per code, the one with the latest EndDate, so an older row of the
            // same code adds nothing to the base.
            List<WageType> wtListCum = wtList.OrderByDescending(a => a.EndDate).GroupBy(x => x.Code)
                                   .Select(g => g.FirstOrDefault()).ToList();

            // Joins each cumulationConf entry with the entry of the matching code; codes with no
            // cumulation entry are left out.
            var cumulationBase = cumulationConf.SelectMany(x => wtListCum, (x, y) => new { x, y }).Where(
                kk => kk.x.wage_type == kk.y.Code).Select(a => new
                {
                    wage_type = a.x.wage_type,
                    wage_type_cum = a.x.wage_type_cum,
                    percentage = a.x.percentage,
                    Amount = a.y.Amount
                });

            // Sums percentage shares per target code: A at 1000 with 50 and B at 2000 with 25 both
            // feeding C give a base of 1000 for C.
            var cumulationBaseAmount = cumulationBase.GroupBy(x => x.wage_type_cum).Select(g =>
                new
                {
                    wage_type_cum = g.Key,
                    amount = g.Sum(xx => (xx.Amount * xx.percentage.Value / 100))
                }
                );

            // Each target found in wageTypesConf gets the base times its persen over 100, passed
            // through SolreraRound, as both rate and amount with Number 1; a base of 1000 with
            // persen 10 gives 100 before rounding.
            var wtListCumulation = wageTypesConf.AsParallel().SelectMany(x => cumulationBaseAmount.AsParallel(), (x, y) => new { x, y })
                .Where(
                    k => k.x.code == k.y.wage_type_cum).Select(
                    a => new WageType
                {
                    Code = a.x.code,
                    Description = a.x.description,
                    Number = 1,
                    Rate = SolreraRound(a.y.amount * a.x.persen / 100, 0, "D"),
                    Amount = SolreraRound(a.y.amount * a.x.persen / 100, 0, "D"),
                    Flag = "",
                    Configuration = a.x
                }).ToList();
               

            return wtListCumulation;
        }

    }
}
