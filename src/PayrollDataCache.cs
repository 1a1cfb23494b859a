/*
 * Holds one process-wide, in-memory set of database rows that a payroll run reads, so later steps
 * can use lists instead of querying per lookup. GetDataCacheFromDB loads landscape-wide reference
 * and customizing rows for a period's window, then runs configured plug-in methods by reflection
 * that may fill CustomVariable. GetPersonalDataCacheFromDB replaces the per-employee master lists
 * with rows for one employee, and can be called once per employee while the shared lists stay
 * loaded. ClearCache and PersonalClearCache set these two groups of lists to null. Dates are
 * yyyyMMdd strings, and windows are built by text comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using log4net;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public class PayrollDataCache
    {
        /// <summary>
        /// Logger named after this class, found through reflection on the running method rather
        /// than a typeof literal.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);



        /// <summary>
        /// These run-state fields are static, so they hold one set of values for the whole process
        /// rather than one per cache instance; this class itself never reads or writes them.
        /// </summary>
        public static bool StopRunning = false;
        public static bool IsRunningPayroll = false;
        public static int CounterRunning = 0;
        public static int TotalRunning = 0;
        public static string TimeSpent = "";

        /// <summary>
        /// Backing lists start null, because the constructor sets nothing, and stay null until a
        /// loader, an Instanciation method or a property setter assigns them.
        /// </summary>
        private List<hr_md_emp_md0001> employeeMd0001;
        private List<hr_md_emp_md0002> employeeMd0002;
        private List<hr_md_emp_md0003> employeeMd0003;
        private List<hr_md_emp_md0004> employeeMd0004;
        private List<hr_md_emp_md0005> employeeMd0005;
        private List<hr_md_emp_md0015> employeeMd0015;
        private List<hr_md_emp_md0016> employeeMd0016;
        private List<hr_md_emp_md0017> employeeMd0017;
        private List<hr_md_emp_md0019> employeeMd0019;
        private List<hr_md_emp_md0018> employeeMd0018;
        private List<hr_md_emp_md0025> employeeMd0025;
        private List<hr_md_emp_md0033> employeeMd0033;
        private List<hr_md_emp_md0035> employeeMd0035;
        private List<hr_md_emp_md0039> employeeMd0039;
        private List<hr_md_emp_md0125> employeeMd0125;
        private List<hr_cu0300> customizing0300;
        private List<hr_cu0310> customizing0310;
        private List<hr_cu0311> customizing0311;
        private List<hr_cu0312> customizing0312;
        private List<base_cust_ref_emp_status> employeeStatuses;
        private List<base_cust_ref_currency_rate> currencyRates;
        private List<hr_tr0300_new> transaction0300;
        private List<hr_tr0301_new> transaction0301;
        private List<hr_tr0301_cum_new> transaction0301Cumulative;
        private List<hr_tr0302> transaction0302;

        /// <summary>
        /// Name-value store that the plug-ins run in GetDataCacheFromDB read and write.
        /// Instanciation replaces it with an empty dictionary, so each full load starts the
        /// plug-ins with no entries.
        /// </summary>
        public Dictionary<string, object> CustomVariable = new Dictionary<string, object>();

        /// <summary>
        /// Each property returns its backing list itself, not a copy, so a caller that adds or
        /// removes items changes the cached data, and a setter swaps the whole list.
        /// </summary>
        public List<hr_md_emp_md0001> hr_md_emp_md0001
        {
            get { return employeeMd0001; }
            set { employeeMd0001 = value; }
        }

        public List<hr_md_emp_md0002> hr_md_emp_md0002
        {
            get { return employeeMd0002; }
            set { employeeMd0002 = value; }
        }

        public List<hr_md_emp_md0003> hr_md_emp_md0003
        {
            get { return employeeMd0003; }
            set { employeeMd0003 = value; }
        }

        public List<hr_md_emp_md0004> hr_md_emp_md0004
        {
            get { return employeeMd0004; }
            set { employeeMd0004 = value; }
        }

        public List<hr_md_emp_md0005> hr_md_emp_md0005
        {
            get { return employeeMd0005; }
            set { employeeMd0005 = value; }
        }

        public List<hr_md_emp_md0015> hr_md_emp_md0015
        {
            get { return employeeMd0015; }
            set { employeeMd0015 = value; }
        }

        public List<hr_md_emp_md0016> hr_md_emp_md0016
        {
            get { return employeeMd0016; }
            set { employeeMd0016 = value; }
        }

        public List<hr_md_emp_md0017> hr_md_emp_md0017
        {
            get { return employeeMd0017; }
            set { employeeMd0017 = value; }
        }

        public List<hr_md_emp_md0019> hr_md_emp_md0019
        {
            get { return employeeMd0019; }
            set { employeeMd0019 = value; }
        }

        public List<hr_md_emp_md0018> hr_md_emp_md0018
        {
            get { return employeeMd0018; }
            set { employeeMd0018 = value; }
        }

        public List<hr_md_emp_md0025> hr_md_emp_md0025
        {
            get { return employeeMd0025; }
            set { employeeMd0025 = value; }
        }

        public List<hr_md_emp_md0033> hr_md_emp_md0033
        {
            get { return employeeMd0033; }
            set { employeeMd0033 = value; }
        }

        public List<hr_md_emp_md0035> hr_md_emp_md0035
        {
            get { return employeeMd0035; }
            set { employeeMd0035 = value; }
        }

        public List<hr_md_emp_md0039> hr_md_emp_md0039
        {
            get { return employeeMd0039; }
            set { employeeMd0039 = value; }
        }

        public List<hr_md_emp_md0125> hr_md_emp_md0125
        {
            get { return employeeMd0125; }
            set { employeeMd0125 = value; }
        }

        /// <summary>
        /// Customizing rows; GetDataCacheFromDB fills hr_cu0300 and hr_cu0312 by period-window
        /// overlap, and hr_cu0310 and hr_cu0311 by landscape alone.
        /// </summary>
        public List<hr_cu0300> hr_cu0300
        {
            get { return customizing0300; }
            set { customizing0300 = value; }
        }

        public List<hr_cu0310> hr_cu0310
        {
            get { return customizing0310; }
            set { customizing0310 = value; }
        }

        public List<hr_cu0311> hr_cu0311
        {
            get { return customizing0311; }
            set { customizing0311 = value; }
        }

        public List<hr_cu0312> hr_cu0312
        {
            get { return customizing0312; }
            set { customizing0312 = value; }
        }

        public List<base_cust_ref_emp_status> base_cust_ref_emp_status
        {
            get { return employeeStatuses; }
            set { employeeStatuses = value; }
        }

        public List<base_cust_ref_currency_rate> base_cust_ref_currency_rate
        {
            get { return currencyRates; }
            set { currencyRates = value; }
        }

        /// <summary>
        /// Transaction lists: in this class they are only created empty by Instanciation and set to
        /// null by the clear methods, so any rows in them come through these setters.
        /// </summary>
        public List<hr_tr0300_new> hr_tr0300_new
        {
            get { return transaction0300; }
            set { transaction0300 = value; }
        }

        public List<hr_tr0301_new> hr_tr0301_new
        {
            get { return transaction0301; }
            set { transaction0301 = value; }
        }

        public List<hr_tr0301_cum_new> hr_tr0301_cum_new
        {
            get { return transaction0301Cumulative; }
            set { transaction0301Cumulative = value; }
        }

        public List<hr_tr0302> hr_tr0302
        {
            get { return transaction0302; }
            set { transaction0302 = value; }
        }

        /// <summary>
        /// Both loaders set these; PeriodYear holds the first four characters of the period passed
        /// in, e.g. "2024" for "202403".
        /// </summary>
        public string Landscape { get; set; }
        public string PeriodYear { get; set; }




        /// <summary>
        /// Private, so the only way to get an instance is the Instance property, which keeps one
        /// shared object.
        /// </summary>
        private PayrollDataCache()
        {
        }

        /// <summary>
        /// Gives every list and CustomVariable a fresh empty object, dropping whatever a previous
        /// load left. GetDataCacheFromDB relies on this because it appends with AddRange; after
        /// ClearCache the lists are null and AddRange would throw without this step.
        /// </summary>
        private void Instanciation()
        {
            this.hr_md_emp_md0001 = new List<hr_md_emp_md0001>();
            this.hr_md_emp_md0002 = new List<hr_md_emp_md0002>();
            this.hr_md_emp_md0003 = new List<hr_md_emp_md0003>();
            this.hr_md_emp_md0004 = new List<hr_md_emp_md0004>();
            this.hr_md_emp_md0005 = new List<hr_md_emp_md0005>();

            this.hr_md_emp_md0015 = new List<hr_md_emp_md0015>();
            this.hr_md_emp_md0016 = new List<hr_md_emp_md0016>();
            this.hr_md_emp_md0017 = new List<hr_md_emp_md0017>();
            this.hr_md_emp_md0019 = new List<hr_md_emp_md0019>();
            this.hr_md_emp_md0018 = new List<hr_md_emp_md0018>();
            this.hr_md_emp_md0025 = new List<hr_md_emp_md0025>();
            this.hr_md_emp_md0033 = new List<hr_md_emp_md0033>();
            this.hr_md_emp_md0035 = new List<hr_md_emp_md0035>();
            this.hr_md_emp_md0039 = new List<hr_md_emp_md0039>();
            this.hr_md_emp_md0125 = new List<hr_md_emp_md0125>();

            this.hr_cu0300 = new List<hr_cu0300>();
            this.hr_cu0310 = new List<hr_cu0310>();
            this.hr_cu0311 = new List<hr_cu0311>();
            this.hr_cu0312 = new List<hr_cu0312>();
            this.base_cust_ref_emp_status = new List<base_cust_ref_emp_status>();
            this.base_cust_ref_currency_rate = new List<base_cust_ref_currency_rate>();
            this.hr_tr0300_new = new List<hr_tr0300_new>();
            this.hr_tr0301_new = new List<hr_tr0301_new>();
            this.hr_tr0301_cum_new = new List<hr_tr0301_cum_new>();
            this.hr_tr0302 = new List<hr_tr0302>();

            this.CustomVariable = new Dictionary<string, object>();
        }

        /// <summary>
        /// Resets only the per-employee master lists, leaving the shared customizing, reference and
        /// transaction lists and CustomVariable as they are, so a run can move from employee to
        /// employee without reloading shared data.
        /// </summary>
        public void PersonalInstanciation()
        {
            this.hr_md_emp_md0001 = new List<hr_md_emp_md0001>();
            this.hr_md_emp_md0002 = new List<hr_md_emp_md0002>();
            this.hr_md_emp_md0003 = new List<hr_md_emp_md0003>();
            this.hr_md_emp_md0004 = new List<hr_md_emp_md0004>();
            this.hr_md_emp_md0005 = new List<hr_md_emp_md0005>();

            this.hr_md_emp_md0015 = new List<hr_md_emp_md0015>();
            this.hr_md_emp_md0016 = new List<hr_md_emp_md0016>();
            this.hr_md_emp_md0019 = new List<hr_md_emp_md0019>();
            this.hr_md_emp_md0018 = new List<hr_md_emp_md0018>();
            this.hr_md_emp_md0025 = new List<hr_md_emp_md0025>();
            this.hr_md_emp_md0033 = new List<hr_md_emp_md0033>();
            this.hr_md_emp_md0035 = new List<hr_md_emp_md0035>();
            this.hr_md_emp_md0039 = new List<hr_md_emp_md0039>();
            this.hr_md_emp_md0125 = new List<hr_md_emp_md0125>();
        }

        /// <summary>
        /// Created lazily by Instance and never replaced or reset to null here; clearing data goes
        /// through the clear methods, not through a new instance.
        /// </summary>
        private static PayrollDataCache instance = null;
        /// <summary>
        /// A boxed bool used as the lock object; being public and static, any other code that locks
        /// on it shares the same monitor as Instance.
        /// </summary>
        public static object lockSingleRunPayrollSession = true;
        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool IsSingleRunPayrollSession { get { return true; } }
        public static string SessionIDInSingleRunPayroll = "";

        /// <summary>
        /// Returns the single shared cache, creating it on first use.
        /// </summary>
        public static PayrollDataCache Instance
        {
            get
            {
                // The check and creation are locked, so threads reading Instance at the same time
                // on first use share one object.
                lock (lockSingleRunPayrollSession)
                {
                    if (instance == null)
                    {
                        instance = new PayrollDataCache();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Full load for a landscape and period. empIDList is not used in any query here and only
        /// reaches the plug-ins. period_type is passed on to getpayrolldate.
        /// </summary>
        public void GetDataCacheFromDB(string landscape, string period, List<string> empIDList, string period_type)
        {

            // Taken before Instanciation so the debug timing at the end covers the whole method;
            // it is logged only if no exception escapes.
            DateTime start = DateTime.Now;
            // Called outside the try, so the lists are already empty before any query can fail.
            Instanciation();
            try
            {
                // Lower bound starts at January 1 of the period's year, e.g. "2024" + "0101" gives
                // "20240101". period must hold at least six characters (yyyyMM) or Substring
                // throws, and the catch below logs and throws it, leaving the store with empty
                // lists.
                string periodAwalDate = period.Substring(0, 4) + "0101";
                // Starting upper bound is the 31st of the period month, e.g. "202403" + "31" gives
                // "20240331". For February, "20240231" is not a real date but still sorts after
                // every February date and before "20240301", so it works as a text bound.
                string periodAkhirDate = period + "31";
                HR_PY py = new HR_PY();
                // Both bounds are passed by ref, so getpayrolldate may replace the
                // January-to-month defaults; every query below uses whatever values it leaves.
                py.getpayrolldate(period_type, period.Substring(0, 4), period.Substring(4, 2), "", ref periodAwalDate, ref periodAkhirDate);
                Landscape = landscape;
                PeriodYear = period.Substring(0, 4);
                // The context is disposed when this block ends, so plug-ins handed erp below get
                // it only for the length of their call. Each query ends in ToList so rows are
                // fetched while it is still open.
                using (ZentaRaEntities erp = new ZentaRaEntities())
                {
                    DateTime loadStart = DateTime.Now;
                    // Employee status rows have no date filter; every row of the landscape is
                    // kept.
                    this.base_cust_ref_emp_status.AddRange(erp.base_cust_ref_emp_status.Where(x =>
                            x.landscape == landscape
                    ).ToList());
                    // Currency rates whose single date falls inside the window, both ends
                    // included. With bounds "20240101" and "20240331", a rate dated "20240331" is
                    // kept and one dated "20240401" is not.
                    this.base_cust_ref_currency_rate.AddRange(erp.base_cust_ref_currency_rate.Where(x =>
                            x.landscape == landscape
                        && x.date_rate.CompareTo(periodAwalDate) >= 0
                        && x.date_rate.CompareTo(periodAkhirDate) <= 0
                    ).ToList());
                    // Overlap test: a row is kept if its validity starts on or before the window
                    // end and ends on or after the window start. A row valid from "20231001" to
                    // "20240115" overlaps "20240101".."20240331" and is kept, even though it began
                    // before the window.
                    this.hr_cu0300.AddRange(erp.hr_cu0300.Where(x =>
                            x.landscape == landscape
                        && x.start_date.CompareTo(periodAkhirDate) <= 0
                        && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList());
                    this.hr_cu0310.AddRange(erp.hr_cu0310.Where(x =>
                            x.landscape == landscape
                    ).ToList());
                    this.hr_cu0311.AddRange(erp.hr_cu0311.Where(x =>
                            x.landscape == landscape
                    ).ToList());
                    this.hr_cu0312.AddRange(erp.hr_cu0312.Where(x =>
                            x.landscape == landscape
                        && x.start_date.CompareTo(periodAkhirDate) <= 0
                        && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList());


                    // Measured from loadStart, so this one number covers all six loads above, not
                    // only the hr_cu03 tables named in the message.
                    TimeSpan ts = DateTime.Now.Subtract(loadStart);
                    double loadTime = ts.TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_cu03** : " + loadTime);
                    // Rows of configured plug-ins, each a dictionary keyed by "executed",
                    // "dll_name", "class_name", "method_name" and "method_desc".
                    List<Dictionary<string, object>> csParameterLogic = HR_PY.GetCustomLogic("CUSTOM_VARIABLE_GLOBAL_CACHE");
                    foreach (Dictionary<string, object> clParam in csParameterLogic)
                    {
                        // Only entries whose "executed" value prints as "True" run; a missing key
                        // throws KeyNotFoundException, which the outer catch logs and throws,
                        // stopping all later plug-ins.
                        if (clParam["executed"].ToString() != "True")
                            continue;

                        // Each key must be present and non-null, or indexing or ToString throws
                        // outside the inner try and ends the whole load through the outer catch.
                        string dll_name = clParam["dll_name"].ToString();
                        string class_name = clParam["class_name"].ToString();
                        string method_name = clParam["method_name"].ToString();
                        string method_desc = clParam["method_desc"].ToString();
                        // Each plug-in has its own try, so one that fails is logged and the loop
                        // moves on to the next; CustomVariable then keeps its value from before
                        // that call, because the assignment after the invoke is skipped.
                        try
                        {
                            ReflectionUtil ref1 = new ReflectionUtil();
                            // Argument order matters: the context, landscape, period, employee
                            // list and the current CustomVariable, in slot 4.
                            object[] objects = new object[] { erp, landscape, period, empIDList, CustomVariable };
                            // The array is passed by ref, so whatever the call leaves in it, and
                            // slot 4 in particular, is read afterwards.
                            ref1.InvokeMethod(dll_name, class_name, method_name, 5, ref objects);
                            // Read back so plug-ins run in the order the configuration lists them
                            // and each sees what the earlier ones stored. If slot 4 no longer
                            // holds a Dictionary<string, object>, "as" gives null and
                            // CustomVariable becomes null for the next plug-in.
                            CustomVariable = objects[4] as Dictionary<string, object>;
                        }
                        catch (Exception ex)
                        {                           
                            Log.Error(ex.Message, ex);
                        }
                    }

                    // Forces a collection of generation 0 only, then waits for finalizers queued
                    // by it, before the server-side cache statements run.
                    GC.Collect(0, GCCollectionMode.Forced);
                    GC.WaitForPendingFinalizers();
                    // These statements clear the SQL Server plan cache and buffer pool for the
                    // whole server, not only for this context, and need server-level permission; a
                    // failure is logged and thrown by the outer handler.
                    erp.ExecuteSQL("DBCC FREEPROCCACHE;");
                    erp.ExecuteSQL("DBCC DROPCLEANBUFFERS;");
                }
            }
            catch (Exception ex)
            {
                // "throw;" rethrows the same exception with its stack trace, after logging, so
                // callers still see the failure.
                Log.Error(ex.Message, ex);
                throw;
            }
            double executionTime = DateTime.Now.Subtract(start).TotalSeconds;
            if (Log.IsDebugEnabled) Log.Debug("Time Execution GetDataCacheFromDB : " + executionTime);
        }

        /// <summary>
        /// Loads the master rows of one employee for the period. emp_id is matched exactly, and
        /// each list is replaced by a new query result rather than appended to, so rows from a
        /// previous employee do not remain in the lists reassigned here.
        /// </summary>
        public void GetPersonalDataCacheFromDB(string landscape, string period, string emp_id, string period_type)
        {
            DateTime start = DateTime.Now;
            // Called outside the try, so the lists it resets are already empty if computing the
            // bounds fails.
            PersonalInstanciation();
            try
            {
                // Same bounds as in GetDataCacheFromDB: January 1 of the year to the 31st of the
                // period month, both possibly changed by getpayrolldate.
                string periodAwalDate = period.Substring(0, 4) + "0101";
                string periodAkhirDate = period + "31";
                HR_PY py = new HR_PY();
                py.getpayrolldate(period_type, period.Substring(0, 4), period.Substring(4, 2), "", ref periodAwalDate, ref periodAkhirDate);
                Landscape = landscape;
                PeriodYear = period.Substring(0, 4);
                // yyyyMMdd untuk mempermudah proses
                DateTime loadStart = DateTime.Now;
                using (ZentaRaEntities erp = new ZentaRaEntities())
                {
                    // Year-end bound, e.g. "2024" + "1231" gives "20241231". Tables filtered with
                    // it keep rows that start later in the same year, after the period month.
                    string periodAkhirYear = period.Substring(0, 4) + "1231";
                    // Each list is replaced by a new query result; an exception part way through
                    // is thrown to the caller, so no payroll runs on the half-loaded lists.
                    this.hr_md_emp_md0001 = erp.hr_md_emp_md0001.Where(x =>
                                x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirDate) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    double loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0001 : " + loadTime);

                    loadStart = DateTime.Now;
                    // Upper bound is the year end, not the period end, so for period "202403" a
                    // row starting "20240601" is kept here but would be dropped from md0001.
                    this.hr_md_emp_md0002 = erp.hr_md_emp_md0002.Where(x =>
                            x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirYear) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0002 : " + loadTime);

                    loadStart = DateTime.Now;
                    this.hr_md_emp_md0003 = erp.hr_md_emp_md0003.Where(x =>
                            x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirDate) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0003 : " + loadTime);

                    loadStart = DateTime.Now;
                    this.hr_md_emp_md0004 = erp.hr_md_emp_md0004.Where(x =>
                            x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirDate) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0004 : " + loadTime);

                    loadStart = DateTime.Now;
                    this.hr_md_emp_md0005 = erp.hr_md_emp_md0005.Where(x =>
                                x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirDate) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0005 : " + loadTime);

                    loadStart = DateTime.Now;
                    // No date filter: every row of this employee in the landscape is loaded,
                    // whatever its dates.
                    this.hr_md_emp_md0015 = erp.hr_md_emp_md0015.Where(x =>
                                x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0015 : " + loadTime);

                    loadStart = DateTime.Now;
                    // Year-end upper bound, like md0002; md0017, md0019, md0018, md0025 and md0125
                    // below use the same window.
                    this.hr_md_emp_md0016 = erp.hr_md_emp_md0016.Where(x =>
                                x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirYear) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0016 : " + loadTime);

                    loadStart = DateTime.Now;
                    this.hr_md_emp_md0017 = erp.hr_md_emp_md0017.Where(x =>
                                x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirYear) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0017 : " + loadTime);

                    loadStart = DateTime.Now;
                    this.hr_md_emp_md0019 = erp.hr_md_emp_md0019.Where(x =>
                                x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirYear) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0019 : " + loadTime);

                    loadStart = DateTime.Now;
                    this.hr_md_emp_md0018 = erp.hr_md_emp_md0018.Where(x =>
                                x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirYear) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0018 : " + loadTime);

                    loadStart = DateTime.Now;
                    this.hr_md_emp_md0025 = erp.hr_md_emp_md0025.Where(x =>
                                x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirYear) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0025 : " + loadTime);

                    loadStart = DateTime.Now;
                    // Back to the period-end upper bound, like md0001; md0035 and md0039 use the
                    // same window.
                    this.hr_md_emp_md0033 = erp.hr_md_emp_md0033.Where(x =>
                                x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirDate) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0033 : " + loadTime);

                    loadStart = DateTime.Now;
                    this.hr_md_emp_md0035 = erp.hr_md_emp_md0035.Where(x =>
                                x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirDate) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0035 : " + loadTime);

                    loadStart = DateTime.Now;
                    this.hr_md_emp_md0039 = erp.hr_md_emp_md0039.Where(x =>
                                x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirDate) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0039 : " + loadTime);

                    loadStart = DateTime.Now;
                    this.hr_md_emp_md0125 = erp.hr_md_emp_md0125.Where(x =>
                                x.landscape == landscape
                            && x.emp_id.CompareTo(emp_id) == 0
                            && x.start_date.CompareTo(periodAkhirYear) <= 0
                            && x.end_date.CompareTo(periodAwalDate) >= 0
                    ).ToList();
                    loadTime = DateTime.Now.Subtract(loadStart).TotalSeconds;
                    if (Log.IsDebugEnabled) Log.Debug("Time load hr_md_emp_md0125 : " + loadTime);
                    // Reset after the last timing and not read again before the method ends.
                    loadStart = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                throw;
            }

            // Reached only when no exception escaped, so failures log no execution time.
            double executionTime = DateTime.Now.Subtract(start).TotalSeconds;
            if (Log.IsDebugEnabled) Log.Debug("Time Execution GetPersonalDataCacheFromDB : " + executionTime);
        }

        /// <summary>
        /// Sets the shared customizing, reference and transaction lists to null; the per-employee
        /// master lists and CustomVariable keep their values. Until GetDataCacheFromDB or a setter
        /// assigns them again, these getters return null.
        /// </summary>
        public void ClearCache()
        {
            this.hr_cu0300 = null;
            this.hr_cu0310 = null;
            this.hr_cu0311 = null;
            this.hr_cu0312 = null;
            this.base_cust_ref_emp_status = null;
            this.base_cust_ref_currency_rate = null;
            this.hr_tr0300_new = null;
            this.hr_tr0301_new = null;
            this.hr_tr0301_cum_new = null;
            this.hr_tr0302 = null;

            // Forces a generation-0 collection and waits for finalizers once the references are
            // dropped.
            GC.Collect(0, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            if (Log.IsDebugEnabled) Log.Debug("Payroll data cache are cleared.");
        }

        /// <summary>
        /// Sets the per-employee master lists it names to null, together with three of the
        /// transaction lists; hr_tr0302 and the shared customizing and reference lists keep their
        /// values. GetPersonalDataCacheFromDB or a setter must assign these lists again before
        /// their getters return anything but null.
        /// </summary>
        public void PersonalClearCache()
        {
            this.hr_md_emp_md0001 = null;
            this.hr_md_emp_md0002 = null;
            this.hr_md_emp_md0003 = null;
            this.hr_md_emp_md0004 = null;
            this.hr_md_emp_md0005 = null;
            this.hr_md_emp_md0015 = null;
            this.hr_md_emp_md0016 = null;
            this.hr_md_emp_md0018 = null;
            this.hr_md_emp_md0025 = null;
            this.hr_md_emp_md0033 = null;
            this.hr_md_emp_md0035 = null;
            this.hr_md_emp_md0039 = null;
            this.hr_md_emp_md0125 = null;
            this.hr_tr0300_new = null;
            this.hr_tr0301_new = null;
            this.hr_tr0301_cum_new = null;
            // Same forced generation-0 collection and finalizer wait as ClearCache.
            GC.Collect(0, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            if (Log.IsDebugEnabled) Log.Debug("Payroll personal data cache are cleared.");
        }
    }
}
