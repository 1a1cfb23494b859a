/*
 * Reads an employee's payroll run records from hr_tr0302, limited to the instance's _landscape,
 * and returns them in three forms: a numbered status list written into a caller-supplied result,
 * the stored log blob deserialized into a PayrollLog, or the raw log bytes. GetPayStatusEmployee
 * builds run_period as "month-year", and GetPayRunningLogEmployee splits that same format back
 * apart, so a period from the first can be passed to the second. Errors are logged through Log.
 * The status method reports errors in result, while the log methods return null. GetFlagWT
 * separately looks up a wage type's valuation code for a date, taking the landscape from web
 * session state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using log4net;
using System.Xml.Serialization;
using SoldeVex.ZentaRa.Product.Core.BusinessComponent;

namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// Rows come newest first, ordered by year and then month descending. On failure,
        /// result.success is set to false with message type "E", and result.data is left as it was.
        /// </summary>
        public void GetPayStatusEmployee(string emp_id, ref Core.DataContract.SolreraResult result)
        {
            using (Core.DataComponent.ZentaRaEntities db = new Core.DataComponent.ZentaRaEntities())
            {
                try
                {
                    int no = 1;

                    var list = (from x in db.hr_tr0302
                                where x.landscape == this._landscape && x.employee_id == emp_id
                                orderby x.run_period_year descending, x.run_period_month descending
                                select new payroll_status_running
                                {
                                    // This is a placeholder, because the real sequence number is
                                    // assigned after the query has run.
                                    no = 0,
                                    run_period =  x.run_period_month + "-" + x.run_period_year,
                                    run_status = x.run_status,
                                    run_message = x.run_message,
                                }).ToList();

                    ArrayList arr = new ArrayList();

                    foreach (payroll_status_running item in list)
                    {
                        // Numbering is 1-based in list order, so the newest period gets 1, the
                        // next gets 2, and so on.
                        item.no = no++;
                        arr.Add(item);
                    }

                    result.data = arr;
                }
                catch (Exception exception)
                {
                    result.success = false;
                    result.message.type = "E";
                    // Uses the message from two InnerException levels down when both levels exist,
                    // otherwise the top-level message.
                    result.message.text = (exception.InnerException != null && exception.InnerException.InnerException != null) ? exception.InnerException.InnerException.Message : exception.Message;
                    Log.Error(exception.Message, exception);
                }
            }
        }

        /// <summary>
        /// The period must split on "-" into exactly two non-empty parts, month then year. Inputs
        /// such as "5" or "a-b-c" return null. The method also returns null when no row or no log
        /// content exists, and otherwise returns a one-element list.
        /// </summary>
        public List<PayrollLog> GetPayRunningLogEmployee(string emp_id, string period)
        {
            List<PayrollLog> ret = null;

            string[] periodes = period.Split(new string[] { "-"}, StringSplitOptions.RemoveEmptyEntries);
            if (periodes.Length != 2)
                return null;

            string run_month = periodes[0];
            string run_year = periodes[1];

            try
            {
                using (Core.DataComponent.ZentaRaEntities db = new Core.DataComponent.ZentaRaEntities())
                {
                    // If several rows match, FirstOrDefault uses only one of them.
                    var rl_obj = db.hr_tr0302.Where(x => x.landscape == _landscape && x.employee_id == emp_id && x.run_period_month == run_month && x.run_period_year == run_year).FirstOrDefault();
                    if (rl_obj == null)
                        return null;

                    if (rl_obj.log_xml_file == null)
                        return null;

                    if (rl_obj.log_xml_file.Length <= 0)
                        return null;
                    
                    // The serializer is cached per type in a shared dictionary and built once.
                    // WageType is registered as an extra known type so WageType elements inside
                    // the log can be deserialized.
                    if (!ReflectionUtil.CacheXmlSerializer.ContainsKey(typeof(PayrollLog)))
                    {
                        ReflectionUtil.CacheXmlSerializer[typeof(PayrollLog)] = new XmlSerializer(typeof(PayrollLog), new Type[] { typeof(WageType) });
                    }
                    PayrollLog PayrollLog = ReflectionUtil.Instance.GetObjectListFromXMLFileBinary<PayrollLog>(ReflectionUtil.CacheXmlSerializer[typeof(PayrollLog)], rl_obj.log_xml_file);
                    
                    ret = new List<PayrollLog>();
                    ret.Add(PayrollLog);
                }

            }
            catch (Exception exception)
            {
                Log.Error(exception.Message, exception);
                // The exception is swallowed, so callers see null exactly as they would for a
                // missing record.
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// Month and year are passed separately here. The method returns an empty array when no row
        /// or no log content exists, the stored bytes otherwise, and null only after an exception,
        /// so callers must handle both empty and null.
        /// </summary>
        public byte[] GetPayRunningLogFileEmployee(string emp_id, string run_month, string run_year)
        {
            byte[] ret = new byte[0];

            try
            {
                using (Core.DataComponent.ZentaRaEntities db = new Core.DataComponent.ZentaRaEntities())
                {
                    Core.BusinessComponent.Base bc = new Core.BusinessComponent.Base();

                    var rl_obj = db.hr_tr0302.Where(x => x.landscape == _landscape && x.employee_id == emp_id && x.run_period_month == run_month && x.run_period_year == run_year).FirstOrDefault();
                    if (rl_obj == null)
                        return ret;

                    if (rl_obj.log_xml_file == null)
                        return ret;

                    if (rl_obj.log_xml_file.Length <= 0)
                        return ret;

                    return rl_obj.log_xml_file;
                }

            }
            catch (Exception exception)
            {
                Log.Error(exception.Message, exception);
                ret = null;
            }

            return ret;
        }

        public static string GetFlagWT(string wt, string key_date)
        {
            // The landscape falls back to "" when the session has no "landscape" entry.
            System.Web.SessionState.HttpSessionState state = WebComponent.WebState.WebState.SessionVars;
            string landscape = "";
            if (state["landscape"] != null) landscape = state["landscape"].ToString();
            using (Core.DataComponent.ZentaRaEntities db = new Core.DataComponent.ZentaRaEntities())
            {
                // key_date is compared to start_date and end_date as strings, so it only matches
                // correctly when written in the same sortable format.
                string valuation = (from x in db.hr_cu0300
                                    where x.landscape == landscape && (x.start_date.CompareTo(key_date) <= 0 && x.end_date.CompareTo(key_date) >= 0) && x.code == wt
                                    select x.valuation).FirstOrDefault();

                // A missing or empty valuation yields "D"; otherwise only the first character is
                // returned, for example "XYZ" becomes "X".
                if (string.IsNullOrEmpty(valuation))
                    return "D";
                else
                    return valuation.Substring(0, 1);
            }
        }
    }
}
