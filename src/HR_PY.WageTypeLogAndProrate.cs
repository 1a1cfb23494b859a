/*
 * Builds display rows for an employee's calculated wage types and retro deltas, keeps per-step
 * wage type lists in an XML-file cache, and computes the day counts used as proration bases.
 * GetWageType and GetLogList read one employee's payroll records from GetPayrollDataUser.
 * BindWTToLogTree stores a step's wage types in the shared in-memory WTCacheList under a fresh id.
 * SaveWageTypeCacheToFile writes that list to Payroll_Data_wt.xml and sets it to null, and
 * GetWageTypeSpecific reloads one entry by id through GetWageTypeCache. The prorate and
 * working-day methods either count calendar days ("CD") or schedule entries whose Event is "WORK"
 * ("WD"), or read a fixed count from a payroll parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection.Emit;
using System.Xml.Xsl;
using System.Xml.Serialization;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.Core.DataAccess;
using log4net;
using SoldeVex.ZentaRa.Product.HR.WebComponent.WebState;
using System.Web;
using System.IO;
using System.Data.Common;
using System.Data.Entity;
using System.Collections;
using System.ComponentModel;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Copies the LogList of the employee's matching payroll record into result.data. When
        /// there is no payroll data or no matching record, result.data is left as the caller passed
        /// it rather than emptied.
        /// </summary>
        public void GetLogList(string emp_id, ref SolreraResult result)
        {
            var PayrollData = GetPayrollDataUser(emp_id);
            ArrayList ar = new ArrayList();
            if (PayrollData == null) return;
            var logs = PayrollData.AsParallel().Where(x => x.EmpID == emp_id).FirstOrDefault();
            if (logs != null)
            {
                ar.AddRange(logs.LogList);
                result.data = ar;
            }
        }

        /// <summary>
        /// Re-initialises payroll and sets both parameter dates to today in Converter's DB8 string
        /// form. It then lists each nonzero wage type of the employee, followed by the retro deltas
        /// whose codes are not among the regular wage types.
        /// </summary>
        public void GetWageType(string emp_id, ref SolreraResult result)
        {
            InitPayroll();
            var cd = Converter.DatetimeToDateStrDB8(DateTime.Today);
            SetParamsValue(cd, cd);
            var data = GetPayrollDataUser(emp_id);
            ArrayList ar = new ArrayList();
            if (data == null) return;
            var pyData = data.AsParallel().Where(x => x.EmpID == emp_id).FirstOrDefault();
            if (pyData != null)
            {
                // codes collects every wage type code, including zero-amount ones. A retro delta
                // is therefore left out whenever the regular list has the same code, even if that
                // regular row is not shown because its amount is zero.
                var codes = new List<string>();
                foreach (var item in pyData.WTData)
                {
                    codes.Add(item.Code);
                    if (item.Amount != 0)
                    {
                        // A currency name found for item.Curr becomes a prefix, so a currency
                        // named X gives "X; " followed by calculation_description. No match or a
                        // blank name gives no prefix.
                        string otv = currency.Where(x => x.currency_id == item.Curr).Select(x => x.currency_name).FirstOrDefault();
                        otv = string.IsNullOrWhiteSpace(otv) ? "" : otv + "; ";
                        string wg = otv + item.Configuration.calculation_description;
                        // Groups "I" and "D" replace the text entirely, so the currency prefix and
                        // calculation_description survive only for "S" and any other group value.
                        // For example, type "N", regular "Y" and taxable "Y" give "Regular Net
                        // Income; Taxable Income;", while taxable "N" gives "Regular Net
                        // Income;NonTaxable Income;".
                        if (item.Configuration.wage_group != "S")
                        {
                            if (item.Configuration.wage_group == "I")
                            {
                                wg = item.Configuration.type == "N" ? "Net Income;" : "Gross Income;";
                                wg = (item.Configuration.regular == "Y" ? "Regular " : "Irregular ") + wg;
                                wg += item.Configuration.taxable == "Y" ? " Taxable Income;" : "NonTaxable Income;";
                            }
                            else if (item.Configuration.wage_group == "D")
                            {
                                wg = item.Configuration.pretax == "Y" ? "PreTax Deduction;" : "AfterTax Deduction;";
                            }
                        }
                        // Valuation "D" blanks Number and Tarif. Number uses four decimals, so 1.5
                        // becomes "1.5000". Tarif and Value are grouped with no decimals, so
                        // 1234567.6 becomes "1,234,568" under a culture that groups with commas.
                        var wStruct = new
                        {
                            ID = item.Code,
                            Deskripsi = item.Description,
                            Number = item.Configuration.valuation == "D" ? "" : item.Number.ToString("##0.0000"),
                            Tarif = item.Configuration.valuation == "D" ? "" : item.Rate.ToString("###,##0"),
                            Value = item.Amount.ToString("###,##0"),
                            Keterangan = wg
                        };
                        ar.Add(wStruct);
                    }
                }

                // Retro rows use the same layout, and they always come after all regular rows in
                // ar.
                var retroWT = pyData.WTDeltaRetro.Where(x => codes.IndexOf(x.Code) < 0).ToList();
                foreach (var retroItem in retroWT)
                {
                    // Skips retro entries whose amount, formatted with two decimals, reads "0.00",
                    // such as 0.004. Such an amount would otherwise show as a row with Value "0".
                    if (retroItem.Amount.ToString("###,##0.00") == "0.00") continue;
                    string otv = currency.Where(x => x.currency_id == retroItem.Curr).Select(x => x.currency_name).FirstOrDefault();
                    otv = string.IsNullOrWhiteSpace(otv) ? "" : otv + "; ";
                    string wg = otv + retroItem.Configuration.calculation_description;
                    if (retroItem.Configuration.wage_group != "S")
                    {
                        if (retroItem.Configuration.wage_group == "I")
                        {
                            wg = retroItem.Configuration.type == "N" ? "Net Income;" : "Gross Income;";
                            wg = (retroItem.Configuration.regular == "Y" ? "Regular " : "Irregular ") + wg;
                            wg += retroItem.Configuration.taxable == "Y" ? " Taxable Income;" : "NonTaxable Income;";
                            // Only groups "I" and "D" get the " (Retro)" marker in Keterangan.
                            // Other groups keep the currency prefix and calculation description
                            // unmarked.
                            wg += " (Retro)";
                        }
                        else if (retroItem.Configuration.wage_group == "D")
                        {
                            wg = retroItem.Configuration.pretax == "Y" ? "PreTax Deduction;" : "AfterTax Deduction;";
                            wg += " (Retro)";
                        }
                    }
                    var desc = retroItem.Description;
                    // The case-insensitive check avoids doubling the marker: "Retro Bonus" stays
                    // as it is, while "Bonus" becomes "Bonus (Retro)".
                    if(!desc.ToLower().Contains("retro")) desc += " (Retro)";
                    var wStruct = new
                    {
                        ID = retroItem.Code,
                        Deskripsi = desc,
                        Number = retroItem.Configuration.valuation == "D" ? "" : retroItem.Number.ToString("##0.0000"),
                        Tarif = retroItem.Configuration.valuation == "D" ? "" : retroItem.Rate.ToString("###,##0"),
                        Value = retroItem.Amount.ToString("###,##0"),
                        Keterangan = wg
                    };
                    ar.Add(wStruct);
                }
            }
            // Reached with an empty list when the employee has no matching record. A null from
            // GetPayrollDataUser returns earlier and leaves result.data unchanged.
            result.data = ar;
        }

        /// <summary>
        /// Loads the whole cache file into WTCacheList, replacing the in-memory list, and returns
        /// the wtList of the entry whose wt_id matches, or an empty list when there is none. Any
        /// exception is logged and yields an empty list. In that case WTCacheList keeps its earlier
        /// value if the load itself failed. The elapsed seconds are logged in every case.
        /// </summary>
        public List<WageType> GetWageTypeCache(string wt_id)
        {
            List<WageType> WTList = new List<WageType>();
            DateTime tsStart = DateTime.Now;
            try
            {
                // The path is resolved through HttpContext.Current, so this needs a current HTTP
                // request. Without one, the resulting exception is caught and an empty list is
                // returned.
                string cacheDir = HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");
                string fnWT = Path.Combine(cacheDir, "Payroll_Data_wt.xml");
                // One XmlSerializer per type is kept in the shared
                // ReflectionUtil.CacheXmlSerializer dictionary and reused by the later loads and
                // saves.
                if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(List<WTCache>)))
                {
                    ReflectionUtil.CacheXmlSerializer[typeof(List<WTCache>)] = new XmlSerializer(typeof(List<WTCache>));
                }
                WTCacheList = ReflectionUtil.Instance.GetObjectListFromXMLFile<List<WTCache>>(ReflectionUtil.CacheXmlSerializer[typeof(List<WTCache>)], fnWT);
                if (WTCacheList != null && WTCacheList.Count > 0)
                {
                    WTCache Cache = WTCacheList.AsParallel().Where(x=>x.wt_id==wt_id).FirstOrDefault();
                    // A matching entry whose wtList is null returns null, which
                    // GetWageTypeSpecific checks for.
                    WTList = Cache != null ? Cache.wtList : WTList;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                WTList = new List<WageType>();
            }
            double tsProcTime = DateTime.Now.Subtract(tsStart).TotalSeconds;
            Log.InfoFormat("Get Cache Wage Type result: {0}", tsProcTime);
            return WTList;
        }

        /// <summary>
        /// Inserts or replaces the entry for wt_id only in memory, so a duplicate id overwrites the
        /// earlier list. Nothing reaches disk until SaveWageTypeCacheToFile. WTCacheList must be
        /// non-null here, because it is queried and added to directly.
        /// </summary>
        public void SaveWageTypeCache(List<WageType> wtList, string wt_id)
        {
            var wt = WTCacheList.AsParallel().Where(x => x.wt_id == wt_id).FirstOrDefault();
            if (wt != null) wt.wtList = wtList;
            else
            {
                wt = new WTCache();
                wt.wt_id = wt_id;
                wt.wtList = wtList;
                WTCacheList.Add(wt);
            }
        }

        /// <summary>
        /// Writes the whole WTCacheList to the cache file, then drops the list and forces a
        /// generation-0 collection to release it. After a successful save, WTCacheList is null
        /// until GetWageTypeCache reloads it, so SaveWageTypeCache cannot be called in between. If
        /// the save throws, the clearing lines are skipped and the list stays in memory.
        /// </summary>
        public void SaveWageTypeCacheToFile()
        {
            DateTime tsStart = DateTime.Now;
            try
            {
                string cacheDir = HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");
                string fnWT = Path.Combine(cacheDir, "Payroll_Data_wt.xml");
                if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(List<WTCache>)))
                {
                    ReflectionUtil.CacheXmlSerializer[typeof(List<WTCache>)] = new XmlSerializer(typeof(List<WTCache>));
                }
                ReflectionUtil.Instance.SaveObjectListToXMLFile<List<WTCache>>(ReflectionUtil.CacheXmlSerializer[typeof(List<WTCache>)], WTCacheList, fnWT);
                WTCacheList = null;
                GC.Collect(0, GCCollectionMode.Forced);
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            DateTime tsEnd = DateTime.Now;
            TimeSpan ts = tsEnd - tsStart;
            Log.InfoFormat("Cache payroll wage type : {0}", ts.TotalSeconds);
        }

        /// <summary>
        /// Presets result.data to an empty List&lt;WageType&gt;, so a missing cache entry still
        /// returns an empty result. Otherwise the step's wage types are sorted by Configuration.seq
        /// and rendered like GetWageType's regular rows: nonzero amounts only and no retro
        /// handling.
        /// </summary>
        public void GetWageTypeSpecific(string wt_id, ref SolreraResult result)
        {
            InitPayroll();
            var data = GetWageTypeCache(wt_id);
            ArrayList ar = new ArrayList();
            result.data = new List<WageType>();
            if (data == null) return;
            data = data.OrderBy(x => x.Configuration.seq).ToList();
            foreach (var item in data)
            {
                if (item.Amount != 0)
                {
                    string otv = currency.Where(x => x.currency_id == item.Curr).Select(x => x.currency_name).FirstOrDefault();
                    otv = string.IsNullOrWhiteSpace(otv) ? "" : otv + "; ";
                    string wg = otv + item.Configuration.calculation_description;
                    if (item.Configuration.wage_group != "S")
                    {
                        if (item.Configuration.wage_group == "I")
                        {
                            wg = item.Configuration.type == "N" ? "Net Income;" : "Gross Income;";
                            wg = (item.Configuration.regular == "Y" ? "Regular " : "Irregular ") + wg;
                            wg += item.Configuration.taxable == "Y" ? " Taxable Income;" : "NonTaxable Income;";
                        }
                        else if (item.Configuration.wage_group == "D")
                        {
                            wg = item.Configuration.pretax == "Y" ? "PreTax Deduction;" : "AfterTax Deduction;";
                        }
                    }
                    var wStruct = new
                    {
                        ID = item.Code,
                        Deskripsi = item.Description,
                        Number = item.Configuration.valuation == "D" ? "" : item.Number.ToString("##0.0000"),
                        Tarif = item.Configuration.valuation == "D" ? "" : item.Rate.ToString("###,##0"),
                        Value = item.Amount.ToString("###,##0"),
                        Keterangan = wg
                    };
                    ar.Add(wStruct);
                }
            }
            result.data = ar;
        }

        /// <summary>
        /// An empty list leaves log.wt_id unchanged, so such a node has no cache entry. The "N"
        /// format gives 32 hex digits without hyphens, which keeps ids from colliding in
        /// WTCacheList.
        /// </summary>
        private void BindWTToLogTree(ref PayrollLog log, List<WageType> wt)
        {
            if (wt.Count == 0) return;
            // The step's wage types go to the wage type cache under the id the log node carries;
            // GetWageTypeSpecific reads them back by that id.
            log.wt_id = Guid.NewGuid().ToString("N");
            SaveWageTypeCache(wt, log.wt_id);
        }

        /// <summary>
        /// Builds a node marked as a leaf that still has an empty children list, so callers can add
        /// to children without a null check.
        /// </summary>
        public PayrollLog CreateLog(string text, string iconCls)
        {
            return new PayrollLog { text = text, iconCls = iconCls, children = new List<PayrollLog>(), leaf = true };
        }

        /// <summary>
        /// Formats one log line with the code and description, Number with four decimals, Rate and
        /// Amount grouped with two decimals, the currency name in parentheses, and the start and
        /// end dates as stored. An unknown currency shows as "()".
        /// </summary>
        private string LogFromWageType(WageType wt)
        {
            string str = "WT:";
            if (str != null)
            {
                string otv = currency.Where(x => x.currency_id == wt.Curr).Select(x => x.currency_name).FirstOrDefault();
                otv = string.IsNullOrWhiteSpace(otv) ? "" : otv;
                str = string.Format("WT: {0} - {1} - {2} - {3} - {4} - ({5}) - {6} - {7}", wt.Code, wt.Description, wt.Number.ToString("###,##0.0000"),
                    wt.Rate.ToString("###,##0.00"), wt.Amount.ToString("###,##0.00"), otv, wt.StartDate, wt.EndDate);
            }
            return str;
        }

        /// <summary>
        /// Returns the base day count for method "CD" or "WD" and base "C" (fixed) or "A" (actual).
        /// Any other method or base combination returns 1.
        /// </summary>
        public int GetBaseProrate(List<PersonalWorkShedule> persWS, string method, string @base, string stDate, string eDate)
        {
            int res = 1;
            DateTime start = Converter.DateStrDB8ToDatetime(stDate);
            DateTime end = Converter.DateStrDB8ToDatetime(eDate);
            if (method == "CD")
            {
                if (@base == "C")
                {
                    // The fixed value is looked up for the given period. A missing or non-integer
                    // parameter falls back to 30 for calendar days and 22 for working days.
                    string str = GetPayrollParam(stDate, eDate, "BASEPRORATEFIXCD");
                    if (!int.TryParse(str, out int val)) val = 30;
                    res = val;
                }
                if (@base == "A")
                {
                    // The count is inclusive of both ends, so a start and end 30 days apart give
                    // 31, and equal dates give 1.
                    res = end.Subtract(start).Days + 1;
                }
            }
            if (method == "WD")
            {
                if (@base == "C")
                {
                    string str = GetPayrollParam(stDate, eDate, "BASEPRORATEFIXWD");
                    if (!int.TryParse(str, out int val)) val = 22;
                    res = val;
                }
                if (@base == "A")
                {
                    // Counts schedule entries, not distinct days, that fall within start..end with
                    // Event "WORK". An empty schedule gives 0.
                    res = persWS.AsParallel().Where(x => x.Day >= start && x.Day <= end && x.Event == "WORK").Count();
                }
            }
            return res;
        }

        /// <summary>
        /// Same rules as GetBaseProrate, except that the actual working-day base counts WS instead
        /// of persWS.
        /// </summary>
        public int GetBaseProrateResign(List<PersonalWorkShedule> persWS, List<PersonalWorkShedule> WS, string method, string @base, string stDate, string eDate)
        {
            int res = 1;
            DateTime start = Converter.DateStrDB8ToDatetime(stDate);
            DateTime end = Converter.DateStrDB8ToDatetime(eDate);
            if (method == "CD")
            {
                if (@base == "C")
                {
                    string str = GetPayrollParam(stDate, eDate, "BASEPRORATEFIXCD");
                    if (!int.TryParse(str, out int val)) val = 30;
                    res = val;
                }
                if (@base == "A")
                {
                    res = end.Subtract(start).Days + 1;
                }
            }
            if (method == "WD")
            {
                if (@base == "C")
                {
                    string str = GetPayrollParam(stDate, eDate, "BASEPRORATEFIXWD");
                    if (!int.TryParse(str, out int val)) val = 22;
                    res = val;
                }
                if (@base == "A")
                {
                    res = WS.AsParallel().Where(x => x.Day >= start && x.Day <= end && x.Event == "WORK").Count();
                }
            }
            return res;
        }

        /// <summary>
        /// Same rules as GetBaseProrate, except that the actual working-day base counts basepro.
        /// </summary>
        public int GetBaseProrateHiring(List<PersonalWorkShedule> persWS, List<PersonalWorkShedule> WS, List<PersonalWorkShedule> basepro, string method, string @base, string stDate, string eDate)
        {
            int res = 1;
            DateTime start = Converter.DateStrDB8ToDatetime(stDate);
            DateTime end = Converter.DateStrDB8ToDatetime(eDate);
            if (method == "CD")
            {
                if (@base == "C")
                {
                    string str = GetPayrollParam(stDate, eDate, "BASEPRORATEFIXCD");
                    if (!int.TryParse(str, out int val)) val = 30;
                    res = val;
                }
                if (@base == "A")
                {
                    res = end.Subtract(start).Days + 1;
                }
            }
            if (method == "WD")
            {
                if (@base == "C")
                {
                    string str = GetPayrollParam(stDate, eDate, "BASEPRORATEFIXWD");
                    if (!int.TryParse(str, out int val)) val = 22;
                    res = val;
                }
                if (@base == "A")
                {
                    res = basepro.AsParallel().Where(x => x.Day >= start && x.Day <= end && x.Event == "WORK").Count();
                }
            }
            return res;
        }

        /// <summary>
        /// Counts "CD" as inclusive calendar days and "WD" as "WORK" entries of persWS in range. It
        /// reads no payroll parameter, and any other method returns 1.
        /// </summary>
        public int GetWorkingDay(List<PersonalWorkShedule> persWS, string stDate, string eDate, string method)
        {
            int res = 1;
            DateTime start = Converter.DateStrDB8ToDatetime(stDate);
            DateTime end = Converter.DateStrDB8ToDatetime(eDate);
            if (method == "CD")
            {
                res = end.Subtract(start).Days + 1;
            }
            if (method == "WD")
            {
                res = persWS.AsParallel().Where(x => x.Day >= start && x.Day <= end && x.Event == "WORK").Count();
            }

            return res;
        }



        /// <summary>
        /// Same as GetWorkingDay, except that "WD" counts the entries of WS.
        /// </summary>
        public int GetWorkingDayHiring(List<PersonalWorkShedule> persWS, List<PersonalWorkShedule> WS, string stDate, string eDate, string method)
        {
            int res = 1;
            DateTime start = Converter.DateStrDB8ToDatetime(stDate);
            DateTime end = Converter.DateStrDB8ToDatetime(eDate);
            if (method == "CD")
            {
                res = end.Subtract(start).Days + 1;
            }
            if (method == "WD")
            {
                res = WS.AsParallel().Where(x => x.Day >= start && x.Day <= end && x.Event == "WORK").Count();
            }

            return res;
        }

        /// <summary>
        /// Same result as GetWorkingDay for the same persWS, dates and method.
        /// </summary>
        public int GetWorkingDayResign(List<PersonalWorkShedule> persWS, string stDate, string eDate, string stPeriodPY, string method)
        {
            int res = 1;
            DateTime start = Converter.DateStrDB8ToDatetime(stDate);
            DateTime end = Converter.DateStrDB8ToDatetime(eDate);
            if (method == "CD")
            {
                res = end.Subtract(start).Days + 1;
            }
            if (method == "WD")
            {
                res = persWS.AsParallel().Where(x => x.Day >= start && x.Day <= end && x.Event == "WORK").Count();
            }

            return res;
        }

        /// <summary>
        /// "WD" counts "WORK" entries of persWS between stDate and eDate and does not use stmd02.
        /// Any other method returns 1.
        /// </summary>
        public int GetWorkingDayHiringResign(List<PersonalWorkShedule> persWS, string stDate, string eDate, string stPeriodPY, string stmd02, string method)
        {
            int res = 1;
            DateTime start = Converter.DateStrDB8ToDatetime(stDate);
            DateTime end = Converter.DateStrDB8ToDatetime(eDate);
            DateTime ress = Converter.DateStrDB8ToDatetime(stmd02);
            if (method == "CD")
            {
                // Counts whole days from stmd02 up to stDate, excluding stDate itself. For
                // example, stmd02 five days before stDate gives 5, the same day gives 0, and a
                // later stmd02 gives a negative count.
                res = start.Subtract(ress).Days;
            }
            if (method == "WD")
            {
                res = persWS.AsParallel().Where(x => x.Day >= start && x.Day <= end && x.Event == "WORK").Count();
            }

            return res;
        }
    }
}
