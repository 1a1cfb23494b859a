/*
 * Declares shared payroll settings and the plain data types that carry payroll-run parameters,
 * progress, a tree of run messages, personal work-schedule days and wage-type rows. All members
 * are simple get/set properties over private fields, with no checks, conversions or logic between
 * them. The only behaviour is in the two Dispose methods, which just drop list references. The
 * public static fields belong to the type rather than any instance, so every caller in the process
 * reads and writes the same values.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.Entity.Core.Objects.DataClasses;

using SoldeVex.ZentaRa.Product.Core.DataComponent;
using SoldeVex.ZentaRa.Product.Core.DataContract;

using SoldeVex.ZentaRa.Product.HR.SysData;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Util;
using SoldeVex.ZentaRa.Product.HR.WebComponent.Configuration;


using log4net;
using SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil;



namespace SoldeVex.ZentaRa.Product.HR.PY
{
    public partial class HR_PY
    {
        /// <summary>
        /// The logger is named after the type found by reflection at type initialisation, so
        /// entries from every part of this partial class share one HR_PY logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Not readonly and created empty: it holds whatever entries other code adds, and any
        /// caller can add to it, clear it or replace it, process-wide.
        /// </summary>
        public static List<hr_cu0307> PayrollParamConf = new List<hr_cu0307>();
        /// <summary>
        /// These code strings are mutable statics, not constants, so assigning one changes the
        /// value for every later reader in the process.
        /// </summary>
        public static string isEncrypted = "1";
        public static string convTypeCurrHRPayroll = "01";
        public static string defaultCurrPayroll = "02";
        public static string pyDate = "01";

        #region encrypt and decrypt
        /// <summary>
        /// Marked Serializable so that runtime serialization can copy the run parameters and
        /// results as a unit; resultData holds PayrollLog items, which carry the same attribute.
        /// </summary>
        [Serializable()]
        public class PayrollExecutionData : IDisposable
        {
            private string _period;
            private string _payGroup;
            private string _empArea;
            private string _empType;
            private string _empSubType;
            private string _empIDStart;
            private string _empIDEnd;
            private string _payrollStatus;
            /// <summary>
            /// Paired with forceRetroMonth and forceRetroYear; nothing here links the flag to those
            /// two values or checks them.
            /// </summary>
            private bool _forceRetro;
            private string _forceRetroMonth;
            private string _forceRetroYear;
            private bool _simulate;
            private List<PayrollLog> _resultData;

            public string period { get { return _period; } set { _period = value; } }
            public string payGroup { get { return _payGroup; } set { _payGroup = value; } }
            public string empArea { get { return _empArea; } set { _empArea = value; } }
            public string empType { get { return _empType; } set { _empType = value; } }
            public string empSubType { get { return _empSubType; } set { _empSubType = value; } }
            public string empIDStart { get { return _empIDStart; } set { _empIDStart = value; } }
            public string empIDEnd { get { return _empIDEnd; } set { _empIDEnd = value; } }
            public string payrollStatus { get { return _payrollStatus; } set { _payrollStatus = value; } }
            public bool forceRetro { get { return _forceRetro; } set { _forceRetro = value; } }
            public string forceRetroMonth { get { return _forceRetroMonth; } set { _forceRetroMonth = value; } }
            public string forceRetroYear { get { return _forceRetroYear; } set { _forceRetroYear = value; } }
            public bool simulate { get { return _simulate; } set { _simulate = value; } }
            public List<PayrollLog> resultData { get { return _resultData; } set { _resultData = value; } }

            /// <summary>
            /// Only drops the reference to resultData; the PayrollLog items in it are not disposed,
            /// and the filter values stay set.
            /// </summary>
            public void Dispose()
            {
                resultData = null;
            }
        }
        
        /// <summary>
        /// All four values are kept as strings, so any counting or timing math must parse them
        /// first.
        /// </summary>
        [Serializable()]
        public class ProgressRun
        {
            private string _counter;
            private string _total;
            private string _running;
            private string _time_spent;
            public string counter { get { return _counter; } set { _counter = value; } }    
            public string total { get { return _total; } set { _total = value; } }     
            public string running { get { return _running; } set { _running = value; } }     
            public string time_spent { get { return _time_spent; } set { _time_spent = value; } }            
        }

        /// <summary>
        /// One node in a tree of messages: children nests further PayrollLog nodes to any depth,
        /// and leaf, expanded and iconCls are plain display flags and values set by whoever builds
        /// the tree.
        /// </summary>
        [Serializable()]
        public class PayrollLog : IDisposable
        {
            private string _text;
            private string _emp_id;
            private string _wt_id;
            private bool _leaf;
            private bool _expanded;
            /// <summary>
            /// Only a stored flag; nothing in this class sets it from the text or children.
            /// </summary>
            private bool _err;
            private string _iconCls;
            private List<PayrollLog> _children;
            private List<WageType> _wtData;

            public string text { get { return _text; } set { _text = value; } }
            public string emp_id { get { return _emp_id; } set { _emp_id = value; } }
            public string wt_id { get { return _wt_id; } set { _wt_id = value; } }
            public bool leaf { get { return _leaf; } set { _leaf = value; } }
            public bool expanded { get { return _expanded; } set { _expanded = value; } }
            public bool err { get { return _err; } set { _err = value; } }
            public string iconCls { get { return _iconCls; } set { _iconCls = value; } }
            public List<PayrollLog> children { get { return _children; } set { _children = value; } }
            public List<WageType> wtData { get { return _wtData; } set { _wtData = value; } }

            /// <summary>
            /// Nulls this node's children and wtData lists without disposing the child nodes, so a
            /// deeper tree is only released by dropping references.
            /// </summary>
            public void Dispose()
            {
                children = null;
                wtData = null;
            }
        }
        #endregion

        #region personal work schedule class assigning
        /// <summary>
        /// Mixes backing-field properties with auto-properties. DateSpecified is a string while Day
        /// is a DateTime, and nothing here keeps the two in step.
        /// </summary>
        public class PersonalWorkShedule
        {
            private string _WorkSheduleType;
            private string _DateSpecified;
            private hr_tm_day_type _DayType;
            private hr_tm_public_holiday _PublicHoliday;

            public string WorkSheduleType { get { return _WorkSheduleType; } set { _WorkSheduleType = value; } }
            public string DateSpecified { get { return _DateSpecified; } set { _DateSpecified = value; } }
            public hr_tm_day_type DayType { get { return _DayType; } set { _DayType = value; } }
            public hr_tm_public_holiday PublicHoliday { get { return _PublicHoliday; } set { _PublicHoliday = value; } }
            public DateTime Day { get; set; }
            public string Event { get; set; }
        }
        #endregion

        #region decrypting Wage type response data
        public partial class WageTypeDecrypt
        {
            /// <summary>
            /// Only the first seven fields are exposed through properties; _pernr, _rate and
            /// _configuration are reachable only from code inside this partial class.
            /// </summary>
            private int _sequence;
            private string _startDate;
            private string _endDate;
            private string _code;
            private string _description;
            private decimal _number;
            private string _amount;
            private string _pernr;
            private string _rate;
            private hr_cu0300 _configuration;

            public int Sequence { get { return _sequence; } set { _sequence = value; } }
            public string StartDate { get { return _startDate; } set { _startDate = value; } }
            public string EndDate { get { return _endDate; } set { _endDate = value; } }
            public string Code { get { return _code; } set { _code = value; } }
            public string Description { get { return _description; } set { _description = value; } }
            /// <summary>
            /// Number is a decimal but Amount is a string, so Amount needs parsing before any
            /// arithmetic.
            /// </summary>
            public decimal Number { get { return _number; } set { _number = value; } }
            public string Amount { get { return _amount; } set { _amount = value; } }
        }
        #endregion
    }
}
