/*
 * Stores and reloads payroll data for HR_PY in three forms: file blobs in the database, XML
 * snapshots of payroll results on disk, and an employee's earlier payroll rows for the year.
 * SaveFileData and GetFileData share the base_sys_filedata table, keyed by file name and the
 * instance's _landscape. SavePayDataUserList writes the Payroll_Data_Complete.xml file that
 * GetPayrollDataUser("") reads back. Both build their XmlSerializer once per type and keep it in
 * ReflectionUtil.CacheXmlSerializer. GetHistPayrollEmployee filters on fixed-position slices of
 * payroll_key, calls GetHistCummPayrollPeriod once per month, and appends everything to the
 * PayrollDataUser it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.Core.DataAccess;
using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;
using System.Xml.Serialization;
using System.IO;
using log4net;
using System.Web;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Walks the log tree depth first, so each child's own children are released before the
        /// child list itself is dropped. wtData is cleared only on nodes that had a non-null
        /// children list, so leaf nodes keep their wtData.
        /// </summary>
        public void ClearLogData(PayrollLog logData)
        {
            if (logData.children != null)
            {
                foreach (PayrollLog item in logData.children)
                {
                    ClearLogData(item);
                }
                logData.children = null;
                logData.wtData = null;
            }
            logData = null;
        }

        /// <summary>
        /// Upserts one blob keyed by name_id within the current _landscape. An existing row gets
        /// its content type and bytes overwritten; otherwise a new row is added. A single
        /// SaveChanges commits either path. If several rows share the key, only the first one
        /// returned is updated.
        /// </summary>
        public void SaveFileData(string name_id, string content_type, byte[] filedata)
        {
            using (ZentaRaEntities ent = new ZentaRaEntities())
            {
                base_sys_filedata item = ent.base_sys_filedata.Where(x => x.file_name_id == name_id && x.landscape == _landscape).FirstOrDefault();
                if (item != null)
                {
                    item.content_type = content_type;
                    item.file_data = filedata;
                }
                else
                {
                    item = new base_sys_filedata();
                    item.landscape = _landscape;
                    item.file_name_id = name_id;
                    item.content_type = content_type;
                    item.file_data = filedata;
                    ent.base_sys_filedata.AddObject(item);
                }
                ent.SaveChanges();
            }
        }

        /// <summary>
        /// Returns an empty array rather than null when no row matches name_id in the current
        /// _landscape, so callers can test Length. Otherwise it returns the stored file_data of the
        /// first match.
        /// </summary>
        public byte[] GetFileData(string name_id)
        {
            byte[] result = new byte[0];
            using (ZentaRaEntities ent = new ZentaRaEntities())
            {
                base_sys_filedata item = ent.base_sys_filedata.Where(x => x.file_name_id == name_id && x.landscape == _landscape).FirstOrDefault();
                if (item != null)
                {
                    result = item.file_data;
                }

            }

            return result;
        }

        /// <summary>
        /// Writes the whole list to Payroll_Data_Complete.xml under /Uploads/PayrollLog, the file
        /// GetPayrollDataUser reads when given no employee ID. MapPath needs an HTTP request
        /// context, and with none HttpContext.Current is null. That failure, like any other, is
        /// logged and swallowed, and the elapsed seconds are logged either way.
        /// </summary>
        public void SavePayDataUserList(List<PayrollDataUser> payDataUserList)
        {
            DateTime startTime = DateTime.Now;
            try
            {
                string cacheDir = HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");
                string cacheFileName = Path.Combine(cacheDir, "Payroll_Data_Complete.xml");
                // WageType is passed as an extra known type so the serializer can write WageType
                // objects inside the list. The reader builds its serializer the same way, and the
                // two must match for the file to round-trip.
                if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(List<PayrollDataUser>)))
                {
                    ReflectionUtil.CacheXmlSerializer[typeof(List<PayrollDataUser>)] = new XmlSerializer(typeof(List<PayrollDataUser>), new Type[] { typeof(WageType) });
                }
                ReflectionUtil.Instance.SaveObjectListToXMLFile<List<PayrollDataUser>>(ReflectionUtil.CacheXmlSerializer[typeof(List<PayrollDataUser>)], payDataUserList, cacheFileName);

            }
            catch (Exception ex)
            {

                Log.Error(ex.Message, ex);
            }
            double totalTime = DateTime.Now.Subtract(startTime).TotalSeconds;
            Log.InfoFormat("Cache payroll result: {0}", totalTime);
        }

        /// <summary>
        /// Same pattern as SavePayDataUserList, but for a single PayrollExecutionData written to
        /// Payroll_Execution.xml, with a serializer that declares no extra types.
        /// </summary>
        public void SavePayrollExecutionData(PayrollExecutionData _payrollExecutionData)
        {
            DateTime startTime = DateTime.Now;
            try
            {
                string cacheDir = HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");
                string cacheFileName = Path.Combine(cacheDir, "Payroll_Execution.xml");
                if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollExecutionData)))
                {
                    ReflectionUtil.CacheXmlSerializer[typeof(PayrollExecutionData)] = new XmlSerializer(typeof(PayrollExecutionData), new Type[] { });
                }
                ReflectionUtil.Instance.SaveObjectListToXMLFile<PayrollExecutionData>(ReflectionUtil.CacheXmlSerializer[typeof(PayrollExecutionData)], _payrollExecutionData, cacheFileName);

            }
            catch (Exception ex)
            {

                Log.Error(ex.Message, ex);
            }
            double totalTime = DateTime.Now.Subtract(startTime).TotalSeconds;
            Log.InfoFormat("Cache PayrollExecutionData: {0}", totalTime);
        }

        /// <summary>
        /// Entity SQL Substring is 1-based, and the filters read payroll_key as chars 1-8 employee
        /// ID, 9-12 run year, 13-14 run month, 15-18 pay period year and 19-20 pay period month.
        /// For period "202405", this returns the employee's rows for WtCode whose run and pay years
        /// are 2024 and whose run month is before "05", across all pay months. Months compare as
        /// strings, which orders correctly for zero-padded two-digit months.
        /// </summary>
        public List<hr_tr0301_cum_new> GetHistCummPayrollWT(ZentaRaEntities ent, PayrollDataUser item, string period, string WtCode)
        {

            string ThisYear = EscapeSqlLiteral(period.Substring(0, 4));
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT VALUE A FROM hr_tr0301_cum_new AS A ");
            sb.AppendFormat(" WHERE A.landscape = '{0}' ", EscapeSqlLiteral(this._landscape));
            sb.AppendFormat(" AND Substring(A.payroll_key,1,8) = '{0}' ", EscapeSqlLiteral(item.EmpID));
            sb.AppendFormat(" AND A.wage_type = '{0}' ", EscapeSqlLiteral(WtCode));
            sb.AppendFormat(" AND Substring(A.payroll_key,15,4) = '{0}' ", ThisYear); //payroll period year
            sb.AppendFormat(" AND Substring(A.payroll_key,13,2) < '{0}' ", EscapeSqlLiteral(period.Substring(4, 2))); //period run month
            sb.AppendFormat(" AND Substring(A.payroll_key,9,4) = '{0}' ", ThisYear); //period run year

            List<hr_tr0301_cum_new> result = ent.CreateQuery<hr_tr0301_cum_new>(sb.ToString()).ToList();

            return result;
        }

        /// <summary>
        /// Returns cumulative rows for one pay month, taken from period, that were produced by runs
        /// earlier in the year of periodRun. The year from periodRun is used for both the pay
        /// period year and the run year. Example: period "202402" with periodRun "202405" matches
        /// pay month 02 of 2024 from runs in months 01 to 04 of 2024.
        /// </summary>
        public List<hr_tr0301_cum_new> GetHistCummPayrollPeriod(ZentaRaEntities ent, PayrollDataUser item, string period, string periodRun)
        {

            string ThisYear = EscapeSqlLiteral(periodRun.Substring(0, 4));

            StringBuilder sb = new StringBuilder();
            IEnumerable<Dictionary<string, object>> ret = new List<Dictionary<string, object>>();
            string strError = string.Empty;
            DBParameter[] paramList = new DBParameter[] { };
            DBParameter[] _out = new DBParameter[] { };
            // Before the entity query, a raw SQL statement copies matching rows from the temporary
            // table #view_hr_tr0301_cum_new into view_hr_tr0301_cum_new. It uses the same
            // landscape, employee and period filters as the query below.
            string sqlCommand = string.Format(@"INSERT INTO view_hr_tr0301_cum_new
SELECT *
 FROM  #view_hr_tr0301_cum_new
 WHERE  landscape = '{0}'
 AND employee_id = '{1}'
 AND pay_period_month ='{2}'
 AND pay_period_year ='{3}'
 AND run_period_month < '{4}'
 AND run_period_year ='{5}'", EscapeSqlLiteral(this._landscape), EscapeSqlLiteral(item.EmpID), EscapeSqlLiteral(period.Substring(4, 2)), ThisYear, EscapeSqlLiteral(periodRun.Substring(4, 2)), ThisYear);
            ret = DbUtil.Instance.database.ExecuteToDictionary(paramList, out _out, sqlCommand, out strError);

            sb.Append("SELECT VALUE A FROM hr_tr0301_cum_new AS A ");
            sb.AppendFormat(" WHERE A.landscape = '{0}' ", EscapeSqlLiteral(this._landscape));
            sb.AppendFormat(" AND Substring(A.payroll_key,1,8) = '{0}' ", EscapeSqlLiteral(item.EmpID));
            sb.AppendFormat(" AND Substring(A.payroll_key,19,2) = '{0}' ", EscapeSqlLiteral(period.Substring(4, 2))); //payroll period month
            sb.AppendFormat(" AND Substring(A.payroll_key,15,4) = '{0}' ", ThisYear); //payroll period year
            sb.AppendFormat(" AND Substring(A.payroll_key,13,2) < '{0}' ", EscapeSqlLiteral(periodRun.Substring(4, 2))); //period run month
            sb.AppendFormat(" AND Substring(A.payroll_key,9,4) = '{0}' ", ThisYear); //period run year

            List<hr_tr0301_cum_new> result = ent.CreateQuery<hr_tr0301_cum_new>(sb.ToString()).ToList();

            return result;
        }


        /// <summary>
        /// Loads an employee's payroll headers, monthly rows and cumulative rows for runs earlier
        /// in the year of period, limited to pay months from periodRetro's month onward. Both
        /// periods are yyyyMM strings, and period's year is used for every year filter. Results are
        /// appended to item's three lists rather than replacing them.
        /// </summary>
        public void GetHistPayrollEmployee(PayrollDataUser item, string periodRetro, string period)
        {

            DateTime dGetData = DateTime.Now;
            ZentaRaEntities ent = new ZentaRaEntities();

            string ThisYear = EscapeSqlLiteral(period.Substring(0, 4));
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT VALUE A FROM hr_tr0300_new AS A ");
            sb.AppendFormat(" WHERE A.landscape = '{0}' ", EscapeSqlLiteral(this._landscape));
            sb.AppendFormat(" AND Substring(A.payroll_key,1,8) = '{0}' ", EscapeSqlLiteral(item.EmpID));
            sb.AppendFormat(" AND Substring(A.payroll_key,19,2) >= '{0}' ", EscapeSqlLiteral(periodRetro.Substring(4, 2)));
            sb.AppendFormat(" AND Substring(A.payroll_key,15,4) = '{0}' ", ThisYear); //payroll period year
            sb.AppendFormat(" AND Substring(A.payroll_key,13,2) < '{0}' ", EscapeSqlLiteral(period.Substring(4, 2))); //period run month
            sb.AppendFormat(" AND Substring(A.payroll_key,9,4) = '{0}' ", ThisYear); //period run year

            List<hr_tr0300_new> payHeaderData = ent.CreateQuery<hr_tr0300_new>(sb.ToString()).ToList();


            int lastPeriod = 12;
            string startPeriod = "";
            string startPeriodlastyear = ""; 

            IEnumerable<Dictionary<string, object>> ret = new List<Dictionary<string, object>>();
            string strError = string.Empty;
            DBParameter[] paramList = new DBParameter[] { };
            DBParameter[] _out = new DBParameter[] { };
            // Runs as one batch. view_hr_tr0301_new is emptied completely, not only for this
            // employee, and then refilled with this employee's rows from hr_tr0301_new under the
            // same filters as the entity query below.
            string sqlCommand = string.Format(@"delete FROM [dbo].[view_hr_tr0301_new]

INSERT INTO view_hr_tr0301_new
SELECT *
 FROM hr_tr0301_new
 WHERE landscape = '{5}'
 AND employee_id = '{0}'
 AND pay_period_month >='{1}'
 AND pay_period_year ='{2}'
 AND run_period_month < '{3}'
 AND run_period_year ='{4}'", EscapeSqlLiteral(item.EmpID), EscapeSqlLiteral(periodRetro.Substring(4, 2)), ThisYear, EscapeSqlLiteral(period.Substring(4, 2)), ThisYear, EscapeSqlLiteral(this._landscape));
            ret = DbUtil.Instance.database.ExecuteToDictionary(paramList, out _out, sqlCommand, out strError);
            sb.Clear();
            sb.Append("SELECT VALUE A FROM hr_tr0301_new AS A ");
            sb.AppendFormat(" WHERE A.landscape = '{0}' ", EscapeSqlLiteral(this._landscape));
            sb.AppendFormat(" AND Substring(A.payroll_key,1,8) = '{0}' ", EscapeSqlLiteral(item.EmpID));
            sb.AppendFormat(" AND Substring(A.payroll_key,19,2) >= '{0}' ", EscapeSqlLiteral(periodRetro.Substring(4, 2)));
            sb.AppendFormat(" AND Substring(A.payroll_key,15,4) = '{0}' ", ThisYear); //payroll period year
            sb.AppendFormat(" AND Substring(A.payroll_key,13,2) < '{0}' ", EscapeSqlLiteral(period.Substring(4, 2))); //period run month
            sb.AppendFormat(" AND Substring(A.payroll_key,9,4) = '{0}' ", ThisYear); //period run year

            List<hr_tr0301_new> monthlyPayroll = ent.CreateQuery<hr_tr0301_new>(sb.ToString()).ToList();


            List<hr_tr0301_cum_new> cumPayroll = new List<hr_tr0301_cum_new>();
            // GetVariablePenyetahunan fills lastPeriod, startPeriod and startPeriodlastyear by
            // reference. startPeriod must then be at least six characters long, because its year
            // and month are sliced below.
            GetVariablePenyetahunan(ent, item, periodRetro, period, ref lastPeriod, ref startPeriod, ref startPeriodlastyear);

            // startPeriodlastyear comes back without a year, so the year of startPeriod is put in
            // front to form a yyyyMM value.
            startPeriodlastyear = startPeriod.Substring(0, 4) + startPeriodlastyear;

            // When startPeriod's month is January, the loop start becomes the month before
            // periodRetro, so "202404" gives "202403". If periodRetro is itself January, the start
            // is periodRetro. Appending "01" makes an eight-character date string, so a month can
            // be added or subtracted and the first six characters kept.
            if (startPeriod.Substring(4, 2).CompareTo("01") == 0)
            {
                startPeriodlastyear = Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(periodRetro + "01").AddMonths(-1)).Substring(0, 6);
                if (periodRetro.Substring(4, 2) == "01")
                {
                    startPeriodlastyear = periodRetro;
                }
            }

            Log.InfoFormat("awalPenyetahunan:{0}, monthBeforeAwalPenyetahunan:{1}, varPenyetahunan:{2}", startPeriod, startPeriodlastyear, lastPeriod);
            // Collects cumulative rows one pay month at a time, from startPeriodlastyear up to but
            // not including period, comparing yyyyMM strings. For start "202401" and period
            // "202404" it queries 202401, 202402 and 202403. If the start is already at or past
            // period, no cumulative rows are fetched.
            while (startPeriodlastyear.CompareTo(period) < 0)
            {
                cumPayroll.AddRange(GetHistCummPayrollPeriod(ent, item, startPeriodlastyear, period));

                startPeriodlastyear = Converter.DatetimeToDateStrDB8(Converter.DateStrDB8ToDatetime(startPeriodlastyear + "01").AddMonths(1)).Substring(0, 6);
            }

            // When the ENCRYPTPAYROLL parameter for item.PeriodRun is "1", the rate and amount of
            // both monthly and cumulative rows are passed through SQLUtil.SDE with a fixed key
            // argument before reaching item. Header rows are left as loaded.
            if (GetPayrollParam(item.PeriodRun, item.PeriodRun, "ENCRYPTPAYROLL") == "1")
            {
                foreach (var data in monthlyPayroll)
                {
                    data.rate = SQLUtil.SDE(data.rate, "<payroll-encryption-key>");
                    data.amount = SQLUtil.SDE(data.amount, "<payroll-encryption-key>");
                }
                foreach (var data in cumPayroll)
                {
                    data.rate = SQLUtil.SDE(data.rate, "<payroll-encryption-key>");
                    data.amount = SQLUtil.SDE(data.amount, "<payroll-encryption-key>");
                }
            }

            item.payHeaderData.AddRange(payHeaderData);
            item.monthlyPayroll.AddRange(monthlyPayroll);
            item.cumPayroll.AddRange(cumPayroll);

            double totalTime = DateTime.Now.Subtract(dGetData).TotalSeconds;
            Log.InfoFormat("----Time Execution Get Pay Hist Payroll Data for Emp ID {0} : {1} sec(s)", item.EmpID, totalTime);
        }

        /// <summary>
        /// Returns true only when hr_cust_md_conf_sub has a row for this landscape whose md_sub
        /// equals wage_type and whose md_type is "empmd0004". Being static, it takes landscape as
        /// an argument instead of using the instance's _landscape.
        /// </summary>
        public static bool WageTypeInRegularMD(string landscape, string wage_type)
        {
            using (ZentaRaEntities ent = new ZentaRaEntities())
            {
                string mdTypeReg = "empmd0004";
                if (ent.hr_cust_md_conf_sub.Where(x => x.landscape == landscape && x.md_sub == wage_type && x.md_type == mdTypeReg).Select(x => x.md_sub).FirstOrDefault() != null)
                {
                    return true;
                }
                return false;
            }

        }
        /// <summary>
        /// An empty ID selects the full cached list rather than a single employee's file.
        /// </summary>
        public List<PayrollDataUser> GetPayrollDataUser()
        {
            return GetPayrollDataUser("");
        }
        /// <summary>
        /// Reads cached results from /Uploads/PayrollLog. A blank or whitespace emp_id loads the
        /// full list from Payroll_Data_Complete.xml. Any other value reads only
        /// Payroll_Log_{emp_id}.xml and wraps its single object in a list, so a null result gives
        /// an empty list. Any exception is logged and an empty list is returned, including the one
        /// thrown when there is no HTTP context.
        /// </summary>
        public List<PayrollDataUser> GetPayrollDataUser(string emp_id)
        {
            List<PayrollDataUser> payrollDataUserList = new List<PayrollDataUser>();
            DateTime startTime = DateTime.Now;
            try
            {
                string cacheDir = HttpContext.Current.Server.MapPath("/Uploads/PayrollLog");

                string cacheFileName = Path.Combine(cacheDir, "Payroll_Data_Complete.xml");

                if (string.IsNullOrWhiteSpace(emp_id))
                {
                    if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(List<PayrollDataUser>)))
                    {
                        ReflectionUtil.CacheXmlSerializer[typeof(List<PayrollDataUser>)] = new XmlSerializer(typeof(List<PayrollDataUser>), new Type[] { typeof(WageType) });
                    }
                    payrollDataUserList = ReflectionUtil.Instance.GetObjectListFromXMLFile<List<PayrollDataUser>>(ReflectionUtil.CacheXmlSerializer[typeof(List<PayrollDataUser>)], cacheFileName);
                }
                else
                {
                    // The single-object file has its own serializer entry, keyed by
                    // PayrollDataUser and separate from the list serializer, again declaring
                    // WageType.
                    if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollDataUser)))
                    {
                        ReflectionUtil.CacheXmlSerializer[typeof(PayrollDataUser)] = new XmlSerializer(typeof(PayrollDataUser), new Type[] { typeof(WageType) });
                    }

                    cacheFileName = Path.Combine(cacheDir, string.Format("Payroll_Log_{0}.xml", emp_id));
                    PayrollDataUser item = ReflectionUtil.Instance.GetObjectListFromXMLFile<PayrollDataUser>(ReflectionUtil.CacheXmlSerializer[typeof(PayrollDataUser)], cacheFileName);
                    if (item != null)
                        payrollDataUserList.Add(item);
                }


            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                payrollDataUserList = new List<PayrollDataUser>();
            }
            double totalTime = DateTime.Now.Subtract(startTime).TotalSeconds;
            Log.InfoFormat("Get Cache payroll result: {0}", totalTime);

            return payrollDataUserList;
        }

    }
}
