/*
 * Runs payroll for a selected set of employees in one period. It first checks the request against
 * the payroll group's control row and period calendar, then builds a queue of eligible employees
 * and processes them one at a time. Each employee gets its own transaction around RunningPayroll.
 * Outside simulation, a second transaction replaces that employee's run-status row and clears
 * their correction status. Two shared root log nodes, held by both result.data and the saved
 * execution record, collect per-employee logs and counters, and SavePayrollExecutionData is called
 * at the start, after every employee and at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using SoldeVex.Core.DataAccess;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using System.Web;
using System.IO;
using System.Xml.Serialization;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Execution of Payroll
        /// </summary>
        /// <param name="period">format yyyyMM</param>
        public void PayrollExecution(string period, string payGroup, string empArea, string empType, string empSubType, string empIDStart, string empIDEnd, string payrollStatus, bool forceRetro, string forceRetroMonth, string forceRetroYear, bool simulate, string viewLog, ref SolreraResult result)
        {
            // GenTime marks the start of the whole run, and every TimeSpent figure written below
            // is measured from it rather than from the current employee.
            var GenTime = DateTime.Now;
            var LogList = new System.Collections.ArrayList();

            string periodRunAwal = "";
            string periodRunAkhir = "";

            string _payroll_period = "";

            // LogSuccess and LogError are the only two root nodes. The same instances go into
            // result.data and row.resultData, so children added in the loop and counter texts
            // updated later show up in both without copying.
            var LogSuccess = new PayrollLog()
            {
                text = "Success Data",
                iconCls = "icon-book_go",
                children = new List<PayrollLog>()
            };

            var LogError = new PayrollLog()
            {
                text = "Error Data",
                iconCls = "icon-book_go",
                children = new List<PayrollLog>()
            };
            LogList.Add(LogSuccess);
            LogList.Add(LogError);

            result.data = LogList;

            // The retro settings go into instance fields rather than being passed on;
            // RunningPayroll receives no retro arguments, so any retro handling elsewhere in the
            // class reads these fields.
            _forceRetro = forceRetro;
            _forceRetroMonth = forceRetroMonth;
            _forceRetroYear = forceRetroYear;

            // The execution record is saved before any validation, so a record with two empty
            // roots exists even when a check below returns early.
            var row = new PayrollExecutionData();
            row.period = period;
            row.payGroup = payGroup;
            row.empArea = empArea;
            row.empType = empType;
            row.empSubType = empSubType;
            row.empIDStart = empIDStart;
            row.empIDEnd = empIDEnd;
            row.payrollStatus = payrollStatus;
            row.forceRetro = forceRetro;
            row.forceRetroMonth = forceRetroMonth;
            row.forceRetroYear = forceRetroYear;
            row.simulate = simulate;
            row.resultData = new List<PayrollLog>();
            row.resultData.Add(LogSuccess);
            row.resultData.Add(LogError);
            SavePayrollExecutionData(row);



            // isSuccessExecute is reassigned in both the try and the catch of every employee pass
            // before it is read, so its initial value never reaches a status row.
            var isSuccessExecute = false;
            string today = Converter.DatetimeToDateStrDB8(DateTime.Today);
            hr_tr_payroll_group_maintenance payrollControlStatus = null;
            Queue<PayrollDataUser> qUser = new Queue<PayrollDataUser>();
            using (ZentaRaEntities eFWriteEntities = new ZentaRaEntities())
            {
                // FirstOrDefault leaves the control row null when the group has none. The two
                // branches treat that differently: a real run refuses to start, while a simulation
                // falls back to a calendar-year floor.
                payrollControlStatus = eFWriteEntities.hr_tr_payroll_group_maintenance.Where(x => x.landscape == _landscape && x.payroll_group == payGroup).FirstOrDefault();
                if (!simulate)
                {
                    if (payrollControlStatus == null)
                    {
                        result.success = false;
                        result.message.type = "E";
                        result.message.text = "Payroll Control Data should be exist in Payroll Running";
                        return;
                    }
                    else
                    {
                        // A real run needs the status "S", which the message calls Start Mode. It
                        // also needs a period equal to the control row's periode and, with forced
                        // retro, a retro period no earlier than retro_limitation.
                        if (payrollControlStatus.status != "S")
                        {
                            result.success = false;
                            result.message.type = "E";
                            result.message.text = "Payroll Control Data is not in Start Mode Payroll. To run Payroll, please set the payroll control to Start Mode";
                            return;
                        }
                        else
                        {
                            // Periods are fixed-width yyyyMM text, so string comparison orders
                            // them by time: "202403" compares after "202312", and any non-zero
                            // result means the two differ.
                            if (period.CompareTo(payrollControlStatus.periode) != 0)
                            {
                                result.success = false;
                                result.message.type = "E";
                                result.message.text = "Running Payroll Period should be same as the period in Payroll Control Status.";
                                return;

                            }
                        }
                        if (forceRetro)
                        {
                            // Year and month are concatenated into yyyyMM, e.g. "2023" + "11"
                            // gives "202311". Against a retro_limitation of "202312" the
                            // comparison is positive and the run is refused. The month must be two
                            // digits for this ordering to hold.
                            string _frPeriod = forceRetroYear + forceRetroMonth;
                            if (payrollControlStatus.retro_limitation.CompareTo(_frPeriod) > 0)
                            {
                                result.success = false;
                                result.message.type = "E";
                                result.message.text = "Retro Period should be more or same as the period in Payroll Control Status.";
                                return;
                            }
                        }
                    }

                }
                else
                {
                    if (payrollControlStatus == null)
                    {
                        //startDate thn pertama
                        var thisYear = string.Concat(DateTime.Today.Year.ToString() ,"01");
                        // With no control row, the floor is the current year followed by "01",
                        // which is January of this year. Any simulated period from an earlier year
                        // is therefore refused.
                        if (period.CompareTo(thisYear) < 0)
                        {
                            result.success = false;
                            result.message.type = "E";
                            result.message.text = "Since, no payroll control group, the period should be greater than or equal first period in this year.";
                            return;
                        }

                    }
                    else
                    {
                        // With a control row, a simulation may target any period from
                        // retro_limitation onward, whereas a real run is pinned to periode alone.
                        if (period.CompareTo(payrollControlStatus.retro_limitation) < 0)
                        {
                            result.success = false;
                            result.message.type = "E";
                            result.message.text = "Execution Payroll should be greater than or equal the retro limitation period.";
                            return;

                        }
                        
                    }
                    
                }
                // The group's payroll_period key links the group to the period calendar. It is
                // kept in _payroll_period and later passed as PeriodType and to every cache load.
                _payroll_period = eFWriteEntities.base_cust_ref_payroll_group.Where(x => x.landscape == _landscape && x.payroll_group == payGroup).Select(x => x.payroll_period).FirstOrDefault();
                if (string.IsNullOrEmpty(_payroll_period))
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "Payroll Period not found.";
                    return;
                }
                // The field _payroll_date_list holds every calendar row for that key. It is loaded
                // once here and then filtered in memory for the requested period.
                _payroll_date_list = eFWriteEntities.hr_tr_payroll_period.Where(a => a.landscape == _landscape && a.payroll_period == _payroll_period).ToList();
                if (!(_payroll_date_list.Count() > 0))
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "Payroll Period Date : " + _payroll_period + " not found.";
                    return;
                }
                // The start and end dates are picked from the period calendar row whose year plus
                // month text equals the requested period. If no row matches, FirstOrDefault
                // returns null, which this check reports as well as an empty date.
                periodRunAwal = _payroll_date_list
                    .Where(a => a.landscape == _landscape && (a.run_period_year + a.run_period_month) == period)
                    .Select(a => a.start_date).FirstOrDefault();
                periodRunAkhir = _payroll_date_list
                    .Where(a => a.landscape == _landscape && (a.run_period_year + a.run_period_month) == period)
                    .Select(a => a.end_date).FirstOrDefault();
                if (string.IsNullOrEmpty(periodRunAwal) || string.IsNullOrEmpty(periodRunAkhir))
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "Payroll Period not found.";
                    return;
                }
                // Employee type and movement reason references for the whole landscape are loaded
                // into fields before the loop, so they are not queried once per employee.
                this.empType = eFWriteEntities.base_cust_ref_emp_type.Where(x => x.landscape == _landscape).ToList();
                movementReason = eFWriteEntities.base_cust_ref_mov_reason.Where(x => x.landscape == _landscape).ToList();
                // initStart times only the employee selection and temp-table setup; the result is
                // logged just after the try block.
                var initStart = DateTime.Now;
                try
                {
                    // Master rows qualify when their validity overlaps the run period: start_date
                    // is on or before periodRunAkhir and end_date is on or after periodRunAwal.
                    // Dates compare as strings, so both sides must share one fixed format. An
                    // empty empIDStart or empIDEnd leaves that end of the ID range open.
                    var emplist = eFWriteEntities.hr_md_emp_md0001
                        .Where(x => x.landscape == _landscape && x.start_date.CompareTo(periodRunAkhir) <= 0 && x.end_date.CompareTo(periodRunAwal) >= 0 && (empIDStart.CompareTo("") == 0 || x.emp_id.CompareTo(empIDStart) >= 0) && (empIDEnd.CompareTo("") == 0 || x.emp_id.CompareTo(empIDEnd) <= 0))
                        .Select(x => new { x.landscape, x.emp_id, x.full_name }).ToList();
                    // Uses the same overlap and ID range, plus an exact payroll group match. The
                    // area, type and subtype filters apply only when their parameter is non-empty,
                    // because an empty one makes that test true for every row.
                    var wtdata = eFWriteEntities.hr_md_emp_md0002
                        .Where(x => x.landscape == _landscape && x.start_date.CompareTo(periodRunAkhir) <= 0 && x.end_date.CompareTo(periodRunAwal) >= 0 && x.payroll_group == payGroup && (x.employee_area == empArea || string.IsNullOrEmpty(empArea)) && (x.employee_type == empType || string.IsNullOrEmpty(empType)) && (x.employee_subtype == empSubType || string.IsNullOrEmpty(empSubType)) && (empIDStart.CompareTo("") == 0 || x.emp_id.CompareTo(empIDStart) >= 0) && (empIDEnd.CompareTo("") == 0 || x.emp_id.CompareTo(empIDEnd) <= 0))
                        .Select(x => new { x.landscape, x.emp_id, x.start_date, x.payroll_group, x.employee_type, x.employee_subtype, x.employee_status }).ToList();

                    // The correction table drives the selection: only employees listed here are
                    // considered, filtered by correction_status unless payrollStatus is empty. An
                    // employee with several matching rows is visited, and enqueued, once per row.
                    var payrollcorr = eFWriteEntities.hr_md_emp_md0015
                        .Where(x => x.landscape == _landscape && (x.correction_status == payrollStatus || payrollStatus == "") && (empIDStart.CompareTo("") == 0 || x.emp_id.CompareTo(empIDStart) >= 0) && (empIDEnd.CompareTo("") == 0 || x.emp_id.CompareTo(empIDEnd) <= 0))
                        .Select(x => x.emp_id).ToList();

                    // Only employee statuses flagged with payroll equal to 1 count as payable.
                    var empstatus = eFWriteEntities.base_cust_ref_emp_status
                        .Where(x => x.landscape == _landscape && x.payroll == 1).Select(x => x.emp_status).ToList();

                    // For each corrected employee, the first in-memory master and work-data match
                    // is taken. An employee missing from either list, or with a status that is not
                    // payable, is skipped without a log entry, so they appear in neither root.
                    foreach (var emp_id in payrollcorr)
                    {

                        var dr = emplist.AsParallel()
                            .Where(x => x.landscape == _landscape && x.emp_id == emp_id)
                            .FirstOrDefault();
                        var wt = wtdata.AsParallel()
                            .Where(x => x.landscape == _landscape && x.emp_id == emp_id)
                            .FirstOrDefault();
                        if (dr != null && wt != null)
                        {
                            if (wt != null)
                            {
                                if (empstatus.Contains(wt.employee_status))
                                {
                                    // Each queued PayrollDataUser starts with empty result lists,
                                    // which RunningPayroll fills while the employee is processed.
                                    var PDUser = new PayrollDataUser() {
                                        EmpID = dr.emp_id,
                                        EmpName = dr.full_name,
                                        PayGroup = wt.payroll_group,
                                        EmpType = wt.employee_type,
                                        EmpSubType = wt.employee_subtype,
                                        PeriodRun = period,
                                        PeriodType = _payroll_period,
                                        IndividuPayLog = new List<hr_tr0302>(),
                                        payHeaderData = new List<hr_tr0300_new>(),
                                        monthlyPayroll = new List<hr_tr0301_new>(),
                                        cumPayroll = new List<hr_tr0301_cum_new>(),
                                        WTData = new List<WageType>(),
                                        WTDeltaRetro = new List<WageType>()
                                    };
                                    qUser.Enqueue(PDUser);
                                }
                            }
                        }

                    }

                    // prepare session data of the running year
                    var runYear = EscapeSqlLiteral(periodRunAkhir.Substring(0, 4));
                    var msg = string.Empty;
                    var parameters = new DBParameter[0];
                    var outParameters = new DBParameter[0];
                    // The year is the first four characters of periodRunAkhir, so a period ending
                    // in the next year loads that year's rows. Both temp tables copy one year and
                    // landscape of the monthly and cumulative results, with values quote-escaped
                    // by EscapeSqlLiteral. SQL Server local # tables live only in the session that
                    // created them, and the same names are dropped after the loop.
                    var spcreate = string.Format("SELECT * into #view_hr_tr0301_cum_new FROM [dbo].[hr_tr0301_cum_new]  WITH (NOLOCK) WHERE  landscape = '{1}' and run_period_year ='{0}' SELECT * into #view_hr_tr0301_new FROM [dbo].[hr_tr0301_new]  WITH (NOLOCK) WHERE  landscape = '{1}' and run_period_year ='{0}'", runYear, EscapeSqlLiteral(_landscape));
                    DbUtil.Instance.database.ExecuteToDictionary(parameters, out outParameters, spcreate, out msg);

                    // The selection lists are emptied and released before the long loop, since the
                    // queue already holds everything the loop needs.
                    emplist.Clear();
                    wtdata.Clear();
                    payrollcorr.Clear();
                    empstatus.Clear();
                    emplist = null;
                    wtdata = null;
                    payrollcorr = null;
                    empstatus = null;
                }
                catch (Exception ex)
                {
                    // Any failure in selection or temp-table setup ends the run with a generic
                    // message; the detail goes only to the log.
                    Log.Error(ex.Message, ex);
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "Error in Running Payroll. Please contact System Administrator soon.";
                    return;
                }

                // calc time of execution get init data
                TimeSpan timeExec = DateTime.Now.Subtract(initStart);
                Log.InfoFormat("Time Execution in get init data user list : {0}", timeExec.TotalSeconds);
                var empIDList = new List<string>();
                // An empty queue stops here, leaving the execution record saved at the start with
                // its empty roots.
                if (qUser.Count == 0)
                {
                    result.success = false;
                    result.message.type = "E";
                    result.message.text = "User specified does not exist in Payroll Group specified."; 
                    return;
                }
                // IDs are sorted only for the bulk cache load. The queue keeps correction-table
                // order, so employees are processed in that order, not by ID.
                empIDList.AddRange(qUser.OrderBy<PayrollDataUser, string>(x => x.EmpID).Select<PayrollDataUser, string>(x => x.EmpID).ToList<string>());
                PayrollDataCache.Instance.GetDataCacheFromDB(_landscape, period, empIDList, _payroll_period);

                DateTime overheadStart = DateTime.Now;
                TimeSpan overheadTime = DateTime.Now.Subtract(overheadStart);
                Log.InfoFormat("Time Execution in get overhead data user list : {0}", overheadTime.TotalSeconds);
                // pyDate is a class field filled from the group's payroll_date, read after the
                // context used above has been loaded.
                pyDate = eFWriteEntities.base_cust_ref_payroll_group.Where(x => x.landscape == _landscape && x.payroll_group == payGroup).Select(x => x.payroll_date).FirstOrDefault();

                if (eFWriteEntities.Connection.State == ConnectionState.Open) eFWriteEntities.Connection.Close();

                eFWriteEntities.Dispose();
            }

            // for counter
            var totalRunning = qUser.Count();
            var counterRunning = 0;
            var counterSuccess = 0;
            var counterError = 0;
            // These PayrollDataCache counters and TimeSpent are static members, so they can be
            // read outside this method while the loop is still running.
            PayrollDataCache.TotalRunning = totalRunning;

            // One StringBuilder is reused for every status SQL statement and cleared before each
            // one is built.
            var logXmlSb = new StringBuilder();

            using (var dbWrite = new ZentaRaEntities())
            {
                // int.MaxValue seconds effectively removes the command timeout for every statement
                // on this context.
                dbWrite.CommandTimeout = int.MaxValue;
                if (dbWrite.Connection.State == ConnectionState.Closed || dbWrite.Connection.State == ConnectionState.Broken)
                    dbWrite.Connection.Open();



                while (qUser.Count > 0)
                {

                    // A set StopRunning ends the loop before the next employee and is reset to
                    // false. The remaining queued employees are not processed, yet the temp tables
                    // are still dropped, the final save runs and success is still reported.
                    if (PayrollDataCache.StopRunning)
                    {
                        PayrollDataCache.StopRunning = false;
                        break;
                    }

                    DateTime employeeStart = DateTime.Now;


                    // for counter
                    counterRunning += 1;
                    PayrollDataCache.CounterRunning = counterRunning;

                    // time spent
                    var timeSpent = DateTime.Now.Subtract(GenTime).TotalSeconds;
                    PayrollDataCache.TimeSpent = string.Format(" {0} sec(s) ({1} minute(s)) ", Math.Round(timeSpent, 2).ToString(),
                        Math.Round((timeSpent / 60), 2).ToString());



                    // Each employee's personal data is loaded into the cache here and released by
                    // PersonalClearCache at the end of the pass.
                    var iUser = qUser.Dequeue();
                    PayrollDataCache.Instance.GetPersonalDataCacheFromDB(_landscape, period, iUser.EmpID, _payroll_period);
                    
                    PayrollLog PersonalLog = new PayrollLog();
                    string message = "";

                    if (dbWrite.Connection.State == ConnectionState.Closed || dbWrite.Connection.State == ConnectionState.Broken)
                        dbWrite.Connection.Open();

                    

                    // One ReadCommitted transaction per employee isolates failures: an exception
                    // in RunningPayroll rolls back only that employee's writes, and the loop moves
                    // on to the next one.
                    var dBTransaction = dbWrite.Connection.BeginTransaction(IsolationLevel.ReadCommitted);


                    try
                    {
                        try
                        {
                            RunningPayroll(dbWrite, dBTransaction, iUser, simulate, ref PersonalLog);
                            dBTransaction.Commit();
                            isSuccessExecute = true;
                            counterSuccess += 1;

                            // After a commit, wage types are sorted by Configuration.seq, so the
                            // XML written below lists them in that order.
                            iUser.WTData = iUser.WTData.OrderBy(x => x.Configuration.seq).ToList();
                        }
                        catch (Exception z)
                        {
                            Log.Error(z.Message, z);
                            message = z.Message;
                            try
                            {
                                // A failed rollback is only logged, so the message captured from
                                // the original exception is the one recorded for the employee.
                                dBTransaction.Rollback();
                            }
                            catch (Exception zz)
                            {
                                Log.Error(zz.Message, zz);
                            }
                            isSuccessExecute = false;
                            counterError += 1;

                        }
                        finally
                        {
                            // DBCC FREEPROCCACHE and DROPCLEANBUFFERS clear the server's cached
                            // plans and clean data pages. They are run on dbWrite after every
                            // employee, whether or not the payroll step succeeded.
                            dBTransaction.Dispose();

                            dbWrite.ExecuteSQL("DBCC FREEPROCCACHE;");
                            dbWrite.ExecuteSQL("DBCC DROPCLEANBUFFERS;");
                        }
                    }
                    finally
                    {
                        // The transaction was already disposed in the inner finally, and this
                        // outer block disposes it again.
                        if (dBTransaction != null)
                        {
                            dBTransaction.Dispose();
                        }
                    }

  
                    // for saving data log to xml
                    var logSaveStart = DateTime.Now;

                    byte[] PersonalLogX = null;
                    // LogList and PersonalLog.children are the same list object, so the error
                    // entry inserted below also lands in the employee's XML. Reassigning children
                    // later leaves LogList holding the full list.
                    iUser.LogList = PersonalLog.children;

                    if (isSuccessExecute)
                    {
                        PersonalLog.err = false;

                        LogSuccess.children.Add(PersonalLog);
                    }
                    else
                    {
                        PersonalLog.err = true;
                        LogError.children.Add(PersonalLog);

                        // The error text is inserted at position 0, so it is the first child under
                        // that employee's node.
                        var iError = CreateLog(string.Format("error : {0}", message), "icon-cancel");
                        PersonalLog.children.Insert(0, iError);
                    }

                    try
                    {
                        // This needs HttpContext.Current. Without a request context, the call
                        // throws and the catch below only logs it, which leaves PersonalLogX null
                        // and log_xml_file unset.
                        string logfolderpath = HttpContext.Current.Server.MapPath(@"/Uploads/PayrollLog");
                        string xmlfilepath = Path.Combine(logfolderpath, string.Format("Payroll_Log_{0}.xml", iUser.EmpID));
                        // A null viewLog deletes any earlier Payroll_Log_{EmpID}.xml file. Any
                        // other value, even an empty string, rewrites that file with the full
                        // PayrollDataUser.
                        if (viewLog == null)
                        {
                            if (File.Exists(xmlfilepath))
                                File.Delete(xmlfilepath);

                        }
                        else
                        {
                            // Serializers are cached per type in ReflectionUtil.CacheXmlSerializer
                            // and built only on first use. WageType is passed as an extra known
                            // type so the wage type lists serialize.
                            if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollDataUser)))
                            ReflectionUtil.CacheXmlSerializer[typeof(PayrollDataUser)] = new XmlSerializer(typeof(PayrollDataUser), new Type[] { typeof(WageType) });
                            ReflectionUtil.Instance.SaveObjectListToXMLFile(ReflectionUtil.CacheXmlSerializer[typeof(PayrollDataUser)], iUser, xmlfilepath);
                        }

                        // The binary log is built only outside simulation, because only then is an
                        // hr_tr0302 row written to hold it.
                        if (!simulate)
                        {
                            if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollLog)))
                                ReflectionUtil.CacheXmlSerializer[typeof(PayrollLog)] = new XmlSerializer(typeof(PayrollLog), new Type[] { typeof(WageType) });
 
                            PersonalLogX = ReflectionUtil.Instance.SaveObjectListToXMLFileBinary(ReflectionUtil.CacheXmlSerializer[typeof(PayrollLog)], PersonalLog);
                        }
                    }
                    catch (Exception z)
                    {
                        Log.Error(z.Message, z);
                    }

                    TimeSpan logSaveTime = DateTime.Now.Subtract(logSaveStart);
                    Log.InfoFormat("----Time Execution Save Data Log to XML Result for Emp ID {0} : {1} sec(s)",
                        iUser.EmpID, logSaveTime.TotalSeconds);

                    //clear PersonalLog to save memory
                    PersonalLog.children = new List<PayrollLog>();


                    //// save data execution to database individu information
                    var oResult = new hr_tr0302();
                    // The status row splits the yyyyMM period: "202403" gives year "2024" and
                    // month "03". The period therefore needs at least six characters, or Substring
                    // throws here.
                    oResult.landscape = _landscape;
                    oResult.employee_id = iUser.EmpID;
                    oResult.run_period_month = period.Substring(4, 2);
                    oResult.run_period_year = period.Substring(0, 4);
                    // log_xml_file is set only when the serialized bytes are non-empty. Simulation
                    // or a serialization failure leaves it unset.
                    if (PersonalLogX != null)
                    {
                        if (PersonalLogX.Length > 0)
                            oResult.log_xml_file = PersonalLogX;
                    }
                    if (isSuccessExecute)
                    {
                        oResult.run_status = "S";
                    }
                    else
                    {
                        oResult.run_status = "E";
                        oResult.run_message = message;
                    }

                    var statusSaveStart = DateTime.Now;

                    // execute
                    if (!simulate)
                    {
                        if (dbWrite.Connection.State == ConnectionState.Closed || dbWrite.Connection.State == ConnectionState.Broken)
                            dbWrite.Connection.Open();
                        // The delete, insert and correction-status update share one commit. If any
                        // of them throws, a rollback is attempted, and none of them is committed.
                        var statusTransaction = dbWrite.Connection.BeginTransaction(IsolationLevel.ReadCommitted);
                        try
                        {
                            try
                            {
                                // Raw SQL runs through the entity function import
                                // ZentaRaEntities.ExecuteSQL, with the statement text passed as
                                // its single SQL parameter.
                                var EFCmd = (System.Data.Entity.Core.EntityClient.EntityCommand)dbWrite.Connection.CreateCommand();
                                EFCmd.CommandType = CommandType.StoredProcedure;
                                EFCmd.CommandText = "ZentaRaEntities.ExecuteSQL";
                                System.Data.Entity.Core.EntityClient.EntityParameter eparam = new System.Data.Entity.Core.EntityClient.EntityParameter();

                                eparam.ParameterName = "SQL";
                                logXmlSb.Clear();
                                // Deleting any existing row for this employee and period first
                                // means a rerun replaces the earlier status instead of adding a
                                // second row.
                                logXmlSb.AppendFormat("DELETE FROM hr_tr0302 where landscape = '{0}' ", EscapeSqlLiteral(_landscape));
                                logXmlSb.AppendFormat(" AND employee_id = '{0}' ", EscapeSqlLiteral(iUser.EmpID));
                                logXmlSb.AppendFormat(" AND run_period_month = '{0}' ", EscapeSqlLiteral(period.Substring(4,2)));
                                logXmlSb.AppendFormat(" AND run_period_year = '{0}' ", EscapeSqlLiteral(period.Substring(0, 4)));
                                EFCmd.Parameters.Clear();
                                eparam.Value = logXmlSb.ToString();
                                EFCmd.Parameters.Add(eparam);
                                EFCmd.ExecuteNonQuery();

                                dbWrite.hr_tr0302.AddObject(oResult);
                                dbWrite.SaveChanges();


                                //c update correction_status
                                logXmlSb.Clear();
                                // Clearing correction_status drops the employee from later runs
                                // filtered by a status value. A run with an empty payrollStatus
                                // still selects them.
                                logXmlSb.Append("UPDATE hr_md_emp_md0015 SET correction_status = '' ");
                                logXmlSb.AppendFormat(" WHERE landscape = '{0}' AND emp_id = '{1}' ", EscapeSqlLiteral(_landscape), EscapeSqlLiteral(iUser.EmpID));

                                EFCmd.Parameters.Clear();
                                eparam.Value = logXmlSb.ToString();
                                EFCmd.Parameters.Add(eparam);
                                EFCmd.ExecuteNonQuery();


                                statusTransaction.Commit();

                                EFCmd.Dispose();
                                EFCmd = null;

                            }
                            catch (Exception z)
                            {
                                // A failure here is only logged. The employee has already been
                                // counted as a success or an error by the payroll step, and the
                                // loop continues.
                                Log.Error(z.Message, z);
                                try
                                {
                                    statusTransaction.Rollback();
                                }
                                catch (Exception zz)
                                {
                                    Log.Error(zz.Message, zz);
                                }
                            }
                            finally
                            {
                                statusTransaction.Dispose();

                                dbWrite.ExecuteSQL("DBCC FREEPROCCACHE;");
                                dbWrite.ExecuteSQL("DBCC DROPCLEANBUFFERS;");
                            }

                        }
                        finally
                        {
                            if (statusTransaction != null)
                            {
                                statusTransaction.Dispose();
                            }
                        }

                    }







                    // statusSaveTime covers only the status save. In simulation it is near zero,
                    // because the whole block is skipped.
                    var statusSaveTime = DateTime.Now.Subtract(statusSaveStart).TotalSeconds;
                    if (Log.IsDebugEnabled)
                        Log.DebugFormat("3. Time Execution Save Individual Payroll Log General for Emp ID : {0}", statusSaveTime);
                    Log.InfoFormat("3. Time Execution Save Individual Payroll Log General for Emp ID : {0}", statusSaveTime);


                    // calc time of execution running payroll
                    var employeeTime = DateTime.Now.Subtract(employeeStart).TotalSeconds;
                    Log.InfoFormat("Time Execution Running Payroll total for Emp ID {0} ({1} of {2}) : {3} sec(s)", iUser.EmpID, counterRunning, totalRunning, employeeTime);

                    // time spent
                    var elapsedSeconds = DateTime.Now.Subtract(GenTime).TotalSeconds;
                    Log.InfoFormat("Time Spent Already for Execution Running Payroll : {0} sec(s) ({1} minute(s))", elapsedSeconds, Math.Round((elapsedSeconds / 60), 2));
                    // time spent
                    PayrollDataCache.TimeSpent = string.Format(" {0} sec(s) ({1} minute(s)) ", Math.Round(elapsedSeconds, 2),
                        Math.Round((elapsedSeconds / 60), 2));
                    // The root texts and the stored record are refreshed after every employee,
                    // e.g. "Success Data ( 3 / 10 )" after three successes out of ten queued.
                    LogSuccess.text = string.Format("Success Data ( {0} / {1} )", counterSuccess, totalRunning);
                    LogError.text = string.Format("Error Data ( {0} / {1} )", counterError, totalRunning);
                    SavePayrollExecutionData(row);

                    // clear cache
                    PayrollDataCache.Instance.PersonalClearCache();

                    //clear var
                    iUser.payHeaderData = null;
                    // Nulling the result lists and forcing a generation-0 collection lets each
                    // employee's data be reclaimed before the next one is loaded.
                    iUser.monthlyPayroll = null;
                    iUser.cumPayroll = null;
                    iUser.IndividuPayLog = null;
                    iUser.LogList = null;
                    iUser.WTData = null;
                    iUser.WTDeltaRetro = null;

                    iUser = null;
                    oResult = null;
                    PersonalLogX = null;

                    GC.Collect(0, GCCollectionMode.Forced);
                    GC.WaitForPendingFinalizers();
                    // The pause adds 250 ms per employee, so a queue of 1,000 employees spends
                    // about 250 seconds sleeping.
                    System.Threading.Thread.Sleep(250);


                }



                //close session database
                var msg = string.Empty;
                var parameters = new DBParameter[0];
                var outParameters = new DBParameter[0];
                // The temp tables created before the loop are dropped through DbUtil, the same
                // path that created them. This runs even when StopRunning ended the loop early.
                var spdrop = @"drop table #view_hr_tr0301_cum_new drop table #view_hr_tr0301_new";
                DbUtil.Instance.database.ExecuteToDictionary(
                    parameters,
                    out outParameters,
                    spdrop,
                    out msg
                   );


                if (dbWrite.Connection.State == ConnectionState.Open) dbWrite.Connection.Close();

                dbWrite.Dispose();

            }




            // success & error
            LogSuccess.leaf = LogSuccess.children.Count == 0;
            // leaf is true only for a root that received no employee node, e.g. LogError when
            // every employee succeeded.
            LogError.leaf = LogError.children.Count == 0;
            LogSuccess.text = string.Format("Success Data ( {0} / {1} )", counterSuccess, totalRunning);
            LogError.text = string.Format("Error Data ( {0} / {1} )", counterError, totalRunning);

            // The wage type cache is written to file before the final record save, and only then
            // is WTCacheList released.
            SaveWageTypeCacheToFile();
            SavePayrollExecutionData(row);

           
            WTCacheList = null;
            row.resultData = null;
            row = null;
            qUser = null;
            LogSuccess = null;
            LogError = null;


            // success is true even when some employees failed; those failures are reported only
            // through LogError, its counter text and the status rows.
            result.success = true;
            result.message.type = "S"; 


            // ClearCache releases the shared cache loaded by GetDataCacheFromDB. TimeSpent is
            // written once more afterwards, so it covers the whole run, cleanup included.
            PayrollDataCache.Instance.ClearCache();

            var totalTimeSpent = DateTime.Now.Subtract(GenTime).TotalSeconds;
            PayrollDataCache.TimeSpent = string.Format(" {0} sec(s) ({1} minute(s)) ", Math.Round(totalTimeSpent, 2),
                Math.Round((totalTimeSpent / 60), 2));

        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal: a'b becomes
        /// a''b. A null value stays null, and String.Format renders it as empty text.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
